/*
 * Opens a CAN29 connection for a device node, checks that node 25 identifies itself with a "WGA"
 * prefix, then hands each listed component to the writer class it names. The port comes from a new
 * MTBConfigCanServerCache on each call and is released before each return. Component writers are
 * created by reflection and their results are not checked, so Write returns true once the
 * connection checks pass.
 */
#region Using directives

using System;
using System.Xml;
using System.Globalization;
using BelbeNia;

#endregion

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigWega : IWriteConfig
    {
        /// <summary>
        /// These fields hold the port, processor ID and IO object, so the later steps of Write
        /// share one connection.
        /// </summary>
        protected IPort m_port;
        protected short m_procID;
        protected MTBConfigIOCAN29 m_io;

        public bool Write(XmlNode node, System.Xml.XPath.XPathNavigator mtbComponents)
        {
            var cache = new MTBConfigCanServerCache();
            try
            {
                m_port = cache.GetPort(node, out m_procID);
                m_io = new MTBConfigIOCAN29(m_port, m_procID);
                m_io.CheckConnection(25);
            }
            catch (Exception ex)
            {
                if(m_port != null)
                    cache.ReleasePort(m_port);
                ErrorMessageBox.Show(ex);
                return false;
            }

            try
            {
                // Reads the identification string from node 25; if it lacks the "WGA" prefix, a
                // wrong-device error is thrown, the port is released and Write returns false.
                if (!m_io.ReadString(25, 0x18, 2, 9, null, 200, 0, -1).StartsWith("WGA"))
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "EMS3"));
                }
                m_io.GetFirmwareVersion(25);
            }
            catch (Exception ex)
            {
                if(m_port != null)
                    cache.ReleasePort(m_port);
                ErrorMessageBox.Show(ex);
                return false;
            }

            foreach (XmlNode componentNode in node.SelectNodes("Components/Component"))
            {
                var klass = MTBConfigUtil.GetInnerText(componentNode["WriteConfig"]);
                if (klass != "")
                {
                    IWriteConfigCAN29 command = null;
                    try
                    {
                        // The class name is resolved inside the ZENLELIO.MTB.Config namespace. A
                        // missing type, or one that does not implement IWriteConfigCAN29, is
                        // reported, and that component is skipped.
                        command = (IWriteConfigCAN29)Activator.CreateInstance(Type.GetType("ZENLELIO.MTB.Config." + klass, true));
                    }
                    catch (Exception ex)
                    {
                        ErrorMessageBox.Show(new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WriteConfigClassNotFound"), klass), ex));
                    }

                    if (command != null)
                        command.Write(componentNode, m_io, mtbComponents);
                }
            }
            if(m_port != null)
                cache.ReleasePort(m_port);

            return true;
        }
    }
}
