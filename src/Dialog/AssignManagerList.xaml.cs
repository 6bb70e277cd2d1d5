using System;
using System.Windows;
using AccompanyPC.Models;

namespace AccompanyPC.Dialog
{
    /// <summary>
    /// 배정할 매니저를 고르는 창: 고른 매니저는 SelectedManager, 결과는 ResultCallback(true)
    /// </summary>
    public partial class AssignManagerList : Window
    {
        public Action<bool?> ResultCallback { get; set; }
        public ACCoManagerAssign SelectedManager { get; private set; }

        public AssignManagerList(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            // The list is loaded once, when the dialog is created, and is never refreshed.
            DgManagers.ItemsSource = MainWindow.dbManager.Manager.GetManagerAssignList();
        }

        private void BtAssign_OnClick(object sender, RoutedEventArgs e)
        {
            // With no row selected, the dialog stays open and no callback runs.
            if (!(DgManagers.SelectedItem is ACCoManagerAssign manager))
                return;
            SelectedManager = manager;
            CloseDialog(true);
        }

        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            CloseDialog(false);
        }

        private void CloseDialog(bool result)
        {
            // The callback runs before Close, so handlers run while this window is still open.
            ResultCallback?.Invoke(result);
            Close();
        }
    }
}
