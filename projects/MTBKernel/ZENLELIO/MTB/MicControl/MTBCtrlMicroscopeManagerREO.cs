using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Collections.Generic;

using BelbeNia;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;


namespace ZENLELIO.MTB.MicControl {
	/// <summary>
	/// Can29 MTBCtrlMicroscopeManager that supports REO.
	/// </summary>
	public class MTBCtrlMicroscopeManagerREO : MTBCtrlCan29MicroscopeManager, IMicroscopeManagerREO {

		protected MTBCtrlComponentREO m_BaseREOComponent;


		/// <summary>
		/// Zero-based position whose filter name was last requested. A name reply carries no
		/// position, so the reply is matched to its position through this field.
		/// </summary>
		private int m_LastReadFilterPos;
		private System.Threading.ManualResetEvent m_FilterNamesReadEvent;  // Monitors completion of filter reading.
		private REOFilterDataChangedDelegate m_FilterDataChanged;
		private REOObjectiveDataChangedDelegate m_ObjectiveDataChanged;


		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="device">The device on which this component is located.</param>
		public MTBCtrlMicroscopeManagerREO(MTBCtrlDevice device) : base(device) {
			// The REO component supplies the command number used both to address requests and to
			// filter incoming messages in AnalyseMessage.
			m_BaseREOComponent = new MTBCtrlComponentREO(this, 208);

			// Created unsignalled. It is set when the chain of position reads reaches position 4,
			// and StartReadFilters waits on it.
			m_FilterNamesReadEvent = new System.Threading.ManualResetEvent(false);
		}
		#endregion Constructor



		#region code for drive filter name and position
		/// <summary>
		/// Starts reading of single filter position (number 1-4) from Can bus.
		/// Sends data but will not wait until the answer returns.
		/// The answer is received by AnalyseMessage.
		/// </summary>
		/// <param name="position">Filter position number (1-4) to be read.</param>
		/// <returns>Successful.</returns>
		private bool StartReadFilterIndex (int position) {
			// checks whether filter position is valid
			if (position >= 1 && position <= 4) {
				byte[] data = { (byte)position };

				bool success = m_Device.CanPort.SendMessage (
					CZCom_MessageType.CZCom_MessageType_CAN29,       // Can Msg.Type
					(short)m_Device.CanNodeAddress,        // Destination address
					0x0010,                                // Source address
					0x0018,                                // CmdClass
					m_BaseREOComponent.CmdNr,              // CmdNr = component number
					53,                                    // CmdSubNr = read filter index
					m_Device.CanProcID,                    // Process ID
					data);                                 // Attach data
				return success;
			} else {
				return false;
			}
		}


		/// <summary>
		/// Starts reading of a REO filter name from CAN module.
		/// The answer is received by AnalyseMessage.
		/// </summary>
		/// <param name="filtIx">Index of the filter that is to be read.</param>
		/// <returns>Successful.</returns>
		private bool StartReadFilterName (int filtIx) {
		if (filtIx < 0 ||
			(filtIx >= 252 && filtIx <= 255)) {
			return false;
		} else {
			byte[] data = { (byte)filtIx};

			bool success = m_Device.CanPort.SendMessage (
				CZCom_MessageType.CZCom_MessageType_CAN29,           // Can Msg.Type
				(short)m_Device.CanNodeAddress,            // Destination address
				0x0010,                                    // Source address
				0x0018,                                    // CmdClass
				m_BaseREOComponent.CmdNr,                  // CmdNr = component number
				0x38,                                      // CmdSubNr = read filter name
				m_Device.CanProcID,                        // Process ID
				data);                                     // Attach data
			return success;
		}
	}


		#endregion code for drive filter name and position


		/// <summary>
		/// Instantiates the event.
		/// </summary>
		/// <param name="filterIx">Index of the reflector position.</param>
		/// <param name="filterData">XmlNode for filter information.</param>
		private void OnREOFilterDataChanged (int filterIx, XmlNode filterData) {
			// Copying to a local is not needed here, because the add and remove accessors are
			// synchronized on this instance.
			if (m_FilterDataChanged != null) {
				m_FilterDataChanged(filterIx, filterData);
			}
		}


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
		protected override void AnalyseMessage (CZCom_MessageType msgType, short destAddr, short sourceAddr,
			short cmdClass, short cmdNr, short cmdSubNr, short PID, object message) {

			// Get data from message if any.
			byte[] data = null;
			// DBNull marks a message without a data part, and data then stays null.
			if (message != DBNull.Value) {
				data = (byte[])message;  // pointer to data part of message
			}

			// Check type, source and component of message.
			if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != (short)m_Device.CanNodeAddress ||
				cmdNr != m_BaseREOComponent.CmdNr) {
				return;
			}

		switch (cmdClass) {

			case 7:               // Light
				switch (cmdSubNr) {
					// Bit 0x01 is OBJ and bit 0x02 is RFL, and no bit set means automatic. Bit
					// 0x08 is parfocal correction. For example, 0x0B gives OBJ|REFL with parfocal
					// correction ON.
					case 1: {     // Input mode
						MTBLightManagerModes mode = MTBLightManagerModes.None;
						if ((data[0] & 0x01) == 0x01) {
							mode |= MTBLightManagerModes.OBJ_ON_OFF;
						}
						if ((data[0] & 0x02) == 0x02) {
							mode |= MTBLightManagerModes.REFL_ON_OFF;
						}
						if (mode == MTBLightManagerModes.None) {
							mode = MTBLightManagerModes.Auto;
						}
						// The event is raised before the field is updated, so handlers still see
						// the previous value in m_LightManagerMode.
						OnMTBLightManagerModeChangedEvent(mode);
						m_LightManagerMode = mode;

						MTBOnOff onOff = (data[0] & 0x08) == 0x08 ?
							MTBOnOff.On : MTBOnOff.Off;
						OnMTBParfocalCorrectionChangedEvent(onOff);
						m_ParfocalCorrectionOnOff = onOff;
						break;
					}

					case 53:      // Filter changed
						// Any filter change restarts the whole name chain from position 1.
						StartReadFilterIndex(1);    // Starts filter reading from CAN
						break;

					case 59:      // Hardware key pressed
						// The key event fires only when data[1] is 0x01 and data[0] is 0x00, which
						// is always key 0.
						if (data[1] != 0x01) {
							return;
						}
						if (data[0] != 0x00) {
							return;
						}
						OnMTBKeyFunctionsExecuteEvent(0);
						break;
				}
				break;

			case 8:               // Instrument configuration
				switch (cmdSubNr) {
					case 53: {    // Filter index of a position
						int position = data[0];
						int filtIx = data[1];
						// An index of 252 or more carries no name. The empty reflector node is
						// reported, and the chain moves on without a name request.
						if (filtIx >= 252) {
							// No filter name is stored for this position.
							XmlNode emptyFilterNode = Device.Root.Configuration.ReadXMLComponentsNode(
								"", "REO_Reflector", "");
							if (emptyFilterNode != null) {
								// Positions on the bus are 1 to 4, but events use zero-based
								// indices 0 to 3.
								OnREOFilterDataChanged(position - 1, emptyFilterNode);
							}
							if (position < 4) {
								StartReadFilterIndex(position + 1);
							} else {
								m_FilterNamesReadEvent.Set();
							}
							break;
						}
						// Stored zero-based before the request, because the name reply reads it to
						// know which position it belongs to.
						m_LastReadFilterPos = position - 1;
						StartReadFilterName(filtIx);
						break;
					}

					case 56: {    // Filter name
						string filterName = MTBTool.ConvertCan29String(data, 1);
						// The name is cut at the first NUL only when the NUL is not at index 0.
						int nullCharIx = filterName.IndexOf('\0');
						if (nullCharIx > 0) {
							filterName = filterName.Remove(nullCharIx, (filterName.Length - nullCharIx));
						}
						if (m_LastReadFilterPos == -1) {
							m_FilterNamesReadEvent.Set();
							break;
						}
						XmlNode filterDataNode = Device.Root.Configuration.ReadXMLComponentsNode(
							"", "REO_Reflector", filterName);
						// Unknown filter: create a user component for it.
						if (filterDataNode == null) {
							string newUserComponent =
								MTBCreateUserComponents.REOReflector(new MTBCtrlUserReflectorREO(filterName));
							MTBCreateUserComponents.AddToUserComponentsFile(Device.Root.Configuration,
								newUserComponent);

							XmlDocument filtXmlCreator = new XmlDocument();
							filtXmlCreator.LoadXml(newUserComponent);
							filterDataNode = filtXmlCreator.DocumentElement.SelectSingleNode(
								"Configuration/Element");
						}
						if (filterDataNode != null) {
							OnREOFilterDataChanged(m_LastReadFilterPos, filterDataNode);
						}
						// The field is zero-based, so +2 gives the next one-based position. For
						// example, a stored 1 (position 2) requests position 3, and a stored 3
						// (position 4) ends the chain.
						if (m_LastReadFilterPos < 3) {
							StartReadFilterIndex(m_LastReadFilterPos + 2);
						} else {
							m_FilterNamesReadEvent.Set();
						}
						break;
					}
				}
				break;
		}
	}

		#region Microscope Manager



		public override bool InitFromHardware() {
			base.InitFromHardware();

			// Light manager mode.
			m_LightManagerMode = ReadLightManagerMode();

			// Key functions from application version 3.30 on.
			if (m_Device.ApplicationVersion > 3.299) {
				m_KeyCount = 1;
				m_HasLabeling = false;
			}


			// Parfocal correction from application version 3.40 on.
			if (m_Device.ApplicationVersion > 3.399) {
				m_HasParfocalCorrection = true;
			}
			return true;
		}





		/// <summary>
		/// Sets the light manager mode.
		/// </summary>
		/// <param name="mode">Light manager mode to be set.</param>
		protected override void SetLightManagerModeCmd (MTBLightManagerModes mode) {

			// A mode sharing no bit with the supported modes returns without sending anything or
			// raising an event.
			if ((mode & m_LightManagerModes) == (MTBLightManagerModes)MTBLightManagerModes.None) {
				return;	  // no OBJ and no RFL mode active
			}
			bool objSelected = false, reflSelected = false;
			if ((mode & (MTBLightManagerModes.OBJ_ON_OFF | MTBLightManagerModes.REFL_ON_OFF)) ==
				(MTBLightManagerModes.OBJ_ON_OFF | MTBLightManagerModes.REFL_ON_OFF)) {
				objSelected = true;
				reflSelected = true;
			} else if ((mode & MTBLightManagerModes.OBJ_ON_OFF) == MTBLightManagerModes.OBJ_ON_OFF) {
				objSelected = true;
			} else if ((mode & MTBLightManagerModes.REFL_ON_OFF) == MTBLightManagerModes.REFL_ON_OFF) {
				reflSelected = true;
			}
			// Automatic mode leaves both flags false, so 0 and 0 are sent. ReadLightManagerMode
			// maps that back to automatic.
			byte[] data = { (byte)(objSelected ? 0x01 : 0x00) };

			bool success = m_BaseREOComponent.SendMsg(MTBCmdSetModes.Default,
				25,
				64, data, null, new int[] { -1 });			// Input mode (OBJ)
			// If the OBJ write fails, the RFL write is not sent. The event and the field change
			// only after both writes succeed.
			if (!success) {
				return;
			}
			data = new byte[] { (byte)(reflSelected ? 0x01 : 0x00) };
			success = m_BaseREOComponent.SendMsg(MTBCmdSetModes.Default,
				25,
				65, data, null, new int[] { -1 });			// Input mode (RFL)
			if (!success) {
				return;
			}

			OnMTBLightManagerModeChangedEvent(mode);
			m_LightManagerMode = mode;
		}



		/// <summary>
		/// Reads the light manager mode.
		/// </summary>
		/// <returns>The light manager mode.</returns>
		protected override MTBLightManagerModes ReadLightManagerMode () {
			MTBLightManagerModes mode = MTBLightManagerModes.None;

			object answer;
			bool success = m_BaseREOComponent.SendReadMsg(24,
				64, null, out answer, 0, new int[] { -1 });   // OBJ mode
			// A failed read returns the bits gathered so far; a failure on the first read returns
			// NONE.
			if (!success) {
				return mode;
			}
			if (((byte[])answer)[0] != 0x00) {
				mode |= MTBLightManagerModes.OBJ_ON_OFF;
			}
			success = m_BaseREOComponent.SendReadMsg(24,
				65, null, out answer, 0, new int[] { -1 });  // RFL mode
			if (!success) {
				return mode;
			}
			if (((byte[])answer)[0] != 0x00) {
				mode |= MTBLightManagerModes.REFL_ON_OFF;
			}
			// The device reports automatic as neither bit set.
			if (mode == MTBLightManagerModes.None) {
				mode = MTBLightManagerModes.Auto;
			}
			return mode;
		}


		/// <summary>
		/// Sets the Refocus value.
		/// </summary>
		/// <param name="onOff">Refocus value to be set.</param>
		protected override void SetParfocalCorrectionOnOffCmd (MTBOnOff onOff) {

			byte[] data = { (byte)(onOff == MTBOnOff.On ? 0x01 : 0x00) };
			bool success = m_BaseREOComponent.SendMsg(MTBCmdSetModes.Default,
				25,
				74, data, null, new int[] { -1 });
			if (!success) {
				return;
			}

			OnMTBParfocalCorrectionChangedEvent(onOff);
			m_ParfocalCorrectionOnOff = onOff;
		}


		/// <summary>
		/// Reads the Refocus value.
		/// </summary>
		/// <returns>The refocus value.</returns>
		protected override MTBOnOff ReadParfocalCorrectionOnOff () {

			object answer;
			bool success = m_BaseREOComponent.SendReadMsg(24,
				74, null, out answer, 0, new int[] { -1 });
			// A failed read is reported as OFF.
			if (!success) {
				return MTBOnOff.Off;
			}
			MTBOnOff onOff = (((byte[])answer)[0] != 0x00) ? MTBOnOff.On : MTBOnOff.Off;
			return onOff;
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
			// The array starts zeroed, so a null or empty label sends 0. Only the exact string
			// "ReoSnap" sends 1.
			byte[] data = new byte[1];
			if (!string.IsNullOrEmpty(label)) {
				if (label == "ReoSnap") {
					data[0] = 0x01;
				} else {
					data[0] = 0x00;
				}
			}
			bool success = m_BaseREOComponent.SendMsg(MTBCmdSetModes.Default,
				25,
				60, data, null, new int[] { -1 });
		}


		/// <summary>
		/// Reads the key labels.
		/// </summary>
		/// <param name="keyIndex">The index of the key.</param>
		/// <returns>Key label.</returns>
		protected override string ReadKeyLabel (int keyIndex) {

			object answer;
			string label = string.Empty;
			bool success = m_BaseREOComponent.SendReadMsg(24,
				60, null, out answer, 0, new int[] { -1 });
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
		/// Starts reading of filters from microscope and waits for completion.
		/// </summary>
		/// <param name="numOfFilters">Number of filters.</param>
		/// <returns>Successful.</returns>
		public bool StartReadFilters (int numOfFilters) {
				// The reply chain runs in AnalyseMessage. This call only starts it at position 1
				// and then blocks for up to 10 s.
				m_FilterNamesReadEvent.Reset();
				StartReadFilterIndex(1);
				if (m_FilterNamesReadEvent.WaitOne(10000, false) == true) {    // Status for the REO filter reading completed
					// Reset after success so the next read waits for its own completion signal.
					m_FilterNamesReadEvent.Reset();
					return true;
				}
			TraceConfigChanged("Failed reading REO filters", "", "");

			return false;
		}


		/// <summary>
		/// Starts reading of objectives from microscope.
		/// </summary>
		/// <param name="numOfObjectives">Number of objectives.</param>
		/// <returns>Successful.</returns>
				public bool StartReadObjectives (int numOfObjectives) {

					return true;
				}


		public event REOFilterDataChangedDelegate REOFilterDataChangedEvent {

			// Synchronized accessors lock on this instance while the delegate is combined or
			// removed.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				this.m_FilterDataChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				this.m_FilterDataChanged -= value;
			}
		}

        public event REOObjectiveDataChangedDelegate REOObjectiveDataChangedEvent {

            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.m_ObjectiveDataChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.m_ObjectiveDataChanged -= value;
            }
        }
		#endregion IMicroscopeManagerREO



		#region IMTBMicroscopeStart

		/// <summary>
		/// A client wants to get events for this microscope manager. It is prepared.
		/// </summary>
		/// <param name="clientID">Unique client ID.</param>
		/// <returns>Successful.</returns>
		public override bool StartMonitoring (string clientID) {
			// The base is started first. If the REO component then fails, false is returned with
			// the base already started.
			if (!base.StartMonitoring(clientID)) {
				return false;
			}
			if (!m_BaseREOComponent.StartMonitoring(clientID)) {
				return false;
			}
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
			if (!m_BaseREOComponent.StopMonitoring(clientID)) {
				return false;
			}
			return true;
		}

		#endregion IMTBMicroscopeStart


		#region Overrides MTBComponent

		/// <summary>
		/// Releases all resources used by the REO Microscope Manager object.
		/// </summary>
		/// <param name="disposing">Indicates if resources are disposed already.</param>
		protected override void Dispose (bool disposing) {
			// base.Dispose runs in finally, so it runs even if closing the event throws. Unindent
			// is guarded by the same switch as Indent, so they stay paired.
			try {
				if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose) {
					Trace.WriteLine("Dispose", "MTBCtrlMicroscopeManagerREO");
					Trace.Indent();
				}
                m_FilterNamesReadEvent.Close();
			}
			finally {
				base.Dispose(disposing);
				if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose) {
					Trace.Unindent();
				}
			}
		}
		#endregion Overrides MTBComponent
	}
}
