/*
 * Saves the form's trading settings and puts stored order state back onto the balance grid.
 * saveConfig reads the current state of the controls into one JSON object. It also adds five key
 * values, each passed through CommonFunction.EncryptField. It writes the JSON to
 * Constants.CONFIG_FILE_PATH, calls loadConfig and logs a confirmation to messagTextBox.
 * EnsureConfigFile calls saveConfig only when no file exists at that path, while ReloadConfig and
 * the load button call loadConfig without writing anything. ApplyOrderListToGrid does not use the
 * file: it matches each stockDataGridView row to a Common.orderList entry by stock code and the
 * account in accountLabel, copies that entry into the row and colors its status cell.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Management;
using System.Windows.Forms;

namespace TelviDex
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Builds the whole settings document from the live controls, so any setting not yet
        /// changed is saved with whatever value its control holds now. Calling this before the
        /// stored settings have been loaded writes the controls' current values to the file. Those
        /// would be the designer defaults if nothing has set the controls yet. The method also
        /// calls loadConfig and writes two log lines, so it is more than a file write for any
        /// caller, including EnsureConfigFile.
        /// </summary>
        private void saveConfig()
        {
            // 숨겨진 API 필드 값 동기화
            SyncVisibleKeyValues();

            // Each property name matches its control's name, and loadConfig presumably looks
            // values up by these same names. Renaming a key here means older files no longer
            // supply that value. Adding a name twice makes JObject throw when it is constructed,
            // so nothing is written. NumericUpDown values go in as decimal JSON numbers and
            // CheckBox or RadioButton states as booleans. DateTimePicker and ComboBox entries
            // store Text, so their saved form is whatever string the control shows, shaped by the
            // picker's format. The five key entries take the _tokenValue, _chatIdValue,
            // _approveKeyValue, _apiKeyValue and _secretKeyValue fields rather than controls,
            // which is why the sync call above must run first. The buyCondAmount and sellCondRate
            // entries also store Text, so they are saved as strings, not numbers. The final
            // isEncrypted entry is always true here and marks the file as one whose key fields
            // went through EncryptField.
            var jObject = new JObject(
                new JProperty("autoStartCheckBox", autoStartCheckBox.Checked),
                new JProperty("onceAmountNumericUpDown", onceAmountNumericUpDown.Value),
                new JProperty("totalCountNumericUpDown", totalCountNumericUpDown.Value),
                new JProperty("buyTypeRadioButton1", buyTypeRadioButton1.Checked),
                new JProperty("buyTypeRadioButton2", buyTypeRadioButton2.Checked),
                new JProperty("onceRateAmountNumericUpDown", onceRateAmountNumericUpDown.Value),
                new JProperty("autoBuyCheckBox", autoBuyCheckBox.Checked),
                new JProperty("waterCheckBox", waterCheckBox.Checked),
                new JProperty("buyTimePicker1", buyTimePicker1.Text),
                new JProperty("buyTimePicker2", buyTimePicker2.Text),
                new JProperty("optionBuyComboBox", optionBuyComboBox.Text),
                new JProperty("buyHogaNumericUpDown", buyHogaNumericUpDown.Value),
                new JProperty("waterResetBuyCheckBox", waterResetBuyCheckBox.Checked),
                new JProperty("waterProfitNumericUpDown", waterProfitNumericUpDown.Value),
                new JProperty("autoSellCheckBox", autoSellCheckBox.Checked),
                new JProperty("sellTypeCheckBox2", sellTypeCheckBox2.Checked),
                new JProperty("sellTypeCheckBox3", sellTypeCheckBox3.Checked),
                new JProperty("startProfitNumericUpDown3", startProfitNumericUpDown3.Value),
                new JProperty("stopProfitNumericUpDown3", stopProfitNumericUpDown3.Value),
                new JProperty("divideCheckBox", divideCheckBox.Checked),
                new JProperty("takeProfitNumericUpDown", takeProfitNumericUpDown.Value),
                new JProperty("startProfitNumericUpDown", startProfitNumericUpDown.Value),
                new JProperty("stopProfitNumericUpDown", stopProfitNumericUpDown.Value),
                new JProperty("stopLossCheckBox", stopLossCheckBox.Checked),
                new JProperty("stopLossNumericUpDown", stopLossNumericUpDown.Value),
                new JProperty("optionSellComboBox", optionSellComboBox.Text),
                new JProperty("sellHogaNumericUpDown", sellHogaNumericUpDown.Value),
                new JProperty("timeSellCheckBox", timeSellCheckBox.Checked),
                new JProperty("delaySellCheckBox", delaySellCheckBox.Checked),
                new JProperty("timeSellNumericUpDown", timeSellNumericUpDown.Value),
                new JProperty("delaySellNumericUpDown", delaySellNumericUpDown.Value),
                new JProperty("timeSellProfitCheckBox", timeSellProfitCheckBox.Checked),
                new JProperty("timeSellProfitNumericUpDown", timeSellProfitNumericUpDown.Value),
                new JProperty("takeProfitCheckBox", takeProfitCheckBox.Checked),
                new JProperty("buyTimeCheckBox", buyTimeCheckBox.Checked),
                new JProperty("divideCheckBox1", divideCheckBox1.Checked),
                new JProperty("divideCheckBox2", divideCheckBox2.Checked),
                new JProperty("divideCheckBox3", divideCheckBox3.Checked),
                new JProperty("divideCheckBox4", divideCheckBox4.Checked),
                new JProperty("divideCheckBox5", divideCheckBox5.Checked),
                new JProperty("divideCountNumericUpDown1", divideCountNumericUpDown1.Value),
                new JProperty("divideCountNumericUpDown2", divideCountNumericUpDown2.Value),
                new JProperty("divideCountNumericUpDown3", divideCountNumericUpDown3.Value),
                new JProperty("divideCountNumericUpDown4", divideCountNumericUpDown4.Value),
                new JProperty("divideCountNumericUpDown5", divideCountNumericUpDown5.Value),
                new JProperty("divideAmountNumericUpDown1", divideAmountNumericUpDown1.Value),
                new JProperty("divideAmountNumericUpDown2", divideAmountNumericUpDown2.Value),
                new JProperty("divideAmountNumericUpDown3", divideAmountNumericUpDown3.Value),
                new JProperty("divideAmountNumericUpDown4", divideAmountNumericUpDown4.Value),
                new JProperty("divideAmountNumericUpDown5", divideAmountNumericUpDown5.Value),
                new JProperty("divideRateNumericUpDown1", divideRateNumericUpDown1.Value),
                new JProperty("divideRateNumericUpDown2", divideRateNumericUpDown2.Value),
                new JProperty("divideRateNumericUpDown3", divideRateNumericUpDown3.Value),
                new JProperty("divideRateNumericUpDown4", divideRateNumericUpDown4.Value),
                new JProperty("divideRateNumericUpDown5", divideRateNumericUpDown5.Value),
                new JProperty("buyConditionComboBox", buyConditionComboBox.Text),
                new JProperty("buyConditionComboBox2", buyConditionComboBox2.Text),
                new JProperty("buyConditionComboBox3", buyConditionComboBox3.Text),
                new JProperty("buyConditionComboBox4", buyConditionComboBox4.Text),
                new JProperty("buyConditionComboBox5", buyConditionComboBox5.Text),
                new JProperty("buyConditionComboBox6", buyConditionComboBox6.Text),
                new JProperty("buyConditionComboBox7", buyConditionComboBox7.Text),
                new JProperty("sellConditionComboBox", sellConditionComboBox.Text),
                new JProperty("sellConditionComboBox2", sellConditionComboBox2.Text),
                new JProperty("sellConditionComboBox3", sellConditionComboBox3.Text),
                new JProperty("telegramCheckBox", telegramCheckBox.Checked),
                // 텔레그램 토큰/Chat ID: 암호화하여 저장
                new JProperty("telegramTokenTextBox", CommonFunction.EncryptField(_tokenValue)),
                new JProperty("telegramChatIdTextBox", CommonFunction.EncryptField(_chatIdValue)),
                new JProperty("waterCheckBox1", waterCheckBox1.Checked),
                new JProperty("waterCheckBox2", waterCheckBox2.Checked),
                new JProperty("waterCheckBox3", waterCheckBox3.Checked),
                new JProperty("waterCheckBox4", waterCheckBox4.Checked),
                new JProperty("waterCheckBox5", waterCheckBox5.Checked),
                new JProperty("fireCheckBox1", fireCheckBox1.Checked),
                new JProperty("fireCheckBox2", fireCheckBox2.Checked),
                new JProperty("fireCheckBox3", fireCheckBox3.Checked),
                new JProperty("fireCheckBox4", fireCheckBox4.Checked),
                new JProperty("fireCheckBox5", fireCheckBox5.Checked),
                new JProperty("waterCountNumericUpDown1", waterCountNumericUpDown1.Value),
                new JProperty("waterCountNumericUpDown2", waterCountNumericUpDown2.Value),
                new JProperty("waterCountNumericUpDown3", waterCountNumericUpDown3.Value),
                new JProperty("waterCountNumericUpDown4", waterCountNumericUpDown4.Value),
                new JProperty("waterCountNumericUpDown5", waterCountNumericUpDown5.Value),
                new JProperty("fireCountNumericUpDown1", fireCountNumericUpDown1.Value),
                new JProperty("fireCountNumericUpDown2", fireCountNumericUpDown2.Value),
                new JProperty("fireCountNumericUpDown3", fireCountNumericUpDown3.Value),
                new JProperty("fireCountNumericUpDown4", fireCountNumericUpDown4.Value),
                new JProperty("fireCountNumericUpDown5", fireCountNumericUpDown5.Value),
                new JProperty("waterRateNumericUpDown1", waterRateNumericUpDown1.Value),
                new JProperty("waterRateNumericUpDown2", waterRateNumericUpDown2.Value),
                new JProperty("waterRateNumericUpDown3", waterRateNumericUpDown3.Value),
                new JProperty("waterRateNumericUpDown4", waterRateNumericUpDown4.Value),
                new JProperty("waterRateNumericUpDown5", waterRateNumericUpDown5.Value),
                new JProperty("fireRateNumericUpDown1", fireRateNumericUpDown1.Value),
                new JProperty("fireRateNumericUpDown2", fireRateNumericUpDown2.Value),
                new JProperty("fireRateNumericUpDown3", fireRateNumericUpDown3.Value),
                new JProperty("fireRateNumericUpDown4", fireRateNumericUpDown4.Value),
                new JProperty("fireRateNumericUpDown5", fireRateNumericUpDown5.Value),
                new JProperty("waterPercentNumericUpDown1", waterPercentNumericUpDown1.Value),
                new JProperty("waterPercentNumericUpDown2", waterPercentNumericUpDown2.Value),
                new JProperty("waterPercentNumericUpDown3", waterPercentNumericUpDown3.Value),
                new JProperty("waterPercentNumericUpDown4", waterPercentNumericUpDown4.Value),
                new JProperty("waterPercentNumericUpDown5", waterPercentNumericUpDown5.Value),
                new JProperty("firePercentNumericUpDown1", firePercentNumericUpDown1.Value),
                new JProperty("firePercentNumericUpDown2", firePercentNumericUpDown2.Value),
                new JProperty("firePercentNumericUpDown3", firePercentNumericUpDown3.Value),
                new JProperty("firePercentNumericUpDown4", firePercentNumericUpDown4.Value),
                new JProperty("firePercentNumericUpDown5", firePercentNumericUpDown5.Value),
                // 전날잔고 전량청산
                new JProperty("allSellCheckBox", allSellCheckBox.Checked),
                new JProperty("allSellDateTimePicker", allSellDateTimePicker.Text),
                // 이익/손실청산
                new JProperty("profitSellCheckBox", profitSellCheckBox.Checked),
                new JProperty("profitSellnumericUpDown", profitSellnumericUpDown.Value),
                new JProperty("lossSellCheckBox", lossSellCheckBox.Checked),
                new JProperty("lossSellnumericUpDown", lossSellnumericUpDown.Value),
                // 중지시 전량청산
                new JProperty("daySellStopCheckBox", daySellStopCheckBox.Checked),
                // 조각금액/조각비율 조건값 콤보박스 (지정/퍼센트)
                new JProperty("buyCondAmountNumericUpDown", buyCondAmountNumericUpDown.Text),
                new JProperty("buyCondAmountNumericUpDown2", buyCondAmountNumericUpDown2.Text),
                new JProperty("buyCondAmountNumericUpDown3", buyCondAmountNumericUpDown3.Text),
                new JProperty("buyCondAmountNumericUpDown4", buyCondAmountNumericUpDown4.Text),
                new JProperty("buyCondAmountNumericUpDown5", buyCondAmountNumericUpDown5.Text),
                new JProperty("buyCondAmountNumericUpDown6", buyCondAmountNumericUpDown6.Text),
                new JProperty("buyCondAmountNumericUpDown7", buyCondAmountNumericUpDown7.Text),
                new JProperty("sellCondRateNumericUpDown", sellCondRateNumericUpDown.Text),
                new JProperty("sellCondRateNumericUpDown2", sellCondRateNumericUpDown2.Text),
                new JProperty("sellCondRateNumericUpDown3", sellCondRateNumericUpDown3.Text),
                new JProperty("useOnecAmoutCheckBox", useOnecAmoutCheckBox.Checked),
                new JProperty("sellRateAllCheckBox", sellRateAllCheckBox.Checked),
                new JProperty("toolTipShowCheckBox", toolTipShowCheckBox.Checked),
                // 재진입 허용
                new JProperty("reBuyCheckBox", reBuyCheckBox.Checked),
                // 미체결 정정/취소
                new JProperty("buyCancelCheckBox", buyCancelCheckBox.Checked),
                new JProperty("sellCancelCheckBox", sellCancelCheckBox.Checked),
                new JProperty("buyCancelDirectCheckBox", buyCancelDirectCheckBox.Checked),
                new JProperty("sellCancelDirectCheckBox", sellCancelDirectCheckBox.Checked),
                new JProperty("buyWaitSecondNumericUpDown", buyWaitSecondNumericUpDown.Value),
                new JProperty("sellWaitSecondNumericUpDown", sellWaitSecondNumericUpDown.Value),
                // 당일매도 매수금지
                new JProperty("allBuyCheckBox", allBuyCheckBox.Checked),
                new JProperty("allBuyDateTimePicker", allBuyDateTimePicker.Text),
                new JProperty("allBuyItem1CheckBox", allBuyItem1CheckBox.Checked),
                new JProperty("allBuyItem2CheckBox", allBuyItem2CheckBox.Checked),
                new JProperty("allBuyItem3CheckBox", allBuyItem3CheckBox.Checked),
                // 매도금지
                new JProperty("allBuy2CheckBox", allBuy2CheckBox.Checked),
                new JProperty("allBuy2DateTimePicker", allBuy2DateTimePicker.Text),
                // 불타기 분할진행 초기화
                new JProperty("divideResetSellCheckBox", divideResetSellCheckBox.Checked),
                new JProperty("divideResetSellNumericUpDown", divideResetSellNumericUpDown.Value),
                // 불타기 매수금지
                new JProperty("divideNoBuyCheckBox", divideNoBuyCheckBox.Checked),
                // 1매수 =평균단가
                new JProperty("oneBuyCheckBox", oneBuyCheckBox.Checked),
                // 물타기/불타기 선택
                new JProperty("waterRadioButton1", waterRadioButton1.Checked),
                new JProperty("waterRadioButton2", waterRadioButton2.Checked),
                // 손실시 물타기 옵션
                new JProperty("divideLossCheckBox", divideLossCheckBox.Checked),
                new JProperty("divideLossCheckBox1", divideLossCheckBox1.Checked),
                new JProperty("divideLossCheckBox2", divideLossCheckBox2.Checked),
                new JProperty("divideLossCheckBox3", divideLossCheckBox3.Checked),
                new JProperty("divideLossCheckBox4", divideLossCheckBox4.Checked),
                new JProperty("divideLossCheckBox5", divideLossCheckBox5.Checked),
                new JProperty("divideLossCountNumericUpDown1", divideLossCountNumericUpDown1.Value),
                new JProperty("divideLossCountNumericUpDown2", divideLossCountNumericUpDown2.Value),
                new JProperty("divideLossCountNumericUpDown3", divideLossCountNumericUpDown3.Value),
                new JProperty("divideLossCountNumericUpDown4", divideLossCountNumericUpDown4.Value),
                new JProperty("divideLossCountNumericUpDown5", divideLossCountNumericUpDown5.Value),
                new JProperty("divideLossRateNumericUpDown1", divideLossRateNumericUpDown1.Value),
                new JProperty("divideLossRateNumericUpDown2", divideLossRateNumericUpDown2.Value),
                new JProperty("divideLossRateNumericUpDown3", divideLossRateNumericUpDown3.Value),
                new JProperty("divideLossRateNumericUpDown4", divideLossRateNumericUpDown4.Value),
                new JProperty("divideLossRateNumericUpDown5", divideLossRateNumericUpDown5.Value),
                new JProperty("divideLossRadioButton1", divideLossRadioButton1.Checked),
                new JProperty("divideLossRadioButton2", divideLossRadioButton2.Checked),
                new JProperty("divideRadioButton1", divideRadioButton1.Checked),
                new JProperty("divideRadioButton2", divideRadioButton2.Checked),
                new JProperty("divideLossAmountNumericUpDown1", divideLossAmountNumericUpDown1.Value),
                new JProperty("divideLossAmountNumericUpDown2", divideLossAmountNumericUpDown2.Value),
                new JProperty("divideLossAmountNumericUpDown3", divideLossAmountNumericUpDown3.Value),
                new JProperty("divideLossAmountNumericUpDown4", divideLossAmountNumericUpDown4.Value),
                new JProperty("divideLossAmountNumericUpDown5", divideLossAmountNumericUpDown5.Value),
                // 잔량청산 지정수익율
                new JProperty("allSellNumericUpDown", allSellNumericUpDown.Value),
                // 1단계물타기/불타기
                new JProperty("fireCheckBox", fireCheckBox.Checked),
                new JProperty("fireRadioButton1", fireRadioButton1.Checked),
                new JProperty("fireRadioButton2", fireRadioButton2.Checked),
                // 승인키/API Key/Secret Key: 암호화하여 저장
                new JProperty("approveKeyTextBox", CommonFunction.EncryptField(_approveKeyValue)),
                new JProperty("apiKeyTextBox", CommonFunction.EncryptField(_apiKeyValue)),
                new JProperty("secretKeyTextBox", CommonFunction.EncryptField(_secretKeyValue)),
                // TradingView 매수/매도
                new JProperty("tradingviewCheckBox", tradingviewCheckBox.Checked),
                new JProperty("tradingviewRadioButton1", tradingviewRadioButton1.Checked),
                new JProperty("tradingviewRadioButton2", tradingviewRadioButton2.Checked),
                new JProperty("tradingviewPercentNumericUpDown", tradingviewPercentNumericUpDown.Value),
                new JProperty("tradingviewCountNumericUpDown", tradingviewCountNumericUpDown.Value),
                new JProperty("tradingviewMaxCheckBox", tradingviewMaxCheckBox.Checked),
                new JProperty("tradingviewMaxNumericUpDown", tradingviewMaxNumericUpDown.Value),
                new JProperty("tradingviewMaxCountCheckBox", tradingviewMaxCountCheckBox.Checked),
                new JProperty("tradingviewMaxCountNumericUpDown", tradingviewMaxCountNumericUpDown.Value),
                new JProperty("autoBuyAllCheckBox", autoBuyAllCheckBox.Checked),
                new JProperty("autoSellAllCheckBox", autoSellAllCheckBox.Checked),
                new JProperty("autoTradingBuyCheckBox", autoTradingBuyCheckBox.Checked),
                new JProperty("autoTradingSellCheckBox", autoTradingSellCheckBox.Checked),
                new JProperty("delayBuyCheckBox", delayBuyCheckBox.Checked),
                // TradingView 불타기/재매수
                new JProperty("tvDivideCheckBox", tvDivideCheckBox.Checked),
                new JProperty("tvRadioButton1", tvRadioButton1.Checked),
                new JProperty("tvRadioButton2", tvRadioButton2.Checked),
                new JProperty("tvPercentNumericUpDown", tvPercentNumericUpDown.Value),
                new JProperty("tvCountNumericUpDown", tvCountNumericUpDown.Value),
                new JProperty("tvMaxCheckBox", tvMaxCheckBox.Checked),
                new JProperty("tvMaxNumericUpDown", tvMaxNumericUpDown.Value),
                new JProperty("tvMaxCountCheckBox", tvMaxCountCheckBox.Checked),
                new JProperty("tvMaxCountNumericUpDown", tvMaxCountNumericUpDown.Value),
                new JProperty("tvReBuyCheckBox", tvReBuyCheckBox.Checked),
                new JProperty("isEncrypted", true)
            );

            // JsonConvert.SerializeObject with no formatting argument produces compact single-line
            // JSON. The whole object is serialized each time, so the file content always reflects
            // every listed control and never just the changed ones.
            string json = JsonConvert.SerializeObject(jObject);
            // Writing happens before loadConfig below, so the reload that follows runs after the
            // new values have been written. If WriteFile throws, the reload and the confirmation
            // messages after it do not run.
            CommonFunction.WriteFile(Constants.CONFIG_FILE_PATH, json);

            // 실제 UI에 반영
            loadConfig();

            // The separator line and the confirmation that follows are appended only after the
            // write and the reload have returned without an exception. Seeing this message in the
            // log therefore means both of those steps completed.
            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
            // The confirmation text says the settings were saved to the system.
            CommonFunction.WriteMessage(messagTextBox, "설정이 시스템에 저장완료 되었습니다.");
        }

        /// <summary>디폴트/초기 로그인용 config를 생성 (이미 파일 있으면 건드리지 않음)</summary>
        public void EnsureConfigFile()
        {
            // The check only asks whether a file exists at the path. A file that exists but is
            // empty or unreadable is left as it is and is not regenerated here.
            if (!System.IO.File.Exists(Constants.CONFIG_FILE_PATH))
            {
                // This path runs the full saveConfig, so a first-time file holds the controls'
                // values at this moment along with encrypted forms of the key fields. It also
                // triggers loadConfig and the save messages in messagTextBox.
                saveConfig();
            }
        }

        /// <summary>외부(매니저에서 로그인)에서 config 다시 로드 후 메인 화면에 반영</summary>
        public void ReloadConfig()
        {
            // A public entry point for code outside the form; it does exactly what the load button
            // does. It does not save first, so control edits made since the last save are not
            // written before loadConfig runs.
            loadConfig();
        }

        /// <summary>주문 리스트를 현재 계좌 잔고 그리드의 해당 종목 행에 다시 적용</summary>
        public void ApplyOrderListToGrid()
        {
            // The account is read from the label's display text. An order matches only when its 계좌
            // string equals this text exactly, so a blank or differently formatted label leaves
            // every row unmatched and unchanged.
            string 계좌 = accountLabel.Text;
            // RowCount includes every row in the grid. A row whose code cell is empty falls
            // through to an empty code below and matches only an order whose 종목코드 is also empty.
            for (int i = 0; i < stockDataGridView.RowCount; i++)
            {
                // A null cell value becomes an empty string, so the lambda below never compares
                // against null and a blank row cannot throw here.
                string 종목코드 = stockDataGridView["잔고_종목코드", i].Value?.ToString() ?? "";
                // Find returns the first entry that matches both stock code and account. If two
                // orders share both, only the earlier one in Common.orderList is applied to the
                // row. When nothing matches, Find returns null.
                var order = Common.orderList.Find(o => o.종목코드 == 종목코드 && o.계좌 == 계좌);
                // A row with no matching order is skipped entirely. Its cells and the status
                // cell's back color keep whatever they held before, so stale values can remain
                // after an order is removed from the list.
                if (order != null)
                {
                    // Fields are copied as they are, so a null field in the order clears the
                    // matching cell. The only field given a fallback is the one two lines below.
                    stockDataGridView["잔고_구분", i].Value = order.구분;
                    stockDataGridView["잔고_목표수익율", i].Value = order.목표수익율;
                    stockDataGridView["잔고_스탑기준율", i].Value = order.스탑기준율;
                    stockDataGridView["잔고_목표수익율손실", i].Value = order.목표수익율손실;
                    stockDataGridView["잔고_스탑기준율손실", i].Value = order.스탑기준율손실;
                    stockDataGridView["잔고_매도제외", i].Value = order.매도제외;
                    stockDataGridView["잔고_조건식매수횟수", i].Value = order.조건식매수횟수;
                    // An empty or null 트레이딩뷰매수횟수 is shown as "0" rather than blank, so the cell
                    // always holds a value once a matching order exists.
                    stockDataGridView["잔고_트레이딩뷰매수횟수", i].Value = string.IsNullOrEmpty(order.트레이딩뷰매수횟수) ? "0" : order.트레이딩뷰매수횟수;
                    stockDataGridView["잔고_분할매도횟수", i].Value = order.분할매도횟수;
                    stockDataGridView["잔고_분할매수횟수이익", i].Value = order.분할매수횟수이익;
                    stockDataGridView["잔고_분할매도횟수손실", i].Value = order.분할매도횟수손실;
                    stockDataGridView["잔고_분할매수횟수", i].Value = order.분할매수횟수;
                    stockDataGridView["잔고_매수제외", i].Value = order.매수제외;

                    // 상태를 반영해서 셀 배경 색상도 처리
                    string 구분 = order.구분 ?? "";
                    // The status is compared with exact, case-sensitive string equality. A null 구분
                    // was turned into an empty string above, so these comparisons never throw and
                    // that case ends in the white branch. For example, the status "분할손절" takes the
                    // third branch and becomes Aqua.
                    if (구분.Equals("트레일링"))
                    {
                        // Only the status cell is colored here, not the whole row, so other cells
                        // in the row keep their own styles.
                        stockDataGridView["잔고_구분", i].Style.BackColor = Color.LightGray;
                    }
                    else if (구분.Equals("분할매수"))
                    {
                        // Each branch sets the color explicitly, which is what stops a row from
                        // keeping the previous status's color when its status changes between
                        // calls.
                        stockDataGridView["잔고_구분", i].Style.BackColor = Color.Yellow;
                    }
                    else if (구분.Equals("분할익절") || 구분.Equals("분할손절"))
                    {
                        // Both split statuses share one color, so the status cell looks the same
                        // whichever of the two an order has.
                        stockDataGridView["잔고_구분", i].Style.BackColor = Color.Aqua;
                    }
                    else
                    {
                        // Any status not named above, including an empty one, resets the cell to
                        // white. This clears a color left from an earlier call when an order's
                        // status has since changed.
                        stockDataGridView["잔고_구분", i].Style.BackColor = Color.White;
                    }
                }
            }
        }

        /// <summary>
        /// Button handler that reloads settings without saving. Control values edited since the
        /// last save are not written to the file before loadConfig runs.
        /// </summary>
        private void loadButton_Click(object sender, EventArgs e)
        {
            // This is the same call saveConfig makes after its write, so pressing the button right
            // after a save should show the same values as that save.
            loadConfig();
        }
    }
}
