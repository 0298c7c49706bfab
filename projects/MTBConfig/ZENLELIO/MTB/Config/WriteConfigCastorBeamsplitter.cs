using BelbeNia;
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config {
	/// <summary>
	/// write properties for Castor components Beamsplitter
	/// </summary>
	public class WriteConfigCastorBeamsplitter : IWriteConfigAxioImager {
		/// <summary>
		/// Writes properties of a Beamsplitter
		/// </summary>
		/// <param name="node">Beamsplitter, Definition in config.xml</param>
		/// <param name="io">Object to communicate with the device</param>
		/// <param name="mtbComponents">Component Description out of Windows Resources</param>
		/// <returns>true: success, false: failed</returns>
		public bool Write(XmlNode node, MTBConfigIOPhoenix io, XPathNavigator mtbComponents) {
			string strName = "";
			try {
				strName = MTBConfigResource.GetComponentName(node);
				io.LockDescriptor(PhxNode.Main);
				// Unlike the Castor nosepiece, the file count is compared as it stands, without
				// adding one.
				int intPos = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
				// Same query as for the emission filter but with selector 2 on the reflector node.
				int intPosRef = io.ReadShort(PhxNode.Reflector, 0x18, 0x50, 8, new byte[] { 2 }, 500, 1, 3);
				if (intPos != intPosRef) {
					// Number of Tubeoptics Positions = &1 does not correspond to &2
					throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), strName));
				}
				bool bChanged = false;
				for (int i = 0; i < intPosRef; i++) {
					XmlNode el = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) + "']");
					if (el != null) {
						// read data for optical element from ChangerElements\Element[@Position]
						string strResNamePriEl = MTBConfigResource.GetComponentName(el); // resource name
						string strShortnameNosepEl = MTBConfigUtil.GetInnerText(el.Attributes["Name"]);
						// Any short name containing ".none" stores "none" as the resource name,
						// while the short name itself is written unchanged.
						if (strShortnameNosepEl.Contains(".none")) {
							strResNamePriEl = "none";
						}
						// Each position has its own descriptor, 5537 + i; position 3 uses 5540,
						// with the short name in entry 17.
						if (io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)(5537 + i), 17) != strShortnameNosepEl) {
							// this one has changed
							bChanged = true;
						}
						// write short name
						io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)(5537 + i), 16, Can29DescriptorEntryDataFormat.Text, strResNamePriEl); // write resource name
						io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)(5537 + i), 17, Can29DescriptorEntryDataFormat.Text, strShortnameNosepEl);
					}
				}
				// The ZEN calibration entries 48 to 57 are cleared only when some short name
				// changed and the firmware reports a version above 0.039.
				if (bChanged && io.GetFirmwareVersion(PhxNode.Main) > 0.039) {
					for (byte id = 48; id <= 57; id++) {
						io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.ZENCalibrationData, id, Can29DescriptorEntryDataFormat.Long, 0x0);
					}
				}
				io.UpdateDescriptor(PhxNode.Main);
			} catch (Exception exp) {
				io.UnlockDescriptor(PhxNode.Main);
				// Writing Data for Component "&1" failed
				ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), strName), exp));
				return false;
			}
			return true;
		}
	}
}
