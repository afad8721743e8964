/*
 * Tests the form's once-a-second timer: cancelling unfilled orders and placing them again at
 * market, the timed buy-alls and sell-all, and the daily profit and loss limits. Holdings and
 * orders are set in the broker stub through Stub.Control or Common.openApi. The timer handler
 * timer1_Tick is either left to run or called on the UI thread through main.Call. Results are read
 * from Stub.Orders, the grids and main.Log. Settings and the tick that must see them go in one
 * Ui.Run, so no timer tick can fall between them.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelviDex.Tests
{
    public class TimedActionTests
    {
        // J9: the once-a-second timer cancels an unfilled limit sell and an unfilled limit buy once each has waited
        // its own wait seconds (not before) and, with the boxes checked, places them again at market.
        [Fact]
        public void UnfilledOrdersAreCancelledAfterTheirOwnWaitAndReorderedAtMarket()
        {
            // The buy waits up to 60 seconds here, and the timer's same-day time comparison must
            // not cross midnight during that time.
            AwayFromMidnight(90);
            using (var main = new Main())
            {
                main.LoginBehindLicence();
                Stub.Control("holding?code=005930&qty=10&price=70000");
                Ui.Run(() =>
                {
                    // Order type 1 is looked up later as the buy and 2 as the sell. "00" makes
                    // both limit orders, so they rest in the stub, and the sell of 10 needs the 10
                    // shares of 005930 held above.
                    Common.openApi.SendOrder("주식주문", "5012345678", 1, "035720", 2, 30000, "00", "");
                    Common.openApi.SendOrder("매도주문", "5012345678", 2, "005930", 10, 90000, "00", "");
                });
                // Both orders must rest before requestButton, so the unfilled-orders grid loads
                // both rows.
                Ui.Until(() => Stub.Orders().Count(o => (string)o["status"] == "open") == 2, "two resting limit orders");
                main.Click("requestButton");
                Ui.WaitFor(() => main.Get<DataGridView>("outstandingDataGridView").RowCount == 2, "the unfilled-orders grid");

                Ui.Run(() =>
                {
                    // Both wait times are set before any cancel box is checked, in one UI call, so
                    // no tick sees a checked box with an earlier wait.
                    main.Get<NumericUpDown>("buyWaitSecondNumericUpDown").Value = 60;
                    main.Get<NumericUpDown>("sellWaitSecondNumericUpDown").Value = 1;
                    foreach (string box in new[] { "buyCancelCheckBox", "buyCancelDirectCheckBox", "sellCancelCheckBox", "sellCancelDirectCheckBox" })
                        main.Get<CheckBox>(box).Checked = true;
                });
                // A filled market sell shows that the limit sell was cancelled after its 1 second
                // and placed again. Order can return null, hence the ?. chain.
                Ui.WaitFor(() => Order("sell", "market")?["status"]?.ToString() == "filled", "the sell's cancel and market sell");
                Assert.Equal("cancelled", (string)Order("sell", "limit")["status"]);
                Assert.Equal(10L, (long)Order("sell", "market")["qty"]);
                Assert.Equal("open", (string)Order("buy", "limit")["status"]);   // its 60 seconds are not over

                // The buy has already rested longer than one second, so the next tick cancels it.
                Ui.Run(() => main.Get<NumericUpDown>("buyWaitSecondNumericUpDown").Value = 1);
                Ui.WaitFor(() => Order("buy", "market")?["status"]?.ToString() == "filled", "the buy's cancel and market buy");
                Assert.Equal("cancelled", (string)Order("buy", "limit")["status"]);
                Assert.Equal("035720", (string)Order("buy", "market")["code"]);
                Assert.Equal(2L, (long)Order("buy", "market")["qty"]);
                // Each cancel logs its success. The buy's message is checked alongside the sell's.
                Assert.Contains("매수주문 취소가 성공하였습니다", main.Log);
                Assert.Contains("매도주문 취소가 성공하였습니다", main.Log);
            }
        }

        // J9: at their minute, while trading, buy-all (종가, allBuyDateTimePicker) and buy-all (시초가, allBuy2DateTimePicker)
        // buy the condition's 포착 codes, and sell-all (allSellDateTimePicker) sells every holding.
        [Fact]
        public void BuyAllAtBothTimesAndSellAllAtItsTime()
        {
            using (var main = new Main())
            {
                main.LoginBehindLicence();
                Ui.Run(() =>
                {
                    // 거래량급증 has two members, 000660 and 005930, which buy-all buys.
                    main.Get<ComboBox>("buyConditionComboBox").SelectedItem = "거래량급증";
                    main.Get<NumericUpDown>("totalCountNumericUpDown").Value = 10;
                    // With these boxes checked, each code is bought one share per buy-all, as the
                    // count of qty-1 buys below shows.
                    foreach (string box in new[] { "autoBuyAllCheckBox", "allBuyItem1CheckBox", "oneBuyCheckBox", "allBuyCheckBox", "allBuy2CheckBox", "allSellCheckBox" })
                        main.Get<CheckBox>(box).Checked = true;
                });
                Trade(main);
                // Buy-all buys the codes in this grid, so the tick must wait until both rows are
                // there.
                Ui.WaitFor(() => main.Get<DataGridView>("conditionItemDataGridView").RowCount == 2, "the condition's two codes");

                TickAtMinute(main, "allBuyDateTimePicker");
                Ui.WaitFor(() => Holdings(main) == 2, "the two codes bought");
                Assert.Contains("[당일매수(종가)가 실행 되었습니다]", main.Log);

                // Sold outside the program, so that the second buy-all finds the codes free again.
                Stub.Control("holding?code=005930&qty=0");
                // Both holdings are set to zero, and requestButton reloads the grid, so the second
                // buy-all does not find the codes already held.
                Stub.Control("holding?code=000660&qty=0");
                main.Click("requestButton");
                Ui.WaitFor(() => Holdings(main) == 0, "the empty holdings");
                TickAtMinute(main, "allBuy2DateTimePicker");
                Ui.WaitFor(() => Holdings(main) == 2, "the two codes bought again");
                Assert.Contains("[당일매수(시초가)가 실행 되었습니다]", main.Log);
                // 2 codes × 2 buy-alls gives 4 one-share buys.
                Assert.Equal(4, Stub.Orders().Count(o => (string)o["side"] == "buy" && (long)o["qty"] == 1));

                TickAtMinute(main, "allSellDateTimePicker");
                Ui.Until(() => Stub.Orders().Count(o => (string)o["side"] == "sell" && (string)o["status"] == "filled") == 2, "both holdings sold");
                Assert.Contains("당일청산(시간) 프로세스가 실행 되었습니다.", main.Log);
            }
        }

        // J9: the daily profit limit liquidates once the day's P/L (evaluation + realised) reaches it, not a won before;
        // the loss limit (a negative amount) likewise.
        [Fact]
        public void DailyProfitAndLossLimitsLiquidateOnlyWhenReached()
        {
            // Day's P/L = (71,000 − avg) × 10, which is 10,000 for the profit case and −10,000 for
            // the loss case. Short is one won beyond each, 10,001 and −10,001, so neither case
            // reaches its limit until Reached sets the limit to exactly the P/L.
            foreach (var limit in new[] { new { Avg = 70000, Box = "profitSellCheckBox", Value = "profitSellnumericUpDown", Short = 10001, Reached = 10000, Text = "당일이익청산(원) 프로세스가 실행 되었습니다." },
                                          new { Avg = 72000, Box = "lossSellCheckBox", Value = "lossSellnumericUpDown", Short = -10001, Reached = -10000, Text = "당일손실청산(원) 프로세스가 실행 되었습니다." } })
            {
                // A new form for each limit, so the first case's liquidation does not feed the
                // second.
                using (var main = new Main())
                {
                    main.LoginBehindLicence();
                    Stub.Control("holding?code=005930&qty=10&price=" + limit.Avg);   // 10 shares now at 71,000: ±10,000
                    main.Click("requestButton");
                    Ui.WaitFor(() => Holdings(main) == 1, "the holding");
                    Trade(main);

                    Ui.Run(() =>
                    {
                        // The value is set before the box is checked, and the tick runs in the
                        // same call, so no tick sees the box with an earlier limit.
                        main.Get<NumericUpDown>(limit.Value).Value = limit.Short;
                        main.Get<CheckBox>(limit.Box).Checked = true;
                        main.Call("timer1_Tick", null, EventArgs.Empty);
                    });
                    // The tick ran synchronously inside Ui.Run, so its log lines are already
                    // written.
                    Assert.DoesNotContain(limit.Text, main.Log);

                    Ui.Run(() =>
                    {
                        main.Get<NumericUpDown>(limit.Value).Value = limit.Reached;
                        main.Call("timer1_Tick", null, EventArgs.Empty);
                    });
                    Assert.Contains(limit.Text, main.Log);
                    // The liquidation sells all 10 shares.
                    Ui.Until(() => Stub.Orders().Any(o => (string)o["side"] == "sell" && (long)o["qty"] == 10), "the liquidation's sell");
                }
            }
        }

        // J9 rules: sell-all and both buy-alls run only while trading, with their box checked, and at their own minute.
        [Fact]
        public void TimedSellAndBuyAllNeedTradingTheirBoxAndTheirMinute()
        {
            using (var main = new Main())
            {
                main.LoginBehindLicence();
                // A holding gives sell-all something to sell if it wrongly ran.
                Stub.Control("holding?code=005930&qty=10&price=70000");
                main.Click("requestButton");
                Ui.WaitFor(() => Holdings(main) == 1, "the holding");
                Ui.Run(() =>
                {
                    main.Get<ComboBox>("buyConditionComboBox").SelectedItem = "거래량급증";
                    main.Get<NumericUpDown>("totalCountNumericUpDown").Value = 10;
                    foreach (string box in new[] { "autoBuyAllCheckBox", "allBuyItem1CheckBox", "oneBuyCheckBox" })
                        main.Get<CheckBox>(box).Checked = true;
                });
                Trade(main);
                Ui.WaitFor(() => main.Get<DataGridView>("conditionItemDataGridView").RowCount == 2, "the condition's two codes");

                // A minute off.
                Ui.Run(() =>
                {
                    // One minute back from now, so each picker's minute differs from the tick's
                    // minute.
                    foreach (string picker in Pickers) main.Get<DateTimePicker>(picker).Value = DateTime.Now.AddMinutes(-1);
                    foreach (string box in Boxes) main.Get<CheckBox>(box).Checked = true;
                    main.Call("timer1_Tick", null, EventArgs.Empty);
                });
                // The box unchecked.
                Ui.Run(() => { foreach (string box in Boxes) main.Get<CheckBox>(box).Checked = false; });
                // Every picker gets its own minute here, so only the unchecked boxes can keep
                // these ticks from acting.
                foreach (string picker in Pickers) TickAtMinute(main, picker);
                // Not trading.
                main.Click("stopButton");
                // Boxes checked and each minute hit, so only the stopped trading can keep anything
                // from running.
                Ui.Run(() => { foreach (string box in Boxes) main.Get<CheckBox>(box).Checked = true; });
                foreach (string picker in Pickers) TickAtMinute(main, picker);

                Assert.DoesNotContain("당일매수(", main.Log);
                Assert.DoesNotContain("당일청산", main.Log);
                // No order at all proves that none of the nine ticks bought or sold.
                Assert.Empty(Stub.Orders());
            }
        }

        /// <summary>
        /// Pickers and Boxes pair by index: 종가 buy-all, 시초가 buy-all, sell-all.
        /// </summary>
        private static readonly string[] Pickers = { "allBuyDateTimePicker", "allBuy2DateTimePicker", "allSellDateTimePicker" };
        private static readonly string[] Boxes = { "allBuyCheckBox", "allBuy2CheckBox", "allSellCheckBox" };

        /// <summary>자동매매 시작, with the conditions chosen.</summary>
        private static void Trade(Main main)
        {
            main.Click("startButton");
            // The stop button enables once trading has started. Ticks before that would count as
            // not trading.
            Ui.WaitFor(() => main.Get<Button>("stopButton").Enabled, "trading");
        }

        /// <summary>Sets the picker to this minute and runs a tick in that same minute (again if the minute turned meanwhile).</summary>
        private static void TickAtMinute(Main main, string picker) => Ui.Run(() =>
        {
            // Runs wholly on the UI thread, so no timer tick interleaves with it.
            DateTime now;
            do
            {
                now = DateTime.Now;
                main.Get<DateTimePicker>(picker).Value = now;
                main.Call("timer1_Tick", null, EventArgs.Empty);
            }
            while (now.ToString("HHmm") != DateTime.Now.ToString("HHmm"));
        });

        private static int Holdings(Main main) => main.Get<DataGridView>("stockDataGridView").RowCount;


        /// <summary>
        /// Gives null when no order of that side and type exists.
        /// </summary>
        private static JToken Order(string side, string type) => Stub.Orders().FirstOrDefault(o => (string)o["side"] == side && (string)o["type"] == type);

        /// <summary>The timer compares HHmmss values of one day: a test that needs some seconds waits past midnight if they would cross it.</summary>
        private static void AwayFromMidnight(int seconds)
        {
            // Time left until midnight. At 23:59:30 with 90 seconds asked, 30 s is left, so the
            // test sleeps 31 s and starts at 00:00:01.
            TimeSpan left = DateTime.Today.AddDays(1) - DateTime.Now;
            if (left < TimeSpan.FromSeconds(seconds)) Thread.Sleep(left + TimeSpan.FromSeconds(1));
        }
    }
}
