namespace ZENLELIO.MTB.MTBMonitor
{
	/// <summary>
	/// Kind of a monitored message. The CZCom_* members carry the values of BelbeNia's
	/// CZCom_MessageType, which is cast to this type; the monitor's own kinds lie above all of
	/// BelbeNia's values.
	/// </summary>
	public enum MessageType
	{
		CZCom_MessageType_CAN11 = 1,
		CZCom_MessageType_CAN29 = 2,
		CZCom_MessageType_String = 4,
		CZCom_MessageType_Palm = 8,
		CZCom_MessageType_HID = 16,
		MTB_Message = 2048,
		MTB_Info = 4096,
		Heartbeat = 8192
	}
}
