/// <summary>
/// The ways the local visitor sees the world; Default stands for the builder's center zoom view.
/// </summary>
public enum EWorldviewType
{
    Default,
    FirstPerson,
    ThirdPerson,
    FreeLookAutorotate,
    FreeLookManualRotate,
    Operator,
    PhotoMode
}
