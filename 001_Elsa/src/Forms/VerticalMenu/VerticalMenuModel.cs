/*
 * Builds a fixed two-level menu description: six top-level entries, each with a title, an icon
 * key, an action identifier, a handler and a list of sub-entries, where each sub-entry holds
 * display text, an identifier and a handler. The constructor calls a static factory once and
 * stores the result in a property that only this class can assign, so the whole tree exists as
 * soon as the object does. Display text is read from Strings, and most action identifiers come
 * from GaElementIds, which is why the analytics namespace is imported. Nothing in this class runs
 * any handler; it only holds the data.
 */
using Elsa.Analytics;
using System;
using System.Collections.Generic;

namespace Elsa.Forms.VerticalMenu
{
    /// <summary>
    /// The class has no members beyond the menu list and the code that fills it. Any code that
    /// renders the menu reads MenuItems and decides when to call each ActionHandler.
    /// </summary>
    public class VerticalMenuModel
    {
        /// <summary>
        /// Only the constructor assigns this property, so outside code can't swap in another list.
        /// The List is still handed out by reference, though, so code holding the model can add,
        /// remove or reorder entries in place. The property is never null once construction
        /// finishes, because the factory always returns a new list.
        /// </summary>
        public List<MenuItemData> MenuItems { get; private set; }

        /// <summary>
        /// Takes no arguments, so every instance starts with the same entries in the same order.
        /// </summary>
        public VerticalMenuModel()
        {
            // The factory runs again for each new model, so two models never share list, item or
            // delegate objects. Editing one model's MenuItems does not affect another model.
            MenuItems = CreateMenuItems();
        }

        /// <summary>
        /// Static because it reads no instance state. Each call returns a newly built list. The
        /// entries appear in this order: version check, clear cache, troubleshooting, community,
        /// help, configuration. Their sub-entry counts are 6, 1, 5, 4, 5 and 2, which gives 6
        /// top-level entries and 6+1+5+4+5+2 = 23 sub-entries in all.
        /// </summary>
        private static List<MenuItemData> CreateMenuItems()
        {
            // The collection and object initializers build the whole tree in one expression.
            // Within each list, entries appear in the order they are written here. To add an
            // entry, insert a MenuItemData at the position it should hold and set Title, IconKey,
            // ActionId, ActionHandler and SubItems on it. Any property left out of an initializer
            // keeps its default value, which is null for reference types such as SubItems or
            // ActionHandler. Code that walks the tree or calls handlers would then meet that null.
            // Sub-entries follow the same rule for Text, ActionId and ActionHandler.
            return new List<MenuItemData>
            {
                new MenuItemData
                {
                    //Version check
                    Title = Strings.GetVersionCheck,
                    IconKey = "IcUpdates",
                    ActionId = GaElementIds.MenuAddinInfoCheckUpdates,
                    ActionHandler = () =>
                    {
                    },
                    SubItems = new List<MenuSubItemData>
                    {
                        new MenuSubItemData {Text = Strings.GetCheckForUpdates, ActionId = GaElementIds.MenuAddinInfoCheckForUpdates, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetLatestUpdates, ActionId = GaElementIds.MenuAddinInfoLatestUpdates, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetNightlyUpdates, ActionId = GaElementIds.MenuAddinInfoNightlyUpdates, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetIgnorePluginUpdatesToday, ActionId = GaElementIds.MenuAddinInfoIgnorePluginUpdatesToday, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetIgnorePluginUpdatesSession, ActionId = GaElementIds.MenuAddinInfoIgnorePluginUpdatesSession, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetShowSuppressedUpdateReasons, ActionId = GaElementIds.MenuAddinInfoShowSuppressedReasons, ActionHandler = () =>
                        {
                        } }
                    }
                },
                new MenuItemData
                {
                    //Fix Problems
                    Title = Strings.GetClearCacheAndRestart,
                    IconKey = "IcClearCache",
                    ActionId = GaElementIds.MenuSettingsFixProblems,
                    ActionHandler = () =>
                    {
                    },
                    SubItems = new List<MenuSubItemData>
                    {
                        new MenuSubItemData {Text = Strings.GetResetToDefaultSettings, ActionId = GaElementIds.MenuSettingsResetToDefault, ActionHandler = () =>
                        {
                        } }
                    }
                },
                new MenuItemData
                {
                    //Diagnostics
                    Title = Strings.GetTroubleshooting,
                    IconKey = "IcDiagnostics",
                    ActionId = GaElementIds.MenuTroubleshootingDiagnostics,
                    ActionHandler = () =>
                    {
                    },
                    SubItems = new List<MenuSubItemData>
                    {
                        new MenuSubItemData {Text = Strings.GetDiagnostics, ActionId = GaElementIds.MenuTroubleshootingDiagnosticsOverview, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetDiagnosticsLogs, ActionId = GaElementIds.MenuTroubleshootingDiagnosticsLogs, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetDiagnosticsEnvironment, ActionId = GaElementIds.MenuTroubleshootingDiagnosticsEnvironment, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetDiagnosticsConnection, ActionId = GaElementIds.MenuTroubleshootingDiagnosticsConnection, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetDiagnosticsExport, ActionId = GaElementIds.MenuTroubleshootingDiagnosticsExport, ActionHandler = () =>
                        {
                        } }
                    }
                },
                new MenuItemData
                {
                    //Community items
                    Title = Strings.GetCommunityWarmth,
                    IconKey = "IcCommunity",
                    ActionId = GaElementIds.MenuHelpCommunityWarmth,
                    ActionHandler = () =>
                    {
                    },
                    SubItems = new List<MenuSubItemData>
                    {
                        new MenuSubItemData {Text = Strings.GetWebsite, ActionId = GaElementIds.MenuHelpCrmMentalityProject, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetCompanionApp, ActionId = GaElementIds.MenuHelpCompanionApp, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetTalkToUs, ActionId = GaElementIds.MenuHelpTalkToUs, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetSupport, ActionId = GaElementIds.MenuHelpSupport, ActionHandler = () =>
                        {
                        } }
                    }
                },
                new MenuItemData
                {
                    //Help items
                    Title = Strings.GetHelp,
                    IconKey = "IcHelp",
                    ActionId = "IcHelp",
                    ActionHandler = () =>
                    {
                    },
                    SubItems = new List<MenuSubItemData>
                    {
                        new MenuSubItemData {Text = Strings.GetElsaYoutubeChannel, ActionId = GaElementIds.MenuHelpElsaYoutubeChannel, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetVideoTutorials, ActionId = GaElementIds.MenuHelpVideoTutorials, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetUserGuide, ActionId = GaElementIds.MenuHelpUserGuide, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetKeyboardShortcuts, ActionId = GaElementIds.MenuHelpKeyboardShortcuts, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetReleaseNotes, ActionId = GaElementIds.MenuHelpReleaseNotes, ActionHandler = () =>
                        {
                        } }
                    }
                },
                new MenuItemData
                {
                    //Addin info
                    Title = Strings.GetConfiguration,
                    IconKey = "IcSettings",
                    ActionId = GaElementIds.MenuAddinInfoConfiguration,
                    ActionHandler = () =>
                    {
                    },
                    SubItems = new List<MenuSubItemData>
                    {
                        //Basic
                        new MenuSubItemData {Text = Strings.GetBasicMode, ActionId = GaElementIds.MenuAddinInfoBasicMode, ActionHandler = () =>
                        {
                        } },
                        new MenuSubItemData {Text = Strings.GetPluginShowLess, ActionId = GaElementIds.MenuAddinInfoPluginShowLess, ActionHandler = () =>
                        {
                        } }
                    }
                }

            };
        }
    }
}
