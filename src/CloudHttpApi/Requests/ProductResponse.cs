using CloudEntity;

namespace CloudHttpApi.Requests
{
    public class ProductResponse
    {
        public Product data;
    }
}
