namespace ZENLELIO.MTB.MicControl
{
	/// <summary>Kernel error codes of CAN/serial communication.</summary>
	internal enum eMTBKernelCanError : uint
	{
		errCanCmunication = 0x80041011
	}
}
