/*
 * Copies position names from an XML component node into the Main node's filter wheel descriptor,
 * for the wheel whose position count is read from the CombiWheel node with selector byte 0. The
 * descriptor is locked first. If the XML's NumberOfPositions differs from the count on the device,
 * the method stops before writing anything. Each position listed under ChangerElements is written,
 * and UpdateDescriptor then commits the changes. Any exception unlocks the descriptor, shows an
 * error and returns false.
 */
namespace ZENLELIO.MTB.Config {

  public class WriteConfigAquilaEmissionFilterwheel : IWriteConfigAquila {
    public bool Write(System.Xml.XmlNode node, MTBConfigIOAquila io, System.Xml.XPath.XPathNavigator mtbComponents) {
      string componentName = "";
      try {
        componentName = MTBConfigResource.GetComponentName(node);
        io.LockDescriptor(AquNode.Main);

        int numPos = (int)int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), System.Globalization.CultureInfo.InvariantCulture);
        byte[] wheelNumber = new byte[1] { 0 };
        // Selector byte 0 picks this wheel on the CombiWheel node, where the beamsplitter writer
        // uses 1.
        int numPosRead = (int)io.ReadShort(AquNode.CombiWheel, 24, 80, 8, wheelNumber, 500, 1, 3);
        if (numPos != numPosRead) {
          throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), componentName));
        }

        for (int pos = 0; pos < numPos; pos++) {
          System.Xml.XmlNode changerNode = node.SelectSingleNode("ChangerElements/Element[@Position='" + pos.ToString(System.Globalization.CultureInfo.InvariantCulture) + "']");
          if (changerNode != null) {
            string name = MTBConfigUtil.GetInnerText(changerNode.Attributes["Name"]);
            // Each position owns a block of 16 entries and its name sits at offset 17, so position
            // 2 writes entry 49. Positions with no Element node are skipped.
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Filterwheels, (byte)(17 + pos * 16), Can29DescriptorEntryDataFormat.Text, name);
          }
        }

        io.UpdateDescriptor(AquNode.Main);
      } catch (System.Exception ex) {
        io.UnlockDescriptor(AquNode.Main);
        ErrorMessageBox.Show(new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), componentName), ex));
        return false;
      }
      return true;
    }
  }
}
