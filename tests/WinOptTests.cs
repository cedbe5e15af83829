using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ITINConnection;
using ITINMatrixConnector;
using Nevron.UI.WinForm.Controls;
using SmartX;
using Xunit;
using Plugin = Win_Opt.Win_Opt;

namespace Tests
{
    /// <summary>Part 3, "Общий портфель опционов", opened in the host stand-in with the sample data.</summary>
    public class WinOptTests : IDisposable
    {
        private Plugin _plugin;

        public void Dispose() { _plugin?.Dispose(); }

        private Plugin Open(Action<ITINDataModel.MarketData> change = null)
        {
            Host.Connect(change);
            return _plugin = Host.Open<Plugin>();
        }

        private static void Select(NComboBoxCommand combo, string text) { combo.HostedControl.Text = text; }

        /// <summary>Selects a portfolio and ticks twice: once to register unknown instruments, once to show them.</summary>
        private List<Dictionary<string, string>> Show(string portfolio)
        {
            Select(Plugin.U1.nComboBoxCommand3, portfolio);
            Host.Tick(_plugin);
            Host.Tick(_plugin);
            return Host.Rows(_plugin);
        }

        [Fact]
        public void Opens_once_and_refuses_a_second_instance()
        {
            Open();
            Assert.Equal("Общий портфель опционов", _plugin.Text);
            Form second = null;
            List<string> dialogs = Host.Dialogs(() => second = Program.Open(typeof(Plugin)));
            Assert.Null(second);
            Assert.Equal(new[] { "Данный плагин уже запущен" }, dialogs);
        }

        [Fact]
        public void Connect_lists_bases_with_live_options_and_unified_account_portfolios()
        {
            Open();
            NComboBoxItemCollection bases = Plugin.U1.nComboBoxCommand1.Items;
            Assert.Equal(new[] { "All", "BR-3.27", "RTS-3.27", "Si-3.27" }, Enumerable.Range(0, bases.Count).Select(i => bases[i].ToString()));
            NComboBoxItemCollection portfolios = Plugin.U1.nComboBoxCommand3.Items;
            // MO-100 stands for its slave RF-001; ST-002 is listed as it is; RF-001 is a slave.
            Assert.Equal(new[] { "Выберите портфель", "MO-100", "ST-002" }, Enumerable.Range(0, portfolios.Count).Select(i => portfolios[i].ToString()));
            Assert.Equal("All", Plugin.U1.nComboBoxCommand1.ControlText);
            Assert.Equal("Выберите портфель", Plugin.U1.nComboBoxCommand3.ControlText);
        }

        [Fact]
        public void Connect_without_unified_accounts_lists_rf_and_st_accounts()
        {
            Open(data => data.Accounts.ForEach(a => a.edpId = ""));
            NComboBoxItemCollection portfolios = Plugin.U1.nComboBoxCommand3.Items;
            Assert.Equal(new[] { "Выберите портфель", "RF-001", "ST-002" }, Enumerable.Range(0, portfolios.Count).Select(i => portfolios[i].ToString()));
            Assert.Equal(7, Show("RF-001").Count + Show("ST-002").Count);
        }

        [Fact]
        public void Positions_show_after_their_instruments_are_registered()
        {
            Open();
            Select(Plugin.U1.nComboBoxCommand3, "ST-002");
            Host.Tick(_plugin);
            // The first tick registers the options; only the future, whose base row an option
            // registered before it, shows at once.
            Assert.Equal(new[] { "F" }, Host.Rows(_plugin).Select(r => r["CPF"]));
            Host.Tick(_plugin);
            List<Dictionary<string, string>> rows = Host.Rows(_plugin);
            Assert.Equal(4, rows.Count);
            Dictionary<string, string> call = rows.Single(r => r["Instrmt"] == "Si-3.27M180327CA95000");
            Assert.Equal("Si-3.27_FT", call["B_A"]);
            Assert.Equal("short", call["Types"]);
            Assert.Equal("CA", call["CPF"]);
            Assert.Equal("95000", call["Strk"]);
            Assert.Equal("-5", call["Amount"]);
            Assert.Equal("6300", call["BGO"]);
            Assert.Equal("-10500", call["Balanse_pr"]);
            Assert.Equal("-9600", call["Market_pr"]);
            Assert.Equal("0", call["Inner_pr"]);
            Assert.Equal("M180327", call["Expir"]);
            Assert.Equal("900", call["PandL"]);
            Dictionary<string, string> future = rows.Single(r => r["CPF"] == "F");
            Assert.Equal(new[] { "Si-3.27_FT", "short", "-2", "", "800" }, new[] { future["Instrmt"], future["Types"], future["Amount"], future["Strk"], future["PandL"] });
            Assert.Equal(Color(System.Drawing.Color.GreenYellow), Color(CellColor("PandL", rows.IndexOf(call))));
        }

        [Fact]
        public void Unified_account_shows_its_slave_portfolio_with_exposure_signed_by_direction()
        {
            Open();
            List<Dictionary<string, string>> rows = Show("MO-100");
            Assert.Equal(3, rows.Count);
            Assert.All(rows, r => Assert.StartsWith("RTS-3.27", r["Instrmt"]));
            double longCall = double.Parse(rows.Single(r => r["CPF"] == "CA")["Expoz"]);
            double shortPut = double.Parse(rows.Single(r => r["CPF"] == "PA")["Expoz"]);
            Assert.InRange(longCall, 0.01, 3);
            Assert.InRange(shortPut, 0.01, 2);
            rows = Show("ST-002");
            double shortCall = double.Parse(rows.Single(r => r["CPF"] == "CA" && r["B_A"] == "Si-3.27_FT")["Expoz"]);
            double longPut = double.Parse(rows.Single(r => r["CPF"] == "PA")["Expoz"]);
            Assert.InRange(shortCall, -5, -0.01);
            Assert.InRange(longPut, -4, -0.01);
            // Time value is theoretical value less intrinsic value, both signed by direction.
            Dictionary<string, string> put = rows.Single(r => r["CPF"] == "PA");
            Assert.Equal(double.Parse(put["Teort_pr"]) - double.Parse(put["Inner_pr"]), double.Parse(put["Timer_pr"]), 6);
            Assert.Equal((100000 - 92000) * 4, double.Parse(put["Inner_pr"]));
        }

        [Fact]
        public void Filters_by_base_expiry_strike_and_type()
        {
            Open();
            Assert.Equal(4, Show("ST-002").Count);
            Select(Plugin.U1.nComboBoxCommand1, "BR-3.27");
            Assert.Equal(new[] { "BR-3.27M180327CA72.5" }, Show("ST-002").Select(r => r["Instrmt"]));
            Select(Plugin.U1.nComboBoxCommand1, "All");
            Select(Plugin.U1.nComboBoxCommand2, "M190327");
            Assert.Equal(new[] { "Si-3.27_FT" }, Show("ST-002").Select(r => r["Instrmt"]));
            Select(Plugin.U1.nComboBoxCommand2, "M180327");
            Select(Plugin.U1.nComboBoxCommand4, "95000");
            Assert.Equal(new[] { "Si-3.27M180327CA95000" }, Show("ST-002").Select(r => r["Instrmt"]));
            Select(Plugin.U1.nComboBoxCommand4, "All");
            Select(Plugin.U1.nComboBoxCommand5, "PA");
            Assert.Equal(new[] { "Si-3.27M180327PA100000" }, Show("ST-002").Select(r => r["Instrmt"]));
        }

        [Fact]
        public void Quotes_update_the_theoretical_value()
        {
            Open();
            Show("ST-002");
            foreach (IQuotesSubscriber subscriber in Program.DataManager.QuoteSubscribers("Si95000C7"))
                subscriber.QuoteUpdate(new Quote { security_name = "Si95000C7", bid = 2400, ask = 2600, offer_price = 2500, yield = 21.5 });
            Dictionary<string, string> call = Show("ST-002").Single(r => r["Instrmt"] == "Si-3.27M180327CA95000");
            Assert.Equal("-12500", call["Teort_pr"]);
            Assert.Equal("21.5", call["Volat"]);
        }

        [Fact]
        public void Closing_is_refused_while_own_orders_exist_and_dispose_cancels_them()
        {
            Open();
            Show("MO-100");
            _plugin.Close();
            Assert.False(_plugin.IsDisposed);
            Assert.NotEmpty(Program.DataManager.QuoteSubscribers("RI120000C7"));
            _plugin.Dispose();
            Assert.Empty(Program.DataManager.QuoteSubscribers("RI120000C7"));
            Orders orders = new Orders();
            Program.DataManager.RequestPortfolio("RF-001", orders);
            Assert.False(orders.Active(101));
            Assert.True(orders.Active(102));
        }

        [Fact]
        public void Template_keeps_the_selections()
        {
            Open();
            Select(Plugin.U1.nComboBoxCommand1, "Si-3.27");
            Select(Plugin.U1.nComboBoxCommand3, "ST-002");
            Assert.True(Program.Exit());
            Assert.True(_plugin.IsDisposed);
            _plugin = Host.Open<Plugin>();
            Assert.Equal("Si-3.27", Plugin.U1.nComboBoxCommand1.ControlText);
            Assert.Equal("ST-002", Plugin.U1.nComboBoxCommand3.ControlText);
        }

        [Fact]
        public void Portfolio_listener_keeps_active_option_and_futures_orders_and_open_positions()
        {
            Open();
            Dictionary<long, MyOrder> orders = Host.Field<Dictionary<long, MyOrder>>(typeof(Plugin), "mMyOrders");
            Dictionary<string, OpenPos> positions = Host.Field<Dictionary<string, OpenPos>>(typeof(Plugin), "mOpenPos");
            IPortfolioListener listener = new Win_Opt.portf();
            listener.SetMyOrders(new[]
            {
                new MyOrder { id = 1, security = "Si90000P7", active = true },
                new MyOrder { id = 2, security = "SBER", active = true },
                new MyOrder { id = 101, security = "SBER", active = false },
            });
            Assert.True(orders.ContainsKey(1));
            Assert.False(orders.ContainsKey(2));
            Assert.False(orders.ContainsKey(101));
            listener.SetOpenPos(new[] { new OpenPos { security = "Si90000P7", portfolio = "X", amount = 1 }, new OpenPos { security = "SBER", portfolio = "X", amount = 1 } });
            Assert.True(positions.ContainsKey("Si90000P7X"));
            Assert.False(positions.ContainsKey("SBERX"));
            listener.SetOpenPos(new[] { new OpenPos { security = "Si90000P7", portfolio = "X", amount = 0 } });
            Assert.False(positions.ContainsKey("Si90000P7X"));
        }

        [Fact]
        public void Book_snapshot_is_stored_for_a_listed_security()
        {
            Open();
            Plugin.U1.dataTable4.Rows.Add("Other");
            Plugin.U1.dataTable4.Rows.Add("Si95000C7");
            ((IBidAskSubscriber)new Win_Opt.BidAsk()).updateBidask(new BidaskSnapshot
            {
                security = "Si95000C7",
                snapshot = { new BidAsk { price = 1900, volume = 3, type = BidAskType.BID }, new BidAsk { price = 1890, volume = 4, type = BidAskType.BID }, new BidAsk { price = 1950, volume = 5, type = BidAskType.ASK } }
            });
            double[,,] bid = Host.Field<double[,,]>(typeof(Plugin), "dBid");
            double[,,] ask = Host.Field<double[,,]>(typeof(Plugin), "dAsk");
            Assert.Equal(new[] { 1900.0, 3, 1890, 4, 1950, 5 }, new[] { bid[1, 0, 0], bid[1, 0, 1], bid[1, 1, 0], bid[1, 1, 1], ask[1, 0, 0], ask[1, 0, 1] });
            Assert.Equal(0, bid[0, 0, 0]);
        }

        private System.Drawing.Color CellColor(string column, int row)
        {
            DataGridView grid = Host.Grid(_plugin);
            return grid.Rows[row].Cells[column].Style.BackColor;
        }

        private static int Color(System.Drawing.Color c) { return c.ToArgb(); }
    }
}
