using System;
using System.Configuration;
using AccompanyPC.Sql;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace AccompanyPC
{
    /// <summary>
    /// 전화 연동 장치에 보낼 명령의 대상
    /// </summary>
    public enum MSP_CallTarget
    {
        MDP_PHONEBOOK
    }

    /// <summary>
    /// 전화 연동 장치(App.config 의 PhoneLinkHost/PhoneLinkPort)와의 TCP 연결.
    /// 한 줄짜리 텍스트 명령을 주고받는다: 먼저 "AUTH AppId ApiKey SecretKey ProductionId"(MSP 설정값),
    /// 다음에 "명령 번호". 장치는 받은 줄마다 "OK" 또는 "ERR 사유"로 답한다.
    /// "LISTEN" 을 보낸 연결로는 전화가 올 때마다 "RING 착신번호 발신번호" 가 온다.
    /// </summary>
    public class MSP_Tcp
    {
        /// <summary>
        /// 걸려오는 전화를 연결이 끊길 때까지 기다리며, 전화마다 착신번호로 회원사를 찾아 onCall 에 넘긴다.
        /// </summary>
        public void Listen(SQLRepo sql, Action<CallReceiveData> onCall)
        {
            using (var client = Connect())
            {
                using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                using (var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" })
                {
                    writer.WriteLine("LISTEN");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] parts = line.Split(' ');
                        if (parts.Length == 3 && parts[0] == "RING")
                            onCall(new CallReceiveData { co_id = sql.DNISNumber(parts[1]), AniNumber = parts[2] });
                    }
                }
            }
        }

        // App.config 의 PhoneLinkHost:PhoneLinkPort 에 연결한다.
        private static TcpClient Connect()
        {
            return new TcpClient(ConfigurationManager.AppSettings["PhoneLinkHost"], int.Parse(ConfigurationManager.AppSettings["PhoneLinkPort"]));
        }

        public bool Call(MSP_CallTarget target, string number)
        {
            return Call(target.ToString(), number);
        }

        /// <summary>
        /// 명령을 보내고 장치가 받아들였는지 돌려준다. 연결이 안 되면 false.
        /// </summary>
        public bool Call(string command, string number)
        {
            try
            {
                using (var client = Connect())
                {
                    client.ReceiveTimeout = 3000;
                    using (var stream = client.GetStream())
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" })
                    {
                        writer.WriteLine(string.Join(" ", "AUTH",
                            I.TY.GetLanguage("MSP_Setting_AppId", ""), I.TY.GetLanguage("MSP_Setting_ApiKey", ""),
                            I.TY.GetLanguage("MSP_Setting_SecretKey", ""), I.TY.GetLanguage("MSP_Setting_ProductionId", "")));
                        if (reader.ReadLine() != "OK") return false;
                        writer.WriteLine(command + " " + number);
                        return reader.ReadLine() == "OK";
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
