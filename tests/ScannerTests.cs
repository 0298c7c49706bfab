using System.IO;
using Xunit;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace MTB.Tests
{
    /// <summary>
    /// CAN29 devices of the stand and slide-scanner parts (042, 037) in simulation mode,
    /// from the server's start: the statistics log of a stand's interface device is read, and a
    /// trigger controller's mode is set and read back.
    /// </summary>
    public class ScannerTests
    {
        const string Configuration =
@"<?xml version='1.0' encoding='utf-8'?>
<MTBConfigurations Name='Active Configuration' SchemaVersion='1.0'>
  <ActiveConfiguration>Scanner</ActiveConfiguration>
  <MTBVersion>1.0.0.0</MTBVersion>
  <MTBConfiguration Name='Scanner' DisplayName='Scanner'>
    <Devices>
      <Device Class='MTBCtrlInterfaceDeviceVitro,MTBKernel' Name='VitroInterface' DisplayName='Vitro Interface' External='false' CanNode='40' PortType='USB' PortNo='11' PortBaudAddr='0' RTSCTS='false'>
        <SimulationMode>true</SimulationMode>
        <SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29StatisticsDevice</SimulationClass>
        <Simulation>
          <ApplicationName>Objektiv-LED-IF</ApplicationName><ApplicationVersion>1.20</ApplicationVersion>
          <Statistics>
            <Record CanAddress='19' DeviceID='00' Current='true' Parameter='4' Value='812' Limit='1000' Description='Switching cycles'/>
            <Record CanAddress='19' DeviceID='10' Current='false' Parameter='1' Value='77' Limit='500' Description='Nosepiece turns'/>
          </Statistics>
        </Simulation>
        <Components/>
      </Device>
      <Device Class='MTBCtrlMainDevicePollux,MTBKernel' Name='PolluxMain' DisplayName='Pollux Main' External='false' CanNode='25' PortType='USB' PortNo='15' PortBaudAddr='0' RTSCTS='false'>
        <SimulationMode>true</SimulationMode>
        <SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29StatisticsDevice</SimulationClass>
        <Simulation>
          <ApplicationName>AMP</ApplicationName><ApplicationVersion>2.05</ApplicationVersion>
          <Statistics><Record CanAddress='26' DeviceID='00' Current='true' Parameter='2' Value='4711' Limit='100000' Description='Travel'/></Statistics>
        </Simulation>
        <Components/>
      </Device>
      <Device Class='MTBCtrlTriggerDevicePollux,MTBKernel' Name='PolluxTrigger' DisplayName='Pollux Trigger' External='false' CanNode='85' PortType='USB' PortNo='12' PortBaudAddr='0' RTSCTS='false'>
        <SimulationMode>true</SimulationMode>
        <SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29TriggerDevice</SimulationClass>
        <Simulation><ApplicationName>AMP</ApplicationName><ApplicationVersion>1.00</ApplicationVersion></Simulation>
        <Components>
          <Component Class='MTBCtrlTriggerPollux,MTBKernel' Name='Trigger' DisplayName='Trigger' MTBId='MTBTriggerController' CANId='1'/>
        </Components>
      </Device>
    </Devices>
  </MTBConfiguration>
</MTBConfigurations>";

        static ServerRun Start()
        {
            return new ServerRun(prepare: root => File.WriteAllText(Path.Combine(root, "CommonAppData", "Active Configuration.xml"), Configuration));
        }

        static IMTBRoot Login(out string id)
        {
            MTBConnection connection;
            return Login(out id, out connection);
        }

        static IMTBRoot Login(out string id, out MTBConnection connection)
        {
            connection = new MTBConnection();
            connection.Login("en-US", out id);
            return connection.GetRoot(id);
        }

        [Fact]
        public void StatisticsOfTheVitroInterfaceAreRead()
        {
            using (var server = Start())
            {
                string id;
                MTBConnection connection;
                IMTBRoot root = Login(out id, out connection);
                IMTBDescriptors device = null;
                for (int i = 0; i < root.GetDeviceCount(); i++)
                    if (root.GetDevice(i).Name == "Vitro Interface")
                        device = (IMTBDescriptors)root.GetDevice(i);
                Assert.NotNull(device);

                string xml = device.GetComponentInfoXML();

                Assert.Contains("ComponentName='Main Control'><StatisticsInfoCurrent Description='Switching cycles'><Value>812</Value><MaxValue>1000</MaxValue>", xml);
                Assert.Contains("ComponentName='Nosepiece'><StatisticsInfoExchanged Description='Nosepiece turns'><Value>77</Value>", xml);
                // the catalogue (MTBComponents.xml and its included 037-046 part) names the device
                Assert.Contains("MTBCtrlInterfaceDeviceVitro,MTBKernel", connection.GetConfiguration(id).ReadComponents());
            }
        }

        [Fact]
        public void StatisticsOfThePolluxMainDeviceAreRead()
        {
            using (var server = Start())
            {
                string id;
                IMTBRoot root = Login(out id);
                IMTBDescriptors device = null;
                for (int i = 0; i < root.GetDeviceCount(); i++)
                    if (root.GetDevice(i).Name == "Pollux Main")
                        device = (IMTBDescriptors)root.GetDevice(i);
                Assert.NotNull(device);

                string xml = device.GetComponentInfoXML();

                Assert.Contains("<Component ComponentName=\"X Scan Table\"><CANAddress>0x26</CANAddress><DeviceID>0x00</DeviceID><FirmwareVersion>2.05</FirmwareVersion>", xml);
                Assert.Contains("<StatisticsInfoCurrentValue>4711</StatisticsInfoCurrentValue><StatisticsInfoCurrentMaxValue>100000</StatisticsInfoCurrentMaxValue>", xml);
            }
        }

        [Fact]
        public void TriggerModeOfThePolluxTriggerControllerIsSet()
        {
            using (var server = Start())
            {
                string id;
                var controller = (MTBCtrlCan29TriggerController)Login(out id).GetComponent("MTBTriggerController");
                IMTBTrigger trigger = controller.Trigger;

                Assert.True(trigger.SetTriggerMode(id, MTBTriggerMode.focusTrigger, MTBCmdSetModes.Synchronous));

                Assert.Equal(MTBTriggerMode.focusTrigger, trigger.GetTriggerMode());
            }
        }

        /// <summary>
        /// The Vitro's focus mode from the templates of its interface, focus and Z positioning
        /// devices as added, its elements of the focus mode class it reads (coarse first, as 042 starts
        /// it): the stand's focus mode key is answered, in coarse mode without a switch (042), and the
        /// server answers after it.
        /// </summary>
        [Fact]
        public void VitroFocusModeFromTheTemplatesAnswersItsKey()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlInterfaceDeviceVitro", 13),
                CanServerRun.Template("MTBCtrlFocusDeviceVitro", 14), CanServerRun.Template("MTBCtrlZPositioningDeviceVitro", 15)))
            {
                string id;
                IMTBRoot root = run.Login(out id);
                IMTBChanger mode = (IMTBChanger)root.GetComponent("MTBFocusModeChanger");
                IMTBMicroscopeManager manager = (IMTBMicroscopeManager)root.GetComponent("MTBMicroscopeManager");

                Assert.True(manager.KeyFunctions.ExecuteVirtualKey(0, MTBCmdSetModes.Synchronous));
                Assert.True(manager.WaitReady(5000));

                Assert.Equal(1, mode.Position);
            }
        }

        /// <summary>
        /// The Vitro trigger from its template as added: its Firefly mode's registers are
        /// written to the node and read back from it.
        /// </summary>
        [Fact]
        public void VitroTriggerModeFromTheTemplateIsSet()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlTriggerDeviceVitro", 16)))
            {
                string id;
                IMTBToposcopeTrigger trigger = (IMTBToposcopeTrigger)run.Login(out id).GetComponent("MTBTrigger");

                Assert.True(trigger.SetMode(id, MTBToposcopeTriggerMode.Firefly));

                Assert.Equal(MTBToposcopeTriggerMode.Firefly, trigger.TriggerMode);
            }
        }

        /// <summary>
        /// The Pollux's virtual key (the main and loader devices from their templates) is
        /// acknowledged and reported: True, and the key event raised.
        /// </summary>
        [Fact]
        public void PolluxVirtualKeyIsAcknowledgedAndReported()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlMainDevicePollux", 11), CanServerRun.Template("MTBCtrlLoaderDevicePollux", 12)))
            {
                string id;
                IMTBKeyFunctions keys = ((IMTBMicroscopeManager)run.Login(out id).GetComponent("MTBMicroscopeManager")).KeyFunctions;
                KeyEventSink sink = new KeyEventSink();
                sink.ClientID = id;
                keys.MTBKeyFunctionsExecuteEvent += new MTBKeyFunctionsExecuteHandler(sink.OnExecute);

                Assert.True(keys.ExecuteVirtualKey(0, MTBCmdSetModes.Synchronous, 5000));

                Assert.True(sink.Executed.WaitOne(5000));
                Assert.Equal(0, sink.Key);
            }
        }

        /// <summary>A Pollux pulse generator's definition (reflector device template) reads back as set.</summary>
        [Fact]
        public void PolluxPulseGeneratorDefinitionReadsBack()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlReflectorDevicePollux", 11)))
            {
                string id;
                IMTBPulseGenerator generator = (IMTBPulseGenerator)run.Login(out id).GetComponent("MTBPulseGenerator");
                uint interval, duration;
                ushort count;

                generator.SetPulseGeneratorDefinition(0, 2000, 300, 7);
                generator.GetPulseGeneratorDefinition(0, out interval, out duration, out count);

                Assert.Equal(new uint[] { 2000, 300, 7 }, new uint[] { interval, duration, count });
            }
        }

        /// <summary>
        /// The 3Dx joystick picked in the slot of the Vitro stage device's template as added,
        /// with the Vitro focus and its interface device, whose focus mode changer switches the joystick's
        /// LED: the simulated joystick plugged in beside the stage device is found, its cap pushed along z
        /// (report 1, Tz 300) for half a second moves the focus up, let go (centred) stops it there.
        /// </summary>
        [Fact]
        public void Vitro3DxJoystickMovesTheFocus()
        {
            System.Xml.XmlNode stage = CanServerRun.Template("MTBCtrlStageDeviceVitro", 17, "MTBCtrl3DXJoystick");
            stage.SelectSingleNode("Simulation/HID").InnerXml += "<Report Count='5'>01 00 00 00 00 2C 01</Report><Report>01 00 00 00 00 00 00</Report>";
            using (CanServerRun run = new CanServerRun(stage, CanServerRun.Template("MTBCtrlFocusDeviceVitro", 18), CanServerRun.Template("MTBCtrlInterfaceDeviceVitro", 19), CanServerRun.Template("MTBCtrlZPositioningDeviceVitro", 20)))
            {
                string id;
                IMTBContinual focus = (IMTBContinual)run.Login(out id).GetComponent("MTBFocus");
                double[] positions = new double[2];
                for (int i = 0; i < 50 && (positions[0] == 0 || positions[0] != positions[1]); i++)
                {
                    positions[0] = positions[1];
                    System.Threading.Thread.Sleep(300);
                    positions[1] = focus.GetPosition("%");
                }

                Assert.True(positions[1] > 0 && positions[0] == positions[1], positions[0] + " " + positions[1]);
            }
        }

        /// <summary>
        /// The Megatron joystick (TRY10) picked in the slot of the Vitro stage device's template as
        /// added, a simulated one plugged in: its stick pushed along x for half a second moves the stage's X
        /// axis, let go (centred) stops it there; Y stays.
        /// </summary>
        [Fact]
        public void VitroMegatronJoystickMovesTheStage()
        {
            System.Xml.XmlNode stage = CanServerRun.Template("MTBCtrlStageDeviceVitro", 17, "MTBCtrlMegatronJoystick");
            stage.SelectSingleNode("Simulation").InnerXml += "<HID Class='MTBSimHIDJoystick' VendorID='68E' ProductID='E9'><UsagePage>1</UsagePage><Usage>4</Usage>"
                + "<Report Count='5'>00 E0 80 00</Report><Report>00 80 80 00</Report></HID>";
            using (CanServerRun run = new CanServerRun(stage))
            {
                string id;
                IMTBStage xy = (IMTBStage)run.Login(out id).GetComponent("MTBStage");
                double y = xy.YAxis.GetPosition("µm");
                double[] positions = new double[2];
                for (int i = 0; i < 50 && (positions[0] == 0 || positions[0] != positions[1]); i++)
                {
                    positions[0] = positions[1];
                    System.Threading.Thread.Sleep(300);
                    positions[1] = xy.XAxis.GetPosition("µm");
                }

                Assert.True(positions[1] > 0 && positions[0] == positions[1], positions[0] + " " + positions[1]);
                Assert.Equal(y, xy.YAxis.GetPosition("µm"));
            }
        }

        /// <summary>The Megatron joystick's stick pushed along x, let go, and pushed the same way again moves the X axis again.</summary>
        [Fact]
        public void VitroMegatronJoystickMovesTheStageAgainAfterALetGo()
        {
            System.Xml.XmlNode stage = CanServerRun.Template("MTBCtrlStageDeviceVitro", 17, "MTBCtrlMegatronJoystick");
            stage.SelectSingleNode("Simulation").InnerXml += "<HID Class='MTBSimHIDJoystick' VendorID='68E' ProductID='E9'><UsagePage>1</UsagePage><Usage>4</Usage>"
                + "<Report Count='5'>00 E0 80 00</Report><Report Count='30'>00 80 80 00</Report><Report Count='5'>00 E0 80 00</Report><Report>00 80 80 00</Report></HID>";
            using (CanServerRun run = new CanServerRun(stage))
            {
                string id;
                IMTBStage xy = (IMTBStage)run.Login(out id).GetComponent("MTBStage");
                double[] positions = new double[2];
                for (int i = 0; i < 50 && (positions[0] == 0 || positions[0] != positions[1]); i++)
                {
                    positions[0] = positions[1];
                    System.Threading.Thread.Sleep(300);
                    positions[1] = xy.XAxis.GetPosition("µm");
                }
                for (int i = 0; i < 30 && xy.XAxis.GetPosition("µm") == positions[1]; i++)
                    System.Threading.Thread.Sleep(300);

                Assert.True(positions[1] > 0 && xy.XAxis.GetPosition("µm") > positions[1], positions[1] + " " + xy.XAxis.GetPosition("µm"));
            }
        }
    }
}
