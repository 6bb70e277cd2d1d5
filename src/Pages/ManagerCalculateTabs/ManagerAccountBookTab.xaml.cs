/*
 * Shows the account book for a date range picked in two date pickers, filtered by ten checkboxes.
 * Both pickers start at today, and the constructor runs the query once, so the grid is filled on
 * creation. The search button reruns the query with the current picks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AccompanyPC.Dialog;

namespace AccompanyPC.Pages.ManagerCalculateTabs
{
    public partial class ManagerAccountBookTab : Page
    {
        public ManagerAccountBookTab()
        {
            InitializeComponent();
            DpStart.SelectedDate = DateTime.Today;
            DpEnd.SelectedDate = DateTime.Today;
            LoadData();
        }

        private void BtSearch_OnClick(object sender, RoutedEventArgs e)
        {
            LoadData();
        }
        
        private void LoadData()
        {
            // A cleared picker yields null here, which the check below treats like an empty
            // string.
            string start = DpStart.SelectedDate?.ToString("yyyy-MM-dd");
            string end = DpEnd.SelectedDate?.ToString("yyyy-MM-dd");

            if (string.IsNullOrEmpty(start) || string.IsNullOrEmpty(end))
            {
                new ShowInfoDialog(Strings.DialogLangNotify, Strings.SelectDateFirst, Strings.ButtonOk, Config.DevMode,
                    "400").Show();
                return;
            }
            
            // A fixed id of 0 is passed, since this page has no manager selection.
            int id = 0;
            var bIncome = cbIncome.IsChecked ?? false;
            var bExpense = cbExpense.IsChecked ?? false;
            var bOrderRevenue = cbOrderRevenue.IsChecked ?? false;
            var bOrderRefund = cbOrderRefund.IsChecked ?? false;
            var bTopup = cbTopup.IsChecked ?? false;
            var bAdjust = cbAdjust.IsChecked ?? false;
            var bCalcApplication = cbCalcApplication.IsChecked ?? false;
            var bCalcProcessed = cbCalcProcessed.IsChecked ?? false;
            // These two goal filters are extra to the eight shared with the single-manager page.
            var bGoalRevenue = cbGoalRevenue.IsChecked ?? false;
            var bGoalFlow = cbGoalFlow.IsChecked ?? false;
            // The argument order differs from the single-manager query: the dates come before the
            // id.
            var data = MainWindow.dbManager.Manager.GetReportManagerAllAccountBook(start, end, id, bIncome, bExpense, bOrderRevenue
            , bOrderRefund, bTopup, bAdjust,bCalcApplication,
                bCalcProcessed,bGoalRevenue,bGoalFlow);
            DgAccountBook.ItemsSource = data;
        }
    }
}
