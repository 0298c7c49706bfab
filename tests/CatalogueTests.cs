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
            // issue 19: CAN11 firmware stand-ins (focus, lamps, shutters, servos of 015/017/018)
            "Axiovert200", "AxioPlanVert", "Axiovert200Focus", "AxioPlanVertFocus", "Can11TubeShutter", "Can11ExtShutter", "FluoArc", "Can11ApoTome",
            // issue 20: Can29Stands stand-ins and MTBSimPhoenix (stands, ApoTome 008, 013, 016, LED 024, Pollux 037)
            "MTBCtrlDevicePhoenix", "MTBCtrlDeviceAurora", "MTBCtrlDeviceAquila", "MTBCtrlDeviceAxioImagerZ2", "MTBCtrlDeviceAxioImagerD1", "MTBCtrlDeviceAxioVertA1",
            "MTBCtrlDeviceAxioscopeLab", "AxioScope57", "MTBCtrlDeviceCan29Stands", "MTBCtrlDeviceITK", "MTBCtrlCan29ApoTomeDevice", "MTBCtrlDeviceFluorescenceLED", "Aquarius",
            "MTBCtrlColibriDevicePollux", "MTBCtrlCameraChangerDevicePollux", "MTBCtrlCondenserDevicePollux", "MTBCtrlLoaderDevicePollux", "MTBCtrlMainDevicePollux",
            "MTBCtrlObjectiveChangerDevicePollux", "MTBCtrlPrescanDevicePollux", "MTBCtrlReflectorDevicePollux", "MTBCtrlTLDevicePollux",
            // issue 21: RT stand-ins (049-056)
            "RTMicoIF", "RTExpressCardIF", "RTBMCM", "RTCan29", "RTLasermodul800", "RTLSM800", "RTLVDSLSM800", "RTLVDSLasermodule800", "RTMuSPIM", "RTMDS", "RTAOTF",
            // no issue yet: stand-ins of 026-046 (REO, WEGA, Vitro, CSU, Linkam, MAC, Sutter) and of the stand-alone CAN29 parts lack commands or constructors
            "MTBCtrlDeviceREO", "MTBCtrlElectronicModuleDeviceREO", "ElectronicModuleDeviceREO.3", "MTBCtrlObjectiveChangerDeviceREO", "MTBCtrlFocusDeviceREO", "MTBCtrlOpticsDeviceREO",
            "MTBCtrlSyCopDeviceREO", "MTBCtrlPhotoIntermediateTubeDeviceREO", "FlLEDIntermediateTubeREO", "MTBCtrlAnalyzerIntermediateTubeDeviceREO", "MTBCtrlCLX000LEDDeviceREO",
            "CLX000LEDDeviceREO.2", "CLX000LEDDeviceREO.3", "MTBCtrlOpticsDeviceWEGA", "WEGA.FLIntermediateTube", "MTBCtrlDL450Device", "MTBCtrlFocusDeviceVitro",
            "MTBCtrlInterfaceDeviceVitro", "MTBCtrlTriggerDeviceVitro",
            "Can29AutoFocus", "Can29DefiniteFocus", "Can29HXP120", "Can29HXP120V",
            "Can29Parts", "Can29Servos",
            // MTBComponents.xml: Can29Stage's two StageAxis slots take the same first template; the dummy stand is no simulated device
            "Can29Stage", "DummyMicroscope",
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

        public static IEnumerable<object[]> Devices()
        {
            return Nodes().Where(n => n.SelectSingleNode("Configuration[@Parent='Devices']") != null)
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
