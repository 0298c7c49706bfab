/*
 * Builds the hardware report for a device that answers the text command "version\r". Connect opens
 * a string-filtered port whose replies end at character 13 (carriage return), CheckCommunication
 * sends the command once to prove the link, and GetAdditionalInformations sends it again and
 * appends the raw reply as the firmware version.
 */
using System;
using System.Text;

namespace ZENLELIO.MTB.Config
{
    public class ReportJulaboME : ReportBase
    {
        protected short m_mainNode;

        protected override bool Connect(System.Xml.XmlNode deviceNode, ref StringBuilder report)
        {
            return ConnectFunction(deviceNode, ref report, (BelbeNia.CZCom_FormatFilter)(BelbeNia.CZCom_FormatFilter.CZCom_FormatFilter_String), (sbyte)(13));
        }

        protected override bool CheckCommunication(System.Xml.XmlNode deviceNode, ref StringBuilder report)
        {
            try
            {
                MTBConfigIOString io = new MTBConfigIOString(m_port, m_procID);
                // Any reply counts as success; only an exception releases the cached port and
                // fails the check.
                string response = io.ReadString("version\r");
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
            MTBConfigIOString io = new MTBConfigIOString(m_port, m_procID);
            string response = io.ReadString("version\r");
            report.Append("Firmware version: " + response + "\r\n");

        }
    }
}
