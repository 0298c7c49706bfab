/*
 * A report for a TIRF controller on a string-based connection. Communication is checked by sending
 * the framed "V" command. The report then prints the firmware version from "V" and three limits
 * parsed from the "I" reply.
 */
using System;
using System.Text;
using System.Xml;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
    public class ReportTIRFController : ReportBase
    {
        protected short m_mainNode;

        protected override bool Connect(XmlNode deviceNode, ref StringBuilder report)
        {
            return ConnectFunction(deviceNode, ref report, CZCom_FormatFilter.CZCom_FormatFilter_String, 3);
        }

        protected override bool CheckCommunication(XmlNode deviceNode, ref StringBuilder report)
        {
            try
            {
                var io = new MTBConfigIOString(m_port, m_procID);
                io.ReadString("\u0001V\u0003");
            }
            catch (Exception)
            {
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

            var io = new MTBConfigIOString(m_port, m_procID);

            var version = io.ReadString("\u0001V\u0003");
            version = version.TrimStart('!', '\u0002');
            version = version.TrimEnd('\u0003');
            report.Append("Firmware version: " + version + "\r\n");

            // The "I" reply must have at least three space-separated fields, in the order steps,
            // angle, voltage. Exceptions here are not caught in this method.
            var tmp = io.ReadString("\u0001I\u0003").TrimStart('!', '\u0002').TrimEnd('\u0003').Split(' ');
            report.Append("Max. steps:       " + tmp[0] + "\r\n");
            report.Append("Max. angle [°]:   " + tmp[1] + "\r\n");
            report.Append("Max. voltage [V]: " + tmp[2] + "\r\n");
        }
    }
}
