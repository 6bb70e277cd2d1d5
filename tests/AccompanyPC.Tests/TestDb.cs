using AccompanyPC.Class;
using AccompanyPC.Models;
using AccompanyPC.Sql;

namespace AccompanyPC.Tests
{
    /// <summary>
    /// The repos as MainWindow.dbManager holds them, and the seeded administrator signed in as Login does it.
    /// </summary>
    public static class TestDb
    {
        public static readonly DBManager Db = new DBManager();

        public static ACCoUser SignIn()
        {
            Db.Users.GetLogin("admin", "admin1234");
            return SessionManager.GetSession("userSession");
        }
    }
}
