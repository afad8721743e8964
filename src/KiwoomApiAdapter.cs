using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelviDex
{
    /// <summary>
    /// 키움 API 어댑터.
    ///
    /// 키움 REST + WebSocket 두 채널로 동작한다.
    ///   - REST (KiwoomRestService): 로그인(토큰), 계좌번호, 종목명/종목목록, 주문
    ///   - WebSocket (KiwoomWebSocketService): 조건식 목록/실시간 조건식, 실시간 시세, 주문/체결 통보
    /// </summary>
    public class KiwoomApiAdapter
    {
        /// <summary>
        /// MainForm에서 SetUiControl(this)로 등록. WebSocket 이벤트(오류/연결)가 WS 수신 스레드에서
        /// 올 때 UI 스레드로 marshal 해주는 기준. 미등록이면 그대로 호출.
        /// </summary>
        private Control _uiControl;

        /// <summary>
        /// Store the control used to marshal events raised on the WebSocket receive thread back to
        /// the UI thread. Until this is called, FireOnUI runs handlers on whatever thread raised
        /// them.
        /// </summary>
        public void SetUiControl(Control control)
        {
            _uiControl = control;
        }

        public event EventHandler<KiwoomEventConnectArgs> OnEventConnect;
        public event EventHandler<KiwoomReceiveMsgArgs> OnReceiveMsg;

        private readonly KiwoomRestService _rest = new KiwoomRestService();
        private readonly KiwoomWebSocketService _ws = new KiwoomWebSocketService();

        private string _userName = "";
        private string _userId = "";
        private string _accList = "";
        private readonly System.Threading.SemaphoreSlim _condRegLock = new System.Threading.SemaphoreSlim(1, 1);

        public KiwoomApiAdapter()
        {
            // 조건식 목록(CNSRLST) 응답 수신 시 플래그 설정
            _ws.OnReceiveConditionList += (s, items) =>
            {
                _conditionVerReceived = true;
                Console.WriteLine($"[Adapter] OnReceiveConditionList: {items.Count}개");
            };

            _ws.OnConnectionStatus += (s, e) =>
            {
                FireOnUI(() => OnReceiveMsg?.Invoke(this, new KiwoomReceiveMsgArgs
                {
                    sRQName = "WebSocket",
                    sTrCode = e.IsConnected ? "연결" : (e.IsError ? "오류" : "끊김"),
                    sMsg = e.Message
                }));
            };

            _ws.OnDisconnected += (s, reason) =>
            {
                // 자동매매가 실행 중일 때만 재연결 시도 (자동매매 중지 상태면 재연결 루프에서 무시)
                _ = StartReconnectLoopAsync(reason);
            };
        }

        private void FireOnUI(Action action)
        {
            // A control without a created handle cannot BeginInvoke, so before the form's handle
            // exists the action runs inline on the caller's thread.
            if (_uiControl != null && _uiControl.IsHandleCreated)
            {
                if (_uiControl.InvokeRequired)
                {
                    // BeginInvoke is asynchronous, so the WS or timer thread does not wait for the
                    // UI handler and a busy UI thread cannot stall receiving.
                    _uiControl.BeginInvoke(action);
                }
                else
                {
                    action();
                }
            }
            else
            {
                action();
            }
        }

        // =============================================================
        // 로그인 (비동기)
        // =============================================================
        public async Task CommConnectAsync(string appKey, string secretKey)
        {
            try
            {
                string res = await _rest.Login(appKey, secretKey);
                // Login returns null on success and an error message otherwise; a non-null result
                // ends the connect and reports the login return code.
                if (res != null)
                {
                    int code = _rest.LoginReturnCode;
                    FireOnUI(() => OnEventConnect?.Invoke(this, new KiwoomEventConnectArgs { ReturnCode = code, ReturnMsg = res }));
                    return;
                }

                string accList = await _rest.GetAccountNumber();
                if (!string.IsNullOrEmpty(accList))
                {
                    _accList = accList;
                }

                Console.WriteLine($"[Adapter] WebSocket 연결 시작 (AccessToken 사용)");
                // AccessToken으로 WebSocket 접속
                bool wsConnected = await _ws.ConnectAsync(_rest.AccessToken);
                // A failed WebSocket connect does not fail the login: REST functions still work
                // and OnEventConnect still reports success below.
                if (!wsConnected)
                {
                    Console.WriteLine("[Adapter] WebSocket 접속허용 실패 — 실시간 기능 사용 불가");
                }
                else
                {
                    // Order and fill notifications are subscribed only after a successful connect,
                    // using the account list fetched above, which may still be empty.
                    await _ws.SubscribeOrderNotify(_accList);
                    Console.WriteLine("[Adapter] 주문/체결 실시간 구독 완료 (type:00)");
                }

                FireOnUI(() => OnEventConnect?.Invoke(this, new KiwoomEventConnectArgs { ReturnCode = 0 }));

                // 토큰 만료 전 자동 갱신 타이머 시작
                StartTokenRefreshTimer();

                // WS 연결 시 조건식 목록을 미리 요청
                if (_ws.IsConnected)
                {
                    // Fire-and-forget so the connect event is not held back by the up to ten
                    // second condition list retry.
                    _ = RequestConditionWithRetryAsync();
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                FireOnUI(() => OnEventConnect?.Invoke(this, new KiwoomEventConnectArgs { ReturnCode = -1, ReturnMsg = msg }));
            }
        }

        public string GetLoginInfo(string tag)
        {
            switch (tag)
            {
                case "USER_NAME": return _userName;
                case "USER_ID": return _userId;
                case "ACCLIST":
                case "ACCNO":
                    return _accList;
                default: return "";
            }
        }

        /// <summary>
        /// 조건식 로딩 — WebSocket으로 비동기 조회 후 이벤트로 돌려줌
        /// </summary>
        public int GetConditionLoad()
        {
            _ = LoadConditionsAsync();
            return 1;
        }

        /// <summary>
        /// Set by the OnReceiveConditionList handler on the WS thread and polled by
        /// RequestConditionWithRetryAsync; any list received after a reset counts as the answer.
        /// </summary>
        private bool _conditionVerReceived;
        private bool _condWarmupDone;   // 조건식 등록 첫 호출 시 워밍업 딜레이 수행 여부

        /// <summary>
        /// 조건식 목록 조회 — 5초 내 응답 없으면 2초 후 1회 재시도 (2차 대기는 3초)
        /// </summary>
        private async Task RequestConditionWithRetryAsync()
        {
            // Reset before sending so that a list arriving from an earlier request is not mistaken
            // for the reply to this one.
            _conditionVerReceived = false;

            // 1차 시도
            Console.WriteLine("[Adapter] CNSRLST 1차 요청");
            await _ws.RequestConditionList();

            // 5초 대기 (50 × 100ms)
            for (int i = 0; i < 50; i++)
            {
                if (_conditionVerReceived) return;
                await Task.Delay(100);
            }

            // 5초 내 응답 없음 → 2차 재시도
            if (!_conditionVerReceived)
            {
                Console.WriteLine("[Adapter] CNSRLST 응답 없음 → 2초 후 재시도");
                await Task.Delay(2000);

                // The second request is skipped when the socket dropped during the two second
                // pause, and in that case no empty list is fired either.
                if (_ws.IsConnected && !_conditionVerReceived)
                {
                    Console.WriteLine("[Adapter] CNSRLST 2차 요청");
                    await _ws.RequestConditionList();
                    await Task.Delay(3000);

                    if (!_conditionVerReceived)
                    {
                        Console.WriteLine("[Adapter] CNSRLST 응답 없음 — 조건식 없이 동작");
                        // Firing an empty list lets listeners finish their loading state instead
                        // of waiting forever. Worst case timing: 5 s, then 2 s, then 3 s, about 10
                        // s in total.
                        FireOnUI(() => _ws.FireEmptyConditionList());
                    }
                }
            }
        }

        private async Task LoadConditionsAsync()
        {
            _conditionVerReceived = false;

            Console.WriteLine($"[Adapter] LoadConditionsAsync IsConnected={_ws.IsConnected}");

            if (_ws.IsConnected)
            {
                await RequestConditionWithRetryAsync();  // OnReceiveConditionList로 조건식 전달됨
            }
            else
            {
                Console.WriteLine("[Adapter] WebSocket 미연결 — 조건식 로드 불가");
                FireOnUI(() => _ws.FireEmptyConditionList()); // 빈 목록으로 완료 처리
            }
        }

        /// <summary>
        /// 조건식 검색 실행 (WebSocket CNSRREQ)
        /// 반환값: 1 = 요청 성공
        /// </summary>
        public int SendCondition(string condName, int condIndex, int searchType)
        {
            _ = SendConditionAsync(condName, condIndex, searchType);
            return 1;
        }

        private async Task SendConditionAsync(string condName, int condIndex, int searchType)
        {
            // Registrations run one at a time so the delays below space out requests sent to the
            // server even when several conditions are started together.
            await _condRegLock.WaitAsync();
            try
            {
                // Only the first registration after the adapter is created waits 1.5 s; the flag
                // is never reset, not even on reconnect.
                if (!_condWarmupDone)
                {
                    await Task.Delay(1500);
                    _condWarmupDone = true;
                }

                // The search-data request is sent before the real-time subscription for the same
                // index. The 120 ms and 180 ms gaps keep consecutive messages apart.
                await _ws.RequestConditionData(condIndex);
                await Task.Delay(120);

                Console.WriteLine($"[Adapter] CNSRREQ 요청 condIndex={condIndex} condName={condName}");
                await _ws.SubscribeCondition(condIndex, condName);
                await Task.Delay(180);

                ScheduleReconfirm();
            }
            finally
            {
                _condRegLock.Release();
            }
        }

        private System.Threading.CancellationTokenSource _reconfirmCts;

        /// <summary>
        /// Debounce: each new registration cancels the pending reconfirm, so a burst of
        /// registrations triggers a single reconfirm 3 s after the last one.
        /// </summary>
        private void ScheduleReconfirm()
        {
            // Cancel can throw on a source that is already disposed; any failure there is ignored
            // because the old reconfirm is simply being replaced.
            try { _reconfirmCts?.Cancel(); } catch { }

            var cts = new System.Threading.CancellationTokenSource();
            _reconfirmCts = cts;

            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(3000, cts.Token);
                    // Delay can complete at the same moment Cancel is called, so the token is
                    // checked again before reconfirming; a stop waits behind a reconfirm under way.
                    await _condRegLock.WaitAsync();
                    try { if (!cts.IsCancellationRequested) await _ws.ReconfirmConditionsAsync(); }
                    finally { _condRegLock.Release(); }
                }
                catch (TaskCanceledException) { }
                catch (Exception ex) { Console.WriteLine($"[Adapter] 확인 재등록 예외: {ex.Message}"); }
            });
        }

        /// <summary>
        /// 조건식 실시간 구독 해제
        /// </summary>
        public void SendConditionStop(string condName, int condIndex)
        {
            _ = SendConditionStopAsync(condName, condIndex);
        }

        // Queued behind the registrations still pending and cancels their reconfirm, so a stop soon after a start is not undone.
        private async Task SendConditionStopAsync(string condName, int condIndex)
        {
            await _condRegLock.WaitAsync();
            try { _reconfirmCts?.Cancel(); await _ws.UnsubscribeCondition(condIndex, condName); }
            finally { _condRegLock.Release(); }
        }

        public KiwoomRestService Rest => _rest;

        /// <summary>
        /// 매수/매도/매수취소(3)/매도취소(4) 주문 — 비동기로 처리
        /// UI 스레드를 블로킹하지 않기 위해 즉시 반환하고 백그라운드에서 처리한다.
        /// 결과는 OnReceiveMsg 이벤트로 전달된다.
        /// </summary>
        public int SendOrder(string rqName, string accNo,
            int orderType, string stockCode, int qty, int price,
            string hogaGb, string orgOrderNo)
        {
            _ = SendOrderAsync(rqName, accNo, orderType, stockCode, qty, price, hogaGb, orgOrderNo);
            // Always returns 0 right away. The real success or failure, and the order number,
            // arrive later through OnReceiveMsg.
            return 0;
        }

        /// <summary>
        /// 주문 후 결과(주문번호)를 기다림
        /// </summary>
        public Task<string> SendOrderAndWait(string rqName, string accNo,
            int orderType, string stockCode, int qty, int price,
            string hogaGb, string orgOrderNo)
        {
            return SendOrderAsync(rqName, accNo, orderType, stockCode, qty, price, hogaGb, orgOrderNo);
        }

        /// <summary>
        /// 백그라운드 비동기 주문 처리 — UI 블로킹 없음
        /// 반환: 성공 시 주문번호, 실패 시 null
        /// </summary>
        private async Task<string> SendOrderAsync(string rqName, string accNo,
            int orderType, string stockCode, int qty, int price,
            string hogaGb, string orgOrderNo)
        {
            string orderNo;
            // Order types 3 and 4 are both sent through CancelOrder; price, hogaGb and the type
            // itself are not passed on for them.
            if (orderType == 3 || orderType == 4)
            {
                orderNo = await _rest.CancelOrder(accNo, orgOrderNo, stockCode, qty);
            }
            else
            {
                orderNo = await _rest.SendOrder(accNo, orderType, stockCode, qty, price, hogaGb, orgOrderNo);
            }

            // Read straight after the call; these fields are shared on the REST service, so a
            // concurrent order can overwrite them before they are read here.
            string retMsg = _rest.LastReturnMsg;
            string retCode = _rest.LastReturnCode;
            string eventMsg;
            if (orderNo != null)
            {
                eventMsg = "주문성공[" + orderNo + "]" + (string.IsNullOrEmpty(retMsg) ? "" : " " + retMsg);
            }
            else
            {
                // A failure with no return code shows only the message, without an empty "[] "
                // prefix.
                string codePrefix = string.IsNullOrEmpty(retCode) ? "" : "[" + retCode + "] ";
                eventMsg = "주문실패 " + codePrefix + retMsg;
            }

            FireOnUI(() => OnReceiveMsg?.Invoke(this, new KiwoomReceiveMsgArgs
            {
                sRQName = rqName,
                sTrCode = "주문",
                sMsg = eventMsg
            }));

            return orderNo;
        }

        /// <summary>
        /// 실시간 시세 등록 (WebSocket)
        /// </summary>
        public int SetRealReg(string codeList, string fids, string optType)
        {
            if (string.IsNullOrEmpty(codeList)) return 0;
            // Entries are split on ';' with no filtering, so a trailing ';' produces an empty code
            // in the list. The fids and optType arguments are ignored.
            var parts = codeList.Split(new[] { ';' });
            _ws.SubscribeRealPriceList(parts);
            return 0;
        }

        /// <summary>
        /// 종목코드 → 종목명 (캐시 기반, UI 스레드 호출용)
        /// 캐시에 없으면 코드 자체 반환
        /// </summary>
        public string GetMasterCodeName(string stockCode)
        {
            var code = KV.Code(stockCode);
            return _rest.GetCachedCodeName(code);
        }

        /// <summary>
        /// 종목명 로딩 비동기 (캐시에 없으면 REST 조회)
        /// </summary>
        public async Task<string> GetMasterCodeNameAsync(string stockCode)
        {
            var code = KV.Code(stockCode);
            var cached = _rest.GetCachedCodeName(code);
            // GetCachedCodeName returns the code itself on a miss, so a result equal to the code
            // is treated as not cached and goes to REST.
            if (cached != code) return cached; // 캐시 hit
            return await _rest.GetStockName(code);
        }

        /// <summary>
        /// 시장별 종목코드 목록 (0 = KOSPI, 10 = KOSDAQ, 8 = ETF, 60/70 = ETN)
        ///   반환값은 항상 빈 문자열이며, 비동기 조회 후 OnCodeListLoaded 이벤트로 전달한다.
        /// </summary>
        public string GetCodeListByMarket(string market)
        {
            _ = LoadCodeListAsync(market);
            return "";
        }

        /// <summary>
        /// 종목코드 목록 조회 완료 시 MainForm에 알릴 이벤트
        /// </summary>
        public event EventHandler<KiwoomCodeListLoadedArgs> OnCodeListLoaded;

        private async Task LoadCodeListAsync(string market)
        {
            JObject result = await _rest.GetMarketCodeList(market);

            var list = result["list"] as JArray;
            // A missing or empty list is only logged; OnCodeListLoaded is not raised, so listeners
            // get no completion event for that market.
            if (list == null || list.Count == 0)
            {
                Console.WriteLine($"[Adapter] GetMarketCodeList market={market} 응답에 종목 배열 없음. 키: {string.Join(",", result.Properties().Select(p => p.Name))}");
                return;
            }

            var items = new List<CodeListItem>();
            foreach (var item in list)
            {
                var obj = item as JObject;
                if (obj == null) continue;

                var code = KV.Code(obj["code"]?.ToString());
                var name = obj["name"]?.ToString() ?? "";
                // Entries whose code normalizes to null or empty are skipped, so they are neither
                // cached nor listed.
                if (string.IsNullOrEmpty(code)) continue;

                _rest.SetCodeNameCache(code, name);
                items.Add(new CodeListItem { Code = code, Name = name });
            }

            // Markets "60" and "70" both report as "ETN"; unknown market codes pass through
            // unchanged as the display name.
            var mktName = market == "0" ? "KOSPI"
                        : market == "10" ? "KOSDAQ"
                        : market == "8" ? "ETF"
                        : (market == "60" || market == "70") ? "ETN"
                        : market;
            Console.WriteLine($"[Adapter] GetMarketCodeList {mktName} {items.Count}개 로드 완료");

            FireOnUI(() => OnCodeListLoaded?.Invoke(this, new KiwoomCodeListLoadedArgs
            {
                Market = mktName,
                Items = items
            }));
        }

        // =============================================================
        // WebSocket 자동 재연결 (지수 백오프)
        //
        // 운영시간(07:00 ~ 20:00) 내이면서 _autoReconnect == true(=자동매매 실행 중)일 때만 수행한다.
        // 운영시간 외에는 재연결을 시도하지 않고 팝업으로 알린다
        // (다시 사용하려면 사용자가 [키움 로그인]을 다시 눌러야 한다).
        //
        // 재연결 시도마다 토큰 재발급 → WS 재연결 → 구독 복구 순서로 진행한다.
        // =============================================================
        private bool _reconnecting;
        /// <summary>
        /// Volatile because both the UI and the timer or reconnect threads read it; clearing it
        /// stops a running reconnect loop at its next iteration.
        /// </summary>
        private volatile bool _autoReconnect = false;

        public bool AutoReconnectEnabled
        {
            get => _autoReconnect;
            set => _autoReconnect = value;
        }

        // 운영시간: 07:00(포함) ~ 20:00(미포함)
        private const int ACTIVE_HOUR_START = 7;
        private const int ACTIVE_HOUR_END = 20;
        private static bool IsWithinActiveHours()
        {
            int h = DateTime.Now.Hour;
            // Uses local time, with the end hour exclusive: 19:59 is inside the window and 20:00
            // is outside.
            return h >= ACTIVE_HOUR_START && h < ACTIVE_HOUR_END;
        }

        public KiwoomWebSocketService Ws => _ws;

        // 토큰 갱신 주기(만료 MarginMin분 전에 갱신)
        private const int TOKEN_REFRESH_MARGIN_MIN = 30;

        // 만료 타이머
        private System.Threading.Timer _tokenRefreshTimer;
        private const int TOKEN_REFRESH_CHECK_MS = 5 * 60 * 1000; // 5분마다 체크

        private void StartTokenRefreshTimer()
        {
            // Dispose the previous timer so a repeated login does not leave two timers checking
            // expiry.
            _tokenRefreshTimer?.Dispose();
            _tokenRefreshTimer = new System.Threading.Timer(_ =>
            {
                CheckTokenExpiry();
            }, null, TOKEN_REFRESH_CHECK_MS, TOKEN_REFRESH_CHECK_MS);
        }

        /// <summary>
        /// KiwoomRestService.TokenExpiresAt 을 기준으로 만료 임박(30분 전) 여부 확인.
        /// 만료 임박 시 재연결 루프를 돌리지 않고 직접 토큰 갱신 → WS 재연결 → 구독 복구.
        /// 자동매매 실행 중이 아니거나 운영시간 외이면 건너뜀.
        /// </summary>
        private async void CheckTokenExpiry()
        {
            try
            {
                if (!_autoReconnect) return;
                if (!IsWithinActiveHours()) return;
                // _reconnecting is shared with the reconnect loop so that a proactive refresh and
                // a disconnect-driven reconnect never run at the same time.
                if (_reconnecting) return; // 이미 재연결 중

                var expiresAt = _rest.TokenExpiresAt;
                if (expiresAt == null) return;  // 아직 로그인 전
                var minutesLeft = (expiresAt.Value - DateTime.Now).TotalMinutes;
                // Example: with a 30 minute margin, a token that expires in 25 minutes is
                // refreshed now; one that expires in 31 minutes waits for the next five minute
                // check.
                if (minutesLeft > TOKEN_REFRESH_MARGIN_MIN) return;

                FireOnUI(() => OnReceiveMsg?.Invoke(this, new KiwoomReceiveMsgArgs
                {
                    sRQName = "WebSocket", sTrCode = "재연결",
                    sMsg = $"토큰 만료 {(int)minutesLeft}분 전 — 사전 갱신 시작"
                }));

                // 재연결 플래그 설정 후 토큰 갱신 → WS 재연결 → 구독 복구
                _reconnecting = true;

                try
                {
                    // 토큰 갱신
                    var err = await _rest.Login(_rest.AppKey, _rest.SecretKey);
                    if (err != null)
                    {
                        FireOnUI(() => OnReceiveMsg?.Invoke(this, new KiwoomReceiveMsgArgs
                        {
                            sRQName = "WebSocket", sTrCode = "오류",
                            sMsg = $"토큰 사전 갱신 실패: {err}"
                        }));
                        return;
                    }

                    // WS 재연결 + 구독 복구
                    _ws.Disconnect();
                    await Task.Delay(500);
                    bool ok = await _ws.ConnectAsync(_rest.AccessToken);
                    if (!ok)
                    {
                        FireOnUI(() => OnReceiveMsg?.Invoke(this, new KiwoomReceiveMsgArgs
                        {
                            sRQName = "WebSocket", sTrCode = "오류",
                            sMsg = "토큰 사전 갱신 후 WS 재연결 실패"
                        }));
                        return;
                    }

                    await _ws.ResubscribeAllAsync();

                    FireOnUI(() => OnReceiveMsg?.Invoke(this, new KiwoomReceiveMsgArgs
                    {
                        sRQName = "WebSocket", sTrCode = "연결",
                        sMsg = $"토큰 사전 갱신 + 구독 복구 완료 (다음 만료: {_rest.TokenExpiresAt})"
                    }));
                }
                finally
                {
                    _reconnecting = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Adapter] CheckTokenExpiry 예외: {ex.Message}");
            }
        }

        private async Task StartReconnectLoopAsync(string reason)
        {
            // 자동매매 실행 중이 아니면 재연결 시도하지 않음
            if (!_autoReconnect) return;

            // Check and set are not atomic, so two disconnect events arriving together can both
            // pass this test.
            if (_reconnecting) return;
            _reconnecting = true;

            try
            {
                // 운영시간(07:00~20:00) 외이면 재연결도, 토큰 갱신도 하지 않고 팝업으로 알린다.
                if (!IsWithinActiveHours())
                {
                    string body =
                        $"WebSocket 연결이 끊어졌습니다.\n" +
                        $"사유: {reason}\n\n" +
                        $"현재 운영시간({ACTIVE_HOUR_START}:00 ~ {ACTIVE_HOUR_END}:00) 외라서\n" +
                        $"자동 재연결을 진행하지 않습니다.\n\n" +
                        $"다시 사용하시려면 [키움 로그인] 버튼을 눌러 재로그인 해주세요.";
                    RaiseWsMsg("끊김", $"운영시간 외({ACTIVE_HOUR_START}~{ACTIVE_HOUR_END}시) — 자동 재연결 안 함");
                    ShowDisconnectWarning("WebSocket 연결 끊김 (운영시간 외)", body);
                    return;
                }

                RaiseWsMsg("재연결", $"자동 재연결 시작 — 사유: {reason}");
                int[] delaysSec = { 3, 5, 10, 20, 30, 60 }; // 지수 백오프 상한 60초
                int attempt = 0;

                while (true)
                {
                    if (!_autoReconnect)
                    {
                        RaiseWsMsg("끊김", "자동매매 중지 상태 — 재연결 루프 중단");
                        return;
                    }

                    // 루프 진입마다 운영시간 재확인 — 재연결을 시도하는 도중에 운영시간이 종료되면 중단하고 팝업
                    if (!IsWithinActiveHours())
                    {
                        string body =
                            $"재연결 시도 중 운영시간이 종료되어 중단합니다.\n\n" +
                            $"다시 사용하시려면 [키움 로그인] 버튼을 눌러 재로그인 해주세요.";
                        RaiseWsMsg("끊김", "운영시간 종료 — 재연결 루프 중단");
                        ShowDisconnectWarning("WebSocket 재연결 중단 (운영시간 외)", body);
                        return;
                    }

                    attempt++;
                    // Example: attempts 1 to 6 wait 3, 5, 10, 20, 30 and 60 s; attempt 7 and later
                    // stay at 60 s. The loop has no attempt limit.
                    int delay = delaysSec[Math.Min(attempt - 1, delaysSec.Length - 1)];
                    RaiseWsMsg("재연결", $"시도 #{attempt} — {delay}초 대기");
                    await Task.Delay(delay * 1000);

                    try
                    {
                        // 키가 있으면 토큰 재발급
                        if (!string.IsNullOrEmpty(_rest.AppKey) && !string.IsNullOrEmpty(_rest.SecretKey))
                        {
                            var loginErr = await _rest.Login(_rest.AppKey, _rest.SecretKey);
                            if (loginErr != null)
                            {
                                RaiseWsMsg("오류", $"재연결 시도 #{attempt} 토큰 갱신 실패: {loginErr}");
                                // continue skips ahead to the next attempt; the autoReconnect and
                                // active-hours checks still run before the next delay.
                                continue;
                            }
                        }

                        bool ok = await _ws.ConnectAsync(_rest.AccessToken);
                        if (!ok)
                        {
                            RaiseWsMsg("오류", $"재연결 시도 #{attempt} WebSocket 연결 실패");
                            continue;
                        }

                        // 구독 복구 후 정상 복귀
                        await _ws.ResubscribeAllAsync();

                        RaiseWsMsg("연결", $"자동 재연결 성공 (#{attempt})");
                        return;
                    }
                    catch (Exception ex)
                    {
                        RaiseWsMsg("오류", $"재연결 시도 #{attempt} 예외: {ex.Message}");
                    }
                }
            }
            finally
            {
                _reconnecting = false;
            }
        }

        // 별도 STA 스레드에서 경고 팝업을 띄운다 (호출 스레드는 대기하지 않음).
        private void ShowDisconnectWarning(string title, string body)
        {
            // A dedicated STA thread lets the modal box appear without blocking the reconnect path
            // or needing the UI thread; IsBackground keeps it from holding the process open at
            // exit.
            var t = new System.Threading.Thread(() =>
            {
                try
                {
                    MessageBox.Show(body, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[Adapter] ShowDisconnectWarning 예외: {ex.Message}");
                }
            });
            t.SetApartmentState(System.Threading.ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
        }

        public async Task RefreshTokenIfNeeded()
        {
            // Unlike the other reconnect paths, this one connects the WebSocket with an approval
            // key rather than the AccessToken.
            var loginErr = await _rest.Login(_rest.AppKey, _rest.SecretKey);
            if (loginErr == null)
            {
                var approvalKey = await _rest.GetApprovalKey();
                await _ws.ConnectAsync(approvalKey);
            }
        }

        /// <summary>
        /// WebSocket 상태 메시지 → OnReceiveMsg 이벤트 발생
        /// </summary>
        private void RaiseWsMsg(string trCode, string msg)
        {
            FireOnUI(() => OnReceiveMsg?.Invoke(this, new KiwoomReceiveMsgArgs
            {
                sRQName = "WebSocket",
                sTrCode = trCode,
                sMsg = msg
            }));
        }
    }

}
