/*
 * Defines the error codes of the API and the exception that carries one. Every code except NoError
 * is an unchecked cast of a 0x8004xxxx literal, so the HRESULT failure bit is set and the int is
 * negative. The exception stores the code both in m_ErrorCode and in Exception.HResult, and
 * appends optional arguments to the message. It writes the code into serialization data under
 * "ErrorCode", so the code survives serialization.
 */
using System;
using System.Runtime.Serialization;

namespace ZENLELIO.MTB.Api
{
	/// <summary>
	/// The values are not in numeric order, and several error names share no common scheme; compare
	/// them by value, not by position.
	/// </summary>
	public enum MTBExceptionCode
	{
		MTB_E_INVALIDCLIENTID = unchecked((int)0x80041002),
		CanCommunication = unchecked((int)0x80041011),
		ErrConfigFile = unchecked((int)0x80041003),
		WrongLockingID = unchecked((int)0x80041007),
		Locked = unchecked((int)0x80041008),
		AlreadyLocked = unchecked((int)0x80041009),
		DRVScaleMissing = unchecked((int)0x8004100E),
		ControlWareMissMatch = unchecked((int)0x80041020),
		NotControllable = unchecked((int)0x80041036),
		eComponentNotActive = unchecked((int)0x80041040),
		ClientNotAvailable = unchecked((int)0x80041041),
		ERR_COMMAND_FAILED = unchecked((int)0x80041042),
		CannotExecute = unchecked((int)0x80041043),
		ElementChange = unchecked((int)0x80041044),
		FinishInitError = unchecked((int)0x80041045),
		DescriptorWriteSession = unchecked((int)0x80041046),
		DescriptorDataType = unchecked((int)0x80041047),
		MonitoringFinish = unchecked((int)0x80041048),
		MTB_E_CONFIGINVALID = unchecked((int)0x80041049),
		ErrRangeChange = unchecked((int)0x8004104A),
		DataNotFound = unchecked((int)0x8004104B),
		MTBMic_ObjectiveCorrControllerRange = unchecked((int)0x8004104C),
		InternalError = unchecked((int)0x8004104D),
		XMLParse = unchecked((int)0x8004104E),
		MTBCtrlCommandError = unchecked((int)0x8004104F),
		CAN_MES_NOT_FOUND = unchecked((int)0x80041050),
		Can29Error = unchecked((int)0x80041051),
		ClientWrongMessageData = unchecked((int)0x80041052),
		CommunicationError = unchecked((int)0x80041053),
		DeviceIncorrectStatus = unchecked((int)0x80041054),
		DeviceInvalid = unchecked((int)0x80041055),
		ErrRtTemperatureCriticallyHot = unchecked((int)0x80041056),
		ErrorDeviceSpecific = unchecked((int)0x80041057),
		ExtApp = unchecked((int)0x80041058),
		FocusStabilizerCameraError = unchecked((int)0x80041059),
		FocusStabilizerCommandFailed = unchecked((int)0x8004105A),
		FocusStabilizerFocusLocked = unchecked((int)0x8004105B),
		FocusStabilizerFocusLockingError = unchecked((int)0x8004105C),
		FocusStabilizerFocusOnLimit = unchecked((int)0x8004105D),
		FocusStabilizerInitError = unchecked((int)0x8004105E),
		FocusStabilizerMaximumOffsetDifference = unchecked((int)0x8004105F),
		MTBApiError = unchecked((int)0x80041060),
		MTBDriverError = unchecked((int)0x80041061),
		MTBErrTimeout = unchecked((int)0x80041062),
		MTBUndefinedError = unchecked((int)0x80041063),
		MTB_E_MODULE_IO = unchecked((int)0x80041064),
		NoAccess = unchecked((int)0x80041065),
		NoError = 0,
		NotImplemented = unchecked((int)0x80041066),
		NotSupported = unchecked((int)0x80041067),
		PositioningCommandAborted = unchecked((int)0x80041068),
		ProgrammAborted = unchecked((int)0x80041069),
		ProgrammIllegalCmd = unchecked((int)0x8004106A),
		RemoteCommandNoCommandsAllowed = unchecked((int)0x8004106B),
		XmlLoadError = unchecked((int)0x80041005)
	}

	[Serializable]
	public class MTBException : Exception
	{
		/// <summary>
		/// Aliases mapped onto the enum. Several share one value: E_XMLFILE_FORMAT,
		/// MTB_CONFIGURATION_ERROR and MTB_E_DEVCFGFILE_LOADERROR are all ErrConfigFile, so a
		/// switch on the enum cannot tell them apart.
		/// </summary>
		public const MTBExceptionCode E_XMLFILE = MTBExceptionCode.DRVScaleMissing;
		public const MTBExceptionCode E_XMLFILE_FORMAT = MTBExceptionCode.ErrConfigFile;
		public const MTBExceptionCode E_MTB_EXECUTION_REJECTED = MTBExceptionCode.NotControllable;
		public const MTBExceptionCode E_NOTLOCKED = MTBExceptionCode.Locked;
		public const MTBExceptionCode E_WRONGLOCKINGID = MTBExceptionCode.WrongLockingID;
		public const MTBExceptionCode MTB_CONFIGURATION_ERROR = MTBExceptionCode.ErrConfigFile;
		/// <summary>
		/// 0x8004100D has no named enum member, so ToString on it yields the number instead of a
		/// name.
		/// </summary>
		public const MTBExceptionCode MTB_E_DEVCFGFILE_ELEM_MISSING = unchecked((MTBExceptionCode)0x8004100D);
		public const MTBExceptionCode MTB_E_DEVCFGFILE_LOADERROR = MTBExceptionCode.ErrConfigFile;
		public const MTBExceptionCode MTB_E_DEVINIT_FAIL = MTBExceptionCode.ControlWareMissMatch;
		public const MTBExceptionCode MTB_E_INVALID_OPERATION = MTBExceptionCode.NotControllable;
		public const MTBExceptionCode MTB_E_NOT_SUCCESS = MTBExceptionCode.Locked;
		public const MTBExceptionCode MTB_E_WRONG_CLIENT_ID = MTBExceptionCode.WrongLockingID;

		/// <summary>
		/// Kept as an int beside HResult so that GetObjectData can store it explicitly.
		/// </summary>
		private readonly int m_ErrorCode;

		/// <summary>
		/// Without an explicit code, the exception reports InternalError.
		/// </summary>
		public MTBException(string message)
			: this(message, MTBExceptionCode.InternalError)
		{
		}

		public MTBException(string message, MTBExceptionCode code, params object[] args)
			: this(message, code, (Exception)null, args)
		{
		}

		/// <summary>
		/// Example: message "Move failed" with args {3, "Z"} gives "Move failed (3, Z)". Null or
		/// empty args leave the message unchanged. Setting HResult lets code that only sees
		/// Exception still read the code.
		/// </summary>
		public MTBException(string message, MTBExceptionCode code, Exception inner, params object[] args)
			: base(args == null || args.Length == 0 ? message : message + " (" + string.Join(", ", args) + ")", inner)
		{
			m_ErrorCode = (int)code;
			HResult = m_ErrorCode;
		}

		/// <summary>
		/// Reads the code back from the "ErrorCode" entry written by GetObjectData; the base
		/// constructor restores HResult.
		/// </summary>
		protected MTBException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			m_ErrorCode = info.GetInt32("ErrorCode");
		}

		public int ErrorCode
		{
			get { return m_ErrorCode; }
		}

		/// <summary>
		/// The key added here must match the one the serialization constructor reads.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ErrorCode", m_ErrorCode);
		}
	}
}
