/*
 * Writes the illumination settings shared by halogen and LED lamps: whether the lamp sits in the
 * reflected path, and which lamp type it is. WriteConfigAquilaHAL and WriteConfigAquilaLED differ
 * only in the type byte they pass to the base constructor, 0 and 1. Write stores that byte in
 * LightManager entry 41 and the path flag in entry 35 of the main descriptor.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAquilaHALLEDBase : IWriteConfigAquila
    {
        /// <summary>
        /// Fixed at construction and written unchanged on every Write.
        /// </summary>
        private byte m_llluminationType;

        public WriteConfigAquilaHALLEDBase(byte llluminationType)
        {
            m_llluminationType = llluminationType;
        }
        #region IWriteConfigAquila Members

        public bool Write(XmlNode node, MTBConfigIOAquila io, XPathNavigator mtbComponents)
        {
            string name = "";
            try
            {
                name = MTBConfigResource.GetComponentName(node);

                byte lightPathLocation = 0;
                // Any LightPathLocation text containing "Reflected" (case-sensitive) gives 1;
                // anything else, including an empty value, gives 0.
                if (MTBConfigUtil.GetInnerText(node["LightPathLocation"]).Contains("Reflected"))
                {
                    lightPathLocation = 1;
                }

                io.LockDescriptor(AquNode.Main);
                io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.LightManager, 35, Can29DescriptorEntryDataFormat.UByte, lightPathLocation);
                io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.LightManager, 41, Can29DescriptorEntryDataFormat.UByte, m_llluminationType);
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
    }

    public class WriteConfigAquilaHAL : WriteConfigAquilaHALLEDBase
    {
        public WriteConfigAquilaHAL()
            : base(0) { }
    }

    public class WriteConfigAquilaLED : WriteConfigAquilaHALLEDBase
    {
        public WriteConfigAquilaLED()
            : base(1) { }
    }
}
