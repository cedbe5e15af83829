/*
 * Handles incoming market quotes: each quote's prices, open interest and volatility are copied
 * into public fields. When t2.start is set and the instrument's ticker contains t2.name, the
 * volatility and theoretical price are replaced with values from a parametric smile. The smile
 * volatility is priced with an undiscounted Black formula (RIHT over the NORMCUM approximation),
 * as a call when the ticker contains "CA" and otherwise as a put through parity, then rounded to
 * the price step's decimals. The results are written as strings into matching rows of shared
 * DataTables on Randomizer11.U1, matched on column 1 by name, or by name plus "_FT" for the
 * futures tables. Within each pair of tables the second is filled only when no earlier table
 * matched, which one flag tracks, and some table updates hold one of Randomizer11's lock objects.
 */
using System;
using System.Data;
using System.Linq;
using ITINMatrixConnector;
using ITINDataModel;
using SmartX;
namespace RandomizerN11
{
    /// <summary>
    /// The public fields describe only the most recently handled quote, because every QuoteUpdate
    /// call overwrites them.
    /// </summary>
    public  class post : IQuotesSubscriber
    {
         
       
        public double  ask;
        public double bid;
        public double op_int;
        public double volat;
        public double theor_price;
        public double volat_BRG;
        public string name_s;
        public string last_name;
        public post()
        {
          
        }
  
        ~post()
        {
           
        }
        public IntPtr GetHandle()
        {
            // Returns the same fixed handle value on every call, whatever the instance.
            return new IntPtr(1638);
        }

        public void QuoteUpdate(ITINConnection.Quote quote)
        {
        	// A smile that can't be applied (a value that doesn't parse) is reported and the quote
        	// keeps its own price and volatility; any other exception is reported and ends processing.
        	try{
            ask = quote.ask;
            bid  = quote.bid;
            op_int = quote.open_int;
            volat = quote.yield;
          
            // volat_BRG keeps the quote's own yield. volat may later be replaced by the smile
            // value or zeroed, but volat_Birg is filled from volat_BRG.
            volat_BRG = volat;
            theor_price = quote.offer_price;
            name_s = quote.security_name;
            
            

            // The smile is applied only while t2.start is true and only to names without the "_FT"
            // suffix, which the futures tables below use for matching.
            if (Randomizer11.t2.start == true && name_s.Contains("_FT")==false)
            {
                ITINConnection.Security oSymbol = SmartX.Program.DataManager.GetSymbol(name_s);
                
                // A null symbol, or a ticker that does not contain t2.name, leaves the quote's own
                // price and volatility in place.
                if (oSymbol != null && oSymbol.tiker.Contains(Randomizer11.t2.name)) 
                {
                   
                     double T;
                     double S;
                     double s1;
                     double s2;
                     double E;
                     double F;
                     string mat;
                     int p;
                     double price;

                    try
                    {

                    E = oSymbol.strike;
                    // The underlying price F is parsed from the control's text on every quote, so
                    // an empty or non-numeric entry throws into the catch below.
                    F = Convert.ToDouble(Randomizer11.U1.nCommand7.Properties.Text);
                    S = Convert.ToDouble(Randomizer11.t2.samt);
                    mat=oSymbol.maturity.ToString();
                  
                    // T is in years. Tdays counts from DateTime.Now and never returns less than
                    // zero.
                    T = Tdays(Convert.ToDateTime(mat))/365;
                    // Example: with F=100, E=110, S=30 and T=0.25, ln(100/110) is about -0.0953,
                    // so s2 = 0.0953/30/0.5*100, about 0.635.
                    s2 = -Math.Log(F / E) / S / Math.Sqrt(T)*100 ;

                   // The smile is quadratic in s2. Continuing the example with betta=1 and
                   // lambda=0, s1 = 30*(1+0.635/6), about 33.2, in the same percent units as S.
                   s1=S * (1 + s2 / 6 * Convert.ToDouble(Randomizer11.t2.betta) + s2 * s2 / 24.0 * Convert.ToDouble(Randomizer11.t2.lambda));
                   
                    // s1 is held inside [min, max]. Both bounds are parsed again from strings on
                    // every quote, so a malformed entry throws into the catch below.
                    if (s1 > Convert.ToDouble(Randomizer11.t2.max)) s1 = Convert.ToDouble(Randomizer11.t2.max);
                    if (s1 < Convert.ToDouble(Randomizer11.t2.min)) s1 = Convert.ToDouble(Randomizer11.t2.min);
                   

                    // s1 is in percent, so it is divided by 100 before pricing. The call price
                    // from RIHT minus F plus E gives the matching put by undiscounted parity.
                    if (oSymbol.tiker.Contains("CA"))
                       price = RIHT(s1/100, T, E, F); else price = RIHT(s1/100, T, E, F) - F+E;

                    // The ifs run from smallest to largest step, so the last one that holds
                    // decides. A step of 0.05 passes the 0.01 test but not the 0.1 test, giving 2
                    // decimals, and a step below 0.000001 leaves p at 0.
                    p = 0;
                    double step = oSymbol.step;
                    if (step >= 0.000001) p = 6;
                    if (step >= 0.00001) p = 5;
                    if (step >= 0.0001) p = 4;
                    if (step >= 0.001) p = 3;
                    if (step >= 0.01) p = 2;
                    if (step >= 0.1) p = 1;
                    if (step >= 1.0) p = 0;
                    


                    theor_price = Math.Round(price, p);
                    volat = s1 ;
                    }
                    catch (Exception e)
                    {
                        SmartX.Program.ShowAlertMessage(SmartX.Common.L.T("Ошибка расчёта своей IV для ") + name_s + ": " + e.Message, SmartX.Controls.OutputIcon.Error, DateTime.Now.ToString());
                    }
                    
                   
                }
            }
           




            

            // When Klu is 1, volatility and theoretical price are written out as 0, whether or not
            // the smile was applied.
            if (Randomizer11.Klu == 1)
            {
                volat = 0;
                theor_price = 0;
            }

          

           

            // These static fields are overwritten by every quote, so they hold the dates of the
            // last quote handled.
            Randomizer11.time_creado = quote.coupon_date;
            Randomizer11.time_creado1 = quote.datetime; 


           
            // f stays true until a row matches in VdataTable1, dataTable11 or dataTable14. Once it
            // is false it stays false, so VdataTable2, dataTable12 and dataTable15 are filled only
            // when none of those earlier tables matched.
            bool f = true;

            if (Randomizer11.U1.VdataTable1 != null)
            {
                {

                    // Rows are updated only when the view table has the same row count as
                    // dataTable1, because the loop runs over dataTable1's count but indexes
                    // VdataTable1. The lock is taken and released once for each row.
                    if (Randomizer11.U1.dataTable1.Rows.Count == Randomizer11.U1.VdataTable1.Rows.Count)
                        for (int inx = 0; inx < Randomizer11.U1.dataTable1.Rows.Count; inx++)
                        {
                            lock (Randomizer11._locker1)
                            {
                                if (Randomizer11.U1.VdataTable1.Rows[inx][1].ToString() == name_s)
                                {
                                    Randomizer11.U1.VdataTable1.Rows[inx][3] = bid.ToString();               //BidPrice        
                                    Randomizer11.U1.VdataTable1.Rows[inx][4] = ask.ToString();               //OfferPrice
                                    Randomizer11.U1.VdataTable1.Rows[inx][5] = op_int.ToString();                //Open interest
                                    Randomizer11.U1.VdataTable1.Rows[inx][6] = theor_price.ToString();
                                   
                                    Randomizer11.U1.VdataTable1.Rows[inx][7] = volat.ToString(); ;
                                    Randomizer11.U1.VdataTable1.Rows[inx][8] = quote.step_price.ToString();                //Step Price   
                                    Randomizer11.U1.VdataTable1.Rows[inx][13] = quote.bid_volume.ToString();     //BidVolume
                                    Randomizer11.U1.VdataTable1.Rows[inx][14] = quote.ask_volume.ToString();

                                    // The exchange volatility is stored in volat_Birg at the
                                    // matched row's position.
                                    Randomizer11.volat_Birg[inx] = volat_BRG;


                                    f = false;

                                 }
                            }
                        }

                }
               
            }
             // VdataTable2 is reached only when VdataTable1 had no row with this name. It is
             // filled in the same layout under its own lock.
             if (f == true) 
             {
                 //Это опционы
                 if (Randomizer11.U1.VdataTable2 != null)
                 {

                     if (Randomizer11.U1.dataTable2.Rows.Count == Randomizer11.U1.VdataTable2.Rows.Count)
                         for (int inx = 0; inx < Randomizer11.U1.dataTable2.Rows.Count; inx++)
                         {
                             lock (Randomizer11._locker2)
                             {
                                 if (Randomizer11.U1.VdataTable2.Rows[inx][1].ToString() == name_s)
                                 {
                                     Randomizer11.U1.VdataTable2.Rows[inx][3] = bid.ToString();               //BidPrice        
                                     Randomizer11.U1.VdataTable2.Rows[inx][4] = ask.ToString();               //OfferPrice
                                     Randomizer11.U1.VdataTable2.Rows[inx][5] = op_int.ToString();                //Open interest
                                     Randomizer11.U1.VdataTable2.Rows[inx][6] = theor_price.ToString();
                                     Randomizer11.U1.VdataTable2.Rows[inx][7] = volat.ToString(); ;
                                     Randomizer11.U1.VdataTable2.Rows[inx][8] = quote.step_price.ToString();                //Step Price   
                                     Randomizer11.U1.VdataTable2.Rows[inx][13] = quote.bid_volume.ToString();     //BidVolume
                                     Randomizer11.U1.VdataTable2.Rows[inx][14] = quote.ask_volume.ToString();

                                     Randomizer11.volat_Birg[inx] = volat_BRG;

                                 }
                             }
                         }

                 }
            }

             // Это фьючерсы , для спреда

            if (Randomizer11.U1.dataTable3.Rows.Count > 0)
            {


                for (int inx = 0; inx < Randomizer11.U1.dataTable3.Rows.Count; inx++)
                {
                    // Futures rows match on column 1 plus "_FT" and take bid, ask and last
                    // straight from the quote, regardless of the smile, Klu or f.
                    String str = Randomizer11.U1.dataTable3.Rows[inx][1].ToString() + "_FT";
                    if (str == quote.security_name)
                    {

                        Randomizer11.U1.dataTable3.Rows[inx]["Bid"] = quote.bid.ToString();
                        Randomizer11.U1.dataTable3.Rows[inx]["Ask"] = quote.ask.ToString();
                        Randomizer11.U1.dataTable3.Rows[inx]["Last"] = quote.last.ToString();

                    }
                   

                }

            }


            //Валютные опционы

            if (Randomizer11.U1.dataTable6 != null)
           {
          
              // dataTable6 is searched without a lock and does not change f, so it is updated for
              // every matching row whatever matched before.
              for (int inx = 0; inx < Randomizer11.U1.dataTable6.Rows.Count; inx++)
               {
             
                System.Data.DataRow dr1 = Randomizer11.U1.dataTable6.Rows[inx];
                 
                 if (dr1[1].ToString() == name_s)
                 {
                    dr1[3] = bid.ToString();               //BidPrice        
                    dr1[4] = ask.ToString();               //OfferPrice
                    dr1[5] = op_int.ToString();                //Open interest
                    dr1[6] = theor_price.ToString();
                    dr1[7] = volat.ToString(); ;
                    dr1[8] = quote.step_price.ToString();                //Step Price
                  }
               }
           }


            //Это стаканы
            if (Randomizer11.U1.dataTable11 != null)
            {

                for (int inx = 0; inx < Randomizer11.U1.dataTable11.Rows.Count; inx++)
                {
                    // The lock is held for one row at a time, not for the whole loop.
                    lock (Randomizer11._locker11)
                    {
                        System.Data.DataRow dr1 = Randomizer11.U1.dataTable11.Rows[inx];

                        if (dr1[1].ToString() == name_s)
                        {
                            dr1[3] = bid.ToString();               //BidPrice        
                            dr1[4] = ask.ToString();               //OfferPrice
                            dr1[5] = op_int.ToString();                //Open interest
                            dr1[6] = theor_price.ToString();
                            dr1[7] = volat.ToString(); ;
                            dr1[8] = quote.step_price.ToString();                //Step Price

                            f = false;
                        }
                    }
                }
            }
            // dataTable12 is filled only when no row matched in VdataTable1 or dataTable11.
            if (f == true) {
                //опционы
                if (Randomizer11.U1.dataTable12 != null)
                {

                    for (int inx = 0; inx < Randomizer11.U1.dataTable12.Rows.Count; inx++)
                    {
                        lock (Randomizer11._locker12)
                        {
                            System.Data.DataRow dr1 = Randomizer11.U1.dataTable12.Rows[inx];

                            if (dr1[1].ToString() == name_s)
                            {
                                dr1[3] = bid.ToString();               //BidPrice        
                                dr1[4] = ask.ToString();               //OfferPrice
                                dr1[5] = op_int.ToString();                //Open interest
                                dr1[6] = theor_price.ToString();
                                dr1[7] = volat.ToString(); ;
                                dr1[8] = quote.step_price.ToString();                //Step Price
                                
                            }
                        }
                    }
                }
            }



            if (Randomizer11.U1.dataTable13.Rows.Count > 0)
            {
                // Unlike the tables above, this lock is held for the whole loop over dataTable13.
                lock (Randomizer11._locker13)
                {

                    for (int inx = 0; inx < Randomizer11.U1.dataTable13.Rows.Count; inx++)
                    {
                        DataRow dr = Randomizer11.U1.dataTable13.Rows[inx];
                        String str = dr[1].ToString() + "_FT";
                        // last_name only keeps the last quote name seen; it does not affect the match.
                        last_name = quote.security_name;
                        if (str == quote.security_name)
                        {

                            dr["Bid"] = quote.bid.ToString();
                            dr["Ask"] = quote.ask.ToString();
                            dr["Last"] = quote.last.ToString();

                        }


                    }
                }

            }

            //Это валютные Втс



            if (Randomizer11.U1.dataTable14 != null)
            {

                // dataTable14 is updated without a lock, and any match clears f so that
                // dataTable15 is skipped.
                for (int inx = 0; inx < Randomizer11.U1.dataTable14.Rows.Count; inx++)
                {
                    System.Data.DataRow dr1 = Randomizer11.U1.dataTable14.Rows[inx];
                   

                    if (dr1[1].ToString() == name_s)
                    {
                        dr1[3] = bid.ToString();               //BidPrice        
                        dr1[4] = ask.ToString();               //OfferPrice
                        dr1[5] = op_int.ToString();                //Open interest
                        dr1[6] = theor_price.ToString();
                        dr1[7] = volat.ToString(); ;
                        dr1[8] = quote.step_price.ToString();                //Step Price
                        f = false;

                        


                    }
                }
            }
            if (f == true) {


                if (Randomizer11.U1.dataTable15 != null)
                {

                    for (int inx = 0; inx < Randomizer11.U1.dataTable15.Rows.Count; inx++)
                    {
                        System.Data.DataRow dr1 = Randomizer11.U1.dataTable15.Rows[inx];

                        if (dr1[1].ToString() == name_s)
                        {
                            dr1[3] = bid.ToString();               //BidPrice        
                            dr1[4] = ask.ToString();               //OfferPrice
                            dr1[5] = op_int.ToString();                //Open interest
                            dr1[6] = theor_price.ToString();
                            dr1[7] = volat.ToString(); ;
                            dr1[8] = quote.step_price.ToString();                //Step Price

                           


                        }
                    }
                }
            }




            //Скрипт втс фьючерсов валютных


            if (Randomizer11.U1.dataTable16.Rows.Count > 0)
            {


                // Same name-plus-"_FT" matching as dataTable13, but without a lock.
                for (int inx = 0; inx < Randomizer11.U1.dataTable16.Rows.Count; inx++)
                {
                    DataRow dr = Randomizer11.U1.dataTable16.Rows[inx];
                    String str = dr[1].ToString() + "_FT";
                    last_name = quote.security_name;
                    if (str == quote.security_name)
                    {

                        dr["Bid"] = quote.bid.ToString();
                        dr["Ask"] = quote.ask.ToString();
                        dr["Last"] = quote.last.ToString();

                    }


                }

            }



        }
        catch (Exception e)
        {
            // Fields and rows already updated before the exception keep their new values; the rest
            // of this quote's updates are skipped.
            SmartX.Program.ShowAlertMessage(SmartX.Common.L.T("Ошибка обработки котировки ") + name_s + ": " + e.Message, SmartX.Controls.OutputIcon.Error, DateTime.Now.ToString());
        }
        
        }

        /// <summary>
        /// Returns the days from now until DB, with hours, minutes and seconds as fractions plus a
        /// fixed 0.7916666 offset, and 0 when the total is not positive. Example: 2 days 12 hours
        /// ahead gives 2 + 0.5 + 0.79167, about 3.29.
        /// </summary>
        public double Tdays(DateTime DB)            //Приведение дат
        {
            DateTime Dnow = DateTime.Now;
            TimeSpan TS = DB - Dnow;
            double T = Convert.ToDouble(TS.Days) + Convert.ToDouble(TS.Hours) / 24.0 + Convert.ToDouble(TS.Minutes) / 1440.0 + Convert.ToDouble(TS.Seconds) / 86400.0 + 0.7916666666666666;
            if (T > 0) 
            return T;
            else return 0;
        }
        /// <summary>
        /// Computes the undiscounted Black vega F·φ(d1)·√T, with the normal density written as
        /// exp(-d1²/2)/√(2π). 6.283 stands in for 2π, so dividing T by it inside the root gives
        /// √T/√(2π). Returns 0 when the strike is 0.
        /// </summary>
        private double VEGA_APR(double Sigma, double T, double E, double F)            //Метод оценки в опционах
        {
            if (E != 0) 
            {
                double d1;
                double LnE_F = Math.Log(F / E);
                d1 = (LnE_F + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
                double VEGA_APR = F * Math.Exp(-d1 * d1 / 2) * Math.Sqrt(T / 6.283);
                return VEGA_APR;
            }
            else return 0;
        
        }



        /// <summary>
        /// Returns N(d1), the undiscounted call delta, using the same d1 as RIHT, and 0 when the
        /// strike is 0.
        /// </summary>
        private double DELTA_APR(double Sigma, double T, double E, double F)              //Метод оценки в дельте
        {
            if (E != 0)
            {
                double d1;
                double LnE_F = Math.Log(F / E);
                d1 = (LnE_F + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
                double DELTA_APR = NORMCUM(d1);
                return DELTA_APR;
            }
            else return 0;
        }


        /// <summary>
        /// Undiscounted Black call price F·N(d1) − E·N(d2), where d1 and d2 differ by σ√T. A zero
        /// strike returns 0 instead of taking the log of an infinite ratio. QuoteUpdate derives the
        /// put from this price.
        /// </summary>
        public double RIHT(double Sigma, double T, double E, double F)                //Метод оценки в BS
        {
            if (E != 0)
            {
                double d1, d2;
                double LnE_F = Math.Log(F / E);
                d1 = (LnE_F + 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
                d2 = (LnE_F - 0.5 * Sigma * Sigma * T) / (Sigma * Math.Sqrt(T));
                return F * NORMCUM(d1) - E * NORMCUM(d2);
            }
            else { return 0; }
        }

        /// <summary>
        /// Approximates the standard normal CDF via Φ(x) = erfc(-x/√2)/2, with c1 as -1/√2. Beyond
        /// |g1| = 6.5 the result is saturated to exactly 1 or 0.
        /// </summary>
        private double NORMCUM(double xx)            //Метод расчета нормального распределения
        {
            double c1 = -.7071067;
            double g1 = c1 * xx;
            double g2 = Math.Abs(g1);
            double g4 = 0;
            if (g2 >= 6.5)
            {
                if (g1 < 0)
                { return 1; }
                else { return 0; }
            }
            else
            {
                // g4 approximates erfc(g2) as exp(-g2²) times a ratio of polynomials. For xx=0
                // both polynomials equal 224.1828, so g4=1 and the method returns 0.5. A negative
                // g1 (positive xx) uses the reflection 2−g4 to get the upper half.
                g4 = Math.Exp(-g2 * g2) * ((((((g2 * .56419 + 6.802899) * g2 + 38.71143) * g2 + 131.1266) * g2 + 278.5978) * g2 + 355.969) * g2 + 224.1828) / (((((((g2 + 12.05784) * g2 + 69.11384) * g2 + 238.4503) * g2 + 527.5538) * g2 + 741.5214) * g2 + 608.9322) * g2 + 224.1828);
                double g5 = g4;
                if (g1 < 0) { g5 = 2 - g4; }
                return .5 * g5;
            }


        }
    }
}
