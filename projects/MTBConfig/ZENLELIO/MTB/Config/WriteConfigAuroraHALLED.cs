/*
 * Writes one illumination type byte as entry 41 of the main node's LightManager descriptor, with a
 * lock before the write and an update after it. The base class holds the byte. The HAL subclass
 * fixes it to 0 and the LED subclass fixes it to 1, so that value is the only difference between
 * them. On any exception the descriptor is unlocked, an error naming the component is shown and
 * false is returned.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.MicControl;
using System.Globalization;
using System.Windows.Forms;

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAuroraHALLEDBase : IWriteConfigAurora
    {
        /// <summary>
        /// Set once by the constructor and written unchanged by every Write call.
        /// </summary>
        private byte m_llluminationType;

        public WriteConfigAuroraHALLEDBase(byte llluminationType)
        {
            m_llluminationType = llluminationType;
        }
        public bool Write(XmlNode node, MTBConfigIOAurora io, XPathNavigator mtbComponents)
        {
            string cn = "";
            try
            {
                cn = MTBConfigResource.GetComponentName(node);
                io.LockDescriptor(AurNode.Main);
                io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.LightManager, 41, Can29DescriptorEntryDataFormat.UByte, m_llluminationType);
                io.UpdateDescriptor(AurNode.Main);
            }
            catch (System.Exception ex)
            {
                io.UnlockDescriptor(AurNode.Main);
				ErrorMessageBox.Show(new System.Exception (string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), cn), ex));
                return false;
            }
            return true;
        }
    }

    public class WriteConfigAuroraHAL : WriteConfigAuroraHALLEDBase
    {
        public WriteConfigAuroraHAL() : base(0)
        {

        }
    }

    public class WriteConfigAuroraLED : WriteConfigAuroraHALLEDBase
    {
        public WriteConfigAuroraLED() : base(1)
        {

        }
    }
}
