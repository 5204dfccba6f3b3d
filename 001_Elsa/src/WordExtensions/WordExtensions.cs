/*
 * Inserts HTML into the active Word document through Word's own HTML import. The markup is written
 * to a temporary UTF-8 file with a byte order mark, and Range.InsertFile is called on the current
 * selection. The temporary file is deleted afterwards, whether or not the insertion succeeded.
 */
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace Elsa.WordExtensions
{
    public class WordExtensions : IWordExtensions
    {
        private readonly Microsoft.Office.Tools.Word.Document mDocument;

        public WordExtensions(Microsoft.Office.Tools.Word.Document d)
        {
            this.mDocument = d;
        }

        public void InsertHtml(int paragraphIndex, string html, bool replaceContent = true)
        {
            // OLE部分を表す要素を追加する
            html = "<!--StartFragment--><!--EndFragment-->" + html + "_<!--Elsa::RichTextTool-->";

            Range range = this.mDocument.Paragraphs[paragraphIndex + 1].Range;

            // 挿入したいhtmlをテンポラリファイルに保存する
            string tempFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"{System.Guid.NewGuid()}.html");
            // Passing true writes a byte order mark, which lets Word detect UTF-8 and keep
            // non-ASCII text such as Japanese intact.
            System.IO.File.WriteAllText(tempFileName, html, new UTF8Encoding(true));

            try
            {
                // Office が既定の HTML エディターかどうかの確認を無効にする
                this.mDocument.Application.DefaultWebOptions().CheckIfOfficeIsHTMLEditor = false;

                // Insertion happens at the application's current selection, not at the paragraph
                // range computed above.
                Range selectedRange = this.mDocument.Application.Selection.Range;

                // With false, the selection collapses to its end, so its text is kept and the HTML
                // follows it; with true, the selected text is cleared and the HTML goes into the
                // emptied range.
                if (!replaceContent)
                {
                    // 現在のカーソル位置にhtmlを挿入する
                    object direction = WdCollapseDirection.wdCollapseEnd;
                    selectedRange.Collapse(ref direction);
                }
                else
                {
                    // 選択範囲の内容を置き換える
                    selectedRange.Text = string.Empty;
                }

                // These go by ref because the interop method takes object references, and each is
                // false.
                object linkToFile = false;
                object saveWithDocument = false;
                object prefix = false;

                try
                {
                    object missing = System.Type.Missing;
                    selectedRange.InsertFile(tempFileName, ref missing, ref linkToFile, ref saveWithDocument, ref prefix);
                }
                catch (COMException)
                {
                    throw;
                }
            }
            finally
            {
                // テンポラリファイルの削除
                if (System.IO.File.Exists(tempFileName))
                {
                    System.IO.File.Delete(tempFileName);
                }
            }
        }

        /// <summary>
        /// Polls every 50 ms until both background printing and background saving report zero,
        /// calling DoEvents so the message loop keeps running; there is no timeout.
        /// </summary>
        private static async Task WaitAppDone(Microsoft.Office.Interop.Word.Application appWord)
        {
            // バックグラウンド印刷とバックグラウンド保存が終わるまで待機
            while ((appWord.BackgroundPrintingStatus != 0) || (appWord.BackgroundSavingStatus != 0))
            {
                await Task.Delay(50);
                System.Windows.Forms.Application.DoEvents();
            }
        }
    }
}
