/// <summary>
/// A meeting room inside a zone: it has its own voice room, and leaving it rejoins the parent zone's.
/// </summary>
public interface IVoiceSubzone
{
    Zone ParentZone { get; }
}
