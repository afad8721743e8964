using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

/// <summary>
/// 키움증권 실시간 WebSocket 서비스
/// 조건식 목록 조회 / 조건식 실시간 편입편출 수신
/// 참고: https://openapi.kiwoom.com/guide/websocket
/// </summary>
namespace TelviDex
{
    /// <summary>
    /// Holds one live socket and remembers every active subscription, so ResubscribeAllAsync can
    /// replay them after a reconnect. The subscription collections are not synchronized, so callers
    /// should change them from one thread at a time.
    /// </summary>
    public class KiwoomWebSocketService
    {
        // ── 상수
        private static readonly string WS_URL = Environment.GetEnvironmentVariable("TELVIDEX_KIWOOM_WS_URL") ?? "wss://api.kiwoom.com:10000/api/dostk/websocket";

        // ── 웹소켓 객체
        private ClientWebSocket _ws;
        private CancellationTokenSource _cts;

        // ── WebSocket ↔ REST 토큰 동일 보장 (원본 fn_convert_token_from_rest)
        private string _approvalKey;

        // ── 로그인 확인
        private bool _isLoggedIn = false;

        // ── 마지막 수신 시각 (수신 메시지 기준 워치독)
        private DateTime _lastReceiveUtc;
        private System.Threading.Timer _watchdogTimer;
        private bool _watchdogWarned;
        private const int WATCHDOG_TIMEOUT_SEC = 90;  // 90초 무메시지 시 끊김 간주
        private const int WATCHDOG_CHECK_MS   = 15_000;

        // ── 전송 직렬화용 잠금
        private readonly System.Threading.SemaphoreSlim _sendLock = new System.Threading.SemaphoreSlim(1, 1);

        // ── 구독 상태 보관 (자동 재연결 시 복구용) ──
        private readonly Dictionary<string, string> _subscribedConditions   = new Dictionary<string, string>(); // seq → name
        private readonly HashSet<string>            _subscribedRealStocks   = new HashSet<string>();
        private string                              _subscribedOrderAccount = null;
        // 의도적 Disconnect 시 끊김 핸들러가 호출되지 않도록 구분
        private bool _intentionalDisconnect = false;

        // ── 이벤트 정의
        /// <summary>CNSRLST 응답 - 조건식 목록 수신</summary>
        public event EventHandler<List<WsConditionItem>> OnReceiveConditionList;

        /// <summary>실시간 현재가 수신</summary>
        public event EventHandler<WsRealPriceData> OnReceiveRealPrice;

        /// <summary>실시간 주문/체결 통보 수신 (REAL 00)</summary>
        public event EventHandler<WsOrderNotifyData> OnReceiveOrderNotify;

        /// <summary>실시간 조건식 편입편출 수신 (REAL 02)</summary>
        public event EventHandler<WsRealConditionData> OnReceiveRealCondition;

        /// <summary>CNSRREQ 응답 - 조건검색 결과 목록 수신 (search_type=0)</summary>
        public event EventHandler<JObject> OnReceiveConditionData;

        /// <summary>연결 상태 로그 이벤트 (UI 표시용)</summary>
        public event EventHandler<WsConnectionStatusArgs> OnConnectionStatus;

        /// <summary>소켓이 끊겼음 — 호출부는 이 이벤트로 자동 재연결</summary>
        public event EventHandler<string> OnDisconnected;

        /// <summary>
        /// Handler exceptions are caught so that a faulty UI subscriber cannot break the timer
        /// callback or the receive loop that calls this.
        /// </summary>
        private void NotifyStatus(bool isConnected, bool isError, string msg)
        {
            Console.WriteLine($"[KiwoomWS][상태] {msg}");
            try
            {
                OnConnectionStatus?.Invoke(this, new WsConnectionStatusArgs
                {
                    IsConnected = isConnected,
                    IsError     = isError,
                    Message     = msg
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("[KiwoomWS] OnConnectionStatus 핸들러 예외: " + ex.Message);
            }
        }

        /// <summary>
        /// Reflects only the socket state. After Open, LOGIN may still be pending, which IsLoggedIn
        /// tracks separately.
        /// </summary>
        public bool IsConnected => _ws?.State == WebSocketState.Open;
        /// <summary>LOGIN return_code=0 수신 후 설정</summary>
        public bool IsLoggedIn => _isLoggedIn;

        // ───────────────────────────────────────────────
        // 연결 / 해제
        // ───────────────────────────────────────────────
        public async Task<bool> ConnectAsync(string approvalKey)
        {
            _approvalKey = approvalKey;
            _isLoggedIn  = false;
            // Cleared here so a reconnect after an earlier intentional Disconnect can raise
            // OnDisconnected again.
            _intentionalDisconnect = false;
            // Each connect uses a fresh socket and token source, because a ClientWebSocket cannot
            // reconnect once it has been used.
            _ws  = new ClientWebSocket();
            _cts = new CancellationTokenSource();
            _watchdogWarned = false;
            // Start the silence clock at connect time so the first watchdog check does not count
            // time from the previous session.
            _lastReceiveUtc = DateTime.UtcNow;

            // 원본 fn_websocket_connect와 동일한 헤더 사용 (Bearer 방식)
            _ws.Options.SetRequestHeader("authorization", $"Bearer {_approvalKey}");
            // This is a transport-level keep-alive. The server's PING and PINGPONG messages are
            // answered separately in ParseJsonMessage.
            _ws.Options.KeepAliveInterval = TimeSpan.FromSeconds(30);

            try
            {
                await _ws.ConnectAsync(new Uri(WS_URL), _cts.Token);

                // 백그라운드 수신 루프
                _ = Task.Run(ReceiveLoop);

                // LOGIN 패킷 전송 — 원본 fn_call_websocket('LOGIN') 그대로:
                // {'trnm': 'LOGIN', 'token': self.access_token}
                var loginMsg = new JObject
                {
                    ["trnm"]  = "LOGIN",
                    ["token"] = _approvalKey
                };
                await Send(loginMsg);
                Console.WriteLine("[KiwoomWS] 연결 성공, LOGIN 전송");

                // LOGIN 응답 대기 — ParseJsonMessage의 LOGIN 분기에서 _isLoggedIn = true 설정됨
                // 최대 10초 폴링
                for (int i = 0; i < 100; i++)
                {
                    if (_isLoggedIn) break;
                    await Task.Delay(100);
                }

                // An explicit LOGIN failure also lands here after the full wait, because only
                // success sets the flag.
                if (!_isLoggedIn)
                {
                    // 타임아웃 — return_code 명시적 실패는 ParseJsonMessage에서 이벤트 발행했을 것
                    NotifyStatus(false, true, "WebSocket LOGIN 응답 타임아웃 (10초) — 연결 실패");
                    return false;
                }

                Console.WriteLine("[KiwoomWS] 접속허용 완료");

                // 상태 표시줄 갱신 요청
                NotifyStatus(true, false, "WebSocket 연결 및 LOGIN 성공");

                // The watchdog starts only after a successful LOGIN, so a failed attempt leaves no
                // timer running.
                StartWatchdog();
                return true;
            }
            catch (Exception ex)
            {
                NotifyStatus(false, true, "WebSocket 연결 오류: " + ex.Message);
                return false;
            }
        }

        public void Disconnect()
        {
            // Set this before cancelling so ReceiveLoop, which exits on the cancellation, already
            // sees the flag and does not raise OnDisconnected.
            _intentionalDisconnect = true; // 의도적 종료 — OnDisconnected 미발생
            StopWatchdog();
            _cts?.Cancel();
            _ws?.Dispose();
        }

        private void StartWatchdog()
        {
            StopWatchdog();
            // The first check runs 15 seconds after start, then every 15 seconds.
            _watchdogTimer = new System.Threading.Timer(_ => CheckWatchdog(), null,
                                                        WATCHDOG_CHECK_MS, WATCHDOG_CHECK_MS);
        }
        private void StopWatchdog()
        {
            // The timer may be disposed from inside its own callback through CheckWatchdog.
            // Exceptions from that are ignored.
            try { _watchdogTimer?.Dispose(); } catch { }
            _watchdogTimer = null;
        }
        private void CheckWatchdog()
        {
            try
            {
                if (_ws == null) return;
                if (_ws.State != WebSocketState.Open)
                {
                    // The warned flag makes a closed socket produce only one status message and
                    // one OnDisconnected from the watchdog.
                    if (!_watchdogWarned)
                    {
                        _watchdogWarned = true;
                        NotifyStatus(false, true, $"WebSocket 연결 끊김 감지 (상태={_ws.State}) — 자동 재연결을 시도합니다");
                        // ReceiveLoop may also raise OnDisconnected for the same drop, so the
                        // handler can be called twice for one loss.
                        if (!_intentionalDisconnect)
                        {
                            try { OnDisconnected?.Invoke(this, $"watchdog: state={_ws.State}"); }
                            catch (Exception ex) { Console.WriteLine("[KiwoomWS] OnDisconnected 핸들러 예외: " + ex.Message); }
                        }
                    }
                    // Once the socket is not open, checking stops. It restarts only through a new
                    // successful ConnectAsync.
                    StopWatchdog();
                    return;
                }
                double sinceSec = (DateTime.UtcNow - _lastReceiveUtc).TotalSeconds;
                // Silence only warns once and does not close the socket or raise OnDisconnected.
                // With 15 second checks and a 90 second limit, the warning appears after roughly
                // 90 to 105 seconds without any frame.
                if (sinceSec > WATCHDOG_TIMEOUT_SEC && !_watchdogWarned)
                {
                    _watchdogWarned = true;
                    NotifyStatus(false, true, $"WebSocket {(int)sinceSec}초간 메시지 없음 — 연결이 끊겼을 가능성 (다시 로그인 권장)");
                }
                else if (sinceSec <= WATCHDOG_TIMEOUT_SEC && _watchdogWarned)
                {
                    _watchdogWarned = false;
                    NotifyStatus(true, false, "WebSocket 메시지 수신 재개됨");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[KiwoomWS] 워치독 예외: " + ex.Message);
            }
        }

        // ───────────────────────────────────────────────
        // 조건식 목록 조회 (trnm: CNSRLST)
        // 원본: fn_get_condition_list()
        // { 'trnm': 'CNSRLST' }
        // ───────────────────────────────────────────────
        public async Task RequestConditionList()
        {
            var msg = new JObject { ["trnm"] = "CNSRLST" };
            Console.WriteLine("[KiwoomWS] CNSRLST 전송");
            await Send(msg);
        }

        // ───────────────────────────────────────────────
        // 실시간 조건식 편입편출 등록 (trnm: CNSRREQ, search_type=1)
        // 원본: fn_subscribe_condition(int_cond_index, str_cond_name)
        // ───────────────────────────────────────────────
        public async Task SubscribeCondition(int condIndex, string condName)
        {
            string seq = condIndex.ToString();
            // A null name is stored as an empty string. Only the seq key is used when
            // resubscribing.
            _subscribedConditions[seq] = condName ?? ""; // 재연결 시 복구용

            var msg = new JObject
            {
                ["trnm"]        = "CNSRREQ",
                ["seq"]         = seq,
                ["search_type"] = "1",   // 실시간조회
                ["stex_tp"]     = "K"    // 거래소(KRX)
            };
            Console.WriteLine($"[KiwoomWS] CNSRREQ 전송: {msg.ToString(Newtonsoft.Json.Formatting.None)}");
            await Send(msg);
        }

        // ───────────────────────────────────────────────
        // 일반 조건검색 종목 조회 (trnm: CNSRREQ, search_type=0)
        // 원본: fn_request_condition_data(int_cond_index)
        // { 'trnm': 'CNSRREQ', 'seq': String(cond_index), 'search_type': '0', 'stex_tp': 'K', 'cont_yn': 'N', 'next_key': '' }
        // 응답은 OnReceiveConditionData 이벤트로 오며, data[].jmcode 에 종목코드가 담김
        // ───────────────────────────────────────────────
        public async Task RequestConditionData(int condIndex)
        {
            var msg = new JObject
            {
                ["trnm"]        = "CNSRREQ",
                ["seq"]         = condIndex.ToString(),
                ["search_type"] = "0",   // 일반조건검색
                ["stex_tp"]     = "K",   // 거래소(KRX)
                ["cont_yn"]     = "N",
                ["next_key"]    = ""
            };
            Console.WriteLine($"[KiwoomWS] CNSRREQ(data) 전송: {msg.ToString(Newtonsoft.Json.Formatting.None)}");
            await Send(msg);
        }

        // ───────────────────────────────────────────────
        // 실시간 조건식 편입편출 해지 (trnm: CNSRCLR)
        // 원본: fn_unsubscribe_condition(int_cond_index, str_cond_name)
        // { 'trnm': 'CNSRCLR', 'seq': String(int_cond_index) }
        // ───────────────────────────────────────────────
        public async Task UnsubscribeCondition(int condIndex, string condName)
        {
            string seq = condIndex.ToString();
            // The entry is removed from the restore set before sending. Even if the CNSRCLR is
            // dropped while disconnected, the condition will not come back on reconnect.
            _subscribedConditions.Remove(seq);
            var msg = new JObject
            {
                ["trnm"] = "CNSRCLR",
                ["seq"]  = seq
            };
            await Send(msg);
        }

        // ───────────────────────────────────────────────
        // 조건식 실시간 신호 '확인용' 병행 등록
        // 감시 중인 조건식들을 100ms 간격으로 실시간조회(search_type=1)로 다시 등록한다.
        // 기존 등록을 해지하지 않고 추가 등록만 — REAL 02 수신 동작에 영향 없음.
        // 연결이 끊기면 즉시 중단한다.
        // ───────────────────────────────────────────────
        public async Task ReconfirmConditionsAsync()
        {
            int n = 0;
            // Iterate over a copy because the dictionary may be changed by Subscribe or
            // Unsubscribe calls during the awaits in this loop.
            foreach (var kv in new List<KeyValuePair<string, string>>(_subscribedConditions))
            {
                // Stop as soon as the socket is no longer open, so no further re-registrations are
                // queued into a dead connection.
                if (!IsConnected) return;
                await Send(new JObject
                {
                    ["trnm"]        = "CNSRREQ",
                    ["seq"]         = kv.Key,
                    ["search_type"] = "1",   // 실시간조회(병행 등록)
                    ["stex_tp"]     = "K"
                });
                n++;
                // Conditions are registered one at a time at 100 ms intervals. Ten conditions take
                // about one second.
                await Task.Delay(100);
            }
            Console.WriteLine($"[KiwoomWS] 조건식 확인 재등록 {n}개");
        }

        // ───────────────────────────────────────────────
        // 실시간 시세 등록 (trnm: REG, type: 0B)
        // 원본: fn_subscribe_real_price(str_stock_code)
        // { 'trnm': 'REG', 'grp_no': '2', 'refresh': '1', 'data': [{'item': [code], 'type': ['0B']}] }
        // ───────────────────────────────────────────────
        public async Task SubscribeRealPrice(string stockCode)
        {
            // Null or empty codes are not remembered for restore, but the REG is still sent with
            // them as given.
            if (!string.IsNullOrEmpty(stockCode)) _subscribedRealStocks.Add(stockCode);
            var msg = BuildRegMsg(new[] { stockCode }, new[] { "0B" }, register: true, grpNo: "2");
            await Send(msg);
        }

        public async Task UnsubscribeRealPrice(string stockCode)
        {
            if (!string.IsNullOrEmpty(stockCode)) _subscribedRealStocks.Remove(stockCode);
            var msg = BuildRegMsg(new[] { stockCode }, new[] { "0B" }, register: false, grpNo: "2");
            await Send(msg);
        }

        // ───────────────────────────────────────────────
        // 실시간 시세 다수 종목 일괄 등록
        // data[0].item 에 종목코드 배열을 담아 시세 그룹(2)으로 한 번에 전송한다.
        // ───────────────────────────────────────────────
        public async Task SubscribeRealPriceList(IEnumerable<string> codes)
        {
            var list = new List<string>(codes);
            // An empty sequence sends nothing. The input is copied once, so a lazy enumerable is
            // enumerated only a single time.
            if (list.Count == 0) return;
            foreach (var c in list) if (!string.IsNullOrEmpty(c)) _subscribedRealStocks.Add(c);

            await Send(BuildRegMsg(list.ToArray(), new[] { "0B" }, register: true, grpNo: "2"));
        }

        // ───────────────────────────────────────────────
        // 주문/체결 통보 구독 (REAL 00)
        // 원본: 계좌번호로 REG type '00' 등록
        // ───────────────────────────────────────────────
        public async Task SubscribeOrderNotify(string accNo)
        {
            // Only one order account is kept. A later call replaces the earlier one, and that
            // later account is the one restored.
            _subscribedOrderAccount = accNo; // 재연결 시 복구용
            CommonFunction.WriteLog("ws", $"주문체결(00) 구독 요청 accNo=[{accNo}] connected={IsConnected}");
            var msg = BuildRegMsg(new[] { accNo }, new[] { "00" }, register: true, grpNo: "1");
            await Send(msg);
        }

        // ───────────────────────────────────────────────
        // 자동 재연결 후 구독 복구
        // - 주문/체결 통보(REAL 00) — 끊기면 주문/체결 이벤트가 오지 않음
        // - 조건식 seq별 실시간 조건식 편입편출 등록(CNSRREQ) — 끊기면 편입/이탈 신호 중단
        // - 실시간 시세 그룹(grp 2) — 끊기면 가격 갱신 중단
        // 토큰이 만료된 상태면 호출부가 REST 재발급 후 ConnectAsync를 다시 시도하므로
        // 이 메서드는 "연결이 살아있을 때" 호출한다.
        // ───────────────────────────────────────────────
        public async Task ResubscribeAllAsync()
        {
            int count = 0;
            CommonFunction.WriteLog("ws", $"재연결 구독 복구 — 주문체결 accNo=[{_subscribedOrderAccount}]");
            if (!string.IsNullOrEmpty(_subscribedOrderAccount))
            {
                // The order and fill subscription goes first, so fill notifications resume before
                // the slower condition loop runs.
                await Send(BuildRegMsg(new[] { _subscribedOrderAccount }, new[] { "00" }, register: true, grpNo: "1"));
                count++;
            }
            // Iterate over a copy for the same reason: each await lets other code add or remove
            // conditions.
            foreach (var kv in new List<KeyValuePair<string, string>>(_subscribedConditions))
            {
                await Send(new JObject
                {
                    ["trnm"]        = "CNSRREQ",
                    ["seq"]         = kv.Key,
                    ["search_type"] = "1",   // 실시간 조건식 편입편출 등록
                    ["stex_tp"]     = "K"
                });
                count++;
                // Conditions are paced at 100 ms each, while the order account and all price codes
                // go out as a single REG each.
                await Task.Delay(100);
            }
            // All remembered stock codes are re-registered in one REG message in group 2. An empty
            // set sends nothing.
            if (_subscribedRealStocks.Count > 0)
            {
                await Send(BuildRegMsg(_subscribedRealStocks.ToArray(), new[] { "0B" }, register: true, grpNo: "2"));
                count++;
            }
            NotifyStatus(true, false,
                $"WebSocket 구독 복구 완료 — 주문통보 {(string.IsNullOrEmpty(_subscribedOrderAccount) ? "없음" : "1건")}, 조건식 {_subscribedConditions.Count}개, 실시간종목 {_subscribedRealStocks.Count}개");
        }

        /// <summary>조건식 목록이 0건이라 CNSRLST 수신이 한 번도 안 일어나도 UI 탭이 사라지지 않도록
        /// 빈 목록으로 이벤트 발행</summary>
        public void FireEmptyConditionList()
        {
            // Gives subscribers the same callback shape as a real CNSRLST reply with no
            // conditions.
            OnReceiveConditionList?.Invoke(this, new List<WsConditionItem>());
        }

        /// <summary>
        /// REG and REMOVE share this layout, and only trnm differs. Group 1 is used for order
        /// notices and group 2 for prices.
        /// </summary>
        private JObject BuildRegMsg(string[] items, string[] types, bool register, string grpNo = "1")
        {
            return new JObject
            {
                ["trnm"]    = register ? "REG" : "REMOVE",
                ["grp_no"]  = grpNo,
                ["refresh"] = "1",
                ["data"]    = new JArray
                {
                    new JObject
                    {
                        ["item"] = new JArray(items),
                        ["type"] = new JArray(types)
                    }
                }
            };
        }

        // ───────────────────────────────────────────────
        // 내부 전송
        // ───────────────────────────────────────────────
        private async Task Send(JObject msg)
        {
            // While disconnected, messages are dropped. Only REG and REMOVE are written to the
            // log; LOGIN, CNSRREQ and PING echoes vanish without a trace.
            if (!IsConnected)
            {
                // 끊긴 상태에서 등록 명령이 그냥 사라지면 장시간 등록 공백의 원인이 되므로
                // 감사 로그에 반드시 남긴다(상위 호출부의 연결 상태 점검과 교차 확인 포인트).
                string trnm = msg["trnm"]?.ToString() ?? "";
                if (trnm == "REG" || trnm == "REMOVE")
                    CommonFunction.WriteLog("ws", $"미연결로 전송 안됨 {msg.ToString(Newtonsoft.Json.Formatting.None)}");
                return;
            }
            // Serialize and encode before taking the lock so the lock is held only for the
            // SendAsync call itself.
            byte[] data = Encoding.UTF8.GetBytes(msg.ToString(Newtonsoft.Json.Formatting.None));
            // ClientWebSocket allows only one outstanding send at a time. Every send, including
            // PING echoes fired from the receive loop, goes through this lock.
            await _sendLock.WaitAsync();
            try
            {
                // Check again after taking the lock, because the socket may have closed while this
                // send waited behind another one.
                if (!IsConnected) return;
                await _ws.SendAsync(
                    new ArraySegment<byte>(data),
                    WebSocketMessageType.Text,
                    true,
                    CancellationToken.None);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        // ───────────────────────────────────────────────
        // 수신 루프 (원본 fn_receive_messages 방식)
        // ───────────────────────────────────────────────
        private async Task ReceiveLoop()
        {
            var buffer    = new byte[65536];
            var sb        = new StringBuilder();
            string exitReason = null;

            // The loop runs until the socket leaves Open or Disconnect cancels the token.
            while (_ws.State == WebSocketState.Open && !_cts.IsCancellationRequested)
            {
                try
                {
                    sb.Clear();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await _ws.ReceiveAsync(
                            new ArraySegment<byte>(buffer), _cts.Token);
                        // Frames longer than the 64 KB buffer arrive in several chunks and are
                        // joined here until EndOfMessage.
                        sb.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    } while (!result.EndOfMessage);
                    // The timestamp is refreshed for every complete frame, Close frames included,
                    // before any parsing. The watchdog therefore measures silence on the wire, not
                    // the absence of useful data.
                    _lastReceiveUtc = DateTime.UtcNow;

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        exitReason = $"서버에서 연결 종료 (CloseStatus={result.CloseStatus?.ToString() ?? "null"}" +
                                     (string.IsNullOrEmpty(result.CloseStatusDescription) ? "" : $", desc={result.CloseStatusDescription}") + ")";
                        break;
                    }

                    ParseJsonMessage(sb.ToString());
                }
                catch (OperationCanceledException)
                {
                    // Cancellation comes from Disconnect. ReceiveAsync then throws instead of
                    // returning.
                    exitReason = "수신 취소됨 (Disconnect 호출 또는 토큰 만료)";
                    break;
                }
                catch (WebSocketException wsEx)
                {
                    // 토큰 만료/접속 끊김
                    exitReason = $"WebSocketException: {wsEx.WebSocketErrorCode} / {wsEx.Message} (HRESULT={wsEx.ErrorCode})";
                    break;
                }
                catch (Exception ex)
                {
                    // Any other exception keeps the loop alive after a 1 second pause. If the
                    // socket has closed, the loop condition ends it on the next pass.
                    Console.WriteLine("[KiwoomWS] 수신 오류: " + ex.GetType().Name + " " + ex.Message);
                    await Task.Delay(1000);
                }
            }

            // 종료 시 로그인 상태 정리 + 종료 사유 표시
            bool wasLoggedIn = _isLoggedIn;
            _isLoggedIn = false;
            string stateStr = _ws?.State.ToString() ?? "(null)";
            NotifyStatus(false, true, $"WebSocket 수신 종료 — {exitReason ?? "정상 종료"} (state={stateStr})");
            CommonFunction.WriteLog("ws", $"수신 종료 — {exitReason ?? "정상 종료"} (state={stateStr})");
            StopWatchdog();

            // 의도적 Disconnect(토큰 만료 등)가 아니라 예기치 않은 끊김인 경우만 통보
            if (wasLoggedIn && !_intentionalDisconnect)
            {
                try { OnDisconnected?.Invoke(this, exitReason ?? "unknown"); }
                catch (Exception ex) { Console.WriteLine("[KiwoomWS] OnDisconnected 핸들러 예외: " + ex.Message); }
            }
        }

        // ───────────────────────────────────────────────
        // 수신 JSON 파싱
        // 원본 fn_parse_json_common 에 해당
        // ───────────────────────────────────────────────
        private void ParseJsonMessage(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return;

            try
            {
                var obj  = JObject.Parse(json);
                string trnm = obj["trnm"]?.ToString() ?? "";
                switch (trnm)
                {
                    // ── 로그인 응답
                    // 원본: fn_parse_json_common의 LOGIN 분기
                    // login_response.get('return_code', -1)으로 판단
                    case "LOGIN":
                        // A missing or null return_code counts as -1, which is treated as a failed
                        // login.
                        int retCode = obj["return_code"]?.Value<int?>() ?? -1;
                        Console.WriteLine($"[KiwoomWS] LOGIN return_code={retCode}" + (retCode == 0 ? " → 성공" : $" → 실패: {obj["return_msg"]}"));
                        CommonFunction.WriteLog("ws", $"LOGIN {json}");
                        if (retCode == 0)
                        {
                            _isLoggedIn = true;
                        }
                        else
                        {
                            NotifyStatus(false, true,
                                $"WebSocket LOGIN 실패 (code={retCode}, msg={obj["return_msg"]})");
                        }
                        break;

                    // ── Ping/Pong
                    // 원본: fn_parse_json_common — PING 수신 시 같은 메시지 재전송
                    case "PING":
                        Console.WriteLine("[KiwoomWS] PING 수신 → 에코");
                        // This is fire-and-forget so the receive loop is not blocked waiting on
                        // the send lock. The received object is echoed back unchanged.
                        _ = Send(obj);
                        break;

                    // ── 신형 서버 Ping 응답
                    // 원본 연결: {"trnm":"PINGPONG","code":"PONG",...} → send PINGPONG 필요
                    case "PINGPONG":
                        _ = Send(new JObject { ["trnm"] = "PINGPONG" });
                        break;

                    // ── 조건식 목록 응답 (원본: fn_parse_json_common 'CNSRLST' 분기)
                    // 원본 패킷 예:
                    // {"trnm":"CNSRLST","return_code":0,"return_msg":"조건검색 목록 조회가 완료되었습니다.",
                    //  "data":[[0,"신고가"],[1,"반등중"],...,[29,"조건식이름"]]}
                    // 즉 data[] = [seq, conditionName] 형태
                    case "CNSRLST":
                        ParseConditionList(obj);
                        break;

                    // ── 실시간 데이터 (원본: fn_extract_data)
                    case "REAL":
                        ParseRealMessage(obj);
                        break;

                    // ── CNSRREQ 응답
                    // cont_yn 이 없으면 실시간 편입편출 등록 응답 — 처리하지 않음
                    // cont_yn 이 있으면 일반 조건검색 종목조회 결과
                    case "CNSRREQ":
                        // A CNSRREQ reply without cont_yn acknowledges a real-time registration
                        // (search_type=1) and is ignored. Only search_type=0 results carry
                        // cont_yn.
                        if (obj["cont_yn"] == null)
                        {
                            break;
                        }
                        ParseConditionDataResult(obj);
                        break;

                    // ── 실시간 등록/해제 응답
                    // 응답마다 return_code/msg 를 stdout 출력해 인지 가능하도록 처리
                    // 응답 예: {"trnm":"REG","return_code":0,"return_msg":"실시간 시세 서비스가 등복되었습니다."}
                    case "REG":
                    case "REMOVE":
                        // The result is only logged. A failed REG or REMOVE does not change the
                        // remembered subscription sets.
                        int regRetCode = obj["return_code"]?.Value<int?>() ?? -1;
                        Console.WriteLine($"[KiwoomWS] {trnm} return_code={regRetCode}" +
                                          (regRetCode == 0 ? " → 구독 성공" : $" → 실패: {obj["return_msg"]}"));
                        CommonFunction.WriteLog("ws", $"{trnm} 응답 {json}");
                        break;

                    // ── 시스템 메시지
                    case "SYSTEM":
                        Console.WriteLine($"[KiwoomWS] SYSTEM: {json}");
                        break;

                    default:
                        Console.WriteLine($"[KiwoomWS] 미처리 trnm={trnm}");
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[KiwoomWS] ParseJsonMessage 오류: " + ex.Message);
            }
        }

        // ───────────────────────────────────────────────
        // CNSRLST 조건식 목록 파싱
        // 원본: fn_parse_json_common 의 CNSRLST 분기
        // ───────────────────────────────────────────────
        private void ParseConditionList(JObject obj)
        {
            Console.WriteLine($"[KiwoomWS] CNSRLST RAW: {obj.ToString(Newtonsoft.Json.Formatting.None)}");

            var list = new List<WsConditionItem>();
            string retCode = obj["return_code"]?.ToString() ?? "-1";

            // The code is compared as text, so both the number 0 and the strings "0" and "00"
            // count as success.
            if (retCode == "0" || retCode == "00")
            {
                var data = obj["data"] as JArray;
                if (data != null)
                    foreach (var item in data)
                    {
                        // 1) 배열 형태: [seq, name]  (실제 키움 응답 — 예: {"trnm":"CNSRLST","return_code":0,"data":[["65","반등중"],...]})
                        // 2) 객체 형태: { "seq":..., "name":... } 지원
                        string seq, name;
                        // Array items take index 0 as seq and index 1 as name. A shorter array
                        // makes the indexer throw, and ParseJsonMessage catches that.
                        if (item.Type == Newtonsoft.Json.Linq.JTokenType.Array)
                        {
                            seq  = item[0]?.ToString() ?? "";
                            name = item[1]?.ToString() ?? "";
                        }
                        else
                        {
                            seq  = item["seq"]?.ToString() ?? "";
                            name = item["name"]?.ToString() ?? "";
                        }
                        // Entries missing either a seq or a name are skipped rather than added
                        // with blanks.
                        if (!string.IsNullOrEmpty(seq) && !string.IsNullOrEmpty(name))
                        {
                            list.Add(new WsConditionItem { Seq = seq, Name = name });
                        }
                    }
            }
            else
            {
                Console.WriteLine($"[KiwoomWS] CNSRLST 실패 return_code={retCode} msg={obj["return_msg"] ?? obj["message"]}");
            }

            Console.WriteLine($"[KiwoomWS] CNSRLST 조건식 {list.Count}개");
            // The event is raised even on failure, with an empty list, so subscribers always
            // receive one callback per CNSRLST reply.
            OnReceiveConditionList?.Invoke(this, list);
        }

        // ───────────────────────────────────────────────
        // REAL 메시지 파싱
        // 원본: fn_extract_data 의 REAL 분기
        // ───────────────────────────────────────────────
        private void ParseRealMessage(JObject obj)
        {
            var dataArr = obj["data"] as JArray;
            if (dataArr == null) return;

            foreach (var entry in dataArr)
            {
                string type = entry["type"]?.ToString() ?? "";

                // 0B / 0A = 현재가 수신, 주문통보 00, 조건검색 02
                string item = entry["item"]?.ToString() ?? "";
                // values may be null here. Each parser below checks it before reading fields.
                var values = entry["values"] as JObject;
                switch (type)
                {
                    case "0B":
                    case "0A":
                        ParseRealPrice(item, values);
                        break;
                    case "00":
                        ParseOrderNotify(values);
                        break;
                    case "02":
                        ParseConditionSearchReal(entry);
                        break;
                }
            }
        }

        // ───────────────────────────────────────────────
        // 실시간 현재가 파싱 (type: 0B)
        // 원본: fn_parse_and_store_json 의 0B 분기
        // values 필드 ID (주요):
        //   9001=종목코드, 302=종목명, 10=현재가(음수로 내려오므로 abs 필요),
        //   11=전일대비, 12=등락율, 13=누적거래량, 14=누적거래대금,
        //   16=시가, 17=고가, 18=저가
        // ───────────────────────────────────────────────
        private void ParseRealPrice(string stockCode, JObject values)
        {
            // 값이 없거나 비어 있으면 "0"
            string Get(int fid)
            {
                // Missing fields and empty strings both become "0", so the numeric parsers always
                // receive a value.
                string s = values[fid.ToString()]?.ToString() ?? "0";
                return string.IsNullOrEmpty(s) ? "0" : s;
            }

            if (values == null || string.IsNullOrEmpty(stockCode)) return;
            // Codes are normalized through KV.Code before being handed to subscribers.
            stockCode = KV.Code(stockCode);

            // 0B는 가격/거래량 계열을 부호 포함으로 보낸다. 사용처는 절댓값 기준이므로
            // 현재가·거래량·거래대금·시고저가를 절댓값으로 정규화한다(전일대비는 부호 유지).
            var data = new WsRealPriceData
            {
                StockCode = stockCode,
                현재가   = Math.Abs(KV.L(Get(10))),
                전일대비 = KV.L(Get(11)),
                등락율   = KV.D(Get(12)),
                거래량   = Math.Abs(KV.L(Get(13))),
                거래대금 = Math.Abs(KV.L(Get(14))),
                시가     = Math.Abs(KV.L(Get(16))),
                고가     = Math.Abs(KV.L(Get(17))),
                저가     = Math.Abs(KV.L(Get(18)))
            };

            OnReceiveRealPrice?.Invoke(this, data);
        }

        // ───────────────────────────────────────────────
        // 주문/체결 통보 파싱 (type: 00)
        // 원본: fn_parse_and_store_json 의 00 분기
        // values 필드 ID:
        //   9201=계좌번호, 9001=종목코드, 9203=주문번호, 302=종목명, 907=매도수구분,
        //   913=주문상태, 900=주문수량, 902=미체결수량, 910=체결가, 911=체결량
        // ───────────────────────────────────────────────
        private void ParseOrderNotify(JObject values)
        {
            // Fields are trimmed, and a missing field becomes an empty string, not "0" as in the
            // price parser.
            string Get(int fid) => values[fid.ToString()]?.ToString()?.Trim() ?? "";
            if (values == null) return;
            Console.WriteLine($"[KiwoomWS][체결통보] {values.ToString(Newtonsoft.Json.Formatting.None)}");
            CommonFunction.WriteLog("order", $"REAL 00 수신 {values.ToString(Newtonsoft.Json.Formatting.None)}");

            // 913(주문상태) 필드가 있으면 "0", 없으면 "1"
            string gubun   = values["913"] != null ? "0" : "1";
            string accNo   = Get(9201);
            string shortCd = KV.Code(Get(9001));
            var data = new WsOrderNotifyData
            {
                Gubun       = gubun,
                AccNo       = accNo,          // 본인 체결 판별용
                StockCode   = shortCd,
                OrderNo     = Get(9203),
                StockName   = Get(302),
                BuySellType = Get(907),
                OrderStatus = Get(913),
                OrderQty    = Get(900),
                RemainQty   = Get(902),
                FillPrice   = Get(910),           // FID 910 = 체결가, 911 = 체결량
                FillQty     = Get(911)
            };
            OnReceiveOrderNotify?.Invoke(this, data);
        }

        // ───────────────────────────────────────────────
        // CNSRREQ(seq) 응답 파싱 — 조건식 실시간 편입편출 등록 확인
        // data[].jmcode = 종목코드, ent_yn = 편입(I)편출(O)
        // ───────────────────────────────────────────────
        private void ParseConditionSearchResult(JObject obj)
        {
            Console.WriteLine($"[KiwoomWS] CNSRREQ RAW: {obj.ToString(Newtonsoft.Json.Formatting.None)}");

            string retCode = obj["return_code"]?.ToString() ?? "-1";
            if (retCode != "0" && retCode != "00")
            {
                Console.WriteLine($"[KiwoomWS] CNSRREQ 실패 return_code={retCode} msg={obj["return_msg"] ?? obj["message"]}");
                return;
            }

            // 응답의 조건식 seq로 조건식명을 찾는다(조회 키는 숫자 정규화).
            string condSeq  = obj["seq"]?.ToString() ?? obj["cond_seq"]?.ToString() ?? "";
            // The seq goes through int.Parse so that, for example, "05" and "5" both find the same
            // entry in conditionObjectList.
            string seqKey   = string.IsNullOrEmpty(condSeq) ? "" : int.Parse(condSeq).ToString();
            string condName = Common.conditionObjectList.Find(o => o.조건식번호 == seqKey)?.조건식명 ?? "";

            var dataArr = obj["data"] as JArray;
            if (dataArr == null)
            {
                Console.WriteLine("[KiwoomWS] CNSRREQ data 없음");
                return;
            }

            Console.WriteLine($"[KiwoomWS] CNSRREQ condSeq={condSeq} condNm={condName} 종목수={dataArr.Count}");

            foreach (var entry in dataArr)
            {
                string rawCode = entry["jmcode"]?.ToString() ?? entry["stk_cd"]?.ToString();
                // 종목코드는 KV.Code로 정규화
                string stockCode = KV.Code(rawCode);
                if (string.IsNullOrEmpty(stockCode)) continue;

                OnReceiveRealCondition?.Invoke(this, new WsCnsrReqItem
                {
                    StockCode = stockCode,
                    CondSeq   = condSeq,
                    CondName  = condName,
                    EntType   = entry["ent_yn"]?.ToString() ?? "I"
                });
            }
        }

        // ───────────────────────────────────────────────
        // CNSRREQ 일반 조건검색 종목조회 결과 파싱 (search_type=0)
        // 현재 조건에 충족된 종목 목록을 그대로 OnReceiveConditionData 로 전달한다.
        // ───────────────────────────────────────────────
        private void ParseConditionDataResult(JObject obj)
        {
            Console.WriteLine($"[KiwoomWS] CNSRREQ(data) RAW: {obj.ToString(Newtonsoft.Json.Formatting.None)}");
            OnReceiveConditionData?.Invoke(this, obj);
        }

        // ───────────────────────────────────────────────
        // REAL 02 조건검색 실시간 신호 파싱
        // 원본: fn_extract_data — 'values' 필드 값이 직접 있음
        // values: { "841": condSeq, "9001": stockCode, "20": cntrTime, "907": 매도수구분, "843": 편입/편출 }
        // 843: I=편입, O=편출
        // ───────────────────────────────────────────────
        private void ParseConditionSearchReal(JToken entry)
        {
            var values = entry["values"] as JObject;
            if (values == null) return;

            string rawItem = entry["item"]?.ToString() ?? "";

            string rawSeq  = values["841"]?.ToString() ?? "";
            // Normalized the same way, so "007" becomes "7" for the lookup. The raw text is still
            // what is passed on as CondSeq.
            string seqKey  = string.IsNullOrEmpty(rawSeq) ? "" : int.Parse(rawSeq).ToString();   // 조건식명 조회는 int 변환 후 비교
            string condName = Common.conditionObjectList.Find(o => o.조건식번호 == seqKey)?.조건식명 ?? "";
            // Field 9001 is preferred, and the entry's item is used only when 9001 is missing.
            string stockCode = KV.Code(values["9001"]?.ToString() ?? rawItem);
            string fillTime  = values["20"]?.ToString()  ?? "";
            string buySellType = values["907"]?.ToString() ?? "";   // 매도수구분
            // Passed through as received. An absent field gives an empty string, not a default of
            // "I".
            string entType   = values["843"]?.ToString() ?? "";   // I=편입, O=편출

            Console.WriteLine($"[KiwoomWS] REAL 02 condSeq={rawSeq} condNm={condName} stock={stockCode} 편입편출={entType} time={fillTime} 매도수={buySellType}");

            var result = new WsRealConditionData
            {
                StockCode = stockCode,
                StockName = "",   // WebSocket 응답에 종목명 없음, 별도 조회 필요
                CondSeq   = rawSeq,
                CondName  = condName,
                EntType   = entType,
                FillTime  = fillTime,
                BuySellType = buySellType
            };

            OnReceiveRealCondition?.Invoke(this, result);
        }

    }
}
