using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using log4net;
using System.Reflection;

using ZENLELIO.MTB.Api;
using System.Collections;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// MTB Interface implementation for LEDArray.
    /// </summary>
    public class MTBCtrlLEDArray : MTBCtrlCan29Lamp, IMTBLEDArray
    {
        /// <summary>
        /// The log system object instantiation.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Component of the LEDArray.
        /// </summary>
        private MTBCtrlComponentLEDArray m_BaseLEDArrayComponent;

        /// <summary>
        /// The type of the LEDArray.
        /// </summary>
        private MTBLEDArrayType m_LEDArrayType;
        /// <summary>
        /// The current operating mode of the LEDArray.
        /// </summary>
        private MTBLEDArrayOperationMode m_OperationMode;

        /// <summary>
        /// The contrast type to apply to the pattern, if any.
        /// </summary>
        private MTBLEDArrayContrastType m_ContrastType;
        /// <summary>
        /// The numerical aperture of the pattern formed by the LEDs.
        /// </summary>
        private Single m_NumericalAperture;
        /// <summary>
        /// The pattern angle representing the orientation of the pattern. (anti-clockwise angle degree starting right).
        /// </summary>
        private UInt16 m_PatternAngle;
        /// <summary>
        /// The numerical aperture of the inner, absent ring of LEDs.
        /// </summary>
        private Single m_NumericalApertureInnerRing;
        /// <summary>
        /// The light intensity of the red LEDs.
        /// </summary>
        private Byte m_RGBRed;
        /// <summary>
        /// The light intensity of the green LEDs.
        /// </summary>
        private Byte m_RGBGreen;
        /// <summary>
        /// The light intensity of the blue LEDs.
        /// </summary>
        private Byte m_RGBBlue;

        /// <summary>
        /// The amount of sub-patterns.
        /// </summary>
        private Byte m_SubPatternCount;
        /// <summary>
        /// Currently selected sub-pattern.
        /// </summary>
        private Byte m_SelectedSubPattern;

        /// <summary>
        /// Represents on LEDArray trigger buffer entry.
        /// </summary>
        class TriggerBufferEntry
        {
            /// <summary>
            /// The number of the sub-pattern that shall be used.
            /// </summary>
            private byte m_SubPatternNumber;
            /// <summary>
            /// The 12bit brightness value to use.
            /// </summary>
            private Int32 m_Brightness;
            /// <summary>
            /// The duration of the sub-pattern.
            /// </summary>
            private UInt32 m_Duration;

            /// <summary>
            /// Values are stored unchecked; sub-pattern 255 is accepted and makes the entry
            /// invalid.
            /// </summary>
            public TriggerBufferEntry(byte subPatternNumber, Int32 brightness, UInt32 duration)
            {
                m_SubPatternNumber = subPatternNumber;
                m_Brightness = brightness;
                m_Duration = duration;
            }

            public Byte SubPatternNumber { get { return m_SubPatternNumber; } set { m_SubPatternNumber = value; } }
            public Int32 Brightness { get { return m_Brightness; } set { m_Brightness = value; } }
            public UInt32 Duration { get { return m_Duration; } set { m_Duration = value; } }

            /// <summary>
            /// Sub-pattern 255 marks the end of the buffer. StartMonitoring stops reading at the
            /// first such entry, and SetTriggerBufferEntry stores it as (255, 0, 0).
            /// </summary>
            public Boolean IsValid { get { if (m_SubPatternNumber == 255) return false; else return true; } }

            /// <summary>
            /// Implements equal operator for trigger buffer entries.
            /// </summary>
            /// <param name="left">Left hand value to compare.</param>
            /// <param name="right">Right hand value to compare.</param>
            /// <returns>True if they match.</returns>
            public static bool operator ==(TriggerBufferEntry left, TriggerBufferEntry right)
            {
                // object.Equals is used because comparing with == here would call this operator
                // again and recurse.
                if (object.Equals(left, null))
                {
                    if (object.Equals(right, null))
                    {
                        return true;
                    }
                    return false;
                }
                // A non-null left side defers to Equals, which compares all three fields.
                return left.Equals(right);
            }

            /// <summary>
            /// Implements not equal operator for trigger buffer entries.
            /// </summary>
            /// <param name="left">Left hand value to compare.</param>
            /// <param name="right">Right hand value to compare.</param>
            /// <returns>True if they don't match.</returns>
            public static bool operator !=(TriggerBufferEntry left, TriggerBufferEntry right)
            {
                // Must stay the exact negation of ==.
                if (object.Equals(left, null))
                {
                    if (object.Equals(right, null))
                    {
                        return false;
                    }
                    return true;
                }
                return !left.Equals(right);
            }

            /// <summary>
            /// Value equality over sub-pattern, brightness and duration.
            /// OnTriggerBufferEntryChanged uses it to skip events when a received entry matches the
            /// cache.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                TriggerBufferEntry tbe = (TriggerBufferEntry)obj;

                if (tbe.m_SubPatternNumber != m_SubPatternNumber)
                    return false;
                if (tbe.m_Brightness != m_Brightness)
                    return false;
                if (tbe.m_Duration != m_Duration)
                    return false;

                return true;
            }

            public override int GetHashCode()
            {
                // Built from the same three fields as Equals, so equal entries always hash alike.
                return m_SubPatternNumber.GetHashCode() ^ m_Brightness.GetHashCode() ^ m_Duration.GetHashCode();
            }
        }

        /// <summary>
        /// Trigger buffer of this LEDArray.
        /// </summary>
        private Dictionary<Int32, TriggerBufferEntry> m_TriggerBuffer;
        /// <summary>
        /// Selected Byte of entry buffer, dereferenced by this LEDArray.
        /// </summary>
        private Byte m_TriggerBufferPointer;
        /// <summary>
        /// Indicates how the positive edge of the trigger signal is to be interpreted.
        /// </summary>
        private Byte m_InvertTrigger;


        /// <summary>
        /// The target operation mode to be set.
        /// </summary>
        Byte m_TargetOperationMode;
        /// <summary>
        /// Indicates whether an operation mode has been requested for setting.
        /// </summary>
        Boolean m_OperationModeChanging;
        /// <summary>
        /// Indicates whether an operation mode event notification has been received for current target operation mode.
        /// </summary>
        Boolean m_OperationModeEventReceived;
        /// <summary>
        /// Indicates whether an operation mode completion has been received for current target operation mode.
        /// </summary>
        Boolean m_OperationModeCompletionReceived;


        /// <summary>
        /// The constructor of MTBCtrlLEDArray.
        /// </summary>
        /// <param name="device">A Device that is associated to this class.</param>
        public MTBCtrlLEDArray(MTBCtrlDevice device)
            : base(device)
        {
            // Initializes the Component
            m_BaseLEDArrayComponent = new MTBCtrlComponentLEDArray(this);
            // On/off switching is supported through SetOnOffCmd and ReadOnOff; remote and 3200K
            // are not.
            m_LampType = MTBLampType.LEDARRAY;
            m_HasRemote = false;
            m_Has3200K = false;
            m_HasOnOff = true;

            // Keyed by entry number and filled by reads, monitoring and incoming entry
            // notifications; no code in this class removes entries.
            m_TriggerBuffer = new Dictionary<Int32, TriggerBufferEntry>();
        }

        /// <summary>
        /// Notified for a received Can message.
        /// </summary>
        /// <param name="msgType">A CAN massage type.</param>
        /// <param name="destAddr">The address of the destination device.</param>
        /// <param name="sourceAddr">The address of the sending device.</param>
        /// <param name="cmdClass">The command class.</param>
        /// <param name="cmdNr">The command number.</param>
        /// <param name="cmdSubNr">The sub command number.</param>
        /// <param name="PID">The pipe identification.</param>
        /// <param name="message">Further message.</param>
        protected override void AnalyseMessage(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr,
                                               short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {

            // A DBNull payload is treated like an empty one, and frames without payload are
            // ignored.
            byte[] data = null;

            if (message != DBNull.Value)
            {
                data = (byte[])message;
            }

            if (data == null || data.Length == 0)
            {
                return;
            }

            // Byte 0 holds the addressed CAN ID; frames with 0 there are accepted by every
            // instance.
            if (data[0] != m_CanID && data[0] != 0)
            {
                return;
            }

            // Only scan-group frames from this device's own node within the LED array command
            // group are handled here.
            if (msgType != BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29 ||
                sourceAddr != ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress ||
                cmdNr != (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP)
            {
                return;
            }

            // Class 7 frames only update cached state and raise change events. Class 9 frames
            // answer commands sent by this driver and also release m_SettledEvent or clear the
            // busy state.
            switch (cmdClass)
            {
                /// class 7 messages
                case 7:
                    {
                        switch (cmdSubNr)
                        {
                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SETSTATE):
                                {
                                    // The position is the 16-bit value at bytes 1-2.
                                    UpdatePosition(MTBTool.ConvertCan29Short(data, 1));
                                    break;
                                }
                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SWITCH_LIGHT):
                                {
                                    // Byte 1 equal to 2 means on and anything else off;
                                    // SetOnOffCmd sends 2 for on and 1 for off.
                                    Boolean lampOn = (data[1] == 2);
                                    OnOnOffChanged(lampOn ? MTBOnOff.On : MTBOnOff.Off);
                                    m_OnOff = lampOn ? MTBOnOff.On : MTBOnOff.Off;
                                    break;
                                }
                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_PATTERN):
                                {
                                    // Pattern layout: byte 1 contrast type, bytes 2-5 numerical
                                    // aperture (Single), 6-7 angle, 8-11 inner-ring aperture,
                                    // 12-14 red, green and blue, 15 bytes in all.
                                    MTBLEDArrayContrastType contrastType = (MTBLEDArrayContrastType)data[1];
                                    Single numericalAperture = MTBTool.ConvertCan29Float(data, 2);
                                    UInt16 patternAngle = MTBTool.ConvertCan29UShort(data, 6);
                                    Single numericalApertureInnerRing = MTBTool.ConvertCan29Float(data, 8);
                                    Byte RGBRed = data[12];
                                    Byte RGBGreen = data[13];
                                    Byte RGBBlue = data[14];
                                    UpdatePattern(contrastType, numericalAperture, patternAngle, numericalApertureInnerRing, RGBRed, RGBGreen, RGBBlue);
                                    break;
                                }
                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_SUB_PATTERN):
                                {
                                    // Byte 1 holds the new sub-pattern count.
                                    Byte count = data[1];
                                    UpdateSubPatternCount(count);
                                    break;
                                }
                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_OPERATING_MODE):
                                {
                                    // Operation mode changes settle only after both the class 7
                                    // event and the class 9 completion have arrived, in either
                                    // order. While a set is in flight the event only records its
                                    // arrival, and the completion handler then applies the mode
                                    // and settles.
                                    m_OperationModeEventReceived = true;
                                    if (m_OperationModeChanging)
                                    {
                                        break;
                                    }

                                    // No set is in flight here, either because none was sent or
                                    // because the completion came first and cleared
                                    // m_OperationModeChanging. The reported mode is always cached,
                                    // but settling needs the completion and a mode equal to the
                                    // requested target.
                                    Boolean modeMatched = (m_TargetOperationMode == data[1]);
                                    UpdateOperationMode(data[1]);
                                    if (m_OperationModeCompletionReceived && modeMatched)
                                    {
                                        m_SettledEvent.Set();
                                        m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                                        m_OperationModeEventReceived = false;
                                        m_OperationModeCompletionReceived = false;
                                        // Clearing both flags and the target leaves nothing for a
                                        // later, unrelated event to match against.
                                        m_TargetOperationMode = 0;
                                    }
                                    break;
                                }
                            // Sub-command 65 carries device status. Byte 0 selects the part (0 or
                            // 1), and the bytes from 1 hold at most 32 bits, since
                            // ConvertCan29ULong is assigned to a UInt32 elsewhere. Any other byte
                            // 0 passes 0 to ProcessStatus.
                            case 65:
                                {
                                    UInt64 state = 0;
                                    if (data[0] == 0)
                                    {
                                        state = (m_BaseLEDArrayComponent.Status & 0xFFFFFFFF00000000UL) | MTBTool.ConvertCan29ULong(data, 1);
                                    }
                                    else if (data[0] == 1)
                                    {
                                        state = (m_BaseLEDArrayComponent.Status & 0xFFFFFFFFUL) | ((UInt64)MTBTool.ConvertCan29ULong(data, 1) << 32);
                                    }
                                    m_BaseLEDArrayComponent.ProcessStatus(state);
                                    break;
                                }
                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_INVERT_TRIGGER):
                                {
                                    // The change event compares against m_InvertTrigger, so it
                                    // must run before the assignment.
                                    Byte trig = data[1];
                                    OnInvertTriggerSignalChanged(trig);
                                    m_InvertTrigger = trig;
                                    break;
                                }
                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_TRIG_BUF_POINTER):
                                {
                                    // No event exists for the pointer, so only the cache is
                                    // updated.
                                    Byte entryNumber = data[1];
                                    OnTriggerBufferPointerChanged(entryNumber);
                                    m_TriggerBufferPointer = entryNumber;
                                    break;
                                }
                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_TRIG_BUF_ENTRY):
                                {
                                    // Entry layout: byte 1 entry number, byte 2 sub-pattern, bytes
                                    // 3-4 signed 16-bit brightness, bytes 5-8 duration.
                                    // SetTriggerBufferEntryCmd sends the same order.
                                    Byte subPatternNumber = data[2];
                                    Int32 brightness = MTBTool.ConvertCan29Short(data, 3);
                                    UInt32 duration = MTBTool.ConvertCan29ULong(data, 5);
                                    // Runs before the cache write so it still compares against the
                                    // previous entry for this index.
                                    OnTriggerBufferEntryChanged(data[1], subPatternNumber, brightness, duration);
                                    m_TriggerBuffer[data[1]] = new TriggerBufferEntry(subPatternNumber, brightness, duration);
                                    break;
                                }
                            default:
                                break;
                        }

                        break;
                    }

                /// class 9 messages
                case 9:
                    {
                        switch (cmdSubNr)
                        {
                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SETSTATE):
                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SETSTATE_XMTB_MODE):
                                {
                                    // The waiter is released before the error check, so it wakes
                                    // even when the device reports an error.
                                    m_SettledEvent.Set();
                                    short readPos = MTBTool.ConvertCan29Short(data, 1);

                                    // Try to detect incoming XMTB message
                                    Boolean msgValid = data.Length < 5 || MTBTool.ConvertCan29Short(data, (short)3) == 0;
                                    // Frames of 5 or more bytes carry a 16-bit error code at bytes
                                    // 3-4; shorter frames count as success. On error, the
                                    // previously cached m_Position is reported as settled instead
                                    // of the value in the frame.
                                    if (!msgValid)
                                    {
                                        HandleCan29Error(MTBTool.ConvertCan29UShort(data, 3), null);
                                    }
                                    this.UpdateSettled(msgValid ? readPos : m_Position);
                                    // Busy is cleared whether or not the device reported an error.
                                    m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                                    break;
                                }

                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SWITCH_LIGHT):
                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SWITCH_LIGHT_XMTB_MODE):
                                {
                                    Boolean lampOn = (data[1] == 2);
                                    // Frames of 4 or more bytes carry an error code at bytes 2-3.
                                    // On error the cached on/off state is left as it was and no
                                    // change event fires.
                                    if (data.Length >= 4)
                                    {
                                        // Try to detect incoming XMTB message
                                        if (MTBTool.ConvertCan29Short(data, (short)2) != 0)
                                        {
                                            HandleCan29Error(MTBTool.ConvertCan29UShort(data, 2), null);
                                        }
                                        else
                                        {
                                            OnOnOffChanged(lampOn ? MTBOnOff.On : MTBOnOff.Off);
                                            m_OnOff = lampOn ? MTBOnOff.On : MTBOnOff.Off;
                                        }
                                    }
                                    else
                                    {
                                        OnOnOffChanged(lampOn ? MTBOnOff.On : MTBOnOff.Off);
                                        m_OnOff = lampOn ? MTBOnOff.On : MTBOnOff.Off;
                                    }
                                    // Settled and idle are set in every branch, the error branch
                                    // included.
                                    m_SettledEvent.Set();
                                    m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                                    break;
                                }

                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_USER_DEFINED_PATTERN):
                                {
                                    // Try to detect incoming XMTB message
                                    if (data.Length >= 56 && MTBTool.ConvertCan29Short(data, (short)54) != 0)
                                    {
                                        // The error code sits at bytes 54-55, right after the
                                        // 54-byte pattern layout that ReadUserDefinedPattern
                                        // reads.
                                        HandleCan29Error(MTBTool.ConvertCan29UShort(data, 54), null);
                                    }
                                    // The pattern itself is not cached, and busy is cleared with
                                    // or without an error.
                                    m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                                    break;
                                }

                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_PATTERN):
                                {
                                    // Same layout as the class 7 notification and ReadPattern. An
                                    // error code follows at bytes 15-16 only in frames of 17 or
                                    // more bytes, and the cache changes only when it is absent or
                                    // zero.
                                    MTBLEDArrayContrastType contrastType = (MTBLEDArrayContrastType)data[1];
                                    Single numericalAperture = MTBTool.ConvertCan29Float(data, 2);
                                    UInt16 patternAngle = MTBTool.ConvertCan29UShort(data, 6);
                                    Single numericalApertureInnerRing = MTBTool.ConvertCan29Float(data, 8);
                                    Byte RGBRed = data[12];
                                    Byte RGBGreen = data[13];
                                    Byte RGBBlue = data[14];

                                    // Try to detect incoming XMTB message
                                    if (data.Length < 17 || MTBTool.ConvertCan29Short(data, (short)15) == 0)
                                    {
                                        UpdatePattern(contrastType, numericalAperture, patternAngle, numericalApertureInnerRing, RGBRed, RGBGreen, RGBBlue);
                                    }
                                    else
                                    {
                                        HandleCan29Error(MTBTool.ConvertCan29UShort(data, 15), null);
                                    }
                                    // Busy is cleared with or without an error.
                                    m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                                    break;
                                }

                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_OPERATING_MODE):
                            case ((short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_OPERATING_MODE_XMTB_MODE):
                                {
                                    // Completion half of the handshake. If the event is already
                                    // in, the mode from this frame is applied and the command
                                    // settles here; otherwise the later class 7 event finishes it.
                                    m_OperationModeCompletionReceived = true;
                                    if (m_OperationModeEventReceived)
                                    {
                                        UpdateOperationMode(data[1]);
                                        m_SettledEvent.Set();
                                        m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);

                                        m_OperationModeEventReceived = false;
                                        m_OperationModeCompletionReceived = false;
                                    }
                                    // Cleared in both cases so that the class 7 handler stops
                                    // deferring and does the settling itself.
                                    m_OperationModeChanging = false;
                                    break;
                                }
                            default:
                                break;
                        }

                        break;
                    }
                default:
                    break;
            }
        }


        /// <summary>
        /// Checks for the contained error code and sets exception message accordingly.
        /// </summary>
        /// <param name="errorCode">The error code received from the device.</param>
        /// <param name="data">Optional additional data to pass to the event.</param>
        /// <returns>Returns True if errorCode parameter is a valid error code.</returns>
        protected Boolean HandleCan29Error(UInt16 errorCode, Object data)
        {
            // Returns true for every non-zero code, even when only the high byte is set. Such
            // codes raise no error event because only the low byte is examined: 0x0100 returns
            // true silently, while 0x0105 raises MTB_E_MODULE_IO.
            if (errorCode != 0)
            {
                String errorMsg = String.Empty;
                MTBExceptionCode exceptionCode = GetMTBExceptionCode(errorCode, out errorMsg);

                if (exceptionCode != MTBExceptionCode.NoError)
                {
                    OnMTBError(exceptionCode, errorMsg);
                }
            }

            return errorCode != 0;
        }

        /// <summary>
        /// Returns the most common MTBException code for a given device error code.
        /// </summary>
        /// <param name="errorCode">The error code received from the device.</param>
        /// <param name="errorMsg">Optionally outputs an additional message describing the error.</param>
        /// <returns>The exception code matching the device error code.</returns>
        private MTBExceptionCode GetMTBExceptionCode(UInt16 errorCode, out String errorMsg)
        {
            MTBExceptionCode returnValue;
            String baseMsg;

            // Only the low byte is the device error: 0x1234 gives 0x34, MTB_E_MODULE_IO and a
            // message formatted with "0x34".
            Int32 devErrorCode = errorCode & 255;
            if (devErrorCode == 0)
            {
                // no error at all
                baseMsg = String.Empty;
                returnValue = MTBExceptionCode.NoError;
            }
            else
            {
                baseMsg = MTBResource.Instance.GetResString("errFromDevice");
                returnValue = MTBExceptionCode.MTB_E_MODULE_IO;
            }
            // With no error the format string is empty, so errorMsg is empty as well.
            errorMsg = String.Format(baseMsg, String.Format("0x{0:X2}", errorCode & 255));
            return returnValue;
        }



        /// <summary>
        /// Send the read information command and receives respond.
        /// </summary>
        /// <param name="infoID">The identification of information.</param>
        /// <returns>The received information string.</returns>
        private string ReadInformation(Byte infoID)
        {
            object respondMessage;
            // The request is the CAN ID plus the info ID. Failure gives an empty string, which
            // InitFromHardware turns into an unknown type.
            byte[] msg = MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID, infoID });
            if (!SendReadMessage(
                (short)MTBTool.Can29CmdClassMTBEnum.CLASS_24_READINFO,
                 (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                 (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_READ_INFORMATION,
                 msg, out respondMessage))
            {
                return string.Empty;
            }
            // The text starts at byte 2 of the reply.
            return MTBTool.ConvertCan29String((byte[])respondMessage, 2);

        }


        /// <summary>
        /// Updates all pattern information at once.
        /// </summary>
        /// <param name="contrastType">The new contrast type.</param>
        /// <param name="numericalAperture">The new numerical aperture.</param>
        /// <param name="patternAngle">The new pattern angle.</param>
        /// <param name="numericalApertureInnerRing">The new numerical aperture of inner ring.</param>
        /// <param name="RGBRed">The new intensity for red LEDs.</param>
        /// <param name="RGBGreen">The new intensity for green LEDs.</param>
        /// <param name="RGBBlue">The new intensity for blue LEDs.</param>
        private void UpdatePattern(MTBLEDArrayContrastType contrastType, Single numericalAperture, UInt16 patternAngle, Single numericalApertureInnerRing, Byte RGBRed, Byte RGBGreen, Byte RGBBlue)
        {
            // Must run before the fields change, because it compares against them; assigning first
            // would suppress every event.
            OnPatternChanged(contrastType, numericalAperture, patternAngle, numericalApertureInnerRing, RGBRed, RGBGreen, RGBBlue);

            // Update internal state
            m_ContrastType = contrastType;
            m_NumericalAperture = numericalAperture;
            m_PatternAngle = patternAngle;
            m_NumericalApertureInnerRing = numericalApertureInnerRing;
            m_RGBRed = RGBRed;
            m_RGBGreen = RGBGreen;
            m_RGBBlue = RGBBlue;
        }

        /// <summary>
        /// Sends the Set pattern command.
        /// </summary>
        /// <param name="contrastType">The contrast type to apply to the pattern.</param>
        /// <param name="numericalAperture">The numerical aperture of the pattern formed by the LEDs.</param>
        /// <param name="patternAngle">The pattern angle representing the orientation of the pattern.</param>
        /// <param name="numericalApertureInnerRing">The numerical aperture of the inner, absent ring of LEDs.</param>
        /// <param name="RGBRed">The light intensity of the red LEDs.</param>
        /// <param name="RGBGreen">The light intensity of the green LEDs.</param>
        /// <param name="RGBBlue">The light intensity of the blue LEDs.</param>
        /// <param name="cmdSetMode">The set mode of the command.</param>
        /// <param name="timeout">The command timeout.</param>
        /// <returns>Returns True if successful, else False.</returns>
        private Boolean SetPatternCmd(MTBLEDArrayContrastType contrastType, Single numericalAperture, UInt16 patternAngle, Single numericalApertureInnerRing, Byte RGBRed, Byte RGBGreen, Byte RGBBlue, MTBCmdSetModes cmdSetMode, Int32 timeout)
        {
            // Busy is set before sending, and the class 9 SET_PATTERN reply clears it.
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

            // Payload order is CAN ID, contrast, aperture, angle, inner aperture, then RGB. This
            // is the same 15-byte layout (offsets 0 to 14) the device reports back.
            Byte[] msg = MTBTool.ConvertCan29Data((byte)m_CanID,
                                                (byte)contrastType,
                                                (Single)numericalAperture,
                                                (UInt16)patternAngle,
                                                (Single)numericalApertureInnerRing,
                                                (Byte)RGBRed,
                                                (Byte)RGBGreen,
                                                (Byte)RGBBlue);

            Boolean returnValue = SendMessage(
                (short)MTBTool.Can29CmdClassMTBEnum.CLASS_25_WRITESET,
                (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_PATTERN,
                msg);

            if (!returnValue)
            {
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                return false;
            }

            returnValue = DoSynchronous(cmdSetMode, timeout);

            if (returnValue == false)
            {
                return false;
            }

            return returnValue;

        }

        /// <summary>
        /// Sends the Read pattern command.
        /// </summary>
        /// <param name="contrastType">The contrast type to apply to the pattern.</param>
        /// <param name="numericalAperture">The numerical aperture of the pattern formed by the LEDs.</param>
        /// <param name="patternAngle">The pattern angle representing the orientation of the pattern.</param>
        /// <param name="numericalApertureInnerRing">The numerical aperture of the inner, absent ring of LEDs.</param>
        /// <param name="RGBRed">The light intensity of the red LEDs.</param>
        /// <param name="RGBGreen">The light intensity of the green LEDs.</param>
        /// <param name="RGBBlue">The light intensity of the blue LEDs.</param>
        /// <returns>Returns True if successful, else False.</returns>
        public Boolean ReadPattern(out MTBLEDArrayContrastType contrastType, out Single numericalAperture, out UInt16 patternAngle, out Single numericalApertureInnerRing, out Byte RGBRed, out Byte RGBGreen, out Byte RGBBlue)
        {
            // Outputs are zeroed first so a failed read still returns defined values.
            contrastType = 0;
            numericalAperture = 0;
            patternAngle = 0;
            numericalApertureInnerRing = 0;
            RGBRed = 0;
            RGBGreen = 0;
            RGBBlue = 0;

            Object respondMessage;

            Byte[] msg = MTBTool.ConvertCan29Data(
                                                    (Byte)m_CanID);

            if (!SendReadMessage((short)MTBTool.Can29CmdClassMTBEnum.CLASS_24_READINFO,
                               (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                               (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_PATTERN,
                               msg, out respondMessage))

            {

                return false;

            }

            // The reply uses the class 7 pattern layout, bytes 1 to 14.
            contrastType = (MTBLEDArrayContrastType)((byte[])respondMessage)[1];
            numericalAperture = MTBTool.ConvertCan29Float((byte[])respondMessage, 2);
            patternAngle = MTBTool.ConvertCan29UShort((byte[])respondMessage, 6);
            numericalApertureInnerRing = MTBTool.ConvertCan29Float((byte[])respondMessage, 8);
            RGBRed = ((byte[])respondMessage)[12];
            RGBGreen = ((byte[])respondMessage)[13];
            RGBBlue = ((byte[])respondMessage)[14];

            return true;
        }

        /// <summary>
        /// Checks if pattern has been changed and fires the MTBPatternChangedEvent event.
        /// </summary>
        /// <param name="contrastType">The new contrast type.</param>
        /// <param name="numericalAperture">The new numerical aperture.</param>
        /// <param name="patternAngle">The new pattern angle.</param>
        /// <param name="numericalApertureInnerRing">The new numerical aperture of inner ring.</param>
        /// <param name="RGBRed">The new intensity for red LEDs.</param>
        /// <param name="RGBGreen">The new intensity for green LEDs.</param>
        /// <param name="RGBBlue">The new intensity for blue LEDs.</param>
        private void OnPatternChanged(MTBLEDArrayContrastType contrastType, Single numericalAperture, UInt16 patternAngle,
                                      Single numericalApertureInnerRing, Byte RGBRed, Byte RGBGreen, Byte RGBBlue)
        {
            // Do not fire event if all values remain the same.
            if (contrastType == m_ContrastType
                && numericalAperture == m_NumericalAperture
                && patternAngle == m_PatternAngle
                && numericalApertureInnerRing == m_NumericalApertureInnerRing
                && RGBRed == m_RGBRed
                && RGBGreen == m_RGBGreen
                && RGBBlue == m_RGBBlue)
            {
                // The comparison is exact, Single values included; a NaN aperture never equals
                // itself and would fire on every call.
                return;
            }

            // Each handler is dispatched separately through AsyncHelper.FireAndForget. One that
            // throws while being dispatched is unsubscribed, so later changes skip it. Every
            // change event in this class uses the same scheme.
            if (MTBPatternChangedEvent != null)
            {
                foreach (MTBLEDArrayPatternChangedHandler handler in MTBPatternChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, contrastType, numericalAperture, patternAngle, numericalApertureInnerRing, RGBRed, RGBGreen, RGBBlue);
                    }
                    catch (Exception exc)
                    {
                        MTBPatternChangedEvent -= handler;
                        AsyncHelper.TraceEventException(exc, MTBPatternChangedEvent);
                    }
                }
            }
        }


        /// <summary>
        /// Send the Read user-defined pattern/sub-pattern command.
        /// </summary>
        /// <param name="subPatternIndex">The 8 bit user-defined pattern/sub-pattern index.</param>
        /// <param name="lineIndex">The 8 bit line number.</param>
        /// <param name="LEDIntensity">The 24 LEDIntensity.</param>
        /// <param name="RGBRed">The 8 bit light intensity of the red LEDs.</param>
        /// <param name="RGBGreen">The 8 bit light intensity of the green LEDs.</param>
        /// <param name="RGBBlue">The 8 bit light intensity of the blue LEDs.</param>
        /// <returns>True if successful, else false.</returns>
        private Boolean ReadUserDefinedPattern(out Byte subPatternIndex, out Byte lineIndex, out Int16[] LEDIntensity, out Byte RGBRed, out Byte RGBGreen, out Byte RGBBlue)
        {
            subPatternIndex = 0;
            lineIndex = 0;
            LEDIntensity = new Int16[0];
            RGBRed = 0;
            RGBGreen = 0;
            RGBBlue = 0;

            Object respondMessage;
            Byte[] msg = MTBTool.ConvertCan29Data(
                (Byte)m_CanID,
                subPatternIndex);

            // Replies shorter than 54 bytes count as failure. Layout: byte 1 index, 2 line, 3-50
            // the 24 intensities as 16-bit values (3 + 24 × 2 = 51), 51-53 red, green and blue.
            if (!SendReadMessage((short)MTBTool.Can29CmdClassMTBEnum.CLASS_24_READINFO,
                               (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                               (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_USER_DEFINED_PATTERN,
                               msg, out respondMessage) || ((byte[])respondMessage).Length < 54)
            {

                return false;

            }
            subPatternIndex = ((Byte[])respondMessage)[1];
            lineIndex = ((Byte[])respondMessage)[2];
            LEDIntensity = new Int16[24];
            for (Byte I = 0; I < 24; I++)
            {
                LEDIntensity[I] = MTBTool.ConvertCan29Short((byte[])respondMessage, 3 + (I * 2));
            }
            RGBRed = ((Byte[])respondMessage)[51];
            RGBGreen = ((Byte[])respondMessage)[52];
            RGBBlue = ((Byte[])respondMessage)[53];
            return true;
        }


        /// <summary>
        /// Send the write user defined pattern/sub-pattern command.
        /// </summary>
        /// <param name="subPatternIndex">The 8 bit user-defined pattern/sub-pattern index.</param>
        /// <param name="lineIndex">The 8 bit line number.</param>
        /// <param name="LEDIntensity">The 24 LEDIntensity.</param>
        /// <param name="RGBRed">The 8 bit light intensity of the red LEDs.</param>
        /// <param name="RGBGreen">The 8 bit light intensity of the green LEDs.</param>
        /// <param name="RGBBlue">The 8 bit light intensity of the blue LEDs.</param>
        /// <param name="cmdSetMode">The command set mode.</param>
        /// <param name="timeout">The command timeout.</param>
        /// <returns>True if successful, else false.</returns>
        private Boolean SetUserDefinedPatternCmd(Byte subPatternIndex, Byte lineIndex, Int16[] LEDIntensity, Byte RGBRed,
                                                 Byte RGBGreen, Byte RGBBlue, MTBCmdSetModes cmdSetMode, Int32 timeout)
        {
            // Busy is set before sending, and the class 9 reply clears it.
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
            // Holds 30 values: CAN ID, index, line, 24 intensities and RGB. With 2 bytes per
            // intensity that is 1 + 1 + 1 + 48 + 3 = 54 bytes, the size ReadUserDefinedPattern
            // requires.
            Object[] values = new Object[30];
            values[0] = (Byte)m_CanID;
            values[1] = subPatternIndex;
            values[2] = lineIndex;
            // Array.Copy boxes each Int16 into the object array, matching the Int16 padding below.
            // A null array makes Array.Copy throw.
            Array.Copy(LEDIntensity, 0, values, 3, LEDIntensity.Length);
            // Arrays shorter than 24 are padded with zero intensities.
            for (Int32 I = LEDIntensity.Length; I < 24; I++)
            {
                values[3 + I] = (Int16)0;
            }
            values[27] = RGBRed;
            values[28] = RGBGreen;
            values[29] = RGBBlue;
            Byte[] msg = MTBTool.ConvertCan29Data(values);

            Boolean returnValue = SendMessage(
                (short)MTBTool.Can29CmdClassMTBEnum.CLASS_25_WRITESET,
                (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_USER_DEFINED_PATTERN,
                msg);

            if (!returnValue)
            {
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                return false;
            }

            returnValue = DoSynchronous(cmdSetMode, timeout);

            if (returnValue == false)
            {
                return false;
            }


            return returnValue;
        }



        /// <summary>
        /// Updates the amount of sub-patterns.
        /// </summary>
        /// <param name="count">The new amount of sub-patterns.</param>
        private void UpdateSubPatternCount(Byte count)
        {
            // Update internal state
            OnSubPatternCountChanged(count);
            // Event first, cache second, so the comparison sees the old count.
            m_SubPatternCount = count;
        }

        /// <summary>
        /// Sends the read Sub Pattern Count command.
        /// </summary>
        /// <returns>The amount of sub-patterns if successful, 0 otherwise.</returns>
        private Byte ReadSubPatternCount()
        {
            Object respondMessage;

            Byte[] msg = MTBTool.ConvertCan29Data(
                                                    (Byte)m_CanID);

            if (!SendReadMessage((short)MTBTool.Can29CmdClassMTBEnum.CLASS_24_READINFO,
                               (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                               (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_SUB_PATTERN,
                               msg, out respondMessage))

            {

                // Failure returns 0, which cannot be told apart from a real count of 0, and
                // callers cache it.
                return 0;

            }
            return ((Byte[])respondMessage)[1];
        }


        /// <summary>
        /// Checks if sub-patterns count has been changed and fires the MTBSubPatternCountChangedEvent event.
        /// </summary>
        /// <param name="count">The new amount of sub-patterns.</param>
        private void OnSubPatternCountChanged(Byte count)
        {
            // Do not fire event if all values remain the same.
            if (count == m_SubPatternCount)
            {
                return;
            }

            if (MTBSubPatternCountChangedEvent != null)
            {
                foreach (MTBLEDArraySubPatternCountChangedHandler handler in MTBSubPatternCountChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, count);
                    }
                    catch (Exception exc)
                    {
                        MTBSubPatternCountChangedEvent -= handler;
                        AsyncHelper.TraceEventException(exc, MTBSubPatternCountChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the currently selected Sub-Pattern.
        /// </summary>
        /// <param name="selectedSubPattern">The number of the newly selected sub-pattern.</param>
        private void UpdateSelectedSubPattern(Byte selectedSubPattern)
        {
            // Update internal state
            OnSelectedSubPatternChanged(selectedSubPattern);
            // Event first, cache second, so the comparison sees the old selection.
            m_SelectedSubPattern = selectedSubPattern;
        }

        /// <summary>
        /// Sends the Read Select Sub Pattern command.
        /// </summary>
        /// <returns>The currently selected sub-pattern if successful, 0 otherwise.</returns>
        private Byte ReadSelectedSubPattern()
        {
            Object respondMessage;

            Byte[] msg = MTBTool.ConvertCan29Data(
                                                    (Byte)m_CanID);

            if (!SendReadMessage((short)MTBTool.Can29CmdClassMTBEnum.CLASS_24_READINFO,
                               (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                               (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SELECT_SUB_PATTERN,
                               msg, out respondMessage))

            {

                // Failure returns 0, which cannot be told apart from sub-pattern 0 being selected.
                return 0;

            }
            return ((Byte[])respondMessage)[1];

        }

        /// <summary>
        /// Send the Select Sub pattern command.
        /// </summary>
        /// <param name="selectedSubPattern">The number of the sub-pattern to select.</param>
        /// <returns>True if successful, else false.</returns>
        private Boolean SelectSubPatternCmd(Byte selectedSubPattern)
        {
            Byte[] msg = MTBTool.ConvertCan29Data(
                                                    (Byte)m_CanID,
                                                    (Byte)selectedSubPattern);
            object respondmessage;
            // Sent as a read that waits for the reply, not via SendMessage and DoSynchronous.
            // Neither the busy state nor the cached selection changes here.
            return SendReadMessage(
                (Int16)MTBTool.Can29CmdClassMTBEnum.CLASS_25_WRITESET,
                (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SELECT_SUB_PATTERN,
                msg, out respondmessage);
        }


        /// <summary>
        /// Checks if selected sub-pattern has been changed and fires the MTBSelectedSubPatternChangedEvent event.
        /// </summary>
        /// <param name="selectedSubPattern">The number of the newly selected sub-pattern.</param>
        private void OnSelectedSubPatternChanged(Byte selectedSubPattern)
        {
            // Do not fire event if all values remain the same.
            if (selectedSubPattern == m_SelectedSubPattern)
            {
                return;
            }

            if (MTBSelectedSubPatternChangedEvent != null)
            {
                foreach (MTBLEDArraySelectedSubPatternChangedHandler handler in MTBSelectedSubPatternChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, selectedSubPattern);
                    }
                    catch (Exception exc)
                    {
                        MTBSelectedSubPatternChangedEvent -= handler;
                        AsyncHelper.TraceEventException(exc, MTBSelectedSubPatternChangedEvent);
                    }
                }
            }
        }



        /// <summary>
        /// Updates the cached operation mode state.
        /// </summary>
        /// <param name="mode">The new operation mode.</param>
        private void UpdateOperationMode(Byte mode)
        {
            // The raw byte is cast without a range check, so values outside the enum are cached as
            // they are.
            MTBLEDArrayOperationMode operationMode = (MTBLEDArrayOperationMode)mode;
            // Update internal state
            OnOperationModeChanged(operationMode);
            m_OperationMode = operationMode;
        }

        /// <summary>
        /// Sends read operation mode command.
        /// </summary>
        /// <returns>Returns the operation mode if successful, else 0.</returns>
        private Byte ReadOperationMode()
        {
            Object respondMessage;

            Byte[] msg = MTBTool.ConvertCan29Data(
                                                    (Byte)m_CanID);

            if (!SendReadMessage((short)MTBTool.Can29CmdClassMTBEnum.CLASS_24_READINFO,
                               (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                               (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GET_OPERATING_MODE,
                               msg, out respondMessage))

            {

                // Failure returns 0, which GetOperationMode and StartMonitoring then cache as the
                // mode.
                return 0;

            }
            return ((Byte[])respondMessage)[1];

        }

        /// <summary>
        /// Sends set operating mode command.
        /// </summary>
        /// <param name="operationMode">The new operation mode.</param>
        /// <param name="cmdSetMode">The set mode of the command.</param>
        /// <param name="timeout">The command timeout.</param>
        /// <returns>Returns True if successful, else False.</returns>
        private Boolean SetOperationModeCmd(MTBLEDArrayOperationMode operationMode, MTBCmdSetModes cmdSetMode, Int32 timeout)
        {
            // UNKNOWN is refused before any flag or busy state is touched.
            if (operationMode == MTBLEDArrayOperationMode.MTB_LEDARRAY_OPERATIONMODE_UNKNOWN)
            {
                return false;
            }

            // Flags are reset before sending so that an event or completion left over from an
            // earlier request cannot settle this one. m_OperationModeChanging makes the class 7
            // event defer to the completion.
            m_OperationModeChanging = true;
            m_OperationModeEventReceived = false;
            m_OperationModeCompletionReceived = false;

            m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

            Byte configType = (Byte)operationMode;
            // Kept for the class 7 handler, which settles only when the reported mode equals this
            // byte.
            m_TargetOperationMode = configType;

            Byte[] msg = MTBTool.ConvertCan29Data((Byte)m_CanID, configType);
            // While locked, the XMTB variant is sent; the class 9 handler accepts completions of
            // both variants.
            Boolean returnValue = SendMessage(
                (Int16)MTBTool.Can29CmdClassMTBEnum.CLASS_25_WRITESET,
                (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                (Int16)(IsLocked ? MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_OPERATING_MODE_XMTB_MODE : MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_OPERATING_MODE),
                msg);

            if (!returnValue)
            {
                m_OperationModeChanging = false;
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                return false;
            }

            returnValue = DoSynchronous(cmdSetMode, timeout);

            if (returnValue == false)
            {
                // After a failed or timed-out wait the flag is dropped, so later class 7 events
                // update the cached mode directly again.
                m_OperationModeChanging = false;
                return false;
            }

            return returnValue;
        }


        /// <summary>
        /// Checks if operating mode has been changed and fires the MTBOperationModeChangedEvent event.
        /// </summary>
        /// <param name="operationMode">The new operation mode.</param>
        private void OnOperationModeChanged(MTBLEDArrayOperationMode operationMode)
        {
            // Do not fire event if all values remain the same.
            if (operationMode == m_OperationMode)
            {
                return;
            }

            if (MTBOperationModeChangedEvent != null)
            {
                foreach (MTBLEDArrayOperationModeChangedHandler handler in MTBOperationModeChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, operationMode);
                    }
                    catch (Exception exc)
                    {
                        MTBOperationModeChangedEvent -= handler;
                        AsyncHelper.TraceEventException(exc, MTBOperationModeChangedEvent);
                    }
                }
            }
        }


        /// <summary>
        /// Send the Set Trigger buffer entry command.
        /// </summary>
        /// <param name="entryNumber">Index of the entry to set.</param>
        /// <param name="subPatternNumber">Index of the sub pattern that shall by used.</param>
        /// <param name="brightnessNative">12bit brightness.</param>
        /// <param name="duration">Duration of pattern in microseconds.</param>
        /// <returns>True if successful, else false.</returns>
        private Object SetTriggerBufferEntryCmd(Byte entryNumber, Byte subPatternNumber, Int32 brightnessNative, UInt32 duration)
        {
            // Payload is CAN ID, entry, sub-pattern, brightness narrowed to Int16 and duration as
            // UInt32. That fills bytes 0, 1, 2, 3-4 and 5-8, matching the class 7 entry
            // notification.
            Byte[] msg = MTBTool.ConvertCan29Data((Byte)m_CanID, entryNumber, subPatternNumber, (Int16)brightnessNative, (UInt32)duration);
            Object respondMessage;
            // The cache is not touched here; it changes only through AnalyseMessage or a read.
            return SendReadMessage((Int16)MTBTool.Can29CmdClassMTBEnum.CLASS_25_WRITESET, (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP, (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_TRIG_BUF_ENTRY, msg, out respondMessage);
        }

        /// <summary>
        /// Send the read trigger buffer entry command.
        /// </summary>
        /// <param name="entryNumber">Index of the entry to read.</param>
        /// <param name="subPatternNumber">Index of the sub pattern that shall by used.</param>
        /// <param name="brightnessNative">12bit brightness.</param>
        /// <param name="duration">Duration of pattern in microseconds.</param>
        /// <returns>True if successful, else false.</returns>
        private Boolean ReadTriggerBufferEntry(Byte entryNumber, out Byte subPatternNumber, out Int32 brightnessNative, out UInt32 duration)
        {
            // The defaults describe an end entry (255, 0, 0), which callers cache when the read
            // fails.
            subPatternNumber = 255;
            brightnessNative = 0;
            duration = 0;

            Object respondMessage;
            Byte[] msg = MTBTool.ConvertCan29Data((Byte)m_CanID, entryNumber);
            if (!SendReadMessage((short)MTBTool.Can29CmdClassMTBEnum.CLASS_24_READINFO,
                               (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                               (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_TRIG_BUF_ENTRY,
                               msg, out respondMessage))
            {
                return false;
            }
            // Reply layout: entry number at byte 1, sub-pattern at byte 2, brightness at bytes 3-4, duration at bytes 5-8.
            subPatternNumber = ((Byte[])respondMessage)[2];
            brightnessNative = MTBTool.ConvertCan29Short((byte[])respondMessage, 3);
            duration = MTBTool.ConvertCan29ULong((byte[])respondMessage, 5);
            return true;
        }

        /// <summary>
        /// Checks if trigger buffer entry has been changed and fires the MTBTriggerBufferEntryChangedEvent event.
        /// </summary>
        /// <param name="entryNumber">Index of the entry.</param>
        /// <param name="subPatternNumber">Index of the sub pattern that shall by used.</param>
        /// <param name="brightnessNative">12bit brightness.</param>
        /// <param name="duration">Duration of pattern in microseconds.</param>
        private void OnTriggerBufferEntryChanged(Byte entryNumber, Byte subPatternNumber, Int32 brightnessNative, UInt32 duration)
        {
            TriggerBufferEntry cachedValue;
            // Suppressed only if this index is already cached with an equal entry, so the first
            // report of any index always fires.
            if(m_TriggerBuffer.TryGetValue(entryNumber, out cachedValue) &&
               cachedValue == new TriggerBufferEntry(subPatternNumber, brightnessNative, duration))
            {
                return;
            }

            // Calc brightness values for availiable units
            Hashtable brightnessScaled = new Hashtable();
            // The native brightness is converted for every unit in m_PositionScales and handed to
            // subscribers as a table from unit name to value. m_PositionScales must be a
            // SortedList here or the cast throws.
            foreach (DictionaryEntry kvss in (SortedList)m_PositionScales)
            {
                Double scaled = ((MTBScale)kvss.Value).GetScaledValue(brightnessNative);
                brightnessScaled.Add((String)kvss.Key, scaled);
            }

            if (MTBTriggerBufferEntryChangedEvent != null)
            {
                foreach (MTBLEDArrayTriggerBufferEntryChangedHandler handler in MTBTriggerBufferEntryChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, entryNumber, subPatternNumber, brightnessScaled, duration);
                    }
                    catch (Exception exc)
                    {
                        MTBTriggerBufferEntryChangedEvent -= handler;
                        AsyncHelper.TraceEventException(exc, MTBTriggerBufferEntryChangedEvent);
                    }
                }
            }
        }


        /// <summary>
        /// Sends the Set trigger entry buffer pointer command.
        /// </summary>
        /// <param name="entryNumber">Index of trigger buffer entry to point at.</param>
        private void SetTriggerBufferPointerCmd(Byte entryNumber)
        {
            Byte[] msg = MTBTool.ConvertCan29Data((Byte)m_CanID, entryNumber);
            Object respondMessage;
            // The pointer cache is not updated here; the class 7 notification updates it.
            SendReadMessage((Int16)MTBTool.Can29CmdClassMTBEnum.CLASS_25_WRITESET, (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP, (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_TRIG_BUF_POINTER, msg, out respondMessage);
        }

        /// <summary>
        /// Sends the Read actually selected trigger entry buffer pointer command.
        /// </summary>
        /// <returns>Index of trigger buffer entry the controller currently points at.</returns>
        private Byte ReadTriggerBufferPointer()
        {
            Object respondMessage;
            Byte[] msg = MTBTool.ConvertCan29Data((Byte)m_CanID);
            if (!SendReadMessage((short)MTBTool.Can29CmdClassMTBEnum.CLASS_24_READINFO,
                                (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                                (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_TRIG_BUF_POINTER,
                                msg, out respondMessage))
            {
                // Failure returns 0, which cannot be told apart from entry 0.
                return 0;
            }
            return ((Byte[])respondMessage)[1];
        }

        /// <summary>
        /// Called when the trigger buffer pointer has been changed.
        /// </summary>
        /// <param name="pointer">New value for the trigger buffer entry pointer.</param>
        private void OnTriggerBufferPointerChanged(Byte pointer)
        {
            // Currently there is no event specified for this.
        }


        /// <summary>
        /// Sends invert positive edge of trigger signal command.
        /// </summary>
        /// <param name="trig">The new value for trigger invertation.</param>
        private void SetInvertTriggerSignalCmd(Byte trig)
        {
            Byte[] msg = MTBTool.ConvertCan29Data((Byte)m_CanID, trig);
            Object respondMessage;
            // The cached flag is not updated here; it follows the class 7 notification or a read.
            SendReadMessage((Int16)MTBTool.Can29CmdClassMTBEnum.CLASS_25_WRITESET, (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP, (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_INVERT_TRIGGER, msg, out respondMessage);
        }

        /// <summary>
        /// Sends read invert positive edge of trigger signal command.
        /// </summary>
        /// <param name="trig">Indicates whether positive edge of trigger signal shall be inverted.</param>
        private void ReadInvertTriggerSignal(out Byte trig)
        {
            // Failure leaves 0, read as not inverted.
            trig = 0;

            Object respondMessage;
            Byte[] msg = MTBTool.ConvertCan29Data((Byte)m_CanID);
            if (!SendReadMessage((short)MTBTool.Can29CmdClassMTBEnum.CLASS_24_READINFO,
                                (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                                (short)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SET_INVERT_TRIGGER,
                                msg, out respondMessage))
            {
                return;
            }
            trig = ((Byte[])respondMessage)[1];
        }

        /// <summary>
        /// Checks if trigger buffer invert trigger flag has been changed and fires the MTBInvertTriggerSignalChangedEvent event.
        /// </summary>
        /// <param name="trig">New value for the trigger invert flag.</param>
        private void OnInvertTriggerSignalChanged(Byte trig)
        {
            // Do not fire event if all values remain the same.
            if (m_InvertTrigger == trig)
            {
                return;
            }

            if (MTBInvertTriggerSignalChangedEvent != null)
            {
                foreach (MTBLEDArrayInvertTriggerSignalChangedHandler handler in MTBInvertTriggerSignalChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, trig);
                    }
                    catch (Exception exc)
                    {
                        MTBInvertTriggerSignalChangedEvent -= handler;
                        AsyncHelper.TraceEventException(exc, MTBInvertTriggerSignalChangedEvent);
                    }
                }
            }
        }


        /// <summary>
        /// Procedure for initializing lamp object.
        /// </summary>
        /// <param name="node">The node from where init information should be retrieved.</param>
        /// <param name="toCompare">Optional parameter used to decide whether a new module is to be created.
        /// Valid for all modules except DeviceMain.</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML");
            }
            base.InitFromXML(node, toCompare);

            try
            {
                // The simulation component receives the device's simulation device and this lamp's
                // CAN ID as a string. Any failure is rethrown as a configuration error naming this
                // LEDArray.
                base.InitSimulationComponent(node, new Object[] { m_Device.SimulationDevice, base.CanID.ToString() });
            }
            catch (Exception exc)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
                    MTBExceptionCode.ErrConfigFile, exc, new object[] { "LEDArray \"" + base.Name + "\"" });
            }
        }

        public override Boolean InitFromHardware()
        {
            if (!base.InitFromHardware())
            {
                return false;
            }
            try
            {
                UInt64 state = 0;
                Int32 value = 0;
                // busy holds whether the reads succeeded. If either fails, the configuration is
                // flagged as changed and false is returned.
                Boolean busy = m_BaseLEDArrayComponent.ReadStatus(out state);

                if (busy)
                {
                    busy = m_BaseLEDArrayComponent.ReadMonitoringStatus(out value);
                }

                if (busy)
                {
                    // Monitoring status 1 starts monitoring for client "MainCtrl"; any other value
                    // only applies the status read above.
                    if (value == 1)
                    {
                        // only base class is to be monitored
                        ((MTBCtrlBase)this).StartMonitoring("MainCtrl");
                    }
                    else
                    {
                        m_BaseLEDArrayComponent.ProcessStatus(state);
                    }
                }

                if (!busy)
                {
                    ConfigurationHasChanged = true;
                    TraceConfigChanged("Communication error", "", "");
                    return false;
                }

                // Determine the device type that is actually used
                String ledArrayType = ReadInformation(0);

                // The type is found by substring match on information 0, and an empty string from
                // a failed read gives UNKNOWN.
                if (ledArrayType.Contains("0000-2216-917"))
                {
                    m_LEDArrayType = MTBLEDArrayType.MULTILINE;
                }
                else if (ledArrayType.Contains("0000-2214-006"))
                {
                    m_LEDArrayType = MTBLEDArrayType.MULTILINE_STARTER;
                }
                else
                {
                    m_LEDArrayType = MTBLEDArrayType.UNKNOWN;
                }
            }
            catch (Exception exc)
            {
                // On any exception the configuration is flagged as changed before the exception is
                // wrapped.
                ConfigurationHasChanged = true;
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
                    MTBExceptionCode.ControlWareMissMatch, exc);
            }
            return true;
        }

        /// <summary>
        /// Send the set position command.
        /// </summary>
        /// <param name="position">The target position ad value.</param>
        /// <param name="mode">The set mode of the command.</param>
        /// <param name="timeout">The command timeout.</param>
        /// <returns>True if successful, else false.</returns>
        public override Boolean SetPositionCmd(Int32 position, MTBCmdSetModes mode, Int32 timeout)
        {
            if (!base.SetPositionCmd(position, mode, timeout))
            {
                return false;
            }

            // Out-of-range positions return false without sending.
            if ((position < m_MinPositionADValue) || (position > m_MaxPositionADValue))
            {
                return false;
            }
            // Target and its event are updated before sending, so they already show the new value
            // if the send fails.
            m_TargetPosition = position;
            this.OnTargetPositionChanged(position);

            // The position is sent as a 16-bit value; while locked, the XMTB variant is used.
            Byte[] msg = MTBTool.ConvertCan29Data((Byte)m_CanID, (Int16)position);
            if (!SendMessage((short)MTBTool.Can29CmdClassMTBEnum.CLASS_25_WRITESET,
                            (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                            (Int16)(m_IsLocked ? MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SETSTATE_XMTB_MODE : MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SETSTATE),
                            msg))
            {
                return false;
            }

            return this.DoSynchronous(mode, timeout);
        }

        /// <summary>
        /// Send the read position command.
        /// </summary>
        /// <returns>Read position value.</returns>
        public override Int32 ReadPosition()
        {
            // Non-motorized lamps return the cached position without bus traffic.
            if (m_Motorization == MTBMotorization.None)
            {
                return m_Position;
            }
            Object respondMessage;
            Byte[] msg = { (Byte)m_CanID };
            if (!SendReadMessage((short)MTBTool.Can29CmdClassMTBEnum.CLASS_24_READINFO,
                               (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                               (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GETSTATE,
                               msg, out respondMessage))
            {
                // -1 signals a failed read; in the reply, the position is at bytes 1-2.
                return -1;
            }
            return MTBTool.ConvertCan29Short((byte[])respondMessage, 1);
        }

        /// <summary>
        /// Send the Switch light command.
        /// </summary>
        /// <param name="onOff">ON or OFF.</param>
        /// <param name="mode">The set mode of the command.</param>
        /// <param name="timeout">The command timeout.</param>
        /// <returns>True if successful, else false.</returns>
        protected override Boolean SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, Int32 timeout)
        {
            // Reset before sending so that only the class 9 reply to this command sets it again.
            m_SettledEvent.Reset();
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

            // 2 switches on and 1 switches off, the encoding AnalyseMessage and ReadOnOff decode.
            Byte[] msg = { (Byte)m_CanID, (Byte)(onOff == MTBOnOff.On ? 2 : 1) };
            if (!SendMessage((short)MTBTool.Can29CmdClassMTBEnum.CLASS_25_WRITESET,
                            (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                            (Int16)(m_IsLocked ? MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SWITCH_LIGHT_XMTB_MODE : MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SWITCH_LIGHT),
                            msg))
            {
                // No reply will arrive after a failed send, so busy is cleared here.
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                return false;
            }

            return DoSynchronous(mode, timeout);
        }

        /// <summary>
        /// Send the read switch light command.
        /// </summary>
        /// <returns>ON if the light is switched on, else OFF.</returns>
        protected override MTBOnOff ReadOnOff()
        {
            Object respondMessage;
            Byte[] msg = { (Byte)m_CanID };
            if (!SendReadMessage((short)MTBTool.Can29CmdClassMTBEnum.CLASS_24_READINFO,
                               (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_GROUP,
                               (Int16)MTBTool.Can29CmdEnum.MTB_CMD_LEDARRAY_SWITCH_LIGHT,
                               msg, out respondMessage))
            {
                // A failed read reports OFF, and only 2 counts as on.
                return MTBOnOff.Off;
            }
            if (((Byte[])respondMessage)[1] != 2)
            {
                return MTBOnOff.Off;
            }
            else
            {
                return MTBOnOff.On;
            }
        }



        /// <summary>
        /// Start the monitoring of the lamp object
        /// </summary>
        /// <param name="clientID">actual client name</param>
        /// <returns>True if successful, else false.</returns>
        public override Boolean StartMonitoring(String clientID)
        {
            // Base and component monitoring start first. The reads that follow seed every cache
            // through the change handlers, so subscribers get events for values that differ from
            // the cached ones.
            if (!base.StartMonitoring(clientID))
            {
                return false;
            }

            if (!m_BaseLEDArrayComponent.StartMonitoring(clientID))
            {
                return false;
            }

            this.UpdatePosition(ReadPosition());

            UInt64 state;
            if (!m_BaseLEDArrayComponent.ReadStatus(out state))
            {
                return false;
            }
            // From here on there is no path back to false; failed reads feed their fallback values
            // into the caches.
            m_BaseLEDArrayComponent.ProcessStatus(state);

            MTBOnOff onOff = ReadOnOff();
            // Event before cache so the comparison sees the old state.
            OnOnOffChanged(onOff);
            m_OnOff = onOff;

            // Update information about operation mode in use
            UpdateOperationMode(ReadOperationMode());

            // Update information about LED Array pattern
            MTBLEDArrayContrastType contrastType;
            Single numericalAperture;
            UInt16 patternAngle;
            Single numericalApertureInnerRing;
            Byte RGBRed;
            Byte RGBGreen;
            Byte RGBBlue;
            // A failed pattern read leaves the cached pattern as it was.
            if (ReadPattern(out contrastType, out numericalAperture, out patternAngle, out numericalApertureInnerRing, out RGBRed, out RGBGreen, out RGBBlue))
            {
                UpdatePattern(contrastType, numericalAperture, patternAngle, numericalApertureInnerRing, RGBRed, RGBGreen, RGBBlue);
            }

            // Update information about LED Array sub pattern signalization
            UpdateSubPatternCount(ReadSubPatternCount());

            Byte subPatternNumber;
            Int32 brightness;
            UInt32 duration;
            // Entries are read from 0 upward until a read fails or an end entry (sub-pattern 255)
            // appears. The loop covers at most entries 0 to 254, and a successfully read end entry
            // is cached too.
            for (Byte cacheId = 0; cacheId < 255; ++cacheId)
            {
                if(!ReadTriggerBufferEntry(cacheId, out subPatternNumber, out brightness, out duration))
                {
                    break;
                }
                OnTriggerBufferEntryChanged(cacheId, subPatternNumber, brightness, duration);

                // Cached after the event so the event compares against the previous value.
                m_TriggerBuffer[cacheId] = new TriggerBufferEntry(subPatternNumber, brightness, duration);

                if (!m_TriggerBuffer[cacheId].IsValid) // Last entry was read
                {
                    break;
                }
            }

            Byte trig;
            ReadInvertTriggerSignal(out trig);
            OnInvertTriggerSignalChanged(trig);
            m_InvertTrigger = trig;

            return true;
        }

        /// <summary>
        /// Stop the monitoring of the lamp object
        /// </summary>
        /// <param name="clientID">actual client name</param>
        /// <returns>True if successful, else false.</returns>
        public override bool StopMonitoring(String clientID)
        {
            // Base first; if it fails, the component's monitoring is left running.
            if (!base.StopMonitoring(clientID))
            {
                return false;
            }

            if (!m_BaseLEDArrayComponent.StopMonitoring(clientID))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set component status to locked.
        /// </summary>
        /// <param name="clientID">Name of client for identification</param>
        public override Boolean Lock(String clientID)
        {
            // Locking is handed entirely to the component.
            return m_BaseLEDArrayComponent.Lock(clientID);
        }

        /// <summary>
        /// Set component status to unlocked.
        /// </summary>
        /// <param name="clientID">Name of client for identification</param>
        public override Boolean Unlock(String clientID)
        {
            return m_BaseLEDArrayComponent.Unlock(clientID);
        }

        #region IMTBLEDArray
        /// <summary>
        /// Gets the type of the LEDArray.
        /// </summary>
        public MTBLEDArrayType ArrayType
        {
            get { return m_LEDArrayType; }
        }

        /// <summary>
        /// Gets the intensity and contrast pattern formed by the LEDs.
        /// The values are buffered and made available within the GetPattern command.
        /// </summary>
        /// <param name="contrastType">Returns the contrast type to apply to the pattern.</param>
        /// <param name="numericalAperture">Returns the numerical aperture of the pattern formed by the LEDs.</param>
        /// <param name="patternAngle">Returns the pattern angle representing the orientation of the pattern (anti-clockwise angle degree starting right).</param>
        /// <param name="numericalApertureInnerRing">Returns the numerical aperture of the inner, absent ring of LEDs.</param>
        /// <param name="RGBRed">Returns the light intensity of the red LEDs.</param>
        /// <param name="RGBGreen">Returns the light intensity of the green LEDs.</param>
        /// <param name="RGBBlue">Returns the light intensity of the blue LEDs.</param>
        /// <returns>Returns True if successful, else False.</returns>
        public Boolean GetPattern(out MTBLEDArrayContrastType contrastType, out Single numericalAperture, out UInt16 patternAngle, out Single numericalApertureInnerRing, out Byte RGBRed, out Byte RGBGreen, out Byte RGBBlue)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // Without monitoring, the pattern is read afresh into the cache. With monitoring, the
            // cache kept by AnalyseMessage is returned without bus traffic.
            if (!IsMonitoring)
            {
                MTBLEDArrayContrastType localcontrastType;
                Single localnumericalAperture;
                UInt16 localpatternAngle;
                Single localnumericalApertureInnerRing;
                Byte localRGBRed;
                Byte localRGBGreen;
                Byte localRGBBlue;
                if (ReadPattern(out localcontrastType, out localnumericalAperture, out localpatternAngle, out localnumericalApertureInnerRing, out localRGBRed, out localRGBGreen, out localRGBBlue))
                {
                    UpdatePattern(localcontrastType, localnumericalAperture, localpatternAngle, localnumericalApertureInnerRing, localRGBRed, localRGBGreen, localRGBBlue);
                }
                else
                {
                    contrastType = 0;
                    numericalAperture = 0;
                    patternAngle = 0;
                    numericalApertureInnerRing = 0;
                    RGBRed = 0;
                    RGBGreen = 0;
                    RGBBlue = 0;
                    return false;
                }
            }
            contrastType = m_ContrastType;
            numericalAperture = m_NumericalAperture;
            patternAngle = m_PatternAngle;
            numericalApertureInnerRing = m_NumericalApertureInnerRing;
            RGBRed = m_RGBRed;
            RGBGreen = m_RGBGreen;
            RGBBlue = m_RGBBlue;
            return true;
        }

        /// <summary>
        /// Sets the intensity and contrast pattern formed by the LEDs.
        /// </summary>
        /// <param name="contrastType">The contrast type to apply to the pattern.</param>
        /// <param name="numericalAperture">The numerical aperture of the pattern formed by the LEDs.</param>
        /// <param name="patternAngle">The pattern angle representing the orientation of the pattern (anti-clockwise angle degree starting right).</param>
        /// <param name="numericalApertureInnerRing">The numerical aperture of the inner, absent ring of LEDs.</param>
        /// <param name="RGBRed">The light intensity of the red LEDs.</param>
        /// <param name="RGBGreen">The light intensity of the green LEDs.</param>
        /// <param name="RGBBlue">The light intensity of the blue LEDs.</param>
        /// <returns>Returns True if successful, else False.</returns>
        public Boolean SetPattern(MTBLEDArrayContrastType contrastType, Single numericalAperture, UInt16 patternAngle, Single numericalApertureInnerRing, Byte RGBRed, Byte RGBGreen, Byte RGBBlue)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // This overload refuses any lock; the clientID overload refuses only a lock held by
            // another client.
            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }

            // Waits until settled, and -1 is passed through as the timeout.
            return SetPatternCmd(contrastType, numericalAperture, patternAngle, numericalApertureInnerRing, RGBRed, RGBGreen, RGBBlue, MTBCmdSetModes.Wait, -1);
        }

        /// <summary>
        /// Sets the intensity and contrast pattern formed by the LEDs.
        /// </summary>
        /// <param name="clientID">Must match the locking id.</param>
        /// <param name="contrastType">The contrast type to apply to the pattern.</param>
        /// <param name="numericalAperture">The numerical aperture of the pattern formed by the LEDs.</param>
        /// <param name="patternAngle">The pattern angle representing the orientation of the pattern (anti-clockwise angle degree starting right).</param>
        /// <param name="numericalApertureInnerRing">The numerical aperture of the inner, absent ring of LEDs.</param>
        /// <param name="RGBRed">The light intensity of the red LEDs.</param>
        /// <param name="RGBGreen">The light intensity of the green LEDs.</param>
        /// <param name="RGBBlue">The light intensity of the blue LEDs.</param>
        /// <returns>Returns True if successful, else False.</returns>
        public Boolean SetPattern(String clientID, MTBLEDArrayContrastType contrastType, Single numericalAperture, UInt16 patternAngle, Single numericalApertureInnerRing, Byte RGBRed, Byte RGBGreen, Byte RGBBlue)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            return SetPatternCmd(contrastType, numericalAperture, patternAngle, numericalApertureInnerRing, RGBRed, RGBGreen, RGBBlue, MTBCmdSetModes.Wait, -1);
        }

        /// <summary>
        /// Gets the LEDArray user-defined pattern/sub-pattern.
        /// </summary>
        /// <param name="subPatternIndex">Returns the 8 bit user-defined pattern/sub-pattern index.</param>
        /// <param name="lineIndex">Returns the 8 bit line number.</param>
        /// <param name="LEDIntensity">Returns the 24 LEDIntensity.</param>
        /// <param name="RGBRed">Returns the 8 bit light intensity of the red LEDs.</param>
        /// <param name="RGBGreen">Returns the 8 bit light intensity of the green LEDs.</param>
        /// <param name="RGBBlue">Returns the 8 bit light intensity of the blue LEDs.</param>
        /// <returns>Returns True if successful, else False.</returns>
        public Boolean GetUserDefinedPattern(out Byte subPatternIndex, out Byte lineIndex, out Int16[] LEDIntensity, out Byte RGBRed, out Byte RGBGreen, out Byte RGBBlue)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            Byte localsubPatternIndex, locallineIndex, localRGBRed, localRGBGreen, localRGBBlue;
            Int16[] localLEDIntensity;
            // Always read from the device; nothing is cached.
            if (ReadUserDefinedPattern(out localsubPatternIndex, out locallineIndex, out localLEDIntensity, out localRGBRed, out localRGBGreen, out localRGBBlue))
            {
                subPatternIndex = localsubPatternIndex;
                lineIndex = locallineIndex;
                LEDIntensity = localLEDIntensity;
                RGBRed = localRGBRed;
                RGBGreen = localRGBGreen;
                RGBBlue = localRGBBlue;
            }
            else
            {
                subPatternIndex = 0;
                lineIndex = 0;
                LEDIntensity = new short[0];
                RGBRed = 0;
                RGBGreen = 0;
                RGBBlue = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the LEDArray user-defined pattern/sub-pattern.
        /// </summary>
        /// <param name="subPatternIndex">The 8 bit user-defined pattern/sub-pattern index.</param>
        /// <param name="lineIndex">The 8 bit line number.</param>
        /// <param name="LEDIntensity">The 24 LED intensity.</param>
        /// <param name="RGBRed">The 8 bit light intensity of the red LEDs.</param>
        /// <param name="RGBGreen">The 8 bit light intensity of the green LEDs.</param>
        /// <param name="RGBBlue">The 8 bit light intensity of the blue LEDs.</param>
        /// <returns>Returns True if successful, else False.</returns>
        public Boolean SetUserDefinedPattern(Byte subPatternIndex, Byte lineIndex, Int16[] LEDIntensity, Byte RGBRed, Byte RGBGreen, Byte RGBBlue)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }

            return SetUserDefinedPatternCmd(subPatternIndex, lineIndex, LEDIntensity, RGBRed, RGBGreen, RGBBlue, MTBCmdSetModes.Wait, -1);
        }

        /// <summary>
        /// Sets the LEDArray user-defined pattern/sub-pattern.
        /// </summary>
        /// <param name="clientID">Must match the locking id.</param>
        /// <param name="subPatternIndex">The 8 bit user-defined pattern/sub-pattern index.</param>
        /// <param name="lineIndex">The 8 bit line number.</param>
        /// <param name="LEDIntensity">The 24 LED intensity.</param>
        /// <param name="RGBRed">The 8 bit light intensity of the red LEDs.</param>
        /// <param name="RGBGreen">The 8 bit light intensity of the green LEDs.</param>
        /// <param name="RGBBlue">The 8 bit light intensity of the blue LEDs.</param>
        /// <returns>Returns True if successful, else False.</returns>
        public Boolean SetUserDefinedPattern(String clientID, Byte subPatternIndex, Byte lineIndex, Int16[] LEDIntensity, Byte RGBRed, Byte RGBGreen, Byte RGBBlue)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            return SetUserDefinedPatternCmd(subPatternIndex, lineIndex, LEDIntensity, RGBRed, RGBGreen, RGBBlue, MTBCmdSetModes.Wait, -1);
        }

        /// <summary>
        /// Gets the amount of sub-patterns for alternate sub-pattern signalling.
        /// </summary>
        public Byte SubPatternCount
        {
            get
            {
                if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
                {
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                }

                // Same rule as GetPattern: read when not monitoring, otherwise return the
                // monitored cache.
                if (!IsMonitoring)
                {
                    Byte count = ReadSubPatternCount();
                    UpdateSubPatternCount(count);
                }
                return m_SubPatternCount;
            }
        }

        /// <summary>
        /// Gets the currently selected sub-pattern.
        /// The value is buffered and made available within the GetSelectedSubPattern command.
        /// </summary>
        /// <returns>Returns selected Sub-Pattern.</returns>
        public Byte GetSelectedSubPattern()
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // While monitoring, the last cached value is returned. AnalyseMessage has no case for
            // the selected sub-pattern, so only reads here change it.
            if (!IsMonitoring)
            {
                Byte selectedSubPattern = ReadSelectedSubPattern();
                UpdateSelectedSubPattern(selectedSubPattern);
            }
            return m_SelectedSubPattern;
        }

        /// <summary>
        /// Select a certain sub-pattern out of a available sub-pattern.
        /// </summary>
        /// <param name="subPatternIndex">The number of the sub-pattern to select.</param>
        /// <returns>Returns True if successful, else False.</returns>
        public Boolean SelectSubPattern(Byte subPatternIndex)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }

            // Selecting does not update the cached selection.
            return SelectSubPatternCmd(subPatternIndex);
        }

        /// <summary>
        /// Select a certain sub-pattern out of a available sub-pattern.
        /// </summary>
        /// <param name="clientID">Must match the locking id.</param>
        /// <param name="subPatternIndex">The number of the sub-pattern to select.</param>
        /// <returns>Returns True if successful, else False.</returns>
        public Boolean SelectSubPattern(String clientID, Byte subPatternIndex)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            return SelectSubPatternCmd(subPatternIndex);
        }

        /// <summary>
        /// Gets the currently selected operation mode.
        /// </summary>
        /// <returns>Returns the MTBLEDArrayOperationMode.</returns>
        public MTBLEDArrayOperationMode GetOperationMode()
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // Read when not monitoring; a failed read caches mode 0.
            if (!IsMonitoring)
            {
                Byte operationMode = ReadOperationMode();
                UpdateOperationMode(operationMode);
            }
            return m_OperationMode;
        }

        /// <summary>
        /// Sets a operation mode of the LEDArray device.
        /// </summary>
        /// <param name="operationMode">The new operation mode.</param>
        /// <returns>Returns True if successful, else False.</returns>
        public Boolean SetOperationMode(MTBLEDArrayOperationMode operationMode)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }

            return SetOperationModeCmd(operationMode, MTBCmdSetModes.Wait, -1);
        }

        /// <summary>
        /// Sets a operation mode of the LEDArray device.
        /// </summary>
        /// <param name="clientID">Must match the locking id.</param>
        /// <param name="operationMode">The new operation mode.</param>
        /// <returns>Returns True if successful, else False.</returns>
        public Boolean SetOperationMode(String clientID, MTBLEDArrayOperationMode operationMode)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            return SetOperationModeCmd(operationMode, MTBCmdSetModes.Wait, -1);
        }

        /// <summary>
        /// Sets trigger buffer entry at given index to specified pattern.
        /// </summary>
        /// <param name="entryNumber">Index of the entry to update [0,255].</param>
        /// <param name="brightness">Brightness to set with the underlying unit.</param>
        /// <param name="unit">Unit of the brightness parameter.</param>
        /// <param name="subPatternIndex">Index of the sub pattern that shall be used.</param>
        /// <param name="duration">Duration of the pattern.</param>
        public void SetTriggerBufferEntry(Byte entryNumber, Double brightness, String unit, Byte subPatternIndex, UInt32 duration)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            // Brightness is converted from the given unit to the native value before the end-entry
            // check.
            Int32 brightnessNative = m_PositionScales[unit].GetADValue(brightness);

            // An end entry (255) is always sent with zero brightness and duration, whatever the
            // caller passed.
            if(subPatternIndex == 255)
            {
                brightnessNative = 0;
                duration = 0;
            }

            SetTriggerBufferEntryCmd(entryNumber, subPatternIndex, brightnessNative, duration);
        }

        /// <summary>
        /// Gets trigger buffer entry at given index.
        /// </summary>
        /// <param name="entryNumber">Index of the entry to retrieve [0,255].</param>
        /// <param name="brightness">Returns the brightness.</param>
        /// <param name="unit">Unit to use for returned brightness value (brightness param is only valid if unit matches the unit that has been used at Set...).</param>
        /// <param name="subPatternIndex">Returns the index of the sub pattern that shall be used.</param>
        /// <param name="duration">Returns the duration of the pattern.</param>
        public void GetTriggerBufferEntry(Byte entryNumber, out Double brightness, String unit, out Byte subPatternIndex, out UInt32 duration)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // Without monitoring the entry is read and cached; a failed read caches (255, 0, 0),
            // the read's defaults.
            if (!IsMonitoring)
            {
                Byte localsubPatternIndex;
                Int32 localbrightnessNative;
                UInt32 localduration;
                ReadTriggerBufferEntry(entryNumber, out localsubPatternIndex, out localbrightnessNative, out localduration);

                OnTriggerBufferEntryChanged(entryNumber, localsubPatternIndex, localbrightnessNative, localduration);
                m_TriggerBuffer[entryNumber] = new TriggerBufferEntry(localsubPatternIndex, localbrightnessNative, localduration);
            }

            // While monitoring, an index never reported falls back to (255, 0.0, 0).
            if (m_TriggerBuffer.ContainsKey(entryNumber))
            {
                subPatternIndex = m_TriggerBuffer[entryNumber].SubPatternNumber;
                // The native brightness is converted into the requested unit.
                brightness = m_PositionScales[unit].GetScaledValue(m_TriggerBuffer[entryNumber].Brightness);
                duration = m_TriggerBuffer[entryNumber].Duration;
            }
            else
            {
                subPatternIndex = 255;
                brightness = 0.0;
                duration = 0;
            }
        }

        /// <summary>
        /// Points LEDArray to a specified trigger buffer entry.
        /// </summary>
        /// <param name="entryNumber">Index of the buffer entry to point to [0,255].</param>
        public void SetTriggerBufferPointer(Byte entryNumber)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            SetTriggerBufferPointerCmd(entryNumber);
        }

        /// <summary>
        /// Gets which trigger buffer entry is actually selected.
        /// </summary>
        /// <returns>Index of trigger buffer entry the controller currently points at.</returns>
        public Byte GetTriggerBufferPointer()
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // Always read from the device, even while monitoring; failure yields 0.
            Byte tbep = ReadTriggerBufferPointer();
            OnTriggerBufferPointerChanged(tbep);
            m_TriggerBufferPointer = tbep;
            return m_TriggerBufferPointer;
        }

        /// <summary>
        /// Sets whether trigger signal is to be interpreted inverted.
        /// <remarks>
        /// False means:
        ///     release of keys -> sequential switch
        ///     1. key  ->  sequence start
        /// True means:
        ///     release of keys -> jump to sequence start
        ///     1. key  ->  sequential switch
        /// </remarks>
        /// </summary>
        /// <param name="invert">True to interpret trigger inverted.</param>
        public void SetInvertTriggerSignal(Boolean invert)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // true is sent as 1 and false as 0.
            SetInvertTriggerSignalCmd((Byte)(invert ? 1 : 0));
        }

        /// <summary>
        /// Gets whether trigger signal is to be interpreted inverted.
        /// <remarks>
        /// False means:
        ///     release of keys -> sequential switch
        ///     1. key  ->  sequence start
        /// True means:
        ///     release of keys -> jump to sequence start
        ///     1. key  ->  sequential switch
        /// </remarks>
        /// </summary>
        /// <param name="invert">True if trigger is to be interpreted inverted.</param>
        public void GetInvertTriggerSignal(out Boolean invert)
        {
            if ((Accessibility & MTBAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (!IsMonitoring)
            {
                Byte trig;
                ReadInvertTriggerSignal(out trig);
                OnInvertTriggerSignalChanged(trig);
                m_InvertTrigger = trig;
            }
            // Any non-zero value counts as inverted.
            invert = m_InvertTrigger != 0;
        }

        /// <summary>
        /// Event signalling pattern change.
        /// </summary>
        public event MTBLEDArrayPatternChangedHandler MTBPatternChangedEvent;

        /// <summary>
        /// Event signalling sub-pattern count changed.
        /// </summary>
        public event MTBLEDArraySubPatternCountChangedHandler MTBSubPatternCountChangedEvent;
        /// <summary>
        /// Event signalling selected sub pattern changed.
        /// </summary>
        public event MTBLEDArraySelectedSubPatternChangedHandler MTBSelectedSubPatternChangedEvent;
        /// <summary>
        /// Event signalling operation mode changed.
        /// </summary>
        public event MTBLEDArrayOperationModeChangedHandler MTBOperationModeChangedEvent;
        /// <summary>
        /// Event signalling trigger buffer entry changed.
        /// </summary>
        public event MTBLEDArrayTriggerBufferEntryChangedHandler MTBTriggerBufferEntryChangedEvent;
        /// <summary>
        /// Event signalling invert trigger invertation signal changed.
        /// </summary>
        public event MTBLEDArrayInvertTriggerSignalChangedHandler MTBInvertTriggerSignalChangedEvent;

        #endregion
    }
}
