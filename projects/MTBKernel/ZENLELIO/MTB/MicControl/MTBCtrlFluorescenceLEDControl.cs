namespace ZENLELIO.MTB.MicControl
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using BelbeNia;
    using ZENLELIO.MTB.Api;
    using System.Reflection;
    using log4net;
    using System.Xml;

    /// <summary>
    /// Represents the MTBCtrlFluorescenceLEDControl class.
    /// </summary>
    public class MTBCtrlFluorescenceLEDControl : MTBCtrlCan29Component, ZENLELIO.MTB.Api.IMTBFluorescenceLEDControl
    {
        /// <summary>
        /// A reference on the Log4net logActionger.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // CAN command classes and command numbers of the fluorescence LED control
        private const short CMDCLS_STATUS_EVENT = 7;
        private const short CMDCLS_INFO_OK = 9;
        private const short CMDCLS_REQUEST = 24;
        private const short CMDCLS_COMMAND = 25;
        private const short CMD_FLUORESCENCELED = 178;
        private const short SUBCMD_OPMODE = 64;
        private const short SUBCMD_OPMODE_LOCKED = 192;
        private const short SUBCMD_TRIGGERINVERT = 80;
        private const short SUBCMD_TRIGGERBUFFERPOINTER = 86;
        private const short SUBCMD_TRIGGERBUFFERENTRY = 87;
        private const byte CAN_BROADCAST_ADDR = 0;

        private MTBCtrlComponentFluorescenceLED m_BaseFluorescenceLEDComponent;

        // configuration state
        private int m_NumberOfLEDs;
        private IMTBFluorescenceLED[] m_LED;

        // cache of the first active LED - 'Active' means that there is a configuration file for this LED, it can be a different LED than 'LED 1'
        private MTBCtrlFluorescenceLED m_FirstActiveLED;

        // operation state
        private MTBFluorescenceLEDOperationMode m_OperationMode;
        private MTBFluorescenceLEDTriggerMode m_TriggerMode;

        // state of a running operation mode change
        private byte m_TargetOperationMode;
        private bool m_OperationModeChanging;
        private bool m_OperationModeEventReceived;
        private bool m_OperationModeCompletionReceived;

        /// <summary>
        /// Initializes a new instance of the MTBCtrlFluorescenceLEDControl Class.
        /// </summary>
        /// <param name="device">The device this component is attached to.</param>
        /// <remarks>The parameters given here cannot be changed anymore.</remarks>
        public MTBCtrlFluorescenceLEDControl(MTBCtrlDevice device)
            : base(device)
        {
            m_BaseFluorescenceLEDComponent = new MTBCtrlComponentFluorescenceLED(this);

            m_TriggerBuffer = new Dictionary<int, TriggerBufferEntry>();

            m_AvailableCmdSetModes["SETOPERATIONMODE"] = MTBCmdSetModes.Synchronous;
        }

        /// <summary>
        /// Analyzes and handles with a CAN message.<br />
        /// It processes the CAN messages (can messages, which were received by the connected
        /// CAN-Communication library) and updates the DLL.
        /// </summary>
        /// <param name="msgType">Indicates the type of the CAN message.</param>
        /// <param name="destAddr">The CAN destionation.</param>
        /// <param name="sourceAddr">The CAN source.</param>
        /// <param name="cmdClass">The cancommand class of the incomming message.</param>
        /// <param name="cmdNr">The cancommand number of the incomming message.</param>
        /// <param name="cmdSubNr">The cancommand subcommand number of the incomming message.</param>
        /// <param name="PID">For future use.</param>
        /// <param name="message">Stores the CAN-message value.</param>
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            byte[] messword = null;
            // A message without payload arrives as DBNull. Both that and an empty payload are
            // dropped, since every handled message needs at least the address byte.
            if (message != System.DBNull.Value)
            {
                messword = (byte[])message;
            }

            if (messword == null || messword.Length == 0)
            {
                // if parameters are null we cannot handle the message
                return;
            }

            // check for correct messages
            if (
                (messword[0] == m_CanID || messword[0] == CAN_BROADCAST_ADDR) &&
                msgType == CZCom_MessageType.CZCom_MessageType_CAN29 &&
                sourceAddr == ((MTBCtrlCanPortDevice)this.m_Device).CanNodeAddress &&
                cmdNr == CMD_FLUORESCENCELED
            )
            {


                // Only messages whose first byte is this component's CAN id or the broadcast
                // address, sent by this device's node for CMD_FLUORESCENCELED, reach this switch.
                switch (cmdClass)
                {
                    case CMDCLS_STATUS_EVENT:
                        switch (cmdSubNr)
                        {
                            case SUBCMD_OPMODE:
                                // Set before the in-flight check, so an acknowledgement arriving
                                // after this event knows the status was already seen and settles
                                // the change.
                                m_OperationModeEventReceived = true;
                                if (m_OperationModeChanging)
                                {
                                    // While a set is in flight, the mode byte of this status event
                                    // is not applied. The flag above makes the INFO_OK handler
                                    // apply the mode from the acknowledgement instead.
                                    break;
                                }

                                // This is compared before UpdateOperationMode, against the target
                                // stored by SetOperationModeCmd. For example, a target of 0x23
                                // settles only on a report of 0x23.
                                bool operationIsSettled = m_TargetOperationMode == messword[1];     // check if the new mode is the same as the target mode
                                UpdateOperationMode(messword[1]);

                                if (m_OperationModeCompletionReceived && operationIsSettled)        // a 'set' could have changed the op-mode before reaching the target mode, so settlement is not detected due to missing completion event
                                {
                                    // This branch covers the order acknowledgement first, status
                                    // event second. All change flags and the target are reset so
                                    // the next set starts clean.
                                    m_SettledEvent.Set();
                                    m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                                    m_OperationModeEventReceived = false;
                                    m_OperationModeCompletionReceived = false;
                                    m_TargetOperationMode = 0;
                                }
                                break;
                            case SUBCMD_TRIGGERINVERT:
                                {
                                    byte trigIn = messword[1];
                                    byte trigOut = 0;
                                    // Albireo messages carry only the trigger-in byte, so
                                    // trigger-out stays 0 for them.
                                    if (!m_UniqueName.Contains("Albireo"))
                                    {
                                        trigOut = messword[2];
                                    }

                                    // The event is raised before the cache fields are written,
                                    // because OnInvertTriggerSignalChanged compares against the
                                    // previous cached values to suppress repeats.
                                    OnInvertTriggerSignalChanged(trigIn, trigOut);

                                    m_InvertTriggerIn = trigIn;
                                    m_InvertTriggerOut = trigOut;
                                }
                                break;
                            case SUBCMD_TRIGGERBUFFERPOINTER:
                                byte entryNo = messword[1];

                                OnTriggerBufferPointerChanged(entryNo);

                                m_TriggerBufferPointer = entryNo;
                                break;
                            case SUBCMD_TRIGGERBUFFERENTRY:
                                {
                                    int[] intensities = new int[m_NumberOfLEDs];
                                    uint[] durations = new uint[m_NumberOfLEDs];
                                    for (int i = 0; i < m_NumberOfLEDs; i++)
                                    {
                                        // After the CAN id and entry number, each LED takes six
                                        // bytes: a 2-byte brightness at 2 + 6i and a 4-byte
                                        // duration at 4 + 6i. For example, LED index 1 uses bytes
                                        // 8-9 and 10-13. The layout assumes 2 + 6 * m_NumberOfLEDs
                                        // bytes.
                                        intensities[i] = MTBTool.ConvertCan29Short(messword, (6 * i) + 2);
                                        durations[i] = MTBTool.ConvertCan29ULong(messword, (6 * i) + 4);
                                    }

                                    // Same order as above: the event compares against the cached
                                    // entry, so the cache is written only afterwards.
                                    OnTriggerBufferEntryChanged(messword[1], intensities, durations);

                                    // update cache
                                    m_TriggerBuffer[messword[1]] = new TriggerBufferEntry(intensities, durations);
                                }
                                break;
                            default:
                                break;
                        }
                        break;

                    case CMDCLS_INFO_OK:
                        if (cmdSubNr == SUBCMD_OPMODE || cmdSubNr == SUBCMD_OPMODE_LOCKED)
                        {
                            // Both the plain and the locked subcommand are acknowledged here. If
                            // the status event came first, this acknowledgement settles the change
                            // using its own mode byte; otherwise the later status event settles
                            // it.
                            m_OperationModeCompletionReceived = true;
                            if (m_OperationModeEventReceived)
                            {
                                // already received status update
                                UpdateOperationMode(messword[1]);
                                m_SettledEvent.Set();
                                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                                m_OperationModeEventReceived = false;
                                m_OperationModeCompletionReceived = false;
                            }
                            // Cleared in both orders, so status events are applied directly again.
                            m_OperationModeChanging = false;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Splits a device mode byte into both modes, raises the change event, then caches them.
        /// The event must come first because it compares against the cached values.
        /// </summary>
        private void UpdateOperationMode(byte mode)
        {
            // The low nibble is the operation mode and the high nibble the trigger mode. For
            // example, 0x23 gives operation mode 3 and trigger mode 2.
            MTBFluorescenceLEDOperationMode operationMode = (MTBFluorescenceLEDOperationMode)(mode & 0x0F);
            MTBFluorescenceLEDTriggerMode triggerMode = (MTBFluorescenceLEDTriggerMode)(mode / 16);

            // notification
            OnOperationModeChanged(operationMode, triggerMode);

            // update cache
            m_OperationMode = operationMode;
            m_TriggerMode = triggerMode;
        }

        private byte ReadOperationMode()
        {
            object returnValue;
            // The request carries only the CAN id. Byte 1 of the reply is the packed mode byte,
            // and a failed read returns 0.
            byte[] data = MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID });
            if (!base.SendReadMessage(CMDCLS_REQUEST, CMD_FLUORESCENCELED, SUBCMD_OPMODE, data, out returnValue, 0))
            {
                return 0;
            }

            return ((byte[])returnValue)[1];
        }

        private bool SetOperationModeCmd(MTBFluorescenceLEDOperationMode operationMode, MTBFluorescenceLEDTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout)
        {
            // Operation mode 0 is refused before any flag is touched or any message is sent.
            if (operationMode == 0)
            {
                return false;
            }

            // On Albireo devices, Digital accepts only OnOff or UpDown, and DigitalContinual
            // accepts only OneShot or ZeroShot.
            if (m_UniqueName.Contains("Albireo"))
            {
                // check trigger mode parameter
                switch (operationMode)
                {
                    case MTBFluorescenceLEDOperationMode.Digital:
                        if (triggerMode != MTBFluorescenceLEDTriggerMode.OnOff && triggerMode != MTBFluorescenceLEDTriggerMode.UpDown)
                        {
                            return false;
                        }
                        break;
                    case MTBFluorescenceLEDOperationMode.DigitalContinual:
                        if (triggerMode != MTBFluorescenceLEDTriggerMode.OneShot && triggerMode != MTBFluorescenceLEDTriggerMode.ZeroShot)
                        {
                            return false;
                        }
                        break;
                    default:
                        // 'triggerMode' is just ignored for all other 'operationMode's
                        break;
                }
            }

            // The flags are reset before the command is sent, so replies from an earlier change
            // cannot settle this one. The component stays pending until AnalyseMessage reports
            // noJob.
            m_OperationModeChanging = true;
            m_OperationModeEventReceived = false;
            m_OperationModeCompletionReceived = false;
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

            // For example, trigger mode 2 with operation mode 3 gives 2 * 16 + 3 = 35 (0x23), the
            // byte UpdateOperationMode splits back.
            byte opModeB = (byte)(((byte)triggerMode * 16) + (byte)operationMode);      // the higher four bits contain the trigger mode, the lower four bit contain the operation mode
            m_TargetOperationMode = opModeB;
            byte[] data = MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID, opModeB });
            // The locked subcommand is reached only through the clientID overloads, since the
            // other overloads throw when the component is locked.
            bool ok = base.SendMessage(CMDCLS_COMMAND, CMD_FLUORESCENCELED, this.IsLocked ? SUBCMD_OPMODE_LOCKED : SUBCMD_OPMODE, data);
            if (!ok)
            {
                m_OperationModeChanging = false;
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                return false;
            }

            ok = this.DoSynchronous(cmdSetMode, timeout);
            if (!ok)
            {
                // Clearing the flag lets later status events update the cache directly after a
                // failed or timed-out wait.
                m_OperationModeChanging = false;
                return false;
            }

            return ok;
        }

        /// <summary>
        /// This function executes all operation mode change events.
        /// </summary>
        /// <param name="operationMode">The new operation mode.</param>
        /// <param name="triggerMode">The new trigger mode.</param>
        private void OnOperationModeChanged(MTBFluorescenceLEDOperationMode operationMode, MTBFluorescenceLEDTriggerMode triggerMode)
        {
            // do not fire event if op mode has not really changed
            if (operationMode == m_OperationMode && triggerMode == m_TriggerMode)
            {
                return;
            }

            // fire events
            if (MTBOperationModeChangedEvent != null)
            {
                // A subscriber whose dispatch throws is removed and the exception traced. The loop
                // runs over a snapshot of the invocation list, so the remaining subscribers are
                // still called.
                foreach (MTBFluorescenceLEDControlOperationModeChangedHandler Delegate in MTBOperationModeChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, Delegate, operationMode, triggerMode);
                    }
                    catch (Exception e)
                    {
                        MTBOperationModeChangedEvent -= Delegate;
                        AsyncHelper.TraceEventException(e, MTBOperationModeChangedEvent);
                    }
                }
            }
        }

        private object SetTriggerBufferEntryCmd(byte entryNumber, int[] brightnessNative, uint[] duration)
        {
            // One slot each for CAN id and entry number, then a short brightness and a uint
            // duration per LED. These are the 2 + 4 bytes per LED that are decoded at 2 + 6i and 4
            // + 6i. For example, 3 LEDs give 8 slots.
            object[] sendData = new object[2 + (2 * m_NumberOfLEDs)];

            sendData[0] = (byte)m_CanID;
            sendData[1] = entryNumber;
            for (int i = 0; i < m_NumberOfLEDs; i++)
            {
                // The cast keeps the -1 invalid marker as -1.
                sendData[(2 * i) + 2] = (short)brightnessNative[i];
                sendData[(2 * i) + 3] = duration[i];
            }

            byte[] data = MTBTool.ConvertCan29Data(sendData);

            object returnValue;
            bool ok = base.SendReadMessage(CMDCLS_COMMAND, CMD_FLUORESCENCELED, SUBCMD_TRIGGERBUFFERENTRY, data, out returnValue, 0);
            return ok;
        }

        private bool ReadTriggerBufferEntry(byte entryNumber, out int[] brightnessNative, out uint[] duration)
        {
            brightnessNative = new int[m_NumberOfLEDs];
            duration = new uint[m_NumberOfLEDs];

            object returnValue;
            byte[] data = MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID, entryNumber });
            if (!base.SendReadMessage(CMDCLS_REQUEST, CMD_FLUORESCENCELED, SUBCMD_TRIGGERBUFFERENTRY, data, out returnValue, 0))
            {
                return false;
            }

            for (int i = 0; i < m_NumberOfLEDs; i++)
            {
                brightnessNative[i] = MTBTool.ConvertCan29Short((byte[])returnValue, (6 * i) + 2);
                duration[i] = MTBTool.ConvertCan29ULong((byte[])returnValue, (6 * i) + 4);
            }

            return true;
        }

        /// <summary>
        /// This function executes all trigger buffer entry change events.
        /// </summary>
        /// <param name="entryNumber">The number of the buffer entry that has changed.</param>
        /// <param name="brightnessNative">The new brightness.</param>
        /// <param name="duration">The new duration.</param>
        private void OnTriggerBufferEntryChanged(byte entryNumber, int[] brightnessNative, uint[] duration)
        {
            // translate
            if (m_FirstActiveLED == null)       // occurs always on initial call, when cache is not filled yet
            {
                return;
            }

            // Uses the content comparison of TriggerBufferEntry, so an unchanged entry raises no
            // event. Callers write the cache only after this check.
            MTBCtrlFluorescenceLEDControl.TriggerBufferEntry entry = null;
            if (m_TriggerBuffer.TryGetValue(entryNumber, out entry) && entry == new TriggerBufferEntry(brightnessNative, duration))
            {
                return;
            }

            // The key is the scale name and the value holds one scaled brightness per LED, so
            // subscribers get every unit at once. All LEDs are scaled with the scales of the first
            // active LED.
            Hashtable brightnessTranslated = new Hashtable();
            foreach (DictionaryEntry scaleItem in m_FirstActiveLED.PositionScales)
            {
                double[] translatedValues = new double[brightnessNative.Length];
                for (int i = 0; i < brightnessNative.Length; i++)
                {
                    translatedValues[i] = ((MTBScale)scaleItem.Value).GetScaledValue(brightnessNative[i]);
                }
                brightnessTranslated.Add((string)scaleItem.Key, translatedValues);
            }

            if (MTBTriggerBufferEntryChangedEvent != null)
            {
                foreach (MTBFluorescenceLEDControlTriggerBufferEntryChangedHandler Delegate in MTBTriggerBufferEntryChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, Delegate, entryNumber, brightnessTranslated, duration);
                    }
                    catch (Exception e)
                    {
                        MTBTriggerBufferEntryChangedEvent -= Delegate;
                        AsyncHelper.TraceEventException(e, MTBTriggerBufferEntryChangedEvent);
                    }
                }
            }
        }

        private void SetTriggerBufferPointerCmd(byte entryNumber)
        {
            byte[] data = MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID, entryNumber });

            object returnValue;
            bool ok = base.SendReadMessage(CMDCLS_COMMAND, CMD_FLUORESCENCELED, SUBCMD_TRIGGERBUFFERPOINTER, data, out returnValue, 0);
        }

        private byte ReadTriggerBufferPointer()
        {
            object returnValue;
            byte[] data = MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID });
            if (!base.SendReadMessage(CMDCLS_REQUEST, CMD_FLUORESCENCELED, SUBCMD_TRIGGERBUFFERPOINTER, data, out returnValue, 0))
            {
                return 0;
            }

            // A failed read returns 0.
            return ((byte[])returnValue)[1];
        }

        /// <summary>
        /// This function handles a change of the trigger buffer pointer.
        /// </summary>
        /// <param name="pointer">The new buffer pointer.</param>
        private void OnTriggerBufferPointerChanged(byte pointer)
        {
        }

        private void SetInvertTriggerSignalCmd(byte trigIn, byte trigOut)
        {
            byte[] data;
            if (m_UniqueName.Contains("Albireo"))
            {
                // Albireo devices take only the trigger-in byte.
                data = MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID, trigIn });
            }
            else
            {
                data = MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID, trigIn, trigOut });
            }

            object returnValue;
            bool ok = base.SendReadMessage(CMDCLS_COMMAND, CMD_FLUORESCENCELED, SUBCMD_TRIGGERINVERT, data, out returnValue, 0);
        }

        private void ReadInvertTriggerSignal(out byte trigIn, out byte trigOut)
        {
            trigIn = 0;
            trigOut = 0;

            object returnValue;
            byte[] data = MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID });
            if (!base.SendReadMessage(CMDCLS_REQUEST, CMD_FLUORESCENCELED, SUBCMD_TRIGGERINVERT, data, out returnValue, 0))
            {
                return;
            }

            // Trigger-out is read only for non-Albireo devices; for Albireo it stays 0, and it is
            // also 0 after a failed read.
            trigIn = ((byte[])returnValue)[1];
            if (!m_UniqueName.Contains("Albireo"))
            {
                trigOut = ((byte[])returnValue)[2];
            }
        }

        /// <summary>
        /// This function executes all invert signal trigger change events.
        /// </summary>
        /// <param name="trigIn">The new 'trigger in' invert bits for output A to H.</param>
        /// <param name="trigOut">The new 'trigger out' invert bits for output A to H.</param>
        private void OnInvertTriggerSignalChanged(byte trigIn, byte trigOut)
        {
            // do not fire event if data has not really changed
            if (m_InvertTriggerIn == trigIn && m_InvertTriggerOut == trigOut)
            {
                return;
            }

            // translate
            byte[] triggerInScaled = new byte[8];
            byte[] triggerOutScaled = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                triggerInScaled[i] = (byte)((trigIn >> i) & 0x01);
                triggerOutScaled[i] = (byte)((trigOut >> i) & 0x01);
            }

            if (MTBInvertTriggerSignalChangedEvent != null)
            {
                foreach (MTBFluorescenceLEDControlInvertTriggerSignalChangedHandler Delegate in MTBInvertTriggerSignalChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, Delegate, triggerInScaled, triggerOutScaled);
                    }
                    catch (Exception e)
                    {
                        MTBInvertTriggerSignalChangedEvent -= Delegate;
                        AsyncHelper.TraceEventException(e, MTBInvertTriggerSignalChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Represents the TriggerBufferEntry class.
        /// This class contains one triggerbuffer entry entry.
        /// </summary>
        private class TriggerBufferEntry
        {
            private int[] m_Brightness;
            private uint[] m_Duration;

            /// <summary>
            /// Initializes a new instance of the TriggerBufferEntry Class.
            /// </summary>
            /// <param name="brightness">Sets the brightness-property of this class.</param>
            /// <param name="duration">Sets the duration-property of this class.</param>
            public TriggerBufferEntry(int[] brightness, uint[] duration)
            {
                this.m_Brightness = brightness;
                this.m_Duration = duration;
            }

            /// <summary>
            /// Gets or sets the brightness-array.
            /// </summary>
            public int[] Brightness
            {
                get { return m_Brightness; }
                set { m_Brightness = value; }
            }

            /// <summary>
            /// Gets or sets the duration-array.
            /// </summary>
            public uint[] Duration
            {
                get { return m_Duration; }
                set { m_Duration = value; }
            }

            /// <summary>
            /// Checks if the buffer entry is a valid one. 
            /// </summary>
            /// <returns>If true, the entry is valid else false.</returns>
            public bool IsValid
            {
                get
                {
                    // A negative brightness is the invalid-entry marker written by
                    // SetTriggerBufferEntry. StartMonitoring treats the first such entry as the
                    // end of the buffer. An empty brightness array counts as valid.
                    foreach (int b in m_Brightness)
                    {
                        if (b < 0)
                            return false;
                    }
                    return true;
                }
            }

            /// <summary>
            /// Implements the == operator.
            /// </summary>
            /// <param name="left">Left operand.</param>
            /// <param name="right">Right operand.</param>
            /// <returns><b>true</b> if the specified objects are equal; otherwise, <b>false</b>.</returns>
            public static bool operator ==(TriggerBufferEntry left, TriggerBufferEntry right)
            {
                // Object.Equals avoids calling this operator recursively for the null test. Two
                // nulls are equal; one null is not.
                if (Object.Equals(left, null))
                {
                    if (Object.Equals(right, null))
                        return true;
                    else
                        return false;
                }
                return left.Equals(right);
            }

            /// <summary>
            /// Implements the != operator.
            /// </summary>
            /// <param name="left">Left operand.</param>
            /// <param name="right">Right operand.</param>
            /// <returns><b>true</b> if the specified objects are not equal; otherwise, <b>false</b>.</returns>
            public static bool operator !=(TriggerBufferEntry left, TriggerBufferEntry right)
            {
                if (Object.Equals(left, null))
                {
                    if (Object.Equals(right, null))
                        return false;
                    else
                        return true;
                }
                return !left.Equals(right);
            }

            /// <summary>
            /// Determines whether the specified Object is equal to the current Object.
            /// </summary>
            /// <param name="obj">The Object to compare.</param>
            /// <returns><b>true</b> if the specified Object is equal to the current Object; otherwise, <b>false</b>.</returns>
            /// <remarks>Additionally to the overwritten function, this function compares all properties of both objects.</remarks>
            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                TriggerBufferEntry a = (TriggerBufferEntry)obj;

                // Entries are equal only if both arrays have the same length and the same values
                // in order.
                if (a.m_Brightness.Length != this.m_Brightness.Length)
                    return false;
                if (a.m_Duration.Length != this.m_Duration.Length)
                    return false;

                for (int i = 0; i < this.m_Brightness.Length; i++)
                {
                    if (a.m_Brightness[i] != this.m_Brightness[i])
                        return false;
                }

                for (int i = 0; i < this.m_Duration.Length; i++)
                {
                    if (a.m_Duration[i] != this.m_Duration[i])
                        return false;
                }

                return true;
            }

            /// <summary>
            /// Returns the hashcode for this instance.
            /// </summary>
            /// <returns>A hash code for the current Object.</returns>
            public override int GetHashCode()
            {
                return this.m_Brightness.GetHashCode() ^ 
                    this.m_Duration.GetHashCode();
            }
        }

        #region IMTBFluorescenceLEDControl

        private Dictionary<int, TriggerBufferEntry> m_TriggerBuffer;
        private byte m_TriggerBufferPointer;
        private byte m_InvertTriggerIn;
        private byte m_InvertTriggerOut;

        /// <summary>
        /// Gets the number of LEDs that are installed in this system.
        /// </summary>
        /// <value>Returns the number of LEDs.</value>
        public int NumberOfLEDs
        {
            get
            {
                return m_NumberOfLEDs;
            }
        }

        /// <summary>
        /// Gets an array with all LEDs that are installed in this system.
        /// </summary>
        /// <value>Returns the LED array.</value>
        public IMTBFluorescenceLED[] LED
        {
            get
            {
                return m_LED;
            }
        }

        /// <summary>
        /// Gets the current operation mode.
        /// </summary>
        /// <param name="operationMode">The operation mode.</param>
        /// <param name="triggerMode">The trigger mode.</param>
        public void GetOperationMode(out MTBFluorescenceLEDOperationMode operationMode, out MTBFluorescenceLEDTriggerMode triggerMode)
        {
            // Every public accessor throws unless the component is at least readable or writable.
            if ((this.Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // The device is queried only without monitoring; with monitoring, the cache kept by
            // AnalyseMessage is returned. A failed read yields mode byte 0, which is cached as
            // operation and trigger mode 0.
            if (!this.IsMonitoring)
            {
                byte currentMode = ReadOperationMode();
                UpdateOperationMode(currentMode);
            }

            operationMode = m_OperationMode;
            triggerMode = m_TriggerMode;
        }

        /// <summary>
        /// Sets the selected operation mode.
        /// </summary>
        /// <param name="operationMode">The new operation mode.</param>
        /// <param name="triggerMode">The new trigger mode.</param>
        /// <param name="cmdSetMode">Specifies if and how long the operation waits until operation mode is accepted.</param>
        /// <param name="timeout">wait time in msec. minus one means infinite.</param>
        /// <returns>Returns <b>true</b> when execution was successful else <b>false</b>.</returns>
        /// <exception cref="MTBException">The component is not accessible, or the component is locked.</exception>
        public bool SetOperationMode(MTBFluorescenceLEDOperationMode operationMode, MTBFluorescenceLEDTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout)
        {
            if ((this.Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (this.IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }

            return SetOperationModeCmd(operationMode, triggerMode, cmdSetMode, timeout);
        }

        /// <summary>
        /// Sets the selected operation mode.
        /// </summary>
        /// <param name="operationMode">The new operation mode.</param>
        /// <param name="triggerMode">The new trigger mode.</param>
        /// <param name="cmdSetMode">Specifies if and how long the operation waits until operation mode is accepted.</param>
        /// <returns>Returns <b>true</b> when execution was successful else <b>false</b>.</returns>
        /// <exception cref="MTBException">The component is not accessible, or the component is locked.</exception>
        public bool SetOperationMode(MTBFluorescenceLEDOperationMode operationMode, MTBFluorescenceLEDTriggerMode triggerMode, MTBCmdSetModes cmdSetMode)
        {
            if ((this.Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (this.IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }

            return SetOperationModeCmd(operationMode, triggerMode, cmdSetMode, -1);
        }

        /// <summary>
        /// Sets the selected operation mode.
        /// </summary>
        /// <param name="clientID">The client ID needed for locking.</param>
        /// <param name="operationMode">The new operation mode.</param>
        /// <param name="triggerMode">The new trigger mode.</param>
        /// <param name="cmdSetMode">Specifies if and how long the operation waits until operation mode is accepted.</param>
        /// <param name="timeout">wait time in msec. minus one means infinite.</param>
        /// <returns>Returns <b>true</b> when execution was successful else <b>false</b>.</returns>
        /// <exception cref="MTBException">The component is not accessible, or the component is locked by another client.</exception>
        public bool SetOperationMode(string clientID, MTBFluorescenceLEDOperationMode operationMode, MTBFluorescenceLEDTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout)
        {
            if ((this.Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (this.IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            return SetOperationModeCmd(operationMode, triggerMode, cmdSetMode, timeout);
        }

        /// <summary>
        /// Sets the selected operation mode.
        /// </summary>
        /// <param name="clientID">The client ID needed for locking.</param>
        /// <param name="operationMode">The new operation mode.</param>
        /// <param name="triggerMode">The new trigger mode.</param>
        /// <param name="cmdSetMode">Specifies if and how long the operation waits until operation mode is accepted.</param>
        /// <returns>Returns <b>true</b> when execution was successful else <b>false</b>.</returns>
        /// <exception cref="MTBException">The component is not accessible, or the component is locked by another client.</exception>
        public bool SetOperationMode(string clientID, MTBFluorescenceLEDOperationMode operationMode, MTBFluorescenceLEDTriggerMode triggerMode, MTBCmdSetModes cmdSetMode)
        {
            if ((this.Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (this.IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            return SetOperationModeCmd(operationMode, triggerMode, cmdSetMode, -1);
        }

        /// <summary>
        /// Event for change of operation mode.
        /// </summary>
        public event MTBFluorescenceLEDControlOperationModeChangedHandler MTBOperationModeChangedEvent;

        /// <summary>
        /// Sets the brightness and duration of all LEDs individually for one buffer entry.
        /// </summary>
        /// <param name="entryNumber">The number of the entry to write (255=addDynamic).</param>
        /// <param name="brightness">The new brightness.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="duration">The new duration.</param>
        /// <exception cref="MTBException">
        /// If the component is not accessible
        /// or 'brightness' is <b>null</b> or 'duration' is <b>null</b>
        /// or 'brightness' and 'duration' differ in length
        /// or there is no active LED.
        /// </exception>
        public void SetTriggerBufferEntry(byte entryNumber, double[] brightness, string unit, uint[] duration)
        {
            if ((this.Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            bool setZeroValue = false;

            // Both arrays must be non-null, non-empty and of equal length.
            if (brightness == null || duration == null || brightness.Length == 0 || duration.Length == 0 || brightness.Length != duration.Length)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongTriggerBufferEntry"), MTBExceptionCode.ClientWrongMessageData);
            }

            if (m_FirstActiveLED == null)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNoLED"), MTBExceptionCode.MTBCtrlCommandError);
            }

            // This writes into the caller's array.
            if (brightness.Length != m_NumberOfLEDs)
            {
                // mark the entry as invalid
                brightness[0] = -1;
            }

            // translate
            int[] brightnessInt = new int[brightness.Length];
            for (int i = 0; i < brightnessInt.Length; i++)
            {
                // Brightness is converted to AD values through the named scale of the first active
                // LED.
                brightnessInt[i] = m_FirstActiveLED.PositionScales[unit].GetADValue(brightness[i]);
            }

            // check if out of limits, this only checks the brightness of each LED, the duration is not checked
            for (int i = 0; i < brightnessInt.Length; i++)
            {
                if (brightnessInt[i] < m_FirstActiveLED.MinPositionADValue || brightnessInt[i] > m_FirstActiveLED.MaxPositionADValue)
                {
                    setZeroValue = true;
                    break;
                }
            }

            // A brightness outside the AD limits of the first active LED does not reject the call.
            // Instead the whole entry is replaced by -1 brightness and 0 duration for every LED,
            // which makes it an invalid entry.
            if (setZeroValue)
            {
                // overwrite all values to set zero value
                brightnessInt = new int[m_NumberOfLEDs];
                duration = new uint[m_NumberOfLEDs];
                for (int i = 0; i < m_NumberOfLEDs; i++)
                {
                    brightnessInt[i] = -1;
                    duration[i] = 0;
                }
            }

            SetTriggerBufferEntryCmd(entryNumber, brightnessInt, duration);
        }

        /// <summary>
        /// Gets the brightness and duration of one buffer entry.
        /// </summary>
        /// <param name="entryNumber">The number of entry to read (255=addDynamic).</param>
        /// <param name="brightness">[out] Represents the brightness values.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="duration">[out] Represents the duration values.</param>
        /// <exception cref="MTBException">The component is not accessible.</exception>
        /// <remarks>If your component is not in the monitoring mode, this function performs a blocking call.</remarks>
        public void GetTriggerBufferEntry(byte entryNumber, out double[] brightness, string unit, out uint[] duration)
        {
            if ((this.Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // The arrays are always sized by m_NumberOfLEDs. A brightness of -1 with duration 0
            // stands for no LED or an uncached entry.
            brightness = new double[m_NumberOfLEDs];
            duration = new uint[m_NumberOfLEDs];

            // handle if no LEDs at all
            if (m_FirstActiveLED == null)
            {
                // set zero values
                for (int i = 0; i < m_NumberOfLEDs; i++)
                {
                    brightness[i] = -1;
                    duration[i] = 0;
                }
                return;
            }

            // Without monitoring, the entry is read from the device and cached. With monitoring,
            // the cache filled by StartMonitoring and AnalyseMessage is used.
            if (!base.IsMonitoring)
            {
                int[] intensitiesRead;
                uint[] durationsRead;

                ReadTriggerBufferEntry(entryNumber, out intensitiesRead, out durationsRead);
                OnTriggerBufferEntryChanged(entryNumber, intensitiesRead, durationsRead);

                m_TriggerBuffer[entryNumber] = new TriggerBufferEntry(intensitiesRead, durationsRead);
            }

            if (m_TriggerBuffer.ContainsKey(entryNumber))
            {
                for (int i = 0; i < m_NumberOfLEDs; i++)
                {
                    brightness[i] = m_FirstActiveLED.PositionScales[unit].GetScaledValue(m_TriggerBuffer[entryNumber].Brightness[i]);
                    duration[i] = m_TriggerBuffer[entryNumber].Duration[i];
                }
            }
            else
            {
                for (int i = 0; i < m_NumberOfLEDs; i++)
                {
                    brightness[i] = -1;
                    duration[i] = 0;
                }
            }
        }

        /// <summary>
        /// Sets the pointer for trigger buffer.
        /// </summary>
        /// <param name="entryNumber">The number of the entry to set.</param>
        /// <exception cref="MTBException">The component is not accessible.</exception>
        public void SetTriggerBufferPointer(byte entryNumber)
        {
            if ((this.Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            SetTriggerBufferPointerCmd(entryNumber);
        }

        /// <summary>
        /// Gets the pointer of the active trigger buffer entry.
        /// </summary>
        /// <returns>Returns the pointer for the triggerbuffer.</returns>
        /// <exception cref="MTBException">The component is not accessible.</exception>
        public byte GetTriggerBufferPointer()
        {
            if ((this.Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // The pointer is read from the device on every call, also while monitoring.
            byte pointer = ReadTriggerBufferPointer();
            OnTriggerBufferPointerChanged(pointer);

            m_TriggerBufferPointer = pointer;
            return m_TriggerBufferPointer;
        }

        /// <summary>
        /// Event for change of trigger buffer entry.
        /// </summary>
        public event MTBFluorescenceLEDControlTriggerBufferEntryChangedHandler MTBTriggerBufferEntryChangedEvent;

        /// <summary>
        /// Sets the signal invert for trigger in and trigger out individually.
        /// </summary>
        /// <param name="triggerIn">The new 'trigger in' invert values for output A to H.</param>
        /// <param name="triggerOut">The new 'trigger out' invert values for output A to H.</param>
        /// <exception cref="MTBException">The component is not accessible.</exception>
        public void SetInvertTriggerSignal(byte[] triggerIn, byte[] triggerOut)
        {
            if ((this.Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            byte[] trigInScaled = triggerIn;
            byte[] trigOutScaled = triggerOut;
            // If either array is null or empty, both invert patterns are cleared.
            if (triggerIn == null || triggerOut == null || triggerIn.Length == 0 || triggerOut.Length == 0)
            {
                // set zero
                trigInScaled = new byte[8];
                trigOutScaled = new byte[8];
            }

            // Pads with zeros or truncates to the eight outputs A to H.
            Array.Resize(ref trigInScaled, 8);
            Array.Resize(ref trigOutScaled, 8);

            // translate to byte        bit0 ... bit7
            byte trigIn = 0;
            byte trigOut = 0;
            for (int i = 0; i < 8; i++)
            {
                // Any value above 0 sets bit i. For example, 1,0,2 gives 0x05.
                trigIn |= (byte)((trigInScaled[i] > 0 ? 1 : 0) << i);
                trigOut |= (byte)((trigOutScaled[i] > 0 ? 1 : 0) << i);
            }

            SetInvertTriggerSignalCmd(trigIn, trigOut);
        }

        /// <summary>
        /// Gets the signal invert for trigger in and trigger out individually.
        /// </summary>
        /// <param name="triggerIn">[out] The 'trigger in' invert values for output A to H.</param>
        /// <param name="triggerOut">[out] The 'trigger out' invert values for output A to H.</param>
        /// <exception cref="MTBException">The component is not accessible.</exception>
        public void GetInvertTriggerSignal(out byte[] triggerIn, out byte[] triggerOut)
        {
            if ((this.Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // Without monitoring the device is read and the cache refreshed; with monitoring, the
            // cached bytes are unpacked directly.
            if (!this.IsMonitoring)
            {
                byte trigIn = 0;
                byte trigOut = 0;
                ReadInvertTriggerSignal(out trigIn, out trigOut);

                OnInvertTriggerSignalChanged(trigIn, trigOut);

                m_InvertTriggerIn = trigIn;
                m_InvertTriggerOut = trigOut;
            }

            triggerIn = new byte[8];
            triggerOut = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                triggerIn[i] = (byte)((m_InvertTriggerIn >> i) & 0x01);
                triggerOut[i] = (byte)((m_InvertTriggerOut >> i) & 0x01);
            }
        }

        /// <summary>
        /// Event for change of invert trigger signal.
        /// </summary>
        public event MTBFluorescenceLEDControlInvertTriggerSignalChangedHandler MTBInvertTriggerSignalChangedEvent;
        #endregion

        #region Overrides
        /// <summary>
        /// Do some additional things on Init from configuration.
        /// </summary>
        /// <param name="node">XML node, containing settings of the object.</param>
        /// <param name="toCompare">The CAN-Object to compare.</param>
        /// <exception cref="MTBException">An exception was occurred like wrong configuration file.</exception>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML");
            }

            base.InitFromXML(node, toCompare);

            try
            {
                XmlNode number = node["NumberOfLEDs"];
                if (number != null)
                {
                    // Without this node the count stays 0 and Init builds an empty LED array.
                    // Parse errors are reported as a configuration error.
                    m_NumberOfLEDs = Int16.Parse(number.InnerXml);
                }
            }
            catch (Exception e)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, "LampFluorescenceLEDControl \"" + this.Name + "\"");
            }
        }

        /// <summary>
        /// Does some additional things on init.
        /// </summary>
        /// <exception cref="MTBException">An error while analysing components from device.</exception>
        public override void Init()
        {
            // call base function
            base.Init();

            // init array
            m_LED = new IMTBFluorescenceLED[m_NumberOfLEDs];

            // Get LEDs from Device
            string id = String.Empty;

            // The _1 or _2 suffix of this ID selects the matching LED components. For example, an
            // ID ending in _2 with two LEDs gives MTBLED1_2 and MTBLED2_2; any other ID uses
            // MTBLED1, MTBLED2.
            if (this.ID.EndsWith("_1"))
            {
                id = "_1";
            }
            else if (this.ID.EndsWith("_2"))
            {
                id = "_2";
            }

            // m_NumberOfLEDs comes from InitFromXML, so that has to run before Init.
            for (int i = 0; i < m_NumberOfLEDs; i++)
            {
                m_LED[i] = (IMTBFluorescenceLED)m_Device.GetComponentFullConfig(string.Format("MTBLED{0}{1}", (i+1), id));
            }
        }

        /// <summary>
        /// Does some additional things after online check.
        /// </summary>
        /// <returns>
        /// Returns <b>true</b> when execution was successful else <b>false</b>.
        /// </returns>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
            {
                return false;
            }

            try
            {
                // cache first active LED
                for (int i = 0; i < m_NumberOfLEDs; i++)
                {
                    // The first non-null LED supplies the scales and AD limits used for all LEDs.
                    // If none exists, the field stays null: trigger buffer writes then throw, and
                    // reads return markers.
                    if (m_LED[i] != null)
                    {
                        m_FirstActiveLED = (MTBCtrlFluorescenceLED)m_LED[i];
                        break;
                    }
                }

                int dataVersion;
                bool ok = m_BaseFluorescenceLEDComponent.ReadMonitoringStatus(out dataVersion);

                if (ok)
                {
                    // A monitoring status of 1 starts monitoring, which reads and processes the
                    // status itself and fills the caches; Status then provides the data version.
                    // Otherwise the status is read directly.
                    if (dataVersion == 1)
                    {
                        this.StartMonitoring("MainCtrl");
                        dataVersion = m_BaseFluorescenceLEDComponent.Status;
                    }
                    else
                    {
                        ok = m_BaseFluorescenceLEDComponent.ReadStatus(out dataVersion);
                    }
                }

                if (ok)
                {
                    m_BaseFluorescenceLEDComponent.ProcessStatus(dataVersion);
                }

                if (!ok)
                {
                    // A communication failure marks the configuration as changed and fails the
                    // initialisation.
                    base.ConfigurationHasChanged = true;
                    TraceConfigChanged("Communication error", "", "");
                    return false;
                }
            }
            catch (Exception e)
            {
                base.ConfigurationHasChanged = true;
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.FinishInitError, e);
            }

            return true;
        }

        /// <summary>
        /// Starts and enables the monitoring mode.
        /// </summary>
        /// <param name="clientID">The ID of the client, which wants to start the monitoring.</param>
        /// <returns>Returns <b>true</b> when execution was successful else <b>false</b>.</returns>
        public override bool StartMonitoring(string clientID)
        {
            // do this here for correct event processing later
            if (!base.StartMonitoring(clientID))
            {
                return false;
            }

            // The base fluorescence LED component has to start monitoring too, before the status
            // is read.
            if (!m_BaseFluorescenceLEDComponent.StartMonitoring(clientID))
            {
                return false;
            }

            int dataVersion;
            if (!m_BaseFluorescenceLEDComponent.ReadStatus(out dataVersion))
            {
                return false;
            }

            m_BaseFluorescenceLEDComponent.ProcessStatus(dataVersion);

            // update cache
            UpdateOperationMode(ReadOperationMode());

            int[] intensitiesRead;
            uint[] durationsRead;
            // Reads entries 0 to 254 until a read fails or an invalid entry is met; that invalid
            // entry is still cached. The bound must stay below 256, otherwise the byte counter
            // wraps to 0 and cannot end the loop by itself.
            for (byte i = 0; i < 255; i++)
            {
                if (!ReadTriggerBufferEntry(i, out intensitiesRead, out durationsRead))
                {
                    break;
                }

                OnTriggerBufferEntryChanged(i, intensitiesRead, durationsRead);

                // update cache
                m_TriggerBuffer[i] = new TriggerBufferEntry(intensitiesRead, durationsRead);

                if (!m_TriggerBuffer[i].IsValid)        // first invalid entry is the last one in buffer
                {
                    break;
                }
            }

            byte trigIn;
            byte trigOut;
            ReadInvertTriggerSignal(out trigIn, out trigOut);

            OnInvertTriggerSignalChanged(trigIn, trigOut);

            // update cache
            m_InvertTriggerIn = trigIn;
            m_InvertTriggerOut = trigOut;

            return true;
        }

        /// <summary>
        /// Stops the monitoring mode.
        /// </summary>
        /// <param name="clientID">The ID of the client, which wants to stop the monitoring. </param>
        /// <returns>Returns <b>true</b> when execution was successful else <b>false</b>.</returns>
        public override bool StopMonitoring(string clientID)
        {
            // do this here for correct event processing later
            if (!base.StopMonitoring(clientID))
            {
                return false;
            }

            // The base fluorescence LED component is stopped after the base class.
            if (!m_BaseFluorescenceLEDComponent.StopMonitoring(clientID))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Locks the component to special client is used in MT database.
        /// </summary>
        /// <param name="clientID">The ID of the client, which wants to lock the component.</param>
        /// <returns>Returns <b>true</b> when execution was successful else <b>false</b>.</returns>
        public override bool Lock(string clientID)
        {
            // Locking is delegated to the base fluorescence LED component, not to the base class.
            return m_BaseFluorescenceLEDComponent.Lock(clientID);
        }

        /// <summary>
        /// Unlocks the component.
        /// </summary>
        /// <param name="clientID">The ID of the client, which wants to lock the component.</param>
        /// <returns>Returns <b>true</b> when execution was successful else <b>false</b>.</returns>
        public override bool Unlock(string clientID)
        {
            return m_BaseFluorescenceLEDComponent.Unlock(clientID);
        }
        #endregion
    }
}
