/*
 * Lists the node types that have no autoconfig class but are shared by more than one node
 * definition, as a read-only report dialog. The constructor that takes the components navigator
 * does all the work once: it walks the XML and fills the list view and entry counter, and the OK
 * button only closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Displays all nodetype autoconfig definitions 
    /// </summary>
    public class CheckAutoConfig : Form
	{
		private Button buttonOK;
		private ListView listView1;
		private ColumnHeader Node;
        private ColumnHeader ChildID;
        private ColumnHeader Type;
		private ColumnHeader nr;
		private Label labelCount;
		private Label label2;
		private System.ComponentModel.IContainer components;

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public CheckAutoConfig()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="MTBComponents"><see cref="XPathNavigator"/> of the MTBComponent node in the document</param>
		public CheckAutoConfig(XPathNavigator MTBComponents)
		{
            if (MTBComponents == null)
                throw new ArgumentNullException("MTBComponents");
			
			InitializeComponent();

			listView1.Items.Clear();
            // Picks every Child's Type element that lacks an AutoConfigClass attribute, searching
            // the whole document from wherever the navigator stands.
            XPathNodeIterator nit = MTBComponents.Select("//Child/Type[not(@AutoConfigClass)]");
            while (nit.MoveNext())
            {
                // Counts the Node elements whose Type attribute equals this Type's text; only
                // counts of two or more lead to a row.
                XPathNodeIterator cnt = MTBComponents.Select("//Node[@Type='" + nit.Current.InnerXml + "']");
                if (cnt.Count > 1)
                {
                    // Works on a clone so that moving up to the parents does not shift the
                    // iterator's current position.
                    XPathNavigator ncurrent = nit.Current.Clone();
                    string groupId = ncurrent.InnerXml;
                    ncurrent.MoveToParent();
                    string child = ncurrent.GetAttribute("Id", "");
                    ncurrent.MoveToParent();

                    // Row columns are the grandparent's Name, the Child's Id, the type text and
                    // the match count, in the order of the designer's column headers.
                    ListViewItem lvi = new ListViewItem(ncurrent.GetAttribute("Name", ""));
                    lvi.SubItems.Add(child.ToString());
                    lvi.SubItems.Add(groupId);
                    lvi.SubItems.Add(cnt.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    listView1.Items.Add(lvi);
                }
            }
			// Shows how many types were listed, which is the number of rows just added.
			labelCount.Text = listView1.Items.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion

        #region Private methods
        private void buttonOK_Click(object sender, EventArgs e)
		{
			Close();
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Code from Visual Studio Designer

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOK = new System.Windows.Forms.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.Node = new System.Windows.Forms.ColumnHeader();
            this.ChildID = new System.Windows.Forms.ColumnHeader();
            this.Type = new System.Windows.Forms.ColumnHeader();
            this.nr = new System.Windows.Forms.ColumnHeader();
            this.labelCount = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Location = new System.Drawing.Point(505, 332);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Node,
            this.ChildID,
            this.Type,
            this.nr});
            this.listView1.Location = new System.Drawing.Point(13, 13);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(486, 342);
            this.listView1.TabIndex = 2;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // Node
            // 
            this.Node.Text = "Node";
            this.Node.Width = 150;
            // 
            // ChildID
            // 
            this.ChildID.Text = "ChildID";
            this.ChildID.Width = 50;
            // 
            // Type
            // 
            this.Type.Text = "Type";
            this.Type.Width = 200;
            // 
            // nr
            // 
            this.nr.Text = "Count";
            // 
            // labelCount
            // 
            this.labelCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelCount.Location = new System.Drawing.Point(505, 292);
            this.labelCount.Name = "labelCount";
            this.labelCount.Size = new System.Drawing.Size(75, 23);
            this.labelCount.TabIndex = 3;
            this.labelCount.Text = "--";
            this.labelCount.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(508, 276);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(71, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "No of Entries:";
            // 
            // CheckAutoConfig
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(589, 367);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.labelCount);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "CheckAutoConfig";
            this.Text = "CheckAutoConfig";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
		#endregion
	}
}
