using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Represents the root of an ApoTome device. The ApoTome is a grid projection system for
	/// optical sectioning.
	/// </summary>
	/// <remarks>ApoTome works with a special dedicated hardware. This hardware must be connected via the CAN-Bus to the 
	/// ApoTome Control Unit. The Control Unit transmits data from the ApoTome device to the microscope system and the other way round.</remarks>
	public class MTBCtrlCan11ApoTomeDevice : MTBCtrlCan11Device
	{
		/// <summary>
		/// Initializes a new instance of the MTBCtrlCan11ApoTomeDevice class.
		/// </summary>
		/// <param name="root">The root.</param>
		public MTBCtrlCan11ApoTomeDevice(MTBCtrlRoot root)
			: base(root)
		{
			// Application name define identifying this device type to the base CAN-11 device.
			m_ApplicationNameDefine = "AT";
		}
	}
}
