using System;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelviDex.Tests
{
    public class TradingViewTests
    {
        // J12: while trading, a signal adds its row; `open` buys for the once-amount and `close` sells the holding.
        [Fact]
        public void OpenBuysAndCloseSellsTheHoldingWhileTrading()
        {
            using (var main = StartTrading())
            {
                Signal(main, "KRX", "005930", "71000", "open");
                var grid = main.Get<DataGridView>("tradingViewGridView");
                Assert.Equal("삼성전자", Ui.Run(() => grid["tradingview_tickername", 0].Value));
                Assert.Equal("open", Ui.Run(() => grid["tradingview_action", 0].Value));
                Ui.WaitFor(() => HeldQty(main, "005930") == 14, "the bought holding in the grid");
                Assert.Contains(Stub.Orders(), o => (string)o["side"] == "buy" && (long)o["qty"] == 14 && (long)o["price"] == 71000);

                Signal(main, "KRX", "005930", "71000", "close");
                Ui.Until(() => Stub.Orders().Any(o => (string)o["side"] == "sell" && (long)o["qty"] == 14 && (string)o["status"] == "filled"), "the sell of the holding");
                Assert.Equal(2, Ui.Run(() => grid.RowCount));
            }
        }

        // J12 rules: a signal is refused while not trading; a non-KRX exchange (KRX_DLY only with delayBuyCheckBox),
        // a zero price and an unknown action are refused with the code's message; each still adds its row.
        [Fact]
        public void SignalsOutsideTradingOrWithBadFieldsAreShownButNotOrdered()
        {
            using (var main = new Main())
            {
                main.LoginBehindLicence();
                Settings(main);
                Signal(main, "KRX", "005930", "71000", "open");
                Assert.Contains("[트레이딩뷰 주문]신호가 수신되었으나 자동매매 실행중이 아닙니다.", main.Log);

                Trade(main);
                Signal(main, "NASDAQ", "005930", "71000", "open");
                Assert.Contains("[트레이딩뷰 주문] 지원하지 않는 거래소입니다: NASDAQ", main.Log);
                Signal(main, "KRX_DLY", "005930", "71000", "open");
                Assert.Contains("[트레이딩뷰 주문] 지원하지 않는 거래소입니다: KRX_DLY", main.Log);
                Signal(main, "KRX", "005930", "0", "open");
                Assert.Contains("주문가격(price) 값이 정확하지 않습니다", main.Log);
                Signal(main, "KRX", "005930", "71000", "buy");
                Assert.Contains("주문구분(action) 값이 정확하지 않습니다", main.Log);
                Assert.Equal(5, Ui.Run(() => main.Get<DataGridView>("tradingViewGridView").RowCount));
                Assert.Empty(Stub.Orders());

                Ui.Run(() => main.Get<CheckBox>("delayBuyCheckBox").Checked = true);
                Signal(main, "krx_dly", "005930", "71000", "open");
                Ui.Until(() => Stub.Orders().Count == 1, "the buy of the delayed signal");
            }
        }

        // J12 rules on a holding: no second buy without tvDivideCheckBox; with it a split buy of tvCountNumericUpDown
        // won up to tvMaxCountNumericUpDown times; after the sell, tvReBuyCheckBox stops a new buy of the code, and without it the code is bought again.
        [Fact]
        public void SplitBuysOfAHoldingAndNoRebuyFollowTheSettings()
        {
            using (var main = StartTrading())
            {
                Signal(main, "KRX", "005930", "71000", "open");
                Ui.WaitFor(() => HeldQty(main, "005930") == 14, "the first buy");
                Signal(main, "KRX", "005930", "71000", "open");
                Assert.Contains("이미 보유중인 종목입니다.(분할매수 미허용)", main.Log);

                Ui.Run(() =>
                {
                    main.Get<CheckBox>("tvDivideCheckBox").Checked = true;
                    main.Get<RadioButton>("tvRadioButton2").Checked = true;
                    main.Get<NumericUpDown>("tvCountNumericUpDown").Value = 200000;
                    main.Get<CheckBox>("tvMaxCountCheckBox").Checked = true;
                    main.Get<NumericUpDown>("tvMaxCountNumericUpDown").Value = 1;
                });
                Signal(main, "KRX", "005930", "71000", "open");
                Ui.WaitFor(() => HeldQty(main, "005930") == 16, "the split buy of 200,000 won");
                Signal(main, "KRX", "005930", "71000", "open");
                Assert.Contains("트레이딩뷰 분할매수 최대횟수를 초과 하였습니다.[매수횟수:1][최대횟수:1]", main.Log);

                Signal(main, "KRX", "005930", "71000", "close");
                Ui.WaitFor(() => HeldQty(main, "005930") == 0, "the sell of all 16");
                Ui.Run(() => main.Get<CheckBox>("tvReBuyCheckBox").Checked = true);
                Signal(main, "KRX", "005930", "71000", "open");
                Assert.Contains("당일 매수했던 종목입니다.(매도후 재매수 안함 설정)", main.Log);
                Assert.Equal(2, Stub.Orders().Count(o => (string)o["side"] == "buy"));

                Ui.Run(() => main.Get<CheckBox>("tvReBuyCheckBox").Checked = false);
                Signal(main, "KRX", "005930", "71000", "open");
                Ui.WaitFor(() => HeldQty(main, "005930") == 14, "the buy again");
            }
        }

        /// <summary>Logged in behind the licence (approve key blank, so connectMango does nothing) and trading
        /// with TradingView buys and sells on, 1,000,000 a buy, a buy window of the whole day.</summary>
        private static Main StartTrading()
        {
            var main = new Main();
            main.LoginBehindLicence();
            Settings(main);
            Trade(main);
            return main;
        }

        private static void Settings(Main main)
        {
            Ui.Run(() =>
            {
                main.Get<CheckBox>("autoTradingBuyCheckBox").Checked = true;
                main.Get<CheckBox>("autoTradingSellCheckBox").Checked = true;
                main.Get<NumericUpDown>("onceAmountNumericUpDown").Value = 1000000;
                main.Get<NumericUpDown>("totalCountNumericUpDown").Value = 5;
                main.Get<DateTimePicker>("buyTimePicker1").Value = DateTime.Today;
                main.Get<DateTimePicker>("buyTimePicker2").Value = DateTime.Today.AddMinutes(24 * 60 - 1);
            });
        }

        /// <summary>자동매매 시작, with no condition chosen.</summary>
        private static void Trade(Main main)
        {
            main.Click("startButton");
            Ui.WaitFor(() => main.Get<Button>("stopButton").Enabled, "trading");
        }

        /// <summary>Hands the signal to the form as the signal client does and waits for its row.</summary>
        private static void Signal(Main main, string exchange, string ticker, string price, string action)
        {
            var grid = main.Get<DataGridView>("tradingViewGridView");
            int rows = Ui.Run(() => grid.RowCount);
            string json = new JObject { ["exchange"] = exchange, ["ticker"] = ticker, ["price"] = price, ["position"] = "long", ["action"] = action, ["timenow"] = "2025-01-02T00:00:00Z" }.ToString();
            Ui.Run(() => main.Form.Ws_OnMessageTradingView(json));
            Ui.WaitFor(() => grid.RowCount == rows + 1, "the signal's row");
        }

        private static int HeldQty(Main main, string code)
        {
            var grid = main.Get<DataGridView>("stockDataGridView");
            for (int i = 0; i < grid.RowCount; i++)
                if (code.Equals(grid["잔고_종목코드", i].Value)) return int.Parse(grid["잔고_보유수량", i].Value.ToString().Replace(",", ""));
            return 0;
        }

    }
}
