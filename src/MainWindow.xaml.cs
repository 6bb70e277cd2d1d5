using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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
            ListenIncomingCalls();
        }

        /// <summary>
        /// 전화 연동 장치의 착신 알림을 기다리다가, 걸려온 전화마다 수배정보 작성 창을 연다.
        /// 장치에 연결할 수 없으면 착신 알림 없이 지낸다.
        /// </summary>
        private void ListenIncomingCalls()
        {
            new Thread(() =>
            {
                try
                {
                    new MSP_Tcp().Listen(new SQLRepo(), data => Dispatcher.Invoke(() => new Dialog.OrderInputDialog(this, data).Show()));
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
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
                case "UserMemo": new Dialog.UserMemoListDialog(this).Show(); return null;
                case "Company": return new Pages.CompanyPage();
                case "Managers": return new Pages.ManagersPage();
                case "Notice": return new Pages.NoticePage();
                case "Guest": return new Pages.GuestPage();
                case "Order": return new Pages.OrderPage();
                case "ManagerCalc": return new Pages.ManagerCalculateTabs.ManagerCalcTab();
                case "ManagerAccountBook": return new Pages.ManagerCalculateTabs.ManagerAccountBookTab();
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
