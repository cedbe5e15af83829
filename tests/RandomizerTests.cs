using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ITINConnection;
using ITINMatrixConnector;
using Nevron.UI.WinForm.Controls;
using SmartX;
using Xunit;
using Desk = RandomizerN11.Randomizer11;

namespace Tests
{
    /// <summary>The option desk, created by the host stand-in with the sample data.</summary>
    public class RandomizerTests : IDisposable
    {
        /// <summary>
        /// The desk state lives in static members (Desk.U1, Program.DataManager), which is why the
        /// assembly turns off parallel test runs.
        /// </summary>
        private Desk _desk;

        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so every test
        /// leaves no quote subscriptions behind for the next one.
        /// </summary>
        public void Dispose() { _desk?.Dispose(); }

        private Desk Open(Action<ITINDataModel.MarketData> change = null)
        {
            Host.Connect(change);
            return _desk = Host.Open<Desk>();
        }

        /// <summary>Chooses a base (its first expiry follows) and ticks twice, so every row is formatted to the chain.</summary>
        private List<Dictionary<string, string>> Chain(string bas)
        {
            // Setting the hosted control's text is what selects the base; no item is picked
            // through the list.
            Desk.U1.nComboBoxCommand1.HostedControl.Text = bas;
            Host.Tick(_desk);
            Host.Tick(_desk);
            return Host.Rows(_desk);
        }

        private static void Quote(ITINDataModel.MarketData data, string code, Action<Quote> change)
        {
            // Single throws when the sample has no quote for the code or has more than one.
            change(data.Quotes.Single(q => q.security_name == code));
        }

        private static string Smile(string min, string max)
        {
            // A new name on every call keeps smiles written by different tests apart.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".vlt");
            // Only min and max vary between calls. At the money the smile gives samt, 25, and the
            // bounds then clamp that value.
            File.WriteAllText(path, "<Volat><start>false</start><name>RTS-3.27M180327</name><betta>-1.5</betta><lambda>2</lambda><samt>25</samt><max>" + max + "</max><min>" + min + "</min></Volat>");
            return path;
        }

        /// <summary>
        /// With no path, every dialog the click opens is simply closed, which switches own IV off
        /// again.
        /// </summary>
        private List<string> OwnIV(string path) { return Host.Dialogs(Desk.U1.nCommand3.PerformClick, path == null ? null : Host.FileAnswer(path)); }

        [Fact]
        public void Connect_lists_the_bases_and_keeps_the_portfolios()
        {
            Open();
            NComboBoxItemCollection bases = Desk.U1.nComboBoxCommand1.Items;
            Assert.Equal(new[] { "BR-3.27", "RTS-3.27", "Si-3.27" }, Enumerable.Range(0, bases.Count).Select(i => bases[i].ToString()));
            // The sample holds seven open positions and the two orders 101 and 102.
            Assert.Equal(7, Host.Field<Dictionary<string, OpenPos>>(typeof(Desk), "mOpenPos").Count);
            Assert.Equal(new long[] { 101, 102 }, Host.Field<Dictionary<long, MyOrder>>(typeof(Desk), "mMyOrders").Keys.OrderBy(k => k));
        }

        [Fact]
        public void Choosing_a_base_builds_its_chain_with_model_prices_and_intrinsic_and_time_value()
        {
            Open(data =>
            {
                // A zero offer price marks a missing model price, which the desk must then work
                // out itself.
                Quote(data, "RI130000C7", q => q.offer_price = 0);
                Quote(data, "RI110000P7", q => q.offer_price = 0);
                data.Securities.Add(new Security { code = "RI120000C9", tiker = "RTS-3.27M170627CA120000", security_type = "OPTM", maturity = new DateTime(2027, 6, 17), strike = 120000, step = 10 });
            });
            List<Dictionary<string, string>> rows = Chain("RTS-3.27");
            // Expiries are listed by maturity, so the nearest is chosen first.
            NComboBoxItemCollection expiries = Desk.U1.nComboBoxCommand2.Items;
            Assert.Equal(new[] { "M180327", "M170627" }, Enumerable.Range(0, expiries.Count).Select(i => expiries[i].ToString()));
            Assert.Equal("M180327", Desk.U1.nComboBoxCommand2.ControlText);
            // nCommand7 shows the futures price, 120000, that the chain is priced at.
            Assert.Equal("120000", Desk.U1.nCommand7.Properties.Text);
            Assert.Equal(new[] { "110000", "120000", "130000" }, rows.Select(r => r["Strike"]));
            // The first rows of dataTable1 and dataTable2 hold the call and put codes of the
            // lowest strike.
            Assert.Equal(new[] { "RI110000C7", "RI110000P7" }, new[] { Desk.U1.dataTable1.Rows[0][1], Desk.U1.dataTable2.Rows[0][1] });
            Assert.NotEmpty(Program.DataManager.QuoteSubscribers("RTS-3.27_FT"));
            Assert.NotEmpty(Program.DataManager.QuoteSubscribers("RI130000P7"));
            // A missing call price is modelled only below the futures price, a missing put price only above it.
            double T = ((new DateTime(2027, 3, 18, 18, 45, 0) - DateTime.Now).TotalDays + 19.0 / 24) / 365;
            Dictionary<string, string> low = rows[0], high = rows[2];
            // The ±2 band allows for the time that passes between the desk's clock reading and
            // this test's.
            Assert.InRange(double.Parse(low["Teor_Call"]), Black.Call(0.326667, T, 110000, 120000) - 2, Black.Call(0.326667, T, 110000, 120000) + 2);
            Assert.Equal("0", low["Teor_Put"]);
            Assert.Equal("0", high["Teor_Call"]);
            // The band is wide: 10000 of intrinsic value plus a time value that depends on the
            // remaining time.
            Assert.InRange(double.Parse(high["Teor_Put"]), 10000, 20000);
            // Intrinsic value from the futures price; time value is the rest of the model price.
            Assert.Equal(new[] { "10000", "0" }, new[] { low["In_Call"], low["In_Put"] });
            Assert.Equal(new[] { "0", "10000" }, new[] { high["In_Call"], high["In_Put"] });
            // Exact equality holds because both values come from the same displayed model price.
            Assert.Equal(double.Parse(low["Teor_Call"]) - 10000, double.Parse(low["Tm_Call"]));
            Assert.Equal(double.Parse(high["Teor_Put"]) - 10000, double.Parse(high["Tm_Put"]));
            Assert.Equal("0", low["Tm_Put"]);
        }

        [Fact]
        public void A_fractional_step_pads_strikes_and_prices_and_volatility_is_truncated()
        {
            Open(data => Quote(data, "BR70C7", q => { q.bid = 3.5; q.ask = 4; q.yield = 36.4789; }));
            Dictionary<string, string> row = Chain("BR-3.27")[0];
            // A step of 2.5 gives strikes one decimal and prices two, and a yield of 36.4789 shows
            // as 36.47, not 36.48.
            Assert.Equal(new[] { "70.0", "3.50", "4.00", "36.47" }, new[] { row["Strike"], row["Bid_Call"], row["Ask_Call"], row["Volat"] });
            Assert.Equal("72.5", Host.Rows(_desk)[1]["Strike"]);
        }

        [Fact]
        public void Greeks_are_the_finite_differences_of_the_model()
        {
            Open();
            // Row 1 is the 120000 strike, at the money against the 120000 futures price; 0.31 is
            // the sample's quoted volatility, shown as 31.00.
            Dictionary<string, string> atm = Chain("RTS-3.27")[1];
            double T = ((new DateTime(2027, 3, 18, 18, 45, 0) - DateTime.Now).TotalDays + 19.0 / 24) / 365;
            double price = Black.Call(0.31, T, 120000, 120000), up = Black.Call(0.31, T, 120000, 120001);
            Action<double, string, double> near = (expected, actual, tolerance) => Assert.InRange(double.Parse(actual), expected - tolerance, expected + tolerance);
            // Each greek is a one-unit bump: delta is one futures point, vega one volatility point
            // (0.31 to 0.32), theta one day of T.
            near(up - price, atm["Delta_Call"], 0.0002);
            // With no discounting, put-call parity makes the put delta the call delta less 1.
            near(up - price - 1, atm["Delta_Put"], 0.0002);
            foreach (string side in new[] { "Call", "Put" })
            {
                // Gamma is the central second difference around F, so it is the same for the call
                // and the put.
                near(up - 2 * price + Black.Call(0.31, T, 120000, 119999), atm["Gamma_" + side], 0.000002);
                near(Black.Call(0.32, T, 120000, 120000) - price, atm["Vega_" + side], 0.02);
                near(Black.Call(0.31, T - 1.0 / 365, 120000, 120000) - price, atm["Teta_" + side], 0.02);
            }
        }

        [Fact]
        public void Another_base_with_the_same_expiry_shows_its_own_chain_and_quotes_refresh_it()
        {
            // Removing the put's quote leaves its row with nothing of its own, which exposes any
            // value left over from the RTS chain built first.
            Open(data => data.Quotes.RemoveAll(q => q.security_name == "Si90000P7"));
            Chain("RTS-3.27");
            List<Dictionary<string, string>> rows = Chain("Si-3.27");
            Assert.Equal("92000", Desk.U1.nCommand7.Properties.Text);
            Assert.Equal(new[] { "90000", "95000", "100000" }, rows.Select(r => r["Strike"]));
            // The put without a quote keeps nothing of the previous chain.
            Assert.Equal(new[] { "", "", "", "" }, new[] { rows[0]["Bid_Put"], rows[0]["Ask_Put"], rows[0]["PUT_OI"], rows[0]["Teor_Put"] });
            // The update goes straight to every subscriber, as the data manager would deliver it,
            // and one tick then paints it.
            foreach (IQuotesSubscriber subscriber in Program.DataManager.QuoteSubscribers("Si95000C7"))
                subscriber.QuoteUpdate(new Quote { security_name = "Si95000C7", bid = 2000, ask = 2100, open_int = 777, offer_price = 2050, yield = 20 });
            Host.Tick(_desk);
            Dictionary<string, string> row = Host.Rows(_desk)[1];
            // Quoted volatility shows with two decimals, so a yield of 20 shows as "20.00".
            Assert.Equal(new[] { "2000", "2100", "777", "2050", "20.00" }, new[] { row["Bid_Call"], row["Ask_Call"], row["CALL_OI"], row["Teor_Call"], row["Volat"] });
        }

        [Fact]
        public void Own_iv_switches_the_model_to_the_smile_and_back()
        {
            Open();
            Chain("RTS-3.27");
            OwnIV(Path.Combine(Host.Folder, "RTS-3.27M180327.vlt"));
            Host.Tick(_desk);
            // At the money the smile gives its mean volatility, 25.
            Dictionary<string, string> atm = Host.Rows(_desk)[1];
            double T = ((new DateTime(2027, 3, 18, 18, 45, 0) - DateTime.Now).TotalDays + 19.0 / 24) / 365;
            Assert.Equal("25.00", atm["Volat"]);
            Assert.InRange(double.Parse(atm["Teor_Call"]), Black.Call(0.25, T, 120000, 120000) - 2, Black.Call(0.25, T, 120000, 120000) + 2);
            // Another base and back: the smile prices the chain at its own futures price again.
            Chain("BR-3.27");
            // After the round trip the smile gives the same volatility and the same model price as
            // before.
            Assert.Equal(new[] { "25.00", atm["Teor_Call"] }, new[] { Chain("RTS-3.27")[1]["Volat"], Host.Rows(_desk)[1]["Teor_Call"] });
            // Switching own IV off opens no dialog.
            Assert.Empty(OwnIV(null));
            Host.Tick(_desk);
            // With the smile off the row returns to the quoted 31.
            Assert.Equal("31.00", Host.Rows(_desk)[1]["Volat"]);
        }

        [Fact]
        public void The_smile_is_clamped_to_its_min_and_max()
        {
            Open();
            Chain("RTS-3.27");
            OwnIV(Smile("10", "22"));
            Host.Tick(_desk);
            // A max of 22 caps the smile's 25.
            Assert.Equal("22.00", Host.Rows(_desk)[1]["Volat"]);
            // Own IV is switched off before the next file is loaded.
            OwnIV(null);
            OwnIV(Smile("30", "60"));
            Host.Tick(_desk);
            Assert.Equal("30.00", Host.Rows(_desk)[1]["Volat"]);
            OwnIV(null);
            // A bound that doesn't parse is reported, and the quotes still reach the chain.
            OwnIV(Smile("20", "45,5"));
            // The error goes to Console, so it is captured here; the finally block restores stdout
            // even if a subscriber throws.
            StringWriter console = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(console);
            try
            {
                foreach (IQuotesSubscriber subscriber in Program.DataManager.QuoteSubscribers("RI120000C7"))
                    subscriber.QuoteUpdate(new Quote { security_name = "RI120000C7", bid = 7000, ask = 7100, offer_price = 7050, yield = 33 });
            }
            finally { Console.SetOut(stdout); }
            Host.Tick(_desk);
            Assert.Contains("Error: Ошибка расчёта своей IV для RI120000C7", console.ToString());
            // Despite the error, the quote's bid and its yield of 33 still reach the row.
            Assert.Equal(new[] { "7000", "33.00" }, new[] { Host.Rows(_desk)[1]["Bid_Call"], Host.Rows(_desk)[1]["Volat"] });
            OwnIV(null);
        }

        [Fact]
        public void Dispose_unsubscribes_the_chain()
        {
            Open();
            Chain("Si-3.27");
            // The class's Dispose then disposes the desk a second time, so that second call must
            // be harmless.
            _desk.Dispose();
            Assert.Empty(Program.DataManager.QuoteSubscribers("Si95000C7"));
            Assert.Empty(Program.DataManager.QuoteSubscribers("Si-3.27_FT"));
        }

        [Fact]
        public void Portfolio_listener_keeps_active_option_and_futures_orders_and_open_positions()
        {
            Open();
            Dictionary<long, MyOrder> orders = Host.Field<Dictionary<long, MyOrder>>(typeof(Desk), "mMyOrders");
            Dictionary<string, OpenPos> positions = Host.Field<Dictionary<string, OpenPos>>(typeof(Desk), "mOpenPos");
            // A fresh listener still writes into the desk's static dictionaries.
            IPortfolioListener listener = new RandomizerN11.portf();
            // Order 1 is active on a known futures contract and is kept, SBER is unknown and
            // dropped, and the inactive 101 is removed; 102 is untouched.
            listener.SetMyOrders(new[] { new MyOrder { id = 1, security = "Si-3.27_FT", active = true }, new MyOrder { id = 2, security = "SBER", active = true }, new MyOrder { id = 101, security = "RI130000C7" } });
            Assert.Equal(new long[] { 1, 102 }, orders.Keys.OrderBy(k => k));
            listener.SetOpenPos(new[] { new OpenPos { security = "SBER", portfolio = "X", amount = 5 }, new OpenPos { security = "RI120000C7", portfolio = "RF-001", amount = 0 } });
            // Positions are keyed by security followed by portfolio, and neither an unknown
            // security nor a zero amount is stored.
            Assert.False(positions.ContainsKey("SBERX"));
            Assert.False(positions.ContainsKey("RI120000C7RF-001"));
        }

        [Fact]
        public void Book_snapshots_fill_both_books()
        {
            Open();
            // Books are stored by the row index of the security in these tables, so "Other" keeps
            // row 0 empty.
            Desk.U1.dataTable19.Rows.Add("Other");
            Desk.U1.dataTable19.Rows.Add("Si95000C7");
            Desk.U1.dataTable18.Rows.Add("Si95000C7");
            ((IBidAskSubscriber)new RandomizerN11.BidAsk()).updateBidask(new BidaskSnapshot
            {
                security = "Si95000C7",
                snapshot = { new BidAsk { price = 1900, volume = 3, type = BidAskType.BID }, new BidAsk { price = 1950, volume = 5, type = BidAskType.ASK } }
            });
            double[,,] bid = Host.Field<double[,,]>(typeof(Desk), "dBid");
            double[,,] ask = Host.Field<double[,,]>(typeof(Desk), "dAsk");
            // The array is indexed by [row, level, 0 for price or 1 for volume].
            Assert.Equal(new[] { 1900.0, 3, 1950, 5 }, new[] { bid[1, 0, 0], bid[1, 0, 1], ask[1, 0, 0], ask[1, 0, 1] });
            Assert.Equal(new[] { 1900.0, 3, 1950, 5 }, new[] { bid[220, 0, 0], bid[220, 0, 1], ask[220, 0, 0], ask[220, 0, 1] });
            Assert.Equal(0, bid[0, 0, 0]);
        }
    }
}
