/*
 * Shows orders in the DgOrders grid and keeps them current by polling the database once a second.
 * A DispatcherTimer on the UI thread starts UpdateCarOrders on a pool thread. That method reads
 * orders changed since the last update time it saw and merges them into _carOrders by order_id on
 * the UI thread. The grid is bound to a filtered view of that collection, and the check boxes
 * decide which orders the view shows. Right-click selects a row and shapes its context menu, whose
 * handlers change order state, assign a manager, place calls or open dialogs for the selected
 * order. The timer is stopped and dropped on Unloaded and rebuilt on Loaded.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AccompanyPC.Dialog;
using AccompanyPC.Models;
using AccompanyPC.Sql;

namespace AccompanyPC.Pages
{
    /// <summary>
    /// OrderPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OrderPage : Page
    {
        /// <summary>
        /// Filtered view over _carOrders; the grid is bound to this view rather than to the
        /// collection, so FilterCarOrders decides which orders appear.
        /// </summary>
        private ICollectionView _carOrderView;
        /// <summary>
        /// Null between Unloaded and the next Loaded; MyPage_Loaded checks for null to tell that it
        /// must build a new timer.
        /// </summary>
        private DispatcherTimer _autoUpdateTimer;
        /// <summary>
        /// Set for the span of UpdateCarOrders, so a tick that arrives while a read is still
        /// running starts nothing.
        /// </summary>
        private bool _isBusy = false;
        /// <summary>
        /// Holds every order read so far; it is changed only on the UI thread because the grid's
        /// view listens to it.
        /// </summary>
        private ObservableCollection<ACCoOrder> _carOrders = new ObservableCollection<ACCoOrder>();
        private string _teamName;

        public OrderPage()
        {
            // The menus and check boxes come from XAML, so they must exist before sub-menus are
            // built and check states are set.
            InitializeComponent();
            SetOrderStateUpdateMenu();
            // Setting IsChecked from code does not raise Click, so ToggleButton_OnClick does not
            // try to refresh a view that does not exist yet.
            SetInitialFilterState();

            // 보기(View) 생성 및 필터 지정
            _carOrderView = CollectionViewSource.GetDefaultView(_carOrders);
            // The filter is attached before the first load, so orders added by UpdateCarOrders are
            // filtered as they arrive.
            _carOrderView.Filter = FilterCarOrders;

            DgOrders.ItemsSource = _carOrderView; // 바인딩 연결

            // This first read runs on the UI thread, so its Dispatcher.Invoke executes inline.
            // SetupAutoUpdateTimer then starts a second read on a pool thread, which passes the
            // watermark this first read advanced.
            UpdateCarOrders();
            SetupAutoUpdateTimer();

            // Loaded and Unloaded let the page stop polling while it is off screen and resume when
            // it is shown again.
            this.Loaded += MyPage_Loaded;
            this.Unloaded += MyPage_Unloaded;
        }

        /// <summary>
        /// '배차' 메뉴와 '취소' 메뉴에 하위 항목(상태값)을 동적으로 생성합니다.
        /// </summary>
        private void SetOrderStateUpdateMenu()
        {
            // 1. CommonCode 리스트에서 상태 유형 코드만 필터링
            var orderStateCodes = MainWindow._commonCodes.FindAll(a => a.type == "OS");

            // MainWindow._commonCodes must already be loaded; if it holds no OS codes, the state
            // menu gets no sub-items. Each item keeps its code seq in Tag, but the click handlers
            // read only Header.
            foreach (var code in orderStateCodes)
            {
                // 2. 새 MenuItem 생성
                var newMenuItem = new MenuItem
                {
                    Header = code.name,
                    Tag = code.seq
                };

                // 3. Click 이벤트 핸들러 연결 (중요)
                newMenuItem.Click += OrderStateSubMenuItem_Click;

                // 4. OrderStateMenu 컨테이너에 추가
                OrderStateMenu.Items.Add(newMenuItem);
            }

            // 1. CommonCode 리스트에서 취소 유형 코드만 필터링
            var orderCancelCodes = MainWindow._commonCodes.FindAll(a => a.type == "CL");

            // Cancel codes of type CL go under OrderCancel with their own handler; the name shown
            // in the menu is the text passed to OrderCancel.
            foreach (var code in orderCancelCodes)
            {
                // 2. 새 MenuItem 생성
                var newMenuItem = new MenuItem
                {
                    Header = code.name,
                    Tag = code.seq
                };

                // 3. Click 이벤트 핸들러 연결 (중요)
                newMenuItem.Click += OrderCancelSubMenuItem_Click;

                // 4. OrderCancel 컨테이너에 추가
                OrderCancel.Items.Add(newMenuItem);
            }
        }

        private void OrderStateSubMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var clickedMenuItem = sender as MenuItem;
            // Menu actions work on the grid's current selection; right-click sets the selection to
            // the row under the pointer before the menu opens.
            if (!(DgOrders.SelectedItem is ACCoOrder selectedOrder))
                return;

            // State steps can be changed only on assigned orders (배정); any other state gets a
            // notice and no database call.
            if (selectedOrder.state != (int)ACCoOrder.OrderState.배정)
            {
                var dialog2 = new ShowInfoDialog("알림", "배차된 콜만 변경 가능합니다.", "확인", false, "");
                dialog2.Show();
                return;
            }
            // The menu item's visible name, not its Tag, is what gets passed along with the state.
            string stateName = clickedMenuItem.Header.ToString();
            // The grid is not touched here; the change appears only when a later poll reads the
            // order back. A notice is shown only on failure.
            var result = MainWindow.dbManager.SQL.OrderStateStepUpdate(selectedOrder.order_id, (int)ACCoOrder.OrderState.배정, stateName);
            if (result.result == false)
            {
                var dialog2 = new ShowInfoDialog("변경 실패", result.msg ?? "", "확인", true, "");
                dialog2.Show();
            }
        }


        private void OrderCancelSubMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var clickedMenuItem = sender as MenuItem;
            // Unlike the state-step menu, cancel has no state check here, so any selected order
            // can be sent to OrderCancel.
            if (!(DgOrders.SelectedItem is ACCoOrder selectedOrder))
                return;

            string stateName = clickedMenuItem.Header.ToString();
            var result = MainWindow.dbManager.SQL.OrderCancel(selectedOrder.order_id, (int)ACCoOrder.OrderState.취소, stateName);
            if (result.result == false)
            {
                var dialog2 = new ShowInfoDialog("변경 실패", result.msg ?? "", "확인", true, "");
                dialog2.Show();
            }
        }

        private bool FilterCarOrders(object item)
        {
            // Items that are not ACCoOrder are never shown.
            if (item is ACCoOrder carOrder)
            {
                // Every check box widens the view: an order shows if any checked box matches it.
                // For example, an order of type 기타 (the 긴급 toggle of OrderInputDialog) in state
                // 종료 is shown while FilterOrderTypeNew is checked, even though FilterStateDone
                // starts unchecked.
                if (FilterOrderTypeNew.IsChecked == true && carOrder.order_type == (int)OrderType.기타) return true;
                if (FilterOrderTypeCall.IsChecked == true && carOrder.order_type == (int)OrderType.팻케어) return true;
                if (FilterOrderTypeReservation.IsChecked == true && carOrder.order_type == (int)OrderType.귀가동행) return true;
                // These two order-type boxes test state, not order_type. FilterOrderTypeAppCall
                // matches 대기 just as FilterStateWait does, and FilterOrderTypeQueue matches 접수,
                // which no state box covers.
                if (FilterOrderTypeAppCall.IsChecked == true && carOrder.state == (int)ACCoOrder.OrderState.대기) return true;
                if (FilterOrderTypeQueue.IsChecked == true && carOrder.state == (int)ACCoOrder.OrderState.접수) return true;
                
                if (FilterStateWait.IsChecked == true && carOrder.state == (int)ACCoOrder.OrderState.대기) return true;
                if (FilterStateAssigned.IsChecked == true && carOrder.state == (int)ACCoOrder.OrderState.배정) return true;
                if (FilterStateBoarded.IsChecked == true && carOrder.state == (int)ACCoOrder.OrderState.시작) return true;
                if (FilterStateDone.IsChecked == true && carOrder.state == (int)ACCoOrder.OrderState.종료) return true;
                if (FilterStateCanceled.IsChecked == true && carOrder.state == (int)ACCoOrder.OrderState.취소) return true;
                if (FilterStateFailed.IsChecked == true && carOrder.state == (int)ACCoOrder.OrderState.문의) return true;
                return false;
            }

            return false;
        }

        private void Filter_Changed(object sender, TextChangedEventArgs e)
        {
            // The filter reads the check boxes each time it runs, so a change to them shows only
            // after this re-runs FilterCarOrders over every order.
            _carOrderView.Refresh();
        }

        private void SetInitialFilterState()
        {
            // At start every order-type box is on, along with the 대기, 배정 and 시작 state boxes, while
            // 종료, 취소 and 문의 are off. Because any checked box widens the view, finished orders
            // still show when a type box matches them.
            FilterOrderTypeNew.IsChecked = true;
            FilterOrderTypeCall.IsChecked = true;
            FilterOrderTypeReservation.IsChecked = true;
            FilterOrderTypeAppCall.IsChecked = true;
            FilterOrderTypeQueue.IsChecked = true;
            FilterStateWait.IsChecked = true;
            FilterStateAssigned.IsChecked = true;
            FilterStateBoarded.IsChecked = true;
            FilterStateDone.IsChecked = false;
            FilterStateCanceled.IsChecked = false;
            FilterStateFailed.IsChecked = false;
        }

        /// <summary>
        /// Called from the constructor, and again from MyPage_Loaded once Unloaded has dropped the
        /// timer; each call builds a new one-second timer.
        /// </summary>
        private void SetupAutoUpdateTimer()
        {
            _autoUpdateTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _autoUpdateTimer.Tick += Timer_Tick;
            _autoUpdateTimer.Start();
            // Timer_Tick reads neither sender nor args, so nulls are fine here; this first read
            // goes to a pool thread without blocking the caller.
            Timer_Tick(null, null); // 최초 로드 시 즉시 실행
        }

        private async void Timer_Tick(object sender, EventArgs e)
        {
            if (_isBusy) return;
            // Awaiting keeps the handler from blocking the UI thread while the read runs.
            await Task.Run(() => UpdateCarOrders());
        }

        // 마지막으로 받은 주문의 변경시각: 다음 조회는 이 시각 이후에 바뀐 주문만 읽는다.
        private string _lastUpdateDt = "2000-01-01 00:00:00";

        // The refresh runs on a pool thread, so it reads over a connection of its own, not the one the menu actions use.
        private readonly SQLRepo _refreshRepo = new SQLRepo();

        private void UpdateCarOrders()
        {
            _isBusy = true;
            try
            {
                // The database read happens on the pool thread; only the merge below needs the UI
                // thread.
                var orders = _refreshRepo.OrderSelect(_lastUpdateDt);
                // _carOrders is bound to the grid, so it is changed on the UI thread only.
                Dispatcher.Invoke(() =>
                {
                    foreach (var order in orders)
                    {
                        // Orders are matched by order_id: a known order is replaced in place and a
                        // new one is appended. Nothing here removes an order, so one that moves to
                        // a state whose box is off stays in _carOrders and is only hidden by the
                        // filter.
                        var old = _carOrders.FirstOrDefault(o => o.order_id == order.order_id);
                        if (old != null) _carOrders[_carOrders.IndexOf(old)] = order;
                        else _carOrders.Add(order);
                        // The watermark moves to the largest update_dt seen, compared as text.
                        // That follows time order only for zero-padded fixed-width stamps like the
                        // initial value, where ...09:59:59 sorts below ...10:00:00 character by
                        // character.
                        if (string.CompareOrdinal(order.update_dt, _lastUpdateDt) > 0) _lastUpdateDt = order.update_dt;
                    }
                });
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Cleared in finally so that a failed read does not block later ticks. When the
                // read itself throws, the collection and watermark stay as they were and the next
                // tick tries again.
                _isBusy = false;
            }
        }

        private void MyPage_Loaded(object sender, RoutedEventArgs e)
        {
            // On the first Loaded the timer from the constructor is already running, so neither
            // branch acts. After Unloaded the field is null, so the timer is rebuilt, which also
            // starts an immediate read.
            if (_autoUpdateTimer == null)
            {
                SetupAutoUpdateTimer();
            }
            else if (!_autoUpdateTimer.IsEnabled)
            {
                _autoUpdateTimer.Start();
            }
        }

        private void MyPage_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_autoUpdateTimer != null)
            {
                _autoUpdateTimer.Stop();
                _autoUpdateTimer = null;
            }
        }

        private void DgOrders_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var grid = sender as DataGrid;
            if (grid == null) return;
            if (!(grid.SelectedItem is ACCoOrder selectedOrder)) return;

            var owner = Window.GetWindow(this);
            // The grid stays disabled until the dialog reports back through ResultCallback,
            // whatever the result, so another row cannot be opened meanwhile.
            DgOrders.IsEnabled = false;
            var dialog = new OrderInputDialog(owner, selectedOrder)
            {
                ResultCallback = result =>
                {
                    if (result == true && owner != null)
                    {
                        // On success, focus goes to the owner of the window that hosts this page.
                        owner.Owner.Activate();
                    }
                    DgOrders.IsEnabled = true;
                }
            };
            // The dialog is modeless: Show returns at once, and the result arrives only through
            // the callback.
            dialog.Show();
            MainWindow.StartLocation(dialog, -50, 40);
        }

        private void BtNewOrder_OnClick(object sender, RoutedEventArgs e)
        {
            var owner = Window.GetWindow(this);
            // Unlike editing, a new order does not disable the grid; the new order reaches the
            // grid only through a later poll.
            var dialog = new OrderInputDialog(owner)
            {
                ResultCallback = result =>
                {
                    if (result == true && owner != null)
                    {
                        owner.Owner.Activate();
                    }
                }
            };
            dialog.Show();
            MainWindow.StartLocation(dialog, -50, 40);
        }

        private void ToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            Filter_Changed(null, null);
        }
        
        

        private void DgOrders_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var grid = sender as DataGrid;
            // Hit-tests at the pointer to find the visual element under it before the grid handles
            // the press.
            var hitTestResult = VisualTreeHelper.HitTest(grid, e.GetPosition(grid));
            if (hitTestResult == null) return;

            var visualHit = hitTestResult.VisualHit as DependencyObject;

            // ScrollBar 클릭 시 선택 유지
            if (IsDescendantOf<System.Windows.Controls.Primitives.ScrollBar>(visualHit))
                return;

            // DataGridRow 또는 Cell 정상 클릭이면 유지
            if (IsDescendantOf<DataGridRow>(visualHit) || IsDescendantOf<DataGridCell>(visualHit))
                return;

            // 🔻 우측 여백, Thumb, 기타 공백 클릭 → 선택 해제
            grid.SelectedItem = null;
        }

        /// <summary>
        /// Walks up the visual tree starting from obj itself, so a hit on an element of type T
        /// counts. Returns false once the root is passed or when obj is null.
        /// </summary>
        private bool IsDescendantOf<T>(DependencyObject obj) where T : DependencyObject
        {
            while (obj != null)
            {
                if (obj is T) return true;
                obj = VisualTreeHelper.GetParent(obj);
            }

            return false;
        }

        private void DgOrders_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The right-clicked element is usually a part inside a cell, so its parents are walked
            // to reach the row.
            var row = FindParent<DataGridRow>(e.OriginalSource as DependencyObject);
            if (row != null)
            {
                // The row under the pointer becomes the selection, since the menu handlers read
                // DgOrders.SelectedItem.
                DgOrders.SelectedItem = row.Item;
                if (DgOrders.SelectedItem is ACCoOrder selectedOrder)
                {
                    // Menu items follow the selected order's state: start only below 배정, assign
                    // only below 시작, accept and cancel for any state but 배정, complete only for
                    // 배정 or 시작.
                    MenuStart.Visibility = selectedOrder.state < (int)ACCoOrder.OrderState.배정 ? Visibility.Visible : Visibility.Collapsed;
                    MenuAssign.Visibility = selectedOrder.state < (int)ACCoOrder.OrderState.시작 ? Visibility.Visible : Visibility.Collapsed;
                    
                    MenuAccept.Visibility = selectedOrder.state != (int)ACCoOrder.OrderState.배정 ? Visibility.Visible : Visibility.Collapsed;
                    MenuCancel.Visibility = selectedOrder.state != (int)ACCoOrder.OrderState.배정 ? Visibility.Visible : Visibility.Collapsed;

                    MenuComplete.Visibility = selectedOrder.state == (int)ACCoOrder.OrderState.배정 || selectedOrder.state == (int)ACCoOrder.OrderState.시작
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }

                // The menu is opened by hand on the row and the event is marked handled; a
                // right-click that hits no row opens nothing here.
                DgOrders.ContextMenu.PlacementTarget = row;
                DgOrders.ContextMenu.IsOpen = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns child itself if it is already a T, or null when no parent of type T exists.
        /// </summary>
        private static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null && !(child is T))
            {
                child = VisualTreeHelper.GetParent(child);
            }

            return child as T;
        }

        private void DgOrders_MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (!(DgOrders.SelectedItem is ACCoOrder selectedOrder))
                return;

            // Each menu item routed here must carry an integer Tag, or int.Parse throws. The
            // dynamically built state and cancel items use their own handlers instead.
            switch (int.Parse(menuItem.Tag.ToString()))
            {
                case 5470:
                    AssignManager();
                    break;
                case 5471:
                    // A call is placed only for a manager phone of at least 10 characters; a
                    // shorter or empty number returns silently.
                    var managerTel = MainWindow.dbManager.Manager.ManagerTelSearch(selectedOrder.manager_id);
                    if (string.IsNullOrEmpty(managerTel) || managerTel.Length < 10)
                        return;
                    new MSP_Tcp().Call("CALL", managerTel);
                    break;
                case 5472:
                    // The guest phone is passed on without the length check used for the manager.
                    new MSP_Tcp().Call("CALL", selectedOrder.guest_tel);
                    break;
                // Tags 5473, 5474 and 5475 set the order state to 시작, 종료 and 취소
                // respectively.
                case 5473:
                    // The result of these updates is not checked or shown; the grid reflects them
                    // only after a later poll.
                    MainWindow.dbManager.SQL.OrderStateUpdate(selectedOrder.order_id, (int)ACCoOrder.OrderState.시작);
                    break;
                case 5474:
                    MainWindow.dbManager.SQL.OrderStateUpdate(selectedOrder.order_id, (int)ACCoOrder.OrderState.종료);
                    break;
                case 5475:
                    MainWindow.dbManager.SQL.OrderStateUpdate(selectedOrder.order_id, (int)ACCoOrder.OrderState.취소);
                    break;
                case 5440:
                    DgOrders.IsEnabled = false;
                    // As with the edit dialog, the grid stays disabled until this dialog calls
                    // back.
                    ShowBillKeyLog dialog3 = new ShowBillKeyLog(Window.GetWindow(this), selectedOrder);
                    dialog3.ResultCallback = result => DgOrders.IsEnabled = true;
                    dialog3.Show();
                    break;
                default:
                    // Any other tag only shows a notice built from the item's Header; no database
                    // call is made.
                    var dialog2 = new ShowInfoDialog("알림", menuItem.Header.ToString() + "가 처리되었습니다.", "확인", false, "");
                    dialog2.Show();
                    break;
            }

        }

        private void AssignManager()
        {
            var owner = Window.GetWindow(this);
            // Read once, here. Clicking blank grid space clears the selection, in which case this
            // is null and the callback reports that no order exists.
            var invokedOrder = DgOrders.SelectedItem;
            var dialogSearch = new AssignManagerList(owner);
            dialogSearch.ResultCallback = result =>
            {
                // A false or null result closes the search with no notice.
                if (result == true)
                {
                    var selectedManager = dialogSearch.SelectedManager;
                    if (selectedManager != null)
                    {
                        // The order is the row selected when the assign action was invoked, not
                        // whatever row is selected when the manager dialog closes.
                        if (invokedOrder is ACCoOrder selectedOrder)
                        {
                            int manager_id = selectedManager.manager_id;
                            int order_id = selectedOrder.order_id;
                            // 매니저 ID와 선택된 주문 ID를 사용하여 필요한 작업 수행
                            var sqlResult = MainWindow.dbManager.Manager.ManagerManualAssign(manager_id, order_id);
                            
                            var info = "변경성공";
                            var msg = "변경되었습니다.";
                            // On failure, the notice shows the repository's message, or empty text
                            // when there is none.
                            if (sqlResult.result == false)
                            {
                                info = "변경 실패";
                                msg = sqlResult.msg ?? "";
                            }
                            var dialog = new ShowInfoDialog(owner, info, msg, "확인");
                            dialog.Show();
                        }
                        else
                        {
                            var dialog = new ShowInfoDialog(owner, "변경 실패", "주문내역이 없습니다.", "확인");
                            dialog.Show();
                        }
                    }
                    else
                    {
                        // 선택된 매니저가 없을 경우 처리
                        var dialog = new ShowInfoDialog(owner, "변경 실패", "선택된 매니저가 없습니다.", "확인");
                        dialog.Show();
                    }
                }
            };
            // Show returns at once; the assignment happens in the callback after a manager is
            // picked.
            dialogSearch.Show();
        }
    }
}
