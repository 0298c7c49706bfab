namespace ZENLELIO.MTB.MicControl
{
	// CAN29 protocol constants of the REO devices (038, 043); the command classes are in the
	// Api's CmdClass. The values are those the simulated firmware answers to.
	internal enum CanAddress
	{
		Host = 0x10
	}

	internal enum CmdSubNr
	{
		Set = 0x01,
		GetState = 0x02,
		GetMultiple = 0x03
	}

	internal enum Activation
	{
		NodeStates = 0x01
	}

	internal enum MonitoringConfig
	{
		Configuration = 0x01
	}
}
