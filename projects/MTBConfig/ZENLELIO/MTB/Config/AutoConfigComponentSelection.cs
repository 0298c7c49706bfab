/*
 * A form that lets the user pick one component, given as XML component nodes, for a node of the
 * main configuration tree. Each constructor copies the path from the tree's root down to that node
 * into a small tree for context. It then fills a list with one entry per component, each holding
 * its navigator in Tag, and preselects the entry that matches the node's text. After the form
 * closes, the caller reads Selection for the chosen navigator and InquireUser for the
 * don't-ask-again checkbox.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
	public class AutoConfigComponentSelection : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
        private Button buttonOK;
        private Label label1;
        private Label label2;
        private TreeView treeView1;
        private ListView listView1;
        private CheckBox checkBoxDontAskAgain;

		public AutoConfigComponentSelection()
		{
			InitializeComponent();
		}

        public AutoConfigComponentSelection(XPathNodeIterator componentNodes, TreeNode treeNode, MainForm mainForm)
        {
            InitializeComponent();

            InitTreeView(treeNode);

            List<XPathNavigator> l = new List<XPathNavigator>();
            while (componentNodes.MoveNext() == true)
            {
                // Current is cloned because the iterator moves its own navigator as it advances;
                // without the clone every list entry could end up pointing at the iterator's last
                // position.
                l.Add(componentNodes.Current.Clone());
            }
            InitListView(l, treeNode, mainForm);
        }

        public AutoConfigComponentSelection(List<XPathNavigator> componentNodes, TreeNode treeNode, MainForm mainForm)
        {
            InitializeComponent();

            InitTreeView(treeNode);
            InitListView(componentNodes, treeNode, mainForm);
        }

        private void InitListView(List<XPathNavigator> componentNodes, TreeNode treeNode, MainForm mainForm)
        {			
            listView1.Columns.Add(MTBConfigResource.GetResString("compList.Name"), listView1.Width - 4, HorizontalAlignment.Left);

            // The list borrows the source tree's image list, so the icon indices from GetIconID
            // address the same images as in the main tree.
            listView1.SmallImageList = treeNode.TreeView.ImageList;

            ListViewItem[] items = new ListViewItem[componentNodes.Count];
            int i = 0;
            foreach (XPathNavigator n in componentNodes)
            {
                // Get the picture of this new node and add it to this form 
                string configName = n.GetAttribute("Name", "");
                // The display name comes from the Configuration child whose Name attribute equals
                // the component's own Name attribute. Tag keeps the component navigator so
                // Selection can return it.
                XPathNavigator xpn = n.SelectSingleNode("Configuration/child::node()[@Name='" + configName + "']");
                items[i] = new ListViewItem(MTBConfigResource.GetComponentName(xpn));
                items[i].ImageIndex = mainForm.GetIconID(n);
                items[i].Tag = n;

                i++;
            }
            listView1.Items.AddRange(items);

            // find element matching the name of selected tree node
            string text = treeNode.Text;
            // Tree texts may carry a number prefix. For "2: Turret", IndexOf gives 1 and
            // Substring(3) leaves "Turret". A text starting with ": " gives pos 0 and is kept
            // whole.
            int pos = text.IndexOf(": ");    // remove automatic numbering
            if (pos > 0)
            {
                text = text.Substring(pos + 2);
            }
            // FindItemWithText returns the first item whose text begins with the search text, so
            // "Turret" can match an item named "Turret 2".
            ListViewItem selectedItem = listView1.FindItemWithText(text);
            if (selectedItem == null)
            {
                // nothing found - select first item
                selectedItem = listView1.TopItem;
            }
            // The list must hold at least one component; otherwise TopItem leaves nothing to
            // select.
            selectedItem.Selected = true;
            selectedItem.EnsureVisible();
            listView1.Select();
        }

        private void InitTreeView(TreeNode treeNode)
        {
            treeView1.ImageList = treeNode.TreeView.ImageList;

            // The stack collects treeNode and each ancestor up to the root, so popping yields them
            // root first. For example, Root > Stand > Turret is pushed as Turret, Stand, Root and
            // rebuilt as Root, Stand, Turret.
            Stack<TreeNode> parentStack = new Stack<TreeNode>();
            do
            {
                parentStack.Push(treeNode);
                treeNode = treeNode.Parent;

            } while (treeNode != null);

            TreeNodeCollection treeNodeCollection = treeView1.Nodes;
            while (parentStack.Count > 0)
            {
                TreeNode n = parentStack.Pop();
                treeNodeCollection.Add(n.Text, n.Text, n.ImageIndex, n.SelectedImageIndex);
                // Each new node is the only entry in its freshly created collection, so index 0 is
                // the node just added. The selection follows it down and ends on the copy of the
                // original node. Only the text and the image indices are copied, not children or
                // tags.
                treeView1.SelectedNode = treeNodeCollection[0];
                treeNodeCollection = treeNodeCollection[0].Nodes;
            }
            treeView1.ExpandAll();
        }

        public XPathNavigator Selection
        {
            get
            {
                // An item must be selected. The list is single-select, so index 0 is the one
                // choice.
                return (XPathNavigator)listView1.SelectedItems[0].Tag;
            }
        }

        /// <summary>
        /// The form has no control box, so this button is the way to close it. It is also the
        /// AcceptButton, so Enter closes the form too.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        public bool InquireUser
        {
            // True unless the user ticked the don't-ask-again box.
            get { return !checkBoxDontAskAgain.Checked; }
        }

        #region Windows Form Designer generated code
        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		
        /// <summary>
        /// Controls take their text, size and position from the form's resources. HideSelection is
        /// off on both views, so the preselected node and item stay highlighted without focus.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoConfigComponentSelection));
            this.buttonOK = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.listView1 = new System.Windows.Forms.ListView();
            this.checkBoxDontAskAgain = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleDescription = null;
            this.buttonOK.AccessibleName = null;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.BackgroundImage = null;
            this.buttonOK.Font = null;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // treeView1
            // 
            this.treeView1.AccessibleDescription = null;
            this.treeView1.AccessibleName = null;
            resources.ApplyResources(this.treeView1, "treeView1");
            this.treeView1.BackgroundImage = null;
            this.treeView1.Font = null;
            this.treeView1.HideSelection = false;
            this.treeView1.Name = "treeView1";
            // 
            // listView1
            // 
            this.listView1.AccessibleDescription = null;
            this.listView1.AccessibleName = null;
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.BackgroundImage = null;
            this.listView1.Font = null;
            this.listView1.FullRowSelect = true;
            this.listView1.HideSelection = false;
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // checkBoxDontAskAgain
            // 
            this.checkBoxDontAskAgain.AccessibleDescription = null;
            this.checkBoxDontAskAgain.AccessibleName = null;
            resources.ApplyResources(this.checkBoxDontAskAgain, "checkBoxDontAskAgain");
            this.checkBoxDontAskAgain.BackgroundImage = null;
            this.checkBoxDontAskAgain.Font = null;
            this.checkBoxDontAskAgain.Name = "checkBoxDontAskAgain";
            this.checkBoxDontAskAgain.UseVisualStyleBackColor = true;
            // 
            // AutoConfigComponentSelection
            // 
            this.AcceptButton = this.buttonOK;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.ControlBox = false;
            this.Controls.Add(this.checkBoxDontAskAgain);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonOK);
            this.Font = null;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoConfigComponentSelection";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
	}
} /* namespace ZENLELIO.MTB.Config */
