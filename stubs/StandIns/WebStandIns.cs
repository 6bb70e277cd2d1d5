// Stand-ins for the web services AccompanyPC calls, for running and testing the program on this machine. One
// HttpListener on http://127.0.0.1:18080/ (--web-port N or env STANDIN_WEB_PORT) serves:
//   /billing/billkey, /billing/pay, /billing/cancel   the card-billing REST API (JSON in, JSON out, state in memory).
//       Like the billing service, it writes an issued key to BillKey, and every pay and cancel result (refused ones
//       included) to the order named by Moid and to the order's payment log. Payments are NOT approved unless a test has switched approval on with POST /billing/_test/approve
//       {"approve": true}; {"approve": false} switches it off again.
//   /address/search?query=KEYWORD                      the place keyword search, over places.json.
//   /app/notice/list, /app/notice/edit                  the notice list and editor pages NoticePage shows in WebView2
//       (files in notice/). The editor fills in the notice
//       it is asked for by reading it from MariaDB (--mysql / STANDIN_MYSQL, as the TDS stand-in) when it can.
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Unicode;
using System.Web;
using MySqlConnector;

namespace StandIns;

public static class WebStandIns
{
    /// <summary>The address the listener answers on, e.g. http://127.0.0.1:18080/ (set by Start).</summary>
    public static string Prefix { get; private set; }

    private static HttpListener _listener;
    private static string _mysql;
    private static List<JsonObject> _places = new();

    // Hangul stays readable; <, >, & and quotes are still escaped, so the JSON is safe inside a <script>.
    private static readonly JsonSerializerOptions Json = new()
    {
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
    };

    public static void Start(string[] args)
    {
        int port = int.Parse(Option(args, "--web-port", "STANDIN_WEB_PORT", "18080"));
        _mysql = Option(args, "--mysql", "STANDIN_MYSQL",
            "Server=127.0.0.1;Port=3306;User ID=root;Password=;Database=accompanypc;CharacterSet=utf8mb4");
        _places = LoadPlaces();

        Prefix = $"http://127.0.0.1:{port}/";
        _listener = new HttpListener();
        _listener.Prefixes.Add(Prefix);
        _listener.Start();
        new Thread(Loop) { IsBackground = true, Name = "web stand-in" }.Start();
    }

    private static string Option(string[] args, string name, string env, string fallback)
    {
        for (int i = 0; i < args.Length - 1; i++)
            if (args[i] == name) return args[i + 1];
        var fromEnv = Environment.GetEnvironmentVariable(env);
        return string.IsNullOrEmpty(fromEnv) ? fallback : fromEnv;
    }

    private static void Loop()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = _listener.GetContext(); }
            catch (Exception) { return; }   // listener stopped
            ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
        }
    }

    private static void Handle(HttpListenerContext ctx)
    {
        var req = ctx.Request;
        string path = req.Url.AbsolutePath.TrimEnd('/');
        try
        {
            if (path.StartsWith("/billing/", StringComparison.OrdinalIgnoreCase))
            {
                if (req.HttpMethod != "POST") { Send(ctx, 405, "text/plain", "POST only"); return; }
                JsonObject body;
                try { body = JsonNode.Parse(ReadBody(req)) as JsonObject; }
                catch (JsonException) { body = null; }
                if (body == null) { SendJson(ctx, new JsonObject { ["error"] = "request body must be a JSON object" }, 400); return; }

                JsonObject answer = path.ToLowerInvariant() switch
                {
                    "/billing/billkey" => Billing.Register(body),
                    "/billing/pay" => Billing.Record(body, Billing.Pay(body), "결제승인", "0000", "Amt"),
                    "/billing/cancel" => Billing.Record(body, Billing.Cancel(body), "승인취소", "CANCEL", "CancelAmt"),
                    "/billing/_test/approve" => Billing.SetApprove(body),
                    _ => null,
                };
                if (answer == null) SendJson(ctx, new JsonObject { ["error"] = "no such billing call" }, 404);
                else SendJson(ctx, answer, answer.ContainsKey("error") ? 400 : 200);
            }
            else if (path.Equals("/address/search", StringComparison.OrdinalIgnoreCase))
            {
                SendJson(ctx, SearchPlaces(req.QueryString["query"]));
            }
            else if (IsPage(path, "list"))
            {
                Send(ctx, 200, "text/html; charset=utf-8", ReadPage("list.html"));
            }
            else if (IsPage(path, "edit"))
            {
                NameValueCollection form = req.HttpMethod == "POST"
                    ? HttpUtility.ParseQueryString(ReadBody(req))
                    : req.QueryString;
                Send(ctx, 200, "text/html; charset=utf-8", EditorPage(form["nid"]));
            }
            else
            {
                Send(ctx, 404, "text/plain", "not found");
            }
        }
        catch (Exception ex)
        {
            try { Send(ctx, 500, "text/plain", ex.Message); } catch { /* client gone */ }
        }
    }

    private static string ReadBody(HttpListenerRequest req)
    {
        using var reader = new StreamReader(req.InputStream, req.ContentEncoding ?? Encoding.UTF8);
        return reader.ReadToEnd();
    }

    private static void SendJson(HttpListenerContext ctx, JsonObject obj, int status = 200)
        => Send(ctx, status, "application/json; charset=utf-8", obj.ToJsonString(Json));

    private static void Send(HttpListenerContext ctx, int status, string contentType, string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = contentType;
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes);
        ctx.Response.Close();
    }

    // ---------------------------------------------------------------- address search

    private static List<JsonObject> LoadPlaces()
    {
        string file = Path.Combine(AppContext.BaseDirectory, "places.json");
        if (!File.Exists(file)) file = "places.json";
        var root = JsonNode.Parse(File.ReadAllText(file));
        return root["places"].AsArray().Select(p => p.AsObject()).ToList();
    }

    /// <summary>Case-insensitive substring match on place_name, address_name and road_address_name.</summary>
    private static JsonObject SearchPlaces(string query)
    {
        var documents = new JsonArray();
        query = (query ?? "").Trim();
        if (query.Length > 0)
        {
            foreach (var place in _places)
            {
                bool hit = new[] { "place_name", "address_name", "road_address_name" }
                    .Any(f => ((string)place[f] ?? "").Contains(query, StringComparison.OrdinalIgnoreCase));
                if (hit) documents.Add(place.DeepClone());
            }
        }
        return new JsonObject { ["documents"] = documents };
    }

    // ---------------------------------------------------------------- notice pages

    /// <summary>/app/notice/list... (and likewise edit); NoticePage appends the user key to the list URL.</summary>
    private static bool IsPage(string path, string name)
        => path.StartsWith("/app/notice/" + name, StringComparison.OrdinalIgnoreCase);

    private static string ReadPage(string name)
        => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "notice", name), Encoding.UTF8);

    /// <summary>
    /// The editor is shown with NavigateToString, so it has no address of its own: the notice and the list's full URL
    /// are written into the page. An empty or unknown nid gives an empty editor (a new notice).
    /// </summary>
    private static string EditorPage(string nid)
    {
        // A notice that cannot be read keeps its token, so saving changes it rather than adding a new one.
        JsonObject notice = string.IsNullOrEmpty(nid) || nid == "null" ? null
            : FindNotice(nid) ?? new JsonObject { ["token"] = nid };
        return ReadPage("edit.html")
            .Replace("/*NOTICE_DATA*/null", notice == null ? "null" : notice.ToJsonString(Json))
            .Replace("/*LIST_URL*/'/app/notice/list'", JsonSerializer.Serialize(Prefix + "app/notice/list", Json));
    }

    /// <summary>A connection to the program's MariaDB (--mysql / STANDIN_MYSQL); throws when there is none.</summary>
    private static MySqlConnection OpenDb()
    {
        var conn = new MySqlConnection(new MySqlConnectionStringBuilder(_mysql) { ConnectionTimeout = 3 }.ConnectionString);
        conn.Open();
        return conn;
    }

    /// <summary>Reads the notice with this token from the notice table in MariaDB; null when it cannot.</summary>
    private static JsonObject FindNotice(string token)
    {
        try
        {
            using var conn = OpenDb();
            string table;
            using (var find = new MySqlCommand(
                "SELECT table_name FROM information_schema.columns WHERE table_schema = DATABASE() " +
                "AND LOWER(column_name) = 'token' AND LOWER(table_name) LIKE '%notice%' LIMIT 1", conn))
                table = find.ExecuteScalar() as string;
            if (table == null) return null;

            using var cmd = new MySqlCommand($"SELECT * FROM `{table.Replace("`", "``")}` WHERE token = @t LIMIT 1", conn);
            cmd.Parameters.AddWithValue("@t", token);
            using var reader = cmd.ExecuteReader();
            if (!reader.Read()) return null;
            var notice = new JsonObject { ["token"] = token };
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string col = reader.GetName(i).ToLowerInvariant();
                if (col is not ("caption" or "content" or "start_dt" or "end_dt")) continue;
                object v = reader.IsDBNull(i) ? null : reader.GetValue(i);
                notice[col] = v switch
                {
                    null => "",
                    DateTime d => d.ToString("yyyy-MM-dd"),
                    _ => v.ToString(),
                };
            }
            return notice;
        }
        catch (Exception)
        {
            return null;
        }
    }

    // ---------------------------------------------------------------- card billing

    /// <summary>
    /// The card-billing stand-in. Result codes: "0000" approved (register and pay), "CANCEL" cancelled (the code
    /// ChargeDialog records and shows as 취소), E1xx register refused, E2xx payment refused, E3xx cancel refused.
    /// </summary>
    private static class Billing
    {
        private sealed class Key { public string BID, CardNo, CardName; }
        private sealed class Payment { public string TID, BID; public int Amt, Remaining; }

        private static readonly object Gate = new();
        private static readonly Dictionary<string, Key> Keys = new();
        private static readonly Dictionary<string, Payment> Payments = new();
        private static bool _approve;
        private static int _serial;
        private static readonly Random Rng = new();

        private static string Str(JsonObject o, string name)
        {
            var node = o[name];
            if (node == null) return "";
            return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>().Trim() : node.ToJsonString();
        }

        private static int Int(JsonObject o, string name)
            => int.TryParse(Str(o, name), out int n) ? n : 0;

        private static string Stamp() => DateTime.Now.ToString("yyMMddHHmmss");
        private static string NextSerial() => Interlocked.Increment(ref _serial).ToString("0000");

        /// <summary>POST /billing/_test/approve {"approve": true|false}: whether the following payments are approved.</summary>
        public static JsonObject SetApprove(JsonObject body)
        {
            var node = body["approve"];
            if (node == null || node.GetValueKind() is not (JsonValueKind.True or JsonValueKind.False))
                return new JsonObject { ["error"] = "approve must be true or false", ["approve"] = _approve };
            lock (Gate) _approve = node.GetValue<bool>();
            return new JsonObject { ["approve"] = _approve };
        }

        /// <summary>POST /billing/billkey: check the card and issue a billing key (BID).</summary>
        public static JsonObject Register(JsonObject body)
        {
            string cardNo = Str(body, "CardNo");
            string month = Str(body, "ExpMonth"), year = Str(body, "ExpYear");

            if (cardNo.Length is < 15 or > 16 || !cardNo.All(char.IsAsciiDigit))
                return RegisterRefused("E101", "카드번호를 확인하세요.");
            if (!int.TryParse(month, out int m) || m is < 1 or > 12 || month.Length > 2
                || !int.TryParse(year, out int y) || year.Length is not (2 or 4))
                return RegisterRefused("E102", "유효기간을 확인하세요.");
            if (year.Length == 2) y += 2000;
            var now = DateTime.Now;
            if (y < now.Year || (y == now.Year && m < now.Month))
                return RegisterRefused("E102", "유효기간이 지난 카드입니다.");
            if (Str(body, "BuyerName").Length == 0)
                return RegisterRefused("E103", "구매자 이름을 입력하세요.");

            var key = new Key
            {
                BID = "SBK" + Stamp() + NextSerial(),
                CardNo = cardNo.Substring(0, 6) + new string('*', cardNo.Length - 10) + cardNo.Substring(cardNo.Length - 4),
                CardName = "테스트카드",
            };
            lock (Gate) Keys[key.BID] = key;
            StoreKey(body, key);
            return new JsonObject
            {
                ["success"] = "Y",
                ["message"] = "결제카드가 등록되었습니다.",
                ["ResultCode"] = "0000",
                ["ResultMsg"] = "빌키 발급 성공",
                ["BID"] = key.BID,
                ["CardNo"] = key.CardNo,
                ["CardName"] = key.CardName,
                ["AuthDate"] = Stamp(),
            };
        }

        /// <summary>
        /// Stores the issued key in the BillKey table of MariaDB (when it can), as the billing service does: the
        /// program lists a guest's keys from there (SQLRepo.BillKeyList) right after a registration.
        /// </summary>
        private static void StoreKey(JsonObject body, Key key)
        {
            try
            {
                using var conn = OpenDb();
                using var cmd = new MySqlCommand(
                    "INSERT INTO BillKey (co_id, guest_id, MID, BID, encodeKey, cardno, cardname, buyername, buyertel, buyeremail) " +
                    "VALUES (@co, @guest, @mid, @bid, @enc, @no, @name, @bn, @bt, @be)", conn);
                cmd.Parameters.AddWithValue("@co", Int(body, "CoID"));
                cmd.Parameters.AddWithValue("@guest", Int(body, "GuestID"));
                cmd.Parameters.AddWithValue("@mid", Str(body, "MID"));
                cmd.Parameters.AddWithValue("@bid", key.BID);
                cmd.Parameters.AddWithValue("@enc", Str(body, "EncodeKey"));
                cmd.Parameters.AddWithValue("@no", key.CardNo);
                cmd.Parameters.AddWithValue("@name", key.CardName);
                cmd.Parameters.AddWithValue("@bn", Str(body, "BuyerName"));
                cmd.Parameters.AddWithValue("@bt", Str(body, "BuyerTel"));
                cmd.Parameters.AddWithValue("@be", Str(body, "BuyerEmail"));
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                // no database here: the key lives in memory only
            }
        }

        /// <summary>
        /// Writes a pay or cancel result, refused ones included, to the database as the billing service does: the
        /// result code, message and TID on the order named by Moid (add_pay_card_* for AmtType 추가요금, else
        /// pay_card_*) and a payment-log row of logType (결제승인 / 승인취소). Gives the answer back unchanged.
        /// </summary>
        public static JsonObject Record(JsonObject body, JsonObject answer, string logType, string okCode, string amtField)
        {
            string card = Str(body, "AmtType") == "추가요금" ? "add_pay_card" : "pay_card";
            string code = Str(answer, "ResultCode");
            try
            {
                using var conn = OpenDb();
                using var cmd = new MySqlCommand(
                    $"UPDATE ACCo_Order SET {card}_result = @code, {card}_result_msg = @msg, {card}_tid = @tid WHERE order_id = @moid; " +
                    "INSERT INTO ACCo_Order_Payment_Log (co_id, guest_id, order_id, log_type, payment_method, card, card_tid, " +
                    "card_result_cd, card_result_msg, result, user_id, user_name) " +
                    "SELECT @co, @guest, @moid, @type, @method, @amt, @tid, @code, @msg, @ok, IFNULL(MAX(u.user_id), 0), " +
                    "IFNULL(MAX(u.user_name), '') FROM AC_AppCo_User u WHERE u.login_id = @login", conn);
                cmd.Parameters.AddWithValue("@code", code);
                cmd.Parameters.AddWithValue("@msg", Str(answer, "ResultMsg"));
                cmd.Parameters.AddWithValue("@tid", Str(answer, "TID"));
                cmd.Parameters.AddWithValue("@moid", Int(body, "Moid"));
                cmd.Parameters.AddWithValue("@co", Int(body, "CoID"));
                cmd.Parameters.AddWithValue("@guest", Int(body, "GuestID"));
                cmd.Parameters.AddWithValue("@type", logType);
                cmd.Parameters.AddWithValue("@method", Str(body, "AmtType"));
                cmd.Parameters.AddWithValue("@amt", answer.ContainsKey(amtField) ? Int(answer, amtField) : Int(body, amtField));
                cmd.Parameters.AddWithValue("@ok", code == okCode);
                cmd.Parameters.AddWithValue("@login", Str(body, "UserID"));
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                // no database here: the result is only answered
            }
            return answer;
        }

        private static JsonObject RegisterRefused(string code, string msg) => new()
        {
            ["success"] = "N",
            ["message"] = msg,
            ["ResultCode"] = code,
            ["ResultMsg"] = msg,
        };

        /// <summary>POST /billing/pay: charge a registered key; approved only while the test switch is on.</summary>
        public static JsonObject Pay(JsonObject body)
        {
            string bid = Str(body, "BID");
            int amt = Int(body, "Amt");
            var answer = new JsonObject { ["Moid"] = Str(body, "Moid"), ["Amt"] = amt };
            lock (Gate)
            {
                if (!Keys.TryGetValue(bid, out var key))
                    return Refused(answer, "E201", "등록되지 않은 빌키입니다.");
                if (amt <= 0)
                    return Refused(answer, "E202", "결제 금액을 확인하세요.");
                if (!_approve)
                    return Refused(answer, "E299", "승인이 거절되었습니다.");

                var pay = new Payment { TID = "STID" + Stamp() + NextSerial(), BID = bid, Amt = amt, Remaining = amt };
                Payments[pay.TID] = pay;
                answer["ResultCode"] = "0000";
                answer["ResultMsg"] = "승인 완료";
                answer["TID"] = pay.TID;
                answer["AuthCode"] = Rng.Next(10000000, 100000000).ToString();
                answer["AuthDate"] = Stamp();
                answer["BID"] = bid;
                answer["CardNo"] = key.CardNo;
                answer["CardName"] = key.CardName;
                answer["CardQuota"] = Str(body, "CardQuota") is { Length: > 0 } q ? q : "00";
                return answer;
            }
        }

        /// <summary>POST /billing/cancel: cancel (all or part of) an approved payment by its TID.</summary>
        public static JsonObject Cancel(JsonObject body)
        {
            string tid = Str(body, "TID");
            int amt = Int(body, "CancelAmt");
            var answer = new JsonObject { ["TID"] = tid };
            lock (Gate)
            {
                if (!Payments.TryGetValue(tid, out var pay))
                    return Refused(answer, "E301", "취소할 거래를 찾을 수 없습니다.");
                if (pay.Remaining == 0)
                    return Refused(answer, "E302", "이미 취소된 거래입니다.");
                if (amt == 0) amt = pay.Remaining;        // 0 cancels what is left
                if (amt < 0 || amt > pay.Remaining)
                    return Refused(answer, "E303", "취소 금액을 확인하세요.");

                pay.Remaining -= amt;
                answer["ResultCode"] = "CANCEL";
                answer["ResultMsg"] = pay.Remaining == 0 ? "취소 완료" : "부분 취소 완료";
                answer["CancelAmt"] = amt;
                answer["RemainAmt"] = pay.Remaining;
                answer["CancelDate"] = Stamp();
                return answer;
            }
        }

        private static JsonObject Refused(JsonObject answer, string code, string msg)
        {
            answer["ResultCode"] = code;
            answer["ResultMsg"] = msg;
            return answer;
        }
    }
}
