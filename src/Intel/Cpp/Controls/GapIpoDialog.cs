/*
 * Shows a fixed warning text with OK and Cancel buttons that carry those dialog results; Enter and
 * Escape press them, so the caller reads the choice from the result.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Intel.Cpp.Controls
{
    /// <summary>
    /// Warns that the file is built with multi-file interprocedural optimization: OK runs the
    /// analysis anyway, Cancel stops it.
    /// </summary>
    public class GapIpoDialog : Form
    {
        public GapIpoDialog(GAPPage page)
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        private Label lblInfo;
        private Button btnOK;
        private Button btnCancel;

        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblInfo.Location = new Point(12, 12);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new Size(360, 88);
            this.lblInfo.Text = Resources.Resources.GAP_Ipo_Warning;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(216, 110);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(297, 110);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(384, 145);
            this.Controls.AddRange(new Control[] { this.lblInfo, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GapIpoDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Resources.Resources.Confirmation;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
