/*
 * Lets the user pick a manager from a filtered grid, and hosts five sub-pages that are created
 * when first opened and work with that choice. On load, the manager list is fetched into a
 * filtered collection view. The company hierarchy is then bound to four cascading combo boxes
 * (group, center, jisa, member). Every hierarchy change, manager-type change or text filter
 * re-runs CollectionViewSourceFilter through one Refresh. Clicking a row stores the manager id in
 * the shared MgSelectData, which the date pickers also fill, and raises OnDataChanged with it.
 */
using AccompanyPC.Class;
using AccompanyPC.Dialog;
using AccompanyPC.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace AccompanyPC.Pages.ManagerCalculateTabs
{
    public partial class ManagerCalcTab : Page
    {
        /// <summary>
        /// View over the list most recently loaded by LoadManagers; it is replaced on each load and
        /// stays null until the first one.
        /// </summary>
        private ICollectionView _collectionView;
        /// <summary>
        /// Set at the end of LoadManagers; until then CmBxManagerType_OnSelectionChanged ignores
        /// selection changes, including any raised while the XAML is built.
        /// </summary>
        private bool _isPageLoad;
        /// <summary>
        /// Carries the selected manager id and the start and end dates as yyyy-MM-dd strings; this
        /// same instance is handed to every OnDataChanged subscriber.
        /// </summary>
        public MgSelectData mgSelectData;
        /// <summary>
        /// JSON of the company list last bound to the combo boxes; null until the first bind, so
        /// the first comparison always differs.
        /// </summary>
        private string pastModel;
        /// <summary>
        /// Hierarchy of dynamic objects: groups hold centerList, centers jisaList, jisas
        /// memberList, and entries expose co_id and co_name, resolved at run time.
        /// </summary>
        private List<dynamic> selectCompanyList;

        #region 버튼 체크

        private bool chkStart;

        #endregion

        #region Event

        /// <summary>
        /// Raised only by DataGridDataSelectManager, after a row click with a nonzero manager id.
        /// </summary>
        public event Action<MgSelectData> OnDataChanged;

        #endregion

        #region 각 탭 변수

        /// <summary>
        /// Each sub-page is created on its first tab click, receives this page, and is then reused,
        /// so it keeps its state across tab switches.
        /// </summary>
        private ManagerOrderList tabManagerOrderList;
        private ManagerIncomeList tabManagerIncomeList;
        private IndividualAccountBook tabIndividualAccountBook;
        private ManagerCompleteCount tabManagerCompleteCount;
        private ManagerMonthAccount tabManagerMonthAccount;

        #endregion

        public ManagerCalcTab()
        {
            // Created before InitializeComponent and the date and tab setup below, so anything
            // those steps trigger can already write into it.
            mgSelectData = new MgSelectData();
            InitializeComponent();

            DtStart.SelectedDate = DateTime.Today;
            DtEnd.SelectedDate = DateTime.Today;
            // Opens the order list as the initial content, passing the button as sender so
            // ChangeActiveTab checks it.
            TgBtMgOrder_OnClick(TgBtMgOrder, null);
            Loaded += CalcTab_Loaded;

            chkStart = true;
        }

        /// <summary>
        /// Order matters: LoadManagers builds _collectionView and sets _isPageLoad, the combo
        /// selections made by GetMgCompanyInfo then refresh that view, and the last call clears the
        /// text filter and queues one more refresh.
        /// </summary>
        private void CalcTab_Loaded(object sender, RoutedEventArgs e)
        {
            LoadManagers();
            GetMgCompanyInfo();
            CmBxManagerType_OnSelectionChanged(null, null);
        }

        #region 기사 목록 생성

        private void GetMgCompanyInfo()
        {
            this.selectCompanyList = MainWindow.dbManager.SQL.selectCompanyList("");

            // Serializing gives a value comparison of the whole hierarchy, so a reload with
            // identical data keeps the current combo selections instead of rebinding.
            var serializedModel = JsonConvert.SerializeObject(this.selectCompanyList);

            // JSON으로 변환한 결과를 비교
            if (serializedModel != pastModel)
            {
                pastModel = serializedModel;
                BindComboBox();
            }
        }

        private void BindComboBox()
        {
            CmBxGroup.ItemsSource = this.selectCompanyList;
            CmBxGroup.DisplayMemberPath = "co_name";

            // Removing each handler before adding it keeps exactly one subscription when
            // BindComboBox runs again after a changed company list.
            CmBxGroup.SelectionChanged -= Group_SelectionChanged;
            CmBxCenter.SelectionChanged -= Center_SelectionChanged;
            CmBxJisa.SelectionChanged -= Jisa_SelectionChanged;
            CmBxMember.SelectionChanged -= Member_SelectionChanged;

            CmBxGroup.SelectionChanged += Group_SelectionChanged;
            CmBxCenter.SelectionChanged += Center_SelectionChanged;
            CmBxJisa.SelectionChanged += Jisa_SelectionChanged;
            CmBxMember.SelectionChanged += Member_SelectionChanged;

            // Runs against whatever center list is bound at this point; index 2 is the third
            // entry, picked only when there are more than two.
            if (CmBxCenter.Items.Count > 2)
                CmBxCenter.SelectedIndex = 2;

            // Levels are set in order group, center, jisa, member: when a level's Text selects an
            // item, its handler fills the next level's list, which the following Text lookup
            // needs.
            var site = SessionManager.GetSession("userSession");
            if (site != null)
            {
                if (site.coGroup.co_id > 0)
                {
                    this.CmBxGroup.Text = site.coGroup.co_name;
                    this.CmBxGroup.IsEnabled = true;
                }
                if (site.coCenter.co_id > 0)
                {
                    this.CmBxCenter.Text = site.coCenter.co_name;
                    this.CmBxCenter.IsEnabled = true;
                }
                if (site.coJisa.co_id > 0)
                {
                    this.CmBxJisa.Text = site.coJisa.co_name;
                    this.CmBxJisa.IsEnabled = true;
                }
                if (site.coMember.co_id > 0)
                {
                    this.CmBxMember.Text = site.coMember.co_name;
                    this.CmBxMember.IsEnabled = true;
                }
            }

            // The first group (the group list has no '전체' entry) is selected and starts the cascade,
            // unless the session above has selected one.
            if (CmBxGroup.SelectedIndex < 0) CmBxGroup.SelectedIndex = 0;
        }

        private void Group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Refresh runs before the child lists are rebuilt, so it sees this group with the
            // previous center, jisa and member selections; the selection changes below refresh
            // again.
            if (chkStart)
            {
                UpdateDataGridSource();
            }
            var selectedGroup = CmBxGroup.SelectedItem;
            // The child list (centerList > jisaList > memberList) is read only after the null
            // check below.
            if (selectedGroup != null)
            {
                CmBxCenter.ItemsSource = (selectedGroup as dynamic).centerList;

                CmBxCenter.DisplayMemberPath = "co_name";

                // Clearing the deeper lists keeps jisa and member entries of the previous group
                // out of the filter until a center is chosen.
                CmBxJisa.ItemsSource = null;
                CmBxMember.ItemsSource = null;

                // With more than two centers the third is auto-selected, which cascades into
                // Center_SelectionChanged and on to jisa and member.
                if (CmBxCenter.Items.Count > 2)
                {
                    CmBxCenter.SelectedIndex = 2;
                }
            }
        }

        private void Center_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (chkStart)
            {
                UpdateDataGridSource();
            }
            var selectedCenter = CmBxCenter.SelectedItem;
            if (selectedCenter != null)
            {
                // Same pattern one level down: a new center rebinds jisa, clears member, and
                // auto-selects the third jisa when there are more than two.
                CmBxJisa.ItemsSource = (selectedCenter as dynamic).jisaList;

                CmBxJisa.DisplayMemberPath = "co_name";

                CmBxMember.ItemsSource = null;

                if (CmBxJisa.Items.Count > 2)
                {
                    CmBxJisa.SelectedIndex = 2;
                }
            }
        }

        private void Jisa_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (chkStart)
            {
                UpdateDataGridSource();
            }
            var selectedJisa = CmBxJisa.SelectedItem;
            if (selectedJisa != null)
            {
                // Member is the last level, so it only needs its list bound; a member change just
                // re-runs the filter.
                CmBxMember.ItemsSource = (selectedJisa as dynamic).memberList;

                CmBxMember.DisplayMemberPath = "co_name";

                if (CmBxMember.Items.Count > 2)
                {
                    CmBxMember.SelectedIndex = 2;
                }
            }
        }

        private void Member_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (chkStart)
            {
                UpdateDataGridSource();
            }
        }

        #endregion

        #region 매니저 정보

        private void LoadManagers()
        {
            int groupId = 0;
            int centerId = 0;
            int jisaId = 0;
            // Every hierarchy id is passed as 0; narrowing by the selected group, center, jisa and
            // member happens in CollectionViewSourceFilter.
            List<ACCoManager> list = MainWindow.dbManager.Manager.GetManagerCalcList(center_id: centerId, jisa_id: jisaId, co_id: groupId, member_id: 0);
            UpdateDataGrid(list);
            // Reselects the previously chosen manager after a reload; DgManagers.Items holds only
            // rows passing the filter, so a filtered-out manager stays unselected.
            if (mgSelectData.ManagerId > 0)
            {
                foreach (object row in DgManagers.Items)
                {
                    if (row is ACCoManager item && item.manager_id == mgSelectData.ManagerId)
                    {
                        DgManagers.SelectedItem = item;
                        DgManagers.ScrollIntoView(item);
                        break;
                    }
                }
            }

            // Set last so CmBxManagerType_OnSelectionChanged cannot refresh before _collectionView
            // exists.
            _isPageLoad = true;
        }

        private void CmBxManagerType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isPageLoad)
            {
                return;
            }

            CTbxFilter.CText = "";

            // Deferred through the dispatcher so the filter reads CmBxManagerType.Text after it
            // has taken the new item; inside SelectionChanged it still holds the old text.
            Dispatcher.BeginInvoke(new Action(UpdateDataGridSource));
        }

        private void FilterButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Reuses the Enter-key path with null arguments, which that handler does not read.
            CTbxFilter_OnEnterKeyPressed(null, null);
        }

        private void CTbxFilter_OnEnterKeyPressed(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only entry shows a notice instead of refreshing, so clearing
            // the box does not itself widen the grid; the next hierarchy or type change does.
            if (!string.IsNullOrEmpty(CTbxFilter.CText.Trim()))
            {
                UpdateDataGridSource();
                return;
            }

            new ShowInfoDialog("알림", "필터 내용을 입력해주세요.", "확인", true, "Img_Info").Show();
        }

        private void UpdateDataGridSource()
        {
            try
            {
                // Refresh re-runs CollectionViewSourceFilter over every manager; any exception,
                // including a failed dynamic lookup in the filter or a null view before
                // LoadManagers, is discarded.
                _collectionView.Refresh();
            }
            catch (Exception)
            {
            }
        }

        private void UpdateDataGrid(List<ACCoManager> list)
        {
            // A new default view is made for each new list, and the filter is set before binding,
            // so the first rows shown are already filtered.
            _collectionView = CollectionViewSource.GetDefaultView(list);
            _collectionView.Filter = CollectionViewSourceFilter;
            DgManagers.ItemsSource = _collectionView;
        }

        /// <summary>
        /// A hierarchy id of 0 (nothing selected) means no constraint at that level. For example,
        /// centerId 5 with no jisa selected keeps every manager whose center_id is 5. With no center,
        /// the manager's center must be one of the selected group's centers.
        /// </summary>
        private bool CollectionViewSourceFilter(object obj)
        {
            ACCoManager manager = obj as ACCoManager;
            if (manager != null)
            {
                object selectedGroup = CmBxGroup.SelectedItem;
                object selectedCenter = CmBxCenter.SelectedItem;
                object selectedJisa = CmBxJisa.SelectedItem;
                object selectedMember = CmBxMember.SelectedItem;
                // co_id is read through dynamic and converted to int at run time; an empty
                // selection counts as 0.
                int centerId = ((selectedCenter == null) ? 0 : (selectedCenter as dynamic).co_id);
                int jisaId = ((selectedJisa == null) ? 0 : (selectedJisa as dynamic).co_id);
                int memberId = ((selectedMember == null) ? 0 : (selectedMember as dynamic).co_id);
                int state;
                // Example: group centers 3 and 7, no center chosen. A manager with center_id 7
                // passes and 5 fails; center_id 0 also fails, because entries with co_id 0 are
                // skipped.
                if (centerId == 0 && selectedGroup != null)
                {
                    bool inGroup = false;
                    foreach (dynamic c in (selectedGroup as dynamic).centerList)
                    {
                        if (c.co_id != 0 && c.co_id == manager.center_id) inGroup = true;
                    }
                    if (!inGroup) return false;
                }
                if (centerId != 0 && manager.center_id != centerId)
                {
                    return false;
                }

                // Jisa and member checks are independent: each nonzero selection demands an exact
                // id match.
                if (jisaId != 0 && manager.jisa_id != jisaId)
                {
                    return false;
                }

                if (memberId != 0 && manager.member_id != memberId)
                {
                    return false;
                }

                // The state is matched on the displayed item text: 재직→1, 승인중→0, 퇴사→4 (ManagerState), and 전체
                // applies no check. Renaming the XAML items silently disables the match.
                if (CmBxManagerType.Text == "재직")
                {
                    state = (int)ManagerState.인증;
                    if (manager.state != state)
                    {
                        return false;
                    }
                }

                if (CmBxManagerType.Text == "승인중")
                {
                    state = (int)ManagerState.신청;
                    if (manager.state != state)
                    {
                        return false;
                    }
                }

                if (CmBxManagerType.Text == "퇴사")
                {
                    state = (int)ManagerState.퇴사;
                    if (manager.state != state)
                    {
                        return false;
                    }
                }

                // Applied last, after the hierarchy and state checks; Contains is a case-sensitive
                // match on name or tel, and any other CmBxFilter text lets the manager through.
                string text = CTbxFilter.CText.Trim();
                if (!string.IsNullOrEmpty(text))
                {
                    if (CmBxFilter.Text == "이름")
                    {
                        return manager.name.Contains(text);
                    }

                    if (CmBxFilter.Text == "연락처")
                    {
                        return manager.tel.Contains(text);
                    }
                }
            }

            // Objects that are not ACCoManager pass, as do managers that got through every check
            // above.
            return true;
        }

        #endregion

        #region 상단 메뉴

        private void ChangeActiveTab(ToggleButton selected)
        {
            // Content is compared with == on object, which is reference equality: the clicked
            // button matches its own Content instance and the others are unchecked.
            TgBtMgOrder.IsChecked = TgBtMgOrder.Content == selected.Content;
            TgBtMgIncome.IsChecked = TgBtMgIncome.Content == selected.Content;
            TgBtMgAccountBook.IsChecked = TgBtMgAccountBook.Content == selected.Content;
            TgBtMgCompleteCount.IsChecked = TgBtMgCompleteCount.Content == selected.Content;
            TgBtMgMonthAccount.IsChecked = TgBtMgMonthAccount.Content == selected.Content;
        }

        /// <summary>
        /// The sender must be a ToggleButton, since ChangeActiveTab reads its Content.
        /// </summary>
        private void TgBtMgOrder_OnClick(object sender, RoutedEventArgs e)
        {
            if (tabManagerOrderList == null)
                tabManagerOrderList = new ManagerOrderList(this);

            ContentFrame.Content = tabManagerOrderList;

            ChangeActiveTab(sender as ToggleButton);
        }

        private void TgBtMgIncome_OnClick(object sender, RoutedEventArgs e)
        {
            if (tabManagerIncomeList == null)
                tabManagerIncomeList = new ManagerIncomeList(this);

            ContentFrame.Content = tabManagerIncomeList;

            ChangeActiveTab(sender as ToggleButton);
        }

        private void TgBtTgBtMgAccountBook_OnClick(object sender, RoutedEventArgs e)
        {
            if (tabIndividualAccountBook == null)
                tabIndividualAccountBook = new IndividualAccountBook(this);

            ContentFrame.Content = tabIndividualAccountBook;

            ChangeActiveTab(sender as ToggleButton);
        }

        private void TgBtMgCompleteCount_OnClick(object sender, RoutedEventArgs e)
        {
            if (tabManagerCompleteCount == null)
                tabManagerCompleteCount = new ManagerCompleteCount(this);

            ContentFrame.Content = tabManagerCompleteCount;

            ChangeActiveTab(sender as ToggleButton);
        }

        private void TgBtMgMonthAccount_OnClick(object sender, RoutedEventArgs e)
        {
            if (tabManagerMonthAccount == null)
                tabManagerMonthAccount = new ManagerMonthAccount(this);

            ContentFrame.Content = tabManagerMonthAccount;

            ChangeActiveTab(sender as ToggleButton);
        }

        #endregion

        #region 매니저 별 정보

        /// <summary>
        /// Preview (tunneling) handler, so it runs before the DataGrid processes the click; clicks
        /// on headers or empty space climb to null and do nothing.
        /// </summary>
        private void DgManagers_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 클릭된 아이템 가져오기
            var clickedItem = (DependencyObject)e.OriginalSource;

            // 클릭된 아이템이 DataGridRow에 속해 있는지 확인하기
            while (clickedItem != null && !(clickedItem is DataGridRow))
            {
                clickedItem = System.Windows.Media.VisualTreeHelper.GetParent(clickedItem);
            }

            // DataGridRow를 찾았다면
            if (clickedItem is DataGridRow row)
            {
                // 클릭된 항목의 manager_id 가져오기
                var selectedData = row.Item as ACCoManager;
                int managerId = selectedData.manager_id;

                if (managerId == 0) // managerId가 0일 경우 아무 작업도 하지 않고 종료
                    return;

                // Clicking the same row again raises OnDataChanged again with the same id.
                mgSelectData.ManagerId = managerId;

                DataGridDataSelectManager();
            }
        }

        #endregion

        #region 조회일 변경

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker_EventTest(sender);
        }

        private void DatePicker_OnLostFocus(object sender, RoutedEventArgs e)
        {
            DatePicker_EventTest(sender);
        }

        private void DatePicker_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                DatePicker_EventTest(sender);
            }
        }

        /// <summary>
        /// Shared by date change, focus loss and Enter, so a date may be stored several times;
        /// stored dates are not broadcast, and subscribers see them with the next OnDataChanged.
        /// </summary>
        private void DatePicker_EventTest(object sender)
        {
            if (sender is DatePicker datePicker)
            {
                // TryParse uses the current culture; empty or unparsable text leaves the stored
                // date unchanged and shows a message box, even when focus merely leaves the
                // picker.
                if (DateTime.TryParse(datePicker.Text, out DateTime parsedDate))
                {
                    // Any picker not named DtStart writes the end date.
                    if (datePicker.Name == "DtStart") mgSelectData.StartDt = parsedDate.ToString("yyyy-MM-dd");
                    else mgSelectData.EndDt = parsedDate.ToString("yyyy-MM-dd");
                }
                else
                {
                    MessageBox.Show("날짜를 입력해 주세요.");
                }
            }
        }

        #endregion

        #region 이벤트 실행

        private void DataGridDataSelectManager()
        {
            // ManagerId stays 0 until a row with a nonzero id is clicked, so nothing is raised
            // before then; ?. covers having no subscribers.
            if (mgSelectData.ManagerId == 0)
                return;

            OnDataChanged?.Invoke(mgSelectData);
        }

        #endregion
    }
}
