/*
 * Lets a signed-in user change their password. The current password is checked against the
 * "userSession" session and the new password against its confirmation. After the user confirms,
 * the change is handed to the database manager. On success the session password is updated and the
 * dialog closes through OnDialogResult, which reports true.
 */
using AccompanyPC.Class;
using System;
using System.Windows;
using System.Windows.Input;

namespace AccompanyPC.Dialog
{
    public partial class PasswordChangeDialog : Window
    {
        public PasswordChangeDialog()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Receives true after a successful change, or false when the close button is used.
        /// </summary>
        public Action<bool?> ResultCallback { get; set; }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // 마우스 드래그 시 창 이동
            if (e.ChangedButton == MouseButton.Left)
            {
                // Any exception from DragMove is discarded so a failed drag leaves the window as
                // it is.
                try { DragMove(); } catch (Exception) { }
            }
        }

        // 버튼 클릭에 대한 로직 처리
        private void OnDialogResult(bool? a)
        {
            // 이전 창 활성화
            if (Owner != null)
                Owner.IsEnabled = true;

            // 외부에 전달
            ResultCallback?.Invoke(a);

            // 창 닫기
            Close();
        }

        private void BtPasswordChange_Click(object sender, RoutedEventArgs e)
        {
            var session = SessionManager.GetSession("userSession");
            if (session != null)
            {
                // The current password is checked against the value held in the session, not
                // against the database.
                if (!pwbCurrent.Password.Equals(session.login_pw))
                {
                    new ShowInfoDialog(this, "안내", "현재 비밀번호가 일치하지않습니다.", "확인") { ResultCallback = (a) => { if (a.Value) { pwbCurrent.Focus(); pwbCurrent.SelectAll(); } } }.Show();
                }
                else if (!pwbNew.Password.Equals(pwbNewCheck.Password))
                {
                    new ShowInfoDialog(this, "안내", "변경하실 비밀번호와 비밀번호 확인이 일치하지않습니다.", "확인") { ResultCallback = (a) => { if (a.Value) { pwbNewCheck.Focus(); pwbNewCheck.SelectAll(); } } }.Show();
                }
                else
                {
                    new ShowInfoDialog(this, "안내", "비밀번호를 변경하시겠습니까?", "예", true) { ResultCallback = (a) => { if (a == true) {
                            var msg = MainWindow.dbManager.Users.ChangePassword(session, pwbCurrent.Password, pwbNew.Password, pwbNewCheck.Password);
                            // The session is updated and the dialog closed only when msg.result is
                            // true, and only after this message is dismissed.
                            new ShowInfoDialog(this, "안내", msg.msg, "확인") { ResultCallback = (r) => { if (msg.result) {
                                        // This keeps the session in step, so a later change is
                                        // checked against the new password.
                                        session.login_pw = pwbNewCheck.Password;
                                        OnDialogResult(true);
                                    } } }.Show();
                        } } }.Show();
                }
            }
        }

        private void BtClose_Click(object sender, RoutedEventArgs e)
        {
            OnDialogResult(false);
        }
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it bubbling to Window_MouseDown, so pressing the
            // image does not start a window drag.
            e.Handled = true;
        }
    }
}
