/*
 * Shows the signed-in user's profile in a window, lets the user edit it, and saves it through the
 * user database call. The constructor reads the session user and loads the company list into four
 * linked combo boxes, where each box's selection handler fills the box below it. It then copies
 * the user's fields into the inputs and locks the fixed ones. Saving checks the required inputs in
 * order, stops at the first empty or invalid one, and stores the deepest selected company id on
 * the user before the save. The result goes back through ResultCallback only when the close button
 * is used or after a confirmed successful save.
 */
using AccompanyPC.Class;
using AccompanyPC.Models;
using Order.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AccompanyPC.Dialog
{
    /// <summary>
    /// MyInfoDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MyInfoDialog : Window
    {
        /// <summary>
        /// Receives null when the close button is used, and true once a successful save is
        /// confirmed in the message dialog; it is called just before the window closes.
        /// </summary>
        public Action<bool?> ResultCallback { get; set; }

        /// <summary>
        /// Starts as the session user and is assigned again in CbRegistrationBind.
        /// Registration_OnClick replaces it with the object the save call returns, so a later save
        /// sends that returned object.
        /// </summary>
        ACCoUser mDtAcCoUser;

        /// <summary>
        /// Holds the company list loaded in CbRegistration2Bind, which also serves as the group
        /// box's item source.
        /// </summary>
        System.Collections.Generic.List<object> mCmbCoGroupSrc = null;
        System.Collections.Generic.List<object> mCmbCoCenterSrc = null;
        System.Collections.Generic.List<object> mCmbCoJisaSrc = null;

        

        public MyInfoDialog(Window owner)
        {
            // CbRegistrationBind reads this user's members without a null check, so the
            // constructor needs a session user to be present.
            mDtAcCoUser = SessionManager.GetSession("userSession");
            InitializeComponent();
            //set the owner as the main window if the ownwer is not null:
            if (owner != null)
            {
                this.Owner = owner;
            }
            this.Topmost = true;

            //데이터 바인딩및 선택 박스 콤보박스 넣어주기.
            CbRegistration2Bind();
            // Runs after the combo boxes are filled and their cascade has run, so the user's own
            // company names and the locked state set here are applied last.
            CbRegistrationBind(mDtAcCoUser);
        }

        private void DialogResult(bool? result)
        {
            // Re-enables the owner window before the callback runs, so the callback already sees
            // it enabled.
            if(Owner != null)
                Owner.IsEnabled = true;
            ResultCallback?.Invoke(result);
            Close();
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left button is no longer pressed;
            // the empty catch ignores that, so a quick click does not raise out of the handler.
            if(e.ChangedButton == MouseButton.Left)
                try
                {
                    this.DragMove();
                }
                catch (Exception)
                {
                    
                }
        }

        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult(null);
        }

        /// <summary>
        /// 회원가입텝에 선택박스 정보 SQL로 바인딩
        /// </summary>
        void CbRegistration2Bind()
        {
            // Loads the group list with an empty filter argument. The handlers below read each
            // group's centerList, each center's jisaList and each jisa's memberList, so the items
            // must carry those members.
            mCmbCoGroupSrc = MainWindow.dbManager.SQL.selectCompanyList("");
            CbRegistration2Group.ItemsSource = mCmbCoGroupSrc;
            CbRegistration2Group.DisplayMemberPath = "co_name";

            // Handlers are attached only after the group source is set, so filling it does not
            // start the cascade; the SelectedIndex assignment at the end of this method does.
            CbRegistration2Group.SelectionChanged += (s, e) => RegistrationBindCoGroup(s, e);
            CbRegistration2Center.SelectionChanged += (s, e) => RegistrationBindCoCenter(s, e);
            CbRegistration2Jisa.SelectionChanged += (s, e) => RegistrationBindCoJisa(s, e);
            CbRegistration2Member.SelectionChanged += (s, e) => RegistrationBindCoMember(s, e);

            if (CbRegistration2Center.Items.Count > 0)
                CbRegistration2Center.SelectedIndex = 0;

            //해당 회원정보 선택박스에 박스에 누구인지 바인딩
            ACCoUser session = SessionManager.GetSession("userSession");
            if (session != null) 
            {
                // A positive id marks a level the user already belongs to, so its name is shown
                // and the box is locked. A zero id leaves that box selectable.
                if (session.coGroup.co_id > 0)
                {
                    CbRegistration2Group.Text = session.coGroup.co_name;
                    CbRegistration2Group.IsEnabled = false;
                }
                if (session.coCenter.co_id > 0)
                {
                    CbRegistration2Center.Text = session.coCenter.co_name;
                    CbRegistration2Center.IsEnabled = false;
                }
                if (session.coJisa.co_id > 0)
                {
                    CbRegistration2Jisa.Text = session.coJisa.co_name;
                    CbRegistration2Jisa.IsEnabled = false;
                }
                if (session.coMember.co_id > 0)
                {
                    CbRegistration2Member.Text = session.coMember.co_name;
                    CbRegistration2Member.IsEnabled = false;
                }
            }
            // Selecting the first group fires its handler, which picks the first center. That
            // center's handler picks the first jisa and then the first member, so all four boxes
            // get a selection in one chain.
            CbRegistration2Group.SelectedIndex = 0;
        }
        void CbRegistrationBind(ACCoUser acCoUser)
        {
            // acCoUser must be non-null, as every field is read from it directly.
            TvRegistrationUserID.CText = acCoUser.user_id.ToString();
            TbRegistrationUserID.CText = acCoUser.login_id;
            TbRegistrationUserID.IsEnabled = false;
            TbRegistrationUserName.CText = acCoUser.user_name;
            TbRegistrationHPInput.CText = acCoUser.tel;
            TbRegistrationEmail.CText = acCoUser.email;
            TbAddress.CText = acCoUser.address;
            TbAddressDetail.CText = acCoUser.address_detail;
            CbRegistration2Group.Text = acCoUser.coGroup.co_name;
            CbRegistration2Center.Text = acCoUser.coCenter.co_name;
            CbRegistration2Jisa.Text = acCoUser.coJisa.co_name;
            CbRegistration2Member.Text = acCoUser.coMember.co_name;

            // The three lower boxes are always locked, while the group box stays enabled unless
            // the session has a group id. Changing the group still refills the lower boxes through
            // the cascade.
            CbRegistration2Center.IsEnabled = false;
            CbRegistration2Jisa.IsEnabled = false;
            CbRegistration2Member.IsEnabled = false;

            // Reads role_name from the field before the next line replaces it; in the constructor
            // both refer to the same session user.
            TbUserName.CText = mDtAcCoUser.role_name;
            mDtAcCoUser = acCoUser;
        }
        void RegistrationBindCoGroup(object s, SelectionChangedEventArgs e)
        {
            // Items are plain objects, so centerList is resolved at run time. An item without that
            // member gives null and leaves the lower boxes empty.
            dynamic coGroup = CbRegistration2Group.SelectedItem;
            if (coGroup != null)
            {
                CbRegistration2Center.ItemsSource = coGroup.centerList;
                CbRegistration2Center.DisplayMemberPath = "co_name";

                // Clearing the two lower sources raises their SelectionChanged with a null item,
                // which their handlers skip. They stay empty until the new center selection fills
                // them again.
                CbRegistration2Jisa.ItemsSource = null;
                CbRegistration2Member.ItemsSource = null;

                if (CbRegistration2Center.Items.Count > 0)
                    CbRegistration2Center.SelectedIndex = 0;
            }
        }
        void RegistrationBindCoCenter(object s, SelectionChangedEventArgs e)
        {
            dynamic coCenter = CbRegistration2Center.SelectedItem;
            if (coCenter != null)
            {
                // Same pattern one level down: the jisa list comes from the selected center, the
                // member box is cleared, and the first jisa is selected to continue the chain.
                CbRegistration2Jisa.ItemsSource = coCenter.jisaList;
                CbRegistration2Jisa.DisplayMemberPath = "co_name";

                CbRegistration2Member.ItemsSource = null;

                if (CbRegistration2Jisa.Items.Count > 0)
                    CbRegistration2Jisa.SelectedIndex = 0;
            }
        }
        void RegistrationBindCoJisa(object s, SelectionChangedEventArgs e)
        {
            dynamic coJisa = CbRegistration2Jisa.SelectedItem;
            if (coJisa != null)
            {
                // Last level of the chain. Selecting the first member raises
                // RegistrationBindCoMember, whose type check leads to an empty block, so nothing
                // further changes.
                CbRegistration2Member.ItemsSource = coJisa.memberList;
                CbRegistration2Member.DisplayMemberPath = "co_name";

                if (CbRegistration2Member.Items.Count > 0)
                    CbRegistration2Member.SelectedIndex = 0;
            }
        }

        void RegistrationBindCoMember(object s, SelectionChangedEventArgs e)
        {
            if (CbRegistration2Member.SelectedItem is Models.ACCoMember acCoMember)
            {

            }
        }
        private void Registration_OnClick(object sender, RoutedEventArgs e)
        {
            // A missing user becomes a new one with user_id 0, so the save call always receives an
            // object.
            if (mDtAcCoUser == null)
            {
                mDtAcCoUser = new Models.ACCoUser();
                mDtAcCoUser.user_id = 0;
            }
            // Each required input is trimmed, stored and checked in turn. The first failure shows
            // a message, focuses that input once the message returns true, and stops the save, so
            // later inputs are not read.
            mDtAcCoUser.login_id = TbRegistrationUserID.CText.Trim();
            if (mDtAcCoUser.login_id.Length == 0)
            {
                new ShowInfoDialog(this, Properties.Language.strNotificationTitle, Properties.Language.strIDReg, Properties.Language.strClose) 
                { ResultCallback = result => 
                { 
                    if(true == result)
                    {
                        TbRegistrationUserID.Focus();
                    }
                }}.Show();
                return;
            }
            // The login id must also pass the email format check. An id of only spaces fails the
            // empty check first, while "abc" fails here.
            if (!Order.Common.Validation.IsEmail(mDtAcCoUser.login_id))
            {
                new ShowInfoDialog(this, Properties.Language.strNotificationTitle, Properties.Language.strIDEmailCheck, Properties.Language.strClose) 
                { ResultCallback = result => 
                { 
                    if (true == result)
                    {
                        TbRegistrationUserID.Focus();
                    }
                }}.Show();
                return;
            }
            mDtAcCoUser.user_name = TbRegistrationUserName.CText.Trim(); 
            if (mDtAcCoUser.user_name.Length == 0)
            {
                new ShowInfoDialog(this, Properties.Language.strNotificationTitle, Properties.Language.strNickName, Properties.Language.strClose) 
                { ResultCallback = result => 
                { 
                    if (true == result)
                    {
                        TbRegistrationUserName.Focus();
                    }
                }}.Show();
                return;
            }
            mDtAcCoUser.tel = TbRegistrationHPInput.CText.Trim();
            if (mDtAcCoUser.tel.Length == 0)
            {
                new ShowInfoDialog(this, Properties.Language.strNotificationTitle, Properties.Language.strHPDes, Properties.Language.strClose) 
                { ResultCallback = result => 
                { 
                    if (true == result)
                    {
                        TbRegistrationHPInput.Focus();
                    }
                }}.Show();
                return;
            }
            // Email and both address parts are saved as typed, even when empty.
            mDtAcCoUser.email = TbRegistrationEmail.CText.Trim();
            mDtAcCoUser.address = TbAddress.CText.Trim();
            mDtAcCoUser.address_detail = TbAddressDetail.CText.Trim();

            var groupItem = CbRegistration2Group.SelectedItem;
            var centerItem = CbRegistration2Center.SelectedItem;
            var jisaItem = CbRegistration2Jisa.SelectedItem;
            var memberItem = CbRegistration2Member.SelectedItem;

            // co_id is read at run time from whichever item each box holds; an empty box counts as
            // 0.
            int groupId = groupItem != null ? ((dynamic)groupItem).co_id : 0;
            int centerId = centerItem != null ? ((dynamic)centerItem).co_id : 0;
            int jisaId = jisaItem != null ? ((dynamic)jisaItem).co_id : 0;
            int memberId = memberItem != null ? ((dynamic)memberItem).co_id : 0;

            // 값 할당
            if (groupId > 0)
                mDtAcCoUser.co_id = groupId;
            // Each later positive id overwrites the earlier one, so the deepest selected level
            // wins. For example, group 3, center 7, no jisa and member 0 stores 7. With all four
            // at 0, co_id keeps whatever the user object already had.
            if (centerId > 0)
                mDtAcCoUser.co_id = centerId;
            if (jisaId > 0)
                mDtAcCoUser.co_id = jisaId;
            if (memberId > 0)
                mDtAcCoUser.co_id = memberId;

            // The returned object replaces the edited one, so its sql_result and sql_msg decide
            // what is shown next.
            mDtAcCoUser = MainWindow.dbManager.Users.RegisterUsers(mDtAcCoUser);

            // On success, confirming the message closes this window with true. On failure only the
            // message is shown, and the window stays open for another try.
            if (mDtAcCoUser.sql_result)
            {
                new ShowInfoDialog(this, Properties.Language.strNotificationTitle, mDtAcCoUser.sql_msg, Properties.Language.strClose) 
                { ResultCallback = result => 
                { 
                    if (true == result)
                    {
                        DialogResult(true);
                    }
                }}.Show();
            }
            else
                new ShowInfoDialog(this, Properties.Language.strNotificationTitle, mDtAcCoUser.sql_msg, Properties.Language.strClose).Show();
        }
        /// <summary>
        /// 23.08.27
        /// 회원가입 주소 찾기
        /// </summary>
        private void TbAddress_OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Only the main address box is filled from the search; the detail box is left as
            // typed.
            var addressSearch = new AddressSearch(this);
            addressSearch.ResultCallback += a =>
            {
                if (true == a)
                {
                    // An empty road_address_name falls back to address_name. For example, road ""
                    // and address "X" gives "X".
                    var address = addressSearch.SelectedAddress.road_address_name != "" ? addressSearch.SelectedAddress.road_address_name : addressSearch.SelectedAddress.address_name;
                    TbAddress.CText = address;
                }
            };
            addressSearch.Show();
        }
    }
}
