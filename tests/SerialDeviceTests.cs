/*
 * Each test writes a configuration holding one simulated serial device, starts the server on it,
 * logs a client in, gets a component by its MTB id, commands it synchronously and checks the value
 * read back. Start builds that configuration and hands ServerRun a prepare callback that writes it
 * under CommonAppData. Component does the login and fails the test with the provider log when the
 * id is not served. Eventually polls for values that arrive later, such as monitored positions.
 * Elements fills changer element lists. The last three tests instead build the server from
 * catalogue templates through CanServerRun and log in through it.
 */
using System.IO;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// The serial devices of 039-046 in simulation mode, from the server's start (the
    /// configuration holds only that device): a client performs the main action and reads it back.
    /// </summary>
    public class SerialDeviceTests
    {
        /// <summary>
        /// The device fragment is concatenated unescaped between the Devices tags, so it must be
        /// well-formed XML on its own. ActiveConfiguration names 'Serial', the Name of the single
        /// MTBConfiguration, which is the one the server takes.
        /// </summary>
        static ServerRun Start(string device)
        {
            string configuration =
@"<?xml version='1.0' encoding='utf-8'?>
<MTBConfigurations Name='Active Configuration' SchemaVersion='1.0'>
  <ActiveConfiguration>Serial</ActiveConfiguration>
  <MTBVersion>1.0.0.0</MTBVersion>
  <MTBConfiguration Name='Serial' DisplayName='Serial'><Devices>" + device + @"</Devices></MTBConfiguration>
</MTBConfigurations>";
            // The lambda captures this call's configuration string, so each test writes only its
            // own device into "Active Configuration.xml" under the run's root.
            return new ServerRun(prepare: root => File.WriteAllText(Path.Combine(root, "CommonAppData", "Active Configuration.xml"), configuration));
        }

        /// <summary>
        /// Each call opens a new MTBConnection with culture en-US. The session id comes back
        /// through id because the setters called later take it as their client id.
        /// </summary>
        static IMTBComponent Component(ServerRun server, string mtbId, out string id)
        {
            var connection = new MTBConnection();
            connection.Login("en-US", out id);
            IMTBComponent component = connection.GetRoot(id).GetComponent(mtbId);
            // A null component means the device or component did not load, so the failure message
            // carries the provider console log from the run's bin/log folder. The return is
            // reached only with a non-null component.
            if (component == null)
                Assert.Fail(mtbId + " is not served: " + File.ReadAllText(Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log")));
            return component;
        }

        /// <summary>
        /// Polls at most 100 times with 100 ms sleeps, about ten seconds, then evaluates the
        /// condition once more. The result therefore reflects the latest state, and the condition
        /// runs up to 101 times, so it should only read.
        /// </summary>
        static bool Eventually(System.Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                System.Threading.Thread.Sleep(100);
            return condition();
        }

        /// <summary>
        /// Builds count changer elements named E0 onward, each with Position equal to its index;
        /// for example Elements(3) yields positions 0, 1 and 2, and a count of 0 yields an empty
        /// string.
        /// </summary>
        static string Elements(int count)
        {
            string elements = "";
            for (int i = 0; i < count; i++)
                elements += "<Element Class='MTBCtrlChangerElement,MTBKernel' Name='E" + i + "' DisplayName='E" + i + "' Position='" + i + "'/>";
            return elements;
        }

        [Fact]
        public void CSUEmissionFilterMovesToPosition3()
        {
            // The simulated CSU starts with FW_POS 1 at 1, so moving the three-position filter
            // changer to 3 is a real change of state.
            using (var server = Start(
                @"<Device Class='MTBCtrlDeviceCSU,MTBKernel' Name='CSU' DisplayName='CSU' External='false' CanNode='' PortType='RS232' PortNo='21' PortBaudAddr='115200' RTSCTS='false'>
                    <SimulationMode>true</SimulationMode>
                    <SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCSU</SimulationClass>
                    <Simulation><State Key='SYSTEM'>CSU=1</State><State Key='VER'>1.00</State><State Key='BUILDTIME'>2010</State><State Key='FW_POS 1'>1</State></Simulation>
                    <Components>
                      <Component Class='MTBCtrlEmissionFilterChangerCSU,MTBKernel' Name='Filter' DisplayName='Filter' MTBId='MTBEmissionFilterChanger' CANId='1'>
                        <Motorization>1</Motorization><NumberOfPositions>3</NumberOfPositions>
                        <ChangerElements>" + Elements(3) + @"</ChangerElements>
                      </Component>
                    </Components>
                  </Device>"))
            {
                string id;
                IMTBChanger filter = (IMTBChanger)Component(server, "MTBEmissionFilterChanger", out id);

                Assert.True(filter.SetPosition(id, (short)3, MTBCmdSetModes.Synchronous));

                // Position is read after the Synchronous set has returned, so the changed value is
                // expected immediately without polling.
                Assert.Equal(3, filter.Position);
            }
        }

        [Fact]
        public void TIRFAngleIsSetInDegrees()
        {
            // The simulation's Range holds the same three bounds as the component's scales: ±254
            // AD steps, ±12.5 ° and ±3.19 V.
            using (var server = Start(
                @"<Device Class='MTBCtrlDeviceTIRF,MTBKernel' Name='TIRF' DisplayName='TIRF' External='false' CanNode='' PortType='RS232' PortNo='22' PortBaudAddr='9600' RTSCTS='false'>
                    <SimulationMode>true</SimulationMode>
                    <SimulationClass>ZENLELIO.MTB.Simulation.MTBSimTIRF</SimulationClass>
                    <Simulation><ApplicationVersion>1A</ApplicationVersion><Range>254 12.5 3.19</Range></Simulation>
                    <Components>
                      <Component Class='MTBCtrlAngularAdjustTIRF,MTBKernel' Name='Angle' DisplayName='Angle' MTBId='MTBTirfAngularAdjust' CANId='1'>
                        <Motorization>2</Motorization>
                        <PositionScales><ADRange Min='-254' Max='254' MaxDeviation='1' TypDeviation='1'/><ScaledRange Unit='°' Min='-12.5' Max='12.5'/><ScaledRange Unit='V' Min='-3.19' Max='3.19'/></PositionScales>
                      </Component>
                    </Components>
                  </Device>"))
            {
                string id;
                IMTBContinual angle = (IMTBContinual)Component(server, "MTBTirfAngularAdjust", out id);

                Assert.True(angle.SetPosition(id, 5.0, "°", MTBCmdSetModes.Synchronous));

                // Precision 1 compares to one decimal place, leaving room for rounding when
                // degrees are converted to AD steps and back.
                Assert.Equal(5.0, angle.GetPosition("°"), 1);
            }
        }

        [Fact]
        public void TMENStagePositionIsReadAndXOriginSet()
        {
            // Both axes share these scales: positions from -100000 to 100000 µm and speeds from
            // -1000 to 1000 µm/s.
            string axis = "<PositionScales><ADRange Min='-100000' Max='100000' MaxDeviation='1' TypDeviation='1'/><ScaledRange Unit='µm' Min='-100000' Max='100000'/></PositionScales><SpeedScales><ADRange Min='-1000' Max='1000'/><ScaledRange Unit='µm/s' Min='-1000' Max='1000'/></SpeedScales>";
            using (var server = Start(
                @"<Device Class='MTBCtrlDeviceTMEN,MTBKernel' Name='TMEN' DisplayName='TMEN' External='false' CanNode='' PortType='RS232' PortNo='23' PortBaudAddr='9600' RTSCTS='false'>
                    <SimulationMode>true</SimulationMode>
                    <SimulationClass>ZENLELIO.MTB.Simulation.MTBSimTMEN</SimulationClass>
                    <Simulation><ApplicationVersion>2.1</ApplicationVersion><X>12.345</X><Y>6.789</Y></Simulation>
                    <Components>
                      <Component Class='MTBCtrlStageTMEN,MTBKernel' Name='Stage' DisplayName='Stage' MTBId='MTBStage' CANId='0'>
                        <XAxis Class='MTBCtrlStageAxisTMEN,MTBKernel' Name='X' DisplayName='X' MTBId='MTBStageAxisX' CANId='1'>" + axis + @"</XAxis>
                        <YAxis Class='MTBCtrlStageAxisTMEN,MTBKernel' Name='Y' DisplayName='Y' MTBId='MTBStageAxisY' CANId='2'>" + axis + @"</YAxis>
                      </Component>
                    </Components>
                  </Device>"))
            {
                string id;
                // The test expects the simulation's X of 12.345 to read as 12345 µm.
                IMTBStageAxis x = ((IMTBStage)Component(server, "MTBStage", out id)).XAxis;

                // the stage is monitored: its positions arrive with the next monitoring read
                Assert.True(Eventually(() => x.GetPosition("µm") == 12345));
                // After CalibN the test waits until X reads 0 µm; the new value also arrives
                // through monitoring, hence Eventually rather than a direct read.
                Assert.True(x.Calibrate(id, MTBCalibrationModes.CalibN, MTBCmdSetModes.Synchronous));
                Assert.True(Eventually(() => x.GetPosition("µm") == 0));
            }
        }

        [Fact]
        public void UniblitzShutterOpens()
        {
            using (var server = Start(
                @"<Device Class='MTBCtrlDeviceUniblitz,MTBKernel' Name='UB' DisplayName='UB' External='false' CanNode='' PortType='RS232' PortNo='24' PortBaudAddr='9600' RTSCTS='false'>
                    <SimulationMode>true</SimulationMode>
                    <SimulationClass>ZENLELIO.MTB.Simulation.MTBSimUniblitz</SimulationClass>
                    <Components>
                      <Component Class='MTBCtrlShutterUniblitz,MTBKernel' Name='Shutter' DisplayName='Shutter' MTBId='MTBRLShutter' CANId='1'>
                        <Motorization>1</Motorization><NumberOfPositions>2</NumberOfPositions>
                        <ChangerElements>
                          <Element Class='MTBCtrlShutterState,MTBKernel' Name='Closed' DisplayName='Closed' Position='0'><Open>false</Open></Element>
                          <Element Class='MTBCtrlShutterState,MTBKernel' Name='Open' DisplayName='Open' Position='1'><Open>true</Open></Element>
                        </ChangerElements>
                      </Component>
                    </Components>
                  </Device>"))
            {
                string id;
                IMTBShutter shutter = (IMTBShutter)Component(server, "MTBRLShutter", out id);
                // Position 2 is set and read back as 2, the same numbering the CSU shutter test
                // below uses for opening.
                Assert.True(shutter.SetPosition(id, (short)2, MTBCmdSetModes.Synchronous));

                Assert.Equal(2, shutter.Position);
            }
        }

        [Fact]
        public void SutterFilterWheelMovesToPosition4()
        {
            using (var server = Start(
                @"<Device Class='MTBCtrlDeviceSutterLambda10_2,MTBKernel' Name='FilterWheelsShutters_Lambda10_2' DisplayName='Lambda' External='false' CanNode='' PortType='RS232' PortNo='25' PortBaudAddr='9600' RTSCTS='false'>
                    <SimulationMode>true</SimulationMode>
                    <SimulationClass>ZENLELIO.MTB.Simulation.MTBSimSutter</SimulationClass>
                    <Components>
                      <Component Class='MTBCtrlFilterChangerSutter,MTBKernel' Name='WheelA' DisplayName='Wheel A' MTBId='MTBFilterChanger' CANId='1'>
                        <Motorization>1</Motorization><NumberOfPositions>10</NumberOfPositions>
                        <ChangerElements>" + Elements(10) + @"</ChangerElements>
                      </Component>
                    </Components>
                  </Device>"))
            {
                string id;
                // Ten elements are configured, so position 4 falls inside the wheel's range.
                IMTBChanger wheel = (IMTBChanger)Component(server, "MTBFilterChanger", out id);

                Assert.True(wheel.SetPosition(id, (short)4, MTBCmdSetModes.Synchronous));

                Assert.Equal(4, wheel.Position);
            }
        }

        /// <summary>
        /// The MiniMot stage from its catalogue template as added: each axis (channel 1 and 2,
        /// each with the software limits it reads) takes two positions while the other keeps its own,
        /// and a target past the axis's range is refused.
        /// </summary>
        [Fact]
        public void MiniMotStageFromTheTemplateMovesEachAxis()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlDeviceMiniMot", 26)))
            {
                string id;
                // The stage comes from the MiniMot catalogue template; its axes and their software
                // limits come from that template, not from an inline configuration.
                IMTBStage stage = (IMTBStage)run.Login(out id).GetComponent("MTBStage");

                // For each Y target, X gets half of it (±20000 µm). The two axes therefore end at
                // different values, and a move of one axis that disturbed the other would fail the
                // combined check.
                foreach (double y in new[] { -40000.0, 40000.0 })
                {
                    Assert.True(stage.YAxis.SetPosition(id, y, "µm", MTBCmdSetModes.Synchronous));
                    Assert.True(stage.XAxis.SetPosition(id, y / 2, "µm", MTBCmdSetModes.Synchronous));
                    // Both positions are polled because they can update after the synchronous
                    // calls return. The y value labels the failing iteration.
                    Assert.True(Eventually(() => stage.YAxis.GetPosition("µm") == y && stage.XAxis.GetPosition("µm") == y / 2), y.ToString());
                }
                // 150000 µm is past the Y axis's range, so the set must return false.
                Assert.False(stage.YAxis.SetPosition(id, 150000.0, "µm", MTBCmdSetModes.Synchronous));
                // the stage refuses a move that one of its axes refuses
                Assert.False(stage.SetPosition(id, 150000.0, 0.0, "µm", MTBCmdSetModes.Synchronous));
            }
        }

        /// <summary>
        /// The CSU's shutter from the device template as added opens and closes ("SHO" and
        /// "SHC", read as "SH ?") and refuses a third position; the template has no slot for the plain
        /// CSU changer, which has no command.
        /// </summary>
        [Fact]
        public void CSUShutterFromTheTemplateOpensAndCloses()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlDeviceCSU", 21)))
            {
                string id;
                IMTBRoot root = run.Login(out id);
                IMTBShutter shutter = (IMTBShutter)root.GetComponent("MTBShutter");

                Assert.True(shutter.SetPosition(id, (short)2, MTBCmdSetModes.Synchronous));
                Assert.Equal(2, shutter.Position);
                Assert.True(shutter.SetPosition(id, (short)1, MTBCmdSetModes.Synchronous));
                Assert.Equal(1, shutter.Position);
                // The shutter has two positions, so 3 is refused.
                Assert.False(shutter.SetPosition(id, (short)3, MTBCmdSetModes.Synchronous));
                // The template offers no slot for the plain CSU changer, so no MTBChanger
                // component is served.
                Assert.Null(root.GetComponent("MTBChanger"));
            }
        }

        /// <summary>
        /// The batch commander of the Lambda 10-3 from its device template as added sets the
        /// controller's wheel and shutter at once (start of batch, each one's byte, end of batch); each
        /// reads its new position, a part given no position keeps its own.
        /// </summary>
        [Fact]
        public void SutterBatchCommanderSetsTheWheelsAtOnce()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlDeviceSutterLambda10_3", 27)))
            {
                string id;
                IMTBRoot root = run.Login(out id);
                IMTBBatchCommander batch = (IMTBBatchCommander)root.GetComponent("MTBBatchCommander");
                IMTBChanger wheel = (IMTBChanger)root.GetComponent("MTBFilterChanger");
                IMTBChanger shutter = (IMTBChanger)root.GetComponent("MTBShutter");
                IMTBChanger changer = (IMTBChanger)root.GetComponent("MTBChanger");
                // The untouched changer's position is captured before the batch so it can be
                // compared afterwards.
                short unchanged = changer.Position;
                // Builds one target per id in BatchComponents, in the same order: 7 for the wheel,
                // 2 for the shutter and 0 for any other part. The test relies on 0 meaning "no
                // position", so those parts are left where they are.
                short[] targets = System.Array.ConvertAll(batch.BatchComponents, part => part == wheel.ID ? (short)7 : part == shutter.ID ? (short)2 : (short)0);

                Assert.True(batch.SetPosition(id, targets, MTBCmdSetModes.Synchronous));
                // The batch sets both parts at once, but their positions are read back by polling
                // until both show the new values.
                Assert.True(Eventually(() => wheel.Position == 7 && shutter.Position == 2), wheel.Position + " " + shutter.Position);
                // The changer given 0 must still report the position it had before the batch.
                Assert.Equal(unchanged, changer.Position);
            }
        }
    }
}
