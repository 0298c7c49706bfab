/*
 * Moves this changer through a separate Sutter Lambda DG controller component, which Init looks up
 * from the device configuration. Public SetPosition calls check accessibility and client locking,
 * then pass the position, mode and timeout to that controller along with this changer. Init must
 * run before any SetPosition, because the controller reference starts null.
 */
using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlChangerSutterDG : MTBCtrlChanger
	{

		protected MTBCtrlSutterLambdaDG m_SutterLambdaDG;


		public MTBCtrlChangerSutterDG(MTBCtrlDevice device) : base(device)
		{
			m_IsCan29 = false;
			m_UseMonitoringThreads = false;
			// Only fast mode is registered for SETPOSITION here.
			m_AvailableCmdSetModes["SETPOSITION"] = MTBCmdSetModes.fast;
	
		}

		public int RawPosition {get {return m_Position;} }
		protected virtual bool SetPositionCmd(string clientID, int position, MTBCmdSetModes mode, int timeout)
		{
			// The Int16 cast wraps values outside its range, so 40000 becomes -25536.
			return m_SutterLambdaDG.SetPosition(clientID, this, (Int16)position, mode, timeout);
		}

		public virtual void UpdateTargetPosition(int targetPosition)
		{
			// The change notification is raised before the new target is stored in
			// m_TargetPosition.
			OnTargetPositionChanged((Int16)targetPosition);
			m_TargetPosition = targetPosition;	
		}

		public override void UpdateSettled(int position)
		{
			base.UpdateSettled(position);
			//Reset Busy
			m_Device.UpdateComponentIsBusy(base.ID, 0);
		}
		
		public override void Init()
		{
			base.Init();
			m_SutterLambdaDG = (MTBCtrlSutterLambdaDG)m_Device.GetComponentFullConfig("MTBRLSutterLambdaDGController");
			// A missing controller, or one whose configuration changed, marks this component as
			// changed too.
			if (m_SutterLambdaDG == null || m_SutterLambdaDG.ConfigurationHasChanged)
			{
				ConfigurationHasChanged = true;
			}
		}


		public override bool FinishInitialization()
		{
			// Repeats the Init check, so a change flagged on the controller after Init is still
			// caught.
			if (m_SutterLambdaDG == null || m_SutterLambdaDG.ConfigurationHasChanged)
			{
				ConfigurationHasChanged = true;
			}
			return base.FinishInitialization();
		}

		public override bool SetPosition(string clientID, Int16 position, MTBCmdSetModes mode, int timeout)
		{
			// Passes when either bit 4 or bit 2 is set in m_Accessibility.
			if ((m_Accessibility & (MTBAccessibility)(4 + 2)) == 0)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			}
			if (IsLockedForOtherClient(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
			}	
			return SetPositionCmd(clientID, (int)position, mode, timeout);
		}

		public override bool SetPosition(string clientID, Int16 position, MTBCmdSetModes mode)
		{
			if ((m_Accessibility & (MTBAccessibility)(4 + 2)) == 0)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			}
			if (IsLockedForOtherClient(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
			}	
			// This overload passes a timeout of 0.
			return SetPositionCmd(clientID, (int)position, mode, 0);
		}


		protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			// Moves made through this path carry a null client ID and skip the accessibility and
			// lock checks.
			return SetPositionCmd(null, (Int16)position, mode, timeout);
		}

		public override int ReadPosition()
		{
			// Returns the last stored position, not a fresh read from the device.
			return m_Position;
		}
	}
}
