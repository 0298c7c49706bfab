using System;

using BelbeNia;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// This class is responsible for the parfocal and parcentral values.
	/// </summary>
	public class MTBParfocalParcentralValuesAxioscopeLab : MTBParfocalParcentralValues
	{
		/// <summary>
		/// Constructor for the class MTBParfocalParcentralValuesAxioscopeLab.
		/// </summary>
		/// <param name="microscopeManager">the owner microscope manager</param>
		public MTBParfocalParcentralValuesAxioscopeLab(MTBCtrlMicroscopeManager microscopeManager)
			: base(microscopeManager)
		{
		}

		/// <summary>
		/// Analyzes the received message. For use by derived components only.
		/// </summary>
		/// <param name="msgType">Defines whether this is a data package (CZCom_MessageType.CZCom_MessageType_CAN29), a service package (CZCom_MessageType.CZCom_MessageType_CAN29) or an error (CZCom_MessageType.CZCom_MessageType_CAN29)</param>
		/// <param name="destAddr">destination address, should be the address of the client or the manager</param>
		/// <param name="sourceAddr">source address, should be the one of the changer component</param>
		/// <param name="cmdClass">class for the command</param>
		/// <param name="cmdNr">command Nr</param>
		/// <param name="cmdSubNr">command sub Nr</param>
		/// <param name="PID">command PID</param>
		/// <param name="message">additional message/data (depends on the command cmdClass, cmdNr and cmdSubNr)</param>
		public void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			byte[] ret = null;
			if (message != DBNull.Value)
			{
				ret = (byte[])message;
			}

			// A message without a payload is dropped before any decoding.
			if ((ret == null) || (ret.Length == 0))
			{
				return;
			}

			if (((msgType == CZCom_MessageType.CZCom_MessageType_CAN29)
				&& ((sourceAddr == (short)((MTBCtrlCanPortDevice)m_OwnerMicroscopeManager.Device).CanNodeAddress)))
				&& ((cmdNr == 21)
					|| (cmdNr == 160)))
			{
                // Only class 7, sub 5, command 160 carries value changes. Other messages the
                // manager passes in are ignored.
                if ((cmdClass == 7)
                    && (cmdSubNr == 5)
                    && (cmdNr == 160))
				{
					object[] objs = MTBTool.ConvertCan29Data(ret, new Type[] { typeof(short), typeof(byte) });
					short nodeAddr = (short)objs[0];
					switch (nodeAddr)
					{
						// ParfocalFocus
						case 4352:
							// "normal" Parfocal positions
							if ((((byte)objs[1]) >= 65)
								&& (((byte)objs[1]) <= 70))
							{
								// Descriptors 65 to 70 hold the parfocal values for positions 1 to
								// 6, so 67 gives position 3. Parcentral X uses 145 to 150 and Y
								// uses 161 to 166 in the same way.
								int[] componentPositions = { ((byte)objs[1]) - 64 };
								int val = MTBTool.ConvertCan29Long(ret, 4);
								OnParfocalValueChangedEvent(componentPositions, val);
								// Slots 0, 1 and 2 of a position's values are parfocal, parcentral
								// X and parcentral Y. This is the same order that ReadValues
								// returns.
								m_Values[new ValuesKey(componentPositions)][0] = val;
							}
							// Parcentral X positions
							else if ((((byte)objs[1]) >= 145)
								&& (((byte)objs[1]) <= 150))
							{
								int[] componentPositions = { ((byte)objs[1]) - 144 };
								int val = MTBTool.ConvertCan29Long(ret, 4);
								OnParcentralXValueChangedEvent(componentPositions, val);
								m_Values[new ValuesKey(componentPositions)][1] = val;
							}
							// Parcentral Y positions
							else if ((((byte)objs[1]) >= 161)
								&& (((byte)objs[1]) <= 166))
							{
								int[] componentPositions = { ((byte)objs[1]) - 160 };
								int val = MTBTool.ConvertCan29Long(ret, 4);
								OnParcentralYValueChangedEvent(componentPositions, val);
								m_Values[new ValuesKey(componentPositions)][2] = val;
							}
							break;

						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Reads the values at given positions of the component from the device.
		/// </summary>
		/// <param name="componentPositions">the position of the changer component</param>
		/// <param name="values">the values to return</param>
		/// <returns>flag indicating whether the the method was successful or not</returns>
		protected override bool ReadValues(int[] componentPositions, out int[] values)
		{
			// Only the first entry of componentPositions is used. Position 1 reads descriptors 65,
			// 145 and 161.
			int val = (int)((MTBCtrlCan29Device)m_OwnerMicroscopeManager.Device).ReadDescriptor(true, (short)(4352), (byte)(65 + (componentPositions[0] - 1)), typeof(int));
			int valX = 0, valY = 0;
			// Without parcentral correction, X and Y are not read and are returned as 0.
			if (m_OwnerMicroscopeManager.HasParcentralCorrection)
			{
				valX = (int)((MTBCtrlCan29Device)m_OwnerMicroscopeManager.Device).ReadDescriptor(true, (short)(4352), (byte)(145 + (componentPositions[0] - 1)), typeof(int));
				valY = (int)((MTBCtrlCan29Device)m_OwnerMicroscopeManager.Device).ReadDescriptor(true, (short)(4352), (byte)(161 + (componentPositions[0] - 1)), typeof(int));
			}

			values = new int[] { val, valX, valY };
			return true;
		}

		/// <summary>
		/// Sends the command to set the values at given positions of the component.
		/// </summary>
		/// <param name="componentPositions">the position of the changer component</param>
		/// <param name="values">the new values</param>
		/// <returns>flag indicating whether the the method was successful or not</returns>
		protected override bool SetValuesCmd(int[] componentPositions, int[] values)
		{
			m_OwnerMicroscopeManager.Device.BeginWriteSession("MTBServer");
			// All writes go in one session. values[1] and values[2] are written only with
			// parcentral correction, and values must then hold three entries.
			m_OwnerMicroscopeManager.Device.WriteDescriptor("MTBServer", true, 4352, (byte)(65 + (componentPositions[0] - 1)), values[0]);
			if (m_OwnerMicroscopeManager.HasParcentralCorrection)
			{
				m_OwnerMicroscopeManager.Device.WriteDescriptor("MTBServer", true, 4352, (byte)(145 + (componentPositions[0] - 1)), values[1]);
				m_OwnerMicroscopeManager.Device.WriteDescriptor("MTBServer", true, 4352, (byte)(161 + (componentPositions[0] - 1)), values[2]);
			}

			m_OwnerMicroscopeManager.Device.EndWriteSession("MTBServer");
			return true;
		}
	}
}
