/*
 * Finds a serial device on one of the port numbers listed by MTBConfigIOMDS.GetMDSPorts and
 * returns a name for it. A first pass probes RS232 connections whose port number is on the list
 * and marks each listed port it tries. A connection with port number 0 is not probed but
 * remembered. After the first pass, every listed port not yet tried is opened and probed, and a
 * hit is recorded on that remembered connection. ScanPort chooses the probe by device ID: a
 * version banner query for MDS or Dirac, and three channel queries for AOTF1 or AOTF2. Both probes
 * switch the port's termination character for their exchange and set the previous one back
 * afterwards.
 */
using System;
using BelbeNia;
using System.Windows.Forms;
using System.Globalization;
using System.Collections.ObjectModel;


namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Configure Scanner for MDS XML device
    /// </summary>
    internal class AutoConfig_MDSDevice : AutoConfig_Base
    {
        /// <summary>
        /// Scan connection
        /// </summary>
        /// <param name="connections">Connections</param>
        /// <param name="connectionUsed">Connection used</param>
        /// <param name="parameters">'Device ID'</param>
        /// <returns>Test result</returns>
        public override string Scan(Collection<AutoConfigConnection> connections, ref int connectionUsed, string[] parameters)
        {
            // Only port numbers on this list are ever probed; an empty or missing list ends the
            // scan at once.
            int[] deviceMDSPorts = MTBConfigIOMDS.GetMDSPorts();
            if ((deviceMDSPorts == null) || (deviceMDSPorts.Length == 0))
            {
                return null;
            }
            // There is one flag per listed port. The first pass sets a flag when it probes that
            // port, and the second pass skips flagged ports.
            bool[] deviceMDSPortsUsed = new bool[deviceMDSPorts.Length];
            int autoDetectConnectionIndex;
            MTBConfigCanServerCache serverCache;

            for (int i = 0; i < deviceMDSPorts.Length; i++)
            {
                deviceMDSPortsUsed[i] = false;
            }
            // -1 means no connection has port number 0. If several have it, the last one seen
            // wins.
            autoDetectConnectionIndex = -1;

            serverCache = new MTBConfigCanServerCache();
            for (int i = 0; i < connections.Count; i++)
            {
                AutoConfigConnection conn = connections[i];
                IPort port = null;
                short procId = 0;

                if (!conn.IsConnected)
                {
                    // Only RS232 connections can carry this device; others are skipped.
                    if (conn.PortType != CZCom_PortType.CZCom_PortType_RS232)
                    {
                        continue;
                    }
                    // Port number 0 is not opened here; it only enables the second pass over the
                    // listed ports.
                    if (conn.PortNr == 0)
                    {
                        autoDetectConnectionIndex = i;
                        continue;
                    }
                    try
                    {
                        // The port always opens at 19200 with 8,n,1 and string framing, whatever
                        // AddrBaudrate holds.
                        port = serverCache.GetPort(conn.PortType, conn.PortNr, 19200, false, out procId, "8,n,1", CZCom_FormatFilter.CZCom_FormatFilter_String, 0);
                    }
                    catch (Exception)
                    {
                        port = null;
                    }
                }
                else
                {
                    // For an open connection, the type and number are read from its port rather
                    // than from the connection's own fields.
                    if (conn.Port.PortType != CZCom_PortType.CZCom_PortType_RS232)
                    {
                        continue;
                    }
                    if (conn.Port.PortNumber == 0)
                    {
                        autoDetectConnectionIndex = i;
                        continue;
                    }
                    // An open port is reused only at 19200 or 9600 with string filtering and
                    // termination character 0. Otherwise port stays null and the open port is left
                    // untouched.
                    if ((conn.Port.Baudrate == 19200) || (conn.Port.Baudrate == 9600))
                    {
                        if ((conn.Port.FormatFilter == CZCom_FormatFilter.CZCom_FormatFilter_String) && (conn.Port.TerminationChar == 0))
                        {
                            port = connections[i].Port;
                            procId = connections[i].ProcID;
                        }
                    }
                }

                if (port != null)
                {
                    string configString = null;

                    // A port is probed only when its number is listed. For example, with the list
                    // {3, 5}, port 4 is never probed, configString stays null, and the port is
                    // released if it was opened here.
                    for (int d = 0; d < deviceMDSPorts.Length; d++)
                    {
                        if (port.PortNumber == deviceMDSPorts[d])
                        {
                            configString = ScanPort(port, procId, parameters);
                            // The listed port counts as tried even when the probe fails, so the
                            // second pass will not open it again.
                            deviceMDSPortsUsed[d] = true;
                            break;
                        }
                    }
                    if (configString != null)
                    {
                        if (!conn.IsConnected)
                        {
                            conn.IsConnected = true;
                            conn.Port = port;
                            conn.ProcID = procId;
                        }
                        connectionUsed = i;
                        return configString;
                    }
                    else
                    {
                        // Only ports opened in this pass are released; ports of existing
                        // connections stay with them.
                        if (!conn.IsConnected)
                        {
                            serverCache.ReleasePort(port);
                        }
                    }
                }
            }
            // The second pass runs only when some RS232 connection has port number 0.
            if (autoDetectConnectionIndex >= 0)
            {
                for (int d = 0; d < deviceMDSPorts.Length; d++)
                {
                    if (!deviceMDSPortsUsed[d])
                    {
                        IPort port = null;
                        short procId = 0;

                        try
                        {
                            // Each untried listed port is opened at 19200 with 8,n,1 and string
                            // framing, as in the first pass.
                            port = serverCache.GetPort(CZCom_PortType.CZCom_PortType_RS232, deviceMDSPorts[d], 19200, false, out procId, "8,n,1", CZCom_FormatFilter.CZCom_FormatFilter_String, 0);
                        }
                        catch (Exception)
                        {
                            port = null;
                        }

                        if (port != null)
                        {
                            string configString = ScanPort(port, procId, parameters);
                            if (configString != null)
                            {
                                // The hit is recorded on the port-0 connection, which takes the
                                // new port unless that connection is already open.
                                AutoConfigConnection conn = connections[autoDetectConnectionIndex];

                                if (!conn.IsConnected)
                                {
                                    conn.IsConnected = true;
                                    conn.Port = port;
                                    conn.ProcID = procId;
                                }
                                connectionUsed = autoDetectConnectionIndex;
                                return configString;
                            }
                            else
                            {
                                // A port that gives no answer is handed back before the next
                                // listed port is tried.
                                serverCache.ReleasePort(port);
                            }
                        }
                    }
                }
            }
            // Null when neither pass finds the device.
            return null;
        }


        /// <summary>Scan port for device</summary>
        /// <param name="port">Port</param>
        /// <param name="procId">Process ID</param>
        /// <param name="parameters">'Device class name'</param>
        /// <returns>Configuration string if found</returns>
        private static string ScanPort(IPort port, short procId, string[] parameters)
        {
            // With no device ID there is nothing to probe, so null is returned.
            if ((parameters == null) || (parameters[0] == null))
            {
                return null;
            }

            string deviceId = parameters[0];

            // MDS and Dirac return the application name found by the banner query rather than the
            // ID. AOTF1 needs channels 1 to 3 and AOTF2 needs channels 4 to 6 to all answer, and
            // then the ID itself is returned.
            switch (deviceId)
            {
                case "MDS":
                case "Dirac":
                    return CheckForApplicationVersion(port, procId);

                case "AOTF1":
                    for (int MDSChannelId = 1; MDSChannelId <= 3; MDSChannelId++)
                    {
                        if (!CheckForMDSChannel(port, procId, MDSChannelId))
                        {
                            return null;
                        }
                    }
                    return deviceId;

                case "AOTF2":
                    for (int MDSChannelId = 4; MDSChannelId <= 6; MDSChannelId++)
                    {
                        if (!CheckForMDSChannel(port, procId, MDSChannelId))
                        {
                            return null;
                        }
                    }
                    return deviceId;

                // Any other ID is never recognised.
                default:
                    break;
            }

            return null;
        }


        /// <summary>Configure tree node according to port</summary>
        /// <param name="n">Tree node</param>
        /// <param name="port">Port</param>
        /// <param name="procId">Process ID</param>
        public override void Configure(TreeNode n, IPort port, short procId)
        {
            ConfigureDevice(n, port);
        }

        /// <summary>Configure tree node (and all children) according to port</summary>
        /// <param name="n">Tree node</param>
        /// <param name="port">Port</param>
        /// <param name="procId">Process ID</param>
        public override void ConfigureWithChildren(TreeNode n, IPort port, short procId)
        {
            Configure(n, port, procId);
        }


        #region Helpers

        /// <summary>
        /// Strips every NUL, LF and CR character wherever it appears, so "\r\nMDS V3.1\0" becomes
        /// "MDS V3.1".
        /// </summary>
        private static string CleanResponse(string response)
        {
            string result = "";
            char[] chArray = response.ToCharArray();
            for (int i = 0; i < chArray.Length; i++)
            {
                if ((chArray[i] != '\0') && (chArray[i] != '\n') && (chArray[i] != '\r'))
                {
                    result += chArray[i].ToString();
                }
            }
            return result;
        }


        private static string CheckForApplicationVersion(IPort port, short procId)
        {
            string applicationName = null;
            // The port's termination character is saved here and set back before returning.
            sbyte term = port.TerminationChar;
            string response;
            bool found;
            float applicationVersion = 0;

            // The reply is read up to character 63, '?' in ASCII.
            port.TerminationChar = 63; // ?
            // Sends the line break up to twice, with a 5000 timeout each time, because a first
            // reply without a usable "MDS ... V<number>" banner gets one more try.
            if (port.SendReadString("\n\r", out response, procId, 5000))
            {
                found = CheckForApplicationVersion(CleanResponse(response), out applicationVersion);
                if (!found)
                {
                    found = port.SendReadString("\n\r", out response, procId, 5000) &&
                            CheckForApplicationVersion(CleanResponse(response), out applicationVersion);
                }
                if (found)
                {
                    // Version 3.x gives "MDSController" and 4.x gives "MDS_Dirac". For example,
                    // 3.5 maps to the first and 5.0 maps to neither, so null is returned even
                    // though the banner was read.
                    if ((applicationVersion >= 3) && (applicationVersion < 4))
                    {
                        applicationName = "MDSController";
                    }
                    else if ((applicationVersion >= 4) && (applicationVersion < 5))
                    {
                        applicationName = "MDS_Dirac";
                    }
                }
            }
            port.TerminationChar = term;

            return applicationName;
        }

        /// <summary>
        /// Looks for the first "MDS" and splits the text from there on spaces. The first later
        /// token that starts with "V" and parses as a decimal supplies the version. For example,
        /// "xxMDS Controller V3.20 ready" gives title "MDS" and version 3.2.
        /// </summary>
        private static bool CheckForApplicationVersion(string response, out float ApplicationVersion)
        {
            ApplicationVersion = 0F;

            int i = response.IndexOf("MDS");
            if (i < 0)
            {
                return false;
            }
            string cut = response.Substring(i);

            string title = null;
            string version = null;

            char[] splitter = { ' ' };
            string[] parts = cut.Split(splitter);
            // The cut text always begins with "MDS", so title is always set and only the version
            // decides the result.
            if (parts.Length > 0)
            {
                title = parts[0];
            }
            if (parts.Length > 1)
            {
                for (int j = 1; j < parts.Length; j++)
                {
                    if ((version == null) && parts[j].StartsWith("V"))
                    {
                        version = parts[j].Substring(1);
                        // A "V" token that does not parse resets version to null, so a later "V"
                        // token can still supply it.
                        if (!float.TryParse(version, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out ApplicationVersion))
                        {
                            version = null;
                        }
                    }
                }
            }
            if ((title != null) && (version != null))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Sends "L&lt;n&gt;" plus a line break with termination character 13 and a 200 timeout,
        /// then restores the termination character before checking the reply. The reply must be
        /// lowercase 'l' and the channel digit, then 'F' with a frequency, 'P' with a power, and
        /// either 'S' with a digit or "Off"/"On" after the 'P'.
        /// </summary>
        private static bool CheckForMDSChannel(IPort port, short procId, int MDSChannelId)
        {
            bool success;
            sbyte term = port.TerminationChar;
            port.TerminationChar = 13;

            string respS;
            int i, l, u;
            string request = String.Format(CultureInfo.InvariantCulture, "L{0:D}\n\r", MDSChannelId);

            success = port.SendReadString(request, out respS, procId, 200);
            port.TerminationChar = term;
            if (!success)
            {
                return false;
            }

            respS = CleanResponse(respS);
            if ((respS == null) || (respS.Length < 1))
            {
                return false;
            }

            // The digit right after the lowercase 'l' must equal the requested channel; a reply
            // ending in 'l' is rejected.
            i = respS.IndexOf('l');
            if ((i < 0) || (i + 1 >= respS.Length))
            {
                return false;
            }
            // Only one character after 'l' is compared, so "l2" matches channel 2.
            string channelS = respS.Substring(i + 1, 1);
            int channelI = 0;
            if (!int.TryParse(channelS, out channelI))
            {
                return false;
            }
            if (channelI != MDSChannelId)
            {
                return false;
            }

            // Worked reply "l2F80.5P10.0S1": F is at 2, P is at 7 and S is at 12, which gives
            // frequency text "80.5" and power text "10.0".
            i = respS.IndexOf('F');
            if (i < 0)
            {
                return false;
            }
            l = respS.IndexOf('P');
            if ((l < 0) || (l < i))
            {
                return false;
            }
            u = respS.IndexOf('S');
            if (u < 0)
            {
                // Without 'S' the reply must contain "Off" or "On" after the 'P'; for example,
                // "l1F80.0P5.0Off" has Off at 11, after P at 7.
                u = respS.IndexOf("Off");
                if ((u <= 0) || (u <= l))
                {
                    u = respS.IndexOf("On");
                    if ((u <= 0) || (u <= l))
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (u < l)
                {
                    return false;
                }
                int tempInt = -1;
                if ((u + 1 >= respS.Length) || !int.TryParse(respS.Substring(u + 1, 1), out tempInt))
                {
                    return false;
                }
            }

            // The frequency and power must parse as numbers, but their values are not kept; only
            // the parse result matters.
            string freqS = respS.Substring(i + 1, l - i - 1);
            double freqD = -1.0;
            if (!double.TryParse(freqS, NumberStyles.AllowLeadingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out freqD))
            {
                return false;
            }
            string powerS = respS.Substring(l + 1, u - l - 1);
            double powerD = -1.0;
            if (!double.TryParse(powerS, NumberStyles.AllowLeadingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out powerD))
            {
                return false;
            }


            return true;
        }
        #endregion
    }
}
