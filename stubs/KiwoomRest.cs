// Stand-in for: Kiwoom's REST API (https://api.kiwoom.com): POST /oauth2/token and
// POST /api/dostk/acnt|ordr|stkinfo routed by the api-id header (ka00001, kt00018, ka10075, ka10077,
// kt10000, kt10001, kt10003, ka10001, ka10099, ka10100). The work is done in Broker.cs.
using System.Text.Json.Nodes;

namespace StubServer;

static class KiwoomRest
{
    public static IResult Json(JsonNode n, int status = 200) =>
        Results.Text(n.ToJsonString(Broker.Json), "application/json; charset=utf-8", System.Text.Encoding.UTF8, status);

    static async Task<JsonObject> Body(HttpRequest req)
    {
        try { return JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject(); }
        catch { return new JsonObject(); }
    }

    public static void Map(WebApplication app, Broker br)
    {
        app.MapPost("/oauth2/token", async (HttpRequest req) =>
        {
            var b = await Body(req);
            if (Broker.S(b["appkey"]) != br.AppKey || Broker.S(b["secretkey"]) != br.SecretKey || br.AppKey == "")
            {
                br.Log("token refused: wrong appkey/secretkey");
                return Json(new JsonObject { ["return_code"] = 3, ["return_msg"] = "appkey 또는 secretkey가 올바르지 않습니다" });
            }
            br.Log("token issued");
            var r = Broker.Ok("정상적으로 처리되었습니다");
            r["token_type"] = "Bearer";
            r["token"] = br.Token;
            r["expires_dt"] = DateTime.Now.AddSeconds(br.TokenSeconds).ToString("yyyyMMddHHmmss");
            return Json(r);
        });

        app.MapPost("/api/dostk/{group}", async (string group, HttpRequest req, HttpResponse res) =>
        {
            string apiId = req.Headers["api-id"].ToString().Trim();
            if (!br.TokenOk(req.Headers.Authorization.ToString()))
            {
                br.Log($"{apiId} refused: bad token");
                return Json(new JsonObject { ["return_code"] = 3, ["return_msg"] = "토큰이 유효하지 않습니다" }, 401);
            }
            var b = await Body(req);
            var notices = new List<JsonObject>();
            JsonObject? r = (group, apiId) switch
            {
                ("acnt", "ka00001") => br.Ka00001(),
                ("acnt", "kt00018") => br.Kt00018(),
                ("acnt", "ka10075") => br.Ka10075(),
                ("acnt", "ka10077") => br.Ka10077(b),
                ("ordr", "kt10000") => br.PlaceOrder(true, b, notices),
                ("ordr", "kt10001") => br.PlaceOrder(false, b, notices),
                ("ordr", "kt10003") => br.Cancel(b, notices),
                ("stkinfo", "ka10001") => br.Ka10001(b),
                ("stkinfo", "ka10099") => br.Ka10099(b),
                ("stkinfo", "ka10100") => br.Ka10100(b),
                _ => null
            };
            if (r == null)
                return Json(new JsonObject { ["return_code"] = 2, ["return_msg"] = $"지원하지 않는 api-id입니다: {group}/{apiId}" }, 400);
            if (group == "ordr") br.Log($"{apiId} -> {Broker.S(r["return_code"])} {Broker.S(r["return_msg"])}");
            // Order notices follow the HTTP answer, as on the real server.
            if (notices.Count > 0)
                res.OnCompleted(() => { foreach (var n in notices) br.PushOrderNotice(n); return Task.CompletedTask; });
            // These answers carry no cont-yn, next-key or api-id response headers, which Kiwoom's
            // REST server sends for paging, so a client never sees a further page from this stub.
            return Json(r);
        });
    }
}
