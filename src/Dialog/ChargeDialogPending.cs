using System;
using System.Windows;
using AccompanyPC.Models;

namespace AccompanyPC.Dialog
{
    /// <summary>
    /// Stands in for ChargeDialog (Dialog/ChargeDialog.cs/.xaml) until the charges issue brings it
    /// into the build; that issue deletes this file. It has only the members OrderInputDialog calls.
    /// </summary>
    public class ChargeDialog : Window
    {
        public Action<bool?> ResultCallback { get; set; }
        public ChargeDialog(OrderInputDialog _orderInputDialog) { Owner = _orderInputDialog; }
        public void SetGuestInfo(ACCoGuest guestInfo) { }
        public int TimeCalc(string start, string end) { return 0; }
        public ChargeData GetChargeData() { return new ChargeData(); }
        public ChargeData GetAddChargeData() { return new ChargeData(); }
        public void StartBillPay(bool isOrderInputDialogClose) { }
    }
}
