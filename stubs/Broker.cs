// Stand-in for: the broker's back office behind Kiwoom's REST and WebSocket API. It holds one
// in-memory account (cash, holdings, orders, today's realised profit), a price board and the
// condition searches, all loaded from data.json, and fills orders against the board.
// KiwoomRest.cs, KiwoomSocket.cs and Control.cs call it; every public member takes Gate.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StubServer;

sealed class Stock { public string Code = "", Name = "", Market = "0"; public long Price, PrevClose, Open, High, Low, Volume, Amount; }
sealed class Holding { public string Code = ""; public long Qty, Avg; }
sealed class Pnl { public string Code = "", Name = ""; public long Qty, BuyAmt, SellAmt, Profit; }
sealed class Cond { public string Seq = "", Name = ""; public List<string> Codes = new(); }

sealed class Order
{
    public string No = "", Code = "", Name = "", Side = "", Type = "", Status = "open", Time = "", CancelNo = "";
    public long Qty, Price, Filled, FillPrice, Cancelled;
    public long Remaining => Qty - Filled - Cancelled;
}

sealed class Broker
{
    public static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public readonly object Gate = new();
    public readonly string DataPath;
    public readonly bool Verbose = Environment.GetEnvironmentVariable("STUB_VERBOSE") == "1";

    public string AppKey = "", SecretKey = "", Token = "", Account = "", TelegramToken = "";
    public string LatestVersion = "", UpdateMessage = "", UpdateUrl = "";
    public long TokenSeconds, Cash;
    public readonly Dictionary<string, Stock> Stocks = new();
    public readonly Dictionary<string, Holding> Holdings = new();
    /// <summary>
    /// Only Reset clears this, so the profit later reported as today's keeps adding up across days
    /// here. The real daily figure starts over each trading day.
    /// </summary>
    public readonly Dictionary<string, Pnl> Realised = new();
    public readonly List<Order> Orders = new();
    public readonly List<Cond> Conds = new();
    public readonly List<JsonObject> Telegram = new();
    public readonly List<string> Events = new();
    public readonly List<Session> Sessions = new();
    int lastNo;

    public Broker(string dataPath) { DataPath = dataPath; Reset(); }

    public void Reset()
    {
        var d = JsonNode.Parse(File.ReadAllText(DataPath))!.AsObject();
        lock (Gate)
        {
            AppKey = S(d["appKey"]); SecretKey = S(d["secretKey"]); Token = S(d["token"]);
            Account = S(d["account"]); TelegramToken = S(d["telegramToken"]);
            LatestVersion = S(d["latestAppVersion"]); UpdateMessage = S(d["updateMessage"]); UpdateUrl = S(d["updateUrl"]);
            TokenSeconds = L(d["tokenLifetimeSeconds"]); if (TokenSeconds <= 0) TokenSeconds = 86400;
            Cash = L(d["cash"]);
            Stocks.Clear(); Holdings.Clear(); Realised.Clear(); Orders.Clear(); Conds.Clear(); Telegram.Clear(); Events.Clear();
            lastNo = 0;
            foreach (var (market, list) in d["markets"]?.AsObject() ?? new JsonObject())
                foreach (var s in list?.AsArray() ?? new JsonArray())
                {
                    long p = L(s!["price"]), prev = L(s["prevClose"]);
                    var st = new Stock { Code = Code(S(s["code"])), Name = S(s["name"]), Market = market, Price = p,
                                         PrevClose = prev > 0 ? prev : p, Open = p, High = p, Low = p, Volume = L(s["volume"]) };
                    st.Amount = st.Volume * p;
                    Stocks[st.Code] = st;
                }
            foreach (var h in d["holdings"]?.AsArray() ?? new JsonArray())
                Holdings[Code(S(h!["code"]))] = new Holding { Code = Code(S(h["code"])), Qty = L(h["qty"]), Avg = L(h["price"]) };
            foreach (var c in d["conditions"]?.AsArray() ?? new JsonArray())
                Conds.Add(new Cond { Seq = S(c!["seq"]), Name = S(c["name"]),
                                     Codes = (c["codes"]?.AsArray() ?? new JsonArray()).Select(x => Code(S(x))).ToList() });
            Log($"reset from {DataPath}: {Stocks.Count} codes, {Conds.Count} conditions, cash {Cash}");
        }
    }

    // ── helpers ──────────────────────────────────────────────────────────────────────────────
    public static string S(JsonNode? n) => n == null ? "" : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
    public static long L(JsonNode? n) => long.TryParse(S(n).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
    public static string Code(string s) { s = (s ?? "").Trim(); return s.Length == 7 && char.IsLetter(s[0]) ? s[1..] : s; }
    static string Z(long v) => v < 0 ? "-" + (-v).ToString("D14") : v.ToString("D15");        // kt00018 style
    static string Sign(long v) => v > 0 ? "+" + v : v.ToString();                               // +1000 / -500 / 0
    static string Rate(long part, long whole) => whole == 0 ? "0.00" : ((double)part * 100 / whole).ToString("+0.00;-0.00;0.00", CultureInfo.InvariantCulture);
    static string Signed(Stock s, long p) => p > s.PrevClose ? "+" + p : p < s.PrevClose ? "-" + p : p.ToString();
    static string Now => DateTime.Now.ToString("HHmmss");

    public void Log(string line)
    {
        lock (Gate)
        {
            Events.Add(DateTime.Now.ToString("HH:mm:ss.fff ") + line);
            if (Events.Count > 500) Events.RemoveAt(0);
        }
        if (Verbose) Console.WriteLine("[stub] " + line);
    }

    public static JsonObject Ok(string msg) => new() { ["return_code"] = 0, ["return_msg"] = msg };
    public static JsonObject Err(string msgCd, string msg) => new() { ["return_code"] = 1, ["msg_cd"] = msgCd, ["return_msg"] = msg };

    public bool TokenOk(string authorization) => authorization.Trim() == "Bearer " + Token;

    long Reserved() => Orders.Where(o => o.Status == "open" && o.Side == "buy").Sum(o => o.Remaining * o.Price);
    long Sellable(string code) => (Holdings.TryGetValue(code, out var h) ? h.Qty : 0)
                                  - Orders.Where(o => o.Status == "open" && o.Side == "sell" && o.Code == code).Sum(o => o.Remaining);
    string NextNo() => (++lastNo).ToString("D7");

    public Cond? FindCond(string seq)
    {
        seq = (seq ?? "").Trim();
        return Conds.Find(c => c.Seq == seq)
            ?? (int.TryParse(seq, out var n) ? Conds.Find(c => int.TryParse(c.Seq, out var m) && m == n) : null);
    }

    /// <summary>Sends one message to every logged-in broker socket that passes the filter.</summary>
    public int Broadcast(Func<Session, bool> filter, JsonObject msg)
    {
        string text = msg.ToJsonString(Json);
        int n = 0;
        lock (Gate)
            foreach (var s in Sessions.Where(s => s.LoggedIn && filter(s))) { s.Send(text); n++; }
        return n;
    }

    static JsonObject Real(string type, string name, string item, JsonObject values) => new()
    {
        ["trnm"] = "REAL",
        ["data"] = new JsonArray(new JsonObject { ["type"] = type, ["name"] = name, ["item"] = item, ["values"] = values })
    };

    public void PushOrderNotice(JsonObject realMsg) => Broadcast(s => s.OrderNotices, realMsg);

    /// <summary>REAL 00. 911 is "" except on a fill, where it is the cumulative fill quantity,
    /// formatted like 900 so that a full fill reads 911 == 900.</summary>
    JsonObject Notice(Order o, string status, string no, string orig, long qty, long unfilled, bool cancel = false)
    {
        bool fill = status == "체결";
        bool buy = o.Side == "buy";
        return Real("00", "주문체결", o.Code, new JsonObject
        {
            ["9201"] = Account, ["9203"] = no, ["9001"] = o.Code, ["302"] = o.Name,
            ["900"] = qty.ToString(), ["901"] = o.Price.ToString(), ["902"] = unfilled.ToString(), ["904"] = orig,
            ["905"] = cancel ? (buy ? "매수취소" : "매도취소") : (buy ? "+매수" : "-매도"),
            ["906"] = o.Type == "market" ? "시장가" : "보통", ["907"] = buy ? "2" : "1", ["908"] = Now,
            ["910"] = fill ? o.FillPrice.ToString() : "", ["911"] = fill ? o.Filled.ToString() : "", ["913"] = status
        });
    }

    // ── orders ───────────────────────────────────────────────────────────────────────────────
    /// <summary>kt10000 / kt10001. The REAL 00 notices go to <paramref name="notices"/>; the caller
    /// pushes them after its HTTP answer, as the real server does.</summary>
    public JsonObject PlaceOrder(bool buy, JsonObject b, List<JsonObject> notices)
    {
        lock (Gate)
        {
            string code = Code(S(b["stk_cd"]));
            if (!Stocks.TryGetValue(code, out var st)) return Err("E-CODE", "종목코드가 올바르지 않습니다: " + code);
            long qty = L(b["ord_qty"]);
            if (qty <= 0) return Err("E-QTY", "주문수량이 올바르지 않습니다: " + S(b["ord_qty"]));
            // This stub lets only trade types 0 and 3 through, after trimming leading zeros and
            // taking an empty value as 0. The real order API also offers other trade types, which
            // are refused here with E-TYPE.
            string tp = S(b["trde_tp"]).Trim().TrimStart('0'); if (tp == "") tp = "0";
            if (tp != "0" && tp != "3") return Err("E-TYPE", "지원하지 않는 매매구분입니다 (0 지정가, 3 시장가): " + tp);
            bool market = tp == "3";
            long price = market ? 0 : L(b["ord_uv"]);
            if (!market && price <= 0) return Err("E-PRICE", "주문단가가 올바르지 않습니다: " + S(b["ord_uv"]));
            if (buy)
            {
                long need = qty * (market ? st.Price : price), can = Cash - Reserved();
                if (need > can) return Err("E-CASH", $"주문가능금액이 부족합니다 (필요 {need}, 가능 {can})");
            }
            else if (qty > Sellable(code)) return Err("E-SELL", $"매도가능수량이 부족합니다 (주문 {qty}, 가능 {Sellable(code)})");

            var o = new Order { No = NextNo(), Code = code, Name = st.Name, Side = buy ? "buy" : "sell",
                                Type = market ? "market" : "limit", Qty = qty, Price = price, Time = Now };
            Orders.Add(o);
            notices.Add(Notice(o, "접수", o.No, "", o.Qty, o.Qty));
            Log($"order {o.No} {o.Side} {o.Type} {code} qty {qty} price {price} (now {st.Price})");
            // Here any market order, or any limit order the board price already reaches, fills at
            // once and in full at the current board price. On a real exchange an order is matched
            // against other orders, so it may fill in parts, at other prices or not at once.
            if (market || (buy ? st.Price <= price : st.Price >= price)) Fill(o, st.Price, notices.Add);
            var r = Ok(buy ? "매수주문이 완료되었습니다" : "매도주문이 완료되었습니다");
            r["ord_no"] = o.No; r["dmst_stex_tp"] = "KRX";
            return r;
        }
    }

    /// <summary>
    /// This stub always fills everything that remains in one step, so no order is ever left partly
    /// filled. Cash moves by exactly quantity times price, with none of the commission and tax that
    /// real trades carry.
    /// </summary>
    void Fill(Order o, long p, Action<JsonObject> notify)
    {
        long q = o.Remaining;
        var st = Stocks[o.Code];
        o.Filled += q; o.FillPrice = p; o.Status = "filled";
        // Here traded volume and amount grow only through this account's own fills. On a real
        // exchange they count every trade in the stock, and the board price moves by itself rather
        // than only through SetPrice.
        st.Volume += q; st.Amount += q * p;
        if (o.Side == "buy")
        {
            Cash -= q * p;
            if (!Holdings.TryGetValue(o.Code, out var h)) Holdings[o.Code] = h = new Holding { Code = o.Code };
            h.Avg = (long)Math.Round(((double)h.Avg * h.Qty + (double)p * q) / (h.Qty + q));
            h.Qty += q;
        }
        else
        {
            Cash += q * p;
            Holdings.TryGetValue(o.Code, out var h);
            long avg = h?.Avg ?? p;
            if (!Realised.TryGetValue(o.Code, out var r)) Realised[o.Code] = r = new Pnl { Code = o.Code, Name = o.Name };
            r.Qty += q; r.BuyAmt += avg * q; r.SellAmt += p * q; r.Profit += (p - avg) * q;
            if (h != null && (h.Qty -= q) <= 0) Holdings.Remove(o.Code);
        }
        Log($"fill {o.No} {o.Side} {o.Code} qty {q} at {p}; cash {Cash}");
        notify(Notice(o, "체결", o.No, "", o.Qty, 0));
    }

    /// <summary>kt10003: cncl_qty 0 (or more than is left) cancels all that is unfilled.</summary>
    public JsonObject Cancel(JsonObject b, List<JsonObject> notices)
    {
        lock (Gate)
        {
            string orig = S(b["orig_ord_no"]).Trim();
            var o = Orders.Find(x => x.No == orig)
                    ?? (long.TryParse(orig, out var n) ? Orders.Find(x => long.Parse(x.No) == n) : null);
            if (o == null) return Err("E-ORDER", "원주문번호가 없습니다: " + orig);
            string code = Code(S(b["stk_cd"]));
            if (code != "" && code != o.Code) return Err("E-CODE", $"원주문의 종목코드({o.Code})와 다릅니다: {code}");
            if (o.Status != "open" || o.Remaining <= 0) return Err("E-CANCEL", $"취소가능수량이 없습니다 (주문 {o.No}: {o.Status})");
            long want = L(b["cncl_qty"]), qty = want <= 0 || want > o.Remaining ? o.Remaining : want;
            o.Cancelled += qty;
            if (o.Remaining == 0) o.Status = "cancelled";
            o.CancelNo = NextNo();
            notices.Add(Notice(o, "접수", o.CancelNo, o.No, qty, qty, cancel: true));
            notices.Add(Notice(o, "확인", o.CancelNo, o.No, qty, 0, cancel: true));
            Log($"cancel {o.CancelNo} of {o.No} {o.Code} qty {qty}");
            var r = Ok("취소주문이 완료되었습니다");
            r["ord_no"] = o.CancelNo; r["base_orig_ord_no"] = o.No; r["cncl_qty"] = qty.ToString();
            return r;
        }
    }

    // ── market controls ──────────────────────────────────────────────────────────────────────
    /// <summary>Sets a price, pushes REAL 0B to the sockets that registered the code, and fills the
    /// resting limit orders that the price reaches, at their limit price.</summary>
    public JsonObject SetPrice(string code, long price)
    {
        lock (Gate)
        {
            code = Code(code);
            if (!Stocks.TryGetValue(code, out var st)) throw new ArgumentException("unknown code " + code);
            if (price <= 0) throw new ArgumentException("price must be > 0");
            st.Price = price; st.High = Math.Max(st.High, price); st.Low = Math.Min(st.Low, price);
            int pushed = Broadcast(s => s.PriceCodes.Contains(code), Real("0B", "주식체결", code, new JsonObject
            {
                ["20"] = Now, ["10"] = Signed(st, price), ["11"] = Sign(price - st.PrevClose), ["12"] = Rate(price - st.PrevClose, st.PrevClose),
                ["13"] = st.Volume.ToString(), ["14"] = (st.Amount / 1_000_000).ToString(), ["15"] = "+0",
                ["16"] = Signed(st, st.Open), ["17"] = Signed(st, st.High), ["18"] = Signed(st, st.Low)
            }));
            var filled = new List<string>();
            foreach (var o in Orders.Where(o => o.Status == "open" && o.Code == code && o.Type == "limit").ToList())
                if (o.Side == "buy" ? price <= o.Price : price >= o.Price) { Fill(o, o.Price, PushOrderNotice); filled.Add(o.No); }
            Log($"price {code} = {price}; 0B to {pushed} socket(s); filled [{string.Join(",", filled)}]");
            return new JsonObject { ["code"] = code, ["price"] = price, ["pushed"] = pushed, ["filled"] = new JsonArray(filled.Select(x => (JsonNode)x).ToArray()) };
        }
    }

    /// <summary>Puts a code into or out of a condition; on a change pushes REAL 02 (843 I/D) to the
    /// sockets that registered the condition with CNSRREQ search_type 1.</summary>
    public JsonObject SetCondition(string seq, string code, bool isIn)
    {
        lock (Gate)
        {
            var c = FindCond(seq) ?? throw new ArgumentException("unknown condition seq " + seq);
            code = Code(code);
            if (!Stocks.ContainsKey(code)) throw new ArgumentException("unknown code " + code);
            bool changed = isIn ? !c.Codes.Contains(code) : c.Codes.Contains(code);
            if (isIn && changed) c.Codes.Add(code); else if (changed) c.Codes.Remove(code);
            int pushed = !changed ? 0 : Broadcast(s => s.Conditions.Contains(c.Seq), Real("02", "조건검색", "A" + code, new JsonObject
            {
                ["841"] = c.Seq, ["9001"] = "A" + code, ["843"] = isIn ? "I" : "D", ["20"] = Now
            }));
            Log($"condition {c.Seq} {(isIn ? "in" : "out")} {code}: changed {changed}, 02 to {pushed} socket(s)");
            return new JsonObject { ["seq"] = c.Seq, ["code"] = code, ["in"] = isIn, ["changed"] = changed, ["pushed"] = pushed,
                                    ["codes"] = new JsonArray(c.Codes.Select(x => (JsonNode)x).ToArray()) };
        }
    }

    public JsonObject SetHolding(string code, long qty, long price)
    {
        lock (Gate)
        {
            code = Code(code);
            if (!Stocks.TryGetValue(code, out var st)) throw new ArgumentException("unknown code " + code);
            if (qty <= 0) Holdings.Remove(code);
            else Holdings[code] = new Holding { Code = code, Qty = qty, Avg = price > 0 ? price : st.Price };
            Log($"holding {code} set to qty {qty} avg {price}");
            return new JsonObject { ["code"] = code, ["qty"] = qty, ["price"] = price > 0 ? price : st.Price };
        }
    }

    // ── REST queries ─────────────────────────────────────────────────────────────────────────
    public JsonObject Ka00001() { var r = Ok("계좌번호 조회가 완료되었습니다"); r["acctNo"] = Account; return r; }

    public JsonObject Kt00018()
    {
        lock (Gate)
        {
            var rows = new JsonArray();
            long pur = 0, evl = 0;
            foreach (var h in Holdings.Values)
            {
                var st = Stocks[h.Code];
                long p = h.Avg * h.Qty, e = st.Price * h.Qty;
                pur += p; evl += e;
                rows.Add(new JsonObject
                {
                    ["stk_cd"] = "A" + h.Code, ["stk_nm"] = st.Name, ["evltv_prft"] = Z(e - p), ["prft_rt"] = Rate(e - p, p),
                    ["pur_pric"] = Z(h.Avg), ["pred_close_pric"] = Z(st.PrevClose), ["rmnd_qty"] = Z(h.Qty),
                    ["trde_able_qty"] = Z(Sellable(h.Code)), ["cur_prc"] = Z(st.Price), ["pur_amt"] = Z(p), ["evlt_amt"] = Z(e),
                    ["pur_cmsn"] = Z(0), ["sell_cmsn"] = Z(0), ["sum_cmsn"] = Z(0), ["tax"] = Z(0)
                });
            }
            var r = Ok("조회가 완료되었습니다");
            r["tot_pur_amt"] = Z(pur); r["tot_evlt_amt"] = Z(evl); r["tot_evlt_pl"] = Z(evl - pur);
            // The total rate goes in hundredths of a percent: the client divides it by 100 (MainForm.Account.cs).
            r["tot_prft_rt"] = Rate((evl - pur) * 100, pur); r["prsm_dpst_aset_amt"] = Z(Cash + evl);
            r["acnt_evlt_remn_indv_tot"] = rows;
            return r;
        }
    }

    public JsonObject Ka10075()
    {
        lock (Gate)
        {
            var rows = new JsonArray();
            foreach (var o in Orders.Where(o => o.Status == "open"))
                rows.Add(new JsonObject
                {
                    ["acnt_no"] = Account, ["ord_no"] = o.No, ["stk_cd"] = o.Code, ["stk_nm"] = o.Name, ["ord_stt"] = "접수",
                    ["ord_qty"] = o.Qty.ToString(), ["ord_pric"] = o.Price.ToString(), ["oso_qty"] = o.Remaining.ToString(),
                    ["cntr_qty"] = o.Filled.ToString(), ["io_tp_nm"] = o.Side == "buy" ? "+매수" : "-매도",
                    ["trde_tp"] = o.Type == "market" ? "시장가" : "보통", ["tm"] = o.Time,
                    ["cur_prc"] = Signed(Stocks[o.Code], Stocks[o.Code].Price)
                });
            var r = Ok("조회가 완료되었습니다");
            r["oso"] = rows;
            return r;
        }
    }

    /// <summary>ka10077. A known stock code as stk_cd filters the detail rows to that code, an empty one
    /// gives all of them, anything else is refused.</summary>
    public JsonObject Ka10077(JsonObject b)
    {
        lock (Gate)
        {
            string code = Code(S(b["stk_cd"]));
            if (code.Length > 0 && !Stocks.ContainsKey(code)) return Err("E-CODE", "종목코드가 올바르지 않습니다: " + code);
            var rows = new JsonArray();
            // Buy and sell unit prices come from integer division of the totals. This stub always
            // reports commission and tax as "0", whereas real realised-profit rows carry the fees
            // that were charged.
            foreach (var p in Realised.Values.Where(p => code.Length == 0 || p.Code == code))
                rows.Add(new JsonObject
                {
                    ["stk_nm"] = p.Name, ["cntr_qty"] = p.Qty.ToString(), ["buy_uv"] = (p.BuyAmt / p.Qty).ToString(),
                    ["cntr_pric"] = (p.SellAmt / p.Qty).ToString(), ["tdy_sel_pl"] = p.Profit.ToString(),
                    ["pl_rt"] = Rate(p.Profit, p.BuyAmt), ["stk_cd"] = p.Code, ["tdy_trde_cmsn"] = "0", ["tdy_trde_tax"] = "0"
                });
            var r = Ok("조회가 완료되었습니다");
            r["tdy_rlzt_pl"] = Realised.Values.Sum(p => p.Profit).ToString();
            r["tdy_rlzt_pl_dtl"] = rows;
            return r;
        }
    }

    public JsonObject Ka10001(JsonObject b)
    {
        lock (Gate)
        {
            string code = Code(S(b["stk_cd"]));
            if (!Stocks.TryGetValue(code, out var st)) return Err("E-CODE", "종목코드가 올바르지 않습니다: " + code);
            var r = Ok("조회가 완료되었습니다");
            r["stk_cd"] = code; r["stk_nm"] = st.Name; r["cur_prc"] = Signed(st, st.Price);
            r["pred_pre"] = Sign(st.Price - st.PrevClose); r["flu_rt"] = Rate(st.Price - st.PrevClose, st.PrevClose);
            r["trde_qty"] = st.Volume.ToString(); r["base_pric"] = st.PrevClose.ToString();
            r["open_pric"] = Signed(st, st.Open); r["high_pric"] = Signed(st, st.High); r["low_pric"] = Signed(st, st.Low);
            return r;
        }
    }

    public JsonObject Ka10099(JsonObject b)
    {
        lock (Gate)
        {
            string m = S(b["mrkt_tp"]).Trim();
            var list = new JsonArray();
            foreach (var st in Stocks.Values.Where(s => s.Market == m))
                list.Add(new JsonObject { ["code"] = st.Code, ["name"] = st.Name, ["lastPrice"] = st.PrevClose.ToString(), ["marketCode"] = m });
            var r = Ok("조회가 완료되었습니다");
            r["list"] = list;
            return r;
        }
    }

    public JsonObject Ka10100(JsonObject b)
    {
        lock (Gate)
        {
            string code = Code(S(b["stk_cd"]));
            if (!Stocks.TryGetValue(code, out var st)) return Err("E-CODE", "종목코드가 올바르지 않습니다: " + code);
            var r = Ok("조회가 완료되었습니다");
            r["code"] = st.Code; r["name"] = st.Name; r["lastPrice"] = st.PrevClose.ToString(); r["marketCode"] = st.Market;
            return r;
        }
    }

    // ── state for GET /control/state ─────────────────────────────────────────────────────────
    public JsonObject State()
    {
        lock (Gate)
        {
            static JsonArray Arr(IEnumerable<JsonNode> items) => new(items.ToArray());
            static JsonArray Strs(IEnumerable<string> items) => new(items.Select(x => (JsonNode)x).ToArray());
            return new JsonObject
            {
                ["account"] = Account,
                ["cash"] = Cash,
                ["orderableCash"] = Cash - Reserved(),
                ["realisedProfit"] = Realised.Values.Sum(p => p.Profit),
                ["holdings"] = Arr(Holdings.Values.Select(h => (JsonNode)new JsonObject
                {
                    ["code"] = h.Code, ["name"] = Stocks[h.Code].Name, ["qty"] = h.Qty, ["avgPrice"] = h.Avg,
                    ["sellableQty"] = Sellable(h.Code), ["price"] = Stocks[h.Code].Price
                })),
                ["orders"] = Arr(Orders.Select(o => (JsonNode)new JsonObject
                {
                    ["ordNo"] = o.No, ["code"] = o.Code, ["name"] = o.Name, ["side"] = o.Side, ["type"] = o.Type,
                    ["qty"] = o.Qty, ["price"] = o.Price, ["status"] = o.Status, ["filledQty"] = o.Filled,
                    ["fillPrice"] = o.FillPrice, ["cancelledQty"] = o.Cancelled, ["cancelNo"] = o.CancelNo, ["time"] = o.Time
                })),
                ["realised"] = Arr(Realised.Values.Select(p => (JsonNode)new JsonObject
                {
                    ["code"] = p.Code, ["name"] = p.Name, ["qty"] = p.Qty, ["buyAmount"] = p.BuyAmt, ["sellAmount"] = p.SellAmt, ["profit"] = p.Profit
                })),
                ["prices"] = Arr(Stocks.Values.Select(s => (JsonNode)new JsonObject
                {
                    ["code"] = s.Code, ["name"] = s.Name, ["market"] = s.Market, ["price"] = s.Price, ["prevClose"] = s.PrevClose, ["volume"] = s.Volume
                })),
                ["conditions"] = Arr(Conds.Select(c => (JsonNode)new JsonObject
                {
                    ["seq"] = c.Seq, ["name"] = c.Name, ["codes"] = Strs(c.Codes),
                    ["registeredBy"] = Strs(Sessions.Where(s => s.Conditions.Contains(c.Seq)).Select(s => s.Id.ToString()))
                })),
                ["conditionRegistrations"] = Strs(Sessions.SelectMany(s => s.Conditions).Distinct()),
                ["priceSubscriptions"] = Strs(Sessions.SelectMany(s => s.PriceCodes).Distinct()),
                ["sessions"] = Arr(Sessions.Select(s => (JsonNode)new JsonObject
                {
                    ["id"] = s.Id, ["kind"] = s.Kind, ["loggedIn"] = s.LoggedIn, ["orderNotices"] = s.OrderNotices,
                    ["priceCodes"] = Strs(s.PriceCodes), ["conditions"] = Strs(s.Conditions), ["pingEchoes"] = s.PingEchoes
                })),
                ["telegram"] = Arr(Telegram.Select(t => t.DeepClone())),
                ["events"] = Strs(Events)
            };
        }
    }
}
