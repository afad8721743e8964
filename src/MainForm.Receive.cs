/*
 * Handles key-field masking on this form, checks keys before connecting, shows the connection
 * state, and reacts to server events: condition lists, condition search results, order fill
 * notices and real-time condition hits. loginExchange validates the backing key fields and then
 * calls connectMango. OnReceiveConditionList fills Common.conditionObjectList and the condition
 * combo boxes. OnReceiveConditionData and ProcessRealConditionAsync later use that list to turn a
 * condition sequence number into a name. Event handlers pass their grid and combo-box work through
 * RunOnUI or BeginInvoke, and the key buttons share the _approveKeyValue-style backing fields with
 * SyncVisibleKeyValues.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Management;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelviDex
{
    public partial class MainForm : Form
    {
        // 보이는 상태면 textbox 값 우선, 숨김 상태면 백업값 우선
        private void SyncVisibleKeyValues()
        {
            // In these methods a ReadOnly box stands for the hidden state, so only editable boxes
            // are copied back. A read-only box's Text is never copied into its backing field.
            if (!approveKeyTextBox.ReadOnly) _approveKeyValue = approveKeyTextBox.Text;
            if (!apiKeyTextBox.ReadOnly) _apiKeyValue = apiKeyTextBox.Text;
            if (!secretKeyTextBox.ReadOnly) _secretKeyValue = secretKeyTextBox.Text;
            if (!telegramTokenTextBox.ReadOnly) _tokenValue = telegramTokenTextBox.Text;
            if (!telegramChatIdTextBox.ReadOnly) _chatIdValue = telegramChatIdTextBox.Text;
        }

        /// <summary>
        /// Each view button follows the same steps: back up the editable text, read the current
        /// state from the caption, then hand the backing value and the inverted state to
        /// ApplyKeyMask. The two trailing numbers differ per field (3,0 / 8,0 / 0,0 / 10,0 / 0,4)
        /// and are passed on as they stand.
        /// </summary>
        private void btnViewApproveKey_Click(object sender, EventArgs e)
        {
            // 숨김 전: textbox 값을 백업. 숨김 후: 백업값 유지 (textbox.Text = "" 로 덮어쓰지 않음)
            if (!approveKeyTextBox.ReadOnly) _approveKeyValue = approveKeyTextBox.Text;
            // The caption is the only state read here. If it is "숨기기" the key is shown, nowVisible
            // is true, and false goes to ApplyKeyMask; any other caption asks for the key to be
            // shown.
            bool nowVisible = btnViewApproveKey.Text == "숨기기";
            ApplyKeyMask(approveKeyTextBox, btnViewApproveKey, _approveKeyValue, !nowVisible, 3, 0);
        }

        private void btnViewApiKey_Click(object sender, EventArgs e)
        {
            if (!apiKeyTextBox.ReadOnly) _apiKeyValue = apiKeyTextBox.Text;
            bool nowVisible = btnViewApiKey.Text == "숨기기";
            ApplyKeyMask(apiKeyTextBox, btnViewApiKey, _apiKeyValue, !nowVisible, 8, 0);
        }

        private void btnViewSecretKey_Click(object sender, EventArgs e)
        {
            if (!secretKeyTextBox.ReadOnly) _secretKeyValue = secretKeyTextBox.Text;
            bool nowVisible = btnViewSecretKey.Text == "숨기기";
            ApplyKeyMask(secretKeyTextBox, btnViewSecretKey, _secretKeyValue, !nowVisible, 0, 0);
        }

        private void btnViewToken_Click(object sender, EventArgs e)
        {
            if (!telegramTokenTextBox.ReadOnly) _tokenValue = telegramTokenTextBox.Text;
            bool nowVisible = btnViewToken.Text == "숨기기";
            ApplyKeyMask(telegramTokenTextBox, btnViewToken, _tokenValue, !nowVisible, 10, 0);
        }

        private void btnViewChatId_Click(object sender, EventArgs e)
        {
            if (!telegramChatIdTextBox.ReadOnly) _chatIdValue = telegramChatIdTextBox.Text;
            bool nowVisible = btnViewChatId.Text == "숨기기";
            ApplyKeyMask(telegramChatIdTextBox, btnViewChatId, _chatIdValue, !nowVisible, 0, 4);
        }

        /// <summary>
        /// Reads the backing fields, not the text boxes, so an edit counts only once it has been
        /// copied into _apiKeyValue or _secretKeyValue. Both values are trimmed, so a key of only
        /// spaces counts as empty.
        /// </summary>
        private async void loginExchange()
        {
            string apiKey = _apiKeyValue.Trim();
            string secretKey  = _secretKeyValue.Trim();

            if (string.IsNullOrEmpty(apiKey))
            {
                // The warning is posted with BeginInvoke and shown later from the message loop.
                // Auto start is unchecked at once and the method returns before anything is
                // written or connected.
                this.BeginInvoke(new Action(() =>
                    MessageBox.Show(this, "키움증권 'API KEY'를 입력 하셔야 합니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation)));
                autoStartCheckBox.Checked = false;
                return;
            }
            if (string.IsNullOrEmpty(secretKey))
            {
                this.BeginInvoke(new Action(() =>
                    MessageBox.Show(this, "키움증권 'SECRET KEY'를 입력 하셔야 합니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation)));
                autoStartCheckBox.Checked = false;
                return;
            }

            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messagTextBox, "블루베리 서버에 접속중입니다.");

            // The method returns right after connectMango is called; the login result is reported
            // elsewhere through Common.isLogin and updateConnectionStatus.
            connectMango();
        }

        private void updateConnectionStatus()
        {
            // Calls from another thread re-enter this method on the form's thread through a
            // blocking Invoke, so the label and title are only set on the UI thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(updateConnectionStatus));
                return;
            }

            // Example: ProfileIndex 2 gives the suffix " [계정 2]", while 1 or less gives an empty
            // suffix and a plain title.
            string programTitle = (Constants.ProfileIndex > 1) ? $" [계정 {Constants.ProfileIndex}]" : "";

            // Both branches build the same title. Only the status image and label text depend on
            // Common.isLogin.
            if (Common.isLogin)
            {
                connectionStatusLabel.Image = _imgGreen;
                connectionStatusLabel.Text = "키움 연결됨";
                this.Text = Constants.PROGRAM_ALIAS + programTitle + _updateNotice;
            }
            else
            {
                connectionStatusLabel.Image = _imgRed;
                connectionStatusLabel.Text = "키움 미연결";
                this.Text = Constants.PROGRAM_ALIAS + programTitle + _updateNotice;
            }
        }

        // CNSRREQ 조건식 조회(data) 응답 핸들러
        public void OnReceiveConditionData(object sender, JObject data)
        {
            RunOnUI(() =>
            {
                // A missing or non-array "data" makes dataArray null, so no rows are added but
                // searchRealStock still runs.
                var dataArray = data["data"] as JArray;

                // 조건식번호 → conditionObjectList 에서 조건식명 얻기
                string strConditionIndex = data["seq"]?.ToString()?.Trim() ?? "";
                string strConditionName  = "";
                var matchedObj = Common.conditionObjectList.Find(o => o.조건식번호 == strConditionIndex);
                if (matchedObj != null) strConditionName = matchedObj.조건식명;

                if (dataArray != null)
                {
                    for (int i = 0; i < dataArray.Count; i++)
                    {
                        // This test does not depend on i, so for one response either every item is
                        // added or none is. The response must belong to a condition chosen in one
                        // of the seven buy boxes.
                        if (strConditionName.Equals(buyConditionComboBox.Text) ||
                            strConditionName.Equals(buyConditionComboBox2.Text) ||
                            strConditionName.Equals(buyConditionComboBox3.Text) ||
                            strConditionName.Equals(buyConditionComboBox4.Text) ||
                            strConditionName.Equals(buyConditionComboBox5.Text) ||
                            strConditionName.Equals(buyConditionComboBox6.Text) ||
                            strConditionName.Equals(buyConditionComboBox7.Text))
                        {
                            var item = dataArray[i] as JObject;
                            if (item == null) continue;

                            string 종목코드 = KV.Code(item["9001"]?.ToString());
                            string 종목명   = item["302"]?.ToString() ?? "";
                            // An empty or missing price becomes 0, and Math.Abs drops the sign:
                            // "-12300" gives 12300. long.Parse throws on text such as "12,300",
                            // and that exception is raised inside the UI callback.
                            long 현재가 = Math.Abs(long.Parse(string.IsNullOrEmpty(item["10"]?.ToString()) ? "0" : item["10"].ToString()));
                            string 등락률  = item["12"]?.ToString() ?? "0";
                            // Unlike the price, the day change keeps its sign: "-150" stays -150
                            // and "+150" parses as 150. The volume uses the same empty-to-zero
                            // rule.
                            int 전일대비 = int.Parse(string.IsNullOrEmpty(item["11"]?.ToString()) ? "0" : item["11"].ToString());
                            int 거래량  = int.Parse(string.IsNullOrEmpty(item["13"]?.ToString()) ? "0" : item["13"].ToString());

                            Console.WriteLine($"[MainForm] CNSRREQ(data) #{i} 종목코드={종목코드} 종목명={종목명} 현재가={현재가}");

                            // Each hit is inserted at row 0 and every cell below targets row 0, so
                            // the newest item is on top. The items of one response end up in
                            // reverse order.
                            conditionItemDataGridView.Rows.Insert(0);
                            conditionItemDataGridView["조건종목_구분", 0].Value = "포착";
                            conditionItemDataGridView["조건종목_종목코드", 0].Value = 종목코드.Trim();
                            conditionItemDataGridView["조건종목_종목명", 0].Value = 종목명.Trim();
                            conditionItemDataGridView["조건종목_현재가", 0].Value = $"{현재가:N0}";
                            conditionItemDataGridView["조건종목_등락률", 0].Value = $"{등락률:F2}";
                            conditionItemDataGridView["조건종목_전일대비", 0].Value = $"{전일대비:N0}";
                            conditionItemDataGridView["조건종목_거래량", 0].Value = $"{거래량:N0}";
                            // The trade amount and inclusion count are fixed at "0" here. The row
                            // is marked "포착" with the current local time.
                            conditionItemDataGridView["조건종목_거래대금", 0].Value = "0";
                            conditionItemDataGridView["조건종목_조건식", 0].Value = strConditionName;
                            conditionItemDataGridView["조건종목_시간", 0].Value = DateTime.Now.ToString("HH:mm:ss");
                            conditionItemDataGridView["조건종목_매수", 0].Value = "매수";
                            conditionItemDataGridView["조건종목_편입횟수", 0].Value = "0";
                        }
                    }
                }

                // Runs after the loop whether or not any row was added.
                searchRealStock();
            });
        }

        // 주문 체결 통보 핸들러
        public void OnReceiveOrderNotify(object sender, WsOrderNotifyData data)
        {
            RunOnUI(() =>
            {
                // The log entry and messages are written before the account check, so notices for
                // other accounts are still recorded.
                string 계좌번호코드 = data.AccNo;

                // 진단 로그: 통보 계좌 vs 화면 계좌 형식
                CommonFunction.WriteLog("order",
                    $"통보처리 계좌=[{계좌번호코드}] 화면계좌=[{accountLabel.Text}] " +
                    $"구분={data.Gubun} 상태={data.OrderStatus} 주문번호={data.OrderNo} " +
                    $"종목={data.StockCode} 주문수량={data.OrderQty} 체결량={data.FillQty} " +
                    $"미체결={data.RemainQty} 체결가={data.FillPrice}");

                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, $"[주문체결통보][{data.OrderStatus}][{data.StockName}][주문번호:{data.OrderNo}]");
                CommonFunction.WriteMessage(messagTextBox, $"[주문수량:{data.OrderQty}][체결량:{data.FillQty}][미체결:{data.RemainQty}][체결가:{data.FillPrice}]");

                // Plain string equality with the label text, so any difference in account
                // formatting causes the notice to be skipped.
                if (!계좌번호코드.Equals(accountLabel.Text))
                {
                    CommonFunction.WriteMessage(messagTextBox,
                        $"[주문체결통보] 화면 계좌와 달라 처리하지 않음 [통보:{계좌번호코드}][화면:{accountLabel.Text}]");
                }

                // Only notices for the displayed account whose Gubun is "0" change the grid, buy
                // list or account data.
                if (계좌번호코드.Equals(accountLabel.Text) && data.Gubun.Equals("0"))
                {
                    string 종목코드 = data.StockCode;
                    string 종목명   = data.StockName;
                    string 주문유형 = data.BuySellType;
                    string stateStr = "";
                    string 주문상태 = data.OrderStatus;
                    string 주문수량 = data.OrderQty;
                    string 체결수량 = data.FillQty;
                    string 체결가   = data.FillPrice;

                    // An empty fill price becomes "0" before ToInt, so a notice without a fill
                    // still gives a number.
                    if (string.IsNullOrEmpty(체결가)) 체결가 = "0";
                    int 체결가Int = ToInt(체결가);

                    // "1" maps to sell and "2" to buy. Any other code leaves stateStr empty, and
                    // the grid entry is then just "체결".
                    if ("1".Equals(주문유형)) stateStr = "매도";
                    else if ("2".Equals(주문유형)) stateStr = "매수";

                    // A non-empty fill quantity means a fill notice; an empty one means a status
                    // notice such as receipt or confirmation.
                    if (체결수량.Length > 0)
                    {
                        // 전량 체결된 경우 — 잔고 재조회
                        if (체결수량.Equals(주문수량))
                        {
                            insertAutoDataGridView(stateStr + "체결", 종목코드, 종목명, 체결가Int, ToInt(체결수량));
                            // The filled item is removed from buyItemList. When reBuyCheckBox is
                            // checked it is appended again as a new ItemInfo.
                            removeBuyItemList(종목코드, 종목명);

                            if (reBuyCheckBox.Checked)
                            {
                                buyItemList.Add(new ItemInfo(종목코드, 종목명));
                            }

                            CommonFunction.WriteLog("order", $"완전체결 → 계좌 재조회 {종목코드}");
                            // After a full fill, three requests refresh the account, the unfilled
                            // orders and today's realized profit.
                            requestAccount();
                            requestUnfilledOrders();
                            requestTodayRealizedProfit();
                        }
                        else
                        {
                            // 부분체결 시 잔고 재조회 안함
                            CommonFunction.WriteLog("order",
                                $"부분체결 또는 체결량≠주문수량 → 재조회 안함 [체결량:{체결수량}][주문수량:{주문수량}]");
                        }
                    }
                    else
                    {
                        // "접수" only sets isRequestAccount. "확인" removes the item from buyItemList
                        // unless re-buy is checked, and other states change nothing.
                        if ("접수".Equals(주문상태))
                        {
                            isRequestAccount = true;
                        }
                        else if ("확인".Equals(주문상태))
                        {
                            if (!reBuyCheckBox.Checked)
                            {
                                removeBuyItemList(종목코드, 종목명);
                            }
                        }
                    }
                }
            });
        }

        public void OnReceiveConditionList(object sender,
            List<WsConditionItem> items)
        {
            // 콤보박스와 조건식 목록을 변경하므로 UI 스레드에서 처리
            RunOnUI(() =>
            {
                Console.WriteLine("-------------------------------------------");
                Console.WriteLine($"[OnReceiveConditionList] items={items.Count}");

                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");

                // With no conditions, every box is reset to one blank entry. A single test
                // condition with sequence "014" is then added to conditionObjectList and to the
                // first buy box only. conditionObjectList is not cleared on this path.
                if (items.Count == 0)
                {
                    CommonFunction.WriteMessage(messagTextBox,
                        "조건식 없음 — 조건검색 없이 동작합니다.");
                    foreach (var cb in new[]
                    { buyConditionComboBox, buyConditionComboBox2, buyConditionComboBox3,
                          buyConditionComboBox4, buyConditionComboBox5, buyConditionComboBox6,
                          buyConditionComboBox7, sellConditionComboBox,     sellConditionComboBox2,
                          sellConditionComboBox3 })
                    { cb.Items.Clear(); cb.Items.Add(""); }

                    const string seq  = "014";
                    string    name = $"{Constants.PROGRAM_ALIAS}_테스트";
                    Common.conditionObjectList.Add(new ConditonObject(seq, name));
                    buyConditionComboBox.Items.Add(name);
                    if (autoStartCheckBox.Checked)
                    {
                        // The delay's continuation runs on a pool thread, so BeginInvoke posts
                        // startCondition back to the form's thread about one second later.
                        Task.Delay(1000).ContinueWith(_ =>
                            BeginInvoke(new Action(() => startCondition())));
                    }
                    return;
                }

                CommonFunction.WriteMessage(messagTextBox,
                    $"조건식을 가져왔습니다. ({items.Count}개)");

                // Clearing and then adding a blank first entry puts condition i at combo index
                // i+1.
                buyConditionComboBox.Items.Clear();
                buyConditionComboBox2.Items.Clear();
                buyConditionComboBox3.Items.Clear();
                buyConditionComboBox4.Items.Clear();
                buyConditionComboBox5.Items.Clear();
                buyConditionComboBox6.Items.Clear();
                buyConditionComboBox7.Items.Clear();
                sellConditionComboBox.Items.Clear();
                sellConditionComboBox2.Items.Clear();
                sellConditionComboBox3.Items.Clear();

                buyConditionComboBox.Items.Add("");
                buyConditionComboBox2.Items.Add("");
                buyConditionComboBox3.Items.Add("");
                buyConditionComboBox4.Items.Add("");
                buyConditionComboBox5.Items.Add("");
                buyConditionComboBox6.Items.Add("");
                buyConditionComboBox7.Items.Add("");
                sellConditionComboBox.Items.Add("");
                sellConditionComboBox2.Items.Add("");
                sellConditionComboBox3.Items.Add("");

                // The list is cleared before refilling, so sequence lookups in the data and
                // real-time handlers see only the conditions from this response.
                Common.conditionObjectList.Clear();

                for (int i = 0; i < items.Count; i++)
                {
                    string seq  = items[i].Seq;
                    string name = items[i].Name;
                    Common.conditionObjectList.Add(new ConditonObject(seq, name));

                    buyConditionComboBox.Items.Add(name);
                    buyConditionComboBox2.Items.Add(name);
                    buyConditionComboBox3.Items.Add(name);
                    buyConditionComboBox4.Items.Add(name);
                    buyConditionComboBox5.Items.Add(name);
                    buyConditionComboBox6.Items.Add(name);
                    buyConditionComboBox7.Items.Add(name);
                    sellConditionComboBox.Items.Add(name);
                    sellConditionComboBox2.Items.Add(name);
                    sellConditionComboBox3.Items.Add(name);

                    // Saved selections from configModel are matched by name. Example: if the saved
                    // name is the third condition (i = 2), SelectedIndex becomes 3. A name that no
                    // longer exists leaves that box as it was after clearing.
                    if (name.Equals(configModel.buyConditionComboBox))
                        buyConditionComboBox.SelectedIndex = i + 1;
                    if (name.Equals(configModel.buyConditionComboBox2))
                        buyConditionComboBox2.SelectedIndex = i + 1;
                    if (name.Equals(configModel.buyConditionComboBox3))
                        buyConditionComboBox3.SelectedIndex = i + 1;
                    if (name.Equals(configModel.buyConditionComboBox4))
                        buyConditionComboBox4.SelectedIndex = i + 1;
                    if (name.Equals(configModel.buyConditionComboBox5))
                        buyConditionComboBox5.SelectedIndex = i + 1;
                    if (name.Equals(configModel.buyConditionComboBox6))
                        buyConditionComboBox6.SelectedIndex = i + 1;
                    if (name.Equals(configModel.buyConditionComboBox7))
                        buyConditionComboBox7.SelectedIndex = i + 1;
                    if (name.Equals(configModel.sellConditionComboBox))
                        sellConditionComboBox.SelectedIndex = i + 1;
                    if (name.Equals(configModel.sellConditionComboBox2))
                        sellConditionComboBox2.SelectedIndex = i + 1;
                    if (name.Equals(configModel.sellConditionComboBox3))
                        sellConditionComboBox3.SelectedIndex = i + 1;
                }

                // Auto start is scheduled only after all boxes and selections are restored.
                if (autoStartCheckBox.Checked)
                {
                    Task.Delay(1000).ContinueWith(_ =>
                        BeginInvoke(new Action(() => startCondition())));
                }
            });
        }

        private void OnReceiveRealCondition(object sender, WsRealConditionData data)
        {
            // The task is discarded and the handler returns at once. Exceptions raised outside the
            // task's own try block are not observed here.
            _ = ProcessRealConditionAsync(data);
        }

        // -n/+n/123 → 절대값 long
        private static long ParseSignedAbs(string s)
        {
            // Blank input and unparsable text both give 0. The sign and commas are removed before
            // parsing, so "-1,234" gives 1234.
            if (string.IsNullOrWhiteSpace(s)) return 0;
            if (!long.TryParse(s.Trim().TrimStart('+', '-').Replace(",", ""), out long v))
                return 0;
            return v;
        }

        private static int ParseSignedInt(string s)
        {
            // Keeps the sign and removes only commas and outer spaces: "-1,200" gives -1200 and
            // "+300" gives 300. Unparsable text gives 0.
            if (string.IsNullOrWhiteSpace(s)) return 0;
            if (!int.TryParse(s.Trim().Replace(",", ""), out int v))
                return 0;
            return v;
        }

        private async Task ProcessRealConditionAsync(WsRealConditionData data)
        {
            // Hits whose sequence number is not in conditionObjectList, or whose condition fails
            // hasCondition, are dropped without any message.
            string strConditionIndex = data.CondSeq;
            ConditonObject conditionObject = Common.conditionObjectList.Find(o => o.조건식번호 == strConditionIndex);

            if (conditionObject == null)
                return;

            string strConditionName = conditionObject.조건식명;

            if (!hasCondition(strConditionName))
                return;

            string 종목코드 = data.StockCode;
            // The stock name comes from the master lookup, not from the event. Price, rate, change
            // and volume start at zero so they have values if the fetch fails.
            string 종목명 = openApi.GetMasterCodeName(종목코드);
            int 현재가 = 0;
            string 등락률 = "0";
            int 전일대비 = 0;
            int 거래량 = 0;

            // 현재가/등락률/전일대비/거래량 — 종목 기본정보 조회
            try
            {
                // If the basic-info request throws, the error is only printed. The hit still
                // reaches ProcessRealConditionUi with the zero defaults.
                var basicInfo = await openApi.Rest.GetStockBasicInfo(종목코드);
                // The sign is removed and the long is narrowed to int. For example, "+12,500"
                // gives 12500.
                현재가  = (int)ParseSignedAbs(basicInfo["cur_prc"]?.ToString());
                등락률  = basicInfo["flu_rt"]?.ToString()?.Trim() ?? "0";
                전일대비 = ParseSignedInt(basicInfo["pred_pre"]?.ToString());
                거래량  = (int)ParseSignedAbs(basicInfo["trde_qty"]?.ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[ProcessRealCondition] GetStockBasicInfo 오류: {ex.Message}");
            }

            // 이후 UI 갱신은 UI 스레드에서
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() =>
                {
                    ProcessRealConditionUi(data, conditionObject, strConditionName,
                        종목코드, 종목명, 현재가, 등락률, 전일대비, 거래량);
                }));
            }
            else
            {
                ProcessRealConditionUi(data, conditionObject, strConditionName,
                    종목코드, 종목명, 현재가, 등락률, 전일대비, 거래량);
            }
        }
    }
}
