using AccompanyPC.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AccompanyPC.Dialog
{
    /// <summary>
    /// 메모 메뉴: 고른 날짜의 메모 목록. 여기서 메모를 작성하고(UserMemoDialog), 두 번 눌러 수정하고, 삭제한다.
    /// 목록은 그때마다 다시 읽는다.
    /// </summary>
    public partial class UserMemoListDialog : Window
    {
        public UserMemoListDialog(Window owner)
        {
            InitializeComponent();
            this.Owner = owner;
            // 오늘 날짜로 시작하며, 날짜를 바꾸면 SelectedDateChanged 가 목록을 읽는다.
            DpMemoDate.SelectedDate = DateTime.Today;
        }

        private string SelectedDate => (DpMemoDate.SelectedDate ?? DateTime.Today).ToString("yyyy-MM-dd");

        private void LoadMemoList()
        {
            // 삭제된 메모는 목록에 보이지 않는다.
            DgMemo.ItemsSource = MainWindow.dbManager.SQL.MemoList(SelectedDate).Where(m => !m.IsDelete).ToList();
        }

        private void DpMemoDate_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadMemoList();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    DragMove();
                }
                catch (Exception)
                {
                }
            }
        }

        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtMemoNew_OnClick(object sender, RoutedEventArgs e)
        {
            new UserMemoDialog(this, SelectedDate) { ResultCallback = result => LoadMemoList() }.Show();
        }

        private void DgMemo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DgMemo.SelectedItem is MemoData memo)
            {
                new UserMemoDialog(this, memo) { ResultCallback = result => LoadMemoList() }.Show();
            }
        }

        private void BtMemoDelete_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(DgMemo.SelectedItem is MemoData memo))
            {
                new ShowInfoDialog(this, "정보", "삭제할 메모를 선택해 주세요.", "확인").Show();
                return;
            }
            new ShowInfoDialog(this, "정보", $"[{memo.Title}] 메모를 삭제하시겠습니까?", "확인", true)
            {
                ResultCallback = result =>
                {
                    if (result != true) return;
                    var deleted = MainWindow.dbManager.SQL.MemoDelete(memo.Id);
                    if (!deleted.result)
                    {
                        new ShowInfoDialog(this, "정보", deleted.msg, "확인").Show();
                    }
                    LoadMemoList();
                }
            }.Show();
        }
    }
}
