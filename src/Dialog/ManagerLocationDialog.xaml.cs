using System;
using System.Windows;
using System.Windows.Input;

namespace AccompanyPC.Dialog;

/// <summary>
/// 로그인 중인 매니저 전체의 마지막 위치 (ManagerRepo.GetManagerLocationList)
/// </summary>
public partial class ManagerLocationDialog
{
    public ManagerLocationDialog(Window owner)
    {
        InitializeComponent();
        Owner = owner;
        // Stays above other windows.
        Topmost = true;
        // Loaded once; the list does not refresh while the dialog is open.
        DgLocations.ItemsSource = MainWindow.dbManager.Manager.GetManagerLocationList();
    }

    public Action<bool?> ResultCallback { get; set; }

    private void OnClosed(bool? result)
    {
        ResultCallback?.Invoke(result);
        Close();
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove throws when the left button is no longer pressed; that exception is ignored.
        if (e.ChangedButton == MouseButton.Left)
            try
            {
                DragMove();
            }
            catch (Exception)
            {
            }
    }

    private void BtClose_OnClick(object sender, RoutedEventArgs e)
    {
        // Closing always reports true, the only result this dialog gives.
        OnClosed(true);
    }
}
