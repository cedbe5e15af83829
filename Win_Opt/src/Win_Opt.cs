/*
 * Shows the user's open option and futures positions in a single-instance grid with derived
 * values: intrinsic and time value, exposure and P&L. Each OnTimer tick rebuilds U1.dataTable8
 * from mOpenPos. IsSignature matches each position to a call, put or base-futures row, and
 * UpSignature registers an unknown instrument and subscribes its quotes so it appears on a later
 * tick. The rows are then filtered by portfolio, base, expiry, strike and type into copyDataTable
 * and pushed into 400 fixed Pair rows. OnConnected fills the filter combos, requests portfolios
 * and builds Dic_Matrix; until it runs, the MO- portfolio pass is skipped. ShowMenu, ShowMenu4 and
 * ShowMenu5 read copyDataTable, and OnDispose cancels orders marked in the plugin's range, drops
 * quote and portfolio subscriptions and frees the singleton slot.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using SmartX.Controls.TableControl.TableControl.Common;
using Nevron.UI.WinForm.Controls;
using Form1 = Win_Opt.Form1;
using SmartX;
using SmartX.Common;
using System.Collections;
using SmartX.Controls;
using SmartX.Controls.Docking;
using ITINConnection;
using ITINMatrixConnector;

using System.Collections.Generic;
using System.Linq;

using System.Data.OleDb;
using System.Data;
using System.Text;

using SmartX.Common.PortfolioCalculator;
using GemBox.Spreadsheet;

using System.Diagnostics;


namespace Win_Opt
{
    /// <summary>
    /// Grid plugin over Pair rows. Only one instance may exist at a time: the constructor refuses a
    /// second while _INSTANCE is set, and OnDispose clears the slot. Most state is static, so it
    /// belongs to the class rather than to a single window.
    /// </summary>
    [DisplayName("Общий портфель опционов")]
    [Description("Общий портфель опционов")]
    public class Win_Opt : SmartX.PlugIns.TablePlugIn<Pair>
    {
        /// <summary>
        /// The 400 display rows, created once in the constructor. OnTimer rewrites their contents
        /// in place in order, so a row's index is also the index of its row in copyDataTable.
        /// </summary>
        private readonly List<Pair> m_Items;

        /// <summary>
        /// Filter selections taken from a template by OnLoadingTemplate or OnSavingTemplate. They
        /// are reapplied to the base, expiry and portfolio combos at the end of OnConnected, and
        /// are empty until a template supplies them.
        /// </summary>
        private string Base_Acyive;
        private string Date_Expir;
        private string Portf;


        /// <summary>
        /// Singleton slot. It is set by the constructor and cleared by OnDispose, and the finalizer
        /// checks it so that only the live instance touches the shared quote subscriptions.
        /// </summary>
        private static Win_Opt _INSTANCE;
        /// <summary>
        /// Shared toolbar host. It holds the filter combos, the timer and the data tables:
        /// dataTable1 takes call rows, dataTable2 put rows, dataTable3 base rows, and dataTable8
        /// the position table rebuilt each tick.
        /// </summary>
        public static UserControl1 U1;



        /// <summary>
        /// Orders keyed by a long id. BeforeClosing and OnDispose count an order as this plugin's
        /// own only when its mark_order_id lies in [Long_Identify, 6000000).
        /// </summary>
        internal static Dictionary<long, MyOrder> mMyOrders;
        /// <summary>
        /// Open positions keyed by a string. OnTimer turns each value into at most one row of
        /// dataTable8 while holding _lockerPos.
        /// </summary>
        internal static Dictionary<string, OpenPos> mOpenPos;
        /// <summary>
        /// Portfolio name that OnDispose unsubscribes from pw, in addition to the names listed in
        /// the portfolio combo.
        /// </summary>
        internal static string St_portf;
        /// <summary>
        /// Bas_active, Expir_date_Bas_active and Active_Strike are filled by ShowMenu from the
        /// selected row right before it creates a trade window. A futures row or an empty row sets
        /// "All" with a null expiry and leaves the strike unchanged.
        /// </summary>
        internal static string Bas_active;
        internal static string Expir_date_Bas_active = null;
        internal static string Active_Strike = null;


        /// <summary>
        /// Set by ShowMenu: true when the selected option code contains "CA", false otherwise.
        /// </summary>
        internal static bool Active_Call = true;
        /// <summary>
        /// Lower bound of the order-id range treated as this plugin's own.
        /// </summary>
        internal static int Long_Identify = 5000000;

        internal static string test = "Test";

        /// <summary>
        /// The last successfully filtered rows, in grid order. Each tick replaces the whole
        /// reference with a fresh copy, so a reader holds either the old table or the new one,
        /// never a half-built one.
        /// </summary>
        internal static DataTable copyDataTable;

        /// <summary>
        /// Quote listener passed to every SubscribeQuotes and UnsubscribeQuotes call in this class.
        /// </summary>
        internal static post r1;

        /// <summary>
        /// Bid and ask grids, sized 100 by 50 by 2 in the constructor.
        /// </summary>
        internal static double[, ,] dBid;
        internal static double[, ,] dAsk;

        internal static object _lockerw = new object();
        internal static object _locker2w = new object();
        internal static object _locker3w = new object();

        /// <summary>
        /// Portfolio listener passed to every RequestPortfolio and UnsubscribePortfoio call.
        /// OnConnected creates a new one on each connection.
        /// </summary>
        internal static portf pw;

        internal static object _locker1 = new object();
        internal static object _locker2 = new object();
        internal static object _lockerA = new object();
        internal static object _locker13 = new object();

        /// <summary>
        /// Held by OnTimer for the whole rebuild and filter, so two ticks cannot interleave their
        /// work on dataTable8 and VdataTable8.
        /// </summary>
        internal static object _lockerPos = new object();

        /// <summary>
        /// Symbol list captured in OnConnected. ShowMenu4 searches it for export codes, so it is
        /// null before the first connection.
        /// </summary>
        internal static IList<Security> securs;
        /// <summary>
        /// Built in OnConnected as edpId to portfolio, for accounts whose portfolio holds "RF" and
        /// differs from a non-empty edpId. When isDic_Matrix is true, MO- names are listed and
        /// filtered through this map.
        /// </summary>
        internal static bool isDic_Matrix;
        internal static Dictionary<string, string> Dic_Matrix;


        /// <summary>
        /// True while a Form8 window is open. The toolbar handler in the constructor checks it so
        /// it never opens a second one.
        /// </summary>
        internal static bool bF8 = false;


        /// <summary>
        /// Volatility slots and maps, sized to 100 entries and empty maps in the constructor.
        /// </summary>
        internal static Volat[] tVolat;
        internal static Dictionary<string, bool> bVolat;
        internal static Dictionary<string, string> fbVolat;



        /// <summary>
        /// Account list, refreshed on each OnConnected.
        /// </summary>
        public static IList<UserAccount> uaccount;

        public static ConnectionStatus connct;

        public bool q;

        /// <summary>
        /// Results of the base-combo index reset in OnConnected.
        /// </summary>
        public bool dd;
        public int dd_old;
        public int dd_oldN;

        /// <summary>
        /// Up to 20 trade windows. ShowMenu packs the live ones at the front of the array.
        /// </summary>
        private Form1[] f1;
        private NCommand handler4;
        private NCommand handler5;
        private NCommand handler6;

        /// <summary>
        /// Scratch values that OnConnected, UpSignature and command_Click overwrite freely. They
        /// hold nothing that other methods depend on between calls.
        /// </summary>
        public string st;
        public string st1;
        public string st2;
        public string st3;
        public Security option1;

        /// <summary>
        /// Writer that is open only during a ShowMenu4 export; the export closes it and sets it
        /// back to null.
        /// </summary>
        private StreamWriter m_saveRevFile;
        /// <summary>
        /// Set to false when building dataTable8 throws. OnTimer then skips the filter step, and
        /// the grid keeps the previous tick's rows.
        /// </summary>
        public bool not_trubble;
        public int nRow;

        /// <summary>
        /// Scratch row shared by UpSignature, ShowMenu5 and the base-price scan in OnTimer. It is
        /// separate from the local variables of the same name.
        /// </summary>
        private DataRow CustomersRow;
        /// <summary>
        /// Rows of dataTable8 that passed the portfolio, base and expiry filters in the current
        /// tick.
        /// </summary>
        private DataTable VdataTable8;
        public string[] parts;
        public string[] strikeParts;
        public int a;
        public string DO;
        /// <summary>
        /// Number of live trade windows after ShowMenu's last compaction. OnDispose closes f1[0]
        /// through f1[iForm - 1].
        /// </summary>
        private int iForm;


        public Win_Opt()
        {
            m_Items = new List<Pair>(80);
            Base_Acyive = "";
            Date_Expir = "";
            Portf = "";
            iForm = 0;


            // Refuses a second instance. The message box shows first, and then the exception
            // aborts construction before any shared static such as U1 or r1 is replaced.
            if (_INSTANCE != null)
            {
                MessageBox.Show(L.T("Данный плагин уже запущен"));
                throw new InvalidOperationException(L.T("Данный плагин уже запущен"));

            }

            _INSTANCE = this;

            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Globalization.CultureInfo MyCulture = new System.Globalization.CultureInfo(culture.Name);
            MyCulture.NumberFormat.NumberDecimalSeparator = ".";
            MyCulture.NumberFormat.NumberGroupSeparator = " ";

            System.Threading.Thread.CurrentThread.CurrentCulture = MyCulture;
            Size = new Size(40, 400);


            ClientSize = new System.Drawing.Size(488, 493);
            ResumeLayout(false);
            PerformLayout();

            test = "No Test";

            // Sized here and not resized anywhere in this class.
            dBid = new double[100, 50, 2];
            dAsk = new double[100, 50, 2];

            tVolat = new Volat[100];
            bVolat = new Dictionary<string, bool>();
            fbVolat = new Dictionary<string, string>();


            // Twenty trade-window slots; ShowMenu refuses to open a 21st window.
            f1 = new Form1[20];
            U1 = new UserControl1();
            // Toolbar button 3 opens Form8 through bF8. The other buttons are labelled in
            // L_CultureChanged.
            AddToolBar(U1.nToolbar1);
            // Own IV: one Form8 at a time; its Dispose clears bF8.
            U1.nCommand3.Click += delegate { if (!bF8) { bF8 = true; new Form8().Show(); } };
            DoubleClick += ShowMenu;
            

            // The grid gets exactly 400 rows. OnTimer only walks m_Items, so any filtered rows
            // past the 400th are never shown.
            int nPairsCount = 400;

            for (int i = 0; i < nPairsCount; ++i)
            {
                m_Items.Add(new Pair());
                AddRow(m_Items[i]);
            }


            Text = L.T("Общий портфель опционов");
            BackColor = Color.FromArgb(224, 224, 234);

            // Takes the window icon from Form1's resources.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));

            r1 = new post();
            mMyOrders = new System.Collections.Generic.Dictionary<long, ITINConnection.MyOrder>(); //сделки воше плагина с привязкой к твоему индентификатору, для создания окна торговли
            mOpenPos = new System.Collections.Generic.Dictionary<string, ITINConnection.OpenPos>();


            //Задание цвета в соответствии с текущей палитрой оформления.
            OnPaletteChanged(null, null);
            // Subscribes only after the direct call above, so the palette is applied now and again
            // on each change. OnDispose detaches this handler.
            NUIManager.GlobalPaletteChange += new System.EventHandler(OnPaletteChanged);
            // The first call builds the context commands through HandlerMenu, because handler5 is
            // still null, and sets the toolbar texts.
            L_CultureChanged(null, null);
            L.CultureChanged += new EventHandler(L_CultureChanged);

            // An immediate tick runs while mOpenPos is still empty. It sets copyDataTable to an
            // empty table, so ShowMenu and the exports have a table before any position arrives.
            OnTimer();
        }


         /// <summary>
         /// The finalizer unsubscribes call and put quotes, in case OnDispose never ran. U1 and r1
         /// are shared, so only the instance they belong to (_INSTANCE) may do it: a refused or
         /// disposed instance leaves the live one's quotes alone.
         /// </summary>
         ~Win_Opt()
        {
            if (_INSTANCE != this) return;
            DataRow CustomersRow;
            // Only the call and put subscriptions are dropped here. Base-futures subscriptions
            // from dataTable3 are dropped in OnDispose.
            for (int i = 0; i < U1.dataTable1.Rows.Count; i++)
            {
                CustomersRow = U1.dataTable1.Rows[i];
                string st = CustomersRow[1].ToString();
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", st, r1);
            }

            for (int i = 0; i < U1.dataTable2.Rows.Count; i++)
            {
                CustomersRow = U1.dataTable2.Rows[i];
                string st = CustomersRow[1].ToString();
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", st, r1);
            }
        }


        /// <summary>
        /// Vetoes closing while any order carries a mark in [Long_Identify, 6000000): a mark of
        /// 5000123 blocks closing, while 6000000 does not. b1 becomes true only right before the
        /// break, so an exception during the scan leaves it false and closing goes ahead.
        /// </summary>
        protected override void BeforeClosing(BeforeCloseEventArgs e)
        {
            bool b1 = false;
            try
            {
                if (mMyOrders.Values != null)
                {
                    foreach (MyOrder order in mMyOrders.Values)
                    {
                        long mark = order.mark_order_id;
                        if ((mark >= Long_Identify) && (mark < 6000000))
                        {
                            b1 = true;
                            break;
                        }
                    }
                }
            }
            catch
            { }
            e.Cancel = b1;
        }

        /// <summary>
        /// Initial size of the plugin when it floats.
        /// </summary>
        public override Size DefaultFloatSize { get { return new Size(980, 160); } }


        // Определение команд Nevron
        private void HandlerMenu()
      {
          //создать обработчики команд
          handler4 = new NCommand();

          // Commands are created in this order: text export, analysis page, Excel export.
          // L_CultureChanged disposes all three before calling this again.
          handler4.Properties.Text = L.T("Экспорт в текстовой файл");
          handler4.Click += new CommandEventHandler(this.ShowMenu4);
          AddUserCommand(handler4);

          handler6 = new NCommand();
          handler6.Properties.Text = L.T("Вызов Анализ Опционов");
          handler6.Click += new CommandEventHandler(this.ShowMenu6);
          AddUserCommand(handler6);

          handler5 = new NCommand();
          handler5.Properties.Text = L.T("Экспорт в Excel");
          handler5.Click += new CommandEventHandler(this.ShowMenu5);
          AddUserCommand(handler5);

      }

        /// <summary>
        /// Rebuilds the context commands with texts in the new language. The three are always
        /// created together, so checking handler5 alone is enough to know the old ones exist and
        /// must be disposed first. It then retitles the window and the toolbar buttons.
        /// </summary>
        void L_CultureChanged(object sender, EventArgs e)
        {
            if (handler5 != null)
            {
                handler4.Dispose();
                handler5.Dispose();
                handler6.Dispose();
            }
            HandlerMenu();

            Text = L.T("Общий портфель опционов");
            U1.nCommand1.Properties.Text = L.T("Б.А.");
            U1.nCommand1.Properties.TooltipText = L.T("Выбор базисного актива");
            U1.nCommand8.Properties.Text = L.T("Экспир.");
            U1.nCommand8.Properties.TooltipText = L.T("Выбор экспирации");
            U1.nCommand3.Properties.Text = L.T("вкл./отк. своя IV");
            U1.nCommand2.Properties.Text = L.T("Портфель");
            U1.nCommand4.Properties.Text = L.T("Страйк");
            U1.nCommand5.Properties.Text = L.T("Тип");
        }

       /// <summary>
        /// Задание цвета в соответствии с текущей палитрой оформления.
        /// </summary>
        void OnPaletteChanged(object sender, EventArgs e)
        {
            // Errors while reading the palette are swallowed, which leaves the previous colours in
            // place.
            try
            {
                BackColor = NUIManager.Palette.Control;
                U1.nToolbar1.Palette.Scheme = NUIManager.Palette.Scheme;

            }
            catch
            {}

        }

       
        /// <summary>
        /// Scans the symbol list for the first security of type "OPTM", stores it in option1 and
        /// its code in st, and reports either that code or that no option was found.
        /// </summary>
        private void command_Click(object sender, CommandEventArgs e)
        {
                    IList<ITINConnection.Security> secu = Program.DataManager.GetSymbols();

                    Security s = null;

                    foreach (Security se1 in secu)
                    {
                        if (se1.security_type == "OPTM")
                        {
                            s = se1;
                            option1 = se1;
                            st = se1.code;
                            break;
                        }
                    }


                    if (s != null)
                    {
                        MessageBox.Show("First found option is " + s.code);
                    }
                    else
                    { 
                        MessageBox.Show("option not forund");
                    }
        }

    private void command_Click1(object sender, CommandEventArgs e)
        {
        }


        /// <summary>
        /// Opens a trade window for the selected row. For an option row, the instrument code fills
        /// Bas_active, the expiry, the call flag and the strike that Form1 reads. Futures or empty
        /// rows set the base to "All" with no expiry. The split is at the last 'M', so a base that
        /// holds an 'M' itself stays whole.
        /// </summary>
        void ShowMenu(object sender, EventArgs e)
        {
           // With no row selected, nothing happens.
           Pair pr = base.GetCurrentSelected();

           if (pr == null) return;

           // The grid row index equals the copyDataTable row index because OnTimer fills m_Items
           // in order from the same filtered table. A selected row past the data falls to the
           // "All" branch.
           if (m_Items.IndexOf(pr) < copyDataTable.Rows.Count)
           {
               DataRow CustomersRow;
               int i = m_Items.IndexOf(pr);
               CustomersRow = copyDataTable.Rows[i];
               string ss = CustomersRow[1].ToString();
               // A code containing "FT" is treated as a futures row, and an empty code as an
               // unused row. Both set the base to "All".
               if (!(ss.Contains("FT")) && ss != "")
               {
                   // Worked example with the code "BRM123456CA 50": the last 'M' is at index 2, so
                   // parts become "BR" and "123456CA 50". That gives the expiry "M123456", a call,
                   // and the strike "50" after the space. Without a space, "123456CA50" splits on
                   // 'A' into "123456C" and "50", and the first piece gets its 'A' back.
                   string[] parts = { ss.Substring(0, ss.LastIndexOf('M')), ss.Substring(ss.LastIndexOf('M') + 1) };
                   //новые данные по базовому активу 
                   Bas_active = parts[0];
                   Expir_date_Bas_active = "M" + parts[1].Substring(0, 6);
                   if (parts[1].Contains("CA"))
                       Active_Call = true;
                   else
                       Active_Call = false;
                   string[] strikeParts;
                   if (parts[1].Contains(" "))
                   {
                       strikeParts = parts[1].Split(' ');
                   }
                   else
                   {
                       strikeParts = parts[1].Split('A'); strikeParts[0] += 'A';
                   }
                   Active_Strike = strikeParts[1];
               }
               else { Bas_active = "All"; Expir_date_Bas_active = null; }
           }
           else
           { Bas_active = "All"; Expir_date_Bas_active = null;}

            // The window index passed to Form1 is the selected row's position among the 400 fixed
            // rows. Closed trade windows give their places back first.
            f1 = f1.Where(f => f != null && !f.IsDisposed).Concat(new Form1[20]).Take(20).ToArray();
            // Example: slots [A, B, C] with B closed become [A, C, null, …], so iForm is 2 and the
            // new window goes into slot 2.
            iForm = f1.Count(f => f != null);
            if (iForm < 20)
            {
                // Form1 receives the selected row's index among the 400 grid rows.
                f1[iForm] = new Form1(m_Items.IndexOf(pr));
                f1[iForm].Show();
                iForm++;
            }
            else
            {
                // All 20 slots hold live windows.
                MessageBox.Show("Слишком много окон торговли!");
            }
        }


        void ShowMenu1(object sender, EventArgs e)
        {
        }
        void ShowMenu2(object sender, EventArgs e)
        {
        }
        void ShowMenu3(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Exports the filtered rows as a text object. It contains a name built from the five
        /// filter texts, a filter taken from the first row's code before its first '-', the export
        /// day, one portfolio entry per row, and a fixed updatePeriod record. Nothing is written
        /// when the table is empty, and any exception is swallowed without a message.
        /// </summary>
        void ShowMenu4(object sender, EventArgs e)
        {
           
            try
            {
                if (copyDataTable.Rows.Count > 0)
                {
                    SaveFileDialog saveFileDialog0 = new SaveFileDialog();
                    saveFileDialog0.Filter = "txt|*.txt";
                    saveFileDialog0.Title = "Select a File";
                    if (saveFileDialog0.ShowDialog() == DialogResult.OK)
                    {
                        if (saveFileDialog0.FileName != "")
                        {
                            // The file is opened with append set to false, so it replaces any
                            // existing file. The writer is closed and set to null at the end,
                            // which makes the next export start fresh.
                            if (m_saveRevFile == null)
                            {
                                m_saveRevFile = new StreamWriter(saveFileDialog0.FileName.ToString(), false, Encoding.ASCII);
                            }



                            bool b = false;
                            if (m_saveRevFile != null)
                            {

                                //записать в файл шапку
                                DateTime depTime = DateTime.Now;
                                String txtLineToWrite = "{";
                                m_saveRevFile.WriteLine(txtLineToWrite);
                                m_saveRevFile.Flush();
                                txtLineToWrite = "        name: ' " + U1.nComboBoxCommand3.ControlText + " " + U1.nComboBoxCommand1.ControlText + " " + U1.nComboBoxCommand2.ControlText + " " + U1.nComboBoxCommand4.ControlText + " " + U1.nComboBoxCommand5.ControlText + "',";
                                m_saveRevFile.WriteLine(txtLineToWrite);
                                m_saveRevFile.Flush();
                                DataRow CustomersRow = copyDataTable.Rows[0];
                                // The part of the code before the first '-' is the asset prefix. A
                                // later row whose prefix differs from the first row's sets b, and
                                // the warning appears only after the whole file is written.
                                string[] baseParts = CustomersRow[1].ToString().Split('-');
                                txtLineToWrite = "\tfilter: '" + baseParts[0] + "',";
                                string pred = baseParts[0];
                                m_saveRevFile.WriteLine(txtLineToWrite);
                                m_saveRevFile.Flush();
                                string day, month;
                                day = depTime.Day.ToString();
                                month = depTime.Month.ToString();
                                // Pads a one-digit day or month, so day 5 becomes "05". The year
                                // minus 2000 gives two digits for years 2000 to 2099.
                                if (day.Count() <= 1) day = "0" + day;
                                if (month.Count() <= 1) month = "0" + month;
                                txtLineToWrite = "\tdescription: '       " + day + "." + month + "." + (depTime.Year - 2000).ToString() + "',";
                                m_saveRevFile.WriteLine(txtLineToWrite);
                                m_saveRevFile.Flush();
                                txtLineToWrite = "\tportfolio:";
                                m_saveRevFile.WriteLine(txtLineToWrite);
                                m_saveRevFile.Flush();
                                txtLineToWrite = "\t\t[";
                                m_saveRevFile.WriteLine(txtLineToWrite);
                                m_saveRevFile.Flush();
                                //записать в файл позиции портфеля
                                for (int i = 0; i < copyDataTable.Rows.Count; i++)
                                {
                                    CustomersRow = copyDataTable.Rows[i];
                                    baseParts = CustomersRow[1].ToString().Split('-');
                                    if (pred != baseParts[0])
                                        b = true;
                                    txtLineToWrite = "\t\t\t{";
                                    m_saveRevFile.WriteLine(txtLineToWrite);
                                    m_saveRevFile.Flush();
                                    string type = "option";
                                    // Rows of type "F" are exported as futures and use the asset
                                    // price as open. Option rows use the theoretical asset price
                                    // instead.
                                    if (CustomersRow["Тип"].ToString() == "F")
                                        type = "futures";
                                    txtLineToWrite = "\t\t\t\ttype: '" + type + "',";
                                    m_saveRevFile.WriteLine(txtLineToWrite);
                                    m_saveRevFile.Flush();
                                    type = CustomersRow["Теор цена актива"].ToString();
                                    if (CustomersRow["Тип"].ToString() == "F")
                                        type = CustomersRow["Цена актива"].ToString();
                                    txtLineToWrite = "\t\t\t\topen: " + type + ",";
                                    m_saveRevFile.WriteLine(txtLineToWrite);
                                    m_saveRevFile.Flush();
                                    string code = "";
                                    string tiker = CustomersRow["Инструмент"].ToString();
                                    string tiker1 = CustomersRow["Инструмент"].ToString().Replace(" ", "");
                                    string[] tk = CustomersRow["Инструмент"].ToString().Split('_');
                                    // A futures row matches the FUT security whose tiker equals
                                    // the instrument text before the first '_'. An option row
                                    // matches the full instrument text, with or without its
                                    // spaces. With no match, code stays empty.
                                    foreach (Security se in securs)
                                    {
                                        if (CustomersRow["Тип"].ToString() == "F")
                                        {
                                            if (se.security_type == "FUT" && se.tiker == tk[0])
                                            {
                                                code = se.short_name;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (se.tiker == tiker || se.tiker == tiker1)
                                            {
                                                code = se.short_name;
                                                break;
                                            }
                                        }
                                    }
                                    txtLineToWrite = "\t\t\t\tcode: '" + code + "',";
                                    m_saveRevFile.WriteLine(txtLineToWrite);
                                    m_saveRevFile.Flush();
                                    txtLineToWrite = "\t\t\t\tqty: '" + CustomersRow["Кол-во"].ToString() + "'";
                                    m_saveRevFile.WriteLine(txtLineToWrite);
                                    m_saveRevFile.Flush();
                                    txtLineToWrite = "\t\t\t},";
                                    // The last entry is written without a trailing comma so the
                                    // array closes cleanly.
                                    if (i >= copyDataTable.Rows.Count - 1)
                                        txtLineToWrite = "\t\t\t}";
                                    m_saveRevFile.WriteLine(txtLineToWrite);
                                    m_saveRevFile.Flush();
                                }


                                //записать в файл закрытие таблицы

                                txtLineToWrite = "\t\t]";
                                m_saveRevFile.WriteLine(txtLineToWrite);
                                m_saveRevFile.Flush();
                                txtLineToWrite = "},";
                                m_saveRevFile.WriteLine(txtLineToWrite);
                                m_saveRevFile.Flush();
                                txtLineToWrite = "{ updatePeriod : 60000}";
                                m_saveRevFile.WriteLine(txtLineToWrite);
                                m_saveRevFile.Close();
                                m_saveRevFile = null;
                            }
                            if (b) MessageBox.Show("В портфеле разные базисные активы!");

                        }
                    }
                }
            }
            catch
            { }
        }


        /// <summary>
        /// Opens the saved file with its associated program through the shell. If that fails, only
        /// a console line is written, so a missing viewer does not interrupt the export.
        /// </summary>
        private static void TryToDisplayGeneratedFile(string fileName)
        {
            try
            {
                Process.Start(fileName);
            }
            catch (Exception)
            {
                Console.WriteLine(fileName + " created in application folder.");
                return;
            }
        }

        /// <summary>
        /// Exports the grid's rows, copyDataTable, to an .xls file: filter values in row 0, headers in row 2,
        /// data from row 5. The type from column 19 is placed in sheet column 3, and source columns
        /// 3 to 14 shift right by one to make room.
        /// </summary>
        void ShowMenu5(object sender, EventArgs e)
        {
            ExcelFile excelFile = new ExcelFile();
            ExcelWorksheet Worksheet = excelFile.Worksheets.Add("Test");

            Worksheet.Rows[0].Cells[0].Value = L.T("Баз.Акт.");
            Worksheet.Rows[0].Cells[1].Value = U1.nComboBoxCommand1.ControlText;
            Worksheet.Rows[0].Cells[2].Value = L.T("Экспирация");
            Worksheet.Rows[0].Cells[3].Value = U1.nComboBoxCommand2.ControlText;
            Worksheet.Rows[0].Cells[4].Value = L.T("Портфель");
            Worksheet.Rows[0].Cells[5].Value = U1.nComboBoxCommand3.ControlText;


            Worksheet.Rows[2].Cells[0].Value = L.T("Б.А.");
            Worksheet.Rows[2].Cells[1].Value = L.T("Инструмент");
            Worksheet.Rows[2].Cells[2].Value = L.T("Направление");
            Worksheet.Rows[2].Cells[3].Value = L.T("Тип");
            Worksheet.Rows[2].Cells[4].Value = L.T("Страйк");
            Worksheet.Rows[2].Cells[5].Value = L.T("Кол-во");
            Worksheet.Rows[2].Cells[6].Value = L.T("Базовое ГО");
            Worksheet.Rows[2].Cells[7].Value = L.T("Балансовая ст-ть");
            Worksheet.Rows[2].Cells[8].Value = L.T("Рыночная ст-ть");
            Worksheet.Rows[2].Cells[9].Value = L.T("Теорет. ст-ть");
            Worksheet.Rows[2].Cells[10].Value = L.T("Внутр.стоим.");
            Worksheet.Rows[2].Cells[11].Value = L.T("Временная стоимость");
            Worksheet.Rows[2].Cells[12].Value = L.T("Экспоз.");
            Worksheet.Rows[2].Cells[13].Value = L.T("Волат.");
            Worksheet.Rows[2].Cells[14].Value = L.T("Экспир.");
            Worksheet.Rows[2].Cells[15].Value = "P&L";

            // The date label and the export time go into row 0, cells 10 and 11.
            Worksheet.Rows[0].Cells[10].Value = L.T("Дата");
            Worksheet.Rows[0].Cells[11].Value = DateTime.Now;

            // Output row = data row + 5, so copyDataTable row 0 lands in sheet row 5. Cells 0 to 2
            // take source columns 0 to 2 unchanged.
            for (int i = 0; i < copyDataTable.Rows.Count; i++)
            {
                CustomersRow = copyDataTable.Rows[i];
                for (int j = 0; j < 3; j++)
                {
                    Worksheet.Rows[i + 5].Cells[j].Value = CustomersRow[j].ToString();
                }
                Worksheet.Rows[i + 5].Cells[3].Value = CustomersRow[19].ToString();
                // Source column 3 goes to cell 4, and so on up to source column 14, which goes to
                // cell 15, under the "P&L" header.
                for (int j = 3; j < 15; j++)
                    Worksheet.Rows[i + 5].Cells[j + 1].Value = CustomersRow[j].ToString();

            }
            try
            {
                // The file is saved under a relative name, so it lands in the process's current
                // directory. If Excel holds the file open, the save throws and the message asks
                // the user to close it.
                excelFile.SaveXls(L.T("Общий портфель опционов.xls"));
                TryToDisplayGeneratedFile(L.T("Общий портфель опционов.xls"));
            }
            catch
            {
                MessageBox.Show(L.T("Закройте EXCEL 'Общий портфель опционов.xls' и повтормте попытку"));
            }

        }


        /// <summary>
        /// Opens an option-analysis web page in the default browser through the shell.
        /// </summary>
        void ShowMenu6(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.option.ru/analysis/option#position");
        }




        protected override bool Columnable { get { return true; } }

        /// <summary>
        /// Sixteen grid columns. Each Name must match a case in GetCellValue, or that column's
        /// cells render as CellItem.Empty. The header texts match those ShowMenu5 writes.
        /// </summary>
        protected override ColumnInfo CreateColumns()
        {
            ColumnInfo item = new ColumnInfo { Key = "", Items = new List<ColumnInfo.ColumnInfoItem> 
			{
                  new ColumnInfo.ColumnInfoItem { Name = "B_A", Text = L.T("Б.А."), Visible = true, Width = 60 },
			      new ColumnInfo.ColumnInfoItem { Name = "Instrmt", Text = L.T("Инструмент"), Visible = true, Width = 60 },
                  new ColumnInfo.ColumnInfoItem { Name = "Types", Text = L.T("Направление"), Visible = true, Width = 60 },
			      new ColumnInfo.ColumnInfoItem { Name = "CPF", Text = L.T("Тип"), Visible = true, Width = 60 },
			      new ColumnInfo.ColumnInfoItem { Name = "Strk", Text = L.T("Страйк"), Visible = true, Width = 60 },
                  new ColumnInfo.ColumnInfoItem { Name = "Amount", Text = L.T("Кол-во"), Visible = true, Width = 60 },
				  new ColumnInfo.ColumnInfoItem { Name = "BGO", Text = L.T("Базовое ГО"), Visible = true, Width = 60 },
                  new ColumnInfo.ColumnInfoItem { Name = "Balanse_pr", Text = L.T("Балансовая ст-ть"), Visible = true, Width = 60 },
                  new ColumnInfo.ColumnInfoItem { Name = "Market_pr", Text = L.T("Рыночная ст-ть"), Visible = true, Width = 60 },
                  new ColumnInfo.ColumnInfoItem { Name = "Teort_pr", Text = L.T("Теорет. ст-ть"), Visible = true, Width = 60 },
                  new ColumnInfo.ColumnInfoItem { Name = "Inner_pr", Text = L.T("Внутр.стоим."), Visible = true, Width = 60 },
                  new ColumnInfo.ColumnInfoItem { Name = "Timer_pr", Text = L.T("Временная стоимость"), Visible = true, Width = 60 },
                  new ColumnInfo.ColumnInfoItem { Name = "Expoz", Text = L.T("Экспоз."), Visible = true, Width = 60 },
                  new ColumnInfo.ColumnInfoItem { Name = "Volat", Text = L.T("Волат."), Visible = true, Width = 60 },
                  new ColumnInfo.ColumnInfoItem { Name = "Expir", Text = L.T("Экспир."), Visible = true, Width = 60 },
                  new ColumnInfo.ColumnInfoItem { Name = "PandL", Text = "P&L", Visible = true, Width = 60 }
            } };

            return item;
        }


        /// <summary>
        /// Standard normal cumulative distribution Φ(xx), computed with a rational approximation of
        /// erfc and Φ(x) = 0.5·erfc(−x/√2), where 0.7071067 ≈ 1/√2. When |z| ≥ 6.5 the result is
        /// clamped to exactly 0 or 1. Example: xx = 0 gives az = 0 and a fraction of
        /// 224.1828/224.1828 = 1, so the result is 0.5.
        /// </summary>
        private double NORMCUM(double xx)
        {
            double z = -0.7071067 * xx;
            double az = Math.Abs(z);
            if (az >= 6.5)
                return z < 0 ? 1.0 : 0.0;

            double erfc = Math.Exp(-az * az)
                * ((((((az * 0.56419 + 6.802899) * az + 38.71143) * az + 131.1266) * az + 278.5978) * az + 355.969) * az + 224.1828)
                / (((((((az + 12.05784) * az + 69.11384) * az + 238.4503) * az + 527.5538) * az + 741.5214) * az + 608.9322) * az + 224.1828);
            // A negative z means a positive xx. The symmetry erfc(−a) = 2 − erfc(a) turns the tail
            // value into the upper value.
            if (z < 0)
                erfc = 2.0 - erfc;
            return 0.5 * erfc;
        }

        /// <summary>
        /// Black-model call delta N(d1) without discounting, for futures price F, strike E, annual
        /// volatility Sigma and T years. E = 0 returns 0 before the logarithm. Example: F = E,
        /// Sigma 0.2 and T 1 give d1 = 0.1 and a delta of about 0.54. With F = 0, d1 is −∞ and
        /// NORMCUM returns 0.
        /// </summary>
        private double DELTA_APR(double Sigma, double T, double E, double F)
        {
            if (E == 0)
                return 0;
            double d1 = (Math.Log(F / E) + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
            return NORMCUM(d1);
        }

        /// <summary>
        /// F·φ(d1)·√T, where 6.283 ≈ 2π makes exp(−d1²/2)·√(T/2π) equal φ(d1)·√T. The result is per
        /// unit of volatility (1.0 means 100%). E = 0 returns 0.
        /// </summary>
        private double VEGA_APR(double Sigma, double T, double E, double F)
        {
            if (E == 0)
                return 0;
            double d1 = (Math.Log(F / E) + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
            return F * Math.Exp(-d1 * d1 / 2.0) * Math.Sqrt(T / 6.283);
        }

        /// <summary>
        /// Undiscounted Black call value F·N(d1) − E·N(d2). Example: F = E = 100, Sigma 0.2 and T 1
        /// give d1 = 0.1, d2 = −0.1 and a value of 100·(0.5398 − 0.4602), about 7.96.
        /// </summary>
        private double RIHT(double Sigma, double T, double E, double F)
        {
            if (E == 0)
                return 0;
            double lnFE = Math.Log(F / E);
            double d1 = (lnFE + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
            double d2 = (lnFE - 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
            return F * NORMCUM(d1) - E * NORMCUM(d2);
        }

        /// <summary>
        /// Forward difference: the change in call value when F rises by one price unit. Its scale
        /// therefore depends on the unit F is quoted in.
        /// </summary>
        private double DELTAC(double Sigma, double T, double E, double F)
        {
            return RIHT(Sigma, T, E, F + 1) - RIHT(Sigma, T, E, F);
        }

        /// <summary>
        /// The same forward difference minus 1, which is the put delta by put-call parity for
        /// undiscounted prices.
        /// </summary>
        private double DELTAP(double Sigma, double T, double E, double F)
        {
            return RIHT(Sigma, T, E, F + 1) - RIHT(Sigma, T, E, F) - 1;
        }

        /// <summary>
        /// Days from now until DB as a fraction, plus a fixed 19/24 of a day, floored at 0.
        /// Example: a span of 2 days 12 hours gives 2 + 0.5 + 0.7917 = 3.2917. TimeSpan parts share
        /// the span's sign, so a DB more than 19 hours in the past returns 0.
        /// </summary>
        private double Tdays(DateTime DB)
        {
            TimeSpan span = DB - DateTime.Now;
            double days = Convert.ToDouble(span.Days) + Convert.ToDouble(span.Hours) / 24.0
                + Convert.ToDouble(span.Minutes) / 1440.0 + Convert.ToDouble(span.Seconds) / 86400.0 + 19.0 / 24.0;
            if (days > 0)
                return days;
            return 0;
        }


        protected override void OnTimer()
        {
            DataRow CustomersRow = null;
            DataRow CustomersRow1 = null;

            not_trubble = true;
            lock (_lockerPos)
            {
                try
                {
                    // dataTable8 is rebuilt from scratch on every tick.
                    U1.dataTable8.Clear();

                

                    // Each position becomes one row here. When its instrument is unknown,
                    // UpSignature registers it instead, and the position shows up on a later tick
                    // once IsSignature finds the new row.
                    foreach (OpenPos op in mOpenPos.Values)
                    {

                        // The matched row supplies: column 0 tiker, 1 code, 2 strike, 6 the value
                        // used as theoretical price, 7 volatility in percent, 9 base name, 10
                        // "CA", "PA" or empty, 11 maturity, and "Base_act".
                        if (IsSignature(op.security.ToString(), out CustomersRow1))
                        {
                            CustomersRow = U1.dataTable8.NewRow();
                            CustomersRow["БА"] = CustomersRow1[9].ToString();
                            CustomersRow["Инструмент"] = CustomersRow1[0].ToString();
                            string a = op.type.ToString();
                            double v;
                            // Short positions get a negative quantity. Example: short 3 at an
                            // average of 120 with the price at 100 gives v = −3, a balance value
                            // of −360 and a market value of −300. The P&L further down becomes 60.
                            if (a.Contains("LONG"))
                            {
                                CustomersRow["Направление"] = "long";
                                CustomersRow["Базовое ГО"] = op.goBuy.ToString();
                                v = op.amount;
                            }
                            else
                            {
                                CustomersRow["Направление"] = "short";
                                CustomersRow["Базовое ГО"] = op.goSell.ToString();
                                v = -op.amount;
                            }
                            // Only calls and puts get a strike; futures get an empty string.
                            if (CustomersRow1[10].ToString() == "CA" || CustomersRow1[10].ToString() == "PA")
                                CustomersRow["Страйк"] = CustomersRow1[2].ToString(); else CustomersRow["Страйк"] = "";
                            CustomersRow["Тип"] = CustomersRow1[10].ToString();
                            // An empty column 10 marks a futures row as type "F". Both exports and
                            // the type filter rely on that value.
                            if (CustomersRow1[10].ToString() == "") CustomersRow["Тип"] = "F";
                            CustomersRow["Кол-во"] = v.ToString();
                            CustomersRow["Балансовая ст-ть"] = Convert.ToString(op.averagePrice * v);


                            CustomersRow["Рыночная ст-ть"] = Convert.ToString(op.price * v);
                            CustomersRow["Цена актива"] = Convert.ToString(op.price);

                            if (CustomersRow1[10].ToString() == "CA" || CustomersRow1[10].ToString() == "PA")
                            {
                                if (CustomersRow1[6].ToString() != "")
                                {
                                    // When column 6 is empty, "Теор цена актива" stays unset, and
                                    // ShowMenu4 then exports an empty open price for that option.
                                    CustomersRow["Теорет. ст-ть"] = Convert.ToString(Convert.ToDouble(CustomersRow1[6]) * v);
                                    CustomersRow["Теор цена актива"] = Convert.ToString(Convert.ToDouble(CustomersRow1[6]));
                                }
                                else
                                {
                                    CustomersRow["Теорет. ст-ть"] = "0";
                                }

                                double pr_activ = 0;
                                // Base price: every dataTable3 row whose name plus "_FT" equals
                                // the option's Base_act is checked, and the last one with a
                                // non-empty Last wins. With no match the price stays 0.
                                if (U1.dataTable3.Rows.Count > 0)
                                {
                                    for (int i = 0; i < U1.dataTable3.Rows.Count; i++)
                                    {
                                        this.CustomersRow = U1.dataTable3.Rows[i];
                                        string s1 = this.CustomersRow[1].ToString() + "_FT";
                                        if (s1 == CustomersRow1["Base_act"].ToString())
                                        {
                                            if (this.CustomersRow["Last"] != null && this.CustomersRow["Last"].ToString() != "")
                                                pr_activ = Convert.ToDouble(this.CustomersRow["Last"]);
                                        }
                                    }
                                }

                                double st_opt = 0, p_activ, volat;
                                //активы 
                                p_activ = pr_activ;
                                st_opt = Convert.ToDouble(CustomersRow1[2]);
                                //волатильность
                                volat = 0;
                                // Column 7 holds percent, so 25 becomes 0.25. An empty value
                                // leaves the volatility at 0.
                                if (CustomersRow1[7] != null && CustomersRow1[7].ToString() != "")
                                    volat = Convert.ToDouble(CustomersRow1[7]) / 100;
                                // Years to expiry = Tdays(maturity) / 365.
                                double years = Tdays(Convert.ToDateTime(CustomersRow1[11])) / 365.0;
                                double delta = DELTA_APR(volat, years, st_opt, p_activ);

                                CustomersRow["Внутр.стоим."] = "0";
                                //задание внутр. стоимости
                                if (CustomersRow1[10].ToString() == "CA")
                                {
                                    if (p_activ >= st_opt) 
                                        CustomersRow["Внутр.стоим."] = Convert.ToString((p_activ - st_opt) * v);
                                    // Exposure is delta·v rounded to two places: delta 0.6 and v
                                    // −2 give −1.2.
                                    CustomersRow["Экспоз."] = Convert.ToString(Math.Round((delta * v), 2));
                                }
                                if (CustomersRow1[10].ToString() == "PA")
                                {
                                    // Put intrinsic value is max(K − F, 0)·v. Exposure uses the
                                    // put delta, delta − 1: with delta 0.6 and v −2, that is 0.8.
                                    if (p_activ <= st_opt)
                                        CustomersRow["Внутр.стоим."] = Convert.ToString((-(p_activ) + st_opt) * v);
                                    CustomersRow["Экспоз."] = Convert.ToString(Math.Round(((delta - 1) * v), 2));
                                }

                                // Time value = theoretical value − intrinsic value, both already
                                // scaled by v. Example: a theoretical 150·2 = 300 against an
                                // intrinsic 100 gives 200.
                                if (CustomersRow["Теорет. ст-ть"].ToString() != "" && CustomersRow["Внутр.стоим."].ToString()!="")
                                {
                                    CustomersRow["Временная стоимость"] = Convert.ToString(Convert.ToDouble(CustomersRow["Теорет. ст-ть"]) - Convert.ToDouble(CustomersRow["Внутр.стоим."]));
                                }
                                
                                // Volatility is shown in percent, rounded to two places.
                                if (CustomersRow1[7].ToString() != "")
                                    CustomersRow["Volat"] = Math.Round(Convert.ToDouble(CustomersRow1[7]), 2).ToString();

                                // The expiry is the six characters after the last 'M' of the
                                // instrument code (after the '_' of a quarterly OPT code), prefixed
                                // with "M". Fewer than six characters after it throw, and the whole
                                // tick is abandoned through the catch.
                                String ss = CustomersRow[1].ToString();
                                int match_index = ss.LastIndexOf('M');
                                if (match_index < 0) match_index = ss.LastIndexOf('_');
                                ss = ss.Remove(match_index, 1);
                                ss = ss.Insert(match_index, "%");
                                string[] parts = ss.Split('%');

                                CustomersRow["Экспирация"] = "M" + parts[1].Substring(0, 6);
                            }


                            // The P&L sign follows the direction: a long position gains when the
                            // price rises above the average, a short position gains when it falls.
                            if (a.Contains("LONG"))
                            {
                                CustomersRow["P&L"] = Convert.ToString(Math.Round((op.price - (op.averagePrice)) * op.amount));
                            }
                            else
                            {
                                CustomersRow["P&L"] = Convert.ToString(Math.Round(-(op.price - (op.averagePrice)) * op.amount));
                            }
                            // The portfolio name is what both portfolio filter passes compare
                            // against.
                            CustomersRow["Портфель"] = op.portfolio;
                            U1.dataTable8.Rows.Add(CustomersRow);
                        }
                        else
                        {
                            // The return value is not used; the registered rows take effect on the
                            // next tick.
                            UpSignature(op.security.ToString());
                        }
                    }

                }
                catch
                {
                    // The filtered view and the grid stay as they were after the last good tick.
                    not_trubble = false;
                }


                try
                {
                    if (not_trubble)
                    {
                        //фильтр по базовому активу
                        //фильтр по экспирации

                        VdataTable8 = U1.dataTable8.Clone();
                        VdataTable8.Clear();
                        DataRow dr;
                        // MO- pass: a selected name containing "MO-" is translated through
                        // Dic_Matrix and compared with the row's portfolio. A name missing from
                        // the map throws KeyNotFoundException, and the catch below then drops the
                        // whole filter step for this tick.
                        if (isDic_Matrix)
                        {
                            for (int i = 0; i < U1.dataTable8.Rows.Count; i++)
                            {
                                CustomersRow = U1.dataTable8.Rows[i];
                                if (U1.nComboBoxCommand3.ControlText.Contains("MO-") && (
                                     ((U1.nComboBoxCommand3.ControlText == "Выберите портфель") ||
                                     (CustomersRow["Портфель"].ToString() == Dic_Matrix[U1.nComboBoxCommand3.ControlText])) ||
                                    (U1.nComboBoxCommand3.ControlText == "")))
                                {

                                    // Rows with an empty base column pass when the base filter is
                                    // empty or "All", or when the instrument equals the selected
                                    // base plus "_FT". These rows skip the expiry filter.
                                    if ((CustomersRow[0].ToString() == "") && ((U1.nComboBoxCommand1.ControlText == "")
                                        || (U1.nComboBoxCommand1.ControlText == "All")) || ((CustomersRow[0].ToString() == "") && (CustomersRow[1].ToString() == (U1.nComboBoxCommand1.ControlText + "_FT"))))
                                    {

                                        dr = VdataTable8.NewRow();

                                        // Copies the first 25 columns, so dataTable8's schema must
                                        // have at least 25.
                                        for (int j = 0; j < 25; j++)
                                        {
                                            dr[j] = CustomersRow[j];
                                        }
                                        VdataTable8.Rows.Add(dr);
                                    }

                                    // Rows that have a base pass when the base filter is empty or
                                    // "All", or when the base equals the selection plus "_FT".
                                    // Example: the selection "XX" keeps rows whose base is
                                    // "XX_FT". Such rows then also need the instrument code to
                                    // contain the selected expiry text.
                                    if (((CustomersRow[0].ToString() != "") && ((U1.nComboBoxCommand1.ControlText == "")
                                        || (U1.nComboBoxCommand1.ControlText == "All"))) || ((CustomersRow[0].ToString() != "") && (CustomersRow[0].ToString() == (U1.nComboBoxCommand1.ControlText + "_FT"))))
                                    {
                                        String ss = CustomersRow[1].ToString();

                                        if ((U1.nComboBoxCommand2.ControlText == "" || (U1.nComboBoxCommand2.ControlText == "All") || (ss.Contains(U1.nComboBoxCommand2.ControlText))))
                                        {

                                            dr = VdataTable8.NewRow();

                                            for (int j = 0; j < 25; j++)
                                            {
                                                dr[j] = CustomersRow[j];
                                            }
                                            VdataTable8.Rows.Add(dr);
                                        }
                                    }
                                }
                            }
                        }
                    

                        // A second pass over the same rows handles ST- and RF- portfolios by
                        // direct name comparison. It runs whether or not isDic_Matrix is set. A
                        // row can only pass one pass, because the selected name cannot contain
                        // both MO- and ST-/RF-. The placeholder or an empty selection shows every
                        // portfolio, through this pass alone.
                        for (int i = 0; i < U1.dataTable8.Rows.Count; i++)
                        {
                            CustomersRow = U1.dataTable8.Rows[i];
                            if ((U1.nComboBoxCommand3.ControlText.Contains("ST-") || U1.nComboBoxCommand3.ControlText.Contains("RF-")
                                 || (U1.nComboBoxCommand3.ControlText == "") || (U1.nComboBoxCommand3.ControlText == "Выберите портфель"))
                                && ((CustomersRow["Портфель"].ToString() == U1.nComboBoxCommand3.ControlText)
                                  || (U1.nComboBoxCommand3.ControlText == "") || (U1.nComboBoxCommand3.ControlText == "Выберите портфель")))
                            {
                                if ((CustomersRow[0].ToString() == "") && ((U1.nComboBoxCommand1.ControlText == "")
                                    || (U1.nComboBoxCommand1.ControlText == "All")) || (CustomersRow[0].ToString() == "") && (CustomersRow[1].ToString() == (U1.nComboBoxCommand1.ControlText + "_FT")))
                                {

                                    dr = VdataTable8.NewRow();

                                    for (int j = 0; j < 25; j++)
                                    {
                                        dr[j] = CustomersRow[j].ToString();
                                    }
                                    VdataTable8.Rows.Add(dr);
                                }

                                if (((CustomersRow[0].ToString() != "") && ((U1.nComboBoxCommand1.ControlText == "")
                                    || (U1.nComboBoxCommand1.ControlText == "All"))) || ((CustomersRow[0].ToString() != "") && (CustomersRow[0].ToString() == (U1.nComboBoxCommand1.ControlText + "_FT"))))
                                {
                                    String ss = CustomersRow[1].ToString();

                                    if ((U1.nComboBoxCommand2.ControlText == "" || (U1.nComboBoxCommand2.ControlText == "All") || (ss.Contains(U1.nComboBoxCommand2.ControlText))))
                                    {

                                        dr = VdataTable8.NewRow();

                                        for (int j = 0; j < 25; j++)
                                        {
                                            dr[j] = CustomersRow[j].ToString();
                                        }
                                        VdataTable8.Rows.Add(dr);
                                    }
                                }
                            }
                        }

                        DataTable dataTableT = VdataTable8.Clone();
                        dataTableT.Clear();
                        //фильтр по страйк 
                        for (int i = 0; i < VdataTable8.Rows.Count; i++)
                        {
                            CustomersRow = VdataTable8.Rows[i];

                            // Strike filter: the combo text must equal column 3 exactly as text.
                            // An empty selection or "All" keeps every row.
                            if ((U1.nComboBoxCommand4.ControlText == "" || (U1.nComboBoxCommand4.ControlText == "All"))
                                || (U1.nComboBoxCommand4.ControlText == CustomersRow[3].ToString()))
                            {

                                dr = dataTableT.NewRow();

                                for (int j = 0; j < 25; j++)
                                {
                                    dr[j] = CustomersRow[j].ToString();
                                }
                                dataTableT.Rows.Add(dr);
                            }
                        }

                        //фильтр по типу 
                        DataTable dataTableT1 = dataTableT.Clone(); dataTableT1.Clear();
                        for (int i = 0; i < dataTableT.Rows.Count; i++)
                        {
                            CustomersRow = dataTableT.Rows[i];
                            // Type filter on column 19, which holds "CA", "PA" or "F".
                            if ((U1.nComboBoxCommand5.ControlText == "" || (U1.nComboBoxCommand5.ControlText == "All") || (U1.nComboBoxCommand5.ControlText == CustomersRow[19].ToString())))
                            {
                                {

                                    dr = dataTableT1.NewRow();

                                    for (int j = 0; j < 25; j++)
                                    {
                                        dr[j] = CustomersRow[j].ToString();
                                    }
                                    dataTableT1.Rows.Add(dr);
                                }

                            }
                        }


                        // Published as a separate copy, so the exports and ShowMenu never see the
                        // working tables.
                        copyDataTable = dataTableT1.Copy();

                        //вывести в окно
                        nRow = 0;

                        // Example: with 3 filtered rows, Pairs 0 to 2 receive rows 0 to 2. Pairs 3
                        // to 399 receive a count of 3, an index of 3 or more, and whichever row
                        // CustomersRow last held, which is null when no row was ever assigned.
                        foreach (Pair p in m_Items)
                        {
                            if (dataTableT1.Rows.Count > 0)
                            {
                                if (nRow < dataTableT1.Rows.Count)
                                    CustomersRow = dataTableT1.Rows[nRow];
                            }

                            p.Update(nRow, dataTableT1.Rows.Count, CustomersRow);
                            nRow++;
                        }

                        base.RefreshItems(true);
                    }
                }
                catch
                {

                }
            }
        }


        /// <summary>
        /// Registers an unknown position instrument. It adds the instrument's base to dataTable3
        /// and subscribes the base-futures quotes. For a trading call or put it also adds a row to
        /// dataTable1 or dataTable2 and subscribes the option's own quotes. It returns "CALL",
        /// "PUT", "F" for futures, or "FFF" otherwise, and an option that is not trading gets only
        /// its base row and ends at "FFF".
        /// </summary>
        private string UpSignature (string symbol){
            Security se;

            se = Program.DataManager.GetSymbol(symbol);

            if (se.security_type.Contains("OPT"))
            {
                se = Program.DataManager.GetSymbol(symbol);

                DO = se.maturity.ToString();
                if (se.security_type == "OPTM")
                {

                    // For OPTM the base is the tiker before its last 'M'. The '%' swap lets a
                    // single Split cut at exactly that position.
                    st = se.tiker;
                    a = st.LastIndexOf('M');
                    st = st.Remove(a, 1);
                    st = st.Insert(a, "%");
                    parts = st.Split('%');
                    CustomersRow = U1.dataTable3.NewRow();

                    CustomersRow[1] = parts[0];
                    CustomersRow[0] = parts[0];
                    U1.dataTable3.Rows.Add(CustomersRow);

                    string st_ft = CustomersRow[1].ToString() + "_FT";

                    // Futures quotes are subscribed under base + "_FT", the same name that
                    // IsSignature and OnTimer's base-price scan build.
                    Program.DataManager.UnsubscribeQuotes("RTS_FUT", st_ft, r1);
                    Program.DataManager.SubscribeQuotes("RTS_FUT", st_ft, r1); //базовый актив опциона

                    // "CA" must occur past index 5 of the tiker and the security must be trading.
                    // The put test below has the same form with "PA".
                    if (se.tiker.LastIndexOf("CA") > 5 && se.status == Security.SecurityStatus.SEC_TRADING)
                    {
                        CustomersRow = U1.dataTable1.NewRow();
                        if (se.tiker.Contains(" "))
                        {
                            parts = se.tiker.Split(' ');
                        }
                        else
                        {
                            string[] dashParts = se.tiker.Split('-'); parts = dashParts[1].Split('A'); parts[0] += 'A';
                        }

                        // Layout the rest of the class depends on: column 1 is the code that
                        // IsSignature matches, 2 the strike, 9 the base-futures name, 10 the type
                        // tag and 11 the maturity.
                        CustomersRow[0] = se.tiker;
                        CustomersRow[1] = se.code;
                        CustomersRow[2] = Convert.ToDouble(parts[1]);
                        CustomersRow[9] = st_ft;
                        CustomersRow[10] = "CA";
                        CustomersRow[11] = se.maturity;
                        U1.dataTable1.Rows.Add(CustomersRow);

                        Program.DataManager.UnsubscribeQuotes("RTS_FUT", symbol, r1);
                        Program.DataManager.SubscribeQuotes("RTS_FUT", symbol, r1);


                    return "CALL";
                    }
                    else
                        if (se.tiker.LastIndexOf("PA") > 5 && se.status == Security.SecurityStatus.SEC_TRADING)
                        {
                            CustomersRow = U1.dataTable2.NewRow();
                            if (se.tiker.Contains(" "))
                            {
                                parts = se.tiker.Split(' ');
                            }
                            else
                            {
                                string[] dashParts = se.tiker.Split('-'); parts = dashParts[1].Split('A'); parts[0] += 'A';
                            }

                            CustomersRow[0] = se.tiker;
                            CustomersRow[1] = se.code;
                            CustomersRow[2] = Convert.ToDouble(parts[1]);
                            CustomersRow[9] = st_ft;
                            CustomersRow[10] = "PA";
                            CustomersRow[11] = se.maturity;
                            U1.dataTable2.Rows.Add(CustomersRow);

                           
                            Program.DataManager.UnsubscribeQuotes("RTS_FUT", symbol, r1);
                            Program.DataManager.SubscribeQuotes("RTS_FUT", symbol, r1);

                            return "PUT";
                        }

                }
                if (se.security_type == "OPT")
                {


                    st = se.tiker;
                    // For OPT the base is the tiker before its last '_'.
                    a = st.LastIndexOf('_');
                    st = st.Remove(a, 1);
                    st = st.Insert(a, "%");
                    parts = st.Split('%');
                    CustomersRow = U1.dataTable3.NewRow();

                    CustomersRow[1] = parts[0];
                    CustomersRow[0] = parts[0];
                    U1.dataTable3.Rows.Add(CustomersRow);

                    string st_ft = CustomersRow[1].ToString() + "_FT";

                    Program.DataManager.UnsubscribeQuotes("RTS_FUT", st_ft, r1);
                    Program.DataManager.SubscribeQuotes("RTS_FUT", st_ft, r1); //базовый актив опциона

                    if (se.tiker.LastIndexOf("CA") > 5 && se.status == Security.SecurityStatus.SEC_TRADING)
                    {
                        CustomersRow = U1.dataTable1.NewRow();
                        if (se.tiker.Contains(" "))
                        {
                            parts = se.tiker.Split(' ');
                        }
                        else
                        {
                            string[] dashParts = se.tiker.Split('-'); parts = dashParts[1].Split('A'); parts[0] += 'A';
                        }

                        CustomersRow[0] = se.tiker;
                        CustomersRow[1] = se.code;
                        CustomersRow[2] = Convert.ToDouble(parts[1]);
                        CustomersRow[9] = st_ft;
                        CustomersRow[10] = "CA";
                        CustomersRow[11] = se.maturity;
                        U1.dataTable1.Rows.Add(CustomersRow);

                        Program.DataManager.UnsubscribeQuotes("RTS_FUT", symbol, r1);
                        Program.DataManager.SubscribeQuotes("RTS_FUT", symbol, r1);

                        return "CALL";
                    }
                    else
                        if (se.tiker.LastIndexOf("PA") > 5 && se.status == Security.SecurityStatus.SEC_TRADING)
                        {
                            CustomersRow = U1.dataTable2.NewRow();
                            if (se.tiker.Contains(" "))
                            {
                                parts = se.tiker.Split(' ');
                            }
                            else
                            {
                                string[] dashParts = se.tiker.Split('-'); parts = dashParts[1].Split('A'); parts[0] += 'A';
                            }

                            CustomersRow[0] = se.tiker;
                            CustomersRow[1] = se.code;
                            CustomersRow[2] = Convert.ToDouble(parts[1]);
                            CustomersRow[9] = st_ft;
                            CustomersRow[10] = "PA";
                            CustomersRow[11] = se.maturity;
                            U1.dataTable2.Rows.Add(CustomersRow);


                            Program.DataManager.UnsubscribeQuotes("RTS_FUT", symbol, r1);
                            Program.DataManager.SubscribeQuotes("RTS_FUT", symbol, r1);

                            return "PUT";
                        }

                }

            }

          // Futures: the base is the symbol before its first '_'.
          if (se.security_type.Contains("FUT"))
          {
                CustomersRow = U1.dataTable3.NewRow();
                parts = symbol.Split('_');
                CustomersRow[1] = parts[0];
                CustomersRow[0] = parts[0];
                U1.dataTable3.Rows.Add(CustomersRow);

                string st = CustomersRow[1].ToString() + "_FT";

                Program.DataManager.UnsubscribeQuotes("RTS_FUT", st, r1);
                Program.DataManager.SubscribeQuotes("RTS_FUT", st, r1);

                return "F";
          }
            else return "FFF";

        }
       /// <summary>
       /// Looks up a position symbol by code, first among calls, then puts, then as name + "_FT"
       /// among base rows, and returns the first hit in CustomersRow. A base hit also writes that
       /// "_FT" name into the row's column 0. On a miss, CustomersRow is null.
       /// </summary>
       private bool IsSignature(string symbol, out DataRow CustomersRow)
       {
           for (int i = 0; i < U1.dataTable1.Rows.Count; i++)
           {
               CustomersRow = U1.dataTable1.Rows[i];
               string st = CustomersRow[1].ToString();
              if (st == symbol)
               {
                   return true;
               }
           }
           for (int i = 0; i < U1.dataTable2.Rows.Count; i++)
           {
               CustomersRow = U1.dataTable2.Rows[i];
               string st = CustomersRow[1].ToString();
               if (st == symbol)
               {
                   return true;
               }
           }

           for (int i = 0; i < U1.dataTable3.Rows.Count; i++)
           {
               CustomersRow = U1.dataTable3.Rows[i];
               string st = CustomersRow[1].ToString() + "_FT";
               if (st == symbol)
               {
                   CustomersRow[0] = CustomersRow[1].ToString() + "_FT";
                   return true;
               }
           }

           CustomersRow = null;
           return false;
       }


        protected override bool DragDropable { get { return false; } }

        /// <summary>
        /// Columns from "B_A" through "Market_pr" use Call_Color, "Teort_pr" through "Expir" use
        /// Put_Color, and "PandL" uses CPandL. An unknown name gives CellItem.Empty.
        /// </summary>
        protected override CellItem GetCellValue(Pair item, string column)
        {

                switch (column)
                {
                    case "B_A": return new CellItem { Value = item.B_A, BackColor = item.Call_Color };
                    case "Instrmt": return new CellItem { Value = item.Instrmt, BackColor = item.Call_Color };
                    case "Types": return new CellItem { Value = item.Types, BackColor = item.Call_Color };
                    case "CPF": return new CellItem { Value = item.CPF, BackColor = item.Call_Color };
                    case "Strk": return new CellItem { Value = item.Strk, BackColor = item.Call_Color };
                    case "Amount": return new CellItem { Value = item.Amount, BackColor = item.Call_Color };
                    case "BGO": return new CellItem { Value = item.BGO, BackColor = item.Call_Color };
                    case "Balanse_pr": return new CellItem { Value = item.Balanse_pr, BackColor = item.Call_Color };
                    case "Market_pr": return new CellItem { Value = item.Market_pr, BackColor = item.Call_Color };
                    case "Teort_pr": return new CellItem { Value = item.Teort_pr, BackColor = item.Put_Color };
                    case "Inner_pr": return new CellItem { Value = item.Inner_pr, BackColor = item.Put_Color };
                    case "Timer_pr": return new CellItem { Value = item.Timer_pr, BackColor = item.Put_Color };
                    case "Expoz": return new CellItem { Value = item.Expoz, BackColor = item.Put_Color };
                    case "Volat": return new CellItem { Value = item.Volat, BackColor = item.Put_Color };
                    case "Expir": return new CellItem { Value = item.Expir, BackColor = item.Put_Color };
                    case "PandL": return new CellItem { Value = item.PandL, BackColor = item.CPandL };
                    default: return CellItem.Empty;
                }
        }

        protected override bool Selectable { get { return true; } }

        /// <summary>
        /// Key under which the host stores this table type.
        /// </summary>
        protected override string TableType { get { return "Win_Opt"; } }



        private void connectionListener(bool isConnected)
        {
        }

        /// <summary>
        /// Runs on every connect and reconnect. It rebuilds Dic_Matrix, the base combo and the
        /// portfolio combo, requests each listed portfolio, and then restores any selections loaded
        /// from a template.
        /// </summary>
        protected override void OnConnected(bool IsReconnected)
        {
                isDic_Matrix = false;
                Dic_Matrix = new Dictionary<string, string>();
                foreach (ITINConnection.UserAccount account in Program.DataManager.GetAccounts())
                {
                    // Example: a portfolio "RF-1" with edpId "E1" adds the entry E1 to RF-1. An
                    // account whose edpId is empty or equals its portfolio is skipped.
                    if (account.portfolio.Contains("RF"))
                        if ((account.portfolio != account.edpId) && (account.edpId != ""))
                        {
                            isDic_Matrix = true;
                            Dic_Matrix[account.edpId] = account.portfolio;
                        }
                }

                U1.nComboBoxCommand1.Items.Clear();
                U1.nComboBoxCommand2.Items.Clear();
                U1.nComboBoxCommand3.Items.Clear();
                securs = Program.DataManager.GetSymbols();
                List<string> bases = new List<string>();


                foreach (Security s in securs)
                {//выбор базисного актива, который есть опционы
                    // A base is a trading futures tiker that contains a '-' past index 0 and for
                    // which at least one trading OPT or OPTM tiker contains that tiker. Each
                    // futures tiker is added at most once.
                    if (s.security_type == "FUT")
                    {
                        st1 = s.short_name;
                        st2 = s.code;
                        st = s.tiker;
                        if (st.LastIndexOf("-") > 0 && s.status == Security.SecurityStatus.SEC_TRADING)
                        {
                            string[] str = st.Split('-');
                            bool b = true;
                            foreach (Security s1 in securs)
                            {
                                TimeSpan span1;
                                DateTime localDate = DateTime.Now;
                                span1 = s1.maturity - localDate;
                                // TimeSpan.Days truncates toward zero, so an option that expired
                                // less than a full day ago still qualifies.
                                if ((s1.security_type == "OPT" || s1.security_type == "OPTM") && (s1.status == Security.SecurityStatus.SEC_TRADING && s1.tiker.Contains(st)) && (span1.Days > -1))
                                {
                                    if (b)
                                    {
                                        bases.Add(st);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Sorted with the current culture's string comparison.
                bases.Sort();

                // "All" sits at index 0, the fallback used when no saved base matches.
                U1.nComboBoxCommand1.Items.Add("All");
                foreach (String s in bases)
                {
                    U1.nComboBoxCommand1.Items.Add(s);
                }
                string checkedText = U1.nComboBoxCommand1.Items.CheckedItems.ToString();
                dd_old = U1.nComboBoxCommand1.Items.IndexOf(checkedText);
                dd_oldN = U1.nComboBoxCommand1.Items.IndexOf("All");
                dd = U1.nComboBoxCommand1.Items.SetIndex(dd_old, dd_oldN);



                uaccount = Program.DataManager.GetAccounts();
                List<string> acc = new List<string>();
                List<string> port = new List<string>();
                foreach (UserAccount ua in uaccount)
                {
                    st = ua.exchange;
                    acc.Add(st);
                    st = ua.portfolio;
                    port.Add(st);
                }

                pw = new portf();

                // The placeholder sits at index 0; OnDispose starts its unsubscribe loop at 1 to
                // skip it.
                U1.nComboBoxCommand3.Items.Add(L.T("Выберите портфель"));
                List<UserAccount> uacc = new List<UserAccount>(Program.DataManager.GetAccounts());
                if (uacc != null)
                {
                    uacc.Sort(UserAccount.Comparer);
                    foreach (UserAccount ua in uacc)
                    {
                        // With the map, only MO- account names are listed, each subscribed under
                        // its mapped portfolio. A name missing from the map throws before
                        // Items.Add, so it is neither listed nor requested. Without the map, RF-
                        // and ST- names are listed and requested directly.
                        if (isDic_Matrix)
                        {
                        if (ua.name.Contains("MO-")) {

                            try
                            {
                                string st3 = Dic_Matrix[ua.name];
                        U1.nComboBoxCommand3.Items.Add(ua.name);
                        Program.DataManager.UnsubscribePortfoio(st3, pw);
                        Program.DataManager.RequestPortfolio(st3, pw);                            
                            }
                            catch
                            {}
                        }
                        }
                        else
                        {
                        if (ua.name.Contains("RF-") || ua.name.Contains("ST-"))
                        {
                            U1.nComboBoxCommand3.Items.Add(ua.name);
                            Program.DataManager.UnsubscribePortfoio(ua.name, pw);
                            Program.DataManager.RequestPortfolio(ua.name, pw);
                         }
                        }
                    }
                }
                // With the map, RF- and ST- portfolio calculators that are not EDP slaves are
                // listed as well.
                if (isDic_Matrix)
                {
                    foreach (PortfolioCalculator portf in SmartX.Program.DataManager.GetPortfolios())
                    {
                        if (!(portf.IsEdpSlave))
                        {
                        if ((portf.PfName).Contains("RF-") || (portf.PfName).Contains("ST-"))
                        {
                            U1.nComboBoxCommand3.Items.Add(portf.PfName);
                            Program.DataManager.UnsubscribePortfoio(portf.PfName, pw);
                            Program.DataManager.RequestPortfolio(portf.PfName, pw);
                        }
                        }
                    }
                }


            // Reselects the template's base, expiry and portfolio. A value that is missing or not
            // found falls back to index 0.
            int i = U1.nComboBoxCommand1.Items.IndexOf(Base_Acyive);
            if (i > -1)
            {
                ((NComboBox)U1.nComboBoxCommand1.HostedControl).SelectedIndex = i;
            }
            else
            {
                ((NComboBox)U1.nComboBoxCommand1.HostedControl).SelectedIndex = 0;
            }

            i = U1.nComboBoxCommand2.Items.IndexOf(Date_Expir);
            if (i > -1)
            {
                ((NComboBox)U1.nComboBoxCommand2.HostedControl).SelectedIndex = i;
            }
            else
            {
                ((NComboBox)U1.nComboBoxCommand2.HostedControl).SelectedIndex = 0;
            }

            i = U1.nComboBoxCommand3.Items.IndexOf(Portf);
            if (i > -1)
            {
                ((NComboBox)U1.nComboBoxCommand3.HostedControl).SelectedIndex = i;
            }
            else
            {
                ((NComboBox)U1.nComboBoxCommand3.HostedControl).SelectedIndex = 0;
            }
        }

        //Два метода для работы с шаблонами
        protected override void OnSavingTemplate(XmlNodeManager manager)
        {

            // Saves the three combo texts and reads them straight back into the fields, so a later
            // OnConnected reselects the same values.
            manager.SetAttribute("Base_Acyive", U1.nComboBoxCommand1.ControlText);
            manager.SetAttribute("Date_Expir", U1.nComboBoxCommand2.ControlText);
            manager.SetAttribute("Portf", U1.nComboBoxCommand3.ControlText);

            Base_Acyive = manager.GetAttributeString("Base_Acyive", "");
            Date_Expir = manager.GetAttributeString("Date_Expir", "");
            Portf = manager.GetAttributeString("Portf", "");

            base.OnSavingTemplate(manager);

        }
        protected override void OnLoadingTemplate(XmlNodeManager manager)
        {
            // A template without these attributes yields "", which OnConnected turns into index 0.
            Base_Acyive = manager.GetAttributeString("Base_Acyive", "");
            Date_Expir = manager.GetAttributeString("Date_Expir", "");
            Portf = manager.GetAttributeString("Portf", "");

            base.OnLoadingTemplate(manager);
        }


        protected override void OnDispose()
        {
            // Closes the trade windows counted at ShowMenu's last compaction.
            for (int i = 0; i < iForm; i++)
                f1[i].Close();

            // Stops U1's timer before the shared tables and maps are cleared.
            U1.timer1.Enabled = false;
               
            // Cancels every order whose mark lies in this plugin's range, the same range
            // BeforeClosing checks.
            bool b1 = false;
            if (mMyOrders.Values != null)
            {
                foreach (MyOrder order in mMyOrders.Values)
                {
                    long mark = order.mark_order_id;
                    if ((mark >= Long_Identify) && (mark < 6000000))
                    {
                        b1 = true;
                        Program.DataManager.CancelOrder(order.portfolio, order.id, "RTS_FUT", order.security, MyOrder.OrderType.CANCEL_ORDER);
                    }
                }
            }
            // Drops the quotes for calls, puts and bases, then for dataTable11 to dataTable13.
            // dataTable13 takes the "_FT" suffix, as dataTable3 does.
            for (int i = 0; i < U1.dataTable1.Rows.Count; i++)
            {
                DataRow CustomersRow2 = U1.dataTable1.Rows[i];
                string st = CustomersRow2[1].ToString();
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", st, r1);
            }
            for (int i = 0; i < U1.dataTable2.Rows.Count; i++)
            {
                DataRow CustomersRow2 = U1.dataTable2.Rows[i];
                string st = CustomersRow2[1].ToString();
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", st, r1);
            }
            for (int i = 0; i < U1.dataTable3.Rows.Count; i++)
            {
                DataRow CustomersRow2 = U1.dataTable3.Rows[i];
                string st = CustomersRow2[1].ToString() + "_FT";
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", st, r1);
            }
            for (int i = 0; i < U1.dataTable11.Rows.Count; i++)
            {
                DataRow CustomersRow2 = U1.dataTable11.Rows[i];
                string st = CustomersRow2[1].ToString();
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", st, r1);
            }
            for (int i = 0; i < U1.dataTable12.Rows.Count; i++)
            {
                DataRow CustomersRow2 = U1.dataTable12.Rows[i];
                string st = CustomersRow2[1].ToString();
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", st, r1);
            }
            for (int i = 0; i < U1.dataTable13.Rows.Count; i++)
            {
                DataRow CustomersRow2 = U1.dataTable13.Rows[i];
                string st = CustomersRow2[1].ToString() + "_FT";
                Program.DataManager.UnsubscribeQuotes("RTS_FUT", st, r1);
            }
            // Empties the shared order and position maps.
            mOpenPos.Clear();
            mMyOrders.Clear();

            Program.DataManager.UnsubscribePortfoio(St_portf, pw);
            // Every portfolio OnConnected requested: the listed names, an MO- name through Dic_Matrix.
            for (int i = 1; i < U1.nComboBoxCommand3.Items.Count; i++)
            {
                string name = U1.nComboBoxCommand3.Items[i].ToString();
                Program.DataManager.UnsubscribePortfoio(isDic_Matrix && Dic_Matrix.ContainsKey(name) ? Dic_Matrix[name] : name, pw);
            }

            // Detaches the handlers attached in the constructor, so the disposed instance no
            // longer receives palette or language events.
            NUIManager.GlobalPaletteChange -= new System.EventHandler(OnPaletteChanged);
            L.CultureChanged -= new EventHandler(L_CultureChanged);
            U1.Dispose();
            // Frees the singleton slot, so a new instance can be created; the finalizer then
            // returns at once.
            _INSTANCE = null;
            base.OnDispose();
        }

    }
}
