/*
 * Each ChannelConfig carries one; default(ChannelConfig) gets Positional, the zero value.
 */
namespace LanrolinSDK
{
    public enum ZoneSoundType
    {
        Positional,
        FarField,
        Own
    }
}
