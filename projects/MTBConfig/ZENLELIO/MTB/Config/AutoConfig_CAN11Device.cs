/*
 * Looks for a CAN11 device across a list of candidate connections, trying them in order and
 * stopping at the first port whose device answers. Connections not yet open are opened through a
 * server cache, with settings chosen by port type, and are released again if nothing answers. Open
 * connections are reused as they are. The answering connection keeps its port and process id, and
 * its index is returned through connectionUsed, so a later scan can query the same port. Configure
 * writes the port settings onto the device node.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
    public class AutoConfig_CAN11Device : AutoConfig_Base
    {
        public override string Scan(Collection<AutoConfigConnection> connections, ref int connectionUsed, String[] parameters)
        {
            // The cache is created on each call. A port opened here is released when its device
            // gives no answer, or kept on the connection that answers.
            MTBConfigCanServerCache serverCache = new MTBConfigCanServerCache();

            for (int i = 0; i < connections.Count; i++)
            {
                AutoConfigConnection connection = connections[i];

                // get port
                IPort port = null;
                short procId = 0;

                if (!connection.IsConnected)
                {
                    try
                    {
                        // Ethernet and USB pass the connection's stored address value. RS232
                        // ignores that value and always opens at a fixed 9600 with a fixed format
                        // string. Any other port type leaves port null, so the connection is
                        // skipped.
                        switch (connection.PortType)
                        {
                            case CZCom_PortType.CZCom_PortType_Ethernet:
                                port = serverCache.GetPort(connection.PortType, connection.PortNr,
                                                            connection.AddrBaudrate, false, out procId, "");
                                break;

                            case CZCom_PortType.CZCom_PortType_USB:
                                port = serverCache.GetPort(connection.PortType, connection.PortNr,
                                                            connection.AddrBaudrate, false, out procId, "");
                                break;

                            case CZCom_PortType.CZCom_PortType_RS232:
                                port = serverCache.GetPort(connection.PortType, connection.PortNr,
                                                            (object)9600, true, out procId, "8,n,1");
                                break;

                            default:
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        // wrong port type or port not available
                        port = null;
                    }
                }
                else
                {
                    // An already open connection is reused with its stored port and process id,
                    // and it is never released here.
                    port = connections[i].Port;
                    procId = connections[i].ProcID;
                }

                if (port != null)
                {
                    // A non-null result means the device answered. The first such connection wins
                    // and later connections are not tried.
                    String portInformation = ScanPort(port, procId, parameters);
                    if (portInformation != null)
                    {
                        if (!connection.IsConnected)
                        {
                            connection.IsConnected = true;
                            connection.Port = port;
                            connection.ProcID = procId;
                        }
                        connectionUsed = i;
                        return portInformation;
                    }
                    else
                    {
                        if (!connection.IsConnected)
                        {
                            // no device found - release port
                            serverCache.ReleasePort(port);
                        }
                    }
                }
            }

            // nothing found
            return null;
        }

        /// <summary>
        /// Only ports whose format filter is Manual, CAN11 or CAN are queried. parameters[0] must be a
        /// number in Int16 range, otherwise Parse throws. The first two characters of the reply are
        /// returned, and a reply shorter than two characters throws.
        /// </summary>
        private static String ScanPort(IPort port, Int16 procId, String[] parameters)
        {
            // only scan this port if its format filter is manual or passes CAN11 (CAN11 or CAN, as the editor opens a device's port)
            if (port.FormatFilter == CZCom_FormatFilter.CZCom_FormatFilter_Nothing ||
                port.FormatFilter == CZCom_FormatFilter.CZCom_FormatFilter_Can11 || port.FormatFilter == CZCom_FormatFilter.CZCom_FormatFilter_Can)
            {
                // scan
                Int16 id = Int16.Parse(parameters[0], CultureInfo.InvariantCulture);
                port.Send("HPEA", procId);
                String deviceresponse = "";
                // Only a successful read returns the reply. A failed read falls through to null,
                // which Scan treats as no device on this port.
                if (port.SendReadCan11Msg(id, (short)16, "Tv", out deviceresponse, (short)procId))
                {
                    return deviceresponse.Substring(0, 2);
                }
            }
            return null;
        }

        public override void Configure(System.Windows.Forms.TreeNode n, IPort port, short procId)
        {
            ConfigureDevice(n, port);
        }

        /// <summary>
        /// Both configure methods do the same thing: the device node and its slave devices get the
        /// port's settings, and no child nodes are walked separately.
        /// </summary>
        public override void ConfigureWithChildren(System.Windows.Forms.TreeNode n, IPort port, short procId)
        {
            Configure(n, port, procId);
        }
    }
}
