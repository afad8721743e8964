using System;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelviDex.Tests
{
    public class StartTradingTests
    {
        // J7: refusals, then the conditions registered, their members listed, a hit in the window bought and the fill shown.
        [Fact]
        public void StartRefusesThenRegistersListsAndBuysAHit()
        {
            using (var main = new Main())
            {
                Ui.Run(() => main.Get<Button>("startButton").Enabled = true);
                Assert.Contains("먼저 로그인 하시기 바랍니다.", ClickStartForBox(main));

                main.LoginBehindLicence();
                Ui.Run(() => main.Get<Label>("accountLabel").Text = "");
                Assert.Contains("계좌번호를 선택 하시기 바랍니다.", ClickStartForBox(main));
                Ui.Run(() => main.Get<Label>("accountLabel").Text = "5012345678");

                Select(main, "buyConditionComboBox", "눌림목");
                Select(main, "sellConditionComboBox", "눌림목");
                Assert.Contains("조건검색식은 중복해서 설정하실 수 없습니다.", ClickStartForBox(main));
                Assert.False(Ui.Run(() => main.Get<Button>("stopButton").Enabled));

                Select(main, "sellConditionComboBox", "");
                Select(main, "buyConditionComboBox", "거래량급증");
                Select(main, "buyConditionComboBox2", "눌림목");
                SetBuying(main, "00:", hoga: 1);
                Ui.Run(() => main.Get<NumericUpDown>("buyCondAmountNumericUpDown2").Value = 100000);
                main.Click("startButton");

                Ui.Until(() => Registrations().Contains("1") && Registrations().Contains("3"), "CNSRREQ of seq 1 and 3");
                Ui.WaitFor(() => Column(main, "conditionItemDataGridView", "조건종목_종목코드").OrderBy(c => c).SequenceEqual(new[] { "000660", "005930" }), "the members of 거래량급증");
                Assert.False(Ui.Run(() => main.Get<Button>("startButton").Enabled));
                Assert.True(Ui.Run(() => main.Get<Button>("stopButton").Enabled));

                Stub.Control("condition?seq=3&code=035720&in=true");
                Ui.Until(() => Stub.Orders().Count == 1, "the buy order");
                JToken order = Stub.Orders().Single();
                Assert.Equal(("035720", "buy", 2L, 45050L), ((string)order["code"], (string)order["side"], (long)order["qty"], (long)order["price"]));
                Ui.WaitFor(() => Column(main, "stockDataGridView", "잔고_종목코드").Contains("035720"), "the holding");
                Ui.WaitFor(() => Column(main, "autoDataGridView", "자동_구분").Contains("매수체결"), "the fill in the 자동매매 list");
            }
        }

        // J10: stop, even soon after a start, clears the conditions at the broker, puts the buttons back and buys no later hit;
        // the signal client stops with it (the licence stand-in's refusal runs the same stop) and lets go of the key for the next start.
        [Fact]
        public void StopClearsConditionsStopsTheSignalClientAndBuysNoMore()
        {
            using (var main = new Main())
            {
                main.LoginBehindLicence();
                Select(main, "buyConditionComboBox", "눌림목");
                Select(main, "buyConditionComboBox2", "거래량급증");
                Select(main, "buyConditionComboBox3", "신고가");
                SetBuying(main, "03:", hoga: 0);
                Ui.Run(() => main.Get<NumericUpDown>("buyCondAmountNumericUpDown").Value = 100000);
                main.Click("startButton");
                Ui.Until(() => Registrations().Length == 3, "the three registrations");
                System.Threading.Thread.Sleep(1500);
                main.Click("stopButton");
                Assert.Equal((true, false, true), Ui.Run(() => (main.Get<Button>("startButton").Enabled, main.Get<Button>("stopButton").Enabled, main.Get<ComboBox>("buyConditionComboBox").Enabled)));
                System.Threading.Thread.Sleep(4000);
                Assert.Empty(Registrations());
                Stub.Control("condition?seq=3&code=035720&in=true");
                System.Threading.Thread.Sleep(1500);
                Assert.Empty(Stub.Orders());

                Ui.Run(() => main.Get<TextBox>("approveKeyTextBox").Text = "J10-LICENCE-KEY");
                main.Click("saveButton");
                for (int start = 1; start <= 2; start++)
                {
                    Ui.Post(() => main.Get<Button>("startButton").PerformClick());
                    Ui.Until(() => SignalConnections() == start, "signal connection " + start);
                    Ui.WaitFor(() => main.Log.Split('\n').Count(l => l.Contains("자동매매가 중지되었습니다.")) == start + 1, "the stop on the refusal");
                    Assert.Empty(Ui.TakeMessageBoxes());
                }
                System.Threading.Thread.Sleep(1500);
                Assert.Equal(2, SignalConnections());
                // Each start and stop holds the UI thread a second a condition, so the queued registrations and clears come late.
                Ui.Until(() => Stub.State()["events"].Count(e => ((string)e).EndsWith("CNSRREQ seq 2 search_type 1")) == 3, "the last start's registrations");
                System.Threading.Thread.Sleep(1500);
                Assert.Empty(Registrations());
            }
        }

        // J7 rule: a hit is bought only inside the buy window, whose two ends count to the minute. (The window does not wrap past
        // midnight: the code compares HHmm as numbers, start <= now <= end.)
        [Fact]
        public void HitIsBoughtOnlyInsideTheBuyWindow()
        {
            using (var main = StartedOnPullback(orderType: "03:", hoga: 0))
            {
                while (DateTime.Now.Second > 40) System.Threading.Thread.Sleep(500);
                DateTime now = DateTime.Now;
                SetWindow(main, now.AddMinutes(-2), now.AddMinutes(-1));
                HitAndWaitForSkip(main, "035720", "매수설정 시간이 아닙니다.");
                SetWindow(main, now.AddMinutes(1), now.AddMinutes(2));
                HitAndWaitForSkip(main, "035720", "매수설정 시간이 아닙니다.");
                Assert.Empty(Stub.Orders());

                SetWindow(main, now, now);
                Hit("035720");
                Ui.Until(() => Stub.Orders().Count == 1, "the buy in the window of this minute");
            }
        }

        // J7 rules: no new code past the holdings limit, no second buy of a held code, none of a code whose order is still unfilled.
        [Fact]
        public void HoldingsLimitAndDuplicateGuardsStopABuy()
        {
            using (var main = StartedOnPullback(orderType: "00:", hoga: -5))
            {
                Stub.Control("holding?code=005930&qty=10&price=70000");
                Stub.Control("holding?code=000660&qty=1&price=180000");
                main.Click("requestButton");
                Ui.WaitFor(() => Column(main, "stockDataGridView", "잔고_종목코드").Length == 2, "the two holdings");
                Ui.Run(() => main.Get<NumericUpDown>("totalCountNumericUpDown").Value = 2);
                HitAndWaitForSkip(main, "035720", "최대종목수를 초과 하였습니다.[최대종목수:2][보유종목수:2]");
                HitAndWaitForSkip(main, "005930", "이미 보유중인 종목입니다.");
                Assert.Empty(Stub.Orders());

                Ui.Run(() => main.Get<NumericUpDown>("totalCountNumericUpDown").Value = 3);
                Hit("035720");
                Ui.Until(() => Stub.Orders().Count == 1, "the buy below the limit");
                // The limit order five ticks under the price rests; the unfilled-orders grid shows it after the 접수 notice.
                Ui.WaitFor(() => Column(main, "outstandingDataGridView", "미체결_종목코드").Contains("035720"), "the unfilled order");
                HitAndWaitForSkip(main, "035720", "미체결 주문이 있는 종목입니다.");
                Assert.Single(Stub.Orders());

                // The condition keeps each code in it once, and none that has left it. (A hit's exit and entry are each looked
                // up at the broker before they are applied, in either order, so whether 035720 is in at the end is not checked.)
                Stub.Control("condition?seq=3&code=005930&in=false");
                Ui.WaitFor(() =>
                {
                    var codes = Common.conditionObjectList.Find(o => o.조건식명 == "눌림목").itemObjetList.Select(i => i.종목코드).ToList();
                    return !codes.Contains("005930") && codes.Distinct().Count() == codes.Count;
                }, "눌림목's item list without 005930 and with no code twice");
            }
        }

        /// <summary>Logged in behind the licence, trading started on 눌림목 (seq 3, no members) with 100,000 won a buy.</summary>
        private static Main StartedOnPullback(string orderType, int hoga)
        {
            var main = new Main();
            main.LoginBehindLicence();
            Select(main, "buyConditionComboBox", "눌림목");
            SetBuying(main, orderType, hoga);
            Ui.Run(() => main.Get<NumericUpDown>("buyCondAmountNumericUpDown").Value = 100000);
            main.Click("startButton");
            Ui.Until(() => Registrations().Contains("3"), "the registration of 눌림목");
            return main;
        }

        /// <summary>The code enters 눌림목 (leaving it first if it is in), as the broker's REAL 02 brings it.</summary>
        private static void Hit(string code)
        {
            Stub.Control("condition?seq=3&code=" + code + "&in=false");
            Stub.Control("condition?seq=3&code=" + code + "&in=true");
        }

        private static void HitAndWaitForSkip(Main main, string code, string reason)
        {
            int before = Skips(main, reason);
            Hit(code);
            Ui.WaitFor(() => Skips(main, reason) == before + 1, "the skip: " + reason);
        }

        private static int Skips(Main main, string reason) =>
            main.Log.Split('\n').Count(l => l.Contains("매수신호 수신 - 주문 안함") && l.Contains(reason));

        private static void SetWindow(Main main, DateTime from, DateTime to) => Ui.Run(() =>
        {
            main.Get<DateTimePicker>("buyTimePicker1").Value = from;
            main.Get<DateTimePicker>("buyTimePicker2").Value = to;
        });

        private static string ClickStartForBox(Main main)
        {
            Ui.Post(() => main.Get<Button>("startButton").PerformClick());
            Ui.WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm"), "a message box");
            return string.Join("\n", Ui.TakeMessageBoxes());
        }

        private static void Select(Main main, string combo, string name) =>
            Ui.Run(() => { var box = main.Get<ComboBox>(combo); box.SelectedIndex = box.Items.IndexOf(name); });

        /// <summary>Auto buy on, a buy window of the whole day, up to 5 holdings, the order type and hoga offset given.</summary>
        private static void SetBuying(Main main, string orderType, int hoga)
        {
            Ui.Run(() =>
            {
                main.Get<CheckBox>("autoBuyCheckBox").Checked = true;
                main.Get<DateTimePicker>("buyTimePicker1").Value = DateTime.Today;
                main.Get<DateTimePicker>("buyTimePicker2").Value = DateTime.Today.AddMinutes(23 * 60 + 59);
                var type = main.Get<ComboBox>("optionBuyComboBox");
                type.SelectedIndex = type.Items.Cast<string>().ToList().FindIndex(t => t.StartsWith(orderType));
                main.Get<NumericUpDown>("buyHogaNumericUpDown").Value = hoga;
                main.Get<NumericUpDown>("totalCountNumericUpDown").Value = 5;
            });
        }

        private static string[] Column(Main main, string grid, string column) => Ui.Run(() =>
            main.Get<DataGridView>(grid).Rows.Cast<DataGridViewRow>().Select(r => r.Cells[column].Value?.ToString()).ToArray());

        /// <summary>The conditions registered by the newest broker socket: sockets of earlier tests' forms stay open.</summary>
        private static string[] Registrations() =>
            Stub.State()["sessions"].OrderBy(t => (int)t["id"]).Last()["conditions"].Select(t => (string)t).ToArray();

        private static int SignalConnections() => Stub.State()["events"].Count(t => ((string)t).Contains("signal connection"));
    }
}
