/*
 * On/off switch for an LM800 laser that serializes switching through a lock object supplied by
 * SetLockObject. SetLockObject must be called before SetOnOff, because locking on null throws.
 */
using System;
using log4net;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlLaserLM800OnOffSwitch : MTBRTCtrlCanOnOffSwitch
    {
        private Object m_LockObject;

        public MTBRTCtrlLaserLM800OnOffSwitch()
            : base()
        {
        }

        public void SetLockObject(Object lObj)
        {
            m_LockObject = lObj;
        }
        public override bool SetOnOff(MTBOnOff onOff)
        {
            lock (m_LockObject)
            {
                // Only MTBOnOff.On gives true; any other value, including undefined enum values,
                // gives false. The value is written in synchronous mode.
                return SetIoSwitchValue(((MTBOnOff.On == onOff) ? 1 : 0) == 1, MTBCmdSetModes.Synchronous);
            }
        }
    }
}
