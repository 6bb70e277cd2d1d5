/*
 * Shows a pick list of clock times at five-minute steps and reports the chosen time in 24-hour
 * form through a callback. The constructor builds the list, scrolls it to midnight, and only then
 * reads the flag that lets a selection or Enter close the dialog. Losing focus or pressing Escape
 * closes it with false, and a pick closes it with true after setting selectedTime24. Every close
 * goes through CloseDialog, which re-enables the owner before calling back.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace AccompanyPC.Dialog
{
    /// <summary>
    /// TimeListDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class TimeListDialog : Window
    {
        public Action<bool?> ResultCallback { get; set; }
        private List<string> list = new List<string>();
        public string selectedTime24 { get; set; } = "";
        bool IsListDlg = false;
        public TimeListDialog(Window owner, string _tempTime24, bool _isStartTime = false, double _scale = 1.0)
        {
            InitializeComponent();

            this.Owner = owner;

            // The owner is disabled only while TimeListLockFlg is 0; CloseDialog re-enables it.
            Owner.IsEnabled = MainWindow.resentData.TimeListLockFlg == 0 ? false : true;
            this.Topmost = MainWindow.resentData.TimeListTopmostFlg == 0 ? false : true;
            SetList(_tempTime24, _isStartTime);
            DefaultSelect();
            ActiveEvent();
            // This runs after DefaultSelect, so the selection changes made there reach the handler
            // while IsListDlg is still false and cannot close the dialog.
            IsListDlg = MainWindow.resentData.TimeListItemDlgFlg == 0 ? false : true;
            SetScale(_scale);
        }
        private void SetScale(double a)
        {
            double w = this.Width;
            double h = this.Height;
            // Scaling applies only when the factor differs from the saved zoom. For example, 1.5
            // with a 300 by 200 window gives 450 by 300.
            if (Math.Abs(a - MainWindow.resentData._zoom) > 0.0001)
            {
                double s = a;
                myScaleTransform.ScaleX = s;
                myScaleTransform.ScaleY = s;
                this.Width = w * s;
                this.Height = h * s;
                this.UseLayoutRounding = true;
                this.SnapsToDevicePixels = true;
                RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
            }
        }

        async private void ActiveEvent()
        {
            try
            {
                // The Deactivated handler is attached only after this delay and the Activate call
                // that follows it.
                await Task.Delay(100);
                Deactivated += DeActiveEvent;
                Activate();
            }
            catch { }
        }

        private void DeActiveEvent(object sender, EventArgs e)
        {
            CloseDialog(false);
        }
        /// <summary>
        /// ダイアログを閉じ結果を返す
        /// </summary>
        /// <param name="result"></param>
        private void CloseDialog(bool? result)
        {
            // The handler is detached first so that deactivation while closing cannot run
            // CloseDialog a second time.
            this.Deactivated -= DeActiveEvent;

            if (this.Owner != null)
            {
                this.Owner.IsEnabled = true;
            }

            if (this.ResultCallback != null)
            {
                this.ResultCallback(result);
            }
            this.Close();
        }

        private void SetList(string _tempTime24, bool _isStartTime)
        {
            int _selectHour = 0;
            int _selectMinut = 0;

            if (!string.IsNullOrWhiteSpace(_tempTime24))
            {
                string[] tmpArr = _tempTime24.Split(':');

                // Only the count of parts and integer parsing are checked, so a value like "25:99"
                // passes and is compared as is.
                if (tmpArr.Length != 2 || (!int.TryParse(tmpArr[0], out _selectHour) || !int.TryParse(tmpArr[1], out _selectMinut)))
                {
                    throw new System.ArgumentException("_tempTime24が不正です");
                }

            }

            // With no time given, all 288 slots are listed. For example, a start time of "07:05"
            // keeps slots before it, ending at "07:00", while an end time of "07:05" keeps slots
            // after it, starting at "07:10".
            for (int h = 0; h < 24; h += 1)
            {
                for (int m = 0; m < 60; m += 5)
                {
                    string key = string.Format("{0:00}:{1:00}", h, m);
                    string ampm = h < 12 ? "AM" : "PM";
                    // Hour 0 shows as "AM 12", hour 12 as "PM 12", and hour 13 as "PM 01".
                    int displayH = h == 0 ? 12 : (h > 12 ? h - 12 : h);
                    string displayTime = $"{ampm} {displayH:00}:{m:00}";


                    if (string.IsNullOrWhiteSpace(_tempTime24)) {
                        list.Add(key + " - " + displayTime);
                        continue;
                    }

                    if ( _isStartTime ? (h < _selectHour || (h == _selectHour && m < _selectMinut)): (h > _selectHour || (h == _selectHour && m > _selectMinut))) {
                        list.Add(key + " - " + displayTime);
                    }
                }
            }
            TimeListBox.ItemsSource = list;
        }

        private void DefaultSelect()
        {
            // "00:00" is absent when a start time of "00:00" leaves the list empty, or when any
            // end time is given.
            int index = list.FindIndex(a => a.StartsWith("00:00"));
            if (index >= 0) {
                TimeListBox.SelectedIndex = index;
                TimeListBox.ScrollIntoView(TimeListBox.SelectedItem);
                // Selecting midnight is used only to scroll to it, and the selection is then
                // cleared.
                TimeListBox.SelectedIndex = -1;
            }
        }
        private void TimeListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(!IsListDlg)
            {
                //ダイアログであれば
                return;
            }

            if (TimeListBox.SelectedItem != null)
            {
                string _timeStr = TimeListBox.SelectedItem.ToString();
                // The space before the dash is dropped, so "07:05 - AM 07:05" gives "07:05".
                selectedTime24 = _timeStr.Split('-')[0].Trim();
                CloseDialog(true);
            }
        }

        private void TimeListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsListDlg)
            {
                //ダイアログであれば
                return;
            }

            if (e.Key == Key.Enter)
            {
                if (TimeListBox.SelectedItem != null)
                {
                    // The handler reads only the list box, so null arguments are enough here.
                    TimeListBox_SelectionChanged(null,null );
                    return;
                }
            }

            if (e.Key == Key.Escape)
            {
                // Escape reports false, so the field keeps its time.
                CloseDialog(false);
            }
        }
    }
}
