/*
 * Carries the inputs for an article-number repair as a plain mutable holder: two article strings,
 * a shift count and a direction flag. The setters store values without checks, so the shift count
 * stays text, and any parsing or range checks fall to the code that reads it.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xaml;

namespace Elsa.Services.ZenlalioMacroService
{
    public sealed class ArticleNumberRepairRequest
    {
        private string articleFrom;

        private string articleTo;

        /// <summary>
        /// Starts as true, so a request built without setting ShiftDown still shifts down. The
        /// string fields start as null.
        /// </summary>
        private bool shiftDown = true;

        private string shiftCount;

        public string ArticleFrom
        {
            get
            {
                return articleFrom;
            }
            set
            {
                articleFrom = value;
            }
        }

        public string ArticleTo
        {
            get
            {
                return articleTo;
            }
            set
            {
                articleTo = value;
            }
        }

        public string ShiftCount
        {
            get
            {
                return shiftCount;
            }
            set
            {
                shiftCount = value;
            }
        }

        public bool ShiftDown
        {
            get
            {
                return shiftDown;
            }
            set
            {
                shiftDown = value;
            }
        }
    }
}
