/*
 * Initialises the property page of a camera adapter node by renaming its MTBId and recording its
 * light path location from the component it is attached to. It reads the node's Name and the tree
 * node's child id, takes the prefix from the parent's matching child entry, then looks for a
 * component listing this node as slave with that child id. The search covers sibling components
 * first and then the components of an enclosing Device. The resulting "MTBId,prefix" string goes
 * into this node's LightPathLocation and, when a slave with ChildId 999 exists, into the component
 * that slave names.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
public class PropCameraAdapter : PropBase
{
    public PropCameraAdapter(System.Windows.Forms.TreeNode configTreeNode, System.Xml.XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, System.Xml.XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
        : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
    {
        // Dieser Aufruf ist für den Windows Form-Designer erforderlich.
        InitializeComponent();
    }


    #region Überschriebene Methoden von PropBase

    /// <summary>
    /// Requires that one of the two lookups finds a component carrying an MTBId attribute;
    /// otherwise dereferencing relatedComponentNode throws.
    /// </summary>
    public override void init()
    {
        base.init();

        string myMTBId = this.configurationXmlNode.Attributes["Name"].InnerText;
        int myChildId = ((IHierarchy)this.configTreeNode.Tag).myChildId;
        // The prefix comes from the parent tree node's child entry whose id equals this node's
        // child id.
        string prefix = ((IHierarchy)this.configTreeNode.Parent.Tag).getChild(myChildId).prefix;
        // Matches a sibling Component with a Slave whose text is this node's Name and a Slave with
        // the same ChildId, e.g. Name "Cam1" and ChildId 2 give "../Component[Slave = 'Cam1' and
        // Slave[@ChildId='2']]".
        XmlNode relatedComponentNode = this.configurationXmlNode.SelectSingleNode(String.Format(CultureInfo.InvariantCulture, "../Component[Slave = '{0}' and Slave[@ChildId='{1}']]", new object[] { myMTBId, myChildId }));
        if (relatedComponentNode == null)
        {
            // Fallback when the slave is listed on an enclosing Device: the first Component under
            // that Device's Components is used.
            relatedComponentNode = this.configurationXmlNode.SelectSingleNode(String.Format(CultureInfo.InvariantCulture, "ancestor::Device[Slave='{0}' and Slave[@ChildId='{1}']]/Components/Component", new object[] { myMTBId, myChildId }));
        }

        string tmp = relatedComponentNode.Attributes["MTBId"].InnerText;
        // Traces with prefix "P": tmp "MTBCameraAdapter_X" gives "MTBCameraAdapter_X_P"; an own
        // MTBId starting with "MTBScanheadAdapter" gives "MTBScanheadAdapter_P"; otherwise tmp "Y"
        // gives "MTBCameraAdapter_Y_P". The middle test checks this node's own MTBId, not tmp.
        if (tmp.StartsWith("MTBCameraAdapter_"))
        {
            configurationXmlNode.Attributes["MTBId"].InnerText = tmp + "_" + prefix;
        }
        else if (configurationXmlNode.Attributes["MTBId"].InnerText.StartsWith("MTBScanheadAdapter"))
        {
            configurationXmlNode.Attributes["MTBId"].InnerText = "MTBScanheadAdapter_" + prefix;
        }
        else
        {
            configurationXmlNode.Attributes["MTBId"].InnerText = "MTBCameraAdapter_" + tmp + "_" + prefix;
        }
        // Der entsprechende Kanalname am Blendenrad
        MTBConfigUtil.SetElement(configurationXmlNode, "LightPathLocation", tmp + "," + prefix);
        
        // LightPathLocation has to be set for a bound scanhead as well
        XmlNode boundDeviceNode = configurationXmlNode.SelectSingleNode("./Slave[@ChildId='999']");
        if (boundDeviceNode != null)
        {
            // The slave's text is used as a component Name, searched within the enclosing
            // Components element.
            XmlNode boundScanheadNode = configurationXmlNode.SelectSingleNode("ancestor::Components/Component[@Name='" + boundDeviceNode.InnerText + "']");
            MTBConfigUtil.SetElement(boundScanheadNode, "LightPathLocation", tmp + "," + prefix);
        }
    }
    #endregion Überschriebene Methoden von PropBase


    #region Vom Windows Form-Designer generierter Code
    /// <summary> 
    /// Benötigte Designervariable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Alle verwendeten Ressourcen bereinigen.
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

    /// <summary> 
    /// Erforderliche Methode für die Designerunterstützung.
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
    }

    #endregion


}
}
