/*
 * Drives the reflector changer over the REO CAN protocol, reusing the position handling of
 * MTBCtrlChangerREO and adding filter data. Init subscribes to the microscope manager's
 * filter-data event, and each event turns an XML node into a changer element for OnElementChanged.
 * InitFromHardware runs the base checks, then asks the manager to read the filters for all
 * positions. AnalyseMessage lets the base class handle position telegrams and reacts to a
 * node-online telegram by loading the filters again.
 */
using System;
using System.Xml;
using System.Threading;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTBCtrlReflectorChangerREO implements the reflector changer of the REO structure.
	/// </summary>
	//------------------------------------------------------------------------------
	public class MTBCtrlReflectorChangerREO : MTBCtrlChangerREO, IMTBReflectorChanger
	{
		#region Members
		//---------------------------------------------------------------------
		// Own private member variables
		//---------------------------------------------------------------------
		private IMicroscopeManagerREO m_MicroscopeManager;
		/// <summary>
		/// Passed as enableEvents to OnElementChanged; it is set false while InitFromHardware
		/// starts the filter read, so elements arriving during that call are passed on with
		/// enableEvents false.
		/// </summary>
		private bool m_EnableFilterChangedEvents;

		#endregion

		#region Constructor/destructor
		//----------------------------------------------------------------------------
		/// <summary>
		/// Constructor method
		/// </summary>
		/// <param name="device"/> Device object reference
		//----------------------------------------------------------------------------
		public MTBCtrlReflectorChangerREO(MTBCtrlDevice device) : base(device)
		{
			m_BaseREOComponent.SetCmdNumbers(161,
											 161);
			// Bit 4 of the device's NodeStates marks this component as available; the base
			// InitFromHardware returns false if it is clear.
			m_BaseREOComponent.StatusBitNr = 4;

			// Default command numbers
			m_SetPositionCmd = 9;
			m_ReadPositionCmd = 6;

			m_EnableFilterChangedEvents = true;
		}
		#endregion

		#region Private methods
		//----------------------------------------------------------------------------
		/// <summary>
		/// 
		/// Handle event from reflector changer and read new filter data.
		/// 
		/// </summary>
		/// <param name="filterIx">Number of the filter</param>
		/// <param name="filterData">XML filter node</param>
		//----------------------------------------------------------------------------
		private void OnREOFilterDataChangedEvent(Int32 filterIx, XmlNode filterData)
		{
			MTBCtrlChangerElement elem = CreateElementFromXML(filterIx, filterData);

			this.OnElementChanged(elem, m_EnableFilterChangedEvents);
		}
		#endregion

		#region Interface REO_Monitor implemented methods
		//----------------------------------------------------------------------------

		protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			// The base call handles position telegrams (class 7, sub 3 or 6). The check below also
			// requires the device's process ID.
			base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);

			byte[] msgData = null;
			if (message != System.DBNull.Value)
			{
				msgData = (byte[])message;
			}

			// Check if received message is from interest for this device
			if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 ||
				sourceAddr != m_Device.CanNodeAddress ||
				cmdNr != m_BaseREOComponent.CmdNr ||
				PID != m_Device.CanProcID
				)
				return;

			switch(cmdClass)
			{
				case 7:
				{
					switch(cmdSubNr)
					{
						// With data, sub number 7 means the node is back online, and the filters
						// are read again from the device after a 200 ms pause. With a DBNull
						// message (msgData null), each position's element is rebuilt from the
						// REO_Reflector node of the configuration instead.
						case 7:
						{
							// Devices node is back on line -> read again
							if (msgData != null)
							{
								if (m_MicroscopeManager == null)
								{
									break;
								}
								Thread.Sleep(200);
								m_MicroscopeManager.StartReadFilters(m_MaxPosition);
							}
							else
							{
								XmlNode componentsNode = this.Device.Root.Configuration.ReadXMLComponentsNode("", "REO_Reflector", "");

								if (componentsNode != null)
								{
									// The same components node is passed for every index; with
									// m_MaxPosition 5, OnREOFilterDataChangedEvent runs for
									// indexes 0 to 4.
									for (int i=0; i<m_MaxPosition; i++)
									{
										OnREOFilterDataChangedEvent(i, componentsNode);
									}
								}
							}

							break;
						}
					}

					break;
				}
			}
		}
		#endregion

		#region Overridden methods
		//----------------------------------------------------------------------------
		/// <summary>
		/// Initialization of the component
		/// </summary>
		//----------------------------------------------------------------------------
		public override void Init()
		{
			base.Init();
			
			m_MicroscopeManager = (IMicroscopeManagerREO)Device.Root.GetComponentCtrl("MTBMicroscopeManager");
			if (m_MicroscopeManager != null)
			{
				m_MicroscopeManager.REOFilterDataChangedEvent += new REOFilterDataChangedDelegate(OnREOFilterDataChangedEvent);
			}
		}
		//----------------------------------------------------------------------------
		/// <summary>Initialisations directly after configuration</summary>
		//----------------------------------------------------------------------------
		public override bool InitFromHardware()
		{
			bool baseInitFailed = false;
			// A base failure is remembered rather than returned at once, so the filter read still
			// runs; false is returned at the end.
			if( !base.InitFromHardware() )
			{
				baseInitFailed = true;
			}

			try
			{
				// Read filter information and set the position number and element list
				if (!m_Device.Simulated)
				{
					// Outside simulation the manager is required to read filters, so
					// initialisation fails without it.
					if (m_MicroscopeManager == null)
					{
						return false;
					}
					m_EnableFilterChangedEvents = false;
					if (!m_MicroscopeManager.StartReadFilters(m_MaxPosition))
					{
						this.ConfigurationHasChanged = true;
						this.TraceConfigChanged("Failed reading REO filters", "", "");
						return false;
					}
					m_EnableFilterChangedEvents = true;
				}
			}
			catch (Exception fe)
			{
				this.ConfigurationHasChanged = true;
				this.TraceConfigChanged("General failure", "", "");
				// Any exception marks the configuration as changed and is rethrown wrapped as a
				// FinishInitError.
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
		/// <summary>Builds the data for the set position command</summary>
		/// <param name="position"/> target position
		//---------------------------------------------------------------------
		protected override byte[] BuildSetPositionCmd(int targetPosition)
		{
			byte[] data = new byte[2];
			data[0] =(byte)(targetPosition-m_PositionOffset);
			// Unlike the one-byte base command, the reflector telegram carries a second byte fixed
			// at 0x01. data[0] is the position minus m_PositionOffset (0 here), so position 3 is
			// sent as {3, 0x01}.
			data[1] = 0x01; 
			return data;
		}
		#endregion

		#region Interface IMTBReflectorChanger implemented methods
		//---------------------------------------------------------------------
		string IMTBReflectorChanger.GetUniqueNameFromName(string n)
		{
			return base.GetUniqueNameFromName(n);
		}
		#endregion
	}
}
