/*
 * Shows one manager's account book for the manager and date range held by the parent tab, filtered
 * by eight checkboxes. The query runs on page load, when the parent tab raises OnDataChanged, and
 * on the search button. All three paths call LoadData with Config.DevMode as the flag that decides
 * whether a missing manager is reported.
 */
using System.Windows;
using System.Windows.Controls;
using AccompanyPC.Dialog;

namespace AccompanyPC.Pages.ManagerCalculateTabs
{
    public partial class IndividualAccountBook : Page
    {
        private ManagerCalcTab tab;
        public IndividualAccountBook(ManagerCalcTab parentTab)
        {
            // From here on, every change the parent tab reports reloads this page's grid.
            parentTab.OnDataChanged += ParentTab_OnDataChanged;
            tab = parentTab;
            InitializeComponent();
            Loaded += Mg_Loaded;
        }

        private void Mg_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData(Config.DevMode);
        }

        private void LoadData(bool needRingBell = false)
        {
            // The selection is read from the parent tab's shared mgSelectData each time, so all
            // three callers query the same current values.
            var id = tab.mgSelectData.ManagerId;
            var start = tab.mgSelectData.StartDt;
            var end = tab.mgSelectData.EndDt;

            if (id == 0)
            {
                // A zero manager id always stops the query; the prompt shows only when needRingBell is true.
                if (needRingBell)
                {
                    new ShowInfoDialog(Strings.DialogLangNotify, Strings.SelectManagerFirst, Strings.ButtonOk,
                        Config.DevMode, "400").Show();
                }
                return;
            }

            // Unlike a missing manager, a missing date always shows the prompt, whatever
            // needRingBell is.
            if (start == "" || end == "")
            {
                new ShowInfoDialog(Strings.DialogLangNotify, Strings.SelectDateFirst, Strings.ButtonOk, Config.DevMode,
                    "400").Show();
                return;
            }
            // An unchecked or indeterminate (null) checkbox counts as false, so that entry type is
            // not requested.
            var bIncome = CbIncome.IsChecked ?? false;
            var bExpense = CbExpense.IsChecked ?? false;
            var bOrderRevenue = CbOrderRevenue.IsChecked ?? false;
            var bOrderRefund = CbOrderRefund.IsChecked ?? false;
            var bTopup = cbTopup.IsChecked ?? false;
            var bAdjust = cbAdjust.IsChecked ?? false;
            var bCalcApplication = cbCalcApplication.IsChecked ?? false;
            var bCalcProcessed = cbCalcProcessed.IsChecked ?? false;
            
            var data = MainWindow.dbManager.Manager.GetReportManagerIndividualAccountBook(id, start, end,bIncome,bExpense,bOrderRevenue,bOrderRefund,bTopup,bAdjust,bCalcApplication,bCalcProcessed);
            // The grid's source is replaced on each run, so the previous result is dropped.
            DgManagerCalculateIndividualAccountBook.ItemsSource = data;
        }

        /// <summary>
        /// The data argument is ignored. LoadData rereads tab.mgSelectData instead.
        /// </summary>
        private void ParentTab_OnDataChanged(MgSelectData data)
        {
            LoadData(Config.DevMode);
        }

        private void BtSearch_OnClick(object sender, RoutedEventArgs e)
        {
            LoadData(Config.DevMode);
        }
    }
}
