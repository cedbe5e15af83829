using System.Data;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

namespace RandomizerN11
{
    /// <summary>
    /// The option desk's toolbar (base asset, expiry, the futures price, own IV) and its tables: the
    /// chain's calls (1) and puts (2) with the rows the quotes fill (VdataTable1/2), the base future (3),
    /// the spare chains (6, 11–16) and the books' instrument lists (18, 19).
    /// </summary>
    public class UserControl1 : UserControl
    {
        /// <summary>
        /// Columns of a chain table: ticker, code, strike, bid, ask, open interest, theoretical price,
        /// volatility, step price, base ("_FT" code), CA/PA, maturity, last, bid and ask volume, greeks.
        /// </summary>
        private static readonly string[] ChainColumns = { "Тикер", "Код", "Страйк", "Bid", "Ask", "OI", "Теор", "Волат", "Шаг цены",
            "Base_act", "Тип", "Экспирация", "Last", "Bid объём", "Ask объём", "Delta", "Gamma", "Vega", "Teta" };

        public NDockingToolbar nToolbar1 = new NDockingToolbar();
        public NCommand nCommand1 = new NCommand();
        public NCommand nCommand2 = new NCommand();
        public NCommand nCommand3 = new NCommand();
        public NCommand nCommand7 = new NCommand();
        public NComboBoxCommand nComboBoxCommand1 = new NComboBoxCommand();
        public NComboBoxCommand nComboBoxCommand2 = new NComboBoxCommand();

        public DataTable dataTable1 = ChainTable("dataTable1");
        public DataTable dataTable2 = ChainTable("dataTable2");
        public DataTable VdataTable1 = ChainTable("VdataTable1");
        public DataTable VdataTable2 = ChainTable("VdataTable2");
        public DataTable dataTable3 = ChainTable("dataTable3");
        public DataTable dataTable6 = ChainTable("dataTable6");
        public DataTable dataTable11 = ChainTable("dataTable11");
        public DataTable dataTable12 = ChainTable("dataTable12");
        public DataTable dataTable13 = ChainTable("dataTable13");
        public DataTable dataTable14 = ChainTable("dataTable14");
        public DataTable dataTable15 = ChainTable("dataTable15");
        public DataTable dataTable16 = ChainTable("dataTable16");
        public DataTable dataTable18 = new DataTable("dataTable18") { Columns = { "Инструмент" } };
        public DataTable dataTable19 = new DataTable("dataTable19") { Columns = { "Инструмент" } };

        public UserControl1()
        {
            nCommand7.Properties.Text = "0";
            foreach (NCommand command in new[] { nCommand1, nComboBoxCommand1, nCommand2, nComboBoxCommand2, nCommand7, nCommand3 })
                nToolbar1.AddCommand(command);
            Controls.Add(nToolbar1);
        }

        private static DataTable ChainTable(string name)
        {
            DataTable table = new DataTable(name);
            foreach (string column in ChainColumns) table.Columns.Add(column);
            return table;
        }
    }
}
