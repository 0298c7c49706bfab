// Stand-in for the simulated firmware (assembly MTBSimulation): the grid changer of a CAN29
// ApoTome (008), a multiple-requester changer (MTBSimCan29MultipleClientChanger) that also keeps
// the line density of each grid, read by the kernel as descriptor 0x2000, entry 0x10 + grid
// index (class 0x18, command 21, sub 4; answered as a double, type 17, big-endian). The densities
// come from the component's <Simulation> node: <Grid>lines per mm</Grid>, one per position.
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimCan29ApoTomeGridChanger : MTBSimCan29MultipleClientChanger
	{
		private ArrayList m_Grids = new ArrayList();

		public MTBSimCan29ApoTomeGridChanger(IMTBSimDevice device, string canId, string motorization, short maxPos)
			: base(device, canId, motorization, maxPos)
		{
		}

		public override void InitFromXML(XmlNode node)
		{
			base.InitFromXML(node);
			foreach (XmlNode grid in node.SelectNodes("Grid"))
				m_Grids.Add(Double.Parse(grid.InnerText, CultureInfo.InvariantCulture));
		}

		public override void Receive(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			int grid = (data != null && data.Length >= 3) ? data[2] - 0x10 : -1;
			if (cmdClass != 0x18 || cmdNr != 21 || subNr != 4 || data[0] != 0x20 || data[1] != 0 || grid < 0 || grid >= m_Grids.Count)
			{
				base.Receive(node, host, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			byte[] value = BitConverter.GetBytes((double)m_Grids[grid]);
			if (BitConverter.IsLittleEndian)
				Array.Reverse(value);
			byte[] answer = new byte[4 + value.Length];
			Array.Copy(data, answer, 3);
			answer[3] = 17;
			value.CopyTo(answer, 4);
			reply(CZCom_MessageType.CZCom_MessageType_CAN29, host, node, 0x05, cmdNr, subNr, pid, answer);
		}
	}
}
