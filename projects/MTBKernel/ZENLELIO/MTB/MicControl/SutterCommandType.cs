namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Command and status bytes of the Lambda DG serial protocol (039); a trigger mode is
	/// stopped with its byte + 1. The values are those the simulated firmware answers to.
	/// </summary>
	internal enum CommandType : byte
	{
		noCommand = 0x00,
		triggerBufferModeActive = 0xE0,
		stopTriggerBufferMode = 0xE1,
		instantTriggerModeActive = 0xE2,
		dynamicTriggerModeActive = 0xE4,
		positionTriggerModeActive = 0xE6,
		enableStatusLine = 0xF0,
		failureDetected = 0xFF
	}
}
