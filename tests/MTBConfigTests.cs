using System.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using Xunit;

namespace MTB.Tests
{
    /// <summary>
    /// Drives the configuration editor (006) against a server started from a copy of bin/ and the
    /// shipped CommonAppData, so the server writes the copy.
    /// </summary>
    [Collection("MTBServer")]
    public class MTBConfigTests : IDisposable
    {
        readonly ServerRun m_Server;

        public MTBConfigTests()
        {
            // A second configuration to switch to.
            m_Server = new ServerRun("", root =>
            {
                string file = Path.Combine(root, "CommonAppData", "Active Configuration.xml");
                XmlDocument doc = Load(file);
                XmlNode second = doc.DocumentElement["MTBConfiguration"].CloneNode(true);
                second.Attributes["Name"].Value = "Second";
                doc.DocumentElement.AppendChild(second);
                doc.Save(file);
            });
            // the editor's CAN-server cache keeps its client in static fields: a client of an
            // earlier test's server must not be taken for one of this server
            typeof(ZENLELIO.MTB.Config.MTBConfigCanServerCache).GetField("m_ClientID", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
        }

        public void Dispose()
        {
            m_Server.Dispose();
        }

        string ActiveFile
        {
            get { return Path.Combine(m_Server.DataDir, "Active Configuration.xml"); }
        }

        static XmlDocument Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        XmlDocument LoadActive()
        {
            return Load(ActiveFile);
        }

        /// <summary>Starts a program of bin/ as the README does.</summary>
        Process Mono(string exe, string args = "")
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", exe + " " + args);
            info.WorkingDirectory = Path.Combine(m_Server.Root, "bin");
            info.UseShellExecute = false;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        internal static T Field<T>(object form, string name)
        {
            Type type = form.GetType();
            while (type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance) == null)
                type = type.BaseType;
            return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form);
        }

        internal static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        internal static TreeNode Find(TreeNodeCollection nodes, string text)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Text.Contains(text))
                    return node;
                TreeNode found = Find(node.Nodes, text);
                if (found != null)
                    return found;
            }
            return null;
        }

        [Fact]
        public void ActivateWithoutWindow()
        {
            Process config = Mono("MTBConfig.exe", "-A:Second");
            Assert.True(config.WaitForExit(60000));
            Assert.Equal("Second", LoadActive().DocumentElement["ActiveConfiguration"].InnerText);
        }

        [Fact]
        public void ShowsTreeAndComponentListAndSaves()
        {
            var form = new ZENLELIO.MTB.Config.MainForm();
            form.Show();
            TreeView tree = Field<TreeView>(form, "configTree");
            ListView list = Field<ListView>(form, "compList");
            PumpUntil(() => tree.Nodes.Count == 3);
            Assert.Equal("Dummy Microscope", tree.Nodes[1].Text);
            Assert.Equal("Second", tree.Nodes[2].Text);

            tree.SelectedNode = Find(tree.Nodes, "Plan 10x");
            Application.DoEvents();
            Assert.Contains(list.Items.Cast<ListViewItem>(), item => item.Text.StartsWith("Plan 40x"));

            // Rename the second configuration on its page and apply: the server's file holds it.
            tree.SelectedNode = tree.Nodes[2];
            Application.DoEvents();
            Field<TextBox>(tree.Nodes[2].Tag, "ConfigurationName").Text = "Renamed";
            TreeNode second = tree.Nodes[2];
            Field<Button>(form, "applyButton").PerformClick();
            PumpUntil(() => LoadActive().SelectSingleNode("//MTBConfiguration[@Name='Renamed']") != null);
            // Every device of the shipped configuration is kept, in the file and on the server.
            Assert.Equal(6, LoadActive().SelectNodes("//MTBConfiguration[@Name='Dummy Microscope']/Devices/Device").Count);
            var connection = new ZENLELIO.MTB.Api.MTBConnection();
            string id;
            connection.Login("en", out id);
            connection.Init(id);
            Assert.Equal(6, connection.GetRoot(id).GetDeviceCount());
            connection.Logout(id);
            // the server's change event reloads the tree before the form goes
            PumpUntil(() => tree.Nodes.Count == 3 && tree.Nodes[2] != second);
            form.Dispose();
        }

        [Fact]
        public void PlacesADeviceOfEachTypeAndKeepsThem()
        {
            var form = new ZENLELIO.MTB.Config.MainForm();
            form.Show();
            TreeView tree = Field<TreeView>(form, "configTree");
            PumpUntil(() => tree.Nodes.Count == 3);

            // The device slots of the second configuration take a catalogue device of each type:
            // Microscope, Can29Device, SerialDevice, Can11Device, HIDDevice, Device.
            string[] names = { "PhxStand", "MTBCtrlDeviceITK", "JulaboME", "Axiovert200", "AuroxSD62", "Device.none" };
            for (int i = 0; i < names.Length; i++)
                form.ReplaceNode(tree.Nodes[2].Nodes[i], names[i]);
            TreeNode second = tree.Nodes[2];
            Field<Button>(form, "applyButton").PerformClick();
            PumpUntil(() => LoadActive().SelectSingleNode("//MTBConfiguration[@Name='Second']/Devices/Device[@Name='" + names[0] + "']") != null);

            // Read again from the server (its change event reloads the tree), the editor shows them in their slots.
            PumpUntil(() => tree.Nodes.Count == 3 && tree.Nodes[2] != second);
            for (int i = 0; i < names.Length; i++)
                Assert.Equal(names[i], ((ZENLELIO.MTB.Config.PropBase)tree.Nodes[2].Nodes[i].Tag).configurationXmlNode.Attributes["Name"].Value);
            form.Dispose();
        }

        [Fact]
        public void UserReflectorIsOfferedAndPlaced()
        {
            var form = new ZENLELIO.MTB.Config.MainForm();
            form.Show();
            TreeView tree = Field<TreeView>(form, "configTree");
            ListView list = Field<ListView>(form, "compList");
            PumpUntil(() => tree.Nodes.Count == 3);

            // Options / user reflectors: a new one, OK.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form dialog in Application.OpenForms)
                {
                    if (dialog is ZENLELIO.MTB.Config.NewReflector)
                    {
                        timer.Stop();
                        Field<Button>(dialog, "buttonNew").PerformClick();
                        Field<Button>(dialog, "buttonOK").PerformClick();
                        return;
                    }
                }
            };
            timer.Start();
            typeof(ZENLELIO.MTB.Config.MainForm).GetMethod("optionsUserReflectors_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            timer.Dispose();

            tree.SelectedNode = Find(tree.Nodes[1].Nodes, "FL DAPI");
            Application.DoEvents();
            ListViewItem user = list.Items.Cast<ListViewItem>().Single(item => ((ZENLELIO.MTB.Config.MTBConfigCompListTag)item.Tag).Id.StartsWith("User."));
            user.Selected = true;
            Field<Button>(form, "addComp").PerformClick();
            Assert.Null(Find(tree.Nodes[1].Nodes, "FL DAPI"));
            Assert.NotNull(Find(tree.Nodes[1].Nodes, user.Text));
            form.Dispose();
        }
        [Fact]
        public void AddsComponentNewActiveAndDeleteConfiguration()
        {
            var form = new ZENLELIO.MTB.Config.MainForm();
            form.Show();
            TreeView tree = Field<TreeView>(form, "configTree");
            ListView list = Field<ListView>(form, "compList");
            PumpUntil(() => tree.Nodes.Count == 3);

            // Replace the first objective by the 40x from the component list.
            tree.SelectedNode = Find(tree.Nodes[1].Nodes, "Plan 10x");
            Application.DoEvents();
            Find(list.Items, "Plan 40x").Selected = true;
            Field<Button>(form, "addComp").PerformClick();
            Assert.Null(Find(tree.Nodes[1].Nodes, "Plan 10x"));

            // A new configuration becomes the active one; the second is deleted.
            TreeNode created = form.AddNewConfiguration("Third");
            form.DeleteTreeNode(tree.Nodes[2]);
            Field<Button>(form, "applyButton").PerformClick();
            PumpUntil(() => LoadActive().DocumentElement["ActiveConfiguration"].InnerText == "Third");
            XmlDocument doc = LoadActive();
            Assert.Null(doc.SelectSingleNode("//MTBConfiguration[@Name='Second']"));
            Assert.NotNull(doc.SelectSingleNode("//MTBConfiguration[@Name='Third']"));
            Assert.Equal(2, doc.SelectNodes("//MTBConfiguration[@Name='Dummy Microscope']//Element[@Name='Objective.Plan40x']").Count);
            form.Dispose();
        }

        /// <summary>
        /// The component list keeps one entry per text, so each slot of the catalogue offers
        /// its templates under texts of their own (as MainForm.UpdateComponentList makes them); the
        /// CSU's own emission filter changer, hidden behind the Pollux one before, is put back into
        /// its slot through the list's Add and served.
        /// </summary>
        [Fact]
        public void ComponentListOffersEveryTemplateOfASlot()
        {
            var form = new ZENLELIO.MTB.Config.MainForm();
            form.Show();
            TreeView tree = Field<TreeView>(form, "configTree");
            ListView list = Field<ListView>(form, "compList");
            PumpUntil(() => tree.Nodes.Count == 3);

            foreach (string types in form.XMTBComponents.Select("//Node/Child").Cast<XPathNavigator>().Select(c => string.Join(" or ", c.Select("Type").Cast<XPathNavigator>().Select(t => "@Type='" + t.Value + "'"))).Distinct())
            {
                string[] texts = form.XMTBComponents.Select("/MTBComponents/Nodes/Node[" + types + "]").Cast<XPathNavigator>().Select(node =>
                    ZENLELIO.MTB.Config.MTBConfigResource.GetComponentName(node.SelectSingleNode("Configuration/child::node()[@Name='" + node.GetAttribute("Name", "") + "']"), node)).ToArray();
                Assert.True(texts.Distinct().Count() == texts.Length, types + ": " + string.Join(", ", texts));
            }

            // the CSU in the active configuration, the Pollux emission filter changer in its emission filter slot
            TreeNode csu = form.ReplaceNode(tree.Nodes[1].Nodes[5], "MTBCtrlDeviceCSU");
            form.ReplaceNode(Find(csu.Nodes, "CSU Emission Filter Changer"), "MTBCtrlEmissionFilterChangerPollux");
            Application.DoEvents();
            ListViewItem own = list.Items.Cast<ListViewItem>().Single(item => ((ZENLELIO.MTB.Config.MTBConfigCompListTag)item.Tag).Id == "MTBCtrlEmissionFilterChangerCSU");
            own.Selected = true;
            Field<Button>(form, "addComp").PerformClick();
            TreeNode active = tree.Nodes[1];
            Field<Button>(form, "applyButton").PerformClick();
            PumpUntil(() => LoadActive().SelectSingleNode("//Device[@Name='MTBCtrlDeviceCSU']/Components/Component[@Class='MTBCtrlEmissionFilterChangerCSU,MTBKernel']") != null);
            var connection = new ZENLELIO.MTB.Api.MTBConnection();
            string id;
            connection.Login("en", out id);
            connection.Init(id);
            Assert.Equal(own.Text, connection.GetRoot(id).GetComponent("MTBEmissionFilterChanger").Name);
            connection.Logout(id);
            PumpUntil(() => tree.Nodes.Count == 3 && tree.Nodes[1] != active);
            form.Dispose();
        }

        [Fact]
        public void UserComponentDialogsAddEntries()
        {
            var connection = new ZENLELIO.MTB.Api.MTBConnection();
            string id;
            connection.Login("en", out id);
            var configuration = connection.GetConfiguration(id);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(configuration.ReadConfiguration());

            // Each dialog reads the user components when it is made, so one after the other.
            var components = new XPathDocument(new StringReader(configuration.ReadComponents())).CreateNavigator();
            foreach (Func<Form> make in new Func<Form>[] {
                () => new ZENLELIO.MTB.Config.NewReflector(configuration, doc, components),
                () => new ZENLELIO.MTB.Config.NewExcitationEmissionFilter(configuration, doc),
                () => new ZENLELIO.MTB.Config.NewSpectralInfluencer(configuration, doc),
                () => new ZENLELIO.MTB.Config.NewDualCameraSplitter(configuration, doc),
                () => new ZENLELIO.MTB.Config.NewGreyFilter(configuration, doc),
                () => new ZENLELIO.MTB.Config.NewPiezoFocus(configuration, doc) })
            {
                Form dialog = make();
                dialog.Show();
                AssertLaidOut(dialog, "MTBConfig-" + dialog.GetType().Name);
                // none of the type yet: Delete removes nothing
                Field<Button>(dialog, "buttonDelete").PerformClick();
                Field<Button>(dialog, "buttonNew").PerformClick();
                Field<Button>(dialog, "buttonOK").PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
            XmlDocument user = new XmlDocument();
            user.Load(Path.Combine(m_Server.DataDir, "UserComponents.xml"));
            foreach (string type in new[] { "Reflector", "ExcitationFilter", "Beamsplitter", "DoubleCameraSplitter", "GreyFilter", "UserPiezofocus" })
                Assert.NotNull(user.SelectSingleNode("/UserComponents/Nodes/Node[@Type='" + type + "']"));
            // the new piezo focus opens again as the objective type it was made with
            Assert.Equal(0, Field<ComboBox>(new ZENLELIO.MTB.Config.NewPiezoFocus(configuration, doc), "comboBoxType").SelectedIndex);
            connection.Logout(id);
        }

        [Fact]
        public void MainWindowLaysOutTreeListAndPage()
        {
            var form = new ZENLELIO.MTB.Config.MainForm();
            form.Show();
            TreeView tree = Field<TreeView>(form, "configTree");
            PumpUntil(() => tree.Nodes.Count == 3);
            tree.SelectedNode = tree.Nodes[1];
            Application.DoEvents();

            // Tree, list and the panel holding the page lie inside the window and do not overlap.
            Control[] parts = { tree, Field<ListView>(form, "compList"), Field<Panel>(form, "panel1") };
            foreach (Control part in parts)
            {
                Assert.True(part.Visible && part.Width > 100 && part.Height > 100);
                Assert.True(form.ClientRectangle.Contains(part.Bounds), part.Name + " " + part.Bounds);
                foreach (Control other in parts)
                    Assert.True(part == other || !part.Bounds.IntersectsWith(other.Bounds), part.Name + " overlaps " + other.Name);
            }
            // The configuration, objective and reflector pages fill the panel and show all their
            // controls and texts.
            foreach (string node in new[] { "Dummy Microscope", "Plan 10x", "DAPI" })
            {
                tree.SelectedNode = Find(tree.Nodes[1].Nodes, node) ?? tree.Nodes[1];
                Application.DoEvents();
                Control page = (Control)tree.SelectedNode.Tag;
                Assert.Same(parts[2], page.Parent);
                Assert.True(parts[2].ClientRectangle.Contains(page.Bounds), "page " + page.Bounds);
                AssertLaidOut(form, "MTBConfig-" + node.Replace(" ", ""));
            }
            // So do the pages of catalogue entries, made from the entry's own configuration.
            Control shown = (Control)tree.SelectedNode.Tag;
            MethodInfo pageOf = typeof(ZENLELIO.MTB.Config.MainForm).GetMethod("GetPropertyPage", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string), typeof(TreeNode), typeof(XmlNode) }, null);
            foreach (string name in new[] { "MTBCtrlRLVirtualFilterChangerPhoenix", "MTBCtrlDeviceCan29Stands", "Can29AutoFocus", "MTBCtrlObjectiveChangerPhoenix",
                "MTBCtrlWSB500Focus", "MTBCtrlIncubationAirHeaterChannelPeCon", "MTBCtrlStageAxioImagerZ2", "MTBCtrlMicroscopeManagerPhoenix", "MTBCtrlMicroscopeManagerAurora",
                "MTBCtrlMicroscopeManagerAquila", "MTBCtrlFocusPhoenix", "MTBCtrlFocusAurora", "MTBCtrlFocusAxioImagerZ2", "MTBCtrlDevicePhoenix", "RTCan29",
                "MTBCtrlDeviceSutterLambdaDG", "MAC5000.FilterModule", "MTBCtrlFilterChangerMac", "MTBCtrlReflectorChangerAxioImagerZ2" })
            {
                XmlDocument entry = new XmlDocument();
                entry.LoadXml(form.XMTBComponents.SelectSingleNode("/MTBComponents/Nodes/Node[@Name='" + name + "']/Configuration/*").OuterXml);
                Control page = (Control)pageOf.Invoke(form, new object[] { name, new TreeNode(name), entry.DocumentElement });
                page.Bounds = shown.Bounds;
                parts[2].Controls.Remove(shown);
                parts[2].Controls.Add(shown = page);
                AssertLaidOut(form, "MTBConfig-" + page.GetType().Name);
            }
            // So do the device pages of stands, a stage, a laser module and scanners, the devices
            // put in a slot of the second configuration as the Add button puts them. The scanner
            // pages read the configuration's scanner component, which their catalogue templates
            // lack: the test's catalogue gives them one.
            foreach (XPathNavigator components in form.XMTBComponents.Select("/MTBComponents/Nodes/Node[@Name='RTLSM800' or @Name='RTLVDSLSM800' or @Name='RTMuSPIM']/Configuration/Device/Components").Cast<XPathNavigator>().Select(n => n.Clone()).ToList())
                components.AppendChild("<Component Class='MTBRTCtrlScannerDevice,MTBRTKernel' Name='Scanner' DisplayName='Scanner' MTBId='MTBLsmScanHeadDevice'/>");
            parts[2].Controls.Remove(shown);
            TreeNode slot = tree.Nodes[2].Nodes[0];
            // (the LVDS devices of the laser module and the LSM come with their container, as its slaves)
            foreach (string name in new[] { "MTBCtrlDeviceAxioImagerZ2", "MTBCtrlDeviceAurora", "MTBCtrlDeviceITK", "RTLasermodul800/LVDS Laser Module 800", "RTLSM800", "RTLSM800/LVDS LSM 800", "RTMuSPIM" })
            {
                slot = form.ReplaceNode(slot, name.Split('/')[0]);
                if (name.Contains("/"))
                    tree.SelectedNode = Find(slot.Nodes, name.Split('/')[1]);
                Assert.Same(name.Contains("/") ? tree.SelectedNode.Tag : slot.Tag, parts[2].Controls.Cast<Control>().Last());
                // the Z2 stand's administration page is left as the first commit lays it out: its
                // login box starts 5 px above its panel and reaches into the settings below, a
                // leftover "button1" lies beyond its user group, and the bounds of its start page
                // and lamp buttons overlap in their rows
                AssertLaidOut(form, "MTBConfig-" + parts[2].Controls.Cast<Control>().Last().GetType().Name, name != "MTBCtrlDeviceAxioImagerZ2" ? new string[0] :
                    new[] { "iM2Priviledges1", "button1", "radioButtonStartPageSelect", "radioButtonStartPageLast", "radioButtonLampOldState", "radioButtonLampFixed" });
            }
            // and the MAC stage's page, selected in the tree below its device
            tree.SelectedNode = Find(form.ReplaceNode(slot, "MAC5000.Stage").Nodes, "MAC Stage");
            AssertLaidOut(form, "MTBConfig-" + tree.SelectedNode.Tag.GetType().Name);
            Assert.Equal("Configurations", tree.Nodes[0].Text);
            form.Dispose();
        }

        /// <summary>
        /// Every shown control lies inside its parent, overlaps no shown sibling and has a text
        /// other than a control name; a screenshot of the window (in the temporary folder) is for
        /// a look at it. The controls named last are left as the page's own design places them.
        /// </summary>
        public static void AssertLaidOut(Control window, string shot, params string[] designed)
        {
            Application.DoEvents();
            // a class name (one word of capitalised parts) is no title
            Assert.False(System.Text.RegularExpressions.Regex.IsMatch(window.Text, "^[A-Z][a-z]+([A-Z][a-z]+)+$"), window.Text);
            AssertLaidOutChildren(window, designed);
            using (var bitmap = new System.Drawing.Bitmap(window.Width, window.Height))
            {
                using (var g = System.Drawing.Graphics.FromImage(bitmap))
                    g.CopyFromScreen(window.Location, System.Drawing.Point.Empty, window.Size);
                bitmap.Save(Path.Combine(Path.GetTempPath(), shot + ".png"));
            }
        }

        static void AssertLaidOutChildren(Control parent, string[] designed)
        {
            var shown = parent.Controls.Cast<Control>().Where(c => c.Visible && !(c is Label && c.Text.Length == 0) && !designed.Contains(c.Name)).ToList();
            // a scrolling panel shows what lies beyond it as far as a scroll bar it shows reaches
            System.Drawing.Rectangle area = parent.ClientRectangle;
            ScrollableControl scrolling = parent as ScrollableControl;
            if (scrolling != null && scrolling.AutoScroll && scrolling.HorizontalScroll.Visible)
                area.Width = scrolling.DisplayRectangle.Width;
            if (scrolling != null && scrolling.AutoScroll && scrolling.VerticalScroll.Visible)
                area.Height = scrolling.DisplayRectangle.Height;
            foreach (Control control in shown)
            {
                Assert.True(area.Contains(control.Bounds), control.Name + " " + control.Bounds + " outside " + parent.Name + " " + parent.ClientRectangle);
                // a control name or a raw string key is no text (a page's own Text is not shown)
                bool placeholder = System.Text.RegularExpressions.Regex.IsMatch(control.Text, "^(?i:label|button|groupbox)[0-9]*$|[a-z]+\\.[A-Z]") || control.Text.Length > 0 && control.Text == control.Name;
                Assert.False(placeholder && !(control is UserControl), control.Name + ": " + control.Text);
                foreach (Control other in shown)
                    Assert.True(control == other || !control.Bounds.IntersectsWith(other.Bounds), control.Name + control.GetType().Name + control.Bounds + " overlaps " + other.Name + other.GetType().Name + other.Bounds);
                if (control is ContainerControl && !(control is UpDownBase) || control is Panel || control is GroupBox || control is TabControl)
                    AssertLaidOutChildren(control, designed);
            }
        }

        [Fact]
        public void PropertyPageCancelLeavesAndOkStores()
        {
            // (Apply is driven by ShowsTreeAndComponentListAndSaves.)
            string before = File.ReadAllText(ActiveFile);
            foreach (string button in new[] { "cancelButton", "okButton" })
            {
                var form = new ZENLELIO.MTB.Config.MainForm();
                form.Show();
                TreeView tree = Field<TreeView>(form, "configTree");
                PumpUntil(() => tree.Nodes.Count == 3);
                tree.SelectedNode = Find(tree.Nodes[1].Nodes, "Dummy Microscope");
                Application.DoEvents();
                Field<CheckBox>(tree.SelectedNode.Tag, "simulateHardware").Checked = true;
                Field<Button>(form, button).PerformClick();
                Assert.True(form.IsDisposed);
                if (button == "cancelButton")
                    Assert.Equal(before, File.ReadAllText(ActiveFile));
            }
            Assert.Equal("true", LoadActive().SelectSingleNode("//MTBConfiguration[@Name='Dummy Microscope']//Device[@Name='DummyMicroscope']/SimulationMode").InnerText);
        }

        /// <summary>
        /// Simulate All, clicked on the configuration's page of a mix of simulated and real devices, goes on
        /// (Mono's three-state box steps from mixed to checked) and Apply writes every active device simulated.
        /// </summary>
        [Fact]
        public void SimulateAllPutsEveryDeviceIntoSimulation()
        {
            var form = new ZENLELIO.MTB.Config.MainForm();
            form.Show();
            TreeView tree = Field<TreeView>(form, "configTree");
            PumpUntil(() => tree.Nodes.Count == 3);
            tree.SelectedNode = tree.Nodes[1];
            Application.DoEvents();
            CheckBox simulateAll = Field<CheckBox>(tree.Nodes[1].Tag, "checkBoxSimulateAll");
            Assert.Equal(CheckState.Indeterminate, simulateAll.CheckState);
            typeof(CheckBox).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(simulateAll, new object[] { EventArgs.Empty });
            Assert.Equal(CheckState.Checked, simulateAll.CheckState);
            Field<Button>(form, "applyButton").PerformClick();
            PumpUntil(() => LoadActive().SelectSingleNode("//MTBConfiguration[@Name='Dummy Microscope']/Devices/Device[SimulationMode='false']") == null);
            Assert.Equal(6, LoadActive().SelectNodes("//MTBConfiguration[@Name='Dummy Microscope']/Devices/Device[SimulationMode='true']").Count);
            form.Dispose();
        }

        /// <summary>
        /// Runs a handler that opens a file dialog (Mono's own dialog form) and accepts that dialog
        /// with the given path typed into its file name box.
        /// </summary>
        static void RunWithFileDialog(ZENLELIO.MTB.Config.MainForm form, string handler, string path)
        {
            // Mono's file dialog opens in the desktop folder and stops at a message box where
            // there is none, as on a fresh machine
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            // only the dialog the handler opens: forms left open by earlier tests are not it
            var before = Application.OpenForms.Cast<Form>().ToList();
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form dialog in Application.OpenForms)
                {
                    if (before.Contains(dialog) || dialog.AcceptButton == null)
                        continue;
                    timer.Stop();
                    foreach (Control control in dialog.Controls)
                    {
                        if (control is ComboBox && ((ComboBox)control).DropDownStyle == ComboBoxStyle.DropDown && control.GetType().Name != "DirComboBox")
                            control.Text = path;
                    }
                    ((Button)dialog.AcceptButton).PerformClick();
                    return;
                }
            };
            timer.Start();
            typeof(ZENLELIO.MTB.Config.MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            timer.Dispose();
        }

        [Fact]
        public void ExportsAndImportsConfiguration()
        {
            string file = Path.Combine(m_Server.Root, "Second.mtb");
            var form = new ZENLELIO.MTB.Config.MainForm();
            form.Show();
            TreeView tree = Field<TreeView>(form, "configTree");
            PumpUntil(() => tree.Nodes.Count == 3);
            tree.SelectedNode = tree.Nodes[2];
            Application.DoEvents();
            RunWithFileDialog(form, "exportConfiguration_Click", file);
            XmlDocument export = new XmlDocument();
            export.Load(file);
            Assert.NotNull(export.SelectSingleNode("/MTB2004Export/MTBConfiguration[@Name='Second']"));

            // Delete the exported configuration and save, then import it back and save again.
            form.DeleteTreeNode(tree.Nodes[2]);
            Field<Button>(form, "applyButton").PerformClick();
            PumpUntil(() => LoadActive().SelectSingleNode("//MTBConfiguration[@Name='Second']") == null);
            RunWithFileDialog(form, "importConfiguration_Click", file);
            Assert.Equal("Second", tree.Nodes[2].Text);
            Field<Button>(form, "applyButton").PerformClick();
            PumpUntil(() => LoadActive().SelectSingleNode("//MTBConfiguration[@Name='Second']//Element[@Name='Objective.Plan40x']") != null);
            form.Dispose();
        }

        [Fact]
        public void AOTFDataStoresLinesAndRefusesAnEmptyField()
        {
            var connection = new ZENLELIO.MTB.Api.MTBConnection();
            string id;
            connection.Login("en", out id);
            var configuration = connection.GetConfiguration(id);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(configuration.ReadConfiguration());

            var dialog = new ZENLELIO.MTB.Config.EditAOTFData(configuration, doc);
            dialog.Show();
            var line = Field<ZENLELIO.MTB.Config.UCAOTFData>(dialog, "ucAOTF1W1");
            line.Wavelength = "488";
            line.Frequency = "110";
            line.Power = "20";
            // The second line lacks its frequency: UCAOTFData.IsValid refuses it, so OK leaves it out.
            line = Field<ZENLELIO.MTB.Config.UCAOTFData>(dialog, "ucAOTF1W2");
            line.Wavelength = "561";
            line.Power = "20";
            Field<Button>(dialog, "buttonOK").PerformClick();
            Assert.Equal(DialogResult.OK, dialog.DialogResult);

            XmlDocument user = new XmlDocument();
            user.Load(Path.Combine(m_Server.DataDir, "UserComponents.xml"));
            XmlNodeList lines = user.SelectNodes("/UserComponents/LaserLines/MasterAOTF/LaserLine");
            Assert.Equal(1, lines.Count);
            Assert.Equal("488", lines[0].Attributes["Wavelength"].Value);
            connection.Logout(id);
        }

        static ListViewItem Find(ListView.ListViewItemCollection items, string text)
        {
            foreach (ListViewItem item in items)
            {
                if (item.Text.Contains(text))
                    return item;
            }
            return null;
        }

        /// <summary>A Debug build shows the Debug Only menu; its Check MTBIds opens the MTB ids of the catalogue.</summary>
        [Fact]
        public void DebugOnlyMenuOpensItsDialog()
        {
            var form = new ZENLELIO.MTB.Config.MainForm();
            form.Show();
            PumpUntil(() => Field<TreeView>(form, "configTree").Nodes.Count == 3);
            MenuItem debug = form.Menu.MenuItems.Cast<MenuItem>().Single(item => item.Text == "Debug Only");
            Assert.True(debug.Visible);
            string shown = null;
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f is ZENLELIO.MTB.Config.CheckMTBIds).ToList())
                {
                    ListViewItem row = Find(Field<ListView>(dialog, "listViewResult").Items, "MTBObjectiveChanger");
                    shown = row == null ? "" : row.SubItems[1].Text;
                    dialog.Close();
                }
            };
            timer.Start();
            debug.MenuItems.Cast<MenuItem>().Single(item => item.Text == "Check MTBIds").PerformClick();
            timer.Dispose();
            Assert.Matches("^[1-9][0-9]*$", shown ?? "not shown");
            form.Dispose();
        }

        /// <summary>
        /// A user component made in its Options dialog (the menu handler, the index of its type in the
        /// dialog or -1, no handler: a catalogue entry), put on the slot of a changer position of a device
        /// template (the configuration's only device, put on the 2TV tube's back port where named), the
        /// slot's child id, the MTBId serving it, and what a client reads of it ({0}: the user component's name, {1}: its name shown).
        /// </summary>
        public static System.Collections.Generic.IEnumerable<object[]> UserComponentSlots()
        {
            return new[]
            {
                new object[] { "optionsUserReflectors_Click", 1, "MTBCtrlDevicePhoenix", "VivaTome2", 50018, "MTBFilterChangerVivaTome2", "{1}" },
                new object[] { "OptionsUserExcEmFilters_Click", 0, "MTBCtrlDeviceAquila", null, 50055, "MTBExcitationFilterChangerObserver", "450-490" },
                new object[] { "OptionsUserExcEmFilters_Click", 1, "MTBCtrlDeviceFluorescenceLED", null, 50113, "MTBFluorescenceLED", "{0} 450-490" },
                new object[] { "OptionsUserExcEmFilters_Click", 2, "MTBCtrlDeviceAquila", null, 50053, "MTBEmissionFilterChangerObserver", "450-490" },
                new object[] { "OptionsUserExcEmFilters_Click", 3, "MTBCtrlDeviceCSU", null, 50130, "MTBEmissionFilterChanger", "450-490" },
                new object[] { "OptionsUserSpectralInfluencers_Click", 0, "MTBCtrlDeviceCSU", null, 50126, "MTBDichroicBeamSplitterChanger", "influencer {1}" },
                new object[] { "optionsUserDualCameraSplitter_Click", 0, "MTBCtrlDevicePhoenix", null, 10163, "MTB2TVCamerasChanger", "MTBCameraPortStraight" },
                new object[] { "optionsUserDualCameraSplitter_Click", 1, "MTBCtrlDeviceCSU", null, 50128, "MTBPortChanger", "MTBCSULeftEmissionFilterChanger" },
                new object[] { "optionsUserGreyFilter_Click", 0, "MTBCtrlDeviceAquila", null, 50057, "MTBFLAttenuator", "{1} 100" },
                new object[] { "OptionsUserAuroxFilterSet_Click", 0, "AuroxSD62", null, 50015, "MTBFilterChanger", "{1}" },
                new object[] { "optionsUserPiezoFocus_Click", -1, "MTBCtrlDevicePhoenix", null, 50040, "MTBPiezoFocus", "{1}" },
                new object[] { null, -1, "MTBCtrlDeviceAquila", null, 50059, "MTBObjectiveChanger", "40" },
            };
        }

        [Theory]
        [MemberData(nameof(UserComponentSlots))]
        public void UserComponentIsPlacedOnItsSlotAndRead(string options, int type, string device, string port, int childId, string mtbId, string read)
        {
            var form = new ZENLELIO.MTB.Config.MainForm();
            form.Show();
            TreeView tree = Field<TreeView>(form, "configTree");
            ListView list = Field<ListView>(form, "compList");
            PumpUntil(() => tree.Nodes.Count == 3);

            // the Options dialog: its type, New (the wavelengths of a filter typed in), OK
            string name = "Objective.Plan40x";
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog == null)
                    return;
                timer.Stop();
                for (Type t = dialog.GetType(); type >= 0; t = t.BaseType)
                {
                    FieldInfo combo = t.GetField("comboBoxType", BindingFlags.NonPublic | BindingFlags.Instance) ?? t.GetField("comboBoxFilterType", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (combo == null)
                        continue;
                    ((ComboBox)combo.GetValue(dialog)).SelectedIndex = type;
                    break;
                }
                Field<Button>(dialog, "buttonNew").PerformClick();
                if (dialog.GetType().GetField("EmmLo1", BindingFlags.NonPublic | BindingFlags.Instance) != null)
                {
                    Field<TextBox>(dialog, "EmmLo1").Text = "450";
                    Field<TextBox>(dialog, "EmmHi1").Text = "490";
                }
                name = "User." + Field<TextBox>(dialog, "textBoxName").Text;
                Field<Button>(dialog, "buttonOK").PerformClick();
            };
            if (options != null)
            {
                timer.Start();
                typeof(ZENLELIO.MTB.Config.MainForm).GetMethod(options, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            }
            timer.Dispose();

            // the device alone in the configuration (and on the port), the component from the list onto the position's slot
            TreeNode host = form.ReplaceNode(tree.Nodes[1].Nodes[0], device);
            for (int i = 1; i < 6; i++)
                form.ReplaceNode(tree.Nodes[1].Nodes[i], "Device.none");
            Func<TreeNodeCollection, int, TreeNode> bySlot = null;
            bySlot = (nodes, id) => nodes.Cast<TreeNode>().Select(n => ((ZENLELIO.MTB.Config.IHierarchy)n.Tag).myChildId == id ? n : bySlot(n.Nodes, id)).FirstOrDefault(n => n != null);
            if (port != null)
                form.ReplaceNode(bySlot(host.Nodes, 10161), port);
            tree.SelectedNode = bySlot(tree.Nodes[1].Nodes, childId);
            Application.DoEvents();
            list.Items.Cast<ListViewItem>().Single(item => ((ZENLELIO.MTB.Config.MTBConfigCompListTag)item.Tag).Id == name).Selected = true;
            Field<Button>(form, "addComp").PerformClick();
            TreeNode active = tree.Nodes[1];
            tree.SelectedNode = active;
            Application.DoEvents();
            Field<CheckBox>(active.Tag, "checkBoxSimulateAll").CheckState = CheckState.Checked;
            Field<Button>(form, "applyButton").PerformClick();
            PumpUntil(() => LoadActive().SelectSingleNode("//MTBConfiguration[@Name='Dummy Microscope']//*[@Name='" + name + "' and @MyChildId='" + childId + "']") != null);

            var connection = new ZENLELIO.MTB.Api.MTBConnection();
            string id;
            connection.Login("en", out id);
            connection.Init(id);
            var component = connection.GetRoot(id).GetComponent(mtbId);
            string shown = component.Name;
            object element = component;
            if (component is ZENLELIO.MTB.Api.IMTBChanger changer)
            {
                element = Enumerable.Range(0, changer.GetElementCount()).Select(i => changer.GetElement(i)).Single(e => e.Position == 0);
                shown = ((ZENLELIO.MTB.Api.IMTBChangerElement)element).Name;
            }
            string value = element is ZENLELIO.MTB.Api.IMTBExcitationFilter x ? x.GetWavelengthArea(0).ExcitationLow + "-" + x.GetWavelengthArea(0).ExcitationHigh
                : element is ZENLELIO.MTB.Api.IMTBEmissionFilter m ? m.GetWavelengthArea(0).EmissionLow + "-" + m.GetWavelengthArea(0).EmissionHigh
                : element is ZENLELIO.MTB.Api.IMTBColorBeamSplitter c ? c.Successor1ID
                : element is ZENLELIO.MTB.Api.IMTBSpectralInfluencer b ? "influencer " + b.Name
                : element is ZENLELIO.MTB.Api.IMTBFilter g ? g.Name + " " + g.Transmission.ToString(System.Globalization.CultureInfo.InvariantCulture)
                : element is ZENLELIO.MTB.Api.IMTBReflector r ? r.LongName
                : element is ZENLELIO.MTB.Api.IMTBObjective o ? o.Magnification.ToString(System.Globalization.CultureInfo.InvariantCulture)
                : shown;
            if (element is ZENLELIO.MTB.Api.IMTBFluorescenceLED led)
            {
                string filter;
                short low, high;
                led.GetExcitationFilter(out filter, out low, out high);
                value = filter + " " + low + "-" + high;
            }
            Assert.Equal(string.Format(read, name, name.Substring(name.IndexOf('.') + 1)), value);
            connection.Logout(id);
            PumpUntil(() => tree.Nodes.Count == 3 && tree.Nodes[1] != active);
            form.Dispose();
        }
    }
}
