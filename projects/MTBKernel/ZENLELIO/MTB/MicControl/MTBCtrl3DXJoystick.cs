/*
 * Makes a six-axis HID input device usable as a stage and focus controller. IsTargetDevice picks
 * the device by vendor ID and HID usage. ProcessInputCommand splits each input report into
 * translation, rotation or button data, which the base class's HandleMotion and HandleButton
 * receive. MergeDeviceToMTBCoordinates turns that motion into an X/Y/Z command vector, scaled by
 * per-axis sensitivities read in InitFromXML. A configured activity LED is switched on in
 * InitFromHardware and off in Dispose; the public SwitchLED only acts when the configuration has
 * not enabled the LED.
 */
using System;
using System.Xml;
using System.Globalization;
using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrl3DXJoystick : MTBCtrlHIDJoystick
	{
		#region Log4Net
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

        /// <summary>
        /// The values are 1, 2 and 3, the same report IDs that ProcessInputCommand switches on as
        /// literals.
        /// </summary>
        public enum RAWJoystickEventType : int
        {
            TranslationVector = 0x01,
            RotationVector,
            ButtonReport
        };

        private const int LOGITECH_3DX_VID = 0x46D;

        /// <summary>
        /// When true, the LED stays under configuration control: on after hardware init, off at
        /// dispose, and SwitchLED does nothing.
        /// </summary>
        private bool m_EnableActivityLED;

        /// <summary>
        /// Per-axis gains used in MergeDeviceToMTBCoordinates; each starts at 0.0, so an axis whose
        /// attribute is missing from the configuration always contributes zero.
        /// </summary>
        private double m_TxSensitivity;
        private double m_TySensitivity;
        private double m_TzSensitivity;
        private double m_RxSensitivity;
        private double m_RySensitivity;
        private double m_RzSensitivity;

        public MTBCtrl3DXJoystick(MTBCtrlDevice device)
            : base(device)
        {
            m_MaxJoystickValue = MaxJoystickValueDefine;
            // Every translation and rotation report is passed through Vector.HighPass with this
            // threshold.
            m_JoystickValueThreshold = 30;
        }

        public void SwitchLED(bool on)
        {
            if (m_EnableActivityLED)
                return;
            // activate only, if not activated via configuration
            SwitchLEDCmd(on); 
        }

        /// <summary>
        /// Opens a new handle to the device path on each call, writes a two-byte report and closes
        /// the handle; it returns silently when no device is connected and logs failures instead of
        /// throwing them.
        /// </summary>
        private void SwitchLEDCmd(bool on)
        {
             if (m_HIDJoystick == null || !m_HIDJoystick.IsConnected) return;

             IntPtr handle;

             // open control pipe (GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE, OPEN_EXISTING)
             if ((handle = NativeMethods.CreateFile(m_HIDJoystick.DevicePath,
                                                    0xC0000000u,
                                                    3u,
                                                    IntPtr.Zero,
                                                    3u,
                                                    0u,
                                                    IntPtr.Zero)) == IntPtr.Zero || handle == new IntPtr(-1))
             {
                 int nError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                 if (log.IsErrorEnabled) log.Error(string.Format("SwitchLED - Failed to create handle to access 3Dx device: 0x{0:X}", nError));
                 return;
             }

             // write to device
             byte[] cmdLEDOn = { 0x04, (byte)(on ? 0x01 : 0x00) };
             uint dwWritten;
             // A failed write is only logged; execution falls through, so the handle is still
             // closed afterwards.
             if (!NativeMethods.WriteFile(handle, cmdLEDOn, 2, out dwWritten, IntPtr.Zero))
             {
                 int nError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                 if (log.IsErrorEnabled) log.Error(string.Format("SwitchLED - Failed to access 3Dx device: 0x{0:X}", nError));
             }

             // we don't need to wait for completion, it is no situation where two parallel
             // calls are possible..
             NativeMethods.CloseHandle(handle);
        }

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
             // A null node returns before the base class reads its part of the configuration.
             if (node == null) return;

             if (log.IsDebugEnabled) log.Debug("InitFromXML");

             base.InitFromXML(node, toCompare);

            // values for this device
            try
            {
                XmlNode N;

                // Boolean.Parse accepts only true or false, ignoring case; any other text throws
                // and is wrapped below.
                N = node["EnableDevices"];
                if (N != null)
                {
                    XmlAttribute A = N.Attributes["ActivityLED"];
                    if (A != null)
                        m_EnableActivityLED = Boolean.Parse(A.InnerXml);
                }
                // Invariant culture makes "0.5" parse the same under any locale; an absent
                // attribute leaves that axis's earlier value in place.
                N = node["AxisSensitivity"];
                if (N != null)
                {
                    XmlAttribute A = N.Attributes["Tx"];
                    if (A != null)
                        m_TxSensitivity = Double.Parse(A.InnerXml, CultureInfo.InvariantCulture);
                    A = N.Attributes["Ty"];
                    if (A != null)
                        m_TySensitivity = Double.Parse(A.InnerXml, CultureInfo.InvariantCulture);
                    A = N.Attributes["Tz"];
                    if (A != null)
                        m_TzSensitivity = Double.Parse(A.InnerXml, CultureInfo.InvariantCulture);
                    A = N.Attributes["Rx"];
                    if (A != null)
                        m_RxSensitivity = Double.Parse(A.InnerXml, CultureInfo.InvariantCulture);
                    A = N.Attributes["Ry"];
                    if (A != null)
                        m_RySensitivity = Double.Parse(A.InnerXml, CultureInfo.InvariantCulture);
                    A = N.Attributes["Rz"];
                    if (A != null)
                        m_RzSensitivity = Double.Parse(A.InnerXml, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                // Any parse failure in this block is rethrown as an MTBException with code
                // ErrConfigFile; it names this joystick and keeps the original exception as the
                // inner one.
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
                                       MTBExceptionCode.ErrConfigFile, 
                                       ex, 
                                       new object[] { "3DXJoystick \"" + Name + "\"" });
            }
            if (toCompare != null && !ConfigurationHasChanged)
            {
                MTBCtrl3DXJoystick C = (MTBCtrl3DXJoystick)toCompare;
            }
        }

        public override bool InitFromHardware()
        {
            // If the base class fails to connect, the method returns false and the LED is left
            // untouched.
            if (!base.InitFromHardware()) return false;

            try
            {
                if (m_EnableActivityLED)
                {
                    SwitchLEDCmd(true);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the LED command are reported as ControlWareMissMatch.
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
                                       MTBExceptionCode.ControlWareMissMatch,
                                       ex);
            }

            return true;
        }

        protected override bool IsTargetDevice(HidLibrary.HidDevice hidDevice)
        {
            if (hidDevice == null)
                return false;
            // is 3Dx device - check VendorID (Logitec), check UsagePage (0x01 - Device Controls) & Usage (0x08 - Multi-Axis)
            return hidDevice.Attributes.VendorId == LOGITECH_3DX_VID && hidDevice.Capabilities.UsagePage == 1 &&
                hidDevice.Capabilities.Usage == 0x08;
        }

        protected override void ProcessInputCommand(byte[] dataBytes)
        {
            base.ProcessInputCommand(dataBytes);

            // Reports shorter than seven bytes are dropped after the base class has seen them.
            if (dataBytes.Length < 7) return;

            byte inputReportId = dataBytes[0];

            switch (inputReportId)
            {
                case 01:
                    TranslationVector translation;
                    // translation report
                    if (dataBytes.Length == 7) // depending on the variant of 3Dx product used
                    {
                        translation = new TranslationVector(dataBytes[1], dataBytes[2],
                            dataBytes[3], dataBytes[4],
                            dataBytes[5], dataBytes[6]);

                        Vector.HighPass(m_JoystickValueThreshold, translation);

                        HandleMotion(translation, null);
                    }
                    else
                    {
                        translation = new TranslationVector(dataBytes[1], dataBytes[2],
                            dataBytes[3], dataBytes[4],
                            dataBytes[5], dataBytes[6]);

                        RotationVector rotation = new RotationVector(dataBytes[7], dataBytes[8],
                            dataBytes[9], dataBytes[10],
                            dataBytes[11], dataBytes[12]);

                        Vector.HighPass(m_JoystickValueThreshold, translation);
                        Vector.HighPass(m_JoystickValueThreshold, rotation);

                        HandleMotion(translation, rotation);
                    }
                    break;
                case 02:
                    // rotation report
                    RotationVector rotation1 = new RotationVector(dataBytes[1], dataBytes[2],
                            dataBytes[3], dataBytes[4],
                            dataBytes[5], dataBytes[6]);

                    Vector.HighPass(m_JoystickValueThreshold, rotation1);

                    HandleMotion(null, rotation1);
                    break;
                case 03:     // button report
                    // Bytes 1 to 4 form the button mask; HandleButton compares it with earlier
                    // button state.
                    ButtonMask buttonMask = new ButtonMask(dataBytes[1], dataBytes[2], dataBytes[3], dataBytes[4]);

                    HandleButton(buttonMask);
                    break;
                // Any other report ID is ignored.
                default:
                    break;
            }
        }

        protected override Vector MergeDeviceToMTBCoordinates(Vector translation, Vector rotation, out bool fineFocus)
        {
            Vector cmdVec = new ZENLELIO.MTB.MicControl.MTBCtrlHIDJoystick.Vector();
            fineFocus = false;

            int devTx, devRx;
            // The previous command vector decides which axes are evaluated: if it moved X or Y,
            // only the XY block runs; if it moved Z, only the Z block runs; if it moved both, both
            // run; if it moved neither, both run and one group is dropped below.
            bool xyAvailable = (m_LastMTBCoordinatesVector.X != 0) || (m_LastMTBCoordinatesVector.Y != 0);
            bool zAvailable = (m_LastMTBCoordinatesVector.Z != 0);

            if (xyAvailable || !zAvailable)
            {
                // For XY: Nearly 90° between the 3Dx joystick and the stage - thus we consider Tx as well as Ry for movement along x, Ty and Rx for movement along y.
                //         Take the maximum to avoid that the ball movement is too unsensitive within given threshold.
                devTx = (int)Math.Round(m_TxSensitivity * translation.X);
                // Ry is negated so that tilting and sliding the cap point the same way along X.
                devRx = (int)Math.Round(m_RySensitivity * -rotation.Y);
                // The larger magnitude wins, and on a tie rotation is used; e.g. gains of 1 with
                // translation.X = 100 and rotation.Y = -40 give devTx = 100 and devRx = 40, so X =
                // 100.
                if (Math.Abs(devTx) > Math.Abs(devRx))
                    cmdVec.X = devTx;
                else
                    cmdVec.X = devRx;

                devTx = (int)Math.Round(m_TySensitivity * translation.Y);
                devRx = (int)Math.Round(m_RxSensitivity * rotation.X);
                if (Math.Abs(devTx) > Math.Abs(devRx))
                    cmdVec.Y = devTx;
                else
                    cmdVec.Y = devRx;
            }

            if (zAvailable || !xyAvailable)
            {
                // For Z-axis - take the maximum join to get enough sensitivity on Z axis
                devTx = (int)Math.Round(m_TzSensitivity * translation.Z);
                devRx = (int)Math.Round(m_RzSensitivity * rotation.Z);
                // When rotation wins, including a tie such as both being zero, fineFocus is set,
                // and the Z value is later scaled by m_FineFocusFactor.
                if (Math.Abs(devTx) > Math.Abs(devRx))
                    cmdVec.Z = devTx;
                else
                {
                    cmdVec.Z = devRx;
                    fineFocus = true;
                }
            }

            // With X = 100, Y = 0 and Z = 150, 10000 is not greater than 22500 / 2 = 11250
            // (integer division), so X and Y are cleared and only Z moves; with all three at zero,
            // X and Y are cleared as well.
            if (!zAvailable && !xyAvailable)
            {
                // First command - determine initial movement vector
                if (cmdVec.X * cmdVec.X + cmdVec.Y * cmdVec.Y > cmdVec.Z * cmdVec.Z / 2)
                    cmdVec.Z = 0;
                else
                    cmdVec.X = cmdVec.Y = 0;
            }

            // FineFocus factor?
            if (fineFocus && (cmdVec.Z != 0))
                cmdVec.Z = (int)Math.Round(m_FineFocusFactor * cmdVec.Z);

            // Z is scaled by m_FineFocusFactor only when it came from rotation and survived the
            // first-command choice above.
            return cmdVec;
        }

        /// <summary>
        /// Errors while switching the LED off are swallowed, because the device may already be
        /// gone; the finally block makes sure base.Dispose always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled) log.Debug("Dispose");

                if (m_EnableActivityLED)
                {
                    SwitchLEDCmd(false);
                }
            }
            catch
            {
                // device is not available anymore
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
	}
}
