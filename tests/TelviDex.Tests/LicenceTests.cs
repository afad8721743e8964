/*
 * Counts the stub server's getApproveKeyDetail events around two clicks of the licence check
 * button, to show that an empty key sends nothing and a typed key sends one request.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TelviDex.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// Matches on each event's whole JSON text, so any event mentioning the name counts.
        /// </summary>
        private static int DetailRequests() => Stub.State()["events"].Count(e => e.ToString().Contains("getApproveKeyDetail"));

        // J2: 인증키 확인 sends the key to the licence server and shows its refusal; an empty key sends nothing.
        [Fact]
        public void CheckShowsTheRefusalAndSendsNoEmptyKey()
        {
            using (var main = new Main())
            {
                // Taken after construction, since the form's first licence check may already have
                // reached the server.
                int before = DetailRequests();
                main.Click("approveCheckButton");
                Ui.WaitForMessageBox("먼저 인증키를 입력 하시기 바랍니다.");
                Assert.Equal(before, DetailRequests());

                Ui.Run(() => main.Get<TextBox>("approveKeyTextBox").Text = "SOME-LICENCE-KEY");
                main.Click("approveCheckButton");
                Ui.WaitForMessageBox("유효하지 않은 인증키입니다.");
                Assert.Equal(before + 1, DetailRequests());
                Assert.Contains("유효하지 않은 인증키입니다.", main.Log);
            }
        }
    }
}
