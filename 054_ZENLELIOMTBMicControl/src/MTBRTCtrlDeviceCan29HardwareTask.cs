using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// CAN29 device running the hardware service tasks (drive calibrations) that a laser module
    /// forwards. The task protocol is in no part of the repo: the device offers no task, and every
    /// request on a task answers false.
    /// </summary>
    public class MTBRTCtrlDeviceCan29HardwareTask : MTBRTCtrlCan29Device
    {
        public MTBRTCtrlDeviceCan29HardwareTask(MTBCtrlRoot root)
            : base(root)
        {
        }

        public event MTBRTCanTaskNotificationHandler OnTaskNotification;

        public int GetTaskCount()
        {
            return 0;
        }

        public bool GetAllPropertiesOfTask(int taskIdx, out string[] taskProperties)
        {
            taskProperties = null;
            return false;
        }

        public bool GetPropertyValue(int taskIdx, string property, out string value)
        {
            value = null;
            return false;
        }

        public bool SetPropertyValue(int taskIdx, string property, string value)
        {
            return false;
        }

        public bool UpdatePropertyValue(int taskIdx, string property, string value)
        {
            return false;
        }

        public bool StartTask(int taskIdx)
        {
            return false;
        }

        public bool AbortTask(int taskIdx)
        {
            return false;
        }

        public bool GetTaskStatus(int taskIdx, out int percent)
        {
            percent = 0;
            return false;
        }

        public bool ReplyUserInteraction(int taskIdx, uint interactionId, string interactionReply)
        {
            return false;
        }

        public bool SetupProcessNotification(int taskIdx, MTBRTCanTaskNotification switchOffMask)
        {
            return false;
        }

        public bool GetErrorDescriptionFromId(uint errorId, out string errorDescription)
        {
            errorDescription = null;
            return false;
        }
    }
}
