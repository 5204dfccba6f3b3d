/*
 * Holds a team comment's author, text and anchor text as a plain data object that Newtonsoft.Json
 * reads and writes under the lowercase keys given in each attribute.
 */
using Elsa;
using System.Text.Json;
using System.Net.Http;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace Elsa.Services.TeamComments
{
    public class TeamCommentBody
    {
        /// <summary>
        /// Each backing field starts as an empty string, so a property left unset reads as empty
        /// rather than null.
        /// </summary>
        private string authorName = string.Empty;
        [JsonProperty("authorName")]
        public string AuthorName { get { return authorName; } set { authorName = value; } }

        private string text = string.Empty;
        [JsonProperty("text")]
        public string Text { get { return text; } set { text = value; } }

        private string anchorText = string.Empty;
        [JsonProperty("anchorText")]
        public string AnchorText { get { return anchorText; } set { anchorText = value; } }
    }
}
