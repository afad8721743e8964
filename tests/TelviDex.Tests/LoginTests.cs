/*
 * Drives the main form through the broker login three ways: a full login behind the licence,
 * checked by the connection label and the condition combo boxes; a wrong secret key, fed a connect
 * success straight into the signal socket handler; and the login button, first with no keys, then
 * with keys and a licence the signal server refuses.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TelviDex.Tests
{
    public class LoginTests
    {
        // J3: behind the licence, the broker login brings the account, the status and the condition list.
        [Fact]
        public void LoginBehindTheLicenceLoadsAccountAndConditions()
        {
            using (var main = new Main())
            {
                main.LoginBehindLicence();
                Assert.Equal("키움 연결됨", Ui.Run(() => main.Get<StatusStrip>("statusStrip1").Items["connectionStatusLabel"].Text));
                foreach (string combo in new[] { "buyConditionComboBox", "buyConditionComboBox7", "sellConditionComboBox3" })
                {
                    // The leading blank item lets each combo box show no condition.
                    Assert.Equal(new[] { "", "거래량급증", "신고가", "눌림목" }, Ui.Run(() => main.Get<ComboBox>(combo).Items.Cast<object>().Select(i => i.ToString()).ToArray()));
                }
            }
        }

        [Fact]
        public void WrongSecretKeyShowsTheBrokersCodeAndMessage()
        {
            using (var main = new Main())
            {
                main.EnterKeys(secretKey: "WRONG-SECRET");
                // Posted, as the handler may wait on the message box it opens.
                Ui.Post(() => main.Form.Ws_OnMessageTradingView("{\"type\":\"CONNECT_SUCCESS\"}"));
                string box = Ui.WaitForMessageBox("[");
                // Matches, for example, "[8005] x": a bracketed positive code without a leading
                // zero, then a message; "[0] x" would fail.
                Assert.Matches(@"\[[1-9]\d*\] \S", box);
                Assert.Equal("", main.Get<Label>("accountLabel").Text);
            }
        }

        // J3 before the gate: missing keys are refused; with keys the signal server is asked and refuses the licence.
        [Fact]
        public void LoginButtonNeedsKeysAndMeetsTheSignalServersRefusal()
        {
            using (var main = new Main())
            {
                main.Click("loginButton");
                // No keys were entered yet, so this refusal comes before any server call.
                Ui.WaitForMessageBox("'API KEY'를 입력 하셔야 합니다.");

                Ui.Run(() => main.Get<TextBox>("approveKeyTextBox").Text = "SOME-LICENCE-KEY");
                main.EnterKeys();
                main.Click("loginButton");
                Ui.WaitFor(() => main.Log.Contains("인증키가 유효하지 않습니다"), "the signal server's refusal");
                Assert.False(Common.isLogin);
                Assert.Equal("망고 인증실패", main.Get<ToolStripStatusLabel>("mangoStatusLabel").Text);
            }
        }
    }
}
