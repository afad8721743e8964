/*
 * Checks that, with the Telegram box checked and a token and chat id filled in, the login notice
 * reaches that chat id and every post recorded for it has tokenOk set.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TelviDex.Tests
{
    public class TelegramTests
    {
        // J13: with the box, token and chat id set, each notice reaches the Telegram setting's address.
        [Fact]
        public void NoticeIsPostedToTelegram()
        {
            using (var main = new Main())
            {
                // These are set before LoginBehindLicence, so the login notice itself is sent with
                // them.
                Ui.Run(() =>
                {
                    main.Get<CheckBox>("telegramCheckBox").Checked = true;
                    main.Get<TextBox>("telegramTokenTextBox").Text = "123456789:STUB-TELEGRAM-TOKEN";
                    main.Get<TextBox>("telegramChatIdTextBox").Text = "4242";
                });
                main.LoginBehindLicence();
                // Until polls the stub, because the post may land after the login call returns.
                Ui.Until(() => Stub.State()["telegram"].Any(t => (string)t["chat_id"] == "4242" && ((string)t["text"]).Contains("키움 계좌에 로그인되었습니다.")), "the login notice");
                Assert.True(Stub.State()["telegram"].Where(t => (string)t["chat_id"] == "4242").All(t => (bool)t["tokenOk"]));
            }
        }
    }
}
