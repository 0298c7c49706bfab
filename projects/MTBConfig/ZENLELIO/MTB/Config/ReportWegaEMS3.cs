/*
 * A report for the EMS 3 with the SyCop 3 node. Its extra information replaces the base section
 * and shows whether KL1, KL2 and the two foot switches are available.
 */
using System;
using System.Text;

namespace ZENLELIO.MTB.Config
{
    public class ReportWegaEMS3 : ReportSteREOBase
    {
        public ReportWegaEMS3() : base()
        {
            m_mainNode = 0x28;
        }

        protected override void InitTables()
        {
            m_CanNodes = new[]
                             {
                                 new ListEntry("EMS 3", 0x28),
                                 new ListEntry("SyCop 3", 0x2C)
                             };

            m_Changers = null;

            m_Servos = null;

            m_Axes = null;
        }

        /// <summary>
        /// The base additional information is not called, so this output replaces it. All four
        /// reads must succeed, or a single error line is written instead.
        /// </summary>
        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            UInt16 kl1;
            UInt16 kl2;
            byte[] zoomFootSwitch;
            byte[] focusFootSwitch;

            try
            {
                // KL1 and KL2 are the same read on node 0x28 with argument 1 and argument 2.
                kl1 = m_io.ReadUShort(0x28, 0x18, 0x51, 1, new byte[] { 1 }, 500, 1, -1);
                kl2 = m_io.ReadUShort(0x28, 0x18, 0x51, 1, new byte[] { 2 }, 500, 1, -1);
                // The two foot switch queries differ only in the second argument byte, 0x5e for
                // focus and 0x5f for zoom.
                focusFootSwitch = m_io.SendRead(0x28, 0x18, 0x53, 0x21, new byte[] { 0, 0x5e }, 500, -1);
                zoomFootSwitch = m_io.SendRead(0x28, 0x18, 0x53, 0x21, new byte[] { 0, 0x5f }, 500, -1);
            }
            catch (Exception)
            {
                report.Append("Error reading device state...\r\n");
                return;
            }

            // KL1 and KL2 count as available when bit 0 of their value is set.
            report.Append("KL1:               " + ((kl1 & 0x01) != 0 ? "" : "not ") + "available\r\n");
            report.Append("KL2:               " + ((kl2 & 0x01) != 0 ? "" : "not ") + "available\r\n");
            // A foot switch counts as available when its reply is shorter than 4 bytes; 4 or more
            // bytes prints "not available".
            report.Append("Zoom Foot Switch:  " + (zoomFootSwitch.Length < 4 ? "" : "not ") + "available\r\n");
            report.Append("Focus Foot Switch: " + (focusFootSwitch.Length < 4 ? "" : "not ") + "available\r\n");
            report.Append("\r\n");
        }
    }
}
