using System;
using System.Data.SqlClient;
using System.IO;
using AccompanyPC.Class;
using AccompanyPC.Common;
using AccompanyPC.Sql;
using Xunit;

namespace AccompanyPC.Tests
{
    /// <summary>
    /// The start path as Login and MainWindow run it: sign-in, the version check and the code lists,
    /// against the seeded database behind the SQL Server stand-in.
    /// </summary>
    public class StartTests
    {
        private readonly DBManager db = new DBManager();

        [Fact]
        public void SignInWithTheRightPasswordStoresTheUserWithItsCompanyPath()
        {
            // Clearing the session first makes the checks read only what this sign-in stored.
            SessionManager.RemoveSession("userSession");

            Assert.True(db.Users.GetLogin(TestDb.AdminLogin, "admin1234"));

            var user = SessionManager.GetSession("userSession");
            Assert.Equal(TestDb.AdminLogin, user.login_id);
            Assert.Equal("啟用", user.state_name);
            // The session keeps the password as typed.
            Assert.Equal("admin1234", user.login_pw);
            Assert.Equal(1, user.coGroup.co_id);
            Assert.Equal("서울센타", user.coCenter.co_name);
            Assert.Equal(3, user.coJisa.co_id);
            Assert.Equal(4, user.coMember.co_id);
            Assert.Equal(4, user.co_id);
            // CompanyPage shows 신규 등록 from role 2 up.
            Assert.Equal((3, "관리자"), (user.role, user.role_name));
            Assert.False(string.IsNullOrEmpty(user.user_key));
            // Sign-in must leave AES.key at this value.
            Assert.Equal("AccompanyPC-local-key", AES.key);
        }

        [Fact]
        public void SignInThatFailsStoresNoUser()
        {
            // A good sign-in first leaves a stored user, so the failed one must be seen to remove
            // it.
            Assert.True(db.Users.GetLogin(TestDb.AdminLogin, "admin1234"));

            Assert.False(db.Users.GetLogin(TestDb.AdminLogin, "wrong"));
            Assert.Null(SessionManager.GetSession("userSession"));
        }

        [Fact]
        public void VersionIsTheStoredOne()
        {
            Assert.Equal(1, db.Users.getVersion());
        }

        [Fact]
        public void CodeListHoldsTheOrderStepsAndCancelReasons()
        {
            var codes = db.SQL.GetCodeList();

            Assert.Equal("배차완료", codes.Find(c => c.type == "OS" && c.seq == 1).name);
            Assert.Equal(4, codes.FindAll(c => c.type == "CL").Count);
        }

        [Fact]
        public void RefusedBatchReachesTheCallerAsSqlHelperReportsIt()
        {
            var sql = new SQLHelper();

            // Each helper reports a refused batch in its own way: GetQueryToTable throws,
            // RunQueryEx returns 1, GetQueryToDataReader returns null and RunCountQuery throws.
            var ex = Assert.Throws<SqlException>(() => sql.GetQueryToTable("SELECT * FROM no_such_table"));
            Assert.Contains("no_such_table", ex.Message);
            Assert.Equal(1, sql.RunQueryEx("UPDATE no_such_table SET x = 1"));
            Assert.Null(sql.GetQueryToDataReader("SELEC 1"));
            Assert.Throws<SqlException>(() => sql.RunCountQuery("SELECT COUNT(*) FROM no_such_table"));
        }

        [Fact]
        public void UnreachableDatabaseFailsWhereLoginMakesItsHelper()
        {
            // Login's constructor makes its repo's helper inside the try that shows 無法連線.
            var config = Path.GetTempFileName();
            // Port 1 and a one-second timeout make the connection fail quickly.
            File.WriteAllText(config, "<configuration><connectionStrings><add name=\"AccompanyPC\" " +
                "connectionString=\"Data Source=127.0.0.1,1;Initial Catalog=AccompanyPC;User ID=accompany;Password=accompany;Connect Timeout=1\" />" +
                "</connectionStrings></configuration>");
            var domain = AppDomain.CreateDomain("unreachable", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // The SQLHelper constructor alone must throw, and the SqlException crosses back
                // out of the domain.
                Assert.Throws<SqlException>(() => domain.DoCallBack(MakeHelper));
            }
            finally
            {
                // Unloaded in finally, so a failed assert does not leave the domain behind.
                AppDomain.Unload(domain);
            }
        }

        static void MakeHelper() => new SQLHelper();
    }
}
