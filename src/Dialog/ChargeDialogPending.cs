using System;
using System.Windows;
using AccompanyPC.Models;

namespace AccompanyPC.Dialog
{
    /// <summary>
    /// Stands in for ChargeDialog (Dialog/ChargeDialog.cs/.xaml) until the charges issue brings it
    /// into the build; that issue deletes this file. It has only the members OrderInputDialog calls:
    /// it shows nothing and its charge passes with no amounts, so an order can be saved without it.
    /// </summary>
    public class ChargeDialog : Window
    {
        public Action<bool?> ResultCallback { get; set; }
        public ChargeDialog(OrderInputDialog _orderInputDialog) { Owner = _orderInputDialog; }
        public void SetGuestInfo(ACCoGuest guestInfo) { }
        public int TimeCalc(string start, string end) { return 0; }
        public new void Show() { }
        public ChargeData GetChargeData() { return new ChargeData { IsPass = true }; }
        public ChargeData GetAddChargeData() { return new ChargeData(); }
        public void StartBillPay(bool isOrderInputDialogClose) { }
    }
}
