/*
 * Lets the user create, rename, delete and edit user-defined excitation and emission filters, held
 * as nodes in a user-components XML document that is read from the configuration service when the
 * form opens. The filter-type combo box installs an IFilter object. That object decides which
 * nodes are listed, how many pass bands (areas) a filter has, and the element names for each
 * band's lower and upper bound. Selecting a filter binds up to four area nodes to the rows of
 * range boxes, and the rows' change handlers write each edit straight into the document. The area
 * fields are nulled before the boxes are reset, which keeps those resets out of the XML. Blank
 * areas are pruned whenever the editor leaves a filter, and a filter that the microscope
 * configuration refers to is shown read-only.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Meant to be shown as a dialog: DialogResult becomes OK only after the whole document has
	/// been written back, and Cancel discards the in-memory copy.
	/// </summary>
	public class NewExcitationEmissionFilter : Form
	{
		/// <summary>
		/// Long pass is stored as this upper bound; any stored Hi at or above it reads back as a
		/// checked long-pass box. The range boxes accept at most three digits, so a typed value
		/// never reaches it.
		/// </summary>
		private const string infinity = "4095";
		private Button buttonOK;
		private Button buttonCancel;
		private GroupBox groupBox1;
		private Label label4;
		private ListBox listBoxReflectors;
		private RegularExpressionTextbox textBoxName;
		private Button buttonNew;
		private Button buttonDelete;
		/// <summary>
		/// Supplies the user-components XML text at construction and receives the edited text back
		/// in buttonOK_Click.
		/// </summary>
		private IMTBConfiguration m_MTBConfiguration;
		/// <summary>
		/// Working copy that every edit changes in place; its root must hold UserComponents/Nodes,
		/// where new filters are appended.
		/// </summary>
		private XmlDocument XmlUserComponents;
		/// <summary>
		/// Node element of the filter in the editor, or null when no filter is loaded; handlers
		/// check it before pruning.
		/// </summary>
		private XmlNode CurrentReflector;
		/// <summary>
		/// Configuration/Element child of CurrentReflector; it carries its own Name and
		/// DisplayName, which renaming keeps in step with the node's.
		/// </summary>
		private XmlNode CurrentReflectorElement;
		private Label label3;
		private ComboBox comboBoxFilterType;
		private Label label5;
		private Label label7;
		private CheckBox LongPass1;
		private RegularExpressionTextbox EmmHi1;
		private RegularExpressionTextbox EmmLo1;
		private Label lblEmm1;
		private Label label6;
		private Label labelEmisssionExcitation;
		private Label label2;
		private Label label19;
		/// <summary>
		/// Only read, to find out whether the selected filter is referenced and must be locked.
		/// </summary>
		private XmlDocument m_XmlConfiguration;
		private Panel panelArea234;
		private Label label16;
		private Label label17;
		private Label label18;
		private Label label10;
		private Label label9;
		private Label label8;
		private CheckBox LongPass4;
		private CheckBox LongPass3;
		private CheckBox LongPass2;
		private RegularExpressionTextbox EmmHi4;
		private RegularExpressionTextbox EmmLo4;
		private RegularExpressionTextbox EmmHi3;
		private RegularExpressionTextbox EmmLo3;
		private RegularExpressionTextbox EmmHi2;
		private RegularExpressionTextbox EmmLo2;
		private Label lblEmm4;
		private Label lblEmm3;
		private Label lblEmm2;
		/// <summary>
		/// Area nodes bound to rows 1 to 4; a null field makes that row's change handlers write
		/// nothing, and rows 2 to 4 stay null for single-band types.
		/// </summary>
		private XmlNode CurrentArea1;
		private XmlNode CurrentArea2;
		private XmlNode CurrentArea3;
		private XmlNode CurrentArea4;
		private Label labelNote;
		/// <summary>
		/// Set by the combo box handler; its Lo and Hi names are used as child element names in
		/// every area read and write.
		/// </summary>
		private IFilter m_CurrentFilterType;
		/// <summary>
		/// The combo box index is set at the end, so a filter list and editor state exist as soon
		/// as the constructor returns.
		/// </summary>
		public NewExcitationEmissionFilter(IMTBConfiguration MTBConfiguration, XmlDocument XmlConfiguration)
		{
			m_XmlConfiguration = XmlConfiguration;
			m_MTBConfiguration=MTBConfiguration;
			this.InitializeComponent();
			XmlUserComponents=new XmlDocument();
			XmlUserComponents.LoadXml(MTBConfiguration.ReadUserComponents());
			// Must come after XmlUserComponents is loaded: setting the index raises
			// comboBoxFilterType_SelectedIndexChanged, which fills the list from that document.
			comboBoxFilterType.SelectedIndex = 0;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Texts and positions come from the resources; the range boxes accept up to three digits
		/// and the name box up to 22 word or space characters.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewExcitationEmissionFilter));
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.listBoxReflectors = new System.Windows.Forms.ListBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.panelArea234 = new System.Windows.Forms.Panel();
			this.label16 = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.label18 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.LongPass4 = new System.Windows.Forms.CheckBox();
			this.LongPass3 = new System.Windows.Forms.CheckBox();
			this.LongPass2 = new System.Windows.Forms.CheckBox();
			this.EmmHi4 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.EmmLo4 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.EmmHi3 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.EmmLo3 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.EmmHi2 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.EmmLo2 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.lblEmm4 = new System.Windows.Forms.Label();
			this.lblEmm3 = new System.Windows.Forms.Label();
			this.lblEmm2 = new System.Windows.Forms.Label();
			this.label19 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.LongPass1 = new System.Windows.Forms.CheckBox();
			this.EmmHi1 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.EmmLo1 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.lblEmm1 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.labelEmisssionExcitation = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxName = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.label4 = new System.Windows.Forms.Label();
			this.buttonNew = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.comboBoxFilterType = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.labelNote = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.panelArea234.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// listBoxReflectors
			// 
			resources.ApplyResources(this.listBoxReflectors, "listBoxReflectors");
			this.listBoxReflectors.Name = "listBoxReflectors";
			this.listBoxReflectors.SelectedIndexChanged += new System.EventHandler(this.listBoxReflectors_SelectedIndexChanged);
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.panelArea234);
			this.groupBox1.Controls.Add(this.label19);
			this.groupBox1.Controls.Add(this.label7);
			this.groupBox1.Controls.Add(this.LongPass1);
			this.groupBox1.Controls.Add(this.EmmHi1);
			this.groupBox1.Controls.Add(this.EmmLo1);
			this.groupBox1.Controls.Add(this.lblEmm1);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.labelEmisssionExcitation);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.textBoxName);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// panelArea234
			// 
			this.panelArea234.Controls.Add(this.label16);
			this.panelArea234.Controls.Add(this.label17);
			this.panelArea234.Controls.Add(this.label18);
			this.panelArea234.Controls.Add(this.label10);
			this.panelArea234.Controls.Add(this.label9);
			this.panelArea234.Controls.Add(this.label8);
			this.panelArea234.Controls.Add(this.LongPass4);
			this.panelArea234.Controls.Add(this.LongPass3);
			this.panelArea234.Controls.Add(this.LongPass2);
			this.panelArea234.Controls.Add(this.EmmHi4);
			this.panelArea234.Controls.Add(this.EmmLo4);
			this.panelArea234.Controls.Add(this.EmmHi3);
			this.panelArea234.Controls.Add(this.EmmLo3);
			this.panelArea234.Controls.Add(this.EmmHi2);
			this.panelArea234.Controls.Add(this.EmmLo2);
			this.panelArea234.Controls.Add(this.lblEmm4);
			this.panelArea234.Controls.Add(this.lblEmm3);
			this.panelArea234.Controls.Add(this.lblEmm2);
			resources.ApplyResources(this.panelArea234, "panelArea234");
			this.panelArea234.Name = "panelArea234";
			// 
			// label16
			// 
			this.label16.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.label16, "label16");
			this.label16.Name = "label16";
			// 
			// label17
			// 
			this.label17.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.label17, "label17");
			this.label17.Name = "label17";
			// 
			// label18
			// 
			this.label18.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.label18, "label18");
			this.label18.Name = "label18";
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// LongPass4
			// 
			resources.ApplyResources(this.LongPass4, "LongPass4");
			this.LongPass4.Name = "LongPass4";
			this.LongPass4.CheckedChanged += new System.EventHandler(this.LongPass4_CheckedChanged);
			// 
			// LongPass3
			// 
			resources.ApplyResources(this.LongPass3, "LongPass3");
			this.LongPass3.Name = "LongPass3";
			this.LongPass3.CheckedChanged += new System.EventHandler(this.LongPass3_CheckedChanged);
			// 
			// LongPass2
			// 
			resources.ApplyResources(this.LongPass2, "LongPass2");
			this.LongPass2.Name = "LongPass2";
			this.LongPass2.CheckedChanged += new System.EventHandler(this.LongPass2_CheckedChanged);
			// 
			// EmmHi4
			// 
			resources.ApplyResources(this.EmmHi4, "EmmHi4");
			this.EmmHi4.Name = "EmmHi4";
			this.EmmHi4.RegularExpression = "[0-9]{0,3}";
			this.EmmHi4.TextChanged += new System.EventHandler(this.EmmHi4_TextChanged);
			// 
			// EmmLo4
			// 
			resources.ApplyResources(this.EmmLo4, "EmmLo4");
			this.EmmLo4.Name = "EmmLo4";
			this.EmmLo4.RegularExpression = "[0-9]{0,3}";
			this.EmmLo4.TextChanged += new System.EventHandler(this.EmmLo4_TextChanged);
			// 
			// EmmHi3
			// 
			resources.ApplyResources(this.EmmHi3, "EmmHi3");
			this.EmmHi3.Name = "EmmHi3";
			this.EmmHi3.RegularExpression = "[0-9]{0,3}";
			this.EmmHi3.TextChanged += new System.EventHandler(this.EmmHi3_TextChanged);
			// 
			// EmmLo3
			// 
			resources.ApplyResources(this.EmmLo3, "EmmLo3");
			this.EmmLo3.Name = "EmmLo3";
			this.EmmLo3.RegularExpression = "[0-9]{0,3}";
			this.EmmLo3.TextChanged += new System.EventHandler(this.EmmLo3_TextChanged);
			// 
			// EmmHi2
			// 
			resources.ApplyResources(this.EmmHi2, "EmmHi2");
			this.EmmHi2.Name = "EmmHi2";
			this.EmmHi2.RegularExpression = "[0-9]{0,3}";
			this.EmmHi2.TextChanged += new System.EventHandler(this.EmmHi2_TextChanged);
			// 
			// EmmLo2
			// 
			resources.ApplyResources(this.EmmLo2, "EmmLo2");
			this.EmmLo2.Name = "EmmLo2";
			this.EmmLo2.RegularExpression = "[0-9]{0,3}";
			this.EmmLo2.TextChanged += new System.EventHandler(this.EmmLo2_TextChanged);
			// 
			// lblEmm4
			// 
			this.lblEmm4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.lblEmm4, "lblEmm4");
			this.lblEmm4.Name = "lblEmm4";
			// 
			// lblEmm3
			// 
			this.lblEmm3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.lblEmm3, "lblEmm3");
			this.lblEmm3.Name = "lblEmm3";
			// 
			// lblEmm2
			// 
			this.lblEmm2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.lblEmm2, "lblEmm2");
			this.lblEmm2.Name = "lblEmm2";
			// 
			// label19
			// 
			this.label19.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.label19, "label19");
			this.label19.Name = "label19";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// LongPass1
			// 
			resources.ApplyResources(this.LongPass1, "LongPass1");
			this.LongPass1.Name = "LongPass1";
			this.LongPass1.CheckedChanged += new System.EventHandler(this.LongPass1_CheckedChanged);
			// 
			// EmmHi1
			// 
			resources.ApplyResources(this.EmmHi1, "EmmHi1");
			this.EmmHi1.Name = "EmmHi1";
			this.EmmHi1.RegularExpression = "[0-9]{0,3}";
			this.EmmHi1.TextChanged += new System.EventHandler(this.EmmHi1_TextChanged);
			// 
			// EmmLo1
			// 
			resources.ApplyResources(this.EmmLo1, "EmmLo1");
			this.EmmLo1.Name = "EmmLo1";
			this.EmmLo1.RegularExpression = "[0-9]{0,3}";
			this.EmmLo1.TextChanged += new System.EventHandler(this.EmmLo1_TextChanged);
			// 
			// lblEmm1
			// 
			this.lblEmm1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.lblEmm1, "lblEmm1");
			this.lblEmm1.Name = "lblEmm1";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// labelEmisssionExcitation
			// 
			resources.ApplyResources(this.labelEmisssionExcitation, "labelEmisssionExcitation");
			this.labelEmisssionExcitation.Name = "labelEmisssionExcitation";
			// 
			// label2
			// 
			this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// textBoxName
			// 
			resources.ApplyResources(this.textBoxName, "textBoxName");
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.RegularExpression = "[\\w\\s]{0,22}";
			this.textBoxName.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxName_Validating);
			this.textBoxName.Validated += new System.EventHandler(this.textBoxName_Validated);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// buttonNew
			// 
			resources.ApplyResources(this.buttonNew, "buttonNew");
			this.buttonNew.Name = "buttonNew";
			this.buttonNew.Click += new System.EventHandler(this.buttonNew_Click);
			// 
			// buttonDelete
			// 
			resources.ApplyResources(this.buttonDelete, "buttonDelete");
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// comboBoxFilterType
			// 
			this.comboBoxFilterType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFilterType.FormattingEnabled = true;
			this.comboBoxFilterType.Items.AddRange(new object[] {
            resources.GetString("comboBoxFilterType.Items"),
            resources.GetString("comboBoxFilterType.Items1"),
            resources.GetString("comboBoxFilterType.Items2"),
            resources.GetString("comboBoxFilterType.Items3")});
			resources.ApplyResources(this.comboBoxFilterType, "comboBoxFilterType");
			this.comboBoxFilterType.Name = "comboBoxFilterType";
			this.comboBoxFilterType.SelectedIndexChanged += new System.EventHandler(this.comboBoxFilterType_SelectedIndexChanged);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// labelNote
			// 
			resources.ApplyResources(this.labelNote, "labelNote");
			this.labelNote.Name = "labelNote";
			// 
			// NewExcitationEmissionFilter
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.buttonCancel;
			this.ControlBox = false;
			this.Controls.Add(this.labelNote);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.comboBoxFilterType);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonNew);
			this.Controls.Add(this.listBoxReflectors);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.groupBox1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewExcitationEmissionFilter";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.panelArea234.ResumeLayout(false);
			this.panelArea234.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Only the shown filter is pruned here; filters left earlier were pruned when the
		/// selection or type changed. Nothing is written until this point, so Cancel drops every
		/// edit.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			Cursor.Current=Cursors.WaitCursor;
			if (CurrentReflector!=null)
			{
				ClearEmptyAreas(CurrentReflector);
			}
			// The whole document is written, including filters of the other types that were pruned
			// when the editor left them.
			m_MTBConfiguration.WriteUserComponents(XmlUserComponents.OuterXml);
			
			Cursor.Current=Cursors.Default;
			DialogResult=DialogResult.OK;
			Close();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult=DialogResult.Cancel;
			Close();
		}

		private void buttonNew_Click(object sender, System.EventArgs e)
		{
			string DefaultName;
			string sName;
			int index;
			XmlDocument Document;
			XmlNode Reflector;

			// Picks the first free name: "New Filter", then "New Filter1", "New Filter2", and so
			// on.
			DefaultName=MTBConfigResource.GetComponentName("New Filter");
			sName=DefaultName;
			index=1;
			// The XML test also catches names used by filters of other types, which are not in the
			// list. Example: with "New Filter" and "New Filter1" taken, the loop ends on "New
			// Filter2".
			while (listBoxReflectors.FindStringExact(sName)!=-1 || XmlUserComponents.SelectSingleNode("//Node[@Name='User."+sName+"']")!=null)
			{
				sName=DefaultName+index;
				index++;
			}

			Document=new XmlDocument();
			// The filter type builds the node text for the chosen name; it is imported because a
			// node from another document cannot be appended directly.
			Document.LoadXml(m_CurrentFilterType.GetNewFilter(sName));
			Reflector=XmlUserComponents.ImportNode(Document.DocumentElement,true);
			// Appending at the end keeps the XML order of this type's nodes in step with the list,
			// where the name is also added last.
			XmlUserComponents["UserComponents"]["Nodes"].AppendChild(Reflector);
			listBoxReflectors.Items.Add(sName);
			// Setting Text selects the new item, which raises SelectedIndexChanged and loads the
			// new node into the editor.
			listBoxReflectors.Text=sName;
			groupBox1.Enabled=true;
		}

		private void buttonDelete_Click(object sender, System.EventArgs e)
		{
			// Relies on a loaded, unreferenced filter, which is the only state in which the
			// selection handler enables this button.
			XmlUserComponents["UserComponents"]["Nodes"].RemoveChild(CurrentReflector);
			listBoxReflectors.Items.Remove(listBoxReflectors.SelectedItem);
	
			if (listBoxReflectors.Items.Count>0)
			{
				// Selecting raises SelectedIndexChanged, which loads the first remaining filter.
				listBoxReflectors.SelectedIndex=0;
			}
			else
			{
				CurrentReflector=null;
				CurrentReflectorElement=null;
				textBoxName.Text="";
				groupBox1.Enabled=false;
			}
		}

		private void listBoxReflectors_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Drops blank areas of the filter being left before the editor switches to another
			// one.
			if (CurrentReflector!=null)
			{
				ClearEmptyAreas(CurrentReflector);
			}
			if (listBoxReflectors.SelectedIndex>=0)
			{
				XmlNodeList areas;
				XmlNode configurationNode;
				
				// The areas are unhooked before the fields are cleared, so the change handlers
				// raised by clearing cannot blank the previous filter's XML.
				CurrentArea1=CurrentArea2=CurrentArea3=CurrentArea4=null;
				this.ClearAreaSettings(EmmLo1, EmmHi1, LongPass1);
				this.ClearAreaSettings(EmmLo2, EmmHi2, LongPass2);
				this.ClearAreaSettings(EmmLo3, EmmHi3, LongPass3);
				this.ClearAreaSettings(EmmLo4, EmmHi4, LongPass4);

				// The list shows names without the "User." prefix that the XML stores.
				CurrentReflector=XmlUserComponents.SelectSingleNode("/UserComponents/Nodes/Node[@Type='"+m_CurrentFilterType.GetMTBType()+"' and @Name='User."+listBoxReflectors.Text+"']");
				// The lookup also matches on type, so a same-named node of another type is never
				// picked.
				CurrentReflectorElement=CurrentReflector.SelectSingleNode("Configuration/Element");
				textBoxName.Text=listBoxReflectors.Text;
				// Multi-band types keep Area children under Element, each with its own Lo and Hi
				// elements.
				if (m_CurrentFilterType.GetNumAreas()>1)
				{
					areas = CurrentReflectorElement.SelectNodes("Area");
				}
				else
				{
					 // A single-band filter keeps Lo and Hi directly on Element, so Element itself
					 // is the one area.
					 areas=CurrentReflectorElement.SelectNodes(".");
				}
				
				if (areas.Count>0)
				{
					CurrentArea1=areas[0];
				}
				else
				{
					// Missing areas are added empty so that all four rows can be edited;
					// ClearEmptyAreas removes any left blank.
					CurrentArea1=CreateArea(CurrentReflector);
				}
				ReadAreaSettings(CurrentArea1, EmmLo1, EmmHi1, LongPass1);
				// Rows 2 to 4 are bound only for multi-band types, matching the panel that is
				// shown only for them.
				if (m_CurrentFilterType.GetNumAreas()>1)
				{
					
					if (areas.Count>1)
					{
						CurrentArea2=areas[1];
					}
					else
					{
						CurrentArea2=CreateArea(CurrentReflector);
					}
					ReadAreaSettings(CurrentArea2, EmmLo2, EmmHi2, LongPass2);
					if (areas.Count>2)
					{
						CurrentArea3=areas[2];
					}
					else
					{
						CurrentArea3=CreateArea(CurrentReflector);
					}		
					ReadAreaSettings(CurrentArea3, EmmLo3, EmmHi3, LongPass3);
					
					if (areas.Count>3)
					{
						CurrentArea4=areas[3];
					}
					else
					{
						CurrentArea4=CreateArea(CurrentReflector);
					}			
					ReadAreaSettings(CurrentArea4, EmmLo4, EmmHi4, LongPass4);

				}
				// A filter named in the microscope configuration is in use, so it can be neither
				// edited nor deleted.
				configurationNode=m_XmlConfiguration.SelectSingleNode(".//Element[@Name='User."+textBoxName.Text+"']");
				// The XPath searches the whole configuration for an Element with that prefixed
				// name.
				buttonDelete.Enabled=configurationNode==null;	
				groupBox1.Enabled=configurationNode==null;
			}
			else
			{
				buttonDelete.Enabled=false;
				groupBox1.Enabled=false;
			}
		}

		private void textBoxName_Validated(object sender, System.EventArgs e)
		{
			// Skipped when no filter is loaded, such as after the last one is deleted.
			if (CurrentReflector!=null && listBoxReflectors.SelectedIndex>=0)
			{
				// The node's Name carries the "User." prefix while DisplayName is the bare text;
				// lookups elsewhere depend on both forms.
				CurrentReflector.Attributes["Name"].InnerText="User."+textBoxName.Text;
				if (CurrentReflector.Attributes["DisplayName"]!=null)
				{
					CurrentReflector.Attributes["DisplayName"].InnerText=textBoxName.Text;
				}
				CurrentReflectorElement.Attributes["Name"].InnerText="User."+textBoxName.Text;
				CurrentReflectorElement.Attributes["DisplayName"].InnerText=textBoxName.Text;
				//Namen in der Listbox aktualisieren
				this.listBoxReflectors.SelectedIndexChanged-=new System.EventHandler(this.listBoxReflectors_SelectedIndexChanged);
				listBoxReflectors.Items[listBoxReflectors.SelectedIndex]=textBoxName.Text;
				this.listBoxReflectors.SelectedIndexChanged+=new System.EventHandler(this.listBoxReflectors_SelectedIndexChanged);
			}
		}

		private void textBoxName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Names must be unique across all filter types. Keeping the current filter's own
			// unchanged name is allowed.
			XmlNodeList Currentnodes=XmlUserComponents.SelectNodes("//Node[@Name='User."+textBoxName.Text+"']");
			// The list entry still holds the old name here, because Validated updates it
			// afterwards. Example: renaming "A" to "B" when any "B" exists fails, while leaving
			// "A" unchanged passes.
			if (Currentnodes.Count>0 && this.listBoxReflectors.Items[listBoxReflectors.SelectedIndex].ToString()!=this.textBoxName.Text)
			{ 
				ErrorMessageBox.Show(new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.ComponentNameUsed"), textBoxName.Text)));
				// Cancelling keeps focus in the box and suppresses Validated, so the XML is not
				// renamed to the duplicate.
				e.Cancel=true;
			}
		}


		private void ClearAreaSettings(RegularExpressionTextbox Lo, RegularExpressionTextbox Hi, CheckBox LongPass )
		{
			// These assignments raise the change handlers; callers null the area fields first so
			// nothing is written.
			Lo.Text = "";
			Hi.Text = "";
			LongPass.Checked = false;
		}

		
		/// <summary>
		/// Writing the boxes raises their change handlers, which store the same values back into
		/// the area. Order matters: checking LongPass hides Hi first, so clearing Hi afterwards is
		/// not written and the stored upper bound stays.
		/// </summary>
		private void ReadAreaSettings(XmlNode area, RegularExpressionTextbox Lo, RegularExpressionTextbox Hi, CheckBox LongPass)
		{
			// The indexer returns the first child element with the type's Lo or Hi name; both must
			// exist in the area.
			Lo.Text = area[m_CurrentFilterType.Lo].InnerText;
			Hi.Text = area[m_CurrentFilterType.Hi].InnerText;

			// Example: a stored Hi of 4095 gives a checked box and an empty Hi field, while 700 is
			// shown as is.
			if (Hi.Text.Length>0 && int.Parse(Hi.Text, System.Globalization.CultureInfo.InvariantCulture) >= int.Parse(infinity, System.Globalization.CultureInfo.InvariantCulture))
			{
				LongPass.Checked = true;
				Hi.Text = "";
			}
		}

		/// <summary>
		/// Lo and Hi element names come from the current filter type, so this must run while that
		/// type is set.
		/// </summary>
		protected XmlNode CreateArea(XmlNode reflector)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<Area>" 
				+ "<" + m_CurrentFilterType.Lo + "/>"
				+ "<" + m_CurrentFilterType.Hi + "/>"
				+ "</Area>");
			XmlNode temp=reflector.OwnerDocument.ImportNode(doc.DocumentElement, true);
			// Appended after existing areas, so the order of areas still matches rows 1 to 4.
			reflector["Configuration"]["Element"].AppendChild(temp);

			return temp;
		}

		/// <summary>
		/// Single-band filters are skipped because their only area is Element itself. An area is
		/// removed only when both Lo and Hi are empty, so a long-pass band with no Lo is kept.
		/// </summary>
		protected void ClearEmptyAreas(XmlNode reflector)
		{
			if (m_CurrentFilterType.GetNumAreas() >=2)
			{
				// Nodes are copied into a list first so that removing them does not disturb the
				// enumeration of the selection.
				List<XmlNode> areas = new List<XmlNode>();
				foreach(XmlNode node in CurrentReflector.SelectNodes("Configuration/Element/Area"))
				{
					areas.Add(node);
				}
				foreach(XmlNode area in areas)
				{
					// Example: Lo "" with Hi "4095" stays as a long-pass band; Lo "" with Hi "" is
					// removed.
					if (area[m_CurrentFilterType.Lo].InnerText.Length==0 && area[m_CurrentFilterType.Hi].InnerText.Length==0)
					{
						reflector["Configuration"]["Element"].RemoveChild(area);
					}
				}
			}
		}

		private void comboBoxFilterType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// This must run before m_CurrentFilterType is replaced, because the area count and the
			// Lo/Hi names belong to the old type.
			if (CurrentReflector != null)
			{
				this.ClearEmptyAreas(CurrentReflector);
			}
			
			int selectedIndex = this.comboBoxFilterType.SelectedIndex;
			// The cases follow the order of the combo box items in the resources. Any other index
			// keeps the previous type.
			switch (selectedIndex)
			{
				case 0:
				{
					m_CurrentFilterType = new Excitationfilter();
					break;
				}
				case 1:
				{
					m_CurrentFilterType = new ColibriExcitationfilter();
					break;
				}
				case 2:
				{
					m_CurrentFilterType = new Emissionfilter();
					break;
				}	
				case 3:
				{
					m_CurrentFilterType = new CSUEmissionfilter();
					break;
				}
				
			}

			// Rows 2 to 4 live in panelArea234, so hiding it leaves only row 1 for single-band
			// types.
			this.labelEmisssionExcitation.Text = m_CurrentFilterType.GetTableHeadline();
			this.panelArea234.Visible = m_CurrentFilterType.GetNumAreas() > 1;
			XmlNodeList nodeList = this.XmlUserComponents.SelectNodes("/UserComponents/Nodes/Node[@Type='"+m_CurrentFilterType.GetMTBType()+"']");
			listBoxReflectors.Items.Clear();
			foreach(XmlNode userComponent in nodeList)
			{
				// The list shows the Element's DisplayName, while the selection handler looks
				// nodes up by "User." plus that text, so the two names must agree.
				this.listBoxReflectors.Items.Add(userComponent["Configuration"]["Element"].Attributes["DisplayName"].InnerText);
			}
			
			
			if (this.listBoxReflectors.Items.Count > 0)
			{
				// Cleared so that the selection handler does not prune the old filter a second
				// time with the new type's rules.
				CurrentReflector=null;
				// Items.Clear reset the selection, so this raises SelectedIndexChanged, which
				// binds the first filter of the new type.
				this.listBoxReflectors.SelectedIndex = 0;
			}
			else
			{
				this.groupBox1.Enabled = false;
				this.buttonDelete.Enabled = false;
				// No filter of this type exists: the editor is emptied, with the areas unhooked
				// before the boxes are cleared.
				CurrentReflector=null;
				CurrentReflectorElement=null;
				CurrentArea1=CurrentArea2=CurrentArea3=CurrentArea4=null;
				this.ClearAreaSettings(EmmLo1, EmmHi1, LongPass1);
				this.ClearAreaSettings(EmmLo2, EmmHi2, LongPass2);
				this.ClearAreaSettings(EmmLo3, EmmHi3, LongPass3);
				this.ClearAreaSettings(EmmLo4, EmmHi4, LongPass4);
				textBoxName.Text="";
			}
		}

		private void EmmLo1_TextChanged(object sender, EventArgs e)
		{
			// The null check blocks writes while no filter is loaded or while rows are being
			// reset.
			if (this.CurrentArea1 != null)
			{
				this.CurrentArea1[m_CurrentFilterType.Lo].InnerText = this.EmmLo1.Text;
			}
		}

		private void EmmHi1_TextChanged(object sender, EventArgs e)
		{
			// Visible is false while long pass is checked, so the stored upper bound is not
			// overwritten by the hidden, empty field. It is also false while the form is not yet
			// shown.
			if (EmmHi1.Visible && CurrentArea1!=null)
			{
				// Example: typing 700 stores "700"; clearing the box stores "", which can make the
				// area prunable.
				CurrentArea1[m_CurrentFilterType.Hi].InnerText = EmmHi1.Text;
			}
		}

		private void EmmLo2_TextChanged(object sender, EventArgs e)
		{
			if (this.CurrentArea2 != null)
			{
				this.CurrentArea2[m_CurrentFilterType.Lo].InnerText = this.EmmLo2.Text;
			}
		}

		private void EmmHi2_TextChanged(object sender, EventArgs e)
		{
			// Same rule as row 1: hidden while long pass is checked, so the stored bound stays.
			if (EmmHi2.Visible && CurrentArea2!=null)
			{
				CurrentArea2[m_CurrentFilterType.Hi].InnerText = EmmHi2.Text;
			}
		}

		private void EmmLo3_TextChanged(object sender, EventArgs e)
		{
			if (this.CurrentArea3 != null)
			{
				this.CurrentArea3[m_CurrentFilterType.Lo].InnerText = this.EmmLo3.Text;
			}
		}

		private void EmmHi3_TextChanged(object sender, EventArgs e)
		{
			// Same Visible and null checks as rows 1 and 2.
			if (EmmHi3.Visible && CurrentArea3!=null)
			{
				CurrentArea3[m_CurrentFilterType.Hi].InnerText = EmmHi3.Text;
			}
		}

		private void EmmLo4_TextChanged(object sender, EventArgs e)
		{
			if (this.CurrentArea4 != null)
			{
				this.CurrentArea4[m_CurrentFilterType.Lo].InnerText = this.EmmLo4.Text;
			}
		}

		private void EmmHi4_TextChanged(object sender, EventArgs e)
		{
			// Same Visible and null checks as the other rows.
			if (EmmHi4.Visible && CurrentArea4!=null)
			{
				CurrentArea4[m_CurrentFilterType.Hi].InnerText = EmmHi4.Text;
			}
		}

		private void LongPass1_CheckedChanged(object sender, EventArgs e)
		{
			// Visibility is switched first, so the Hi handler's Visible check is already correct
			// when ReadAreaSettings clears Hi next. Example: checking stores "4095"; unchecking
			// with 700 in the box stores "700".
			this.EmmHi1.Visible = ! this.LongPass1.Checked;
			if (CurrentArea1!=null)
			{
				// Unchecking writes back whatever the Hi field holds, which is empty after a
				// long-pass read.
				CurrentArea1[m_CurrentFilterType.Hi].InnerText = (this.LongPass1.Checked ? infinity : this.EmmHi1.Text);
			}
		}

		private void LongPass2_CheckedChanged(object sender, EventArgs e)
		{
			// Same sequence as row 1 for the second band.
			this.EmmHi2.Visible = ! this.LongPass2.Checked;
			if (CurrentArea2!=null)
			{
				CurrentArea2[m_CurrentFilterType.Hi].InnerText = (this.LongPass2.Checked ? infinity : this.EmmHi2.Text);
			}
		}

		private void LongPass3_CheckedChanged(object sender, EventArgs e)
		{
			this.EmmHi3.Visible = ! this.LongPass3.Checked;
			if (CurrentArea3!=null)
			{
				CurrentArea3[m_CurrentFilterType.Hi].InnerText = (this.LongPass3.Checked ? infinity : this.EmmHi3.Text);
			}
		}

		private void LongPass4_CheckedChanged(object sender, EventArgs e)
		{
			// Same sequence as row 1 for the fourth band.
			this.EmmHi4.Visible = ! this.LongPass4.Checked;
			if (CurrentArea4!=null)
			{
				CurrentArea4[m_CurrentFilterType.Hi].InnerText = (this.LongPass4.Checked ? infinity : this.EmmHi4.Text);
			}
		}
	}
}
