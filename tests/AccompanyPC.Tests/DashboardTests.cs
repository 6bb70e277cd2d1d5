using System.Data;
using AccompanyPC.Common;
using Xunit;

namespace AccompanyPC.Tests
{
    /// <summary>
    /// The dashboard counts of SQLRepo and the Adler32 helper.
    /// GraphStateCount and GraphRegCount build GraphStateData/GraphRegData, whose constructors read
    /// Application.Current (WPF's PresentationFramework, which Mono lacks: FileNotFoundException on the first row),
    /// so here their procedures are run with the text those methods send.
    /// </summary>
    public class DashboardTests
    {
        private static readonly SQLHelper Sql = new SQLHelper();

        [Fact]
        public void DataInfoCountCountsEveryGuestAndManager()
        {
            TestDb.SignIn();
            var before = TestDb.Db.SQL.DataInfoCount();
            Sql.RunQueryEx("INSERT INTO Guest (co_id, name) VALUES (4, '집계1'), (4, '집계2'); " +
                           "INSERT INTO CO_MANAGER (co_id, name) VALUES (4, '집계매니저')");

            var after = TestDb.Db.SQL.DataInfoCount();

            Assert.Equal((before.guestCount + 2, before.managerCount + 1), (after.guestCount, after.managerCount));
        }

        [Fact]
        public void StateCountGivesTheSevenDaysUpToTheDateWithTheOrdersThatEnteredEachState()
        {
            Sql.RunQueryEx("INSERT INTO ACCo_Order (co_id, state, date1, date2) VALUES " +
                           "(4, 2, '2001-02-03 10:00:00', '2001-02-03 11:00:00'), (4, 6, '2001-02-02 09:00:00', NULL)");
            Sql.RunQueryEx("UPDATE ACCo_Order SET date6 = '2001-02-03 12:00:00' WHERE date1 = '2001-02-02 09:00:00'");

            DataTable days = Sql.GetQueryToTable("ACCo_Order_Select_State_Count '2001-02-03'");

            Assert.Equal(7, days.Rows.Count);
            Assert.Equal("2001-01-28", days.Rows[0]["date0"].ToString());
            Assert.Equal("2001-02-02 1 0 0 0 0 0", Row(days.Rows[5], "date0", "date1", "date2", "date3", "date4", "date5", "date6"));
            Assert.Equal("2001-02-03 1 1 0 0 0 1", Row(days.Rows[6], "date0", "date1", "date2", "date3", "date4", "date5", "date6"));
        }

        [Fact]
        public void RegCountGivesTheGuestsAndManagersRegisteredEachDay()
        {
            Sql.RunQueryEx("INSERT INTO Guest (co_id, name, reg_dt) VALUES (4, '등록1', '2001-03-05 10:00:00'); " +
                           "INSERT INTO CO_MANAGER (co_id, name, reg_dt) VALUES (4, '등록1', '2001-03-05 10:00:00'), " +
                           "(4, '등록2', '2001-03-04 10:00:00')");

            DataTable days = Sql.GetQueryToTable("ACCo_Order_Count_Reg '2001-03-05'");

            Assert.Equal(7, days.Rows.Count);
            Assert.Equal("2001-03-04 0 1", Row(days.Rows[5], "date0", "guestCnt", "managerCnt"));
            Assert.Equal("2001-03-05 1 1", Row(days.Rows[6], "date0", "guestCnt", "managerCnt"));
        }

        [Fact]
        public void Adler32ContinuesFromItsSeedAndThePreviousCall()
        {
            // As written: the shared hash starts at 65521 (a = 65521, b = 0), not at 1 as zlib's Adler-32.
            byte[] a = { (byte)'a' };
            Assert.Equal(0x00610061u, Adler32.ComputeHash(a, 0, 1));
            Assert.Equal((291u << 16) | 194u, Adler32.ComputeHash(a, 0, 1));
        }

        private static string Row(DataRow row, params string[] cols)
            => string.Join(" ", System.Array.ConvertAll(cols, c => row[c].ToString()));
    }
}
