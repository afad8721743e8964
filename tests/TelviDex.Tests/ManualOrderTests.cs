using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelviDex.Tests
{
    public class ManualOrderTests
    {
        // J11: the row buttons of the holdings grid sell all of a holding (column 1) and half of it, rounded down (column 2).
        [Fact]
        public void RowButtonsSellAllOrHalfOfAHolding()
        {
            using (var main = new Main())
            {
                main.LoginBehindLicence();
                Stub.Control("holding?code=005930&qty=10&price=70000");
                Stub.Control("holding?code=000660&qty=7&price=180000");
                QueryAccount(main, 2);

                ClickCell(main, "stockDataGridView_CellContentClick_1", "stockDataGridView", 1, Row(main, "005930"));
                Answer("매도수량 : 10", DialogResult.Yes);
                Ui.Until(() => Holding("005930") == null, "the sell of all 10 to fill");
                Ui.WaitFor(() => main.Get<DataGridView>("stockDataGridView").RowCount == 1, "the grid to follow the fill");

                ClickCell(main, "stockDataGridView_CellContentClick_1", "stockDataGridView", 2, Row(main, "000660"));
                Answer("매도수량 : 3", DialogResult.Yes);
                Ui.Until(() => (int?)Holding("000660")?["qty"] == 4, "the sell of half of 7 to fill");
                Assert.Equal(new[] { "005930 10", "000660 3" }, Orders("sell").Select(o => o["code"] + " " + o["qty"]));
            }
        }

        // J11: the 매도제외/매수제외 boxes are kept in orderList.json and come back with the next start;
        // 전체매도 (allSellStockButton) then sells allSellNumericUpDown % of every holding, rounded down, but not the sell-excluded one.
        [Fact]
        public void ExclusionBoxesAreKeptAndSellAllSkipsTheSellExcluded()
        {
            using (var main = new Main())
            {
                // Seeded before the login, whose own balance query would otherwise find nothing and rewrite the orders file.
                SeedThreeHoldings();
                main.LoginBehindLicence();
                QueryAccount(main, 3);
                Tick(main, "잔고_매도제외", 3, "005930");
                Tick(main, "잔고_매수제외", 4, "000660");

                JArray file = JArray.Parse(File.ReadAllText(Constants.ORDER_FILE_PATH));
                Assert.Equal(new[] { "005930" }, file.Where(o => (bool)o["매도제외"]).Select(o => (string)o["종목코드"]));
                Assert.Equal(new[] { "000660" }, file.Where(o => (bool)o["매수제외"]).Select(o => (string)o["종목코드"]));
            }
            using (var main = new Main(clean: false))
            {
                SeedThreeHoldings();
                main.LoginBehindLicence();
                QueryAccount(main, 3);
                // The login's own balance load may fill the grid again just after: its boxes are read once it has.
                Ui.WaitFor(() => true.Equals(main.Get<DataGridView>("stockDataGridView")["잔고_매도제외", Row(main, "005930")].Value)
                    && true.Equals(main.Get<DataGridView>("stockDataGridView")["잔고_매수제외", Row(main, "000660")].Value), "the kept boxes");

                Ui.Run(() => main.Get<NumericUpDown>("allSellNumericUpDown").Value = 50);
                Ui.Post(() => main.Get<Button>("allSellStockButton").PerformClick());
                Answer("전체종목 매도", DialogResult.Yes);
                Ui.WaitFor(() => main.Log.Contains("전체종목매도가 실행되었습니다."), "the sell-all to finish");
                Ui.Until(() => Orders("sell").All(o => (string)o["status"] == "filled") && Orders("sell").Length == 2, "the sells to fill");
                Assert.Equal(new[] { "000660 3", "035720 10" }, Orders("sell").Select(o => o["code"] + " " + o["qty"]).OrderBy(x => x));
                Assert.Equal(10, (int)Holding("005930")["qty"]);
            }
        }

        // J11: 매수 on a condition-grid row buys the once amount's worth at the broker; 초기화 empties the lists;
        // 주문취소 on the unfilled-orders grid cancels an unfilled buy and an unfilled sell at the broker.
        [Fact]
        public void ConditionGridBuyResetAndCancelOfUnfilledOrders()
        {
            using (var main = new Main())
            {
                main.LoginBehindLicence();
                Stub.Control("holding?code=000660&qty=7&price=180000");
                Ui.Run(() =>
                {
                    main.Get<CheckBox>("useOnecAmoutCheckBox").Checked = true;
                    main.Get<NumericUpDown>("onceAmountNumericUpDown").Value = 500000;
                    // Limit prices five ticks away from the market, so both orders stay unfilled.
                    main.Get<NumericUpDown>("buyHogaNumericUpDown").Value = -5;
                    main.Get<NumericUpDown>("sellHogaNumericUpDown").Value = 5;
                    main.Get<ComboBox>("buyConditionComboBox").SelectedItem = "거래량급증";
                });
                // The condition's search, as 자동매매 시작 sends it for each chosen condition.
                main.Call("sendCondition", "거래량급증");
                Ui.WaitFor(() => main.Get<DataGridView>("conditionItemDataGridView").RowCount == 2, "the condition's two stocks in the grid");
                int row = Ui.Run(() =>
                {
                    var grid = main.Get<DataGridView>("conditionItemDataGridView");
                    return Enumerable.Range(0, 2).First(i => "005930".Equals(grid["조건종목_종목코드", i].Value));
                });
                ClickCell(main, "conditionItemDataGridView_CellContentClick", "conditionItemDataGridView", 1, row);
                Answer("매수금액 : 500,000", DialogResult.Yes);
                Ui.Until(() => Orders("buy").Length == 1, "the buy at the broker");
                Assert.Equal("005930 7 70500 open", string.Join(" ", new[] { "code", "qty", "price", "status" }.Select(k => (string)Orders("buy")[0][k])));

                Ui.Run(() => main.Form.Ws_OnMessageTradingView("{\"ticker\":\"005930\",\"exchange\":\"KRX\",\"action\":\"buy\",\"price\":\"71000\"}"));
                QueryAccount(main, 1);
                ClickCell(main, "stockDataGridView_CellContentClick_1", "stockDataGridView", 2, 0);
                Answer("매도수량 : 3", DialogResult.Yes);
                Ui.Until(() => Orders("sell").Length == 1, "the sell at the broker");
                Assert.Equal("000660 3 182500 open", string.Join(" ", new[] { "code", "qty", "price", "status" }.Select(k => (string)Orders("sell")[0][k])));

                string[] lists = { "conditionItemDataGridView", "autoDataGridView", "tradingViewGridView" };
                Ui.WaitFor(() => lists.All(g => main.Get<DataGridView>(g).RowCount > 0), "rows in the lists");
                main.Click("buyResetButton");
                Assert.All(lists.Concat(new[] { "conditionISellDataGridView" }), g => Assert.Equal(0, Ui.Run(() => main.Get<DataGridView>(g).RowCount)));
                Assert.Empty(main.Get<System.Collections.IList>("buyItemList"));

                var outstanding = main.Get<DataGridView>("outstandingDataGridView");
                Ui.WaitFor(() => outstanding.RowCount == 2, "the two unfilled orders in their grid");
                foreach (string side in new[] { "buy", "sell" })
                {
                    string type = side == "buy" ? "매수" : "매도";
                    Ui.Run(() => main.Call("outstandingDataGridView_CellContentClick", outstanding, new DataGridViewCellEventArgs(0,
                        Enumerable.Range(0, outstanding.RowCount).First(i => outstanding["미체결_주문구분", i].Value.ToString().Contains(type)))));
                    Ui.Until(() => (string)Orders(side)[0]["status"] == "cancelled", "the " + side + " cancelled at the broker");
                }
            }
        }

        private static void SeedThreeHoldings()
        {
            Stub.Control("holding?code=005930&qty=10&price=70000");
            Stub.Control("holding?code=000660&qty=7&price=180000");
            Stub.Control("holding?code=035720&qty=20&price=44000");
        }

        /// <summary>A click on a check-box cell of the holdings grid: the cell becomes current, and the grid's own content click
        /// toggles the box and raises CellContentClick, as the mouse does.</summary>
        private static void Tick(Main main, string column, int index, string code) => Ui.Run(() =>
        {
            var grid = main.Get<DataGridView>("stockDataGridView");
            int row = Row(main, code);
            grid.CurrentCell = grid[column, row];
            typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { new DataGridViewCellEventArgs(index, row) });
        });

        private static void QueryAccount(Main main, int rows)
        {
            main.Click("requestButton");
            Ui.WaitFor(() => main.Get<DataGridView>("stockDataGridView").RowCount == rows, rows + " holdings in the grid");
        }

        private static int Row(Main main, string code) => Ui.Run(() =>
        {
            var grid = main.Get<DataGridView>("stockDataGridView");
            return Enumerable.Range(0, grid.RowCount).First(i => code.Equals(grid["잔고_종목코드", i].Value));
        });

        /// <summary>A click on a grid cell, through the form's handler; posted, as the handler may wait on a message box.</summary>
        private static void ClickCell(Main main, string handler, string grid, int column, int row)
        {
            MethodInfo method = typeof(MainForm).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic);
            Ui.Post(() => method.Invoke(main.Form, new object[] { main.Get<DataGridView>(grid), new DataGridViewCellEventArgs(column, row) }));
        }

        /// <summary>Answers the open message box holding the text, as a click on its button would.</summary>
        private static void Answer(string text, DialogResult answer)
        {
            Ui.WaitFor(() => MessageBoxes().Any(f => BoxText(f).Contains(text)), "a message box with " + text);
            Ui.Run(() =>
            {
                Form box = MessageBoxes().First(f => BoxText(f).Contains(text));
                box.DialogResult = answer;
            });
        }

        private static Form[] MessageBoxes() => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray();

        private static string BoxText(Form box) =>
            box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(box) as string ?? box.Text;

        private static JToken Holding(string code) => Stub.State()["holdings"].FirstOrDefault(h => (string)h["code"] == code);

        private static JToken[] Orders(string side) => Stub.State()["orders"].Where(o => (string)o["side"] == side).ToArray();
    }
}
