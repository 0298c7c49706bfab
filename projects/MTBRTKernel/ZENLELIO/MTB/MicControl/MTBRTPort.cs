/*
 * Base for the typed ports. It holds a device and the key that names this port on that device, and
 * forwards every value, range, polling-frequency and event-mode request to the device under that
 * key. Subclasses read and write through the protected raw methods. Changes come in through
 * OnValueChanged, which raises the synchronous ValueChanged event and passes each
 * MTBRTIoPortValueChangedEvent subscriber to AsyncHelper. Without a device, reads give null or
 * defaults and writes give false.
 */
using System;
using System.Reflection;

using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public abstract class MTBRTPort : System.MarshalByRefObject, IMTBRTIoPort
	{
		///@ For special types there might be extra reasons to specialize this ports types
		///  e.g. analog/digital might have different optimization considerations
		public enum MTBRTPortType
		{
			Digital,
			Analog
		};

		/// <summary>
		/// The key goes with every device call, so changing it after construction points this
		/// object at another port on the same device.
		/// </summary>
		public string PortKey { get; set; }
		public bool Generic { get; private set; }
		protected bool m_IsReadOnly;
		private IMTBRTPortDevice PortDevice
		{
			get
			{
				return this.m_PortDevice;
			}
		}
		public bool IsReadOnly
		{
			get
			{
				return (m_IsReadOnly);
			}
		}

		internal MTBRTPort(IMTBRTPortDevice device, string portKey, bool isReadOnly, bool isGeneric)
		{
			this.m_PortDevice = device;
			this.PortKey = portKey;
			this.m_IsReadOnly = isReadOnly;
			this.Generic = isGeneric;
		}

		public ZENLELIO.MTB.Api.MTBRTPortPollingFrequency PollingFrequency
		{
            set
            {
				// Without a device, the assignment is logged and dropped.
				if (this.PortDevice == null)
				{
					log.Error("MTBRTPort::PollingFrequency: port '" + this.PortKey +
					    "' failed because this.PortDevice == null!");
					return;
				}

				this.PortDevice.SetPollingFrequency(this.PortKey, value);
            }
            get
            {
				if (this.PortDevice == null)
				{
					log.Error("MTBRTPort::PollingFrequency: port '" + this.PortKey +
					    "' failed because this.PortDevice == null!");
					return (ZENLELIO.MTB.Api.MTBRTPortPollingFrequency.Unknown);
				}

				return (this.PortDevice.GetPollingFrequency(this.PortKey));
			}
		}

		public bool ThrowEventsDuringTriggeredExperiments
		{
            set
            {
				if (this.PortDevice == null)
				{
					log.Error("MTBRTPort::ThrowEventsDuringTriggeredExperiments: port '" + this.PortKey +
					    "' failed because this.PortDevice == null!");
					return;
				}

				this.PortDevice.SetThrowEventsDuringTriggeredExperiments(this.PortKey, value);
            }
            get
            {
				if (this.PortDevice == null)
				{
					log.Error("MTBRTPort::ThrowEventsDuringTriggeredExperiments: port '" + this.PortKey +
					    "' failed because this.PortDevice == null!");
					return (false);
				}

				return (this.PortDevice.GetThrowEventsDuringTriggeredExperiments(this.PortKey));
			}
		}

		/// <summary>
		/// Returning null gives this remoting object no lease, so it is not released when a default
		/// lease would run out.
		/// </summary>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
		public override Object InitializeLifetimeService() { return (null); }

		#region value changed handling

		public delegate void ValueChangedHandler();
		public event ValueChangedHandler ValueChanged;
		public event MTBRTIoPortValueChangedHandler MTBRTIoPortValueChangedEvent;

		protected bool SetRawValue(object newValue)
		{
			// Read-only is checked before the device, so a read-only port without a device still
			// logs an error.
			if (this.IsReadOnly == true)
			{
				log.Error("MTBRTPort::SetRawValue(): port '" + this.PortKey + "' is read only!");
				return (false);
			}
			if (this.PortDevice == null)
			{
				// No error. Used internally for linking.
			}
			else
			{
				if (this.PortDevice.SetPortValue(this.PortKey, newValue) == true)
					return (true);

				log.Error("MTBRTPort::SetRawValue(): port '" + this.PortKey + "' failed to set value!");
				return (false);
			}

			// Reached only when there is no device.
			return (false);
		}

		protected object GetRawValue()
		{
			if (PortDevice == null)
				return null;

			return this.PortDevice.GetPortValue(this.PortKey);
		}

        protected bool GetRawValueRange(out Object minValue, out Object maxValue)
		{
			minValue = maxValue = null;

			// The null check short-circuits the device call; in that case both outputs stay null.
			return (this.PortDevice != null && this.PortDevice.GetValueRange(this.PortKey, out minValue, out maxValue));
		}

		public void OnValueChanged(object newValue, object timeStamp)
		{
            #region Debug output

			// A null value is rejected before any handler runs, even though the check sits inside
			// the debug region.
			if (newValue == null)
				throw new ArgumentNullException("newValue");

            // use timeStamp if possible (saves performance: final interpretation of time is still to time-consumung)
            if (log.IsDebugEnabled)
            {
            	// timeStamp is read as a Windows file time only when it is boxed as a long;
            	// otherwise the log shows the time of logging.
            	DateTime dateTime = (timeStamp is long)
            		? (DateTime.FromFileTime((long) timeStamp))
            		: DateTime.Now;

                log.Debug("MTBRTPort::ValueChanged(): port '" + this.PortKey + "' value has changed to '" + newValue + "' at " + dateTime.ToString("HH:mm:ss.fff") + ".");
            }
            #endregion

            // These handlers run synchronously on the caller's thread, before the asynchronous
            // notifications. An exception from one of them stops the rest and reaches the caller
            // before any asynchronous subscriber is notified.
            if (this.ValueChanged != null)
                this.ValueChanged();

			if (MTBRTIoPortValueChangedEvent != null)
			{
				// Looping over a copy of the invocation list lets a failing subscriber be removed
				// inside the loop. Dispatching each subscriber separately lets one be dropped
				// alone.
				var delegates = MTBRTIoPortValueChangedEvent.GetInvocationList();
				foreach (MTBRTIoPortValueChangedHandler mtbrtIoPortValueChangedMethod in delegates)
				{
					try
					{
						AsyncHelper.FireAndForget(PortKey, mtbrtIoPortValueChangedMethod, newValue, timeStamp);
					}
					catch (Exception ex)
					{
						// A subscriber whose dispatch throws is unsubscribed, so later value
						// changes skip it.
						MTBRTIoPortValueChangedEvent -= mtbrtIoPortValueChangedMethod;

						AsyncHelper.TraceEventException(ex, MTBRTIoPortValueChangedEvent);
					}
				}
			}
		}
		#endregion

		private readonly IMTBRTPortDevice m_PortDevice;

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
