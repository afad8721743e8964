using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelviDex.Tests
{
    /// <summary>
    /// J8: the sell (and averaging) rules run on the broker replacement's real-time prices (REAL 0B)
    /// while trading. Holdings are 10 shares at 100,000 unless said otherwise, so a price P gives the
    /// yield (P / 1,000 - 100) - 0.22 that the rules compare, e.g. 105,300 gives 5.08 %.
    /// </summary>
    public class SellRuleTests
    {
        // J8: while trading, a tick past the take-profit rate sells the whole holding.
        [Fact]
        public void TickPastTakeProfitSellsTheHolding()
        {
            using (var main = LoggedIn())
            {
                Check(main, "autoSellAllCheckBox", "takeProfitCheckBox");
                Set(main, "takeProfitNumericUpDown", 5);
                Hold(main, "005930");
                Start(main);

                Tick(main, "005930", 105300);
                AssertOrder(Order(0), "sell", "005930", 10);
            }
        }

        // J8: take profit sells at or above its rate, stop loss at or below its rate, not short of them;
        // a tick past the running trailing stop and the stop loss at once sells once.
        [Fact]
        public void TakeProfitAndStopLossSellOnlyPastTheirRates()
        {
            using (var main = LoggedIn())
            {
                Check(main, "autoSellAllCheckBox", "takeProfitCheckBox", "stopLossCheckBox", "sellTypeCheckBox2");
                Set(main, "takeProfitNumericUpDown", 5);
                Set(main, "stopLossNumericUpDown", -3);
                Set(main, "startProfitNumericUpDown", 3);
                Set(main, "stopProfitNumericUpDown", -1);
                Hold(main, "005930");
                Hold(main, "000660");
                Start(main);

                Tick(main, "005930", 97300);    // -2.92
                Tick(main, "005930", 105200);   // 4.98: trailing started, stop 3.98
                NoOrder(0);
                Tick(main, "005930", 97100);    // -3.12: under both
                AssertOrder(Order(0), "sell", "005930", 10);
                Tick(main, "000660", 105300);   // 5.08
                AssertOrder(Order(1), "sell", "000660", 10);
            }
        }

        // J8: the trailing stop starts at its rate and sells when the yield falls under high + gap;
        // the trailing loss stop starts at its loss rate and sells when the yield climbs over low + gap.
        [Fact]
        public void TrailingStopsFollowTheHighAndTheLow()
        {
            using (var main = LoggedIn())
            {
                Check(main, "autoSellAllCheckBox", "sellTypeCheckBox2", "sellTypeCheckBox3");
                Set(main, "startProfitNumericUpDown", 3);
                Set(main, "stopProfitNumericUpDown", -1);   // the code adds the gap to the high
                Set(main, "startProfitNumericUpDown3", -3);
                Set(main, "stopProfitNumericUpDown3", 1);
                Hold(main, "005930");
                Hold(main, "000660");
                Start(main);

                Tick(main, "005930", 103100);   // 2.88: not started
                Assert.Equal("신규매수", Cell(main, "005930", "잔고_구분"));
                Tick(main, "005930", 103300);   // 3.08: started, stop 2.08
                Assert.Equal("트레일링", Cell(main, "005930", "잔고_구분"));
                Tick(main, "005930", 104300);   // 4.08: new high, stop 3.08
                Assert.Equal("3.08", Cell(main, "005930", "잔고_스탑기준율"));
                Tick(main, "005930", 103400);   // 3.18
                NoOrder(0);
                Tick(main, "005930", 103200);   // 2.98 < 3.08
                AssertOrder(Order(0), "sell", "005930", 10);

                Tick(main, "000660", 97300);    // -2.92: not started
                Tick(main, "000660", 97100);    // -3.12: started, stop -2.12
                Assert.Equal("트레일링손실", Cell(main, "000660", "잔고_구분"));
                Tick(main, "000660", 96100);    // -4.12: new low, stop -3.12
                Assert.Equal("-3.12", Cell(main, "000660", "잔고_스탑기준율손실"));
                Tick(main, "000660", 96900);    // -3.32
                NoOrder(1);
                Tick(main, "000660", 97200);    // -3.02 > -3.12
                AssertOrder(Order(1), "sell", "000660", 10);
            }
        }

        // J8: split sells take their share of the holding stage by stage, the reset sells the rest when
        // the yield falls back under its rate, and the split loss sell takes its share, or its amount's
        // worth, at its loss rate.
        [Fact]
        public void SplitSellsGoStageByStage()
        {
            using (var main = LoggedIn())
            {
                Check(main, "autoSellAllCheckBox", "divideCheckBox", "divideCheckBox1", "divideCheckBox2", "divideResetSellCheckBox",
                    "divideLossCheckBox", "divideLossCheckBox1");
                Set(main, "divideRateNumericUpDown1", 2);
                Set(main, "divideCountNumericUpDown1", 30);
                Set(main, "divideRateNumericUpDown2", 4);
                Set(main, "divideCountNumericUpDown2", 50);
                Set(main, "divideResetSellNumericUpDown", 1);
                Set(main, "divideLossRateNumericUpDown1", -2);
                Set(main, "divideLossCountNumericUpDown1", 30);
                Hold(main, "005930");
                Hold(main, "000660");
                Hold(main, "035420");
                Start(main);

                Tick(main, "005930", 102100);   // 1.88
                NoOrder(0);
                Tick(main, "005930", 102300);   // 2.08: 30 % of 10
                AssertOrder(Order(0), "sell", "005930", 3);
                Reloaded(main, "005930", 7, "잔고_분할매도횟수", "1");
                Tick(main, "005930", 104100);   // 3.88
                NoOrder(1);
                Tick(main, "005930", 104300);   // 4.08: 50 % of 7
                AssertOrder(Order(1), "sell", "005930", 3);
                Reloaded(main, "005930", 4, "잔고_분할매도횟수", "2");
                Tick(main, "005930", 101300);   // 1.08
                NoOrder(2);
                Tick(main, "005930", 100900);   // 0.68 < 1: the rest
                AssertOrder(Order(2), "sell", "005930", 4);

                Tick(main, "000660", 98300);    // -1.92
                NoOrder(3);
                Tick(main, "000660", 98100);    // -2.12: 30 % of 10
                AssertOrder(Order(3), "sell", "000660", 3);

                Ui.Run(() => main.Get<RadioButton>("divideLossRadioButton2").Checked = true);
                Set(main, "divideLossAmountNumericUpDown1", 300000);
                Tick(main, "035420", 98100);    // -2.12: 300,000 / 98,100
                AssertOrder(Order(4), "sell", "035420", 3);
            }
        }

        // J8: averaging down buys at its loss rate, pyramiding at its profit rate (a share of the purchase
        // amount each), and after averaging down the holding is sold at the water profit rate.
        [Fact]
        public void WaterAndFireBuyPastTheirRates()
        {
            using (var main = LoggedIn())
            {
                Check(main, "autoSellAllCheckBox", "autoBuyAllCheckBox", "waterCheckBox", "waterCheckBox1", "waterResetBuyCheckBox",
                    "fireCheckBox", "fireCheckBox1");
                Set(main, "waterRateNumericUpDown1", -3);
                Set(main, "waterPercentNumericUpDown1", 30);   // 300,000 of the 1,000,000 bought
                Set(main, "waterProfitNumericUpDown", 1);
                Set(main, "fireRateNumericUpDown1", 3);
                Set(main, "firePercentNumericUpDown1", 30);
                Hold(main, "005930");
                Hold(main, "000660");
                Start(main);

                Tick(main, "005930", 97300);    // -2.92
                NoOrder(0);
                Tick(main, "005930", 96900);    // -3.32: 300,000 / 96,900
                AssertOrder(Order(0), "buy", "005930", 3);
                Reloaded(main, "005930", 13, "잔고_분할매수횟수", "1");   // average 99,285
                Tick(main, "005930", 100300);   // 0.80
                NoOrder(1);
                Check(main, "takeProfitCheckBox");   // at the same rate: one sell
                Set(main, "takeProfitNumericUpDown", 1);
                Tick(main, "005930", 100600);   // 1.10
                AssertOrder(Order(1), "sell", "005930", 13);
                Ui.Run(() => main.Get<CheckBox>("takeProfitCheckBox").Checked = false);

                Tick(main, "000660", 103100);   // 2.88
                NoOrder(2);
                Tick(main, "000660", 103300);   // 3.08: 300,000 / 103,300
                AssertOrder(Order(2), "buy", "000660", 2);
            }
        }

        // J8: the sell delay holds back a sell until its time; the time sell sells all once its time has
        // come, and with its rate set only at or above that rate.
        [Fact]
        public void DelaySellWaitsAndTimeSellSellsAtItsTime()
        {
            PastMidnightGuard();
            using (var main = LoggedIn())
            {
                Check(main, "autoSellAllCheckBox", "takeProfitCheckBox", "delaySellCheckBox", "timeSellCheckBox", "timeSellProfitCheckBox");
                Set(main, "takeProfitNumericUpDown", 5);
                Set(main, "timeSellProfitNumericUpDown", 1);
                Set(main, "delaySellNumericUpDown", 10);
                Set(main, "timeSellNumericUpDown", 10);
                Hold(main, "005930");   // held for 10 minutes, time sell in 10
                Set(main, "delaySellNumericUpDown", 0);
                Hold(main, "000660");   // not held, time sell in 10
                Set(main, "timeSellNumericUpDown", 0);
                Hold(main, "035420");   // not held, time sell now
                Start(main);

                Tick(main, "005930", 105300);   // 5.08, but held
                NoOrder(0);
                Tick(main, "000660", 105300);
                AssertOrder(Order(0), "sell", "000660", 10);
                Tick(main, "035420", 100900);   // 0.68 < 1
                NoOrder(1);
                Tick(main, "035420", 101300);   // 1.08
                AssertOrder(Order(1), "sell", "035420", 10);
            }
        }

        // J8: a held code entering the sell condition sells sellCondRate % of it; leaving it sells nothing.
        [Fact]
        public void SellConditionEntrySellsItsRate()
        {
            using (var main = LoggedIn())
            {
                Ui.Run(() =>
                {
                    var combo = main.Get<ComboBox>("sellConditionComboBox");
                    combo.SelectedIndex = combo.Items.IndexOf("눌림목");
                });
                Check(main, "autoSellCheckBox");
                Set(main, "sellCondRateNumericUpDown", 30);
                Hold(main, "005930");
                Start(main);
                Ui.Until(() => Stub.State()["conditions"].Any(c => (string)c["seq"] == "3" && c["registeredBy"].Any()), "the sell condition's registration");

                Stub.Control("condition?seq=3&code=005930&in=true");
                AssertOrder(Order(0), "sell", "005930", 3);
                Ui.WaitFor(() => main.Get<DataGridView>("autoDataGridView").Rows.Cast<DataGridViewRow>().Any(r => r.Cells["자동_구분"].Value?.ToString() == "매도주문(조건식:눌림목)"),
                    "the sell in the 자동매매 list");
                Stub.Control("condition?seq=3&code=005930&in=false");
                NoOrder(1);
            }
        }

        // ── helpers ──

        /// <summary>Behind the licence, logged in, with the login's first account load done.</summary>
        private static Main LoggedIn()
        {
            var main = new Main();
            main.LoginBehindLicence();
            Ui.WaitFor(() => !main.Get<bool>("isAccountFirst"), "the first account load");
            return main;
        }

        private static void Check(Main main, params string[] boxes) =>
            Ui.Run(() => { foreach (string box in boxes) main.Get<CheckBox>(box).Checked = true; });

        private static void Set(Main main, string upDown, decimal value) => Ui.Run(() => main.Get<NumericUpDown>(upDown).Value = value);

        /// <summary>A holding at the broker, loaded with 계좌조회 and registered for real-time prices.</summary>
        private static void Hold(Main main, string code, int qty = 10, int price = 100000)
        {
            Stub.Control($"holding?code={code}&qty={qty}&price={price}");
            main.Click("requestButton");
            Ui.WaitFor(() => Cell(main, code, "잔고_보유수량") == qty.ToString("N0"), "the holding " + code);
            Ui.Until(() => Stub.State()["priceSubscriptions"].Any(c => (string)c == code), "the price registration of " + code);
        }

        private static void Start(Main main)
        {
            main.Click("startButton");
            Ui.WaitFor(() => main.Get<bool>("_isTrading"), "trading");
        }

        /// <summary>
        /// The broker replacement's REAL 0B for the code; returns once the holdings grid shows the price,
        /// or has lost the row because the tick sold it all and the fill reloaded the account.
        /// </summary>
        private static void Tick(Main main, string code, int price)
        {
            Stub.Control($"price?code={code}&price={price}");
            Ui.WaitFor(() => (Cell(main, code, "잔고_현재가") ?? price.ToString("N0")) == price.ToString("N0"), $"the tick {code} {price}");
        }

        /// <summary>Waits for the account reload after a fill: the new quantity and the kept stage count.</summary>
        private static void Reloaded(Main main, string code, int qty, string column, string value) =>
            Ui.WaitFor(() => Cell(main, code, "잔고_보유수량") == qty.ToString("N0") && Cell(main, code, column) == value, "the reload of " + code);

        private static string Cell(Main main, string code, string column)
        {
            var grid = main.Get<DataGridView>("stockDataGridView");
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (code.Equals(row.Cells["잔고_종목코드"].Value?.ToString())) return row.Cells[column].Value?.ToString();
            }
            return null;
        }


        /// <summary>The order with this index at the broker, once it has come, and no other after it, taken or refused.</summary>
        private static JToken Order(int index)
        {
            Ui.Until(() => Stub.Orders().Count > index, "order " + index);
            Thread.Sleep(300);
            var orders = Stub.Orders();
            Assert.Equal(index + 1, orders.Count);
            Assert.Equal(index + 1, Stub.State()["events"].Count(e => ((string)e).Contains("kt10000 ->") || ((string)e).Contains("kt10001 ->")));
            return orders[index];
        }

        private static void NoOrder(int count)
        {
            Thread.Sleep(700);
            Assert.Equal(count, Stub.Orders().Count);
        }

        private static void AssertOrder(JToken order, string side, string code, int qty) =>
            Assert.Equal($"{side} {code} {qty}", $"{order["side"]} {order["code"]} {order["qty"]}");

        /// <summary>Delay and time sells keep HH:mm:ss times of today: a test near midnight waits for the new day.</summary>
        private static void PastMidnightGuard()
        {
            TimeSpan left = DateTime.Today.AddDays(1) - DateTime.Now;
            if (left < TimeSpan.FromMinutes(15)) Thread.Sleep(left + TimeSpan.FromSeconds(5));
        }
    }
}
