namespace CloudHttpApi.Requests
{
    public class ContentResponse
    {
        public ContentData data;
    }
}
