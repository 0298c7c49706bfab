/*
 * A property page that shows one reflector entry from the configuration XML. It only displays
 * values and does not write them back. The constructor collects the per-row labels into three
 * parallel arrays. init builds the caption for the tree node and the group box from the node's
 * attributes and elements. activate fills up to four rows with excitation, beamsplitter and
 * emission values taken from the Area child nodes, then shows yes or no for one bit of Features.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
	public class PropReflector : PropBase
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblEmm1;
		private System.Windows.Forms.Label lblBS1;
		private System.Windows.Forms.Label lblExc1;
		private System.Windows.Forms.Label lblEmm2;
		private System.Windows.Forms.Label lblBS2;
		private System.Windows.Forms.Label lblExc2;
		private System.Windows.Forms.Label lblEmm3;
		private System.Windows.Forms.Label lblBS3;
		private System.Windows.Forms.Label lblExc3;
		private System.Windows.Forms.Label lblEmm4;
		private System.Windows.Forms.Label lblBS4;
		private System.Windows.Forms.Label lblExc4;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label19;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Exc, BS and Emm are parallel arrays: index i holds the labels of display row i, which
		/// shows the i-th Area node.
		/// </summary>
		Label[] Exc;
		Label[] BS;
		private System.Windows.Forms.Label labelTIRF;
		private System.Windows.Forms.Label label4;
		Label[] Emm;

		public PropReflector(TreeNode configTreeNode, XmlNode configurationXmlNode
						   , XPathNavigator componentsXmlNode
						   , XmlNode userComponentsXmlNode, ZENLELIO.MTB.Api.IMTBConfiguration MTBConfiguration)
						   : base(configTreeNode, configurationXmlNode
							   , componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// These arrays must be filled after InitializeComponent, because the label fields are
			// null until it has run.
			Exc = new Label[] { lblExc1, lblExc2, lblExc3, lblExc4 };
			BS = new Label[] { lblBS1, lblBS2, lblBS3, lblBS4 };
			Emm = new Label[] { lblEmm1, lblEmm2, lblEmm3, lblEmm4 };
		}

		public override void init()
		{
			base.init();

			// Only nodes whose Type is exactly "Reflector" get a new caption; any other type keeps
			// the caption the base class set.
			if (MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["Type"]) == "Reflector")
			{
				// set the name of the UI element
				string name = ((IHierarchy)configTreeNode.Parent.Tag).getChild(myChildId).prefix;
				name += ": ";
				// Names starting with "User." skip the short name and the HE marker, giving the
				// form prefix + ": " + LongName.
				if (!MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["Name"]).StartsWith("User."))
				{
					name += MTBConfigUtil.GetInnerText(configurationXmlNode["ShortName1"]);
					name += " ";
					// is HE capable ?
					string feature = MTBConfigUtil.GetInnerText(configurationXmlNode["Features"]);
					// Bit 0 of Features adds the "HE " marker, so Features "3" gives 3 & 1 = 1. An
					// empty Features is not parsed, but non-numeric text makes int.Parse throw.
					if (feature.Length > 0 && 
						((int.Parse(feature, CultureInfo.InvariantCulture) & 1) > 0))
					{
						name += "HE ";
					}
				}
				name += MTBConfigUtil.GetInnerText(configurationXmlNode["LongName"]);
				configTreeNode.Text = name;
				groupBoxBase.Text = name;
			}
		}

		/// <summary>
		/// Returns the InnerText of the named child, or "" if that child is missing. Any value of
		/// 4095 or more is shown as "oo". For example, "488" stays "488" and "4095" becomes "oo".
		/// </summary>
		private string getValue(XmlNode n, string entry)
		{
			string s = "";
			if (n[entry] != null)
				s = n[entry].InnerText;
			int sval = 0;
			if (s.Length > 0)
				sval = int.Parse(s, CultureInfo.InvariantCulture);
			if (sval >= 4095)
				s = "oo";
			return s;
		}

		public override void activate()
		{
			int i = 0;
			// Area nodes fill rows 0 to 3 in document order. With fewer than four Areas, the
			// remaining rows keep their previous text. A fifth Area would index past the
			// four-element arrays and throw IndexOutOfRangeException.
			foreach (XmlNode n in configurationXmlNode.SelectNodes("Area"))
			{
				Exc[i].Text = getValue(n, "ExcitationLow") + " - "
				+ getValue(n, "ExcitationHigh");
				BS[i].Text = getValue(n, "Beamsplitter");
				Emm[i].Text = getValue(n, "EmissionLow") + " - "
				+ getValue(n, "EmissionHigh");
				i++;
			}
			string feature = MTBConfigUtil.GetInnerText(configurationXmlNode["Features"]);
			// Bit 1 (value 2) of Features decides the label text: Features "2" or "3" shows yes,
			// and "1" or an empty value shows no.
			if (feature.Length > 0 && 
			   ((int.Parse(feature, CultureInfo.InvariantCulture) & 2) > 0))
			{
				labelTIRF.Text = MTBConfigResource.GetResString("yes");
			}
			else
			{
				labelTIRF.Text = MTBConfigResource.GetResString("no");
			}
			// The base activate runs only after all labels have been filled.
			base.activate();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) 
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
			
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropReflector));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.lblEmm1 = new System.Windows.Forms.Label();
			this.lblBS1 = new System.Windows.Forms.Label();
			this.lblExc1 = new System.Windows.Forms.Label();
			this.lblEmm2 = new System.Windows.Forms.Label();
			this.lblBS2 = new System.Windows.Forms.Label();
			this.lblExc2 = new System.Windows.Forms.Label();
			this.lblEmm3 = new System.Windows.Forms.Label();
			this.lblBS3 = new System.Windows.Forms.Label();
			this.lblExc3 = new System.Windows.Forms.Label();
			this.lblEmm4 = new System.Windows.Forms.Label();
			this.lblBS4 = new System.Windows.Forms.Label();
			this.lblExc4 = new System.Windows.Forms.Label();
			this.label16 = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.label18 = new System.Windows.Forms.Label();
			this.label19 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.labelTIRF = new System.Windows.Forms.Label();
			this.groupBoxBase.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxBase
			// 
			resources.ApplyResources(this.groupBoxBase, "groupBoxBase");
			this.groupBoxBase.Controls.Add(this.labelTIRF);
			this.groupBoxBase.Controls.Add(this.label4);
			this.groupBoxBase.Controls.Add(this.label16);
			this.groupBoxBase.Controls.Add(this.label17);
			this.groupBoxBase.Controls.Add(this.label18);
			this.groupBoxBase.Controls.Add(this.label19);
			this.groupBoxBase.Controls.Add(this.lblEmm4);
			this.groupBoxBase.Controls.Add(this.lblBS4);
			this.groupBoxBase.Controls.Add(this.lblExc4);
			this.groupBoxBase.Controls.Add(this.lblEmm3);
			this.groupBoxBase.Controls.Add(this.lblBS3);
			this.groupBoxBase.Controls.Add(this.lblExc3);
			this.groupBoxBase.Controls.Add(this.lblEmm2);
			this.groupBoxBase.Controls.Add(this.lblBS2);
			this.groupBoxBase.Controls.Add(this.lblExc2);
			this.groupBoxBase.Controls.Add(this.lblEmm1);
			this.groupBoxBase.Controls.Add(this.lblBS1);
			this.groupBoxBase.Controls.Add(this.lblExc1);
			this.groupBoxBase.Controls.Add(this.label3);
			this.groupBoxBase.Controls.Add(this.label2);
			this.groupBoxBase.Controls.Add(this.label1);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label2.Name = "label2";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label3.Name = "label3";
			// 
			// lblEmm1
			// 
			resources.ApplyResources(this.lblEmm1, "lblEmm1");
			this.lblEmm1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblEmm1.Name = "lblEmm1";
			// 
			// lblBS1
			// 
			resources.ApplyResources(this.lblBS1, "lblBS1");
			this.lblBS1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblBS1.Name = "lblBS1";
			// 
			// lblExc1
			// 
			resources.ApplyResources(this.lblExc1, "lblExc1");
			this.lblExc1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblExc1.Name = "lblExc1";
			// 
			// lblEmm2
			// 
			resources.ApplyResources(this.lblEmm2, "lblEmm2");
			this.lblEmm2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblEmm2.Name = "lblEmm2";
			// 
			// lblBS2
			// 
			resources.ApplyResources(this.lblBS2, "lblBS2");
			this.lblBS2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblBS2.Name = "lblBS2";
			// 
			// lblExc2
			// 
			resources.ApplyResources(this.lblExc2, "lblExc2");
			this.lblExc2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblExc2.Name = "lblExc2";
			// 
			// lblEmm3
			// 
			resources.ApplyResources(this.lblEmm3, "lblEmm3");
			this.lblEmm3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblEmm3.Name = "lblEmm3";
			// 
			// lblBS3
			// 
			resources.ApplyResources(this.lblBS3, "lblBS3");
			this.lblBS3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblBS3.Name = "lblBS3";
			// 
			// lblExc3
			// 
			resources.ApplyResources(this.lblExc3, "lblExc3");
			this.lblExc3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblExc3.Name = "lblExc3";
			// 
			// lblEmm4
			// 
			resources.ApplyResources(this.lblEmm4, "lblEmm4");
			this.lblEmm4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblEmm4.Name = "lblEmm4";
			// 
			// lblBS4
			// 
			resources.ApplyResources(this.lblBS4, "lblBS4");
			this.lblBS4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblBS4.Name = "lblBS4";
			// 
			// lblExc4
			// 
			resources.ApplyResources(this.lblExc4, "lblExc4");
			this.lblExc4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblExc4.Name = "lblExc4";
			// 
			// label16
			// 
			resources.ApplyResources(this.label16, "label16");
			this.label16.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label16.Name = "label16";
			// 
			// label17
			// 
			resources.ApplyResources(this.label17, "label17");
			this.label17.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label17.Name = "label17";
			// 
			// label18
			// 
			resources.ApplyResources(this.label18, "label18");
			this.label18.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label18.Name = "label18";
			// 
			// label19
			// 
			resources.ApplyResources(this.label19, "label19");
			this.label19.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label19.Name = "label19";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// labelTIRF
			// 
			resources.ApplyResources(this.labelTIRF, "labelTIRF");
			this.labelTIRF.Name = "labelTIRF";
			// 
			// PropReflector
			// 
			resources.ApplyResources(this, "$this");
			this.Name = "PropReflector";
			this.groupBoxBase.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
