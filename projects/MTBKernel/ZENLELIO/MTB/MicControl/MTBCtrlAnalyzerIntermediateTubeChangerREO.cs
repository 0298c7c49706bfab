using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTBCtrlAnalyzerIntermediateTubeChangerREO implements the intermediate contrast
	/// changer for the Analyzer IntermediateTube
	/// </summary>
	public class MTBCtrlAnalyzerIntermediateTubeChangerREO : MTBCtrlChangerREO, IMTBContrastChanger
	{
		//----------------------------------------------------------------------------
		/// <summary>
		/// Constructor method
		/// </summary>
		/// <param name="device"/> Device object reference
		//----------------------------------------------------------------------------
		public MTBCtrlAnalyzerIntermediateTubeChangerREO(MTBCtrlDevice device) : base(device)
		{
			m_BaseREOComponent.SetCmdNumbers(161,
											 161);
			// Same command number and status bit as the photo tube changer.
			m_BaseREOComponent.StatusBitNr = 5;

			// Default command numbers
			m_SetPositionCmd = 9;
			m_ReadPositionCmd = 6;
		}
	}
}
