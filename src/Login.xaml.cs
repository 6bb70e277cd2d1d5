/*
 * Runs the login window: the constructor checks the running version against the one the users
 * repository reports, offers to download and start an updater, and restores the remembered account
 * ID. The login handler validates the input, calls UsersRepo.GetLogin, then reads the user that
 * SessionManager holds under "userSession" to decide whether to open MainWindow. Remembered-ID
 * settings are read at startup and written back only after an active user logs in. Any failure
 * during startup shows the error and shuts the application down once the dialog is dismissed.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using AccompanyPC.Class;
using AccompanyPC.Dialog;
using AccompanyPC.Sql;
using System.Deployment.Application;

namespace AccompanyPC {
    public partial class Login : Window {
        /// <summary>
        /// Created in the constructor and used both for the version query and for login; if its
        /// construction throws, the catch block ends the application.
        /// </summary>
        private UsersRepo usersRepo;


        public Login() {
            InitializeComponent();

            // 檢查啟動版本
            try {
                usersRepo = new UsersRepo();
                CheckBox1.IsChecked = FileSettingUtility.ReadBoolean("Setup", "RememberID");

                // 獲取資訊，設定啟動版本
                string appVersion = GetAppVersion();
                Console.WriteLine($"應用版本: {appVersion}");
                // Any exception here, such as a failed connection, skips the rest of setup and
                // goes to the catch block.
                string latestVersion = usersRepo.getVersion().ToString();


                VersionInfoTextBlock.Text = $"目前版本：{appVersion}  (最新版本：{latestVersion}";

                // 檢查是否需要更新
                if (latestVersion != new Version(appVersion).Revision.ToString()) {
                    string updateUrl = "";
                    if (updateUrl == "") {
                        // The dialog is modeless, so the constructor carries on while the prompt
                        // waits for an answer.
                        new ShowInfoDialog(this, "檢測到你目前的版本", $"你目前的版本: {latestVersion}，找到最新版本! 請更新。", "確定", true, "Information") {
                            ResultCallback = result => {
                                if (result == true) {
                                    string url = $"https://updates.example/accompany/update.php?v={latestVersion}";

                                    string fileName;
                                    DateTime dateTime = DateTime.Now;
                                    // The 14-digit timestamp gives each downloaded updater a
                                    // distinct file name, saved relative to the current working
                                    // directory.
                                    fileName = dateTime.ToString("yyyyMMddHHmmss");
                                    string updaterFileName = "Updater_"+fileName+ ".exe";

                                    using (var client = new System.Net.WebClient()) {
                                        // Download the file
                                        try {
                                            // The download runs synchronously inside the callback,
                                            // and the updater starts only if it succeeds.
                                            client.DownloadFile(url, updaterFileName);
                                            // Start the file
                                            System.Diagnostics.Process.Start(updaterFileName);
                                        } catch (Exception ex) {
                                            // ShowDialog blocks until this error is dismissed, and
                                            // then the shutdown below still runs.
                                            new ShowInfoDialog("檢測到你目前的版本", $"無法下載最新版本: {ex.Message}", "確定", true, "Information").ShowDialog();
                                        }
                                    }
                                    // 結束目前應用程式
                                    Application.Current.Shutdown();
                                } else {
                                    // Any result other than true, including declining, lands here
                                    // and leaves the application running.
                                    MessageBox.Show("撈取最新版本資料發生問題，請連絡管理員");
                                }
                            }
                        }.Show();
                    }
                    
                }

                // Clears any earlier session so that LoginButton_Click only ever reads the user
                // stored by the current login attempt.
                SessionManager.RemoveSession("userSession");
                // 紀錄備註
                if (CheckBox1.IsChecked.Value) {
                    TextID.Text = FileSettingUtility.ReadSetting("Setup", "LastID", "");    
                } else {
                    FileSettingUtility.WriteSetting("Setup", "LastID", "");
                    TextID.Text = "";
                }

                // One-shot timer, since the period is Timeout.Infinite, that fires after 100 ms on
                // a thread-pool thread; Dispatcher.Invoke moves the focus change onto the UI
                // thread.
                var timer = new Timer(
                    new TimerCallback(_ => {
                        Dispatcher.Invoke(() => {
                            if (TextID.Text.Trim().Length > 0) {
                                TextPW.Focus();
                            } else {
                                TextID.Focus();
                            }
                        });
                    }), null, 100, Timeout.Infinite);

            } catch (Exception ex) {
                // Covers every startup failure; closing this dialog in any way shuts down the
                // application.
                new ShowInfoDialog(this, "錯誤", $"無法連線: {ex.ToString()}", "確定", true, "Information") {
                    ResultCallback = result => {
                        Application.Current.Shutdown();
                    }
                }.Show();
            }
        }

        public string GetAppVersion() {
            if (ApplicationDeployment.IsNetworkDeployed) {
                // 運行時從ClickOnce獲取版本
                return ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            } else {
                // 開發環境或非ClickOnce部署時
                return GetLocalAssemblyVersion();
            }
        }
        private string GetLocalAssemblyVersion() {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return version?.ToString() ?? "1.0.0.0";
        }
        private void HintID_MouseDown(object sender, MouseButtonEventArgs e) {
            TextID.Focus();
        }

        private void TextID_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            // The placeholder hint shows only while the ID box is empty; the password handler
            // below follows the same rule.
            if (!string.IsNullOrEmpty(TextID.Text) && TextID.Text.Length > 0) {
                hintID.Visibility = Visibility.Hidden;
            } else {
                hintID.Visibility = Visibility.Visible;
            }
        }

        private void HintPW_MouseDown(object sender, MouseButtonEventArgs e) {
            TextPW.Focus();
        }

        private void TextPW_PasswordChanged(object sender, RoutedEventArgs e) {
            if (!string.IsNullOrEmpty(TextPW.Password) && TextPW.Password.Length > 0) {
                hintPW.Visibility = Visibility.Hidden;
            } else {
                hintPW.Visibility = Visibility.Visible;
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) {
                try {
                    DragMove();
                } catch (Exception ex) {
                    // 如果在启动过程中視窗未初始化完成，可能會拋出異常，這裡可以忽略或根據需要进行处理
                }
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e) {
            // Marks the event handled so it stops bubbling up to handlers higher in the element
            // tree, such as the window's drag handler.
            e.Handled = true;
        }

        private void Close_MouseUp(object sender, MouseButtonEventArgs e) {
            e.Handled = true;
            Application.Current.Shutdown();
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e) {
            if (string.IsNullOrEmpty(TextID.Text)) {
                new ShowInfoDialog("資訊", "請輸入帳號", "確定", true, "Information").Show();
                TextID.Focus();
                return;
            }

            if (string.IsNullOrEmpty(TextPW.Password)) {
                new ShowInfoDialog("資訊", "請輸入密碼", "確定", true, "Information").Show();
                TextPW.Focus();
                return;
            }

            // On success this relies on GetLogin having stored the user under "userSession"; on
            // failure that session may instead carry the SQL message.
            if (usersRepo.GetLogin(TextID.Text, TextPW.Password)) {
                // Login Success
                var user = SessionManager.GetSession("userSession");

                // 紀錄備註
                if (user.state_name == "啟用") {
                    // The remember flag and last ID are saved only after an active user logs in,
                    // so a failed or inactive login leaves the stored settings untouched.
                    FileSettingUtility.WriteBooleanSetting("Setup", "RememberID", CheckBox1.IsChecked.Value);
                    if ((bool)CheckBox1.IsChecked) {
                        FileSettingUtility.WriteSetting("Setup", "LastID", TextID.Text);
                    } else {
                        FileSettingUtility.WriteSetting("Setup", "LastID", "");
                    }
                    new MainWindow { Owner = this }.Show();
                    // The login window is hidden rather than closed, so it stays the Owner of
                    // MainWindow.
                    this.Hide();
                } else {
                    // The user's state name goes inside the brackets so the dialog shows why the
                    // login was refused.
                    string msg = "帳蕃使用者狀態 ";
                    msg += $"【 {user.state_name} 】";
                    msg += "退出，請聯繫管理員";
                    new ShowInfoDialog("資訊", msg, "確定", true, "Information").Show();
                }
            } else {
                // Login Failed
                var session = SessionManager.GetSession("userSession");
                // Uses the session's sql_msg when a session exists and the generic failure text
                // when none does.
                new ShowInfoDialog(this, "資訊", session != null ? session.sql_msg : "登入失敗", "確定", true, "Information").Show();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            Application.Current.Shutdown();
        }

        private void TextPW_OnKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                // Enter in the password box runs the same checks as the button; the handler
                // ignores its null arguments.
                LoginButton_Click(null, null);
            }
        }

        private void TextID_OnKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                // Enter in the ID box only moves the focus on to the password box and does not
                // submit.
                TextPW.Focus();
            }
        }

        private void BtNewUser_Click(object sender, RoutedEventArgs e) {
            // Opens a modeless registration dialog owned by this window; its result does not
            // change the login form.
            new NewUserDialog(this) { ResultCallback = result => { bool v; if (result != null) { v = result.sql_result; } } }.Show();
        }

        private void BtMSP_setting_Click(object sender, RoutedEventArgs e) {
            // The settings dialog is modeless, and nothing here runs when it returns a result.
            new MSP_SettingDialog(this) { ResultCallback = result => {
                } }.Show();
        }
    }
}
