using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;

namespace ZENLELIO.MTB.Api
{
	/// <summary>
	/// Client side of the MTB server: forwards every call to the server's MTBConnectionCenter,
	/// reached by IPC remoting, and answers the server's heartbeat while logged in.
	/// </summary>
	public class MTBConnection : IMTBConnection
	{
		private static readonly object s_ChannelLock = new object();
		private static IpcChannel s_CallbackChannel;

		private IMTBConnection m_Server;
		private MTBClientHeartbeatSink m_HeartbeatSink;

		public MTBConnection()
		{
			lock (s_ChannelLock)
			{
				// The server calls the client's sinks back, so the client listens too, on a port of
				// its own, and accepts the sinks' types from the server.
				if (s_CallbackChannel == null)
				{
					string portName = "MTBClient_" + Guid.NewGuid().ToString("N");
					Hashtable props = new Hashtable();
					props["name"] = portName;
					props["portName"] = portName;
					BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
					serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
					s_CallbackChannel = new IpcChannel(props, new BinaryClientFormatterSinkProvider(), serverProvider);
					ChannelServices.RegisterChannel(s_CallbackChannel, false);
				}
			}

			string version = FileVersionInfo.GetVersionInfo(typeof(MTBConnection).Assembly.Location).FileVersion;
			m_Server = (IMTBConnection)Activator.GetObject(typeof(IMTBConnection), "ipc://MTBServer_" + version + "/MTBServer");
		}

		/// <summary>
		/// Subscribes the heartbeat sink before the login, holding its answer until the login has
		/// given the client ID, so that a heartbeat in between does not drop the new client.
		/// </summary>
		public void Login(string culture, out string ID)
		{
			StopHeartbeat();
			m_HeartbeatSink = new MTBClientHeartbeatSink();
			lock (m_HeartbeatSink)
			{
				((IMTBClientHeartbeat)m_Server).MTBClientHeartbeat += new MTBClientHeartbeatHandler(m_HeartbeatSink.OnMTBClientHeartbeat);
				m_Server.Login(culture, out ID);
				m_HeartbeatSink.ClientID = ID;
			}
		}

		public void Logout(string ID)
		{
			if (m_HeartbeatSink != null && m_HeartbeatSink.ClientID == ID)
				StopHeartbeat();
			m_Server.Logout(ID);
		}

		public void Close()
		{
			StopHeartbeat();
			m_Server.Close();
		}

		/// <summary>
		/// Unsubscribes the heartbeat sink and disconnects it, so a server that still holds it
		/// gets an exception instead of an answer.
		/// </summary>
		private void StopHeartbeat()
		{
			if (m_HeartbeatSink == null)
				return;
			try
			{
				((IMTBClientHeartbeat)m_Server).MTBClientHeartbeat -= new MTBClientHeartbeatHandler(m_HeartbeatSink.OnMTBClientHeartbeat);
			}
			finally
			{
				RemotingServices.Disconnect(m_HeartbeatSink);
				m_HeartbeatSink = null;
			}
		}

		public void Init(string ID) { m_Server.Init(ID); }
		public IMTBRoot GetRoot(string ID) { return m_Server.GetRoot(ID); }
		public IMTBConfiguration GetConfiguration(string ID) { return m_Server.GetConfiguration(ID); }
		public IMTBFwSettings GetFwSettings(string ID) { return m_Server.GetFwSettings(ID); }
		public IMTBUtil GetUtil(string ID) { return m_Server.GetUtil(ID); }
		public IMTBMonitor GetMTBMonitor(string ID) { return m_Server.GetMTBMonitor(ID); }


		public MTBLoggingLevel LoggingLevel
		{
			get { return m_Server.LoggingLevel; }
			set { m_Server.LoggingLevel = value; }
		}

		public string ActiveConfigurationFile
		{
			get { return m_Server.ActiveConfigurationFile; }
			set { m_Server.ActiveConfigurationFile = value; }
		}

		public string ID { get { return m_Server.ID; } }
		public string MTBVersion { get { return m_Server.MTBVersion; } }
		public string AvailableAssemblies { get { return m_Server.AvailableAssemblies; } }
		public string LoadedAssemblies { get { return m_Server.LoadedAssemblies; } }
		public string InstalledServicePacks { get { return m_Server.InstalledServicePacks; } }
		public bool ConfigurationHasChanged { get { return m_Server.ConfigurationHasChanged; } }

		public event MTBConnectionPossibleHandler MTBConnectionPossibleEvent
		{
			add { m_Server.MTBConnectionPossibleEvent += value; }
			remove { m_Server.MTBConnectionPossibleEvent -= value; }
		}

		public event MTBConfigMismatchHandler MTBConfigMismatchEvent
		{
			add { m_Server.MTBConfigMismatchEvent += value; }
			remove { m_Server.MTBConfigMismatchEvent -= value; }
		}

		public event MTBLoggingLevelChangedEventHandler MTBLoggingLevelChangedEvent
		{
			add { m_Server.MTBLoggingLevelChangedEvent += value; }
			remove { m_Server.MTBLoggingLevelChangedEvent -= value; }
		}
	}
}
