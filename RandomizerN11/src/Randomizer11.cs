using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using ITINConnection;
using SmartX;
using SmartX.Common;
using SmartX.Controls.TableControl.TableControl.Common;

namespace RandomizerN11
{
    /// <summary>
    /// Option desk: the calls and puts of one base asset and expiry by strike, with quotes, model
    /// prices, intrinsic and time value; own IV from a smile file.
    /// </summary>
    [DisplayName("Опционная доска")]
    [Description("Опционная доска")]
    public class Randomizer11 : SmartX.PlugIns.TablePlugIn<Pair>
    {
        private readonly List<Pair> m_Items = new List<Pair>(100);
        private readonly List<string> m_Portfolios = new List<string>();
        private IList<Security> securs;
        private portf pw;

        public static UserControl1 U1;
        internal static post r1;
        internal static Volat t2;
        internal static Dictionary<long, MyOrder> mMyOrders;
        internal static Dictionary<string, OpenPos> mOpenPos;
        /// <summary>Books: dataTable19's rows, then dataTable18's rows past the offset 220; 60 levels of price and volume.</summary>
        internal static double[,,] dBid;
        internal static double[,,] dAsk;
        /// <summary>The exchange's volatility of each chain row.</summary>
        internal static double[] volat_Birg = new double[0];

        internal static object _lockerA = new object();
        internal static object _lockerPos = new object();
        internal static object _locker1 = new object();
        internal static object _locker2 = new object();
        internal static object _locker11 = new object();
        internal static object _locker12 = new object();
        internal static object _locker13 = new object();
        internal static object _locker18 = new object();
        internal static object _locker19 = new object();

        internal static int Klu = 0;
        internal static DateTime time_creado, time_creado1;
        internal static int Max_DigitStrikeFormat;
        internal static int Max_DigitValueFormat;
        /// <summary>Price step of the chain's options.</summary>
        internal static double Step_Format = 1;
        /// <summary>Index of the chain's last row.</summary>
        internal static int nRowMax = -1;
        internal static double Max_Strike;

        public Randomizer11()
        {
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            culture.NumberFormat.NumberDecimalSeparator = ".";
            culture.NumberFormat.NumberGroupSeparator = " ";
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;

            dBid = new double[440, 60, 2];
            dAsk = new double[440, 60, 2];
            r1 = new post();
            t2 = new Volat();
            mMyOrders = new Dictionary<long, MyOrder>();
            mOpenPos = new Dictionary<string, OpenPos>();

            U1 = new UserControl1();
            AddToolBar(U1.nToolbar1);
            U1.nComboBoxCommand1.HostedControl.TextChanged += BaseChanged;
            U1.nComboBoxCommand2.HostedControl.TextChanged += (s, e) => BuildChain();
            U1.nCommand3.Click += OwnIV;

            for (int i = 0; i < 100; ++i)
            {
                m_Items.Add(new Pair());
                AddRow(m_Items[i]);
            }
            ClientSize = new Size(900, 500);
            L_CultureChanged(null, null);
            L.CultureChanged += L_CultureChanged;
        }

        void L_CultureChanged(object sender, EventArgs e)
        {
            Text = L.T("Опционная доска");
            U1.nCommand1.Properties.Text = L.T("Б.А.");
            U1.nCommand1.Properties.TooltipText = L.T("Выбор базисного актива");
            U1.nCommand2.Properties.Text = L.T("Экспир.");
            U1.nCommand2.Properties.TooltipText = L.T("Выбор экспирации");
            U1.nCommand7.Properties.TooltipText = L.T("Цена фьючерса");
            U1.nCommand3.Properties.Text = L.T("вкл./отк. своя IV");
        }

        protected override string TableType { get { return "RandomizerN11"; } }

        private static readonly string[] CallColumns = { "Delta_Call", "Gamma_Call", "Vega_Call", "Teta_Call", "Tm_Call", "In_Call", "Teor_Call", "CALL_OI", "Bid_Call", "Ask_Call" };
        private static readonly string[] PutColumns = { "Ask_Put", "Bid_Put", "PUT_OI", "Teor_Put", "In_Put", "Tm_Put", "Teta_Put", "Vega_Put", "Gamma_Put", "Delta_Put" };
        private static readonly string[] SideTexts = { "Дельта", "Гамма", "Вега", "Тета", "Врем. ст-ть", "Внутр. ст-ть", "Теор. цена", "Откр. поз.", "Bid", "Ask" };

        /// <summary>Calls, then strike and volatility, then puts in mirror order.</summary>
        protected override ColumnInfo CreateColumns()
        {
            List<ColumnInfo.ColumnInfoItem> items = new List<ColumnInfo.ColumnInfoItem>();
            for (int i = 0; i < CallColumns.Length; i++)
                items.Add(new ColumnInfo.ColumnInfoItem { Name = CallColumns[i], Text = L.T(SideTexts[i]), Visible = true, Width = 60 });
            items.Add(new ColumnInfo.ColumnInfoItem { Name = "Strike", Text = L.T("Страйк"), Visible = true, Width = 70 });
            items.Add(new ColumnInfo.ColumnInfoItem { Name = "Volat", Text = L.T("Волат."), Visible = true, Width = 60 });
            for (int i = 0; i < PutColumns.Length; i++)
                items.Add(new ColumnInfo.ColumnInfoItem { Name = PutColumns[i], Text = L.T(SideTexts[SideTexts.Length - 1 - i]), Visible = true, Width = 60 });
            return new ColumnInfo { Key = "", Items = items };
        }

        protected override CellItem GetCellValue(Pair item, string column)
        {
            Color color = CallColumns.Contains(column) ? item.Call_Color : PutColumns.Contains(column) ? item.Put_Color : item.Strike_Color;
            return new CellItem { Value = typeof(Pair).GetProperty(column).GetValue(item), BackColor = color };
        }

        /// <summary>The futures price shown on the toolbar, then the greeks and every chain row, each tick.</summary>
        protected override void OnTimer()
        {
            double F = ShowFuture();
            Greeks(F);
            for (int i = 0; i < m_Items.Count; i++)
                m_Items[i].Update(i, F, i);
            RefreshItems(true);
        }

        /// <summary>Puts the base future's last price on the toolbar, where post and Pair read it.</summary>
        private double ShowFuture()
        {
            double F = 0;
            foreach (DataRow row in U1.dataTable3.Rows)
                if (row["Last"].ToString() != "") F = Convert.ToDouble(row["Last"]);
            U1.nCommand7.Properties.Text = F.ToString();
            return F;
        }

        /// <summary>
        /// Delta, gamma, vega (one volatility point) and theta (one day) of each chain row with a
        /// volatility, by finite differences of RIHT; the put's delta is the call's less 1.
        /// </summary>
        private void Greeks(double F)
        {
            for (int i = 0; i < U1.VdataTable1.Rows.Count && i < U1.VdataTable2.Rows.Count; i++)
            {
                DataRow call = U1.VdataTable1.Rows[i], put = U1.VdataTable2.Rows[i];
                if (call[7].ToString() == "") continue;
                double v = Convert.ToDouble(call[7]) / 100, E = Convert.ToDouble(call[2]);
                double days = r1.Tdays(Program.DataManager.GetSymbol(call[1].ToString()).maturity), T = days / 365;
                double price = r1.RIHT(v, T, E, F), up = r1.RIHT(v, T, E, F + 1);
                call["Delta"] = (up - price).ToString("0.####");
                put["Delta"] = (up - price - 1).ToString("0.####");
                call["Gamma"] = put["Gamma"] = (up - 2 * price + r1.RIHT(v, T, E, F - 1)).ToString("0.######");
                call["Vega"] = put["Vega"] = (r1.RIHT(v + 0.01, T, E, F) - price).ToString("0.##");
                call["Teta"] = put["Teta"] = (r1.RIHT(v, Math.Max(days - 1, 0) / 365, E, F) - price).ToString("0.##");
            }
        }

        /// <summary>Lists the futures with live options, and requests the accounts' portfolios.</summary>
        protected override void OnConnected(bool IsReconnected)
        {
            securs = Program.DataManager.GetSymbols();
            U1.nComboBoxCommand1.Items.Clear();
            foreach (string tiker in securs.Where(s => s.security_type == "FUT" && s.tiker.LastIndexOf("-") > 0 && s.status == Security.SecurityStatus.SEC_TRADING)
                .Select(s => s.tiker).Where(t => Options(t).Any()).OrderBy(t => t))
                U1.nComboBoxCommand1.Items.Add(tiker);

            pw = new portf();
            foreach (UserAccount account in Program.DataManager.GetAccounts())
            {
                Program.DataManager.UnsubscribePortfoio(account.portfolio, pw);
                Program.DataManager.RequestPortfolio(account.portfolio, pw);
                m_Portfolios.Add(account.portfolio);
            }
        }

        /// <summary>The trading, unexpired options whose ticker starts with the given text.</summary>
        private IEnumerable<Security> Options(string prefix)
        {
            return securs.Where(s => s.security_type.Contains("OPT") && s.status == Security.SecurityStatus.SEC_TRADING
                && s.tiker.StartsWith(prefix) && (s.maturity - DateTime.Now).Days > -1);
        }

        /// <summary>Lists the base's expiries, nearest first: the seven characters after the base ("M" or "_" and the date).</summary>
        private void BaseChanged(object sender, EventArgs e)
        {
            string bas = U1.nComboBoxCommand1.ControlText;
            U1.nComboBoxCommand2.Items.Clear();
            string expiryShown = U1.nComboBoxCommand2.ControlText;
            foreach (string expiry in Options(bas).OrderBy(s => s.maturity).Select(s => s.tiker.Substring(bas.Length, 7)).Distinct())
                U1.nComboBoxCommand2.Items.Add(expiry);
            ((Nevron.UI.WinForm.Controls.NComboBox)U1.nComboBoxCommand2.HostedControl).SelectedIndex = 0;
            // The same expiry text raises no TextChanged: the new base's chain is built here.
            if (U1.nComboBoxCommand2.ControlText == expiryShown) BuildChain();
        }

        /// <summary>
        /// Builds the chain of the chosen base and expiry: row i of dataTable1 is the call and row i of
        /// dataTable2 the put of the i-th strike, VdataTable1/2 the same rows for the quotes; then the
        /// base future and every option are subscribed. The rows of the previous chain are blanked first.
        /// </summary>
        private void BuildChain()
        {
            Subscribe(false);
            foreach (DataTable table in new[] { U1.dataTable1, U1.dataTable2, U1.VdataTable1, U1.VdataTable2, U1.dataTable3 })
                table.Clear();
            for (int i = 0; i < m_Items.Count; i++)
                m_Items[i].Update(i, 0, -1);
            string bas = U1.nComboBoxCommand1.ControlText;
            List<Security> options = Options(bas + U1.nComboBoxCommand2.ControlText).ToList();
            foreach (double strike in options.Select(s => s.strike).Distinct().OrderBy(k => k))
            {
                Security call = options.FirstOrDefault(s => s.strike == strike && s.tiker.LastIndexOf("CA") > 5);
                Security put = options.FirstOrDefault(s => s.strike == strike && s.tiker.LastIndexOf("PA") > 5);
                if (call == null || put == null) continue;
                AddOption(call, "CA", U1.dataTable1, U1.VdataTable1);
                AddOption(put, "PA", U1.dataTable2, U1.VdataTable2);
                Max_Strike = strike;
                Step_Format = call.step;
            }
            U1.dataTable3.Rows.Add(bas, bas);
            nRowMax = U1.dataTable1.Rows.Count - 1;
            volat_Birg = new double[U1.dataTable1.Rows.Count];
            Subscribe(true);
        }

        private void AddOption(Security option, string type, DataTable table, DataTable visible)
        {
            object[] row = { option.tiker, option.code, option.strike, null, null, null, null, null, null, U1.nComboBoxCommand1.ControlText + "_FT", type, option.maturity };
            table.Rows.Add(row);
            visible.Rows.Add(row);
        }

        /// <summary>
        /// Subscribes (or unsubscribes) the base future and every option of the chain; the future comes
        /// first and its price is put on the toolbar before the options' quotes are priced with it.
        /// </summary>
        private void Subscribe(bool on)
        {
            IEnumerable<string> codes = U1.dataTable3.Rows.Cast<DataRow>().Select(r => r[1] + "_FT")
                .Concat(U1.dataTable1.Rows.Cast<DataRow>().Concat(U1.dataTable2.Rows.Cast<DataRow>()).Select(r => r[1].ToString()));
            foreach (string code in codes.ToList())
            {
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", code, r1);
                if (on) Program.DataManager.SubscribeQuotes("RTS_FUT", code, r1);
                if (on && code.EndsWith("_FT")) ShowFuture();
            }
        }

        /// <summary>Own IV: switches off a running smile, or loads a chosen .vlt smile and starts it; the chain is then requoted.</summary>
        private void OwnIV(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            if (t2.start)
                t2.start = false;
            else
            {
                OpenFileDialog dialog = new OpenFileDialog { Filter = "vlt|*.vlt", InitialDirectory = Application.StartupPath };
                if (dialog.ShowDialog() != DialogResult.OK) return;
                using (XmlTextReader reader = new XmlTextReader(dialog.FileName) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
                    t2 = (Volat)new XmlSerializer(typeof(Volat)).Deserialize(reader);
                t2.start = true;
            }
            Subscribe(true);
        }

        protected override void OnDispose()
        {
            Subscribe(false);
            foreach (string portfolio in m_Portfolios)
                Program.DataManager.UnsubscribePortfoio(portfolio, pw);
            L.CultureChanged -= L_CultureChanged;
            U1.Dispose();
            base.OnDispose();
        }
    }
}
