/*
 * Runs the form's timed and order-related behaviour for a stock trading screen. A timer handler,
 * meant to tick once per second, drives the clock, periodic account refreshes, a scheduled
 * liquidation, two scheduled condition-list buys and the automatic cancellation of pending limit
 * orders that wait too long. Every accepted order goes through insertAutoDataGridView, which puts
 * it at the top of the auto-order grid, writes it to the message box and sends the same text
 * through sendTelegramMessage. Buys made by allBuyStock and buyDayStock are kept in buyItemList so
 * later passes can skip them, and removeBuyItemList clears entries after a cancel or a refused
 * order. The SortCompare handlers give numeric ordering to listed grid columns, and
 * sortThroughHandler can drive them from header clicks.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Windows;

namespace TelviDex
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Records one order event and also writes its details to the message box and to
        /// sendTelegramMessage. Amount and quantity are shown with thousands separators, so 1234567
        /// becomes 1,234,567 under a culture that uses commas. An amount of 0 is written as 시장가 in
        /// both messages, and that is the price buyDayStock and the post-cancel orders pass in.
        /// </summary>
        private void insertAutoDataGridView(string 구분, string 종목코드, string 종목명, int 금액, int 수량) {

            // Every cell write below addresses row 0, so this insert must come first; it also
            // keeps the newest event at the top.
            autoDataGridView.Rows.Insert(0);
            autoDataGridView["자동_구분", 0].Value = 구분;
            // The time is taken when the row is written, not when the order was placed.
            autoDataGridView["자동_시간", 0].Value = DateTime.Now.ToString("HH:mm:ss");
            autoDataGridView["자동_종목명", 0].Value = 종목명;
            autoDataGridView["자동_종목코드", 0].Value = 종목코드;
            
            autoDataGridView["자동_금액", 0].Value = String.Format("{0:N0}", 금액);
            autoDataGridView["자동_수량", 0].Value = String.Format("{0:N0}", 수량);

            // 매도 is tested before 매수, so a label holding both words turns red. Labels such as
            // 매수취소(시장가매수) contain only 매수 and turn blue, and a label with neither word keeps the
            // default color.
            if (구분.Contains("매도"))
            {
                autoDataGridView["자동_구분", 0].Style.ForeColor = Color.Red;
            }
            else if (구분.Contains("매수"))
            {
                autoDataGridView["자동_구분", 0].Style.ForeColor = Color.Blue;
            }

            // Drops any selection so no row stays highlighted after the insert.
            autoDataGridView.ClearSelection();

            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messagTextBox, "[구분]" + 구분);
            CommonFunction.WriteMessage(messagTextBox, "[종목코드]" + 종목코드);
            CommonFunction.WriteMessage(messagTextBox, "[종목명]" + 종목명);
            CommonFunction.WriteMessage(messagTextBox, "[주문수량]" + String.Format("{0:N0}", 수량) + " 주");

            // A zero amount stands for a market order here. For example, buyDayStock sends price 0
            // for kind 03, so the log reads 시장가 instead of 0 원.
            if (금액 == 0)
            {
                CommonFunction.WriteMessage(messagTextBox, "[주문금액]" + "시장가");
            }
            else
            {
                CommonFunction.WriteMessage(messagTextBox, "[주문금액]" + String.Format("{0:N0}", 금액) + " 원");
            }

            //텔레그램
            string message = "";
            // The Telegram text repeats the message-box lines, each ended by a newline, and goes
            // out as a single message.
            message += "[구분]" + 구분 + "\n";
            message += "[종목코드]" + 종목코드 + "\n";
            message += "[종목명]" + 종목명 + "\n";
            message += "[주문수량]" + String.Format("{0:N0}", 수량) + " 주\n";
            if (금액 == 0)
            {
                message += "[주문금액]" + "시장가\n";
            }
            else
            {
                message += "[주문금액]" + String.Format("{0:N0}", 금액) + " 원\n";
            }
            sendTelegramMessage(message);
        }
             
        private void onceAmountNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            // allBuyStock reads the per-order amount from onceAmountLabel, not from this control.
            setOnceAmount();
        }
        
        private void 업데이트ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog is shown modally, centered on this form, and the new instance is kept in
            // the updateForm field.
            updateForm = new UpdateForm();
            updateForm.StartPosition = FormStartPosition.CenterParent;
            updateForm.ShowDialog();
        }

        private void allSellStockButton_Click(object sender, EventArgs e)
        {
            using (new CenterWinDialog(this))
            {
                // allSellStock runs only after a Yes answer, and the report and Telegram message
                // follow it. Any other answer sells nothing and sends nothing.
                if (MessageBox.Show("" + "잔고에 있는 전체종목 매도를 실행 하시겠습니까 ? " + "\n\r(매도제외 체크한 종목은 매도되지 않습니다.) ", "수동매도(전체)", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    allSellStock("전체종목매도");
                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messagTextBox, "전체종목매도가 실행되었습니다.");
                    sendTelegramMessage("전체종목매도가 실행되었습니다. ");
                }
            }            
        }

        private void writeBuySkip(string 구분, string 종목코드, string 종목명, string 사유)
        {
            // Explains why a buy signal led to no order. It writes the kind, reason, code and name
            // to the message box and to the order log, sends no Telegram message and changes no
            // list.
            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messagTextBox, "[" + 구분 + " 주문]" + "매수신호 수신 - 주문 안함 : " + 사유);
            CommonFunction.WriteMessage(messagTextBox, "[" + 종목코드 + "][" + 종목명 + "]");
            CommonFunction.WriteLog("order", "[" + 구분 + " 매수안함] " + 사유 + " [" + 종목코드 + "][" + 종목명 + "]");
        }

        /// <summary>
        /// Deletes every buyItemList entry whose item code equals the given code, so the stock
        /// becomes eligible again when allBuyStock skips previously bought codes. The name only
        /// appears in the console trace.
        /// </summary>
        private void removeBuyItemList(string 종목코드, string 종목명)
        {
            // 매수 목록에 해당 종목을 삭제한다.
            for (int i = buyItemList.Count - 1; i >= 0; i--)
            {
                // Walking from the end lets RemoveAt run without skipping the entry that slides
                // into the freed slot, so all duplicates of one code go. An empty list does
                // nothing.
                ItemInfo item = buyItemList[i];
                if (종목코드.Equals(item.itemCode))
                {
                    Console.WriteLine("[removeBuyItemList 빼준다][" + 종목코드 + " 주문요청][" + 종목명 + "]");

                    buyItemList.RemoveAt(i);

                }
            }
        }


        /// <summary>
        /// Places a follow-up buy right after timer1_Tick has cancelled a buy order, when
        /// buyCancelDirectCheckBox is checked. The caller passes the unfilled quantity, kind 03 and
        /// price 0. Being async void, it is started and not awaited by the timer.
        /// </summary>
        private async void buyStockDirect(String sRQName, String sAccNo, Int32 nOrderType, String sCode, Int32 nQty, Int32 nPrice, String sHogaGb, String sOrgOrderNo, String sName)
        {
            // Awaiting here returns control to timer1_Tick, which then removes the cancelled row
            // and finishes its tick. The order is sent on the UI thread about 1.2 seconds later,
            // after the cancel request.
            await Task.Delay(1200);
            // A return of 0 is treated as accepted and any other value as refused, the same rule
            // used for every SendOrder call in this file.
            int ret = openApi.SendOrder(sRQName, sAccNo, nOrderType, sCode, nQty, nPrice, sHogaGb, sOrgOrderNo);
            
            if (ret == 0)
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "매수취소(시장가매수) 주문이 성공하였습니다.");
                CommonFunction.WriteMessage(messagTextBox, "[매수취소(시장가매수)]" + "[" + sCode + "]" + "[" + sName + "]");
                // The price recorded is the one passed in, 0 from the timer, so the message shows
                // 시장가.
                insertAutoDataGridView("매수취소(시장가매수)", sCode, sName, nPrice, nQty);
            }
            else
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "매도취소(시장가매수) 주문이 실패하였습니다.");
                CommonFunction.WriteMessage(messagTextBox, "[매수취소(시장가매수)]" + "[" + sCode + "]" + "[" + sName + "]");
                // On refusal the code leaves buyItemList, so a later allBuyStock pass with
                // reBuyCheckBox checked no longer skips it.
                removeBuyItemList(sCode, sName);
            }
        }

        /// <summary>
        /// Counterpart for sells. After the timer cancels a sell order and sellCancelDirectCheckBox
        /// is checked, this sends a new sell for the unfilled quantity with kind 03 and price 0. It
        /// uses the same 1.2 second await, which lets the tick finish first.
        /// </summary>
        private async void sellStockDirect(String sRQName, String sAccNo, Int32 nOrderType, String sCode, Int32 nQty, Int32 nPrice, String sHogaGb, String sOrgOrderNo, string sName)
        {
            await Task.Delay(1200);
            int ret = openApi.SendOrder(sRQName, sAccNo, nOrderType, sCode, nQty, nPrice, sHogaGb, sOrgOrderNo);
            // Only an accepted order lowers the balance grid's orderable quantity; a refused one
            // leaves the displayed quantity as it was.
            if (ret == 0)
            {
                // 가능수량을 업데이트시켜준다. 
                for (int i = 0; i < stockDataGridView.RowCount; i++)
                {
                    // The first row with a matching code is updated and the loop stops. No match
                    // leaves the grid unchanged.
                    string stockCode = stockDataGridView["잔고_종목코드", i].Value.ToString();
                    if (stockCode.Equals(sCode))
                    {
                        int orderableQuantity = ToInt(stockDataGridView["잔고_가능수량", i].Value);
                        // Worked example: 10 orderable shares and a 4-share order leave 6, written
                        // back with separators like the other numeric cells.
                        stockDataGridView["잔고_가능수량", i].Value = String.Format("{0:N0}", orderableQuantity - nQty);
                        break;
                    }
                }

                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "매도취소(시장가매도) 주문이 성공하였습니다.");
                CommonFunction.WriteMessage(messagTextBox, "[매도취소(시장가매도)]" + "[" + sCode + "]" + "[" + sName + "]");
                // The event is recorded with price 0, which the message shows as 시장가.
                insertAutoDataGridView("매도취소(시장가매도)", sCode, sName, nPrice, nQty);
            }
            else
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "매도취소(시장가매도) 주문이 실패하였습니다.");
                CommonFunction.WriteMessage(messagTextBox, "[매도취소(시장가매도)]" + "[" + sCode + "]" + "[" + sName + "]");
            }
        }

        /************************************************
         * TIMER 1초마다 이벤트 발생
         ************************************************/
         /********************************************************
          * 프로그램 클릭 타임 함수
          * 이함수는 반드시 1초에 한번씩 실행되어야 합니다.
          * 
          ********************************************************/
        private void timer1_Tick(object sender, EventArgs e)
        {
            // 시스템 클럭 표시
            var nowDateTime = DateTime.Now;
            // The clock label shows month-day, the abbreviated weekday and the time, using the
            // current culture for the weekday name.
            string clockText = nowDateTime.ToString("MM-dd(ddd) HH:mm:ss");
            // nowTimeHHmmss is six digits, such as 093015. It is parsed as an integer for the
            // periodic checks and compared with the cancel deadlines.
            string nowTimeHHmmss = nowDateTime.ToString("HHmmss");

            timerLabel.Text = clockText;
            // 현재 시간을 여러가지 형태로 가공해 둔다.
            string stringSellTime = allSellDateTimePicker.Value.ToString("HH") + allSellDateTimePicker.Value.ToString("mm");
            string stringbuyTime = allBuyDateTimePicker.Value.ToString("HH") + allBuyDateTimePicker.Value.ToString("mm");
            string stringbuyTime2 = allBuy2DateTimePicker.Value.ToString("HH") + allBuy2DateTimePicker.Value.ToString("mm");
            // Picker values and the current time are all reduced to HHmm, so 15:20 becomes 1520.
            // Each scheduled action therefore matches during a whole minute, and the isAllSell,
            // isAllBuy and isAllBuy2 flags keep it from firing on every tick of that minute.
            string nowTime = DateTime.Now.ToString("HHmm");
            // daySellStop runs on every tick, before any of the checks below.
            daySellStop();

            // Because 10000 and 100 both leave 1 when divided by 3, HHmmss mod 3 equals (HH + mm +
            // ss) mod 3. At 093015 that is 9+30+15 = 54, so the block runs. It runs roughly one
            // tick in three, with small shifts where the minute or hour rolls over.
            if (int.Parse(nowTimeHHmmss) % 3 == 0)
            {
                // Both flags are raised on every such tick, whether or not the requests below are
                // sent.
                isAccount = true;
                isAccount2 = true;

                // The three requests go out only while isRequestAccount is true. The flag is
                // cleared right after, so they are not repeated until it is set again.
                if (isRequestAccount == true)
                {
                    // 계좌상세에 정보를 요청한다.
                    this.requestAccount();

                    // 계좌정보에 정보를 요청한다.
                    this.requestUnfilledOrders();

                    // 계좌잔고평가내역에 정보를 요청한다.
                    this.requestTodayRealizedProfit();

                    isRequestAccount = false;
                }
            }

            // 전체청산
            if (allSellCheckBox.Checked == true && stringSellTime.Equals(nowTime) && isTrading && isAllSell)
            {
                // The flag is cleared before selling so the remaining ticks of the same minute do
                // not call allSellStock again. This handler never sets it back to true.
                isAllSell = false;
                allSellStock("당일청산");

                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "당일청산(시간) 프로세스가 실행 되었습니다.");
                CommonFunction.WriteMessage(messagTextBox, "전체종목을 매도합니다.");
                sendTelegramMessage("당일청산(시간) 프로세스가 되었습니다. ");
                sendTelegramMessage("전체종목을 매도합니다.");
            }

            //매수,매도 주문취소
            if (int.Parse(nowTimeHHmmss) % 2 == 0)
            {
                // Because 100 and 10000 are even, HHmmss mod 2 is the parity of the seconds, so
                // this pass runs on even seconds only. Each pass cancels at most one overdue
                // order, because a successful cancel removes its row and leaves the loop.
                for (int i = 0; i < outstandingDataGridView.RowCount; i++)
                {
                    // The time cell holds HHmmss text, and rows with an empty time are skipped.
                    // The first six characters are reformatted as HH:mm:ss and read as a time on
                    // the current day, so text shorter than six characters makes Substring throw.
                    string timeStamp = outstandingDataGridView["미체결_시간", i].Value.ToString();
                    if (!String.IsNullOrEmpty(timeStamp))
                    {
                        DateTime orderTime = Convert.ToDateTime(timeStamp.Substring(0, 2) + ":" + timeStamp.Substring(2, 2) + ":" + timeStamp.Substring(4, 2));
                        string buysell = outstandingDataGridView["미체결_주문구분", i].Value.ToString();
                        // Commas are stripped before conversion, so 12,500 becomes 12500.
                        string orderPrice = outstandingDataGridView["미체결_주문가격", i].Value.ToString().Replace(",", "");
                        // Rows whose order price converts to 0 are skipped before either branch is
                        // tried.
                        if (ToLong(orderPrice) == 0)
                        {
                            continue;
                        }
                        //매수인경우 - 매수체크 && 시장가 제외 주문
                        if (buysell.Contains("매수") && buyCancelCheckBox.Checked == true)
                        {
                            // The deadline is the order time plus the buy wait in seconds. With an
                            // order at 093010 and a 30-second wait it is 093040, and the cancel
                            // fires on the first even-second pass after that, such as 093042.
                            DateTime delayTime = orderTime.AddSeconds((double)buyWaitSecondNumericUpDown.Value);
                            String stringDelayTime = delayTime.ToString("HHmmss");

                            // The test is strictly greater, so nothing is cancelled during the
                            // deadline second itself.
                            if (ToInt(nowTimeHHmmss) > ToInt(stringDelayTime))
                            {
                                // The account number is read from accountLabel at send time, as it
                                // is for every order in this file.
                                string sAccNo = accountLabel.Text;
                                string sCode = outstandingDataGridView["미체결_종목코드", i].Value.ToString();
                                string sName = outstandingDataGridView["미체결_종목명", i].Value.ToString();
                                // The unfilled quantity, not the original order quantity, is what
                                // the log entry and any follow-up buy use.
                                string notTradeNumber = outstandingDataGridView["미체결_미체결수량", i].Value.ToString().Replace(",", "");
                                string orgOrderNo = outstandingDataGridView["미체결_주문번호", i].Value.ToString();

                                // The cancel sends order type 3 with zero quantity and price, plus
                                // the original order number taken from the row.
                                int ret = openApi.SendOrder("주식주문", sAccNo, 3, sCode, 0, 0, "00", orgOrderNo);

                                if (ret == 0)
                                {
                                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                                    CommonFunction.WriteMessage(messagTextBox, "매수주문 취소가 성공하였습니다...");
                                    CommonFunction.WriteMessage(messagTextBox, "[매수취소요청]" + "[" + sCode + "]" + "[" + sName + "]");
                                    // The cancelled order is logged with its limit price and
                                    // unfilled quantity.
                                    insertAutoDataGridView("매수취소", sCode, sName, ToInt(orderPrice), ToInt(notTradeNumber));

                                    // With direct rebuy checked, buyStockDirect buys the unfilled
                                    // quantity about 1.2 seconds later. Otherwise the code leaves
                                    // buyItemList so a later pass may buy it again.
                                    if (buyCancelDirectCheckBox.Checked == true)
                                    {
                                        this.buyStockDirect("주식주문", sAccNo, 1, sCode, ToInt(notTradeNumber), 0, "03", "", sName);
                                    }
                                    else
                                    {
                                        removeBuyItemList(sCode, sName);
                                    }

                                    // The row is removed at once instead of waiting for the next
                                    // unfilled-order refresh. The break is required because index
                                    // i now points at a different row and RowCount has shrunk.
                                    outstandingDataGridView.Rows.RemoveAt(i);
                                    break;
                                }
                                else
                                {
                                    // A refused cancel keeps the row, so the next even-second pass
                                    // tries it again.
                                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                                    CommonFunction.WriteMessage(messagTextBox, "매수주문 취소가 실패하였습니다...");
                                    CommonFunction.WriteMessage(messagTextBox, "[매수취소요청]" + "[" + sCode + "]" + "[" + sName + "]");
                                }
                            }
                        }
                        else if (buysell.Contains("매도") && sellCancelCheckBox.Checked == true)
                        {
                            // Sell orders use their own wait, sellWaitSecondNumericUpDown, and the
                            // same deadline arithmetic as buys.
                            DateTime delayTime = orderTime.AddSeconds((double)sellWaitSecondNumericUpDown.Value);
                            String stringDelayTime = delayTime.ToString("HHmmss");

                            Console.WriteLine("[nowTime2][" + nowTimeHHmmss + "]");
                            Console.WriteLine("[stringDelayTime][" + stringDelayTime + "]");
                            
                            if (ToInt(nowTimeHHmmss) > ToInt(stringDelayTime))
                            {
                                string sAccNo = accountLabel.Text;
                                string sCode = outstandingDataGridView["미체결_종목코드", i].Value.ToString();
                                string sName = outstandingDataGridView["미체결_종목명", i].Value.ToString();
                                string notTradeNumber = outstandingDataGridView["미체결_미체결수량", i].Value.ToString().Replace(",", "");
                                string orgOrderNo = outstandingDataGridView["미체결_주문번호", i].Value.ToString();

                                // The sell cancel uses order type 4. Unlike the buy branch, it
                                // leaves buyItemList untouched.
                                int ret = openApi.SendOrder("주식주문", sAccNo, 4, sCode, 0, 0, "00", orgOrderNo);

                                if (ret == 0)
                                {
                                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                                    CommonFunction.WriteMessage(messagTextBox, "매도주문 취소가 성공하였습니다...");
                                    CommonFunction.WriteMessage(messagTextBox, "[매도취소요청]" + "[" + sCode + "]" + "[" + sName + "]");
                                    insertAutoDataGridView("매도취소", sCode, sName, ToInt(orderPrice), ToInt(notTradeNumber));

                                    if (sellCancelDirectCheckBox.Checked == true)
                                    {
                                        // sellStockDirect also lowers the balance grid's orderable
                                        // quantity once its order is accepted.
                                        this.sellStockDirect("주식주문", sAccNo, 2, sCode, ToInt(notTradeNumber), 0, "03", "", sName);
                                    }
                                    outstandingDataGridView.Rows.RemoveAt(i);
                                    break;
                                }
                                else
                                {
                                    // The row stays, so the cancel is retried on the next
                                    // even-second pass.
                                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                                    CommonFunction.WriteMessage(messagTextBox, "매도주문 취소가 실패하였습니다.");
                                    CommonFunction.WriteMessage(messagTextBox, "[매도취소요청]" + "[" + sCode + "]" + "[" + sName + "]");
                                }
                            }
                        }

                    }
                }
            }

            //당일 매수_종가

            if (isTrading && this.autoBuyAllCheckBox.Checked == true
                && this.allBuyCheckBox.Checked == true
                && stringbuyTime.Equals(nowTime) && isAllBuy == true)
            {
                // isAllBuy is cleared before buying so only one pass runs during the matching
                // minute. Both buy schedules also need isTrading and autoBuyAllCheckBox, besides
                // their own check box.
                isAllBuy = false;
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "[당일매수(종가)가 실행 되었습니다]");
                allBuyStock();
            }

            //당일 매수_시초가
            if (isTrading && this.autoBuyAllCheckBox.Checked == true
                && this.allBuy2CheckBox.Checked == true
                && stringbuyTime2.Equals(nowTime) && isAllBuy2 == true)
            {
                // The opening schedule has its own picker and flag but calls the same allBuyStock,
                // so both passes apply the same filters and amounts.
                isAllBuy2 = false;
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "[당일매수(시초가)가 실행 되었습니다]");
                allBuyStock();
            }
        }

        /*******************************************************
         * 전체 매수
         *******************************************************/
        private void allBuyStock()
        {
            // stockCount starts at the number of balance rows and rises with each buy sent, so
            // holdings plus new buys are capped by totalCountNumericUpDown. With 8 holdings and a
            // limit of 10, at most 2 buys are sent.
            int stockCount = this.stockDataGridView.RowCount;
            int totalCount = (int)this.totalCountNumericUpDown.Value;
            int totalBuyCount = 0;

            // Every row of the condition grid is visited in display order. Once the limit is
            // reached, each remaining row only logs that the maximum is exceeded.
            for (int i = 0; i < conditionItemDataGridView.RowCount; i++)
            {
                string stockCode = this.conditionItemDataGridView["조건종목_종목코드", i].Value.ToString();
                string stockName = this.conditionItemDataGridView["조건종목_종목명", i].Value.ToString();
                string 구분 = this.conditionItemDataGridView["조건종목_구분", i].Value.ToString();
                string 조건식명 = this.conditionItemDataGridView["조건종목_조건식", i].Value.ToString();
                
                if (stockCount < totalCount)
                {

                    int nowPrice = 0;
                    // A missing or empty current price becomes 0. That later gives a quantity of
                    // 0, so no order is sent, unless oneBuyCheckBox is checked.
                    string value = this.conditionItemDataGridView["조건종목_현재가", i].Value?.ToString() ?? "";
                    if (String.IsNullOrEmpty(value))
                    {
                        nowPrice = 0;
                    }
                    else
                    {
                        // Commas are removed before int.Parse, so 73,500 becomes 73500. Text that
                        // still is not an integer throws.
                        nowPrice = int.Parse(value.Replace(",", ""));
                    }

                    // Only rows whose 구분 matches a checked kind are bought: 포착 with the first box,
                    // 편입 with the second and 이탈 with the third.
                    if ((this.allBuyItem1CheckBox.Checked == true && "포착".Equals(구분))
                        || (this.allBuyItem2CheckBox.Checked == true && "편입".Equals(구분))
                        || (this.allBuyItem3CheckBox.Checked == true && "이탈".Equals(구분))
                        )
                    {
                        // A row is dropped if its code is already in the balance grid or the
                        // unfilled-order grid. When reBuyCheckBox is checked, it is also dropped
                        // if the code is in buyItemList.
                        bool canBuy = true;
                        // 잔고에 이미 해당 종목이 있다면 제외 한다.
                        for (int j = 0; j < stockDataGridView.RowCount; j++)
                        {
                            if (stockCode.Equals(stockDataGridView["잔고_종목코드", j].Value.ToString()))
                            {
                                canBuy = false;
                                break;
                            }
                        }
                        // 미체결중인 것도 제외 합니다.
                        for (int j = 0; j < outstandingDataGridView.RowCount; j++)
                        {
                            if (stockCode.Equals(outstandingDataGridView["미체결_종목코드", j].Value.ToString()))
                            {
                                canBuy = false;
                                break;
                            }
                        }
                        // 재매수 체크시 매수했던 종목도 제외 한다.
                        if (this.reBuyCheckBox.Checked)
                        {
                            for (int j = 0; j < buyItemList.Count; j++)
                            {
                                ItemInfo item = buyItemList[j];
                                if (stockCode.Equals(item.itemCode))
                                {
                                    canBuy = false;
                                    break;
                                }
                            }
                        }

                        if (canBuy)
                        {
                            // After every fifth buy in this pass, the UI thread sleeps 1.2 seconds
                            // before the next order. With 12 buys, the sleeps come before the 6th
                            // and the 11th.
                            if (totalBuyCount % 5 == 0 && totalBuyCount != 0)
                            {
                                System.Threading.Thread.Sleep(1200);

                            }

                            // 종목당 일반 매수금액을 설정에 넣어준다.
                            int amount = 0;
                            // 조건식별 적용
                            if (this.useOnecAmoutCheckBox.Checked)
                            {
                                // With useOnecAmoutCheckBox checked, every stock gets the amount
                                // shown in onceAmountLabel.
                                amount = ToInt(this.onceAmountLabel.Text);
                            }
                            else
                            {
                                // Otherwise the row's condition name picks the amount. A name
                                // missing from Common.conditionObjectList gets the onceAmountLabel
                                // amount. A name equal to one of the seven buy condition combo
                                // boxes gets that box's amount, and the first match wins. A known
                                // name matching none of them leaves amount at 0.
                                ConditonObject conditonObject = Common.conditionObjectList.Find(o => o.조건식명.Equals(조건식명));
                                if (conditonObject == null)
                                {
                                    amount = ToInt(this.onceAmountLabel.Text);
                                }
                                else if (conditonObject.조건식명.Equals(this.buyConditionComboBox.Text))
                                {
                                    amount = (int)this.buyCondAmountNumericUpDown.Value;
                                }
                                else if (conditonObject.조건식명.Equals(this.buyConditionComboBox2.Text))
                                {
                                    amount = (int)this.buyCondAmountNumericUpDown2.Value;
                                }
                                else if (conditonObject.조건식명.Equals(this.buyConditionComboBox3.Text))
                                {
                                    amount = (int)this.buyCondAmountNumericUpDown3.Value;
                                }
                                else if (conditonObject.조건식명.Equals(this.buyConditionComboBox4.Text))
                                {
                                    amount = (int)this.buyCondAmountNumericUpDown4.Value;
                                }
                                else if (conditonObject.조건식명.Equals(this.buyConditionComboBox5.Text))
                                {
                                    amount = (int)this.buyCondAmountNumericUpDown5.Value;
                                }
                                else if (conditonObject.조건식명.Equals(this.buyConditionComboBox6.Text))
                                {
                                    amount = (int)this.buyCondAmountNumericUpDown6.Value;
                                }
                                else if (conditonObject.조건식명.Equals(this.buyConditionComboBox7.Text))
                                {
                                    amount = (int)this.buyCondAmountNumericUpDown7.Value;
                                }
                            }

                            int nowQty = 0;
                            if (this.oneBuyCheckBox.Checked)
                            {
                                nowQty = 1;
                            }
                            else
                            {
                                // The quantity is the amount divided by the price, remainder
                                // dropped: 1,000,000 at 73,500 gives 13 shares. An amount below
                                // the price gives 0, and the stock is skipped.
                                nowQty = nowPrice > 0 ? amount / nowPrice : 0;
                            }

                            if (nowQty > 0)
                            {
                                // Both counters advance whether or not SendOrder accepted the
                                // order, so a refused order still uses up a slot.
                                buyDayStock(stockCode, nowPrice, nowQty);
                                totalBuyCount++;
                                stockCount++;
                            }
                        }
                    }
                }
                else
                {
                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messagTextBox, "최대종목수를 초과 하였습니다.");
                    CommonFunction.WriteMessage(messagTextBox, "[당일매수][" + stockCode + "][" + stockName + "]");
                }
            }
        }

        //당일 매수
        private void buyDayStock(string stockCode, int nowPrice, int nQty)
        {
            // Sends one day-buy order for allBuyStock. The name from GetMasterCodeName is used for
            // the log and the buyItemList entry.
            String stockName = openApi.GetMasterCodeName(stockCode);
            String sAccNo = accountLabel.Text;
            int nPrice = nowPrice;
            // With the kind set to 03, the price sent and recorded becomes 0, which the auto-order
            // log shows as 시장가.
            String hogaGb = "03";
            if (nQty > 0)
            {
                if ("03".Equals(hogaGb))
                {
                    nPrice = 0;
                }
                else if ("00".Equals(hogaGb))
                {
                    nPrice = getLimitOrderPrice(stockCode, nPrice, (int)this.buyHogaNumericUpDown.Value);
                }

                // Order type 1, with the account from accountLabel and an empty original order
                // number.
                int ret = openApi.SendOrder("주식주문", sAccNo, 1, stockCode, nQty, nPrice, hogaGb, "");

                if (ret == 0)
                {
                    insertAutoDataGridView("당일매수", stockCode, stockName, nPrice, nQty);
                    
                    // DAY_BUY_COUNT counts only orders that SendOrder accepted.
                    DAY_BUY_COUNT++;

                    // Removing first and then adding leaves exactly one buyItemList entry for this
                    // code, even if it was bought before.
                    removeBuyItemList(stockCode, stockName);
                    // 중복 매수를 막기위해 리스트에 해당 종목을 넣어준다. 
                    ItemInfo item = new ItemInfo(stockCode, stockName);
                    this.buyItemList.Add(item);
                    return;
                }
                else
                {
                    // A refused order leaves buyItemList unchanged and logs the return code.
                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messagTextBox, "자동주문 매수주문이 실패하였습니다.");
                    CommonFunction.WriteMessage(messagTextBox, "[자동주문 매수요청 실패]" + "[" + stockCode + "][" + stockName + "]" + "[" + ret.ToString() + "]");
                }
            }
        }




        /// <summary>
        /// Keeps control enablement in step with the current options. The buy time pickers are
        /// disabled while buyTimeCheckBox is checked. The market (03) and limit (00) order kinds
        /// switch the price-offset and cancel controls that timer1_Tick reads.
        /// </summary>
        private void setAllDisplay()
        {

            // 시간체크
            if (buyTimeCheckBox.Checked)
            {
                this.buyTimePicker1.Enabled = false;
                this.buyTimePicker2.Enabled = false;
            }
            else
            {
                this.buyTimePicker1.Enabled = true;
                this.buyTimePicker2.Enabled = true;
            }

            // 매수주문 방식에 따른.
            string strHogaGb = this.optionBuyComboBox.Text.Substring(0, 2);
            // Only the first two characters of the combo text are compared, so each item must
            // start with 03 or 00. Shorter text makes Substring throw, and any other prefix leaves
            // the controls as they were.
            if ("03".Equals(strHogaGb))       // 시장가
            {
               this.buyHogaNumericUpDown.Enabled = false;
                this.buyHogaLabel.Enabled = false;
                this.buyWaitSecondNumericUpDown.Enabled = false;
                this.buyCancelCheckBox.Enabled = false;
                this.buyCancelDirectCheckBox.Enabled = false;

                // timer1_Tick reads Checked, not Enabled. That is why the boxes are also
                // unchecked: a disabled but checked box would still cancel orders.
                this.buyCancelCheckBox.Checked = false;
                this.buyCancelDirectCheckBox.Checked = false;
            }
            else if ("00".Equals(strHogaGb))  // 지정가
            {
               this.buyHogaNumericUpDown.Enabled = true;
                this.buyHogaLabel.Enabled = true;
                this.buyWaitSecondNumericUpDown.Enabled = true;
                this.buyCancelCheckBox.Enabled = true;
                this.buyCancelDirectCheckBox.Enabled = true;
            }

            // 매도주문 방식에 따른.
            string strHogaGb2 = this.optionSellComboBox.Text.Substring(0, 2);
            if ("03".Equals(strHogaGb2))       // 시장가
            {
                this.sellHogaNumericUpDown.Enabled = false;
                this.sellHogaLabel.Enabled = false;
                this.sellCancelCheckBox.Enabled = false;
                this.sellWaitSecondNumericUpDown.Enabled = false;
                this.sellCancelDirectCheckBox.Enabled = false;

                this.sellCancelCheckBox.Checked = false;
                this.sellCancelDirectCheckBox.Checked = false;
            }
            else if ("00".Equals(strHogaGb2))  // 지정가
            {
                this.sellHogaNumericUpDown.Enabled = true;
                this.sellHogaLabel.Enabled = true;
                this.sellCancelCheckBox.Enabled = true;
                this.sellWaitSecondNumericUpDown.Enabled = true;
                this.sellCancelDirectCheckBox.Enabled = true;
            }

        }

        private void optionBuyComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each of these handlers reruns the whole setAllDisplay refresh so enablement follows
            // the latest choice.
            setAllDisplay();
        }

        private void optionSellComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            setAllDisplay();
        }

        private void allBuyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // setAllDisplay does not read allBuyCheckBox itself; this handler only triggers a full
            // refresh.
            setAllDisplay();
        }

        // Mono raises no SortCompare and its own sort compares numbers through an integer difference; there a header click
        // sorts the rows again through the grid's SortCompare handler, a second click on the same column reversing the order.
        private void sortThroughHandler(DataGridView grid, DataGridViewSortCompareEventHandler sortCompare)
        {
            // sortedColumn and direction are captured by the click handler and persist between
            // clicks on this grid. Each call adds another handler, so it should be made only once
            // per grid.
            DataGridViewColumn sortedColumn = null;
            int direction = 1;
            grid.ColumnHeaderMouseClick += (sender, e) =>
            {
                DataGridViewColumn column = grid.Columns[e.ColumnIndex];
                // Columns not set to automatic sort mode are left alone.
                if (column.SortMode != DataGridViewColumnSortMode.Automatic) return;
                // The first click on column A gives 1 (ascending), a second click on A gives -1,
                // and a click on column B then resets to 1.
                direction = column == sortedColumn ? -direction : 1;
                sortedColumn = column;
                grid.Sort(System.Collections.Generic.Comparer<DataGridViewRow>.Create((row1, row2) =>
                {
                    // The comparer builds the same arguments the grid would pass, including both
                    // rows' indices, and calls the given handler directly.
                    var args = new DataGridViewSortCompareEventArgs(column, row1.Cells[column.Index].Value, row2.Cells[column.Index].Value, row1.Index, row2.Index);
                    sortCompare(grid, args);
                    // If the handler did not set Handled, the cell values are compared as text
                    // with string.Compare. Multiplying by direction flips the result for
                    // descending order.
                    return direction * (args.Handled ? args.SortResult : string.Compare(Convert.ToString(args.CellValue1), Convert.ToString(args.CellValue2)));
                }));
                // The header glyph is updated to match the direction just applied.
                column.HeaderCell.SortGlyphDirection = direction > 0 ? SortOrder.Ascending : SortOrder.Descending;
            };
        }

        /// <summary>
        /// Compares numeric columns of the balance grid as doubles after removing commas, with
        /// empty cells counted as 0. For example, 1,250 against 980 gives SortResult 1. Other
        /// columns are left unhandled and fall back to the default comparison.
        /// </summary>
        private void stockDataGridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            if (e.Column.Name.Equals("잔고_평가손익")
                || e.Column.Name.Equals("잔고_수익률")
                || e.Column.Name.Equals("잔고_매입가")
                || e.Column.Name.Equals("잔고_보유수량")
                || e.Column.Name.Equals("잔고_가능수량")
                || e.Column.Name.Equals("잔고_현재가")
                || e.Column.Name.Equals("잔고_매입금액")
                || e.Column.Name.Equals("잔고_평가금액")
                || e.Column.Name.Equals("잔고_분할매수횟수")
                || e.Column.Name.Equals("잔고_분할매수횟수이익")
                || e.Column.Name.Equals("잔고_목표수익율")
                || e.Column.Name.Equals("잔고_스탑기준율")
                )
            {
                // 숫자 정렬
                Double valueA = String.IsNullOrEmpty(e.CellValue1.ToString()) ? 0 : Convert.ToDouble(e.CellValue1.ToString().Replace(",", String.Empty));
                Double valueB = String.IsNullOrEmpty(e.CellValue2.ToString()) ? 0 : Convert.ToDouble(e.CellValue2.ToString().Replace(",", String.Empty));

                if (valueA > valueB)
                {
                    e.SortResult = 1;
                }
                else if (valueA < valueB)
                {
                    e.SortResult = -1;
                }
                else
                {
                    e.SortResult = 0;
                }

                // Handled tells the grid, or sortThroughHandler, to use SortResult instead of its
                // own comparison.
                e.Handled = true;
            }
        }

        private void stockDataGridView_CellContentClick_1(object sender, DataGridViewCellEventArgs e)
        {
            // Column 1 sells all of the orderable quantity and column 2 sells half of it, rounded
            // down. For example, 7 shares gives 3. Both ask for confirmation first. Columns 3 and
            // 4 only save the exclude flags through saveOrder.
            // Mono raises no CurrentCellDirtyStateChanged, so the clicked box's new value is committed here before it is read.
            this.stockDataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
            // Header clicks have RowIndex -1 and are ignored by every branch. Columns other than 1
            // to 4 do nothing.
            if (e.ColumnIndex == 1 && e.RowIndex != -1)
            {
                // 전체매도
                int rowIndex = e.RowIndex;
                string stockCode = stockDataGridView["잔고_종목코드", rowIndex].Value.ToString();
                string stockName = stockDataGridView["잔고_종목명", rowIndex].Value.ToString();
                // The orderable quantity, not the held quantity, is what gets sold.
                int stockCount = ToInt(stockDataGridView["잔고_가능수량", rowIndex].Value);
                int stockNowPrice = ToInt(stockDataGridView["잔고_현재가", rowIndex].Value);

                using (new CenterWinDialog(this))
                {
                    // Nothing is sold unless the answer is Yes. The prompt warns that this manual
                    // sell ignores the 매도제외 flag.
                    if (MessageBox.Show("" + "해당종목을 전체매도 하시겠습니까 ? " + "\n\r(매도제외 체크한 종목도 매도됩니다.) " + "\n\r\n\r종목명 : " + stockName + "\n\r매도수량 : " + stockCount.ToString(), "수동매도(전체)", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(messagTextBox, "[수동전체매도]" + "[" + stockName + "]" + "[" + stockCount + "]");
                        // sellStock gets the current price shown in the grid and the label 전체매도.
                        sellStock(stockCode, stockNowPrice, stockCount, "전체매도");
                    }
                }
                return;
            }
            else if (e.ColumnIndex == 2 && e.RowIndex != -1)
            {
                // 절반매도
                int rowIndex = e.RowIndex;
                string stockCode = stockDataGridView["잔고_종목코드", rowIndex].Value.ToString();
                string stockName = stockDataGridView["잔고_종목명", rowIndex].Value.ToString();
                int stockCount = ToInt(stockDataGridView["잔고_가능수량", rowIndex].Value);
                int stockNowPrice = ToInt(stockDataGridView["잔고_현재가", rowIndex].Value);

                // An orderable quantity of 1 gives 0 here, and the confirmation is still shown
                // with 0.
                stockCount = stockCount / 2;

                using (new CenterWinDialog(this))
                {
                    if (MessageBox.Show("" + "해당종목을 절반매도 하시겠습니까 ? " + "\n\r(매도제외 체크한 종목도 매도됩니다.) " + "\n\r\n\r종목명 : " + stockName + "\n\r매도수량 : " + stockCount.ToString(), "수동매도(절반)", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(messagTextBox, "[수동절반매도]" + "[" + stockName + "]" + "[" + stockCount + "]");
                        sellStock(stockCode, stockNowPrice, stockCount, "절반매도");
                    }
                }
                return;
            }
            else if (e.ColumnIndex == 3 && e.RowIndex != -1)
            {
                // 매도제외 설정
                int rowIndex = e.RowIndex;
                string stockName = stockDataGridView["잔고_종목명", rowIndex].Value.ToString();
                // CommitEdit has already stored the new check state, so the value read is the
                // state after the click.
                bool sellExclude = Convert.ToBoolean(stockDataGridView["잔고_매도제외", rowIndex].Value);

                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "[매도제외설정]" + "[" + stockName + "]" + "[" + sellExclude.ToString() + "]");

                saveOrder();

                return;
            }
            else if (e.ColumnIndex == 4 && e.RowIndex != -1)
            {
                // 매수제외 설정
                int rowIndex = e.RowIndex;
                string stockName = stockDataGridView["잔고_종목명", rowIndex].Value.ToString();
                bool buyExclude = Convert.ToBoolean(stockDataGridView["잔고_매수제외", rowIndex].Value);

                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "[매수제외설정]" + "[" + stockName + "]" + "[" + buyExclude.ToString() + "]");
                saveOrder();
                return;

            }
        }

        /// <summary>
        /// Gives the unfilled-order grid the same numeric comparison for its quantity and price
        /// columns. Time, code and name columns fall through to the default text comparison.
        /// </summary>
        private void outstandingDataGridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            if (e.Column.Name.Equals("미체결_주문수량")
                || e.Column.Name.Equals("미체결_주문가격")
                || e.Column.Name.Equals("미체결_미체결수량")
                || e.Column.Name.Equals("미체결_현재가")
                )
            {
                // 숫자 정렬
                Double valueA = String.IsNullOrEmpty(e.CellValue1.ToString()) ? 0 : Convert.ToDouble(e.CellValue1.ToString().Replace(",", String.Empty));
                Double valueB = String.IsNullOrEmpty(e.CellValue2.ToString()) ? 0 : Convert.ToDouble(e.CellValue2.ToString().Replace(",", String.Empty));

                if (valueA > valueB)
                {
                    e.SortResult = 1;
                }
                else if (valueA < valueB)
                {
                    e.SortResult = -1;
                }
                else
                {
                    e.SortResult = 0;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Gives the day-trade grid numeric comparison for its volume, price, profit and rate
        /// columns. A rate of -2.35 sorts below 0.5 because the values are parsed as doubles, not
        /// compared as text.
        /// </summary>
        private void dayDataGridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            if (e.Column.Name.Equals("당일_체결량")
                || e.Column.Name.Equals("당일_매입단가")
                || e.Column.Name.Equals("당일_체결가")
                || e.Column.Name.Equals("당일_당일매도손익")
                || e.Column.Name.Equals("당일_손익율")
                )
            {
                // 숫자 정렬
                Double valueA = String.IsNullOrEmpty(e.CellValue1.ToString()) ? 0 : Convert.ToDouble(e.CellValue1.ToString().Replace(",", String.Empty));
                Double valueB = String.IsNullOrEmpty(e.CellValue2.ToString()) ? 0 : Convert.ToDouble(e.CellValue2.ToString().Replace(",", String.Empty));

                if (valueA > valueB)
                {
                    e.SortResult = 1;
                }
                else if (valueA < valueB)
                {
                    e.SortResult = -1;
                }
                else
                {
                    e.SortResult = 0;
                }

                e.Handled = true;
            }
        }

     

        /// <summary>
        /// Gives the condition-stock grid numeric comparison for price, change, volume, traded
        /// value and inclusion count. Empty cells count as 0, so they sort with zero values.
        /// </summary>
        private void conditionItemDataGridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            if (e.Column.Name.Equals("조건종목_현재가") || e.Column.Name.Equals("조건종목_등락률")
                || e.Column.Name.Equals("조건종목_거래량")|| e.Column.Name.Equals("조건종목_전일대비")
                || e.Column.Name.Equals("조건종목_거래대금") 
                || e.Column.Name.Equals("조건종목_편입횟수"))
            {
                // 숫자 정렬
                Double valueA = String.IsNullOrEmpty(e.CellValue1.ToString()) ? 0 : Convert.ToDouble(e.CellValue1.ToString().Replace(",", String.Empty));
                Double valueB = String.IsNullOrEmpty(e.CellValue2.ToString()) ? 0 : Convert.ToDouble(e.CellValue2.ToString().Replace(",", String.Empty));

                if (valueA > valueB)
                {
                    e.SortResult = 1;
                }
                else if (valueA < valueB)
                {
                    e.SortResult = -1;
                }
                else
                {
                    e.SortResult = 0;
                }

                e.Handled = true;
            }

        }

        /// <summary>
        /// Gives the sell-condition grid numeric comparison for its price, orderable quantity and
        /// change columns; its other columns use the default comparison.
        /// </summary>
        private void conditionISellDataGridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            if (e.Column.Name.Equals("매도조건_현재가")
                || e.Column.Name.Equals("매도조건_가능수량")
                || e.Column.Name.Equals("매도조건_등락률")
                || e.Column.Name.Equals("매도조건_전일대비")
                )
            {
                // 숫자 정렬
                Double valueA = String.IsNullOrEmpty(e.CellValue1.ToString()) ? 0 : Convert.ToDouble(e.CellValue1.ToString().Replace(",", String.Empty));
                Double valueB = String.IsNullOrEmpty(e.CellValue2.ToString()) ? 0 : Convert.ToDouble(e.CellValue2.ToString().Replace(",", String.Empty));

                if (valueA > valueB)
                {
                    e.SortResult = 1;
                }
                else if (valueA < valueB)
                {
                    e.SortResult = -1;
                }
                else
                {
                    e.SortResult = 0;
                }

                e.Handled = true;
            }

        }
    }
}
