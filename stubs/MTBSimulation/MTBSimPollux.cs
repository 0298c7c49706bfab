// Stand-in for the simulated firmware (assembly MTBSimulation): the slide loader of a Pollux slide
// scanner (037), on command number 0xA1 of 037's projects/MTBKernel/ZENLELIO/MTB/MicControl/PolluxScannerProtocol.cs. It keeps the scan
// position (sub 4), the slot of the tray loaded (sub 5 loads, sub 6 unloads; 0: none), the slots'
// LED states (sub 3), the system working state (sub 2) and the access lock (sub 1). Reads
// (class 0x18) are answered with class 7; commands (class 0x19) report the new state with class 7
// and end with the acknowledge (class 9: value, 0, error) the kernel waits for. Its messages carry
// no CAN ID.
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimPolluxSlideScanner : MTBSimCan29Component
	{
		private byte m_LoadedSlot;
		private byte[] m_SlotLEDStates = new byte[26];
		private byte m_WorkState;
		private bool m_Accessed;

		public MTBSimPolluxSlideScanner(IMTBSimDevice device, string canId, int motorization)
			: base(device, canId, motorization.ToString())
		{
			m_Position = 1;
		}

		public override void Receive(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdNr != 0xA1)
				return;
			lock (this)
			{
				Handle(node, host, cmdClass, cmdNr, subNr, pid, data ?? new byte[0], reply);
			}
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdClass == 0x18)
			{
				switch (subNr)
				{
					case 1: Send(reply, node, host, 7, cmdNr, subNr, pid, (byte)(m_Accessed ? 1 : 0), (byte)(m_Accessed ? 2 : 0)); break;
					case 2: Send(reply, node, host, 7, cmdNr, subNr, pid, m_WorkState); break;
					case 3: if (data.Length > 0 && data[0] < m_SlotLEDStates.Length) Send(reply, node, host, 7, cmdNr, subNr, pid, data[0], m_SlotLEDStates[data[0]]); break;
					case 4: Send(reply, node, host, 7, cmdNr, subNr, pid, (byte)m_Position); break;
					case 5: Send(reply, node, host, 7, cmdNr, subNr, pid, m_LoadedSlot); break;
				}
				return;
			}
			if (cmdClass != 0x19)
				return;
			if (subNr == 1 && data.Length > 0)
			{
				m_Accessed = (data[0] != 0);
				Send(reply, node, host, 9, cmdNr, subNr, pid, (byte)(m_Accessed ? 1 : 0));
			}
			else if (subNr == 2 && data.Length > 0)
			{
				m_WorkState = data[0];
				Send(reply, node, host, 7, cmdNr, subNr, 0, m_WorkState);
			}
			else if (subNr == 4 && data.Length > 0)
			{
				m_Position = data[0];
				Send(reply, node, host, 9, cmdNr, subNr, pid, (byte)m_Position, (byte)0, (byte)0);
			}
			else if (subNr == 5 && data.Length > 0)
			{
				// CAN29Error.SCAN_TRAY_ALREADY_LOADED while another tray is in
				byte error = (byte)(m_LoadedSlot != 0 ? 0x09 : 0);
				if (error == 0)
				{
					m_LoadedSlot = data[0];
					Send(reply, node, host, 7, cmdNr, subNr, 0, m_LoadedSlot);
				}
				Send(reply, node, host, 9, cmdNr, subNr, pid, data[0], (byte)0, error);
			}
			else if (subNr == 6)
			{
				// CAN29Error.SCAN_NO_TRAY_LOADED while none is in
				byte slot = m_LoadedSlot;
				m_LoadedSlot = 0;
				if (slot != 0)
					Send(reply, node, host, 7, cmdNr, subNr, 0, slot);
				Send(reply, node, host, 9, cmdNr, subNr, pid, slot, (byte)0, (byte)(slot == 0 ? 0x06 : 0));
			}
		}
	}
}
