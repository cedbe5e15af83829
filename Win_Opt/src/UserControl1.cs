using System.Data;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

namespace Win_Opt
{
    /// <summary>
    /// The portfolio's toolbar (filters by base asset, expiry, portfolio, strike and type, and the
    /// own-IV command) and its data tables: calls (1), puts (2), base futures (3), depth (4),
    /// positions (8) and the spare chains (6, 11, 12, 13).
    /// </summary>
    public class UserControl1 : UserControl
    {
        /// <summary>
        /// Columns of a chain table: ticker, code, strike, bid, ask, open interest, theoretical
        /// price, volatility, step price, base ("_FT" code), CA/PA, maturity.
        /// </summary>
        private static readonly string[] ChainColumns = { "Тикер", "Код", "Страйк", "Bid", "Ask", "OI", "Теор", "Волат", "Шаг цены", "Base_act", "Тип", "Экспирация" };

        public NDockingToolbar nToolbar1 = new NDockingToolbar();
        public NCommand nCommand1 = new NCommand();
        public NCommand nCommand2 = new NCommand();
        public NCommand nCommand3 = new NCommand();
        public NCommand nCommand4 = new NCommand();
        public NCommand nCommand5 = new NCommand();
        public NCommand nCommand8 = new NCommand();
        public NComboBoxCommand nComboBoxCommand1 = new NComboBoxCommand();
        public NComboBoxCommand nComboBoxCommand2 = new NComboBoxCommand();
        public NComboBoxCommand nComboBoxCommand3 = new NComboBoxCommand();
        public NComboBoxCommand nComboBoxCommand4 = new NComboBoxCommand();
        public NComboBoxCommand nComboBoxCommand5 = new NComboBoxCommand();
        public Timer timer1 = new Timer();

        public DataTable dataTable1 = ChainTable("dataTable1");
        public DataTable dataTable2 = ChainTable("dataTable2");
        public DataTable dataTable3 = ChainTable("dataTable3", "Last");
        public DataTable dataTable4 = Table("dataTable4", "Инструмент");
        public DataTable dataTable6 = ChainTable("dataTable6");
        public DataTable dataTable11 = ChainTable("dataTable11");
        public DataTable dataTable12 = ChainTable("dataTable12");
        public DataTable dataTable13 = ChainTable("dataTable13", "Last");
        /// <summary>Positions, in the column order the grid, the filters and the Excel export read.</summary>
        public DataTable dataTable8 = Table("dataTable8", "БА", "Инструмент", "Направление", "Страйк", "Кол-во", "Базовое ГО",
            "Балансовая ст-ть", "Рыночная ст-ть", "Теорет. ст-ть", "Внутр.стоим.", "Временная стоимость", "Экспоз.", "Volat",
            "Экспирация", "P&L", "Портфель", "Цена актива", "Теор цена актива", "Резерв 1", "Тип", "Резерв 2", "Резерв 3",
            "Резерв 4", "Резерв 5", "Резерв 6");

        public UserControl1()
        {
            foreach (NCommand command in new[] { nCommand1, nComboBoxCommand1, nCommand8, nComboBoxCommand2, nCommand2, nComboBoxCommand3,
                nCommand4, nComboBoxCommand4, nCommand5, nComboBoxCommand5, nCommand3 })
                nToolbar1.AddCommand(command);
            Controls.Add(nToolbar1);
        }

        private static DataTable ChainTable(string name, params string[] extra)
        {
            DataTable table = Table(name, ChainColumns);
            foreach (string column in extra) table.Columns.Add(column);
            return table;
        }

        private static DataTable Table(string name, params string[] columns)
        {
            DataTable table = new DataTable(name);
            foreach (string column in columns) table.Columns.Add(column);
            return table;
        }
    }
}
