/*
 * Writes the positions of a reflector turret from its XML configuration node into CAN 2.9
 * descriptor 25 of the device. Write locks the descriptor and checks that the configured position
 * count matches the count read back from the device. Then, for each position that has an Element
 * in ChangerElements, it reads names and optical values, with defaults for empty items, and writes
 * them as descriptor entries. Which entries are written depends on the element's module type, and
 * ReadArea supplies the values of one spectral area. Any exception unlocks the descriptor, shows
 * an error and makes Write return false; success ends with UpdateDescriptor.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Globalization;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Class to write configuration for reflector turret.
	/// </summary>
	public class WriteConfigWegaReflectorTurret : IWriteConfigCAN29
	{
        /// <summary>
        /// Names must match the ACRModuleType text exactly, because Enum.Parse is called without
        /// ignoring case. The name of the parsed value is also written as the module type text.
        /// Values run None 0, Reflector 2, and then one higher per member up to Misc 8.
        /// </summary>
        public enum RefModuleType
        {
            None = 0,
            Reflector = 2,
            Contrast,
            Optovar,
            Filter,
            Beamsplitter,
            Fluorochrome,
            Misc
        };

        #region IWriteConfigCAN29 Members

        public bool Write(XmlNode node, MTBConfigIOCAN29 io, XPathNavigator mtbComponents)
		{
            // Set before the try so that the message in the catch has a value even when looking up
            // the name fails.
            string deviceName = "";
			try
			{
				deviceName = MTBConfigResource.GetComponentName(node);

				// descriptor for reflector turrets is 25
				io.LockDescriptor(25);
                // A NumberOfPositions text that is not an integer throws, which sends control to
                // the catch.
                int numPositions = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
                
				byte num = 2;
                byte[] array = MTBTool.ConvertCan29Data(num);
                int numPos = io.ReadShort(102, 24, (short)80, (byte)8, array, 500, 1, 3);
				// A mismatch between the configured and the device's position count aborts before
				// any entry is written. The message names the device, and the catch below makes
				// Write return false.
				if (numPositions != numPos)
				{
					throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), deviceName));
				}

                // Positions are numbered from 0 to numPos - 1. A position with no matching Element
                // is skipped, and its descriptor entries stay as they are.
                for (int i = 0; i < numPos; i++)
                {
                    XmlNode xNodeElement = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) + "']");
                    
                    // Each position has its own entry block at 5377 + position, so position 0 uses
                    // 5377 and position 3 uses 5380.
                    if (xNodeElement != null)
                    {
                        // write element
                        ushort startAddr = (ushort)(5377 + i);	

                        string s = MTBConfigUtil.GetInnerText(xNodeElement["ACRModuleType"]);
                        RefModuleType modType = RefModuleType.None;
                        // An empty ACRModuleType means None. Enum.Parse also accepts a numeric
                        // text, and an unknown name throws into the catch.
                        if (s.Length > 0) modType = (RefModuleType)Enum.Parse(typeof(RefModuleType), s);

                        string LongName = MTBConfigUtil.GetInnerText(xNodeElement["LongName"]);
                        string SelectBoxIcon = MTBConfigUtil.GetInnerText(xNodeElement.Attributes["Name"]);
                        // The element name "Reflector.none" is stored as an empty icon name.
                        if (SelectBoxIcon == "Reflector.none") SelectBoxIcon = string.Empty;
                        string DetailedName = MTBConfigUtil.GetInnerText(xNodeElement["Usage"]);
                        string ModuleType = modType.ToString();
                        string CorningCip = MTBConfigUtil.GetInnerText(xNodeElement["OrderNo"]);
                        string ShortName1 = MTBConfigUtil.GetInnerText(xNodeElement["ShortName1"]);
                        string ShortName2 = MTBConfigUtil.GetInnerText(xNodeElement["ShortName2"]);

                        // Both optics values stay 0 and are written only for modules of type None.
                        UInt64 EffectiveOptics = 0;
                        EffectiveOptics = 0; // not used in this version
                        UInt64 BasicOptics = 0;
                        BasicOptics = 0; // not used in this version

                        s = MTBConfigUtil.GetInnerText(xNodeElement["Magnification"]);
                        // An empty Magnification gives 1.0. The value is written only for Optovar
                        // modules.
                        float optovar = (s.Length > 0) ? float.Parse(s, CultureInfo.InvariantCulture) : 1.0f;

                        string ContrastType = MTBConfigUtil.GetInnerText(xNodeElement["Contrast"]);

                        s = MTBConfigUtil.GetInnerText(xNodeElement["TransmLow"]);
                        // TransmLow and TransmHigh are shared by Contrast and Beamsplitter
                        // modules, and each type writes them under different entry numbers.
                        Int16 TransmLow = (s.Length > 0) ? Int16.Parse(s, CultureInfo.InvariantCulture) : (Int16)0;
                        s = MTBConfigUtil.GetInnerText(xNodeElement["TransmHigh"]);
                        Int16 TransmHigh = (s.Length > 0) ? Int16.Parse(s, CultureInfo.InvariantCulture) : (Int16)0;
                        s = MTBConfigUtil.GetInnerText(xNodeElement["XShift"]);
                        // An empty shift gives -128. A given shift must lie in the sbyte range
                        // -128 to 127, or Parse throws. Shifts are written only for Contrast
                        // modules.
                        sbyte ShiftX = (s.Length > 0) ? sbyte.Parse(s, CultureInfo.InvariantCulture) : (sbyte)-128;
                        s= MTBConfigUtil.GetInnerText(xNodeElement["YShift"]);
                        sbyte ShiftY = (s.Length > 0) ? sbyte.Parse(s, CultureInfo.InvariantCulture) : (sbyte)-128;

                        s = MTBConfigUtil.GetInnerText(xNodeElement["Refl"]);
                        // Refl, ReflLow, ReflHigh and Transm are written only for Beamsplitter
                        // modules; an empty text gives 0.
                        byte Refl = (s.Length > 0) ? byte.Parse(s, CultureInfo.InvariantCulture) : (byte)0;
                        s = MTBConfigUtil.GetInnerText(xNodeElement["ReflLow"]);
                        Int16 ReflLow = (s.Length > 0) ? Int16.Parse(s, CultureInfo.InvariantCulture) : (Int16)0;
                        s = MTBConfigUtil.GetInnerText(xNodeElement["ReflHigh"]);
                        Int16 ReflHigh = (s.Length > 0) ? Int16.Parse(s, CultureInfo.InvariantCulture) : (Int16)0;
                        s = MTBConfigUtil.GetInnerText(xNodeElement["Transm"]);
                        byte Transm = (s.Length > 0) ? byte.Parse(s, CultureInfo.InvariantCulture) : (byte)0;

                        // There are four spectral areas of five values each. All start at 0 and
                        // keep that value when the element has fewer Area children.
                        UInt16 ExcLowArea0, ExcHighArea0, SpliArea0, EmisLowArea0, EmisHighArea0;
                        ExcLowArea0 = 0; ExcHighArea0 = 0; SpliArea0 = 0; EmisLowArea0 = 0; EmisHighArea0 = 0;
                        UInt16 ExcLowArea1, ExcHighArea1, SpliArea1, EmisLowArea1, EmisHighArea1;
                        ExcLowArea1 = 0; ExcHighArea1 = 0; SpliArea1 = 0; EmisLowArea1 = 0; EmisHighArea1 = 0;
                        UInt16 ExcLowArea2, ExcHighArea2, SpliArea2, EmisLowArea2, EmisHighArea2;
                        ExcLowArea2 = 0; ExcHighArea2 = 0; SpliArea2 = 0; EmisLowArea2 = 0; EmisHighArea2 = 0;
                        UInt16 ExcLowArea3, ExcHighArea3, SpliArea3, EmisLowArea3, EmisHighArea3;
                        ExcLowArea3 = 0; ExcHighArea3 = 0; SpliArea3 = 0; EmisLowArea3 = 0; EmisHighArea3 = 0;

                        XmlNodeList xNodes = xNodeElement.SelectNodes("Area");
                        // Only the first four Area children are read; any further ones are
                        // ignored.
                        for (int l = 0; l < xNodes.Count; l++)
                        {
                            if (l == 0)
                            {
                                ReadArea(xNodes[l], ref ExcLowArea0, ref ExcHighArea0, ref SpliArea0, ref EmisLowArea0, ref EmisHighArea0);
                            }
                            else if (l == 1)
                            {
                                ReadArea(xNodes[l], ref ExcLowArea1, ref ExcHighArea1, ref SpliArea1, ref EmisLowArea1, ref EmisHighArea1);
                            }
                            else if (l == 2)
                            {
                                ReadArea(xNodes[l], ref ExcLowArea2, ref ExcHighArea2, ref SpliArea2, ref EmisLowArea2, ref EmisHighArea2);
                            }
                            else if (l == 3)
                            {
                                ReadArea(xNodes[l], ref ExcLowArea3, ref ExcHighArea3, ref SpliArea3, ref EmisLowArea3, ref EmisHighArea3);
                            }
                        }

                        s = MTBConfigUtil.GetInnerText(xNodeElement["Features"]);
                        // Features must be a byte from 0 to 255 and is written only for Reflector
                        // modules.
                        byte fflags = (s.Length > 0) ? byte.Parse(s, CultureInfo.InvariantCulture) : (byte)0;

                        // Entry 17 holds the select box icon and decides whether the position is
                        // written at all. If it already equals the configured icon, nothing for
                        // this position is written, even when other fields differ.
                        if(io.ReadTextDescriptorEntry(25, startAddr, 17) != SelectBoxIcon)
                        {
							// Entries 16 and 18 to 22 hold the texts and are written for every
							// module type.
							io.WriteDescriptorEntry(25, startAddr, 16, Can29DescriptorEntryDataFormat.Text, LongName);
							io.WriteDescriptorEntry(25, startAddr, 18, Can29DescriptorEntryDataFormat.Text, DetailedName);
							io.WriteDescriptorEntry(25, startAddr, 19, Can29DescriptorEntryDataFormat.Text, ModuleType);
							io.WriteDescriptorEntry(25, startAddr, 20, Can29DescriptorEntryDataFormat.Text, CorningCip);
							io.WriteDescriptorEntry(25, startAddr, 21, Can29DescriptorEntryDataFormat.Text, ShortName1);
                            io.WriteDescriptorEntry(25, startAddr, 22, Can29DescriptorEntryDataFormat.Text, ShortName2);
                            // Each module type then adds its own entries. Filter, Fluorochrome and
                            // Misc add none beyond the texts.
                            if(modType == RefModuleType.None)
                            {
                                io.WriteDescriptorEntry(25, startAddr, 30, Can29DescriptorEntryDataFormat.ULong, EffectiveOptics);
                                io.WriteDescriptorEntry(25, startAddr, 31, Can29DescriptorEntryDataFormat.ULong, BasicOptics);
                            }
                            if (modType == RefModuleType.Optovar)
                            {
                                io.WriteDescriptorEntry(25, startAddr, 32, Can29DescriptorEntryDataFormat.Float, optovar);
                            }
                            if (modType == RefModuleType.Contrast)
                            {
                                io.WriteDescriptorEntry(25, startAddr, 33, Can29DescriptorEntryDataFormat.Text, ContrastType);
                                io.WriteDescriptorEntry(25, startAddr, 34, Can29DescriptorEntryDataFormat.Short, TransmHigh);
                                io.WriteDescriptorEntry(25, startAddr, 35, Can29DescriptorEntryDataFormat.Short, TransmLow);
                                io.WriteDescriptorEntry(25, startAddr, 36, Can29DescriptorEntryDataFormat.Byte, ShiftX);
                                io.WriteDescriptorEntry(25, startAddr, 37, Can29DescriptorEntryDataFormat.Byte, ShiftY);
                            }
                            if (modType == RefModuleType.Beamsplitter)
                            {
                                io.WriteDescriptorEntry(25, startAddr, 38, Can29DescriptorEntryDataFormat.UByte, Refl);
                                io.WriteDescriptorEntry(25, startAddr, 39, Can29DescriptorEntryDataFormat.Short, ReflLow);
                                io.WriteDescriptorEntry(25, startAddr, 40, Can29DescriptorEntryDataFormat.Short, ReflHigh);
                                io.WriteDescriptorEntry(25, startAddr, 41, Can29DescriptorEntryDataFormat.UByte, Transm);
                                io.WriteDescriptorEntry(25, startAddr, 42, Can29DescriptorEntryDataFormat.Short, TransmLow);
                                io.WriteDescriptorEntry(25, startAddr, 43, Can29DescriptorEntryDataFormat.Short, TransmHigh);
                            }
                            if (modType == RefModuleType.Reflector)
                            {
                                // Area k uses entries 48 + 16k to 52 + 16k, so area 2 lands at 80
                                // to 84. Entry 101 holds the feature flags.
                                io.WriteDescriptorEntry(25, startAddr, 48, Can29DescriptorEntryDataFormat.UShort, ExcLowArea0);
                                io.WriteDescriptorEntry(25, startAddr, 49, Can29DescriptorEntryDataFormat.UShort, ExcHighArea0);
                                io.WriteDescriptorEntry(25, startAddr, 50, Can29DescriptorEntryDataFormat.UShort, SpliArea0);
                                io.WriteDescriptorEntry(25, startAddr, 51, Can29DescriptorEntryDataFormat.UShort, EmisLowArea0);
                                io.WriteDescriptorEntry(25, startAddr, 52, Can29DescriptorEntryDataFormat.UShort, EmisHighArea0);
                                io.WriteDescriptorEntry(25, startAddr, 64, Can29DescriptorEntryDataFormat.UShort, ExcLowArea1);
                                io.WriteDescriptorEntry(25, startAddr, 65, Can29DescriptorEntryDataFormat.UShort, ExcHighArea1);
                                io.WriteDescriptorEntry(25, startAddr, 66, Can29DescriptorEntryDataFormat.UShort, SpliArea1);
                                io.WriteDescriptorEntry(25, startAddr, 67, Can29DescriptorEntryDataFormat.UShort, EmisLowArea1);
                                io.WriteDescriptorEntry(25, startAddr, 68, Can29DescriptorEntryDataFormat.UShort, EmisHighArea1);
                                io.WriteDescriptorEntry(25, startAddr, 80, Can29DescriptorEntryDataFormat.UShort, ExcLowArea2);
                                io.WriteDescriptorEntry(25, startAddr, 81, Can29DescriptorEntryDataFormat.UShort, ExcHighArea2);
                                io.WriteDescriptorEntry(25, startAddr, 82, Can29DescriptorEntryDataFormat.UShort, SpliArea2);
                                io.WriteDescriptorEntry(25, startAddr, 83, Can29DescriptorEntryDataFormat.UShort, EmisLowArea2);
                                io.WriteDescriptorEntry(25, startAddr, 84, Can29DescriptorEntryDataFormat.UShort, EmisHighArea2);
                                io.WriteDescriptorEntry(25, startAddr, 96, Can29DescriptorEntryDataFormat.UShort, ExcLowArea3);
                                io.WriteDescriptorEntry(25, startAddr, 97, Can29DescriptorEntryDataFormat.UShort, ExcHighArea3);
                                io.WriteDescriptorEntry(25, startAddr, 98, Can29DescriptorEntryDataFormat.UShort, SpliArea3);
                                io.WriteDescriptorEntry(25, startAddr, 99, Can29DescriptorEntryDataFormat.UShort, EmisLowArea3);
                                io.WriteDescriptorEntry(25, startAddr, 100, Can29DescriptorEntryDataFormat.UShort, EmisHighArea3);
                                io.WriteDescriptorEntry(25, startAddr, 101, Can29DescriptorEntryDataFormat.UByte, fflags);
                            }
                            // Entry 17 is written last. If an earlier write throws, entry 17 still
                            // differs from the icon, and the next Write repeats this position.
                            io.WriteDescriptorEntry(25, startAddr, 17, Can29DescriptorEntryDataFormat.Text, SelectBoxIcon);
                        }
                    }
                }

				// UpdateDescriptor runs only after every position was handled; an exception
				// anywhere above skips it.
				io.UpdateDescriptor(25);
			}
			catch (Exception ex)
			{
				// On any failure, the descriptor is unlocked, the error is wrapped with the device
				// name and shown, and false is returned.
				io.UnlockDescriptor(25);
				ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongComponent"), deviceName), ex));
				return false;
			}

			return true;
		}

        /// <summary>
        /// Fills the five values of one Area element. An empty value gives 0, and text that is not
        /// a whole number from 0 to 65535 throws, which ends Write through its catch.
        /// </summary>
        private void ReadArea(XmlNode n, ref UInt16 ExcLow, ref UInt16 ExcHigh, ref UInt16 Splitter, ref UInt16 EmisLow, ref UInt16 EmisHigh)
        {
            string s = MTBConfigUtil.GetInnerText(n["ExcitationLow"]);
            ExcLow = (s.Length > 0) ? UInt16.Parse(s, CultureInfo.InvariantCulture) : (UInt16)0;
            s = MTBConfigUtil.GetInnerText(n["ExcitationHigh"]);
            ExcHigh = (s.Length > 0) ? UInt16.Parse(s, CultureInfo.InvariantCulture) : (UInt16)0;
            s = MTBConfigUtil.GetInnerText(n["Beamsplitter"]);
            Splitter = (s.Length > 0) ? UInt16.Parse(s, CultureInfo.InvariantCulture) : (UInt16)0;
            s = MTBConfigUtil.GetInnerText(n["EmissionLow"]);
            EmisLow = (s.Length > 0) ? UInt16.Parse(s, CultureInfo.InvariantCulture) : (UInt16)0;
            s = MTBConfigUtil.GetInnerText(n["EmissionHigh"]);
            EmisHigh = (s.Length > 0) ? UInt16.Parse(s, CultureInfo.InvariantCulture) : (UInt16)0;
        }
        #endregion

    }
} /* namespace ZENLELIO.MTB.Config */
