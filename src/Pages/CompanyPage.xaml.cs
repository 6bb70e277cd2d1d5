/*
 * Shows a filterable grid of companies and lets the user open, create and act on them.
 * ReloadCompany queries companies by the selected center, jisa and member ids and wraps them in an
 * ObservableCollection whose default view is filtered by FilterCompany. InitializeComboBox then
 * fills four cascading combo boxes from selectCompanyList. Each combo selection refreshes that
 * view and, for the upper three, fills the next level down, while toggle buttons and a text box
 * narrow rows by active value and by name or phone. The edit and create dialogs report back
 * through ResultCallback, which reloads the list and the combo data when sql_result is true.
 */
using AccompanyPC.Class;
using AccompanyPC.Dialog;
using AccompanyPC.Models;
using AccompanyPC.UserControls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace AccompanyPC.Pages
{
    /// <summary>
    /// CompanyPage.xaml 的互動邏輯
    /// </summary>
    public partial class CompanyPage : Page
    {
        /// <summary>
        /// Default view over the collection built by LoadCompany. SearchCompany refreshes it and
        /// BtNewCompany_Click appends rows through its SourceCollection. It is null until the first
        /// ReloadCompany.
        /// </summary>
        private System.ComponentModel.ICollectionView _collectionView;
        /// <summary>
        /// JSON of the hierarchy last bound to the combo boxes. An unchanged list then skips
        /// rebinding, which would reset the user's selections. Serializing a list never yields an
        /// empty string, so the first load always binds.
        /// </summary>
        private string _lastJson = "";

        public CompanyPage()
        {
            InitializeComponent();
            InitializeToggleButton();

            this.Loaded += Page_Loaded;

            // Users whose session role is below 2 do not see the new-company button.
            if (SessionManager.GetSession("userSession").role < 2)
            {
                BtNewCompany.Visibility = Visibility.Hidden;
            }
            // Turned on once the controls exist, so later combo selection changes refresh the grid
            // filter.
            _IsFilterComboBox = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // ReloadCompany runs first so _collectionView exists before the combo cascade calls
            // SearchCompany. With nothing selected yet, every id is passed as 0.
            ReloadCompany();
            InitializeComboBox();
        }

        #region -- 初始化 --
        private void InitializeToggleButton()
        {
            // All seven status toggles start checked, so FilterCompany initially hides no row by
            // active value.
            TB_Near.IsChecked = true;
            TB_Polymerization.IsChecked = true;
            TB_interim.IsChecked = true;
            TB_Out.IsChecked = true;
            TB_UA.IsChecked = true;
            TB_UB.IsChecked = true;
            TB_UC.IsChecked = true;
        }

        /// <summary>
        /// Each group item exposes centerList, each center jisaList and each jisa memberList. Every
        /// item has co_id and co_name, all read through dynamic.
        /// </summary>
        private List<object> _AllCompanyList;

        private void InitializeComboBox()
        {
            // Fetched on each page load and after each successful dialog. The JSON comparison
            // below decides whether the boxes are rebound.
            _AllCompanyList = MainWindow.dbManager.SQL.selectCompanyList("");

            string newJson = JsonConvert.SerializeObject(_AllCompanyList);
            if (newJson != _lastJson)
            {
                _lastJson = newJson;
                FreshComboBox();
            }
        }

        private void FreshComboBox()
        {
            CbxGroup.ItemsSource = _AllCompanyList;
            CbxGroup.DisplayMemberPath = "co_name";
            // Handlers are removed before they are added, so repeated calls never attach them
            // twice. A double attachment would run each cascade and refresh twice per selection.
            CbxGroup.SelectionChanged -= Group_SelectionChanged;
            CbxCenter.SelectionChanged -= Center_SelectionChanged;
            CbxJisa.SelectionChanged -= Jisa_SelectionChanged;
            CbxMember.SelectionChanged -= Member_SelectionChanged;
            CbxGroup.SelectionChanged += Group_SelectionChanged;
            CbxCenter.SelectionChanged += Center_SelectionChanged;
            CbxJisa.SelectionChanged += Jisa_SelectionChanged;
            CbxMember.SelectionChanged += Member_SelectionChanged;
            if (CbxCenter.Items.Count > 0)
            {
                CbxCenter.SelectedIndex = 0;
            }
            // Levels fixed in the user's session are selected by name and then locked, so the user
            // can only choose beneath their own unit. Setting CbxGroup.Text raises
            // Group_SelectionChanged, which fills the centers before CbxCenter.Text is matched
            // against them.
            var activeUser = SessionManager.GetSession("userSession");
            if (activeUser != null)
            {
                if (activeUser.coGroup.co_id > 0)
                {
                    CbxGroup.Text = activeUser.coGroup.co_name;
                    CbxGroup.IsEnabled = false;
                }
                if (activeUser.coCenter.co_id > 0)
                {
                    CbxCenter.Text = activeUser.coCenter.co_name;
                    CbxCenter.IsEnabled = false;
                }
                if (activeUser.coJisa.co_id > 0)
                {
                    CbxJisa.Text = activeUser.coJisa.co_name;
                    CbxJisa.IsEnabled = false;
                }
                if (activeUser.coMember.co_id > 0)
                {
                    CbxMember.Text = activeUser.coMember.co_name;
                    CbxMember.IsEnabled = false;
                }
            }
            // Selecting the first group raises Group_SelectionChanged, which fills the center box
            // and cascades down through jisa and member. A group already selected from the session
            // above is kept.
            if (CbxGroup.SelectedIndex < 0) CbxGroup.SelectedIndex = 0;
        }

        /// <summary>
        /// Refreshes the view with the selections as they are now, then swaps in the chosen group's
        /// centerList. Selecting center 0 raises Center_SelectionChanged, so one group change
        /// refreshes the view once per level as the cascade runs down.
        /// </summary>
        private void Group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsFilterComboBox)
            {
                SearchCompany();
            }
            dynamic groupSelectedItem = CbxGroup.SelectedItem;
            if (groupSelectedItem != null)
            {
                CbxCenter.ItemsSource = groupSelectedItem.centerList;
                CbxCenter.DisplayMemberPath = "co_name";
                // Clearing ItemsSource drops the jisa and member selections to null, which
                // FilterCompany reads as 0 until the cascade refills them.
                CbxJisa.ItemsSource = null;
                CbxMember.ItemsSource = null;
                // An empty centerList leaves no center selected, so the jisa and member boxes stay
                // empty.
                if (CbxCenter.Items.Count > 0)
                {
                    CbxCenter.SelectedIndex = 0;
                }
            }
        }

        private void Center_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsFilterComboBox)
            {
                SearchCompany();
            }
            // Same pattern one level down. Picking a center replaces the jisa list, clears members
            // and selects the first jisa to continue the cascade.
            dynamic centerSelectedItem = CbxCenter.SelectedItem;
            if (centerSelectedItem != null)
            {
                CbxJisa.ItemsSource = centerSelectedItem.jisaList;
                CbxJisa.DisplayMemberPath = "co_name";
                CbxMember.ItemsSource = null;
                if (CbxJisa.Items.Count > 0)
                {
                    CbxJisa.SelectedIndex = 0;
                }
            }
        }

        private void Jisa_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsFilterComboBox)
            {
                SearchCompany();
            }
            // Last cascading step. No box lies below member, so Member_SelectionChanged only
            // refreshes.
            dynamic JisaSelectedItem = CbxJisa.SelectedItem;
            if (JisaSelectedItem != null)
            {
                CbxMember.ItemsSource = JisaSelectedItem.memberList;
                CbxMember.DisplayMemberPath = "co_name";
                if (CbxMember.Items.Count > 0)
                {
                    CbxMember.SelectedIndex = 0;
                }
            }
        }

        private void Member_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsFilterComboBox)
            {
                SearchCompany();
            }
        }
        #endregion

        #region -- 事件 --
        private void LoadCompany(List<ACCoCompany> companyList)
        {
            // Each call builds a fresh collection and view, replacing the previous grid source.
            // The Filter delegate reads the controls' current state on every Refresh.
            ObservableCollection<ACCoCompany> oc = new ObservableCollection<ACCoCompany>(companyList);
            _collectionView = CollectionViewSource.GetDefaultView(oc);
            _collectionView.Filter = FilterCompany;
            DgCompany.ItemsSource = _collectionView;
        }

        // 過濾方法
        private bool FilterCompany(object item)
        {
            // Each hierarchy level with a selected id above 0 must equal the company's id at that
            // level. For example, center 5 selected hides a company whose coCenter.co_id is 7.
            // Then an unchecked toggle hides its active value: TB_Near 0, TB_Polymerization 1,
            // TB_interim 2, TB_Out 3, TB_UA 10, TB_UB 20, TB_UC 30. Other active values are never
            // hidden by toggles.
            if (item is ACCoCompany company)
            {
                var groupSelectedItem = CbxGroup.SelectedItem;
                var centerSelectedItem = CbxCenter.SelectedItem;
                var JisaSelectedItem = CbxJisa.SelectedItem;
                var MemberSelectedItem = CbxMember.SelectedItem;

                // A null selection becomes 0, meaning no restriction at that level. A selected
                // item's co_id is read dynamically and converted to int at runtime.
                int selectGroupID = groupSelectedItem == null ? 0 : (groupSelectedItem as dynamic).co_id;
                int selectCenterID = centerSelectedItem == null ? 0 : (centerSelectedItem as dynamic).co_id;
                int selectJisaID = JisaSelectedItem == null ? 0 : (JisaSelectedItem as dynamic).co_id;
                int selectMemberID = MemberSelectedItem == null ? 0 : (MemberSelectedItem as dynamic).co_id;

                if (selectGroupID > 0 && company.coGroup.co_id != selectGroupID)
                    return false;
                if (selectCenterID > 0 && company.coCenter.co_id != selectCenterID)
                    return false;
                if (selectJisaID > 0 && company.coJisa.co_id != selectJisaID)
                    return false;
                if (selectMemberID > 0 && company.coMember.co_id != selectMemberID)
                    return false;
                if (TB_Near.IsChecked == false && company.active == 0)
                    return false;
                if (TB_Polymerization.IsChecked == false && company.active == 1)
                    return false;
                if (TB_interim.IsChecked == false && company.active == 2)
                    return false;
                if (TB_Out.IsChecked == false && company.active == 3)
                    return false;
                if (TB_UA.IsChecked == false && company.active == 10)
                    return false;
                if (TB_UB.IsChecked == false && company.active == 20)
                    return false;
                if (TB_UC.IsChecked == false && company.active == 30)
                    return false;

                // A non-empty text is matched with case-sensitive ordinal Contains against co_name
                // or tel, chosen by CbxFilter's displayed text. Any other option text lets the row
                // through.
                var filterText = CTbxFilter.CText.Trim();
                if (!string.IsNullOrEmpty(filterText))
                {
                    if (CbxFilter.Text == "公司名稱")
                    {
                        return company.co_name.Contains(filterText);
                    }
                    else if (CbxFilter.Text == "電話號碼")
                    {
                        return company.tel.Contains(filterText);
                    }
                }
            }
            // Rows that pass every check, and items that are not ACCoCompany, are shown.
            return true;
        }

        /// <summary>
        /// When false, combo changes only cascade and do not refresh the view.
        /// </summary>
        private bool _IsFilterComboBox;

        private void ToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The text filter is cleared first, so the status toggles alone decide what the
            // refresh shows.
            CTbxFilter.CText = string.Empty;
            SearchCompany();
        }

        #region -- 搜尋 --
        private void SearchCompany()
        {
            try
            {
                // Re-evaluates FilterCompany for every item. Any exception, for example from the
                // dynamic co_id reads, is shown in a dialog instead of escaping the event handler.
                _collectionView.Refresh();
            }
            catch (Exception ex)
            {
                new ShowInfoDialog("資訊提示", ex.Message, "確定", false).Show();
            }
        }

        private void CTbxFilter_OnEnterKeyPressed(object sender, RoutedEventArgs e)
        {
            var filterText = CTbxFilter.CText.Trim();
            // A text search first checks all seven status toggles, so matches are found across
            // every status. Setting IsChecked in code does not raise their Click, so the view
            // refreshes only once. A blank entry only shows a prompt.
            if (!string.IsNullOrEmpty(filterText))
            {
                TB_Near.IsChecked = true;
                TB_Polymerization.IsChecked = true;
                TB_interim.IsChecked = true;
                TB_Out.IsChecked = true;
                TB_UA.IsChecked = true;
                TB_UB.IsChecked = true;
                TB_UC.IsChecked = true;
                SearchCompany();
            }
            else
            {
                new ShowInfoDialog("資訊提示", "請輸入搜尋訊息!", "確定", false).Show();
            }
        }

        private void FilterButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Passes null sender and args, which the handler never reads.
            CTbxFilter_OnEnterKeyPressed(null, null);
        }
        private void RefreshButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Skipped while a reload is marked as running. The text box is cleared so the new view
            // is not narrowed by an old search.
            if (!_IsReloadingCompany)
            {
                CTbxFilter.CText = string.Empty;
                ReloadCompany();
            }
        }
        #endregion
        #endregion

        #region -- 刷新頁面 --
        private bool _IsReloadingCompany;

        private void ReloadCompany()
        {
            // Marks a reload as running, which RefreshButton_OnClick checks.
            _IsReloadingCompany = true;

            // A level with nothing selected is passed as 0. The query has no group parameter.
            int groupId = CbxGroup.SelectedItem == null ? 0 : (CbxGroup.SelectedItem as dynamic).co_id;
            int centerId = CbxCenter.SelectedItem == null ? 0 : (CbxCenter.SelectedItem as dynamic).co_id;
            int jisaId = CbxJisa.SelectedItem == null ? 0 : (CbxJisa.SelectedItem as dynamic).co_id;
            int memberId = CbxMember.SelectedItem == null ? 0 : (CbxMember.SelectedItem as dynamic).co_id;
            // Only the three lower ids are sent, followed by 0 and two empty strings. The result
            // replaces the grid's whole source.
            List<ACCoCompany> companyList = MainWindow.dbManager.Company.GetCompanyList(centerId, jisaId, memberId, 0, "", "");
            LoadCompany(companyList);

            _IsReloadingCompany = false;
        }
        #endregion

        /// -- 資料表 --
        private void DgCompany_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                var mousePosition = Mouse.GetPosition(dataGrid);
                // The cell under the pointer is found by hit-testing and walking up the visual
                // tree. A double-click that lands outside a cell returns here.
                var cell = DataGridHelper.FindVisualParent<DataGridCell>(VisualTreeHelper.HitTest(dataGrid, mousePosition).VisualHit);
                if (cell == null) return;

                var column = cell.Column;

                if (column == null) return;
                // The dialog receives the grid's selected item, not the row under the cell. Clicks
                // in the column headed 選擇 are ignored.
                if (dataGrid.SelectedItem is ACCoCompany ACCoCompany)
                {
                    if (!(column.Header.ToString() == "選擇"))
                    {
                        OpenCompanyDialog(ACCoCompany);
                    }
                }
            }
        }

        private void OpenCompanyDialog(ACCoCompany model)
        {
            var mainWindow = (MainWindow)System.Windows.Window.GetWindow(this);
            // The page and main menu stay disabled while the dialog is open, until ResultCallback
            // runs. The callback re-enables both whatever the result.
            IsEnabled = false;
            mainWindow.MainMenuSetEnable(false);
            new NewCompanyDialog(mainWindow, model)
            {
                ResultCallback = result =>
                {
                    if (result != null)
                    {
                        // The message is shown even when sql_result is false. Only on success are
                        // the list and hierarchy reloaded from the database.
                        SendMessage(mainWindow, result);
                        if (result.sql_result)
                        {
                            ReloadCompany();
                            InitializeComboBox();
                        }
                    }
                    IsEnabled = true;
                    mainWindow.MainMenuSetEnable(true);
                }
            }.Show();
        }

        /// <summary>
        /// async void with a one-second delay, so the info dialog appears after the synchronous
        /// reload in the callback has finished. Exceptions are caught here because an async void
        /// method would otherwise raise them on the dispatcher.
        /// </summary>
        private async void SendMessage(MainWindow mainWindow, ACCoCompany model)
        {
            try
            {
                await Task.Delay(1000);
                new ShowInfoDialog(mainWindow, "資訊提示", model.sql_msg, "確定").Show();
            }
            catch (Exception)
            {
            }
        }

        #region -- 點擊空白取消選取 --
        private void DgCompany_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            // Clicks on a scrollbar keep the selection. Clicks anywhere outside a row or cell,
            // such as the grid's blank area, clear SelectedItem. The event is not marked handled,
            // so the click continues to route.
            var hitTestResult = VisualTreeHelper.HitTest(dataGrid, e.GetPosition(dataGrid));
            if (hitTestResult == null) return;

            DependencyObject visualHit = hitTestResult.VisualHit;
            if (IsDescendantOf<System.Windows.Controls.Primitives.ScrollBar>(visualHit))
                return;

            if (!IsDescendantOf<DataGridRow>(visualHit) && !IsDescendantOf<DataGridCell>(visualHit))
            {
                dataGrid.SelectedItem = null;
            }
        }

        /// <summary>
        /// Walks visual parents upward starting with d itself. Returns true at the first T found
        /// and false once the root's parent is null.
        /// </summary>
        private bool IsDescendantOf<T>(DependencyObject d) where T : DependencyObject
        {
            while (d != null)
            {
                if (d is T)
                    return true;
                d = VisualTreeHelper.GetParent(d);
            }
            return false;
        }
        #endregion

        #region -- DataGrid 右鍵選單 --
        private void DgCompany_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right-click on a row selects it and opens the grid's context menu at that row.
            // Marking the event handled stops further routing. Clicks outside rows pass through
            // unchanged.
            DataGridRow dataGridRow = FindAncestor<DataGridRow>(e.OriginalSource as DependencyObject);
            if (dataGridRow != null)
            {
                DgCompany.SelectedItem = dataGridRow.Item;
                DgCompany.ContextMenu.PlacementTarget = dataGridRow;
                DgCompany.ContextMenu.IsOpen = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns the first T at or above current, or null, rather than a bool like
        /// IsDescendantOf.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null && !(current is T))
            {
                current = VisualTreeHelper.GetParent(current);
            }
            return current as T;
        }

        private void DgCompany_MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            ACCoCompany model = DgCompany.SelectedItem as ACCoCompany;
            if (model == null) return;
            // A menu item with Tag 2 opens the edit dialog. Any other item only shows a dialog
            // built from its header.
            if (int.Parse(menu.Tag.ToString()) == 2)
            {
                OpenCompanyDialog(model);
            }
            else
            {
                new ShowInfoDialog("資訊提示", $"{menu.Header.ToString()}經銷商？", "確定", true).Show();
            }
        }

        private void MiHappyCall_OnClick(object sender, RoutedEventArgs e)
        {
            if (DgCompany.SelectedItem is ACCoCompany model)
            {
                // The happy-call dialog is owned by this page's window and does not disable the
                // page.
                new CompanyHappyCallDialog(model) { Owner = System.Windows.Window.GetWindow(this) }.Show();
            }
        }
        #endregion

        #region -- 新增公司訊息 --
        /// -- 新增公司 -- ///
        private void BtNewCompany_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same disable-and-callback pattern as OpenCompanyDialog, but
            // NewCompanyDialog gets no model.
            var mainWindow = (MainWindow)System.Windows.Window.GetWindow(this);
            IsEnabled = false;
            mainWindow.MainMenuSetEnable(false);
            new NewCompanyDialog(mainWindow)
            {
                ResultCallback = (result) =>
                {
                    if (result != null)
                    {
                        if (result.sql_result)
                        {
                            // When isUserUpdated is set, the view is refreshed only if a row is
                            // selected. Otherwise the returned company is appended, selected and
                            // scrolled into view.
                            if (result.isUserUpdated)
                            {
                                if (DgCompany.SelectedItem is ACCoCompany)
                                {
                                    _collectionView.Refresh();
                                }
                            }
                            else
                            {
                                var companyCollection = _collectionView.SourceCollection as ObservableCollection<ACCoCompany>;
                                if (companyCollection != null)
                                {
                                    companyCollection.Add(result);
                                    DgCompany.SelectedItem = companyCollection.Last();
                                    DgCompany.ScrollIntoView(DgCompany.SelectedItem);
                                    _collectionView.Refresh();
                                }
                            }

                            // The reload then rebuilds the collection from the database, replacing
                            // the appended row and the grid source.
                            ReloadCompany();
                            InitializeComboBox();
                            // Unlike OpenCompanyDialog, the message shows at once and only on
                            // success.
                            new ShowInfoDialog(mainWindow, "資訊提示", result.sql_msg, "確定").Show();
                        }
                    }
                    IsEnabled = true;
                    mainWindow.MainMenuSetEnable(true);
                }
            }.Show();
        }
        #endregion
    }
}
