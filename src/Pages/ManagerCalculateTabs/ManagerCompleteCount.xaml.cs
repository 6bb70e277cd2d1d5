using System.Windows;
using System.Windows.Controls;
using AccompanyPC.Dialog;
using AccompanyPC.Models;

namespace AccompanyPC.Pages.ManagerCalculateTabs
{
    /// <summary>
    /// ManagerCompleteCount.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ManagerCompleteCount : Page
    {
        //ManagerCalcTab 에 이벤트 핸들러를 추가해주고
        ManagerCalcTab parentTab;
        public ManagerCompleteCount(ManagerCalcTab parentTab)
        {
            //수거료 계산, 회원별 수거건수, 월간정산 탭에서 기간/담당자 변경시 update함수 실행 이벤트핸들러
            parentTab.OnDataChanged += ParentTab_OnDataChanged;
            this.parentTab = parentTab;
            InitializeComponent();
            //컴포넌트가 로드될때만 실행
            this.Loaded += Mg_Loaded;
        }

        /// <summary>
        /// Loaded fires again each time the page re-enters the visual tree, so the count is
        /// re-queried whenever this tab is shown again.
        /// </summary>
        private void Mg_Loaded(object sender, RoutedEventArgs e)
        {
            CheckMngOrder(true);
        }
        /// <summary>
        /// With load true, a missing manager returns silently, but a missing period still shows its
        /// dialog. ManagerId 0 means no manager is chosen.
        /// </summary>
        void CheckMngOrder(bool load = false)
        {
            int manager = parentTab.mgSelectData.ManagerId;
            string start = parentTab.mgSelectData.StartDt;
            string end = parentTab.mgSelectData.EndDt;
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

            var data = MainWindow.dbManager.Manager.GetReportManagerCompleteCount(manager, start, end);
            dataList.ItemsSource = data;
        }

        /// <summary>
        /// obj is ignored and the values are re-read from parentTab.mgSelectData, so the tab must
        /// update it before raising the event.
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
