using System;
using System.Globalization;
using System.Linq;
using AccompanyPC.Models;
using Xunit;
using State = AccompanyPC.Models.ACCoOrder.OrderState;

namespace AccompanyPC.Tests
{
    /// <summary>
    /// The order jobs through the repo calls OrderPage, OrderInputDialog and GuestPreviousOrders make.
    /// </summary>
    public class OrdersTests
    {
        // An order as OrderInputDialog.orderInfoSave fills it (예약 → type 2, register → 접수).
        private static ACCompanyInfo NewOrder(string guestTel)
        {
            // Signing in here gives the user id and name, and leaves every test that builds an
            // order signed in.
            var user = TestDb.SignIn();
            var data = new ACCompanyInfo
            {
                coId = 2, orderId = 0, orderType = (OrderType)2, state = (int)State.접수, UserId = user.user_id,
                UserName = user.user_name, PatientFall3month = true, PatientPastHistory = false,
                PatientAssistiveDevice = "휠체어 요청", AccompanyDt = "2026-12-20", AccompanyTimeStart = "09:00",
                AccompanyTimeEnd = "12:30", TreatmentRoom = true, Significant = "계단 주의", ManagerGender = "선호:여성",
                ManagerName = "", Cost = 30000, Commission = 3000, WithholdingTex = 990, OtherExpenseType = "",
                FinalDeposit = 26010, CashAmt = 10000, TransferAmt = 20000, AddOtherExpenseType = "",
            };
            data.aCCoGuest = new ACCoGuest { CoId = 2, GuestId = 7, Name = "김보호", tel = guestTel };
            // The dashed number is stored as bare digits (read back as 01098765432).
            data.aCCoPatient = new ACCoPatient { Name = "이환자", Tel = "010-9876-5432", Gender = "여", Weight = 62, BirthYear = 1950, Relationship = "모" };
            data.AccompanyHospital = new Poi { address = "서울병원", address_detail = "본관 3층", lat = 37.5665, lng = 126.978 };
            data.MeetingLocation = new Poi { address = "집앞", address_detail = "101동", lat = 37.4979, lng = 127.0276 };
            data.ReturnLocation = new Poi { address = "복귀지", address_detail = "정문", lat = 37.3, lng = 126.8 };
            return data;
        }

        [Fact]
        public void RegisteredOrderReadsBackWithEveryFieldAndAnEditKeepsItsId()
        {
            var data = NewOrder("01055550001");
            // orderId 0 makes a new order and returns its id; an edit returns the same id.
            int id = TestDb.Db.SQL.OrderRegister(data);

            var o = TestDb.Db.SQL.OrderInfo(id);
            Assert.Equal(new object[] { 2, "서울센타", 2, "접수", "김보호", "01055550001" },
                new object[] { o.co_id, o.co_name, o.order_type, o.StateName, o.guest_name, o.guest_tel });
            // Weight 62 reads back as "62kg", and the flags as the strings "True" and "False".
            Assert.Equal(new[] { "이환자", "01098765432", "여", "62kg", "모", "True", "False", "휠체어 요청" },
                new[] { o.patient_name, o.patient_tel, o.patient_gender, o.patient_weight, o.patient_relationship,
                        o.patient_fall_3month, o.patient_past_history, o.patient_assistive_device });
            Assert.Equal(1950, o.patient_birthyear);
            Assert.Equal(new[] { "2026-12-20", "09:00", "12:30", "서울병원", "본관 3층", "집앞", "101동", "복귀지", "정문", "계단 주의", "선호:여성", "관리자" },
                new[] { o.accompany_dt, o.accompany_time_start, o.accompany_time_end, o.hospital_address, o.hospital_detail,
                        o.meeting_address, o.meeting_detail, o.return_address, o.return_detail, o.significant, o.manager_gender, o.user_name });
            // Coordinates are rounded to 4 places before comparing, so stored doubles need not
            // match exactly.
            Assert.Equal(new[] { 37.5665, 126.978, 37.4979, 127.0276, 37.3, 126.8 },
                new[] { o.hospital_lat, o.hospital_lng, o.meeting_lat, o.meeting_lng, o.return_lat, o.return_lng }.Select(d => Math.Round(d, 4)));
            // TreatmentRoom true reads back as "입원".
            Assert.Equal("입원", o.TreatmentRoom);
            // The inputs keep cost − commission − withholding = final deposit (30000 − 3000 − 990
            // = 26010); card and point are never set and read 0.
            Assert.Equal(new[] { 30000, 3000, 990, 26010, 10000, 20000, 0, 0 },
                new[] { o.cost, o.commission, o.withholding_tex, o.final_deposit, o.pay_cash, o.pay_transfer, o.pay_card, o.pay_point });

            // OrderInputDialog saves the loaded "62kg" back as 62; 결제 saves with 정산.
            data.orderId = id;
            data.aCCoPatient.Weight = 58;
            data.state = (int)State.정산;
            Assert.Equal(id, TestDb.Db.SQL.OrderRegister(data));
            o = TestDb.Db.SQL.OrderInfo(id);
            Assert.Equal("58kg", o.patient_weight);
            Assert.Equal("정산", o.StateName);
        }

        [Fact]
        public void BoardLoadsTheOrdersChangedSinceTheTimeItGives()
        {
            int id = TestDb.Db.SQL.OrderRegister(NewOrder("01055550002"));

            // A time far in the past loads every order.
            var all = TestDb.Db.SQL.OrderSelect("2000-01-01 00:00:00");
            var order = all.Single(o => o.order_id == id);
            // update_dt is "yyyy-MM-dd HH:mm:ss"; one second later must leave this order out.
            string after = DateTime.ParseExact(order.update_dt, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                .AddSeconds(1).ToString("yyyy-MM-dd HH:mm:ss");

            // The bound is inclusive: an order updated at exactly the given time is loaded.
            Assert.Contains(TestDb.Db.SQL.OrderSelect(order.update_dt), o => o.order_id == id);
            Assert.DoesNotContain(TestDb.Db.SQL.OrderSelect(after), o => o.order_id == id);
        }

        [Fact]
        public void StateChangeFromTheBoardMenuIsStored()
        {
            int id = TestDb.Db.SQL.OrderRegister(NewOrder("01055550003"));

            var result = TestDb.Db.SQL.OrderStateUpdate(id, (int)State.시작);

            Assert.True(result.result, result.msg);
            Assert.Equal("시작", TestDb.Db.SQL.OrderInfo(id).StateName);
        }

        [Fact]
        public void ChangeOfAnUnknownOrderIsRefused()
        {
            TestDb.SignIn();

            // No order 999999 exists.
            var result = TestDb.Db.SQL.OrderCancel(999999, (int)State.취소, "고객요청");

            Assert.False(result.result);
            Assert.Equal("주문이 없습니다.", result.msg);
        }

        [Fact]
        public void CancelWithAReasonShowsTheReason()
        {
            int id = TestDb.Db.SQL.OrderRegister(NewOrder("01055550004"));

            var result = TestDb.Db.SQL.OrderCancel(id, (int)State.취소, "중복접수");

            Assert.True(result.result, result.msg);
            var o = TestDb.Db.SQL.OrderInfo(id);
            // The reason is stored as cancel_type and also shown as OrderDescription.
            Assert.Equal(new[] { "취소", "중복접수", "중복접수" }, new[] { o.StateName, o.cancel_type, o.OrderDescription });
        }

        [Fact]
        public void AssignedOrderTakesAStepAndTheJobLogListsEveryChange()
        {
            int id = TestDb.Db.SQL.OrderRegister(NewOrder("01055550005"));

            var assigned = TestDb.Db.SQL.OrderManagerAssignment(id, 5, "박매니저");
            // This result reports through message, not msg.
            Assert.True(assigned.result, assigned.message);
            Assert.Equal(id, assigned.order_id);
            var step = TestDb.Db.SQL.OrderStateStepUpdate(id, (int)State.배정, "출발");
            Assert.True(step.result, step.msg);

            var o = TestDb.Db.SQL.OrderInfo(id);
            Assert.Equal(new object[] { "배정", "출발", 5, "박매니저" }, new object[] { o.StateName, o.order_step, o.manager_id, o.manager_name });
            var jobs = TestDb.Db.SQL.JobLogSelect(id, 0);
            // Every change adds one log entry, in the order the changes were made.
            Assert.Equal(new[] { "등록", "매니저배정", "배차단계" }, jobs.Select(j => j.job));
            Assert.Equal("출발", jobs[2].memo);
            // A nid gives only the entries after it.
            Assert.Equal(new[] { "배차단계" }, TestDb.Db.SQL.JobLogSelect(id, jobs[1].nid).Select(j => j.job));
        }

        [Fact]
        public void ManagerPickedFromTheAssignListIsAssignedAndCalledByHisNumber()
        {
            int id = TestDb.Db.SQL.OrderRegister(NewOrder("01055550008"));
            // Inserted with state 1 under co_id 4 so that the assign list offers it.
            new SQLHelper().RunQueryEx("INSERT INTO CO_MANAGER (co_id, state, name, tel) VALUES (4, 1, '배정매니저', '01016160000')");

            // AssignManagerList's list, then OrderPage.AssignManager with the picked manager
            var manager = TestDb.Db.Manager.GetManagerAssignList().Single(m => m.name == "배정매니저");
            var result = TestDb.Db.Manager.ManagerManualAssign(manager.manager_id, id);

            Assert.True(result.result, result.msg);
            var o = TestDb.Db.SQL.OrderInfo(id);
            Assert.Equal(new object[] { "배정", manager.manager_id, "배정매니저" }, new object[] { o.StateName, o.manager_id, o.manager_name });
            // menu 5471 (call the manager): his number, and "" (no call) for an order nobody is assigned to
            Assert.Equal("01016160000", TestDb.Db.Manager.ManagerTelSearch(o.manager_id));
            // manager_id 0, an unassigned order, gives "" so no call is made.
            Assert.Equal("", TestDb.Db.Manager.ManagerTelSearch(0));
        }

        [Fact]
        public void PreviousOrdersAreTheGuestsOwnNewestFirst()
        {
            int first = TestDb.Db.SQL.OrderRegister(NewOrder("01055550006"));
            var later = NewOrder("01055550006");
            later.AccompanyDt = "2026-12-27";
            int second = TestDb.Db.SQL.OrderRegister(later);
            TestDb.Db.SQL.OrderRegister(NewOrder("01055550007"));

            // Only this guest's orders under co_id 2 count; the order for the other number is left
            // out.
            var orders = TestDb.Db.SQL.PreviousOrders(2, "01055550006");

            // second has the later accompany date, so it comes first.
            Assert.Equal(new[] { second, first }, orders.Select(o => o.order_id));
        }
    }
}
