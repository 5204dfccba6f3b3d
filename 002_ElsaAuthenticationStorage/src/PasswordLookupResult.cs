namespace Elsa.Authentication.Storage
{
    /// <summary>
    /// The outcome of a store lookup; <see cref="Record"/> is null when nothing matched.
    /// </summary>
    public sealed class PasswordLookupResult
    {
        public PasswordLookupResult(DocumentPasswordRecord? record)
        {
            Record = record;
        }

        public DocumentPasswordRecord? Record { get; }
    }
}
