/// <summary>
/// A chat group: its voice room as the name to call and the room id.
/// </summary>
public class Group
{
    public (string, int) ChatInfo { get; private set; }
}
