/*
 * Writes the objective data of one Pollux nosepiece component from the configuration XML into the
 * Main node's Nosepiece descriptor, one block of sixteen entries per position. It follows the same
 * lock, compare, rewrite and UpdateDescriptor sequence as the Castor nosepiece writer. Here the
 * configured count must equal the device count with no extra position, and every reported position
 * is visited. The resource name is taken from the Name attribute text, and an empty position is
 * marked by Objective.none.
 */
using BelbeNia;
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config {
	/// <summary>
	/// write data for Pollux components Nosepiece
	/// </summary>
	public class WriteConfigPolluxNosepiece : IWriteConfigAxioImager {
		/// <summary>
		/// writes properties, current data and position correction array of a component
		/// </summary>
		/// <param name="node">node of the componnent from configuration section</param>
		/// <param name="io">Object to communicate with the device</param>
		/// <param name="mtbComponents">data from resources</param>
		/// <returns>true: success, false: failed</returns>
		public bool Write(XmlNode node, MTBConfigIOPhoenix io, XPathNavigator mtbComponents) {
			// Declared before the try so the catch can name the component in its error message.
			string strName = "";
			try {
				strName = MTBConfigResource.GetComponentName(node);
				io.LockDescriptor(PhxNode.Main);
				// The configured count is compared as it stands: NumberOfPositions 6 requires the
				// Objective node to report 6, and the loop then runs i from 0 to 5.
				int intPos = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
				int intPosRef = io.ReadShort(PhxNode.Objective, 0x18, 0x50, 8, new byte[] { 0 }, 500, 1, 3);
				// A mismatch aborts before any descriptor entry is written; a missing or
				// non-numeric count throws earlier and also lands in the catch.
				if (intPos != intPosRef) {
					// Number of Objective Positions = &1 does not correspond to &2
					throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), strName));
				}
				// write data for optical elements
				for (int i = 0; i < intPosRef; i++) {
					// Positions without a matching Element are skipped, leaving their device
					// entries as they are.
					XmlNode nodeEl = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) + "']");
					if (nodeEl != null) {
						// read data for optical element from Config\Component[Type="Nosepiece"]\ChangerElements\Element[@]
						string strResNameObjEl = MTBConfigResource.GetComponentName(MTBConfigUtil.GetInnerText(nodeEl.Attributes["Name"]));
						string strOrderNoObjEl = MTBConfigUtil.GetInnerText(nodeEl["OrderNo"]);
						string strMagObjEl = MTBConfigUtil.GetInnerText(nodeEl["Magnification"]);
						// Empty fields fall back to defaults: magnification 1, aperture and cover
						// slip limits -1, working distance and transmission values 0. Non-empty
						// values are parsed with the invariant culture, so "0.17" works while
						// "0,17" throws and fails the whole component.
						float fMagObjEl = strMagObjEl.Length > 0 ? float.Parse(strMagObjEl, CultureInfo.InvariantCulture) : 1;
						string strNAObjEl = MTBConfigUtil.GetInnerText(nodeEl["Aperture"]);
						float fNAObjEl = strNAObjEl.Length > 0 ? float.Parse(strNAObjEl, CultureInfo.InvariantCulture) : -1;
						string strImmersionObjEl = MTBConfigUtil.GetInnerText(nodeEl["Immersion"]);
						string strContrastObjEl = MTBConfigUtil.GetInnerText(nodeEl["Contrast"]);
						string strWDObjEl = MTBConfigUtil.GetInnerText(nodeEl["WorkingDistance"]);
						ushort usWdObjEl = strWDObjEl.Length > 0 ? ushort.Parse(strWDObjEl, CultureInfo.InvariantCulture) : (ushort)0;
						string strShortNameObjEl = MTBConfigUtil.GetInnerText(nodeEl.Attributes["Name"]);
						// Only the exact name Objective.none marks an empty position; it becomes
						// an empty short name, which also triggers the calibration reset below.
						if (strShortNameObjEl == "Objective.none") {
							strShortNameObjEl = string.Empty;
						}
						string strFeaturesObjEl = MTBConfigUtil.GetInnerText(nodeEl["Features"]);
						string strCategoryObjEl = MTBConfigUtil.GetInnerText(nodeEl["Category"]);
						string strMinCoverslipObjEl = MTBConfigUtil.GetInnerText(nodeEl["CoverSlipMin"]);
						float fMinCoverslipObjEl = strMinCoverslipObjEl.Length > 0 ? float.Parse(strMinCoverslipObjEl, CultureInfo.InvariantCulture) : -1;
						string strMaxCoverslipObjEl = MTBConfigUtil.GetInnerText(nodeEl["CoverSlipMax"]);
						float fMaxCoverslipObjEl = strMaxCoverslipObjEl.Length > 0 ? float.Parse(strMaxCoverslipObjEl, CultureInfo.InvariantCulture) : -1;
						string strTransmHighObjEl = MTBConfigUtil.GetInnerText(nodeEl["TransmHigh"]);
						short sTransmHighObjEl = strTransmHighObjEl.Length > 0 ? short.Parse(strTransmHighObjEl, CultureInfo.InvariantCulture) : (short)0;
						string strTransmLowObjEl = MTBConfigUtil.GetInnerText(nodeEl["TransmLow"]);
						short sTransmLowObjEl = strTransmLowObjEl.Length > 0 ? short.Parse(strTransmLowObjEl, CultureInfo.InvariantCulture) : (short)0;
						ulong ulCalibZEN = 0;
						ulong ulCalibObj = 0;
						// read name from objective descriptor
						string strNameNst = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(23 + i * 16));
						string strImmersionNst = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(20 + i * 16));
						string strContrastNst = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(21 + i * 16));
						// Only short name, immersion and contrast decide whether a block is
						// rewritten, so a change limited to magnification is not written while
						// these match. Because the short name is written last, a write that throws
						// partway leaves the old name in place, and the next run still rewrites
						// the block.
						if (strNameNst != strShortNameObjEl || strImmersionNst != strImmersionObjEl || strContrastNst != strContrastObjEl) {
							// this one is not set -> write data
							io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(16 + i * 16), Can29DescriptorEntryDataFormat.Text, strResNameObjEl); // write resource name
							io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(17 + i * 16), Can29DescriptorEntryDataFormat.Text, strOrderNoObjEl);
							io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(18 + i * 16), Can29DescriptorEntryDataFormat.Float, fMagObjEl);
							io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(19 + i * 16), Can29DescriptorEntryDataFormat.Float, fNAObjEl);
							io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(20 + i * 16), Can29DescriptorEntryDataFormat.Text, strImmersionObjEl);
							io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(21 + i * 16), Can29DescriptorEntryDataFormat.Text, strContrastObjEl);
							io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(22 + i * 16), Can29DescriptorEntryDataFormat.UShort, usWdObjEl);
							io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(24 + i * 16), Can29DescriptorEntryDataFormat.Text, strFeaturesObjEl);
							io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(25 + i * 16), Can29DescriptorEntryDataFormat.Text, strCategoryObjEl);
							// The maximum cover slip goes to offset 26 and the minimum to 27.
							io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(26 + i * 16), Can29DescriptorEntryDataFormat.Float, fMaxCoverslipObjEl);
							io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(27 + i * 16), Can29DescriptorEntryDataFormat.Float, fMinCoverslipObjEl);
							io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(28 + i * 16), Can29DescriptorEntryDataFormat.Short, sTransmHighObjEl);
							io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(29 + i * 16), Can29DescriptorEntryDataFormat.Short, sTransmLowObjEl);
							// Calibration entries 30 and 31 are zeroed only for an empty position;
							// a changed objective keeps its stored calibration values.
							if (strShortNameObjEl == string.Empty) {
								// reset calibration values for "none"
								io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(30 + i * 16), Can29DescriptorEntryDataFormat.ULong, ulCalibZEN);
								io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(31 + i * 16), Can29DescriptorEntryDataFormat.ULong, ulCalibObj);
							}
							// write short name as last property
							io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(23 + i * 16), Can29DescriptorEntryDataFormat.Text, strShortNameObjEl);
						}
					}
				}
				// Reached only when every position was processed without an exception.
				io.UpdateDescriptor(PhxNode.Main);
			} catch (Exception exp) {
				// Unlocking happens only on this failure path; the success path ends with
				// UpdateDescriptor instead.
				io.UnlockDescriptor(PhxNode.Main);
				// Writing Data for Component "&1" failed
				ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), strName), exp));
				return false;
			}
			return true;
		}
	}
}
