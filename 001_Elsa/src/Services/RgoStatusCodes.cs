namespace Elsa.Services
{
    /// <summary>
    /// The values of SearchResponse.Status.
    /// </summary>
    public static class RgoStatusCodes
    {
        public const string Success = "success";

        public const string Cancelled = "cancelled";

        public const string Error = "error";
    }
}
