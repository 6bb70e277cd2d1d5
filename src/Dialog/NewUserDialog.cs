/*
 * A WPF dialog that creates a new user account or edits an existing one. Both constructors load
 * the role, state and company lists from the database into combo boxes; the edit constructor then
 * copies an existing user into the fields. The company combos cascade: a group selection fills the
 * centers, a center fills the jisa list, and a jisa fills the members, through SelectionChanged
 * handlers attached in LodingGroupList. Registration_OnClick validates the inputs in order and
 * takes co_id from the deepest selected level. It saves through dbManager.Users.RegisterUsers and,
 * once the result notice is confirmed, hands the saved user to ResultCallback and closes.
 */
using AccompanyPC.Class;
using AccompanyPC.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AccompanyPC.Dialog
{
    public partial class NewUserDialog : Window
    {
        //취소 및 닫기 콜백
        public Action<ACCoUser> ResultCallback { get; set; }

        /// <summary>
        /// Holds the user being edited or created. It stays null in the create constructor until
        /// Registration_OnClick builds it, and the object returned by RegisterUsers replaces it.
        /// </summary>
        ACCoUser userData = null;

        /// <summary>
        /// Items are held as object. Role and state items show their name, and group items show
        /// co_name and carry a centerList that is read through dynamic.
        /// </summary>
        List<Object> roleList;
        List<Object> stateList;
        List<Object> groupList;

        /// <summary>
        /// Create-mode constructor. SetUserData is not called, so tb_userId never gets the "자동생성"
        /// marker, but user_id is still 0 because Registration_OnClick creates the object with 0.
        /// </summary>
        public NewUserDialog(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            // The window stays on top only while MainWindow.developMode is set.
            Topmost = MainWindow.developMode ? true : false;

            // 기타 권한 리스트 로딩
            LodingRoleList();

            // 상태 리스트 로딩
            LodingstateList();

            // 그룹 리스트 로딩
            LodingGroupList();
        }

        /// <summary>
        /// Edit-mode constructor, and owner may be null. The lists load before SetUserData so that
        /// its combo Text assignments can match items. A null userInfo falls into the create branch
        /// of SetUserData.
        /// </summary>
        public NewUserDialog(Window owner, ACCoUser userInfo)
        {
            InitializeComponent();
            if (owner != null)
            {
                Owner = owner;
            }

            userData = userInfo;

            Topmost = MainWindow.developMode ? true : false;

            // 기타 권한 리스트 로딩
            LodingRoleList();

            // 상태 리스트 로딩
            LodingstateList();

            // 그룹 리스트 로딩
            LodingGroupList();

            SetUserData(userInfo);
        }

        //닫기 클릭시
        private void ModalClose(ACCoUser data)
        {
            // The owner is re-enabled before the callback runs and before this window closes.
            if (Owner != null) { Owner.IsEnabled = true; }
            // Receives null when the window is closed without saving and the saved user after a
            // confirmed registration.
            ResultCallback?.Invoke(data);
            Close();
        }

        //대화창 드래그시
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    // DragMove throws when the left button is no longer pressed, and that
                    // exception is swallowed here.
                    DragMove();
                }
                catch (Exception e1)
                {
                }
            }
        }

        // 닫기 클릭시
        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            ModalClose(null);
        }

        /// <summary>
        /// The role is later stored as SelectedIndex, so the order of this list must match the role
        /// values. The first item is preselected, and index 0 is rejected at registration, so the
        /// user has to change it.
        /// </summary>
        private void LodingRoleList()
        {
            roleList = MainWindow.dbManager.SQL.selectUsersRole();
            cb_Role.ItemsSource = roleList;
            cb_Role.DisplayMemberPath = "name";

            if (cb_Role.Items.Count > 0)
            {
                cb_Role.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The state is stored as SelectedIndex and its display text, so list positions double as
        /// state values.
        /// </summary>
        private void LodingstateList()
        {
            stateList = MainWindow.dbManager.SQL.selectUsersState();

            cb_State.ItemsSource = stateList;
            cb_State.DisplayMemberPath = "name";

            if (cb_State.Items.Count > 0)
            {
                cb_State.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The cascade handlers are attached before any group selection is made, so the session and
        /// default selections below fill the lower combos.
        /// </summary>
        private void LodingGroupList()
        {
            groupList = MainWindow.dbManager.SQL.selectCompanyList("");

            cb_Group.ItemsSource = groupList;
            cb_Group.DisplayMemberPath = "co_name";

            // 21.12.20 - 셀렉트 박스 선택 이벤트
            cb_Group.SelectionChanged += new SelectionChangedEventHandler(cb_Group_SelectionChanged);
            cb_Center.SelectionChanged += new SelectionChangedEventHandler(cb_Center_SelectionChanged);
            cb_Work.SelectionChanged += new SelectionChangedEventHandler(cb_Work_SelectionChanged);
            cb_Member.SelectionChanged += new SelectionChangedEventHandler(cb_Member_SelectionChanged);

            if (cb_Center.Items.Count > 0)
            {
                cb_Center.SelectedIndex = 0;
            }

            // 로그인 정보
            var session = SessionManager.GetSession("userSession");
            // Each session level with a positive co_id is selected by display text and locked.
            // Assigning Text selects the matching item and fires the cascade, so the top-down
            // order matters: each lower list only exists after its parent is chosen.
            if (session != null)
            {
                if (session.coGroup.co_id > 0)
                {
                    cb_Group.Text = session.coGroup.co_name;
                    cb_Group.IsEnabled = false;
                }
                if (session.coCenter.co_id > 0)
                {
                    cb_Center.Text = session.coCenter.co_name;
                    cb_Center.IsEnabled = false;
                }
                if (session.coJisa.co_id > 0)
                {
                    cb_Work.Text = session.coJisa.co_name;
                    cb_Work.IsEnabled = false;
                }
                if (session.coMember.co_id > 0)
                {
                    cb_Member.Text = session.coMember.co_name;
                    cb_Member.IsEnabled = false;
                }
            }

            // 가장 상위 리스트 그룹을 선택함
            if (cb_Group.SelectedIndex < 0) cb_Group.SelectedIndex = 0;
        }

        /// <summary>
        /// Copies an existing user into the form and locks the login ID. The combo texts are set
        /// top-down so each child list is filled before its text is matched. The group combo stays
        /// enabled unless the session locked it.
        /// </summary>
        private void SetUserData(ACCoUser userInfo)
        {
            if (userInfo != null)
            {
                // 계정정보: 사용자 ID, 로그인 ID
                tb_userId.CText = userInfo.user_id.ToString();
                TbLoginId.CText = userInfo.login_id;
                TbLoginId.IsEnabled = false;

                // 사용자정보: 사용자이름, 연락처, 이메일, 주소
                TbName.CText = userInfo.user_name;
                TbPhone.CText = userInfo.tel;
                TbEmail.CText = userInfo.email;
                TbAddress.CText = userInfo.address;
                TbDetailAddress.CText = userInfo.address_detail;

                // 그룹정보, 권한정보
                cb_Group.Text = userInfo.coGroup.co_name;           // 점포
                cb_Center.Text = userInfo.coCenter.co_name;     // 센터
                cb_Work.Text = userInfo.coJisa.co_name;             // 지사
                cb_Member.Text = userInfo.coMember.co_name;         // 담당직원

                // 21.12.20 - 셀렉트 박스 Disable 처리
                cb_Center.IsEnabled = false;
                cb_Work.IsEnabled = false;
                cb_Member.IsEnabled = false;

                // Selects by stored value as index, so role and state must be valid positions in
                // the loaded lists.
                cb_Role.SelectedIndex = userInfo.role;               // 권한정보
                cb_State.SelectedIndex = userInfo.state;             // 상태.

                userData = userInfo;
            }
            else
            {
                // The "자동생성" marker makes Registration_OnClick force user_id to 0 before saving.
                tb_userId.CText = "자동생성";
                userData = new ACCoUser();
                userData.user_id = 0;
            }
        }

        /// <summary>
        /// Validation runs in a fixed order: login ID, ID format, name, phone, then role. Each
        /// failure shows a notice, focuses the field once it is confirmed, and returns without
        /// saving. Fields that already passed are written into userData, so a failed attempt leaves
        /// partial edits there.
        /// </summary>
        private void Registration_OnClick(object sender, RoutedEventArgs e)
        {
            if (userData == null)
            {
                userData = new ACCoUser();
                userData.user_id = 0;
            }

            // 로그인 ID
            userData.login_id = TbLoginId.CText.Trim();
            if (userData.login_id.Length == 0)
            {
                new ShowInfoDialog(this, "알림", "로그인 ID를 입력하여 주시기 바랍니다.", "확인", true, "이에")
                {
                    ResultCallback = (result) =>
                    {
                        if (result.GetValueOrDefault()) { TbLoginId.Focus(); }
                    }
                }
                .Show();
                return;
            }
            // 로그인 ID 정규식
            if (LibClass.checkUserId(userData.login_id) == false)
            {
                new ShowInfoDialog(this, "알림", "로그인 ID는 공백 없이 영문 소문자와 숫자만 입력하세요.", "확인", true, "이에")
                {
                    ResultCallback = (result) =>
                    {
                        if (result.GetValueOrDefault()) { TbLoginId.Focus(); }
                    }
                }
                .Show();
                return;
            }

            // 사용자 이름
            userData.user_name = TbName.CText.Trim();
            if (userData.user_name.Length == 0)
            {
                new ShowInfoDialog(this, "알림", "사용자 이름을 입력하여 주시기 바랍니다.", "확인", true, "이에")
                {
                    ResultCallback = (result) =>
                    {
                        if (result.GetValueOrDefault()) { TbName.Focus(); }
                    }
                }
                .Show();
                return;
            }
            // 연락처
            userData.tel = TbPhone.CText.Trim();
            if (userData.tel.Length == 0)
            {
                new ShowInfoDialog(this, "알림", "연락처를 입력하여 주시기 바랍니다.", "확인", true, "이에")
                {
                    ResultCallback = (result) =>
                    {
                        if (result.GetValueOrDefault()) { TbPhone.Focus(); }
                    }
                }
                .Show();
                return;
            }

            // 이메일
            userData.email = TbEmail.CText.Trim();
            // 주소
            userData.address = TbAddress.CText.Trim();
            // 상세주소
            userData.address_detail = TbDetailAddress.CText.Trim();

            //  상태정보
            userData.state = cb_State.SelectedIndex;
            userData.state_name = cb_State.Text;

            // 권한정보
            userData.role = cb_Role.SelectedIndex;
            // Index 0, the first role in the list, counts as not chosen.
            if (userData.role == 0)
            {
                new ShowInfoDialog(this, "알림", "사용자 권한을 선택하여 주시기 바랍니다.", "확인", true, "이에")
                {
                    ResultCallback = (result) =>
                    {
                        if (result.GetValueOrDefault()) { cb_Role.Focus(); }
                    }
                }
                .Show();
                return;
            }


            if (tb_userId.CText == "자동생성")
            {
                userData.user_id = 0;
            }

            // 정보
            dynamic groupItem = cb_Group.SelectedItem;
            dynamic centerItem = cb_Center.SelectedItem;
            dynamic workItem = cb_Work.SelectedItem;
            dynamic memberItem = cb_Member.SelectedItem;

            int groupId = 0;
            int centerId = 0;
            int workId = 0;
            int memberId = 0;

            if (groupItem != null) { groupId = groupItem.co_id; }
            if (centerItem != null) { centerId = centerItem.co_id; }
            if (workItem != null) { workId = workItem.co_id; }
            if (memberItem != null) { memberId = memberItem.co_id; }

            // The deepest non-zero level wins. For example, group 3, center 7, jisa 0 and member 0
            // give co_id 7. If every level is 0, co_id keeps its earlier value.
            if (groupId > 0) { userData.co_id = groupId; }
            if (centerId > 0) { userData.co_id = centerId; }
            if (workId > 0) { userData.co_id = workId; }
            if (memberId > 0) { userData.co_id = memberId; }

            // The returned user replaces userData and carries sql_result and sql_msg.
            userData = MainWindow.dbManager.Users.RegisterUsers(userData);

            // The dialog closes only if the success notice returns true. On failure the form stays
            // open for correction.
            if (userData.sql_result)
            {
                new ShowInfoDialog(this, "알림", userData.sql_msg, "확인", false, "이에")
                {
                    ResultCallback = (result) =>
                    {
                        if (result.GetValueOrDefault()) { ModalClose(userData); }
                    }
                }
                .Show();
            }
            else
            {
                new ShowInfoDialog(this, "알림", userData.sql_msg, "확인", false, "이에").Show();
            }

        }

        /// <summary>
        /// Opens the address search and writes back the road address, or the lot address when the
        /// road address is empty. TbDetailAddress is left unchanged.
        /// </summary>
        private void TbAddress_OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            var addressSearch = new AddressSearch(this, false);
            addressSearch.ResultCallback = (result) =>
            {
                if (result.GetValueOrDefault())
                {
                    string userAddr = addressSearch.SelectedAddress.road_address_name != "" ? addressSearch.SelectedAddress.road_address_name : addressSearch.SelectedAddress.address_name;
                    TbAddress.CText = userAddr;
                }
            };
            addressSearch.Show();
        }

        /// <summary>
        /// A new group replaces the center list and clears the jisa and member lists. Selecting the
        /// first center then refills the lower levels through cb_Center_SelectionChanged.
        /// </summary>
        private void cb_Group_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            dynamic selectedItem = cb_Group.SelectedItem;
            if (selectedItem != null)
            {
                cb_Center.ItemsSource = selectedItem.centerList;
                cb_Center.DisplayMemberPath = "co_name";

                cb_Work.ItemsSource = null;
                cb_Member.ItemsSource = null;

                if (cb_Center.Items.Count > 0)
                {
                    cb_Center.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// A new center replaces the jisa list and clears the members. Selecting the first jisa
        /// triggers the member fill.
        /// </summary>
        private void cb_Center_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            dynamic selectedItem = cb_Center.SelectedItem;
            if (selectedItem != null)
            {
                cb_Work.ItemsSource = selectedItem.jisaList;
                cb_Work.DisplayMemberPath = "co_name";

                cb_Member.ItemsSource = null;

                if (cb_Work.Items.Count > 0)
                {
                    cb_Work.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// The last cascade level: it fills the members of the chosen jisa and preselects the first
        /// one.
        /// </summary>
        private void cb_Work_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            dynamic selectedItem = cb_Work.SelectedItem;
            if (selectedItem != null)
            {
                cb_Member.ItemsSource = selectedItem.memberList;
                cb_Member.DisplayMemberPath = "co_name";
                if (cb_Member.Items.Count > 0)
                {
                    cb_Member.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Attached in LodingGroupList but does nothing, so a member selection only matters when
        /// registration reads it.
        /// </summary>
        private void cb_Member_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
        }
    }
}
