/*
 * Incubation sensor variant that reports itself as always available and refuses channel locking.
 * After base initialization, Init registers OnSettledAsync with the thread pool. That handler
 * reads the position, stores it through UpdatePosition and reports the stored m_Position as
 * settled.
 */
using System.Threading;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlIncubationSensorME : MTBCtrlIncubationSensor
    {
        /// <summary>
        /// Id returned by MTBThreadPool.RequestThread in Init; it stays 0 until Init runs.
        /// </summary>
        protected int m_SettledThreadID;

        public MTBCtrlIncubationSensorME(MTBCtrlDevice device)
            : base(device)
        {
            m_IsCan29 = false;
            m_SensorIsAvailable = true;
            m_TargetPositionAlwaysValid = true;
            // Restricts the SETPOSITION command to the cmMotDownOnly mode.
            m_AvailableCmdSetModes["SETPOSITION"] = MTBCmdSetModes.cmMotDownOnly;
        }

        protected void OnSettledAsync(object state)
        {
            int pos = ReadPosition();
            UpdatePosition(pos);
            UpdateSettled(m_Position);
        }

        public override void Init()
        {
            base.Init();

            m_SettledThreadID = MTBThreadPool.RequestThread(OnSettledAsync);
        }

        protected override bool ReadSensorAvailable()
        {
            return true;
        }

        /// <summary>
        /// Lock acces to channel.
        /// </summary>
        /// <param name="clientID">Client ID.</param>
        /// <returns>True, if successful.</returns>
        public override bool Lock(string clientID)
        {
            // Always false for any client id, so this channel can't be locked; Unlock below fails
            // the same way.
            return false;
        }

        /// <summary>
        /// Unlock access to channel.
        /// </summary>
        /// <param name="clientID">Client ID.</param>
        /// <returns>True, if successful.</returns>
        public override bool Unlock(string clientID)
        {
            return false;
        }
    }
}
