/*
 * Dialog for editing four credential values: app id, API key, secret key and production id. The
 * constructor fills the text boxes from stored values through I.TY, using a matching "_Default"
 * entry when a stored value is empty. Registration checks the fields in order, saves the trimmed
 * values and, once the confirmation box returns true, closes with true. Every close path
 * re-enables the owner and passes its result to ResultCallback.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;


namespace AccompanyPC.Dialog
{
    public partial class MSP_SettingDialog
    {
        /// <summary>
        /// A null owner is allowed; the dialog then simply has no Owner.
        /// </summary>
        public MSP_SettingDialog(Window owner)
        {
            InitializeComponent();

            if (owner != null)
            {
                Owner = owner;
            }

            Topmost = true;

            // Runs after InitializeComponent because it writes to the named text boxes that call
            // creates.
            LoadSetting();
        }


        /// <summary>
        /// Receives true after a confirmed registration and null from the close button.
        /// </summary>
        public Action<bool?> ResultCallback { get; set; }

        /// <summary>
        /// The owner is re-enabled before the callback runs; this.Close() then calls the
        /// parameterless Window.Close, not this overload.
        /// </summary>
        private void Close(bool? isSuccess)
        {
            if (Owner != null)
            {
                Owner.IsEnabled = true;
            }

            ResultCallback?.Invoke(isSuccess);

            this.Close();
        }


        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    // DragMove throws InvalidOperationException when the left button is no longer
                    // pressed, so the exception is swallowed.
                    this.DragMove();
                }
                catch (Exception) { }
            }
        }


        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close(null);
        }


        #region ********** 授权参数 **********

        /// <summary>
        /// Only an exactly empty stored string triggers the default. A whitespace-only value is
        /// shown as it is.
        /// </summary>
        private void LoadSetting()
        {
            string tAppId = I.TY.GetLanguage("MSP_Setting_AppId", "");
            TbAppId.CText = tAppId.Equals("") ? I.TY.GetDefault("MSP_Setting_AppId_Default") : tAppId;

            string tApiKey = I.TY.GetLanguage("MSP_Setting_ApiKey", "");
            TbApiKey.CText = tApiKey.Equals("") ? I.TY.GetDefault("MSP_Setting_ApiKey_Default") : tApiKey;

            string tSecretKey = I.TY.GetLanguage("MSP_Setting_SecretKey", "");
            TbSecretKey.CText = tSecretKey.Equals("") ? I.TY.GetDefault("MSP_Setting_SecretKey_Default") : tSecretKey;

            string tProductionId = I.TY.GetLanguage("MSP_Setting_ProductionId", "");
            TbProductionId.CText = tProductionId.Equals("") ? I.TY.GetDefault("MSP_Setting_ProductionId_Default") : tProductionId;
        }

        #endregion


        #region ********** 授权登记 **********

        private void Registration_OnClick(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text counts as blank. Only the first blank field is reported, with
            // content codes "2" to "5", and nothing is saved.
            if (TbAppId.CText.Trim().Length == 0)
            {
                new ShowInfoDialog(this, I.TY.GetShowTitle(9), I.TY.GetShowContent(9, "2"), I.TY.GetShowOk(), true, I.TY.GetShowType(0)) { ResultCallback = res => { if (res == true) TbAppId.Focus(); } }.Show();
                return;
            }
            else if (TbApiKey.CText.Trim().Length == 0)
            {
                new ShowInfoDialog(this, I.TY.GetShowTitle(9), I.TY.GetShowContent(9, "3"), I.TY.GetShowOk(), true, I.TY.GetShowType(0)) { ResultCallback = res => { if (res == true) TbApiKey.Focus(); } }.Show();
                return;
            }
            else if (TbSecretKey.CText.Trim().Length == 0)
            {
                new ShowInfoDialog(this, I.TY.GetShowTitle(9), I.TY.GetShowContent(9, "4"), I.TY.GetShowOk(), true, I.TY.GetShowType(0)) { ResultCallback = res => { if (res == true) TbSecretKey.Focus(); } }.Show();
                return;
            }
            else if (TbProductionId.CText.Trim().Length == 0)
            {
                new ShowInfoDialog(this, I.TY.GetShowTitle(9), I.TY.GetShowContent(9, "5"), I.TY.GetShowOk(), true, I.TY.GetShowType(0)) { ResultCallback = res => { if (res == true) TbProductionId.Focus(); } }.Show();
                return;
            }

            // Values are stored trimmed, so a later LoadSetting shows them without surrounding
            // spaces.
            I.TY.SetLanguage("MSP_Setting_AppId", TbAppId.CText.Trim());
            I.TY.SetLanguage("MSP_Setting_ApiKey", TbApiKey.CText.Trim());
            I.TY.SetLanguage("MSP_Setting_SecretKey", TbSecretKey.CText.Trim());
            I.TY.SetLanguage("MSP_Setting_ProductionId", TbProductionId.CText.Trim());

            // If the box returns anything but true, the values stay saved but this dialog stays
            // open.
            new ShowInfoDialog(this, I.TY.GetShowTitle(9), I.TY.GetShowContent(9, "6"), I.TY.GetShowOk(), true, I.TY.GetShowType(0)) { ResultCallback = res => { if (res == true) Close(true); } }.Show();
        }

        #endregion
    }
}
