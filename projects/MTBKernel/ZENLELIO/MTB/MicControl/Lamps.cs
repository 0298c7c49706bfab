/*
 * Two LED lamp classes for Aquila take all behavior from MTBCtrlLampCan29Stands and differ only in
 * the lamp interface they expose and the lamp type their constructor sets.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	//*******************************************************************************
	/// <summary>
	/// Implementierung einer CAN-29-LED-Reflected-Light-Lamp für Aquila
	/// </summary>
	public class MTBCtrlRLLEDLampAquila : MTBCtrlLampCan29Stands, IMTBRLHalogenLamp
	{
		#region Constructor

		public MTBCtrlRLLEDLampAquila(MTBCtrlDevice device)
			: base(device)
		{
			// Assigned after the base constructor has run, so this reflected-light type overrides
			// any lamp type set there.
			this.m_LampType = MTBLampType.RefLight;
		}

		#endregion
	}

	//*******************************************************************************
	/// <summary>
	/// Implementierung einer CAN-29-LED-Transmitted-Light-Lamp für Aquila
	/// </summary>
	public class MTBCtrlTLLEDLampAquila : MTBCtrlLampCan29Stands, IMTBTLHalogenLamp
	{
		#region Constructor

		public MTBCtrlTLLEDLampAquila(MTBCtrlDevice device)
			: base(device)
		{
			// Same override as above, here marking the lamp as transmitted light.
			this.m_LampType = MTBLampType.Transmitted;
		}

		#endregion
	}


}
