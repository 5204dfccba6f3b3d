namespace Elsa.Services.TeamComments
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// Builds the team comment service of a document: its comments are kept in the document's
    /// custom XML part, and their team keys come from the mock key provider, the only one there is.
    /// </summary>
    public static class TeamCommentServiceFactory
    {
        public static TeamCommentService CreateForDocument(Word.Document document)
        {
            return new TeamCommentService(new TeamCommentDocumentRepository(document), new MockTeamCommentKeyProvider());
        }
    }
}
