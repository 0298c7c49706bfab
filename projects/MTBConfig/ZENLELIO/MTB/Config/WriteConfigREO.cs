/*
 * Configures a CAN29 device from an XML project node. It opens the port through the port cache and
 * skips an Ethernet port numbered 0x100A. It then checks the connection, requires an application
 * name starting with "Sycop" and reads the firmware version. Finally it passes each child
 * component to the writer class named in its WriteConfig element. The child loop runs inside
 * try/finally, so the port is released whether the loop completes or throws.
 */
using System;
using System.Linq;
using BelbeNia;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigREO
        : IWriteConfig
    {
        #region IWriteConfig Members

        public bool Write(XmlNode node, XPathNavigator mtbComponents)
        {
            ///////////////////////////////////////////////////////////////////////
            // open port from stored parameters in DB

            MTBConfigCanServerCache portCache = new MTBConfigCanServerCache();
            try
            {
                m_port = portCache.GetPort(node, out m_procID);
                // This port is released and the method returns false without showing any message.
                if (m_port.PortType == CZCom_PortType.CZCom_PortType_Ethernet && m_port.PortNumber == 0x100A)
                { // MicControl port
                    portCache.ReleasePort(m_port);
                    return false;
                }

                // check whether IO device is connected and a proper device
                m_io = new MTBConfigIOCAN29(m_port, m_procID);
                // The IO object is built only after the port check, so no connection is attempted
                // on the skipped port.
                m_io.CheckConnection(44);
            }
            catch (Exception exc)
            {
                if (m_port != null)
                {
                    portCache.ReleasePort(m_port);
                }
                ErrorMessageBox.Show(exc);
                return false;
            }
            try
            {
                // check main app's type
                if (!m_io.ReadString(44, 24, 2, 9, null, 200, 0, -1).StartsWith("Sycop"))
                {
                    // Only the prefix "Sycop" is checked, so any application name starting with it
                    // is accepted.
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "Sycop"));
                }

                // determine and store firmware version
                m_io.GetFirmwareVersion(44);
            }
            catch (Exception exc)
            {
                if (m_port != null)
                {
                    portCache.ReleasePort(m_port);
                }
                ErrorMessageBox.Show(exc);
                return false;
            }
            ///////////////////////////////////////////////////////////////////////
            // write slave-specific settings

            try
            {
            // The finally releases the port even when a child writer throws; that exception still
            // leaves Write.
            foreach (XmlNode childNode in node.SelectNodes("Components/Component"))
            {
                string writeConfig = MTBConfigUtil.GetInnerText(childNode["WriteConfig"]);
                if (writeConfig != "")
                {
                    IWriteConfigCAN29 writer = null;
                    try
                    {
                        // A type that is missing or not an IWriteConfigCAN29 is reported and
                        // skipped; the remaining components are still processed.
                        writer = (IWriteConfigCAN29)Activator.CreateInstance(Type.GetType("ZENLELIO.MTB.Config." + writeConfig, true));
                    }
                    catch (Exception exc)
                    {
                        ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture,
                            MTBConfigResource.GetResString("Exception.WriteConfigClassNotFound"), writeConfig), exc));
                    }
                    if (writer != null)
                    {
                        writer.Write(childNode, m_io, mtbComponents);
                    }
                }
            }

            }
            finally
            {
                ///////////////////////////////////////////////////////////////////////
                // close port
                if (m_port != null)
                {
                    portCache.ReleasePort(m_port);
                }
            }
            ///////////////////////////////////////////////////////////////////////

            return true;
        }

        #endregion

        #region Members

        protected IPort m_port;
        protected Int16 m_procID;
        protected MTBConfigIOCAN29 m_io;

        #endregion
    }
}
