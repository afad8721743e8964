// Stand-in for: Kiwoom's real-time WebSocket (wss://api.kiwoom.com:10000/api/dostk/websocket),
// served at /api/dostk/websocket: LOGIN, PING, REG/REMOVE (00 order notices, 0B prices), CNSRLST,
// CNSRREQ (search_type 0 and 1) and CNSRCLR; pushes REAL 00/0B/02 that Broker.cs raises.
// Every message goes out as one JSON object in one unfragmented text frame.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace StubServer;

sealed class Session
{
    static int lastId;
    public readonly int Id = Interlocked.Increment(ref lastId);
    public string Kind = "kiwoom";
    public bool LoggedIn, OrderNotices;
    public int PingEchoes;
    public readonly HashSet<string> PriceCodes = new(), Conditions = new();
    public readonly Channel<string> Out = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
    public void Send(string text) => Out.Writer.TryWrite(text);
}

static class KiwoomSocket
{
    public static readonly TimeSpan PingEvery = TimeSpan.FromSeconds(30);

    public static async Task Run(HttpContext ctx, Broker br, CancellationToken stopping)
    {
        using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
        var s = new Session();
        lock (br.Gate) br.Sessions.Add(s);
        br.Log($"ws {s.Id} connected");
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(stopping);
        var writer = WriteLoop(ws, s, cts.Token);
        var pinger = Task.Run(async () =>
        {
            while (!cts.IsCancellationRequested)
            {
                await Task.Delay(PingEvery, cts.Token);
                s.Send("{\"trnm\":\"PING\"}");
            }
        });
        try
        {
            var buf = new byte[64 * 1024];
            var msg = new MemoryStream();
            while (ws.State == WebSocketState.Open)
            {
                var r = await ws.ReceiveAsync(buf, cts.Token);
                if (r.MessageType == WebSocketMessageType.Close) break;
                msg.Write(buf, 0, r.Count);
                if (!r.EndOfMessage) continue;
                string text = Encoding.UTF8.GetString(msg.ToArray());
                msg.SetLength(0);
                if (!Handle(br, s, text)) break;          // failed LOGIN: answer, then close
            }
        }
        catch (OperationCanceledException) { }
        catch (WebSocketException) { }
        finally
        {
            lock (br.Gate) br.Sessions.Remove(s);
            s.Out.Writer.TryComplete();
            await Task.WhenAny(writer, Task.Delay(2000));  // drain what is queued (e.g. the LOGIN refusal)
            cts.Cancel();
            try
            {
                if (ws.State is WebSocketState.Open or WebSocketState.CloseReceived)
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", new CancellationTokenSource(2000).Token);
            }
            catch { }
            br.Log($"ws {s.Id} closed");
        }
    }

    static async Task WriteLoop(WebSocket ws, Session s, CancellationToken ct)
    {
        try
        {
            await foreach (var text in s.Out.Reader.ReadAllAsync(ct))
                await ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, ct);
        }
        catch { }
    }

    static void Reply(Session s, JsonObject o) => s.Send(o.ToJsonString(Broker.Json));

    static JsonObject Ack(string trnm, int code = 0, string msg = "") =>
        new() { ["trnm"] = trnm, ["return_code"] = code, ["return_msg"] = msg };

    /// <summary>Handles one client message; false means close the socket.</summary>
    static bool Handle(Broker br, Session s, string text)
    {
        JsonObject m;
        try { m = JsonNode.Parse(text)!.AsObject(); }
        catch { Reply(s, Ack("ERROR", 1, "JSON 형식이 아닙니다")); return true; }
        string trnm = Broker.S(m["trnm"]);
        if (br.Verbose && trnm != "PING") br.Log($"ws {s.Id} <- {text}");

        lock (br.Gate)
        {
            switch (trnm)
            {
                case "LOGIN":
                    if (Broker.S(m["token"]) == br.Token && br.Token != "")
                    {
                        s.LoggedIn = true;
                        Reply(s, Ack("LOGIN", 0, ""));
                        br.Log($"ws {s.Id} LOGIN ok");
                        return true;
                    }
                    Reply(s, Ack("LOGIN", 8005, "Token이 유효하지 않습니다"));
                    br.Log($"ws {s.Id} LOGIN refused");
                    return false;
                case "PING":
                    s.PingEchoes++;                     // the client echoes our PING; nothing to answer
                    return true;
                case "PINGPONG":
                    return true;
            }

            if (!s.LoggedIn) { Reply(s, Ack(trnm, 1, "LOGIN이 필요합니다")); return true; }

            switch (trnm)
            {
                case "REG":
                case "REMOVE":
                    bool reg = trnm == "REG";
                    if (reg && Broker.S(m["refresh"]) == "0") s.PriceCodes.Clear();
                    foreach (var d in m["data"]?.AsArray() ?? new JsonArray())
                    {
                        var types = (d?["type"]?.AsArray() ?? new JsonArray()).Select(Broker.S).ToList();
                        var items = (d?["item"]?.AsArray() ?? new JsonArray()).Select(x => Broker.Code(Broker.S(x))).Where(x => x != "").ToList();
                        if (types.Contains("00")) s.OrderNotices = reg;
                        if (types.Contains("0B"))
                            foreach (var c in items) { if (reg) s.PriceCodes.Add(c); else s.PriceCodes.Remove(c); }
                    }
                    Reply(s, Ack(trnm, 0, reg ? "실시간 시세 서비스 등록이 완료되었습니다" : "실시간 시세 서비스 해지가 완료되었습니다"));
                    return true;

                case "CNSRLST":
                    var list = Ack("CNSRLST", 0, "조건검색 목록 조회가 완료되었습니다");
                    list["data"] = new JsonArray(br.Conds.Select(c => (JsonNode)new JsonArray(c.Seq, c.Name)).ToArray());
                    Reply(s, list);
                    return true;

                case "CNSRREQ":
                {
                    string seq = Broker.S(m["seq"]), type = Broker.S(m["search_type"]);
                    var c = br.FindCond(seq);
                    if (c == null || (type != "0" && type != "1"))
                    {
                        var e = Ack("CNSRREQ", 1, c == null ? "조건식이 없습니다: " + seq : "search_type 오류: " + type);
                        e["seq"] = seq;
                        Reply(s, e);
                        return true;
                    }
                    var r = Ack("CNSRREQ", 0, "");
                    r["seq"] = c.Seq;                    // the seq exactly as CNSRLST gave it
                    if (type == "0")
                    {
                        // The request's cont_yn and next_key are ignored and every match comes
                        // back in this one answer marked as the last page, where Kiwoom's
                        // condition search can page through results with next_key.
                        r["cont_yn"] = "N"; r["next_key"] = "";
                        r["data"] = new JsonArray(c.Codes.Select(code =>
                        {
                            var st = br.Stocks[code];
                            return (JsonNode)new JsonObject
                            {
                                ["9001"] = "A" + code, ["302"] = st.Name, ["10"] = st.Price.ToString(),
                                ["11"] = (st.Price - st.PrevClose).ToString(),
                                ["12"] = st.PrevClose == 0 ? "0.00" : ((double)(st.Price - st.PrevClose) * 100 / st.PrevClose).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                                ["13"] = st.Volume.ToString()
                            };
                        }).ToArray());
                    }
                    else
                    {
                        s.Conditions.Add(c.Seq);         // real-time I/D for this seq from now on (no cont_yn here)
                        r["data"] = new JsonArray(c.Codes.Select(code => (JsonNode)new JsonObject { ["jmcode"] = "A" + code }).ToArray());
                    }
                    Reply(s, r);
                    br.Log($"ws {s.Id} CNSRREQ seq {c.Seq} search_type {type}");
                    return true;
                }

                case "CNSRCLR":
                {
                    var c = br.FindCond(Broker.S(m["seq"]));
                    if (c != null) s.Conditions.Remove(c.Seq);
                    var r = Ack("CNSRCLR", 0, "");
                    r["seq"] = Broker.S(m["seq"]);
                    Reply(s, r);
                    return true;
                }

                default:
                    Reply(s, Ack(trnm, 1, "지원하지 않는 trnm입니다: " + trnm));
                    return true;
            }
        }
    }
}
