public enum ShowingModelMode
{
    SIMPLE,
    AR
}
