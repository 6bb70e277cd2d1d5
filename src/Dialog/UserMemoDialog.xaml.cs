/*
 * Shows a draggable, always-on-top window for writing a new memo for a date or editing an existing
 * one, then saves it through the database manager. The constructor sets the mode: the date
 * constructor leaves the memo id at its default of 0, while the MemoData constructor loads the id,
 * date and texts and disables the owner. Every exit goes through setDialogResult, which re-enables
 * the owner, reports the result to ResultCallback and then closes the window.
 */
using AccompanyPC.Models;
using System;
using System.Windows;
using System.Windows.Input;

namespace AccompanyPC.Dialog
{
    /// <summary>
    /// UserMemoDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UserMemoDialog : Window
    {
        /// <summary>
        /// Stays 0 for a new memo, and the unchanged-edit shortcut below runs only when it is above
        /// 0.
        /// </summary>
        private int m_nMemoid;
        private string m_strSelectDate = "";
        /// <summary>
        /// Holds the original title and contents, which are compared against the text boxes to
        /// detect an edit that changed nothing.
        /// </summary>
        private string m_strMemoOldTitle = "";
        private string m_strMemoOldContents = "";

        public UserMemoDialog(Window owner, string _selectDate)
        {
            InitializeComponent();

            this.Owner = owner;
            this.Topmost = true;
            m_strSelectDate = _selectDate;
        }
        public UserMemoDialog(Window owner, MemoData _memoData)
        {
            InitializeComponent();
            this.Owner = owner;
            this.Owner.IsEnabled = false;
            this.Topmost = true;
            m_nMemoid = _memoData.Id;
            m_strSelectDate = _memoData.Date;
            this.TBox_Title.Text = _memoData.Title;
            m_strMemoOldTitle = _memoData.Title;
            this.TBox_Contents.Text = _memoData.Contents;
            m_strMemoOldContents = _memoData.Contents;
            this.BtMemoReg.Content = "수정";
        }

        #region DialogResultEvent

        public Action<bool?> ResultCallback { get; set; }

        /// <summary>
        /// Re-enabling the owner here undoes the disable in the editing constructor, and the
        /// callback runs before the window closes.
        /// </summary>
        private void setDialogResult(bool? a)
        {
            if (Owner != null)
                Owner.IsEnabled = true;

            ResultCallback?.Invoke(a);

            Close();
        }
        #endregion

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    // Any exception from DragMove is swallowed, so a failed drag leaves the window
                    // where it is.
                    DragMove();
                }
                catch (Exception)
                {
                }
            }
        }

        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            setDialogResult(false);
        }

        private void BtMemoReg_OnClick(object sender, RoutedEventArgs e)
        {
            // Only spaces are stripped for the emptiness test, so a title made only of tabs or
            // line breaks still passes.
            if (String.IsNullOrEmpty(this.TBox_Title.Text) || String.IsNullOrEmpty(this.TBox_Title.Text.Replace(" ", "")))
            {
                (new ShowInfoDialog(this, "정보", "메모의 제목을 입력해 주세요.", "확인", false, "Warning")).Show();
                return;
            }
            if (String.IsNullOrEmpty(this.TBox_Contents.Text) || String.IsNullOrEmpty(this.TBox_Contents.Text.Replace(" ", "")))
            {
                (new ShowInfoDialog(this, "정보", "메모의 내용을 입력해 주세요.", "확인", false, "Warning")).Show();
                return;
            }

            // The text is compared untrimmed, so changing "Memo" to "Memo " counts as an edit and
            // is saved, trimmed, as "Memo" again.
            if (m_nMemoid > 0)
                if (TBox_Contents.Text == m_strMemoOldContents)
                    if (TBox_Title.Text == m_strMemoOldTitle)
                    {
                        this.setDialogResult(true);
                        return;
                    }

            MemoData memoData = new MemoData();
            memoData.Id = m_nMemoid;
            memoData.Date = m_strSelectDate;
            memoData.CoId = GlobalCommon.companyData.Id;
            memoData.Title = this.TBox_Title.Text.Trim();
            memoData.Contents = this.TBox_Contents.Text.Trim();
            // The window closes only after the user confirms the success message. On failure it
            // stays open with its text kept for another try.
            if (MainWindow.dbManager.SQL.MemoReg(memoData).result)
            {
                (new ShowInfoDialog(this, "정보", "메모 등록이 완료 되었습니다.", "확인", true, "Warning") { ResultCallback = (bool? a) => { if (a == true) { setDialogResult(true); } } }).Show();
            }
            else
            {
                (new ShowInfoDialog(this, "정보", "메모 등록이 실패 되었습니다.", "확인", false, "Warning")).Show();
            }
        }

    }
}
