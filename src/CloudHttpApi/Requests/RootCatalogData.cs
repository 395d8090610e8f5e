using System.Collections.Generic;
using CloudEntity;

namespace CloudHttpApi.Requests
{
    public class RootCatalogData
    {
        public List<Category> catalog;
    }
}
