/// <summary>
/// A scene object that reacts while the local user's pointer rests on it.
/// </summary>
public interface ILookObject
{
    void OnLocalUserStartLook();
    void OnLocalUserLook();
    void OnLocalUserEndLook();
}
