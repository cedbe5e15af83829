// Stand-in for the terminal's broker connection: the connection's data types (ITINConnection), its
// interfaces and a connector (ITINMatrixConnector) that answers every call from one XML market data
// file (ITINDataModel).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using ITINConnection;
using ITINDataModel;
using SmartX.Common.PortfolioCalculator;

namespace ITINConnection
{
    public class Security
    {
        /// <summary>Normal and SEC_TRADING are two names of the same status.</summary>
        public enum SecurityStatus { Normal = 0, SEC_TRADING = 0 }

        public string code;
        public string tiker;
        public string short_name;
        public string security_type;
        public SecurityStatus status;
        public DateTime maturity;
        public double strike;
        public double step;
    }

    public class UserAccount
    {
        public string name;
        public string portfolio;
        public string edpId = "";
        public string exchange;

        public static readonly IComparer<UserAccount> Comparer =
            Comparer<UserAccount>.Create((a, b) => string.CompareOrdinal(a.name, b.name));
    }

    public class MyOrder
    {
        public enum OrderType { REMOVED, CANCEL_ORDER }

        public long id;
        public long mark_order_id;
        public string portfolio;
        public string security;
        public bool active;

        public static bool IsActive(MyOrder order) { return order.active; }
    }

    public class OpenPos
    {
        public string security;
        public string portfolio;
        /// <summary>LONG or SHORT.</summary>
        public string type;
        public int amount;
        public double price;
        public double averagePrice;
        public double goBuy;
        public double goSell;
    }

    public class ClosePos { }
    public class MyTrade { }

    public class Portfolio
    {
        public string name;
        public double adding;
    }

    public enum ConnectionStatus { Disconnected, Connected }

    public class Quote
    {
        public string security_name;
        public double bid;
        public double ask;
        public double last;
        public double open_int;
        public double yield;
        public double offer_price;
        public double step_price;
        public double bid_volume;
        public double ask_volume;
        public DateTime datetime;
        public DateTime coupon_date;
    }

    public enum BidAskType { BID = 0, ASK = 1 }

    public class BidAsk
    {
        public double price;
        public double volume;
        public BidAskType type;
    }

    public class BidaskSnapshot
    {
        public string exchange;
        public string security;
        public List<BidAsk> snapshot = new List<BidAsk>();
    }

    public interface IPortfolioListener
    {
        void SetClosePos(IEnumerable<ClosePos> closepos);
        void SetMyOrders(IEnumerable<MyOrder> myorders);
        void SetMyPortfolio(Portfolio portf);
        void SetMyTrades(IEnumerable<MyTrade> mytrade);
        void SetOpenPos(IEnumerable<OpenPos> openpos);
    }
}

namespace ITINDataModel
{
    /// <summary>The market data file: everything the connector answers comes from here.</summary>
    [XmlRoot("MarketData")]
    public class MarketData
    {
        public List<Security> Securities = new List<Security>();
        public List<UserAccount> Accounts = new List<UserAccount>();
        public List<PortfolioCalculator> Portfolios = new List<PortfolioCalculator>();
        public List<OpenPos> Positions = new List<OpenPos>();
        public List<MyOrder> Orders = new List<MyOrder>();
        public List<Quote> Quotes = new List<Quote>();
    }
}

namespace ITINMatrixConnector
{
    public interface IQuotesSubscriber
    {
        IntPtr GetHandle();
        void QuoteUpdate(Quote quote);
    }

    public interface IBidAskSubscriber
    {
        void updateBidask(BidaskSnapshot baskSnapshot);
    }

    public interface IMatrixConnector
    {
        bool Connected { get; }
        IList<Security> GetSymbols();
        Security GetSymbol(string code);
        IList<UserAccount> GetAccounts();
        void SubscribeQuotes(string exchange, string code, IQuotesSubscriber subscriber);
        void UnsubscribeQuotes(string exchange, string code, IQuotesSubscriber subscriber);
        void RequestPortfolio(string name, IPortfolioListener listener);
        void UnsubscribePortfoio(string name, IPortfolioListener listener);
        void CancelOrder(string portfolio, long id, string exchange, string security, MyOrder.OrderType type);
    }

    /// <summary>
    /// Connector over one market data file. Quotes and portfolio data are delivered on the caller's
    /// thread inside the subscribing call; a cancelled order reaches the listeners later, through
    /// the message loop.
    /// </summary>
    public class MatrixConnector : IMatrixConnector
    {
        private MarketData _data;
        private readonly List<KeyValuePair<string, IQuotesSubscriber>> _quoteSubscribers = new List<KeyValuePair<string, IQuotesSubscriber>>();
        private readonly List<KeyValuePair<string, IPortfolioListener>> _portfolioListeners = new List<KeyValuePair<string, IPortfolioListener>>();
        private SynchronizationContext _loop;

        public bool Connected { get { return _data != null; } }

        public void Connect(string path)
        {
            using (StreamReader reader = File.OpenText(path))
                _data = (MarketData)new XmlSerializer(typeof(MarketData)).Deserialize(reader);
            _quoteSubscribers.Clear();
            _portfolioListeners.Clear();
        }

        public IList<Security> GetSymbols() { return _data.Securities; }
        public Security GetSymbol(string code) { return _data.Securities.FirstOrDefault(s => s.code == code); }
        public IList<UserAccount> GetAccounts() { return _data.Accounts; }
        public IEnumerable<PortfolioCalculator> GetPortfolios() { return _data.Portfolios; }

        /// <summary>The subscribers of a code, as the connector holds them now.</summary>
        public IList<IQuotesSubscriber> QuoteSubscribers(string code)
        {
            return _quoteSubscribers.Where(p => p.Key == code).Select(p => p.Value).ToList();
        }

        public void SubscribeQuotes(string exchange, string code, IQuotesSubscriber subscriber)
        {
            _quoteSubscribers.Add(new KeyValuePair<string, IQuotesSubscriber>(code, subscriber));
            Quote quote = _data.Quotes.FirstOrDefault(q => q.security_name == code);
            if (quote != null) subscriber.QuoteUpdate(quote);
        }

        public void UnsubscribeQuotes(string exchange, string code, IQuotesSubscriber subscriber)
        {
            _quoteSubscribers.RemoveAll(p => p.Key == code && p.Value == subscriber);
        }

        public void RequestPortfolio(string name, IPortfolioListener listener)
        {
            _portfolioListeners.Add(new KeyValuePair<string, IPortfolioListener>(name, listener));
            listener.SetMyOrders(_data.Orders.Where(o => o.portfolio == name).ToList());
            listener.SetOpenPos(_data.Positions.Where(p => p.portfolio == name).ToList());
        }

        public void UnsubscribePortfoio(string name, IPortfolioListener listener)
        {
            _portfolioListeners.RemoveAll(p => p.Key == name && p.Value == listener);
        }

        public void CancelOrder(string portfolio, long id, string exchange, string security, MyOrder.OrderType type)
        {
            MyOrder order = _data.Orders.FirstOrDefault(o => o.id == id && o.portfolio == portfolio);
            if (order == null) return;
            order.active = false;
            Console.WriteLine("CancelOrder " + type + ": order " + id + " (" + security + ", " + portfolio + ", " + exchange + ")");
            if (_loop == null) _loop = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            _loop.Post(_ =>
            {
                foreach (IPortfolioListener listener in _portfolioListeners.Where(p => p.Key == portfolio).Select(p => p.Value).ToList())
                    listener.SetMyOrders(new[] { order });
            }, null);
        }
    }
}
