namespace TestWizard
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// What the wizard's pages collect: the product, its code, the features and the file to
    /// create.
    /// </summary>
    public class WizardData
    {
        /// <summary> The features, built from features.xml beside the program. </summary>
        public TreeView treeView1;
        public TreeNodeCollection visibleFeatures;

        public bool newMSI = true;
        public string productName = "";
        public string productCode = "";
        public string upgradeCode = "";
        public string oldMsiName = "";
        public bool isWin64 = Environment.Is64BitOperatingSystem;
        public bool build64BitMSI;
        public Version version = typeof(WizardData).Assembly.GetName().Version;
        /// <summary> The folder of the file to create, ending in a separator. </summary>
        public string targetMsiDir = Environment.CurrentDirectory + Path.DirectorySeparatorChar;
        public string msiName = "";
        public string msiType = "MSI";

        /// <summary> The wizard's strings. </summary>
        public ResourceManager res = new ResourceManager("TestWizard.WizardStrings", typeof(WizardData).Assembly);

        [DllImport("msi.dll")]
        private static extern uint MsiOpenDatabase(string szDatabasePath, IntPtr phPersist, out IntPtr phDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiDatabaseOpenView(IntPtr hDatabase, [MarshalAs(UnmanagedType.LPWStr)] string szQuery, out IntPtr phView);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiViewExecute(IntPtr hView, IntPtr hRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiViewFetch(IntPtr hView, out IntPtr hRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiRecordGetString(IntPtr hRecord, int iField, StringBuilder szValueBuf, ref int pcchValueBuf);

        [DllImport("msi.dll")]
        private static extern IntPtr MsiCreateRecord(uint cParams);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiRecordSetString(IntPtr hRecord, int iField, string szValue);

        [DllImport("msi.dll")]
        private static extern uint MsiRecordSetInteger(IntPtr hRecord, int iField, int iValue);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiGetSummaryInformation(IntPtr hDatabase, string szDatabasePath, uint uiUpdateCount, out IntPtr phSummaryInfo);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiSummaryInfoSetProperty(IntPtr hSummaryInfo, uint uiProperty, uint uiDataType, int iValue, IntPtr pftValue, string szValue);

        [DllImport("msi.dll")]
        private static extern uint MsiSummaryInfoPersist(IntPtr hSummaryInfo);

        [DllImport("msi.dll")]
        private static extern uint MsiDatabaseCommit(IntPtr hDatabase);

        [DllImport("msi.dll")]
        private static extern uint MsiCloseHandle(IntPtr hAny);

        /// <summary> A new install gets a product code, and an upgrade code its upgrades keep. </summary>
        public void generateProductCode()
        {
            productCode = Guid.NewGuid().ToString("B").ToUpperInvariant();
            upgradeCode = Guid.NewGuid().ToString("B").ToUpperInvariant();
        }

        /// <summary>
        /// Creates the package at msiName: the product's name, codes and version in the Property
        /// table, the features checked in the tree with their parents and titles in the Feature
        /// table, for a merge module (MSM) its ModuleSignature table, and the platform (32- or
        /// 64-bit) in the summary information. False if Windows Installer refuses a step.
        /// </summary>
        public bool CreateMSI()
        {
            if (MsiOpenDatabase(msiName, (IntPtr)3 /* MSIDBOPEN_CREATE */, out IntPtr database) != 0)
            {
                return false;
            }
            bool created = Run(database, "CREATE TABLE `Property` (`Property` CHAR(72) NOT NULL, `Value` LONGCHAR NOT NULL LOCALIZABLE PRIMARY KEY `Property`)")
                && Run(database, "CREATE TABLE `Feature` (`Feature` CHAR(38) NOT NULL, `Feature_Parent` CHAR(38), `Title` CHAR(64) LOCALIZABLE, " +
                                 "`Description` CHAR(255) LOCALIZABLE, `Display` SHORT, `Level` SHORT NOT NULL, `Directory_` CHAR(72), " +
                                 "`Attributes` SHORT NOT NULL PRIMARY KEY `Feature`)")
                && Run(database, "INSERT INTO `Property` (`Property`, `Value`) VALUES (?, ?)", "ProductName", productName)
                && Run(database, "INSERT INTO `Property` (`Property`, `Value`) VALUES (?, ?)", "ProductCode", productCode)
                && Run(database, "INSERT INTO `Property` (`Property`, `Value`) VALUES (?, ?)", "UpgradeCode", upgradeCode)
                && Run(database, "INSERT INTO `Property` (`Property`, `Value`) VALUES (?, ?)", "ProductVersion", version.ToString())
                && AddFeatures(database, visibleFeatures, null)
                && (msiType != "MSM"
                    || (Run(database, "CREATE TABLE `ModuleSignature` (`ModuleID` CHAR(72) NOT NULL, `Language` SHORT NOT NULL, " +
                                      "`Version` CHAR(32) NOT NULL PRIMARY KEY `ModuleID`, `Language`)")
                        && Run(database, "INSERT INTO `ModuleSignature` (`ModuleID`, `Language`, `Version`) VALUES (?, ?, ?)",
                               System.Text.RegularExpressions.Regex.Replace(productName, "[^A-Za-z0-9_]", "_") + "." +
                               productCode.Trim('{', '}').Replace('-', '_'), 0, version.ToString())))
                && MsiGetSummaryInformation(database, null, 3, out IntPtr summary) == 0
                && MsiSummaryInfoSetProperty(summary, 7 /* Template */, 30, 0, IntPtr.Zero, build64BitMSI ? "x64;0" : "Intel;0") == 0
                && MsiSummaryInfoSetProperty(summary, 9 /* package code */, 30, 0, IntPtr.Zero, Guid.NewGuid().ToString("B").ToUpperInvariant()) == 0
                && MsiSummaryInfoSetProperty(summary, 14 /* schema, 200 for x64 */, 3, build64BitMSI ? 200 : 100, IntPtr.Zero, null) == 0
                && MsiSummaryInfoPersist(summary) == 0 && MsiCloseHandle(summary) == 0
                && MsiDatabaseCommit(database) == 0;
            MsiCloseHandle(database);
            return created;
        }

        /// <summary> A feature goes in when it or one of its sub-features is checked. </summary>
        private static bool AddFeatures(IntPtr database, TreeNodeCollection nodes, string parent)
        {
            foreach (TreeNode node in nodes)
            {
                if (IsChecked(node)
                    && !(Run(database, "INSERT INTO `Feature` (`Feature`, `Feature_Parent`, `Title`, `Level`, `Attributes`) VALUES (?, ?, ?, ?, ?)",
                             node.Name, parent, node.Text, 1, 0)
                         && AddFeatures(database, node.Nodes, node.Name)))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsChecked(TreeNode node)
        {
            return node.Checked || node.Nodes.Cast<TreeNode>().Any(IsChecked);
        }

        /// <summary> Runs a statement whose markers take the values, strings or numbers, in order. </summary>
        private static bool Run(IntPtr database, string sql, params object[] values)
        {
            IntPtr record = values.Length > 0 ? MsiCreateRecord((uint)values.Length) : IntPtr.Zero;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] is int number)
                    MsiRecordSetInteger(record, i + 1, number);
                else
                    MsiRecordSetString(record, i + 1, (string)values[i]);
            }
            bool done = MsiDatabaseOpenView(database, sql, out IntPtr view) == 0 && MsiViewExecute(view, record) == 0;
            MsiCloseHandle(view);
            MsiCloseHandle(record);
            return done;
        }

        /// <summary>
        /// Builds the tree of features from features.xml: a feature marked bits="64" is offered
        /// only for a 64-bit package, bits="32" only for a 32-bit one.
        /// </summary>
        public void FillTreeView()
        {
            treeView1 = new TreeView { CheckBoxes = true };
            var document = new XmlDocument();
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "features.xml"));
            AddFeatures(document.DocumentElement, treeView1.Nodes);
        }

        private void AddFeatures(XmlNode parent, TreeNodeCollection nodes)
        {
            foreach (XmlElement feature in parent.SelectNodes("feature"))
            {
                string bits = feature.GetAttribute("bits");
                if (bits.Length > 0 && bits != (build64BitMSI ? "64" : "32"))
                {
                    continue;
                }
                TreeNode node = nodes.Add(feature.GetAttribute("name"), feature.GetAttribute("title"));
                node.Checked = feature.GetAttribute("checked") != "false";
                AddFeatures(feature, node.Nodes);
            }
        }

        /// <summary>
        /// For an upgrade, checks the features the existing package has and clears the others.
        /// </summary>
        public void CheckFeaturesFromOldMSI()
        {
            if (string.IsNullOrEmpty(oldMsiName))
            {
                return;
            }
            var features = new HashSet<string>();
            if (MsiOpenDatabase(oldMsiName, IntPtr.Zero, out IntPtr database) == 0
                && MsiDatabaseOpenView(database, "SELECT Feature FROM Feature", out IntPtr view) == 0
                && MsiViewExecute(view, IntPtr.Zero) == 0)
            {
                while (MsiViewFetch(view, out IntPtr record) == 0)
                {
                    var name = new StringBuilder(256);
                    int size = name.Capacity;
                    MsiRecordGetString(record, 1, name, ref size);
                    features.Add(name.ToString());
                }
            }
            CheckFeatures(treeView1.Nodes, features);
        }

        private static void CheckFeatures(TreeNodeCollection nodes, HashSet<string> features)
        {
            foreach (TreeNode node in nodes)
            {
                node.Checked = features.Contains(node.Name);
                CheckFeatures(node.Nodes, features);
            }
        }

        /// <summary> A feature checked or cleared by the user takes its sub-features with it. </summary>
        public void AfterCheck(TreeViewEventArgs e)
        {
            if (e.Action == TreeViewAction.Unknown)
            {
                return;
            }
            foreach (TreeNode child in e.Node.Nodes)
            {
                child.Checked = e.Node.Checked;
            }
        }
    }
}
