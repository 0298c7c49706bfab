/*
 * Connects to a Castor device and runs the component writers named in its configuration. Write
 * gets a port and processor id from MTBConfigCanServerCache, wraps them in one MTBConfigIOPhoenix
 * and checks the connection. It confirms the product description reads CAS_MasterControl. Then,
 * for each Components/Component with a WriteConfig name, it creates that class by reflection and
 * passes it the component node, the shared IO object and mtbComponents. Before returning, it hands
 * the port back to the cache when one is held.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using BelbeNia;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// create all informations from config file and write it to the microscope stand.
    /// </summary>
    public class WriteConfigCastor : IWriteConfig
    {
        /// <summary>
        /// Set by Write and shared by every component writer in the same call; m_io wraps m_port
        /// and m_procID.
        /// </summary>
        protected IPort m_port;
        protected short m_procID;
        protected MTBConfigIOPhoenix m_io;


        /// <summary>
        /// C'tor
        /// </summary>
        public WriteConfigCastor()
        {
        }


        public bool Write(XmlNode node, XPathNavigator mtbComponents)
        {
            MTBConfigCanServerCache cache = new MTBConfigCanServerCache();

            try
            {
                // The cache fills m_procID alongside the returned port.
                m_port = cache.GetPort(node, out m_procID);

                m_io = new MTBConfigIOPhoenix(m_port, m_procID);
                m_io.CheckConnection(25);
            }
            catch (Exception ex)
            {
                if (m_port != null)
                {
                    cache.ReleasePort(m_port);
                }
                ErrorMessageBox.Show(ex);
                return false;
            }

            try
            {
                // Device identity check: any other product description, or a read failure, ends
                // Write with false before any component is written.
                string productdescription = m_io.ReadString(25, 24, 2, 9, (byte[])null, 200, 0, -1);
                if (productdescription != "CAS_MasterControl")
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "Castor"));
            }
            catch (Exception ex)
            {
                if (m_port != null)
                {
                    cache.ReleasePort(m_port);
                }
                ErrorMessageBox.Show(ex);
                return false;
            }

            XmlNodeList compONodeList = node.SelectNodes("Components/Component");
            foreach (XmlNode compONode in compONodeList)
            {
                string sWriteConfigClassName = MTBConfigUtil.GetInnerText(compONode["WriteConfig"]);
                if (sWriteConfigClassName != "")
                {
                    IWriteConfigAxioImager iconfig = null;
                    try
                    {
                        // The type name is the WriteConfig text prefixed with this namespace; the
                        // true flag makes an unknown name throw instead of returning null.
                        Type T = Type.GetType("ZENLELIO.MTB.Config." + sWriteConfigClassName, true);
                        // A class not implementing IWriteConfigAxioImager throws
                        // InvalidCastException here; either failure shows an error and only that
                        // component is skipped.
                        iconfig = (IWriteConfigAxioImager)Activator.CreateInstance(T);
                    }
                    catch (Exception ex)
                    {
                        ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WriteConfigClassNotFound"), sWriteConfigClassName), ex));
                    }

                    if (iconfig != null)
                    {
                        // Each writer reports its own errors; its boolean result does not affect
                        // this method's return value, which is true once the device identity was
                        // confirmed.
                        iconfig.Write(compONode, m_io, mtbComponents);
                    }
                }
            }

            if (m_port != null)
            {
                cache.ReleasePort(m_port);
            }

            return true;
        }
    }


}
