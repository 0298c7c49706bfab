/*
 * Reports one filter shutter control module behind a Welrato MAC controller. Connect stores the
 * CanNode attribute as the module address before running the inherited connect. CheckCommunication
 * reads that module's identification, firmware version and date into fields, and
 * GetAdditionalInformations prints one line from them without the controller line of the base
 * class.
 */
using System;
using System.Text;
using System.Xml;

namespace ZENLELIO.MTB.Config
{
    class ReportWelratoFilterShutterControl : ReportWelratoMAC
    {
        private int ModuleAddress;
        private string ModuleIdentification = string.Empty;
        private float FirmwareVersion = float.NaN;
        private System.DateTime FirmwareDate = System.DateTime.MinValue;

        protected override bool Connect(System.Xml.XmlNode deviceNode, ref StringBuilder report)
        {
            string sNode = MTBConfigUtil.GetInnerText(deviceNode.Attributes["CanNode"]);
            // Parsed with the current culture; a non-number throws before any port is opened.
            this.ModuleAddress = int.Parse(sNode);
            return base.Connect(deviceNode, ref report);
        }


        protected override bool CheckCommunication(System.Xml.XmlNode deviceNode, ref StringBuilder report)
        {
            try
            {
                MTBConfigIOWelratoMAC io = new MTBConfigIOWelratoMAC(m_port, m_procID);
                byte moduleLanguage;
                // Replaces the controller-info check of the base class, so the inherited
                // Application fields keep their defaults. The address is cast to byte, so values
                // above 255 wrap.
                if (!io.ReadModuleInfo((byte)(this.ModuleAddress), out this.ModuleIdentification, out moduleLanguage, out this.FirmwareVersion, out this.FirmwareDate))
                {
                    report.Append("->Module not found!\r\n");
                    return false;
                }
            }
            catch (Exception)
            {
                if (m_port != null)
                {
                    MTBConfigCanServerCache portCache = new MTBConfigCanServerCache();
                    portCache.ReleasePort(m_port);
                }
                report.Append("->Module not found!\r\n");
                return false;
            }
            return true;
        }

        protected override void GetAdditionalInformations(ref StringBuilder sb)
        {
            // Module numbers count from address 16; for example, CanNode 17 prints as "Filter
            // Shutter Control 1".
            string moduleText = "Filter Shutter Control " + (this.ModuleAddress - 16).ToString();
            string hw = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,-26} Version: {1,-6} Date: {2,-10}\r\n",
                moduleText, this.FirmwareVersion.ToString(System.Globalization.CultureInfo.InvariantCulture), this.FirmwareDate.ToShortDateString());
            sb.Append(hw);
            return;
        }
    }
}
