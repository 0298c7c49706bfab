/*
 * Writes a configuration to a microscope's main controller and then to each of its components.
 * Write gets a port and process ID from the CAN server cache, wraps them in a Phoenix IO object
 * and checks the connection. It then reads the product ID and compares it with the application
 * name given by the subclass. For each configured component that names a writer class, it creates
 * that class by reflection and passes it the shared IO object. Connection or identity failures
 * show an error and return false; otherwise the port is released and true is returned, even if
 * component writers failed.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using BelbeNia;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    public abstract class WriteConfigAxioScopeLabBase : IWriteConfig
    {
        /// <summary>
        /// Port, process ID and IO object are set by Write and shared with every component writer
        /// it calls.
        /// </summary>
        protected IPort m_port = null;
        protected short m_procID = 0;
        protected MTBConfigIOPhoenix m_io = null;
        /// <summary>
        /// Name of the application (part of the serial number)
        /// i.e. GEM_MainControlXXXXX
        /// </summary>
        private string m_applicationName;
        /// <summary>
        /// Display name of the microscope 
        /// i.e. = "Axioscope 7"
        /// </summary>
        private string m_microscopeName;

        /// <summary>
        /// Subclasses supply the product ID the device must report and the model name used in the
        /// error text.
        /// </summary>
        public WriteConfigAxioScopeLabBase(string applicationName, string microscopeName)
        {
            m_applicationName = applicationName;
            m_microscopeName = microscopeName;
        }

        public bool Write(XmlNode node, XPathNavigator mtbComponents)
        {
            bool ready = false;

            MTBConfigCanServerCache canServerCache = new MTBConfigCanServerCache();
            try
            {
                // GetPort also fills m_procID through its out parameter.
                m_port = canServerCache.GetPort(node, out m_procID);
                m_io = new MTBConfigIOPhoenix(m_port, m_procID);
                m_io.CheckConnection(25);
            }
            catch (Exception ex)
            {
                // GetPort may have thrown before assigning m_port, so the release is guarded.
                if (m_port != null)
                {
                    canServerCache.ReleasePort(m_port);
                }
                ErrorMessageBox.Show(ex);
                return ready;
            }

            try
            {
                string prod_id = m_io.ReadString(25, 0x18, 2, 4 + 5, null, 50 + 150, 0, -1);
                // Needs an exact match; any other reply throws into the catch below so the port is
                // released before returning false.
                if (prod_id != m_applicationName)
                    throw new Exception(string.Format(
                        CultureInfo.InvariantCulture,
                        MTBConfigResource.GetResString("Exception.WrongDevice"),
                        m_microscopeName));
            }
            catch (Exception ex)
            {
                if (m_port != null)
                {
                    canServerCache.ReleasePort(m_port);
                }
                ErrorMessageBox.Show(ex);
                return ready;
            }

            foreach (XmlNode componentNode in node.SelectNodes("Components/Component"))
            {
                string writeConfigClassName = MTBConfigUtil.GetInnerText(componentNode["WriteConfig"]);
                // A component with an empty WriteConfig element is skipped.
                if (writeConfigClassName != "")
                {
                    IWriteConfigAxioImager writeConfig = null;
                    try
                    {
                        // Type.GetType is called with throwOnError true, so an unknown name
                        // throws, and the cast throws if the type does not implement
                        // IWriteConfigAxioImager; both land in the catch.
                        writeConfig
                            = (IWriteConfigAxioImager)Activator.CreateInstance(
                                System.Type.GetType(
                                    "ZENLELIO.MTB.Config."
                                        + writeConfigClassName, true));
                    }
                    catch (Exception ex)
                    {
                        // The error is shown and the loop goes on with the remaining components,
                        // since writeConfig stays null.
                        ErrorMessageBox.Show(new Exception(
                            string.Format(CultureInfo.InvariantCulture,
                            MTBConfigResource.GetResString("Exception.WriteConfigClassNotFound"),
                            writeConfigClassName), ex));
                    }

                    if (writeConfig != null)
                    {
                        // The boolean result of the component writer is ignored.
                        writeConfig.Write(componentNode, m_io, mtbComponents);
                    }
                }
            }

            if (m_port != null)
            {
                canServerCache.ReleasePort(m_port);
            }
            // Returns true once the loop ends, whatever the individual component writers reported.
            return true;
        }
    }
}
