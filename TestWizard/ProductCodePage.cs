/*
 * Lets the user either build a new install, named in a text box, or upgrade an existing package,
 * whose path is typed in or picked with a file dialog. Choosing a path reads the ProductCode,
 * ProductName and UpgradeCode properties from that package's Property table through msi.dll and
 * copies them into the shared wizData on the parent sheet. The radio button handler switches which
 * boxes are enabled, regenerates the product code for a new install and sets a default output
 * name. Next is enabled only when the active mode has a usable name, and OnWizardNext stores the
 * choice, then rebuilds the feature tree and marks features from the old package.
 */
namespace TestWizard
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using Wizard.UI;

    /// <summary>
    /// Summary description for ProductCodePage.
    /// </summary>
    public class ProductCodePage : InternalWizardPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private FolderBrowserDialog folderBrowserDialog1;
        private Label productNameLabel;
        private TextBox productNameBox;
        private RadioButton newInstallButton;
        private RadioButton upgradeInstallButton;
        private Button browse;
        /// <summary>
        /// Path of the package to upgrade. Every change to its text, whether typed or set by
        /// browse_Click, re-reads that package through getInfoForOldMSI.
        /// </summary>
        private TextBox oldMSIBox;
        private OpenFileDialog openFileDialog1;
        private Label existingProductNameLabel;
        /// <summary>
        /// Shows the product name read from the chosen package. In upgrade mode, OnWizardNext takes
        /// wizData.productName from here.
        /// </summary>
        private TextBox existingProductNameBox;
        /// <summary>
        /// Build 64-bit option. It can be used only when wizData.isWin64 is set, and each change is
        /// written to wizData.build64BitMSI and rebuilds the feature tree.
        /// </summary>
        private CheckBox checkBox1;

        

        #region  Win32 MSI API Imports

        [DllImport("msi.dll", SetLastError = true)]
        private static extern uint MsiOpenDatabase(string szDatabasePath, IntPtr phPersist, out IntPtr phDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiDatabaseOpenView(IntPtr hDatabase,
           [MarshalAs(UnmanagedType.LPWStr)] String szQuery, out IntPtr phView);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiViewExecute(IntPtr hView, IntPtr hRecord);

        /// <summary> 
        /// MsiViewFetch function
        /// 
        /// Fetches a handle to the next sequential record that satisfies the query.
        /// You should release the allocated record handle with the
        /// MsiCloseHandle function when the handle is no longer needed.
        /// </summary>
        /// <param name="hView">
        /// Handle to the view object.
        /// </param>
        /// <param name="hRecord">
        /// Pointer to a variable that receives an MSIHANDLE to the fetched record.
        /// </param>
        /// <returns>
        /// If the function succeeds, it returns ERROR_SUCCESS.
        /// </returns>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiViewFetch(IntPtr hView, out IntPtr hRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiRecordGetString(IntPtr hRecord, int iField, StringBuilder szValueBuf, ref int pcchValueBuf);

        [DllImport("msi.dll")]
        private static extern uint MsiCloseHandle(IntPtr hAny);
        #endregion


        #region Init stuff

        public ProductCodePage()
        {
            // This call is required by the Windows Form Designer.

            InitializeComponent();
        }
        #endregion Init stuff


        /// <summary>
        /// Runs each time the page is shown and restores the controls from wizData, so returning
        /// with Back shows the earlier choices. The feature tree is built here only on the first
        /// visit, because later visits find it already filled.
        /// </summary>
        private void ProductCodePage_SetActive(object sender, CancelEventArgs e)
        {
            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            if (parent.wizData.treeView1 == null)
                parent.wizData.FillTreeView();

            // Setting the radio raises newInstallButton_CheckedChanged only if its state actually
            // changes; that handler then also regenerates the product code and resets
            // wizData.msiName.
            if (parent.wizData.newMSI == true)
            {
                this.newInstallButton.Checked = true;
                this.productNameBox.Text = parent.wizData.productName;

                if (parent.wizData.isWin64)
                {
                    checkBox1.Enabled = true;

                    if (parent.wizData.build64BitMSI)
                        checkBox1.Checked = true;
                }
                else
                {
                    checkBox1.Enabled = false;
                    checkBox1.Checked = false;
                }

            }
            else
            {
                this.newInstallButton.Checked = false;
                this.existingProductNameBox.Text = parent.wizData.productName;
            }

            // Next is offered only for what the page accepts: a product name, or an existing
            // package with a name and a valid code.
            if (parent.wizData.newMSI == true)
                productNameBox_TextChanged(this, EventArgs.Empty);
            else
                getInfoForOldMSI();

            // Captions come from the resource set in wizData and replace the designer defaults.
            this.Banner.Title = parent.wizData.res.GetString("product_code_title");
            this.Banner.Subtitle = parent.wizData.res.GetString("product_code_subtitle");
            this.productNameLabel.Text = parent.wizData.res.GetString("product_name_label");

            this.browse.Text = parent.wizData.res.GetString("browseButton");

        }


        /// <summary>
        /// Copies the name for the active mode into wizData. An empty oldMsiName is what the
        /// features page reads as a new install, and it then shows checkboxes.
        /// </summary>
        public override void OnWizardNext(WizardPageEventArgs e)
        {
            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            if (parent.wizData.newMSI == true)
            {
                parent.wizData.productName = productNameBox.Text;
                parent.wizData.oldMsiName = "";
            }
            else
            {
                parent.wizData.productName = existingProductNameBox.Text;
                parent.wizData.oldMsiName = oldMSIBox.Text;
            }

            // The tree is rebuilt from the current settings before CheckFeaturesFromOldMSI, so
            // that call works on the tree for those settings.
            parent.wizData.FillTreeView();
            parent.wizData.CheckFeaturesFromOldMSI();
        }

        /// <summary>
        /// Tests wizData.productCode, not a parameter, by trying to parse it as a Guid, and treats
        /// a FormatException as invalid. For example, "" or "abc" gives false, while 32 hex digits
        /// in braces with hyphens gives true.
        /// </summary>
        private bool isGuidValid()
        {
            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();
            string guid = parent.wizData.productCode;

            bool isGuidValid = false;

            try
            {
                new Guid(guid);
                isGuidValid = true;
            }
            catch (FormatException)
            {
                isGuidValid = false;
            }

            return isGuidValid;
        }

        /// <summary>
        /// Handles both directions of the new-install radio. Checking the upgrade radio unchecks
        /// this one, since both share the page as container, and that raises this handler, so the
        /// upgrade branch runs here too.
        /// </summary>
        private void newInstallButton_CheckedChanged(object sender, EventArgs e)
        {
            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            // The major version feeds the default output name. For example, 12 gives targetMsiDir
            // + "sqlany12.msi" for a new install and "sqlany12_upgrade.msi" for an upgrade.
            // targetMsiDir is joined without a separator, so it has to end with one.
            string major = parent.wizData.version.Major.ToString();

            if (newInstallButton.Checked == true)
            {
                // Each switch to new install gets a freshly generated product code.
                parent.wizData.generateProductCode();

                oldMSIBox.Enabled = false;
                browse.Enabled = false;
                this.productNameBox.Enabled = true;
                this.existingProductNameBox.Enabled = false;
                parent.wizData.newMSI = true;

                // Re-evaluates Next for the name box; otherwise the button would keep the state
                // the upgrade mode left.
                productNameBox_TextChanged(this, EventArgs.Empty);

                if (parent.wizData.isWin64)
                {
                    checkBox1.Enabled = true;

                    if (parent.wizData.build64BitMSI)
                        checkBox1.Checked = true;
                }

                parent.wizData.msiName = parent.wizData.targetMsiDir + "sqlany" + major + ".msi";
            }
            else
            {
                oldMSIBox.Enabled = true;
                productNameBox.Enabled = false;
                browse.Enabled = true;
                this.existingProductNameBox.Enabled = false;

                parent.wizData.newMSI = false;

                // Reads whatever path is already in oldMSIBox, so switching back to upgrade
                // restores that package's code and name and the matching Next state.
                getInfoForOldMSI();

                checkBox1.Enabled = false;
                parent.wizData.msiName = parent.wizData.targetMsiDir + "sqlany" + major + "_upgrade.msi";
            }       
        }

        private void browse_Click(object sender, EventArgs e)
        {
            // The current directory is saved and restored around the dialog, because the dialog
            // can change it and relative paths would then resolve elsewhere.
            string currentDir = System.Environment.CurrentDirectory;

            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            this.openFileDialog1.FileName = oldMSIBox.Text;
            this.openFileDialog1.Title = "Existing Install File name";
            this.openFileDialog1.AddExtension = true;
            this.openFileDialog1.Filter = "MSI files (*.msi)|*.msi|MSM files (*.msm)|*.msm";

            // FilterIndex is 1-based: an msiType of "MSI" selects the .msi filter, and any other
            // value selects .msm.
            if (parent.wizData.msiType == "MSI")
                this.openFileDialog1.FilterIndex = 1;
            else
                this.openFileDialog1.FilterIndex = 2;

            // A confirmed choice is written to oldMSIBox, whose TextChanged handler then reads the
            // package.
            if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                this.oldMSIBox.Text = this.openFileDialog1.FileName;
            }

            System.Environment.CurrentDirectory = currentDir;
        }

        /// <summary>
        /// Runs one query per property on the Property table, in the order ProductCode,
        /// ProductName, UpgradeCode, and reads field 2, the value, of the fetched record. Returns 0
        /// when all three were read, and 1 at the first failing open, execute or fetch. Outputs
        /// read before a failure keep their values; the rest stay empty.
        /// </summary>
        private int getProductCode(string msiName, out string productCode, out string productName, out string upgradeCode)
        {
            productCode = "";
            productName = "";
            upgradeCode = "";

            IntPtr iWindowsInstallerDatabase, iView, iRecordHandle;
            iView = new System.IntPtr(0);
            // The zero record handle also serves as the null parameter record passed to
            // MsiViewExecute.
            iRecordHandle = new System.IntPtr(0);
            Int32 iStatus = 0;

            //Open database read-only
            iStatus = (int)MsiOpenDatabase(msiName, iRecordHandle, out iWindowsInstallerDatabase);

            // The finally block closes the record, view and database handles on every exit,
            // including each early return.
            try
            {

            string sqlQuery = "SELECT * FROM Property WHERE Property='ProductCode'";
            iStatus = MsiDatabaseOpenView(iWindowsInstallerDatabase, sqlQuery, out iView);

            if (iStatus != 0)
                return 1;

            iStatus = MsiViewExecute(iView, iRecordHandle);

            if (iStatus != 0)
                return 1;

            iStatus = (int)MsiViewFetch(iView, out iRecordHandle);

            if (iStatus != 0)
                return 1;


            // Each buffer holds 100 characters. The size is passed by reference because the call
            // updates it to the length of the string it copied.
            StringBuilder returnString = new StringBuilder("", 100);
            Int32 size = 100;

            StringBuilder value = new StringBuilder("", 100);
            Int32 valuesize = 100;

            //Get property in record
            iStatus = MsiRecordGetString(iRecordHandle, 1, returnString, ref size);

            //Get value in record
            iStatus = MsiRecordGetString(iRecordHandle, 2, value, ref valuesize);

            productCode = value.ToString();

            //
            // Get Product Name
            //
            MsiCloseHandle(iRecordHandle);
            // Each handle is zeroed after closing so that the finally block, which closes all
            // three, is given zero instead of a handle that was already released.
            iRecordHandle = IntPtr.Zero;
            MsiCloseHandle(iView);
            iView = IntPtr.Zero;
            // The same open, execute and fetch sequence repeats for ProductName. A package with no
            // such row fails the fetch and returns 1.
            sqlQuery = "SELECT * FROM Property WHERE Property='ProductName'";
            iStatus = MsiDatabaseOpenView(iWindowsInstallerDatabase, sqlQuery, out iView);

            if (iStatus != 0)
                return 1;

            iStatus = MsiViewExecute(iView, iRecordHandle);

            if (iStatus != 0)
                return 1;

            iStatus = (int)MsiViewFetch(iView, out iRecordHandle);

            if (iStatus != 0)
                return 1;

            StringBuilder value2 = new StringBuilder("", 100);
            Int32 valuesize2 = 100;

            //Get value in record
            iStatus = MsiRecordGetString(iRecordHandle, 2, value2, ref valuesize2);

            productName = value2.ToString();

            
            //
            // Get Upgrade Code
            //
            MsiCloseHandle(iRecordHandle);
            iRecordHandle = IntPtr.Zero;
            MsiCloseHandle(iView);
            iView = IntPtr.Zero;
            // The sequence repeats once more for UpgradeCode, which is the last property read.
            sqlQuery = "SELECT * FROM Property WHERE Property='UpgradeCode'";
            iStatus = MsiDatabaseOpenView(iWindowsInstallerDatabase, sqlQuery, out iView);

            if (iStatus != 0)
                return 1;

            iStatus = MsiViewExecute(iView, iRecordHandle);

            if (iStatus != 0)
                return 1;

            iStatus = (int)MsiViewFetch(iView, out iRecordHandle);

            if (iStatus != 0)
                return 1;

            StringBuilder value3 = new StringBuilder("", 100);
            Int32 valuesize3 = 100;

            //Get value in record
            iStatus = MsiRecordGetString(iRecordHandle, 2, value3, ref valuesize3);

            upgradeCode = value3.ToString();

            return 0;
            }
            finally
            {
                MsiCloseHandle(iRecordHandle);
                MsiCloseHandle(iView);
                MsiCloseHandle(iWindowsInstallerDatabase);
            }
        }

        /// <summary>
        /// Refreshes wizData from the path in oldMSIBox and decides whether Next is offered. A
        /// failed read leaves empty outputs, and an empty name or product code leaves only Back.
        /// </summary>
        private void getInfoForOldMSI()
        {
            string fileName = oldMSIBox.Text;
            string productCode = "";
            string productName = "";
            string upgradeCode = "";
            getProductCode(fileName, out productCode, out productName, out upgradeCode);

            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            parent.wizData.productCode = productCode;
            parent.wizData.upgradeCode = upgradeCode;
            this.existingProductNameBox.Text = productName;

            parent.wizData.productName = productName;
            
            // Next depends only on the product name and the product code. The upgrade code plays
            // no part in it.
            if (this.existingProductNameBox.Text != "" &&
                isGuidValid() == true)
            {
                this.SetWizardButtons(WizardButtons.Back | WizardButtons.Next);                
            }
            else
            {
                this.SetWizardButtons(WizardButtons.Back);
            }
        }

        /// <summary>
        /// Runs on every keystroke, so each partial path is tried as a package until a complete one
        /// opens.
        /// </summary>
        private void oldMSIBox_TextChanged(object sender, EventArgs e)
        {
            getInfoForOldMSI();
        }

        private void productNameBox_TextChanged(object sender, EventArgs e)
        {
            // Only emptiness is tested, so a name made of spaces still enables Next.
            if (this.productNameBox.Text != "")
            {
                this.SetWizardButtons(WizardButtons.Back | WizardButtons.Next);                
            }
            else
            {
                this.SetWizardButtons(WizardButtons.Back);
            }
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            parent.wizData.build64BitMSI = checkBox1.Checked;

            // Rebuilds the feature tree so that it matches the new 64-bit setting.
            parent.wizData.FillTreeView();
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
#endregion
        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout, which also wires the handlers above to their controls. The upgrade
        /// radio has no handler of its own; its changes reach newInstallButton_CheckedChanged.
        /// </summary>
        private void InitializeComponent()
        {
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.productNameLabel = new System.Windows.Forms.Label();
            this.productNameBox = new System.Windows.Forms.TextBox();
            this.newInstallButton = new System.Windows.Forms.RadioButton();
            this.upgradeInstallButton = new System.Windows.Forms.RadioButton();
            this.browse = new System.Windows.Forms.Button();
            this.oldMSIBox = new System.Windows.Forms.TextBox();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.existingProductNameLabel = new System.Windows.Forms.Label();
            this.existingProductNameBox = new System.Windows.Forms.TextBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
// 
// Banner
// 
            this.Banner.Subtitle = "Create a new standalone install, or upgrade an existing install.";
            this.Banner.Title = "New install or upgrade?";
// 
// productNameLabel
// 
            this.productNameLabel.AutoSize = true;
            this.productNameLabel.Location = new System.Drawing.Point(75, 117);
            this.productNameLabel.Name = "productNameLabel";
            this.productNameLabel.Size = new System.Drawing.Size(75, 13);
            this.productNameLabel.TabIndex = 3;
            this.productNameLabel.Text = "Product Name";
// 
// productNameBox
// 
            this.productNameBox.Location = new System.Drawing.Point(177, 110);
            this.productNameBox.Name = "productNameBox";
            this.productNameBox.Size = new System.Drawing.Size(228, 20);
            this.productNameBox.TabIndex = 4;
            this.productNameBox.TextChanged += new System.EventHandler(this.productNameBox_TextChanged);
// 
// newInstallButton
// 
            this.newInstallButton.AutoSize = true;
            this.newInstallButton.Location = new System.Drawing.Point(31, 85);
            this.newInstallButton.Name = "newInstallButton";
            this.newInstallButton.Size = new System.Drawing.Size(111, 17);
            this.newInstallButton.TabIndex = 5;
            this.newInstallButton.TabStop = true;
            this.newInstallButton.Text = "Create New Install";
            this.newInstallButton.UseVisualStyleBackColor = true;
            this.newInstallButton.CheckedChanged += new System.EventHandler(this.newInstallButton_CheckedChanged);
// 
// upgradeInstallButton
// 
            this.upgradeInstallButton.AutoSize = true;
            this.upgradeInstallButton.Location = new System.Drawing.Point(31, 177);
            this.upgradeInstallButton.Name = "upgradeInstallButton";
            this.upgradeInstallButton.Size = new System.Drawing.Size(135, 17);
            this.upgradeInstallButton.TabIndex = 6;
            this.upgradeInstallButton.TabStop = true;
            this.upgradeInstallButton.Text = "Upgrade Existing Install";
            this.upgradeInstallButton.UseVisualStyleBackColor = true;
// 
// browse
// 
            this.browse.Location = new System.Drawing.Point(74, 211);
            this.browse.Name = "browse";
            this.browse.Size = new System.Drawing.Size(76, 24);
            this.browse.TabIndex = 7;
            this.browse.Text = "Browse";
            this.browse.UseVisualStyleBackColor = true;
            this.browse.Click += new System.EventHandler(this.browse_Click);
// 
// oldMSIBox
// 
            this.oldMSIBox.Location = new System.Drawing.Point(177, 214);
            this.oldMSIBox.Name = "oldMSIBox";
            this.oldMSIBox.Size = new System.Drawing.Size(228, 20);
            this.oldMSIBox.TabIndex = 8;
            this.oldMSIBox.TextChanged += new System.EventHandler(this.oldMSIBox_TextChanged);
// 
// openFileDialog1
// 
            this.openFileDialog1.FileName = "openFileDialog1";
// 
// existingProductNameLabel
// 
            this.existingProductNameLabel.AutoSize = true;
            this.existingProductNameLabel.Location = new System.Drawing.Point(71, 254);
            this.existingProductNameLabel.Name = "existingProductNameLabel";
            this.existingProductNameLabel.Size = new System.Drawing.Size(75, 13);
            this.existingProductNameLabel.TabIndex = 9;
            this.existingProductNameLabel.Text = "Product Name";
// 
// existingProductNameBox
// 
            this.existingProductNameBox.Location = new System.Drawing.Point(177, 251);
            this.existingProductNameBox.Name = "existingProductNameBox";
            this.existingProductNameBox.Size = new System.Drawing.Size(228, 20);
            this.existingProductNameBox.TabIndex = 10;
// 
// checkBox1
// 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(78, 145);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(109, 17);
            this.checkBox1.TabIndex = 11;
            this.checkBox1.Text = "Build 64-Bit Install";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
// 
// ProductCodePage
// 
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.existingProductNameBox);
            this.Controls.Add(this.existingProductNameLabel);
            this.Controls.Add(this.oldMSIBox);
            this.Controls.Add(this.productNameBox);
            this.Controls.Add(this.newInstallButton);
            this.Controls.Add(this.productNameLabel);
            this.Controls.Add(this.upgradeInstallButton);
            this.Controls.Add(this.browse);
            this.Name = "ProductCodePage";
            this.Size = new System.Drawing.Size(432, 293);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.ProductCodePage_SetActive);
            this.Controls.SetChildIndex(this.browse, 0);
            this.Controls.SetChildIndex(this.upgradeInstallButton, 0);
            this.Controls.SetChildIndex(this.productNameLabel, 0);
            this.Controls.SetChildIndex(this.newInstallButton, 0);
            this.Controls.SetChildIndex(this.productNameBox, 0);
            this.Controls.SetChildIndex(this.oldMSIBox, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Controls.SetChildIndex(this.existingProductNameLabel, 0);
            this.Controls.SetChildIndex(this.existingProductNameBox, 0);
            this.Controls.SetChildIndex(this.checkBox1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
}
}
