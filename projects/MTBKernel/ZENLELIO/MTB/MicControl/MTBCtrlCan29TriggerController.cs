using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Trigger controller of a CAN29 device: inputs, channels and outputs, and the trigger mode it
	/// runs in (read with class 24, set with class 25, command 0x55, sub-command 0x60).
	/// </summary>
	public class MTBCtrlCan29TriggerController : MTBCtrlCan29Component
	{
		protected int m_NumberOfInputs;
		protected int m_NumberOfChannels;
		protected int m_NumberOfOutputs;

		private MTBControllerTrigger m_Trigger;

		public MTBCtrlCan29TriggerController(MTBCtrlDevice device) : base(device)
		{
			m_Trigger = new MTBControllerTrigger(this);
		}

		/// <summary>
		/// The trigger mode of the controller.
		/// </summary>
		public IMTBTrigger Trigger
		{
			get { return m_Trigger; }
		}

		private class MTBControllerTrigger : MTBBaseTrigger
		{
			private MTBCtrlCan29TriggerController m_Controller;

			public MTBControllerTrigger(MTBCtrlCan29TriggerController controller) : base(controller)
			{
				m_Controller = controller;
				m_AvailableTriggerModes = MTBTriggerMode.focusTrigger | MTBTriggerMode.MTBTriggerModeRingBuffer;
			}

			protected override MTBTriggerMode ReadTriggerMode()
			{
				object answer;
				if (!m_Controller.SendReadMessage(24, 0x55, 0x60, null, out answer) || !(answer is byte[]) || ((byte[])answer).Length == 0)
					return MTBTriggerMode.Error;
				return (MTBTriggerMode)((byte[])answer)[0];
			}

			protected override bool SetTriggerModeCmd(MTBTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout)
			{
				object answer;
				if (!m_Controller.SendReadMessage(25, 0x55, 0x60, new byte[] { (byte)triggerMode }, out answer, timeout < 0 ? 0 : timeout))
					return false;
				OnTriggerModeChanged(triggerMode);
				m_TriggerMode = triggerMode;
				return true;
			}
		}
	}
}
