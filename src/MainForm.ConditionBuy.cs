/*
 * Handles each real-time condition-search signal for the main form, and runs the
 * forced-liquidation check and order sequence. ProcessRealConditionUi keeps the condition's item
 * list in step with entries and exits and records buy-condition hits in conditionItemDataGridView.
 * When isTrading and autoBuyCheckBox are both set, it passes a new entry through time-window,
 * open-order, holding, split-buy and count limits before sending a buy; sell-condition entries
 * sell held stock at a configured rate and log a row in conditionISellDataGridView. checkTimeSell
 * decides when a holding's 강제청산 time has come, and timeSellStockAsync then cancels that code's
 * open orders before selling the rest. Both share timeSellLockList, keyed by code and force time,
 * which blocks repeat runs until the stored time passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;
using System.Management;

namespace TelviDex
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Called once per signal with values already pulled from it. Both the buy block and the
        /// sell block test the condition name, so a name chosen in both kinds of combo box runs
        /// both. The early returns in the buy path skip the isAccount2 and searchRealStock steps at
        /// the end; every other path reaches them.
        /// </summary>
        private void ProcessRealConditionUi(WsRealConditionData data, ConditonObject conditionObject, string strConditionName, string 종목코드, string 종목명, int 현재가, string 등락률, int 전일대비, int 거래량)
        {
            // Every signal first drops the code from the condition's item list, and an entry adds it
            // back, so the list holds each code in the condition once and none that has left it.
            conditionObject.itemObjetList.RemoveAll(o => o.종목코드 == 종목코드);
            // Only an "I" signal re-adds the code, using the price and volume values passed in
            // with this signal.
            if ("I".Equals(data.EntType)) conditionObject.itemObjetList.Add(new ItemObject(종목코드, 종목명, 현재가, 등락률, 전일대비, 거래량));

            // 구분 stays empty for any EntType other than "I" or "D"; in the buy branch below it is
            // only written to a new row, which is always an "I" case.
            string 구분 = "";
            if ("I".Equals(data.EntType))
            {
                구분 = "편입";
            }
            else if ("D".Equals(data.EntType))
            {
                구분 = "이탈";
            }
            /****************************** 매수 조건식 종류별 처리 : 시작 ******************************/
            if (strConditionName.Equals(this.buyConditionComboBox.Text) || strConditionName.Equals(this.buyConditionComboBox2.Text) ||
                strConditionName.Equals(this.buyConditionComboBox3.Text) || strConditionName.Equals(this.buyConditionComboBox4.Text) ||
                strConditionName.Equals(this.buyConditionComboBox5.Text) || strConditionName.Equals(this.buyConditionComboBox6.Text) ||
                strConditionName.Equals(this.buyConditionComboBox7.Text))
            {

                if (data.EntType.Equals("I"))
                {
                    CommonFunction.WriteMessage(messagTextBox, "[매수조건식 종목편입][" + strConditionName + "][" + 종목코드 + "][" + 종목명 + "]");

                    bool isNewRow = true;
                    int rowIndex = 0;
                    // Linear scan for the first row holding this code; rowIndex is only used when
                    // a match sets isNewRow to false.
                    for (int dr = 0; dr < conditionItemDataGridView.RowCount; dr++)
                    {
                        if (종목코드.Equals(conditionItemDataGridView["조건종목_종목코드", dr].Value.ToString()))
                        {
                            rowIndex = dr;
                            isNewRow = false;
                            break;
                        }
                    }
                    //처음 편입
                    if (isNewRow)
                    {
                        // New rows go in at index 0, so the latest first entry sits at the top and
                        // every write below targets row 0.
                        this.conditionItemDataGridView.Rows.Insert(0);
                        conditionItemDataGridView["조건종목_구분", 0].Value = 구분;
                        conditionItemDataGridView["조건종목_종목코드", 0].Value = 종목코드;
                        conditionItemDataGridView["조건종목_종목명", 0].Value = 종목명;
                        conditionItemDataGridView["조건종목_현재가", 0].Value = string.Format("{0:N0}", 현재가);
                        conditionItemDataGridView["조건종목_등락률", 0].Value = string.Format("{0:F2}", 등락률);
                        conditionItemDataGridView["조건종목_전일대비", 0].Value = string.Format("{0:N0}", 전일대비);
                        conditionItemDataGridView["조건종목_거래량", 0].Value = string.Format("{0:N0}", 거래량);
                        conditionItemDataGridView["조건종목_거래대금", 0].Value = "0";
                        conditionItemDataGridView["조건종목_조건식", 0].Value = strConditionName;
                        conditionItemDataGridView["조건종목_구분", 0].Style.BackColor = System.Drawing.Color.Yellow;
                        conditionItemDataGridView["조건종목_시간", 0].Value = DateTime.Now.ToString("HH:mm:ss");
                        conditionItemDataGridView["조건종목_매수", 0].Value = "매수";
                        // The count starts as the string "1"; the else branch reads it back
                        // through ToString and comma removal, so it parses whether the cell holds
                        // that string or the int written on a later entry.
                        conditionItemDataGridView["조건종목_편입횟수", 0].Value = "1";
                        conditionItemDataGridView.ClearSelection();
                    }
                    else
                    {
                        // Each repeat entry increments the count and marks the row as 편입 again,
                        // for example 3 becomes 4, and overwrites the condition name with the one
                        // that fired.
                        int 편입횟수 = int.Parse(conditionItemDataGridView["조건종목_편입횟수", rowIndex].Value.ToString().Replace(",", ""));
                        conditionItemDataGridView["조건종목_편입횟수", rowIndex].Value = (++편입횟수);
                        conditionItemDataGridView["조건종목_구분", rowIndex].Value = "편입";
                        conditionItemDataGridView["조건종목_조건식", rowIndex].Value = strConditionName;
                        conditionItemDataGridView["조건종목_구분", rowIndex].Style.BackColor = System.Drawing.Color.Yellow;
                    }
                    //  여기에 조건식 자동매수해야함
                    Console.WriteLine("조건식 자동매수 ===" + this.isTrading);
                    Console.WriteLine("조건식 자동매수 ===" + autoBuyCheckBox.Checked);
                    // Auto-buy needs both the global trading flag and the auto-buy box; otherwise
                    // the entry is only shown in the grid.
                    if (this.isTrading && autoBuyCheckBox.Checked)
                    {
                        bool isSplitBuy = false;   //해당조건식 종목 분할매수일경우 체크
                        int 기존매수횟수 = 0;
                        int 분할매수금액 = 0;
                        // Both picker times and the clock become HHmm strings so they compare as
                        // integers, for example 0900 ≤ 1005 ≤ 1520 passes while 1525 fails. The
                        // window is inclusive at both ends and does not wrap past midnight.
                        string sHHmm1 = this.buyTimePicker1.Value.ToString("HH") + this.buyTimePicker1.Value.ToString("mm");
                        string sHHmm2 = this.buyTimePicker2.Value.ToString("HH") + this.buyTimePicker2.Value.ToString("mm");
                        string nowTime = DateTime.Now.ToString("HHmm");
                        //선택한 시간에만 자동매수
                        if (int.Parse(sHHmm1) <= int.Parse(nowTime) && int.Parse(nowTime) <= int.Parse(sHHmm2))
                        {

                            int stockIndex = -1;
                            for (int dr = 0; dr < this.stockDataGridView.RowCount; dr++)
                            { //조건식에서 편입된종목이 계좌 보유종목일 경우 기존 보유횟수 가져오기
                                // A null code cell compares as an empty string, so blank rows
                                // never match.
                                if (종목코드.Equals(this.stockDataGridView["잔고_종목코드", dr].Value == null ? "" : this.stockDataGridView["잔고_종목코드", dr].Value.ToString()))
                                {
                                    stockIndex = dr;
                                    break;
                                }
                            }
                            // Any unfilled order for the code stops the buy before holding checks,
                            // so an entry is never stacked on an outstanding order.
                            for (var rr = 0; rr < outstandingDataGridView.RowCount; rr++)
                            {
                                if (종목코드.Equals(outstandingDataGridView["미체결_종목코드", rr].Value == null ? "" : outstandingDataGridView["미체결_종목코드", rr].Value.ToString()))
                                {
                                    writeBuySkip("조건식", 종목코드, 종목명, "미체결 주문이 있는 종목입니다.");
                                    return;
                                }
                            }
                            // A held code can only be bought again as a split buy, which requires
                            // tradingviewCheckBox.
                            if (stockIndex >= 0)
                            {
                                if (!this.tradingviewCheckBox.Checked)
                                {
                                    writeBuySkip("조건식", 종목코드, 종목명, "이미 보유중인 종목입니다.(분할매수 미허용)");
                                    return;
                                }
                                decimal 매입금액 = ToLong(this.stockDataGridView["잔고_매입금액", stockIndex].Value);
                                기존매수횟수 = ToInt(this.stockDataGridView["잔고_조건식매수횟수", stockIndex].Value);
                                // The split amount is the fixed value unless
                                // tradingviewRadioButton1 is checked; then it is a percentage of
                                // the current purchase amount. For example, 매입금액 2,000,000 at 10
                                // gives 200,000. The percent box value is truncated to an int
                                // before use.
                                분할매수금액 = (int)this.tradingviewCountNumericUpDown.Value;
                                if (this.tradingviewRadioButton1.Checked)
                                {
                                    분할매수금액 = (int)(매입금액 * ((int)this.tradingviewPercentNumericUpDown.Value * 0.01M));
                                }
                                decimal 최대한도 = this.tradingviewMaxNumericUpDown.Value;
                                int 최대횟수 = (int)this.tradingviewMaxCountNumericUpDown.Value;
                                // The limit is tested against the amount already bought, not
                                // including this buy, so one last split buy can take the total
                                // past 최대한도.
                                if (this.tradingviewMaxCheckBox.Checked && 매입금액 > 최대한도)
                                {
                                    writeBuySkip("조건식", 종목코드, 종목명, "조건식 분할매수 최대한도를 초과 하였습니다.[매입금액:" + string.Format("{0:N0}", 매입금액) + "][최대한도:" + string.Format("{0:N0}", 최대한도) + "]");
                                    return;
                                }
                                // With 최대횟수 3, a stock bought 3 times is skipped; one bought 2
                                // times goes on and becomes 3 at the increment below, which is
                                // written back only if the order succeeds.
                                if (this.tradingviewMaxCountCheckBox.Checked && 기존매수횟수 >= 최대횟수)
                                {
                                    writeBuySkip("조건식", 종목코드, 종목명, "조건식 분할매수 최대횟수를 초과 하였습니다.[매수횟수:" + 기존매수횟수.ToString() + "][최대횟수:" + 최대횟수.ToString() + "]");
                                    return;
                                }
                                기존매수횟수 = 기존매수횟수 + 1;
                                isSplitBuy = true;
                            }
                            else
                            {
                                // buyItemList gets a code after every successful order here, so
                                // with reBuyCheckBox checked a code bought earlier is not bought
                                // again once it is no longer held.
                                if (reBuyCheckBox.Checked && buyItemList.Exists(o => 종목코드.Equals(o.itemCode)))
                                {
                                    writeBuySkip("조건식", 종목코드, 종목명, "당일 매수했던 종목입니다.(매도후 재매수 안함 설정)");
                                    return;
                                }
                                int 최대종목수 = (int)this.totalCountNumericUpDown.Value;
                                // Each row of the holdings grid counts as one held stock.
                                int 보유종목수 = this.stockDataGridView.RowCount;
                                if (보유종목수 >= 최대종목수)
                                {
                                    writeBuySkip("조건식", 종목코드, 종목명, "최대종목수를 초과 하였습니다.[최대종목수:" + 최대종목수.ToString() + "][보유종목수:" + 보유종목수.ToString() + "]");
                                    return;
                                }
                            }
                            string sAccNo = accountLabel.Text; // 계좌번호
                            // The first two characters of the combo box text are used as the
                            // order-type code sent with the order and tested below.
                            string sHogaGb = this.optionBuyComboBox.Text.Substring(0, 2); // 거래구분
                            // Amount priority: split-buy amount, then the shared one-time amount,
                            // then the amount paired with whichever buy combo box matches the
                            // condition name, tested 1 to 7. If nothing matches, the amount stays
                            // 0 and the buy is skipped below.
                            int 매수금액 = 0;
                            if (isSplitBuy)
                            {
                                매수금액 = 분할매수금액;
                            }
                            else if (useOnecAmoutCheckBox.Checked)
                            {
                                매수금액 = ToInt(this.onceAmountLabel.Text);
                            }
                            else if (conditionObject.조건식명.Equals(this.buyConditionComboBox.Text))
                            {
                                매수금액 = (int)this.buyCondAmountNumericUpDown.Value;
                            }
                            else if (conditionObject.조건식명.Equals(this.buyConditionComboBox2.Text))
                            {
                                매수금액 = (int)this.buyCondAmountNumericUpDown2.Value;
                            }
                            else if (conditionObject.조건식명.Equals(this.buyConditionComboBox3.Text))
                            {
                                매수금액 = (int)this.buyCondAmountNumericUpDown3.Value;
                            }
                            else if (conditionObject.조건식명.Equals(this.buyConditionComboBox4.Text))
                            {
                                매수금액 = (int)this.buyCondAmountNumericUpDown4.Value;
                            }
                            else if (conditionObject.조건식명.Equals(this.buyConditionComboBox5.Text))
                            {
                                매수금액 = (int)this.buyCondAmountNumericUpDown5.Value;
                            }
                            else if (conditionObject.조건식명.Equals(this.buyConditionComboBox6.Text))
                            {
                                매수금액 = (int)this.buyCondAmountNumericUpDown6.Value;
                            }
                            else if (conditionObject.조건식명.Equals(this.buyConditionComboBox7.Text))
                            {
                                매수금액 = (int)this.buyCondAmountNumericUpDown7.Value;
                            }
                            // A zero price would divide by zero in the quantity step, so it is
                            // rejected here together with a non-positive amount.
                            if (매수금액 <= 0 || 현재가 == 0)
                            {
                                writeBuySkip("조건식", 종목코드, 종목명, "매수금액 또는 현재가가 0 입니다.[매수금액:" + string.Format("{0:N0}", 매수금액) + "][현재가:" + string.Format("{0:N0}", 현재가) + "]");
                            }
                            else
                            {
                                int qty = 0;
                                if (oneBuyCheckBox.Checked)
                                {
                                    qty = 1;
                                }
                                else
                                {
                                    // Integer division drops the remainder: 1,000,000 at 35,000
                                    // gives 28 shares, and 30,000 at 35,000 gives 0, which is
                                    // skipped.
                                    qty = 매수금액 / 현재가;
                                }
                                if (qty <= 0)
                                {
                                    writeBuySkip("조건식", 종목코드, 종목명, "매수금액이 현재가보다 작아 주문하지 않습니다.[매수금액:" + string.Format("{0:N0}", 매수금액) + "][현재가:" + string.Format("{0:N0}", 현재가) + "]");
                                }
                                else
                                {
                                    // The price is rewritten only after the quantity is fixed, so
                                    // the quantity always comes from the signal's price. For "03"
                                    // the price sent is 0; for "00" getLimitOrderPrice works it
                                    // out from the price and buyHogaNumericUpDown.
                                    if ("03".Equals(sHogaGb))
                                    {
                                        현재가 = 0;
                                    }
                                    else if ("00".Equals(sHogaGb))
                                    {
                                        현재가 = getLimitOrderPrice(종목코드, 현재가, (int)this.buyHogaNumericUpDown.Value);
                                    }

                                    // Order type 1 is sent with the request name 주식주문; a return of
                                    // 0 counts as accepted, and any other value is logged as a
                                    // failure.
                                    int lRet = openApi.SendOrder("주식주문", sAccNo, 1, 종목코드,
                                        qty, 현재가, sHogaGb, ""); //주문
                                    CommonFunction.WriteLog("order", "[조건식 매수주문] 결과=" + lRet.ToString() + " [" + 종목코드 + "][" + 종목명 + "][조건식:" + conditionObject.조건식명 + "][수량:" + qty.ToString() + "][가격:" + 현재가.ToString() + "][구분:" + (isSplitBuy ? "분할매수" : "신규매수") + "]");

                                    if (lRet == 0)
                                    {
                                        insertAutoDataGridView("매수주문(조건식:" + conditionObject.조건식명 + ")", 종목코드, 종목명, 현재가, qty);
                                        DAY_BUY_COUNT++;
                                        // Removing before adding keeps at most one buyItemList
                                        // entry per code, however many times it is bought.
                                        removeBuyItemList(종목코드, 종목명);
                                        buyItemList.Add(new ItemInfo(종목코드, 종목명));

                                        if (isSplitBuy)
                                        { //조건식 분할매수일 경우 분할횟수 수정

                                            // The new split count is stored in the holdings grid
                                            // and in the matching Common.orderList entry, then
                                            // saveOrder runs; a first buy changes neither.
                                            for (int dr = 0; dr < this.stockDataGridView.RowCount; dr++)
                                            {
                                                if (종목코드.Equals(this.stockDataGridView["잔고_종목코드", dr].Value.ToString()))
                                                {
                                                    this.stockDataGridView["잔고_조건식매수횟수", dr].Value = 기존매수횟수.ToString();
                                                    break;
                                                }
                                            }
                                            OrderModel orderModel = Common.orderList.Find(o => o.종목코드.Equals(종목코드));
                                            if (orderModel != null)
                                            {
                                                orderModel.구분 = "조건식분할매수";
                                                orderModel.조건식매수횟수 = 기존매수횟수.ToString();
                                            }
                                            saveOrder();
                                        }


                                    }
                                    else
                                    {
                                        CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                                        CommonFunction.WriteMessage(messagTextBox, "자동주문 매수주문이 실패하였습니다.");
                                        CommonFunction.WriteMessage(messagTextBox, "[자동주문 매수요청 실패][" + 종목코드 + "][" + 종목명 + "][" + lRet.ToString() + "]");
                                    }
                                }
                            }
                        }
                        else
                        {
                            writeBuySkip("조건식", 종목코드, 종목명, "매수설정 시간이 아닙니다.[매수시간:" + sHHmm1 + "~" + sHHmm2 + "]");
                        }
                    }

                }
                else if (data.EntType.Equals("D"))
                {
                    CommonFunction.WriteMessage(messagTextBox, "[조건식 종목이탈][" + strConditionName + "][" + 종목코드 + "][" + 종목명 + "]");
                    // Unlike an entry, an exit updates every row with the code, marks it 이탈 in
                    // aqua, and places or cancels no order.
                    for (int dr = 0; dr < conditionItemDataGridView.RowCount; dr++)
                    {
                        if (종목코드.Equals(conditionItemDataGridView["조건종목_종목코드", dr].Value.ToString()))
                        {
                            conditionItemDataGridView["조건종목_구분", dr].Value = "이탈";
                            conditionItemDataGridView["조건종목_조건식", dr].Value = strConditionName;
                            conditionItemDataGridView["조건종목_구분", dr].Style.BackColor = System.Drawing.Color.Aqua;
                        }
                    }
                }
            }
            /****************************** 매수 조건식 종류별 처리 : 종료 ******************************/
            /****************************** 매도 조건식 종류별 처리 : 시작 ******************************/
            if (strConditionName.Equals(this.sellConditionComboBox.Text) || strConditionName.Equals(this.sellConditionComboBox2.Text) ||
                strConditionName.Equals(this.sellConditionComboBox3.Text))
            {
                // Sell-condition exits are ignored; entries act only while isTrading, though the
                // log row below is added whatever the holdings loop does.
                if (data.EntType.Equals("I") && this.isTrading)
                {
                    //여기에 조건식 자동매도 해야함
                    for (int dr = 0; dr < this.stockDataGridView.RowCount; dr++)
                    {
                        if (종목코드.Equals(this.stockDataGridView["잔고_종목코드", dr].Value.ToString()))
                        {
                            bool isSell = true;
                            int 보유수량 = ToInt(this.stockDataGridView["잔고_가능수량", dr].Value);

                            // A row flagged 매도제외 ends the scan without selling.
                            if (Convert.ToBoolean(this.stockDataGridView["잔고_매도제외", dr].Value))
                            {
                                break;
                            }
                            if (this.delaySellCheckBox.Checked)
                            {
                                // Builds HHmmss to compare with the 매도보류 time stored as HH:mm:ss.
                                // For example, a hold until 10:30:00 becomes 103000, so at 101500
                                // the sell is held back. "-" means no hold is set.
                                string nowTime = DateTime.Now.ToString("HH") + DateTime.Now.ToString("mm") + DateTime.Now.ToString("ss");
                                string 매도보류 = this.stockDataGridView["잔고_매도보류", dr].Value == null ? "" : this.stockDataGridView["잔고_매도보류", dr].Value.ToString();
                                if (!"-".Equals(매도보류))
                                {
                                    매도보류 = 매도보류.Replace(":", "");
                                    if (ToInt(nowTime) < ToInt(매도보류))
                                    {
                                        isSell = false;
                                        break;
                                    }
                                }
                            }
                            if (isSell && this.autoSellCheckBox.Checked)
                            {
                                int 매도수량 = 0;
                                // 매도수량 is the whole available quantity or the rate of the matching
                                // sell combo box. Convert.ToInt32 rounds half to even: 15 at 50%
                                // gives 7.5, which becomes 8. A result of 0, such as 1 share at
                                // 30%, falls back to the full available quantity.
                                if (this.sellRateAllCheckBox.Checked)
                                {
                                    매도수량 = 보유수량;
                                }
                                else if (conditionObject.조건식명.Equals(this.sellConditionComboBox.Text))
                                {
                                    매도수량 = System.Convert.ToInt32(보유수량 * ((int)this.sellCondRateNumericUpDown.Value * 0.01));
                                }
                                else if (conditionObject.조건식명.Equals(this.sellConditionComboBox2.Text))
                                {
                                    매도수량 = System.Convert.ToInt32(보유수량 * ((int)this.sellCondRateNumericUpDown2.Value * 0.01));
                                }
                                else if (conditionObject.조건식명.Equals(this.sellConditionComboBox3.Text))
                                {
                                    매도수량 = System.Convert.ToInt32(보유수량 * ((int)this.sellCondRateNumericUpDown3.Value * 0.01));
                                }
                                if (매도수량 == 0)
                                {
                                    매도수량 = 보유수량;
                                }
                                // The sell uses the signal's price as passed in; sellStock handles
                                // the order itself.
                                sellStock(종목코드, 현재가, 매도수량, "조건식:" + conditionObject.조건식명);
                            }
                        }
                    }

                    CommonFunction.WriteMessage(messagTextBox, "[매도조건식 종목편입][" + strConditionName + "][" + 종목코드 + "][" + 종목명 + "]");
                    // The log row always shows 0 for price and quantity and is added even when no
                    // sell was sent.
                    this.conditionISellDataGridView.Rows.Insert(0);
                    conditionISellDataGridView["매도조건_구분", 0].Value = "매도";
                    conditionISellDataGridView["매도조건_종목코드", 0].Value = 종목코드;
                    conditionISellDataGridView["매도조건_종목명", 0].Value = 종목명;
                    conditionISellDataGridView["매도조건_현재가", 0].Value = string.Format("{0:N0}", 0);
                    conditionISellDataGridView["매도조건_가능수량", 0].Value = string.Format("{0:N0}", 0);
                    conditionISellDataGridView["매도조건_조건식", 0].Value = strConditionName;
                    conditionISellDataGridView["매도조건_시간", 0].Value = DateTime.Now.ToString("HH:mm:ss");
                    conditionISellDataGridView.ClearSelection();
                }
            }
            /****************************** 매도 조건식 종류별 처리 : 종료 ******************************/
            isAccount2 = true;
            searchRealStock();
        }
        /// <summary>
        /// Off the UI thread the action is queued with BeginInvoke and this returns without
        /// waiting; on the UI thread it runs at once.
        /// </summary>
        private void RunOnUI(Action a)
        {
            if (this.InvokeRequired) { this.BeginInvoke(a); }
            else { a(); }
        }
        /// <summary>
        /// Shared lenient parsers for grid cells. Null reads as "0", commas and surrounding spaces
        /// are removed, and anything that still fails to parse returns 0, so "1,234" gives 1234 and
        /// "abc" gives 0.
        /// </summary>
        private static int ToInt(object v)
        {
            int n; int.TryParse((v == null ? "0" : v.ToString()).Replace(",", string.Empty).Trim(), out n); return n;
        }
        private static long ToLong(object v)
        {
            long n; long.TryParse((v == null ? "0" : v.ToString()).Replace(",", string.Empty).Trim(), out n); return n;
        }
        private static double ToDouble(object v)
        {
            double n; double.TryParse((v == null ? "0" : v.ToString()).Replace(",", string.Empty).Trim(), out n); return n;
        }

        //강제청산 실행 조건 확인 (강제청산 시간 도달 && 매도보류/수익률 조건 충족)
        private bool checkTimeSell(int row, string 종목코드, double 수익률)
        {
            // An empty cell or "-" means the row has no forced-liquidation time.
            string forceTime = (stockDataGridView["잔고_강제청산", row].Value == null ? "" : stockDataGridView["잔고_강제청산", row].Value.ToString()).Trim();
            if (string.IsNullOrEmpty(forceTime) || "-".Equals(forceTime)) return false;
            string nowTime = DateTime.Now.ToString("HHmmss");
            // Times compare as HHmmss integers after removing colons: with 15:10:00 set, 150959
            // returns false and 151000 goes on.
            if (ToInt(nowTime) < ToInt(forceTime.Replace(":", string.Empty))) return false;

            if (this.delaySellCheckBox.Checked)
            {
                string holdTime = (stockDataGridView["잔고_매도보류", row].Value == null ? "" : stockDataGridView["잔고_매도보류", row].Value.ToString()).Trim();
                // With delayed selling on, a hold time still in the future blocks liquidation even
                // after the force time has passed.
                if (!string.IsNullOrEmpty(holdTime) && !"-".Equals(holdTime) && ToInt(nowTime) < ToInt(holdTime.Replace(":", string.Empty))) return false;
            }
            // When the profit box is checked, liquidation waits until 수익률 reaches the set
            // threshold.
            if (timeSellProfitCheckBox.Checked && 수익률 < (double)this.timeSellProfitNumericUpDown.Value) return false;

            DateTime unlockAt;
            // The key matches the one built in timeSellStockAsync, so a run in progress, or a
            // retry still waiting, blocks another start for the same code and force time.
            if (timeSellLockList.TryGetValue(종목코드 + "|" + forceTime, out unlockAt) && DateTime.Now < unlockAt) return false;
            return true;
        }

        //강제청산 실행 (미체결 해당종목 전체취소 먼저, 그 후 보유수량 전체 매도)
        private async Task timeSellStockAsync(int row, string 종목코드, string 종목명, int 현재가, int 보유수량)
        {
            // Setting the lock to DateTime.MaxValue before any await means checkTimeSell rejects
            // this code until the lock is reset. It is reset only on a retryable outcome, so after
            // a successful sell it stays blocked for this force time.
            string lockKey = 종목코드 + "|" + (stockDataGridView["잔고_강제청산", row].Value == null ? "" : stockDataGridView["잔고_강제청산", row].Value.ToString()).Trim();
            timeSellLockList[lockKey] = DateTime.MaxValue;
            string sAccNo = accountLabel.Text; //계좌번호
            // Same price rule as the buy path, but with the sell combo box and
            // sellHogaNumericUpDown.
            string sHogaGb = this.optionSellComboBox.Text.Substring(0, 2); //거래구분
            int nPrice = 현재가;
            if ("03".Equals(sHogaGb)) { nPrice = 0; }
            else if ("00".Equals(sHogaGb)) { nPrice = getLimitOrderPrice(종목코드, nPrice, (int)this.sellHogaNumericUpDown.Value); }
            stockDataGridView["잔고_가능수량", row].Value = "0"; //자동매도와 강제청산 중복주문 방지
            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messagTextBox, "[강제청산 실행][" + 종목코드 + "][" + 종목명 + "] 미체결 전체취소 후 전체매도");
            try
            {
                //강제청산 전 해당종목 미체결(매수/매도) 전체취소
                var pending = new List<System.Tuple<string, string, int, int>>();
                // Open orders are copied out first because successful cancellations remove rows
                // from the grid while the list is walked.
                for (int im = 0; im < outstandingDataGridView.RowCount; im++)
                {
                    string mCode = KV.Code(outstandingDataGridView["미체결_종목코드", im].Value == null ? "" : outstandingDataGridView["미체결_종목코드", im].Value.ToString());
                    if (!종목코드.Equals(mCode)) continue;
                    string mOrderNo = (outstandingDataGridView["미체결_주문번호", im].Value == null ? "" : outstandingDataGridView["미체결_주문번호", im].Value.ToString()).Trim();
                    string mGb = outstandingDataGridView["미체결_주문구분", im].Value == null ? "" : outstandingDataGridView["미체결_주문구분", im].Value.ToString();
                    int mNoQty = ToInt((outstandingDataGridView["미체결_미체결수량", im].Value == null ? "" : outstandingDataGridView["미체결_미체결수량", im].Value.ToString()).Replace(",", string.Empty));
                    int mPrice = ToInt((outstandingDataGridView["미체결_주문가격", im].Value == null ? "" : outstandingDataGridView["미체결_주문가격", im].Value.ToString()).Replace(",", string.Empty));
                    // Rows with no order number or no unfilled quantity are not cancelled.
                    if (!string.IsNullOrEmpty(mOrderNo) && mNoQty > 0) pending.Add(System.Tuple.Create(mOrderNo, mGb, mNoQty, mPrice));
                }
                int 취소실패매도수량 = 0; //취소실패한 미체결 매도수량
                bool isCanceled = false;
                foreach (var p in pending)
                {
                    // The type is read from text containing 매수 or 매도; cancellations use order type
                    // 3 for a buy and 4 for a sell, with zero quantity and price and the original
                    // order number. A non-null result from SendOrderAndWait counts as success.
                    bool isBuy = p.Item2.Contains("매수"); bool isSell = p.Item2.Contains("매도");
                    if (!isBuy && !isSell) continue; //매수/매도 주문이 아닌 건은 건너뜀
                    string rqName = isBuy ? "매수취소" : "매도취소";
                    if (await openApi.SendOrderAndWait(rqName, sAccNo, isBuy ? 3 : 4, 종목코드, 0, 0, "00", p.Item1) != null)
                    {
                        isCanceled = true;
                        CommonFunction.WriteMessage(messagTextBox, "[강제청산 " + rqName + " 성공][" + 종목코드 + "][" + 종목명 + "][주문번호 " + p.Item1 + "]");
                        insertAutoDataGridView(rqName + "(강제청산)", 종목코드, 종목명, p.Item4, p.Item3);
                        // The loop runs backwards so RemoveAt does not shift rows not yet visited.
                        for (int im = outstandingDataGridView.RowCount - 1; im >= 0; im--) //취소 완료된 미체결건 행 즉시 제거
                        {
                            if (p.Item1.Equals((outstandingDataGridView["미체결_주문번호", im].Value == null ? "" : outstandingDataGridView["미체결_주문번호", im].Value.ToString()).Trim()))
                            {
                                outstandingDataGridView.Rows.RemoveAt(im);
                            }
                        }
                    }
                    else
                    {
                        CommonFunction.WriteMessage(messagTextBox, "[강제청산 " + rqName + " 실패][" + 종목코드 + "][" + 종목명 + "][주문번호 " + p.Item1 + "]");
                        // Only failed sell cancellations count, since those shares stay committed
                        // to an open sell order; a failed buy cancellation does not change what
                        // can be sold.
                        if (isSell) 취소실패매도수량 += p.Item3;
                    }
                }
                if (isCanceled) await Task.Delay(500); //잔고서버 반영 대기

                //매도수량 = 보유수량 - 취소실패한 미체결매도수량
                int sellQty = Math.Max(0, 보유수량 - 취소실패매도수량);
                if (sellQty <= 0)
                {
                    CommonFunction.WriteMessage(messagTextBox, "[강제청산 매도수량 없음][" + 종목코드 + "][" + 종목명 + "]");
                    // The lock is moved five seconds ahead so checkTimeSell can start another
                    // attempt after that.
                    timeSellLockList[lockKey] = DateTime.Now.AddSeconds(5); //5초후 재시도
                    return;
                }
                // Order type 2 sells the remaining quantity at the price worked out before the try
                // block.
                if (await openApi.SendOrderAndWait("매도주문", sAccNo, 2, 종목코드,
                    sellQty, nPrice, sHogaGb, "") != null)
                {
                    insertAutoDataGridView("매도주문(강제청산)", 종목코드, 종목명, nPrice, sellQty);
                }
                else
                {
                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messagTextBox, "강제청산 매도주문이 실패하였습니다. (5초후 재시도)");
                    CommonFunction.WriteMessage(messagTextBox, "[강제청산 매도요청 실패][" + 종목코드 + "][" + 종목명 + "][" + sellQty.ToString() + "]");
                    timeSellLockList[lockKey] = DateTime.Now.AddSeconds(5); //실패시 5초후 재시도
                }
                Console.WriteLine("[강제청산][sAccNo]" + sAccNo + "[종목코드]" + 종목코드 + "[보유수량]" + 보유수량.ToString() + "[매도수량]" + sellQty.ToString() + "[sHogaGb]" + sHogaGb);
            }
            catch (Exception ex)
            {
                // Any exception from the cancellations or the sell is shown, and the lock gets the
                // same five-second retry; steps before the try are not covered by this handler.
                CommonFunction.WriteMessage(messagTextBox, "[강제청산 오류][" + 종목코드 + "][" + 종목명 + "][" + ex.Message + "]");
                timeSellLockList[lockKey] = DateTime.Now.AddSeconds(5);
            }
        }
    }
}
