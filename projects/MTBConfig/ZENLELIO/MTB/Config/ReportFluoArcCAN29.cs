/*
 * Reports on a CAN29 lamp unit at node 40 and a converter at node 72, giving both firmware rows,
 * then appends the lamp operation time read from node 40.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ZENLELIO.MTB.Config
{
    class ReportFluoArcCAN29 : ReportCAN29Base
    {
        public ReportFluoArcCAN29()
        {
            m_mainNode = 40;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ListEntry[] {
                new ListEntry("FluoArc CAN29", 40),
                new ListEntry("USB/CAN Converter", 72)
            };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null; 
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            report.Append("Lamp operation hours: ");
            try
            {
                // Component byte 0 is sent for both time reads, which differ only in the value
                // size and the seventh argument.
                byte[] cs = new byte[] { 0 };
                ushort hours = m_io.ReadUShort(m_mainNode, 24, 81, 65, cs, 200, 1, -1);
                byte minutes = m_io.ReadByte(m_mainNode, 24, 81, 65, cs, 200, 3, -1);
                // Minutes are not zero-padded: 123 hours and 5 minutes print as "123:5".
                report.Append(hours.ToString(CultureInfo.InvariantCulture)+":"+ minutes.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                report.Append("??");
            }
            report.Append("\r\n");
        }
    }
}
