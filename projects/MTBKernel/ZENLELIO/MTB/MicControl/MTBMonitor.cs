using System;
using System.Collections;
using System.Threading;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Passes kernel and remoting messages to the monitor clients (MTBMonitor program). A message
    /// is a dictionary with the keys Source, TimeStamp, Parameters and, for remoting calls,
    /// InstanceID, Interface, Method and Return.
    /// </summary>
    public class MTBMonitor : MarshalByRefObject, IMTBMonitor
    {
        private static readonly MTBMonitor m_Instance = new MTBMonitor();

        private readonly IDictionary m_MTBNamesFromURI = Hashtable.Synchronized(new Hashtable());

        private readonly ArrayList m_MessageTypes = new ArrayList();

        public static MTBMonitor Instance
        {
            get { return m_Instance; }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public event MTBMonitorMessageHandler MTBMonitorMessageEvent;

        /// <summary>
        /// True while a monitor client listens.
        /// </summary>
        public bool IsEnabled
        {
            get { return MTBMonitorMessageEvent != null; }
        }

        /// <summary>
        /// Unique names of the kernel objects behind the remoting URIs of their event targets.
        /// </summary>
        public IDictionary MTBNamesFromURI
        {
            get { return m_MTBNamesFromURI; }
        }

        public void AddMessageType(MTBMonitorMessageTypes messageType)
        {
            lock (m_MessageTypes)
            {
                if (!m_MessageTypes.Contains(messageType))
                    m_MessageTypes.Add(messageType);
            }
        }

        public void SendMessage(string text)
        {
            Hashtable message = new Hashtable();
            message["Source"] = MTBMonitorMessageSource.MTB;
            message["TimeStamp"] = DateTime.Now.ToString("HH:mm:ss.fff");
            message["Parameters"] = text;
            SendMessage(message);
        }

        /// <summary>
        /// Hands the message to every listener on a pool thread; a listener that fails is dropped.
        /// </summary>
        public void SendMessage(IDictionary message)
        {
            MTBMonitorMessageHandler handlers = MTBMonitorMessageEvent;
            if (handlers == null)
                return;
            foreach (MTBMonitorMessageHandler handler in handlers.GetInvocationList())
            {
                ThreadPool.QueueUserWorkItem(delegate
                {
                    try
                    {
                        handler.DynamicInvoke(message);
                    }
                    catch (Exception)
                    {
                        MTBMonitorMessageEvent -= handler;
                    }
                });
            }
        }
    }
}
