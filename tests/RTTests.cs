/*
 * Each test writes an active configuration into a fresh server run and logs a client in. It checks
 * that values set on ports, laser lines, hardware tasks or calibrations are read back the same.
 * Most tests end by logging out, closing the connection and requiring Stop to succeed.
 * Configurations are either fixed XML texts or built by Added, which copies templates from the
 * repository's RT catalogue and fills their child slots by recursing through Add.
 * TaskNotificationSink catches the asynchronous task notification so that a test can wait for it.
 */
using System.IO;
using System.Xml;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// The real-time layer run from the server's start, answered by the RT controller stand-in
    /// (stubs/RT).
    /// </summary>
    public class RTTests
    {
        /// <summary>
        /// An active configuration holding one MicoIF interface device in simulation mode: the
        /// ports controller offers the controller switch "Switch1" as digital port "DigOut1", a DAC
        /// and an ADC at one address as analog ports "AnOut1" and "AnIn1".
        /// </summary>
        const string MicoIFConfiguration = @"<?xml version='1.0' encoding='utf-8'?>
<MTBConfigurations Name='Active Configuration' SchemaVersion='1.0'>
	<ActiveConfiguration>RT Microscope</ActiveConfiguration>
	<MTBVersion>1.0.0.0</MTBVersion>
	<MTBConfiguration Name='RT Microscope' DisplayName='RT Microscope'>
		<Devices>
			<Device Class='MTBRTCtrlDeviceMicoIF,MTBRTKernel' Name='MicoIF' DisplayName='MicoIF' External='false' MyChildId='1'
					HardwareName='MicoIF' InterfaceBoardNumber='0' LvdsLinkNumber='0' BaseAddress='0'>
				<SimulationMode>true</SimulationMode>
				<RtObjects>
					<ProvidedRtObjects>
						<RtObject Class='MTBRTCtrlRTWrapperManager+RtIoInterfaceBoard,MTBRTKernel' RtId='Board0' BusId='PCIe0' BoardNumber='0'/>
						<RtObject Class='MTBRTCtrlRTWrapperManager+RtIoSwitch,MTBRTKernel' RtId='Switch1' AddressOffset='0x0' Bit='0' Polarity='high_active' PostInit='false' PostInitValue='false'/>
						<RtObject Class='MTBRTCtrlRTWrapperManager+RtIoDac,MTBRTKernel' RtId='Dac1' AddressOffset='0x2' Resolution='16' MinValue='0' MaxValue='5' PostInit='false' PostInitValue='0' ChangeDirection='false'/>
						<RtObject Class='MTBRTCtrlRTWrapperManager+RtIoAdc,MTBRTKernel' RtId='Adc1' AddressOffset='0x2' MinValue='0' MaxValue='10' EnableSwitchRtId='Switch1' Mode='DirectRead'/>
					</ProvidedRtObjects>
				</RtObjects>
				<SVB_Mapping>
					<Port><PortKey>DigOut1</PortKey><RtId>Switch1</RtId></Port>
					<Port><PortKey>AnOut1</PortKey><RtId>Dac1</RtId></Port>
					<Port><PortKey>AnIn1</PortKey><RtId>Adc1</RtId></Port>
				</SVB_Mapping>
				<Components>
					<Component Class='MTBRTCtrlPortsController,MTBRTKernel' Name='PortsController' DisplayName='Ports' MTBId='MTBRTPortsController' MyChildId='2'/>
				</Components>
			</Device>
		</Devices>
	</MTBConfiguration>
</MTBConfigurations>";

        /// <summary>
        /// An LSM 800 laser module in simulation mode: its container device holds the CAN29 node of
        /// the module (relais 1 switches the laser), the module's AOTF channel has its on/off switch
        /// and its power DAC on the MicoIF interface, which offers both as ports.
        /// </summary>
        const string LaserModuleConfiguration = @"<?xml version='1.0' encoding='utf-8'?>
<MTBConfigurations Name='Active Configuration' SchemaVersion='1.0'>
	<ActiveConfiguration>RT Laser</ActiveConfiguration>
	<MTBVersion>1.0.0.0</MTBVersion>
	<MTBConfiguration Name='RT Laser' DisplayName='RT Laser'>
		<Devices>
			<Device Class='MTBRTCtrlDeviceMicoIF,MTBRTKernel' Name='MicoIF' DisplayName='MicoIF' External='false' MyChildId='1'
					HardwareName='MicoIF' InterfaceBoardNumber='0' LvdsLinkNumber='0' BaseAddress='0'>
				<SimulationMode>true</SimulationMode>
				<RtObjects>
					<ProvidedRtObjects>
						<RtObject Class='MTBRTCtrlRTWrapperManager+RtIoInterfaceBoard,MTBRTKernel' RtId='Board0' BusId='PCIe0' BoardNumber='0'/>
						<RtObject Class='MTBRTCtrlRTWrapperManager+RtIoSwitch,MTBRTKernel' RtId='AotfOn1' AddressOffset='0x0' Bit='0' Polarity='high_active' PostInit='false' PostInitValue='false'/>
						<RtObject Class='MTBRTCtrlRTWrapperManager+RtIoDac,MTBRTKernel' RtId='AotfDac1' AddressOffset='0x1' Resolution='16' MinValue='0' MaxValue='1' PostInit='false' PostInitValue='0' ChangeDirection='false'/>
					</ProvidedRtObjects>
				</RtObjects>
				<SVB_Mapping>
					<Port><PortKey>AotfOn1</PortKey><RtId>AotfOn1</RtId></Port>
					<Port><PortKey>AotfDac1</PortKey><RtId>AotfDac1</RtId></Port>
				</SVB_Mapping>
				<Components>
					<Component Class='MTBRTCtrlPortsController,MTBRTKernel' Name='PortsController' DisplayName='Ports' MTBId='MTBRTPortsController' MyChildId='2'/>
				</Components>
			</Device>
			<Device Class='MTBRTCtrlLVDSCan29Device,MTBRTKernel' Name='LM800Can' DisplayName='LM800 CAN' External='false' CanNode='43' PortType='USB' PortNo='16' PortBaudAddr='0' RTSCTS='false'>
				<SimulationMode>true</SimulationMode>
				<SimulationClass>ZENLELIO.MTB.Simulation.MTBRTSimCan29Device</SimulationClass>
				<Simulation><ApplicationName>LaserInterface800</ApplicationName><ApplicationVersion>1.00</ApplicationVersion></Simulation>
				<Components>
					<Component Class='MTBRTCtrlCan29StandAloneRelais,MTBRTKernel' Name='LaserRelais1' DisplayName='Laser 488 relais' MTBId='MTBLaserRelais1' CANId='1'>
						<Motorization>1</Motorization><NumberOfPositions>2</NumberOfPositions>
						<ChangerElements>
							<Element Class='MTBCtrlChangerElement,MTBKernel' Name='Off' DisplayName='Off' Position='0'/>
							<Element Class='MTBCtrlChangerElement,MTBKernel' Name='On' DisplayName='On' Position='1'/>
						</ChangerElements>
					</Component>
				</Components>
			</Device>
			<Device Class='MTBRTCtrlDeviceLasermodul800,MTBRTKernel' Name='LM800' DisplayName='Laser module 800' External='false'>
				<SimulationMode>true</SimulationMode>
				<Slave>LM800Can</Slave>
				<Components>
					<Component Class='MTBRTCtrlLasermodul800,MTBRTKernel' Name='LaserModule' DisplayName='Laser module' MTBId='MTBLaserModule'>
						<AOTFs>
							<AOTF Class='MTBRTCtrlAOTF,MTBRTKernel' Name='AOTF' DisplayName='AOTF' MTBId='MTBAOTF'>
								<AOTFChannels>
									<AOTFChannel Class='MTBRTCtrlAOTFChannel,MTBRTKernel' Name='AOTFChannel1' DisplayName='AOTF channel 1' MTBId='MTBAOTFChannel1'>
										<AOTFChannelId>1</AOTFChannelId>
										<Attenuator Class='MTBRTCtrlRTAttenuator,MTBRTKernel' Name='AotfPower1' DisplayName='AOTF power 1' RtId='AotfDac1'/>
										<OnOffSwitch Class='MTBRTCtrlRTOnOffSwitch,MTBRTKernel' Name='AotfOn1' DisplayName='AOTF on 1' RtId='AotfOn1'/>
									</AOTFChannel>
								</AOTFChannels>
								<AOTFLaserLines>
									<AOTFLaserLine Class='MTBRTCtrlAOTFLaserLine,MTBRTKernel' Name='AOTFLine488' DisplayName='AOTF line 488' MTBId='MTBAOTFLine488'><BeamID>MTBBeam488</BeamID></AOTFLaserLine>
								</AOTFLaserLines>
							</AOTF>
						</AOTFs>
						<LaserOnOffSwitches>
							<OnOffSwitch Class='MTBRTCtrlLaserLM800OnOffSwitch,MTBRTKernel' Name='LaserOn1' DisplayName='Laser 488 on' CanMtbId='MTBLaserRelais1'/>
						</LaserOnOffSwitches>
					</Component>
					<Component Class='MTBRTCtrlLaserLM800,MTBRTKernel' Name='Laser488' DisplayName='Laser 488' MTBId='MTBLaser488'>
						<Beam Class='MTBRTCtrlLaserBeam,MTBRTKernel' Name='Beam488' DisplayName='Beam 488' MTBId='MTBBeam488'><Wavelength>488</Wavelength></Beam>
					</Component>
					<Component Class='MTBRTCtrlLaserPort,MTBRTKernel' Name='LaserPort1' DisplayName='Laser port 1' MTBId='MTBLaserPort1'/>
					<Component Class='MTBRTCtrlLaserLineLSM,MTBRTKernel' Name='Line488' DisplayName='Line 488' MTBId='MTBLaserLine488'>
						<BeamID>MTBBeam488</BeamID><PortID>MTBLaserPort1</PortID>
						<PositionScales><ADRange Min='0' Max='1000' MaxDeviation='1' TypDeviation='1'/><ScaledRange Unit='%' Min='0' Max='100'/></PositionScales>
					</Component>
				</Components>
			</Device>
		</Devices>
	</MTBConfiguration>
</MTBConfigurations>";

        /// <summary>
        /// A BMCM IO card device (the IO server's card "PCIBase1000") with its ports controller.
        /// </summary>
        const string BMCMConfiguration = @"<?xml version='1.0' encoding='utf-8'?>
<MTBConfigurations Name='Active Configuration' SchemaVersion='1.0'>
	<ActiveConfiguration>RT BMCM</ActiveConfiguration>
	<MTBVersion>1.0.0.0</MTBVersion>
	<MTBConfiguration Name='RT BMCM' DisplayName='RT BMCM'>
		<Devices>
			<Device Class='MTBRTCtrlDeviceBMCM,MTBRTKernel' Name='BMCM' DisplayName='BMCM' External='false'>
				<SimulationMode>true</SimulationMode>
				<Components>
					<Component Class='MTBRTCtrlPortsController,MTBRTKernel' Name='PortsController' DisplayName='Ports' MTBId='MTBRTPortsController'/>
				</Components>
			</Device>
		</Devices>
	</MTBConfiguration>
</MTBConfigurations>";

        /// <summary>
        /// Every test that needs a configuration passes this as the ServerRun prepare delegate. It
        /// overwrites any earlier file. The CommonAppData folder must already exist under root, or
        /// File.WriteAllText throws DirectoryNotFoundException.
        /// </summary>
        internal static void WriteConfiguration(string root, string configuration)
        {
            File.WriteAllText(Path.Combine(root, "CommonAppData", "Active Configuration.xml"), configuration);
        }

        /// <summary>
        /// A configuration of the RT catalogue templates named, one to a device slot, as the editor's
        /// list adds them (MainForm.InsertNode): each element goes where its Parent points from the
        /// element it is added to (a slave device beside its container, which names it in a Slave
        /// link), and each child slot takes its default template.
        /// </summary>
        internal static string Added(params string[] templates)
        {
            // The catalogue comes from ServerRun.RepoRoot, not from the run's root, so the run
            // does not need a copy of it.
            XmlDocument catalogue = new XmlDocument();
            catalogue.Load(Path.Combine(ServerRun.RepoRoot, "CommonAppData", "MTBComponents_RT.xml"));
            XmlDocument doc = new XmlDocument();
            // The skeleton has an empty Devices element and no XML declaration. The returned text
            // therefore has no declaration either.
            doc.LoadXml("<MTBConfigurations Name='Active Configuration' SchemaVersion='1.0'><ActiveConfiguration>RT</ActiveConfiguration><MTBVersion>1.0.0.0</MTBVersion><MTBConfiguration Name='RT' DisplayName='RT'><Devices/></MTBConfiguration></MTBConfigurations>");
            foreach (string template in templates)
                Add(catalogue, doc.DocumentElement["MTBConfiguration"], template, "1");
            return doc.OuterXml;
        }

        /// <summary>
        /// Copies one catalogue template under destination, then recurses for each of the
        /// template's child slots. It may first add a Slave link that names the template. Elements
        /// are appended in call order, so the configuration lists them depth first.
        /// </summary>
        static void Add(XmlDocument catalogue, XmlNode destination, string template, string childId)
        {
            // The template name goes into the XPath as it is. A name missing from the catalogue
            // makes SelectSingleNode return null, and the GetAttribute call below then throws
            // NullReferenceException.
            XmlElement configuration = (XmlElement)catalogue.SelectSingleNode("//Node[@Name='" + template + "']/Configuration");
            // The Slave element is appended to destination itself, before the copy is placed, so
            // the container's Slave link precedes the added element. Its text is the template name
            // and its ChildId is the slot id.
            if (configuration.GetAttribute("CreateSlaveLink") == "true")
            {
                XmlElement slave = destination.OwnerDocument.CreateElement("Slave");
                slave.InnerText = template;
                slave.SetAttribute("ChildId", childId);
                destination.AppendChild(slave);
            }
            // Parent is an XPath resolved relative to destination, so it selects where the copy
            // goes from the element being added to. ImportNode with deep true copies the
            // template's first child with all descendants into doc. That first child must be an
            // element for the cast, and a Parent that matches nothing throws
            // NullReferenceException.
            XmlElement added = (XmlElement)destination.SelectSingleNode(configuration.GetAttribute("Parent"))
                .AppendChild(destination.OwnerDocument.ImportNode(configuration.FirstChild, true));
            // Top-level templates get "1". Nested ones get the Id of the slot they fill.
            added.SetAttribute("MyChildId", childId);
            // The Configuration's parent is the catalogue Node. Its Child elements are the slots,
            // each filled with its Default template under the element just added, with the slot's
            // Id as child id.
            foreach (XmlElement child in configuration.ParentNode.SelectNodes("Child"))
                Add(catalogue, added, child.GetAttribute("Default"), child.GetAttribute("Id"));
        }

        [Fact]
        public void PortValuesSetAreReadBack()
        {
            // The MicoIF configuration maps DigOut1 to Switch1, AnOut1 to Dac1 and AnIn1 to Adc1.
            using (var server = new ServerRun(prepare: root => WriteConfiguration(root, MicoIFConfiguration)))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBRoot root = connection.GetRoot(id);
                // The configuration holds exactly one device, so a count of 1 shows it loaded as
                // written.
                Assert.Equal(1, root.GetDeviceCount());
                IMTBRTPortController ports = (IMTBRTPortController)root.GetComponent("MTBRTPortsController");
                Assert.True(ports != null, server.Output);

                // The server output becomes the failure message.
                Assert.True(ports.SetPortValue("DigOut1", true), server.Output);
                Assert.Equal(true, ports.GetPortValue("DigOut1"));
                Assert.True(ports.SetPortValue("DigOut1", false));
                Assert.Equal(false, ports.GetPortValue("DigOut1"));
                Assert.True(ports.SetPortValue("AnOut1", 4.0));
                // Dac1 and Adc1 sit at the same address offset 0x2, and the test expects the value
                // written to AnOut1 to be read back on AnIn1. 4.0 lies inside both the DAC's 0 to
                // 5 range and the ADC's 0 to 10 range. The comparison is to three decimal places.
                Assert.Equal(4.0, (double)ports.GetPortValue("AnIn1"), 3);

                connection.Logout(id);
                connection.Close();
                // Stop must report success after the client has logged out and closed.
                Assert.True(server.Stop());
            }
        }

        [Fact]
        public void BMCMCardPortsSetAreReadBack()
        {
            using (var server = new ServerRun(prepare: root => WriteConfiguration(root, BMCMConfiguration)))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBRTPortController ports = (IMTBRTPortController)connection.GetRoot(id).GetComponent("MTBRTPortsController");
                Assert.True(ports != null, File.ReadAllText(Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log")));

                // Port keys carry the card name and a dot before the port, and no port mapping is
                // configured.
                Assert.True(ports.SetPortValue("PCIBase1000.DO1", true));
                Assert.Equal(true, ports.GetPortValue("PCIBase1000.DO1"));
                Assert.True(ports.SetPortValue("PCIBase1000.AO1", 2.5));
                // The analog output is read back from the same port key, to three decimal places.
                Assert.Equal(2.5, (double)ports.GetPortValue("PCIBase1000.AO1"), 3);

                connection.Logout(id);
                connection.Close();
                Assert.True(server.Stop());
            }
        }

        [Fact]
        public void ExpressCardPortsSetAreReadBack()
        {
            // the ExpressCard is the controller's board 1
            string configuration = MicoIFConfiguration.Replace("MTBRTCtrlDeviceMicoIF", "MTBRTCtrlDeviceExpressCardIF")
                .Replace("HardwareName='MicoIF' InterfaceBoardNumber='0'", "HardwareName='ExpressCardIF' InterfaceBoardNumber='1'")
                .Replace("BusId='PCIe0' BoardNumber='0'", "BusId='ExpressCard1' BoardNumber='1'");
            using (var server = new ServerRun(prepare: root => WriteConfiguration(root, configuration)))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBRTPortController ports = (IMTBRTPortController)connection.GetRoot(id).GetComponent("MTBRTPortsController");
                Assert.True(ports != null, File.ReadAllText(Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log")));

                Assert.True(ports.SetPortValue("DigOut1", true));
                Assert.Equal(true, ports.GetPortValue("DigOut1"));

                connection.Logout(id);
                connection.Close();
                Assert.True(server.Stop());
            }
        }

        [Fact]
        public void HardwareTaskRunsAndNotifies()
        {
            // Added builds the three templates as siblings, filling every child slot with its
            // default template.
            string configuration = Added("RTMicoIF", "RTLasermodul800", "RTCan29HardwareTask");
            using (var server = new ServerRun(prepare: root => WriteConfiguration(root, configuration)))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                // The laser module component is the one that offers the hardware tasks.
                IMTBRTCanCalibrationTask tasks = (IMTBRTCanCalibrationTask)connection.GetRoot(id).GetComponent("MTBLaserModule");
                Assert.True(tasks != null, File.ReadAllText(Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log")));
                Assert.Equal(1, tasks.GetTaskCount());
                string[] properties;
                string speed;
                Assert.True(tasks.GetAllPropertiesOfTask(0, out properties));
                // The configured task exposes exactly one property, Speed.
                Assert.Equal(new[] { "Speed" }, properties);
                // Property values are passed as strings both ways, so "20" must come back as the
                // same text.
                Assert.True(tasks.SetPropertyValue(0, "Speed", "20"));
                Assert.True(tasks.GetPropertyValue(0, "Speed", out speed));
                Assert.Equal("20", speed);

                var sink = new TaskNotificationSink();
                // The handler is attached before StartTask, so a notification that arrives right
                // after the start is not missed.
                tasks.OnTaskNotification += new MTBRTCanTaskNotificationHandler(sink.OnTaskNotification);
                Assert.True(tasks.StartTask(0));
                // The wait allows up to 30 seconds. WaitOne returns false on timeout, which fails
                // the assert.
                Assert.True(sink.Notified.WaitOne(30000));
                Assert.Equal(MTBRTCanTaskNotification.Finished, sink.Notification);
                // The first data string carries the task's name.
                Assert.Equal("Drive calibration", sink.Datas[0]);
                int percent;
                Assert.True(tasks.GetTaskStatus(0, out percent));
                // After Finished, the task reports 100 percent.
                Assert.Equal(100, percent);

                connection.Logout(id);
                connection.Close();
                Assert.True(server.Stop());
            }
        }

        [Fact]
        public void LaserLineCalibrationSentReadBackAndStored()
        {
            string configuration = Added("RTMicoIF", "RTLasermodul800");
            string file = null;
            // The prepare delegate sets file, so file is null until the server run has called it.
            using (var server = new ServerRun(prepare: root =>
            {
                WriteConfiguration(root, configuration);
                // a stored linearisation: output = input / 2 + 1 on the module's 191 inputs
                var list = new MTBRTCalibrationListSimpleInOut { CalibrationDataList = new System.Collections.Generic.List<MTBRTCalibrationListSimpleInOutValue>() };
                // Input runs 0.0 to 9.9 in steps of 0.1 for i below 100, then 10 to 100 in steps
                // of 1. That makes 100 + 91 = 191 points. Each output is input / 2 + 1.
                for (int i = 0; i < 191; i++)
                    list.CalibrationDataList.Add(new MTBRTCalibrationListSimpleInOutValue(i < 100 ? i * 0.1 : i - 90, (i < 100 ? i * 0.1 : i - 90) / 2 + 1));
                var stored = new MTBRTCalibrationAvailable();
                stored.AvailableCalibrations.Add(new MTBRTCalibration { CalibrationList = new object[] { list } });
                stored.StoreToFile(file = Path.Combine(root, "CommonAppData", "CalibrationFiles", "MTBLaserLine488.xml"));
            }))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBCalibration line = (IMTBCalibration)connection.GetRoot(id).GetComponent("MTBLaserLine488");
                Assert.True(line != null, File.ReadAllText(Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log")));
                // The line reports itself as calibrated from the stored file.
                Assert.True(line.IsCalibrated());
                // Deleting the file means the load below can only succeed if the reloads wrote it
                // again.
                File.Delete(file);

                // Reloading from hardware comes first, then reloading from file.
                Assert.True(line.ReloadFromHardware());
                Assert.True(line.ReloadFromFile());
                var read = new MTBRTCalibrationAvailable();
                Assert.True(read.LoadFromFile(file));
                // Worked value: entry 150 has input 150 - 90 = 60, so its output is 60 / 2 + 1 =
                // 31, compared to two decimal places.
                Assert.Equal(31.0, ((MTBRTCalibrationListSimpleInOut)read.AvailableCalibrations[0].CalibrationList[0]).CalibrationDataList[150].Output, 2);

                connection.Logout(id);
                connection.Close();
                Assert.True(server.Stop());
            }
        }

        [Fact]
        public void RtAutoConfigurationReportsTheControllerBoards()
        {
            // No configuration is written, so this run starts on whatever the run's CommonAppData
            // already holds.
            using (var server = new ServerRun())
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBConfiguration configuration = connection.GetConfiguration(id);
                IMTBRTConfiguration rt = (IMTBRTConfiguration)configuration.GetRTConfiguration();

                Assert.True(rt.Connect(), server.Output);
                XmlDocument doc = new XmlDocument();
                // The connected hardware comes as sibling InterfaceBoard elements with no single
                // root, so it is wrapped in Boards to parse as one document.
                doc.LoadXml("<Boards>" + rt.GetConnectedHardware() + "</Boards>");
                XmlNodeList boards = doc.SelectNodes("/Boards/InterfaceBoard");
                // Two boards are expected, in this order: first PCIe, then Cardbus.
                Assert.Equal(2, boards.Count);
                Assert.Equal("eInterfacePCIeG1", boards[0].Attributes["InterfaceBoardType"].Value);
                Assert.Equal("eInterfaceCardbusLVD", boards[1].Attributes["InterfaceBoardType"].Value);
                rt.Disconnect();
                // After Disconnect, the hardware list is empty.
                Assert.Equal(string.Empty, rt.GetConnectedHardware());

                connection.Logout(id);
                connection.Close();
                Assert.True(server.Stop());
            }
        }

        [Fact]
        public void LaserLineSwitchedOnAndItsPowerSetThroughTheAOTF()
        {
            using (var server = new ServerRun(prepare: root => WriteConfiguration(root, LaserModuleConfiguration)))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBRoot root = connection.GetRoot(id);
                IMTBRTLaserLine line = (IMTBRTLaserLine)root.GetComponent("MTBLaserLine488");
                Assert.True(line != null, server.Output + File.ReadAllText(Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log")));

                IMTBRTLaserModule module = (IMTBRTLaserModule)root.GetComponent("MTBLaserModule");
                IMTBRTLaserModuleSetting setting = module.GetCurrentSetting();
                // The setting is changed locally and takes effect only when Execute sends it.
                setting.SetLineOnOff("MTBLaserLine488", MTBOnOff.On);
                setting.SetLineIntensity("MTBLaserLine488", 40.0);
                Assert.True(module.Execute(id, setting, MTBCmdSetModes.Synchronous), server.Output);

                // The line itself reports the new state and intensity, the intensity to one
                // decimal place.
                Assert.Equal(MTBOnOff.On, line.OnOff);
                Assert.Equal(40.0, line.Intensity, 1);
                IMTBRTPortController ports = (IMTBRTPortController)root.GetComponent("MTBRTPortsController");
                Assert.Equal(true, ports.GetPortValue("AotfOn1"));
                // 40 % of the AOTF DAC's 0 to 1 range gives 0.4. The switch port AotfOn1 reads
                // true.
                Assert.Equal(0.4, (double)ports.GetPortValue("AotfDac1"), 3);
                // The laser's on/off switch is the CAN relais MTBLaserRelais1, and turning the
                // line on moves it to position 2, the On element.
                Assert.Equal(2, ((IMTBChanger)root.GetComponent("MTBLaserRelais1")).Position);

                connection.Logout(id);
                connection.Close();
                Assert.True(server.Stop());
            }
        }
    }

    /// <summary>Client sink for the notifications of a hardware task.</summary>
    public class TaskNotificationSink : MTBEventSinkBase
    {
        /// <summary>
        /// A manual reset event stays set once signalled, so a wait that starts after the
        /// notification still returns at once.
        /// </summary>
        public readonly System.Threading.ManualResetEvent Notified = new System.Threading.ManualResetEvent(false);
        public MTBRTCanTaskNotification Notification;
        public string[] Datas;

        /// <summary>
        /// Each call overwrites the earlier values, so only the last notification is kept.
        /// </summary>
        public void OnTaskNotification(int taskIdx, MTBRTCanTaskNotification notification, string[] datas)
        {
            Notification = notification;
            Datas = datas;
            // Both fields are written before the event is set, so a reader that waited on Notified
            // sees them filled.
            Notified.Set();
        }
    }
}
