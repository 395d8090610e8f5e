/// <summary>
/// Marks content that is downloaded from the cloud.
/// </summary>
public interface INetworkFile
{
}
