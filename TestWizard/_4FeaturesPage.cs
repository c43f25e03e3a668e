/*
 * Shows the features of the shared tree in wizData as an editable copy held by this page. Each
 * activation clears the page's tree and deep-copies the shared one into it, with checkboxes hidden
 * when an old package name is set, and check changes are forwarded to wizData.AfterCheck. On Next,
 * check states are written back to the shared tree by matching node names level by level, and the
 * shared nodes become wizData.visibleFeatures.
 */
namespace TestWizard
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
    using Wizard.UI;

	/// <summary>
	/// Summary description for FeaturesPage.
	/// </summary>
	public class _4FeaturesPage : InternalWizardPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// This is a page-local copy. Nodes are copied in rather than shared because a TreeNode can
        /// belong to only one TreeView.
        /// </summary>
        private TreeView treeView1;


        public _4FeaturesPage()
        {
            // This call is required by the Windows Form Designer.

            InitializeComponent();

        }

        private void FeaturesPage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.SetWizardButtons(WizardButtons.Back | WizardButtons.Next);

            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            this.Banner.Subtitle = parent.wizData.res.GetString("features_subtitle");
            this.Banner.Title = parent.wizData.res.GetString("features_title");

            setupTV();
        }


        /// <summary>
        /// e.Node belongs to this page's copy, not to the shared tree.
        /// </summary>
        private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
        {
            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            parent.wizData.AfterCheck(e);
        }

        public override void OnWizardNext(WizardPageEventArgs e)
        {
            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            //
            // save selected features
            //
            saveTreeviewSelection(treeView1, parent.wizData.treeView1);
                       
            parent.wizData.visibleFeatures = parent.wizData.treeView1.Nodes;
        }

        /// <summary>
        /// Matches top-level nodes by Name through the collection's key lookup, and skips a node
        /// with no match in dest together with its whole subtree. For example, a source node A with
        /// child B updates dest A and then dest A's child B.
        /// </summary>
        private void saveTreeviewSelection(TreeView source, TreeView dest)
        {
            TreeNode tn;

            foreach (TreeNode sourceNode in source.Nodes)
            {
                if (dest.Nodes.ContainsKey(sourceNode.Name))
                {
                    tn = dest.Nodes[sourceNode.Name];
                    tn.Checked = sourceNode.Checked;
                    saveChildrenSelection(sourceNode, tn);
                }
            }
        }

        /// <summary>
        /// Applies the same matching one level down and recurses until a node has no children.
        /// </summary>
        private void saveChildrenSelection(TreeNode source, TreeNode dest)
        {
            TreeNode tn;

            foreach (TreeNode sourceNode in source.Nodes)
            {
                if (dest.Nodes.ContainsKey(sourceNode.Name))
                {
                    tn = dest.Nodes[sourceNode.Name];
                    tn.Checked = sourceNode.Checked;
                    saveChildrenSelection(sourceNode, tn);
                }
            }
        }

        private void setupTV()
        {
            TestWizardSheet parent = (TestWizardSheet)this.GetWizard();

            // Clearing first keeps repeated visits from adding the nodes a second time.
            this.treeView1.Nodes.Clear();


            //
            // if upgrade install is selected then disable selection of the items
            //

            if (parent.wizData.oldMsiName != null && parent.wizData.oldMsiName != "")
            {
                treeView1.CheckBoxes = false;
            }
            else
            {
                treeView1.CheckBoxes = true;
            }

            CopyTreeNodes(parent.wizData.treeView1, treeView1);           
        }

        void CopyTreeNodes(TreeView treeview1, TreeView treeview2)
        {
            TreeNode newTn;

            foreach (TreeNode tn in treeview1.Nodes)
            {
                newTn = copyNode(tn);
                treeview2.Nodes.Add(newTn);
            }
        }

        /// <summary>
        /// Copies Text, Name, Checked and BackColor and then every child; other node properties are
        /// not carried over. Tag must be null or a TreeNode, and a TreeNode tag is deep-copied the
        /// same way.
        /// </summary>
        TreeNode copyNode(TreeNode tn)
        {
            TreeNode tnC2 = new TreeNode(tn.Text);

            tnC2.Name = tn.Name;
            tnC2.Checked = tn.Checked;
            tnC2.BackColor = tn.BackColor;
         
            if (tn.Tag != null)
            {
                TreeNode tn1 = (TreeNode)tn.Tag;
                TreeNode tn2 = copyNode(tn1);

                tnC2.Tag = tn2;
            }

            CopyChildren(tnC2, tn);
     
            return tnC2;
        }

        void CopyChildren(TreeNode newParent, TreeNode original)
        {
            TreeNode newTn;

            foreach (TreeNode tn in original.Nodes)
            {
                newTn = copyNode(tn);
                newParent.Nodes.Add(newTn);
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
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.Subtitle = "Select the features setup will install.";
            this.Banner.Title = "Select Features";
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Location = new System.Drawing.Point(21, 83);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(389, 167);
            this.treeView1.TabIndex = 1;
            this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
            // 
            // _4FeaturesPage
            // 
            this.Controls.Add(this.treeView1);
            this.Name = "_4FeaturesPage";
            this.Size = new System.Drawing.Size(432, 294);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.FeaturesPage_SetActive);
            this.Controls.SetChildIndex(this.treeView1, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion
    }
}
