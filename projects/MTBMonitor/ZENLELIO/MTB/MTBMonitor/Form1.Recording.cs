/*
 * Sets up the monitor window. It builds the RTF header for coloured output, then either logs in to
 * the MTB server and wires its monitor events through two event sinks to the form's handlers, or
 * falls back to a local MonitorClass. Record attaches or detaches those sources: the constructor
 * starts it, the Stop/Start button toggles it, and Dispose ends it before the server monitor is
 * released and the session closed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MTBMonitor
{
	public partial class Form1
	{
		public Form1()
		{
			InitializeComponent();
			m_MsgList = new List<MonitorMessage>();

			// RTF prefix of every coloured block: its colour table is ColorSettings.ColTable, so
			// \cfN (text colour) and \highlightN (CharAttribType) index the same entries.
			StringBuilder rtf = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fswiss Microsoft Sans Serif;}}{\\colortbl ;");
			// Index 0 is left as the empty entry after ';', so the loop starts at 1 and
			// ColTable[i] becomes colour i of the table.
			for (int i = 1; i < ColorSettings.ColTable.Length; i++)
			{
				Color c = ColorSettings.ColTable[i];
				rtf.AppendFormat("\\red{0}\\green{1}\\blue{2};", c.R, c.G, c.B);
			}
			// \fs18 sets the font size in half points, that is 9 point.
			rtf.Append("}\\f0\\fs18 ");
			m_RTFHeader = rtf.ToString();
			timer1.Start();

			if (g_UseMTB)
			{
				try
				{
					m_MTBConnection = new MTBConnection();
					m_MTBConnection.Login(System.Globalization.CultureInfo.CurrentUICulture.Name, out m_ClientID);
					m_MTBConfig = m_MTBConnection.GetConfiguration(m_ClientID);
					m_MTBConfig.GetCanServerMonitor(m_ClientID, out m_MonitorID);
					m_ConfigurationEventSink = new MTBConfigurationEventSink();
					m_ConfigurationEventSink.ClientID = m_ClientID;
					m_ConfigurationEventSink.MonitorASCIIEvent += new MTBMonitorASCIIEventHandler(ConfigurationEventSink_MonitorASCIIEvent);
					m_ConfigurationEventSink.MonitorMessageEvent += new MTBMonitorMessageEventHandler(ConfigurationEventSink_MonitorMessageEvent);
					m_MTBMonitor = m_MTBConnection.GetMTBMonitor(m_ClientID);
					m_MonitorEventSink = new MTBMonitorEventSink();
					m_MonitorEventSink.ClientID = m_ClientID;
					m_MonitorEventSink.MTBMonitorMessageEvent += new MTBMonitorMessageHandler(m_MTBMonitor_MTBMonitorMessageEvent);
				}
				catch (Exception ex)
				{
					// A failure at any step leaves the later fields null, and Record's null checks
					// then skip them.
					AddDummyMessage("Cannot connect to the MTB server: " + ex.Message, 2);
				}
			}
			else
			{
				m_Monitor = new MonitorClass();
			}
			// Recording starts only after the sources exist; otherwise Record would find nothing
			// to attach.
			Record(true);
		}

		/// <summary>
		/// Stops or restarts recording; the caption tells what a click will do.
		/// </summary>
		private void buttonStop_Click(object sender, System.EventArgs e)
		{
			bool start = buttonStop.Text != "Stop";
			Record(start);
			buttonStop.Text = start ? "Stop" : "Start";
		}

		/// <summary>
		/// Attaches to (or detaches from) the message sources, so the server only sends while
		/// recording.
		/// </summary>
		private void Record(bool on)
		{
			if (m_Monitor != null)
			{
				// Freshly created delegates still detach correctly, since delegate equality
				// compares target and method.
				_IMonitorEvents_MonitorASCIIEventHandler ascii = new _IMonitorEvents_MonitorASCIIEventHandler(m_Monitor_MonitorASCII);
				_IMonitorEvents_MonitorMessageEventHandler message = new _IMonitorEvents_MonitorMessageEventHandler(m_Monitor_MonitorMessage);
				if (on)
				{
					m_Monitor.MonitorASCII += ascii;
					m_Monitor.MonitorMessage += message;
				}
				else
				{
					m_Monitor.MonitorASCII -= ascii;
					m_Monitor.MonitorMessage -= message;
				}
			}
			if (m_MTBConfig != null && m_MTBMonitor != null)
			{
				// Server events go to the sinks' On methods, and the sinks then raise the events
				// the constructor wired to the form.
				MTBMonitorASCIIEventHandler ascii = new MTBMonitorASCIIEventHandler(m_ConfigurationEventSink.OnMonitorASCIIEvent);
				MTBMonitorMessageEventHandler message = new MTBMonitorMessageEventHandler(m_ConfigurationEventSink.OnMonitorMessageEvent);
				MTBMonitorMessageHandler mtb = new MTBMonitorMessageHandler(m_MonitorEventSink.OnMTBMonitorMessageEvent);
				if (on)
				{
					m_MTBConfig.MonitorASCIIEvent += ascii;
					m_MTBConfig.MonitorMessageEvent += message;
					m_MTBMonitor.MTBMonitorMessageEvent += mtb;
				}
				else
				{
					m_MTBConfig.MonitorASCIIEvent -= ascii;
					m_MTBConfig.MonitorMessageEvent -= message;
					m_MTBMonitor.MTBMonitorMessageEvent -= mtb;
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used; leaves the server.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
				if (m_MTBConnection != null)
				{
					try
					{
						Record(false);
						// m_MonitorID is only set after m_MTBConfig, so a non-null ID means the
						// release call has its config object.
						if (m_MonitorID != null)
							m_MTBConfig.ReleaseCanServerMonitor(m_ClientID, m_MonitorID);
						m_MTBConnection.Logout(m_ClientID);
						m_MTBConnection.Close();
					}
					catch (Exception)
					{	// server gone: nothing left to release
					}
					// Clearing the connection makes a second Dispose skip the server shutdown.
					m_MTBConnection = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
