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
        /// ports controller offers the controller switch "Switch1" as digital port "DigOut1".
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
					</ProvidedRtObjects>
				</RtObjects>
				<SVB_Mapping>
					<Port><PortKey>DigOut1</PortKey><RtId>Switch1</RtId></Port>
				</SVB_Mapping>
				<Components>
					<Component Class='MTBRTCtrlPortsController,MTBRTKernel' Name='PortsController' DisplayName='Ports' MTBId='MTBRTPortsController' MyChildId='2'/>
				</Components>
			</Device>
		</Devices>
	</MTBConfiguration>
</MTBConfigurations>";

        /// <summary>
        /// Starts the server; while another server holds the machine-wide IPC port it retries.
        /// </summary>
        static ServerRun StartServer(System.Action<string> prepare = null)
        {
            for (int i = 0; ; i++)
            {
                var server = new ServerRun(prepare: prepare);
                if (!server.Output.Contains("Not possible to start") || i == 60)
                    return server;
                server.Dispose();
                System.Threading.Thread.Sleep(2000);
            }
        }

        static void WriteConfiguration(string root, string configuration)
        {
            File.WriteAllText(Path.Combine(root, "CommonAppData", "Active Configuration.xml"), configuration);
        }

        [Fact]
        public void DigitalPortValueSetIsReadBack()
        {
            using (var server = StartServer(root => WriteConfiguration(root, MicoIFConfiguration)))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBRoot root = connection.GetRoot(id);
                Assert.Equal(1, root.GetDeviceCount());
                IMTBRTPortController ports = (IMTBRTPortController)root.GetComponent("MTBRTPortsController");
                Assert.True(ports != null, server.Output);

                Assert.True(ports.SetPortValue("DigOut1", true), server.Output);
                Assert.Equal(true, ports.GetPortValue("DigOut1"));
                Assert.True(ports.SetPortValue("DigOut1", false));
                Assert.Equal(false, ports.GetPortValue("DigOut1"));

                connection.Logout(id);
                connection.Close();
                Assert.True(server.Stop());
            }
        }

        [Fact]
        public void RtAutoConfigurationReportsTheControllerBoards()
        {
            using (var server = StartServer())
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBConfiguration configuration = connection.GetConfiguration(id);
                IMTBRTConfiguration rt = (IMTBRTConfiguration)configuration.GetRTConfiguration();

                Assert.True(rt.Connect(), server.Output);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(rt.GetConnectedHardware());
                XmlNodeList boards = doc.SelectNodes("/InterfaceBoard");
                Assert.Equal(1, boards.Count);
                Assert.Equal("eInterfacePCIeG1", boards[0].Attributes["InterfaceBoardType"].Value);
                rt.Disconnect();
                Assert.Equal(string.Empty, rt.GetConnectedHardware());

                connection.Logout(id);
                connection.Close();
                Assert.True(server.Stop());
            }
        }
    }
}
