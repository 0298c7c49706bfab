using log4net;

using BelbeNia;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	// 23.09.13 MTBSIM2
	// We now der-inherit from MTBCtrlCan29StandAloneServo since then can be use the features
	// of that driver. Meaning mostly the simulation support.
	//
	/// <summary>
	/// Objective Correction (LD-condensor, thermistor) simulation.
	/// </summary>
	public class MTBCtrlObjectiveCorrection : MTBCtrlCan29StandAloneServo
	{
		/// <summary>
		/// Everything else is inherited from the stand-alone servo: CAN handling, moves, locking
		/// and simulation setup.
		/// </summary>
		public MTBCtrlObjectiveCorrection(MTBCtrlDevice device)
			: base(device)
		{
            // 09.09.13 MTBSIM2
            // We need multiple monitoring otherwise we will not get events!
            this.m_BaseCan29StandAloneComponent.UseMultipleClientMonitoring = true;
		}
	}
}
