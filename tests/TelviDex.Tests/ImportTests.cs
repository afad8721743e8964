using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelviDex.Tests
{
    public class ImportTests
    {
        // J6: 설정 가져오기 merges an older condition edition's and an older TV edition's settings and orders,
        // keeps .bak copies and updates the holdings grid.
        [Fact]
        public void ImportMergesBothOlderProgramsIntoSettingsAndOrders()
        {
            string root = Path.Combine(Path.GetTempPath(), "telvidex-import");
            if (Directory.Exists(root)) Directory.Delete(root, true);
            using (var main = new Main())
            {
                main.LoginBehindLicence();
                Stub.Control("holding?code=005930&qty=10&price=70000");
                main.Click("requestButton");
                Ui.WaitFor(() => main.Get<DataGridView>("stockDataGridView").RowCount == 1, "the holding");

                // Condition edition: plain values (no isEncrypted flag), a blank one that must not overwrite, a key this program lacks;
                // its order counts 트레이딩뷰매수횟수 where this one has 조건식매수횟수.
                string condDir = Path.Combine(root, "ValraNexKiwoomCond");
                Write(condDir, new JObject { ["takeProfitNumericUpDown"] = 7.5, ["stopLossCheckBox"] = true, ["apiKeyTextBox"] = "COND-APP-KEY", ["optionBuyComboBox"] = "", ["oldOnlySetting"] = 1 },
                    new JArray(new JObject { ["계좌"] = "5012345678", ["종목코드"] = "005930", ["구분"] = "분할매수", ["목표수익율"] = "3.5", ["트레이딩뷰매수횟수"] = "2", ["매도제외"] = "True" }));
                // TV edition, Profile_1: keys encrypted under its salt on another PC, its TradingView settings under their old names.
                string tvDir = Path.Combine(root, "ValraNexKiwoom");
                Write(tvDir, new JObject { ["isEncrypted"] = true, ["tradingviewCheckBox"] = true, ["reBuyCheckBox"] = true, ["secretKeyTextBox"] = Encrypt("TV-SECRET", "ValraNexKiwoom", "ANOTHER-PC") },
                    new JArray(new JObject { ["계좌"] = "5012345678", ["종목코드"] = "000660", ["구분"] = "트레일링" }));

                Ui.Post(() => main.Get<MenuStrip>("menuStrip1").Items["importConfigMenuItem"].PerformClick());
                Ui.WaitFor(() => Application.OpenForms.OfType<ImportConfigForm>().Any(), "the import form");
                var form = Ui.Run(() => Application.OpenForms.OfType<ImportConfigForm>().Single());

                Ui.Run(() => Child<TextBox>(form, "condPathTextBox").Text = condDir);
                Ui.Post(() => Child<Button>(form, "importCondButton").PerformClick());
                PressFolderDialogOk();
                Assert.Contains(Path.Combine(condDir, "Profile_1"), AnswerYes());
                string condResult = Ui.WaitForMessageBox("설정을 가져왔습니다.");
                Assert.Contains("- 설정 : 3개 항목", condResult);
                Assert.Contains("- 잔고설정 : 신규 0종목 / 갱신 1종목", condResult);

                Ui.Run(() => Child<TextBox>(form, "tvPathTextBox").Text = tvDir);
                Assert.Equal("설정파일 있음", Ui.Run(() => Child<Label>(form, "tvProfileInfoLabel").Text));
                Ui.Post(() => Child<Button>(form, "importTvButton").PerformClick());
                AnswerYes();
                string tvResult = Ui.WaitForMessageBox("설정을 가져왔습니다.");
                Assert.Contains("- 설정 : 2개 항목", tvResult);
                Assert.Contains("- secretKeyTextBox", tvResult);
                Ui.Run(() => Child<Button>(form, "closeButton").PerformClick());

                // Settings: merged into the file and the controls; the blank value and the old-only key are left out.
                JObject config = JObject.Parse(File.ReadAllText(Constants.CONFIG_FILE_PATH));
                Assert.Equal(7.5m, (decimal)config["takeProfitNumericUpDown"]);
                Assert.Equal("COND-APP-KEY", CommonFunction.DecryptField((string)config["apiKeyTextBox"]));
                Assert.Equal("STUB-SECRETKEY-0001", CommonFunction.DecryptField((string)config["secretKeyTextBox"]));
                Assert.Null(config["oldOnlySetting"]);
                Assert.Equal("00:지정가", (string)config["optionBuyComboBox"]);
                Assert.Equal("7.5|True|True|True|COND-APP***", Ui.Run(() => string.Join("|",
                    main.Get<NumericUpDown>("takeProfitNumericUpDown").Value, main.Get<CheckBox>("stopLossCheckBox").Checked,
                    main.Get<CheckBox>("tvDivideCheckBox").Checked, main.Get<CheckBox>("tvReBuyCheckBox").Checked, main.Get<TextBox>("apiKeyTextBox").Text)));

                // Backups of the files as they were before the last import.
                Assert.Equal(7.5m, (decimal)JObject.Parse(File.ReadAllText(Constants.CONFIG_FILE_PATH + ".bak"))["takeProfitNumericUpDown"]);
                Assert.DoesNotContain("000660", File.ReadAllText(Constants.ORDER_FILE_PATH + ".bak"));

                // Orders: both in the orders file, the held one shown in the grid.
                JArray orders = JArray.Parse(File.ReadAllText(Constants.ORDER_FILE_PATH));
                Assert.Equal(new[] { "005930", "000660" }, orders.Select(o => (string)o["종목코드"]).ToArray());
                Assert.Equal("분할매수|3.5|2|True", Ui.Run(() =>
                {
                    var grid = main.Get<DataGridView>("stockDataGridView");
                    return string.Join("|", grid["잔고_구분", 0].Value, grid["잔고_목표수익율", 0].Value, grid["잔고_조건식매수횟수", 0].Value, grid["잔고_매도제외", 0].Value);
                }));
            }
        }

        // J6: while auto trading runs the menu item is off and its handler refuses.
        [Fact]
        public void ImportIsRefusedWhileTrading()
        {
            using (var main = new Main())
            {
                // The trading state 자동매매 시작 sets (the signal stand-in would end it again at once).
                Ui.Run(() => typeof(MainForm).GetProperty("isTrading", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(main.Form, true));
                Assert.False(Ui.Run(() => main.Get<MenuStrip>("menuStrip1").Items["importConfigMenuItem"].Enabled));
                Ui.Post(() => main.Call("ImportConfigMenuItem_Click", main.Form, EventArgs.Empty));
                Ui.WaitForMessageBox("자동매매 실행중에는 설정을 가져올 수 없습니다.");
                Assert.False(Ui.Run(() => Application.OpenForms.OfType<ImportConfigForm>().Any()));
            }
        }

        // An older program's Profile_1 folder with its two files.
        private static void Write(string installDir, JObject config, JArray orders)
        {
            string profile = Directory.CreateDirectory(Path.Combine(installDir, "Profile_1")).FullName;
            File.WriteAllText(Path.Combine(profile, "configInfo.json"), config.ToString(), Encoding.UTF8);
            File.WriteAllText(Path.Combine(profile, "orderList.json"), orders.ToString(), Encoding.UTF8);
        }

        // As ImportConfigForm documents the older programs' fields: AES, key and IV from PBKDF2(machine id, salt, 1000), Base64.
        private static string Encrypt(string plain, string salt, string machineId)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(machineId, Encoding.UTF8.GetBytes(salt), 1000))
            using (var aes = Aes.Create())
            {
                aes.Key = pbkdf2.GetBytes(32);
                aes.IV = pbkdf2.GetBytes(16);
                byte[] bytes = Encoding.UTF8.GetBytes(plain);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        private static T Child<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        // The folder dialog (Mono's CommonDialog form) opens on the install folder's Profile_1; the user presses OK.
        private static void PressFolderDialogOk()
        {
            Func<Form> dialog = () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm");
            Ui.WaitFor(() => dialog() != null, "the folder dialog");
            Ui.Run(() => dialog().Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick());
        }

        // Answers 예 to the confirmation box and gives its text.
        private static string AnswerYes()
        {
            Ui.WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm"), "the confirmation");
            return Ui.Run(() =>
            {
                Form box = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "MessageBoxForm");
                string text = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box) as string;
                box.DialogResult = DialogResult.Yes;
                box.Close();
                return text;
            });
        }
    }
}
