/*
 * Edits user-defined filter components stored as XML, showing each entry as two tables of up to
 * six Low/High ranges. The constructor copies the user components into a private document, and the
 * filter-type combo builds the type object that supplies tags, headlines, the type string and the
 * markup for new entries. When the selected list entry changes, the rows of the entry being left
 * are written into its node, the grid is cleared, and the new node's areas are loaded.
 * CurrentReflector and CurrentReflectorElement point at the entry being edited and are shared by
 * every handler. OK saves the visible entry and writes the whole document back. An entry whose
 * name appears in the instrument configuration is shown read-only.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Summary description for NewSpectralInfluencer.
	/// </summary>
	public class NewSpectralInfluencer : System.Windows.Forms.Form
	{
		/// <summary>
		/// Sentinel for an open upper limit. It is written as High when the open-ended check box is
		/// set, and any stored High at or above it is read back as open-ended. The High boxes
		/// accept at most three digits, so a typed value can never reach it.
		/// </summary>
		private const string infinity = "4095";
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ListBox listBoxReflectors;
		private ZENLELIO.MTB.Config.RegularExpressionTextbox textBoxName;
		private System.Windows.Forms.Button buttonNew;
		private System.Windows.Forms.Button buttonDelete;
		/// <summary>
		/// Supplies the user-component XML in the constructor and receives the edited document on
		/// OK.
		/// </summary>
		private ZENLELIO.MTB.Api.IMTBConfiguration m_MTBConfiguration;
		/// <summary>
		/// Working copy that all edits change; every node handled by this form belongs to this
		/// document.
		/// </summary>
		private System.Xml.XmlDocument XmlUserComponents;
		/// <summary>
		/// The Node of the list entry being edited, or null when none is selected; null tells the
		/// selection handler and OK that there is nothing to save.
		/// </summary>
		private System.Xml.XmlNode CurrentReflector;
		/// <summary>
		/// The Configuration/Element child of CurrentReflector, which carries the element's Name
		/// and DisplayName and holds the area children.
		/// </summary>
		private System.Xml.XmlNode CurrentReflectorElement;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox comboBoxFilterType;
		private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label7;
        /// <summary>
        /// The twelve rows follow one pattern: T1 or T2 names the table, Low and High are the
        /// bounds, oo is the open-ended check box, and the digit is the row from 1 to 6.
        /// </summary>
        private System.Windows.Forms.CheckBox T1oo1;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T1High1;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T1Low1;
        private System.Windows.Forms.Label lblEmm1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label labelTable1Header;
        private System.Windows.Forms.Label label2;
		/// <summary>
		/// Instrument configuration, used only to decide whether an entry is locked because its
		/// name is in use there.
		/// </summary>
		private System.Xml.XmlDocument m_XmlConfiguration;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.CheckBox T2oo6;
        private System.Windows.Forms.CheckBox T2oo5;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T2High6;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T2Low6;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T2High5;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T2Low5;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.CheckBox T2oo4;
        private System.Windows.Forms.CheckBox T2oo3;
        private System.Windows.Forms.CheckBox T2oo2;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T2High4;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T2Low4;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T2High3;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T2Low3;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T2High2;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T2Low2;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.CheckBox T2oo1;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T2High1;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T2Low1;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.Label labelTable2Header;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.CheckBox T1oo6;
        private System.Windows.Forms.CheckBox T1oo5;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T1High6;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T1Low6;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T1High5;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T1Low5;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.CheckBox T1oo4;
        private System.Windows.Forms.CheckBox T1oo3;
        private System.Windows.Forms.CheckBox T1oo2;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T1High4;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T1Low4;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T1High3;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T1Low3;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T1High2;
        private ZENLELIO.MTB.Config.RegularExpressionTextbox T1Low2;
        private System.Windows.Forms.Label lblEmm4;
        private System.Windows.Forms.Label lblEmm3;
        private System.Windows.Forms.Label lblEmm2;
        private System.Windows.Forms.Label labelNote;
        /// <summary>
        /// Null until the combo index is set in the constructor; every handler that builds XPath or
        /// markup reads it.
        /// </summary>
        ISpectralinfluencer m_CurrentFilterType;

        /// <summary>
        /// Both arguments are dereferenced during construction, so neither may be null.
        /// </summary>
        public NewSpectralInfluencer(ZENLELIO.MTB.Api.IMTBConfiguration MTBConfiguration, XmlDocument XmlConfiguration)
		{
            m_XmlConfiguration = XmlConfiguration;
			this.m_MTBConfiguration = MTBConfiguration;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The user components are held as a private copy. Changes reach the store only when OK
			// is pressed; Cancel discards them.
			XmlUserComponents = new XmlDocument();
			// A string that is not well-formed XML makes LoadXml throw, and the form is not
			// created.
			XmlUserComponents.LoadXml(MTBConfiguration.ReadUserComponents());
			// Setting the index fires the type handler, which creates the filter type and fills
			// the list. This must come after InitializeComponent and after the document is loaded.
			comboBoxFilterType.SelectedIndex = 0;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// No component container is held here, so only the base disposal runs.
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewSpectralInfluencer));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.listBoxReflectors = new System.Windows.Forms.ListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.T2oo6 = new System.Windows.Forms.CheckBox();
            this.T2oo5 = new System.Windows.Forms.CheckBox();
            this.T2High6 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T2Low6 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T2High5 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T2Low5 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.T2oo4 = new System.Windows.Forms.CheckBox();
            this.T2oo3 = new System.Windows.Forms.CheckBox();
            this.T2oo2 = new System.Windows.Forms.CheckBox();
            this.T2High4 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T2Low4 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T2High3 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T2Low3 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T2High2 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T2Low2 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.label21 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.T2oo1 = new System.Windows.Forms.CheckBox();
            this.T2High1 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T2Low1 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.label25 = new System.Windows.Forms.Label();
            this.label26 = new System.Windows.Forms.Label();
            this.labelTable2Header = new System.Windows.Forms.Label();
            this.label28 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.T1oo6 = new System.Windows.Forms.CheckBox();
            this.T1oo5 = new System.Windows.Forms.CheckBox();
            this.T1High6 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T1Low6 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T1High5 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T1Low5 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.T1oo4 = new System.Windows.Forms.CheckBox();
            this.T1oo3 = new System.Windows.Forms.CheckBox();
            this.T1oo2 = new System.Windows.Forms.CheckBox();
            this.T1High4 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T1Low4 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T1High3 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T1Low3 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T1High2 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T1Low2 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.lblEmm4 = new System.Windows.Forms.Label();
            this.lblEmm3 = new System.Windows.Forms.Label();
            this.lblEmm2 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.T1oo1 = new System.Windows.Forms.CheckBox();
            this.T1High1 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.T1Low1 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
            this.lblEmm1 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.labelTable1Header = new System.Windows.Forms.Label();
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
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Controls.Add(this.label15);
            this.groupBox1.Controls.Add(this.T2oo6);
            this.groupBox1.Controls.Add(this.T2oo5);
            this.groupBox1.Controls.Add(this.T2High6);
            this.groupBox1.Controls.Add(this.T2Low6);
            this.groupBox1.Controls.Add(this.T2High5);
            this.groupBox1.Controls.Add(this.T2Low5);
            this.groupBox1.Controls.Add(this.label16);
            this.groupBox1.Controls.Add(this.label17);
            this.groupBox1.Controls.Add(this.label18);
            this.groupBox1.Controls.Add(this.label19);
            this.groupBox1.Controls.Add(this.label20);
            this.groupBox1.Controls.Add(this.T2oo4);
            this.groupBox1.Controls.Add(this.T2oo3);
            this.groupBox1.Controls.Add(this.T2oo2);
            this.groupBox1.Controls.Add(this.T2High4);
            this.groupBox1.Controls.Add(this.T2Low4);
            this.groupBox1.Controls.Add(this.T2High3);
            this.groupBox1.Controls.Add(this.T2Low3);
            this.groupBox1.Controls.Add(this.T2High2);
            this.groupBox1.Controls.Add(this.T2Low2);
            this.groupBox1.Controls.Add(this.label21);
            this.groupBox1.Controls.Add(this.label22);
            this.groupBox1.Controls.Add(this.label23);
            this.groupBox1.Controls.Add(this.label24);
            this.groupBox1.Controls.Add(this.T2oo1);
            this.groupBox1.Controls.Add(this.T2High1);
            this.groupBox1.Controls.Add(this.T2Low1);
            this.groupBox1.Controls.Add(this.label25);
            this.groupBox1.Controls.Add(this.label26);
            this.groupBox1.Controls.Add(this.labelTable2Header);
            this.groupBox1.Controls.Add(this.label28);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.T1oo6);
            this.groupBox1.Controls.Add(this.T1oo5);
            this.groupBox1.Controls.Add(this.T1High6);
            this.groupBox1.Controls.Add(this.T1Low6);
            this.groupBox1.Controls.Add(this.T1High5);
            this.groupBox1.Controls.Add(this.T1Low5);
            this.groupBox1.Controls.Add(this.label12);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.T1oo4);
            this.groupBox1.Controls.Add(this.T1oo3);
            this.groupBox1.Controls.Add(this.T1oo2);
            this.groupBox1.Controls.Add(this.T1High4);
            this.groupBox1.Controls.Add(this.T1Low4);
            this.groupBox1.Controls.Add(this.T1High3);
            this.groupBox1.Controls.Add(this.T1Low3);
            this.groupBox1.Controls.Add(this.T1High2);
            this.groupBox1.Controls.Add(this.T1Low2);
            this.groupBox1.Controls.Add(this.lblEmm4);
            this.groupBox1.Controls.Add(this.lblEmm3);
            this.groupBox1.Controls.Add(this.lblEmm2);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.T1oo1);
            this.groupBox1.Controls.Add(this.T1High1);
            this.groupBox1.Controls.Add(this.T1Low1);
            this.groupBox1.Controls.Add(this.lblEmm1);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.labelTable1Header);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.textBoxName);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // T2oo6
            // 
            resources.ApplyResources(this.T2oo6, "T2oo6");
            this.T2oo6.Name = "T2oo6";
            this.T2oo6.CheckedChanged += new System.EventHandler(this.T2oo6_CheckedChanged);
            // 
            // T2oo5
            // 
            resources.ApplyResources(this.T2oo5, "T2oo5");
            this.T2oo5.Name = "T2oo5";
            this.T2oo5.CheckedChanged += new System.EventHandler(this.T2oo5_CheckedChanged);
            // 
            // T2High6
            // 
            resources.ApplyResources(this.T2High6, "T2High6");
            this.T2High6.Name = "T2High6";
            this.T2High6.RegularExpression = "[0-9]{0,3}";
            // 
            // T2Low6
            // 
            resources.ApplyResources(this.T2Low6, "T2Low6");
            this.T2Low6.Name = "T2Low6";
            this.T2Low6.RegularExpression = "[0-9]{0,3}";
            // 
            // T2High5
            // 
            resources.ApplyResources(this.T2High5, "T2High5");
            this.T2High5.Name = "T2High5";
            this.T2High5.RegularExpression = "[0-9]{0,3}";
            // 
            // T2Low5
            // 
            resources.ApplyResources(this.T2Low5, "T2Low5");
            this.T2Low5.Name = "T2Low5";
            this.T2Low5.RegularExpression = "[0-9]{0,3}";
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
            resources.ApplyResources(this.label18, "label18");
            this.label18.Name = "label18";
            // 
            // label19
            // 
            resources.ApplyResources(this.label19, "label19");
            this.label19.Name = "label19";
            // 
            // label20
            // 
            resources.ApplyResources(this.label20, "label20");
            this.label20.Name = "label20";
            // 
            // T2oo4
            // 
            resources.ApplyResources(this.T2oo4, "T2oo4");
            this.T2oo4.Name = "T2oo4";
            this.T2oo4.CheckedChanged += new System.EventHandler(this.T2oo4_CheckedChanged);
            // 
            // T2oo3
            // 
            resources.ApplyResources(this.T2oo3, "T2oo3");
            this.T2oo3.Name = "T2oo3";
            this.T2oo3.CheckedChanged += new System.EventHandler(this.T2oo3_CheckedChanged);
            // 
            // T2oo2
            // 
            resources.ApplyResources(this.T2oo2, "T2oo2");
            this.T2oo2.Name = "T2oo2";
            this.T2oo2.CheckedChanged += new System.EventHandler(this.T2oo2_CheckedChanged);
            // 
            // T2High4
            // 
            resources.ApplyResources(this.T2High4, "T2High4");
            this.T2High4.Name = "T2High4";
            this.T2High4.RegularExpression = "[0-9]{0,3}";
            // 
            // T2Low4
            // 
            resources.ApplyResources(this.T2Low4, "T2Low4");
            this.T2Low4.Name = "T2Low4";
            this.T2Low4.RegularExpression = "[0-9]{0,3}";
            // 
            // T2High3
            // 
            resources.ApplyResources(this.T2High3, "T2High3");
            this.T2High3.Name = "T2High3";
            this.T2High3.RegularExpression = "[0-9]{0,3}";
            // 
            // T2Low3
            // 
            resources.ApplyResources(this.T2Low3, "T2Low3");
            this.T2Low3.Name = "T2Low3";
            this.T2Low3.RegularExpression = "[0-9]{0,3}";
            // 
            // T2High2
            // 
            resources.ApplyResources(this.T2High2, "T2High2");
            this.T2High2.Name = "T2High2";
            this.T2High2.RegularExpression = "[0-9]{0,3}";
            // 
            // T2Low2
            // 
            resources.ApplyResources(this.T2Low2, "T2Low2");
            this.T2Low2.Name = "T2Low2";
            this.T2Low2.RegularExpression = "[0-9]{0,3}";
            // 
            // label21
            // 
            this.label21.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.label21, "label21");
            this.label21.Name = "label21";
            // 
            // label22
            // 
            this.label22.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.label22, "label22");
            this.label22.Name = "label22";
            // 
            // label23
            // 
            this.label23.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.label23, "label23");
            this.label23.Name = "label23";
            // 
            // label24
            // 
            resources.ApplyResources(this.label24, "label24");
            this.label24.Name = "label24";
            // 
            // T2oo1
            // 
            resources.ApplyResources(this.T2oo1, "T2oo1");
            this.T2oo1.Name = "T2oo1";
            this.T2oo1.CheckedChanged += new System.EventHandler(this.T2oo1_CheckedChanged);
            // 
            // T2High1
            // 
            resources.ApplyResources(this.T2High1, "T2High1");
            this.T2High1.Name = "T2High1";
            this.T2High1.RegularExpression = "[0-9]{0,3}";
            // 
            // T2Low1
            // 
            resources.ApplyResources(this.T2Low1, "T2Low1");
            this.T2Low1.Name = "T2Low1";
            this.T2Low1.RegularExpression = "[0-9]{0,3}";
            // 
            // label25
            // 
            this.label25.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.label25, "label25");
            this.label25.Name = "label25";
            // 
            // label26
            // 
            resources.ApplyResources(this.label26, "label26");
            this.label26.Name = "label26";
            // 
            // labelTable2Header
            // 
            resources.ApplyResources(this.labelTable2Header, "labelTable2Header");
            this.labelTable2Header.Name = "labelTable2Header";
            // 
            // label28
            // 
            this.label28.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.label28, "label28");
            this.label28.Name = "label28";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // T1oo6
            // 
            resources.ApplyResources(this.T1oo6, "T1oo6");
            this.T1oo6.Name = "T1oo6";
            this.T1oo6.CheckedChanged += new System.EventHandler(this.T1oo6_CheckedChanged);
            // 
            // T1oo5
            // 
            resources.ApplyResources(this.T1oo5, "T1oo5");
            this.T1oo5.Name = "T1oo5";
            this.T1oo5.CheckedChanged += new System.EventHandler(this.T1oo5_CheckedChanged);
            // 
            // T1High6
            // 
            resources.ApplyResources(this.T1High6, "T1High6");
            this.T1High6.Name = "T1High6";
            this.T1High6.RegularExpression = "[0-9]{0,3}";
            // 
            // T1Low6
            // 
            resources.ApplyResources(this.T1Low6, "T1Low6");
            this.T1Low6.Name = "T1Low6";
            this.T1Low6.RegularExpression = "[0-9]{0,3}";
            // 
            // T1High5
            // 
            resources.ApplyResources(this.T1High5, "T1High5");
            this.T1High5.Name = "T1High5";
            this.T1High5.RegularExpression = "[0-9]{0,3}";
            // 
            // T1Low5
            // 
            resources.ApplyResources(this.T1Low5, "T1Low5");
            this.T1Low5.Name = "T1Low5";
            this.T1Low5.RegularExpression = "[0-9]{0,3}";
            // 
            // label12
            // 
            this.label12.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // label13
            // 
            this.label13.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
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
            // T1oo4
            // 
            resources.ApplyResources(this.T1oo4, "T1oo4");
            this.T1oo4.Name = "T1oo4";
            this.T1oo4.CheckedChanged += new System.EventHandler(this.T1oo4_CheckedChanged);
            // 
            // T1oo3
            // 
            resources.ApplyResources(this.T1oo3, "T1oo3");
            this.T1oo3.Name = "T1oo3";
            this.T1oo3.CheckedChanged += new System.EventHandler(this.T1oo3_CheckedChanged);
            // 
            // T1oo2
            // 
            resources.ApplyResources(this.T1oo2, "T1oo2");
            this.T1oo2.Name = "T1oo2";
            this.T1oo2.CheckedChanged += new System.EventHandler(this.T1oo2_CheckedChanged);
            // 
            // T1High4
            // 
            resources.ApplyResources(this.T1High4, "T1High4");
            this.T1High4.Name = "T1High4";
            this.T1High4.RegularExpression = "[0-9]{0,3}";
            // 
            // T1Low4
            // 
            resources.ApplyResources(this.T1Low4, "T1Low4");
            this.T1Low4.Name = "T1Low4";
            this.T1Low4.RegularExpression = "[0-9]{0,3}";
            // 
            // T1High3
            // 
            resources.ApplyResources(this.T1High3, "T1High3");
            this.T1High3.Name = "T1High3";
            this.T1High3.RegularExpression = "[0-9]{0,3}";
            // 
            // T1Low3
            // 
            resources.ApplyResources(this.T1Low3, "T1Low3");
            this.T1Low3.Name = "T1Low3";
            this.T1Low3.RegularExpression = "[0-9]{0,3}";
            // 
            // T1High2
            // 
            resources.ApplyResources(this.T1High2, "T1High2");
            this.T1High2.Name = "T1High2";
            this.T1High2.RegularExpression = "[0-9]{0,3}";
            // 
            // T1Low2
            // 
            resources.ApplyResources(this.T1Low2, "T1Low2");
            this.T1Low2.Name = "T1Low2";
            this.T1Low2.RegularExpression = "[0-9]{0,3}";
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
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // T1oo1
            // 
            resources.ApplyResources(this.T1oo1, "T1oo1");
            this.T1oo1.Name = "T1oo1";
            this.T1oo1.CheckedChanged += new System.EventHandler(this.T1oo1_CheckedChanged);
            // 
            // T1High1
            // 
            resources.ApplyResources(this.T1High1, "T1High1");
            this.T1High1.Name = "T1High1";
            this.T1High1.RegularExpression = "[0-9]{0,3}";
            // 
            // T1Low1
            // 
            resources.ApplyResources(this.T1Low1, "T1Low1");
            this.T1Low1.Name = "T1Low1";
            this.T1Low1.RegularExpression = "[0-9]{0,3}";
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
            // labelTable1Header
            // 
            resources.ApplyResources(this.labelTable1Header, "labelTable1Header");
            this.labelTable1Header.Name = "labelTable1Header";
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
            resources.GetString("comboBoxFilterType.Items")});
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
            // NewSpectralInfluencer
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
            this.Name = "NewSpectralInfluencer";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Runs for the button and for Enter, since this button is the form's AcceptButton.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;

			// The entry still on screen is saved before writing, because saving otherwise happens
			// only on a selection change. The whole user-component document is written back, not
			// just the entries that changed.
			if (CurrentReflector != null)
			{
				SaveValues(CurrentReflector);
			}

			// OuterXml serializes the full working copy, including entries of every type and those
			// added or deleted in this session.
			m_MTBConfiguration.WriteUserComponents(XmlUserComponents.OuterXml);
			Cursor.Current = Cursors.Default;
			// Setting DialogResult before Close lets the caller of ShowDialog see OK.
			this.DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Also reached by Escape, since the button is the form's CancelButton; the working copy is
		/// simply dropped.
		/// </summary>
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			Close();
		}

		private void buttonNew_Click(object sender, System.EventArgs e)
		{
			// The base name comes from the resources, so it follows the UI language.
			string baseName = MTBConfigResource.GetResString("New Beamsplitter");
			string newName = baseName;
			int nameIndex = 1;

			// Suffixes are appended until the name is unused. Example: if the base name and
			// base+"1" exist, the new entry takes base+"2".
			while (listBoxReflectors.FindStringExact(newName) != -1)
			{
				newName = baseName + nameIndex;
				nameIndex++;
			}

			XmlDocument xmlDoc = new XmlDocument();
			// The selection handler finds the node by Type and by Name equal to "User." plus the
			// list text, and fills the list from the element's DisplayName, so the markup returned
			// here has to carry matching values for the new entry to be found.
			xmlDoc.LoadXml(m_CurrentFilterType.GetNewFilter(newName));

			XmlNode newNode = XmlUserComponents.ImportNode(xmlDoc.DocumentElement, true);
			// The node is imported into the user-component document first, because a node from
			// another XmlDocument cannot be appended directly.
			XmlUserComponents["UserComponents"]["Nodes"].AppendChild(newNode);

			listBoxReflectors.Items.Add(newName);
			// Setting Text selects the new item, which fires the selection handler. That handler
			// saves the previous entry and loads this one.
			listBoxReflectors.Text = newName;

			groupBox1.Enabled = true;
		}

		private void buttonDelete_Click(object sender, System.EventArgs e)
		{
			// Nothing is done when no entry is selected. Afterwards the first remaining entry is selected,
			// or the editor is emptied and disabled when none remain.
			if (CurrentReflector == null)
				return;
			// CurrentReflector was found by the path /UserComponents/Nodes/Node, so it is a direct
			// child of Nodes and can be removed from there.
			XmlUserComponents["UserComponents"]["Nodes"].RemoveChild(CurrentReflector);
			listBoxReflectors.Items.Remove(listBoxReflectors.SelectedItem);

			// Setting index 0 runs the selection handler, which loads the first remaining entry.
			if (listBoxReflectors.Items.Count > 0)
				listBoxReflectors.SelectedIndex = 0;
			else
			{
				// With no selection left, the current references are dropped so later saves do not
				// write to a node that has been removed.
				CurrentReflector = null;
				CurrentReflectorElement = null;
				textBoxName.Text = string.Empty;
				groupBox1.Enabled = false;
			}
		}

		private void listBoxReflectors_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The edits of the entry being left are written back to the XML before the form is
			// cleared. Reversing these steps would save empty rows over that entry.
			if (CurrentReflector != null)
			{
				SaveValues(CurrentReflector);
			}

			ClearAllAreaSettings();

			if (listBoxReflectors.SelectedIndex >= 0)
			{
				// The lookup uses the list text with the "User." prefix, so a list entry must
				// always match a Name attribute. The rename handler keeps these two in step.
				CurrentReflector = XmlUserComponents.SelectSingleNode("/UserComponents/Nodes/Node[@Type='" +
					m_CurrentFilterType.GetMTBType() + "' and @Name='User." + listBoxReflectors.Text + "']");
				// Name and DisplayName are changed on this element as well as on the node when the
				// entry is renamed.
				CurrentReflectorElement = CurrentReflector.SelectSingleNode("Configuration/Element");
	
				LoadValues(CurrentReflector);

				textBoxName.Text = listBoxReflectors.Text;
				// If the name is found in the instrument configuration passed in, the entry cannot
				// be deleted or edited. Only unmatched entries are editable.
				XmlNode xmlTempNode = m_XmlConfiguration.SelectSingleNode(".//Element[@Name='User." + textBoxName.Text + "']");
				// The search covers Element nodes at any depth of the instrument configuration; a
				// single match locks the entry.
				buttonDelete.Enabled = (xmlTempNode == null);
				groupBox1.Enabled = (xmlTempNode == null);
			}
			else
			{
				buttonDelete.Enabled = false;
				groupBox1.Enabled = false;
			}
		}

		/// <summary>
		/// Runs only when Validating did not cancel, that is, after focus left the name box with a
		/// name no other node uses.
		/// </summary>
		private void textBoxName_Validated(object sender, System.EventArgs e)
		{
			if (CurrentReflector != null && listBoxReflectors.SelectedIndex >= 0)
			{
				// The name is kept in four places (node and element, each with Name and
				// DisplayName), and all of them must change together. The node's DisplayName is
				// optional; the element's is assumed present.
				CurrentReflector.Attributes["Name"].InnerText = "User." + textBoxName.Text;
				if (CurrentReflector.Attributes["DisplayName"] != null)
				{
					CurrentReflector.Attributes["DisplayName"].InnerText = textBoxName.Text;
				}
				CurrentReflectorElement.Attributes["Name"].InnerText = "User." + textBoxName.Text;
				CurrentReflectorElement.Attributes["DisplayName"].InnerText = textBoxName.Text;

				// The handler is detached while the item text is replaced. Otherwise the
				// reselection would save and reload the entry in the middle of the rename.
				listBoxReflectors.SelectedIndexChanged -= new EventHandler(listBoxReflectors_SelectedIndexChanged);
				// Replacing the item text keeps the list equal to the node's Name without the
				// prefix, which later lookups by list text rely on.
				listBoxReflectors.Items[listBoxReflectors.SelectedIndex] = textBoxName.Text;
				listBoxReflectors.SelectedIndexChanged += new EventHandler(listBoxReflectors_SelectedIndexChanged);
			}
		}

		/// <summary>
		/// Example: renaming entry A to B while a node named User.B exists gives a count of 1 and A
		/// differs from B, so the rename is refused; typing A again gives a count of 1 but equal
		/// texts, so it passes. The search covers nodes of all types.
		/// </summary>
		private void textBoxName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A rename is refused if another node already uses the name. Keeping the entry's
			// current name is allowed, since it matches its own node.
			if (XmlUserComponents.SelectNodes("//Node[@Name='User." + textBoxName.Text + "']").Count > 0 &&
				listBoxReflectors.Items[listBoxReflectors.SelectedIndex].ToString() != textBoxName.Text)
			{
				ErrorMessageBox.Show(new Exception(String.Format(CultureInfo.InvariantCulture,
					MTBConfigResource.GetResString("Exception.ComponentNameUsed"), textBoxName.Text)));
				// Cancelling keeps focus in the name box, so Validated does not run and the nodes
				// keep their old name.
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Unchecking the box fires its CheckedChanged handler, which shows the High box again.
		/// </summary>
		private void ClearAreaSettings(RegularExpressionTextbox Lo, RegularExpressionTextbox Hi, CheckBox LongPass)
		{
			Lo.Text = string.Empty;
			Hi.Text = string.Empty;
			LongPass.Checked = false;
		}

		/// <summary>
		/// Runs before every load, so rows beyond the number of stored areas stay empty rather than
		/// keeping the previous entry's values.
		/// </summary>
		private void ClearAllAreaSettings()
		{
			ClearAreaSettings(T1Low1, T1High1, T1oo1);
			ClearAreaSettings(T1Low2, T1High2, T1oo2);
			ClearAreaSettings(T1Low3, T1High3, T1oo3);
			ClearAreaSettings(T1Low4, T1High4, T1oo4);
			ClearAreaSettings(T1Low5, T1High5, T1oo5);
			ClearAreaSettings(T1Low6, T1High6, T1oo6);
			ClearAreaSettings(T2Low1, T2High1, T2oo1);
			ClearAreaSettings(T2Low2, T2High2, T2oo2);
			ClearAreaSettings(T2Low3, T2High3, T2oo3);
			ClearAreaSettings(T2Low4, T2High4, T2oo4);
			ClearAreaSettings(T2Low5, T2High5, T2oo5);
			ClearAreaSettings(T2Low6, T2High6, T2oo6);
		}

		/// <summary>
		/// Each area must carry both Low and High attributes, and High must be empty or digits for
		/// int.Parse to succeed. The check box is not unchecked here; the caller clears the rows
		/// first.
		/// </summary>
		private void ReadAreaSettings(XmlNode area, RegularExpressionTextbox Lo,
			RegularExpressionTextbox Hi, CheckBox LongPass)
		{
			Lo.Text = area.Attributes["Low"].InnerText;
			Hi.Text = area.Attributes["High"].InnerText;

			// A stored High at or above the sentinel is shown as an open-ended range: the check
			// box is set and the High box is emptied, so the sentinel never appears as a number.
			// Example: High='4095' loads as an empty High box with the check box ticked.
			if ( Hi.Text.Length>0 &&
				(int.Parse(Hi.Text, CultureInfo.InvariantCulture) >= int.Parse(infinity, CultureInfo.InvariantCulture)))		// infinity
			{
				// Setting the check box fires its handler, which hides the High box.
				LongPass.Checked = true;
				Hi.Text = string.Empty;
			}
		}

		/// <summary>
		/// Examples: Low 400 and High 700 unchecked give High='700'; Low 400 with the box checked
		/// gives High='4095' whatever the hidden High box holds; Low empty writes nothing.
		/// </summary>
		private void WriteAreaSettings(XmlNode node, string tag, RegularExpressionTextbox Low,
			RegularExpressionTextbox High, CheckBox oo)
		{
			// A row is saved only if it has a Low and either a High or the open-ended flag. A
			// half-filled row is dropped silently on save, and because the areas were cleared
			// first, it is lost.
			if (Low.Text == string.Empty || (High.Text == string.Empty && oo.Checked == false))
				return;

			// create new nodes
			XmlDocument xmlDoc = new XmlDocument();
			// The markup is built by string concatenation. This holds together only because both
			// boxes accept digits alone; Efficiency is always written as -1.
			xmlDoc.LoadXml("<" + tag + " Low='" + Low.Text +
				"' High='" + ((oo.Checked) ? infinity : High.Text) + "' Efficiency='-1'/>");

			// The parsed node belongs to a temporary document, so it is imported into the entry's
			// own document before it is appended.
			XmlNode newNode = node.OwnerDocument.ImportNode(xmlDoc.DocumentElement, true);

			// append new node to configuration
			node["Configuration"]["Element"].AppendChild(newNode);
		}

		/// <summary>
		/// Areas are looked up under CurrentReflector but removed from the Element of the node
		/// passed in, so both must be the same node, as they are at every call here.
		/// </summary>
		private void ClearXMLAreas(XmlNode node)
		{
			//delete all elements
			foreach (XmlNode area in CurrentReflector.SelectNodes("Configuration/Element/" + m_CurrentFilterType.Table1Tag))
			{
				node["Configuration"]["Element"].RemoveChild(area);
			}

			foreach (XmlNode area in CurrentReflector.SelectNodes("Configuration/Element/" + m_CurrentFilterType.Table2Tag))
			{
				node["Configuration"]["Element"].RemoveChild(area);
			}
		}

		/// <summary>
		/// Fills the rows from the stored areas in document order. Only the first six of each table
		/// are shown; any beyond six are not shown here and are removed by the next save.
		/// </summary>
		private void LoadValues(XmlNode node)
		{
			// The Table1 and Table2 tags come from the current filter type, so the same Element
			// can hold both kinds of area side by side.
			XmlNodeList nodes = node.SelectNodes("Configuration/Element/" + m_CurrentFilterType.Table1Tag);

            if (nodes.Count > 0)
            {
                ReadAreaSettings(nodes[0], T1Low1, T1High1, T1oo1);
            }

			if (nodes.Count > 1)
			{
                ReadAreaSettings(nodes[1], T1Low2, T1High2, T1oo2);
            }

			if (nodes.Count > 2)
			{
                ReadAreaSettings(nodes[2], T1Low3, T1High3, T1oo3);
            }

			if (nodes.Count > 3)
			{
                ReadAreaSettings(nodes[3], T1Low4, T1High4, T1oo4);
            }

			if (nodes.Count > 4)
			{
                ReadAreaSettings(nodes[4], T1Low5, T1High5, T1oo5);
            }

			if (nodes.Count > 5)
			{
                ReadAreaSettings(nodes[5], T1Low6, T1High6, T1oo6);
            }

			// The second table is counted on its own; one table may have six areas while the other
			// has none.
			XmlNodeList nodes2 = node.SelectNodes("Configuration/Element/" + m_CurrentFilterType.Table2Tag);

			if (nodes2.Count > 0)
			{
                ReadAreaSettings(nodes2[0], T2Low1, T2High1, T2oo1);
            }

			if (nodes2.Count > 1)
			{
                ReadAreaSettings(nodes2[1], T2Low2, T2High2, T2oo2);
            }

			if (nodes2.Count > 2)
			{
                ReadAreaSettings(nodes2[2], T2Low3, T2High3, T2oo3);
            }

			if (nodes2.Count > 3)
			{
                ReadAreaSettings(nodes2[3], T2Low4, T2High4, T2oo4);
            }

			if (nodes2.Count > 4)
			{
                ReadAreaSettings(nodes2[4], T2Low5, T2High5, T2oo5);
            }

			if (nodes2.Count > 5)
			{
                ReadAreaSettings(nodes2[5], T2Low6, T2High6, T2oo6);
            }
		}

		/// <summary>
		/// Called with CurrentReflector before the selection changes and on OK; the rows on screen
		/// must still belong to that node.
		/// </summary>
		private void SaveValues(XmlNode node)
		{
			// Every existing area of both tables is removed before the rows are rewritten, so
			// saving replaces the list rather than merging into it. The six rows are rewritten in
			// order, with empty rows skipped, which keeps stored areas compact and in row order.
			ClearXMLAreas(node);

            WriteAreaSettings(node, m_CurrentFilterType.Table1Tag, T1Low1, T1High1, T1oo1);
            // Example of compaction: row 1 and row 3 filled and row 2 empty are stored as two
            // areas, which load back into rows 1 and 2.
            WriteAreaSettings(node, m_CurrentFilterType.Table1Tag, T1Low2, T1High2, T1oo2);
            WriteAreaSettings(node, m_CurrentFilterType.Table1Tag, T1Low3, T1High3, T1oo3);
            WriteAreaSettings(node, m_CurrentFilterType.Table1Tag, T1Low4, T1High4, T1oo4);
            WriteAreaSettings(node, m_CurrentFilterType.Table1Tag, T1Low5, T1High5, T1oo5);
            WriteAreaSettings(node, m_CurrentFilterType.Table1Tag, T1Low6, T1High6, T1oo6);

            // Table 2 areas are appended after all Table 1 areas, so the stored order groups the
            // areas by table.
            WriteAreaSettings(node, m_CurrentFilterType.Table2Tag, T2Low1, T2High1, T2oo1);
            WriteAreaSettings(node, m_CurrentFilterType.Table2Tag, T2Low2, T2High2, T2oo2);
            WriteAreaSettings(node, m_CurrentFilterType.Table2Tag, T2Low3, T2High3, T2oo3);
            WriteAreaSettings(node, m_CurrentFilterType.Table2Tag, T2Low4, T2High4, T2oo4);
            WriteAreaSettings(node, m_CurrentFilterType.Table2Tag, T2Low5, T2High5, T2oo5);
            WriteAreaSettings(node, m_CurrentFilterType.Table2Tag, T2Low6, T2High6, T2oo6);
		}

		private void comboBoxFilterType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int index = comboBoxFilterType.SelectedIndex;
			// The only filter type is built for index 0; any other index would leave the previous
			// type in place.
			if (index == 0)
			{
                m_CurrentFilterType = new Beamsplitter();
			}

            // Headlines are set before the list is filled, so they already match the type when the
            // first entry loads.
            labelTable1Header.Text = m_CurrentFilterType.GetTable1Headline();
            labelTable2Header.Text = m_CurrentFilterType.GetTable2Headline();
      
            // Clearing the items resets the selection to -1, so setting index 0 below is a change
            // and the selection handler runs.
            listBoxReflectors.Items.Clear();
			// Only nodes whose Type matches the current filter type are listed; the displayed text
			// comes from the element's DisplayName.
			foreach (XmlNode filter in XmlUserComponents.SelectNodes("/UserComponents/Nodes/Node[@Type='" + m_CurrentFilterType.GetMTBType() + "']"))
			{
				listBoxReflectors.Items.Add(filter["Configuration"]["Element"].Attributes["DisplayName"].InnerText);
			}
			if (listBoxReflectors.Items.Count > 0)
			{
				// The current entry is reset before selecting, so the selection handler does not
				// save this entry's values into a node of the previous type.
				CurrentReflector = null;
				listBoxReflectors.SelectedIndex = 0;
			}
			else
			{
				// With no entries of this type, the editor is disabled and emptied and the current
				// references are dropped.
				groupBox1.Enabled = false;
				CurrentReflector = null;
				CurrentReflectorElement = null;
				ClearAllAreaSettings();
				textBoxName.Text = string.Empty;
			}
		}

        #region handle check box state and do the correct visualization of the entry boxes
        private void T1oo1_CheckedChanged(object sender, System.EventArgs e)
		{
        	// The High box is hidden while the range is open-ended, since the sentinel replaces
        	// its value on save.
        	T1High1.Visible = !T1oo1.Checked;
		}

		/// <summary>
		/// The same rule holds for every row: only visibility changes, so a value typed into a
		/// hidden High box stays in the box but is ignored on save while the box is checked.
		/// </summary>
		private void T1oo2_CheckedChanged(object sender, System.EventArgs e)
		{
            T1High2.Visible = !T1oo2.Checked;
		}

		private void T1oo3_CheckedChanged(object sender, System.EventArgs e)
		{
            T1High3.Visible = !T1oo3.Checked;
		}

        private void T1oo4_CheckedChanged(object sender, System.EventArgs e)
        {
            T1High4.Visible = !T1oo4.Checked;
        }

        private void T1oo5_CheckedChanged(object sender, System.EventArgs e)
        {
            T1High5.Visible = !T1oo5.Checked;
        }

        private void T1oo6_CheckedChanged(object sender, System.EventArgs e)
        {
            T1High6.Visible = !T1oo6.Checked;
        }

        /// <summary>
        /// The table 2 handlers mirror those of table 1, each tying one check box to the High box
        /// of the same row.
        /// </summary>
        private void T2oo1_CheckedChanged(object sender, System.EventArgs e)
        {
            T2High1.Visible = !T2oo1.Checked;
        }

        private void T2oo2_CheckedChanged(object sender, System.EventArgs e)
        {
            T2High2.Visible = !T2oo2.Checked;
        }

        private void T2oo3_CheckedChanged(object sender, System.EventArgs e)
        {
            T2High3.Visible = !T2oo3.Checked;
        }

        private void T2oo4_CheckedChanged(object sender, System.EventArgs e)
        {
            T2High4.Visible = !T2oo4.Checked;
        }

        private void T2oo5_CheckedChanged(object sender, System.EventArgs e)
        {
            T2High5.Visible = !T2oo5.Checked;
        }

        private void T2oo6_CheckedChanged(object sender, System.EventArgs e)
        {
            T2High6.Visible = !T2oo6.Checked;
        }

        #endregion
    }
}
