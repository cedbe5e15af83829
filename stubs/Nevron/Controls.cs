// Stand-in for the Nevron UI controls the plug-ins use: commands on a toolbar, a combo box command,
// a grid and the global palette, written as small Windows Forms controls. Only the members the
// plug-ins call.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Nevron.UI
{
    /// <summary>Colour scheme of a palette; "Longhorn" is the dark one.</summary>
    public enum ColorScheme { Standard, Longhorn }
}

namespace Nevron.GraphicsCore
{
    /// <summary>Colours of a palette.</summary>
    public class NPalette
    {
        public Color Control { get; set; } = SystemColors.Control;
        public Nevron.UI.ColorScheme Scheme { get; set; }
    }
}

namespace Nevron.UI.WinForm.Controls
{
    using Nevron.GraphicsCore;

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(NCommand command) { Command = command; }
        public NCommand Command { get; }
    }

    /// <summary>Text and tooltip of a command; a change is shown at once where the command stands.</summary>
    public class NCommandProperties
    {
        private string _text = "";
        private string _tooltipText = "";
        internal event EventHandler Changed;
        public string Text { get { return _text; } set { _text = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public string TooltipText { get { return _tooltipText; } set { _tooltipText = value; Changed?.Invoke(this, EventArgs.Empty); } }
    }

    public class NCommand : Component
    {
        public NCommandProperties Properties { get; } = new NCommandProperties();
        public event CommandEventHandler Click;

        public void PerformClick() { Click?.Invoke(this, new CommandEventArgs(this)); }

        /// <summary>The toolbar item that shows the command and raises Click.</summary>
        internal virtual ToolStripItem CreateItem()
        {
            ToolStripButton item = new ToolStripButton();
            EventHandler sync = (s, e) => { item.Text = Properties.Text; item.ToolTipText = Properties.TooltipText; };
            sync(null, null);
            Properties.Changed += sync;
            item.Click += (s, e) => PerformClick();
            return item;
        }
    }

    /// <summary>A command hosting an editable combo box: the user picks an item or types a value.</summary>
    public class NComboBoxCommand : NCommand
    {
        private readonly NComboBox _combo = new NComboBox();

        public NComboBoxCommand() { Items = new NComboBoxItemCollection(_combo); }

        public Control HostedControl { get { return _combo; } }
        public NComboBoxItemCollection Items { get; }
        public string ControlText { get { return _combo.Text; } }

        internal override ToolStripItem CreateItem() { return new ToolStripControlHost(_combo); }
    }

    public class NComboBoxItemCollection
    {
        private readonly ComboBox _owner;
        internal NComboBoxItemCollection(ComboBox owner) { _owner = owner; }

        public int Count { get { return _owner.Items.Count; } }
        public object this[int index] { get { return _owner.Items[index]; } }
        public int Add(object item) { return _owner.Items.Add(item); }
        public void Clear() { _owner.Items.Clear(); }
        public int IndexOf(object item) { return _owner.Items.IndexOf(item); }

        /// <summary>The items shown with a check mark; this combo box shows none.</summary>
        public object[] CheckedItems { get { return new object[0]; } }

        /// <summary>Moves the item at oldIndex to newIndex; false when oldIndex holds no item.</summary>
        public bool SetIndex(int oldIndex, int newIndex)
        {
            if (oldIndex < 0 || oldIndex >= Count || newIndex < 0 || newIndex >= Count) return false;
            object item = _owner.Items[oldIndex];
            _owner.Items.RemoveAt(oldIndex);
            _owner.Items.Insert(newIndex, item);
            return true;
        }
    }

    public class NComboBox : ComboBox
    {
        public NComboBox() { Width = 110; }

        /// <summary>An index past the items selects nothing instead of failing.</summary>
        public override int SelectedIndex
        {
            get { return base.SelectedIndex; }
            set { if (value < Items.Count) base.SelectedIndex = value; }
        }
    }

    public class NDockingToolbar : ToolStrip
    {
        public NDockingToolbar() { LayoutStyle = ToolStripLayoutStyle.Flow; CanOverflow = false; }

        public NPalette Palette { get; } = new NPalette();

        public void AddCommand(NCommand command) { Items.Add(command.CreateItem()); }
    }

    public class NDataGridView : DataGridView
    {
    }

    public static class NUIManager
    {
        public static NPalette Palette { get; } = new NPalette();
        public static event EventHandler GlobalPaletteChange;
    }
}
