/*
 * Builds the hardware report for an MDS controller on an RS232 port, plus up to two AOTF units
 * described in the configuration XML. Connect reads the port settings and either opens the given
 * port or tries each port from MTBConfigIOMDS.GetMDSPorts in order until one answers with an MDS
 * menu; it then loads the AOTF1 and AOTF2 component nodes. The menu check parses the firmware
 * name, version, date and serial-number support into fields that GetAdditionalInformations prints
 * later, so that check must run before the report is written. DisConnect releases the cached port.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Xml;

namespace ZENLELIO.MTB.Config
{
    class ReportMDS : ReportBase
    {
        /// <summary>
        /// True when PortNo is 0; Connect then searches for the port itself, and the menu check
        /// already runs during that search.
        /// </summary>
        private bool AutomaticDetection = true;
        /// <summary>
        /// Created on the same port as m_port and cleared together with it; both must be set before
        /// the communication check goes on.
        /// </summary>
        private MTBConfigIOMDS m_io = null;
        private BelbeNia.CZCom_FormatFilter FormatFilter = BelbeNia.CZCom_FormatFilter.CZCom_FormatFilter_String;
        private BelbeNia.CZCom_PortType portType = BelbeNia.CZCom_PortType.CZCom_PortType_RS232;

        private int[] MDSPorts;
        private int portNr;
        private sbyte TerminationChar;
        private object addrBaudr;
        private bool bHandshake;
        private string RS232Settings;

        private string ApplicationName;
        private string ApplicationVersionString;
        private string ApplicationDateString;
        /// <summary>
        /// Set only when the menu text contains "Q --&gt;"; it decides whether the report asks the
        /// controller for a serial number.
        /// </summary>
        private bool suportsSerialNumber;


        /// <summary>
        /// Stays null when the configuration has no component with that name, and the report then
        /// skips that AOTF table.
        /// </summary>
        private ReportAOTF AOTF1 = null;
        private ReportAOTF AOTF2 = null;



        protected override bool Connect(System.Xml.XmlNode deviceNode, ref StringBuilder report)
        {
            report.Append("Connection: ");

            MTBConfigCanServerCache portCache = new MTBConfigCanServerCache();

            try
            {
                string sPortType = MTBConfigUtil.GetInnerText(deviceNode.Attributes["PortType"]);

                portType = MTBConfigUtil.GetPortType(sPortType);
                // Parsed with the invariant culture; a missing attribute or a bad number throws
                // into the outer catch, which reports no communication.
                portNr = Int32.Parse(deviceNode.Attributes["PortNo"].InnerText, CultureInfo.InvariantCulture);

                AutomaticDetection = (portNr == 0);

                // Only RS232 is accepted; for any other port type the settings are written to the
                // report and the connection fails.
                if (portType == BelbeNia.CZCom_PortType.CZCom_PortType_RS232)
                {
                    // For RS232 the value is a baud-rate number, boxed in an object field that
                    // holds the raw text for other port types.
                    addrBaudr = Int32.Parse(deviceNode.Attributes["PortBaudAddr"].InnerText, CultureInfo.InvariantCulture);
                    // Handshake is on only for the exact lowercase text "true".
                    bHandshake = (deviceNode.Attributes["RTSCTS"].InnerText == "true") ? true : false;
                    RS232Settings = MTBConfigUtil.GetInnerText(deviceNode.Attributes["RS232Settings"]);

                }
                else
                {
                    addrBaudr = deviceNode.Attributes["PortBaudAddr"].InnerText;
                    bHandshake = false;
                    RS232Settings = string.Empty;
                    report.Append(", PortNumber: ");
                    report.Append((portNr));
                    report.Append((sPortType));
                    report.Append(", Address/Baudrate: ");
                    report.Append((addrBaudr));
                    report.Append(", RTS/CTS: ");
                    report.Append((bHandshake));
                    report.Append(", RS232Settings: ");
                    report.Append((RS232Settings));
                    report.Append("\r\n");
                    report.Append("Invalid PortType!");
                    report.Append("\r\n");
                    // wrong port type
                    return false;
                }

                report.Append("USB virtual COM");
                if (!AutomaticDetection)
                {
                    report.Append(", PortNumber: ");
                    report.Append((portNr));
                }
                report.Append(", Address/Baudrate: ");
                report.Append((addrBaudr));
                report.Append(", RTS/CTS: ");
                report.Append((bHandshake));
                report.Append(", RS232Settings: ");
                report.Append((RS232Settings));
                report.Append("\r\n");

                // only one port should be used for all bauderates
                if (AutomaticDetection)
                {
                    report.Append("Automatical Port Detection:  ");
                    MDSPorts = MTBConfigIOMDS.GetMDSPorts();
                    if (MDSPorts == null)
                    {
                        report.Append("no port available!");
                        report.Append("\r\n");
                        return false;
                    }

                    // The loop stops at the first port for which m_port is still set afterwards,
                    // which is the first port whose menu check passed.
                    for (int i = 0; i < MDSPorts.Length && m_port == null; i++)
                    {
                        portNr = MDSPorts[i];
                        try
                        {
                            m_port = portCache.GetPort(portType, portNr,
                                                    addrBaudr, bHandshake, out m_procID,
                                                    RS232Settings, FormatFilter, TerminationChar);

                            m_io = new MTBConfigIOMDS(m_port, m_procID);
                           // If it is not MDS, throw an Exception
                            if (!CheckCommunication())
                                throw new Exception();
                        }
                        catch (Exception )
                        {
                            // A rejected port is returned to the cache and both references are
                            // cleared, so the loop condition keeps the search going.
                            if (m_port != null)
                            {
                                portCache.ReleasePort(m_port);
                                m_port = null;
                                m_io = null;
                            }
                        }
                    }
                    if( m_port != null)
                    {
                        report.Append("COM");
                        // After a successful search, portNr still holds the last port tried, which
                        // is the one that answered.
                        report.Append(((int)portNr).ToString());
                        report.Append("\r\n");
                    }
                    else
                    {
                        report.Append("No communication!\r\n");
                        return false;
                    }
                }
                else
                {
                    // With a fixed port number no menu check runs here; the CheckCommunication
                    // override runs it later.
                    m_port = portCache.GetPort(portType, portNr,
                                                      addrBaudr, bHandshake, out m_procID,
                                                      RS232Settings, FormatFilter, TerminationChar);

                    m_io = new MTBConfigIOMDS(m_port, m_procID);
                }
            }
            catch (Exception )
            {
                if (m_port != null)
                {
                    portCache.ReleasePort(m_port);
                }
                report.Append("->No communication!\r\n");
                return false;
            }

            try
            {
                XmlNode dmdNode = deviceNode["Components"];
                XmlNode AOTFNode;

                // Components are found by their Name attribute; a missing node leaves the matching
                // AOTF field null.
                AOTFNode = deviceNode.SelectSingleNode(@"Components/Component[@Name='AOTF1']");
                if (AOTFNode != null)
                {
                    this.AOTF1 = new ReportAOTF();
                    this.AOTF1.InitFromXml( AOTFNode );
                }

                AOTFNode = deviceNode.SelectSingleNode(@"Components/Component[@Name='AOTF2']");
                if (AOTFNode != null)
                {
                    this.AOTF2 = new ReportAOTF();
                    this.AOTF2.InitFromXml( AOTFNode );
                }
            }
            catch (Exception ex)
            {
                // A malformed AOTF section is reported, but the connection still counts as made
                // and the method returns true.
                report.Append("->Configuration node corrupted !\r\n");
            }
            return true;
        }

        protected override bool CheckCommunication(System.Xml.XmlNode deviceNode, ref StringBuilder report)
        {
            // Fails without touching the port when Connect did not open it.
            if (m_port == null || m_io == null)
                return false;

            // Automatic detection has already passed the menu check during the port search, so the
            // check is not repeated here.
            if (AutomaticDetection)
                return true;

            if (!CheckCommunication())
            {
                report.Append("->No cnnection!\r\n");
            }

            return true;
        }

        /// <summary>
        /// Sends an empty command and accepts the reply when it parses as an MDS menu. One failed
        /// parse gets a single retry, and the firmware fields keep the result of the last attempt.
        /// </summary>
        private bool CheckCommunication()
        {
            string response;
            m_io.SendRead("", out response);
            if (!CheckMenueString(response))
            {
                // try a second time
                m_io.SendRead("", out response);
            }

            return CheckMenueString(response);
        }

        /// <summary>
        /// Clears the I/O wrapper and releases the cached port; when no port is open it only
        /// returns true.
        /// </summary>
        protected override bool DisConnect(System.Xml.XmlNode deviceNode, ref StringBuilder report)
        {
            if (m_port != null)
            {
                m_io = null;
                MTBConfigCanServerCache portCache = new MTBConfigCanServerCache();
                portCache.ReleasePort(m_port);
                m_port = null;
            }
            return true;
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            base.GetAdditionalInformations(ref report);
            report.Append("\r\nFirmware   Name: ");
            // The values come from the last menu parse; a null field appends nothing.
            report.Append(this.ApplicationName);
            report.Append("   Version: ");
            report.Append(this.ApplicationVersionString);
            report.Append("   Date: ");
            report.Append(this.ApplicationDateString);

            report.Append("    |    ");

            if (this.suportsSerialNumber)
            {
                // An empty result covers both a failed send and an empty reply.
                string sNumber = GetSerialNumber();
                if (string.IsNullOrEmpty(sNumber))
                {
                    report.Append("Failed to read Serial Number!");
                }
                else
                {
                    report.Append("Serial Number:   ");
                    report.Append(sNumber);
                }
            }
            else
            {
                report.Append("Serial Number not supported!");
            }

            report.Append("\r\n\r\n");

            // The AOTF tables are queried over the same MDS connection through m_io.
            if (this.AOTF1 != null)
                this.AOTF1.GetReport(this.m_io, ref report);

            if (this.AOTF2 != null)
                this.AOTF2.GetReport(this.m_io, ref report);

        }

        /// <summary>
        /// Parses the menu text the controller sends for an empty command. All result fields are
        /// cleared first, so a failed parse never keeps values from an earlier reply. Parsing
        /// starts at the first "MDS" and splits on single spaces. The first token becomes the name,
        /// the first token starting with "V" whose remainder is a decimal becomes the version, and
        /// after that the first dd/MM/yy token becomes the date. For example, "MDS V2.1
        /// &lt;date&gt; ... Q --&gt;" gives name "MDS", version "2.1" and serial support.
        /// </summary>
        private bool CheckMenueString(string response)
        {
            this.ApplicationName = null;
            this.ApplicationVersionString = null;
            this.ApplicationDateString = null;
            this.suportsSerialNumber = false;

            if (string.IsNullOrEmpty(response))
                return false;

            int pos = response.IndexOf("MDS");
            if (pos < 0)
                return false;

            string sSub = response.Substring(pos);
            float fVersion = 0f;
            DateTime dateTime;

            char[] space = { ' ' };
            string[] infoArray = sSub.Split(space);
            if (infoArray.Length >= 1)
                this.ApplicationName = infoArray[0];
            if (infoArray.Length > 1)
            {
                for (int i = 1; i < infoArray.Length; ++i)
                {
                    // A "V" token whose remainder is not a plain decimal, such as "V2.1a", resets
                    // the version to null, so a later "V" token can still be taken.
                    if (this.ApplicationVersionString == null && infoArray[i].StartsWith("V"))
                    {
                        this.ApplicationVersionString = infoArray[i].Substring(1);
                        if (!float.TryParse(this.ApplicationVersionString, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out fVersion))
                            this.ApplicationVersionString = null;
                    }
                    // Dates are searched only after a version has been found, and the first match
                    // ends the loop.
                    if (this.ApplicationVersionString != null
                        && DateTime.TryParseExact(infoArray[i], "dd/MM/yy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.NoCurrentDateDefault, out dateTime))
                    {
                        this.ApplicationDateString = infoArray[i];
                        break;
                    }

                }
            }

            // Name and version are required; a missing date still passes and leaves
            // ApplicationDateString null.
            if (this.ApplicationName != null && this.ApplicationVersionString != null)
            {
                // Because sSub starts with "MDS", the marker can never sit at index 0, so this
                // test acts as a plain contains check.
                if (sSub.IndexOf("Q -->") > 0)
                    this.suportsSerialNumber = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends "q" and returns the reply with any leading "Q" and trailing line feeds removed;
        /// for example, "QAB12\n" becomes "AB12". A failed send returns an empty string.
        /// </summary>
        private string GetSerialNumber()
        {
            string response;
            if (!m_io.SendRead("q", out response))
                return string.Empty;

            if (response.StartsWith("Q"))
                response = response.Substring(1);

            // Only '\n' is trimmed, so a trailing '\r' stays in the result.
            response = response.TrimEnd(new char[] { '\n' });
            return response;
        }


    }

    /// <summary>
    /// Holds one AOTF component's configured laser lines and filter channels and prints them as two
    /// text tables, querying the controller about each channel first.
    /// </summary>
    internal class ReportAOTF
    {
        string m_Name;
        System.Collections.SortedList LaserLines;
        System.Collections.SortedList Channels;

        /// <summary>
        /// Laser lines are keyed 1..n in document order and are added even when their own parse
        /// fails, keeping default values. Filter channels are keyed by MDSChannelId and are added
        /// only when valid. A duplicate id makes SortedList.Add throw, which ends the load with
        /// false but keeps the entries already added. Channels is never left null, so GetReport can
        /// always iterate it.
        /// </summary>
        public bool InitFromXml(XmlNode node)
        {
            try
            {
                LaserLines = new System.Collections.SortedList();

                m_Name = node.Attributes["Name"].InnerXml;

                // Laserlines
                XmlNodeList LaserLineNodes = node["LaserLines"].SelectNodes("LaserLine");
                int i = 0;
                foreach (XmlNode LaserLineNode in LaserLineNodes)
                {
                    i++;
                    this.LaserLines.Add(i, new LaserLineEntry(i));
                    ((LaserLineEntry)this.LaserLines[i]).InitFromXml(LaserLineNode);
                }

                Channels = new System.Collections.SortedList();

                // FilterChannels
                XmlNodeList ChannelNodes = node["FilterChannels"].SelectNodes("FilterChannel");
                foreach (XmlNode ChannelNode in ChannelNodes)
                {
                    ChannelEntry Channel = new ChannelEntry();
                    if( Channel.InitFromXml(ChannelNode) )
                        Channels.Add(Channel.MDSChannelId, Channel);
                }
            }
            catch (Exception ex)
            {
                if (Channels == null)
                    Channels = new System.Collections.SortedList();
                return false;
            }

            return true;
        }


        public void GetReport(MTBConfigIOMDS io, ref StringBuilder report)
        {
            report.Append(m_Name);
            report.Append("\r\n");
            report.Append("------------------------------------------\r\n");
            report.Append("|Channels  |min. Frequency|max. Frequency|\r\n");
            report.Append("|----------------------------------------|\r\n");
            // Channels come out in ascending MDSChannelId order because a SortedList orders its
            // entries by key.
            for (int i = 0; i < this.Channels.Count; i++)
            {
                ChannelEntry Channel = (ChannelEntry)this.Channels.GetByIndex(i);

                // Builds the query for one channel; for example, id 3 gives "L3\n\r".
                string com = string.Format(System.Globalization.CultureInfo.InvariantCulture, "L{0:D}\n\r", Channel.MDSChannelId);

                // info for the data acquisition
                string response;

                int channelId;
                double minFrequency;
                double maxFrequency;
                bool isUsed;

                // A row is written only when the send succeeds, the reply parses and it names the
                // same channel; any other channel is left out without a message. The row shows the
                // configured frequencies from the XML, not the values in the reply.
                if (io.SendRead(com, out response, 200)
                    && MTBConfigIOMDS.ParseChannelResponse(response, out channelId, out minFrequency, out maxFrequency, out isUsed)
                    && channelId == Channel.MDSChannelId)
                {
                    string data = string.Format(System.Globalization.CultureInfo.InvariantCulture, "|{0,-10}| {1,-13}| {2,-13}|\r\n",
                    Channel.MDSChannelId.ToString(), Channel.MinFrequency.ToString(), Channel.MaxFrequency.ToString());
                    report.Append(data);
                }

            }
            report.Append("------------------------------------------\r\n");
            report.Append("\r\n");

            report.Append("------------------------------------------------\r\n");
            report.Append("|Laserlines| Wavelength | Frequency |max. Power|\r\n");
            report.Append("|----------------------------------------------|\r\n");
            // Laser lines are printed from the configuration alone, with no device query, in the
            // 1..n order in which they were loaded.
            for (int i = 0; i < this.LaserLines.Count; i++)
            {
                LaserLineEntry LaserLine = (LaserLineEntry)this.LaserLines.GetByIndex(i);

                string LaserLineValues = string.Format(System.Globalization.CultureInfo.InvariantCulture, "|{0,-10}| {1,-11}| {2,-10}| {3,-9}|\r\n",
                    LaserLine.Number.ToString(), LaserLine.Wavelength.ToString(), LaserLine.Frequency.ToString(), LaserLine.MaxPower.ToString());
                report.Append(LaserLineValues);
            }
            report.Append("------------------------------------------------\r\n");
            report.Append("\r\n");
        }

        protected class LaserLineEntry
        {
            private int m_Number;
            private int m_Wavelength;
            private double m_Frequency;
            private double m_MaxPower;
            private bool m_Valid;

            public LaserLineEntry(int number)
            {
                m_Number = number;
                m_Valid = false;
            }

            /// <summary>
            /// Reads Wavelength as an integer and AOTFFrequency and MaxPower as decimals, all with
            /// the invariant culture. A missing attribute or a bad number returns false and keeps
            /// any fields already parsed.
            /// </summary>
            public bool InitFromXml(XmlNode node)
            {
                try
                {
                    string sValues;
                    sValues = node.Attributes["Wavelength"].InnerXml;
                    this.m_Wavelength = int.Parse(sValues, System.Globalization.CultureInfo.InvariantCulture);
                    sValues = node.Attributes["AOTFFrequency"].InnerXml;
                    this.m_Frequency = double.Parse(sValues, System.Globalization.CultureInfo.InvariantCulture);
                    sValues = node.Attributes["MaxPower"].InnerXml;
                    this.m_MaxPower = double.Parse(sValues, System.Globalization.CultureInfo.InvariantCulture);
                    m_Valid = true;
                }
                catch (Exception ex)
                {
                    m_Valid = false;
                }

                return m_Valid;
            }

            public int Number { get { return m_Number; } }
            public int Wavelength { get { return this.m_Wavelength; } }
            public double Frequency { get { return m_Frequency; } }
            public double MaxPower { get { return m_MaxPower; } }
        }

        /// <summary>
        /// One configured filter channel; its MDSChannelId is both the sort key and the number sent
        /// in the L query.
        /// </summary>
        protected class ChannelEntry
        {
            private int m_MDSChannelId;
            private double m_MinFrequency;
            private double m_MaxFrequency;
            private bool m_Valid;

            public ChannelEntry()
            {
                m_MDSChannelId = 0;
                m_Valid = false;
            }

            /// <summary>
            /// Reads MDSChannelId, AOTFFrequencyMin and AOTFFrequencyMax from child elements rather
            /// than attributes, using the invariant culture. A missing element or a bad number
            /// returns false, and the caller then skips the channel.
            /// </summary>
            public bool InitFromXml(XmlNode node)
            {
                try
                {
                    XmlNode subNode;
                    subNode = node["MDSChannelId"];
                    m_MDSChannelId = int.Parse(subNode.InnerXml, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture);
                    subNode = node["AOTFFrequencyMin"];
                    m_MinFrequency = double.Parse(subNode.InnerXml, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                    subNode = node["AOTFFrequencyMax"];
                    m_MaxFrequency = double.Parse(subNode.InnerXml, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                    m_Valid = true;
                }
                catch (Exception ex)
                {
                    m_Valid = false;
                }

                return m_Valid;
            }

            public int MDSChannelId { get { return m_MDSChannelId; } }
            public double MinFrequency { get { return m_MinFrequency; } }
            public double MaxFrequency { get { return m_MaxFrequency; } }
        }
    }
}
