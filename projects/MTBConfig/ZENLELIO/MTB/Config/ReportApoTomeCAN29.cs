/*
 * A report for the ApoTome.2 device on a single CAN29 node, 0x3A. It lists one changer and two
 * servos, has no axes, and adds a section with the line densities of three grids read from the
 * device.
 */
using System;
using System.Globalization;
using System.Text;

namespace ZENLELIO.MTB.Config
{
    public class ReportApoTomeCAN29 : ReportCAN29Base
    {
        public ReportApoTomeCAN29() : base()
        {
            // The main node matches the only CAN node in the table below.
            m_mainNode = 0x3A;
            // The flag is turned off here, so this device does not use the main-interface path for
            // its components.
            m_HasMainInterfaceForComponents = false;
        }

        protected override void InitTables()
        {
            m_CanNodes = new[]
                             {
                                 new ListEntry("ApoTome.2", 0x3A)
                             };

            m_Changers = new[]
                             {
                                 new ListEntry("Grid Changer", 1),
                             };

            m_Servos = new[]
                           {
                               new ListEntry("Focus", 2),
                               new ListEntry("Phase", 3)
                           };

            // A null table means there are no axes to report.
            m_Axes = null;
        }

        /// <summary>
        /// Appends the base information, then the Grids section. Each grid value is read from
        /// descriptor 0x2000, sub-entries 0x10 to 0x12, and printed with two decimals in the
        /// invariant culture.
        /// </summary>
        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            base.GetAdditionalInformations(ref report);


            // Any read failure is swallowed, so the report keeps whatever grid lines were appended
            // before the failing read.
            try
            {
                report.Append(string.Format(CultureInfo.InvariantCulture, "Grids\r\n"));
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tGrid 1:\t\t{0:F2} lp/mm\r\n", m_io.ReadDoubleDescriptorEntry(m_mainNode, 0x2000, 0x10)));
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tGrid 2:\t\t{0:F2} lp/mm\r\n", m_io.ReadDoubleDescriptorEntry(m_mainNode, 0x2000, 0x11)));
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tGrid 3:\t\t{0:F2} lp/mm\r\n", m_io.ReadDoubleDescriptorEntry(m_mainNode, 0x2000, 0x12)));
            }
            catch (Exception)
            {
            }
        }
        
    }
}
