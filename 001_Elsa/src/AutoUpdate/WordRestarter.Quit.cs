namespace Elsa.AutoUpdate
{
    using Word = Microsoft.Office.Interop.Word;

    public static partial class WordRestarter
    {
        /// <summary>
        /// Whether Word may be quit now: not while it is still saving or printing in the background,
        /// which quitting would cut short.
        /// </summary>
        private static bool TryQuitWord(Word.Application application)
        {
            return application.BackgroundSavingStatus == 0 && application.BackgroundPrintingStatus == 0;
        }
    }
}
