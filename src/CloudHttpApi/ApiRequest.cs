namespace CloudHttpApi
{
    /// <summary>
    /// A GET request to the catalog API: its path and query, relative to the catalog API link.
    /// </summary>
    public class ApiRequest
    {
        public string Path { get; private set; }

        public ApiRequest(string path)
        {
            Path = path;
        }
    }
}
