using System;
using System.Diagnostics;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;	// MTBConnectionCenter: TraceSwitch, BaseDevice

using BelbeNia;
using Marshal = System.Runtime.InteropServices.Marshal;


namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Derived class for a objective turret. This class manages the CAN29 communication for the objective turret.
	/// </summary>
	public class MTBCtrlObjectiveChangerCan29Stands : MTBCtrlChangerCan29Stands, IMTBObjectiveChanger
	{
		#region Members

		/// <summary>Objective changer has a oil stop?</summary>
		private bool m_HasOilStop;
		/// <summary>Oil stop active or not?</summary>
		protected bool m_OilStopActive;
				
		/// <summary>Descriptor information about each element of the objective turret (name, type etc.). Hashtable of MTBCan29Descriptor objects.</summary>
		protected Dictionary<int, MTBCan29Descriptor> m_DescriptorEntries;

		#endregion

		#region Events

		private MTBObjectiveChangerOilStopChangedHandler MTBOilStopChangedHandler;
		/// <summary>MTBObjectiveChanger_OilStopChanged event</summary>
		public event MTBObjectiveChangerOilStopChangedHandler MTBOilStopChangedEvent
		{
			add	{ MTBOilStopChangedHandler += value; }
			remove { MTBOilStopChangedHandler -= value; }
		}

		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="device">Device object that these objective changer belongs to.</param>
		public MTBCtrlObjectiveChangerCan29Stands(MTBCtrlDevice device) : base(device)
		{
			m_HasOilStop = false;
			m_OilStopActive = false;
			
			m_DescriptorEntries = new Dictionary<int, MTBCan29Descriptor>();
		}
		#endregion

		#region Callbacks
		
		/// <summary> Callback method for oil stop changes. It fires the related C#-event. </summary>
		/// <param name="state">
		/// true: oil stop in --> navigator button is (permanently) red (more oil and no more objectives are needed). 
		/// false: oil stop out --> navigator button is white.
		/// </param>
		public void OnOilStopChanged(bool state)
		{
			// Calls with an unchanged state fire no event; a new state is kept for the next call.
			if (state == m_OilStopActive)
				return;
			m_OilStopActive = state;

			if (MTBOilStopChangedHandler != null)
			{
				// Each subscriber is started on its own, so one slow or failing handler does not
				// block the others.
				foreach (MTBObjectiveChangerOilStopChangedHandler del in MTBOilStopChangedHandler.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, del, state);
					}
					catch (Exception exception)
					{
						// A handler that throws when it is started is removed, so it is not called
						// again.
						MTBOilStopChangedHandler -= del;
						AsyncHelper.TraceEventException(exception, MTBOilStopChangedHandler);
					}
				}
			}
		}

		#endregion

		#region Private Methods


		/// <summary>
		/// Method must be called when a descriptor (name, type etc.) of a objective type has changed. Should be called by the analyse message method.
		/// </summary>
		/// <param name="msgBytes">Byte array of the CAN29 answer. This array contains the descriptor ID and the new descriptor value.</param>
		protected void DescriptorChanged(byte[] msgBytes)
		{
			// Each objective has a block of 16 descriptors that starts at 16 * (position + 1). For
			// example, descriptor 0x27 = 39 gives 39 / 16 - 1 = 1, which is position 1.
			short position = (short)(msgBytes[2] / 16 - 1);
			m_DescriptorEntries[(int)msgBytes[2]] = new MTBCan29Descriptor(msgBytes);	// save the new descripor in the hashtable
			// Only the name descriptor, at offset 23 from position * 16, rebuilds the element. Its
			// string starts at byte 4 of the message.
			if (msgBytes[2] - position * 16 == 23)	// names of the element (16 * position + 23 == 0x17) --> determines the type
			{
				string id = MTBTool.ConvertCan29String(msgBytes, 4);
				CreateObjectiveType(id, m_DescriptorEntries, position);
			}
		}
		

		
		/// <summary>
		/// Method to create the objective type.
		/// </summary>
		/// <param name="id">The hardware specific id of the element. Could be null, then a element with default properties will be created.</param>
		/// <param name="descriptorEntries">The element's property descriptor table. Could be null, then the type descriptors will be read from HW.</param>
		/// <param name="position">The position of the element in the turret.</param>
		/// <returns>true if successfull, false otherwise.</returns>
		protected bool CreateObjectiveType(string id, Dictionary<int, MTBCan29Descriptor> descriptorEntries, short position)
		{
			XmlNode objNode = null;
			if (id != null)
			{
				if (id == "Objective.000000-0000-000" || id == "Objective.none")	// there are 2 different "no objective" ids
					id = String.Empty;
				objNode = m_Device.Root.Configuration.ReadXMLComponentsNode(string.Empty, "Objective", id);
			}
			MTBCtrlChangerElement element = null;
			if (objNode != null)
			{
				// HW and XML file match --> create changer element from XML file
				element = CreateElementFromXML(position, objNode);
				if (element is MTBCtrlObjective)
				{
					// A configured objective is wrapped in a CAN29 objective and then updated from
					// the descriptor table, which is null during the first pass of
					// InitFromHardware.
					MTBCtrlObjectiveCan29Stands obj = new MTBCtrlObjectiveCan29Stands(this, position, (MTBCtrlObjective)element);
					obj.Update(descriptorEntries);	// update with device specific objective elements
					element = obj;
				}
			}
			else if (descriptorEntries != null)
			{
				MTBCtrlObjectiveCan29Stands obj = new MTBCtrlObjectiveCan29Stands(this, position, descriptorEntries);
				element = obj;
			}

			// set objective element:
			if (element != null)
			{
				OnElementChanged(element, true);
				return true;
			}
			else
			{
				return false;
			}
		}
		
		
		
		
		/// <summary>
		/// Callback method for messages that regard these class of changer.
		/// </summary>
		/// <param name="msgType">Type of the CAN29 message.</param>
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
			
			base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);

			if (message != System.DBNull.Value)
			{
				msgBytes = (byte[])message;
			}
			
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
						// Every objective uses the same instance 0x1410, so the position comes
						// from the descriptor number rather than from the instance.
						case 0x1410:	// 5136 // Descriptors changed for element 0
							DescriptorChanged(msgBytes);
							return;
						default:
							break;
					}
				}
			}
		}

		#endregion
	
		#region IMTBObjectiveChanger implementation

		/// <summary>
		/// InitFromXMl is called at the initialization of the system. The xml node contains the configuration 
		/// of this class element. If "toCompare" is not null the configuration must be compared.
		/// </summary>
		/// <param name="node">XML node with the configuratio data (from System_"device version".xml)</param>
		/// <param name="toCompare">object to compare</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
			{
				Trace.WriteLine("InitFromXML", "MTBCtrlObjectiveChangerCan29Stands");
				Trace.Indent();
			}

			base.InitFromXML(node, toCompare);

			// read element of this class specific configuration data
			try
			{
				XmlNode hasOilStopNode = node["HasOilStop"];
				if (hasOilStopNode != null)
				{
					string val = hasOilStopNode.InnerXml;
					// bool.Parse accepts only "True" or "False" without regard to case; any other
					// text becomes a config-file exception.
					m_HasOilStop = bool.Parse(val);
				}
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, "ObjectiveChangerCan29Stands \"" + Name + "\"");
			}

			// compare configuration
			if (toCompare != null && !ConfigurationHasChanged)
			{
				MTBCtrlObjectiveChangerCan29Stands comp = (MTBCtrlObjectiveChangerCan29Stands)toCompare;
				if (m_HasOilStop != comp.m_HasOilStop)
					ConfigurationHasChanged = true;
			}

			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
				Trace.Unindent();
		}
		#endregion

		#region Base Implementation

		/// <summary>
		/// Initializes the device: the "init" command with the DevIni flag is sent and then the init state must be checked (eBusy, eReset --> error)
		/// </summary>
		public override bool InitFromHardware()
		{
			if (base.InitFromHardware() == false)	// reads the position
				return false;
						
			try
			{
				if (!m_Device.Simulated)
				{
					for (short position = 0; position < m_MaxPosition; position++)
					{
						// Descriptor 23 in the block of this position holds the objective name.
						// For example, position 2 gives 23 + 32 = 55.
						int canSubinstance = 23 + position * 16;
						// read the name of the objective type. If in turret factory a standard type is found, than all the other descriptors can be used as well.
						byte[] descBytes = (byte[])(m_Device as MTBCtrlCan29Device).ReadDescriptor(true, (short)0x1410, (byte)canSubinstance, null);
						string id = MTBTool.ConvertCan29String(descBytes, 4);

						if (!CreateObjectiveType(id, null, position))
						{
							// read all available descriptors (number 16 to 29)
							m_DescriptorEntries.Clear();
							m_DescriptorEntries[23 + position * 16] = new MTBCan29Descriptor(descBytes);	// descriptor ObjectiveName, need for all newer devices to be able to decide which device it is
							// This reads offsets 0 to 13 of the block, which are descriptors 16 to
							// 29, and skips offset 7. The keys keep the position offset, as
							// MTBCtrlObjectiveCan29Stands reads them.
							for (int i = 0; i <= 13; i++)
							{
								if (i != 7)	// not the aperture descriptor
								{	// needed for all devices
									canSubinstance = 16 + position * 16 + i;
									descBytes = (byte[])(m_Device as MTBCtrlCan29Device).ReadDescriptor(true, (short)0x1410, (byte)canSubinstance, null);
									m_DescriptorEntries[canSubinstance] = new MTBCan29Descriptor(descBytes);
								}
							}
							if (!CreateObjectiveType(null, m_DescriptorEntries, position))
								if (MTBConnectionCenter.MTBTraceSwitch.TraceError)
									Trace.WriteLine("Error: Not possible to create objective at position "+position, "MTBCtrlObjectiveChangerCan29Stands");
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.ControlWareMissMatch, ex);
			}
			
			return true;
		}


		
		/// <summary>Position Changed callback: objective magnification / optovar magnification is multiplied/devided to/from the total magnification.</summary>
		/// <param name="nPosition">New position.</param>
		public override void OnPositionChanged(int nPosition)
		{
			if (nPosition == m_Position)
				return;

			base.OnPositionChanged(nPosition);
			
			if (nPosition >= 0)
			{
				double oldOptovarMagnification = 1;
				double newOptovarMagnification = 1;
				// -1 is the aperture sent on when the new position holds no objective.
				double newAperture = -1;

				// optovars are subtracted and added since the optovar magnification is already included in the objective magnification.
				if (m_Position > 0)
				{
					if (m_Elements[m_Position - 1] is MTBCtrlObjective)
					{
						oldOptovarMagnification = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Magnification;
					}
				}
				if (nPosition > 0)
				{
					if (m_Elements[nPosition - 1] is MTBCtrlObjective)
					{
						newOptovarMagnification = ((MTBCtrlObjective)m_Elements[nPosition - 1]).Magnification;
						newAperture = ((MTBCtrlObjective)m_Elements[nPosition - 1]).Aperture;
					}
				}
				// The objective magnification is swapped the same way as an optovar factor. For
				// example, a total of 200 moving from 20x to 40x gives 400.
				double totalMagn = m_MagnificationParameters.TotalMagnification / oldOptovarMagnification * newOptovarMagnification;
				
				MagnificationParameters magnParams = m_MagnificationParameters;
				magnParams.TotalMagnification = totalMagn;
				// The aperture is replaced, not combined, because only one objective is in the
				// light path at a time.
				magnParams.ObjectiveNumericalAperture = newAperture;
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
			double newAperture = -1;

			if (m_Position > 0)
			{
				if (m_Elements[m_Position - 1] is MTBCtrlObjective)
				{
					optovarMagnification = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Magnification;
					newAperture = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Aperture;
				}
			}
			
			magnParams.TotalMagnification = magnParams.TotalMagnification * optovarMagnification;
			magnParams.ObjectiveNumericalAperture = newAperture;

			base.UpdateTotalMagnification(magnParams);				
		}

		#endregion

		#region Properties
		/// <summary> True if the changer has an oil stop. </summary>
		public bool HasOilStop
		{
			get { return m_HasOilStop; }
		}
		/// <summary> Oiul stop active or not? </summary>
		public bool OilStopActive
		{
			get { return m_OilStopActive; }
			set { m_OilStopActive = value; }
		}
		#endregion
		#region IMTBObjectiveChanger Implementation
		string IMTBObjectiveChanger.GetUniqueNameFromName(string name)
		{
			return base.GetUniqueNameFromName(name);
		}
		#endregion


	}
}
