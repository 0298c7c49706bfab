// Stand-in for the simulated hardware-task node (054, assembly MTBRTSimulation): the CAN29 firmware
// running service tasks, on command 0x60 as MTBRTCtrlDeviceCan29HardwareTask talks to it. Its tasks
// are the <Task> nodes of the <Simulation> node, each with its properties as child elements (name
// and value); <Error Id='n'> nodes give the error descriptions. It keeps the property values set,
// the notifications switched off and each task's progress: a started task runs to its end at once
// (100 %) and notifies Finished, an aborted one goes back to 0 % and notifies Aborted, each sent
// after the answer, with the task's name as data.
using System;
using System.Collections;
using System.Text;
using System.Threading;
using System.Xml;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBRTSimHardwareTask : MTBRTSimCan29Device
	{
		private Hashtable m_Percent = new Hashtable();
		private Hashtable m_SwitchedOff = new Hashtable();

		public MTBRTSimHardwareTask(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] bytes = data as byte[];
			if (cmdNr != 0x60 || bytes == null || bytes.Length == 0 || m_Settings == null)
			{
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			XmlNodeList tasks = m_Settings.SelectNodes("Task");
			XmlElement task = bytes[0] < tasks.Count ? (XmlElement)tasks[bytes[0]] : null;
			string[] text = Encoding.ASCII.GetString(bytes, 1, bytes.Length - 1).Split('\0');
			byte[] answer = null;
			int notify = 0;
			lock (m_Percent)
			{
				if (subNr == 1)
					answer = new byte[] { 0, (byte)tasks.Count };
				else if (subNr == 10 && bytes.Length >= 5)
				{
					XmlNode error = m_Settings.SelectSingleNode("Error[@Id='" + ((bytes[1] << 24) | (bytes[2] << 16) | (bytes[3] << 8) | bytes[4]) + "']");
					answer = error == null ? null : Text((byte)0, error.InnerText);
				}
				else if (task == null)
					answer = null;
				else if (subNr == 2 && bytes.Length > 1)
					answer = bytes[1] < task.ChildNodes.Count ? Text(bytes[0], bytes[1], task.ChildNodes[bytes[1]].Name) : new byte[] { bytes[0], bytes[1] };
				else if (subNr == 3 && cmdClass == 0x18 && task[text[0]] != null)
					answer = Text(bytes[0], task[text[0]].InnerText);
				else if ((subNr == 3 || subNr == 4) && cmdClass == 0x19 && text.Length > 1 && task[text[0]] != null)
				{
					task[text[0]].InnerText = text[1];
					answer = bytes;
				}
				else if (subNr == 5 || subNr == 6)
				{
					m_Percent[bytes[0]] = subNr == 5 ? 100 : 0;
					notify = (int)(subNr == 5 ? MTBRTCanTaskNotification.Finished : MTBRTCanTaskNotification.Aborted) & ~(int)(m_SwitchedOff[bytes[0]] ?? 0);
					answer = bytes;
				}
				else if (subNr == 7)
					answer = new byte[] { bytes[0], (byte)(int)(m_Percent[bytes[0]] ?? 0) };
				else if (subNr == 8 || (subNr == 9 && bytes.Length >= 5))
				{
					if (subNr == 9)
						m_SwitchedOff[bytes[0]] = (bytes[1] << 24) | (bytes[2] << 16) | (bytes[3] << 8) | bytes[4];
					answer = bytes;
				}
			}
			if (answer != null)
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, (short)(cmdClass == 0x19 ? 9 : 5), cmdNr, subNr, pid, answer);
			if (notify != 0)
			{
				byte[] notification = Text(bytes[0], (byte)(notify >> 24), (byte)(notify >> 16), (byte)(notify >> 8), (byte)notify, task.GetAttribute("Name"));
				ThreadPool.QueueUserWorkItem(state => reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 7, cmdNr, 11, 0, notification));
			}
		}

		/// <summary>The given bytes followed by a zero-terminated text.</summary>
		private static byte[] Text(params object[] values)
		{
			ArrayList bytes = new ArrayList();
			foreach (object value in values)
			{
				if (value is string)
				{
					bytes.AddRange(Encoding.ASCII.GetBytes((string)value));
					bytes.Add((byte)0);
				}
				else
					bytes.Add((byte)value);
			}
			return (byte[])bytes.ToArray(typeof(byte));
		}
	}
}
