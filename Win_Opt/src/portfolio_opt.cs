/*
 * Takes callbacks from the trading connection and writes them into grids and dictionaries shared
 * through Win_Opt. portf mirrors active option and futures orders into Win_Opt.mMyOrders and
 * non-zero positions into Win_Opt.mOpenPos. BidAsk copies order-book depth for a dataTable4 row
 * into Win_Opt.dBid and Win_Opt.dAsk. post writes each quote into every option and futures table
 * that lists the security. Before that, for an option whose ticker matches a started Volat tuple,
 * post replaces the quoted theoretical price and value with a smile volatility and its own
 * normal-distribution price, using the underlying's Last price that an earlier futures quote
 * stored in dataTable3. Pair holds one display row filled from a DataRow and picks its colors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ITINConnection;
using ITINMatrixConnector;
using SmartX;
using SmartX.Common;

namespace Win_Opt
{
    public sealed class Volat
    {
        public Boolean start { get; set; }
        public string name { get; set; }
        public string betta { get; set; }
        public string lambda { get; set; }
        public string samt { get; set; }
        public String max { get; set; }
        public string min { get; set; }
        public Volat()
        {
        }
    }
    /// <summary>
    /// One grid row of the position view: the string fields carry a DataRow's values as text, and
    /// the three colors decide how the row is painted.
    /// </summary>
    public class Pair
    {
        /// <summary>
        /// Curent and Prev are only compared by GetColor; Update never sets them.
        /// </summary>
        public double Curent { get; set; }
        public double Prev { get; set; }
        public string B_A { get; set; }
        public string Instrmt { get; set; }
        public string Teort_pr { get; set; }
        public string Inner_pr { get; set; }
        public string Balanse_pr { get; set; }
        public string BGO { get; set; }
        public string PUT_OI { get; set; }
        public string Types { get; set; }
        public string CPF { get; set; }
        public string Timer_pr { get; set; }
        public string Strk { get; set; }
        public string Expoz { get; set; }
        public string Amount { get; set; }
        public string Volat { get; set; }
        public string Expir { get; set; }
        public string PandL { get; set; }
        public string Market_pr { get; set; }
        public Color Call_Color { get; set; }
        public Color Put_Color { get; set; }
        public Color CPandL { get; set; }
        public Pair()
        {
        }
        /// <summary>
        /// Returns green-yellow when the value rose against Prev, pink when it fell and white when
        /// equal; for example Curent 10.5 and Prev 10.2 gives green-yellow.
        /// </summary>
        public static Color GetColor(Pair item)
        {
            if (item.Curent > item.Prev)
                return Color.GreenYellow;
            else if (item.Curent < item.Prev)
                return Color.Pink;
            else
                return Color.White;
        }
        public Color GetColor()
        {
            return GetColor(this);
        }
        /// <summary>
        /// Fills the row from CustomersRow while nRow is below jPos and blanks it otherwise. In
        /// both cases it then sets the stripe colors from the parity of nRow and the current color
        /// theme.
        /// </summary>
        public void Update(int nRow, int jPos, DataRow CustomersRow)
        {
            if (nRow < jPos)
            {
                // Every column name read below must exist in the row's table; a missing one makes
                // the DataRow indexer throw.
                this.B_A = CustomersRow["БА"].ToString();
                this.Instrmt = CustomersRow["Инструмент"].ToString();
                this.Types = CustomersRow["Направление"].ToString();
                this.CPF = CustomersRow["Тип"].ToString();
                this.Strk = CustomersRow["Страйк"].ToString();
                this.Amount = CustomersRow["Кол-во"].ToString();
                this.BGO = CustomersRow["Базовое ГО"].ToString();
                this.Balanse_pr = CustomersRow["Балансовая ст-ть"].ToString();
                this.Market_pr = CustomersRow["Рыночная ст-ть"].ToString();
                this.Teort_pr = CustomersRow["Теорет. ст-ть"].ToString();
                this.Inner_pr = CustomersRow["Внутр.стоим."].ToString();
                this.Timer_pr = CustomersRow["Временная стоимость"].ToString();
                this.Expoz = CustomersRow["Экспоз."].ToString();
                this.Volat = CustomersRow["Volat"].ToString();
                this.Expir = CustomersRow["Экспирация"].ToString();
                this.PandL = CustomersRow["P&L"].ToString();

                // An empty P&L leaves CPandL for the check further down. A non-empty one must
                // parse as a number, and zero counts as a gain.
                if (CustomersRow["P&L"].ToString() != "")
                {
                    if (Convert.ToDouble(CustomersRow["P&L"]) >= 0)
                    {
                        this.CPandL = Color.GreenYellow;
                    }
                    else
                    {
                        this.CPandL = Color.Red;
                    }
                }
                // Column 7 is read by position rather than by name and is floored to two decimals,
                // so 12.3456 shows as 12.34 and -1.234 as -1.24. This overwrites the Market_pr
                // text taken from the named column above.
                if (CustomersRow[7].ToString() != "")
                    this.Market_pr = Convert.ToString(Math.Floor(Convert.ToDouble(CustomersRow[7]) * 100) / 100);
                // Put_Color is read here before the stripe colors are set below, so CPandL gets
                // the color this Pair held after its previous Update call, or the default empty
                // Color on the first call.
                if (CustomersRow["P&L"].ToString() == "")
                {
                    CPandL = this.Put_Color;
                }
            }
            else
            {
                // Blanking also clears PUT_OI, which the fill branch never sets.
                this.Balanse_pr = "";
                this.B_A = "";
                this.Instrmt = "";
                this.BGO = "";
                this.Types = "";
                this.CPF = "";
                this.Market_pr = "";
                this.Teort_pr = "";
                this.Inner_pr = "";
                this.PUT_OI = "";
                this.Timer_pr = "";
                this.Amount = "";
                this.PandL = "";
                this.Strk = "";
                this.Expoz = "";
                this.Volat = "";
                this.Expir = "";
                CPandL = this.Put_Color;
            }
            // Stripe colors depend on the theme name and on nRow parity. With Longhorn, odd rows
            // are dim gray and even rows black; with any other scheme, odd rows are sky blue and
            // even rows powder blue. Call_Color and Put_Color always get the same value.
            if (ColorThemeManager.CurrentColorScheme.ToString() != "Longhorn")
            {
                if (nRow % 2 != 0)
                {
                    this.Call_Color = Color.SkyBlue;
                    this.Put_Color = Color.SkyBlue;
                    
                }
                else
                {
                    this.Call_Color = Color.PowderBlue;
                    this.Put_Color = Color.PowderBlue;
                }
            }
            else
            {
                if (nRow % 2 != 0)
                {
                    this.Call_Color = Color.DimGray;
                    this.Put_Color = Color.DimGray;
                }
                else
                {
                    this.Call_Color = Color.Black;
                    this.Put_Color = Color.Black;
                }
            }
        }
    }
    /// <summary>
    /// Portfolio listener. It keeps the latest collections it is handed and mirrors active option
    /// and futures orders and non-zero positions into Win_Opt's shared dictionaries.
    /// </summary>
    public class portf : IPortfolioListener
    {
        /// <summary>
        /// These hold the last sequences received, stored by reference.
        /// </summary>
        public IEnumerable<ClosePos> closeposs;
        private IEnumerable<MyOrder> myorderss;
        private string portff_name;
        /// <summary>
        /// portff must be assigned before SetMyPortfolio is called, because that callback writes
        /// into it without a null check.
        /// </summary>
        public Portfolio portff;
        private IEnumerable<OpenPos> openposs;
        public portf()
        {
        }
        ~portf()
        {
        }

        void IPortfolioListener.SetClosePos(IEnumerable<ClosePos> closepos)
        {
            closeposs = closepos;
        }

        /// <summary>
        /// Under Win_Opt._lockerA, an active order on a known option or futures symbol is stored or
        /// replaced under its id. An inactive order's id is removed whatever its symbol, and active
        /// orders on other or unknown symbols are skipped. Orders absent from this batch keep their
        /// entries.
        /// </summary>
        void IPortfolioListener.SetMyOrders(IEnumerable<MyOrder> myorders)
        {
            myorderss = myorders;
            lock (Win_Opt._lockerA)
            {
                foreach (MyOrder myOrder in myorders)
                {
                    if (MyOrder.IsActive(myOrder))
                    {
                        var security = Program.DataManager.GetSymbol(myOrder.security);
                        // security_type is matched by substring, so any type containing OPT or FUT
                        // passes.
                        if (security == null || !(security.security_type.Contains("OPT")|| security.security_type.Contains("FUT")))
                            continue;
                        Win_Opt.mMyOrders[myOrder.id] = myOrder;
                    }
                    else
                        Win_Opt.mMyOrders.Remove(myOrder.id);
                }
            }

        }

        /// <summary>
        /// Only the name is kept locally; adding is written into the Portfolio held in portff.
        /// </summary>
        void IPortfolioListener.SetMyPortfolio(Portfolio portf)
        {
            portff_name = portf.name;
            portff.adding = portf.adding;
        }

        /// <summary>
        /// Trade callbacks are accepted and dropped.
        /// </summary>
        void IPortfolioListener.SetMyTrades(IEnumerable<MyTrade> mytrade)
        {
        }

        /// <summary>
        /// Under Win_Opt._lockerPos, a non-zero position on a known option or futures symbol is
        /// stored under the symbol code followed by the portfolio name, and a zero position removes
        /// that key. For example, code ABC and portfolio P1 give the key ABCP1.
        /// </summary>
        void IPortfolioListener.SetOpenPos(IEnumerable<OpenPos> openpos)
        {
            lock (Win_Opt._lockerPos)
            {

                openposs = openpos;
                Security security;
                foreach (OpenPos openPos in openposs)
                {

                    if (openPos.amount != 0)
                    {
                        security = Program.DataManager.GetSymbol(openPos.security);
                        if (security == null || !(security.security_type.Contains("OPT") || security.security_type.Contains("FUT")))
                            continue;
                        Win_Opt.mOpenPos[security.code+openPos.portfolio] = openPos;
                    }
                    else
                    {
                            // An unknown symbol was never kept, so there is nothing to remove.
                            security = Program.DataManager.GetSymbol(openPos.security);
                            if (security == null)
                                continue;
                            // The removal path does not check the security type.
                            Win_Opt.mOpenPos.Remove(security.code + openPos.portfolio);
                    }

                }
            }

        }
    }
    /// <summary>
    /// Order-book subscriber: each snapshot is written into dBid and dAsk at the index of the
    /// dataTable4 row whose column 0 equals the snapshot's security.
    /// </summary>
    public class BidAsk : IBidAskSubscriber
    {
        public List<ITINConnection.BidAsk> msnapshot;
        /// <summary>
        /// mexh and msec keep the exchange and security of the last snapshot received, even when no
        /// row matched.
        /// </summary>
        public string mexh;
        public string msec;
        /// <summary>
        /// Scratch values kept between calls; ni and nj count the bid and ask levels written so far
        /// in the current snapshot.
        /// </summary>
        double dPrice, dVol;
        int nBidAsk;
        int ni,nj;

        void IBidAskSubscriber.updateBidask(BidaskSnapshot baskSnapshot)
        {
            this.mexh = baskSnapshot.exchange;
            this.msec = baskSnapshot.security;
            DataRow CustomersRow=null;

            // The first row that matches wins. nRow stays -1 when none does, and then the snapshot
            // is dropped after only mexh and msec are set.
            int nRow = -1;
            for (int i = 0; i < Win_Opt.U1.dataTable4.Rows.Count; i++)
            {
                CustomersRow = Win_Opt.U1.dataTable4.Rows[i];
                if (msec == CustomersRow[0].ToString())
                {
                    nRow = i;
                    break;
                }
            }
            if (nRow >= 0)
            {
                // All 50 levels of both sides are zeroed first, so a shorter book leaves zero
                // price and volume in the unused levels. The last index holds the price at 0 and
                // the volume at 1.
                for (int nn = 0; nn < 50; nn++)
                {
                    for (int m = 0; m < 2; m++)
                    {
                        Win_Opt.dBid[nRow, nn, m] = 0;
                        Win_Opt.dAsk[nRow, nn, m] = 0;
                    }
                }
                msnapshot = baskSnapshot.snapshot;
                ni = 0; nj = 0;
                // Levels keep the snapshot's order: type 0 goes to the next bid slot, type 1 to
                // the next ask slot, and any other type is skipped. For example bid, ask, bid
                // fills dBid levels 0 and 1 and dAsk level 0.
                foreach (ITINConnection.BidAsk e in msnapshot)
                {
                    dPrice = e.price;
                    dVol = e.volume;
                    nBidAsk = Convert.ToInt32(e.type);
                    if (nBidAsk == 0)
                    {
                        Win_Opt.dBid[nRow, ni, 0] = e.price;
                        Win_Opt.dBid[nRow, ni, 1] = e.volume;
                        ni++;
                        dPrice = e.price;
                    }
                    if (nBidAsk == 1)
                    {
                        Win_Opt.dAsk[nRow, nj, 0] = e.price;
                        Win_Opt.dAsk[nRow, nj, 1] = e.volume;
                        nj++;
                        dPrice = e.price;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Quote subscriber: each quote is stored in the public fields, optionally repriced by the
    /// volatility smile, and written into the grid tables that list the security.
    /// </summary>
    public class post : IQuotesSubscriber
    {
        /// <summary>
        /// ask, bid and op_int hold the quote as received. theor_price and Market_pr start as the
        /// quote's offer_price and yield, but a matching started tuple replaces them with the smile
        /// price and volatility. All keep their values between calls.
        /// </summary>
        public double ask;
        public double bid;
        public double op_int;
        public double Market_pr;
        public double theor_price;
        public string name_s;
        public post()
        { }
        ~post()
        {
        }

        public IntPtr GetHandle()
        {
            return (System.IntPtr)0x666;
        }

        /// <summary>
        /// The whole update runs inside one try block. Any exception, such as a bad tuple string or
        /// a missing column, stops the remaining table writes for this quote and is shown through
        /// Program.ShowAlertMessage with the security name.
        /// </summary>
        public void QuoteUpdate(Quote quote)
        {
            try
            {
                ask = quote.ask;
                bid = quote.bid;
                op_int = quote.open_int;
                Market_pr = quote.@yield;
                theor_price = quote.offer_price;
                name_s = quote.security_name;
                DataRow CustomersRow;
                // Names containing _FT are futures quotes and skip the smile step; their Last
                // price is what dataTable3 later supplies to option quotes.
                if (!name_s.Contains("_FT"))
                {
                    // Tuples are tried in index order up to bVolat.Count. The loop breaks after
                    // the first tuple that is started and whose name occurs in the option's
                    // ticker, so an earlier matching tuple wins.
                    for (int jVolat = 0; jVolat < Win_Opt.bVolat.Count; jVolat++)
                    {
                        if (Win_Opt.tVolat[jVolat] != null && Win_Opt.tVolat[jVolat].start)
                        {
                            // If the symbol is unknown, theor_price and Market_pr stay as quoted.
                            var security_s = Program.DataManager.GetSymbol(name_s);
                            if (security_s != null && security_s.tiker.Contains(Win_Opt.tVolat[jVolat].name))
                            {
                                double volat, T, moneyness, price, samt, cenabaz;
                                // eprice is the strike E passed to the pricing helpers, and
                                // cenabaz is the underlying price F.
                                double eprice = security_s.strike;
                                cenabaz = 0;
                                if (Win_Opt.U1.dataTable3.Rows.Count > 0)
                                {
                                    for (int j = 0; j < Win_Opt.U1.dataTable3.Rows.Count; j++)
                                    {
                                        DataRow CustomersRow3 = Win_Opt.U1.dataTable3.Rows[j];
                                        String name_k = CustomersRow3[1].ToString();
                                        
                                        String name_b = security_s.tiker;
                                        // The underlying's name is the option ticker cut before
                                        // its last 'M' (its last '_' for a quarterly OPT ticker);
                                        // it must match column 1 of dataTable3, whose Last price
                                        // becomes F. If no row matches or Last is empty, F stays 0
                                        // and the log in moneyness is not finite.
                                        int i = name_b.LastIndexOf('M');
                                        if (i < 0) i = name_b.LastIndexOf('_');
                                        name_b = name_b.Substring(0, i);
                                        if (name_k == name_b)
                                        {
                                            if (CustomersRow3["Last"] != null && CustomersRow3["Last"].ToString() != "")
                                                cenabaz = Convert.ToDouble(CustomersRow3["Last"]);
                                            break;
                                        }
                                    }
                                }
                                // The smile model works in percent: samt is the mean volatility in
                                // percent, moneyness is -ln(F/E) scaled by samt and the square root
                                // of years, times 100. Example: F=100, E=110, samt=30, one year
                                // gives moneyness = 0.0953/30*100 ≈ 0.318.
                                samt = Convert.ToDouble(Win_Opt.tVolat[jVolat].samt);//среднее
                                String s1 = security_s.maturity.ToString();
                                // T is in years, using a 365-day year, and an expired maturity
                                // gives T = 0.
                                T = Tdays(Convert.ToDateTime(s1)) / 365;
                                moneyness = -Math.Log(cenabaz / eprice) / samt / Math.Sqrt(T) * 100;
                                // Smile shape: volat = samt * (1 + moneyness*betta/6 +
                                // moneyness²*lambda/24), then clamped to the tuple's min and max, all
                                // in percent. Example: samt=30, moneyness=0.318, betta=1, lambda=0
                                // gives 30*(1+0.053) ≈ 31.6.
                                volat = samt * (1 + moneyness / 6 * Convert.ToDouble(Win_Opt.tVolat[jVolat].betta) + moneyness * moneyness / 24 * Convert.ToDouble(Win_Opt.tVolat[jVolat].lambda));
                                //форма произвольного- высоковолатильного актива
                                if (volat > Convert.ToDouble(Win_Opt.tVolat[jVolat].max)) volat = Convert.ToDouble(Win_Opt.tVolat[jVolat].max);
                                if (volat < Convert.ToDouble(Win_Opt.tVolat[jVolat].min)) volat = Convert.ToDouble(Win_Opt.tVolat[jVolat].min);
                                // Tickers containing CA are priced as calls by RIHT, and all
                                // others as puts through put = call - F + E. Example: F=E=100,
                                // volat=30 and T=1 give a call of about 100*(N(0.15)-N(-0.15)) ≈
                                // 11.92, and the same put value because F and E cancel.
                                if (security_s.tiker.Contains("CA"))
                                {
                                    price = RIHT((volat) / 100, T, eprice, cenabaz);
                                }
                                else
                                {
                                    price = RIHT((volat) / 100, T, eprice, cenabaz) - cenabaz + eprice;
                                }
                                int ii;
                                double step;
                                step = security_s.step;
                                ii = 0;
                                // The rounding digits are the decimal places of the price step
                                // (0.05 gives 2, 0.5 gives 1); the exact comparisons below agree.
                                ii = (decimal.GetBits((decimal)step)[3] >> 16) & 0xFF;
                                if (step == 0.1) ii = 1;
                                if (step == 0.01) ii = 2;
                                if (step == 0.001) ii = 3;
                                if (step == 0.0001) ii = 4;
                                if (step == 0.00001) ii = 5;
                                // The price is rounded to the step's decimal places, not to a
                                // multiple of the step: with step 0.05, 11.9237 becomes 11.92.
                                theor_price = Math.Round(price, ii);
                                // From here Market_pr carries the smile volatility in percent, and
                                // column 7 of the option tables receives that value.
                                Market_pr = volat;
                                break;


                            }
                        }
                    }
                }
                // notFound stays true only when the security is not in dataTable1; only then is
                // dataTable2 searched, so a security listed in both tables updates only
                // dataTable1.
                bool notFound = true;
                // dataTable1, dataTable2, dataTable6, dataTable11 and dataTable12 share one layout
                // keyed by column 1. Columns 3 to 8 receive bid, ask, open interest, theoretical
                // price, Market_pr and the quote's step price as text. The lock is taken per row,
                // so the table is not held for the whole scan.
                if (Win_Opt.U1.dataTable1 != null)
                {
                    for (int i = 0; i < Win_Opt.U1.dataTable1.Rows.Count; i++)
                    {
                        lock (Win_Opt._lockerw)
                        {
                            CustomersRow = Win_Opt.U1.dataTable1.Rows[i];
                            // Only the first matching row of dataTable1 is written.
                            if (CustomersRow[1].ToString()== name_s)
                            {
                                CustomersRow[3] = bid.ToString();
                                CustomersRow[4] = ask.ToString();
                                CustomersRow[5] = op_int.ToString();
                                CustomersRow[6] = theor_price.ToString();
                                CustomersRow[7] = Market_pr.ToString();
                                CustomersRow[8] = quote.step_price.ToString();
                                notFound = false;
                                break;
                            }
                        }
                    }
                }
  
                if (notFound)
                {
                    if (Win_Opt.U1.dataTable2 != null)
                    {
                        for (int i = 0; i < Win_Opt.U1.dataTable2.Rows.Count; i++)
                        {
                            lock (Win_Opt._locker2w)
                            {
                                CustomersRow = Win_Opt.U1.dataTable2.Rows[i];
                                if (CustomersRow[1].ToString()== name_s)
                                {
                                    CustomersRow[3] = bid.ToString();
                                    CustomersRow[4] = ask.ToString();
                                    CustomersRow[5] = op_int.ToString();
                                    CustomersRow[6] = theor_price.ToString();
                                    CustomersRow[7] = Market_pr.ToString();
                                    CustomersRow[8] = quote.step_price.ToString();
                                    break;
                                }
                            }
                        }
                    }

                }
                // A futures row matches when its column 1 plus _FT equals the quote's name. Every
                // matching row gets Bid, Ask and Last, and that Last is the F read by later option
                // quotes above.
                if (Win_Opt.U1.dataTable3.Rows.Count > 0)
                {
                    for (int i = 0; i < Win_Opt.U1.dataTable3.Rows.Count; i++)
                    {
                        lock (Win_Opt._locker3w)
                        {
                            CustomersRow = Win_Opt.U1.dataTable3.Rows[i];
                             String st3= CustomersRow[1].ToString()+"_FT";
                            if (st3 == quote.security_name)
                            {
                                CustomersRow["Bid"] = quote.bid.ToString();
                                CustomersRow["Ask"] = quote.ask.ToString();
                                CustomersRow["Last"] = quote.last.ToString();
                            }
                        }
                    }
                }
                // dataTable6 is written without a lock, and every matching row is updated.
                if (Win_Opt.U1.dataTable6 != null)
                {
                    for (int i = 0; i < Win_Opt.U1.dataTable6.Rows.Count; i++)
                    {
                        CustomersRow = Win_Opt.U1.dataTable6.Rows[i];
                        if (CustomersRow[1].ToString()== name_s)
                        {
                            CustomersRow[3] = bid.ToString();
                            CustomersRow[4] = ask.ToString();
                            CustomersRow[5] = op_int.ToString();
                            CustomersRow[6] = theor_price.ToString();
                            CustomersRow[7] = Market_pr.ToString();
                            CustomersRow[8] = quote.step_price.ToString();
                        }
                    }
                }
                // dataTable11 is scanned whether or not dataTable1 matched, and every matching row
                // is written.
                if (Win_Opt.U1.dataTable11 != null)
                {
                    for (int i = 0; i <Win_Opt.U1.dataTable11.Rows.Count; i++)
                    {
                        lock (Win_Opt._locker1)
                        {
                            CustomersRow = Win_Opt.U1.dataTable11.Rows[i];
                            if (CustomersRow[1].ToString()== name_s)
                            {
                                CustomersRow[3] = bid.ToString();
                                CustomersRow[4] = ask.ToString();
                                CustomersRow[5] = op_int.ToString();
                                CustomersRow[6] = theor_price.ToString();
                                CustomersRow[7] = Market_pr.ToString();
                                CustomersRow[8] = quote.step_price.ToString();

                                notFound = false;
                            }
                        }
                    }
                }
                // notFound is reset to false by dataTable1 or dataTable11, so dataTable12 is updated
                // only when neither of them holds the security.
                if (notFound)
                {
                    if (Win_Opt.U1.dataTable12 != null)
                    {
                        for (int i = 0; i < Win_Opt.U1.dataTable12.Rows.Count; i++)
                        {
                            lock (Win_Opt._locker2)
                            {
                                CustomersRow = Win_Opt.U1.dataTable12.Rows[i];
                                if (CustomersRow[1].ToString()== name_s)
                                {
                                    CustomersRow[3] = bid.ToString();
                                    CustomersRow[4] = ask.ToString();
                                    CustomersRow[5] = op_int.ToString();
                                    CustomersRow[6] = theor_price.ToString();
                                    CustomersRow[7] = Market_pr.ToString();
                                    CustomersRow[8] = quote.step_price.ToString();
                                }
                            }
                        }
                    }

                }
                // dataTable13 repeats the dataTable3 futures update without a lock.
                if (Win_Opt.U1.dataTable13.Rows.Count > 0)
                {
                    for (int i = 0; i < Win_Opt.U1.dataTable13.Rows.Count; i++)
                    {
                        CustomersRow = Win_Opt.U1.dataTable13.Rows[i];
                        String st3= CustomersRow[1].ToString()+"_FT";
                        if (st3 == quote.security_name)
                        {
                            CustomersRow["Bid"] = quote.bid.ToString();
                            CustomersRow["Ask"] = quote.ask.ToString();
                            CustomersRow["Last"] = quote.last.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Program.ShowAlertMessage(L.T("Ошибка обработки котировки ") + name_s + ": " + e.Message, SmartX.Controls.OutputIcon.Error, DateTime.Now.ToString());
            }
        }
        /// <summary>
        /// кускулятор опциона Нормальный закон распределения
        /// </summary>
        /// <param name="xx"></param>
        /// <returns></returns>
        private double NORMCUM(double xx)

        {
            // Cumulative normal value of xx, computed in t = rt2*xx as exp(-t²) times a ratio of
            // two polynomials in |t|. When |t| is 6.5 or more the result saturates to 1 for
            // positive xx and 0 for negative xx. Example: xx=0 gives qq=0 and
            // zz=224.1828/224.1828=1, so the result is 0.5.
            double rt2 = -0.7071067;
            double t, eps;
            double zz = 0;
            double qq, zcum;
            t = rt2 * xx;
            qq = Math.Abs(t);
            eps = 0;
            if (qq >= 6.5)
            {
                if (t < 0)
                    zcum = 1;
                else zcum = 0;
                return zcum;
            }
            zz = (Math.Exp(-qq * qq) * ((((((((qq * 0.56419) + 6.802899) * qq) + 38.71143) * qq + 131.1266) * qq + 278.5978) * qq + 355.969) * qq + 224.1828));
            zz /= (((((((qq + 12.05784) * qq) + 69.11384) * qq + 238.4503) * qq + 527.5538) * qq + 741.5214) * qq + 608.9322) * qq + 224.1828;
            zcum = zz;
            // For negative t, that is positive xx, the tail is reflected as 2 - zz before halving,
            // so the result rises from 0 toward 1 as xx grows.
            if (t < 0)
            {
                zcum = 2.0 - zz;
            }
            return (0.5 * (zcum));
            
        }

        /// <summary>
        /// Returns N(d1) with d1 = (ln(F/E) + Sigma²T/2)/(Sigma√T), and 0 for a zero strike. Sigma
        /// is a fraction, so 30 percent is passed as 0.3; F=E, Sigma=0.3 and T=1 give d1=0.15 and
        /// about 0.56.
        /// </summary>
        private double DELTA_APR(double Sigma, double T, double E, double F)
        {
            double z, zz1;
            if (E != 0)
            {
                z = Math.Log(F / E);
                zz1 =(z + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
                return NORMCUM(zz1);
            }
            else
            {
                return  0;
            }
        }

        /// <summary>
        /// Uses the same d1 as DELTA_APR and returns 0 for a zero strike. With F=E=100, Sigma=0.3
        /// and T=1 it gives about 100*0.9888*0.399 ≈ 39.4.
        /// </summary>
        private double VEGA_APR(double Sigma, double T, double E, double F)
        {
            double z, zz1;
            if (E != 0)
            {
                z = Math.Log(F / E);
                zz1 = (z + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
                return F * Math.Exp(-zz1 * zz1 / 2) * Math.Sqrt(T / 6.283);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Call price F·N(d1) - E·N(d2), with d2 = d1 - Sigma√T, both through NORMCUM and with no
        /// discount factor; a zero strike returns 0. QuoteUpdate builds puts from this value
        /// through parity.
        /// </summary>
        private double RIHT(double Sigma, double T, double E, double F)
        {
            double z, zz1, zz2;
            if (E != 0)
            {
                z = Math.Log(F / E);
                zz1 = (z + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
                zz2 = (z - 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
                return F * NORMCUM(zz1) - E * NORMCUM(zz2);
            }
            else
            {
                return 0;
            }
        }

        private double DELTAC(double Sigma, double T, double E, double F)
        {
            // Finite-difference delta: the change in RIHT's price when F rises by one price unit,
            // so its size depends on the instrument's price scale.
            return RIHT(Sigma, T, E, F + 1) - RIHT(Sigma, T, E, F);
        }

        private double DELTAP(double Sigma, double T, double E, double F)
        {
            // Subtracting 1 matches the put being priced as call - F + E, whose slope in F is the
            // call's slope minus 1.
            return RIHT(Sigma, T, E, F + 1) - RIHT(Sigma, T, E, F) - 1;
        }
        /// <summary>
        /// найти дни осталось
        /// </summary>
        private double Tdays(System.DateTime DB)
        {
            // Fractional days to DB, built from the Days, Hours, Minutes and Seconds of the
            // difference from the local clock plus a fixed 19/24 of a day. Milliseconds are
            // dropped, and a sum that is not positive returns 0. Example: DB 10 days 6 hours ahead
            // gives 10 + 0.25 + 0.7917 ≈ 11.04.
            System.DateTime d1 = System.DateTime.Now;
            System.TimeSpan d2 = DB - d1;
            double d3 = Convert.ToDouble(d2.Days) + Convert.ToDouble(d2.Hours)/24 + Convert.ToDouble(d2.Minutes)/1440 + Convert.ToDouble(d2.Seconds)/86400+19.0/24;
            if (d3 > 0)
            {
                return d3;
            }
            else
            {
                return 0;
            }
        }
    }
}
