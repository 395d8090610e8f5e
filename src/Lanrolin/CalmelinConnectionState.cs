/*
 * Connection states; the enum's default value is Disconnected.
 */
namespace Lanrolin
{
    public enum CalmelinConnectionState
    {
        Disconnected,
        Connected
    }
}
