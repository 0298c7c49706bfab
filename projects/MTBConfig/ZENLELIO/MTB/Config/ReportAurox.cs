/*
 * A report for a HID-connected device. It connects with the raw format filter and checks
 * communication by reading report 0x00. The same read is repeated to print a firmware version
 * taken from bytes 1 to 3 of the reply.
 */
using System;
using System.Text;
using System.Xml;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
    public class ReportAurox : ReportBase
    {
        /// <summary>
        /// This field is not set anywhere in this class.
        /// </summary>
        protected short m_mainNode;

        protected override bool Connect(XmlNode deviceNode, ref StringBuilder report)
        {
            // The raw filter is used with 0 as the last argument, unlike the string-based devices.
            return ConnectFunction(deviceNode, ref report, CZCom_FormatFilter.CZCom_FormatFilter_Raw, 0);
        }

        protected override bool CheckCommunication(XmlNode deviceNode, ref StringBuilder report)
        {
            try
            {
                // A successful read of 0x00 counts as communication; any exception means failure.
                var io = new MTBConfigIOHID(m_port, m_procID);
                io.Read(0x00);
            }
            catch (Exception)
            {
                // On failure the port is handed back to the cache before false is returned.
                if (m_port != null)
                {
                    var cache = new MTBConfigCanServerCache();
                    cache.ReleasePort(m_port);
                }
                report.Append("->No communication!\r\n");
                return false;
            }

            return true;
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            base.GetAdditionalInformations(ref report);

            try
            {
                var io = new MTBConfigIOHID(m_port, m_procID);
                var data = io.Read(0x00);

                // Byte 0 is skipped; for example, a reply of {x, 2, 5, 1} gives "2.5.1".
                var version = string.Format("{0}.{1}.{2}", data[1], data[2], data[3]);
                report.Append("Firmware version: " + version + "\r\n");
            }
            catch (Exception ex)
            {
                // Read errors are written into the report instead of being thrown.
                report.Append("Error reading firmware version: " + ex.Message + "\r\n");
            }
        }
    }
}
