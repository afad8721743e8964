// Stand-in for: the program maker's licence server (https://api.valranex.example/client/...), its
// TradingView signal WebSocket (wss://signals.example?token=...) and Telegram's Bot API
// (https://api.telegram.org/bot<token>/sendMessage).
// The licence server refuses every key, always; the signal server, which checks the same key,
// answers every connection with NOT_VALID and leaves the closing to the client. There is no key that passes.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace StubServer;

static class OutsideServices
{
    /// <summary>
    /// Only query-string and form fields are read, so sendMessage parameters sent as a JSON body,
    /// which Telegram's Bot API also accepts, arrive here as no fields at all.
    /// </summary>
    static async Task<Dictionary<string, string>> Form(HttpRequest req)
    {
        var d = req.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
        if (req.HasFormContentType)
            foreach (var f in await req.ReadFormAsync()) d[f.Key] = f.Value.ToString();
        return d;
    }

    public static void Map(WebApplication app, Broker br, CancellationToken stopping)
    {
        // ── licence server ──
        app.MapPost("/client/{name}", async (string name, HttpRequest req) =>
        {
            var f = await Form(req);
            switch (name)
            {
                case "registerApproveKey":
                case "getApproveKeyDetail":
                case "getApproveKeyValid":
                    br.Log($"licence {name} refused");
                    return KiwoomRest.Json(new JsonObject
                    {
                        ["resultCode"] = "9001",
                        ["resultMessage"] = "유효하지 않은 인증키입니다. (이 대체 서버는 어떤 인증키도 승인하지 않습니다)",
                        ["validYn"] = "N",
                        ["approveYn"] = "N"
                    });
                case "checkAppVersion":
                    string have = f.GetValueOrDefault("appVersion", "");
                    bool older = !Version.TryParse(have, out var h) || !Version.TryParse(br.LatestVersion, out var l) || h < l;
                    br.Log($"licence checkAppVersion {have} vs {br.LatestVersion}");
                    return KiwoomRest.Json(new JsonObject
                    {
                        ["resultCode"] = "0000",
                        ["resultMessage"] = "정상",
                        ["programId"] = f.GetValueOrDefault("programId", ""),
                        ["appVersion"] = br.LatestVersion,
                        ["versionCheck"] = older ? "N" : "Y",
                        ["updateMessage"] = br.UpdateMessage,
                        ["updateUrl"] = br.UpdateUrl
                    });
                default:
                    return KiwoomRest.Json(new JsonObject { ["resultCode"] = "9404", ["resultMessage"] = "unknown call " + name }, 404);
            }
        });

        // ── Telegram Bot API ──
        app.MapPost("/bot{token}/sendMessage", async (string token, HttpRequest req) =>
        {
            var f = await Form(req);
            string chat = f.GetValueOrDefault("chat_id", ""), text = f.GetValueOrDefault("text", "");
            // Only the token is checked, so any chat_id and any text, even an empty one, succeed;
            // Telegram answers 400 for a chat it cannot find or an empty message text.
            bool ok = token == br.TelegramToken && br.TelegramToken != "";
            int id;
            lock (br.Gate)
            {
                br.Telegram.Add(new JsonObject { ["time"] = DateTime.Now.ToString("HH:mm:ss"), ["tokenOk"] = ok, ["chat_id"] = chat, ["text"] = text });
                id = br.Telegram.Count;
            }
            br.Log($"telegram ok={ok} chat {chat}: {text.Replace('\n', ' ')}");
            if (!ok)
                return KiwoomRest.Json(new JsonObject { ["ok"] = false, ["error_code"] = 401, ["description"] = "Unauthorized" }, 401);
            return KiwoomRest.Json(new JsonObject
            {
                ["ok"] = true,
                ["result"] = new JsonObject
                {
                    ["message_id"] = id, ["date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    ["chat"] = long.TryParse(chat, out var c) ? new JsonObject { ["id"] = c } : new JsonObject { ["id"] = chat },
                    ["text"] = text
                }
            });
        });

        // ── signal server ──
        app.Map("/signal", async (HttpContext ctx) =>
        {
            if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
            using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
            br.Log("signal connection refused: NOT_VALID");
            var msg = "{\"type\":\"NOT_VALID\",\"message\":\"유효하지 않은 인증키입니다.\"}";
            try
            {
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(stopping);
                cts.CancelAfter(30000);
                await ws.SendAsync(Encoding.UTF8.GetBytes(msg), WebSocketMessageType.Text, true, cts.Token);
                var buf = new byte[1024];                 // the client, told, ends the connection itself
                while ((await ws.ReceiveAsync(buf, cts.Token)).MessageType != WebSocketMessageType.Close) { }
                await ws.CloseOutputAsync(WebSocketCloseStatus.PolicyViolation, "NOT_VALID", cts.Token);
            }
            catch { }
        });
    }
}
