using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Win_Opt
{
    /// <summary>
    /// Trade window for the position chosen in the portfolio: shows the base asset, expiry, call or
    /// put and strike (an option's only) that Win_Opt.ShowMenu set.
    /// </summary>
    public class Form1 : Form
    {
        private Label label1;

        public Form1(int nRow)
        {
            InitializeComponent();
            string type = Win_Opt.Active_Call ? "Call" : "Put";
            label1.Text = "Базовый актив: " + Win_Opt.Bas_active + "\nЭкспирация: " + Win_Opt.Expir_date_Bas_active;
            if (Win_Opt.Expir_date_Bas_active != null)
                label1.Text += "\nТип: " + type + "\nСтрайк: " + Win_Opt.Active_Strike;
            Text = "Окно торговли " + (nRow + 1);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            label1 = new Label();
            SuspendLayout();
            label1.Dock = DockStyle.Fill;
            label1.Padding = new Padding(8);
            ClientSize = new Size(260, 110);
            Controls.Add(label1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "Form1";
            ResumeLayout(false);
        }
    }
}
