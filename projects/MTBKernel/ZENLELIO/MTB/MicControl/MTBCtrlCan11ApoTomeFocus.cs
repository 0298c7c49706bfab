using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Used for ApoTome move unit (focus actuator) CAN-Bus-11 control units. Most of the implementation done in
	/// the base class with CAN-Bus 2.0.
	/// </summary>
	public class MTBCtrlCan11ApoTomeFocus : MTBCtrlCan11ApoTomeServo, IMTBApoTomeFocus
	{
		/// <summary>
		/// Consructor.
		/// </summary>
		/// <param name="device">Device containig the component configuration.</param>
		public MTBCtrlCan11ApoTomeFocus(MTBCtrlDevice device)
			: base(device)
		{
			// Domain-ID of control unit
			m_ServoID = "G";
		}
	}

}
