/*
 * Fills an objective's property page with magnification, aperture, order number, working distance,
 * contrast methods, immersion and features from the configuration node and from the matching
 * catalog node in componentsXmlNode. Where the catalog offers both DIC2 and DIC3, or several
 * immersions, radio buttons let the user choose, and their CheckedChanged handlers write the
 * choice back into the Contrast, TLDICPrism and Immersion elements. activate stores the contrast
 * list without DIC entries in m_ContrastMethodsBase, to which the DIC handler appends the chosen
 * variant. initFromConfig applies the DIC choice and immersion of another configuration, and init
 * deactivates a linked device.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
  public class PropObjective : PropBase
  {
    /// <summary>
    /// Contructor
    /// </summary>
    /// <param name="configTreeNode">The tree node</param>
    /// <param name="configurationXmlNode">The XMl node of configuration</param>
    /// <param name="componentsXmlNode">The respective component XML node</param>
    /// <param name="userComponentsXmlNode">The referenced component XML node</param>
    /// <param name="MTBConfiguration">The system object</param>
    public PropObjective(TreeNode configTreeNode,
                       XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode,
                       IMTBConfiguration MTBConfiguration)
      : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
    {
      InitializeComponent();
    }

    /// <summary>
    /// Contrast lists are comma-terminated, e.g. "BF,DIC2,DIC3,": if the incoming config's Contrast
    /// names DIC3 this becomes "BF,DIC3,", otherwise "BF,DIC2," and TLDICPrism takes the
    /// TLDICPrismHC value. Only entries followed by a comma are removed. Contrast must exist here,
    /// and in config when both variants are present; Immersion must exist in both, or a
    /// NullReferenceException follows.
    /// </summary>
    public override void initFromConfig(XmlNode config)
    {
      // If the configuration contains DIC2 and DIC3 then remove one of it
      String dicContrasts = configurationXmlNode["Contrast"].InnerText;
      if (dicContrasts.Contains("DIC2") && dicContrasts.Contains("DIC3"))
      {
        if (config["Contrast"].InnerText.Contains("DIC3"))
        {
          // use "High Resolution DIC
          configurationXmlNode["Contrast"].InnerText = dicContrasts.Replace("DIC2,", string.Empty);
        }
        else
        {
          // use "High Contrast DIC
          configurationXmlNode["Contrast"].InnerText = dicContrasts.Replace("DIC3,", string.Empty);
          if (configurationXmlNode["TLDICPrism"] != null)
          {
            configurationXmlNode["TLDICPrism"].InnerText = MTBConfigUtil.GetInnerText(configurationXmlNode["TLDICPrismHC"]);
          }
        }
      }

      configurationXmlNode["Immersion"].InnerText = config["Immersion"].InnerText;

      base.initFromConfig(config);
    }


    /// <summary>
    /// Initialize contrast methos with respect to the setup
    /// </summary>
    public override void init()
    {
      //The formalism for MyChildId of objective like devices is as follows
      //MyChildId = 
      //100-110 set a specific device with the MyChildId range (e.g. 800) to inactive
      //The device range is fixed from 100 - 110

      if (myChildId >= 100 && myChildId < 110)
      {
        // Example: MyChildId 103 gives 800 + 3 * 10 = 830; the range 100 to 109 maps to devices
        // 800 to 890 in steps of 10.
        int deviceMyChildId = 800 + ((myChildId - 100) * 10);

        // Searches the Device children of an ancestor Devices element for that MyChildId; when
        // none matches, nothing changes. This runs before base.init.
        XmlNode xmlDevice = configurationXmlNode.SelectSingleNode("ancestor::Devices/Device[@MyChildId='" + deviceMyChildId.ToString() + "']");
        if (xmlDevice != null)
        {
          MTBConfigUtil.SetAttribute(xmlDevice, "Active", "false");
        }
      }
      base.init();
    }

    public override void activate()
    {
      char[] separators = { ',' };

      lblMagnification.Text = MTBConfigUtil.GetInnerText(configurationXmlNode["Magnification"]) + "x";

      string aperture = MTBConfigUtil.GetInnerText(configurationXmlNode["Aperture"]);
      if (aperture == "-1")
      {
        aperture = string.Empty;
      }
      lblAperture.Text = aperture;

      lblOrderNr.Text = MTBConfigUtil.GetInnerText(configurationXmlNode["OrderNo"]);

      // Cleared first so a missing or unparsable value leaves the label empty; parse errors are
      // swallowed by the catch below.
      lblWorkingDistance.Text = string.Empty;
      string val = MTBConfigUtil.GetInnerText(configurationXmlNode["WorkingDistance"]);
      if (val.Length > 0)
      {
        try
        {
          // The stored number is divided by 1000 and shown in mm; below 0.005 (raw values under 5,
          // including 0) the label shows "-".
          double workingDist = double.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
          workingDist /= 1000d;
          // Special cases for Alphas, Dics, ...
          if (workingDist < 0.005)
          {
            lblWorkingDistance.Text = "-";
          }
          else if (workingDist < 1d)
          {
            // Subtracting half a display step makes the two-decimal format round down: raw 628
            // gives 0.628 - 0.005 = 0.623, shown as "0.62 mm" instead of "0.63 mm".
            workingDist -= 0.005d;
            lblWorkingDistance.Text = workingDist.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + " mm";
          }
          else
          {
            // Same downward rounding with one decimal: raw 2380 gives 2.38 - 0.05 = 2.33, shown as
            // "2.3 mm".
            workingDist -= 0.05d;
            lblWorkingDistance.Text = workingDist.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + " mm";
          }
        }
        catch (System.Exception)
        {
        }
      }

      lblContrast.Text = string.Empty;
      // The catalog entry is found by the configuration node's Name attribute, which must exist;
      // the DIC buttons appear only when the catalog lists both DIC2 and DIC3.
      string dicTLDICPrismHC = MTBConfigUtil.GetInnerText(componentsXmlNode, "//Nodes/Node[@Name='" + configurationXmlNode.Attributes["Name"].InnerText + "']/Configuration/Element/Contrast");
      bool hasDIC = dicTLDICPrismHC.Contains("DIC3") && dicTLDICPrismHC.Contains("DIC2");
      radioButtonHCDIC.Visible = hasDIC;
      radioButtonHRDIC.Visible = hasDIC;
      string contrast = MTBConfigUtil.GetInnerText(configurationXmlNode["Contrast"]);
      // Remove DIC2 and DIC3 to get the base contrast methods
      m_ContrastMethodsBase = contrast.Replace("DIC2,", string.Empty);
      m_ContrastMethodsBase = m_ContrastMethodsBase.Replace("DIC3,", string.Empty);
      // Trimming the final comma keeps Split from yielding an empty last entry: "BF,DIC2," becomes
      // ["BF", "DIC2"].
      contrast = contrast.TrimEnd(separators);
      if (contrast.Length > 0)
      {
        String[] splitContrastMethod = contrast.Split(separators);
        // test if we have dic
        foreach (string contrastMethod in splitContrastMethod)
        {
          // With the DIC choice shown, DIC2 checks the high-contrast button and DIC3 the
          // high-resolution one, and neither appears in the label; otherwise every entry, DIC ones
          // included, is listed by its objContrast resource text.
          if (hasDIC && (contrastMethod == "DIC2" || contrastMethod == "DIC3"))
          {
            radioButtonHCDIC.Checked = (contrastMethod == "DIC2");
            radioButtonHRDIC.Checked = !radioButtonHCDIC.Checked;
          }
          else
          {
            if (lblContrast.Text.Length != 0)
            {
              lblContrast.Text += ", ";
            }
            lblContrast.Text += MTBConfigResource.GetResString("objContrast." + contrastMethod);
          }
        }
      }

      lblImmersion.Text = string.Empty;
      panelImmersion.Visible = false;
      string possibleImmersion = MTBConfigUtil.GetInnerText(componentsXmlNode, "//Nodes/Node[@Name='" + configurationXmlNode.Attributes["Name"].InnerText + "']/Configuration/Element/Immersion");
      possibleImmersion = possibleImmersion.TrimEnd(separators);
      // Splitting an empty string yields one empty entry, so Length 1 covers both a single
      // immersion and none, and the empty case leaves the label blank.
      String[] splitPossibleImmersions = possibleImmersion.Split(separators);
      String[] splitCurrentImmersion = MTBConfigUtil.GetInnerText(configurationXmlNode["Immersion"]).TrimEnd(separators).Split(separators);
      if (splitPossibleImmersions.Length == 1)
      {
        if (splitPossibleImmersions[0].Length > 0)
        {
          lblImmersion.Text = MTBConfigResource.GetResString("objImmersion." + splitPossibleImmersions[0]);
        }
      }
      else if (splitPossibleImmersions.Length > 1)
      {
        panelImmersion.Visible = true;
        // At most three immersions are offered; catalog entries past the third are not shown. Each
        // button's Tag holds the raw key and its Text the localized name.
        radioButtonImm3.Visible = (splitPossibleImmersions.Length > 2);
        radioButtonImm1.Tag = splitPossibleImmersions[0];
        radioButtonImm1.Text = MTBConfigResource.GetResString("objImmersion." + splitPossibleImmersions[0]);
        radioButtonImm2.Tag = splitPossibleImmersions[1];
        radioButtonImm2.Text = MTBConfigResource.GetResString("objImmersion." + splitPossibleImmersions[1]);
        if (splitPossibleImmersions.Length > 2)
        {
          radioButtonImm3.Tag = splitPossibleImmersions[2];
          radioButtonImm3.Text = MTBConfigResource.GetResString("objImmersion." + splitPossibleImmersions[2]);
        }
        // Only the first current immersion is compared; when it matches none of the offered keys,
        // the first button is checked. If that changes its state, radioButtonImm_CheckedChanged
        // runs and rewrites the Immersion element to the first key.
        if ((splitPossibleImmersions.Length > 2) && ((string)radioButtonImm3.Tag == splitCurrentImmersion[0]))
        {
          radioButtonImm3.Checked = true;
        }
        else if ((string)radioButtonImm2.Tag == splitCurrentImmersion[0])
        {
          radioButtonImm2.Checked = true;
        }
        else
        {
          radioButtonImm1.Checked = true;
        }
      }

      lblFeatures.Text = string.Empty;
      string features = MTBConfigUtil.GetInnerText(configurationXmlNode["Features"]);
      if (features.Length > 0)
      {
        features = features.TrimEnd(separators);
        String[] splittedFeatures = features.Split(separators);
        foreach (string feature in splittedFeatures)
        {
          if (lblFeatures.Text.Length != 0)
          {
            lblFeatures.Text += ", ";
          }
          lblFeatures.Text += MTBConfigResource.GetResString("objFeature." + feature);
        }
      }

      base.activate();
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropObjective));
      this.label1 = new System.Windows.Forms.Label();
      this.lblMagnification = new System.Windows.Forms.Label();
      this.lblAperture = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.lblContrast = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.lblImmersion = new System.Windows.Forms.Label();
      this.label7 = new System.Windows.Forms.Label();
      this.lblWorkingDistance = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.lblOrderNr = new System.Windows.Forms.Label();
      this.label8 = new System.Windows.Forms.Label();
      this.lblFeatures = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.radioButtonHRDIC = new System.Windows.Forms.RadioButton();
      this.radioButtonHCDIC = new System.Windows.Forms.RadioButton();
      this.panelImmersion = new System.Windows.Forms.Panel();
      this.radioButtonImm3 = new System.Windows.Forms.RadioButton();
      this.radioButtonImm2 = new System.Windows.Forms.RadioButton();
      this.radioButtonImm1 = new System.Windows.Forms.RadioButton();
      this.groupBoxBase.SuspendLayout();
      this.panelImmersion.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBoxBase
      // 
      this.groupBoxBase.Controls.Add(this.panelImmersion);
      this.groupBoxBase.Controls.Add(this.radioButtonHCDIC);
      this.groupBoxBase.Controls.Add(this.radioButtonHRDIC);
      this.groupBoxBase.Controls.Add(this.lblFeatures);
      this.groupBoxBase.Controls.Add(this.label6);
      this.groupBoxBase.Controls.Add(this.lblOrderNr);
      this.groupBoxBase.Controls.Add(this.label8);
      this.groupBoxBase.Controls.Add(this.lblWorkingDistance);
      this.groupBoxBase.Controls.Add(this.label4);
      this.groupBoxBase.Controls.Add(this.lblImmersion);
      this.groupBoxBase.Controls.Add(this.label7);
      this.groupBoxBase.Controls.Add(this.lblContrast);
      this.groupBoxBase.Controls.Add(this.label5);
      this.groupBoxBase.Controls.Add(this.lblAperture);
      this.groupBoxBase.Controls.Add(this.label3);
      this.groupBoxBase.Controls.Add(this.lblMagnification);
      this.groupBoxBase.Controls.Add(this.label1);
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // lblMagnification
      // 
      resources.ApplyResources(this.lblMagnification, "lblMagnification");
      this.lblMagnification.Name = "lblMagnification";
      // 
      // lblAperture
      // 
      resources.ApplyResources(this.lblAperture, "lblAperture");
      this.lblAperture.Name = "lblAperture";
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // lblContrast
      // 
      resources.ApplyResources(this.lblContrast, "lblContrast");
      this.lblContrast.Name = "lblContrast";
      // 
      // label5
      // 
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      // 
      // lblImmersion
      // 
      resources.ApplyResources(this.lblImmersion, "lblImmersion");
      this.lblImmersion.Name = "lblImmersion";
      // 
      // label7
      // 
      resources.ApplyResources(this.label7, "label7");
      this.label7.Name = "label7";
      // 
      // lblWorkingDistance
      // 
      resources.ApplyResources(this.lblWorkingDistance, "lblWorkingDistance");
      this.lblWorkingDistance.Name = "lblWorkingDistance";
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // lblOrderNr
      // 
      resources.ApplyResources(this.lblOrderNr, "lblOrderNr");
      this.lblOrderNr.Name = "lblOrderNr";
      // 
      // label8
      // 
      resources.ApplyResources(this.label8, "label8");
      this.label8.Name = "label8";
      // 
      // lblFeatures
      // 
      resources.ApplyResources(this.lblFeatures, "lblFeatures");
      this.lblFeatures.Name = "lblFeatures";
      // 
      // label6
      // 
      resources.ApplyResources(this.label6, "label6");
      this.label6.Name = "label6";
      // 
      // radioButtonHRDIC
      // 
      resources.ApplyResources(this.radioButtonHRDIC, "radioButtonHRDIC");
      this.radioButtonHRDIC.Name = "radioButtonHRDIC";
      this.radioButtonHRDIC.TabStop = true;
      this.radioButtonHRDIC.UseVisualStyleBackColor = true;
      this.radioButtonHRDIC.CheckedChanged += new System.EventHandler(this.radioButtonHRDIC_CheckedChanged);
      // 
      // radioButtonHCDIC
      // 
      resources.ApplyResources(this.radioButtonHCDIC, "radioButtonHCDIC");
      this.radioButtonHCDIC.Name = "radioButtonHCDIC";
      this.radioButtonHCDIC.TabStop = true;
      this.radioButtonHCDIC.UseVisualStyleBackColor = true;
      // 
      // panelImmersion
      // 
      this.panelImmersion.Controls.Add(this.radioButtonImm3);
      this.panelImmersion.Controls.Add(this.radioButtonImm2);
      this.panelImmersion.Controls.Add(this.radioButtonImm1);
      resources.ApplyResources(this.panelImmersion, "panelImmersion");
      this.panelImmersion.Name = "panelImmersion";
      // 
      // radioButtonImm3
      // 
      resources.ApplyResources(this.radioButtonImm3, "radioButtonImm3");
      this.radioButtonImm3.Name = "radioButtonImm3";
      this.radioButtonImm3.TabStop = true;
      this.radioButtonImm3.UseVisualStyleBackColor = true;
      this.radioButtonImm3.CheckedChanged += new System.EventHandler(this.radioButtonImm_CheckedChanged);
      // 
      // radioButtonImm2
      // 
      resources.ApplyResources(this.radioButtonImm2, "radioButtonImm2");
      this.radioButtonImm2.Name = "radioButtonImm2";
      this.radioButtonImm2.TabStop = true;
      this.radioButtonImm2.UseVisualStyleBackColor = true;
      this.radioButtonImm2.CheckedChanged += new System.EventHandler(this.radioButtonImm_CheckedChanged);
      // 
      // radioButtonImm1
      // 
      resources.ApplyResources(this.radioButtonImm1, "radioButtonImm1");
      this.radioButtonImm1.Name = "radioButtonImm1";
      this.radioButtonImm1.TabStop = true;
      this.radioButtonImm1.UseVisualStyleBackColor = true;
      this.radioButtonImm1.CheckedChanged += new System.EventHandler(this.radioButtonImm_CheckedChanged);
      // 
      // PropObjective
      // 

      this.Name = "PropObjective";
      this.groupBoxBase.ResumeLayout(false);
      this.groupBoxBase.PerformLayout();
      this.panelImmersion.ResumeLayout(false);
      this.panelImmersion.PerformLayout();
      this.ResumeLayout(false);

    }


    /// <summary>
    /// Wired only to the high-resolution button, but CheckedChanged also fires on uncheck, and both
    /// DIC buttons share a container, so checking the high-contrast one runs the else branch. The
    /// variant is appended after the base list, e.g. "BF," becomes "BF,DIC3,".
    /// </summary>
    private void radioButtonHRDIC_CheckedChanged(object sender, EventArgs e)
    {
      if (radioButtonHRDIC.Checked)
      {
        // set high resulution dic
        configurationXmlNode["Contrast"].InnerText = m_ContrastMethodsBase + "DIC3,";
        // Not every objective has a second prism so check that
        if (configurationXmlNode["TLDICPrism"] != null)
        {
          configurationXmlNode["TLDICPrism"].InnerText = MTBConfigUtil.GetInnerText(componentsXmlNode, "Configuration/Element/TLDICPrism");
        }
      }
      else
      {
        configurationXmlNode["Contrast"].InnerText = m_ContrastMethodsBase + "DIC2,";
        // Not every objective has a second prism so check that
        if (configurationXmlNode["TLDICPrism"] != null)
        {
          configurationXmlNode["TLDICPrism"].InnerText = MTBConfigUtil.GetInnerText(componentsXmlNode, "Configuration/Element/TLDICPrismHC");
        }
      }
    }

    /// <summary>
    /// Shared by all three immersion buttons and also runs for the button being unchecked; it
    /// stores the Tag of the checked button, testing 3, then 2, and falls back to button 1 when
    /// neither is checked.
    /// </summary>
    private void radioButtonImm_CheckedChanged(object sender, EventArgs e)
    {
      if ((radioButtonImm3.Checked))
      {
        configurationXmlNode["Immersion"].InnerText = (string)radioButtonImm3.Tag;
      }
      else if ((radioButtonImm2.Checked))
      {
        configurationXmlNode["Immersion"].InnerText = (string)radioButtonImm2.Tag;
      }
      else
      {
        configurationXmlNode["Immersion"].InnerText = (string)radioButtonImm1.Tag;
      }
    }

    // Attribute user control controls
    private Label label1;
    private Label lblMagnification;
    private Label lblAperture;
    private Label label3;
    private Label lblContrast;
    private Label label5;
    private Label label7;
    private Label lblImmersion;
    private Label lblWorkingDistance;
    private Label label4;
    private Label lblOrderNr;
    private Label label8;
    private Label lblFeatures;
    private Label label6;
    private RadioButton radioButtonHCDIC;
    private RadioButton radioButtonHRDIC;
    private Panel panelImmersion;
    private RadioButton radioButtonImm3;
    private RadioButton radioButtonImm2;
    private RadioButton radioButtonImm1;
    private IContainer components;

    /// <summary>
    /// Saves the contrast methods without the DIC variants
    /// </summary>
    private string m_ContrastMethodsBase;

  }
}
