/*
 * Tests that the settings controls are written to configInfo.json in the profile directory and
 * read back from it. The first test sets one control of each kind through the Set helper and
 * saves. It checks the file's values, the encrypted API key and the masked key in the box. It then
 * changes everything, types over the key and loads, expecting the saved state back. The second
 * test saves a value in profile 1, checks that profile 2 neither sees nor overwrites it, and
 * reopens profile 1 to read the value back.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelviDex.Tests
{
    public class SettingsTests
    {
        // J5: 설정저장 writes each kind of setting to Profile_1/configInfo.json (keys masked in the boxes); 설정불러오기 brings them back.
        [Fact]
        public void SaveThenLoadBringsBackEveryKindOfSetting()
        {
            using (var main = new Main())
            {
                // The box is set to the opposite of its starting state, so the saved value differs
                // from the default whichever way that default lies.
                bool stopLoss = Ui.Run(() => !main.Get<CheckBox>("stopLossCheckBox").Checked);
                // Combo index 1 is saved as "03:시장가". Only the picker's time part counts: 14:35 is
                // written as "14:35", and the 2010 date is ignored.
                Set(main, 7.5m, stopLoss, amountRadio: true, comboIndex: 1, new DateTime(2010, 1, 1, 14, 35, 0));
                Ui.Run(() => main.Get<TextBox>("apiKeyTextBox").Text = "MY-APP-KEY-1234");
                main.Click("saveButton");

                JObject file = JObject.Parse(File.ReadAllText(Path.Combine(Constants.ProfileDir, "configInfo.json")));
                Assert.Equal(7.5m, (decimal)file["takeProfitNumericUpDown"]);
                Assert.Equal(stopLoss, (bool)file["stopLossCheckBox"]);
                Assert.True((bool)file["divideRadioButton2"]);
                Assert.Equal("03:시장가", (string)file["optionBuyComboBox"]);
                Assert.Equal("14:35", (string)file["allSellDateTimePicker"]);
                // The file holds the key encrypted; DecryptField has to give back exactly the
                // typed text.
                Assert.Equal("MY-APP-KEY-1234", CommonFunction.DecryptField((string)file["apiKeyTextBox"]));
                // After saving, the box shows only the key's first eight characters followed by
                // "***".
                Assert.Equal("MY-APP-K***", Ui.Run(() => main.Get<TextBox>("apiKeyTextBox").Text));

                // Changed again, the key typed over after 보기, then 설정불러오기.
                Set(main, 2m, !stopLoss, amountRadio: false, comboIndex: 0, new DateTime(2010, 1, 1, 9, 10, 0));
                // After 보기 the key is typed over, so the load below must bring back the saved
                // masked key, not the new text.
                main.Click("btnViewApiKey");
                Ui.Run(() => main.Get<TextBox>("apiKeyTextBox").Text = "OTHER-KEY");
                main.Click("loadButton");

                // The expected order is take profit, stop loss, radio 2 True, radio 1 False, combo
                // text, time, masked key, and a read-only key box.
                Assert.Equal("7.5|" + stopLoss + "|True|False|03:시장가|14:35|MY-APP-K***|True", Ui.Run(() => string.Join("|",
                    main.Get<NumericUpDown>("takeProfitNumericUpDown").Value, main.Get<CheckBox>("stopLossCheckBox").Checked,
                    main.Get<RadioButton>("divideRadioButton2").Checked, main.Get<RadioButton>("divideRadioButton1").Checked,
                    main.Get<ComboBox>("optionBuyComboBox").Text, main.Get<DateTimePicker>("allSellDateTimePicker").Text,
                    main.Get<TextBox>("apiKeyTextBox").Text, main.Get<TextBox>("apiKeyTextBox").ReadOnly)));
            }
        }

        // J5: a second profile keeps its own file; the first profile's settings stay as saved.
        [Fact]
        public void EachProfileKeepsItsOwnFile()
        {
            using (var main = new Main())
            {
                Ui.Run(() => main.Get<NumericUpDown>("takeProfitNumericUpDown").Value = 7.5m);
                main.Click("saveButton");
            }
            using (var main = new Main(profile: 2))
            {
                // A fresh profile 2 must not pick up the 7.5 saved by profile 1.
                Assert.NotEqual(7.5m, Ui.Run(() => main.Get<NumericUpDown>("takeProfitNumericUpDown").Value));
                Ui.Run(() => main.Get<NumericUpDown>("takeProfitNumericUpDown").Value = 3.3m);
                main.Click("saveButton");
                // ProfileDir follows the profile opened last, so the file read next belongs to
                // profile 2.
                Assert.EndsWith("Profile_2", Constants.ProfileDir);
                Assert.Equal(3.3m, (decimal)JObject.Parse(File.ReadAllText(Path.Combine(Constants.ProfileDir, "configInfo.json")))["takeProfitNumericUpDown"]);
            }
            // clean: false keeps the files from the runs above, so profile 1 loads what it saved.
            using (var main = new Main(profile: 1, clean: false))
            {
                Assert.Equal(7.5m, Ui.Run(() => main.Get<NumericUpDown>("takeProfitNumericUpDown").Value));
            }
        }

        /// <summary>
        /// All five controls are set in one UI-thread call, so one call covers a whole round of
        /// changes.
        /// </summary>
        private static void Set(Main main, decimal takeProfit, bool stopLoss, bool amountRadio, int comboIndex, DateTime allSellTime) => Ui.Run(() =>
        {
            main.Get<NumericUpDown>("takeProfitNumericUpDown").Value = takeProfit;
            main.Get<CheckBox>("stopLossCheckBox").Checked = stopLoss;
            main.Get<RadioButton>(amountRadio ? "divideRadioButton2" : "divideRadioButton1").Checked = true;
            main.Get<ComboBox>("optionBuyComboBox").SelectedIndex = comboIndex;
            main.Get<DateTimePicker>("allSellDateTimePicker").Value = allSellTime;
        });
    }
}
