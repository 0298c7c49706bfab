/*
 * Connects to a Welrato MAC controller through a string-filtered port whose replies end at
 * character 19. CheckCommunication reads the controller name, version and date into protected
 * fields, and GetAdditionalInformations formats them as the "Interface Module" line. Subclasses
 * reuse the connection and either extend or replace these steps.
 */
using System;
using System.Text;
using System.Xml;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Report for a Welrato MAC controller; the controller info read during the communication check is
    /// kept in fields and printed later in the additional information.
    /// </summary>
    class ReportWelratoMAC : ReportBase
    {
        /// <summary>
        /// These defaults stay in place until CheckCommunication fills the fields; a subclass that
        /// overrides that check without reading controller info keeps them.
        /// </summary>
        protected string ApplicationName = string.Empty;
        protected float ApplicationVersion = float.NaN;
        protected System.DateTime ApplicationDate = System.DateTime.MinValue;

        protected override bool Connect(System.Xml.XmlNode deviceNode, ref StringBuilder report)
        {
            return ConnectFunction(deviceNode, ref report, (BelbeNia.CZCom_FormatFilter)(BelbeNia.CZCom_FormatFilter.CZCom_FormatFilter_String | BelbeNia.CZCom_FormatFilter.CZCom_FormatFilter_String), (sbyte)(19));
        }

        protected override bool CheckCommunication(System.Xml.XmlNode deviceNode, ref StringBuilder report)
        {
            try
            {
                MTBConfigIOWelratoMAC io = new MTBConfigIOWelratoMAC(m_port, m_procID);
                // A false return and an exception both fail the check, but only the exception path
                // releases the cached port.
                if (!io.ReadControllerInfo(out this.ApplicationName, out this.ApplicationVersion, out this.ApplicationDate))
                {
                    report.Append("->No communication!\r\n");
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
                report.Append("->No communication!\r\n");
                return false;
            }
            return true;
        }

        protected override void GetAdditionalInformations(ref StringBuilder sb)
        {
            base.GetAdditionalInformations(ref sb);
            MTBConfigIOWelratoMAC io = new MTBConfigIOWelratoMAC(m_port, m_procID);
            string module;
            // MinValue marks a missing date, in which case the Date column is left out. The
            // version prints with the invariant culture, so an unread version shows as "NaN".
            if (this.ApplicationDate != System.DateTime.MinValue)
            {
                module = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,-26} Version: {1,-6} Date: {2,-10}\r\n",
                    "Interface Module", this.ApplicationVersion.ToString(System.Globalization.CultureInfo.InvariantCulture), this.ApplicationDate.ToShortDateString());
            }
            else
            {
                module = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,-26} Version: {1,-6}\r\n",
                    "Interface Module", this.ApplicationVersion.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            sb.Append(module);

        }
    }
}
