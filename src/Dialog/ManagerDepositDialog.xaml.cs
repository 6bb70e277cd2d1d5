/*
 * A WPF dialog for depositing an amount to a manager. It shows the manager's id, name and mileage,
 * and offers two mutually exclusive toggles for the deposit type. It also checks that the amount
 * is an integer before asking for confirmation. A confirmed deposit goes to
 * MainWindow.dbManager.Manager.ManagerSaveMoney, and a success message then closes the dialog with
 * true through OnClosed.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AccompanyPC.Models;

namespace AccompanyPC.Dialog;

public partial class ManagerDepositDialog
{
    public ManagerDepositDialog(Window owner, ACCoManager managerInfo)
    {
        InitializeComponent();
        Owner = owner;
        Topmost = true;
        InitializeData(managerInfo);
    }

    public Action<bool?> ResultCallback { get; set; }

    /// <summary>
    /// All closing paths end here: the owner is re-enabled, and ResultCallback runs before Close,
    /// so the callback still sees an open window.
    /// </summary>
    private void OnClosed(bool? result)
    {
        if (Owner != null)
            Owner.IsEnabled = true;
        ResultCallback?.Invoke(result);
        Close();
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove throws if the left button is no longer pressed, so any exception is ignored.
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
        OnClosed(false);
    }

    private void InitializeData(ACCoManager managerInfo)
    {
        TbId.Text = managerInfo.manager_id.ToString();
        TbName.Text = managerInfo.name;

        // Passing TbReplenishGift as sender selects the gift option by default; the null event
        // args are never read.
        ToggleButton_OnClick(TbReplenishGift, null);

        TbMileage.Text = managerInfo.Mileage;
    }

    private void ToggleButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (sender is not ToggleButton btn) return;
        // Matching by Name makes the two toggles act as a radio pair, and clicking the checked one
        // leaves it checked.
        TbReplenishGift.IsChecked = TbReplenishGift.Name == btn.Name;
        TbReplenishMoney.IsChecked = TbReplenishMoney.Name == btn.Name;
    }

    private void BtConfirm_OnClick(object sender, RoutedEventArgs e)
    {
        // Two fixed text fragments are removed, so "100元" becomes "100"; empty, non-numeric or
        // out-of-range text shows a prompt and stops.
        var num = TbMoney.Text.Replace("充值金额", "").Replace("元", "");
        if (string.IsNullOrEmpty(num) || !int.TryParse(num, out _))
        {
            new ShowInfoDialog(this, "提示", "请输入充值金额", "确定", true, "取消").Show();
            return;
        }

        BtConfirmTask();
    }

    private async void BtConfirmTask()
    {
        await Task.Delay(20);

        var id = int.Parse(TbId.Text);
        // The gift toggle maps to type 1 and the money toggle maps to 0.
        var type = TbReplenishGift.IsChecked == true ? 1 : 0;
        var money = int.Parse(TbMoney.Text.Replace("充值金额", "").Replace("元", ""));
        var remark = TbRemark.Text.Trim();

        new ShowInfoDialog(this, "提示", $"充值总金额为 {money:D} 金币\n确认充值吗？", "确定", true, "取消")
        {
            ResultCallback = b =>
            {
                if (b == true)
                {
                    // The save runs only on a true confirmation, and a failure shows its message
                    // and leaves this dialog open.
                    var result = MainWindow.dbManager.Manager.ManagerSaveMoney(id, type, money, remark);
                    if (result.result)
                        ManagerSaveMoneyDone(result.msg ?? "");
                    else
                        new ShowInfoDialog(this, "提示", result.msg ?? "", "确定", true, "取消").Show();
                }
            }
        }.Show();
    }

    private async void ManagerSaveMoneyDone(string msg)
    {
        await Task.Delay(20);
        new ShowInfoDialog(this, "成功", msg ?? "", "确定", true, "取消")
        {
            // However the success dialog is dismissed, this dialog closes with true.
            ResultCallback = _ => { OnClosed(true); }
        }.Show();
    }

    private void BtCancel_OnClick(object sender, RoutedEventArgs e)
    {
        OnClosed(false);
    }

    // 添加输入验证事件处理方法
    private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Each typed chunk must parse as an int, which blocks letters and symbols.
        e.Handled = !int.TryParse(e.Text, out _);
    }
}
