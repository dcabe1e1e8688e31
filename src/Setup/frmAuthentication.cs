/*
 * Sign-in dialog for a pasted API token. OK trims the token and stores it through GlobalClass,
 * then closes with OK only when GlobalClass.GetAccount returns an account with an Id. A blank box
 * or a failed lookup shows a message box and leaves the dialog open for another try. Cancel closes
 * it through its DialogResult.
 */
namespace Stratosphere.Setup
{
    using System;
    using System.Windows.Forms;

    public partial class frmAuthentication : Form
    {
        public frmAuthentication()
        {
            this.InitializeComponent();
            this.Icon = Properties.Resources.favicon;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // A box holding only spaces counts as empty, so nothing is stored for it.
            if (string.IsNullOrWhiteSpace(this.txtToken.Text))
            {
                MessageBox.Show("Please paste your API token", "Stratosphere");
                return;
            }

            GlobalClass.SetJsonWebToken(this.txtToken.Text.Trim());
            var account = GlobalClass.GetAccount();
            if (account?.Id == null)
            {
                MessageBox.Show("Stratosphere could not sign in with this API token", "Stratosphere");
                return;
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
