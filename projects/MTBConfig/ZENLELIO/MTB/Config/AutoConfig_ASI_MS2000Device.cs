using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// AutoConfig for ASI-MS2000 devices.
    /// </summary>
    public class AutoConfig_ASI_MS2000Device : AutoConfig_Base
    {
        /// <summary>
        /// Scans the connections for a device and return its name. if parameters were specified
        /// in device description, they are transferred.
        /// </summary>
        /// <param name="connections">List of possible connections</param>
        /// <param name="connectionUsed">Function sets this connection as used, when this function
        /// returns a not null value</param>
        /// <param name="parameters">Content of the Parameters tag in device description file,
        /// split into lines</param>
        /// <returns>device name</returns>
        public override string Scan(
            System.Collections.ObjectModel.Collection<AutoConfigConnection> connections,
            ref int connectionUsed,
            string[] parameters)
        {
            // Ports opened through this cache stay open only for the connection where the device
            // answers. Ports on all other connections are released again.
            MTBConfigCanServerCache resources = new MTBConfigCanServerCache();
            for (int i = 0; i < connections.Count; i++)
            {
                AutoConfigConnection connection = connections[i];

                IPort port = null;
                short procId = 0;
                // Unconnected serial ports are opened at 9600 baud, 8,n,1, in ASCII with
                // termination char 10. An already connected port is reused only when all of these
                // settings match.
                if (!connection.IsConnected)
                {
                    try
                    {
                        CZCom_PortType portType = connection.PortType;
                        if (portType == CZCom_PortType.CZCom_PortType_RS232)
                        {
                            port = resources.GetPort(
                                connection.PortType,
                                connection.PortNr,
                                9600,
                                false,
                                out procId,
                                "8,n,1",
                                CZCom_FormatFilter.CZCom_FormatFilter_String, (sbyte)10);
                        }
                    }
                    catch (Exception)
                    {
                        // If a port fails to open, that connection is skipped and scanning goes
                        // on.
                        port = null;
                    }
                }
                else if (
                    connections[i].Port.PortType == CZCom_PortType.CZCom_PortType_RS232 &&
                    connections[i].Port.Baudrate == (uint)9600 &&
                    connections[i].Port.FormatFilter == CZCom_FormatFilter.CZCom_FormatFilter_String &&
                    connections[i].Port.TerminationChar == 10)
                {
                    port = connections[i].Port;
                    procId = connections[i].ProcID;
                }
                if (port != null)
                {
                    string result = ScanPort(port, procId);
                    if (result != null)
                    {
                        // Only a port opened here is stored on the connection, and the connection
                        // then owns it. An existing port is left as it is.
                        if (!connection.IsConnected)
                        {
                            connection.IsConnected = true;
                            connection.Port = port;
                            connection.ProcID = procId;
                        }
                        // The first connection that answers wins. Its index is handed back through
                        // connectionUsed.
                        connectionUsed = i;
                        return result;
                    }
                    else
                    {
                        // Only ports opened in this call are released. A port that belongs to an
                        // already connected connection stays open.
                        if (!connection.IsConnected)
                            resources.ReleasePort(port);
                    }
                }
            }
            return null;
        }

        private static string ScanPort(IPort port, short procId)
        {
            string replytest;
            // Both WHO sends must succeed. Only the reply to the second one is checked for the
            // device name.
            if (port.SendReadMacHighLevel("WHO", out replytest, 0) &&
                port.SendReadMacHighLevel("WHO", out replytest, 0) &&
                replytest.Contains("ASI-MS2000"))
            {
                return "ASI-MS2000";
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Configures the specified device. port parameter contains a open port.
        /// </summary>
        /// <param name="n">node which represents the device (and which is called a DeviceList)</param>
        /// <param name="port">connection or named resource handle to an hardware which owns this device</param>
        /// <param name="procId">process id of the hardware which owns this device</param>
        public override void Configure(TreeNode n, IPort port, short procId)
        {
            ConfigureDevice(n, port);
        }

        /// <summary>
        /// As above, but also configures all sub objectives.
        /// </summary>
        /// <param name="n"></param>
        /// <param name="port"></param>
        /// <param name="procId"></param>
        public override void ConfigureWithChildren(TreeNode n, IPort port, short procId)
        {
            // There are no children to configure, so this is the same as Configure.
            Configure(n, port, procId);
        }

    }
}
