/*
 * Builds the text report for a family of CAN modules. ReportPeconBase appends a common block for
 * every configured CAN node and provides GetChannelInfo for per-channel details. Each derived
 * class names its single node in InitTables, then extends GetAdditionalInformations in three
 * steps: it calls the base block first, adds readings specific to the module, and finishes with
 * one GetChannelInfo call per channel. Every value is read through m_io and formatted with the
 * invariant culture. Failed reads are swallowed, so the report shows placeholders or leaves lines
 * out instead of stopping. Several readings are divided by 10 and shown with one decimal.
 */
using System;
using System.Text;
using System.Globalization;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Shared base for the module reports; it adds the per-node summary and the per-channel readout
    /// used by all derived classes.
    /// </summary>
    class ReportPeconBase : ReportCAN29Base
    {
        public ReportPeconBase()
        {
            // Main node 73; among the derived classes only ReportPeconTempSwitchModule replaces
            // it.
            m_mainNode = 73;
        }

        /// <summary>
        /// Appends four lines per entry of m_CanNodes, or nothing when m_CanNodes is null. Each
        /// field starts as "-" and the reads run in order inside one try. A failure therefore keeps
        /// what was already read and leaves the rest as "-". For example, if the runtime read
        /// throws, the serial number is shown but runtime, start-up cycles and control status stay
        /// "-".
        /// </summary>
        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            if (m_CanNodes != null)
            {
                foreach (ReportBase.ListEntry entry in m_CanNodes)
                {
                    string serialNumber = "-";
                    string runtime = "-";
                    string startupCycles = "-";
                    string controlStatus = "-";

                    try
                    {
                        // A single zero byte is the packet argument for all four node-level reads.
                        byte[] packetNumber = { 0 };
                        serialNumber = m_io.ReadString(entry.Number, 24, 176, 50, packetNumber, 500, 1, -1);
                        Int32 statusHours = m_io.ReadLong(entry.Number, 24, 176, 48, packetNumber, 500, 1, -1);
                        // The raw count is divided by 6 and shown with one decimal, e.g. 600
                        // becomes "100.0 h".
                        runtime = string.Format(CultureInfo.InvariantCulture, "{0:F1} h", (((Double)statusHours) / 6));
                        startupCycles = m_io.ReadUShort(entry.Number, 24, 176, 49, packetNumber, 500, 1, -1).ToString(CultureInfo.InvariantCulture);
                        {
                            Int32 controlStatusValue = m_io.ReadLong(entry.Number, 24, 176, 16, packetNumber, 500, 1, -1);
                            // Shown as eight hex digits; a negative Int32 prints in two's
                            // complement, e.g. -1 as 0xFFFFFFFF.
                            controlStatus = string.Format(CultureInfo.InvariantCulture, "0x{0:X8}", controlStatusValue);
                        }
                    }
                    catch (Exception) { }

                    // These appends run whether or not the reads succeeded, so every node
                    // contributes exactly four lines.
                    report.Append(string.Format(CultureInfo.InvariantCulture, "Serial Number: \t\t{0}\r\n", serialNumber));
                    report.Append(string.Format(CultureInfo.InvariantCulture, "Runtime: \t\t{0}\r\n", runtime));
                    report.Append(string.Format(CultureInfo.InvariantCulture, "Start up cycles: \t{0}\r\n", startupCycles));
                    report.Append(string.Format(CultureInfo.InvariantCulture, "Control Status: \t{0}\r\n", controlStatus));
                }
            }
        }

        /// <summary>
        /// Appends a "ChannelN:" heading, then one line per readable property of the channel on
        /// node. The channel number is the single packet byte of every read. Each read has its own
        /// try, so a failing property drops only its own line or lines and the others still appear.
        /// unit is appended after the values that are divided by 10.
        /// </summary>
        protected void GetChannelInfo(short node, byte channel, string unit, ref StringBuilder report)
        {
            report.Append("\r\n");
            report.Append(string.Format(CultureInfo.InvariantCulture, "Channel{0}:\r\n", channel));
            byte[] packetNumber = { channel };
            try
            {
                string nameOfChannel = m_io.ReadString(node, 24, 177, 5, packetNumber, 500, 1, -1);
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tName:\t\t\t{0}\r\n", nameOfChannel));
            }
            catch (Exception) { }
            try
            {
                Int16 actValue = m_io.ReadShort(node, 24, 177, 1, packetNumber, 500, 1, -1);
                // The raw value is divided by 10: 235 with unit "°C" gives "23.5°C".
                string actValueStr = string.Format(CultureInfo.InvariantCulture, "{0:F1}{1}", ((Double)actValue) / 10, unit);
                // Two raw codes replace the number with text. The raw hex is printed in every
                // case, e.g. "-0.5°C  (0xFFFB)" for -5 and "no Sensor  (0x1000)" for 0x1000.
                if (actValue == 0x1000)
                {
                    actValueStr = "no Sensor";
                }
                else if (actValue == 0x1001)
                {
                    actValueStr = "Error";
                }
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tActual Value:\t\t{0}  (0x{1:X4})\r\n", actValueStr, actValue));
            }
            catch (Exception) { }
            try
            {
                // Uses the raw reply; factor and offset come from byte offsets 1 and 3 and are
                // printed unscaled.
                byte[] buffer = m_io.SendRead(node, 24, 177, 14, packetNumber, 500, -1);
                Int16 factor = MTBTool.ConvertCan29Short(buffer, 1);
                Int16 offset = MTBTool.ConvertCan29Short(buffer, 3);
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tSensor Correction:\tFactor: {0}  Offset: {1}\r\n", factor, offset));

            }
            catch (Exception) { }
            try
            {
                // Set point and maximum set point are divided by 10 like the actual value, but
                // have no special codes.
                Int16 setPoint = m_io.ReadShort(node, 24, 177, 2, packetNumber, 500, 1, -1);
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tSetPoint:\t\t{0:F1}{1}\r\n", ((Double)setPoint) / 10, unit));
            }
            catch (Exception) { }
            try
            {
                Int16 maxSetPoint = m_io.ReadShort(node, 24, 177, 7, packetNumber, 500, 1, -1);
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tMax. SetPoint:\t\t{0:F1}{1}\r\n", ((Double)maxSetPoint) / 10, unit));
            }
            catch (Exception) { }
            try
            {
                Byte control = m_io.ReadByte(node, 24, 177, 3, packetNumber, 500, 1, -1);
                // Any nonzero byte counts as on.
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tControl:\t\t{0}\r\n", (control > 0) ? "on" : "off"));
            }
            catch (Exception) { }
            try
            {
                Byte paramSet = m_io.ReadByte(node, 24, 177, 6, packetNumber, 500, 1, -1);
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tParameter Set:\t\t{0}\r\n", paramSet));
            }
            catch (Exception) { }
            try
            {
                // Byte 0 of the reply is not used. Bytes 1 to 3 are single values, and six Int16
                // values follow at offsets 4, 6, 8, 10, 12 and 14. A reply too short for index 3
                // throws IndexOutOfRangeException, and the catch then leaves the whole parameter
                // block out.
                byte[] stateStr = m_io.SendRead(node, 24, 177, 82, packetNumber, 500, -1);
                Byte movingAverage = stateStr[1];
                Byte samplingFactor = stateStr[2];
                Byte a1 = stateStr[3];
                Int16 b0Counter = MTBTool.ConvertCan29Short(stateStr, 4);
                Int16 b0Denominator = MTBTool.ConvertCan29Short(stateStr, 6);
                Int16 b1Counter = MTBTool.ConvertCan29Short(stateStr, 8);
                Int16 b1Denominator = MTBTool.ConvertCan29Short(stateStr, 10);
                Int16 b2Counter = MTBTool.ConvertCan29Short(stateStr, 12);
                Int16 b2Denominator = MTBTool.ConvertCan29Short(stateStr, 14);
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tControl Parameters:\tMoving Average:\t\t{0}\r\n", movingAverage));
                report.Append(string.Format(CultureInfo.InvariantCulture, "\t\t\t\tSampling Factor:\t{0}\r\n", samplingFactor));
                report.Append(string.Format(CultureInfo.InvariantCulture, "\t\t\t\ta1: \t\t\t{0}\r\n", a1));
                // Each coefficient is shown as its quotient with four decimals, followed by the
                // fraction, e.g. 1 and 4 give "0.2500 = 1/4". A zero denominator yields infinity
                // or NaN from the double division rather than an exception.
                report.Append(string.Format(CultureInfo.InvariantCulture, "\t\t\t\tb0: \t\t\t{0:F4} = {1}/{2}\r\n", (Double)b0Counter / (Double)b0Denominator, b0Counter, b0Denominator));
                report.Append(string.Format(CultureInfo.InvariantCulture, "\t\t\t\tb1: \t\t\t{0:F4} = {1}/{2}\r\n", (Double)b1Counter / (Double)b1Denominator, b1Counter, b1Denominator));
                report.Append(string.Format(CultureInfo.InvariantCulture, "\t\t\t\tb2: \t\t\t{0:F4} = {1}/{2}\r\n", (Double)b2Counter / (Double)b2Denominator, b2Counter, b2Denominator));
            }
            catch (Exception) { }
            try
            {
                Byte pumpLevel = m_io.ReadByte(node, 24, 177, 8, packetNumber, 500, 1, -1);
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tPump Level:\t\t{0}\r\n", pumpLevel));
            }
            catch (Exception) { }
            try
            {
                Byte sensorType = m_io.ReadByte(node, 24, 177, 9, packetNumber, 500, 1, -1);
                string sensorText = "?";
                // Values 0 and 1 get names; every other value prints as "unknown" next to its
                // number.
                switch (sensorType)
                {
                    case 0:
                        sensorText = "internal";
                        break;
                    case 1:
                        sensorText = "external";
                        break;
                    default:
                        sensorText = "unknown";
                        break;
                }
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tTemp. Sensor:\t\t{0} ({1})\r\n", sensorType, sensorText));
            }
            catch (Exception) { }
            try
            {
                Byte comm = m_io.ReadByte(node, 24, 177, 8, packetNumber, 500, 1, -1);
                // Prints the byte itself and "on" for any nonzero value.
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tRS232  Communication:\t{0} ({1})\r\n", comm, (comm > 0) ? "on" : "off"));
            }
            catch (Exception) { }
            try
            {
                // The last status and last error texts are printed exactly as returned.
                string message1 = m_io.ReadString(node, 24, 177, 10, packetNumber, 500, 1, -1);
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tLast Status:\t\t{0}\r\n", message1));
            }
            catch (Exception) { }
            try
            {
                string message2 = m_io.ReadString(node, 24, 177, 11, packetNumber, 500, 1, -1);
                report.Append(string.Format(CultureInfo.InvariantCulture, "\tLast Error:\t\t{0}\r\n", message2));
            }
            catch (Exception) { }
        }
    }

    class ReportPeconTempModule : ReportPeconBase
    {
        public ReportPeconTempModule()
        {
        }

        protected override void InitTables()
        {
            // One node, 73, which is the same as the main node from the base constructor; the
            // changer, servo and axis tables are null.
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("TempModule S", 73) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }

        /// <summary>
        /// Appends the base block, then the calibration sensor and a sensor correction, then
        /// channels 1 to 4 in °C.
        /// </summary>
        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            base.GetAdditionalInformations(ref report);

            // Both reads share one try, so a failing calibration read also skips the correction
            // line; the channel sections below still run.
            try
            {
                byte[] packetNumber = { 0 };
                Int16 calValue = m_io.ReadShort(m_CanNodes[0].Number, 24, 176, 32, packetNumber, 500, 1, -1);
                string calValueStr = string.Format(CultureInfo.InvariantCulture, "{0:F1}°C", ((Double)calValue) / 10);
                // Same special codes as the channel values: 0x1000 and 0x1001 become text,
                // anything else is tenths in °C, e.g. 370 gives "37.0°C".
                if (calValue == 0x1000)
                {
                    calValueStr = "no Sensor";
                }
                else if (calValue == 0x1001)
                {
                    calValueStr = "Error";
                }
                report.Append(string.Format(CultureInfo.InvariantCulture, "Calibration Sensor:\t{0}  (0x{1:X4})\r\n", calValueStr, calValue));

                {
                    // Same request as the channel sensor correction in GetChannelInfo, but with 5
                    // as the packet byte.
                    byte[] sensorCorr = { 5 };
                    byte[] buffer = m_io.SendRead(m_CanNodes[0].Number, 24, 177, 14, sensorCorr, 500, -1);
                    Int16 factor = MTBTool.ConvertCan29Short(buffer, 1);
                    Int16 offset = MTBTool.ConvertCan29Short(buffer, 3);
                    report.Append(string.Format(CultureInfo.InvariantCulture, "Sensor Correction:\tFactor: {0}  Offset: {1}\r\n", factor, offset));
                }
            }
            catch (Exception) { }

            GetChannelInfo(m_CanNodes[0].Number, 1, "°C", ref report);
            GetChannelInfo(m_CanNodes[0].Number, 2, "°C", ref report);
            GetChannelInfo(m_CanNodes[0].Number, 3, "°C", ref report);
            GetChannelInfo(m_CanNodes[0].Number, 4, "°C", ref report);
        }
    }

    class ReportPeconCO2Module : ReportPeconBase
    {
        public ReportPeconCO2Module()
        {
        }

        protected override void InitTables()
        {
            // Node 74 for the CAN entry; the main node stays 73 from the base constructor.
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("CO2 Module S", 74) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }

        /// <summary>
        /// Adds fan and pump levels, the minimum actuating variable and the raw sensor value, then
        /// channel 1 in percent, e.g. a raw 215 shows as "21.5%".
        /// </summary>
        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            base.GetAdditionalInformations(ref report);

            // One try covers all four reads, so a failure keeps the lines already appended and
            // drops the rest.
            try
            {
                byte[] packetNumber = { 0 };
                report.Append("\r\n");
                Byte fanLevel = m_io.ReadByte(m_CanNodes[0].Number, 24, 176, 35, packetNumber, 500, 1, -1);
                report.Append(string.Format(CultureInfo.InvariantCulture, "Fan Level:\t\t{0}\r\n", fanLevel));
                Byte pumpLevel = m_io.ReadByte(m_CanNodes[0].Number, 24, 176, 36, packetNumber, 500, 1, -1);
                report.Append(string.Format(CultureInfo.InvariantCulture, "Pump Level:\t\t{0}\r\n", pumpLevel));
                report.Append("\r\n");
                Int16 actVar = m_io.ReadShort(m_CanNodes[0].Number, 24, 176, 37, packetNumber, 500, 1, -1);
                report.Append(string.Format(CultureInfo.InvariantCulture, "Min.Actuating Var.:\t{0}\r\n", actVar));
                UInt16 rawValue = m_io.ReadUShort(m_CanNodes[0].Number, 24, 176, 39, packetNumber, 500, 1, -1);
                // Only printed as four hex digits, never scaled.
                report.Append(string.Format(CultureInfo.InvariantCulture, "Sensor Raw Value:\t0x{0:X4}\r\n", rawValue));
            }
            catch (Exception) { }

            GetChannelInfo(m_CanNodes[0].Number, 1, "%", ref report);
        }
    }

    class ReportPeconO2Module : ReportPeconBase
    {
        public ReportPeconO2Module()
        {
        }

        protected override void InitTables()
        {
            // Node 75 for the CAN entry; the main node stays 73 from the base constructor.
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("O2 Module S", 75) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            base.GetAdditionalInformations(ref report);

            try
            {
                byte[] packetNumber = { 0 };
                report.Append("\r\n");
                Int16 actVar = m_io.ReadShort(m_CanNodes[0].Number, 24, 176, 37, packetNumber, 500, 1, -1);
                report.Append(string.Format(CultureInfo.InvariantCulture, "Min.Actuating Var.:\t{0}\r\n", actVar));
                // actVar is reused for the second reading; both values are printed unscaled.
                actVar = m_io.ReadShort(m_CanNodes[0].Number, 24, 176, 96, packetNumber, 500, 1, -1);
                report.Append(string.Format(CultureInfo.InvariantCulture, "Sensor Heat. Voltage:\t{0}\r\n", actVar));
            }
            catch (Exception) { }

            GetChannelInfo(m_CanNodes[0].Number, 1, "%", ref report);
        }
    }

    class ReportPeconAirHeaterModule : ReportPeconBase
    {
        public ReportPeconAirHeaterModule()
        {
        }

        protected override void InitTables()
        {
            // Node 76 for the CAN entry; the main node stays 73 from the base constructor.
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("Heating Module S", 76) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            base.GetAdditionalInformations(ref report);

            // The blank line comes before the try, so it appears even when the fan read fails.
            report.Append("\r\n");
            try
            {
                byte[] packetNumber = { 0 };
                Byte fanLevel = m_io.ReadByte(m_CanNodes[0].Number, 24, 176, 35, packetNumber, 500, 1, -1);
                report.Append(string.Format(CultureInfo.InvariantCulture, "Fan Level:\t\t{0}\r\n", fanLevel));
            }
            catch (Exception) { }

            GetChannelInfo(m_CanNodes[0].Number, 1, "°C", ref report);
        }
    }

    class ReportPeconTempSwitchModule : ReportPeconBase
    {
        public ReportPeconTempSwitchModule()
        {
            // Main node 78, the same number as its CAN node entry.
            m_mainNode = 78;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ReportBase.ListEntry[] { new ReportBase.ListEntry("Thermostat Switch", 78) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }

        /// <summary>
        /// Appends the active thermostat number, then channels 1 and 2 in °C.
        /// </summary>
        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            base.GetAdditionalInformations(ref report);

            try
            {
                byte[] packetNumber = { 0 };
                report.Append("\r\n");
                Byte activeThermostat = m_io.ReadByte(m_CanNodes[0].Number, 24, 176, 40, packetNumber, 500, 1, -1);
                report.Append(string.Format(CultureInfo.InvariantCulture, "Active Thermostat:\t{0}\r\n", activeThermostat));
            }
            catch (Exception) { }

            GetChannelInfo(m_CanNodes[0].Number, 1, "°C", ref report);
            GetChannelInfo(m_CanNodes[0].Number, 2, "°C", ref report);
        }
    }
}
