using System;
using System.Collections;
using System.Collections.Generic;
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

        /// <summary>The server with the given devices (Template) in the active configuration.</summary>
        public CanServerRun(params XmlNode[] devices)
            : this(doc =>
            {
                XmlNode list = doc.SelectSingleNode("//MTBConfiguration/Devices");
                list.InnerXml = "";
                foreach (XmlNode device in devices)
                    list.AppendChild(doc.ImportNode(device, true));
            })
        {
        }

        /// <summary>
        /// A device template of the catalogue (CommonAppData/MTBComponents.xml and its include files)
        /// added as the editor adds it (MainForm.InsertNode): its configuration element under its
        /// Parent, then each child slot's Default, else the first template of the slot's type, the
        /// same way; simulation on, on the given USB port. The first slot whose types take a template
        /// chosen holds that one instead, as when it is picked there from the component list.
        /// </summary>
        public static XmlNode Template(string name, int port, params string[] chosen)
        {
            string dir = Path.Combine(ServerRun.RepoRoot, "CommonAppData");
            XmlDocument catalogue = new XmlDocument();
            catalogue.Load(Path.Combine(dir, "MTBComponents.xml"));
            foreach (XmlElement include in catalogue.SelectNodes("//MTBInclude"))
            {
                XmlDocument part = new XmlDocument();
                part.Load(Path.Combine(dir, include.GetAttribute("File")));
                foreach (XmlNode node in part.SelectNodes("/MTBComponents/Nodes/Node"))
                    catalogue.DocumentElement["Nodes"].AppendChild(catalogue.ImportNode(node, true));
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<MTBConfiguration><Devices/></MTBConfiguration>");
            XmlElement device = Insert(catalogue, doc.DocumentElement, name, "1", "", chosen);
            device["SimulationMode"].InnerText = "true";
            device.SetAttribute("PortNo", port.ToString());
            return device;
        }

        static XmlElement Insert(XmlDocument catalogue, XmlNode destination, string name, string childId, string position, string[] chosen)
        {
            XmlElement template = (XmlElement)catalogue.SelectSingleNode("//Node[@Name='" + name + "']");
            XmlElement config = (XmlElement)template["Configuration"];
            XmlElement added = (XmlElement)destination.SelectSingleNode(config.GetAttribute("Parent"))
                .AppendChild(destination.OwnerDocument.ImportNode(config.FirstChild, true));
            added.SetAttribute("MyChildId", childId);
            if (position.Length != 0)
                added.SetAttribute("Position", position);
            foreach (XmlElement child in template.SelectNodes("Child[@Id]"))
            {
                int pick = Array.FindIndex(chosen, c => c != null && child.SelectSingleNode("Type[.=//Node[@Name='" + c + "']/@Type]") != null);
                XmlNode next = pick < 0 ? null : catalogue.SelectSingleNode("//Node[@Name='" + chosen[pick] + "']");
                if (pick >= 0)
                    chosen[pick] = null;
                if (next == null)
                    next = child.GetAttribute("Default").Length != 0 ? catalogue.SelectSingleNode("//Node[@Name='" + child.GetAttribute("Default") + "']")
                        : catalogue.SelectSingleNode("//Node[@Type='" + child["Type"].InnerText + "']");
                if (next != null)
                    Insert(catalogue, added, next.Attributes["Name"].Value, child.GetAttribute("Id"), child.GetAttribute("Position"), chosen);
            }
            return added;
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

    /// <summary>Client sink for key function events: set when a key is reported executed.</summary>
    public class KeyEventSink : MTBEventSinkBase
    {
        public readonly ManualResetEvent Executed = new ManualResetEvent(false);
        public int Key = -1;

        public void OnExecute(int keyIndex)
        {
            Key = keyIndex;
            Executed.Set();
        }
    }

    /// <summary>Client sink for continual events: set when the position settles.</summary>
    public class ContinualEventSink : MTBEventSinkBase
    {
        public readonly AutoResetEvent Settled = new AutoResetEvent(false);

        public void OnPositionSettled(Hashtable positions)
        {
            Settled.Set();
        }
    }

    /// <summary>Client sink for the CAN bus monitor of the server configuration.</summary>
    public class CanMonitorSink : MTBEventSinkBase
    {
        public readonly ManualResetEvent Sent = new ManualResetEvent(false);
        public readonly ManualResetEvent Received = new ManualResetEvent(false);
        readonly List<string> m_Sent = new List<string>();

        public void OnMonitorMessage(object monMode, short portNbr, string stTime, object msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNbr, short cmdSubNbr, short sPID, object vData)
        {
            if (monMode.ToString().Contains("SendMsg"))
            {
                lock (m_Sent)
                    m_Sent.Add(Convert.ToString(vData));
                Sent.Set();
            }
            if (monMode.ToString().Contains("ReceiveMsg"))
                Received.Set();
        }

        /// <summary>How often the text was sent.</summary>
        public int Count(string message)
        {
            lock (m_Sent)
                return m_Sent.FindAll(m => m == message).Count;
        }
    }

    /// <summary>Client sink for descriptor events: the writes reported, as "block/entry=value".</summary>
    public class DescriptorEventSink : MTBEventSinkBase
    {
        public readonly System.Collections.Generic.List<string> Written = new System.Collections.Generic.List<string>();

        public void OnDescriptorChanged(bool permanent, ushort blockID, ushort entryID, object data)
        {
            lock (Written)
                Written.Add(blockID.ToString("X") + "/" + entryID.ToString("X") + "=" + data);
        }
    }

    /// <summary>Client sink for immersion events: what was reported, as "Available=..", "Primed=.." or the working state.</summary>
    public class ImmersionEventSink : MTBEventSinkBase
    {
        public readonly System.Collections.Generic.List<string> Reported = new System.Collections.Generic.List<string>();

        public void OnAvailableChanged(bool available)
        {
            lock (Reported)
                Reported.Add("Available=" + available);
        }

        public void OnPrimingChanged(bool primed)
        {
            lock (Reported)
                Reported.Add("Primed=" + primed);
        }

        public void OnWorkingStateChanged(MTBImmersionWorkingState workingState)
        {
            lock (Reported)
                Reported.Add(workingState.ToString());
        }
    }
}
