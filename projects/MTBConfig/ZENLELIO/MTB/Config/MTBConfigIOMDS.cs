using System;
using System.Collections.Generic;
using System.Globalization;
using BelbeNia;
using Microsoft.Win32;
using System.IO.Ports;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Communication class for the MDS 200/300 COM port
    /// </summary>
    internal class MTBConfigIOMDS : MTBConfigIO
    {
        /// <summary>
        /// remembered termination char setting.
        /// </summary>
        private sbyte savedTerminationChar;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="port">The port to the controller</param>
        public MTBConfigIOMDS(IPort port, short procID)
            : base(port, procID)
        {

        }

        /// <summary>
        /// Update control settings to get in sync with the Customer Protocol by Thorlabs.
        /// </summary>
        private void StartCommunication()
        {
            // The port's termination char is changed for the duration of one exchange and must be
            // restored by StopCommunication, or later users of the shared port would see the wrong
            // terminator.
            this.savedTerminationChar = this.m_port.TerminationChar;
            this.m_port.TerminationChar = 63;
        }

        /// <summary>
        /// restore control settings.
        /// </summary>
        private void StopCommunication()
        {
            // This is only reached on normal completion; if SendReadString throws, the saved value
            // is not restored.
            this.m_port.TerminationChar = this.savedTerminationChar;
        }

        /// <summary>
        /// Send a read command with 5 Seconds Timeout
        /// </summary>
        /// <param name="message">The message to send</param>
        /// <param name="answer">The response from the controller</param>
        /// <returns>true on success</returns>
        public bool SendRead(string message, out string answer)
        {
            const int MILLISECONDS = 5000;
            return this.SendRead(message, out answer, MILLISECONDS);
        }

        /// <summary>
        /// Send a read command
        /// </summary>
        /// <param name="message">The message to send</param>
        /// <param name="answer">The response from the controller</param>
        /// <param name="milliSecondsTimeout">Timeout in Milliseconds to wait for the device to respond</param>
        /// <returns>true on success</returns>
        public bool SendRead(string message, out string answer, int milliSecondsTimeout)
        {
            this.StartCommunication();
            string askAnswer;
            // Each message goes out with "\n\r" appended, in that order.
            bool result = this.m_port.SendReadString(message + "\n\r", out askAnswer, this.m_procID, milliSecondsTimeout);
            if (!result)
            {
                answer = string.Empty;
            }
            else
            {
                // On success the reply is stripped of NUL and CR characters; on failure the answer
                // is empty, never null.
                answer = MTBConfigIOMDS.CleanResponse(askAnswer);
            }

            this.StopCommunication();
            return result;
        }

        /// <summary>
        /// Information about a serial port
        /// </summary>
        protected class __MDSPortInfo
        {
            /// <summary>
            /// Supported driver types. Note: only USBSER and THCDCA is supported.
            /// </summary>
            public enum DriverType
            {
                /// <summary>
                /// Unknown
                /// </summary>
                Unknown = 0,
                /// <summary>
                /// usbser driver
                /// </summary>
                Usbser = 1,
                /// <summary>
                /// thcdca driver
                /// </summary>
                Thesycon = 2
            }

            /// <summary>
            /// PortNO
            /// </summary>
            public int m_PortNo;

            /// <summary>
            /// Driver Type
            /// </summary>
            public DriverType m_Type;

            /// <summary>
            /// OK
            /// </summary>
            public bool m_isOK;

            /// <summary>
            /// Constructor
            /// </summary>
            public __MDSPortInfo()
            {
                // A port counts as usable until a second registry entry with the same number marks
                // it otherwise.
                this.m_PortNo = 0;
                this.m_Type = DriverType.Unknown;
                this.m_isOK = true;
            }
        }

        /// <summary>
        /// Parse the registry to get he COM port number for attached MDSs
        /// </summary>
        /// <returns>The list of port numbers including unusable ports</returns>
        /// <remarks>
        ///  http://en.wikipedia.org/wiki/USB_hardware
        ///  device identification strings (VID, PID):
        ///  ThorLabs (d4d8):
        ///  "VID_04D8&PID_000A" '
        /// 
        /// http://techn.sstu.ru/win32/info/HARDWARE/DEVICEMAP/SERIALCOMM.htm
        /// http://archives.thesycon.de/software/usbioctl/usbioctl_windows_h.html (USB Generic Device Driver)
        /// http://www.usb.org/developers/defined_class (USB Class Codes)
        /// </remarks>
        public static int[] GetMDSPorts()
        {
            List<__MDSPortInfo> availableSerialPorts = new List<__MDSPortInfo>();

            // gather all serial port names
            RegistryKey keyA = null;
            try
            {
                keyA = Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM");
                if (keyA == null)
                {
                    // No SERIALCOMM key means no serial ports; null is returned here, not an empty
                    // array.
                    return null;
                }
                string[] keyAValueNames = keyA.GetValueNames();
                for (int iname = 0; iname < keyAValueNames.Length; iname++)
                {
                    // Parse the driver type string provided by Microsoft.
                    __MDSPortInfo.DriverType drvType = __MDSPortInfo.DriverType.Unknown;
                    // The device name is lowered so the driver match ignores case. A name that
                    // matches neither driver stays Unknown and is dropped later.
                    string drvTypeString = keyAValueNames[iname].ToLowerInvariant();
                    if (drvTypeString.Contains("thcdca"))
                    {
                        drvType = __MDSPortInfo.DriverType.Thesycon;
                    }
                    else if (drvTypeString.Contains("usbser"))
                    {
                        drvType = __MDSPortInfo.DriverType.Usbser;
                    }
                    // Only string values are read, so the cast below cannot fail.
                    if (keyA.GetValueKind(keyAValueNames[iname]) == RegistryValueKind.String)
                    {
                        // get the string representing a port name
                        string sVal = (string)keyA.GetValue(keyAValueNames[iname]);
                        // get the string representing a port number
                        const string PREFIX = "COM";
                        // "COM7" yields 7; names without the COM prefix or with a non-numeric rest
                        // are skipped.
                        if (sVal.StartsWith(PREFIX, true, CultureInfo.InvariantCulture))
                        {
                            string portNumber = sVal.Substring(PREFIX.Length);
                            int i32PortNumber;
                            if (int.TryParse(portNumber, NumberStyles.Number, CultureInfo.InvariantCulture, out i32PortNumber))
                            {
                                __MDSPortInfo aPort = new __MDSPortInfo();
                                aPort.m_PortNo = i32PortNumber;
                                aPort.m_Type = drvType;
                                availableSerialPorts.Add(aPort);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (keyA != null)
                    keyA.Close();
            }

            // Remove duplicates. This may happen if some driver for non-MDS devices are installed.
            SortedList<int, __MDSPortInfo> uniqueAvailableSerialPorts = new SortedList<int, __MDSPortInfo>();
            for (int iPort = 0; iPort < availableSerialPorts.Count; iPort++)
            {
                // When a port number appears a second time, the entry already kept is marked
                // unusable and the duplicate is discarded. A first entry with an Unknown driver
                // was never kept, so a later duplicate of it can still be added.
                if (uniqueAvailableSerialPorts.ContainsKey(availableSerialPorts[iPort].m_PortNo))
                {
                    uniqueAvailableSerialPorts[availableSerialPorts[iPort].m_PortNo].m_isOK = false;
                    continue;
                }
                if (availableSerialPorts[iPort].m_Type == __MDSPortInfo.DriverType.Unknown)
                {
                    continue;
                }
                uniqueAvailableSerialPorts.Add(availableSerialPorts[iPort].m_PortNo, availableSerialPorts[iPort]);
            }
            // With no usable driver port there is nothing to match against the USB enumeration.
            if (uniqueAvailableSerialPorts.Count == 0)
            {
                return null;
            }

            // Find MDS
            const string USB_MDS = "VID_04D8&PID_000A";
            // We know what port numbers are connected to Thorlabs devices if the device drivers can be found in the registry.
            List<__MDSPortInfo> mdsPortInfo = new List<__MDSPortInfo>();
            // Only ports that use the driver developed by Thesycon are taken.
            RegistryKey keyB = null;
            try
            {
                // Each subkey under this VID/PID key is one enumerated instance of the device.
                keyB = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USB\\" + USB_MDS);
                if (keyB == null)
                {
                    return null;
                }
                string[] ports = keyB.GetSubKeyNames();
                RegistryKey keyC = null;
                try
                {
                    for (int iPort = 0; iPort < ports.Length; iPort++)
                    {
                        // Each instance key is closed before the next one is opened; the last is
                        // closed in the finally block.
                        if (keyC != null)
                        {
                            keyC.Close();
                            keyC = null;
                        }
                        keyC = keyB.OpenSubKey(ports[iPort]);
                        // Check if the port uses Thesycon driver so that the port can be used.
                        RegistryKey keyD = null;
                        // Only instances that have a Control subkey are considered.
                        keyD = keyC.OpenSubKey("Control");
                        if (keyD != null)
                        {
                            keyD.Close();
                            // If value "Class" equals "Ports"
                            if (keyC.GetValue("Class") != null && keyC.GetValueKind("Class") == RegistryValueKind.String
                              && (keyC.GetValue("Class") as string) == ("Ports"))
                            {
                                // and value "ClassGUID" equals "{4D36E978-E325-11CE-BFC1-08002BE10318}"
                                if (keyC.GetValue("ClassGUID") != null && keyC.GetValueKind("ClassGUID") == RegistryValueKind.String
                                  && ((keyC.GetValue("ClassGUID") as string).ToUpperInvariant()) == ("{4D36E978-E325-11CE-BFC1-08002BE10318}"))
                                {
                                    string portName = string.Empty;
                                    // if value "PortName" has the string 
                                    if (keyC.GetValue("PortName") == null || keyC.GetValueKind("PortName") != RegistryValueKind.String)
                                    {
                                        // The port name is looked for directly on the instance
                                        // first and otherwise under "Device Parameters".
                                        RegistryKey keyE = null;
                                        try
                                        {
                                            keyE = keyC.OpenSubKey("Device Parameters");
                                            // If "Device Parameters" is missing, keyE is null and
                                            // this line throws.
                                            if (keyE.GetValue("PortName") != null && keyE.GetValueKind("PortName") == RegistryValueKind.String)
                                            {
                                                portName = (string)keyE.GetValue("PortName");
                                            }
                                        }
                                        finally
                                        {
                                            if (keyE != null)
                                                keyE.Close();
                                        }
                                    }
                                    else
                                    {
                                        portName = (string)keyC.GetValue("PortName");
                                    }
                                    // parse port number
                                    const string PREFIX = "COM";
                                    if (!string.IsNullOrEmpty(portName) && portName.StartsWith(PREFIX, true, CultureInfo.InvariantCulture))
                                    {
                                        string portNumber = portName.Substring(PREFIX.Length);
                                        int i32PortNumber;
                                        // Only ports already found in SERIALCOMM with a known
                                        // driver are reported, so a stale enumeration entry cannot
                                        // add a port.
                                        if (int.TryParse(portNumber, NumberStyles.Number, CultureInfo.InvariantCulture, out i32PortNumber)
                                          && uniqueAvailableSerialPorts.ContainsKey(i32PortNumber))
                                        {
                                            // The same object is shared with the sorted list, so
                                            // its m_isOK flag carries over.
                                            mdsPortInfo.Add(uniqueAvailableSerialPorts[i32PortNumber]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (keyC != null)
                    {
                        keyC.Close();
                        keyC = null;
                    }
                }
            }
            finally
            {
                if (keyB != null)
                    keyB.Close();
            }

            if (mdsPortInfo.Count == 0)
            {
                return null;
            }

            // wrap up //////////////////////////////////////////////
            int[] portNumbers = new int[mdsPortInfo.Count];
            // Ports still marked usable are placed first and duplicates after them. For example,
            // with 3 usable and 5 duplicated, the result is {3, 5}, and the length equals the
            // number of matches.
            int indexTrucks = 0;
            int i;
            // put the valid ports to the beginning of the list and return
            for (i = 0; i < mdsPortInfo.Count; i++)
            {
                if (mdsPortInfo[i].m_isOK)
                {
                    portNumbers[indexTrucks] = mdsPortInfo[i].m_PortNo;
                    indexTrucks++;
                }
            }
            for (i = 0; i < mdsPortInfo.Count; i++)
            {
                if (!mdsPortInfo[i].m_isOK)
                {
                    portNumbers[indexTrucks] = mdsPortInfo[i].m_PortNo;
                    indexTrucks++;
                }
            }


            return portNumbers;
        }

        /// <summary>
        /// remove all the control chars from a response
        /// </summary>
        /// <param name="response">The response from a switch/lights/speed call</param>
        /// <returns>The purified message
        /// </returns>
        public static string CleanResponse(string response)
        {
            string cleaned = "";
            char[] chars = response.ToCharArray();

            for (int i = 0; i < chars.Length; i++)
            {
                // Only NUL and CR are removed; LF and other control characters stay.
                if (chars[i] != 0x00 && chars[i] != 0x0D) // 0D == '\r' == 13
                {
                    cleaned += chars[i];
                }
            }
            return cleaned;
        }

        /// <summary>
        /// Parses a string like "l1F64.00P0.00"
        /// </summary>
        /// <param name="response">The response</param>
        /// <param name="ChannelId">The channel (LED) identifier</param>
        /// <param name="Frequency">The Light frequency</param>
        /// <param name="Power">The light power</param>
        /// <param name="on">if on = true</param>
        /// <returns>true if parse succeded</returns>
        public static bool ParseChannelResponse(string response, out int ChannelId, out double Frequency, out double Power, out bool on)
        {
            ChannelId = 0;
            Frequency = double.NaN;
            Power = double.NaN;
            on = false;

            // A null response would already throw inside CleanResponse, so the null check after it
            // is never reached that way.
            response = CleanResponse(response);
            if (response == null || response.Length < 1)
            {
                return false;
            }

            int pos1 = response.IndexOf('l');
            if (pos1 < 0)
            {
                return false;
            }
            // The channel id is exactly the one digit after 'l'; an 'l' at the end makes Substring
            // throw.
            if (!int.TryParse(response.Substring(pos1 + 1, 1), out ChannelId))
            {
                return false;
            }

            int pos2 = response.IndexOf('F');
            if (pos2 < 0)
            {
                return false;
            }

            int pos3 = response.IndexOf('P');
            // The layout must be F before P; for "l1F64.00P0.00S1" the frequency is 64.00 and the
            // power 0.00.
            if (pos3 < 0 || pos3 < pos2)
            {
                return false;
            }

            // The state is read either as 'S' followed by 0 or 1, or, when there is no 'S', as a
            // trailing "Off" or "On"; in both forms it must come after P.
            int pos4 = response.IndexOf('S');
            if (pos4 < 0)
            {
                // "Off" is checked before "On", so a reply with both is read as off.
                pos4 = response.IndexOf("Off");
                if (pos4 > 0 && pos4 > pos3)
                {
                    on = false;
                }
                else
                {
                    pos4 = response.IndexOf("On");
                    if (pos4 > 0 && pos4 > pos3)
                    {
                        on = true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (pos4 < pos3)
                {
                    return false;
                }
                int onOffFlag = -1;
                if (!int.TryParse(response.Substring(pos4 + 1, 1), out onOffFlag))
                {
                    return false;
                }
                switch (onOffFlag)
                {
                    case 0:
                        on = false;
                        break;
                    case 1:
                        on = true;
                        break;
                    default:
                        return false;
                }
            }
            // The text between F and P is the frequency and the text between P and the state
            // marker is the power, parsed with the invariant culture.
            if (!double.TryParse(response.Substring(pos2 + 1, pos3 - pos2 - 1)
                , NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite
                , CultureInfo.InvariantCulture, out Frequency))
            {
                return false;
            }
            if (!double.TryParse(response.Substring(pos3 + 1, pos4 - pos3 - 1)
                , NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite
                , CultureInfo.InvariantCulture, out Power))
            {
                return false;
            }
            return true;
        }
    }
}
