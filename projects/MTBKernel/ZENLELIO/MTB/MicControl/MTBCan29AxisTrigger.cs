using System;
using ZENLELIO.MTB.Api;
using BelbeNia;
using System.Threading;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Derived class for an axis trigger of type CAN 2.0
    /// Uses a predefined command number of type UShort
    /// Subcommands are formed by adding predefined numbers
    /// </summary>
    public class MTBCan29AxisTrigger : MTBAxisTrigger
    {
        /// <summary>
        /// Command number for CAN communication
        /// </summary>
        private short m_CmdNr;

        /// <summary>
        /// Command number offset for CAN communication
        /// </summary>
        private short m_SubIDOffset;

        /// <summary>
        /// Event synchronization of command execution
        /// </summary>
        private ManualResetEvent m_CompletionEvent;

        /// <summary>
        /// Constructor for the MTB CAN 2.0 axis trigger
        /// </summary>
        /// <param name="axis"> Concerning axis</param>
        /// <param name="cmdNr"> Command number for CAN communication </param>
        /// <param name="subIDOffset"> Offset for sub-command number</param>
        public MTBCan29AxisTrigger(MTBCtrlCan29Axis axis, short cmdNr, short subIDOffset)
            : base(axis)
        {
            m_CmdNr = cmdNr; //Komando number for Axis   
            m_SubIDOffset = subIDOffset; //SubIDOffset for TriggerMode command
            m_CompletionEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Analyses a controller message concerning to a trigger event
        /// Reports mode changes and trigger process
        /// </summary>
        /// <param name="msgType"></param> Message type
        /// <param name="destAddr"></param> Destination CAN address
        /// <param name="sourceAddr"></param> Source CAN address
        /// <param name="cmdClass"></param> Command class number
        /// <param name="cmdNr"></param> Command number
        /// <param name="cmdSubNr"></param> Sub-command number
        /// <param name="PID"></param> Guard or heartbeat PID
        /// <param name="message"></param> Message data
        public void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            // A DBNull payload means the reply carried no data; it is treated the same as a null
            // or empty array and the message is ignored.
            byte[] msg = null;
            if (message != DBNull.Value)
                msg = (byte[])message;

            if (msg == null || msg.Length == 0)
                return;

            // Check if TriggerMode cmd... reply...
            if ((msg[0] == m_OwnerAxis.CanID || msg[0] == 0 || msg[0] == 1) &&
                 msgType == CZCom_MessageType.CZCom_MessageType_CAN29 && sourceAddr == m_OwnerAxis.Device.CanNodeAddress &&
                 cmdNr == m_CmdNr)
            {
                switch (cmdClass)
                {
                    // Class 7 is the device reporting the trigger mode; class 9 is the
                    // confirmation of a set command.
                    case 7:
                        // The offset is taken off the sub-command, so 96 (0x60) matches the
                        // TRIGGER_MODE subID that ReadTriggerMode and SetTriggerModeCmd build as
                        // 0x60 + m_SubIDOffset.
                        int subCmd = cmdSubNr - m_SubIDOffset;
                        switch (subCmd)
                        {
                            case 96:
                                // TRIGGER_MODE 
                                MTBAxisTriggerMode triggerMode = DeviceToMTBTriggerMode(msg[1]);
                                // Listeners are raised while m_TriggerMode still holds the old
                                // mode; the field is updated only after they return.
                                OnTriggerModeChanged(triggerMode);
                                m_TriggerMode = triggerMode;
                                break;
                            default:
                                break;
                        }
                        break;
                    case 9:
                        subCmd = cmdSubNr - m_SubIDOffset;
                        switch (subCmd)
                        {
                            case 96:
                                // Releases a SetTriggerModeCmd caller waiting for completion.
                                m_CompletionEvent.Set();
                                // TRIGGER_MODE 
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                } /*switch*/
            } /*if*/
        }

        /// <summary>
        /// Converts the MTB trigger mode to device trigger mode
        /// </summary>
        /// <param name="mtbTriggerMode">MTB trigger mode</param>
        /// <returns>Device trigger mode</returns>
        private byte MTBToDeviceTriggerMode(MTBAxisTriggerMode mtbTriggerMode)
        {
            // Values not listed here are sent as 0 (off).
            switch (mtbTriggerMode)
            {
                case MTBAxisTriggerMode.None:
                    return 0;
                case MTBAxisTriggerMode.triggerOutput:
                    return 1;
                case MTBAxisTriggerMode.triggerInterruptCamera:
                    return 2;
                case MTBAxisTriggerMode.triggerStepDevicedriven:
                    return 3;
                default:
                    return 0;

            }
        }

        /// <summary>
        /// Converts device trigger mode to MTB trigger mode 
        /// </summary>
        /// <param name="deviceTriggerMode">Device trigger mode</param>
        /// <returns>MTB trigger mode</returns>
        private MTBAxisTriggerMode DeviceToMTBTriggerMode(byte deviceTriggerMode)
        {
            // Any byte above 3 from the device is read as triggerOff, so an unknown mode is never
            // reported as active.
            switch (deviceTriggerMode)
            {
                case 0:
                    return MTBAxisTriggerMode.None;
                case 1:
                    return MTBAxisTriggerMode.triggerOutput;
                case 2:
                    return MTBAxisTriggerMode.triggerInterruptCamera;
                case 3:
                    return MTBAxisTriggerMode.triggerStepDevicedriven;
                default:
                    return MTBAxisTriggerMode.None;

            }
        }


        /// <summary>
        /// Reads the trigger mode from device
        /// </summary>
        /// <returns>Trigger mode</returns>
        protected override MTBAxisTriggerMode ReadTriggerMode()
        {
            object msg;
            //Read an ushort via CAN
            byte[] data = { (byte)m_OwnerAxis.CanID };
            // Sub-commands 0x60..0x68 in this class are all shifted by the same m_SubIDOffset; a
            // changed offset must match what AnalyseMessage subtracts.
            short subID = (short)(0x60 + m_SubIDOffset);
            // 24 is the class used for every read in this class and 25 for every write. The reply
            // repeats the CanID in byte 0, so the mode is taken from byte 1.
            bool result = m_OwnerAxis.SendReadMessage(24, m_CmdNr, subID, data, out msg);
            // A failed read reports triggerOff, so callers cannot tell "off" apart from a failed
            // read.
            if (result == false)
                return MTBAxisTriggerMode.None;
            return (DeviceToMTBTriggerMode(((byte[])(msg))[1]));
        }

        /// <summary>
        /// Sets the trigger mode to device
        /// </summary>
        /// <param name="triggerMode">Trigger mode</param>
        /// <returns>Returns TRUE if successful, FALSE otherwise</returns>
        protected override bool SetTriggerModeCmd(MTBAxisTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout)
        {
            // Set an short via CAN
            byte[] data = { (byte)m_OwnerAxis.CanID , MTBToDeviceTriggerMode(triggerMode) };
            short subID = (short)(0x60 + m_SubIDOffset);

            // The event is reset before sending so that a confirmation from an earlier command
            // cannot release this wait early.
            m_CompletionEvent.Reset();
            bool result = m_OwnerAxis.SendMessage(25, m_CmdNr, subID, data);
            if (result == false)
                return false;

            // A negative timeout means the axis's SyncTimeout is used. When the wait times out,
            // true is still returned; only a failed send gives false.
            if ((cmdSetMode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
                m_CompletionEvent.WaitOne(timeout < 0 ? m_OwnerAxis.SyncTimeout : timeout);

            return true;
        }

        /// <summary>
        /// Reads the maximum length of the trigger position list from the device
        /// </summary>
        /// <returns>Maximim list length on device</returns>
        protected override int ReadMaxTriggerPositionListLength()
        {
            object msg;
            //Read an ushort via CAN
            byte[] data = { (byte)m_OwnerAxis.CanID };
            short subID = (short)(0x64 + m_SubIDOffset);
            bool result = m_OwnerAxis.SendReadMessage(24, m_CmdNr, subID, data, out msg);
            if (result == false)
                return 0;
            // The reply value starts at byte 1, after the echoed CanID.
            return MTBTool.ConvertCan29UShort((byte[])msg, 1);
        }

        /// <summary>
        /// Reads the actual trigger position list length from the device
        /// </summary>
        /// <returns>Actual trigger position list length on device</returns>
        protected override int ReadTriggerPositionListLength()
        {
            object msg;
            //Read an ushort via CAN
            byte[] data = { (byte)m_OwnerAxis.CanID };
            short subID = (short)(0x63 + m_SubIDOffset);
            bool result = m_OwnerAxis.SendReadMessage(24, m_CmdNr, subID, data, out msg);
            if (result == false)
                return 0;
            return MTBTool.ConvertCan29UShort((byte[])msg, 1);
        }

        /// <summary>
        /// Reads the trigger position list from the device
        /// according to the length on the device
        /// </summary>
        /// <returns>Trigger position list</returns>
        protected override int[] ReadTriggerPositionList()
        {
            object msg;
            //Read a list of long's (limited by 8 bytes) via CAN
            byte[] data = { (byte)m_OwnerAxis.CanID };
            short subID = (short)(0x68 + m_SubIDOffset);
            // The list spans several CAN frames, so it is read with a multi-frame request and each
            // frame comes back as its own byte array.
            bool result = ((MTBCtrlCan29Device)m_OwnerAxis.Device).SendReadMultipleCan29Msg((short)m_OwnerAxis.Device.CanNodeAddress, 0x10, 0x15, m_CmdNr, subID, data, out msg, m_OwnerAxis.Device.CanProcID, 0);
            if (result == false)
                return new int[0];

            object[] msgList = (object[])msg;
            // The last element of msgList is never turned into an entry, so the array holds at
            // most Length - 1 positions. For example, 5 frames give at most 4 entries.
            int[] list = new int[msgList.Length - 1];
            int index = 0;

            for (index = 0; index < msgList.Length - 1; index++)
            {
                // In each frame the position starts at byte 3, after the CanID and a two-byte
                // index.
                int entry = MTBTool.ConvertCan29Long((byte[])((object[])msg)[index], 3);
                // int.MinValue marks the end of the valid entries. Reading stops there and the
                // array is cut to the entries read before it.
                if (entry == int.MinValue)
                    break;
                // The device stores raw positions; the axis offset turns them into user values.
                entry = ((MTBCtrlCan29Axis)m_OwnerAxis).UseOffset(entry, MTBCtrlCan29Axis.UseOffsetReturn.UserValue);
                list[index] = entry;
            }
            Array.Resize(ref list, index);
            return list;
        }

        /// <summary>
        /// Writes a trigger position list to device
        /// And forwards it to the axis
        /// </summary>
        /// <param name="list">Trigger position list</param>
        /// <returns>Returns TRUE if successful, FALSE otherwise</returns>
        protected override bool SetTriggerPositionListCmd(int[] list)
        {
            // Entries are sent one at a time in index order. Sending stops at the first failure,
            // so the entries already sent stay on the device.
            for (int index = 0; index < list.Length; index++)
            {
                if (SetTriggerPositionListEntryCmd(index, list[index]) == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reads one entry of the trigger position list
        /// </summary>
        /// <param name="index">Index of trigger position list</param>
        /// <returns>Trigger position</returns>
        protected override int ReadTriggerPositionListEntry(int index)
        {
            object msg;
            //Set a long and an ushort via CAN
            byte[] data = MTBTool.ConvertCan29Data((byte)m_OwnerAxis.CanID, (ushort)index);
            short subID = (short)(0x61 + m_SubIDOffset);
            bool result = m_OwnerAxis.SendReadMessage(24, m_CmdNr, subID, data, out msg);
            if (result == false)
                return 0;
            // The value int.MinValue is kept as it is, not shifted by the offset, so the device's
            // empty-entry marker reaches the caller unchanged.
            int error =  MTBTool.ConvertCan29Long((byte[])msg, 3);
            if (error != int.MinValue)
                error = ((MTBCtrlCan29Axis)m_OwnerAxis).UseOffset(error, MTBCtrlCan29Axis.UseOffsetReturn.UserValue);
            return error;
        }

        /// <summary>
        /// Writes one entry of the trigger position list
        /// </summary>
        /// <param name="index">Index of trigger position list</param>
        /// <param name="entry">Trigger position</param>
        /// <returns>Returns TRUE if successful, FALSE otherwise</returns>
        protected override bool SetTriggerPositionListEntryCmd(int index, int entry)
        {
            // int.MinValue is sent without the offset, so an entry can be written as the device's
            // empty-entry marker.
            if (entry != int.MinValue)
                entry = ((MTBCtrlCan29Axis)m_OwnerAxis).UseOffset(entry, MTBCtrlCan29Axis.UseOffsetReturn.DeviceValue);
            object msg;
            //Set a long and an ushort via CAN
            byte[] data = MTBTool.ConvertCan29Data((byte)m_OwnerAxis.CanID , (ushort)index , entry );
            short subID = (short)(0x61 + m_SubIDOffset);
            // This write goes through SendReadMessage and so also waits for a reply, whereas the
            // other writes use SendMessage.
            bool result = m_OwnerAxis.SendReadMessage(25, m_CmdNr, subID, data, out msg);
            if (result == false)
                return false;
            return true;
        }

        /// <summary>
        /// Deletes the trigger position list on device
        /// </summary>
        /// <returns>Returns TRUE if successful, FALSE otherwise</returns>
        protected override bool ClearTriggerPositionListCmd()
        {
            byte[] data = { (byte)m_OwnerAxis.CanID };
            short subID = (short)(0x62 + m_SubIDOffset);
            bool result = m_OwnerAxis.SendMessage(25, m_CmdNr, subID, data);
            if (result == false)
                return false;
            return true;
        }

        /// <summary>
        /// Reads the the trigger position list pointer from device
        /// </summary>
        /// <returns></returns>
        protected override int ReadTriggerPositionListPointer()
        {
            object msg;
            //Read an ushort via CAN
            byte[] data = { (byte)m_OwnerAxis.CanID };
            short subID = (short)(0x65 + m_SubIDOffset);
            bool result = m_OwnerAxis.SendReadMessage(24, m_CmdNr, subID, data, out msg);
            if (result == false)
                return 0;
            return MTBTool.ConvertCan29UShort((byte[])msg, 1);
        }

        /// <summary>
        /// Writes a new list pointer to device
        /// </summary>
        /// <param name="pointer">List pointer</param>
        /// <returns></returns>
        protected override bool SetTriggerPositionListPointerCmd(int pointer)
        {
            // Set an short via CAN
            byte[] data = MTBTool.ConvertCan29Data((byte)m_OwnerAxis.CanID, (ushort)pointer);
            short subID = (short)(0x65 + m_SubIDOffset);
            bool result = m_OwnerAxis.SendMessage(25, m_CmdNr, subID, data);
            if (result == false)
                return false;
            return true;
        }

        /// <summary>
        /// Reads the trigger step definition from device
        /// </summary>
        /// <param name="startPosition">Start position of step trigger</param>
        /// <param name="stepSize">Step size</param>
        /// <param name="numOfSteps">Number of steps</param>
        /// <returns>Returns TRUE if successful, FALSE otherwise</returns>
        protected override bool ReadTriggerStepDefinition(out int startPosition, out int stepSize, out int numOfSteps)
        {
            object msg;
            //Read a long and an ushort via CAN
            byte[] data = { (byte)m_OwnerAxis.CanID };
            short subID = (short)(0x66 + m_SubIDOffset);
            bool result = m_OwnerAxis.SendReadMessage(24, m_CmdNr, subID, data, out msg);
            if (result == false)
            {
                startPosition = 0;
                stepSize = 0;
                numOfSteps = 0;
                return false;
            }

            // The reply is laid out as CanID (byte 0), start position as a long (bytes 1-4), step
            // size as a long (bytes 5-8) and number of steps as a ushort (from byte 9).
            startPosition = MTBTool.ConvertCan29Long((byte[])msg, 1);
            stepSize = MTBTool.ConvertCan29Long((byte[])msg, 5);
            numOfSteps = MTBTool.ConvertCan29UShort((byte[])msg, 9);
            // Only the start position is moved by the axis offset; step size is a distance and is
            // used as it is.
            startPosition = ((MTBCtrlCan29Axis)m_OwnerAxis).UseOffset(startPosition, MTBCtrlCan29Axis.UseOffsetReturn.UserValue);

            return true;
        }

        /// <summary>
        /// Writes the trigger step definition to device
        /// </summary>
        /// <param name="startPosition">Start position of step trigger</param>
        /// <param name="stepSize">Step size</param>
        /// <param name="numOfSteps">Number of steps</param>
        /// <returns>Returns TRUE if successful, FALSE otherwise</returns>
        protected override bool SetTriggerStepDefinitionCmd(int startPosition, int stepSize, int numOfSteps)
        {
            // The user start position is changed to a device value before it is packed; stepSize
            // and numOfSteps are sent without change.
            startPosition = ((MTBCtrlCan29Axis)m_OwnerAxis).UseOffset(startPosition, MTBCtrlCan29Axis.UseOffsetReturn.DeviceValue);
            //Set a long and an ushort via CAN
            byte[] data = MTBTool.ConvertCan29Data((byte)m_OwnerAxis.CanID, (int)startPosition , stepSize, (ushort)numOfSteps );
            short subID = (short)(0x66 + m_SubIDOffset);
            bool result = m_OwnerAxis.SendMessage(25, m_CmdNr, subID, data);
            if (result == false)
                return false;
            return true;
        }

        /// <summary>
        /// Reads the actual trigger step number on device
        /// </summary>
        /// <returns>Actual trigger step number</returns>
        protected override int ReadTriggerStepNumber()
        {
            object msg;
            //Read an ushort via CAN
            byte[] data = { (byte)m_OwnerAxis.CanID };
            short subID = (short)(0x67 + m_SubIDOffset);
            bool result = m_OwnerAxis.SendReadMessage(24, m_CmdNr, subID, data, out msg);
            if (result == false)
                return 0;
            return MTBTool.ConvertCan29UShort((byte[])msg, 1);
        }

        /// <summary>
        /// Writes the actual trigger step number to device
        /// </summary>
        /// <param name="stepNumber">Actual trigger step number</param>
        /// <returns>Returns TRUE if successful, FALSE otherwise</returns>
        protected override bool SetTriggerStepNumberCmd(int stepNumber)
        {
            // Set an short via CAN
            byte[] data = MTBTool.ConvertCan29Data((byte)m_OwnerAxis.CanID, (ushort)stepNumber);
            short subID = (short)(0x67 + m_SubIDOffset);
            bool result = m_OwnerAxis.SendMessage(25, m_CmdNr, subID, data);
            if (result == false)
                return false;
            return true;
        }
    }
}
