// Stand-in for the simulated firmware (assembly MTBSimulation): a fluorescence LED light source
// (024 FluorescenceLED, Albireo) on command number 178. The device keeps the monitoring switch of
// the load driver (0x2A; class 21, sub 2 start, 3 stop; a one-byte sub 2 to all nodes, 0x7F, asks
// who monitors: answered from the device's node, the one its other messages go to, to the host), the
// controller's operation mode (sub 64/192) and reports the status word (class 0x18, sub 1 to the
// load driver: bit 8 + 3 * (LED - 1) for each LED it holds). Its LEDs keep level (sub 1/33) and
// on/off (sub 4/36; read as 1, reported after a switch as 2, as 024 reads them), and answer their
// name and wavelength (sub 0) from their <Simulation> node (<Name>, <Wavelength>); its shutter
// keeps its position (sub 112/240). Reads are answered with class 7, commands end with class 9.
using System;
using System.Text;
using System.Xml;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimFluorescenceLEDDevice : MTBSimCan29Device
	{
		private bool m_Monitoring;
		private byte m_OperationMode;
		private short m_Node;

		public MTBSimFluorescenceLEDDevice(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] d = data as byte[];
			if (destAddr != 0x7F)
				m_Node = destAddr;
			if (cmdNr == 178 && d != null && d.Length > 0)
			{
				if (cmdClass == 0x18 && subNr == 1 && d[0] == 0x2A)
				{
					int status = 0;
					foreach (object component in m_Components)
						if (component is MTBSimFluorescenceLED)
							status |= 1 << (8 + 3 * (((MTBSimFluorescenceLED)component).CanID - 1));
					reply(msgType, sourceAddr, destAddr, 7, cmdNr, subNr, pid, new byte[] { d[0], (byte)(status >> 24), (byte)(status >> 16), (byte)(status >> 8), (byte)status });
				}
				else if (cmdClass == 21 && subNr == 2 && d.Length == 1)
				{
					if (m_Monitoring)
						reply(msgType, 0x10, m_Node, 0x05, cmdNr, subNr, pid, new byte[] { 0, 0x2A });
					reply(msgType, 0x10, m_Node, 0x09, cmdNr, subNr, pid, new byte[] { 0, 0 });
				}
				else if (cmdClass == 21 && (subNr == 2 || subNr == 3))
					m_Monitoring = (subNr == 2);
				else if (cmdClass == 0x18 && subNr == 64)
					reply(msgType, sourceAddr, destAddr, 7, cmdNr, subNr, pid, new byte[] { d[0], m_OperationMode });
				else if (cmdClass == 0x19 && (subNr == 64 || subNr == 192) && d.Length > 1)
				{
					m_OperationMode = d[1];
					reply(msgType, sourceAddr, destAddr, 7, cmdNr, 64, 0, new byte[] { d[0], m_OperationMode });
					reply(msgType, sourceAddr, destAddr, 9, cmdNr, subNr, pid, new byte[] { d[0], m_OperationMode });
				}
			}
			base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
		}
	}

	/// <summary>An LED of the light source, built by MTBCtrlFluorescenceLED.</summary>
	public class MTBSimFluorescenceLED : MTBSimCan29Component
	{
		private bool m_On;
		private XmlNode m_Settings;

		public MTBSimFluorescenceLED(IMTBSimDevice device, string canId)
			: base(device, canId, "2")
		{
		}

		public byte CanID
		{
			get { return m_CanID; }
		}

		public override void InitFromXML(XmlNode node)
		{
			base.InitFromXML(node);
			m_Settings = node;
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdNr != 178)
				return;
			if (cmdClass == 0x18 && subNr == 1)
				Send(reply, node, host, 7, cmdNr, subNr, pid, m_CanID, (short)m_Position);
			else if (cmdClass == 0x18 && subNr == 4)
				Send(reply, node, host, 7, cmdNr, subNr, pid, m_CanID, (byte)(m_On ? 1 : 0));
			else if (cmdClass == 0x18 && subNr == 0 && data.Length > 1)
			{
				XmlNode info = m_Settings == null ? null : m_Settings[data[1] == 1 ? "Name" : data[1] == 2 ? "Wavelength" : "-"];
				if (info != null)
				{
					byte[] answer = Encoding.ASCII.GetBytes("--" + info.InnerText + "\0");
					answer[0] = m_CanID;
					answer[1] = data[1];
					reply(CZCom_MessageType.CZCom_MessageType_CAN29, host, node, 7, cmdNr, subNr, pid, answer);
				}
			}
			else if (cmdClass == 0x19 && (subNr == 1 || subNr == 33) && data.Length >= 3)
			{
				m_Position = Value(data, 1, 2);
				Send(reply, node, host, 9, cmdNr, 1, pid, m_CanID, (short)m_Position, (short)0);
			}
			else if (cmdClass == 0x19 && (subNr == 4 || subNr == 36) && data.Length >= 2)
			{
				m_On = (data[1] == 1);
				Send(reply, node, host, 9, cmdNr, 4, pid, m_CanID, (byte)(m_On ? 2 : 0));
			}
		}
	}

	/// <summary>The shutter of the light source, built by MTBCtrlShutterFluorescenceLED.</summary>
	public class MTBSimFluorescenceLEDShutter : MTBSimCan29Component
	{
		public MTBSimFluorescenceLEDShutter(IMTBSimDevice device, string canId, string motorization, short maxPos)
			: base(device, canId, motorization)
		{
			m_Position = 1;
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdNr != 178)
				return;
			if (cmdClass == 0x18 && subNr == 112)
				Send(reply, node, host, 7, cmdNr, subNr, pid, m_CanID, (byte)m_Position);
			else if (cmdClass == 0x19 && (subNr == 112 || subNr == 240) && data.Length >= 2)
			{
				m_Position = data[1];
				Send(reply, node, host, 9, cmdNr, 112, pid, m_CanID, (byte)m_Position);
			}
		}
	}
}
