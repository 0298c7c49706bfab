// Stand-in for the simulated CAN29 node of an LSM laser module (054, assembly MTBRTSimulation): the
// RT CAN29 node with the module's memory. Its memory sections are the <Section> nodes of the
// <Simulation> node, named by number (class 0x18, command 0x0E, sub 0x08, the number sent as a
// single byte; "Err" past the last);
// it keeps the bytes written to a section (class 0x19, command 0x0E, sub 0x27: section, address,
// count, bytes; answered with the completion, class 9) and reads them back (class 0x18: section,
// address, count; answered with the length, address, count and bytes). Unwritten bytes read 0.
using System.Collections;
using System.Text;
using System.Xml;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBRTSimLaserModule : MTBRTSimCan29Device
	{
		private Hashtable m_Memory = new Hashtable();

		public MTBRTSimLaserModule(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] bytes = data is byte ? new byte[] { (byte)data } : data as byte[];
			if (cmdNr != 0x0E || bytes == null || bytes.Length == 0 || m_Settings == null)
			{
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			byte[] answer = null;
			if (cmdClass == 0x18 && subNr == 0x08)
			{
				XmlNodeList sections = m_Settings.SelectNodes("Section");
				string name = bytes[0] < sections.Count ? sections[bytes[0]].InnerText : "Err";
				answer = new byte[name.Length + 2];
				answer[0] = bytes[0];
				Encoding.ASCII.GetBytes(name, 0, name.Length, answer, 1);
			}
			else if (subNr == 0x27 && bytes.Length >= 6)
			{
				long start = ((long)bytes[0] << 32) | ((long)bytes[1] << 24) | ((long)bytes[2] << 16) | ((long)bytes[3] << 8) | bytes[4];
				int count = bytes[5];
				lock (m_Memory)
				{
					if (cmdClass == 0x19)
					{
						for (int i = 0; i < count && 6 + i < bytes.Length; i++)
							m_Memory[start + i] = bytes[6 + i];
						answer = bytes;
					}
					else
					{
						answer = new byte[6 + count];
						answer[0] = (byte)answer.Length;
						System.Array.Copy(bytes, 1, answer, 1, 5);
						for (int i = 0; i < count; i++)
							answer[6 + i] = (byte)(m_Memory[start + i] ?? (byte)0);
					}
				}
			}
			if (answer == null)
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
			else
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, (short)(cmdClass == 0x19 ? 9 : 5), cmdNr, subNr, pid, answer);
		}
	}
}
