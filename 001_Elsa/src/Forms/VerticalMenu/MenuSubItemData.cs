/*
 * Holds one nested menu entry: text, action id, optional parameter and handler. Strings default to
 * empty.
 */
using System;

namespace Elsa.Forms.VerticalMenu
{
    public class MenuSubItemData
    {
        public string Text { get; set; } = string.Empty;
        public string ActionId { get; set; } = string.Empty;
        public object? ActionParameter { get; set; }
        public Action? ActionHandler { get; set; }
    }
}
