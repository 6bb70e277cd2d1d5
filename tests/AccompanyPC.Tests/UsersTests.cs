using System.Linq;
using AccompanyPC.Class;
using AccompanyPC.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AccompanyPC.Tests
{
    /// <summary>
    /// Staff users as NewUserDialog, UsersPage, MyInfoDialog, PasswordChangeDialog and UserMemoDialog run them:
    /// through the repos of MainWindow.dbManager against the seeded database (company 4 강남회원사 under 1 > 2 > 3).
    /// </summary>
    public class UsersTests
    {
        // As NewUserDialog fills it: role and state are list positions, co_id the deepest chosen company, no password.
        private static ACCoUser NewUser(string loginId, string pw = null, int coId = 4) => TestDb.Db.Users.RegisterUsers(new ACCoUser
        {
            user_id = 0, co_id = coId, login_id = loginId, login_pw = pw, state = 1, role = 2,
            user_name = "김접수", tel = "01055556666", email = loginId + "@test", address = "서울", address_detail = "101호"
        });

        /// <summary>
        /// Login IDs are random so each run gets past the duplicate-ID check, unlike the fixed IDs
        /// used elsewhere.
        /// </summary>
        private static string NewId() => "u" + System.Guid.NewGuid().ToString("N").Substring(0, 12);

        [Fact]
        public void RegisterNewUserWithRoleAndStateListPositions()
        {
            // Both lists put a "선택" placeholder at index 0, so a stored role or state number is
            // its position in the list: role 2 is "접수자".
            var roles = TestDb.Db.SQL.selectUsersRole().Cast<JObject>().Select(o => (string)o["name"]).ToList();
            var states = TestDb.Db.SQL.selectUsersState().Cast<JObject>().Select(o => (string)o["name"]).ToList();
            Assert.Equal(new[] { "선택", "상담원", "접수자", "관리자" }, roles);
            Assert.Equal("啟用", states[1]);

            var saved = NewUser("kimreg");

            Assert.True(saved.sql_result, saved.sql_msg);
            // A new row is an insert, not an update, because user_id is 0.
            Assert.False(saved.isUserUpdated);
            Assert.True(saved.user_id > 1);
            Assert.Equal(roles[2], saved.role_name);
            Assert.Equal(states[1], saved.state_name);
            Assert.Equal("강남회원사", saved.coMember.co_name);
            // The branch (coJisa) is company 3, the parent of member company 4 in the seeded chain
            // 1 > 2 > 3 > 4.
            Assert.Equal(3, saved.coJisa.co_id);

            var again = NewUser("kimreg");
            Assert.False(again.sql_result);
            Assert.Equal("이미 사용중인 로그인 ID입니다.", again.sql_msg);
            // co_id 0 means no company was chosen, and the save is refused.
            Assert.Equal("소속을 선택하여 주시기 바랍니다.", NewUser("kimnoco", coId: 0).sql_msg);
        }

        [Theory]
        [InlineData(0, 0, 0, "회원명", "", true)]
        [InlineData(2, 3, 4, "회원명", "이목록", true)]
        [InlineData(0, 0, 0, "전화번호", "5566", true)]
        [InlineData(9, 0, 0, "회원명", "", false)]
        [InlineData(0, 0, 9, "회원명", "", false)]
        [InlineData(0, 0, 0, "전화번호", "이목록", false)]
        public void UserListNarrowsByCompanyIdsAndSearchText(int centerId, int jisaId, int memberId, string findType, string find, bool listed)
        {
            // The phone number contains "5566", so that row matches. The name "이목록" matches only a
            // name search, not a phone search.
            var user = TestDb.Db.Users.RegisterUsers(new ACCoUser { co_id = 4, login_id = NewId(),
                state = 0, role = 3, user_name = "이목록", tel = "01055667788" });

            var list = TestDb.Db.Users.GetUserList(centerId, jisaId, memberId, 0, findType, find);

            Assert.Equal(listed, list.Any(u => u.user_id == user.user_id));
            // A non-zero fourth argument narrows the list to that one user_id, whatever the other
            // filters say.
            Assert.Single(TestDb.Db.Users.GetUserList(0, 0, 0, user.user_id, "회원명", ""));
        }

        [Fact]
        public void EditFromUsersPageUpdatesTheRowAndKeepsThePassword()
        {
            NewUser("parkedit", "pw1234");
            // The row keeps its user_id, so saving it is an update.
            var row = TestDb.Db.Users.GetUserList(0, 0, 0, 0, "회원명", "").Single(u => u.login_id == "parkedit");

            row.user_name = "박수정";
            row.state = 2;
            row.role = 1;
            var saved = TestDb.Db.Users.RegisterUsers(row);
            var grid = new ACCoUser();
            // setValue copies the saved row into a fresh object, as the grid does, so the names
            // must already be resolved.
            grid.setValue(saved);

            Assert.True(saved.sql_result, saved.sql_msg);
            Assert.True(saved.isUserUpdated);
            Assert.Equal("박수정", grid.user_name);
            Assert.Equal("정지", grid.state_name);
            Assert.Equal("상담원", grid.role_name);
            // The old password still signs in, and it now reports the new role.
            Assert.Equal("1", TestDb.Db.Users.GetRole("parkedit", "pw1234"));
        }

        [Fact]
        public void MyInfoSavesTheSignedInUsersOwnAccount()
        {
            var me = TestDb.SignIn();
            // The seeded admin's login ID is in email form.
            Assert.True(Order.Common.Validation.IsEmail(me.login_id));

            me.tel = "01099990000";
            me.address_detail = "202호";
            var saved = TestDb.Db.Users.RegisterUsers(me);

            Assert.True(saved.sql_result, saved.sql_msg);
            Assert.Equal("사용자 정보가 수정되었습니다.", saved.sql_msg);
            Assert.True(TestDb.Db.Users.GetLogin(TestDb.AdminLogin, "admin1234"));
            // Saving one's own account refreshes "userSession" with the new values.
            Assert.Equal("01099990000", SessionManager.GetSession("userSession").tel);
            Assert.Equal("202호", SessionManager.GetSession("userSession").address_detail);
        }

        [Theory]
        [InlineData("wrong", "new5678", "new5678", false, "현재 비밀번호가 일치하지않습니다.")]
        [InlineData("pw1234", "new5678", "new0000", false, "변경하실 비밀번호와 비밀번호 확인이 일치하지않습니다.")]
        [InlineData("pw1234", "new5678", "new5678", true, "비밀번호가 변경되었습니다.")]
        public void ChangePasswordChecksCurrentAndConfirm(string now, string change, string confirm, bool changed, string msg)
        {
            string id = NewId();
            NewUser(id, "pw1234");
            // Signing in puts this user into "userSession", and ChangePassword acts on that
            // session.
            TestDb.Db.Users.GetLogin(id, "pw1234");

            var result = TestDb.Db.Users.ChangePassword(SessionManager.GetSession("userSession"), now, change, confirm);

            Assert.Equal(changed, result.result);
            Assert.Equal(msg, result.msg);
            Assert.Equal(changed, TestDb.Db.Users.GetLogin(id, "new5678"));
            // Exactly one of the two passwords works afterwards.
            Assert.Equal(!changed, TestDb.Db.Users.GetLogin(id, "pw1234"));
        }

        [Fact]
        public void MemoForTheUsersCompanySavesListsEditsAndDeletes()
        {
            TestDb.SignIn();
            Assert.Equal(4, GlobalCommon.companyData.Id);
            // Single() needs this date to hold no other memo.
            var memo = new MemoData { Id = 0, Date = "2031-03-04", CoId = GlobalCommon.companyData.Id, Title = "회의", Contents = "10시" };

            Assert.True(TestDb.Db.SQL.MemoReg(memo).result);
            var listed = TestDb.Db.SQL.MemoList("2031-03-04").Single();
            Assert.Equal(("회의", "10시", "2031-03-04", "관리자", false), (listed.Title, listed.Contents, listed.Date, listed.UserName, listed.IsDelete));

            listed.Title = "회의 변경";
            Assert.True(TestDb.Db.SQL.MemoReg(listed).result);
            Assert.Equal("회의 변경", TestDb.Db.SQL.MemoList("2031-03-04").Single().Title);

            var deleted = TestDb.Db.SQL.MemoDelete(listed.Id);
            Assert.True(deleted.result, deleted.msg);
            // Deleting only flags the memo, and it stays listed. After that, both a second delete
            // and an edit fail.
            Assert.True(TestDb.Db.SQL.MemoList("2031-03-04").Single().IsDelete);
            Assert.False(TestDb.Db.SQL.MemoDelete(listed.Id).result);
            Assert.False(TestDb.Db.SQL.MemoReg(listed).result);
        }

        [Fact]
        public void DuplicateCheckAccountRegisterRoleAndDelete()
        {
            Assert.False(TestDb.Db.Users.LoginID_Duplicate_Check(TestDb.AdminLogin).result);
            // A true result means the login ID is free.
            Assert.True(TestDb.Db.Users.LoginID_Duplicate_Check("hanfree").result);

            var added = TestDb.Db.Users.UserRegister(0, "hanfree", "pw9", 1, "한계정", "서울", "1층", "0101", "h@test");
            Assert.True(added.result, added.message);
            Assert.False(TestDb.Db.Users.UserRegister(0, "hanfree", "pw9", 1, "한계정", "", "", "", "").result);
            Assert.Equal("0", TestDb.Db.Users.GetRole("hanfree", "pw9"));
            Assert.Equal("3", TestDb.Db.Users.GetRole(TestDb.AdminLogin, "admin1234"));
            Assert.Null(TestDb.Db.Users.GetRole(TestDb.AdminLogin, "wrong"));

            var user = NewUser("handel");
            Assert.True(TestDb.Db.Users.DeleteUser(user.user_id).result);
            Assert.Equal("사용자 정보가 없습니다.", TestDb.Db.Users.DeleteUser(user.user_id).message);
            // Deleting the user frees the login ID again.
            Assert.True(TestDb.Db.Users.LoginID_Duplicate_Check("handel").result);
        }
    }
}
