/*
 * Drives a guest browser page with master-detail grids: guests are loaded into a filtered
 * collection view, and a click on a guest row fills the order history and companion grids. A click
 * on an order row loads its steps into a fourth grid that is shown or hidden by changing the
 * layout. Reloading always goes through SetGuestListData, which replaces the view, so the text
 * filter is reattached each time. Guest edits and new guests run in dialogs whose callbacks reload
 * the list, and a context menu dispatches on each item's Tag.
 */
using AccompanyPC.Class;
using AccompanyPC.Dialog;
using AccompanyPC.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace AccompanyPC.Pages
{
    /// <summary>
    /// GuestPage.xaml 的互動邏輯
    /// </summary>
    public partial class GuestPage : Page
    {
        /// <summary>
        /// Default view over the latest loaded list; replaced on every reload and refreshed to
        /// re-run the filter.
        /// </summary>
        ICollectionView guestListView;
        /// <summary>
        /// Set only around the synchronous load in SetGuestListData; RefreshButton_OnClick does
        /// nothing while it is true.
        /// </summary>
        bool isLoading = false;
        public GuestPage()
        {
            InitializeComponent();
            // Starts with the order-step grid and splitter collapsed and the history border
            // spanning all three rows.
            ShowOrderStep(false);
            Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            SetGuestListData();
        }
        private void SetGuestListViewData(List<ACCoGuest> gl)
        {
            // GetDefaultView returns the shared default view for this list instance, so the filter
            // set next applies to whatever binds to it.
            guestListView = CollectionViewSource.GetDefaultView(gl);
            guestListView.Filter = IsSatisfied;
            dgGuests.ItemsSource = guestListView;
        }
        /// <summary>
        /// Filter predicate: an item is hidden only when the trimmed filter text is non-empty and
        /// the combo box text is one of the two known fields whose value lacks that text; any other
        /// combo text or a non-guest item keeps the row.
        /// </summary>
        private bool IsSatisfied(object item)
        {
            ACCoGuest acGuest = item as ACCoGuest;
            if (acGuest != null)
            {
                string s = CTbxFilter.CText.Trim();
                if (string.IsNullOrEmpty(s) == false)
                {
                    if (CBoxFilterGuest.Text == "姓名")
                    {
                        // Contains is ordinal and case-sensitive, so a filter "王" matches "王小明"
                        // but not a name without that character.
                        return acGuest.Name.Contains(s);
                    }
                    else if (CBoxFilterGuest.Text == "公務機")
                    {
                        return acGuest.Tel.Contains(s);
                    }
                }
            }
            return true;
        }
        private void SetGuestListData()
        {
            isLoading = true;
            // The signed-in user's center and the companies under it.
            List<ACCoGuest> gl = MainWindow.dbManager.Guest.searchGuest(SessionManager.GetSession("userSession").coCenter.co_id, "", "");
            // The filter is read from the controls each time it runs, so a new view starts out
            // filtered by whatever text is still in the box.
            SetGuestListViewData(gl);
            isLoading = false;
        }
        private void RefreshGuestListViewData()
        {
            try
            {
                // Re-evaluates IsSatisfied for every item; any exception from the refresh is
                // caught and ignored here.
                guestListView.Refresh();
            }
            catch (Exception)
            {
            }
        }

        private void CTbxFilter_OnEnterKeyPressed(object sender, RoutedEventArgs e)
        {
            // Blank input does not refresh, so the rows stay as the last refresh left them until
            // the refresh button clears the box and reloads.
            if (string.IsNullOrEmpty(CTbxFilter.CText.Trim()) == false)
            {
                RefreshGuestListViewData();
            }
            else
            {
                new ShowInfoDialog("提示", "條件為空", "確認", true).Show();
            }
        }
        private void FilterButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Null sender and args are passed because the Enter handler uses neither.
            CTbxFilter_OnEnterKeyPressed(null, null);
        }

        private void RefreshButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (isLoading == false)
            {
                // Clearing the text first means the filter attached by the reload keeps every row.
                CTbxFilter.CText = string.Empty;
                SetGuestListData();
            }
        }

        private void DgGuests_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                ACCoGuest guest = dataGrid.SelectedItem as ACCoGuest;
                if (guest != null)
                {
                    // The page and main menu stay disabled until the dialog's callback runs,
                    // whatever its result.
                    this.IsEnabled = false;
                    MainWindow window = (MainWindow)Window.GetWindow(this);
                    window.MainMenuSetEnable(false);
                    // The false argument is passed alongside an existing guest; BtNewGuest_OnClick
                    // passes true for a blank one.
                    NewGuestDialog newGuestDialog = new NewGuestDialog(window, guest, false);
                    newGuestDialog.ResultCallback = (result) =>
                    {
                        if (result == true)
                        {
                            SetGuestListData();
                        }
                        this.IsEnabled = true;
                        window.MainMenuSetEnable(true);
                    };
                    newGuestDialog.Show();
                }
            }
        }

        /// <summary>
        /// Runs in the preview phase, before the grid changes its selection, so the guest comes
        /// from the row under the pointer rather than SelectedItem.
        /// </summary>
        private void DgGuests_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var hitTestResult = System.Windows.Media.VisualTreeHelper.HitTest(dgGuests, e.GetPosition(dgGuests));
            if (hitTestResult == null)
                return;

            var visual = hitTestResult.VisualHit;

            // Clicks on the scrollbar leave selection and detail grids untouched.
            if (IsVisualAncestorOf<ScrollBar>(visual))
            {
                return;
            }

            // A click outside any row or cell, such as the empty area below the rows, clears the
            // selection and all three detail grids and collapses the step area.
            if (!IsVisualAncestorOf<DataGridRow>(visual) && !IsVisualAncestorOf<DataGridCell>(visual))
            {
                dgGuests.SelectedItem = null;
                dgOrderHistory.ItemsSource = null;
                dgCompanions.ItemsSource = null;
                dgOrderStep.ItemsSource = null;
                ShowOrderStep(false);
            }
            else
            {
                var row = DataGridHelper.FindVisualParent<DataGridRow>(visual);
                if (row == null)
                    return;

                var item = row.Item;
                // Skips the placeholder row that a grid shows for adding new items.
                if (item != null && item != CollectionView.NewItemPlaceholder)
                {
                    if (item is ACCoGuest guest)
                    {
                        DgGuests_OnSelectionChanged(guest.GuestId);
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from the hit element, returning true at the first ancestor, or
        /// the element itself, of type T; returns false when the root is passed.
        /// </summary>
        private bool IsVisualAncestorOf<T>(DependencyObject visual) where T : DependencyObject
        {
            while (visual != null)
            {
                if (visual is T)
                    return true;

                visual = System.Windows.Media.VisualTreeHelper.GetParent(visual);
            }

            return false;
        }
        /// <summary>
        /// Called with an id, not by a SelectionChanged event; it also clears the step grid because
        /// any previously selected order belongs to another guest.
        /// </summary>
        private void DgGuests_OnSelectionChanged(int GuestId)
        {
            List<ACCoOrder> Orders = MainWindow.dbManager.SQL.OrdersByGuestId(GuestId);
            dgOrderHistory.ItemsSource = Orders;
            dgOrderStep.ItemsSource = null;
            ShowOrderStep(false);
            SetCompanionList(GuestId);
        }

        private void SetCompanionList(int guestId)
        {
            dgCompanions.ItemsSource = MainWindow.dbManager.Patient.selectCompanionList(guestId);
        }

        private void DgCompanions_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgCompanions.SelectedItem is ACCoPatient companion)
            {
                new CompanionInputDialog(Window.GetWindow(this), companion)
                {
                    // The list is reloaded whatever result the dialog reports.
                    ResultCallback = (result) => SetCompanionList(companion.GuestId)
                }.Show();
            }
        }
        private void DgOrderHistory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                ACCoOrder acOrder = dataGrid.SelectedItem as ACCoOrder;
            }
        }
        /// <summary>
        /// Same hit-test pattern as the guest grid, one level down: empty-area clicks clear the
        /// order selection and steps, and row clicks load that order's steps.
        /// </summary>
        private void DgOrderHistory_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var hitTestResult = System.Windows.Media.VisualTreeHelper.HitTest(dgOrderHistory, e.GetPosition(dgOrderHistory));
            if (hitTestResult == null)
                return;

            var visual = hitTestResult.VisualHit;

            if (IsVisualAncestorOf<ScrollBar>(visual))
            {
                return;
            }

            if (!IsVisualAncestorOf<DataGridRow>(visual) && !IsVisualAncestorOf<DataGridCell>(visual))
            {
                dgOrderHistory.SelectedItem = null;
                dgOrderStep.ItemsSource = null;
                ShowOrderStep(false);
            }
            else
            {
                var row = DataGridHelper.FindVisualParent<DataGridRow>(visual);
                if (row == null)
                    return;

                var item = row.Item;
                if (item != null && item != CollectionView.NewItemPlaceholder)
                {
                    if (item is ACCoOrder order)
                    {
                        GetOrderStep(order.order_id);
                    }
                }
            }
        }

        /// <summary>
        /// An empty step list is treated like no selection: the grid is cleared and its area
        /// collapsed instead of showing an empty grid.
        /// </summary>
        private void GetOrderStep(int order_id)
        {
            List<OrderStep> os = MainWindow.dbManager.SQL.GetOrderStepList(order_id);
            if (os.Count > 0)
            {
                dgOrderStep.ItemsSource = os;
                ShowOrderStep(true);
            }
            else
            {
                dgOrderStep.ItemsSource = null;
                ShowOrderStep(false);
            }
        }
        /// <summary>
        /// Visible: splitter and step border shown, history border spans one row. Hidden: both
        /// collapsed, history spans three rows so it fills the space they leave.
        /// </summary>
        private void ShowOrderStep(bool show)
        {
            if (show)
            {
                gsHistory.Visibility = Visibility.Visible;
                bdOrderStep.Visibility = Visibility.Visible;
                Grid.SetRowSpan(bdOrderHistory, 1);
            }
            else
            {
                gsHistory.Visibility = Visibility.Collapsed;
                bdOrderStep.Visibility = Visibility.Collapsed;
                Grid.SetRowSpan(bdOrderHistory, 3);
            }
        }
        private void BtNewGuest_OnClick(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;
            MainWindow window = (MainWindow)Window.GetWindow(this);
            window.MainMenuSetEnable(false);
            // Opens the dialog for a new guest with id 0 and empty strings; the callback is the
            // same as for editing from a double click.
            NewGuestDialog newGuestDialog = new NewGuestDialog(window, 0, "", "", true);
            newGuestDialog.ResultCallback = (result) =>
            {
                if (result == true)
                {
                    SetGuestListData();
                }
                this.IsEnabled = true;
                window.MainMenuSetEnable(true);
            };
            newGuestDialog.Show();
        }

        private void DgGuests_MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            MenuItem sendMenu = sender as MenuItem;
            ACCoGuest SelectedGuest = dgGuests.SelectedItem as ACCoGuest;
            // Every menu action needs a selected guest; without one the click is ignored.
            if (SelectedGuest == null) return;

            // Tag values 0 to 3 are set on the menu items in the XAML.
            switch (int.Parse(sendMenu.Tag.ToString()))
            {
                // Opens the same edit dialog as a double click but without disabling the page or
                // main menu.
                case 0:
                    new NewGuestDialog(Window.GetWindow(this), SelectedGuest, false)
                    {
                        ResultCallback = (result) =>
                        {
                            if (result == true)
                            {
                                SetGuestListData();
                            }
                        }
                    }.Show();
                    break;
                case 1:
                    // '-', '(', ')' and spaces are removed. For example, "02-1234" becomes "021234",
                    // which has 6 characters and is not dialed.
                    string tel = SelectedGuest.Tel.Replace("-", "").Replace("(", "").Replace(")", "").Replace(" ", "");
                    // Numbers left shorter than 8 characters after stripping, or empty ones, end
                    // the handler without a call.
                    if (string.IsNullOrEmpty(tel) || tel.Length < 8) return;
                    MSP_Tcp msp_tcp = new MSP_Tcp();
                    msp_tcp.Call("CALL", tel);
                    break;
                case 3:
                    // Adds a companion for this guest, passing its id and phone, and reloads the
                    // companion grid after the dialog returns.
                    new CompanionInputDialog(Window.GetWindow(this), SelectedGuest.GuestId, SelectedGuest.Tel)
                    {
                        ResultCallback = (result) => SetCompanionList(SelectedGuest.GuestId)
                    }.Show();
                    break;
                case 2:
                    // The callback is empty, so nothing on the page is reloaded after this dialog
                    // closes.
                    new BillKeyManager(Window.GetWindow(this), SelectedGuest)
                    {
                        ResultCallback = (result) =>
                        {
                        }
                    }.Show();
                    break;
                default:
                    // Any other Tag shows an info dialog that begins with the clicked item's
                    // header text.
                    new ShowInfoDialog("提示", sendMenu.Header.ToString() + " , 但這個功能尚未開通!!", "確認", true).Show();
                    break;
            }
        }
    }
}
