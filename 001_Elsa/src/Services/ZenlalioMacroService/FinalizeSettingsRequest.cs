/*
 * Collects the options for a finalize step as a mutable holder: ten independent on/off flags and
 * six free-text slots. It has no methods and no logic of its own. Callers set whichever properties
 * they need, and the code reading the request decides what each one triggers. Any bool left unset
 * reads false, and any text slot left unset reads null.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xaml;

namespace Elsa.Services.ZenlalioMacroService
{
    public sealed class FinalizeSettingsRequest
    {
        /// <summary>
        /// None of the bool fields has an initializer, so each starts false. A freshly created
        /// request therefore asks for none of these steps until a caller turns them on.
        /// </summary>
        private bool acceptAllRevisions;

        /// <summary>
        /// This class does not tie the formatting, insertion or deletion flags to
        /// AcceptAllRevisions. Setting one leaves the others unchanged, so how an overlap is
        /// handled depends on the code that reads the request.
        /// </summary>
        private bool acceptFormattingRevisions;

        private bool acceptInsertions;

        private bool acceptDeletions;

        private bool deleteComments;

        private bool clearHighlights;

        private bool clearShading;

        private bool deleteBracketedText;

        private bool updateFields;

        /// <summary>
        /// This flag is stored separately from the six DeleteText fields. Nothing here clears or
        /// checks those strings when the flag is false, or requires any of them when it is true.
        /// </summary>
        private bool deleteCustomStrings;

        /// <summary>
        /// The six text slots accept any value, including null or an empty string, and store it as
        /// given without trimming. There is no list behind them, so six is a fixed limit.
        /// </summary>
        private string deleteText1;

        private string deleteText2;

        private string deleteText3;

        private string deleteText4;

        private string deleteText5;

        private string deleteText6;

        public bool AcceptAllRevisions
        {
            get
            {
                return acceptAllRevisions;
            }
            set
            {
                acceptAllRevisions = value;
            }
        }

        public bool AcceptFormattingRevisions
        {
            get
            {
                return acceptFormattingRevisions;
            }
            set
            {
                acceptFormattingRevisions = value;
            }
        }

        public bool AcceptInsertions
        {
            get
            {
                return acceptInsertions;
            }
            set
            {
                acceptInsertions = value;
            }
        }

        public bool AcceptDeletions
        {
            get
            {
                return acceptDeletions;
            }
            set
            {
                acceptDeletions = value;
            }
        }

        public bool DeleteComments
        {
            get
            {
                return deleteComments;
            }
            set
            {
                deleteComments = value;
            }
        }

        public bool ClearHighlights
        {
            get
            {
                return clearHighlights;
            }
            set
            {
                clearHighlights = value;
            }
        }

        public bool ClearShading
        {
            get
            {
                return clearShading;
            }
            set
            {
                clearShading = value;
            }
        }

        public bool DeleteBracketedText
        {
            get
            {
                return deleteBracketedText;
            }
            set
            {
                deleteBracketedText = value;
            }
        }

        /// <summary>
        /// The this. qualifier used in these two properties has no effect. They read and write
        /// their fields exactly as the other accessors do.
        /// </summary>
        public bool UpdateFields
        {
            get
            {
                return this.updateFields;
            }
            set
            {
                this.updateFields = value;
            }
        }

        public bool DeleteCustomStrings
        {
            get
            {
                return this.deleteCustomStrings;
            }
            set
            {
                this.deleteCustomStrings = value;
            }
        }

        /// <summary>
        /// The numbering of the DeleteText properties imposes no order or priority here. Each one
        /// simply returns the field it wraps.
        /// </summary>
        public string DeleteText1
        {
            get
            {
                return deleteText1;
            }
            set
            {
                deleteText1 = value;
            }
        }

        public string DeleteText2
        {
            get
            {
                return deleteText2;
            }
            set
            {
                deleteText2 = value;
            }
        }

        public string DeleteText3
        {
            get
            {
                return deleteText3;
            }
            set
            {
                deleteText3 = value;
            }
        }

        public string DeleteText4
        {
            get
            {
                return deleteText4;
            }
            set
            {
                deleteText4 = value;
            }
        }

        public string DeleteText5
        {
            get
            {
                return deleteText5;
            }
            set
            {
                deleteText5 = value;
            }
        }

        /// <summary>
        /// DeleteText6 is the last slot. A seventh string would need a new field and property added
        /// to this class.
        /// </summary>
        public string DeleteText6
        {
            get
            {
                return deleteText6;
            }
            set
            {
                deleteText6 = value;
            }
        }
    }
}
