public class MediaGalery2D
{
    public int id;
}
