/*
 * Loads every user once into an observable collection wrapped in its default collection view, then
 * narrows the grid in memory with a predicate that reads four cascading company combo boxes, five
 * state toggle buttons and a search box. Company data is read from the database on each load.
 * Choosing a level fills the next box from the chosen item's child list, and each selection change
 * re-runs the filter. Edits and additions go through NewUserDialog, whose callback updates the
 * selected row or appends a new one and then refreshes the view. The grid stays disabled while a
 * dialog is open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using AccompanyPC.Class;
using AccompanyPC.Dialog;
using AccompanyPC.Models;
using Newtonsoft.Json;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

namespace AccompanyPC.Pages
{
    /// <summary>
    /// UsersPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UsersPage : Page
    {
        /// <summary>
        /// Set only by ApplyFilter, so every Refresh call here depends on RefreshDataGrid having
        /// run at least once.
        /// </summary>
        private ICollectionView _CollectionView;

        /// <summary>
        /// JSON text of the company list last bound; RefreshComboBoxItemSource compares against it
        /// so that a later load returning the same list does not rebind the boxes.
        /// </summary>
        private string _prevCompanyListSerial = "";
        private List<object> _coList;
        /// <summary>
        /// Set to true at the end of the constructor, before any selection handler is attached, so
        /// every selection change re-runs the filter.
        /// </summary>
        private bool _groupUser = false;
        /// <summary>
        /// True while RefreshDataGrid runs; RefreshButton_OnClick ignores clicks during that time.
        /// </summary>
        private bool _isRefreshing;

        public UsersPage()
        {
            InitializeComponent();
            // Every state toggle starts unchecked, so no user state is hidden on first display.
            CheckFlagSetting();
            Loaded += Page_Loaded;
            _groupUser = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid is built first because the combo setup that follows selects items, and the
            // selection handlers call Refresh on the view that ApplyFilter creates.
            RefreshDataGrid();
            RefreshComboBoxItemSource();
        }

        private void CheckFlagSetting()
        {
            TbgGroup.IsChecked = false;
            TbgCenter.IsChecked = false;
            TbgJisa.IsChecked = false;
            TbgMember.IsChecked = false;
            TbgGuardian.IsChecked = false;
        }

        private void RefreshComboBoxItemSource()
        {
            // Items are read dynamically elsewhere through co_name, co_id and centerList.
            _coList = MainWindow.dbManager.SQL.selectCompanyList(""); // 멤버사 목록
            // Equal JSON text means the list is unchanged, so the current selections and session
            // locks are kept as they are.
            var str = JsonConvert.SerializeObject(_coList);
            if (_prevCompanyListSerial != str)
            {
                _prevCompanyListSerial = str;
                RefreshComboBoxIS();
            }
        }

        /// <summary>
        /// Binds the group list, then fills the lower boxes by selecting items, which fires the
        /// cascading handlers.
        /// </summary>
        private void RefreshComboBoxIS()
        {
            CboxGroup.ItemsSource = _coList;
            CboxGroup.DisplayMemberPath = "co_name";
            
            // Detaching before attaching keeps exactly one subscription per box, even though this
            // runs again whenever the company list changes.
            CboxGroup.SelectionChanged -= Group_SelectionChanged;
            CboxCenter.SelectionChanged -= Center_SelectionChanged;
            CboxJisa.SelectionChanged -= Jisa_SelectionChanged;
            CboxMember.SelectionChanged -= Member_SelectionChanged;

            CboxGroup.SelectionChanged += Group_SelectionChanged;
            CboxCenter.SelectionChanged += Center_SelectionChanged;
            CboxJisa.SelectionChanged += Jisa_SelectionChanged;
            CboxMember.SelectionChanged += Member_SelectionChanged;

            // This only has an effect when the centre box already holds items from an earlier
            // binding; index 1 passes over the list's first entry.
            if (CboxCenter.Items.Count > 1) CboxCenter.SelectedIndex = 1;
            
            // The session's own company levels are applied top-down: setting a box's Text fires
            // its handler, which fills the next box before that box's name is applied, and each
            // matched box is disabled.
            var us = SessionManager.GetSession("userSession");
            if(us != null)
            {
                // A level whose co_id is 0 or less stays selectable.
                if (us.coGroup.co_id > 0)
                {
                    CboxGroup.Text = us.coGroup.co_name;
                    CboxGroup.IsEnabled = false;
                }

                if (us.coCenter.co_id > 0)
                {
                    CboxCenter.Text = us.coCenter.co_name;
                    CboxCenter.IsEnabled = false;
                }
                
                if (us.coJisa.co_id > 0)
                {
                    CboxJisa.Text = us.coJisa.co_name;
                    CboxJisa.IsEnabled = false;
                }
                
                if (us.coMember.co_id > 0)
                {
                    CboxMember.Text = us.coMember.co_name;
                    CboxMember.IsEnabled = false;
                }
            }
            
            // This fires Group_SelectionChanged for the first group (the group list has no '전체' entry),
            // unless the session above has selected one.
            // It fills the centre box and picks its index 1, which cascades down through branch and member company the same way.
            if (CboxGroup.SelectedIndex < 0) CboxGroup.SelectedIndex = 0;
        }
        /// <summary>
        /// Refreshes the filter, then loads the chosen group's centres and clears branch and
        /// member. This stops children of the previously chosen group from staying listed.
        /// </summary>
        private void Group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The lower handlers refresh as well, so one group change can re-run the filter once
            // per level in the cascade.
            if (_groupUser)
            {
                // 그룹선택 전의 리스트를 다시 보여준다.
                RefreshCollectionView();
            }

            dynamic a = CboxGroup.SelectedItem;
            // Null when the list has just been replaced or cleared; the lower boxes are then left
            // as they are.
            if (a == null) return;
            CboxCenter.ItemsSource = a.centerList;

            CboxCenter.DisplayMemberPath = "co_name";
            CboxJisa.ItemsSource = null;
            CboxMember.ItemsSource = null;
            // With one entry or none, nothing is selected below this level, so the filter ignores
            // the lower levels.
            if (CboxCenter.Items.Count > 1)
            {
                CboxCenter.SelectedIndex = 1;
            }
        }
        
        /// <summary>
        /// Same pattern as Group_SelectionChanged, one level down: refresh, load jisaList, clear
        /// member, then pick index 1 if there is more than one entry.
        /// </summary>
        private void Center_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_groupUser)
            {
                // 그룹선택 전의 리스트를 다시 보여준다.
                RefreshCollectionView();
            }
            
            dynamic a = CboxCenter.SelectedItem;
            if (a == null) return;
            CboxJisa.ItemsSource = a.jisaList;
                
            CboxJisa.DisplayMemberPath = "co_name";
            CboxMember.ItemsSource = null;
            if (CboxJisa.Items.Count > 1)
            {
                CboxJisa.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Loads the chosen branch's memberList and picks index 1 when possible; this is the last
        /// level of the cascade.
        /// </summary>
        private void Jisa_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_groupUser)
            {
                // 그룹선택 전의 리스트를 다시 보여준다.
                RefreshCollectionView();
            }
            
            dynamic a = CboxJisa.SelectedItem;
            if (a == null) return;
            CboxMember.ItemsSource = a.memberList;
            CboxMember.DisplayMemberPath = "co_name";
            if (CboxMember.Items.Count > 1)
            {
                CboxMember.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Member is the lowest level, so choosing one only re-runs the filter.
        /// </summary>
        private void Member_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_groupUser)
            {
                // 그룹선택 전의 리스트를 다시 보여준다.
                RefreshCollectionView();
            }
        }

        /// <summary>
        /// Every reload builds a new collection and a new view, and the filter predicate is
        /// attached again, replacing the previous view.
        /// </summary>
        private void ApplyFilter(List<ACCoUser> ACCoUserList)
        {
            /* ObservableCollection을 사용하는 이유: Refresh()시 업데이트가 되게 하기 위함. */
            ObservableCollection<ACCoUser> observableCollection = new ObservableCollection<ACCoUser>(ACCoUserList);
            // A new collection gets its own default view, so the filter and Refresh calls act only
            // on the current data.
            _CollectionView = CollectionViewSource.GetDefaultView(observableCollection);
            _CollectionView.Filter = DgUsers_OnFilter;
            DgUsers.ItemsSource = _CollectionView; // dbGrid_...를 ICollectionView 나 마찬가지로 취급.
        }

        /// <summary>
        /// A user must pass each stage in turn: the four company levels, then the state toggles,
        /// then the text search. Non-ACCoUser items always pass.
        /// </summary>
        private bool DgUsers_OnFilter(object a)
        {
            if (a is ACCoUser u)
            {
                // CBox 선택한 그룹
                dynamic group = CboxGroup.SelectedItem;
                dynamic center = CboxCenter.SelectedItem;
                dynamic jisa = CboxJisa.SelectedItem;
                dynamic member = CboxMember.SelectedItem;
                
                // A missing selection or co_id 0 means that level is not filtered.
                int groupId = group == null ? 0 : group.co_id;
                int centerId = center == null ? 0 : center.co_id;
                int jisaId = jisa == null ? 0 : jisa.co_id;
                int memberId = member == null ? 0 : member.co_id;

                // Levels are checked independently. For example, with group co_id 5 chosen and no
                // centre chosen, a user whose coGroup.co_id is 5 passes whatever their centre is.
                if (groupId != 0)
                {
                    if (u.coGroup.co_id != groupId) return false;
                }

                if (centerId != 0)
                {
                    if (u.coCenter.co_id != centerId) return false;
                }

                if (jisaId != 0)
                {
                    if (u.coJisa.co_id != jisaId) return false;
                }

                if (memberId != 0)
                {
                    if (u.coMember.co_id != memberId) return false;
                }
                // 상태
                if (TbgGroup.IsChecked == true)
                {
                    // A checked toggle hides a state rather than selecting it. With TbgCenter
                    // checked, a user with state 1 is rejected, while a user with state 2 goes on
                    // to the search.
                    if (u.state == 0) return false;
                }
                if (TbgCenter.IsChecked == true)
                {
                    if (u.state == 1) return false;
                }
                if (TbgJisa.IsChecked == true)
                {
                    if (u.state == 2) return false;
                }
                if (TbgMember.IsChecked == true)
                {
                    if (u.state == 3) return false;
                }
                if (TbgGuardian.IsChecked == true)
                {
                    if (u.state == 4) return false;
                }
                
                // The search applies only when the trimmed text is non-empty. If CboxSearch shows
                // neither option, the user passes.
                var s = TbxDataGridFilter.CText.Trim();
                // 검색
                if (!string.IsNullOrEmpty(s))
                {
                    // Contains is an ordinal, case-sensitive substring match against the trimmed
                    // text.
                    if (CboxSearch.Text == "회원명")
                    {
                        return u.user_name.Contains(s);
                    }
                    if (CboxSearch.Text == "전화번호")
                    {
                        return u.tel.Contains(s);
                    }
                }
            }
            // Reached by users that passed every active check, and by non-user items.
            return true;
        }
        /// <summary>
        /// The query arguments are fixed here; narrowing by the page's controls happens afterwards
        /// in DgUsers_OnFilter.
        /// </summary>
        private void RefreshDataGrid()
        {
            _isRefreshing = true;
            int gi = 0;
            int ci = 0;
            int ji = 0;
            int mi = 0;
            
            // The combo selections are left untouched, and the new view's filter reads them live.
            var list = MainWindow.dbManager.Users.GetUserList(gi, ci, ji, mi, "회원명", "");
            
            ApplyFilter(list);

            _isRefreshing = false;
        }

        /// <summary>
        /// The search text is cleared so that toggling a state is not combined with a leftover text
        /// match.
        /// </summary>
        private void ToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            TbxDataGridFilter.CText = string.Empty;
            RefreshCollectionView();
        }
        
        /// <summary>
        /// Refresh re-runs DgUsers_OnFilter over every item; an exception is shown in a dialog
        /// instead of leaving the event handler.
        /// </summary>
        private void RefreshCollectionView()
        {
            try
            {
                _CollectionView.Refresh();
            }
            catch(Exception ex)
            {
                new ShowInfoDialog("확인", ex.Message, "확인", true, "Err").Show();
            }
        }

        /// <summary>
        /// A non-empty search unchecks every state toggle so the search covers all states. An empty
        /// search only shows a prompt and leaves the view unchanged.
        /// </summary>
        private void CTbxFilter_OnEnterKeyPressed(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(TbxDataGridFilter.CText.Trim()))
            {
                TbgGroup.IsChecked = false;
                TbgCenter.IsChecked = false;
                TbgJisa.IsChecked = false;
                TbgMember.IsChecked = false;
                TbgGuardian.IsChecked = false;
                RefreshCollectionView();
                return;
            }
            new ShowInfoDialog("확인", "검색할 값을 입력하시요!", "확인", true, "Err").Show();
        }

        /// <summary>
        /// The Enter handler uses neither argument, so nulls are passed.
        /// </summary>
        private void FilterButton_OnClick(object sender, RoutedEventArgs e)
        {
            CTbxFilter_OnEnterKeyPressed(null, null);
        }

        /// <summary>
        /// Reloads from the database and builds a new view, unless a reload is already in progress.
        /// </summary>
        private void RefreshButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!_isRefreshing)
            {
                TbxDataGridFilter.CText = string.Empty;
                RefreshDataGrid();
            }
        }

        /// <summary>
        /// The grid is disabled until the dialog's callback runs; the callback re-enables it
        /// whatever the result.
        /// </summary>
        private void BtNewUser_Click(object sender, RoutedEventArgs e)
        {
            DgUsers.IsEnabled = false;
            new NewUserDialog(Window.GetWindow(this))
            {
                ResultCallback = r =>
                {
                    // The property pattern also rejects a null result.
                    if (r is {sql_result: true})
                    {
                        // An update writes the result into the currently selected row in place.
                        // Otherwise a new row is built from the result's fields.
                        if (r.isUserUpdated)
                        {
                            // 수정
                            if (DgUsers.SelectedItem is ACCoUser uu)
                            {
                                uu.setValue(r);
                                _CollectionView.Refresh();
                            }
                        }
                        else
                        {
                            // 추가
                            if (_CollectionView.SourceCollection is ObservableCollection<ACCoUser> uList)
                            {
                                // Adding to the ObservableCollection updates the view directly;
                                // the new row is then selected and scrolled into view.
                                uList.Add(new ACCoUser
                                {
                                    coGroup = r.coGroup,
                                    coCenter = r.coCenter,
                                    coJisa = r.coJisa,
                                    coMember = r.coMember,
                                    
                                    user_id = r.user_id, login_id = r.login_id, login_pw = r.login_pw,
                                    user_name = r.user_name, state = r.state,state_name = r.state_name,
                                    role = r.role, role_name = r.role_name,
                                    address = r.address, address_detail = r.address_detail,
                                    email = r.email, tel = r.tel, reg_dt = r.reg_dt
                                });
                                DgUsers.SelectedItem = uList.Last();
                                DgUsers.ScrollIntoView(DgUsers.SelectedItem);
                                // Re-applies the filter to the list that now includes the new row.
                                _CollectionView.Refresh();
                            }
                        }
                    }
                    DgUsers.IsEnabled = true;
                }}.Show();
        }

        /// <summary>
        /// Hit-tests at the pointer and walks up to the enclosing cell. Clicks outside a cell or
        /// column do nothing.
        /// </summary>
        private void DgUsers_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                var position = Mouse.GetPosition(dataGrid);
                var cell = FindVisualParent<DataGridCell>(VisualTreeHelper.HitTest(dataGrid, position).VisualHit);
                if (cell == null) return;
                var column = cell.Column;
                if (column == null) return;
                
                if (dataGrid.SelectedItem is ACCoUser user)
                {
                    // Double-clicking in the 가입일 column does not open the dialog.
                    if (column.Header.ToString() != "가입일")
                    {
                        ShowUserData(user);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the dialog for the given user. On success the callback writes the result into the
        /// grid's selected item and refreshes the view.
        /// </summary>
        private void ShowUserData(ACCoUser user)
        {
            DgUsers.IsEnabled = false;
            new NewUserDialog(Window.GetWindow(this), user){
                ResultCallback = r =>
                {
                    if (r is {sql_result: true})
                    {
                        // The callback updates the current selection, not the user argument, so it
                        // relies on the selection being unchanged while the grid is disabled.
                        if (DgUsers.SelectedItem is ACCoUser uu)
                        {
                            uu.setValue(r);
                            _CollectionView.Refresh();
                        }
                    }
                    DgUsers.IsEnabled = true;
                }}.Show();
        }

        /// <summary>
        /// Scroll-bar clicks keep the selection; clicks that hit neither a row nor a cell clear it.
        /// </summary>
        private void DgUsers_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dgUsers = sender as DataGrid;
            var hitTestResult = VisualTreeHelper.HitTest(dgUsers, e.GetPosition(dgUsers));
            if (hitTestResult == null) return;
            var visualHit = hitTestResult.VisualHit;
            // 스크롤바 클릭은 무시
            if (IsVisualChildOf<ScrollBar>(visualHit)) return;
            // 셀/행이 아닌 곳 클릭 시 선택 해제
            if (!IsVisualChildOf<DataGridRow>(visualHit) && !IsVisualChildOf<DataGridCell>(visualHit))
            {
                // With no selection, the callbacks and the context menu handler that read
                // SelectedItem do nothing.
                dgUsers.SelectedItem = null;
            }
        }

        /// <summary>
        /// Returns true when the element itself or any visual ancestor is a T; a null element
        /// returns false.
        /// </summary>
        private bool IsVisualChildOf<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null)
            {
                if (element is T)
                    return true;
                element = VisualTreeHelper.GetParent(element);
            }

            return false;
        }

        /// <summary>
        /// The row under the pointer is selected before the menu opens, so DgUsers_MenuItem_OnClick
        /// acts on that row.
        /// </summary>
        private void DgUsers_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var row = FindVisualParent<DataGridRow>(e.OriginalSource as DependencyObject);
            if (row != null)
            {
                DgUsers.SelectedItem = row.Item;;
                DgUsers.ContextMenu.PlacementTarget = row;
                DgUsers.ContextMenu.IsOpen = true;
                // Marking the event handled stops further processing of this right-click; clicks
                // outside a row are not handled here.
                e.Handled = true;
            }
        }
        /// <summary>
        /// Returns the child itself if it is a T, otherwise its nearest visual ancestor of type T,
        /// or null if none is found.
        /// </summary>
        static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null && !(child is T))
                child = VisualTreeHelper.GetParent(child);

            return child as T;
        }

        /// <summary>
        /// Needs both a menu item and a selected user; otherwise it returns without action.
        /// </summary>
        private void DgUsers_MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem mi)) return;
            if (!(DgUsers.SelectedItem is ACCoUser user)) return;
            
            // The menu item's Tag is parsed as an integer and compared with USER_MODIFY. Every
            // other item only shows a confirmation dialog that uses its header text.
            if (int.Parse(mi.Tag.ToString()) == (int)ConstantsList.USERS.USER_MODIFY)
            {
                ShowUserData(user);
            }
            else
            {
                new ShowInfoDialog("확인", $"{mi.Header.ToString()} 하시겠습니까?", "확인", true, "Err").Show();
            }
        }
    }
}
