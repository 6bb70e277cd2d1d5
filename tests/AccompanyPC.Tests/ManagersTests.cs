using System.Linq;
using AccompanyPC.Common;
using AccompanyPC.Models;
using AccompanyPC.Sql;
using Xunit;

namespace AccompanyPC.Tests
{
    /// <summary>
    /// The care-manager jobs at the ManagerRepo calls ManagersPage, ManagerInfo, ManagerDepositDialog and
    /// ManagerLocationDialog make, against the stand-in (company path 2 센타 > 3 지사 > 4 회원사).
    /// </summary>
    public class ManagersTests
    {
        /// <summary>
        /// The helper reads tables directly, so tests can check what was stored and not only what
        /// the repo hands back.
        /// </summary>
        private readonly ManagerRepo repo = TestDb.Db.Manager;
        private readonly SQLHelper sql = new SQLHelper();

        public ManagersTests()
        {
            // xUnit builds a new instance for every fact, so each one starts signed in.
            TestDb.SignIn();
        }

        // What ManagerInfo's save sends for a new manager (manager_id 0).
        private ManagerData Form(string name, string tel) => new ManagerData
        {
            co_id = 4, manager_id = 0, state = 0, name = name, tel = tel, jumin_no = "9001011",
            gender = "여", address = "서울 강남구 테헤란로 1", address_detail = "101호", license_nurse = true,
            license_other = "", introduce = "소개", insurance_type = -1, insurance_number = "",
            insurance_start = "2024-01-01", insurance_end = "2024-12-31", withdrawal_account_bank = "",
            withdrawal_account_no = "", withdrawal_account_name = "",
        };

        private ACCoManager Register(string name, string tel)
        {
            Assert.True(repo.ManagerRegister(Form(name, tel)).result);
            // Single() fails on zero or several matches, so every test registers a name no other
            // test uses.
            return repo.GetManagerList(0, 0, 0, 0, "이 름", name).Single();
        }

        [Fact]
        public void RegisterStoresEncryptedNumbersAndEditRewritesTheManager()
        {
            SqlResult added = repo.ManagerRegister(Form("등록매니저", "01011112222"));
            Assert.Equal("매니저가 등록되었습니다.", added.msg);

            ACCoManager m = repo.GetManagerList(0, 0, 0, 0, "이 름", "등록매니저").Single();
            // The stored number and jumin_no come back decrypted, and co_id 4 is filled out to its
            // company path 2 > 3 > 4.
            Assert.Equal(("01011112222", "9001011", 2, 3, 4, "강남회원사"), (m.tel, m.jumin_no, m.center_id, m.jisa_id, m.member_id, m.member_name));
            Assert.Equal(("2024-01-01", true, (int)ManagerState.신청), (m.insurance_start, m.license_nurse, m.state));

            // The raw column must differ from the plain number and decrypt back to it.
            var stored = sql.GetQueryToTable("SELECT tel, jumin_no FROM CO_MANAGER WHERE manager_id = " + m.manager_id).Rows[0];
            Assert.NotEqual("01011112222", stored["tel"]);
            Assert.Equal("01011112222", AES.DecryptText(stored["tel"].ToString()));
            Assert.Equal("9001011", AES.DecryptText(stored["jumin_no"].ToString()));

            // Form carries no face icon, so the edit below has to leave this column as it is.
            sql.RunQueryEx("UPDATE CO_MANAGER SET my_face_icon_url = 'face.png' WHERE manager_id = " + m.manager_id);
            ManagerData edit = Form("수정매니저", "01033334444");
            edit.manager_id = m.manager_id;
            edit.state = (int)ManagerState.인증;
            SqlResult saved = repo.ManagerRegister(edit);
            Assert.Equal((true, "매니저 정보가 수정되었습니다."), (saved.result, saved.msg));

            // ManagerInfo reloads one manager with (center_id, jisa_id, member_id, manager_id).
            ACCoManager again = repo.GetManagerList(m.center_id, m.jisa_id, m.member_id, m.manager_id, "", "").Single();
            Assert.Equal(("수정매니저", "01033334444", ManagerState.인증, "face.png"), (again.name, again.tel, again.state_name, again.my_face_icon_url));

            // An id with no row is refused, not inserted as a new manager.
            edit.manager_id = 999999;
            SqlResult missing = repo.ManagerRegister(edit);
            Assert.Equal((false, "매니저 정보가 없습니다."), (missing.result, missing.msg));
        }

        [Fact]
        public void PageListHoldsEveryManagerAndTheIdsLimitIt()
        {
            ACCoManager a = Register("목록매니저A", "01055556666");
            ACCoManager b = Register("목록매니저B", "01055557777");

            // ManagersPage.RefreshList: companyNum/managerNum 9999, centerNum/jisaNum 0.
            var all = repo.GetManagerList(center_id: 0, jisa_id: 0, co_id: 9999, member_id: 9999, findType: "이 름", find: "");
            Assert.Contains(all, x => x.manager_id == a.manager_id);
            Assert.Contains(all, x => x.manager_id == b.manager_id);

            // The full path plus a manager id narrows the list to that one manager.
            Assert.Equal(new[] { b.manager_id }, repo.GetManagerList(2, 3, 4, b.manager_id, "", "").Select(x => x.manager_id));
            // Ids that match nothing give an empty list, never the whole list.
            Assert.Empty(repo.GetManagerList(0, 0, 1, 0, "", ""));
            Assert.Empty(repo.GetManagerList(99, 0, 0, 0, "", ""));
        }

        [Fact]
        public void VirtualAccountIsIssuedOnce()
        {
            ACCoManager m = Register("가상계좌매니저", "01012120000");

            SqlResult first = repo.VirtualAccountIssuance(m.manager_id);
            string account = repo.GetManagerList(0, 0, 0, m.manager_id, "", "").Single().virtual_account_name;
            Assert.Equal((true, "가상계좌가 발급되었습니다. " + account), (first.result, first.msg));
            // The account is "9100" plus the id padded to 8 digits: manager_id 42 gives
            // "910000000042".
            Assert.Equal("9100" + m.manager_id.ToString("D8"), account);

            // A second issue is refused and keeps the first account.
            SqlResult second = repo.VirtualAccountIssuance(m.manager_id);
            Assert.Equal((false, "이미 발급된 가상계좌가 있습니다."), (second.result, second.msg));
        }

        [Fact]
        public void DepositAddsToMileageAndTheMoneyBook()
        {
            ACCoManager m = Register("예치금매니저", "01013130000");

            // sub_type 1 is booked as 증정 and 0 as 충전; the balance adds up, 5000 + 3000 = 8000.
            SqlResult gift = repo.ManagerSaveMoney(m.manager_id, 1, 5000, "첫 증정");
            SqlResult topUp = repo.ManagerSaveMoney(m.manager_id, 0, 3000, "");
            Assert.Equal((true, "증정 완료, 잔액 5000"), (gift.result, gift.msg));
            Assert.Equal((true, "충전 완료, 잔액 8000"), (topUp.result, topUp.msg));
            // Mileage is the balance with a thousands separator.
            Assert.Equal("8,000", repo.GetManagerList(0, 0, 0, m.manager_id, "", "").Single().Mileage);

            var book = sql.GetQueryToTable("SELECT sub_type, amount, balance FROM CO_MANAGER_SAVE_MONEY WHERE manager_id = "
                                           + m.manager_id + " ORDER BY nid").Rows;
            Assert.Equal("증정/5000/5000 충전/3000/8000",
                string.Join(" ", book.Cast<System.Data.DataRow>().Select(r => $"{r[0]}/{r[1]}/{r[2]}")));

            // Money for an unknown manager is refused.
            Assert.False(repo.ManagerSaveMoney(999999, 0, 1000, "").result);
        }

        [Fact]
        public void LocationsAreThoseOfSignedInManagers()
        {
            ACCoManager on = Register("위치매니저", "01014140000");
            ACCoManager off = Register("미접속매니저", "01014141111");
            // Only managers with login_state TRUE are listed; the second one is never set.
            sql.RunQueryEx("UPDATE CO_MANAGER SET login_state = TRUE, lat = 37.5, lng = 127.03 WHERE manager_id = " + on.manager_id);

            var list = repo.GetManagerLocationList();

            ACCoManagerLocation loc = list.Single(x => x.manager_id == on.manager_id);
            Assert.Equal(("서울센타", "강남지사", "01014140000", 37.5, 127.03), (loc.center_name, loc.jisa_name, loc.tel, loc.lat, loc.lng));
            Assert.DoesNotContain(list, x => x.manager_id == off.manager_id);
        }

        [Fact]
        public void OtherPublicCalls()
        {
            ACCoManager m = Register("기타매니저", "01015150000");
            int id = m.manager_id;

            Assert.Equal("01015150000", repo.ManagerTelSearch(id));
            // The calc list shows the number with dashes, while ManagerTelSearch gives bare
            // digits.
            Assert.Equal("010-1515-0000", repo.GetManagerCalcList(0, 0, 4, id).Single().tel);

            SqlResult cert = repo.Update_State_Cert(id, (int)ManagerState.인증);
            SqlResult wd = repo.WithdrawalAccountRegister(id, "국민", "123-45", "기타매니저");
            Assert.Equal((true, "상태가 변경되었습니다.", true, "출금계좌가 등록되었습니다."), (cert.result, cert.msg, wd.result, wd.msg));
            ACCoManager after = repo.GetManagerList(0, 0, 0, id, "", "").Single();
            Assert.Equal((ManagerState.인증, "국민", "123-45"), (after.state_name, after.withdrawal_account_bank, after.withdrawal_account_no));

            // States 1, 2 and 6 fall on the 1st, 2nd and 6th; the schedule keeps only states 1 and
            // 2, in date order.
            foreach (int state in new[] { 1, 2, 6 })
                sql.RunQueryEx($"INSERT INTO ACCo_Order (co_id, state, manager_id, accompany_dt, accompany_time_start, accompany_time_end) VALUES (4, {state}, {id}, '2030-05-0{state}', '09:00', '11:00')");
            var schedule = repo.GetManagerScheduleList(id);
            Assert.Equal("1 2030-05-01 09:00 11:00,2 2030-05-02 09:00 11:00",
                string.Join(",", schedule.Select(s => $"{s.state} {s.accompany_dt} {s.accompany_time_start} {s.accompany_time_end}")));

            // total_count counts all three orders; isaccompany is 1 because of the order on this
            // day, and state2_count counts the state-2 one.
            ACCoManagerAssign assign = repo.GetManagerAssignList(4, "2030-05-02").Single(x => x.manager_id == id);
            Assert.Equal((3, 1, 1, "01015150000"), (assign.total_count, assign.isaccompany, assign.state2_count, assign.tel));
            // The state-6 order on the 6th does not make the manager busy that day.
            Assert.Equal(0, repo.GetManagerAssignList(4, "2030-05-06").Single(x => x.manager_id == id).isaccompany);
        }
    }
}
