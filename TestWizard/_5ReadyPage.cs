/*
 * The final page: it shows localized ready text and, on Next, asks wizData.CreateMSI to build the
 * package from the settings gathered on the earlier pages.
 */
namespace TestWizard
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using Wizard.UI;

    /// <summary>
    /// Summary description for _5ReadyPage.
    /// </summary>
    public class _5ReadyPage : InternalWizardPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label label1;

        #region Init stuff

        public _5ReadyPage()
        {
            // This call is required by the Windows Form Designer.

            InitializeComponent();
        }

        #endregion

        private void _5ReadyPage_SetActive(object sender, CancelEventArgs e)
        {
            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            // Only the title and label are localized; the subtitle keeps the designer's empty
            // string.
            this.Banner.Title = parent.wizData.res.GetString("ready_title");

            this.label1.Text = parent.wizData.res.GetString("ready_label");
        }

        /// <summary>
        /// Creates the package the earlier pages describe; the wizard ends once it is written.
        /// </summary>
        public override void OnWizardNext(WizardPageEventArgs e)
        {
            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            if (!parent.wizData.CreateMSI())
            {
                // The message names the target file. Setting Cancel stops the wizard from moving
                // past this page, so the settings can still be changed.
                MessageBox.Show(parent.wizData.res.GetString("create_failed") + parent.wizData.msiName, parent.Text);
                e.Cancel = true;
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
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.Subtitle = "";
            this.Banner.Title = "Ready to create the MSI file";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(23, 83);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(159, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Click Next to create the MSI file.";
            // 
            // _5ReadyPage
            // 
            this.Controls.Add(this.label1);
            this.Name = "_5ReadyPage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this._5ReadyPage_SetActive);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

}
    #endregion
}
