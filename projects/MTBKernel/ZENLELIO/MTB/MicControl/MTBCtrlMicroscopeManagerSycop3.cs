using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Xml;

using BelbeNia;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl {
	/// <summary>
	/// Can29 MTBCtrlMicroscopeManager for Sycop3.
	/// </summary>
	public class MTBCtrlMicroscopeManagerSycop3 : MTBCtrlCan29MicroscopeManager, IMicroscopeManagerREO {
		
		/// <summary>
		/// Mirror of the device's off-status word, where bit 0 set means the light is temporarily
		/// off. Writes change only bit 0 and send the whole word back.
		/// </summary>
		int m_OffStatus = 0;
		
		
		#region Constructor
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="device">The device on which this component is located.</param>
		public MTBCtrlMicroscopeManagerSycop3(MTBCtrlDevice device) : base(device) {
			
			// Capabilities are fixed here rather than read from the hardware.
			m_HasParfocalCorrection = true;
			m_HasDazzleProtection = false;
			m_HasLightManagerTemporaryOnOff = true;
			m_ContrastManagerModes = MTBContrastManagerModes.EXTERNFILTERTURRET;
			//Key functions
			m_KeyCount = 1;
			m_HasLabeling = false; 
		}
		#endregion Constructor
		
	#region OUT DataChanged

		/// <summary>
		/// Instantiates the event.
		/// </summary>
		/// <param name="filterIx">index of the filter.</param>
		/// <param name="filterData">XmlNode for filter information.</param>
		private void OnREOFilterDataChanged (int filterIx, XmlNode filterData) {
			if (REOFilterDataChangedEvent != null) {
				REOFilterDataChangedEvent(filterIx, filterData);
			}
		}
		/// <summary>
		/// Instantiates the event.
		/// </summary>
		/// <param name="position">Objective position.</param>
		/// <param name="objectiveData">XmlNode for objective information.</param>
		private void OnREOObjectiveChanged (short position, XmlNode objectiveData) {
			if (REOObjectiveDataChangedEvent != null) {
				REOObjectiveDataChangedEvent(position, objectiveData);
			}
		}
	#endregion

		#region General stuff

		/// <summary>
		/// Analyzes message received from base class socket.
		/// </summary>
		/// <param name="msgType">CAN message type.</param>
		/// <param name="destAddr">Destination address.</param>
		/// <param name="sourceAddr">Source address.</param>
		/// <param name="cmdClass">Command class.</param>
		/// <param name="cmdNr">Command number (component number).</param>
		/// <param name="cmdSubNr">Sub command number.</param>
		/// <param name="PID">Process ID.</param>
		/// <param name="message">Data that come with the CAN message.</param>
		protected override void AnalyseMessage (CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message) {
			byte[] data = null;
			if (message != DBNull.Value) {
				data = (byte[])message;
			}
			// Unlike the REO manager, messages are not filtered by command number. Any light-class
			// message from this node is handled.
			if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != (short)m_Device.CanNodeAddress) {
				return;
			}
			if (cmdClass != 7) {	// Light
				return;
			}
			switch (cmdSubNr) {
				case 4: {	// Descriptor changed
					// The descriptor id comes first, then the offset byte. The value bytes used
					// below start at data[4].
					object[] inputDataOrder = MTBTool.ConvertCan29Data(data, new Type[]{
						typeof(short),	// Descriptor
						typeof(byte)	// Descriptor offset
						});
					short descriptor = (short)inputDataOrder[0];
					byte offset = (byte)inputDataOrder[1];

					switch (descriptor) {
						case 0x1100: {	// Parfocal correction
							// Parfocal correction is the byte at offset 0x40. Notifications for
							// other offsets in this descriptor are ignored.
							if (offset != 0x40) {
								return;
							}
							MTBOnOff onOff = data[4] == 0x00 ?
								MTBOnOff.Off : MTBOnOff.On;
							OnMTBParfocalCorrectionChangedEvent(onOff);
							m_ParfocalCorrectionOnOff = onOff;
							break;
						}
						case 0x1400: {	// Objective names
							// Names sit in 32-byte slots starting at 0x10. For example, offset
							// 0x30 gives slot (0x30-0x10)/32 = 1. Offsets that are not on a slot
							// boundary are ignored.
							if ((offset - 0x10) % 32 == 0) {
								short position = (short)((offset - 0x10) / 32);
								string objectiveName = MTBTool.ConvertCan29String(data, 4);
								XmlNode objectiveNode = Device.Root.Configuration.ReadXMLComponentsNode("", objectiveName);
								// Names not found in the configuration are not reported.
								if (objectiveNode != null) {
									OnREOObjectiveChanged(position, objectiveNode);
								}
							}
							break;
						}
						case 0x1500: {	// Filter names
							if ((offset - 0x10) % 32 == 0) {
								short filterIx = (short)((offset - 0x10) / 32);
								string filterName = MTBTool.ConvertCan29String(data, 4);
								XmlNode filterNode = Device.Root.Configuration.ReadXMLComponentsNode("", filterName);
								if (filterNode != null) {
									OnREOFilterDataChanged(filterIx, filterNode);
								}
							}
							break;
						}
					}
					break;
				}
				case 59: {	// Hardware key pressed
					if (data[1] == 0x01) {
						if (data[0] == 0x00) {
							OnMTBKeyFunctionsExecuteEvent(0);
						}
					}
					break;
				}
				case 64: {	// Hardware switch state
					// The whole word replaces the mirror, so later writes keep the other bits the
					// device reported.
					m_OffStatus = MTBTool.ConvertCan29Long(data, 0);
					// Bit 0 set means the light is off.
					MTBOnOff lightManagerTemporaryOnOff = ((m_OffStatus & 0x01) == 0x01) ? MTBOnOff.Off : MTBOnOff.On;
					OnMTBLightManagerTemporaryOnOffChangedEvent(lightManagerTemporaryOnOff);
					m_LightManagerTemporaryOnOff = lightManagerTemporaryOnOff;
					break;
				}
			}
		}
		#endregion General stuff
		
		#region Microscope Manager


		/// <summary>
		/// Sets the temporary light off mode (bit 0: 0 - ON, 1 - OFF).
		/// </summary>
		/// <returns>Sucessful.</returns>
		private bool SetOffStatusCmd() {
			// The mirrored word is sent as unsigned, so the complete state is written, not just
			// bit 0.
			byte[] data = MTBTool.ConvertCan29Data(new object[] {(uint)m_OffStatus});
			
			return SendMessage(25,
				208,
				64,
				data);
		}

		/// <summary>
		/// Reads the temporary light off mode.
		/// </summary>
		/// <returns>Successful.</returns>
		private bool ReadOffStatus() {
			object answer;
			bool success = SendReadMessage(24,
				208,
				64,
				null,
				out answer);
			if (!success) {
				return false;
			}
			m_OffStatus = MTBTool.ConvertCan29Long((byte[])answer, 0);
			return true;
		}

		/// <summary>
		/// Sets the light manager temporary light off mode.
		/// </summary>
		/// <param name="onOff">Light off mode to be set.</param>
		protected override void SetLightManagerTemporaryOnOffCmd (MTBOnOff onOff) {
			// Only bit 0 is changed. The other bits come from the last read or notification.
			if (onOff == MTBOnOff.On) {
				m_OffStatus &= ~0x01;
			} else {
				m_OffStatus |= 0x01;
			}
			SetOffStatusCmd();
		}

		/// <summary>
		/// Reads the light manager temporary light off mode.
		/// </summary>
		/// <returns>Temporary light off mode.</returns>
		protected override MTBOnOff ReadLightManagerTemporaryOnOff () {
			if (!ReadOffStatus()) {
				// A failed read is reported as OFF.
				return MTBOnOff.Off;
			}
			if ((m_OffStatus & 0x01) == 0x01) {
				return MTBOnOff.Off;
			} else {
				return MTBOnOff.On;
			}
		}
		/// <summary>
		/// Sets the Refocus value.
		/// </summary>
		/// <param name="onOff">Refocus value to be set.</param>
		protected override void SetParfocalCorrectionOnOffCmd (MTBOnOff onOff) {
			((MTBCtrlCan29Device)m_Device).LockDescriptor(true);
			((MTBCtrlCan29Device)m_Device).WriteDescriptor(true, 0x1100, (byte)0x40, typeof(byte),
				(byte)(onOff == MTBOnOff.On ? 0x01 : 0x00));
			((MTBCtrlCan29Device)m_Device).UpdateDescriptor();
		}

		/// <summary>
		/// Reads the Refocus value.
		/// </summary>
		/// <returns>The refocus value.</returns>
		protected override MTBOnOff ReadParfocalCorrectionOnOff () {
			object descr = ((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, 0x1100, (byte)0x40, typeof(byte));
			// Any value other than 0x01 is treated as OFF.
			if ((byte)descr != 0x01) {
				return MTBOnOff.Off;
			}
			return MTBOnOff.On;
		}
		/// <summary>
		/// Sets the key labels.
		/// </summary>
		/// <param name="keyIndex">The index of the key.</param>
		/// <param name="label">The label to set.</param>
		public override void SetKeyLabelCmd (int keyIndex, string label) {
			if (keyIndex != 0) {
				return;
			}
			byte[] data = new byte[1];
			if (!string.IsNullOrEmpty(label)) {
				if (label == "ReoSnap") {
					data[0] = 0x01;
				} else {
					data[0] = 0x00;
				}
			}
			SendMessage(25, 208,
					60, data);
		}
		/// <summary>
		/// Reads the key labels.
		/// </summary>
		/// <param name="keyIndex">The index of the key.</param>
		/// <returns>Key label.</returns>
		protected override string ReadKeyLabel (int keyIndex) {
			object answer;
			string label = string.Empty;
			bool success = SendReadMessage(24, 208,
				60, null,
				out answer);
			if (!success) {
				return label;
			}
			if (((byte[])answer)[0] != 0x00) {
				label = "ReoSnap";
			}
			return label;
		}
		#endregion Microscope Manager
		
		
		#region IMicroscopeManagerREO
		/// <summary>
		/// Starts reading filters from microscope.
		/// </summary>
		/// <param name="numOfFilters">Number of filters.</param>
		/// <returns>Successful.</returns>
		public bool StartReadFilters (int numOfFilters) {
			try {
				if (!m_Device.Simulated) {   //if its a real device...
					// A simulated device reports no filters but still returns true. The slot
					// offset fits the byte cast only for i up to 7 (0x10 + 7*32 = 240).
					for (short i = 0; i < numOfFilters; i++) {
						int start = 0x10 + i * 32;    // offset of the filter name in the descriptor
						byte [] descrName= (byte[])((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, 0x1500, (byte)start, null);
						string filterName = MTBTool.ConvertCan29String(descrName, 4);
						XmlNode filterNode = Device.Root.Configuration.ReadXMLComponentsNode("", filterName);
						if (filterNode != null) {
							OnREOFilterDataChanged(i, filterNode);
						}
					}
				}
			} catch (Exception ex) {
				// Any read failure is rethrown as an MTB I/O exception with the cause attached.
				// Filters reported before the failure stay reported.
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
					MTBExceptionCode.ControlWareMissMatch, ex);
			}
			return true;
		}
		/// <summary>
		/// Starts reading objectives from microscope.
		/// </summary>
		/// <param name="numOfObjectives">Number of objectives.</param>
		/// <returns>Successful.</returns>
		public bool StartReadObjectives (int numOfObjectives) {
			try { 
				if (!m_Device.Simulated) {
					// Same slot layout as the filter names, but in descriptor 0x1400.
					for (short i = 0; i < numOfObjectives; i++) {
						int start = 0x10 + i * 32;
						byte[] descrName = (byte[])((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, 0x1400, (byte)start, null);
						string objectiveName = MTBTool.ConvertCan29String(descrName, 4);
						XmlNode objectiveNode = Device.Root.Configuration.ReadXMLComponentsNode("", objectiveName);
						if (objectiveNode != null) {
							OnREOObjectiveChanged(i, objectiveNode);
						}
					}
				}
			} catch (Exception ex) {
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
					MTBExceptionCode.ControlWareMissMatch, ex);
			}
			return true;
		}

		public event REOFilterDataChangedDelegate REOFilterDataChangedEvent;

		public event REOObjectiveDataChangedDelegate REOObjectiveDataChangedEvent;
		#endregion IMicroscopeManagerREO

		#region IMTBMicroscopeStart

		/// <summary>
		/// A client wants to get events for this microscope manager. It is prepared.
		/// </summary>
		/// <param name="clientID">Unique client ID.</param>
		/// <returns>Successful.</returns>
		public override bool StartMonitoring (string clientID) {
			if (!base.StartMonitoring(clientID)) {
				return false;
			}
			// The first byte is 1 to register and 0 to unregister in StopMonitoring. The rest is
			// identical in both messages.
			byte[] data = { 0x01, 0x00, 0x10, (byte)m_Device.CanProcID };
			
			if (!SendMessage(25, 208,
				16, data)) {
				return false;
			}
			
			// Current states are read once after registering, so a new client starts with values
			// without waiting for a notification.
			MTBOnOff onOff = ReadParfocalCorrectionOnOff();
			OnMTBParfocalCorrectionChangedEvent(onOff);
			m_ParfocalCorrectionOnOff = onOff;
			onOff = ReadLightManagerTemporaryOnOff();
			OnMTBLightManagerTemporaryOnOffChangedEvent(onOff);
			m_LightManagerTemporaryOnOff = onOff;
				
			return true;
		}
		/// <summary>
		/// A client wants to stop getting events for this component. Preparation is undone.
		/// </summary>
		/// <param name="clientID">Unique client ID.</param>
		/// <returns>Successful.</returns>
		public override bool StopMonitoring (string clientID) {
			if (!base.StopMonitoring(clientID)) {
				return false;
			}
			
			byte[] data = { 0x00, 0x00, 0x10, (byte)m_Device.CanProcID};
			if (!SendMessage(25, 208,
				16, data)) {
				return false;
			}
			
			return true;
		}
		#endregion IMTBMicroscopeStart

	}	// end class
} 
