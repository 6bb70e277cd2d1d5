using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AccompanyPC.Dialog;
using AccompanyPC.Models;

namespace AccompanyPC.Pages.ManagerCalculateTabs
{
    /// <summary>
    /// ManagerOrderList.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ManagerOrderList : Page
    {
        ManagerCalcTab parentTab;
        public ManagerOrderList(ManagerCalcTab parentTab)
        {
            //수거료 계산, 회원별 수거건수, 월간정산 탭에서 기간/담당자 변경시 update함수 실행 이벤트핸들러
            parentTab.OnDataChanged += ParentTab_OnDataChanged;
            this.parentTab = parentTab;
            InitializeComponent();
            //컴포넌트가 로드될때만 실행
            this.Loaded += Mg_Loaded;
        }

        private void Mg_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again, so orders reload with the current checkbox states each time
            // the page is shown.
            CheckMngOrder(true);
        }
        void CheckMngOrder(bool load = false)
        {
            int manager = parentTab.mgSelectData.ManagerId;
            string start = parentTab.mgSelectData.StartDt;
            string end = parentTab.mgSelectData.EndDt;
            // 0 means no manager is chosen; the warning is suppressed only for the Loaded call.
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

            // IsChecked is bool?, and GetValueOrDefault turns an unset state into false. The boxes
            // are read only here, so ticking one does not refresh the grid until the next search
            // or selection change.
            bool 진행 = _VisitComplete.IsChecked.GetValueOrDefault();
            bool 완료 = _OrderComplete.IsChecked.GetValueOrDefault();
            var data = MainWindow.dbManager.SQL.ReportOrderManager(manager, start, end, 진행, 완료);
            dataList.ItemsSource = data;
        }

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
