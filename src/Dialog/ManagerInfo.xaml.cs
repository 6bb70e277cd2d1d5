/*
 * Shows a dialog that registers a new manager or edits an existing one, and returns true through
 * ResultCallback once a save is confirmed. Both constructors run FormSetting first. It fills the
 * bank list and loads the organization tree into four cascading combo boxes (CbCenter, CbBranch,
 * CbJisa, CbTeam), and it locks any level fixed by the session user. The edit constructor then
 * reloads the manager from the database and overwrites those defaults. The register button
 * validates the fields in a fixed order, builds a ManagerData request and sends it to
 * ManagerRegister. The date text boxes accept several typed formats and rewrite them as
 * yyyy-MM-dd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AccompanyPC.Class;
using AccompanyPC.Models;
using AccompanyPC.Sql;
using AccompanyPC.Common;

namespace AccompanyPC.Dialog
{
    public partial class ManagerInfo : Window
    {
        /// <summary>
        /// Called once from OnResult, with false when the close control is released and true after
        /// a save is confirmed.
        /// </summary>
        private Action<bool?> _resultCallback;
        /// <summary>
        /// Stays 0 for the new-manager constructor and is set from the loaded record in
        /// ManagerInfoSetting. It is sent as manager_id on save and passed to
        /// VirtualAccountIssuance.
        /// </summary>
        private int _managerId;
        /// <summary>
        /// Rows returned by selectCompanyList(""). Each row is read dynamically for a centerList
        /// property when it is selected in CbCenter.
        /// </summary>
        private List<object> companyList;

        /// <summary>
        /// New-manager form. No record is loaded, so _managerId keeps its default of 0.
        /// </summary>
        public ManagerInfo(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            Topmost = true;

            // Runs after InitializeComponent because it reads and sets the named controls built
            // from XAML.
            FormSetting();
        }

        /// <summary>
        /// Edit form for an existing manager. Only the id fields of managerInfo are used to fetch
        /// the full record.
        /// </summary>
        public ManagerInfo(Window owner, ACCoManager managerInfo)
        {
            InitializeComponent();
            Owner = owner;
            Topmost = true;

            FormSetting();
            // Must come after FormSetting. It overrides the defaults set there (female toggle,
            // bank index 0, hidden virtual-account button), and it locks the organization combos
            // after the cascade has already filled them.
            ManagerInfoSetting(managerInfo);
        }

        /// <summary>
        /// Set by the caller before showing the dialog. If it is null, OnResult still closes the
        /// window.
        /// </summary>
        public Action<bool?> ResultCallback
        {
            get => _resultCallback;
            set => _resultCallback = value;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 원본 창 크기
            double windowWidth = this.Width;
            // The current Width and Height are passed to WindowScaleHelper.ApplyScale together
            // with the ScTransform element.
            double windowHeight = this.Height;

            // ApplyScale 호출
            WindowScaleHelper.ApplyScale(this, ScTransform, windowWidth, windowHeight);
        }

        /// <summary>
        /// The single exit path. The owner is re-enabled whenever it is set, although nothing in
        /// this class disables it.
        /// </summary>
        private void OnResult(bool? result)
        {
            if (Owner != null)
            {
                Owner.IsEnabled = true;
            }

            _resultCallback?.Invoke(result);
            
            // Close runs after the callback, so the callback sees the dialog still open.
            Close();
        }

        
        private void FormSetting()
        {
            // Stays hidden for new managers. ManagerInfoSetting shows it only for a loaded record
            // that has no virtual account name.
            BtVirtualAccountCreate.Visibility = Visibility.Collapsed;
            TgBtFemale.IsChecked = true;

            List<string> bankNameList = new List<string>();
            // Four bank entries come from LanguageInterpreter keys 154 to 157. On save, index 0 is
            // written as an empty withdrawal_account_bank.
            bankNameList.Add(LanguageInterpreter.Get(154));
            bankNameList.Add(LanguageInterpreter.Get(155));
            bankNameList.Add(LanguageInterpreter.Get(156));
            bankNameList.Add(LanguageInterpreter.Get(157));
            CbBankName.ItemsSource = bankNameList;
            CbBankName.SelectedIndex = 0;
            
            // Stays disabled until CbTeam_SelectionChanged sees a non-null team.
            BtManagerReg.IsEnabled = false;
            
            companyList = MainWindow.dbManager.SQL.selectCompanyList("");
            CbCenter.ItemsSource = companyList;
            // Key 416 supplies the display member path for every level of the cascade.
            CbCenter.DisplayMemberPath = LanguageInterpreter.Get(416);
            // The handlers are attached before SelectedIndex is set, so picking the first group here sets
            // off the chain down to the team: CbCenter fills CbBranch, CbBranch fills CbJisa, and
            // CbJisa fills CbTeam, each picking its own index 1.
            CbCenter.SelectionChanged += CbCenter_SelectionChanged;
            CbBranch.SelectionChanged += CbBranch_SelectionChanged;
            CbJisa.SelectionChanged += CbJisa_SelectionChanged;
            CbTeam.SelectionChanged += CbTeam_SelectionChanged;
            // The group list holds the real groups only. Index 0 is passed over in each cascade
            // handler, so the first entry ('전체') of each child list is treated as a non-selection.
            if (CbCenter.Items.Count > 0) CbCenter.SelectedIndex = 0;

            // Levels are applied top-down. The session's group maps to CbCenter, its center to
            // CbBranch, its jisa to CbJisa and its member to CbTeam. Each level with a positive
            // co_id gets its name as Text and is disabled, so the user cannot pick another
            // organization at that level.
            ACCoUser info = SessionManager.GetSession(LanguageInterpreter.Get(57));
            if (info != null)
            {
                if (info.coGroup.co_id > 0)
                {
                    CbCenter.Text = info.coGroup.co_name;
                    CbCenter.IsEnabled = false;
                }
                if (info.coCenter.co_id > 0)
                {
                    CbBranch.Text = info.coCenter.co_name;
                    CbBranch.IsEnabled = false;
                }
                if (info.coJisa.co_id > 0)
                {
                    CbJisa.Text = info.coJisa.co_name;
                    CbJisa.IsEnabled = false;
                }
                if (info.coMember.co_id > 0)
                {
                    CbTeam.Text = info.coMember.co_name;
                    CbTeam.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// DragMove throws when the left button is no longer pressed, so any exception is swallowed
        /// and the click has no effect.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    this.DragMove();
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Marks the press handled so the bubbling MouseDown does not reach Window_MouseDown and
        /// start a drag from the close control.
        /// </summary>
        private void Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void Close_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Closing by the control always reports false, even after an earlier failed save.
            OnResult(false);
            
            e.Handled = true;
        }

        /// <summary>
        /// Opens the address search as a separate window. The callback copies an address into
        /// TbAddress only when the search returns true.
        /// </summary>
        private void BtAddress_OnClick(object sender, RoutedEventArgs e)
        {
            AddressSearch addressSearch = new AddressSearch(this, false);
            addressSearch.ResultCallback = result =>
            {
                if (result == true)
                {
                    // Uses the road address unless it is an empty string, in which case it falls
                    // back to address_name.
                    string address = addressSearch.SelectedAddress.road_address_name != "" ? addressSearch.SelectedAddress.road_address_name : addressSearch.SelectedAddress.address_name;
                    TbAddress.CText = address;
                }
            };
            addressSearch.Show();
        }

        /// <summary>
        /// Re-queries by center_id, jisa_id, member_id and manager_id and uses the first row
        /// returned. When nothing is found, or the argument is null, it shows an error dialog and
        /// the form stays in its new-manager state.
        /// </summary>
        private void ManagerInfoSetting(ACCoManager managerInfo)
        {
            if (managerInfo != null)
            {
                List<ACCoManager> managerInfoList = MainWindow.dbManager.Manager.GetManagerList(managerInfo.center_id, managerInfo.jisa_id, managerInfo.member_id, managerInfo.manager_id,"","");
                if (managerInfoList.Count > 0)
                {
                    managerInfo = managerInfoList[0];
                    
                    _managerId = managerInfo.manager_id;
                    
                    // The branch and status combos are set by index straight from the numeric
                    // fields.
                    CbBranch.SelectedIndex = managerInfo.branch_id;
                    CbStatus.SelectedIndex = managerInfo.state;

                    TbName.CText = managerInfo.name;
                    TbPhone.CText = managerInfo.tel;
                    TbJumin.CText = managerInfo.jumin_no;
                    TbAddress.CText = managerInfo.address;
                    TbAddressDetail.CText = managerInfo.address_detail;
                    
                    // Gender is matched against the toggle captions. A value matching neither
                    // caption leaves both toggles unchecked.
                    TgBtMale.IsChecked = (managerInfo.gender == (string)TgBtMale.Content);
                    TgBtFemale.IsChecked = (managerInfo.gender == (string)TgBtFemale.Content);

                    CkBoxCertificationSelf.IsChecked = managerInfo.license_self;
                    CkBoxCertificationNurse.IsChecked = managerInfo.license_nurse;
                    CkBoxCertificationNurseAssistant.IsChecked = managerInfo.license_nurse_assistant;
                    CkBoxCertificationSocialWorker.IsChecked = managerInfo.license_social_worker;
                    CkBoxCertificationCareWorker.IsChecked = managerInfo.license_care_worker;
                    TbOtherLicense.CText = managerInfo.license_other;

                    TbIntroduce.Text = managerInfo.introduce;

                    CbInsuranceType.SelectedIndex = managerInfo.insurance_type;
                    TbInsuranceNumber.CText = managerInfo.insurance_number;
                    TbInsuranceStart.Text = managerInfo.insurance_start;
                    TbInsuranceEnd.Text = managerInfo.insurance_end;

                    //관리자 가상계좌 할당 요청 정보
                    TbVirtualAccount.CText = managerInfo.virtual_account_name;

                    // Selected by item value, so the stored bank name must equal one of the four
                    // entries loaded in FormSetting.
                    CbBankName.SelectedItem = managerInfo.withdrawal_account_bank;
                    TbBankNumber.CText = managerInfo.withdrawal_account_no;
                    TbBankDepositorName.CText = managerInfo.withdrawal_account_name;
                    // photo_url is a prefix joined to each relative image path. An empty or null
                    // photo_url leaves the paths unchanged.
                    string path = !string.IsNullOrEmpty(managerInfo.photo_url) ? managerInfo.photo_url : "";
                    // The ID card images are loaded only while the state is 신청. The profile image
                    // is always loaded.
                    if (managerInfo.state == (int)ManagerState.신청)
                    {
                        ImageUtils.SetImageBrush(IdCardFrontFace, path + managerInfo.id_card_url);
                        ImageUtils.SetImageBrush(IdCardBackFace, path + managerInfo.id_card_face_url);
                    }
                    ImageUtils.SetImageBrush(ProfileImage, path + managerInfo.my_face_icon_url);

                    // 관리자중 가상계좌가 없다면 계좌 발급 할 수 있도록

                    BtVirtualAccountCreate.Visibility = string.IsNullOrEmpty(TbVirtualAccount.CText) ? Visibility.Visible : Visibility.Collapsed;

                    // The organization names are shown as text and the three lower levels are
                    // disabled, so an edit cannot move the manager to another team.
                    CbBranch.Text = managerInfo.center_name;
                    CbJisa.Text = managerInfo.jisa_name;
                    CbTeam.Text = managerInfo.member_name;

                    CbBranch.IsEnabled = false;
                    CbJisa.IsEnabled = false;
                    CbTeam.IsEnabled = false;
                } else
                {
                    // Record not found. Both error dialogs have no cancel button, and this window
                    // remains open.
                    new ShowInfoDialog(this, LanguageInterpreter.Get(106), LanguageInterpreter.Get(1891), LanguageInterpreter.Get(63), cancel_display:false, return_url:"M404").Show();
                }
            } else
            {
                new ShowInfoDialog(this, LanguageInterpreter.Get(106), LanguageInterpreter.Get(1892), LanguageInterpreter.Get(63), cancel_display:false, return_url:"M404").Show();
            }

        }
        
        private void TgBtMale_OnClick(object sender, RoutedEventArgs e)
        {
            
            // Both toggles pass their own caption, and GenderToggle decides which toggle stays
            // checked.
            GenderToggle(((ToggleButton)sender).Content.ToString());
        }

        private void TgBtFemale_OnClick(object sender, RoutedEventArgs e)
        {
            GenderToggle(((ToggleButton)sender).Content.ToString());
        }

        /// <summary>
        /// Keeps exactly one toggle checked. Clicking the already-checked button would otherwise
        /// toggle it off, but this sets it back on.
        /// </summary>
        private void GenderToggle(string gender)
        {
            TgBtMale.IsChecked = TgBtMale.Content.ToString() == gender;
            TgBtFemale.IsChecked = TgBtFemale.Content.ToString() == gender;
        }

        /// <summary>
        /// centerList is read through dynamic binding, so a row without that property throws at run
        /// time. Index 1 is chosen only when there are at least two entries. For example, a
        /// one-entry list sets no selection, the chain stops and the register button stays
        /// disabled.
        /// </summary>
        private void CbCenter_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            dynamic selectedItem = CbCenter.SelectedItem;
            if (selectedItem != null)
            {
                CbBranch.ItemsSource = (IEnumerable)selectedItem.centerList;
                CbBranch.DisplayMemberPath = LanguageInterpreter.Get(416);
                if (CbBranch.Items.Count > 1)
                {
                    CbBranch.SelectedIndex = 1;
                }
            }
        }

        /// <summary>
        /// Same pattern one level down: the selected branch supplies jisaList for CbJisa.
        /// </summary>
        private void CbBranch_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            dynamic selectedItem = CbBranch.SelectedItem;
            if (selectedItem != null)
            {
                CbJisa.ItemsSource = (IEnumerable)selectedItem.jisaList;
                CbJisa.DisplayMemberPath = LanguageInterpreter.Get(416);
                if (CbJisa.Items.Count > 1)
                {
                    CbJisa.SelectedIndex = 1;
                }
            }
        }

        /// <summary>
        /// The selected jisa supplies memberList for CbTeam, and choosing index 1 there fires
        /// CbTeam_SelectionChanged.
        /// </summary>
        private void CbJisa_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // 선택된 객체를 가져옴
            dynamic selectedItem = CbJisa.SelectedItem;
            if (selectedItem != null)
            {
                CbTeam.ItemsSource = (IEnumerable)selectedItem.memberList;
                CbTeam.DisplayMemberPath = LanguageInterpreter.Get(416);
                if (CbTeam.Items.Count > 1)
                {
                    CbTeam.SelectedIndex = 1;
                }
            }
        }

        /// <summary>
        /// Any non-null team enables saving, including the entry at index 0. BtManagerReg_Click
        /// rejects a zero co_id separately.
        /// </summary>
        private void CbTeam_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // 선택된 객체를 가져옴
            dynamic selectedItem = CbTeam.SelectedItem;
            if (selectedItem != null)
            {
                BtManagerReg.IsEnabled = true;
            }
            else
            {
                BtManagerReg.IsEnabled = false;
            }
        }

        /// <summary>
        /// The checks run in order, and the first failure shows its message and returns without
        /// saving.
        /// </summary>
        private void BtManagerReg_Click(object sender, RoutedEventArgs e)
        {
            dynamic selectedItem = CbTeam.SelectedItem;
            if (selectedItem == null)
            {
                new ShowInfoDialog(this, LanguageInterpreter.Get(106), LanguageInterpreter.Get(1893), LanguageInterpreter.Get(63), cancel_display:false, return_url:"M404").Show();
                return;
            }

            // co_id is the chosen team's id and becomes the request's co_id. A value of 0 is
            // treated as no team.
            int co_id = (int)selectedItem.co_id;
            if (co_id == 0)
            {
                new ShowInfoDialog(this, LanguageInterpreter.Get(106), LanguageInterpreter.Get(1893), LanguageInterpreter.Get(63), cancel_display:false, return_url:"M404").Show();
                return;
            }

            // The name must contain something besides the string from key 1226.
            if (string.IsNullOrEmpty(this.TbName.CText) ||
                string.IsNullOrEmpty(this.TbName.CText.Replace(LanguageInterpreter.Get(1226), "")))
            {
                new ShowInfoDialog(this, LanguageInterpreter.Get(106), LanguageInterpreter.Get(1894), LanguageInterpreter.Get(63), cancel_display:false, return_url:"M404").Show();
                return;
            }

            // After the strings from keys 1223 and 1226 are removed, exactly 11 characters must
            // remain. For example, 13 characters containing two single-character occurrences of
            // those strings leave 11 and pass.
            if (string.IsNullOrEmpty(this.TbPhone.CText) ||
                this.TbPhone.CText.Replace(LanguageInterpreter.Get(1223), "").Replace(LanguageInterpreter.Get(1226), "").Length != 11)
            {
                new ShowInfoDialog(this, LanguageInterpreter.Get(106), LanguageInterpreter.Get(1895), LanguageInterpreter.Get(63), cancel_display:false, return_url:"M404").Show();
                return;
            }

            // The same stripping is applied here, but exactly 8 characters must remain.
            if (string.IsNullOrEmpty(this.TbJumin.CText) ||
                this.TbJumin.CText.Replace(LanguageInterpreter.Get(1223), "").Replace(LanguageInterpreter.Get(1226), "").Length != 8)
            {
                new ShowInfoDialog(this, LanguageInterpreter.Get(106), LanguageInterpreter.Get(1896), LanguageInterpreter.Get(63), cancel_display:false, return_url:"M404").Show();
                return;
            }

            // The address checks test only for null or empty text, not for whitespace.
            if (string.IsNullOrEmpty(this.TbAddress.CText))
            {
                new ShowInfoDialog(this, LanguageInterpreter.Get(106), LanguageInterpreter.Get(1897), LanguageInterpreter.Get(63), cancel_display:false, return_url:"M404").Show();
                return;
            }

            if (string.IsNullOrEmpty(this.TbAddressDetail.CText))
            {
                new ShowInfoDialog(this, LanguageInterpreter.Get(106), LanguageInterpreter.Get(1898), LanguageInterpreter.Get(63), cancel_display:false, return_url:"M404").Show();
                return;
            }

            // The stored strings are stripped the same way as in the checks above. The gender is
            // the female caption whenever the male toggle is not checked. A null TbOtherLicense
            // becomes an empty string.
            ManagerData request = new ManagerData()
            {
                co_id = co_id,
                manager_id = this._managerId,
                state = CbStatus.SelectedIndex,
                name = this.TbName.CText.Replace(LanguageInterpreter.Get(1226), ""),
                tel = this.TbPhone.CText.Replace(LanguageInterpreter.Get(1223), "").Replace(LanguageInterpreter.Get(1226), ""),
                jumin_no = this.TbJumin.CText.Replace(LanguageInterpreter.Get(1223), "").Replace(LanguageInterpreter.Get(1226), ""),
                address = this.TbAddress.CText.Trim(),
                address_detail = this.TbAddressDetail.CText.Trim(),
                gender = TgBtMale.IsChecked == true ? (string)TgBtMale.Content : (string)TgBtFemale.Content,
                license_self = CkBoxCertificationSelf.IsChecked == true,
                license_nurse = CkBoxCertificationNurse.IsChecked == true,
                license_nurse_assistant = CkBoxCertificationNurseAssistant.IsChecked == true,
                license_social_worker = CkBoxCertificationSocialWorker.IsChecked == true,
                license_care_worker = CkBoxCertificationCareWorker.IsChecked == true,
                license_other = this.TbOtherLicense.CText == null ? "" : this.TbOtherLicense.CText.Trim(),
                introduce = this.TbIntroduce.Text.Trim(),
                insurance_type = CbInsuranceType.SelectedIndex,
                insurance_number = this.TbInsuranceNumber.CText.Replace(LanguageInterpreter.Get(1226), "").Replace(LanguageInterpreter.Get(1223), ""),
                insurance_start = this.TbInsuranceStart.Text.Trim(),
                insurance_end = this.TbInsuranceEnd.Text.Trim(),
                withdrawal_account_bank = CbBankName.SelectedIndex == 0 ? "" : this.CbBankName.Text.Trim(),
                withdrawal_account_no = this.TbBankNumber.CText.Replace(LanguageInterpreter.Get(1226), "").Replace(LanguageInterpreter.Get(1223), ""),
                withdrawal_account_name = this.TbBankDepositorName.CText.Replace(LanguageInterpreter.Get(1226), "").Trim(),
            };

            // On success, the confirmation dialog closes this window with true only if it returns
            // true. On failure, the window stays open for correction.
            SqlResult result = MainWindow.dbManager.Manager.ManagerRegister(request);
            if (result.result)
                new ShowInfoDialog(this, LanguageInterpreter.Get(106), LanguageInterpreter.Get(1899),LanguageInterpreter.Get(63), cancel_display:false, return_url:"M404")
                {
                    ResultCallback = dialogResult =>
                    {
                        if (dialogResult == true)
                            OnResult(true);
                    }
                }.Show();
            else
            {
                // The server message is used when present. Otherwise the generic text from key
                // 1900 is shown.
                string msg = string.IsNullOrEmpty(result.msg) ? LanguageInterpreter.Get(1900) : result.msg;
                new ShowInfoDialog(this, LanguageInterpreter.Get(106), msg, LanguageInterpreter.Get(63), cancel_display:false, return_url:"M404").Show();
            }

        }

        /// <summary>
        /// Asks for confirmation first, since cancel is shown. On true it issues an account for
        /// _managerId and shows whatever message comes back, whether the call succeeded or failed.
        /// </summary>
        private void BtVirtualAccountCreate_OnClick(object sender, RoutedEventArgs e)
        {
            new ShowInfoDialog(this, LanguageInterpreter.Get(106), LanguageInterpreter.Get(1901), LanguageInterpreter.Get(63), cancel_display:true, return_url:"M404")
            {
                ResultCallback = result =>
                {
                    if (result == true)
                    {
                        SqlResult sqlResult = MainWindow.dbManager.Manager.VirtualAccountIssuance(_managerId);
                        new ShowInfoDialog(this, LanguageInterpreter.Get(106), sqlResult.msg, LanguageInterpreter.Get(63), cancel_display:false, return_url:"M404").Show();
                    }
                }
            }.Show();
        }

        /// <summary>
        /// DatePicker 값이 바꼈을 때 발생
        /// </summary>
        private void DpInsurance_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sending picker is matched by Name. Clearing a picker sets its text box to null
            // through the null-conditional ToString.
            if (sender is DatePicker datePicker)
            {
                if (datePicker.Name == DpInsuranceStart.Name)
                {
                    this.TbInsuranceStart.Text = datePicker.SelectedDate?.ToString("yyyy-MM-dd");
                }
                else if (datePicker.Name == DpInsuranceEnd.Name)
                {
                    this.TbInsuranceEnd.Text = datePicker.SelectedDate?.ToString("yyyy-MM-dd");
                }
            }
        }
        
        /// <summary>
        /// TextBox에서 포커스를 잃을 때 발생
        /// </summary>
        private void DateTextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus and pressing Enter both funnel into ProcessDateTextBox.
            ProcessDateTextBox(sender);
        }
        
        private void DateTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ProcessDateTextBox(sender);
            }
        }
        
        /// <summary>
        /// TextBox 데이터 입력 처리
        /// </summary>
        private void ProcessDateTextBox(object sender)
        {
            // Blank input returns early, so an emptied date field is left empty and no warning
            // appears.
            var textBox = sender as TextBox;
            var inputText = textBox?.Text.Trim();

            if (string.IsNullOrEmpty(inputText))
                return;
            
            // Two-digit years are read by the invariant calendar, so "240305" matches yyMMdd and
            // becomes 2024-03-05. Single-digit months and days are accepted only with dashes or
            // slashes, so "2024.3.5" is rejected.
            string[] dateFormats = 
            {
                "yyyyMMdd", 
                "yyyy-MM-dd", 
                "yyyy/MM/dd",
                "yyyy.MM.dd",
                "yyMMdd",
                "yy-MM-dd",
                "yy/MM/dd",
                "yy.MM.dd",
                "yyyy-M-d", 
                "yyyy/M/d",
            };

            // Only the insurance start and end boxes are rewritten. Any other TextBox routed here
            // is parsed but left unchanged.
            if (DateTime.TryParseExact(inputText, dateFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
            {
                if (TbInsuranceStart?.Name == textBox.Name)
                {
                    TbInsuranceStart.Text = parsedDate.ToString("yyyy-MM-dd");
                }
                else if (TbInsuranceEnd?.Name == textBox.Name)
                {
                    TbInsuranceEnd.Text = parsedDate.ToString("yyyy-MM-dd");
                }
            }
            else
            {
                // On a failed parse the typed text is kept as it is, and focus returns to the same
                // field after the warning is dismissed.
                var result = MessageBox.Show(LanguageInterpreter.Get(1902), LanguageInterpreter.Get(1903), MessageBoxButton.OK, MessageBoxImage.Warning);
                
                if (TbInsuranceStart?.Name == textBox.Name)
                {
                    TbInsuranceStart?.Focus(); // 날짜 입력 필드에 포커스 유지
                }
                else if (TbInsuranceEnd?.Name == textBox.Name)
                {
                    TbInsuranceEnd?.Focus(); // 날짜 입력 필드에 포커스 유지
                }
            }
        }
    }
}
