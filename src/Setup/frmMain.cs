/*
 * Settings window that fills pnlHost with the WPF UserControl1 through an ElementHost, opened on
 * the tab passed in. OK saves through the control's SaveSettings and then closes with OK. Cancel
 * closes through its DialogResult without saving.
 */
namespace Stratosphere.Setup
{
    using System;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;

    public partial class frmMain : Form
    {
        // Only WinForms types in fields and signatures: the WPF control is made inside the constructor
        private readonly Action saveSettings;

        public frmMain(string tab)
        {
            this.InitializeComponent();
            this.Icon = Properties.Resources.favicon;

            var userControl = new UserControl1 { Tab = tab };
            this.pnlHost.Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = userControl });
            this.saveSettings = userControl.SaveSettings;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.saveSettings();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
