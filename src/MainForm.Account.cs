/*
 * Stops automated trading, switches the sell-mode controls, and refreshes three account views
 * through REST calls: holdings, unfilled orders and today's realized profit. It also saves and
 * loads each holding's trading settings as JSON. requestAccount builds the holdings grid and fills
 * each row's settings from the saved entry in Common.orderList that matches its stock code and
 * account. It then calls saveOrder, which rebuilds that account's entries from the grid and writes
 * the whole list. loadOrder reads the file back and resets the sell-hold and forced-liquidation
 * times to "-". The shared state is Common.orderList, isAccountFirst, isTrading and the buy/divide
 * item lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Threading;
using System.Management;
using System.Timers;
using System.Media;
using System.Net.Sockets;
using System.Drawing;

namespace TelviDex
{
    public partial class MainForm : Form
    {


        // 조건식 검색 중지하기
        public void stopCondition()
        {
            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messagTextBox, "자동매매가 중지되었습니다.");

            // Reconnect is switched off before the Telegram notice and the disconnect, and
            // isTrading is cleared, all before any stop request is sent.
            Common.openApi.AutoReconnectEnabled = false;
            sendTelegramMessage("자동매매가 중지되었습니다.");

			disconnectMango();

            this.isTrading = false;

            // The condition combo boxes and start/load buttons are enabled again so a new set of
            // conditions can be picked. Stop is disabled, so this path can't be started twice from
            // the buttons.
            startButton.Enabled = true;
            stopButton.Enabled = false;
            loadButton.Enabled = true;
            buyConditionComboBox.Enabled = true;
            buyConditionComboBox2.Enabled = true;
            buyConditionComboBox3.Enabled = true;
			buyConditionComboBox4.Enabled = true;
			buyConditionComboBox5.Enabled = true;
			buyConditionComboBox6.Enabled = true;
			buyConditionComboBox7.Enabled = true;
			sellConditionComboBox.Enabled = true;
            sellConditionComboBox2.Enabled = true;
            sellConditionComboBox3.Enabled = true;

            // The ten stop requests run in order inside one try. If any call throws, the requests
            // after it are not sent, and the exception goes only to the console.
            try
            {
                this.sendConditionStop(this.buyConditionComboBox.Text);
                this.sendConditionStop(this.buyConditionComboBox2.Text);
                this.sendConditionStop(this.buyConditionComboBox3.Text);
				this.sendConditionStop(this.buyConditionComboBox4.Text);
				this.sendConditionStop(this.buyConditionComboBox5.Text);
				this.sendConditionStop(this.buyConditionComboBox6.Text);
				this.sendConditionStop(this.buyConditionComboBox7.Text);
				this.sendConditionStop(this.sellConditionComboBox.Text);
                this.sendConditionStop(this.sellConditionComboBox2.Text);
                this.sendConditionStop(this.sellConditionComboBox3.Text);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// An empty combo box text is skipped, so unused condition slots send nothing.
        /// </summary>
        public void sendConditionStop(String CondName)
        {
            if (!string.IsNullOrEmpty(CondName))
            {
                // Find returns the first condition whose name matches exactly. The index string is
                // parsed with int.Parse at the send, which throws on non-numeric text.
                String CondIndex = Common.conditionObjectList.Find(o => o.조건식명 == CondName).조건식번호;
                // An empty index string skips the send and the log line.
                if (!CondIndex.Equals(String.Empty))
                {
                    openApi.SendConditionStop(CondName, int.Parse(CondIndex));

                    CommonFunction.WriteMessage(messagTextBox, "[조건식 중지요청][조건식명:" + CondName + "]" + CondIndex);
                    // The sleep runs after every request that is sent. With all ten slots filled,
                    // stopCondition blocks its thread for about ten seconds.
                    Thread.Sleep(1000);
                }
            }
        }

        public void buyCondition_SelectionChanged(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shared by both sell-type radio buttons. Changing the selection fires it for the button
        /// that turned off and for the one that turned on.
        /// </summary>
        public void sellTypeRadioButton_CheckedChanged(Object sender, EventArgs e)
        {
            RadioButton objRadioButton = sender as RadioButton;

            // The unchecked button returns here, so only the newly checked button sets the control
            // state.
            if(objRadioButton.Checked == false)
            {
                return;
            }

            // Mode 1 enables the take-profit controls and disables the two trailing numerics and
            // labels. Mode 2 does the reverse. A button with any other name changes nothing.
            if(objRadioButton.Name.Equals("sellTypeRadioButton1"))
            {
                this.takeProfitCheckBox.Enabled = true;
                this.takeProfitNumericUpDown.Enabled = true;
                this.startProfitNumericUpDown.Enabled = false;
                this.stopProfitNumericUpDown.Enabled = false;
                this.tralLabel1.Enabled = false;
                this.tralLabel2.Enabled = false;
            }
            else if (objRadioButton.Name.Equals("sellTypeRadioButton2"))
            {
                this.takeProfitCheckBox.Enabled = false;
                this.takeProfitNumericUpDown.Enabled = false;
                this.startProfitNumericUpDown.Enabled = true;
                this.stopProfitNumericUpDown.Enabled = true;
                this.tralLabel1.Enabled = true;
                this.tralLabel2.Enabled = true;
            }
        }

        // 계좌 잔고 조회
        private void requestAccount_Click(object sender, EventArgs e)
        {
            // None of the three async calls is awaited. Each one runs up to its first await and
            // returns, so the grids fill in whatever order the responses arrive.
            requestAccount();
            requestUnfilledOrders();
            requestTodayRealizedProfit();
        }

        // 계좌 잔고 조회
        private async Task requestAccount()
        {
            // Unlike the other two refresh methods, this one tells the user why it did nothing.
            if (!Common.isLogin)
            {
                using (new CenterWinDialog(this))
                {
                    MessageBox.Show("먼저 키움 로그인 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return;
            }
            if (string.IsNullOrEmpty(this.accountLabel.Text))
            {
                using (new CenterWinDialog(this))
                {
                    MessageBox.Show("계좌번호를 선택 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return;
            }

            // 1) 잔고 조회
            var res = await openApi.Rest.GetAccountBalance(this.accountLabel.Text);
            // On a null response, the summary labels and the grid keep their previous contents.
            if (res == null)
            {
                // 조회 실패 시 아무 것도 안 함
                return;
            }

            string 계좌 = this.accountLabel.Text;

            // 상단 요약
            this.amountLabel1.Text = string.Format("{0:N0}", KV.L(res.tot_pur_amt));
            this.amountLabel2.Text = string.Format("{0:N0}", KV.L(res.tot_evlt_amt));
            this.amountLabel3.Text = string.Format("{0:N0}", KV.L(res.tot_evlt_pl));
            this.amountLabel4.Text = string.Format("{0:N0}", KV.L(res.prsm_dpst_aset_amt));
            // The profit rate is divided by 100 and shown with two decimals, so 1234 from KV.D is
            // displayed as 12.34.
            this.amountLabel5.Text = string.Format("{0:F2}", KV.D(res.tot_prft_rt) / 100.0);

            // 종목별 잔고 grid 초기화
            this.stockDataGridView.Rows.Clear();

            // 보유 종목 리스트 만들기 (rmnd_qty > 0)
            var holdings = (res.acnt_evlt_remn_indv_tot ?? new List<AccountHoldingItem>())
                .Where(h => KV.I(h.rmnd_qty) > 0)
                .ToList();

            // 보유 종목 수
            DAY_BUY_COUNT = holdings.Count;
            // DAY_BUY_COUNT is set to the number of holdings with a positive remaining quantity. A
            // null holdings list counts as zero.
            this.totalStockCountLabel.Text = DAY_BUY_COUNT.ToString();

            // 종목코드 → 종목명 캐시
            foreach (var h in holdings)
            {
                // The cache is filled only when the response has both a code and a name.
                if (!string.IsNullOrEmpty(h.stk_cd) && !string.IsNullOrEmpty(h.stk_nm))
                {
                    openApi.Rest.SetCodeNameCache(KV.Code(h.stk_cd), h.stk_nm);
                }
            }

            // 2) 화면 표시
            for (int i = 0; i < holdings.Count; ++i)
            {
                var row = holdings[i];

                string 종목번호 = KV.Code(row.stk_cd);
                string 종목명 = (row.stk_nm ?? "").Trim();
                int 평가손익 = KV.I(row.evltv_prft);
                int 매입가 = KV.I(row.pur_pric);
                // The rate uses these prices and subtracts a flat 0.22. For purchase 10,000 and
                // current 10,500: 100 × 500 / 10,000 − 0.22 = 4.78. A purchase price of 0 gives
                // 0.0 instead of a division by zero.
                int 현재가 = KV.I(row.cur_prc);

                // 수익률은 수수료/세금 포함하여 0.22 차감
                double 수익률 = (매입가 != 0) ? ((100.0 * (현재가 - 매입가) / 매입가) - 0.22) : 0.0;

                int 보유수량 = KV.I(row.rmnd_qty);
                int 가능수량 = KV.I(row.trde_able_qty);
                long 평가금액 = KV.L(row.evlt_amt);
                long 매입금액 = KV.L(row.pur_amt);
                
                long 수수료 = KV.L(row.sum_cmsn);
                long 세금 = KV.L(row.tax);

                // 기본 옵션값
                string 구분 = "신규매수";
                // These defaults are kept when no saved order matches the holding.
                string 분할매수횟수 = "0";
                string 목표수익율 = "0";
                string 스탑기준율 = "0";
                string 매도보류 = "";
                string 강제청산 = "";
                bool 매도제외 = false;
                string 분할매수횟수이익 = "0";
                string 조건식매수횟수 = "0";
                string 분할매도횟수손실 = "0";
                string 분할매도횟수 = "0";
                string 목표수익율손실 = "0";
                string 스탑기준율손실 = "0";
                bool 매수제외 = false;
                string 트레이딩뷰매수횟수 = "0";

                // 계좌 없는 Order 보정
                for (int o = 0; o < Common.orderList.Count; ++o)
                {
                    // Runs inside the per-holding loop and gives the current account to any saved
                    // order that has none. After the first holding it finds nothing left to
                    // change. With no holdings, empty accounts stay empty.
                    var order = Common.orderList[o];
                    if (string.IsNullOrEmpty(order.계좌))
                    {
                        order.계좌 = 계좌;
                    }
                }

                // 저장된 주문 정보 매핑
                var matched = Common.orderList.Find(o => o.종목코드 == 종목번호 && o.계좌 == 계좌);
                // The first saved order with the same code and account wins. Quantities are not
                // copied, so the server's values are shown.
                if (matched != null)
                {
                    구분 = matched.구분;
                    분할매수횟수 = matched.분할매수횟수;
                    목표수익율 = matched.목표수익율;
                    스탑기준율 = matched.스탑기준율;
                    // 보유수량/가능수량은 서버값 우선
                    매도보류 = matched.매도보류;
                    강제청산 = matched.강제청산;
                    매도제외 = matched.매도제외;
                    분할매수횟수이익 = matched.분할매수횟수이익;
                    조건식매수횟수 = matched.조건식매수횟수;
                    분할매도횟수손실 = matched.분할매도횟수손실;
                    분할매도횟수 = matched.분할매도횟수;
                    목표수익율손실 = matched.목표수익율손실;
                    스탑기준율손실 = matched.스탑기준율손실;
                    매수제외 = matched.매수제외;
                    // An empty TradingView count becomes "0" so the grid never shows a blank
                    // there.
                    트레이딩뷰매수횟수 = string.IsNullOrEmpty(matched.트레이딩뷰매수횟수) ? "0" : matched.트레이딩뷰매수횟수;
                }

                // 지연매도/강제청산 시간 셋업
                if (!this.isAccountFirst)
                {
                    // Only empty values get a new time. It is now plus the set minutes as
                    // HH:mm:ss: at 09:58:30 with 5 minutes it is "10:03:30", and past midnight it
                    // wraps to "00:0x". When the checkbox is off, "-" is stored. Because "-" is
                    // not empty, a holding keeps it on later refreshes.
                    if (string.IsNullOrEmpty(매도보류))
                    {
                        매도보류 = this.delaySellCheckBox.Checked
                            ? DateTime.Now.AddMinutes((double)this.delaySellNumericUpDown.Value).ToString("HH:mm:ss")
                            : "-";
                    }
                    if (string.IsNullOrEmpty(강제청산))
                    {
                        강제청산 = this.timeSellCheckBox.Checked
                            ? DateTime.Now.AddMinutes((double)this.timeSellNumericUpDown.Value).ToString("HH:mm:ss")
                            : "-";
                    }
                }
                else
                {
                    // On the first refresh, both times are forced to "-". Together with
                    // loadOrder's reset and saveOrder writing the grid back, only holdings that
                    // first appear in later refreshes get a timed value.
                    매도보류 = "-";
                    강제청산 = "-";
                }

                // 실제 표시
                int idx = this.stockDataGridView.Rows.Count;
                this.stockDataGridView.Rows.Add();

                this.stockDataGridView["잔고_구분", idx].Value = 구분;
                this.stockDataGridView["잔고_종목명", idx].Value = 종목명;
                this.stockDataGridView["잔고_수익률", idx].Value = string.Format("{0:F2}", 수익률);
                this.stockDataGridView["잔고_목표수익율", idx].Value = 목표수익율;
                this.stockDataGridView["잔고_스탑기준율", idx].Value = 스탑기준율;
                this.stockDataGridView["잔고_목표수익율손실", idx].Value = 목표수익율손실;
                this.stockDataGridView["잔고_스탑기준율손실", idx].Value = 스탑기준율손실;
                this.stockDataGridView["잔고_현재가", idx].Value = string.Format("{0:N0}", 현재가);
                this.stockDataGridView["잔고_매입가", idx].Value = string.Format("{0:N0}", 매입가);
                this.stockDataGridView["잔고_보유수량", idx].Value = string.Format("{0:N0}", 보유수량);
                this.stockDataGridView["잔고_가능수량", idx].Value = string.Format("{0:N0}", 가능수량);
                this.stockDataGridView["잔고_종목코드", idx].Value = 종목번호;
                this.stockDataGridView["잔고_평가손익", idx].Value = string.Format("{0:N0}", 평가손익);
                this.stockDataGridView["잔고_매도", idx].Value = "전체매도";
                this.stockDataGridView["잔고_절반매도", idx].Value = "절반매도";
                this.stockDataGridView["잔고_평가금액", idx].Value = string.Format("{0:N0}", 평가금액);
                this.stockDataGridView["잔고_매입금액", idx].Value = string.Format("{0:N0}", 매입금액);
                this.stockDataGridView["잔고_수수료합", idx].Value = string.Format("{0:N0}", 수수료);
                this.stockDataGridView["잔고_세금", idx].Value = string.Format("{0:N0}", 세금);
                this.stockDataGridView["잔고_매도보류", idx].Value = 매도보류;
                this.stockDataGridView["잔고_강제청산", idx].Value = 강제청산;
                this.stockDataGridView["잔고_매도제외", idx].Value = 매도제외;
                this.stockDataGridView["잔고_조건식매수횟수", idx].Value = 조건식매수횟수;
                this.stockDataGridView["잔고_트레이딩뷰매수횟수", idx].Value = 트레이딩뷰매수횟수;
                this.stockDataGridView["잔고_분할매도횟수", idx].Value = 분할매도횟수;
                this.stockDataGridView["잔고_분할매수횟수이익", idx].Value = 분할매수횟수이익;
                this.stockDataGridView["잔고_분할매도횟수손실", idx].Value = 분할매도횟수손실;
                this.stockDataGridView["잔고_분할매수횟수", idx].Value = 분할매수횟수;
                this.stockDataGridView["잔고_매수제외", idx].Value = 매수제외;

                // 컬러/스타일
                if (평가손익 > 0)
                    this.stockDataGridView["잔고_평가손익", idx].Style.ForeColor = Color.Red;
                else if (평가손익 < 0)
                    this.stockDataGridView["잔고_평가손익", idx].Style.ForeColor = Color.Blue;

                // Positive values are red and negative ones blue; zero keeps the default color.
                // Because of the 0.22 deduction, a holding priced at its purchase price shows
                // −0.22 in blue while its 평가손익 of 0 stays uncolored.
                if (수익률 > 0)
                    this.stockDataGridView["잔고_수익률", idx].Style.ForeColor = Color.Red;
                else if (수익률 < 0)
                    this.stockDataGridView["잔고_수익률", idx].Style.ForeColor = Color.Blue;

                // The background marks the category. Any 구분 other than the four named values is
                // white.
                if (구분.Equals("트레일링"))
                    this.stockDataGridView["잔고_구분", idx].Style.BackColor = Color.LightGray;
                else if (구분.Equals("분할매수"))
                    this.stockDataGridView["잔고_구분", idx].Style.BackColor = Color.Yellow;
                else if (구분.Equals("분할익절") || 구분.Equals("분할손절"))
                    this.stockDataGridView["잔고_구분", idx].Style.BackColor = Color.Aqua;
                else
                    this.stockDataGridView["잔고_구분", idx].Style.BackColor = Color.White;

                // 리스트 정리
                for (int k = this.buyWaterItemList.Count - 1; k >= 0; --k)
                {
                    // Each of the three lists is scanned from the end, and only the last entry for
                    // this code is removed. Earlier duplicates of the code stay.
                    if (종목번호.Equals(this.buyWaterItemList[k].itemCode))
                    {
                        this.buyWaterItemList.RemoveAt(k);
                        break;
                    }
                }
                for (int k = this.buyFireItemList.Count - 1; k >= 0; --k)
                {
                    if (종목번호.Equals(this.buyFireItemList[k].itemCode))
                    {
                        this.buyFireItemList.RemoveAt(k);
                        break;
                    }
                }
                for (int k = this.divideLossItemList.Count - 1; k >= 0; --k)
                {
                    if (종목번호.Equals(this.divideLossItemList[k].itemCode))
                    {
                        this.divideLossItemList.RemoveAt(k);
                        break;
                    }
                }
                // When re-buying is off, a held stock is also dropped from the buy list.
                if (!this.reBuyCheckBox.Checked)
                {
                    this.removeBuyItemList(종목번호, 종목명);
                }
            }

            // 실시간 감시 대상
            this.searchRealStock();
            // Cleared only after a full successful pass. A null response returns earlier and
            // leaves the first-refresh branch active. The saveOrder call after this stores the
            // grid that was just built.
            this.isAccountFirst = false;

            // Order 저장
            this.saveOrder();

            // 자동매매 시작 전이면 1회 매수금액 추정
            if (!this.isTrading)
            {
                // The once-per-buy amount is recomputed only while automated trading is stopped.
                this.setOnceAmount();
            }
        }

        // 계좌 잔고 조회 2 (미체결)
        private async Task requestUnfilledOrders()
        {
            // It returns silently here, because requestAccount shows the warnings for the same
            // checks.
            if (!Common.isLogin || string.IsNullOrEmpty(this.accountLabel.Text))
            {
                return;
            }

            var res = await openApi.Rest.GetUnfilledOrders(this.accountLabel.Text);
            if (res == null)
            {
                return;
            }

            // Rows are cleared first, so row index i lines up with list index i.
            this.outstandingDataGridView.Rows.Clear();

            var list = res.oso ?? new List<UnfilledOrderItem>();
            for (int i = 0; i < list.Count; ++i)
            {
                var row = list[i];

                this.outstandingDataGridView.Rows.Add();

                this.outstandingDataGridView["미체결_주문번호", i].Value = (row.ord_no ?? "").Trim();
                this.outstandingDataGridView["미체결_종목코드", i].Value = (row.stk_cd ?? "").Trim();
                this.outstandingDataGridView["미체결_종목명", i].Value = (row.stk_nm ?? "").Trim();
                this.outstandingDataGridView["미체결_주문수량", i].Value = string.Format("{0:N0}", KV.I(row.ord_qty));
                this.outstandingDataGridView["미체결_주문가격", i].Value = string.Format("{0:N0}", KV.I(row.ord_pric));
                this.outstandingDataGridView["미체결_미체결수량", i].Value = string.Format("{0:N0}", KV.I(row.oso_qty));
                this.outstandingDataGridView["미체결_주문구분", i].Value = (row.io_tp_nm ?? "").Trim();
                this.outstandingDataGridView["미체결_시간", i].Value = (row.tm ?? "").Trim();
                this.outstandingDataGridView["미체결_현재가", i].Value = string.Format("{0:N0}", ParseSignedAbs(row.cur_prc));
                this.outstandingDataGridView["미체결_주문취소", i].Value = "주문취소";
            }
        }

        // 계좌 잔고 조회 3 (당일 매매손익 상세)
        private async Task requestTodayRealizedProfit()
        {
            if (!Common.isLogin || string.IsNullOrEmpty(this.accountLabel.Text))
            {
                return;
            }

            string 계좌 = this.accountLabel.Text;

            var res = await openApi.Rest.GetTodayRealizedProfit(계좌);
            if (res == null)
            {
                return;
            }

            var details = res.tdy_rlzt_pl_dtl ?? new List<DailyPnlItem>();

            this.dayDataGridView.Rows.Clear();

            // The label changes only when the summary string is non-empty. Otherwise it keeps the
            // previous total.
            string summary = res.tdy_rlzt_pl; // 당일 누적 실현손익
            if (!string.IsNullOrEmpty(summary))
            {
                this.amountLabel6.Text = string.Format("{0:N0}", ToLong(summary)).Trim();
            }

            for (int j = 0; j < details.Count; ++j)
            {
                var row = details[j];

                double 당일매도손익 = KV.D(row.tdy_sel_pl);

                this.dayDataGridView.Rows.Add();
                this.dayDataGridView["당일_종목명", j].Value = (row.stk_nm ?? "").Trim();
                this.dayDataGridView["당일_체결량", j].Value = string.Format("{0:N0}", KV.D(row.cntr_qty));
                this.dayDataGridView["당일_매입단가", j].Value = string.Format("{0:N0}", KV.D(row.buy_uv));
                this.dayDataGridView["당일_체결가", j].Value = string.Format("{0:N0}", KV.D(row.cntr_pric));
                this.dayDataGridView["당일_당일매도손익", j].Value = string.Format("{0:N0}", 당일매도손익);
                this.dayDataGridView["당일_손익율", j].Value = (row.pl_rt ?? "").Trim();
                this.dayDataGridView["당일_종목코드", j].Value = (row.stk_cd ?? "").Trim();

                // Same coloring rule as the holdings grid: positive red, negative blue, zero
                // uncolored.
                if (당일매도손익 > 0)
                    this.dayDataGridView["당일_당일매도손익", j].Style.ForeColor = Color.Red;
                else if (당일매도손익 < 0)
                    this.dayDataGridView["당일_당일매도손익", j].Style.ForeColor = Color.Blue;
            }
        }

        // 파일 저장
        private void saveOrder()
        {
            // Every entry for the current account is removed, then one entry is added per grid
            // row. Other accounts' entries stay untouched, and the whole list is written.
            Console.WriteLine("[saveOrder][START]");
            String account = this.accountLabel.Text;

            // 동일 계좌 주문 제거 후 재구성
            for (int k = Common.orderList.Count - 1; k >= 0; --k)
            {
                var o = Common.orderList[k];
                // The removal runs backwards so indexes stay valid. An entry with a null account
                // never matches and is kept.
                if (account.Equals(o.계좌))
                {
                    Common.orderList.RemoveAt(k);
                }
            }

            for (int k = 0; k < this.stockDataGridView.RowCount; ++k)
            {
                String 구분코드 = this.stockDataGridView["잔고_구분", k].Value.ToString();
                String 종목코드 = this.stockDataGridView["잔고_종목코드", k].Value.ToString();
                String 분할매수횟수 = this.stockDataGridView["잔고_분할매수횟수", k].Value.ToString();
                String 목표수익율 = this.stockDataGridView["잔고_목표수익율", k].Value.ToString();
                String 스탑기준율 = this.stockDataGridView["잔고_스탑기준율", k].Value.ToString();
                String 보유수량 = this.stockDataGridView["잔고_보유수량", k].Value?.ToString() ?? "";
                String 매도보류 = this.stockDataGridView["잔고_매도보류", k].Value?.ToString() ?? "";
                String 강제청산 = this.stockDataGridView["잔고_강제청산", k].Value?.ToString() ?? "";
                // Convert.ToBoolean returns false for a null cell, so an unset checkbox is saved
                // as false.
                bool 매도제외 = Convert.ToBoolean(this.stockDataGridView["잔고_매도제외", k].Value);
                String 분할매수횟수이익 = this.stockDataGridView["잔고_분할매수횟수이익", k].Value.ToString();

                
                if (!string.IsNullOrEmpty(보유수량))
                {
                    // The grid shows quantities in N0 format, so commas are removed before saving:
                    // "1,200" becomes "1200".
                    보유수량 = 보유수량.Replace(",", "");
                }
                 
                String 조건식매수횟수 = this.stockDataGridView["잔고_조건식매수횟수", k].Value.ToString();
                String 분할매도횟수손실 = this.stockDataGridView["잔고_분할매도횟수손실", k].Value.ToString();
                String 분할매도횟수 = this.stockDataGridView["잔고_분할매도횟수", k].Value.ToString();
                String 목표수익율손실 = this.stockDataGridView["잔고_목표수익율손실", k].Value.ToString();
                String 스탑기준율손실 = this.stockDataGridView["잔고_스탑기준율손실", k].Value.ToString();
                bool 매수제외 = Convert.ToBoolean(this.stockDataGridView["잔고_매수제외", k].Value);
                String 트레이딩뷰매수횟수 = this.stockDataGridView["잔고_트레이딩뷰매수횟수", k].Value?.ToString() ?? "";
                // As in requestAccount, an empty TradingView count is saved as "0".
                if (string.IsNullOrEmpty(트레이딩뷰매수횟수)) 트레이딩뷰매수횟수 = "0";

                OrderModel orderModel = new OrderModel(account, 구분코드, 종목코드, 분할매수횟수, 목표수익율, 스탑기준율, 보유수량, 매도보류, 강제청산,
                    매도제외, 분할매수횟수이익, 조건식매수횟수, 분할매도횟수손실, 분할매도횟수, 목표수익율손실, 스탑기준율손실, 매수제외, 트레이딩뷰매수횟수);

                Common.orderList.Add(orderModel);
            }

            // The file holds orders for every account, not just the one on screen.
            String contents = JsonConvert.SerializeObject(Common.orderList);
            CommonFunction.WriteFile(Constants.ORDER_FILE_PATH, contents);
        }

        // 파일 로딩
        private void loadOrder()
        {
            // Order 파일 읽기
            String contents = CommonFunction.ReadFile(Constants.ORDER_FILE_PATH);
            // A missing or empty file leaves the current list as it is.
            if (string.IsNullOrEmpty(contents))
            {
                return;
            }

            // The list is replaced only once the file has content.
            Common.orderList.Clear();

            var items = JsonConvert.DeserializeObject<OrderModel[]>(contents);
            foreach (var item in items)
            {
                // Saved hold and forced-liquidation times are discarded. Because requestAccount
                // fills only empty values, these loaded holdings stay at "-".
                item.매도보류 = "-";
                item.강제청산 = "-";
            }

            Common.orderList.AddRange(items);
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            saveConfig();
        }
    }
}
