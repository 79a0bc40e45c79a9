/*
 * A dialog in which the user picks a platform toolset for a target compiler and chooses between
 * the active configuration and all configurations. The constructor stores the conversion target,
 * the platform list and the Android flag, then sets the title and the explanatory text. The
 * toolset list stays empty until Load, which builds it for the given platform. Switching the radio
 * buttons rebuilds the list, either for that platform or for every available platform. The two
 * public properties expose the radio choice and the selected combo item.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using Intel.Cpp.Resources;
using System.Drawing;
using System.Linq;
using Intel.Misc.Utilities;
using System.Collections.ObjectModel;
using Intel.Misc.Utilities.Cpp;

namespace Intel.Cpp {
    #region UseIntelCppFileDialog Dialog
    /// <summary>
    /// This form lets the user choose the platform toolset when a project is converted to another compiler.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Cpp")]
    public class UseIntelCppFileDialog : Form {
        #region Constructor/Destructor
        /// <summary>
        /// convertTo is matched against the CONVERT_TO_* constants. Any other value gets the
        /// unknown-target texts and later adds no toolset, so the dialog shows only the placeholder
        /// and OK stays disabled.
        /// </summary>
        public UseIntelCppFileDialog(String platform, Collection<string> availablePlatforms, int convertTo, bool androidTarget)
        {
            InitializeComponent();
            this.platformname = platform;
            this.androidTarget = androidTarget;
            this.availablePlatforms = availablePlatforms;
            this.convertTo = convertTo;
            if (convertTo == CONVERT_TO_INTEL) {
                Text = Resources.Resources.IDS_CMPL_CONVERSION_TO_INTEL_TITLE;
                lblInfo.Text = Resources.Resources.IDS_CMPL_CONVERSION_TO_INTEL_TEXT;
            }
            else if (convertTo == CONVERT_TO_MSVC) {
                Text = Resources.Resources.IDS_CMPL_CONVERSION_TO_MSVC_TITLE;
                lblInfo.Text = Resources.Resources.IDS_CMPL_CONVERSION_TO_MSVC_TEXT;
            }
            else if (convertTo == CONVERT_TO_GCC) {
                Text = Resources.Resources.IDS_CMPL_CONVERSION_TO_GCC_TITLE;
                lblInfo.Text = Resources.Resources.IDS_CMPL_CONVERSION_TO_GCC_TEXT;
            }
            else {
                Text = Resources.Resources.IDS_CMPL_CONVERSION_TO_UNKNOWN_TITLE;
                lblInfo.Text = Resources.Resources.IDS_CMPL_CONVERSION_TO_UNKNOWN_TEXT;
            }
            // Fires for keys pressed anywhere in the form, because InitializeComponent sets
            // KeyPreview.
            KeyDown += new KeyEventHandler(this.UseIntelCppFileDialog_KeyDown);
        }
        #endregion Constructor/Destructor

        #region Methods
        /// <summary>
        /// Rebuilds the combo from scratch. A null or empty platform means all configurations: a
        /// toolset is listed if it is valid for at least one entry of availablePlatforms. For
        /// example, with Win32 and x64 and a toolset valid only for x64, the inner loop fails on
        /// Win32, matches on x64, adds the toolset once and breaks, so nothing is listed twice.
        /// </summary>
        void UpdatePlatformToolsetsCombo(string platform = null)
        {
            comboBoxToolsets.Items.Clear();
            if (convertTo == CONVERT_TO_INTEL)
            {
                if (string.IsNullOrEmpty(platform)) {
                    foreach (var toolset in Toolsets.IntelIclToolsetsMap)
                        foreach (string p in availablePlatforms)
                            if (Toolsets.ToolsetIsValid(toolset.Value, p, useIclToolsets:true, isAndroidTarget:androidTarget)) {
                                comboBoxToolsets.Items.Add(toolset.Value);
                                break;
                            }
                }
                else
                    comboBoxToolsets.Items.AddRange((from toolset in Toolsets.IntelIclToolsetsMap
                                                    where Toolsets.ToolsetIsValid(toolset.Value, platform, useIclToolsets: true, isAndroidTarget: androidTarget)
                                                    select toolset.Value).ToArray());
            }
            else if (convertTo == CONVERT_TO_MSVC)
                comboBoxToolsets.Items.Add(Toolsets.DefaultVCPlatformToolset);
            else if (convertTo == CONVERT_TO_GCC)
                comboBoxToolsets.Items.Add(Toolsets.DefaultAndroidPlatformToolset);
            // An empty list disables OK and the combo and adds a placeholder text item, so the
            // selected item is then the placeholder, not a toolset.
            if (comboBoxToolsets.Items.Count == 0) {
                btnOK.Enabled = false;
                comboBoxToolsets.Enabled = false;
                comboBoxToolsets.Items.Add(Resources.Resources.txtNoToolsetForPlatform);
            } else {
                btnOK.Enabled = true;
                // A single toolset is shown but locked, since there is nothing to choose.
                comboBoxToolsets.Enabled = (comboBoxToolsets.Items.Count > 1);
            }
            // Selects the last entry: the placeholder when no toolset was found, otherwise the
            // last toolset added, for example index 2 of three.
            comboBoxToolsets.SelectedIndex = comboBoxToolsets.Items.Count - 1;
        }
        #endregion Methods

        #region Event handlers
        private void radioBtnConfigActive_CheckedChanged(object sender, EventArgs e) {
            RadioButton rb = (RadioButton)sender;
            // A switch raises CheckedChanged on both radio buttons, one unchecking and one
            // checking; testing Checked lets only the newly checked one rebuild the list.
            if (rb.Checked) {
                UpdatePlatformToolsetsCombo(platformname);
            }
        }

        private void radioBtnConfigAll_CheckedChanged(object sender, EventArgs e) {
            RadioButton rb = (RadioButton)sender;
            if (rb.Checked) {
                UpdatePlatformToolsetsCombo();
            }
        }

        private void UseIntelCppFileDialog_Load(object sender, EventArgs e) {
            // Builds the list for the active configuration, which InitializeComponent checks by
            // default. The CheckedChanged handlers are attached after that assignment, so no
            // rebuild runs before the constructor has stored its fields.
            UpdatePlatformToolsetsCombo(platformname);
            btnOK.Select();
        }

        private void UseIntelCppFileDialog_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.F1)
                Messages.ShowHelpByF1Keyword(@"intel.cpp.bldaps_dialog_use_intelcpp_vs10");
        }
        #endregion Event handlers

        #region Properties
        public Boolean IsActiveConfigurationOnly {
            get {
                return radioBtnConfigActive.Checked;
            }
        }

        public String SelectedToolsetName {
            get {
                return (String)comboBoxToolsets.SelectedItem;
            }
        }
        #endregion Properties

        #region Member Variables
        /// <summary>
        /// Codes for the target compiler that convertTo is compared against with ==.
        /// </summary>
        const int CONVERT_TO_INTEL = 11;
        const int CONVERT_TO_MSVC = 12;
        const int CONVERT_TO_GCC = 14;

        string platformname;
        Collection<string> availablePlatforms;
        int convertTo;
        bool androidTarget;
        #endregion Member Variables

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox grpBoxConfigs;
        private System.Windows.Forms.RadioButton radioBtnConfigActive;
        private System.Windows.Forms.RadioButton radioBtnConfigAll;
        private System.Windows.Forms.Label lblToolset;
        private System.Windows.Forms.ComboBox comboBoxToolsets;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(Boolean disposing) {
            // components is checked for null because it may never be assigned; base.Dispose runs
            // whether or not disposing is true.
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UseIntelCppFileDialog));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.lblInfo = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.grpBoxConfigs = new System.Windows.Forms.GroupBox();
            this.radioBtnConfigAll = new System.Windows.Forms.RadioButton();
            this.radioBtnConfigActive = new System.Windows.Forms.RadioButton();
            this.lblToolset = new System.Windows.Forms.Label();
            this.comboBoxToolsets = new System.Windows.Forms.ComboBox();
            this.grpBoxConfigs.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // lblInfo
            // 
            resources.ApplyResources(this.lblInfo, "lblInfo");
            this.lblInfo.Name = "lblInfo";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // grpBoxConfigs
            // 
            this.grpBoxConfigs.Controls.Add(this.radioBtnConfigAll);
            this.grpBoxConfigs.Controls.Add(this.radioBtnConfigActive);
            resources.ApplyResources(this.grpBoxConfigs, "grpBoxConfigs");
            this.grpBoxConfigs.Name = "grpBoxConfigs";
            this.grpBoxConfigs.TabStop = false;
            // 
            // radioBtnConfigAll
            // 
            resources.ApplyResources(this.radioBtnConfigAll, "radioBtnConfigAll");
            this.radioBtnConfigAll.Name = "radioBtnConfigAll";
            this.radioBtnConfigAll.UseVisualStyleBackColor = true;
            this.radioBtnConfigAll.CheckedChanged += new System.EventHandler(this.radioBtnConfigAll_CheckedChanged);
            // 
            // radioBtnConfigActive
            // 
            resources.ApplyResources(this.radioBtnConfigActive, "radioBtnConfigActive");
            this.radioBtnConfigActive.Checked = true;
            this.radioBtnConfigActive.Name = "radioBtnConfigActive";
            this.radioBtnConfigActive.TabStop = true;
            this.radioBtnConfigActive.UseVisualStyleBackColor = true;
            this.radioBtnConfigActive.CheckedChanged += new System.EventHandler(this.radioBtnConfigActive_CheckedChanged);
            // 
            // lblToolset
            // 
            resources.ApplyResources(this.lblToolset, "lblToolset");
            this.lblToolset.Name = "lblToolset";
            // 
            // comboBoxToolsets
            // 
            this.comboBoxToolsets.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxToolsets.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxToolsets, "comboBoxToolsets");
            this.comboBoxToolsets.Name = "comboBoxToolsets";
            // 
            // UseIntelCppFileDialog
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.comboBoxToolsets);
            this.Controls.Add(this.lblToolset);
            this.Controls.Add(this.grpBoxConfigs);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UseIntelCppFileDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.UseIntelCppFileDialog_Load);
            this.grpBoxConfigs.ResumeLayout(false);
            this.grpBoxConfigs.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
    #endregion
}
