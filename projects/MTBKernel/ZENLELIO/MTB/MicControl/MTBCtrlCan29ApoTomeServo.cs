using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Encapsuling the ApoTome move units (focus or phase actuator).
	/// </summary>
	/// <remarks>Most of the implementation is done in the base class with CAN-Bus 2.9.</remarks>
	public class MTBCtrlCan29ApoTomeServo : MTBCtrlCan29StandAloneServo, IMTBApoTomeServo
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="device">Device hosting the device configuration.</param>
		public MTBCtrlCan29ApoTomeServo(MTBCtrlDevice device)
			: base(device)
		{
			// Enables monitoring for multiple clients on the underlying CAN-29 stand-alone
			// component, set at construction before any monitoring starts.
			m_BaseCan29StandAloneComponent.UseMultipleClientMonitoring = true;
		}

		/// <summary>
		/// Gets the maximum count of the AT_AX_ld_triglist. Not supported, always 0.
		/// </summary>
		public int MaxTriggerPositionListEntries { get{ return 0; } }
		/// <summary>
		/// Reads the AT_AX_ld_triglist. Not supported, always returns an empty list.
		/// </summary>
		/// <param name="unit">LL_UM_UU_ABS, LL_UM_UU_LLD, or LL_DEVICE_TICK.</param>
		/// <returns>An empty list.</returns>
		public double[] GetTriggerPositionList(string unit) { return new double[0]; }
		/// <summary>
		/// Write new trigger position list. Not supported.
		/// </summary>
		/// <param name="list">New list with up to MaxTriggerListEntry positions.</param>
		/// <param name="unit">LL_UM_UU_ABS, LL_UM_UU_LLD or LL_DEVICE_TICK.</param>
		/// <returns>Always <b>false</b>.</returns>
		public bool SetTriggerPositionList(double[] list, string unit) { return false; }
		/// <summary>
		/// Writes new trigger position list. Not supported.
		/// </summary>
		/// <param name="clientID">string: ClientID for locking check, if empty no check is done</param>
		/// <param name="list">New list with up to MaxTriggerListEntry positions.</param>
		/// <param name="unit">LL_UM_UU_ABS, LL_UM_UU_LLD or LL_DEVICE_TICK.</param>
		/// <returns>Always <b>false</b>.</returns>
		public bool SetTriggerPositionList(string clientID, double[] list, string unit) { return false; }
		/// <summary>
		/// Gets the actual pointer. Not supported.
		/// </summary>
		/// <returns>Always -1.</returns>
		public int GetTriggerPositionListPointer() { return -1; }
		/// <summary>
		/// Writes new trigger position list pointer. Not supported.
		/// </summary>
		/// <param name="pointer">New position pointer to use. Set to -1 to disable the trigger function.</param>
		/// <returns>Always <b>false</b>.</returns>
		public bool SetTriggerPositionListPointer(int pointer) { return false; }
		/// <summary>
		/// Writes new trigger position list pointer. Not supported.
		/// </summary>
		/// <param name="clientID">string: ClientID for locking check, if empty no check is done</param>
		/// <param name="pointer">New position pointer to use. Set to -1 to disable trigger function.</param>
		/// <returns>Always <b>false</b>.</returns>
		public bool SetTriggerPositionListPointer(string clientID, int pointer) { return false; }

		/// <summary>
		/// Occurs when the AT_AX_ld_triglist is changed.
		/// </summary>
		public event MTBApoTomeServoTriggerPositionListChangedHandler MTBTriggerPositionListChangedEvent;
		/// <summary>
		/// Occurs when the AT_AX_ui_triglistactpointer is changed.
		/// </summary>
		public event MTBApoTomeServoTriggerPositionListPointerChangedHandler MTBTriggerPositionListPointerChangedEvent;
	}
}
