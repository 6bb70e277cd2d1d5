using System;
using System.Windows;
using System.Windows.Input;
using AccompanyPC.Class;
using AccompanyPC.Common;
using AccompanyPC.Models;
using Newtonsoft.Json.Linq;

namespace AccompanyPC.Dialog
{
    /// <summary>
    /// 보호자의 결제카드(빌키) 목록, 등록, 삭제. 결제 금액을 받은 경우에는 선택한 카드로 결제한다.
    /// </summary>
    public partial class BillKeyManager : Window
    {
        public Action<bool?> ResultCallback { get; set; }

        private ACCoGuest _guestInfo;
        private ACCoOrder _order;
        /// <summary>
        /// Stays 0 unless the paying constructor is used; only that constructor shows the pay
        /// button.
        /// </summary>
        private int _amount;

        public BillKeyManager(Window owner, ACCoGuest guestInfo)
        {
            InitializeComponent();
            Owner = owner;
            _guestInfo = guestInfo;

            // 카드 등록에 쓰는 센터의 가맹점 정보(CommonValues.CBillInfo)를 읽는다.
            MainWindow.dbManager.Guest.selectGuest(guestInfo.CoId, guestInfo.Tel);
            tbTitle.Text = $"결제카드 관리 - {guestInfo.Name}";
            LoadBillKey();
        }

        /// <summary>
        /// The base constructor runs first, so the card list is loaded before the pay controls
        /// appear.
        /// </summary>
        public BillKeyManager(Window owner, ACCoGuest guestInfo, ACCoOrder order, int amount) : this(owner, guestInfo)
        {
            _order = order;
            _amount = amount;
            tbAmount.Text = $"결제금액 : {amount:#,0}원";
            tbAmount.Visibility = Visibility.Visible;
            btPay.Visibility = Visibility.Visible;
        }

        private void LoadBillKey()
        {
            // Reloads from the database and replaces the guest's list, so cards just registered or
            // deleted show up.
            _guestInfo.BillKey = MainWindow.dbManager.SQL.BillKeyList(_guestInfo.CoId, _guestInfo.GuestId);
            dgBillKey.ItemsSource = _guestInfo.BillKey;
            // The first card is preselected, so paying works without clicking a row.
            if (_guestInfo.BillKey.Count > 0) dgBillKey.SelectedIndex = 0;
        }

        private void CloseDialog(bool? result)
        {
            ResultCallback?.Invoke(result);
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove throws when the left button is no longer pressed; that exception is
                // ignored.
                try { DragMove(); } catch (Exception) { }
            }
        }

        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            CloseDialog(false);
        }

        private void BtRegister_OnClick(object sender, RoutedEventArgs e)
        {
            BillKeyRegister billKeyRegister = new BillKeyRegister(this, _guestInfo);
            billKeyRegister.ResultCallback = result =>
            {
                // The list reloads only after a successful registration.
                if (result == true) LoadBillKey();
            };
            billKeyRegister.Show();
        }

        private void BtDelete_OnClick(object sender, RoutedEventArgs e)
        {
            BillKey key = dgBillKey.SelectedItem as BillKey;
            if (key == null) return;

            ShowInfoDialog dlg = new ShowInfoDialog(this, "결제카드", key.CardNo + "\n결제카드를 삭제 하시겠습니까?", "예", true);
            dlg.ResultCallback = yesno =>
            {
                if (yesno != true) return;
                // A non-zero result means the card was not deleted. The list is reloaded in either
                // case.
                if (MainWindow.dbManager.SQL.BillKeyDelete(_guestInfo.CoId, _guestInfo.GuestId, key.NID.ToString()) != 0)
                {
                    new ShowInfoDialog(this, "결제카드", "결제카드를 삭제하지 못했습니다.", "확인", false).Show();
                }
                LoadBillKey();
            };
            dlg.Show();
        }

        private void BtPay_OnClick(object sender, RoutedEventArgs e)
        {
            BillKey key = dgBillKey.SelectedItem as BillKey;
            if (key == null)
            {
                new ShowInfoDialog(this, "결제", "결제카드를 선택하세요", "확인", false).Show();
                return;
            }

            ShowInfoDialog dlg = new ShowInfoDialog(this, "결제", $"{key.CardNo}\n{_amount:#,0}원을 결제 하시겠습니까?", "예", true);
            dlg.ResultCallback = async yesno =>
            {
                if (yesno != true) return;

                // AmtType comes from the order's pay_card_type, which also decides below which
                // result fields are written.
                BillKeyRequest param = new BillKeyRequest()
                {
                    CoID = _guestInfo.CoId,
                    GuestID = _guestInfo.GuestId,
                    UserID = SessionManager.GetSession("userSession").login_id,
                    MID = key.MID,
                    EncodeKey = key.EncodeKey,
                    BID = key.BID,
                    Moid = _order.order_id,
                    GoodsName = _order.order_type_name,
                    AmtType = _order.pay_card_type.ToString(),
                    Amt = _amount,
                    CardQuota = "00",
                    CancelPwd = key.CancelPwd,
                    CardNo = key.CardNo,
                    BuyerName = key.BuyerName,
                    BuyerTel = key.BuyerTel,
                    BuyerEmail = key.BuyerEmail,
                    Dev = false
                };

                var apiResponse = await new RestAPI().PostAsync<JObject>(ApiType.BillPay, param);
                // A failed request leaves the order untouched and keeps the dialog open.
                if (!apiResponse.IsSuccess)
                {
                    new ShowInfoDialog(this, "결제", apiResponse.Message, "확인", false).Show();
                    return;
                }

                // "0000" 이 승인. 결과는 기본요금/추가요금에 따라 주문의 해당 결제 칸에 남긴다.
                string code = apiResponse.Data["ResultCode"]?.ToString();
                string msg = apiResponse.Data["ResultMsg"]?.ToString();
                string tid = apiResponse.Data["TID"]?.ToString();
                if (_order.pay_card_type == PayCardType.추가요금)
                {
                    _order.add_pay_card_result = code;
                    _order.add_pay_card_result_msg = msg;
                    _order.add_pay_card_tid = tid;
                }
                else
                {
                    _order.pay_card_result = code;
                    _order.pay_card_result_msg = msg;
                    _order.pay_card_tid = tid;
                }

                // The order fields above change only in memory; this dialog writes nothing to the
                // database for them. On approval the message is shown on Owner, because this
                // window closes. On refusal the dialog stays open, so another card can be chosen.
                if (code == "0000")
                {
                    new ShowInfoDialog(Owner, "결제", msg, "확인", false).Show();
                    CloseDialog(true);
                }
                else
                {
                    new ShowInfoDialog(this, "결제", msg, "확인", false).Show();
                }
            };
            dlg.Show();
        }
    }
}
