/*
 * Handles one real-time price message for one stock code. It refreshes every matching row of the
 * balance grid and of the condition-item grid, and, while trading is on, applies the automatic
 * sell and staged buy rules to the balance rows. For each balance row it recomputes valuation,
 * profit and an adjusted return rate from that row's own cells. It then tests time liquidation,
 * then the sell rules in a fixed order, then the two staged buy rules, all against that one rate.
 * State lives in grid cells, the matching OrderModel in Common.orderList and three per-code
 * pending lists, and saveOrder runs after changes. A break inside the balance loop ends the
 * balance scan for this message, but the condition grid is still updated.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Windows.Forms;

namespace TelviDex
{
    public partial class MainForm : Form
    {
        #region [ 실시간 시세 수신 ]

        /// <summary>
        /// WebSocket 실시간 시세 수신 핸들러
        /// 잔고/조건식 그리드의 현재가, 등락율, 전일대비, 거래량, 금액을 연동한다
        /// </summary>
        public void OnReceiveRealPrice(object sender, WsRealPriceData data)
        {
            // All grid reads and writes happen inside the delegate given to RunOnUI. The handler
            // itself only hands over the data and does no work of its own.
            RunOnUI(() =>
            {
                // The code is the only key used to match rows in both grids. Equals is called on
                // it, so a null StockCode throws; the match is ordinal and case-sensitive.
                string 종목코드 = data.StockCode;

                // ── 잔고 그리드 연동 ──
                for (int row = 0; row < stockDataGridView.RowCount; row++)
                {
                    // Each balance row must have a non-null code cell, because Value.ToString() is
                    // called here without a null check. The later delay scan tolerates nulls, but
                    // this check does not.
                    if (종목코드.Equals(stockDataGridView["잔고_종목코드", row].Value.ToString()))
                    {
                        // A missing name becomes an empty string, so the order log and messages
                        // still get a value.
                        string 종목명 = stockDataGridView["잔고_종목명", row].Value?.ToString() ?? "";
                        // The current price comes from the message; every other figure is read
                        // from this row's cells. ToInt and ToLong turn the formatted cell text
                        // back into numbers.
                        int 현재가 = (int)data.현재가;
                        int 보유수량 = ToInt(stockDataGridView["잔고_보유수량", row].Value);
                        int 가능수량 = ToInt(stockDataGridView["잔고_가능수량", row].Value);
                        long 매입가 = ToLong(stockDataGridView["잔고_매입가", row].Value);
                        long 매입금액 = ToLong(stockDataGridView["잔고_매입금액", row].Value);
                        long 수수료합 = ToLong(stockDataGridView["잔고_수수료합", row].Value);
                        long 세금 = ToLong(stockDataGridView["잔고_세금", row].Value);

                        // The product is taken in long so a large quantity times price cannot
                        // overflow int. Example: 10 shares at 52,300 with tax 1,200 and fees 150
                        // gives 523,000 - 1,350 = 521,650. Against a 매입금액 of 500,000, 평가손익 is
                        // 21,650.
                        long 평가금액 = ((long)보유수량 * 현재가) - 세금 - 수수료합;
                        long 평가손익 = 평가금액 - 매입금액;
                        // 현재가 minus the long 매입가 gives a long, and the division is done in double.
                        // A 매입가 of 0 therefore gives Infinity or NaN instead of throwing. Example:
                        // (52,300 - 50,000) × 100 / 50,000 = 4.6. The next line lowers that by a
                        // fixed 0.22 to 4.38, and every rule below compares against the lowered
                        // value.
                        double 수익률 = (double)(100L * (현재가 - 매입가)) / 매입가;
                        수익률 = 수익률 - 0.22;

                        // Values are stored back as formatted strings, with N0 thousands
                        // separators or F2 two decimals. Any later read must parse them again
                        // rather than use them as numbers.
                        stockDataGridView["잔고_현재가", row].Value = String.Format("{0:N0}", 현재가);
                        stockDataGridView["잔고_평가손익", row].Value = String.Format("{0:N0}", 평가손익);
                        stockDataGridView["잔고_수익률", row].Value = String.Format("{0:F2}", 수익률);
                        stockDataGridView["잔고_평가금액", row].Value = String.Format("{0:N0}", 평가금액);

                        // A value of exactly zero leaves the cell's previous colour in place. The
                        // same applies to the return-rate cell below.
                        if (평가손익 > 0) stockDataGridView["잔고_평가손익", row].Style.ForeColor = Color.Red;
                        else if (평가손익 < 0) stockDataGridView["잔고_평가손익", row].Style.ForeColor = Color.Blue;

                        if (수익률 > 0) stockDataGridView["잔고_수익률", row].Style.ForeColor = Color.Red;
                        else if (수익률 < 0) stockDataGridView["잔고_수익률", row].Style.ForeColor = Color.Blue;

                        // These staged-order counters and exclusion flags select which stage of
                        // each split rule is next. Each stage N only fires when its counter equals
                        // N-1.
                        int 분할매수횟수 = ToInt(stockDataGridView["잔고_분할매수횟수", row].Value);
                        int 분할매도횟수 = ToInt(stockDataGridView["잔고_분할매도횟수", row].Value);
                        int 분할매수횟수이익 = ToInt(stockDataGridView["잔고_분할매수횟수이익", row].Value);
                        int 분할매도횟수손실 = ToInt(stockDataGridView["잔고_분할매도횟수손실", row].Value);
                        // Convert.ToBoolean returns false for a null cell, so an empty exclusion
                        // cell means the row is not excluded.
                        bool 매도제외 = Convert.ToBoolean(stockDataGridView["잔고_매도제외", row].Value);
                        bool 매수제외 = Convert.ToBoolean(stockDataGridView["잔고_매수제외", row].Value);

                        // 시간청산 체크
                        if (isTrading && autoSellAllCheckBox.Checked && timeSellCheckBox.Checked && 보유수량 > 0 && !매도제외)
                        {
                            // When checkTimeSell agrees, timeSellStockAsync is called and the row
                            // loop ends. No other sell or buy rule is evaluated for this message
                            // after that.
                            if (checkTimeSell(row, 종목코드, 수익률))
                            {
                                timeSellStockAsync(row, 종목코드, 종목명, 현재가, 보유수량);
                                break;
                            }
                        }

                        // ── 자동매도 ──
                        if (isTrading && autoSellAllCheckBox.Checked && 가능수량 > 0)
                        {
                            // This break leaves the whole balance loop, not just the sell block.
                            // An excluded row also skips both staged buy rules below, and no later
                            // balance rows are examined.
                            if (매도제외) break;

                            // The order price passed to SendOrder starts as the current price; it is
                            // forced to 0 for type "03" and replaced by
                            // a tick-offset price for type "00".
                            int 자동매도가 = 현재가;
                            // The account is read from the label on every tick and is used
                            // unchanged for every sell order below.
                            string 매도계좌 = accountLabel.Text;
                            // The combo text must be at least two characters long. Its first two
                            // characters become the price-type code that is sent with every order
                            // and tested on the next lines.
                            string 매도가격유형 = optionSellComboBox.Text.Substring(0, 2);
                            if ("03".Equals(매도가격유형)) 자동매도가 = 0;
                            else if ("00".Equals(매도가격유형)) 자동매도가 = getLimitOrderPrice(종목코드, 자동매도가, (int)sellHogaNumericUpDown.Value);

                            // Sells are allowed unless a hold time found below is still in the
                            // future.
                            bool 옵션매도딜레이체크 = true;
                            if (delaySellCheckBox.Checked)
                            {
                                // The time is built as an HHmmss string so it can be compared as a
                                // number. Example: 09:30:05 gives "093005", which parses to 93005.
                                string 현재시간 = DateTime.Now.ToString("HH") + DateTime.Now.ToString("mm") + DateTime.Now.ToString("ss");
                                // Every balance row with the same code is checked, not only the
                                // current one, so a hold on any duplicate row blocks selling here.
                                for (int oi = 0; oi < stockDataGridView.RowCount; oi++)
                                {
                                    if (종목코드.Equals(stockDataGridView["잔고_종목코드", oi].Value?.ToString() ?? ""))
                                    {
                                        string 보류시간 = stockDataGridView["잔고_매도보류", oi].Value?.ToString() ?? "";
                                        // A cell holding "-" means no hold is set for that row.
                                        if (!"-".Equals(보류시간))
                                        {
                                            보류시간 = 보류시간.Replace(":", "");
                                            // Colons are stripped so the hold time compares like
                                            // the current time. Example: a hold of "10:00:00"
                                            // becomes 100000, and 93005 < 100000 suspends every
                                            // sell rule this tick.
                                            if (ToInt(현재시간) < ToInt(보류시간)) { 옵션매도딜레이체크 = false; break; }
                                        }
                                    }
                                }
                            }

                            // The sell rules run in this order: trailing loss stop, trailing stop,
                            // take profit, water reset, profit split, loss split, stop loss. A
                            // successful full sell usually breaks out, so later rules do not fire
                            // in the same tick.
                            if (옵션매도딜레이체크)
                            {
                                // 이익보전(트레일링손실스탑) 매도
                                if (sellTypeCheckBox3.Checked)
                                {
                                    // Tracking starts once the rate falls to or below this value.
                                    double 조건시작점 = (double)startProfitNumericUpDown3.Value;
                                    // The 구분 cell must be non-null here, since ToString() is
                                    // called on it directly.
                                    string 매도구분 = stockDataGridView["잔고_구분", row].Value.ToString();
                                    // TryParse leaves 0 when the cell is empty or unparsable. A
                                    // stored 목표수익율손실 of 0 is read as tracking not yet started.
                                    double 목표수익율손실 = 0; Double.TryParse((stockDataGridView["잔고_목표수익율손실", row].Value ?? "0").ToString(), out 목표수익율손실);
                                    double 스탑기준율손실 = 0; Double.TryParse((stockDataGridView["잔고_스탑기준율손실", row].Value ?? "0").ToString(), out 스탑기준율손실);

                                    // A nonzero lowest rate means this row is already being
                                    // tracked.
                                    if (목표수익율손실 != 0)
                                    {
                                        // A rebound above the stop level sells the whole available
                                        // quantity at the chosen price.
                                        if (수익률 > 스탑기준율손실)
                                        {
                                            // The 2 marks a sell, and a result of 0 is treated as
                                            // success. The same call shape is used for every sell
                                            // below.
                                            int 매도결과 = openApi.SendOrder("매도주문", 매도계좌, 2, 종목코드, 가능수량, 자동매도가, 매도가격유형, "");
                                            // Both success and failure break out of the balance
                                            // loop. A failed order is therefore retried only on a
                                            // later message.
                                            if (매도결과 == 0) { stockDataGridView["잔고_가능수량", row].Value = "0"; stockDataGridView["잔고_구분", row].Value = "이익청산"; insertAutoDataGridView("매도주문(트레일링손실스탑)", 종목코드, 종목명, 자동매도가, 가능수량); break; }
                                            else { CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------"); CommonFunction.WriteMessage(messagTextBox, "자동주문 매도주문이 실패하였습니다."); CommonFunction.WriteMessage(messagTextBox, "[자동주문 매도요청 실패][" + 종목코드 + "][" + 종목명 + "][" + 매도결과.ToString() + "]"); break; }
                                        }
                                        else if (수익률 < 목표수익율손실)
                                        {
                                            // 최저값 갱신
                                            목표수익율손실 = 수익률;
                                            // The low moves down with the rate, and the stop
                                            // follows it at a fixed offset. Example: offset 1.5
                                            // and rate -4.0 give a low of -4.00 and a stop of
                                            // -2.50. A later rate of -2.4 is above -2.5 and sells.
                                            스탑기준율손실 = 수익률 + (double)stopProfitNumericUpDown3.Value;
                                            stockDataGridView["잔고_목표수익율손실", row].Value = string.Format("{0:F2}", 목표수익율손실);
                                            stockDataGridView["잔고_스탑기준율손실", row].Value = string.Format("{0:F2}", 스탑기준율손실);
                                            // Find returns the first OrderModel with this code, or
                                            // null when none exists. In that case only the grid
                                            // keeps the new values before saveOrder.
                                            OrderModel om = Common.orderList.Find(o => o.종목코드.Equals(종목코드));
                                            if (om != null)
                                            {
                                                om.목표수익율손실 = string.Format("{0:F2}", 목표수익율손실);
                                                om.스탑기준율손실 = string.Format("{0:F2}", 스탑기준율손실);
                                            }
                                            // saveOrder runs after each change so the tracked low
                                            // and stop are persisted along with the grid.
                                            saveOrder();
                                        }
                                    }
                                    else
                                    {
                                        // Tracking begins with the current rate as the first low.
                                        // Example: a start point of -3 and a rate of -3.2 record a
                                        // low of -3.20 and, with offset 1.5, a stop of -1.70.
                                        if (수익률 <= 조건시작점)
                                        {
                                            // 목표수익율손실 is written below as the current rate.
                                            // Because it is nonzero, later ticks take the tracking
                                            // branch above.
                                            double 손실스탑기준율 = 수익률 + (double)stopProfitNumericUpDown3.Value;
                                            stockDataGridView["잔고_구분", row].Value = "트레일링손실";
                                            stockDataGridView["잔고_목표수익율손실", row].Value = string.Format("{0:F2}", 수익률);
                                            stockDataGridView["잔고_구분", row].Style.BackColor = Color.LightGray;
                                            stockDataGridView["잔고_스탑기준율손실", row].Value = string.Format("{0:F2}", 손실스탑기준율);
                                            OrderModel om = Common.orderList.Find(o => o.종목코드.Equals(종목코드));
                                            if (om != null) { om.구분 = "트레일링손실"; om.목표수익율손실 = string.Format("{0:F2}", 수익률); om.스탑기준율손실 = string.Format("{0:F2}", 손실스탑기준율); }
                                            saveOrder();
                                        }
                                    }
                                }

                                // 트레일링 스탑 매도
                                if (sellTypeCheckBox2.Checked)
                                {
                                    // The trailing stop only tracks rows whose 구분 is exactly
                                    // "트레일링". Other rules rewrite 구분, and if one does, tracking
                                    // restarts from this start point.
                                    double 조건시작점 = (double)startProfitNumericUpDown.Value;
                                    // The 구분 cell must be non-null here, since ToString() is
                                    // called on it directly.
                                    if (stockDataGridView["잔고_구분", row].Value.ToString().Equals("트레일링"))
                                    {
                                        double 목표수익율 = ToDouble(stockDataGridView["잔고_목표수익율", row].Value);
                                        double 스탑기준율 = ToDouble(stockDataGridView["잔고_스탑기준율", row].Value);
                                        // A fall below the stop sells everything. On failure there
                                        // is no break, so later rules in this tick may try to sell
                                        // again.
                                        if (수익률 < 스탑기준율)
                                        {
                                            int 매도결과 = openApi.SendOrder("매도주문", 매도계좌, 2, 종목코드, 가능수량, 자동매도가, 매도가격유형, "");
                                            if (매도결과 == 0) { stockDataGridView["잔고_가능수량", row].Value = "0"; stockDataGridView["잔고_구분", row].Value = "이익청산"; insertAutoDataGridView("매도주문(트레일링스탑)", 종목코드, 종목명, 자동매도가, 가능수량); break; }
                                            else { CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------"); CommonFunction.WriteMessage(messagTextBox, "자동주문 매도주문이 실패하였습니다."); CommonFunction.WriteMessage(messagTextBox, "[자동주문 매도요청 실패][" + 종목코드 + "][" + 종목명 + "][" + 매도결과.ToString() + "]"); }
                                        }
                                        else if (수익률 > 목표수익율)
                                        {
                                            // A new peak raises the target and moves the stop to
                                            // the rate plus the offset. Example: offset -2 and a
                                            // new peak of 6.00 give a stop of 4.00, and a later
                                            // rate of 3.9 sells.
                                            stockDataGridView["잔고_목표수익율", row].Value = string.Format("{0:F2}", 수익률);
                                            double 새스탑 = 수익률 + (double)stopProfitNumericUpDown.Value;
                                            stockDataGridView["잔고_스탑기준율", row].Value = string.Format("{0:F2}", 새스탑);
                                            saveOrder();
                                        }
                                    }
                                    else if (수익률 >= 조건시작점)
                                    {
                                        // Once the rate reaches the start point, the row is marked
                                        // for tracking with the current rate as its first peak.
                                        // Unlike the loss branch, this branch writes only grid
                                        // cells before saveOrder, not the matching OrderModel.
                                        stockDataGridView["잔고_구분", row].Value = "트레일링";
                                        stockDataGridView["잔고_목표수익율", row].Value = string.Format("{0:F2}", 수익률);
                                        stockDataGridView["잔고_구분", row].Style.BackColor = Color.LightGray;
                                        double 스탑기준율 = 수익률 + (double)stopProfitNumericUpDown.Value;
                                        stockDataGridView["잔고_스탑기준율", row].Value = string.Format("{0:F2}", 스탑기준율);
                                        saveOrder();
                                    }
                                }

                                // 이익실현 매도
                                if (takeProfitCheckBox.Checked)
                                {
                                    // Take profit sells the whole available quantity as soon as
                                    // the rate reaches the threshold.
                                    double 이익수익율 = (double)takeProfitNumericUpDown.Value;
                                    if (수익률 >= 이익수익율)
                                    {
                                        // On success the available cell is set to "0", so a repeat
                                        // tick sees no available quantity until the grid is
                                        // refreshed.
                                        int 매도결과 = openApi.SendOrder("매도주문", 매도계좌, 2, 종목코드, 가능수량, 자동매도가, 매도가격유형, "");
                                        if (매도결과 == 0) { stockDataGridView["잔고_가능수량", row].Value = "0"; insertAutoDataGridView("매도주문(이익실현)", 종목코드, 종목명, 자동매도가, 가능수량); break; }
                                        else { CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------"); CommonFunction.WriteMessage(messagTextBox, "자동주문 매도주문이 실패하였습니다."); CommonFunction.WriteMessage(messagTextBox, "[자동주문 매도요청 실패][" + 종목코드 + "][" + 종목명 + "][" + 매도결과.ToString() + "]"); }
                                    }
                                }

                                // 물타기 초기화 매도
                                if (waterResetBuyCheckBox.Checked && 분할매수횟수 > 0)
                                {
                                    // The water reset only applies to rows that have had at least
                                    // one staged add-on buy. It sells everything once the rate
                                    // reaches its own threshold.
                                    double 이익수익율 = (double)waterProfitNumericUpDown.Value;
                                    if (수익률 >= 이익수익율)
                                    {
                                        int 매도결과 = openApi.SendOrder("매도주문", 매도계좌, 2, 종목코드, 가능수량, 자동매도가, 매도가격유형, "");
                                        if (매도결과 == 0) { stockDataGridView["잔고_가능수량", row].Value = "0"; insertAutoDataGridView("매도주문(분할매수이익실현)", 종목코드, 종목명, 자동매도가, 가능수량); break; }
                                        else { CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------"); CommonFunction.WriteMessage(messagTextBox, "자동주문 매도주문이 실패하였습니다."); CommonFunction.WriteMessage(messagTextBox, "[자동주문 매도요청 실패][" + 종목코드 + "][" + 종목명 + "][" + 매도결과.ToString() + "]"); }
                                    }
                                }

                                // 분할매도 체크 (이익실현 분할)
                                if (divideCheckBox.Checked)
                                {
                                    // These are the five rate thresholds for profit-taking stages
                                    // 1 to 5.
                                    double 분할기준율1 = (double)divideRateNumericUpDown1.Value;
                                    double 분할기준율2 = (double)divideRateNumericUpDown2.Value;
                                    double 분할기준율3 = (double)divideRateNumericUpDown3.Value;
                                    double 분할기준율4 = (double)divideRateNumericUpDown4.Value;
                                    double 분할기준율5 = (double)divideRateNumericUpDown5.Value;
                                    // This reads the same cell as 분할매도횟수 above.
                                    int 분할횟수 = ToInt(stockDataGridView["잔고_분할매도횟수", row].Value);
                                    // This reset level works with the reset rule below.
                                    double 초기분할매도 = (double)divideResetSellNumericUpDown.Value;

                                    // After at least one profit stage, a fall below the reset
                                    // level sells all that remains.
                                    if (divideResetSellCheckBox.Checked && 가능수량 > 0 && 분할횟수 > 0 && 수익률 < 초기분할매도)
                                    {
                                        // The grid is zeroed and the log written before the order
                                        // is sent. On failure they stay that way, and the loop
                                        // breaks either way.
                                        stockDataGridView["잔고_가능수량", row].Value = "0";
                                        insertAutoDataGridView("매도주문(분할매도이익실현)", 종목코드, 종목명, 자동매도가, 가능수량);
                                        int 매도결과 = openApi.SendOrder("매도주문", 매도계좌, 2, 종목코드, 가능수량, 자동매도가, 매도가격유형, "");
                                        if (매도결과 != 0) { CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------"); CommonFunction.WriteMessage(messagTextBox, "자동주문 매도주문이 실패하였습니다."); CommonFunction.WriteMessage(messagTextBox, "[자동주문 매도요청 실패][" + 종목코드 + "][" + 종목명 + "][" + 매도결과.ToString() + "]"); }
                                        break;
                                    }
                                    else if (가능수량 > 0)
                                    {
                                        // This any-threshold test only gates entry. The chain
                                        // below picks at most one stage per tick, the one whose
                                        // counter matches.
                                        double 기준율 = 수익률;
                                        if (기준율 >= 분할기준율1 || 기준율 >= 분할기준율2 || 기준율 >= 분할기준율3 || 기준율 >= 분할기준율4 || 기준율 >= 분할기준율5)
                                        {
                                            // In percent mode the quantity is holdings × percent,
                                            // truncated: 37 shares at 30% gives 11.1, so 11. In
                                            // amount mode it is amount ÷ price, truncated:
                                            // 1,000,000 ÷ 52,300 gives 19. That division is
                                            // decimal, so a price of 0 throws.
                                            int 분할매도수량 = 0;
                                            if (divideCheckBox1.Checked && 기준율 >= 분할기준율1 && 분할매도횟수 == 0)
                                            { if (divideRadioButton1.Checked) 분할매도수량 = (int)(보유수량 * ((int)divideCountNumericUpDown1.Value * 0.01)); else 분할매도수량 = (int)(divideAmountNumericUpDown1.Value / 현재가); 분할매도횟수 = 1; }
                                            else if (divideCheckBox2.Checked && 기준율 >= 분할기준율2 && 분할매도횟수 == 1)
                                            { if (divideRadioButton1.Checked) 분할매도수량 = (int)(보유수량 * ((int)divideCountNumericUpDown2.Value * 0.01)); else 분할매도수량 = (int)(divideAmountNumericUpDown2.Value / 현재가); 분할매도횟수 = 2; }
                                            else if (divideCheckBox3.Checked && 기준율 >= 분할기준율3 && 분할매도횟수 == 2)
                                            { if (divideRadioButton1.Checked) 분할매도수량 = (int)(보유수량 * ((int)divideCountNumericUpDown3.Value * 0.01)); else 분할매도수량 = (int)(divideAmountNumericUpDown3.Value / 현재가); 분할매도횟수 = 3; }
                                            else if (divideCheckBox4.Checked && 기준율 >= 분할기준율4 && 분할매도횟수 == 3)
                                            { if (divideRadioButton1.Checked) 분할매도수량 = (int)(보유수량 * ((int)divideCountNumericUpDown4.Value * 0.01)); else 분할매도수량 = (int)(divideAmountNumericUpDown4.Value / 현재가); 분할매도횟수 = 4; }
                                            else if (divideCheckBox5.Checked && 기준율 >= 분할기준율5 && 분할매도횟수 == 4)
                                            { if (divideRadioButton1.Checked) 분할매도수량 = (int)(보유수량 * ((int)divideCountNumericUpDown5.Value * 0.01)); else 분할매도수량 = (int)(divideAmountNumericUpDown5.Value / 현재가); 분할매도횟수 = 5; }

                                            // The pending check uses buyWaterItemList, the same
                                            // list as the staged add-on buy. A pending entry from
                                            // either one blocks both for this code.
                                            bool 분할매도대기아님 = true;
                                            for (int i = 0; i < buyWaterItemList.Count; i++) { if (종목코드.Equals(buyWaterItemList[i].itemCode)) { 분할매도대기아님 = false; break; } }
                                            if (분할매도수량 > 0 && 분할매도대기아님)
                                            {
                                                // The quantity is capped at what is available to
                                                // sell.
                                                if (가능수량 < 분할매도수량) 분할매도수량 = 가능수량;
                                                // The code is added before the order is sent and is
                                                // not removed in this handler. Later stages stay
                                                // blocked while it is listed.
                                                buyWaterItemList.Add(new ItemInfo(종목코드, 종목명));
                                                // The counter, the available quantity and the
                                                // OrderModel are advanced and saved before sending.
                                                // They stay advanced if the order fails.
                                                stockDataGridView["잔고_가능수량", row].Value = (가능수량 - 분할매도수량).ToString();
                                                stockDataGridView["잔고_구분", row].Value = "매도이익";
                                                stockDataGridView["잔고_구분", row].Style.BackColor = Color.Yellow;
                                                stockDataGridView["잔고_분할매도횟수", row].Value = 분할매도횟수.ToString();
                                                OrderModel om = Common.orderList.Find(o => o.종목코드.Equals(종목코드));
                                                if (om != null) { om.구분 = "분할매도이익"; om.분할매도횟수 = 분할매도횟수.ToString(); om.매매가능수량 = (가능수량 - 분할매도수량).ToString(); }
                                                saveOrder();
                                                // Only the stage quantity is sent, not the whole
                                                // available amount.
                                                int 매도결과 = openApi.SendOrder("매도주문", 매도계좌, 2, 종목코드, 분할매도수량, 자동매도가, 매도가격유형, "");
                                                // On success the available cell is rewritten with
                                                // separators, 구분 becomes 분할익절 in aqua, the order is
                                                // saved again, and the loop breaks.
                                                if (매도결과 == 0) { string 구분 = stockDataGridView["잔고_구분", row].Value.ToString(); stockDataGridView["잔고_가능수량", row].Value = String.Format("{0:N0}", 가능수량 - 분할매도수량); if (!"트레일링".Equals(구분)) { stockDataGridView["잔고_구분", row].Value = "분할익절"; stockDataGridView["잔고_구분", row].Style.BackColor = Color.Aqua; } saveOrder(); insertAutoDataGridView("매도주문(분할매도이익" + 분할매도횟수.ToString() + ")", 종목코드, 종목명, 자동매도가, 분할매도수량); break; }
                                                else { CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------"); CommonFunction.WriteMessage(messagTextBox, "자동주문 매도주문이 실패하였습니다."); CommonFunction.WriteMessage(messagTextBox, "[자동주문 매도요청 실패][" + 종목코드 + "][" + 종목명 + "][" + 매도결과.ToString() + "]"); break; }
                                            }
                                        }
                                    }
                                }

                                // 분할손실 매도
                                if (divideLossCheckBox.Checked)
                                {
                                    // These are the five loss thresholds. They are compared with
                                    // <= and trigger as the rate falls.
                                    double 분할기준율1 = (double)divideLossRateNumericUpDown1.Value;
                                    double 분할기준율2 = (double)divideLossRateNumericUpDown2.Value;
                                    double 분할기준율3 = (double)divideLossRateNumericUpDown3.Value;
                                    double 분할기준율4 = (double)divideLossRateNumericUpDown4.Value;
                                    double 분할기준율5 = (double)divideLossRateNumericUpDown5.Value;
                                    // A local copy of the loss counter is kept so the chain below
                                    // can set the new stage.
                                    int 분할횟수손실 = 분할매도횟수손실;

                                    if (가능수량 > 0)
                                    {
                                        double 기준율 = 수익률;
                                        // Loss stages mirror the profit stages with <= thresholds
                                        // and a stage count that must equal N-1; amount mode also
                                        // divides the set amount by the price.
                                        if (기준율 <= 분할기준율1 || 기준율 <= 분할기준율2 || 기준율 <= 분할기준율3 || 기준율 <= 분할기준율4 || 기준율 <= 분할기준율5)
                                        {
                                            // Example: with thresholds of -3 and -6 and a counter
                                            // of 0, a rate of -3.5 fires stage 1 only. A later
                                            // -6.2 fires stage 2.
                                            int 분할매도수량 = 0;
                                            if (divideLossCheckBox1.Checked && 기준율 <= 분할기준율1 && 분할횟수손실 == 0)
                                            { if (divideLossRadioButton1.Checked) 분할매도수량 = (int)(보유수량 * ((int)divideLossCountNumericUpDown1.Value * 0.01)); else 분할매도수량 = (int)(divideLossAmountNumericUpDown1.Value / 현재가); 분할횟수손실 = 1; }
                                            else if (divideLossCheckBox2.Checked && 기준율 <= 분할기준율2 && 분할횟수손실 == 1)
                                            { if (divideLossRadioButton1.Checked) 분할매도수량 = (int)(보유수량 * ((int)divideLossCountNumericUpDown2.Value * 0.01)); else 분할매도수량 = (int)(divideLossAmountNumericUpDown2.Value / 현재가); 분할횟수손실 = 2; }
                                            else if (divideLossCheckBox3.Checked && 기준율 <= 분할기준율3 && 분할횟수손실 == 2)
                                            { if (divideLossRadioButton1.Checked) 분할매도수량 = (int)(보유수량 * ((int)divideLossCountNumericUpDown3.Value * 0.01)); else 분할매도수량 = (int)(divideLossAmountNumericUpDown3.Value / 현재가); 분할횟수손실 = 3; }
                                            else if (divideLossCheckBox4.Checked && 기준율 <= 분할기준율4 && 분할횟수손실 == 3)
                                            { if (divideLossRadioButton1.Checked) 분할매도수량 = (int)(보유수량 * ((int)divideLossCountNumericUpDown4.Value * 0.01)); else 분할매도수량 = (int)(divideLossAmountNumericUpDown4.Value / 현재가); 분할횟수손실 = 4; }
                                            else if (divideLossCheckBox5.Checked && 기준율 <= 분할기준율5 && 분할횟수손실 == 4)
                                            { if (divideLossRadioButton1.Checked) 분할매도수량 = (int)(보유수량 * ((int)divideLossCountNumericUpDown5.Value * 0.01)); else 분할매도수량 = (int)(divideLossAmountNumericUpDown5.Value / 현재가); 분할횟수손실 = 5; }

                                            // Loss stages use their own pending list, so they are
                                            // not blocked by the add-on buy or profit-split
                                            // entries.
                                            bool 분할매도대기아님 = true;
                                            for (int i = 0; i < divideLossItemList.Count; i++) { if (종목코드.Equals(divideLossItemList[i].itemCode)) { 분할매도대기아님 = false; break; } }
                                            if (분할매도수량 > 0 && 분할매도대기아님)
                                            {
                                                if (가능수량 < 분할매도수량) 분할매도수량 = 가능수량;
                                                // The code stays listed after the order and blocks
                                                // the next loss stage in this handler.
                                                divideLossItemList.Add(new ItemInfo(종목코드, 종목명));
                                                stockDataGridView["잔고_가능수량", row].Value = (가능수량 - 분할매도수량).ToString();
                                                // The grid, OrderModel and saved order all show the
                                                // new stage and reduced quantity before the order is
                                                // sent.
                                                stockDataGridView["잔고_구분", row].Value = "분할매도손실";
                                                stockDataGridView["잔고_구분", row].Style.BackColor = Color.LightCoral;
                                                stockDataGridView["잔고_분할매도횟수손실", row].Value = 분할횟수손실.ToString();
                                                OrderModel om = Common.orderList.Find(o => o.종목코드.Equals(종목코드));
                                                if (om != null) { om.구분 = "분할매도손실"; om.분할매도횟수손실 = 분할횟수손실.ToString(); om.매매가능수량 = (가능수량 - 분할매도수량).ToString(); }
                                                saveOrder();
                                                int 매도결과 = openApi.SendOrder("매도주문", 매도계좌, 2, 종목코드, 분할매도수량, 자동매도가, 매도가격유형, "");
                                                // There is no break after this order. The stop-loss
                                                // check below still runs in the same tick, using the
                                                // 가능수량 read at the top.
                                                if (매도결과 == 0) insertAutoDataGridView("매도주문(분할매도손실" + 분할횟수손실.ToString() + ")", 종목코드, 종목명, 자동매도가, 분할매도수량);
                                                else { CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------"); CommonFunction.WriteMessage(messagTextBox, "자동주문 매도주문이 실패하였습니다."); CommonFunction.WriteMessage(messagTextBox, "[자동주문 매도요청 실패][" + 종목코드 + "][" + 종목명 + "][" + 매도결과.ToString() + "]"); }
                                            }
                                        }
                                    }
                                }

                                // 손실제한 매도
                                if (stopLossCheckBox.Checked)
                                {
                                    // Stop loss sells the whole available quantity once the rate
                                    // is at or below the limit.
                                    double 손실수익율 = (double)stopLossNumericUpDown.Value;
                                    if (수익률 <= 손실수익율)
                                    {
                                        // A failure is only logged, with a stop-loss-specific
                                        // message. The loop then carries on to the buy rules.
                                        int 매도결과 = openApi.SendOrder("매도주문", 매도계좌, 2, 종목코드, 가능수량, 자동매도가, 매도가격유형, "");
                                        if (매도결과 == 0) { stockDataGridView["잔고_가능수량", row].Value = "0"; insertAutoDataGridView("매도주문(손실제한)", 종목코드, 종목명, 자동매도가, 가능수량); break; }
                                        else { CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------"); CommonFunction.WriteMessage(messagTextBox, "매도주문(손실제한)이 실패하였습니다."); CommonFunction.WriteMessage(messagTextBox, "[매도주문(손실제한) 실패][" + 종목코드 + "][" + 종목명 + "][" + 매도결과.ToString() + "]"); }
                                    }
                                }
                            }
                        }

                        // ── 물타기 자동매수 ──
                        if (isTrading && autoBuyAllCheckBox.Checked && 가능수량 > 0 && waterCheckBox.Checked)
                        {
                            // This break also ends the balance loop for all remaining rows.
                            if (매수제외) break;

                            bool 분할매도대기아님 = true;
                            // With divideNoBuyCheckBox set, any profit-split stage already taken
                            // blocks further add-on buys.
                            if (divideNoBuyCheckBox.Checked && 분할매도횟수 > 0) 분할매도대기아님 = false;

                            double 매수수익율 = 0, 매수금액 = 0;
                            // The stage is chosen by the add-on counter. Its amount is the spinner
                            // value, or, in percent mode, that percent of 매입금액. Example: 2,000,000
                            // at 50% gives 1,000,000. If no stage matches, the amount stays 0 and
                            // no buy is sent.
                            if (waterCheckBox1.Checked && 분할매수횟수 == 0) { 매수수익율 = (double)waterRateNumericUpDown1.Value; 매수금액 = (int)waterCountNumericUpDown1.Value; if (waterRadioButton1.Checked) 매수금액 = (int)(매입금액 * ((int)waterPercentNumericUpDown1.Value * 0.01)); }
                            else if (waterCheckBox2.Checked && 분할매수횟수 == 1) { 매수수익율 = (double)waterRateNumericUpDown2.Value; 매수금액 = (int)waterCountNumericUpDown2.Value; if (waterRadioButton1.Checked) 매수금액 = (int)(매입금액 * ((int)waterPercentNumericUpDown2.Value * 0.01)); }
                            else if (waterCheckBox3.Checked && 분할매수횟수 == 2) { 매수수익율 = (double)waterRateNumericUpDown3.Value; 매수금액 = (int)waterCountNumericUpDown3.Value; if (waterRadioButton1.Checked) 매수금액 = (int)(매입금액 * ((int)waterPercentNumericUpDown3.Value * 0.01)); }
                            else if (waterCheckBox4.Checked && 분할매수횟수 == 3) { 매수수익율 = (double)waterRateNumericUpDown4.Value; 매수금액 = (int)waterCountNumericUpDown4.Value; if (waterRadioButton1.Checked) 매수금액 = (int)(매입금액 * ((int)waterPercentNumericUpDown4.Value * 0.01)); }
                            else if (waterCheckBox5.Checked && 분할매수횟수 == 4) { 매수수익율 = (double)waterRateNumericUpDown5.Value; 매수금액 = (int)waterCountNumericUpDown5.Value; if (waterRadioButton1.Checked) 매수금액 = (int)(매입금액 * ((int)waterPercentNumericUpDown5.Value * 0.01)); }

                            // The same list blocks add-on buys after a profit-split sell or a
                            // previous add-on buy for this code.
                            for (int i = 0; i < buyWaterItemList.Count; i++) { if (종목코드.Equals(buyWaterItemList[i].itemCode)) { 분할매도대기아님 = false; break; } }

                            // An add-on buy fires when the rate is at or below the stage's rate.
                            if (분할매도대기아님 && 수익률 <= 매수수익율 && 매수금액 > 0 && isTrading)
                            {
                                string 계좌 = accountLabel.Text;
                                string 매수가격유형 = optionBuyComboBox.Text.Substring(0, 2);
                                int 물타기매수가 = 현재가;
                                // The quantity is the amount divided by price, truncated. Example:
                                // 1,000,000 ÷ 52,300 gives 19. An amount below one share's price
                                // gives 0, and nothing is sent.
                                int 매수수량 = (int)(매수금액 / 현재가);

                                if (매수수량 > 0)
                                {
                                    // The buy price type follows the same rules as the sell side
                                    // but uses the buy tick offset.
                                    if ("03".Equals(매수가격유형)) 물타기매수가 = 0;
                                    else if ("00".Equals(매수가격유형)) 물타기매수가 = getLimitOrderPrice(종목코드, 물타기매수가, (int)buyHogaNumericUpDown.Value);

                                    // The 1 marks a buy.
                                    int 매수결과 = openApi.SendOrder("주식주문", 계좌, 1, 종목코드, 매수수량, 물타기매수가, 매수가격유형, "");
                                    if (매수결과 == 0)
                                    {
                                        // The incremented counter is written only to the grid
                                        // cell, not to the OrderModel.
                                        분할매수횟수++;
                                        stockDataGridView["잔고_구분", row].Value = "분할매수";
                                        stockDataGridView["잔고_분할매수횟수", row].Value = 분할매수횟수.ToString();
                                        stockDataGridView["잔고_구분", row].Style.BackColor = Color.Yellow;
                                        insertAutoDataGridView("매수주문(" + 매수수익율.ToString() + "%분할)", 종목코드, 종목명, 물타기매수가, 매수수량);
                                    }
                                    else { CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------"); CommonFunction.WriteMessage(messagTextBox, "분할매수 매수주문이 실패하였습니다."); CommonFunction.WriteMessage(messagTextBox, "[분할매수 매수요청 실패][" + 종목코드 + "][" + 종목명 + "][" + 매수결과.ToString() + "]"); }

                                    // The code is listed and saved whatever the result, so a
                                    // failed buy also blocks retries from this list.
                                    buyWaterItemList.Add(new ItemInfo(종목코드, 종목명));
                                    saveOrder();
                                }
                            }
                        }

                        // ── 불타기 자동매수 ──
                        if (isTrading && autoBuyAllCheckBox.Checked && 가능수량 > 0 && fireCheckBox.Checked)
                        {
                            // This break also ends the balance loop for all remaining rows.
                            if (매수제외) break;
                            bool 분할매도대기아님 = true;
                            double 매수수익율 = 0, 매수금액 = 0;
                            // The stage is chosen by the 분할매수횟수이익 counter, with its own rates,
                            // amounts and percent mode. Unlike the add-on buy, profit-split stages
                            // do not block it.
                            if (fireCheckBox1.Checked && 분할매수횟수이익 == 0) { 매수수익율 = (double)fireRateNumericUpDown1.Value; 매수금액 = (int)fireCountNumericUpDown1.Value; if (fireRadioButton1.Checked) 매수금액 = (int)(매입금액 * ((int)firePercentNumericUpDown1.Value * 0.01)); }
                            else if (fireCheckBox2.Checked && 분할매수횟수이익 == 1) { 매수수익율 = (double)fireRateNumericUpDown2.Value; 매수금액 = (int)fireCountNumericUpDown2.Value; if (fireRadioButton1.Checked) 매수금액 = (int)(매입금액 * ((int)firePercentNumericUpDown2.Value * 0.01)); }
                            else if (fireCheckBox3.Checked && 분할매수횟수이익 == 2) { 매수수익율 = (double)fireRateNumericUpDown3.Value; 매수금액 = (int)fireCountNumericUpDown3.Value; if (fireRadioButton1.Checked) 매수금액 = (int)(매입금액 * ((int)firePercentNumericUpDown3.Value * 0.01)); }
                            else if (fireCheckBox4.Checked && 분할매수횟수이익 == 3) { 매수수익율 = (double)fireRateNumericUpDown4.Value; 매수금액 = (int)fireCountNumericUpDown4.Value; if (fireRadioButton1.Checked) 매수금액 = (int)(매입금액 * ((int)firePercentNumericUpDown4.Value * 0.01)); }
                            else if (fireCheckBox5.Checked && 분할매수횟수이익 == 4) { 매수수익율 = (double)fireRateNumericUpDown5.Value; 매수금액 = (int)fireCountNumericUpDown5.Value; if (fireRadioButton1.Checked) 매수금액 = (int)(매입금액 * ((int)firePercentNumericUpDown5.Value * 0.01)); }

                            // Only buyFireItemList blocks this buy, and it is separate from the
                            // list used by the add-on buy.
                            for (int i = 0; i < buyFireItemList.Count; i++) { if (종목코드.Equals(buyFireItemList[i].itemCode)) { 분할매도대기아님 = false; break; } }

                            // This buy fires when the rate is at or above the stage's rate, the
                            // opposite direction from the add-on buy.
                            if (분할매도대기아님 && 수익률 >= 매수수익율 && 매수금액 > 0 && isTrading)
                            {
                                string 계좌 = accountLabel.Text;
                                string 매수가격유형 = optionBuyComboBox.Text.Substring(0, 2);
                                int 불타기매수가 = 현재가;
                                // The quantity is truncated the same way as in the add-on buy, and
                                // 0 sends nothing.
                                int 매수수량 = (int)(매수금액 / 현재가);

                                if (매수수량 > 0)
                                {
                                    if ("03".Equals(매수가격유형)) 불타기매수가 = 0;
                                    else if ("00".Equals(매수가격유형)) 불타기매수가 = getLimitOrderPrice(종목코드, 불타기매수가, (int)buyHogaNumericUpDown.Value);

                                    // The 1 marks a buy; it is sent with the buy price type and
                                    // tick offset.
                                    int 매수결과 = openApi.SendOrder("주식주문", 계좌, 1, 종목코드, 매수수량, 불타기매수가, 매수가격유형, "");
                                    if (매수결과 == 0)
                                    {
                                        // The counter is advanced only in the grid cell.
                                        분할매수횟수이익++;
                                        stockDataGridView["잔고_구분", row].Value = "분할매수";
                                        stockDataGridView["잔고_분할매수횟수이익", row].Value = 분할매수횟수이익.ToString();
                                        stockDataGridView["잔고_구분", row].Style.BackColor = Color.Yellow;
                                        insertAutoDataGridView("매수주문(" + 매수수익율.ToString() + "%분할)", 종목코드, 종목명, 불타기매수가, 매수수량);
                                    }
                                    else { CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------"); CommonFunction.WriteMessage(messagTextBox, "분할매수 매수주문이 실패하였습니다."); CommonFunction.WriteMessage(messagTextBox, "[분할매수 매수요청 실패][" + 종목코드 + "][" + 종목명 + "][" + 매수결과.ToString() + "]"); }

                                    // The code is listed and saved even after a failed order.
                                    buyFireItemList.Add(new ItemInfo(종목코드, 종목명));
                                    saveOrder();
                                }
                            }
                        }
                    }
                }

                // ── 조건종목 그리드 연동 ──
                for (int row = 0; row < conditionItemDataGridView.RowCount; row++)
                {
                    // The condition-item grid only mirrors market fields; no orders come from it.
                    // Its code cell must be non-null here.
                    if (종목코드.Equals(conditionItemDataGridView["조건종목_종목코드", row].Value.ToString()))
                    {
                        int 현재가 = (int)data.현재가;
                        double 등락율 = data.등락율;
                        int 전일대비 = (int)data.전일대비;
                        long 거래대금 = data.거래대금;
                        // The volume is narrowed to int before formatting, while 거래대금 stays long.
                        int 거래량 = (int)data.거래량;

                        // These cells are display text, N0 or F2 formatted, taken straight from
                        // the message.
                        conditionItemDataGridView["조건종목_현재가", row].Value = String.Format("{0:N0}", 현재가);
                        conditionItemDataGridView["조건종목_등락률", row].Value = String.Format("{0:F2}", 등락율);
                        conditionItemDataGridView["조건종목_전일대비", row].Value = String.Format("{0:N0}", 전일대비);
                        conditionItemDataGridView["조건종목_거래대금", row].Value = String.Format("{0:N0}", 거래대금);
                        conditionItemDataGridView["조건종목_거래량", row].Value = String.Format("{0:N0}", 거래량);
                    }
                }
            });
        }

        #endregion

        /// <summary>
        /// The body is empty, so any event routed here has no effect.
        /// </summary>
        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// The body is empty, so any event routed here has no effect.
        /// </summary>
        private void groupBox1_Enter(object sender, EventArgs e)
        {

        }
    }
}
