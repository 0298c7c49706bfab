// Stand-in for the simulated device firmware (assembly MTBSimulation): a USB-HID joystick (the
// 3Dconnexion and Megatron joysticks of 007 MTBCtrlHIDJoystick), plugged in beside a simulated
// device (MTBSimBase, <HID> of its <Simulation>). It sits on the bus at port type HID, its
// product ID as the port number and its vendor ID (hex) as the port address, as the editor's HID
// ports do. A request {0} is answered with its attributes and capabilities: {0, vendor ID, product
// ID (two bytes each, low byte first), usage page, usage} (<UsagePage>, <Usage>). A request {1}
// reads its next input report: answered with 1 and the report once it has one. Its reports are
// those a hand on it makes, the <Report> entries (hex bytes, the report ID first) in turn, each
// sent Count times (default once), one every 100 ms, the report interval; after the last it
// sends none, as a joystick left alone. An output report {2, report} (the 3Dx's LED, written
// through the stand-in of the Win32 file calls) is taken; nothing it answers depends on it.
using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Xml;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimHIDJoystick : MTBSimBase
	{
		private Queue m_Reports = new Queue();
		private CanReply m_Read;
		private short m_ReadPid;
		private Timer m_Timer;

		public MTBSimHIDJoystick(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void InitFromXML(XmlNode node)
		{
			base.InitFromXML(node);
			foreach (XmlElement report in node.SelectNodes("Report"))
			{
				string[] hex = report.InnerText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				byte[] bytes = Array.ConvertAll(hex, b => Byte.Parse(b, NumberStyles.HexNumber));
				int count = report.HasAttribute("Count") ? Int32.Parse(report.GetAttribute("Count")) : 1;
				for (int i = 0; i < count; i++)
					m_Reports.Enqueue(bytes);
			}
		}

		public override void StartSimulation()
		{
			base.StartSimulation();
			m_Timer = new Timer(Feed, null, 100, 100);
		}

		/// <summary>The next report to the read waiting for it.</summary>
		private void Feed(object state)
		{
			CanReply read;
			short pid;
			byte[] report;
			lock (this)
			{
				if (m_Read == null || m_Reports.Count == 0)
					return;
				read = m_Read;
				pid = m_ReadPid;
				m_Read = null;
				report = (byte[])m_Reports.Dequeue();
			}
			byte[] answer = new byte[report.Length + 1];
			answer[0] = 1;
			report.CopyTo(answer, 1);
			read(CZCom_MessageType.CZCom_MessageType_HID, 0, 0, 0, 0, 0, pid, answer);
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] request = data as byte[];
			if (msgType != CZCom_MessageType.CZCom_MessageType_HID || request == null || request.Length == 0)
				return;
			if (request[0] == 0)
			{
				int vendor = Int32.Parse(m_PortAddr, NumberStyles.HexNumber);
				reply(msgType, sourceAddr, destAddr, 0, 0, 0, pid, new byte[] { 0, (byte)vendor, (byte)(vendor >> 8), (byte)m_PortNo, (byte)(m_PortNo >> 8),
					Byte.Parse(Setting("UsagePage")), Byte.Parse(Setting("Usage")) });
			}
			else if (request[0] == 1)
			{
				lock (this)
				{
					m_Read = reply;
					m_ReadPid = pid;
				}
			}
		}

		public override void Dispose()
		{
			if (m_Timer != null)
				m_Timer.Dispose();
			base.Dispose();
		}
	}
}
