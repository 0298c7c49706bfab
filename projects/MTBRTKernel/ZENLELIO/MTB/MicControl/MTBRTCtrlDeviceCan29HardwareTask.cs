using System.Collections.Generic;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// CAN29 device running the hardware service tasks (drive calibrations) that a laser module
    /// forwards. The tasks are the firmware's: read (class 0x18) and written (class 0x19) as the
    /// rest of 054 talks CAN29, the first data byte the task index. The project shows no value for
    /// the task command, so its command number 0x60 and sub commands are chosen here: 1 the task
    /// count, 2 the name of a task's n-th property, 3 read/set a property value, 4 update it, 5 start,
    /// 6 abort, 7 the status (percent done), 8 the reply to a user interaction, 9 the notifications
    /// switched off, 10 an error description; 11 is the notification the device sends (task,
    /// notification, then its data as zero-terminated strings).
    /// </summary>
    public class MTBRTCtrlDeviceCan29HardwareTask : MTBRTCtrlCan29Device
    {
        private const short TaskCommand = 0x60;

        public MTBRTCtrlDeviceCan29HardwareTask(MTBCtrlRoot root)
            : base(root)
        {
        }

        public event MTBRTCanTaskNotificationHandler OnTaskNotification;

        public int GetTaskCount()
        {
            byte[] answer;
            return Request(0x18, 1, out answer, (byte)0) && answer.Length > 1 ? answer[1] : 0;
        }

        public bool GetAllPropertiesOfTask(int taskIdx, out string[] taskProperties)
        {
            List<string> names = new List<string>();
            byte[] answer;
            bool known = false;
            while (Request(0x18, 2, out answer, (byte)taskIdx, (byte)names.Count))
            {
                known = true;
                // the list ends on an answer without a name or one for another property
                if (answer.Length < 3 || answer[1] != names.Count || answer[2] == 0)
                    break;
                names.Add(MTBTool.ConvertCan29String(answer, 2));
            }
            taskProperties = names.ToArray();
            return known;
        }

        public bool GetPropertyValue(int taskIdx, string property, out string value)
        {
            byte[] answer;
            value = null;
            if (!Request(0x18, 3, out answer, (byte)taskIdx, property))
                return false;
            value = MTBTool.ConvertCan29String(answer, 1);
            return true;
        }

        public bool SetPropertyValue(int taskIdx, string property, string value)
        {
            byte[] answer;
            return Request(0x19, 3, out answer, (byte)taskIdx, property, value);
        }

        public bool UpdatePropertyValue(int taskIdx, string property, string value)
        {
            byte[] answer;
            return Request(0x19, 4, out answer, (byte)taskIdx, property, value);
        }

        public bool StartTask(int taskIdx)
        {
            byte[] answer;
            return Request(0x19, 5, out answer, (byte)taskIdx);
        }

        public bool AbortTask(int taskIdx)
        {
            byte[] answer;
            return Request(0x19, 6, out answer, (byte)taskIdx);
        }

        public bool GetTaskStatus(int taskIdx, out int percent)
        {
            byte[] answer;
            percent = 0;
            if (!Request(0x18, 7, out answer, (byte)taskIdx) || answer.Length < 2)
                return false;
            percent = answer[1];
            return true;
        }

        public bool ReplyUserInteraction(int taskIdx, uint interactionId, string interactionReply)
        {
            byte[] answer;
            return Request(0x19, 8, out answer, (byte)taskIdx, interactionId, interactionReply);
        }

        public bool SetupProcessNotification(int taskIdx, MTBRTCanTaskNotification switchOffMask)
        {
            byte[] answer;
            return Request(0x19, 9, out answer, (byte)taskIdx, (uint)switchOffMask);
        }

        public bool GetErrorDescriptionFromId(uint errorId, out string errorDescription)
        {
            byte[] answer;
            errorDescription = null;
            if (!Request(0x18, 10, out answer, (byte)0, errorId))
                return false;
            errorDescription = MTBTool.ConvertCan29String(answer, 1);
            return true;
        }

        /// <summary>Sends a task request and waits for the device's answer.</summary>
        private bool Request(short cmdClass, short subCommand, out byte[] answer, params object[] data)
        {
            object reply;
            answer = null;
            if (CanPort == null || !CanPort.SendReadCan29Msg((short)CanNodeAddress, 0x10, cmdClass, TaskCommand, subCommand, MTBTool.ConvertCan29Data(data), out reply, CanProcID, 0))
                return false;
            answer = reply as byte[];
            return answer != null;
        }

        /// <summary>A task notification of the device (sub command 11) is passed on to the subscribers.</summary>
        private void OnCanMessageReceived(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            byte[] data = message as byte[];
            if (cmdNr != TaskCommand || cmdSubNr != 11 || data == null || data.Length < 5)
                return;
            List<string> datas = new List<string>();
            for (int start = 5; start < data.Length; start += datas[datas.Count - 1].Length + 1)
                datas.Add(MTBTool.ConvertCan29String(data, start));
            MTBRTCanTaskNotificationHandler handler = OnTaskNotification;
            if (handler != null)
                handler(data[0], (MTBRTCanTaskNotification)MTBTool.ConvertCan29ULong(data, 1), datas.ToArray());
        }

        /// <summary>A notification that came in while a request was answered is passed on as well.</summary>
        private void OnCanMessageReceivedSync(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            OnCanMessageReceived(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
        }
    }
}
