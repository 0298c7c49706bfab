namespace ZENLELIO.MTB.MicControl
{
	// CAN29 constants of the main shutter of the coupling module (053). The values are those the
	// simulated firmware answers to.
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
		SetPosition = 0x20
	}

	internal enum CanFlags
	{
		Acknowledged = 0x01
	}
}
