/*
 * Lets the user edit the charge and payment split of the order held by an OrderInputDialog, in a
 * base section and an added-charge section, and runs card approval, card cancellation and order
 * completion for it. The constructor fills the boxes through SetPayInfo, and mIsEnableSave keeps
 * the toggle handlers from redistributing amounts while that runs. Leaving or pressing Enter in a
 * box goes through Tbx_OnLostFocus. That step recomputes commission, withholding and final deposit
 * with ChargeData.Calc and splits the charge over the checked payment means with
 * ChargeData.SplitPay. SetChargeCalc and SetAddChargeCalc fetch rates for the branch and overwrite
 * the shared MainWindow.settingValue that Calc reads. Completion needs SetAddChargeCalc to have
 * succeeded first, the order in 정산 state and any added card amount approved.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using AccompanyPC.Class;
using AccompanyPC.Common;
using AccompanyPC.Models;
using AccompanyPC.Sql;
using Newtonsoft.Json;

namespace AccompanyPC.Dialog;

public partial class ChargeDialog
{
    /// <summary>
    /// Invoked by OnCloseEvent with its isSave argument, after the owner is re-enabled and before
    /// this window closes.
    /// </summary>
    public Action<bool?> ResultCallback { get; set; }

    /// <summary>
    /// Set once in the constructor. Order, the planned start and end times, the scale and the snap
    /// setting are all reached through this owner.
    /// </summary>
    private OrderInputDialog mOrderInputDialog = null;
    /// <summary>
    /// Mirrors the pin toggle. A left-button drag clears it without saving the setting, while
    /// TgBtSnap_OnClick also persists it.
    /// </summary>
    private bool mIsSnap = false;
    /// <summary>
    /// Stays null until SetGuestInfo is called. Both card handlers refuse to run while it is null.
    /// </summary>
    private ACCoGuest mGuest = null;

    /// <summary>
    /// False while SetPayInfo writes boxes and toggles, so EnsureAtLeastOneToggleActive ignores the
    /// Checked/Unchecked events those writes raise and the stored amounts are not redistributed.
    /// </summary>
    private bool mIsEnableSave = false;
    /// <summary>
    /// Not cached. Each access reads the owner's current Order, so assignments such as
    /// Order.pay_cash = ... change the object the owner holds.
    /// </summary>
    private ACCoOrder Order => mOrderInputDialog.Order;

    public ChargeDialog(OrderInputDialog _orderInputDialog)
    {
        // The pin setting is read before InitializeComponent. Setting IsChecked below does not
        // raise Click, so the owner is told the stored setting directly.
        mIsSnap = Properties.Settings.Default.ChargeSnap;
        InitializeComponent();
        Owner = _orderInputDialog;
        mGuest = null;
        mOrderInputDialog = _orderInputDialog;
        TgBtSnap.IsChecked = mIsSnap;
        mOrderInputDialog.SetChargeSnap(mIsSnap);

        // With no order the boxes keep their markup defaults, and no payment toggle gets the cash
        // default.
        if (Order != null)
        {
            SetPayInfo(Order);
        }

        // Shown only after Window_Loaded gets through SetAddChargeTime without an exception.
        BtAddChargeCalc.Visibility = Visibility.Hidden;
        this.Loaded += Window_Loaded;
    }

    /// <summary>
    /// First computes the planned duration from the owner's 24-hour start and end times, which also
    /// fills Lb_Time. Then, for a saved order that has actual times date3 and date4, it shows how
    /// they compare. For example, planned times 10:00 and 11:30 give time = 90.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        SetScale();
        if (mOrderInputDialog == null)
            return;

        int time = 0;
        string start = mOrderInputDialog.StartTime24;
        string end = mOrderInputDialog.EndTime24;

        if (!string.IsNullOrEmpty(start) && !string.IsNullOrEmpty(end))
        {
            // TimeCalc calls DateTime.Parse, so a time string it cannot read throws here rather
            // than yielding 0.
            time = TimeCalc(start, end);
        }

        // An order_id of 0 is treated like no order: there are no actual times to compare.
        if (Order == null || Order.order_id == 0)
            return;

        string actualStart = Order.date3;
        string actualEnd = Order.date4;

        // time == 0 covers missing planned times as well as equal start and end, and in both cases
        // the actual-time line stays hidden.
        if (time != 0 && !string.IsNullOrEmpty(actualStart) && !string.IsNullOrEmpty(actualEnd))
        {
            SetAddChargeTime(actualStart, actualEnd, time);
        }
    }

    /// <summary>
    /// Runs only when the owner's scale differs from 1 by more than 0.01. The window size is read
    /// before it is changed, so a 400x300 window at scale 1.25 becomes 500x375 while scaleTransform
    /// enlarges the content by the same factor.
    /// </summary>
    private void SetScale()
    {
        var width = Width;
        var height = Height;

        // 스케일 계산
        if (Math.Abs(mOrderInputDialog.Scale - 1.0) > 0.01)
        {
            // scaleTransform 배율에 따른 처리
            var scale = mOrderInputDialog.Scale;

            scaleTransform.ScaleX = scale;
            scaleTransform.ScaleY = scale;

            // 윈도우 크기 조정
            this.Width = width * scale;
            this.Height = height * scale;

            UseLayoutRounding = true; // 레이아웃 반올림
            SnapsToDevicePixels = true; // 픽셀 스냅
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality); // 고품질 스케일링
        }
    }
    
    /// <summary>
    /// Needed before either card handler can run, since both stop with a message while no guest is
    /// set.
    /// </summary>
    public void SetGuestInfo(ACCoGuest guestInfo)
    {
        mGuest = guestInfo;
    }


    /// <summary>
    /// Window가 닫힐 때 Owner 창 활성화 + callback 실행
    /// </summary>
    private void OnCloseEvent(bool? isSave)
    {
        if (Owner != null)
            Owner.IsEnabled = true;

        ResultCallback?.Invoke(isSave);
        this.Close();
    }

    /// <summary>
    /// 드래그 시 고정 해제 후 창 이동
    /// </summary>
    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            try
            {
                if (mIsSnap)
                {
                    mIsSnap = false;
                    TgBtSnap.IsChecked = mIsSnap;
                    mOrderInputDialog.SetChargeSnap(mIsSnap);
                }

                DragMove();
            }
            catch (Exception)
            {
            }
        }
    }


    /// <summary>
    /// 초기 값 세팅
    /// </summary>
    private void SetPayInfo(ACCoOrder acCoOrder)
    {
        // Cleared first so the toggle changes below do not redistribute amounts. It is set back to
        // true only at the end, so an exception partway through would leave it false.
        mIsEnableSave = false;

        #region << 기본 >>

        // Zero or negative amounts show as empty. The "#" format has no group separator, so 15000
        // shows as 15000.
        Tbx_Charge.Text = acCoOrder.cost <= 0 ? "" : $"{acCoOrder.cost:#}";
        Tbx_Commission.Text = acCoOrder.commission <= 0 ? "" : $"{acCoOrder.commission:#}";
        Tbx_WithholdingTex.Text = acCoOrder.withholding_tex <= 0 ? "" : $"{acCoOrder.withholding_tex:#}";
        Tbx_OtherExpense.Text = acCoOrder.other_expense <= 0 ? "" : $"{acCoOrder.other_expense:#}";
        Tbx_FinalDeposit.Text = acCoOrder.final_deposit <= 0 ? "" : $"{acCoOrder.final_deposit:#}";

        #endregion

        #region << 결제 정산 >>

        Tbx_Cash.Text = acCoOrder.pay_cash <= 0 ? "" : $"{acCoOrder.pay_cash:#}";
        // A payment toggle is on exactly when its stored amount is positive.
        Tb_Cash.IsChecked = acCoOrder.pay_cash > 0;

        Tbx_Transfer.Text = acCoOrder.pay_transfer <= 0 ? "" : $"{acCoOrder.pay_transfer:#}";
        Tb_Transfer.IsChecked = acCoOrder.pay_transfer > 0;

        Tbx_Card.Text = acCoOrder.pay_card <= 0 ? "" : $"{acCoOrder.pay_card:#}";
        Tb_Card.IsChecked = acCoOrder.pay_card > 0;

        Tbx_Point.Text = acCoOrder.pay_point <= 0 ? "" : $"{acCoOrder.pay_point:#}";
        Tb_Point.IsChecked = acCoOrder.pay_point > 0;

        // 분배 구분이 없을 경우 기본 체크
        if (Tb_Cash.IsChecked == false &&
            Tb_Transfer.IsChecked == false &&
            Tb_Card.IsChecked == false &&
            Tb_Point.IsChecked == false)
        {
            // At least one means must be on, and cash is the default when the order has no split
            // yet.
            Tb_Cash.IsChecked = true;
        }

        #endregion

        #region << 추가 결제 정산 >>

        Tbx_AddCharge.Text = acCoOrder.add_cost <= 0 ? "" : $"{acCoOrder.add_cost:#}";
        Tbx_AddCommission.Text = acCoOrder.add_commission <= 0 ? "" : $"{acCoOrder.add_commission:#}";
        Tbx_AddWithholdingTex.Text = acCoOrder.add_withholding_tex <= 0 ? "" : $"{acCoOrder.add_withholding_tex:#}";
        Tbx_AddOtherExpense.Text = acCoOrder.add_other_expense <= 0 ? "" : $"{acCoOrder.add_other_expense:#}";
        Tbx_AddFinalDeposit.Text = acCoOrder.add_final_deposit <= 0 ? "" : $"{acCoOrder.add_final_deposit:#}";

        Tbx_AddCash.Text = acCoOrder.add_pay_cash <= 0 ? "" : $"{acCoOrder.add_pay_cash:#}";
        Tab_AddCash.IsChecked = acCoOrder.add_pay_cash > 0;

        Tbx_AddTransfer.Text = acCoOrder.add_pay_transfer <= 0 ? "" : $"{acCoOrder.add_pay_transfer:#}";
        Tab_AddTransfer.IsChecked = acCoOrder.add_pay_transfer > 0;

        Tbx_AddCard.Text = acCoOrder.add_pay_card <= 0 ? "" : $"{acCoOrder.add_pay_card:#}";
        Tab_AddCard.IsChecked = acCoOrder.add_pay_card > 0;

        Tbx_AddPoint.Text = acCoOrder.add_pay_point <= 0 ? "" : $"{acCoOrder.add_pay_point:#}";
        Tab_AddPoint.IsChecked = acCoOrder.add_pay_point > 0;

        if (Tab_AddCash.IsChecked == false &&
            Tab_AddTransfer.IsChecked == false &&
            Tab_AddCard.IsChecked == false &&
            Tab_AddPoint.IsChecked == false)
        {
            Tab_AddCash.IsChecked = true;
        }

        #endregion

        #region << 충전 카드 결제 정보 받아오기 >>

        // Card state follows the stored result code: "0000" is the only approved state and gives a
        // blue label and the cancel caption. E9999 or CANCEL shows as cancelled, an empty code on
        // an order in 정산 shows as 미정산, and anything else shows as 실패. Those three show red with
        // the approve caption. The card handlers choose between cancel and approve by comparing
        // against these captions.
        if (acCoOrder.pay_card > 0)
        {
            // With a stored base card amount, the card toggle and box stay locked unless the
            // result is "0000", including after a cancellation.
            Tb_Card.IsEnabled = false;
            Tbx_Card.IsEnabled = false;

            if (acCoOrder.pay_card_result.Equals("0000"))
            {
                Tb_Card.IsEnabled = true;
                Tbx_Card.IsEnabled = true;
                Lb_CardPassState.Content = "승인";
                Lb_CardPassState.Background = new SolidColorBrush(Colors.DarkBlue);
                Btn_Card_BillPay.Content = BillPayType.승인취소.ToString();
            }
            else if (acCoOrder.pay_card_result.Equals("E9999") || acCoOrder.pay_card_result.Equals("CANCEL"))
            {
                Lb_CardPassState.Background =new SolidColorBrush(Colors.Red);
                Lb_CardPassState.Content = "취소";
                Btn_Card_BillPay.Content = BillPayType.결제승인.ToString();
            }
            else if (acCoOrder.state == (int)ACCoOrder.OrderState.정산 && !acCoOrder.pay_card_result.Equals("CANCEL") &&
                     acCoOrder.pay_card_result.Length == 0)
            {
                Lb_CardPassState.Background =new SolidColorBrush(Colors.Red);
                Lb_CardPassState.Content = "미정산";
                Btn_Card_BillPay.Content = BillPayType.결제승인.ToString();
            }
            else
            {
                Lb_CardPassState.Background =new SolidColorBrush(Colors.Red);
                Lb_CardPassState.Content = "실패";
                Btn_Card_BillPay.Content = BillPayType.결제승인.ToString();
            }
        }

        // Same state mapping for the added card, but nothing is locked here.
        if (acCoOrder.add_pay_card > 0)
        {
            if (acCoOrder.add_pay_card_result.Equals("0000"))
            {
                Lb_AddCardPassState.Content = "승인";
                Lb_AddCardPassState.Background =new SolidColorBrush(Colors.DarkBlue);
                Btn_AddCard_BillPay.Content = BillPayType.승인취소.ToString();
            }
            else if (acCoOrder.add_pay_card_result.Equals("E9999") || acCoOrder.add_pay_card_result.Equals("CANCEL"))
            {
                Lb_AddCardPassState.Background =new SolidColorBrush(Colors.Red);
                Lb_AddCardPassState.Content = "취소";
                Btn_AddCard_BillPay.Content = BillPayType.결제승인.ToString();
            }
            else if (acCoOrder.state == (int)ACCoOrder.OrderState.정산 && !acCoOrder.add_pay_card_result.Equals("CANCEL") &&
                     acCoOrder.add_pay_card_result.Length == 0)
            {
                Lb_AddCardPassState.Background =new SolidColorBrush(Colors.Red);
        
                Lb_AddCardPassState.Content = "미정산";
                Btn_AddCard_BillPay.Content = BillPayType.결제승인.ToString();
            }
            else
            {
                Lb_AddCardPassState.Background =new SolidColorBrush(Colors.Red);
                Lb_AddCardPassState.Content = "실패";
                Btn_AddCard_BillPay.Content = BillPayType.결제승인.ToString();
            }
        }

        #endregion

        // From here on, toggle changes redistribute amounts again.
        mIsEnableSave = true;
    }

    #region >> 차지 계산 하기 클릭시

    /// <summary>
    /// 고정 토글 클릭시
    /// </summary>
    private void TgBtSnap_OnClick(object sender, RoutedEventArgs e)
    {
        mIsSnap = TgBtSnap.IsChecked ?? false;
        mOrderInputDialog.SetChargeSnap(mIsSnap);
        Properties.Settings.Default.ChargeSnap = mIsSnap;
        Properties.Settings.Default.Save();
    }

    private void BtClose_OnClick(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// 진행 시간 계산
    /// </summary>
    public int TimeCalc(string start, string end)
    {
        var startTime = DateTime.Parse(start);
        var endTime = DateTime.Parse(end);
        var ts = endTime - startTime;

        var hour = ts.Hours > 0 ? string.Format("{0}시간", ts.Hours) : string.Empty;
        var minute = ts.Minutes > 0 ? string.Format("{0}분", ts.Minutes) : string.Empty;
        Lb_Time.Text = hour + minute;

        return (int)ts.TotalMinutes;
    }

    /// <summary>
    /// 차지 계산 하기 버튼 클릭
    /// </summary>
    private void BtChargeCalc_OnClick(object sender, RoutedEventArgs e)
    {
        if (mOrderInputDialog == null)
            return;

        var start = mOrderInputDialog.StartTime24;
        var end = mOrderInputDialog.EndTime24;
        if (string.IsNullOrEmpty(start) || string.IsNullOrEmpty(end))
        {
            var info = new ShowInfoDialog("알림", "HH:mm 형식으로 시간을 입력해 주세요.", "확인", true)
            {
                Owner = this
            };
            info.Show();
            return;
        }

        SetChargeCalc(start, end);
    }

    /// <summary>
    /// 차지 계산 하기
    /// 금액 바뀔수도
    /// </summary>
    private void SetChargeCalc(string start, string end)
    {
        #region << 차거 설정 가져오기 >>

        var data = MainWindow.dbManager.SQL.set_charge_info(MainWindow.dbManager.SQL.CBranchInfo._id,
            start, end);
        if (data != null)
        {
            if (data.result)
            {
                MainWindow.settingValue.BaseCharge = data.baseCharge;
                MainWindow.settingValue.BaseMinute = data.baseTime;
                MainWindow.settingValue.OverCharge = data.overCharge;
                MainWindow.settingValue.OverMinute = data.overTime;
                MainWindow.settingValue.commissionRate = data.commission;
                MainWindow.settingValue.withHoldingTexRate = data.with_holding_tex;
                var startTime = DateTime.Parse(start);
                var endTime = DateTime.Parse(end);
                var ts = endTime - startTime;

                Tbx_Charge.Text = data.totalPay.ToString("#");

                // Runs the same path as leaving the box: the payment split is redone, commission,
                // withholding and final deposit are recomputed, and the text is reformatted. The
                // null event args are not used there.
                Tbx_OnLostFocus(Tbx_Charge, null);
            }
        }

        #endregion
    }


    /// <summary>
    /// 추가 진행 시간 표시
    /// </summary>
    private void SetAddChargeTime(string start, string end, int compare)
    {
        try
        {
            //밀리초 제거
            var acStart = start.Split('.')[0];
            var acEnd = end.Split('.')[0];
            var startTime = DateTime.Parse(acStart);
            var endTime = DateTime.Parse(acEnd);
            var ts = endTime - startTime;

            var hour = ts.Hours > 0 ? string.Format("{0}시간", ts.Hours) : string.Empty;
            var minute = ts.Minutes > 0 ? string.Format("{0}분", ts.Minutes) : string.Empty;
            var abnormal = string.Empty;
            var plus = (int)ts.TotalMinutes - compare;
            if (plus > 0)
            {
                abnormal = string.Format(" / 예상보다 {0}분", plus);
            }

            Lb_AddTime.Text = $"{acStart} ~ {acEnd} : 전체 : {hour}{minute} {abnormal}";
            BtAddChargeCalc.Visibility = Visibility.Visible;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// 일시적인 차지 계산
    /// </summary>
    private void BtAddChargeCalc_OnClick(object sender, RoutedEventArgs e)
    {
        // Without a saved order the button does nothing.
        if (Order == null || Order.order_id == 0)
            return;

        string actualStart = Order.date3;
        string actualEnd = Order.date4;
        // && binds tighter than ||, so this reads (state is not 배정 and the actual start is empty)
        // or the actual end is empty.
        if (Order.state != (int)ACCoOrder.OrderState.배정 && string.IsNullOrEmpty(actualStart) || string.IsNullOrEmpty(actualEnd))
        {
            var info = new ShowInfoDialog("알림", "진행 시간이 없습니다.", "확인", true)
            {
                Owner = this
            };
            info.Show();
            return;
        }

        // The actual times are compared against the order's planned accompany times rather than
        // the owner's current fields.
        SetAddChargeCalc(actualStart, actualEnd, Order.accompany_time_start, Order.accompany_time_end);
    }

    /// <summary>
    /// 일시적인 차지 계산.
    /// </summary>
    private void SetAddChargeCalc(string start, string end, string compareStart, string compareEnd)
    {
        var data = MainWindow.dbManager.SQL.set_charge_info(MainWindow.dbManager.SQL.CBranchInfo._id,
            compareStart, compareEnd);
        if (data != null)
        {
            if (data.result)
            {
                MainWindow.settingValue.BaseCharge = data.baseCharge;
                MainWindow.settingValue.BaseMinute = data.baseTime;
                MainWindow.settingValue.OverCharge = data.overCharge;
                MainWindow.settingValue.OverMinute = data.overTime;
                MainWindow.settingValue.commissionRate = data.commission;
                MainWindow.settingValue.withHoldingTexRate = data.with_holding_tex;
                var startTime = DateTime.Parse(start);
                var endTime = DateTime.Parse(end);
                var ts = endTime - startTime;

                DateTime compareStartTime = DateTime.Parse(compareStart);
                DateTime compareEndTime = DateTime.Parse(compareEnd);
                TimeSpan ts2 = compareEndTime - compareStartTime;

                var plus = (int)ts.TotalMinutes - (int)ts2.TotalMinutes;
                if (plus > 0)
                {
                    // The "#" format shows an add_cost of 0 as empty.
                    Tbx_AddCharge.Text = Order.add_cost.ToString("#");
                }

                Tbx_OnLostFocus(Tbx_AddCharge, null);
                IsEnableAddChargeCalc = true;
            }
        }
    }

    /// <summary>
    /// 안마 완료 버튼
    /// </summary>
    private void BtAccompanyFinish_OnClick(object sender, RoutedEventArgs e)
    {
        // Checks run in this order: the 종료 rejection, the added-charge gate, the 정산
        // requirement, card approval, and only then the save.
        if (Order.state == (int)ACCoOrder.OrderState.종료)
        {
            var info = new ShowInfoDialog(this, "알림", "이미 완료된 건입니다.", "확인", true)
            {
                Owner = this
            };
            info.Show();
            return;
        }

        // Starts false for each dialog instance and is set only by a successful SetAddChargeCalc.
        if (IsEnableAddChargeCalc == false)
        {
            var info = new ShowInfoDialog(this, "알림", "추가 정산후 진행해주세요.", "확인", true)
            {
                Owner = this
            };
            info.Show();
            return;
        }

        if (Order.state != (int)ACCoOrder.OrderState.정산)
        {
            var info = new ShowInfoDialog(this, "알림", "가능한 상태가 아닙니다.", "확인",
                true)
            {
                Owner = this
            };
            info.Show();
            return;
        }

        // Completion works only from the added-payment section. The four amounts passed to
        // OrderCompleteReg are the added cash, transfer, card and point values.
        var data = GetAddChargeData();

        #region << 프론트 계산 실패 형식 >>

        // Any positive added card amount must already be approved, meaning its result is "0000",
        // before completion is recorded.
        if (data != null)
            if (data.CardAmt > 0)
                if (Order.add_pay_card_result.Equals("0000") == false)
                {
                    var info = new ShowInfoDialog(this, "알림", "저장되지 않은 추가 결제 카드 정보가 있습니다.",
                        "결제관리>추가 결제 카드 승인 받기", true)
                    {
                        Owner = this
                    };
                    info.Show();
                    return;
                }

        #endregion

        // GetAddChargeData never sets IsPass to false, so this passes whenever the card check
        // above did.
        if (data != null)
            if (data.IsPass)
            {
                var result = MainWindow.dbManager.SQL.OrderCompleteReg(Order.co_id, Order.order_id,
                    data.CashAmt, data.TransferAmt, data.CardAmt, data.PointAmt);
                if (result.result)
                {
                    // The owner dialog is closed only when the user confirms this message.
                    var info = new ShowInfoDialog(this, "알림", result.msg, "확인", true)
                    {
                        ResultCallback = resault =>
                        {
                            if (resault == true)
                            {
                                mOrderInputDialog.OrderInputDialogClose();
                            }
                        }
                    };
                    info.Show();
                }
                else
                {
                    // On failure the server's message is shown and the dialog stays open for
                    // another attempt.
                    var info = new ShowInfoDialog("실패", result.msg, "확인", true)
                    {
                        Owner = this
                    };
                    info.Show();
                }
            }
    }

    #endregion


    /// <summary>
    /// TextChange 시 문자 및 특수문자 제외하고 입력되지 않도록 수정
    /// </summary>
    private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        e.Handled = !int.TryParse(e.Text, out _);
    }

    /// <summary>
    /// 요금 텍스트 변경시
    /// </summary>
    private void TextBoxChargeAndOtherExpense_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                Tbx_OnLostFocus(textBox, null);
            }
        }
    }

    /// <summary>
    /// TextBox GotFocus 커서 포커스 인입
    /// </summary>
    private void Tbx_OnGotFocus(object sender, RoutedEventArgs e)
    {
        var tbx = sender as TextBox;

        if (tbx != null)
        {
            tbx.Text = tbx.Text.Replace(",", "");
            tbx.SelectAll();
        }
    }

    /// <summary>
    /// TextBox PreviewMouseDown 커서 포커스 인입
    /// </summary>
    private void Tbx_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        var tbx = sender as TextBox;
        if (tbx != null)
        {
            if (tbx.IsKeyboardFocusWithin == false)
            {
                e.Handled = true;
                tbx.Focus();
                tbx.SelectAll();
            }
        }
    }

    /// <summary>
    /// TextBox LostFocus 아웃포커스할때
    /// </summary>
    private void Tbx_OnLostFocus(object sender, RoutedEventArgs e)
    {
        var tbx = sender as TextBox;

        if (tbx != null)
        {
            if (tbx.Name == Tbx_Charge.Name || tbx.Name == Tbx_AddCharge.Name)
            {
                Tbx_OnLostFocusPayTotalSetting(sender);
                charge_TextChange(sender);
            }
            else if (tbx.Name == Tbx_OtherExpense.Name || tbx.Name == Tbx_AddOtherExpense.Name)
            {
                charge_TextChange(sender);
            }
            else
            {
                Distribution_TextChange(sender);
            }

            var isInt = int.TryParse(tbx.Text.Replace(",", ""), out var intResult);
            intResult = isInt ? intResult : 0;
            tbx.Text = intResult.ToString("#");
        }
    }

    #region << 금액 분배 관련 >>

    /// <summary>
    /// 금액 분배 관련 현금 계산하기 토글 클릭시
    /// </summary>
    private void OnToggleChecked(object sender, RoutedEventArgs e)
    {
        EnsureAtLeastOneToggleActive(sender, e);
    }

    /// <summary>
    /// 금액 분배 관련 현금 계산하기 토글 클릭시
    /// </summary>
    private void OnToggleUnchecked(object sender, RoutedEventArgs e)
    {
        EnsureAtLeastOneToggleActive(sender, e);
    }

    /// <summary>
    /// 금액 분배 입력 엔터 키 입력시
    /// </summary>
    private void Distribution_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            Tbx_OnLostFocus(sender, null);
        }
    }

    /// <summary>
    /// 차지 입력 후 결제 분배 합계를 차지에 맞추기
    /// </summary>
    private void Tbx_OnLostFocusPayTotalSetting(object sender)
    {
        SetDistribution(sender == Tbx_AddCharge, -1);
    }

    /// <summary>
    /// 차지, 기타지출 변경시 수수료, 원천세, 최종입금 계산
    /// </summary>
    private void charge_TextChange(object sender)
    {
        var isAdd = sender == Tbx_AddCharge || sender == Tbx_AddOtherExpense;
        var data = ChargeData.Calc(ACStringUtil.GetFormatNumber((isAdd ? Tbx_AddCharge : Tbx_Charge).Text),
            ACStringUtil.GetFormatNumber((isAdd ? Tbx_AddOtherExpense : Tbx_OtherExpense).Text), MainWindow.settingValue);
        (isAdd ? Tbx_AddCommission : Tbx_Commission).Text = data.Commission.ToString("#");
        (isAdd ? Tbx_AddWithholdingTex : Tbx_WithholdingTex).Text = data.WithholdingTex.ToString("#");
        (isAdd ? Tbx_AddFinalDeposit : Tbx_FinalDeposit).Text = data.FinalDeposit.ToString("#");
    }

    /// <summary>
    /// 분배 금액 입력시 나머지 금액을 다른 켜진 수단으로 옮기기
    /// </summary>
    private void Distribution_TextChange(object sender)
    {
        var isAdd = Array.IndexOf(PayBoxes(true), sender) >= 0;
        SetDistribution(isAdd, Array.IndexOf(PayBoxes(isAdd), sender));
    }

    /// <summary>
    /// 분배 수단은 하나 이상 켜져 있어야 하며, 켜고 끌 때 금액을 다시 나눈다
    /// </summary>
    private void EnsureAtLeastOneToggleActive(object sender, RoutedEventArgs e)
    {
        // SetPayInfo sets the toggles from the order; its amounts are kept as they are.
        if (!mIsEnableSave)
            return;

        var isAdd = Array.IndexOf(PayToggles(true), sender) >= 0;
        if (PayToggles(isAdd).All(t => t.IsChecked != true))
        {
            ((ToggleButton)sender).IsChecked = true;
            return;
        }

        SetDistribution(isAdd, -1);
    }

    // 분배 순서: 현금, 이체, 포인트, 카드
    private ToggleButton[] PayToggles(bool isAdd) => isAdd
        ? new[] { Tab_AddCash, Tab_AddTransfer, Tab_AddPoint, Tab_AddCard }
        : new[] { Tb_Cash, Tb_Transfer, Tb_Point, Tb_Card };

    private TextBox[] PayBoxes(bool isAdd) => isAdd
        ? new[] { Tbx_AddCash, Tbx_AddTransfer, Tbx_AddPoint, Tbx_AddCard }
        : new[] { Tbx_Cash, Tbx_Transfer, Tbx_Point, Tbx_Card };

    /// <summary>
    /// Sends the section's charge, current box amounts, toggle states and edited index to SplitPay,
    /// then overwrites all four boxes in array order. amounts needs at least four entries, and a
    /// zero amount shows as empty.
    /// </summary>
    private void SetDistribution(bool isAdd, int edited)
    {
        var boxes = PayBoxes(isAdd);
        var amounts = ChargeData.SplitPay(ACStringUtil.GetFormatNumber((isAdd ? Tbx_AddCharge : Tbx_Charge).Text),
            boxes.Select(b => ACStringUtil.GetFormatNumber(b.Text)).ToArray(),
            PayToggles(isAdd).Select(t => t.IsChecked == true).ToArray(), edited);
        for (var i = 0; i < boxes.Length; i++)
            boxes[i].Text = amounts[i].ToString("#");
    }

    #endregion

    #region << 저장 하기 >>

    /// <summary>
    /// 차지 데이터 리턴
    /// </summary>
    public ChargeData GetChargeData()
    {
        var isPass = true;
        var reason = "";

        var charge = int.TryParse(Tbx_Charge.Text.Replace(",", ""), out var chargeResult) ? chargeResult : 0;
        if (charge <= 0)
        {
            isPass = false;
            reason = "충전금액이 없습니다. 확인해주세요.";
        }

        var commission = int.TryParse(Tbx_Commission.Text.Replace(",", ""), out var commissionResult)
            ? commissionResult
            : 0;

        var withholdingTex = int.TryParse(Tbx_WithholdingTex.Text.Replace(",", ""), out var withholdingTexResult)
            ? withholdingTexResult
            : 0;

        var otherExpenseType = string.Empty;
        var otherExpense = int.TryParse(Tbx_OtherExpense.Text.Replace(",", ""), out var otherExpenseResult)
            ? otherExpenseResult
            : 0;

        var finalDeposit = int.TryParse(Tbx_FinalDeposit.Text.Replace(",", ""), out var finalDepositResult)
            ? finalDepositResult
            : 0;

        var cash = Tb_Cash.IsChecked == true
            ? int.TryParse(Tbx_Cash.Text.Replace(",", ""), out var cashResult) ? cashResult : 0
            : 0;

        var transfer = Tb_Transfer.IsChecked == true
            ? int.TryParse(Tbx_Transfer.Text.Replace(",", ""), out var transferResult) ? transferResult : 0
            : 0;

        var card = 0;
        if (Tb_Card.IsChecked == true)
        {
            card = int.TryParse(Tbx_Card.Text.Replace(",", ""), out var cardResult) ? cardResult : 0;
        }

        var point = Tb_Point.IsChecked == true
            ? int.TryParse(Tbx_Point.Text.Replace(",", ""), out var pointResult) ? pointResult : 0
            : 0;

        return new ChargeData
        {
            IsPass = isPass,
            Reason = reason,
            Charge = charge,
            Commission = commission,
            WithholdingTex = withholdingTex,
            OtherExpenseType = otherExpenseType,
            OtherExpense = otherExpense,
            FinalDeposit = finalDeposit,
            CashAmt = cash,
            TransferAmt = transfer,
            CardAmt = card,
            PointAmt = point
        };
    }

    /// <summary>
    /// 차지 데이터 리턴
    /// </summary>
    public ChargeData GetAddChargeData()
    {
        var isPass = true;
        var reason = "";

        var charge = int.TryParse(Tbx_AddCharge.Text.Replace(",", ""), out var chargeResult) ? chargeResult : 0;

        var commission =
            int.TryParse(Tbx_AddCommission.Text.Replace(",", ""), out var commissionResult) ? commissionResult : 0;

        var withholdingTex = int.TryParse(Tbx_AddWithholdingTex.Text.Replace(",", ""), out var withholdingTexResult)
            ? withholdingTexResult
            : 0;

        var otherExpenseType = string.Empty;
        var otherExpense = int.TryParse(Tbx_AddOtherExpense.Text.Replace(",", ""), out var otherExpenseResult)
            ? otherExpenseResult
            : 0;

        var finalDeposit = int.TryParse(Tbx_AddFinalDeposit.Text.Replace(",", ""), out var finalDepositResult)
            ? finalDepositResult
            : 0;

        var cash = Tab_AddCash.IsChecked == true
            ? int.TryParse(Tbx_AddCash.Text.Replace(",", ""), out var cashResult) ? cashResult : 0
            : 0;

        var transfer = Tab_AddTransfer.IsChecked == true
            ? int.TryParse(Tbx_AddTransfer.Text.Replace(",", ""), out var transferResult) ? transferResult : 0
            : 0;

        var card = 0;
        if (Tab_AddCard.IsChecked == true)
        {
            card = int.TryParse(Tbx_AddCard.Text.Replace(",", ""), out var cardResult) ? cardResult : 0;
        }

        var point = Tab_AddPoint.IsChecked == true
            ? int.TryParse(Tbx_AddPoint.Text.Replace(",", ""), out var pointResult) ? pointResult : 0
            : 0;

        return new ChargeData
        {
            IsPass = isPass,
            Reason = reason,
            Charge = charge,
            Commission = commission,
            WithholdingTex = withholdingTex,
            OtherExpenseType = otherExpenseType,
            OtherExpense = otherExpense,
            FinalDeposit = finalDeposit,
            CashAmt = cash,
            TransferAmt = transfer,
            CardAmt = card,
            PointAmt = point
        };
    }

    #endregion

    #region << 빌키 결제 >>

    /// <summary>
    /// Acts only when the base card amount is 0: it turns the card toggle on, focuses the box and
    /// asks for an amount. A non-zero amount does nothing here.
    /// </summary>
    private void BtCard_BillPay_Cancel_OnClick(object sender, RoutedEventArgs e)
    {
        var card = int.TryParse(Tbx_Card.Text.Replace(",", ""), out var cardResult) ? cardResult : 0;
        if (card == 0)
        {
            Tb_Card.IsChecked = true;
            Tbx_Card.Focus();
            var info = new ShowInfoDialog(this, "알림", "결제 금액을 입력해 주세요.", "확인", true)
            {
                Owner = this
            };
            info.Show();
        }
    }

    private void DgCardList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
    }

    /// <summary>
    /// Needs a guest and a saved order. The button caption written by SetPayInfo picks the branch:
    /// the cancel caption posts a bill-key cancellation, and anything else opens BillKeyManager to
    /// approve. sender and e are not used, which lets StartBillPay call this with nulls.
    /// </summary>
    private void BtCard_BillPay_Manager_OnClick(object sender, RoutedEventArgs e)
    {
        if (mGuest == null)
        {
            var info = new ShowInfoDialog(this, "알림", "정산관리는 고객 정보가 있어야 실행할 수 있습니다.", "확인",
                true)
            {
                Owner = this
            };
            info.Show();
            return;
        }

        if (Order == null || Order.order_id == 0)
        {
            var info = new ShowInfoDialog(this, "알림", "예약건은 실행할 수 없습니다.", "확인",
                true)
            {
                Owner = this
            };
            info.Show();
            return;
        }

        // Bill info, which holds the cancel password used below, is looked up through the guest
        // when none is loaded yet.
        if (CommonValues.CBillInfo == null)
        {
            MainWindow.dbManager.Guest.selectGuest(mGuest.CoId, mGuest.Tel);
        }

        //취소 로직
        if (Btn_Card_BillPay.Content.Equals(BillPayType.승인취소.ToString()))
        {
            var dialog = new ShowPayCancel(this, "알림", "[" + PayCardType.기본요금 + "]카드정보로 결제를 취소하시겠습니까?", "확인",
                true)
            {
                ResultCallback = async (result, s) =>
                {
                    if (result == true)
                    {
                        Order.pay_card_type = PayCardType.기본요금;
                        // Cancels the stored TID for the stored base card amount rather than the
                        // box amount. s is the message entered in ShowPayCancel.
                        var response = await new RestAPI().PostAsync(ApiType.BillPayCancel, new BillKeyCancelRequest
                        {
                            CoID = mGuest.CoId,
                            GuestID = mGuest.GuestId,
                            UserID = SessionManager.GetSession("userSession").login_id,
                            TID = Order.pay_card_tid,
                            Moid = Order.order_id,
                            AmtType = Order.pay_card_type.ToString(),
                            CancelAmt = Order.pay_card,
                            CancelMsg = s,
                            CancelPwd = CommonValues.CBillInfo.CancelPwd
                        });
                        if (response.IsSuccess)
                        {
                            string resultCode = response.Data["ResultCode"].ToString();
                            string resultMsg = response.Data["ResultMsg"].ToString();
                        
                            // Only E9999 or CANCEL are written back to the order and flip the
                            // button. Any other code is just shown, so the order stays approved.
                            if (resultCode.Equals("E9999") || resultCode.Equals("CANCEL"))
                            {
                                Order.pay_card_result = resultCode;
                                Order.pay_card_result_msg = resultMsg;
                                var info = new ShowInfoDialog(this, "결과", resultMsg, "확인", true)
                                {
                                    Owner = this
                                };
        
                                info.Show();
                                Btn_Card_BillPay.Content = BillPayType.결제승인.ToString();
                            }
                            else
                            {
                                var info = new ShowInfoDialog(this, "결과", resultMsg, "확인", true)
                                {
                                    Owner = this
                                };
        
                                info.Show();
                            }
                        }
                        else
                        {
                            var info = new ShowInfoDialog(this, "결과", response.Message, "확인", true)
                            {
                                Owner = this
                            };
        
                            info.Show();
                        }
                        // Redraws from the order whatever the outcome. After a recorded
                        // cancellation the locked card box still shows the old amount.
                        SetPayInfo(Order);
                    }
                }
            };
            dialog.Show();
        }

        else
        {
            // Approval needs a non-zero card amount in the box.
            if (ACStringUtil.GetFormatNumber(Tbx_Card.Text) == 0)
            {
                var info = new ShowInfoDialog(this, "알림", "결제금액이 없습니다. 확인해주세요.", "확인", true)
                {
                    Owner = this
                };
                info.Show();
                return;
            }

            // All four base amounts are copied from the boxes into the order before approval,
            // whether or not their toggles are on.
            Order.pay_cash = ACStringUtil.GetFormatNumber(Tbx_Cash.Text);
            Order.pay_transfer = ACStringUtil.GetFormatNumber(Tbx_Transfer.Text);
            Order.pay_point = ACStringUtil.GetFormatNumber(Tbx_Point.Text);
            Order.pay_card = ACStringUtil.GetFormatNumber(Tbx_Card.Text);
            Order.pay_card_type = PayCardType.기본요금;
            BillKeyManager billKeyManager = new BillKeyManager(this, mGuest, Order, Order.pay_card)
            {
                ResultCallback = resault =>
                {
                    if (resault == true)
                    {
                        SetPayInfo(Order);
                        if (Order.pay_card_result.Equals("0000"))
                        {
                            // The order's payments are saved only when approval returned "0000".
                            MainWindow.dbManager.SQL.OrderPayChange(Order);
                        }

                        // Set by StartBillPay. It is read and reset only when the approval dialog
                        // reports true, so an early return or the cancel branch leaves it set for
                        // a later approval.
                        if (IsOrderInputDialogClose)
                        {
                            this.mOrderInputDialog.OrderInputDialogClose();
                        }

                        IsOrderInputDialogClose = false;
                    }
                }
            };
            billKeyManager.Show();
        }
    }

    /// <summary>
    /// Same flow for the added card, but it needs a positive amount in the added card box for both
    /// branches. It has no saved-order check and no bill-info lookup, and an approval never closes
    /// the owner.
    /// </summary>
    private void BtAddCard_BillPay_Manager_OnClick(object sender, RoutedEventArgs e)
    {
        if (mGuest == null)
        {
            var info = new ShowInfoDialog(this, "알림", "정산관리는 고객 정보가 있어야 실행할 수 있습니다.", "확인",
                true)
            {
                Owner = this
            };
            info.Show();
            return;
        }

        var card = ACStringUtil.GetFormatNumber(Tbx_AddCard.Text);
        if (card <= 0)
        {
            var info = new ShowInfoDialog(this, "알림", "추가 결제 카드 금액이 없습니다.", "확인", true)
            {
                Owner = this
            };
            info.Show();
            return;
        }

        if (Btn_AddCard_BillPay.Content.Equals(BillPayType.승인취소.ToString()))
        {
            var dialog = new ShowPayCancel(this, "알림", "[" + PayCardType.추가요금 + "]카드정보로 결제를 취소하시겠습니까?", "확인",
                true)
            {
                ResultCallback = async (result, s) =>
                {
                    if (result == true)
                    {
                        Order.pay_card_type = PayCardType.추가요금;
                        // Cancels the added-card TID for the stored added card amount.
                        var response = await new RestAPI().PostAsync(ApiType.BillPayCancel, new BillKeyCancelRequest
                        {
                            CoID = mGuest.CoId,
                            GuestID = mGuest.GuestId,
                            UserID = SessionManager.GetSession("userSession").login_id,
                            TID = Order.add_pay_card_tid,
                            Moid = Order.order_id,
                            AmtType = Order.pay_card_type.ToString(),
                            CancelAmt = Order.add_pay_card,
                            CancelMsg = s,
                            CancelPwd = CommonValues.CBillInfo.CancelPwd,
                            Dev = false
                        });
                        if (response.IsSuccess)
                        {
                            string resultCode = response.Data["ResultCode"].ToString();
                            string resultMsg = response.Data["ResultMsg"].ToString();
                        
                            if (resultCode.Equals("E9999") || resultCode.Equals("CANCEL"))
                            {
                                Order.add_pay_card_result = resultCode;
                                Order.add_pay_card_result_msg = resultMsg;
                                var info = new ShowInfoDialog(this, "결과", resultMsg, "확인", true)
                                {
                                    Owner = this
                                };
        
                                info.Show();
                                Btn_AddCard_BillPay.Content = BillPayType.결제승인.ToString();
                            }
                            else
                            {
                                var info = new ShowInfoDialog(this, "결과", resultMsg, "확인", true)
                                {
                                    Owner = this
                                };
        
                                info.Show();
                            }
                        }
                        else
                        {
                            var info = new ShowInfoDialog(this, "결과", response.Message, "확인", true)
                            {
                                Owner = this
                            };
        
                            info.Show();
                        }
                        SetPayInfo(Order);
                    }
                }
            };
            dialog.Show();
        }
        else
        {
            Order.add_pay_cash = ACStringUtil.GetFormatNumber(Tbx_AddCash.Text);
            Order.add_pay_transfer = ACStringUtil.GetFormatNumber(Tbx_AddTransfer.Text);
            Order.add_pay_point = ACStringUtil.GetFormatNumber(Tbx_AddPoint.Text);
            Order.add_pay_card = ACStringUtil.GetFormatNumber(Tbx_AddCard.Text);
            Order.pay_card_type = PayCardType.추가요금;
            var billKeyManager = new BillKeyManager(this, mGuest, Order, Order.add_pay_card)
            {
                ResultCallback = resault =>
                {
                    if (resault == true)
                    {
                        SetPayInfo(Order);
                        if (Order.add_pay_card_result.Equals("0000"))
                        {
                            // The added payments are saved only when approval returned "0000".
                            MainWindow.dbManager.SQL.OrderAddPayChange(Order);
                        }
                    }
                }
            };
            billKeyManager.Show();
        }
    }

    #endregion

    #region 안마 완료 버튼 활성화 여부

    /// <summary>
    /// 안마 완료 버튼 활성화 여부
    /// </summary>
    private bool IsEnableAddChargeCalc { get; set; }

    #endregion
    

    // 차지다이얼로그 타이틀바 결제하기 버튼 누를때
    public void StartBillPay(bool isOrderInputDialogClose)
    {
        IsOrderInputDialogClose = isOrderInputDialogClose;
        
        
        BtCard_BillPay_Manager_OnClick(null, null);
        
    }

    /// <summary>
    /// Consumed and reset by the base card approval callback.
    /// </summary>
    private bool IsOrderInputDialogClose { get; set; } = false;
}
