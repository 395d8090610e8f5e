using UnityEngine;

/// <summary>
/// A scene object that the local user drags with the look-interactable button held.
/// </summary>
public interface INavigatableObject
{
    void OnNavigationStart();
    void OnNavigationProcess(Vector2 delta);
    void OnNavigationEnd();
}
