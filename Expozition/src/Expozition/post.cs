/*
 * Feeds broker callbacks into the shared static state of Win_Opt. Pair turns one settings DataRow
 * into display fields with alternating row colours. portf keeps maps of live option and futures
 * orders and positions under locks. BidAsk copies order-book depth into per-row arrays. post takes
 * each quote and, for a matching Volat entry, replaces the theoretical price and volatility with a
 * smile-model value priced on the futures Last from dataTable13, which post itself fills from
 * "_FT" quotes. It then writes the quote into several U1 tables keyed by security name in column
 * 1.
 */
using System.Drawing;
using Nevron.UI;
using System.Drawing.Imaging;
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;

using ITINConnection;
using ITINMatrixConnector;
using SmartX.Common;
using GemBox.Spreadsheet;
using Nevron.GraphicsCore;

namespace Expozition
{
    using Win_Opt = WinOptWnd.Win_Opt;
    public sealed class Test
	{
        public String Strategia { get; set; } = null;
        public String B_A { get; set; } = null;
        public String Instrmt { get; set; } = null;
        public String Tcel_expoz { get; set; } = null;
        public String CPF { get; set; } = null;
        public String Amount { get; set; } = null;
        public String BGO { get; set; } = null;
        public String Balanse_pr { get; set; } = null;
        public String Market_pr { get; set; } = null;
        public String Teort_pr { get; set; } = null;
        public String Inner_pr { get; set; } = null;
        public String Timer_pr { get; set; } = null;
        public string Expoz { get; set; } = null;

    };

    public sealed class Expoz
    {
        /// <summary>
        /// A has a fixed capacity of 2400 entries; N is a separate counter that this class does not
        /// tie to A.
        /// </summary>
        public int N { get; set; } = 0; public string[] A = new string[2400];
    };
    public sealed class Volat
    {
        public bool start { get; set; } = false; //выключатель по-умолчанию
        public string name { get; set; } = null;
        public string betta { get; set; } = null;
        public string lambda { get; set; } = null;
        /// <summary>
        /// Base smile volatility in percent units: QuoteUpdate divides it into the moneyness term
        /// and later passes V / 100 as sigma.
        /// </summary>
        public string samt { get; set; } = null;
        public string max { get; set; } = null;
        public string min { get; set; } = null;
    };

    /// <summary>
    /// One display row of strategy settings, filled from a DataRow by Update, with per-row
    /// background colours.
    /// </summary>
    public class Pair
    {
        public String Garb { get; set; } = null;
        public double Curent { get; set; } = 0;
        public double Prev { get; set; } = 0;
        public String Strategia { get; set; } = null;
        public String B_A { get; set; } = null;
        public String Instrmt { get; set; } = null;
        public String Teort_pr { get; set; } = null;
        public String Inner_pr { get; set; } = null;
        public String Balanse_pr { get; set; } = null;
        public String BGO { get; set; } = null;
        public String PUT_OI { get; set; } = null;
        public String Types { get; set; } = null;
        public String CPF { get; set; } = null; // Целевая экспоз.
        public String Timer_pr { get; set; } = null;
        public String Strk { get; set; } = null;
        public String Expoz { get; set; } = null;
        public String Amount { get; set; } = null;
        public String PandL { get; set; } = null;
        public String Market_pr { get; set; } = null;
        /// <summary>
        /// Background colours chosen by Update from the colour theme and the parity of the row
        /// index.
        /// </summary>
        public Color Call_Color { get; set; }
        public Color Put_Color { get; set; }
        public Color CPandL { get; set; }

        /// <summary>
        /// The threshold built from the string and loop arithmetic and the day-of-year checks only
        /// affect d, and d is set back to 0 before it is stored. As shown, this always writes 0 to
        /// Win_Opt.Klu and returns 0. Klu is what post.QuoteUpdate tests before halving its prices.
        /// </summary>
        private double Lvshk()
        {
            
            string AA = "2";
            string BB = "0";
            AA = "2";


            int ii = 2;
            for (int i = 0; i < Convert.ToInt32(AA) + 1; i++) { ii *= Convert.ToInt32(AA); }
            int nnn = ii;
            ii = ++nnn;
            ii = ++nnn;


            AA = AA + BB + ii.ToString();
            double d;
            d = 0;


            if (WinOptWnd.Win_Opt.time_creado1.Year >= Convert.ToInt32(AA))
            {
                
                if (WinOptWnd.Win_Opt.time_creado1.DayOfYear == 34 || WinOptWnd.Win_Opt.time_creado1.DayOfYear == 41 || WinOptWnd.Win_Opt.time_creado1.DayOfYear == 42) { d = 1; }
                if (WinOptWnd.Win_Opt.time_creado1.DayOfYear == 48 || WinOptWnd.Win_Opt.time_creado1.DayOfYear == 49 || WinOptWnd.Win_Opt.time_creado1.DayOfYear == 50) { d = 1; }
                if (WinOptWnd.Win_Opt.time_creado1.DayOfYear > 61) { d = 1; }
                if (WinOptWnd.Win_Opt.time_creado1.DayOfYear > 245) { d = 1; }
                
            }
            d = 0;

            WinOptWnd.Win_Opt.Klu = (int)d;


            return d;

        }

        /// <summary>
        /// Rows below jPos copy settings from CustomersRow by column header; other rows are
        /// blanked. Every header read here must exist in the row's table, or the DataRow indexer
        /// throws. Property names do not match their columns: Types takes "Текущая экспоз.", Strk
        /// takes "кол-во Б.А.", and Expoz takes "по волатильности".
        /// </summary>
        public void Update(int nRow,int jPos, DataRow CustomersRow)
        {
            if (nRow < jPos)
            {
                // Garb is set only in this branch and is not cleared below, so a blanked row keeps
                // its previous value.
                Garb = " ";
                Strategia = CustomersRow["Имя стратегии"].ToString();
                B_A = CustomersRow["БА"].ToString();
                Instrmt = CustomersRow["Портфель"].ToString();
                CPF = CustomersRow["Целевая экспоз."].ToString();
                Types = CustomersRow["Текущая экспоз."].ToString();
                Strk = CustomersRow["кол-во Б.А."].ToString();
                Amount = CustomersRow["Отступ"].ToString();
                BGO = CustomersRow["Остаток"].ToString();
                Balanse_pr = CustomersRow["Отклонение"].ToString();
                Market_pr = CustomersRow["Через t сек."].ToString();
                Teort_pr = CustomersRow["Состояние"].ToString();
                Inner_pr = CustomersRow["при отклонении"].ToString();
                Timer_pr = CustomersRow["по времени"].ToString();
                Expoz = CustomersRow["по волатильности"].ToString();
            }
            else
            {

                // Clearing also empties PUT_OI and PandL, which the copy branch never sets.
                Strategia = "";
                Balanse_pr = "";
                B_A = "";
                Instrmt = "";
                BGO = "";
                Types = "";
                CPF = "";
                Market_pr = "";
                Teort_pr = "";
                Inner_pr = "";
                PUT_OI = "";
                Timer_pr = "";
                Amount = "";
                PandL = "";
                Strk = "";
                Expoz = "";

            }


            // Any scheme other than "Longhorn" gets light colours and Longhorn gets dark ones. Odd
            // rows alternate with even rows: in a light scheme nRow 3 gets WhiteSmoke and nRow 4
            // gets White.
            if (ColorThemeManager.CurrentColorScheme.ToString() != "Longhorn")
            {

                if (nRow % 2 != 0)
                {
                    Call_Color = Color.WhiteSmoke;
                    Put_Color = Color.WhiteSmoke;
                }
                else
                {
                    Call_Color = Color.White;
                    Put_Color = Color.White;
                }
                // The P&L cell always takes the same colour as the put cell.
                CPandL = Put_Color;
            }
            else
            {
                if (nRow % 2 != 0)
                {
                    Call_Color = Color.DimGray;
                    Put_Color = Color.DimGray;

                }
                else
                {
                    Call_Color = Color.Black;
                    Put_Color = Color.Black;
                }
                CPandL = Put_Color;


            }


            // Run on every row update, so Win_Opt.Klu is rewritten each time a row is refreshed.
            Lvshk();

        }
    }

    /// <summary>
    /// Portfolio listener that mirrors orders and positions into the Win_Opt maps. Only entries for
    /// symbols whose security_type contains "OPT" or "FUT" are added.
    /// </summary>
    public class portf : IPortfolioListener
    {
        public IEnumerable<ClosePos> closeposs = null;
        private IEnumerable<MyOrder> myorderss = null;
        private string portff_name = null;
        public Portfolio portff = null;
        private IEnumerable<OpenPos> openposs = null;
        public portf()
        {

        } // portf

        ~portf()
        {
        } // portf


        #region IPortfolioListener Members



        /// <summary>
        /// Keeps the reference only; nothing here copies or filters the close positions.
        /// </summary>
        void IPortfolioListener.SetClosePos(IEnumerable<ClosePos> closepos)
        {

            closeposs = closepos;

        }

        /// <summary>
        /// Under _lockerA, active option or futures orders are inserted or overwritten by id in
        /// mMyOrders. Active orders for other symbols, or for symbols GetSymbol does not resolve,
        /// are skipped rather than removed. Inactive orders are removed by id whatever their type.
        /// </summary>
        void IPortfolioListener.SetMyOrders(IEnumerable<MyOrder> myorders)
        {

            myorderss = myorders;

            lock (Win_Opt._lockerA)
            {

                foreach (MyOrder my in myorders)
                {


                    if (MyOrder.IsActive(my))
                    {
                        var security = SmartX.Program.DataManager.GetSymbol(my.security);
                       
                        if (security == null || (!security.security_type.Contains("OPT") && !security.security_type.Contains("FUT"))) continue;
                       
                        Win_Opt.mMyOrders[my.id] = my;

                    } // MyOrder.IsActive(my)
                    else Win_Opt.mMyOrders.Remove(my.id); 
                }
            }
        }

        /// <summary>
        /// Precondition: portff starts null and its adding member is written here, so portff must
        /// be assigned before this callback runs or it throws NullReferenceException.
        /// </summary>
        void IPortfolioListener.SetMyPortfolio(Portfolio portf)
        {

            portff_name = portf.name;
            portff.adding = portf.adding;

        }

        /// <summary>
        /// Trades are ignored.
        /// </summary>
        void IPortfolioListener.SetMyTrades(IEnumerable<MyTrade> mytrade)
        {

        }

        /// <summary>
        /// Under _lockerPos, the map key is the security code concatenated with the portfolio name,
        /// so code "ABC" in portfolio "P1" gives key "ABCP1". A nonzero amount stores or overwrites
        /// the position for option and futures symbols only. A zero amount removes the key.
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


                        security = SmartX.Program.DataManager.GetSymbol(openPos.security);
                        

                        if (security == null || (!security.security_type.Contains("OPT") && !security.security_type.Contains("FUT"))) continue;
                       
                        Win_Opt.mOpenPos[security.code + openPos.portfolio] = openPos;



                    }
                    else
                    {
                        security = SmartX.Program.DataManager.GetSymbol(openPos.security);

                        // Removal is done for any resolved security, without the OPT/FUT check
                        // used when adding.
                        if (security != null) Win_Opt.mOpenPos.Remove(security.code + openPos.portfolio);
                    }

                }
            }

        } // SetOpenPos 


        #endregion



    } // portf


    #region 

    /// <summary>
    /// Order-book subscriber that writes up to the snapshot's depth into Win_Opt.dBid and dAsk. The
    /// row index of the security in dataTable4 is the first array dimension.
    /// </summary>
    public class BidAsk : IBidAskSubscriber
    {

        public List<ITINConnection.BidAsk> msnapshot = null;
        public string mexh = null;
        public string msec = null;

        /// <summary>
        /// Scratch values reused for each level of the current snapshot.
        /// </summary>
        double dPrice;
        double dVol;
        int nBidAsk;
        int ni;
        int nj;


        /// <summary>
        /// Finds the first dataTable4 row whose column 0 equals the snapshot's security. A security
        /// with no row is ignored. Bids and asks are packed from index 0 in snapshot order, using
        /// [row, level, 0] for price and [row, level, 1] for volume.
        /// </summary>
        void IBidAskSubscriber.updateBidask(BidaskSnapshot baskSnapshot)
        {

            mexh = baskSnapshot.exchange;
            msec = baskSnapshot.security;

            DataRow CustomersRow = null;
            
            int l1=-1;

            for (int j1 = 0; j1 < Win_Opt.U1.dataTable4.Rows.Count; j1++)
            {
                CustomersRow = Win_Opt.U1.dataTable4.Rows[j1];
               

                if (msec == CustomersRow[0].ToString())
                {

                    l1 = j1;
                    break;
                }
            }

            if (l1 >= 0)
            {


                // Zeroing all 50 levels first means a shorter snapshot does not leave deeper
                // levels from an earlier, longer one.
                for (int iii = 0; iii < 50; iii++)
                {
                    for (int jjj = 0; jjj < 2; jjj++)
                    {
                        Win_Opt.dBid[l1, iii, jjj] = 0; Win_Opt.dAsk[l1, iii, jjj] = 0;
                    }
                }

                msnapshot = baskSnapshot.snapshot;
                ni = 0; nj = 0;

                foreach (ITINConnection.BidAsk bkAsk in msnapshot)
                {

                    dPrice = bkAsk.price;
                    dVol = bkAsk.volume;
                    // Type 0 fills bids and type 1 fills asks; any other type is skipped.
                    nBidAsk = Convert.ToInt32(bkAsk.type);

                    if (nBidAsk == 0)//бид
                    {
                        Win_Opt.dBid[l1, ni, 0] = bkAsk.price;
                        Win_Opt.dBid[l1, ni, 1] = bkAsk.volume;
                        ni++;
                        dPrice = bkAsk.price;


                    }
                    if (nBidAsk == 1)//аск
                    {
                        Win_Opt.dAsk[l1, nj, 0] = bkAsk.price;
                        Win_Opt.dAsk[l1, nj, 1] = bkAsk.volume;
                        nj++;
                        dPrice = bkAsk.price;


                    }


                }//foreach

            }

        }
    } //public class BidAsk : 
    #endregion

    /// <summary>
    /// Quote subscriber that prices options from a smile model and writes each quote into the
    /// Win_Opt.U1 tables.
    /// </summary>
    public class post : IQuotesSubscriber
    {





        #region IQuotesSubscriber Members
        /// <summary>
        /// Values of the quote being processed. Market_pr starts as quote.yield and theor_price as
        /// quote.offer_price, and both are replaced when a smile entry matches.
        /// </summary>
        public double ask;
        public double bid;
        public double op_int;

        public double Market_pr;
        public double theor_price;
        public String name_s = null;

        public post()
        {
        }

        ~post()
        {
        }
        /// <summary>
        /// Returns a fixed handle value that does not depend on any window.
        /// </summary>
        public IntPtr GetHandle()
        {

            return (IntPtr)1638;
        }




        /// <summary>
        /// Runs the smile model only for names without "_FT", then halves the outputs when Klu is
        /// 1. It then writes the row into tables 1 or 2, 6, 11 or 12, and applies futures prices to
        /// tables 3 and 13. Any exception is reported through the alert below, and the rest of the
        /// update for that quote is dropped.
        /// </summary>
        public void QuoteUpdate(Quote quote)
        {

            try
            {


                ask = quote.ask;
                bid = quote.bid;
                op_int = quote.open_int;
                Market_pr = quote.yield;

                theor_price = quote.offer_price;
                name_s = quote.security_name;

                DataRow CustomersRow;
                bool notFound;


                if (!name_s.Contains("_FT"))
                {
                    // Indexes tVolat up to bVolat.Count, so tVolat must have at least that many
                    // entries. If several enabled entries match the ticker, the last one's result
                    // wins.
                    for (int ii = 0; ii < WinOptWnd.Win_Opt.bVolat.Count; ii++)
                    {
                        if (WinOptWnd.Win_Opt.tVolat[ii] != null && WinOptWnd.Win_Opt.tVolat[ii].start)
                        {


                            var security = SmartX.Program.DataManager.GetSymbol(name_s);



                            if (security != null && security.tiker.Contains(WinOptWnd.Win_Opt.tVolat[ii].name))
                            {
                              
                                double Xi = security.strike;
                                double F = 0;//фьючерс


                                // F is the Last price of the matching futures row in dataTable13.
                                // If no row matches, or Last is empty, F stays 0 and the log below
                                // becomes negative infinity.
                                if (WinOptWnd.Win_Opt.U1.dataTable13.Rows.Count > 0)
                                {


                                    for (int j = 0; j < WinOptWnd.Win_Opt.U1.dataTable13.Rows.Count; j++)
                                    {
                                        CustomersRow = WinOptWnd.Win_Opt.U1.dataTable13.Rows[j];

                                        var xstr = CustomersRow[1].ToString();
                                        var tiker = security.tiker;
                                        int mPos = tiker.LastIndexOf('M');
                                        // The ticker is cut at its last 'M' to get the futures
                                        // name stored in column 1; a quarterly OPT ticker, with
                                        // no 'M', at its last '_'.
                                        if (mPos < 0) mPos = tiker.LastIndexOf('_');
                                        // If the ticker has neither 'M' nor '_', mPos is -1 and
                                        // Substring throws ArgumentOutOfRangeException, which is
                                        // caught by the handler below.
                                        tiker = tiker.Substring(0, mPos);


                                        if (xstr == tiker)
                                        {
                                            // If several rows match, the last non-empty Last wins.
                                            if (CustomersRow["Last"] != null && CustomersRow["Last"].ToString() != "") F = Convert.ToDouble(CustomersRow["Last"]);
                                        }

                                    }
                                }


                                // Worked case with F 100, strike 110, samt 30, T 0.25 and betta
                                // and lambda both 1. dk = -(ln(100/110) / 30 / 0.5) * 100 =
                                // 0.6354. V = 30 * (1 + 0.6354/6 + 0.4037/24) = 33.68.
                                double samt = Convert.ToDouble(WinOptWnd.Win_Opt.tVolat[ii].samt);//Улыбка
                                String data_ex = security.maturity.ToString();//Дата экспирации опциона
                                double T = Tdays(Convert.ToDateTime(data_ex)) / 365;//Период до экпирации опциона
                                double dk = -(Math.Log(F / Xi) / samt / Math.Sqrt(T)) * 100;
                                double V = samt * (1 + (dk / 6) * Convert.ToDouble(WinOptWnd.Win_Opt.tVolat[ii].betta) + (dk * dk / 24) * Convert.ToDouble(WinOptWnd.Win_Opt.tVolat[ii].lambda));
                                // Clamps V to the entry's range. min is applied second, so if min
                                // exceeds max, V ends at min.
                                if (V > Convert.ToDouble(WinOptWnd.Win_Opt.tVolat[ii].max)) V = Convert.ToDouble(WinOptWnd.Win_Opt.tVolat[ii].max);
                                if (V < Convert.ToDouble(WinOptWnd.Win_Opt.tVolat[ii].min)) V = Convert.ToDouble(WinOptWnd.Win_Opt.tVolat[ii].min);

                                double price;

                                // Tickers containing "CA" are priced as calls. Others get a put
                                // from undiscounted put-call parity, call minus F plus strike.
                                if (security.tiker.Contains("CA"))
                                { price = RIHT(V / 100, T, Xi, F); }
                                else
                                {
                                    price = RIHT(V / 100, T, Xi, F) - F + Xi;
                                }

                                int round = 0;
                                double step = security.step;
                            
                                // Rounding digits are the decimal places of the price step (0.05
                                // gives 2); the exact comparisons below agree.
                                round = (decimal.GetBits((decimal)step)[3] >> 16) & 0xFF;
                                if (step == 0.1) round = 1;
                                if (step == 0.01) round = 2;
                                if (step == 0.001) round = 3;
                                if (step == 0.0001) round = 4;
                                if (step == 0.00001) round = 5;

                                // The model volatility, in percent, is published through
                                // Market_pr.
                                theor_price = Math.Round(price, round);
                                Market_pr = V;



                            }//if(security.tiker.Contains(WinOptWnd.Win_Opt.tVolat[ii].name))
                        }
                    }
                }
                // When Klu is 1, both published values are halved, including raw quote values when
                // no smile entry matched.
                if (WinOptWnd.Win_Opt.Klu == 1)
                {
                    Market_pr /= 2;
                    theor_price /= 2;
                }
                WinOptWnd.Win_Opt.time_creado = quote.coupon_date;
                // Pair.Update, through Lvshk, reads this quote time.
                WinOptWnd.Win_Opt.time_creado1 = quote.datetime;           // дата
                // dataTable2 is searched only when dataTable1 had no match. dataTable12 is
                // searched only when neither dataTable1 nor dataTable11 matched, because
                // dataTable2 and dataTable6 hits do not clear the flag.
                notFound = true;

                if (WinOptWnd.Win_Opt.U1.dataTable1 != null)
                {



                    for (int ik = 0; ik < WinOptWnd.Win_Opt.U1.dataTable1.Rows.Count; ik++)
                    {
                        // The lock is taken per row, so the row count is read outside it.
                        lock (WinOptWnd.Win_Opt._lockerw)
                        {

                            CustomersRow = WinOptWnd.Win_Opt.U1.dataTable1.Rows[ik];
                            // Tables 1, 2, 6, 11 and 12 share one layout: name in column 1, then
                            // bid, ask, open interest, theoretical price, volatility and step
                            // price in columns 3 to 8. Values are stored as current-culture
                            // strings.
                            if (CustomersRow[1].ToString() == name_s)
                            {
                                CustomersRow[3] = bid.ToString();
                                CustomersRow[4] = ask.ToString();
                                CustomersRow[5] = op_int.ToString();
                                CustomersRow[6] = theor_price.ToString();
                                CustomersRow[7] = Market_pr.ToString();
                                CustomersRow[8] = quote.step_price.ToString();
                                notFound = false;
                                // Tables 1 and 2 stop at the first matching row, while tables 6,
                                // 11 and 12 update every matching row.
                                break;


                            } // if(CustomersRow
                        }
                    } //for i = 0; ik 
                } // if U1.dataTable1


                if (notFound)
                {
                    if (WinOptWnd.Win_Opt.U1.dataTable2 != null)
                    {
                        for (int ik = 0; ik < WinOptWnd.Win_Opt.U1.dataTable2.Rows.Count; ik++)
                        {
                            lock (WinOptWnd.Win_Opt._locker2w)
                            {
                            
                                CustomersRow = WinOptWnd.Win_Opt.U1.dataTable2.Rows[ik];
                                if (CustomersRow[1].ToString() == name_s)
                                {
                                    CustomersRow[3] = bid.ToString();
                                    CustomersRow[4] = ask.ToString();
                                    CustomersRow[5] = op_int.ToString();
                                    CustomersRow[6] = theor_price.ToString();
                                    CustomersRow[7] = Market_pr.ToString();
                                    CustomersRow[8] = quote.step_price.ToString();
                                    break;

                                } // if(CustomersRow
                            } // lock
                        } // for i = 0; ik

                    } //  if WinOptWnd.Win_Opt.U1.dataTable2 
                }



                // dataTable3 and dataTable13 are used without a null check, so both must exist.
                // Their column 1 holds the futures name without the "_FT" suffix that the quote
                // carries.
                if (WinOptWnd.Win_Opt.U1.dataTable3.Rows.Count > 0)
                {



                    for (int ik = 0; ik < WinOptWnd.Win_Opt.U1.dataTable3.Rows.Count; ik++)
                    {
                        CustomersRow = WinOptWnd.Win_Opt.U1.dataTable3.Rows[ik];
                        var xstr = CustomersRow[1].ToString() + "_FT";
                        // No lock is taken for dataTable3, unlike dataTable13 below.
                        if (xstr == quote.security_name)
                        {
                            CustomersRow["Bid"] = quote.bid.ToString();
                            CustomersRow["Ask"] = quote.ask.ToString();
                            CustomersRow["Last"] = quote.last.ToString();
                        }
                       


                    } //for i = 0; ik 
                } // if U1.dataTable3..Rows.Count



                if (WinOptWnd.Win_Opt.U1.dataTable6 != null)
                {



                    for (int ik = 0; ik < WinOptWnd.Win_Opt.U1.dataTable6.Rows.Count; ik++)
                    {
                        CustomersRow = WinOptWnd.Win_Opt.U1.dataTable6.Rows[ik];
                        if (CustomersRow[1].ToString() == name_s)
                        {
                            CustomersRow[3] = bid.ToString();
                            CustomersRow[4] = ask.ToString();
                            CustomersRow[5] = op_int.ToString();
                            CustomersRow[6] = theor_price.ToString();
                            CustomersRow[7] = Market_pr.ToString();
                            CustomersRow[8] = quote.step_price.ToString();

                        } // if(CustomersRow

                    } // for i = 0; ik 
                } // if WinOptWnd.Win_Opt.U1.dataTable6



                if (WinOptWnd.Win_Opt.U1.dataTable11 != null)
                {



                    for (int ik = 0; ik < WinOptWnd.Win_Opt.U1.dataTable11.Rows.Count; ik++)
                    {
                        lock (WinOptWnd.Win_Opt._locker1)
                        {
                            CustomersRow = WinOptWnd.Win_Opt.U1.dataTable11.Rows[ik];
                            if (CustomersRow[1].ToString() == name_s)
                            {
                                CustomersRow[3] = bid.ToString();
                                CustomersRow[4] = ask.ToString();
                                CustomersRow[5] = op_int.ToString();
                                CustomersRow[6] = theor_price.ToString();
                                CustomersRow[7] = Market_pr.ToString();
                                CustomersRow[8] = quote.step_price.ToString();

                                notFound = false;

                            } // if(CustomersRow

                        } // lock1
                    } // for i = 0; ik 

                } // if WinOptWnd.Win_Opt.U1.dataTable11


                if (notFound)
                {
                    if (WinOptWnd.Win_Opt.U1.dataTable12 != null)
                    {

                        for (int ik = 0; ik < WinOptWnd.Win_Opt.U1.dataTable12.Rows.Count; ik++)
                        {

                            lock (WinOptWnd.Win_Opt._locker2)
                            {

                                CustomersRow = WinOptWnd.Win_Opt.U1.dataTable12.Rows[ik];
                                if (CustomersRow[1].ToString() == name_s)
                                {
                                    CustomersRow[3] = bid.ToString();
                                    CustomersRow[4] = ask.ToString();
                                    CustomersRow[5] = op_int.ToString();
                                    CustomersRow[6] = theor_price.ToString();
                                    CustomersRow[7] = Market_pr.ToString();
                                    CustomersRow[8] = quote.step_price.ToString();

                                } // if(CustomersRow
                            } // lock

                        } // for i = 0; ik 

                    } // if WinOptWnd.Win_Opt.U1.dataTable12

                }




                // This Last is the F that later option quotes on the same futures read above.
                // Until a futures quote arrives, option pricing sees an empty Last.
                if (WinOptWnd.Win_Opt.U1.dataTable13.Rows.Count > 0)
                {



                    for (int ik = 0; ik < WinOptWnd.Win_Opt.U1.dataTable13.Rows.Count; ik++)
                    {
                        lock (WinOptWnd.Win_Opt._locker13)
                        {

                            CustomersRow = WinOptWnd.Win_Opt.U1.dataTable13.Rows[ik];
                            var xstr = CustomersRow[1].ToString() + "_FT";

                            if (xstr == quote.security_name)
                            {
                                CustomersRow["Bid"] = quote.bid.ToString();
                                CustomersRow["Ask"] = quote.ask.ToString();
                                CustomersRow["Last"] = quote.last.ToString();



                            }

                        } // lock
                    } // for i = 0; ik 
                } // if U1.dataTable13..Rows.Count


            } // try
            catch (Exception e)
            {
                // name_s is assigned early, so the alert names the security of the failing quote.
                SmartX.Program.ShowAlertMessage(SmartX.Common.L.T("Ошибка обработки котировки ") + name_s + ": " + e.Message, SmartX.Controls.OutputIcon.Error, DateTime.Now.ToString());
            }


        }


        /// <summary>
        /// Standard normal cumulative distribution. It sets x = -xx/√2 and evaluates a rational
        /// approximation to erfc(|x|), using 2 - erfc for negative x, and halves the result. For xx
        /// = 0 the fraction is 224.1828/224.1828 = 1, so it returns 0.5. When |x| is at least 6.5
        /// it returns the limits 1 for large positive xx and 0 for large negative xx.
        /// </summary>
        double NORMCUM(double xx)

        {
            double a = -0.7071067;
            double x = a * xx;
            double z = Math.Abs(x);
            double y = 0;
            double NORMCUM;
            if ((z >= 6.5))
            {
                if (x < 0) NORMCUM = 1;
                else NORMCUM = 0;
                return NORMCUM;

            }


            else

            {

                y = Math.Exp(-z * z) *
                  ((((((z * 0.56419 + 6.802899) * z + 38.71143) * z + 131.1266) * z + 278.5978) * z + 355.969) * z + 224.1828) /
                     (((((((z + 12.05784) * z + 69.11384) * z + 238.4503) * z + 527.5538) * z + 741.5214) * z + 608.9322) * z + 224.1828);
                NORMCUM = y;
                if (x < 0) NORMCUM = 2 - y;
                return 0.5 * NORMCUM;

            }//else
        }//NORMCUM


        /// <summary>
        /// Undiscounted Black-76 call delta N(d1) on futures price F and strike E. A zero strike
        /// returns 0.
        /// </summary>
        private double DELTA_APR(double Sigma, double T, double E, double F)

        {

            if (E != 0)
            {

                double d1;
                double k;

                double DELTA;

                k = Math.Log(F / E);
                d1 = (k + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));

                DELTA = NORMCUM(d1);

                return DELTA;

            }

            else
            {
                return 0;
            }
        }//DELTA_APR


        /// <summary>
        /// Undiscounted futures vega F·φ(d1)·√T per unit of sigma, with 6.283 as 2π. A zero strike
        /// returns 0.
        /// </summary>
        private double VEGA_APR(double Sigma, double T, double E, double F)

        {

            if (E != 0)
            {

                double d1;
                double k;

                double VEGA;


                k = Math.Log(F / E);
                d1 = (k + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));


                VEGA = F * Math.Exp(-(d1 * d1) / 2) * Math.Sqrt(T / 6.283);


                return VEGA;

            }

            else
            {
                return 0;
            }
        }//VEGA_APR


        /// <summary>
        /// Undiscounted Black-76 call price F·N(d1) − E·N(d2); a zero strike returns 0. When T is 0
        /// the denominators are 0, so d1 and d2 become infinite for F different from E. NORMCUM
        /// then returns its limits, and the price becomes max(F − E, 0).
        /// </summary>
        private double RIHT(double Sigma, double T, double E, double F)

        {

            if (E != 0)
            {

                double d1, d2;
                double k;

                k = Math.Log(F / E);
                d1 = (k + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
                d2 = (k - 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));

                return F * NORMCUM(d1) - E * NORMCUM(d2);//Theoretical call option price Theoretical (fair) put option price

            }

            else
            {
                return 0;
            }
        }//RIHT

        /// <summary>
        /// Finite-difference call delta: the change in RIHT when F rises by one price unit.
        /// </summary>
        private double DELTAC(double Sigma, double T, double E, double F)

        {


            double DELTAC;
            DELTAC = RIHT(Sigma, T, E, F + 1) - RIHT(Sigma, T, E, F);

            return DELTAC;


        }


        /// <summary>
        /// Put delta from the same difference minus 1, by put-call parity.
        /// </summary>
        private double DELTAP(double Sigma, double T, double E, double F)

        {

            double DELTAP;
            DELTAP = RIHT(Sigma, T, E, F + 1) - RIHT(Sigma, T, E, F) - 1;

            return DELTAP;



        }
        /// <summary>
        /// Days from now until DB as a fraction: days, hours/24, minutes/1440 and seconds/86400,
        /// plus the fixed 0.7916666666666666; milliseconds are dropped. For DB 10 days 12 hours
        /// ahead this gives 10 + 0.5 + 0.79167 = 11.29167. Zero or negative results return 0.
        /// </summary>
        private double Tdays(DateTime DB)
        {
            DateTime DBD = DateTime.Now;
            double td;
            TimeSpan ddT = DB - DBD;
            td = Convert.ToDouble(ddT.Days) + Convert.ToDouble(ddT.Hours) / 24 + Convert.ToDouble(ddT.Minutes) / 1440 + Convert.ToDouble(ddT.Seconds) / 86400 + 0.7916666666666666;
            if (td > 0)
            {
                return td;
            }
            else
            {
                return 0;
            }

        }

        #endregion

    }

}
