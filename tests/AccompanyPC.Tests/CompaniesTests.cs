using System.Collections.Generic;
using System.Linq;
using AccompanyPC.Models;
using Xunit;

namespace AccompanyPC.Tests
{
    /// <summary>
    /// The company jobs through the repo calls CompanyPage, NewCompanyDialog and the other windows make.
    /// </summary>
    public class CompaniesTests
    {
        private static ACCoCompany NewMember(string name)
        {
            var user = TestDb.SignIn();
            // Group 1, center 2 and jisa 3 with member 0 place the company as a new member under
            // the seeded 강남지사. The rates are fractions, while commission is a whole number.
            return new ACCoCompany
            {
                coGroup = new CoInfo { co_id = 1 }, coCenter = new CoInfo { co_id = 2 },
                coJisa = new CoInfo { co_id = 3 }, coMember = new CoInfo { co_id = 0 },
                active = 1, co_name = name, business_number = "123-45-67890", ceo = "홍길동", tel = "02-555-1234",
                fax = "", email = "co@localhost", address = "서울특별시 강남구", address_detail = "2층", photo_url = "",
                base_charge = 30000, base_time = 120, over_charge = 10000, over_time = 30, add_charge = 5000,
                add_time = 10, commission = 10, manager_commission_rate = 0.1f, with_holding_tex = 0.033f,
                bill_encodekey = "key", bill_mid = "mid", bill_cancelpwd = "pwd",
                user_id = user.user_id, user_name = user.user_name,
            };
        }

        [Fact]
        public void CompanyListWithTheCombosIdsHoldsTheCompaniesUnderThatJisa()
        {
            // CompanyPage.ReloadCompany with center 서울센타 and jisa 강남지사 chosen
            var list = TestDb.Db.Company.GetCompanyList(2, 3, 0, 0, "", "");

            // The jisa's own row (co_id 3) is in the list, but its center (co_id 2) is not.
            Assert.All(list, c => Assert.Equal(3, c.coJisa.co_id));
            var member = list.Single(c => c.co_id == 4);
            Assert.Equal("강남지사", member.coJisa.co_name);
            Assert.Equal("강남회원사", member.coMember.co_name);
            Assert.Equal("Polymerization", member.active_name);
            Assert.Contains(list, c => c.co_id == 3);
            Assert.DoesNotContain(list, c => c.co_id == 2);
        }

        [Fact]
        public void RegisterThenEditCompanyGivesBackTheSavedValues()
        {
            var saved = TestDb.Db.Company.RegisterCompany(NewMember("등록회원사"));

            Assert.True(saved.sql_result, saved.sql_msg);
            // The first save inserts, so isUserUpdated is false. Saving the returned object again
            // updates it and reports true.
            Assert.False(saved.isUserUpdated);
            // A member company is its own coMember.
            Assert.Equal(saved.co_id, saved.coMember.co_id);
            Assert.Equal("강남지사", saved.coJisa.co_name);
            Assert.Equal(new[] { 30000, 120, 10000, 30, 5000, 10 },
                new[] { saved.base_charge, saved.base_time, saved.over_charge, saved.over_time, saved.add_charge, saved.add_time });
            // Hyphens are stripped on save: 02-555-1234 becomes 025551234, and the business number
            // becomes 1234567890.
            Assert.Equal("025551234", saved.tel);

            saved.co_name = "수정회원사";
            saved.add_charge = 7000;
            var edited = TestDb.Db.Company.RegisterCompany(saved);

            Assert.True(edited.sql_result, edited.sql_msg);
            Assert.True(edited.isUserUpdated);
            var row = TestDb.Db.Company.GetCompanyList(0, 0, saved.co_id, 0, "", "").Single();
            Assert.Equal("수정회원사", row.co_name);
            Assert.Equal(7000, row.add_charge);
            // The float rates come back unchanged after the edit, which did not touch them.
            Assert.Equal(0.1f, row.manager_commission_rate);
            Assert.Equal(0.033f, row.with_holding_tex);
            Assert.Equal("1234567890", row.business_number);
        }

        [Fact]
        public void CompanyUnderAMemberCompanyIsRefused()
        {
            var company = NewMember("회원사아래");
            // co_id 4 is already a member company, so nothing may be registered below it.
            company.coMember = new CoInfo { co_id = 4 };

            var result = TestDb.Db.Company.RegisterCompany(company);

            Assert.False(result.sql_result);
            Assert.Equal("회원사 아래에는 등록할 수 없습니다.", result.sql_msg);
        }

        [Fact]
        public void InboundNumberIsAddedListedFoundAndDeleted()
        {
            // nid 0 adds a row, and the number is stored without hyphens. DNISNumber maps the
            // number to its company, and to 0 once it is deleted. A second company cannot take the
            // same number, and a second delete fails.
            var added = TestDb.Db.Company.RegisterInbountTel(0, 4, "02-1588-0001");

            Assert.True(added.sql_result, added.sql_msg);
            Assert.Equal("0215880001", added.tel);
            Assert.Contains(TestDb.Db.Company.GetInbountTel(4), t => t.nid == added.nid && t.tel == "0215880001");
            Assert.Equal(4, TestDb.Db.SQL.DNISNumber("0215880001"));
            Assert.False(TestDb.Db.Company.RegisterInbountTel(0, 3, "0215880001").sql_result);

            Assert.True(TestDb.Db.Company.DeleteInbountTel(4, added.nid).sql_result);
            Assert.DoesNotContain(TestDb.Db.Company.GetInbountTel(4), t => t.nid == added.nid);
            Assert.Equal(0, TestDb.Db.SQL.DNISNumber("0215880001"));
            Assert.False(TestDb.Db.Company.DeleteInbountTel(4, added.nid).sql_result);
        }

        [Fact]
        public void CompanyTreeIsWalkedGroupCenterJisaMember()
        {
            var user = TestDb.SignIn();
            List<object> tree = TestDb.Db.SQL.selectCompanyList("");

            // As NewUserDialog, CompanyPage and ManagersPage set their boxes: the group box ends on index 0, the boxes
            // below on the session's units by name; the first entry of a child list is 전체 (co_id 0).
            dynamic group = tree[0];
            dynamic center = ((IEnumerable<dynamic>)group.centerList).Single(c => (string)c.co_name == user.coCenter.co_name);
            dynamic jisa = ((IEnumerable<dynamic>)center.jisaList).Single(j => (string)j.co_name == user.coJisa.co_name);
            dynamic member = ((IEnumerable<dynamic>)jisa.memberList).Single(m => (string)m.co_name == user.coMember.co_name);

            Assert.Equal(user.coGroup.co_id, (int)group.co_id);
            // The group level has no 전체 entry; only the child lists start with one.
            Assert.All(tree.Cast<dynamic>(), g => Assert.NotEqual(0, (int)g.co_id));
            Assert.Equal(user.co_id, (int)member.co_id);
            Assert.Equal(3, (int)member.level);
            Assert.Equal(0, (int)((IEnumerable<dynamic>)jisa.memberList).First().co_id);
        }

        [Fact]
        public void CompaniesOfASecondGroupCarryThatGroup()
        {
            // CompanyPage.FilterCompany compares each row's coGroup with the chosen group.
            var newGroup = NewMember("둘째그룹");
            // Every higher level is 0 for the first company, and its returned co_id then serves as
            // the group of the second.
            newGroup.coGroup.co_id = newGroup.coCenter.co_id = newGroup.coJisa.co_id = 0;
            var group = TestDb.Db.Company.RegisterCompany(newGroup);
            var newCenter = NewMember("둘째센타");
            newCenter.coGroup.co_id = group.co_id;
            newCenter.coCenter.co_id = newCenter.coJisa.co_id = 0;
            var center = TestDb.Db.Company.RegisterCompany(newCenter);

            var list = TestDb.Db.Company.GetCompanyList(0, 0, 0, 0, "", "");

            Assert.Equal(group.co_id, list.Single(c => c.co_id == center.co_id).coGroup.co_id);
            // The seeded member keeps group 1, so filtering by group separates the two.
            Assert.Equal(1, list.Single(c => c.co_id == 4).coGroup.co_id);
        }

        [Fact]
        public void LookupListsHoldTheSeededEntries()
        {
            var sql = TestDb.Db.SQL;

            var centers = sql.selectCenterList();
            // The list starts with the 전체(삭제포함) entry, ahead of the seeded centers.
            Assert.Equal("전체(삭제포함)", TestDb.Prop(centers[0], "name"));
            Assert.Contains(centers, c => TestDb.Prop(c, "id").Equals(2) && TestDb.Prop(c, "name").Equals("서울센타") && TestDb.Prop(c, "p_id").Equals(1));

            var branch = sql.GetBranchList().Single(b => b.Name == "강남지사");
            // GetBranchList puts the branch address in Code.
            Assert.Equal("서울특별시 강남구 테헤란로 1", branch.Code);

            Assert.Contains(sql.selectCompanyActive(), c => (int)((dynamic)c).co_id == 3);
            Assert.Contains(sql.selectCallGroup(), c => (string)((dynamic)c).co_name == "서울센타");
            Assert.Contains("서초구", sql.selectSido_Sigungu().Single(s => s.sido == "서울특별시").sigungu);
            var banks = sql.GetBankList();
            // Entry 000 comes first, ahead of the seeded banks.
            Assert.Equal("000", banks[0].Code);
            Assert.Equal("KB국민은행", banks.Single(b => b.Code == "004").Name);
        }

        [Fact]
        public void JoinedMemberHasItsRoleAndALoginIdIsTakenOnce()
        {
            var repo = TestDb.Db.Company;

            // The second registration reuses the login id and is refused. GetRole gives the role
            // as a string for the first password and null for the second.
            Assert.True(repo.CompanyRegister(0, "cojoin1", "pw1", 1, "가입자", "서울", "1층", "0101234", "j@x").result);
            var again = repo.CompanyRegister(0, "cojoin1", "pw2", 1, "가입자", "", "", "", "");

            Assert.False(again.result);
            Assert.Equal("이미 사용중인 아이디입니다.", again.message);
            Assert.Equal("1", repo.GetRole("cojoin1", "pw1"));
            Assert.Null(repo.GetRole("cojoin1", "pw2"));
        }

    }
}
