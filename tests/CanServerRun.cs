using System;
using System.IO;
using System.Threading;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>The server of ServerRun with a client logged in to its root (CAN device tests).</summary>
    public sealed class CanServerRun : IDisposable
    {
        private readonly ServerRun m_Server;

        public CanServerRun(Action<XmlDocument> editConfiguration = null)
        {
            m_Server = new ServerRun(prepare: root =>
            {
                if (editConfiguration == null)
                    return;
                string file = Path.Combine(root, "CommonAppData", "Active Configuration.xml");
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                editConfiguration(doc);
                doc.Save(file);
            });
        }

        /// <summary>The connection of the last client logged in.</summary>
        public MTBConnection Connection;

        /// <summary>Logs a client in and returns its root.</summary>
        public IMTBRoot Login(out string clientID)
        {
            MTBConnection connection = Connection = new MTBConnection();
            connection.Login("en", out clientID);
            connection.Init(clientID);
            return connection.GetRoot(clientID);
        }

        public void Dispose()
        {
            m_Server.Dispose();
        }
    }

    /// <summary>Client sink for changer events, called back by the server.</summary>
    public class ChangerEventSink : MTBEventSinkBase
    {
        public readonly ManualResetEvent Changed = new ManualResetEvent(false);
        public readonly ManualResetEvent Settled = new ManualResetEvent(false);
        public short ChangedTo;
        public short SettledAt;

        public void OnPositionChanged(short position)
        {
            ChangedTo = position;
            Changed.Set();
        }

        public void OnPositionSettled(short position)
        {
            SettledAt = position;
            Settled.Set();
        }
    }

    /// <summary>Client sink for lamp events: set when the lamp reports switched on.</summary>
    public class LampEventSink : MTBEventSinkBase
    {
        public readonly ManualResetEvent On = new ManualResetEvent(false);

        public void OnOnOffChanged(MTBOnOff onOff)
        {
            if (onOff == MTBOnOff.On)
                On.Set();
        }
    }

    /// <summary>Client sink for the CAN bus monitor of the server configuration.</summary>
    public class CanMonitorSink : MTBEventSinkBase
    {
        public readonly ManualResetEvent Sent = new ManualResetEvent(false);
        public readonly ManualResetEvent Received = new ManualResetEvent(false);

        public void OnMonitorMessage(object monMode, short portNbr, string stTime, object msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNbr, short cmdSubNbr, short sPID, object vData)
        {
            if (monMode.ToString().Contains("SendMsg"))
                Sent.Set();
            if (monMode.ToString().Contains("ReceiveMsg"))
                Received.Set();
        }
    }
}
