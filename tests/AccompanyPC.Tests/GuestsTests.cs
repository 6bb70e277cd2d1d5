using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using AccompanyPC.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AccompanyPC.Tests
{
    /// <summary>
    /// Guests, companions, billing keys and the payment log: the calls GuestPage, NewGuestDialog,
    /// CompanionInputDialog, BillKeyManager/BillKeyRegister and ShowBillKeyLog make, against the stand-ins.
    /// </summary>
    public class GuestsTests
    {
        /// <summary>
        /// Each guest gets its own number: 0107 plus a 7-digit serial makes 11 digits, so a search
        /// by phone matches one row.
        /// </summary>
        static int _serial;
        readonly SQLHelper sql = new SQLHelper();

        // A guest saved as NewGuestDialog saves a new one (GuestId 0), with a phone number of its own.
        static ACCoGuest NewGuest(int coId, string name) =>
            TestDb.Db.Guest.RegisterGuest(new ACCoGuest
            {
                CoId = coId, GuestId = 0, Name = name, tel = "0107" + (++_serial).ToString("0000000"), Gender = "남",
                Birth = "1960-01-02", Email = "guest@localhost", Address = "서울특별시 강남구 테헤란로 1", AddressDetail = "1층"
            });

        static List<ACCoGuest> GuestList(int coId, string keyword) =>
            TestDb.Internal<List<ACCoGuest>>(TestDb.Db.Guest, "searchGuest", coId, "", keyword);

        static List<ACCoPatient> Patients(int nurseId, string isHomeCare) =>
            TestDb.Internal<List<ACCoPatient>>(TestDb.Db.Patient, "selectPatientListForNurse", nurseId, isHomeCare);

        static Task<ApiResponse<JObject>> RegisterCard(ACCoGuest g, string cardNo) =>
            new RestAPI().PostAsync<JObject>(ApiType.BillkeyRegister, new BillKeyRegisterRequest
            {
                CoID = g.CoId, GuestID = g.GuestId, UserID = "admin", MID = "mid0002", EncodeKey = "enc0002", CardNo = cardNo,
                ExpMonth = "12", ExpYear = (DateTime.Now.Year % 100 + 1).ToString("00"), BuyerName = g.Name, BuyerTel = g.Tel,
                BuyerEmail = g.Email, Dev = false
            });

        [Fact]
        public void NewGuestsGetTheirOwnIdAndAnEditChangesTheSameRow()
        {
            var first = NewGuest(2, "김보호");
            var second = NewGuest(2, "이보호");
            Assert.True(first.GuestId > 0);
            Assert.Equal(2, first.CoId);
            // Consecutive ids hold only while no other guest is inserted between the two saves.
            Assert.Equal(first.GuestId + 1, second.GuestId);
            Assert.Equal("김보호", first.Name);
            Assert.Equal("1층", first.AddressDetail);

            // A nonzero GuestId updates that row rather than adding a new one.
            var edited = TestDb.Db.Guest.RegisterGuest(new ACCoGuest
            {
                CoId = 2, GuestId = first.GuestId, Name = "김수정", tel = first.tel, Gender = "여", Birth = "1961-03-04",
                Email = "", Address = "서울특별시 서초구", AddressDetail = "2층"
            });

            Assert.Equal(first.GuestId, edited.GuestId);
            Assert.Equal("김수정", edited.Name);
            Assert.Equal("여", edited.Gender);
            var row = GuestList(2, first.tel).Single();
            Assert.Equal(("서울특별시 서초구", "2층"), (row.Address, row.AddressDetail));
        }

        [Fact]
        public void GuestListIsTheSignedInUsersCenterAndSearchesNameAndPhone()
        {
            var user = TestDb.SignIn();
            var mine = NewGuest(2, "박목록");
            var other = NewGuest(1, "박본사");
            // Listing also fills CommonValues.CBillInfo from the center's company row, so the
            // merchant id has to be set first.
            sql.RunQueryEx("UPDATE ACCo_Company SET bill_mid = 'mid0002' WHERE co_id = 2");

            var list = GuestList(user.coCenter.co_id, "");

            Assert.Contains(list, g => g.GuestId == mine.GuestId && g.CenterName == "서울센타" && g.Tel == mine.tel);
            Assert.DoesNotContain(list, g => g.GuestId == other.GuestId);
            Assert.Equal(2, CommonValues.CBillInfo.CoID);
            Assert.Equal("mid0002", CommonValues.CBillInfo.MID);
            Assert.Equal(mine.GuestId, GuestList(2, "박목록").Single().GuestId);
            // Searching by the tail of the number, with the first five characters dropped, still
            // finds the one guest.
            Assert.Equal(mine.GuestId, GuestList(2, mine.tel.Substring(5)).Single().GuestId);
        }

        [Fact]
        public async Task GuestByPhoneCarriesItsCardsAndTheCentersMerchant()
        {
            var g = NewGuest(2, "최카드");
            sql.RunQueryEx("UPDATE ACCo_Company SET bill_mid = 'mid0002', bill_encodekey = 'enc0002', bill_cancelpwd = '1234' WHERE co_id = 2");
            Assert.True((await RegisterCard(g, "9410123456781234")).IsSuccess);
            // Cleared so that the assertion below shows selectGuest loads the merchant info again.
            CommonValues.CBillInfo = null;

            var found = TestDb.Db.Guest.selectGuest(2, g.tel);

            Assert.Equal(g.GuestId, found.GuestId);
            Assert.Equal("최카드", found.Name);
            // Stored card numbers keep only the first six and last four digits.
            Assert.Equal("941012******1234", found.BillKey.Single().CardNo);
            Assert.Equal("1234", CommonValues.CBillInfo.CancelPwd);
            // An unknown number gives null, not an empty guest.
            Assert.Null(TestDb.Db.Guest.selectGuest(2, "01000000009"));

            // Substring(3) drops the 010 prefix, so the match is on the end of the number.
            var byDigits = TestDb.Internal<List<object>>(TestDb.Db.Guest, "selectGuestByTelEnd", 2, g.tel.Substring(3));
            Assert.Equal(g.tel, TestDb.Prop(byDigits.Single(), "tel"));
            // guest_id comes back as text.
            Assert.Equal(g.GuestId.ToString(), TestDb.Prop(byDigits.Single(), "guest_id"));
        }

        [Fact]
        public async Task CardIsRegisteredListedAndDeleted()
        {
            var g = NewGuest(2, "정결제");

            var registered = await RegisterCard(g, "5310987654321098");

            Assert.Equal("Y", registered.Data.GetValue("success").ToString());
            var key = TestDb.Db.SQL.BillKeyList(2, g.GuestId).Single();
            Assert.Equal("531098******1098", key.CardNo);
            Assert.Equal(key.BID, TestDb.Db.Guest.selectBillKey(2, g.GuestId).Single().BID);


            // 0 means the key was deleted. The nid is passed as a string.
            Assert.Equal(0, TestDb.Db.SQL.BillKeyDelete(2, g.GuestId, key.NID.ToString()));
            Assert.Empty(TestDb.Db.SQL.BillKeyList(2, g.GuestId));
        }

        [Fact]
        public void CompanionIsRegisteredEditedFoundAndDeleted()
        {
            var g = NewGuest(2, "한보호");
            TestDb.Db.Patient.RegistCompanion(new ACCoPatient { GuestId = g.GuestId, GuestTel = g.tel, PatientId = 0, Name = "한환자",
                Tel = "01011112222", Gender = "여", BirthYear = 1950, Weight = 55, Relationship = "부모" }, out bool saved);
            Assert.True(saved);
            // GuestPage's list of the guest's companions, which opens the edit form with these values.
            var p = TestDb.Db.Patient.selectCompanionList(g.GuestId).Single();
            Assert.Equal(new object[] { "한환자", "01011112222", "여", 1950, 55, "부모" },
                new object[] { p.Name, p.Tel, p.Gender, p.BirthYear, p.Weight, p.Relationship });

            // The edit form sends the patient's own id and the birth year typed in.
            TestDb.Db.Patient.RegistCompanion(new ACCoPatient { GuestId = 0, GuestTel = "", PatientId = p.PatientId, Name = "한수정",
                Tel = "01011113333", Gender = "여", BirthYear = 1951, Weight = 56, Relationship = "형제" }, out saved);
            Assert.True(saved);
            var edited = TestDb.Db.Patient.selectCompanionList(g.GuestId).Single();
            Assert.Equal(new object[] { p.PatientId, "한수정", 1951, 56, "형제", g.tel },
                new object[] { edited.PatientId, edited.Name, edited.BirthYear, edited.Weight, edited.Relationship, edited.GuestTel });

            sql.RunQueryEx($"UPDATE ACCoPatient SET IsHomeCare = 'Y', NurseId = 7 WHERE PatientId = {p.PatientId}");
            var home = Patients(7, "Y").Single();
            // args[1] is the out flag of selectLoginInfo, and the call writes it back into the
            // array. The same array is reused after the name change to get false.
            var args = new object[] { home, null };
            var login = TestDb.Internal<ACCoPatient>(TestDb.Db.Patient, "selectLoginInfo", args);
            Assert.Equal(new object[] { true, p.PatientId, 1951 }, new object[] { args[1], login.PatientId, login.BirthYear });
            home.Name = "다른이름";
            TestDb.Internal<ACCoPatient>(TestDb.Db.Patient, "selectLoginInfo", args);
            Assert.Equal(false, args[1]);

            Assert.True(TestDb.Db.Patient.deletePatient(p.PatientId).result);
            Assert.Empty(Patients(7, "Y"));
        }

        [Fact]
        public void GuestOrderHistoryStepsAndPaymentLog()
        {
            TestDb.SignIn();
            var g = NewGuest(2, "윤이력");
            sql.RunQueryEx($"INSERT INTO ACCo_Order (co_id, guest_id, guest_name, guest_tel, state, accompany_dt) VALUES (2, {g.GuestId}, '윤이력', '{g.tel}', 1, '2025-05-01')");

            // Other tests' orders may name the same guest id (the Guest table does not hold their guests).
            var order = TestDb.Db.SQL.OrdersByGuestId(g.GuestId).Single(o => o.guest_name == "윤이력");
            // The date comes back as yyyy-MM-dd text.
            Assert.Equal("2025-05-01", order.accompany_dt);

            sql.RunQueryEx($"INSERT INTO ACCo_Order_Step (order_id, step, manager_id, manager_name) VALUES ({order.order_id}, '배차완료', 5, '강매니저'), ({order.order_id}, '출발', 5, '강매니저')");
            var steps = TestDb.Db.SQL.GetOrderStepList(order.order_id);
            // Steps come back in the order they were inserted.
            Assert.Equal(new[] { "배차완료", "출발" }, steps.Select(s => s.step));
            Assert.Equal("강매니저", steps[0].manager_name);

            sql.RunQueryEx($"INSERT INTO ACCo_Order_Payment_Log (co_id, guest_id, order_id, log_type, payment_method, card, card_result_cd, result) VALUES (2, {g.GuestId}, {order.order_id}, '결제승인', '기본요금', 30000, '0000', TRUE)");
            var log = TestDb.Internal<List<object>>(TestDb.Db.SQL, "BillLogList", order.co_id, 0, order.order_id).Single();
            Assert.Equal(order.order_id, TestDb.Prop(log, "order_id"));
            Assert.Equal("결제승인", TestDb.Prop(log, "log_type"));
            Assert.Equal(30000, TestDb.Prop(log, "card"));
        }
    }
}
