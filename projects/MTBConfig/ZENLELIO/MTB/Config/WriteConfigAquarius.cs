/*
 * Configures a CAN29 device from an XML project node. It opens the node's port through the port
 * cache and checks the connection. It then requires the main application type "FLLED" and reads
 * the firmware version. Each child component is then handed to a writer class named in its
 * WriteConfig element. A failure before the child loop releases the port, shows the error and
 * returns false. After the loop the port is released and true is returned.
 */
using BelbeNia;
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAquarius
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
                // GetPort also yields the process ID the IO object needs. Port and IO object are
                // kept in fields, which the child writers share as one connection.
                m_port = portCache.GetPort(node, out m_procID);
                m_io = new MTBConfigIOCAN29(m_port, m_procID);

                // check whether IO device is connected and a proper device
                m_io.CheckConnection(80);

            }
            catch (Exception exc)
            {
                // Each early exit releases the port before returning false, so the cache does not
                // keep holding it.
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
                if (m_io.ReadString(80, 24, 2, 9, null, 200, 0, -1) != "FLLED")
                {
                    // The answer must equal "FLLED" exactly; any other text, including a longer
                    // one, is treated as the wrong device.
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "FLLED"));
                }

                // determine and store firmware version
                m_io.GetFirmwareVersion(80);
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

            foreach (XmlNode childNode in node.SelectNodes("Components/Component"))
            {
                string writeConfig = MTBConfigUtil.GetInnerText(childNode["WriteConfig"]);
                // Components with an empty WriteConfig are skipped.
                if (writeConfig != "")
                {
                    IWriteConfigCAN29 writer = null;
                    try
                    {
                        // The name is resolved only inside the ZENLELIO.MTB.Config namespace. A
                        // missing type, or one that is not an IWriteConfigCAN29, is reported and
                        // the loop moves on to the next component.
                        writer = (IWriteConfigCAN29)Activator.CreateInstance(Type.GetType("ZENLELIO.MTB.Config." + writeConfig, true));
                    }
                    catch (Exception exc)
                    {
                        ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture,
                            MTBConfigResource.GetResString("Exception.WriteConfigClassNotFound"), writeConfig), exc));
                    }
                    if (writer != null)
                    {
                        // The child writer's boolean result is not used, so Write still returns
                        // true when a child reports failure.
                        writer.Write(childNode, m_io, mtbComponents);
                    }
                }
            }
            ///////////////////////////////////////////////////////////////////////
            // close port
            if (m_port != null)
            {
                portCache.ReleasePort(m_port);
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
