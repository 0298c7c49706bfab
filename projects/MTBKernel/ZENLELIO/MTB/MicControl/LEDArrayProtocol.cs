namespace ZENLELIO.MTB.MicControl
{
	/// <summary>Addresses of the port reservation message (source address, command class).</summary>
	internal enum CAN29ProtocolParam
	{
		FunctionModulePrioLevel = 16,
		ReservatePortModule = 27
	}

	/// <summary>Function codes of the service/function module (command number).</summary>
	internal enum CAN29ProtocolFunctCodes
	{
		OccupyPortFunct = 2
	}

	/// <summary>Access types (sub number): occupy or release.</summary>
	internal enum CAN29ProtocolAccessTypes
	{
		Write = 1,
		Delete = 2
	}

	/// <summary>Bits of the 64-bit LED array status.</summary>
	internal enum LEDArrayStatusFlags : ulong
	{
		Locked = 0x01
	}
}
