/*
 * Turns a HorizontalMenuModel into bindable view models for a horizontal menu. Each item and
 * sub-item gets a RelayCommand that reports the click through GaUiEventTracker and then runs that
 * item's handler. The Comments item also re-reads the overlay visibility after its handler runs,
 * so its icon follows the new state. SelectedMenuItem raises PropertyChanged so the view can track
 * the current selection.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Elsa.Analytics;
using Elsa.Forms.VerticalMenu;
using Elsa.Mvvm;

namespace Elsa.Forms.HorizontalMenu
{
    public class HorizontalMenuViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<MenuItemViewModel> menuItems;
        private MenuItemViewModel selectedMenuItem;

        /// <summary>
        /// Delegates to the main constructor with a model created from four empty actions.
        /// </summary>
        public HorizontalMenuViewModel() : this(new HorizontalMenuModel(() => { }, () => { }, () => { }, () => { }))
        {
        }

        public HorizontalMenuViewModel(HorizontalMenuModel model)
        {
            menuItems = new ObservableCollection<MenuItemViewModel>();
            foreach (var itemData in model.MenuItems)
            {
                var menuItem = new MenuItemViewModel
                {
                    Title = itemData.Title,
                    ActionId = itemData.ActionId,
                    IconKey = itemData.IconKey,
                };

                // An ordinal match on the action id picks the Comments command. Its icon key is
                // recomputed only after the handler runs, so it reflects the overlay state that
                // the handler left behind.
                if (string.Equals(itemData.ActionId, MenuRows.Comments, System.StringComparison.Ordinal))
                {
                    menuItem.ClickCommand = new RelayCommand(p =>
                    {
                        TrackMenuClick(itemData, p);
                        // A null handler is skipped, but the click has already been tracked.
                        itemData.ActionHandler?.Invoke(p);
                        // Refresh the icon after the action has run
                        menuItem.IconKey = GetCommentsIconKey();
                    });
                }
                else
                {
                    menuItem.ClickCommand = new RelayCommand(p =>
                    {
                        TrackMenuClick(itemData, p);
                        itemData.ActionHandler?.Invoke(p);
                    });
                }

                foreach (var subItemData in itemData.SubItems)
                {
                    // Sub-items without a handler get a no-op command, so ClickCommand is never
                    // null. Those with a handler report the click with a null label and then call
                    // the handler, which takes no parameter.
                    menuItem.SubItems.Add(new MenuSubItemViewModel
                    {
                        Text = subItemData.Text,
                        ActionId = subItemData.ActionId,
                        ClickCommand = subItemData.ActionHandler != null
                            ? new RelayCommand(_ =>
                            {
                                GaUiEventTracker.TrackMenuClick("Menu,Command", subItemData.Text, subItemData.ActionId, null);
                                subItemData.ActionHandler.Invoke();
                            })
                            : new RelayCommand(p => { }),
                    });
                }

                MenuItems.Add(menuItem);
            }
        }

        /// <summary>
        /// Recreates the collection if the field is null, although the constructor has already set
        /// it.
        /// </summary>
        public ObservableCollection<MenuItemViewModel> MenuItems => menuItems ?? (menuItems = new ObservableCollection<MenuItemViewModel>());

        public MenuItemViewModel SelectedMenuItem
        {
            get => selectedMenuItem;
            set
            {
                // Raises PropertyChanged on every assignment, even when the value has not changed.
                selectedMenuItem = value;
                OnPropertyChanged(nameof(SelectedMenuItem));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private static string GetCommentsIconKey()
        {
            try
            {
                return global::Elsa.ThisAddIn.Instance.OverlayVisibilityService.IsVisible
                    ? "Comments-Display"
                    : "Comments-Hide";
            }
            catch
            {
                // Any exception while reading the add-in's overlay service falls back to the
                // hidden icon key.
                return "Comments-Hide";
            }
        }

        private static void TrackMenuClick(MenuItemData itemData, object parameter)
        {
            // The match ignores case, so "from-coworkers-emails" yields "From coworkers/Emails". A
            // null or non-string parameter becomes null through the as cast and takes the other
            // label.
            var gaLabel = string.Equals(parameter as string, "From-Coworkers-Emails", System.StringComparison.OrdinalIgnoreCase) ? "From coworkers/Emails" : "Only from coworkers ";
            GaUiEventTracker.TrackMenuClick("Menu,Command", itemData.Title, itemData.ActionId, "Menu Label:" + gaLabel);
        }
    }
}
