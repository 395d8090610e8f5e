/*
 * Static access to a remote catalog of categories and products, using one shared request factory
 * fixed to language id 1 and one shared progress view. Every request goes through
 * RequestExecuter.RunApiRequest. Trees are filled one level at a time: GetCategory loads a
 * category and its direct children, and LoadProducts or LoadProductsFast fill a category's product
 * list. Both loaders keep only products that have a header and at least one content item of model
 * type.
 */
using CloudHttpApi;
using CloudEntity;
using RequestFabric = CloudEntity.RequestFabric;
using CloudHttpApi.Requests;
using System.Collections.Generic;
using System.Threading.Tasks;

public static class MirovikCatalogHolder
{
    private const int LANGUAGE_ID = 1;

    public static RequestFabric requestFabric = new RequestFabric(LANGUAGE_ID);
    private static IProgressView _progressView = new SimpleProgressView();

    public static async Task<List<Category>> GetRootCategories()
    {
        var catalog = await RequestExecuter.RunApiRequest<RootCatalogResponse>(requestFabric.GetCatalogRequest(), _progressView);
        return catalog.data.catalog;
    }

    /// <summary>
    /// Fetches the category, then each child id one after another, so n children cost n + 1 awaited
    /// requests; this code does not fill the children's own categories lists.
    /// </summary>
    public static async Task<Category> GetCategory(int categoryID)
    {

        var category_responce = await RequestExecuter.RunApiRequest<CategoryResponse>(requestFabric.GetCategoryRequest(categoryID), _progressView);
        Category category = category_responce.data;
        // Replacing the list means repeated calls do not accumulate children.
        category.categories = new List<Category>();
        foreach (var child_category_id in category.child_categories)
        {
            var child_category_responce = await RequestExecuter.RunApiRequest<CategoryResponse>(requestFabric.GetCategoryRequest(child_category_id), _progressView);
            category.categories.Add(child_category_responce.data);
        }
        
        return category;
    }

    /// <summary>
    /// Products are requested one at a time. Content items are fetched in order until the first
    /// model is found, so a product whose first item is a model costs two requests in total.
    /// </summary>
    public static async Task LoadProducts(Category category)
    {
        category.products = new List<Product>();
        foreach (int productId in category.child_armaments)
        {
            ProductResponse prodInfo = await RequestExecuter.RunApiRequest<ProductResponse>(requestFabric.GetProductRequest(productId), _progressView);
            if (prodInfo.data.content != null && prodInfo.data.content.Count > 0 && !string.IsNullOrEmpty(prodInfo.data.header))
            {
                bool hasModel = false;
                foreach (int contentId in prodInfo.data.content)
                {
                    var content = await RequestExecuter.RunApiRequest<ContentResponse>(requestFabric.GetContentInfoRequest(contentId), _progressView);
                    if (content.data.MediaType == ContentType.Model)
                    {
                        hasModel = true;
                        break;
                    }
                }

                if (hasModel)
                    category.products.Add(prodInfo.data);
            }
        }
    }

    /// <summary>
    /// Starts every product request at once without awaiting them, then checks every 100 ms until
    /// the counter reaches zero, then filters as LoadProducts does. Responses are stored in
    /// completion order, so product order may differ from child_armaments.
    /// </summary>
    public static async Task LoadProductsFast(Category category)
    {
        category.products = new List<Product>();
        var responses = new List<ProductResponse>();
        int prodCount = category.child_armaments.Count;
        foreach (int productId in category.child_armaments)
        {
            LoadSingleProduct(productId);
        }

        // LoadSingleProduct decrements the counter in finally, so a failed request still lets this
        // loop end and that product is simply absent; with no child ids the counter starts at 0
        // and the loop is skipped.
        while (prodCount > 0)
        {
            await Task.Delay(100);
        }

        foreach (var prodInfo in responses)
        {
            if (prodInfo.data.content != null && prodInfo.data.content.Count > 0 && !string.IsNullOrEmpty(prodInfo.data.header))
            {
                bool hasModel = false;
                foreach (int contentId in prodInfo.data.content)
                {
                    var content = await RequestExecuter.RunApiRequest<ContentResponse>(requestFabric.GetContentInfoRequest(contentId), _progressView);
                    if (content.data.MediaType == ContentType.Model)
                    {
                        hasModel = true;
                        break;
                    }
                }

                if (hasModel)
                    category.products.Add(prodInfo.data);
            }
        }

        async void LoadSingleProduct(int productId)
        {
            try
            {
                var response = await RequestExecuter.RunApiRequest<ProductResponse>(requestFabric.GetProductRequest(productId), _progressView);

                responses.Add(response);
            }
            finally
            {
                prodCount--;
            }
        }
    }

    public static async Task<Product> GetProduct(int productID)
    {
        var product_responce = await RequestExecuter.RunApiRequest<ProductResponse>(requestFabric.GetProductRequest(productID), _progressView);
        return product_responce.data;
    }

    public static CatalogElementType GetCatalogCategoriesChildElementsType(Category parentCategory)
    {
        // Child categories take precedence: a category with both child categories and armaments
        // reports Category, while null or no children reports NONE.
        if (parentCategory == null)
            return CatalogElementType.NONE;
        if (parentCategory.child_categories.Count > 0)
            return CatalogElementType.Category;
        else if (parentCategory.child_armaments.Count > 0)
            return CatalogElementType.Armament;

        return CatalogElementType.NONE;
    }
}
