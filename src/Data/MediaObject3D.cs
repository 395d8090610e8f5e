public class MediaObject3D
{
    public string url;
    public string name;
}
