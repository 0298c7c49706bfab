/*
 * Writes per-position data for a nosepiece into the descriptor of the Main node. It locks the
 * descriptor and requires the configured NumberOfPositions to equal the count read from the
 * firmware. For each position that has a ChangerElement, it parses the fields with defaults and
 * compares three text entries with the firmware. When any of the three differs, it rewrites that
 * position's block of entries. After all positions it updates the descriptor once. Any exception
 * unlocks the descriptor, reports the component name and returns false.
 */
using System;
using System.Globalization;
using System.Xml;
using ZENLELIO.MTB.MicControl;

using ZENLELIO.MTB.Api;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
	public class WriteConfigAquilaNosepiece : IWriteConfigAquila
	{
		public WriteConfigAquilaNosepiece()
		{
		}
		
		public bool Write(XmlNode node, MTBConfigIOAquila io, XPathNavigator mtbComponents)
		{
			// Starts empty so the error message can still be formatted if reading the component
			// name throws.
			string name = "";
			
			try
			{
				name = MTBConfigResource.GetComponentName(node);
				io.LockDescriptor(AquNode.Main);
				
				// A value that cannot be converted throws and is reported through the catch block.
				int numElem = Convert.ToInt32(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
				
				byte[] dataOut = MTBTool.ConvertCan29Data((byte) 2);
				int numElemFirmware = io.ReadShort(AquNode.Main, 24, 161, 5, dataOut, 500, 1, 3);
				
				// A mismatch throws before any descriptor entry is written, so the device is left
				// unchanged.
				if(numElem != numElemFirmware)
				{
					throw new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), name));
				}
				
				// Positions count from 0. A position with no matching Element (by Position
				// attribute) is skipped, and its device entries stay as they are.
				for(int i = 0; i < numElemFirmware; i++)
				{
					XmlNode changerElement = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) +"']");
					if(changerElement != null)
					{
						// objectName is the resolved component name, while displayName below keeps
						// the raw Name attribute.
						string objectName = MTBConfigResource.GetComponentName(MTBConfigUtil.GetInnerText(changerElement.Attributes["Name"]));
						string orderNum = MTBConfigUtil.GetInnerText(changerElement["OrderNo"]);
						string magn = MTBConfigUtil.GetInnerText(changerElement["Magnification"]);
						// Defaults when an element is empty: magnification 1.0, aperture and cover
						// slip limits -1.0, working distance and transmissions 0. Parsing is
						// invariant, so "0.25" parses and "0,25" does not.
						float magnification = magn.Length > 0 ? float.Parse(magn, CultureInfo.InvariantCulture) : 1.0f;
						magn = MTBConfigUtil.GetInnerText(changerElement["Aperture"]);
						float aperture = magn.Length > 0 ? float.Parse(magn, CultureInfo.InvariantCulture) : -1.0f;
						string immersion = MTBConfigUtil.GetInnerText(changerElement["Immersion"]);
						string prism = MTBConfigUtil.GetInnerText(changerElement["Contrast"]);
						magn = MTBConfigUtil.GetInnerText(changerElement["WorkingDistance"]);
						UInt16 workingDistance = magn.Length > 0 ? UInt16.Parse(magn, CultureInfo.InvariantCulture) : (UInt16) 0;
						
						string displayName = MTBConfigUtil.GetInnerText(changerElement.Attributes["Name"]);
						// "Objective.none" becomes an empty display name, which later also causes
						// both user ID entries to be written as zero.
						if(displayName == "Objective.none")
						{
							displayName = String.Empty;
						}
						string objectiveRef = MTBConfigUtil.GetInnerText(changerElement["Features"]);
						string category = MTBConfigUtil.GetInnerText(changerElement["Category"]);
						magn = MTBConfigUtil.GetInnerText(changerElement["CoverSlipMax"]);
						float coverSlipMax = magn.Length > 0 ? float.Parse(magn, CultureInfo.InvariantCulture) : -1.0f;
						magn = MTBConfigUtil.GetInnerText(changerElement["CoverSlipMin"]);
						float coverSlipMin = magn.Length > 0 ? float.Parse(magn, CultureInfo.InvariantCulture) : -1.0f;
						magn = MTBConfigUtil.GetInnerText(changerElement["TransmHigh"]);
						Int16 tramsmissionHigh = magn.Length > 0 ? Convert.ToInt16(magn, CultureInfo.InvariantCulture) : (Int16) 0;
						magn = MTBConfigUtil.GetInnerText(changerElement["TransmLow"]);
						Int16 tramsmissionLow = magn.Length > 0 ? Convert.ToInt16(magn, CultureInfo.InvariantCulture) : (Int16) 0;
						UInt64 userId = 0;
						UInt64 lockedByUserId = 0;
						
						// Each position owns a block of 16 entry indices starting at 16 + i*16.
						// Position 2's display name is entry 23 + 32 = 55. The byte cast keeps
						// every index in range only for positions 0 to 14 (31 + 14*16 = 255).
						string displayNameFirmware = io.ReadTextDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (23 + (i * 16)));
						string immersionFirmware = io.ReadTextDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (20 + (i * 16)));
						string prismFirmware = io.ReadTextDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (21 + (i * 16)));
						
						// Only display name, immersion and contrast are compared. A change to a
						// field such as magnification alone does not cause a rewrite.
						if(displayNameFirmware != displayName || immersionFirmware != immersion || prismFirmware != prism)
						{
							io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (16 + (i * 16)), Can29DescriptorEntryDataFormat.Text, objectName);
							io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (17 + (i * 16)), Can29DescriptorEntryDataFormat.Text, orderNum);
							io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (18 + (i * 16)), Can29DescriptorEntryDataFormat.Float, magnification);
							io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (19 + (i * 16)), Can29DescriptorEntryDataFormat.Float, aperture);
							io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (20 + (i * 16)), Can29DescriptorEntryDataFormat.Text, immersion);
							io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (21 + (i * 16)), Can29DescriptorEntryDataFormat.Text, prism);
							io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (22 + (i * 16)), Can29DescriptorEntryDataFormat.UShort, workingDistance);
							io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (24 + (i * 16)), Can29DescriptorEntryDataFormat.Text, objectiveRef);
							io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (25 + (i * 16)), Can29DescriptorEntryDataFormat.Text, category);
							io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (26 + (i * 16)), Can29DescriptorEntryDataFormat.Float, coverSlipMax);
							io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (27 + (i * 16)), Can29DescriptorEntryDataFormat.Float, coverSlipMin);
							io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (28 + (i * 16)), Can29DescriptorEntryDataFormat.Short, tramsmissionHigh);
							io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (29 + (i * 16)), Can29DescriptorEntryDataFormat.Short, tramsmissionLow);
							
							// The two user ID entries (offsets 30 and 31) are reset only when the
							// position has no display name.
							if(displayName == String.Empty)
							{
								io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (30 + (i * 16)), Can29DescriptorEntryDataFormat.ULong, userId);
								io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (31 + (i * 16)), Can29DescriptorEntryDataFormat.ULong, lockedByUserId);
							}
							
							
							// The display name goes last, so an exception partway through the
							// block leaves the firmware's old display name in place.
							io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Nosepiece, (byte) (23 + (i * 16)), Can29DescriptorEntryDataFormat.Text, displayName);
						}
					}
				}
				
				// Called once, after every position has been handled.
				io.UpdateDescriptor(AquNode.Main);
			}
			catch(Exception e)
			{
				// The descriptor is unlocked here only on failure.
				io.UnlockDescriptor(AquNode.Main);
				ErrorMessageBox.Show(new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), name), e));
				
				return false;
			}
			
			return true;
		}
	}
}
