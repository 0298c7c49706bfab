/*
 * Writer classes that copy one microscope component's settings from an XML config node into
 * descriptor entries on the Main node through MTBConfigIOPhoenix. Each Write takes the component
 * name, locks the Main descriptor, checks the node's NumberOfPositions against a count read from
 * the hardware where the class has positions, writes its entries and then calls UpdateDescriptor.
 * Any exception in those steps, including a failed number parse or a position-count mismatch,
 * lands in the same catch. There the descriptor is unlocked, an error naming the component is
 * shown and false is returned. Sibling components are found through Slave ChildId or fixed
 * MyChildId values under the node's parent.
 */
using System;
using System.Xml;
using ZENLELIO.MTB.MicControl;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{  
  /// <summary>
  /// Writes one descriptor per turret position, choosing which entries to write from that
  /// position's module type.
  /// </summary>
  public class WriteConfigAxioImagerReflectorTurret : IWriteConfigAxioImager
  {
    /// <summary>
    /// Values are not contiguous, since 1 is absent. A member is parsed by name from ACRModuleType
    /// and written back as its name text, so renaming a member changes both the config text that is
    /// accepted and the text sent to the device.
    /// </summary>
    public enum RefModuleType
    {
      None = 0,
      Reflector = 2,
      Contrast = 3,
      Optovar = 4,
      Filter = 5,
      Beamsplitter = 6,
      Fluorochrome = 7,
      Misc = 8
    }
    
    /// <summary>
    /// Returns true only if every position was handled and UpdateDescriptor ran. Otherwise it
    /// returns false after the error box has been shown.
    /// </summary>
    public bool Write(System.Xml.XmlNode node, MTBConfigIOPhoenix io, System.Xml.XPath.XPathNavigator mtbComponents)
    {
      // Set before the try so the catch can still format its message if GetComponentName itself
      // throws.
      string compName = "";
      try
      {
        compName = MTBConfigResource.GetComponentName(node);
        // Locked before the first hardware read. The success path ends with UpdateDescriptor,
        // while only the catch calls UnlockDescriptor.
        io.LockDescriptor(PhxNode.Main);

        // Read and compare the number of positions:
        int configPositions = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
        // read the number of changerelements
        byte[] paramArray = MTBTool.ConvertCan29Data(new object[] { (byte)CAN29DeviceIDs.RefTurret });
        // The device ID in paramArray selects the reflector turret. Above this call, int.Parse
        // throws when NumberOfPositions is empty or not a number.
        int hwPositions = io.ReadShort(PhxNode.Main, 24, 161, 5, paramArray, 500, 1, 3);
        // A mismatch throws before any descriptor entry is written, so nothing is changed for this
        // component.
        if(configPositions != hwPositions)
          throw (new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), compName)));

        // Read positions from mtbconfig file:
        for(int i = 0; i < hwPositions; i++)
        {
          // Positions are numbered from 0 and matched by the Position attribute. A position with
          // no Element is left untouched on the device.
          XmlNode posNode = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) + "']");
          if(posNode != null)
          {
            // Each position has its own descriptor. For example, i = 3 gives 0x1501 + 3 = 0x1504.
            PhxDescriptorID desc = (PhxDescriptorID)(ushort)(0x1501 + i);

            // Read mtbconfig data:
            string sModuleType = MTBConfigUtil.GetInnerText(posNode["ACRModuleType"]);
            // An empty ACRModuleType stays None. A non-empty text that names no member throws and
            // aborts the whole write. Enum.Parse also accepts a numeric text such as "2".
            RefModuleType moduleType = RefModuleType.None;
            if(sModuleType.Length > 0)
              moduleType = (RefModuleType)Enum.Parse(typeof(RefModuleType), sModuleType);

            string longName = MTBConfigUtil.GetInnerText(posNode["LongName"]);
            string shortName = MTBConfigUtil.GetInnerText(posNode.Attributes["Name"]);
            // The empty position is stored with an empty short name, and the comparison before
            // writing then checks the device's 0x11 entry against that empty text.
            if(shortName == "Reflector.none")
            {
              shortName = string.Empty; // special mapping for EmptyPosition 2013-03-13
            }
            string usage = MTBConfigUtil.GetInnerText(posNode["Usage"]);
            string moduleTypeStr = moduleType.ToString();
            string orderNumber = MTBConfigUtil.GetInnerText(posNode["OrderNo"]);
            string shortELBName = MTBConfigUtil.GetInnerText(posNode["ShortName1"]);
            string longELBName = MTBConfigUtil.GetInnerText(posNode["ShortName2"]);
            // Both stay 0 and are written only for the None module type.
            UInt64 status1 = 0;
            UInt64 status2 = 0;
            // sModuleType is reused as scratch text for each optional field below. An empty field
            // takes the default on its line, which here is a magnification of 1.0.
            sModuleType = MTBConfigUtil.GetInnerText(posNode["Magnification"]);
            float magnification = (sModuleType.Length > 0 ? float.Parse(sModuleType, CultureInfo.InvariantCulture) : 1.0f);
            string comment = MTBConfigUtil.GetInnerText(posNode["Contrast"]);
            sModuleType = MTBConfigUtil.GetInnerText(posNode["TransmLow"]);
            Int16 transmLow = (sModuleType.Length > 0 ? Int16.Parse(sModuleType, CultureInfo.InvariantCulture) : (Int16)0);
            sModuleType = MTBConfigUtil.GetInnerText(posNode["TransmHigh"]);
            Int16 transmHigh = (sModuleType.Length > 0 ? Int16.Parse(sModuleType, CultureInfo.InvariantCulture) : (Int16)0);
            sModuleType = MTBConfigUtil.GetInnerText(posNode["XShift"]);
            // A missing shift defaults to SByte.MinValue, which is -128, not 0. Text outside
            // -128..127 throws.
            sbyte xShift = (sModuleType.Length > 0 ? SByte.Parse(sModuleType, CultureInfo.InvariantCulture) : SByte.MinValue);
            sModuleType = MTBConfigUtil.GetInnerText(posNode["YShift"]);
            sbyte yShift = (sModuleType.Length > 0 ? SByte.Parse(sModuleType, CultureInfo.InvariantCulture) : SByte.MinValue);
            sModuleType = MTBConfigUtil.GetInnerText(posNode["Refl"]);
            // Byte.MinValue is 0, so a missing reflection byte becomes 0 just like the missing
            // Int16 limits.
            Byte refl = (sModuleType.Length > 0 ? Byte.Parse(sModuleType, CultureInfo.InvariantCulture) : Byte.MinValue);
            sModuleType = MTBConfigUtil.GetInnerText(posNode["ReflLow"]);
            Int16 reflLow = (sModuleType.Length > 0 ? Int16.Parse(sModuleType, CultureInfo.InvariantCulture) : (Int16)0);
            sModuleType = MTBConfigUtil.GetInnerText(posNode["ReflHigh"]);
            Int16 reflHigh = (sModuleType.Length > 0 ? Int16.Parse(sModuleType, CultureInfo.InvariantCulture) : (Int16)0);
            sModuleType = MTBConfigUtil.GetInnerText(posNode["Transm"]);
            Byte transm = (sModuleType.Length > 0 ? Byte.Parse(sModuleType, CultureInfo.InvariantCulture) : Byte.MinValue);
            // Four areas with five values each. Any value not supplied by an Area element is
            // written as 0.
            UInt16 exclow1 = 0;
            UInt16 exclow2 = 0;
            UInt16 exclow3 = 0;
            UInt16 exclow4 = 0;
            UInt16 exchigh1 = 0;
            UInt16 exchigh2 = 0;
            UInt16 exchigh3 = 0;
            UInt16 exchigh4 = 0;
            UInt16 beamsplitter1 = 0;
            UInt16 beamsplitter2 = 0;
            UInt16 beamsplitter3 = 0;
            UInt16 beamsplitter4 = 0;
            UInt16 emiLow1 = 0;
            UInt16 emiLow2 = 0;
            UInt16 emiLow3 = 0;
            UInt16 emiLow4 = 0;
            UInt16 emiHigh1 = 0;
            UInt16 emiHigh2 = 0;
            UInt16 emiHigh3 = 0;
            UInt16 emiHigh4 = 0;
            // Areas are taken in document order. Only the first four are used, extra Area elements
            // are ignored, and with fewer areas the rest stay 0.
            XmlNodeList areas = posNode.SelectNodes("Area");
            for(int idx = 0; idx < areas.Count; idx++)
            {
              if(idx == 0)
              { // first area
                ReadArea(areas[idx], ref exclow1, ref exchigh1, ref beamsplitter1, ref emiLow1, ref emiHigh1);
              }
              else if(idx == 1)
              { // second area
                ReadArea(areas[idx], ref exclow2, ref exchigh2, ref beamsplitter2, ref emiLow2, ref emiHigh2);
              }
              else if(idx == 2)
              { // third area
                ReadArea(areas[idx], ref exclow3, ref exchigh3, ref beamsplitter3, ref emiLow3, ref emiHigh3);
              }
              else if(idx == 3)
              { // fourth area
                ReadArea(areas[idx], ref exclow4, ref exchigh4, ref beamsplitter4, ref emiLow4, ref emiHigh4);
              }
            }
            sModuleType = MTBConfigUtil.GetInnerText(posNode["Features"]);
            byte features = (sModuleType.Length > 0 ? Byte.Parse(sModuleType, CultureInfo.InvariantCulture) : Byte.MinValue);

            // write only different values:
            if(io.ReadTextDescriptorEntry(PhxNode.Main, desc, 0x11) != shortName)
            {
              io.WriteDescriptorEntry(PhxNode.Main, desc, 0x10, Can29DescriptorEntryDataFormat.Text, longName);
              io.WriteDescriptorEntry(PhxNode.Main, desc, 0x12, Can29DescriptorEntryDataFormat.Text, usage);
              io.WriteDescriptorEntry(PhxNode.Main, desc, 0x13, Can29DescriptorEntryDataFormat.Text, moduleTypeStr);
              io.WriteDescriptorEntry(PhxNode.Main, desc, 0x14, Can29DescriptorEntryDataFormat.Text, orderNumber);
              io.WriteDescriptorEntry(PhxNode.Main, desc, 0x15, Can29DescriptorEntryDataFormat.Text, shortELBName);
              io.WriteDescriptorEntry(PhxNode.Main, desc, 0x16, Can29DescriptorEntryDataFormat.Text, longELBName);

              // Only the entries for the matching type are written. Filter, Fluorochrome and Misc
              // get only the common text entries above plus the short name.
              switch(moduleType)
              {
                case RefModuleType.None:
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x1E, Can29DescriptorEntryDataFormat.ULong, status1);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x1F, Can29DescriptorEntryDataFormat.ULong, status2);
                  break;
                case RefModuleType.Optovar:
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x20, Can29DescriptorEntryDataFormat.Float, magnification);
                  break;
                case RefModuleType.Contrast:
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x21, Can29DescriptorEntryDataFormat.Text, comment);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x22, Can29DescriptorEntryDataFormat.Short, transmHigh);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x23, Can29DescriptorEntryDataFormat.Short, transmLow);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x24, Can29DescriptorEntryDataFormat.Byte, xShift);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x25, Can29DescriptorEntryDataFormat.Byte, yShift);
                  break;
                case RefModuleType.Beamsplitter:
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x26, Can29DescriptorEntryDataFormat.UByte, refl);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x27, Can29DescriptorEntryDataFormat.Short, reflLow);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x28, Can29DescriptorEntryDataFormat.Short, reflHigh);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x29, Can29DescriptorEntryDataFormat.UByte, transm);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x2A, Can29DescriptorEntryDataFormat.Short, transmLow);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x2B, Can29DescriptorEntryDataFormat.Short, transmHigh);
                  break;
                // Area n (1 to 4) occupies entries 0x20 + 0x10 * n through that base + 4, in the
                // order excitation low, excitation high, beamsplitter, emission low, emission
                // high. So area 1 uses 0x30 to 0x34 and area 4 uses 0x60 to 0x64. Features follows
                // at 0x65.
                case RefModuleType.Reflector:
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x30, Can29DescriptorEntryDataFormat.UShort, exclow1);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x31, Can29DescriptorEntryDataFormat.UShort, exchigh1);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x32, Can29DescriptorEntryDataFormat.UShort, beamsplitter1);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x33, Can29DescriptorEntryDataFormat.UShort, emiLow1);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x34, Can29DescriptorEntryDataFormat.UShort, emiHigh1);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x40, Can29DescriptorEntryDataFormat.UShort, exclow2);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x41, Can29DescriptorEntryDataFormat.UShort, exchigh2);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x42, Can29DescriptorEntryDataFormat.UShort, beamsplitter2);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x43, Can29DescriptorEntryDataFormat.UShort, emiLow2);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x44, Can29DescriptorEntryDataFormat.UShort, emiHigh2);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x50, Can29DescriptorEntryDataFormat.UShort, exclow3);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x51, Can29DescriptorEntryDataFormat.UShort, exchigh3);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x52, Can29DescriptorEntryDataFormat.UShort, beamsplitter3);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x53, Can29DescriptorEntryDataFormat.UShort, emiLow3);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x54, Can29DescriptorEntryDataFormat.UShort, emiHigh3);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x60, Can29DescriptorEntryDataFormat.UShort, exclow4);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x61, Can29DescriptorEntryDataFormat.UShort, exchigh4);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x62, Can29DescriptorEntryDataFormat.UShort, beamsplitter4);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x63, Can29DescriptorEntryDataFormat.UShort, emiLow4);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x64, Can29DescriptorEntryDataFormat.UShort, emiHigh4);
                  io.WriteDescriptorEntry(PhxNode.Main, desc, 0x65, Can29DescriptorEntryDataFormat.UByte, features);
                  break;
              }
              // write the shortname entry as last entry and trigger the firmware to read from config file:
              io.WriteDescriptorEntry(PhxNode.Main, desc, 0x11, Can29DescriptorEntryDataFormat.Text, shortName);
            }
          }
        }
        // Reached only when every position succeeded. It is called once after all positions, not
        // per position.
        io.UpdateDescriptor(PhxNode.Main);
      }
      catch (Exception ex)
      {
        // The failure path unlocks without updating, so the entries written before the exception
        // are not followed by an UpdateDescriptor here.
        io.UnlockDescriptor(PhxNode.Main);
        ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), compName), ex));
        return false;
      }
      return true;
    }

    /// <summary>
    /// Overwrites all five ref values. Each empty field gives 0. Text that is not a number, or is
    /// outside 0..65535, throws and propagates into the caller's catch.
    /// </summary>
    private void ReadArea(XmlNode n, ref UInt16 ExcLow, ref UInt16 ExcHigh, ref UInt16 Splitter, ref UInt16 EmisLow, ref UInt16 EmisHigh)
    {
      string sModuleType = MTBConfigUtil.GetInnerText(n["ExcitationLow"]);
      ExcLow = (sModuleType.Length > 0 ? UInt16.Parse(sModuleType, CultureInfo.InvariantCulture) : (UInt16)0);
      sModuleType = MTBConfigUtil.GetInnerText(n["ExcitationHigh"]);
      ExcHigh = (sModuleType.Length > 0 ? UInt16.Parse(sModuleType, CultureInfo.InvariantCulture) : (UInt16)0);
      sModuleType = MTBConfigUtil.GetInnerText(n["Beamsplitter"]);
      Splitter = (sModuleType.Length > 0 ? UInt16.Parse(sModuleType, CultureInfo.InvariantCulture) : (UInt16)0);
      sModuleType = MTBConfigUtil.GetInnerText(n["EmissionLow"]);
      EmisLow = (sModuleType.Length > 0 ? UInt16.Parse(sModuleType, CultureInfo.InvariantCulture) : (UInt16)0);
      sModuleType = MTBConfigUtil.GetInnerText(n["EmissionHigh"]);
      EmisHigh = (sModuleType.Length > 0 ? UInt16.Parse(sModuleType, CultureInfo.InvariantCulture) : (UInt16)0);
    }
  }

  /// <summary>
  /// Writes only the magnification of each tube lens position into the Tubelens descriptor after
  /// the position-count check.
  /// </summary>
  public class WriteConfigAxioImagerTubelensTurret : IWriteConfigAxioImager
  {
    public bool Write(System.Xml.XmlNode node, MTBConfigIOPhoenix io, System.Xml.XPath.XPathNavigator mtbComponents)
    {
      string compName = "";
      try
      {
        compName = MTBConfigResource.GetComponentName(node);
        io.LockDescriptor(PhxNode.Main);
        // Read and compare the number of positions:
        int configPositions = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
        // read the number of changerelements
        byte[] paramArray = MTBTool.ConvertCan29Data(new object[] { (byte)18 });
        int hwPositions = io.ReadShort(PhxNode.Main, 24, 161, 5, paramArray, 500, 1, 3);
        if(configPositions != hwPositions)
          throw (new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), compName)));

        // Starts at position 2, so positions 0 and 1 are never written by this loop.
        for(int i = 2; i < hwPositions; i++)
        {
          XmlNode posNode = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) + "']");
          if(posNode != null)
          {
            // Read mtbconfig data:
            string mag = MTBConfigUtil.GetInnerText(posNode["Magnification"]);
            // A missing magnification is written as 0.0, unlike the reflector turret's default of
            // 1.0.
            float magnification = (mag.Length > 0 ? float.Parse(mag, CultureInfo.InvariantCulture) : 0.0f);
            // The entry number grows by 16 per position. For example, i = 2 gives 0x12 + 0x20 =
            // 0x32, and i = 3 gives 0x42.
            io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Tubelens, (byte)(0x12 + (i * 16)), Can29DescriptorEntryDataFormat.Float, magnification);
          }
        }
        io.UpdateDescriptor(PhxNode.Main);
      }
      catch (Exception ex)
      {
        io.UnlockDescriptor(PhxNode.Main);
        ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), compName), ex));
        return false;
      }
      return true;
    }
  }
  
  
  /// <summary>
  /// After the position-count check, writes the AutoConfigID of the changer element at position 1
  /// and the magnification of a connected slave component into Root descriptor text entries.
  /// </summary>
  public class WriteConfigAxioImagerSideportTurret : IWriteConfigAxioImager
  {

    public bool Write(System.Xml.XmlNode node, MTBConfigIOPhoenix io, System.Xml.XPath.XPathNavigator mtbComponents)
    {
      string compName = "";
      try
      {
        compName = MTBConfigResource.GetComponentName(node);
        io.LockDescriptor(PhxNode.Main);

        int configPositions = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
        // read the number of changerelements
        byte[] paramArray = MTBTool.ConvertCan29Data(new object[] { (byte)20 });
        int hwPositions = io.ReadShort(PhxNode.Main, 24, 161, 5, paramArray, 500, 1, 3);
        if(configPositions != hwPositions)
          throw (new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), compName)));

        // Only position 1 is considered. If it has no Element, entry 0x35 is left unchanged.
        XmlNode posNode = node.SelectSingleNode("ChangerElements/Element[@Position='1']");
        if (posNode != null)
        {
          string posTag = MTBConfigUtil.GetInnerText(posNode.Attributes["Name"]); // Name is key of ChangerElement, i.e. it is present also if configured to 0%
          // Looks up the catalog node whose Name equals the element's Name.
          // XPathNavigator.GetAttribute returns an empty string when AutoConfigID is absent, and
          // that empty text is then written.
          string autoConfigID = mtbComponents.SelectSingleNode("//Node[@Name='" + posTag + "' ]").GetAttribute("AutoConfigID", "");
          io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 0x35, Can29DescriptorEntryDataFormat.Text, autoConfigID);
        }


        // The Slave's ChildId links to a sibling Component with a matching MyChildId. Its
        // magnification gets an "x" appended, so "0.5" becomes "0.5x" in entry 0x32. An empty
        // magnification writes nothing.
        XmlNode slaveNode = node["Slave"];
        if(slaveNode != null)
        {
          // write connected zoom on AutoConfigFile entry:
          string childId = MTBConfigUtil.GetInnerText(slaveNode.Attributes["ChildId"]);
          if(childId.Length > 0)
          {
            posNode = node.ParentNode.SelectSingleNode("Component[@MyChildId='" + childId + "']");
            if(posNode != null)
            {
              string mag = MTBConfigUtil.GetInnerText(posNode["Magnification"]);
              if(mag.Length > 0)
              {
                mag += "x";
                io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 0x32, Can29DescriptorEntryDataFormat.Text, mag);
              }
            }
          }
        }
        io.UpdateDescriptor(PhxNode.Main);
      }
      catch (Exception ex)
      {
        io.UnlockDescriptor(PhxNode.Main);
        ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), compName), ex));
        return false;
      }
      return true;
    }
  }

  /// <summary>
  /// Has no position-count check. For each Slave, it finds the linked sibling component and writes
  /// an entry chosen by that component's MTBId.
  /// </summary>
  public class WriteConfigAxioImagerTube : IWriteConfigAxioImager
  {
    public bool Write(System.Xml.XmlNode node, MTBConfigIOPhoenix io, System.Xml.XPath.XPathNavigator mtbComponents)
    {
      string compName = "";
      try
      {
        compName = MTBConfigResource.GetComponentName(node);
        io.LockDescriptor(PhxNode.Main);
        XmlNodeList slaveNodes = node.SelectNodes("Slave");
        // Slaves are processed in document order and write to fixed entries, so when two slaves
        // hit the same entry the last one wins.
        foreach(XmlNode slaveNode in slaveNodes)
        {
          string childId = MTBConfigUtil.GetInnerText(slaveNode.Attributes["ChildId"]);
          if(childId.Length > 0)
          {
            XmlNode posNode = node.ParentNode.SelectSingleNode("Component[@MyChildId='" + childId + "']");
            if (posNode != null)
            {
              string mtbId = MTBConfigUtil.GetInnerText(posNode.Attributes["MTBId"]);
              if (mtbId == "MTBEyePiece")
              {
                string fieldOfView = MTBConfigUtil.GetInnerText(posNode["FieldOfView"]);
                if (fieldOfView.Length > 0)
                {
                  // Throws into the catch when FieldOfView is not a number in invariant format.
                  float fov = float.Parse(fieldOfView, CultureInfo.InvariantCulture);
                  io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 0x43, Can29DescriptorEntryDataFormat.Float, fov);
                }
              }
              else if (mtbId == "MTBCameraAdapter_MTBTube_Cameraport")
              {
                // Unlike the other magnification writers, entry 0x44 is written even when
                // Magnification is empty. In that case the entry is set to "", and only a
                // non-empty value gets the "x" suffix.
                string sMag = MTBConfigUtil.GetInnerText(posNode["Magnification"]);
                if (sMag.Length > 0)
                {
                  sMag = sMag + "x";
                }
                io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 0x44, Can29DescriptorEntryDataFormat.Text, sMag);

              }
              else if (mtbId == "MTBCameraAdapter")
              {
                // A plain camera adapter clears entry 0x44, so the order of Slave elements decides
                // whether a cameraport magnification survives.
                io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 0x44, Can29DescriptorEntryDataFormat.Text, "");
              }
            }
          }
        }
        io.UpdateDescriptor(PhxNode.Main);
      }
      catch (Exception ex)
      {
        io.UnlockDescriptor(PhxNode.Main);
        ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), compName), ex));
        return false;
      }
      return true;
    }
  }
  
  
  /// <summary>
  /// After the position-count check, reads fixed sibling components by MyChildId and writes the
  /// eyepiece field of view, two splitting ratios and two magnifications into Root descriptor
  /// entries. Each lookup that finds nothing skips only its own entry.
  /// </summary>
  public class WriteConfigAxioImager2TVTube : IWriteConfigAxioImager
  {
    public bool Write(System.Xml.XmlNode node, MTBConfigIOPhoenix io, System.Xml.XPath.XPathNavigator mtbComponents)
    {
      string compName = "";
      try
      {
        compName = MTBConfigResource.GetComponentName(node);
        io.LockDescriptor(PhxNode.Main);
        // Read and compare the number of positions:
        int configPositions = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
        // read the number of changerelements
        byte[] paramArray = MTBTool.ConvertCan29Data(new object[] { (byte)CAN29DeviceIDs.Tube2TV });
        int hwPositions = io.ReadShort(PhxNode.Main, 24, 161, 5, paramArray, 500, 1, 3);
        if(configPositions != hwPositions)
          throw (new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), compName)));

        // Read the eyepiecefield
        XmlNode posNode = node.ParentNode.SelectSingleNode("Component[@MyChildId='10160']");
        // A found component with an empty FieldOfView writes nothing to 0x43.
        if (posNode != null)
        {
          string fieldOfView = MTBConfigUtil.GetInnerText(posNode["FieldOfView"]);
          if (fieldOfView.Length > 0)
          {
            float fov = float.Parse(fieldOfView, CultureInfo.InvariantCulture);
            io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 0x43, Can29DescriptorEntryDataFormat.Float, fov);
          }
        }

        // DT Path 1->3->reflectorslider->HF
        posNode = node.ParentNode.SelectSingleNode(".//Element[@MyChildId='10163']");
        // ".//Element" searches all descendants of the parent, unlike the "Component[...]" lookups
        // that check only direct children.
        if (posNode != null)
        {
          string dichroitics1 = MTBConfigUtil.GetInnerText(posNode["SplittingRatioSuccessor1"]);
          string dichroitics = "";
          // The match is on exact text: "0.5" becomes "50%/50%" and an empty value becomes
          // "dichroitic". Any other text, such as "0" or "0.50", matches no branch, and the empty
          // dichroitics string is written.
          if (dichroitics1 == "0.0")
          {
            dichroitics = "100%/0%";
          }
          else if (dichroitics1 == "0.5")
          {
            dichroitics = "50%/50%";
          }
          else if (dichroitics1 == "1.0")
          {
            dichroitics = "0%/100%";
          }
          else if (dichroitics1 == "")
          {
            dichroitics = "dichroitic";
          }
          io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 0x33, Can29DescriptorEntryDataFormat.Text, dichroitics);
        }

        // DT Path 2->3->reflector in zoom slider
        posNode = node.ParentNode.SelectSingleNode(".//Element[@MyChildId='10164']");
        if (posNode != null)
        {
          string dichroitics2 = MTBConfigUtil.GetInnerText(posNode["SplittingRatioSuccessor1"]);
          string dichroitics = "";
          // Same text mapping as the first splitting ratio, stored in entry 0x34 instead of 0x33.
          if (dichroitics2 == "0.0")
          {
            dichroitics = "100%/0%";
          }
          else if (dichroitics2 == "0.5")
          {
            dichroitics = "50%/50%";
          }
          else if (dichroitics2 == "1.0")
          {
            dichroitics = "0%/100%";
          }
          else if (dichroitics2 == "")
          {
            dichroitics = "dichroitic";
          }
          io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 0x34, Can29DescriptorEntryDataFormat.Text, dichroitics);
        }

        // Mag Path 1->3->reflector slider
        posNode = node.ParentNode.SelectSingleNode("Component[@MyChildId='10161']");
        // Magnifications go to 0x30 for this component and 0x31 for the next, each with "x"
        // appended. An empty value writes nothing.
        if (posNode != null)
        {
          string Mag = MTBConfigUtil.GetInnerText(posNode["Magnification"]);
          if (Mag.Length > 0)
          {
            Mag += "x";
            io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 0x30, Can29DescriptorEntryDataFormat.Text, Mag);
          }
        }

        // Mag Path 2-> in zoom slider
        posNode = node.ParentNode.SelectSingleNode("Component[@MyChildId='10162']");
        if (posNode != null)
        {
          string Mag = MTBConfigUtil.GetInnerText(posNode["Magnification"]);
          if (Mag.Length > 0)
          {
            Mag += "x";
            io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 0x31, Can29DescriptorEntryDataFormat.Text, Mag);
          }
        }
        io.UpdateDescriptor(PhxNode.Main);
      }
      catch (Exception ex)
      {
        io.UnlockDescriptor(PhxNode.Main);
        ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), compName), ex));
        return false;
      }
      return true;
    }

  }
  
  
  /// <summary>
  /// Writes a single byte, fixed at construction, into LightManager entry 0x29. Apart from the
  /// component name for error messages, it reads nothing from the node.
  /// </summary>
  public class WriteConfigAxioImagerHALLEDBase : IWriteConfigAxioImager
  {
    private byte m_llluminationType;
    public WriteConfigAxioImagerHALLEDBase(byte llluminationType)
    {
      m_llluminationType = llluminationType;
    }
    #region IWriteConfigAxioImager Members

    public bool Write(System.Xml.XmlNode node, MTBConfigIOPhoenix io, System.Xml.XPath.XPathNavigator mtbComponents)
    {
      string compName = "";
      try
      {
        compName = MTBConfigResource.GetComponentName(node);
        io.LockDescriptor(PhxNode.Main);

        io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.LightManager, 0x29, Can29DescriptorEntryDataFormat.UByte, m_llluminationType);

        io.UpdateDescriptor(PhxNode.Main);
      }
      catch (Exception ex)
      {
        io.UnlockDescriptor(PhxNode.Main);
        ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), compName), ex));
        return false;
      }
      return true;
    }

    #endregion
  }
  
  
  /// <summary>
  /// Stores 0 as the illumination type byte.
  /// </summary>
  public class WriteConfigAxioImagerHAL : WriteConfigAxioImagerHALLEDBase
  {
    public WriteConfigAxioImagerHAL()
      : base((byte)0)
    {
    }
  }
  
  
  /// <summary>
  /// Stores 1 as the illumination type byte.
  /// </summary>
  public class WriteConfigAxioImagerLED : WriteConfigAxioImagerHALLEDBase
  {
    public WriteConfigAxioImagerLED()
      : base((byte)1)
    {
    }
  }

  /// <summary>
  /// Chooses between the reflected-light and transmitted-light filterwheel descriptors, then writes
  /// two filter changers and the order number from the chosen sibling component.
  /// </summary>
  public class WriteConfigAxioImagerFilterwheel : IWriteConfigAxioImager
  {
    public bool Write(System.Xml.XmlNode node, MTBConfigIOPhoenix io, System.Xml.XPath.XPathNavigator mtbComponents)
    {
      string compName = "";
      try
      {
        compName = MTBConfigResource.GetComponentName(node);
        io.LockDescriptor(PhxNode.Main);

        PhxDescriptorID descID;
        XmlNode posNode;
        // Comparing the attribute with an unquoted number makes XPath compare it numerically. Any
        // node without this Slave falls to the transmitted-light branch.
        if(node.SelectSingleNode("Slave[@ChildId=10300]") != null)
        {
          // "../Component" searches the siblings of node, meaning the direct children of its
          // parent.
          posNode = node.SelectSingleNode("../Component[@MyChildId=10300]");
          descID = PhxDescriptorID.RLFilterwheel;
        }
        else
        {
          posNode = node.SelectSingleNode("../Component[@MyChildId=10305]");
          descID = PhxDescriptorID.TLFilterwheel;
        }
        // FilterChanger1 uses entries 0x51 to 0x82 and FilterChanger2 uses 0x11 to 0x42, so the
        // two ranges do not overlap.
        WriteFilterwheelEntries(posNode["FilterChanger1"], compName, io, descID, 0x51);
        WriteFilterwheelEntries(posNode["FilterChanger2"], compName, io, descID, 0x11);

        string orderNo = MTBConfigUtil.GetInnerText(posNode["OrderNo"]);
        io.WriteDescriptorEntry(PhxNode.Main, descID, 0x08, Can29DescriptorEntryDataFormat.Text, orderNo);

        io.UpdateDescriptor(PhxNode.Main);
      }
      catch (Exception ex)
      {
        io.UnlockDescriptor(PhxNode.Main);
        ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), compName), ex));
        return false;
      }
      return true;
    }

    /// <summary>
    /// Handles fixed positions 0 to 3 of one filter changer. Each present position writes a
    /// transmission float at startEntry + 0x10 * i and its name at the next entry, while a position
    /// with no Element is skipped. A missing transmission is written as -1.0.
    /// </summary>
    private static void WriteFilterwheelEntries(XmlNode node, string compName, MTBConfigIOPhoenix io, PhxDescriptorID descrID, byte startEntry)
    {
      int maxPosition = 4;
      for(int i = 0; i < maxPosition; i++)
      {
        XmlNode posNode = node.SelectSingleNode("Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) + "']");
        if(posNode != null)
        {
          // Read mtbconfig data:
          string transm = MTBConfigUtil.GetInnerText(posNode["Transmission"]);
          float transmission = (transm.Length > 0 ? float.Parse(transm, CultureInfo.InvariantCulture) : -1.0f);
          string name = MTBConfigUtil.GetInnerText(posNode.Attributes["Name"]);

          // For example, with startEntry 0x51 and i = 2, the transmission goes to 0x71 and the
          // name to 0x72.
          io.WriteDescriptorEntry(PhxNode.Main, descrID, (byte)(startEntry + (i * 0x10)), Can29DescriptorEntryDataFormat.Float, transmission);
          io.WriteDescriptorEntry(PhxNode.Main, descrID, (byte)(startEntry + 1 + (i * 0x10)), Can29DescriptorEntryDataFormat.Text, name);
        }
      }
    }
  }
}
