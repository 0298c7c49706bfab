/*
 * Initializes a MAC controller from hardware and gives raw command access to it.
 * InitDeviceFromHardware first looks for another MAC device in the full configuration on the same
 * connection. It copies that device's result if one is found, so that only one instance sends the
 * version query. Otherwise it sends "VER", reads the model and version from the reply and, for a
 * MAC6000, also reads a date. ReadModuleInfo and the MAC6000 send methods wrap the port's
 * low-level and MAC6000 commands; IsSameConnection decides which instances count as sharing a
 * port.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using BelbeNia;
using log4net;
using ZENLELIO.MTB.MicControl;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Simulation;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlDeviceMac : MTBCtrlDeviceMacBase
    {
        static private readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The two flags are read by sibling instances through IsHardwareInitialized and
        /// InitializationFailed. Both stay false until this instance has tried hardware
        /// initialization.
        /// </summary>
        private bool m_bIsInitialized = false;
        private bool m_bInitializationFailed = false;

        public MTBCtrlDeviceMac(MTBCtrlRoot root) : base(root)
        {
            m_IsCan29 = false;
            m_bIsInitialized = false;
            m_bInitializationFailed = false;

            m_ApplicationNameDefine = "MAC";
        }

        public override void Init()
        {
            if (log.IsDebugEnabled)
                log.Debug("Init");
            base.Init();
            if (Simulated)
            {
                ((MTBSimDeviceMac)SimulationDevice).Init();
            }
        }

        protected override Boolean InitDeviceFromHardware()
        {
            // Because MAC accepts only commands in one main loop polled every 10 milliseconds and
            // therefore no reply could be given out of this loop, we have to avoid reply 
            // messages because of commands generated from another device.
            // Therefore the version command will only be send if it is the first MAC instance 
            // in the full config.
            MTBCtrlRoot root = (MTBCtrlRoot)GetRoot();

            // Devices are checked in full-config order. A sibling on the same connection that has
            // not tried yet is skipped rather than waited for, so the first instance to reach the
            // query sends it and later ones reuse its outcome.
            for (Int32 deviceNo = 0; deviceNo < GetRoot().GetDeviceCountFullConfig(); deviceNo++)
            {
                MTBCtrlDevice device = (MTBCtrlDevice)root.GetDeviceFullConfig(deviceNo);
                if ((device is MTBCtrlDeviceMac) && (this != device))
                {
                    MTBCtrlDeviceMac dev = (MTBCtrlDeviceMac)device;
                    if (dev.IsSameConnection(m_CanPort))
                    {
                        if (dev.IsHardwareInitialized)
                        {
                            m_ApplicationName = dev.GetApplicationName();
                            m_ApplicationVersion = dev.ApplicationVersion;
                            m_ApplicationVersionString = dev.GetApplicationVersion();
                            m_ApplicationDateString = dev.GetApplicationDate();
                            m_bIsInitialized = true;
                            return true;
                        }
                        else if (dev.InitializationFailed)
                        {
                            m_Accessibility &= ~MTBAccessibility.Hardware;
                            ConfigurationHasChanged = true;
                            m_bInitializationFailed = true;
                            return false;
                        }
                    }
                }
            }

            Boolean bMacOk = false;
            String reply = null;

            if (m_CanPort.IsConnected && m_CanPort.SendReadMacHighLevel("VER", out reply, CanProcID))
            {
                // Split on whitespace and commas. The model is recognized only
                // when "Version" and a model name appear as separate words.
                String[] answers = reply.Split(new char[] { ' ', '\t', '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries);
                // The reply is only accepted when it contains the separate word "Version" and one
                // of the two model names, with MAC6000 checked before MAC5000.
                if (Array.IndexOf(answers, "Version") >= 0)
                {
                    if (Array.IndexOf(answers, "MAC6000") >= 0)
                    {
                        m_ApplicationName = "MAC6000";
                        bMacOk = true;
                    }
                    else if (Array.IndexOf(answers, "MAC5000") >= 0)
                    {
                        m_ApplicationName = "MAC5000";
                        bMacOk = true;
                    }

                    if (bMacOk)
                    {
                        //MAC5000 V1.21a
                        //MAC5000 V1.72l
                        foreach (String answer in answers)
                        {
                            float flValue;
                            // The version is taken from the first token made only of digits and a
                            // decimal point. A token such as "1.21" is accepted, while "V1.21a" is
                            // not, and neither is a model name with letters. If no token parses,
                            // the name is kept but the version stays at its prior value.
                            if (float.TryParse(answer, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out flValue))
                            {
                                m_ApplicationVersion = flValue;
                                m_ApplicationVersionString = answer;
                                break;
                            }
                        }
                    }

                    // The one-second pause follows any reply containing "Version", even when the
                    // model was not recognized.
                    Thread.Sleep(1000);
                }

                if ((bMacOk) && (m_ApplicationName == "MAC6000"))
                {
                    // Just to be sure...
                    HighLevelSendCommand("report off");
                    Thread.Sleep(1000);

                    // If it is the very fist MAC6000 do the following.
                    byte[] bytes;
                    // The date read is optional. If the command fails or returns fewer than four
                    // bytes, the date string is simply left unset and initialization still
                    // succeeds.
                    if (MAC6000SendReadCommand(32, 84, 0x02, new byte[] { }, out bytes))
                    {
                        if (bytes.Length >= 4)
                        {
                            Int32 nDay = (Int32)bytes[0];
                            Int32 nMonth = (Int32)bytes[1];
                            // The year is little-endian across bytes 2 and 3, e.g. 4 and 1 give 4
                            // + 256 = 260. An invalid day, month or year makes the DateTime
                            // constructor throw here.
                            Int32 nYear = (Int32)bytes[2] + 256 * (Int32)bytes[3];
                            DateTime dt = new DateTime(nYear, nMonth, nDay);
                            m_ApplicationDateString = dt.ToString("d", CultureInfo.InvariantCulture.DateTimeFormat);
                        }
                    }
                }
            }

            // A disconnected port, a failed send, or an unrecognized reply all leave bMacOk false
            // and mark this instance as failed.
            m_bIsInitialized = bMacOk;

            if (!m_bIsInitialized)
            {
                m_Accessibility &= ~MTBAccessibility.Hardware;
                ConfigurationHasChanged = true;
                m_bInitializationFailed = true;
            }

            return m_bIsInitialized;
        }

        /// <summary>
        /// Two ports match only when both are non-null and have the same type and number. RS232
        /// ports must also agree on baud rate, parity and data bits. USB ports match on number
        /// alone, and any other port type never matches, so each such instance queries its own
        /// hardware.
        /// </summary>
        public bool IsSameConnection(Port canPort)
        {
            if ((null == m_CanPort) || (null == canPort))
                return false;

            if ((m_CanPort.PortType != canPort.PortType)
             || (m_CanPort.PortNumber != canPort.PortNumber))
             return false;

            switch (m_CanPort.PortType)
            {
                case CZCom_PortType.CZCom_PortType_RS232:
                    return (m_CanPort.Baudrate == canPort.Baudrate)
                        && (m_CanPort.Parity == canPort.Parity)
                        && (m_CanPort.DataBits == canPort.DataBits);
                case CZCom_PortType.CZCom_PortType_USB:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsHardwareInitialized
        {
            get { return m_bIsInitialized; }
        }
        public bool InitializationFailed
        {
            get { return m_bInitializationFailed; }
        }

        public Boolean ReadModuleInfo(byte DeviceAddress,
                                      out String Identification,
                                      out Byte Switches,
                                      out Single Version,
                                      out DateTime Date)
        {
            Identification = "";
            Switches = 0;
            Version = 0;
            Date = new DateTime();

            Byte[] Data;
            Byte[] Data2;

            // read identification, switches and version
            Byte[] buffer = new Byte[] { DeviceAddress, 105, 6, s_CommandEnd };
            // The same request is sent twice, and the two replies are told apart below by their
            // first byte.
            if (!LowLevelSendReadCommand(buffer, 6, out Data))
                return false;

            if (!LowLevelSendReadCommand(buffer, 6, out Data2))
                return false;

            try
            {
                // try to fix a weird commands mixup in can layer
                if (Data[0] == '0')
                {
                    Byte[] tmp = Data;
                    Data = Data2;
                    Data2 = tmp;
                }

                // check for serial number
                if (Data2[0] != '0')
                    return false;

                // decode date
                Int32 year = (Data2[3] > 50) ? 1900 + Data2[3] : 2000 + Data2[3];
                Date = new DateTime(year, Data2[1], Data2[2]);

                // decode identification
                char[] ident = new char[5];
                for (Int32 i = 0; i < 5; i++)
                    ident[i] = Convert.ToChar(Data[i]);
                Identification = new String(ident);

                // decode switches
                Switches = Data[5];

                // decode version
                Version = (Single)(Data2[4] / 10.0);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public Boolean MAC6000SendCommand(byte DeviceAddress, byte CommandCode, Int32 Index, Byte[] data)
        {
            // Index is narrowed to a short before it reaches the port.
            return m_CanPort.SendMac6000(DeviceAddress, CommandCode, (short)Index, data, CanProcID);
		}

        public Boolean MAC6000SendReadCommand(byte DeviceAddress, byte CommandCode, Int32 Index, Byte[] data, out Byte[] answer)
        {
            answer = null;
            object a;

            // The port returns the answer as an object, so its type has to be checked before use.
            Boolean result = m_CanPort.SendReadMac6000(DeviceAddress, CommandCode, (short)Index, data, out a, CanProcID);
            if (result)
            {
                // A successful send whose answer is null or not exactly a byte array is reported
                // as failure, with answer left null.
                if ((a != null) && (a.GetType() == typeof(byte[])))
                {
                    answer = (byte[])a;
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }
    }
}
