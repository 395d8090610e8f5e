/// <summary>
/// The visitor's chat group; while in one, only the group's room may be joined.
/// </summary>
public class GroupManager
{
    public Group Group { get; private set; }
}
