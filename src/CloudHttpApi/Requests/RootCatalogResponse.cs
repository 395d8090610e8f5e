namespace CloudHttpApi.Requests
{
    public class RootCatalogResponse
    {
        public RootCatalogData data;
    }
}
