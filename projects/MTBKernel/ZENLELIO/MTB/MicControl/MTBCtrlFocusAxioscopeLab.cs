using System;
using log4net;

using MTBInjection;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Focus axis of AxioscopeLab
	/// </summary>
	public class MTBCtrlFocusAxioscopeLab :  MTBCtrlCan29StandAloneAxis, IMTBFocus
	{
		private bool m_IsInAutoFocus;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="device">Device</param>
		[Inject]
		public  MTBCtrlFocusAxioscopeLab(MTBCtrlDevice device) : base(device)
		{
			// This stand has no on/off switch for the focus drive, so the on/off state is fixed at
			// off.
			m_HasOnOff                  = false;
			m_OnOff                     = MTBOnOff.Off;
			m_IsInAutoFocus				= false;
			m_CalibrationModes          = MTBCalibrationModes.LowerLimit | MTBCalibrationModes.UpperLimit | MTBCalibrationModes.MTBCmNTL;
			m_CalibrationMode           = MTBCalibrationModes.LowerLimit;
			m_HasLoadWork               = false;
			m_LoadWorkType              = MTBLoadWorkPosition.MTBRight;
			// Both software limits are reported as supported and enabled, starting at 0 until they
			// are configured.
			m_HasSWLimit				= MTBLimits.Both;
			m_UpperSWLimit				= 0;
			m_LowerSWLimit				= 0;
			m_IsOnSWLimit				= MTBLimits.None;
			m_IsUpperSWLimitEnabled		= true;
			m_IsLowerSWLimitEnabled		= true;
			m_MeasurementOrigin			= 0;
			m_CoordinateDirection		= MTBDirection.Positive;
			m_InvertDirectionSimulated  = 1;
			m_HasContinualAcceleration	= true;
		}

		/// <summary>
		///Gets the PositionMove mode coded into the command control byte.
		///The <see cref="MTBCmdSetModes.MTBCmdModeNTLL"/> has to be coded into bit 0 to 1,
		///and this functions expects their initial values of setValue 00xxxxxxb.
		///<para>
		///00 Continuous
		///01 Single jog (start+stop)
		///10 Position move with absolute coordinates
		///11 Position move with relative coordinates
		///</para>
		///</summary>
		/// <param name="mode">MoveMode</param>
		/// <returns>CAN29 wrapped mode byte</returns>
		protected override byte GetPositionMoveMode(MTBCmdSetModes mode)
		{
			// Jog wins over absolute, and absolute wins over relative, so only one move type ever
			// lands in bits 0 to 1. With none of them set, the result is 0 (continuous).
			byte result = 0;
			if ((mode & MTBCmdSetModes.MTBCmdModeJog) == MTBCmdSetModes.MTBCmdModeJog)
				result = 1;
			else if ((mode & MTBCmdSetModes.Default) == MTBCmdSetModes.Default)
				result = 2;
			else if ((mode & MTBCmdSetModes.Relative) == MTBCmdSetModes.Relative)
				result = 3;
			// Trigger and extending are ORed in as separate flags. For example, absolute with
			// trigger gives 2 | 4 = 6.
			if ((mode & MTBCmdSetModes.MTBCmdModeTrigger) == MTBCmdSetModes.MTBCmdModeTrigger)
				result |= 4;
			if ((mode & MTBCmdSetModes.MTBCmdModeExtending) == MTBCmdSetModes.MTBCmdModeExtending)
				result |= 8; // extending starts at bit 3
			return result;
		}

		#region IMTBFocus Members

		public IMTBFocusMapping Mapping
		{
			get { return null; }
		}

		#endregion
	}
}
