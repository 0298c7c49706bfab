// Stand-in for the simulated firmware (assembly MTBSimulation): the grid changer of a CAN29
// ApoTome (008), a multiple-requester changer (MTBSimCan29MultipleClientChanger) whose grids' line
// densities its node keeps, read by the kernel as descriptor 0x2000, entry 0x10 + grid index
// (MTBSimCan29Device: a double, format 17). The densities come from the component's <Simulation>
// node: <Grid>lines per mm</Grid>, one per position.
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimCan29ApoTomeGridChanger : MTBSimCan29MultipleClientChanger
	{
		private MTBSimCan29Device m_Device;

		public MTBSimCan29ApoTomeGridChanger(IMTBSimDevice device, string canId, string motorization, short maxPos)
			: base(device, canId, motorization, maxPos)
		{
			m_Device = (MTBSimCan29Device)device;
		}

		public override void InitFromXML(XmlNode node)
		{
			base.InitFromXML(node);
			XmlNodeList grids = node.SelectNodes("Grid");
			for (int i = 0; i < grids.Count; i++)
				m_Device.SetDescriptor(0x2000, 0x10 + i, 17, grids[i].InnerText);
		}
	}
}
