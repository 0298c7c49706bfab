/*
 * Configures an Aurora device from an XML project node. It opens the port through the port cache,
 * builds an Aurora IO object and checks the connection. It then requires the main node to report
 * the application name "AUR_MasterControl". Each child component with a WriteConfig class name is
 * passed to that writer. Failures before the child loop release the port, show the error and
 * return false. Otherwise the port is released at the end and true is returned.
 */
using BelbeNia;
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAurora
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
                // Child writers receive this Aurora IO object, so the classes named in WriteConfig
                // must implement IWriteConfigAurora.
                m_io = new MTBConfigIOAurora(m_port, m_procID);

                // check whether IO device is connected and a proper device
                m_io.CheckConnection(25);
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
                // The name must match exactly. No firmware version is read on this path.
                if (m_io.ReadString(AurNode.Main, 24, 2, 9, null, 200, 0, -1) != "AUR_MasterControl")
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "Aurora"));
                }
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
                    IWriteConfigAurora writer = null;
                    try
                    {
                        // A missing type, or one that cannot be cast, is reported and the loop
                        // continues with the next component.
                        writer = (IWriteConfigAurora)Activator.CreateInstance(Type.GetType("ZENLELIO.MTB.Config." + writeConfig, true));
                    }
                    catch (Exception exc)
                    {
                        ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture,
                            MTBConfigResource.GetResString("Exception.WriteConfigClassNotFound"), writeConfig), exc));
                    }
                    if (writer != null)
                    {
                        // Results of the child writers are not used; Write returns true once the
                        // device checks have passed.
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
        protected MTBConfigIOAurora m_io;

        #endregion
    }
}
