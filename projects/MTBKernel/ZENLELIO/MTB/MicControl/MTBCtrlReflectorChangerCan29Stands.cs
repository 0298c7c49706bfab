using System;
using System.Diagnostics;
using System.Xml;
using System.Collections;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;	// MTBConnectionCenter: TraceSwitch
using BelbeNia;

using Marshal = System.Runtime.InteropServices.Marshal;


namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Derived class for a reflector changer (turret of reflectors). This class manages the CAN29 communication for this turret.
	/// </summary>
	public class MTBCtrlReflectorChangerCan29Stands : MTBCtrlChangerCan29Stands, IMTBReflectorChanger
	{

		#region Members

		/// <summary>Descriptor information about each element of the turret (name, type etc.), "ident.xxx". Hashtable of MTBCan29Descriptor objects.</summary>
		protected Hashtable m_DescriptorEntries;

		#endregion


		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="device">Device object that these turret belongs to.</param>
		public MTBCtrlReflectorChangerCan29Stands(MTBCtrlDevice device) : base(device)
		{
			m_DescriptorEntries = new Hashtable();
		}

		#endregion


		#region Private Methods


		/// <summary>
		/// Method must be called when a descriptor (name, type etc.) of a turret element has changed. Should be called by the analyse message method.
		/// </summary>
		/// <param name="position">Position of the element in the turret.</param>
		/// <param name="msgBytes">Byte array of the CAN29 answer. This array contains the descriptor ID and the new descriptor value.</param>
		protected void DescriptorChanged(short position, byte[] msgBytes)
		{
			// Entries are keyed by the descriptor number in byte 2, so a later message with the
			// same number replaces the earlier one and the table keeps one value per descriptor.
			m_DescriptorEntries[(int)msgBytes[2]] = new MTBCan29Descriptor(msgBytes);	// save the new descripor in the hashtable
			// Only the type name descriptor triggers a rebuild of the element; other descriptors
			// are only stored until it arrives.
			if (msgBytes[2] == 0x11)	// short name of the type of the element (32 * (i-1) + 17 == 0x11) --> determines the type
			{
				string id = ((MTBCan29Descriptor)m_DescriptorEntries[0x11]).StringVal;
				// Stands at application version 0.806 or lower are built from the id alone with
				// names left untouched; newer stands pass the whole table so the element can be
				// built from it.
				if (m_Device.ApplicationVersion <= 0.806)
				{
					CreateReflectorType(null, id, null, position, false);
				}
				else
				{
                    // "None" is the fallback when the type descriptor 0x13 has not been received
                    // yet, which creates a plain element rather than failing the type switch.
                    string type = "None";
                    if (m_DescriptorEntries.ContainsKey(0x13)) {
                        type = ((MTBCan29Descriptor) m_DescriptorEntries[0x13]).StringVal;
                    }
					CreateReflectorType(type, id, m_DescriptorEntries, position, true);
				}
			}
		}
		

		
		/// <summary>
		/// Method to create the right turret element type (Reflector, Contrast, Beam Splitter etc...)
		/// </summary>
		/// <param name="reflType">The reflector type. Usually determined by descriptor "DES_Type". Could also be null, then the type will be
		/// determined with help of the id.</param>
		/// <param name="id">The hardware specific id of the element. Could be null, then a element with default properties will be created.</param>
		/// <param name="descriptorEntries">The element's property descriptor table. Could be null, then the type descriptors will be read from HW.</param>
		/// <param name="position">The position of the element in the turret.</param>
		/// <param name="readNewNames">Should the short and long name determined by the turret element descriptors or not?</param>
		/// <returns>true if successfull, false otherwise.</returns>
		protected bool CreateReflectorType(string reflType, string id, Hashtable descriptorEntries, short position, bool readNewNames)
		{
			XmlNode reflNode = null;
			if (id != null)
			{
				// Both "no reflector" ids become the empty string so that they look up the same
				// empty configuration entry.
				if (id == "Reflector.000000-0000-000" || id == "Reflector.none")	// there are 2 different "no reflector" ids
					id = String.Empty;
				reflNode = m_Device.Root.Configuration.ReadXMLComponentsNode("", "Reflector", id);
			}
			MTBCtrlChangerElement refl = null;
			if (reflNode != null)
			{
				// HW and XML file match --> create changer element from XML file
				refl = CreateElementFromXML(position, reflNode);
				// Long names are only read for reflectors; other element types from the
				// configuration keep their configured names.
				if (refl != null && refl is MTBCtrlReflector && readNewNames)
				{
					MTBCtrlReflector reflector = refl as MTBCtrlReflector;
					// get the reflector long name:
					if (descriptorEntries == null || !descriptorEntries.ContainsKey(0x10))
					{
						// The CAN instance is 0x1501 plus the zero-based position, so position 0
						// reads 0x1501 and position 9 reads 0x150A, matching the range handled in
						// AnalyseMessage.
						short canInstance = (short)(0x1501 + position);	// mutable parameter of the element
						byte[] descBytes = (byte[])(m_Device as MTBCtrlCan29Device).ReadDescriptor(true, canInstance, 0x10, null);
						reflector.LongName = MTBTool.ConvertCan29String(descBytes, 4);
					}
					else
					{
						reflector.LongName = ((MTBCan29Descriptor)descriptorEntries[0x10]).StringVal;	// descriptor with number 16
					}
					// BuildName must run after LongName is set, so the rebuilt name picks up the
					// new long name.
					reflector.BuildName();
				}
			}
			else
			{
				// create changer element from HW
				if (descriptorEntries != null)  // mikro columbo with Application Version >= 0.807 (before the refl entries must be read from HW)
				{
					// reflType must not be null here, because Trim would throw. Callers that pass
					// a descriptor table always pass a type as well.
					switch (reflType.Trim().ToLower())
					{
						case "reflector":
							refl = new MTBCtrlReflectorCan29Stands(this, position, descriptorEntries);
							break;
						case "none":
							refl = new MTBCtrlChangerElementCan29Stands(this, position, descriptorEntries);
							break;
						case "contrast":
							refl = new MTBCtrlContrastCan29Stands(this, position, descriptorEntries);
							break;
						case "optovar":
							refl = new MTBCtrlOptovarCan29Stands(this, position, descriptorEntries);
							break;
						case "filter":
							refl = new MTBCtrlFilterReflectorCan29Stands(this, position, descriptorEntries);
							break;
						case "beamsplitter":
							refl = new MTBCtrlBeamSplitterCan29Stands(this, position, descriptorEntries);
							break;
						default:
							if (MTBConnectionCenter.MTBTraceSwitch.TraceError)
								Trace.WriteLine("Reflector element with unknown type '" + reflType + "' could not be created.", "MTBCtrlReflectorChangerCan29Stands");
							break;
					}
				}
			}

			// set reflector element:
			if (refl != null)
			{
				// Both the configuration path and the hardware path end here, so every created
				// element is registered the same way. A false return means nothing was replaced.
				OnElementChanged(refl, true);
				return true;
			}
			else
			{
				return false;
			}
		}


				
		/// <summary>
		/// Callback method for CAN29 messages that regard these class of turret.
		/// </summary>
		/// <param name="msgType">Type of the message.</param>
		/// <param name="destAddr">Destination address of the CAN29 message.</param>
		/// <param name="sourceAddr">Source address of the CAN29 message.</param>
		/// <param name="cmdClass">Command class of the CAN29 message.</param>
		/// <param name="cmdNr">Command number of the CAN29 message.</param>
		/// <param name="cmdSubNr">Command sub number of the CAN29 message.</param>
		/// <param name="PID">Command GUID of CAN29 message.</param>
		/// <param name="message">Answer of the MCU.</param>
		protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			byte[] msgBytes = null;
			
			// The base class handles the message first, even when this class ignores it
			// afterwards.
			base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);

			// A DBNull message leaves msgBytes null.
			if (message != System.DBNull.Value)
			{
                msgBytes = (byte[])message;
			}
			
			// Only responses from this device's own CAN node are handled, and only for the
			// StatusChanged (161) and AnswerWithStatus (160) commands.
			if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 ||
				sourceAddr != m_Device.CanNodeAddress ||
				cmdNr != 161 && cmdNr != 160)	// StatusChanged || AnswerWithStatus
				return;

			if (cmdClass == 7 && cmdSubNr == 5)	// Mutable [PAR] 
			{
				object[] retValues = MTBTool.ConvertCan29Data(msgBytes, typeof(short), typeof(byte));
				if (cmdNr == 160)	// AnswerWithStatus
				{
					switch ((short)retValues[0])
					{
						case 0x1501: // 5377	// Descriptors changed for element 1..10
						case 0x1502: // 5378
						case 0x1503: // 5379
						case 0x1504: // 5380
						case 0x1505: // 5381
						case 0x1506: // 5382
						case 0x1507: // 5383
						case 0x1508: // 5384
						case 0x1509: // 5385
						case 0x150A: // 5386
							// The instance is turned back into a zero-based position, so 0x1503
							// gives position 2.
							DescriptorChanged((short)((short)retValues[0] - 0x1501), msgBytes);
							return;
						default:
							return;
					}
				}
			}
		}

		#endregion
	

		#region Methods

		/// <summary> Initializes the device: the "init" command with the DevIni flag is sent and then the init state must be checked (eBusy, eReset --> error)</summary>
		public override bool InitFromHardware()
		{
			if (base.InitFromHardware() == false)
				return false;
			
			try
			{
				if (!m_Device.Simulated)
				{
					// Each position is tried from the configuration file first, and the full
					// descriptor set is read from the hardware only if that fails.
					for (short position = 0; position < m_MaxPosition; position++)
					{
						short canInstance = (short)(0x1501 + position);
						// read the short name of the turret type. If in turret factory a standard type is found, than all the other descriptors can be used as well.
						byte[] descBytes = (byte[])(m_Device as MTBCtrlCan29Device).ReadDescriptor(true, canInstance, 0x11, null);
						string id = MTBTool.ConvertCan29String(descBytes, 4);

						// readNewNames is true here, so a configured reflector still gets its long
						// name from the hardware.
						if (!CreateReflectorType(null, id, null, position, true))
						{
							// read all available descriptors (number 16 to 22)
							m_DescriptorEntries.Clear();
							// The table is shared by all positions, so it is cleared for each one.
							// The type name read above is kept, so the table is complete for the
							// fallback.
							m_DescriptorEntries[0x11] = new MTBCan29Descriptor(descBytes);	// descriptor GeometricTypeName, need for all newer devices to be able to decide which device it is
							for (int i = 0; i < 7; i++)
							{	// ProcessFlag (number 1) not needed
								// The loop reads descriptors 0x10 to 0x16 and skips 0x11, which
								// was already read before the loop.
								if (i != 1)
								{
									descBytes = (byte[])(m_Device as MTBCtrlCan29Device).ReadDescriptor(true, canInstance, (byte)(0x10 + i), null);
									m_DescriptorEntries[0x10 + i] = new MTBCan29Descriptor(descBytes);
								}
							}

							// read additional descriptors (number 17 .. n):
							string reflType = ((MTBCan29Descriptor)m_DescriptorEntries[0x13]).StringVal;	// TypeDescriptor (number 19):
							switch (reflType.Trim().ToLower())
							{
								case "reflector":	// MultiStainFilter
									// The four groups are 16 apart and each group holds five
									// filter descriptors. For example, j=2 and k=3 gives 0x30 + 32
									// + 3 = 0x53.
									for (int j = 0; j < 4; j++)
									{	// 5 filter positions
										for (int k = 0; k < 5; k++)
										{
											descBytes = (byte[])(m_Device as MTBCtrlCan29Device).ReadDescriptor(true, canInstance, (byte)(0x30 + j * 16 + k), null);
											m_DescriptorEntries[0x30 + j * 16 + k] = new MTBCan29Descriptor(descBytes);
										}
									}
									descBytes = (byte[])(m_Device as MTBCtrlCan29Device).ReadDescriptor(true, canInstance, 0x65, null);
									m_DescriptorEntries[0x65] = new MTBCan29Descriptor(descBytes);
									break;
								case "contrast":	// Contrast
									for (int i = 0; i < 5; i++)
									{
										descBytes = (byte[])(m_Device as MTBCtrlCan29Device).ReadDescriptor(true, canInstance, (byte)(0x21 + i), null);
										m_DescriptorEntries[0x21 + i] = new MTBCan29Descriptor(descBytes);
									}
									break;
								case "optovar":	// Magnification
									descBytes = (byte[])(m_Device as MTBCtrlCan29Device).ReadDescriptor(true, canInstance, 0x20, null);
									m_DescriptorEntries[0x20] = new MTBCan29Descriptor(descBytes);
									break;
								case "beamsplitter":	// BeamSplitter
									for (int i = 0; i < 6; i++)
									{
										descBytes = (byte[])(m_Device as MTBCtrlCan29Device).ReadDescriptor(true, canInstance, (byte)(0x26 + i), null);
										m_DescriptorEntries[0x26 + i] = new MTBCan29Descriptor(descBytes);
									}
									break;
								case "none":	// NONE,
								case "filter":	// Filter
									break;
								default:	// nothing to do here
									if (MTBConnectionCenter.MTBTraceSwitch.TraceError)
										Trace.WriteLine("Reflector element with unknown type '" + reflType + "' could not be read.", "MTBCtrlReflectorChangerCan29Stands");
									break;
							}
							// The second attempt passes no id, so the configuration lookup is
							// skipped and the element is built only from the descriptors just
							// read.
							if (!CreateReflectorType(reflType, null, m_DescriptorEntries, position, false) && MTBConnectionCenter.MTBTraceSwitch.TraceError)
								Trace.WriteLine("Error: Not possible to create reflector at position "+position, "MTBCtrlReflectorChangerCan29Stands");
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception from a descriptor read or element creation stops the whole scan
				// and is rethrown as an init failure with the original as the inner exception.
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.ControlWareMissMatch, ex);
			}
			
			return true;
		}


		
		/// <summary>Position Changed callback: optovar magnification is added/subtracted from/to the total magnification.</summary>
		/// <param name="nPosition">New position.</param>
		public override void OnPositionChanged(int nPosition)
		{
			// A repeated position is ignored, so the magnification is never divided or multiplied
			// twice for the same move.
			if (nPosition == m_Position)
				return;

			base.OnPositionChanged(nPosition);

			// Negative positions leave the total magnification unchanged.
			if (nPosition >= 0)
			{
				double oldOptovarMagnification = 1;
				double newOptovarMagnification = 1;

				// optovars are subtracted and added since the optovar magnification is already included in the objective magnification.
				if (m_Position > 0)
				{
					// Positions are one-based and elements are zero-based, so position p is
					// element p-1. Position 0 and non-optovar elements count as a factor of 1.
					if (m_Elements[m_Position - 1] is MTBCtrlOptovar)
					{
						oldOptovarMagnification = ((MTBCtrlOptovar)m_Elements[m_Position - 1]).Magnification;
					}
				}
				if (nPosition > 0)
				{
					if (m_Elements[nPosition - 1] is MTBCtrlOptovar)
					{
						newOptovarMagnification = ((MTBCtrlOptovar)m_Elements[nPosition - 1]).Magnification;
					}
				}

				// The old factor is divided out and the new one multiplied in. For example, a
				// total of 100 moving from a 1.25 optovar to a 1.6 optovar gives 100 / 1.25 * 1.6
				// = 128.
				double totalMagn = m_MagnificationParameters.TotalMagnification / oldOptovarMagnification * newOptovarMagnification;
				
				// Only the total is replaced here; all other fields keep the stored parameters.
				MagnificationParameters magnParams = m_MagnificationParameters;
				magnParams.TotalMagnification = totalMagn;
				// total magnification has altered
				base.UpdateTotalMagnification(magnParams);
			}
		}


		
		/// <summary>Object is requested to update it's total magnification base don the given magnification parameters.</summary>
		/// <param name="magnParams">Current magnification parameters</param>
		public override void UpdateTotalMagnification(MagnificationParameters magnParams)
		{
			// optovars subtracted or added, since the optovar magnification is already included in the objective magnification.
			double optovarMagnification = 1;

			if (m_Position > 0)
			{
				if (m_Elements[m_Position - 1] is MTBCtrlOptovar)
				{
					optovarMagnification = ((MTBCtrlOptovar)m_Elements[m_Position - 1]).Magnification;
				}
			}

			// When a new total arrives from outside, this turret's current factor is multiplied in
			// once before the value is passed on.
			magnParams.TotalMagnification = magnParams.TotalMagnification * optovarMagnification;

			base.UpdateTotalMagnification(magnParams);				
		}

		#endregion


		#region IMTBReflectorChanger Implementation
		string IMTBReflectorChanger.GetUniqueNameFromName(string name)
		{
			return base.GetUniqueNameFromName(name);
		}
		#endregion
	}
}
