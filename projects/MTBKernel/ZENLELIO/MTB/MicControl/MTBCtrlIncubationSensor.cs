using System;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// For Internal use only.
	/// </summary>
	public class MTBCtrlIncubationSensor : MTBCtrlContinual, IMTBIncubationSensor
	{
		#region Protected Members

		// status values
		protected Boolean m_SensorIsAvailable = false;

		#endregion

		// constructor / destructor
		public MTBCtrlIncubationSensor(MTBCtrlDevice device)
			: base(device)
		{
		}


		#region Events

		public event MTBIncubationSensorAvailableChangedHandler MTBSensorAvailableChangedEvent;


		/// <summary>
		/// Notifies subscribers only when the value differs from the cached one. The caller stores
		/// the new value afterwards, so the cache must still hold the old value here.
		/// </summary>
		public void OnSensorAvailableChanged(Boolean available)
		{
			if (available == m_SensorIsAvailable)
				return;

			if (MTBSensorAvailableChangedEvent != null)
			{
				// Handlers are fired one by one, so a handler that fails to dispatch is removed
				// without stopping delivery to the others.
				foreach (MTBIncubationSensorAvailableChangedHandler handler in MTBSensorAvailableChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { available });
					}
					catch (Exception exp)
					{
						// A handler that throws while being dispatched is unsubscribed, so it
						// receives no later notifications.
						MTBSensorAvailableChangedEvent -= handler;
						AsyncHelper.TraceEventException(exp, MTBSensorAvailableChangedEvent);
					}
				}
			}
		}

		#endregion


		#region Serial commands to read status information

		/// <summary>
		/// The following property is updated by <code>SensorIsAvailable</code>.
		/// </summary>
		protected virtual Boolean ReadSensorAvailable()
		{
			// The base class reports no sensor. Subclasses talking to hardware override this.
			return (false);
		}

		#endregion


		#region Interface IMTBIncubationSensor

		/// <summary>
		/// For Internal use only.
		/// </summary>
		public Boolean SensorAvailable
		{
			get { return (m_SensorIsAvailable); }
			// The setter writes the cache directly and raises no change event.
			set { m_SensorIsAvailable = value; }
		}


		/// <summary>
		/// <para>See_Also:</para>
		/// <seealso cref="ZENLELIO.MTB.Api.IMTBIncubationSensor.SensorIsAvailable"/>
		/// </summary>
		public Boolean SensorIsAvailable
		{
			get
			{
				if (((Byte)m_Accessibility & (Byte)MTBControl.AccessRightMask) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
						MTBExceptionCode.NotControllable);

				// While monitoring, the cached value is kept current elsewhere, so no read is
				// issued. Otherwise each get queries the hardware.
				if (!IsMonitoring)
				{
					// these values are to be read after opening the connection for the first time
					Boolean available = ReadSensorAvailable();

					// The event must be raised before the cache is updated, because the handler
					// compares against the old value.
					OnSensorAvailableChanged(available);
					m_SensorIsAvailable = available;
				}
				return (m_SensorIsAvailable);
			}
		}


		#endregion
	}
}
