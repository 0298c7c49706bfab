using System;
using System.Collections.Generic;
using System.Text;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// One statistics record of a CAN29 device (layout as read by MTBCtrlMainDeviceScanner).
	/// </summary>
	public struct StatisticsParameter
	{
		public byte DeviceCanAddress;
		public byte DeviceID;
		public bool IsCurrentParameter;
		public byte ParameterID;
		public uint ParameterValue;
		public uint ParameterLimit;
		public string ParameterDescription;
	}

	/// <summary>
	/// Reads the statistics log of a CAN29 device; the branches name its parts by CAN address
	/// (high byte) and device ID (low byte).
	/// </summary>
	public class MTBCan29Statistics
	{
		private MTBCtrlCan29Device m_Device;
		private Dictionary<UInt16, String> m_Branches;

		public MTBCan29Statistics(MTBCtrlCan29Device device, Dictionary<UInt16, String> branches)
		{
			m_Device = device;
			m_Branches = branches;
		}

		/// <summary>
		/// Reads the statistics list 96 of the device; empty if it does not answer.
		/// </summary>
		public List<StatisticsParameter> ReadStatisticsParameters()
		{
			List<StatisticsParameter> res = new List<StatisticsParameter>();
			object obj;
			if (!m_Device.SendReadMultipleCan29Msg((short)m_Device.CanNodeAddress, 16, 21, 0xa0, 96, null, out obj, m_Device.CanProcID, 0))
			{
				return res;
			}
			object[] params_ = (object[])obj;
			// The last element is the closing answer, no record.
			for (int i = 0; i < params_.Length - 1; i++)
			{
				byte[] record = (byte[])params_[i];
				StatisticsParameter descr = new StatisticsParameter();
				descr.DeviceCanAddress = record[0];
				descr.DeviceID = record[1];
				descr.IsCurrentParameter = record[10] == 1;
				descr.ParameterID = record[11];
				descr.ParameterValue = (uint)MTBTool.ConvertCan29ULong(record, 12);
				descr.ParameterLimit = MTBTool.ConvertCan29ULong(record, 16);
				descr.ParameterDescription = MTBTool.ConvertCan29String(record, 20);
				res.Add(descr);
			}
			return res;
		}

		public string GetComponentInfoXML()
		{
			StringBuilder xml = new StringBuilder();
			foreach (StatisticsParameter param in ReadStatisticsParameters())
			{
				string name;
				if (!m_Branches.TryGetValue((UInt16)(param.DeviceCanAddress * 256 + param.DeviceID), out name))
				{
					name = "(CAN addr.: 0x" + param.DeviceCanAddress.ToString("X2") + "/DevId: 0x" + param.DeviceID.ToString("X2") + ")";
				}
				xml.AppendFormat("<Component ComponentName='{0}'><StatisticsInfo{1} Description='{2}'><Value>{3}</Value><MaxValue>{4}</MaxValue></StatisticsInfo{1}></Component>",
					name, param.IsCurrentParameter ? "Current" : "Exchanged", param.ParameterDescription, param.ParameterValue, param.ParameterLimit);
			}
			return xml.ToString();
		}
	}
}
