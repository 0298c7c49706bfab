/*
 * Drives the device's pulse generators through CAN29 messages. Each public interface method first
 * checks the component's accessibility flags and then ignores any port number outside the
 * supported range. Only after both checks does it call a private command method. The command
 * methods send their message with command 160: writing a definition, starting and stopping use
 * class 25, while reading uses class 24 and waits for the reply.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlPulseGeneratorPollux : MTBCtrlCan29Component, IMTBPulseGenerator
    {
		public MTBCtrlPulseGeneratorPollux(MTBCtrlDevice device)
			: base(device)
		{
		}

		private void SetPulseGeneratorDefinitionCmd(byte portNumber, uint pulseInterval, uint pulseDuration, ushort pulseCount)
		{
            // The port, interval, duration and count go into a single payload, in the order given,
            // under subcommand 97.
            byte[] data = MTBTool.ConvertCan29Data(portNumber, pulseInterval, pulseDuration, pulseCount);
            SendMessage((short)25, (short)160,
                (short)97, data);
        }

		private void ReadPulseGeneratorDefinition(byte portNumber, out uint pulseInterval, out uint pulseDuration, out ushort pulseCount)
		{
			object loadedValues = null;
			if (SendReadMessage((short)24, (short)160,
				(short)97, new byte[] { portNumber }, out loadedValues))
			{
				// The reply is read at byte offsets 1, 5 and 9, so byte 0 is skipped. If the read
				// fails, all three outputs are set to zero instead.
				pulseInterval = MTBTool.ConvertCan29ULong((byte[])loadedValues, 1);
				pulseDuration = MTBTool.ConvertCan29ULong((byte[])loadedValues, 5);
				pulseCount = MTBTool.ConvertCan29UShort((byte[])loadedValues, 9);
			}
			else
			{
				pulseInterval = 0;
				pulseDuration = 0;
				pulseCount = 0;
			}
        }

		private void StartPulseGeneratorCmd(byte portNumber)
		{
			byte[] data = new byte[1];
			data[0] = portNumber;
            // Start uses subcommand 98 and stop uses 99, each with a one-byte payload that holds
            // only the port number.
            SendMessage((short)25, (short)160,
				(short)98, data);
        }

        private void StopPulseGeneratorCmd(byte portNumber)
		{
			byte[] data = new byte[1];
            data[0] = portNumber;
            SendMessage((short)25, (short)160,
				(short)99, data);
		}

		#region IMTBPulseGenerator Members

		/// <summary>
		/// This is fixed at 3, so the valid ports are 0, 1 and 2. Every bounds check below compares
		/// against this value.
		/// </summary>
		public short NumberOfPulseGenerators
		{
			get
			{
				return 3;
			}
		}

		public void SetPulseGeneratorDefinition(byte portNumber, uint pulseInterval, uint pulseDuration, ushort pulseCount)
		{
			// This throws only when none of the Available, Simulated or ReadWrite bits is set; any
			// one of them lets the call through.
			if (((int)m_Accessibility & (int)((MTBAccessibility.Available|MTBAccessibility.Simulated) | MTBAccessibility.ReadWrite)) == 0)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			}

			// A port of 3 or higher returns quietly, with no exception and no message sent.
			if (portNumber >= NumberOfPulseGenerators)
			{
				return;
			}
			SetPulseGeneratorDefinitionCmd(portNumber, pulseInterval, pulseDuration, pulseCount);
		}

		public void GetPulseGeneratorDefinition(byte portNumber, out uint pulseInterval, out uint pulseDuration, out ushort pulseCount)
		{
			// The outputs are zeroed first, so an out-of-range port returns zeros.
			pulseInterval = 0;
			pulseDuration = 0;
			pulseCount = 0;

			if (((int)m_Accessibility & (int)((MTBAccessibility.Available|MTBAccessibility.Simulated) | MTBAccessibility.ReadWrite)) == 0)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			}

			if (portNumber >= NumberOfPulseGenerators)
			{
				return;
			}
			ReadPulseGeneratorDefinition(portNumber, out pulseInterval, out pulseDuration, out pulseCount);
		}

		public void StartPulseGenerator(byte portNumber)
		{
			if (((int)m_Accessibility & (int)((MTBAccessibility.Available|MTBAccessibility.Simulated) | MTBAccessibility.ReadWrite)) == 0)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			}

			if (portNumber >= NumberOfPulseGenerators)
			{
				return;
			}
			StartPulseGeneratorCmd(portNumber);
		}

		public void StopPulseGenerator(byte portNumber)
		{
			if (((int)m_Accessibility & (int)((MTBAccessibility.Available|MTBAccessibility.Simulated) | MTBAccessibility.ReadWrite)) == 0)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			}

			if (portNumber >= NumberOfPulseGenerators)
			{
				return;
			}
			StopPulseGeneratorCmd(portNumber);
		}

		#endregion IMTBPulseGenerator Members
	}
}
