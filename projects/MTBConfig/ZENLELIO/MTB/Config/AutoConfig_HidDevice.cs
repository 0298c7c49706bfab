namespace ZENLELIO.MTB.Config
{
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Windows.Forms;
    using BelbeNia;
    using ZENLELIO.MTB.MicControl;

    /// <summary>
    /// Scan for HID device
    /// </summary>
    public class AutoConfig_HIDDevice : AutoConfig_Base
    {
        /// <summary>Create instance</summary>
        public AutoConfig_HIDDevice()
        {
        }


        /// <summary>Scan connection</summary>
        /// <param name="connections">Connections</param>
        /// <param name="connectionUsed">Connection used</param>
        /// <param name="parameters">'Vendor ID' / 'Product ID'</param>
        /// <returns>Test result</returns>
        public override string Scan(Collection<AutoConfigConnection> connections, ref int connectionUsed, string[] parameters)
        {
            // Vendor and product IDs are given as hex strings.
            short vendorId = short.Parse(parameters[0], System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            short productId = short.Parse(parameters[1], System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);


            for (int i = 0; i < connections.Count; i++)
            {
                AutoConfigConnection conn = connections[i];

                // For HID connections the address/baud field holds the vendor ID and the port
                // number holds the product ID; a connection given open (the editor's device ports,
                // whose fields are not set) is taken by its port's type and number.
                if (conn.PortType == CZCom_PortType.CZCom_PortType_HID && (short)conn.AddrBaudrate == vendorId && conn.PortNr == productId
                    || conn.IsConnected && conn.Port.PortType == CZCom_PortType.CZCom_PortType_HID && conn.Port.PortNumber == productId)
                {
                    if (!conn.IsConnected)
                    {
                        short procID2 = 0;
                        MTBConfigCanServerCache serverCache = new MTBConfigCanServerCache();

                        // The port is opened only on a match and stays held by the connection.
                        try
                        {
                            conn.Port = serverCache.GetPort(conn.PortType, conn.PortNr, conn.AddrBaudrate, false, out procID2, "", CZCom_FormatFilter.CZCom_FormatFilter_HID, 0);
                        }
                        catch (System.Exception)
                        {
                            conn.Port = null;
                        }
                        if (conn.Port == null)
                        {
                            continue;
                        }
                        conn.ProcID = procID2;
                        conn.IsConnected = true;
                    }

                    connectionUsed = i;
                    // A match returns the IDs exactly as passed in, e.g. "0A1B/0C2D".
                    return string.Format("{0}/{1}", parameters[0], parameters[1]);
                }
            }
            return null;
        }


        /// <summary>
        /// Configure tree node according to port
        /// </summary>
        /// <param name="n">Tree node</param>
        /// <param name="port">Port</param>
        /// <param name="procId">Process ID</param>
        public override void Configure(TreeNode n, IPort port, short procId)
        {
            ConfigureDevice(n, port);
        }

        /// <summary>
        /// Configure tree node (and all children) according to port
        /// </summary>
        /// <param name="n">Tree node</param>
        /// <param name="port">Port</param>
        /// <param name="procId">Process ID</param>
        public override void ConfigureWithChildren(TreeNode n, IPort port, short procId)
        {
            Configure(n, port, procId);
        }
    }
}
