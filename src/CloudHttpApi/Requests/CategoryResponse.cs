using CloudEntity;

namespace CloudHttpApi.Requests
{
    public class CategoryResponse
    {
        public Category data;
    }
}
