/*
 * Receives connection callbacks and copies their data into static collections and arrays on
 * Randomizer11, each under its own lock object. portf keeps the latest close positions, orders and
 * open positions it is handed. It mirrors active option and futures orders into
 * Randomizer11.mMyOrders and non-zero option and futures positions into Randomizer11.mOpenPos,
 * dropping entries once they close. BidAsk takes each order-book snapshot, finds the security's
 * row in dataTable19 and then in dataTable18 by the first column, and rewrites up to 60 bid and 60
 * ask levels for that row in Randomizer11.dBid and dAsk.
 */
using System;
using System.Data;
using ITINMatrixConnector;

namespace RandomizerN11
{
    /// <summary>
    /// Each callback replaces the stored enumerable with the latest one; only orders and open
    /// positions are also pushed into shared state.
    /// </summary>
    public class portf : ITINConnection.IPortfolioListener
    {
		public System.Collections.Generic.IEnumerable<ITINConnection.ClosePos> closeposs;
        private System.Collections.Generic.IEnumerable<ITINConnection.MyOrder> myorderss;
        private string portff_name;
        public ITINConnection.Portfolio portff;
        private System.Collections.Generic.IEnumerable<ITINConnection.OpenPos> openposs;
        public portf() { }
        ~portf() { }
        void ITINConnection.IPortfolioListener.SetClosePos(System.Collections.Generic.IEnumerable<ITINConnection.ClosePos> closepos) 
		{
            closeposs = closepos;
        }
        void ITINConnection.IPortfolioListener.SetMyOrders(System.Collections.Generic.IEnumerable<ITINConnection.MyOrder> myorders)
        {
            myorderss = myorders;

            // Any other code that takes _lockerA sees either none or all of this batch applied to
            // mMyOrders.
            lock (Randomizer11._lockerA)
            {
                foreach (ITINConnection.MyOrder mMyOrder in myorders)
                {
                    // An order that is no longer active is removed by id whatever its instrument
                    // type.
                    if (ITINConnection.MyOrder.IsActive(mMyOrder))
                    {
                        ITINConnection.Security secc = SmartX.Program.DataManager.GetSymbol(mMyOrder.security);// Получим код инструмента
                        // An order whose security can't be resolved is skipped without touching
                        // mMyOrders.
                        if (secc == null) continue;
                        if ((!secc.security_type.Contains("OPT")) && (!secc.security_type.Contains("FUT"))) continue; // фильтрим только опционы и фьючерсы
                        // Keyed by order id, so a repeated update of the same order overwrites its
                        // earlier entry instead of adding a second one.
                        Randomizer11.mMyOrders[mMyOrder.id] = mMyOrder;
                    }
                    else
                        Randomizer11.mMyOrders.Remove(mMyOrder.id);
                }
            }				
        }
        void ITINConnection.IPortfolioListener.SetMyPortfolio(ITINConnection.Portfolio portf)
        {
            portff_name = portf.name;
            // Writes into the existing portff object, so portff must already be assigned before
            // the connection delivers a portfolio.
            portff.adding = portf.adding;
        }
		/// <summary>
		/// Trades are accepted and ignored.
		/// </summary>
		void ITINConnection.IPortfolioListener.SetMyTrades(System.Collections.Generic.IEnumerable<ITINConnection.MyTrade> mytrade)
        {
        }
        void ITINConnection.IPortfolioListener.SetOpenPos(System.Collections.Generic.IEnumerable<ITINConnection.OpenPos> openpos)
        {
			openposs = openpos;

			lock (Randomizer11._lockerPos)
            {
				foreach (ITINConnection.OpenPos openpo in openposs)
                {
					// A zero amount means the position is closed, and its key is removed provided
					// the security still resolves.
					if (openpo.amount != 0)
                    {
						ITINConnection.Security sec = SmartX.Program.DataManager.GetSymbol(openpo.security);// Получим код инструмента
						if (sec == null) continue;
						if ((!sec.security_type.Contains("OPT")) && (!sec.security_type.Contains("FUT"))) continue; // фильтрим только опционы и фьючерсы
						// The key is the security code followed by the portfolio name, e.g. code
						// ABC in portfolio P1 gives ABCP1, so one security held in two portfolios
						// gets two entries.
						Randomizer11.mOpenPos[sec.code + openpo.portfolio] = openpo;
                    }
                    else
                    {
						ITINConnection.Security sec = SmartX.Program.DataManager.GetSymbol(openpo.security);
						if (sec != null) Randomizer11.mOpenPos.Remove(sec.code + openpo.portfolio);
                    }
                }
			}
        }

    };

    /// <summary>
    /// Rewrites the order-book slots of one security per snapshot; the private fields only hold
    /// values from the latest pass.
    /// </summary>
    public class BidAsk : IBidAskSubscriber
    {
        public System.Collections.Generic.List<ITINConnection.BidAsk> msnapshot;
        public string mexh;
        public string msec;
        private double dPrice;
        private double dVol;
        private int nBidAsk;
        private int ni;
        private int nj;
        void IBidAskSubscriber.updateBidask(ITINConnection.BidaskSnapshot baskSnapshot)
        {
            mexh = baskSnapshot.exchange;
            msec = baskSnapshot.security;

            //-- Фиксируем биды асктуекущие
            DataRow row1 = null;
            int n1 = -1;
            lock (Randomizer11._locker19)
            {
                mexh = baskSnapshot.exchange;
                msec = baskSnapshot.security;

                row1 = null; n1 = -1;

                // Linear search in which the first row whose column 0 equals the snapshot's
                // security wins, and that row index becomes the slot in dBid and dAsk.
                for (int i1 = 0; i1 < Randomizer11.U1.dataTable19.Rows.Count; i1++)
                {
                    row1 = Randomizer11.U1.dataTable19.Rows[i1];
                    if (msec == row1[0].ToString()) { n1 = i1; break; }
                }
                // If the security isn't in dataTable19, this block is skipped and the dataTable18
                // pass still runs.
                if (n1 >= 0)
                {
                    //очищаем стаканы котировок - обнуляем Цены и их объёмы
                    for (int i1 = 0; i1 < 60; i1++)
                    {
                        for (int k = 0; k < 2; k++)
                        {
                            // Index 0 of the last dimension holds the price and index 1 the
                            // volume; all 60 levels are zeroed first so a shorter snapshot leaves
                            // no old quotes behind.
                            Randomizer11.dBid[n1, i1, k] = 0;
                            Randomizer11.dAsk[n1, i1, k] = 0;
                        }
                    }

                    msnapshot = baskSnapshot.snapshot;
                    ni = 0;
                    nj = 0;
                    // Levels are stored in the order the snapshot lists them: type 0 goes to bids,
                    // type 1 to asks, and any other type is ignored, with entries past the 60th of
                    // a side dropped. E.g. bid, ask, bid fills dBid levels 0 and 1 and dAsk level
                    // 0.
                    foreach (ITINConnection.BidAsk snapshot in msnapshot)
                    {
                        dPrice = snapshot.price;
                        dVol = snapshot.volume;
                        nBidAsk = Convert.ToInt32(snapshot.type);
                        // сохраняем стакан бидов
                        if ((nBidAsk == 0) && (ni < 60))
                        {
                            Randomizer11.dBid[n1, ni, 0] = snapshot.price;
                            Randomizer11.dBid[n1, ni, 1] = snapshot.volume;
                            ni++;
                            dPrice = snapshot.price;
                        }

                        // сохраняем стакан асков
                        if ((nBidAsk == 1) && (nj < 60))
                        {
                            Randomizer11.dAsk[n1, nj, 0] = snapshot.price;
                            Randomizer11.dAsk[n1, nj, 1] = snapshot.volume;
                            nj++;
                            dPrice = snapshot.price;
                        }
                    }
                }
            }

            //-- Фиксируем биды самиквотелассные
            lock (Randomizer11._locker18)
            {
                mexh = baskSnapshot.exchange;
                msec = baskSnapshot.security;

                row1 = null; n1 = -1;

                for (int i1 = 0; i1 < Randomizer11.U1.dataTable18.Rows.Count; i1++)
                {
                    row1 = Randomizer11.U1.dataTable18.Rows[i1];
                    if (msec == row1[0].ToString()) { n1 = i1; break; }
                }
                // A security missing from dataTable18 ends the method here.
                if (n1 < 0) return;
                //очищаем стаканы котировок - обнуляем Цены и их объёмы
                
                int MXq = 220; //для MXq 104+116=220 для АВ.,240,260
                // Row n of dataTable18 uses slot n + 220 of the same arrays, e.g. row 5 writes
                // slot 225; the two blocks stay apart only while dataTable19 has at most 220 rows.
                for (int i1 = 0; i1 < 60; i1++)
                {
                    for (int k = 0; k < 2; k++)
                    {
                        Randomizer11.dBid[n1 + MXq, i1, k] = 0;
                        Randomizer11.dAsk[n1 + MXq, i1, k] = 0;
                    }
                }

                msnapshot = baskSnapshot.snapshot;
                ni = 0;
                nj = 0;
                // Same fill rules as the first pass, applied to the offset slot.
                foreach (ITINConnection.BidAsk snapshot in msnapshot)
                {
                    dPrice = snapshot.price;
                    dVol = snapshot.volume;
                    nBidAsk = Convert.ToInt32(snapshot.type);
                    // сохраняем стакан бидов
                    if ((nBidAsk == 0) && (ni < 60))
                    {
                        Randomizer11.dBid[n1 + MXq, ni, 0] = snapshot.price;
                        Randomizer11.dBid[n1 + MXq, ni, 1] = snapshot.volume;
                        ni++;
                        dPrice = snapshot.price;
                    }

                    // сохраняем стакан асков
                    if ((nBidAsk == 1) && (nj < 60))
                    {
                        Randomizer11.dAsk[n1 + MXq, nj, 0] = snapshot.price;
                        Randomizer11.dAsk[n1 + MXq, nj, 1] = snapshot.volume;
                        nj++;
                        dPrice = snapshot.price;
                    }
                }
            }
        }
    }
}
