// Stand-in for the host program's plug-in bases: the window plug-in, the table control and the
// table plug-in, with the grid, toolbar, context menu and timer the plug-ins build on.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using SmartX.Common;
using SmartX.Controls.Docking;
using SmartX.Controls.TableControl.TableControl.Common;

namespace SmartX.Controls.Docking
{
    public class BeforeCloseEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public string Message { get; set; }
    }
}

namespace SmartX.Controls.TableControl.TableControl.Common
{
    public class ColumnInfo
    {
        public string Key { get; set; }
        public List<ColumnInfoItem> Items { get; set; }

        public class ColumnInfoItem
        {
            public string Name { get; set; }
            public string Text { get; set; }
            public bool Visible { get; set; }
            public int Width { get; set; }
        }
    }

    public class CellItem
    {
        public static readonly CellItem Empty = new CellItem();
        public object Value { get; set; }
        public Color BackColor { get; set; }
    }
}

namespace SmartX.Controls.TableControl
{
    /// <summary>What the host asks of every table: its type and its template.</summary>
    internal interface ITemplateTable
    {
        string Type { get; }
        void Save(XmlNodeManager manager);
        void Load(XmlNodeManager manager);
    }

    /// <summary>
    /// A form holding a grid: one column per visible item of CreateColumns, one row per AddRow, cell
    /// text and colour from GetCellValue on RefreshItems, and a one-second timer calling OnTimer.
    /// </summary>
    public abstract class TableControl<T> : Form, ITemplateTable where T : class
    {
        private readonly DataGridView _grid;
        private readonly ContextMenu _menu = new ContextMenu();
        private readonly Timer _timer = new Timer { Interval = 1000 };
        private readonly List<T> _items = new List<T>();
        private readonly ColumnInfo _columns;
        private bool _loaded;

        protected TableControl()
        {
            _grid = new DataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false, ContextMenu = _menu
            };
            _columns = CreateColumns();
            foreach (ColumnInfo.ColumnInfoItem item in _columns.Items.Where(i => i.Visible))
                _grid.Columns[_grid.Columns.Add(item.Name, item.Text)].Width = item.Width;
            _grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) OnDoubleClick(EventArgs.Empty); };
            Controls.Add(_grid);
            _timer.Tick += (s, e) => OnTimer();
        }

        protected abstract ColumnInfo CreateColumns();
        protected abstract CellItem GetCellValue(T item, string column);
        protected abstract string TableType { get; }
        protected virtual bool Columnable { get { return false; } }
        protected virtual bool Selectable { get { return false; } }
        protected virtual bool DragDropable { get { return false; } }

        protected virtual void OnTimer() { }
        protected virtual void OnConnected(bool IsReconnected) { }
        protected virtual void OnDisconnected() { }
        protected virtual void BeforeClosing(BeforeCloseEventArgs e) { }
        protected virtual void OnDispose() { }
        protected virtual void OnSavingTemplate(XmlNodeManager manager) { }
        protected virtual void OnLoadingTemplate(XmlNodeManager manager) { }

        string ITemplateTable.Type { get { return TableType; } }
        void ITemplateTable.Save(XmlNodeManager manager) { OnSavingTemplate(manager); }
        void ITemplateTable.Load(XmlNodeManager manager) { OnLoadingTemplate(manager); }

        protected ColumnInfo GetColumnInfo() { return _columns; }

        protected void AddRow(T item)
        {
            _items.Add(item);
            _grid.Rows.Add();
        }

        protected void AddToolBar(Control toolbar)
        {
            toolbar.Dock = DockStyle.Top;
            Controls.Add(toolbar);
        }

        protected void AddUserCommand(NCommand command)
        {
            MenuItem item = new MenuItem(command.Properties.Text, (s, e) => command.PerformClick());
            command.Disposed += (s, e) => _menu.MenuItems.Remove(item);
            _menu.MenuItems.Add(item);
        }

        protected T GetCurrentSelected()
        {
            DataGridViewRow row = _grid.CurrentRow;
            return row == null ? null : _items[row.Index];
        }

        protected void RefreshItems(bool all)
        {
            for (int r = 0; r < _items.Count; r++)
                foreach (DataGridViewColumn column in _grid.Columns)
                {
                    CellItem cell = GetCellValue(_items[r], column.Name);
                    DataGridViewCell gridCell = _grid.Rows[r].Cells[column.Index];
                    gridCell.Value = cell.Value;
                    gridCell.Style.BackColor = cell.BackColor;
                }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (_loaded) return;
            _loaded = true;
            _timer.Start();
            if (Program.DataManager.Connected) OnConnected(false);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            BeforeCloseEventArgs args = new BeforeCloseEventArgs();
            BeforeClosing(args);
            e.Cancel = args.Cancel;
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                _timer.Stop();
                OnDispose();
            }
            base.Dispose(disposing);
        }
    }
}

namespace SmartX.PlugIns
{
    public class BeforeApplicationExitEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public string Message { get; set; }
    }

    /// <summary>A plug-in that is a window of its own.</summary>
    public class WindowPlugIn : Form
    {
        protected internal virtual bool OnInitialize(out string message)
        {
            message = string.Empty;
            return true;
        }

        protected internal virtual void BeforeApplicationExit(BeforeApplicationExitEventArgs e) { }

        protected virtual void OnDispose(bool disposing) { }

        protected override void Dispose(bool disposing)
        {
            OnDispose(disposing);
            base.Dispose(disposing);
        }
    }

    /// <summary>A plug-in that is a table.</summary>
    public abstract class TablePlugIn<T> : SmartX.Controls.TableControl.TableControl<T> where T : class
    {
        public virtual Size DefaultFloatSize { get { return new Size(600, 300); } }
    }
}
