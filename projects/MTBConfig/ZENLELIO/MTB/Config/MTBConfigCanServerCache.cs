using System;
using System.Globalization;
using BelbeNia;
using System.Threading;
using System.Xml;
using ZENLELIO.MTB.Api;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.Remoting.Lifetime;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Provides function for returning IPort from CANServer with ConnectSync.
	/// If used Port is opened multiple times (InstanceCount), Port stayes open
	/// until all releases were called.
	/// To get a Port, always call GetPort()!
	/// To realese a Port, always call ReleasePort()!
	/// </summary>
	public class MTBConfigCanServerCache
	{
		/// <summary>
		/// Saves Data of a Connection to CANServer.
		/// </summary>
		private class ConnectionData
		{
			public int				InstanceCount;
			public CZCom_PortType	PortType;
			public int				PortNumber;
			public object			Addr_Baudr;
			public bool				Handshake;
			public string			RS232Settings;
			public IPort			Port;
			public string			CanServerInstanceID;
			public short			ProcID;
			public sbyte			TerminationChar;
		};
		
		private static String				m_ClientID = "";
		private static ArrayList			m_ConnectionList;
		private static IMTBConfiguration	m_MTBConfiguration;
		
		/// <summary>
		/// Empty Constructor.
		/// </summary>
		public MTBConfigCanServerCache()
		{
		}
		/// <summary>
		/// Initializes the cache. Must be the first function to call.
		/// </summary>
		/// <param name="clientId">Unique ClientId for the CanServer-Connection.</param>
		/// <param name="MTBConfiguration">MTBConfiguration</param>
		public void Initialize(string clientId, IMTBConfiguration MTBConfiguration)
		{
			// Only the first call takes effect; the fields are static, so every instance shares
			// one client id, configuration and connection list, and later calls with other
			// arguments are ignored. Any GetPort before this fails because the list is still null.
			if(m_ClientID.Length == 0)
			{
				m_ClientID  = clientId;
				m_MTBConfiguration = MTBConfiguration;
				m_ConnectionList = new ArrayList();
			}
		}
		/// <summary>
		/// Returns a CANServer-Port defined by Xml.
		/// Reads with the Xml only the PortType, PortNo, PortBaudAddr and RTSCTS property.
		/// </summary>
		/// <param name="node">Xml-Node with Port Property.</param>
		/// <param name="ProcID">Process id for the opened Port.</param>
		/// <returns>IPort interface of the found Port.</returns>
		public IPort GetPort(XmlNode node, out short ProcID)
		{
			// PortType, PortNo and PortBaudAddr must exist on the node; a missing attribute throws
			// here. For RS232, RTSCTS must exist too, and only the exact text "true" turns
			// handshake on.
			CZCom_PortType PortType = MTBConfigUtil.GetPortType(MTBConfigUtil.GetInnerText(node.Attributes["PortType"]));
			int PortNumber = int.Parse(node.Attributes["PortNo"].InnerText, CultureInfo.InvariantCulture);
			object Addr_Baudr;
			bool Handshake = false;
			string RS232Settings = string.Empty;
			if(PortType == CZCom_PortType.CZCom_PortType_RS232)
			{
				Addr_Baudr = int.Parse(node.Attributes["PortBaudAddr"].InnerText, CultureInfo.InvariantCulture);
				Handshake = (node.Attributes["RTSCTS"].InnerText == "true"?true:false);
				RS232Settings = MTBConfigUtil.GetInnerText(node.Attributes["RS232Settings"]);
			}
			else
				Addr_Baudr = node.Attributes["PortBaudAddr"].InnerText;
			
			sbyte TerminationChar;
			// TerminationChar is read as hex without a prefix, so "0D" gives 13. Values above 7F
			// overflow sbyte and fall through to the overload without a termination character, as
			// do a missing or empty attribute.
			if(sbyte.TryParse(MTBConfigUtil.GetInnerText(node.Attributes["TerminationChar"]), System.Globalization.NumberStyles.AllowHexSpecifier, null, out TerminationChar)) {
				return GetPort(PortType, PortNumber, Addr_Baudr, Handshake, out ProcID, RS232Settings, (CZCom_FormatFilter)4, TerminationChar);
			} else {
				return GetPort(PortType, PortNumber, Addr_Baudr, Handshake, out ProcID, RS232Settings);
			}
		}
		/// <summary>
		/// Returns a Port for a given PortType.
		/// If the Port is not open, it will be opened using CanServers ConnectSync.
		/// If an instance of the wanted Port is already open, the Handle for the already
		/// opened Port will be returned.
		/// </summary>
		/// <param name="PortType">CZCom_PortType</param>
		/// <param name="PortNumber">number of the port (starts with 0)</param>
		/// <param name="Addr_Baudr">either BaudRate or IPAdress, see PortType</param>
		/// <param name="Handshake">Handshake on/off for RS232</param>
		/// <param name="ProcID">Process id for the opened Port.</param>
		/// <param name="RS232Settings">The format for the RS232 connection, e.g. "8,n,1".
		/// The first parameter defines the number of bits (8 or 7),
		/// the second parity (n = None, o = Odd, e = Even, m = Mark, s = Space), the last one
		/// the number of stop bits (1, 1.5 or 2).</param>
		/// <returns>IPort interface of the found Port.</returns>
		public IPort GetPort(CZCom_PortType PortType, int PortNumber, object Addr_Baudr, bool Handshake, out short ProcID, string RS232Settings)
		{
			// Without a termination character, format filter 3 and terminator 0 are used; the XML
			// path with a terminator passes filter 4 instead.
			return this.GetPort(PortType, PortNumber, Addr_Baudr, Handshake, out ProcID, RS232Settings, (CZCom_FormatFilter)3, 0);
		}
		/// <summary>
		/// Returns a Port for a given PortType.
		/// If the Port is not open, it will be opened using CanServers ConnectSync.
		/// If an instance of the wanted Port is already open, the Handle for the already
		/// opened Port will be returned.
		/// </summary>
		/// <param name="PortType">CZCom_PortType</param>
		/// <param name="PortNumber">number of the port (starts with 0)</param>
		/// <param name="Addr_Baudr">either BaudRate or IPAdress, see PortType</param>
		/// <param name="Handshake">Handshake on/off for RS232</param>
		/// <param name="ProcID">Process id for the opened Port.</param>
        /// <param name="RS232Settings">The format for the RS232 connection, e.g. "8,n,1".
        /// The first parameter defines the number of bits (8 or 7), 
        /// the second parity (n = None, o = Odd, e = Even, m = Mark, s = Space), the last one
        /// the number of stop bits (1, 1.5 or 2).</param>
		/// <param name="FormatFilter">Filter specifying which received messages should be forwarded to the port object.</param>
		/// <param name="TerminationCharacter">The character that signals the end of a data transfer (in case of TCP and USB).</param>
		/// <returns>IPort interface of the found Port.</returns>
		public IPort GetPort(CZCom_PortType PortType, int PortNumber, object Addr_Baudr, bool Handshake, out short ProcID, string RS232Settings, CZCom_FormatFilter FormatFilter, sbyte TerminationCharacter)
		{
			//first look if port is already opened
			for(int i = 0; i < m_ConnectionList.Count; i++)
			{
				ConnectionData Connection = (ConnectionData)m_ConnectionList[i];
				// A reuse needs every setting to match, including terminator and RS232 string;
				// Addr_Baudr is compared as text so a boxed int and a string of the same digits
				// count as equal. A match only raises the count and hands back the shared port and
				// its ProcID.
				if(Connection.PortType == PortType && Connection.PortNumber == PortNumber && 
					Connection.Addr_Baudr.ToString() == Addr_Baudr.ToString() && Connection.Handshake == Handshake && Connection.RS232Settings == RS232Settings &&
					Connection.TerminationChar == TerminationCharacter)
				{
					Connection.InstanceCount++;
					ProcID = Connection.ProcID;
					return Connection.Port;
				}
			}

			//close all ports with the same port but with different settings
			for(int i = 0; i < m_ConnectionList.Count; i++)
			{
				ConnectionData Connection = (ConnectionData)m_ConnectionList[i];
				// Only idle entries (count 0) on the same type and number are closed, so a port
				// still in use with other settings stays open. ClosePort removes the entry, so the
				// index steps back to avoid skipping the next one.
				if(Connection.InstanceCount == 0 && Connection.PortType == PortType && Connection.PortNumber == PortNumber)
				{
					if(ClosePort(Connection.Port))
						i--;
				}
			}
			
			//if port is not opened, open a new one with ConnectSync
			try
			{
				ConnectionData NewConnection = new ConnectionData();
				NewConnection.PortType = PortType;
				NewConnection.PortNumber = PortNumber;
				NewConnection.Addr_Baudr = Addr_Baudr;
				NewConnection.Handshake = Handshake;
				NewConnection.RS232Settings = RS232Settings;
				NewConnection.TerminationChar = TerminationCharacter;
				//CanServerInstance to open
				NewConnection.Port = (IPort)m_MTBConfiguration.GetCanServer(m_ClientID, out NewConnection.CanServerInstanceID);
                // The sponsor keeps the remoted port's lease alive; without it the lifetime
                // service could collect the object while the port is still cached.
                System.Runtime.Remoting.Lifetime.ClientSponsor Sponsor = new ClientSponsor();
                Sponsor.Register((MarshalByRefObject)NewConnection.Port);
				ProcID = NewConnection.ProcID = NewConnection.Port.GetProcID();

                //parse the RS-232 settings string
                int dataBits = 8;
                int parity = 0;
                int stopBits = 0;

                // An empty settings string keeps 8 data bits, parity 0 and stop bits 0. Unknown
                // parity or stop bit letters leave the defaults, while a non-numeric data bit
                // field throws. "7,e,2" gives 7, 2, 2.
                if (RS232Settings.Length > 0)
                {
                    string[] items = RS232Settings.Split(',');
                    if (items.Length >= 1 && items[0].Length > 0)
                        dataBits = int.Parse(items[0], System.Globalization.CultureInfo.InvariantCulture);
                    if (items.Length >= 2 && items[1].Length > 0)
                    {
                        switch (items[1])
                        {
                            case "n":
                                parity = 0;
                                break;
                            case "o":
                                parity = 1;
                                break;
                            case "e":
                                parity = 2;
                                break;
                            case "m":
                                parity = 3;
                                break;
                            case "s":
                                parity = 4;
                                break;
                        }
                    }

                    if (items.Length >= 3 && items[2].Length > 0)
                    {
                        switch (items[2])
                        {
                            case "1":
                                stopBits = 0;
                                break;
                            case "1.5":
                                stopBits = 1;
                                break;
                            case "2":
                                stopBits = 2;
                                break;
                        }
                    }
                }

				//Modify the Device Format
				BelbeNia.SimulationClass simulation = new BelbeNia.SimulationClass();
				// Simulation is switched off on this port before the real connect. The loop
				// releases every COM reference so the helper object holds nothing open.
				simulation.Connect(PortType, PortNumber, Addr_Baudr.ToString());
				simulation.SimulationMode = CZCom_SimulationMode.CZCom_SimulationMode_Nothing;
				simulation.Disconnect();
				while(System.Runtime.InteropServices.Marshal.IsComObject(simulation) && System.Runtime.InteropServices.Marshal.ReleaseComObject(simulation) > 0);

                // Format, handshake, terminator and filter are set on the port before ConnectSync,
                // which opens the port with them.
                NewConnection.Port.DataBits = (short)dataBits;
                NewConnection.Port.Parity = (sbyte)parity;
                NewConnection.Port.StopBits = (short)stopBits;

				NewConnection.Port.bHandshake = Handshake;
				NewConnection.Port.TerminationChar = TerminationCharacter;
				NewConnection.Port.FormatFilter = FormatFilter;
					
				if(!NewConnection.Port.ConnectSync(NewConnection.ProcID, PortType, PortNumber, Addr_Baudr))
				{
					bool Success = false;
					if(PortType == CZCom_PortType.CZCom_PortType_USB)
					{
						//try alternative USB Product Ids (e.g. if non-NI-DAQmx IOs are to be used with NI-DAQmx IPanels)
						int[]	AlternativeProductIDs = m_MTBConfiguration.GetAlternativeUSBProductIDs(PortNumber);
						if(AlternativeProductIDs != null)
						{
							foreach(int AlternativeProductID in AlternativeProductIDs)
							{
								// PortNumber is overwritten here, yet the entry keeps the number
								// first asked for, so later lookups and same-port closing use the
								// requested number.
								PortNumber = AlternativeProductID;
								if(NewConnection.Port.ConnectSync(NewConnection.ProcID, PortType, PortNumber, Addr_Baudr))
								{
									Success = true;
									break;
								}
							}
						}
					}
					
					if(!Success)
					{
						// On failure the server instance is given back before throwing, so nothing
						// is added to the list and the count is never raised.
						m_MTBConfiguration.ReleaseCanServer(m_ClientID, NewConnection.CanServerInstanceID);
						throw (new Exception("ConnectSync failed!"));
					}
				}

				// The caller that opened the port holds the first instance, balanced by one
				// ReleasePort.
				NewConnection.InstanceCount = 1;
				m_ConnectionList.Add(NewConnection);
				return NewConnection.Port;
			}
			catch(Exception ex)
			{
				// Every failure, including parse errors and the connect failure above, comes out
				// as one localized exception with the cause kept as inner exception.
				throw new Exception(MTBConfigResource.GetResString("Exception.PortOpenFailed"), ex);
			}
		}
		/// <summary>
		/// Releases a Port. Increases a counter of released ports for balance.
		/// </summary>
		/// <param name="Port"></param>
		/// <returns></returns>
		public bool ReleasePort(IPort Port)
		{
			for(int i = 0; i < m_ConnectionList.Count; i++)
			{
				ConnectionData Connection = (ConnectionData)m_ConnectionList[i];
				if(Connection.Port == Port)
				{
					// Release only lowers the count and never closes; the port stays open at zero
					// until ClosePort, CloseUnusedPorts or a GetPort on the same port with other
					// settings. The count never goes below zero.
					if(Connection.InstanceCount > 0)
						Connection.InstanceCount--;
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Closes a Port and release it from CanServer.
		/// </summary>
		/// <param name="Port">IPort-Interface to Port to close.</param>
		public bool ClosePort(IPort Port)
		{
			//Look over List if Port is in list and close it.
			foreach(ConnectionData Connection in m_ConnectionList)
			{
				if(Connection.Port == Port)
				{
					//Close only if no instance of port is opened.
					if(Connection.InstanceCount > 0)
						return false;

					// Order matters: disconnect, give back the ProcID, then release the server
					// instance. The pause gives the port time to settle before a reopen; returning
					// right after Remove keeps the foreach from going on over the changed list.
					Port.Disconnect(Connection.ProcID);
					Port.ReleaseProcID(Connection.ProcID);
					m_MTBConfiguration.ReleaseCanServer(m_ClientID, Connection.CanServerInstanceID);
					Thread.Sleep(300);
					m_ConnectionList.Remove(Connection);
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Closes all unused ports.
		/// </summary>
		public void CloseUnusedPorts()
		{
			//Look over List if Port is in list and close it.
			foreach(ConnectionData Connection in (ArrayList)m_ConnectionList.Clone())
			{
				if(Connection.InstanceCount == 0)
				{
					Connection.Port.Disconnect(Connection.ProcID);
					Connection.Port.ReleaseProcID(Connection.ProcID);
					m_MTBConfiguration.ReleaseCanServer(m_ClientID, Connection.CanServerInstanceID);
					Thread.Sleep(300);
					m_ConnectionList.Remove(Connection);
				}
			}
		}
		/// <summary>
		/// Closes alls ports in the Cache.
		/// </summary>
		public void CloseAllPorts()
		{
			//Look over List if Port is in list and close it.
			foreach(ConnectionData Connection in (ArrayList)m_ConnectionList.Clone())
			{
				// Closes every entry whatever its count, so ports callers still hold become
				// unusable.
				Connection.Port.Disconnect(Connection.ProcID);
				Connection.Port.ReleaseProcID(Connection.ProcID);
				m_MTBConfiguration.ReleaseCanServer(m_ClientID, Connection.CanServerInstanceID);
				Thread.Sleep(300);
				m_ConnectionList.Remove(Connection);
			}
		}
	};
}
