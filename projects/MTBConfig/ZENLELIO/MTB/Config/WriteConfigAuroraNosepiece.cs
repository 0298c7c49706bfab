/*
 * Writes the nosepiece section of an XML configuration into the Main node's nosepiece descriptor
 * on the device. Write first checks that the configured position count matches the count read back
 * from the device. It then walks the positions by index, and for each configured position it
 * rewrites that position's block of descriptor entries only when the stored short name, immersion
 * or contrast differ. The descriptor is locked before any access and committed with
 * UpdateDescriptor after the loop. Any exception unlocks it, shows a wrapped error and makes Write
 * return false.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
	#region Write config classes

	#region Microscope components

	#region Nosepiece
	/// <summary>
	/// Implements IWriteConfigAurora for the nosepiece and holds no state, so each Write call works
	/// only from its arguments.
	/// </summary>
	public class WriteConfigAuroraNosepiece : IWriteConfigAurora
	{

		#region Methods

		public bool Write(XmlNode node, MTBConfigIOAurora io, XPathNavigator mtbComponents)
		{
			// Starts empty so the error message in the catch block still has a value if reading
			// the component name throws.
			string strName = string.Empty;
			try
			{
				strName = MTBConfigResource.GetComponentName(node);
				io.LockDescriptor(AurNode.Main);
				// A missing or non-numeric NumberOfPositions throws here and is reported through
				// the catch block like any other failure.
				int iNumberOfPos = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
                byte[] send =MTBTool.ConvertCan29Data( new object[] { (byte)0x02 });
                // The device's own position count is read from the Main node using the request
                // built above, and the configuration is rejected unless both counts agree.
                int iNumberOfPosAur = io.ReadShort(AurNode.Main, 24, 161, 5,send , 500, 1, 3);
				if (iNumberOfPos != iNumberOfPosAur)
				{
					throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), strName));
				}
				// Each position i owns sixteen descriptor entries starting at 16 + i * 16, so
				// position 0 uses entries 16 to 31 and position 2 uses entries 48 to 63.
				for (int i = 0; i < iNumberOfPosAur; i++)
				{
					XmlNode xn = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) + "']");
					// Positions with no matching Element in the configuration are left untouched
					// on the device.
					if (xn != null)
					{
						string partName = MTBConfigResource.GetComponentName(MTBConfigUtil.GetInnerText(xn.Attributes["Name"]));
						string orderNumber = MTBConfigUtil.GetInnerText(xn["OrderNo"]);
						string mag = MTBConfigUtil.GetInnerText(xn["Magnification"]);
						// Empty optional fields fall back to defaults: magnification 1.0, aperture
						// and cover slip limits -1.0, and working distance and transmission limits
						// 0. Non-empty text that does not parse throws.
						float magnification = (mag.Length > 0) ? float.Parse(mag, CultureInfo.InvariantCulture) : 1.0f;
						string app = MTBConfigUtil.GetInnerText(xn["Aperture"]);
						float aperture = (app.Length > 0) ? float.Parse(app, CultureInfo.InvariantCulture) : -1.0f;
						string immersion = MTBConfigUtil.GetInnerText(xn["Immersion"]);
						string contrast = MTBConfigUtil.GetInnerText(xn["Contrast"]);
						string wd = MTBConfigUtil.GetInnerText(xn["WorkingDistance"]);
						ushort focalDist = (wd.Length > 0) ? ushort.Parse(wd, CultureInfo.InvariantCulture) : (ushort)0;
						string sName = MTBConfigUtil.GetInnerText(xn.Attributes["Name"]);
						// Mapping Objective.none to empty makes an unassigned slot compare equal
						// to an empty stored short name, and it also selects the counter reset
						// below.
						if(sName == "Objective.none") sName = string.Empty;
						string features = MTBConfigUtil.GetInnerText(xn["Features"]);
						string category = MTBConfigUtil.GetInnerText(xn["Category"]);
						string cSMinStr = MTBConfigUtil.GetInnerText(xn["CoverSlipMin"]);
						float cSMin = (cSMinStr.Length > 0) ? float.Parse(cSMinStr, CultureInfo.InvariantCulture) : -1.0f;
						string cSMaxStr = MTBConfigUtil.GetInnerText(xn["CoverSlipMax"]);
						float cSMax = (cSMaxStr.Length > 0) ? float.Parse(cSMaxStr, CultureInfo.InvariantCulture) : -1.0f;
						string upperStr = MTBConfigUtil.GetInnerText(xn["TransmHigh"]);
						short upper = (upperStr.Length > 0) ? short.Parse(upperStr, CultureInfo.InvariantCulture) : (short)0;
						string lowerStr = MTBConfigUtil.GetInnerText(xn["TransmLow"]);
						short lower = (lowerStr.Length > 0) ? short.Parse(lowerStr, CultureInfo.InvariantCulture) : (short)0;
						ulong onlineActivated = 0ul;
						ulong onlineUsageTime = 0ul;
						string curSName = io.ReadTextDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(23 + i * 16));
						string curImm = io.ReadTextDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(20 + i * 16));
						string curCon = io.ReadTextDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(21 + i * 16));
						// Only these three text entries decide whether the block is rewritten. A
						// change to magnification alone, for example, is not written while all
						// three still match.
						if (curSName != sName || curImm != immersion || curCon != contrast)
						{
							io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(16 + i * 16), Can29DescriptorEntryDataFormat.Text, partName);
							io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(17 + i * 16), Can29DescriptorEntryDataFormat.Text, orderNumber);
							io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(18 + i * 16), Can29DescriptorEntryDataFormat.Float, magnification);
                            io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(19 + i * 16), Can29DescriptorEntryDataFormat.Float, aperture);
                            io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(20 + i * 16), Can29DescriptorEntryDataFormat.Text, immersion);
                            io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(21 + i * 16), Can29DescriptorEntryDataFormat.Text, contrast);
							io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(22 + i * 16), Can29DescriptorEntryDataFormat.UShort, focalDist);
							io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(24 + i * 16), Can29DescriptorEntryDataFormat.Text, features);
							io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(25 + i * 16), Can29DescriptorEntryDataFormat.Text, category);
							io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(26 + i * 16), Can29DescriptorEntryDataFormat.Float, cSMax);
							io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(27 + i * 16), Can29DescriptorEntryDataFormat.Float, cSMin);
							io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(28 + i * 16), Can29DescriptorEntryDataFormat.Short, upper);
							io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(29 + i * 16), Can29DescriptorEntryDataFormat.Short, lower);
							// The two ULong counters at offsets 30 and 31 are zeroed only for an
							// empty slot, so a named objective keeps its stored values.
							if (sName == string.Empty)
							{
                                io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(30 + i * 16), Can29DescriptorEntryDataFormat.ULong, onlineActivated);
                                io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(31 + i * 16), Can29DescriptorEntryDataFormat.ULong, onlineUsageTime);
                            }
							// The short name, one of the three compared values, is written after
							// all other entries of the block.
							io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Nosepiece, (byte)(23 + i * 16), Can29DescriptorEntryDataFormat.Text, sName);
						}
					}
				}
				// Commits everything written in the loop to the Main node in one step, and runs
				// even when no position changed.
				io.UpdateDescriptor(AurNode.Main);
			}
			catch (Exception ex)
			{
				// Releases the descriptor locked at the start whenever any step fails, including
				// parse errors and a position-count mismatch.
				io.UnlockDescriptor(AurNode.Main);
				ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), strName), ex));
				// False tells the caller the component was not written, and the error has already
				// been shown to the user.
				return false;
			}
			return true;
		}

		#endregion
	}
	#endregion

	#endregion
	#endregion
}
