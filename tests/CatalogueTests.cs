using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Config;

namespace MTB.Tests
{
    /// <summary>
    /// Every device template of the catalogue (CommonAppData/MTBComponents*.xml), with the component
    /// templates its child slots take, and every template put on a port, added, saved and reloaded by the
    /// editor, starts with the server.
    /// </summary>
    public class CatalogueTests : IClassFixture<CatalogueEdits>
    {
        /// <summary>Templates known not to start yet, with the reason.</summary>
        static readonly string[] KnownFailing =
        {
            // the Pollux objective changer (037 Init: the stage) and slide scanner (FinishInitialization: the
            // nosepiece) use components of the main device; on a device of their own they do not start
            "MTBCtrlLoaderDevicePollux", "MTBCtrlObjectiveChangerDevicePollux",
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
        /// The templates put on a port, a child slot with a Prefix of a component (the editor links them to the
        /// component as slaves, their pages read the prefix): those of the port's types but the empty port (an
        /// inactive template), each with the device template holding the port's component by default and the prefix.
        /// </summary>
        public static Dictionary<string, string[]> Attachments()
        {
            List<XmlNode> nodes = Nodes();
            Dictionary<string, string[]> attachments = new Dictionary<string, string[]>();
            foreach (XmlElement port in nodes.SelectMany(n => n.SelectNodes("Child[@Prefix]").Cast<XmlElement>()))
            {
                string component = port.ParentNode.Attributes["Name"].Value;
                XmlNode host = nodes.First(n => n.SelectSingleNode("self::*[Configuration/@Parent='Devices' and Child/@Default='" + component + "']") != null);
                foreach (XmlElement type in port.SelectNodes("Type"))
                    foreach (XmlElement attachment in nodes.Where(n => ((XmlElement)n).GetAttribute("Type") == type.InnerText && n.SelectSingleNode("Configuration/*[@Active='false']") == null))
                        attachments[attachment.GetAttribute("Name")] = new[] { host.Attributes["Name"].Value, port.GetAttribute("Prefix") };
            }
            return attachments;
        }

        /// <summary>The device templates and the templates put on a port.</summary>
        public static IEnumerable<object[]> Templates()
        {
            return Devices().Concat(Attachments().Keys.Except(KnownFailing).Select(name => new object[] { name }));
        }

        /// <summary>Templates whose class never reports connected (007 MTBCtrlDevice.IsConnected): only a CAN port or RT
        /// wrapper device does, not the BMCM card (an RT server device), the RT container devices nor the double camera
        /// adapter and the Axioscope Lab's LED outputs (MTBCtrlDevice).</summary>
        static readonly string[] NotConnecting = { "RTBMCM", "RTLasermodul800", "RTLSM800", "RTMuSPIM", "DoubleCameraAdapter", "LEDOutput.385", "PowerLEDOutput.470" };

        readonly CatalogueEdits m_Edits;

        public CatalogueTests(CatalogueEdits edits)
        {
            m_Edits = edits;
        }

        /// <summary>
        /// The template as the editor added, saved and reloaded it (CatalogueEdits) without an
        /// error box; the server started on the saved file serves each component and reports the device
        /// (of a component put on a port: the device holding it) connected where its class can.
        /// </summary>
        [Theory]
        [MemberData(nameof(Templates))]
        public void DeviceTemplateStarts(string name)
        {
            Assert.True(!m_Edits.Errors.ContainsKey(name), name + ": " + (m_Edits.Errors.ContainsKey(name) ? m_Edits.Errors[name] : ""));
            using (CanServerRun run = new CanServerRun(d => d.LoadXml(m_Edits.Saved[name])))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                XmlNode device = m_Edits.SavedDevice(name);
                Assert.Equal("true", device["SimulationMode"].InnerText);
                Assert.True(NotConnecting.Contains(name) || root.GetDeviceFullConfig(device.Attributes["Name"].Value).IsConnected, name + " is not connected");
                foreach (XmlNode id in device.SelectNodes("../Device[not(@Active='false')]/Components/Component[not(@Active='false')]/@MTBId"))
                    Assert.True(root.GetComponent(id.Value) != null, id.Value + " of " + name + " is not served");
            }
        }
    }

    /// <summary>
    /// The editor's part of CatalogueTests.DeviceTemplateStarts, for every template against one server whose
    /// configuration holds no device: the template goes into the configuration's first slot as the component
    /// list's Add puts it (MainForm.ReplaceNode, its page built), a template put on a port into that port of its
    /// device template in the first slot, into simulation by the configuration's Simulate
    /// All, is applied (saveConfiguration) and read back (the server's change event reloads the tree). Kept: the
    /// saved file, or the error boxes shown and exceptions thrown (the editor is then opened anew).
    /// </summary>
    public class CatalogueEdits
    {
        public readonly Dictionary<string, string> Saved = new Dictionary<string, string>();
        public readonly Dictionary<string, string> Errors = new Dictionary<string, string>();

        public CatalogueEdits()
        {
            List<string> shown = new List<string>();
            using (CanServerRun run = new CanServerRun(d => d.SelectSingleNode("//MTBConfiguration/Devices").InnerXml = ""))
            using (System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer { Interval = 100 })
            {
                // a client of the configuration only (no Init: the server starts no device): it reads the saved file and
                // puts the empty one back after a failure
                string clientID;
                run.Connection = new MTBConnection();
                run.Connection.Login("en", out clientID);
                IMTBConfiguration configuration = run.Connection.GetConfiguration(clientID);
                string empty = configuration.ReadConfiguration();
                dialogs.Tick += (s, e) =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        shown.Add(MTBConfigHardwareTests.Texts(dialog));
                        dialog.DialogResult = DialogResult.OK;
                    }
                };
                dialogs.Start();
                MainForm form = null;
                Dictionary<string, string[]> attachments = CatalogueTests.Attachments();
                foreach (object[] args in CatalogueTests.Templates())
                {
                    string name = (string)args[0];
                    shown.Clear();
                    try
                    {
                        if (form == null)
                        {
                            // the editor's CAN-server cache keeps its client in static fields: not one of an earlier server
                            typeof(MTBConfigCanServerCache).GetField("m_ClientID", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
                            form = new MainForm();
                            form.Show();
                        }
                        TreeView tree = MTBConfigTests.Field<TreeView>(form, "configTree");
                        MTBConfigTests.PumpUntil(() => tree.Nodes.Count == 2);
                        TreeNode config = tree.Nodes[1];
                        string[] port;
                        if (attachments.TryGetValue(name, out port))
                            form.ReplaceNode(MTBConfigTests.Find(form.ReplaceNode(config.Nodes[0], port[0]).Nodes, port[1] + ": "), name);
                        else
                            form.ReplaceNode(config.Nodes[0], name);
                        tree.SelectedNode = config;
                        Application.DoEvents();
                        MTBConfigTests.Field<CheckBox>(config.Tag, "checkBoxSimulateAll").CheckState = CheckState.Checked;
                        MTBConfigTests.Field<Button>(form, "applyButton").PerformClick();
                        MTBConfigTests.PumpUntil(() => tree.Nodes.Count != 2 || tree.Nodes[1] != config || shown.Count != 0);
                        if (shown.Count == 0)
                            Saved[name] = configuration.ReadConfiguration();
                    }
                    catch (Exception e)
                    {
                        shown.Add(e.ToString());
                    }
                    if (shown.Count != 0)
                    {
                        Errors[name] = string.Join("\n", shown);
                        configuration.WriteConfiguration(empty);
                        if (form != null)
                            form.Dispose();
                        form = null;
                    }
                }
                if (form != null)
                    form.Dispose();
            }
        }

        /// <summary>The template's device in its saved file, or the device holding the template's component.</summary>
        public XmlNode SavedDevice(string name)
        {
            XmlDocument saved = new XmlDocument();
            saved.LoadXml(Saved[name]);
            return saved.SelectSingleNode("//MTBConfiguration/Devices/Device[@Name='" + name + "' or Components/Component/@Name='" + name + "']");
        }
    }
}
