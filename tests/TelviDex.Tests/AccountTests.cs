using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TelviDex.Tests
{
    public class AccountTests
    {
        // J4: 계좌조회 fills the holdings grid, the totals, the unfilled orders and today's realised P/L from the broker.
        [Fact]
        public void AccountQueryShowsTheBrokersHoldingsOrdersAndProfit()
        {
            using (var main = new Main())
            {
                main.LoginBehindLicence();
                string account = main.Get<Label>("accountLabel").Text;
                Stub.Control("holding?code=005930&qty=10&price=70000");
                Stub.Control("holding?code=000660&qty=5&price=180000");
                // A sale today (2 of 000660 at the market, 182,000) and a resting limit sell (3 of 005930 at 80,000), sent as the program sends orders.
                Assert.NotNull(Common.openApi.SendOrderAndWait("매도", account, 2, "000660", 2, 0, "03", "").Result);
                Assert.NotNull(Common.openApi.SendOrderAndWait("매도", account, 2, "005930", 3, 80000, "00", "").Result);
                WaitForOwnRefresh(main);
                Ui.Run(() =>
                {
                    main.Get<DataGridView>("stockDataGridView").Rows.Clear();
                    main.Get<DataGridView>("outstandingDataGridView").Rows.Clear();
                    main.Get<DataGridView>("dayDataGridView").Rows.Clear();
                    main.Get<Label>("amountLabel5").Text = "";
                });

                // The first text the rate label gets from the query (timer1 recomputes it every second afterwards).
                var rates = new List<string>();
                Ui.Run(() => main.Get<Label>("amountLabel5").TextChanged += (s, e) => rates.Add(((Label)s).Text));
                main.Click("requestButton");
                Ui.WaitFor(() => main.Get<DataGridView>("stockDataGridView").RowCount == 2
                    && main.Get<DataGridView>("outstandingDataGridView").RowCount == 1
                    && main.Get<DataGridView>("dayDataGridView").RowCount == 1, "the three grids");

                var holdings = Rows(main, "stockDataGridView", "잔고_종목코드", "잔고_종목명", "잔고_보유수량", "잔고_가능수량", "잔고_수익률", "잔고_평가손익");
                Assert.Contains("005930|삼성전자|10|7|1.21|10,000", holdings);
                Assert.Contains("000660|SK하이닉스|3|3|0.89|6,000", holdings);
                Assert.Equal("1,240,000|1,256,000|16,000|11,620,000|2",
                    Ui.Run(() => string.Join("|", new[] { "amountLabel1", "amountLabel2", "amountLabel3", "amountLabel4", "totalStockCountLabel" }.Select(l => main.Get<Label>(l).Text))));
                Assert.Equal("1.29", Ui.Run(() => rates.First()));
                Assert.Equal(new[] { "005930|삼성전자|3|80,000|3|-매도" },
                    Rows(main, "outstandingDataGridView", "미체결_종목코드", "미체결_종목명", "미체결_주문수량", "미체결_주문가격", "미체결_미체결수량", "미체결_주문구분"));
                Assert.Equal(new[] { "000660|SK하이닉스|2|180,000|182,000|4,000" },
                    Rows(main, "dayDataGridView", "당일_종목코드", "당일_종목명", "당일_체결량", "당일_매입단가", "당일_체결가", "당일_당일매도손익"));
                Assert.Equal("4,000", main.Get<Label>("amountLabel6").Text);

                // Under its previous close the broker signs the price; the unfilled order shows it without the sign.
                Stub.Control("price?code=005930&price=69000");
                main.Click("requestButton");
                Ui.WaitFor(() => Rows(main, "outstandingDataGridView", "미체결_현재가").SequenceEqual(new[] { "69,000" }), "the unsigned price");
            }
        }

        // J4: each tab of tabControl1 reloads its own grid from the broker when it is selected.
        [Fact]
        public void SelectingATabReloadsItsGrid()
        {
            using (var main = new Main())
            {
                main.LoginBehindLicence();
                string account = main.Get<Label>("accountLabel").Text;
                Stub.Control("holding?code=005930&qty=10&price=70000");
                Assert.NotNull(Common.openApi.SendOrderAndWait("매도", account, 2, "005930", 3, 80000, "00", "").Result);
                Assert.NotNull(Common.openApi.SendOrderAndWait("매도", account, 2, "005930", 2, 0, "03", "").Result);
                WaitForOwnRefresh(main);

                // The broker's state changes without a notice to the program: no orders, no sales, another holding.
                Stub.Control("reset");
                Stub.Control("holding?code=035420&qty=2&price=190000");
                var tabs = main.Get<TabControl>("tabControl1");
                Ui.Run(() => tabs.SelectedIndex = 1);
                Ui.WaitFor(() => main.Get<DataGridView>("outstandingDataGridView").RowCount == 0, "the unfilled orders reloaded");
                Ui.Run(() => tabs.SelectedIndex = 2);
                Ui.WaitFor(() => main.Get<DataGridView>("dayDataGridView").RowCount == 0, "today's sales reloaded");
                Assert.Equal(new[] { "005930" }, Rows(main, "stockDataGridView", "잔고_종목코드"));
                Ui.Run(() => tabs.SelectedIndex = 0);
                Ui.WaitFor(() => Rows(main, "stockDataGridView", "잔고_종목코드").SequenceEqual(new[] { "035420" }), "the holdings reloaded");
            }
        }

        // J4: without a login, or without an account, 계좌조회 shows the code's own warning.
        [Fact]
        public void AccountQueryNeedsLoginAndAccount()
        {
            using (var main = new Main())
            {
                // Enabled as a successful licence check would; the warning is shown inside the click.
                Ui.Run(() => main.Get<Button>("requestButton").Enabled = true);
                Ui.Post(() => main.Get<Button>("requestButton").PerformClick());
                Ui.WaitForMessageBox("먼저 키움 로그인 하시기 바랍니다.");

                main.LoginBehindLicence();
                // As after a login whose broker gave no account number.
                Ui.Run(() => main.Get<Label>("accountLabel").Text = "");
                Ui.Post(() => main.Get<Button>("requestButton").PerformClick());
                Ui.WaitForMessageBox("계좌번호를 선택 하시기 바랍니다.");
            }
        }

        // Order notices make the program query by itself (at once on a fill, within 3 s on 접수); waits until that is over.
        private static void WaitForOwnRefresh(Main main) => Ui.WaitFor(() => !main.Get<bool>("isRequestAccount")
            && main.Get<DataGridView>("dayDataGridView").RowCount == 1 && main.Get<DataGridView>("outstandingDataGridView").RowCount == 1, "the program's own refresh");

        private static string[] Rows(Main main, string grid, params string[] columns) => Ui.Run(() =>
        {
            var view = main.Get<DataGridView>(grid);
            return Enumerable.Range(0, view.RowCount).Select(i => string.Join("|", columns.Select(c => view[c, i].Value?.ToString()))).ToArray();
        });
    }
}
