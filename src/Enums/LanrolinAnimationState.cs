/// <summary>
/// Whether an animation is stopped, playing or paused; the default value is Stopped.
/// </summary>
public enum LanrolinAnimationState
{
    Stopped,
    Playing,
    Paused
}
