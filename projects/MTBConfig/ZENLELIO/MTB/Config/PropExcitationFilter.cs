/*
 * Shows the excitation ranges of up to four Area child elements of the configuration node as
 * read-only labels, one label pair per area. activate builds each "low - high" text through
 * getValue, which turns a value of 4095 or more into "oo".
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
  public class PropExcitationFilter : PropBase
  {
    /// <summary>
    /// Contructor
    /// </summary>
    /// <param name="configTreeNode">The tree node</param>
    /// <param name="configurationXmlNode">The XMl node of configuration</param>
    /// <param name="componentsXmlNode">The respective component XML node</param>
    /// <param name="userComponentsXmlNode">The referenced component XML node</param>
    /// <param name="MTBConfiguration">The system object</param>
    public PropExcitationFilter(TreeNode configTreeNode,
                       XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode,
                       IMTBConfiguration MTBConfiguration)
      : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
    {
      InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropExcitationFilter));
      this.labelArea4 = new System.Windows.Forms.Label();
      this.labelArea3 = new System.Windows.Forms.Label();
      this.labelArea2 = new System.Windows.Forms.Label();
      this.labelArea1 = new System.Windows.Forms.Label();
      this.lblVal4 = new System.Windows.Forms.Label();
      this.lblVal3 = new System.Windows.Forms.Label();
      this.lblVal2 = new System.Windows.Forms.Label();
      this.lblVal1 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.groupBoxBase.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBoxBase
      // 
      this.groupBoxBase.Controls.Add(this.labelArea4);
      this.groupBoxBase.Controls.Add(this.labelArea3);
      this.groupBoxBase.Controls.Add(this.labelArea2);
      this.groupBoxBase.Controls.Add(this.labelArea1);
      this.groupBoxBase.Controls.Add(this.lblVal4);
      this.groupBoxBase.Controls.Add(this.lblVal3);
      this.groupBoxBase.Controls.Add(this.lblVal2);
      this.groupBoxBase.Controls.Add(this.lblVal1);
      this.groupBoxBase.Controls.Add(this.label1);
      // 
      // labelArea4
      // 
      this.labelArea4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.labelArea4, "labelArea4");
      this.labelArea4.Name = "labelArea4";
      // 
      // labelArea3
      // 
      this.labelArea3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.labelArea3, "labelArea3");
      this.labelArea3.Name = "labelArea3";
      // 
      // labelArea2
      // 
      this.labelArea2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.labelArea2, "labelArea2");
      this.labelArea2.Name = "labelArea2";
      // 
      // labelArea1
      // 
      this.labelArea1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.labelArea1, "labelArea1");
      this.labelArea1.Name = "labelArea1";
      // 
      // lblVal4
      // 
      this.lblVal4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.lblVal4, "lblVal4");
      this.lblVal4.Name = "lblVal4";
      // 
      // lblVal3
      // 
      this.lblVal3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.lblVal3, "lblVal3");
      this.lblVal3.Name = "lblVal3";
      // 
      // lblVal2
      // 
      this.lblVal2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.lblVal2, "lblVal2");
      this.lblVal2.Name = "lblVal2";
      // 
      // lblVal1
      // 
      this.lblVal1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.lblVal1, "lblVal1");
      this.lblVal1.Name = "lblVal1";
      // 
      // label1
      // 
      this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // PropExcitationFilter
      // 
      this.Name = "PropExcitationFilter";
      this.groupBoxBase.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    /// <summary>
    /// The activate method will be called after the tree node is selected.
    /// Use this overload for lazy creation if the overhead for the creation of the
    /// controls could lead to unnecessary workload if not needed (e.g PropFilter)
    /// </summary>
    public override void activate()
    {
      base.activate();

      // Area 1 stays visible and shows " - " when there are no areas; areas 2 to 4 are hidden when
      // absent, and nothing here sets them visible again.
      XmlNodeList xmlFilterTurretList = configurationXmlNode.SelectNodes("Area");
      if (xmlFilterTurretList.Count > 0)
      {
        // Example: ExcitationLow 350 and ExcitationHigh 4095 give "350 - oo". Area elements past
        // the fourth are not shown.
        lblVal1.Text = getValue(xmlFilterTurretList[0], "ExcitationLow") + " - " + getValue(xmlFilterTurretList[0], "ExcitationHigh");
      }
      else
      {
        lblVal1.Text = " - ";
      }
      if (xmlFilterTurretList.Count > 1)
      {
        lblVal2.Text = getValue(xmlFilterTurretList[1], "ExcitationLow") + " - " + getValue(xmlFilterTurretList[1], "ExcitationHigh");
      }
      else
      {
        lblVal2.Visible = false;
        labelArea2.Visible = false;
      }
      if (xmlFilterTurretList.Count > 2)
      {
        lblVal3.Text = getValue(xmlFilterTurretList[2], "ExcitationLow") + " - " + getValue(xmlFilterTurretList[2], "ExcitationHigh");
      }
      else
      {
        lblVal3.Visible = false;
        labelArea3.Visible = false;
      }
      if (xmlFilterTurretList.Count > 3)
      {
        lblVal4.Text = getValue(xmlFilterTurretList[3], "ExcitationLow") + " - " + getValue(xmlFilterTurretList[3], "ExcitationHigh");
      }
      else
      {
        lblVal4.Visible = false;
        labelArea4.Visible = false;
      }
    }

    /// <summary>
    /// Returns the inner text of the named child element, or an empty string when it is missing.
    /// Non-empty text is parsed as an invariant-culture integer, so non-numeric text throws
    /// FormatException; values of 4095 or more become "oo", otherwise the original text is returned
    /// unchanged, e.g. "0480" stays "0480".
    /// </summary>
    private string getValue(XmlNode n, string entry)
    {
      string val = "";

      if (n[entry] != null)
      {
        val = n[entry].InnerText;
      }

      // An empty value counts as 0, which is below 4095, so it is returned as an empty string.
      int intValue = 0; // Default to 0 if nothing is defined
      if (val.Length > 0)
      {
        intValue = int.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
      }
      if (intValue >= 4095)
      {
        val = "oo";
      }

      return val;
    }

    private Label labelArea4;
    private Label labelArea3;
    private Label labelArea2;
    private Label labelArea1;
    private Label lblVal4;
    private Label lblVal3;
    private Label lblVal2;
    private Label lblVal1;
    private Label label1;
    private IContainer components;
  }
}
