using AccompanyPC.Common;
using Xunit;

namespace AccompanyPC.Tests
{
    /// <summary>
    /// The dashboard counts of SQLRepo and the Adler32 helper.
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

            // The counts are compared with those taken before, since other tests add guests and
            // managers to the same tables.
            Assert.Equal((before.guestCount + 2, before.managerCount + 1), (after.guestCount, after.managerCount));
        }

        [Fact]
        public void Adler32OfEachBufferIsTheStandardOne()
        {
            byte[] a = System.Text.Encoding.ASCII.GetBytes("Wikipedia");
            Assert.Equal(0x11E60398u, Adler32.ComputeHash(a, 0, a.Length));
            // Hashing the same buffer twice gives the same sum, so nothing carries over between
            // calls.
            Assert.Equal(0x11E60398u, Adler32.ComputeHash(a, 0, a.Length));
        }
    }
}
