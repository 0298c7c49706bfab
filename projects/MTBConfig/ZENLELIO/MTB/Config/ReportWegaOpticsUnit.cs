/*
 * A report for the optics unit on node 0x20. It reads one status byte and prints which parts are
 * available from its bits.
 */
using System;
using System.Text;

namespace ZENLELIO.MTB.Config
{
    public class ReportWegaOpticsUnit : ReportSteREOBase
    {
        public ReportWegaOpticsUnit() : base()
        {
            m_mainNode = 0x20;
        }

        protected override void InitTables()
        {
            m_CanNodes = new[]
                             {
                                 new ListEntry("Optics unit", 0x20)
                             };

            m_Changers = null;

            m_Servos = null;

            m_Axes = null;
        }

        /// <summary>
        /// The base section is not called, so this output replaces it; if the read fails, only an
        /// error line is written.
        /// </summary>
        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            byte device;
            try
            {
                // The status byte is read from the main node with no argument bytes.
                device = m_io.ReadByte(m_mainNode, 0x18, 0x60, 1, null, 500, 0, 1);
            }
            catch (Exception)
            {
                report.Append("Error reading device state...\r\n");
                return;
            }

            // Each line tests one bit; for example, device = 0x05 shows the optics unit and zoom
            // as available and the rest as not. Bits 0x08 and 0x10 are not reported.
            report.Append("Optics Unit:   " + ((device & 0x01) != 0 ? "" : "not ") + "available\r\n");
            report.Append("HIP:           " + ((device & 0x02) != 0 ? "" : "not ") + "available\r\n");
            report.Append("Zoom:          " + ((device & 0x04) != 0 ? "" : "not ") + "available\r\n");
            report.Append("Aperture:      " + ((device & 0x20) != 0 ? "" : "not ") + "available\r\n");
            report.Append("Nosepiece:     " + ((device & 0x40) != 0 ? "" : "not ") + "available\r\n");
            report.Append("\r\n");
        }
    }
}
