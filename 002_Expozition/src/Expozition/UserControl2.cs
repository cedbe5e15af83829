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
        public NDockingToolbar nToolbar1;
        public NCommand nCommand1;
        public NCommand nCommand2;
        public NCommand nCommand3;
        public NCommand nCommand4;
        public NCommand nCommand5;
        public NCommand nCommand6;
        public NCommand nCommand7;
        public NCommand nCommand8;

        public DataTable dataTable1 = Table("dataTable1", "БА", "Портфель", "Стратегия");
        public DataTable dataTable2 = Table("Strategies", "Имя стратегии", "БА", "Портфель", "Целевая экспоз.", "Текущая экспоз.",
            "кол-во Б.А.", "Отступ", "Остаток", "Отклонение", "Через t сек.", "Состояние", "при отклонении", "по времени",
            "по волатильности");

        public UserControl2()
        {
            nToolbar1 = new NDockingToolbar();
            nCommand1 = new NCommand();
            nCommand2 = new NCommand();
            nCommand3 = new NCommand();
            nCommand4 = new NCommand();
            nCommand5 = new NCommand();
            nCommand6 = new NCommand();
            nCommand7 = new NCommand();
            nCommand8 = new NCommand();
            foreach (NCommand command in new[] { nCommand1, nCommand2, nCommand3, nCommand4, nCommand5, nCommand6, nCommand7, nCommand8 })
                nToolbar1.AddCommand(command);
            Controls.Add(nToolbar1);
        }

        private static DataTable Table(string name, params string[] columns)
        {
            DataTable table = new DataTable(name);
            foreach (string column in columns) table.Columns.Add(column);
            return table;
        }
    }
}
