// MTB API system
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Globalization;

// MTB API packages

using ZENLELIO.MTB.Api;

// MTB CAN 29 API packages

using ZENLELIO.MTB.MicControl;


namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// This class represents a MARZHAUSER Tango stage xy axis
	/// represents a continual axis with xy-functions
	/// </summary>
	public class MTBCtrlStageAxisTango : MTBCtrlCan29StageAxis
	{
		#region constructor

		/// <summary>
		/// MTB control constructor
		/// </summary>
		/// <param name="device">device belonging to the control</param>
		public MTBCtrlStageAxisTango(MTBCtrlDevice device) : base(device)
		{
			m_HasOnOff=false;
			m_OnOff=MTBOnOff.On;
			m_CalibrationModes=MTBCalibrationModes.eValue | MTBCalibrationModes.eWorkObject | MTBCalibrationModes.eLimit;
			m_CalibrationMode=MTBCalibrationModes.NoCalibration;
			m_HasLoadWork=false;	
			m_LoadWorkType=MTBLoadWorkPosition.eBothWork;
			m_HasSWLimit=MTBLimits.Lower|MTBLimits.Upper;
			m_UpperSWLimit=0;
			m_LowerSWLimit=0;
			m_IsOnSWLimit=MTBLimits.None;	
			m_IsUpperSWLimitEnabled=true;
			m_IsLowerSWLimitEnabled=true;
			m_MeasurementOrigin=0;
			m_CoordinateDirection=MTBDirection.Positive;

			// The simulated direction factor is left positive, so the simulation is not inverted.
			m_InvertDirectionSimulated=1;
			m_HasContinualAcceleration=true;				
		}

		#endregion
    
		#region imported functionality

		/// <summary>
		/// return tango position modus (absolute/relative)
		/// </summary>
		/// <param name="mode">command mode</param>
		/// <returns>tango mode</returns>
		protected override byte GetPositionMoveMode(MTBCmdSetModes mode)
		{
			byte modeMicro=(byte)0;
			
			// Absolute takes priority over continual, and continual over relative. Mode 0 is
			// returned when none of them is set.
			if ((mode&MTBCmdSetModes.Default) == MTBCmdSetModes.Default)
				modeMicro=(byte)1;
			else if ((mode&MTBCmdSetModes.eContinual) == MTBCmdSetModes.eContinual)
				modeMicro=(byte)2;
			else if ((mode&MTBCmdSetModes.Relative) == MTBCmdSetModes.Relative)
				modeMicro=(byte)3;
			// Fast and overwrite are bit flags ORed onto the base mode. For example, relative with
			// fast gives 3|4 = 7.
			if ((mode&MTBCmdSetModes.fast) == MTBCmdSetModes.fast)
				modeMicro|=(byte)4;
			if ((mode&MTBCmdSetModes.eCmdOverwrite) == MTBCmdSetModes.eCmdOverwrite)
				modeMicro|=(byte)8;

			return modeMicro;
		}

		#endregion 
	}

	/// <summary>
	/// This class represents a MARZHAUSER Tango stage device
	/// </summary>
	public class MTBCtrlDeviceTango : MTBCtrlCan29StageDevice
	{
		#region public methods

		/// <summary>
		/// MTB control constructor
		/// </summary>
		/// <param name="root">control root</param>
		public MTBCtrlDeviceTango(MTBCtrlRoot root) : base(root)
		{
		}

		#endregion
	}

	/// <summary>
	/// This class represents a MARZHAUSER SCD5 
	/// represents a serial port
	/// </summary>
	public class MTBCtrlDeviceSCD5 : MTBCtrlCanPortDevice
	{
		#region public methods

		/// <summary>
		/// MTB control constructor
		/// </summary>
		/// <param name="root">control root</param>
		public MTBCtrlDeviceSCD5(MTBCtrlRoot root) : base(root)
		{
			m_IsCan29 = false;
			m_ApplicationNameDefine = "SCD5"; 
			m_ApplicationName = "SCD5";
		}

		/// <summary>
		/// Connect to Device
		/// </summary>
		/// <returns>true for success</returns>
		public override bool Connect()
		{
			// Line feed (10) ends an answer and the line filter groups the input by line. These
			// must be set before base.Connect opens the port, or the replies are not split.
			m_CanPort.TerminationChar = (sbyte)10;
			m_CanPort.FormatFilter = BelbeNia.CZCom_FormatFilter.CZCom_FormatFilter_String;
			return base.Connect();
		}

		/// <summary>
		/// returns the name of the application
		/// </summary>
		/// <returns>name of the application</returns>
		public override string GetApplicationName()
		{
			return m_ApplicationName;
		}

		/// <summary>
		/// returns the version of the application
		/// </summary>
		/// <returns>version of the application</returns>
		public override string GetApplicationVersion()
		{
			// The version is cached after the first successful read. An empty result is not
			// cached, so the device is queried again on the next call.
			if (m_ApplicationVersionString.Length > 0)
				return m_ApplicationVersionString;

			// Without the eNodimControl access flag nothing is sent and an empty string is
			// returned. SendRead and Send apply the same rule.
			if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == 0)
				return string.Empty;

			string versionString;
			if (!SendRead("SV",out versionString))
				return string.Empty;

			m_ApplicationVersionString = versionString;
			return m_ApplicationVersionString;
		}

		/// <summary>
		/// Send a command with answer
		/// </summary>
		/// <param name="message">command string</param>
		/// <param name="answer">answer string</param>
		/// <returns>true for success</returns>
		public override bool SendRead(string message,out string answer)
		{
			answer=String.Empty;
			if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == 0)
				return false;

			string value;
			// The terminating carriage return is appended here, so callers pass bare commands such
			// as "SV" or "X".
			if (!m_CanPort.SendReadString(message+"\r", out value,m_CanProcID,0))  // timeout is defined by the driver load
				return false;
			// Strips the line ending so that the regex and version string see only the payload.
			answer=value.TrimEnd(new char[]{'\r','\n'});
			return true;
		}

		/// <summary>
		/// Send without answer
		/// </summary>
		/// <param name="message">command string</param>
		/// <returns>true if success</returns>
		public override bool Send(string message)
		{
			if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == 0)
				return false;
			return m_CanPort.Send(message+"\r",m_CanProcID);
		}
		#endregion
	}

	/// <summary>
	/// This class represents a MARZHAUSER SCD5 stage xy axis
	/// represents a continual axis with xy-functions
	/// </summary>
	public class MTBCtrlStageAxisSCD5 : MTBCtrlStageAxis
	{
		#region member

		/// <summary>
		/// pattern of a position answer: value and unit
		/// </summary>
		public static Regex m_PositionRegex = new Regex(@"(?<Value>(\+|-)?[0-9][0-9]*(\.[0-9]*)?)\s{1,}(?<Unit>\S*)",
			RegexOptions.CultureInvariant | RegexOptions.Compiled | 
			RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | 
			RegexOptions.Multiline | RegexOptions.ExplicitCapture);

		#endregion

		#region constructor

		/// <summary>
		/// MTB control constructor
		/// </summary>
		/// <param name="device">device belonging to the control</param>
		/// <param name="axisNum">axis number</param>
		public MTBCtrlStageAxisSCD5(MTBCtrlDevice device, int axisNum) : base(device)
		{
			m_IsCan29 = false;
			m_CanID = axisNum;
            m_CalibrationModes = MTBCalibrationModes.eValue;
            m_CalibrationMode = MTBCalibrationModes.NoCalibration;
			m_HasInvertDirection = true;
		}

		#endregion
    
		#region public methods

		/// <summary>
		/// Reset control to zero state, but stay connected
		/// </summary>
		/// <returns>true for success</returns>
		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware())
				return false;

			//initialize invert direction
			if(!m_Device.Send(string.Format("M{0}{1}",m_CanID == 1 ? 'X' : 'Y' ,m_InvertDirectionWanted ? '-' : '+')))
			{
				// Marks the configuration as changed so that the failed direction setting is not
				// taken as applied.
				ConfigurationHasChanged=true;
				TraceConfigChanged("Communication error","","");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Read the position 
		/// </summary>
		/// <returns>value in nm</returns>
		public override int ReadPosition()
		{
			string unit;
			float multi;

			string val;

			if (!m_Device.SendRead(m_CanID == 1 ? "X" : "Y",out val))
				throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication")
					,unchecked((MTBExceptionCode)eMTBKernelCanError.errCanCmunication));

			// Only the first number followed by whitespace and a unit is used. The Multiline
			// option lets the match start on any line of a multi-line answer.
			Match match = m_PositionRegex.Match(val);
			// An answer the pattern cannot match returns -1 rather than throwing. The caller
			// cannot tell -1 apart from a real position of -1 nm.
			if (!match.Groups["Value"].Success)
				return -1;
			
			multi = 1;
			unit = match.Groups["Unit"].Value;
			if (unit == "\"")
				multi = 25.4f;
			
			// Scales the parsed value to nanometres. With no unit or any unit other than an inch
			// mark the value is taken as micrometres, so "12.5 um" gives 12.5*1*1000 = 12500 nm.
			// An inch mark multiplies by 25.4 first, so "0.1 \"" gives 0.1*25.4*1000 = 2540 nm.
			// The cast to int truncates toward zero and overflows past about 2147 mm.
			return (int)(double.Parse(match.Groups["Value"].Value,CultureInfo.InvariantCulture) * multi * 1000) ; 
		}

		/// <summary>
		/// Calibration for the different CAN devices
		/// </summary>
		/// <param name="calMode">calibration mode</param>
		/// <param name="mode">control command mode</param>
		/// <param name="timeout">for blocking command, value in ms with-1 for indefinite wait, 0 for unblocking command </param>
		/// <returns>true for success</returns>
		protected override bool CalibrateCmd(MTBCalibrationModes calMode, MTBCmdSetModes mode, int timeout)
		{
			if (calMode == MTBCalibrationModes.eValue)
			{
				m_Device.UpdateComponentIsBusy(m_ID,BusyState.Busy);
				// Sets the current position as zero on this axis only. The busy state is set
				// before sending and is cleared again if the send fails.
				if (!m_Device.Send(m_CanID == 1 ? "MX0" : "MY0"))
				{
					m_Device.UpdateComponentIsBusy(m_ID,BusyState.NotBusy);
					return false;
				}
				// Gives the controller time to apply the zero before the calibration change is
				// reported and positions are read against it.
				Thread.Sleep(200);
				OnCalibrationChanged(MTBCalibrationModes.eValue);
				m_CalibrationMode=MTBCalibrationModes.eValue;
				m_Device.UpdateComponentIsBusy(m_ID,BusyState.NotBusy);
			}
			else
				return false;	// calibration type not supported

			return true;
		}

		/// <summary>
		/// Regular calling for monitoring the current position
		/// </summary>
		public override void DoPositionChangedMonitoring()
		{
			try
			{
				// All errors, including a communication exception from ReadPosition, are swallowed
				// so that monitoring keeps running. The -1 from an unparsable answer is still
				// passed to UpdatePosition.
				int posMeasured=ReadPosition();
				UpdatePosition(posMeasured);
			}
			catch (Exception)
			{
			}
		}

		#endregion 
	}

	/// <summary>
	/// This class represents a MARZHAUSER Tango stage
	/// </summary>
	public class MTBCtrlStageTango : MTBCtrlCan29Stage
	{
		#region constructor

		/// <summary>
		/// MTB control constructor
		/// </summary>
		/// <param name="device">device belonging to the control</param>
		public MTBCtrlStageTango(MTBCtrlDevice device) : base(device)
		{
		}

		#endregion
	}

	/// <summary>
	/// This class represents a MARZHAUSER SCD5 stage
	/// </summary>
	public class MTBCtrlStageSCD5 : MTBCtrlStage
	{
		#region constructor

		/// <summary>
		/// MTB control constructor
		/// </summary>
		/// <param name="device">device belonging to the control</param>
		public MTBCtrlStageSCD5(MTBCtrlDevice device) : base(device)
		{
			m_IsCan29 = false;
		}

		#endregion

		#region public methods

		/// <summary>
		/// Reset control to zero state, but stay connected
		/// </summary>
		/// <returns>true for success</returns>
		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware())
				return false;

			// These run in order and stop at the first failure: unit setting, then resolution,
			// then start. A later command is never sent after an earlier one has failed.
			bool bSend = m_Device.Send("MM+");	//mm
			
			if (bSend)												//resolution
				bSend = m_Device.Send("MN3");

			if (bSend)												//start
				bSend = m_Device.Send("M0+");

			if (!bSend)
			{
				ConfigurationHasChanged=true;
				TraceConfigChanged("Communication error","","");
				return false;
			}

			return true;
		}

		#endregion
	}


 
}
