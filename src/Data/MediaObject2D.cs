public class MediaObject2D
{
    public string url;
    public string name;
}
