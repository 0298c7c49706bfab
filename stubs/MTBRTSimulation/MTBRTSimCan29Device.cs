// Stand-in for the simulated real-time device (assembly MTBRTSimulation): a CAN29 node reached over
// the LVDS link of the real-time controller (051). It is the CAN29 node of MTBSimulation on the
// simulated bus, with the port settings (bus number, format filter) the kernel gives it.
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBRTSimCan29Device : MTBSimCan29Device
	{
		public class Port
		{
			public int BusNumber;
			public CZCom_FormatFilter FormatFilter;
		}

		public readonly Port SimPort = new Port();

		public MTBRTSimCan29Device(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}
	}
}
