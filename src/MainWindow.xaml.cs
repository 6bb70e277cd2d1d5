using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AccompanyPC.Models;
using AccompanyPC.Sql;

namespace AccompanyPC
{
    /// <summary>
    /// 로그인 후의 메인 창: 상단 메뉴와 화면(Page)을 담는 프레임
    /// </summary>
    public partial class MainWindow : Window
    {
        public static DBManager dbManager = new DBManager();
        public static SettingValue settingValue = new SettingValue();
        public static bool developMode = false;
        public static List<CommonCode> _commonCodes = new List<CommonCode>();
        public static ResentData resentData = new ResentData();

        // 메뉴 Tag 별로 한 번 만든 화면을 다시 보여준다.
        private readonly Dictionary<string, object> _pages = new Dictionary<string, object>();

        public MainWindow()
        {
            InitializeComponent();
            _commonCodes = dbManager.SQL.GetCodeList();
        }

        /// <summary>
        /// 화면의 대화상자가 열려 있는 동안 메인 메뉴를 끄고 켠다.
        /// </summary>
        public void MainMenuSetEnable(bool enable)
        {
            MainMenu.IsEnabled = enable;
        }

        /// <summary>
        /// 대화상자를 메인 창 왼쪽 위에서 (dx, dy) 만큼 떨어진 곳에 놓는다.
        /// </summary>
        public static void StartLocation(Window dialog, int dx, int dy)
        {
            MainWindow main = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (main == null) return;
            dialog.Left = main.Left + dx;
            dialog.Top = main.Top + dy;
        }

        private void MainMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!(e.OriginalSource is MenuItem item) || item.Tag == null) return;
            string tag = item.Tag.ToString();
            if (tag == "Exit")
            {
                Application.Current.Shutdown();
                return;
            }
            if (!_pages.TryGetValue(tag, out object content))
            {
                content = CreateContent(tag);
                if (content != null) _pages[tag] = content;
            }
            if (content != null) MainFrame.Content = content;
        }

        /// <summary>
        /// 메뉴 Tag 에 해당하는 화면을 만든다. 대화상자는 열고 null 을 돌려준다.
        /// </summary>
        private object CreateContent(string tag)
        {
            switch (tag)
            {
                case "Users": return new Pages.UsersPage();
                case "MyInfo": new Dialog.MyInfoDialog(this).Show(); return null;
                case "PasswordChange": new Dialog.PasswordChangeDialog { Owner = this }.Show(); return null;
                case "UserMemo": new Dialog.UserMemoDialog(this, DateTime.Today.ToString("yyyy-MM-dd")).Show(); return null;
                case "Guest": return new Pages.GuestPage();
                case "OrderPage": return new Pages.OrderPage();
                case "Company": return new Pages.CompanyPage();
                default:
                    return null;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
