// Not a stand-in: market controls for tries and tests, outside the broker API (/control/...).
// POST /control/price?code=005930&price=71000          set a price (REAL 0B, fills resting limit orders)
// POST /control/condition?seq=1&code=005930&in=true     code into (true) or out of (false) a condition (REAL 02)
// POST /control/holding?code=005930&qty=10&price=70000  seed a holding directly (qty 0 removes it)
// POST /control/reset                                   back to data.json
// GET  /control/state                                   the whole state as JSON
using System.Text.Json.Nodes;

namespace StubServer;

static class Control
{
    static IResult Do(Func<JsonNode> f)
    {
        try { return KiwoomRest.Json(f()); }
        catch (Exception e) when (e is ArgumentException or FormatException or OverflowException)
        { return KiwoomRest.Json(new JsonObject { ["error"] = e.Message }, 400); }
    }

    static string Q(HttpRequest r, string k) =>
        r.Query.TryGetValue(k, out var v) && v.ToString() != "" ? v.ToString() : throw new ArgumentException("missing parameter " + k);

    public static void Map(WebApplication app, Broker br)
    {
        app.MapGet("/control/state", () => Do(br.State));
        app.MapPost("/control/price", (HttpRequest r) => Do(() => br.SetPrice(Q(r, "code"), long.Parse(Q(r, "price")))));
        app.MapPost("/control/condition", (HttpRequest r) => Do(() =>
        {
            string inText = r.Query["in"].ToString().Trim().ToLowerInvariant();
            bool isIn = inText switch
            {
                "" or "true" or "1" or "i" or "yes" => true,
                "false" or "0" or "d" or "no" => false,
                _ => throw new ArgumentException("in must be true or false")
            };
            return br.SetCondition(Q(r, "seq"), Q(r, "code"), isIn);
        }));
        app.MapPost("/control/holding", (HttpRequest r) => Do(() =>
            br.SetHolding(Q(r, "code"), long.Parse(Q(r, "qty")), r.Query.ContainsKey("price") ? long.Parse(r.Query["price"].ToString()) : 0)));
        app.MapPost("/control/reset", () => Do(() => { br.Reset(); return new JsonObject { ["reset"] = true }; }));
    }
}
