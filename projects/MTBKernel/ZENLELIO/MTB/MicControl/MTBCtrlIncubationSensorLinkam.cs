/*
 * Represents a sensor on a Linkam device that always reports itself available and accepts
 * SETPOSITION only as a third-party command. Init registers OnSettledAsync with the thread pool;
 * that callback reads the raw position, passes it to UpdatePosition, then calls UpdateSettled with
 * m_Position.
 */
using System;
using System.Threading;
using ZENLELIO.MTB.Api;
using System.Net.NetworkInformation;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlIncubationSensorLinkam : MTBCtrlIncubationSensor
	{
		/// <summary>
		/// Holds the ID that MTBThreadPool returns for the settled callback.
		/// </summary>
		protected Int32 m_SettledThreadID;

		//
		// constructors / destructor
		//
		public MTBCtrlIncubationSensorLinkam(MTBCtrlDevice device)
			: base(device)
		{
			m_IsCan29 = false;
			//
			m_SensorIsAvailable = true;
			m_TargetPositionAlwaysValid = true;

			// sensors know two commands. Since sensors can't change target position... always thirdparty!
			m_AvailableCmdSetModes["SETPOSITION"] = MTBCmdSetModes.MTBCmdSetThirdparty;
		}

		//
		// private members
		//
		protected void OnSettledAsync(object state)
		{
			Int32 ad = ReadPosition();
			UpdatePosition(ad);
			UpdateSettled(m_Position);
		}

		#region MTBCtrlThermoCouple Members
		public override void Init()
		{
			base.Init();
			// start the thread that crates settled events
			m_SettledThreadID = MTBThreadPool.RequestThread(new WaitCallback(OnSettledAsync));


		}
		protected override Boolean ReadSensorAvailable()
		{
			return true;
		}
		#endregion
		/// <summary>
		/// Lock and Unlock return false for every client ID.
		/// </summary>
		public override Boolean Lock(string clientID)
		{
			return false;
		}
		public override Boolean Unlock(string clientID)
		{
			return false;
		}

	}
}
