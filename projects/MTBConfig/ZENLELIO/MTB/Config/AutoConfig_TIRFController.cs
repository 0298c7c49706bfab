using System;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using BelbeNia;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Autoconfig a node by using matching several naming combinations for TIRF Runner
    /// </summary>
    public class AutoConfig_TIRFController : AutoConfig_Base
    {
        #region Implementation of IAutoConfigProc
        /// <summary>
        /// Scan several query messages to find the device.
        /// </summary>
        /// <param name="connections">A collection of <see cref="ZENLELIO.MTB.Config.AutoConfigConnection"/>s.</param>
        /// <param name="connectionUsed">Used member of the connections collection.</param>
        /// <param name="parameters">The parameters are not used, cause of a fixed protocol.
        /// 
        /// parameters[0...] Not used.</param>
        public override string Scan(Collection<AutoConfigConnection> connections, ref int connectionUsed, string[] parameters)
        {
            // Each scan gets its own cache. Ports it opens are either handed to a connection or
            // released.
            MTBConfigCanServerCache portCache = new MTBConfigCanServerCache();
            for (int i = 0; i < connections.Count; i++)
            {
                AutoConfigConnection connection = connections[i];
                IPort port = null;
                short procId = 0;

                if (!connection.IsConnected)
                {
                    try
                    {
                        CZCom_PortType portType = connection.PortType;
                        // Only ASCII ports are opened, using 38400 baud, "8,n,1", checksum format
                        // and termination char 3. Any other port type gets no port and is skipped.
                        switch (portType)
                        {
                            case CZCom_PortType.CZCom_PortType_RS232:
                                port = portCache.GetPort(connection.PortType, connection.PortNr, 38400, false, out procId, "8,n,1", CZCom_FormatFilter.CZCom_FormatFilter_String, (sbyte)3);
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        port = null;
                    }
                }
                else if((connection.Port.PortType == CZCom_PortType.CZCom_PortType_RS232) &&
                        (connection.Port.Baudrate == 38400) &&
                        (connection.Port.FormatFilter == CZCom_FormatFilter.CZCom_FormatFilter_String) &&
                        (connection.Port.TerminationChar == 3))
                {
                    // A connected port is reused only when it has exactly the settings used for
                    // opening. Otherwise the connection is skipped and not reopened.
                    port = connections[i].Port;
                    procId = connections[i].ProcID;
                }

                if (port != null)
                {
                    string value = ScanPort(port, procId);
                    if (value != null)
                    {
                        if (!connection.IsConnected)
                        {
                            connection.IsConnected = true;
                            connection.Port = port;
                            connection.ProcID = procId;
                        }
                        connectionUsed = i;
                        return value;
                    }

                    // Ports opened only for this probe are released when the controller does not
                    // answer.
                    if (!connection.IsConnected)
                    {
                        portCache.ReleasePort(port);
                    }
                }
            }
            return null;
        }

        private static string ScanPort(IPort port, short procId)
        {
            string answer;

            // The query is sent twice and both sends must succeed. Only the second answer is
            // checked, and it must start with \x0002 followed by "!".
            if (port.SendReadString("\x0001V\x0003", out answer, procId, 500) &&
                port.SendReadString("\x0001V\x0003", out answer, procId, 500) &&
                answer.StartsWith("\x0002!")) return "TIRFController";

            // Any other answer, or a failed send, means no TIRF controller is on this port.
            return null;
        }

        /// <summary>
        /// Configure the TIRF controller
        /// </summary>
        /// <param name="n">see AutoConfig</param>
        /// <param name="port">see AutoConfig</param>
        /// <param name="procId">see AutoConfig</param>
        public override void Configure(TreeNode n, IPort port, short procId)
        {
            // procId is not forwarded. Configuration uses only the port.
            ConfigureDevice(n, port);
        }

        /// <summary>
        /// Configure the node
        /// </summary>
        /// <param name="n"><see cref="ZENLELIO.MTB.Contracts.MTBTree"/> node to configure including its children</param>
        /// <param name="port">Allready open Interface/COM-Port</param>
        /// <param name="procId">Process Id of the Interfaces</param>
        public override void ConfigureWithChildren(TreeNode n, IPort port, short procId)
        {
            Configure(n, port, procId);
        }
        #endregion
    }
}
