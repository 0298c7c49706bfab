using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Implementierung eines internen Überwachungsobjektes für den Anregungsfilter (Excitation).
	/// Das Überwachungsobjekt wird zum Erkennen von Änderungen am Filterrad (ggf. durch anderen Client) verwendet.
	/// </summary>
	public class MTBCtrlExcitationFilterChangerObserver : MTBCtrlCan29StandAloneChanger, IMTBFilterChanger
	{
		#region Constructor

		/// <summary>
		/// Watches the excitation filter wheel so that position changes, including those made by
		/// another client, are detected here as well.
		/// </summary>
		public MTBCtrlExcitationFilterChangerObserver(MTBCtrlDevice device)
			:base(device)
		{
			// FullClientSupport makes the component track changes from all clients; without it,
			// moves made by another client would go unnoticed and the reported position could be
			// stale.
			base.m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
		}

		#endregion Constructor
	}

	/// <summary>
	/// Implementierung eines internen Überwachungsobjektes für den Strahlenteiler in Position 10.
	/// Das Überwachungsobjekt wird zum Erkennen von Änderungen am Strahlenteilerrad (ggf. durch anderen Client) verwendet.
	/// </summary>
	public class MTBCtrlBeamsplitterChangerObserver : MTBCtrlCan29StandAloneChanger, IMTBBeamsplitterChanger
	{
		#region Constructor

		/// <summary>
		/// Watches the beam splitter wheel so that changes made by another client are also picked
		/// up.
		/// </summary>
		public MTBCtrlBeamsplitterChangerObserver(MTBCtrlDevice device)
			:base(device)
		{
			// Same monitoring mode as the filter observers, so all observers in this file report
			// changes from other clients in the same way.
			base.m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
		}

		#endregion Constructor
	}

	/// <summary>
	/// Implementierung eines internen Überwachungsobjektes für den Detektionsfilter (Emission).
	/// Das Überwachungsobjekt wird zum Erkennen von Änderungen am Filterrad (ggf. durch anderen Client) verwendet.
	/// </summary>
	public class MTBCtrlEmissionFilterChangerObserver : MTBCtrlCan29StandAloneChanger, IMTBFilterChanger
	{
		#region Constructor

		/// <summary>
		/// Watches the emission filter wheel; the setup is the same as for the excitation filter
		/// observer.
		/// </summary>
		public MTBCtrlEmissionFilterChangerObserver(MTBCtrlDevice device)
			:base(device)
		{
			base.m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
		}

		#endregion Constructor
	}

	/// <summary>
	/// Implementierung eines internen Überwachungsobjektes für den Immersionswechsler.
	/// Das Überwachungsobjekt wird zum Erkennen von Änderungen am Immersionswechsler (ggf. durch andere Clients) verwendet.
	/// </summary>
	public class MTBCtrlImmersionChangerObserver : MTBCtrlCan29StandAloneChanger, IMTBImmersionChanger
	{
		#region Constructor

		/// <summary>
		/// Watches the immersion changer, so that a switch made by another client is seen here.
		/// </summary>
		public MTBCtrlImmersionChangerObserver(MTBCtrlDevice device)
			:base(device)
		{
			base.m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
		}

		#endregion Constructor
	}
}
