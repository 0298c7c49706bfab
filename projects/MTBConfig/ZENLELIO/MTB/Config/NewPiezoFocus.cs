using System;
using System.Drawing;
using System.Xml;
using System.Globalization;
using System.Windows.Forms;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Description of new PiezoFocus
	/// </summary>
	public class NewPiezoFocus : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ListBox listBoxReflectors;
		private ZENLELIO.MTB.Config.RegularExpressionTextbox textBoxName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button buttonNew;
		private System.Windows.Forms.Button buttonDelete;

		/// <summary>
		/// Node and component of the entry shown in the form; both are null while the list is
		/// empty, and every value handler checks the component first.
		/// </summary>
		IMTBConfiguration					m_MTBConfiguration;
		XmlDocument                         XmlUserComponents;
		XmlNode								CurrentPiezoFocusNode;
		XmlNode                             CurrentPiezoFocusComponent;
		private System.Windows.Forms.NumericUpDown numericUpDownTravelRange;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.NumericUpDown numericUpDownVoltageMax;
		private System.Windows.Forms.NumericUpDown numericUpDownVoltageMin;
		private System.Windows.Forms.Label labelTravelSpeedUnit;
		private System.Windows.Forms.RadioButton radioButtonSpeedCustom;
		private System.Windows.Forms.RadioButton radioButtonSpeedDefault;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox comboBoxType;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown numericUpDownTravelSpeed;
		private System.Windows.Forms.NumericUpDown numericUpDownSettleTime;
		private XmlDocument m_XmlConfiguration;
		/// <summary>
		/// Written into PiezoFocusType, the new entry's template included. On loading, only an
		/// exact "Objective" maps to combo index 0; any other text maps to index 1.
		/// </summary>
		const string TypeObjective  = "Objective";
		const string TypeStage		= "Stage";
		private System.Windows.Forms.Label labelNote;
		/// <summary>
		/// Compared as text with the stored TravelSpeed. A stored "1.50" therefore counts as
		/// custom, and the template's "2.0" opens as custom.
		/// </summary>
		const string DefaultTravelSpeed = "1.5";

		/// <summary>
		/// Initializes the Piezo Focus configuration form and loads
		/// the user defined Piezo Focus components into the list.
		/// </summary>
		/// <param name="MTBConfiguration">A reference to an instance of the MTBConfig.exe configuration properties</param>
		/// <param name="XmlConfiguration">An XML document</param>
		public NewPiezoFocus(IMTBConfiguration MTBConfiguration, XmlDocument XmlConfiguration)
		{
            // set configuration
			m_XmlConfiguration	= XmlConfiguration;
			m_MTBConfiguration	= MTBConfiguration;
			InitializeComponent();

            // Load Piezo Focus data to form
			XmlUserComponents	= new XmlDocument();
			// All edits go to this in-memory copy; nothing is persisted until OK writes it back.
			XmlUserComponents.LoadXml(MTBConfiguration.ReadUserComponents());

			listBoxReflectors.Items.Clear();
			foreach (XmlNode aPiezoFocusNode in XmlUserComponents.SelectNodes("/UserComponents/Nodes/Node[@Type='UserPiezofocus']")) 
			{
				// The list shows DisplayName. Later lookups use "User." plus that text, so
				// DisplayName and the Name suffix must stay equal.
				listBoxReflectors.Items.Add(aPiezoFocusNode["Configuration"]["Device"].Attributes["DisplayName"].InnerText);
			}
            // select first entry in list
			if (listBoxReflectors.Items.Count>0) 
			{
				// Setting the index raises SelectedIndexChanged, which loads the entry into the
				// form.
				listBoxReflectors.SelectedIndex	= 0;
			}
			else
			{
				groupBox1.Enabled				= false;
				buttonDelete.Enabled			= false;
				CurrentPiezoFocusNode			= null;
				CurrentPiezoFocusComponent		= null;
			}
		}

		/// <summary>
		/// Dispose pattern
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (NewPiezoFocus));
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.listBoxReflectors = new System.Windows.Forms.ListBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.numericUpDownTravelSpeed = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownSettleTime = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownTravelRange = new System.Windows.Forms.NumericUpDown();
			this.label8 = new System.Windows.Forms.Label();
			this.numericUpDownVoltageMax = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownVoltageMin = new System.Windows.Forms.NumericUpDown();
			this.labelTravelSpeedUnit = new System.Windows.Forms.Label();
			this.radioButtonSpeedCustom = new System.Windows.Forms.RadioButton();
			this.radioButtonSpeedDefault = new System.Windows.Forms.RadioButton();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.comboBoxType = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxName = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.label4 = new System.Windows.Forms.Label();
			this.buttonNew = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.labelNote = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownTravelSpeed)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSettleTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownTravelRange)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownVoltageMax)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownVoltageMin)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			resources.ApplyResources (this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Click += new System.EventHandler (this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			resources.ApplyResources (this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Click += new System.EventHandler (this.buttonCancel_Click);
			// 
			// listBoxReflectors
			// 
			resources.ApplyResources (this.listBoxReflectors, "listBoxReflectors");
			this.listBoxReflectors.Name = "listBoxReflectors";
			this.listBoxReflectors.SelectedIndexChanged += new System.EventHandler (this.listBoxReflectors_SelectedIndexChanged);
			// 
			// groupBox1
			// 
			resources.ApplyResources (this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add (this.numericUpDownTravelSpeed);
			this.groupBox1.Controls.Add (this.numericUpDownSettleTime);
			this.groupBox1.Controls.Add (this.numericUpDownTravelRange);
			this.groupBox1.Controls.Add (this.label8);
			this.groupBox1.Controls.Add (this.numericUpDownVoltageMax);
			this.groupBox1.Controls.Add (this.numericUpDownVoltageMin);
			this.groupBox1.Controls.Add (this.labelTravelSpeedUnit);
			this.groupBox1.Controls.Add (this.radioButtonSpeedCustom);
			this.groupBox1.Controls.Add (this.radioButtonSpeedDefault);
			this.groupBox1.Controls.Add (this.label6);
			this.groupBox1.Controls.Add (this.label5);
			this.groupBox1.Controls.Add (this.comboBoxType);
			this.groupBox1.Controls.Add (this.label3);
			this.groupBox1.Controls.Add (this.label2);
			this.groupBox1.Controls.Add (this.label1);
			this.groupBox1.Controls.Add (this.textBoxName);
			this.groupBox1.Controls.Add (this.label4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// numericUpDownTravelSpeed
			// 
			this.numericUpDownTravelSpeed.DecimalPlaces = 2;
			this.numericUpDownTravelSpeed.Increment = new System.Decimal (new int[] {
            10,
            0,
            0,
            0});
			resources.ApplyResources (this.numericUpDownTravelSpeed, "numericUpDownTravelSpeed");
			this.numericUpDownTravelSpeed.Maximum = new System.Decimal (new int[] {
            1000,
            0,
            0,
            0});
			this.numericUpDownTravelSpeed.Name = "numericUpDownTravelSpeed";
			this.numericUpDownTravelSpeed.ValueChanged += new System.EventHandler (this.numericUpDownTravelSpeed_ValueChanged);
			// 
			// numericUpDownSettleTime
			// 
			this.numericUpDownSettleTime.Increment = new System.Decimal (new int[] {
            10,
            0,
            0,
            0});
			resources.ApplyResources (this.numericUpDownSettleTime, "numericUpDownSettleTime");
			this.numericUpDownSettleTime.Maximum = new System.Decimal (new int[] {
            1000,
            0,
            0,
            0});
			this.numericUpDownSettleTime.Name = "numericUpDownSettleTime";
			this.numericUpDownSettleTime.ValueChanged += new System.EventHandler (this.numericUpDownSettleTime_ValueChanged);
			// 
			// numericUpDownTravelRange
			// 
			this.numericUpDownTravelRange.Increment = new System.Decimal (new int[] {
            10,
            0,
            0,
            0});
			resources.ApplyResources (this.numericUpDownTravelRange, "numericUpDownTravelRange");
			this.numericUpDownTravelRange.Maximum = new System.Decimal (new int[] {
            1000,
            0,
            0,
            0});
			this.numericUpDownTravelRange.Name = "numericUpDownTravelRange";
			this.numericUpDownTravelRange.ValueChanged += new System.EventHandler (this.numericUpDownTravelRange_ValueChanged);
			// 
			// label8
			// 
			resources.ApplyResources (this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// numericUpDownVoltageMax
			// 
			this.numericUpDownVoltageMax.DecimalPlaces = 1;
			this.numericUpDownVoltageMax.Increment = new System.Decimal (new int[] {
            1,
            0,
            0,
            65536});
			resources.ApplyResources (this.numericUpDownVoltageMax, "numericUpDownVoltageMax");
			this.numericUpDownVoltageMax.Maximum = new System.Decimal (new int[] {
            10,
            0,
            0,
            0});
			this.numericUpDownVoltageMax.Minimum = new System.Decimal (new int[] {
            10,
            0,
            0,
            -2147483648});
			this.numericUpDownVoltageMax.Name = "numericUpDownVoltageMax";
			this.numericUpDownVoltageMax.ValueChanged += new System.EventHandler (this.numericUpDownVoltageMax_ValueChanged);
			// 
			// numericUpDownVoltageMin
			// 
			this.numericUpDownVoltageMin.DecimalPlaces = 1;
			this.numericUpDownVoltageMin.Increment = new System.Decimal (new int[] {
            1,
            0,
            0,
            65536});
			resources.ApplyResources (this.numericUpDownVoltageMin, "numericUpDownVoltageMin");
			this.numericUpDownVoltageMin.Maximum = new System.Decimal (new int[] {
            10,
            0,
            0,
            0});
			this.numericUpDownVoltageMin.Minimum = new System.Decimal (new int[] {
            10,
            0,
            0,
            -2147483648});
			this.numericUpDownVoltageMin.Name = "numericUpDownVoltageMin";
			this.numericUpDownVoltageMin.ValueChanged += new System.EventHandler (this.numericUpDownVoltageMin_ValueChanged);
			// 
			// labelTravelSpeedUnit
			// 
			resources.ApplyResources (this.labelTravelSpeedUnit, "labelTravelSpeedUnit");
			this.labelTravelSpeedUnit.Name = "labelTravelSpeedUnit";
			// 
			// radioButtonSpeedCustom
			// 
			resources.ApplyResources (this.radioButtonSpeedCustom, "radioButtonSpeedCustom");
			this.radioButtonSpeedCustom.Name = "radioButtonSpeedCustom";
			this.radioButtonSpeedCustom.TabStop = true;
			this.radioButtonSpeedCustom.UseVisualStyleBackColor = true;
			this.radioButtonSpeedCustom.CheckedChanged += new System.EventHandler (this.radioButtonSpeedCustom_CheckedChanged);
			// 
			// radioButtonSpeedDefault
			// 
			resources.ApplyResources (this.radioButtonSpeedDefault, "radioButtonSpeedDefault");
			this.radioButtonSpeedDefault.Name = "radioButtonSpeedDefault";
			this.radioButtonSpeedDefault.TabStop = true;
			this.radioButtonSpeedDefault.UseVisualStyleBackColor = true;
			this.radioButtonSpeedDefault.CheckedChanged += new System.EventHandler (this.radioButtonSpeedDefault_CheckedChanged);
			// 
			// label6
			// 
			resources.ApplyResources (this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// label5
			// 
			resources.ApplyResources (this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// comboBoxType
			// 
			this.comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxType.FormattingEnabled = true;
			this.comboBoxType.Items.AddRange (new object[] {
            resources.GetString ("comboBoxType.Items"),
            resources.GetString ("comboBoxType.Items1")});
			resources.ApplyResources (this.comboBoxType, "comboBoxType");
			this.comboBoxType.Name = "comboBoxType";
			this.comboBoxType.SelectedIndexChanged += new System.EventHandler (this.comboBoxType_SelectedIndexChanged);
			// 
			// label3
			// 
			resources.ApplyResources (this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label2
			// 
			resources.ApplyResources (this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources (this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// textBoxName
			// 
			resources.ApplyResources (this.textBoxName, "textBoxName");
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.RegularExpression = ".{0,22}";
			this.textBoxName.Validating += new System.ComponentModel.CancelEventHandler (this.textBoxName_Validating);
			this.textBoxName.Validated += new System.EventHandler (this.textBoxName_Validated);
			// 
			// label4
			// 
			resources.ApplyResources (this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// buttonNew
			// 
			resources.ApplyResources (this.buttonNew, "buttonNew");
			this.buttonNew.Name = "buttonNew";
			this.buttonNew.Click += new System.EventHandler (this.buttonNew_Click);
			// 
			// buttonDelete
			// 
			resources.ApplyResources (this.buttonDelete, "buttonDelete");
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Click += new System.EventHandler (this.buttonDelete_Click);
			// 
			// labelNote
			// 
			resources.ApplyResources (this.labelNote, "labelNote");
			this.labelNote.Name = "labelNote";
			// 
			// NewPiezoFocus
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources (this, "$this");
			this.CancelButton = this.buttonCancel;
			this.ControlBox = false;
			this.Controls.Add (this.labelNote);
			this.Controls.Add (this.buttonDelete);
			this.Controls.Add (this.buttonNew);
			this.Controls.Add (this.listBoxReflectors);
			this.Controls.Add (this.buttonCancel);
			this.Controls.Add (this.buttonOK);
			this.Controls.Add (this.groupBox1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewPiezoFocus";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.groupBox1.ResumeLayout (false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownTravelSpeed)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSettleTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownTravelRange)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownVoltageMax)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownVoltageMin)).EndInit();
			this.ResumeLayout (false);
		}
		#endregion

        /// <summary>
        /// Handles the event that the OK button is pressed.
        /// Stores the configurations inside the xml file.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            // Cursor is the WaitCursor while data are written to the .xml files
            Cursor.Current = Cursors.WaitCursor;

            // Stores the user components including the Piezo Focus entries.
            m_MTBConfiguration.WriteUserComponents(XmlUserComponents.OuterXml);
            // Not restored if WriteUserComponents throws.
            Cursor.Current = Cursors.Default;

			DialogResult	= DialogResult.OK;
			Close();

		}

        /// <summary>
        /// Handles the event that the Cancel button is pressed.
        /// Closes the form.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
			DialogResult	= DialogResult.Cancel;
			Close();
		}

        /// <summary>
        /// Handles the event that a new Piezo Focus is added.
        /// A new node is added to the .xml file with default values.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void buttonNew_Click(object sender, System.EventArgs e)
        {
			// Appends 1, 2, … until the name is unused in the list, e.g. "New PiezoFocus", then
			// "New PiezoFocus1", then "New PiezoFocus2".
			string sName			= MTBConfigResource.GetComponentName("New PiezoFocus");
			string sComponentName	= sName;
			int index				= 1;

			while (listBoxReflectors.FindStringExact(sComponentName)!=-1) 
			{
				sComponentName		= sName + index.ToString(CultureInfo.InvariantCulture);
				index ++;
			}

			XmlDocument XmlNewPiezoFocus	= new XmlDocument();
			XmlNewPiezoFocus.LoadXml("<Node" +
				@" Name='User." + sComponentName + "'" +
				@" Type='UserPiezofocus'" +
				@" UserDefined='true' Version='1.0'><Configuration Parent='ancestor::Devices'" +
                @" CreateSlaveLink='true' OwnPropDevice='true'>" +
				@"<Device Class='MTBCtrlDevice,MTBKernel'" +
				@" Name='User." + sComponentName + "'" +
				@" DisplayName='" + sComponentName + "'" +
				@" External='false' PortType='None' PortNo='1' PortBaudAddr='57600'" +
				@" RTSCTS='false' CanNode='25'>" +
				@"<SimulationMode>false</SimulationMode>" +
				@"<Components>" +
				@"<Component Class='MTBCtrlPiezoFocusInfo,MTBKernel'" +
				@" Name='" + sComponentName + "'" +
				@" DisplayName='" + sComponentName + "'" +
				@" MTBId='MTBPiezoFocus'" +
				@" CANId='00'>" +
				@"<PiezoFocusType>" + TypeObjective + "</PiezoFocusType>" +
				@"<TravelRange>100</TravelRange>" +
				@"<VoltageMin>0.0</VoltageMin>" +
				@"<VoltageMax>10.0</VoltageMax>" +
				@"<SettleTime>20.0</SettleTime>" +
				@"<TravelSpeed>2.0</TravelSpeed>" +
				@"<ControlIn><IOPort><PortKey>Z-Piezo</PortKey></IOPort></ControlIn>" +
				@"</Component>" +
				@"</Components>" +
				@"</Device></Configuration>" +
				@"<Icon>Piezofocus</Icon>" +
				@"<PropertyClass>ZENLELIO.MTB.Config.PropDevicePiezo</PropertyClass></Node>");

			// The node is parsed in its own document, so it must be imported before it can be
			// appended to the user components.
			XmlNode aPiezoFocusNode				= XmlUserComponents.ImportNode(XmlNewPiezoFocus.DocumentElement, true);
			XmlUserComponents["UserComponents"]["Nodes"].AppendChild(aPiezoFocusNode);
			listBoxReflectors.Items.Add(sComponentName);
			// Selecting by text raises SelectedIndexChanged, which loads the new node into the
			// form.
			listBoxReflectors.Text				= sComponentName;

			groupBox1.Enabled					= true;
		}

        /// <summary>
        /// Handles the event that the delete button is pressed.
        /// Removes the selected Piezo Focus from the xml file.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void buttonDelete_Click(object sender, System.EventArgs e)
        {
			// Assumes CurrentPiezoFocusNode is the selected entry and is not null.
			XmlUserComponents["UserComponents"]["Nodes"].RemoveChild(CurrentPiezoFocusNode);
			listBoxReflectors.Items.Remove(listBoxReflectors.SelectedItem);
			if (listBoxReflectors.Items.Count>0) 
			{
				// Reselecting the first entry reloads the form and the current node fields.
				listBoxReflectors.SelectedIndex				= 0;
			}
			else 
			{
				CurrentPiezoFocusNode						= null;
				CurrentPiezoFocusComponent					= null;
				textBoxName.Text							= string.Empty;
				groupBox1.Enabled							= false;
			}
		}

        /// <summary>
        /// Event handling for the selection of a Piezo Focus in the list shown in the configuration form.
        /// Displays information for the selected Piezo Focus.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void listBoxReflectors_SelectedIndexChanged(object sender, System.EventArgs e)
        {
			if (listBoxReflectors.SelectedIndex>=0) 
			{
				//Removes the event handlers.
				comboBoxType.SelectedIndexChanged							-= new EventHandler(comboBoxType_SelectedIndexChanged);
				numericUpDownTravelRange.ValueChanged						-= new EventHandler(numericUpDownTravelRange_ValueChanged);
				numericUpDownVoltageMax.ValueChanged                        -= new EventHandler(numericUpDownVoltageMax_ValueChanged);
				numericUpDownVoltageMin.ValueChanged						-= new EventHandler(numericUpDownVoltageMin_ValueChanged);
				numericUpDownSettleTime.ValueChanged						-= new EventHandler(numericUpDownSettleTime_ValueChanged);
				numericUpDownTravelSpeed.ValueChanged						-= new EventHandler(numericUpDownTravelSpeed_ValueChanged);
				
				radioButtonSpeedCustom.CheckedChanged						-= new EventHandler(radioButtonSpeedCustom_CheckedChanged);
				radioButtonSpeedDefault.CheckedChanged						-= new EventHandler(radioButtonSpeedDefault_CheckedChanged);
				
				//Find the selecte Piezo Focus shown in the list and update the form with parameters from the xml file.
				CurrentPiezoFocusNode										= XmlUserComponents.SelectSingleNode("/UserComponents/Nodes/Node[@Type='UserPiezofocus' and @Name='User." + listBoxReflectors.Text + "']");
				CurrentPiezoFocusComponent									= CurrentPiezoFocusNode.SelectSingleNode(".//Component");
				textBoxName.Text											= listBoxReflectors.Text;
				comboBoxType.SelectedIndex									= (CurrentPiezoFocusComponent["PiezoFocusType"].InnerText == TypeObjective ? 0 : 1);
				// Parsed with the invariant culture because values are always written that way. A
				// value outside a control's range throws when Value is set.
				numericUpDownTravelRange.Value								= decimal.Parse(CurrentPiezoFocusComponent["TravelRange"].InnerText,CultureInfo.InvariantCulture);
				numericUpDownVoltageMin.Value								= decimal.Parse(CurrentPiezoFocusComponent["VoltageMin"].InnerText,CultureInfo.InvariantCulture);
				numericUpDownVoltageMax.Value								= decimal.Parse(CurrentPiezoFocusComponent["VoltageMax"].InnerText,CultureInfo.InvariantCulture);
				numericUpDownSettleTime.Value								= decimal.Parse(CurrentPiezoFocusComponent["SettleTime"].InnerText,CultureInfo.InvariantCulture);
				numericUpDownTravelSpeed.Value								= decimal.Parse(CurrentPiezoFocusComponent["TravelSpeed"].InnerText,CultureInfo.InvariantCulture);
				// Any speed other than the exact default string selects the custom option.
				radioButtonSpeedCustom.Checked								= (CurrentPiezoFocusComponent["TravelSpeed"].InnerText!=DefaultTravelSpeed);
				radioButtonSpeedDefault.Checked								= !radioButtonSpeedCustom.Checked;
				numericUpDownTravelSpeed.Enabled							= radioButtonSpeedCustom.Checked;
				labelTravelSpeedUnit.Enabled									= radioButtonSpeedCustom.Checked;
				
				//Assign the event handlers.
				comboBoxType.SelectedIndexChanged							+= new EventHandler(comboBoxType_SelectedIndexChanged);
				numericUpDownTravelRange.ValueChanged						+= new EventHandler(numericUpDownTravelRange_ValueChanged);
				numericUpDownVoltageMax.ValueChanged						+= new EventHandler(numericUpDownVoltageMax_ValueChanged);
				numericUpDownVoltageMin.ValueChanged						+= new EventHandler(numericUpDownVoltageMin_ValueChanged);
				numericUpDownSettleTime.ValueChanged						+= new EventHandler(numericUpDownSettleTime_ValueChanged);
				numericUpDownTravelSpeed.ValueChanged						+= new EventHandler(numericUpDownTravelSpeed_ValueChanged);
				
				radioButtonSpeedCustom.CheckedChanged						+= new EventHandler(radioButtonSpeedCustom_CheckedChanged);
				radioButtonSpeedDefault.CheckedChanged						+= new EventHandler(radioButtonSpeedDefault_CheckedChanged);

				// A device with this name already in the main configuration means the entry is in
				// use; renaming, deleting and editing are then blocked.
				XmlNode aDeviceNode = m_XmlConfiguration.SelectSingleNode(".//Device[@Name='User." + textBoxName.Text + "']");
				buttonDelete.Enabled										= (aDeviceNode==null);
				textBoxName.Enabled											= (aDeviceNode==null);
				groupBox1.Enabled                                           = (aDeviceNode==null);
			} 
			else 
			{
				buttonDelete.Enabled				= false;
				groupBox1.Enabled					= false;
			}
		}

        /// <summary>
        /// Handles the event that the name of the Piezo Focus is changed in the configuration form.
        /// Updates all the references in the xml file.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void textBoxName_Validated(object sender, System.EventArgs e)
        {
			if (CurrentPiezoFocusNode!=null && listBoxReflectors.SelectedIndex>=0) 
			{
				// Node and device names carry the "User." prefix; the component name and both
				// display names do not. All five must stay consistent, because lookups rely on
				// them.
				CurrentPiezoFocusNode.Attributes["Name"].InnerText										= "User." + textBoxName.Text;
				CurrentPiezoFocusNode["Configuration"]["Device"].Attributes["Name"].InnerText			= "User." + textBoxName.Text;
				CurrentPiezoFocusNode["Configuration"]["Device"].Attributes["DisplayName"].InnerText	= textBoxName.Text;
				CurrentPiezoFocusComponent.Attributes["Name"].InnerText									= textBoxName.Text;
				CurrentPiezoFocusComponent.Attributes["DisplayName"].InnerText							= textBoxName.Text;
				listBoxReflectors.Items[listBoxReflectors.SelectedIndex]								= textBoxName.Text;
			}
		}

        /// <summary>
        /// Handles the event that the name of the Piezo Focus is changed in the configuration form.
        /// Check that the name do not already exists in the xml file.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void textBoxName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
			// Rejects a name already used by any user node, unless it is the current entry's own
			// unchanged name. Requires a selected list item.
			if (XmlUserComponents.SelectNodes("//Node[@Name='User." + textBoxName.Text + "']").Count>0 && listBoxReflectors.Items[listBoxReflectors.SelectedIndex].ToString()!=textBoxName.Text) 
			{
				ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.ComponentNameUsed"), textBoxName.Text)));
				e.Cancel = true;
			}
		}
		
        /// <summary>
        /// Event handling for the Piezo Focus type selection.
        /// The value of the type in the xml file is updated.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void comboBoxType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
			if (CurrentPiezoFocusComponent!=null)
				CurrentPiezoFocusComponent["PiezoFocusType"].InnerText							= (comboBoxType.SelectedIndex==0 ? TypeObjective : TypeStage);
		}

        /// <summary>
        /// Event handling for the travel range setting.
        /// The value in the xml file is updated.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void numericUpDownTravelRange_ValueChanged(object sender, System.EventArgs e)
        {
			if (CurrentPiezoFocusComponent!=null)
				CurrentPiezoFocusComponent["TravelRange"].InnerText								= ((int)numericUpDownTravelRange.Value).ToString(CultureInfo.InvariantCulture);
		}

        /// <summary>
        /// Event handling for the minimum voltage configuration.
        /// The value in the xml file is updated.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void numericUpDownVoltageMin_ValueChanged(object sender, System.EventArgs e)
        {
			if (CurrentPiezoFocusComponent!=null)
				CurrentPiezoFocusComponent["VoltageMin"].InnerText								= numericUpDownVoltageMin.Value.ToString(CultureInfo.InvariantCulture);
		}

        /// <summary>
        /// Event handling for the maximum voltage configuration.
        /// The value in the xml file is updated.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void numericUpDownVoltageMax_ValueChanged(object sender, System.EventArgs e)
        {
			if (CurrentPiezoFocusComponent!=null)
                CurrentPiezoFocusComponent["VoltageMax"].InnerText = numericUpDownVoltageMax.Value.ToString(CultureInfo.InvariantCulture);
		}


        /// <summary>
        /// Event handling for the settle time configuration.
        /// The value in the xml file is updated.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void numericUpDownSettleTime_ValueChanged(object sender, System.EventArgs e)
        {
			if (CurrentPiezoFocusComponent!=null)
                CurrentPiezoFocusComponent["SettleTime"].InnerText = ((int)numericUpDownSettleTime.Value).ToString(CultureInfo.InvariantCulture);
		}

        /// <summary>
        /// Handles the event that the user changes the speed settings to the default value.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void radioButtonSpeedDefault_CheckedChanged(object sender, System.EventArgs e)
        {
			// Both radio handlers fire on a switch; this one overwrites the stored speed with the
			// default text.
			numericUpDownTravelSpeed.Enabled = false;
			labelTravelSpeedUnit.Enabled = false;
			
			if (CurrentPiezoFocusComponent!=null)
				CurrentPiezoFocusComponent["TravelSpeed"].InnerText			= DefaultTravelSpeed;
		}

        /// <summary>
        /// Handles the event that the user changes the speed settings to a custom value.
        /// The value in the xml file is updated.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void radioButtonSpeedCustom_CheckedChanged(object sender, System.EventArgs e)
        {
			numericUpDownTravelSpeed.Enabled	= true;
			labelTravelSpeedUnit.Enabled			= true;
			
			if (CurrentPiezoFocusComponent!=null)
				CurrentPiezoFocusComponent["TravelSpeed"].InnerText	= numericUpDownTravelSpeed.Value.ToString(CultureInfo.InvariantCulture);
		}

        /// <summary>
        /// Handles the event that the user changes the speed settings.
        /// The value in the xml file is updated.
        /// </summary>
        /// <param name="sender">The object which is calling the method.</param>
        /// <param name="e">Arguments for the event.</param>
        private void numericUpDownTravelSpeed_ValueChanged(object sender, System.EventArgs e)
        {
			// Fires only while custom is selected, since the spinner is disabled otherwise.
			if (CurrentPiezoFocusComponent!=null)
                CurrentPiezoFocusComponent["TravelSpeed"].InnerText = numericUpDownTravelSpeed.Value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
