/*
 * Builds a simulated configuration, starts a server run for each test through CanServerRun, logs
 * in a client and drives components through the MTB client API, checking that values read back and
 * that out-of-range values are refused. Most tests load Configuration through Write, which fills
 * its four placeholders. The Theory and the AttoArc test build their configuration from catalogue
 * templates instead. Each test opens its own run in a using block and disposes it when the block
 * ends. The xUnit collection "MTB server" keeps these tests from running in parallel with other
 * tests of that collection.
 */
using System;
using System.Xml;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// A CAN11 stand (017 on 015/018), the serial text circulator (025), a USB-HID disk
    /// unit (012) and a serial stage controller (010) in simulation mode, served by the CAN-server
    /// and firmware stand-ins, driven from a client.
    /// </summary>
    [Collection("MTB server")]
    public class Can11SerialTests
    {
        /// <summary>
        /// Seven devices, all in simulation mode. {0} to {3} are markers that Write replaces with
        /// longer element text. The MTBId values are the ids the tests pass to GetComponent. Each
        /// scale pairs a device range (ADRange) with a client range (ScaledRange). For the focus,
        /// ±400000 against ±10000 µm gives 40 device units per µm, the inverse of its StepSize
        /// 0.025.
        /// </summary>
        const string Configuration = @"<MTBConfigurations Name='Active Configuration' SchemaVersion='1.0'>
<ActiveConfiguration>Can11Serial</ActiveConfiguration><MTBVersion>1.0.0.0</MTBVersion>
<MTBConfiguration Name='Can11Serial' DisplayName='Can11Serial'><Devices>
 <Device Class='MTBCtrlDeviceAxiovert200,MTBKernel' Name='Axiovert200' DisplayName='Axiovert 200' External='false' CanNode='8' PortType='USB' PortNo='11' PortBaudAddr='0' RTSCTS='false'>
  <SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan11Device</SimulationClass>
  <Simulation><ApplicationName>AV</ApplicationName><ApplicationVersion>1.20</ApplicationVersion></Simulation>
  <Components><Component Class='MTBCtrlObjectiveChangerAxiovert200,MTBKernel' Name='ObjectiveChanger' DisplayName='Objective Changer' MTBId='MTBObjectiveChanger' CANId='1'>
   <Motorization>1</Motorization><NumberOfPositions>6</NumberOfPositions><HasOilStop>false</HasOilStop>
   <SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan11Changer</SimulationClass><ChangerElements>{0}</ChangerElements></Component>
  <Component Class='MTBCtrlRLShutterAxiovert200,MTBKernel' Name='RLShutter' DisplayName='RL Shutter' MTBId='MTBRLShutter' CANId='4'>
   <Motorization>1</Motorization><NumberOfPositions>2</NumberOfPositions><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan11Shutter</SimulationClass><ChangerElements>{2}</ChangerElements></Component>
  <Component Class='MTBCtrlTLHalogenLampAxiovert200,MTBKernel' Name='TLHalogenLamp' DisplayName='TL Halogen Lamp' MTBId='MTBTLHalogenLamp' CANId='1'>
   <Motorization>2</Motorization>{3}</Component>
  <Component Class='MTBCtrlCondenserApertureStopAxiovert200,MTBKernel' Name='ApertureStop' DisplayName='Aperture Stop' MTBId='MTBCondenserApertureStop' CANId='5'>
   <Motorization>2</Motorization><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan11Servo</SimulationClass>{3}
   <SpeedScales><ADRange Min='-100' Max='100'/><ScaledRange Unit='%/s' Min='-100' Max='100'/></SpeedScales></Component></Components>
 </Device>
 <Device Class='MTBCtrlFocusDeviceAxioPlanVert,MTBKernel' Name='Focus' DisplayName='Focus' External='false' CanNode='9' PortType='USB' PortNo='15' PortBaudAddr='0' RTSCTS='false'>
  <SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan11Device</SimulationClass>
  <Simulation><ApplicationName>ZM</ApplicationName><ApplicationVersion>1.20</ApplicationVersion></Simulation>
  <Components><Component Class='MTBCtrlFocusAxioPlanVert,MTBKernel' Name='Focus' DisplayName='Focus' MTBId='MTBFocus' CANId='1'>
   <Motorization>2</Motorization><StepSize>0.025</StepSize><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan11Focus</SimulationClass>
   <PositionScales><ADRange Min='-400000' Max='400000' MaxDeviation='2' TypDeviation='1'/><ScaledRange Unit='µm' Min='-10000' Max='10000'/></PositionScales>
   <SpeedScales><ADRange Min='-4000' Max='4000'/><ScaledRange Unit='µm/s' Min='-100' Max='100'/></SpeedScales>
   <PositionAccelerationScales><ADRange Min='1' Max='100'/><ScaledRange Unit='%' Min='1' Max='100'/></PositionAccelerationScales></Component></Components>
 </Device>
 <Device Class='MTBCtrlFluoArcDevice,MTBKernel' Name='FluoArc' DisplayName='FluoArc' External='false' CanNode='12' PortType='USB' PortNo='16' PortBaudAddr='0' RTSCTS='false'>
  <SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan11Device</SimulationClass>
  <Simulation><ApplicationName>FA</ApplicationName><ApplicationVersion>1.20</ApplicationVersion></Simulation>
  <Components><Component Class='MTBCtrlCan11FluoArcLamp,MTBKernel' Name='FluoArcLamp' DisplayName='FluoArc Lamp' MTBId='MTBFluorescenceLamp' CANId='5'><Motorization>2</Motorization>{3}</Component></Components>
 </Device>
 <Device Class='MTBCtrlCan11ExtShutterDevice,MTBKernel' Name='ExtShutter' DisplayName='External Shutter' External='false' CanNode='11' PortType='USB' PortNo='17' PortBaudAddr='0' RTSCTS='false'>
  <SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan11Device</SimulationClass>
  <Simulation><ApplicationName>ES</ApplicationName><ApplicationVersion>1.20</ApplicationVersion></Simulation>
  <Components><Component Class='MTBCtrlCan11ExtShutter,MTBKernel' Name='ExtShutter' DisplayName='External Shutter' MTBId='MTBExtShutter' CANId='1'>
   <Motorization>1</Motorization><NumberOfPositions>2</NumberOfPositions><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan11Shutter</SimulationClass><ChangerElements>{2}</ChangerElements></Component></Components>
 </Device>
 <Device Class='MTBCtrlDeviceME,MTBKernel' Name='JulaboME' DisplayName='Circulator' External='false' CanNode='0' PortType='RS232' PortNo='12' PortBaudAddr='4800' RTSCTS='false'>
  <SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimJulaboME</SimulationClass>
  <Simulation><ApplicationVersion>1.5</ApplicationVersion></Simulation>
  <Components><Component Class='MTBCtrlIncubationTemperatureChannelME,MTBKernel' Name='Circulator' DisplayName='Circulator' MTBId='MTBIncubationTemperatureChannel' CANId='0'>
   <Motorization>2</Motorization>
   <PositionScales><ADRange Min='0' Max='10000' MaxDeviation='5' TypDeviation='1'/><ScaledRange Unit='°C' Min='0' Max='100'/></PositionScales>
  </Component></Components>
 </Device>
 <Device Class='MTBCtrlAuroxSD62Device,MTBKernel' Name='AuroxSD62' DisplayName='Aurox SD62' External='false' CanNode='0' PortType='USB' PortNo='14' PortBaudAddr='0' RTSCTS='false'>
  <SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimAurox</SimulationClass>
  <Simulation><ApplicationVersion>4.12</ApplicationVersion></Simulation>
  <Components><Component Class='MTBCtrlGridChangerAuroxSD62,MTBKernel' Name='Grid' DisplayName='Grid' MTBId='MTBGridChanger' CANId='2'>
   <Motorization>1</Motorization><NumberOfPositions>2</NumberOfPositions><ChangerElements>
   <Element Class='MTBCtrlChangerElement,MTBKernel' Name='Grid.1' DisplayName='Grid 1' Position='0'/><Element Class='MTBCtrlChangerElement,MTBKernel' Name='Grid.2' DisplayName='Grid 2' Position='1'/></ChangerElements></Component></Components>
 </Device>
 <Device Class='MTBCtrlDeviceMS2000,MTBKernel' Name='MS2000' DisplayName='MS2000' External='false' CanNode='0' PortType='RS232' PortNo='13' PortBaudAddr='9600' RTSCTS='false'>
  <SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimMS2000</SimulationClass>
  <Simulation><ApplicationName>ASI-MS2000</ApplicationName><ApplicationVersion>8.5</ApplicationVersion></Simulation>
  <Components><Component Class='MTBCtrlStageMS2000,MTBKernel' Name='Stage' DisplayName='Stage' MTBId='MTBStage' CANId='0'><Motorization>2</Motorization>{1}</Component></Components>
 </Device>
</Devices></MTBConfiguration></MTBConfigurations>";

        /// <summary>
        /// Loads Configuration into doc with its four markers replaced. String.Replace is used
        /// rather than String.Format, so each marker is a plain text substitution and the rest of
        /// the XML needs no brace escaping. CanServerRun takes this method as a delegate.
        /// </summary>
        static void Write(XmlDocument doc)
        {
            // Six objective elements at positions 0..5, matching NumberOfPositions 6. 5 << i gives
            // magnifications 5, 10, 20, 40, 80 and 160, and the same number goes into Name and
            // DisplayName.
            string objectives = "";
            for (int i = 0; i < 6; i++)
                objectives += String.Format("<Element Class='MTBCtrlObjective,MTBKernel' Name='Objective.{0}' DisplayName='Objective {0}' Position='{1}'><Magnification>{0}</Magnification><Aperture>0.25</Aperture><Immersion>Air</Immersion><Contrast>BF</Contrast><WorkingDistance>1</WorkingDistance><Features>Nothing</Features></Element>", 5 << i, i);
            string axes = "";
            // Each entry is the axis letter followed by its CANId. "X18" yields an XAxis element
            // named StageAxisX, with MTBId MTBStageAxisX and CANId 18. Both axes map ±1000000
            // device units to ±100000 µm, which is 10 per µm.
            foreach (string axis in new string[] { "X18", "Y19" })
                axes += String.Format("<{0}Axis Class='MTBCtrlStageAxisMS2000,MTBKernel' Name='StageAxis{0}' DisplayName='{0}' MTBId='MTBStageAxis{0}' CANId='{1}'><Motorization>2</Motorization><PositionScales><ADRange Min='-1000000' Max='1000000' MaxDeviation='2' TypDeviation='1'/><ScaledRange Unit='µm' Min='-100000' Max='100000'/></PositionScales><SpeedScales><ADRange Min='-1000' Max='1000'/><ScaledRange Unit='µm/s' Min='-1000' Max='1000'/></SpeedScales></{0}Axis>", axis[0], axis.Substring(1));
            // Closed at element position 0 and Open at 1, used by both two-position shutters.
            string shutterStates = "<Element Class='MTBCtrlShutterState,MTBKernel' Name='Closed' DisplayName='Closed' Position='0'><Open>false</Open></Element><Element Class='MTBCtrlShutterState,MTBKernel' Name='Open' DisplayName='Open' Position='1'><Open>true</Open></Element>";
            // Shared by the halogen lamp, the aperture stop and the FluoArc lamp: 0..255 against
            // 0..100 %, so one device step is about 0.39 %.
            string percent = "<PositionScales><ADRange Min='0' Max='255' MaxDeviation='2' TypDeviation='1'/><ScaledRange Unit='%' Min='0' Max='100'/></PositionScales>";
            doc.LoadXml(Configuration.Replace("{0}", objectives).Replace("{1}", axes).Replace("{2}", shutterStates).Replace("{3}", percent));
        }

        [Fact]
        public void Can11StandIsAvailableAndMovesItsObjectiveChanger()
        {
            // Login hands back the root and a client id. The client id is passed to every set call
            // below.
            using (CanServerRun run = new CanServerRun(Write))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                IMTBChanger changer = (IMTBChanger)root.GetComponent("MTBObjectiveChanger");

                Assert.NotNull(changer);
                Assert.True((changer.GetDevice().Accessibility & MTBAccessibility.Available) != 0);
                // Expects the changer to start at its first position.
                Assert.Equal(1, changer.Position);
                // The check on the next line relies on the synchronous set having finished the
                // move before it returns.
                Assert.True(changer.SetPosition(clientID, (short)4, MTBCmdSetModes.Synchronous));
                Assert.Equal(4, changer.Position);
            }
        }

        [Fact]
        public void CirculatorReportsTheSetTemperature()
        {
            using (CanServerRun run = new CanServerRun(Write))
            {
                string clientID;
                IMTBIncubationTemperatureChannel channel = (IMTBIncubationTemperatureChannel)run.Login(out clientID).GetComponent("MTBIncubationTemperatureChannel");

                // The set is asynchronous, so only the target is checked here. 37.5 °C is 3750 on
                // the circulator's 0..10000 device range.
                Assert.True(channel.SetPosition(clientID, 37.5, "°C", MTBCmdSetModes.Async));
                Assert.Equal(37.5, channel.GetTargetPosition("°C"), 2);
                Assert.True(channel.SetOnOff(clientID, MTBOnOff.On, MTBCmdSetModes.Synchronous));
                Assert.Equal(MTBOnOff.On, channel.GetOnOff());
                // The actual temperature is expected to equal the target only after a synchronous
                // switch-on.
                Assert.Equal(37.5, channel.GetPosition("°C"), 2);
            }
        }

        [Fact]
        public void Can11FocusMovesWithinItsRange()
        {
            using (CanServerRun run = new CanServerRun(Write))
            {
                string clientID;
                IMTBFocus focus = (IMTBFocus)run.Login(out clientID).GetComponent("MTBFocus");

                // 100 µm is 4000 focus units at 40 per µm, well inside ±400000.
                Assert.True(focus.SetPosition(clientID, 100.0, "µm", MTBCmdSetModes.Synchronous));
                Assert.Equal(100.0, focus.GetPosition("µm"), 2);
                // 20000 µm lies beyond the 10000 µm end of the scaled range. The set is expected
                // to return false, not throw.
                Assert.False(focus.SetPosition(clientID, 20000.0, "µm", MTBCmdSetModes.Synchronous));
            }
        }

        [Fact]
        public void Can11LampsTakeTheirLevelWithinTheirRange()
        {
            using (CanServerRun run = new CanServerRun(Write))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                // 3200K and on/off are bits of one lamp register: setting one keeps the other
                IMTBLamp halogen = (IMTBLamp)root.GetComponent("MTBTLHalogenLamp");
                Assert.True(halogen.Set3200K(clientID, MTBOnOff.On, MTBCmdSetModes.Async));
                Assert.Equal(MTBOnOff.Off, halogen.GetOnOff());
                Assert.True(halogen.SetOnOff(clientID, MTBOnOff.On, MTBCmdSetModes.Async));
                Assert.Equal(MTBOnOff.On, halogen.Get3200K());
                // the lamp has no settle wait: a synchronous switch settles at once
                Assert.True(halogen.SetOnOff(clientID, MTBOnOff.Off, MTBCmdSetModes.Synchronous));
                // 37 % is about 94.35 device steps on the 0..255 scale. Assert.Equal with
                // precision 0 rounds both values to whole numbers before comparing, so a read-back
                // one step off (about 0.39 %) still passes. 150 % is outside 0..100. The id is the
                // assert message, which tells which lamp failed.
                foreach (string id in new string[] { "MTBTLHalogenLamp", "MTBFluorescenceLamp" })
                {
                    IMTBContinual lamp = (IMTBContinual)root.GetComponent(id);
                    Assert.True(lamp.SetPosition(clientID, 37.0, "%", MTBCmdSetModes.Synchronous), id);
                    Assert.Equal(37.0, lamp.GetPosition("%"), 0);
                    Assert.False(lamp.SetPosition(clientID, 150.0, "%", MTBCmdSetModes.Synchronous), id);
                }
            }
        }

        [Fact]
        public void Can11ShuttersOpenAndRefuseAThirdPosition()
        {
            using (CanServerRun run = new CanServerRun(Write))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                foreach (string id in new string[] { "MTBRLShutter", "MTBExtShutter" })
                {
                    IMTBShutter shutter = (IMTBShutter)root.GetComponent(id);
                    // The two states sit at element positions 0 and 1 but are client positions 1
                    // and 2. So 2 selects the Open element, and 3 has no element.
                    Assert.True(shutter.SetPosition(clientID, (short)2, MTBCmdSetModes.Synchronous), id);
                    Assert.Equal(2, shutter.Position);
                    Assert.False(shutter.SetPosition(clientID, (short)3, MTBCmdSetModes.Synchronous), id);
                }
            }
        }

        [Fact]
        public void Can11ServoMovesWithinItsRange()
        {
            using (CanServerRun run = new CanServerRun(Write))
            {
                string clientID;
                IMTBContinual stop = (IMTBContinual)run.Login(out clientID).GetComponent("MTBCondenserApertureStop");

                // 60 % is exactly 153 of the 0..255 device steps. -10 % lies below the scale
                // minimum of 0.
                Assert.True(stop.SetPosition(clientID, 60.0, "%", MTBCmdSetModes.Synchronous));
                Assert.Equal(60.0, stop.GetPosition("%"), 0);
                Assert.False(stop.SetPosition(clientID, -10.0, "%", MTBCmdSetModes.Synchronous));
            }
        }

        [Fact]
        public void HidUnitMovesItsGridChanger()
        {
            using (CanServerRun run = new CanServerRun(Write))
            {
                string clientID;
                IMTBChanger grid = (IMTBChanger)run.Login(out clientID).GetComponent("MTBGridChanger");

                // 4.12 is the ApplicationVersion written in the AuroxSD62 Simulation node.
                Assert.Equal(4.12f, grid.GetDevice().ApplicationVersion);
                // The grid has two elements, so 2 is its last client position.
                Assert.True(grid.SetPosition(clientID, (short)2, MTBCmdSetModes.Synchronous));
                Assert.Equal(2, grid.Position);
            }
        }

        /// <summary>
        /// The stand's changers and stops, the ApoTome's focus and phase and the Aurox
        /// unit's changers, each from its catalogue template as the editor adds it, move on their
        /// own: each takes two values in turn while the others keep theirs, and a value out of its
        /// range is refused.
        /// </summary>
        [Theory]
        [InlineData("AxioPlanVert", "MTBFieldStop", "MTBCondenserApertureStop")]
        [InlineData("Axiovert200", "MTBCondenserApertureStop")]
        public void TemplatePartsMoveOnTheirOwn(string stand, params string[] stops)
        {
            // No Write here: the configuration comes from three catalogue templates. The numbers
            // 11, 15 and 14 are the PortNo values the stand, focus and Aurox units use in
            // Configuration.
            using (CanServerRun run = new CanServerRun(CanServerRun.Template(stand, 11), CanServerRun.Template("Can11ApoTome", 15), CanServerRun.Template("AuroxSD62", 14)))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                string[] ids = { "MTBReflectorChanger", "MTBObjectiveChanger", "MTBOptovar", "MTBSideport", "MTBBaseport", "MTBRLRearport", "MTBCondenserContrastChanger", "MTBRLExtFilterWheel", "MTBLampChanger" };
                IMTBChanger[] changers = Array.ConvertAll(ids, id => (IMTBChanger)root.GetComponent(id));
                // Every changer is set to 2 first, so each one not yet moved has a known value in
                // the checks below.
                foreach (IMTBChanger changer in changers)
                    Assert.True(changer.SetPosition(clientID, (short)2, MTBCmdSetModes.Synchronous), changer.Name);
                for (int i = 0; i < changers.Length; i++)
                {
                    Assert.True(changers[i].SetPosition(clientID, (short)3, MTBCmdSetModes.Synchronous), ids[i]);
                    // After changer i is set to 3, those up to i must read 3 and the rest 2, so a
                    // set that moved any other changer fails here. For example, after i = 1,
                    // MTBReflectorChanger and MTBObjectiveChanger read 3 and MTBOptovar still
                    // reads 2.
                    for (int j = 0; j < changers.Length; j++)
                        Assert.True(changers[j].Position == (j <= i ? 3 : 2), ids[j] + " after " + ids[i]);
                }
                // changers[3] is MTBSideport. Position 4 is expected to be refused.
                Assert.False(changers[3].SetPosition(clientID, (short)4, MTBCmdSetModes.Synchronous));

                // xUnit gathers the trailing InlineData values into the params array: two stops
                // for AxioPlanVert, one for Axiovert200. The ApoTome focus and phase follow them,
                // giving four or three servos.
                string[] servos = new string[stops.Length + 2];
                stops.CopyTo(servos, 0);
                servos[stops.Length] = "MTBApoTomeFocus";
                servos[stops.Length + 1] = "MTBApoTomePhase";
                IMTBContinual[] continuals = Array.ConvertAll(servos, id => (IMTBContinual)root.GetComponent(id));
                foreach (IMTBContinual continual in continuals)
                    Assert.True(continual.SetPosition(clientID, 30.0, "%", MTBCmdSetModes.Synchronous), continual.Name);
                for (int i = 0; i < continuals.Length; i++)
                {
                    Assert.True(continuals[i].SetPosition(clientID, 80.0, "%", MTBCmdSetModes.Synchronous), servos[i]);
                    for (int j = 0; j < continuals.Length; j++)
                        Assert.True(Math.Round(continuals[j].GetPosition("%")) == (j <= i ? 80 : 30), servos[j] + " after " + servos[i] + ": " + continuals[j].GetPosition("%"));
                }
                // continuals[0] is the first stop of the row. 150 % is above the 100 % end.
                Assert.False(continuals[0].SetPosition(clientID, 150.0, "%", MTBCmdSetModes.Synchronous));

                // the Aurox unit's grid and filter changers: their last position, which 012 takes as
                // undefined, is none of the template's
                IMTBChanger grid = (IMTBChanger)root.GetComponent("MTBGridChanger");
                IMTBChanger filter = (IMTBChanger)root.GetComponent("MTBFilterChanger");
                // Grid and filter are set to different positions. Then only the grid is moved, so
                // the filter must keep its 3.
                Assert.True(grid.SetPosition(clientID, (short)2, MTBCmdSetModes.Synchronous));
                Assert.True(filter.SetPosition(clientID, (short)3, MTBCmdSetModes.Synchronous));
                Assert.Equal(2, grid.Position);
                Assert.Equal(3, filter.Position);
                Assert.True(grid.SetPosition(clientID, (short)1, MTBCmdSetModes.Synchronous));
                Assert.Equal(1, grid.Position);
                Assert.Equal(3, filter.Position);
                Assert.False(grid.SetPosition(clientID, (short)3, MTBCmdSetModes.Synchronous));
            }
        }

        [Fact]
        public void SerialStageControllerMovesItsAxis()
        {
            using (CanServerRun run = new CanServerRun(Write))
            {
                string clientID;
                IMTBContinual x = (IMTBContinual)run.Login(out clientID).GetComponent("MTBStageAxisX");

                // -1234.5 µm is -12345 device units at 10 per µm, inside ±1000000. Precision 1
                // compares to one decimal place.
                Assert.True(x.SetPosition(clientID, -1234.5, "µm", MTBCmdSetModes.Synchronous));
                Assert.Equal(-1234.5, x.GetPosition("µm"), 1);
            }
        }

        /// <summary>
        /// The AttoArc lamp, picked in the lamp slot of the FluoArc device template as added,
        /// at its first level, takes two intensities in turn; each reads back.
        /// </summary>
        [Fact]
        public void AttoArcLampTakesItsIntensityAndReadsBack()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("FluoArc", 16, "Can11.AttoArcLamp")))
            {
                string clientID;
                IMTBFluorescenceLamp lamp = (IMTBFluorescenceLamp)run.Login(out clientID).GetComponent("MTBFluorescenceLamp");

                // The lamp keeps the MTBFluorescenceLamp id, while its Name shows which lamp sits
                // behind it.
                Assert.Equal("AttoArc Lamp", lamp.Name);
                // Expects level 1 right after start.
                Assert.Equal(1, lamp.GetLevel());
                // Each intensity is set and read back before the next one, compared to a whole
                // percent as with the other lamps.
                foreach (double percent in new[] { 37.0, 80.0 })
                {
                    Assert.True(lamp.SetPosition(clientID, percent, "%", MTBCmdSetModes.Synchronous), percent.ToString());
                    Assert.Equal(percent, lamp.GetPosition("%"), 0);
                }
            }
        }
    }
}
