/*
 * Two kinds of channel: positional or non-positional.
 */
namespace Lanrolin
{
    public enum CalmelinChannelType
    {
        NonPositional,
        Positional
    }
}
