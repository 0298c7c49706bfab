using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// AutoConfig for Welrato MAC devices.
    /// </summary>
    class AutoConfig_WelratoMACDevice : AutoConfig_Base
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
            // parameters must be non-null with at least one entry here. In this mode no
            // connections are scanned. The caller must already have set connectionUsed to a
            // connection with an open port.
            if (parameters[0] == "FilterShutterModule")
            {
                IPort port = connections[connectionUsed].Port;
                short procId = connections[connectionUsed].ProcID;
                return ScanFilterShutterModule(port, procId, parameters);
            }

            MTBConfigCanServerCache resources = new MTBConfigCanServerCache();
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
                        if (portType == CZCom_PortType.CZCom_PortType_RS232)
                        {
                            // Same settings as for other devices, except that the termination char
                            // is 19. Reuse below also requires 19.
                            port = resources.GetPort(
                                connection.PortType,
                                connection.PortNr,
                                9600,
                                false,
                                out procId,
                                "8,n,1",
                                CZCom_FormatFilter.CZCom_FormatFilter_String, (sbyte)19);
                        }
                    }
                    catch (Exception)
                    {
                        port = null;
                    }
                }
                else if (
                    connections[i].Port.PortType == CZCom_PortType.CZCom_PortType_RS232 &&
                    connections[i].Port.Baudrate == (uint)9600 &&
                    connections[i].Port.FormatFilter == CZCom_FormatFilter.CZCom_FormatFilter_String &&
                    connections[i].Port.TerminationChar == 19)
                {
                    port = connections[i].Port;
                    procId = connections[i].ProcID;
                }
                if (port != null)
                {
                    string result = ScanPort(port, procId, parameters);
                    if (result != null)
                    {
                        if (!connection.IsConnected)
                        {
                            connection.IsConnected = true;
                            connection.Port = port;
                            connection.ProcID = procId;
                        }
                        connectionUsed = i;
                        return result;
                    }
                    else
                    {
                        // Ports opened here that gave no match are released. Ports owned by
                        // connected connections stay open.
                        if (!connection.IsConnected)
                            resources.ReleasePort(port);
                    }
                }
            }
            return null;
        }

        private static string ScanPort(IPort port, short procId, string[] parameters)
        {
            // Without a device kind in parameters[0], nothing is probed, and the caller releases
            // the port.
            if (parameters == null || parameters[0] == null)
            {
                return null;
            }
            switch (parameters[0])
            {
                case "Stage":
                    return ScanStage(port, procId);
                case "FilterWheelsShutters":
                    return ScanFilterwheelsShutters(port, procId);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Needs readable controller info and EMOT modules at addresses 1 and 2. The ScanAxis
        /// result only matters for being non-empty, and the returned name carries the application
        /// name.
        /// </summary>
        private static string ScanStage(IPort port, short procId)
        {
            MTBConfigIOWelratoMAC io = new MTBConfigIOWelratoMAC(port, procId);

            string ApplicationName;
            float VersionNumber;
            DateTime VersionDate;
            if (io.ReadControllerInfo(out ApplicationName, out VersionNumber, out VersionDate) == false)
                return null;

            if (string.IsNullOrEmpty(ScanAxis(io, 1, ApplicationName)))
                return null;
            if (string.IsNullOrEmpty(ScanAxis(io, 2, ApplicationName)))
                return null;
            return "Stage_" + ApplicationName;
        }

        private static string ScanAxis(MTBConfigIOWelratoMAC io, int ModuleAddress, string ApplicationName)
        {
            try
            {
                // First check module type. It seems that EFIS has module type EMOT also.
                string ModuleName;
                byte DeviceType;
                float VersionNumber;
                DateTime VersionDate;
                if (io.ReadModuleInfo((byte)ModuleAddress, out ModuleName, out DeviceType, out VersionNumber, out VersionDate) == false)
                    return null;
                // Any module name that does not contain EMOT is rejected as an axis.
                if (ModuleName.Contains("EMOT") == false)
                    return null;
                // Exact match, including the trailing space. A name that only contains EMOT counts
                // as not Maerzhaeuser.
                bool isMaerzhaeuserStage = ModuleName == "EMOT ";

                // Now let's read the configuration bits.
                // Note, that EFIS seems to have a module name also, for example MH19:1064
                bool useParalellMode = (DeviceType & (byte)0x80) != 0; // Should not be set for Maerzhaeuser stgaes.
                bool useSweepMode = (DeviceType & (byte)0x40) != 0; // Should not be set for Maerzhaeuser stgaes.
                // If the 0xa0 read fails, five volt is assumed. When the read succeeds, only the
                // value 0x02 means five volt.
                bool useFiveVolt = true;
                byte[] Parameters;
                if (io.LowLevelSendReadCommand((byte)ModuleAddress, (byte)0xa0, 1, out Parameters))
                {
                    useFiveVolt = Parameters[0] == 0x02;
                }

                // "Maerzhaeuser" needs all four conditions. Any other EMOT module is reported as
                // "Generic".
                if ((isMaerzhaeuserStage == true) && (useParalellMode == false) && (useSweepMode == false) && (useFiveVolt == true))
                    return "Maerzhaeuser";
                return "Generic";
            }
            catch
            {
                // Any exception while reading the module is treated as "no axis", which makes the
                // whole stage scan fail.
                return null;
            }
        }

        private static string ScanFilterwheelsShutters(IPort port, short procId)
        {
            MTBConfigIOWelratoMAC io = new MTBConfigIOWelratoMAC(port, procId);

            string ApplicationName;
            float VersionNumber;
            DateTime VersionDate;
            if (io.ReadControllerInfo(out ApplicationName, out VersionNumber, out VersionDate) == false)
                return null;

            // Only module addresses 17 and 18 are checked, and the first EFILS module found wins.
            for (int i = 17; i <= 18; i++)
            {
                try
                {
                    string ModuleName;
                    byte DeviceType;
                    float ModuleVersionNumber;
                    DateTime ModuleVersionDate;
                    if (io.ReadModuleInfo((byte)i, out ModuleName, out DeviceType, out ModuleVersionNumber, out ModuleVersionDate) == true)
                    {
                        if (ModuleName == "EFILS")
                            return "FilterWheelsShutters_" + ApplicationName;
                    }
                }
                catch
                {
                    // An exception at address 17 ends the scan without trying address 18.
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// parameters[1] is the filter wheel software version, and parameters[2] is the module
        /// address as a decimal string. Too few entries or a parse error end up in the catch and
        /// return null.
        /// </summary>
        private static string ScanFilterShutterModule(IPort port, short procId, string[] parameters)
        {
            MTBConfigIOWelratoMAC io = new MTBConfigIOWelratoMAC(port, procId);
            try
            {
                string ModuleName;
                byte DeviceType;
                float VersionNumber;
                DateTime VersionDate;

                string filterWheelSoftwareVersion = parameters[1];
                int ModuleAddress = Int32.Parse(parameters[2]);

                // The (byte) cast keeps only the low 8 bits of the parsed address.
                if (io.ReadModuleInfo((byte)ModuleAddress, out ModuleName, out DeviceType, out VersionNumber, out VersionDate) == true)
                {
                    if (ModuleName == "EFILS")
                    {
                        string DeviceShutterType = string.Empty;
                        if (filterWheelSoftwareVersion == "MAC6000")
                        {
                            byte[] MAC6000Data = null;
                            // Command 0x54 with 4 reply bytes. A failed read or a shorter reply
                            // leaves the shutter type empty, so no name is returned.
                            if (io.MAC6000SendReadCommand((byte)ModuleAddress, (byte)0x54, 4, new byte[] { }, out MAC6000Data))
                            {
                                if (MAC6000Data.Length >= 4)
                                {
                                    // Only the two listed byte pairs are recognised. Any other
                                    // combination leaves the type empty.
                                    int ShutTypes = MAC6000Data[2];
                                    int ShutModes = MAC6000Data[1];
                                    if ((ShutTypes == 0x51) && (ShutModes == 0x0a))
                                        DeviceShutterType = "DC"; // Direct Coupled.
                                    if ((ShutTypes == 0x50) && (ShutModes == 0x09))
                                        DeviceShutterType = "ST"; // Solenoid Timed.
                                }
                            }
                        }
                        else
                        {
                            // For any version other than MAC6000, the type is not queried and is
                            // always taken as ST.
                            DeviceShutterType = "ST"; // Solenoid Timed.
                        }

                        // Only if the shutter type can be found out, we give the device a name back. Otherwise we continue to try to find the correct device.
                        if (string.IsNullOrEmpty(DeviceShutterType) == false)
                            return "Module" + (ModuleAddress - 16).ToString() + "_" + DeviceShutterType;
                    }
                }

                // Names count modules from address 17. For example, address 18 with a DC shutter
                // gives "Module2_DC".
                return null;
            }
            catch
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
            Configure(n, port, procId);
        }

    }
}
