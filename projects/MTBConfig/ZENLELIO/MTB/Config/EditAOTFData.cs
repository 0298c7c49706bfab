/*
 * Lets the user edit two sets of up to six laser-line rows, one master and one slave, and saves
 * them into the user-components XML held by the MTB configuration. The constructor parses that XML
 * into XmlUserComponents and fills each row from the attributes of the matching LaserLine node. On
 * OK, the existing LaserLines element is replaced with one rebuilt from the valid rows, and the
 * whole document is written back. Cancel closes the form without writing anything.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Summary description for EditAOTFData.
	/// </summary>
	public class EditAOTFData : Form
	{
		private Button buttonOK;
		private UCAOTFData ucAOTF1W1;
		private UCAOTFData ucAOTF1W2;
		private Label label1;
		private Label label2;
		private Label label3;
		private Label label4;
		private UCAOTFData ucAOTF2W2;
		private UCAOTFData ucAOTF1W3;
		private UCAOTFData ucAOTF1W6;
		private UCAOTFData ucAOTF1W5;
		private UCAOTFData ucAOTF1W4;
		private UCAOTFData ucAOTF2W6;
		private UCAOTFData ucAOTF2W5;
		private UCAOTFData ucAOTF2W4;
		private UCAOTFData ucAOTF2W3;
		private Label label5;
		private UCAOTFData ucAOTF2W1;
		private Button buttonCancel;
		private IMTBConfiguration m_MTBConfiguration = null;
		private XmlDocument m_XmlConfiguration;
		private Label label6;
		/// <summary>
		/// The constructor loads this document and buttonOK_Click edits and writes it back, so any
		/// other content under UserComponents is kept.
		/// </summary>
		private XmlDocument XmlUserComponents;

		public EditAOTFData(IMTBConfiguration MTBConfiguration, XmlDocument XmlConfiguration)
		{
			m_XmlConfiguration = XmlConfiguration;
			m_MTBConfiguration = MTBConfiguration;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			XmlUserComponents = new XmlDocument();
			XmlUserComponents.LoadXml( MTBConfiguration.ReadUserComponents());
			// Only the first six nodes in each list are used. A row with no matching node keeps
			// the empty strings set by the designer; for example, three master lines fill rows 1–3
			// and leave rows 4–6 blank.
			XmlNodeList listM = XmlUserComponents.SelectNodes("/UserComponents/LaserLines/MasterAOTF/LaserLine");
			if (listM.Count > 0) SetLaserLineData(ucAOTF1W1, listM[0]);
			if (listM.Count > 1) SetLaserLineData(ucAOTF1W2, listM[1]);
			if (listM.Count > 2) SetLaserLineData(ucAOTF1W3, listM[2]);
			if (listM.Count > 3) SetLaserLineData(ucAOTF1W4, listM[3]);
			if (listM.Count > 4) SetLaserLineData(ucAOTF1W5, listM[4]);
			if (listM.Count > 5) SetLaserLineData(ucAOTF1W6, listM[5]);

			XmlNodeList listS = XmlUserComponents.SelectNodes("/UserComponents/LaserLines/SlaveAOTF/LaserLine");
			if (listS.Count > 0) SetLaserLineData(ucAOTF2W1, listS[0]);
			if (listS.Count > 1) SetLaserLineData(ucAOTF2W2, listS[1]);
			if (listS.Count > 2) SetLaserLineData(ucAOTF2W3, listS[2]);
			if (listS.Count > 3) SetLaserLineData(ucAOTF2W4, listS[3]);
			if (listS.Count > 4) SetLaserLineData(ucAOTF2W5, listS[4]);
			if (listS.Count > 5) SetLaserLineData(ucAOTF2W6, listS[5]);
		}

		/// <summary>
		/// Copies the Wavelength, AOTFFrequency and MaxPower attributes into the row's fields. A
		/// null node leaves the row unchanged.
		/// </summary>
		private void SetLaserLineData(UCAOTFData uc, XmlNode n)
		{
			if (n != null)
			{
				uc.Wavelength = MTBConfigUtil.GetInnerText(n.Attributes["Wavelength"]);
				uc.Frequency = MTBConfigUtil.GetInnerText(n.Attributes["AOTFFrequency"]);
				uc.Power = MTBConfigUtil.GetInnerText(n.Attributes["MaxPower"]);
			}
		}	

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditAOTFData));
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.ucAOTF2W6 = new ZENLELIO.MTB.Config.UCAOTFData();
			this.ucAOTF2W5 = new ZENLELIO.MTB.Config.UCAOTFData();
			this.ucAOTF2W4 = new ZENLELIO.MTB.Config.UCAOTFData();
			this.ucAOTF2W3 = new ZENLELIO.MTB.Config.UCAOTFData();
			this.ucAOTF2W2 = new ZENLELIO.MTB.Config.UCAOTFData();
			this.ucAOTF2W1 = new ZENLELIO.MTB.Config.UCAOTFData();
			this.ucAOTF1W6 = new ZENLELIO.MTB.Config.UCAOTFData();
			this.ucAOTF1W5 = new ZENLELIO.MTB.Config.UCAOTFData();
			this.ucAOTF1W4 = new ZENLELIO.MTB.Config.UCAOTFData();
			this.ucAOTF1W3 = new ZENLELIO.MTB.Config.UCAOTFData();
			this.ucAOTF1W2 = new ZENLELIO.MTB.Config.UCAOTFData();
			this.ucAOTF1W1 = new ZENLELIO.MTB.Config.UCAOTFData();
			this.label6 = new System.Windows.Forms.Label();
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
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// ucAOTF2W6
			// 
			this.ucAOTF2W6.Frequency = "";
			resources.ApplyResources(this.ucAOTF2W6, "ucAOTF2W6");
			this.ucAOTF2W6.Name = "ucAOTF2W6";
			this.ucAOTF2W6.Power = "";
			this.ucAOTF2W6.Wavelength = "";
			// 
			// ucAOTF2W5
			// 
			this.ucAOTF2W5.Frequency = "";
			resources.ApplyResources(this.ucAOTF2W5, "ucAOTF2W5");
			this.ucAOTF2W5.Name = "ucAOTF2W5";
			this.ucAOTF2W5.Power = "";
			this.ucAOTF2W5.Wavelength = "";
			// 
			// ucAOTF2W4
			// 
			this.ucAOTF2W4.Frequency = "";
			resources.ApplyResources(this.ucAOTF2W4, "ucAOTF2W4");
			this.ucAOTF2W4.Name = "ucAOTF2W4";
			this.ucAOTF2W4.Power = "";
			this.ucAOTF2W4.Wavelength = "";
			// 
			// ucAOTF2W3
			// 
			this.ucAOTF2W3.Frequency = "";
			resources.ApplyResources(this.ucAOTF2W3, "ucAOTF2W3");
			this.ucAOTF2W3.Name = "ucAOTF2W3";
			this.ucAOTF2W3.Power = "";
			this.ucAOTF2W3.Wavelength = "";
			// 
			// ucAOTF2W2
			// 
			this.ucAOTF2W2.Frequency = "";
			resources.ApplyResources(this.ucAOTF2W2, "ucAOTF2W2");
			this.ucAOTF2W2.Name = "ucAOTF2W2";
			this.ucAOTF2W2.Power = "";
			this.ucAOTF2W2.Wavelength = "";
			// 
			// ucAOTF2W1
			// 
			this.ucAOTF2W1.Frequency = "";
			resources.ApplyResources(this.ucAOTF2W1, "ucAOTF2W1");
			this.ucAOTF2W1.Name = "ucAOTF2W1";
			this.ucAOTF2W1.Power = "";
			this.ucAOTF2W1.Wavelength = "";
			// 
			// ucAOTF1W6
			// 
			this.ucAOTF1W6.Frequency = "";
			resources.ApplyResources(this.ucAOTF1W6, "ucAOTF1W6");
			this.ucAOTF1W6.Name = "ucAOTF1W6";
			this.ucAOTF1W6.Power = "";
			this.ucAOTF1W6.Wavelength = "";
			// 
			// ucAOTF1W5
			// 
			this.ucAOTF1W5.Frequency = "";
			resources.ApplyResources(this.ucAOTF1W5, "ucAOTF1W5");
			this.ucAOTF1W5.Name = "ucAOTF1W5";
			this.ucAOTF1W5.Power = "";
			this.ucAOTF1W5.Wavelength = "";
			// 
			// ucAOTF1W4
			// 
			this.ucAOTF1W4.Frequency = "";
			resources.ApplyResources(this.ucAOTF1W4, "ucAOTF1W4");
			this.ucAOTF1W4.Name = "ucAOTF1W4";
			this.ucAOTF1W4.Power = "";
			this.ucAOTF1W4.Wavelength = "";
			// 
			// ucAOTF1W3
			// 
			this.ucAOTF1W3.Frequency = "";
			resources.ApplyResources(this.ucAOTF1W3, "ucAOTF1W3");
			this.ucAOTF1W3.Name = "ucAOTF1W3";
			this.ucAOTF1W3.Power = "";
			this.ucAOTF1W3.Wavelength = "";
			// 
			// ucAOTF1W2
			// 
			this.ucAOTF1W2.Frequency = "";
			resources.ApplyResources(this.ucAOTF1W2, "ucAOTF1W2");
			this.ucAOTF1W2.Name = "ucAOTF1W2";
			this.ucAOTF1W2.Power = "";
			this.ucAOTF1W2.Wavelength = "";
			// 
			// ucAOTF1W1
			// 
			this.ucAOTF1W1.Frequency = "";
			resources.ApplyResources(this.ucAOTF1W1, "ucAOTF1W1");
			this.ucAOTF1W1.Name = "ucAOTF1W1";
			this.ucAOTF1W1.Power = "";
			this.ucAOTF1W1.Wavelength = "";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// EditAOTFData
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.buttonCancel;
			this.ControlBox = false;
			this.Controls.Add(this.label6);
			this.Controls.Add(this.ucAOTF2W6);
			this.Controls.Add(this.ucAOTF2W5);
			this.Controls.Add(this.ucAOTF2W4);
			this.Controls.Add(this.ucAOTF2W3);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.ucAOTF2W2);
			this.Controls.Add(this.ucAOTF2W1);
			this.Controls.Add(this.ucAOTF1W6);
			this.Controls.Add(this.ucAOTF1W5);
			this.Controls.Add(this.ucAOTF1W4);
			this.Controls.Add(this.ucAOTF1W3);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.ucAOTF1W2);
			this.Controls.Add(this.ucAOTF1W1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditAOTFData";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private void buttonOK_Click(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			XmlNode nodeUC = XmlUserComponents.SelectSingleNode("/UserComponents");
			XmlNode nLL = nodeUC["LaserLines"];
			// The old element is removed first, so the document never holds two LaserLines
			// elements.
			if (nLL != null) nodeUC.RemoveChild(nLL);
			StringBuilder sb = new StringBuilder();
			sb.Append("<LaserLines><MasterAOTF>");
			AppendLaserLineData(ucAOTF1W1, sb);
			AppendLaserLineData(ucAOTF1W2, sb);
			AppendLaserLineData(ucAOTF1W3, sb);
			AppendLaserLineData(ucAOTF1W4, sb);
			AppendLaserLineData(ucAOTF1W5, sb);
			AppendLaserLineData(ucAOTF1W6, sb);
			sb.Append("</MasterAOTF><SlaveAOTF>");
			AppendLaserLineData(ucAOTF2W1, sb);
			AppendLaserLineData(ucAOTF2W2, sb);
			AppendLaserLineData(ucAOTF2W3, sb);
			AppendLaserLineData(ucAOTF2W4, sb);
			AppendLaserLineData(ucAOTF2W5, sb);
			AppendLaserLineData(ucAOTF2W6, sb);
			sb.Append("</SlaveAOTF></LaserLines>");
			// The new element is parsed in its own document and then imported, because XmlDocument
			// rejects a node that belongs to another document.
			XmlDocument docTmp = new XmlDocument();
			docTmp.LoadXml(sb.ToString());
			XmlNode newNode = XmlUserComponents.ImportNode(docTmp.DocumentElement, true);
			nodeUC.AppendChild(newNode);
			// The whole document is written, not just LaserLines.
			m_MTBConfiguration.WriteUserComponents(XmlUserComponents.OuterXml);
			Cursor.Current = Cursors.Default;
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Rows for which IsValid returns false are skipped, so rows move up when saved. For
		/// example, if only rows 1 and 3 are valid, they become the first and second LaserLine and
		/// reload into rows 1 and 2.
		/// </summary>
		private void AppendLaserLineData(UCAOTFData uc, StringBuilder sb)
		{
			if (uc.IsValid())
			{
				sb.AppendFormat(@"<LaserLine Wavelength='{0}' AOTFFrequency='{1}' MaxPower='{2}'/>", 
					uc.Wavelength, uc.Frequency, uc.Power);
			}
		}

		/// <summary>
		/// Nothing is written, so the stored configuration stays as it was.
		/// </summary>
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}
	}
}
