/*
 * Finds which connection leads to a CAN 29 device that answers at one of the given hex addresses,
 * and returns that device's name. Scan walks the connections in order, opening any that are not
 * yet connected through a server cache, and hands each port to ScanPort. ScanPort reads a name
 * string from each address and, for some names, adds a suffix based on a further read. The first
 * port that yields a name is kept in its connection, and its index goes back through
 * connectionUsed. Ports opened for a miss are released, while connections that were already open
 * are left as they were.
 */
namespace ZENLELIO.MTB.Config
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Windows.Forms;
    using BelbeNia;
    using ZENLELIO.MTB.MicControl;


    /// <summary>
    /// Scan for CAN 29 device class
    /// </summary>
    public class AutoConfig_CAN29Device : AutoConfig_Base
    {
        /// <summary>Scan connection</summary>
        /// <param name="connections">Connections</param>
        /// <param name="connectionUsed">Connection used</param>
        /// <param name="parameters">'Addresses of possible device'</param>
        /// <returns>Test result</returns>
        public override string Scan(Collection<AutoConfigConnection> connections, ref int connectionUsed, string[] parameters)
        {
            // One cache serves the whole scan: a port taken from it either moves into the
            // connection on a hit or is handed back through ReleasePort on a miss.
            MTBConfigCanServerCache serverCache = new MTBConfigCanServerCache();

            for (int i = 0; i < connections.Count; i++)
            {
                AutoConfigConnection conn = connections[i];
                IPort port = null;
                short procID = 0;

                if (!conn.IsConnected)
                {
                    try
                    {
                        switch (conn.PortType)
                        {
                            case CZCom_PortType.CZCom_PortType_CANusb:
                                port = serverCache.GetPort(conn.PortType, conn.PortNr, conn.AddrBaudrate, false, out procID, "");
                                break;

                            case CZCom_PortType.CZCom_PortType_Ethernet:
                                port = serverCache.GetPort(conn.PortType, conn.PortNr, conn.AddrBaudrate, false, out procID, "");
                                break;

                            case CZCom_PortType.CZCom_PortType_RS232:
                                // RS232 ignores the stored AddrBaudrate and always opens at 57600
                                // with 8,n,1.
                                port = serverCache.GetPort(conn.PortType, conn.PortNr, 57600, false, out procID, "8,n,1");
                                break;
                            
                            // Any other port type leaves port null, so the connection is skipped.
                            default:
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        // A port that fails to open is treated the same as an unsupported type,
                        // and the scan moves on to the next connection.
                        port = null;
                    }
                }
                else
                {
                    // An open connection is probed on its existing port and process ID without
                    // being reopened.
                    port = connections[i].Port;
                    procID = connections[i].ProcID;
                }

                if (port != null)
                {
                    string configString = ScanPort(port, procID, parameters);
                    if (configString != null)
                    {
                        // Only a port opened by this call is stored; an already connected
                        // connection keeps its own port.
                        if (!conn.IsConnected)
                        {
                            conn.IsConnected = true;
                            conn.Port = port;
                            conn.ProcID = procID;
                        }
                        // The index is what later scans use, through connections[connectionUsed],
                        // to reach this device's port.
                        connectionUsed = i;
                        return configString;
                    }
                    else
                    {
                        // Only ports opened here are released, because an existing connection's
                        // port belongs to that connection.
                        if (!conn.IsConnected)
                        {
                            serverCache.ReleasePort(port);
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>Scan port for device</summary>
        /// <param name="port">Port</param>
        /// <param name="procId">Process ID</param>
        /// <param name="parameters">'Addresses of possible device'</param>
        /// <returns>Configuration string if found</returns>
        private static string ScanPort(IPort port, short procId, string[] parameters)
        {
            // Ports with neither CAN 29 nor plain CAN format filtering are skipped; null means
            // "not on this port".
            if ((port.FormatFilter != CZCom_FormatFilter.CZCom_FormatFilter_Can29) &&
                (port.FormatFilter != CZCom_FormatFilter.CZCom_FormatFilter_Can))
            {
                return null;
            }

            foreach (string modS in parameters)
            {
                short mod;
                object readVal;

                // Each parameter is a hex address, for example "1B" becomes 27. A malformed entry
                // throws out of Scan because this parse is not guarded.
                mod = short.Parse(modS, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                // A failed read or a timeout after 500 moves on to the next address.
                if (port.SendReadCan29Msg(mod, 0x10, 0x18, 2, 9, "", out readVal, procId, 500))
                {
                    string val = MTBTool.ByteArrayToString((byte[])readVal);
                    if (val == "PHX_MasterControl")
                    {
                        //weitere Kennzeichnung, ob besondere Eigenschaften vorhanden sind
                        //PHX_MasterControlM1 und PHX_MasterControlM2 mit/ohne Sensoren
                        object modS2;
                        // The extra check uses the fixed address 0x0f, not mod. Bit 27 (mask
                        // 0x08000000) of the value read decides the "M1" suffix, and a failed read
                        // leaves the name unchanged.
                        if (port.SendReadCan29Msg(0x0f, 0x10, 0x18, 0x5f, 1, "", out modS2, procId, 500) &&
                            (MTBTool.ConvertCan29ULong((byte[])modS2, 1) & (0x1 << 27)) != 0)
                        {
                            val += "M1";
                        }
                    }
                    else if (val == "IM2_MasterControl")
                    {
                        //weitere Kennzeichnung, ob besondere Eigenschaften vorhanden sind
                        //PHX_MasterControlM1 und PHX_MasterControlM2 mit/ohne Sensoren
                        object modS2;
                        // Same bit 27 test as above, at the same fixed address, but the suffix
                        // here is "M2".
                        if (port.SendReadCan29Msg(0x0f, 0x10, 0x18, 0x5f, 1, "", out modS2, procId, 500) &&
                            (MTBTool.ConvertCan29ULong((byte[])modS2, 1) & (0x1 << 27)) != 0)
                        {
                            val += "M2";
                        }
                    }
                    else if (val == "AQU_MasterControl")
                    {
                        // This block is sent as service data with the follow-up request; the
                        // per-byte notes come from the source.
                        byte[] serviceData =
                        {
                            0, // received version
                            (byte)'P', // max version
                            0x11 // ext menu entry set
                        };
                        object infoDat;

                        //weitere Kennzeichnung, Digital erkennen
                        if (port.SendReadCan29Msg(0x1B,
                                                  0x10,
                                                  0x18,
                                                  0x15,
                                                  (short)4,
                                                  serviceData,
                                                  out infoDat,
                                                  procId,
                                                  500) &&
                            (((byte[])infoDat)[5] & 0x01) != 0)
                        {
                            val += "D";
                        }
                    }
                    else if (val == "ZETT_Application" && port.PortType == CZCom_PortType.CZCom_PortType_Ethernet && port.PortNumber == 8198)
                    {
                        // The used port is pretty specific for CL6000
                        val = "CL6000";
                    }

                    // Any non-empty name is returned, including names outside the special cases.
                    // An empty reply makes the scan try the next address.
                    if (!string.IsNullOrEmpty(val))
                    {
                        return val;
                    }
                }
            }
            // Null when no address on this port returns a name.
            return null;
        }

        /// <summary>Configure tree node according to port</summary>
        /// <param name="n">Tree node</param>
        /// <param name="port">Port</param>
        /// <param name="procId">Process ID</param>
        public override void Configure(TreeNode n, IPort port, short procId)
        {
            // Only the port is passed on; procId is not used.
            ConfigureDevice(n, port);
        }

        /// <summary>Configure tree node (and all children) according to port</summary>
        /// <param name="n">Tree node</param>
        /// <param name="port">Port</param>
        /// <param name="procId">Process ID</param>
        public override void ConfigureWithChildren(TreeNode n, IPort port, short procId)
        {
            // There is no separate handling for child nodes, so this does the same as Configure.
            Configure(n, port, procId);
        }
    }
}
