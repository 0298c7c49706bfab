namespace ZENLELIO.MTB.MicControl
{
	// CAN29 protocol constants of the WEGA optics and panel (043). The values are those the
	// simulated firmware answers to.
	internal enum MTBCtrlMsgClass
	{
		OBJECTIVE = 0x30,
		ZOOM = 0x31,
		PORTIO = 0x32
	}

	internal enum MTBCtrlCmdNr
	{
		// the observation zoom's command number: MTBCtrlObservationZoomWEGA takes a message only
		// when its command number is both this and the zoom's REO command (160)
		ZOOM = 0xA0,
		ECOXYCHANGER_PDR = 0x02,
		UNISPOT = 0x03
	}

	internal enum MTBCtrlCmdSubnr
	{
		GET = 0x01,
		POSITION = 0x02,
		ASSEMBLY = 0x03,
		NA = 0x04,
		LIMIT = 0x05
	}

	internal enum CanServoMsgIDPos
	{
		NA = 0x01,
		LIMIT = 0x02,
		NAPDR = 0x04,
		OBJECTIVEPDR = 0x08,
		APERTURESTOPPDR = 0x10
	}

	internal enum CanServoError
	{
		PositionNotReached = 0x01
	}

	internal enum MTBCtrlCan29NodeAdress
	{
		CANNODE_BIOS = 0x15
	}

	internal enum MTBCts30ComponentNumbers
	{
		ReflChanger = 0x2A
	}

	/// <summary>
	/// Descriptor entries of a reflector module: the texts from LongName (16) on, Name and the
	/// module type (Magnification) among them; the type-specific entries after them.
	/// </summary>
	internal enum MTBCts30Descriptors
	{
		LongName = 0x10,
		Name = 0x11,
		Magnification = 0x12,
		MagnificationFactor = 0x2D,
		ExcitationStrength = 0x2E
	}
}
