using System;
using System.Collections;
using System.Reflection;
using System.Xml;

using log4net;

using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// This class implements the functionality of the MTBReflectorChanger component of the solution Microscope Kernel for Can29 backplane microscopes.
	/// </summary>
	public class MTBCtrlReflectorChangerAxioscopeLab : MTBCtrlCan29StandAloneChanger, IMTBReflectorChanger
	{
		/// <summary>
		/// Reference to the Logger object for this class.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Hashtable holding the entries for the descriptors 16 to 23, 32 and 48 to 52 and 101. These descriptors are read from one
		/// reflector during initialization from hardware.
		/// The reasons for using this hashtable are:
		/// 1. No need to implement a special method to get one of this descriptors
		/// 2. The values are only up to date in case the component is connected, than it is useful to hold these values in memory
		/// </summary>
		protected Hashtable m_DescriptorEntries;

		/// <summary>
		/// The associated microscope manager object
		/// </summary>
		private MTBCtrlMicroscopeManagerAxioscopeLab m_MicroscopeManager;

		/// <summary>
		/// Constructor for the class MTBCtrlReflectorChangerAxioscopeLab.
		/// </summary>
		/// <param name="device">the owner device of this object</param>
		public MTBCtrlReflectorChangerAxioscopeLab(MTBCtrlDevice device) : base(device)
		{
			// normally only with CAN ports the value 2 makes sense, but here it is for the changer
			m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
			m_DescriptorEntries = new Hashtable();
		}

		/// <summary>
		/// Updates the m_DescriptorEntries and creates element in case all necessary descriptors are there.
		/// </summary>
		/// <param name="position">the position of the changer element corrected by 1</param>
		/// <param name="msgBytes">the bytes of the descriptor message</param>
		protected void DescriptorChanged(short position, byte[] msgBytes)
		{
			// Entries are keyed by the descriptor number in byte 2. A new message overwrites the
			// previous value for that number.
			m_DescriptorEntries[(int)msgBytes[2]] = new MTBCan29Descriptor(msgBytes);
			// the descriptor 17 is the last one to be changed by the servlets, so we try to create the element only here
			if ((msgBytes[2]) == 17)
			{
				string id = ((MTBCan29Descriptor)(m_DescriptorEntries[17])).StringVal;
				// Without descriptor 19 the type stays "None". CreateReflectorType maps this to a
				// plain changer element when there is no configuration entry.
				string descrType = "None";
				// in the case of descriptor None we do not have this descriptor 19 (StrElementType)
				if (m_DescriptorEntries.ContainsKey(19))
				{
					descrType = ((MTBCan29Descriptor)(m_DescriptorEntries[19])).StringVal;
				}
				// readNewNames is true, so a configured reflector takes its long name from
				// descriptor 16 if it has arrived. Otherwise the name is read from the device.
				CreateReflectorType(descrType, id, m_DescriptorEntries, position, true);
			}
		}

		/// <summary>
		/// "Creates" a reflector or a changer element. Actually the element is retrieved from the local configuration file.
		/// </summary>
		/// <param name="reflType">type of the reflector or changer element to be created</param>
		/// <param name="id">ID of the reflector or changer element to be created (['Reflector.none', 'Reflector.000000-0000.000', 'Changer.000000-0000.000'])</param>
		/// <param name="descriptorEntries">descriptor entries to try to create an reflector or changer element (only in case of errors)</param>
		/// <param name="position">the the position of the changer element corrected by 1</param>
		/// <param name="readNewNames">flag to switch in using the miniature names from the descriptors (queued message service or init from hardware) in case the
		/// local configuration has no entry for the specified reflector or changer. This is a workaround for changing the miniature of a reflector while Reflector Management
		/// program is active.</param>
		/// <returns>flag telling whether the element could be created or not</returns>
		protected bool CreateReflectorType(string reflType, string id, Hashtable descriptorEntries, short position, bool readNewNames)
		{
			XmlNode node = null;
			// A null ID skips the configuration lookup and leaves only the descriptor path below.
			// The second pass in InitFromHardware relies on this.
			if (id != null)
			{
				// The placeholder IDs are looked up under the empty ID rather than under their
				// own text.
				if ((id == "Reflector.000000-0000-000")
					|| (id == "Reflector.000000-0000.000")
					|| (id == "Reflector.none"))
				{
					id = String.Empty;
				}

				node = m_Device.Root.Configuration.ReadXMLComponentsNode("MTBComponents_Reflectors.xml", "Reflector", id);
			}

			MTBCtrlChangerElement elem = null;
			if (node != null)
			{
				elem = CreateElementFromXML(position, node);
				if ((elem != null)
					&& readNewNames
					&& (elem is MTBCtrlReflector)
					)
				{
					// read latest version of descriptor 16 to see potential changes in MicroManager
					MTBCtrlReflector refl = (MTBCtrlReflector)elem;
					// Descriptor 16 is taken from the table when present. Otherwise it is read
					// directly from this position's base, 5377 + position.
					if ((descriptorEntries == null) || !(descriptorEntries.ContainsKey(16)))
					{
						// Names
						// read direct
						byte[] res = (byte[])(m_MicroscopeManager.Device as MTBCtrlCan29Device).ReadDescriptor(true, (short)(5377 + position), (byte)(16), null);
						refl.LongName = MTBTool.ConvertCan29String(res, 4);
					}
					else
					{
						refl.LongName = ((MTBCan29Descriptor)(descriptorEntries[16])).StringVal;
					}

					// Constructed names
					refl.BuildName();
				}
			}
			else
			{
				// Without descriptors there is nothing to build from, so a missing configuration
				// entry makes the method return false. reflType is only read inside this branch,
				// so it may be null when descriptorEntries is null.
				if (descriptorEntries != null)
				{
					// Type matching ignores case and surrounding spaces. Unknown types are logged
					// and lead to a false return.
					switch (reflType.Trim().ToLower())
					{
						case "reflector":
							elem = new MTBCtrlReflectorCan29Stands(this, position, descriptorEntries); break;

						case "none":
							elem = new MTBCtrlChangerElementCan29Stands(this, position, descriptorEntries); break;

						case "contrast":
							elem = new MTBCtrlContrastCan29Stands(this, position, descriptorEntries); break;

						case "optovar":
							elem = new MTBCtrlOptovarCan29Stands(this, position, descriptorEntries); break;

						case "filter":
							elem = new MTBCtrlFilterReflectorCan29Stands(this, position, descriptorEntries); break;

						case "beamsplitter":
							elem = new MTBCtrlBeamSplitterCan29Stands(this, position, descriptorEntries); break;

						default:
							if (log.IsErrorEnabled)
							{
								log.Error("Reflector element with unknown type '" + reflType + "' could not be created.");
							}
							break;
					}
				}
			}

			// OnElementChanged runs only for a created element. It also updates the magnification
			// when the element is at the selected position.
			if (elem != null)
			{
				OnElementChanged(elem, true);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Analyzes the received message. For changer component internal use only.
		/// </summary>
		/// <param name="msgType">Defines whether this is a data package (CZCom_MessageType.CZCom_MessageType_CAN29), a service package (CZCom_MessageType.CZCom_MessageType_CAN29) or an error (CZCom_MessageType.CZCom_MessageType_CAN29)</param>
		/// <param name="destAddr">destination address, should be the address of the client or the manager</param>
		/// <param name="sourceAddr">source address, should be the one of the changer component</param>
		/// <param name="cmdClass">class for the command</param>
		/// <param name="cmdNr">command Nr</param>
		/// <param name="cmdSubNr">command sub Nr</param>
		/// <param name="PID">command PID</param>
		/// <param name="message">additional message/data (depends on the command cmdClass, cmdNr and cmdSubNr)</param>
		protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			// The base handler sees every message. The filters below only gate the
			// descriptor-change handling.
			byte[] ret = null;
			// Split message (cannot use m_BaseCan29Component.AnalyseMessage since we are interested also in descriptors changes from MicroManager)
			base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
			if (message != DBNull.Value)
			{
				ret = (byte[])message;
			}

			// check message type
			if ((msgType != CZCom_MessageType.CZCom_MessageType_CAN29)
				// check client address
				|| (sourceAddr != 25)
				// check command number
				|| (cmdNr != 21))
			{
				return;
			}

			if ((cmdClass == 7)
				&& (cmdSubNr == 4))
			{
				object[] objs = MTBTool.ConvertCan29Data(ret, new Type[] { typeof(short), typeof(byte) });
				// The first field is the descriptor base. Bases 5377 to 5380 map to positions 0 to
				// 3, and all other bases are ignored.
				switch ((short)objs[0])
				{
					// Those descriptors handle directly the changer elements
					case 5377:
					case 5378:
					case 5379:
					case 5380:
						DescriptorChanged((short)((short)objs[0] - 5377), ret);
						break;

					default:
						break;
				}
			}
		}

		/// <summary>
		/// This function is called after the configuration and the device is initialized.
		/// Child implementations must call this function to be sure that all internal configs are done.
		/// </summary>
		public override void Init()
		{
			base.Init();

			// m_MicroscopeManager is set only here. InitFromHardware and the direct descriptor-16
			// read in CreateReflectorType use its device, so Init must run before them.
			m_MicroscopeManager = (MTBCtrlMicroscopeManagerAxioscopeLab)m_Device.Root.GetComponentFullConfig("MTBMicroscopeManager");
		}

		/// <summary>
		/// Initializes the component with the data of the hardware.
		/// </summary>
		/// <returns>flag indicating whether the inizialization was ok or not</returns>
		/// <exception cref="MTBException">MTB standard exception</exception>
		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware())
			{
				return false;
			}

			try
			{
				// A simulated device reads nothing, and no elements are created here.
				if (!(m_Device.Simulated))
				{
					// go through all positions and read the ID (descriptor 17)
					for (short i = 0; i < m_MaxPosition; i++)
					{
						// Each position has its own descriptor base: position 0 uses 5377 and
						// position 3 uses 5380. These match the bases accepted in AnalyseMessage.
						ushort descrBase = (ushort)(5377 + i);
						byte[] res = (byte[])(m_MicroscopeManager.Device as MTBCtrlCan29Device).ReadDescriptor(true, (short)(descrBase), (byte)(17), null);
						string id = MTBTool.ConvertCan29String(res, 4);

						// The first pass looks the ID up only in the configuration. A null type
						// and a null descriptor table skip the descriptor fallback in
						// CreateReflectorType.
						bool elementCreated = CreateReflectorType(null, id, null, i, true);
						// When the configuration has no entry, all descriptors of this position
						// are read into m_DescriptorEntries. The table is cleared first so that
						// entries from an earlier position do not mix in.
						if (!elementCreated)
						{
							// reflector could not be created from the configuration according to its ID, so read all descriptors from hardware to create it
							m_DescriptorEntries.Clear();

							// read decriptor 17 (out of init from hardware process)
							m_DescriptorEntries[17] = new MTBCan29Descriptor(res);

							// prefetch descriptors 16 to 22
							for (int ind = 0; ind <= 6; ind++)
							{
								// ind 1 is descriptor 17, which is already held from the ID read.
								// The loop fills 16 and 18 to 22, including 19, which the type
								// switch below needs.
								if (ind == 1)
								{
									// skip descriptor 17, it was read already
									continue;
								}
								res = (byte[])(m_MicroscopeManager.Device as MTBCtrlCan29Device).ReadDescriptor(true, (short)(descrBase), (byte)(16 + ind), null);
								m_DescriptorEntries[16 + ind] = new MTBCan29Descriptor(res);
							}

							string reflType = ((MTBCan29Descriptor)(m_DescriptorEntries[19])).StringVal;
							switch (reflType.Trim().ToLower())
							{
								case "reflector":
									for (int ind = 0; ind < 4; ind++)
									{
										for (int subind = 0; subind < 5; subind++)
										{
											// Reflectors carry four blocks of five descriptors,
											// spaced 16 apart: 48-52, 64-68, 80-84 and 96-100.
											// Example: ind 2, subind 3 gives 80 + 3 = 83.
											res = (byte[])(m_MicroscopeManager.Device as MTBCtrlCan29Device).ReadDescriptor(true, (short)(descrBase), (byte)(48 + ind * 16 + subind), null);
											m_DescriptorEntries[48 + ind * 16 + subind] = new MTBCan29Descriptor(res);
										}
									}

									// prefetch descriptor 101
									res = (byte[])(m_MicroscopeManager.Device as MTBCtrlCan29Device).ReadDescriptor(true, (short)(descrBase), (byte)(101), null);
									m_DescriptorEntries[101] = new MTBCan29Descriptor(res);
									break;

								case "none":
									break;

								case "contrast":
									for (int ind = 0; ind < 5; ind++)
									{
										// Contrast elements use descriptors 33 to 37.
										res = (byte[])(m_MicroscopeManager.Device as MTBCtrlCan29Device).ReadDescriptor(true, (short)(descrBase), (byte)(33 + ind), null);
										m_DescriptorEntries[33 + ind] = new MTBCan29Descriptor(res);
									}
									break;

								case "optovar":
									res = (byte[])(m_MicroscopeManager.Device as MTBCtrlCan29Device).ReadDescriptor(true, (short)(descrBase), (byte)(32), null);
									m_DescriptorEntries[32] = new MTBCan29Descriptor(res);
									break;

								case "filter": // same descriptors as none
									break;

								case "beamsplitter":
									for (int ind = 0; ind < 6; ind++)
									{
										// Beam splitters use descriptors 38 to 43.
										res = (byte[])(m_MicroscopeManager.Device as MTBCtrlCan29Device).ReadDescriptor(true, (short)(descrBase), (byte)(38 + ind), null);
										m_DescriptorEntries[38 + ind] = new MTBCan29Descriptor(res);
									}
									break;

								default:
									if (log.IsErrorEnabled)
									{
										log.Error("Reflector element with unknown type '" + reflType + "' could not be read.");
									}
									break;
							}

							// the element is somehow not in the configuration, so it is purely virtual and changeable
							if (!CreateReflectorType(reflType, null, m_DescriptorEntries, i, false))
							{
								// the element could not be created because of some dependency missing
								if (log.IsErrorEnabled)
								{
									// This is reached when the descriptor path also yields no
									// element, for example for an unknown type. The loop then goes
									// on with the next position.
									log.Error("Error: Not possible to create reflector at position " + i);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure at any position aborts the remaining positions. It surfaces as an
				// MTBException, with the original exception as the inner one.
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.ControlWareMissMatch, ex);
			}

			return true;
		}

		/// <summary>
		/// This function notifies that an element was changed. We request from our component manager
		/// the magnification values if we are the current optical path or to clear it if we are not the current one.
		/// </summary>
		/// <param name="elem">the element that has been changed</param>
		/// <param name="enableEvents">flag to specify if events should be fired or not</param>
		public override void OnElementChanged(MTBCtrlChangerElement elem, bool enableEvents)
		{
			if (elem != null)
			{
				// absolute position is relative position + 1
				int pos = elem.Position + 1;
				// Element positions are zero-based and m_Position is one-based, so this acts only
				// when the changed element sits at the selected position. For example, element 2
				// matches m_Position 3.
				if ((pos > 0) && (pos == m_Position))
				{
					// if selected position changed we update the current magnification
					double oldMagnOpt = 1; double newMagn = 1;
					lock (MagnificationParametersSynchronizer)
					{
						// The total carries the factor of the optovar in use, which is kept in
						// OptovarMagnification. Dividing that factor out and multiplying by the
						// new one swaps it. Example: a total of 50 with factor 1.25 gives 40, and
						// a new optovar of 1.6 gives 64. A non-optovar element leaves newMagn at
						// 1, so the previous factor is removed.
						oldMagnOpt = m_MagnificationParameters.OptovarMagnification;
						if (elem is MTBCtrlOptovar)
						{
							newMagn = ((MTBCtrlOptovar)elem).Magnification;
						}

						// we take the total and divide it by the last optovar magnification (which is so built in)
						double totalMagn = m_MagnificationParameters.TotalMagnification / oldMagnOpt;
						// we than multiply it with the new one, this is necessay for the type optovar
						totalMagn *= newMagn;
						// save it
						m_MagnificationParameters.TotalMagnification = totalMagn;
						m_MagnificationParameters.OptovarMagnification = newMagn;
						base.UpdateTotalMagnification(m_MagnificationParameters);
					}
				}
			}

			base.OnElementChanged(elem, enableEvents);
		}

		/// <summary>
		/// This function is called to Notify all listeners that the position of the component was changed.
		/// </summary>
		/// <param name="nPosition">the new position</param>
		public override void OnPositionChanged(int nPosition)
		{
			// only in case the position is not the same as before
			if (nPosition == m_Position)
			{
				// An unchanged position returns before the base notification and the magnification
				// update.
				return;
			}

			base.OnPositionChanged(nPosition);
			if (nPosition >= 0)
			{
				double oldMagnOpt = 1; double newMagn = 1;
				lock (MagnificationParametersSynchronizer)
				{
					// This is the same swap of the optovar factor as in OnElementChanged. Position
					// 0 selects no element, so the factor falls back to 1.
					oldMagnOpt = m_MagnificationParameters.OptovarMagnification;
					if ((nPosition > 0) && (m_Elements[nPosition - 1] is MTBCtrlOptovar))
					{
						newMagn = ((MTBCtrlOptovar)(m_Elements[nPosition - 1])).Magnification;
					}

					double totalMagn = m_MagnificationParameters.TotalMagnification / oldMagnOpt;
					totalMagn *= newMagn;
					m_MagnificationParameters.TotalMagnification = totalMagn;
					m_MagnificationParameters.OptovarMagnification = newMagn;
					base.UpdateTotalMagnification(m_MagnificationParameters);
				}
			}
		}

		/// <summary>
		/// Sets the total magnification for the current optical path. Normally the doubler or optovar is asked. If we have another one, like a tube optic than we need to overwrite this handler.
		/// </summary>
		/// <param name="magnParams">the intermediate magnificationparameters that you want to update with your ones</param>
		public override void UpdateTotalMagnification(MagnificationParameters magnParams)
		{
			double magnOptovar = 1;
			lock (MagnificationParametersSynchronizer)
			{
				// We must take a look to our items. Which one is selected?
				if ((m_Position > 0) && (m_Elements[m_Position - 1] is MTBCtrlOptovar))
				{
					// m_Position is one-based, so element m_Position - 1 is the selected one. With
					// no optovar selected the factor stays 1 and the incoming total passes on
					// unchanged.
					magnOptovar = ((MTBCtrlOptovar)(m_Elements[m_Position - 1])).Magnification;
				}

				// adjust optovar magnification
				magnParams.TotalMagnification *= magnOptovar;
				magnParams.OptovarMagnification = magnOptovar;
				base.UpdateTotalMagnification(magnParams);
			}
		}
	}





	/// <summary>
	/// This class implements the functionality of the MTBDevice component of the solution Microscope Kernel for Can29 backplane microscopes.
	/// </summary>
	public class MTBCtrlDeviceAxioscopeLab : MTBCtrlCan29Device
	{
		/// <summary>
		/// Constructor for the class MTBCtrlDeviceAxioscopeLab.
		/// </summary>
		/// <param name="root">the applications root object to get the configuration</param>
		public MTBCtrlDeviceAxioscopeLab(MTBCtrlRoot root) : base(root)
		{
			// overwrite the default value from MTBCtrlCanPortDevice
			m_ApplicationNameDefine = "GEM";
		}
	}





	/// <summary>
	/// This class implements the functionality of the MTBMicroscopeManager component of the solution Microscope Kernel for Axioscope Lab microscopes.
	/// </summary>
	public class MTBCtrlMicroscopeManagerAxioscopeLab : MTBCtrlCan29MicroscopeManager
	{
		/// <summary>
		/// Constructor for the class MTBCtrlMicroscopeManagerAxioscopeLab.
		/// </summary>
		/// <param name="device">the owner device of this component</param>
		public MTBCtrlMicroscopeManagerAxioscopeLab(MTBCtrlDevice device)
			: base(device)
		{
			// This stand supports both corrections and their silent modes.
			m_HasParfocalCorrection = true;
			m_HasParfocalCorrectionSilentMode = true;
			m_HasParcentralCorrection = true;
			m_HasParcentralCorrectionSilentMode = true;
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
		protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			byte[] ret = null;
			if (message != DBNull.Value)
			{
				ret = (byte[])message;
			}

			// Only normal messages from this device's own CAN node with command 21 or 160 pass.
			// All of these are forwarded to the values object below, while the on/off handling
			// here takes only class 7, sub 4, command 21.
			if (((msgType == CZCom_MessageType.CZCom_MessageType_CAN29)
				&& ((sourceAddr == (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress)))
				&& ((cmdNr == 21)
					|| (cmdNr == 160)))
			{
				if ((cmdClass == 7)
					&& (cmdSubNr == 4)
					&& (cmdNr == 21))
				{
					object[] objs = MTBTool.ConvertCan29Data(ret, new Type[] { typeof(short), typeof(byte) });
					short nodeAddr = (short)objs[0];
					byte desNr = (byte)objs[1];
					MTBOnOff onOff;

					switch (nodeAddr)
					{
						// CmdRootCorrectionSettings
						case 4864:
							switch (desNr)
							{
								case 171:
									// Any nonzero byte counts as On here, whereas the Read methods
									// treat only 1 as On.
									onOff = ((byte)(ret[4]) == 0) ? MTBOnOff.Off : MTBOnOff.On;
									OnMTBParfocalCorrectionChangedEvent(onOff);
									m_ParfocalCorrectionOnOff = onOff;
									break;
								case 172:
									onOff = ((byte)(ret[4]) == 0) ? MTBOnOff.Off : MTBOnOff.On;
									OnMTBParfocalCorrectionSilentModeOnOffChangedEvent(onOff);
									m_ParfocalCorrectionSilentModeOnOff = onOff;
									break;
								case 173:
									onOff = ((byte)(ret[4]) == 0) ? MTBOnOff.Off : MTBOnOff.On;
									OnMTBParcentralCorrectionOnOffChangedEvent(onOff);
									m_ParcentralCorrectionOnOff = onOff;
									break;
								case 174:
									onOff = ((byte)(ret[4]) == 0) ? MTBOnOff.Off : MTBOnOff.On;
									OnMTBParcentralCorrectionSilentModeOnOffChangedEvent(onOff);
									m_ParcentralCorrectionSilentModeOnOff = onOff;
									break;
							}
							break;

						default:
							break;
					}
				}

				// delegate to parfocal/parcentral values
				// Avoid at start up because ReadParfocalCentralValues can take quite some time and could cause conflicts with the message delivery thread
				if (m_ParfocalParcentralValues != null)
				{
					((MTBParfocalParcentralValuesAxioscopeLab)m_ParfocalParcentralValues).AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
				}
			}
		}

		/// <summary>
		/// Creates the parfocal/parcentral values object
		/// </summary>
		/// <returns>flag indicating whether the creation was ok or not</returns>
		protected override bool CreateParfocalParcentralValues()
		{
			if (m_ParfocalParcentralValues == null)
			{
				// The object is created once. Later calls keep the existing object and still
				// return true.
				m_ParfocalParcentralValues = new MTBParfocalParcentralValuesAxioscopeLab(this);
			}

			return true;
		}

		/// <summary>
		/// Sends the command to set theParfocalCorrectionOnOff.
		/// </summary>
		/// <param name="onOff">the on/off status</param>
		protected override void SetParfocalCorrectionOnOffCmd(MTBOnOff onOff)
		{
			// The single write is bracketed in a write session named "MTBServer". On is written as
			// 1 and Off as 0.
			m_Device.BeginWriteSession("MTBServer");
			m_Device.WriteDescriptor("MTBServer", true, 4864, 171,
				(byte)((onOff == MTBOnOff.On) ? 1 : 0));
			m_Device.EndWriteSession("MTBServer");
		}

		/// <summary>
		/// Reads the ParfocalCorrectionOnOff from device.
		/// </summary>
		/// <returns>the on/off status</returns>
		protected override MTBOnOff ReadParfocalCorrectionOnOff()
		{
			byte onOff = (byte)(((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, (short)(4864), (byte)(171), typeof(byte)));
			return (onOff == 1) ? MTBOnOff.On : MTBOnOff.Off;
		}

		/// <summary>
		/// Sends the command to set ParfocalCorrectionSilentModeOnOff.
		/// </summary>
		/// <param name="onOff">the on/off status</param>
		protected override void SetParfocalCorrectionSilentModeOnOffCmd(MTBOnOff onOff)
		{
			m_Device.BeginWriteSession("MTBServer");
			m_Device.WriteDescriptor("MTBServer", true, 4864, 172,
				(byte)((onOff == MTBOnOff.On) ? 1 : 0));
			m_Device.EndWriteSession("MTBServer");
		}

		/// <summary>
		/// Reads the ParfocalCorrectionSilentModeOnOff from device.
		/// </summary>
		/// <returns>the on/off status</returns>
		protected override MTBOnOff ReadParfocalCorrectionSilentModeOnOff()
		{
			byte onOff = (byte)(((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, (short)(4864), (byte)(172), typeof(byte)));
			return (onOff == 1) ? MTBOnOff.On : MTBOnOff.Off;
		}

		/// <summary>
		/// Sends the command to set ParcentralCorrectionOnOff.
		/// </summary>
		/// <param name="onOff">the on/off status</param>
		protected override void SetParcentralCorrectionOnOffCmd(MTBOnOff onOff)
		{
			m_Device.BeginWriteSession("MTBServer");
			m_Device.WriteDescriptor("MTBServer", true, 4864, 173,
				(byte)((onOff == MTBOnOff.On) ? 1 : 0));
			m_Device.EndWriteSession("MTBServer");
		}

		/// <summary>
		/// Reads the ParcentralCorrectionOnOff from device.
		/// </summary>
		/// <returns>the on/off status</returns>
		protected override MTBOnOff ReadParcentralCorrectionOnOff()
		{
			byte onOff = (byte)(((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, (short)(4864), (byte)(173), typeof(byte)));
			return (onOff == 1) ? MTBOnOff.On : MTBOnOff.Off;
		}

		/// <summary>
		/// Sends the command to set ParcentralCorrectionSilentModeOnOff.
		/// </summary>
		/// <param name="onOff">the on/off status</param>
		protected override void SetParcentralCorrectionSilentModeOnOffCmd(MTBOnOff onOff)
		{
			m_Device.BeginWriteSession("MTBServer");
			m_Device.WriteDescriptor("MTBServer", true, 4864, 174,
				(byte)((onOff == MTBOnOff.On) ? 1 : 0));
			m_Device.EndWriteSession("MTBServer");
		}

		/// <summary>
		/// Reads the ParcentralCorrectionSilentModeOnOff from device.
		/// </summary>
		/// <returns>the on/off status</returns>
		protected override MTBOnOff ReadParcentralCorrectionSilentModeOnOff()
		{
			byte onOff = (byte)(((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, (short)(4864), (byte)(174), typeof(byte)));
			return (onOff == 1) ? MTBOnOff.On : MTBOnOff.Off;
		}

		/// <summary>
		/// Starts the monitoring for this component. Child components must overwrite this method and use it to enable or disable events.
		/// </summary>
		/// <param name="clientID">ID of the client that starts monitoring</param>
		/// <returns>true in case the monitoring does not need to be changed or the command was successful sent</returns>
		public override bool StartMonitoring(string clientID)
		{
			// If base refuses, no monitoring message is sent.
			if (!(base.StartMonitoring(clientID)))
			{
				return false;
			}

			// This is the start request for group 16, carrying this device's CanProcID.
			// StopMonitoring sends the same bytes with 0 in the first place.
			byte[] monitorInfo = { 1 /* start */, 0, 16 /* group no */, (byte)((MTBCtrlCanPortDevice)m_Device).CanProcID };

			if (!SendMessage((short)25, (short)160, (short)16 /*command sub-nr*/, monitorInfo))
			{
				return false;
			}

			// The four states are read after the monitoring request has been sent, so clients get
			// the current state once without waiting for a change message. A failed send returns
			// false before any of these reads.
			MTBOnOff onOff = ReadParfocalCorrectionOnOff();
			OnMTBParfocalCorrectionChangedEvent(onOff);
			m_ParfocalCorrectionOnOff = onOff;
			onOff = ReadParfocalCorrectionSilentModeOnOff();
			OnMTBParfocalCorrectionSilentModeOnOffChangedEvent(onOff);
			m_ParfocalCorrectionSilentModeOnOff = onOff;
			onOff = ReadParcentralCorrectionOnOff();
			OnMTBParcentralCorrectionOnOffChangedEvent(onOff);
			m_ParcentralCorrectionOnOff = onOff;
			onOff = ReadParcentralCorrectionSilentModeOnOff();
			OnMTBParcentralCorrectionSilentModeOnOffChangedEvent(onOff);
			m_ParcentralCorrectionSilentModeOnOff = onOff;

			return true;
		}

		/// <summary>
		/// Stops the monitoring for this component. Child components must overwrite this method and use it to enable or disable events.
		/// </summary>
		/// <param name="clientID">ID of the client that stops monitoring</param>
		/// <returns>true in case the monitoring does not need to be changed or the command was successful sent</returns>
		public override bool StopMonitoring(string clientID)
		{
			if (!(base.StopMonitoring(clientID)))
			{
				return false;
			}

			byte[] monitorInfo = { 0 /* stop */, 0, 16 /* group no */, (byte)((MTBCtrlCanPortDevice)m_Device).CanProcID };

			if (!SendMessage((short)25, (short)160, (short)16 /*command sub-nr*/, monitorInfo))
			{
				return false;
			}

			return true;
		}
	}





	/// <summary>
	/// This class implements the functionality of the MTBStage component of the solution Microscope Kernel for Axioscope Lab microscopes.
	/// </summary>
	public class MTBCtrlStageAxioscopeLab : MTBCtrlCan29Stage
	{
		/// <summary>
		/// Constructor for the class MTBCtrlStageAxioscopeLab.
		/// </summary>
		/// <param name="device">the owner device of this component</param>
		public MTBCtrlStageAxioscopeLab(MTBCtrlDevice device) : base(device)
		{
		}
	}
}
