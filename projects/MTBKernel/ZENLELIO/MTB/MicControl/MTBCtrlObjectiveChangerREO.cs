using System;
using System.Xml;
using System.Runtime.CompilerServices;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTBCtrlObjectiveChanger implements the microscope component ObjectiveChanger.
	/// </summary>
	public class MTBCtrlObjectiveChangerREO : MTBCtrlChangerREO, IMTBObjectiveChanger
	{
		#region Members

		//----------------------------------------------------------------------------
		// Interface private member variables
		//----------------------------------------------------------------------------
		MTBObjectiveChangerOilStopChangedHandler MTBOilStopChangedHandler;

		//---------------------------------------------------------------------
		// Own private member variables
		//---------------------------------------------------------------------
		private IMicroscopeManagerREO m_MicroscopeManager;
		/// <summary>
		/// Cleared while objectives are read during InitFromHardware so that the initial load
		/// raises no change events to clients.
		/// </summary>
		private bool m_EnableObjectiveChangedEvents;

		#endregion

		#region Constructor/destructor
		//----------------------------------------------------------------------------
		/// <summary>
		/// Constructor method
		/// </summary>
		/// <param name="device"/> Device object reference
		//----------------------------------------------------------------------------
		public MTBCtrlObjectiveChangerREO(MTBCtrlDevice device) : base(device)
		{
			// Same command number as the observation-mode changer; both share one node and tell
			// the position apart through their own tables.
			m_BaseREOComponent.SetCmdNumbers(224,
											 224);
			m_BaseREOComponent.StatusBitNr = 0;

			// Default command numbers instead of chanegr
			m_SetPositionCmd = 0;
			m_ReadPositionCmd = 6;

			m_EnableObjectiveChangedEvents = true;
		}
		#endregion

		#region Private methods
		#endregion

		#region Overridden methods
		//----------------------------------------------------------------------------
		/// <summary>
		/// Notifies registered clients about changed OilStop state
		/// </summary>
		/// <param name="nPosition"/> Position OilStop state
		//----------------------------------------------------------------------------
		public void OnOilStopChanged(bool state)
		{
			if (MTBOilStopChangedHandler != null)
			{
				// Each handler is called asynchronously; a handler that throws on dispatch is
				// removed from the list and the error is traced.
				foreach (MTBObjectiveChangerOilStopChangedHandler handler in MTBOilStopChangedHandler.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { state });
					}
					catch (Exception fe)
					{
						MTBOilStopChangedHandler -= handler;
						AsyncHelper.TraceEventException(fe, MTBOilStopChangedHandler);
					}
				}
			}
		}

		//----------------------------------------------------------------------------
		/// <summary>
		/// 
		/// Handle event from objective changer and read new objective data.
		/// 
		/// </summary>
		/// <param name="objectiveIx">Number of the objective</param>
		/// <param name="objectiveData">XML objective node</param>
		//----------------------------------------------------------------------------
		private void OnREOObjectiveDataChangedEvent(Int32 objectiveIx, XmlNode objectiveData)
		{
			// Objective indexes from the manager are 0-based.
			MTBCtrlChangerElement elem = CreateElementFromXML(objectiveIx, objectiveData);

			this.OnElementChanged(elem, m_EnableObjectiveChangedEvents);
		}

		//----------------------------------------------------------------------------
		/// <summary>
		/// Initialization of the component
		/// </summary>
		//----------------------------------------------------------------------------
		public override void Init()
		{
			base.Init();
			
			// Without a microscope manager there are no objective data events, and
			// InitFromHardware fails on real hardware.
			m_MicroscopeManager = (IMicroscopeManagerREO)Device.Root.GetComponentCtrl("MTBMicroscopeManager");
			if (m_MicroscopeManager != null)
			{
				m_MicroscopeManager.REOObjectiveDataChangedEvent += new REOObjectiveDataChangedDelegate(OnREOObjectiveDataChangedEvent);
			}
		}

		//----------------------------------------------------------------------------
		/// <summary>Initialisations directly after configuration</summary>
		//----------------------------------------------------------------------------
		public override bool InitFromHardware()
		{
			bool baseInitFailed = false;
			// A failed base init is remembered but objectives are still read; the failure is
			// returned only at the end.
			if( !base.InitFromHardware() )
			{
				baseInitFailed = true;
			}

			try
			{
				// Read objective information and set the position number and element list
				if (!m_Device.Simulated)
				{
					if (m_MicroscopeManager == null)
					{
						return false;
					}
					m_EnableObjectiveChangedEvents = false;
					// Reads MaxPosition objectives. Events stay off while reading; if the read
					// fails they are left off.
					if (!m_MicroscopeManager.StartReadObjectives(m_MaxPosition))
					{
						this.ConfigurationHasChanged = true;
						this.TraceConfigChanged("Failed reading REO objectives", "", "");
						return false;
					}
					m_EnableObjectiveChangedEvents = true;
				}
			}
			catch (Exception fe)
			{
				this.ConfigurationHasChanged = true;
				this.TraceConfigChanged("General failure", "", "");
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), 
									   MTBExceptionCode.FinishInitError, 
									   fe);
			}

			if (baseInitFailed)
			{
				return false;
			}
			return true;
		}


		//---------------------------------------------------------------------
		/// <summary>
		/// 
		/// This method is called after new objective data is received from the REO CAN
		/// bus device. It recalculates the total magnification and then calls
		/// the method in the base class.
		/// 
		/// </summary>
		/// <param name="elem"> Changer element </param>
		//---------------------------------------------------------------------
		public override void OnElementChanged(MTBCtrlChangerElement elem,
		                                      bool enableEvents)
		{
			if (elem != null)
			{
				// Element positions are 0-based and m_Position is 1-based. Magnification is only
				// recalculated when the currently selected objective changes.
				int posNr = elem.Position+1;
				if (posNr > 0 && posNr == m_Position)
				{
					double mag1 = 1.0, mag2 = 1.0;
					double apt2 = -1.0;
 
					// Get old objective properties
					if (m_Elements[posNr-1] is MTBCtrlObjective)
					{
						mag1 = ((MTBCtrlObjective)m_Elements[posNr-1]).Magnification;
					}
					// Get new objective properties
					if (elem is MTBCtrlObjective)
					{
						mag2 = ((MTBCtrlObjective)elem).Magnification;
						apt2 = ((MTBCtrlObjective)elem).Aperture;
					}

					// Update total magnification
					double totalMag = m_MagnificationParameters.TotalMagnification / mag1 * mag2;
					MagnificationParameters magnParams = m_MagnificationParameters;
					magnParams.TotalMagnification = totalMag;
					magnParams.ObjectiveNumericalAperture = apt2;
					magnParams.ObjectiveMagnification = mag2;
					base.UpdateTotalMagnification(magnParams);
				}
			}
			// Runs for every element, whether or not the magnification was updated.
			base.OnElementChanged(elem, enableEvents);
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// 
		/// This method calls the parent implementstion and then recalculates
		/// the total magnification.
		/// 
		/// </summary>
		/// <param name="nPosition"> New position </param>
		//---------------------------------------------------------------------
		public override void OnPositionChanged(Int32 nPosition)
		{
			// Value has not changed (was already read from HW)
			if (nPosition == m_Position)
			{
				return;
			}

			// Assumes the base call has not yet changed m_Position, so m_Position below still
			// refers to the old objective.
			base.OnPositionChanged(nPosition);

			// Position != 0, otherwise the values are not valid
			if (nPosition >= 0)
			{
				// An empty slot on either side counts as factor 1.0. An aperture of -1 means no
				// objective was found.
				double mag1 = 1.0, mag2 = 1.0, apt2 = -1.0;

				// Get old objective properties
				if (m_Position > 0 && m_Elements[m_Position-1] is MTBCtrlObjective)
				{
					mag1 = ((MTBCtrlObjective)m_Elements[m_Position-1]).Magnification;
				}
				// Get new objective properties
				if (nPosition > 0 && m_Elements[nPosition-1] is MTBCtrlObjective)
				{
					mag2 = ((MTBCtrlObjective)m_Elements[nPosition-1]).Magnification;
					apt2 = ((MTBCtrlObjective)m_Elements[nPosition-1]).Aperture;
				}

				// Update total magnification
				double totalMag = m_MagnificationParameters.TotalMagnification / mag1 * mag2;
				MagnificationParameters magnParams = m_MagnificationParameters;
				magnParams.TotalMagnification = totalMag;
				magnParams.ObjectiveNumericalAperture = apt2;
				magnParams.ObjectiveMagnification = mag2;
				base.UpdateTotalMagnification(magnParams); 
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// 
		/// Updates the total magnification in the microscope configuration.
		/// Uses the current objective magnification.
		/// 
		/// </summary>
		/// <param name="magnParams"> Magnification parameters </param>
		//---------------------------------------------------------------------
		public override void UpdateTotalMagnification(MagnificationParameters magnParams)
		{
			double objMagn = 1.0;
			double apt = -1.0;

			// Get objective magnification, if not present, set to default 1.0
			if (m_Position > 0 && m_Elements[m_Position-1] is MTBCtrlObjective)
			{
				objMagn = ((MTBCtrlObjective)m_Elements[m_Position-1]).Magnification;
				apt = ((MTBCtrlObjective)m_Elements[m_Position-1]).Aperture;
			}

			// Update total magnification
			magnParams.TotalMagnification = magnParams.TotalMagnification * objMagn;
			magnParams.ObjectiveNumericalAperture = apt;
			magnParams.ObjectiveMagnification = objMagn;

			base.UpdateTotalMagnification(magnParams);
		}
		#endregion

		#region Interface IMTBObjectiveChanger implemented methods
		//----------------------------------------------------------------------------
		// Interface event handler for OilStopChanged
		//----------------------------------------------------------------------------
		public event MTBObjectiveChangerOilStopChangedHandler MTBOilStopChangedEvent
		{
			// Synchronized, so subscribing and unsubscribing from several threads do not lose
			// handlers.
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add { MTBOilStopChangedHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)] 
			remove { MTBOilStopChangedHandler -= value; }
		}
		

		//---------------------------------------------------------------------
		string IMTBObjectiveChanger.GetUniqueNameFromName(string n)
		{
			return base.GetUniqueNameFromName(n);
		}
		
		//----------------------------------------------------------------------------
		// Interface property HasOilStop
		//----------------------------------------------------------------------------
		public bool HasOilStop
		{
			get
			{
			  // This changer never reports an oil stop.
			  return false;
			}
		}
		
		//----------------------------------------------------------------------------
		// Interface property OilStopActive
		//----------------------------------------------------------------------------
		public bool OilStopActive
		{
			get
			{
                return false;
			}
		}
		#endregion
	}
}
