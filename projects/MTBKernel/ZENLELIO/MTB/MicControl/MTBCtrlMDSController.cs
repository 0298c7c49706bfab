/*
 * Controls an MDS controller and the multi-channel AOTF components attached to it. Init gathers
 * the AOTFs and their channels from the device configuration; InitFromHardware completes the
 * channel set, switches channels off and requests Auto control mode. The mode is cached in
 * m_ControlMode and updated by ScanControlModeResponse, from a direct command answer or from an
 * asynchronous report passed in through OnAsyncResponse; m_SyncObject guards the cache and lets
 * SetControlModeCmd wait briefly for such a report. Mode changes are published to event
 * subscribers and to each AOTF.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Implements the MDS controller that has multi channel AOTFs assigned
	/// </summary>
	internal class MTBCtrlMDSController : MTBCtrlComponent, IMTBMDSController
	{
		#region constructor

		public MTBCtrlMDSController(MTBCtrlDevice device)
			: base(device)
		{
			m_IsCan29 = false;
			m_UseMonitoringThreads = false;
			m_SyncObject = new object();
			// Starts as Manual; InitFromHardware sets it again before requesting Auto.
			m_ControlMode = MTBAOTFControlMode.Manual;
		}

		#endregion

		#region Fields

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Channels keyed by their MDS channel number; Init adds configured channels and
		/// InitFromHardware adds the missing ones among 1 to 8.
		/// </summary>
		private SortedList m_Channels = new SortedList();
		private IMTBMultiChannelAOTF[] m_AOTFs;
		/// <summary>
		/// Cached mode, changed by ScanControlModeResponse and reset by InitFromHardware; the
		/// ControlMode property returns it without asking the device.
		/// </summary>
		private MTBAOTFControlMode m_ControlMode;
		private object m_SyncObject;
        #endregion

        #region Public properties
        /// <summary>
		/// Getter object for synchronization of threads.
		/// </summary>
		public object SyncObject
		{
			get
			{
				return m_SyncObject;
			}
		}
        #endregion

        #region MTBCtrlComponent Overrides

		/// <summary>
		/// AOTFs are collected in a SortedList keyed by component ID, so m_AOTFs ends up ordered by
		/// ID. SortedList.Add throws on a duplicate key, so two components with the same ID or two
		/// channels with the same MDS channel number make Init fail.
		/// </summary>
		public override void Init()
		{
			if (log.IsDebugEnabled)
				log.Debug("Init");
			SortedList ht = new SortedList();
			for (int ii = 0; ii < m_Device.GetComponentCountFullConfig(); ii++)
			{
				MTBCtrlComponent aotfx = (MTBCtrlComponent)m_Device.GetComponentFullConfig(ii);
				if (aotfx is MTBCtrlMultiChannelAOTF)
				{
					MTBCtrlMultiChannelAOTF aotf = (MTBCtrlMultiChannelAOTF)aotfx;
					ht.Add(aotfx.ID, aotf);
					for (int jj = 0; jj < aotf.Channels.Length; jj++)
					{
						m_Channels.Add(aotf.Channels[jj].MDSChanneId, aotf.Channels[jj]);
					}
				}
			}
			m_AOTFs = new IMTBMultiChannelAOTF[ht.Count];
			for (int i = 0; i < ht.Count; i++)
			{
				m_AOTFs[i] = (IMTBMultiChannelAOTF)ht.GetByIndex(i);
			}
		}

		/// <summary>
		/// Channels 1 to 8 are all read from the hardware, including numbers no configured AOTF
		/// uses; those get a new channel object here.
		/// </summary>
		public override bool InitFromHardware()
		{
            for (int i = 0; i < 8; i++)
            {
				int channelID = i + 1;
				MTBCtrlAOTFChannelMDS channel = null;
				if (m_Channels.Contains(channelID))
				{
					channel = (MTBCtrlAOTFChannelMDS)m_Channels[channelID];
				}
				else
				{
					channel = new MTBCtrlAOTFChannelMDS((MTBCtrlDevice)(MTBCtrlDeviceMDS)m_Device, channelID, false);
					m_Channels.Add(channelID, channel);
				}
				channel.InitFromHardware();
            }

            // Only channels reporting themselves available are switched off.
            for (int i = 0; i < 8; i++)
			{
				int mdsChannelID = i + 1;
				MTBCtrlAOTFChannelMDS channel = (MTBCtrlAOTFChannelMDS)m_Channels[mdsChannelID];
				if (channel.IsAvailable)
				{
					channel.SetOnOff(MTBOnOff.Off);
				}
			}

			// Setting the cache to Manual first keeps SetControlModeCmd from skipping the Auto
			// request as unchanged; the result reflects only that request.
			m_ControlMode = MTBAOTFControlMode.Manual;
			return SetControlModeCmd(MTBAOTFControlMode.Auto, false);
		}

		/// <summary>
		/// Auto is sent as i0 and Manual as i1, matching the digits ScanControlModeResponse reads
		/// back. Returns false without sending when the cached mode already matches. The whole
		/// exchange holds m_SyncObject, so concurrent mode changes run one after another.
		/// </summary>
		private bool SetControlModeCmd(MTBAOTFControlMode controlMode, bool handleBusyState)
		{
			string message = (controlMode == MTBAOTFControlMode.Auto) ? "i0" : "i1";
			bool success = false;

			string response;
			lock (m_SyncObject)
			{
				if (controlMode == m_ControlMode)
				{
					return false;
				}

				if (handleBusyState)
				{
					this.m_Device.UpdateComponentIsBusy(m_ID, BusyState.BusyForced);
				}
				success = ((MTBCtrlDeviceMDS)m_Device).SendReadNoEvents(message, out response);
				if (success)
				{
                    // If the direct answer lacks the mode report, the report may arrive on the
                    // reader thread; Monitor.Wait releases m_SyncObject so ScanControlModeResponse
                    // can update the cache and pulse. Up to two 20 ms waits are made, and success
                    // then depends on the cached mode.
                    if (!ScanControlModeResponse(response, false))
                    {
                        Monitor.Wait(m_SyncObject, 20);
                        if (m_ControlMode != controlMode)
                        {
                            Monitor.Wait(m_SyncObject, 20);
                            success = m_ControlMode == controlMode;
                        }
                    }
                }
                if (handleBusyState)
				{
					this.m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
				}
			}
			return success;
		}

		/// <summary>
		/// Looks for "IMode", then the first '&gt;' after it, and reads the first non-blank
		/// character that follows as 0 (Auto) or 1 (Manual). Example: "IMode -&gt; 1" finds '&gt;'
		/// at index 7 and yields Manual. Only an actual change updates the cache and raises the
		/// notification; with bAsync set, waiters in SetControlModeCmd are pulsed.
		/// </summary>
		private bool ScanControlModeResponse(string response, bool bAsync)
		{
			if(response == null)
			{
				return false;
			}

            int ImodeIndex = response.IndexOf("IMode");
		    if(ImodeIndex < 0)
		    {
				return false;
			}
		    int AssignIndex = response.IndexOf('>', ImodeIndex);
			if (AssignIndex < 0)
			{
				return false;
			}
			if(response.Length < AssignIndex + 2)
			{
				return false;
			}
		    string responseNumber = response.Substring(AssignIndex + 1).Trim();
            if ((responseNumber == null) || (responseNumber.Length < 1)) 
			{
				return false;
			}
			responseNumber = responseNumber.Substring(0, 1);

            int controlMode;
            if( int.TryParse(responseNumber, out controlMode) && ((controlMode == 0) || (controlMode == 1)))
		    {
				lock (m_SyncObject)
				{
					MTBAOTFControlMode cm = (controlMode == 0) ? MTBAOTFControlMode.Auto : MTBAOTFControlMode.Manual;
					if (cm != m_ControlMode)
					{
						m_ControlMode = cm;
						OnControlModeChanged(cm);
					}
					if (bAsync)
					{
						Monitor.PulseAll(m_SyncObject);
					}
					return true;
				}
		    }
			return false;
        }

        /// <summary>
        /// The single digit after the first 'l' selects the channel, so only channel numbers 0 to 9
        /// can match; for example "l3..." is handed to channel 3.
        /// </summary>
        public bool ScanChannelStatusResponse(string response)
        {
			int lIndex = response.IndexOf('l');
			if(lIndex < 0)
            {
                return false;
            }
			string indexString = response.Substring(lIndex + 1, 1);
			int index = 0;
			if (!int.TryParse(indexString, out index))
			{
				return false;
			}
			foreach (DictionaryEntry e in m_Channels)
			{
				MTBCtrlAOTFChannelMDS chan = (MTBCtrlAOTFChannelMDS)e.Value;
				if (index == chan.MDSChanneId)
				{
					return chan.ScanResponse(response, true);
				}
			}
            return false;
        }

		/// <summary>
		/// Empty messages are ignored, and a message recognised as a mode report is not offered to
		/// the channels.
		/// </summary>
		public void OnAsyncResponse(string response)
		{
			if (response == "")
			{
				return;
			}
			if (ScanControlModeResponse(response, true))
			{
				return;
			}
            // has to be called on each control unit,
            // only the one with the given MDSChanneId
            // can handle it
            ScanChannelStatusResponse(response);
		}

		/// <summary>
		/// Each handler is started through AsyncHelper.FireAndForget; a handler whose dispatch
		/// throws is unsubscribed so it is not called again. The AOTFs are then notified on the
		/// calling thread, which holds m_SyncObject when called from ScanControlModeResponse.
		/// </summary>
		private void OnControlModeChanged(MTBAOTFControlMode controlMode)
		{
			if (MTBControlModeChangedEvent != null)
			{
                Delegate[] handlers = MTBControlModeChangedEvent.GetInvocationList();
                foreach (MTBAOTFControlModeChangedHandler handler in handlers)
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { controlMode });
                    }
                    catch (Exception e)
                    {
                        MTBControlModeChangedEvent -= handler;
                        AsyncHelper.TraceEventException(e, MTBControlModeChangedEvent);
                    }
                }
			}
			for (int ii = 0; ii < this.m_AOTFs.Length; ii++)
			{
				((MTBCtrlMultiChannelAOTF)this.m_AOTFs[ii]).OnControlModeChanged(controlMode);
			}
		}

        #endregion

        #region IMTBMDSController Members

		public int NumberOfAOTFs
		{
			get
			{
				// Throws unless m_Accessibility shares a bit with the mask 6, the same check used
				// by the other members below.
				if (((int)m_Accessibility & 6) == 0)
				{
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
						unchecked((MTBExceptionCode)0x80041036));
				}
				return this.m_AOTFs.Length;
			}
		}

		public IMTBMultiChannelAOTF[] AOTF
		{
			get
			{
				if (((int)m_Accessibility & 6) == 0)
				{
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
						unchecked((MTBExceptionCode)0x80041036));
				}
				// Returns the internal array itself, ordered by component ID.
				return this.m_AOTFs;
			}
		}


        /// <summary>
        /// Rejects the call if the component is locked at all, while the overload with a client ID
        /// rejects only locks held by other clients. Both mark the component busy while the command
        /// runs.
        /// </summary>
        public bool SetControlMode(MTBAOTFControlMode controlMode)
        {
            if (((int)m_Accessibility & 6) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    unchecked((MTBExceptionCode)0x80041036));
            }
            if (this.IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                    unchecked((MTBExceptionCode)0x80041008));
            }
            return this.SetControlModeCmd(controlMode, true);
        }

		public bool SetControlMode(string clientID, MTBAOTFControlMode controlMode)
		{
			if (((int)m_Accessibility & 6) == 0)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					unchecked((MTBExceptionCode)0x80041036));
			}
			if (this.IsLockedForOtherClient(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
					unchecked((MTBExceptionCode)0x80041007));
			}
			return SetControlModeCmd(controlMode, true);
		}

        public MTBAOTFControlMode ControlMode
        {
            get
            {
                if (((int)m_Accessibility & 6) == 0)
                {
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                        unchecked((MTBExceptionCode)0x80041036));
                }
                // Returns the cached mode; the device is not queried.
                return this.m_ControlMode;
            }
        }

        public event MTBAOTFControlModeChangedHandler MTBControlModeChangedEvent;
        #endregion

		#region IDispose
		/// <summary>
		/// This member overrides Dispose.
		/// </summary>
		/// <param name="disposing">the call has been triggered from the IDispose</param>
		protected override void Dispose(bool disposing)
		{
			// Disposes every channel, including those created by InitFromHardware; the finally
			// block still releases the AOTF array and runs the base Dispose if a channel throws.
			try
			{
				if (log.IsDebugEnabled)
					log.Debug("Dispose");

				foreach (DictionaryEntry e in this.m_Channels)
				{
					((MTBCtrlAOTFChannelMDS)e.Value).Dispose();
				}
				m_Channels.Clear();
			}
			finally
			{
				m_AOTFs = null;
				base.Dispose(disposing);
			}
		}
		#endregion
      }
}
