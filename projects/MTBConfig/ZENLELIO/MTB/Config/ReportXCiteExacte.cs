/*
 * Builds a device report over a string-based link. Connect opens the link with a string format
 * filter and the argument 13, then waits half a second. CheckCommunication sends "vv\r" as a
 * probe; on any exception it releases the port through the CAN server cache and reports no
 * communication. GetAdditionalInformations appends the replies to "vv\r" (firmware) and "hh\r"
 * (lamp hours) after the base report.
 */
using System.Xml;
using System.Text;
using System.Windows.Forms;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
    public class ReportXCiteExacte : ReportBase
    {
        protected short m_mainNode;

        protected override bool Connect(XmlNode deviceNode, ref StringBuilder report)
        {
            bool validResult = ConnectFunction(deviceNode, ref report, CZCom_FormatFilter.CZCom_FormatFilter_String, 13);

            // Pauses 500 ms after connecting, whether or not the connect succeeded.
            System.Threading.Thread.Sleep(500);


            return validResult;
        }

        protected override bool CheckCommunication(XmlNode deviceNode, ref StringBuilder report)
        {

            try
            {
                MTBConfigIOString mtbconfigioStringTransferCode = new MTBConfigIOString(this.m_port, this.m_procID);
                // The reply is discarded; only whether the read throws matters here.
                mtbconfigioStringTransferCode.ReadString("vv\r");
            }
            catch (System.Exception)
            {
                // The port can still be null if connecting failed, so it is released only when
                // set.
                if (this.m_port != null)
                {
                    MTBConfigCanServerCache canServerCache = new MTBConfigCanServerCache();
                    canServerCache.ReleasePort(this.m_port);
                }
                report.Append("->No communication!\r\n");
                return false;
            }

            return true;
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            // The base section is appended first, so these lines follow it in the report.
            base.GetAdditionalInformations(ref report);

            MTBConfigIOString ios = new MTBConfigIOString(this.m_port, this.m_procID);
            string firmware = ios.ReadString("vv\r");
            report.Append("Firmware version: " + firmware + "\r\n");

            string lamphours = ios.ReadString("hh\r");
            report.Append("Lamp hours:       " + lamphours + "\r\n");
        }

    }
}
