/*
 * A WPF window for registering a new guest or editing an existing one. The first constructor
 * starts in new-guest mode with a placeholder ID and an optional locked phone number. The second
 * fills every control from an existing ACCoGuest. Both load the center list into the combo box.
 * Registration_OnClick checks the name and turns the ID text into a guest ID (0 for new). It then
 * calls registGuest, which builds the record, saves it through the database manager and shows a
 * result dialog. Confirming that dialog runs ResultAction(true), which re-enables the owner,
 * invokes ResultCallback and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using AccompanyPC.Models;
using System.Drawing.Imaging;

namespace AccompanyPC.Dialog
{
    /// <summary>
    /// NewGuestDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NewGuestDialog : Window
    {
        /// <summary>
        /// Set by the first constructor, then overwritten in registGuest with the id of the
        /// selected center.
        /// </summary>
        public int co_id;
        /// <summary>
        /// Holds the centers in the same order as the combo items, so a combo index can be used
        /// directly as a list index.
        /// </summary>
        List<object> centerList;

        /// <summary>
        /// Receives false from the close button, or true once a save has been confirmed.
        /// </summary>
        public Action<bool?> ResultCallback { get; set; }

        public NewGuestDialog(Window owner, int co_id, string centerName, string phoneNumber, bool isParentEnabled = true)
        {
            this.co_id = co_id;

            InitializeComponent();

            if (owner != null)
            {
                Owner = owner;
                // With isParentEnabled false, the owner stays disabled until ResultAction
                // re-enables it.
                Owner.IsEnabled = isParentEnabled;
            }

            Topmost = true;

            tbtMale.IsChecked = true;
            tbDeGuest_Phone.CText = phoneNumber;

            if (string.IsNullOrEmpty(phoneNumber) == false)
            {
                // A supplied phone number is locked; an empty one leaves the field editable.
                tbDeGuest_Phone.CIsReadOnly = true;
            }

            cbCenter(co_id);
            // Registration_OnClick compares against this exact placeholder text to pick guestId 0,
            // so the two strings must stay identical.
            tbDeGuest_ID.CText = "미등록";
        }

        /// <summary>
        /// Does not set co_id; registGuest takes the center from the combo selection instead.
        /// </summary>
        public NewGuestDialog(Window owner, ACCoGuest aCCoGuest, bool isParentEnabled = true)
        {
            InitializeComponent();

            if (owner != null)
            {
                Owner = owner;
                Owner.IsEnabled = isParentEnabled;
            }

            Topmost = true;

            SetValuesToControls(aCCoGuest);
        }

        /// <summary>
        /// 센터정보를 콤보박스에 채워넣는 함수임
        /// </summary>
        private void cbCenter(int coId)
        {
            centerList = MainWindow.dbManager.SQL.selectCenterList();

            // Stays -1 unless some center id equals coId.
            int selectedIndex = -1;
            int idx = 0;

            cbDeGuest_Center.IsEnabled = true;
            foreach (var value in centerList)
            {
                // Each center entry is read by reflection, so every object in the list must expose
                // name and id properties (as SQLRepo.selectCenterList gives them).
                cbDeGuest_Center.Items.Add(value.GetType().GetProperty("name").GetValue(value).ToString());
                // Only a positive coId can match, and a match locks the combo. If several ids
                // matched, the last one's index would win.
                if (Convert.ToInt32(value.GetType().GetProperty("id").GetValue(value)) == coId && coId > 0)
                {
                    selectedIndex = idx;
                    cbDeGuest_Center.IsEnabled = false;
                }
                idx += 1;
            }
            // The computed index is applied only when there are two or more centers; otherwise the
            // combo keeps its current selection.
            if (centerList.Count > 1)
                cbDeGuest_Center.SelectedIndex = selectedIndex;
        }

        private void ResultAction(bool? value)
        {
            if (Owner != null)
            {
                // Undoes the disabling the constructor may have applied to the owner.
                Owner.IsEnabled = true;
            }

            ResultCallback?.Invoke(value);

            Close();
        }

        private void SetValuesToControls(ACCoGuest aCCoGuest)
        {
            // 창 이름 변경
            tbWindowTitle.Text = "수혜자 정보 수정";

            cbCenter(aCCoGuest.CoId);
            // Edit mode always locks the center, even when no center matched.
            cbDeGuest_Center.IsEnabled = false;

            tbDeGuest_ID.CText = aCCoGuest.GuestId.ToString();
            tbDeGuest_Phone.CText = aCCoGuest.Tel;
            tbDeGuest_Name.CText = aCCoGuest.Name;
            // If Gender is neither value, both buttons end up unchecked, and registGuest would
            // then save "여" because male is not checked.
            tbtMale.IsChecked = (aCCoGuest.Gender == "남" ? true : false);
            tbtFemale.IsChecked = (aCCoGuest.Gender == "여" ? true : false);
            tbDeGuest_Birth.CText = aCCoGuest.Birth;
            tbDeGuest_Email.CText = aCCoGuest.Email;
            tbDeGuest_Address.CText = aCCoGuest.Address;
            tbDeGuest_AddressDetail.CText = aCCoGuest.AddressDetail;
            Registration.Content = "수혜자 정보 수정";
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                try
                {
                    // DragMove throws when the left button is no longer pressed, so the exception
                    // is swallowed here.
                    DragMove();
                }
                catch (Exception)
                {

                }
        }

        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            ResultAction(false);
        }

        private void TbtMale_OnClick(object sender, RoutedEventArgs e)
        {
            // The two toggle buttons are kept mutually exclusive by hand.
            tbtMale.IsChecked = true;
            tbtFemale.IsChecked = false;
        }

        private void TbtFemale_OnClick(object sender, RoutedEventArgs e)
        {
            tbtFemale.IsChecked = true;
            tbtMale.IsChecked = false;
        }

        private void TbAddress_OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            AddressSearch addressSearch = new AddressSearch(this);
            addressSearch.ResultCallback = (result) =>
            {
                if (result == true)
                {
                    // Uses the road address unless it is exactly an empty string, then falls back
                    // to address_name.
                    string addr = addressSearch.SelectedAddress.road_address_name != "" ?
                        addressSearch.SelectedAddress.road_address_name :
                        addressSearch.SelectedAddress.address_name;
                    tbDeGuest_Address.CText = addr;
                }
            };
            addressSearch.Show();
        }

        private void Registration_OnClick(object sender, RoutedEventArgs e)
        {
            // Trimming means a whitespace-only name is rejected; confirming the notice moves focus
            // back to the name field.
            if (tbDeGuest_Name.CText.Trim().Length == 0)
            {
                ShowInfoDialog showInfoDialog = new ShowInfoDialog(this, "알림", "수혜자의\n이름을 입력해 주세요.", "확인", true, "error");
                showInfoDialog.ResultCallback = (result) =>
                {
                    if (result == true)
                    {
                        tbDeGuest_Name.Focus();
                    }
                };
                showInfoDialog.Show();
                return;
            }

            if (tbDeGuest_ID.CText == "미등록")
            {
                registGuest(0);
                return;
            }

            try
            {
                // An existing guest's ID text must parse as an integer; otherwise an error dialog
                // is shown and nothing is saved.
                registGuest(int.Parse(tbDeGuest_ID.CText));
            }
            catch (FormatException)
            {
                new ShowInfoDialog(this, "알림", "수혜자의 ID가 잘못 되었습니다.\n오류코드 : Error 03", "확인", true, "error").Show();
            }
        }

        private void registGuest(int guestId)
        {
            // Reads the center from the current combo selection, overwriting any co_id given to
            // the constructor; with no center selected nothing is saved.
            if (cbDeGuest_Center.SelectedIndex < 0)
            {
                new ShowInfoDialog(this, "알림", "센터를 선택해 주세요.", "확인", true, "error").Show();
                return;
            }
            // Reads the id property by reflection from the list entry at the selected index.
            co_id = Convert.ToInt32(centerList[cbDeGuest_Center.SelectedIndex].GetType().GetProperty("id").GetValue(centerList[cbDeGuest_Center.SelectedIndex]));
            // Every text field is trimmed before saving.
            ACCoGuest aCCoGuest = new ACCoGuest
            {
                CoId = co_id,
                GuestId = guestId,
                Name = tbDeGuest_Name.CText.Trim(),
                tel = tbDeGuest_Phone.CText.Trim(),
                Gender = tbtMale.IsChecked == true ? "남" : "여",
                Birth = tbDeGuest_Birth.CText.Trim(),
                Email = tbDeGuest_Email.CText.Trim(),
                Address = tbDeGuest_Address.CText.Trim(),
                AddressDetail = tbDeGuest_AddressDetail.CText.Trim()
            };

            // A negative GuestId in the returned record is treated as a failed save.
            if (MainWindow.dbManager.Guest.RegisterGuest(aCCoGuest).GuestId < 0)
            {
                new ShowInfoDialog(this, "알림", "이미 등록된 센터의 수혜자\n데이터베이스와 연결에\n실패하였습니다.", "확인", true, "error").Show();
                return;
            }

            // guestId 0 selects the new-registration wording and any other value selects the edit
            // wording.
            string regModeStr = (guestId == 0 ? "신규 등록" : "수정");
            ShowInfoDialog resultDialog = new ShowInfoDialog(this, "알림", "수혜자 정보가 " + regModeStr + "\n확인해 주세요.", "확인", true, "error");
            // Only the confirming button closes this window with true; other results leave it
            // open.
            resultDialog.ResultCallback = (result) =>
            {
                if (result == true)
                {
                    ResultAction(true);
                }
            };
            resultDialog.Show();
        }
    }
}
