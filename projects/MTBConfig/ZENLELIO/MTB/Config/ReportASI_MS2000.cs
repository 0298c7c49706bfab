/*
 * Builds the hardware report for a serial device that answers short text commands. Connect opens
 * the port through the shared connect helper, and CheckCommunication proves the link with one "V"
 * query. GetAdditionalInformations then reads the device type, firmware version and firmware date
 * over the same port.
 */
using System;
using System.Text;

namespace ZENLELIO.MTB.Config
{
    public class ReportASI_MS2000 : ReportBase
    {
        protected short m_mainNode;

        protected override bool Connect(System.Xml.XmlNode deviceNode, ref StringBuilder report)
        {
            // Replies are filtered as strings and end at character 10 (line feed). The result is
            // held in a variable so that the pause below runs whether or not the connect worked.
            bool ret = ConnectFunction(deviceNode, ref report, (BelbeNia.CZCom_FormatFilter)(BelbeNia.CZCom_FormatFilter.CZCom_FormatFilter_String | BelbeNia.CZCom_FormatFilter.CZCom_FormatFilter_String), (sbyte)(10));

            // Sleep 500 msec, to give interface modules change to answer correctly
            System.Threading.Thread.Sleep(500);
            return ret;
        }

        protected override bool CheckCommunication(System.Xml.XmlNode deviceNode, ref StringBuilder report)
        {
            try
            {
                // The reply is never inspected, so only an exception counts as a failed link; that
                // path releases the cached port and reports no communication.
                MTBConfigIOMAC_High io = new MTBConfigIOMAC_High(m_port, m_procID);
                string response = io.ReadString("V");
            }
            catch (Exception)
            {
                if (m_port != null)
                {
                    MTBConfigCanServerCache portCache = new MTBConfigCanServerCache();
                    portCache.ReleasePort(m_port);
                }
                report.Append("->No communication!\r\n");
                return false;
            }

            return true;

        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            base.GetAdditionalInformations(ref report);  
            MTBConfigIOMAC_High io = new MTBConfigIOMAC_High(m_port, m_procID);

            // Each reply loses a fixed prefix: 3 characters for "N" and 12 for "V", while the "CD"
            // reply is appended whole.
            string response = io.ReadString("N");
            report.Append("\r\nDevice type:      " + response.Substring(3) );

            response = io.ReadString("V");
            report.Append("Firmware version: " + response.Substring(12));

            response = io.ReadString("CD");
            report.Append("Firmware Date:    " + response + "\r\n");
        }
    }
}
