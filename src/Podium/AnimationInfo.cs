/// <summary>
/// The animation state of a model: which clip is active and whether it plays.
/// </summary>
public class AnimationInfo
{
    public bool HasAnimation { get; set; }
    public string ActiveAnimationName { get; set; }
    public LanrolinAnimationState AnimationState { get; set; }
}
