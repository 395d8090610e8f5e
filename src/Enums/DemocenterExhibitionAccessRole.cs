/// <summary>
/// The user's role in a holding, as the cloud API numbers it; a higher value grants more (0 is none).
/// </summary>
public enum DemocenterExhibitionAccessRole
{
    Speaker = 1,
    HoldingAdmin = 2,
    Root = 3
}
