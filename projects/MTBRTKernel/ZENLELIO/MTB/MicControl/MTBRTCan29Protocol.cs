namespace ZENLELIO.MTB.MicControl
{
	// CAN29 protocol constants of the stand-alone LSM parts on the RT side (051). The values are
	// those the simulated firmware answers to; MotorData is the completion class 9 a write is
	// answered with, as for the relais.
	internal enum CAN29_Commands
	{
		CMD_CLASS_Motor = 0x10,
		CMD_CLASS_MotorData = 0x09,
		CMD_CLASS_StatusGroup = 0x06,
		CMD_TYPE_Settings_Get = 0x18,
		CMD_TYPE_Settings_Write = 0x19,
		CMD_SUB_MOTOR_Set_Position = 0x01,
		CMD_SUB_MOTOR_Status = 0x02,
		CMD_SUB_MOTOR_Set_Monitoring = 0x04,
		CMD_SUB_MOTOR_Initialize = 0x05,
		CMD_SUB_STATUS_Event = 0x01
	}

	[System.Flags]
	internal enum CANSRV_DATA_TYPES
	{
		CANSRV_CAN29_CMD_REQ = 0x00,
		CANSRV_CAN29_CMD = 0x10
	}

	internal enum TTelnevelCan29Command : ushort
	{
		CAN29_CMD_GET_DAC = 0x18,
		CAN29_CMD_SET_DAC = 0x19
	}

	internal enum MTBCanBaseElementID
	{
		cmdMaintainer = 0x30
	}

	internal static class CAN29DescriptorNumbers
	{
		public const ushort DESC_LSM_WaitAfterInitializeTimeout = 0x20;
	}

	internal enum CAN29DefaultTimeouts
	{
		TimeoutIndexMonitoring = 2000
	}
}
