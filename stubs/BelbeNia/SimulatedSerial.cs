// Part of the stand-in for the CAN communication server (see PortClass.cs): a simulated device on
// a serial port. PortClass hands it the text (String, MAC high level) or bytes (MAC low level, Raw)
// sent to the port; it returns its answer, or null when it gives none.
namespace BelbeNia
{
	public interface ISimulatedSerialNode
	{
		object Request(CZCom_MessageType type, object data);
	}
}
