/*
 * Builds the virtual reflector table on the Main node from an XML turret node. Write locks the
 * descriptor and checks the XML position count against the count read from the Main node. For each
 * configured position it turns the referenced excitation filter, emission filter, reflector and
 * beamsplitter into 1-based positions on their own changers through GetPosition, and writes the
 * texts and positions into a 16-entry block. UpdateDescriptor runs after all positions. Any
 * exception outside the per-position lookup unlocks the descriptor, reports the component and
 * returns false.
 */
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config {

  public class WriteConfigAquilaVirtualReflectorTurret : IWriteConfigAquila {
    public bool Write(System.Xml.XmlNode node, MTBConfigIOAquila io, System.Xml.XPath.XPathNavigator mtbComponents) {
      string componentName = "";
      try {
        componentName = MTBConfigResource.GetComponentName(node);
        io.LockDescriptor(AquNode.Main);
        int numPos = (int)int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), System.Globalization.CultureInfo.InvariantCulture);
        // The count comes from the Main node with the one-byte selector 112, converted by
        // MTBTool.ConvertCan29Data, rather than from the CombiWheel node.
        byte[] wheelName = MTBTool.ConvertCan29Data(new object[] { (byte)112 });
        int numPosRead = (int)io.ReadShort(AquNode.Main, 24, 161, 5, wheelName, 500, 1, 3);
        if (numPos != numPosRead) {
          throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), componentName));
        }

        for (int pos = 0; pos < numPos; pos++) {
          System.Xml.XmlNode changerNode = node.SelectSingleNode("ChangerElements/Element[@Position='" + pos.ToString(System.Globalization.CultureInfo.InvariantCulture) + "']");
          if (changerNode != null) {
            string name = MTBConfigUtil.GetInnerText(changerNode.Attributes["Name"]);
            string longName = MTBConfigUtil.GetInnerText(changerNode["LongName"]);
            string shortName1 = MTBConfigUtil.GetInnerText(changerNode["ShortName1"]);
            string shortName2 = MTBConfigUtil.GetInnerText(changerNode["ShortName2"]);
            string extExcitationFilter = MTBConfigUtil.GetInnerText(changerNode["ExtExcitationFilter"]);
            string beamsplitter = MTBConfigUtil.GetInnerText(changerNode["Beamsplitter"]);
            string emissionFilter = MTBConfigUtil.GetInnerText(changerNode["EmissionFilter"]);
            string reflector = MTBConfigUtil.GetInnerText(changerNode["Reflector"]);

            // Zero stands for no element: GetPosition returns 0 for an empty ID and otherwise a
            // position counted from 1.
            byte extExcitationFilterPos = 0;
            byte beamsplitterPos = 0;
            byte emissionFilterPos = 0;
            byte reflectorPos = 0;

            // A lookup failure, such as a missing changer component or element, affects only this
            // position. The error is shown and every text and position of this entry is blanked or
            // zeroed, including lookups that had already succeeded. The Name attribute is kept and
            // the loop goes on with the next position.
            try {
              extExcitationFilterPos = GetPosition(node, mtbComponents, extExcitationFilter, "MTBRLExtFilterChanger");
              emissionFilterPos = GetPosition(node, mtbComponents, emissionFilter, "MTBEmissionFilterChanger");
              reflectorPos = GetPosition(node, mtbComponents, reflector, "MTBReflectorChanger");
              beamsplitterPos = GetPosition(node, mtbComponents, beamsplitter, "MTBBeamsplitterChanger");
            } catch (System.Exception x) {
              ErrorMessageBox.Show(new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.CannotWriteElement"), pos + 1, componentName), x));
              longName = shortName1 = shortName2 = string.Empty;
              reflector = emissionFilter = beamsplitter = extExcitationFilter = string.Empty;
              beamsplitterPos = reflectorPos = emissionFilterPos = extExcitationFilterPos = 0;
            }

            // Entries for a position start at 16 + pos * 16, so position 1 uses entries 32 to 44.
            // Offset 22 is always written empty.
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.VirtualReflector, (byte)(16 + pos * 16), Can29DescriptorEntryDataFormat.Text, longName);
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.VirtualReflector, (byte)(17 + pos * 16), Can29DescriptorEntryDataFormat.Text, shortName1);
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.VirtualReflector, (byte)(18 + pos * 16), Can29DescriptorEntryDataFormat.Text, shortName2);
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.VirtualReflector, (byte)(20 + pos * 16), Can29DescriptorEntryDataFormat.Text, emissionFilter);
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.VirtualReflector, (byte)(21 + pos * 16), Can29DescriptorEntryDataFormat.Text, beamsplitter);
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.VirtualReflector, (byte)(22 + pos * 16), Can29DescriptorEntryDataFormat.Text, string.Empty);
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.VirtualReflector, (byte)(23 + pos * 16), Can29DescriptorEntryDataFormat.Text, extExcitationFilter);
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.VirtualReflector, (byte)(24 + pos * 16), Can29DescriptorEntryDataFormat.Text, reflector);
            // Offsets 25 to 28 take the 1-based positions as unsigned bytes, in the order emission
            // filter, beamsplitter, external excitation filter, reflector.
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.VirtualReflector, (byte)(25 + pos * 16), Can29DescriptorEntryDataFormat.UByte, emissionFilterPos);
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.VirtualReflector, (byte)(26 + pos * 16), Can29DescriptorEntryDataFormat.UByte, beamsplitterPos);
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.VirtualReflector, (byte)(27 + pos * 16), Can29DescriptorEntryDataFormat.UByte, extExcitationFilterPos);
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.VirtualReflector, (byte)(28 + pos * 16), Can29DescriptorEntryDataFormat.UByte, reflectorPos);
            // The Name attribute at offset 19 is written after all the other entries of the block.
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.VirtualReflector, (byte)(19 + pos * 16), Can29DescriptorEntryDataFormat.Text, name);
          }
        }

        io.UpdateDescriptor(AquNode.Main);
      } catch (System.Exception ex) {
        io.UnlockDescriptor(AquNode.Main);
        ErrorMessageBox.Show(new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), componentName), ex));
        return false;
      }
      return true;
    } // Write



    /// <summary>
    /// Finds a single position at which two changers hold the given elements together. If both IDs
    /// are empty it returns 0, and if only one is empty it defers to the single-element overload.
    /// Otherwise it looks up both changer components by MTBId under the enclosing MTBConfiguration
    /// and throws if either one is missing.
    /// </summary>
    private byte GetPosition(System.Xml.XmlNode node, System.Xml.XPath.XPathNavigator mtbComponents, string elementID1, string mtbID1, string elementID2, string mtbID2) {
      if (elementID1.Length == 0 && elementID2.Length == 0) {
        return 0;
      }
      if (elementID2.Length == 0) {
        return this.GetPosition(node, mtbComponents, elementID1, mtbID1);
      }
      if (elementID1.Length == 0) {
        return this.GetPosition(node, mtbComponents, elementID2, mtbID2);
      }

      System.Xml.XmlNode changerNode1 = node.SelectSingleNode("ancestor::MTBConfiguration//Component[@MTBId='" + mtbID1 + "']");
      if (changerNode1 == null) {
        throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.ComponentMissing"), mtbID1));
      }
      System.Xml.XmlNode changerNode2 = node.SelectSingleNode("ancestor::MTBConfiguration//Component[@MTBId='" + mtbID2 + "']");
      if (changerNode2 == null) {
        throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.ComponentMissing"), mtbID2));
      }

      string name1 = MTBConfigResource.GetComponentName(changerNode1);
      string name2 = MTBConfigResource.GetComponentName(changerNode2);

      // The display names, with the order number in parentheses when there is one, are used only
      // in the message thrown when no shared position is found.
      System.Xml.XPath.XPathNavigator elementNavi1 = mtbComponents.SelectSingleNode("//Node[@Name='" + elementID1 + "']/Configuration/node()");
      string elementName1 = MTBConfigResource.GetComponentName(elementNavi1);
      string orderNo1 = MTBConfigUtil.GetInnerText(elementNavi1, "OrderNo");
      if (orderNo1.Length > 0) {
        elementName1 = string.Format("{0}   ({1})", elementName1, orderNo1);
      }
      System.Xml.XPath.XPathNavigator elementNavi2 = mtbComponents.SelectSingleNode("//Node[@Name='" + elementID2 + "']/Configuration/node()");
      string elementName2 = MTBConfigResource.GetComponentName(elementNavi2);
      string orderNo2 = MTBConfigUtil.GetInnerText(elementNavi2, "OrderNo");
      if (orderNo2.Length > 0) {
        elementName2 = string.Format("{0}   ({1})", elementName2, orderNo2);
      }

      byte pos = 0;
      System.Xml.XmlNode changerElementNode1, changerElementNode2;
      // Walks indexes 0, 1, 2 and so on for both changers in step. It returns the first index at
      // which changer 1 holds elementID1 and changer 2 holds elementID2, plus one, so a match at
      // Position 2 returns 3. The walk ends as soon as either changer has no element at the
      // current index, so a gap in the numbering ends the search.
      do {
        changerElementNode1 = changerNode1.SelectSingleNode(".//Element[@Position='" + pos.ToString() + "']");
        changerElementNode2 = changerNode2.SelectSingleNode(".//Element[@Position='" + pos.ToString() + "']");
        pos += 1;
        if (changerElementNode1 != null && changerElementNode2 != null
          && MTBConfigUtil.GetInnerText(changerElementNode1.Attributes["Name"]) == elementID1
          && MTBConfigUtil.GetInnerText(changerElementNode2.Attributes["Name"]) == elementID2) {
          return pos;
        }
      } while (changerElementNode1 != null && changerElementNode2 != null);

      throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.ElementsMissing"), elementName1, elementName2, name1, name2));
    } // GetPosition



    /// <summary>
    /// Returns 0 for an empty elementID. Otherwise it returns the element's Position attribute plus
    /// one, taken from the changer component whose MTBId is mtbID anywhere under the enclosing
    /// MTBConfiguration, so Position 3 gives 4. It throws if that component is missing or holds no
    /// element with that Name.
    /// </summary>
    private byte GetPosition(System.Xml.XmlNode node, System.Xml.XPath.XPathNavigator mtbComponents, string elementID, string mtbID) {
      if (elementID.Length == 0) {
        return 0;
      }

      System.Xml.XmlNode changerNode = node.SelectSingleNode("ancestor::MTBConfiguration//Component[@MTBId='" + mtbID + "']");
      if (changerNode == null) {
        throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.ComponentMissing"), mtbID));
      }

      string name = MTBConfigResource.GetComponentName(changerNode);

      // The element's display name, extended by its order number, is used only in the message
      // thrown when the changer lacks the element.
      System.Xml.XPath.XPathNavigator elementNavi = mtbComponents.SelectSingleNode("//Node[@Name='" + elementID + "']/Configuration/node()");
      string elementName = MTBConfigResource.GetComponentName(elementNavi);
      string orderNo = MTBConfigUtil.GetInnerText(elementNavi, "OrderNo");
      if (orderNo.Length > 0) {
        elementName = string.Format("{0}   ({1})", elementName, orderNo);
      }

      System.Xml.XmlNode changerElementNode = changerNode.SelectSingleNode(".//Element[@Name='" + elementID + "']");
      if (changerElementNode == null) {
        throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.ElementMissing"), elementName, name));
      }

      // byte.Parse uses the current culture and throws when Position is not a number from 0 to
      // 255. The exception reaches Write's per-position handler.
      return (byte)(byte.Parse(MTBConfigUtil.GetInnerText(changerElementNode.Attributes["Position"])) + 1);
    } // GetPosition

  }
}
