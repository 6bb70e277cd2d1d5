/*
 * Registers a billing card for a guest by collecting the card number, expiry and buyer contact,
 * then posting them to a REST endpoint. The constructor disables the owner window and fills the
 * expiry-year list, and the Loaded handler prefills the buyer fields from the guest. Preview and
 * paste handlers keep the four card boxes to digits and move focus forward as each box fills. The
 * register click validates the input and asks for confirmation. Only a "yes" answer sends the
 * request. On success the guest's BillKey is reloaded before the dialog closes through
 * Close_Dialog, which re-enables the owner and reports the result.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using AccompanyPC.Models;
using AccompanyPC.Class;
using Newtonsoft.Json.Linq;

namespace AccompanyPC.Dialog
{
    /// <summary>
    /// BillKeyRegister.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class BillKeyRegister : Window
    {
        /// <summary>
        /// Guest whose CoId and GuestId go into the request and whose BillKey is replaced after a
        /// successful registration.
        /// </summary>
        private ACCoGuest _guestInfo;

        /// <summary>
        /// Called from Close_Dialog with true after a successful registration and false when a
        /// close control is used; it may be left null.
        /// </summary>
        public Action<bool?> ResultCallback { get; set; }


        //생성자 - 매개변수:부모창
        public BillKeyRegister(Window owner, ACCoGuest guestInfo)
        {
            InitializeComponent();
            this.Owner = owner;
            // Only Close_Dialog turns the owner back on, so every exit from this dialog needs to
            // pass through it.
            this.Owner.IsEnabled = false;

            _guestInfo = guestInfo;


            this.Topmost = false;

            // Selects the first month entry so the month box starts with a value.
            cbEXPMonth.SelectedIndex=0;

            // Two-digit years from now on: in 2025, nYear is 25 and the loop adds "25" through
            // "35", eleven entries, with index 0 being the current year.
            int nYear = DateTime.Now.Year % 100;
            for (int i = nYear; i <= nYear + 10; i = i + 1)
            {
                cbEXPYear.Items.Add(i.ToString("00"));
            }
            cbEXPYear.SelectedIndex = 0;
        }

        private void BillKeyRegister_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after construction, so these are starting values the user may still edit before
            // registering.
            tbxCoName.Text = _guestInfo.Name;
            tbxCoTel.Text = _guestInfo.Tel;
            tbxCoEmail.Text = _guestInfo.Email;

            tbxCardNum1.Focus();
        }
        private void Close_Dialog(bool? yesno)
        {
            // The owner is re-enabled before the callback runs, so the callback can use it.
            if (this.Owner != null) { this.Owner.IsEnabled = true; }
            ResultCallback?.Invoke(yesno);
            this.Close();
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled keeps it from bubbling to parent elements.
            e.Handled = true;
        }

        private void Close_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Close_Dialog(false);
            e.Handled = true;
        }
        private async void BtBillKeyRegister_OnClick(object sender, RoutedEventArgs e)
        {
            // Each card box must hold exactly four characters; the first failing box takes focus,
            // an info dialog is shown without blocking, and the method stops.
            if (tbxCardNum1.Text.Length != 4)
            {
                tbxCardNum1.Focus();
                ShowInfoDialog errorWnd = new ShowInfoDialog(this, "결제카드", "카드번호를 확인하세요", "확인", false);
                errorWnd.Show();
                return;
            }
            if (tbxCardNum2.Text.Length != 4)
            {
                tbxCardNum2.Focus();
                ShowInfoDialog errorWnd = new ShowInfoDialog(this, "결제카드", "카드번호를 확인하세요", "확인", false);
                errorWnd.Show();
                return;
            }
            if (tbxCardNum3.Text.Length != 4)
            {
                tbxCardNum3.Focus();
                ShowInfoDialog errorWnd = new ShowInfoDialog(this, "결제카드", "카드번호를 확인하세요", "확인", false);
                errorWnd.Show();
                return;
            }
            if (tbxCardNum4.Text.Length != 4)
            {
                tbxCardNum4.Focus();
                ShowInfoDialog errorWnd = new ShowInfoDialog(this, "결제카드", "카드번호를 확인하세요", "확인", false);
                errorWnd.Show();
                return;
            }
            // Buyer name and phone must be non-empty, but email is not checked.
            if (tbxCoName.Text.Length == 0)
            {
                ShowInfoDialog errorWnd = new ShowInfoDialog(this, "결제카드", "구매자 이름을 입력하세요", "확인", false);
                errorWnd.Show();
                tbxCoName.Focus();
                return;
            }
            if (tbxCoTel.Text.Length == 0)
            {
                ShowInfoDialog errorWnd = new ShowInfoDialog(this, "결제카드", "구매자 연락처를 입력하세요", "확인", false);
                errorWnd.Show();
                tbxCoTel.Focus();
                return;
            }

            // Each expiry part stays an empty string when nothing is selected; otherwise the combo
            // box's displayed Text is used.
            string strEXPMonth = "";
            if (cbEXPMonth.SelectedItem != null)
            {
                strEXPMonth = cbEXPMonth.Text;
            }
            string strEXPYear = "";
            if (cbEXPYear.SelectedItem != null)
            {
                strEXPYear = cbEXPYear.Text;
            }

            // The method returns right after Show; the registration itself runs later in this
            // callback, and only when the answer is true.
            ShowInfoDialog errWndBillKeyRegi = new ShowInfoDialog(this, "결제카드", "결제카드를 등록 하시겠습니까?", "예", true);
            errWndBillKeyRegi.ResultCallback = async (yesno) =>
            {
                if (yesno == true)
                {
                    RestAPI restApi = new RestAPI();


                    // CardNo joins the four boxes in order, so "1234", "5678", "9012" and "3456"
                    // become the 16-character "1234567890123456". UserID comes from the
                    // "userSession" session, and MID and EncodeKey come from
                    // CommonValues.CBillInfo.
                    BillKeyRegisterRequest param = new BillKeyRegisterRequest()
                    {
                        CoID = _guestInfo.CoId,
                        GuestID = _guestInfo.GuestId,

                        UserID = SessionManager.GetSession("userSession").login_id,

                        MID = CommonValues.CBillInfo.MID,
                        EncodeKey = CommonValues.CBillInfo.EncodeKey,
                        CardNo = tbxCardNum1.Text + tbxCardNum2.Text + tbxCardNum3.Text + tbxCardNum4.Text,
                        ExpMonth = strEXPMonth,
                        ExpYear = strEXPYear,
                        BuyerName = tbxCoName.Text,
                        BuyerTel = tbxCoTel.Text,
                        BuyerEmail = tbxCoEmail.Text,
                        Dev = false

                    };

                    var apiResponse = await restApi.PostAsync<JObject>(ApiType.BillkeyRegister, param);

                    // IsSuccess covers the call itself. The business result is the JSON "success"
                    // field, where only "Y" counts as registered, and the server's "message" is
                    // shown either way.
                    if (apiResponse.IsSuccess)
                    {
                        string strSuccess = apiResponse.Data.GetValue("success").ToString();
                        string strMessage = apiResponse.Data.GetValue("message").ToString();

                        if (strSuccess.Equals("Y"))
                        {
                            // Owned by this dialog's owner, so the message outlives Close_Dialog below.
                            ShowInfoDialog resultinfoWnd = new ShowInfoDialog(Owner, "결제카드", strMessage, "확인", false);
                            resultinfoWnd.Show();

                            // Reloads the guest's bill keys from the database before Close_Dialog
                            // fires the callback with true, so the caller sees the new key.
                            _guestInfo.BillKey = MainWindow.dbManager.SQL.BillKeyList(_guestInfo.CoId, _guestInfo.GuestId);
                            Close_Dialog(true);
                        }
                        else
                        {
                            ShowInfoDialog errorWnd = new ShowInfoDialog(this, "결제카드", strMessage, "확인", false);
                            errorWnd.Show();
                        }
                    }
                    else
                    {
                        // On a failed call the dialog stays open with apiResponse.Message shown,
                        // so the user can try again.
                        ShowInfoDialog errorWnd = new ShowInfoDialog(this, "결제카드", apiResponse.Message, "확인", false);
                        errorWnd.Show();
                    }
                }
            };

            errWndBillKeyRegi.Show();

        }


        private void BtBillKeyClose_Click(object sender, RoutedEventArgs e)
        {
            Close_Dialog(false);
        }

        private void TbxCardNum_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Cancels typed input whenever the composed text has any non-digit.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void TbxCardNum_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Once a box holds four characters, every key except Back and Delete is swallowed.
            if (((TextBox)sender).Text.Length >= 4)
            {
                if ((e.Key != Key.Back) && (e.Key != Key.Delete))
                {
                    e.Handled = true;
                }
            }
        }

        private void TbxCardNum_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste goes through only when it carries string data made of digits alone; any
            // other data format is cancelled.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsTextAllowed(text))
                    e.CancelCommand();
            }
            else
            {
                e.CancelCommand();
            }
        }
        private static bool IsTextAllowed(String text)
        {
            // Looks for any character outside 0–9; finding none means all digits, so an empty
            // string also passes.
            return !Regex.IsMatch(text, "[^0-9]");
        }

        private void TbxCardNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                // Reaching exactly four characters moves focus along boxes 1 → 2 → 3 → 4; box 4
                // has no next box, so focus stays there.
                if (tb.Text.Length == 4)
                {
                    SetFocusToNextTextBoxCtrl(tb);
                }
            }
        }

        private void SetFocusToNextTextBoxCtrl(TextBox textBox)
        {
            if (textBox == tbxCardNum1)
            {
                tbxCardNum2.Focus();
            }
            else if (textBox == tbxCardNum2)
            {
                tbxCardNum3.Focus();
            }
            else if (textBox == tbxCardNum3)
            {
                tbxCardNum4.Focus();
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void BtBuyerClear_OnClick(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;

            // The button's Tag string picks which buyer field to clear and focus; a tag other than
            // "Name", "Phone" or "Email" does nothing.
            if (button.Tag.Equals("Name"))
            {
                tbxCoName.Text = "";
                tbxCoName.Focus();
            }
            else if (button.Tag.Equals("Phone"))
            {
                tbxCoTel.Text = "";
                tbxCoTel.Focus();
            }
            else if (button.Tag.Equals("Email"))
            {
                tbxCoEmail.Text = "";
                tbxCoEmail.Focus();
            }
        }

    }
}
