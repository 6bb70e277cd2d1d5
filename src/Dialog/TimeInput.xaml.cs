/*
 * Runs a WPF dialog that takes a start and an end time, each entered either in a 12-hour text box
 * with an AM/PM toggle or in a 24-hour text box, and keeps each pair in step. TextChanged handlers
 * act once a box holds five characters and set isUpdating, so the text they write into the partner
 * boxes does not start another sync. 12-hour edits go through SyncStartTime12To24 or
 * SyncEndTime12To24. 24-hour edits rewrite the 12-hour box and toggle, then reuse that 12-to-24
 * path through ToggleAmPm_Click. Each successful sync ends in ValidateAndCalculateDuration, which
 * shows the span between the two 24-hour values and clears TimeCorrect when either fails to parse.
 * Confirming copies the box values into the public time properties only while TimeCorrect is set;
 * CloseWindow then re-enables the owner and reports the result through ResultCallback.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace AccompanyPC.Dialog
{
    /// <summary>
    /// TimeInput.xaml 的交互逻辑
    /// </summary>
    public partial class TimeInput : Window
    {
        /// <summary>
        /// CloseWindow invokes this just before the window closes, passing true from the confirm
        /// button and false from the close button.
        /// </summary>
        private Action<bool?> _resultCallback;

        /// <summary>
        /// While true, all four TextChanged handlers return at once, so text written by one sync
        /// into another box does not start a second, nested sync.
        /// </summary>
        private bool isUpdating = false;
        /// <summary>
        /// Set true by a successful 12-hour parse and back to false by any later parse failure;
        /// BtInput_OnClick accepts input only while it is true. Text shorter than five characters
        /// triggers no sync, so the flag keeps whatever value the last sync left.
        /// </summary>
        private bool TimeCorrect = false;
        /// <summary>
        /// Filled only on confirmation; each 12-hour string is the toggle's AM/PM label followed by
        /// the box text, e.g. "PM01:05".
        /// </summary>
        private string _startTime12, _endTime12;
        private string _startTime24, _endTime24;

        public TimeInput(Window owner)
        {
            // isUpdating stays true across InitializeComponent, so TextChanged events raised while
            // the XAML sets initial text are ignored.
            isUpdating = true;
            TimeCorrect = false;
            InitializeComponent();
            Owner = owner;
            // The owner stays disabled while this dialog is open; both buttons leave through
            // CloseWindow, which enables it again.
            Owner.IsEnabled = false;
            Topmost = true;
            isUpdating = false;
        }

        public Action<bool?> ResultCallback
        {
            get { return _resultCallback; }
            set { _resultCallback = value; }
        }

        public string StartTime12
        {
            get { return _startTime12; }
            set { _startTime12 = value; }
        }

        public string EndTime12
        {
            get { return _endTime12; }
            set { _endTime12 = value; }
        }

        public string StartTime24
        {
            get { return _startTime24; }
            set { _startTime24 = value; }
        }

        public string EndTime24
        {
            get { return _endTime24; }
            set { _endTime24 = value; }
        }

        /// <summary>
        /// The owner is enabled before the callback runs, so whatever the callback does with the
        /// owner finds it usable.
        /// </summary>
        private void CloseWindow(bool? res)
        {
            if (Owner != null)
            {
                Owner.IsEnabled = true;
            }
            _resultCallback?.Invoke(res);
            Close();
        }

        /// <summary>
        /// 切换AM/PM時間
        /// </summary>
        private void ToggleAmPm_Click(object sender, RoutedEventArgs e)
        {
            // The 24-hour sync methods also call this directly, with a null event argument, after
            // they set IsChecked from code.
            ToggleButton toggleButton = sender as ToggleButton;

            // 切换显示
            toggleButton.Content = toggleButton.IsChecked == true ? "PM" : "AM";

            // 判断更改哪个控件
            if (toggleButton.Name == ToggleAmPmStart.Name)
            {
                // The toggle's Name picks the branch; either branch recomputes the matching
                // 24-hour box from the 12-hour text with the new AM/PM state.
                SyncStartTime12To24();
            }
            // 更改end框
            else if (toggleButton.Name == ToggleAmPmEnd.Name)
            {
                SyncEndTime12To24();
            }
        }

        /// <summary>
        /// 錯過輸入框焦點時
        /// </summary>
        private void TextBoxTime12_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 錯過輸入框焦點時
        /// </summary>
        private void TextBoxTime24_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 12： 同步開始時間輸入與其他時間控件
        /// </summary>
        private void SyncStartTime12To24()
        {
            try
            {
                // Returns without change while any named control is still null, as each is until
                // InitializeComponent has connected it.
                if (TextBoxTimeStart12 == null ||
                    TextBoxTimeEnd12 == null ||
                    ToggleAmPmStart == null ||
                    ToggleAmPmEnd == null ||
                    TextBoxTimeStart24 == null ||
                    TextBoxTimeEnd24 == null ||
                    WarningTips == null)
                    return;

                // 获取12小时制的时间输入
                string time12 = TextBoxTimeStart12.Text;
                bool isPm = ToggleAmPmStart.IsChecked == true;

                // 转换为24小时制
                var time = DateTime.ParseExact(time12, "hh:mm", CultureInfo.InvariantCulture);
                // 12:xx is hour 12 as parsed: AM makes it 00:xx, PM adds 12 to hours 1-11.
                if (time.Hour == 12)
                {
                    time = time.AddHours(-12);
                }
                // Worked: "09:30" PM gives 21:30; "12:15" AM gives 00:15; "12:15" PM goes to 00:15
                // and back to 12:15.
                if (isPm)
                {
                    time = time.AddHours(12);
                }

                // 更新24小时制显示
                TextBoxTimeStart24.Text = time.ToString("HH:mm");
                // Set before validation so that ValidateAndCalculateDuration can clear it again
                // when the other 24-hour box does not parse.
                TimeCorrect = true;
                ValidateAndCalculateDuration(); // 验证并计算时间差
            }
            catch (FormatException)
            {
                // The 24-hour box keeps its previous text; only the flag and the warning line
                // change.
                TimeCorrect = false;
                // 发生解析错误时可选处理
                WarningTips.Text = "请输入正确的 12 小时制时间，如 09:30";
            }
        }

        /// <summary>
        /// 12： 同步結束時間輸入與其他時間控件
        /// </summary>
        private void SyncEndTime12To24()
        {
            try
            {
                if (TextBoxTimeStart12 == null ||
                    TextBoxTimeEnd12 == null ||
                    ToggleAmPmStart == null ||
                    ToggleAmPmEnd == null ||
                    TextBoxTimeStart24 == null ||
                    TextBoxTimeEnd24 == null ||
                    WarningTips == null)
                    return;

                // 获取12小时制的时间输入
                string time12 = TextBoxTimeEnd12.Text;
                // The same conversion as for the start time, applied to the end box and the end
                // toggle.
                bool isPm = ToggleAmPmEnd.IsChecked == true;

                // 转换为24小时制
                var time = DateTime.ParseExact(time12, "hh:mm", CultureInfo.InvariantCulture);
                // 12:xx is hour 12 as parsed: AM makes it 00:xx, PM adds 12 to hours 1-11.
                if (time.Hour == 12)
                {
                    time = time.AddHours(-12);
                }
                if (isPm)
                {
                    time = time.AddHours(12);
                }

                // 更新24小时制显示
                TextBoxTimeEnd24.Text = time.ToString("HH:mm");
                TimeCorrect = true;
                ValidateAndCalculateDuration(); // 验证并计算时间差
            }
            catch (FormatException)
            {
                TimeCorrect = false;
                // 发生解析错误时可选处理
                WarningTips.Text = "请输入正确的 12 小时制时间，如 09:30";
            }
        }

        /// <summary>
        /// 驗證時間並計算時間差
        /// </summary>
        private void ValidateAndCalculateDuration()
        {
            try
            {
                // 解析开始时间和结束时间
                DateTime startTime = DateTime.ParseExact(TextBoxTimeStart24.Text, "HH:mm", CultureInfo.InvariantCulture);
                DateTime endTime = DateTime.ParseExact(TextBoxTimeEnd24.Text, "HH:mm", CultureInfo.InvariantCulture);

                TimeSpan duration = endTime - startTime;

                // Hours and Minutes are components of the span, not totals. Worked: 09:30 to 17:45
                // gives "共 8小時15分鐘"; 10:00 to 12:00 has Minutes 0 and gives "共 2小時".
                WarningTips.Text = duration.Minutes != 0 ? $"共 {duration.Hours}小時{duration.Minutes}分鐘" : $"共 {duration.Hours}小時";
            }
            catch (FormatException)
            {
                TimeCorrect = false;
                // 发生解析错误时可选处理
                WarningTips.Text = "开始时间和结束时间应在 00:00 - 23:59 之間。";
            }
        }

        /// <summary>
        /// 将24小时制输入同步到12小时制
        /// </summary>
        private void ValidateAndDatepickerEnd()
        {
            try
            {
                if (TextBoxTimeStart12 == null ||
                    TextBoxTimeEnd12 == null ||
                    ToggleAmPmStart == null ||
                    ToggleAmPmEnd == null ||
                    TextBoxTimeStart24 == null ||
                    TextBoxTimeEnd24 == null ||
                    WarningTips == null)
                    return;

                // 获取24小时制的输入
                DateTime time24 = DateTime.ParseExact(TextBoxTimeStart24.Text, "HH:mm", CultureInfo.InvariantCulture);

                // 更新12小时制显示
                TextBoxTimeStart12.Text = time24.ToString("hh:mm");
                // 根据24小时制时间设置AM/PM
                ToggleAmPmStart.IsChecked = time24.Hour >= 12;
                // Setting IsChecked from code raises no Click, so the handler is called by hand.
                // It updates the AM/PM label and reruns SyncStartTime12To24, which writes back the
                // same 24-hour value and recomputes the duration.
                ToggleAmPm_Click(ToggleAmPmStart, null);
            }
            catch (FormatException)
            {

                // Reached when the 24-hour text does not parse; the 12-hour box and the toggle
                // keep their previous state.
                TimeCorrect = false;
                // 发生解析错误时可选处理
                WarningTips.Text = "请输入正确的 24 小时制时间，如 09:30";
            }
        }


        /// <summary>
        /// 将24小时制输入同步到12小时制
        /// </summary>
        private void ValidateAndDatepicker24End()
        {
            try
            {
                if (TextBoxTimeStart12 == null ||
                    TextBoxTimeEnd12 == null ||
                    ToggleAmPmStart == null ||
                    ToggleAmPmEnd == null ||
                    TextBoxTimeStart24 == null ||
                    TextBoxTimeEnd24 == null ||
                    WarningTips == null)
                    return;

                // 获取24小时制的输入
                DateTime time24 = DateTime.ParseExact(TextBoxTimeEnd24.Text, "HH:mm", CultureInfo.InvariantCulture);

                // 更新12小时制显示
                TextBoxTimeEnd12.Text = time24.ToString("hh:mm");
                // 根据24小时制时间设置AM/PM
                ToggleAmPmEnd.IsChecked = time24.Hour >= 12;
                // As for the start pair: the direct call updates the end label and runs
                // SyncEndTime12To24, which sets TimeCorrect and the duration.
                ToggleAmPm_Click(ToggleAmPmEnd, null);
            }
            catch (FormatException)
            {
                TimeCorrect = false;
                // 发生解析错误时可选处理
                WarningTips.Text = "请输入正确的 24 小时制时间，如 09:30";
            }
        }


        /// <summary>
        /// 开始12小时制文字切换调用
        /// </summary>
        private void TbxStart12_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Returns while another sync is writing text, which includes the writes this handler
            // itself triggers.
            if (isUpdating) return;
            // Five characters is the length of "hh:mm", so partial typing shows no error until a
            // full value is present.
            if (((TextBox)sender).Text.Length >= 5)
            {
                try
                {
                    isUpdating = true;
                    SyncStartTime12To24();
                }
                finally
                {
                    // Reset in finally so that an exception other than FormatException does not
                    // leave every handler blocked.
                    isUpdating = false;
                }
            }
        }

        /// <summary>
        /// 结束12小时制文字切换调用
        /// </summary>
        private void TbxEnd12_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (isUpdating) return;
            if (((TextBox)sender).Text.Length >= 5)
            {
                try
                {
                    isUpdating = true;
                    SyncEndTime12To24();
                }
                finally
                {
                    isUpdating = false;
                }
            }
        }

        /// <summary>
        /// 開始24小時制文字切換調用
        /// </summary>
        private void TbxStart24_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (isUpdating) return;
            if (((TextBox)sender).Text.Length >= 5)
            {
                try
                {
                    isUpdating = true;
                    // Runs the 24-to-12 conversion, which in turn rewrites this box with the same
                    // value while isUpdating is still true.
                    ValidateAndDatepickerEnd();
                }
                finally
                {
                    isUpdating = false;
                }
            }
        }

        /// <summary>
        /// 結束24小時制文字切換調用
        /// </summary>
        private void TbxEnd24_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (isUpdating) return;
            if (((TextBox)sender).Text.Length >= 5)
            {
                try
                {
                    isUpdating = true;
                    // The end-box counterpart of the start 24-hour handler.
                    ValidateAndDatepicker24End();
                }
                finally
                {
                    isUpdating = false;
                }
            }
        }

        /// <summary>
        /// 確認
        /// </summary>
        private void BtInput_OnClick(object sender, RoutedEventArgs e)
        {
            // The flag reflects the most recent sync, not a fresh check of all four boxes.
            if (TimeCorrect)
            {
                // For example, the label "PM" and the text "01:05" give "PM01:05".
                StartTime12 = $"{ToggleAmPmStart.Content}{TextBoxTimeStart12.Text}";
                EndTime12 = $"{ToggleAmPmEnd.Content}{TextBoxTimeEnd12.Text}";
                StartTime24 = TextBoxTimeStart24.Text;
                EndTime24 = TextBoxTimeEnd24.Text;
                CloseWindow(true);
            }
            else
            {
                WarningTips.Text = "时间在 24 小时制无法对应";
            }
        }

        /// <summary>
        /// 退出
        /// </summary>
        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            // Cancel reports false through the callback and does not assign the four time
            // properties.
            CloseWindow(false);
        }
    }
}
