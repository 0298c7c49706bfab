// Part of the stand-in for the CAN communication server (see PortClass.cs): the in-process bus.
// The simulated devices (assembly MTBSimulation) attach to it by port type and number, ports
// opened on that port reach them, and every bus monitor sees what goes over it.
// The server is one per machine, so its monitors see the ports of every process; here each process
// has a bus of its own, so once a monitor exists in any process (it creates the file, in the
// temporary folder), every bus appends its traffic to that file and every process with monitors
// reads what the other processes wrote. File name and record layout are chosen here.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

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
		private static readonly string s_SharedFile = Path.Combine(Path.GetTempPath(), "BelbeNia.Monitor.bin");
		private static readonly int s_ProcessID = Process.GetCurrentProcess().Id;
		private static System.Threading.Timer s_Reader;
		private static long s_Read = -1;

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

		/// <summary>The numbers of the ports of that type a simulated device is attached to, in ascending order.</summary>
		internal static int[] Ports(CZCom_PortType portType)
		{
			ArrayList ports = new ArrayList();
			lock (s_Nodes.SyncRoot)
				foreach (string key in s_Nodes.Keys)
					if (key.StartsWith(portType + ":"))
						ports.Add(int.Parse(key.Substring(key.IndexOf(':') + 1)));
			ports.Sort();
			return (int[])ports.ToArray(typeof(int));
		}

		internal static void AddMonitor(MonitorClass monitor)
		{
			s_Monitors.Add(monitor);
			lock (s_Monitors.SyncRoot)
				if (s_Reader == null)
					s_Reader = new System.Threading.Timer(ReadShared, null, 100, System.Threading.Timeout.Infinite);
		}

		internal static void Monitor(CZCom_MonitorMode mode, int portNo, CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data)
		{
			object[] record = { s_ProcessID, (int)mode, portNo, DateTime.Now.ToString("HH:mm:ss.fff"), (int)msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data };
			Show(record);
			lock (s_SharedFile)
			{
				try
				{
					FileInfo info = new FileInfo(s_SharedFile);
					if (!info.Exists)
						return;
					// the file starts over past 4 MB; its readers see it shorter and follow
					using (FileStream file = new FileStream(s_SharedFile, info.Length > 4 << 20 ? FileMode.Truncate : FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
						new BinaryFormatter().Serialize(file, record);
				}
				catch (Exception)
				{	// shown here only
				}
			}
		}

		private static void Show(object[] m)
		{
			foreach (MonitorClass monitor in s_Monitors.ToArray())
				monitor.Show((CZCom_MonitorMode)m[1], (short)(int)m[2], (string)m[3], (CZCom_MessageType)m[4], (short)m[5], (short)m[6], (short)m[7], (short)m[8], (short)m[9], (short)m[10], m[11]);
		}

		/// <summary>Shows what other processes wrote to the shared file since the last look (every 100 ms).</summary>
		private static void ReadShared(object state)
		{
			try
			{
				using (FileStream file = new FileStream(s_SharedFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				{
					s_Read = s_Read < 0 ? file.Length : s_Read > file.Length ? 0 : s_Read;
					file.Position = s_Read;
					while (file.Position < file.Length)
					{
						object[] record = (object[])new BinaryFormatter().Deserialize(file);
						s_Read = file.Position;
						if ((int)record[0] != s_ProcessID)
							Show(record);
					}
				}
			}
			catch (Exception)
			{	// a record still being written is read next time
			}
			s_Reader.Change(100, System.Threading.Timeout.Infinite);
		}
	}
}
