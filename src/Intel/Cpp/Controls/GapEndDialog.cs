/*
 * Shows a modal notice that the analysis build has finished, pointing to the remarks file when the
 * page sends remarks to one, else to the build output.
 */
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Intel.Cpp.Controls
{
    /// <summary>
    /// Says that the analysis build is done and where its remarks are: the page's remarks file
    /// when remarks go to a file, else the build output.
    /// </summary>
    public class GapEndDialog : Form
    {
        public GapEndDialog(GAPPage page)
        {
            // Must run first: it creates lblInfo, which the lines below write to.
            InitializeComponent();
            // Same test and trimming as the /Qguide-file option that ExecGap builds.
            if (page.SendRemarksToFile && !string.IsNullOrWhiteSpace(page.RemarksFile))
                lblInfo.Text = string.Format(CultureInfo.CurrentCulture, Resources.Resources.GAP_End_File, page.RemarksFile.Trim(' ', '"'));
            else
                lblInfo.Text = Resources.Resources.GAP_End_Output;
        }

        #region Windows Form Designer generated code
        private Label lblInfo;
        private Button btnOK;

        /// <summary>
        /// btnOK is both accept and cancel button, so Enter and Esc each close the dialog with
        /// DialogResult.OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.btnOK = new Button();
            this.SuspendLayout();
            this.lblInfo.Location = new Point(12, 12);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new Size(360, 60);
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(297, 84);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.ClientSize = new Size(384, 119);
            this.Controls.AddRange(new Control[] { this.lblInfo, this.btnOK });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GapEndDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Resources.Resources.GAP_Dialog_Title;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
