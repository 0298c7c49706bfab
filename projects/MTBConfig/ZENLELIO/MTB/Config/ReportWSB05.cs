/*
 * Report for a device that answers bracketed string commands: Connect waits after connecting,
 * CheckCommunication probes with "[0VN]" and releases the port on failure, and
 * GetAdditionalInformations appends three replies, each with its leading and trailing characters
 * cut off.
 */
using System;
using System.Text;
using BelbeNia;
using System.Xml;
using System.Threading;

namespace ZENLELIO.MTB.Config
{
    public class ReportWSB05 : ReportBase
    {
        protected short m_mainNode;


        protected override bool Connect(XmlNode deviceNode, ref StringBuilder report)
        {
            bool result = ConnectFunction(deviceNode, ref report, CZCom_FormatFilter.CZCom_FormatFilter_String, 0x5D);
            // The pause runs whether or not the connection succeeded, so both outcomes are delayed
            // by half a second.
            Thread.Sleep(500);
            return result;
        }


        protected override bool CheckCommunication(XmlNode deviceNode, ref StringBuilder report)
        {
            try
            {
                //deliver firmware version
                MTBConfigIOString iow = new MTBConfigIOString(m_port, (short)m_procID);
                iow.ReadString("[0VN]");
            }
            catch (Exception)
            {
                if (m_port != null)
                {
                    MTBConfigCanServerCache cServerCache = new MTBConfigCanServerCache();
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

            string val = iow.ReadString("[0VN]");
            // Substring drops the first five characters and the last one, so a 12-character reply
            // keeps characters 5 through 10. A reply shorter than six characters makes Substring
            // throw, and nothing here catches it.
            report.Append("Firmware version: " + val.Substring(5, val.Length-6) + "\r\n");

            // Differs from the first command only in the case of its third letter.
            string valSub = iow.ReadString("[0Vn]");
            report.Append("Firmware sub version: " + valSub.Substring(5, valSub.Length-6) + "\r\n");

            string valIn = iow.ReadString("[0IN]");
            report.Append("Inputs/Modes:     " + valIn.Substring(5, valIn.Length-6) + "\r\n");
        }
    }
}
