using System;
using System.Threading;
using System.Globalization;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Summary description for MTBCtrlDeviceTIRF.
	/// </summary>
	public class MTBCtrlDeviceTIRF : MTBCtrlCanPortDevice
	{
		private const char SOH = (char) 0x01;
		private const char STX = (char) 0x02;
		private const char ETX = (char) 0x03;
		private const char ENQ = (char) 0x05;
		private const char ACK = (char) 0x06;
		private const char BEL = (char) 0x07;

		#region construction/destruction
		/// <summary>
		/// Constructor
		/// </summary>
		public MTBCtrlDeviceTIRF (MTBCtrlRoot root) : base(root)
		{
			// TIRF is not CAN 2.9
			base.m_IsCan29 = false;
			// special application name
			m_ApplicationNameDefine = "TIRF";
								
		}

		#endregion construction/destruction
		#region own methods

		/// <summary>
		/// Synchronized serializes whole request/reply exchanges, so replies from concurrent
		/// callers, including pool threads from SendTIRF, cannot interleave.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public bool SendReadTIRF(string send, out string answer)
		{
			answer = "";
			
			// use the canport interface to send data
			string answerFull;
			// The request is framed as SOH + text + ETX; the 10000 argument bounds the wait for
			// the reply, and on failure answer stays empty.
			if(!m_CanPort.SendReadString(SOH + send + ETX, out answerFull, m_CanProcID, 10000))
				return false;

			// check the answer type char, '?' marks an error
			char lastChar = answerFull[1];
			
			// remove the leading chars and ETX
			answerFull = answerFull.Substring(2, answerFull.Length - 3);

			// Reply layout is [lead char][type char][payload][ETX]; the two leading chars and the
			// trailing ETX are stripped, so "x?C" + ETX yields payload "C".
			if(lastChar == '?')
			{
				string errorString = string.Empty;
				// Any code other than 'C' or 'P' leaves errorString empty, so the message is
				// formatted with a blank reason.
				switch(answerFull[0])
				{
					case 'C': // Unknown command
						errorString = "Unknown command";
						break;
					case 'P': // Parameter out of range
						errorString = "Parameter out of range";
						break;
				}

				string strError = string.Format
					(MTBResource.Instance.GetResString("errCommand"), errorString);
				OnMTBError(MTBExceptionCode.MTBCtrlCommandError, strError);
				return false;
			}
			answer = answerFull;
			return true;

		}


		// just sending data without waiting for response
		public bool SendTIRF(string send)
		{
			// fire and forget
			return ThreadPool.QueueUserWorkItem(new WaitCallback(SendTIRFAsync), send);
		}

		/// <summary>
		/// Runs on a pool thread; the result is discarded, so device errors surface only through
		/// OnMTBError.
		/// </summary>
		private void SendTIRFAsync(Object send)
		{
			string answer;
			SendReadTIRF((string) send, out answer);
		}
		#endregion own methods
		#region base classes (MTBCtrlDevice, MTBCtrlCanPortDevice)

		// overload base methodes
		public override bool Connect()
		{
			// Must match the ETX that ends each reply, or the port would not know where a reply
			// stops.
			base.m_CanPort.TerminationChar = 3; //ETX
			m_CanPort.FormatFilter = CZCom_FormatFilter.CZCom_FormatFilter_String;
			// connect the port
			return base.Connect();
		}
			
		public override string GetApplicationName()
		{
			m_ApplicationName = "TIRF";
			return m_ApplicationName;
		}

		public override string GetApplicationVersion()
		{
			// return saved string
			if (m_ApplicationVersionString.Length > 0)
				return m_ApplicationVersionString;

			// check access
			if((m_Accessibility & MTBAccessibility.ReadWrite) == 0)
				return string.Empty;

			// read the hexvalue and convert it to int
			string answer;
			if(!SendReadTIRF("V", out answer))
				return string.Empty;
			try
			{
				// The firmware reports its version in hex, so "1A" becomes "26"; a parse failure
				// leaves the cache empty and the next call asks the device again.
				int result = Int32.Parse(answer, NumberStyles.AllowHexSpecifier);
				m_ApplicationVersionString = result.ToString();
			}
			catch	// if failed return empty string
			{
				m_ApplicationVersionString = string.Empty;
			}
			return m_ApplicationVersionString;

		}

		public override bool Send(string message)
		{
			if((m_Accessibility & MTBAccessibility.ReadWrite) == 0)
				return false;

			return SendTIRF(message);
		}
		
		public override bool SendRead(string message, out string answer)
		{
			// check access
			if((m_Accessibility & MTBAccessibility.ReadWrite) == 0)
			{
				answer = string.Empty;
				return false;  // operation failed
			}

			return SendReadTIRF(message, out answer);
		}

		#endregion base classes (MTBCtrlDevice, MTBCtrlCanPortDevice)
	}
}
