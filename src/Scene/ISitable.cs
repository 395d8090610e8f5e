/// <summary>
/// Something that can sit on a seat and be made to stand up.
/// </summary>
public interface ISitable
{
    bool IsSitting { get; }
    void StandUp();
}
