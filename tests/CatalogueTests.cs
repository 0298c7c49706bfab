using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// Issue 18: every device template of the catalogue (CommonAppData/MTBComponents*.xml), with the
    /// component templates its child slots name, added as the editor adds it (simulation on, a port
    /// of its own) starts with the server: the device is connected and each component served.
    /// </summary>
    public class CatalogueTests
    {
        /// <summary>Templates known not to start yet, with the issue that gives their stand-in what it lacks.</summary>
        static readonly string[] KnownFailing =
        {
            // issue 20: the Pollux objective changer (037 Init: the stage) and slide scanner (FinishInitialization: the
            // nosepiece) use components of the main device; on a device of their own they do not start
            "MTBCtrlLoaderDevicePollux", "MTBCtrlObjectiveChangerDevicePollux",
            // RT (049-056), from the code itself: no device but a CAN port or RT wrapper device reports
            // IsConnected (007 MTBCtrlDevice.IsConnected is false), so the BMCM card (an RT server
            // device; it starts and serves its ports) and the container devices never count as
            // connected; the containers take their CAN29 and LVDS parts from other devices named in
            // <Slave> (049 MTBRTCtrlContainerDevice.Init), which a one-device configuration cannot
            // give: LSM 800 and MuSPIM drop out without their CAN29 node (InitDeviceFromHardware),
            // the laser module 800 throws without it (054 MTBRTCtrlLasermodul800.FinishInitialization)
            "RTBMCM", "RTLasermodul800", "RTLSM800", "RTMuSPIM",
        };

        /// <summary>The catalogue's nodes, its include files read in.</summary>
        static List<XmlNode> Nodes()
        {
            string dir = Path.Combine(ServerRun.RepoRoot, "CommonAppData");
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(dir, "MTBComponents.xml"));
            List<XmlNode> nodes = doc.SelectNodes("/MTBComponents/Nodes/Node").Cast<XmlNode>().ToList();
            foreach (XmlElement include in doc.SelectNodes("//MTBInclude"))
            {
                XmlDocument part = new XmlDocument();
                part.Load(Path.Combine(dir, include.GetAttribute("File")));
                nodes.AddRange(part.SelectNodes("/MTBComponents/Nodes/Node").Cast<XmlNode>());
            }
            return nodes;
        }

        /// <summary>
        /// The device templates, but inactive ones (Device.none: the kernel skips them) and those of the
        /// base class MTBCtrlDevice, which drives no hardware and never connects (MTBCtrlDevice: not
        /// IsControllableDevice).
        /// </summary>
        public static IEnumerable<object[]> Devices()
        {
            return Nodes().Where(n => n.SelectSingleNode("Configuration[@Parent='Devices']/*[not(@Active='false') and @Class!='MTBCtrlDevice,MTBKernel']") != null)
                .Select(n => n.Attributes["Name"].Value).Except(KnownFailing).Select(name => new object[] { name });
        }

        /// <summary>
        /// Adds the template as MainForm.InsertNode does: its configuration element goes under its
        /// Parent, then each child slot takes its Default, else the first template of its type.
        /// </summary>
        static XmlNode Insert(List<XmlNode> nodes, XmlNode destination, XmlNode template, XmlElement slot)
        {
            XmlElement config = (XmlElement)template.SelectSingleNode("Configuration");
            XmlElement added = (XmlElement)destination.SelectSingleNode(config.GetAttribute("Parent"))
                .AppendChild(destination.OwnerDocument.ImportNode(config.FirstChild, true));
            added.SetAttribute("MyChildId", slot == null ? "1" : slot.GetAttribute("Id"));
            if (slot != null && slot.HasAttribute("Position"))
                added.SetAttribute("Position", slot.GetAttribute("Position"));
            foreach (XmlElement child in template.SelectNodes("Child[@Id]"))
            {
                string name = child.GetAttribute("Default");
                XmlNode next = name.Length != 0 ? nodes.First(n => n.Attributes["Name"].Value == name)
                    : nodes.FirstOrDefault(n => n.Attributes["Type"].Value == child.SelectSingleNode("Type").InnerText);
                if (next != null)
                    Insert(nodes, added, next, child);
            }
            return added;
        }

        [Theory]
        [MemberData(nameof(Devices))]
        public void DeviceTemplateStarts(string name)
        {
            List<XmlNode> nodes = Nodes();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<MTBConfiguration><Devices/></MTBConfiguration>");
            XmlNode device = Insert(nodes, doc.DocumentElement, nodes.First(n => n.Attributes["Name"].Value == name), null);
            device["SimulationMode"].InnerText = "true";
            string[] ids = device.SelectNodes("Components/Component/@MTBId").Cast<XmlNode>().Select(a => a.Value).ToArray();

            using (CanServerRun run = new CanServerRun(d => d.SelectSingleNode("//MTBConfiguration/Devices").InnerXml = device.OuterXml))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                Assert.True(root.GetDeviceCount() == 1 && root.GetDevice(0).IsConnected, name + " is not connected");
                foreach (string id in ids)
                    Assert.True(root.GetComponent(id) != null, id + " of " + name + " is not served");
            }
        }
    }
}
