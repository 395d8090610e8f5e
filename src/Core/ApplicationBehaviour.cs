using UnityEngine;

/// <summary>
/// How 3D models are shown: on the screen (SIMPLE), or placed in the camera's view (AR), as the
/// scene sets it.
/// </summary>
public class ApplicationBehaviour : Singleton<ApplicationBehaviour>
{
    [SerializeField] private ShowingModelMode _showingModelMode = ShowingModelMode.SIMPLE;

    public ShowingModelMode CurrentShowingModelMode => _showingModelMode;
}
