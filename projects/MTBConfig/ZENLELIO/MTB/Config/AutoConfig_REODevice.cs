using System;
using BelbeNia;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Globalization;
using System.Diagnostics;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Autoconfig a node by matching several naming combinations for REO
    /// </summary>
    /// <example>The parameters MUST be in the following order OR its NOT guaranteed
    /// that we found all spectral modules!!!
    /// <code>&lt;Parameter>
    ///				&lt;!-- MTB 30709 CAN adapter -->
    ///				&lt;Item Condition="SIDEPORT">
    ///					&lt;ChildID Count="1">26F405E9-A530-415F-984B-357C3B558E08&lt;/ChildID>
    ///				&lt;/Item>
    ///				&lt;!-- MTB 30700 CAN adapter g4 -->
    ///				&lt;Item Condition="SIDEPORT_AND_SPC">
    ///					&lt;ChildID Count="1">51202E3F-2294-43E5-995C-A1588F5A772A&lt;/ChildID>
    ///				&lt;/Item>
    ///				&lt;!-- MTB 30700 CAN adapter g4 -->
    ///				&lt;Item Condition="SIDEPORT_AND_SPC_LUMAR">
    ///					&lt;ChildID Count="1">4C968B98-32F8-49E8-A7C1-2E8C3D353C8C&lt;/ChildID>
    ///				&lt;/Item>
    ///				&lt;!-- MTB 30702 CAN adapter -->
    ///				&lt;Item Condition="ARRAYPORT">
    ///					&lt;ChildID Count="1">39D6A04A-A173-487D-8D07-E98F8ADA4CFA&lt;/ChildID>
    ///				&lt;/Item>
    ///				&lt;!-- MTB 30706 CAN adapter -->
    ///				&lt;Item Condition="TURRET">
    ///					&lt;ChildID Count="1">AE931274-885D-402D-888E-0EE9AC6CA7D6&lt;/ChildID>
    ///				&lt;/Item>
    ///			&lt;/Parameter></code></example>
    public class AutoConfig_REODevice : AutoConfig_Base
    {
        #region Implementation of IAutoConfigProc
        /// <summary>
        /// Scan several query messages to find the device.
        /// </summary>
        /// <param name="connections">A collection of <see cref="ZENLELIO.MTB.Config.AutoConfigConnection"/>s.</param>
        /// <param name="connectionUsed">Used member of the connections collection.</param>
        /// <param name="parameters">Has at least a length of 1.
        ///                 parameters[0...] value (value; format string with odd count where instead of % there is)
        ///                 
        /// If there is a childID after a odd count of a format string the description must begin with a textphrase according
        /// to the devicetype eg. if there is a visobox the text for requesting could be Visobox or if the device is a start
        /// the following text is suitable.
        /// </param>
        /// <returns>Devicetype or <c>null</c> if no device was found</returns>
        public override string Scan(Collection<AutoConfigConnection> connections, ref int connectionUsed, string[] parameters)
        {
            // Create a new cache for each continuing scan procedure
            MTBConfigCanServerCache portCache = new MTBConfigCanServerCache();
            // Connections are tried in order and the first one whose port yields a name wins.
            // connectionUsed is changed only on success.
            for (int i = 0; i < connections.Count; i++)
            {
                AutoConfigConnection connection = connections[i];
                IPort port = null;
                short procId = 0;

                // A connection that is not connected gets a port from the cache created for this
                // scan. A connected one reuses its own port and process id.
                if (!connection.IsConnected)
                {
                    try
                    {
                        switch (connection.PortType)
                        {
                            case CZCom_PortType.CZCom_PortType_CANusb:
                                port = portCache.GetPort(connection.PortType, connection.PortNr,
                                    connection.AddrBaudrate, false, out procId, string.Empty);
                                break;
                            case CZCom_PortType.CZCom_PortType_USB:
                                port = portCache.GetPort(connection.PortType, connection.PortNr,
                                    connection.AddrBaudrate, false, out procId, string.Empty);
                                break;
                            // ASCII ports are always opened at 57600 with "8,n,1", whatever baud
                            // rate the connection holds.
                            case CZCom_PortType.CZCom_PortType_RS232:
                                port = portCache.GetPort(connection.PortType, connection.PortNr,
                                    57600, false, out procId, "8,n,1");
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception while opening counts as no port, so this connection is
                        // skipped.
                        port = null;
                    }
                }
                else
                {
                    port = connections[i].Port;
                    procId = connections[i].ProcID;
                }

                if (port != null)
                {
                    string value = ScanPort(port, procId, parameters);
                    if (value != null)
                    {
                        // A port opened for this probe is kept on the connection and marks it
                        // connected, so later scans reuse it.
                        if (!connection.IsConnected)
                        {
                            connection.IsConnected = true;
                            connection.Port = port;
                            connection.ProcID = procId;
                        }
                        connectionUsed = i;
                        return value;
                    }

                    // When nothing is found, a port opened only for this probe is released. Ports
                    // of connections that were already connected stay open.
                    if (!connection.IsConnected)
                    {
                        portCache.ReleasePort(port);
                    }
                }
            }
            // The result is null when no connection yields a name, including when connections is
            // empty.
            return null;
        }

        /// <summary>
        /// Scans the port for the device and determinates its type
        /// </summary>
        /// <param name="port">Port to work on</param>
        /// <param name="procId">Process Id of the interface</param>
        /// <param name="parameters">Addresses to query</param>
        /// <returns>Devicetype</returns>
        /// <remarks>The parameters MUST be in the following order OR its NOT guaranteed
        /// that we found all spectral modules!!!</remarks>
        private static string ScanPort(IPort port, short procId, string[] parameters)
        {
            // Only ports in a CAN message format are queried. Any other port returns null without
            // sending anything.
            if (port.FormatFilter != CZCom_FormatFilter.CZCom_FormatFilter_Can29 && port.FormatFilter != CZCom_FormatFilter.CZCom_FormatFilter_Can)
                return null;

            // Addresses are tried in order and the first one that answers decides the result, so
            // the order of the parameters matters.
            foreach (string parameter in parameters)
            {
                // AZO Clutch
                short clutchAddress = short.Parse(parameter, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                object clutchResult;
                if (port.SendReadCan29Msg(clutchAddress, 0x10, 0x18, 0x02, 0x09, string.Empty, out clutchResult, procId, 500))
                {
                    // Only these three names lead to further queries. Any other non-empty name is
                    // returned as received.
                    string reoname = MTBTool.ByteArrayToString((byte[])clutchResult);
                    if (reoname == "REO_EM" || reoname == "CMD_UsbCanIF" || reoname == "AZO_EMS")
                    {
                        object gscanResult;
                        // The follow-up queries always go to address 0x0020, not to clutchAddress.
                        if (port.SendReadCan29Msg(0x0020, 0x10, 0x18, 0x0060, 0x01, string.Empty, out gscanResult, procId, 500))
                        {
                            byte[] bytes = (byte[])gscanResult;
                            // Bit 3 (0x08) of the first reply byte selects Lumar. Without it, the
                            // revision reply decides.
                            if ((bytes[0] & (byte)0x08) == (byte)0x08)
                            {
                                reoname = "REO Lumar";
                            }
                            else
                            {
                                object revisionResult;
                                if (port.SendReadCan29Msg(0x0020, 0x10, 0x18, 0x00A0, 0x0F, string.Empty, out revisionResult, procId, 500))
                                {
                                    byte[] revisionId = (byte[])revisionResult;
                                    ushort major = MTBTool.ConvertCan29UShort(revisionId, 0);
                                    ushort minor = MTBTool.ConvertCan29UShort(revisionId, 2);
                                    // Integer division: major 1 and minor 20 gives 20, so "REO
                                    // V20". Minor 16 gives "Wega V16", and minor 12 gives "REO
                                    // V12". If the revision query fails, the clutch name itself is
                                    // returned.
                                    if (major == 0)
                                        reoname = "REO V12";
                                    else if (minor / major > 18)
                                        reoname = "REO V20";
                                    else if (minor / major > 14)
                                        reoname = "Wega V16";
                                    else
                                        reoname = "REO V12";
                                }
                            }
                        }
                        else
                        {
                            reoname = "REO V8";
                        }
                    }
                    // An empty name does not end the loop, so the next address is tried.
                    if (!string.IsNullOrEmpty(reoname))
                        return reoname;
                }
            }
            return null;
        }

        /// <summary>
        /// Configure the REO Device
        /// </summary>
        /// <remarks>Documentation note: see AutoConfig_Base</remarks>
        /// <param name="n">see AutoConfig</param>
        /// <param name="port">see AutoConfig</param>
        /// <param name="procId">see AutoConfig</param>
        public override void Configure(TreeNode n, IPort port, short procId)
        {
            // procId is not passed on. Only the port is used to configure the device.
            ConfigureDevice(n, port);
        }

        /// <summary>
        /// Configure the node
        /// </summary>
        /// <param name="n"><see cref="ZENLELIO.MTB.Contracts.MTBTree"/> node to configure including its children</param>
        /// <param name="port">Already open interface</param>
        /// <param name="procId">Process Id of the interface</param>
        public override void ConfigureWithChildren(TreeNode n, IPort port, short procId)
        {
            // Nothing beyond Configure is done, so child nodes are not configured separately here.
            Configure(n, port, procId);
        }
        #endregion
    }
}
