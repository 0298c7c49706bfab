using System;
using System.Collections;

namespace ZENLELIO.MTB.Api
{
	/// <summary>
	/// Base of the client sinks: the server calls them back through remoting, so they live as long
	/// as the process, and it sorts their events by ClientID.
	/// </summary>
	public abstract class MTBEventSinkBase : MarshalByRefObject, IMTBEventSink
	{
		private string m_ClientID = String.Empty;

		public string ClientID
		{
			get { return m_ClientID; }
			set { m_ClientID = value; }
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	/// <summary>
	/// Answers the server's heartbeat with the client ID of its login.
	/// </summary>
	public class MTBClientHeartbeatSink : MTBEventSinkBase
	{
		public void OnMTBClientHeartbeat(out string ID)
		{
			// MTBConnection.Login holds the sink until it has the client ID
			lock (this)
				ID = ClientID;
		}
	}

	/// <summary>
	/// Relays the events of the server's IMTBConfiguration to the client.
	/// </summary>
	public class MTBConfigurationEventSink : MTBEventSinkBase
	{
		public event MTBConfigChangedEventHandler ConfigChangedEvent;
		public event MTBMonitorASCIIEventHandler MonitorASCIIEvent;
		public event MTBMonitorMessageEventHandler MonitorMessageEvent;

		public void OnConfigChangedEvent()
		{
			if (ConfigChangedEvent != null)
				ConfigChangedEvent();
		}

		public void OnMonitorASCIIEvent(object MonMode, short PortNbr, object ErrorStateNbr, string stText)
		{
			if (MonitorASCIIEvent != null)
				MonitorASCIIEvent(MonMode, PortNbr, ErrorStateNbr, stText);
		}

		public void OnMonitorMessageEvent(object MonMode, short PortNbr, string stTime, object MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short CmdSubNbr, short sPID, object vData)
		{
			if (MonitorMessageEvent != null)
				MonitorMessageEvent(MonMode, PortNbr, stTime, MsgType, DestAddr, SourceAddr, CmdClass, CmdNbr, CmdSubNbr, sPID, vData);
		}
	}

	/// <summary>
	/// Relays the server's IMTBMonitor messages to the client.
	/// </summary>
	public class MTBMonitorEventSink : MTBEventSinkBase
	{
		public event MTBMonitorMessageHandler MTBMonitorMessageEvent;

		public void OnMTBMonitorMessageEvent(IDictionary message)
		{
			if (MTBMonitorMessageEvent != null)
				MTBMonitorMessageEvent(message);
		}
	}
}
