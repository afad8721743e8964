/*
 * Starts the program through its entry point with the argument "3" and checks the window it opens.
 * Profile_3 is deleted first, so its existence afterwards shows that the program created it. The
 * entry point is posted to the UI thread without waiting, and the test then finds the form in
 * Application.OpenForms. It reads the title, the log, the tabs and the grid columns through
 * reflection on the UI thread. It then waits for the first idle's licence and version checks. The
 * finally block clears message boxes and closes the form even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TelviDex.Tests
{
    public class StartTests
    {
        // J1: Program.Main opens the main window for the profile given as its argument.
        [Fact]
        public void MainOpensTheWindowOfTheProfile()
        {
            Stub.Url.ToString();
            Ui.Run(() => Common.openApi = new KiwoomApiAdapter());
            string profileDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profile_3");
            if (Directory.Exists(profileDir)) Directory.Delete(profileDir, true);

            // Post does not wait, because the entry point keeps running after it opens the form.
            Ui.Post(() => typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "3" } }));
            MainForm form = null;
            // form is assigned inside the condition, so it holds the window once the wait ends.
            Ui.WaitFor(() => (form = Application.OpenForms.OfType<MainForm>().FirstOrDefault()) != null, "the main form");

            try
            {
                // Wraps Ui.Run so that each read of form state happens on the UI thread.
                Func<Func<string>, string> onForm = f => Ui.Run(f);
                Assert.StartsWith("pelnevex-키움-플러스 [계정 3]", onForm(() => form.Text));
                Assert.True(Directory.Exists(profileDir));
                string log = onForm(() => ((RichTextBox)Main.Field("messagTextBox").GetValue(form)).Text);
                Assert.Contains("자동매매 프로그램이 실행되었습니다.", log);
                Assert.Contains("4. '자동매매 시작' 버튼을 클릭합니다.", log);

                string pages = onForm(() => string.Join(",", ((TabControl)Main.Field("tabControl1").GetValue(form)).TabPages.Cast<TabPage>().Select(p => p.Text)));
                Assert.Equal(3, pages.Split(',').Length);
                string columns = onForm(() => string.Join(",", ((DataGridView)Main.Field("stockDataGridView").GetValue(form)).Columns.Cast<DataGridViewColumn>().Take(5).Select(c => c.Name)));
                Assert.StartsWith("잔고_", columns);

                // The first idle runs the licence check (no key yet: a warning) and the version check against the server setting.
                Ui.WaitFor(() => ((Button)Main.Field("updateButton").GetValue(form)).Text.Contains("★"), "the version check's notice");
                Assert.Contains("먼저 인증키 등록을 하시기 바랍니다.", onForm(() => ((RichTextBox)Main.Field("messagTextBox").GetValue(form)).Text));
            }
            finally
            {
                // Message boxes are cleared before the form is closed.
                Ui.TakeMessageBoxes();
                Ui.Run(() => form.Close());
            }
        }
    }
}
