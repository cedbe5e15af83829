/*
 * Builds a Windows Forms control that holds a docking toolbar of eight commands and two data
 * tables, which other code reaches through the public fields. The field initializers create every
 * command and table before the constructor puts the commands on the toolbar and the toolbar on the
 * control.
 */
using System.Data;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

namespace Expozition
{
    /// <summary>
    /// The hedge manager's toolbar (strategy commands) and its tables: future × portfolio pairs (1)
    /// and the strategies (2), which the settings file keeps.
    /// </summary>
    public class UserControl2 : UserControl
    {
        public NDockingToolbar nToolbar1 = new NDockingToolbar();
        public NCommand nCommand1 = new NCommand();
        public NCommand nCommand2 = new NCommand();
        public NCommand nCommand3 = new NCommand();
        public NCommand nCommand4 = new NCommand();
        public NCommand nCommand5 = new NCommand();
        public NCommand nCommand6 = new NCommand();
        public NCommand nCommand7 = new NCommand();
        public NCommand nCommand8 = new NCommand();

        /// <summary>
        /// Columns.Add with only a name makes string columns, so the values in both tables are kept
        /// as text.
        /// </summary>
        public DataTable dataTable1 = Table("dataTable1", "БА", "Портфель", "Стратегия");
        public DataTable dataTable2 = Table("Strategies", "Имя стратегии", "БА", "Портфель", "Целевая экспоз.", "Текущая экспоз.",
            "кол-во Б.А.", "Отступ", "Остаток", "Отклонение", "Через t сек.", "Состояние", "при отклонении", "по времени",
            "по волатильности");

        public UserControl2()
        {
            // The commands go on the toolbar in field order, so nCommand1 stands first and
            // nCommand8 last.
            foreach (NCommand command in new[] { nCommand1, nCommand2, nCommand3, nCommand4, nCommand5, nCommand6, nCommand7, nCommand8 })
                nToolbar1.AddCommand(command);
            Controls.Add(nToolbar1);
        }

        /// <summary>
        /// Table is static because a field initializer cannot call an instance method. A column
        /// name given twice makes Columns.Add throw.
        /// </summary>
        private static DataTable Table(string name, params string[] columns)
        {
            DataTable table = new DataTable(name);
            foreach (string column in columns) table.Columns.Add(column);
            return table;
        }
    }
}
