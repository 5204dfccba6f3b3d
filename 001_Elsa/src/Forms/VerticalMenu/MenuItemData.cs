/*
 * Holds one top-level menu entry: title, icon key, action id, optional tooltip, parameter and
 * handler, plus nested sub-items. Strings start empty and the sub-item list starts non-null.
 */
using System;
using System.Collections.Generic;

namespace Elsa.Forms.VerticalMenu
{
    public class MenuItemData
    {
        public string Title { get; set; } = string.Empty;
        public string IconKey { get; set; } = string.Empty;
        public string ActionId { get; set; } = string.Empty;
        public string? ToolTip { get; set; }
        public object? ActionParameter { get; set; }
        public Action? ActionHandler { get; set; }
        public List<MenuSubItemData> SubItems { get; set; } = new List<MenuSubItemData>();
    }
}
