using System;
using BelbeNia;
using ZENLELIO.MTB.Api;
using System.Xml;
using System.Diagnostics;
using System.Reflection;
using log4net;
using MTBInjection;
using System.Collections.Generic;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Objective changer class
    /// </summary>
    public class MTBCtrlObjectiveChangerAxioscopeLab : MTBCtrlCan29StandAloneChanger, IMTBObjectiveChanger
    {
        #region Fields
        static readonly ILog                                    log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private 	bool 						                m_HasOilStop;
        protected 	bool 						                m_OilStopActive;
		/// <summary>
		/// Keyed by the raw descriptor index, position * 16 + offset. A later read or message for
		/// the same index replaces the entry.
		/// </summary>
		protected   Dictionary<int,MTBCan29Descriptor>          m_DescriptorEntries;        
        MTBCtrlMicroscopeManagerAxioscopeLab                    m_MicroscopeManager         = null;

		/// <summary>
		/// The OilStopChanged event fires when the user changes the oilstop manually. 
		/// </summary>
		public event MTBObjectiveChangerOilStopChangedHandler       MTBOilStopChangedEvent;  // do not rename default event name: MTB specific

        #endregion

        #region Constructor/Destructor

		/// <summary>
		///  Constructor
		/// </summary>
		/// <param name="device">Device</param>
		public MTBCtrlObjectiveChangerAxioscopeLab(MTBCtrlDevice device) : base(device) 
        {
            //ms308_68195
			m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;

			m_HasOilStop = false;
			m_OilStopActive = false;

			m_DescriptorEntries = new Dictionary<int, MTBCan29Descriptor>();
        }
		#endregion

		/// <summary>
		/// Wird aufgerufen, wenn beim MTB der Ölstop verändert wird.
		/// </summary>
		/// <param name="state">true or false</param>
		public void OnOilStopChanged(bool state)
		{
			// A notification with the state already held raises no event.
			if (state == m_OilStopActive)
				return;

			m_OilStopActive = state;

			if (MTBOilStopChangedEvent != null)
			{
				// Each subscriber is dispatched on its own, so one failing dispatch does not stop
				// the rest. Removing a handler inside the loop is possible because the invocation
				// list is a snapshot.
				foreach (MTBObjectiveChangerOilStopChangedHandler del in MTBOilStopChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, del, new object[] { state });
					}
					catch (Exception ex)
					{
						MTBOilStopChangedEvent -= del;
						AsyncHelper.TraceEventException(ex, MTBOilStopChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// Process a descriptor chancged message
		/// </summary>
		/// <param name="msgBytes">Descriptor description</param>
		protected void DescriptorChanged(byte[] msgBytes)
		{
			// The position is derived from the descriptor index. For example, index 39 gives 39 /
			// 16 - 1 = 1, and its offset is 39 - 16 = 23.
			short position = (short)((msgBytes[2] / 16) - 1);

			// Every descriptor is stored before the offset check, so entries that arrived earlier
			// are ready when the id descriptor comes in.
			m_DescriptorEntries[(int)msgBytes[2]] = new MTBCan29Descriptor(msgBytes);

			// Only the id descriptor (offset 23) rebuilds the objective of its position.
			if ((msgBytes[2] - (position * 16)) == 23)
			{
				string id = MTBTool.ConvertCan29String(msgBytes, 4);
				CreateObjectiveType(id, m_DescriptorEntries, position);
			}
		}

		/// <summary>
		/// Creates the objective element of a position, from the objectives configuration file if the id is known,
		/// else from the descriptor entries.
		/// </summary>
		/// <param name="id">objective id (may be null)</param>
		/// <param name="descriptorEntries">descriptor entries read from the stand</param>
		/// <param name="position">position of the objective</param>
		/// <returns>true if an element was created</returns>
		protected bool CreateObjectiveType(string id, Dictionary<int, MTBCan29Descriptor> descriptorEntries, short position)
		{
			XmlNode node = null;

			// Without an id, the configuration file is not searched and the element is built from
			// descriptors alone.
			if (id != null)
				node = Device.Root.Configuration.ReadXMLComponentsNode("MTBComponents_Objectives.xml", "Objective", id);

			MTBCtrlChangerElement element = null;

			if (node != null)
			{
				element = CreateElementFromXML(position, node);

				// An element from the configuration file that is not an MTBCtrlObjective is used
				// unwrapped, without descriptor data.
				if (element is MTBCtrlObjective)
				{
                    MTBCtrlObjectiveCan29Stands newElement = new MTBCtrlObjectiveCan29Stands(this, position, (MTBCtrlObjective)element);

					newElement.Update(descriptorEntries);

					element = newElement;
				}
			}
			else
			{
				if (descriptorEntries != null)
                    element = new MTBCtrlObjectiveCan29Stands(this, position, descriptorEntries);
			}

			if (element != null)
			{
				// This also updates magnification and aperture when the position is the current
				// one.
				OnElementChanged(element, true);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Analysiert die von CAN eingehende Nachricht und übergibt diese der virtuellen Funktion zur Verarbeitung in
		/// MTBCtrlCan29StandAloneComponent.
		/// Arbeitet nur mit DMs und Statusbytes.
		/// <para>
		/// Mögliche Objekttypen: byte. Jede verarbeitete Nachricht besteht aus genau einem Byte. Der Baustein ist
		/// daher auf Static-Nachrichten beschränkt. ( -> Unterschied Write/Write2)
		/// </para>
		/// <para>
		/// Wurde eine Nachricht verarbeitet, wird TRUE zurückgegeben.
		/// </para>
		/// </summary>
		/// <param name="msgType">BSP file</param>
		/// <param name="destAddr">BSP file</param>
		/// <param name="sourceAddr">BSP file</param>
		/// <param name="cmdClass">BSP file</param>
		/// <param name="cmdNr">BSP file</param>
		/// <param name="cmdSubNr">BSP file</param>
		/// <param name="PID">BSP file</param>
		/// <param name="message">BSP file</param>
		protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			byte[] msgBytes = null;

			if (message != DBNull.Value)
				msgBytes = (byte[])message;
			// A DBNull or empty payload is ignored and never reaches the base class.
			if (msgBytes == null || (msgBytes.Length == 0))
				return;

			// Only direct messages from address 25 or from this device's own node pass, and only
			// with command 21 or 80.
			if (msgType == CZCom_MessageType.CZCom_MessageType_CAN29 && ((sourceAddr == 25) || (sourceAddr == (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress)))
			{
				switch (cmdNr)
				{
					case 21:
						break;
					case 80:
						break;
					default:
						return;
				}
			}
			else
			{
				return;
			}

			// Command 80 carries the CAN id in byte 0 and is handled only for this changer.
			if ((cmdNr == 80) && (msgBytes[0] != m_CanID))
				return;

			if (cmdClass == 7 && cmdNr == 21 && cmdSubNr == 4)
			{
				// The first Int16 of the payload is the status index. 0x1410 is the same index
				// read in InitFromHardware.
				Int16 statusIndex = (Int16)(MTBTool.ConvertCan29Data(msgBytes, new Type[] { typeof(Int16), typeof(byte) }) as object[])[0];

				if (statusIndex == 0x1410)
					DescriptorChanged(msgBytes);
			}

			// The base class still processes every message that gets this far, descriptor messages
			// included.
			base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
		}


		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML");
            }

			base.InitFromXML(node, toCompare);

			try
			{
				XmlNode elem = node["HasOilStop"];
				if (elem != null)
				{
					string help;
					help = elem.InnerXml;
					// A missing element leaves the oil stop off. Text that bool.Parse rejects ends
					// up as a configuration MTBException.
					m_HasOilStop = bool.Parse(help);
				}
			}

			catch (Exception ex)
			{
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), 
                    (MTBExceptionCode)unchecked((int)0x80041003), ex, new string[] { "ObjectiveChangerAxioscopeLab \"" + Name + "\"" });
			}

			// The cast assumes toCompare is the same changer type. Any difference in oil stop
			// support marks the configuration as changed.
			if ((toCompare != null) && (!base.ConfigurationHasChanged))
			{
				MTBCtrlObjectiveChangerAxioscopeLab other = (MTBCtrlObjectiveChangerAxioscopeLab)toCompare;

				if (this.m_HasOilStop != other.m_HasOilStop)
					base.ConfigurationHasChanged = true;
			}
		}

		/// <summary>
		/// Initializes the  object, because only after this call properties/methods are usable.
		/// It contains some initialisations, which needs connection to other objects e.g. to master object.
		/// <para>
		/// Init must not use communication functions, e.g. not GetPosition or others.
		/// </para>
		/// </summary>
		public override void Init()
		{
			base.Init();

			// InitFromHardware reads descriptors through this manager's device, so Init has to run
			// first.
			m_MicroscopeManager = (MTBCtrlMicroscopeManagerAxioscopeLab)Device.Root.GetComponentFullConfig("MTBMicroscopeManager");
		}

		/// <summary>
		/// <see cref="MTBCtrlCan29Changer.InitFromHardware"/>.
		/// </summary>
		/// <returns>successful.</returns>
		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware())
				return false;

			try
			{
                // A simulated device reads no descriptors, so no elements are built here.
                if (!m_Device.Simulated)
                {
                    for (short i = 0; i < m_MaxPosition; i++)
                    {
                        // Each position owns a block of 16 indices. For i = 2 the id is at 55,
                        // followed by 52 and 53. The byte cast keeps this layout valid only while
                        // i * 16 + 29 stays at or below 255.
                        int index = (23 + (i * 16));
                        byte[] result = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)0x1410, (byte)index, null);
                        m_DescriptorEntries[index] = new MTBCan29Descriptor(result);

                        string id = MTBTool.ConvertCan29String(result, 4);

                        index = (20 + (i * 16));
                        result = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)0x1410, (byte)index, null);
                        m_DescriptorEntries[index] = new MTBCan29Descriptor(result);

                        index = (21 + (i * 16));
                        result = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)0x1410, (byte)index, null);
                        m_DescriptorEntries[index] = new MTBCan29Descriptor(result);

                        // If no element could be built from the configuration file, the remaining
                        // offsets 16 to 29 are read and the objective is built from descriptors
                        // only.
                        if (CreateObjectiveType(id, m_DescriptorEntries, i) == false)
                        {
							for (int j = 16; j <= 29; j++) // only the other descriptors 16+17, 18+19, 22, 24+25 and 26
							{
								if (j == 20 || j == 21 || j == 23)
								{
									// already handled
								}
								else
								{
									index = (i * 16) + j;
									result = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)0x1410, (byte)index, null);
									m_DescriptorEntries[index] = new MTBCan29Descriptor(result);
								}
							}

							if (!this.CreateObjectiveType(null, m_DescriptorEntries, i))
                            {
								// A position that still fails is only logged, and initialization
								// goes on.
								if (log.IsErrorEnabled) log.Error("Error: Not possible to create objective at position " + i); //ms407 !ms335_67782 
                            }
                        }
                    }
				}
			}
			catch (Exception e)
			{
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), 
                    (MTBExceptionCode)unchecked((int)0x80041020), e);
			}

			return true;
		}

		/// <summary>
		/// Callback, which is called when the element is directly changed.
		/// Attention: In some cases, OnPositionChanged will not called.
		/// Overwrite function to copy relevant parameters to components' parameters.
		/// </summary>
		/// <param name="elem">the element (may be null)</param>
		/// <param name="enableEvents">if true the event will be triggert</param>
		public override void OnElementChanged(MTBCtrlChangerElement elem, bool enableEvents)
		{
			if (elem != null)
			{
				// Element positions are 0-based and m_Position is 1-based. Position 0 never
				// matches.
				int position = elem.Position + 1;

				if (position > 0 && position == m_Position)
				{
					double oldMag = 1;
					double newMag = 1;
					// An element that is not an objective counts as magnification 1 and aperture
					// -1.
					double newApe = -1;

					lock (MagnificationParametersSynchronizer)
					{
						oldMag = m_MagnificationParameters.ObjectiveMagnification;

						if (elem is MTBCtrlObjective)
						{
							newMag = ((MTBCtrlObjective)elem).Magnification;
							newApe = ((MTBCtrlObjective)elem).Aperture;
						}

						// The old objective factor is swapped out of the total. For example, a
						// total of 200 with a 10x objective and a change to 40x gives 200 / 10 *
						// 40 = 800.
						double newMag_Total = (m_MagnificationParameters.TotalMagnification / oldMag) * newMag;

						m_MagnificationParameters.TotalMagnification = newMag_Total;
						m_MagnificationParameters.ObjectiveNumericalAperture = newApe;
						m_MagnificationParameters.ObjectiveMagnification = newMag;
						m_MagnificationParameters.TotalAperture = newApe;

						base.UpdateTotalMagnification(m_MagnificationParameters);
					}
				}
			}

			base.OnElementChanged(elem, enableEvents);
		}

		/// <summary>
		/// Callback, which is called when the element changes asynchron (Objective replaced)
		/// In case of dummydevices, function will not be called.
		/// Overwrite function to copy relevant parameters to components' parameters
		/// </summary>
		/// <param name="nPosition">new position</param>
		public override void OnPositionChanged(int nPosition)
		{
			// Repeated reports of the current position skip the base call and the recalculation.
			if (nPosition == m_Position)
				return;

			base.OnPositionChanged(nPosition);

			if (nPosition >= 0)
			{
				double oldMag = 1;
				double newMag = 1;
				double newApe = -1;

				lock (MagnificationParametersSynchronizer)
				{
					oldMag = m_MagnificationParameters.ObjectiveMagnification;

					// Position 0 or a non-objective element resets the objective factor to 1 and
					// the aperture to -1.
					if ((nPosition > 0) && (m_Elements[nPosition - 1] is MTBCtrlObjective))
					{
						newMag = ((MTBCtrlObjective)m_Elements[nPosition - 1]).Magnification;
						newApe = ((MTBCtrlObjective)m_Elements[nPosition - 1]).Aperture;
					}

					double newMag_Total = (m_MagnificationParameters.TotalMagnification / oldMag) * newMag;

					m_MagnificationParameters.TotalMagnification = newMag_Total;
					m_MagnificationParameters.ObjectiveNumericalAperture = newApe;
					m_MagnificationParameters.ObjectiveMagnification = newMag;
					m_MagnificationParameters.TotalAperture = newApe;

					base.UpdateTotalMagnification(m_MagnificationParameters);
				}
			}
		}

		/// <summary>
		/// Tell the object, that the total magnification has changed, so the right objective factor can be applied.
        /// The CAN29 Axiolab microscope stand does not have a tubelens factor, thus it use the objective instead.
		/// </summary>
		/// <param name="magnParams">Parameters used for magnification information. The magnification parameters needed to calculate the total magnification.</param>
		public override void UpdateTotalMagnification(MagnificationParameters magnParams)
		{
			double newMag = 1;
            double newApe = -1;

			lock (MagnificationParametersSynchronizer)
			{
                if ((m_Position > 0) && (m_Elements[m_Position - 1] is MTBCtrlObjective))
				{
					newMag = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Magnification;
					newApe = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Aperture;
				}

				// The factor is multiplied onto the incoming total. For example, 1 with a 20x
				// objective gives 20.
				magnParams.TotalMagnification *= newMag;
				magnParams.ObjectiveNumericalAperture = newApe;
				magnParams.ObjectiveMagnification = newMag;
				magnParams.TotalAperture = newApe;

				base.UpdateTotalMagnification(magnParams);
            }
        }

		/// <summary>
		/// Gets if there is a corresponding hardwarecomponent.
		/// </summary>
		public bool HasOilStop
		{
			get { return m_HasOilStop; }
		}

		/// <summary>
		/// Actuel MTB screw position Gets or sets the state.
		/// </summary>
		public bool OilStopActive
		{
			set { m_OilStopActive = value; }
			get { return m_OilStopActive; }
		}
    }

}
