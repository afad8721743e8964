/*
 * Holds the state of the main trading window: references to a help form and an update form, a few
 * trading flags and counters, an auth-key mutex with its check counter, a blink phase with a set
 * of status bitmaps, and the WinForms controls, grid columns and timers that make up the window.
 * These declarations only hold values and control references, and each field starts at its type's
 * default (false, 0 or null) unless an initializer is written. Many controls come in numbered
 * families, such as water, divide, divide-loss and fire settings numbered 1 to 5, and
 * buy-condition combo boxes and amounts numbered up to 7.
 */
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Management;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Net.Http;
using System.IO.Pipes;

namespace TelviDex
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// A member with no access modifier is private in C#, so this form reference is as private
        /// as the fields marked private below; it stays null until something assigns it.
        /// </summary>
        HelpForm helpForm;


        /// <summary>
        /// Like the help form above, this reference is private by default and null until assigned,
        /// so code that reads it has to allow for the null case.
        /// </summary>
        UpdateForm updateForm;

        /// <summary>
        /// A plain bool field like this has no locking of its own, so it gives a consistent value
        /// only when it is read and written on the same thread, such as the UI thread.
        /// </summary>
        private bool _isTrading = false;
        /// <summary>
        /// A DirectoryInfo caches the directory's attributes on first access and does not refresh
        /// them by itself; Refresh must be called to see changes made on disk after that.
        /// </summary>
        private DirectoryInfo m_programDirectory;
        private bool isRequestAccount = false;
        /// <summary>
        /// Despite its upper-case name, this is an ordinary mutable int and not a const or
        /// readonly, so it can change at run time; as a field it starts at 0.
        /// </summary>
        private int DAY_BUY_COUNT;

        /// <summary>
        /// A Mutex is a wait handle owned by one thread at a time and must be released by the
        /// thread that acquired it, or other waiters block; it is also disposable, so its handle
        /// stays open until it is disposed.
        /// </summary>
        private Mutex _authKeyMutex;
        /// <summary>
        /// Starts at 0 through its initializer; an int counter wraps to a negative value past
        /// int.MaxValue when arithmetic is unchecked, which is the C# default.
        /// </summary>
        private int _authCheckCounter = 0;
        /// <summary>
        /// Starts false, so the first flip of this phase turns it true; a two-state bool fits a
        /// pattern of alternating between a bright and a dim image.
        /// </summary>
        private bool _blinkPhase = false;
        /// <summary>
        /// Seven bitmaps are declared together and all start null; green and blue each have a Dim
        /// counterpart while red, gray and yellow do not. Each Bitmap holds an unmanaged GDI+ image
        /// and frees it only when disposed.
        /// </summary>
        private Bitmap _imgGreen, _imgGreenDim, _imgRed, _imgBlue, _imgBlueDim, _imgGray, _imgYellow;

        /// <summary>
        /// An IContainer disposes every component added to it when the container itself is
        /// disposed, which is how non-control components such as timers and tooltips can be cleaned
        /// up with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Button loginButton;
        private Button requestButton;
        private Button startButton;
        private MenuStrip menuStrip1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel nameLabel;
        private GroupBox groupBox5;
        private Button stopButton;
        private GroupBox groupBox6;
        /// <summary>
        /// A RichTextBox keeps all text appended to it, so a message log written here grows for as
        /// long as the window lives unless it is cleared or trimmed.
        /// </summary>
        private RichTextBox messagTextBox;
        private TableLayoutPanel tableLayoutPanel10;
        /// <summary>
        /// A NumericUpDown exposes its Value as a decimal held between Minimum and Maximum; typed
        /// input is clamped to that range, while assigning Value outside it in code throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private NumericUpDown stopLossNumericUpDown;
        private ComboBox buyConditionComboBox;
        private CheckBox stopLossCheckBox;
        private NumericUpDown takeProfitNumericUpDown;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        /// <summary>
        /// The columns declared further down with the 미체결_ prefix hold the per-row cells that this
        /// grid shows, one of them a button column.
        /// </summary>
        private DataGridView outstandingDataGridView;
        private Label amountLabel6;
        private Label amountLabel5;
        private Label label13;
        private Label label3;
        private Label label4;
        private Label amountLabel1;
        private Label amountLabel3;
        private Label label7;
        private Label label8;
        private Label amountLabel2;
        private Label amountLabel4;
        private ComboBox optionBuyComboBox;
        private ComboBox optionSellComboBox;
        private Label label1;
        private NumericUpDown totalCountNumericUpDown;
        private NumericUpDown onceAmountNumericUpDown;
        private Button saveButton;
        private Label label5;
        private Label timerLabel;
        private Label label15;
        private TabPage tabPage3;
        private DataGridView dayDataGridView;
        private Button buyResetButton;
        private CheckBox autoStartCheckBox;
        private GroupBox groupBox7;
        private TableLayoutPanel tableLayoutPanel2;
        private Label label12;
        private Label label14;
        private NumericUpDown stopProfitNumericUpDown;
        private Label tralLabel2;
        private Label sellHogaLabel;
        private NumericUpDown sellHogaNumericUpDown;
        private Label buyHogaLabel;
        private NumericUpDown buyHogaNumericUpDown;
        private GroupBox groupBox3;
        private TableLayoutPanel tableLayoutPanel5;
        private DataGridView stockDataGridView;
        /// <summary>
        /// C# allows identifiers made of Unicode letters, so tab pages and grid columns with Hangul
        /// names are ordinary field names and are referenced exactly as written.
        /// </summary>
        private TabPage 매수조건식;
        private DataGridView conditionItemDataGridView;
        private TabControl tabControl2;
        private GroupBox groupBox4;
        private TableLayoutPanel tableLayoutPanel3;
        private Label label32;
        private Button loadButton;
        private TableLayoutPanel tableLayoutPanel6;
        private Button exitButton;
        /// <summary>
        /// A DateTimePicker's Value is a full DateTime even when only a time is displayed, so
        /// comparing two pickers as a time window means comparing their TimeOfDay parts, not the
        /// whole values.
        /// </summary>
        private DateTimePicker buyTimePicker1;
        private DateTimePicker buyTimePicker2;
        private CheckBox buyTimeCheckBox;
        private CheckBox waterCheckBox;
        private NumericUpDown startProfitNumericUpDown;
        private Label tralLabel1;
        private CheckBox takeProfitCheckBox;
        private TabPage 자동매매;
        private CheckBox timeSellCheckBox;
        private NumericUpDown timeSellNumericUpDown;
        private CheckBox timeSellProfitCheckBox;
        private NumericUpDown timeSellProfitNumericUpDown;
        private CheckBox delaySellCheckBox;
        private NumericUpDown delaySellNumericUpDown;
        private DataGridView autoDataGridView;
        private Label divideLabel1;
        private CheckBox divideCheckBox2;
        private NumericUpDown divideCountNumericUpDown2;
        private CheckBox divideCheckBox1;
        private NumericUpDown divideCountNumericUpDown1;
        private Label divideLabel2;
        private NumericUpDown divideRateNumericUpDown1;
        private NumericUpDown divideCountNumericUpDown3;
        private NumericUpDown divideRateNumericUpDown2;
        private NumericUpDown divideRateNumericUpDown3;
        private CheckBox divideCheckBox3;
        /// <summary>
        /// This unnumbered checkbox stands apart from the numbered divideCheckBox1 to
        /// divideCheckBox5 declared above and below it, so the family has six checkboxes in all.
        /// </summary>
        private CheckBox divideCheckBox;
        private GroupBox groupBox2;
        private TableLayoutPanel tableLayoutPanel4;
        private ComboBox buyConditionComboBox3;
        private ComboBox buyConditionComboBox2;
        private ComboBox sellConditionComboBox;
        private ComboBox sellConditionComboBox2;
        private ComboBox sellConditionComboBox3;
        private TabPage 매도조건식;
        private DataGridView conditionISellDataGridView;
        private ComboBox buyConditionComboBox4;
        private ComboBox buyConditionComboBox5;
        private ComboBox buyConditionComboBox6;
        private ComboBox buyConditionComboBox7;
        private GroupBox groupBox8;
        private TableLayoutPanel tableLayoutPanel7;
        private CheckBox waterCheckBox1;
        private NumericUpDown waterCountNumericUpDown1;
        private NumericUpDown waterRateNumericUpDown1;
        private CheckBox waterCheckBox2;
        private NumericUpDown waterCountNumericUpDown2;
        private NumericUpDown waterRateNumericUpDown2;
        private CheckBox waterCheckBox3;
        private NumericUpDown waterCountNumericUpDown3;
        private NumericUpDown waterRateNumericUpDown3;
        private DateTimePicker allSellDateTimePicker;
        private CheckBox allSellCheckBox;
        private TabControl tabControl3;
        private TabPage 일반설정;
        private TabPage 매수매도설정;
        private GroupBox groupBox10;
        private TableLayoutPanel tableLayoutPanel9;
        private GroupBox groupBox11;
        private TableLayoutPanel tableLayoutPanel11;
        /// <summary>
        /// A ToolTip is a component rather than a control, so it shows text only for controls it
        /// has been given text for through SetToolTip.
        /// </summary>
        private ToolTip toolTip1;
        /// <summary>
        /// System.Threading and System.Windows.Forms both define a Timer type and both namespaces
        /// are imported, so the unqualified name would be ambiguous; the full name selects the
        /// WinForms timer, whose Tick runs on the UI thread.
        /// </summary>
        private System.Windows.Forms.Timer blinkTimer;
        private Panel sep1Panel;
        private Panel sep2Panel;
        private Panel sep3Panel;
        private Button manualButton;
        private CheckBox autoSellCheckBox;
        private CheckBox autoBuyCheckBox;
        private GroupBox groupBox12;
        private TableLayoutPanel tableLayoutPanel12;
        private CheckBox profitSellCheckBox;
        private CheckBox lossSellCheckBox;
        private NumericUpDown profitSellnumericUpDown;
        private NumericUpDown lossSellnumericUpDown;
        private Label lable21;
        private NumericUpDown buyCondAmountNumericUpDown5;
        private NumericUpDown buyCondAmountNumericUpDown4;
        private NumericUpDown buyCondAmountNumericUpDown3;
        private NumericUpDown buyCondAmountNumericUpDown2;
        private NumericUpDown buyCondAmountNumericUpDown;
        private NumericUpDown sellCondRateNumericUpDown;
        private NumericUpDown sellCondRateNumericUpDown2;
        private NumericUpDown sellCondRateNumericUpDown3;
        private Label totalAmountLabel;
        private NumericUpDown buyCondAmountNumericUpDown7;
        private NumericUpDown buyCondAmountNumericUpDown6;
        /// <summary>
        /// Two ways of sizing a buy appear in the controls around here, a fixed once-amount and a
        /// once-rate amount; the radio buttons declared nearby are the usual WinForms way to pick
        /// one of them.
        /// </summary>
        private CheckBox useOnecAmoutCheckBox;
        private CheckBox sellRateAllCheckBox;
        private CheckBox waterCheckBox4;
        private NumericUpDown waterCountNumericUpDown4;
        private NumericUpDown waterCountNumericUpDown5;
        private NumericUpDown waterRateNumericUpDown4;
        private NumericUpDown waterRateNumericUpDown5;
        private CheckBox waterCheckBox5;
        private CheckBox divideCheckBox5;
        private CheckBox divideCheckBox4;
        private NumericUpDown divideCountNumericUpDown4;
        private NumericUpDown divideCountNumericUpDown5;
        private NumericUpDown divideRateNumericUpDown4;
        private NumericUpDown divideRateNumericUpDown5;
        private ToolStripMenuItem mangoScheduleMenuItem;
        private ToolStripMenuItem importConfigMenuItem;
        private Label label2;
        private NumericUpDown onceRateAmountNumericUpDown;
        /// <summary>
        /// WinForms RadioButtons that share a parent container are mutually exclusive, so checking
        /// one clears the others automatically; this behavior depends on where the buttons are
        /// placed, not on these declarations.
        /// </summary>
        private RadioButton buyTypeRadioButton2;
        private RadioButton buyTypeRadioButton1;
        private Label label6;
        private Label onceAmountLabel;
        /// <summary>
        /// This timer is fully qualified for the same reason as blinkTimer; a WinForms timer raises
        /// Tick through the message loop, so a long Tick handler delays the window's painting and
        /// input.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private CheckBox toolTipShowCheckBox;
        private Button allSellStockButton;
        private CheckBox reBuyCheckBox;
        private TabPage 인증키등록;
        private CheckBox sellCancelCheckBox;
        private NumericUpDown buyWaitSecondNumericUpDown;
        private CheckBox buyCancelCheckBox;
        private NumericUpDown sellWaitSecondNumericUpDown;
        /// <summary>
        /// TextBox.Text is a string, so a chat id or token typed here has to be trimmed and checked
        /// by whatever code reads it before use.
        /// </summary>
        private TextBox telegramChatIdTextBox;
        private CheckBox telegramCheckBox;
        private TextBox telegramTokenTextBox;
        private CheckBox buyCancelDirectCheckBox;
        private CheckBox sellCancelDirectCheckBox;
        private GroupBox groupBox13;
        private TableLayoutPanel tableLayoutPanel13;
        private CheckBox waterResetBuyCheckBox;
        private NumericUpDown waterProfitNumericUpDown;
        private Label totalStockCountLabel;
        private Label label10;
        private CheckBox allBuyItem3CheckBox;
        private CheckBox allBuyItem2CheckBox;
        private CheckBox allBuyItem1CheckBox;
        private DateTimePicker allBuyDateTimePicker;
        private CheckBox allBuyCheckBox;
        private Label allBuyLabel1;
        private Label allBuyLabel2;
        private CheckBox divideResetSellCheckBox;
        private CheckBox oneBuyCheckBox;
        /// <summary>
        /// Clicking a cell of a DataGridViewButtonColumn does nothing by itself; it raises the
        /// grid's CellClick and CellContentClick events, and those handlers must check the column
        /// index to tell which button was pressed.
        /// </summary>
        private DataGridViewButtonColumn 미체결_주문취소;
        private DataGridViewTextBoxColumn 미체결_종목명;
        private DataGridViewTextBoxColumn 미체결_주문수량;
        private DataGridViewTextBoxColumn 미체결_주문가격;
        private DataGridViewTextBoxColumn 미체결_미체결수량;
        private DataGridViewTextBoxColumn 미체결_주문구분;
        private DataGridViewTextBoxColumn 미체결_시간;
        private DataGridViewTextBoxColumn 미체결_현재가;
        private DataGridViewTextBoxColumn 미체결_주문번호;
        private DataGridViewTextBoxColumn 미체결_종목코드;
        /// <summary>
        /// All of the 당일_ columns are text columns, so values shown in them are display strings and
        /// have to be parsed back to numbers before any arithmetic.
        /// </summary>
        private DataGridViewTextBoxColumn 당일_종목명;
        private DataGridViewTextBoxColumn 당일_체결량;
        private DataGridViewTextBoxColumn 당일_매입단가;
        private DataGridViewTextBoxColumn 당일_체결가;
        private DataGridViewTextBoxColumn 당일_당일매도손익;
        private DataGridViewTextBoxColumn 당일_손익율;
        private DataGridViewTextBoxColumn 당일_당일매도수수료;
        private DataGridViewTextBoxColumn 당일_당일매매세금;
        private DataGridViewTextBoxColumn 당일_종목코드;
        /// <summary>
        /// The 자동_ columns are all plain text columns, with no buttons or checkboxes, so this grid
        /// only shows rows and offers no per-row actions of its own.
        /// </summary>
        private DataGridViewTextBoxColumn 자동_구분;
        private DataGridViewTextBoxColumn 자동_시간;
        private DataGridViewTextBoxColumn 자동_종목명;
        private DataGridViewTextBoxColumn 자동_수량;
        private DataGridViewTextBoxColumn 자동_금액;
        private DataGridViewTextBoxColumn 자동_종목코드;
        private CheckBox daySellStopCheckBox;
        private CheckBox divideNoBuyCheckBox;
        private GroupBox groupBox14;
        private TableLayoutPanel tableLayoutPanel14;
        private DateTimePicker allBuy2DateTimePicker;
        private CheckBox allBuy2CheckBox;
        private TabPage 분할매수분할매도설정;
        private GroupBox groupBox15;
        private TableLayoutPanel tableLayoutPanel15;
        private NumericUpDown divideLossRateNumericUpDown5;
        private NumericUpDown divideLossRateNumericUpDown4;
        private NumericUpDown divideLossRateNumericUpDown3;
        private NumericUpDown divideLossRateNumericUpDown2;
        private NumericUpDown divideLossRateNumericUpDown1;
        private CheckBox divideLossCheckBox5;
        private NumericUpDown divideAmountNumericUpDown1;
        private NumericUpDown divideAmountNumericUpDown2;
        private NumericUpDown divideAmountNumericUpDown3;
        private NumericUpDown divideAmountNumericUpDown4;
        private NumericUpDown divideAmountNumericUpDown5;
        private RadioButton divideRadioButton1;
        private RadioButton divideRadioButton2;
        private NumericUpDown divideLossAmountNumericUpDown1;
        private NumericUpDown divideLossAmountNumericUpDown2;
        private NumericUpDown divideLossAmountNumericUpDown3;
        private NumericUpDown divideLossAmountNumericUpDown4;
        private NumericUpDown divideLossAmountNumericUpDown5;
        private RadioButton divideLossRadioButton1;
        private RadioButton divideLossRadioButton2;
        private CheckBox divideLossCheckBox;
        private NumericUpDown divideLossCountNumericUpDown3;
        private Label divideLossLabel1;
        private Label divideLossLabel2;
        private CheckBox divideLossCheckBox1;
        private NumericUpDown divideLossCountNumericUpDown1;
        private NumericUpDown divideLossCountNumericUpDown2;
        private CheckBox divideLossCheckBox2;
        private CheckBox divideLossCheckBox3;
        private CheckBox divideLossCheckBox4;
        private NumericUpDown divideLossCountNumericUpDown4;
        private NumericUpDown divideLossCountNumericUpDown5;
        private RadioButton waterRadioButton2;
        private RadioButton waterRadioButton1;
        private NumericUpDown waterPercentNumericUpDown5;
        private NumericUpDown waterPercentNumericUpDown4;
        private NumericUpDown waterPercentNumericUpDown3;
        private NumericUpDown waterPercentNumericUpDown2;
        private NumericUpDown waterPercentNumericUpDown1;
        private GroupBox groupBox16;
        private TableLayoutPanel tableLayoutPanel16;
        private NumericUpDown firePercentNumericUpDown5;
        private NumericUpDown firePercentNumericUpDown4;
        private NumericUpDown firePercentNumericUpDown3;
        private NumericUpDown firePercentNumericUpDown2;
        private NumericUpDown firePercentNumericUpDown1;
        private CheckBox fireCheckBox1;
        private CheckBox fireCheckBox2;
        private CheckBox fireCheckBox3;
        private CheckBox fireCheckBox4;
        private CheckBox fireCheckBox5;
        private Label fireLabel1;
        private NumericUpDown fireRateNumericUpDown1;
        private NumericUpDown fireRateNumericUpDown2;
        private NumericUpDown fireRateNumericUpDown3;
        private NumericUpDown fireRateNumericUpDown4;
        private NumericUpDown fireRateNumericUpDown5;
        private NumericUpDown fireCountNumericUpDown1;
        private NumericUpDown fireCountNumericUpDown2;
        private NumericUpDown fireCountNumericUpDown3;
        private NumericUpDown fireCountNumericUpDown4;
        private NumericUpDown fireCountNumericUpDown5;
        private Label waterLabel1;
        /// <summary>
        /// Of the 조건종목_ columns only 조건종목_매수 is a button column; the rest are text columns, so a
        /// click on that column is the only per-row action this grid offers.
        /// </summary>
        private DataGridViewTextBoxColumn 조건종목_구분;
        private DataGridViewButtonColumn 조건종목_매수;
        private DataGridViewTextBoxColumn 조건종목_편입횟수;
        private DataGridViewTextBoxColumn 조건종목_시간;
        private DataGridViewTextBoxColumn 조건종목_조건식;
        private DataGridViewTextBoxColumn 조건종목_종목명;
        private DataGridViewTextBoxColumn 조건종목_현재가;
        private DataGridViewTextBoxColumn 조건종목_등락률;
        private DataGridViewTextBoxColumn 조건종목_전일대비;
        private DataGridViewTextBoxColumn 조건종목_거래량;
        private DataGridViewTextBoxColumn 조건종목_거래대금;
        private DataGridViewTextBoxColumn 조건종목_종목코드;
        private NumericUpDown allSellNumericUpDown;
        private NumericUpDown divideResetSellNumericUpDown;
        private CheckBox fireCheckBox;
        private RadioButton fireRadioButton2;
        private RadioButton fireRadioButton1;
        private GroupBox groupBox18;
        private TableLayoutPanel tableLayoutPanel18;
        private Button btnViewApproveKey;
        private Label approveDescLabel;
        private Label label27;
        private Label periodApproveLabel;
        private Label label25;
        private Label periodTermLabel;
        private Label periodEndLabel;
        private Label label19;
        private TextBox approveKeyTextBox;
        private Label periodStartLabel;
        private Label label20;
        private Label label21;
        private Label label22;
        private Button approveButton;
        private Button approveCheckButton;
        private GroupBox groupBox17;
        private TableLayoutPanel tableLayoutPanel17;
        private Button btnViewApiKey;
        private Button btnViewSecretKey;
        private Label label9;
        private TextBox secretKeyTextBox;
        private Label label38;
        private TextBox apiKeyTextBox;
        private Button btnViewToken;
        private Button btnViewChatId;
        private Label label18;
        private Label label11;
        /// <summary>
        /// ToolStripStatusLabel items live in the StatusStrip and are not Controls, so they are
        /// found through the strip's Items collection rather than through the form's Controls.
        /// </summary>
        private ToolStripStatusLabel connectionStatusLabel;
        private ToolStripStatusLabel mangoStatusLabel;
        private Button updateButton;
        private TabPage 조건식설정;
        private CheckBox sellTypeCheckBox2;
        private NumericUpDown startProfitNumericUpDown3;
        private Label label33;
        private Label label16;
        private CheckBox sellTypeCheckBox3;
        private NumericUpDown stopProfitNumericUpDown3;
        private Label accountLabel;
        private GroupBox groupBox9;
        private TableLayoutPanel tableLayoutPanel8;
        /// <summary>
        /// The tradingview-prefixed controls here and the tv-prefixed controls declared further
        /// down are two separate sets of fields with parallel names, so each set is read and
        /// written on its own.
        /// </summary>
        private NumericUpDown tradingviewMaxCountNumericUpDown;
        private CheckBox tradingviewMaxCountCheckBox;
        private NumericUpDown tradingviewMaxNumericUpDown;
        private CheckBox tradingviewMaxCheckBox;
        private NumericUpDown tradingviewCountNumericUpDown;
        private RadioButton tradingviewRadioButton1;
        private CheckBox tradingviewCheckBox;
        private RadioButton tradingviewRadioButton2;
        private NumericUpDown tradingviewPercentNumericUpDown;
        private Label label17;
        private CheckBox autoSellAllCheckBox;
        private CheckBox autoBuyAllCheckBox;
        private GroupBox groupBox1;
        private TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// Every 매도조건_ column is a text column, so this grid is display-only and any action on a
        /// row has to come from elsewhere.
        /// </summary>
        private DataGridViewTextBoxColumn 매도조건_구분;
        private DataGridViewTextBoxColumn 매도조건_시간;
        private DataGridViewTextBoxColumn 매도조건_조건식;
        private DataGridViewTextBoxColumn 매도조건_종목명;
        private DataGridViewTextBoxColumn 매도조건_등락률;
        private DataGridViewTextBoxColumn 매도조건_전일대비;
        private DataGridViewTextBoxColumn 매도조건_종목코드;
        private DataGridViewTextBoxColumn 매도조건_현재가;
        private DataGridViewTextBoxColumn 매도조건_가능수량;
        private CheckBox delayBuyCheckBox;
        private CheckBox autoTradingSellCheckBox;
        private CheckBox autoTradingBuyCheckBox;
        private TabPage 트레이딩뷰설정;
        private GroupBox groupBox19;
        private TableLayoutPanel tableLayoutPanel19;
        private NumericUpDown tvMaxCountNumericUpDown;
        private CheckBox tvMaxCountCheckBox;
        private NumericUpDown tvMaxNumericUpDown;
        private CheckBox tvMaxCheckBox;
        private CheckBox tvReBuyCheckBox;
        private NumericUpDown tvCountNumericUpDown;
        private RadioButton tvRadioButton1;
        private CheckBox tvDivideCheckBox;
        private RadioButton tvRadioButton2;
        private NumericUpDown tvPercentNumericUpDown;
        /// <summary>
        /// The 잔고_ group mixes column types: two button columns raise click events, and two
        /// DataGridViewCheckBoxColumn columns whose cell Value stays null until something is
        /// stored, so reading them as bool needs a null check.
        /// </summary>
        private DataGridViewTextBoxColumn 잔고_구분;
        private DataGridViewButtonColumn 잔고_매도;
        private DataGridViewButtonColumn 잔고_절반매도;
        private DataGridViewCheckBoxColumn 잔고_매도제외;
        private DataGridViewCheckBoxColumn 잔고_매수제외;
        private DataGridViewTextBoxColumn 잔고_종목명;
        private DataGridViewTextBoxColumn 잔고_평가손익;
        private DataGridViewTextBoxColumn 잔고_수익률;
        private DataGridViewTextBoxColumn 잔고_매입가;
        private DataGridViewTextBoxColumn 잔고_보유수량;
        private DataGridViewTextBoxColumn 잔고_가능수량;
        private DataGridViewTextBoxColumn 잔고_현재가;
        private DataGridViewTextBoxColumn 잔고_매입금액;
        private DataGridViewTextBoxColumn 잔고_평가금액;
        private DataGridViewTextBoxColumn 잔고_조건식매수횟수;
        private DataGridViewTextBoxColumn 잔고_트레이딩뷰매수횟수;
        private DataGridViewTextBoxColumn 잔고_분할매수횟수;
        private DataGridViewTextBoxColumn 잔고_분할매수횟수이익;
        private DataGridViewTextBoxColumn 잔고_분할매도횟수;
        private DataGridViewTextBoxColumn 잔고_분할매도횟수손실;
        private DataGridViewTextBoxColumn 잔고_목표수익율;
        private DataGridViewTextBoxColumn 잔고_스탑기준율;
        private DataGridViewTextBoxColumn 잔고_목표수익율손실;
        private DataGridViewTextBoxColumn 잔고_스탑기준율손실;
        private DataGridViewTextBoxColumn 잔고_매도보류;
        private DataGridViewTextBoxColumn 잔고_강제청산;
        private DataGridViewTextBoxColumn 잔고_수수료합;
        private DataGridViewTextBoxColumn 잔고_세금;
        /// <summary>
        /// Like the code columns of the other grids, this column comes last in its group, so it
        /// sits at the end of the row's cells.
        /// </summary>
        private DataGridViewTextBoxColumn 잔고_종목코드;
        private TabPage 트레이딩뷰;
        /// <summary>
        /// Every tradingview_ column is a text column, so each row in this grid is display text
        /// built from the received values.
        /// </summary>
        private DataGridView tradingViewGridView;
        private DataGridViewTextBoxColumn tradingview_exchange;
        private DataGridViewTextBoxColumn tradingview_tickername;
        private DataGridViewTextBoxColumn tradingview_ticker;
        private DataGridViewTextBoxColumn tradingview_price;
        private DataGridViewTextBoxColumn tradingview_position;
        private DataGridViewTextBoxColumn tradingview_action;
        private DataGridViewTextBoxColumn tradingview_timereceive;
        private DataGridViewTextBoxColumn tradingview_message;
        private DataGridViewTextBoxColumn tradingview_timenow;
    }
}
