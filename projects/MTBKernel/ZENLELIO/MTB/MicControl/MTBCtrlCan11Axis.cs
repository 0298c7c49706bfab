using System;
using System.Globalization;
using System.Xml;
using ZENLELIO.MTB.Api;
using BelbeNia;
using System.Runtime.CompilerServices;
using System.Threading;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Base for CAN 11 axes. Commands are m_CommandPrefix plus a command letter, and positions
	/// travel as 24-bit two's-complement hex.
	/// </summary>
	public abstract class MTBCtrlCan11Axis :MTBCtrlAxis
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="T:MTBCtrlCan11Axis"/> class.
		/// </summary>
		/// <param name="device"> The device. </param>
		public MTBCtrlCan11Axis(MTBCtrlDevice device)
			: base(device)
		{
			m_IsCan29			= false;

			// Prefix for the position, stop and lock commands. Subclasses may replace it.
			m_CommandPrefix		= "Z";
			// Default only. It is overwritten by the configured StepSize and then by ReadStepSize
			// in InitFromHardware.
			m_StepSize			= 0.05;
		}
	
		#endregion Constructor

		#region Init and Config

		/// <summary>
		/// Init axis with a XML node
		/// </summary>
		/// <param name="node"> Node to read from (node with name 'Device') </param>
		/// <param name="toCompare"> Component to compare with </param>
		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (log.IsDebugEnabled) log.Debug("InitFromXML");

			base.InitFromXML(node, toCompare);

			try
			{
				// read specific values
				string s = node["StepSize"].InnerXml;
				// Invariant culture keeps "0.05" parseable on any locale. A missing StepSize node
				// throws here and is reported as a configuration error.
				m_StepSize = double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

				base.InitSimulationComponent(node, new object[] {m_Device.SimulationDevice});
			}
			catch (Exception e)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, "Can11Axis \"" + Name + "\"");
			}

			// compare with component information from persistent configuration
			if (toCompare != null)
			{
				// toCompare must be an MTBCtrlCan11Axis, otherwise the cast throws outside the
				// try block.
				MTBCtrlCan11Axis other = (MTBCtrlCan11Axis)toCompare;

				if (m_StepSize != other.m_StepSize)
					ConfigurationHasChanged = true;
			}
		}

		/// <summary>
		/// Init device from hardware
		/// </summary>
		/// <returns></returns>
		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware())
				return false;

			// The hardware step size replaces the configured one.
			m_StepSize = ReadStepSize();

			object result;
			// The version query is sent without the axis prefix. An empty reply counts as a
			// configuration change and fails initialisation. The continual speed is read only
			// after a non-empty reply.
			bool succ = SendReadMessage(0, 0, 0, "Tv", out result, 0);

			if (succ)
			{
				if (((string)result).Length == 0)
				{
					ConfigurationHasChanged = true;
					TraceConfigChanged("Version", (string)result, "!=0");
					return false;
				}

				m_ContinualSpeed = ReadContinualSpeed();
			}

			if (!succ)
			{
				// trace
				ConfigurationHasChanged = true;
				TraceConfigChanged("Communication error", "", "");

				return false;
			}

			return true;
		}

		#endregion Init and Config

		#region Position

		/// <summary>
		/// Reads the position.
		/// </summary>
		/// <returns> The position </returns>
		public override int ReadPosition()
		{
			// An unmotorized axis returns the cached position with no bus traffic.
			int v = 0;

			// accessibility
			if (m_Motorization == MTBMotorization.None)
				return m_Position;

			object result;
			if (!SendReadMessage(0, 0, 0, m_CommandPrefix + "p", out result, 0))
				throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);

			// Anything other than exactly six hex digits returns the cached position without
			// error.
			if (((string)result).Length != 6)
				return m_Position;

			// Sign extension from 24 bits: "FFFFFF" = 16777215 - 16777216 = -1, and "800000" =
			// -8388608.
			v = int.Parse((string)result, System.Globalization.NumberStyles.AllowHexSpecifier);

			// correct value
			if (v >= 0x7fffff)
				v -= 0x1000000;

			return v;
		}

		/// <summary>
		/// Excecute the set position command. Position range:
		/// 7FFFFF=+8388607 --> 2000000=+2097152 --> 1FFFFF=+2097151 -->
		///        --> 000000=0 --> FFFFFF=-1 --> E00000=-2097152 --> 800000=-8388608
		/// </summary>
		/// <param name="position"> New position (binary units). </param>
		/// <param name="mode"> Set synchronous or asynchronous (->Arrived event) </param>
		/// <param name="timeout"> Time to wait in milliseconds for return if synchronous (0=no timeout supervision). (Ignored if CmdSetModes = Async) </param>
		/// <returns> True if setting of position was executed properly </returns>
		public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			// accessibility
			if (!base.SetPositionCmd(position, mode, timeout))
				return false;

			// in range
			if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
				return false;

			// position different
			if (IsMonitoring)
			{
				// A request equal to the current position returns false and sends no move.
				if (position == m_Position)
					return false;
			}
			else
			{
				if (position == ReadPosition())
					return false;
			}
			
			// The continual speed is written before every move. If that fails, the target is left
			// untouched.
			if (!SetContinualSpeedCmd(m_ContinualSpeed))
				return false;

			m_TargetPosition = position;
			OnTargetPositionChanged(position);

			// Negative values are encoded as 24-bit two's complement: -1 gives "FFFFFF". 4096
			// gives "1000", padded to "001000", so the message is "ZT001000".
			if (position < 0)
				position = position + 0x1000000;

			string s = position.ToString("X");
			s = s.PadLeft(6, '0');

			string message = m_CommandPrefix + "T" + s;
			if (!SendMessage(0, 0, 0, message))
				return false;

			if (!DoSynchronous(mode, timeout)) // wait for settled?
				return false;

			return true;
		}

		/// <summary>
		/// Position event wasn't forwarded due to unreliable information in the MMI_CAN protocol.
		/// Forward position events now.
		/// </summary>
		/// <param name="position">New microscope position</param>
		public override void OnPositionChanged(int position)
		{
			// Repeated values are ignored. Otherwise measurement position = position - origin
			// before base handling.
			if (position == m_Position)
				return;

			// update the current Measurement Position with the current difference between Origin and Position
			m_DeviceMeasurementPosition = position - m_DeviceMeasurementOrigin;

			base.OnPositionChanged(position);
		}

		#endregion Position

		#region Stop Cmd

		/// <summary>
		/// Stop the device
		/// </summary>
		/// <returns> True if successful </returns>
		public override bool StopCmd()
		{
			// Only fully motorized axes stop. The speed is zeroed even if the send fails.
			if (m_Motorization != MTBMotorization.Motorized) // accessibility
				return false;

			m_Speed = 0;

			if (!SendMessage(0, 0, 0, m_CommandPrefix + "S"))
				return false;

			return true;
		}

		#endregion Stop Cmd

		#region Lock

		/// <summary>
		/// Locks the device for the calling client (One device offers "it's" functions to several clients synchronously.)
		/// </summary>
		/// <param name="clientID"> Identifier for the client. </param>
		/// <returns> True if the client was allowed to get the lock. </returns>
		public override bool Lock(string clientID)
		{
			if (!base.Lock(clientID))
				return false;

			// Offline the lock is purely local: base.Lock succeeded and no "M4,0" is sent.
			if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) != 0) // accessibility
			{
				if (!SendMessage(0, 0, 0, m_CommandPrefix + "M4,0"))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Unlocks the device for the calling client, allowing other clients to use it.
		/// </summary>
		/// <param name="clientID"> Identifier for the client. </param>
		/// <returns> True if the client was allowed to release his lock. </returns>
		public override bool Unlock(string clientID)
		{
			if(!base.Unlock(clientID))
				return false;

			// Offline the unlock is purely local, and no "M4,1" is sent.
			if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) != 0) // accessibility
			{
				if (!SendMessage(0, 0, 0, m_CommandPrefix + "M4,1"))
					return false;
			}

			return true;
		}

		#endregion Lock

		#region Measurement Position

		/// <summary>
		/// Sets the new value for measurement position.
		/// </summary>
		/// <param name="position"> New measurement position. </param>
		protected override bool SetMeasurementPositionCmd(int position)
		{
			// read position
			int pos;
			// Purely local, with no hardware command. The origin is chosen so that pos - origin
			// equals the request: pos 1000 with requested 200 gives origin 800.
			if (!IsMonitoring)
				pos = ReadPosition();
			else
				pos = m_Position;

			// calculate new Origin, position is Origin-relative
			int o = pos - position;

			m_DeviceMeasurementOrigin = o;
			m_DeviceMeasurementPosition = position;
			return true;
		}

		/// <summary>
		/// Reads the measurement position.
		/// </summary>
		/// <returns> The measurement position </returns>
		protected override int ReadMeasurementPosition()
		{
			// not monitoring: read the position from the hardware
			if (!IsMonitoring)
			{
				// read position
				int s = ReadPosition();

				// calculate new PosRel with new position and current Origin
				m_DeviceMeasurementPosition = s - m_DeviceMeasurementOrigin;
			}

			// While monitoring, this value is kept current by OnPositionChanged.
			return m_DeviceMeasurementPosition;
		}


		/// <summary>
		/// Sets the new value for measurement origin.
		/// </summary>
		/// <param name="origin"> New measurement origin. </param>
		protected override bool SetMeasurementOriginCmd(int origin)
		{
			// read position
			int pos;
			// The origin is taken as given and the position is derived from it: pos 1000 with
			// origin 300 gives 700.
			if (!IsMonitoring)
				pos = ReadPosition();
			else 
				pos = m_Position;

			// calculate new PosRel, position is Origin-relative
			int p = pos - origin;

			m_DeviceMeasurementOrigin = origin;
			m_DeviceMeasurementPosition = p;
			return true;
		}


		/// <summary>
		/// Reads the measurement origin.
		/// </summary>
		/// <returns> The measurement origin </returns>
		protected override int ReadMeasurementOrigin()
		{
			return m_DeviceMeasurementOrigin;
		}


		#endregion // Measurement Position
		#region Members

		protected string m_CommandPrefix;

		protected double m_StepSize; // µm

		/// <summary>
		/// Rule: m_DeviceMeasurementPosition == position - m_DeviceMeasurementOrigin. Both values
		/// live only in this object.
		/// </summary>
		protected int m_DeviceMeasurementOrigin;
		protected int m_DeviceMeasurementPosition;

		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		/// <summary>
		/// read the internal step size for conversion
		/// </summary>
		/// <returns>step size</returns>
		protected abstract double ReadStepSize();
	}
}
