using System.Windows;
using System.Windows.Controls;
using AccompanyPC.Dialog;
using AccompanyPC.Models;

namespace AccompanyPC.Pages.ManagerCalculateTabs
{
    /// <summary>
    /// ManagerMonthAccount.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ManagerMonthAccount : Page
    {
        ManagerCalcTab parentTab;
        public ManagerMonthAccount(ManagerCalcTab parentTab)
        {
            //수거료 계산, 회원별 수거건수, 월간정산 탭에서 기간/담당자 변경시 update함수 실행 이벤트핸들러
            parentTab.OnDataChanged += ParentTab_OnDataChanged;
            this.parentTab = parentTab;
            InitializeComponent();
            //컴포넌트가 로드될때만 실행
            this.Loaded += Mg_Loaded;
        }

        /// <summary>
        /// Loaded can fire again after the first display, so the settlement list is re-queried each
        /// time.
        /// </summary>
        private void Mg_Loaded(object sender, RoutedEventArgs e)
        {
            CheckMngOrder(true);
        }
        void CheckMngOrder(bool load = false)
        {
            int manager = parentTab.mgSelectData.ManagerId;
            string start = parentTab.mgSelectData.StartDt;
            string end = parentTab.mgSelectData.EndDt;
            // The manager is checked before the period, so at most one dialog appears and a
            // missing manager is reported first.
            if (manager == 0)
            {
                //최초로드시는 Return해주고, 탭변경시에는 모달실행 START
                if (load == false)
                {
                    new ShowInfoDialog("담당자", "선택해주세요.", "확인",false,"수거료 계산").Show();
                }
                return;
                //최초로드시는 Return해주고, 탭변경시에는 모달실행 END
            }
            if (start == "" || end == "")
            {
                new ShowInfoDialog("담당자", "기간을 확인해주세요.", "확인",false,"수거료 계산").Show();
                return;
            }

            // Replacing ItemsSource drops the previous rows on every query that gets this far.
            var data = MainWindow.dbManager.Manager.GetReportManagerMonthAccount(manager, start, end);
            dataList.ItemsSource = data;
        }

        /// <summary>
        /// The selection comes from parentTab.mgSelectData, not from obj, so it must be current
        /// when the event fires.
        /// </summary>
        private void ParentTab_OnDataChanged(MgSelectData obj)
        {
            //수거료 계산, 회원별 수거건수, 월간정산 탭에서 기간/담당자 변경시 update함수 실행 이벤트핸들러
            CheckMngOrder();
        }

        private void BtSearch_OnClick(object sender, RoutedEventArgs e)
        {
            CheckMngOrder();
        }
        
    }
}
