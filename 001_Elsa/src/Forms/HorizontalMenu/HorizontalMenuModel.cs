/*
 * Builds the fixed list of top-level entries for the horizontal menu, each with a title, icon key,
 * action id, handler and an empty sub-item list. A save entry is added only when the
 * authentication feature flag is on. The first two handlers reach the add-in's renderer through
 * null-conditional calls, so they do nothing if any link is null. MenuItemData and MenuSubItemData
 * only hold data.
 */
using System;
using System.Collections.Generic;

namespace Elsa.Forms.HorizontalMenu
{
    public class HorizontalMenuModel
    {
        public List<MenuItemData> MenuItems { get; private set; }
       
        public HorizontalMenuModel(Action onRefresh, Action onToggleOverlay, Action onSaveMain, Action onSaveMenu)
        {
            MenuItems = BuildMenuItems(onRefresh, onToggleOverlay, onSaveMain, onSaveMenu);
        }
        
        private static List<MenuItemData> BuildMenuItems(Action onRefresh, Action onToggleOverlay,  Action onSaveMain, Action onSaveMenu)
        {
            // Read once at build time: the captured key does not follow later visibility changes,
            // and any exception yields "open_overlay".
            var visibleIconKey = GetVisibleIconKey();

            var items = new List<MenuItemData>
            {
                new() { Title = "문서 포커스", IconKey = "go_back_history", ActionId = "go_back_history", ActionHandler = _ => ThisAddIn.Instance?.GetAddinServices()?.ActiveWindowRenderer?.GoBackToPreviousSelection(), SubItems = new List<MenuSubItemData>() },
                new() { Title = "문서 변경점", IconKey = "go_forward_history", ActionId = "go_forward_history", ActionHandler = _ => ThisAddIn.Instance?.GetAddinServices()?.ActiveWindowRenderer?.GoForwardToNextSelection(), SubItems = new List<MenuSubItemData>() },
                new() { Title = "조항찾기", IconKey = "refresh", ActionId = "refresh", ActionHandler = _ => onRefresh(), SubItems = new List<MenuSubItemData>() },
                new() { Title = "문서 비우기", IconKey = visibleIconKey, ActionId = "toggle_overlay", ActionHandler = _ => onToggleOverlay(), SubItems = new List<MenuSubItemData>() },
            };

            if (Elsa.Configuration.FeatureConfiguration.MellatiaAuthentication)
            {
                // A parameter equal to "mi_main", ignoring case, runs onSaveMenu; any other value,
                // null included, runs onSaveMain.
                items.Add(new() { Title = "새 조항 등록", IconKey = "miSave", ActionId = "miSave", ActionHandler = param => { if (string.Equals(param as string, "mi_main", StringComparison.OrdinalIgnoreCase)) onSaveMenu(); else onSaveMain(); }, SubItems = new List<MenuSubItemData>() });
            }

            return items;
        }

        private static string GetVisibleIconKey()
        {
            try
            {
                return ThisAddIn.Instance.OverlayVisibilityService.IsVisible
                    ? "close_overlay"
                    : "open_overlay";
            }
            catch
            {
                return "open_overlay";
            }
        }
    }

    public class MenuSubItemData
    {
        public string Text { get; set; } = string.Empty;
        public string ActionId { get; set; } = string.Empty;
        public object? ActionParameter { get; set; }
        public Action? ActionHandler { get; set; }
    }
    
    public class MenuItemData
    {
        public string Title { get; set; } = string.Empty;
        public string IconKey { get; set; } = string.Empty;
        public string? ToolTip { get; set; }
        public string ActionId { get; set; } = string.Empty;
        public object? ActionParameter { get; set; }
        
        public Action<object?>? ActionHandler { get; set; }

        /// <summary>
        /// Defaults to an empty array, so it is never null unless set to null.
        /// </summary>
        public IReadOnlyList<MenuSubItemData> SubItems { get; set; } = Array.Empty<MenuSubItemData>();

    }
}
