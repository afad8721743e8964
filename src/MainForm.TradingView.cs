/*
 * Receives JSON messages from the signal server's WebSocket and turns TradingView webhook signals
 * into stock buy and sell orders placed through openApi.SendOrder. Ws_OnMessageTradingView handles
 * connection-control message types first, and passes any message with a ticker to
 * processTradingViewSignal. That method normalizes and records the signal in the grid, the message
 * box and a Telegram message, then validates it and routes it to buyOrderTradingView or
 * sellOrderTradingView. Both order paths read limits from form controls and read holdings from
 * stockDataGridView, outstandingDataGridView and Common.orderList, and update them after a
 * successful order. The rest of the file covers licence-key validation, the startup version check,
 * loading the TradingView settings and the one-time order amount.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Management;
using System.Net.NetworkInformation;

namespace TelviDex
{
    public partial class MainForm : Form
    {
        // 트레이딩뷰: Mango WebSocket 연결 직후 웹훅 수신 처리.
        public async void Ws_OnMessageTradingView(string requestMsg)
        {
            // Socket callbacks can arrive on a worker thread, so the call is re-posted to the UI
            // thread and this invocation returns. All control access below then runs on the UI
            // thread.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(Ws_OnMessageTradingView), requestMsg);
                return;
            }

            try
            {
                Console.WriteLine("Ws_OnMessageTradingView==========" + requestMsg);
                // The method is async void, so nothing upstream can observe its exceptions. A
                // malformed payload or a null result makes the type checks below throw into the
                // catch block here, where it is logged to the message box.
                TradingViewModel wsData = JsonConvert.DeserializeObject<TradingViewModel>(requestMsg);

                // The four control types are checked before the ticker test, so these messages
                // never reach order processing even if they carry a ticker.
                if ("DUPLICATE_LOGIN".Equals(wsData.type))
                {
                    isTrading = false;
                    startButton.Enabled = false;
                    stopButton.Enabled = false;
                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messagTextBox, "해당인증키는 이미 다른 프로그램에서 접속중입니다.");
                    CommonFunction.WriteMessage(messagTextBox, "1개의 인증키당 1개의 접속만 허용됩니다.");
                    CommonFunction.WriteMessage(messagTextBox, "인증키와 이중접속여부 확인 바랍니다.");

                    // Trading is stopped and both start and stop buttons are disabled, so the user
                    // can't resume with a key that is already in use elsewhere.
                    stopCondition();
                    // The warning box is queued with BeginInvoke rather than shown inline, so the
                    // modal dialog does not block this handler while it unwinds.
                    BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(this, "해당인증키는 이미 다른 프로그램에서 접속중입니다.\r\n1개의 인증키당 1개의 접속만 허용됩니다.\r\n인증키와 이중접속여부 확인 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }));
                    return;
                }
                else if ("FORCE_DISCONNECT".Equals(wsData.type))
                {
                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messagTextBox, "망고트레이딩 웹소켓이 강제 종료되었습니다.");
                    CommonFunction.WriteMessage(messagTextBox, "인증키를 확인해 주세요.");
                    stopCondition();
                    updateMangoStatus("force_disconnect");
                    return;
                }
                else if ("NOT_VALID".Equals(wsData.type))
                {
                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messagTextBox, "망고트레이딩 인증키가 유효하지 않습니다.");
                    CommonFunction.WriteMessage(messagTextBox, "인증키를 확인해 주세요.");
                    CommonFunction.WriteMessage(messagTextBox, "접속을 종료합니다.");

                    stopCondition();
                    updateMangoStatus("invalid");
                    return;
                }
                else if ("CONNECT_SUCCESS".Equals(wsData.type))
                {
                    // A successful connection triggers the broker login only when Common.isLogin
                    // is false. After that login, auto-start begins trading if the checkbox is set
                    // and trading is not already running.
                    updateMangoStatus("connected");
                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messagTextBox, "망고트레이딩 서버와 정상적으로 웹소켓 연결 되었습니다.");

                    if (!Common.isLogin)
                    {
                        CommonFunction.WriteMessage(messagTextBox, "키움증권 로그인을 시도합니다.");
                        // The stored key values are trimmed before login, so stray whitespace from
                        // the settings does not reach CommConnectAsync.
                        await Common.openApi.CommConnectAsync(_apiKeyValue.Trim(), _secretKeyValue.Trim());
                        loginButton.Enabled = false;
                        updateConnectionStatus();

                        if (autoStartCheckBox.Checked && !isTrading)
                        {
                            startCondition();
                        }
                    }

                    CommonFunction.WriteMessage(messagTextBox, "트레이딩뷰 웹훅 수신 대기중입니다.");
                    return;
                }

                // Any other message needs a non-blank ticker to be treated as a signal. Messages
                // without one, such as unknown control types, are dropped silently.
                if (string.IsNullOrWhiteSpace(wsData.ticker)) return;

                await processTradingViewSignal(wsData, requestMsg);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ws_OnMessageMango 오류: " + ex.Message);
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, string.Format("[트레이딩뷰 주문]오류가 발생하였습니다.\r\n[{0}]", ex.Message));
            }
        }

        // 트레이딩뷰 신호 거래소 정규화, 텔레그램 공유 메시지, KRX 위탁 주문 라우팅 키움 플러스 버전.
        private async Task processTradingViewSignal(TradingViewModel wsData, string requestMsg)
        {
            // The receive time is taken once, so the grid, the log and the Telegram text all show
            // the same timestamp.
            string nowDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // Normalization makes later comparisons case-insensitive. For example, exchange " krx
            // " becomes "KRX" and action " OPEN" becomes "open". Position is lowercased but not
            // trimmed, and a null exchange becomes an empty string, so the Replace and Equals
            // calls below cannot hit null.
            wsData.ticker = wsData.ticker.Trim();
            wsData.exchange = (wsData.exchange ?? "").Trim().ToUpper();
            wsData.position = wsData.position?.ToLower();
            wsData.action = wsData.action?.Trim().ToLower();
            wsData.tickername = await openApi.GetMasterCodeNameAsync(wsData.ticker);

            // The new row is inserted at index 0, so the newest signal is always at the top of the
            // grid.
            tradingViewGridView.Rows.Insert(0);
            tradingViewGridView["tradingview_exchange", 0].Value = wsData.exchange;
            tradingViewGridView["tradingview_ticker", 0].Value = wsData.ticker;
            tradingViewGridView["tradingview_tickername", 0].Value = wsData.tickername;
            tradingViewGridView["tradingview_price", 0].Value = wsData.price;
            tradingViewGridView["tradingview_position", 0].Value = wsData.position;
            tradingViewGridView["tradingview_action", 0].Value = wsData.action;
            tradingViewGridView["tradingview_timereceive", 0].Value = nowDate;
            tradingViewGridView["tradingview_message", 0].Value = requestMsg;
            tradingViewGridView["tradingview_timenow", 0].Value = wsData.timenow;
            tradingViewGridView.ClearSelection();

            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messagTextBox, "[구분]트레이딩뷰 신호수신");
            CommonFunction.WriteMessage(messagTextBox, "[거래소]" + wsData.exchange);
            CommonFunction.WriteMessage(messagTextBox, "[종목코드]" + wsData.ticker);
            CommonFunction.WriteMessage(messagTextBox, "[종목명]" + wsData.tickername);
            CommonFunction.WriteMessage(messagTextBox, "[주문가격]" + wsData.price);
            CommonFunction.WriteMessage(messagTextBox, "[주문구분]" + wsData.action);
            CommonFunction.WriteMessage(messagTextBox, "[접수시간]" + nowDate);
            CommonFunction.WriteMessage(messagTextBox, "[메시지]" + requestMsg);

            // Logging and the Telegram share happen before any validation, so unsupported,
            // malformed or ignored signals are still recorded and sent.
            string telegramMsg = "";
            telegramMsg += "[구분]트레이딩뷰 신호수신\n";
            telegramMsg += "[거래소]" + wsData.exchange + "\n";
            telegramMsg += "[종목코드]" + wsData.ticker + "\n";
            telegramMsg += "[종목명]" + wsData.tickername + "\n";
            telegramMsg += "[주문가격]" + wsData.price + "\n";
            telegramMsg += "[주문구분]" + wsData.action + "\n";
            telegramMsg += "[접수시간]" + nowDate + "\n";
            telegramMsg += "[메시지]" + requestMsg + "\n";
            sendTelegramMessage(telegramMsg);

            // With the delay option on, a "_DLY" suffix is removed before the exchange is compared
            // with Constants.MANGO_EXCHANGE. The exchange was uppercased above, so a lowercase
            // "_dly" in the payload also matches.
            if (!(delayBuyCheckBox.Checked ? wsData.exchange.Replace("_DLY", "") : wsData.exchange).Equals(Constants.MANGO_EXCHANGE))
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "[트레이딩뷰 주문] 지원하지 않는 거래소입니다: " + wsData.exchange);
                return;
            }

            // The checks run in this order: exchange, price, action, trading state, then the
            // per-direction auto-trade checkbox. Each failed check logs its reason and ends
            // processing.
            if (getTradingViewPrice(wsData) <= 0)
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, string.Format("[트레이딩뷰 주문]신호가 수신되었느나 주문가격(price) 값이 정확하지 않습니다.\r\n[{0}]", wsData.price));
                return;
            }

            if (wsData.action != "open" && wsData.action != "close")
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, string.Format("[트레이딩뷰 주문]신호가 수신되었느나 주문구분(action) 값이 정확하지 않습니다.(open,close)\r\n[{0}]", wsData.action));
                return;
            }

            if (!isTrading)
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "[트레이딩뷰 주문]신호가 수신되었으나 자동매매 실행중이 아닙니다.");
                return;
            }

            if (wsData.action.Equals("open"))
            {
                if (autoTradingBuyCheckBox.Checked)
                {
                    // The integer results of the order methods are not used here. Failures are
                    // reported inside those methods.
                    buyOrderTradingView(wsData);
                }
                else
                {
                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messagTextBox, string.Format("[트레이딩뷰 주문]매수 수신되었으나 트레이딩뷰 자동매수 설정이 아닙니다.\r\n[{0}]", wsData.tickername));
                }
            }
            else if (wsData.action.Equals("close"))
            {
                if (autoTradingSellCheckBox.Checked)
                {
                    sellOrderTradingView(wsData);
                }
                else
                {
                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messagTextBox, string.Format("[트레이딩뷰 주문]매도 수신되었으나 트레이딩뷰 자동매도 설정이 아닙니다.\r\n[{0}]", wsData.tickername));
                }
            }
        }

        // 트레이딩뷰 신호 가격은 정수 주문가격으로 변환합니다.
        private int getTradingViewPrice(TradingViewModel wsData)
        {
            // Returns 0 for a blank or unparsable price, and callers treat 0 or less as invalid.
            // Parsing uses the invariant culture, so "71250.6" always reads with a dot decimal
            // separator and rounds to 71251.
            if (string.IsNullOrWhiteSpace(wsData.price)) return 0;

            double price;
            if (!double.TryParse(wsData.price.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out price)) return 0;
            // Math.Round uses banker's rounding by default, so "100.5" becomes 100 and "101.5"
            // becomes 102.
            return (int)Math.Round(price);
        }

        // 트레이딩뷰 매수 옵션: 분할매수 한도와 횟수를 먼저 확인한 뒤 주문 경로를 라우팅합니다.
        private int buyOrderTradingView(TradingViewModel wsData)
        {
            int nRet;
            string sAccNo;
            string sCode;
            string skind;
            int nPrice;
            try
            {
                sCode = wsData.ticker;
                string sItemName = string.IsNullOrEmpty(wsData.tickername) ? sCode : wsData.tickername;
                nPrice = getTradingViewPrice(wsData);

                // Times are compared as HHmm integers. When start is later than end, the window
                // wraps past midnight: with start 2200, end 0300 and current time 0100, the second
                // test (100 <= 300) passes.
                int nStartTime = int.Parse(buyTimePicker1.Value.ToString("HHmm"));
                int nEndTime = int.Parse(buyTimePicker2.Value.ToString("HHmm"));
                int nCurTime = int.Parse(DateTime.Now.ToString("HHmm"));

                bool inTradeWindow = (nStartTime <= nEndTime)
                    ? (nStartTime <= nCurTime && nCurTime <= nEndTime)
                    : (nStartTime <= nCurTime || nCurTime <= nEndTime);

                if (!inTradeWindow)
                {
                    writeBuySkip("트레이딩뷰", sCode, sItemName, "매수시간이 아닙니다.[매수시간:" + nStartTime.ToString("0000") + "~" + nEndTime.ToString("0000") + "]");
                    return 1;
                }

                bool isDivideBuy = false;
                int nSplitCount = 0;
                // The default amount for a new position is the per-order amount shown in
                // onceAmountLabel, which setOnceAmount keeps up to date.
                int nBuyAmount = ToInt(onceAmountLabel.Text);
                int balanceRow = -1;

                // This only records the first holding row for the code. The outstanding-order
                // check runs next and rejects the signal before the holding rules are applied.
                for (int i = 0; i < stockDataGridView.RowCount; i++)
                {
                    if (sCode.Equals(stockDataGridView["잔고_종목코드", i].Value?.ToString() ?? ""))
                    {
                        balanceRow = i;
                        break;
                    }
                }

                for (int i = 0; i < outstandingDataGridView.RowCount; i++)
                {
                    if (sCode.Equals(outstandingDataGridView["미체결_종목코드", i].Value?.ToString() ?? ""))
                    {
                        writeBuySkip("트레이딩뷰", sCode, sItemName, "미체결 주문이 있는 종목입니다.");
                        return 1;
                    }
                }

                if (balanceRow >= 0)
                {
                    // A held stock can only be bought again as a split buy, and only when split
                    // buying is enabled.
                    if (!tvDivideCheckBox.Checked)
                    {
                        writeBuySkip("트레이딩뷰", sCode, sItemName, "이미 보유중인 종목입니다.(분할매수 미허용)");
                        return 1;
                    }

                    // For a split buy, the amount comes from tvCountNumericUpDown unless
                    // tvRadioButton1 is checked. In that case it is a percentage of the current
                    // purchase amount: 2,000,000 at 50 percent gives 1,000,000.
                    decimal itemBuyAmount = ToLong(stockDataGridView["잔고_매입금액", balanceRow].Value);
                    nSplitCount = ToInt(stockDataGridView["잔고_트레이딩뷰매수횟수", balanceRow].Value);
                    nBuyAmount = (int)tvCountNumericUpDown.Value;

                    if (tvRadioButton1.Checked)
                    {
                        nBuyAmount = (int)(itemBuyAmount * (tvPercentNumericUpDown.Value * 0.01M));
                    }

                    // The maximum-amount limit is checked against the purchase amount before this
                    // buy. A holding exactly at the limit can therefore still add one more split
                    // buy.
                    if (tvMaxCheckBox.Checked && itemBuyAmount > tvMaxNumericUpDown.Value)
                    {
                        writeBuySkip("트레이딩뷰", sCode, sItemName, "트레이딩뷰 분할매수 최대한도를 초과 하였습니다.[매입금액:" + string.Format("{0:N0}", itemBuyAmount) + "][최대한도:" + string.Format("{0:N0}", tvMaxNumericUpDown.Value) + "]");
                        return 1;
                    }

                    // The count limit allows a buy only while the stored count is below the
                    // maximum. With a maximum of 3, a stored count of 2 proceeds and becomes 3,
                    // and a count of 3 is skipped.
                    if (tvMaxCountCheckBox.Checked && nSplitCount >= (int)tvMaxCountNumericUpDown.Value)
                    {
                        writeBuySkip("트레이딩뷰", sCode, sItemName, "트레이딩뷰 분할매수 최대횟수를 초과 하였습니다.[매수횟수:" + nSplitCount + "][최대횟수:" + (int)tvMaxCountNumericUpDown.Value + "]");
                        return 1;
                    }

                    nSplitCount++;
                    isDivideBuy = true;
                }
                else
                {
                    // The no-rebuy option consults tvBuyItemList, so it only blocks codes that a
                    // TradingView buy in this list has already ordered. Codes bought through other
                    // paths are not blocked.
                    if (tvReBuyCheckBox.Checked && tvBuyItemList.Exists(o => sCode.Equals(o.itemCode)))
                    {
                        writeBuySkip("트레이딩뷰", sCode, sItemName, "당일 매수했던 종목입니다.(매도후 재매수 안함 설정)");
                        return 1;
                    }

                    // The maximum number of holdings counts all grid rows, including the one this
                    // new buy would add.
                    if (stockDataGridView.RowCount >= (int)totalCountNumericUpDown.Value)
                    {
                        writeBuySkip("트레이딩뷰", sCode, sItemName, "최대종목수를 초과 하였습니다.[최대종목수:" + (int)totalCountNumericUpDown.Value + "][보유종목수:" + stockDataGridView.RowCount + "]");
                        return 1;
                    }
                }

                // This check runs even in one-share mode, so a zero amount blocks the order
                // although the quantity would be fixed at 1.
                if (nBuyAmount <= 0 || nPrice <= 0)
                {
                    writeBuySkip("트레이딩뷰", sCode, sItemName, "매수금액 또는 주문가격이 0 입니다.[매수금액:" + string.Format("{0:N0}", nBuyAmount) + "][주문가격:" + string.Format("{0:N0}", nPrice) + "]");
                    return 1;
                }

                // The quantity uses integer division and drops any remainder: 1,000,000 / 71,251
                // gives 14 shares, which is 997,514 in total.
                int nQty = oneBuyCheckBox.Checked ? 1 : nBuyAmount / nPrice;
                if (nQty <= 0)
                {
                    writeBuySkip("트레이딩뷰", sCode, sItemName, "매수금액이 주문가격보다 작아 주문하지 않습니다.[매수금액:" + string.Format("{0:N0}", nBuyAmount) + "][주문가격:" + string.Format("{0:N0}", nPrice) + "]");
                    return 1;
                }

                sAccNo = accountLabel.Text;
                // The order kind is the first two characters of the combo box text. Text shorter
                // than two characters throws, and the exception is handled by the catch block
                // below.
                skind = optionBuyComboBox.Text.Substring(0, 2);
                int orderPrice = nPrice;

                // Kind "03" sends price 0, kind "00" sends a price adjusted by getLimitOrderPrice
                // with the configured tick offset, and any other kind sends the signal price
                // unchanged.
                if ("03".Equals(skind))
                {
                    orderPrice = 0;
                }
                else if ("00".Equals(skind))
                {
                    orderPrice = getLimitOrderPrice(sCode, nPrice, (int)buyHogaNumericUpDown.Value); // 트레이딩뷰 호가 보정 지정가 주문
                }

                nRet = openApi.SendOrder("주식주문", sAccNo, 1, sCode, nQty, orderPrice, skind, "");
                CommonFunction.WriteLog("order", "[트레이딩뷰 매수주문] 결과=" + nRet + " [" + sCode + "][" + sItemName + "][수량:" + nQty + "][가격:" + orderPrice + "][구분:" + (isDivideBuy ? "분할매수" : "신규매수") + "]");

                if (nRet == 0)
                {
                    insertAutoDataGridView(isDivideBuy ? "매수주문(트레이딩뷰분할)" : "매수주문(트레이딩뷰)", sCode, sItemName, orderPrice, nQty);
                    DAY_BUY_COUNT++;

                    // The code is removed before it is added, so each list keeps at most one entry
                    // per code.
                    removeBuyItemList(sCode, sItemName);
                    buyItemList.Add(new ItemInfo(sCode, sItemName));

                    tvBuyItemList.RemoveAll(o => sCode.Equals(o.itemCode));
                    tvBuyItemList.Add(new ItemInfo(sCode, sItemName));

                    // Only a split buy updates the holding row and the persisted order record. A
                    // new position has no row yet to update.
                    if (isDivideBuy)
                    {
                        stockDataGridView["잔고_트레이딩뷰매수횟수", balanceRow].Value = nSplitCount.ToString();
                        stockDataGridView["잔고_구분", balanceRow].Value = "트레이딩뷰분할매수";

                        // The order record is matched on both code and account, so holdings of the
                        // same code in other accounts are left alone.
                        OrderModel orderModel = Common.orderList.Find(o => sCode.Equals(o.종목코드) && accountLabel.Text.Equals(o.계좌));
                        if (orderModel != null)
                        {
                            orderModel.구분 = "트레이딩뷰분할매수";
                            orderModel.트레이딩뷰매수횟수 = nSplitCount.ToString();
                        }
                        saveOrder();
                    }
                }
                else
                {
                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messagTextBox, "자동주문 매수주문이 실패하였습니다.");
                    CommonFunction.WriteMessage(messagTextBox, "[트레이딩뷰 매수요청 실패][" + sCode + "][" + sItemName + "][" + nRet + "]");
                }

                return nRet;
            }
            catch (Exception ex)
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, string.Format("[트레이딩뷰 주문]오류가 발생하였습니다.\r\n[{0}]", ex.Message));
                return 1;
            }
        }

        // 트레이딩뷰 매도 옵션: 보류/제외 검사, 지정 단가/시장가/지정가 주문.
        private int sellOrderTradingView(TradingViewModel wsData)
        {
            // Returns 1 for a block, a missing holding or an exception, and otherwise returns
            // SendOrder's result.
            try
            {
                string sCode = wsData.ticker;
                string sItemName = string.IsNullOrEmpty(wsData.tickername) ? sCode : wsData.tickername;

                for (int i = 0; i < stockDataGridView.RowCount; i++)
                {
                    if (sCode.Equals(stockDataGridView["잔고_종목코드", i].Value?.ToString() ?? ""))
                    {
                        // The exclude flag is checked first, so an excluded stock is never sold by
                        // a signal, whatever the hold time.
                        if (Convert.ToBoolean(stockDataGridView["잔고_매도제외", i].Value))
                        {
                            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                            CommonFunction.WriteMessage(messagTextBox, "[트레이딩뷰 주문]매도제외 종목입니다.[" + sItemName + "]");
                            return 1;
                        }

                        if (delaySellCheckBox.Checked)
                        {
                            // Colons are removed from the hold time and it is compared with the
                            // current HHmmss as integers. With "09:30:00", giving 93000, a signal
                            // at 09:15:00 (91500) is held. A "-" or empty value means no hold.
                            string delayTime = (stockDataGridView["잔고_매도보류", i].Value?.ToString() ?? "").Replace(":", "");
                            if (!"-".Equals(delayTime) && !string.IsNullOrEmpty(delayTime))
                            {
                                if (ToInt(DateTime.Now.ToString("HHmmss")) < ToInt(delayTime))
                                {
                                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                                    CommonFunction.WriteMessage(messagTextBox, "[트레이딩뷰 주문]매도보류 시간입니다.[" + sItemName + "]");
                                    return 1;
                                }
                            }
                        }

                        // The whole sellable quantity is sold in one order, and partial closes are
                        // not supported. Zero sellable means an earlier sell is still pending.
                        int sellAbleQty = ToInt(stockDataGridView["잔고_가능수량", i].Value);
                        if (sellAbleQty <= 0)
                        {
                            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                            CommonFunction.WriteMessage(messagTextBox, "[트레이딩뷰 주문]매도 가능수량이 없습니다.(매도주문 진행중)[" + sItemName + "]");
                            return 1;
                        }

                        string sAccNo = accountLabel.Text;
                        string skind = optionSellComboBox.Text.Substring(0, 2);

                        int sellOrderPrice = getTradingViewPrice(wsData);
                        if ("03".Equals(skind))
                        {
                            sellOrderPrice = 0;
                        }
                        else if ("00".Equals(skind))
                        {
                            sellOrderPrice = getLimitOrderPrice(sCode, sellOrderPrice, (int)sellHogaNumericUpDown.Value); // 트레이딩뷰 호가 보정 지정가 주문
                        }

                        // The order price follows the same kind rules as the buy path, using the
                        // sell combo box and the sell tick offset.
                        int nRet = openApi.SendOrder("매도주문", sAccNo, 2, sCode, sellAbleQty, sellOrderPrice, skind, "");
                        if (nRet == 0)
                        {
                            OrderModel orderModel = Common.orderList.Find(o => sCode.Equals(o.종목코드) && sAccNo.Equals(o.계좌));
                            // The sellable quantity is set to zero in both the order record and
                            // the grid. A repeated close signal for the same row then stops at the
                            // zero-quantity check instead of sending a second order.
                            if (orderModel != null) orderModel.매매가능수량 = "0";

                            stockDataGridView["잔고_가능수량", i].Value = "0";
                            stockDataGridView["잔고_구분", i].Value = "트레이딩뷰청산";
                            insertAutoDataGridView("매도주문(트레이딩뷰)", sCode, sItemName, sellOrderPrice, sellAbleQty);
                        }
                        else
                        {
                            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                            CommonFunction.WriteMessage(messagTextBox, "자동주문 매도주문이 실패하였습니다.");
                            CommonFunction.WriteMessage(messagTextBox, "[트레이딩뷰 매도요청 실패][" + sCode + "][" + sItemName + "][" + nRet + "]");
                        }

                        // Only the first grid row that matches the code is used.
                        return nRet;
                    }
                }

                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "[트레이딩뷰 주문]매도신호 수신하였으나 보유종목이 아닙니다.[" + sCode + "][" + sItemName + "]");
                return 1;
            }
            catch (Exception ex)
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, string.Format("[트레이딩뷰 주문]오류가 발생하였습니다.\r\n[{0}]", ex.Message));
                return 1;
            }
        }

        // 트레이딩뷰 컨트롤 설정 로드.
        private void loadTradingViewConfig(ConfigModel config)
        {
            // A null setting leaves the control's current value. A conversion error ends the try
            // block, so every setting after the failing one stays unloaded.
            try
            {
                if (config.autoTradingBuyCheckBox != null) autoTradingBuyCheckBox.Checked = Convert.ToBoolean(config.autoTradingBuyCheckBox);
                if (config.autoTradingSellCheckBox != null) autoTradingSellCheckBox.Checked = Convert.ToBoolean(config.autoTradingSellCheckBox);
                if (config.delayBuyCheckBox != null) delayBuyCheckBox.Checked = Convert.ToBoolean(config.delayBuyCheckBox);
                if (config.tvDivideCheckBox != null) tvDivideCheckBox.Checked = Convert.ToBoolean(config.tvDivideCheckBox);
                if (config.tvRadioButton1 != null) tvRadioButton1.Checked = Convert.ToBoolean(config.tvRadioButton1);
                if (config.tvRadioButton2 != null) tvRadioButton2.Checked = Convert.ToBoolean(config.tvRadioButton2);
                if (config.tvMaxCheckBox != null) tvMaxCheckBox.Checked = Convert.ToBoolean(config.tvMaxCheckBox);
                if (config.tvMaxCountCheckBox != null) tvMaxCountCheckBox.Checked = Convert.ToBoolean(config.tvMaxCountCheckBox);
                if (config.tvReBuyCheckBox != null) tvReBuyCheckBox.Checked = Convert.ToBoolean(config.tvReBuyCheckBox);

                // The numeric settings are stored as strings and applied through setNumericValue,
                // so out-of-range values are clamped instead of throwing.
                setNumericValue(tvPercentNumericUpDown, config.tvPercentNumericUpDown);
                setNumericValue(tvCountNumericUpDown, config.tvCountNumericUpDown);
                setNumericValue(tvMaxNumericUpDown, config.tvMaxNumericUpDown);
                setNumericValue(tvMaxCountNumericUpDown, config.tvMaxCountNumericUpDown);
            }
            catch (Exception ex)
            {
                Console.WriteLine("loadTradingViewConfig 오류: " + ex.Message);
            }
        }

        // Numeric 범위 내로 저장된 설정값 설정.
        private void setNumericValue(NumericUpDown control, string value)
        {
            // Blank or unparsable text leaves the control unchanged. A parsed value is clamped to
            // the control's range: "150" on a control with maximum 100 sets 100. Assigning a value
            // outside the range would otherwise throw.
            if (string.IsNullOrWhiteSpace(value)) return;

            decimal parsedValue;
            if (!decimal.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out parsedValue)) return;
            control.Value = Math.Max(control.Minimum, Math.Min(control.Maximum, parsedValue));
        }

        /// <summary>
        /// Posts the key form to the validation URL with a 5-second timeout and stores the parsed
        /// member in USER_MEMBER. On result "0000" it fills the period labels and may auto-start;
        /// any other result locks the trading buttons. A network failure, timeout or parse error
        /// shows the disconnected status.
        /// </summary>
        private async void requestGetApproveKeyValid(HttpContent sendData)
        {
            updateMangoStatus("connecting");
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5); // 타임아웃 설정
                    HttpResponseMessage responseMessage = await httpClient.PostAsync(Constants.GET_APPROVE_KEY_VALID_URL, sendData);
                    using (HttpContent content = responseMessage.Content)
                    {
                        string dataStr = await content.ReadAsStringAsync();
                        Console.Out.WriteLine("requestUserInfo=========" + dataStr);
                        USER_MEMBER = JsonConvert.DeserializeObject<MemberModel>(dataStr);

                        if ("0000".Equals(USER_MEMBER.resultCode) == true)
                        {
                            // Buttons are enabled only when trading is not running, so a
                            // re-validation during trading does not re-enable Start.
                            if (!isTrading)
                            {
                                loginButton.Enabled = true;
                                requestButton.Enabled = true;
                                startButton.Enabled = true;
                                allSellStockButton.Enabled = true;
                            }

                            periodStartLabel.Text = USER_MEMBER.startDate;
                            periodEndLabel.Text = USER_MEMBER.endDate;
                            periodTermLabel.Text = USER_MEMBER.remainDays;
                            periodApproveLabel.Text = USER_MEMBER.approveYnName;
                            approveDescLabel.Text = USER_MEMBER.approveDesc;

                            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                            CommonFunction.WriteMessage(messagTextBox, "[프로그램 인증완료] 정상적인 망고트레이딩 인증키 입니다.");
                            updateMangoStatus("connected");

                            // Auto-start logs in first if needed. Starting from here happens only
                            // when already logged in, because after a fresh login the
                            // CONNECT_SUCCESS handler is where startCondition runs.
                            if (autoStartCheckBox.Checked && !Common.isLogin)
                            {
                                loginExchange();
                            }
                            else if (autoStartCheckBox.Checked && !isTrading)
                            {
                                startCondition();
                            }
                        }
                        else
                        {
                            loginButton.Enabled = false;
                            requestButton.Enabled = false;
                            startButton.Enabled = false;
                            stopButton.Enabled = false;
                            // isTrading is cleared at the same point the buttons are disabled, so
                            // later signals are rejected at the trading-state check.
                            isTrading = false;
                            allSellStockButton.Enabled = false;

                            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                            CommonFunction.WriteMessage(messagTextBox, "망고트레이딩 인증키가 유효하지 않습니다.");
                            CommonFunction.WriteMessage(messagTextBox, "인증키를 등록하시거나 서비스 연장신청 하시기 바랍니다.");
                            updateMangoStatus("invalid");
                            // The tab switch and dialog are queued so the modal box runs after
                            // this handler finishes its status update.
                            this.BeginInvoke(new Action(() =>
                            {
                                tabControl3.SelectedTab = 인증키등록;
                                MessageBox.Show(this, "망고트레이딩 인증키가 유효하지 않습니다.\r\n인증키를 등록하시거나 서비스 연장신청 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, string.Format("서버접속 오류가 발생하였습니다.\r\n[{0}]", ex.Message));
                updateMangoStatus("disconnected");
            }
        }

        /// <summary>
        /// Sends a GET request and writes only the response content headers to the console. It is
        /// async void, so callers cannot await it or catch its errors.
        /// </summary>
        private static async void GetRequest(string url)
        {
            using (HttpClient httpClient = new HttpClient())
            using (HttpResponseMessage rm = await httpClient.GetAsync(url))
            using (HttpContent content = rm.Content)
            {
                Console.WriteLine(content.Headers);
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
        }

        private void MainForm_Activated(object sender, EventArgs e)
        {
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            // The handler unsubscribes before doing its work, so the version checks run once, on
            // the first idle after startup.
            Application.Idle -= Application_Idle;

            successVersionCheck();
            checkVersionOnStartup();
        }

        // 시작 시 버전 확인해서 라벨 보여주는 메소드
        private async void checkVersionOnStartup()
        {
            try
            {
                // The server compares programId and appVersion for the WINDOW app type. A
                // versionCheck of "N" together with result "0000" triggers the update notice.
                HttpContent sendData = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("programId", Constants.PROGRAM_ID),
                new KeyValuePair<string, string>("appVersion", Constants.APP_VERSION),
                new KeyValuePair<string, string>("appType", "WINDOW")
                });

                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5); // 타임아웃 설정
                    HttpResponseMessage responseMessage = await httpClient.PostAsync(Constants.CHECK_APP_VERSION_URL, sendData);
                    using (HttpContent content = responseMessage.Content)
                    {
                        string dataStr = await content.ReadAsStringAsync();
                        SystemInfo systemInfo = new SystemInfo(dataStr);

                        if ("0000".Equals(systemInfo.resultCode) && "N".Equals(systemInfo.versionCheck))
                        {
                            string latestVersion = systemInfo.appVersion;
                            // The notice text is stored in _updateNotice and shown through
                            // updateConnectionStatus, and the update button is restyled to stand
                            // out.
                            _updateNotice = ("   ★ 새버전 v_" + latestVersion + " 업데이트 가능");

                            updateButton.Text = "★ 업데이트";
                            updateButton.BackColor = Color.FromArgb(195, 210, 222);

                            updateConnectionStatus();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Mode 1 shows the fixed amount. Mode 2 shows a percentage of the asset value in
        /// amountLabel4: 10,000,000 at 10 percent gives 1,000,000. The result is formatted with
        /// thousands separators, and buyOrderTradingView reads it back from onceAmountLabel.
        /// </summary>
        private void setOnceAmount()
        {
            if (buyTypeRadioButton1.Checked)
            {
                onceAmountNumericUpDown.Enabled = true;
                onceRateAmountNumericUpDown.Enabled = false;

                onceAmountLabel.Text = string.Format("{0:N0}", (long)onceAmountNumericUpDown.Value).Trim();
            }
            else if (buyTypeRadioButton2.Checked)
            {
                onceAmountNumericUpDown.Enabled = false;
                onceRateAmountNumericUpDown.Enabled = true;

                // Both the asset value and the result are int, so amounts above int.MaxValue
                // cannot be represented here.
                int assetAmount = ToInt(amountLabel4.Text);
                int rate = (int)onceRateAmountNumericUpDown.Value;
                int orderAmount = (int)(assetAmount * (rate * 0.01));

                onceAmountLabel.Text = string.Format("{0:N0}", orderAmount).Trim();
            }
        }

        public void buyTypeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            var button = sender as RadioButton;
            // CheckedChanged fires for the button being cleared as well as the one being set, so
            // this guard makes setOnceAmount run once per switch.
            if (!button.Checked) return; // 체크된 라디오버튼만 실행

            setOnceAmount();
        }

        private void onceRateAmountNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            // A rate change recomputes the displayed amount immediately, but only the percentage
            // mode uses this value.
            setOnceAmount();
        }

        private void toolTipShowCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Toggling Active turns every tooltip registered on toolTip1 on or off together.
            if (toolTipShowCheckBox.Checked)
            {
                toolTip1.Active = true;
            }
            else
            {
                toolTip1.Active = false;
            }
        }
    }

}
