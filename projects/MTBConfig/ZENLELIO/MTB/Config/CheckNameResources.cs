/*
 * Shows every distinct Name attribute in the components XML next to its English and German
 * component name resources, as a check for missing translations. The navigator passed to the
 * constructor is kept and read again each time the check box changes, so the list is rebuilt
 * rather than filtered. Selected rows can be copied to the clipboard as tab-separated text.
 */
using System.Windows.Forms;

namespace ZENLELIO.MTB.Config {
    using System;
    using System.Drawing;
    using System.Collections;
    using System.Xml;
    using System.Xml.XPath;
    using System.Globalization;

    /// <summary>
    /// Lists the component names together with their English and German resources.
    /// </summary>
    public class CheckNameResources : Form
	{

		#region Windows Designer
		private System.Windows.Forms.Button buttonOK;
		private System.ComponentModel.Container components;
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public CheckNameResources() 
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

        /// <summary>
        /// Set only by the navigator constructor; the check-box handler reads it, so it must not be
        /// null when that handler runs.
        /// </summary>
        private System.Xml.XPath.XPathNavigator m_MTBComponents;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="MTBComponents"><see cref="XPathNavigator"/> of the MTBComponent node in the document</param>
        public CheckNameResources(System.Xml.XPath.XPathNavigator MTBComponents)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Must be assigned before the handler call below, which fills the list from this
            // navigator.
            m_MTBComponents = MTBComponents;
            checkBoxLonelyIds_CheckedChanged(null, null);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
        private System.Windows.Forms.ListView listViewResult;
		private System.Windows.Forms.ColumnHeader columnHeaderID;
		private System.Windows.Forms.ColumnHeader columnHeaderEnglish;
		private System.Windows.Forms.ColumnHeader columnHeaderGerman;
        private CheckBox checkBoxLonelyIds;
        private Button button1;
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOK = new System.Windows.Forms.Button();
            this.listViewResult = new System.Windows.Forms.ListView();
            this.columnHeaderID = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderEnglish = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderGerman = new System.Windows.Forms.ColumnHeader();
            this.checkBoxLonelyIds = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(632, 392);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 24);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // listViewResult
            // 
            this.listViewResult.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewResult.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderID,
            this.columnHeaderEnglish,
            this.columnHeaderGerman});
            this.listViewResult.FullRowSelect = true;
            this.listViewResult.HideSelection = false;
            this.listViewResult.Location = new System.Drawing.Point(8, 8);
            this.listViewResult.Name = "listViewResult";
            this.listViewResult.Size = new System.Drawing.Size(608, 408);
            this.listViewResult.TabIndex = 1;
            this.listViewResult.UseCompatibleStateImageBehavior = false;
            this.listViewResult.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderID
            // 
            this.columnHeaderID.Text = "ID";
            this.columnHeaderID.Width = 200;
            // 
            // columnHeaderEnglish
            // 
            this.columnHeaderEnglish.Text = "English (Default)";
            this.columnHeaderEnglish.Width = 200;
            // 
            // columnHeaderGerman
            // 
            this.columnHeaderGerman.Text = "Deutsch";
            this.columnHeaderGerman.Width = 200;
            // 
            // checkBoxLonelyIds
            // 
            this.checkBoxLonelyIds.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxLonelyIds.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxLonelyIds.Location = new System.Drawing.Point(632, 320);
            this.checkBoxLonelyIds.Name = "checkBoxLonelyIds";
            this.checkBoxLonelyIds.Size = new System.Drawing.Size(72, 40);
            this.checkBoxLonelyIds.TabIndex = 2;
            this.checkBoxLonelyIds.Text = "only IDs without Resource";
            this.checkBoxLonelyIds.CheckedChanged += new System.EventHandler(this.checkBoxLonelyIds_CheckedChanged);
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button1.Location = new System.Drawing.Point(632, 256);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 32);
            this.button1.TabIndex = 3;
            this.button1.Text = "Copy to ClipBoard";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // CheckNameResources
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(712, 421);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.checkBoxLonelyIds);
            this.Controls.Add(this.listViewResult);
            this.Controls.Add(this.buttonOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CheckNameResources";
            this.ShowInTaskbar = false;
            this.Text = "CheckNameResources";
            this.ResumeLayout(false);

        }
		#endregion

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}

        /// <summary>
        /// Rebuilds the whole list from scratch; called once from the constructor with null
        /// arguments and again on each check-box change.
        /// </summary>
        private void checkBoxLonelyIds_CheckedChanged(object sender, EventArgs e)
        {
            listViewResult.Items.Clear();
            System.Globalization.CultureInfo ci_en = new CultureInfo("en");
            System.Globalization.CultureInfo ci_de = new CultureInfo("de");
            System.Collections.ArrayList al = new ArrayList();
            XPathNodeIterator nit = m_MTBComponents.Select("//@Name");
            while (nit.MoveNext())
            {
                string v = nit.Current.Value;
                // Skips repeated names, so each Name value gives at most one row even if many
                // elements share it.
                if (!al.Contains(v))
                {
                    al.Add(v);
                    string en = MTBConfigResource.GetComponentName(v, ci_en);
                    string de = MTBConfigResource.GetComponentName(v, ci_de);
                    // A lookup that hands back the key itself counts as no resource, so the cell
                    // is left empty; for a name "X" with no entries, both en and de become null.
                    if (en == v)
                        en = null;
                    if (de == v)
                        de = null;
                    // When checked, only names missing both the English and the German resource
                    // are shown.
                    if (this.checkBoxLonelyIds.Checked)
                    {
                        if (en == null && de == null)
                        {
                            this.listViewResult.Items.Add(
                            new ListViewItem(new string[] { v, en, de }));
                        }
                    }
                    else
                        this.listViewResult.Items.Add(
                        new ListViewItem(new string[] { v, en, de }));
                }
            }
        }

        /// <summary>
        /// Copies only the selected rows, in selection order.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder("");
            foreach (ListViewItem lvi in this.listViewResult.SelectedItems)
            {
                foreach (ListViewItem.ListViewSubItem si in lvi.SubItems)
                {
                    sb.Append(si.Text);
                    // Every cell, including the last, is followed by a tab, and each row ends with
                    // CRLF.
                    sb.Append("\t");
                }
                sb.Append("\r\n");
            }
            Clipboard.SetDataObject(sb.ToString());
        }
	}
}
