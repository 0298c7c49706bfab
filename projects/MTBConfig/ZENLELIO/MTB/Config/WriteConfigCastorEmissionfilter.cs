using BelbeNia;
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config {
	/// <summary>
	/// write properties for Castor components EmissionFilter
	/// </summary>
	public class WriteConfigCastorEmissionfilter : IWriteConfigAxioImager {
		/// <summary>
		/// routine to write properties and current data of a CAN-Component
		/// </summary>
		/// <param name="node">EmissionFilter, Definition in config.xml</param>
		/// <param name="io">Object to communicate with the device</param>
		/// <param name="mtbComponents">Component Description out of Windows Resources</param>
		/// <returns>true: success, false: failed</returns>
		public bool Write(XmlNode node, MTBConfigIOPhoenix io, XPathNavigator mtbComponents) {
			string strName = "";
			try {
				strName = MTBConfigResource.GetComponentName(node);
				io.LockDescriptor(PhxNode.Main);
				// The file count is taken as it stands and must equal the controller count.
				int intPos = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
				// Selector 3 on the reflector node reads the emission filter count, where the
				// beamsplitter uses 2.
				int intPosRef = io.ReadShort(PhxNode.Reflector, 0x18, 0x50, 8, new byte[] { 3 }, 500, 1, 3);
				if (intPos != intPosRef) {
					// Number of Emission Filter Positions = &1 does not correspond to &2
					throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), strName));
				}
				for (int i = 0; i < intPosRef; i++) {
					XmlNode nodeEl = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) + "']");
					if (nodeEl != null) {
						// read data for optical element from ChangerElements\Element[@Position]
						string strResName = MTBConfigResource.GetComponentName(nodeEl); // resource name
						string strShortname = MTBConfigUtil.GetInnerText(nodeEl.Attributes["Name"]);
						// Any short name containing ".none" stores "none" as the resource name;
						// the short name is stored unchanged.
						if (strShortname.Contains(".none")) {
							strResName = "none";
						}
						// Each position has its own descriptor, 5569 + i; there is no change check
						// and no calibration reset, so every configured position is rewritten each
						// run.
						io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)(5569 + i), 16, Can29DescriptorEntryDataFormat.Text, strResName); // write resource name
						io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)(5569 + i), 17, Can29DescriptorEntryDataFormat.Text, strShortname);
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
