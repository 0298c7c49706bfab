// Stand-in for the simulated device firmware (assembly MTBSimulation): the circulator of 025 on a
// serial text port. Commands end in CR. It keeps the set point ("out_sp_00 <°C>", "in_sp_00"),
// the modes ("out_mode_NN <n>", "in_mode_NN"; mode 05 switches control on) and the bath
// temperature ("in_pv_00"), which stands at the set point while control is on; "status" answers
// 03 when on, 02 when off; "version" from <Simulation><ApplicationVersion>.
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimJulaboME : MTBSimBase
	{
		private Hashtable m_Modes = new Hashtable();
		private double m_SetPoint = 20.0;
		private double m_Temperature = 20.0;

		public MTBSimJulaboME(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			string cmd = data as string;
			if (msgType != CZCom_MessageType.CZCom_MessageType_String || cmd == null)
				return;
			string[] args = cmd.TrimEnd('\r').Split(' ');
			string answer = null;
			lock (this)
			{
				bool on = (string)m_Modes["05"] == "1";
				if (on)
					m_Temperature = m_SetPoint;
				if (args[0] == "version")
					answer = "JULABO ME VERSION " + (Setting("ApplicationVersion") ?? "1.0");
				else if (args[0] == "status")
					answer = on ? "03 REMOTE START" : "02 REMOTE STOP";
				else if (args[0] == "in_sp_00")
					answer = m_SetPoint.ToString("F2", CultureInfo.InvariantCulture);
				else if (args[0] == "in_pv_00")
					answer = m_Temperature.ToString("F2", CultureInfo.InvariantCulture);
				else if (args[0].StartsWith("in_mode_"))
					answer = (string)m_Modes[args[0].Substring(8)] ?? "0";
				else if (args[0] == "out_sp_00" && args.Length == 2)
					m_SetPoint = Double.Parse(args[1], CultureInfo.InvariantCulture);
				else if (args[0].StartsWith("out_mode_") && args.Length == 2)
					m_Modes[args[0].Substring(9)] = args[1];
			}
			if (answer != null)
				reply(msgType, sourceAddr, destAddr, 0, 0, 0, pid, answer + "\r\n");
		}
	}
}
