/// <summary>
/// The visitor's role in the current exhibition, as the cloud API numbers it (0 is a plain visitor).
/// </summary>
public enum ExhibitionAccessRole
{
    Admin = 1,
    Speaker = 2,
    GrandMaster = 3,
    Operator = 4
}
