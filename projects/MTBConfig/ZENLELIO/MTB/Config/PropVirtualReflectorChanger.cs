/*
 * A property page built on PropBase that only lays out thirteen labels inside the inherited
 * groupBoxBase. Both constructors build the same controls, and the second first passes the tree
 * node, XML nodes and configuration interface to the base class.
 */
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
  /// <summary>
  /// Shows a fixed reflector changer layout. Texts and positions all come from resources, and no
  /// configuration value is read or written.
  /// </summary>
  public class PropVirtualReflectorChanger : PropBase
  {
    #region designer section

    /// <summary>
    /// Disposes the designer container only on an explicit Dispose call, where disposing is true,
    /// and in every case passes the call on to the base class.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Label1 has no border. The twelve bordered labels form the positions of the layout. Their
    /// order in Controls sets the z-order, so keep it when editing.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropVirtualReflectorChanger));
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.label7 = new System.Windows.Forms.Label();
      this.label8 = new System.Windows.Forms.Label();
      this.label9 = new System.Windows.Forms.Label();
      this.label10 = new System.Windows.Forms.Label();
      this.label11 = new System.Windows.Forms.Label();
      this.label12 = new System.Windows.Forms.Label();
      this.label13 = new System.Windows.Forms.Label();
      this.groupBoxBase.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBoxBase
      // 
      this.groupBoxBase.Controls.Add(this.label10);
      this.groupBoxBase.Controls.Add(this.label11);
      this.groupBoxBase.Controls.Add(this.label12);
      this.groupBoxBase.Controls.Add(this.label13);
      this.groupBoxBase.Controls.Add(this.label6);
      this.groupBoxBase.Controls.Add(this.label7);
      this.groupBoxBase.Controls.Add(this.label8);
      this.groupBoxBase.Controls.Add(this.label9);
      this.groupBoxBase.Controls.Add(this.label5);
      this.groupBoxBase.Controls.Add(this.label4);
      this.groupBoxBase.Controls.Add(this.label3);
      this.groupBoxBase.Controls.Add(this.label2);
      this.groupBoxBase.Controls.Add(this.label1);
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // label2
      // 
      this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // label3
      // 
      this.label3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // label4
      // 
      this.label4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // label5
      // 
      this.label5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      // 
      // label6
      // 
      this.label6.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.label6, "label6");
      this.label6.Name = "label6";
      // 
      // label7
      // 
      this.label7.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.label7, "label7");
      this.label7.Name = "label7";
      // 
      // label8
      // 
      this.label8.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.label8, "label8");
      this.label8.Name = "label8";
      // 
      // label9
      // 
      this.label9.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.label9, "label9");
      this.label9.Name = "label9";
      // 
      // label10
      // 
      this.label10.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.label10, "label10");
      this.label10.Name = "label10";
      // 
      // label11
      // 
      this.label11.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.label11, "label11");
      this.label11.Name = "label11";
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
      // PropVirtualReflectorChanger
      // 
      this.Name = "PropVirtualReflectorChanger";
      this.groupBoxBase.ResumeLayout(false);
      this.groupBoxBase.PerformLayout();
      this.ResumeLayout(false);

    }

    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.Label label11;
    private System.Windows.Forms.Label label12;
    private System.Windows.Forms.Label label13;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label1;
    #endregion designer section

    /// <summary>
    /// Builds the same controls but gives the base class no configuration nodes.
    /// </summary>
    public PropVirtualReflectorChanger()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The base constructor runs before InitializeComponent, which then adds the labels to the
    /// inherited groupBoxBase.
    /// </summary>
    public PropVirtualReflectorChanger(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
      : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
    {
      // load up the user interface controls
      InitializeComponent();
    }

    protected XmlNode[] deviceNodesForSimulationSettings;
  }
}
