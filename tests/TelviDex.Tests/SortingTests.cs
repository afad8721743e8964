using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TelviDex.Tests
{
    public class SortingTests
    {
        // J15: a header click on a numeric column of each grid orders the rows by number, not by text:
        // "-500", "0.25", "0.5", "9,000", "10,000", "100,000" (text would put "9,000" last); a second click reverses it.
        // Mono raises no SortCompare and its own sort leaves values less than 1 apart as they were: the form's handlers sort there too.
        [Fact]
        public void NumericColumnsOfEveryGridSortAsNumbers()
        {
            var numeric = new[]
            {
                ("stockDataGridView", new[] { "잔고_평가손익", "잔고_수익률", "잔고_매입가", "잔고_보유수량", "잔고_가능수량", "잔고_현재가", "잔고_매입금액", "잔고_평가금액", "잔고_분할매수횟수", "잔고_분할매수횟수이익", "잔고_목표수익율", "잔고_스탑기준율" }),
                ("outstandingDataGridView", new[] { "미체결_주문수량", "미체결_주문가격", "미체결_미체결수량", "미체결_현재가" }),
                ("dayDataGridView", new[] { "당일_체결량", "당일_매입단가", "당일_체결가", "당일_당일매도손익", "당일_손익율" }),
                ("conditionItemDataGridView", new[] { "조건종목_현재가", "조건종목_등락률", "조건종목_거래량", "조건종목_전일대비", "조건종목_거래대금", "조건종목_편입횟수" }),
                ("conditionISellDataGridView", new[] { "매도조건_현재가", "매도조건_가능수량" }),
                ("autoDataGridView", new[] { "자동_수량", "자동_금액" }),
            };
            using (var main = new Main())
            {
                foreach (var (gridName, columns) in numeric)
                {
                    var grid = main.Get<DataGridView>(gridName);
                    Ui.Run(() =>
                    {
                        // Each row holds one value in every cell, written as the program writes numbers (N0).
                        foreach (string value in new[] { "10,000", "0.5", "9,000", "100,000", "0.25", "-500" })
                            grid.Rows[grid.Rows.Add()].Cells.Cast<DataGridViewCell>().ToList().ForEach(c => c.Value = value);
                        foreach (string column in columns)
                        {
                            ClickHeader(grid, column);
                            Assert.Equal("-500 0.25 0.5 9,000 10,000 100,000 " + column, string.Join(" ", Enumerable.Range(0, grid.RowCount).Select(i => grid[column, i].Value)) + " " + column);
                            ClickHeader(grid, column);
                            Assert.Equal("100,000 " + column, grid[column, 0].Value + " " + column);
                        }
                    });
                }
            }
        }

        private static void ClickHeader(DataGridView grid, string column) =>
            typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[]
            {
                new DataGridViewCellMouseEventArgs(grid.Columns[column].Index, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0))
            });

        // J15: the basic order settings have tool tips, and the tool-tip box switches them on and off.
        [Fact]
        public void ToolTipBoxSwitchesTheToolTips()
        {
            using (var main = new Main())
            {
                Ui.Run(() =>
                {
                    foreach (string control in new[] { "onceAmountNumericUpDown", "totalCountNumericUpDown", "optionBuyComboBox", "optionSellComboBox",
                        "buyHogaNumericUpDown", "sellHogaNumericUpDown", "takeProfitNumericUpDown", "stopLossNumericUpDown", "startProfitNumericUpDown",
                        "stopProfitNumericUpDown", "buyWaitSecondNumericUpDown", "sellWaitSecondNumericUpDown" })
                        Assert.NotEmpty(main.Get<ToolTip>("toolTip1").GetToolTip(main.Get<Control>(control)));
                    var box = main.Get<CheckBox>("toolTipShowCheckBox");
                    foreach (bool on in new[] { !box.Checked, box.Checked })
                    {
                        box.Checked = on;
                        Assert.Equal(on, main.Get<ToolTip>("toolTip1").Active);
                    }
                });
            }
        }
    }
}
