/*
 * Configures a CAN29 stage axis with fixed defaults (always on, no load-work position, both
 * software limits enabled, no calibration selected) and encodes command set modes into a move-mode
 * byte for the base class.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlStageAxisAxioscopeLab : MTBCtrlCan29StageAxis
	{
		public MTBCtrlStageAxisAxioscopeLab( MTBCtrlDevice device )
			: base( device )
		{
			this.m_HasOnOff = false;
			this.m_OnOff = MTBOnOff.On;

			this.m_CalibrationModes = MTBCalibrationModes.Online | MTBCalibrationModes.NoCalibration | MTBCalibrationModes.ExecutingClient;
			this.m_CalibrationMode = MTBCalibrationModes.NoCalibration;
			this.m_HasLoadWork = false;
			this.m_LoadWorkType = MTBLoadWorkPosition.Rear;

			this.m_HasSWLimit = MTBLimits.Upper | MTBLimits.Lower;
			this.m_UpperSWLimit = 0;
			this.m_LowerSWLimit = 0;
			this.m_IsOnSWLimit = MTBLimits.None;
			this.m_IsUpperSWLimitEnabled = true;
			this.m_IsLowerSWLimitEnabled = true;

			this.m_MeasurementOrigin = 0;
			this.m_CoordinateDirection = MTBDirection.None;

			this.m_InvertDirectionSimulated = 1;
			this.m_HasContinualAcceleration = true;
		}

		protected override byte GetPositionMoveMode( MTBCmdSetModes mode )
		{
			byte ret = 0;

			// The low two bits pick the position type, tested in this priority order with all flag
			// bits required; for example, CoordXAndF plus Relative gives 1 | 0x04 = 5.
			if( ( mode & MTBCmdSetModes.CoordXAndF ) == MTBCmdSetModes.CoordXAndF )
				ret = 1;
			else if( ( mode & MTBCmdSetModes.PulseAndF ) == MTBCmdSetModes.PulseAndF )
				ret = 2;
			else if( ( mode & MTBCmdSetModes.OptPathLengthAndF ) == MTBCmdSetModes.OptPathLengthAndF )
				ret = 3;

			// Relative and Velocity add independent bits, so they combine with any position type,
			// or with none (0).
			if( ( mode & MTBCmdSetModes.Relative ) == MTBCmdSetModes.Relative )
				ret |= 0x04;


			if( ( mode & MTBCmdSetModes.Velocity ) == MTBCmdSetModes.Velocity )
				ret |= 0x08;

			return ret;
		}


	}
}
