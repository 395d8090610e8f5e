using CloudEntity;

namespace CloudHttpApi.Requests
{
    /// <summary>
    /// One content item of a product: a picture, a video or a 3D model.
    /// </summary>
    public class ContentData
    {
        public ContentType MediaType;
    }
}
