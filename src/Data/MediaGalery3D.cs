public class MediaGalery3D
{
    public int id;
}
