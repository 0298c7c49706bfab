/*
 * Reports on a CAN11 lamp unit at node 1: one firmware row plus a line with the lamp operation
 * hours.
 */
using System;
using System.Globalization;
using System.Text;

namespace ZENLELIO.MTB.Config
{
    public class ReportFluoArc : ReportCan11Base
    {
        public ReportFluoArc()
        {
            m_mainNode = 1;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ListEntry[] {
                new ListEntry("FluoArc", 1)
            };
            m_Changers = null;
            m_Servos   = null;
            m_Axes = null;
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            report.Append("Lamp operation hours: ");
            try
            {
                // The value from command Ch20 is printed as a decimal; any read failure prints
                // "??" and the report goes on.
                report.Append(m_io.ReadDec(m_mainNode, "Ch20").ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                report.Append("??");
            }
            report.Append("\r\n");
        }
    }
}
