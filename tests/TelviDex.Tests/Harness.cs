using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TelviDex.Tests
{
    /// <summary>
    /// One UI thread with its own message loop for every form of the tests, as Application.Run gives the program.
    /// </summary>
    public static class Ui
    {
        private static Control marshal;

        static Ui()
        {
            // The thread touches no static member of this class: its initialiser is still running.
            var ready = new ManualResetEvent(false);
            Control control = null;
            var thread = new Thread(() =>
            {
                // An exception left by a closed form's late reply is printed, not shown in a dialog that would stop the loop.
                Application.ThreadException += (s, e) => Console.Error.WriteLine(e.Exception);
                control = new Control();
                control.CreateControl();
                // A timer of its own keeps Mono's X11 loop polling between two tests, when no form's timers run, so a call
                // posted from the test's thread is not left waiting for some other event to wake the loop.
                new System.Windows.Forms.Timer { Interval = 250, Enabled = true };
                ready.Set();
                // Program.Main's own loop, run on this thread, ends this one as well when its form closes.
                while (true) Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            marshal = control;
        }

        public static T Run<T>(Func<T> func) => (T)marshal.Invoke(func);

        public static void Run(Action action) => marshal.Invoke(action);

        public static void Post(Action action) => marshal.BeginInvoke(action);

        public static void WaitFor(Func<bool> condition, string what, int seconds = 20) => Until(() => Run(condition), what, seconds);

        /// <summary>Polls on the test's own thread, for conditions that wait on the server.</summary>
        public static void Until(Func<bool> condition, string what, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException("timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }

        /// <summary>Texts of the message boxes open now; each is closed.</summary>
        public static List<string> TakeMessageBoxes() => Run(() =>
        {
            var texts = new List<string>();
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                var field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                texts.Add(field?.GetValue(form) as string ?? form.Text);
                form.DialogResult = DialogResult.OK;
                form.Close();
            }
            return texts;
        });

        /// <summary>Waits until a message box holding the text is open, closes the open ones and gives their texts.</summary>
        public static string WaitForMessageBox(string text, int seconds = 20)
        {
            WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm"), "a message box", seconds);
            var texts = TakeMessageBoxes();
            Xunit.Assert.Contains(texts, t => t.Contains(text));
            return string.Join("\n", texts);
        }
    }

    /// <summary>
    /// The replacement servers of stubs/, started once for the test run; the program's address settings point at it.
    /// </summary>
    public static class Stub
    {
        public static readonly string Url;
        private static readonly Process process;
        private static readonly HttpClient http = new HttpClient();

        static Stub()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;

            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
            string dll = Directory.GetFiles(Path.Combine(root, "stubs", "bin"), "StubServer.dll", SearchOption.AllDirectories).First();
            process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + Url)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { process.Kill(); } catch { } };

            Environment.SetEnvironmentVariable("TELVIDEX_KIWOOM_REST_URL", Url);
            Environment.SetEnvironmentVariable("TELVIDEX_KIWOOM_WS_URL", Url.Replace("http://", "ws://") + "/api/dostk/websocket");
            Environment.SetEnvironmentVariable("TELVIDEX_SERVER_URL", Url);
            Environment.SetEnvironmentVariable("TELVIDEX_TELEGRAM_URL", Url + "/bot");
            Environment.SetEnvironmentVariable("TELVIDEX_SIGNAL_URL", Url.Replace("http://", "ws://") + "/signal");

            DateTime end = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try { State(); break; }
                catch when (DateTime.Now < end) { Thread.Sleep(200); }
            }
        }

        public static JObject State() => JObject.Parse(http.GetStringAsync(Url + "/control/state").Result);

        /// <summary>Every order the broker has had, oldest first.</summary>
        public static JArray Orders() => (JArray)State()["orders"];

        public static void Control(string pathAndQuery)
        {
            http.PostAsync(Url + "/control/" + pathAndQuery, new StringContent("")).Result.EnsureSuccessStatusCode();
        }
    }

    /// <summary>
    /// The main form on the UI thread, as Program.Main makes it, with access to its controls and handlers.
    /// </summary>
    public sealed class Main : IDisposable
    {
        public readonly MainForm Form;

        public Main(int profile = 1, bool clean = true)
        {
            Stub.Control("reset");
            Form = Ui.Run(() =>
            {
                Common.openApi = new KiwoomApiAdapter();
                Common.isLogin = false;
                Common.orderList.Clear();
                Common.conditionObjectList.Clear();
                Constants.ProfileIndex = profile;
                // A form closed just before may still be writing its files there: try again.
                for (int i = 0; clean && Directory.Exists(Constants.ProfileDir); i++)
                {
                    try { Directory.Delete(Constants.ProfileDir, true); }
                    catch (IOException) when (i < 20) { Thread.Sleep(100); }
                }
                Constants.InitProfileDir();
                var form = new MainForm();
                form.Show();
                return form;
            });
            // The first idle's licence check ends in a warning: no key yet, or the licence server's refusal.
            Ui.WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm"), "the licence warning");
            Ui.TakeMessageBoxes();
        }

        public T Get<T>(string name) => Ui.Run(() => (T)Field(name).GetValue(Form));

        public static FieldInfo Field(string name) => typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        public object Call(string method, params object[] args) => Ui.Run(() =>
            typeof(MainForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(Form, args));

        public void Click(string button) => Ui.Run(() => Get<Button>(button).PerformClick());

        public string Log => Ui.Run(() => Get<RichTextBox>("messagTextBox").Text);

        /// <summary>Types the broker keys of stubs/data.json and saves them, as a user does.</summary>
        public void EnterKeys(string apiKey = "STUB-APPKEY-0001", string secretKey = "STUB-SECRETKEY-0001")
        {
            Ui.Run(() =>
            {
                Get<TextBox>("apiKeyTextBox").Text = apiKey;
                Get<TextBox>("secretKeyTextBox").Text = secretKey;
            });
            Click("saveButton");
        }

        /// <summary>
        /// Logs in behind the licence: the signal server's CONNECT_SUCCESS, as a valid key would bring,
        /// then the broker login, the account and the condition list.
        /// </summary>
        public void LoginBehindLicence()
        {
            EnterKeys();
            Ui.Post(() => Form.Ws_OnMessageTradingView("{\"type\":\"CONNECT_SUCCESS\"}"));
            Ui.WaitFor(() => Get<Label>("accountLabel").Text == "5012345678", "the account number");
            Ui.WaitFor(() => Get<ComboBox>("buyConditionComboBox").Items.Count > 1, "the condition list");
            Ui.Run(() =>
            {
                foreach (string button in new[] { "requestButton", "startButton", "allSellStockButton" }) Get<Button>(button).Enabled = true;
            });
        }

        public void Dispose()
        {
            Ui.TakeMessageBoxes();
            // The broker socket goes too, so a later test's broker has no stale session registered.
            Ui.Run(() => { Form.Close(); Form.Dispose(); Common.openApi.Ws.Disconnect(); });
        }
    }
}
