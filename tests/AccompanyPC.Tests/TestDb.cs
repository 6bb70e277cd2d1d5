using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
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

        /// <summary>The seeded administrator's login id (an e-mail address, as MyInfoDialog requires).</summary>
        public const string AdminLogin = "admin@example.com";

        public static ACCoUser SignIn()
        {
            Db.Users.GetLogin(AdminLogin, "admin1234");
            return SessionManager.GetSession("userSession");
        }

        /// <summary>
        /// A property of an anonymous row (the lookup lists and logs give List&lt;object&gt;).
        /// </summary>
        public static object Prop(object row, string name) => row.GetType().GetProperty(name).GetValue(row);

        /// <summary>A repo's internal method (the tests are another assembly).</summary>
        public static T Internal<T>(object repo, string name, params object[] args) =>
            (T)repo.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(repo, args);

        /// <summary>
        /// The billing stand-in's test-only switch: whether the payments after it are approved.
        /// </summary>
        public static async Task ApproveCardPayments(bool approve)
        {
            using (var http = new HttpClient())
            {
                var res = await http.PostAsync("http://127.0.0.1:18080/billing/_test/approve",
                    new StringContent("{\"approve\":" + (approve ? "true" : "false") + "}", Encoding.UTF8, "application/json"));
                res.EnsureSuccessStatusCode();
            }
        }
    }
}
