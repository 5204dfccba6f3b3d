namespace Elsa.Services.SimilaritySearch
{
    /// <summary>
    /// The "status" of the answers the similarity search form sends its page. Ok is also the status
    /// of a successful Box token answer from the Elsa server.
    /// </summary>
    public static class ProtoAgentStatus
    {
        public const string Ok = "SUCCESS";

        public const string Error = "ERROR";
    }
}
