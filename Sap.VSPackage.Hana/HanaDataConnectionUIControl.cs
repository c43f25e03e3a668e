/*
 * Presents a Windows Forms panel where the user chooses how to reach a HANA data source, either by
 * ODBC data source name or by host and database, and how to log in. The constructor localizes
 * resources, builds the controls, fills the DSN list from the ODBC sources and sets which fields
 * are enabled. LoadProperties copies the stored connection properties into the controls.
 * SetProperty is attached to the text and checked-changed events of the input controls and writes
 * their values back into the base class's ConnectionProperties. The _loading flag is set only
 * during LoadProperties and stops those writes while the controls are being filled, and UpdateUI
 * adjusts which fields are enabled after each pass.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Sap.Data.Hana;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.Framework.AdoDotNet;

namespace Sap.VSPackage.Hana
{
    /// <summary>
    /// Summary description for HanaDataConnectionUIControl.
    /// </summary>
    internal class HanaDataConnectionUIControl : DataConnectionUIControl
    {
        private Configuration _config;
        private System.Windows.Forms.GroupBox groupBoxDataSource;
        private System.Windows.Forms.RadioButton radioButtonHost;
        private System.Windows.Forms.RadioButton radioButtonDSN;
        private System.Windows.Forms.ComboBox comboBoxDSN;
        private System.Windows.Forms.RadioButton radioButtonNone;
        private System.Windows.Forms.GroupBox groupBoxLogin;
        private System.Windows.Forms.RadioButton radioButtonUserPwd;
        private System.Windows.Forms.TextBox textBoxPwd;
        private System.Windows.Forms.TextBox textBoxUserID;
        private System.Windows.Forms.Label labelPwd;
        private System.Windows.Forms.Label labelUID;
        private System.Windows.Forms.RadioButton radioButtonIntegrated;
        private System.Windows.Forms.Label labelDatabase;
        private System.Windows.Forms.TextBox textBoxHost;
        private System.Windows.Forms.TextBox textBoxDatabase;
        /// <summary>
        /// True only while LoadProperties fills the controls. Setting Text or Checked there raises
        /// the same events that call SetProperty, and this flag makes SetProperty ignore them, so
        /// loaded values are neither written back nor reset.
        /// </summary>
        private bool _loading = false;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public HanaDataConnectionUIControl(): base()
        {
            #region added manually

            // Resource is an internal class generated from the .resx file
            // It is conveniently cultured at time of HanaDataConnectionUIControl
            // initialization
            Resource.ChangeCurrentUICulture();
            
            #endregion

            //
            // Required for Windows.Forms Class Composition Designer support
            //
            InitializeComponent();

            _config = new Configuration();
            // load all the data source groups in the comboBoxDSN 
            foreach (String d in Configuration.GetODBCDataSources())
            {
                // Sorted is set on the combo box in InitializeComponent, so entries appear in
                // alphabetical order rather than in the order the ODBC list returns them.
                comboBoxDSN.Items.Add(d);
            }
            // At this point the designer defaults leave None and user/password checked, so the
            // source fields start disabled and the login boxes start enabled.
            UpdateUI();
        }

        public override void	LoadProperties()
        {
            _loading = true;
            try
            {
                string dsn = base.ConnectionProperties[HanaDataConnectionProperties.DataSourceNameKey] as string;
                string serverName = base.ConnectionProperties[HanaDataConnectionProperties.ServerNameKey] as string;
                string database = base.ConnectionProperties[HanaDataConnectionProperties.DatabaseNameKey] as string;
                string userID = base.ConnectionProperties[HanaDataConnectionProperties.UserIDKey] as string;
                string password = base.ConnectionProperties[HanaDataConnectionProperties.PasswordKey] as string;
                // A non-blank DSN wins over a server name. For example, dsn "  " with serverName
                // "h" trims to empty and selects Host, and Host is also the fallback when both are
                // blank.
                if (dsn != null && dsn.Trim().Length > 0)
                {
                    radioButtonDSN.Checked = true;
                }
                else if (serverName != null && serverName.Trim().Length > 0)
                {
                    radioButtonHost.Checked = true;
                }
                else
                {
                    radioButtonHost.Checked = true;
                }

                object integratedObj = base.ConnectionProperties[HanaDataConnectionProperties.IntegratedKey];
                // Matched case-insensitively, so "yes" or "YES" count. Null or any other value
                // falls to the user/password branch.
                if (integratedObj != null && integratedObj.ToString().Equals("Yes", StringComparison.InvariantCultureIgnoreCase))
                {
                    radioButtonIntegrated.Checked = true;
                    radioButtonUserPwd.Checked = false;
                }
                else
                {
                    radioButtonIntegrated.Checked = false;
                    radioButtonUserPwd.Checked = true;
                }
                // Force user deliberately if connect to DBMS server
                radioButtonIntegrated.Checked = false;
                radioButtonUserPwd.Checked = true;

                // Each assignment raises TextChanged, which SetProperty skips because _loading is
                // still true.
                comboBoxDSN.Text = dsn;
                textBoxHost.Text = serverName;
                textBoxDatabase.Text = database;
                textBoxUserID.Text = userID;
                textBoxPwd.Text = password;
                // Called explicitly because SetProperty, which normally refreshes the enabled
                // state, returned early for every event raised above.
                UpdateUI();
            }
            finally
            {
                // Cleared in finally so that an exception while reading a property does not leave
                // the control ignoring every later edit.
                _loading = false;
            }
        }

        private void SetProperty(object sender, System.EventArgs e)
        {
            if (!_loading)
            {
                // sender identifies the control that changed, and each branch updates only the
                // property that control feeds. Text values are trimmed, so leading and trailing
                // spaces, including in the password, are not stored.
                if (sender == comboBoxDSN)
                {
                    base.ConnectionProperties[HanaDataConnectionProperties.DataSourceNameKey] = comboBoxDSN.Text.Trim();
                }
                else if (sender == textBoxHost)
                {
                    base.ConnectionProperties[HanaDataConnectionProperties.ServerNameKey] = BuildServerName();
                }
                else if (sender == textBoxDatabase)
                {
                    base.ConnectionProperties[HanaDataConnectionProperties.DatabaseNameKey] = textBoxDatabase.Text.Trim();
                }
                else if (sender == textBoxUserID)
                {
                    base.ConnectionProperties[HanaDataConnectionProperties.UserIDKey] = textBoxUserID.Text.Trim();
                }
                else if (sender == textBoxPwd)
                {
                    base.ConnectionProperties[HanaDataConnectionProperties.PasswordKey] = textBoxPwd.Text.Trim();
                }
                else if (sender == radioButtonHost || sender == radioButtonDSN || sender == radioButtonNone)
                {
                    // Switching radio buttons raises CheckedChanged on both the button being
                    // cleared and the one being set. These branches read the current Checked
                    // states rather than sender, so both calls produce the same result.
                    if (radioButtonNone.Checked){
                        // Resetting the key of the source not in use keeps a DSN or server name
                        // from an earlier choice out of the connection properties.
                        base.ConnectionProperties.Reset(HanaDataConnectionProperties.DataSourceNameKey);
                        base.ConnectionProperties.Reset(HanaDataConnectionProperties.ServerNameKey);
                    }
                    else if (radioButtonDSN.Checked)
                    {
                        base.ConnectionProperties.Reset(HanaDataConnectionProperties.ServerNameKey);
                        base.ConnectionProperties[HanaDataConnectionProperties.DataSourceNameKey] = comboBoxDSN.Text.Trim();
                    }
                    else if (radioButtonHost.Checked)
                    {
                        base.ConnectionProperties.Reset(HanaDataConnectionProperties.DataSourceNameKey);
                        base.ConnectionProperties[HanaDataConnectionProperties.ServerNameKey] = BuildServerName();
                    }
                }
                else if (sender == radioButtonUserPwd || sender == radioButtonIntegrated)
                {
                    if (radioButtonIntegrated.Checked)
                    {
                        // Integrated login resets the user ID and password keys, and choosing
                        // user/password copies both boxes back in.
                        base.ConnectionProperties[HanaDataConnectionProperties.IntegratedKey] = "Yes";
                        base.ConnectionProperties.Reset(HanaDataConnectionProperties.UserIDKey);
                        base.ConnectionProperties.Reset(HanaDataConnectionProperties.PasswordKey);
                    }
                    else
                    {
                        base.ConnectionProperties[HanaDataConnectionProperties.IntegratedKey] = "No";
                        base.ConnectionProperties[HanaDataConnectionProperties.UserIDKey] = textBoxUserID.Text.Trim();
                        base.ConnectionProperties[HanaDataConnectionProperties.PasswordKey] = textBoxPwd.Text.Trim();
                    }
                }
                // Runs after every accepted change so the enabled state follows the radio buttons.
                UpdateUI();
            }
        }

        /// <summary>
        /// Returns the host box text with surrounding spaces removed, or an empty string when the
        /// box is empty. For example, " hana01 " becomes "hana01".
        /// </summary>
        private string BuildServerName()
        {
            StringBuilder server = new StringBuilder();
            if (textBoxHost.Text.Length == 0)
                server.Append("");
            else
                server.Append(textBoxHost.Text.Trim());
            return server.ToString();
        }

        private void UpdateUI()
        {
            // The database box is enabled only together with the host box. If no data source
            // button is checked, the enabled states stay as they are.
            if (radioButtonNone.Checked)
            {
                comboBoxDSN.Enabled = false;
                textBoxHost.Enabled = false;

                textBoxDatabase.Enabled = false;
            }
            else if (radioButtonDSN.Checked)
            {
                comboBoxDSN.Enabled = true;
                textBoxHost.Enabled = false;

                textBoxDatabase.Enabled = false;
            }
            else if (radioButtonHost.Checked)
            {
                comboBoxDSN.Enabled = false;
                textBoxHost.Enabled = true;
                textBoxDatabase.Enabled = true;
            }

            // If neither login button is checked, the user ID and password boxes keep their
            // current state.
            if (radioButtonUserPwd.Checked)
            {
                textBoxUserID.Enabled = true;
                textBoxPwd.Enabled = true;
            }
            else if (radioButtonIntegrated.Checked)
            {
                textBoxUserID.Enabled = false;
                textBoxPwd.Enabled = false;
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds designer-created non-control components. The child controls are
            // disposed by base.Dispose through the Controls collection.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HanaDataConnectionUIControl));
            this.groupBoxDataSource = new System.Windows.Forms.GroupBox();
            this.textBoxDatabase = new System.Windows.Forms.TextBox();
            this.textBoxHost = new System.Windows.Forms.TextBox();
            this.labelDatabase = new System.Windows.Forms.Label();
            this.radioButtonHost = new System.Windows.Forms.RadioButton();
            this.radioButtonDSN = new System.Windows.Forms.RadioButton();
            this.comboBoxDSN = new System.Windows.Forms.ComboBox();
            this.radioButtonNone = new System.Windows.Forms.RadioButton();
            this.groupBoxLogin = new System.Windows.Forms.GroupBox();
            this.radioButtonIntegrated = new System.Windows.Forms.RadioButton();
            this.radioButtonUserPwd = new System.Windows.Forms.RadioButton();
            this.textBoxPwd = new System.Windows.Forms.TextBox();
            this.textBoxUserID = new System.Windows.Forms.TextBox();
            this.labelPwd = new System.Windows.Forms.Label();
            this.labelUID = new System.Windows.Forms.Label();
            this.groupBoxDataSource.SuspendLayout();
            this.groupBoxLogin.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxDataSource
            // 
            this.groupBoxDataSource.Controls.Add(this.textBoxDatabase);
            this.groupBoxDataSource.Controls.Add(this.textBoxHost);
            this.groupBoxDataSource.Controls.Add(this.labelDatabase);
            this.groupBoxDataSource.Controls.Add(this.radioButtonHost);
            this.groupBoxDataSource.Controls.Add(this.radioButtonDSN);
            this.groupBoxDataSource.Controls.Add(this.comboBoxDSN);
            this.groupBoxDataSource.Controls.Add(this.radioButtonNone);
            resources.ApplyResources(this.groupBoxDataSource, "groupBoxDataSource");
            this.groupBoxDataSource.Name = "groupBoxDataSource";
            this.groupBoxDataSource.TabStop = false;
            // 
            // textBoxDatabase
            // 
            resources.ApplyResources(this.textBoxDatabase, "textBoxDatabase");
            this.textBoxDatabase.Name = "textBoxDatabase";
            this.textBoxDatabase.TextChanged += new System.EventHandler(this.SetProperty);
            // 
            // textBoxHost
            // 
            resources.ApplyResources(this.textBoxHost, "textBoxHost");
            this.textBoxHost.Name = "textBoxHost";
            this.textBoxHost.TextChanged += new System.EventHandler(this.SetProperty);
            // 
            // labelDatabase
            // 
            resources.ApplyResources(this.labelDatabase, "labelDatabase");
            this.labelDatabase.Name = "labelDatabase";
            // 
            // radioButtonHost
            // 
            resources.ApplyResources(this.radioButtonHost, "radioButtonHost");
            this.radioButtonHost.Name = "radioButtonHost";
            this.radioButtonHost.CheckedChanged += new System.EventHandler(this.SetProperty);
            // 
            // radioButtonDSN
            // 
            resources.ApplyResources(this.radioButtonDSN, "radioButtonDSN");
            this.radioButtonDSN.Name = "radioButtonDSN";
            this.radioButtonDSN.CheckedChanged += new System.EventHandler(this.SetProperty);
            // 
            // comboBoxDSN
            // 
            resources.ApplyResources(this.comboBoxDSN, "comboBoxDSN");
            this.comboBoxDSN.Name = "comboBoxDSN";
            this.comboBoxDSN.Sorted = true;
            this.comboBoxDSN.TextChanged += new System.EventHandler(this.SetProperty);
            // 
            // radioButtonNone
            // 
            this.radioButtonNone.Checked = true;
            resources.ApplyResources(this.radioButtonNone, "radioButtonNone");
            this.radioButtonNone.Name = "radioButtonNone";
            this.radioButtonNone.TabStop = true;
            this.radioButtonNone.CheckedChanged += new System.EventHandler(this.SetProperty);
            // 
            // groupBoxLogin
            // 
            this.groupBoxLogin.Controls.Add(this.radioButtonIntegrated);
            this.groupBoxLogin.Controls.Add(this.radioButtonUserPwd);
            this.groupBoxLogin.Controls.Add(this.textBoxPwd);
            this.groupBoxLogin.Controls.Add(this.textBoxUserID);
            this.groupBoxLogin.Controls.Add(this.labelPwd);
            this.groupBoxLogin.Controls.Add(this.labelUID);
            resources.ApplyResources(this.groupBoxLogin, "groupBoxLogin");
            this.groupBoxLogin.Name = "groupBoxLogin";
            this.groupBoxLogin.TabStop = false;
            // 
            // radioButtonIntegrated
            // 
            resources.ApplyResources(this.radioButtonIntegrated, "radioButtonIntegrated");
            this.radioButtonIntegrated.Name = "radioButtonIntegrated";
            this.radioButtonIntegrated.CheckedChanged += new System.EventHandler(this.SetProperty);
            // 
            // radioButtonUserPwd
            // 
            this.radioButtonUserPwd.Checked = true;
            resources.ApplyResources(this.radioButtonUserPwd, "radioButtonUserPwd");
            this.radioButtonUserPwd.Name = "radioButtonUserPwd";
            this.radioButtonUserPwd.TabStop = true;
            this.radioButtonUserPwd.CheckedChanged += new System.EventHandler(this.SetProperty);
            // 
            // textBoxPwd
            // 
            resources.ApplyResources(this.textBoxPwd, "textBoxPwd");
            this.textBoxPwd.Name = "textBoxPwd";
            this.textBoxPwd.TextChanged += new System.EventHandler(this.SetProperty);
            // 
            // textBoxUserID
            // 
            resources.ApplyResources(this.textBoxUserID, "textBoxUserID");
            this.textBoxUserID.Name = "textBoxUserID";
            this.textBoxUserID.TextChanged += new System.EventHandler(this.SetProperty);
            // 
            // labelPwd
            // 
            resources.ApplyResources(this.labelPwd, "labelPwd");
            this.labelPwd.Name = "labelPwd";
            // 
            // labelUID
            // 
            resources.ApplyResources(this.labelUID, "labelUID");
            this.labelUID.Name = "labelUID";
            // 
            // HanaDataConnectionUIControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxLogin);
            this.Controls.Add(this.groupBoxDataSource);
            this.Name = "HanaDataConnectionUIControl";
            this.groupBoxDataSource.ResumeLayout(false);
            this.groupBoxDataSource.PerformLayout();
            this.groupBoxLogin.ResumeLayout(false);
            this.groupBoxLogin.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
