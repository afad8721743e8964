using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TelviDex.Tests
{
    public class MenuTests
    {
        // J14: the 업데이트 button and the 업데이트 menu item open UpdateForm, which shows the current version and the
        // licence server setting's answer: latest version, message and address.
        [Fact]
        public void UpdateButtonAndMenuItemShowTheServersVersionAnswer()
        {
            using (var main = new Main())
            {
                foreach (Action click in new Action[] { () => main.Get<Button>("updateButton").PerformClick(), () => main.Get<ToolStripMenuItem>("업데이트ToolStripMenuItem").PerformClick() })
                {
                    // ShowDialog blocks until the form closes, so the click is posted.
                    Ui.Post(click);
                    Ui.WaitFor(() => Text(UpdateForm(), "latestVersionLabel").StartsWith("v_"), "the version answer");
                    Assert.Equal(new[] { "v_1.0.6", "v_1.0.7 (업데이트 가능)", "새 버전이 있습니다 (stand-in).", "http://127.0.0.1/stub-update" },
                        new[] { "currentVersionLabel", "latestVersionLabel", "updateMessageLabel", "updateUrlTextBox" }.Select(c => Ui.Run(() => Text(UpdateForm(), c))));
                    Ui.Run(() => UpdateForm().Close());
                    Ui.WaitFor(() => UpdateForm() == null, "the update form to close");
                }
            }
        }

        // J14: the help menu item opens HelpForm centred on the main window.
        [Fact]
        public void HelpMenuItemOpensHelpCentredOnTheMainWindow()
        {
            using (var main = new Main())
            {
                Ui.Run(() => main.Form.Location = new Point(40, 30));
                Ui.Run(() => main.Get<ToolStripMenuItem>("helpMenuItem").PerformClick());
                Form help = Ui.Run(() => Application.OpenForms.Cast<Form>().Single(f => f is HelpForm));
                Ui.Run(() =>
                {
                    Point centre(Form f) => new Point(f.Left + f.Width / 2, f.Top + f.Height / 2);
                    Assert.True(help.Visible);
                    Assert.InRange(centre(help).X - centre(main.Form).X, -1, 1);
                    Assert.InRange(centre(help).Y - centre(main.Form).Y, -1, 1);
                    help.Close();
                });
            }
        }

        // J14: 매뉴얼 hands the manual's address to the system's opener (xdg-open; here a stand-in on PATH that records it).
        [Fact]
        public void ManualButtonHandsTheAddressToTheSystem()
        {
            string dir = Path.Combine(Path.GetTempPath(), "telvidex-xdg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string record = Path.Combine(dir, "opened.txt");
            File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\necho \"$@\" >> '" + record + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(dir, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                using (var main = new Main())
                {
                    main.Click("manualButton");
                    Ui.WaitFor(() => File.Exists(record), "the address handed to xdg-open");
                    Assert.Equal("https://wikidocs.net/book/19649", File.ReadAllText(record).Trim());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }

        // J14: the schedule menu item starts MangoSchedule.exe from the program folder, and says so when it is missing.
        [Fact]
        public void ScheduleMenuItemStartsMangoScheduleBesideTheProgram()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string exe = Path.Combine(folder, "MangoSchedule.exe"), marker = Path.Combine(folder, "MangoSchedule.started");
            File.Delete(exe);
            File.Delete(marker);
            using (var main = new Main())
            {
                // The program folder as Program.Main gives it (Application.StartupPath); in the test host that is the host's own folder.
                Ui.Run(() => Main.Field("m_programDirectory").SetValue(main.Form, new DirectoryInfo(folder)));
                Ui.Post(() => main.Get<ToolStripMenuItem>("mangoScheduleMenuItem").PerformClick());
                Ui.WaitForMessageBox("망고스케줄 프로그램을 시작 하실 수 없습니다.");

                File.Copy(StandIn(), exe);
                try
                {
                    Ui.Run(() => main.Get<ToolStripMenuItem>("mangoScheduleMenuItem").PerformClick());
                    Ui.WaitFor(() => File.Exists(marker) && File.ReadAllText(marker).Contains(" pid "), "the stand-in's marker");
                    // The stand-in stays open with its window: end the one this test started.
                    int pid = int.Parse(File.ReadAllText(marker).Split(new[] { " pid " }, StringSplitOptions.None)[1].Trim());
                    Process.GetProcessById(pid).Kill();
                }
                finally
                {
                    File.Delete(exe);
                    File.Delete(marker);
                }
            }
        }

        // J14: 종료 asks first; 아니요 keeps the program, 예 ends it. The program ends its process (Mono takes the
        // Environment.Exit branch), so it runs here as users start it, Program.Main in a mono process of its own,
        // with a small driver that clicks 종료 twice and answers the question 아니요, then 예.
        [Fact]
        public void ExitButtonEndsTheProgramAfterAYes()
        {
            string dir = Path.Combine(Path.GetTempPath(), "telvidex-exit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string bin = AppDomain.CurrentDomain.BaseDirectory;
                foreach (string file in new[] { "TelviDex.exe", "TelviDex.exe.config", "Newtonsoft.Json.dll" }) File.Copy(Path.Combine(bin, file), Path.Combine(dir, file));
                var compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                    new System.CodeDom.Compiler.CompilerParameters(new[] { "System.dll", "System.Core.dll", "System.Windows.Forms.dll" }, Path.Combine(dir, "driver.exe"), false) { GenerateExecutable = true },
                    ExitDriver);
                Assert.Empty(compiled.Errors);
                string stub = Stub.Url; // the program's address settings, inherited by the child
                var child = Process.Start(new ProcessStartInfo("mono", "driver.exe") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                var output = child.StandardOutput.ReadToEndAsync();
                child.StandardError.ReadToEndAsync(); // Mono's finalizers complain on the way out
                bool ended = child.WaitForExit(60000);
                if (!ended) child.Kill();
                Assert.True(ended, "the program did not end");
                string[] lines = output.Result.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("driver:") || l == "종료버튼클릭:").ToArray();
                Assert.Equal(new[] { "driver: 아니요 자동매매 프로그램을 종료하시겠습니까?", "driver: still open", "driver: 예 자동매매 프로그램을 종료하시겠습니까?", "종료버튼클릭:" }, lines);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>Starts the program through Program.Main (profile 5) and, from a timer, clicks 종료 and answers the boxes.</summary>
        private const string ExitDriver = @"
using System; using System.Linq; using System.Reflection; using System.Windows.Forms;
static class Driver
{
    static void Main()
    {
        var flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        var timer = new Timer { Interval = 200 };
        int ticks = 0, questions = 0;
        timer.Tick += (s, e) =>
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == ""MessageBoxForm"").ToList())
            {
                string text = (string)box.GetType().GetField(""msgbox_text"", flags).GetValue(box);
                bool exit = text.Contains(""종료하시겠습니까"");
                if (exit) Console.WriteLine(""driver: "" + (++questions == 1 ? ""아니요 "" : ""예 "") + text);
                box.DialogResult = !exit ? DialogResult.OK : questions == 1 ? DialogResult.No : DialogResult.Yes;
            }
            Form main = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == ""MainForm"");
            if (main == null || !(++ticks == 15 || ticks == 30)) return;
            if (ticks == 30) Console.WriteLine(""driver: still open"");
            // Posted: a modal box opened inside this tick would hold the timer.
            main.BeginInvoke(new Action(((Button)main.GetType().GetField(""exitButton"", flags).GetValue(main)).PerformClick));
        };
        timer.Start();
        Assembly.LoadFrom(AppDomain.CurrentDomain.BaseDirectory + ""TelviDex.exe"").GetType(""TelviDex.Program"").GetMethod(""Main"", flags).Invoke(null, new object[] { new[] { ""5"" } });
        Console.WriteLine(""driver: message loop ended"");
    }
}";

        private static string StandIn()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
            return Path.Combine(root, "stubs", "MangoSchedule", "bin", "Debug", "net48", "MangoSchedule.exe");
        }

        private static Form UpdateForm() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is UpdateForm);

        private static string Text(Form form, string control) => form?.Controls.Find(control, true).Single().Text ?? "";
    }
}
