namespace Elsa.Services
{
    /// <summary>
    /// Where and how RgoService posts a search to the Elsa server: the body is the SearchRequest's
    /// camelCase JSON, and the server answers a SearchResponse.
    /// </summary>
    public static class RgoConnectionContract
    {
        public const string EndpointUrl = "/api/rgo/search";

        public const string ContentType = "application/json";
    }
}
