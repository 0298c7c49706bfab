namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// CAN29 constants of the slide scanner's tray changer (037): request class and the sub
	/// numbers of command 160. The values are those the simulated firmware answers to.
	/// </summary>
	internal static class MTBApi_Defines
	{
		public const short CAN29_CMDCLASS_CTRLREQ = 24;
		public const short FUN_CHANGER_WORKSTATE_SA = 0x30;
		public const short FUN_CHANGER_Tray_INFO = 0x31;
	}
}
