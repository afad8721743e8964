/*
 * Handles grid and control events on the trading form. It logs broker messages, sorts the
 * auto-order grid by number, cancels open orders from the outstanding-order grid, places manual
 * buys from condition-search rows and registers live quote feeds for held and watched stocks. Buy
 * and cancel requests go through openApi.SendOrder, and only a zero return code leads to a row in
 * the auto-order grid through insertAutoDataGridView and to changes in buyItemList. Grid cells are
 * read by column name, with commas stripped before numbers are parsed. A timer makes the status
 * icons blink, and Dispose frees the designer components.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Net.Http;
using System.Management;

namespace TelviDex
{
    public partial class MainForm : Form
    {

        /// <summary>
        /// Writes a separator, a header and the bracketed request name plus message to the message
        /// box; a message with an empty request name is dropped without any log line.
        /// </summary>
        public void OnReceiveMsg(object sender, KiwoomReceiveMsgArgs e)
        {
            // 임의 주문건은 returlCode=0 이 떨어진다.(체결시는 메시지창이 나옴)
            // 화면번호: 9000
            // 요청이름: 9000|9000
            // tr코드:
            // 리턴코드: 0
            // 리턴메시지: 모의투자 매수주문이 완료되었습니다.
            if (!string.IsNullOrEmpty(e.sRQName))
            {
                CommonFunction.WriteMessage(this.messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(this.messagTextBox, "키움오픈API 메시지로그...");
                CommonFunction.WriteMessage(this.messagTextBox, "[" + e.sRQName + "]" + e.sMsg);
            }
        }

        /// <summary>
        /// 자동주문 목록 정렬시 숫자타입 정렬로 변경
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void autoDataGridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            // Only these two columns get a custom comparison; for any other column Handled stays
            // false and the grid falls back to its default text sort.
            if (e.Column.Name.Equals("자동_수량") || e.Column.Name.Equals("자동_금액"))
            {
                // An empty cell counts as 0 and commas are removed before parsing, so "1,200"
                // becomes 1200 and sorts above "900", where a plain text compare would put "900"
                // last.
                double lValue = String.IsNullOrEmpty(e.CellValue1.ToString()) ? 0 : Convert.ToDouble(e.CellValue1.ToString().Replace(",", string.Empty));
                double rValue = String.IsNullOrEmpty(e.CellValue2.ToString()) ? 0 : Convert.ToDouble(e.CellValue2.ToString().Replace(",", string.Empty));

                if (lValue > rValue)
                    e.SortResult = 1;
                else if (lValue < rValue)
                    e.SortResult = -1;
                else
                {
                    e.SortResult = 0;
                }
                // Setting Handled makes the grid use SortResult instead of its own comparison.
                e.Handled = true;
            }
        }


        /// <summary>
        /// The first column acts as the cancel button; RowIndex -1 is the header row, so header
        /// clicks are ignored.
        /// </summary>
        private void outstandingDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

            // 버튼 컬럼 클릭시 주문 취소
            if (e.ColumnIndex == outstandingDataGridView.Columns[0].Index && e.RowIndex != -1)
            {

                // 선택 행
                int rowIndex = e.RowIndex;
                // 접수시간
                String time = outstandingDataGridView["미체결_시간", rowIndex].Value.ToString();
                // A row with no receipt time is left alone and no cancel is sent.
                if (string.IsNullOrEmpty(time)) return;

                // The receipt time must be at least six characters in HHmmss form, e.g. "093015"
                // becomes "09:30:15"; anything shorter makes Substring throw.
                DateTime dateTime = DateTime.Parse(time.Substring(0, 2) + ":" + time.Substring(2, 2) + ":" + time.Substring(4, 2));
                // 매수 주문구분
                string orderType = outstandingDataGridView["미체결_주문구분", rowIndex].Value.ToString();

                // The order kind is matched by substring, and the buy check comes first, so a
                // value containing both words takes the buy-cancel path.
                if (orderType.Contains("매수"))
                {
                    // 매수 취소
                    String accNo = this.accountLabel.Text;
                    String stockCode = outstandingDataGridView["미체결_종목코드", rowIndex].Value.ToString();
                    String stockName = outstandingDataGridView["미체결_종목명", rowIndex].Value.ToString();
                    String outstandingQty = outstandingDataGridView["미체결_미체결수량", rowIndex].Value.ToString().Replace(",", "");
                    String orderPrice = outstandingDataGridView["미체결_주문가격", rowIndex].Value.ToString().Replace(",", "");
                    String orderNumber = outstandingDataGridView["미체결_주문번호", rowIndex].Value.ToString();


                    // The cancel targets the original order through orderNumber; quantity and
                    // price go in as 0 with code 3 for this buy-cancel request.
                    int returnCode = openApi.SendOrder("매수취소", accNo, 3, stockCode, 0, 0, "00", orderNumber);
                    if (returnCode == 0)
                    {
                        CommonFunction.WriteMessage(this.messagTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(this.messagTextBox, "매수주문 취소가 성공하였습니다...");
                        CommonFunction.WriteMessage(this.messagTextBox, "[매수취소요청][" + stockCode + "][" + stockName + "]");
                        // On success the cancel is logged in the auto-order grid with the
                        // remaining quantity and order price. The stock is passed to
                        // removeBuyItemList and the row is deleted. On failure the row stays, so
                        // the user can click it again.
                        this.insertAutoDataGridView("매수취소", stockCode, stockName, ToInt(orderPrice), ToInt(outstandingQty));
                        removeBuyItemList(stockCode, stockName);
                        this.outstandingDataGridView.Rows.RemoveAt(rowIndex);
                    }
                    else
                    {
                        CommonFunction.WriteMessage(this.messagTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(this.messagTextBox, "매수주문 취소가 실패하였습니다...");
                        CommonFunction.WriteMessage(this.messagTextBox, "[매수취소요청][" + stockCode + "][" + stockName + "]");
                    }
                }
                else if (orderType.Contains("매도"))
                {
                    // 매도 취소
                    String accNo = this.accountLabel.Text;
                    String stockCode = outstandingDataGridView["미체결_종목코드", rowIndex].Value.ToString();
                    String stockName = outstandingDataGridView["미체결_종목명", rowIndex].Value.ToString();
                    String outstandingQty = outstandingDataGridView["미체결_미체결수량", rowIndex].Value.ToString().Replace(",", "");
                    String orderNumber = outstandingDataGridView["미체결_주문번호", rowIndex].Value.ToString();

                    String orderPrice = outstandingDataGridView["미체결_주문가격", rowIndex].Value.ToString().Replace(",", "");
                    // Unlike the buy branch, the sell branch logs the request, with account and
                    // order number, before the order is sent.
                    CommonFunction.WriteMessage(this.messagTextBox, "[매도취소요청][" + stockCode + "][" + stockName + "]][" + accNo + "]][" + orderNumber + "]");

                    // Code 4 is used for the sell-cancel request, again with quantity and price
                    // set to 0.
                    int returnCode = openApi.SendOrder("매도취소", accNo, 4, stockCode, 0, 0, "00", orderNumber);
                    if (returnCode == 0)
                    {
                        // A successful sell cancel is recorded, but the grid row is not removed
                        // and buyItemList is left as it is, which is different from the buy-cancel
                        // branch.
                        this.insertAutoDataGridView("매도취소", stockCode, stockName, ToInt(orderPrice), ToInt(outstandingQty));
                        CommonFunction.WriteMessage(this.messagTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(this.messagTextBox, "매도주문 취소가 성공하였습니다...");
                        CommonFunction.WriteMessage(this.messagTextBox, "[매도취소요청][" + stockCode + "][" + stockName + "]");
                    }
                    else
                    {

                        CommonFunction.WriteMessage(this.messagTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(this.messagTextBox, "매도주문 취소가 실패하였습니다...");
                        CommonFunction.WriteMessage(this.messagTextBox, "[매도취소요청][" + stockCode + "][" + stockName + "]");
                    }
                }
            }
        }
            
        


        /// <summary>
        /// 매도 체크박스의 결과가 바로 표시되도록 한다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stockDataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Committing on the dirty-state event pushes the checkbox value into the cell at once,
            // instead of waiting for the cell to lose focus, so value-changed handling runs on the
            // click itself.
            this.stockDataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

   



        private void divideLossCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox only triggers a full display refresh through setAllDisplay.
            this.setAllDisplay();
        }

        private void stopProfitNumericUpDown3_ValueChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Column 1 of the condition grid is the manual-buy button; header clicks (RowIndex -1) are
        /// ignored.
        /// </summary>
        private void conditionItemDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            /// 수동매수
            if (e.ColumnIndex == conditionItemDataGridView.Columns[1].Index && e.RowIndex != -1)
            {

                int rowIndex = e.RowIndex;
                String stockCode = conditionItemDataGridView["조건종목_종목코드", rowIndex].Value.ToString();
                String stockName = conditionItemDataGridView["조건종목_종목명", rowIndex].Value.ToString();
                String conditionName = conditionItemDataGridView["조건종목_조건식", rowIndex].Value.ToString();
                // The current price is parsed after commas are removed; an empty or non-numeric
                // cell makes int.Parse throw.
                int nowPrice = int.Parse(conditionItemDataGridView["조건종목_현재가", rowIndex].Value.ToString().Replace(",", ""));

                int buyAmount = 0;
                // The budget comes from the fixed per-order amount when that checkbox is set.
                // Otherwise the row's condition name is looked up, and the per-order amount is
                // used again if no condition with that name exists.
                if (useOnecAmoutCheckBox.Checked)
                {
                    buyAmount = ToInt(this.onceAmountLabel.Text);
                }
                else
                {
                    ConditonObject conditonObject = Common.conditionObjectList.Find(o => o.조건식명.Equals(conditionName));
                    if (conditonObject == null)
                    {
                        buyAmount = ToInt(this.onceAmountLabel.Text);
                    }
                    else
                    {
                        // The condition is compared with the seven condition combo boxes in order,
                        // and the first match supplies its amount box, so a condition chosen in
                        // two combos uses the earlier one. If it matches none, buyAmount stays 0.
                        if (conditonObject.조건식명.Equals(this.buyConditionComboBox.Text))
                        {
                            buyAmount = (int)this.buyCondAmountNumericUpDown.Value;
                        }
                        else if (conditonObject.조건식명.Equals(this.buyConditionComboBox2.Text))
                        {
                            buyAmount = (int)this.buyCondAmountNumericUpDown2.Value;
                        }
                        else if (conditonObject.조건식명.Equals(this.buyConditionComboBox3.Text))
                        {
                            buyAmount = (int)this.buyCondAmountNumericUpDown3.Value;
                        }
                        else if (conditonObject.조건식명.Equals(this.buyConditionComboBox4.Text))
                        {
                            buyAmount = (int)this.buyCondAmountNumericUpDown4.Value;
                        }
                        else if (conditonObject.조건식명.Equals(this.buyConditionComboBox5.Text))
                        {
                            buyAmount = (int)this.buyCondAmountNumericUpDown5.Value;
                        }
                        else if (conditonObject.조건식명.Equals(this.buyConditionComboBox6.Text))
                        {
                            buyAmount = (int)this.buyCondAmountNumericUpDown6.Value;
                        }
                        else if (conditonObject.조건식명.Equals(this.buyConditionComboBox7.Text))
                        {
                            buyAmount = (int)this.buyCondAmountNumericUpDown7.Value;
                        }
                    }
                }

                // Without the one-share option, quantity is integer budget divided by price:
                // 1,000,000 / 33,000 gives 30 shares. A budget below the price gives 0, and no
                // order is sent.
                int nQty = 0;
                if (oneBuyCheckBox.Checked)
                {
                    nQty = 1;
                    
                }
                else
                {
                    // 수량
                    nQty = buyAmount / nowPrice;
                }
       
                    
                    
                // The confirmation box is shown inside a CenterWinDialog scope, which is disposed
                // when the dialog closes.
                using (new CenterWinDialog(this))
                {
                    String message = "";
                    message = message + "해당종목을 매수 하시겠습니까 ? " + "\n\r\n\r"
                        + "종목명 : " + stockName + "\n\r"
                        + "매수금액 : " + String.Format("{0:N0}", buyAmount);

                    // Choosing No ends the handler without logging or ordering.
                    DialogResult dialogResult = MessageBox.Show(message, "수동매수", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        // The order is placed after the user confirms. The dialog shows the budget,
                        // not quantity times price.
                        {
                            CommonFunction.WriteMessage(this.messagTextBox, "-------------------------------------------");
                            CommonFunction.WriteMessage(this.messagTextBox, "[수동매수][" + stockName + "]");

                            // After a Yes, the log lines are written even when the quantity is 0,
                            // but only a positive quantity reaches buyStock.
                            if (nQty > 0)
                            {
                                // The grid's current price is passed in, and buyStock may replace
                                // it according to the price-type setting.
                                this.buyStock("수동매수", stockCode, nowPrice, nQty);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 주식 매수
        /// </summary>
        /// <param name="stockCode"></param>
        /// <param name="nowPrice"></param>
        /// <param name="nQty"></param>
        private void buyStock(String orderType, String stockCode, int nowPrice, int nQty)
        {
            // The stock name is taken from the API's master data rather than from any grid.
            String stockName = openApi.GetMasterCodeName(stockCode);
            String accNo = accountLabel.Text;
            // The order price starts as the given price. The first two characters of the
            // buy-option combo select the price type: "03" sends price 0, "00" sends the price
            // returned by getLimitOrderPrice with the buyHogaNumericUpDown value, and any other
            // code keeps the given price.
            int 주문금액 = nowPrice;

            // 시장가 or 지정가
            string hogaType = this.optionBuyComboBox.Text.Substring(0, 2);
            // A zero or negative quantity returns without any order or log line.
            if (nQty > 0)
            {
                if ("03".Equals(hogaType))
                {
                    주문금액 = 0;
                } else if ("00".Equals(hogaType))
                {
                    주문금액 = this.getLimitOrderPrice(stockCode, 주문금액, (int)this.buyHogaNumericUpDown.Value);
                }

                // Code 1 places a new order, so the original-order number is empty.
                int returnCode = openApi.SendOrder("주식주문", accNo, 1, stockCode, nQty, 주문금액, hogaType, "");
                if (returnCode == 0)
                {
                    // On success the grid records the price actually sent, which is 0 for code
                    // "03", and the daily buy count goes up by one.
                    insertAutoDataGridView(orderType, stockCode, stockName, 주문금액, nQty);
                    DAY_BUY_COUNT++;       // 일일 매수건수
                    // removeBuyItemList is called before the new ItemInfo is added, so an entry
                    // for this stock that the call clears is replaced, not left as a second copy.
                    this.removeBuyItemList(stockCode, stockName);
                    ItemInfo itemInfo = new ItemInfo(stockCode, stockName);
                    buyItemList.Add(itemInfo);
                }
                else
                {
                    // On failure the API return code is written to the log, and neither the count
                    // nor buyItemList changes.
                    CommonFunction.WriteMessage(this.messagTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(this.messagTextBox, "자동주문 매수주문이 실패하였습니다.");
                    CommonFunction.WriteMessage(this.messagTextBox, "[자동주문 매수요청 실패][" + stockCode + "][" + stockName + "][" + returnCode.ToString() + "]");
                }
            }
        }

        /// <summary>
        /// 실시간으로 매도, 매수 체크하는 종목 리스트
        /// 잔고종목 목록 + 감시종목 목록
        /// </summary>
        private void searchRealStock()
        {
            // 실시간으로 체크 할 종목
            List<string> stockCodeList = new List<string>();
            // Codes from the holdings grid come first, then the condition grid. Distinct keeps
            // first occurrences, so codes A, B, A become "A;B".
            string stockCodeString = "";
            // 보유 중인 종목
            for (int i = 0; i < this.stockDataGridView.RowCount; i++)
            {
                stockCodeList.Add(stockDataGridView["잔고_종목코드", i].Value.ToString());
            }

            // 조건검색 종목
            for (int i = 0; i < this.conditionItemDataGridView.RowCount; i++)
            {
                stockCodeList.Add(conditionItemDataGridView["조건종목_종목코드", i].Value.ToString());
            }


            /// 중복종목 제거
            stockCodeList = stockCodeList.Distinct().ToList();

            /// 종목코드 String 만들기
            /// 예) ("032280;226950;223130")
            foreach (string stockCode in stockCodeList)
            {
                // Each code gets a trailing semicolon, which is removed after the loop.
                stockCodeString = stockCodeString + stockCode + ";";
            }

            // The string is empty only when both grids have no rows; then SetRealReg is not called
            // and the earlier registration is not replaced.
            if (!String.IsNullOrEmpty(stockCodeString))
            {
                // 마지막 세미콜론 제거
                if (stockCodeString[stockCodeString.Length - 1] == ';')
                {
                    // Drops the final separator so the API gets "A;B" and not "A;B;".
                    stockCodeString = stockCodeString.Remove(stockCodeString.Length - 1);
                }

                // 체크할 종목 리스트를 셋팅해준다.
                string opt = "0";           // 0 : 0으로 동록하면 실행되어 있던 모든 HANDLE에서 최근 동록한 종목으로 실시간 초기화
                // The whole list is registered again in one call, with option "0" resetting any
                // earlier registration as noted above.
                openApi.SetRealReg(stockCodeString, "10;11;12;13;15", opt);
            }
        }

        private void fireCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Like the other display checkboxes, this one only calls setAllDisplay.
            this.setAllDisplay();
        }

        private void blinkTimer_Tick(object sender, EventArgs e)
        {
            // Each tick flips the phase, and the two images alternate to make the blink. When not
            // logged in, or when the state text is not "connected", that icon is left as it is.
            _blinkPhase = !_blinkPhase;
            // 키움 — 로그인된 상태일 때만 초록 blink
            if (Common.isLogin)
                connectionStatusLabel.Image = _blinkPhase ? _imgGreenDim : _imgGreen;
            // Mango — 감지 중일 때만 파란색 blink
            if (this._mangoState == "connected")
                mangoStatusLabel.Image = _blinkPhase ? _imgBlueDim : _imgBlue;
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit dispose; base.Dispose runs in
            // both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
