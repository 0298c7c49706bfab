using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ZENLELIO.MTB.Config;
using Xunit;

namespace MTB.Tests
{
	/// <summary>
	/// The configuration editor's hardware jobs against a server whose active configuration runs a
	/// simulated CAN29 stand (firmware MTBSimPhoenix on USB port 7) and a CSU (MTBSimCSU on RS232
	/// port 1); the configuration "Hardware" holds the same stand as real hardware, so the editor's
	/// ports reach the simulated firmware; so does the configuration "Phoenix" with the stand's
	/// device page.
	/// </summary>
	[Collection("MTBServer")]
	public class MTBConfigHardwareTests : IDisposable
	{
		const string Stand = @"<Device Class=""MTBCtrlCan29Device,MTBKernel"" Name=""PhxStand"" DisplayName=""Axio Imager"" External=""false"" CanNode=""25"" PortType=""USB"" PortNo=""7"" PortBaudAddr=""0"" RTSCTS=""false"" MyChildId=""1"">";
		const string Config = @"<?xml version=""1.0"" encoding=""utf-8""?>
<MTBConfigurations Name=""Active Configuration"" SchemaVersion=""1.0""><ActiveConfiguration>Simulated Stand</ActiveConfiguration><MTBVersion>1.0.0.0</MTBVersion>
<MTBConfiguration Name=""Simulated Stand""><Devices>" + Stand + @"<SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimPhoenix</SimulationClass>
<Simulation><ApplicationName>PHX_MasterControl</ApplicationName><ApplicationVersion>01.000</ApplicationVersion><ApplicationDate>2026-12-01</ApplicationDate><BIOSName>PHX_BIOS</BIOSName><BIOSVersion>01.000</BIOSVersion><BIOSDate>2026-12-01</BIOSDate><AdminPassword>phx-admin</AdminPassword><Wheel Nr=""2"" Motorization=""3"">3</Wheel>
<Servo Nr=""8"" Motorization=""3"" TypDeviation=""1"" MaxDeviation=""2"">1000</Servo><Axis Nr=""15"" Motorization=""3"" TypDeviation=""5"" MaxDeviation=""10""/>
<Descriptor Id=""1410"" Entry=""1"" Format=""1"">Nosepiece.Phx3</Descriptor><Descriptor Id=""1410"" Entry=""17"" Format=""1"">Objective.Plan40x</Descriptor>
<Descriptor Id=""1410"" Entry=""27"" Format=""1"">Objective.Plan10x</Descriptor><Descriptor Id=""1410"" Entry=""37"" Format=""1"">Objective.Plan20x</Descriptor>
<Descriptor Id=""1410"" Entry=""14"" Format=""1"">Air</Descriptor><Descriptor Id=""1410"" Entry=""24"" Format=""1"">Air</Descriptor><Descriptor Id=""1410"" Entry=""34"" Format=""1"">Air</Descriptor>
<Descriptor Id=""1410"" Entry=""15"" Format=""1"">BF</Descriptor><Descriptor Id=""1410"" Entry=""25"" Format=""1"">BF</Descriptor><Descriptor Id=""1410"" Entry=""35"" Format=""1"">BF</Descriptor>
<Descriptor Id=""1200"" Entry=""20"" Format=""3"">1</Descriptor><Descriptor Id=""1200"" Entry=""21"" Format=""3"">0</Descriptor><Descriptor Id=""1200"" Entry=""12"" Format=""3"">0</Descriptor>
<Descriptor Id=""1200"" Entry=""11"" Format=""3"">0</Descriptor><Descriptor Id=""1100"" Entry=""32"" Format=""3"">0</Descriptor><Descriptor Id=""1000"" Entry=""16"" Format=""5"">1</Descriptor>
</Simulation><Components/></Device>
<Device Class=""MTBCtrlCan29Device,MTBKernel"" Name=""AuroraStand"" DisplayName=""Aurora"" External=""false"" CanNode=""25"" PortType=""USB"" PortNo=""8"" PortBaudAddr=""0"" RTSCTS=""false""><SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimPhoenix</SimulationClass>
<Simulation><ApplicationName>AUR_MasterControl</ApplicationName><ApplicationVersion>01.000</ApplicationVersion><ApplicationDate>2026-12-01</ApplicationDate><BIOSName>AUR_BIOS</BIOSName><BIOSVersion>01.000</BIOSVersion><BIOSDate>2026-12-01</BIOSDate><Wheel Nr=""2"">2</Wheel>
<Descriptor Id=""1410"" Entry=""17"" Format=""1"">-</Descriptor><Descriptor Id=""1410"" Entry=""14"" Format=""1"">-</Descriptor><Descriptor Id=""1410"" Entry=""15"" Format=""1"">-</Descriptor>
<Descriptor Id=""1410"" Entry=""27"" Format=""1"">-</Descriptor><Descriptor Id=""1410"" Entry=""24"" Format=""1"">-</Descriptor><Descriptor Id=""1410"" Entry=""25"" Format=""1"">-</Descriptor></Simulation><Components/></Device>
<Device Class=""MTBCtrlCan29Device,MTBKernel"" Name=""FocusUnit"" DisplayName=""Focus unit"" External=""false"" CanNode=""96"" PortType=""USB"" PortNo=""9"" PortBaudAddr=""0"" RTSCTS=""false""><SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29FocusStabilizer</SimulationClass>
<Simulation><ApplicationName>AutoFocus</ApplicationName><ApplicationVersion>01.000</ApplicationVersion><ObjectiveListVersion>11</ObjectiveListVersion></Simulation><Components/></Device>
<Device Class=""MTBCtrlDeviceCSU,MTBKernel"" Name=""CSU"" DisplayName=""CSU"" External=""false"" CanNode=""0"" PortType=""RS232"" PortNo=""1"" PortBaudAddr=""115200"" RTSCTS=""false""><SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCSU</SimulationClass>
<Simulation><State Key=""SYSTEM"">CSU=1</State><State Key=""VER"">1.00</State></Simulation><Components/></Device></Devices></MTBConfiguration>
<MTBConfiguration Name=""Hardware""><Devices>" + Stand + @"<SimulationMode>false</SimulationMode><WriteConfig>WriteConfigAxioImager</WriteConfig><TechReport>ReportAxioImager</TechReport><Components>
<Component Class=""MTBCtrlObjectiveChanger,MTBKernel"" Name=""PhxNosepiece"" DisplayName=""Nosepiece"" MTBId=""MTBObjectiveChanger"" MyChildId=""2""><Motorization>1</Motorization><NumberOfPositions>3</NumberOfPositions><WriteConfig>WriteConfigAxioImagerNosepiece</WriteConfig><ChangerElements>
<Element Class=""MTBCtrlObjective,MTBKernel"" Name=""Objective.Plan10x"" Position=""0"" MyChildId=""11""><Magnification>10</Magnification><Aperture>0.25</Aperture><Immersion>Air</Immersion><Contrast>BF</Contrast></Element>
<Element Class=""MTBCtrlObjective,MTBKernel"" Name=""Objective.Plan20x"" Position=""1"" MyChildId=""12""><Magnification>20</Magnification><Aperture>0.45</Aperture><Immersion>Air</Immersion><Contrast>BF</Contrast></Element>
<Element Class=""MTBCtrlObjective,MTBKernel"" Name=""Objective.Plan40x"" Position=""2"" MyChildId=""13""><Magnification>40</Magnification><Aperture>0.65</Aperture><Immersion>Air</Immersion><Contrast>BF</Contrast></Element>
</ChangerElements></Component></Components></Device></Devices></MTBConfiguration>
<MTBConfiguration Name=""Phoenix""><Devices><Device Class=""MTBCtrlDevicePhoenix,MTBKernel"" Name=""MTBCtrlDevicePhoenix"" DisplayName=""Device"" External=""false"" CanNode=""25"" PortType=""USB"" PortNo=""7"" PortBaudAddr=""0"" RTSCTS=""false"" MyChildId=""1""><SimulationMode>false</SimulationMode><Components/></Device>
<Device Class=""MTBCtrlCan29Device,MTBKernel"" Name=""Can29DefiniteFocus"" DisplayName=""Definite Focus"" External=""false"" CanNode=""96"" PortType=""USB"" PortNo=""5"" PortBaudAddr=""0"" RTSCTS=""false"" MyChildId=""101""><SimulationMode>false</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29FocusStabilizer</SimulationClass><Simulation><ApplicationName>DF2_Control</ApplicationName><ApplicationVersion>2.00</ApplicationVersion></Simulation><Components/></Device></Devices></MTBConfiguration></MTBConfigurations>";

		readonly ServerRun m_Server;
		/// <summary>A client using the microscope: while it is in, the kernel runs the simulated stand.</summary>
		readonly ZENLELIO.MTB.Api.MTBConnection m_Client = new ZENLELIO.MTB.Api.MTBConnection();
		string m_ClientID;
		readonly MainForm m_Form;
		readonly TreeView m_Tree;
		readonly System.Windows.Forms.Timer m_Dialogs = new System.Windows.Forms.Timer();
		/// <summary>Texts of the message boxes answered (Yes/OK).</summary>
		readonly List<string> m_Shown = new List<string>();
		/// <summary>What is typed into the stand's admin login.</summary>
		string m_Password;
		/// <summary>What the layout check found wrong on the login dialog.</summary>
		string m_LoginLayout;
		/// <summary>The file a file dialog is answered with.</summary>
		string m_File;

		public MTBConfigHardwareTests()
		{
			m_Server = new ServerRun("", root => File.WriteAllText(Path.Combine(root, "CommonAppData", "Active Configuration.xml"), Config));
			m_Client.Login("en", out m_ClientID);
			m_Client.Init(m_ClientID);
			// the port cache keeps its client in static fields: a new server needs a new one
			typeof(MTBConfigCanServerCache).GetField("m_ClientID", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
			m_Dialogs.Interval = 100;
			m_Dialogs.Tick += AnswerDialogs;
			m_Dialogs.Start();
			m_Form = new MainForm();
			m_Form.Show();
			m_Tree = Field<TreeView>(m_Form, "configTree");
			PumpUntil(() => m_Tree.Nodes.Count == 4);
		}

		public void Dispose()
		{
			m_Dialogs.Stop();
			m_Form.Dispose();
			m_Client.Logout(m_ClientID);
			m_Server.Dispose();
		}

		/// <summary>Types the password into the login and answers every other dialog with Yes/OK.</summary>
		void AnswerDialogs(object sender, EventArgs e)
		{
			List<Form> forms = new List<Form>();
			foreach (Form form in Application.OpenForms)
				forms.Add(form);
			foreach (Form form in forms)
			{
				if (form is PhxAdminLogin)
				{
					try
					{
						MTBConfigTests.AssertLaidOut(form, "MTBConfig-PhxAdminLogin");
						Assert.Equal('*', Field<TextBox>(form, "textBoxPassword").PasswordChar);
					}
					catch (Exception ex)
					{
						m_LoginLayout = ex.Message;
					}
					Field<TextBox>(form, "textBoxPassword").Text = m_Password;
					Field<Button>(form, "buttonLogin").PerformClick();
				}
				else if (form.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm" && form.Visible)
				{
					// Mono's own file dialog: the file typed into its name box, then Open
					object owner = form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
					Field<ComboBox>(owner, "fileNameComboBox").Text = m_File;
					Field<Button>(owner, "openSaveButton").PerformClick();
				}
				else if (form != m_Form && form.Modal)
				{
					m_Shown.Add(Texts(form));
					form.DialogResult = DialogResult.Yes;
				}
			}
		}

		internal static string Texts(Control control)
		{
			string text = control.Text;
			foreach (Control child in control.Controls)
				text += " " + Texts(child);
			return text;
		}

		static T Field<T>(object target, string name)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if (field != null)
					return (T)field.GetValue(target);
			}
			throw new MissingFieldException(name);
		}

		static void Click(object target, string button)
		{
			Field<Button>(target, button).PerformClick();
			Application.DoEvents();
		}

		static void PumpUntil(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(60);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Assert.True(done());
		}

		TreeNode Node(string text)
		{
			foreach (TreeNode node in m_Tree.Nodes)
				if (node.Text == text)
					return node;
			return null;
		}

		TreeNode Select(TreeNode node)
		{
			m_Tree.SelectedNode = node;
			Application.DoEvents();
			return node;
		}

		/// <summary>A descriptor text entry as the stand-in holds it, read over a port of the server.</summary>
		string Descriptor(ushort id, byte entry, string configuration = "Hardware")
		{
			MTBConfigCanServerCache cache = new MTBConfigCanServerCache();
			short procId;
			BelbeNia.IPort port = cache.GetPort(Field<XmlDocument>(m_Form, "XmlConfiguration").SelectSingleNode("//MTBConfiguration[@Name='" + configuration + "']//Device[not(@Active='false')]"), out procId);
			try
			{
				return new MTBConfigIOPhoenix(port, procId).ReadTextDescriptorEntry(25, id, entry);
			}
			finally
			{
				cache.ReleasePort(port);
			}
		}

		[Fact]
		public void AutoConfigurationFindsTheStandsComponents()
		{
			TreeNode config = m_Form.AddNewConfiguration("Auto");
			TreeNode stand = Select(m_Form.ReplaceNode(config.Nodes[0], "PhxStand"));
			Field<MenuItem>(m_Form, "AutoConfig").PerformClick();
			Assert.True(m_Shown.Count == 0, string.Join("\n", m_Shown));
			TreeNode nosepiece = stand.Nodes[0];
			Assert.Equal("PhxNosepiece", ((PropBase)nosepiece.Tag).configurationXmlNode.Attributes["Name"].Value);
			string[] found = new string[3];
			foreach (TreeNode objective in nosepiece.Nodes)
			{
				XmlNode element = ((PropBase)objective.Tag).configurationXmlNode;
				found[int.Parse(element.Attributes["Position"].Value)] = element.Attributes["Name"].Value;
			}
			Assert.Equal(new[] { "Objective.Plan40x", "Objective.Plan10x", "Objective.Plan20x" }, found);

			// saved, the server's file holds them
			Field<Button>(m_Form, "applyButton").PerformClick();
			string file = Path.Combine(m_Server.DataDir, "Active Configuration.xml");
			PumpUntil(() => File.ReadAllText(file).Contains("Auto"));
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			Assert.NotNull(doc.SelectSingleNode("//MTBConfiguration[@Name='Auto']//Component[@Name='PhxNosepiece']/ChangerElements/Element[@Name='Objective.Plan40x' and @Position='0']"));
		}

		/// <summary>
		/// Apply keeps the saved connection, simulation and identity of a device: of the stand (PropCfg's page)
		/// and of the Definite Focus 2 device (a page on PropBase), not the catalogue's.
		/// </summary>
		[Fact]
		public void ApplyKeepsTheDevicesSettings()
		{
			Select(Node("Hardware"));
			Field<TextBox>(Node("Hardware").Tag, "ConfigurationName").Text = "Renamed";
			Field<Button>(m_Form, "applyButton").PerformClick();
			string file = Path.Combine(m_Server.DataDir, "Active Configuration.xml");
			PumpUntil(() => File.ReadAllText(file).Contains("Renamed"));
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			XmlNode stand = doc.SelectSingleNode("//MTBConfiguration[@Name='Simulated Stand']/Devices/Device[@Name='PhxStand']");
			Assert.Equal("true", stand["SimulationMode"].InnerText);
			Assert.Equal("ZENLELIO.MTB.Simulation.MTBSimPhoenix", stand["SimulationClass"].InnerText);
			Assert.Equal("phx-admin", stand["Simulation"]["AdminPassword"].InnerText);
			XmlNode focus = doc.SelectSingleNode("//MTBConfiguration[@Name='Phoenix']/Devices/Device[@Name='Can29DefiniteFocus']");
			Assert.Equal("5", focus.Attributes["PortNo"].Value);
			Assert.Equal("false", focus["SimulationMode"].InnerText);
			Assert.Equal("DF2_Control", focus["Simulation"]["ApplicationName"].InnerText);
		}

		[Fact]
		public void WritesConfigurationToTheStand()
		{
			Select(Node("Hardware"));
			Field<MenuItem>(m_Form, "WriteConfigurationToHardware").PerformClick();
			Assert.True(m_Shown.Count == 0, string.Join("\n", m_Shown));
			Assert.Equal("Objective.Plan10x", Descriptor(0x1410, 0x17));
			Assert.Equal("Objective.Plan20x", Descriptor(0x1410, 0x27));
			Assert.Equal("Objective.Plan40x", Descriptor(0x1410, 0x37));
		}

		[Fact]
		public void DevicePageReadsChangesAndReadsBack()
		{
			TreeNode stand = Select(Node("Hardware").Nodes[0]);
			Click(stand.Tag, "CfgRead");
			CheckBox dazzle = Field<CheckBox>(stand.Tag, "checkBox_DazzleProtection");
			Assert.False(dazzle.Checked);
			dazzle.Checked = true;
			Click(stand.Tag, "CfgSave");
			Assert.Single(m_Shown);
			dazzle.Checked = false;
			Click(stand.Tag, "CfgRead");
			Assert.True(dazzle.Checked);
		}

		[Fact]
		public void TechnicalReportNamesTheDevices()
		{
			string report = Path.Combine(Path.GetTempPath(), "MTB2011TechReport.txt");
			File.Delete(report);
			TreeNode config = Select(Node("Hardware"));
			Click(config.Tag, "buttonCreateReport");
			Assert.True(m_Shown.Count == 0, string.Join("\n", m_Shown));
			string text = File.ReadAllText(report);
			Assert.Contains("D e v i c e: Axio Imager", text);
			Assert.True(text.Contains("PHX_MasterControl"), text);
		}

		/// <summary>
		/// The Aurora stand of the catalogue, added as the editor adds it and set to the
		/// simulated stand's port, shows its page, writes and reports through the classes its entry names.
		/// </summary>
		[Fact]
		public void AuroraStandShowsPageWritesAndReports()
		{
			TreeNode config = m_Form.AddNewConfiguration("Aurora");
			TreeNode stand = Select(m_Form.ReplaceNode(config.Nodes[0], "MTBCtrlDeviceAurora"));
			XmlNode device = ((PropBase)stand.Tag).configurationXmlNode;
			device.Attributes["PortNo"].Value = "8";
			device.Attributes["CanNode"].Value = "25";
			device["SimulationMode"].InnerText = "false";
			Assert.True(stand.Tag is PropCfgAutoFunctions_Aurora && ((Control)stand.Tag).Visible);
			// the stand-in holds the nosepiece's descriptor only: the stand is written with it alone
			foreach (XmlNode component in device.SelectNodes("Components/Component[not(WriteConfig='WriteConfigAuroraNosepiece')]"))
				component.ParentNode.RemoveChild(component);

			Field<MenuItem>(m_Form, "WriteConfigurationToHardware").PerformClick();
			Assert.Equal("Pos.1", Descriptor(0x1410, 0x10, "Aurora"));
			string report = Path.Combine(Path.GetTempPath(), "MTB2011TechReport.txt");
			File.Delete(report);
			Click(Select(config).Tag, "buttonCreateReport");
			Assert.True(m_Shown.Count == 0, string.Join("\n", m_Shown));
			string text = File.ReadAllText(report);
			Assert.True(text.Contains("AUR_MasterControl"), text);
		}

		[Fact]
		public void UpdateComponentsSendsTheListsToTheStand()
		{
			string folder = Path.Combine(Path.GetTempPath(), "MTBSimPhoenix7");
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
			// the page sends UnzipComp.exe from Application.StartupPath: here the test host's folder
			string unzip = Path.Combine(Application.StartupPath, "UnzipComp.exe");
			File.Copy(Path.Combine(ServerRun.RepoRoot, "bin", "UnzipComp.exe"), unzip, true);
			try
			{
				Click(Select(Node("Phoenix").Nodes[0]).Tag, "UpdateComponents");
			}
			finally
			{
				File.Delete(unzip);
			}
			Assert.True(m_Shown.Count == 1, string.Join("\n", m_Shown));
			foreach (string name in new[] { "MTBComponents_Objectives", "MTBComponents_Reflectors" })
			{
				XmlDocument list = new XmlDocument();
				list.Load(Path.Combine(m_Server.DataDir, name + ".xml"));
				using (StreamReader gz = new StreamReader(new GZipStream(File.OpenRead(Path.Combine(folder, "Temp", name + ".gz")), CompressionMode.Decompress)))
					Assert.Equal(list.OuterXml, gz.ReadToEnd());
			}
			Assert.True(File.Exists(Path.Combine(folder, "Temp", "UnzipComp.exe")));
		}

		/// <summary>
		/// The auto-focus and Definite Focus 2 pages of the catalogue's templates, added as
		/// the editor adds them and set to the simulated unit's port, download their files to the
		/// unit without an error.
		/// </summary>
		[Fact]
		public void FocusUnitPagesDownloadTheirFiles()
		{
			string folder = Path.Combine(Path.GetTempPath(), "MTBSimCan29FocusStabilizer9");
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
			TreeNode config = m_Form.AddNewConfiguration("Focus");
			TreeNode autoFocus = m_Form.ReplaceNode(config.Nodes[0], "Can29AutoFocus");
			TreeNode definiteFocus = m_Form.ReplaceNode(config.Nodes[1], "Can29DefiniteFocus");
			foreach (TreeNode unit in new[] { autoFocus, definiteFocus })
			{
				XmlNode device = ((PropBase)unit.Tag).configurationXmlNode;
				device.Attributes["PortNo"].Value = "9";
				device["SimulationMode"].InnerText = "false";
			}

			Select(config);
			Select(autoFocus);
			Click(autoFocus.Tag, "CfgRead");
			Click(autoFocus.Tag, "buttonUpdateObjectiveList");
			Assert.True(m_Shown.Count == 1, string.Join("\n", m_Shown));
			string objectives = m_Client.GetConfiguration(m_ClientID).ReadComponentsFile("AutoFocus_Objective_Data.xml");
			Assert.Equal(objectives, File.ReadAllText(Path.Combine(folder, "AutoFocus", "AutoFocus_Objective_Data.xml")));

			// a list newer than the unit's (version 11) is sent as its update program
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
			m_File = Path.Combine(m_Server.Root, "DF2ObjectiveList_12.zip");
			byte[] list = new byte[1000];
			new Random(12).NextBytes(list);
			File.WriteAllBytes(m_File, list);
			Select(config);
			Select(definiteFocus);
			Click(definiteFocus.Tag, "buttonUpdateObjectiveList");
			Assert.True(m_Shown.Count == 2, string.Join("\n", m_Shown));
			Assert.Equal(list, File.ReadAllBytes(Path.Combine(folder, "flashdisk", "update.exe")));
		}

		[Fact]
		public void TechnicalReportListsChangersServosAndAxes()
		{
			string report = Path.Combine(Path.GetTempPath(), "MTB2011TechReport.txt");
			File.Delete(report);
			Click(Select(Node("Hardware")).Tag, "buttonCreateReport");
			string text = File.ReadAllText(report);
			Assert.True(text.Contains("|Nosepiece             | Motorized  | 3       |"), text);
			Assert.Contains("|RL_FieldStop          | Motorized  | 1000    | 1          | 2          |", text);
			Assert.Contains("|Focus                 | Motorized  | 5          | 10         |", text);
			Assert.Contains("|Reflector             | NotPresent | -       |", text);
		}

		[Fact]
		public void DeviceRefusesWrongAdminPassword()
		{
			TreeNode stand = Select(Node("Hardware").Nodes[0]);
			Click(stand.Tag, "CfgRead");
			MTBConfigTests.AssertLaidOut(m_Form, "MTBConfig-StandPage");
			PhxAdminPriviledges admin = Field<PhxAdminPriviledges>(stand.Tag, "phxAdminPriviledges1");
			m_Password = "wrong";
			Click(admin, "buttonLogin");
			Assert.False(admin.HasAdminPriviledges());
			Assert.False(Field<Panel>(stand.Tag, "panelStandVersion").Enabled);
			m_Password = "phx-admin";
			Click(admin, "buttonLogin");
			Assert.Null(m_LoginLayout);
			Assert.True(admin.HasAdminPriviledges());
			Assert.True(Field<Panel>(stand.Tag, "panelStandVersion").Enabled);

			// a second Read starts as user again: Login is offered and works
			Click(stand.Tag, "CfgRead");
			Assert.False(Field<Panel>(stand.Tag, "panelStandVersion").Enabled);
			Assert.True(Field<Button>(admin, "buttonLogin").Enabled);
			Click(admin, "buttonLogin");
			Assert.True(admin.HasAdminPriviledges());
			Assert.True(Field<Panel>(stand.Tag, "panelStandVersion").Enabled);
		}
	}

	/// <summary>
	/// The editor's pages that talk to their device, each on the catalogue template as the list's
	/// Add puts it in the active configuration, simulated (Simulate All) and applied, with a client in, so
	/// the server runs the saved configuration's simulated devices.
	/// </summary>
	[Collection("MTBServer")]
	public class MTBConfigOnlinePagesTests
	{
		/// <summary>
		/// The template added, the element of the configuration carrying the page (its Name) and the
		/// control changed (its name or field, within the control named before a dot; a button: pressed;
		/// null: none, the Z2 administration page's Save writes nothing).
		/// </summary>
		public static IEnumerable<object[]> Pages()
		{
			return new[]
			{
				new object[] { "Can29AutoFocus", "Can29AutoFocus", "buttonUpdateObjectiveList" },
				new object[] { "PhxStand", "PhxStand", "checkBox_DazzleProtection" },
				new object[] { "MTBCtrlDevicePhoenix", "MTBCtrlMicroscopeManagerPhoenix", "ButtonSettingsUser" },
				new object[] { "MTBCtrlDevicePhoenix", "MTBCtrlFocusPhoenix", "checkBoxQuickdrop" },
				new object[] { "MTBCtrlDeviceAurora", "MTBCtrlDeviceAurora", "radioButtonLMOn" },
				new object[] { "MTBCtrlDeviceAurora", "MTBCtrlMicroscopeManagerAurora", "ButtonSettingsUser" },
				new object[] { "MTBCtrlDeviceAurora", "MTBCtrlFocusAurora", "checkBoxParfocal" },
				new object[] { "MTBCtrlDeviceAquila", "MTBCtrlMicroscopeManagerAquila", "ButtonSettingsUser" },
				new object[] { "MTBCtrlDeviceAquila", "MTBCtrlObjectiveChangerAquila", "radioButtonRevolver" },
				new object[] { "MTBCtrlDeviceAxioImagerZ2", "MTBCtrlDeviceAxioImagerZ2", null },
				new object[] { "MTBCtrlDeviceAxioImagerZ2", "MTBCtrlReflectorChangerAxioImagerZ2", "ucReflectorSettings1.radioButtonLeft1" },
				new object[] { "MTBCtrlDeviceAxioImagerZ2", "MTBCtrlFocusAxioImagerZ2", "checkBoxParfocal" },
				new object[] { "MTBCtrlDeviceAxioImagerZ2", "MTBCtrlStageAxioImagerZ2", "numericUpDownSpeed" },
				new object[] { "MTBCtrlDeviceAxioImagerZ2", "MTBCtrlStageAxioImagerZ2", "numericUpDownAcceleration" },
				new object[] { "MTBCtrlDeviceCan29Stands", "MTBCtrlDeviceCan29Stands", "trackBar1" },
				new object[] { "MTBCtrlWSB500Device", "MTBCtrlWSB500Focus", "radioButtonInverse" },
				new object[] { "AxioPlanVert", "AxioPlanVert.Focus", "checkBoxHandwheel" },
				new object[] { "MTBCtrlDevicePeCon", "MTBCtrlIncubationTemperatureChannelPeCon", "ucPeconParameterSet1.numericParameterSet" },
				new object[] { "MTBCtrlDevicePeCon", "MTBCtrlIncubationO2ChannelPeCon", "ucPeconParameterSet1.numericParameterSet" },
				new object[] { "MTBCtrlDevicePeCon", "MTBCtrlIncubationAirHeaterChannelPeCon", "trackBarFanSpeed" },
			};
		}

		/// <summary>
		/// Auto-configuration on each template whose slots name an AutoConfigClass: the template, the
		/// element selected (its Name) and what the scan puts under the device (an XPath from it).
		/// </summary>
		public static IEnumerable<object[]> AutoConfigurations()
		{
			return new[]
			{
				new object[] { "MTBCtrlDeviceCSU", "MTBCtrlDeviceCSU", "self::Device[@PortType='RS232' and @PortNo='1' and @PortBaudAddr='115200']/Components/Component[@Name='MTBCtrlSpinningDiscCSU' and not(@PortType)]" },
				new object[] { "MTBCtrlDeviceSutter", "MTBCtrlDeviceSutter", "self::Device[@PortType='RS232' and @PortNo='1' and @PortBaudAddr='9600']/Components/Component[@Name='MTBCtrlChangerSutter' and not(@PortType)]" },
				new object[] { "MTBCtrlDeviceTIRF", "MTBCtrlDeviceTIRF", "self::Device[@PortType='RS232' and @PortNo='1' and @PortBaudAddr='38400']/Components/Component[@Name='MTBCtrlAngularAdjustTIRF' and not(@PortType)]" },
				new object[] { "MTBCtrlWSB500Device", "MTBCtrlWSB500Device", "self::Device[@PortType='USB' and @PortNo='1']/Components/Component[@Name='MTBCtrlWSB500Focus' and not(@PortType)]" },
				new object[] { "MS2000", "MS2000", "Components/Component[@Name='MS2000.Stage']" },
				new object[] { "MTBCtrlDeviceMac", "MTBCtrlDeviceMac", "Components[Component[@Name='MAC5000.FilterModule'] and Component[@Name='MTBCtrlStageMac']]" },
				new object[] { "MTBCtrlDeviceSCD5", "MTBCtrlDeviceSCD5", "Components/Component[@Name='MTBCtrlStageSCD5']" },
				new object[] { "MTBCtrlDevicePhoenix", "MTBCtrlDevicePhoenix", "Components[Component[@Name='MTBCtrlObjectiveChangerPhoenix']/ChangerElements[Element[@Position='0' and @Name='Objective.Plan40x'] and Element[@Position='1' and @Name='Objective.Plan10x']] and Component[@Name='MTBCtrlReflectorChangerPhoenix']/ChangerElements[Element[@Position='0' and @Name='Reflector.GFP'] and Element[@Position='1' and @Name='Reflector.DAPI']]]" },
				new object[] { "AuroxSD62", "AuroxSD62", "self::Device[@PortType='USBHID' and @PortNo='14']/Components/Component[@Name='FilterChangerAuroxSD62' and not(@PortType)]" },
				new object[] { "Can29Servos", "Can29Servos", "self::Device[@PortType='USB' and @PortNo='1']/Components/Component[@Name='StandAloneServo' and not(@PortType)]" },
				new object[] { "MTBCtrlDeviceREO", "MTBCtrlDeviceREO", "self::Device[@PortType='USB' and @PortNo='1']/Components/Component[@Name='MTBCtrlCoupledZoomREO']" },
				new object[] { "MTBCtrlObjectiveChangerDeviceREO", "MTBCtrlObjectiveChangerDeviceREO", "Components/Component[@Name='MTBCtrlObjectiveChangerSDocREO']" },
				new object[] { "MTBCtrlObjectiveChangerDeviceREO", "MTBCtrlReflectorChangerREO", "Components/Component[@Name='MTBCtrlReflectorChangerREO']/ChangerElements[Element[@Name='Filter Set 38 HE' and @Position='0'] and Element[@Name='Filter Set 43 HE' and @Position='1']]" },
				new object[] { "Axiovert200", "Axiovert200", "Components/Component[@Name='Axiovert200.ReflectorChanger']" },
				new object[] { "AxioPlanVert", "AxioPlanVert", "self::Device[@PortType='USB' and @PortNo='11']/Components/Component[@Name='AxioPlanVert.ObjectiveChanger' and not(@PortType)]" },
				new object[] { "MTBCtrlDeviceMDS", "MTBCtrlDeviceMDS", "self::Device[@PortType='RS232' and @PortNo='15' and @PortBaudAddr='19200']/Components/Component[@Name='MTBCtrlMDSController' and not(@PortType)]" },
			};
		}

		/// <summary>
		/// The template's device, simulated by the server, taken as hardware in the editor: Auto Config on the
		/// element shows no box and puts the part found into the device; Apply keeps it.
		/// </summary>
		[Theory]
		[MemberData(nameof(AutoConfigurations))]
		public void AutoConfigurationFindsTheParts(string template, string element, string found)
		{
			InEditor(template, (editor, tree, errors, asked) => AutoConfigure(editor, tree, errors, asked, element, found));
		}

		/// <summary>
		/// A CSU whose shutter slot holds another shutter: Auto Config puts the CSU's motorised shutter
		/// back (its inquiry answered with a digit above 0: "mot"); Apply keeps it.
		/// </summary>
		[Fact]
		public void AutoConfigurationFindsTheCSUShutter()
		{
			InEditor("MTBCtrlDeviceCSU", (editor, tree, errors, asked) =>
			{
				editor.ReplaceNode(Element(tree.Nodes, "MTBCtrlShutterCSU"), "MTBCtrlShutterUniblitz");
				AutoConfigure(editor, tree, errors, asked, "MTBCtrlDeviceCSU", "Components/Component[@Name='MTBCtrlShutterCSU']");
			});
		}

		/// <summary>
		/// The configuration page's Create Report, then Write Configuration To Hardware, on each template
		/// that names a report or a writer: the template, what the report holds ('|' between) and what a report
		/// holds after the write (null: the template names no writer).
		/// </summary>
		public static IEnumerable<object[]> Reports()
		{
			return new[]
			{
				new object[] { "Axiovert200", "|Main               | AV_V1_20            | 1_20  |2026-12-01| BI_V1_00            | 1_00  |2026-12-01|||Focus              | ZM_V1_20            | 1_20  |2026-12-01| BI_V1_00            | 1_00  |2026-12-01|", "|Main               | AV_V1_20            | 1_20  |2026-12-01| BI_V1_00            | 1_00  |2026-12-01|||Focus              | ZM_V1_20            | 1_20  |2026-12-01| BI_V1_00            | 1_00  |2026-12-01|" },
				new object[] { "Axiovert200Focus", "|Focus              | ZM_V1_20            | 1_20  |2026-12-01| BI_V1_00            | 1_00  |2026-12-01|", null },
				new object[] { "Can11TubeShutter", "|TubeShutter        | VS_V1_20            | 1_20  |2026-12-01| BI_V1_00            | 1_00  |2026-12-01|", null },
				new object[] { "Can11ExtShutter", "|ExtCAN11Shutter    | ES_V1_20            | 1_20  |2026-12-01| BI_V1_00            | 1_00  |2026-12-01|", null },
				new object[] { "FluoArc", "|FluoArc            | FA_V1_20            | 1_20  |2026-12-01| BI_V1_00            | 1_00  |2026-12-01||Lamp operation hours: 350", null },
				new object[] { "Can11ApoTome", "|ApoTome            | AT_V1_20            | 1_20  |2026-12-01| BI_V1_00            | 1_00  |2026-12-01|", null },
				new object[] { "MS2000", "Device type:      -MS2000|Firmware version: 8.5|Firmware Date:    2026-12-01", null },
				new object[] { "MTBCtrlWSB500Device", "Firmware version: NM 01.200|Firmware sub version: NM 00.001|Inputs/Modes:     00", null },
				new object[] { "RTAOTF", "Firmware   Name: MDS   Version: 3.1", null },
				new object[] { "MTBCtrlDeviceAquila", "AQU_BIOS|2013-06-28|2012-11-05| Motorized  ", "25/1410/17=Pos.1|25/1490/11=Pos.1|25/1490/12=Pos.1|25/1490/22=Pos.2" },
				new object[] { "MTBCtrlDeviceAxioVertA1", "D e v i c e: Axio Vert A1", "D e v i c e: Axio Vert A1" },
				new object[] { "MTBCtrlDeviceAurora", "AUR_BIOS|2013-06-28|2012-11-05| Motorized  ", "25/1410/17=Pos.1|25/1410/27=Pos.2|25/1000/33=dichroitic|25/1000/34=dichroitic" },
				new object[] { "MTBCtrlDeviceAxioImagerZ2", "IM2_BIOS|2013-06-28|2012-11-05| Motorized  ", "D e v i c e: Axio Imager Z2" },
				new object[] { "MTBCtrlDeviceAxioscopeLab", "GEM_Interface|GEM_Focus|GEM_BIOS|2013-06-28", "25/1410/17=Pos.1|25/1501/11=Pos.1|25/1480/10=LEDModule.385" },
				new object[] { "AxioScope57", "D e v i c e: Axioscope 5/7", "25/1410/17=Pos.1|25/1501/11=Pos.1|25/1480/10=LEDModule.385" },
				new object[] { "Aquarius", "D e v i c e: Colibri (Aquarius)", "D e v i c e: Colibri (Aquarius)" },
				new object[] { "MTBCtrlMainDevicePollux", "D e v i c e: Pollux Main Device", "25/1410/17=Pos.1|25/1410/67=Pos.6" },
				new object[] { "MTBCtrlDeviceREO", "D e v i c e: REO", "D e v i c e: REO" },
				new object[] { "MTBCtrlOpticsDeviceWEGA", "WGA_BIOS|Optics Unit:   available|Nosepiece:     available", "25/1400/10=Pos.1|25/1400/30=Pos.2" },
				new object[] { "PhxStand", "PHX_BIOS|2013-06-28|2012-11-05| Motorized  ", "D e v i c e: Axio Imager" },
				new object[] { "Can29HXP120V", "LEJ_Motorst HXP120 V|2013-06-28|LEJ_BIOS|2012-11-05|Lamp operating hours: 120", null },
				new object[] { "Can29DefiniteFocus", "FocusStabilizer_BIOS|2013-06-28|2012-11-05", null },
				new object[] { "PeCon.O2", "PeCon_O2|PeCon_BIOS|2013-06-28|2012-11-05", null },
				new object[] { "MTBCtrlOpticsDeviceREO", "Sycop_BIOS|2013-06-28|2012-11-05|Optics Unit:   available|Light Zoom:    available", null },
				new object[] { "MTBCtrlFocusDeviceREO", "Sycop_BIOS|Focus Electronic: available|Focus:            available", null },
				new object[] { "MTBCtrlElectronicModuleDeviceREO", "Sycop_BIOS|Electronic Module: available|RL Lamp Control:   available", null },
				new object[] { "MTBCtrlPhotoIntermediateTubeDeviceREO", "Sycop_BIOS|Changer:       available", "44/24/208/63=100" },
				new object[] { "MTBCtrlAnalyzerIntermediateTubeDeviceREO", "Sycop_BIOS|Changer:       available", null },
				new object[] { "FlLEDIntermediateTubeREO", "Sycop_BIOS|Serial Number: 01E1AF040000|Order Number: 423052-9130-000|Wavelength [nm]: 470|Checksum: 0", "44/24/208/63=100" },
				new object[] { "Sycop3.EMS3", "WGA_BIOS|KL1:               available|KL2:               not available|Focus Foot Switch: not available", null },
				new object[] { "MTBCtrlReflectorDevicePollux", "AMP_BIOS|2013-06-28|2012-11-05", "25/1501/11=Pos.1|25/1506/11=Pos.6" },
				new object[] { "MTBCtrlDevicePhoenix", "PHX_MasterControl|PHX_BIOS|2013-06-28|2012-11-05", "25/1501/11=Reflector.DAPI|25/1501/10=DAPI|25/1502/11=Reflector.GFP|25/1000/35=|25/1490/8=Filterwheel.RL.Phx|25/1490/62=ND 0.3|25/1490/22=ND 0.6|25/14A0/8=Filterwheel.TL.Phx|25/1000/33=dichroitic|25/1000/34=dichroitic" },
			};
		}

		/// <summary>
		/// The template's devices taken as hardware: Create Report shows no box and reads no error, the report
		/// holds what the row gives; Write Configuration To Hardware shows no box, and a report then holds what
		/// was written.
		/// </summary>
		[Theory]
		[MemberData(nameof(Reports))]
		public void ReportAndWriteConfiguration(string template, string reported, string written)
		{
			InEditor(template, (editor, tree, errors, asked) =>
			{
				TreeNode config = TakeAsHardware(tree);
				Report(config, errors, asked, reported);
				if (written == null)
					return;
				Write(config, errors, asked);
				Report(config, errors, asked, written);
			});
		}

		/// <summary>The configuration's devices taken as hardware; its page opened anew, as it enables Write Configuration as it opens.</summary>
		static TreeNode TakeAsHardware(TreeView tree)
		{
			TreeNode config = tree.Nodes[1];
			foreach (XmlNode simulation in ((PropBase)config.Tag).configurationXmlNode.SelectNodes("Devices/Device/SimulationMode"))
				simulation.InnerText = "false";
			tree.SelectedNode = config.Nodes[0];
			tree.SelectedNode = config;
			Application.DoEvents();
			return config;
		}

		/// <summary>Write Configuration To Hardware: the button enabled, and no box.</summary>
		static void Write(TreeNode config, List<string> errors, List<string> asked)
		{
			Button write = MTBConfigTests.Field<Button>(config.Tag, "buttonWriteConfig");
			Assert.True(write.Enabled);
			write.PerformClick();
			Application.DoEvents();
			Assert.True(errors.Count == 0 && asked.Count == 0, string.Join("\n", errors) + string.Join("\n", asked));
		}

		/// <summary>
		/// Create Report: no box, no read error, and the report holds each part given; a part "node/id/entry=text"
		/// (id and entry hexadecimal) is a descriptor text entry the editor reads over the device's port instead, a part
		/// "node/class/command/sub=number" (decimal) the value of that read, its answer as a big-endian number.
		/// </summary>
		static void Report(TreeNode config, List<string> errors, List<string> asked, string holds)
		{
			MTBConfigTests.Field<Button>(config.Tag, "buttonCreateReport").PerformClick();
			Application.DoEvents();
			Assert.True(errors.Count == 0 && asked.Count == 0, string.Join("\n", errors) + string.Join("\n", asked));
			string report = File.ReadAllText(Path.GetTempPath() + "MTB2011TechReport.txt");
			Assert.DoesNotContain("Error reading", report);
			foreach (string part in holds.Split('|'))
			{
				string[] entry = part.Split('/', '=');
				if (entry.Length == 4)
					Assert.Equal(entry[3], Descriptor(((PropBase)config.Tag).configurationXmlNode.SelectSingleNode("Devices/Device"), short.Parse(entry[0]), Convert.ToUInt16(entry[1], 16), Convert.ToByte(entry[2], 16)));
				else if (entry.Length == 5)
					Assert.Equal(entry[4], Read(((PropBase)config.Tag).configurationXmlNode.SelectSingleNode("Devices/Device"), short.Parse(entry[0]), short.Parse(entry[1]), short.Parse(entry[2]), short.Parse(entry[3])));
				else
					Assert.True(report.Contains(part), part + " is not in the report:\n" + report);
			}
		}

		/// <summary>A value of the device's node (its answer as a big-endian number), read through the editor's CAN29 IO.</summary>
		static string Read(XmlNode device, short node, short cmdClass, short cmdNr, short subNr)
		{
			long value = 0;
			foreach (byte b in OnPort(device, io => io.SendRead(node, cmdClass, cmdNr, subNr, null, 0, -1)))
				value = (value << 8) | b;
			return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>A descriptor text entry of the device's node, read as the editor's pages read it.</summary>
		static string Descriptor(XmlNode device, short node, ushort id, byte entry)
		{
			return OnPort(device, io => io.ReadTextDescriptorEntry(node, id, entry));
		}

		/// <summary>A read through the editor's CAN29 IO on the device's port.</summary>
		static T OnPort<T>(XmlNode device, Func<MTBConfigIOCAN29, T> read)
		{
			MTBConfigCanServerCache cache = new MTBConfigCanServerCache();
			short procId;
			BelbeNia.IPort port = cache.GetPort(device, out procId);
			try
			{
				return read(new MTBConfigIOCAN29(port, procId));
			}
			finally
			{
				cache.ReleasePort(port);
			}
		}

		/// <summary>Auto Config on the element: no box, the XPath found from its device, and after Apply.</summary>
		static void AutoConfigure(MainForm editor, TreeView tree, List<string> errors, List<string> asked, string element, string found)
		{
			TreeNode node = Element(tree.Nodes, element);
			XmlNode device = ((PropBase)node.Tag).configurationXmlNode.SelectSingleNode("ancestor-or-self::Device");
			device["SimulationMode"].InnerText = "false";
			tree.SelectedNode = node;
			Application.DoEvents();
			MTBConfigTests.Field<MenuItem>(editor, "AutoConfig").PerformClick();
			Application.DoEvents();
			Assert.True(errors.Count == 0 && asked.Count == 0, string.Join("\n", errors) + string.Join("\n", asked));
			Assert.True(device.SelectSingleNode(found) != null, device.OuterXml);
			// applied, the configuration the editor reads back holds it
			TreeNode config = tree.Nodes[1];
			MTBConfigTests.Field<Button>(editor, "applyButton").PerformClick();
			MTBConfigTests.PumpUntil(() => tree.Nodes[1] != config || errors.Count != 0);
			XmlNode saved = MTBConfigTests.Field<XmlDocument>(editor, "XmlConfiguration").SelectSingleNode("//Device[@Name='" + device.Attributes["Name"].Value + "']");
			Assert.True(saved.SelectSingleNode(found) != null, saved.OuterXml);
		}

		/// <summary>
		/// The template added to the active configuration as the list's Add puts it, Simulate All, Apply, a
		/// client in; then the job, with the boxes shown (message boxes: asked; others: errors), each answered Yes.
		/// </summary>
		static void InEditor(string template, Action<MainForm, TreeView, List<string>, List<string>> job)
		{
			List<string> errors = new List<string>();
			List<string> asked = new List<string>();
			using (CanServerRun run = new CanServerRun(d => d.SelectSingleNode("//MTBConfiguration/Devices").InnerXml = ""))
			using (System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer { Interval = 100 })
			{
				dialogs.Tick += (s, e) =>
				{
					List<Form> modal = new List<Form>();
					foreach (Form form in Application.OpenForms)
						if (form.Modal)
							modal.Add(form);
					foreach (Form form in modal)
					{
						(form.GetType().Name == "MessageBoxForm" ? asked : errors).Add(MTBConfigHardwareTests.Texts(form));
						form.DialogResult = DialogResult.Yes;
					}
				};
				dialogs.Start();
				// the editor's CAN-server cache keeps its client in static fields: not one of an earlier server
				typeof(MTBConfigCanServerCache).GetField("m_ClientID", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
				using (MainForm editor = new MainForm())
				{
					editor.Show();
					TreeView tree = MTBConfigTests.Field<TreeView>(editor, "configTree");
					MTBConfigTests.PumpUntil(() => tree.Nodes.Count == 2);
					TreeNode config = tree.Nodes[1];
					editor.ReplaceNode(config.Nodes[0], template);
					tree.SelectedNode = config;
					Application.DoEvents();
					MTBConfigTests.Field<CheckBox>(config.Tag, "checkBoxSimulateAll").CheckState = CheckState.Checked;
					MTBConfigTests.Field<Button>(editor, "applyButton").PerformClick();
					MTBConfigTests.PumpUntil(() => tree.Nodes[1] != config || errors.Count != 0);
					Assert.True(errors.Count == 0, string.Join("\n", errors));
					string clientID;
					run.Login(out clientID);
					job(editor, tree, errors, asked);
				}
			}
		}

		/// <summary>Read fills the page without an error box; the setting changed, saved and read again shows the change.</summary>
		[Theory]
		[MemberData(nameof(Pages))]
		public void PageReadsSavesAndReadsBack(string template, string element, string setting)
		{
			InEditor(template, (editor, tree, errors, asked) =>
			{
				TreeNode node = Element(tree.Nodes, element);
				tree.SelectedNode = node;
				Application.DoEvents();
				Control page = (Control)node.Tag;
				MTBConfigTests.Field<Button>(page, "CfgRead").PerformClick();
				Application.DoEvents();
				Assert.True(errors.Count == 0, string.Join("\n", errors));
				Control control = setting == null ? null : page;
				foreach (string name in (setting ?? "").Split('.'))
					control = control == null ? null : control.Controls.Find(name, true).Length != 0 ? control.Controls.Find(name, true)[0] : MTBConfigTests.Field<Control>(control, name);
				if (control is Button)
				{
					((Button)control).PerformClick();
					Application.DoEvents();
					Assert.True(errors.Count == 0, string.Join("\n", errors));
					return;
				}
				object read = Value(control);
				object changed = Change(control);
				Assert.False(control != null && Equals(read, changed), setting + " reads " + read + ", its only value");
				MTBConfigTests.Field<Button>(page, "CfgSave").PerformClick();
				Application.DoEvents();
				Assert.True(errors.Count == 0 && asked.Count == 1, string.Join("\n", errors));
				Set(control, read);
				MTBConfigTests.Field<Button>(page, "CfgRead").PerformClick();
				Application.DoEvents();
				Assert.True(errors.Count == 0, string.Join("\n", errors));
				Assert.Equal(changed, Value(control));
			});
		}

		/// <summary>The tree node of the configuration element of that name.</summary>
		static TreeNode Element(TreeNodeCollection nodes, string name)
		{
			foreach (TreeNode node in nodes)
			{
				XmlNode element = node.Tag is PropBase ? ((PropBase)node.Tag).configurationXmlNode : null;
				if (element != null && element.Attributes["Name"] != null && element.Attributes["Name"].Value == name)
					return node;
				TreeNode found = Element(node.Nodes, name);
				if (found != null)
					return found;
			}
			return null;
		}

		static object Value(Control control)
		{
			if (control == null)
				return null;
			if (control is CheckBox)
				return ((CheckBox)control).Checked;
			if (control is RadioButton)
				return ((RadioButton)control).Checked;
			if (control is TrackBar)
				return ((TrackBar)control).Value;
			return ((NumericUpDown)control).Value;
		}

		static void Set(Control control, object value)
		{
			if (control == null)
				return;
			if (control is CheckBox)
				((CheckBox)control).Checked = (bool)value;
			else if (control is RadioButton)
				((RadioButton)control).Checked = (bool)value;
			else if (control is TrackBar)
				((TrackBar)control).Value = (int)value;
			else
				((NumericUpDown)control).Value = (decimal)value;
		}

		/// <summary>Sets another value (a radio button: checked; a range: its other end) and returns it.</summary>
		static object Change(Control control)
		{
			if (control == null)
				return null;
			if (control is CheckBox)
				Set(control, !((CheckBox)control).Checked);
			else if (control is RadioButton)
				Set(control, true);
			else if (control is TrackBar)
				Set(control, ((TrackBar)control).Value == ((TrackBar)control).Minimum ? ((TrackBar)control).Maximum : ((TrackBar)control).Minimum);
			else
				Set(control, ((NumericUpDown)control).Value == ((NumericUpDown)control).Minimum ? ((NumericUpDown)control).Maximum : ((NumericUpDown)control).Minimum);
			return Value(control);
		}

		/// <summary>
		/// The Axio Imager (Phoenix) added as the editor adds it and applied: a client walking the light
		/// path nodes of a branch from its first part reaches the stand's parts of that branch in the order light
		/// passes them.
		/// </summary>
		[Fact]
		public void ObservationPathLinksTheStandsParts()
		{
			LightPath("MTBCtrlDevicePhoenix", "Observation", "MTBObjectiveChanger|MTBInfinitySpacePortChanger|MTBReflectorChanger|MTBOptovarChanger|MTBTubeShutter|MTB2TVVisualCameraChanger|MTB2TVCamerasChanger");
		}

		[Fact]
		public void TransmittedLightPathLinksTheStandsParts()
		{
			LightPath("MTBCtrlDevicePhoenix", "TransmittedLight", "MTBTLHalogenLamp|MTBTLLEDLamp|MTBTLPortLSMChanger|MTBTLFilterChanger1|MTBTLFilterChanger2|MTBTLVirtualFilterChanger|MTBTLAttenuator|MTBTLShutter|MTBTLFieldStop|MTBApertureChanger|MTBCondenserFrontLensChanger|MTBCondenserApertureStop|MTBCondenserContrastChanger|MTBDICChanger");
		}

		[Fact]
		public void ReflectedLightPathLinksTheStandsParts()
		{
			LightPath("MTBCtrlDevicePhoenix", "ReflectedLight", "MTBRLHalogenLamp|MTBRLLEDLamp|MTBLampChanger|MTBRLPortLSMChanger|MTBRLExtFilterWheelChanger|MTBRLFilterChanger1|MTBRLFilterChanger2|MTBRLVirtualFilterChanger|MTBRLAttenuator|MTBFLAttenuator|MTBRLShutter|MTBRLApertureStop|MTBRLFieldStop|MTBReflectorChanger|MTBObjectiveChanger");
		}

		/// <summary>Per light path of a family (but the Axio Imager's, above): the template, the branch, its parts in order.</summary>
		public static IEnumerable<object[]> LightPaths()
		{
			return new[]
			{
				new object[] { "MTBCtrlDeviceAquila", "Observation", "MTBObjectiveChanger|MTBInfinitySpacePortChanger|MTBReflectorChanger|MTBEmissionFilterChangerObserver|MTBOptovarChanger|MTBBeamsplitterChangerObserver|MTBTubeShutter|MTBSideportChanger|MTBBaseportChanger" },
				new object[] { "MTBCtrlDeviceAurora", "TransmittedLight", "MTBTLHalogenLamp|MTBTLLEDLamp|MTBTLShutter|MTBTLFieldStop|MTBCondenserFocus" },
				new object[] { "MTBCtrlDeviceAxioscopeLab", "ReflectedLight", "MTBLampRL|MTBFLLEDChanger|MTBReflectorChanger|MTBObjectiveChanger" },
				new object[] { "MTBCtrlDeviceCan29Stands", "ReflectedLight", "MTBOtherLamp|MTBShutter|MTBReflectorChanger|MTBObjectiveChanger" },
				new object[] { "Axiovert200", "Observation", "MTBObjectiveChanger|MTBReflectorChanger|MTBOptovar|MTBSideport|MTBBaseport" },
				new object[] { "MTBCtrlObjectiveChangerDeviceREO", "Observation", "MTBObjectiveChanger|MTBZoomChanger|MTBObservationModeChanger|MTBReflectorChanger" },
				new object[] { "MTBCtrlOpticsDeviceWEGA", "ReflectedLight", "MTBColdLightSource|MTBFLShutter|MTBRLFieldStop|MTBApertureStop|MTBReflectorChanger|MTBObservationZoom|MTBObjectiveChanger" },
				new object[] { "MTBCtrlCameraChangerDevicePollux", "Observation", "MTBEmissionFilterChanger|MTBBeamsplitterChanger|MTBCameraChanger" },
				new object[] { "DummyMicroscope", "Observation", "MTBObject|MTBObjectiveChanger|MTBReflectorChanger|MTBOptovarChanger|MTBSideportChanger|MTBBaseportChanger|MTB2TVCamerasChanger" },
			};
		}

		[Theory]
		[MemberData(nameof(LightPaths))]
		public void LightPathLinksTheFamilysParts(string template, string branch, string parts)
		{
			LightPath(template, branch, parts);
		}

		/// <summary>
		/// The template added and applied (InEditor), a client in: from the first part given (no predecessor) the
		/// successors of the branch's light path nodes are the parts given, one after the other, and no more.
		/// </summary>
		static void LightPath(string template, string branch, string parts)
		{
			InEditor(template, (editor, tree, errors, asked) =>
			{
				ZENLELIO.MTB.Api.MTBConnection client = new ZENLELIO.MTB.Api.MTBConnection();
				string id;
				client.Login("en", out id);
				client.Init(id);
				ZENLELIO.MTB.Api.IMTBComponent part = client.GetRoot(id).GetComponentFullConfig(parts.Split('|')[0]);
				Assert.Null(Node(part, branch).Predecessor);
				List<string> walked = new List<string>();
				while (part != null)
				{
					walked.Add(part.ID);
					ZENLELIO.MTB.Api.IMTBComponent[] next = Node(part, branch).Successors;
					Assert.True(next.Length <= 1, part.ID + " has " + next.Length + " successors");
					part = next.Length == 0 ? null : next[0];
				}
				Assert.Equal(parts, string.Join("|", walked));
				client.Logout(id);
			});
		}

		static ZENLELIO.MTB.Api.IMTBLightPathNode Node(ZENLELIO.MTB.Api.IMTBComponent part, string branch)
		{
			return branch == "Observation" ? part.ObservationPathNode : branch == "TransmittedLight" ? part.TransmittedLightPathNode : part.ReflectedLightPathNode;
		}

		/// <summary>
		/// The changer element classes on the positions of the catalogue's changers: the template added,
		/// the catalogue element put on a position slot by the list's Replace ("element=node", the element found within
		/// those named before it, '/' between; or null), and what a client reads of a position through the element's
		/// interface ("MTBId/index:Interface.Property=value", a method "Interface.Method()=value", ';' between).
		/// </summary>
		public static IEnumerable<object[]> Elements()
		{
			return new[]
			{
				new object[] { "MTBCtrlDevicePhoenix", null, "MTBLampChanger/1:IMTBMirror.SuccessorID=MTBRLPortLSMChanger;MTBCondenserFrontLensChanger/1:IMTBFrontLens.SwungIn=True;MTBApertureChanger/0:IMTBAperture.Diameter=0.5" },
				new object[] { "MTBCtrlDeviceAxioscopeLab", null, "MTBFLLEDChanger/1:IMTBLEDModule.Wavelength=470;MTBSleepStatusChanger/1:IMTBOnOffSwitchState.State=On" },
				new object[] { "MTBCtrlDeviceAxioVertA1", null, "MTBImmersionChangerObserver/1:IMTBImmersionState.ImmersionState=0" },
				new object[] { "MTBCtrlObjectiveChangerDeviceREO", null, "MTBObservationModeChanger/1:IMTBObservationMode.Mode=Auto" },
				new object[] { "MTBCtrlCameraChangerDevicePollux", null, "MTBCameraChanger/0:IMTBMirror.SuccessorID=MTBCameraAdapter_MTBCameraChanger_Left;MTBDoorChanger/1:IMTBOpenClosedState.OpenClosed=True" },
				new object[] { "MTBCtrlDeviceLyra", null, "MTBCalibrationTargetChanger/1:IMTBInOutState.InOut=True" },
				new object[] { "DummyMicroscope", "Objective.Plan10x=Objective.CorrPlan40x", "MTBObjectiveChanger/0:IMTBCorrObjective.CorrectionServo1ID=MTBObjectiveCorrection" },
				new object[] { "MTBCtrlDeviceCSU", "MTBCtrlDichroicBeamSplitterChangerCSU/Pos.2=WelbetorDichroic.RDFT 488/568", "MTBDichroicBeamSplitterChanger/1:IMTBDichroicBeamSplitter.GetWavelengthCount()=2" },
			};
		}

		/// <summary>
		/// The template added (the element placed), Simulate All, Apply: the server serves each changer, and its
		/// position reads, through the element's interface, as the catalogue gives it.
		/// </summary>
		[Theory]
		[MemberData(nameof(Elements))]
		public void ChangerPositionsReadThroughTheirElements(string template, string place, string reads)
		{
			InEditor(template, (editor, tree, errors, asked) =>
			{
				if (place != null)
				{
					TreeNode slot = tree.Nodes[1];
					foreach (string name in place.Split('=')[0].Split('/'))
						slot = Element(slot.Nodes, name);
					editor.ReplaceNode(slot, place.Split('=')[1]);
					TreeNode config = tree.Nodes[1];
					MTBConfigTests.Field<Button>(editor, "applyButton").PerformClick();
					MTBConfigTests.PumpUntil(() => tree.Nodes[1] != config || errors.Count != 0);
					Assert.True(errors.Count == 0, string.Join("\n", errors));
				}
				ZENLELIO.MTB.Api.MTBConnection client = new ZENLELIO.MTB.Api.MTBConnection();
				string clientID;
				client.Login("en", out clientID);
				client.Init(clientID);
				ZENLELIO.MTB.Api.IMTBRoot root = client.GetRoot(clientID);
				foreach (string read in reads.Split(';'))
				{
					string[] parts = read.Split(':', '=');
					ZENLELIO.MTB.Api.IMTBChanger changer = (ZENLELIO.MTB.Api.IMTBChanger)root.GetComponent(parts[0].Split('/')[0]);
					Assert.True(changer != null, parts[0] + " is not served");
					object element = changer.GetElement(int.Parse(parts[0].Split('/')[1]));
					Type type = typeof(ZENLELIO.MTB.Api.IMTBRoot).Assembly.GetType("ZENLELIO.MTB.Api." + parts[1].Split('.')[0]);
					Assert.True(type.IsInstanceOfType(element), read + ": " + ((ZENLELIO.MTB.Api.IMTBChangerElement)element).ElementType);
					string member = parts[1].Split('.')[1];
					object value = member.EndsWith("()") ? type.GetMethod(member.TrimEnd('(', ')')).Invoke(element, null) : type.GetProperty(member).GetValue(element, null);
					Assert.Equal(parts[2], Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
				}
				client.Logout(clientID);
			});
		}

		/// <summary>
		/// Parts on the Aquila's slots that its writers read by id: its lamp changer on lamp mirror 1 (13160),
		/// a camera adapter of magnification 1.6 placed on the left sideport (13133) and a DIC 2 on the condenser's
		/// first position (13180), and the tube camera port adapter on its tube's camera port (13150). Write
		/// Configuration To Hardware gives the lamp mirror (light manager entry 46, a byte) 2, writes "1.6x" to the ports
		/// descriptor (entry 113), the adapter's "0.5x" to it (entry 117) and the firmware's "TL_Dic2" to the condenser's (53).
		/// </summary>
		[Fact]
		public void AquilaWritesThePartsOnItsSlots()
		{
			InEditor("MTBCtrlDeviceAquila", (editor, tree, errors, asked) =>
			{
				TreeNode adapter = editor.ReplaceNode(Element(Element(tree.Nodes, "MTBCtrlSideportChangerAquila").Nodes, "CameraAdapter.none"), "CameraAdapter.1x");
				((PropBase)adapter.Tag).configurationXmlNode["Magnification"].InnerText = "1.6";
				editor.ReplaceNode(Element(Element(tree.Nodes, "MTBCtrlCondenserContrastChangerAquila").Nodes, "Pos.1"), "AquilaContrast.DIC2");
				editor.ReplaceNode(Element(Element(tree.Nodes, "MTBCtrlTubeShutterAquila").Nodes, "CameraAdapter.none"), "CameraAdapter.TubeCameraport");
				TreeNode config = TakeAsHardware(tree);
				Write(config, errors, asked);
				Report(config, errors, asked, "25/1450/71=1.6x|25/1470/35=TL_Dic2|25/1450/75=0.5x");
				Assert.Equal(2, OnPort(((PropBase)config.Tag).configurationXmlNode.SelectSingleNode("Devices/Device"), io => io.ReadByteDescriptorEntry(25, 0x1200, 46)));
			});
		}

		/// <summary>
		/// The REO nosepiece (MTBCtrlObjectiveChangerREO) on the objective changer device, a plan 10x on its
		/// second position: Write Configuration To Hardware sets each slot of the SyCop (node 44, 208/51) to the index
		/// of the objective label (208/54) naming its objective, "EMPTY" for a plain position.
		/// </summary>
		[Fact]
		public void REONosepieceWritesItsObjectiveLabels()
		{
			InEditor("MTBCtrlObjectiveChangerDeviceREO", (editor, tree, errors, asked) =>
			{
				editor.ReplaceNode(Element(tree.Nodes, "MTBCtrlObjectiveChangerSDocREO"), "MTBCtrlObjectiveChangerREO");
				editor.ReplaceNode(Element(Element(tree.Nodes, "MTBCtrlObjectiveChangerREO").Nodes, "Pos.2"), "Objective.Plan10x");
				TreeNode config = TakeAsHardware(tree);
				Write(config, errors, asked);
				string[] names = OnPort(((PropBase)config.Tag).configurationXmlNode.SelectSingleNode("Devices/Device"), io => new byte[] { 1, 2 }.Select(slot =>
					io.ReadString(44, 24, 208, 54, new[] { io.ReadByte(44, 24, 208, 51, new[] { slot }, 200, 1, -1) }, 200, 1, -1)).ToArray());
				Assert.Equal(new[] { "EMPTY", "Objective.Plan10x" }, names);
			});
		}

		/// <summary>
		/// Parts on the Aurora's slots that its writers read by id: a lamp changer put on the right lamp mirror
		/// (15046; the left, 15026, holds the stand's own, neither manual) and the eyepiece on its 2TV tube's port (10160):
		/// Write Configuration To Hardware sends the lamp mirror value 1 (right) and the eyepiece's field of view, 23.
		/// </summary>
		[Fact]
		public void AuroraWritesThePartsOnItsSlots()
		{
			InEditor("MTBCtrlDeviceAurora", (editor, tree, errors, asked) =>
			{
				editor.ReplaceNode(Element(tree.Nodes, "LampChanger.none"), "LampChanger.Manual2");
				TreeNode config = TakeAsHardware(tree);
				Write(config, errors, asked);
				Assert.Equal(1, OnPort(((PropBase)config.Tag).configurationXmlNode.SelectSingleNode("Devices/Device"), io => io.ReadByteDescriptorEntry(25, 0x1200, 46)));
				Assert.Equal(23f, OnPort(((PropBase)config.Tag).configurationXmlNode.SelectSingleNode("Devices/Device"), io => io.ReadFloatDescriptorEntry(25, 0x1000, 0x43)));
			});
		}

		/// <summary>
		/// The REO photo intermediate tube's changer with the eyepiece put on its eyepiece port (14270):
		/// Write Configuration To Hardware sends the index of the eyepiece's AutoConfigID among the labels its node 44
		/// holds as the active label, which names the eyepiece.
		/// </summary>
		[Fact]
		public void REOTubeWritesItsEyepieceLabel()
		{
			InEditor("MTBCtrlPhotoIntermediateTubeDeviceREO", (editor, tree, errors, asked) =>
			{
				editor.ReplaceNode(Element(tree.Nodes, "Eyepiece.10x"), "Eyepiece.10x");
				TreeNode config = TakeAsHardware(tree);
				Write(config, errors, asked);
				string label = OnPort(((PropBase)config.Tag).configurationXmlNode.SelectSingleNode("Devices/Device"), io =>
				{
					byte index = io.ReadByte(44, 24, 208, 52, null, 200, 0, 1);
					return index + "=" + io.ReadString(44, 24, 208, 55, new[] { index }, 200, 1, -1);
				});
				Assert.Equal("1=Eyepiece.10x", label);
			});
		}

		/// <summary>
		/// Parts on the Axioscope Lab's slots that its writers read through their links: the tube camera port
		/// adapter (0.5x) on its tube lens changer's camera port (16020), beside the eyepiece on its eyepiece port (16010),
		/// and an LED output device of 385 nm on its RL lamp's LED output (16030): Write Configuration To Hardware writes
		/// "0.5x" to the root descriptor's entry 68, the eyepiece's field of view, 23, to entry 67 and the wavelength,
		/// 385, to the light manager descriptor (4608) at pad 44.
		/// </summary>
		[Fact]
		public void AxioscopeLabWritesThePartsOnItsSlots()
		{
			InEditor("MTBCtrlDeviceAxioscopeLab", (editor, tree, errors, asked) =>
			{
				editor.ReplaceNode(Element(Element(tree.Nodes, "MTBCtrlTubelensChangerAxioscopeLab").Nodes, "CameraAdapter.none"), "CameraAdapter.TubeCameraport");
				editor.ReplaceNode(Element(Element(tree.Nodes, "MTBCtrlLampRLAxioscopeLab").Nodes, "LEDOutput.none"), "LEDOutput.385");
				TreeNode config = TakeAsHardware(tree);
				Write(config, errors, asked);
				Report(config, errors, asked, "25/1000/44=0.5x");
				XmlNode device = ((PropBase)config.Tag).configurationXmlNode.SelectSingleNode("Devices/Device");
				Assert.Equal(23f, OnPort(device, io => io.ReadFloatDescriptorEntry(25, 0x1000, 67)));
				Assert.Equal(385, OnPort(device, io => io.ReadUShortDescriptorEntry(25, 4608, 44)));
			});
		}

		/// <summary>
		/// The Aurora's eyepiece moved from its 2TV tube's port (10160, then none) to the sideport changer's
		/// eyepiece port (15170), the tube camera port adapter (magnification 0.5) put on its camera port (15171): Write
		/// Configuration To Hardware (WriteConfigAuroraTube, the 2TV tube's writer finding no field of view) sends the
		/// eyepiece's field of view, 23, to root entry 67 and "0.5x" to the ports descriptor (entry 117).
		/// </summary>
		[Fact]
		public void AuroraTubeWritesItsEyepieceAndCameraPortAdapter()
		{
			InEditor("MTBCtrlDeviceAurora", (editor, tree, errors, asked) =>
			{
				editor.ReplaceNode(Element(Element(tree.Nodes, "MTBCtrlRearportPortChangerAurora").Nodes, "Eyepiece.10x"), "Eyepiece.none");
				TreeNode sideport = Element(tree.Nodes, "MTBCtrlSideportPortChangerAurora");
				editor.ReplaceNode(Element(sideport.Nodes, "Eyepiece.none"), "Eyepiece.10x");
				editor.ReplaceNode(Element(sideport.Nodes, "CameraAdapter.none"), "CameraAdapter.TubeCameraport");
				TreeNode config = TakeAsHardware(tree);
				Write(config, errors, asked);
				XmlNode device = ((PropBase)config.Tag).configurationXmlNode.SelectSingleNode("Devices/Device");
				Assert.Equal(23f, OnPort(device, io => io.ReadFloatDescriptorEntry(25, 0x1000, 67)));
				Assert.Equal("0.5x", Descriptor(device, 25, 0x1450, 117));
			});
		}

		/// <summary>
		/// Parts on the Axio Imager's (Phoenix) slots that its tube and side port writers read through their
		/// links: the tube camera port adapter (0.5x) on the tube shutter's camera port (10166), the eyepiece moved from
		/// the 2TV tube's port (10160) to the tube shutter's (10165; a stand serves one eyepiece) and a camera adapter 1x
		/// on the side port (10167): Write Configuration To Hardware writes "0.5x" (root entry 0x44), the eyepiece's
		/// field of view 23 (0x43) and "1.0x" (0x32).
		/// </summary>
		[Fact]
		public void AxioImagerWritesThePartsOnItsSlots()
		{
			InEditor("MTBCtrlDevicePhoenix", (editor, tree, errors, asked) =>
			{
				TreeNode tube = Element(tree.Nodes, "MTBCtrlTubeShutterPhoenix");
				editor.ReplaceNode(Element(tube.Nodes, "CameraAdapter.none"), "CameraAdapter.TubeCameraport");
				editor.ReplaceNode(Element(Element(tree.Nodes, "MTBCtrl2TVCamerasChangerPhoenix").Nodes, "Eyepiece.10x"), "Eyepiece.none");
				editor.ReplaceNode(Element(tube.Nodes, "Eyepiece.none"), "Eyepiece.10x");
				editor.ReplaceNode(Element(Element(tree.Nodes, "MTBCtrlInfinitySpacePortChangerPhoenix").Nodes, "CameraAdapter.none"), "CameraAdapter.1x");
				TreeNode config = TakeAsHardware(tree);
				Write(config, errors, asked);
				Report(config, errors, asked, "25/1000/44=0.5x|25/1000/32=1.0x");
				Assert.Equal(23f, OnPort(((PropBase)config.Tag).configurationXmlNode.SelectSingleNode("Devices/Device"), io => io.ReadFloatDescriptorEntry(25, 0x1000, 0x43)));
			});
		}
	}
}
