#region Using directives

using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Threading;

using BelbeNia;
using log4net;
using ZENLELIO.MTB.Api;

#endregion Using directives

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Device on an 11-bit CAN bus. Every request goes to the node address with subaddress 0x10 as
	/// an ASCII command string, and replies come back as ASCII text.
	/// </summary>
	public class MTBCtrlCan11Device : MTBCtrlCanPortDevice
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="T:MTBCtrlCan11Device"/> class.
		/// </summary>
		/// <param name="root"> The root. </param>
		public MTBCtrlCan11Device(MTBCtrlRoot root)
			: base(root)
		{
			m_IsCan29 = false;

			// internal command strings
			m_GetApplicationVersionCmdString = "Tv";
		}
		
		#endregion Constructor

		#region Read Status Byte

		/// <summary>
		/// Returns null when the send or read fails. Bytes 5 to 8 are answered as a 16-bit decimal
		/// value and returned as two bytes in BitConverter (machine) order: "258" gives { 0x02,
		/// 0x01 } on little-endian. Any other byte must answer 0..255, or byte.Parse throws.
		/// </summary>
		private byte[] ReadStatusByte(short byteNr)
		{
			string answer;

			if (!CanPort.SendReadCan11Msg((short)CanNodeAddress, (short)0x10, "Sb" + byteNr, out answer, CanProcID))
				return null;

			if (byteNr >= 5 && byteNr <= 8)
				return BitConverter.GetBytes(UInt16.Parse(answer));

			byte content = byte.Parse(answer);
			return new byte[] { content };
		}

		#endregion Read Status Byte

		#region Write Param Table Entry

		/// <summary>
		/// The four messages must stay in this order: select the block, select the entry, send the
		/// value, then the closing "AX3,3". The value is appended directly after "AX", so param
		/// must carry its own leading index and comma. The chain stops at the first failed send,
		/// and messages already sent are not undone.
		/// </summary>
		public void WriteParam(int blockNr, int paramNr, string param)
		{
			bool succ = m_CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN11, (short)m_CanNodeAddress, 0x10, 0, 0, 0, m_CanProcID, "AX0," + blockNr);

			if (succ)
				succ = m_CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN11, (short)m_CanNodeAddress, 0x10, 0, 0, 0, m_CanProcID, "AX1," + paramNr);

			if (succ)
				succ = m_CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN11, (short)m_CanNodeAddress, 0x10, 0, 0, 0, m_CanProcID, "AX" + param);

			if (succ)
				succ = m_CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN11, (short)m_CanNodeAddress, 0x10, 0, 0, 0, m_CanProcID, "AX3,3");

			if (!succ)
				throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);
		}

		#endregion Write Param Table Entry

		#region Read Param Table Entry

		/// <summary>
		/// The port is locked so that block selection, entry selection and the read go out as one
		/// uninterrupted sequence.
		/// </summary>
		public string ReadParam(int blockNr, int paramNr)
		{
			bool succ;
			string param = "";

			// lock port
			if (!m_CanPort.LockPort(m_CanProcID))
				throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);

			succ = m_CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN11, (short)m_CanNodeAddress, 0x10, 0, 0, 0, m_CanProcID, "AX0," + blockNr);

			if (succ)
				succ = m_CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN11, (short)m_CanNodeAddress, 0x10, 0, 0, 0, m_CanProcID, "AX1," + paramNr);

			if (succ)
				succ = m_CanPort.SendReadCan11Msg((short)m_CanNodeAddress, 0x10, "Ax", out param, m_CanProcID);

			// unlock port
			m_CanPort.UnLockPort(m_CanProcID);

			// The port has already been released here, so a failed exchange does not leave it
			// locked.
			if (!succ)
				throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);

			return param;
		}

		#endregion Read Param Table Entry

		#region Init and Config

		/// <summary>
		/// Init device with a XML node
		/// </summary>
		/// <param name="node"> Node to read from (node with name 'Device') </param>
		/// <param name="toCompare"> Component to compare with</param>
		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (log.IsDebugEnabled) log.Debug("InitFromXML");

			base.InitFromXML(node, toCompare);
		}

		#endregion Init and Config

		#region SendRead Conversions

		/// <summary>
		/// Send Message to the device and read the answer.
		/// </summary>
		/// <param name="message"> Message. </param>
		/// <param name="answer"> Out. Answer. </param>
		/// <returns> True, if Send/Read succeeded </returns>
		public override bool SendRead(string message, out string answer)
		{
			// Neither online nor simulated: fails with an empty answer and never touches the port.
			if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
			{
				answer = string.Empty;
				return false;
			}

			return m_CanPort.SendReadCan11(message, out answer, m_CanProcID);
		}

		#endregion SendRead Conversions

		#region Device Service Informations

		/// <summary>
		/// Returns application name string
		/// </summary>
		/// <returns>
		/// Name
		/// or empty if unknown
		/// </returns>
		public override string GetApplicationName()
		{
			// The name is filled only as a side effect of GetApplicationVersion. An empty value
			// means it has not been read yet or the last read failed.
			if (m_ApplicationName.Length > 0)
				return m_ApplicationName;

			if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
				return string.Empty;

			GetApplicationVersion();

			return m_ApplicationName;
		}

		/// <summary>
		/// Returns application version string
		/// </summary>
		/// <returns>
		/// Version
		/// or empty if unknown
		/// </returns>
		public override string GetApplicationVersion()
		{
			string s = "";

			if (m_ApplicationVersionString.Length > 0)
				return m_ApplicationVersionString;

			if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0) 
				return string.Empty;

			CanPort.SendReadCan11Msg((short)CanNodeAddress, (short)0x10, m_GetApplicationVersionCmdString, out s, CanProcID);
			if (!CanPort.SendReadCan11Msg((short)CanNodeAddress, (short)0x10, m_GetApplicationVersionCmdString, out s, CanProcID))
				return "";

			// Reply layout: characters 0-1 are the name and 4-7 the version. A reply shorter than
			// 8 characters throws ArgumentOutOfRangeException. A slice "1_20" becomes "1.20".
			m_ApplicationName = s.Substring(0, 2);
			m_ApplicationVersionString = s.Substring(4, 4);
			
			// version string pattern x_y_z -> x.y.z
			m_ApplicationVersionString = m_ApplicationVersionString.Replace('_', '.');

			return m_ApplicationVersionString;
		}

		/// <summary>
		/// Returns application date string
		/// </summary>
		/// <returns>
		/// Date
		/// or empty if unknown
		/// </returns>
		public override string GetApplicationDate()
		{
			string s = "";

			// Only a successful, non-empty reply is cached. After a failure the next call queries
			// the hardware again.
			if (m_ApplicationDateString.Length > 0)
				return m_ApplicationDateString;

			if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0) 
				return string.Empty;

			if (!CanPort.SendReadCan11Msg((short)CanNodeAddress, (short)0x10, "Ty2", out s, CanProcID))
				return "";

			m_ApplicationDateString = s;

			return m_ApplicationDateString;
		}

		/// <summary>
		/// Returns BIOS name string
		/// </summary>
		/// <returns>
		/// Name
		/// </returns>
		public override string GetBIOSName()
		{
			// Fixed name, with no bus traffic.
			m_BiosName = "BIOS";

			return m_BiosName;
		}

		/// <summary>
		/// Returns BIOS version string
		/// </summary>
		/// <returns>
		/// Version
		/// or empty if unknown
		/// </returns>
		public override string GetBIOSVersion()
		{
			string s = "";

			if (m_BiosVersionString.Length > 0)
				return m_BiosVersionString;

			if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0) 
				return string.Empty;

			if (!CanPort.SendReadCan11Msg((short)CanNodeAddress, (short)0x10, "Tv1", out s, CanProcID))
				return "";

			m_BiosVersionString = s;

			return m_BiosVersionString;
		}

		/// <summary>
		/// Returns BIOS date string
		/// </summary>
		/// <returns>
		/// Date
		/// or empty if unknown
		/// </returns>
		public override string GetBIOSDate()
		{
			string s = "";

			if (m_BiosDateString.Length > 0)
				return m_BiosDateString;

			if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0) 
				return string.Empty;

			if (!CanPort.SendReadCan11Msg((short)CanNodeAddress, (short)0x10, "Ty1", out s, CanProcID))
				return "";

			m_BiosDateString = s;

			return m_BiosDateString;
		}

		/// <summary>
		/// Returns CPU type string
		/// </summary>
		/// <param name="subBus">
		/// Get main or sub bus CPU
		/// </param>
		/// <returns>
		/// CPU string
		/// or empty if unknown
		/// </returns>
		public override string GetCPUType(bool subBus)
		{
			// Not cached: every call queries the hardware.
			string s = "";

			if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
				return string.Empty;

			string message;
			if (subBus)
				message = "Ty30";
			else
				message = "Ty7";

			if (!CanPort.SendReadCan11Msg((short)CanNodeAddress, (short)0x10, message, out s, CanProcID))
				return "";

			return s;
		}

		#endregion Device Service Informations

		#region Monitoring

		/// <summary>
		/// monitor don't allow nesting
		/// prohibit access by aquiring lock on monitor
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public override void DoMonitoring()
		{
			// Polls bytes 0..11 but skips 1, 2, 3, 4, 7, 8 and 10. Only bytes 0, 5, 6, 9 and 11
			// are ever read, and only when requested. Synchronized locks this instance, so
			// callbacks run while other DoMonitoring calls wait.
			for (short iBytes = 0; iBytes < 12; iBytes++)
			{
				switch (iBytes)
				{
					case 1: case 2: case 3: case 4: case 7: case 8: case 10:
						continue;
					default: break;
				}

				if (m_StatusBytes.ByteIsRequested(iBytes))
				{
					byte[] data = ReadStatusByte(iBytes);
					if (data != null)
					{
						m_StatusBytes.SetBytes(iBytes, data);

						DateTime lastMon = DateTime.UtcNow;
						bool waited = false;
						// Bytes 5 and 6 arrive as two bytes, giving 16 bits to check.
						for (short iBits = 0; iBits < data.Length * 8; iBits++)
						{
							bool nowSet, wasSet;
							MTBStatusMonitoringDelegate callback;
							int wait;
							if (m_StatusBytes.IsToMonitor(iBytes, iBits, out nowSet, out wasSet, out callback, out wait))
							{
								// Bits that are clear both now and before are skipped, and their
								// callback is never invoked.
								if (nowSet || wasSet)
								{
									// The delay runs at most once per status byte, before the
									// first qualifying callback, and counts from the read. With a
									// wait of 100 ms and 30 ms already elapsed, it sleeps 70 ms. A
									// negative wait means no delay.
									if (!waited && wait >= 0)
									{
										int delayTime = wait - (int)(DateTime.UtcNow - lastMon).TotalMilliseconds;
										if (delayTime > 0)
											Thread.Sleep(delayTime);

										waited = true;
									}

									// invoke delegates
									callback((int)iBytes, (int)iBits, nowSet, wasSet);
								}
							}
						} // for every status bit
					}
				}
			} // for every byte
		}

		#endregion Monitoring

		#region Members

		/// <summary>
		/// Version command, set to "Tv" in the constructor. It is protected so subclasses can
		/// substitute their own.
		/// </summary>
		protected string m_GetApplicationVersionCmdString;

		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion Members
	}
}
