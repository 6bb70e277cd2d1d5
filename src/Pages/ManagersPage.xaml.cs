/*
 * Lists managers in a data grid and narrows them on the client through a filtered collection view.
 * Its predicate reads four cascading company combo boxes (group, center, jisa, member), five state
 * toggle buttons and a text search box. On load, the manager list is fetched and wrapped in a
 * view, then the company tree is bound; each combo box selection fills the next level and
 * refreshes the view. Control changes only call Refresh, so the predicate re-reads the controls,
 * while a reload replaces both list and view. Grid double clicks, a context menu and buttons open
 * info, deposit and location dialogs, and successful edits reload the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using AccompanyPC.Models;

namespace AccompanyPC.Pages
{
    public partial class ManagersPage : Page
    {
        #region Var

        /// <summary>
        /// Default view over the most recently loaded manager list, replaced on every RefreshList
        /// and null until the first load, so Refresh must not run before Page_Loaded has called
        /// RefreshList.
        /// </summary>
        private ICollectionView collectionView;

        /// <summary>
        /// JSON of the last company list bound to the combo boxes; comparing against it lets
        /// SetOption skip rebinding when Loaded fires again with unchanged data.
        /// </summary>
        private string oldData = null;
        /// <summary>
        /// Company tree from the database; each item is read through dynamic for co_id, co_name and
        /// centerList.
        /// </summary>
        private List<object> groupList = null;

        /// <summary>
        /// Set at the end of the constructor; while true, every combo box selection change
        /// refreshes the manager view.
        /// </summary>
        private bool outSelcectionChange = false;

        /// <summary>
        /// True while RefreshList runs; RefreshButton_OnClick does nothing while it is set.
        /// </summary>
        private bool Loading = false;

        #endregion

        public ManagersPage()
        {
            InitializeComponent();

            // All five state toggles start checked so no state is hidden on first display.
            SetShowUI();
            // A page's Loaded event can fire each time it enters the visual tree, so loading lives
            // here rather than in the constructor.
            this.Loaded += Page_Loaded;

            outSelcectionChange = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The list must load before SetOption: binding the combo boxes fires selection
            // handlers that refresh collectionView, which is null until RefreshList has run, and
            // the resulting exception would be caught and shown as a dialog.
            RefreshList();
            SetOption();
        }

        #region set Show UI
        private void SetShowUI()
        {
            BtnStateNull.IsChecked = true;
            BtnStateWork.IsChecked = true;
            BtnStateVacation.IsChecked = true;
            BtnStateRest.IsChecked = true;
            BtnStateFired.IsChecked = true;
        }
        #endregion

        #region Set Option
        private void SetOption()
        {
            // Serializing to JSON gives a simple deep comparison with the previous load.
            groupList = MainWindow.dbManager.SQL.selectCompanyList("");
            string newData = Newtonsoft.Json.JsonConvert.SerializeObject(groupList);
            //data check
            if (newData != oldData)
            {
                oldData = newData;
                SetComboBoxes();
            }
        }
        #endregion

        #region - 그룹 > 센터 > 지사 > 스탭선택 콤보박스 구성

        private void SetComboBoxes()
        {
            goGroup.ItemsSource = groupList;
            goGroup.DisplayMemberPath = "co_name";

            // Handlers are removed before being added so that repeated calls, when company data
            // changes between loads, never attach a handler twice and cascade twice per change.
            goGroup.SelectionChanged -= new SelectionChangedEventHandler(Group_SelectionChanged);
            goCenter.SelectionChanged -= new SelectionChangedEventHandler(Center_SelectionChanged);
            goJisa.SelectionChanged -= new SelectionChangedEventHandler(Jisa_SelectionChanged);
            goMember.SelectionChanged -= new SelectionChangedEventHandler(Member_SelectionChanged);

            goGroup.SelectionChanged += new SelectionChangedEventHandler(Group_SelectionChanged);
            goCenter.SelectionChanged += new SelectionChangedEventHandler(Center_SelectionChanged);
            goJisa.SelectionChanged += new SelectionChangedEventHandler(Jisa_SelectionChanged);
            goMember.SelectionChanged += new SelectionChangedEventHandler(Member_SelectionChanged);
            
            if (goCenter.Items.Count > 0)
            {
                goCenter.SelectedIndex = 0;
            }
            
            // Session levels with a co_id above zero are pinned: the box shows the session's name
            // and is disabled. They are set top-down because each parent's handler refills the
            // child box and selects its first item, which would overwrite a child set earlier.
            var session = Class.SessionManager.GetSession("userSession");
            if (session != null)
            {
                if (session.coGroup.co_id > 0)
                {
                    goGroup.Text = session.coGroup.co_name;
                    goGroup.IsEnabled = false;
                }
                if (session.coCenter.co_id > 0)
                {
                    goCenter.Text = session.coCenter.co_name;
                    goCenter.IsEnabled = false;
                }
                if (session.coJisa.co_id > 0)
                {
                    goJisa.Text = session.coJisa.co_name;
                    goJisa.IsEnabled = false;
                }
                if (session.coMember.co_id > 0)
                {
                    goMember.Text = session.coMember.co_name;
                    goMember.IsEnabled = false;
                }
            }
            // Selecting the first group cascades down: each level fills the next and selects its
            // first entry. A group already selected from the session above is kept.
            if (goGroup.SelectedIndex < 0) goGroup.SelectedIndex = 0;
        }
        
        private void Group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The view is refreshed before the child boxes are reset, and resetting them fires
            // their own handlers, so one group change refreshes the view several times; only the
            // last pass sees the final selections.
            if (outSelcectionChange)
            {
                CollectionView_Filter();
            }
            
            var group = goGroup.SelectedItem as dynamic;
            if (group != null)
            {
                // Items are read through dynamic, so every node must expose its child list
                // (centerList, jisaList, memberList), co_name and co_id, or the call fails at run time.
                goCenter.ItemsSource = ((dynamic)goGroup.SelectedItem).centerList;
                goCenter.DisplayMemberPath = "co_name";

                // Clearing the lower boxes empties their selection, so until they are refilled
                // ManagerFilter treats those levels as unconstrained.
                goJisa.ItemsSource = null;
                goMember.ItemsSource = null;
                
                if (goCenter.Items.Count > 0)
                {
                    goCenter.SelectedIndex = 0;
                }
            }
        }

        private void Center_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (outSelcectionChange)
            {
                CollectionView_Filter();
            }
            
            var center = goCenter.SelectedItem as dynamic;
            if (center != null)
            {
                goJisa.ItemsSource = ((dynamic)goCenter.SelectedItem).jisaList;
                goJisa.DisplayMemberPath = "co_name";

                goMember.ItemsSource = null;
                
                if (goJisa.Items.Count > 0)
                {
                    goJisa.SelectedIndex = 0;
                }
            }
        }

        private void Jisa_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (outSelcectionChange)
            {
                CollectionView_Filter();
            }
            
            var jisa = goJisa.SelectedItem as dynamic;
            if (jisa != null)
            {
                goMember.ItemsSource = ((dynamic)goJisa.SelectedItem).memberList;
                goMember.DisplayMemberPath = "co_name";
                
                if (goMember.Items.Count > 0)
                {
                    goMember.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// The bottom level has no child box, so it only refreshes the view.
        /// </summary>
        private void Member_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (outSelcectionChange)
            {
                CollectionView_Filter();
            }
        }
        #endregion

        #region - Stuff List Refresh

        private void ApplyFilter(List<ACCoManager> managerList)
        {
            // The view is taken on the new list instance, so each reload gets its own view; the
            // filter is attached before the grid binds so the first display is already filtered.
            this.collectionView = CollectionViewSource.GetDefaultView(managerList);
            this.collectionView.Filter = ManagerFilter;
            this.dgManagers.ItemsSource = this.collectionView;
        }

        /// <summary>
        /// 직원 상세 필터
        /// </summary>
        /// <param name="dataitem"></param>
        /// <returns></returns>
        private bool ManagerFilter(object dataitem)
        {
            // The predicate reads live control state, so control changes only take effect after
            // collectionView.Refresh.
            ACCoManager mgr = dataitem as ACCoManager;
            if (mgr != null)
            {
                dynamic group = goGroup.SelectedItem;
                dynamic center = goCenter.SelectedItem;
                dynamic jisa = goJisa.SelectedItem;
                dynamic member = goMember.SelectedItem;

                // A missing selection becomes 0, the no-constraint value.
                int centerNum = (center == null ? 0 : center.co_id);
                int jisaNum = (jisa == null ? 0 : jisa.co_id);
                int memberNum = (member == null ? 0 : member.co_id);

                // A level with no selection or co_id 0 imposes no constraint. With no center, the
                // manager's center must be one of the selected group's centers.
                if (centerNum == 0 && group != null)
                {
                    // Example: the group's centerList has co_ids 3 and 5 and no center is
                    // selected; a manager with center_id 5 passes, one with 7 is rejected. Entries
                    // with co_id 0 never match, and the group's own co_id is not compared.
                    bool inGroup = false;
                    foreach (dynamic c in group.centerList)
                    {
                        if (c.co_id != 0 && c.co_id == mgr.center_id) inGroup = true;
                    }
                    if (!inGroup) return false;
                }
                if (centerNum != 0)
                {
                    if (mgr.center_id != centerNum)
                    {
                        return false;
                    }
                }
                if (jisaNum != 0)
                {
                    if (mgr.jisa_id != jisaNum)
                    {
                        return false;
                    }
                }
                if (memberNum != 0)
                {
                    if (mgr.member_id != memberNum)
                    {
                        return false;
                    }
                }
                // IsChecked is bool?, so only an explicit false hides a state; an indeterminate
                // toggle hides nothing.
                if (BtnStateNull.IsChecked == false)
                {
                    if (mgr.state == (int)ManagerState.신청)
                    {
                        return false;
                    }
                }
                if (BtnStateWork.IsChecked == false)
                {
                    if (mgr.state == (int)ManagerState.인증)
                    {
                        return false;
                    }
                }
                if (BtnStateVacation.IsChecked == false)
                {
                    if (mgr.state == (int)ManagerState.반려)
                    {
                        return false;
                    }
                }
                if (BtnStateRest.IsChecked == false)
                {
                    if (mgr.state == (int)ManagerState.대기)
                    {
                        return false;
                    }
                }
                if (BtnStateFired.IsChecked == false)
                {
                    if (mgr.state == (int)ManagerState.퇴사)
                    {
                        return false;
                    }
                }

                // The text test comes last and returns directly: with non-empty text and one of
                // the two known field labels it decides the result, while any other label leaves
                // the text unused. Contains is case-sensitive.
                string txt = CTbxFilter.CText.Trim();
                if (string.IsNullOrEmpty(txt) == false)
                {
                    if (cbxFilter.Text == "이 름")
                    {
                        return mgr.name.Contains(txt);
                    }
                    else if (cbxFilter.Text == "휴대폰")
                    {
                        return mgr.tel.Contains(txt);
                    }
                }
            }
            return true;
        }

        #endregion

        #region - MSP Manager

        private void RefreshList()
        {
            Loading = true;

            // The query uses fixed arguments, not the combo boxes, so all narrowing by company,
            // state and text happens in ManagerFilter.
            int companyNum = 9999;

            int centerNum = 0;
            int jisaNum = 0;

            int managerNum = 9999;

            string selection = "이 름";
            string value = "";

            var getManagerList = MainWindow.dbManager.Manager.GetManagerList(center_id: centerNum, jisa_id: jisaNum, co_id: companyNum, member_id: managerNum, findType: selection, find: value);
            ApplyFilter(getManagerList);

            Loading = false;
        }

        private void ToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Changing a state toggle discards the text search before refreshing, so this path
            // never combines toggles with text.
            CTbxFilter.CText = string.Empty;
            CollectionView_Filter();
        }

        private void CollectionView_Filter()
        {
            try
            {
                // Refresh re-runs ManagerFilter over every item; exceptions from the refresh,
                // including those thrown by the predicate, are shown as a dialog instead of
                // propagating.
                this.collectionView.Refresh();
            }
            catch (Exception ex)
            {
                new Dialog.ShowInfoDialog("알림", ex.Message, "확인", false, null).Show();
            }
        }

        /// <summary>
        /// 텍스트 필터
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CTbxFilter_OnEnterKeyPressed(object sender, RoutedEventArgs e)
        {
            // A text search re-checks all state toggles first, so matches are looked for across
            // every state.
            if (string.IsNullOrEmpty(CTbxFilter.CText.Trim()) == false)
            {
                BtnStateNull.IsChecked = true;
                BtnStateWork.IsChecked = true;
                BtnStateVacation.IsChecked = true;
                BtnStateRest.IsChecked = true;
                BtnStateFired.IsChecked = true;

                CollectionView_Filter();
            }
            else
            {
                new Dialog.ShowInfoDialog("알림", "필터링할 텍스트가 없습니다.", "확인", false, null).Show();
            }
        }
        
        private void FilterButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Both arguments are null; the enter handler does not read them.
            CTbxFilter_OnEnterKeyPressed(null, null);
        }
        
        private void RefreshButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!Loading)
            {
                //텍스트필터 초기화
                CTbxFilter.CText = string.Empty;
                // With the text cleared, the new view starts filtered only by the combo boxes and
                // toggles.
                RefreshList();
            }
        }
        #endregion

        #region - Manager New, Edit, Location, Stats

        private void BtNewManager_Click(object sender, RoutedEventArgs e)
        {
            // The list is reloaded only when the dialog reports true.
            new Dialog.ManagerInfo(Window.GetWindow(this))
            {
                ResultCallback = (result) =>
                {
                    if (result == true)
                    {
                        RefreshList();
                    }
                }
            }.Show();
        }
        // 전체 위치보기
        private void BtManagerLocation_OnClick(object sender, RoutedEventArgs e)
        {
            // The location dialog's result is ignored.
            new Dialog.ManagerLocationDialog(Window.GetWindow(this))
            {
                ResultCallback = (result) =>
                {
                }
            }.Show();
        }

        private void DgManagers_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                var point = Mouse.GetPosition(dataGrid);
                // The hit test only finds the cell under the cursor to learn its column; the
                // record itself comes from SelectedItem, set by the first click of the double
                // click.
                var dataGridCell = DataGridHelper.FindVisualParent<DataGridCell>(VisualTreeHelper.HitTest(dataGrid, point).VisualHit);
                if (dataGridCell == null)
                    return;

                var column = dataGridCell.Column;
                if (column == null)
                    return;

                
                var item = dataGrid.SelectedItem as ACCoManager;
                if (item != null)
                {
                    //예치금 열는다.
                    if (column.Header.ToString() == "예치금")
                    {
                        // The selected index is passed so the deposit dialog can restore the
                        // selection after a reload.
                        OpenDepositDialog(item, dataGrid.SelectedIndex);
                    }
                    //나머지는 상세정보
                    else
                    {
                        OpenManagerInfoDialog(item);
                    }
                }
            }
        }

        void OpenManagerInfoDialog(ACCoManager item)
        {
            // Dialogs are shown modelessly with Show, so the grid is disabled until the callback
            // runs, keeping a second dialog from being opened from it; it is re-enabled whatever
            // the result.
            dgManagers.IsEnabled = false;

            new Dialog.ManagerInfo(Window.GetWindow(this), item)
            {
                ResultCallback = (result) =>
                {
                    if (result == true)
                    {
                        RefreshList();
                    }
                    dgManagers.IsEnabled = true;
                }
            }.Show();
        }

        /// <summary>
        /// 행이나 셀이 아닌 빈 곳을 클릭하면 선택 해제
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DgManagers_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;

            // This runs as a preview handler, before the grid's own left-click handling, so it can
            // clear the selection first.
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(dataGrid, e.GetPosition(dataGrid));
            if (hitTestResult == null)
                return;

            DependencyObject originalSource = hitTestResult.VisualHit;
            //스크롤 바를 눌렀을 경우
            if (HitTestUp<ScrollBar>(originalSource))
            {
                return;
            }
            //행을 누르지 않은 경우
            if (!HitTestUp<DataGridRow>(originalSource))
            {
                //셀도 아닌 경우
                if (!HitTestUp<DataGridCell>(originalSource))
                {
                    // Clicks on column headers or on empty space below the rows end here and clear
                    // the selection.
                    dataGrid.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// 상위 요소 중 T 타입이 있는지 확인
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="original"></param>
        /// <returns></returns>
        private bool HitTestUp<T>(DependencyObject original) where T : DependencyObject
        {
            // The walk starts with the element itself, so a hit directly on a T counts.
            while (original != null)
            {
                if (original is T)
                    return true;

                original = VisualTreeHelper.GetParent(original);
            }
            return false;
        }

        private void DgManagers_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right click first selects the row under the cursor, so menu actions, which read
            // SelectedItem, act on that row; marking the event handled stops the grid from
            // processing the press further.
            DataGridRow row = Find<DataGridRow>(e.OriginalSource as DependencyObject);
            if (row != null)
            {
                dgManagers.SelectedItem = row.Item;
                dgManagers.ContextMenu.PlacementTarget = row;
                dgManagers.ContextMenu.IsOpen = true;
                e.Handled = true;
            }
        }

        private static A Find<A>(DependencyObject original) where A : DependencyObject
        {
            // Returns the element itself or its nearest visual ancestor of type A, or null once
            // the root is passed.
            while (original != null && !(original is A))
            {
                original = VisualTreeHelper.GetParent(original);
            }

            return original as A;
        }

        private void DgManagers_MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            var item = dgManagers.SelectedItem as ACCoManager;
            if (item == null) { return; }

            // Each menu item's Tag must hold an integer string that picks the action.
            switch (int.Parse(menuItem.Tag.ToString()))
            {
                // 정보 수정
                case 0:
                    {
                        OpenManagerInfoDialog(item);
                        break;
                    }
                // 전화 넘버 저장
                case 1:
                    {
                        // Example: "12-345-6789" becomes "123456789" (9 characters) and is sent;
                        // "123 456" becomes "123456" (6 characters) and the case returns without a
                        // call.
                        string number = item.tel.Replace("-", "").Replace(" ", "");
                        if (string.IsNullOrEmpty(number) || number.Length < 9)
                        {
                            return;
                        }
                        new MSP_Tcp().Call(MSP_CallTarget.MDP_PHONEBOOK, number);
                        break;
                    }
                //예치금
                case 2:
                    {
                        OpenDepositDialog(item,dgManagers.SelectedIndex);
                        break;
                    }
                default:
                    {
                        // Any other tag only shows a dialog built from the menu item's header.
                        new Dialog.ShowInfoDialog("알림", menuItem.Header.ToString() + " 到着요청을 보냈습니다.", "확인", false, null).Show();
                        break;
                    }
            }
        }

        /// <summary>
        /// 예치금 팝업 뜨우기
        /// </summary>
        /// <param name="item"></param>
        void OpenDepositDialog(ACCoManager item, int index)
        {
            dgManagers.IsEnabled = false;
            new Dialog.ManagerDepositDialog(Window.GetWindow(this), item)
            {
                ResultCallback = (result) =>
                {
                    if (result == true)
                    {
                        RefreshList();
                        // RefreshList binds a new view and drops the selection, so the previous
                        // index is reselected; it is a position, so a reordered or differently
                        // filtered list can select another manager.
                        dgManagers.SelectedIndex = index;
                    }
                    dgManagers.IsEnabled = true;
                }
            }.Show();
        }

        #endregion
    }
}
