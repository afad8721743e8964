/*
 * Wraps a brokerage REST API in async methods. Each method builds one JSON POST, sends it through
 * a single shared HttpClient and turns the reply into a string, JObject or typed response. Login
 * must run first: it stores the app key, secret key and access token that GetApprovalKey and
 * BuildRequest read, and every later call sends that token as a Bearer header. Most calls copy the
 * raw reply into LastRawJson, and the order calls also record LastReturnMsg and LastReturnCode, so
 * callers can inspect the last exchange after a null or empty result. Failures are logged to the
 * console and reported through return values rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace TelviDex
{
    /// <summary>
    /// 키움증권 REST API 서비스
    /// </summary>
    public class KiwoomRestService
    {
        /// <summary>
        /// Read once when the type is initialised, so changing the environment variable later has
        /// no effect; when it is unset the default host is used. Every path below starts with a
        /// slash and is appended with no separator, so a trailing slash here would double it.
        /// </summary>
        private static readonly string BASE_URL = Environment.GetEnvironmentVariable("TELVIDEX_KIWOOM_REST_URL") ?? "https://api.kiwoom.com";

        // HttpClient 싱글톤
        private static readonly HttpClient _http = new HttpClient();

        // 종목코드 → 종목명 캐시
        private readonly Dictionary<string, string> _codeNameCache = new Dictionary<string, string>();

        /// <summary>
        /// Null until Login succeeds. BuildRequest interpolates it into the authorization header,
        /// so requests built before a successful Login carry "Bearer " with no token.
        /// </summary>
        public string AccessToken    { get; private set; }
        /// <summary>
        /// AppKey and SecretKey are kept so GetApprovalKey can resend them without being given the
        /// credentials again.
        /// </summary>
        public string AppKey         { get; private set; }
        public string SecretKey      { get; private set; }
        /// <summary>
        /// Set to 0 after a successful Login. Otherwise it holds the server's return_code, the HTTP
        /// status for a non-JSON reply, or -1 when the code is missing or an exception occurred.
        /// </summary>
        public int    LoginReturnCode{ get; private set; }
        /// <summary>
        /// A local time at which the token is treated as ending. Every successful Login sets it,
        /// and a failed Login leaves the earlier value untouched.
        /// </summary>
        public DateTime? TokenExpiresAt { get; private set; }

        // ── 디버그/진단 프로퍼티 ─────────────────────────────────
        /// <summary>마지막 REST 응답 HTTP 원문 (디버그 로그용)</summary>
        public string LastRawJson  { get; private set; } = "";
        /// <summary>마지막 주문 응답 return_msg (ShowDebug 표시용)</summary>
        public string LastReturnMsg  { get; private set; } = "";
        /// <summary>마지막 주문 응답 return_code (ShowDebug 표시용)</summary>
        public string LastReturnCode { get; private set; } = "";

        /// <summary>로그인 및 액세스 토큰 취득 (성공 시 null, 실패 시 에러 문자열)</summary>
        public async Task<string> Login(string appKey, string secretKey)
        {
            // The keys are stored before the request, so they stay set even if the token request
            // fails.
            AppKey    = appKey;
            SecretKey = secretKey;

            var body = new JObject
            {
                ["grant_type"] = "client_credentials",
                ["appkey"]     = appKey,
                ["secretkey"]  = secretKey
            };
            var request = new HttpRequestMessage(HttpMethod.Post, BASE_URL + "/oauth2/token");
            request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");

            try
            {
                var res  = await _http.SendAsync(request);
                var json = await res.Content.ReadAsStringAsync();
                Console.WriteLine($"[KiwoomRest] 토큰 응답 HTTP {(int)res.StatusCode} (응답 길이={json.Length})");

                JObject rj = null;
                // A body that is not a JSON object leaves rj null instead of throwing. That routes
                // to the HTTP-status failure branch at the end.
                try { rj = JObject.Parse(json); } catch { }

                // "token" is read first, and "access_token" only when "token" is absent or null.
                var tok = rj?["token"]?.ToString()
                       ?? rj?["access_token"]?.ToString();   // 다른 포탈 명세 호환
                if (!string.IsNullOrEmpty(tok))
                {
                    AccessToken = tok;
                    // Cleared first so a value from an earlier login cannot survive. The three
                    // checks below then fill it in order of preference.
                    TokenExpiresAt = null;

                    // expires_dt(yyyyMMddHHmmss) 우선, 없으면 expires_in(초) 계산
                    var expDt = rj?["expires_dt"]?.ToString();
                    // Only a 14-character value parsing exactly as year, month, day, hour, minute
                    // and second run together is accepted. Anything else falls through to
                    // expires_in.
                    if (!string.IsNullOrEmpty(expDt) && expDt.Length == 14 &&
                        DateTime.TryParseExact(expDt, "yyyyMMddHHmmss",
                            System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.None, out DateTime exp))
                    {
                        TokenExpiresAt = exp;
                    }
                    if (TokenExpiresAt == null)
                    {
                        // Example: expires_in 86400 gives now plus 24 hours. A value of 0, a
                        // negative number or a missing field skips this branch.
                        var expIn = rj?["expires_in"]?.Value<int?>();
                        if (expIn.HasValue && expIn.Value > 0)
                            TokenExpiresAt = DateTime.Now.AddSeconds(expIn.Value);
                    }
                    // Reached only when neither field produced a time, so after a successful Login
                    // TokenExpiresAt is never null.
                    if (TokenExpiresAt == null)
                        TokenExpiresAt = DateTime.Now.AddHours(12);   // 보수적 기본값
                    Console.WriteLine($"[KiwoomRest] 토큰 만료 일시: {TokenExpiresAt}");
                    LoginReturnCode = 0;
                    return null;                        // 성공
                }
                // 응답은 왔지만 토큰 없음 → 응답 메시지로 에러 표시
                if (rj != null)
                {
                    // The reply was JSON but carried no token, so its return_code becomes
                    // LoginReturnCode, or -1 when it is absent or null.
                    LoginReturnCode = rj["return_code"]?.Value<int?>() ?? -1;
                    var msg = rj["return_msg"]?.ToString();
                    // The message falls back through return_msg, error_description, error and a
                    // fixed placeholder. The caller therefore always gets a non-null string,
                    // because null is reserved for success.
                    if (string.IsNullOrEmpty(msg))
                        msg = rj["error_description"]?.ToString() ?? rj["error"]?.ToString() ?? "(메시지 없음)";
                    Console.WriteLine(
                        $"[KiwoomRest] 로그인 실패 — return_code:{LoginReturnCode} return_msg:{msg}");
                    return msg;
                }

                // JSON 아님 (HTML 오류 페이지 등)
                LoginReturnCode = (int)res.StatusCode;
                Console.WriteLine($"[KiwoomRest] 로그인 실패(non-JSON) — HTTP:{LoginReturnCode} 응답:{json}");
                return $"HTTP {LoginReturnCode} 오류";
            }
            catch (Exception ex)
            {
                // Network errors and anything thrown while reading the reply end here. The
                // returned text is non-null, so callers still see a failure.
                LoginReturnCode = -1;
                Console.WriteLine($"[KiwoomRest] Login 예외: {ex.Message}");
                return $"연결 오류: {ex.Message}";
            }
        }

        /// <summary>접속키(approval key) 발급. 실패 시 빈 문자열</summary>
        public async Task<string> GetApprovalKey()
        {
            // Uses the keys saved by Login; if Login has not run, both values are null.
            var body = new JObject { ["appkey"] = AppKey, ["secretkey"] = SecretKey };
            var bodyJson = body.ToString(Formatting.None);
            Console.WriteLine("[KiwoomRest] GetApprovalKey 요청: POST /oauth2/approvalkey");
            var request = new HttpRequestMessage(HttpMethod.Post, BASE_URL + "/oauth2/approvalkey");
            request.Content = new StringContent(bodyJson, Encoding.UTF8, "application/json");
            try
            {
                var res  = await _http.SendAsync(request);
                var rbody = await res.Content.ReadAsStringAsync();
                Console.WriteLine($"[KiwoomRest] GetApprovalKey HTTP {(int)res.StatusCode} (응답 길이={rbody.Length})");
                // A non-success status returns "" without parsing, and so does a reply with
                // neither approval_key nor token. A non-JSON body throws in Parse and is caught
                // below, which also gives "".
                if (!res.IsSuccessStatusCode) return "";
                var json = JObject.Parse(rbody);
                var key  = json["approval_key"]?.ToString() ?? json["token"]?.ToString() ?? "";
                if (!string.IsNullOrEmpty(key))
                    Console.WriteLine($"[KiwoomRest] ApprovalKey 발급 성공 (길이={key.Length})");
                return key;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[KiwoomRest] ApprovalKey 오류: {ex.Message}");
                return "";
            }
        }

        /// <summary>공통 요청 빌더 (GET/POST). apiId가 있으면 api-id 헤더 추가 (연속조회 대비 next-key/cont-yn 기본 헤더)</summary>
        private HttpRequestMessage BuildRequest(HttpMethod method, string path, string apiId = "", JObject body = null)
        {
            // A fresh message is built for every call because HttpClient will not send the same
            // HttpRequestMessage twice.
            var req = new HttpRequestMessage(method, BASE_URL + path);
            // AccessToken is read when the request is built, so a token renewed by a later Login
            // applies to every request built after it.
            req.Headers.Add("authorization", $"Bearer {AccessToken}");
            if (!string.IsNullOrEmpty(apiId))
                req.Headers.Add("api-id", apiId);
            // Every request sends cont-yn "N" and an empty next-key, so list queries return only
            // their first page. No method here reads continuation headers from the reply.
            req.Headers.Add("cont-yn", "N");         // 연속 조회 미사용(초기값)
            req.Headers.Add("next-key", "");         // 연속 조회 키
            if (body != null)
                req.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            return req;
        }

        /// <summary>사용자 정보 조회 ka00001 (/api/dostk/acnt)</summary>
        public async Task<JObject> GetUserInfo()
        {
            // Unlike the other queries, this one does not check the HTTP status. An error reply
            // that is valid JSON is returned as is, and only unparsable text becomes an empty
            // JObject.
            var req = BuildRequest(HttpMethod.Post, "/api/dostk/acnt", apiId: "ka00001", body: new JObject());
            try
            {
                var res  = await _http.SendAsync(req);
                var json = await res.Content.ReadAsStringAsync();
                LastRawJson = json;
                Console.WriteLine($"[KiwoomRest] GetUserInfo 응답: {json}");
                try { return JObject.Parse(json); }
                catch { return new JObject(); }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[KiwoomRest] GetUserInfo 오류: {ex.Message}");
                // This exception path clears LastRawJson, whereas the other methods keep the
                // previous reply there when the request throws.
                LastRawJson = "";
                return new JObject();
            }
        }

        /// <summary>계좌번호 조회 (ka00001)</summary>
        public async Task<string> GetAccountNumber()
        {
            // Sends the same ka00001 request as GetUserInfo but keeps only the acctNo field.
            var req = BuildRequest(HttpMethod.Post, "/api/dostk/acnt", apiId: "ka00001", body: new JObject());
            try
            {
                var res  = await _http.SendAsync(req);
                var json = await res.Content.ReadAsStringAsync();
                Console.WriteLine($"[KiwoomRest] GetAccountNumber HTTP {(int)res.StatusCode}: {json}");
                LastRawJson = json;
                if (!res.IsSuccessStatusCode) return null;
                var jObj = JObject.Parse(json);
                // acctNo 는 단일 문자열 또는 배열일 수 있음
                var acct = jObj["acctNo"];
                if (acct == null) return null;
                // An array is joined with semicolons, so ["111","222"] becomes "111;222", and a
                // single value is returned as its text. A missing acctNo, a failed status or an
                // exception gives null.
                return acct.Type == JTokenType.Array
                    ? string.Join(";", acct.ToObject<string[]>())
                    : acct.ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[KiwoomRest] GetAccountNumber 오류: {ex.Message}");
                return null;
            }
        }

        /// <summary>계좌평가잔고 조회 (kt00018, TR: /api/dostk/acnt)</summary>
        public async Task<AccountBalanceResponse> GetAccountBalance(string accNo = "")
        {
            var body = new JObject
            {
                ["qry_tp"]       = "2",   // 1:합산, 2:개별
                ["dmst_stex_tp"] = "KRX"
            };
            var req = BuildRequest(HttpMethod.Post, "/api/dostk/acnt", apiId: "kt00018", body: body);
            try
            {
                var res  = await _http.SendAsync(req);
                var json = await res.Content.ReadAsStringAsync();
                Console.WriteLine($"[KiwoomRest] GetAccountBalance HTTP {(int)res.StatusCode}: {json}");
                LastRawJson = json;
                // Unlike the list queries, this returns null on a failed status or an exception,
                // so callers must test for null. A reply that deserialises to null becomes an
                // empty response instead.
                if (!res.IsSuccessStatusCode) return null;

                return JsonConvert.DeserializeObject<AccountBalanceResponse>(json) ?? new AccountBalanceResponse();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[KiwoomRest] GetAccountBalance 오류: {ex.Message}");
                return null;
            }
        }

        /// <summary>미체결 주문 조회 (ka10075, TR: /api/dostk/acnt)</summary>
        public async Task<UnfilledOrdersResponse> GetUnfilledOrders(string accNo)
        {
            // Each field asks for the widest selection, so the reply covers every open order
            // rather than one stock.
            var body = new JObject
            {
                ["all_stk_tp"] = "1",   // 1:전체 종목
                ["trde_tp"]    = "0",   // 전체 매매구분
                ["stk_cd"]     = "",    // 전체 종목
                ["stex_tp"]    = "0"    // 0:통합
            };
            var req = BuildRequest(HttpMethod.Post, "/api/dostk/acnt", apiId: "ka10075", body: body);
            try
            {
                var res  = await _http.SendAsync(req);
                var json = await res.Content.ReadAsStringAsync();
                Console.WriteLine($"[KiwoomRest] GetUnfilledOrders HTTP {(int)res.StatusCode}: {json}");
                LastRawJson = json;
                // Any failure gives an empty UnfilledOrdersResponse. Callers can tell an error
                // from having no open orders only through LastRawJson or the console log.
                if (!res.IsSuccessStatusCode) return new UnfilledOrdersResponse();
                return JsonConvert.DeserializeObject<UnfilledOrdersResponse>(json) ?? new UnfilledOrdersResponse();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[KiwoomRest] GetUnfilledOrders 오류: {ex.Message}");
                return new UnfilledOrdersResponse();
            }
        }

        /// <summary>당일 실현손익 조회 (ka10077, TR: /api/dostk/acnt)</summary>
        public async Task<DailyPnlResponse> GetTodayRealizedProfit(string accNo)
        {
            // The account comes with the token; an empty stk_cd asks for every item of the day.
            var body = new JObject { ["stk_cd"] = "" };
            var req = BuildRequest(HttpMethod.Post, "/api/dostk/acnt", apiId: "ka10077", body: body);
            try
            {
                var res  = await _http.SendAsync(req);
                var json = await res.Content.ReadAsStringAsync();
                Console.WriteLine($"[KiwoomRest] GetTodayRealizedProfit HTTP {(int)res.StatusCode}: {json}");
                LastRawJson = json;
                // Follows the same rule as GetUnfilledOrders: a failed status or an exception
                // gives an empty DailyPnlResponse, never null.
                if (!res.IsSuccessStatusCode) return new DailyPnlResponse();
                return JsonConvert.DeserializeObject<DailyPnlResponse>(json) ?? new DailyPnlResponse();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[KiwoomRest] GetTodayRealizedProfit 오류: {ex.Message}");
                return new DailyPnlResponse();
            }
        }

        /// <summary>
        /// 주식 주문 (kt10000 매수 / kt10001 매도)
        /// hogaGb(trde_tp) "0"=지정가, "3"=시장가 (기존 "00"/"03"도 처리)
        /// ord_no는 응답에서만 사용 — 요청 바디에는 전송하지 않음
        /// </summary>
        public async Task<string> SendOrder(
            string accNo, int orderType, string stockCode, int qty, int price, string hogaGb,
            string orgOrderNo = "")
        {
            // orderType 1 or 5 selects kt10000; every other value, including unknown ones, goes to
            // kt10001.
            bool isBuy    = orderType == 1 || orderType == 5;
            string apiId  = isBuy ? "kt10000" : "kt10001";
            // The code returned by KV.Code is what is placed in the body and in the log lines.
            stockCode     = KV.Code(stockCode);
            // trde_tp: 선두 0 제거 (0003 → 3, 0000 → 0)
            var trdeTp    = hogaGb.TrimStart('0');
            // An hogaGb that is empty or all zeros trims to "" and is reset to "0". A value such
            // as "10" keeps its digits, because only leading zeros are removed.
            if (trdeTp.Length == 0) trdeTp = "0";
            // 시장가(3) 는 ord_uv 공란
            bool isMarket = trdeTp == "3";
            // Every value is sent as a string, quantity and price included. For a market order the
            // price argument is ignored and ord_uv stays empty.
            var body = new JObject {
                ["dmst_stex_tp"] = "KRX",
                ["stk_cd"    ] = stockCode,
                ["ord_qty"   ] = qty.ToString(),
                ["ord_uv"    ] = isMarket ? "" : price.ToString(),
                ["trde_tp"   ] = trdeTp,
                ["cond_uv"   ] = ""
            };
            string orderSide = isBuy ? "매수" : "매도";
            string orderKind = isMarket ? "시장가" : "지정가";
            Console.WriteLine(
                $"[KiwoomRest] {orderSide} 주문 요청 → api-id:{apiId} 종목:{stockCode} " +
                $"수량:{qty} 가격:{(isMarket ? "(시장가)" : price.ToString())} trde_tp:{trdeTp} " +
                $"요청body:{body.ToString(Formatting.None)}");
            var req = BuildRequest(HttpMethod.Post, "/api/dostk/ordr", apiId: apiId, body: body);
            try
            {
                var res  = await _http.SendAsync(req);
                var json = await res.Content.ReadAsStringAsync();
                LastRawJson = json;
                JObject jObj;
                // A non-JSON reply returns null here whatever the HTTP status, and LastReturnMsg
                // and LastReturnCode are left as they were.
                try { jObj = JObject.Parse(json); }
                catch
                {
                    Console.WriteLine($"[KiwoomRest] {orderSide}({orderKind}) 주문 실패 — HTTP {(int)res.StatusCode} 응답 파싱 불가: {json}");
                    return null;
                }
                // return_code 타입 방어: 정수(0) 또는 문자열("0") 모두 허용
                var returnCode = jObj["return_code"]?.ToString() ?? "-1";
                // return_code is compared as text, so an integer 0 in the JSON and a padded " 0 "
                // both count as success. The HTTP status itself is not consulted.
                if (returnCode == "0" || returnCode.Trim() == "0")
                {
                    // On success the ord_no from the reply is returned, or "" when the server sent
                    // none. Only null signals failure, so "" still means the order was accepted.
                    var orderNo = jObj["ord_no"]?.ToString() ?? "";
                    var msg     = jObj["return_msg"]?.ToString() ?? "";
                    LastReturnMsg  = msg;
                    // LastReturnCode is cleared on success, so a non-empty value means the last
                    // order was rejected or threw.
                    LastReturnCode = "";
                    Console.WriteLine(
                        $"[KiwoomRest] {orderSide}({orderKind}) 주문 성공 → 주문번호:{orderNo} " +
                        $"종목:{stockCode} 수량:{qty} 메시지:{msg}");
                    return orderNo;
                }
                else
                {
                    var retMsg  = jObj["return_msg"]?.ToString() ?? "";
                    var retCode = jObj["msg_cd"]?.ToString() ?? "";
                    LastReturnMsg  = retMsg;
                    // msg_cd is preferred as the reported code; return_code is used only when
                    // msg_cd is missing or empty.
                    LastReturnCode = !string.IsNullOrEmpty(retCode) ? retCode : returnCode;
                    Console.WriteLine(
                        $"[KiwoomRest] {orderSide}({orderKind}) 주문 실패 — HTTP:{(int)res.StatusCode} " +
                        $"return_code:{returnCode} msg_cd:{retCode} return_msg:{retMsg}\r\n" +
                        $"  요청body: {body.ToString(Formatting.None)}\r\n" +
                        $"  서버응답: {json}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                LastReturnMsg  = ex.Message;
                // "EXCEPTION" in LastReturnCode marks a transport or reading error, as distinct
                // from a server rejection.
                LastReturnCode = "EXCEPTION";
                Console.WriteLine(
                    $"[KiwoomRest] {orderSide}({orderKind}) 주문 예외 — {ex.Message}\r\n" +
                    $"  요청body: {body.ToString(Formatting.None)}");
                return null;
            }
        }

        /// <summary>주문 취소 (kt10003) — 신규주문과 동일하게 dmst_stex_tp 포함</summary>
        public async Task<string> CancelOrder(
            string accNo, string orgOrderNo, string stockCode, int qty)
        {
            stockCode = KV.Code(stockCode);
            // The cancel is identified only by the original order number, the stock and the
            // quantity. A qty of 0 asks for the whole remaining amount and is logged as full.
            var body = new JObject
            {
                ["dmst_stex_tp"] = "KRX",
                ["orig_ord_no"]  = orgOrderNo,
                ["stk_cd"]       = stockCode,
                ["cncl_qty"]     = qty.ToString()   // 0 = 전량 취소
            };
            Console.WriteLine(
                $"[KiwoomRest] 주문취소 요청 → 원주문번호:{orgOrderNo} 종목:{stockCode} " +
                $"수량:{(qty == 0 ? "전량" : qty.ToString())} " +
                $"요청body:{body.ToString(Formatting.None)}");
            var req = BuildRequest(HttpMethod.Post, "/api/dostk/ordr", apiId: "kt10003", body: body);
            try
            {
                var res  = await _http.SendAsync(req);
                var json = await res.Content.ReadAsStringAsync();
                LastRawJson = json;

                JObject jObj;
                try { jObj = JObject.Parse(json); }
                catch
                {
                    Console.WriteLine($"[KiwoomRest] 주문취소 실패 — HTTP {(int)res.StatusCode} 응답 파싱 불가: {json}");
                    return null;
                }
                var returnCode = jObj["return_code"]?.ToString() ?? "-1";
                if (returnCode == "0" || returnCode.Trim() == "0")
                {
                    var msg = jObj["return_msg"]?.ToString() ?? "";
                    LastReturnMsg  = msg;
                    LastReturnCode = "";
                    Console.WriteLine($"[KiwoomRest] 주문취소 성공 → 원주문번호:{orgOrderNo} 종목:{stockCode} 메시지:{msg}");
                    // Success returns the fixed text "0", not an order number. Rejections and
                    // exceptions return null and fill LastReturnMsg and LastReturnCode the same
                    // way SendOrder does.
                    return "0";
                }
                else
                {
                    var retMsg  = jObj["return_msg"]?.ToString() ?? "";
                    var retCode = jObj["msg_cd"]?.ToString() ?? "";
                    LastReturnMsg  = retMsg;
                    LastReturnCode = !string.IsNullOrEmpty(retCode) ? retCode : returnCode;
                    Console.WriteLine(
                        $"[KiwoomRest] 주문취소 실패 — HTTP:{(int)res.StatusCode} " +
                        $"return_code:{returnCode} msg_cd:{retCode} return_msg:{retMsg}\r\n" +
                        $"  요청body: {body.ToString(Formatting.None)}\r\n" +
                        $"  서버응답: {json}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                LastReturnMsg  = ex.Message;
                LastReturnCode = "EXCEPTION";
                Console.WriteLine(
                    $"[KiwoomRest] 주문취소 예외 — {ex.Message}\r\n" +
                    $"  요청body: {body.ToString(Formatting.None)}");
                return null;
            }
        }

        /// <summary>주식 기본정보 (ka10001)</summary>
        public async Task<JObject> GetStockBasicInfo(string stockCode)
        {
            // The stock code is sent as given, without the KV.Code step that the order calls
            // apply.
            var body = new JObject { ["stk_cd"] = stockCode };
            var req  = BuildRequest(HttpMethod.Post, "/api/dostk/stkinfo", apiId: "ka10001", body: body);
            try
            {
                var res  = await _http.SendAsync(req);
                var json = await res.Content.ReadAsStringAsync();
                Console.WriteLine($"[KiwoomRest] GetStockBasicInfo HTTP {(int)res.StatusCode}: {json}");
                LastRawJson = json;
                // A failed status or an exception yields an empty JObject, so callers indexing
                // fields get null values rather than an exception.
                if (!res.IsSuccessStatusCode) return new JObject();
                return JObject.Parse(json);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[KiwoomRest] GetStockBasicInfo 오류: {ex.Message}");
                return new JObject();
            }
        }

        /// <summary>현재가 조회 REST (ka10100)</summary>
        public async Task<JObject> GetStockPrice(string stockCode)
        {
            var body = new JObject { ["stk_cd"] = stockCode };
            // Same pattern as GetStockBasicInfo under the ka10100 api-id. GetStockName depends on
            // it and on the empty JObject it returns on failure.
            var req  = BuildRequest(HttpMethod.Post, "/api/dostk/stkinfo", apiId: "ka10100", body: body);
            try
            {
                var res  = await _http.SendAsync(req);
                var json = await res.Content.ReadAsStringAsync();
                Console.WriteLine($"[KiwoomRest] GetStockPrice HTTP {(int)res.StatusCode}: {json}");
                LastRawJson = json;
                if (!res.IsSuccessStatusCode) return new JObject();
                return JObject.Parse(json);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[KiwoomRest] GetStockPrice 오류: {ex.Message}");
                return new JObject();
            }
        }

        /// <summary>조건검색 목록 조회 (ka10171)</summary>
        public async Task<List<WsConditionItem>> GetConditionList()
        {
            var req = BuildRequest(HttpMethod.Post, "/api/dostk/stck", apiId: "ka10171", body: new JObject());
            try
            {
                var res  = await _http.SendAsync(req);
                var json = await res.Content.ReadAsStringAsync();
                Console.WriteLine($"[KiwoomRest] GetConditionList HTTP {(int)res.StatusCode}: {json}");
                LastRawJson = json;
                var result = new List<WsConditionItem>();
                if (!res.IsSuccessStatusCode) return result;
                var jObj = JObject.Parse(json);
                // data / list / output 키 처리
                var arr = jObj["data"] as JArray ?? jObj["list"] as JArray ?? jObj["output"] as JArray;
                if (arr != null)
                {
                    foreach (var item in arr)
                    {
                        // Both fields accept an alternative key. Items with no sequence are
                        // dropped, while a missing name is kept as "".
                        var seq  = item["seq"]?.ToString()   ?? item["cond_seq"]?.ToString() ?? "";
                        var name = item["name"]?.ToString()  ?? item["cond_nm"]?.ToString()  ?? "";
                        if (!string.IsNullOrEmpty(seq))
                            result.Add(new WsConditionItem { Seq = seq, Name = name });
                    }
                }
                Console.WriteLine($"[KiwoomRest] GetConditionList 조건식 {result.Count}개");
                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[KiwoomRest] GetConditionList 오류: {ex.Message}");
                return new List<WsConditionItem>();
            }
        }

        /// <summary>종목명 조회 (ka10100)</summary>
        public async Task<string> GetStockName(string stockCode)
        {
            // A cache hit returns without any request. The cache belongs to this instance and is
            // shared with SetCodeNameCache and GetCachedCodeName.
            if (_codeNameCache.TryGetValue(stockCode, out var cached))
                return cached;
            try
            {
                // GetStockPrice handles its own errors and returns an empty JObject, so a failed
                // lookup shows up here as an empty name rather than an exception.
                var info = await GetStockPrice(stockCode);
                var name = info["name"]?.ToString() ?? info["stk_nm"]?.ToString() ?? info["stockName"]?.ToString() ?? "";
                // Only non-empty names are cached, so a failed or nameless lookup is retried on
                // the next call. Until then the stock code itself is returned as the name.
                if (!string.IsNullOrEmpty(name))
                    _codeNameCache[stockCode] = name;
                return string.IsNullOrEmpty(name) ? stockCode : name;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[KiwoomRest] GetStockName 오류: {ex.Message}");
                return stockCode;
            }
        }

        /// <summary>종목코드→종목명 캐시 직접 등록 (REST 호출 없이 등록)</summary>
        public void SetCodeNameCache(string code, string name)
            => _codeNameCache[code] = name;

        /// <summary>캐시에서 종목명 조회 (없으면 코드 반환, REST 호출 없음)</summary>
        public string GetCachedCodeName(string code)
            => _codeNameCache.TryGetValue(code, out var name) ? name : code;

        /// <summary>종목 코드 목록 조회 (ka10099). market: 시장구분 코드</summary>
        public async Task<JObject> GetMarketCodeList(string market)
        {
            // market is passed through unchanged as mrkt_tp.
            var body = new JObject { ["mrkt_tp"] = market };
            var req  = BuildRequest(HttpMethod.Post, "/api/dostk/stkinfo", apiId: "ka10099", body: body);
            try
            {
                var res  = await _http.SendAsync(req);
                var json = await res.Content.ReadAsStringAsync();
                // The log keeps only the first 200 characters of a long reply, while LastRawJson
                // receives the full text.
                Console.WriteLine($"[KiwoomRest] GetMarketCodeList HTTP {(int)res.StatusCode} market={market}: {(json.Length > 200 ? json.Substring(0, 200) + "..." : json)}");
                LastRawJson = json;
                if (!res.IsSuccessStatusCode) return new JObject();
                return JObject.Parse(json);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[KiwoomRest] GetMarketCodeList 오류: {ex.Message}");
                return new JObject();
            }
        }
    }
}
