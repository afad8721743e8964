/*
 * Sell-side and housekeeping handlers for the trading form, all acting on the form's grids,
 * controls and shared fields. Sell paths read holdings from stockDataGridView, pick a price from
 * the sell-option combo prefix ("03" sends 0, "00" asks getLimitOrderPrice), send through openApi,
 * and then log each accepted order with insertAutoDataGridView. allSellStock hands every type
 * other than 전체종목매도 to dayLiquidateStockAsync, which cancels outstanding orders before selling.
 * daySellStop recomputes profit totals and can start that liquidation once. Telegram notices and
 * the websocket connect/disconnect pair run alongside, and the pair shares _authKeyMutex.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Management;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Net.WebSockets;
using System.Diagnostics;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace TelviDex
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Empty handler; clicking stock grid cells does nothing here.
        /// </summary>
        private void stockDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void buyResetButton_Click(object sender, EventArgs e)
        {
            // Clearing buyItemList and tvBuyItemList lets codes that were already traded be bought
            // again on their next entry, as the log lines tell the user; the grids are cleared
            // only for display.
            buyItemList.Clear();
            conditionItemDataGridView.Rows.Clear();
            conditionISellDataGridView.Rows.Clear();
            tvBuyItemList.Clear();
            tradingViewGridView.Rows.Clear();
            autoDataGridView.Rows.Clear();
            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messagTextBox, "자동매수/매도 한 종목이 리셋 되었습니다.");
            CommonFunction.WriteMessage(messagTextBox, "매수조건식 목록과 매도조건식 목록과 트레이딩뷰 목록과 자동매매 내역이 리셋 되었습니다.");
            CommonFunction.WriteMessage(messagTextBox, "이제부터 종목 편입시 재매수 됩니다.");
        }


        private void autoStartCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // isFirstAuto swallows exactly one change event without saving or logging; every later
            // toggle saves the config, whether it checks or unchecks the box.
            if (isFirstAuto)
            {
                isFirstAuto = false;
                return;
            }

            // Only checking the box is logged, but unchecking still falls through to saveConfig.
            if (autoStartCheckBox.Checked)
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "자동시작 설정이 완료 되었습니다.");
                CommonFunction.WriteMessage(messagTextBox, "시스템 시작시 자동으로 매매를 시작합니다.");
            }

            saveConfig();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Console.WriteLine("윈도우 닫아요:");
        }

        private void tabControl1_Selected(object sender, TabControlEventArgs e)
        {
            Console.WriteLine("인덱스 클릭:" + e.TabPageIndex.ToString());
            // Each of the first three tabs refreshes its own data when selected: 0 the account, 1
            // unfilled orders, 2 today's realized profit; other tab indexes send no request.
            switch (e.TabPageIndex)
            {
                case 0:
                    requestAccount();
                    break;
                case 1:
                    requestUnfilledOrders();
                    break;
                case 2:
                    requestTodayRealizedProfit();
                    break;

            }
        }

        private void exitButton_Click(object sender, EventArgs e)
        {
            // CenterWinDialog wraps the MessageBox so the confirmation appears over this form.
            using (new CenterWinDialog(this))
            {
                if (MessageBox.Show("자동매매 프로그램을 종료하시겠습니까?", "프로그램 종료", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    Console.WriteLine("종료버튼클릭:");
                    // Application.Exit is used when a message loop is running; otherwise the
                    // process is ended with exit code 1.
                    if (Application.MessageLoop == true)
                        Application.Exit();
                    else
                        Environment.Exit(1);
                    sendTelegramMessage("자동매매 프로그램이 종료되었습니다.");
                }
            }
        }

        private void buyTimeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Checking the box fixes the buy window to 09:00–20:00 and locks both pickers;
            // unchecking only unlocks them and keeps whatever times they hold.
            if (buyTimeCheckBox.Checked)
            {
                buyTimePicker1.Value = new DateTime(2010, 1, 1, 9, 00, 00);

                buyTimePicker2.Value = new DateTime(2010, 1, 1, 20, 00, 00);

                buyTimePicker1.Enabled = false;
                buyTimePicker2.Enabled = false;
            }
            else
            {
                buyTimePicker1.Enabled = true;
                buyTimePicker2.Enabled = true;
            }
        }

        private void divideCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Redraws the display so it reflects the divide option.
            setAllDisplay();
        }

        /// <summary>
        /// Sells nQty of one code at the form's chosen price type, and on acceptance lowers that
        /// row's sellable quantity and logs the order; sellType is only a label for the log.
        /// </summary>
        private void sellStock(string stockCode, int nowPrice, int nQty, string sellType)
        {

            string stockName = openApi.GetMasterCodeName(stockCode);
            string accNo = accountLabel.Text;
            int nPrice = nowPrice;

            // The first two characters of the combo text are the price-type code sent to
            // SendOrder; the combo text must be at least two characters long or Substring throws.
            string sHogaGb = optionSellComboBox.Text.Substring(0, 2);

            // A zero or negative quantity returns before any order is sent.
            if (nQty <= 0) return;

            if ("03".Equals(sHogaGb))
            {
                nPrice = 0;
            }
            else if ("00".Equals(sHogaGb))
            {
                // The limit price is derived from the current price and the tick offset in
                // sellHogaNumericUpDown.
                nPrice = getLimitOrderPrice(stockCode, nPrice, (int)sellHogaNumericUpDown.Value);
            }

            // Order type 2 with request name 매도주문 is the sell order; a return of 0 means the API
            // accepted the request, not that it was filled.
            int ret = openApi.SendOrder("매도주문", accNo, 2, stockCode, nQty, nPrice, sHogaGb, "");

            if (ret == 0)
            {
                // Only the first row whose code matches is updated, e.g. sellable 100 and nQty 30
                // leaves "70" formatted with thousands separators.
                for (int i = 0; i < stockDataGridView.RowCount; i++)
                {
                    if (stockDataGridView["잔고_종목코드", i].Value.ToString().Equals(stockCode))
                    {
                        int posCount = ToInt(stockDataGridView["잔고_가능수량", i].Value);
                        stockDataGridView["잔고_가능수량", i].Value = string.Format("{0:N0}", (posCount - nQty));
                        break;
                    }
                }

                insertAutoDataGridView("매도주문(" + sellType + ")", stockCode, stockName, nPrice, nQty);
            }
            else
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "자동주문 매도주문이 실패하였습니다.");
                CommonFunction.WriteMessage(messagTextBox, "[자동주문 매도요청 실패][" + stockCode + "][" + stockName + "][" + ret + "]");
            }


        }

        /// <summary>
        /// async void, so callers cannot await it; two back-to-back calls run independently and
        /// their delivery order is not enforced.
        /// </summary>
        private async void sendTelegramMessage(string message)
        {
            try
            {
                string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // Every message is prefixed with a local timestamp line before sending.
                message = "[" + now + "]\n" + message;

                if (telegramCheckBox.Checked)
                {
                    // Sending needs the telegram checkbox plus a non-empty token and chat id;
                    // otherwise the call does nothing and logs nothing.
                    if (!string.IsNullOrEmpty(_tokenValue) && !string.IsNullOrEmpty(_chatIdValue))
                    {
                        var param = new List<KeyValuePair<string, string>>()
                        {
                            new KeyValuePair<string, string>("chat_id", _chatIdValue),
                            new KeyValuePair<string, string>("text", message),
                        };

                        var urlContent = new FormUrlEncodedContent(param);
                        // The URL is the base constant followed by the bot token and the
                        // sendMessage method, posted as form-encoded chat_id and text.
                        string url = Constants.TELEGRAM_URL + _tokenValue + "/sendMessage";

                        using (HttpClient client = new HttpClient())
                        {
                            // A 5-second timeout bounds each post; a timeout or network error
                            // surfaces as an exception and reaches the outer catch.
                            client.Timeout = TimeSpan.FromSeconds(5);
                            using (HttpResponseMessage response = await client.PostAsync(url, urlContent))
                            using (HttpContent content = response.Content)
                            {
                                try
                                {
                                    string jsonStr = await content.ReadAsStringAsync();

                                    SystemInfo sysInfo = new SystemInfo(jsonStr);
                                    // The response body is parsed by SystemInfo, and any ok value
                                    // other than the string "True" is logged as a failed send.
                                    if (!"True".Equals(sysInfo.ok))
                                    {
                                        CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                                        CommonFunction.WriteMessage(messagTextBox, "텔레그램 메시지 전송에 실패하였습니다.");
                                    }
                                }
                                catch (Exception e)
                                {
                                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                                    CommonFunction.WriteMessage(messagTextBox, string.Format("텔레그램 전송중 오류가 발생하였습니다.\r\n[{0}]", e.Message));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches errors before or during the post itself, such as building the request or
                // a timeout.
                CommonFunction.WriteMessage(messagTextBox, string.Format("텔레그램 전송중 오류가 발생하였습니다.\r\n[{0}]", ex.Message));
            }
        }

        private void waterCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Redraws the display so it reflects the water option.
            setAllDisplay();
        }

        private void label18_Click(object sender, EventArgs e) { }

        private void useOnecAmoutCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // When the single-amount option is checked, the seven per-condition amount inputs are
            // disabled; unchecking re-enables all seven.
            if (useOnecAmoutCheckBox.Checked)
            {
                buyCondAmountNumericUpDown.Enabled = false;
                buyCondAmountNumericUpDown2.Enabled = false;
                buyCondAmountNumericUpDown3.Enabled = false;
                buyCondAmountNumericUpDown4.Enabled = false;
                buyCondAmountNumericUpDown5.Enabled = false;
                buyCondAmountNumericUpDown6.Enabled = false;
                buyCondAmountNumericUpDown7.Enabled = false;
            }
            else
            {
                buyCondAmountNumericUpDown.Enabled = true;
                buyCondAmountNumericUpDown2.Enabled = true;
                buyCondAmountNumericUpDown3.Enabled = true;
                buyCondAmountNumericUpDown4.Enabled = true;
                buyCondAmountNumericUpDown5.Enabled = true;
                buyCondAmountNumericUpDown6.Enabled = true;
                buyCondAmountNumericUpDown7.Enabled = true;
            }
        }

        private void sellRateAllCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Same pattern for the three per-condition sell-rate inputs.
            if (sellRateAllCheckBox.Checked)
            {
                sellCondRateNumericUpDown.Enabled = false;
                sellCondRateNumericUpDown2.Enabled = false;
                sellCondRateNumericUpDown3.Enabled = false;
            }
            else
            {
                sellCondRateNumericUpDown.Enabled = true;
                sellCondRateNumericUpDown2.Enabled = true;
                sellCondRateNumericUpDown3.Enabled = true;
            }
        }

        private void helpMenuItem_Click(object sender, EventArgs e)
        {
            //해당 폼의 정중앙에 표시 되도록 하기.
            int xPos = this.Location.X;
            int yPos = this.Location.Y;
            int containerWidth = this.Size.Width;
            int containerHeight = this.Size.Height;

            // A new help window is created on every click and stored in helpForm.
            helpForm = new HelpForm();
            // Manual start position is required, or the Location set below would be ignored.
            helpForm.StartPosition = FormStartPosition.Manual;

            int itemWidth = helpForm.Size.Width;
            int itemHeight = helpForm.Size.Height;

            helpForm.Location = new Point(xPos + containerWidth / 2 - itemWidth / 2,
                                yPos + containerHeight / 2 - itemHeight / 2);

            helpForm.Show();
        }

        private void ImportConfigMenuItem_Click(object sender, EventArgs e)
        {

            // Importing settings is refused while trading is running.
            if (isTrading)
            {
                using (new CenterWinDialog(this))
                {
                    MessageBox.Show("자동매매 실행중에는 설정을 가져올 수 없습니다.\n자동매매 중지 후 사용하세요.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return;
            }



            using (ImportConfigForm importConfigForm = new ImportConfigForm(this))
            {
                // Shown modally with this form as owner, so the main form is blocked until the
                // import dialog closes.
                importConfigForm.ShowDialog(this);
            }
            return;
        }

        private void MangoScheduleMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // 망고스케줄 프로그램이 실행중이면 강종하기..
                Process[] scheduleProcesses = Process.GetProcessesByName("MangoSchedule");
                // A running instance of the schedule program is killed by image name with taskkill
                // /F, followed by a 1-second pause before a new one is started from the program
                // directory.
                if (scheduleProcesses.Length > 0)
                {
                    Process.Start("taskkill", "/F /IM " + Constants.MANGO_SCHEDULE_PROGRAM_NAME);
                    Thread.Sleep(1000);
                }

                Process.Start(m_programDirectory + "\\" + Constants.MANGO_SCHEDULE_PROGRAM_NAME);
            }
            catch (Exception ex)
            {
                using (new CenterWinDialog(this))
                {
                    // Any failure, whether finding, killing or starting the process, lands here
                    // and is shown as an error dialog.
                    MessageBox.Show("망고스케줄 프로그램을 시작 하실 수 없습니다." + "\n" + ex.Message, "",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return;
            }
        }

        // 전량 매도 (수동 보유종목 포함)
        private void allSellStock(string sellType)
        {
            // Any sellType other than 전체종목매도 goes to the async liquidation path; it is started
            // without being awaited, so this method returns immediately.
            if (!"전체종목매도".Equals(sellType))   // 장마감청산 or 당일손실청산 or 당일이익청산
            {
                dayLiquidateStockAsync(sellType);
                return;
            }

            // cnt counts orders actually sent and drives the throttle below.
            int cnt = 0;
            for (int i = 0; i < stockDataGridView.RowCount; i++)
            {
                string accNo = accountLabel.Text;
                string stockCode = stockDataGridView["잔고_종목코드", i].Value.ToString();
                string stockName = stockDataGridView["잔고_종목명", i].Value.ToString();
                // This path sells from the sellable quantity (잔고_가능수량), not the held quantity.
                int nQty = ToInt(stockDataGridView["잔고_가능수량", i].Value);
                int nPrice = ToInt(stockDataGridView["잔고_현재가", i].Value);

                string sHogaGb = optionSellComboBox.Text.Substring(0, 2);

                // 매도제외가 체크되어 있지 않은 종목만 매도하기
                if (!Convert.ToBoolean(stockDataGridView["잔고_매도제외", i].Value))
                {
                    if ("전체종목매도".Equals(sellType))
                    {
                        // With a percentage below 100 the quantity is truncated, e.g. 37 sellable
                        // at 50% gives (int)18.5 = 18 shares.
                        double percentSellQty = (double)allSellNumericUpDown.Value;

                        if (percentSellQty != 100)
                        {
                            nQty = (int)(ToDouble(stockDataGridView["잔고_가능수량", i].Value) * (percentSellQty * 0.01));
                        }
                    }

                    if ("03".Equals(sHogaGb))
                    {
                        nPrice = 0;
                    }
                    else if ("00".Equals(sHogaGb))
                    {
                        nPrice = getLimitOrderPrice(stockCode, nPrice, (int)sellHogaNumericUpDown.Value);
                    }

                    // Before the 6th, 11th, 16th... order an extra 1.2 s pause is added on top of
                    // the 1 s pause after every order.
                    if (cnt % 5 == 0 && cnt != 0)
                    {
                        Thread.Sleep(1200);
                    }
                    int ret = openApi.SendOrder("매도주문", accNo, 2, stockCode, nQty, nPrice, sHogaGb, "");
                    cnt++;
                    if (ret == 0)
                    {
                        // On success the sellable column keeps what a partial percentage sale
                        // leaves.
                        stockDataGridView["잔고_가능수량", i].Value = string.Format("{0:N0}", ToInt(stockDataGridView["잔고_가능수량", i].Value) - nQty);
                        insertAutoDataGridView("매도주문(" + sellType + ")", stockCode, stockName, nPrice, nQty);
                    }
                    else
                    {
                        CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(messagTextBox, "자동주문 매수주문이 실패하였습니다.");
                        CommonFunction.WriteMessage(messagTextBox, "[자동주문 매도요청 실패][" + stockCode + "][" + stockName + "][" + ret + "]");
                    }

                    // The thread sleeps after every order sent, whether it succeeded or failed.
                    Thread.Sleep(1000);
                }
            }
        }

        // 보유종목 전체 비동기 매도용 필드
        private volatile bool isDayLiquidating = false;

        // [장마감청산/당일손실청산/당일이익청산]
        // 미체결 주문 전체취소 → 취소 실패한 매도 미체결분 차감 → 잔고 전체 매도
        private async Task dayLiquidateStockAsync(string sellType)
        {
            // isDayLiquidating makes overlapping calls return at once; the finally block clears it
            // even if an exception is thrown.
            if (isDayLiquidating) return;
            isDayLiquidating = true;
            try
            {
                string sAccNo = accountLabel.Text;
                string sHogaGb = optionSellComboBox.Text.Substring(0, 2);

                // 이후 재매수 방지를 위해 조건검색 중지
                if (daySellStopCheckBox.Checked)
                {
                    // Stopping conditions happens before anything is sent, and only when the
                    // daySellStop option is checked.
                    stopCondition();
                }

                // 1) 잔고 목록 스냅샷
                List<Tuple<string, string, int, int>> holdList = new List<Tuple<string, string, int, int>>(); // 코드/명/수량/현재가
                HashSet<string> excludeSet = new HashSet<string>();
                for (int i = 0; i < stockDataGridView.RowCount; i++)
                {
                    // Both grids pass their codes through the same KV.Code call, so the exclude
                    // set, hold list and cancel-failure dictionary all compare one form of code.
                    string code = KV.Code(stockDataGridView["잔고_종목코드", i].Value?.ToString() ?? "");
                    string name = stockDataGridView["잔고_종목명", i].Value?.ToString() ?? "";
                    // The held quantity (잔고_보유수량) is used instead of the sellable quantity,
                    // because the cancels below are meant to free shares tied up in pending sell
                    // orders.
                    int qty = ToInt(stockDataGridView["잔고_보유수량", i].Value);
                    int price = ToInt(stockDataGridView["잔고_현재가", i].Value);

                    if (Convert.ToBoolean(stockDataGridView["잔고_매도제외", i].Value))
                    {
                        excludeSet.Add(code);
                    }
                    else
                    {
                        holdList.Add(Tuple.Create(code, name, qty, price));
                        // The sellable column is set to "0" right away for every non-excluded row,
                        // before any order is sent.
                        stockDataGridView["잔고_가능수량", i].Value = "0";  // 전량 청산 예정 표기
                    }
                }

                // 2) 미체결 주문 목록 스냅샷
                // 주문번호/주문구분/종목코드/종목명/미체결수량/주문가격
                List<Tuple<string, string, string, string, int, int>> outstandingList = new List<Tuple<string, string, string, string, int, int>>();
                for (int i = 0; i < outstandingDataGridView.RowCount; i++)
                {
                    // Order numbers are trimmed so they match the trimmed values compared during
                    // row removal.
                    string orderNo = (outstandingDataGridView["미체결_주문번호", i].Value?.ToString() ?? "").Trim();
                    string gb = outstandingDataGridView["미체결_주문구분", i].Value?.ToString() ?? "";
                    string code = KV.Code(outstandingDataGridView["미체결_종목코드", i].Value?.ToString() ?? "");
                    string name = outstandingDataGridView["미체결_종목명", i].Value?.ToString() ?? "";
                    // Thousands separators are stripped before parsing quantity and price.
                    int qty = ToInt((outstandingDataGridView["미체결_미체결수량", i].Value?.ToString() ?? "").Replace(",", ""));
                    int price = ToInt((outstandingDataGridView["미체결_주문가격", i].Value?.ToString() ?? "").Replace(",", ""));

                    // Rows with no order number or no remaining quantity are skipped.
                    if (!string.IsNullOrEmpty(orderNo) && qty > 0)
                    {
                        // 매도제외 종목에 걸린 매도 미체결은 취소하지 않는다.
                        if (gb.Contains("매도") && excludeSet.Contains(code))
                        {
                            continue;
                        }

                        outstandingList.Add(Tuple.Create(orderNo, gb, code, name, qty, price));
                    }
                }

                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "[" + sellType + "] 미체결 " + outstandingList.Count + "건 전체취소 후 잔고 " + holdList.Count + "종목 전체매도");

                // 3) 미체결 주문 전체취소 (주문별 응답 대기)
                Dictionary<string, int> cancelFailSellQty = new Dictionary<string, int>();
                bool isCanceled = false;
                foreach (Tuple<string, string, string, string, int, int> t in outstandingList)
                {
                    bool isBuy = t.Item2.Contains("매수");
                    bool isSell = t.Item2.Contains("매도");

                    // Rows whose type text contains neither buy nor sell are not cancelled.
                    if (!isBuy && !isSell) continue;

                    // 주문번호(t.Item1)로 원주문을 취소한다.
                    string rqName = isBuy ? "매수취소" : "매도취소";
                    // SendOrderAndWait is awaited per order, and a non-null result counts as
                    // success; type 3 goes with 매수취소 and 4 with 매도취소, sent with quantity 0, price
                    // 0 and the original order number.
                    if (await openApi.SendOrderAndWait(rqName, sAccNo, isBuy ? 3 : 4, t.Item3, 0, 0, "00", t.Item1) != null)
                    {
                        isCanceled = true;
                        CommonFunction.WriteMessage(messagTextBox, "[" + sellType + " " + rqName + " 성공][" + t.Item3 + "][" + t.Item4 + "][주문번호 " + t.Item1 + "]");
                        insertAutoDataGridView(rqName + "(" + sellType + ")", t.Item3, t.Item4, t.Item6, t.Item5);
                        // 취소 완료 → 미체결 목록에서 해당 주문번호 행 즉시 제거
                        for (int r = outstandingDataGridView.RowCount - 1; r >= 0; r--)
                        {
                            if (t.Item1.Equals((outstandingDataGridView["미체결_주문번호", r].Value?.ToString() ?? "").Trim()))
                            {
                                outstandingDataGridView.Rows.RemoveAt(r);
                            }
                        }
                    }
                    else
                    {
                        CommonFunction.WriteMessage(messagTextBox, "[" + sellType + " " + rqName + " 실패][" + t.Item3 + "][" + t.Item4 + "][주문번호 " + t.Item1 + "]");
                        // 취소에 실패한 매도 미체결 수량은 아래 매도 수량에서 제외한다.
                        if (isSell)
                        {
                            // TryGetValue leaves cur at 0 for a new code, so failed sell
                            // quantities add up per code across several orders.
                            int cur;
                            cancelFailSellQty.TryGetValue(t.Item3, out cur);
                            cancelFailSellQty[t.Item3] = cur + t.Item5;
                        }
                    }
                    // 250 ms pause between cancel requests.
                    await Task.Delay(250);  // 취소 주문 간격
                }

                // 4) 취소 후 안정화 대기
                if (isCanceled)
                {
                    // The 1-second settle wait runs only if at least one cancel succeeded.
                    await Task.Delay(1000);
                }

                // 5) 잔고 전체 매도
                foreach (Tuple<string, string, int, int> h in holdList)
                {
                    string stockCode = h.Item1;
                    string stockName = h.Item2;
                    int stockQty = h.Item3;
                    int nPrice = h.Item4;

                    // 보유수량에서 취소에 실패한 매도 미체결분을 빼고 매도한다.
                    int failQty;
                    cancelFailSellQty.TryGetValue(stockCode, out failQty);
                    // Example: held 100 with 30 still on a failed-to-cancel sell order sells 70;
                    // Math.Max keeps the result from going negative, and 0 skips the code.
                    int sellQty = Math.Max(0, stockQty - failQty);

                    if (sellQty > 0)
                    {
                        // Each order gets the same price-type rule as sellStock, based on the
                        // snapshot price.
                        if ("03".Equals(sHogaGb)) nPrice = 0;
                        else if ("00".Equals(sHogaGb)) nPrice = getLimitOrderPrice(stockCode, nPrice, (int)sellHogaNumericUpDown.Value);

                        if (await openApi.SendOrderAndWait("매도주문", sAccNo, 2, stockCode, sellQty, nPrice, sHogaGb, "") != null)
                        {
                            insertAutoDataGridView("매도주문(" + sellType + ")", stockCode, stockName, nPrice, sellQty);
                        }
                        else
                        {
                            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                            CommonFunction.WriteMessage(messagTextBox, sellType + " 매도주문이 실패하였습니다.");
                            CommonFunction.WriteMessage(messagTextBox, "[" + sellType + " 매도요청 실패][" + stockCode + "][" + stockName + "][" + sellQty + "]");
                        }
                        // 250 ms pause after each sell order that is actually sent.
                        await Task.Delay(250);  // 매도 주문 간격
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception stops the remaining steps; orders already sent stand and are not
                // reversed.
                CommonFunction.WriteMessage(messagTextBox, "[" + sellType + " 오류][" + e.Message + "]");
            }
            finally
            {
                isDayLiquidating = false;
            }
        }

        // 절반 매도
        private void halfSellStock(string sellType)
        {
            // Sells half of each non-excluded row's sellable quantity with the same throttle as
            // allSellStock.
            int cnt = 0;
            for (int i = 0; i < stockDataGridView.RowCount; i++)
            {
                string accNo = accountLabel.Text;
                string stockCode = stockDataGridView["잔고_종목코드", i].Value.ToString();
                string stockName = stockDataGridView["잔고_종목명", i].Value.ToString();
                int allQty = ToInt(stockDataGridView["잔고_가능수량", i].Value);
                int nPrice = ToInt(stockDataGridView["잔고_현재가", i].Value);
                // Integer division rounds down: 7 sellable sells 3 and leaves 4, and 1 sellable
                // sends a zero-quantity order.
                int nQty = allQty / 2; // 2로 나눈 몫

                string sHogaGb = optionSellComboBox.Text.Substring(0, 2);

                // 매도제외가 체크되어 있지 않은 종목만 매도하기
                if (!Convert.ToBoolean(stockDataGridView["잔고_매도제외", i].Value))
                {
                    if ("03".Equals(sHogaGb))
                    {
                        nPrice = 0;
                    }
                    else if ("00".Equals(sHogaGb))
                    {
                        nPrice = getLimitOrderPrice(stockCode, nPrice, (int)sellHogaNumericUpDown.Value);
                    }

                    if (cnt % 5 == 0 && cnt != 0)
                    {
                        Thread.Sleep(1200);
                    }
                    int ret = openApi.SendOrder("매도주문", accNo, 2, stockCode, nQty, nPrice, sHogaGb, "");
                    cnt++;
                    if (ret == 0)
                    {
                        stockDataGridView["잔고_가능수량", i].Value = string.Format("{0:N0}", (allQty - nQty));
                        insertAutoDataGridView("매도주문(" + sellType + ")", stockCode, stockName, nPrice, nQty);
                    }
                    else
                    {
                        CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(messagTextBox, "자동주문 매수주문이 실패하였습니다.");
                        CommonFunction.WriteMessage(messagTextBox, "[자동주문 매도요청 실패][" + stockCode + "][" + stockName + "][" + ret + "]");
                    }

                    Thread.Sleep(1000);
                }
            }
        }

        private void daySellStop()
        {
            // Sums the evaluation profit/loss of every holding row into amountLabel3.
            long amountSum = 0;
            for (int i = 0; i < stockDataGridView.RowCount; i++)
            {
                long amountDiff = ToLong(stockDataGridView["잔고_평가손익", i].Value);
                amountSum += amountDiff;
            }
            amountLabel3.Text = string.Format("{0:N0}", amountSum);

            long totalAmount;
            double totalRate;
            long realTotalAmount;

            long inputTotalAmount = ToLong(amountLabel1.Text);

            // The rate is computed only when the invested amount is positive, e.g. 50,000 on
            // 1,000,000 gives "5.00"; at zero or below, the rate label and both colors keep their
            // old values.
            if (inputTotalAmount > 0)
            {
                totalRate = ((double)amountSum / inputTotalAmount) * 100;
                amountLabel5.Text = string.Format("{0:F2}", totalRate);

                if (totalRate >= 0) amountLabel5.ForeColor = Color.Red;
                else amountLabel5.ForeColor = Color.Blue;
                if (amountSum >= 0) amountLabel3.ForeColor = Color.Red;
                else amountLabel3.ForeColor = Color.Blue;
            }

            // The realized amount in amountLabel6 plus the unrealized sum gives the total that the
            // thresholds are tested against.
            realTotalAmount = ToLong(amountLabel6.Text);

            totalAmount = amountSum + realTotalAmount;
            totalAmountLabel.Text = string.Format("{0:N0}", totalAmount).Trim();

            //실제 예수금도 + 시
            if (realTotalAmount >= 0) amountLabel6.ForeColor = Color.Red;
            else amountLabel6.ForeColor = Color.Blue;
            //총합
            if (totalAmount >= 0) totalAmountLabel.ForeColor = Color.Red;
            else totalAmountLabel.ForeColor = Color.Blue;

            if (isTrading)
            {
                // isProfitSell is a single flag shared by both triggers: after either one fires it
                // is cleared, so the other cannot fire until something sets it again.
                if (profitSellCheckBox.Checked && isProfitSell)
                {
                    // Profit trigger: total at or above the profit threshold while at least one
                    // holding row exists, e.g. threshold 100,000 and total 120,000 fires.
                    if (stockDataGridView.Rows.Count != 0 && (long)profitSellnumericUpDown.Value <= totalAmount)
                    {
                        isProfitSell = false;
                        allSellStock("당일이익청산");
                        CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(messagTextBox, "당일이익청산(원) 프로세스가 실행 되었습니다.");
                        CommonFunction.WriteMessage(messagTextBox, "전체종목을 매도합니다.");

                        sendTelegramMessage("당일이익청산(원) 프로세스가 실행 되었습니다.");
                        sendTelegramMessage("전체종목을 매도합니다.");
                    }
                }

                if (lossSellCheckBox.Checked && isProfitSell)
                {
                    // Loss trigger: total at or below the loss threshold, e.g. threshold −50,000
                    // and total −60,000 fires.
                    if (stockDataGridView.Rows.Count != 0 && (long)lossSellnumericUpDown.Value >= totalAmount)
                    {
                        isProfitSell = false;

                        // allSellStock returns as soon as the async liquidation is started, so
                        // these log lines and notices are written before any order goes out.
                        allSellStock("당일손실청산");
                        CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(messagTextBox, "당일손실청산(원) 프로세스가 실행 되었습니다.");
                        CommonFunction.WriteMessage(messagTextBox, "전체종목을 매도합니다.");

                        sendTelegramMessage("당일손실청산(원) 프로세스가 되었습니다.");
                        sendTelegramMessage("전체종목을 매도합니다.");
                    }
                }
            }
        }

        public void successVersionCheck()
        {
            // 기존의 인증키가 등록되지 않았을 경우...
            string approveKeyValue = _approveKeyValue;
            // With no stored approve key the user is sent to the key-registration tab, and the
            // warning is queued with BeginInvoke so it appears after the current call returns.
            if (string.IsNullOrWhiteSpace(approveKeyValue))
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "먼저 인증키 등록을 하시기 바랍니다.");
                tabControl3.SelectedTab = 인증키등록;
                this.BeginInvoke(new Action(() =>
                {
                    MessageBox.Show(this, "먼저 인증키 등록을 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }));
            }
            else
            {
                // The stored key, program id and app version are posted form-encoded for the
                // validity check done by requestGetApproveKeyValid.
                var urlContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("approveKey", approveKeyValue),
                    new KeyValuePair<string, string>("programId", Constants.PROGRAM_ID),
                    new KeyValuePair<string, string>("appVersion", "1.0.6")
                });

                requestGetApproveKeyValid(urlContent);
            }
        }

        public void cancelUserComplete()
        {
            // Disables login, request and start until a key is registered.
            loginButton.Enabled = false;
            requestButton.Enabled = false;
            startButton.Enabled = false;
            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messagTextBox, "먼저 인증키 등록을 하시기 바랍니다.");
        }

        private void updateMangoStatus(string state)
        {
            // Calls from other threads are re-run on the UI thread through Invoke, which waits for
            // the label update to finish.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<string>(updateMangoStatus), state);
                return;
            }

            // _mangoState is stored for every state, but unrecognized states leave the label
            // unchanged.
            _mangoState = state;
            switch (state)
            {
                case "connecting":
                    mangoStatusLabel.Image = _imgYellow;
                    mangoStatusLabel.Text = "망고 연결중...";
                    break;
                case "connected":
                    mangoStatusLabel.Image = _imgBlue;
                    mangoStatusLabel.Text = "망고 연결됨";
                    break;
                case "disconnected":
                    mangoStatusLabel.Image = _imgGray;
                    mangoStatusLabel.Text = "망고 미연결";
                    break;
                case "force_disconnect":
                    mangoStatusLabel.Image = _imgRed;
                    mangoStatusLabel.Text = "망고 강제종료";
                    break;
                case "invalid":
                    mangoStatusLabel.Image = _imgRed;
                    mangoStatusLabel.Text = "망고 인증실패";
                    break;
            }
        }

        private async void connectMango()
        {
            Console.WriteLine("connectMango==========");

            // The member's key is preferred, with the cached _approveKeyValue used as a fallback
            // when it is blank.
            string userAppKey = USER_MEMBER.approveKey;
            if (string.IsNullOrWhiteSpace(userAppKey))
            {
                // 캐쉬에서 참조하도록 한다.
                userAppKey = _approveKeyValue;
            }

            if (string.IsNullOrWhiteSpace(userAppKey))
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "망고트레이딩 키값이 확인되지 않아 망고트레이딩 서버 접속을 할 수 없습니다.");
                return;
            }

            // 같은 인증키가 다른 인스턴스에서 이미 사용 중이면 접속하지 않는다.
            _authKeyMutex?.ReleaseMutex();
            _authKeyMutex?.Dispose();
            _authKeyMutex = null;
            bool createdNew;
            // The Global\ prefix makes the name machine-wide across sessions, so a second process
            // using the same key sees createdNew false and does not connect.
            Mutex keyMutex = new Mutex(true, "Global\\ValraNexCond_Key_" + userAppKey, out createdNew);
            if (!createdNew)
            {
                keyMutex.Dispose();
                using (new CenterWinDialog(this))
                {
                    MessageBox.Show("이 인증키는 이미 다른 인스턴스에서 사용 중입니다.\n다른 인증키를 사용해 주세요.", "인증키 중복", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return;
            }
            // The mutex stays held in _authKeyMutex until disconnectMango or a later connectMango
            // releases it.
            _authKeyMutex = keyMutex;

            // When the client is already connected, only the mutex is renewed and no new websocket
            // start is made.
            if (!mangoClient.IsConnected)
            {
                updateMangoStatus("connecting");
                await mangoClient.StartWebSocketClient(this, userAppKey);
            }
        }

        private void disconnectMango()
        {
            Console.WriteLine("disconnectMango==========");
            // Stop and the status/log updates happen only when connected, but the key mutex is
            // released in every case.
            if (mangoClient.IsConnected)
            {
                mangoClient.Stop();
                updateMangoStatus("disconnected");

                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "망고트레이딩 서버와 정상적으로 웹소켓 연결이 종료 되었습니다.");
                CommonFunction.WriteMessage(messagTextBox, "다시 접속하시려면 '자동매매 시작' 버튼을 클릭 하세요.");
            }
            _authKeyMutex?.ReleaseMutex();
            _authKeyMutex?.Dispose();
            _authKeyMutex = null;
        }
    }
}
