namespace ZENLELIO.MTB.MicControl
{
	// CAN29 constants of the main shutter of the coupling module (053). SetPosition is the
	// module's position command 0x52 that the laser shutter sends and ReadPosition reads; the
	// address, group and flag values are chosen here (the first commit shows none).
	internal enum CanAddress
	{
		General = 0x10
	}

	internal enum CanGroup
	{
		MainShutter = 0x19
	}

	internal enum CanCommand
	{
		SetPosition = 0x52
	}

	internal enum CanFlags
	{
		Acknowledged = 0x01
	}
}
