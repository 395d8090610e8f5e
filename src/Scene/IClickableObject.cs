/// <summary>
/// A scene object that reacts when the local user clicks it.
/// </summary>
public interface IClickableObject
{
    void OnLocalUserClick();
}
