/*
 * Asks for the path of the file to generate and whether it is an MSI or an MSM. The path box is
 * seeded from wizData.msiName on each activation, the type radios swap the extension in the box,
 * and Next is enabled only for a path that is not blank. OnWizardNext saves the path, creates its
 * parent folder when it is missing and records the type in wizData.msiType.
 */
namespace TestWizard
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using Wizard.UI;

    /// <summary>
    /// Summary description for DestinationPage.
    /// </summary>
    public class _5DestinationPage : InternalWizardPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private Label labelName;
        private TextBox msiNameBox;
        private GroupBox InstallTypeGroupBox;
        private RadioButton MSMButton;
        private RadioButton MSIButton;
        private SaveFileDialog saveFileDialog1;
        private Button browseButton;

        #region Init stuff
        public _5DestinationPage()
        {
            // This call is required by the Windows Form Designer.

            InitializeComponent();

        }
        #endregion

        private void DestinationPage_SetActive(object sender, CancelEventArgs e)
        {
            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            msiNameBox.Text = parent.wizData.msiName;

            // Called directly because assigning unchanged text raises no TextChanged, which would
            // otherwise leave the Next state from an earlier visit.
            msiNameBox_TextChanged(this, EventArgs.Empty);

            this.Banner.Title = parent.wizData.res.GetString("destination_title");
            this.Banner.Subtitle = parent.wizData.res.GetString("destination_subtitle");
            this.labelName.Text = parent.wizData.res.GetString("destination_labelname");
            this.browseButton.Text = parent.wizData.res.GetString("browseButton");
            this.InstallTypeGroupBox.Text = parent.wizData.res.GetString("destination_install_type_group_box");

        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            // The current directory is saved and restored around the dialog, because the dialog
            // can change it and OnWizardNext resolves relative paths against it.
            string currentDir = System.Environment.CurrentDirectory;

            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            this.saveFileDialog1.FileName = msiNameBox.Text;
            this.saveFileDialog1.Title = "New Install File name";
            this.saveFileDialog1.AddExtension = true;
            this.saveFileDialog1.Filter = "MSI files (*.msi)|*.msi|MSM files (*.msm)|*.msm";

            // FilterIndex is 1-based: an msiType of "MSI" preselects .msi, and anything else
            // preselects .msm.
            if (parent.wizData.msiType == "MSI")
                this.saveFileDialog1.FilterIndex = 1;
            else
                this.saveFileDialog1.FilterIndex = 2;


            if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                this.msiNameBox.Text = this.saveFileDialog1.FileName;
            }

            System.Environment.CurrentDirectory = currentDir;
        }

        public override void OnWizardNext(WizardPageEventArgs e)
        {
            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            parent.wizData.msiName = msiNameBox.Text;

            //create directory if it doesnt exist
            string dirName = Directory.GetParent(msiNameBox.Text).FullName;
            if (!Directory.Exists(dirName))
                Directory.CreateDirectory(dirName);

            // Any state other than MSI checked is recorded as "MSM".
            if (MSIButton.Checked == true)
                parent.wizData.msiType = "MSI";
            else
                parent.wizData.msiType = "MSM";
        }

        /// <summary>
        /// Each change of selection raises this handler and MSMButton_CheckedChanged once each.
        /// Both apply the same swap, so the second finds nothing left to replace. Replace is
        /// case-sensitive: "out\sqlany12.msi" becomes "out\sqlany12.msm", but ".MSI" stays.
        /// </summary>
        private void MSIButton_CheckedChanged(object sender, EventArgs e)
        {
            string msiName = msiNameBox.Text; 

            if (MSIButton.Checked == true)
            {
                msiNameBox.Text = msiName.Replace(".msm", ".msi");
            }
            else
            {
                msiNameBox.Text = msiName.Replace(".msi", ".msm");
            }
        }

        private void MSMButton_CheckedChanged(object sender, EventArgs e)
        {
            string msiName = msiNameBox.Text; 

            if (MSIButton.Checked == true)
            {
                msiNameBox.Text = msiName.Replace(".msm", ".msi");
            }
            else
            {
                msiNameBox.Text = msiName.Replace(".msi", ".msm");
            }
        }

        private void msiNameBox_TextChanged(object sender, EventArgs e)
        {
            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            string name = msiNameBox.Text;

            // Trim makes a name of only spaces count as empty.
            if (name.Trim() == "")
            {
                this.SetWizardButtons(WizardButtons.Back);                
            }
            else
            {
                this.SetWizardButtons(WizardButtons.Back | WizardButtons.Next);                
            }
        }
        #region Windows Form Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelName = new System.Windows.Forms.Label();
            this.msiNameBox = new System.Windows.Forms.TextBox();
            this.InstallTypeGroupBox = new System.Windows.Forms.GroupBox();
            this.MSMButton = new System.Windows.Forms.RadioButton();
            this.MSIButton = new System.Windows.Forms.RadioButton();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.browseButton = new System.Windows.Forms.Button();
            this.InstallTypeGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.Subtitle = "Please enter the name of the file to generate.";
            this.Banner.Title = "Destination Path";
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(26, 78);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(38, 13);
            this.labelName.TabIndex = 1;
            this.labelName.Text = "Name:";
            // 
            // msiNameBox
            // 
            this.msiNameBox.Location = new System.Drawing.Point(89, 75);
            this.msiNameBox.Name = "msiNameBox";
            this.msiNameBox.Size = new System.Drawing.Size(315, 20);
            this.msiNameBox.TabIndex = 2;
            this.msiNameBox.TextChanged += new System.EventHandler(this.msiNameBox_TextChanged);
            // 
            // InstallTypeGroupBox
            // 
            this.InstallTypeGroupBox.Controls.Add(this.MSMButton);
            this.InstallTypeGroupBox.Controls.Add(this.MSIButton);
            this.InstallTypeGroupBox.Location = new System.Drawing.Point(30, 173);
            this.InstallTypeGroupBox.Name = "InstallTypeGroupBox";
            this.InstallTypeGroupBox.Size = new System.Drawing.Size(374, 45);
            this.InstallTypeGroupBox.TabIndex = 3;
            this.InstallTypeGroupBox.TabStop = false;
            this.InstallTypeGroupBox.Text = "Install Type";
            // 
            // MSMButton
            // 
            this.MSMButton.AutoSize = true;
            this.MSMButton.Location = new System.Drawing.Point(87, 20);
            this.MSMButton.Name = "MSMButton";
            this.MSMButton.Size = new System.Drawing.Size(50, 17);
            this.MSMButton.TabIndex = 1;
            this.MSMButton.Text = "MSM";
            this.MSMButton.UseVisualStyleBackColor = true;
            this.MSMButton.CheckedChanged += new System.EventHandler(this.MSMButton_CheckedChanged);
            // 
            // MSIButton
            // 
            this.MSIButton.AutoSize = true;
            this.MSIButton.Checked = true;
            this.MSIButton.Location = new System.Drawing.Point(26, 20);
            this.MSIButton.Name = "MSIButton";
            this.MSIButton.Size = new System.Drawing.Size(44, 17);
            this.MSIButton.TabIndex = 0;
            this.MSIButton.TabStop = true;
            this.MSIButton.Text = "MSI";
            this.MSIButton.UseVisualStyleBackColor = true;
            this.MSIButton.CheckedChanged += new System.EventHandler(this.MSIButton_CheckedChanged);
            // 
            // browseButton
            // 
            this.browseButton.Location = new System.Drawing.Point(140, 118);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(129, 23);
            this.browseButton.TabIndex = 4;
            this.browseButton.Text = "Browse";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // _5DestinationPage
            // 
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.InstallTypeGroupBox);
            this.Controls.Add(this.msiNameBox);
            this.Name = "_5DestinationPage";
            this.Size = new System.Drawing.Size(432, 293);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.DestinationPage_SetActive);
            this.Controls.SetChildIndex(this.msiNameBox, 0);
            this.Controls.SetChildIndex(this.InstallTypeGroupBox, 0);
            this.Controls.SetChildIndex(this.browseButton, 0);
            this.Controls.SetChildIndex(this.labelName, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.InstallTypeGroupBox.ResumeLayout(false);
            this.InstallTypeGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #endregion
    }
}
