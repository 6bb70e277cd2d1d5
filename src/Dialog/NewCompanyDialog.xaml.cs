using AccompanyPC.Class;
using AccompanyPC.Models;
using AccompanyPC.UserControls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AccompanyPC.Dialog
{
    public partial class NewCompanyDialog : Window
    {
        //취소 및 닫기 콜백: 닫으면 null, 저장하면 저장된 회사
        public Action<ACCoCompany> ResultCallback { get; set; }

        /// <summary>
        /// The working copy that gets saved. A co_id of 0 marks a new company when saving.
        /// </summary>
        ACCoCompany companyData = null;

        /// <summary>
        /// Entries are read through dynamic, so each one needs co_id, co_name and centerList at run
        /// time.
        /// </summary>
        List<Object> groupList;

        public NewCompanyDialog(MainWindow owner) : this(owner, null)
        {
        }

        public NewCompanyDialog(MainWindow owner, ACCoCompany companyInfo)
        {
            InitializeComponent();
            if (owner != null)
            {
                Owner = owner;
            }

            // Kept above other windows only in develop mode.
            Topmost = MainWindow.developMode ? true : false;

            // 그룹 리스트 로딩
            LodingGroupList();

            // Runs after the lists are filled and their first entries selected. For an existing
            // company it then shows its own affiliation and locks the lists.
            SetCompanyData(companyInfo);
        }

        //닫기 클릭시
        private void ModalClose(ACCoCompany data)
        {
            // Re-enables the owner before reporting, so a caller that disabled it gets it back.
            if (Owner != null) { Owner.IsEnabled = true; }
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

        private void LodingGroupList()
        {
            groupList = MainWindow.dbManager.SQL.selectCompanyList("");

            cb_Group.ItemsSource = groupList;
            cb_Group.DisplayMemberPath = "co_name";

            // The handlers are attached before the first group is selected, so that selection
            // cascades: center, jisa and member each get their first entry.
            cb_Group.SelectionChanged += new SelectionChangedEventHandler(cb_Group_SelectionChanged);
            cb_Center.SelectionChanged += new SelectionChangedEventHandler(cb_Center_SelectionChanged);
            cb_Jisa.SelectionChanged += new SelectionChangedEventHandler(cb_Jisa_SelectionChanged);

            // 가장 상위 리스트 그룹을 선택함
            cb_Group.SelectedIndex = 0;
        }

        private void SetCompanyData(ACCoCompany companyInfo)
        {
            companyData = new ACCoCompany();
            if (companyInfo != null)
            {
                // The dialog edits a copy, so the row in the list stays as it was until the page reloads.
                companyData.copyFrom(companyInfo);

                tb_coId.CText = companyData.co_id.ToString();

                // 소속은 수정하지 않는다: 회사의 위치를 보여주기만 한다.
                cb_Group.Text = companyData.coGroup.co_name;
                cb_Center.Text = companyData.coCenter.co_name;
                cb_Jisa.Text = companyData.coJisa.co_name;
                cb_Member.Text = companyData.coMember.co_name;
                cb_Group.IsEnabled = false;
                cb_Center.IsEnabled = false;
                cb_Jisa.IsEnabled = false;
                cb_Member.IsEnabled = false;
            }
            else
            {
                // The text is only for display. co_id stays 0, so saving treats the company as
                // new, and a new company starts as active 1.
                tb_coId.CText = "자동생성";
                companyData.active = 1;
            }

            TbActive.CText = companyData.active.ToString();
            TbCoName.CText = companyData.co_name;
            TbCallGroup.CText = companyData.call_group.ToString();
            TbBusinessNumber.CText = companyData.business_number;
            TbCeo.CText = companyData.ceo;
            TbTel.CText = companyData.tel;
            TbFax.CText = companyData.fax;
            TbEmail.CText = companyData.email;
            TbPhotoUrl.CText = companyData.photo_url;
            TbAddress.CText = companyData.address;
            TbDetailAddress.CText = companyData.address_detail;
            TbBaseCharge.CText = companyData.base_charge.ToString();
            TbBaseTime.CText = companyData.base_time.ToString();
            TbOverCharge.CText = companyData.over_charge.ToString();
            TbOverTime.CText = companyData.over_time.ToString();
            TbAddCharge.CText = companyData.add_charge.ToString();
            TbAddTime.CText = companyData.add_time.ToString();
            TbCommission.CText = companyData.commission.ToString();
            TbManagerCommissionRate.CText = companyData.manager_commission_rate.ToString();
            TbWithHoldingTex.CText = companyData.with_holding_tex.ToString();
            TbBillMid.CText = companyData.bill_mid;
            TbBillCancelPwd.CText = companyData.bill_cancelpwd;
            TbBillEncodeKey.CText = companyData.bill_encodekey;
        }

        /// <summary>
        /// A null CText is read as "", and the text is trimmed.
        /// </summary>
        private static string Text(CustomTextBox box)
        {
            return (box.CText ?? "").Trim();
        }

        private static int Number(CustomTextBox box)
        {
            // Empty or non-numeric input silently becomes 0, and no error is shown.
            int.TryParse(Text(box), out int value);
            return value;
        }

        private static float Rate(CustomTextBox box)
        {
            // Empty or non-numeric input becomes 0. Parsing uses the current culture.
            float.TryParse(Text(box), out float value);
            return value;
        }

        private static CoInfo Level(ComboBox box)
        {
            // A null selection gives co_id 0 and an empty name, so a level left unselected is sent
            // as 0.
            dynamic item = box.SelectedItem;
            return item == null ? new CoInfo { co_id = 0, co_name = "" } : new CoInfo { co_id = item.co_id, co_name = item.co_name };
        }

        private void Registration_OnClick(object sender, RoutedEventArgs e)
        {
            // 회사명
            companyData.co_name = Text(TbCoName);
            // The company name is the only required field. The dialog stays open until it is
            // given.
            if (companyData.co_name.Length == 0)
            {
                new ShowInfoDialog(this, "알림", "회사명을 입력하여 주시기 바랍니다.", "확인", true, "이에")
                {
                    ResultCallback = (result) =>
                    {
                        if (result.GetValueOrDefault()) { TbCoName.Focus(); }
                    }
                }
                .Show();
                return;
            }

            companyData.active = Number(TbActive);
            companyData.call_group = Number(TbCallGroup);
            companyData.business_number = Text(TbBusinessNumber);
            companyData.ceo = Text(TbCeo);
            companyData.tel = Text(TbTel);
            companyData.fax = Text(TbFax);
            companyData.email = Text(TbEmail);
            companyData.photo_url = Text(TbPhotoUrl);
            // The address is not trimmed, unlike the other text fields.
            companyData.address = TbAddress.CText ?? "";
            companyData.address_detail = Text(TbDetailAddress);
            companyData.base_charge = Number(TbBaseCharge);
            companyData.base_time = Number(TbBaseTime);
            companyData.over_charge = Number(TbOverCharge);
            companyData.over_time = Number(TbOverTime);
            companyData.add_charge = Number(TbAddCharge);
            companyData.add_time = Number(TbAddTime);
            companyData.commission = Number(TbCommission);
            companyData.manager_commission_rate = Rate(TbManagerCommissionRate);
            companyData.with_holding_tex = Rate(TbWithHoldingTex);
            companyData.bill_mid = Text(TbBillMid);
            companyData.bill_cancelpwd = Text(TbBillCancelPwd);
            companyData.bill_encodekey = Text(TbBillEncodeKey);

            // 새 회사는 고른 소속 아래에 등록된다. 수정할 때는 불러온 소속을 그대로 보낸다.
            if (companyData.co_id == 0)
            {
                companyData.coGroup = Level(cb_Group);
                companyData.coCenter = Level(cb_Center);
                companyData.coJisa = Level(cb_Jisa);
                companyData.coMember = Level(cb_Member);
            }

            // 등록자
            ACCoUser user = SessionManager.GetSession("userSession");
            companyData.user_id = user.user_id;
            companyData.user_name = user.user_name;

            try
            {
                // companyData is replaced by the returned object, whose sql_result and sql_msg
                // decide the outcome below. If the call throws, the pre-call object records the
                // error message instead.
                companyData = MainWindow.dbManager.Company.RegisterCompany(companyData);
            }
            catch (Exception ex)
            {
                companyData.sql_result = false;
                companyData.sql_msg = ex.Message;
            }

            // On success the page shows the message; on failure the dialog stays open for correction.
            if (companyData.sql_result)
            {
                ModalClose(companyData);
            }
            else
            {
                new ShowInfoDialog(this, "알림", companyData.sql_msg, "확인", false, "이에").Show();
            }
        }

        private void TbAddress_OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            var addressSearch = new AddressSearch(this, false);
            addressSearch.ResultCallback = (result) =>
            {
                if (result.GetValueOrDefault())
                {
                    // The road address is preferred; the lot address is used when the road address
                    // is "".
                    TbAddress.CText = addressSearch.SelectedAddress.road_address_name != "" ? addressSearch.SelectedAddress.road_address_name : addressSearch.SelectedAddress.address_name;
                }
            };
            addressSearch.Show();
        }

        private void cb_Group_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            dynamic selectedItem = cb_Group.SelectedItem;
            if (selectedItem != null)
            {
                // Choosing a group clears the lower lists and selects the first center, which
                // cascades down. An empty centerList leaves jisa and member empty.
                cb_Center.ItemsSource = selectedItem.centerList;
                cb_Center.DisplayMemberPath = "co_name";
                cb_Jisa.ItemsSource = null;
                cb_Member.ItemsSource = null;
                if (cb_Center.Items.Count > 0)
                {
                    cb_Center.SelectedIndex = 0;
                }
            }
        }

        private void cb_Center_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            dynamic selectedItem = cb_Center.SelectedItem;
            if (selectedItem != null)
            {
                // Choosing a center refills jisa and clears member. Selecting the first jisa then
                // fills member.
                cb_Jisa.ItemsSource = selectedItem.jisaList;
                cb_Jisa.DisplayMemberPath = "co_name";
                cb_Member.ItemsSource = null;
                if (cb_Jisa.Items.Count > 0)
                {
                    cb_Jisa.SelectedIndex = 0;
                }
            }
        }

        private void cb_Jisa_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            dynamic selectedItem = cb_Jisa.SelectedItem;
            if (selectedItem != null)
            {
                // An empty memberList leaves member with nothing selected, which Level sends as 0.
                cb_Member.ItemsSource = selectedItem.memberList;
                cb_Member.DisplayMemberPath = "co_name";
                if (cb_Member.Items.Count > 0)
                {
                    cb_Member.SelectedIndex = 0;
                }
            }
        }
    }
}
