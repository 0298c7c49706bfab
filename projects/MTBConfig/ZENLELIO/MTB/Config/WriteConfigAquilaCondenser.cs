/*
 * Writes a condenser's contrast settings from the XML configuration into the stand's main
 * descriptor. Write first parses NumberOfPositions and compares it with a count read from the
 * stand, throwing on a mismatch so that nothing is written. It then looks up two child Element
 * nodes by MyChildId, maps each non-empty Contrast value through GetFWContrast, and writes the
 * result as text to condenser entries 53 and 61. All of this runs between LockDescriptor and
 * UpdateDescriptor; any exception unlocks the descriptor, shows an error naming the component and
 * makes Write return false.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAquilaCondenser : IWriteConfigAquila
    {
        #region IWriteConfigAquila Members

        public bool Write(XmlNode node, MTBConfigIOAquila io, XPathNavigator mtbComponents)
        {
            // Set before the try so the catch can name the component; if GetComponentName itself
            // throws, the message carries an empty name.
            string name = "";
            try
            {
                name = MTBConfigResource.GetComponentName(node);
                io.LockDescriptor(AquNode.Main);

                // Anzahl Positionen
                int cfgItemCount = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
                byte[] index = MTBTool.ConvertCan29Data(new object[] { (byte)34 });
                int confItemCount = io.ReadShort(AquNode.Main, 24, 161, 5, index, 500, 1, 3);

                if (cfgItemCount != confItemCount)
                {
                    throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), name));
                }

                // Weitere Infos
                XmlNode n = node.SelectSingleNode(".//Element[@MyChildId='13180']");
                // A missing element leaves entry 53 untouched, and so does an empty Contrast, so
                // an empty string is never written for a blank value.
                if (n != null)
                {
                    string contrast = MTBConfigUtil.GetInnerText(n["Contrast"]);
                    if (contrast.Length > 0)
                    {
                        io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Condenser, 
                            53,
                            Can29DescriptorEntryDataFormat.Text, GetFWContrast(contrast));
                    }
                }
                n = node.SelectSingleNode(".//Element[@MyChildId='13181']");
                if (n != null)
                {
                    string contrast = MTBConfigUtil.GetInnerText(n["Contrast"]);
                    if (contrast.Length > 0)
                    {
                        io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Condenser,
                            61,
                            Can29DescriptorEntryDataFormat.Text, GetFWContrast(contrast));
                    }
                }

                io.UpdateDescriptor(AquNode.Main);
            }
            catch (Exception ex)
            {
                io.UnlockDescriptor(AquNode.Main);
                ErrorMessageBox.Show(new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), name), ex));
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Maps the configuration's contrast names to the firmware's text, e.g. "DIC2" becomes
        /// "TL_Dic2". The match is exact and case-sensitive, so any other value such as "dic2"
        /// returns an empty string, and Write still writes that empty text because it only checks
        /// the length of the input.
        /// </summary>
        private static string GetFWContrast(string contrast)
        {
            string ret = "";

            switch (contrast)
            {
                case "BrightField":
                    ret = "TL_Brightfield";
                    break;
                case "DIC1":
                    ret = "TL_Dic1";
                    break;
                case "DIC2":
                    ret = "TL_Dic2";
                    break;
                case "DIC3":
                    ret = "TL_Dic3";
                    break;
                case "PlasDIC35":
                    ret = "TL_PlasDic35";
                    break;
                case "PlasDIC5":
                    ret = "TL_PlasDic5";
                    break;
                case "NoContrast":
                    ret = "TL_NoContrast";
                    break;
            }

            return ret;
        }
    }
}
