using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using ITINDataModel;
using SmartX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Drives the host stand-in as the program does: connect, open, tick, exit.</summary>
    internal static class Host
    {
        /// <summary>
        /// Both market.xml and the sample smile RTS-3.27M180327.vlt are read from this folder, so
        /// they must sit beside the test assembly.
        /// </summary>
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Connects to the sample data, changed first where a test asks.</summary>
        public static MarketData Connect(Action<MarketData> change = null)
        {
            // The sample is read, changed and written again to a temporary file, so market.xml
            // itself is never changed and each test connects to its own copy.
            XmlSerializer serializer = new XmlSerializer(typeof(MarketData));
            MarketData data;
            using (StreamReader reader = File.OpenText(Path.Combine(Folder, "market.xml")))
                data = (MarketData)serializer.Deserialize(reader);
            change?.Invoke(data);
            string path = Path.GetTempFileName();
            using (StreamWriter writer = new StreamWriter(path)) serializer.Serialize(writer, data);
            // A fresh template path on every connect keeps a template saved by Program.Exit in one
            // test from being read by the next.
            Program.TemplatePath = Path.Combine(Path.GetTempPath(), "template-" + Guid.NewGuid() + ".xml");
            Program.DataManager.Connect(path);
            return data;
        }

        /// <summary>Opens a plug-in as the host does and shows it, so it connects.</summary>
        public static T Open<T>() where T : Form
        {
            T plugIn = (T)Program.Open(typeof(T));
            plugIn.Show();
            // Pumping pending messages lets the handlers queued by Show run before the test reads
            // any control.
            Application.DoEvents();
            return plugIn;
        }

        public static object Call(object target, string method, params object[] args)
        {
            // GetMethod on a derived type skips private members of its base types, so each type in
            // the chain is searched on its own, the nearest first.
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                // A name declared more than once in one type, as overloads, makes GetMethod throw
                // AmbiguousMatchException.
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (m != null) return m.Invoke(target, args);
            }
            throw new MissingMethodException(method);
        }

        public static T Field<T>(Type type, string name)
        {
            // A field that isn't found gives null here and ends in a NullReferenceException, not
            // an error naming the field.
            return (T)type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// OnTimer is called directly, so the timer's interval plays no part and every test
        /// advances exactly one tick at a time.
        /// </summary>
        public static void Tick(Form table) { Call(table, "OnTimer"); }

        /// <summary>
        /// Only the form's top-level controls are searched; a grid inside a panel is not found.
        /// </summary>
        public static DataGridView Grid(Form table) { return table.Controls.OfType<DataGridView>().First(); }

        /// <summary>The grid's non-empty rows, as cell texts by column name.</summary>
        public static List<Dictionary<string, string>> Rows(Form table)
        {
            DataGridView grid = Grid(table);
            // Convert.ToString turns null and DBNull into "", so a row whose cells are all empty,
            // such as the grid's new-row line, is dropped below.
            return grid.Rows.Cast<DataGridViewRow>()
                .Select(r => grid.Columns.Cast<DataGridViewColumn>().ToDictionary(c => c.Name, c => Convert.ToString(r.Cells[c.Index].Value)))
                .Where(r => r.Values.Any(v => v != "")).ToList();
        }

        /// <summary>Answers a file dialog with a path, as a user typing it and pressing Open or Save.</summary>
        public static Action<Form> FileAnswer(string path)
        {
            return f =>
            {
                // The exact-type check skips controls derived from ComboBox; only an editable
                // drop-down is taken as the file name box.
                f.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                // Only buttons labelled exactly "Save" or "Open" are pressed.
                f.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            };
        }

        /// <summary>
        /// This set is never cleared, so a form is handled once only, even when it stays open after
        /// its answer or across later calls.
        /// </summary>
        private static readonly HashSet<Form> Answered = new HashSet<Form>();

        /// <summary>Runs an action, closing every modal dialog it opens; returns their texts.</summary>
        public static List<string> Dialogs(Action action, Action<Form> answer = null)
        {
            List<string> texts = new List<string>();
            // A Windows Forms timer ticks on the UI thread whenever messages are pumped, which
            // includes the modal loop that a blocking ShowDialog runs inside action().
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // The list is copied first because closing a form changes
                    // Application.OpenForms while it is being enumerated.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && Answered.Add(f)).ToList())
                    {
                        FieldInfo field = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        texts.Add(field != null ? (string)field.GetValue(f) : f.Text);
                        // An answer replaces the close, so the answer must dismiss the form
                        // itself.
                        if (answer != null) answer(f); else f.Close();
                    }
                };
                timer.Start();
                // The using block disposes the timer when action returns, so no tick outlives this
                // call.
                action();
            }
            return texts;
        }
        }

    /// <summary>A portfolio listener that remembers the orders it hears of.</summary>
    internal class Orders : ITINConnection.IPortfolioListener
    {
        private readonly Dictionary<long, ITINConnection.MyOrder> _orders = new Dictionary<long, ITINConnection.MyOrder>();
        /// <summary>
        /// An id this listener never heard of throws KeyNotFoundException.
        /// </summary>
        public bool Active(long id) { return _orders[id].active; }
        /// <summary>
        /// A later report of the same id replaces the earlier one.
        /// </summary>
        public void SetMyOrders(IEnumerable<ITINConnection.MyOrder> myorders) { foreach (var o in myorders) _orders[o.id] = o; }
        public void SetClosePos(IEnumerable<ITINConnection.ClosePos> closepos) { }
        public void SetMyPortfolio(ITINConnection.Portfolio portf) { }
        public void SetMyTrades(IEnumerable<ITINConnection.MyTrade> mytrade) { }
        public void SetOpenPos(IEnumerable<ITINConnection.OpenPos> openpos) { }
    }

    /// <summary>The undiscounted Black call, with the normal distribution from erf (Abramowitz–Stegun 7.1.26).</summary>
    internal static class Black
    {
        private static double N(double x)
        {
            // The fit holds for z ≥ 0 only, so |x| goes in and the sign is restored below;
            // dividing by √2 turns erf into the normal distribution.
            double z = Math.Abs(x) / Math.Sqrt(2), t = 1 / (1 + 0.3275911 * z);
            double erf = 1 - (((((1.061405429 * t - 1.453152027) * t) + 1.421413741) * t - 0.284496736) * t + 0.254829592) * t * Math.Exp(-z * z);
            // At x = 0 Math.Sign gives 0, so N(0) = 0.5 exactly.
            return 0.5 * (1 + Math.Sign(x) * erf);
        }

        /// <summary>
        /// There is no discount factor, so the price is in the units of F. T and sigma must be
        /// positive, since either at zero divides by zero in d1.
        /// </summary>
        public static double Call(double sigma, double T, double strike, double F)
        {
            // At the money the log term is 0 and d1 = σ√T/2. With σ√T = 0.1, d1 = 0.05 and the
            // price is 120000 × (N(0.05) − N(−0.05)) ≈ 120000 × 0.0399 ≈ 4786.
            double d1 = (Math.Log(F / strike) + 0.5 * sigma * sigma * T) / (sigma * Math.Sqrt(T));
            return F * N(d1) - strike * N(d1 - sigma * Math.Sqrt(T));
        }
    }
}
