/*
 * Forwards global real-time settings to the MTBRTCtrlRTWrapperManager singleton: scanner park
 * position, attenuators, wait mode, trigger-out pulse length and event configuration. Each method
 * first checks that the manager is initialized, and otherwise logs an error and returns.
 * Exceptions from the manager are logged and not passed on, so callers get no success or failure
 * result. Arguments are passed through unchanged, with no range checks here.
 */
using System;
using log4net;
using System.Reflection;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	[Serializable]
	public class MTBRTCtrlGlobalSettingsManager : MTBCtrlComponent, IMTBRTGlobalSettings
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The component keeps no state beyond the base class; every call goes straight to the
		/// wrapper manager.
		/// </summary>
		public MTBRTCtrlGlobalSettingsManager(MTBCtrlDevice device)
			: base(device)
		{
			this.m_IsCan29 = false;
			m_UseMonitoringThreads = false;
		}

		#region ------------------------------------ IMTBRTGlobalSettings Members

		/// <summary>
		/// Sets the park position of the scanner at scannerIndex; before the manager is initialized
		/// the request is dropped, not queued.
		/// </summary>
		public void SetParkPosition(int scannerIndex, double position)
		{
            // This check runs before every call, so nothing reaches a manager that is not
            // initialized.
            if (!MTBRTCtrlRTWrapperManager.Instance.IsInitialized)
            {
                log.Error("MTBRTCtrlGlobalSettingsManager::SetParkPosition(): MTBRTCtrlRTWrapperManager is not initialized!");
                return;
            }
			try
			{
				MTBRTCtrlRTWrapperManager.Instance.SetParkPosition(scannerIndex, position);
			}
			catch (Exception exc)
			{
				log.Error("MTBRTCtrlGlobalSettingsManager::SetParkPosition() call of MTBRTCtrlRTWrapperManager.Instance.SetParkPosition() caused exception: '" + exc.Message + "'!", exc);
			}
		}

		/// <summary>
		/// Switches the attenuator at attenuatorIndex on or off; exceptions end up only in the log.
		/// </summary>
		public void EnableAttenuator(int attenuatorIndex, bool enable)
		{
            if (!MTBRTCtrlRTWrapperManager.Instance.IsInitialized)
            {
                log.Error("MTBRTCtrlGlobalSettingsManager::EnableAttenuator(): MTBRTCtrlRTWrapperManager is not initialized!");
                return;
            }
			try
			{
				MTBRTCtrlRTWrapperManager.Instance.EnableAttenuator(attenuatorIndex, enable);
			}
			catch (Exception exc)
			{
                log.Error("MTBRTCtrlGlobalSettingsManager::EnableAttenuator() call of MTBRTCtrlRTWrapperManager.Instance.EnableAttenuator() caused exception: '" + exc.Message + "'!", exc);
			}
		}

		/// <summary>
		/// Passes power for the attenuator at attenuatorIndex to the manager as given; no unit
		/// conversion happens here.
		/// </summary>
		public void SetAttenuator(int attenuatorIndex, double power)
		{
            if (!MTBRTCtrlRTWrapperManager.Instance.IsInitialized)
            {
                log.Error("MTBRTCtrlGlobalSettingsManager::SetAttenuator(): MTBRTCtrlRTWrapperManager is not initialized!");
                return;
            }
			try
			{
				MTBRTCtrlRTWrapperManager.Instance.SetAttenuator(attenuatorIndex, power);
			}
			catch (Exception exc)
			{
				log.Error("MTBRTCtrlGlobalSettingsManager::SetAttenuator() call of MTBRTCtrlRTWrapperManager.Instance.SetAttenuator() caused exception: '" + exc.Message + "'!", exc);
			}
		}

		/// <summary>
		/// Sets the global wait mode; the enum value goes to the manager as given.
		/// </summary>
		public void SetWaitMode(MTBRTGlobalSettingsWaitMode mode)
		{
            if (!MTBRTCtrlRTWrapperManager.Instance.IsInitialized)
            {
                log.Error("MTBRTCtrlGlobalSettingsManager::SetWaitMode(): MTBRTCtrlRTWrapperManager is not initialized!");
                return;
            }
            try
			{
				MTBRTCtrlRTWrapperManager.Instance.SetWaitMode(mode);
			}
			catch (Exception exc)
			{
				log.Error("MTBRTCtrlGlobalSettingsManager::SetWaitMode() call of MTBRTCtrlRTWrapperManager.Instance.SetWaitMode() caused exception: '" + exc.Message + "'!", exc);
			}
		}

		/// <summary>
		/// Sets the output pulse length of trigger triggerIndex; time is forwarded without checks.
		/// </summary>
		public void SetTriggerOutPulseLenght(int triggerIndex, double time)
		{
            if (!MTBRTCtrlRTWrapperManager.Instance.IsInitialized)
            {
                log.Error("MTBRTCtrlGlobalSettingsManager::SetTriggerOutPulseLenght(): MTBRTCtrlRTWrapperManager is not initialized!");
                return;
            }
            try
			{
				MTBRTCtrlRTWrapperManager.Instance.SetTriggerOutPulseLenght(triggerIndex, time);
			}
			catch (Exception exc)
			{
				log.Error("MTBRTCtrlGlobalSettingsManager::SetTriggerOutPulseLenght() call of MTBRTCtrlRTWrapperManager.Instance.SetTriggerOutPulseLenght() caused exception: '" + exc.Message + "'!", exc);
			}
		}

		/// <summary>
		/// Configures the event at index for eventSource. eventActionFlags and actionReportMarker
		/// go to the manager in the same single call, so a failure leaves only a log entry.
		/// </summary>
		public void ConfigureEvent(MTBRTGlobalSettingsEventSource eventSource, int index, double timeInterval,
			MTBRTGlobalSettingsEventAction eventActionFlags, int actionReportMarker)
		{
            if (!MTBRTCtrlRTWrapperManager.Instance.IsInitialized)
            {
                log.Error("MTBRTCtrlGlobalSettingsManager::ConfigureEvent(): MTBRTCtrlRTWrapperManager is not initialized!");
                return;
            }
            try
			{
				MTBRTCtrlRTWrapperManager.Instance.ConfigureEvent(eventSource, index, timeInterval, eventActionFlags, actionReportMarker);
			}
			catch (Exception exc)
			{
                log.Error("MTBRTCtrlGlobalSettingsManager::ConfigureEvent() call of MTBRTCtrlRTWrapperManager.Instance.ConfigureEvent() caused exception: '" + exc.Message + "'!", exc);
			}
		}

		#endregion
	}
}
