/*
 * Hosts one window that embeds a table of strategies and feeds it from option and future quotes,
 * orders and portfolios. The filter selections and the strategy table are kept in an XML file
 * under the user's application data folder. WinOptWnd keeps a single live instance through a
 * static field. It loads settings when built, saves them on application exit, hides instead of
 * closing on message 16, and blocks exit while any order carries a mark id from Long_Identify up
 * to 7000000. Win_Opt builds the instrument and portfolio lists on connect, and on each timer tick
 * it rebuilds a filtered copy of U1.dataTable8 and pushes U2.dataTable2 rows into 80 fixed Pair
 * rows. Most of its state sits in static fields, and ShowMenu reads the filtered copy that OnTimer
 * builds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SmartX.PlugIns;
using Common = SmartX.Common;
using Program = SmartX.Program;
using Win_Opt;


namespace Expozition
{
    /// <summary>
    /// A single-instance host window. The first construction builds and embeds a Win_Opt table. Any
    /// later construction closes itself and brings the existing window forward instead.
    /// </summary>
    [DisplayName("Менеджер рехеджирования")]
    [Description("Менеджер рехеджирования")]
    public sealed class WinOptWnd : WindowPlugIn
    {
        #region Static members

        /// <summary>
        /// Initial size given to the window in the constructor. It is static, so every instance
        /// shares it.
        /// </summary>
        private static Size _size = new Size(664, 300);
        /// <summary>
        /// LoadSettings reads this file when the first instance is built, and SaveSettings writes
        /// it on application exit. It lies under the per-user application data folder, so each
        /// Windows user keeps separate settings.
        /// </summary>
        private static string DATA_PATH = Application.UserAppDataPath + "\\Expozition.sm";

        #endregion

        #region Private members

        /// <summary>
        /// Created only by the constructor path that makes this the live instance, so it stays null
        /// on a duplicate window.
        /// </summary>
        private Win_Opt _tablePlugin;

        /// <summary>
        /// The one live window. The constructor sets it, and the exit handler and OnDispose clear
        /// it. WndProc and OnInitialize compare against it to tell the live window from a
        /// duplicate.
        /// </summary>
        private static WinOptWnd _instance;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Saves first, while _tablePlugin and its controls still exist, then releases the static
        /// slot and closes. If SaveSettings throws, the last two steps do not run.
        /// </summary>
        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            _tablePlugin.SaveSettings(DATA_PATH);
            _instance = null;
            Close();
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Only the first construction builds anything. A second construction closes itself and
        /// restores and activates the existing window, so there are never two tables working on
        /// Win_Opt's static state.
        /// </summary>
        public WinOptWnd()
        {
            TopMost = true;
            if (_instance == null)
            {
                // Only the instance that becomes live subscribes, so a duplicate window never
                // saves settings at exit.
                Application.ApplicationExit += Application_ApplicationExit;

                _tablePlugin = new Win_Opt();
                _tablePlugin.Dock = DockStyle.Fill;
                _tablePlugin.Visible = true;
                // Win_Opt is a form that its own constructor has made non-top-level. Removing its
                // border and setting Parent embeds it as a child that fills this window.
                _tablePlugin.FormBorderStyle = FormBorderStyle.None;
                _tablePlugin.Parent = this;


                Size = _size;
                Text = "Hedge Manager";
                Icon = Properties.Resources.New_New_it;

                // Set before LoadSettings, so the window is live even when loading the settings
                // fails.
                _instance = this;
                try
                {
                    // Nothing happens when the file is missing. Any exception while reading it,
                    // such as malformed XML or a table that does not deserialize, becomes an error
                    // alert, and the window opens with empty filter defaults.
                    _tablePlugin.LoadSettings(DATA_PATH);
                }
                catch
                {
                    Program.ShowAlertMessage(Common.L.T("Ошибка загрузки настроек меджера рехеджирования"), SmartX.Controls.OutputIcon.Error, DateTime.Now.ToString());
                }
                
            }
            else
            {
                // The existing window may be hidden, because WndProc hides it instead of closing
                // it. It is shown, set back to normal size and activated.
                Close();
                _instance.Show();
                _instance.WindowState = FormWindowState.Normal;
                _instance.Activate();
            }
        }

        #endregion

        /// <summary>
        /// Asked before the application exits. The exit is cancelled as long as any order in the
        /// tagged mark id range is still in mMyOrders.
        /// </summary>
        protected override void BeforeApplicationExit(BeforeApplicationExitEventArgs e)
        {
            // Stays false for an empty dictionary, which lets the exit go ahead.
            bool b = false;
            if (Win_Opt.mMyOrders.Values != null)
            {
                foreach (ITINConnection.MyOrder m in Win_Opt.mMyOrders.Values)
                {
                    long l = m.mark_order_id;
                    // Orders whose mark id falls in [Long_Identify, 7000000) belong to this
                    // manager's strategies. Finding any one of them is enough to block
                    // application exit.
                    if (l >= Win_Opt.Long_Identify && l < 7000000)
                    {
                        b = true;
                        break;
                    }
                }
            }
            e.Cancel = b;
            e.Message = Common.L.T(" На Менеджер рехеджирования запущены стратегии !");
        }

        /// <summary>
        /// Clears the static slot only when the live window itself is disposed. Disposing a
        /// duplicate that closed in its constructor leaves the live window registered.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            if (disposing && _instance == this) _instance = null;
            base.OnDispose(disposing);
        }

        /// <summary>
        /// The live window does not pass message 16 to the base handler, so that message never
        /// closes it; at most the window is hidden, and the table and its strategies stay alive.
        /// With Active_Expoz set, the user must answer Yes to hide it, and No leaves it visible.
        /// Every other message, and every message to a duplicate, goes to the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 16 && _instance == this)
            {
                if (Win_Opt.Active_Expoz == true && MessageBox.Show(Common.L.T("У вас имеются запущенные стратегии рехеджирования. При закрытии менеджера рехеджирования не произойдет их автоматическое отключение. Закрыть менеджер рехеджирования?"), Common.L.T("Менеджер рехеджирования"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    Hide();
                }
                if (Win_Opt.Active_Expoz == false)
                {
                    Hide();
                }

            }
            else
                base.WndProc(ref m);

        }

        /// <summary>
        /// Succeeds only for the live instance, so a duplicate that closed itself in the
        /// constructor fails initialization with an empty message.
        /// </summary>
        protected override bool OnInitialize(out string message)
        {
            message = string.Empty;
            return _instance == this;
        }

    /// <summary>
    /// Table control that shows up to 80 strategy rows and holds the static market, order and
    /// portfolio state the strategy forms share. It subscribes quotes and portfolios on connect,
    /// refreshes its rows on the timer, and cancels tagged orders and unsubscribes everything on
    /// dispose.
    /// </summary>
    internal sealed class Win_Opt : SmartX.Controls.TableControl.TableControl<Pair>
    {


        /// <summary>
        /// Always cancels, so the docking framework can never close this table by itself; the table
        /// goes away only with its hosting window.
        /// </summary>
        protected override void BeforeClosing(SmartX.Controls.Docking.BeforeCloseEventArgs e)
        {
            e.Cancel = true;
            e.Message = "Не тут-то было, братиш";
        }

        #region Static members

        /// <summary>
        /// Fixed pool of 80 rows filled in the constructor. OnTimer gives Pair n the strategy row n
        /// of U2.dataTable2, so strategies past the 80th never reach a row.
        /// </summary>
        readonly System.Collections.Generic.List<Pair> m_Items = new System.Collections.Generic.List<Pair>(80);

        #endregion

        #region Private methods
        /// <summary>
        /// Saved filter texts. LoadSettings fills them from the Params element, SaveSettings
        /// refreshes them from the three combo boxes, and OnConnected selects the matching items.
        /// An empty default matches none of the names OnConnected lists, so the first item is
        /// selected.
        /// </summary>
        string Base_Acyive = "";
        string Date_Expir = "";
        string Portf = "";
        
        private void connectionListener(bool isConnected)
        {
        }


        /// <summary>
        /// The order of teardown matters. Tagged orders are cancelled while mMyOrders still lists
        /// them, and quotes are unsubscribed while U1's tables still hold the codes. Only after
        /// that are the dictionaries cleared and U1 and U2 disposed.
        /// </summary>
        protected override void OnDispose()
        {
            
            U1.timer1.Enabled = false;


            if (mMyOrders.Values != null)
            {
                bool b = false;
                // Cancels every order in the tagged range, the same range BeforeApplicationExit
                // checks. b only records that at least one was found, so the notice appears once
                // rather than once per order.
                foreach (ITINConnection.MyOrder m in mMyOrders.Values)
                {
                    long l = m.mark_order_id;
                    if (l >= Long_Identify && l < 7000000)
                    {
                        b = true;
               
                        Program.DataManager.CancelOrder(m.portfolio, m.id, "RTS_FUT", m.security, ITINConnection.MyOrder.OrderType.REMOVED);
                   
                    }
                }
                if (b == true) MessageBox.Show(Common.L.T("Запущенные в 'Менеджер рехеджирования' автоматы волатильности остановлены, заявки автоматов сняты"));

            }


            int i;
            string s;
            System.Data.DataRow CustomersRow;

            // Column 1 of each instrument table holds the code that was subscribed with r1 (the
            // base tables 3 and 13 with "_FT"), so the same listener is passed back to unsubscribe it.
            for (i = 0; i < U1.dataTable1.Rows.Count; i++)
            {
                CustomersRow = U1.dataTable1.Rows[i];
                s = CustomersRow[1].ToString();
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", s, r1);
               
            }
            for (i = 0; i < U1.dataTable2.Rows.Count; i++)
            {
                CustomersRow = U1.dataTable2.Rows[i];
                string s1 = CustomersRow[1].ToString();
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", s1, r1);
           
            }
            for (i = 0; i < U1.dataTable3.Rows.Count; i++)
            {
                CustomersRow = U1.dataTable3.Rows[i];
                string s2 = CustomersRow[1].ToString() + "_FT";
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", s2, r1);
             
            }
            for (i = 0; i < U1.dataTable11.Rows.Count; i++)
            {
                CustomersRow = U1.dataTable11.Rows[i];
                string s3 = CustomersRow[1].ToString();
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", s3, r1);

            }
            for (i = 0; i < U1.dataTable12.Rows.Count; i++)
            {
                CustomersRow = U1.dataTable12.Rows[i];
                string s4 = CustomersRow[1].ToString();
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", s4, r1);

            }
            for (i = 0; i < U1.dataTable13.Rows.Count; i++)
            {
                CustomersRow = U1.dataTable13.Rows[i];
                string s5 = CustomersRow[1].ToString() + "_FT";
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", s5, r1);
            }



            mOpenPos.Clear();
            mMyOrders.Clear();
            Program.DataManager.UnsubscribePortfoio(St_portf, pw);
            // Every portfolio OnConnected requested, as listed after "Select a portfolio".
            for (i = 1; i < U1.nComboBoxCommand3.Items.Count; i++)
                Program.DataManager.UnsubscribePortfoio(U1.nComboBoxCommand3.Items[i].ToString(), pw);
            // Detaches the handlers the constructor attached. Otherwise these static events would
            // keep this disposed control reachable and keep calling into it.
            Nevron.UI.WinForm.Controls.NUIManager.GlobalPaletteChange -= new EventHandler(OnPaletteChanged);
            SmartX.Common.L.CultureChanged -= new EventHandler(L_CultureChanged);


           

            // Disposed last, because every step above reads their tables or controls.
            U1.Dispose();
            U2.Dispose();
            



            base.OnDispose();
        }

        public static UserControl1 U1;
        public static UserControl2 U2;


        /// <summary>
        /// For |x| ≥ 6.5, where x is xx times -0.7071067, it returns the limits directly: 1 for
        /// negative x (large positive xx) and 0 otherwise. Below that, r is exp(-z²) times a
        /// rational expression in z = |x|. Negative x is mirrored as 2 - r before halving. At xx =
        /// 0, z is 0 and r is 224.1828 / 224.1828 = 1, so the result is 0.5.
        /// </summary>
        private double NORMCUM(double xx)
        {
            double b = -0.7071067;
            double x = b * xx;
            double z = Math.Abs(x);
            double r = 0;
            if (z >= 6.5)
            {
                if (x < 0) return 1;
                else return 0;

            }
            else
            {
                r = Math.Exp(-z * z) * ((((((z * 0.56419 + 6.802899) * z + 38.71143) * z + 131.1266) * z + 278.5978) * z + 355.969) * z + 224.1828) / (((((((z + 12.05784) * z + 69.11384) * z + 238.4503) * z + 527.5538) * z + 741.5214) * z + 608.9322) * z + 224.1828);
                double s = r;
                if (x < 0) s = 2 - r;


                return 0.5 * s;

            }
        }

        /// <summary>
        /// Computes D = (ln(F/E) + ½·Sigma²·T) / (Sigma·√T) and returns NORMCUM(D). E = 0 returns 0
        /// before the logarithm is taken. Example: F = E makes the logarithm 0, so with Sigma 0.2
        /// and T 1, D = 0.02 / 0.2 = 0.1.
        /// </summary>
        private double DELTA_APR(double Sigma, double T, double E, double F)
        {
            if (E != 0)
            {

                double D;
                double alfa;
                alfa = Math.Log(F / E);
                D = (alfa + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
                double delta = NORMCUM(D);

                return delta;
            }
            else
                return 0;
        }

        /// <summary>
        /// Uses the same D as DELTA_APR and returns F·exp(-D²/2)·√(T/6.283). E = 0 returns 0. At F
        /// = E, with Sigma 0.2 and T 1, D is 0.1, so the value is F·0.995·0.399 ≈ 0.397·F.
        /// </summary>
        private double VEGA_APR(double Sigma, double T, double E, double F)
        {
            if (E != 0)
            {
                double D;
                double alfa;
                alfa = Math.Log(F / E);
                D = (alfa + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
                double vega = F * Math.Exp(-D * D / 2) * Math.Sqrt(T / 6.283);



                return vega;
            }
            else
                return 0;
        }



        /// <summary>
        /// Returns F·NORMCUM(D1) − E·NORMCUM(D2). D1 is DELTA_APR's D, and D2 subtracts ½·Sigma²·T
        /// instead of adding it, so D2 = D1 − Sigma·√T. At F = E, D1 = −D2 = ½·Sigma·√T. E = 0
        /// returns 0. DELTAC and DELTAP are built on it.
        /// </summary>
        private double RIHT(double Sigma, double T, double E, double F)
        {
            if (E != 0)
            {
                double D1, D2;
                double alfa;
                alfa = Math.Log(F / E);
                D1 = (alfa + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
                D2 = (alfa - 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
                return F * NORMCUM(D1) - E * NORMCUM(D2);
            }
            else
                return 0;
        }
        /// <summary>
        /// One-unit finite difference in F. If RIHT goes from 7.97 at F to 8.51 at F + 1, the
        /// result is 0.54.
        /// </summary>
        private double DELTAC(double Sigma, double T, double E, double F)
        {
            return RIHT(Sigma, T, E, F + 1) - RIHT(Sigma, T, E, F);
        }

        /// <summary>
        /// The same difference minus 1. With that 0.54 step the result is -0.46.
        /// </summary>
        private double DELTAP(double Sigma, double T, double E, double F)
        {
            return RIHT(Sigma, T, E, F + 1) - RIHT(Sigma, T, E, F) - 1;
        }

        /// <summary>
        /// Adds the span's day, hour, minute and second parts, plus a fixed 19/24 day, and clamps
        /// results at or below zero to 0. Example: DB 2 days 6 hours ahead gives 2 + 0.25 + 0.7917
        /// ≈ 3.04. The offset is added before the test, so a DB less than 19 hours in the past
        /// still gives a positive value: 5 hours past gives -0.2083 + 0.7917 ≈ 0.58. Milliseconds
        /// are ignored.
        /// </summary>
        private double Tdays(DateTime DB)
        {
            DateTime ct = DateTime.Now;
            TimeSpan tsa = DB - ct;
            double T = Convert.ToDouble(tsa.Days) + Convert.ToDouble(tsa.Hours) / 24 + Convert.ToDouble(tsa.Minutes) / 1440 + Convert.ToDouble(tsa.Seconds) / 86400 + 19.0 / 24;
            if (T > 0)
            {
                return T;
            }
            else
                return 0;
        }


        #endregion

        #region Connection members

        protected override void OnDisconnected()
        {
        }

        /// <summary>
        /// Runs on every connect and reconnect. It rebuilds Dic_Matrix, the base-asset and
        /// portfolio combo boxes, the portfolio requests, and the future/portfolio pairs in
        /// U2.dataTable1, then reselects the saved filters.
        /// </summary>
        protected override void OnConnected(bool IsReconnected)
        {

            // Maps edpId to portfolio for RF- accounts whose edpId is non-empty and differs from
            // the portfolio name; a later account with the same edpId overwrites the earlier one.
            // isDic_Matrix tells whether any mapping exists. The dictionary is recreated, so a
            // reconnect drops old entries.
            isDic_Matrix = false;
            Dic_Matrix = new System.Collections.Generic.Dictionary<string, string>();
            foreach (ITINConnection.UserAccount ua in Program.DataManager.GetAccounts())
            {
                if (ua.portfolio.Contains("RF-") == true) //выбор  РФ      
                {
                    if (ua.portfolio != ua.edpId && ua.edpId != "")
                    {
                        isDic_Matrix = true;
                        Dic_Matrix[ua.edpId] = ua.portfolio;
                    }
                }
            }


            // Cleared because this method adds its items again on every connect. Combo box 2 is
            // cleared here and not refilled by this method.
            U1.nComboBoxCommand1.Items.Clear();
            U1.nComboBoxCommand2.Items.Clear();
            U1.nComboBoxCommand3.Items.Clear();//clear portfolio

            securs = Program.DataManager.GetSymbols();
            System.Collections.Generic.List<string> identify = new System.Collections.Generic.List<string>(); //список для сортировки

            // A future is listed when its ticker has a '-' after the first character and its
            // status is Normal. At least one Normal OPT or OPTM must also contain the text before
            // the first '-' in its ticker, with TimeSpan.Days > -1, meaning its maturity is less
            // than a whole day in the past. The inner loop stops at the first such option, so each
            // qualifying future is added once per pass.
            foreach (ITINConnection.Security Active_SecurityM in securs)//перебор активов с целью фильтрации
            {
                if (Active_SecurityM.security_type == "FUT") //если фьючерс
                {
                    st1 = Active_SecurityM.short_name;
                    st2 = Active_SecurityM.code;
                    st = Active_SecurityM.tiker;
                    if (st.LastIndexOf("-") > 0 && Active_SecurityM.status == ITINConnection.Security.SecurityStatus.Normal)//если дата квартальная
                    {
                        string[] baseParts = st.Split('-');
                        bool key = true;

                        foreach (ITINConnection.Security Opt in securs) //перебор опционов
                        {

                            DateTime ct = DateTime.Now;
                            TimeSpan tsa = Opt.maturity - ct;

                            if ((Opt.security_type == "OPT" || Opt.security_type == "OPTM") && Opt.status == ITINConnection.Security.SecurityStatus.Normal && Opt.tiker.Contains(baseParts[0]) && tsa.Days > -1) //выбираем все опционы на актив 
                            {
                                if (key == true)
                                {
                                    identify.Add(st);
                                    break;
                                }
                            }
                        }


                    }

                }
            }//end foreach (ITINConnection.Security ActiveSecurityM in securs)

            // List<string>.Sort uses the current culture's string order. "All" is added first, so
            // it is always index 0.
            identify.Sort();
            U1.nComboBoxCommand1.Items.Add("All");
            foreach (string item in identify)
            {
                U1.nComboBoxCommand1.Items.Add(item);
            }

            string checkedText = U1.nComboBoxCommand1.Items.CheckedItems.ToString();
            dd_old = U1.nComboBoxCommand1.Items.IndexOf(checkedText);
            dd_oldN = U1.nComboBoxCommand1.Items.IndexOf("All");
            dd = U1.nComboBoxCommand1.Items.SetIndex(dd_old, dd_oldN);





            uaccount = Program.DataManager.GetAccounts();
            System.Collections.Generic.List<string> mic_not_cod = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<string> name_not_cod = new System.Collections.Generic.List<string>();
            foreach (ITINConnection.UserAccount item in uaccount)
            {
                st = item.exchange;
                mic_not_cod.Add(st);
                st = item.portfolio;
                name_not_cod.Add(st);

            }
            // A new pw is created on each connect, and every listed portfolio is unsubscribed and
            // requested again with it. OnDispose later unsubscribes the same names, reading them
            // back from this box from index 1.
            pw = new portf();
            U1.nComboBoxCommand3.Items.Add("Select a portfolio");
            

            System.Collections.Generic.List<ITINConnection.UserAccount> accounts = new System.Collections.Generic.List<ITINConnection.UserAccount>(Program.DataManager.GetAccounts());
            if (accounts != null)
            {
               
                // Accounts are listed in UserAccount.Comparer order, and only names containing
                // "RF-" or "ST-" are offered and requested.
                accounts.Sort(ITINConnection.UserAccount.Comparer);
                foreach (ITINConnection.UserAccount item1 in accounts)
                {
                    if (item1.name.Contains("RF-") == true || item1.name.Contains("ST-") == true)
                    {
                        U1.nComboBoxCommand3.Items.Add(item1.name);
                        Program.DataManager.UnsubscribePortfoio(item1.name, pw);
                        Program.DataManager.RequestPortfolio(item1.name, pw);
                    }
                }

            }
            // Fills U2.dataTable1 with every future/portfolio pair, skipping the "All" and "Select
            // a portfolio" placeholders. It is cleared first, so a reconnect lists each pair once.
            U2.dataTable1.Clear();
            for (int i = 0; i < U1.nComboBoxCommand1.Items.Count; i++)
            {
                for (int j = 0; j < U1.nComboBoxCommand3.Items.Count; j++)
                {
                    if (U1.nComboBoxCommand1.Items[i].ToString() != "All" && U1.nComboBoxCommand3.Items[j].ToString() != "Select a portfolio")
                    {

                        System.Data.DataRow CustomersRow2;
                        CustomersRow2 = U2.dataTable1.NewRow();
                        CustomersRow2[0] = U1.nComboBoxCommand1.Items[i].ToString();
                        CustomersRow2[1] = U1.nComboBoxCommand3.Items[j].ToString();
                        CustomersRow2[2] = "";
                        
                        U2.dataTable1.Rows.Add(CustomersRow2);
                    }
                }
            }
            // Cells for comboBox        
            int PositionIndex;
            // Restores the selections saved in Base_Acyive, Date_Expir and Portf. The matching
            // index is used when the saved text is still listed; otherwise index 0 is selected,
            // which for boxes 1 and 3 is "All" or "Select a portfolio".
            PositionIndex = U1.nComboBoxCommand1.Items.IndexOf(Base_Acyive);
            if (PositionIndex > -1) ((Nevron.UI.WinForm.Controls.NComboBox)U1.nComboBoxCommand1.HostedControl).SelectedIndex = PositionIndex;
            else ((Nevron.UI.WinForm.Controls.NComboBox)U1.nComboBoxCommand1.HostedControl).SelectedIndex = 0;
            // Cells for comboBox        
            PositionIndex = U1.nComboBoxCommand2.Items.IndexOf(Date_Expir);
            if (PositionIndex > -1) ((Nevron.UI.WinForm.Controls.NComboBox)U1.nComboBoxCommand2.HostedControl).SelectedIndex = PositionIndex;
            else ((Nevron.UI.WinForm.Controls.NComboBox)U1.nComboBoxCommand2.HostedControl).SelectedIndex = 0;
            // Cells for comboBox        
            PositionIndex = U1.nComboBoxCommand3.Items.IndexOf(Portf);
            if (PositionIndex > -1) ((Nevron.UI.WinForm.Controls.NComboBox)U1.nComboBoxCommand3.HostedControl).SelectedIndex = PositionIndex;
            else ((Nevron.UI.WinForm.Controls.NComboBox)U1.nComboBoxCommand3.HostedControl).SelectedIndex = 0;
        }

        /// <summary>
        /// Reads the layout SaveSettings writes: a root element named TableType, an optional Params
        /// element with the three filter texts, then an XmlSerializer-serialized DataTable whose
        /// rows replace U2.dataTable2. A missing file changes nothing. Malformed content throws to
        /// the caller, and the WinOptWnd constructor turns that into an alert.
        /// </summary>
        internal void LoadSettings(string path)
        {

            if (System.IO.File.Exists(path))
            {
                using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(System.IO.File.OpenText(path)))
                {
                    reader.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                    reader.ReadStartElement(TableType);
                    if (reader.Name == "Params")
                    {
                        Base_Acyive = reader.GetAttribute("Base_Acyive");
                        Date_Expir = reader.GetAttribute("Date_Expir");
                        Portf = reader.GetAttribute("Portf");
                        // SaveSettings writes Params with attributes only, so it is an empty
                        // element. The reader is moved past it so that deserialization starts at
                        // the table.
                        if (reader.IsEmptyElement) reader.Read();
                    }
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(U2.dataTable2.GetType());
                    System.Data.DataTable datatable = serializer.Deserialize(reader) as System.Data.DataTable;
                    using (System.Data.DataTableReader tablereader = datatable.CreateDataReader())
                    {
                        // Clearing first makes a reload replace the rows rather than append to
                        // them. OverwriteChanges plus AcceptChanges leave every loaded row
                        // Unchanged, so later edits are tracked from this baseline.
                        U2.dataTable2.Clear();
                        U2.dataTable2.Load(tablereader, System.Data.LoadOption.OverwriteChanges);
                        U2.dataTable2.AcceptChanges();
                    }                  
                    reader.ReadEndElement();
                }
                // Marks every loaded strategy "Остановлена" in the "Состояние" column, so none
                // shows as running after a restart, whatever state was saved.
                foreach (System.Data.DataRow drow in U2.dataTable2.Rows) drow["Состояние"] = "Остановлена";
            }
        }

        /// <summary>
        /// Writes the format LoadSettings reads and overwrites any existing file. The three filter
        /// fields are refreshed from the combo boxes before being written, so the saved selection
        /// is the one on screen at exit.
        /// </summary>
        internal void SaveSettings(string path)
        {

            using (System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(System.IO.File.CreateText(path)))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(TableType);
                writer.WriteStartElement("Params");


                Base_Acyive = U1.nComboBoxCommand1.ControlText;
                Date_Expir = U1.nComboBoxCommand2.ControlText;
                Portf = U1.nComboBoxCommand3.ControlText;
                writer.WriteAttributeString("Base_Acyive", Base_Acyive);
                writer.WriteAttributeString("Date_Expir", Date_Expir);
                writer.WriteAttributeString("Portf", Portf);
                writer.WriteEndElement();
                // Accepting changes first means the serialized table is a plain snapshot of the
                // current values.
                U2.dataTable2.AcceptChanges();
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(U2.dataTable2.GetType());
                serializer.Serialize(writer, U2.dataTable2);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }


        #endregion

        public Win_Opt()
        {
            System.Globalization.CultureInfo current = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Globalization.CultureInfo d = new System.Globalization.CultureInfo(current.Name);
            d.NumberFormat.NumberDecimalSeparator = ".";
            d.NumberFormat.NumberGroupSeparator = " ";
            System.Threading.Thread.CurrentThread.CurrentCulture = d;

            // A form that is not top-level can be given a Parent, and WinOptWnd relies on that to
            // embed this table.
            SetTopLevel(false);
            this.ResumeLayout(false);
            this.PerformLayout();

            test = "No Test";


            // Fixed sizes: 100 tVolat entries and bid/ask grids of 100 × 50 × 2. They are static,
            // so each construction resets them for all users.
            tVolat = new Volat[100];

            bVolat = new System.Collections.Generic.Dictionary<string, bool>();
            fbVolat = new System.Collections.Generic.Dictionary<string, string>();


            dBid = new double[100, 50, 2];
            dAsk = new double[100, 50, 2];



            // Static, so each new Win_Opt replaces the previous pair. Every member reaches them
            // through the class rather than the instance.
            U1 = new UserControl1();
            U2 = new UserControl2();



            AddToolBar(U2.nToolbar1);

            // Creates exactly 80 Pair rows, the pool OnTimer fills by position.
            for (int i = 0; i < 80; i++)
            {
                m_Items.Add(new Pair());
                AddRow(m_Items[i]);

            }


            base.Text = "Управление экспозицией";
            base.BackColor = Color.FromArgb(224, 224, 234);

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));





            r1 = new post();
            t1 = new Test();
            mMyOrders = new System.Collections.Generic.Dictionary<long, ITINConnection.MyOrder>();
            mOpenPos = new System.Collections.Generic.Dictionary<string, ITINConnection.OpenPos>();
            // Each handler is called once to apply the current palette and texts, then subscribed
            // for later changes. Both write to U1 or U2, which must already exist at this point;
            // OnDispose detaches both.
            OnPaletteChanged(null, null);

            Nevron.UI.WinForm.Controls.NUIManager.GlobalPaletteChange += new EventHandler(OnPaletteChanged);
            L_CultureChanged(null, null);
            SmartX.Common.L.CultureChanged += new EventHandler(L_CultureChanged);



        }

        #region PaletteChanged
        /// <summary>
        /// Applies the global palette's control color and scheme. Every exception is swallowed, so
        /// a palette change never propagates out of this handler.
        /// </summary>
        private void OnPaletteChanged(object sender, EventArgs e)
        {
            try
            {
                this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
                U1.nToolbar1.Palette.Scheme = Nevron.UI.WinForm.Controls.NUIManager.Palette.Scheme;
            }
            catch
            {
            }       
        }

        #endregion
        #region LCultureChanged

        /// <summary>
        /// Sets the captions and tooltips of U2's toolbar commands through Common.L.T, so they
        /// follow the current UI language. The eighth command gets only a caption.
        /// </summary>
        private void L_CultureChanged(object sender, EventArgs e)
        {
            U2.nCommand1.Properties.Text = Common.L.T("Добавить");
            U2.nCommand2.Properties.Text = Common.L.T("Удалить");
            U2.nCommand3.Properties.Text = Common.L.T("Запустить");
            U2.nCommand4.Properties.Text = Common.L.T("Остановить");
            U2.nCommand5.Properties.Text = Common.L.T("Редактировать");
            U2.nCommand6.Properties.Text = Common.L.T("Сохранить");
            U2.nCommand7.Properties.Text = Common.L.T("Загрузить");
            U2.nCommand8.Properties.Text = Common.L.T("вкл./отк. своя IV");

            U2.nCommand1.Properties.TooltipText = Common.L.T("Добавление новой стратегии в конец списка");
            U2.nCommand2.Properties.TooltipText = Common.L.T("Удаление помеченной стратегии из списка");
            U2.nCommand3.Properties.TooltipText = Common.L.T("Запуск помеченной стратегии");
            U2.nCommand4.Properties.TooltipText = Common.L.T("Останов помеченной стратегии");
            U2.nCommand5.Properties.TooltipText = Common.L.T("Редактирование помеченной стратегии");
            U2.nCommand6.Properties.TooltipText = Common.L.T("Сохранение помеченной стратегии в формате .smr");
            U2.nCommand7.Properties.TooltipText = Common.L.T("Загрузка в конец списка стратегии в формате .smr");
        }
        #endregion

        /// <summary>
        /// Takes the first OPTM security in GetSymbols order, stores it in option1 and its code in
        /// st, and shows that code. When there is no OPTM it shows a "not found" message, and both
        /// fields keep their old values.
        /// </summary>
        private void command_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
            System.Collections.Generic.IList<ITINConnection.Security> instrum = Program.DataManager.GetSymbols();
            ITINConnection.Security option_Securo = null;
            foreach (ITINConnection.Security item in instrum)
            {
                if (item.security_type == "OPTM")
                {

                    option_Securo = item;
                    option1 = item;
                    st = item.code;
                    break;
                }
            }
            if (option_Securo != null)
            {
                MessageBox.Show("First found option is " + option_Securo.code);
            }
            else
            {
                MessageBox.Show("option not forund");
            }
        }

        private void command_Click1(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
        {
        }

        protected override bool Columnable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Name of the settings file's root element, used by LoadSettings and SaveSettings.
        /// ReadStartElement expects exactly this name, so changing it makes existing files
        /// unreadable.
        /// </summary>
        protected override string TableType
        {
            get { return "Win_Opt"; }
        }

        /// <summary>
        /// Each column's Name is the key GetCellValue switches on, and Text is the localized
        /// header. Going by the headers, Teort_pr shows the state, Types the current exposure and
        /// CPF the target exposure.
        /// </summary>
        protected override SmartX.Controls.TableControl.TableControl.Common.ColumnInfo CreateColumns()
        {
            SmartX.Controls.TableControl.TableControl.Common.ColumnInfo result = new SmartX.Controls.TableControl.TableControl.Common.ColumnInfo();
            result.Key = "";
            result.Items = new System.Collections.Generic.List<SmartX.Controls.TableControl.TableControl.Common.ColumnInfo.ColumnInfoItem>()
			{
				new SmartX.Controls.TableControl.TableControl.Common.ColumnInfo.ColumnInfoItem()
                {
                    Name = "Strategia",
                    Text = Common.L.T("Стратегия"),

                    Visible = true,
                    Width = 80
                },new SmartX.Controls.TableControl.TableControl.Common.ColumnInfo.ColumnInfoItem()
				{
					Name = "B_A",

					Text = Common.L.T("Б.А."),
					Visible = true,
					Width = 80
				},
                new SmartX.Controls.TableControl.TableControl.Common.ColumnInfo.ColumnInfoItem()
                {
                    Name = "Instrmt",

                    Text = Common.L.T("Портфель"),
                    Visible = true,
                    Width = 80
                }
                ,new SmartX.Controls.TableControl.TableControl.Common.ColumnInfo.ColumnInfoItem()
				{
					Name = "Teort_pr",

					Text = Common.L.T("Состояние"),
					Visible = true,
					Width = 80
				},new SmartX.Controls.TableControl.TableControl.Common.ColumnInfo.ColumnInfoItem()
				{
					Name = "Types",

					Text = Common.L.T("Текущая экспоз."),
					Visible = true,
					Width = 80
				}
                ,new SmartX.Controls.TableControl.TableControl.Common.ColumnInfo.ColumnInfoItem()
                {
                    Name = "CPF",

                    Text = Common.L.T("Целевая экспоз."),
                    Visible = true,
                    Width = 80
                }
                ,new SmartX.Controls.TableControl.TableControl.Common.ColumnInfo.ColumnInfoItem()
                {
                    Name = "Strk",

                    Text = Common.L.T("кол-во Б.А."),
                    Visible = true,
                    Width = 80
                }
                ,new SmartX.Controls.TableControl.TableControl.Common.ColumnInfo.ColumnInfoItem()
                {
                    Name = "Garb",

                    Text = Common.L.T("Резервное"),
                    Visible = true,
                    Width = 80
                }

			};
            return result;
        }

        protected override bool Selectable
        {
            get
            {
                return true;
            }
        }
        #region Refresh Form

        protected override void OnTimer()
        {


            // Stores the selected row's index in the static IndexGetCurrentSelected. It is -1 when
            // nothing is selected, because m_Items holds no null.
            Pair item = GetCurrentSelected();
            IndexGetCurrentSelected = m_Items.IndexOf(item);


            try
            {
                lock (_lockerPos)  // только ОДИН открыть
                {
                    System.Data.DataRow CustomersRow = null;

                    

                    // Rebuilds VdataTable8 as a filtered copy of U1.dataTable8 with the same
                    // columns. Rows with an empty column 0 copy 21 columns and pass when the
                    // base-asset filter is empty or "All", or when column 1 equals the filter.
                    // Rows with a code in column 0 copy 20 columns and pass when the filter is
                    // empty or "All", or when column 0 equals the filter plus "_FT"; they also
                    // need the expiry filter to be empty, "All" or contained in column 1. Example:
                    // filter "XX" keeps a row whose column 0 is "XX_FT".
                    VdataTable8 = U1.dataTable8.Clone();
                    VdataTable8.Clear();
                    for (int i1 = 0; i1 < U1.dataTable8.Rows.Count; i1++)
                    {
                        CustomersRow = U1.dataTable8.Rows[i1];
                        if ((CustomersRow[0].ToString() == "" && (U1.nComboBoxCommand1.ControlText == "" || U1.nComboBoxCommand1.ControlText == "All"))||(CustomersRow[0].ToString() == "" && CustomersRow[1].ToString() == U1.nComboBoxCommand1.ControlText))  
                        {
                            System.Data.DataRow customersRow2;
                            customersRow2 = VdataTable8.NewRow();
                            for (int j = 0; j < 21; j++)
                            {
                                customersRow2[j] = CustomersRow[j];
                            }
                            VdataTable8.Rows.Add(customersRow2);
                        }
                        if ((CustomersRow[0].ToString() != "" && (U1.nComboBoxCommand1.ControlText == "" || U1.nComboBoxCommand1.ControlText == "All"))||(CustomersRow[0].ToString() != "" && CustomersRow[0].ToString() == U1.nComboBoxCommand1.ControlText + "_FT"))
                        {
                            string strku = CustomersRow[1].ToString();
                            if ((U1.nComboBoxCommand2.ControlText == "" || U1.nComboBoxCommand2.ControlText == "All") || (strku.Contains(U1.nComboBoxCommand2.ControlText) == true))
                            {
                                System.Data.DataRow customersRow2;
                                customersRow2 = VdataTable8.NewRow();
                                for (int j = 0; j < 20; j++)
                                {
                                    customersRow2[j] = CustomersRow[j];
                                }
                                VdataTable8.Rows.Add(customersRow2);
                            }
                        }
                     

                    }

                    // Fills the 80 Pair rows by position: Pair n gets row n of U2.dataTable2
                    // together with the row count. Past the last strategy row, CustomersRow is not
                    // reassigned, so Update receives the row the variable last held.
                    nRow = 0;
                    foreach (Pair itemP in m_Items)
                    {
                  

                        if (U2.dataTable2.Rows.Count > 0 && nRow < U2.dataTable2.Rows.Count)
                        {
                            CustomersRow = U2.dataTable2.Rows[nRow];
                            
                        }
                                                
                        itemP.Update(nRow, U2.dataTable2.Rows.Count, CustomersRow);
                        nRow += 1;
                    }
                     
                    
                    RefreshItems(true);
                }
            }
            catch
            {
            }




            // The same row update and refresh run again outside the lock and the try, with
            // CustomersRow1 starting at null. The Pair rows are therefore updated even when the
            // locked block threw partway.
            System.Data.DataRow CustomersRow1 = null;
            nRow = 0;//сброс счётчика
            foreach (Pair itemP in m_Items)
            {
                if (U2.dataTable2.Rows.Count > 0 && nRow < U2.dataTable2.Rows.Count)
                {
                    CustomersRow1 = U2.dataTable2.Rows[nRow];

                }

                itemP.Update(nRow, U2.dataTable2.Rows.Count, CustomersRow1);
                nRow += 1;
            }


            RefreshItems(true);
        }

        #endregion


        #region Filling form

        /// <summary>
        /// Opens Form1 for the selected row. The row's index also indexes VdataTable8, which only
        /// OnTimer builds, so at least one tick must have run first. Before opening, it sets the
        /// static Bas_active, Expir_date_Bas_active, Active_Call and Active_Strike from that row's
        /// column 1. Rows past VdataTable8's end, futures and empty codes set "All" with no expiry
        /// and leave the call flag and strike as they were.
        /// </summary>
        private void ShowMenu(object sender, EventArgs e)
        {
            Pair item = GetCurrentSelected();


            SmartX.Controls.TableControl.TableControl.Common.ColumnInfo columnInfo = GetColumnInfo();
            if (item == null) return;

            if (m_Items.IndexOf(item) < VdataTable8.Rows.Count)
            {

                System.Data.DataRow CustomersRow;
                int hj = m_Items.IndexOf(item);
                CustomersRow = VdataTable8.Rows[hj];
                string strk = CustomersRow[1].ToString();


                // Option codes are split at the last 'M': the part before is the base asset (which
                // may hold an 'M' itself), and "M" plus the next six characters is the expiry key.
                // A 'CA' after the split marks a call.
                // The strike follows a space when one is present, otherwise the first 'A'. Codes
                // with "FT", and empty codes, select "All".
                if (strk.Contains("FT") != true && strk != "")
                {
                    // Example: "XXM150624CA100" splits at the last 'M' into "XX" and
                    // "150624CA100". The expiry key is "M150624", "CA" makes it a call, and with
                    // no space, splitting at 'A' gives ["150624C", "100"], so the strike is "100".
                    string[] strk1 = { strk.Substring(0, strk.LastIndexOf('M')), strk.Substring(strk.LastIndexOf('M') + 1) };
                    Bas_active = strk1[0];
                    Expir_date_Bas_active = "M" + strk1[1].Substring(0, 6);
                    if (strk1[1].Contains("CA") == true) Active_Call = true;
                    else Active_Call = false;


                    string[] strk2;
                        if (strk1[1].Contains(" ")) { strk2 = strk1[1].Split(' '); }
                        else//"BRX7PA64500"
                        {
                            strk2 = strk1[1].Split('A');
                            strk2[0] = strk2[0] + "A";
                        }
                    Active_Strike = strk2[1];
                }
                else
                {
                    Bas_active = "All";
                    Expir_date_Bas_active = null;
                }
            }
            else
            {
                Bas_active = "All";
                Expir_date_Bas_active = null;
            }


           
            Form1 f = new Form1(m_Items.IndexOf(item));
            f.Show();
        }

        private void ShowMenu1(object sender, EventArgs e)
        {
        
            
           
        }

        private void ShowMenu2(object sender, EventArgs e)
        {
     
        }
        
        private void ShowMenu3(object sender, EventArgs e)
        {

           


        }
        private void ShowMenu4(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Opens the file with its associated program through the shell. If that fails, only a
        /// console line is written.
        /// </summary>
        private static void TryToDisplayGeneratedFile(string fileName)
        {
            try
            {
                System.Diagnostics.Process.Start(fileName);
            }
            catch (Exception)
            {
                Console.WriteLine(fileName + " created in application folder.");
            }
        }

        /// <summary>
        /// Exports the unfiltered U1.dataTable8 to an .xls sheet. Row 0 holds the three filter
        /// texts and the export time, row 2 the column titles, and data starts at row 5. Cells 0–2
        /// take columns 0–2 and cell 3 takes column 19, while columns 3–12 shift right by one into
        /// cells 4–13; for example, column 3 lands in cell 4.
        /// </summary>
        private void ShowMenu5(object sender, EventArgs e)
        {
            var ef = new GemBox.Spreadsheet.ExcelFile();
            var wsh = ef.Worksheets.Add("Test");
            wsh.Rows[0].Cells[0].Value = "Баз.Акт.";
            wsh.Rows[0].Cells[1].Value = U1.nComboBoxCommand1.ControlText;
            wsh.Rows[0].Cells[2].Value = "Экспирация";
            wsh.Rows[0].Cells[3].Value = U1.nComboBoxCommand2.ControlText;
            wsh.Rows[0].Cells[4].Value = "Портфель";
            wsh.Rows[0].Cells[5].Value = U1.nComboBoxCommand3.ControlText;



            wsh.Rows[2].Cells[0].Value = "Б.А.";
            wsh.Rows[2].Cells[1].Value = "Инструмент";
            wsh.Rows[2].Cells[2].Value = "Направление";
            wsh.Rows[2].Cells[3].Value = "Тип";
            wsh.Rows[2].Cells[4].Value = "Страйк";
            wsh.Rows[2].Cells[5].Value = "Кол-во";
            wsh.Rows[2].Cells[6].Value = "Базовое ГО";
            wsh.Rows[2].Cells[7].Value = "Балансовая ст-ть";
            wsh.Rows[2].Cells[8].Value = "Рыночная ст-ть";
            wsh.Rows[2].Cells[9].Value = "Теорет. ст-ть";
            wsh.Rows[2].Cells[10].Value = "Внутр.стоим.";
            wsh.Rows[2].Cells[11].Value = "Временная стоимость";
            wsh.Rows[2].Cells[12].Value = "Экспоз.";
            wsh.Rows[2].Cells[13].Value = "P&L";


            wsh.Rows[0].Cells[10].Value = "Дата";
            wsh.Rows[0].Cells[11].Value = System.DateTime.Now;


            int jk;
            for (int hj = 0; hj < U1.dataTable8.Rows.Count; hj++)
            {
                CustomersRow = U1.dataTable8.Rows[hj];

                for (jk = 0; jk < 3; jk++)
                {
                    wsh.Rows[hj + 5].Cells[jk].Value = CustomersRow[jk].ToString();
                }
                wsh.Rows[hj + 5].Cells[3].Value = CustomersRow[19].ToString();

                for (jk = 3; jk <13; jk++)
                {
                    wsh.Rows[hj + 5].Cells[jk + 1].Value = CustomersRow[jk].ToString();
                }


            }

            try
            {
                // The file name is relative, so the file is written to the process's current
                // directory. Any failure to save shows the message asking the user to close the
                // workbook in Excel.
                ef.SaveXls("Общий портфель опционов.xls");
                TryToDisplayGeneratedFile("Общий портфель опционов.xls");

            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Закройте EXCEL 'Общий портфель опционов.xls' и повтормте попытку");
                
            }

        }


        #endregion



        /// <summary>
        /// Adds a symbol to U1's instrument tables and subscribes its quotes with r1. It returns
        /// "CALL", "PUT", "F", or "FFF" when no branch finished. Every option first adds its base
        /// row to dataTable3 and subscribes base + "_FT". An option that is neither a Normal call
        /// nor a Normal put therefore keeps that row and subscription and still returns "FFF".
        /// </summary>
        private string UpSignature(string symbol)
        {
            ITINConnection.Security security = Program.DataManager.GetSymbol(symbol);
            if (security.security_type.Contains("OPT"))
            {
                ITINConnection.Security Option = Program.DataManager.GetSymbol(symbol);
                DO = Option.maturity.ToString();
                if (Option.security_type == "OPTM") //если опцион месяц
                {
                    st = Option.tiker;
                    // Removing the last 'M', inserting '%' there and splitting on '%' cuts the
                    // ticker at that one position, as long as it holds no other '%'. parts[0], the
                    // text before the cut, becomes the base in columns 0 and 1.
                    a = st.LastIndexOf('M');
                    st = st.Remove(a, 1);
                    st = st.Insert(a, "%");
                    parts = st.Split('%');
                    CustomersRow = U1.dataTable3.NewRow();
                    CustomersRow[1] = parts[0];
                    CustomersRow[0] = parts[0];

                    U1.dataTable3.Rows.Add(CustomersRow);
                    string Fut = CustomersRow[1].ToString() + "_FT";
                    Program.DataManager.UnsubscribeQuotes("RTS_FUT", Fut, r1);
                    Program.DataManager.SubscribeQuotes("RTS_FUT", Fut, r1);
                    
                    // A call needs "CA" at index 6 or later and Normal status; the put branch
                    // tests "PA" the same way. The strike is parts[1]: the text after the first
                    // space if there is one, otherwise the text between the first and second 'A'
                    // after the first '-'. For "XXXX-YYCA100" that gives ["YYC", "100"], so the
                    // strike is 100, parsed with the '.' decimal culture.
                    if (Option.tiker.LastIndexOf("CA") > 5 && Option.status == ITINConnection.Security.SecurityStatus.Normal)//опцион на колл
                    {

                        CustomersRow = U1.dataTable1.NewRow();
                        if (Option.tiker.Contains(" ")) { parts = Option.tiker.Split(' '); }
                        else//"BRX7CA64500" всё ок
                        {
                            string[] 
                            dashParts = Option.tiker.Split('-');
                            parts = dashParts[1].Split('A');
                            parts[0] = parts[0] + "A";
                        }
                        
                        // Layout of option rows: 0 ticker, 1 code (the value IsSignature and
                        // OnDispose match on), 2 strike, 9 base code with "_FT", 10 "CA" or "PA",
                        // 11 maturity.
                        CustomersRow[0] = Option.tiker; //symbol
                        CustomersRow[1] = Option.code; //symbol
                        CustomersRow[2] = Convert.ToDouble(parts[1]);//Страйк график
                        CustomersRow[9] = Fut; //символ

                        CustomersRow[10] = "CA";
                        CustomersRow[11] = Option.maturity;

                        U1.dataTable1.Rows.Add(CustomersRow);
                        Program.DataManager.UnsubscribeQuotes("RTS_FUT", symbol, r1);
                        Program.DataManager.SubscribeQuotes("RTS_FUT", symbol, r1);
                        return "CALL";

                    }
                    else if (Option.tiker.LastIndexOf("PA") > 5 && Option.status == ITINConnection.Security.SecurityStatus.Normal)//опцион на пут
                    {

                        CustomersRow = U1.dataTable2.NewRow();
                        if (Option.tiker.Contains(" ")) { parts = Option.tiker.Split(' '); }
                        else//"BRX7CA64500 ok
                        {
                            string[]
                            dashParts = Option.tiker.Split('-');
                            parts = dashParts[1].Split('A');
                            parts[0] = parts[0] + "A";
                        }
                        
                        CustomersRow[0] = Option.tiker;
                        CustomersRow[1] = Option.code;
                        CustomersRow[2] = Convert.ToDouble(parts[1]);
                        CustomersRow[9] = Fut; //символ
                        CustomersRow[10] = "PA";
                        CustomersRow[11] = Option.maturity;
                        U1.dataTable2.Rows.Add(CustomersRow);
                        Program.DataManager.UnsubscribeQuotes("RTS_FUT", symbol, r1);
                        Program.DataManager.SubscribeQuotes("RTS_FUT", symbol, r1);
                        return "PUT";
                    }

                }
                // Quarterly options cut the ticker at the last '_' instead of the last 'M';
                // everything after that matches the monthly branch.
                if (Option.security_type == "OPT") //если опцион квартал
                {
                    st = Option.tiker;
                    a = st.LastIndexOf('_');
                    st = st.Remove(a, 1);
                    st = st.Insert(a, "%");
                    parts = st.Split('%');
                    CustomersRow = U1.dataTable3.NewRow();
                    CustomersRow[1] = parts[0];
                    CustomersRow[0] = parts[0];

                    U1.dataTable3.Rows.Add(CustomersRow);

                    string Fut = CustomersRow[1].ToString() + "_FT";
                    Program.DataManager.UnsubscribeQuotes("RTS_FUT", Fut, r1);
                    Program.DataManager.SubscribeQuotes("RTS_FUT", Fut, r1);
                    if (Option.tiker.LastIndexOf("CA") > 5 && Option.status == ITINConnection.Security.SecurityStatus.Normal)//опцион на колл
                    {

                        CustomersRow = U1.dataTable1.NewRow();
                        if (Option.tiker.Contains(" ")) { parts = Option.tiker.Split(' '); }
                        else//"BRX7CA64500" всё ок
                        {
                            string[]
                            dashParts = Option.tiker.Split('-');
                            parts = dashParts[1].Split('A');
                            parts[0] = parts[0] + "A";
                        }
                        
                        CustomersRow[0] = Option.tiker;
                        CustomersRow[1] = Option.code;
                        CustomersRow[2] = Convert.ToDouble(parts[1]);
                        CustomersRow[9] = Fut; //символ
                        CustomersRow[10] = "CA";
                        CustomersRow[11] = Option.maturity;

                        U1.dataTable1.Rows.Add(CustomersRow);
                        Program.DataManager.UnsubscribeQuotes("RTS_FUT", symbol, r1);
                        Program.DataManager.SubscribeQuotes("RTS_FUT", symbol, r1);
                        return "CALL";

                    }
                    else if (Option.tiker.LastIndexOf("PA") > 5 && Option.status == ITINConnection.Security.SecurityStatus.Normal)//опцион на пут
                    {

                        CustomersRow = U1.dataTable2.NewRow();
                        if (Option.tiker.Contains(" ")) { parts = Option.tiker.Split(' '); }
                        else//"BRX7CA64500" всё ок
                        {
                            string[]
                            dashParts = Option.tiker.Split('-');
                            parts = dashParts[1].Split('A');
                            parts[0] = parts[0] + "A";
                        }
                        
                        CustomersRow[0] = Option.tiker;
                        CustomersRow[1] = Option.code;
                        CustomersRow[2] = Convert.ToDouble(parts[1]);
                        CustomersRow[9] = Fut; //символ
                        CustomersRow[10] = "PA";
                        CustomersRow[11] = Option.maturity;
                        U1.dataTable2.Rows.Add(CustomersRow);
                        Program.DataManager.UnsubscribeQuotes("RTS_FUT", symbol, r1);
                        Program.DataManager.SubscribeQuotes("RTS_FUT", symbol, r1);
                        return "PUT";
                    }

                }
            }
            // A future takes the text before the first '_' of the symbol as its base and
            // subscribes base + "_FT". "OPT" and "OPTM" do not contain "FUT", so options that fell
            // through the branches above go on to the "FFF" return.
            if (security.security_type.Contains("FUT"))
            {
                CustomersRow = U1.dataTable3.NewRow();
                parts = symbol.Split('_');
                CustomersRow[1] = parts[0];
                CustomersRow[0] = parts[0];
                U1.dataTable3.Rows.Add(CustomersRow);
                string Fut = CustomersRow[1].ToString() + "_FT";
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", Fut, r1);
                Program.DataManager.SubscribeQuotes("RTS_FUT", Fut, r1);
                return "F";
            }
            return "FFF";

        }

        /// <summary>
        /// Searches U1's three instrument tables in order and returns the first matching row
        /// through the out parameter, which hides the field of the same name. Calls and puts match
        /// on column 1. Base rows match when column 1 plus "_FT" equals symbol, and the match also
        /// writes that "_FT" form into column 0. No match returns false with a null row.
        /// </summary>
        private bool IsSignature(string symbol, out System.Data.DataRow CustomersRow)
        {

            int i;
            string s1;
            for (i = 0; i < U1.dataTable1.Rows.Count; i++)
            {
                CustomersRow = U1.dataTable1.Rows[i];
                s1 = CustomersRow[1].ToString();
                if (s1 == symbol)
                {
                    return true;
                }
            }

            for (i = 0; i < U1.dataTable2.Rows.Count; i++)
            {
                CustomersRow = U1.dataTable2.Rows[i];
                string s2 = CustomersRow[1].ToString();
                if (s2 == symbol)
                {
                    return true;
                }
            }
            for (i = 0; i < U1.dataTable3.Rows.Count; i++)
            {
                CustomersRow = U1.dataTable3.Rows[i];
                string s = CustomersRow[1].ToString() + "_FT";
                if (s == symbol)
                {
                    CustomersRow[0] = CustomersRow[1].ToString() + "_FT";
                    return true;
                }
            }
            CustomersRow = null;
            return false;
        }
        #region DragDrop

        protected override bool DragDropable
        {
            get
            {
                return false;
            }
        }
        #endregion


        #region Cell


        /// <summary>
        /// Maps each column Name from CreateColumns to a Pair property. Teort_pr is colored with
        /// Put_Color and every other column with Call_Color; names not handled give an empty cell.
        /// </summary>
        protected override SmartX.Controls.TableControl.TableControl.Common.CellItem GetCellValue(Pair item, string column)
        {
            switch (column)
            {
                case "Strategia":
                    return new SmartX.Controls.TableControl.TableControl.Common.CellItem() { Value = item.Strategia, BackColor = item.Call_Color };
                case "B_A":
                    return new SmartX.Controls.TableControl.TableControl.Common.CellItem() { Value = item.B_A, BackColor = item.Call_Color };
                case "Instrmt":
                    return new SmartX.Controls.TableControl.TableControl.Common.CellItem() { Value = item.Instrmt, BackColor = item.Call_Color };
                case "Types":
                    return new SmartX.Controls.TableControl.TableControl.Common.CellItem() { Value = item.Types, BackColor = item.Call_Color };
                case "CPF":
                    return new SmartX.Controls.TableControl.TableControl.Common.CellItem() { Value = item.CPF, BackColor = item.Call_Color };
                case "Strk":
                    return new SmartX.Controls.TableControl.TableControl.Common.CellItem() { Value = item.Strk, BackColor = item.Call_Color };
                  
                case "Amount":
                    return new SmartX.Controls.TableControl.TableControl.Common.CellItem() { Value = item.Amount, BackColor = item.Call_Color };
                case "Garb":
                    return new SmartX.Controls.TableControl.TableControl.Common.CellItem() { Value = item.Garb, BackColor = item.Call_Color };
                
                case "Teort_pr":
                    return new SmartX.Controls.TableControl.TableControl.Common.CellItem() { Value = item.Teort_pr, BackColor = item.Put_Color };
              default://
                    return SmartX.Controls.TableControl.TableControl.Common.CellItem.Empty;
            }
        }
        #endregion Cell


        internal static string test = "Test";
        /// <summary>
        /// Portfolio that OnDispose unsubscribes from pw, in addition to the names listed in combo
        /// box 3.
        /// </summary>
        internal  static string St_portf;
        internal static string Bas_active;
        /// <summary>
        /// Written on every OnTimer tick from the current selection.
        /// </summary>
        internal static int IndexGetCurrentSelected;
        internal static int Klu = 0;
        internal static object _lockerw = new object();
        internal static object _locker2w = new object();
        internal static object _locker1 = new object();
        internal static object _locker2 = new object();
        internal static object _lockerA = new object();
        internal static object _locker13 = new object();
        /// <summary>
        /// Held by OnTimer while it rebuilds VdataTable8 and updates the Pair rows. Other code that
        /// must see those consistently has to take the same lock.
        /// </summary>
        internal static object _lockerPos = new object();
        /// <summary>
        /// ShowMenu sets this and the next two fields just before it opens a Form1. A null expiry
        /// together with Bas_active "All" means the selected row was not an option.
        /// </summary>
        internal static string Expir_date_Bas_active = null;
        internal static string Active_Strike = null;
        internal static bool Active_Call = true;
        /// <summary>
        /// Inclusive lower bound of the mark_order_id range, which runs up to but not including
        /// 7000000. BeforeApplicationExit and OnDispose treat orders in this range as this table's
        /// own.
        /// </summary>
        internal static int Long_Identify = 6000000;
        internal static System.Collections.Generic.Dictionary<long, ITINConnection.MyOrder> mMyOrders;//закрытые и активные ордера
        internal static System.Collections.Generic.Dictionary<string, ITINConnection.OpenPos> mOpenPos;
        internal static post r1;
        internal static Test t1;
        internal static double[,,] dBid;
        internal static double[,,] dAsk;
        internal static portf pw;

        /// <summary>
        /// Read by WinOptWnd.WndProc to decide whether hiding the window needs the user's
        /// confirmation.
        /// </summary>
        internal static bool Active_Expoz;
        internal static readonly System.Xml.Serialization.XmlSerializer _serializer = new System.Xml.Serialization.XmlSerializer(typeof(Test));
        internal static System.Collections.Generic.IList<ITINConnection.Security> securs;

        internal static bool isDic_Matrix;
        /// <summary>
        /// Maps edpId to portfolio name; OnConnected rebuilds it on every connect.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<string, string> Dic_Matrix;
        internal static DateTime time_creado, time_creado1;

        internal static Volat[] tVolat;
 
        internal static System.Collections.Generic.Dictionary<string, bool> bVolat;
        internal static System.Collections.Generic.Dictionary<string, string> fbVolat;




        internal static bool bF8;
        internal static bool bHD;
        internal static Form8 f8;

        public static System.Collections.Generic.IList<ITINConnection.UserAccount> uaccount;
        /// <summary>
        /// Scratch fields shared by OnConnected, UpSignature and command_Click. They are instance
        /// fields, so their values remain from one call to the next.
        /// </summary>
        public bool  dd;
        public int dd_old, dd_oldN;
        public string st, st1, st2;
        public ITINConnection.Security option1;
        public int nRow;
        System.Data.DataRow CustomersRow;
        /// <summary>
        /// Filtered copy built on every OnTimer tick. ShowMenu indexes it by the selected Pair's
        /// position and stays null until the first tick.
        /// </summary>
        System.Data.DataTable VdataTable8;
        public string[] parts;
        public int a;
        public string DO; // maturity date
    }
    }
}
