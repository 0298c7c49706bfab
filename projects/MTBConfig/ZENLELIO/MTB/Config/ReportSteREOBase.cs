/*
 * Builds reports for stereo devices reached over a CAN connection. ReportSteREOBase opens m_io in
 * CheckCommunication and uses it to read version strings and servo details from the node in
 * m_mainNode. Each derived class fixes that node in its constructor and lists its nodes and servos
 * in InitTables. Several derived classes also add a GetAdditionalInformations override that
 * decodes a state byte or reply into "available"/"not available" lines or LED data. Every read
 * goes through m_io, which only CheckCommunication assigns, so the other methods rely on it having
 * run first. Read failures end in false, an error line or a missing line rather than an exception.
 */
using System;
using System.Text;
using System.Xml;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Stereo device report
    /// </summary>
    public class ReportSteREOBase : ReportBase
    {
        /// <summary>
        /// Assigned only in CheckCommunication; every other method here reads through it.
        /// </summary>
        protected MTBConfigIOCAN29 m_io;
        /// <summary>
        /// Node used for the connection check, the servo reads and the state reads; each derived
        /// constructor sets it.
        /// </summary>
        protected Int16 m_mainNode;

        /// <summary>
        /// Check communication to the device
        /// </summary>
        protected override bool CheckCommunication(XmlNode deviceNode, ref StringBuilder report)
        {
            // Creates a new IO object on the inherited port and process id and probes the main
            // node; any exception counts as no communication.
            try
            {
                m_io = new MTBConfigIOCAN29(m_port, m_procID);
                m_io.CheckConnection(m_mainNode);
            }
            catch (Exception)
            {
                // Before reporting the failure and returning false, the port is handed back
                // through a new MTBConfigCanServerCache when there is one.
                if (m_port != null)
                {
                    MTBConfigCanServerCache cache = new MTBConfigCanServerCache();
                    cache.ReleasePort(m_port);
                }
                report.Append("->No communication!\r\n");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get version information
        /// </summary>
        protected override bool GetVersionInfo(short node, out string ApplName, out string ApplVersion, out string ApplDate, out string BiosName, out string BiosVersion, out string BiosDate)
        {
            // The base call assigns all six out parameters first. If a read throws, the caller
            // gets false together with the strings read so far and the base values for the rest.
            base.GetVersionInfo(node, out ApplName, out ApplVersion, out ApplDate, out BiosName, out BiosVersion, out BiosDate);
            try
            {
                // The six strings are read one after another with no packet bytes.
                ApplName = m_io.ReadString(node, 24, 2, 9, null, 500, 0, -1);
                ApplVersion = m_io.ReadString(node, 24, 2, 7, null, 500, 0, -1);
                ApplDate = m_io.ReadString(node, 24, 2, 8, null, 500, 0, -1);
                BiosName = m_io.ReadString(node, 24, 2, 10, null, 500, 0, -1);
                BiosVersion = m_io.ReadString(node, 24, 2, 5, null, 500, 0, -1);
                BiosDate = m_io.ReadString(node, 24, 2, 6, null, 500, 0, -1);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get actuator status
        /// </summary>
        /// <param name="component">relays component id</param>
        /// <param name="motorization">motorization type as text</param>
        /// <param name="positions">number of positions</param>
        /// <param name="typDeviation">typical deviation in steps</param>
        /// <param name="maxDeviation">max deviation in steps</param>
        protected override bool GetServoInfo(short component, out string motorization, out string positions, out string typDeviation, out string maxDeviation)
        {
            // The base call sets the out values. The packet byte is the component id, and the
            // reads go to m_mainNode.
            base.GetServoInfo(component, out motorization, out positions, out typDeviation, out maxDeviation);
            byte[] packetNumber = { (byte)component };
            try
            {
                UInt16 motorizationCode = m_io.ReadUShort(m_mainNode, 24, 81, 1, packetNumber, 300, 1, -1);
                byte motorizationType = 0;
                // Bit 0 must be set for any motorization. Bit 1 then gives 2 and bit 2 gives 3,
                // and bit 2 wins when both are set. Examples: 0x01 gives 1, 0x03 gives 2, 0x07
                // gives 3, and 0x06 gives 0 because bit 0 is clear.
                if ((motorizationCode & 1) > 0)
                {
                    motorizationType = 1;
                    if ((motorizationCode & 2) > 0)
                    {
                        motorizationType = 2;
                    }
                    if ((motorizationCode & 4) > 0)
                    {
                        motorizationType = 3;
                    }
                }
                // The number from 0 to 3 is cast to Can29Motorization and its enum text is
                // reported.
                motorization = ((Can29Motorization)motorizationType).ToString();
                // Positions are only read for a motorized type; type 0 reports "-".
                if (motorizationType > 0)
                {
                    positions = m_io.ReadShort(m_mainNode, 24, 81, 8, packetNumber, 200, 1, -1).ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    positions = "-";
                }
                // The deviations are never read here and always report "-".
                typDeviation = "-";
                maxDeviation = "-";
            }
            catch (Exception)
            {
                // Returns false with whatever the base call or the earlier steps assigned.
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Optics unit
    /// </summary>
    public class ReportSteREOOpticsUnit : ReportSteREOBase
    {
        public ReportSteREOOpticsUnit()
        {
            m_mainNode = 32;
        }

        protected override void InitTables()
        {
            // Single node 32; the changer, servo and axis tables are null.
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("Optics unit", 32) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            byte stateBits;
            // One state byte holds the availability flags; if it cannot be read, only an error
            // line is appended.
            try
            {
                stateBits = m_io.ReadByte(m_mainNode, 24, 96, 1, null, 500, 0, 1);
            }
            catch (Exception)
            {
                report.Append("Error reading device state...\r\n");
                return;
            }
            // Bits 0x01 to 0x10 map in order to the five lines, e.g. 0x05 reports Optics Unit and
            // Zoom as available and the others as not.
            report.Append("Optics Unit:   " + ((stateBits & 0x01) != 0 ? "" : "not ") + "available\r\n");
            report.Append("HIP:           " + ((stateBits & 0x02) != 0 ? "" : "not ") + "available\r\n");
            report.Append("Zoom:          " + ((stateBits & 0x04) != 0 ? "" : "not ") + "available\r\n");
            report.Append("Light Zoom:    " + ((stateBits & 0x08) != 0 ? "" : "not ") + "available\r\n");
            report.Append("Filter Turret: " + ((stateBits & 0x10) != 0 ? "" : "not ") + "available\r\n");
            report.Append("\r\n");
        }
    }

    /// <summary>
    /// focus
    /// </summary>
    public class ReportSteREOFocus : ReportSteREOBase
    {
        public ReportSteREOFocus()
        {
            m_mainNode = 36;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("Focus", 36) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            byte stateBits;
            try
            {
                stateBits = m_io.ReadByte(m_mainNode, 24, 96, 1, null, 500, 0, 1);
            }
            catch (Exception)
            {
                report.Append("Error reading device state...\r\n");
                return;
            }
            // Only the three lowest bits are reported, e.g. 0x06 reports HIP and Focus as
            // available and Focus Electronic as not.
            report.Append("Focus Electronic: " + ((stateBits & 0x01) != 0 ? "" : "not ") + "available\r\n");
            report.Append("HIP:              " + ((stateBits & 0x02) != 0 ? "" : "not ") + "available\r\n");
            report.Append("Focus:            " + ((stateBits & 0x04) != 0 ? "" : "not ") + "available\r\n");
            report.Append("\r\n");
        }
    }

    /// <summary>
    /// Electronic Module
    /// </summary>
    public class ReportSteREOElectronicModule : ReportSteREOBase
    {
        public ReportSteREOElectronicModule()
        {
            m_mainNode = 40;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("Electronic Module", 40) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            byte stateBits;
            try
            {
                stateBits = m_io.ReadByte(m_mainNode, 24, 96, 1, null, 500, 0, 1);
            }
            catch (Exception)
            {
                report.Append("Error reading device state...\r\n");
                return;
            }
            // Same bit order as the optics unit; the foot switches are bits 0x08 and 0x10.
            report.Append("Electronic Module: " + ((stateBits & 0x01) != 0 ? "" : "not ") + "available\r\n");
            report.Append("RL Lamp Control:   " + ((stateBits & 0x02) != 0 ? "" : "not ") + "available\r\n");
            report.Append("TL Lamp Control:   " + ((stateBits & 0x04) != 0 ? "" : "not ") + "available\r\n");
            report.Append("Zoom Foot Switch:  " + ((stateBits & 0x08) != 0 ? "" : "not ") + "available\r\n");
            report.Append("Focus Foot Switch: " + ((stateBits & 0x10) != 0 ? "" : "not ") + "available\r\n");
            report.Append("\r\n");
        }
    }

    /// <summary>
    /// Electronic Module 3
    /// </summary>
    public class ReportSteREOElectronicModule3 : ReportSteREOBase
    {
        public ReportSteREOElectronicModule3()
        {
            m_mainNode = 40;
        }

        protected override void InitTables()
        {
            // Two nodes are listed, main at 25 and the module at 40, plus two servos with numbers
            // 1 and 2.
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("Main", 25), new ReportBase.ListEntry("Electronic Module 3", 40) };
            m_Changers = null;
            m_Servos = new ReportBase.ListEntry[] { new ReportBase.ListEntry("KL1", 1), new ReportBase.ListEntry("KL2", 2) };
            m_Axes = null;
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            // Probes two items with the two-byte packets {0, 94} and {0, 95}. A reply shorter than
            // 4 bytes prints as available, and any longer reply as not available. Each probe has
            // its own try, so a failure omits only that line, and the blank line is always added.
            try
            {
                byte[] result = m_io.SendRead(m_mainNode, 24, 83, 33, new byte[] { 0, 94 }, 300, -1);
                report.Append("Focus Foot Switch:  " + ((result.Length < 4) ? "" : "not ") + "available\r\n");
            }
            catch (Exception) { }
            try
            {
                byte[] result = m_io.SendRead(m_mainNode, 24, 83, 33, new byte[] { 0, 95 }, 300, -1);
                report.Append("Zoom Foot Switch:  " + ((result.Length < 4) ? "" : "not ") + "available\r\n");
            }
            catch (Exception) { }
            report.Append("\r\n");
        }
    }

    /// <summary>
    /// SyCop
    /// </summary>
    public class ReportSteREOSyCop : ReportSteREOBase
    {
        public ReportSteREOSyCop()
        {
            // Node 44. Neither this class nor ReportSteREOBase overrides
            // GetAdditionalInformations, so the version from ReportBase applies.
            m_mainNode = 44;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("SyCop", 44) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }
    }

    /// <summary>
    /// Photo/Analyzer Nosepiece
    /// </summary>
    public class ReportSteREONosepiece : ReportSteREOBase
    {
        public ReportSteREONosepiece()
        {
            // Node 48; like SyCop, it has no additional-information override of its own.
            m_mainNode = 48;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("Nosepiece", 48) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }
    }

    /// <summary>
    /// Photo Intermediate-Tube
    /// </summary>
    public class ReportSteREOPhotoIntermediateTube : ReportSteREOBase
    {
        public ReportSteREOPhotoIntermediateTube()
        {
            m_mainNode = 111;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("Photo Inter.Tube", 111) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            byte stateBits;
            try
            {
                stateBits = m_io.ReadByte(m_mainNode, 24, 96, 1, null, 500, 0, 1);
            }
            catch (Exception)
            {
                report.Append("Error reading device state...\r\n");
                return;
            }
            // Only bit 0x20 of the state byte is reported for this tube.
            report.Append("Changer:       " + ((stateBits & 0x20) != 0 ? "" : "not ") + "available\r\n");
            report.Append("\r\n");
        }
    }

    /// <summary>
    /// Analyzer Intermediate-Tube
    /// </summary>
    public class ReportSteREOAnalyzerIntermediateTube : ReportSteREOBase
    {
        public ReportSteREOAnalyzerIntermediateTube()
        {
            m_mainNode = 110;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("Analyzer Inter.Tube", 110) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            byte stateBits;
            try
            {
                stateBits = m_io.ReadByte(m_mainNode, 24, 96, 1, null, 500, 0, 1);
            }
            catch (Exception)
            {
                report.Append("Error reading device state...\r\n");
                return;
            }
            // Same single-bit check as the photo tube, on node 110.
            report.Append("Changer:       " + ((stateBits & 0x20) != 0 ? "" : "not ") + "available\r\n");
            report.Append("\r\n");
        }
    }

    /// <summary>
    /// FiLED-Intermediate-Tube
    /// </summary>
    public class ReportSteREOFlLEDIntermediateTube : ReportSteREOBase
    {
        public ReportSteREOFlLEDIntermediateTube()
        {
            m_mainNode = 107;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("FlLED Interm.Tube", 107) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            // Reads the LED record entries 0 to 11 by packet byte: entry 0 as raw bytes, 1 to 6 as
            // strings, 7 to 9 as floats, and 10 and 11 as unsigned shorts. All reads share one
            // try. A failure leaves the lines already written, appends the error line and returns
            // without the final blank line.
            try
            {
                report.Append("LED Data:\r\n");
                report.Append("          Serial Number: ");
                // The serial number is built from reply bytes 7 down to 2, each as two hex digits.
                // For example, bytes 2 to 7 = 01 02 03 04 05 06 give "060504030201"; with 7 or
                // fewer bytes nothing follows the label.
                byte[] sn = m_io.SendRead(m_mainNode, 24, 195, 33, new byte[] { 0 }, 1000, -1);
                if (sn.Length > 7)
                {
                    for (int i = 7;i > 1;i--)
                    {
                        report.Append(sn[i].ToString("X2"));
                    }
                }                
                report.Append("\r\n");
                report.Append("           Order Number: " + m_io.ReadString(m_mainNode, 24, 195, 33, new byte[] { 1 }, 1000, 1, -1) + "\r\n");
                report.Append("        Wavelength [nm]: " + m_io.ReadString(m_mainNode, 24, 195, 33, new byte[] { 2 }, 1000, 1, -1) + "\r\n");
                report.Append("  Calibration Reference: " + m_io.ReadString(m_mainNode, 24, 195, 33, new byte[] { 3 }, 1000, 1, -1) + "\r\n");
                report.Append("                   Name: " + m_io.ReadString(m_mainNode, 24, 195, 33, new byte[] { 4 }, 1000, 1, -1) + "\r\n");
                report.Append("         Bandwidth [nm]: " + m_io.ReadString(m_mainNode, 24, 195, 33, new byte[] { 5 }, 1000, 1, -1) + "\r\n");
                report.Append("   Nominal Current [mA]: " + m_io.ReadString(m_mainNode, 24, 195, 33, new byte[] { 6 }, 1000, 1, -1) + "\r\n");
                // Concatenating a float formats it with the current culture, unlike the invariant
                // formatting elsewhere, so the decimal separator can differ between machines.
                report.Append("  Linear. Coefficient 2: " + m_io.ReadFloat(m_mainNode, 24, 195, 33, new byte[] { 7 }, 1000, 1, -1) + "\r\n");
                report.Append("  Linear. Coefficient 1: " + m_io.ReadFloat(m_mainNode, 24, 195, 33, new byte[] { 8 }, 1000, 1, -1) + "\r\n");
                report.Append("  Linear. Coefficient 0: " + m_io.ReadFloat(m_mainNode, 24, 195, 33, new byte[] { 9 }, 1000, 1, -1) + "\r\n");
                report.Append("              VersionID: " + m_io.ReadUShort(m_mainNode, 24, 195, 33, new byte[] { 10 }, 1000, 1, -1) + "\r\n");
                report.Append("               Checksum: " + m_io.ReadUShort(m_mainNode, 24, 195, 33, new byte[] { 11 }, 1000, 1, -1) + "\r\n");
            }
            catch (Exception)
            {
                report.Append("Error reading device state...\r\n");
                return;
            }
            report.Append("\r\n");
        }
    }

    /// <summary>
    /// FiLED-Intermediate-Tube2
    /// </summary>
    public class ReportSteREOFlLEDIntermediateTube2 : ReportSteREOFlLEDIntermediateTube
    {
        public ReportSteREOFlLEDIntermediateTube2()
        {
            // The base constructor sets 107 first and this one then replaces it with 106, so the
            // inherited LED readout uses node 106.
            m_mainNode = 106;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("FlLED Interm.Tube 2", 106) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }
    }

    /// <summary>
    /// Base class of the superLED devices
    /// </summary>
    public class ReportSteREOCLX000_Base : ReportSteREOBase
    {
        public ReportSteREOCLX000_Base(short node)
        {
            // The node is chosen by each derived class through the constructor argument.
            m_mainNode = node;
        }

        protected override void InitTables()
        {

            // Every instance gets the label "CL9000 LED"; only the node number, taken from
            // m_mainNode, differs.
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("CL9000 LED", m_mainNode) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }
    }
    /// <summary>
    /// The three variants differ only in the node they pass to the base: 105, 104 and 103.
    /// </summary>
    public class ReportSteREOCLX000_1 : ReportSteREOCLX000_Base
    {
        public ReportSteREOCLX000_1()
            : base(105)
        {
        }
    }

    public class ReportSteREOCLX000_2 : ReportSteREOCLX000_Base
    {
        public ReportSteREOCLX000_2()
            : base(104)
        {
        }
    }

    public class ReportSteREOCLX000_3 : ReportSteREOCLX000_Base
    {
        public ReportSteREOCLX000_3()
            : base(103)
        {
        }
    }
}
