using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace AccompanyPC.Tests
{
    /// <summary>
    /// The phone link: the MSP settings, outgoing commands as the device stand-in receives them, and incoming calls.
    /// </summary>
    public class PhoneLinkTests
    {
        private static void StoreSettings(string appId)
        {
            // Call refuses to send when the stored app id is empty.
            I.TY.SetLanguage("MSP_Setting_AppId", appId);
            I.TY.SetLanguage("MSP_Setting_ApiKey", "key-1");
            I.TY.SetLanguage("MSP_Setting_SecretKey", "secret-1");
            I.TY.SetLanguage("MSP_Setting_ProductionId", "prod-1");
        }

        private static string Device(string line)
        {
            // Opens a connection to PhoneLinkPort, sends one line and returns the single reply
            // line; "LAST" answers with the last command received.
            using (var client = new TcpClient("127.0.0.1", int.Parse(ConfigurationManager.AppSettings["PhoneLinkPort"])))
            {
                var reader = new StreamReader(client.GetStream());
                // AutoFlush and a bare "\n" make the line go out at once with the terminator that
                // ReadLine on the other end expects.
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                writer.WriteLine(line);
                return reader.ReadLine();
            }
        }

        [Fact]
        public void CallsReachTheDeviceAsCommands()
        {
            StoreSettings("app-1");

            Assert.True(new MSP_Tcp().Call("CALL", "01012345678"));
            Assert.Equal("CALL 01012345678", Device("LAST"));

            Assert.True(new MSP_Tcp().Call(MSP_CallTarget.MDP_PHONEBOOK, "0212345678"));
            Assert.Equal("MDP_PHONEBOOK 0212345678", Device("LAST"));
        }

        [Fact]
        public void CallIsNotTakenWithoutSettingsOrWhenTheLinkIsDown()
        {
            StoreSettings("");
            Assert.False(new MSP_Tcp().Call("CALL", "01099998888"), "settings missing");

            StoreSettings("app-1");
            // The link is down: the same program, in a domain whose App.config points at a port nobody listens on.
            string config = Path.GetTempFileName();
            // Only the quoted "18090" is replaced, so this works only while App.config holds that
            // exact text.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("\"18090\"", "\"1\""));
            AppDomain down = AppDomain.CreateDomain("down", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // DoCallBack returns nothing, so the result comes back through the new domain's
            // SetData and GetData.
            down.DoCallBack(CallFromThisDomain);
            Assert.False((bool)down.GetData("taken"), "link down");
            AppDomain.Unload(down);
        }

        private static void CallFromThisDomain()
        {
            AppDomain.CurrentDomain.SetData("taken", new MSP_Tcp().Call("CALL", "01099998888"));
        }

        [Fact]
        public void IncomingCallGivesTheCompanyOfTheDialledNumberAndTheCaller()
        {
            var sql = new SQLHelper();
            // The dialled number 15881234 is mapped to co_id 3, which the incoming call must
            // report.
            using (var cmd = new SqlCommand("INSERT INTO ACCo_DNIS_Number (tel_number, co_id) VALUES (@tel, @co_id)", sql.SQLCONN))
            {
                cmd.Parameters.AddWithValue("@tel", "15881234");
                cmd.Parameters.AddWithValue("@co_id", 3);
                cmd.ExecuteNonQuery();
            }

            var received = new TaskCompletionSource<CallReceiveData>();
            // Listen blocks, so it runs on a background thread; TrySetResult copes with repeated
            // rings firing the callback more than once.
            var listener = new Thread(() => new MSP_Tcp().Listen(TestDb.Db.SQL, data => received.TrySetResult(data))) { IsBackground = true };
            listener.Start();
            // The listener may not be up yet, so it rings up to 50 times, 100 ms apart (about 5
            // s).
            for (int i = 0; i < 50 && !received.Task.IsCompleted; i++)
            {
                Device("RING 15881234 01055556666");
                received.Task.Wait(100);
            }

            Assert.True(received.Task.IsCompleted);
            Assert.Equal(3, received.Task.Result.co_id);
            Assert.Equal("01055556666", received.Task.Result.AniNumber);
        }
    }
}
