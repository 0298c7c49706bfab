/*
 * Gives second names to values of MTBAccessibility, MTBMotorization, MTBCmdSetModes and
 * MTBExceptionCode, plus a few raw int codes and string keys, grouped into static classes by the
 * wording a caller uses. Every member is const, so its value is copied into each calling assembly
 * at compile time, and changing a value here means recompiling every user. Many aliases in
 * different classes share one value. For example, HardwareControl, Monitorable, Owned and Write
 * are all MTBAccessibility.Available (0x02), so code that tests the value can't tell which alias
 * was meant.
 */
namespace ZENLELIO.MTB.Api
{
	public static class MTBStandardAPI
	{
		/// <summary>
		/// Zero is the empty flag set, the same as MTBAccessibility.None. Enum.HasFlag with a zero
		/// argument always returns true, so test this and the other zero constants below with ==
		/// rather than HasFlag.
		/// </summary>
		public const MTBAccessibility MTBAccessibility_UNKNOWN = 0;
		public const MTBAccessibility MTBAccessibility_SELFADJ = MTBAccessibility.Available;
		public const MTBAccessibility MTBAccessibility_SIMSELFADJ = MTBAccessibility.Simulated;
		public const MTBAccessibility MTBAccessibility_COMPONENTCONFIG = MTBAccessibility.Configured;
		/// <summary>
		/// No member of its own is used here: 0x20 equals MTBAccessibility.AllHardware, so the two
		/// compare equal and ToString yields AllHardware.
		/// </summary>
		public const MTBAccessibility MTBAccessibility_ERRORSELFADJ = (MTBAccessibility)0x20;
		public const MTBMotorization MTBMotorization_NONE = MTBMotorization.None;
		public const MTBCmdSetModes MTBCmdSetModeSync = MTBCmdSetModes.Synchronous;
		/// <summary>
		/// MTB_E_FAIL and MTBResourceErrors.ERR_CONFIGFILE both take
		/// MTBExceptionCode.ErrConfigFile, so they are one value under two names.
		/// </summary>
		public const MTBExceptionCode MTB_E_FAIL = MTBExceptionCode.ErrConfigFile;
	}

	public static class MTBCtrlAccessibility
	{
		public const MTBAccessibility None = 0;
		/// <summary>
		/// These reuse the bit values 0x02, 0x04 and 0x06 under this class's own names, so they mix
		/// freely with the raw MTBAccessibility members.
		/// </summary>
		public const MTBAccessibility HardwareControl = MTBAccessibility.Available;
		public const MTBAccessibility LocalControl = MTBAccessibility.Simulated;
		public const MTBAccessibility ReadWrite = MTBAccessibility.ReadWrite;
	}

	public static class MTBComponentAccessibility
	{
		public const MTBAccessibility None = 0;
		public const MTBAccessibility Monitorable = MTBAccessibility.Available;
		public const MTBAccessibility SimulationIndependentControllable = MTBAccessibility.Simulated;
		public const MTBAccessibility Full = MTBAccessibility.ReadWrite;
	}

	public static class MTBElementAccessibility
	{
		public const MTBAccessibility Owned = MTBAccessibility.Available;
		public const MTBAccessibility Controllable = MTBAccessibility.Simulated;
	}

	public static class MTBCtrlLocalAccess
	{
		public const MTBAccessibility None = 0;
		public const MTBAccessibility Write = MTBAccessibility.Available;
		public const MTBAccessibility Exclusive = MTBAccessibility.Simulated;
	}

	public static class MTBDeviceAccessibility
	{
		public const MTBAccessibility NotAccessible = 0;
		/// <summary>
		/// Both bits together make 0x06, the same value as MTBAccessibility.ReadWrite.
		/// </summary>
		public const MTBAccessibility ControllableByHost = MTBAccessibility.Available | MTBAccessibility.Simulated;
	}

	public static class MTBAccess
	{
		public const MTBAccessibility Control = MTBAccessibility.Available | MTBAccessibility.Simulated;
	}

	public static class MTBComponentAccess
	{
		public const MTBAccessibility ReadWrite = MTBAccessibility.Available | MTBAccessibility.Simulated;
	}

	public static class AccessRights
	{
		public const MTBAccessibility readOnly = MTBAccessibility.Available | MTBAccessibility.Simulated;
	}

	public static class ZEISSDEF
	{
		/// <summary>
		/// unchecked is needed because the hex literal is above int.MaxValue. The cast keeps the
		/// bit pattern and gives a negative int, so compare these with int values, not uint.
		/// </summary>
		public const int MTB_E_NOTCONTROLLABLE = unchecked((int)0x80041036);
		public const int MTB_E_LOCKED = unchecked((int)0x80041008);
		public const int MTB_E_WRONGLOCKINGID = unchecked((int)0x80041007);
		/// <summary>
		/// -1 is the same value as System.Threading.Timeout.Infinite, and it is an int like the
		/// timeout parameters of the component interfaces.
		/// </summary>
		public const int MTB_TIMEOUT_INFINITE = -1;
	}

	public static class MTBResourceErrors
	{
		public const string ERR_CONFIGFILE_KEY = "errConfigFile";
		public const string ERR_INITFROMHW_KEY = "errInitFromHW";
		public const MTBExceptionCode ERR_CONFIGFILE = MTBExceptionCode.ErrConfigFile;
		public const MTBExceptionCode ERR_INITFROMHW = MTBExceptionCode.ControlWareMissMatch;
	}
}
