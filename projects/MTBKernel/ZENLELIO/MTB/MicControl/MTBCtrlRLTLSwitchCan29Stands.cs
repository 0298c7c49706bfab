using System.Diagnostics;
using System.Xml;

using BelbeNia;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;	// MTBConnectionCenter: TraceSwitch

using Marshal = System.Runtime.InteropServices.Marshal;


namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Class to toggle between RL and TL lamps (StatusOfElements, legacy)
	/// </summary>
	public class MTBCtrlRLTLSwitchCan29Stands : MTBCtrlChangerCan29Stands
	{
		private MTBCtrlLampCan29Stands m_HalogenLampTL;
		private MTBCtrlLampCan29Stands m_HalogenLampRL;
		private int m_PositionRL;
		
		#region Constructor

		public MTBCtrlRLTLSwitchCan29Stands(MTBCtrlDevice device) : base(device)
		{
		}

		#endregion

		#region MTBCtrlIdent
		/// <summary>
		/// InitFromXMl is called at the initialization of the system. The xml node contains the configuration 
		/// of this class element. If "toCompare" is not null the configuration must be compared.
		/// </summary>
		/// <param name="node">XML node with the configuratio data (from System_"device version".xml)</param>
		/// <param name="toCompare">object to compare</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
			{
				Trace.WriteLine("InitFromXML", "MTBCtrlRLTLSwitchCan29Stands");
				Trace.Indent();
			}

			base.InitFromXML(node, toCompare);
			// The configured state of the first element decides which position means reflected
			// light: 1 for eRL, otherwise 2.
			if (((MTBCtrlRLTLSwitchState)m_Elements[0]).State == MTBLightPathLocations.eRL)
				m_PositionRL = 1;
			else
				m_PositionRL = 2;
			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
				Trace.Unindent();
		}

		#endregion
		#region MTBCtrlCan29Base implementation

		/// <summary>
		/// Override to set members.
		/// </summary>
		public override void Init()
		{
			base.Init();
			// get halogen lamp
			m_HalogenLampTL = (MTBCtrlLampCan29Stands)m_Device.Root.GetComponentCtrl("MTBTLHalogenLamp");
			m_HalogenLampRL = (MTBCtrlLampCan29Stands)m_Device.Root.GetComponentCtrl("MTBRLHalogenLamp");
		}

		/// <summary>
		/// Override to set status of the logical devices.
		/// </summary>
		/// <remarks>
		/// The transmitter was not initialized in the Init() method, since it is located at a later
		/// position in the logical device chain. At this time accessing it would cause an exception.
		/// </remarks>
		public override bool FinishInitialization()
		{
			if (!base.FinishInitialization()) return false;

			// At startup the lamp flags are only set directly, because SetActive is used only once
			// the configuration is initialized.
			short position = (short)Position;

			if (position == m_PositionRL)
			{
				if (m_HalogenLampRL != null) 
					m_HalogenLampRL.IsActive = true;
				if (m_HalogenLampTL != null)
					m_HalogenLampTL.IsActive = false;
			}
			else
			{
				if (m_HalogenLampRL != null)
					m_HalogenLampRL.IsActive = false;
				if (m_HalogenLampTL != null)
					m_HalogenLampTL.IsActive = true;
			}
			return true;
		}
		#endregion

		#region Methods
		/// <summary>This event is fired when the state of a changer has altered (only when monitoring is active).</summary>
		/// <param name="position">New position</param>
		public override void OnPositionChanged(int position)
		{
			// Unlike the turrets, this runs on every call, even when the position has not changed.
			base.OnPositionChanged(position);
			
			// Lamp switching waits until the configuration is initialized, because
			// FinishInitialization sets the starting state.
			if (!m_Device.Root.Configuration.IsInitialized)
				return;

			if (position == m_PositionRL)
			{
				if (m_HalogenLampRL != null)
					m_HalogenLampRL.SetActive(true, m_HalogenLampTL);
				if (m_HalogenLampTL != null)
					m_HalogenLampTL.SetActive(false, null);
			}
			else
			{
				if (m_HalogenLampRL != null)
					m_HalogenLampRL.SetActive(false, null);
				if (m_HalogenLampTL != null)
					m_HalogenLampTL.SetActive(true, m_HalogenLampRL);
			}
		}
		#endregion
	}
}
