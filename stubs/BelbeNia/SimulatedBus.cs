// Part of the stand-in for the CAN communication server (see PortClass.cs): the in-process bus.
// The simulated devices (assembly MTBSimulation) attach to it by port type and number, ports
// opened on that port reach them, and every bus monitor sees what goes over it.
using System;
using System.Collections;

namespace BelbeNia
{
	/// <summary>Answer of a simulated node to the port a message came from.</summary>
	public delegate void CanReply(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data);

	/// <summary>A simulated device on the bus.</summary>
	public interface ISimulatedNode
	{
		void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply);
	}

	public static class SimulatedBus
	{
		private static Hashtable s_Nodes = Hashtable.Synchronized(new Hashtable());
		private static ArrayList s_Monitors = ArrayList.Synchronized(new ArrayList());

		public static void Attach(CZCom_PortType portType, int portNo, ISimulatedNode node)
		{
			s_Nodes[portType + ":" + portNo] = node;
		}

		public static void Detach(CZCom_PortType portType, int portNo, ISimulatedNode node)
		{
			lock (s_Nodes.SyncRoot)
			{
				if (s_Nodes[portType + ":" + portNo] == node)
					s_Nodes.Remove(portType + ":" + portNo);
			}
		}

		internal static ISimulatedNode Find(CZCom_PortType portType, int portNo)
		{
			return (ISimulatedNode)s_Nodes[portType + ":" + portNo];
		}

		internal static void AddMonitor(MonitorClass monitor)
		{
			s_Monitors.Add(monitor);
		}

		internal static void Monitor(CZCom_MonitorMode mode, int portNo, CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data)
		{
			foreach (MonitorClass monitor in s_Monitors.ToArray())
				monitor.Show(mode, (short)portNo, msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data);
		}
	}
}
