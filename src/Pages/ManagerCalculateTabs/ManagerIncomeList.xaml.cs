using System.Windows;
using System.Windows.Controls;
using AccompanyPC.Dialog;
using AccompanyPC.Models;

namespace AccompanyPC.Pages.ManagerCalculateTabs
{
    /// <summary>
    /// ManagerIncomeList.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ManagerIncomeList : Page
    {
        ManagerCalcTab parentTab;
        public ManagerIncomeList(ManagerCalcTab parentTab)
        {
            //수거료 계산, 회원별 수거건수, 월간정산 탭에서 기간/담당자 변경시 update함수 실행 이벤트핸들러
            parentTab.OnDataChanged += ParentTab_OnDataChanged;
            this.parentTab = parentTab;
            InitializeComponent();
            //컴포넌트가 로드될때만 실행
            this.Loaded += Mg_Loaded;
        }

        /// <summary>
        /// Loaded can fire more than once, so income is reloaded every time the page is shown
        /// again.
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
            // 0 means no manager is chosen; the warning is skipped only on the call made from
            // Loaded.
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
            // Only empty strings count as a missing period; the date strings are passed to the
            // query unchanged.
            if (start == "" || end == "")
            {
                new ShowInfoDialog("담당자", "기간을 확인해주세요.", "확인",false,"수거료 계산").Show();
                return;
            }

            var data = MainWindow.dbManager.Manager.GetReportManagerIncome(manager, start, end);
            dataList.ItemsSource = data;
        }

        /// <summary>
        /// Reads parentTab.mgSelectData instead of obj, so the selection must already be stored
        /// when this runs.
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
