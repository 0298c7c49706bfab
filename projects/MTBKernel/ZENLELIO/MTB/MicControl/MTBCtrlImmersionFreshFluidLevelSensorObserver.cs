using ZENLELIO.MTB.Api;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
	#region MTBCtrlImmersionFreshFluidLevelSensorObserver

	/// <summary>
	/// Implementierung eines internen Überwachungsobjektes für den(bodenmontierten) Immersion Fresh Fluid Level Sensor .
	/// Das Überwachungsobjekt wird zum Erkennen von Änderungen am Fresh Fluid Level Sensor (ggf. durch andere Clients) verwendet.
	/// </summary>
	public class MTBCtrlImmersionFreshFluidLevelSensorObserver : MTBCtrlCan29StandAloneServo
	{
		#region Constructor

		/// <summary>
		/// Watches the floor-mounted fresh fluid level sensor as a servo, so that level changes,
		/// including those triggered by other clients, are reported here.
		/// </summary>
		public MTBCtrlImmersionFreshFluidLevelSensorObserver(MTBCtrlDevice device)
			: base(device)
		{
			// This uses the servo component's boolean switch rather than the changer's monitoring
			// type, so changes from other clients are still tracked.
			base.m_BaseCan29StandAloneComponent.UseMultipleClientMonitoring = true;
		}

		#endregion Constructor
	}

	#endregion MTBCtrlImmersionFreshFluidLevelSensorObserver
}
