using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTBCtrlPhotoIntermediateTubeChanger implements the intermediate contrast
	/// changer for the Photo IntermediateTube
	/// </summary>
	public class MTBCtrlPhotoIntermediateTubeChangerREO : MTBCtrlChangerREO, IMTBSideportChanger
	{
		//----------------------------------------------------------------------------
		/// <summary>
		/// Constructor method
		/// </summary>
		/// <param name="device"/> Device object reference
		//----------------------------------------------------------------------------
		public MTBCtrlPhotoIntermediateTubeChangerREO(MTBCtrlDevice device) : base(device)
		{
			m_BaseREOComponent.SetCmdNumbers(161,
											 161);
			// Shares command 161 and status bit 5 with the analyzer tube changer.
			m_BaseREOComponent.StatusBitNr = 5;

			// Default command numbers
			m_SetPositionCmd = 9;
			m_ReadPositionCmd = 6;
		}
	}
}
