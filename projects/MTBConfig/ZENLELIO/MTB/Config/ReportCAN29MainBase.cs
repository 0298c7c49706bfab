/*
 * A report base for CAN29 stands whose main node is 0x19. CheckCommunication creates the shared IO
 * object, and every later query uses it. The version, changer, servo and axis queries fill their
 * out strings by reading from the device. A safety controller section is appended unless
 * AddSafetyReport is cleared. Each query method first calls its base version so that all out
 * parameters are assigned even if a read throws partway, and it returns false on any exception.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    public class ReportCAN29MainBase : ReportBase
    {
        /// <summary>
        /// This is null until CheckCommunication runs, so the other overrides need that call to
        /// come first.
        /// </summary>
        private MTBConfigIOCAN29 m_io;

        public ReportCAN29MainBase()
        {
            AddSafetyReport = true;
        }

        /// <summary>
        /// Defaults to true in the constructor; set it to false to leave out the safety controller
        /// box.
        /// </summary>
        public bool AddSafetyReport { get; set; }

        /// <summary>
        /// Draws a boxed section whose fixed-width padding keeps the right border aligned for
        /// values of up to the padded width.
        /// </summary>
        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            base.GetAdditionalInformations(ref report);

            if (AddSafetyReport)
            {
                report.AppendLine("---------------------------------------------------------------");
                report.AppendLine("|Safety Controller                                            |");

                try
                {
                    var placeholder = new byte[1];
                    // All safety reads go to node 45 (0x2D), the same ID as the SafetyController
                    // node in the Aurora table, and send a one-byte placeholder argument.
                    var cpld = m_io.ReadByte(45, 24, 84, 113, placeholder, 300, 1, 2);
                    report.AppendFormat("|     CPLD version: {0,-42}|\r\n", cpld);

                    var mode = m_io.ReadByte(45, 24, 84, 81, placeholder, 300, 1, 2);
                    report.AppendFormat("|     Safety Mode:  {0,-42}|\r\n", mode);

                    // State is read as a bit mask, and each of its 32 bits is reported below.
                    var state = m_io.ReadULong(45, 24, 84, 2, placeholder, 300, 1, 5);
                    report.AppendFormat("|     Safety State: 0x{0,-40:X8}|\r\n", state);

                    // Each pass reads the name of input i and marks it "safe" when bit i of state
                    // is set; for example, state 0x00000005 marks inputs 0 and 2 safe and the rest
                    // unsafe.
                    for (ushort i = 0; i < 32; i++)
                    {
                        // Adds a blank box line before every group of four entries (i = 0, 4, 8,
                        // ...).
                        if ((i % 4) == 0)
                            report.AppendLine("|                                                             |");

                        var args = MTBTool.ConvertCan29Data((byte)0, (byte)i);
                        var name = m_io.ReadString(45, 24, 84, 83, args, 300, 1, -1);
                        report.AppendFormat("|                   {0,-25}{1,-17}|\r\n", name, ((state >> i) & (ulong)1) > 0 ? "safe" : "unsafe");
                    }
                }
                catch (Exception)
                {
                    // A failed read at any point ends the section with this line, and lines
                    // already appended stay in the report.
                    report.AppendLine("|        -> No safety controller available.                   |");
                }
                report.Append("---------------------------------------------------------------\r\n\r\n");
            }
        }

        protected override bool CheckCommunication(XmlNode deviceNode, ref StringBuilder report)
        {
            try
            {
                m_io = new MTBConfigIOCAN29(m_port, m_procID);

                // Communication counts as working only if node 0x19 answers.
                m_io.CheckConnection(0x19);
            }
            catch (Exception)
            {
                // On failure the port is returned to the cache and false tells the caller not to
                // continue.
                if (m_port != null)
                {
                    var cache = new MTBConfigCanServerCache();
                    cache.ReleasePort(m_port);
                }
                report.Append("-> No communication!\r\n");
                return false;
            }

            return true;
        }

        protected override bool GetVersionInfo(short node, out string ApplName, out string ApplVersion, out string ApplDate, out string BiosName, out string BiosVersion, out string BiosDate)
        {
            // The base call assigns every out parameter first, so they hold defined values if a
            // read below throws.
            base.GetVersionInfo(node, out ApplName, out ApplVersion, out ApplDate, out BiosName, out BiosVersion, out BiosDate);

            try
            {
                ApplName = m_io.ReadString(node, 0x18, 0x2, 0x09, null, 200, 0, -1);
                ApplVersion = m_io.ReadString(node, 0x18, 0x2, 0x07, null, 200, 0, -1);
                ApplDate = m_io.ReadString(node, 0x18, 0x2, 0x08, null, 200, 0, -1);
                BiosName = m_io.ReadString(node, 0x18, 0x2, 0x0A, null, 200, 0, -1);

                BiosVersion = m_io.ReadString(node, 0x18, 0x2, 0x05, null, 200, 0, -1);
                // A "VirtualDevice" answer is shown as "-" for the BIOS version and date.
                if (BiosVersion == "VirtualDevice") { BiosVersion = "-"; }
                BiosDate = m_io.ReadString(node, 0x18, 0x2, 0x06, null, 200, 0, -1);
                if (BiosDate == "VirtualDevice") { BiosDate = "-"; }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the motorization byte for the component from node 0x19 and prints it as a
        /// Can29Motorization name. Positions are read only when the byte is above 0; a value of 0
        /// gives "-".
        /// </summary>
        protected override bool GetChangerInfo(short component, out string motorization, out string positions)
        {
            base.GetChangerInfo(component, out motorization, out positions);

            var args = new[] { (byte)component };
            try
            {
                var mot = m_io.ReadByte(0x19, 0x18, 0xa0, 254, args, 200, 1, -1);
                motorization = ((Can29Motorization)mot).ToString();
                if (mot > 0)
                {
                    positions = m_io.ReadShort(0x19, 0x18, 0xa1, 5, args, 200, 1, -1).ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    positions = "-";
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        protected override bool GetServoInfo(short component, out string motorization, out string positions, out string typDeviation, out string maxDeviation)
        {
            base.GetServoInfo(component, out motorization, out positions, out typDeviation, out maxDeviation);

            var args = new[] { (byte)component };
            try
            {
                var mot = m_io.ReadByte(0x19, 0x18, 0xa0, 254, args, 200, 1, -1);
                motorization = ((Can29Motorization)mot).ToString();
                if (mot > 0)
                {
                    positions = m_io.ReadShort(0x19, 0x18, 0xa2, 5, args, 200, 1, -1).ToString(CultureInfo.InvariantCulture);
                    typDeviation = m_io.ReadShort(0x19, 0x18, 0xa2, 6, args, 200, 1, -1).ToString(CultureInfo.InvariantCulture);
                    // The typical and maximum deviation reads differ only in the seventh argument,
                    // 1 versus 3.
                    maxDeviation = m_io.ReadShort(0x19, 0x18, 0xa2, 6, args, 200, 3, -1).ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    positions = "-";
                    typDeviation = "-";
                    maxDeviation = "-";
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// When motorization is 0, the deviations keep the values set by the base call instead of
        /// being set to "-".
        /// </summary>
        protected override bool GetAxisInfo(short component, out string motorization, out string typDeviation, out string maxDeviation)
        {
            base.GetAxisInfo(component, out motorization, out typDeviation, out maxDeviation);

            var args = new[] { (byte)component };
            try
            {
                var mot = m_io.ReadByte(0x19, 0x18, 0xa0, 254, args, 200, 1, -1);
                motorization = ((Can29Motorization)mot).ToString();
                if (mot > 0)
                {
                    typDeviation = m_io.ReadLong(0x19, 0x18, 0xa3, 6, args, 200, 1, -1).ToString(CultureInfo.InvariantCulture);
                    // As with servos, the two reads differ only in the seventh argument, 1 versus
                    // 5.
                    maxDeviation = m_io.ReadLong(0x19, 0x18, 0xa3, 6, args, 200, 5, -1).ToString(CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                // something is wrong...
                return false;
            }
            return true;
        }
    }
}
