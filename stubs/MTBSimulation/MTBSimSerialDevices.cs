// Stand-in for the simulated firmware (assembly MTBSimulation) of serial devices of 039-046. Each
// keeps the state its commands set and answers reads from it; the start state comes from the
// <Simulation> node (<State Key='...'>value</State>).
using System;
using System.Collections;
using System.Xml;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	/// <summary>
	/// Spinning-disk unit (046): text lines "KEY [args] value" set a value, "KEY [args] ?" read it;
	/// answers are the value, CR, status ('A' done, 'N' error) and the prompt '>'.
	/// </summary>
	public class MTBSimCSU : MTBSimBase, ISimulatedSerialNode
	{
		private Hashtable m_State = new Hashtable();

		public MTBSimCSU(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void InitFromXML(XmlNode node)
		{
			base.InitFromXML(node);
			if (node != null)
				foreach (XmlElement state in node.SelectNodes("State"))
					m_State[state.GetAttribute("Key")] = state.InnerText;
		}

		public object Request(CZCom_MessageType type, object data)
		{
			string line = Convert.ToString(data).TrimEnd('\r');
			int split = line.LastIndexOf(' ');
			if (split < 0)
				return "\rN>";
			string key = line.Substring(0, split);
			string value = line.Substring(split + 1);
			lock (m_State)
			{
				if (value != "?")
				{
					m_State[key] = value;
					return "\rA>";
				}
				return m_State.ContainsKey(key) ? m_State[key] + "\rA>" : "\rN>";
			}
		}
	}
}
