/*
 * Collects guest, patient, schedule, address and manager-preference input for an accompaniment
 * order, then packs it into an ACCompanyInfo and passes it to
 * MainWindow.dbManager.SQL.OrderRegister. The three constructors set the starting point: a blank
 * form, an existing ACCoOrder loaded by SetOrderInfo, or an incoming call whose number GuestData
 * looks up. Two companion windows are opened after a short delay and follow this window through
 * LocationChanged handlers while their snap flags are on: a ChargeDialog on the right and a
 * GuestPreviousOrders list below. _GuestInfo and _ChargeInfo are shared state that the save paths
 * depend on. The button and success paths close through Close(bool?), which re-enables the owner
 * and reports the result.
 */
using AccompanyPC.Class;
using AccompanyPC.Models;
using AccompanyPC.UserControls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace AccompanyPC.Dialog
{
    public partial class OrderInputDialog : Window
    {
        /// <summary>
        /// Invoked by Close(bool?) just before the window closes. It receives false from the cancel
        /// paths and true only after the user confirms the success message.
        /// </summary>
        public Action<bool?> ResultCallback { get; set; }
        /// <summary>
        /// Replaced by SetOrderInfo when an order is loaded or reloaded after a save. Its order_id
        /// is what orderInfoSave sends, and when that id is above 0 time editing first shows a
        /// notice.
        /// </summary>
        public ACCoOrder Order { get; private set; } = new ACCoOrder();
        /// <summary>
        /// The time values that are actually saved. The time-list callback and SetOrderInfo write
        /// them, and the visible CText of the time blocks mirrors them.
        /// </summary>
        public string StartTime24 { get; set; }
        public string EndTime24 { get; set; }

        /// <summary>
        /// The relationship label that is saved. InitPage passes it to OrderDataInitialize so the
        /// matching toggle starts checked, and the relationship toggles overwrite it.
        /// </summary>
        private string OrderRelationship = "본인";
        /// <summary>
        /// Null while no previous-orders list is open. It is reset to null when the list reports
        /// true or when this window closes or replaces it.
        /// </summary>
        private GuestPreviousOrders _PreviousOrderWindow;
        /// <summary>
        /// While true, moving this window also moves the previous-orders list;
        /// SetPreviousOrdersSnap changes it.
        /// </summary>
        private bool _PreviousOrderAttached = true;
        /// <summary>
        /// Null until ShowChargeDialog runs, and set back to null when the charge window reports
        /// true. BtOrderRegister_OnClick refuses to save while it is null.
        /// </summary>
        private ChargeDialog _ChargeInfo;
        private bool _ChargeAttached = true;
        /// <summary>
        /// Null until GuestData finds a guest. Both save buttons stop while it is null, because
        /// orderInfoSave reads CoId from it and sends it as aCCoGuest.
        /// </summary>
        private ACCoGuest _GuestInfo;
        /// <summary>
        /// Coordinates are kept here, apart from the visible address text. The address search and
        /// the loaded orders set them, and orderInfoSave sends them.
        /// </summary>
        private Poi HospitalLocation = new Poi();
        private Poi MeetingLocation = new Poi();
        private Poi ReturnLocation = new Poi();
        /// <summary>
        /// Loaded once in InitPage in the same order as the CmbHospital items, so an index in the
        /// combo box is also an index into this list. The search and previous-order buttons read id
        /// at SelectedIndex through that shared index.
        /// </summary>
        private List<object> _CenterList;
        /// <summary>
        /// Holds the last search that returned several guests. It is the ItemsSource of
        /// _KeywordSearchResults, so a selected index there maps straight back into it.
        /// </summary>
        private List<object> _guestInfos;

        /// <summary>
        /// The factor returned by the scale helper on load. It sets the 15*Scale overlap of the
        /// companion windows and is passed to TimeListDialog.
        /// </summary>
        private double _Scale = 1.0;
        public double Scale { get => _Scale; set => _Scale = value; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The factor is kept so that later window positioning and the time list use the same
            // scale as this window.
            this.Scale = AccompanyPC.Common.WindowScaleHelper.ApplyScale(this, this.Scale_window, 1024, 1600);
        }

        /// <summary>
        /// Because this overload takes a bool?, the parameterless this.Close() at its end resolves
        /// to Window.Close and does not recurse. The owner is re-enabled and the callback runs
        /// before the window actually closes.
        /// </summary>
        private void Close(bool? result)
        {
            if (Owner != null)
            {
                Owner.IsEnabled = true;
            }

            // 결과 추가
            ResultCallback?.Invoke(result);

            this.Close();
        }

        /// <summary>
        /// Public entry point for other code to close the dialog as cancelled.
        /// </summary>
        public void OrderInputDialogClose()
        {
            Close(false);
        }
        /// <summary>
        /// ShowChargeDialog is async and awaits a delay before it creates anything, so the charge
        /// window appears after InitPage and the rest of construction, even though it is called
        /// first.
        /// </summary>
        public OrderInputDialog(Window owner) //콜은 왔으나, 주문등록은 되지 않은 정보
        {
            InitializeComponent();

            this.Owner = owner;
            this.Topmost = true;

            ShowChargeDialog();

            InitPage();
        }
        /// <summary>
        /// InitPage has to run before SetOrderInfo. It fills CmbBirthYear, CmbSignificant and
        /// _CenterList, which SetOrderInfo and GuestData select from and search.
        /// </summary>
        public OrderInputDialog(Window owner, ACCoOrder order)
        {
            InitializeComponent();

            this.Owner = owner;
            this.Topmost = true;

            InitPage();

            SetOrderInfo(order);

            ShowChargeDialog();
        }

        /// <summary>
        /// The caller's center and number go through GuestData with the previous-order list
        /// enabled. An unknown number of exactly 11 characters leads into the new-guest prompt.
        /// </summary>
        public OrderInputDialog(Window owner, CallReceiveData data)
        {
            InitializeComponent();

            this.Owner = owner;
            this.Topmost = true;

            InitPage();

            int coId = data.co_id;
            string guestTel = data.AniNumber;
            GuestData(coId, guestTel, true);
           
            ShowChargeDialog();
        }

        /// <summary>
        /// Sets default selections and fills the combo boxes. It runs before any order or guest
        /// data is applied.
        /// </summary>
        private void InitPage()
        {
            TgBtPatientGenderMale.IsChecked = true;

            OrderDataInitialize(OrderRelationship);

            ToggleButton_Reservation.IsChecked = true;
            ToggleButton_Consultation.IsChecked = false;
            ToggleButton_Details.IsChecked = false;
            ToggleButton_Fall_Yes.IsChecked = false;
            PatientPastHistoryYes.IsChecked = false;
            ToggleButton_Anyone.IsChecked = true;
            ToggleButton_Male.IsChecked = false;
            ToggleButton_Female.IsChecked = false;

            // SetOrderInfo later selects patient_assistive_device by matching one of these exact
            // strings, and orderInfoSave reads the choice back through SelectionBoxItem.
            List<string> significants = new List<string>();
            significants.Add("진료/처치실 요청");
            significants.Add("남자간호사 요청");
            significants.Add("여자간호사 요청");
            significants.Add("휠체어 요청");
            CmbSignificant.ItemsSource = significants;
            CmbSignificant.SelectedIndex = 0;
            // Adds every year from 1899 through the current year inclusive, so for a current year
            // Y there are Y−1898 entries.
            for (int i = 1899; i <= DateTime.Now.Year; i += 1)
            {
                CmbBirthYear.Items.Add(i.ToString());
            }

            // Each item is read dynamically for name here and for id elsewhere.
            _CenterList = MainWindow.dbManager.SQL.selectCenterList();
            foreach (dynamic center in _CenterList)
            {
                CmbHospital.Items.Add(center.name.ToString());
            }

            if (_CenterList.Count > 0)
            {
                CmbHospital.SelectedIndex = 0;
            }

            // A session user whose coCenter.co_id is above 0 is pinned to their own center.
            // Setting Text selects the item with that name, and the combo box is then disabled.
            var session = SessionManager.GetSession("userSession");

            if (session != null)
            {
                if (session.coCenter.co_id > 0)
                {
                    CmbHospital.Text = session.coCenter.co_name;
                    CmbHospital.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Switches the dialog into edit mode: it hides the guest search, relabels the register
        /// button and fills every control from the order. The toggle groups compare stored strings
        /// with the button labels exactly, so a value that matches no label leaves that group
        /// unchecked.
        /// </summary>
        private void SetOrderInfo(ACCoOrder order)
        {
            Order = order;

            TbTitle.Text = "접수내용";
            TbxGuestPhoneSearch.Visibility = Visibility.Collapsed;
            BtGuestSearch.Visibility = Visibility.Collapsed;
            BtOrderRegister.Content = "수배등록";
            TbOrderId.Text = $"주문번호 : {order.order_id} ({order.StateName})";

            // Loads the guest without opening the previous-order list, which the call constructor
            // does request.
            GuestData(order.co_id, order.guest_tel);
            TbxPatientName.CText = order.patient_name;
            TbxPatientTel.CText = order.patient_tel;
            CmbBirthYear.Text = order.patient_birthyear.ToString();
            TgBtPatientGenderMale.IsChecked = order.patient_gender == (string)TgBtPatientGenderMale.Content;
            TgBtPatientGenderFemale.IsChecked = order.patient_gender == (string)TgBtPatientGenderFemale.Content;
            TbxPatientWeight.CText = order.patient_weight;
            OrderDataInitialize(order.patient_relationship);
            // An order_type outside these three enum values leaves all three type toggles
            // unchecked. In that state orderInfoSave would fall back to 기타.
            ToggleButton_Reservation.IsChecked = order.order_type == (int)OrderType.귀가동행;
            ToggleButton_Consultation.IsChecked = order.order_type == (int)OrderType.팻케어;
            ToggleButton_Details.IsChecked = order.order_type == (int)OrderType.기타;
            TbxDay.Text = order.accompany_dt;
            StartTime24 = order.accompany_time_start;
            EndTime24 = order.accompany_time_end;
            CtbStartTime.CText = order.accompany_time_start ?? "";
            CtbEndTime.CText = order.accompany_time_end ?? "";
            CTbHospitalAddress.CText = order.hospital_address;
            HospitalLocation.lat = order.hospital_lat;
            HospitalLocation.lng = order.hospital_lng;
            TbxHospitalAddressSub.CText = order.hospital_detail;
            CTbMeetingAddress.CText = order.meeting_address;
            MeetingLocation.lat = order.meeting_lat;
            MeetingLocation.lng = order.meeting_lng;
            TbxMeeting.CText = order.meeting_detail;
            // The separate return checkbox is checked only when the joined address and detail
            // differ from the meeting pair. Because the parts are joined first, address "A" with
            // detail "BC" counts as the same as "AB" with "C".
            string meeting = order.meeting_address + order.meeting_detail;
            string goHospital = order.return_address + order.return_detail;
            CBGoingToHospital.IsChecked = meeting != goHospital;
            CTbReturnAddress.CText = order.return_address;
            ReturnLocation.lat = order.return_lat;
            ReturnLocation.lng = order.return_lng;
            TbxReturn.CText = order.return_detail;
            // The flags are stored as strings, and only the exact text "True" checks the toggle.
            ToggleButton_Fall_Yes.IsChecked = order.patient_fall_3month == "True"; // 낙상
            PatientPastHistoryYes.IsChecked = order.patient_past_history == "True";
            CmbSignificant.SelectedItem = order.patient_assistive_device;
            TreatmentCheckbox.IsChecked = order.treatment_room;
            TbxSignificant.Text = order.significant;
            ToggleButton_Anyone.IsChecked = order.manager_gender == (string)ToggleButton_Anyone.Content;
            ToggleButton_Male.IsChecked = order.manager_gender == (string)ToggleButton_Male.Content;
            ToggleButton_Female.IsChecked = order.manager_gender == (string)ToggleButton_Female.Content;
        }

        /// <summary>
        /// Looks up the guest by center and phone. If found, it fills the read-only guest fields,
        /// locks the center combo to the guest's center, optionally opens previous orders, hands
        /// the guest to the charge window and hides the search box. If not found, it clears the
        /// charge window's guest and, for an 11-character number, starts the new-guest flow. Either
        /// way the search text is cleared.
        /// </summary>
        private void GuestData(int coId, string guestPhoneNumber, bool isPreviousListShow = false)
        {
            string centerName = "";
            _GuestInfo = MainWindow.dbManager.Guest.selectGuest(coId, guestPhoneNumber);

            if (_GuestInfo != null)
            {
                // D5 pads the id to five digits, so 42 shows as 00042.
                TbxGuestId.CText = string.Format("{0:D5}", _GuestInfo.GuestId);
                TbxGuestName.CText = _GuestInfo.Name;
                TbxGuestPhone.CText = _GuestInfo.Tel;
                TbxGuestSex.CText = _GuestInfo.Gender;
                TbxGuestBirth.CText = _GuestInfo.Birth;
                TbxGuestEmail.CText = _GuestInfo.Email;
                TbxGuestAddress.CText = string.Concat(_GuestInfo.Address, " ", _GuestInfo.AddressDetail);

                // centerName is filled only in this found branch. The not-found branch therefore
                // always passes an empty centerName to NewGuestInfo.
                foreach (dynamic center in _CenterList)
                {
                    if (center.id == _GuestInfo.CoId)
                    {
                        centerName = center.name;
                        CmbHospital.Text = center.name;
                        CmbHospital.IsEnabled = false;
                        break;
                    }
                }

                if (isPreviousListShow)
                {
                    // 이전오더 정보
                    ShowPreviousOrderList(coId, _GuestInfo.tel);
                }

                if (_ChargeInfo != null)
                {
                    _ChargeInfo.SetGuestInfo(_GuestInfo);
                }

                TbxGuestPhoneSearch.Visibility = Visibility.Collapsed;
                BtGuestSearch.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (_ChargeInfo != null)
                {
                    _ChargeInfo.SetGuestInfo(null);
                }

                // Only a number exactly 11 characters long triggers the new-guest prompt; shorter
                // or longer text ends with the empty search box and no guest.
                if (guestPhoneNumber.Length == 11)
                {
                    this.NewGuestInfo(coId, centerName, guestPhoneNumber);
                }
            }

            TbxGuestPhoneSearch.Text = "";
        }

        /// <summary>
        /// The 10 ms delay lets the current caller, possibly a constructor, finish before the
        /// notice opens. Confirming the notice opens NewGuestDialog, and its success re-runs
        /// GuestData with that dialog's co_id, which can differ from the coId passed in here.
        /// </summary>
        private async void NewGuestInfo(int coId, string centerName, string guestPhone)
        {
            try
            {
                await Task.Delay(10);

                string message = $"{guestPhone} 님은(는) 당사의 신규 고객님입니다.\n신규 고객 추가창을 통해 고객을 추가해 주시기 바랍니다.";
                new ShowInfoDialog(this, "알림", message, "확인", true)
                {
                    ResultCallback = (result) =>
                    {
                        if (result == true)
                        {
                            var newGuestDialog = new NewGuestDialog(this, coId, centerName, guestPhone);

                            newGuestDialog.ResultCallback = (newGuestResult) =>
                            {
                                if (newGuestResult == true)
                                {
                                    GuestData(newGuestDialog.co_id, guestPhone);
                                }
                            };

                            newGuestDialog.Show();
                        }
                    }
                }.Show();
            }
            catch (Exception ex)
            {

            }
        }

        #region 상단버튼수배정보 작성 창
        /// <summary>
        /// Lets the user drag the borderless window with the left button. DragMove throws
        /// InvalidOperationException when the button is no longer pressed, and that is caught here.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    this.DragMove();
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Closes the previous-orders list first so it does not outlive this window, then closes as
        /// cancelled.
        /// </summary>
        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_PreviousOrderWindow != null)
                {
                    _PreviousOrderWindow.Close();
                    _PreviousOrderWindow = null;
                }
            }
            catch (Exception ex)
            {

            }
            Close(false);
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure, so the user sees only
        /// one message at a time. Orders in state 문의 are blocked before any field is checked. The
        /// two return-address checks apply only when CBGoingToHospital is checked.
        /// </summary>
        private void BtOrderRegister_OnClick(object sender, RoutedEventArgs e) //접수 등록
        {
            if (Order.state == (int)ACCoOrder.OrderState.문의)
            {
                new ShowInfoDialog(this, "알림", "수정할 수 없는 상태 입니다.", "확인").Show();
                return;
            }

            if (_GuestInfo == null)
            {
                new ShowInfoDialog(this, "알림", "고객정보가 등록되지 않았습니다.", "확인").Show();
                return;
            }

            if (TbxPatientName.CText.Trim().Length == 0)
            {
                new ShowInfoDialog(this, "알림", "환자명을 입력해 주세요", "확인").Show();
                return;
            }

            if (TbxDay.Text.Trim().Length == 0)
            {
                new ShowInfoDialog(this, "알림", "수배일시를 선택해 주세요", "확인").Show();
                return;
            }

            if (CtbStartTime.CText.Length == 0 || CtbEndTime.CText.Length == 0)
            {
                new ShowInfoDialog(this, "알림", "시작시간과 종료시간을 선택해 주세요", "확인").Show();
                return;
            }

            if (CTbHospitalAddress.CText.Trim().Length == 0)
            {
                new ShowInfoDialog(this, "알림", "의료기관을 선택해 주세요", "확인").Show();
                return;
            }

            if (TbxHospitalAddressSub.CText.Trim().Length == 0)
            {
                new ShowInfoDialog(this, "알림", "의료기관 상세주소를 입력해 주세요", "확인").Show();
                return;
            }

            if (CTbMeetingAddress.CText.Trim().Length == 0)
            {
                new ShowInfoDialog(this, "알림", "만날장소를 선택해 주세요", "확인").Show();
                return;
            }

            if (TbxMeeting.CText.Trim().Length == 0)
            {
                new ShowInfoDialog(this, "알림", "만날장소 상세주소를 선택해 주세요", "확인").Show();
                return;
            }

            if (CBGoingToHospital.IsChecked.GetValueOrDefault())
            {
                if (CTbReturnAddress.CText.Trim().Length == 0)
                {
                    new ShowInfoDialog(this, "알림", "복귀지 주소를 입력해 주세요", "확인").Show();
                    return;
                }
            }

            if (CBGoingToHospital.IsChecked.GetValueOrDefault())
            {
                if (TbxReturn.CText.Trim().Length == 0)
                {
                    new ShowInfoDialog(this, "알림", "복귀지 상세주소를 입력해 주세요", "확인").Show();
                    return;
                }
            }

            ChargeData _cargeData = null;
            //수배등급정산
            if (_ChargeInfo == null)
            {
                new ShowInfoDialog(this, "알림", "회원정보를 확인하해 주세요", "확인").Show();
                return;
            }

            // GetChargeData is read only after the null check above. A failing result shows its
            // Reason, or an empty message when Reason is null.
            _cargeData = _ChargeInfo.GetChargeData();

            if (_cargeData.IsPass == false)
            {
                new ShowInfoDialog(this, "알림", _cargeData.Reason == null ? "" : _cargeData.Reason, "확인").Show();
                return;
            }

            // Registration requires the charge window to be open and its data to pass. Payment
            // (정산) is sent even when the charge window is closed, and in that case no cost fields
            // are filled.
            this.orderInfoSave(Order.order_id, (int)ACCoOrder.OrderState.접수, _cargeData);
        }


        /// <summary>
        /// Needs only a known guest and skips every field check of BtOrderRegister_OnClick. It also
        /// collects the additional charge data and saves with state 정산.
        /// </summary>
        private void BtOrderInquiry_OnClick(object sender, RoutedEventArgs e) //결제 등록
        {
            if (_GuestInfo == null)
            {
                new ShowInfoDialog(this, "알림", "고객정보를 입력해 주세요.", "확인").Show();
                return;
            }

            ChargeData _cargeData = null;
            ChargeData _addcargeData = null;
            //수배등급정산
            if (_ChargeInfo != null)
            {
                _cargeData = _ChargeInfo.GetChargeData();
                _addcargeData = _ChargeInfo.GetAddChargeData();
            }

            this.orderInfoSave(Order.order_id, (int)ACCoOrder.OrderState.정산, _cargeData, _addcargeData);
        }

        /// <summary>
        /// Copies the form into a new ACCompanyInfo, adds the charge data, saves it, then either
        /// reports success or, after a failed card charge, reloads the order and offers a retry.
        /// The first type toggle found checked wins, and with none checked the type is 기타.
        /// </summary>
        private void orderInfoSave(int orderId, int state, ChargeData cargeData=null , ChargeData addCargeData=null)
        {
            var session = SessionManager.GetSession("userSession");
            ACCompanyInfo data = new ACCompanyInfo();
            data.coId = _GuestInfo.CoId;
            data.orderId = orderId;
            data.orderType = ToggleButton_Reservation.IsChecked.GetValueOrDefault() ? OrderType.귀가동행 :
                ToggleButton_Consultation.IsChecked.GetValueOrDefault() ? OrderType.팻케어 : OrderType.기타;
            data.state = state;
            data.UserId = session.user_id;
            data.UserName = session.user_name;

            data.aCCoGuest = _GuestInfo;
            // Sent as 0 on every save; the patient is identified by the other fields.
            data.aCCoPatient.PatientId = 0;
            data.aCCoPatient.Name = TbxPatientName.CText.Trim();
            // Dashes and spaces are removed from the phone, so "12-34 56" is sent as "123456".
            data.aCCoPatient.Tel = TbxPatientTel.CText.Replace("-", "").Replace(" ", "");
            // The male label is sent only when that toggle is checked; any other state sends the
            // female label.
            data.aCCoPatient.Gender = TgBtPatientGenderMale.IsChecked.GetValueOrDefault() ? TgBtPatientGenderMale.Content.ToString() : TgBtPatientGenderFemale.Content.ToString();
           
            try
            {
                // Spaces and a "kg" unit (as setOrderInfo adds and the default "60 Kg" shows) are
                // removed first. Any other text stores a weight of 0.
                string weight = TbxPatientWeight.CText.Replace(" ", "").ToLower().Replace("kg", "");
                // Int32.Parse also throws on empty text, so a blank weight field is stored as 0 as
                // well.
                data.aCCoPatient.Weight = Int32.Parse(weight);
            }
            catch (Exception ex)
            {
                data.aCCoPatient.Weight = 0;
            }

            data.aCCoPatient.Relationship = OrderRelationship;

            try
            {
                string birthYear = CmbBirthYear.Text.Replace(" ", "");                
                // Spaces are stripped before parsing. Empty or non-numeric text falls to the catch
                // and stores 0.
                data.aCCoPatient.BirthYear = Int32.Parse(birthYear);
            }
            catch (Exception ex)
            {
                data.aCCoPatient.BirthYear = 0;
            }

            data.PatientFall3month = ToggleButton_Fall_Yes.IsChecked.GetValueOrDefault();
            data.PatientPastHistory = PatientPastHistoryYes.IsChecked.GetValueOrDefault();
            // SelectionBoxItem is the item currently shown in the closed combo box.
            data.PatientAssistiveDevice = CmbSignificant.SelectionBoxItem.ToString();
            data.AccompanyDt = TbxDay.Text;
            // The times come from the StartTime24 and EndTime24 properties, not from the visible
            // text blocks.
            data.AccompanyTimeStart = this.StartTime24;
            data.AccompanyTimeEnd = this.EndTime24;
            data.TreatmentRoom = TreatmentCheckbox.IsChecked.GetValueOrDefault();
            data.Significant = TbxSignificant.Text.Trim();
            data.AccompanyHospital.address = CTbHospitalAddress.CText.Trim();
            data.AccompanyHospital.lat = HospitalLocation.lat;
            data.AccompanyHospital.lng = HospitalLocation.lng;
            data.AccompanyHospital.address_detail = TbxHospitalAddressSub.CText.Trim();
            data.MeetingLocation.address = CTbMeetingAddress.CText.Trim();
            data.MeetingLocation.lat = MeetingLocation.lat;
            data.MeetingLocation.lng = MeetingLocation.lng;
            data.MeetingLocation.address_detail = TbxMeeting.CText.Trim();
            // With the separate return checkbox unchecked, the return address and detail are
            // copied from the meeting fields.
            data.ReturnLocation.address = CBGoingToHospital.IsChecked.GetValueOrDefault() ? CTbReturnAddress.CText.Trim() : CTbMeetingAddress.CText.Trim();
            data.ReturnLocation.lat = ReturnLocation.lat;
            data.ReturnLocation.lng = ReturnLocation.lng;
            data.ReturnLocation.address_detail = CBGoingToHospital.IsChecked.GetValueOrDefault() ? TbxReturn.CText.Trim() : TbxMeeting.CText.Trim();
            // Checked in the order Anyone, Male, Female; when none is checked the female label is
            // sent.
            data.ManagerGender = ToggleButton_Anyone.IsChecked.GetValueOrDefault() ? ToggleButton_Anyone.Content.ToString() : ToggleButton_Male.IsChecked.GetValueOrDefault() ? ToggleButton_Male.Content.ToString() : ToggleButton_Female.Content.ToString();
            // The manager fields are always sent as 0 and an empty name from this dialog.
            data.ManagerId = 0;
            data.ManagerName = "";

            // Cost fields are copied only from charge data that is present and passing; otherwise
            // ACCompanyInfo keeps whatever it starts with.
            if (cargeData != null)
            {
                if (cargeData.IsPass == true)
                {
                    data.Cost = cargeData.Charge;
                    data.Commission = cargeData.Commission;
                    data.WithholdingTex = cargeData.WithholdingTex;
                    data.OtherExpenseType = cargeData.OtherExpenseType;
                    data.OtherExpense = cargeData.OtherExpense;
                    data.FinalDeposit = cargeData.FinalDeposit;
                    data.CashAmt = cargeData.CashAmt;
                    data.TransferAmt = cargeData.TransferAmt;
                    data.CardAmt = cargeData.CardAmt;
                    data.PointAmt = cargeData.PointAmt;
                }
            }

            // Additional charges also require the charge window to still be open at save time.
            if (_ChargeInfo != null && addCargeData != null)
            {
                if (addCargeData.IsPass == true)
                {
                    data.AddCost = addCargeData.Charge;
                    data.AddCommission = addCargeData.Commission;
                    data.AddWithholdingTex = addCargeData.WithholdingTex;
                    data.AddOtherExpenseType = addCargeData.OtherExpenseType;
                    data.AddOtherExpense = addCargeData.OtherExpense;
                    data.AddFinalDeposit = addCargeData.FinalDeposit;
                    data.AddCashAmt = addCargeData.CashAmt;
                    data.AddTransferAmt = addCargeData.TransferAmt;
                    data.AddCardAmt = addCargeData.CardAmt;
                    data.AddPointAmt = addCargeData.PointAmt;
                }
            }

            // res is treated as the id of the saved order; 0 or less means the save failed.
            int res = MainWindow.dbManager.SQL.OrderRegister(data);
            if (res <= 0)
            {
                new ShowInfoDialog(this, "알림", "저장에 실패 하였습니다.", "확인").Show();
                return;
            }

            // The card-result check runs only when a card amount was sent and state is below 종료.
            // Every other save goes straight to the success message.
            if (data.CardAmt > 0 && data.state < (int)ACCoOrder.OrderState.종료)
            {
                if (res > 0)
                {
                    // Reloading by res puts the saved order, and its id, into Order. A retry after
                    // a failed card charge therefore sends orderId above 0.
                    ACCoOrder order = MainWindow.dbManager.SQL.OrderInfo(res);
                    SetOrderInfo(order);

                    // Any pay_card_result other than "0000" counts as a failed card charge.
                    // Confirming the prompt restarts billing in the charge window, and the dialog
                    // stays open.
                    if (!order.pay_card_result.Equals("0000"))
                    {
                        new ShowInfoDialog(this, "알림", $"결제에 실패 하였습니다. {data.CardAmt}", "결제등록")
                        {
                            ResultCallback = (result) =>
                            {
                                if (result == true)
                                {
                                    _ChargeInfo.StartBillPay(true);
                                }
                            }
                        }.Show();                        

                        return;
                    }

                    // orderId is the value passed in before the save, so a first save reports 등록
                    // even though Order now holds the new id.
                    string strOut = orderId > 0 ? "수정" : "등록";
                    this.ShowResultMessage(strOut + "되었습니다."); //수배등록
                }
            }
            else
            {
                string strOut = orderId > 0 ? "수정" : "등록";
                this.ShowResultMessage(strOut + "되었습니다."); //수배등록
            }

        }

        /// <summary>
        /// Shows the result text. Only a confirmed result ends the dialog; any other result leaves
        /// the dialog open.
        /// </summary>
        private void ShowResultMessage(string str)
        {
            new ShowInfoDialog(this, "알림", str, "확인") { ResultCallback = (result) =>
                {
                    if (result == true)
                    {
                        // Success closes the previous-orders window as the close button does, and
                        // the owner's callback receives true.
                        _PreviousOrderWindow?.Close();
                        Close(true);
                    }
                }
            }.Show();
        }        

        #endregion


        #region 환자정보
        /// <summary>
        /// Makes the two gender toggles act as a pair. The clicked label is set checked explicitly,
        /// so clicking the checked toggle again keeps it checked.
        /// </summary>
        private void TgBtPatientGender_OnClick(object sender, RoutedEventArgs e)
        {
            string gender = ((ToggleButton)sender).Content.ToString();
            TgBtPatientGenderMale.IsChecked = TgBtPatientGenderMale.Content.ToString() == gender;
            TgBtPatientGenderFemale.IsChecked = TgBtPatientGenderFemale.Content.ToString() == gender;
        }
        /// <summary>
        /// Checks only the toggle whose label equals relationship and records the value. A value
        /// that matches no label unchecks all seven but is still saved.
        /// </summary>
        private void OrderDataInitialize(string relationship)
        {
            PATIENT_MM.IsChecked = PATIENT_MM.Content.ToString() == relationship;
            PATIENT_HUSBAND.IsChecked = PATIENT_HUSBAND.Content.ToString() == relationship;
            PATIENT_WIFE.IsChecked = PATIENT_WIFE.Content.ToString() == relationship;
            PATIENT_FATHER.IsChecked = PATIENT_FATHER.Content.ToString() == relationship;
            PATIENT_MOTHER.IsChecked = PATIENT_MOTHER.Content.ToString() == relationship;
            PATIENT_SON.IsChecked = PATIENT_SON.Content.ToString() == relationship;
            PATIENT_DAUGHTER.IsChecked = PATIENT_DAUGHTER.Content.ToString() == relationship;
            OrderRelationship = relationship;
        }
        private void TbtRelationShip_OnClick(object sender, RoutedEventArgs e)
        {
            OrderRelationship = ((ToggleButton)sender).Content.ToString();
            OrderDataInitialize(OrderRelationship);
        }
        #endregion

        #region 수배정보 환자정보
        /// <summary>
        /// Content is typed object, so == compares references here, and the clicked button always
        /// matches its own Content. A null sender unchecks all three.
        /// </summary>
        private void ToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            var tb = sender as ToggleButton;
            ToggleButton_Reservation.IsChecked = (tb != null && tb.Content == ToggleButton_Reservation.Content);
            ToggleButton_Consultation.IsChecked = (tb != null && tb.Content == ToggleButton_Consultation.Content);
            ToggleButton_Details.IsChecked = (tb != null && tb.Content == ToggleButton_Details.Content);
        }

        /// <summary>
        /// Normalizes typed dates to yyyy-MM-dd when the field loses focus. Eight digits are read
        /// as yyyyMMdd and six as yyMMdd. Text that is already yyyy-MM-dd is re-emitted. Anything
        /// else, including digit strings that are not a real day, shows an error and empties the
        /// field. Blank or whitespace-only text is left as it is.
        /// </summary>
        private void TbxDay_OnLostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
            {
                if (!string.IsNullOrWhiteSpace(tb.Text))
                {
                    string input = tb.Text;
                    DateTime parsedDate;

                    // Check for yyyyMMdd or yyMMdd format
                    if (System.Text.RegularExpressions.Regex.IsMatch(input, @"^\d{8}$|^\d{6}$"))
                    {
                        if (DateTime.TryParseExact(input, new[] { "yyyyMMdd", "yyMMdd" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedDate))
                        {
                            tb.Text = parsedDate.ToString("yyyy-MM-dd");
                            return;
                        }
                    }

                    // Check for yyyy-MM-dd format
                    if (DateTime.TryParseExact(input, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedDate))
                    {
                        tb.Text = parsedDate.ToString("yyyy-MM-dd");
                        return;
                    }

                    // Invalid format
                    MessageBoxResult res = System.Windows.MessageBox.Show("날짜는 yyyy-MM-dd형식 또는 숫자로만 이루어진 8자 또는 6자로 입력해 주세요", "입력오류", MessageBoxButton.OK, MessageBoxImage.Error);
                    tb.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Copies the picked date into TbxDay. A cleared picker writes null because of the ?.
        /// operator.
        /// </summary>
        private void DpDay_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            var dp = sender as DatePicker;
            this.TbxDay.Text = dp.SelectedDate?.ToString("yyyy-MM-dd");            
        }

        private void TbTime_OnGotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// For a saved order a notice appears first, and the time list opens only when the notice
        /// is confirmed. For a new order it opens directly.
        /// </summary>
        private void CTbTime_OnCMouseDown(object sender, RoutedEventArgs e)
        {
            if (Order != null && Order.order_id > 0)
            {
                // 수정불가
                new ShowInfoDialog(this, "확인", "기존 수배내역은 수정이 불가합니다 수배등록이 필요하다면\n신규등록 해주시 바랍니다.", "확인")
                {
                    ResultCallback = (result) =>
                    {
                        if (result == true)
                        {
                            this.ShowTimeList(sender);
                        }
                    }
                }.Show();

                return;
            }
            this.ShowTimeList(sender);
        }

        /// <summary>
        /// Opens the time list below the clicked block: 6 left and 80 below its screen origin. The
        /// list receives the other block's current text and whether the start time is being picked.
        /// On confirm, the chosen value goes into StartTime24 or EndTime24 and into the clicked
        /// block.
        /// </summary>
        private void ShowTimeList(object sender)
        {
            if (sender is CustomTextBlock ctb)
            {
                string currentTime = ctb.CText.Replace(" ", "").Trim();

                Point pos = ctb.PointToScreen(new Point(0, 0));

                bool isStartTimeSelect = ctb.Name == CtbStartTime.Name;

                string selectedTime = isStartTimeSelect ? CtbEndTime.CText : CtbStartTime.CText;

                var timeListDialog = new TimeListDialog(this, selectedTime, isStartTimeSelect, Scale);
                timeListDialog.Left = pos.X - 6;
                timeListDialog.Top = pos.Y + 80;
                timeListDialog.ResultCallback = (result) =>
                {
                    if (result == true)
                    {
                        if (isStartTimeSelect)
                        {
                            StartTime24 = timeListDialog.selectedTime24;
                        }
                        else
                        {
                            EndTime24 = timeListDialog.selectedTime24;
                        }

                        ctb.CText = timeListDialog.selectedTime24 ?? "";

                        if (_ChargeInfo != null)
                        {
                            if (!string.IsNullOrEmpty(StartTime24))
                            {
                                if (!string.IsNullOrEmpty(EndTime24))
                                {
                                    // The charge window's duration label is refreshed only once both the
                                    // start and end times are set. The returned minutes are discarded.
                                    _ = _ChargeInfo.TimeCalc(StartTime24, EndTime24);
                                }
                            }                            
                        }
                    }
                };
                timeListDialog.Show();
            }
        }        

        /// <summary>
        /// The three manager-preference buttons share SetManagerGender, which checks only the
        /// clicked label.
        /// </summary>
        private void TgBtAnyone_OnClick(object sender, RoutedEventArgs e)
        {
            SetManagerGender(((ToggleButton)sender).Content.ToString());
        }

        private void TgBtMale_OnClick(object sender, RoutedEventArgs e)
        {
            SetManagerGender(((ToggleButton)sender).Content.ToString());
        }

        private void TgBtFemale_OnClick(object sender, RoutedEventArgs e)
        {
            SetManagerGender(((ToggleButton)sender).Content.ToString());
        }

        private void SetManagerGender(string gender)
        {
            ToggleButton_Anyone.IsChecked = ToggleButton_Anyone.Content.ToString() == gender;
            ToggleButton_Male.IsChecked = ToggleButton_Male.Content.ToString() == gender;
            ToggleButton_Female.IsChecked = ToggleButton_Female.Content.ToString() == gender;
        }

        /// <summary>
        /// Searches guests whose phone ends with the entered digits within the selected center,
        /// after dashes are removed. More than 7 characters are required. One match loads that
        /// guest, several matches show the pick list, and no match passes the raw text to
        /// GuestData, which may start the new-guest prompt.
        /// </summary>
        private void BtGuestSearch_OnClick(object sender, RoutedEventArgs e)
        {
            _KeywordSearchResults.Visibility = Visibility.Collapsed;

            string tel = TbxGuestPhoneSearch.Text.Replace("-", "").Trim();

            int coId = ((dynamic)_CenterList[CmbHospital.SelectedIndex]).id;

            if (tel.Length > 7)
            {
                this._guestInfos = MainWindow.dbManager.Guest.selectGuestByTelEnd(coId, tel);
                if (_guestInfos.Count == 1)
                {
                    dynamic guest = _guestInfos[0];
                    GuestData(guest.co_id, guest.tel, true);
                    return;
                }

                if (_guestInfos.Count > 1)
                {
                    _KeywordSearchResults.ItemsSource = this._guestInfos;

                    _KeywordSearchResults.Visibility = Visibility.Visible;

                    return;
                }

                GuestData(coId, tel, true);
                return;
            }

            new ShowInfoDialog(this, "알림", "검색할수 있는 정보가 없습니다.", "확인").Show();
        }

        /// <summary>
        /// SelectedIndex is used against _guestInfos because that list is the ItemsSource.
        /// Collapsing the list before loading the guest hides it again.
        /// </summary>
        private void lvGuestTel4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(_KeywordSearchResults.SelectedItem != null)
            {
                dynamic item = _guestInfos[_KeywordSearchResults.SelectedIndex];
                int coId = item.co_id;
                string tel = item.tel;

                _KeywordSearchResults.Visibility = Visibility.Collapsed;

                GuestData(coId, tel, true);
            }
        }

        /// <summary>
        /// Opens the address search and writes the pick into whichever address block was clicked.
        /// The road address is preferred, with address_name used when it is empty. A non-empty
        /// place name is appended, so "X" with place "Y" becomes "X (Y)". y is stored as latitude
        /// and x as longitude.
        /// </summary>
        private void CTbAddress_OnClick(object sender, RoutedEventArgs e)
        {            
            bool isHospital = (sender as CustomTextBlock).Name == CTbHospitalAddress.Name;

            AddressSearch addressDialog = new AddressSearch(this, isHospital);
            addressDialog.ResultCallback = (result) =>
            {
                if(result == true)
                {
                    string address = addressDialog.SelectedAddress.road_address_name != "" ? addressDialog.SelectedAddress.road_address_name : addressDialog.SelectedAddress.address_name;
                    string address_place = addressDialog.SelectedAddress.place_name;

                    double lat = addressDialog.SelectedAddress.y;
                    double lng = addressDialog.SelectedAddress.x;

                    if (address_place != "")
                    {
                        address += " (" + address_place + ")";
                    }

                    if ((sender as CustomTextBlock).Name == CTbHospitalAddress.Name)
                    {
                        CTbHospitalAddress.CText = address;

                        HospitalLocation.address = address;

                        HospitalLocation.lat = lat;
                        HospitalLocation.lng = lng;

                        return;
                    }

                    if ((sender as CustomTextBlock).Name == CTbMeetingAddress.Name)
                    {
                        CTbMeetingAddress.CText = address;

                        MeetingLocation.address = address;
                        MeetingLocation.lat = lat;
                        MeetingLocation.lng = lng;

                        return;
                    }

                    if ((sender as CustomTextBlock).Name == CTbReturnAddress.Name)
                    {
                        CTbReturnAddress.CText = address;

                        ReturnLocation.address = address;
                        ReturnLocation.lat = lat;
                        ReturnLocation.lng = lng;
                    }

                }
            };
            addressDialog.Show();
        }

        /// <summary>
        /// Setting Topmost false and then true again brings the list back in front after this
        /// window, which is also Topmost, moves. It is then repositioned.
        /// </summary>
        private void PreviousOrderWindow_LocationChanged(object sender, EventArgs e)
        {
            if(_PreviousOrderAttached)
            {
                if (_PreviousOrderWindow != null)
                {
                    _PreviousOrderWindow.Topmost = false;
                    _PreviousOrderWindow.Topmost = true;
                }
                SyncPreviousOrderWindowPosition();
            }
        }        

        /// <summary>
        /// Puts the list at this window's left edge, overlapping its bottom by 15*Scale. With Top
        /// 100, Height 800 and Scale 1, the list's Top is 885. Left, Top or Height can be NaN
        /// before WPF has sized the window, and in that case nothing is moved.
        /// </summary>
        private void SyncPreviousOrderWindowPosition()
        {
            if (_PreviousOrderWindow == null)
                return;

            if (!double.IsNaN(this.Left) && !double.IsNaN(this.Top) && !double.IsNaN(this.Height))
            {
                _PreviousOrderWindow.Left = this.Left;
                _PreviousOrderWindow.Top = this.Top + this.Height - 15 * Scale;
            }
        }

        /// <summary>
        /// Turning the snap back on realigns the list at once instead of waiting for the next move.
        /// </summary>
        public void SetPreviousOrdersSnap(bool enableSnap)
        {
            _PreviousOrderAttached = enableSnap;
            if(_PreviousOrderAttached)
            {
                this.SyncPreviousOrderWindowPosition();
            }
        }

        /// <summary>
        /// The 10 ms delay lets construction finish first. This window then moves 420 to the left
        /// to make room, and the charge window is created, given the current guest, shown and
        /// aligned. The handler is removed before it is added so repeated calls never attach it
        /// twice.
        /// </summary>
        private async void ShowChargeDialog()
        {
            try
            {
                await Task.Delay(10);
                this.Left -= 420;
                _ChargeInfo = new ChargeDialog(this);
                _ChargeInfo.SetGuestInfo(this._GuestInfo);

                _ChargeInfo.ResultCallback = (result) =>
                {
                    if (result == true)
                    {
                        _ChargeInfo = null;
                    }
                };
                this._ChargeInfo.Show();
                this.SyncChargeWindowPosition();

                LocationChanged -= ChargeWindow_LocationChanged;

                LocationChanged += ChargeWindow_LocationChanged;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Re-raises the charge window and keeps it aligned while the snap flag is on, in the same
        /// way as the previous-orders handler.
        /// </summary>
        private void ChargeWindow_LocationChanged(object sender, EventArgs e)
        {
            if (_ChargeAttached)
            {
                if (_ChargeInfo != null)
                {
                    _ChargeInfo.Topmost = false;
                    _ChargeInfo.Topmost = true;
                }
                SyncChargeWindowPosition();
            }
        }

        /// <summary>
        /// Places the charge window on this window's right edge with a 15*Scale overlap. With Left
        /// 80, Width 900 and Scale 1, its Left is 965, and its Top matches this window's Top.
        /// </summary>
        private void SyncChargeWindowPosition()
        {
            if (_ChargeInfo == null)
                return;

            if (!double.IsNaN(this.Left) && !double.IsNaN(this.Top) && !double.IsNaN(this.Height))
            {
                _ChargeInfo.Left = this.Left + this.Width - 15 * Scale; //그림자가 보이도록 조금 겹치게 배치
                _ChargeInfo.Top = this.Top;
            }
        }

        /// <summary>
        /// Re-enabling the snap realigns the charge window at once.
        /// </summary>
        public void SetChargeSnap(bool enableSnap)
        {
            _ChargeAttached = enableSnap;
            if (_ChargeAttached)
            {
                this.SyncChargeWindowPosition();
            }
        }

        /// <summary>
        /// Copies only the patient fields of an order into the form, in the same way as the patient
        /// part of SetOrderInfo.
        /// </summary>
        public void AccompanyInfoSend(ACCoOrder order)
        {
            TbxPatientName.CText = order.patient_name;
            TbxPatientTel.CText = order.patient_tel;
            CmbBirthYear.Text = order.patient_birthyear.ToString();
            TgBtPatientGenderMale.IsChecked = order.patient_gender == (string)TgBtPatientGenderMale.Content;
            TgBtPatientGenderFemale.IsChecked = order.patient_gender == (string)TgBtPatientGenderFemale.Content;
            TbxPatientWeight.CText = order.patient_weight;
            OrderDataInitialize(order.patient_relationship);
        }

        /// <summary>
        /// Replaces the meeting address text and coordinates; the saved text comes from these
        /// controls.
        /// </summary>
        public void MeetingAddressSend(ACCoOrder order)
        {
            CTbMeetingAddress.CText = order.meeting_address;
            TbxMeeting.CText = order.meeting_detail;
            MeetingLocation.lat = order.meeting_lat;
            MeetingLocation.lng = order.meeting_lng;
        }

        public void HospitalAddressSend(ACCoOrder order)
        {
            this.CTbHospitalAddress.CText = order.hospital_address;
            this.TbxHospitalAddressSub.CText = order.hospital_detail;
            this.HospitalLocation.lat = order.hospital_lat;
            this.HospitalLocation.lng = order.hospital_lng;
        }

        /// <summary>
        /// When the separate return checkbox is checked, the order's return address and coordinates
        /// are copied. Otherwise nothing is copied, and a notice appears only if the order's joined
        /// return address and detail differ from its meeting pair.
        /// </summary>
        public void ReturnAddressSend(ACCoOrder order)
        {
            if (CBGoingToHospital.IsChecked.GetValueOrDefault())
            {
                CTbReturnAddress.CText = order.return_address;
                TbxReturn.CText = order.return_detail;
                ReturnLocation.lat = order.return_lat;
                ReturnLocation.lng = order.return_lng;
            }
            else
            {
                string meeting = order.meeting_address + order.meeting_detail;
                string goHospital = order.return_address + order.return_detail;

                if (!meeting.Equals(goHospital))
                {
                    new ShowInfoDialog(this, "알림", "복귀지와 만날장소가 다릅니다.", "확인").Show();
                }                
            }
            
        }

        /// <summary>
        /// Applies every part of an order. The return part runs last and reads the checkbox as it
        /// currently stands.
        /// </summary>
        public void ReturnAllInfoSend(ACCoOrder order)
        {
            this.AccompanyInfoSend(order);
            this.MeetingAddressSend(order);
            this.HospitalAddressSend(order);
            this.ReturnAddressSend(order);
        }

        /// <summary>
        /// Reopens the previous-order list for the known guest. It uses the center at the combo
        /// box's SelectedIndex, which GuestData has already locked to the guest's center.
        /// </summary>
        private void BtPreviousOrder_OnClick(object sender, RoutedEventArgs e)
        {
            if(_GuestInfo != null)
            {
                int coId = ((dynamic)_CenterList[CmbHospital.SelectedIndex]).id;
                ShowPreviousOrderList(coId, _GuestInfo.tel);
            }
        }

        /// <summary>
        /// Hides the reopen button and closes any list already shown before querying. A new list is
        /// opened only when the query returns at least one order.
        /// </summary>
        private void ShowPreviousOrderList(int coId, string guestPhoneNumber)
        {
            BtPreviousOrder.Visibility = Visibility.Collapsed;

            if (_PreviousOrderWindow != null)
            {
                _PreviousOrderWindow.Close();
                this._PreviousOrderWindow = null;
            }

            List<ACCoOrder> orders = MainWindow.dbManager.SQL.PreviousOrders(coId, guestPhoneNumber);
            if (orders.Count > 0)
            {
                this.ShowOpenPreviousOrderList(orders);
            }
            
        }        

        /// <summary>
        /// The delay lets the caller finish before the window opens. This window moves up by 100
        /// when Top is above 100 to make room, so Top 150 becomes 50 and Top 90 stays. The list's
        /// true result shows the reopen button again. The move handler is added the same
        /// remove-then-add way as for the charge window.
        /// </summary>
        private async void ShowOpenPreviousOrderList(List<ACCoOrder> orders)
        {            
            try
            {
                await Task.Delay(10);

                if (this.Top > 100)
                {
                    this.Top -= 100;
                }

                _PreviousOrderWindow = new GuestPreviousOrders(this, orders);
                _PreviousOrderWindow.ResultCallback = (result) =>
                {
                    if (result == true)
                    {
                        BtPreviousOrder.Visibility = Visibility.Visible;
                        _PreviousOrderWindow = null;
                    }
                };
                _PreviousOrderWindow.Show();
                this.SyncPreviousOrderWindowPosition();

                LocationChanged -= PreviousOrderWindow_LocationChanged;

                LocationChanged += PreviousOrderWindow_LocationChanged;
            }
            catch (Exception ex)
            {

            }
        }        

        private void BtManagerAssignCancel_OnClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Enter runs the search button handler directly; that handler reads neither sender nor e,
        /// so nulls are passed.
        /// </summary>
        private void TbxGuestPhoneSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.BtGuestSearch_OnClick(null, null);
            }
        }
        #endregion
    }
}
