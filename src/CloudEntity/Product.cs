using System.Collections.Generic;

namespace CloudEntity
{
    /// <summary>
    /// A catalog product with the ids of its content items.
    /// </summary>
    public class Product
    {
        public int id;
        public string name;
        public string header;
        public string short_description;
        public List<int> content;
    }
}
