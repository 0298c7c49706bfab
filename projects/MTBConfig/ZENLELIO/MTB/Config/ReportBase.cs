/*
 * Produces a plain-text status report for one device described by an XML node, with subclasses
 * supplying the component lists and the protocol reads. GetReport fixes the sequence: InitTables
 * fills the lists, then the simulation check, the connection and the communication check each may
 * end the report early with what was written so far. After that each filled list is printed as a
 * fixed-width table whose rows come from overridable per-entry queries, followed by extra lines
 * and a port release. The port and process id from ConnectFunction are kept in fields for the
 * subclasses' IO objects.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
    public class ReportBase : IReport
    {
        /// <summary>
        /// Pairs the label shown in the first report column with the number passed to the per-entry
        /// query; neither can change after construction.
        /// </summary>
        protected class ListEntry
        {
            private string m_name;
            private short m_number;

            public ListEntry(string name, short number)
            {
                m_name = name;
                m_number = number;
            }

            public string Name { get { return m_name; } }
            public short Number { get { return m_number; } }
        };

        /// <summary>
        /// Port handed out by MTBConfigCanServerCache in ConnectFunction and returned to it in
        /// DisConnect or after a failed communication check.
        /// </summary>
        protected  IPort    m_port;
        protected short     m_procID;

        //--------------
        protected ListEntry[] m_CanNodes;
        protected ListEntry[] m_Changers;
        protected ListEntry[] m_Klappen;
        protected ListEntry[] m_Motors;
        protected ListEntry[] m_Servos;
        protected ListEntry[] m_Axes;
        //--------------

        public ReportBase()
        {
            // All six tables start null; a subclass fills the ones its device has in InitTables,
            // and GetReport prints a section only for a non-null table (and, except for CAN nodes,
            // a non-empty one).
            m_CanNodes = null;
            m_Changers = null;
            m_Klappen = null;
            m_Motors = null;
            m_Servos = null;
            m_Axes = null;
        }

        /// <summary>
        /// Called at the start of every GetReport, so tables are rebuilt for each report; the
        /// default leaves them all null, giving a report without any tables.
        /// </summary>
        protected virtual void InitTables() { }

        /// <summary>
        /// Returns false to end the report after noting the simulation; the text from GetInnerText
        /// must equal "true" exactly (case-sensitive ==) to count as simulated.
        /// </summary>
        protected virtual bool CheckSimulation(XmlNode deviceNode, ref StringBuilder report)
        {
            if (MTBConfigUtil.GetInnerText(deviceNode["SimulationMode"]) == "true")
            {
                report.Append("Device is simulated!\r\n");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Default connection uses the string format filter and termination character 0; an
        /// override can call ConnectFunction with other framing values.
        /// </summary>
        protected virtual bool Connect(XmlNode deviceNode, ref StringBuilder report)
        {
            return ConnectFunction(deviceNode, ref report, CZCom_FormatFilter.CZCom_FormatFilter_String, 0);
        }

        /// <summary>
        /// Reads the port settings from the device node's attributes, writes them to the report and
        /// asks a server cache for the port. Any exception lands in the catch and is reported only
        /// as "-&gt;No communication!". That includes a missing attribute (null Attributes entry),
        /// a non-numeric PortNo or serial PortBaudAddr (FormatException from Int32.Parse), or a
        /// failure in GetPort itself.
        /// </summary>
        protected bool ConnectFunction(XmlNode deviceNode, ref StringBuilder report, CZCom_FormatFilter FormatFilter, sbyte TerminationChar)
        {
            report.Append("Connection: ");
            
            MTBConfigCanServerCache cache = new MTBConfigCanServerCache();
            
            try
            {
                string portType = MTBConfigUtil.GetInnerText(deviceNode.Attributes["PortType"]);
                CZCom_PortType type = MTBConfigUtil.GetPortType(portType);
                int portNo = Int32.Parse(deviceNode.Attributes["PortNo"].InnerText, CultureInfo.InvariantCulture);
                object baudrate;
                bool useRts = false;
                string rs232Settings = string.Empty;
                // Only serial ports parse PortBaudAddr as a numeric baud rate and read RTSCTS and
                // RS232Settings; RTSCTS must be present there, since its InnerText is read
                // directly.
                if (type == CZCom_PortType.CZCom_PortType_RS232)
                {
                    baudrate = Int32.Parse(deviceNode.Attributes["PortBaudAddr"].InnerText, CultureInfo.InvariantCulture);
                    useRts = deviceNode.Attributes["RTSCTS"].InnerText == "true";
                    rs232Settings = MTBConfigUtil.GetInnerText(deviceNode.Attributes["RS232Settings"]);
                }
                else
                {
                    // For other port types the same attribute holds an address and is passed on
                    // unparsed, so baudrate is typed object to carry either form.
                    baudrate = deviceNode.Attributes["PortBaudAddr"].InnerText;
                }
                // The settings line is written before GetPort, so a failing GetPort still leaves
                // the attempted settings in the report; for a non-serial port it ends with
                // "RTS/CTS: False, RS232Settings: ".
                report.Append(portType);
                report.Append(", PortNumber: ");
                report.Append(portNo);
                report.Append(", Address/Baudrate: ");
                report.Append(baudrate);
                report.Append(", RTS/CTS: ");
                report.Append(useRts);
                report.Append(", RS232Settings: ");
                report.Append(rs232Settings);
                report.Append("\r\n");

                // m_procID is set through the out parameter together with the port; the subclasses
                // pass both to their IO object in CheckCommunication.
                m_port = cache.GetPort(type, portNo, baudrate, useRts, out m_procID, rs232Settings, FormatFilter, TerminationChar);	// Comserver!
            }
            catch (Exception)
            {
                if (m_port != null)
                {
                    cache.ReleasePort(m_port);
                }
                report.Append("->No communication!\r\n");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Releases the port through a new cache object, as ConnectFunction obtained it; GetReport
        /// calls this only after all sections, so each early exit relies on the failing step to
        /// release instead.
        /// </summary>
        protected virtual bool DisConnect(XmlNode deviceNode, ref StringBuilder report)
        {
            if (m_port != null)
            {
                MTBConfigCanServerCache cache = new MTBConfigCanServerCache();
                cache.ReleasePort(m_port);
            }
            return true;
        }

        // check communication via can
        protected virtual bool CheckCommunication(XmlNode deviceNode, ref StringBuilder report)
        {
            return true;
        }

        /// <summary>
        /// The base query methods set every out parameter to an empty string and return false,
        /// which makes GetReport skip the row. Overrides call them first so all outs are assigned
        /// even when their own reads throw.
        /// </summary>
        protected virtual bool GetVersionInfo(short node, out string ApplName, out string ApplVersion, out string ApplDate,
                                            out string BiosName, out string BiosVersion, out string BiosDate)
        {
            ApplName = "";
            ApplVersion = "";
            ApplDate = "";
            BiosName = "";
            BiosVersion = "";
            BiosDate = "";
            return false;
        }

        // Changer
        protected virtual bool GetChangerInfo(short component, out string motorization, out string positions)
        {
            motorization = "";
            positions = "";
            return false;
        }

        // Klappen
        protected virtual bool GetKlappenInfo(short component, out string motorization, out string positions)
        {
            motorization = "";
            positions = "";
            return false;
        }

        // Motors
        protected virtual bool GetMotorInfo( short component, out string motorization, out string positions)
        {
            motorization = "";
            positions = "";
            return false;
        }

        // Servos
        protected virtual bool GetServoInfo(short component, out string motorization, out string positions, 
                                                          out string typDeviation, out string maxDeviation)
        {
            motorization = "";
            positions = "";
            typDeviation = "";
            maxDeviation = "";
            return false;
        }

        // Axes
        protected virtual bool GetAxisInfo(short component, out string motorization, out string typDeviation, out string maxDeviation)
        {
            motorization = "";
            typDeviation = "";
            maxDeviation = "";
            return false;
        }

        /// <summary>
        /// Hook for extra lines written after the tables and before the port release; the default
        /// adds nothing.
        /// </summary>
        protected virtual void GetAdditionalInformations(ref StringBuilder report) { }
       
        /// <summary>
        /// Public entry point through IReport. A false from the simulation, connection or
        /// communication step returns the text so far at once, skipping the tables, the extras and
        /// DisConnect.
        /// </summary>
        public string GetReport(XmlNode deviceNode)
        {
            StringBuilder report = new StringBuilder("");

            InitTables();

            if (!CheckSimulation(deviceNode, ref report))
                return report.ToString();

            if (!Connect(deviceNode, ref report))
                return report.ToString();

            if (!CheckCommunication(deviceNode, ref report))
                return report.ToString();

            // CAN Nodes
            if (m_CanNodes != null)
            {
                // The node table is printed whenever m_CanNodes is non-null, even with no entries,
                // whereas the other sections also need at least one entry.
                report.Append("-------------------------------------------------------------------------------------------------------\r\n");
                report.Append("|                   |               F i r m w a r e          |                   B I O S              |\r\n");
                report.Append("|Node               |        Name         |Version|   Date   |        Name         |Version|   Date   |\r\n");
                report.Append("|-----------------------------------------------------------------------------------------------------|\r\n");

                foreach (ListEntry entry in m_CanNodes)
                {
                    string ApplName, ApplVersion, ApplDate, BiosName, BiosVersion, BiosDate;
                    // Only nodes whose version query returns true get a row; a failing node
                    // produces no line and no error text.
                    if (GetVersionInfo(entry.Number, out ApplName, out ApplVersion, out ApplDate, out BiosName, out BiosVersion, out BiosDate))
                    {
                        // Negative widths left-align and pad, e.g. "Focus" is followed by 14
                        // spaces in the 19-wide node column; longer values are not cut and push
                        // the rest of that row out of line.
                        string st = string.Format(System.Globalization.CultureInfo.InvariantCulture, "|{0,-19}| {1,-20}| {2,-6}|{3,-10}| {4,-20}| {5,-6}|{6,-10}|\r\n",
                                               entry.Name, ApplName, ApplVersion, ApplDate, BiosName, BiosVersion, BiosDate);
                        report.Append(st);
                    }
                }
                report.Append("-------------------------------------------------------------------------------------------------------\r\n\r\n");
            }

            // Changers
            if (m_Changers != null && m_Changers.GetLength(0) > 0)
            {
                // Changer, klappen and motor sections share one layout and differ only in heading
                // and in the query called for each entry.
                report.Append("-----------------------------------------------\r\n");
                report.Append("|Changer               |Motorization|Positions|\r\n");
                report.Append("|---------------------------------------------|\r\n");
                foreach (ListEntry entry in m_Changers)
                {
                    string motorization, positions;
                    if (GetChangerInfo(entry.Number, out motorization, out positions))
                    {
                        string st = string.Format(System.Globalization.CultureInfo.InvariantCulture, "|{0,-22}| {1,-11}| {2,-8}|\r\n", entry.Name, motorization, positions);
                        report.Append(st);
                    }
                }
                report.Append("-----------------------------------------------\r\n\r\n");
            }

            // Klappen
            if (m_Klappen != null && m_Klappen.GetLength(0) > 0)
            {
                report.Append("-----------------------------------------------\r\n");
                report.Append("|Klappen               |Motorization|Positions|\r\n");
                report.Append("|---------------------------------------------|\r\n");
                foreach (ListEntry entry in m_Klappen)
                {
                    string motorization, positions;
                    if (GetKlappenInfo(entry.Number, out motorization, out positions))
                    {
                        string st = string.Format(System.Globalization.CultureInfo.InvariantCulture, "|{0,-22}| {1,-11}| {2,-8}|\r\n", entry.Name, motorization, positions);
                        report.Append(st);
                    }
                }
                report.Append("-----------------------------------------------\r\n\r\n");
            }

            // Motors
            if (m_Motors != null && m_Motors.GetLength(0) > 0)
            {
                report.Append("-----------------------------------------------\r\n");
                report.Append("|Motors                |Motorization|Positions|\r\n");
                report.Append("|---------------------------------------------|\r\n");
                foreach (ListEntry entry in m_Motors)
                {
                    string motorization, positions;
                    if (GetMotorInfo(entry.Number, out motorization, out positions))
                    {
                        string st = string.Format(System.Globalization.CultureInfo.InvariantCulture, "|{0,-22}| {1,-11}| {2,-8}|\r\n", entry.Name, motorization, positions);
                        report.Append(st);
                    }
                }
                report.Append("-----------------------------------------------\r\n\r\n");
            }

            // Servos
            if (m_Servos != null && m_Servos.GetLength(0) > 0)
            {
                report.Append("-------------------------------------------------------------------------\r\n");
                report.Append("|Servos                |Motorization|Positions|TypDeviation|MaxDeviation|\r\n");
                report.Append("|-----------------------------------------------------------------------|\r\n");
                foreach (ListEntry entry in m_Servos)
                {
                    string motorization, positions, typDeviation, maxDeviation;
                    if (GetServoInfo(entry.Number, out motorization, out positions, out typDeviation, out maxDeviation))
                    {
                        string st = string.Format(System.Globalization.CultureInfo.InvariantCulture, "|{0,-22}| {1,-11}| {2,-8}| {3,-11}| {4,-11}|\r\n",
                                               entry.Name, motorization, positions, typDeviation, maxDeviation);
                        report.Append(st);
                    }
                }
                report.Append("-------------------------------------------------------------------------\r\n\r\n");
            }

            // Axes
            if (m_Axes != null && m_Axes.GetLength(0) > 0)
            {
                report.Append("---------------------------------------------------------------\r\n");
                report.Append("|Axes                  |Motorization|TypDeviation|MaxDeviation|\r\n");
                report.Append("|-------------------------------------------------------------|\r\n");
                foreach (ListEntry entry in m_Axes)
                {
                    string motorization, typDeviation, maxDeviation;
                    if (GetAxisInfo(entry.Number, out motorization, out typDeviation, out maxDeviation))
                    {
                        string st = string.Format(System.Globalization.CultureInfo.InvariantCulture, "|{0,-22}| {1,-11}| {2,-11}| {3,-11}|\r\n",
                                               entry.Name, motorization, typDeviation, maxDeviation);
                        report.Append(st);
                    }
                }
                report.Append("---------------------------------------------------------------\r\n\r\n");
            }

            // Extras
            GetAdditionalInformations(ref report);

            // Release comes after the extras so GetAdditionalInformations can still read from the
            // device; the return value is ignored.
            DisConnect(deviceNode, ref report);
            
            return report.ToString();
        }
    }
}
