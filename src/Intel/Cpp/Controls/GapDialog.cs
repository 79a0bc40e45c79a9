/*
 * The form is filled from a GAPPage when it is constructed and shows the scope text above the
 * choices. Its read-only properties read the controls directly, so they always reflect the current
 * choices. The FormClosed handler is the only place where the page is changed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Intel.Cpp.Misc;

namespace Intel.Cpp.Controls
{
    /// <summary>
    /// Asks for the options of one analysis run, starting from the options page's values; on OK
    /// the choice is written back to the page in memory, so the end dialog names its remarks file.
    /// </summary>
    public class GapDialog : Form
    {
        private readonly GAPPage page;

        public GapDialog(GAPPage page, string scope)
        {
            InitializeComponent();
            this.page = page;
            lblScope.Text = scope;
            // The combo box index is the GapLevel's integer value, so the four items must stay in
            // the enum's order; a level outside 0 to 3 makes this assignment throw
            // ArgumentOutOfRangeException.
            comboBoxLevel.SelectedIndex = (int)page.GapLevel;
            textBoxMessageIds.Text = page.GapSuppressRemarkIds;
            checkBoxSuppressWarn.Checked = page.SuppressCompilerWarn;
            checkBoxRemarksToFile.Checked = page.SendRemarksToFile;
            textBoxRemarksFile.Text = page.RemarksFile;
            // The file box starts enabled only when remarks go to a file; after that, the
            // CheckedChanged handler keeps it in step with the check box.
            textBoxRemarksFile.Enabled = page.SendRemarksToFile;
        }

        public GapLevel GapLevel
        {
            get { return (GapLevel)comboBoxLevel.SelectedIndex; }
        }

        /// <summary>
        /// Remark ids to suppress, as typed (comma-separated).
        /// </summary>
        public string MessageIds
        {
            get { return textBoxMessageIds.Text; }
        }

        public bool SuppressCompilerWarn
        {
            get { return checkBoxSuppressWarn.Checked; }
        }

        public bool SendRemarksToFile
        {
            get { return checkBoxRemarksToFile.Checked; }
        }

        public string RemarksFile
        {
            get { return textBoxRemarksFile.Text; }
        }

        private void checkBoxRemarksToFile_CheckedChanged(object sender, EventArgs e)
        {
            textBoxRemarksFile.Enabled = checkBoxRemarksToFile.Checked;
        }

        private void GapDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Cancel, Escape and the close box all leave a result other than OK, so the page keeps
            // its earlier values.
            if (DialogResult != DialogResult.OK)
                return;
            page.GapLevel = GapLevel;
            page.GapSuppressRemarkIds = MessageIds;
            page.SuppressCompilerWarn = SuppressCompilerWarn;
            page.SendRemarksToFile = SendRemarksToFile;
            page.RemarksFile = RemarksFile;
        }

        #region Windows Form Designer generated code
        private Label lblScope;
        private Label lblLevel;
        private ComboBox comboBoxLevel;
        private Label lblMessageIds;
        private TextBox textBoxMessageIds;
        private CheckBox checkBoxSuppressWarn;
        private CheckBox checkBoxRemarksToFile;
        private TextBox textBoxRemarksFile;
        private Button btnOK;
        private Button btnCancel;

        private void InitializeComponent()
        {
            this.lblScope = new Label();
            this.lblLevel = new Label();
            this.comboBoxLevel = new ComboBox();
            this.lblMessageIds = new Label();
            this.textBoxMessageIds = new TextBox();
            this.checkBoxSuppressWarn = new CheckBox();
            this.checkBoxRemarksToFile = new CheckBox();
            this.textBoxRemarksFile = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblScope.Location = new Point(12, 12);
            this.lblScope.Name = "lblScope";
            this.lblScope.Size = new Size(360, 30);
            this.lblLevel.Location = new Point(12, 53);
            this.lblLevel.Name = "lblLevel";
            this.lblLevel.Size = new Size(132, 15);
            this.lblLevel.Text = Resources.Resources.GAP_Level;
            this.comboBoxLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxLevel.Items.AddRange(new object[] { Resources.Resources.GAP_Simple, Resources.Resources.GAP_Moderate, Resources.Resources.GAP_Maximum, Resources.Resources.GAP_Extreme });
            this.comboBoxLevel.Location = new Point(150, 50);
            this.comboBoxLevel.Name = "comboBoxLevel";
            this.comboBoxLevel.Size = new Size(222, 21);
            this.comboBoxLevel.TabIndex = 0;
            this.lblMessageIds.Location = new Point(12, 83);
            this.lblMessageIds.Name = "lblMessageIds";
            this.lblMessageIds.Size = new Size(132, 15);
            this.lblMessageIds.Text = Resources.Resources.GAP_SuppressRemarkIds;
            this.textBoxMessageIds.Location = new Point(150, 80);
            this.textBoxMessageIds.Name = "textBoxMessageIds";
            this.textBoxMessageIds.Size = new Size(222, 20);
            this.textBoxMessageIds.TabIndex = 1;
            this.checkBoxSuppressWarn.Location = new Point(12, 110);
            this.checkBoxSuppressWarn.Name = "checkBoxSuppressWarn";
            this.checkBoxSuppressWarn.Size = new Size(360, 20);
            this.checkBoxSuppressWarn.TabIndex = 2;
            this.checkBoxSuppressWarn.Text = Resources.Resources.GAP_SuppressCompilerWarn;
            this.checkBoxRemarksToFile.Location = new Point(12, 136);
            this.checkBoxRemarksToFile.Name = "checkBoxRemarksToFile";
            this.checkBoxRemarksToFile.Size = new Size(360, 20);
            this.checkBoxRemarksToFile.TabIndex = 3;
            this.checkBoxRemarksToFile.Text = Resources.Resources.GAP_RemarksToFile;
            this.checkBoxRemarksToFile.CheckedChanged += new EventHandler(this.checkBoxRemarksToFile_CheckedChanged);
            this.textBoxRemarksFile.Location = new Point(30, 160);
            this.textBoxRemarksFile.Name = "textBoxRemarksFile";
            this.textBoxRemarksFile.Size = new Size(342, 20);
            this.textBoxRemarksFile.TabIndex = 4;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(216, 200);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(297, 200);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(384, 235);
            this.Controls.AddRange(new Control[] { this.lblScope, this.lblLevel, this.comboBoxLevel, this.lblMessageIds, this.textBoxMessageIds, this.checkBoxSuppressWarn, this.checkBoxRemarksToFile, this.textBoxRemarksFile, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GapDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Resources.Resources.GAP_Dialog_Title;
            this.FormClosed += new FormClosedEventHandler(this.GapDialog_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
