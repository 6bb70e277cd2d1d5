// Stand-in for the telephone device AccompanyPC's phone link (src/Class/MSP_Tcp.cs) talks to, for running and
// testing on this machine: a plain TCP line service on 127.0.0.1 (--phone-port N / env STANDIN_PHONE_PORT,
// default 18090). It is no rebuild of a device: it accepts the connection, records each command and answers.
//   AUTH appId apiKey secretKey productionId  -> OK when all four are given, else ERR
//   CALL number / MDP_PHONEBOOK number        -> OK (after AUTH), recorded
//   LISTEN                                    -> OK; this connection then receives "RING dialled caller" lines
//   RING dialled caller                       -> OK; sends "RING dialled caller" to every listening connection
//   LAST                                      -> the last recorded command, or "NONE"
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace StandIns;

public static class PhoneStandIn
{
    static readonly object Gate = new();
    static readonly List<StreamWriter> Listeners = new();
    static string last = "NONE";

    public static void Start(string[] args)
    {
        int port = 18090;
        for (int i = 0; i < args.Length - 1; i++)
            if (args[i] == "--phone-port") port = int.Parse(args[i + 1]);
        var env = Environment.GetEnvironmentVariable("STANDIN_PHONE_PORT");
        if (!string.IsNullOrEmpty(env)) port = int.Parse(env);

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"Phone stand-in listening on 127.0.0.1:{port}");
        new Thread(() =>
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    static void Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.UTF8);
            var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            bool authed = false;
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    string cmd = parts.Length > 0 ? parts[0] : "";
                    lock (Gate)
                    {
                        if (cmd == "AUTH")
                        {
                            authed = parts.Length == 5;
                            writer.WriteLine(authed ? "OK" : "ERR settings missing");
                        }
                        else if (cmd == "LAST")
                            writer.WriteLine(last);
                        else if (cmd == "LISTEN")
                        {
                            Listeners.Add(writer);
                            writer.WriteLine("OK");
                        }
                        else if (cmd == "RING" && parts.Length == 3)
                        {
                            foreach (var l in Listeners.ToList())
                                try { l.WriteLine(line); } catch (IOException) { Listeners.Remove(l); }
                            writer.WriteLine("OK");
                        }
                        else if (!authed)
                            writer.WriteLine("ERR not authenticated");
                        else if (parts.Length == 2)
                        {
                            last = line;
                            Console.WriteLine("phone: " + line);
                            writer.WriteLine("OK");
                        }
                        else
                            writer.WriteLine("ERR bad command");
                    }
                }
            }
            catch (IOException) { }
            finally
            {
                lock (Gate) Listeners.Remove(writer);
            }
        }
    }
}
