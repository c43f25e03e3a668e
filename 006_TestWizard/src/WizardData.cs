namespace TestWizard
{
    using System;
    using System.Collections.Generic;
    using System.IO;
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

        public void generateProductCode()
        {
            productCode = Guid.NewGuid().ToString("B").ToUpperInvariant();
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
