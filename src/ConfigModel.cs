/*
 * Holds one flat set of trading settings as properties named like form controls. They cover buy
 * and sell conditions, tiers numbered 1 to 5, order cancel timing, scheduled bulk trades, Telegram
 * and key text, and two TradingView option sets. Every property except isEncrypted is a string, so
 * checkbox states, numbers and times are kept as text and each reader must parse them. The class
 * has no logic: a new instance has every string null and isEncrypted false, and nothing here
 * checks that related values agree.
 */
namespace TelviDex
{
    /// <summary>
    /// A null property means the value was never assigned, and parsing null as a number or bool
    /// fails, so reading code needs a fallback for each property it uses.
    /// </summary>
    public class ConfigModel
    {
        /// <summary>
        /// Kept apart from the setting properties; nothing in this class fills it from them or
        /// writes it back into them.
        /// </summary>
        public string jsonString { get; set; }

        /// <summary>
        /// Checkbox-named properties hold their state as text, so readers must compare against the
        /// exact spelling the writer used, for example the text form of a bool.
        /// </summary>
        public string autoStartCheckBox { get; set; }
        /// <summary>
        /// There are seven buy-condition slots: the first has no suffix and the rest run 2 to 7.
        /// They share their suffixes with buyCondAmountNumericUpDown through
        /// buyCondAmountNumericUpDown7 further down.
        /// </summary>
        public string buyConditionComboBox { get; set; }
        public string buyConditionComboBox2 { get; set; }
        public string buyConditionComboBox3 { get; set; }
        public string buyConditionComboBox4 { get; set; }
        public string buyConditionComboBox5 { get; set; }
        public string buyConditionComboBox6 { get; set; }
        public string buyConditionComboBox7 { get; set; }
        /// <summary>
        /// There are three sell-condition slots, unsuffixed, then 2 and 3. They share suffixes with
        /// the sellCondRateNumericUpDown group further down.
        /// </summary>
        public string sellConditionComboBox { get; set; }
        public string sellConditionComboBox2 { get; set; }
        public string sellConditionComboBox3 { get; set; }
        /// <summary>
        /// Numeric-named properties store the control value as text. A value such as "10.5" has to
        /// be parsed with the same culture it was written in, or the decimal separator can be
        /// misread.
        /// </summary>
        public string onceAmountNumericUpDown { get; set; }
        public string totalCountNumericUpDown { get; set; }
        public string autoBuyCheckBox { get; set; }
        public string waterCheckBox { get; set; }
        public string waterCountNumericUpDown { get; set; }
        public string waterRateNumericUpDown { get; set; }
        /// <summary>
        /// Two time values kept as strings. Their format depends on whoever writes them, so reading
        /// code must parse them with a matching format.
        /// </summary>
        public string buyTimePicker1 { get; set; }
        public string buyTimePicker2 { get; set; }
        public string optionBuyComboBox { get; set; }
        public string buyHogaNumericUpDown { get; set; }

        // 물타기 리셋매수물량
        public string waterResetBuyCheckBox { get; set; }
        public string waterProfitNumericUpDown { get; set; }

        public string autoSellCheckBox { get; set; }
        public string sellTypeCheckBox2 { get; set; }
        public string sellTypeCheckBox3 { get; set; }
        /// <summary>
        /// These two carry the suffix 3, and the unsuffixed startProfitNumericUpDown and
        /// stopProfitNumericUpDown come a few lines later. The two pairs are separate properties,
        /// not one value stored twice.
        /// </summary>
        public string startProfitNumericUpDown3 { get; set; }
        public string stopProfitNumericUpDown3 { get; set; }
        public string divideCheckBox { get; set; }
        public string takeProfitNumericUpDown { get; set; }
        public string startProfitNumericUpDown { get; set; }
        public string stopProfitNumericUpDown { get; set; }

        // 손절사용
        public string stopLossCheckBox { get; set; }

        public string stopLossNumericUpDown { get; set; }
        public string optionSellComboBox { get; set; }
        public string sellHogaNumericUpDown { get; set; }

        // 시간지정매도
        public string timeSellCheckBox { get; set; }

        public string delaySellCheckBox { get; set; }
        public string timeSellNumericUpDown { get; set; }
        public string delaySellNumericUpDown { get; set; }
        public string timeSellProfitCheckBox { get; set; }
        public string timeSellProfitNumericUpDown { get; set; }

        public string buyTimeCheckBox { get; set; }

        public string takeProfitCheckBox { get; set; }
        /// <summary>
        /// These five tiers are numbered 1 to 5. divideCheckBoxN, divideCountNumericUpDownN,
        /// divideAmountNumericUpDownN and divideRateNumericUpDownN are grouped by their shared N.
        /// The unsuffixed divideCheckBox above is a separate property.
        /// </summary>
        public string divideCheckBox1 { get; set; }
        public string divideCheckBox2 { get; set; }
        public string divideCheckBox3 { get; set; }
        public string divideCheckBox4 { get; set; }
        public string divideCheckBox5 { get; set; }
        public string divideCountNumericUpDown1 { get; set; }
        public string divideCountNumericUpDown2 { get; set; }
        public string divideCountNumericUpDown3 { get; set; }
        public string divideCountNumericUpDown4 { get; set; }
        public string divideCountNumericUpDown5 { get; set; }
        public string divideAmountNumericUpDown1 { get; set; }
        public string divideAmountNumericUpDown2 { get; set; }
        public string divideAmountNumericUpDown3 { get; set; }
        public string divideAmountNumericUpDown4 { get; set; }
        public string divideAmountNumericUpDown5 { get; set; }
        public string divideRateNumericUpDown1 { get; set; }
        public string divideRateNumericUpDown2 { get; set; }
        public string divideRateNumericUpDown3 { get; set; }
        public string divideRateNumericUpDown4 { get; set; }
        public string divideRateNumericUpDown5 { get; set; }
        /// <summary>
        /// The Telegram switch, token and chat id are held as plain text like every other string
        /// here.
        /// </summary>
        public string telegramCheckBox { get; set; }
        public string telegramTokenTextBox { get; set; }
        public string telegramChatIdTextBox { get; set; }
        /// <summary>
        /// Two parallel five-tier families follow, water and fire, each with CheckBox, Count, Rate
        /// and Percent properties numbered 1 to 5. A sixth tier would need a new property in each
        /// of those eight lists.
        /// </summary>
        public string waterCheckBox1 { get; set; }
        public string waterCheckBox2 { get; set; }
        public string waterCheckBox3 { get; set; }
        public string waterCheckBox4 { get; set; }
        public string waterCheckBox5 { get; set; }
        public string fireCheckBox1 { get; set; }
        public string fireCheckBox2 { get; set; }
        public string fireCheckBox3 { get; set; }
        public string fireCheckBox4 { get; set; }
        public string fireCheckBox5 { get; set; }
        public string waterCountNumericUpDown1 { get; set; }
        public string waterCountNumericUpDown2 { get; set; }
        public string waterCountNumericUpDown3 { get; set; }
        public string waterCountNumericUpDown4 { get; set; }
        public string waterCountNumericUpDown5 { get; set; }
        public string fireCountNumericUpDown1 { get; set; }
        public string fireCountNumericUpDown2 { get; set; }
        public string fireCountNumericUpDown3 { get; set; }
        public string fireCountNumericUpDown4 { get; set; }
        public string fireCountNumericUpDown5 { get; set; }
        public string waterRateNumericUpDown1 { get; set; }
        public string waterRateNumericUpDown2 { get; set; }
        public string waterRateNumericUpDown3 { get; set; }
        public string waterRateNumericUpDown4 { get; set; }
        public string waterRateNumericUpDown5 { get; set; }
        public string fireRateNumericUpDown1 { get; set; }
        public string fireRateNumericUpDown2 { get; set; }
        public string fireRateNumericUpDown3 { get; set; }
        public string fireRateNumericUpDown4 { get; set; }
        public string fireRateNumericUpDown5 { get; set; }
        public string waterPercentNumericUpDown1 { get; set; }
        public string waterPercentNumericUpDown2 { get; set; }
        public string waterPercentNumericUpDown3 { get; set; }
        public string waterPercentNumericUpDown4 { get; set; }
        public string waterPercentNumericUpDown5 { get; set; }
        public string firePercentNumericUpDown1 { get; set; }
        public string firePercentNumericUpDown2 { get; set; }
        public string firePercentNumericUpDown3 { get; set; }
        public string firePercentNumericUpDown4 { get; set; }
        public string firePercentNumericUpDown5 { get; set; }

        // 일괄매도 / 수익매도 / 손실매도
        public string allSellCheckBox { get; set; }

        /// <summary>
        /// This is the date-time value for the scheduled bulk sale. allSellNumericUpDown further
        /// down shares its name stem but is a separate property.
        /// </summary>
        public string allSellDateTimePicker { get; set; }
        public string profitSellCheckBox { get; set; }
        public string profitSellnumericUpDown { get; set; }
        public string lossSellCheckBox { get; set; }
        public string lossSellnumericUpDown { get; set; }
        public string daySellStopCheckBox { get; set; }

        // 매수금액입력
        public string buyCondAmountNumericUpDown { get; set; }

        public string buyCondAmountNumericUpDown2 { get; set; }
        public string buyCondAmountNumericUpDown3 { get; set; }
        public string buyCondAmountNumericUpDown4 { get; set; }
        public string buyCondAmountNumericUpDown5 { get; set; }
        public string buyCondAmountNumericUpDown6 { get; set; }
        public string buyCondAmountNumericUpDown7 { get; set; }

        // 매도비율다를경우
        public string sellCondRateNumericUpDown { get; set; }

        public string sellCondRateNumericUpDown2 { get; set; }
        public string sellCondRateNumericUpDown3 { get; set; }
        public string useOnecAmoutCheckBox { get; set; }
        public string sellRateAllCheckBox { get; set; }
        /// <summary>
        /// Radio-button pairs (buyType, water, divideLoss, divide, fire, tradingview, tv) are each
        /// stored as two separate strings. This model does not enforce that only one of a pair
        /// reads as selected.
        /// </summary>
        public string buyTypeRadioButton1 { get; set; }
        public string buyTypeRadioButton2 { get; set; }
        public string onceRateAmountNumericUpDown { get; set; }
        public string toolTipShowCheckBox { get; set; }
        public string reBuyCheckBox { get; set; }
        public string buyCancelCheckBox { get; set; }
        public string sellCancelCheckBox { get; set; }
        /// <summary>
        /// These wait values sit beside the buy and sell cancel checkboxes above and the
        /// direct-cancel checkboxes below, and are stored as text like the rest.
        /// </summary>
        public string buyWaitSecondNumericUpDown { get; set; }
        public string sellWaitSecondNumericUpDown { get; set; }
        public string buyCancelDirectCheckBox { get; set; }
        public string sellCancelDirectCheckBox { get; set; }
        public string allBuyCheckBox { get; set; }
        /// <summary>
        /// There are two scheduled bulk-buy entries, allBuy and allBuy2, each a checkbox plus a
        /// date-time value. The three item checkboxes sit between them.
        /// </summary>
        public string allBuyDateTimePicker { get; set; }
        public string allBuyItem1CheckBox { get; set; }
        public string allBuyItem2CheckBox { get; set; }
        public string allBuyItem3CheckBox { get; set; }
        public string allBuy2CheckBox { get; set; }
        public string allBuy2DateTimePicker { get; set; }
        public string divideResetSellCheckBox { get; set; }
        public string divideResetSellNumericUpDown { get; set; }
        public string divideNoBuyCheckBox { get; set; }
        public string oneBuyCheckBox { get; set; }
        public string waterRadioButton1 { get; set; }
        public string waterRadioButton2 { get; set; }
        public string divideLossCheckBox { get; set; }
        public string divideLossCheckBox1 { get; set; }
        public string divideLossCheckBox2 { get; set; }
        public string divideLossCheckBox3 { get; set; }
        public string divideLossCheckBox4 { get; set; }
        public string divideLossCheckBox5 { get; set; }
        /// <summary>
        /// The loss-side tiers mirror the divide tiers, with Count, Rate and Amount numbered 1 to
        /// 5. Their unsuffixed divideLossCheckBox sits just above them.
        /// </summary>
        public string divideLossCountNumericUpDown1 { get; set; }
        public string divideLossCountNumericUpDown2 { get; set; }
        public string divideLossCountNumericUpDown3 { get; set; }
        public string divideLossCountNumericUpDown4 { get; set; }
        public string divideLossCountNumericUpDown5 { get; set; }
        public string divideLossRateNumericUpDown1 { get; set; }
        public string divideLossRateNumericUpDown2 { get; set; }
        public string divideLossRateNumericUpDown3 { get; set; }
        public string divideLossRateNumericUpDown4 { get; set; }
        public string divideLossRateNumericUpDown5 { get; set; }
        public string divideLossRadioButton1 { get; set; }
        public string divideLossRadioButton2 { get; set; }
        public string divideRadioButton1 { get; set; }
        public string divideRadioButton2 { get; set; }
        public string divideLossAmountNumericUpDown1 { get; set; }
        public string divideLossAmountNumericUpDown2 { get; set; }
        public string divideLossAmountNumericUpDown3 { get; set; }
        public string divideLossAmountNumericUpDown4 { get; set; }
        public string divideLossAmountNumericUpDown5 { get; set; }
        public string allSellNumericUpDown { get; set; }
        public string fireCheckBox { get; set; }
        public string fireRadioButton1 { get; set; }
        public string fireRadioButton2 { get; set; }
        /// <summary>
        /// This class neither encrypts nor decrypts these three key strings. The bool isEncrypted
        /// below is stored alongside them and is false on a new instance.
        /// </summary>
        public string approveKeyTextBox { get; set; }

        public string apiKeyTextBox { get; set; }

        public string secretKeyTextBox { get; set; }

        // 암호화여부
        public bool isEncrypted { get; set; }

        // TradingView 신호매매 기능사용
        public string tradingviewCheckBox { get; set; }
        /// <summary>
        /// TradingView settings appear in two parallel sets, tradingview* here and tv* below. Each
        /// set has two radio values, percent, count, and max and max-count checkbox and number
        /// pairs, and the tv set adds a re-buy checkbox. Nothing copies values from one set into
        /// the other.
        /// </summary>
        public string tradingviewRadioButton1 { get; set; }
        public string tradingviewRadioButton2 { get; set; }
        public string tradingviewPercentNumericUpDown { get; set; }
        public string tradingviewCountNumericUpDown { get; set; }
        public string tradingviewMaxCheckBox { get; set; }
        public string tradingviewMaxNumericUpDown { get; set; }
        public string tradingviewMaxCountCheckBox { get; set; }
        public string tradingviewMaxCountNumericUpDown { get; set; }

        // 자동매매 활성화
        public string autoTradingBuyCheckBox { get; set; }

        public string autoTradingSellCheckBox { get; set; }

        public string delayBuyCheckBox { get; set; }

        // TradingView 분할매수
        public string tvDivideCheckBox { get; set; }

        public string tvRadioButton1 { get; set; }
        public string tvRadioButton2 { get; set; }
        public string tvPercentNumericUpDown { get; set; }
        public string tvCountNumericUpDown { get; set; }
        public string tvMaxCheckBox { get; set; }
        public string tvMaxNumericUpDown { get; set; }
        public string tvMaxCountCheckBox { get; set; }
        public string tvMaxCountNumericUpDown { get; set; }
        public string tvReBuyCheckBox { get; set; }

        /// <summary>
        /// Two more enable flags close the class, stored as text like the others. This class does
        /// not tie them to autoBuyCheckBox or autoSellCheckBox.
        /// </summary>
        public string autoBuyAllCheckBox { get; set; }

        public string autoSellAllCheckBox { get; set; }
    }
}
