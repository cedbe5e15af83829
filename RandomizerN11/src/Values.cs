/*
 * Holds the row objects of an option board and the helpers that format their numbers. Pair.Update
 * reads call data from row nRow of VdataTable1 and put data from the same row of VdataTable2,
 * recomputes a missing theoretical price from the volatility and writes it back into the table. It
 * then derives intrinsic and time values from the futures price F and sets alternating row
 * colours. The Zn helpers pad decimal strings with trailing zeros, using the current culture's
 * separator and widths kept in static fields on Randomizer11, which they also update. Volat and
 * smile are plain string property holders with no logic.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace RandomizerN11
{
    public sealed class Volat
    {
        public bool start { get; set; }
        public string name { get; set; }     
        public string betta { get; set; }
        public string lambda { get; set; }
        public string samt { get; set; }
        public string max { get; set; }
        public string min { get; set; }
        public Volat() { }
    }
    public sealed class smile
    {
        public string p1 { get; set; }
        public string p2 { get; set; }
        public string p3 { get; set; }
        public string p4 { get; set; }
        public string p5 { get; set; }
        public string p6 { get; set; }
        public string p7 { get; set; }
        public string p8 { get; set; }
        public string p9 { get; set; }
        public string p10 { get; set; }

        public string p11 { get; set; }
        public string p12 { get; set; }
        public string p13 { get; set; }
        public string p14 { get; set; }
        public string p15 { get; set; }
        public smile() { }
       
    }
    /// <summary>
    /// Display fields are strings already formatted for the grid; each is only overwritten when its
    /// source cell is non-empty, so an empty cell leaves the value from the previous Update.
    /// </summary>
    public class Pair
    {        
        public double Curent { get; set; }
        public double Prev { get; set; }
        public string Bid_Call { get; set; }
        public string Ask_Call { get; set; }
        public string Bid_Put { get; set; }
        public string Ask_Put { get; set; }
        public string Strike { get; set; }
        public string CALL_OI { get; set; }
        public string PUT_OI { get; set; }
        public string Teor_Call { get; set; }        
        public string Teor_Put { get; set; }
        public string In_Call { get; set; }
        public string In_Put { get; set; }
        public string Tm_Call { get; set; }
        public string Tm_Put { get; set; }
        public string Volat { get; set; }
        public Color Call_Color { get; set; }
        public Color Put_Color { get; set; }
        public Color Strike_Color { get; set; }
        public string Delta_Call { get; set; }
        public string Delta_Put { get; set; }
        public string Gamma_Call { get; set; }
        public string Gamma_Put { get; set; }
        public string Teta_Call { get; set; }
        public string Teta_Put { get; set; }
        public string Vega_Call { get; set; }
        public string Vega_Put { get; set; }
        

        /// <summary>
        /// Returns White for every item; the instance overload forwards here.
        /// </summary>
        public static Color GetColor(Pair item)
        {
            return Color.White;
        }
        public Color GetColor()
        {
            return GetColor(this);
        }

        /// <summary>
        /// Read once per instance at creation, so the Zn helpers count fraction digits with the
        /// culture in effect then, while Convert calls in Update parse and print with the current
        /// culture.
        /// </summary>
        string sep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        /// <summary>
        /// Pads a volatility string to two fraction digits: with a comma separator 12,5 becomes
        /// 12,50 and 12 becomes 12,00. At most one digit is appended to a fraction, so text ending
        /// in the separator gets a single 0, and empty or two-digit text is returned as is.
        /// </summary>
        private string ZnVolat(string S) 
        {
            int L = S.Length;
            int p = S.LastIndexOf(sep);
            if ((S.Contains(sep)) && ((L - p - 1) < 2)) 
            {  
                return S += "0";
            }
            else if ((S != "") && (!S.Contains(sep))) return (S + sep + "00");
            else return S;
        }

        /// <summary>
        /// Pads a strike to the widest fraction length seen so far across all strikes; that width
        /// is kept in Randomizer11.Max_DigitStrikeFormat and is only ever raised here.
        /// </summary>
        private string ZnStrike(string S) 
        {
            int L = S.Length;
            int p = S.LastIndexOf(sep);
            // E.g. with width 0, the strike 62,5 raises the width to 1, and a later 63 then
            // becomes 63,0; strikes formatted before a wider one arrived keep their shorter form
            // until they are formatted again.
            if (p > -1) if ((L - p - 1) > Randomizer11.Max_DigitStrikeFormat) Randomizer11.Max_DigitStrikeFormat = L - p - 1;
            if ((S.Contains(sep)) && ((L - p - 1) < Randomizer11.Max_DigitStrikeFormat)) 
            {
                for (int i = (L - p - 1); i < Randomizer11.Max_DigitStrikeFormat; i++) S += "0";
                return S;
            }
            else if ((S != "") && (!S.Contains(sep))) 
            {
                if (Randomizer11.Max_DigitStrikeFormat > 0) S += sep;                                
                for (int i = 0; i < Randomizer11.Max_DigitStrikeFormat; i++) S += "0";
                return S;
            }
            else return S;
        }

        /// <summary>
        /// Pads a price to as many fraction digits as Randomizer11.Step_Format has once rounded to
        /// 6 places, and stores that count in Randomizer11.Max_DigitValueFormat on every call
        /// except for "0", which is returned unchanged.
        /// </summary>
        private string ZnRabValue(string S)
        {
            if (S != "0") 
            {
                int L = S.Length;
                int p = S.LastIndexOf(sep);
                string Step = Math.Round(Randomizer11.Step_Format,6).ToString(); //Значение шага в строковом формате
                int L1 = Step.Length;
                int p2 = Step.LastIndexOf(sep);
                // A step of 0,05 gives text of length 4 with the separator at 1, so the width is 2
                // and 3,5 becomes 3,50; if the step text has no separator, LastIndexOf returns -1
                // and the width is the whole length, e.g. 10 gives 2.
                Randomizer11.Max_DigitValueFormat = L1 - p2 - 1;
                if ((S.Contains(sep)) && ((L - p - 1) < Randomizer11.Max_DigitValueFormat)) //если в значении дробная часть есть
                {
                    for (int i = (L - p - 1); i < Randomizer11.Max_DigitValueFormat; i++) S += "0";
                    return S;
                }
                else if ((S != "") && (!S.Contains(sep))) //если в значении дробной части нет
                {
                    S += sep;
                    for (int i = 0; i < Randomizer11.Max_DigitValueFormat; i++) S += "0";
                    return S;
                }
            }
            // Also reached for empty text and for fractions at or beyond the width, which are
            // neither rounded nor cut.
            return S;
        }
   
       

        /// <summary>
        /// Sets Randomizer11.Klu to 0 and returns 0 in every case; Update calls it after every run,
        /// even when the body threw.
        /// </summary>
        double Lvshk()
        {
            double res = 0;

            Randomizer11.Klu = (int)res; return res;

        }
        /// <summary>
        /// nRow picks the row in both tables, F is the futures price used for intrinsic values, and
        /// tableIndex drives colouring, with a negative value leaving the colours unchanged. Any
        /// exception inside is swallowed, so a bad cell stops filling at that point and the
        /// remaining fields keep their previous values.
        /// </summary>
        public void Update(int nRow, double F, int tableIndex)
        {
            try
            {
                // The row must exist in dataTable1 and dataTable2 and not exceed nRowMax,
                // otherwise every text field is cleared; the data itself is read from VdataTable1
                // and VdataTable2.
                if ((nRow < Randomizer11.U1.dataTable1.Rows.Count) && (nRow < Randomizer11.U1.dataTable2.Rows.Count) && (nRow <= Randomizer11.nRowMax))
                {
                    System.Data.DataRow row1 = Randomizer11.U1.VdataTable1.Rows[nRow];
                    System.Data.DataRow row2 = Randomizer11.U1.VdataTable2.Rows[nRow];                    

                    // An empty strike, or one above Randomizer11.Max_Strike, skips all filling
                    // without clearing, so the fields keep the values from the previous Update.
                    if ((row1[2].ToString() != "") && (Convert.ToDouble(row1[2]) <= Randomizer11.Max_Strike))
                    {

                        // заполняем таблицу 
                        if (row1[2].ToString() != "")
                        {
                            Strike = row1[2].ToString();
                            // Fraction padding is applied only for steps below 1; for whole steps
                            // the cell text is shown as it is.
                            if (Randomizer11.Step_Format < 1) Strike = ZnStrike(Strike);
                        }
                        if (row1[3].ToString() != "")
                        {
                            Bid_Call = row1[3].ToString();
                            if (Randomizer11.Step_Format < 1) Bid_Call = ZnRabValue(Bid_Call);
                        }
                        if (row1[4].ToString() != "")
                        {
                            Ask_Call = row1[4].ToString();
                            if (Randomizer11.Step_Format < 1) Ask_Call = ZnRabValue(Ask_Call);
                        }
                        if (row1[5].ToString() != "")
                        {
                            CALL_OI = row1[5].ToString();
                        }

                        if (((row1[6].ToString() == "0") && (row1[7].ToString() != "")) || ((row1[6].ToString() == "") && (row1[7].ToString() != "")))
                        {
                            // если теор. цена Call нулевая или пустая, а волатильность есть - пересчитаем теор. цену
                            try
                            {
                                ITINConnection.Security sec;
                                // The futures price here comes from the form's text box, not from
                                // F, and must parse with the current culture or the catch leaves
                                // row1[6] unchanged.
                                double fut = Convert.ToDouble(Randomizer11.U1.nCommand7.Properties.Text); // цена фьча в форме 
                                double vykup = Convert.ToDouble(row1[2].ToString()); // цена выкупа из колонки Call              
                                if (vykup < fut)//если цена выкупа меньше цены фьюча то страйк это Call, иначе – страйк Put
                                {
                                    sec = SmartX.Program.DataManager.GetSymbol(row1[1].ToString());// получаем код инструмента
                                    string mat = sec.maturity.ToString(); // дата экспирации
                                    // Tdays divided by 365 turns days into years, and the
                                    // volatility in column 7 is a percentage, so 25 becomes 0,25.
                                    double time = Randomizer11.r1.Tdays(Convert.ToDateTime(mat))/365; //число дней до экспирации
                                    double v = (Convert.ToDouble(row1[7].ToString())) / 100; //волатильность                                
                                    // The rounded result is written back into the table cell, so
                                    // the next Update finds a value and skips the recompute unless
                                    // it rounded to 0.
                                    row1[6] = Math.Round(Randomizer11.r1.RIHT(v, time, vykup, (fut)),0);//в колонку Модельная записать вычисленное значение                                
                                }
                            }
                            catch
                            {
                            }
                        }

                        if (row1[6].ToString() != "")
                        {
                            Teor_Call = row1[6].ToString();
                            if (Randomizer11.Step_Format < 1) Teor_Call = ZnRabValue(Teor_Call);
                        }
                        if (row1[7].ToString() != "")
                        {
                            // Truncates the volatility to two decimals before padding: 23,4567
                            // becomes 23,45, while 23 becomes 23,00.
                            Volat = Convert.ToString((Math.Floor(Convert.ToDouble(row1[7]) * 100)) / 100);
                            Volat = ZnVolat(Volat); 
                        }
                        if (row2[3].ToString() != "")
                        {
                            Bid_Put = row2[3].ToString();
                            if (Randomizer11.Step_Format < 1) Bid_Put = ZnRabValue(Bid_Put);
                        }
                        if (row2[4].ToString() != "")
                        {
                            Ask_Put = row2[4].ToString();
                            if (Randomizer11.Step_Format < 1) Ask_Put = ZnRabValue(Ask_Put);
                        }
                        if (row2[5].ToString() != "")
                        {
                            PUT_OI = row2[5].ToString();
                        }
                        // The put test, like the calculation itself, uses the volatility of row1[7].
                        if (((row2[6].ToString() == "0") && (row1[7].ToString() != "")) || ((row2[6].ToString() == "") && (row1[7].ToString() != "")))
                        {
                            // если теор. цена Put нулевая или пустая, а волатильность есть - пересчитаем теор. цену
                            try
                            {
                                double fut = Convert.ToDouble(Randomizer11.U1.nCommand7.Properties.Text); // цена фьча в форме 
                                double vykup = Convert.ToDouble(row1[2].ToString()); // цена выкупа из колонки Call              
                                // Mirrors the call case: only a strike above the futures price is
                                // recomputed, so at a strike equal to the futures price neither
                                // side is filled.
                                if (vykup > fut)//если цена выкупа меньше цены фьюча то страйк это Call, иначе – страйк Put
                                {
                                    ITINConnection.Security sec = SmartX.Program.DataManager.GetSymbol(row1[1].ToString());// получаем код инструмента
                                    string mat = sec.maturity.ToString(); // дата экспирации
                                    double time = Randomizer11.r1.Tdays(Convert.ToDateTime(mat))/365; //число дней до экспирации
                                    double v = (Convert.ToDouble(row1[7].ToString())) / 100; //волатильность                                
                                    // The put value is the RIHT result minus the futures price
                                    // plus the strike; a result of 500 with futures at 100000 and
                                    // strike 100500 gives 1000.
                                    row2[6] = Math.Round(Randomizer11.r1.RIHT(v, time, vykup, (fut)) - fut + vykup, 0);//в колонку Модельная записать вычисленное значение                                
                                }
                            }
                            catch
                            {
                            }
                        }
                        if (row2[6].ToString() != "")
                        {
                            Teor_Put = row2[6].ToString();
                            if (Randomizer11.Step_Format < 1) Teor_Put = ZnRabValue(Teor_Put);
                        }
                        // Greeks are copied as raw cell text without padding.
                        if (row1["Delta"].ToString() != "")
                        {
                            Delta_Call = row1["Delta"].ToString();
                        };
                        if (row2["Delta"].ToString() != "")
                        {
                            Delta_Put = row2["Delta"].ToString();
                        };
                        if (row1["Gamma"].ToString() != "")
                        {
                            Gamma_Call = row1["Gamma"].ToString();
                        };
                        if (row2["Gamma"].ToString() != "")
                        {
                            Gamma_Put = row2["Gamma"].ToString();
                        };
                        if (row1["Vega"].ToString() != "")
                        {
                            Vega_Call = row1["Vega"].ToString();
                        };
                        if (row2["Vega"].ToString() != "")
                        {
                            Vega_Put = row2["Vega"].ToString();
                        };
                        if (row1["Teta"].ToString() != "")
                        {
                            Teta_Call = row1["Teta"].ToString();
                        };
                        if (row2["Teta"].ToString() != "")
                        {
                            Teta_Put = row2["Teta"].ToString();
                        };

                        // расчет вн.стоимости - колонки В6,AS,BX,BY
                        if (Strike != "")
                        {
                            // Intrinsic values are max(F - strike, 0) for the call and max(strike
                            // - F, 0) for the put, and time values are the theoretical price minus
                            // intrinsic, floored at 0. E.g. F 100, strike 95 and call theory 7
                            // give In_Call 5, In_Put 0 and Tm_Call 2.
                            if (Randomizer11.Step_Format < 1)
                            {
                                // Вн.стоимость Call
                                double Strik = Convert.ToDouble(Strike); // текущий страйк
                                double TCall = 0; // текущие теор. цена Call
                                // An empty theoretical price counts as 0; a filled one is parsed
                                // back from its padded string.
                                if (Teor_Call != "") { TCall = Math.Round(Convert.ToDouble(Teor_Call), 6); } // текущие теор. цена Call 
                                double TPut = 0; // текущие теор. цена Put
                                if (Teor_Put != "") { TPut = Math.Round(Convert.ToDouble(Teor_Put), 6); } // теор. цена Put
                                // At F equal to the strike, the else branch runs and both
                                // intrinsic values are 0.
                                if (F < Strik)
                                {
                                    In_Call = "0"; // В6
                                    In_Put = ZnRabValue(Convert.ToString(Math.Round(Strik - F, 6))); // AS - страйк минус фьюч)
                                }
                                else
                                {
                                    In_Call = ZnRabValue(Convert.ToString(Math.Round(F - Strik, 6)));
                                    In_Put = "0";
                                }
                                double res = Math.Round(TCall - Convert.ToDouble(In_Call), 6); //BX
                                if (res < 0) res = 0;
                                Tm_Call = ZnRabValue(Convert.ToString(res)); //Call
                                res = Math.Round(TPut - Convert.ToDouble(In_Put), 6); //BY
                                if (res < 0) res = 0;
                                Tm_Put = ZnRabValue(Convert.ToString(res)); // Put
                            }
                            else
                            {
                                // Вн.стоимость Call
                                double Strik = Convert.ToDouble(Strike); // текущий страйк
                                double TCall = 0; // текущие теор. цена Call
                                if (Teor_Call != "") { TCall = Math.Round(Convert.ToDouble(Teor_Call), 6); } // текущие теор. цена Call 
                                double TPut = 0; // текущие теор. цена Put
                                if (Teor_Put != "") { TPut = Math.Round(Convert.ToDouble(Teor_Put), 6); } // теор. цена Put
                                if (F < Strik)
                                {
                                    In_Call = "0"; // В6
                                    In_Put = Convert.ToString(Math.Round(Strik - F, 6)); // AS - страйк минус фьюч)
                                }
                                else
                                {
                                    In_Call = Convert.ToString(Math.Round(F - Strik, 6));
                                    In_Put = "0";
                                }
                                double res = Math.Round(TCall - Convert.ToDouble(In_Call), 6); //BX
                                if (res < 0) res = 0;
                                Tm_Call = ZnRabValue(Convert.ToString(res)); //Call
                                res = Math.Round(TPut - Convert.ToDouble(In_Put), 6); //BY
                                if (res < 0) res = 0;
                                Tm_Put = ZnRabValue(Convert.ToString(res)); // Put
                            }
                        }

                    }


                }
                else
                {
                    // Out-of-range rows are blanked rather than left stale, and the colours below
                    // are still set.
                    Strike = "";
                    Bid_Call = "";
                    Ask_Call = "";
                    CALL_OI = "";
                    Teor_Call = "";
                    Volat = "";
                    Bid_Put = "";
                    Ask_Put = "";
                    PUT_OI = "";
                    Teor_Put = "";
                    Tm_Call = "";
                    Tm_Put = "";
                    In_Call = "";
                    In_Put = "";
                    Delta_Call = "";
                    Delta_Put = "";
                    Gamma_Call = "";
                    Gamma_Put = "";
                    Vega_Call = "";
                    Vega_Put = "";
                    Teta_Call = "";
                    Teta_Put = "";
                }
                // установить цвет из темы, если указано
                if (tableIndex >= 0)
                {
                    // Any theme other than Longhorn gets light blue and pink stripes, and Longhorn
                    // gets dark greys. An odd tableIndex takes the first pair, e.g. 3 gives
                    // SkyBlue and Pink and 4 gives PowderBlue and Bisque.
                    if (SmartX.Common.ColorThemeManager.CurrentColorScheme.ToString() != "Longhorn")
                    {
                        if ((tableIndex % 2) != 0)
                        {
                            Call_Color = Color.SkyBlue;
                            Put_Color = Color.Pink;
                        }
                        else
                        {
                            Call_Color = Color.PowderBlue;
                            Put_Color = Color.Bisque;
                        }
                        Strike_Color = Color.White;
                    }
                    else
                    {
                        if ((tableIndex % 2) != 0)
                        {
                            Call_Color = Color.DimGray;
                            Put_Color = Color.DimGray;
                        }
                        else
                        {
                            Call_Color = Color.Black;
                            Put_Color = Color.Black;
                        }
                        Strike_Color = Color.Gray;
                    }
                }
            
		}
            catch
            {
            }

            Lvshk();
        }
        
    }
}
