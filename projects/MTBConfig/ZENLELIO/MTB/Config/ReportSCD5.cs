/*
 * Report for a device reached over a string-format connection: it probes the device with the
 * "SV\r" command and, on success, appends that command's reply as the firmware version after the
 * board information from ReportBase.
 */
using System;
using System.Text;
using BelbeNia;
using System.Xml;

namespace ZENLELIO.MTB.Config
{
    public class ReportSCD5 : ReportBase
    {
        protected short m_mainNode;


        protected override bool Connect(XmlNode deviceNode, ref StringBuilder report)
        {
            return ConnectFunction(deviceNode, ref report, CZCom_FormatFilter.CZCom_FormatFilter_String, 0x0A);
        }


        protected override bool CheckCommunication(XmlNode deviceNode, ref StringBuilder report)
        {
            try
            {
                //deliver firmware version
                MTBConfigIOString iow = new MTBConfigIOString(m_port, (short)m_procID);
                // The reply is discarded; only whether the call throws decides the result.
                iow.ReadString("SV\r");
            }
            catch (Exception)
            {
                if (m_port != null)
                {
                    MTBConfigCanServerCache cServerCache = new MTBConfigCanServerCache();
                    // The port is handed back through a new cache instance before the failure is
                    // written to the report.
                    cServerCache.ReleasePort(m_port);
                }
                report.Append("->No communication!\r\n");
                return false;
            }
            return true;
        }


        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            base.GetAdditionalInformations(ref report); // get basic board information
            MTBConfigIOString iow = new MTBConfigIOString(m_port, (short)m_procID);

            // No try here, so a failed read propagates to the caller.
            string val = iow.ReadString("SV\r");
            report.Append("Firmware version: " + val + "\r\n");
        }
    }
}
