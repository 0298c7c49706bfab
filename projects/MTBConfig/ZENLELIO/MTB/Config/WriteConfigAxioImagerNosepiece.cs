/*
 * Writes objective data from an XML nosepiece node into the nosepiece descriptor of the Phoenix
 * Main node. It locks the descriptor and matches the XML position count against the count read
 * with selector 2. For each configured position it parses the values, reads back three stored
 * texts, and rewrites that position's 16-entry block only when one of them differs.
 * UpdateDescriptor follows the loop. Any exception, including a parse failure, unlocks the
 * descriptor, reports the component and returns false.
 */
namespace ZENLELIO.MTB.Config {
  public class WriteConfigAxioImagerNosepiece : IWriteConfigAxioImager {
    public bool Write(System.Xml.XmlNode node, MTBConfigIOPhoenix io, System.Xml.XPath.XPathNavigator mtbComponents) {
      string componentName = "";
      try {
        componentName = MTBConfigResource.GetComponentName(node);
        io.LockDescriptor(PhxNode.Main);

        int numPos = (int)int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), System.Globalization.CultureInfo.InvariantCulture);
        byte[] wheelName = MTBTool.ConvertCan29Data(new object[] { (byte)2 });
        // The count is read from the Main node with selector byte 2, converted by
        // MTBTool.ConvertCan29Data.
        int numPosRead = (int)io.ReadShort(PhxNode.Main, 24, 161, 5, wheelName, 500, 1, 3);

        if (numPos != numPosRead) {
          throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), componentName));
        }

        // numPosRead equals numPos here, because a mismatch has already thrown.
        for (int pos = 0; pos < numPosRead; pos++) {
          System.Xml.XmlNode changerNode = node.SelectSingleNode("ChangerElements/Element[@Position='" + pos.ToString(System.Globalization.CultureInfo.InvariantCulture) + "']");
          if (changerNode != null) {
            // The stored display name is resolved from the Name attribute, while nameElem below
            // keeps the raw identifier for offset 23.
            string name = MTBConfigResource.GetComponentName(MTBConfigUtil.GetInnerText(changerNode.Attributes["Name"]));
            string orderNo = MTBConfigUtil.GetInnerText(changerNode["OrderNo"]);
            string magnification = MTBConfigUtil.GetInnerText(changerNode["Magnification"]);
            // Missing values get defaults: magnification 1, aperture and both cover slip limits
            // -1, working distance and both transmission values 0. Values that are present are
            // parsed with the invariant culture and throw on bad text.
            float mag = magnification.Length > 0 ? float.Parse(magnification, System.Globalization.CultureInfo.InvariantCulture) : 1;
            magnification = MTBConfigUtil.GetInnerText(changerNode["Aperture"]);
            float apt = magnification.Length > 0 ? float.Parse(magnification, System.Globalization.CultureInfo.InvariantCulture) : -1;

            string immersion = MTBConfigUtil.GetInnerText(changerNode["Immersion"]);
            string contrast = MTBConfigUtil.GetInnerText(changerNode["Contrast"]);
            magnification = MTBConfigUtil.GetInnerText(changerNode["WorkingDistance"]);
            ushort wd = magnification.Length > 0 ? ushort.Parse(magnification, System.Globalization.CultureInfo.InvariantCulture) : (ushort)0;
            string nameElem = MTBConfigUtil.GetInnerText(changerNode.Attributes["Name"]);
            // The identifier Objective.none is stored as an empty string, which marks an empty
            // position.
            if (nameElem == "Objective.none") nameElem = string.Empty;

            string features = MTBConfigUtil.GetInnerText(changerNode["Features"]);
            string category = MTBConfigUtil.GetInnerText(changerNode["Category"]);
            magnification = MTBConfigUtil.GetInnerText(changerNode["CoverSlipMin"]);
            float csMin = magnification.Length > 0 ? float.Parse(magnification, System.Globalization.CultureInfo.InvariantCulture) : -1;
            magnification = MTBConfigUtil.GetInnerText(changerNode["CoverSlipMax"]);
            float csMax = magnification.Length > 0 ? float.Parse(magnification, System.Globalization.CultureInfo.InvariantCulture) : -1;
            magnification = MTBConfigUtil.GetInnerText(changerNode["TransmHigh"]);
            short transmHigh = magnification.Length > 0 ? short.Parse(magnification, System.Globalization.CultureInfo.InvariantCulture) : (short)0;
            magnification = MTBConfigUtil.GetInnerText(changerNode["TransmLow"]);
            short transmLow = magnification.Length > 0 ? short.Parse(magnification, System.Globalization.CultureInfo.InvariantCulture) : (short)0;
            // Both ULong entries are written as 0 only for an empty position. Otherwise offsets 30
            // and 31 keep their stored values.
            ulong trfhigh = 0, trfLow = 0;

            // Offsets 23, 20 and 21 hold the element identifier, immersion and contrast. If all
            // three equal the new values the block is left as it is, so a change to another field
            // alone, for example magnification, is not written.
            string nameOld = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(23 + pos * 16));
            string immOld = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(20 + pos * 16));
            string contrOld = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(21 + pos * 16));
            //if the name is the same as the read-back value
            //the whole parameter set can be skipped because probably all parameters have not been changed
            if (nameOld != nameElem || immOld != immersion || contrOld != contrast) {
              //write the whole parameter set
              io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(16 + pos * 16), Can29DescriptorEntryDataFormat.Text, name);
              // Entries for a position start at 16 + pos * 16, so position 1 covers entries 32 to
              // 47.
              io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(17 + pos * 16), Can29DescriptorEntryDataFormat.Text, orderNo);
              io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(18 + pos * 16), Can29DescriptorEntryDataFormat.Float, mag);
              io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(19 + pos * 16), Can29DescriptorEntryDataFormat.Float, apt);
              io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(20 + pos * 16), Can29DescriptorEntryDataFormat.Text, immersion);
              io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(21 + pos * 16), Can29DescriptorEntryDataFormat.Text, contrast);
              io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(22 + pos * 16), Can29DescriptorEntryDataFormat.UShort, wd);
              io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(24 + pos * 16), Can29DescriptorEntryDataFormat.Text, features);
              io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(25 + pos * 16), Can29DescriptorEntryDataFormat.Text, category);
              // Offset 26 takes the cover slip maximum and offset 27 the minimum.
              io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(26 + pos * 16), Can29DescriptorEntryDataFormat.Float, csMax);
              io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(27 + pos * 16), Can29DescriptorEntryDataFormat.Float, csMin);
              io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(28 + pos * 16), Can29DescriptorEntryDataFormat.Short, transmHigh);
              io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(29 + pos * 16), Can29DescriptorEntryDataFormat.Short, transmLow);
              if (nameElem == string.Empty) {
                io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(30 + pos * 16), Can29DescriptorEntryDataFormat.ULong, trfhigh);
                io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(31 + pos * 16), Can29DescriptorEntryDataFormat.ULong, trfLow);
              }
              // The identifier at offset 23 is written last, after the rest of the block.
              io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(23 + pos * 16), Can29DescriptorEntryDataFormat.Text, nameElem);
            }
          } // if (changerNode != null)
        } // for(int pos = 0;

        io.UpdateDescriptor(PhxNode.Main);
      } catch (System.Exception ex) {
        io.UnlockDescriptor(PhxNode.Main);
        ErrorMessageBox.Show(new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), componentName), ex));
        return false;
      }
      return true;
    } // Write
  }
}
