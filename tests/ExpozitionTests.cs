using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ITINConnection;
using ITINMatrixConnector;
using SmartX;
using Xunit;
using Window = Expozition.WinOptWnd;

namespace Tests
{
    /// <summary>The hedge manager, created by the host stand-in with the sample data.</summary>
    public class ExpozitionTests : IDisposable
    {
        /// <summary>
        /// Every Host.Field(Table, ...) call below finds its field by name, so renaming a field of
        /// Win_Opt breaks these tests only when they run, not when they compile.
        /// </summary>
        private static readonly Type Table = typeof(Window).GetNestedType("Win_Opt", BindingFlags.NonPublic);
        /// <summary>
        /// GetValue(null) only works because DATA_PATH is a static field; an instance field would
        /// make this initializer throw and fail every test in the class.
        /// </summary>
        private static readonly string Settings = (string)typeof(Window).GetField("DATA_PATH", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        private Window _window;

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so this delete gives every test
        /// a start with no saved settings.
        /// </summary>
        public ExpozitionTests() { File.Delete(Settings); }

        public void Dispose()
        {
            // _window stays null only if a test never opened one. Disposing can show a message
            // box, as the strategy-cancel test shows, so it runs inside Host.Dialogs.
            if (_window != null) Host.Dialogs(_window.Dispose);
            File.Delete(Settings);
        }

        /// <summary>
        /// The change callback edits the market data before the connection, so one test can add an
        /// order or security without touching the others.
        /// </summary>
        private Window Open(Action<ITINDataModel.MarketData> change = null)
        {
            Host.Connect(change);
            return _window = Host.Open<Window>();
        }

        /// <summary>
        /// U2 is read again on each access, so after a reopen it returns the field's current value
        /// rather than the one from the first window.
        /// </summary>
        private static Expozition.UserControl2 U2 { get { return Host.Field<Expozition.UserControl2>(Table, "U2"); } }
        /// <summary>
        /// Inner is the table form that Host.Tick, Host.Rows and Host.Grid read and that
        /// SaveSettings and ShowMenu are called on.
        /// </summary>
        private Form Inner { get { return (Form)typeof(Window).GetField("_tablePlugin", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_window); } }

        /// <summary>
        /// Only mark_order_id differs between uses: with 6000042 exit is refused and dispose
        /// cancels the order, with 7000000 exit goes ahead, and 6000001 is kept by the portfolio
        /// listener.
        /// </summary>
        private static MyOrder Strategy(long mark)
        {
            return new MyOrder { id = 900, mark_order_id = mark, portfolio = "ST-002", security = "Si-3.27_FT", active = true };
        }

        [Fact]
        public void Opens_once_with_the_saved_strategies_stopped()
        {
            Open();
            // The row's last column, the state, is Запущена; the settings are saved with it, then
            // the window is disposed and opened again.
            U2.dataTable2.Rows.Add("Хедж Si", "Si-3.27", "ST-002", "0", "-3.2", "2", "0.5", "", "", "", "Запущена");
            Host.Call(Inner, "SaveSettings", Settings);
            _window.Dispose();
            Open();
            Assert.Equal("Остановлена", U2.dataTable2.Rows.Cast<DataRow>().Single()["Состояние"]);
            Host.Tick(Inner);
            Dictionary<string, string> row = Host.Rows(Inner).Single();
            // Tracing the stored row into the grid: Teort_pr shows the state, Types the fifth
            // value (-3.2), CPF the fourth (0), Strk the sixth (2), and Garb a single space.
            Assert.Equal(new[] { "Хедж Si", "Si-3.27", "ST-002", "Остановлена", "-3.2", "0", "2", " " },
                new[] { "Strategia", "B_A", "Instrmt", "Teort_pr", "Types", "CPF", "Strk", "Garb" }.Select(c => row[c]));
            Assert.Equal(System.Drawing.Color.White.ToArgb(), Host.Grid(Inner).Rows[0].Cells[0].Style.BackColor.ToArgb());
            Assert.Equal(System.Drawing.Color.WhiteSmoke.ToArgb(), Host.Grid(Inner).Rows[1].Cells[0].Style.BackColor.ToArgb());
            // A second Open of the same type returns null while the first window is still open,
            // and that window stays visible.
            Assert.Null(Program.Open(typeof(Window)));
            Assert.True(_window.Visible);
        }

        [Fact]
        public void A_bad_settings_file_only_raises_the_alert()
        {
            File.WriteAllText(Settings, "<Win_Opt><Params");
            StringWriter console = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(console);
            try { Open(); }
            finally { Console.SetOut(stdout); }
            Assert.Contains("Error: Ошибка загрузки настроек меджера рехеджирования", console.ToString());
            Assert.Empty(U2.dataTable2.Rows);
        }

        [Fact]
        public void Connect_pairs_every_future_with_every_portfolio_and_requests_the_portfolios()
        {
            Open();
            // The expected list pairs each future with each portfolio, futures in order and
            // portfolios in order within each; the 7 positions and orders 101 and 102 come from
            // the sample data.
            Assert.Equal(new[] { "BR-3.27 RF-001", "BR-3.27 ST-002", "RTS-3.27 RF-001", "RTS-3.27 ST-002", "Si-3.27 RF-001", "Si-3.27 ST-002" },
                U2.dataTable1.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
            Assert.Equal(7, Host.Field<Dictionary<string, OpenPos>>(Table, "mOpenPos").Count);
            Assert.Equal(new long[] { 101, 102 }, Host.Field<Dictionary<long, MyOrder>>(Table, "mMyOrders").Keys.OrderBy(k => k));
        }

        [Fact]
        public void Exit_is_refused_only_while_a_strategy_order_exists()
        {
            Open(data => data.Orders.Add(Strategy(6000042)));
            // exited starts as true, so the assertion that follows proves Exit really returned
            // false and did not just leave the flag unset.
            bool exited = true;
            Assert.Equal(new[] { " На Менеджер рехеджирования запущены стратегии !" }, Host.Dialogs(() => exited = Program.Exit()));
            Assert.False(exited);
            // Disposing here cancels the strategy order before the window is opened again with an
            // order whose mark is not a strategy mark.
            Host.Dialogs(_window.Dispose);
            Open(data => data.Orders.Add(Strategy(7000000)));
            Assert.True(Program.Exit());
        }

        [Fact]
        public void Application_exit_writes_the_settings()
        {
            Open();
            U2.dataTable2.Rows.Add("Хедж RTS", "RTS-3.27", "RF-001");
            // Exit saves only the host template and does not run the window's own save; the window
            // writes its settings from its ApplicationExit handler, which the test calls directly.
            Assert.True(Program.Exit());
            // What Application.ApplicationExit calls once the host's message loop has ended.
            Host.Call(_window, "Application_ApplicationExit", null, EventArgs.Empty);
            string saved = File.ReadAllText(Settings);
            Assert.Contains("<Params Base_Acyive=\"All\" Date_Expir=\"\" Portf=\"Select a portfolio\" />", saved);
            Assert.Contains("Хедж RTS", saved);
        }

        [Fact]
        public void Closing_hides_and_dispose_cancels_the_strategy_orders()
        {
            Open(data => data.Orders.Add(Strategy(6000042)));
            // Close only hides the window; disposing is what cancels the strategy orders and shows
            // the message.
            _window.Close();
            Assert.False(_window.IsDisposed);
            Assert.False(_window.Visible);
            Assert.Equal(new[] { "Запущенные в 'Менеджер рехеджирования' автоматы волатильности остановлены, заявки автоматов сняты" },
                Host.Dialogs(_window.Dispose));
            Orders orders = new Orders();
            // The stub connector's CancelOrder sets active to false on the shared order at once
            // and only posts the listener update. This request therefore already sees order 900
            // inactive without waiting for the message loop.
            Program.DataManager.RequestPortfolio("ST-002", orders);
            Assert.False(orders.Active(900));
            Program.DataManager.RequestPortfolio("RF-001", orders);
            // Order 101 in RF-001 stays active, because only strategy orders are cancelled.
            Assert.True(orders.Active(101));
        }

        [Fact]
        public void Portfolio_listener_keeps_active_option_and_futures_orders_and_open_positions()
        {
            Open();
            Dictionary<long, MyOrder> orders = Host.Field<Dictionary<long, MyOrder>>(Table, "mMyOrders");
            Dictionary<string, OpenPos> positions = Host.Field<Dictionary<string, OpenPos>>(Table, "mOpenPos");
            // A separate portf instance updates the same dictionaries the window reads, so its
            // calls show up in orders and positions.
            IPortfolioListener listener = new Expozition.portf();
            listener.SetMyOrders(new[] { Strategy(6000001), new MyOrder { id = 2, security = "SBER", active = true }, new MyOrder { id = 101 } });
            // Trace: 900 is active and is kept, SBER is not an option or future and is skipped,
            // and 101 is inactive and is removed, leaving 102 and 900.
            Assert.Equal(new long[] { 102, 900 }, orders.Keys.OrderBy(k => k));
            listener.SetOpenPos(new[]
            {
                new OpenPos { security = "SBER", portfolio = "X", amount = 5 },
                new OpenPos { security = "Si95000C7", portfolio = "ST-002", amount = 0 },
                new OpenPos { security = "UNKNOWN", portfolio = "X", amount = 0 },
            });
            // Position keys are the security followed by the portfolio. Of the three positions,
            // SBER and UNKNOWN are not stored, and the zero-amount Si95000C7 removes its entry, so
            // 7 becomes 6.
            Assert.False(positions.ContainsKey("SBERX"));
            Assert.False(positions.ContainsKey("Si95000C7ST-002"));
            Assert.Equal(6, positions.Count);
        }

        [Fact]
        public void A_quarterly_option_quote_is_priced_by_the_smile_at_its_future()
        {
            Open(data => data.Securities.Add(new Security { code = "RI125000C7Q", tiker = "RTS-3.27_180327CA125000", security_type = "OPT", maturity = new DateTime(2027, 3, 18, 18, 45, 0), strike = 125000, step = 10 }));
            Win_Opt.UserControl1 u1 = Host.Field<Win_Opt.UserControl1>(Table, "U1");
            // The thirteenth column holds the future price, 120000, for the option's strike of
            // 125000.
            u1.dataTable13.Rows.Add("RTS-3.27", "RTS-3.27", null, null, null, null, null, null, null, null, null, null, "120000");
            // The RTS smile is switched on and set to samt 25 with betta and lambda at zero.
            Host.Field<Dictionary<string, bool>>(Table, "bVolat")["RTS.vlt"] = true;
            Host.Field<Expozition.Volat[]>(Table, "tVolat")[0] = new Expozition.Volat { start = true, name = "RTS-3.27", samt = "25", betta = "0", lambda = "0", max = "45", min = "20" };
            Host.Call(Inner, "UpSignature", "RI125000C7Q");
            Host.Field<Expozition.post>(Table, "r1").QuoteUpdate(new Quote { security_name = "RI125000C7Q", bid = 4900, ask = 5100, offer_price = 5000, yield = 30 });
            DataRow row = u1.dataTable1.Rows.Cast<DataRow>().Single(r => (string)r[1] == "RI125000C7Q");
            // The fourth and fifth columns take the quote's bid and ask. The eighth column is
            // expected to hold 25, the smile's samt, and not the quote's yield of 30.
            Assert.Equal(new[] { "4900", "5100", "25" }, new[] { row[3], row[4], row[7] });
        }

        [Fact]
        public void Trade_window_splits_the_option_code_at_its_last_M()
        {
            Open();
            Host.Field<Win_Opt.UserControl1>(Table, "U1").dataTable8.Rows.Add("MIX-3.27_FT", "MIX-3.27M180327CA2800");
            Host.Tick(Inner);
            // Selecting the first cell gives ShowMenu a current row; the trade form it opens is
            // closed straight away.
            Host.Grid(Inner).CurrentCell = Host.Grid(Inner)[0, 0];
            Host.Call(Inner, "ShowMenu", null, EventArgs.Empty);
            Application.OpenForms.OfType<Win_Opt.Form1>().Last().Close();
            // Splitting at the first M would give an empty base because MIX starts with M;
            // splitting at the last M gives MIX-3.27 and M180327, and the strike 2800 follows CA.
            Assert.Equal(new[] { "MIX-3.27", "M180327", "2800" }, new[] { "Bas_active", "Expir_date_Bas_active", "Active_Strike" }.Select(f => Host.Field<string>(Table, f)));
        }

        [Fact]
        public void Book_snapshot_is_stored_for_a_listed_security()
        {
            Open();
            Win_Opt.UserControl1 u1 = Host.Field<Win_Opt.UserControl1>(Table, "U1");
            u1.dataTable4.Rows.Add("Other");
            u1.dataTable4.Rows.Add("Si95000C7");
            ((IBidAskSubscriber)new Expozition.BidAsk()).updateBidask(new BidaskSnapshot
            {
                security = "Si95000C7",
                snapshot = { new BidAsk { price = 1900, volume = 3, type = BidAskType.BID }, new BidAsk { price = 1950, volume = 5, type = BidAskType.ASK } }
            });
            double[,,] bid = Host.Field<double[,,]>(Table, "dBid");
            double[,,] ask = Host.Field<double[,,]>(Table, "dAsk");
            // Si95000C7 is the second row of dataTable4, so its book goes to index 1: price at
            // [1,0,0] and volume at [1,0,1], for bid and ask alike.
            Assert.Equal(new[] { 1900.0, 3, 1950, 5 }, new[] { bid[1, 0, 0], bid[1, 0, 1], ask[1, 0, 0], ask[1, 0, 1] });
            // The Other row at index 0 is not written, so it stays at zero.
            Assert.Equal(0, bid[0, 0, 0]);
        }
    }
}
