/*
 * Collects monitor messages into one shared list and shows them in a read-only rich text box.
 * Event handlers, which may run on several remoting threads, only append MonitorMessage objects to
 * m_MsgList under a lock. A 200 ms UI timer then appends everything past m_NextDisplayMsg to the
 * window. Filter boxes and the color and timestamp switches update the MsgFilter singleton and
 * reset that index, so the next tick redraws the whole list. The list can be saved to binary .mon
 * files and reloaded through a type-restricting binder, or saved as plain text. Window placement
 * and filter histories persist in user settings.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using BelbeNia;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using ZENLELIO.MTB.Api;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZENLELIO.MTB.MTBMonitor
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		private const string m_ApplName = "MTBMonitor";
		private RichTextBoxEx MonitorWindow;
		private System.Windows.Forms.Button buttonClear;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.CheckBox checkBoxTimeStamp;
		private System.ComponentModel.IContainer components;
		private string m_SearchString;
		/// <summary>
		/// Text searched for by Find; set from the selection by Ctrl+F3 or Ctrl+F, or by the find
		/// dialog that receives this form.
		/// </summary>
		public string SearchString
		{
			get { return m_SearchString; }
			set { m_SearchString = value; }
		}
		private ZENLELIO.MTB.Api.MTBConnection	m_MTBConnection;
		private string m_ClientID;
		private	IMTBConfiguration m_MTBConfig;
		private	string	m_MonitorID;
		/// <summary>
		/// Count of messages in m_MsgList already written to MonitorWindow; timer1_Tick renders
		/// from here to Count, and setting it to 0 forces a full redraw.
		/// </summary>
		private int	m_NextDisplayMsg;
		private ZENLELIO.MTB.Api.MTBConfigurationEventSink m_ConfigurationEventSink;
		private	ZENLELIO.MTB.Api.MTBMonitorEventSink m_MonitorEventSink;
		private string m_Filename;
		/// <summary>
		/// RTF prefix that timer1_Tick puts before each colored batch, which it closes with a
		/// brace.
		/// </summary>
		private string m_RTFHeader;
		private MonitorClass m_Monitor;
		/// <summary>
		/// Every received message, filtered or not; filters only affect rendering, so Save in .mon
		/// format writes all of them.
		/// </summary>
		private List<MonitorMessage> m_MsgList;
		private System.Windows.Forms.Label label1;
		private UCComboBox textBoxCmdClass;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private UCComboBox textBoxAddress;
		private UCComboBox textBoxCmdNbr;
		private UCComboBox textBoxSubID;
		private System.Windows.Forms.Label label4;
		private UCComboBox textBoxProcID;
		private System.Windows.Forms.Label label5;
		private UCComboBox textBoxDevID;
		private System.Windows.Forms.Label label6;
		private UCComboBox textBoxPort;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button buttonStop;
		private System.Windows.Forms.Button buttonTest;
		private System.Windows.Forms.CheckBox checkBoxColored;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStripConvert;
		private System.Windows.Forms.ToolStripMenuItem stringToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem unsignedIntToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem signedIntToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem floatToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
		private UCComboBox textBoxString;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Button buttonLoad;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Panel panelMTBControls;
		private System.Windows.Forms.Label label9;
		private UCComboBox textBoxInstance;
		private System.Windows.Forms.Label label11;
		private UCComboBox textBoxFunction;
		private System.Windows.Forms.Label label10;
		private UCComboBox textBoxClass;
		private ZENLELIO.MTB.Api.IMTBMonitor m_MTBMonitor;
	
		/// <summary>
		/// Cleared only when the first command-line argument equals NOMTB, ignoring case; set to
		/// true in every other case.
		/// </summary>
		private static bool g_UseMTB;

		#region Windows Form Designer generated code

		/// <summary>
		/// Builds the layout: the filter combo boxes with their persisted History resources, a 200
		/// ms timer driving the display, and a conversion context menu on MonitorWindow. KeyPreview
		/// lets Form1_KeyDown see keys before child controls.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.buttonClear = new System.Windows.Forms.Button();
			this.buttonSave = new System.Windows.Forms.Button();
			this.checkBoxTimeStamp = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.buttonStop = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.textBoxFunction = new ZENLELIO.MTB.MTBMonitor.UCComboBox();
			this.textBoxClass = new ZENLELIO.MTB.MTBMonitor.UCComboBox();
			this.textBoxInstance = new ZENLELIO.MTB.MTBMonitor.UCComboBox();
			this.textBoxString = new ZENLELIO.MTB.MTBMonitor.UCComboBox();
			this.textBoxPort = new ZENLELIO.MTB.MTBMonitor.UCComboBox();
			this.textBoxDevID = new ZENLELIO.MTB.MTBMonitor.UCComboBox();
			this.textBoxProcID = new ZENLELIO.MTB.MTBMonitor.UCComboBox();
			this.textBoxSubID = new ZENLELIO.MTB.MTBMonitor.UCComboBox();
			this.textBoxCmdNbr = new ZENLELIO.MTB.MTBMonitor.UCComboBox();
			this.textBoxAddress = new ZENLELIO.MTB.MTBMonitor.UCComboBox();
			this.textBoxCmdClass = new ZENLELIO.MTB.MTBMonitor.UCComboBox();
			this.buttonTest = new System.Windows.Forms.Button();
			this.checkBoxColored = new System.Windows.Forms.CheckBox();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.contextMenuStripConvert = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.stringToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.unsignedIntToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.signedIntToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.floatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.label8 = new System.Windows.Forms.Label();
			this.buttonLoad = new System.Windows.Forms.Button();
			this.panelMTBControls = new System.Windows.Forms.Panel();
			this.label11 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.MonitorWindow = new RichTextBoxEx();
			this.contextMenuStripConvert.SuspendLayout();
			this.panelMTBControls.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonClear
			// 
			this.buttonClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClear.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonClear.Location = new System.Drawing.Point(589, 619);
			this.buttonClear.Name = "buttonClear";
			this.buttonClear.Size = new System.Drawing.Size(61, 32);
			this.buttonClear.TabIndex = 1;
			this.buttonClear.Text = "Clear";
			this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
			// 
			// buttonSave
			// 
			this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSave.Location = new System.Drawing.Point(8, 619);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(61, 32);
			this.buttonSave.TabIndex = 2;
			this.buttonSave.Text = "Save";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// checkBoxTimeStamp
			// 
			this.checkBoxTimeStamp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.checkBoxTimeStamp.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxTimeStamp.Location = new System.Drawing.Point(69, 589);
			this.checkBoxTimeStamp.Name = "checkBoxTimeStamp";
			this.checkBoxTimeStamp.Size = new System.Drawing.Size(88, 24);
			this.checkBoxTimeStamp.TabIndex = 10;
			this.checkBoxTimeStamp.Text = "TimeStamp";
			this.checkBoxTimeStamp.CheckedChanged += new System.EventHandler(this.checkBoxTimeStamp_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label1.Location = new System.Drawing.Point(5, 520);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 6;
			this.label1.Text = "CmdClass:";
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label2.Location = new System.Drawing.Point(189, 496);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 8;
			this.label2.Text = "Address:";
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label3.Location = new System.Drawing.Point(189, 520);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 16);
			this.label3.TabIndex = 10;
			this.label3.Text = "CmdNbr:";
			// 
			// label4
			// 
			this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label4.Location = new System.Drawing.Point(5, 544);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 16);
			this.label4.TabIndex = 12;
			this.label4.Text = "SubID:";
			// 
			// label5
			// 
			this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label5.Location = new System.Drawing.Point(189, 544);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(64, 16);
			this.label5.TabIndex = 14;
			this.label5.Text = "ProcID:";
			// 
			// label6
			// 
			this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label6.Location = new System.Drawing.Point(5, 569);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(64, 16);
			this.label6.TabIndex = 16;
			this.label6.Text = "DevID:";
			// 
			// label7
			// 
			this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label7.Location = new System.Drawing.Point(5, 496);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(64, 16);
			this.label7.TabIndex = 18;
			this.label7.Text = "Port:";
			// 
			// buttonStop
			// 
			this.buttonStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonStop.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonStop.Location = new System.Drawing.Point(656, 619);
			this.buttonStop.Name = "buttonStop";
			this.buttonStop.Size = new System.Drawing.Size(98, 32);
			this.buttonStop.TabIndex = 0;
			this.buttonStop.Text = "Stop";
			this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
			// 
			// toolTip1
			// 
			this.toolTip1.AutoPopDelay = 10000;
			this.toolTip1.InitialDelay = 500;
			this.toolTip1.ReshowDelay = 100;
			// 
			// textBoxFunction
			// 
			this.textBoxFunction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxFunction.BackColor = System.Drawing.SystemColors.Window;
			this.textBoxFunction.History = ((System.Collections.Specialized.StringCollection)(resources.GetObject("textBoxFunction.History")));
			this.textBoxFunction.Location = new System.Drawing.Point(77, 57);
			this.textBoxFunction.Name = "textBoxFunction";
			this.textBoxFunction.Size = new System.Drawing.Size(313, 21);
			this.textBoxFunction.TabIndex = 23;
			this.toolTip1.SetToolTip(this.textBoxFunction, "Enter a (list of) strings to show only messages including these data. Add the pre" +
					"fix \'-\' to exclude messages,  including this data.");
			this.textBoxFunction.TextChanged += new System.EventHandler(this.textBoxFunction_TextChanged);
			// 
			// textBoxClass
			// 
			this.textBoxClass.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxClass.BackColor = System.Drawing.SystemColors.Window;
			this.textBoxClass.History = ((System.Collections.Specialized.StringCollection)(resources.GetObject("textBoxClass.History")));
			this.textBoxClass.Location = new System.Drawing.Point(77, 32);
			this.textBoxClass.Name = "textBoxClass";
			this.textBoxClass.Size = new System.Drawing.Size(313, 21);
			this.textBoxClass.TabIndex = 21;
			this.toolTip1.SetToolTip(this.textBoxClass, "Enter a (list of) strings to show only messages including these data. Add the pre" +
					"fix \'-\' to exclude messages,  including this data.");
			this.textBoxClass.TextChanged += new System.EventHandler(this.textBoxClass_TextChanged);
			// 
			// textBoxInstance
			// 
			this.textBoxInstance.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxInstance.BackColor = System.Drawing.SystemColors.Window;
			this.textBoxInstance.History = ((System.Collections.Specialized.StringCollection)(resources.GetObject("textBoxInstance.History")));
			this.textBoxInstance.Location = new System.Drawing.Point(77, 8);
			this.textBoxInstance.Name = "textBoxInstance";
			this.textBoxInstance.Size = new System.Drawing.Size(313, 21);
			this.textBoxInstance.TabIndex = 19;
			this.toolTip1.SetToolTip(this.textBoxInstance, "Enter a (list of) strings to show only messages including these data. Add the pre" +
					"fix \'-\' to exclude messages,  including this data.");
			this.textBoxInstance.TextChanged += new System.EventHandler(this.textBoxInstance_TextChanged);
			// 
			// textBoxString
			// 
			this.textBoxString.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.textBoxString.History = ((System.Collections.Specialized.StringCollection)(resources.GetObject("textBoxString.History")));
			this.textBoxString.Location = new System.Drawing.Point(245, 566);
			this.textBoxString.Name = "textBoxString";
			this.textBoxString.Size = new System.Drawing.Size(113, 21);
			this.textBoxString.TabIndex = 21;
			this.toolTip1.SetToolTip(this.textBoxString, "Enter a (list of) strings (enclosed in \"\") to show only messages including these da" +
					"ta. Add the prefix \'-\' to exclude messages,  including this data.");
			this.textBoxString.TextChanged += new System.EventHandler(this.textBoxString_TextChanged);
			// 
			// textBoxPort
			// 
			this.textBoxPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.textBoxPort.BackColor = System.Drawing.SystemColors.Window;
			this.textBoxPort.History = ((System.Collections.Specialized.StringCollection)(resources.GetObject("textBoxPort.History")));
			this.textBoxPort.Location = new System.Drawing.Point(69, 493);
			this.textBoxPort.Name = "textBoxPort";
			this.textBoxPort.Size = new System.Drawing.Size(114, 21);
			this.textBoxPort.TabIndex = 3;
			this.toolTip1.SetToolTip(this.textBoxPort, "Enter a (list of) port number(s) to show only messages having these port number(" +
					"s). Add the prefix \'-\' to exclude  messages,  having this port number.");
			this.textBoxPort.TextChanged += new System.EventHandler(this.textBoxPort_TextChanged);
			// 
			// textBoxDevID
			// 
			this.textBoxDevID.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.textBoxDevID.History = ((System.Collections.Specialized.StringCollection)(resources.GetObject("textBoxDevID.History")));
			this.textBoxDevID.Location = new System.Drawing.Point(69, 565);
			this.textBoxDevID.Name = "textBoxDevID";
			this.textBoxDevID.Size = new System.Drawing.Size(114, 21);
			this.textBoxDevID.TabIndex = 9;
			this.toolTip1.SetToolTip(this.textBoxDevID, "Enter a (list of) DevID(s) to show only messages having these DevID(s). Add the p" +
					"refix \'-\' to exclude  messages,  having this DevID.");
			this.textBoxDevID.TextChanged += new System.EventHandler(this.textBoxDevID_TextChanged);
			// 
			// textBoxProcID
			// 
			this.textBoxProcID.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.textBoxProcID.History = ((System.Collections.Specialized.StringCollection)(resources.GetObject("textBoxProcID.History")));
			this.textBoxProcID.Location = new System.Drawing.Point(245, 541);
			this.textBoxProcID.Name = "textBoxProcID";
			this.textBoxProcID.Size = new System.Drawing.Size(113, 21);
			this.textBoxProcID.TabIndex = 8;
			this.toolTip1.SetToolTip(this.textBoxProcID, "Enter a (list of) ProcID(s) to show only messages having these ProcID(s). Add the" +
					" prefix \'-\' to exclude  messages,  having this ProcID.");
			this.textBoxProcID.TextChanged += new System.EventHandler(this.textBoxProcID_TextChanged);
			// 
			// textBoxSubID
			// 
			this.textBoxSubID.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.textBoxSubID.History = ((System.Collections.Specialized.StringCollection)(resources.GetObject("textBoxSubID.History")));
			this.textBoxSubID.Location = new System.Drawing.Point(69, 541);
			this.textBoxSubID.Name = "textBoxSubID";
			this.textBoxSubID.Size = new System.Drawing.Size(114, 21);
			this.textBoxSubID.TabIndex = 7;
			this.toolTip1.SetToolTip(this.textBoxSubID, "Enter a (list of) SubID(s) to show only messages having these SubID(s). Add the p" +
					"refix \'-\' to exclude  messages,  having this SubID.");
			this.textBoxSubID.TextChanged += new System.EventHandler(this.textBoxSubID_TextChanged);
			// 
			// textBoxCmdNbr
			// 
			this.textBoxCmdNbr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.textBoxCmdNbr.History = ((System.Collections.Specialized.StringCollection)(resources.GetObject("textBoxCmdNbr.History")));
			this.textBoxCmdNbr.Location = new System.Drawing.Point(245, 517);
			this.textBoxCmdNbr.Name = "textBoxCmdNbr";
			this.textBoxCmdNbr.Size = new System.Drawing.Size(113, 21);
			this.textBoxCmdNbr.TabIndex = 6;
			this.toolTip1.SetToolTip(this.textBoxCmdNbr, "Enter a (list of) CmdNbr(s) to show only messages having these CmdNbr(s). Add the" +
					" prefix \'-\' to exclude  messages, having this CmdNbr.");
			this.textBoxCmdNbr.TextChanged += new System.EventHandler(this.textBoxCmdNbr_TextChanged);
			// 
			// textBoxAddress
			// 
			this.textBoxAddress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.textBoxAddress.History = ((System.Collections.Specialized.StringCollection)(resources.GetObject("textBoxAddress.History")));
			this.textBoxAddress.Location = new System.Drawing.Point(245, 493);
			this.textBoxAddress.Name = "textBoxAddress";
			this.textBoxAddress.Size = new System.Drawing.Size(113, 21);
			this.textBoxAddress.TabIndex = 4;
			this.toolTip1.SetToolTip(this.textBoxAddress, "Enter a (list of) address(es) to show only messages having these address(es). Ad" +
					"d the prefix \'-\' to exclude  messages,  having this adresses.");
			this.textBoxAddress.TextChanged += new System.EventHandler(this.textBoxAddress_TextChanged);
			// 
			// textBoxCmdClass
			// 
			this.textBoxCmdClass.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.textBoxCmdClass.History = ((System.Collections.Specialized.StringCollection)(resources.GetObject("textBoxCmdClass.History")));
			this.textBoxCmdClass.Location = new System.Drawing.Point(69, 517);
			this.textBoxCmdClass.Name = "textBoxCmdClass";
			this.textBoxCmdClass.Size = new System.Drawing.Size(114, 21);
			this.textBoxCmdClass.TabIndex = 5;
			this.toolTip1.SetToolTip(this.textBoxCmdClass, "Enter a (list of) CmdClass number(s) to show only messages having these CmdClass " +
					"number(s). Add the prefix \'-\' to exclude  messages,  having this CmdClass number" +
					".");
			this.textBoxCmdClass.TextChanged += new System.EventHandler(this.textBoxCmdClass_TextChanged);
			// 
			// buttonTest
			// 
			this.buttonTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonTest.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonTest.Location = new System.Drawing.Point(8, 584);
			this.buttonTest.Name = "buttonTest";
			this.buttonTest.Size = new System.Drawing.Size(45, 32);
			this.buttonTest.TabIndex = 19;
			this.buttonTest.Text = "Test";
			this.buttonTest.Visible = false;
			this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
			// 
			// checkBoxColored
			// 
			this.checkBoxColored.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.checkBoxColored.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxColored.Location = new System.Drawing.Point(245, 589);
			this.checkBoxColored.Name = "checkBoxColored";
			this.checkBoxColored.Size = new System.Drawing.Size(88, 24);
			this.checkBoxColored.TabIndex = 20;
			this.checkBoxColored.Text = "Colored";
			this.checkBoxColored.CheckedChanged += new System.EventHandler(this.checkBoxColored_CheckedChanged);
			// 
			// timer1
			// 
			this.timer1.Interval = 200;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// contextMenuStripConvert
			// 
			this.contextMenuStripConvert.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.stringToolStripMenuItem,
            this.unsignedIntToolStripMenuItem,
            this.signedIntToolStripMenuItem,
            this.floatToolStripMenuItem,
            this.toolStripSeparator1,
            this.copyToolStripMenuItem});
			this.contextMenuStripConvert.Name = "contextMenuStripConvert";
			this.contextMenuStripConvert.ShowImageMargin = false;
			this.contextMenuStripConvert.Size = new System.Drawing.Size(108, 120);
			this.contextMenuStripConvert.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripConvert_Opening);
			// 
			// stringToolStripMenuItem
			// 
			this.stringToolStripMenuItem.Name = "stringToolStripMenuItem";
			this.stringToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
			this.stringToolStripMenuItem.Text = "string";
			// 
			// unsignedIntToolStripMenuItem
			// 
			this.unsignedIntToolStripMenuItem.Name = "unsignedIntToolStripMenuItem";
			this.unsignedIntToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
			this.unsignedIntToolStripMenuItem.Text = "unsigned int";
			// 
			// signedIntToolStripMenuItem
			// 
			this.signedIntToolStripMenuItem.Name = "signedIntToolStripMenuItem";
			this.signedIntToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
			this.signedIntToolStripMenuItem.Text = "signed int";
			// 
			// floatToolStripMenuItem
			// 
			this.floatToolStripMenuItem.Name = "floatToolStripMenuItem";
			this.floatToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
			this.floatToolStripMenuItem.Text = "float";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(104, 6);
			// 
			// copyToolStripMenuItem
			// 
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this.copyToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
			this.copyToolStripMenuItem.Text = "Copy";
			this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
			// 
			// label8
			// 
			this.label8.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label8.Location = new System.Drawing.Point(189, 569);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(64, 16);
			this.label8.TabIndex = 22;
			this.label8.Text = "Data:";
			// 
			// buttonLoad
			// 
			this.buttonLoad.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonLoad.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonLoad.Location = new System.Drawing.Point(75, 619);
			this.buttonLoad.Name = "buttonLoad";
			this.buttonLoad.Size = new System.Drawing.Size(61, 32);
			this.buttonLoad.TabIndex = 23;
			this.buttonLoad.Text = "Load";
			this.buttonLoad.Click += new System.EventHandler(this.buttonLoad_Click);
			// 
			// panelMTBControls
			// 
			this.panelMTBControls.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panelMTBControls.Controls.Add(this.label11);
			this.panelMTBControls.Controls.Add(this.textBoxFunction);
			this.panelMTBControls.Controls.Add(this.label10);
			this.panelMTBControls.Controls.Add(this.textBoxClass);
			this.panelMTBControls.Controls.Add(this.label9);
			this.panelMTBControls.Controls.Add(this.textBoxInstance);
			this.panelMTBControls.Location = new System.Drawing.Point(364, 485);
			this.panelMTBControls.Name = "panelMTBControls";
			this.panelMTBControls.Size = new System.Drawing.Size(400, 113);
			this.panelMTBControls.TabIndex = 24;
			// 
			// label11
			// 
			this.label11.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label11.Location = new System.Drawing.Point(13, 60);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(64, 16);
			this.label11.TabIndex = 24;
			this.label11.Text = "Function:";
			// 
			// label10
			// 
			this.label10.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label10.Location = new System.Drawing.Point(13, 35);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(64, 16);
			this.label10.TabIndex = 22;
			this.label10.Text = "Class:";
			// 
			// label9
			// 
			this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label9.Location = new System.Drawing.Point(13, 11);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(64, 16);
			this.label9.TabIndex = 20;
			this.label9.Text = "Instance:";
			// 
			// MonitorWindow
			// 
			this.MonitorWindow.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.MonitorWindow.BackColor = System.Drawing.SystemColors.Window;
			this.MonitorWindow.ContextMenuStrip = this.contextMenuStripConvert;
			this.MonitorWindow.DetectUrls = false;
			this.MonitorWindow.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.MonitorWindow.Location = new System.Drawing.Point(8, 8);
			this.MonitorWindow.Name = "MonitorWindow";
			this.MonitorWindow.ReadOnly = true;
			this.MonitorWindow.Size = new System.Drawing.Size(746, 476);
			this.MonitorWindow.TabIndex = 11;
			this.MonitorWindow.Text = "";
			this.MonitorWindow.WordWrap = false;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(762, 654);
			this.Controls.Add(this.panelMTBControls);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.textBoxString);
			this.Controls.Add(this.buttonLoad);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.buttonStop);
			this.Controls.Add(this.buttonTest);
			this.Controls.Add(this.textBoxPort);
			this.Controls.Add(this.MonitorWindow);
			this.Controls.Add(this.checkBoxColored);
			this.Controls.Add(this.textBoxDevID);
			this.Controls.Add(this.buttonClear);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.textBoxProcID);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.textBoxSubID);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.textBoxCmdNbr);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.textBoxAddress);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBoxCmdClass);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.checkBoxTimeStamp);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MinimumSize = new System.Drawing.Size(320, 250);
			this.Name = "Form1";
			this.Text = "MTB2004 - Monitor";
			this.Closed += new System.EventHandler(this.Form1_Closed);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.contextMenuStripConvert.ResumeLayout(false);
			this.panelMTBControls.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main thread is MTA, which is why the Save and Load dialogs run on separate STA
		/// threads.
		/// </summary>
		[MTAThread]
		static void Main(string[] args)
		{
			// Example: "nomtb" turns MTB off; any other first argument, or none, leaves it on.
			if (args.Length>0)
			{
				g_UseMTB = String.Compare(args[0], "NOMTB", true) != 0;
			}
			else
			{
				g_UseMTB = true;
			}

			Application.EnableVisualStyles();
			Application.DoEvents();
			Application.Run(new Form1());
		}

		private void Form1_Closed(object sender, System.EventArgs e)
		{
			// Save user settings.
			MTBMonitor.Default.PortHistory = textBoxPort.History;
			MTBMonitor.Default.CmdClassHistory = textBoxCmdClass.History;
			MTBMonitor.Default.SubIDHistory = textBoxSubID.History;
			MTBMonitor.Default.DevIDHistory = textBoxDevID.History;
			MTBMonitor.Default.AddressHistory = textBoxAddress.History;
			MTBMonitor.Default.CmdNbrHistory = textBoxCmdNbr.History;
			MTBMonitor.Default.ProcIDHistory = textBoxProcID.History;
			MTBMonitor.Default.DataHistory = textBoxString.History;
			MTBMonitor.Default.InstanceHistory = textBoxInstance.History;
			MTBMonitor.Default.ClassHistory = textBoxClass.History;
			MTBMonitor.Default.FunctionHistory = textBoxFunction.History;
			// Save desktop location, only if it's not maximized or minimized.
			// (Want to save the restore location, not the maximized location.)
			if (WindowState == FormWindowState.Normal)
			{
				MTBMonitor.Default.FormPos = this.Location;
				MTBMonitor.Default.FormSize = this.Size;
			}
			else
			{
				MTBMonitor.Default.FormPos = this.RestoreBounds.Location;
				MTBMonitor.Default.FormSize = this.RestoreBounds.Size;
			}
			MTBMonitor.Default.FormWindowState = (FormWindowState)WindowState;
			MTBMonitor.Default.Save();
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			// Restore user settings.
			textBoxPort.History = MTBMonitor.Default.PortHistory;
			textBoxCmdClass.History = MTBMonitor.Default.CmdClassHistory;
			textBoxSubID.History = MTBMonitor.Default.SubIDHistory;
			textBoxDevID.History = MTBMonitor.Default.DevIDHistory;
			textBoxAddress.History = MTBMonitor.Default.AddressHistory;
			textBoxCmdNbr.History = MTBMonitor.Default.CmdNbrHistory;
			textBoxProcID.History = MTBMonitor.Default.ProcIDHistory;
			textBoxString.History = MTBMonitor.Default.DataHistory;
			textBoxInstance.History = MTBMonitor.Default.InstanceHistory;
			textBoxClass.History = MTBMonitor.Default.ClassHistory;
			textBoxFunction.History = MTBMonitor.Default.FunctionHistory;
			// Counts running processes with this name so each extra instance opens 30 pixels
			// further down and right; with three instances, procCount is 3 and the offset is 60.
			string appName = Process.GetCurrentProcess().ProcessName;
			int procCount = Process.GetProcessesByName(appName).Length;
			int posOffset = 30*(procCount-1);	// offset current position for multiple application instances
			// Set desktop location first.
			this.Location = MTBMonitor.Default.FormPos;
			this.Location = new Point(this.Location.X + posOffset, this.Location.Y + posOffset);
			this.Size = MTBMonitor.Default.FormSize;

			// Joins the working areas of all screens; if the restored rectangle lies on none of
			// them, the form moves to the offset near the origin.
			Region desktop = new Region(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea);
			foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)	// merge all monitor areas
			{
				desktop.Union(s.WorkingArea);
			}
			if (!desktop.IsVisible(new Rectangle(this.Location, this.Size)))
			{
				this.Location = new Point(posOffset, posOffset);
			}

			// A saved minimized state is not restored, so the window always opens visible.
			if (MTBMonitor.Default.FormWindowState != FormWindowState.Minimized)
			{
				this.WindowState = (System.Windows.Forms.FormWindowState)MTBMonitor.Default.FormWindowState;
			}
		}

		private void buttonClear_Click(object sender, System.EventArgs e)
		{
			MonitorWindow.Clear();

			// Resetting the index together with clearing the list keeps the index from pointing
			// past Count.
			m_NextDisplayMsg = 0;
			m_MsgList.Clear();
		}

		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			// Emptied first so that cancelling the dialog leaves it empty and nothing is saved.
			m_Filename = String.Empty;
			// Must use a new thread with STA state for the SaveFileDialog, otherwise Windows crashes!
			System.Threading.Thread thread = new System.Threading.Thread(new ThreadStart(GetSaveFileName));
			thread.SetApartmentState(System.Threading.ApartmentState.STA);
			thread.Start();
			// Join blocks the UI thread until the dialog closes; the chosen name comes back
			// through the shared m_Filename field.
			thread.Join();
			if (m_Filename.Length > 0)
			{
				// A .mon file holds the whole message list and can be reloaded; any other
				// extension saves only the text currently shown, with filters applied, which
				// cannot be loaded again.
				if (m_Filename.EndsWith(".mon"))
				{
					BinaryFormatter bf = new BinaryFormatter();
					using (FileStream fs = new FileStream(m_Filename, FileMode.Create))
					{
						try
						{
							bf.Serialize(fs, m_MsgList);
						}
						catch (System.Exception)
						{
							MessageBox.Show("Cannot save " + m_Filename + "!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
				}
				else
				{
					try
					{	// Save and open txt file.
						MonitorWindow.SaveFile(m_Filename, RichTextBoxStreamType.PlainText);
						// Opens the saved text with the shell's associated program; a
						// Win32Exception from here means the file was written but nothing opened
						// it.
						System.Diagnostics.Process.Start(m_Filename);
					}
					catch (System.ComponentModel.Win32Exception)
					{	// saved, but no program here opens .txt files
					}
					catch (System.Exception)
					{
						MessageBox.Show("Cannot save " + m_Filename + "!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
		}

		private void GetSaveFileName()
		{
			SaveFileDialog saveFileDialog1 = new SaveFileDialog();
			saveFileDialog1.Filter = "MTBMonitor files (*.mon)|*.mon|txt files (*.txt) - not reloadable! |*.txt";
			saveFileDialog1.FilterIndex = 1;
			saveFileDialog1.RestoreDirectory = true; 
			if (saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				m_Filename = saveFileDialog1.FileName;
			}
		}

		private void buttonLoad_Click(object sender, System.EventArgs e)
		{
			m_Filename = String.Empty;
			// Must use a new thread with STA state for the OpenFileDialog, otherwise Windows crashes!
			System.Threading.Thread thread = new System.Threading.Thread(new ThreadStart(GetLoadFileName));
			thread.SetApartmentState(System.Threading.ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (m_Filename.Length > 0)
			{
				LoadFile(m_Filename);
			}
		}

		private void LoadFile(string filename)
		{
			// A button text of "Stop" means live recording is on; stopping it keeps new live
			// messages out of the loaded list.
			if (buttonStop.Text == "Stop")
			{	// don't record online messages
				buttonStop_Click(null, null);
			}

			MonitorWindow.Clear();
			// The timer stays off while m_MsgList is replaced so that a tick cannot read a
			// half-swapped list.
			timer1.Stop();
			BinaryFormatter bf = new BinaryFormatter();
			// The binder limits which types the file may create; any other type makes Deserialize
			// throw and the error box appear.
			bf.Binder = new MonitorFileBinder();
			using (FileStream fs = new FileStream(filename, FileMode.Open))
			{
				try
				{
					this.m_MsgList = (List<MonitorMessage>)bf.Deserialize(fs);
				}
				catch (System.Exception)
				{
					MessageBox.Show("Cannot load " + filename + "!\r\nThis is no valid MTBMonitor file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					// Runs on success and failure alike: on failure m_MsgList keeps its previous
					// contents, so the cleared window is refilled with the old messages.
					m_NextDisplayMsg = 0;
					timer1.Start();
				}
			}
		}

		private void GetLoadFileName()
		{
			OpenFileDialog saveFileDialog1 = new OpenFileDialog();
			saveFileDialog1.Filter = "MTBMonitor files (*.mon)|*.mon";
			saveFileDialog1.FilterIndex = 1 ;
			saveFileDialog1.RestoreDirectory = true ;
			if (saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				m_Filename = saveFileDialog1.FileName;
			}
		}

		private void checkBoxColored_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBoxColored.Checked)
			{
				// Above 10000 messages the user may decline; unchecking here fires this handler
				// again with Checked false, which resets the label colors and redraws before the
				// return.
				if (m_MsgList.Count > 10000 && MessageBox.Show("Coloring for a large amount of messages is very slow.\r\nDo you want to colorize anyway?", "MTB2004 - Monitor", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				{
					checkBoxColored.Checked = false;
					return;
				}
				// Each filter label takes the color its field has in colored output, serving as a
				// legend.
				label1.BackColor = ColorSettings.CmdClass;
				label2.BackColor = ColorSettings.Address;
				label3.BackColor = ColorSettings.CmdNbr;
				label4.BackColor = ColorSettings.SubID;
				label5.BackColor = ColorSettings.ProcID;
				label6.BackColor = ColorSettings.DevID;
				label7.BackColor = ColorSettings.Port;
				label9.BackColor = ColorSettings.Instance;
				label10.BackColor = ColorSettings.Class;
				label11.BackColor = ColorSettings.Function;
			}
			else
			{
				label1.BackColor = SystemColors.Control;
				label2.BackColor = SystemColors.Control;
				label3.BackColor = SystemColors.Control;
				label4.BackColor = SystemColors.Control;
				label5.BackColor = SystemColors.Control;
				label6.BackColor = SystemColors.Control;
				label7.BackColor = SystemColors.Control;
				label9.BackColor = SystemColors.Control;
				label10.BackColor = SystemColors.Control;
				label11.BackColor = SystemColors.Control;
			}
			ApplyFilter();
		}
	
		/// <summary>
		/// Casts the object-typed event arguments to their enums and passes them to the typed
		/// handler.
		/// </summary>
		private void ConfigurationEventSink_MonitorASCIIEvent(object MonMode, short PortNbr, object ErrorStateNbr, string stText)
		{
			m_Monitor_MonitorASCII((CZCom_MonitorMode)MonMode, PortNbr, (CZCom_Error)ErrorStateNbr, stText);
		}

		private void ConfigurationEventSink_MonitorMessageEvent(object MonMode, short PortNbr, string stTime, object MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short CmdSubNbr, short sPID, object vData)
		{
			m_Monitor_MonitorMessage((CZCom_MonitorMode)MonMode, PortNbr, stTime, (CZCom_MessageType)MsgType, DestAddr, SourceAddr, CmdClass, CmdNbr, CmdSubNbr, sPID, vData);
		}

		private void m_Monitor_MonitorASCII(CZCom_MonitorMode MonMode, short PortNbr, CZCom_Error ErrorStateNbr, string stText)
		{
			// Color index 1 is normal; an error state above CZCom_Error_MaxWarning gives 2, and
			// any other state above CZCom_Error_NoError gives 4.
			int colIdx = 1;
			if (ErrorStateNbr > CZCom_Error.CZCom_Error_MaxWarning)
				colIdx = 2;
			else if (ErrorStateNbr > CZCom_Error.CZCom_Error_NoError)
				colIdx = 4;
			// Expects at least 12 characters, the first 12 being the time stamp, as in the
			// HH:mm:ss.fff form that AddDummyMessage uses.
			string time = stText.Substring(0, 12);
			// The text starts after the first ')' at or past index 12; if there is none, IndexOf
			// gives -1, so the whole string, time included, becomes the text.
			object text = stText.Substring(stText.IndexOf(")", 12) + 1);
			MonitorMessage msg = new MonitorMessage(colIdx, MonMode, PortNbr, time, MessageType.CZCom_MessageType_String, 0, 0, 0, 0, 0, 0, text);
			lock (m_MsgList) m_MsgList.Add(msg); // the events come on several remoting threads
		}

		private void m_Monitor_MonitorMessage(CZCom_MonitorMode MonMode, short PortNbr, string stTime, CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short CmdSubNbr, short sPID, object vData)
		{
			MonitorMessage msg = new MonitorMessage(1, MonMode, PortNbr, stTime, (MessageType)MsgType, DestAddr, SourceAddr, CmdClass, CmdNbr, CmdSubNbr, sPID, vData);
			lock (m_MsgList) m_MsgList.Add(msg); // the events come on several remoting threads
		}

		private void m_MTBMonitor_MTBMonitorMessageEvent(IDictionary message)
		{
			// MTBMonitor event
			CZCom_MonitorMode monMode = CZCom_MonitorMode.CZCom_MonitorMode_ReceiveMsg;
			MonitorMessage msg;
			// Messages whose Source is MTB keep their parameters as plain info text; the others
			// are formatted as calls with instance, interface and method.
			if ((MTBMonitorMessageSource)message["Source"] == MTBMonitorMessageSource.MTB)
			{
				msg = new MonitorMessage(1, monMode, 30582, (string)message["TimeStamp"], MessageType.MTB_Info, 0, 0, 0, 0, 0, 0, (string)message["Parameters"]);
			}
			else
			{
				// Server messages are shown as sent; any other source keeps the received mode.
				if ((MTBMonitorMessageSource)message["Source"] == MTBMonitorMessageSource.Server)
					monMode = CZCom_MonitorMode.CZCom_MonitorMode_SendMsg;
				// Example: Parameters "a, b" with Return "0" gives "(a, b ) = 0"; an empty or null
				// Return leaves out the " = " part.
				StringBuilder strMessage = new StringBuilder();
				strMessage.Append("(");
				strMessage.Append((string)message["Parameters"]);
				strMessage.Append(" )");
				if (!String.IsNullOrEmpty((string)message["Return"]))
					strMessage.AppendFormat(" = {0}", message["Return"]);

				msg = new MonitorMessage(1, monMode, 30583, (string)message["TimeStamp"], 
					MessageType.MTB_Message, 0, 0, 0, 0, 0, 0, strMessage.ToString(), (string)message["InstanceID"], (string)message["Interface"], (string)message["Method"]);
			}
			lock (m_MsgList) m_MsgList.Add(msg); // the events come on several remoting threads
		}

		/// <summary>
		/// Adds a locally generated text line stamped with the current time in the same
		/// 12-character format as received messages.
		/// </summary>
		private void AddDummyMessage(string text, int colIdx)
		{
			MonitorMessage msg = new MonitorMessage(colIdx, CZCom_MonitorMode.CZCom_MonitorMode_Nothing, 0, System.DateTime.Now.ToString("HH:mm:ss.fff"), MessageType.CZCom_MessageType_String, 0, 0, 0, 0, 0, 0, text);
			lock (m_MsgList) m_MsgList.Add(msg); // the events come on several remoting threads
		}

		/// <summary>
		/// Nothing is filtered here; clearing the window and resetting the index makes the next
		/// timer tick render every stored message again under the current MsgFilter and checkbox
		/// settings.
		/// </summary>
		private void ApplyFilter()
		{
			MonitorWindow.Clear();
			m_NextDisplayMsg = 0;
		}

		private void checkBoxTimeStamp_CheckedChanged(object sender, System.EventArgs e)
		{
			// MsgFilter is one shared instance, so its settings apply to every render of every
			// message.
			MsgFilter.Instance().ShowTime = checkBoxTimeStamp.Checked;
			ApplyFilter();
		}

		private void textBoxCmdClass_TextChanged(object sender, System.EventArgs e)
		{
			// Redraws only when the setter returns true; the same pattern holds for every filter
			// box below.
			if (MsgFilter.Instance().SetCmdClass(textBoxCmdClass.Text))
				ApplyFilter();
			
		}

		private void textBoxPort_TextChanged(object sender, System.EventArgs e)
		{
			if (MsgFilter.Instance().SetPort(textBoxPort.Text))
				ApplyFilter();
		}

		private void textBoxSubID_TextChanged(object sender, System.EventArgs e)
		{
			if (MsgFilter.Instance().SetSubID(textBoxSubID.Text))
				ApplyFilter();
		}

		private void textBoxDevID_TextChanged(object sender, System.EventArgs e)
		{
			if (MsgFilter.Instance().SetDevID(textBoxDevID.Text))
				ApplyFilter();
		}

		private void textBoxAddress_TextChanged(object sender, System.EventArgs e)
		{
			if (MsgFilter.Instance().SetAddress(textBoxAddress.Text))
				ApplyFilter();
		}

		private void textBoxProcID_TextChanged(object sender, System.EventArgs e)
		{
			if (MsgFilter.Instance().SetProcID(textBoxProcID.Text))
				ApplyFilter();
		}

		private void textBoxCmdNbr_TextChanged(object sender, System.EventArgs e)
		{
			if (MsgFilter.Instance().SetCmdNbr(textBoxCmdNbr.Text))
				ApplyFilter();
		}

		private void textBoxString_TextChanged(object sender, System.EventArgs e)
		{
			if (MsgFilter.Instance().SetStrings(textBoxString.Text))
				ApplyFilter();
		}

		private void textBoxInstance_TextChanged(object sender, System.EventArgs e)
		{
			if (MsgFilter.Instance().SetMTBInstance(textBoxInstance.Text))
				ApplyFilter();
		}

		private void textBoxClass_TextChanged(object sender, System.EventArgs e)
		{
			if (MsgFilter.Instance().SetMTBClass(textBoxClass.Text))
				ApplyFilter();
		}

		private void textBoxFunction_TextChanged(object sender, System.EventArgs e)
		{
			if (MsgFilter.Instance().SetMTBFunction(textBoxFunction.Text))
				ApplyFilter();
		}

		private void buttonTest_Click(object sender, System.EventArgs e)
		{
			// Feeds one million synthetic messages through the normal receive path, then logs the
			// elapsed milliseconds in color index 3.
			byte[] dummyData = new byte[] {0x01, 0x02, 0x03, 0x04, 0x05};
			System.DateTime dtStart = System.DateTime.Now;
			for (int nr = 0; nr < 1000000; nr++)
				m_Monitor_MonitorMessage(CZCom_MonitorMode.CZCom_MonitorMode_ReceiveMsg, 153, "00:00:00.000", CZCom_MessageType.CZCom_MessageType_Info_0, 170, 187, (short)(nr%10), (short)(nr/10%256), 238, 255, dummyData);
			System.DateTime dtEnd = System.DateTime.Now;
			System.TimeSpan ts = dtEnd.Subtract(dtStart);
			AddDummyMessage(ts.TotalMilliseconds.ToString() + " ms", 3);
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// Nothing new since the last tick; this also keeps the non-colored branch from reading
			// m_MsgList[startMsg] on an empty list.
			if (m_NextDisplayMsg == m_MsgList.Count)
				return;
			int startMsg = this.m_NextDisplayMsg;
			int msgCount = this.m_MsgList.Count;
			// Count is taken once, so messages appended by event threads during this tick wait for
			// the next one.
			this.m_NextDisplayMsg = msgCount;
			if (checkBoxColored.Checked)
			{
				StringBuilder msgBuilder = new StringBuilder();
				for (int i=startMsg; i<msgCount; ++i)
					msgBuilder.Append(m_MsgList[i].ToStringCol());
				if (msgBuilder.Length > 0)
				{
					// The batch is wrapped as a complete RTF document and inserted at the end of
					// the text through SelectedRtf.
					msgBuilder.Insert(0, m_RTFHeader);
					msgBuilder.Append("\r\n}\r\n");
					// Suspend the layout logic for the control until the ResumeLayout method is called.
					MonitorWindow.SuspendLayout();	// new in .NET 2.0
					MonitorWindow.Select(MonitorWindow.Text.Length, 0);
					MonitorWindow.SelectedRtf = msgBuilder.ToString();
					MonitorWindow.ScrollToBottom();
					// Resume the usual layout logic.
					MonitorWindow.ResumeLayout();	// new in .NET 2.0
				}
			}
			else
			{
				// Suspend the layout logic for the control until the ResumeLayout method is called.
				this.MonitorWindow.SuspendLayout();	// new in .NET 2.0
				StringBuilder msgBuilder = new StringBuilder();
				// Show the messages in the listbox.
				bool DoWeScroll = false;
				// Consecutive messages with the same color index are joined and appended with one
				// color setting; for indices 1,1,4,1 that is three appends: two messages, then
				// one, then one.
				int colTblIdx = this.m_MsgList[startMsg].TxtColorIdx;
				for (int i=startMsg; i<msgCount; ++i)
				{
					if (this.m_MsgList[i].TxtColorIdx != colTblIdx)
					{
						if (msgBuilder.Length > 0)
						{
							// An empty selection at the end of the text makes SelectionColor apply
							// to the text appended next.
							MonitorWindow.Select(this.MonitorWindow.Text.Length, 0);
							MonitorWindow.SelectionColor = ColorSettings.ColTable[colTblIdx];
							MonitorWindow.AppendText(msgBuilder.ToString());
							DoWeScroll = true;
						}
						msgBuilder = new StringBuilder(this.m_MsgList[i].ToString());
						colTblIdx = m_MsgList[i].TxtColorIdx;
					}
					else
						msgBuilder.Append(this.m_MsgList[i].ToString());
				}
				// Flushes the last run, which the loop only collects.
				if (msgBuilder.Length > 0)
				{
					MonitorWindow.Select(this.MonitorWindow.Text.Length, 0);
					MonitorWindow.SelectionColor = ColorSettings.ColTable[colTblIdx];
					MonitorWindow.AppendText(msgBuilder.ToString());
					DoWeScroll = true;
				}
				if (DoWeScroll)
					MonitorWindow.ScrollToBottom();
				// Resume the usual layout logic.
				this.MonitorWindow.ResumeLayout();	// new in .NET 2.0
			}
		}

		private void contextMenuStripConvert_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Every entry starts at "-" and keeps it whenever parsing or conversion fails.
			stringToolStripMenuItem.Text = "string: -";
			signedIntToolStripMenuItem.Text = "signed: -";
			unsignedIntToolStripMenuItem.Text = "unsigned: -";
			floatToolStripMenuItem.Text = "float: -";
			string selectedData = MonitorWindow.SelectedText;
			if (selectedData.Length > 0)
			{
				try
				{
					// The selection must be hex bytes separated by spaces, such as "01 02"; one
					// bad token makes the outer catch leave every entry at "-".
					string[] parameterStrings = selectedData.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					byte[] parameters = new byte[parameterStrings.Length];
					for (int i = 0; i < parameterStrings.Length; i++)
					{
						parameters[i] = byte.Parse(parameterStrings[i], System.Globalization.NumberStyles.HexNumber);
					}

					try	// convert to string
					{
						stringToolStripMenuItem.Text = "string: " + System.Text.Encoding.ASCII.GetString(parameters);
					}
					catch (System.Exception)
					{
					}
					try // convert to sbyte, byte, short, ushort, int, uint, float, double
					{
						// Reversing makes the first selected byte the most significant for
						// BitConverter's little-endian reading; for "01 02" the reversed bytes 02
						// 01 give 258 signed and unsigned.
						Array.Reverse(parameters);
						// Only 1, 2, 4 and 8 bytes are converted; any other length keeps "-" for
						// the numbers, while the string entry stays set.
						if (parameters.Length == 1)
						{
							sbyte psbyte = (sbyte)parameters[0];
							byte pubyte = parameters[0];
							signedIntToolStripMenuItem.Text = "signed: " + psbyte.ToString();
							unsignedIntToolStripMenuItem.Text = "unsigned: " + pubyte.ToString();
							floatToolStripMenuItem.Text = "float: -";
						}else if (parameters.Length == 2)
						{
							short pshort = BitConverter.ToInt16(parameters, 0);
							ushort pushort = BitConverter.ToUInt16(parameters, 0);
							signedIntToolStripMenuItem.Text = "signed: " + pshort.ToString();
							unsignedIntToolStripMenuItem.Text = "unsigned: " + pushort.ToString();
							floatToolStripMenuItem.Text = "float: -";
						}else if (parameters.Length == 4)
						{
							int pint = BitConverter.ToInt32(parameters, 0);
							uint puint = BitConverter.ToUInt32(parameters, 0);
							float psingle = BitConverter.ToSingle(parameters, 0);
							signedIntToolStripMenuItem.Text = "signed: " + pint.ToString();
							unsignedIntToolStripMenuItem.Text = "unsigned: " + puint.ToString();
							floatToolStripMenuItem.Text = "float: " + psingle.ToString();
						}else if(parameters.Length == 8)
						{
							// Eight bytes are shown only as a double; the integer entries stay
							// "-".
							double pdouble = BitConverter.ToDouble(parameters, 0);
							signedIntToolStripMenuItem.Text = "signed: -";
							unsignedIntToolStripMenuItem.Text = "unsigned: -";
							floatToolStripMenuItem.Text = "float: " + pdouble.ToString();
						}
					}
					catch (System.Exception)
					{
					}
				}
				catch (System.Exception)
				{
				}
			}
		}

		private void copyToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if (MonitorWindow.SelectionLength > 0)
				MonitorWindow.Copy();
		}

		private void Form1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.F3: /// Find Next
					RichTextBoxFinds mode = RichTextBoxFinds.None;
					// Ctrl+F3 first takes the selected text as the search string; Shift+F3
					// searches backward from the selection.
					if ((e.Modifiers & Keys.Control) > 0)
						this.SearchString = MonitorWindow.SelectedText;
					if ((e.Modifiers & Keys.Shift) > 0)
						mode |= RichTextBoxFinds.Reverse;
					Find(mode);
					e.Handled = true;
					break;
				case Keys.F:	/// Find
					if ((e.Modifiers & Keys.Control) > 0)
					{
						this.SearchString = MonitorWindow.SelectedText;
						// The find dialog gets this form so that it can use SearchString and Find.
						FindForm findForm = new FindForm(this);
						findForm.Show(this);
						e.Handled = true;
					}
					break;
			}
		}

		public void Find(RichTextBoxFinds mode)
		{
			// A forward search runs from the end of the current selection to the end of the text;
			// a reverse search runs from the start of the text up to the selection start, so
			// repeated calls step through matches.
			int startIndex = 0;
			int endIndex = 0;
			// from current selection
			if ((mode & RichTextBoxFinds.Reverse) > 0)
			{
				startIndex = 0;
				endIndex = MonitorWindow.SelectionStart;
			}
			else
			{
				startIndex = MonitorWindow.SelectionStart + MonitorWindow.SelectionLength;
				endIndex = MonitorWindow.Text.Length;
			}

			// An empty or null search string gives the same sound as no match.
			if (!String.IsNullOrEmpty(SearchString))
			{
				int found = MonitorWindow.Find(m_SearchString, startIndex, endIndex, mode);
				if (found < 0)
				{
					System.Media.SystemSounds.Asterisk.Play();
				}
				else
				{	// Mono's Find does not select what it found
					MonitorWindow.Select(found, m_SearchString.Length);
					MonitorWindow.Focus();
				}
			}
			else
			{
				System.Media.SystemSounds.Asterisk.Play();
			}
		}

		// Restricts the types a loaded monitor file may instantiate.
		private sealed class MonitorFileBinder : System.Runtime.Serialization.SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Resolves the name from the stream; a name that cannot be resolved or is not
				// allowed throws, which ends the whole load.
				Type type = Type.GetType(typeName + ", " + assemblyName);
				if (type != null && IsAllowed(type))
					return type;
				throw new System.Runtime.Serialization.SerializationException("Type not allowed: " + typeName);
			}

			/// <summary>
			/// Arrays are judged by their element type and generic types by every type argument;
			/// delegates are always refused.
			/// </summary>
			private static bool IsAllowed(Type type)
			{
				if (type.IsArray)
					return IsAllowed(type.GetElementType());
				if (typeof(Delegate).IsAssignableFrom(type))
					return false;
				if (type.IsGenericType)
				{
					foreach (Type argument in type.GetGenericArguments())
					{
						if (!IsAllowed(argument))
							return false;
					}
				}
				// Reached for generic types only after every argument passed: List<MonitorMessage>
				// passes through its argument from this assembly, then through List's own
				// namespace.
				if (type.Assembly == typeof(Form1).Assembly || type.Assembly == typeof(CZCom_MonitorMode).Assembly || type.Assembly == typeof(MTBConnection).Assembly)
					return true;
				// Core library types pass only when public and in System or
				// System.Collections.Generic; everything else is refused.
				if (type.Assembly == typeof(object).Assembly)
					return (type.IsPublic || type.IsNestedPublic) && (type.Namespace == "System" || type.Namespace == "System.Collections.Generic");
				return false;
			}
		}
	}
}
