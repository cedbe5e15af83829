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
    /// <summary>"Общий портфель опционов", opened in the host stand-in with the sample data.</summary>
    public class WinOptTests : IDisposable
    {
        private Plugin _plugin;

        public void Dispose() { _plugin?.Dispose(); }

        private Plugin Open(Action<ITINDataModel.MarketData> change = null)
        {
            Host.Connect(change);
            return _plugin = Host.Open<Plugin>();
        }

        /// <summary>
        /// Setting the text is what fires the selection change.
        /// </summary>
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
            Show("MO-100");
            Form second = null;
            // A refused second open returns null and shows exactly one message.
            List<string> dialogs = Host.Dialogs(() => second = Program.Open(typeof(Plugin)));
            Assert.Null(second);
            Assert.Equal(new[] { "Данный плагин уже запущен" }, dialogs);
            // The refused instance's finalizer leaves the live one's quotes subscribed.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.NotEmpty(Program.DataManager.QuoteSubscribers("RI120000C7"));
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
            // With every edpId blank there are no unified accounts, so the RF and ST accounts are
            // listed themselves.
            Open(data => data.Accounts.ForEach(a => a.edpId = ""));
            NComboBoxItemCollection portfolios = Plugin.U1.nComboBoxCommand3.Items;
            Assert.Equal(new[] { "Выберите портфель", "RF-001", "ST-002" }, Enumerable.Range(0, portfolios.Count).Select(i => portfolios[i].ToString()));
            // Together the two portfolios hold the seven sample positions.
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
            // Five short contracts: −5 × 2100 = −10500 at balance price and −5 × 1920 = −9600 at
            // market price.
            Assert.Equal("-10500", call["Balanse_pr"]);
            Assert.Equal("-9600", call["Market_pr"]);
            // The 95000 call is out of the money against the 92000 futures price.
            Assert.Equal("0", call["Inner_pr"]);
            Assert.Equal("M180327", call["Expir"]);
            // P&L is the market value less the balance value: −9600 − (−10500) = 900.
            Assert.Equal("900", call["PandL"]);
            Dictionary<string, string> future = rows.Single(r => r["CPF"] == "F");
            Assert.Equal(new[] { "Si-3.27_FT", "short", "-2", "", "800" }, new[] { future["Instrmt"], future["Types"], future["Amount"], future["Strk"], future["PandL"] });
            // Colors are compared by ARGB because Color equality also compares how the color was
            // named.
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
            // Exposure is signed by direction, so a long call and a short put are positive while a
            // short call and a long put are negative; the bands check only sign and rough size.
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
            // For the long put the intrinsic value is (100000 − 92000) × 4 contracts = 32000.
            Assert.Equal((100000 - 92000) * 4, double.Parse(put["Inner_pr"]));
        }

        [Fact]
        public void Filters_by_base_expiry_strike_and_type()
        {
            Open();
            Assert.Equal(4, Show("ST-002").Count);
            // The placeholder shows every portfolio.
            Assert.Equal(7, Show("Выберите портфель").Count);
            Select(Plugin.U1.nComboBoxCommand1, "BR-3.27");
            // The base filter leaves only the BR option of ST-002.
            Assert.Equal(new[] { "BR-3.27M180327CA72.5" }, Show("ST-002").Select(r => r["Instrmt"]));
            Select(Plugin.U1.nComboBoxCommand1, "All");
            Select(Plugin.U1.nComboBoxCommand2, "M190327");
            // Under the M190327 expiry only the future remains.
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
            // Five short contracts at an offer price of 2500 give −12500, and the yield shows
            // unrounded as 21.5.
            Assert.Equal("-12500", call["Teort_pr"]);
            Assert.Equal("21.5", call["Volat"]);
        }

        [Fact]
        public void A_quarterly_option_shows_its_expiry_and_takes_the_smile()
        {
            Open(data =>
            {
                // The quarterly ticker has "_" where the others have "M", yet its expiry still
                // shows as M180327.
                data.Securities.Add(new Security { code = "RI125000C7Q", tiker = "RTS-3.27_180327CA125000", short_name = "RTS C125000 Q", security_type = "OPT", maturity = new DateTime(2027, 3, 18, 18, 45, 0), strike = 125000, step = 10 });
                data.Positions.Add(new OpenPos { security = "RI125000C7Q", portfolio = "ST-002", type = "LONG", amount = 1, price = 5000 });
                data.Quotes.Add(new Quote { security_name = "RI125000C7Q", bid = 4900, ask = 5100, offer_price = 5000, yield = 30 });
            });
            Dictionary<string, string> row = Show("ST-002").Single(r => r["Instrmt"] == "RTS-3.27_180327CA125000");
            Assert.Equal(new[] { "M180327", "30" }, new[] { row["Expir"], row["Volat"] });
            // The smile is switched on by setting the static fields directly, skipping the file
            // dialog.
            Host.Field<Dictionary<string, bool>>(typeof(Plugin), "bVolat")["RTS.vlt"] = true;
            Host.Field<Win_Opt.Volat[]>(typeof(Plugin), "tVolat")[0] = new Win_Opt.Volat { start = true, name = "RTS-3.27", samt = "25", betta = "0", lambda = "0", max = "45", min = "20" };
            // The quote is pushed again, because the smile is applied only as a quote arrives.
            foreach (IQuotesSubscriber subscriber in Program.DataManager.QuoteSubscribers("RI125000C7Q"))
                subscriber.QuoteUpdate(new Quote { security_name = "RI125000C7Q", bid = 4900, ask = 5100, offer_price = 5000, yield = 30 });
            // With betta and lambda at 0 the smile is flat at samt, 25.
            Assert.Equal("25", Show("ST-002").Single(r => r["Instrmt"] == "RTS-3.27_180327CA125000")["Volat"]);
        }

        [Fact]
        public void Closing_is_refused_while_own_orders_exist_and_dispose_cancels_them()
        {
            Open();
            Show("MO-100");
            _plugin.Close();
            // The close is refused, so the form stays alive and keeps its subscriptions.
            Assert.False(_plugin.IsDisposed);
            Assert.NotEmpty(Program.DataManager.QuoteSubscribers("RI120000C7"));
            _plugin.Dispose();
            Assert.Empty(Program.DataManager.QuoteSubscribers("RI120000C7"));
            Orders orders = new Orders();
            Program.DataManager.RequestPortfolio("RF-001", orders);
            // Dispose cancels order 101, while 102 stays active.
            Assert.False(orders.Active(101));
            Assert.True(orders.Active(102));
        }

        [Fact]
        public void Template_keeps_the_selections()
        {
            // No own order, so the exit sequence may close the table.
            Open(data => data.Orders.Clear());
            Select(Plugin.U1.nComboBoxCommand1, "Si-3.27");
            Select(Plugin.U1.nComboBoxCommand3, "ST-002");
            // Exit returns true once every table has closed and saved its selections to the
            // template.
            Assert.True(Program.Exit());
            Assert.True(_plugin.IsDisposed);
            // Opening again reads the template written at TemplatePath by Exit.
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
            // An unknown security with a zero amount is ignored without error, and a zero amount
            // removes the stored position.
            listener.SetOpenPos(new[] { new OpenPos { security = "UNKNOWN", portfolio = "X", amount = 0 }, new OpenPos { security = "Si90000P7", portfolio = "X", amount = 0 } });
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
            // Bid levels are stored in the order received, level 0 then level 1.
            Assert.Equal(new[] { 1900.0, 3, 1890, 4, 1950, 5 }, new[] { bid[1, 0, 0], bid[1, 0, 1], bid[1, 1, 0], bid[1, 1, 1], ask[1, 0, 0], ask[1, 0, 1] });
            Assert.Equal(0, bid[0, 0, 0]);
        }

        [Fact]
        public void Own_iv_smile_reprices_options_and_switching_it_off_restores_the_quotes()
        {
            Open();
            Show("MO-100");
            string bad = System.IO.Path.Combine(Host.Folder, "BAD-3.27M180327.vlt");
            // The file is cut off, so it is not valid XML.
            System.IO.File.WriteAllText(bad, "<Volat><samt>25");
            try
            {
                Plugin.U1.nCommand3.PerformClick();
                Plugin.U1.nCommand3.PerformClick();
                // Pumping messages lets Form8 appear before it is looked up.
                Application.DoEvents();
            }
            finally { System.IO.File.Delete(bad); }
            Win_Opt.Form8 form = Application.OpenForms.OfType<Win_Opt.Form8>().Single();
            DataGridView files = form.Controls.OfType<DataGridView>().Single();
            // A smile file that can't be read is reported and stays off.
            int badRow = files.Rows.Cast<DataGridViewRow>().Single(r => Convert.ToString(r.Cells[0].Value).EndsWith("BAD-3.27M180327.vlt")).Index;
            // A click in column 1 toggles the file; for the unreadable file exactly one message
            // appears.
            Assert.Single(Host.Dialogs(() => Host.Call(form, "nDataGridView1_CellContentClick", files, new DataGridViewCellEventArgs(1, badRow))));
            Assert.False(Host.Field<Dictionary<string, bool>>(typeof(Plugin), "bVolat").Single(b => b.Key.EndsWith("BAD-3.27M180327.vlt")).Value);
            int row = files.Rows.Cast<DataGridViewRow>().Single(r => Convert.ToString(r.Cells[0].Value).EndsWith("RTS-3.27M180327.vlt")).Index;
            Host.Call(form, "nDataGridView1_CellContentClick", files, new DataGridViewCellEventArgs(1, row));
            Dictionary<string, string> put = Show("MO-100").Single(r => r["CPF"] == "PA");
            // The sample smile: samt 25, betta -1.5, lambda 2, clamped to [20, 45]; F 120000, strike 110000.
            double T = ((new DateTime(2027, 3, 18, 18, 45, 0) - DateTime.Now).TotalDays + 19.0 / 24) / 365;
            // The log-moneyness is scaled by samt and √T, in percent, and then fed into the smile
            // polynomial with betta −1.5 and lambda 2.
            double YP = -Math.Log(120000 / 110000.0) / 25 / Math.Sqrt(T) * 100;
            double vol = 25 * (1 + YP / 6 * -1.5 + YP * YP / 24 * 2);
            // The put price comes from parity with no discounting: P = C − F + K.
            double price = Black.Call(vol / 100, T, 110000, 120000) - 120000 + 110000;
            Assert.Equal(Math.Round(vol, 2), double.Parse(put["Volat"]), 2);
            // The slave portfolio is short two puts, hence −2 × price, within ±3.
            Assert.InRange(double.Parse(put["Teort_pr"]), -2 * price - 3, -2 * price + 3);
            Host.Call(form, "nDataGridView1_CellContentClick", files, new DataGridViewCellEventArgs(1, row));
            put = Show("MO-100").Single(r => r["CPF"] == "PA");
            // With the smile off the row returns to its quoted 32.67 and −7300.
            Assert.Equal(new[] { "32.67", "-7300" }, new[] { put["Volat"], put["Teort_pr"] });
            form.Close();
            // Closing Form8 clears the flag that marks it as open.
            Assert.False(Host.Field<bool>(typeof(Plugin), "bF8"));
        }

        /// <summary>Double-clicks the shown row of an instrument; returns the trade window it opens.</summary>
        private Win_Opt.Form1 Trade(string instrument)
        {
            int index = Host.Rows(_plugin).FindIndex(r => r["Instrmt"] == instrument);
            DataGridView grid = Host.Grid(_plugin);
            // The current cell is set as a real click would set it, before the double-click
            // handler runs.
            grid.CurrentCell = grid[0, index];
            Host.Call(grid, "OnCellDoubleClick", new DataGridViewCellEventArgs(0, index));
            // Last picks the window opened most recently.
            return Application.OpenForms.OfType<Win_Opt.Form1>().Last();
        }

        [Fact]
        public void Double_click_opens_the_trade_window_of_the_row_and_dispose_closes_it()
        {
            Open(data =>
            {
                data.Securities.Add(new Security { code = "MX2800C7", tiker = "MIX-3.27M180327CA2800", short_name = "MIX C2800 03.27", security_type = "OPTM", maturity = new DateTime(2027, 3, 18, 18, 45, 0), strike = 2800, step = 1 });
                data.Positions.Add(new OpenPos { security = "MX2800C7", portfolio = "ST-002", type = "LONG", amount = 1, price = 50 });
            });
            Show("ST-002");
            Win_Opt.Form1 trade = Trade("Si-3.27M180327CA95000");
            Assert.Equal("Базовый актив: Si-3.27\nЭкспирация: M180327\nТип: Call\nСтрайк: 95000", trade.Controls[0].Text);
            // A base holding an "M" stays whole; a future shows no type or strike.
            Assert.Equal("Базовый актив: MIX-3.27\nЭкспирация: M180327\nТип: Call\nСтрайк: 2800", Trade("MIX-3.27M180327CA2800").Controls[0].Text);
            Assert.Equal("Базовый актив: All\nЭкспирация: ", Trade("Si-3.27_FT").Controls[0].Text);
            // Under the type filter the window shows the row that was clicked.
            Select(Plugin.U1.nComboBoxCommand5, "PA");
            Show("ST-002");
            Assert.Equal("Базовый актив: Si-3.27\nЭкспирация: M180327\nТип: Put\nСтрайк: 100000", Trade("Si-3.27M180327PA100000").Controls[0].Text);
            // Closed trade windows give their places back.
            Assert.Empty(Host.Dialogs(() => { for (int i = 0; i < 20; i++) Trade("Si-3.27M180327PA100000").Close(); }));
            _plugin.Dispose();
            Assert.True(trade.IsDisposed);
        }

        /// <summary>Runs a context-menu command of the table as its menu item would.</summary>
        private void Export(string command, Action<Form> answer = null, List<string> dialogs = null)
        {
            // The menu must offer the command before it is run through its handler.
            Assert.Contains(command, Host.Grid(_plugin).ContextMenu.MenuItems.Cast<MenuItem>().Select(i => i.Text));
            // The command is found among handler4 and handler5 by its text, not by position.
            NCommand handler = new[] { "handler4", "handler5" }.Select(f => Host.Field<NCommand>(_plugin, f)).Single(c => c.Properties.Text == command);
            List<string> texts = Host.Dialogs(handler.PerformClick, answer);
            dialogs?.AddRange(texts);
        }

        [Fact]
        public void Text_export_writes_the_filtered_positions_and_warns_of_mixed_bases()
        {
            Open();
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".txt");
            // The lambda calls FileAnswer only when the dialog opens, so the later change to path
            // is picked up.
            Action<Form> save = f => Host.FileAnswer(path)(f);
            Select(Plugin.U1.nComboBoxCommand1, "Si-3.27");
            Show("ST-002");
            List<string> dialogs = new List<string>();
            Export("Экспорт в текстовой файл", save, dialogs);
            string[] lines = System.IO.File.ReadAllLines(path);
            Assert.Equal("        name: ' ST-002 Si-3.27   ',", lines[1]);
            Assert.Equal("\tfilter: 'Si',", lines[2]);
            string text = string.Join("\n", lines);
            Assert.Contains("\t\t\t\ttype: 'option',\n\t\t\t\topen: 2248,\n\t\t\t\tcode: 'Si C95000 03.27',\n\t\t\t\tqty: '-5'\n\t\t\t},", text);
            Assert.EndsWith("\t\t\t\ttype: 'futures',\n\t\t\t\topen: 92000,\n\t\t\t\tcode: 'Si-3.27',\n\t\t\t\tqty: '-2'\n\t\t\t}\n\t\t]\n},\n{ updatePeriod : 60000}", text);
            // The only dialog is the file dialog, titled "Select a File".
            Assert.Equal(new[] { "Select a File" }, dialogs);
            Select(Plugin.U1.nComboBoxCommand1, "All");
            Show("ST-002");
            path += ".2";
            Export("Экспорт в текстовой файл", save, dialogs);
            // The mixed-bases warning comes after the file dialog, so it is the last message.
            Assert.Equal("В портфеле разные базисные активы!", dialogs.Last());
        }

        [Fact]
        public void Excel_export_writes_headers_and_the_rows_on_screen()
        {
            Open();
            Select(Plugin.U1.nComboBoxCommand1, "Si-3.27");
            Show("ST-002");
            string folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string current = Environment.CurrentDirectory;
            // The workbook is written to the current directory, so a fresh folder is swapped in
            // and the old directory restored in the finally block.
            Environment.CurrentDirectory = folder;
            try { Export("Экспорт в Excel"); }
            finally { Environment.CurrentDirectory = current; }
            using (var stream = System.IO.File.OpenRead(System.IO.Path.Combine(folder, "Общий портфель опционов.xls")))
            {
                var sheet = new NPOI.HSSF.UserModel.HSSFWorkbook(stream).GetSheet("Test");
                Assert.Equal("ST-002", sheet.GetRow(0).GetCell(5).StringCellValue);
                Assert.Equal(new[] { "Б.А.", "Инструмент", "Направление", "Тип", "Страйк", "Кол-во" }, Enumerable.Range(0, 6).Select(i => sheet.GetRow(2).GetCell(i).StringCellValue));
                // Data rows start at row 5; LastRowNum is zero-based and inclusive, so there are
                // LastRowNum − 4 of them.
                var rows = Enumerable.Range(5, sheet.LastRowNum - 4).Select(sheet.GetRow).ToList();
                Assert.Equal(Host.Rows(_plugin).Select(r => r["Instrmt"]), rows.Select(r => r.GetCell(1).StringCellValue));
                var row = rows.Single(r => r.GetCell(1).StringCellValue == "Si-3.27M180327CA95000");
                // Every cell, numbers included, is written as a string.
                Assert.Equal(new[] { "Si-3.27_FT", "short", "CA", "95000", "-5" }, new[] { 0, 2, 3, 4, 5 }.Select(i => row.GetCell(i).StringCellValue));
            }
        }

        private System.Drawing.Color CellColor(string column, int row)
        {
            DataGridView grid = Host.Grid(_plugin);
            return grid.Rows[row].Cells[column].Style.BackColor;
        }

        private static int Color(System.Drawing.Color c) { return c.ToArgb(); }
    }
}
