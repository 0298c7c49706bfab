namespace ZENLELIO.MTB.MicControl
{
	// CAN29 protocol constants of the LED light sources (values given in the comments of their users).

	// the answer classes 9 and 7 and the command number 178 of the LED lamp (MTBCtrlFluorescenceLED:
	// its comments and cCanCmdNrPortParam)
	public enum ECmdClass : short { Activator = 9, SpecialPeripherie = 7 }

	public enum ECmdNr : short { PortParam = 178 }

	public enum ECmdActivator : short
	{
		Posi = 0x01, Ref = 0x04, StepBw = 0x10, PosiLock = 0x21, RefLock = 0x24,
		PosiError = 0x81, RefError = 0x84, StepBwError = 0x90
	}

	public enum ECmdSpecialPeripherie : short { Info = 0x00, Posi = 0x01, Temp = 0x02 }

	public enum ECmdSpecialSubClass : short
	{
		LampFLED05MireSpeed = 0x03, LampFLED05MireRef = 0x04, LampFLED05MireTempStatus = 0x05,
		LampFLED05MireTriggerChannel = 0x06, LampFLED05MireLockSpeedWr = 0x23, DevStatus = 0x41
	}

	public enum EParam : byte { Disable = 0, Enable = 1 }

	public enum EDevAddr : byte { Broadcast = 0xFF }

	public enum ECommand : short { OK = 0 }

	public enum EDeviceInformation : byte { DeviceName = 0x01, Wavelength = 0x02 }

	public enum EMonitorCmdWord { CmdStreaming = 0x01 }

	public enum CAN29DeviceID : short { FLLOADDRIVER = 0x2A, SRVMCU_XNODE = 0x7F }

	// Monitoring: the generic multiple-answer class 21 (004 SendReadMultipleCan29Msg sends no other);
	// LED_Light: the command number 178 of the LED controller and lamp (CMD_FLUORESCENCELED)
	public enum CAN29CmdClass : short { General = 0x18, Monitoring = 21 }

	public enum CAN29CmdGroup : short { LED_Light = 178 }

	public enum CAN29SubCmdGroup : short { Get = 0x01, Start = 0x02, Stop = 0x03 }
}
