// Stand-in for the host program (the trading terminal): it connects to a market data file, opens
// the plug-ins found beside it, keeps their templates and runs the exit sequence when its small
// main window closes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using ITINMatrixConnector;
using SmartX.Common;
using SmartX.Controls;
using SmartX.Controls.TableControl;
using SmartX.PlugIns;

namespace SmartX
{
    public static class Program
    {
        public static MatrixConnector DataManager { get; } = new MatrixConnector();

        /// <summary>The plug-ins open now, in the order they were opened.</summary>
        public static List<Form> PlugIns { get; } = new List<Form>();

        public static string TemplatePath { get; set; } = Path.Combine(Application.StartupPath, "SmartX.template.xml");

        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: SmartX.exe market.xml [plug-in class ...]");
                return;
            }
            Application.EnableVisualStyles();
            DataManager.Connect(args[0]);
            Form main = new Form { Text = "SmartX", Size = new Size(320, 120) };
            main.Controls.Add(new Label { Dock = DockStyle.Fill, Text = "Плагины: закройте это окно для выхода" });
            main.FormClosing += (s, e) => { if (e.CloseReason == CloseReason.UserClosing) e.Cancel = !Exit(); };
            main.Show();
            foreach (Type type in FindPlugIns(Application.StartupPath, args.Skip(1).ToArray()))
            {
                Form plugIn = Open(type);
                if (plugIn != null) plugIn.Show();
            }
            Application.Run(main);
            // A plug-in that only hid itself on exit is disposed here.
            foreach (Form plugIn in PlugIns.ToList()) plugIn.Dispose();
        }

        /// <summary>The public concrete plug-in classes in the dlls of a folder, or only the named ones.</summary>
        public static IEnumerable<Type> FindPlugIns(string folder, string[] names)
        {
            foreach (string dll in Directory.GetFiles(folder, "*.dll").OrderBy(f => f))
            {
                Type[] types;
                try { types = Assembly.LoadFrom(dll).GetExportedTypes(); }
                catch (Exception) { continue; }
                foreach (Type type in types)
                    if (!type.IsAbstract && IsPlugIn(type) && (names.Length == 0 || names.Contains(type.Name) || names.Contains(type.FullName)))
                        yield return type;
            }
        }

        private static bool IsPlugIn(Type type)
        {
            if (typeof(WindowPlugIn).IsAssignableFrom(type)) return true;
            for (Type t = type.BaseType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(TablePlugIn<>)) return true;
            return false;
        }

        /// <summary>
        /// Creates a plug-in. A window plug-in that fails to initialise is disposed; a table plug-in
        /// first gets its saved template. Returns null when the plug-in did not open.
        /// </summary>
        public static Form Open(Type type)
        {
            Form plugIn;
            try { plugIn = (Form)Activator.CreateInstance(type); }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(type.Name + ": " + e.InnerException.Message);
                return null;
            }
            WindowPlugIn window = plugIn as WindowPlugIn;
            if (window != null)
            {
                string message;
                if (!window.OnInitialize(out message))
                {
                    window.Dispose();
                    return null;
                }
            }
            ITemplateTable table = plugIn as ITemplateTable;
            XmlElement element = table == null ? null : LoadTemplate().DocumentElement[table.Type];
            if (element != null) table.Load(new XmlNodeManager(element));
            PlugIns.Add(plugIn);
            plugIn.Disposed += (s, e) => PlugIns.Remove(plugIn);
            return plugIn;
        }

        /// <summary>
        /// The exit sequence: every window plug-in may refuse (its message is shown), then every table
        /// plug-in saves its template, then the application exits. Returns false when refused.
        /// </summary>
        public static bool Exit()
        {
            foreach (WindowPlugIn window in PlugIns.OfType<WindowPlugIn>().ToList())
            {
                BeforeApplicationExitEventArgs e = new BeforeApplicationExitEventArgs();
                window.BeforeApplicationExit(e);
                if (e.Cancel)
                {
                    MessageBox.Show(e.Message, "SmartX");
                    return false;
                }
            }
            XmlDocument doc = LoadTemplate();
            foreach (ITemplateTable table in PlugIns.OfType<ITemplateTable>())
            {
                XmlElement element = doc.DocumentElement[table.Type] ?? (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement(table.Type));
                table.Save(new XmlNodeManager(element));
            }
            doc.Save(TemplatePath);
            Application.Exit();
            return true;
        }

        public static void ShowAlertMessage(string text, OutputIcon icon, string time)
        {
            Console.WriteLine(time + " " + icon + ": " + text);
        }

        private static XmlDocument LoadTemplate()
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(TemplatePath)) doc.Load(TemplatePath);
            else doc.AppendChild(doc.CreateElement("Template"));
            return doc;
        }
    }
}
