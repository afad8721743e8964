/*
 * Builds and wires the main trading window at startup. It also handles the approval-key checks
 * that unlock login and automated trading, and it starts the real-time condition searches. The
 * constructor creates the status icons, hooks up button, grid and API events, loads saved settings
 * and disables the start and account-request buttons. An approval-key check posts the key to a
 * server, replaces USER_MEMBER with the JSON reply, fills the period labels, saves settings and,
 * when auto-start is checked, goes on to login or to startCondition. startCondition checks login,
 * the account and that condition names are distinct, locks the combo boxes and sends each chosen
 * condition through sendCondition before setting isTrading, whose setter keeps the import-settings
 * menu item in step.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TelviDex
{
    public partial class MainForm : Form
    {
        // 어댑터 접근용 프로퍼티
        private KiwoomApiAdapter openApi
        {
            // Each access reads Common.openApi again, so this property and the direct
            // Common.openApi calls in the constructor reach the same shared adapter.
            get { return Common.openApi; }
        }

        public string configJsonString { get; set; }


        public string orderJsonString { get; set; }


        // ── 매크로 상태 동기화 양방향 바인딩 ─────────────────────────────────
        private bool isTrading
        {
            get { return _isTrading; }
            set
            {
                // The field is written before the refresh because updateTradingMenuState reads
                // _isTrading, not the property; every assignment, including the false set in the
                // constructor, refreshes the menu item.
                _isTrading = value;
                updateTradingMenuState();
            }
        }

        private void updateTradingMenuState()
        {
            // Returns quietly when the menu item does not exist yet or the form is already
            // disposed, so an assignment at those moments changes nothing.
            if (importConfigMenuItem == null || this.IsDisposed) return;
            // From a worker thread the update is queued onto the UI thread with BeginInvoke, which
            // returns at once; the queued call re-enters here and reads the latest _isTrading, not
            // the value at the time it was queued.
            if (this.InvokeRequired && this.IsHandleCreated)
            {
                this.BeginInvoke(new Action(updateTradingMenuState));
                return;
            }
            // While trading, the item is disabled and its tooltip asks the user to stop automated
            // trading first; otherwise it is enabled with a tooltip describing the import.
            importConfigMenuItem.Enabled = !_isTrading;
            importConfigMenuItem.ToolTipText = _isTrading
                ? "자동매매 실행중에는 설정을 가져올 수 없습니다. 자동매매 중지 후 사용하세요."
                : "이전에 사용하던 베리랩 프로그램(키움-조건식, 키움TV)의 설정을 가져옵니다.";
        }

        // 상태 색상 원형 아이콘 생성
        private static Bitmap MakeCircle(Color color)
        {
            // An 11×11 transparent bitmap gets a 10×10 anti-aliased filled circle at its top-left
            // corner; the Graphics and brush are disposed here, while the returned bitmap belongs
            // to the caller.
            var bmp = new Bitmap(11, 11);
            using (var g = System.Drawing.Graphics.FromImage(bmp))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);
                using (var brush = new SolidBrush(color))
                    g.FillEllipse(brush, 0, 0, 10, 10);
            }
            return bmp;
        }

        // Load 시점에 tabControl3 탭들을 한 번씩 선택하여 미리 로드
        private void PreloadHeavyTabs(object sender, EventArgs e)
        {
            // Unsubscribing first makes the preload run only on the first Load, even if the form
            // raises Load again.
            this.Load -= PreloadHeavyTabs;
            // With one tab or none there is nothing to preload.
            if (tabControl3 == null || tabControl3.TabCount <= 1) return;

            int originalIndex = tabControl3.SelectedIndex;
            // Each tab other than the starting one is selected once in turn, so every page is
            // shown before the user first clicks it; every switch passes through the Selecting and
            // SelectedIndexChanged handlers attached in the constructor.
            for (int i = 0; i < tabControl3.TabCount; i++)
            {
                if (i != originalIndex)
                    tabControl3.SelectedIndex = i;
            }
            // Restoring the starting index returns the user to the original tab; with four tabs
            // starting at index 0, the loop visits 1, 2 and 3 and this line goes back to 0.
            tabControl3.SelectedIndex = originalIndex;
            Console.WriteLine("[MainForm] tabControl3 프리로드 완료 (Load 시점)");
        }

        private DefaultValue defaulValue = new DefaultValue();

        private HogaPrice hogaPrice = new HogaPrice();

        /// <summary>
        /// True only while the constructor runs; it is cleared after the startup guide lines are
        /// written.
        /// </summary>
        bool isFirstAuto = true;

        ConfigModel configModel = new ConfigModel();

        /// <summary>
        /// buyItemList and tvBuyItemList are both emptied each time startCondition begins trading.
        /// </summary>
        List<ItemInfo> buyItemList = new List<ItemInfo>();

        List<ItemInfo> tvBuyItemList = new List<ItemInfo>();

        List<ItemInfo> buyWaterItemList = new List<ItemInfo>();

        List<ItemInfo> buyFireItemList = new List<ItemInfo>();

        List<ItemInfo> divideLossItemList = new List<ItemInfo>();

        Queue<string> queue = new Queue<string>();

        bool isAccount = true;

        bool isAccount2 = true;

        bool isAllSell = true;

        bool isAccountFirst = true;

        bool isProfitSell = true;

        bool isAllBuy = true;

        bool isAllBuy2 = true;

        /// <summary>
        /// Replaced by each approval-key reply whatever its result code, so after a failed check it
        /// holds the failure reply.
        /// </summary>
        MemberModel USER_MEMBER = new MemberModel();

        MangoClient mangoClient = new MangoClient();

        string _updateNotice = "";

        /// <summary>
        /// The key that is posted to the server; both approve handlers refresh it from the text box
        /// only when that box is editable, otherwise the stored value is sent as it is.
        /// </summary>
        string _approveKeyValue = "";

        string _apiKeyValue = "";

        string _secretKeyValue = "";

        string _tokenValue = "";

        string _chatIdValue = "";

        /// <summary>
        /// Starts as "disconnected".
        /// </summary>
        string _mangoState = "disconnected";


        readonly Dictionary<string, DateTime> timeSellLockList = new Dictionary<string, DateTime>();

        public MainForm()
        {
            // InitializeComponent must run first, because every control used below, including
            // tabControl3 and the grids, is created there.
            InitializeComponent();
            // The preload is attached to Load rather than called here, so the tabs are walked once
            // the form is loading.
            this.Load += PreloadHeavyTabs;
            FormPerfHelper.EnableDoubleBufferingRecursive(this);
            // Drawing of tabControl3 is suspended when a tab starts to be selected and resumed
            // once the selected index has changed, so the two FormPerfHelper calls bracket every
            // switch, the preload included.
            tabControl3.Selecting += (s, e) => FormPerfHelper.SuspendDrawing(tabControl3);
            tabControl3.SelectedIndexChanged += (s, e) => FormPerfHelper.ResumeDrawing(tabControl3);

            // 상태 아이콘 초기화
            // 초록색
            _imgGreen    = MakeCircle(Color.FromArgb(0, 180, 0));
            // 초록색 (어둡게)
            _imgGreenDim = MakeCircle(Color.FromArgb(0, 130, 0));
            // 빨간색
            _imgRed      = MakeCircle(Color.FromArgb(200, 0, 0));
            // 파란색
            _imgBlue     = MakeCircle(Color.FromArgb(30, 144, 255));
            // 파란색 (어둡게)
            _imgBlueDim  = MakeCircle(Color.FromArgb(20, 95, 185));
            // 회색
            _imgGray     = MakeCircle(Color.Gray);
            // 노란색
            _imgYellow   = MakeCircle(Color.Goldenrod);

            // The connection indicator starts red and the mangoStatusLabel indicator gray, using
            // the icons built just above.
            connectionStatusLabel.Image = _imgRed;
            mangoStatusLabel.Image      = _imgGray;

            // Common.openApi에 폼을 등록
            Common.openApi.SetUiControl(this);

            // 타이머 시작
            timer1.Start();

            // 프로그램이 있는 디렉토리
            m_programDirectory = new DirectoryInfo(Application.StartupPath);

            // Button handlers are attached in code; loginButton's handler is attached further
            // down, next to its enable state.
            requestButton.Click += requestAccount_Click;
            startButton.Click += startButton_Click;
            stopButton.Click += stopButton_Click;
            saveButton.Click += saveButton_Click;
            loadButton.Click += loadButton_Click;
            approveButton.Click += approveButton_Click;
            approveCheckButton.Click += approveCheckButton_Click;

            // 알림장 DataGridView 컬럼 정렬
            stockDataGridView.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // 미체결종목 DataGridView 컬럼 정렬
            outstandingDataGridView.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // 일별종목별실현 DataGridView 초기화
            dayDataGridView.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // 매수조건설정 DataGridView 컬럼 정렬
            conditionItemDataGridView.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // 트레이딩뷰 주문설정 DataGridView 컬럼 정렬
            tradingViewGridView.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // 자동매매리스트 DataGridView 초기화
            autoDataGridView.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // Mono never raises SortCompare: there each grid's header click sorts through its handler.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                sortThroughHandler(stockDataGridView, stockDataGridView_SortCompare);
                sortThroughHandler(outstandingDataGridView, outstandingDataGridView_SortCompare);
                sortThroughHandler(dayDataGridView, dayDataGridView_SortCompare);
                sortThroughHandler(conditionItemDataGridView, conditionItemDataGridView_SortCompare);
                sortThroughHandler(conditionISellDataGridView, conditionISellDataGridView_SortCompare);
                sortThroughHandler(autoDataGridView, autoDataGridView_SortCompare);
            }

            // Assigning through the property rather than the field also enables the import menu
            // item and sets its idle tooltip.
            isTrading = false;

            // startButton is enabled here but disabled again before the constructor ends, so it
            // stays off until other code, such as a successful approval-key check, turns it on.
            startButton.Enabled = true;

            stopButton.Enabled = false;

            loadButton.Enabled = true;

            // Each picker is first set to Time with up-down arrows, then to a custom HH:mm format,
            // so it shows and edits only hours and minutes.
            buyTimePicker1.Format = DateTimePickerFormat.Time;
            buyTimePicker1.ShowUpDown = true;
            buyTimePicker1.Format = DateTimePickerFormat.Custom;
            buyTimePicker1.CustomFormat = "HH:mm";

            buyTimePicker2.Format = DateTimePickerFormat.Time;
            buyTimePicker2.ShowUpDown = true;
            buyTimePicker2.Format = DateTimePickerFormat.Custom;
            buyTimePicker2.CustomFormat = "HH:mm";

            allSellDateTimePicker.Format = DateTimePickerFormat.Time;
            allSellDateTimePicker.ShowUpDown = true;
            allSellDateTimePicker.Format = DateTimePickerFormat.Custom;
            allSellDateTimePicker.CustomFormat = "HH:mm";

            allBuyDateTimePicker.Format = DateTimePickerFormat.Time;
            allBuyDateTimePicker.ShowUpDown = true;
            allBuyDateTimePicker.Format = DateTimePickerFormat.Custom;
            allBuyDateTimePicker.CustomFormat = "HH:mm";

            // Only the time of day matters in these values: buyTimePicker1 starts at 09:00,
            // buyTimePicker2 at 20:00, both the all-sell and all-buy pickers at 15:25, and allBuy2
            // at 08:55.
            buyTimePicker1.Value = new DateTime(2010, 1, 1, 9, 0, 0);

            buyTimePicker2.Value = new DateTime(2010, 1, 1, 20, 0, 0);

            allSellDateTimePicker.Value = new DateTime(2010, 1, 1, 15, 25, 0);

            allBuyDateTimePicker.Value = new DateTime(2010, 1, 1, 15, 25, 0);

            allBuy2DateTimePicker.Format = DateTimePickerFormat.Time;
            allBuy2DateTimePicker.ShowUpDown = true;
            allBuy2DateTimePicker.Format = DateTimePickerFormat.Custom;
            allBuy2DateTimePicker.CustomFormat = "HH:mm";
            allBuy2DateTimePicker.Value = new DateTime(2010, 1, 1, 8, 55, 0);

            // These loads run after the picker defaults above, so any value they write into the
            // pickers replaces those defaults; they also run before the API events are subscribed.
            loadConfig();
            loadOrder();

            // Connection and message events come from the adapter itself, while the condition,
            // price and order events come from its Ws member.
            Common.openApi.OnEventConnect += OnEventConnect;
            Common.openApi.OnReceiveMsg += OnReceiveMsg;

            // ── Kiwoom 이벤트 구독 ───────────────────────────────────────
            Common.openApi.Ws.OnReceiveConditionList  += OnReceiveConditionList;
            Common.openApi.Ws.OnReceiveRealCondition  += OnReceiveRealCondition;
            Common.openApi.Ws.OnReceiveRealPrice      += OnReceiveRealPrice;
            Common.openApi.Ws.OnReceiveOrderNotify    += OnReceiveOrderNotify;
            Common.openApi.Ws.OnReceiveConditionData  += OnReceiveConditionData;

            buyTypeRadioButton1.CheckedChanged += buyTypeRadioButton_CheckedChanged;
            buyTypeRadioButton2.CheckedChanged += buyTypeRadioButton_CheckedChanged;

            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messagTextBox, "자동매매 프로그램이 실행되었습니다.");
            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messagTextBox, "1. 계좌번호를 선택 합니다.");
            CommonFunction.WriteMessage(messagTextBox, "2. 자동매매 주문설정 항목들을 셋팅 합니다.");
            CommonFunction.WriteMessage(messagTextBox, "3. 조건검색식을 선택합니다.");
            CommonFunction.WriteMessage(messagTextBox, "4. '자동매매 시작' 버튼을 클릭합니다.");

            // Cleared only after the startup guide lines have been written.
            isFirstAuto = false;

            // With ProfileIndex 3 the title gets " [계정 3]" before the version text; a profile
            // index of 1 or lower gets no suffix.
            string _multiSuffix = Constants.ProfileIndex > 1 ? string.Format(" [계정 {0}]", Constants.ProfileIndex) : "";
            this.Text = Constants.PROGRAM_ALIAS + _multiSuffix + "   v_" + Constants.APP_VERSION;
            // Keeps only the version text, the same text the window title ends with.
            _updateNotice = "   v_" + Constants.APP_VERSION;

            loginButton.Enabled = true;
            loginButton.Click += loginButton_Click;

            // These later assignments override the states set earlier, so at startup login is the
            // only one of the login, account-request and start buttons that is enabled.
            requestButton.Enabled = false;

            startButton.Enabled = false;

            // 메시지 펌프 유휴 시점(Application.Idle) 이벤트 등록
            Application.Idle += Application_Idle;

            // The startup notice also goes out through sendTelegramMessage as soon as the window
            // is built.
            sendTelegramMessage("자동매매 프로그램이 실행되었습니다.");

            // 테마 적용
            ApplyTheme();
        }

        // ── 테마 색상 적용 ────────────────────────────────────────────────────
        private void ApplyTheme()
        {
            // 버튼 색상
            Color btnSky    = Color.Linen;         // 조회 버튼
            Color btnSea    = Color.Aqua;          // 동작/실행 버튼
            Color btnInd    = Color.LightBlue;     // 설정 버튼
            Color borderClr = Color.FromArgb(140, 140, 140);

            // 조회 버튼(로그인/계좌조회), 인증키 계열
            foreach (var btn in new[] { loginButton, requestButton, approveButton, approveCheckButton })
            {
                // FlatAppearance.BorderColor only takes effect with FlatStyle.Flat, so every
                // themed button is switched to flat along with its colour group.
                btn.BackColor = btnSky;
                btn.FlatStyle = FlatStyle.Flat;
                btn.FlatAppearance.BorderColor = borderClr;
            }

            // 자동매매 시작/중지/초기화
            foreach (var btn in new[] { startButton, stopButton, buyResetButton, allSellStockButton })
            {
                btn.BackColor = btnSea;
                btn.FlatStyle = FlatStyle.Flat;
                btn.FlatAppearance.BorderColor = borderClr;
            }

            // 설정 저장/불러오기/업데이트
            foreach (var btn in new[] { saveButton, loadButton, updateButton })
            {
                btn.BackColor = btnInd;
                btn.FlatStyle = FlatStyle.Flat;
                btn.FlatAppearance.BorderColor = borderClr;
            }

            // exitButton은 plain Gray 유지
            exitButton.BackColor = SystemColors.ButtonShadow;
            exitButton.FlatStyle = FlatStyle.Flat;
            exitButton.FlatAppearance.BorderColor = borderClr;

            // 헤더 폰트 굵게
            System.Drawing.Font hdrFont = new System.Drawing.Font(
                "맑은 고딕", 9F, FontStyle.Bold,
                System.Drawing.GraphicsUnit.Point, ((byte)(129)));

            // ── DataGridView 헤더 테마 ────────────────────────────────────
            Color hdrBack   = Color.FromArgb(195, 210, 222);  // 헤더: 블루 그레이
            Color hdrFore   = Color.FromArgb(35, 50, 65);      // 헤더 텍스트: 다크 그레이
            Color cellAlt   = Color.FromArgb(245, 248, 252);   // 행 교차: 연한 블루 화이트
            Color selBack   = Color.FromArgb(160, 180, 200);   // 선택 행: 블루 그레이

            // The same header and alternate-row styling is applied to all six grids listed here.
            foreach (var grid in new[]
            {
                stockDataGridView, outstandingDataGridView, dayDataGridView,
                autoDataGridView, conditionItemDataGridView, tradingViewGridView
            })
            {
                // With header visual styles on, the system theme draws the headers and ignores the
                // colours and font set below, so they are switched off first.
                grid.EnableHeadersVisualStyles = false;
                grid.ColumnHeadersDefaultCellStyle.BackColor           = hdrBack;
                grid.ColumnHeadersDefaultCellStyle.ForeColor           = hdrFore;
                grid.ColumnHeadersDefaultCellStyle.Font                = hdrFont;
                grid.ColumnHeadersDefaultCellStyle.SelectionBackColor  = selBack;
                grid.ColumnHeadersDefaultCellStyle.SelectionForeColor  = hdrFore;
                // Alternating rows get a light tint, so neighbouring rows are easier to tell
                // apart.
                grid.AlternatingRowsDefaultCellStyle.BackColor         = cellAlt;
            }

            // ── 자동매매 탭 색상 체크박스 초기 적용 ─────────────────────────
            toolTipShowCheckBox_CheckedChanged(null, null);
        }

        private void updateButton_Click(object sender, EventArgs e)
        {
            // The update dialog is modal and centred on this form; it is disposed after it closes,
            // but the updateForm field still holds the reference.
            updateForm = new UpdateForm();
            updateForm.StartPosition = FormStartPosition.CenterParent;
            updateForm.ShowDialog();
            updateForm.Dispose();
        }

        // 매뉴얼 버튼 클릭 이벤트 처리 함수
        private void manualButton_Click(object sender, EventArgs e)
        {
            // Mono (6.8) hands no address on to the desktop through UseShellExecute; there it goes to xdg-open itself.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("xdg-open", "https://wikidocs.net/book/19649");
            else
                Process.Start(new ProcessStartInfo { FileName = "https://wikidocs.net/book/19649", UseShellExecute = true });
        }

        // 인증키 등록 버튼 클릭
        private void approveButton_Click(object sender, EventArgs e)
        {
            // 텍스트박스 입력이 활성화된 경우에만 입력값 동기화
            if (!approveKeyTextBox.ReadOnly)
            {
                // A read-only box means the key comes from the stored _approveKeyValue rather than
                // from what the box shows.
                _approveKeyValue = approveKeyTextBox.Text;
            }

            // Only null or empty is rejected here, so a whitespace-only key passes and is posted,
            // whereas approveCheckButton_Click refuses it.
            if (string.IsNullOrEmpty(_approveKeyValue))
            {
                using (new CenterWinDialog(this))
                {
                    MessageBox.Show("인증키를 입력 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return;
            }

            // The form body carries the key and an agreement flag of "Y".
            HttpContent sendData = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("approveKey", _approveKeyValue),
                new KeyValuePair<string, string>("agreeYn", "Y")
            });

            // requestRegisterApproveKey is async void, so this handler returns before the reply
            // arrives, and any error is reported inside that method.
            requestRegisterApproveKey(sendData);
        }

        // 인증키 등록 API 비동기 호출
        private async void requestRegisterApproveKey(HttpContent sendData)
        {
            // Every exception, including a timeout or a reply that cannot be read, ends in the
            // error dialog; nothing propagates out of this async void method.
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // Five seconds bounds the request; a slower server raises an exception that
                    // the catch turns into the error dialog.
                    client.Timeout = TimeSpan.FromSeconds(5);

                    // The body is read and deserialized for any HTTP status; success is decided by
                    // resultCode alone.
                    using (HttpResponseMessage response = await client.PostAsync(Constants.RESISTER_APPROVE_KEY_URL, sendData))
                    using (HttpContent content = response.Content)
                    {
                        string responseData = await content.ReadAsStringAsync();

                        System.Console.WriteLine("requestRegisterApproveKey===========" + responseData);

                        // USER_MEMBER is overwritten before the code is checked, so a failure
                        // reply also replaces the earlier member data.
                        USER_MEMBER = JsonConvert.DeserializeObject<MemberModel>(responseData);

                        // Only the code "0000" counts as registered; any other code shows the
                        // server's resultMessage.
                        if ("0000".Equals(USER_MEMBER.resultCode))
                        {
                            // Joins startDate and endDate with " ~ " for the confirmation dialog;
                            // the labels below get the raw values.
                            string periodDate = USER_MEMBER.startDate + " ~ " + USER_MEMBER.endDate;

                            // Started from a UI click, the awaits resume on the UI thread, which
                            // is why these labels are set directly, without Invoke.
                            periodStartLabel.Text = USER_MEMBER.startDate;
                            periodEndLabel.Text = USER_MEMBER.endDate;
                            periodTermLabel.Text = USER_MEMBER.remainDays;
                            periodApproveLabel.Text = USER_MEMBER.approveYnName;
                            approveDescLabel.Text = USER_MEMBER.approveDesc;

                            //파일저장
                            saveConfig();

                            // saveConfig runs before this modal dialog, and successVersionCheck
                            // only runs after the user closes it.
                            using (new CenterWinDialog(this))
                            {
                                MessageBox.Show("정상적으로 인증키가 등록 되었습니다." + "\n" + "이용기간 : " + periodDate, "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }

                            //버전체크
                            successVersionCheck();
                        }
                        else
                        {
                            using (new CenterWinDialog(this))
                            {
                                MessageBox.Show(USER_MEMBER.resultMessage, "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                using (new CenterWinDialog(this))
                {
                    MessageBox.Show(string.Format("오류가 발생하였습니다.\r\n[{0}]", ex.Message), "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        // 인증키 확인(조회) 버튼 클릭
        private void approveCheckButton_Click(object sender, EventArgs e)
        {
            // 텍스트박스 입력이 활성화된 경우에만 입력값 동기화
            if (!approveKeyTextBox.ReadOnly)
            {
                _approveKeyValue = approveKeyTextBox.Text;
            }

            string approveKeyValue = _approveKeyValue;

            // 스페이스/탭만 입력한 경우에도 "입력 하시기 바랍니다" 메시지 출력
            if (string.IsNullOrWhiteSpace(approveKeyValue))
            {
                // The warning is queued with BeginInvoke, so it appears only after this click
                // handler has returned.
                this.BeginInvoke(new Action(() => {
                    MessageBox.Show(this, "먼저 인증키를 입력 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }));
                return;
            }

            // Besides the key, a fixed appVersion literal is posted.
            HttpContent sendData = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("approveKey", approveKeyValue),
                new KeyValuePair<string, string>("appVersion", "1.0.6")
            });

            // As with registration, this is fire-and-forget; the reply is handled later inside
            // requestGetApproveKeyDetail.
            requestGetApproveKeyDetail(sendData);
        }

        /// <summary>
        /// Code "0000" refreshes the labels and saves settings, then validYn chooses the valid,
        /// unregistered or expired message; any other code is logged and shown.
        /// </summary>
        private async void requestGetApproveKeyDetail(HttpContent sendData)
        {
            try
            {
                // Same five-second limit as registration, but failures here are written to the
                // message log only, with no dialog.
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(5);

                    using (HttpResponseMessage response = await client.PostAsync(Constants.GET_APPROVE_KEY_DETAIL_URL, sendData))
                    using (HttpContent content = response.Content)
                    {
                        string responseData = await content.ReadAsStringAsync();

                        Console.Out.WriteLine("requestCheckUserInfo=========" + responseData);

                        {
                            USER_MEMBER = JsonConvert.DeserializeObject<MemberModel>(responseData);

                            if ("0000".Equals(USER_MEMBER.resultCode))
                            {
                                // The buttons are re-enabled only when not trading, so a check
                                // made during trading leaves their running state alone.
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

                                //파일저장
                                saveConfig();

                                // A validYn of "Y" is the only path that can auto-start trading;
                                // saving above happens whether or not the key is valid.
                                if ("Y".Equals(USER_MEMBER.validYn))
                                {
                                    this.BeginInvoke(new Action(() =>
                                    {
                                        MessageBox.Show(this, "정상적인 인증키 입니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    }));

                                    // With auto-start checked, a logged-out session logs in first;
                                    // otherwise trading starts if it is not already running. One
                                    // check never does both.
                                    if (this.autoStartCheckBox.Checked == true && !Common.isLogin)
                                    {
                                        loginExchange();
                                    }
                                    else
                                    { 
                                        if (this.autoStartCheckBox.Checked == true && !isTrading)
                                        {
                                            startCondition();
                                        }
                                    }
                                }
                                else
                                {
                                    // For a key that is not valid, an approveYn of "N" means it
                                    // was never registered; any other value is reported as an
                                    // expired key.
                                    if ("N".Equals(USER_MEMBER.approveYn))
                                    {
                                        this.BeginInvoke(new Action(() =>
                                        {
                                            MessageBox.Show(this, "사용등록이 안된 인증키 입니다. \r\n'인증키 등록' 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        }));
                                    }
                                    else
                                    {
                                        this.BeginInvoke(new Action(() =>
                                        {
                                            MessageBox.Show(this, "이용기관이 경과한 인증키 입니다. \r\n베리랩 사이트에서 인증키 연장후 사용하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        }));
                                    }
                                }
                            }
                            else
                            {
                                // A reply whose code is not "0000" is both logged and shown, while
                                // a failed request, handled in the catch below, is only logged.
                                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                                CommonFunction.WriteMessage(messagTextBox, USER_MEMBER.resultMessage);

                                this.BeginInvoke(new Action(() =>
                                {
                                    MessageBox.Show(this, USER_MEMBER.resultMessage, "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, string.Format("서버접속 오류가 발생하였습니다.\r\n[{0}]", ex.Message));
            }
        }

        // 2초 대기 후 조건식 목록 요청
        private async void realContionCall()
        {
            //await 2초 대기
            await Task.Delay(2000);

            // The awaited delay above does not block the UI thread; the condition list is
            // requested only after it ends.
            int ret = openApi.GetConditionLoad();

            // Only return values 1 and 0 are logged; any other value writes nothing.
            if (ret == 1)
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "조건식 목록을 요청하였습니다.");
            }
            else if (ret == 0)
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "조건식 목록을 요청에 실패하였습니다.");
            }
        }

        // condName 이라는 값이 있으면 true , 없으면 false 함수

        public bool hasCondition(string condName)
        {
            // Invoke runs synchronously on the UI thread and returns the result, so worker threads
            // can call this and still get an answer.
            if (this.InvokeRequired)
            {
                return (bool)this.Invoke(new Func<string, bool>(hasCondition), condName);
            }
            // Exact, case-sensitive match against the seven buy and three sell combo box texts; an
            // empty condName returns true whenever any combo box is empty.
            if (Array.IndexOf(new string[] { buyConditionComboBox.Text, buyConditionComboBox2.Text, buyConditionComboBox3.Text, buyConditionComboBox4.Text, buyConditionComboBox5.Text, buyConditionComboBox6.Text, buyConditionComboBox7.Text, sellConditionComboBox.Text, sellConditionComboBox2.Text, sellConditionComboBox3.Text }, condName) > -1)
            {
                return true;
            }
            return false;
        }

        // 선택된 조건식으로 자동매매를 시작하는 메서드
        public void startCondition()
        {
            // Both checks show a dialog and leave every control untouched when they fail.
            if (Common.isLogin == false)
            {
                using (new CenterWinDialog(this))
                {
                    MessageBox.Show("먼저 로그인 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return;
            }

            // An account counts as chosen as soon as the account label has any text.
            if (string.IsNullOrEmpty(accountLabel.Text))
            {
                using (new CenterWinDialog(this))
                {
                    MessageBox.Show("계좌번호를 선택 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return;
            }

            string[] conditionNames = new string[]
            {
            buyConditionComboBox.Text,
            buyConditionComboBox2.Text,
            buyConditionComboBox3.Text,
            buyConditionComboBox4.Text,
            buyConditionComboBox5.Text,
            buyConditionComboBox6.Text,
            buyConditionComboBox7.Text,
            sellConditionComboBox.Text,
            sellConditionComboBox2.Text,
            sellConditionComboBox3.Text
            };
            // Counts the non-empty names out of the ten boxes, seven buy and three sell.
            int expectedCount = 0;
            for (int i = 0; i < conditionNames.Length; i++)
            {
                if (!string.IsNullOrEmpty(conditionNames[i]))
                {
                    expectedCount++;
                }
            }
            // A trailing empty combo box never counts as a duplicate. Distinct() folds all empty
            // entries into one "" value, so one is added whenever at least one box is empty.
            // Example: three distinct names and seven empty boxes give expectedCount 3 + 1 = 4, and
            // Distinct() gives 3 names + "" = 4.
            if (expectedCount < 10)
            {
                expectedCount++;
            }
            // With "A" in two boxes and eight empty, expectedCount is 2 + 1 = 3 but Distinct()
            // gives "A" and "" = 2, so a duplicate is reported; with all ten filled no 1 is added
            // and any repeat drops Distinct() below 10.
            if (expectedCount != conditionNames.Distinct().Count())
            {
                using (new CenterWinDialog(this))
                {
                    MessageBox.Show("조건검색식은 중복해서 설정하실 수 없습니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return;
            }

            // Only the first buy condition is written to the log, together with the per-order
            // amount and the maximum holding count.
            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messagTextBox, "자동매매가 시작되었습니다.");
            CommonFunction.WriteMessage(messagTextBox, "[매수조건식]" + buyConditionComboBox.Text);
            CommonFunction.WriteMessage(messagTextBox, "[1회매수설정금액(원)]" + onceAmountLabel.Text);
            CommonFunction.WriteMessage(messagTextBox, "[잔고 최대종목수]" + totalCountNumericUpDown.Value);

            sendTelegramMessage("조건식 자동매매가 시작되었습니다.");

            // connectMango is called only when isTrading is false, so a second start during
            // trading does not reconnect.
            if (!isTrading)
            {
                connectMango();
            }

            // stopButton must be enabled before sending, because its state after the sends decides
            // whether trading is switched on.
            startButton.Enabled = false;
            stopButton.Enabled = true;
            loadButton.Enabled = false;

            //매수조건식 선택 콤보 박스 비활성화
            buyConditionComboBox.Enabled = false;
            buyConditionComboBox2.Enabled = false;
            buyConditionComboBox3.Enabled = false;
            buyConditionComboBox4.Enabled = false;
            buyConditionComboBox5.Enabled = false;
            buyConditionComboBox6.Enabled = false;
            buyConditionComboBox7.Enabled = false;

            //매도조건식 선택 콤보 박스 비활성화
            sellConditionComboBox.Enabled = false;
            sellConditionComboBox2.Enabled = false;
            sellConditionComboBox3.Enabled = false;

            //가상매수 종목 리스트 초기화
            buyItemList.Clear();
            tvBuyItemList.Clear();

            //조건식 목록 clear
            conditionItemDataGridView.Rows.Clear();

            // Each start begins with empty condition-result and auto-trade grids.
            autoDataGridView.Rows.Clear();

            try
            {
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox, "조건검색식 실시간 종목 검색을 요청하였습니다.");
                // All ten boxes are sent in a fixed order and sendCondition skips the empty ones;
                // each sent request sleeps one second on this thread, so ten conditions hold the
                // UI for about ten seconds.
                sendCondition(buyConditionComboBox.Text);
                sendCondition(buyConditionComboBox2.Text);
                sendCondition(buyConditionComboBox3.Text);
                sendCondition(buyConditionComboBox4.Text);
                sendCondition(buyConditionComboBox5.Text);
                sendCondition(buyConditionComboBox6.Text);
                sendCondition(buyConditionComboBox7.Text);
                sendCondition(sellConditionComboBox.Text);
                sendCondition(sellConditionComboBox2.Text);
                sendCondition(sellConditionComboBox3.Text);
            }
            catch (Exception e)
            {
                // An exception in any send skips the remaining sends and is only written to the
                // console; the stopButton check below still decides whether trading starts.
                Console.WriteLine(e.Message);
            }

            // 조건식 전송 후 매매 상태 On 전환, unless a refused request has already stopped trading
            // (stop button off).
            if (stopButton.Enabled)
            {
                // Setting isTrading disables the import-settings menu item for the whole run.
                isTrading = true;
                // 자동매매 시작 시 소켓 자동 재접속 활성화
                Common.openApi.AutoReconnectEnabled = true;
            }
        }

        // 조건식명으로 조건식 번호를 찾아 SendCondition 요청
        public void sendCondition(string CondName)
        {

            // An empty name is skipped at once, with no request and no pause.
            if (!string.IsNullOrEmpty(CondName))
            {
                // The condition number comes from Common.conditionObjectList, matched by exact
                // name, and is parsed as an int before it is sent.
                string CondIndex = Common.conditionObjectList.Find((ConditonObject o) => o.조건식명 == CondName).조건식번호;
                if (!CondIndex.Equals(string.Empty))
                {
                    // A result of 1 logs success; 0 logs a failure, shows a dialog and stops
                    // trading through stopCondition; any other value leaves only the request line
                    // in the log.
                    int result = openApi.SendCondition(CondName, int.Parse(CondIndex), 1);
                    CommonFunction.WriteMessage(messagTextBox, "[조건식 요청][조건식명:" + CondName + "]" + CondIndex);
                    // SendCondition 반환값 검사
                    if (result == 1)
                    {
                        CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(messagTextBox, "[" + CondName + "]조건검색식 요청에 성공하였습니다.");
                    }
                    else if (result == 0)
                    {
                        CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(messagTextBox, "조건검색식 요청에 실패하였습니다.");
                        using (new CenterWinDialog(this))
                        {
                            MessageBox.Show("조건검색식 요청에 실패하였습니다.\n잠시후에 다시 시도 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        stopCondition();
                    }

                    // The one-second pause follows every sent request, successful or not, spacing
                    // consecutive requests apart while blocking the calling thread.
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
