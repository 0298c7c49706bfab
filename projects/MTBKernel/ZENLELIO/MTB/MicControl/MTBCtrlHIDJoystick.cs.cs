/*
 * Base component for HID joysticks: it finds a matching USB HID device, reads its input reports
 * and turns the decoded stick deflections and button changes into speed commands for the stage and
 * focus axes and into virtual key commands. Init looks up the device and the stage, focus, zoom
 * and objective components. InitFromHardware opens the device and starts a read loop in which each
 * report is handed to ProcessInputCommand. That virtual method, IsTargetDevice and
 * MergeDeviceToMTBCoordinates are hooks with empty base versions, and their overrides decode
 * reports and call HandleMotion and HandleButton. A timer reopens one axis's command gate per tick
 * in turn, so the move commands per axis are spaced out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Threading;
using log4net;
using System.Timers;
using System.Reflection;
using System.Globalization;
using HidLibrary;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlHIDJoystick : MTBCtrlComponent
    {
        /// <summary>
        /// Usage and usage page numbers from the HID generic desktop tables: joystick (0x04),
        /// multi-axis controller (0x08) and the generic desktop page (0x01).
        /// </summary>
        protected const int HID_USAGE_JOYSTICK = 0x04;
        protected const int HID_USAGE_GENERIC_MULTIAXIS_CONTROLLER = 0x08;
        protected const int HID_USAGE_PAGE_GENERIC = 0x01;

        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so the count is shared by every joystick instance. It picks which axis gate the
        /// next timer tick opens.
        /// </summary>
        private static ulong NumOfGateTimerEvents = 0;

        /// <summary>
        /// The magnification factor for z direction calculated as following.
        /// Outer Joy Stick Radius = Slow Speed(XX microns / 100 ms) x 50 (DEFINE)
        /// z max speed = same XX mm /s
        /// Magnification Factor = z Focus Speed : 0.1 x Joy Stick Speed (if inner is maximum)/ Magnification (5x, for example)
        /// 0.1 (speed in mm/sec)= same XX / 100 ms = Joy Stick Max (same XX) / 5 (Mag)
        /// </summary>
        private const double MagnificationMagicNumber = 0.1;
        /// <summary>
        /// Total round-robin period in milliseconds. Init divides it by the number of axes in use,
        /// so each axis gate reopens about once per this period.
        /// </summary>
        private const int CommandGateTime = 200;

        //////////////////////////////////////////////////////////////
        // Public classes
        public class ButtonMask
        {
            public ButtonMask()
            {
            }

            public ButtonMask(byte b1, byte b2, byte b3, byte b4)
            {
                // Little-endian packing: b1 becomes bits 0-7 and b4 bits 24-31, so bytes
                // 0x05,0,0,0 give mask 0x00000005.
                m_Mask = (UInt32)b1 + ((UInt32)b2 << 8) + ((UInt32)b3 << 16) + ((UInt32)b4 << 24);
            }

            public ButtonMask(ButtonMask toCopy)
            {
                m_Mask = toCopy.Mask;
            }

            private UInt32 m_Mask;
            public UInt32 Mask
            {
                get { return m_Mask; }
                set { m_Mask = value; }
            }

            public void CopyFrom(ButtonMask toCopy)
            {
                m_Mask = toCopy.m_Mask;
            }

            /// <summary>
            /// Returns the 1-based numbers of buttons whose bit was set in previousMask and is
            /// clear now. Example: previous 0x05 and current 0x01 leave only bit 2 changed from set
            /// to clear, giving {3}. Bits that change from clear to set are not reported. An empty
            /// array means no such change.
            /// </summary>
            public byte[] Clicked(ButtonMask previousMask)
            {
                List<byte> clicked = new List<byte>();
                for (byte i = 0; i < 32; i++)
                {
                    if ((previousMask.m_Mask & (1 << i)) != 0 && (m_Mask & (1 << i)) == 0)
                    {
                        clicked.Add((byte)(i + 1));     // 1 based button numbering
                    }
                }
                return clicked.ToArray();
            }
        }

        public class Vector
        {
            public Vector()
            {
            }

            public Vector(int x, int y, int z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }

            public Vector(byte xl, byte xh, byte yl, byte yh, byte zl, byte zh)
            {
                // Each axis is read as a signed 16-bit little-endian value. The shifted high byte
                // is cast back to Int16, so xh=0xFF gives -256, and xl=0xFE then makes x = -2.
                x = (Int16)xl + (Int16)((Int16)xh << 8);
                y = (Int16)yl + (Int16)((Int16)yh << 8);
                z = (Int16)zl + (Int16)((Int16)zh << 8);
            }

            protected int x;
            public int X
            {
                set { x = value; }
                get { return x; }
            }

            protected int y;
            public int Y
            {
                set { y = value; }
                get { return y; }
            }

            protected int z;
            public int Z
            {
                set { z = value; }
                get { return z; }
            }

            public static bool operator == (Vector left, Vector right)
            {
                // Handles null on either side without calling Equals on a null reference. Two
                // nulls are equal.
                if (Object.Equals(left, null))
                {
                    if (Object.Equals(right, null))
                    {
                        return true;
                    }

                    return false;
                }

                return left.Equals(right);
            }

            public static bool operator != (Vector left, Vector right)
            {
                if (Object.Equals(left, null))
                {
                    if (Object.Equals(right, null))
                    {
                        return false;
                    }

                    return true;
                }

                return (!left.Equals(right));
            }

            public override bool Equals(Object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                // Only the three components are compared, so a TranslationVector and a
                // RotationVector with the same numbers are equal.
                Vector other = (Vector)obj;

                if ((this.x == other.x) &&
                    (this.y == other.y) &&
                    (this.z == other.z))
                {
                    return true;
                }

                return false;
            }

            public override int GetHashCode()
            {
                return (this.x.GetHashCode() ^ this.y.GetHashCode() ^ this.z.GetHashCode());
            }

            public override string ToString()
            {
                return String.Format("x:{0} y:{1} z:{2}", x, y, z);
            }

            public bool IsEmpty()
            {
                return (x == 0 && y == 0 && z == 0);
            }

            /// <summary>
            /// Zeroes, in place, each component whose magnitude is below absBorder. A value equal
            /// to the border is kept. With border 10, (9, -10, 3) becomes (0, -10, 0).
            /// </summary>
            public static void HighPass(int absBorder, Vector v)
            {
                v.x = System.Math.Abs(v.x) < absBorder ? 0 : v.x;
                v.y = System.Math.Abs(v.y) < absBorder ? 0 : v.y;
                v.z = System.Math.Abs(v.z) < absBorder ? 0 : v.z;
            }

            /// <summary>
            /// Math.Round uses banker's rounding by default, so scalar 0.5 with x=5 gives 2.5,
            /// which rounds to 2.
            /// </summary>
            public void Multiply(double scalar)
            {
                x = (int)System.Math.Round(scalar * x);
                y = (int)System.Math.Round(scalar * y);
                z = (int)System.Math.Round(scalar * z);
            }

            /// <summary>
            /// Widens lowRange and highRange in place so that they include left. Each component is
            /// tracked on its own. A null left does nothing, and a null range is skipped.
            /// </summary>
            public static void RangeMax(Vector left, Vector lowRange, Vector highRange)
            {
                if (left == null)
                {
                    return;
                }

                if (lowRange != null)
                {
                    if (left.x < lowRange.x)
                    {
                        lowRange.x = left.x;
                    }

                    if (left.y < lowRange.y)
                    {
                        lowRange.y = left.y;
                    }

                    if (left.z < lowRange.z)
                    {
                        lowRange.z = left.z;
                    }
                }

                if (highRange != null)
                {
                    if (left.x > highRange.x)
                    {
                        highRange.x = left.x;
                    }

                    if (left.y > highRange.y)
                    {
                        highRange.y = left.y;
                    }

                    if (left.z > highRange.z)
                    {
                        highRange.z = left.z;
                    }
                }
            }
        }

        public class TranslationVector : Vector
        {
            public TranslationVector()
            {
            }

            public TranslationVector(int x, int y, int z)
                : base(x, y, z)
            {
            }

            public TranslationVector(byte xl, byte xh, byte yl, byte yh, byte zl, byte zh)
                : base(xl, xh, yl, yh, zl, zh)
            {
            }

            public override string ToString()
            {
                return String.Format("Tx:{0} Ty:{1} Tz:{2}", x, y, z);
            }
        }

        public class RotationVector : Vector
        {
            public RotationVector()
            {
            }

            public RotationVector(int x, int y, int z)
                : base(x, y, z)
            {
            }

            public RotationVector(byte xl, byte xh, byte yl, byte yh, byte zl, byte zh)
                : base(xl, xh, yl, yh, zl, zh)
            {
            }

            public override string ToString()
            {
                return String.Format("Rx:{0} Ry:{1} Rz:{2}", x, y, z);
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////
        // Private Types
        private enum AxisType
        {
            /// <summary>
            /// The values double as indexes into m_CommandGateOpen and as bit positions in
            /// m_AxesToUseMask.
            /// </summary>
            X = 0,
            Y = 1,
            Z = 2,
            ZCoarse = 3
        }

        ////////////////////////////////////////////////////////////
        // protected
        protected const int MaxJoystickValueDefine = 500;
        /// <summary>
        /// Used as the divisor when Init derives the per-axis speed scales.
        /// </summary>
        protected int m_MaxJoystickValue;                                   // highest value of joystick ad result
        /// <summary>
        /// GetSpeed subtracts this from the deflection magnitude before using it as an exponent.
        /// </summary>
        protected int m_JoystickValueThreshold;                             // Joystick values below this threshold will not move the specific axis

        protected ButtonMask m_LastButtonMask;
        private TranslationVector m_LastTranslationVector;
        private RotationVector m_LastRotationVector;
        /// <summary>
        /// Last merged axis values that MoveAxis accepted. HandleMotion only issues commands for
        /// axes whose new value differs from these.
        /// </summary>
        protected Vector m_LastMTBCoordinatesVector;
        protected MTBCtrlStage m_Stage = null;
        protected MTBCtrlAxis m_Focus = null;
        protected MTBCtrlAxis m_CoarseFocus = null;
        protected MTBCtrlMicroscopeManager m_MicroscopeManager = null;
        protected MTBCtrlComponent m_MagnificationComponent = null;
        protected IMTBObjectiveChanger m_ObjectiveChanger = null;

        private bool m_EnableStageControl;
        private bool m_EnableFocusControl;
        private string m_CoarseFocusControlString = null;
        protected double m_FineFocusFactor;
        public MTBFocusMode FocusMode { get; set; }

        private List<string> m_ButtonActionIds = null;

        private int m_XYScale;
        private int m_ZScale;
        private int m_CoarseZScale;
        private int m_MaxXYSpeed;
        private int m_MaxZSpeed;
        private int m_MaxCoarseZSpeed;
        private int m_LastXSpeed = 0;
        private int m_LastYSpeed = 0;
        private int m_LastZSpeed = 0;
        private int m_LastCoarseZSpeed = 0;

        private System.Timers.Timer m_CommandGateTimer;
        /// <summary>
        /// One gate per AxisType. The timer sets a gate to 1, and MoveAxis takes it back to 0
        /// atomically before sending a nonzero speed.
        /// </summary>
        private int[] m_CommandGateOpen = new int[4];
        private int m_NumAxesToUse = 0;
        /// <summary>
        /// Bit 0 = X, bit 1 = Y, bit 2 = fine focus, bit 3 = coarse focus, matching the AxisType
        /// values. Init keeps m_NumAxesToUse equal to the number of bits set.
        /// </summary>
        private int m_AxesToUseMask = 0;

        // HID Device
        protected int m_USBVendorID;
        protected List<int> m_USBProductIDs = new List<int>();
        /// <summary>
        /// Product ID under which the device was found, so overrides can tell which model is
        /// attached.
        /// </summary>
        protected int m_USBProductIDUsed = 0;

        protected HidDevice m_HIDJoystick = null;
        /// <summary>
        /// Follows the Inserted and Removed events. While it is false, the report callback stops
        /// asking for more reports.
        /// </summary>
        private bool m_HIDJoystickAttached = false;

        /// <summary>
        /// Indexed by the objective changer position. Index 0 is never loaded from configuration
        /// and stays 1, and XML attributes Pos1..Pos7 fill indexes 1..7.
        /// </summary>
        private double[] m_MagnificationFactorsZ;
        private double[] m_MagnificationFactorsXY;

        public MTBCtrlHIDJoystick(MTBCtrlDevice device) :
            base(device)
        {
            m_LastButtonMask = new ButtonMask();
            m_LastTranslationVector = new TranslationVector();
            m_LastRotationVector = new RotationVector();
            m_LastMTBCoordinatesVector = new Vector();

            m_ButtonActionIds = new List<string>();

            FocusMode = MTBFocusMode.Fine;

            // All factors start at 1, so positions with no configured value leave speeds unscaled
            // by this table.
            m_MagnificationFactorsZ = new double[8] { 1, 1, 1, 1, 1, 1, 1, 1 };
            m_MagnificationFactorsXY = new double[8] { 1, 1, 1, 1, 1, 1, 1, 1 };
        }

        ~MTBCtrlHIDJoystick()
        {
            Dispose(false);
        }

        /// <summary>
        /// Reads the USB IDs, the enabled axes, the focus options, the button actions and the
        /// per-position magnification factors. A missing node or attribute leaves the default
        /// value. Any parse error is rethrown as a configuration MTBException naming this
        /// component.
        /// </summary>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
            {
                return;
            }

            if (log.IsDebugEnabled) { log.Debug("InitFromXML"); }

            base.InitFromXML(node, toCompare);

            try
            {
                XmlNode subNode = node["USB"];
                if (subNode != null)
                {
                    XmlAttribute att = subNode.Attributes["VendorID"];
                    if (att != null)
                    {
                        // Vendor and product IDs are written in the XML as hex without a 0x
                        // prefix, for example "1A2B".
                        m_USBVendorID = int.Parse(att.InnerXml, NumberStyles.AllowHexSpecifier);
                    }

                    foreach (XmlNode xmlProductId in subNode.SelectNodes("ProductID"))
                    {
                        att = xmlProductId.Attributes["Name"];
                        if (att != null)
                        {
                            // Every ProductID element adds one candidate, and Init tries them in
                            // this order.
                            m_USBProductIDs.Add(int.Parse(att.InnerXml, NumberStyles.AllowHexSpecifier));
                        }
                    }
                }

                subNode = node["EnableDevices"];
                if (subNode != null)
                {
                    XmlAttribute att = subNode.Attributes["Stage"];
                    if (att != null)
                    {
                        m_EnableStageControl = bool.Parse(att.InnerXml);
                    }

                    att = subNode.Attributes["Focus"];
                    if (att != null)
                    {
                        m_EnableFocusControl = bool.Parse(att.InnerXml);
                    }
                }

                subNode = node["FineFocusFactor"];
                if (subNode != null)
                {
                    // Invariant culture, so "0.5" is read the same whatever the machine's locale.
                    m_FineFocusFactor = double.Parse(subNode.InnerXml, CultureInfo.InvariantCulture);
                }

                subNode = node["CoarseFocusComponent"];
                if (subNode != null && (!string.IsNullOrEmpty(subNode.InnerXml)))
                {
                    m_CoarseFocusControlString = subNode.InnerXml;
                }

                subNode = node.SelectSingleNode("ButtonAction[@Button='Left']");
                if (subNode != null)
                {
                    // The Left action is added before the Right one, so its list index becomes
                    // virtual key 0 in InitFromHardware. If Left is missing, the Right action
                    // takes index 0.
                    m_ButtonActionIds.Add(subNode.InnerXml);
                }

                subNode = node.SelectSingleNode("ButtonAction[@Button='Right']");
                if (subNode != null)
                {
                    m_ButtonActionIds.Add(subNode.InnerXml);
                }

                subNode = node["MagnificationFactorsZ"];
                if (subNode != null)
                {
                    // Attribute PosN goes to array index N, for N from 1 to 7.
                    for (int i = 0; i < 7; i++)
                    {
                        XmlAttribute att = subNode.Attributes[string.Format("Pos{0}", i + 1)];
                        if (att != null)
                        {
                            m_MagnificationFactorsZ[i + 1] = double.Parse(att.InnerXml, CultureInfo.InvariantCulture);
                        }
                    }
                }

                subNode = node["MagnificationFactorsXY"];
                if (subNode != null)
                {
                    for (int i = 0; i < 7; i++)
                    {
                        XmlAttribute att = subNode.Attributes[string.Format("Pos{0}", i + 1)];
                        if (att != null)
                        {
                            m_MagnificationFactorsXY[i + 1] = double.Parse(att.InnerXml, CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
                                                      MTBExceptionCode.ErrConfigFile,
                                                      ex,
                                                      new object[] { "HIDJoystick \"" + this.Name + "\"" });
            }

            if (toCompare != null && !ConfigurationHasChanged)
            {
                MTBCtrlHIDJoystick savedComp = (MTBCtrlHIDJoystick)toCompare;
            }
        }

        /// <summary>
        /// Searches for the HID device and, if one is found, resolves the controlled components,
        /// works out speed scales and sets up the gate timer. With no device it returns before any
        /// of this, so the axis count stays 0 and HandleMotion does nothing.
        /// </summary>
        public override void Init()
        {
            base.Init();

            m_HIDJoystick = null;

            foreach (int productId in m_USBProductIDs)
            {
                // Only devices with a configured vendor and product ID are enumerated.
                // IsTargetDevice then picks among them, and the base version accepts none.
                var hidDevices = HidDevices.Enumerate(m_USBVendorID, productId);
                foreach(var hidDevice in hidDevices)
                {
                    if (IsTargetDevice(hidDevice))
                    {
                        m_HIDJoystick = hidDevice;
                        m_USBProductIDUsed = productId;
                        break;
                    }
                }
            }

            if (m_HIDJoystick == null)
            {
                return;
            }

            m_MicroscopeManager = (MTBCtrlMicroscopeManager)Device.Root.GetComponentFullConfig("MTBMicroscopeManager");

            m_Stage = (MTBCtrlStage)Device.Root.GetComponentFullConfig("MTBStage");

            m_Focus = (MTBCtrlAxis)Device.Root.GetComponentFullConfig("MTBFocus");

            if (!string.IsNullOrEmpty(m_CoarseFocusControlString))
            {
                m_CoarseFocus = (MTBCtrlAxis)Device.Root.GetComponentFullConfig(m_CoarseFocusControlString);
            }

            m_ObjectiveChanger = (IMTBObjectiveChanger)Device.Root.GetComponentFullConfig("MTBObjectiveChanger");

            // A zoom component is used for magnification when one exists. Otherwise the objective
            // changer is used.
            if ((m_MagnificationComponent = (MTBCtrlComponent)Device.Root.GetComponentFullConfig("MTBZoom")) == null)
            {
                m_MagnificationComponent = (MTBCtrlComponent)m_ObjectiveChanger;
            }

            if (m_EnableFocusControl)
            {
                if (m_Focus != null)
                {
                    m_MaxZSpeed = m_Focus.MaxSpeedADValue;
                    // Speed scale = maximum axis speed / maximum joystick value, rounded. Example:
                    // 5000 / 500 gives m_ZScale = 10.
                    m_ZScale = (int)System.Math.Round((double)m_MaxZSpeed / (double)m_MaxJoystickValue);
                    m_NumAxesToUse++;
                    m_AxesToUseMask |= 0x04;
                }
                if (m_CoarseFocus != null)
                {
                    m_MaxCoarseZSpeed = m_CoarseFocus.MaxSpeedADValue;
                    m_CoarseZScale = (int)System.Math.Round((double)m_MaxCoarseZSpeed / (double)m_MaxJoystickValue);
                    m_NumAxesToUse++;
                    m_AxesToUseMask |= 0x08;
                }
            }

            if (m_EnableStageControl && m_Stage != null)
            {
                m_MaxXYSpeed = ((MTBCtrlAxis)m_Stage.XAxis).MaxSpeedADValue;
                m_XYScale = (int)System.Math.Round((double)m_MaxXYSpeed / (double)m_MaxJoystickValue);
                // X and Y are always enabled together and count as two axes.
                m_NumAxesToUse += 2;
                m_AxesToUseMask |= 0x01;
                m_AxesToUseMask |= 0x02;
            }

            if (m_NumAxesToUse > 0)
            {
                // Integer division: 4 axes give a 50 ms tick, so each gate reopens every 200 ms; 3
                // axes give 66 ms.
                m_CommandGateTimer = new System.Timers.Timer(CommandGateTime / m_NumAxesToUse);
                m_CommandGateTimer.Elapsed += m_CommandGateTimer_Elapsed;
            }
        }

        /// <summary>
        /// Binds the configured button actions to virtual key indexes, checks the device and then
        /// starts event monitoring and reading. It returns false after reporting a configuration
        /// change if the device does not match, and wraps any exception in an MTBException.
        /// </summary>
        public override bool InitFromHardware()
        {
            try
            {
                if (m_MicroscopeManager != null)
                {
                    for (int i = 0; i < m_ButtonActionIds.Count; i++)
                    {
                        // Virtual key i is the same zero-based index HandleButton uses when it
                        // subtracts 1 from a 1-based button number.
                        m_MicroscopeManager.SetKeyLabelCmd(i, m_ButtonActionIds[i]);
                    }
                }

                if (!IsTargetDevice(m_HIDJoystick))
                {
                    ConfigurationHasChanged = true;
                    TraceConfigChanged("Connect to communication port", "failed to connect", "HID Joystick");
                    OnMTBError(MTBExceptionCode.ControlWareMissMatch, MTBResource.Instance.GetResString("errInitFromHW"));
                    return false;
                }

                m_HIDJoystick.OpenDevice();
                m_HIDJoystick.Inserted += m_HIDJoystick_Inserted;
                m_HIDJoystick.Removed += m_HIDJoystick_Removed;
                m_HIDJoystickAttached = true;
                m_HIDJoystick.MonitorDeviceEvents = true;
                // Starts the asynchronous read chain. Each completed report calls
                // OnHIDJoystickReport, which asks for the next report.
                m_HIDJoystick.ReadReport(OnHIDJoystickReport);

                if (m_CommandGateTimer != null)
                {
                    // The gates start opening only once reading has begun.
                    m_CommandGateTimer.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.ControlWareMissMatch, ex);
            }
            return true;
        }

        /// <summary>
        /// Restarts the read chain only when the device changes from detached to attached, so a
        /// repeated Inserted event does not start a second chain.
        /// </summary>
        private void m_HIDJoystick_Inserted()
        {
            bool wasAttached = m_HIDJoystickAttached;
            m_HIDJoystickAttached = true;
            if (!wasAttached)
            {
                m_HIDJoystick.ReadReport(OnHIDJoystickReport);
            }
        }

        private void m_HIDJoystick_Removed()
        {
            m_HIDJoystickAttached = false;
        }

        /// <summary>
        /// Once the device is detached the chain ends here, because no new read is requested.
        /// m_HIDJoystick_Inserted starts it again.
        /// </summary>
        private void OnHIDJoystickReport(HidReport report)
        {
            if (!m_HIDJoystickAttached)
            {
                return;
            }
            ProcessInputCommand(report.GetBytes());

            m_HIDJoystick.ReadReport(OnHIDJoystickReport);
        }

        /// <summary>
        /// Overrides decide whether an enumerated device is the expected joystick. The base accepts
        /// none, so Init finds no device.
        /// </summary>
        protected virtual bool IsTargetDevice(HidDevice hidDevice)
        {
            return false;
        }

        /// <summary>
        /// Overrides decode the raw report bytes and call HandleMotion and HandleButton.
        /// </summary>
        protected virtual void ProcessInputCommand(byte[] dataBytes)
        {
        }

        /// <summary>
        /// Returns the AxisType index of the (offset+1)-th set bit in m_AxesToUseMask. Example:
        /// with mask 0x0C, offset 0 gives 2 (Z) and offset 1 gives 3 (ZCoarse). If fewer bits are
        /// set than offset+1, it returns 0.
        /// </summary>
        private int FindAxisToUse(int offset)
        {
            int axisToUse = 0;
            int usableAxis = 0;
            for (int i = 0; i < 4; i++)
            {
                if ((m_AxesToUseMask & (1 << i)) != 0)
                {
                    usableAxis++;
                    if (usableAxis > offset)
                    {
                        axisToUse = i;
                        break;
                    }
                }
            }
            return axisToUse;
        }

        /// <summary>
        /// The counter is incremented before it is used, so the first tick opens the gate at offset
        /// 1 % m_NumAxesToUse. With stage only (mask 0x03) the ticks go Y, X, Y, X...
        /// Interlocked.Exchange makes the store visible to MoveAxis, which may run on the HID read
        /// thread.
        /// </summary>
        private void m_CommandGateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ++NumOfGateTimerEvents;
            Interlocked.Exchange(ref m_CommandGateOpen[FindAxisToUse((int)(NumOfGateTimerEvents % (ulong)m_NumAxesToUse))], 1);
        }

        /// <summary>
        /// Overrides map the device's translation and rotation onto MTB axes (X, Y, Z). The base
        /// returns a zero vector.
        /// </summary>
        protected virtual Vector MergeDeviceToMTBCoordinates(Vector translation, Vector rotation, out bool fineFocus)
        {
            fineFocus = false;

            return new Vector();
        }

        /// <summary>
        /// Speed grows exponentially with deflection above the threshold. Example: |deflection|
        /// 100, threshold 10, scale 4, factor 1 gives 1.022^90 ≈ 7.09, times 4 ≈ 28. Deflections
        /// below the threshold give a base factor under 1, and no upper limit is applied here.
        /// </summary>
        protected virtual long GetSpeed(int deflectionVal, int speedScale, double magnificationFactor)
        {
            const double SpeedPowBase = 1.022;
            return (long)System.Math.Round(System.Math.Pow(SpeedPowBase, (System.Math.Abs(deflectionVal) - m_JoystickValueThreshold)) * speedScale * magnificationFactor);
        }

        /// <summary>
        /// Called by overrides with new report data. A null vector means that part is unchanged,
        /// and the last one is used instead. Axes whose merged value has not changed are not
        /// commanded. An axis whose command was held back by a closed gate keeps its old stored
        /// value, so the next report retries it.
        /// </summary>
        protected virtual bool HandleMotion(TranslationVector translationVector, RotationVector rotationVector)
        {
            if (m_NumAxesToUse == 0)
            {
                return true;
            }

            bool fineFocus;
            Vector newMTBCoordinatesVector = MergeDeviceToMTBCoordinates(translationVector != null ? translationVector : m_LastTranslationVector,
                                                                         rotationVector != null ? rotationVector : m_LastRotationVector, out fineFocus);

            if (m_EnableFocusControl &&
                newMTBCoordinatesVector.Z != m_LastMTBCoordinatesVector.Z)
            {
                //  coarse focus
                if (m_CoarseFocus != null && FocusMode == MTBFocusMode.MTBFOCUSMODE_COARSE)
                {
                    // Coarse focus is driven with factor 1 and its own scale and speed limit.
                    if (MoveAxis(m_CoarseFocus, newMTBCoordinatesVector.Z, ref m_LastCoarseZSpeed, m_CoarseZScale, m_MaxCoarseZSpeed, 1, ref m_CommandGateOpen[(int)AxisType.ZCoarse]))
                    {
                        m_LastMTBCoordinatesVector.Z = newMTBCoordinatesVector.Z;
                    }
                }
                else if (m_Focus != null)
                {
                    // If FocusMode is coarse but no coarse focus axis exists, the fine focus axis
                    // is driven with factor 1.
                    double magnificationFactor = 1;
                    if (FocusMode != MTBFocusMode.MTBFOCUSMODE_COARSE && m_MagnificationComponent != null && m_ObjectiveChanger != null)
                    {
                        // Factor = 0.1 × table value for the current objective position ÷ total
                        // magnification. Example: table value 1 at 10x gives 0.01, so higher
                        // magnification slows the axis.
                        magnificationFactor = MagnificationMagicNumber * m_MagnificationFactorsZ[(int)m_ObjectiveChanger.Position] / m_MagnificationComponent.MagnificationParameters.TotalMagnification;
                    }

                    if (MoveAxis(m_Focus, newMTBCoordinatesVector.Z, ref m_LastZSpeed, m_ZScale, m_MaxZSpeed, magnificationFactor, ref m_CommandGateOpen[(int)AxisType.Z]))
                    {
                        m_LastMTBCoordinatesVector.Z = newMTBCoordinatesVector.Z;
                    }
                }
            }

            if (m_EnableStageControl && m_Stage != null)
            {
                if (newMTBCoordinatesVector.X != m_LastMTBCoordinatesVector.X)
                {
                    double magnificationFactor = 1;
                    if (FocusMode != MTBFocusMode.MTBFOCUSMODE_COARSE && m_MagnificationComponent != null && m_ObjectiveChanger != null)
                    {
                        magnificationFactor = MagnificationMagicNumber * m_MagnificationFactorsXY[(int)m_ObjectiveChanger.Position] / m_MagnificationComponent.MagnificationParameters.TotalMagnification;
                    }

                    if (MoveAxis((MTBCtrlAxis)m_Stage.XAxis, newMTBCoordinatesVector.X, ref m_LastXSpeed, m_XYScale, m_MaxXYSpeed, magnificationFactor, ref m_CommandGateOpen[(int)AxisType.X]))
                    {
                        m_LastMTBCoordinatesVector.X = newMTBCoordinatesVector.X;
                    }
                }

                if (newMTBCoordinatesVector.Y != m_LastMTBCoordinatesVector.Y)
                {
                    double magnificationFactor = 1;
                    if (FocusMode != MTBFocusMode.MTBFOCUSMODE_COARSE && m_MagnificationComponent != null && m_ObjectiveChanger != null)
                    {
                        magnificationFactor = MagnificationMagicNumber * m_MagnificationFactorsXY[(int)m_ObjectiveChanger.Position] / m_MagnificationComponent.MagnificationParameters.TotalMagnification;
                    }

                    if (MoveAxis((MTBCtrlAxis)m_Stage.YAxis, newMTBCoordinatesVector.Y, ref m_LastYSpeed, m_XYScale, m_MaxXYSpeed, magnificationFactor, ref m_CommandGateOpen[(int)AxisType.Y]))
                    {
                        m_LastMTBCoordinatesVector.Y = newMTBCoordinatesVector.Y;
                    }
                }
            }

            // Stored only after motion handling, so the merge above always sees the previous
            // vectors for parts missing from this call.
            if (translationVector != null)
            {
                m_LastTranslationVector = translationVector;
            }

            if (rotationVector != null)
            {
                m_LastRotationVector = rotationVector;
            }

            return true;
        }

        /// <summary>
        /// A zero value stops the axis at once, whether or not the gate is open. A nonzero value
        /// needs the gate, which is closed again on use. Its speed is capped at maxSpeed, given the
        /// sign of val and multiplied by the axis's InvertDirectionSimulated. A move command is
        /// sent only when the result differs from lastSpeed. Returns false only when the gate was
        /// closed.
        /// </summary>
        private bool MoveAxis(MTBCtrlAxis axis, int val, ref int lastSpeed, int speedScale, int maxSpeed, double magnificationFactor, ref int commandGate)
        {
            bool bHandled = false;
            if (val == 0)
            {
                MTBMonitor.Instance.SendMessage(string.Format("{0}-Speed: {1}", axis.Name, 0));
                axis.MoveCmdRaw(0);
                lastSpeed = 0;
                bHandled = true;
            }
            else if (Interlocked.Exchange(ref commandGate, 0) == 1)
            {
                Int64 speed = GetSpeed(val, speedScale, magnificationFactor);
                if (speed > maxSpeed)
                {
                    speed = maxSpeed;
                }

                if (val < 0)
                {
                    speed *= -1;
                }

                speed *= axis.InvertDirectionSimulated;

                if (speed != lastSpeed)
                {
                    MTBMonitor.Instance.SendMessage(string.Format("{0}-Speed: {1}", axis.Name, speed));
                    axis.MoveCmdRaw((int)speed);
                    lastSpeed = (int)speed;
                }
                bHandled = true;
            }
            return bHandled;
        }

        /// <summary>
        /// Runs one virtual key command for each button whose bit changed from set to clear since
        /// the last call. It then stores the current mask for the next comparison. Returns false
        /// without storing anything when there is no microscope manager.
        /// </summary>
        protected virtual bool HandleButton(ButtonMask buttonMask)
        {
            if (m_MicroscopeManager == null)
            {
                return false;
            }

            byte[] newlyPressedButtons = buttonMask.Clicked(m_LastButtonMask);
            foreach (byte pressedButton in newlyPressedButtons)
            {
                // Button numbers from Clicked are 1-based, and the virtual key indexes set in
                // InitFromHardware are 0-based.
                m_MicroscopeManager.ExecuteVirtualKeyCmd(pressedButton - 1, MTBCmdSetModes.Default, -1);
            }

            // Copies the values, so the caller's mask can be reused without changing the stored
            // state.
            m_LastButtonMask.CopyFrom(buttonMask);
            return true;
        }

        /// <summary>
        /// Stops the gate timer, and if the device is open turns off event monitoring and clears
        /// the attached flag, which ends the report read chain. Exceptions are swallowed, and
        /// base.Dispose runs in the finally block either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled) { log.Debug("Dispose"); }

                if (m_CommandGateTimer != null)
                {
                    m_CommandGateTimer.Enabled = false;
                }

                if (m_HIDJoystick != null && m_HIDJoystick.IsOpen)
                {
                    m_HIDJoystick.MonitorDeviceEvents = false;
                    m_HIDJoystickAttached = false;
                }
            }
            catch
            {
                return;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
