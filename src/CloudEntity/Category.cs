using System.Collections.Generic;

namespace CloudEntity
{
    /// <summary>
    /// A catalog category. The API gives the ids of its children; categories and products are
    /// filled in by the client (MirovikCatalogHolder) from further requests.
    /// </summary>
    public class Category
    {
        public int id;
        public string name;
        public int parent_category_id;
        public List<int> child_categories;
        public List<int> child_armaments;
        public List<Category> categories;
        public List<Product> products;
    }
}
