/*
 * Loads saved settings from a JSON file into the main form's controls, and handles login, the
 * stock code list and limit-price rounding. loadConfig deserializes the file into the shared
 * configModel field and copies its string values into checkboxes, numeric boxes, combo boxes and
 * time pickers. It decrypts stored keys when the model is flagged as encrypted, and shows them
 * masked through ApplyKeyMask. A successful login event sets Common.isLogin, which
 * getCodeListByMarket and ensureCodeList need before they will request the code list. Each
 * code-list result then arrives in OnCodeListLoaded and is added to Common.itemInfoList, which
 * getLimitOrderPrice relies on through ensureCodeList.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace TelviDex
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Copies each saved setting onto its control, in a fixed order. Numbers are stored as
        /// strings, parsed as double and cast to decimal. Booleans go through Convert.ToBoolean,
        /// and times are stored as "H:m" text. If the file is missing or empty, nothing is changed
        /// and the controls keep their designer values.
        /// </summary>
        private void loadConfig()
        {
            // An empty or null result skips the whole block, so no control is touched and
            // setAllDisplay is not called.
            string json = CommonFunction.ReadFile(Constants.CONFIG_FILE_PATH);

            if (!string.IsNullOrEmpty(json))
            {
                if (!string.IsNullOrEmpty(json))
                {
                    // configModel is a class field, so the deserialized model stays available to
                    // other methods after loading, including loadTradingViewConfig below.
                    configModel = JsonConvert.DeserializeObject<ConfigModel>(json);
                }

                // Convert.ToBoolean returns false for a null string and accepts "true"/"True"; any
                // other text throws FormatException. No catch exists here, so that exception
                // propagates and leaves every later control unset.
                autoStartCheckBox.Checked = Convert.ToBoolean(configModel.autoStartCheckBox);
                // Parsing as double and then casting means "1500.0" becomes 1500m. Assigning a
                // NumericUpDown Value outside its Minimum..Maximum throws
                // ArgumentOutOfRangeException.
                onceAmountNumericUpDown.Value = (decimal)double.Parse(configModel.onceAmountNumericUpDown);

                // The cast truncates toward zero, so "12.7" gives 12. Anything above 30 is then
                // capped, so a stored "45" loads as 30.
                int totalCount = (int)double.Parse(configModel.totalCountNumericUpDown);
                if (totalCount > 30) totalCount = 30;
                totalCountNumericUpDown.Value = totalCount;

                // Radio buttons in the same container uncheck each other when one is set true. If
                // both stored values are "true", the later assignment on the next line is the one
                // that stays checked.
                buyTypeRadioButton1.Checked = Convert.ToBoolean(configModel.buyTypeRadioButton1);
                buyTypeRadioButton2.Checked = Convert.ToBoolean(configModel.buyTypeRadioButton2);

                onceRateAmountNumericUpDown.Value = (decimal)double.Parse(configModel.onceRateAmountNumericUpDown);
                // Runs only after the buy-type radios and the rate box already hold their loaded
                // values, so setOnceAmount sees the file's settings rather than the defaults.
                setOnceAmount();

                autoBuyCheckBox.Checked = Convert.ToBoolean(configModel.autoBuyCheckBox);
                buyTimeCheckBox.Checked = Convert.ToBoolean(configModel.buyTimeCheckBox);

                // When buyTimeCheckBox is on, the stored picker strings are ignored: both pickers
                // are locked and forced to 9:00 and 20:00. Otherwise they are unlocked and read
                // from the file.
                if (buyTimeCheckBox.Checked)
                {
                    buyTimePicker1.Enabled = false;
                    buyTimePicker2.Enabled = false;
                    buyTimePicker1.Value = new DateTime(2010, 1, 1, 9, 0, 0);
                    buyTimePicker2.Value = new DateTime(2010, 1, 1, 20, 0, 0);
                }
                else
                {
                    buyTimePicker1.Enabled = true;
                    buyTimePicker2.Enabled = true;

                    // A stored "9:30" splits into {"9","30"} and yields 9:30. A value without
                    // exactly one colon leaves the picker unchanged. The date part is fixed, so
                    // only hour and minute vary; an hour outside 0-23 throws from the DateTime
                    // constructor.
                    string[] timeParts = configModel.buyTimePicker1.Split(':');

                    if (timeParts.Length == 2)
                    {
                        buyTimePicker1.Value = new DateTime(2010, 1, 1, int.Parse(timeParts[0]), int.Parse(timeParts[1]), 0);
                    }

                    string[] timeParts2 = configModel.buyTimePicker2.Split(':');

                    if (timeParts2.Length == 2)
                    {
                        buyTimePicker2.Value = new DateTime(2010, 1, 1, int.Parse(timeParts2[0]), int.Parse(timeParts2[1]), 0);
                    }
                }

                // SelectedItem is matched against the combo box's existing items, so the stored
                // text must equal one of them.
                optionBuyComboBox.SelectedItem = configModel.optionBuyComboBox;
                buyHogaNumericUpDown.Value = (decimal)double.Parse(configModel.buyHogaNumericUpDown);


                autoSellCheckBox.Checked = Convert.ToBoolean(configModel.autoSellCheckBox);
                sellTypeCheckBox2.Checked = Convert.ToBoolean(configModel.sellTypeCheckBox2);
                sellTypeCheckBox3.Checked = Convert.ToBoolean(configModel.sellTypeCheckBox3);

                startProfitNumericUpDown3.Value = (decimal)double.Parse(configModel.startProfitNumericUpDown3);
                stopProfitNumericUpDown3.Value = (decimal)double.Parse(configModel.stopProfitNumericUpDown3);

                takeProfitNumericUpDown.Value = (decimal)double.Parse(configModel.takeProfitNumericUpDown);

                startProfitNumericUpDown.Value = (decimal)double.Parse(configModel.startProfitNumericUpDown);
                stopProfitNumericUpDown.Value = (decimal)double.Parse(configModel.stopProfitNumericUpDown);

                stopLossCheckBox.Checked = Convert.ToBoolean(configModel.stopLossCheckBox);
                stopLossNumericUpDown.Value = (decimal)double.Parse(configModel.stopLossNumericUpDown);
                optionSellComboBox.SelectedItem = configModel.optionSellComboBox;
                sellHogaNumericUpDown.Value = (decimal)double.Parse(configModel.sellHogaNumericUpDown);
                timeSellCheckBox.Checked = Convert.ToBoolean(configModel.timeSellCheckBox);
                delaySellCheckBox.Checked = Convert.ToBoolean(configModel.delaySellCheckBox);
                timeSellNumericUpDown.Value = (decimal)double.Parse(configModel.timeSellNumericUpDown);
                delaySellNumericUpDown.Value = (decimal)double.Parse(configModel.delaySellNumericUpDown);

                // These two keys are checked for empty first, so a config file without them keeps
                // the control's current value instead of failing in Convert or double.Parse.
                if (!string.IsNullOrEmpty(configModel.timeSellProfitCheckBox))
                    timeSellProfitCheckBox.Checked = Convert.ToBoolean(configModel.timeSellProfitCheckBox);

                if (!string.IsNullOrEmpty(configModel.timeSellProfitNumericUpDown))
                {
                    decimal sellProfitVal = (decimal)double.Parse(configModel.timeSellProfitNumericUpDown);
                    // Clamps into the control's range before assigning, so the setter cannot
                    // throw. For example, with Maximum 100 a stored "150" loads as 100.
                    timeSellProfitNumericUpDown.Value = Math.Max(timeSellProfitNumericUpDown.Minimum, Math.Min(timeSellProfitNumericUpDown.Maximum, sellProfitVal));
                }

                takeProfitCheckBox.Checked = Convert.ToBoolean(configModel.takeProfitCheckBox);


                buyTimeCheckBox.Checked = Convert.ToBoolean(configModel.buyTimeCheckBox);
                divideCheckBox.Checked = Convert.ToBoolean(configModel.divideCheckBox);
                divideCheckBox1.Checked = Convert.ToBoolean(configModel.divideCheckBox1);
                divideCheckBox2.Checked = Convert.ToBoolean(configModel.divideCheckBox2);
                divideCheckBox3.Checked = Convert.ToBoolean(configModel.divideCheckBox3);
                divideCheckBox4.Checked = Convert.ToBoolean(configModel.divideCheckBox4);
                divideCheckBox5.Checked = Convert.ToBoolean(configModel.divideCheckBox5);


                // The five per-rule count, rate and checkbox groups follow the same pattern: index
                // 1-5 in the config maps to the control with the same suffix.
                divideCountNumericUpDown1.Value = (decimal)double.Parse(configModel.divideCountNumericUpDown1);
                divideCountNumericUpDown2.Value = (decimal)double.Parse(configModel.divideCountNumericUpDown2);
                divideCountNumericUpDown3.Value = (decimal)double.Parse(configModel.divideCountNumericUpDown3);
                divideCountNumericUpDown4.Value = (decimal)double.Parse(configModel.divideCountNumericUpDown4);
                divideCountNumericUpDown5.Value = (decimal)double.Parse(configModel.divideCountNumericUpDown5);

                // 룰별 금액 로드
                if (!string.IsNullOrEmpty(configModel.divideAmountNumericUpDown1))
                {
                    // Only the first amount is tested for presence. When it exists, all five are
                    // parsed, so a file holding amount 1 must also hold amounts 2-5.
                    divideAmountNumericUpDown1.Value = (decimal)double.Parse(configModel.divideAmountNumericUpDown1);
                    divideAmountNumericUpDown2.Value = (decimal)double.Parse(configModel.divideAmountNumericUpDown2);
                    divideAmountNumericUpDown3.Value = (decimal)double.Parse(configModel.divideAmountNumericUpDown3);
                    divideAmountNumericUpDown4.Value = (decimal)double.Parse(configModel.divideAmountNumericUpDown4);
                    divideAmountNumericUpDown5.Value = (decimal)double.Parse(configModel.divideAmountNumericUpDown5);
                }

                divideRateNumericUpDown1.Value = (decimal)double.Parse(configModel.divideRateNumericUpDown1);
                divideRateNumericUpDown2.Value = (decimal)double.Parse(configModel.divideRateNumericUpDown2);
                divideRateNumericUpDown3.Value = (decimal)double.Parse(configModel.divideRateNumericUpDown3);
                divideRateNumericUpDown4.Value = (decimal)double.Parse(configModel.divideRateNumericUpDown4);
                divideRateNumericUpDown5.Value = (decimal)double.Parse(configModel.divideRateNumericUpDown5);


                waterCheckBox.Checked = Convert.ToBoolean(configModel.waterCheckBox);

                waterCheckBox1.Checked = Convert.ToBoolean(configModel.waterCheckBox1);
                waterCheckBox2.Checked = Convert.ToBoolean(configModel.waterCheckBox2);
                waterCheckBox3.Checked = Convert.ToBoolean(configModel.waterCheckBox3);
                waterCheckBox4.Checked = Convert.ToBoolean(configModel.waterCheckBox4);
                waterCheckBox5.Checked = Convert.ToBoolean(configModel.waterCheckBox5);


                waterCountNumericUpDown1.Value = (decimal)double.Parse(configModel.waterCountNumericUpDown1);
                waterCountNumericUpDown2.Value = (decimal)double.Parse(configModel.waterCountNumericUpDown2);
                waterCountNumericUpDown3.Value = (decimal)double.Parse(configModel.waterCountNumericUpDown3);
                waterCountNumericUpDown4.Value = (decimal)double.Parse(configModel.waterCountNumericUpDown4);
                waterCountNumericUpDown5.Value = (decimal)double.Parse(configModel.waterCountNumericUpDown5);

                waterRateNumericUpDown1.Value = (decimal)double.Parse(configModel.waterRateNumericUpDown1);
                waterRateNumericUpDown2.Value = (decimal)double.Parse(configModel.waterRateNumericUpDown2);
                waterRateNumericUpDown3.Value = (decimal)double.Parse(configModel.waterRateNumericUpDown3);
                waterRateNumericUpDown4.Value = (decimal)double.Parse(configModel.waterRateNumericUpDown4);
                waterRateNumericUpDown5.Value = (decimal)double.Parse(configModel.waterRateNumericUpDown5);


                buyConditionComboBox.SelectedItem = configModel.buyConditionComboBox;

                buyConditionComboBox2.SelectedItem = configModel.buyConditionComboBox2;
                buyConditionComboBox3.SelectedItem = configModel.buyConditionComboBox3;
                buyConditionComboBox4.SelectedItem = configModel.buyConditionComboBox4;
                buyConditionComboBox5.SelectedItem = configModel.buyConditionComboBox5;
                buyConditionComboBox6.SelectedItem = configModel.buyConditionComboBox6;
                buyConditionComboBox7.SelectedItem = configModel.buyConditionComboBox7;

                sellConditionComboBox.SelectedItem = configModel.sellConditionComboBox;
                sellConditionComboBox2.SelectedItem = configModel.sellConditionComboBox2;
                sellConditionComboBox3.SelectedItem = configModel.sellConditionComboBox3;



                // Token and chat id are decrypted only when the model is flagged encrypted and the
                // field is non-empty. Otherwise the raw text is used, with null turned into "" so
                // the backing fields never hold null.
                telegramCheckBox.Checked = Convert.ToBoolean(configModel.telegramCheckBox);

                _tokenValue = configModel.isEncrypted && !string.IsNullOrEmpty(configModel.telegramTokenTextBox)
                    ? CommonFunction.DecryptField(configModel.telegramTokenTextBox)
                    : (configModel.telegramTokenTextBox ?? "");
                _chatIdValue = configModel.isEncrypted && !string.IsNullOrEmpty(configModel.telegramChatIdTextBox)
                    ? CommonFunction.DecryptField(configModel.telegramChatIdTextBox)
                    : (configModel.telegramChatIdTextBox ?? "");
                // The real values stay in _tokenValue and _chatIdValue; the text boxes get masked
                // text. The token keeps its first 10 characters visible, and the chat id its last
                // 4.
                ApplyKeyMask(telegramTokenTextBox, btnViewToken, _tokenValue, false, showStart: 10, showEnd: 0);
                ApplyKeyMask(telegramChatIdTextBox, btnViewChatId, _chatIdValue, false, showStart: 0, showEnd: 4);


                allSellCheckBox.Checked = Convert.ToBoolean(configModel.allSellCheckBox);

                // Same "H:m" parsing as the buy-time pickers; a value without exactly one colon
                // leaves allSellDateTimePicker as it was.
                string[] timePartsSell = configModel.allSellDateTimePicker.Split(':');

                if (timePartsSell.Length == 2)
                {
                    allSellDateTimePicker.Value = new DateTime(2010, 1, 1, int.Parse(timePartsSell[0]), int.Parse(timePartsSell[1]), 0);
                }

                profitSellCheckBox.Checked = Convert.ToBoolean(configModel.profitSellCheckBox);
                profitSellnumericUpDown.Value = (decimal)double.Parse(configModel.profitSellnumericUpDown);
                lossSellCheckBox.Checked = Convert.ToBoolean(configModel.lossSellCheckBox);
                lossSellnumericUpDown.Value = (decimal)double.Parse(configModel.lossSellnumericUpDown);

                daySellStopCheckBox.Checked = Convert.ToBoolean(configModel.daySellStopCheckBox);

                buyCondAmountNumericUpDown.Value = (decimal)double.Parse(configModel.buyCondAmountNumericUpDown);
                buyCondAmountNumericUpDown2.Value = (decimal)double.Parse(configModel.buyCondAmountNumericUpDown2);
                buyCondAmountNumericUpDown3.Value = (decimal)double.Parse(configModel.buyCondAmountNumericUpDown3);
                buyCondAmountNumericUpDown4.Value = (decimal)double.Parse(configModel.buyCondAmountNumericUpDown4);
                buyCondAmountNumericUpDown5.Value = (decimal)double.Parse(configModel.buyCondAmountNumericUpDown5);
                buyCondAmountNumericUpDown6.Value = (decimal)double.Parse(configModel.buyCondAmountNumericUpDown6);
                buyCondAmountNumericUpDown7.Value = (decimal)double.Parse(configModel.buyCondAmountNumericUpDown7);

                sellCondRateNumericUpDown.Value = (decimal)double.Parse(configModel.sellCondRateNumericUpDown);
                sellCondRateNumericUpDown2.Value = (decimal)double.Parse(configModel.sellCondRateNumericUpDown2);
                sellCondRateNumericUpDown3.Value = (decimal)double.Parse(configModel.sellCondRateNumericUpDown3);


                useOnecAmoutCheckBox.Checked = Convert.ToBoolean(configModel.useOnecAmoutCheckBox);

                sellRateAllCheckBox.Checked = Convert.ToBoolean(configModel.sellRateAllCheckBox);

                toolTipShowCheckBox.Checked = Convert.ToBoolean(configModel.toolTipShowCheckBox);

                // The tooltip component follows the checkbox, so turning the option off in the
                // file disables every tooltip managed by toolTip1.
                if (toolTipShowCheckBox.Checked == true)
                {
                    toolTip1.Active = true;
                }
                else
                {
                    toolTip1.Active = false;
                }

                buyCancelCheckBox.Checked = Convert.ToBoolean(configModel.buyCancelCheckBox);
                sellCancelCheckBox.Checked = Convert.ToBoolean(configModel.sellCancelCheckBox);

                buyCancelDirectCheckBox.Checked = Convert.ToBoolean(configModel.buyCancelDirectCheckBox);
                sellCancelDirectCheckBox.Checked = Convert.ToBoolean(configModel.sellCancelDirectCheckBox);

                buyWaitSecondNumericUpDown.Value = (decimal)double.Parse(configModel.buyWaitSecondNumericUpDown);
                sellWaitSecondNumericUpDown.Value = (decimal)double.Parse(configModel.sellWaitSecondNumericUpDown);

                reBuyCheckBox.Checked = Convert.ToBoolean(configModel.reBuyCheckBox);
                waterResetBuyCheckBox.Checked = Convert.ToBoolean(configModel.waterResetBuyCheckBox);

                waterProfitNumericUpDown.Value = (decimal)double.Parse(configModel.waterProfitNumericUpDown);


                allBuyCheckBox.Checked = Convert.ToBoolean(configModel.allBuyCheckBox);

                // Same "H:m" pattern for the first all-buy time; the second all-buy picker below
                // follows it too.
                string[] timePartsBuy = configModel.allBuyDateTimePicker.Split(':');

                if (timePartsBuy.Length == 2)
                {
                    allBuyDateTimePicker.Value = new DateTime(2010, 1, 1, int.Parse(timePartsBuy[0]), int.Parse(timePartsBuy[1]), 0);
                }


                allBuyItem1CheckBox.Checked = Convert.ToBoolean(configModel.allBuyItem1CheckBox);
                allBuyItem2CheckBox.Checked = Convert.ToBoolean(configModel.allBuyItem2CheckBox);
                allBuyItem3CheckBox.Checked = Convert.ToBoolean(configModel.allBuyItem3CheckBox);

                divideResetSellCheckBox.Checked = Convert.ToBoolean(configModel.divideResetSellCheckBox);
                divideResetSellNumericUpDown.Value = (decimal)double.Parse(configModel.divideResetSellNumericUpDown);

                allBuy2CheckBox.Checked = Convert.ToBoolean(configModel.allBuy2CheckBox);


                string[] timePartsBuy2 = configModel.allBuy2DateTimePicker.Split(':');

                if (timePartsBuy2.Length == 2)
                {
                    allBuy2DateTimePicker.Value = new DateTime(2010, 1, 1, int.Parse(timePartsBuy2[0]), int.Parse(timePartsBuy2[1]), 0);
                }


                divideNoBuyCheckBox.Checked = Convert.ToBoolean(configModel.divideNoBuyCheckBox);
                oneBuyCheckBox.Checked = Convert.ToBoolean(configModel.oneBuyCheckBox);


                // As with the buy-type radios, when both stored values are true the second
                // assignment decides which radio stays checked; the divide, fire and other radio
                // pairs below behave the same way.
                waterRadioButton1.Checked = Convert.ToBoolean(configModel.waterRadioButton1);
                waterRadioButton2.Checked = Convert.ToBoolean(configModel.waterRadioButton2);

                waterPercentNumericUpDown1.Value = (decimal)double.Parse(configModel.waterPercentNumericUpDown1);
                waterPercentNumericUpDown2.Value = (decimal)double.Parse(configModel.waterPercentNumericUpDown2);
                waterPercentNumericUpDown3.Value = (decimal)double.Parse(configModel.waterPercentNumericUpDown3);
                waterPercentNumericUpDown4.Value = (decimal)double.Parse(configModel.waterPercentNumericUpDown4);
                waterPercentNumericUpDown5.Value = (decimal)double.Parse(configModel.waterPercentNumericUpDown5);

                divideLossCheckBox.Checked = Convert.ToBoolean(configModel.divideLossCheckBox);

                divideLossCheckBox1.Checked = Convert.ToBoolean(configModel.divideLossCheckBox1);
                divideLossCheckBox2.Checked = Convert.ToBoolean(configModel.divideLossCheckBox2);
                divideLossCheckBox3.Checked = Convert.ToBoolean(configModel.divideLossCheckBox3);
                divideLossCheckBox4.Checked = Convert.ToBoolean(configModel.divideLossCheckBox4);
                divideLossCheckBox5.Checked = Convert.ToBoolean(configModel.divideLossCheckBox5);

                divideLossCountNumericUpDown1.Value = (decimal)double.Parse(configModel.divideLossCountNumericUpDown1);
                divideLossCountNumericUpDown2.Value = (decimal)double.Parse(configModel.divideLossCountNumericUpDown2);
                divideLossCountNumericUpDown3.Value = (decimal)double.Parse(configModel.divideLossCountNumericUpDown3);
                divideLossCountNumericUpDown4.Value = (decimal)double.Parse(configModel.divideLossCountNumericUpDown4);
                divideLossCountNumericUpDown5.Value = (decimal)double.Parse(configModel.divideLossCountNumericUpDown5);

                divideLossRateNumericUpDown1.Value = (decimal)double.Parse(configModel.divideLossRateNumericUpDown1);
                divideLossRateNumericUpDown2.Value = (decimal)double.Parse(configModel.divideLossRateNumericUpDown2);
                divideLossRateNumericUpDown3.Value = (decimal)double.Parse(configModel.divideLossRateNumericUpDown3);
                divideLossRateNumericUpDown4.Value = (decimal)double.Parse(configModel.divideLossRateNumericUpDown4);
                divideLossRateNumericUpDown5.Value = (decimal)double.Parse(configModel.divideLossRateNumericUpDown5);

                divideLossRadioButton1.Checked = Convert.ToBoolean(configModel.divideLossRadioButton1);
                divideLossRadioButton2.Checked = Convert.ToBoolean(configModel.divideLossRadioButton2);

                divideRadioButton1.Checked = Convert.ToBoolean(configModel.divideRadioButton1);
                divideRadioButton2.Checked = Convert.ToBoolean(configModel.divideRadioButton2);

                divideLossAmountNumericUpDown1.Value = (decimal)double.Parse(configModel.divideLossAmountNumericUpDown1);
                divideLossAmountNumericUpDown2.Value = (decimal)double.Parse(configModel.divideLossAmountNumericUpDown2);
                divideLossAmountNumericUpDown3.Value = (decimal)double.Parse(configModel.divideLossAmountNumericUpDown3);
                divideLossAmountNumericUpDown4.Value = (decimal)double.Parse(configModel.divideLossAmountNumericUpDown4);
                divideLossAmountNumericUpDown5.Value = (decimal)double.Parse(configModel.divideLossAmountNumericUpDown5);

                allSellNumericUpDown.Value = (decimal)double.Parse(configModel.allSellNumericUpDown);

                fireCheckBox.Checked = Convert.ToBoolean(configModel.fireCheckBox);

                fireRadioButton1.Checked = Convert.ToBoolean(configModel.fireRadioButton1);
                fireRadioButton2.Checked = Convert.ToBoolean(configModel.fireRadioButton2);

                fireCheckBox1.Checked = Convert.ToBoolean(configModel.fireCheckBox1);
                fireCheckBox2.Checked = Convert.ToBoolean(configModel.fireCheckBox2);
                fireCheckBox3.Checked = Convert.ToBoolean(configModel.fireCheckBox3);
                fireCheckBox4.Checked = Convert.ToBoolean(configModel.fireCheckBox4);
                fireCheckBox5.Checked = Convert.ToBoolean(configModel.fireCheckBox5);

                fireCountNumericUpDown1.Value = (decimal)double.Parse(configModel.fireCountNumericUpDown1);
                fireCountNumericUpDown2.Value = (decimal)double.Parse(configModel.fireCountNumericUpDown2);
                fireCountNumericUpDown3.Value = (decimal)double.Parse(configModel.fireCountNumericUpDown3);
                fireCountNumericUpDown4.Value = (decimal)double.Parse(configModel.fireCountNumericUpDown4);
                fireCountNumericUpDown5.Value = (decimal)double.Parse(configModel.fireCountNumericUpDown5);

                fireRateNumericUpDown1.Value = (decimal)double.Parse(configModel.fireRateNumericUpDown1);
                fireRateNumericUpDown2.Value = (decimal)double.Parse(configModel.fireRateNumericUpDown2);
                fireRateNumericUpDown3.Value = (decimal)double.Parse(configModel.fireRateNumericUpDown3);
                fireRateNumericUpDown4.Value = (decimal)double.Parse(configModel.fireRateNumericUpDown4);
                fireRateNumericUpDown5.Value = (decimal)double.Parse(configModel.fireRateNumericUpDown5);

                firePercentNumericUpDown1.Value = (decimal)double.Parse(configModel.firePercentNumericUpDown1);
                firePercentNumericUpDown2.Value = (decimal)double.Parse(configModel.firePercentNumericUpDown2);
                firePercentNumericUpDown3.Value = (decimal)double.Parse(configModel.firePercentNumericUpDown3);
                firePercentNumericUpDown4.Value = (decimal)double.Parse(configModel.firePercentNumericUpDown4);
                firePercentNumericUpDown5.Value = (decimal)double.Parse(configModel.firePercentNumericUpDown5);

                tradingviewCheckBox.Checked = Convert.ToBoolean(configModel.tradingviewCheckBox);

                tradingviewRadioButton1.Checked = Convert.ToBoolean(configModel.tradingviewRadioButton1);
                tradingviewRadioButton2.Checked = Convert.ToBoolean(configModel.tradingviewRadioButton2);

                tradingviewPercentNumericUpDown.Value = (decimal)double.Parse(configModel.tradingviewPercentNumericUpDown);
                tradingviewCountNumericUpDown.Value = (decimal)double.Parse(configModel.tradingviewCountNumericUpDown);

                tradingviewMaxCheckBox.Checked = Convert.ToBoolean(configModel.tradingviewMaxCheckBox);
                tradingviewMaxNumericUpDown.Value = (decimal)double.Parse(configModel.tradingviewMaxNumericUpDown);
                tradingviewMaxCountCheckBox.Checked = Convert.ToBoolean(configModel.tradingviewMaxCountCheckBox);
                tradingviewMaxCountNumericUpDown.Value = (decimal)double.Parse(configModel.tradingviewMaxCountNumericUpDown);

                autoBuyAllCheckBox.Checked = Convert.ToBoolean(configModel.autoBuyAllCheckBox);
                autoSellAllCheckBox.Checked = Convert.ToBoolean(configModel.autoSellAllCheckBox);


                // Called after the plain controls are filled, with the same model instance, so its
                // settings are applied before the panel enable/disable pass at the end.
                loadTradingViewConfig(configModel);


                // 승인키
                if (!string.IsNullOrEmpty(configModel.approveKeyTextBox))
                    _approveKeyValue = configModel.isEncrypted
                        ? CommonFunction.DecryptField(configModel.approveKeyTextBox)
                        : configModel.approveKeyTextBox;
                // If the config has no approval key, _approveKeyValue is not reassigned and keeps
                // whatever it held before. The mask keeps the first 3 characters visible.
                ApplyKeyMask(approveKeyTextBox, btnViewApproveKey, _approveKeyValue, false, showStart: 3);

                // apiKey / secretKey
                _apiKeyValue = configModel.isEncrypted && !string.IsNullOrEmpty(configModel.apiKeyTextBox)
                    ? CommonFunction.DecryptField(configModel.apiKeyTextBox)
                    : (configModel.apiKeyTextBox ?? "");
                // Same decrypt-or-raw rule as the messaging fields: null becomes "", and
                // decryption runs only on non-empty text when isEncrypted is set.
                _secretKeyValue = configModel.isEncrypted && !string.IsNullOrEmpty(configModel.secretKeyTextBox)
                    ? CommonFunction.DecryptField(configModel.secretKeyTextBox)
                    : (configModel.secretKeyTextBox ?? "");
                // The API key shows its first 8 characters. The secret key asks GetMaskedValue for
                // no visible characters at either end.
                ApplyKeyMask(apiKeyTextBox, btnViewApiKey, _apiKeyValue, false, showStart: 8, showEnd: 0);
                ApplyKeyMask(secretKeyTextBox, btnViewSecretKey, _secretKeyValue, false, showStart: 0, showEnd: 0);

                // 기능 사용 체크에 따라 패널 -> 활성/비활성화 >> configModel 로드 후 최종 1회만 실행
                setAllDisplay();
            }
        }

        /// <summary>
        /// Delegates straight to startCondition; the button itself holds no state.
        /// </summary>
        private void startButton_Click(object sender, EventArgs e)
        {
            startCondition();
        }

        /// <summary>
        /// Delegates straight to stopCondition.
        /// </summary>
        private void stopButton_Click(object sender, EventArgs e)
        {
            stopCondition();
        }

        /// <summary>
        /// Time of the last code-list request, used by ensureCodeList as a one-minute throttle.
        /// Starting at MinValue lets the first retry pass the time check.
        /// </summary>
        private DateTime lastCodeListRequestTime = DateTime.MinValue;

        /// <summary>
        /// Clears the shared code list and asks for each market's codes. Each reply is delivered to
        /// OnCodeListLoaded, which appends that market's items, so the list fills up batch by batch
        /// rather than at once.
        /// </summary>
        private void getCodeListByMarket()
        {
            // 로그인 전에는 조회 불가
            if (!Common.isLogin) return;

            // Stamped before the requests go out, so even a request that never answers blocks
            // retries from ensureCodeList for a minute.
            lastCodeListRequestTime = DateTime.Now;

            // A fresh list drops entries from any earlier load, so markets reported twice across
            // calls are not doubled.
            Common.itemInfoList = new System.Collections.Generic.List<ItemInfo>();

            // 이벤트 구독
            Common.openApi.OnCodeListLoaded -= OnCodeListLoaded;
            // Removing before adding keeps exactly one subscription of this handler, even when
            // this method runs again after a login or a retry.
            Common.openApi.OnCodeListLoaded += OnCodeListLoaded;

            // The first market string below goes out while the earlier one may still be loading;
            // the handler tells batches apart by e.Market, not by call order.
            openApi.GetCodeListByMarket("0");    // KOSPI
            openApi.GetCodeListByMarket("10");   // KOSDAQ
            openApi.GetCodeListByMarket("8");    // ETF
            openApi.GetCodeListByMarket("60");   // ETN
            openApi.GetCodeListByMarket("70");
            openApi.GetCodeListByMarket("3");    // ELW
        }

        /// <summary>
        /// Appends one market's batch to Common.itemInfoList and logs the batch size and the
        /// running total.
        /// </summary>
        private void OnCodeListLoaded(object sender, KiwoomCodeListLoadedArgs e)
        {
            // Recreates the list if it was never set, so a reply arriving before
            // getCodeListByMarket ran still has somewhere to go.
            if (Common.itemInfoList == null)
                Common.itemInfoList = new System.Collections.Generic.List<ItemInfo>();

            // A null event or item list is ignored without logging, and the list stays as it was.
            if (e == null || e.Items == null) return;

            foreach (var item in e.Items)
            {
                // 이미 같은 코드가 등록되어 있으면 중복 등록 방지
                if ((e.Market == "ETF" || e.Market == "ETN" || e.Market == "ELW"))
                {
                    // For ETF, ETN and ELW batches, an existing entry with the same code is
                    // replaced so the item ends up tagged with that market. For example, a code
                    // first added under another market and then reported as "ETF" is removed and
                    // re-added with "ETF". Find returns only the first match, so one entry is
                    // removed per item.
                    var exist = Common.itemInfoList.Find(o => o.itemCode == item.Code);
                    if (exist != null)
                        Common.itemInfoList.Remove(exist);
                }

                Common.itemInfoList.Add(new ItemInfo(item.Code, item.Name, e.Market));
            }

            // The log shows this batch's count and the whole list's size, so after all markets
            // arrive the last line gives the total.
            CommonFunction.WriteMessage(messagTextBox, "[종목정보][" + e.Market + "][" + e.Items.Count + " 종목][전체 " + Common.itemInfoList.Count + "]");
        }

        // 종목정보 비어있을 때 재조회 트리거
        private void ensureCodeList()
        {
            // Does nothing while the list has any items; a retry is made only when the list is
            // null or empty.
            if (Common.itemInfoList != null && Common.itemInfoList.Count > 0) return;
            // Requests need a logged-in session, and getCodeListByMarket would return early
            // anyway.
            if (!Common.isLogin) return;
            // 너무 자주 호출되지 않도록 최소 1분 간격
            if (DateTime.Now < lastCodeListRequestTime.AddMinutes(1)) return;

            // The log line explains the retry: while the list is empty, prices for ETF/ETN can be
            // rounded by the stock rules.
            CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messagTextBox, "[종목정보] 종목목록이 비어있어 다시 조회합니다.(ETF/ETN 호가가 주식기준으로 계산될 수 있음)");
            // This call resets lastCodeListRequestTime, so the next retry waits at least another
            // minute.
            getCodeListByMarket();
        }

        // hogaPrice 엔진에서 호가전용 보정 적용
        private int getLimitOrderPrice(string stockCode, int nowPrice, int hogaDiff)
        {
            // 종목정보가 비었으면 재조회 시도 (로그인 상태일 때만)
            ensureCodeList();

            // The hogaPrice engine moves nowPrice by hogaDiff steps for stockCode's market. The
            // result is truncated to int.
            int price = (int)hogaPrice.getHogaPrice(nowPrice, hogaDiff, stockCode);

            // Zero or negative prices skip validation and go straight back, so callers must check
            // for them.
            if (price <= 0) return price;

            // An invalid price is replaced by normalizeHoga's value and the change is logged. For
            // example 12345 becomes whatever the engine returns, shown as "12,345 -> …" since N0
            // adds thousands separators.
            if (!hogaPrice.isValidHoga(price, stockCode))
            {
                int normalized = (int)hogaPrice.normalizeHoga(price, stockCode);
                CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messagTextBox,
                    "[호가보정][" + stockCode + "][" + hogaPrice.getMarket(stockCode) + "]" +
                    "[" + string.Format("{0:N0}", price) + " -> " + string.Format("{0:N0}", normalized) + "]");
                price = normalized;
            }

            return price;
        }
        /// <summary>
        /// Handles the connect result on the UI thread, since it updates labels, buttons and shows
        /// a dialog.
        /// </summary>
        private void OnEventConnect(object sender, KiwoomEventConnectArgs e)
        {
            if (this.InvokeRequired)
            {
                // Invoke blocks until the re-entered call finishes on the UI thread, so the rest
                // of this method runs only there.
                this.Invoke((Action)(() => OnEventConnect(sender, e)));
            }
            else
            {
                // Zero means success; any other code goes to the failure branch with its message.
                if (e.ReturnCode == 0)
                {
                    // Must be set before getCodeListByMarket and ensureCodeList run, because both
                    // return early while it is false.
                    Common.isLogin = true;

                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");

                    CommonFunction.WriteMessage(messagTextBox, "키움 계좌에 로그인되었습니다.");

                    sendTelegramMessage("키움 계좌에 로그인되었습니다.");

                    // ACCLIST is shown as returned, without splitting it into separate accounts.
                    string accName = Common.openApi.GetLoginInfo("USER_NAME");
                    string userAccount = Common.openApi.GetLoginInfo("ACCLIST");

                    accountLabel.Text = userAccount;

                    CommonFunction.WriteMessage(messagTextBox, "계좌번호를 가져왔습니다.");

                    nameLabel.Text = accName + "키움 로그인 되었습니다.";

                    // Account, unfilled orders and today's realized profit are requested before
                    // the code list. All four follow the same login success.
                    requestAccount();
                    requestUnfilledOrders();
                    requestTodayRealizedProfit();

                    getCodeListByMarket();

                    // Disabled only on success; the failure branch re-enables it so the user can
                    // retry.
                    loginButton.Enabled = false;
                }
                else
                {
                    Common.isLogin = false;

                    // Falls back to a fixed message when the server sends none. The text shown is
                    // "[code] message", with the numeric return code first.
                    string errorMessage = !string.IsNullOrEmpty(e.ReturnMsg)
                        ? e.ReturnMsg : "키움 로그인 중 오류가 발생하였습니다.";
                    string resultMessage = "[" + e.ReturnCode.ToString() + "] " + errorMessage;
                    CommonFunction.WriteMessage(messagTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messagTextBox, "로그인 실패 : " + resultMessage);
                    // The CenterWinDialog wrapper is disposed when the box closes.
                    using (new CenterWinDialog(this))
                    {
                        MessageBox.Show(resultMessage, "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    loginButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Delegates to loginExchange; the result comes back later through OnEventConnect.
        /// </summary>
        private void loginButton_Click(object sender, EventArgs e)
        {
            loginExchange();
        }

        // 키 값 표시: visible이거나 값이 없으면 편집 가능 상태로 원문(또는 빈칸) 표시,
        // 그 외에는 GetMaskedValue로 [앞][••••••][뒤] 마스킹 후 읽기전용으로 표시
        private void ApplyKeyMask(TextBox tb, Button btn, string value, bool visible, int showStart = 0, int showEnd = 0)
        {
            // An empty value always takes this branch, even with visible false, so a missing key
            // leaves an editable blank box rather than a masked one.
            if (visible || string.IsNullOrEmpty(value))
            {
                tb.ReadOnly = false;
                // In the hidden case the value is empty here, so blank text is shown.
                tb.Text = visible ? value : "";
                tb.ForeColor = SystemColors.WindowText;
                btn.Text = "숨기기";
            }
            else
            {
                // The masked text is read-only so it cannot be edited as if it were the key; the
                // real value lives only in the caller's field such as _apiKeyValue.
                tb.ReadOnly = true;
                tb.Text = CommonFunction.GetMaskedValue(value, showStart, showEnd);
                tb.ForeColor = Color.Gray;
                // The button caption shows the action the next click offers: "보기" while masked,
                // "숨기기" while shown.
                btn.Text = "보기";
            }
        }
    }
}
