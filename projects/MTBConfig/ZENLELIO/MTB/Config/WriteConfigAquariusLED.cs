/*
 * Child writer that sends nothing to the device and reports success for any node it is given.
 */
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAquariusLED
        : IWriteConfigCAN29
    {
        #region IWriteConfig Members

        public bool Write(XmlNode node, MTBConfigIOCAN29 io, XPathNavigator mtbComponents)
        {
            return true;
        }
        #endregion
    }

}
