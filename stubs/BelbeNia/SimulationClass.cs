// Stand-in for the CAN communication server's simulation coclass BelbeNia.SimulationClass (COM
// server, not available here; its [ComImport] declaration is in projects/Interop.BelbeNia/BelbeNia/BelbeNia.cs). It keeps the
// simulation mode it is given; Connect succeeds when a simulated device is attached to the port
// on the in-process bus (SimulatedBus.cs). HID devices are not simulated.
using System;

namespace BelbeNia
{
	public class SimulationClass : MarshalByRefObject, Simulation
	{
		public CZCom_SimulationMode SimulationMode { get; set; }

		public bool Connect(CZCom_PortType PortType, int PortNbr, string IPAddr) { return SimulatedBus.Find(PortType, PortNbr) != null; }
		public bool Disconnect() { return true; }
		public bool HIDConnect(int VendorID, int ProductID) { return false; }
	}
}
