/*
 * Shows the .vlt files found in the application's startup folder in a grid and lets the user
 * switch each one on or off. Form8_Load adds newly found files to the shared Win_Opt.bVolat
 * (enabled flag by file name) and Win_Opt.fbVolat (full path by file name) dictionaries, then
 * lists every bVolat entry as a row. Clicking a row toggles it: switching on deserializes the file
 * into Win_Opt.tVolat at that row's index and sets its start flag, and switching off clears the
 * flag. After each toggle, NewConnect renews the quote subscriptions for U1's three tables under
 * their locks. Dispose clears Win_Opt.bF8 and detaches the culture handler.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace Win_Opt
{
    public class Form8 : Form
    {
        private IContainer components = null;
        private NDataGridView nDataGridView1;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewCheckBoxColumn Column2;

        public Form8()
        {
            this.InitializeComponent();
        }

        private void Form8_Load(object sender, EventArgs e)
        {
            string startupPath = Application.StartupPath;
            string[] files = Directory.GetFiles(startupPath, "*.vlt");
            int i = 0;
            while (i < files.Length)
            {
                // Splitting on backslashes leaves the bare file name as the last part, so a path
                // ending in "\a.vlt" gives the key "a.vlt".
                string[] pathParts = files[i].Split(new char[] { '\\' });
                // Files already in the dictionaries keep their enabled flag and stored path, so
                // reopening the form does not turn off files that were switched on earlier.
                if (!Win_Opt.bVolat.ContainsKey(pathParts[pathParts.Length - 1]))
                {
                    Win_Opt.bVolat.Add(pathParts[pathParts.Length - 1], false);
                    Win_Opt.fbVolat.Add(pathParts[pathParts.Length - 1], files[i]);
                }
                i++;
            }
            // The rows are rebuilt from scratch, so loading the form again does not duplicate
            // them.
            this.nDataGridView1.Rows.Clear();
            foreach (KeyValuePair<string, bool> keyValuePair in Win_Opt.bVolat)
            {
                int rowIndex = this.nDataGridView1.Rows.Add();
                this.nDataGridView1.Rows[rowIndex].Cells[0].Value = keyValuePair.Key;
                this.nDataGridView1.Rows[rowIndex].Cells[1].Value = keyValuePair.Value;
            }
            // Calling the handler once applies the current translations before it is subscribed
            // for later changes. Dispose removes the same subscription.
            this.L_CultureChanged(null, null);
            SmartX.Common.L.CultureChanged += new EventHandler(this.L_CultureChanged);
        }

        private void L_CultureChanged(object sender, EventArgs e)
        {
            this.Text = SmartX.Common.L.T("Подключение IV клиента");
            this.Column1.HeaderText = SmartX.Common.L.T("              Имя файла");
            this.Column2.HeaderText = SmartX.Common.L.T("Включить");
        }

        /// <summary>
        /// Header clicks (row -1) and any row at or past bVolat.Count are ignored.
        /// </summary>
        private void nDataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            int rowIndex = e.RowIndex;
            int count = Win_Opt.bVolat.Count;
            if (rowIndex >= 0 && rowIndex < count)
            {
                // The stored flag, not the checkbox cell, decides whether this click switches the
                // file on or off. The cell is then set explicitly to match.
                if (!Win_Opt.bVolat[this.nDataGridView1.Rows[rowIndex].Cells[0].Value.ToString()])
                {
                    XmlTextReader xmlTextReader = new XmlTextReader(Win_Opt.fbVolat[this.nDataGridView1.Rows[rowIndex].Cells[0].Value.ToString()]);
                    // With DTD processing prohibited and no resolver, the file's XML cannot pull
                    // in external entities.
                    xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;
                    xmlTextReader.XmlResolver = null;
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(Volat));
                    // The grid row index doubles as the tVolat index, so rows must stay in the
                    // order Form8_Load added them from bVolat. A file that can't be read is
                    // closed, reported and left switched off.
                    try
                    {
                        Win_Opt.tVolat[rowIndex] = (Volat)xmlSerializer.Deserialize(xmlTextReader);
                    }
                    catch (Exception ex)
                    {
                        this.nDataGridView1.CancelEdit();
                        this.nDataGridView1.Rows[rowIndex].Cells[1].Value = false;
                        MessageBox.Show(ex.Message);
                        return;
                    }
                    finally
                    {
                        xmlTextReader.Close();
                    }
                    // The flags are set only after deserialization succeeds, so a failed load
                    // never marks the file as enabled.
                    this.nDataGridView1.Rows[rowIndex].Cells[1].Value = true;
                    Win_Opt.bVolat[this.nDataGridView1.Rows[rowIndex].Cells[0].Value.ToString()] = true;
                    Win_Opt.tVolat[rowIndex].start = true;
                    this.NewConnect();
                    return;
                }
                this.nDataGridView1.Rows[rowIndex].Cells[1].Value = false;
                Win_Opt.bVolat[this.nDataGridView1.Rows[rowIndex].Cells[0].Value.ToString()] = false;
                Win_Opt.tVolat[rowIndex].start = false;
                this.NewConnect();
            }
        }

        /// <summary>
        /// Unsubscribes and then resubscribes the RTS_FUT quotes for the code in column 1 of every
        /// row, using r1. Each table is walked under its own lock, and the locks are taken one
        /// after another, not nested.
        /// </summary>
        private void NewConnect()
        {
            lock (Win_Opt._lockerw)
            {
                for (int i = 0; i < Win_Opt.U1.dataTable1.Rows.Count; i++)
                {
                    DataRow row = Win_Opt.U1.dataTable1.Rows[i];
                    string code = row[1].ToString();
                    SmartX.Program.DataManager.UnsubscribeQuotes("RTS_FUT", code, Win_Opt.r1);
                    SmartX.Program.DataManager.SubscribeQuotes("RTS_FUT", code, Win_Opt.r1);
                }
            }
            lock (Win_Opt._locker2w)
            {
                for (int j = 0; j < Win_Opt.U1.dataTable2.Rows.Count; j++)
                {
                    DataRow row = Win_Opt.U1.dataTable2.Rows[j];
                    string code = row[1].ToString();
                    SmartX.Program.DataManager.UnsubscribeQuotes("RTS_FUT", code, Win_Opt.r1);
                    SmartX.Program.DataManager.SubscribeQuotes("RTS_FUT", code, Win_Opt.r1);
                }
            }
            lock (Win_Opt._locker3w)
            {
                for (int k = 0; k < Win_Opt.U1.dataTable3.Rows.Count; k++)
                {
                    DataRow row = Win_Opt.U1.dataTable3.Rows[k];
                    // Codes from dataTable3 get "_FT" appended, so "X" becomes "X_FT".
                    string code = row[1].ToString() + "_FT";
                    SmartX.Program.DataManager.UnsubscribeQuotes("RTS_FUT", code, Win_Opt.r1);
                    SmartX.Program.DataManager.SubscribeQuotes("RTS_FUT", code, Win_Opt.r1);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing bF8 here, before base disposal, happens on every Dispose call, including
            // the finalizer path where disposing is false.
            Win_Opt.bF8 = false;
            SmartX.Common.L.CultureChanged -= new EventHandler(this.L_CultureChanged);
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(Form8));
            this.nDataGridView1 = new NDataGridView();
            this.Column1 = new DataGridViewTextBoxColumn();
            this.Column2 = new DataGridViewCheckBoxColumn();
            ((ISupportInitialize)this.nDataGridView1).BeginInit();
            base.SuspendLayout();
            this.nDataGridView1.BackgroundColor = Color.FromArgb(225, 225, 225);
            this.nDataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.nDataGridView1.Columns.AddRange(new DataGridViewColumn[] { this.Column1, this.Column2 });
            this.nDataGridView1.GridColor = Color.FromArgb(180, 180, 180);
            this.nDataGridView1.Location = new Point(0, 0);
            this.nDataGridView1.Name = "nDataGridView1";
            this.nDataGridView1.Size = new System.Drawing.Size(288, 576);
            this.nDataGridView1.TabIndex = 0;
            this.nDataGridView1.CellContentClick += new DataGridViewCellEventHandler(this.nDataGridView1_CellContentClick);
            this.Column1.HeaderText = "              Имя файла";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            this.Column1.Width = 180;
            this.Column2.HeaderText = "Включить";
            this.Column2.Name = "Column2";
            this.Column2.Width = 60;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(224, 224, 234);
            base.ClientSize = new System.Drawing.Size(286, 576);
            base.Controls.Add(this.nDataGridView1);
            base.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MaximumSize = new System.Drawing.Size(294, 610);
            this.MinimumSize = new System.Drawing.Size(294, 610);
            base.Name = "Form8";
            this.Text = "Подключение IV клиента";
            base.Load += new EventHandler(this.Form8_Load);
            ((ISupportInitialize)this.nDataGridView1).EndInit();
            base.ResumeLayout(false);
        }
    }
}
