namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Message IDs of the spinning-disk unit; device error codes count on from LastError
	/// (e.g. LastError + 11 = port error).
	/// </summary>
	public enum MTBMessageID
	{
		LastError = 0x0400
	}
}
