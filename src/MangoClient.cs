/*
 * Keeps a WebSocket connection to the signal server open and forwards incoming signal messages to
 * MainForm.Ws_OnMessageTradingView. StartWebSocketClient runs one loop. While the socket is open
 * it checks again every 500 ms. Otherwise it builds a new client, connects, and reads messages
 * until the socket closes. After an error it waits 500 ms and tries again. Stop cancels the shared
 * token, aborts the socket and clears _running, which ends the loop. A DUPLICATE_LOGIN message is
 * forwarded and then stops the client.
 */
using System;
using System.Text;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;


namespace TelviDex
{
    /// <summary>
    /// 신호 서버(WebSocket)에 접속하여 TradingView 신호를 수신하고 MainForm으로 전달한다.
    /// 연결이 끊기면 0.5초 후 재접속한다.
    /// </summary>
    class MangoClient
    {
        private ClientWebSocket _client;
        private CancellationTokenSource _cts;
        private bool _running;

        public bool IsConnected => _client?.State == WebSocketState.Open;

        public void Stop() { _cts?.Cancel(); _client?.Abort(); _running = false; }

        public async Task StartWebSocketClient(MainForm mainForm, string approveKey)
        {
            // While a loop is running, a second call returns at once. Only Stop or the end of the
            // loop clears the flag.
            if (_running) return;
            _running = true;
            _cts = new CancellationTokenSource();

            var loginToken = approveKey;
            var serverUri = $"{Constants.MANGO_WEBSOCKET_PUBLIC_URL}?token={loginToken}";

            while (_running)
            {
                if (IsConnected)
                {
                    // ContinueWith absorbs the cancellation from Stop, so the loop re-checks
                    // _running instead of throwing.
                    await Task.Delay(500, _cts.Token).ContinueWith(_ => { });
                    continue;
                }

                try
                {
                    _client = new ClientWebSocket();
                    Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] 서버 연결 시도 중 ({serverUri.Split('?')[0]})...");
                    // Linking the two tokens lets the connect attempt give up after 10 seconds or
                    // as soon as Stop cancels _cts.
                    using (var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                    using (var linked = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, _cts.Token))
                    {
                        await _client.ConnectAsync(new Uri(serverUri), linked.Token);
                    }
                    Console.WriteLine("서버 연결 성공! 신호 대기 중...");

                    var buffer = new byte[8192];
                    while (_client.State == WebSocketState.Open && _running)
                    {
                        var result = await _client.ReceiveAsync(new ArraySegment<byte>(buffer), _cts.Token);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            Console.WriteLine("서버가 연결 종료를 요청했습니다.");
                            await _client.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                            break;
                        }

                        if (result.Count > 0)
                        {
                            // Each ReceiveAsync result is decoded on its own, using only the
                            // result.Count bytes filled in the 8192-byte buffer.
                            string msg = Encoding.UTF8.GetString(buffer, 0, result.Count);
                            try
                            {
                                dynamic data = JsonConvert.DeserializeObject(msg);
                                // MainForm also sees the duplicate-login message before Stop
                                // aborts the socket. The return then leaves the method without
                                // another reconnect attempt.
                                if (data?.type == "DUPLICATE_LOGIN")
                                {
                                    mainForm.Ws_OnMessageTradingView(msg);
                                    Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] 중복 접속 감지: {data?.message}");
                                    Stop();
                                    return;
                                }
                                else
                                {
                                    Console.WriteLine($"\n[트레이딩뷰 신호수신] {DateTime.Now:HH:mm:ss}" + msg);
                                    mainForm.Ws_OnMessageTradingView(msg);
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("데이터 파싱 오류: " + ex.Message);
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // A cancellation from Stop, during either connect or receive, ends the loop
                    // rather than leading to a retry.
                    break;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"\n[연결 오류] {DateTime.Now:HH:mm:ss} : {ex.Message}");
                }

                if (_running)
                {
                    // This delay has no token, so the 500 ms pause between attempts always runs in
                    // full.
                    await Task.Delay(500).ContinueWith(_ => { });
                }
            }

            _running = false;
        }
    }
}
