/*
 * Provides the shared base for a laser module control component: it gathers laser lines, ports,
 * lasers, AOTFs, on/off switches and a main shutter from its device configuration and drives them
 * through whole-module settings. Public set calls check accessibility, locking and realtime mode,
 * build a partial setting and pass it to QueueCommand. QueueCommand merges the request into a
 * pending target under SyncObject and wakes a background executer thread. That thread applies the
 * target through the abstract ExecuteSetting and WaitSettingSettled, resyncs the current setting
 * and reports settled, and after five idle seconds resyncs on its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Reflection;
using System.Runtime.Remoting;
using System.Diagnostics;

using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Base class for laser scanner, implements common functionality.
	/// </summary>
	public abstract class MTBRTCtrlLaserModule : MTBCtrlComponent, IMTBRTLaserModule
	{
		#region --- fields ---
		/// <summary>
		/// Logger for this type; most diagnostics below are wrapped in IsDebugEnabled so their
		/// message strings are only built when debug logging is on.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static readonly TraceSwitch TraceSwitch = new TraceSwitch("LaserModule", "Tracing laser module specific things");
		#endregion

		#region --- private fields ---
		/// <summary>
		/// The one lock that guards m_TargetSetting, m_CurrentSetting and the realtime flag
		/// changes; it is also handed out through SyncObject, and Dispose sets it to null, so
		/// nothing may lock on it after disposal.
		/// </summary>
		private object m_SyncObject = new object();

		/// <summary>
		/// Kept equal to the length of m_Lasers; FinishRuntimeConfiguration decrements it for each
		/// removed laser and then shrinks the array to match.
		/// </summary>
		private int m_NumberOfLasers;
		private IMTBRTLaser[] m_Lasers;

		/// <summary>
		/// Kept equal to the length of m_LaserPorts in the same way as the laser count.
		/// </summary>
		private int m_NumberOfLaserPorts;
		private IMTBRTLaserPort[] m_LaserPorts;

		/// <summary>
		/// AOTF controllers keyed 0, 1, 2 in the order they were read from XML, so loops that index
		/// by i reach them in load order.
		/// </summary>
		protected SortedList<int, MTBRTCtrlAOTF> m_CtrlAOTFs;

		// on/off switches
		protected SortedList<int, MTBRTCtrlOnOffSwitch> m_LaserOnOffSwitches;

		/// <summary>
		/// Laser lines keyed by component ID; because the list is sorted, ElementAt(i) walks the
		/// lines in ID order.
		/// </summary>
		protected SortedList<string, MTBRTCtrlLaserLine> m_CtrlLaserLines;

		/// <summary>
		/// Filled by InitMainShutter and may stay null; callers go through HasMainShutter, which
		/// also requires the shutter to be accessible.
		/// </summary>
		protected IMTBRTLaserModuleShutter m_MainShutter;

		/// <summary>
		/// When true, FinishRuntimeConfiguration starts and Uninitialize stops monitoring of the
		/// main shutter and the laser shutters under the name "LaserModule".
		/// </summary>
		protected bool m_UseShutterMonitoring;

		/// <summary>
		/// Defaults to Laser in the constructor and is replaced only when the XML holds a
		/// LaserShutterClosingCondition element.
		/// </summary>
		protected MTBRTLaserShutterClosingCondition m_LaserShutterClosingCondition;

		/// <summary>
		/// Event to kick the helper thread executing queued commands asynchronously
		/// </summary>
		protected AutoResetEvent m_ExecuterEvent = new AutoResetEvent(false);

		/// <summary>
		/// While true, every set, Execute and interactive-sequence call returns false, and the
		/// executer skips its idle resync.
		/// </summary>
		protected bool m_InRealtimeMode;

		/// <summary>
		/// Loop condition of the executer thread; StopExecuterThread clears it before signalling
		/// the event, so the woken thread exits.
		/// </summary>
		private bool m_RunExecuter;
		protected Thread m_ExecuterThread;

		// laser module settings
		protected MTBRTLaserModuleSetting m_CurrentSetting;
		/// <summary>
		/// Merged request still waiting to run, or null when nothing is pending; requests that
		/// arrive before the executer runs are merged into this one object and applied together.
		/// </summary>
		protected MTBRTLaserModuleSetting m_TargetSetting;
		#endregion

		#region --- constructors ---
		/// <summary>
		/// Only sets defaults and creates empty collections; InitFromXML and Init fill them later.
		/// The Execute command mode is registered as synchronous, and the base monitoring threads
		/// are switched off.
		/// </summary>
		public MTBRTCtrlLaserModule(MTBCtrlDevice device)
			: base(device)
		{
			m_IsCan29 = false;
			m_AvailableCmdSetModes["Execute"] = MTBCmdSetModes.Synchronous;
			m_InRealtimeMode = false;
			m_NumberOfLasers = 0;
			m_Lasers = null;
			m_NumberOfLaserPorts = 0;
			m_LaserPorts = null;
			m_CtrlLaserLines = new SortedList<string, MTBRTCtrlLaserLine>();
			m_CtrlAOTFs = new SortedList<int, MTBRTCtrlAOTF>();
			m_LaserOnOffSwitches = new SortedList<int, MTBRTCtrlOnOffSwitch>();
			m_MainShutter = null;
			m_UseShutterMonitoring = true;
			m_LaserShutterClosingCondition = MTBRTLaserShutterClosingCondition.Laser;
			m_CurrentSetting = null;
			m_TargetSetting = null;
			m_UseMonitoringThreads = false;
		}
		#endregion

		#region --- properties ---
		public static string TimeStamp
		{
			// Uses the 12-hour "hh" format with a trailing space, so 14:05:09.042 becomes
			// "02:05:09.042 ".
			get { return DateTime.Now.ToString("hh:mm:ss.fff ", CultureInfo.InvariantCulture); }
		}

		public object SyncObject
		{
			get { return m_SyncObject; }
		}

		public bool HasMainShutter
		{
			// A shutter that exists but is neither monitorable nor simulation-independent
			// controllable counts as absent, so the shutter paths in this class skip it.
			get { return (m_MainShutter != null) && ((m_MainShutter.Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) != 0); }
		}

		public IMTBRTLaserModuleShutter MainShutter
		{
			get { return m_MainShutter; }
		}

		public SortedList<int, MTBRTCtrlAOTF> AOTFs
		{
			get { return this.m_CtrlAOTFs; }
		}

		public SortedList<int, MTBRTCtrlOnOffSwitch> LaserOnOffSwitches
		{
			get { return this.m_LaserOnOffSwitches; }
		}
		#endregion

		#region --- methods of MTBComponentImpl ---
		/// <summary>
		/// Works only when the module itself is monitorable or controllable. Ports, lasers and
		/// laser lines whose ConfigurationHasChanged is set are dropped. The current setting is
		/// then rebuilt and pushed into the line objects, shutter monitoring starts, and finally
		/// the executer thread starts, so no queued command runs before this point.
		/// </summary>
		public virtual void FinishRuntimeConfiguration()
		{
			if (log.IsDebugEnabled)
				log.Debug("FinishRuntimeConfiguration - MTBRTCtrlLaserModule");

			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) != 0)
			{
				// Changed ports are set to null and the count is decremented; the loop bound is
				// still the old array length because the array is only replaced afterwards.
				for (int i = 0; i < LaserPorts.Count(); i++)
				{
					if (((MTBRTCtrlLaserPort)m_LaserPorts[i]).ConfigurationHasChanged)
					{
						m_LaserPorts[i] = null;
						m_NumberOfLaserPorts--;
					}
				}

				// handle deleted laser ports
				if (m_NumberOfLaserPorts < LaserPorts.Count())
				{
					// Compacts by skipping nulls: with old ports [A, null, C] the count is 2, j
					// skips index 1 and the new array is [A, C]. The inner while depends on
					// exactly m_NumberOfLaserPorts non-null entries being left.
					IMTBRTLaserPort[] oldLaserPorts = m_LaserPorts;
					m_LaserPorts = new IMTBRTLaserPort[m_NumberOfLaserPorts];
					int j = 0;
					int k = 0;
					while (k < m_NumberOfLaserPorts)
					{
						while (oldLaserPorts[j] == null)
							j++;
						m_LaserPorts[k] = oldLaserPorts[j];
						j++;
						k++;
					}
				}


				// Same null-and-compact pass as for the ports, applied to the lasers.
				for (int i = 0; i < Lasers.Count(); i++)
				{
					if (((MTBRTCtrlLaser)m_Lasers[i]).ConfigurationHasChanged)
					{
						m_Lasers[i] = null;
						m_NumberOfLasers--;
					}
				}

				// handle deleted lasers
				if (m_NumberOfLasers < Lasers.Count())
				{
					IMTBRTLaser[] oldLasers = m_Lasers;
					m_Lasers = new IMTBRTLaser[m_NumberOfLasers];
					int j = 0;
					int k = 0;
					while (k < m_NumberOfLasers)
					{
						while (oldLasers[j] == null)
							j++;
						m_Lasers[k] = oldLasers[j];
						j++;
						k++;
					}
				}

				// handle deleted laser lines
				foreach (string laserLineID in (m_CtrlLaserLines.Keys.ToArray()))
				{
					// The keys were copied with ToArray above, so Remove here does not disturb the
					// enumeration.
					if (m_CtrlLaserLines[laserLineID].ConfigurationHasChanged)
						m_CtrlLaserLines.Remove(laserLineID);
				}

				// A fresh default setting, sized to the remaining ports, lasers and AOTFs, is
				// filled from the component states without forced reads and copied into each line
				// object, so the line properties are valid before the thread starts.
				m_CurrentSetting = CreateDefaultSetting();
				ResyncSetting(m_CurrentSetting, false);
				UpdateLineSettings(m_CurrentSetting);
				if (log.IsDebugEnabled)
					TraceSetting(m_CurrentSetting);

				// The monitoring name "LaserModule" must match the name Uninitialize passes to
				// StopMonitoring.
				if (m_UseShutterMonitoring)
				{
					if (HasMainShutter)
						m_MainShutter.StartMonitoring("LaserModule");

					for (int i = 0; i < m_NumberOfLasers; i++)
					{
						MTBRTCtrlLaser laser = (MTBRTCtrlLaser)m_Lasers[i];
						if (laser.HasShutter)
							laser.LaserShutter.StartMonitoring("LaserModule");
					}
				}

				// start executer thread
				StartExecuterThread();
			}
		}

		/// <summary>
		/// The flag is set before Start so the thread loop does not fall through at once;
		/// m_ExecuterThread refers only to the most recently started thread.
		/// </summary>
		protected void StartExecuterThread()
		{
			m_RunExecuter = true;
			m_ExecuterThread = new Thread(new ThreadStart(ExecuterThreadFunc));
			m_ExecuterThread.Start();
		}

		/// <summary>
		/// The flag is cleared first and the event set next, so a thread blocked in WaitOne wakes
		/// and exits instead of waiting up to five seconds. Join waits at most 5000 ms, and the
		/// reference is dropped whether or not the thread has ended.
		/// </summary>
		protected void StopExecuterThread()
		{
			m_RunExecuter = false;
			if (m_ExecuterThread != null)
			{
				if (m_ExecuterEvent != null)
					m_ExecuterEvent.Set();
				m_ExecuterThread.Join(5000);
				m_ExecuterThread = null;
			}
		}
		#endregion

		/// <summary>
		/// A setting from another app domain or process arrives as a remoting transparent proxy.
		/// Such a setting is copied by a round trip through its XML string into a local
		/// MTBRTLaserModuleSetting, so the executer thread works on an in-process object. A local
		/// object is returned unchanged.
		/// </summary>
		protected IMTBRTLaserModuleSetting GetInprocSetting(IMTBRTLaserModuleSetting laserModuleSetting)
		{
			if (!RemotingServices.IsTransparentProxy(laserModuleSetting))
				return (laserModuleSetting);

			// do xml serialisation to get the proper data to the other side
			string xmlString = laserModuleSetting.GetXmlString();
			IMTBRTLaserModuleSetting inprocSetting = new ZENLELIO.MTB.Api.MTBRTLaserModuleSetting();
			inprocSetting.InitFromXmlString(xmlString);
			return (inprocSetting);
		}

		/// <summary>
		/// If a target is already pending, the new request is merged on top of it and this call
		/// does not touch the busy state. Otherwise it builds on the current setting, resets the
		/// settled event and marks the module busy. Returns false when validation rejects the
		/// request; otherwise it returns what DoSynchronous yields for the given mode and timeout.
		/// </summary>
		protected virtual bool QueueCommand(object laserModuleSetting, MTBCmdSetModes mode, int Timeout)
		{
			bool doFire = false;

			lock(SyncObject)
			{
				MTBRTLaserModuleSetting startSetting;

				if (m_TargetSetting != null)
					startSetting = m_TargetSetting;
				else
				{
					startSetting = m_CurrentSetting;
					doFire = true;
				}

				MTBRTLaserModuleSetting mergedSetting;
				// On rejection the return leaves the lock and the pending target stays as it was,
				// so an earlier merged request is not lost.
				if (!ValidateAndMergeSetting(startSetting, laserModuleSetting, out mergedSetting))
					return (false);

				// different key as long as the settings are using the same memory
				string key = Guid.NewGuid().ToString();
				mergedSetting.Key = key;
				m_TargetSetting = mergedSetting;

				if (doFire)
				{
					m_SettledEvent.Reset();
					m_Device.UpdateComponentIsBusy(ID, BusyState.Busy);
				}
			}

			// kick the executer thread to execute settings
			m_ExecuterEvent.Set();

			// The event is set outside the lock so the executer can take SyncObject as soon as it
			// wakes.
			return (DoSynchronous(mode, Timeout));
		}

		/// <summary>
		/// Callers in this class pass a module setting, a single-laser setting or a shutter setting
		/// as the object. Implementations combine it with startSetting into mergedSetting, or
		/// return false to reject it.
		/// </summary>
		protected abstract bool ValidateAndMergeSetting(MTBRTLaserModuleSetting startSetting, object laserModuleSetting, out MTBRTLaserModuleSetting mergedSetting);

		/// <summary>
		/// Each wake comes either from the event (a request was queued or a stop was requested) or
		/// from the five-second timeout. A timeout outside realtime mode resyncs with forced reads,
		/// so the line objects follow changes at the device. On an event the target is read under
		/// the lock, executed outside it, and cleared only if no newer request replaced it in the
		/// meantime.
		/// </summary>
		private void ExecuterThreadFunc()
		{
			// Key of the last executed target; a second wake for the same target does not execute
			// it again.
			string executedKey = string.Empty;

			while (m_RunExecuter)
			{
				bool settingAvailable = m_ExecuterEvent.WaitOne(5000);
				// Checked again after waking because StopExecuterThread uses the event to end this
				// loop.
				if (!m_RunExecuter)
					return;

				if (!settingAvailable)
				{
					// timeout
					lock (SyncObject)
					{
						if (!m_InRealtimeMode)
						{
							// forceRead is true here, unlike the resync after an execution, so the
							// values come from the hardware.
							ResyncSetting(m_CurrentSetting, true);
							UpdateLineSettings(m_CurrentSetting);
						}
					}
				}
				else
				{
					MTBRTLaserModuleSetting targetSetting = null;
					lock (SyncObject)
					{
						targetSetting = m_TargetSetting;
						// Leaves the lock and goes back to waiting when the event fired but the
						// target had already been cleared by an earlier pass.
						if (targetSetting == null)
							continue;
					}

					// make sure we do not execute settings twice
					if (targetSetting.Key != executedKey)
					{
						// The key is recorded before execution, so a setting that throws is still
						// treated as executed and is not retried.
						executedKey = targetSetting.Key;
						// Exceptions are logged and swallowed so the thread keeps running; the
						// clearing step below still runs and reports settled.
						try
						{
							ExecuteQueuedSetting(targetSetting);
						}
						catch (Exception ex)
						{
							if (log.IsErrorEnabled)
								log.Debug("Exception while processing queued settings for laser module:  " + ex.Message);
						}
					}

					lock(SyncObject)
					{
						// Example: key A runs while QueueCommand merges B; afterwards
						// m_TargetSetting.Key is B, so nothing is cleared and the auto-reset event
						// set by that call brings the next pass, which runs B. Only a matching key
						// clears the target and releases the busy state.
						if (m_TargetSetting.Key == executedKey)
						{
							m_TargetSetting = null;

							OnStatusSettled();
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs in three steps: ExecuteSetting under the lock, WaitSettingSettled without it so
		/// that other callers can queue in the meantime, then a resync of m_CurrentSetting under
		/// the lock. The result is the AND of the first two steps; the resync runs even after a
		/// failure, so the current setting shows what the hardware reached.
		/// </summary>
		protected virtual bool ExecuteQueuedSetting(MTBRTLaserModuleSetting targetSetting)
		{
			// start is only read inside the debug block at the end, so it is set only when debug
			// logging is on.
			DateTime start = DateTime.MinValue;
			if (log.IsDebugEnabled)
			{
				start = DateTime.Now;
				log.Debug("ExecuteQueuedSetting");
			}

			bool success;
			lock (SyncObject)
			{
				success = ExecuteSetting(targetSetting);
			}
			if (log.IsDebugEnabled)
				log.Debug("ExecuteQueuedSetting success = " + success.ToString());

			success &= WaitSettingSettled(targetSetting);
			if (log.IsDebugEnabled)
				log.Debug("ExecuteQueuedSetting: WaitSettingSettled returned");

			lock (SyncObject)
			{
				ResyncSetting(m_CurrentSetting, false);
				UpdateLineSettings(m_CurrentSetting);

				if (log.IsDebugEnabled)
				{
					// get duration of resync
					DateTime end = DateTime.Now;
					log.Debug("ExecuteQueuedSetting Ends: Milliseconds = " + end.Subtract(start).TotalMilliseconds.ToString());

					log.Debug("ExecuteQueuedSetting: CurrentSetting after resync:");
					TraceSetting(m_CurrentSetting);
				}
			}

			return (success);
		}

		protected abstract bool ExecuteSetting(MTBRTLaserModuleSetting targetSetting);

		protected abstract bool WaitSettingSettled(MTBRTLaserModuleSetting targetSetting);

		/// <summary>
		/// Notifies every laser and every laser line, then clears the module busy state and sets
		/// the settled event that QueueCommand reset. The executer calls it with SyncObject held.
		/// </summary>
		public virtual void OnStatusSettled()
		{
			for (int i = 0; i < m_Lasers.Length; i++)
				((MTBRTCtrlLaser)m_Lasers[i]).OnStatusSettled();
			for (int i = 0; i < m_CtrlLaserLines.Count; i++)
				m_CtrlLaserLines.ElementAt(i).Value.OnStatusSettled();

			m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
			m_SettledEvent.Set();
		}

		/// <summary>
		/// Called last in ResyncSetting to fill in the line part of the setting.
		/// </summary>
		protected abstract void ResyncLineSettings(MTBRTLaserModuleSetting laserModuleSetting);

		/// <summary>
		/// Checks run in this order: line and module accessibility, line active, then locking. An
		/// empty clientID requires that neither the line nor the module is locked; a non-empty one
		/// requires that neither is locked by another client. Realtime mode returns false without
		/// an exception.
		/// </summary>
		public virtual bool SetLineOnOff(MTBRTCtrlLaserLine line, string clientID,
			MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
		{
			if (((line.Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				|| ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0))
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			if (!line.IsActive)
				throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

			// check locking
			if (string.IsNullOrEmpty(clientID))
			{
				if (line.IsLocked || IsLocked)
					throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
			}
			else if (line.IsLockedForOtherClient(clientID) || IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

			if (m_InRealtimeMode)
				return(false);

			if (log.IsDebugEnabled)
				log.Debug("SetLineOnOff(" + line.ID + ") OnOff = " + onOff.ToString());

			IMTBRTLaserModuleSetting setting = new MTBRTLaserModuleSetting();
			setting.SetLineOnOff(line.ID, onOff);

			// The line is marked busy here; the module busy state is set inside QueueCommand only
			// when no request was pending.
			line.Device.UpdateComponentIsBusy(line.ID, BusyState.Busy);

			bool success = QueueCommand(setting, mode, timeout);

			if (log.IsDebugEnabled)
				log.Debug("SetLineOnOff(" + line.ID + ") OnOff = " + onOff.ToString() + " queued");

			return (success);
		}

		/// <summary>
		/// Has the same checks as SetLineOnOff. The position is converted by the line into an AD
		/// value in the given unit, and the line's intensity scale then turns that into the
		/// intensity that the setting carries.
		/// </summary>
		public virtual bool SetLinePosition(MTBRTCtrlLaserLine line, string clientID,
			double position, string unit, MTBCmdSetModes mode, int timeout)
		{
			if (((line.Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				|| ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0))
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			if (!line.IsActive)
				throw new MTBException(MTBResource.Instance.GetResString("errNotActive"), MTBExceptionCode.eComponentNotActive);

			// check locking
			if (string.IsNullOrEmpty(clientID))
			{
				if (line.IsLocked || IsLocked)
					throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
			}
			else if (line.IsLockedForOtherClient(clientID) || IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

			if (m_InRealtimeMode)
				return (false);

			// convert to AD value with unit conversion
			int adValue = line.GetPositionADValue(position, unit, mode);

			// convert to scaled intensity value
			double intensity = line.IntensityScale.GetScaledValue(adValue);

			if (log.IsDebugEnabled)
				log.Debug("SetLinePosition(" + line.ID + ") Intensity = " + intensity.ToString());

			IMTBRTLaserModuleSetting setting = new MTBRTLaserModuleSetting();
			// Only intensity is set; on/off for this line is left to whatever the merge takes from
			// the start setting.
			setting.SetLineIntensity(line.ID, intensity);

			// set the intermediate position
			line.OnTargetPositionChanged(adValue);

			// The queue result is returned, so a failed validation or wait is reported as false.
			bool success = QueueCommand(setting, mode, timeout);

			if (log.IsDebugEnabled)
				log.Debug("SetLinePosition(" + line.ID + ") Intensity = " + intensity.ToString() + " queued");

			return (success);
		}

		/// <summary>
		/// Differs from the line commands: there is no active check, and a laser without on/off
		/// capability returns false before locking is checked. The request is a single
		/// MTBRTLaserSetting with HasOnOff set, given as is to ValidateAndMergeSetting.
		/// </summary>
		public virtual bool SetLaserOnOff(MTBRTCtrlLaser laser, string clientID,
			MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
		{
			if (((laser.Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				|| ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0))
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check whether laser has on/off capability
			if (!laser.HasOnOff)
				return (false);

			// check locking
			if (string.IsNullOrEmpty(clientID))
			{
				if (laser.IsLocked || IsLocked)
					throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
			}
			else if (laser.IsLockedForOtherClient(clientID) || IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

			if (m_InRealtimeMode)
				return (false);

			if (log.IsDebugEnabled)
				log.Debug("SetLaserOnOff(" + laser.ID + ") OnOff = " + onOff.ToString());

			// The laser setting is keyed by the laser's ID so that the merge can find the matching
			// entry.
			MTBRTLaserSetting setting = new MTBRTLaserSetting(laser.ID);
			setting.OnOff = onOff;
			setting.HasOnOff = true;

			laser.Device.UpdateComponentIsBusy(laser.ID, BusyState.Busy);

			bool success = QueueCommand(setting, mode, timeout);

			if (log.IsDebugEnabled)
				log.Debug("SetLaserOnOff(" + laser.ID + ") OnOff = " + onOff.ToString() + " queued");

			return (success);
		}

		/// <summary>
		/// After the checks, the shutter is dispatched by ID: the main shutter first, then the
		/// first laser whose shutter has that ID. An unknown shutter returns false. The
		/// other-client check casts the shutter to MTBCtrlComponent, so it has to derive from that
		/// class.
		/// </summary>
		public virtual bool SetShutterState(IMTBRTLaserModuleShutter shutter, string clientID,
			bool open, MTBCmdSetModes mode, int timeout)
		{
			if (((shutter.Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				|| ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0))
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (string.IsNullOrEmpty(clientID))
			{
				if (shutter.IsLocked || IsLocked)
					throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
			}
			else if (((MTBCtrlComponent)shutter).IsLockedForOtherClient(clientID) || IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

			if (m_InRealtimeMode)
				return (false);

			// HasMainShutter is tested first, so an inaccessible main shutter falls through to the
			// laser search.
			if (HasMainShutter && shutter.ID == m_MainShutter.ID)
			{
				return SetMainShutterState(clientID, open, mode, timeout);
			}

			for (int i = 0; i < m_Lasers.Length; i++)
			{
				MTBRTCtrlLaser laser = (MTBRTCtrlLaser)m_Lasers[i];
				if (laser.HasShutter && laser.Shutter.ID == shutter.ID)
				{
					return SetLaserShutterState(laser, clientID, open, mode, timeout);
				}
			}

			return (false);
		}

		/// <summary>
		/// Has no accessibility or lock checks of its own; when reached through SetShutterState,
		/// those checks have already run. The request is the shutter's default setting with only
		/// IsOpen changed.
		/// </summary>
		public virtual bool SetLaserShutterState(MTBRTCtrlLaser laser, string clientID,
			bool open, MTBCmdSetModes mode, int timeout)
		{
			// in realtime mode setting shutters is not allowed
			if (m_InRealtimeMode)
				return (false);

			// check whether laser has a shutter
			if (!laser.HasShutter)
				return (false);

			if (log.IsDebugEnabled)
				log.Debug("SetLaserShutterState(" + laser.LaserShutter.ID + ")  open = " + open.ToString() + " mode = " + mode.ToString());

			MTBRTLaserShutterSetting shutterSetting = laser.LaserShutter.CreateDefaultSetting();
			shutterSetting.IsOpen = open;

			((MTBCtrlComponent)laser.LaserShutter).Device.UpdateComponentIsBusy(laser.Shutter.ID, BusyState.Busy);

			bool success = QueueCommand(shutterSetting, mode, timeout);

			if (log.IsDebugEnabled)
				log.Debug("SetLaserShutterState(" + laser.LaserShutter.ID + ")  open = " + open.ToString() + " queued, success = " + success.ToString());

			return (success);
		}

		/// <summary>
		/// Has the same shape as SetLaserShutterState, using the module's main shutter; it returns
		/// false when HasMainShutter is false.
		/// </summary>
		public virtual bool SetMainShutterState(string clientID,
			bool open, MTBCmdSetModes mode, int timeout)
		{
			// in realtime mode setting shutters is not allowed
			if (m_InRealtimeMode)
				return (false);

			// check whether laser module has a shutter
			if (!HasMainShutter)
				return (false);

			if (log.IsDebugEnabled)
				log.Debug("SetMainShutterState open = " + open.ToString());

			MTBRTLaserShutterSetting shutterSetting = m_MainShutter.CreateDefaultSetting();
			shutterSetting.IsOpen = open;

			((MTBCtrlComponent)m_MainShutter).Device.UpdateComponentIsBusy(m_MainShutter.ID, BusyState.Busy);

			bool success = QueueCommand(shutterSetting, mode, timeout);

			if (log.IsDebugEnabled)
				log.Debug("SetMainShutterState open = " + open.ToString() + " queued, success = " + success.ToString());

			return (success);
		}

		/// <summary>
		/// Returns the value cached in the line object, which UpdateLineSettings refreshes; no
		/// hardware read is made and the result is always true.
		/// </summary>
		public virtual bool GetLineOnOff(MTBRTCtrlLaserLine line, out MTBOnOff onOff)
		{
			onOff = line.OnOff;
			return (true);
		}

		/// <summary>
		/// Same as GetLineOnOff, for intensity.
		/// </summary>
		public virtual bool GetLineIntensity(MTBRTCtrlLaserLine line, out double intensity)
		{
			intensity = line.Intensity;
			return (true);
		}

		#region --- setting related method ---
		/// <summary>
		/// Builds one line entry per line of each port, keyed by line ID, a main shutter entry if
		/// present, AOTF entries keyed 0 to n-1 through the growing count so that key i matches
		/// m_CtrlAOTFs index i, and one entry per laser keyed by its ID. LaserPorts and Lasers must
		/// already be filled by Init.
		/// </summary>
		public virtual MTBRTLaserModuleSetting CreateDefaultSetting()
		{
			MTBRTLaserModuleSetting setting;
			setting = new MTBRTLaserModuleSetting();

			// create the line settings
			for (int i = 0; i < LaserPorts.Length; i++)
			{
				for (int j = 0; j < LaserPorts[i].LaserLines.Length; j++)
					setting.LineSettings.Add(LaserPorts[i].LaserLines[j].ID, 
						((MTBRTCtrlLaserLine)LaserPorts[i].LaserLines[j]).CreateDefaultSetting());
			}

			// create the laser module shutter settings
			if (HasMainShutter)
				setting.MainShutter = this.MainShutter.CreateDefaultSetting();

			// create the AOTF parameters
			for (int i = 0; i < AOTFs.Count; i++)
				setting.AOTFSettings.Add(setting.AOTFSettings.Count, AOTFs[i].CreateDefaultSetting());

			// create the laser settings
			for (int i = 0; i < Lasers.Length; i++)
				setting.LaserSettings.Add(Lasers[i].ID, ((MTBRTCtrlLaser)Lasers[i]).CreateDefaultSetting());

			return (setting);
		}

		/// <summary>
		/// Updates laserModuleSetting in place, reading the hardware when forceRead is true. A
		/// missing main shutter entry is created, and the AOTF or laser entries are cleared and
		/// rebuilt when their count no longer matches; otherwise each entry is resynced. Example: a
		/// setting with 3 laser entries checked against 2 lasers is rebuilt with 2 entries.
		/// </summary>
		public virtual void ResyncSetting(MTBRTLaserModuleSetting laserModuleSetting, bool forceRead)
		{
			// resync laser module shutter
			if (HasMainShutter)
			{
				if (laserModuleSetting.HasMainShutter)
					MainShutter.ResyncSetting(laserModuleSetting.MainShutter, forceRead);
				else
					laserModuleSetting.MainShutter = MainShutter.CreateCurrentSetting(forceRead);
			}

			// check whether we have the same number of AOTF's as in last check
			if (laserModuleSetting.AOTFSettings.Count != m_CtrlAOTFs.Count)
			{
				// Rebuilt entries use keys 0 to n-1 again, so the indexed resync in the other
				// branch finds them next time.
				laserModuleSetting.AOTFSettings.Clear();
				for (int i = 0; i < AOTFs.Count; i++)
					laserModuleSetting.AOTFSettings.Add(laserModuleSetting.AOTFSettings.Count, AOTFs[i].CreateCurrentSetting(forceRead));
			}
			else
			{
				for (int i = 0; i < AOTFs.Count; i++)
					m_CtrlAOTFs[i].ResyncSetting(laserModuleSetting.AOTFSettings[i], forceRead);
			}

			// is still the same laser device used ?
			if (laserModuleSetting.LaserSettings.Count != Lasers.Length)
			{
				// Rebuilt entries are keyed by laser ID, the same key that the resync branch uses
				// to look them up.
				laserModuleSetting.LaserSettings.Clear();
				for (int i = 0; i < Lasers.Length; i++)
					laserModuleSetting.LaserSettings.Add(Lasers[i].ID, 
						((MTBRTCtrlLaser)Lasers[i]).CreateCurrentSetting(forceRead));
			}
			else
			{ 
				// Equal counts are taken to mean the same lasers; each entry is looked up by its
				// laser's ID.
				for (int i = 0; i < Lasers.Length; i++)
					((MTBRTCtrlLaser)Lasers[i]).ResyncSetting(laserModuleSetting.LaserSettings[Lasers[i].ID], forceRead);
			}

			// Lines come last, so derived code can rely on the shutter, AOTF and laser parts being
			// current.
			ResyncLineSettings(laserModuleSetting);
		}

		/// <summary>
		/// Copies on/off and intensity for each line from the setting into the line object; these
		/// cached values are what GetLineOnOff, GetLineIntensity and GetCurrentSetting return.
		/// </summary>
		protected virtual void UpdateLineSettings(MTBRTLaserModuleSetting laserModuleSetting)
		{
			for (int i = 0; i < m_CtrlLaserLines.Count; i++)
			{
				MTBOnOff onOff;
				double intensity;
				MTBRTCtrlLaserLine line = m_CtrlLaserLines.ElementAt(i).Value;
				laserModuleSetting.GetLineOnOff(line.ID, out onOff);
				laserModuleSetting.GetLineIntensity(line.ID, out intensity);

				m_CtrlLaserLines.ElementAt(i).Value.UpdateLaserLineParameters(onOff, intensity);
			}
		}

		/// <summary>
		/// Writes only a header; being virtual, a derived class can override it to log the
		/// setting's contents.
		/// </summary>
		protected virtual void TraceSetting(MTBRTLaserModuleSetting laserModuleSetting)
		{
			StringBuilder sb = new StringBuilder("LaserModule Setting:");
			sb.AppendLine();
			
			log.Debug(sb);
		}

		#region --- setting related utility methods ---
		/// <summary>
		/// Linear search by ID that returns null when nothing matches; the bound NumberOfLaserPorts
		/// equals the array length after compaction.
		/// </summary>
		public MTBRTCtrlLaserPort GetLaserPort(string portID)
		{
			for (int i = 0; i < NumberOfLaserPorts; i++)
				if (LaserPorts[i].ID == portID)
					return ((MTBRTCtrlLaserPort)LaserPorts[i]);
			return (null);
		}

		/// <summary>
		/// The line must be an MTBRTCtrlLaserLine, since it is matched by its PortID.
		/// </summary>
		public MTBRTCtrlLaserPort GetLaserPort(IMTBRTLaserLine laserLine)
		{
			for (int i = 0; i < NumberOfLaserPorts; i++)
				if (LaserPorts[i].ID == ((MTBRTCtrlLaserLine)laserLine).PortID)
					return ((MTBRTCtrlLaserPort)LaserPorts[i]);
			return (null);
		}

		/// <summary>
		/// Matches the line's LaserID against each laser's ID and returns null when none matches.
		/// </summary>
		public MTBRTCtrlLaser GetLaser(IMTBRTLaserLine laserLine)
		{
			for (int i = 0; i < NumberOfLasers; i++)
				if (Lasers[i].ID == ((MTBRTCtrlLaserLine)laserLine).LaserID)
					return ((MTBRTCtrlLaser)Lasers[i]);
			return (null);
		}

		/// <summary>
		/// Builds a setting that turns off every known line and sends it through the public Execute
		/// overload without a client ID, so that overload's accessibility, lock and realtime checks
		/// also apply.
		/// </summary>
		protected virtual bool SwitchAllLinesOffCmd(MTBCmdSetModes mode, int Timeout)
		{
			IMTBRTLaserModuleSetting setting;
			setting = new MTBRTLaserModuleSetting();

			for (int i = 0; i < m_CtrlLaserLines.Count; i++)
				setting.SetLineOnOff(m_CtrlLaserLines.ElementAt(i).Value.ID, MTBOnOff.Off);

			return (Execute(setting, mode, Timeout));
		}
		#endregion

		/// <summary>
		/// Notification hook that only logs here; derived classes override it to react.
		/// </summary>
		public virtual void OnShutterPositionSettled(string shutterID, bool open)
		{
			if (log.IsDebugEnabled)
				log.Debug("OnShutterPositionSettled (" + shutterID + ") open = " + open.ToString());
		}

		/// <summary>
		/// Logging-only hook, like OnShutterPositionSettled.
		/// </summary>
		public virtual void OnLaserOnOffChanged(MTBRTCtrlLaser laser, MTBOnOff onOff)
		{
			if (log.IsDebugEnabled)
				log.Debug("OnLaserOnOffChanged (" + laser.ID + ") " + onOff.ToString());
		}

		/// <summary>
		/// Logging-only hook for the main shutter.
		/// </summary>
		public virtual void OnMainShutterPositionSettled(bool open)
		{
			if (log.IsDebugEnabled)
				log.Debug("OnMainShutterPositionSettled open = " + open.ToString());
		}

		/// <summary>
		/// Validation and realtime conversion are left to each hardware-specific subclass.
		/// </summary>
		public abstract MTBRTValidationResult Validate(IMTBRTLaserModuleSetting laserModuleSetting);

		public abstract MTBRTValidationResult Validate(IMTBRTLaserModuleSetting[] laserModuleSettings);

		public abstract MTBRTValidationResult GetRealtimeSettings(IMTBRTLaserModuleSetting[] laserModuleSettings,
			out object startSetting, out string[] realtimeSettings);

		public abstract MTBRTValidationResult GetRealtimeSettings(IList laserModuleSettingsList, 
			out object startSetting, out IList realtimeSettingsList);

		/// <summary>
		/// An interactive sequence is only validated here; it is accepted unless the result is
		/// NotPossible.
		/// </summary>
		protected virtual bool StartInteractiveSequenceCmd(IMTBRTLaserModuleSetting[] laserModuleSettings)
		{
			return (Validate(laserModuleSettings) != MTBRTValidationResult.NotPossible);
		}

		/// <summary>
		/// The flag is set under the lock before the start setting runs, so set commands return
		/// false from then on. The start setting is cast directly and must be an in-process
		/// MTBRTLaserModuleSetting. It is applied on the calling thread through
		/// ExecuteQueuedSetting, not through the queue.
		/// </summary>
		protected virtual bool StartRealtimeModeCmd(object startSetting)
		{
			lock (SyncObject)
			{
				if (log.IsDebugEnabled)
					log.Debug("StartRealtimeModeCmd m_InRealtimeMode = " + m_InRealtimeMode.ToString());

				// check if already in realtime mode
				if (m_InRealtimeMode)
					return (false);
				
				m_InRealtimeMode = true;
			}

			// set all parameters according to startSetting
			MTBRTLaserModuleSetting inprocStartSetting = (MTBRTLaserModuleSetting)startSetting;
			// On failure the flag is reset so normal commands work again and no started event is
			// raised.
			if (!ExecuteQueuedSetting(inprocStartSetting))
			{
				// restore inRealtime
				m_InRealtimeMode = false;
				if (log.IsDebugEnabled)
					log.Debug("StartRealtimeModeCmd Execute startSetting failed");
				return (false);
			}

			// realtime mode started event
			OnRealtimeModeStarted();
			return (true);
		}

		protected virtual bool StopRealtimeModeCmd()
		{
			lock (SyncObject)
			{
				if (log.IsDebugEnabled)
					log.Debug("StopRealtimeModeCmd m_InRealtimeMode = " + m_InRealtimeMode.ToString());

				// check if not already in realtime mode
				if (!m_InRealtimeMode)
					return (false);

				// Reads with forceRead, so m_CurrentSetting and the line objects reflect the
				// hardware state left by realtime operation; the flag itself is cleared in
				// OnRealtimeModeStopped after the lock is released.
				ResyncSetting(m_CurrentSetting, true);
				UpdateLineSettings(m_CurrentSetting);
				
				if (log.IsDebugEnabled)
					TraceSetting(m_CurrentSetting);
			}
			// realtime mode stopped event
			OnRealtimeModeStopped();

			return (true);
		}

		protected void OnRealtimeModeStarted()
		{
			// Sets the flag again, so calling this on its own also puts the module in realtime
			// mode.
			m_InRealtimeMode = true;

			if (MTBRealtimeModeStartedEvent != null)
			{
				// GetInvocationList takes a snapshot, so unsubscribing a handler whose dispatch
				// threw is allowed inside the loop and does not stop the remaining handlers.
				foreach (MTBRTLaserModuleRealtimeModeStartedHandler handler in MTBRealtimeModeStartedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler);
					}
					catch (Exception ex)
					{
						// remove the causing handler
						MTBRealtimeModeStartedEvent -= handler;
						// trace the exception
						AsyncHelper.TraceEventException(ex, MTBRealtimeModeStartedEvent);
					}
				}
			}
		}

		protected void OnRealtimeModeStopped()
		{
			// Clearing the flag here is what lets set commands and the idle resync run again.
			m_InRealtimeMode = false;

			if (MTBRealtimeModeStoppedEvent != null)
			{
				foreach (MTBRTLaserModuleRealtimeModeStoppedHandler handler in MTBRealtimeModeStoppedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler);
					}
					catch (Exception ex)
					{
						// remove the causing handler
						MTBRealtimeModeStoppedEvent -= handler;
						// trace the exception
						AsyncHelper.TraceEventException(ex, MTBRealtimeModeStoppedEvent);
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// searchs the configuration for the laser module shutter
		/// </summary>
		protected virtual void InitMainShutter()
		{
			// if the main device of the LaserModule is a container device check all the slave
			// contained devices to locate the shutter device
			IMTBComponent comp = null;
			// In a container device, the slave devices are searched in order and the first one
			// that holds a MTBLaserModuleShutter wins; the root device is used only when none
			// does.
			if (m_Device is MTBRTCtrlContainerDevice)
			{
				for (int i = 0; i < ((MTBRTCtrlContainerDevice)m_Device).SlaveDevices.Count; i++)
				{
					// is there a laser module shutter?
					comp = ((MTBCtrlDevice)((MTBRTCtrlContainerDevice)m_Device).SlaveDevices[i]).GetComponentFullConfig("MTBLaserModuleShutter");
					// found?
					if (comp != null)
						break;
				}
			}

			// if not found in the list of contained devices
			// look at the root device of all
			if (comp == null)
				comp = m_Device.GetRoot().GetComponentFullConfig("MTBLaserModuleShutter");

			// set the reference of the module for the found component to this instance
			if (comp != null)
				if (comp is IMTBRTLaserModuleShutter)
				{
					// Assigned only when the component implements IMTBRTLaserModuleShutter; the
					// shutter gets a back reference to this module.
					m_MainShutter = (IMTBRTLaserModuleShutter)comp;
					m_MainShutter.LaserModule = this;
				}
		}

		#region --- methods of MTBCtrlComponent ---
		/// <summary>
		/// initialization from configuration file
		/// </summary>
		/// <param name="node">reference to an XML dom node representing this element</param>
		/// <param name="toCompare">reference to the element to compare for configuration change</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			// A null node leaves all defaults in place. AOTF and on/off switch instances are
			// created by reflection from each element's Class attribute, and a change flagged by
			// any of them marks this module as changed.
			if (node == null)
				return;

			if (log.IsDebugEnabled)
				log.Debug("InitFromXML - MTBRTCtrlLaserModule");

			base.InitFromXML(node, toCompare);

			// read LaserShutterMode
			XmlNode shutterOpenNode = node["LaserShutterClosingCondition"];
			if (shutterOpenNode != null)
			{
				// Enum.Parse is case-sensitive here and throws on an unknown name; this call is
				// outside any try block.
				m_LaserShutterClosingCondition =
					(MTBRTLaserShutterClosingCondition)Enum.Parse
					(typeof(MTBRTLaserShutterClosingCondition), shutterOpenNode.InnerXml);
			}

			// AOTF's
			XmlNode AOTFsNode = node["AOTFs"] as XmlElement;
			if(AOTFsNode!=null)
			{
				foreach (XmlNode AOTFNode in AOTFsNode.SelectNodes("AOTF"))
				{
					try
					{
						// The type name is built in the MicControl namespace with the entry
						// assembly's version, and the AOTF is constructed with this module as its
						// only argument. Any failure, including a missing Class attribute, becomes
						// an ErrConfigFile MTBException.
						string className = AOTFNode.Attributes["Class"].InnerXml;
						Type aotfType = Type.GetType(string.Format
							("ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488",
							 className, Assembly.GetEntryAssembly().GetName().Version),
							 true);
						object[] param = new object[] { this };
						MTBRTCtrlAOTF AOTF = (MTBRTCtrlAOTF)Activator.CreateInstance(aotfType, param);

						// load from config
						AOTF.InitFromXML(AOTFNode, null);
	
						// AOTFs are given no previous instance to compare with, so only their own
						// change flag counts.
						if (AOTF.ConfigurationHasChanged)
							ConfigurationHasChanged = true;

						// Keys grow 0, 1, 2, the layout that ResyncSetting and
						// CreateDefaultSetting rely on.
						m_CtrlAOTFs.Add(m_CtrlAOTFs.Count, AOTF);
					}
					catch (Exception ex)
					{
						throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), 
							MTBExceptionCode.ErrConfigFile, ex, "MTBRTCtrlLaserModule");
					}
				}
			}

			// on off switches
			XmlElement onOfs = node["LaserOnOffSwitches"];
			// count is both the key of the new switch and the index of the switch with the same
			// position in the compared module.
			int count = 0;
			foreach (XmlNode onOffSwitchNode in onOfs.SelectNodes("OnOffSwitch"))
			{
				try
				{
					string className = onOffSwitchNode.Attributes["Class"].InnerXml;
					// Switches are built with no constructor arguments, unlike the AOTFs.
					MTBRTCtrlOnOffSwitch curOnOffSwitch = (MTBRTCtrlOnOffSwitch)Activator.CreateInstance(
						Type.GetType(string.Format("ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488",
						className, Assembly.GetEntryAssembly().GetName().Version), true), null);
					MTBRTCtrlOnOffSwitch tmp = null;
					// When a previous configuration is given, its switch at the same index goes to
					// the new switch for change detection; a null there marks the module as
					// changed.
					if (toCompare != null)
						if ((tmp = ((MTBRTCtrlLaserModule)toCompare).m_LaserOnOffSwitches[count]) == null)
							ConfigurationHasChanged = true;

					// pass the old switch for config change detection to the new switch instance
					curOnOffSwitch.InitFromXML(onOffSwitchNode, tmp);

					if (curOnOffSwitch.ConfigurationHasChanged)
						ConfigurationHasChanged = true;

					m_LaserOnOffSwitches.Add(count, curOnOffSwitch);
					count++;
				}
				catch (Exception ex)
				{
					throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
						MTBExceptionCode.ErrConfigFile, ex, "LVDS Dirac LaserOnOffSwitches");
				}
			}
		}

		/// <summary>
		/// called when object is initialized
		/// </summary>
		public override void Init()
		{
			// Gathers laser module components from the own device and, for a container, from every
			// slave device, giving each a back reference to this module. Ports and lasers pass
			// through SortedLists keyed by ID, so the arrays end up in ID order. A duplicate ID
			// makes SortedList.Add throw.
			if (log.IsDebugEnabled)
				log.Debug("Init - MTBRTCtrlLaserModule");

			base.Init();

			// build up laser module components (IMTBRTLaserModuleComponent) hierarchy
			SortedList ports = new SortedList();
			// Non-generic SortedList; GetByIndex below reads the values in key order.
			SortedList lasers = new SortedList();

			// find all components from the own device
			for (int i = 0; i < m_Device.GetComponentCountFullConfig(); i++)
			{
				MTBCtrlComponent comp = (MTBCtrlComponent)m_Device.GetComponentFullConfig(i);

				// Components that are not IMTBRTLaserModuleComponent are ignored, as are module
				// components of any other kind.
				if (comp is IMTBRTLaserModuleComponent)
				{
					((IMTBRTLaserModuleComponent)comp).LaserModule = this;

					if (comp is MTBRTCtrlLaserLine)
					{
						// add all laser lines
						m_CtrlLaserLines.Add(comp.ID, (MTBRTCtrlLaserLine)comp);
					}
					else if (comp is MTBRTCtrlLaserPort)
						ports.Add(comp.ID, comp);
					else if (comp is MTBRTCtrlLaser)
						lasers.Add(comp.ID, comp);
				}
			}

			// add all components from lists of all slave devices
			if (m_Device is MTBRTCtrlContainerDevice)
			{
				// Slave devices that are not IMTBDevice are skipped.
				foreach (object device in ((m_Device as MTBRTCtrlContainerDevice).SlaveDevices))
				{
					if (device is IMTBDevice)
					{
						IMTBDevice curDevice = (device as IMTBDevice);
						for (int i = 0; i < curDevice.GetComponentCountFullConfig(); i++)
						{
							IMTBComponent comp = (IMTBComponent)curDevice.GetComponentFullConfig(i);

							if (comp is IMTBRTLaserModuleComponent)
							{
								((IMTBRTLaserModuleComponent)comp).LaserModule = this;

								if (comp is MTBRTCtrlLaserLine)
								{
									// add all laser lines
									m_CtrlLaserLines.Add(comp.ID, (MTBRTCtrlLaserLine)comp);
								}
								else if (comp is MTBRTCtrlLaserPort)
									ports.Add(comp.ID, comp);
								else if (comp is MTBRTCtrlLaser)
									lasers.Add(comp.ID, comp);
							}
						}
					}
				}
			}

			// fill in laser ports
			m_NumberOfLaserPorts = ports.Count;
			// Count and array are set together so that NumberOfLaserPorts matches
			// LaserPorts.Length.
			m_LaserPorts = new IMTBRTLaserPort[ports.Count];

			for (int i = 0; i < ports.Count; i++)
			{
				m_LaserPorts[i] = (IMTBRTLaserPort)ports.GetByIndex(i);
			}

			// initialize on/off switches
			for (int i = 0; i < m_LaserOnOffSwitches.Count; i++)
				m_LaserOnOffSwitches[i].Init();

			// fill in lasers
			m_NumberOfLasers = lasers.Count;
			// Lasers are filled after the switches are initialized; the order has no effect on
			// either.
			m_Lasers = new IMTBRTLaser[lasers.Count];

			for (int i = 0; i < lasers.Count; i++)
			{
				m_Lasers[i] = (IMTBRTLaser)lasers.GetByIndex(i);
			}

			// initialization
			for (int i = 0; i < m_CtrlAOTFs.Count; i++)
				m_CtrlAOTFs[i].Init();

			// locate the main shutter of the laser module
			InitMainShutter();
		}

		public override bool InitFromHardware()
		{
			// Stops at once if the base fails; otherwise switches and then AOTFs are initialized
			// from hardware and true is reported.
			if (!base.InitFromHardware())
				return (false);

			// initialize on/off switches
			for (int i = 0; i < m_LaserOnOffSwitches.Count; i++)
				m_LaserOnOffSwitches[i].InitFromHardware();

			for (int i = 0; i < m_CtrlAOTFs.Count; i++)
				m_CtrlAOTFs[i].InitFromHardware();

			return (true);
		}

		public override bool FinishInitialization()
		{
			if (!base.FinishInitialization())
				return (false);

			// Sub-components are finished only when the module is monitorable or controllable, the
			// same condition FinishRuntimeConfiguration uses.
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) != 0)
			{
				for (int i = 0; i < m_LaserOnOffSwitches.Count; i++)
					m_LaserOnOffSwitches[i].FinishInitialization();

				for (int i = 0; i < m_CtrlAOTFs.Count; i++)
					m_CtrlAOTFs[i].FinishInitialization();
			}

			return (true);
		}
		#endregion

		#region --- IMTBRTLaserModule implementation ---
		public int NumberOfLasers
		{
			get { return m_NumberOfLasers; }
		}

		public IMTBRTLaser[] Lasers
		{
			get { return m_Lasers; }
		}

		public int NumberOfLaserPorts
		{
			get { return m_NumberOfLaserPorts; }
		}

		public IMTBRTLaserPort[] LaserPorts
		{
			get { return this.m_LaserPorts; }
		}

		/// <summary>
		/// Returns the main shutter even when HasMainShutter is false for it.
		/// </summary>
		public IMTBShutter LaserModuleShutter
		{
			get { return this.m_MainShutter; }
		}

		/// <summary>
		/// The overloads without a timeout pass -1. Those without a client check IsLocked, and
		/// those with one check IsLockedForOtherClient.
		/// </summary>
		public virtual bool SwitchAllLinesOff(MTBCmdSetModes mode)
		{
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (IsLocked)
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

			return (SwitchAllLinesOffCmd(mode, -1));
		}

		public virtual bool SwitchAllLinesOff(MTBCmdSetModes mode, int Timeout)
		{
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (IsLocked)
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

			return (SwitchAllLinesOffCmd(mode, Timeout));
		}

		/// <summary>
		/// Client variant; an empty or null clientID is passed straight to IsLockedForOtherClient.
		/// </summary>
		public virtual bool SwitchAllLinesOff(string clientID, MTBCmdSetModes mode)
		{
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

			return (SwitchAllLinesOffCmd(mode, -1));
		}

		public virtual bool SwitchAllLinesOff(string clientID, MTBCmdSetModes mode, int Timeout)
		{
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

			return (SwitchAllLinesOffCmd(mode, Timeout));
		}

		/// <summary>
		/// Built under the lock from each line's cached on/off and intensity, not from
		/// m_CurrentSetting, so it holds only line entries.
		/// </summary>
		public virtual IMTBRTLaserModuleSetting GetCurrentSetting()
		{
			lock (SyncObject)
			{
				IMTBRTLaserModuleSetting laserModuleSetting = new ZENLELIO.MTB.Api.MTBRTLaserModuleSetting();
				foreach (KeyValuePair<string, MTBRTCtrlLaserLine> entry in m_CtrlLaserLines)
				{
					laserModuleSetting.SetLineOnOff(entry.Key, entry.Value.OnOff);
					laserModuleSetting.SetLineIntensity(entry.Key, entry.Value.Intensity);
				}

				return (laserModuleSetting);
			}
		}

		public abstract MTBRTValidationResult GetResultingSetting(IMTBRTLaserModuleSetting laserModuleSetting, 
			out IMTBRTLaserModuleSetting resultingSetting);

		public abstract MTBRTValidationResult GetResultingSetting(IMTBRTLaserModuleSetting startSetting,
			IMTBRTLaserModuleSetting laserModuleSetting, out IMTBRTLaserModuleSetting resultingSetting);

		/// <summary>
		/// Convenience wrapper that makes a one-line setting and passes it to the abstract
		/// GetResultingSetting.
		/// </summary>
		public virtual MTBRTValidationResult GetResultingSetting(string LaserLineID, MTBOnOff onOff, double Intensity,
			out IMTBRTLaserModuleSetting resultingSetting)
		{
			IMTBRTLaserModuleSetting setting = new MTBRTLaserModuleSetting();

			setting.SetLineOnOff(LaserLineID, onOff);
			setting.SetLineIntensity(LaserLineID, Intensity);

			return (GetResultingSetting(setting, out resultingSetting));

		}

		/// <summary>
		/// Realtime mode returns false before validation is attempted.
		/// </summary>
		public bool StartInteractiveSequence(IMTBRTLaserModuleSetting[] laserModuleSettings)
		{
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (IsLocked)
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

			// in realtime mode setting not allowed
			if (m_InRealtimeMode)
				return (false);

			return (StartInteractiveSequenceCmd(laserModuleSettings));
		}

		public bool StartInteractiveSequence(string clientID, IMTBRTLaserModuleSetting[] laserModuleSettings)
		{
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

			// in realtime mode setting not allowed
			if (m_InRealtimeMode)
				return (false);

			if (log.IsDebugEnabled)
				log.Debug("StartInteractiveSequence");

			return (StartInteractiveSequenceCmd(laserModuleSettings));
		}

		/// <summary>
		/// The four Execute overloads differ only in their lock check and timeout, with -1 used
		/// when none is given. A remoting proxy is copied in-process before queuing, and the result
		/// is whatever QueueCommand returns.
		/// </summary>
		public bool Execute(IMTBRTLaserModuleSetting laserModuleSetting, MTBCmdSetModes mode)
		{
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (IsLocked)
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

			// in realtime mode setting not allowed
			if (m_InRealtimeMode)
				return (false);

			if (log.IsDebugEnabled)
				log.Debug("Execute");

			// A false result means either validation failed or the synchronous wait did not
			// succeed; both are logged the same way.
			if (QueueCommand(GetInprocSetting(laserModuleSetting), mode, -1))
			{
				if (log.IsDebugEnabled)
					log.Debug("Execute: setting queued");
				return (true);
			}

			if (log.IsDebugEnabled)
				log.Debug("Execute: QueueCommand returned false");

			return (false);
		}

		public bool Execute(string clientID, IMTBRTLaserModuleSetting laserModuleSetting, MTBCmdSetModes mode)
		{
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

			// in realtime mode setting not allowed
			if (m_InRealtimeMode)
				return (false);

			if (log.IsDebugEnabled)
				log.Debug("Execute");

			if (QueueCommand(GetInprocSetting(laserModuleSetting), mode, -1))
			{
				if (log.IsDebugEnabled)
					log.Debug("Execute: setting queued");
				return (true);
			}

			if (log.IsDebugEnabled)
				log.Debug("Execute: QueueCommand returned false");

			return (false);
		}

		public bool Execute(IMTBRTLaserModuleSetting laserModuleSetting, MTBCmdSetModes mode, int Timeout)
		{
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (IsLocked)
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

			// in realtime mode setting not allowed
			if (m_InRealtimeMode)
				return (false);

			if (log.IsDebugEnabled)
				log.Debug("Execute");

			if (QueueCommand(GetInprocSetting(laserModuleSetting), mode, Timeout))
			{
				if (log.IsDebugEnabled)
					log.Debug("Execute: setting queued");
				return (true);
			}

			if (log.IsDebugEnabled)
				log.Debug("Execute: QueueCommand returned false");

			return (false);
		}

		public bool Execute(string clientID, IMTBRTLaserModuleSetting laserModuleSetting, MTBCmdSetModes mode, int Timeout)
		{
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

			// in realtime mode setting not allowed
			if (m_InRealtimeMode)
				return (false);

			if (log.IsDebugEnabled)
				log.Debug("Execute");

			if (QueueCommand(GetInprocSetting(laserModuleSetting), mode, Timeout))
			{
				if (log.IsDebugEnabled)
					log.Debug("Execute: setting queued");
				return (true);
			}

			if (log.IsDebugEnabled)
				log.Debug("Execute: QueueCommand returned false");

			return (false);
		}

		/// <summary>
		/// The start setting is passed on unchanged, with no in-process copy; StartRealtimeModeCmd
		/// casts it directly.
		/// </summary>
		public virtual bool StartRealtimeMode(object startSetting)
		{
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (IsLocked)
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

			return (StartRealtimeModeCmd(startSetting));
		}

		public virtual bool StartRealtimeMode(string clientID, object startSetting)
		{
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

			return (StartRealtimeModeCmd(startSetting));
		}

		public virtual bool StopRealtimeMode()
		{
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (IsLocked)
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

			return (StopRealtimeModeCmd());
		}

		public virtual bool StopRealtimeMode(string clientID)
		{
			if ((Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// check locking
			if (IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

			return (StopRealtimeModeCmd());
		}

		/// <summary>
		/// Reads the flag without the lock.
		/// </summary>
		public virtual bool IsRealtimeModeActive
		{
			get { return (m_InRealtimeMode); }
		}

		public virtual TimeSpan RemainingLaserWarmUpTime
		{
			get
			{
				// Starts at zero, so a module with no lasers reports zero.
				TimeSpan remainingTime = TimeSpan.FromMilliseconds(0);

				// Keeps the largest remaining time; lasers with 30 s and 90 s left give 90 s.
				for (int i = 0; i < NumberOfLasers; i++)
				{
					TimeSpan laserRemainingTime = ((MTBRTCtrlLaser)m_Lasers[i]).RemainingWarmUpTime;
					if (laserRemainingTime.CompareTo(remainingTime) > 0)
						remainingTime = laserRemainingTime;
				}

				return remainingTime;
			}
		}

		/// <summary>
		/// Event occurres after control device has started realtime mode.
		/// </summary>
		public event MTBRTLaserModuleRealtimeModeStartedHandler MTBRealtimeModeStartedEvent;

		/// <summary>
		/// Event occurres after control device has stoped realtime mode.
		/// </summary>
		public event MTBRTLaserModuleRealtimeModeStoppedHandler MTBRealtimeModeStoppedEvent;
		#endregion

		/// <summary>
		/// Releases all resources and instances created in the Init method
		/// It's called just before the object reference will be set to null by the higher layer
		/// </summary>			
		public virtual void Uninitialize()
		{
			// The thread is stopped first, so it cannot work on settings being torn down;
			// monitoring is stopped next, then the event is closed and the lines, switches and
			// AOTFs are uninitialized. Any exception is swallowed, and the finally block still
			// drops every reference.
			try
			{
				if (log.IsDebugEnabled)
					log.Debug("Uninitialize - MTBRTCtrlLaserModule");

				// stop executer thread
				StopExecuterThread();

				// Laser shutters are reached through m_Lasers, which is still set here because the
				// finally block clears it only later.
				if (m_UseShutterMonitoring)
				{
					if (HasMainShutter)
						m_MainShutter.StopMonitoring("LaserModule");

					for (int i = 0; i < m_NumberOfLasers; i++)
					{
						MTBRTCtrlLaser laser = (MTBRTCtrlLaser)m_Lasers[i];
						if (laser.HasShutter)
							laser.LaserShutter.StopMonitoring("LaserModule");
					}
				}

				// cleanup some resources
				if (m_ExecuterEvent != null)
				{
					// Closed only after StopExecuterThread, which still needs the event to wake
					// the thread.
					m_ExecuterEvent.Close();
					m_ExecuterEvent = null;
				}

				if (m_CtrlLaserLines != null)
					for (int i = 0; i < m_CtrlLaserLines.Count; i++)
						m_CtrlLaserLines.ElementAt(i).Value.Uninitialize();

				// uninitialize on/off switches
				if (m_LaserOnOffSwitches != null)
					for (int i = 0; i < m_LaserOnOffSwitches.Count; i++)
						m_LaserOnOffSwitches[i].Uninitialize();

				if (m_CtrlAOTFs != null)
					for (int i = 0; i < m_CtrlAOTFs.Count; i++)
						m_CtrlAOTFs[i].Uninitialize();
			}
			catch
			{ }
			finally
			{
				// After this the arrays and lists are null, so members that iterate them cannot
				// run until Init fills them again.
				m_NumberOfLaserPorts = 0;
				m_LaserPorts = null;

				m_NumberOfLasers = 0;
				m_LaserOnOffSwitches = null;
				m_Lasers = null;

				m_CtrlLaserLines = null;
				m_CtrlAOTFs = null;

				m_MainShutter = null;

				m_ExecuterThread = null;

				m_CurrentSetting = null;
				m_TargetSetting = null;
			}
		}

		/// <summary>
		/// Disposes the managed and unmanaged resources used by the concrete type.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Uninitialize runs first; the sync object is cleared and base Dispose is called in
			// finally even if Uninitialize throws.
			try
			{
				if (log.IsDebugEnabled)
					log.Debug("Dispose - MTBRTCtrlLaserModule");

				Uninitialize();
			}
			catch
			{ }
			finally
			{
				// Cleared after Uninitialize so the teardown itself can still use the lock.
				m_SyncObject = null;
				base.Dispose(disposing);
			}
		}
	}
}
