// Stand-ins for running and testing AccompanyPC on Linux, started with one command. First the SQL Server
// stand-in: it speaks TDS on 127.0.0.1 and hands each batch to MariaDB (see TdsServer.cs, SqlTranslator.cs).
//   --tds-port N   (or env STANDIN_TDS_PORT; default 1433)
//   --mysql "..."  (or env STANDIN_MYSQL; the MySqlConnector connection string of the MariaDB to use)
// Arguments it does not know are left for the other stand-ins. Runs until Ctrl-C or SIGTERM.
using System.Runtime.InteropServices;
using StandIns;

static string Option(string[] args, string name, string env, string fallback)
{
    for (int i = 0; i < args.Length - 1; i++)
        if (args[i] == name) return args[i + 1];
    var fromEnv = Environment.GetEnvironmentVariable(env);
    return string.IsNullOrEmpty(fromEnv) ? fallback : fromEnv;
}

int tdsPort = int.Parse(Option(args, "--tds-port", "STANDIN_TDS_PORT", "1433"));
string mysql = Option(args, "--mysql", "STANDIN_MYSQL",
    "Server=127.0.0.1;Port=3306;User ID=root;Password=;Database=accompanypc;CharacterSet=utf8mb4");

var tds = new TdsServer(tdsPort, mysql);
tds.Start();
Console.WriteLine($"TDS stand-in listening on 127.0.0.1:{tdsPort}");
// The other stand-ins start here.
WebStandIns.Start(args);
PhoneStandIn.Start(args);
Console.WriteLine($"Web stand-in (billing, address search, notice pages) listening on {WebStandIns.Prefix}");

var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, ctx => { ctx.Cancel = true; stop.Set(); });
stop.Wait();
tds.Stop();
Console.WriteLine("Stand-ins stopped.");
