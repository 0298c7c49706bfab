/*
 * Receives event callbacks through the _IPortEvents and _IMonitorEvents interfaces and passes each
 * one to a .NET delegate. Each class keeps one public delegate field per event method. Each method
 * checks its own field and, if a delegate is set, calls it with the same arguments in the same
 * order. If the field is null, the event is dropped and nothing is reported. The constructors are
 * internal, so only code in this assembly can create a sink.
 */
using System.Runtime.InteropServices;

namespace BelbeNia
{
	/// <summary>
	/// ClassInterfaceType.None exposes only the implemented event interface to COM callers, and
	/// FHidden keeps the class out of type library browsers.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class _IPortEvents_SinkHelper : _IPortEvents
	{
		/// <summary>
		/// Each field is read at the moment its event arrives, so assigning or clearing it takes
		/// effect on the next callback.
		/// </summary>
		public _IPortEvents_ReceivedCharEventHandler m_ReceivedCharDelegate;

		public _IPortEvents_ReceivedEventHandler m_ReceivedDelegate;

		public _IPortEvents_ReceivedSyncEventHandler m_ReceivedSyncDelegate;

		public _IPortEvents_ReceivedCANMessageEventHandler m_ReceivedCANMessageDelegate;

		public _IPortEvents_ReceivedCANMessageSyncEventHandler m_ReceivedCANMessageSyncDelegate;

		public _IPortEvents_ErrorNumberEventHandler m_ErrorNumberDelegate;

		public _IPortEvents_ErrorDescriptionEventHandler m_ErrorDescriptionDelegate;

		public _IPortEvents_ErrorEventHandler m_ErrorDelegate;

		/// <summary>
		/// Holds an integer cookie kept with the sink; it starts at zero.
		/// </summary>
		public int m_dwCookie;

		/// <summary>
		/// A null delegate turns the event into a no-op, with no exception and no return value.
		/// </summary>
		public void ReceivedChar(short character)
		{
			if (m_ReceivedCharDelegate != null)
			{
				m_ReceivedCharDelegate(character);
				return;
			}
		}

		public void Received(object data)
		{
			if (m_ReceivedDelegate != null)
			{
				m_ReceivedDelegate(data);
				return;
			}
		}

		public void ReceivedSync(object data, short value)
		{
			if (m_ReceivedSyncDelegate != null)
			{
				m_ReceivedSyncDelegate(data, value);
				return;
			}
		}

		/// <summary>
		/// The six short values and the data object reach the delegate unchanged and in declaration
		/// order, so handlers must keep value1 through value6 in this order.
		/// </summary>
		public void ReceivedCANMessage(CZCom_MessageType messageType, short value1, short value2, short value3, short value4, short value5, short value6, object data)
		{
			if (m_ReceivedCANMessageDelegate != null)
			{
				m_ReceivedCANMessageDelegate(messageType, value1, value2, value3, value4, value5, value6, data);
				return;
			}
		}

		public void ReceivedCANMessageSync(CZCom_MessageType messageType, short value1, short value2, short value3, short value4, short value5, short value6, object data)
		{
			if (m_ReceivedCANMessageSyncDelegate != null)
			{
				m_ReceivedCANMessageSyncDelegate(messageType, value1, value2, value3, value4, value5, value6, data);
				return;
			}
		}

		/// <summary>
		/// The three error methods are forwarded independently, and each one is dropped unless its
		/// own field is set.
		/// </summary>
		public void ErrorNumber(CZCom_Error error, short code)
		{
			if (m_ErrorNumberDelegate != null)
			{
				m_ErrorNumberDelegate(error, code);
				return;
			}
		}

		public void ErrorDescription(short code, string description)
		{
			if (m_ErrorDescriptionDelegate != null)
			{
				m_ErrorDescriptionDelegate(code, description);
				return;
			}
		}

		public void Error(CZCom_Error error, short code, string description)
		{
			if (m_ErrorDelegate != null)
			{
				m_ErrorDelegate(error, code, description);
				return;
			}
		}

		/// <summary>
		/// Every delegate starts null, so the sink ignores all events until a handler is assigned.
		/// </summary>
		internal _IPortEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_ReceivedCharDelegate = null;
			m_ReceivedDelegate = null;
			m_ReceivedSyncDelegate = null;
			m_ReceivedCANMessageDelegate = null;
			m_ReceivedCANMessageSyncDelegate = null;
			m_ErrorNumberDelegate = null;
			m_ErrorDescriptionDelegate = null;
			m_ErrorDelegate = null;
		}
	}

	/// <summary>
	/// Forwards monitor events the same way the port sink forwards port events, one delegate field
	/// per method.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class _IMonitorEvents_SinkHelper : _IMonitorEvents
	{
		public _IMonitorEvents_MonitorASCIIEventHandler m_MonitorASCIIDelegate;

		public _IMonitorEvents_MonitorRawDataEventHandler m_MonitorRawDataDelegate;

		public _IMonitorEvents_MonitorMessageEventHandler m_MonitorMessageDelegate;

		public _IMonitorEvents_MonitorPIDEventHandler m_MonitorPIDDelegate;

		public int m_dwCookie;

		public void MonitorASCII(CZCom_MonitorMode mode, short value, CZCom_Error error, string text)
		{
			if (m_MonitorASCIIDelegate != null)
			{
				m_MonitorASCIIDelegate(mode, value, error, text);
				return;
			}
		}

		public void MonitorRawData(CZCom_MonitorMode mode, short value, string text, object data)
		{
			if (m_MonitorRawDataDelegate != null)
			{
				m_MonitorRawDataDelegate(mode, value, text, data);
				return;
			}
		}

		/// <summary>
		/// All eleven arguments are forwarded positionally. Reordering parameters here or in the
		/// delegate type would silently swap values of the same type.
		/// </summary>
		public void MonitorMessage(CZCom_MonitorMode mode, short value, string text, CZCom_MessageType messageType, short value1, short value2, short value3, short value4, short value5, short value6, object data)
		{
			if (m_MonitorMessageDelegate != null)
			{
				m_MonitorMessageDelegate(mode, value, text, messageType, value1, value2, value3, value4, value5, value6, data);
				return;
			}
		}

		public void MonitorPID(short pid)
		{
			if (m_MonitorPIDDelegate != null)
			{
				m_MonitorPIDDelegate(pid);
				return;
			}
		}

		/// <summary>
		/// The cookie starts at zero and every monitor delegate starts null.
		/// </summary>
		internal _IMonitorEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_MonitorASCIIDelegate = null;
			m_MonitorRawDataDelegate = null;
			m_MonitorMessageDelegate = null;
			m_MonitorPIDDelegate = null;
		}
	}
}
