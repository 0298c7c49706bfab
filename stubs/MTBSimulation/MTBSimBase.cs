// Stand-in for the simulated device firmware (assembly MTBSimulation): no real firmware can be had
// here. A simulated device keeps its port settings, its identity from the configuration's
// <Simulation> node and the simulated components the kernel hands it; while the simulation runs
// it sits on the CAN-server stand-in's bus (BelbeNia.SimulatedBus) at its port type and number,
// and passes what is sent there to its components. USB-HID devices plugged in beside it (a
// joystick at the stand: <HID Class="MTBSimHIDJoystick" VendorID="hex" ProductID="hex"> of its
// <Simulation>, their own settings inside) are on the bus from when it is made until it ends.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimBase : IMTBSimDevice, ISimulatedNode
	{
		protected CZCom_PortType m_PortType;
		protected int m_PortNo;
		protected int m_PortBaud;
		protected bool m_RTSCTS;
		protected string m_PortAddr;
		protected ArrayList m_Components = new ArrayList();
		protected bool m_Running;
		private ArrayList m_Plugged = new ArrayList();

		public MTBSimBase(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
		{
			m_PortType = portType;
			m_PortNo = portNo;
			m_PortBaud = portBaud;
			m_RTSCTS = rtscts;
			m_PortAddr = portAddr;
		}

		/// <summary>The configuration's <Simulation> node: the identity the firmware reports.</summary>
		protected XmlNode m_Settings;

		public virtual void InitFromXML(XmlNode node)
		{
			m_Settings = node;
			if (m_Settings != null)
				foreach (XmlElement hid in m_Settings.SelectNodes("HID"))
				{
					MTBSimBase device = (MTBSimBase)Activator.CreateInstance(Type.GetType("ZENLELIO.MTB.Simulation." + hid.GetAttribute("Class")), CZCom_PortType.CZCom_PortType_HID,
						Int32.Parse(hid.GetAttribute("ProductID"), NumberStyles.HexNumber), 0, false, hid.GetAttribute("VendorID"), 8, 0, 1);
					device.InitFromXML(hid);
					device.StartSimulation();
					m_Plugged.Add(device);
				}
		}

		/// <summary>A value of the <Simulation> node, null if it has none.</summary>
		protected string Setting(string name)
		{
			if (m_Settings == null || m_Settings[name] == null)
				return null;
			return m_Settings[name].InnerText;
		}

		public virtual void StartSimulation()
		{
			m_Running = true;
			SimulatedBus.Attach(m_PortType, m_PortNo, this);
		}

		public virtual void AddComponent(object component)
		{
			m_Components.Add(component);
		}

		/// <summary>
		/// A message sent to the device's port: the device's own answer (Request) goes back to the
		/// port, then each component takes what concerns it.
		/// </summary>
		public virtual void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			object answer = Request(msgType, data);
			if (answer != null)
				reply(msgType, sourceAddr, destAddr, 0, 0, 0, pid, answer);
			foreach (object component in m_Components.ToArray())
			{
				if (component is MTBSimCan29Component)
					((MTBSimCan29Component)component).Receive(destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data as byte[], reply);
			}
		}

		/// <summary>A serial device's answer to the text or frame sent to it; null: none.</summary>
		protected virtual object Request(CZCom_MessageType type, object data)
		{
			return null;
		}

		public virtual void Dispose()
		{
			m_Running = false;
			SimulatedBus.Detach(m_PortType, m_PortNo, this);
			m_Components.Clear();
			foreach (MTBSimBase device in m_Plugged)
				device.Dispose();
			m_Plugged.Clear();
		}
	}

	/// <summary>
	/// A stand-alone CAN29 node: answers the connection check (class 0x18, number 1, sub 1: node
	/// state 0, ready) and the identity requests (class 0x18, number 2) from the <Simulation> node
	/// (ApplicationName, ApplicationVersion, ApplicationDate, BIOSName, BIOSVersion, BIOSDate,
	/// CPUType), those to another node of the port from its <Unit CanNode="node"> child, and keeps
	/// the node's descriptor entries (004 MTBCtrlCan29Device and 006 MTBConfigIOCAN29: number 21;
	/// read class 0x18 sub 4, the working value sub 6; write class 0x19 sub 0x10, the working value
	/// sub 5, answered 0 (done), then reported as changed (class 7 sub 4: id, entry number, format,
	/// value); lock class 0x19 sub 0x20, answered with the lock state; update sub 0x1F, which ends
	/// the lock, answered 0, in class 0x1B (004) not answered). Both kinds of entry are one value
	/// here. A read is answered with the descriptor id, entry number, format and value, format 0
	/// (no data) for an entry never set; start values from <Descriptor Id="hex" Entry="hex" Format="n">value
	/// </Descriptor> of the <Simulation> node. Values go big-endian on the bus. It answers them at
	/// whatever node they are sent to, as its components do; a subclass holding several nodes
	/// passes on only what its descriptor node gets (MTBSimPhoenix: 0x19). Everything else goes
	/// to its components. A node of it that takes files hands the requests of the file download to
	/// FileRequest. It keeps the registers written to it (042 MTBCtrlTriggerToposcope: number 192,
	/// sub 128; write class 0x19 category, address, value, read class 0x18 category, address),
	/// answered with the register's value, 0 for one never written.
	/// </summary>
	public class MTBSimCan29Device : MTBSimBase
	{
		private static readonly string[] s_Identity = { null, null, null, null, "CPUType", "BIOSVersion", "BIOSDate", "ApplicationVersion", "ApplicationDate", "ApplicationName", "BIOSName" };
		/// <summary>The file being downloaded (null: none) and its device path.</summary>
		private byte[] m_File;
		private string m_FilePath;
		/// <summary>Descriptor entries (key: id and entry number): format byte, then the value.</summary>
		private Hashtable m_Descriptors = new Hashtable();
		private byte m_DescriptorLock;
		/// <summary>Registers (key: category and address): their values.</summary>
		private Hashtable m_Registers = new Hashtable();

		public MTBSimCan29Device(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void InitFromXML(XmlNode node)
		{
			base.InitFromXML(node);
			foreach (XmlNode entry in node.SelectNodes("Descriptor"))
				SetDescriptor(Int32.Parse(entry.Attributes["Id"].Value, NumberStyles.HexNumber), Int32.Parse(entry.Attributes["Entry"].Value, NumberStyles.HexNumber),
					Byte.Parse(entry.Attributes["Format"].Value), entry.InnerText);
		}

		/// <summary>
		/// Answers the read of a changer node's number of positions (0x18/80/8: the wheel, then the count) from
		/// <Changer Node=".." Nr="..">positions</Changer>; false: no such read, or the changer is not listed.
		/// </summary>
		protected bool AnswerPositions(short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, byte[] d, CanReply reply)
		{
			XmlNode changer = cmdClass == 0x18 && cmdNr == 80 && subNr == 8 && d != null && d.Length > 0 && m_Settings != null
				? m_Settings.SelectSingleNode("Changer[@Node='" + destAddr + "' and @Nr='" + d[0] + "']") : null;
			if (changer == null)
				return false;
			short n = Int16.Parse(changer.InnerText);
			reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, new byte[] { d[0], (byte)(n >> 8), (byte)n });
			return true;
		}

		/// <summary>
		/// Sets a descriptor entry of the node: format 1 text, 2/3 (signed/unsigned) byte, 4/5 short,
		/// 6/7 long, 16 float, 17 double.
		/// </summary>
		public void SetDescriptor(int id, int entry, byte format, string value)
		{
			byte[] bytes;
			if (format == 1)
				bytes = Encoding.ASCII.GetBytes(value + "\0");
			else if (format >= 16)
			{
				bytes = format == 16 ? BitConverter.GetBytes(Single.Parse(value, CultureInfo.InvariantCulture)) : BitConverter.GetBytes(Double.Parse(value, CultureInfo.InvariantCulture));
				if (BitConverter.IsLittleEndian)
					Array.Reverse(bytes);
			}
			else
			{
				long v = Int64.Parse(value, CultureInfo.InvariantCulture);
				bytes = new byte[format < 4 ? 1 : format < 6 ? 2 : 4];
				for (int i = 0; i < bytes.Length; i++)
					bytes[i] = (byte)(v >> (8 * (bytes.Length - 1 - i)));
			}
			byte[] stored = new byte[bytes.Length + 1];
			stored[0] = format;
			bytes.CopyTo(stored, 1);
			m_Descriptors[(id << 8) | entry] = stored;
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			if (cmdClass == 0x18 && cmdNr == 2)
			{
				XmlNode unit = m_Settings == null ? null : m_Settings.SelectSingleNode("Unit[@CanNode='" + destAddr + "']");
				string name = (subNr >= 0 && subNr < s_Identity.Length) ? s_Identity[subNr] : null;
				string value = name == null ? null : unit == null ? Setting(name) : unit[name] == null ? null : unit[name].InnerText;
				if (value != null)
					reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, System.Text.Encoding.ASCII.GetBytes(value));
				return;
			}
			byte[] answer = cmdClass == 0x18 && cmdNr == 1 && subNr == 1 ? new byte[] { 0 } : cmdNr == 21 ? DescriptorRequest(cmdClass, subNr, data as byte[]) : cmdNr == 192 && subNr == 128 ? RegisterRequest(cmdClass, data as byte[]) : null;
			if (answer != null)
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, answer);
			else
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
			if (answer != null && cmdNr == 21 && cmdClass == 0x19 && (subNr == 0x10 || subNr == 5))
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x07, cmdNr, 4, pid, data);
		}

		/// <summary>The answer to a descriptor request (command number 21); null: no such request.</summary>
		private byte[] DescriptorRequest(short cmdClass, short subNr, byte[] d)
		{
			if (cmdClass == 0x18 && (subNr == 4 || subNr == 6) && d != null && d.Length >= 3)
			{
				byte[] stored = (byte[])m_Descriptors[(d[0] << 16) | (d[1] << 8) | d[2]] ?? new byte[] { 0 };
				byte[] answer = new byte[3 + stored.Length];
				Array.Copy(d, answer, 3);
				stored.CopyTo(answer, 3);
				return answer;
			}
			if (cmdClass == 0x19 && (subNr == 0x10 || subNr == 5) && d != null && d.Length >= 4)
			{
				byte[] stored = new byte[d.Length - 3];
				Array.Copy(d, 3, stored, 0, stored.Length);
				m_Descriptors[(d[0] << 16) | (d[1] << 8) | d[2]] = stored;
				return new byte[] { 0, 0 };
			}
			if (cmdClass == 0x19 && subNr == 0x20 && d != null && d.Length >= 1)
			{
				m_DescriptorLock = d[0];
				return new byte[] { m_DescriptorLock };
			}
			if ((cmdClass == 0x19 || cmdClass == 0x1B) && subNr == 0x1F)
			{
				m_DescriptorLock = 0;
				return cmdClass == 0x19 ? new byte[] { 0 } : null;
			}
			return null;
		}

		/// <summary>The answer to a register request (command number 192, sub 128); null: no such request.</summary>
		private byte[] RegisterRequest(short cmdClass, byte[] d)
		{
			if ((cmdClass != 0x18 && cmdClass != 0x19) || d == null || d.Length < 3)
				return null;
			int key = (d[0] << 16) | (d[1] << 8) | d[2];
			if (cmdClass == 0x19 && d.Length >= 4)
				m_Registers[key] = d[3];
			return new byte[] { (byte)(m_Registers[key] ?? (byte)0) };
		}

		/// <summary>
		/// A request of the file download of MTBConfigCAN29FileDownload (006: class 0x19, number 22;
		/// the values are chosen there) to the given node: open (path, length), block (offset,
		/// bytes), close, execute (path), finish (an unclosed download is dropped); the answer is the
		/// error code (1: no download open, 2: no such file). A reboot drops an unclosed download and
		/// does not answer. The files are kept under their device paths in the folder
		/// &lt;class name&gt;&lt;port number&gt; of the temporary folder. False: no such request.
		/// </summary>
		protected bool FileRequest(short host, short node, short cmdClass, short cmdNr, short subNr, short pid, byte[] d, CanReply reply)
		{
			if (cmdClass != 0x19 || cmdNr != 22)
				return false;
			int error = 0;
			switch (subNr)
			{
				case 1:
					m_FilePath = Encoding.ASCII.GetString(d, 0, Array.IndexOf(d, (byte)0));
					m_File = new byte[Long(d, m_FilePath.Length + 1)];
					break;
				case 2:
					if (m_File == null)
						error = 1;
					else
						Array.Copy(d, 4, m_File, Long(d, 0), d.Length - 4);
					break;
				case 3:
					if (m_File == null)
					{
						error = 1;
						break;
					}
					Directory.CreateDirectory(Path.GetDirectoryName(HostPath(m_FilePath)));
					File.WriteAllBytes(HostPath(m_FilePath), m_File);
					m_File = null;
					break;
				case 4:
					if (!File.Exists(HostPath(Encoding.ASCII.GetString(d).TrimEnd('\0'))))
						error = 2;
					break;
				case 5:
					m_File = null;
					break;
				case 6:
					m_File = null;
					return true;
				default:
					return true;
			}
			reply(CZCom_MessageType.CZCom_MessageType_CAN29, host, node, 0x05, cmdNr, subNr, pid, new byte[] { (byte)(error >> 8), (byte)error });
			return true;
		}

		private static int Long(byte[] d, int offset)
		{
			return (d[offset] << 24) | (d[offset + 1] << 16) | (d[offset + 2] << 8) | d[offset + 3];
		}

		/// <summary>Where a file of the device is kept: c:\flashdisk\a.exe as flashdisk/a.exe in its folder.</summary>
		private string HostPath(string devicePath)
		{
			string path = devicePath.Substring(devicePath.IndexOf(':') + 1).TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar);
			return Path.Combine(Path.Combine(Path.GetTempPath(), GetType().Name + m_PortNo), path);
		}
	}
}
