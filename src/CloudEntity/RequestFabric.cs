using CloudHttpApi;

namespace CloudEntity
{
    /// <summary>
    /// Makes the catalog API requests, each asking for texts in one language.
    /// </summary>
    public class RequestFabric
    {
        /// <summary>
        /// Sent as the lang query parameter of every request.
        /// </summary>
        private readonly int _languageId;

        public RequestFabric(int languageId)
        {
            _languageId = languageId;
        }

        public ApiRequest GetCatalogRequest() => Make("catalog");
        public ApiRequest GetCategoryRequest(int categoryId) => Make($"categories/{categoryId}");
        public ApiRequest GetProductRequest(int productId) => Make($"products/{productId}");
        public ApiRequest GetContentInfoRequest(int contentId) => Make($"contents/{contentId}");

        /// <summary>
        /// E.g. GetCategoryRequest(7) with language 2 asks for "categories/7?lang=2".
        /// </summary>
        private ApiRequest Make(string path) => new ApiRequest($"{path}?lang={_languageId}");
    }
}
