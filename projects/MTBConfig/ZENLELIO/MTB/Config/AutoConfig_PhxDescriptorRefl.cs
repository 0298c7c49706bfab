/*
 * Fills a reflector's XML configuration with text entries of a Phoenix descriptor read over the
 * device port, and exposes the descriptor entries as typed properties through
 * IGetReflectorEntries. Configure runs the base configuration first. Only when the node's ACRChip
 * element reads "1" does it copy entries into named child elements and call init on the property
 * page. CreateNode opens the shared m_io reader, hands this object to
 * MTBCreateUserComponents.Reflector, reloads the components and returns the new component's Name.
 * Every getter reads live through m_io with the inherited DescrID, so CreateNode must have run
 * before any getter is used.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using BelbeNia;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
  public class AutoConfig_PhxDescriptorRefl : AutoConfig_PhxDescriptor, IGetReflectorEntries
  {
    /// <summary>
    /// Both arguments are checked up front, so a null node or port is reported by name before any
    /// device or XML work starts.
    /// </summary>
    public override void Configure(TreeNode n, IPort port, short procId)
    {
      if (n == null)
      {
        throw new ArgumentNullException("n");
      }
      if (port == null)
      {
        throw new ArgumentNullException("port");
      }

      base.Configure(n, port, procId);
      // The node's Tag must be an IPropertyPage, and any other Tag type makes this cast throw
      // InvalidCastException. Its configurationXmlNode is the element that receives the descriptor
      // text.
      XmlNode xmlNode = ((IPropertyPage)n.Tag).configurationXmlNode;

      // Only the exact text "1" enables the copy; any other value leaves the XML as the base
      // configuration left it and skips init.
      if (MTBConfigUtil.GetInnerText(xmlNode["ACRChip"]) == "1")
      {
        // A local reader is used rather than m_io, so Configure works on an instance whose
        // CreateNode was never called.
        MTBConfigIOPhoenix io = new MTBConfigIOPhoenix(port, procId);
        // Entry numbers match the hex in the property names: 16 is x10_LongName, 18 is x12_Usage
        // and 21 below is x15_ShortName1.
        DescriptorStringToXML(io, DescrID, 16, xmlNode, "LongName");
        DescriptorStringToXML(io, DescrID, 18, xmlNode, "Usage");

        // Components whose Name attribute starts with "User." keep their own ShortName1 text; all
        // others have it overwritten from the device.
        if (!MTBConfigUtil.GetInnerText(xmlNode.Attributes["Name"]).StartsWith("User."))
        {
          DescriptorStringToXML(io, DescrID, 21, xmlNode, "ShortName1");
        }

        ((IPropertyPage)n.Tag).init();
      }
    }

    /// <summary>
    /// Reads one text entry from the main node and writes it as the InnerText of the first child
    /// matching xPath. The device read happens even when no such child exists, and the value is
    /// then dropped.
    /// </summary>
    private static void DescriptorStringToXML(MTBConfigIOPhoenix io, ushort descriptorID, byte entryNr, XmlNode baseNode, string xPath)
    {
      string descData = io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)descriptorID, entryNr);
      XmlNode descNode = baseNode.SelectSingleNode(xPath);

      if (descNode != null)
      {
        descNode.InnerText = descData;
      }
    }

    public override string CreateNode(MainForm mainForm, IPort port, short procId)
    {
      // m_io is assigned before Reflector(this) is called, so any getter read during that call has
      // a reader for this port and process.
      m_io = new MTBConfigIOPhoenix(port, procId);

      // The component is appended to the user components file of the current configuration, and
      // the returned node supplies the name given back to the caller.
      XmlNode compNode = MTBCreateUserComponents.AddToUserComponentsFile(mainForm.m_MTBConfiguration, MTBCreateUserComponents.Reflector(this));

      // The component list is reloaded after the file has changed and before the name is returned.
      mainForm.LoadMTBComponents();

      return MTBConfigUtil.GetInnerText(compNode.Attributes["Name"]);
    }

    #region IGetReflectorEntries Member

    // These methods are needed to implement the interface IGetReflectorEntries
    MTBConfigIOPhoenix m_io;

    /// <summary>
    /// Each getter does a fresh device read on every access, with no caching, so reading all
    /// properties costs one port round trip per property.
    /// </summary>
    public string x10_LongName
    {
      get { return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 16); }
    }
    public string x11_ID 
    {
      get { return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 17); } 
    }
    public string x12_Usage          {
      get { return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 18); } 
    }                    
    public string x13_ModuleType     {
      get { return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 19); } 
    }                    
    public string x14_Ordernumber    {
      get { return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 20); } 
    }                    
    public string x15_ShortName1     {
      get { return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 21); } 
    }                    
    public string x16_ShortName2     {
      get { return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 22); } 
    }                    
    /// <summary>
    /// Entry 32 is read as a float. The entries that follow use short, signed byte and byte
    /// readers, and each getter's reader matches its property type.
    /// </summary>
    public float x20_Magnification   {
      get { return m_io.ReadFloatDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 32); } 
    }                    
    public string x21_Contrast       {
      get { return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 33); } 
    }
    public Int16 x22_LowerTransmission 
    {
      get { return m_io.ReadShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 34); } 
    }
    public Int16 x23_UpperTransmission 
    {
      get { return m_io.ReadShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 35); } 
    }
    /// <summary>
    /// These are signed byte reads, so negative shifts come back as negative values.
    /// </summary>
    public SByte x24_PixelShiftX 
    {
      get { return m_io.ReadSByteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 36); } 
    }
    public SByte x25_PixelShiftY 
    {
      get { return m_io.ReadSByteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 37); } 
    }
    public byte x26_Reflexion 
    {
      get { return m_io.ReadByteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 38); } 
    }
    public Int16 x27_LowerReflexion  
    {
      get { return m_io.ReadShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 39); } 
    }                 
    public Int16 x28_UpperReflexion  
    {
      get { return m_io.ReadShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 40); } 
    }                 
    public byte x29_Transmission     
    {
      get { return m_io.ReadByteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 41); } 
    }
    public Int16 x2A_LowerTransmission 
    {
      get { return m_io.ReadShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 42); } 
    }
    public Int16 x2B_UpperTransmission  
    {
      get { return m_io.ReadShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 43); } 
    }
    /// <summary>
    /// Four blocks of five ushort entries start at 48, 64, 80 and 96, spaced 16 apart to match the
    /// x3, x4, x5 and x6 name prefixes. For example, x43_EmisLow2 reads 0x43 = 67.
    /// </summary>
    public ushort x30_ExcLow1 
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 48); } 
    }
    public ushort x31_ExcHigh1 
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 49); } 
    }
    public ushort x32_Splitter1 
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 50); } 
    }
    public ushort x33_EmisLow1 
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 51); } 
    }
    public ushort x34_EmisHigh1 
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 52); }
    }
    public ushort x40_ExcLow2
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 64); } 
    }
    public ushort x41_ExcHigh2
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 65); } 
    }
    public ushort x42_Splitter2
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 66); } 
    }
    public ushort x43_EmisLow2
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 67); } 
    }
    public ushort x44_EmisHigh2
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 68); }
    }
    public ushort x50_ExcLow3
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 80); } 
    }
    public ushort x51_ExcHigh3
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 81); } 
    }
    public ushort x52_Splitter3
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 82); } 
    }
    public ushort x53_EmisLow3
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 83); } 
    }
    public ushort x54_EmisHigh3
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 84); }
    }
    public ushort x60_ExcLow4 	
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 96); } 
    }
    public ushort x61_ExcHigh4
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 97); } 
    }
    public ushort x62_Splitter4
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 98); } 
    }
    public ushort x63_EmisLow4
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 99); } 
    }
    public ushort x64_EmisHigh4
    {
      get { return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 100); }
    }
    /// <summary>
    /// Entry 101 directly follows the fourth block's last entry at 100 and is read as a single
    /// byte.
    /// </summary>
    public byte x65_Features
    {
      get { return m_io.ReadByteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, 101); } 
    }
    #endregion
  }
}
