/*
 * Shows a guest's previous orders in a data grid, in a window owned by the order input dialog and
 * scaled to match that dialog's Scale. Context-menu items pass the selected order to one of the
 * owner's send methods, chosen by the menu item's Tag number. A snap toggle copies its state to
 * the owner through SetPreviousOrdersSnap, and dragging the window by hand switches snap off
 * first. The close button goes through SetResult, which re-enables the owner, runs ResultCallback
 * and then closes the window.
 */
using AccompanyPC.Common;
using AccompanyPC.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace AccompanyPC.Dialog
{
    /// <summary>
    /// GuestPreviousOrders.xaml 的交互逻辑
    /// </summary>
    public partial class GuestPreviousOrders : Window
    {
        /// <summary>
        /// SetResult invokes this after re-enabling the owner and before Close; the close button
        /// passes true.
        /// </summary>
        public Action<bool?> ResultCallback { get; set; }

        private OrderInputDialog orderInputDialog;
        /// <summary>
        /// Starts false and is kept in step with the toggle button and with the owner's snap
        /// setting.
        /// </summary>
        private bool snap = false;

        /// <summary>
        /// 初始化
        /// </summary>
        public GuestPreviousOrders(OrderInputDialog _orderInputDialog,  List<ACCoOrder> _orders)
        {
            InitializeComponent();
            // SetResult later sets this owner's IsEnabled back to true.
            Owner = _orderInputDialog;
            orderInputDialog = _orderInputDialog;
            DgPreviousOrders.ItemsSource = _orders;
            TgBtSnap.IsChecked = snap;
            Loaded += Window_Loaded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyScaleTransform();
        }

        /// <summary>
        /// 根据父窗口缩放比例调整当前窗口大小和缩放
        /// </summary>
        private void ApplyScaleTransform()
        {
            double baseWidth = Width;
            double baseHeight = Height;
            // Scales within 0.001 of 1.0 count as unscaled and leave the window as it is. For
            // example, at Scale 1.25 a 600 by 400 window becomes 750 by 500, and the content
            // transform grows by 1.25 both ways to fill it.
            if (Math.Abs(orderInputDialog.Scale - 1.0) > 0.001)
            {
                double scale = orderInputDialog.Scale;
                AC_ScaleTransform.ScaleX = scale;
                AC_ScaleTransform.ScaleY = scale;
                Width = baseWidth * scale;
                Height = baseHeight * scale;
                UseLayoutRounding = true;
                SnapsToDevicePixels = true;
                RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.Fant);
            }
        }


        /// <summary>
        /// 设置结果
        /// </summary>
        /// <param name="result"></param>
        private void SetResult(bool? result)
        {
            // The owner is enabled again before the callback runs, so the callback sees an enabled
            // owner.
            if (Owner != null) { Owner.IsEnabled = true; }
            // 执行回调
            ResultCallback?.Invoke(result);
            Close();
        }

        /// <summary>
        /// 拖动窗口移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    // A manual drag breaks snapping: the flag, the toggle and the owner are all
                    // set to false before the move begins.
                    if (snap)
                    {
                        snap = false;
                        TgBtSnap.IsChecked = snap;
                        orderInputDialog.SetPreviousOrdersSnap(snap);
                    }
                    // DragMove needs the left button held down, which is why only ChangedButton
                    // Left gets here.
                    this.DragMove();
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            SetResult(true);
        }





        /// <summary>
        /// 编辑选项发送信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DgPreviousOrders_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                ACCoOrder selectedItem = dataGrid.SelectedItem as ACCoOrder;
                if (selectedItem != null)
                {

                }
            }
        }

        private void DgPreviousOrders_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            // Hit testing at the click point; a null result means nothing was hit, and the
            // selection is left unchanged.
            var hitTestResult = VisualTreeHelper.HitTest(dataGrid, e.GetPosition(dataGrid));
            if (hitTestResult == null)
                return;

            var dep = hitTestResult.VisualHit;

            // Clicks on a row or a cell keep the normal selection behaviour. Clicks anywhere else
            // in the grid, such as the empty space below the rows, clear SelectedItem.
            if (FindParent<DataGridRow>(dep))
                return;
            if (FindParent<DataGridCell>(dep))
                return;
            dataGrid.SelectedItem = null;
        }

        /// <summary>
        /// Returns true if obj itself or any of its visual ancestors is a T. It returns false once
        /// the walk passes the root.
        /// </summary>
        private bool FindParent<T>(DependencyObject obj) where T : DependencyObject
        {
            while (obj != null)
            {
                if (obj is T)
                    return true;
                obj = VisualTreeHelper.GetParent(obj);
            }

            return false;
        }

        /// <summary>
        /// 保留窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TgBtSnap_OnClick(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) toggle state counts as false.
            snap = TgBtSnap.IsChecked.GetValueOrDefault();
            orderInputDialog.SetPreviousOrdersSnap(snap);
        }

        /// <summary>
        /// MenuItem点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DgPreviousOrders_MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem menuItem)) return;

            // Menu items act on the grid's current selection; with nothing selected they do
            // nothing.
            var coOrder = DgPreviousOrders.SelectedItem as ACCoOrder;
            if (coOrder == null) return;
            // Each menu item's Tag must hold an integer string. Tags 0 to 4 pick a send method on
            // the owning dialog, and any other number falls through to the default case.
            int menuNo = int.Parse(menuItem.Tag.ToString());
            switch (menuNo)
            {
                case 0:

                    orderInputDialog.AccompanyInfoSend(coOrder);

                    break;
                case 1:

                    orderInputDialog.MeetingAddressSend(coOrder);

                    break;
                case 2:

                    orderInputDialog.HospitalAddressSend(coOrder);


                    break;
                case 3:

                    orderInputDialog.ReturnAddressSend(coOrder);

                    break;
                case 4:

                    orderInputDialog.ReturnAllInfoSend(coOrder);

                    break;
                default:

                    // Unassigned menu numbers show a message dialog that includes the item's
                    // Header text.
                    new ShowInfoDialog("操作", $"{menuItem.Header.ToString()}\n开发中", "确定", true, "").Show();

                    break;
            }
        }


    }
}
