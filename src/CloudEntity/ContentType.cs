namespace CloudEntity
{
    public enum ContentType
    {
        Image,
        Video,
        Model
    }
}
