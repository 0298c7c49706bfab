/*
 * Starts the server in simulation once per test, with a configuration holding a single device,
 * logs a client in, commands components through the MTB interfaces and asserts what they report
 * back. The device comes either from a catalogue template through CanServerRun.Template or from
 * inline XML built by the constants and axis helpers below. Run puts that XML in place of the
 * Devices element's contents, and Component logs in and looks a component up by its MTBId. Stage
 * tests poll after a move until the reported position settles. The second Palm run also counts
 * commands seen by a CAN-server monitor. Each run sits in a using block, so it is disposed when
 * its test ends.
 */
using System;
using System.Xml;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// Each device family of 026-036 comes up in simulation from the server's start (the
    /// configuration holds only that device) and a client performs its main action and reads the
    /// result back.
    /// </summary>
    public class DeviceFamiliesTests
    {
        /// <summary>Starts the server with a configuration holding only the given device.</summary>
        static CanServerRun Run(string device)
        {
            // The edit replaces everything under Devices, so devices of the base file do not start
            // next to the given one; the string must be well-formed XML or setting InnerXml
            // throws.
            return new CanServerRun(doc => doc.SelectSingleNode("//MTBConfiguration/Devices").InnerXml = device);
        }

        /// <summary>
        /// Each call logs in anew and hands back that login's client ID, so a test calling it twice
        /// keeps the second ID and uses it for both components.
        /// </summary>
        static IMTBComponent Component(CanServerRun run, string mtbId, out string clientID)
        {
            // Looks the component up by its MTBId, the id the device XML gives it, not by its
            // Name.
            IMTBComponent component = run.Login(out clientID).GetComponent(mtbId);
            // A missing component fails here with the id in the message, before the caller's cast
            // would throw an unhelpful exception.
            Assert.True(component != null, mtbId + " is not served");
            return component;
        }

        /// <summary>
        /// The Linkam from its template as added: the stage temperature is set, the vacuum
        /// limit (mbar, rescaled to the controller's limits) set to two values and read back, one past
        /// the limits refused.
        /// </summary>
        [Fact]
        public void LinkamTemperatureAndVacuumAreSet()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlDeviceLinkam", 1)))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                // The casts hold only if the template serves these ids with continual components;
                // an absent id would leave null and the later call would throw.
                IMTBContinual temperature = (IMTBContinual)root.GetComponent("MTBSampleTempering");
                IMTBContinual vacuum = (IMTBContinual)root.GetComponent("MTBSampleVacuum");

                // A synchronous set returns once the command has been carried out, which is why
                // the target can be read straight back on the next line.
                temperature.SetPosition(clientID, 37.5, "°C", MTBCmdSetModes.Synchronous);
                // The precision of 1 rounds both values to one decimal place before comparing, so
                // a reading of 37.46 still equals 37.5.
                Assert.Equal(37.5, temperature.GetTargetPosition("°C"), 1);
                // Both values are inside the accepted range and differ, so the second read-back
                // proves the first set did not simply stick.
                foreach (double limit in new[] { 200.0, 500.0 })
                {
                    // The vacuum limit is given in mBar, and the target is read back in the same
                    // unit.
                    Assert.True(vacuum.SetPosition(clientID, limit, "mBar", MTBCmdSetModes.Synchronous));
                    Assert.Equal(limit, vacuum.GetTargetPosition("mBar"), 1);
                }
                // 1200 mBar lies past the accepted limits, so the set reports false instead of
                // clamping.
                Assert.False(vacuum.SetPosition(clientID, 1200, "mBar", MTBCmdSetModes.Synchronous));
            }
        }

        /// <summary>
        /// One CAN device on a USB port with two components told apart by CANId 1 and 2. The focus
        /// maps a 0..10000 µm scaled range onto its AD range. The beamsplitter has three changer
        /// elements with Position attributes 0 to 2.
        /// </summary>
        const string Lyra =
            "<Device Class='MTBCtrlDeviceLyra,MTBKernel' Name='Lyra' DisplayName='Lyra' External='false' CanNode='33' PortType='USB' PortNo='2' PortBaudAddr='0' RTSCTS='false'>" +
            "<SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29Device</SimulationClass>" +
            "<Simulation><ApplicationName>Lyra</ApplicationName><ApplicationVersion>1.00</ApplicationVersion></Simulation><Components>" +
            "<Component Class='MTBCtrlFocusLyra,MTBKernel' Name='LyraFocus' DisplayName='Focus' MTBId='MTBFocus' CANId='1'><Motorization>2</Motorization>" +
            "<PositionScales><ADRange Min='0' Max='100000' MaxDeviation='2' TypDeviation='1'/><ScaledRange Unit='µm' Min='0' Max='10000'/></PositionScales>" +
            "<SpeedScales><ADRange Min='-1000' Max='1000'/><ScaledRange Unit='µm/s' Min='-1000' Max='1000'/></SpeedScales>" +
            "<SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29Axis</SimulationClass></Component>" +
            "<Component Class='MTBCtrlBeamsplitterChangerLyra,MTBKernel' Name='LyraBeamsplitter' DisplayName='Beamsplitter' MTBId='MTBBeamSplitterChanger' CANId='2'><Motorization>1</Motorization>" +
            "<NumberOfPositions>3</NumberOfPositions><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29MultipleClientChanger</SimulationClass><ChangerElements>" +
            "<Element Class='MTBCtrlChangerElement,MTBKernel' Name='BS.1' DisplayName='BS 1' Position='0'/>" +
            "<Element Class='MTBCtrlChangerElement,MTBKernel' Name='BS.2' DisplayName='BS 2' Position='1'/>" +
            "<Element Class='MTBCtrlChangerElement,MTBKernel' Name='BS.3' DisplayName='BS 3' Position='2'/>" +
            "</ChangerElements></Component></Components></Device>";

        [Fact]
        public void LyraFocusMovesAndBeamsplitterChanges()
        {
            // Run swaps in just this device, so MTBFocus and MTBBeamSplitterChanger are served
            // only by it.
            using (CanServerRun run = Run(Lyra))
            {
                string clientID;
                // The two lookups log in twice, and the clientID from the second login is the one
                // both commands below carry.
                IMTBContinual focus = (IMTBContinual)Component(run, "MTBFocus", out clientID);
                IMTBChanger beamsplitter = (IMTBChanger)Component(run, "MTBBeamSplitterChanger", out clientID);

                // 1234.5 µm lies inside the focus's 0..10000 µm scaled range.
                Assert.True(focus.SetPosition(clientID, 1234.5, "µm", MTBCmdSetModes.Synchronous));
                // Position 3 is accepted with three elements whose Position attributes run 0 to 2,
                // so the API numbers changer positions from 1.
                Assert.True(beamsplitter.SetPosition(clientID, (short)3, MTBCmdSetModes.Synchronous));

                // GetPosition gives the reported actual position, not the target, compared to one
                // decimal.
                Assert.Equal(1234.5, focus.GetPosition("µm"), 1);
                Assert.Equal(3, beamsplitter.Position);
            }
        }

        /// <summary>
        /// The PeCon incubation from its template as added: each channel's and sensor's set
        /// value and each fan's speed set to two values and read back, one past the scale refused; the
        /// channels and the humidity sensor switched on and off; the temperature switch moved.
        /// </summary>
        [Fact]
        public void PeConUnitsAreSetAndReadBack()
        {
            // The device comes from the catalogue template MTBCtrlDevicePeCon rather than inline
            // XML.
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlDevicePeCon", 3)))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                // Nine units are each set, read back and pushed past their scale. Only those that
                // are incubation channels are also switched.
                foreach (string id in new[] { "MTBIncubationTemperatureChannel1", "MTBIncubationCO2Channel", "MTBIncubationO2Channel", "MTBIncubationAirHeaterChannel",
                    "MTBIncubationCirculatorChannel", "MTBIncubationHumiditySensor", "MTBIncubationCalibrationSensor", "MTBIncubationCO2Fan", "MTBIncubationAirHeaterFan" })
                {
                    IMTBContinual unit = (IMTBContinual)root.GetComponent(id);
                    // Only the first temperature channel works in °C. Every other unit listed is
                    // set and read in percent.
                    string scale = id == "MTBIncubationTemperatureChannel1" ? "°C" : "%";
                    // 20 and 60 lie inside both the °C and the percent scales used here, and
                    // differ, so each read-back checks a real change.
                    foreach (double value in new[] { 20.0, 60.0 })
                    {
                        Assert.True(unit.SetPosition(clientID, value, scale, MTBCmdSetModes.Synchronous), id);
                        Assert.Equal(value, unit.GetPosition(scale), 1);
                    }
                    // 120 lies past each unit's scale in either unit, so every set must be
                    // refused.
                    Assert.False(unit.SetPosition(clientID, 120, scale, MTBCmdSetModes.Synchronous), id);
                    // The as cast leaves null for sensors and fans that are not incubation
                    // channels.
                    IMTBIncubationChannel channel = unit as IMTBIncubationChannel;
                    // For a null channel the loop runs over an empty array, so SetOnOff is called
                    // only on real channels.
                    foreach (MTBOnOff onOff in channel == null ? new MTBOnOff[0] : new[] { MTBOnOff.On, MTBOnOff.Off })
                    {
                        // On comes before Off, so each unit is left switched off when the loop
                        // moves to the next.
                        Assert.True(channel.SetOnOff(clientID, onOff, MTBCmdSetModes.Synchronous), id);
                        Assert.Equal(onOff, channel.GetOnOff());
                    }
                }
                // The switch is a changer, so it takes 1-based short positions rather than scaled
                // values.
                IMTBChanger temperatureSwitch = (IMTBChanger)root.GetComponent("MTBIncubationTemperatureSwitch");
                // Moving to 2 first and then back to 1 makes both read-backs show a change of
                // position.
                foreach (short position in new short[] { 2, 1 })
                {
                    Assert.True(temperatureSwitch.SetPosition(clientID, position, MTBCmdSetModes.Synchronous));
                    Assert.Equal(position, temperatureSwitch.Position);
                }
                // Position 3 is refused, so the switch has two positions.
                Assert.False(temperatureSwitch.SetPosition(clientID, (short)3, MTBCmdSetModes.Synchronous));
            }
        }

        /// <summary>
        /// One LED array component in transmitted light, simulated by its own class. Its scale maps
        /// 0..100 % onto AD steps 0..1000.
        /// </summary>
        const string LEDArray =
            "<Device Class='MTBCtrlDeviceLEDArray,MTBKernel' Name='LEDArray' DisplayName='LED Array' External='false' CanNode='41' PortType='USB' PortNo='4' PortBaudAddr='0' RTSCTS='false'>" +
            "<SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimLEDArray</SimulationClass>" +
            "<Simulation><ApplicationName>App_LED_Control</ApplicationName><ApplicationVersion>1.00</ApplicationVersion></Simulation><Components>" +
            "<Component Class='MTBCtrlLEDArray,MTBKernel' Name='LEDArray1' DisplayName='LED Array' MTBId='MTBLEDArray' CANId='1'><Motorization>2</Motorization>" +
            "<LightPathLocation>Transmitted</LightPathLocation>" +
            "<PositionScales><ADRange Min='0' Max='1000' MaxDeviation='2' TypDeviation='1'/><ScaledRange Unit='%' Min='0' Max='100'/></PositionScales>" +
            "<SpeedScales><ADRange Min='-1000' Max='1000'/><ScaledRange Unit='%/s' Min='-100' Max='100'/></SpeedScales>" +
            "</Component></Components></Device>";

        [Fact]
        public void LEDArrayBrightnessIsSet()
        {
            using (CanServerRun run = Run(LEDArray))
            {
                string clientID;
                // The cast to IMTBLamp holds for this component; intensity is set like any scaled
                // position.
                IMTBLamp array = (IMTBLamp)Component(run, "MTBLEDArray", out clientID);

                // 40 % lies within the 0..100 % scaled range.
                Assert.True(array.SetPosition(clientID, 40, "%", MTBCmdSetModes.Synchronous));

                Assert.Equal(40, array.GetPosition("%"), 1);
            }
        }

        /// <summary>
        /// Builds a Tango axis component for X or Y with its own CANId. Its MTBId becomes
        /// MTBStageAxisX or MTBStageAxisY, and the scaled µm range is fixed at -50000..50000.
        /// </summary>
        static string TangoAxis(string axis, int canId)
        {
            // For example, TangoAxis("Y", 2) gives Name 'TangoAxisY', MTBId 'MTBStageAxisY' and
            // CANId '2'.
            return "<Component Class='MTBCtrlStageAxisTango,MTBKernel' Name='TangoAxis" + axis + "' DisplayName='Axis " + axis + "' MTBId='MTBStageAxis" + axis + "' CANId='" + canId + "'><Motorization>2</Motorization>" +
                "<PositionScales><ADRange Min='-500000' Max='500000' MaxDeviation='2' TypDeviation='1'/><ScaledRange Unit='µm' Min='-50000' Max='50000'/></PositionScales>" +
                "<SpeedScales><ADRange Min='-1000' Max='1000'/><ScaledRange Unit='µm/s' Min='-1000' Max='1000'/></SpeedScales>" +
                "<PositionAccelerationScales><ADRange Min='1' Max='100'/><ScaledRange Unit='%' Min='1' Max='100'/></PositionAccelerationScales>" +
                "<SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29Axis</SimulationClass></Component>";
        }

        /// <summary>
        /// The two axes get CANIds 1 and 2. The stage component that follows has no CANId and no
        /// scales of its own, and the test drives it through MTBStage.
        /// </summary>
        static readonly string Tango =
            "<Device Class='MTBCtrlDeviceTango,MTBKernel' Name='Tango' DisplayName='Tango Stage' External='false' CanNode='42' PortType='USB' PortNo='5' PortBaudAddr='0' RTSCTS='false'>" +
            "<SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29Device</SimulationClass>" +
            "<Simulation><ApplicationName>Tango</ApplicationName><ApplicationVersion>1.00</ApplicationVersion></Simulation><Components>" +
            TangoAxis("X", 1) + TangoAxis("Y", 2) +
            "<Component Class='MTBCtrlStageTango,MTBKernel' Name='TangoStage' DisplayName='Stage' MTBId='MTBStage'/></Components></Device>";

        [Fact]
        public void TangoStageMovesToXY()
        {
            // The Tango stage goes through the same move-and-poll check as any stage given as
            // device XML.
            StageMovesToXY(Tango);
        }

        /// <summary>Moves the stage of the device and polls until it reports the new position.</summary>
        static void StageMovesToXY(string device)
        {
            using (CanServerRun run = Run(device))
            {
                string clientID;
                // The stage is looked up by MTBStage, so the device XML must give its stage
                // component that id.
                IMTBStage stage = (IMTBStage)Component(run, "MTBStage", out clientID);

                // Sets X and Y in one call; both targets lie inside every scaled range used with
                // this helper.
                Assert.True(stage.SetPosition(clientID, 1000.0, -2000.0, "µm", MTBCmdSetModes.Synchronous));

                // Both start at 0, which differs from the target X, so the loop reads at least
                // once.
                double x = 0, y = 0;
                // The sleep sits in the loop's step and runs after each read. The loop stops once
                // X reads 1000 or after 50 reads, about five seconds. Y is not waited on, only
                // asserted below.
                for (int i = 0; i < 50 && x != 1000.0; i++, System.Threading.Thread.Sleep(100))
                    stage.GetPosition(out x, out y, "µm");
                // If X never arrived within the 50 reads, this assert reports the last position
                // read.
                Assert.Equal(1000.0, x, 1);
                Assert.Equal(-2000.0, y, 1);
            }
        }

        /// <summary>
        /// The X-Cite from its template as added: the lamp's intensity (the iris opening)
        /// set to two values and read back, one past the scale refused; every changer it brings moves.
        /// </summary>
        [Fact]
        public void XCitePartsAct()
        {
            // The X-Cite template brings a lamp plus changers, all checked below against one
            // device.
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlDeviceXCiteExacte", 6)))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                // The lamp is served under MTBRLHalogenLamp, though the test says its intensity is
                // the iris opening.
                IMTBLamp lamp = (IMTBLamp)root.GetComponent("MTBRLHalogenLamp");
                // 40 % and 70 % lie within the percent scale, and the second set proves the first
                // did not stick.
                foreach (double value in new[] { 40.0, 70.0 })
                {
                    Assert.True(lamp.SetPosition(clientID, value, "%", MTBCmdSetModes.Synchronous));
                    Assert.Equal(value, lamp.GetPosition("%"), 1);
                }
                // 120 % is past the scale, so the set must report false.
                Assert.False(lamp.SetPosition(clientID, 120, "%", MTBCmdSetModes.Synchronous));

                // Index 0 is the only device, since the configuration holds just the X-Cite.
                IMTBDevice device = root.GetDevice(0);
                // Walks every component of the device by index; those that are not changers get an
                // empty array of positions and are skipped.
                for (int i = 0; i < device.GetComponentCount(); i++)
                {
                    IMTBChanger changer = device.GetComponent(i) as IMTBChanger;
                    foreach (short position in changer == null ? new short[0] : new short[] { 2, 1 })
                    {
                        // a synchronous X-Cite move answers False once it has switched (030)
                        changer.SetPosition(clientID, position, MTBCmdSetModes.Synchronous);
                        // Only the reported position is asserted, not the return value of the set.
                        Assert.Equal(position, changer.Position);
                    }
                }
            }
        }

        /// <summary>
        /// An RS232 piezo focus at 115200 baud with no CAN node. Its scaled range is only 0..100
        /// µm, with separate speed and position-speed scales.
        /// </summary>
        const string C413 =
            "<Device Class='MTBCtrlDeviceC413,MTBKernel' Name='C413' DisplayName='Piezo Focus' External='false' CanNode='0' PortType='RS232' PortNo='7' PortBaudAddr='115200' RTSCTS='false'>" +
            "<SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimC413</SimulationClass><Components>" +
            "<Component Class='MTBCtrlFocusC413,MTBKernel' Name='PiezoFocus' DisplayName='Piezo Focus' MTBId='MTBFocus' CANId='1'><Motorization>2</Motorization>" +
            "<PositionScales><ADRange Min='0' Max='100000' MaxDeviation='10' TypDeviation='5'/><ScaledRange Unit='µm' Min='0' Max='100'/></PositionScales>" +
            "<SpeedScales><ADRange Min='-10000' Max='10000'/><ScaledRange Unit='µm/s' Min='-10' Max='10'/></SpeedScales>" +
            "<PositionSpeedScales><ADRange Min='0' Max='10000'/><ScaledRange Unit='µm/s' Min='0' Max='10'/></PositionSpeedScales>" +
            "</Component></Components></Device>";

        [Fact]
        public void C413PiezoFocusMoves()
        {
            using (CanServerRun run = Run(C413))
            {
                string clientID;
                IMTBContinual focus = (IMTBContinual)Component(run, "MTBFocus", out clientID);

                // 42.5 µm lies inside the 0..100 µm scaled range.
                Assert.True(focus.SetPosition(clientID, 42.5, "µm", MTBCmdSetModes.Synchronous));

                Assert.Equal(42.5, focus.GetPosition("µm"), 1);
            }
        }

        /// <summary>
        /// An RS232 device with a filter module that has no CANId and a shutter with two states.
        /// The Closed and Open elements carry Position attributes 0 and 1.
        /// </summary>
        const string Mac =
            "<Device Class='MTBCtrlDeviceMac,MTBKernel' Name='MAC' DisplayName='MAC5000' External='false' CanNode='17' PortType='RS232' PortNo='8' PortBaudAddr='9600' RTSCTS='false'>" +
            "<SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimDeviceMac</SimulationClass><Components>" +
            "<Component Class='MTBCtrlFilterModuleMac,MTBKernel' Name='MacFilterModule' DisplayName='Filter Module' MTBId='MTBFilterModule'><Motorization>1</Motorization></Component>" +
            "<Component Class='MTBCtrlShutterMac,MTBKernel' Name='MacShutter' DisplayName='Shutter' MTBId='MTBRLShutter' CANId='1'><Motorization>1</Motorization><NumberOfPositions>2</NumberOfPositions><ChangerElements>" +
            "<Element Class='MTBCtrlShutterState,MTBKernel' Name='Shutter.Closed' DisplayName='Closed' Position='0'><Open>false</Open></Element>" +
            "<Element Class='MTBCtrlShutterState,MTBKernel' Name='Shutter.Open' DisplayName='Open' Position='1'><Open>true</Open></Element>" +
            "</ChangerElements></Component></Components></Device>";

        [Fact]
        public void MacShutterOpensAndCloses()
        {
            using (CanServerRun run = Run(Mac))
            {
                string clientID;
                // The shutter is served under MTBRLShutter and cast to IMTBShutter, which takes
                // changer positions.
                IMTBShutter shutter = (IMTBShutter)Component(run, "MTBRLShutter", out clientID);

                // Positions 2 and 1 are the two states of the list, each asserted in turn, and the
                // shutter ends where it started.
                Assert.True(shutter.SetPosition(clientID, (short)2, MTBCmdSetModes.Synchronous));
                Assert.Equal(2, shutter.Position);
                Assert.True(shutter.SetPosition(clientID, (short)1, MTBCmdSetModes.Synchronous));
                Assert.Equal(1, shutter.Position);
            }
        }

        /// <summary>An axis of a serial stage: X or Y of the device's axis class.</summary>
        static string SerialAxis(string device, string axis, int scaledMax)
        {
            // Builds an axis element named XAxis or YAxis, not Component, with class
            // MTBCtrlStageAxis plus the device name. SerialAxis("Palm", "X", 50000) gives Name
            // 'PalmAxisX' and MTBId 'MTBStageAxisX', with a scaled range of -50000..50000 µm.
            return "<" + axis + "Axis Class='MTBCtrlStageAxis" + device + ",MTBKernel' Name='" + device + "Axis" + axis + "' DisplayName='Axis " + axis + "' MTBId='MTBStageAxis" + axis + "'><Motorization>2</Motorization>" +
                "<PositionScales><ADRange Min='-500000' Max='500000' MaxDeviation='2' TypDeviation='1'/><ScaledRange Unit='µm' Min='-" + scaledMax + "' Max='" + scaledMax + "'/></PositionScales>" +
                "<SpeedScales><ADRange Min='-1000' Max='1000'/><ScaledRange Unit='µm/s' Min='-1000' Max='1000'/></SpeedScales></" + axis + "Axis>";
        }

        /// <summary>
        /// The axes sit inside the stage component rather than beside it. The Simulation element
        /// gives the simulator a Travel value.
        /// </summary>
        static readonly string Palm =
            "<Device Class='MTBCtrlDevicePalm,MTBKernel' Name='Palm' DisplayName='Palm Stage' External='false' CanNode='0' PortType='RS232' PortNo='9' PortBaudAddr='9600' RTSCTS='false'>" +
            "<SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimPalm</SimulationClass><Simulation><Travel>400000</Travel></Simulation><Components>" +
            "<Component Class='MTBCtrlStagePalm,MTBKernel' Name='PalmStage' DisplayName='Stage' MTBId='MTBStage'><Motorization>2</Motorization>" +
            SerialAxis("Palm", "X", 50000) + SerialAxis("Palm", "Y", 50000) + "</Component></Components></Device>";

        [Fact]
        public void PalmStageMovesToXY()
        {
            // First the plain move check. The two runs below each start a fresh server from the
            // same XML, with the second one edited.
            StageMovesToXY(Palm);
            // X driven onto its lower limit switch (at -40000 µm) and 10000 µm back is off it again
            using (CanServerRun run = Run(Palm))
            {
                string clientID;
                // X is looked up as its own component through its MTBId, even though it is nested
                // in the stage.
                IMTBContinual x = (IMTBContinual)Component(run, "MTBStageAxisX", out clientID);
                // The return value is not asserted: the existing comment puts the lower limit
                // switch at -40000 µm, short of this -45000 target.
                x.SetPosition(clientID, -45000.0, "µm", MTBCmdSetModes.Synchronous);
                // Polls for up to 50 times 100 ms until the axis reports any hardware limit.
                for (int i = 0; i < 50 && x.IsOnHWLimit == MTBLimits.None; i++)
                    System.Threading.Thread.Sleep(100);
                // Only the lower switch may be reported, which matches a move toward negative
                // positions.
                Assert.Equal(MTBLimits.Lower, x.IsOnHWLimit);
                // -30000 µm is inside the switch position, so the move succeeds and the limit
                // clears.
                Assert.True(x.SetPosition(clientID, -30000.0, "µm", MTBCmdSetModes.Synchronous));
                Assert.Equal(MTBLimits.None, x.IsOnHWLimit);
            }
            // Moveable axes of stage type 1, where 50 and 60 µm/s are one velocity range and 500 another:
            // X's speed changed within its range stops Y for the shared range, and Y is sent its speed again
            using (CanServerRun run = Run(Palm.Replace("MTBId='MTBStage'>", "MTBId='MTBStage'><TypeCode>1</TypeCode>").Replace("2</Motorization><Pos", "7</Motorization><Pos")))
            {
                // The first Replace adds TypeCode 1 to the stage. The second matches only a
                // Motorization directly followed by PositionScales, so the axes get 7 and the
                // stage keeps 2.
                string clientID, instanceID;
                IMTBRoot root = run.Login(out clientID);
                // IMTBMove starts a move at a given speed instead of toward a target position.
                IMTBMove x = (IMTBMove)root.GetComponent("MTBStageAxisX"), y = (IMTBMove)root.GetComponent("MTBStageAxisY");
                // The sink counts monitor messages with a given text; its ClientID is set to this
                // login's.
                CanMonitorSink sink = new CanMonitorSink();
                sink.ClientID = clientID;
                IMTBConfiguration configuration = run.Connection.GetConfiguration(clientID);
                // The handler is attached before the monitor is requested and before any move, so
                // the sink can see the first command sent to Y.
                configuration.MonitorMessageEvent += new MTBMonitorMessageEventHandler(sink.OnMonitorMessage);
                // The monitor must exist, or no CAN traffic would reach the sink and the count
                // below could never reach 2.
                Assert.NotNull(configuration.GetCanServerMonitor(clientID, out instanceID));
                // The && stops at the first failed move, so later moves are sent only after the
                // earlier ones succeed. 50 and 60 µm/s share a speed range for X, and Y's 500 µm/s
                // uses another.
                Assert.True(x.Move(clientID, 50, "µm/s") && y.Move(clientID, 500, "µm/s") && x.Move(clientID, 60, "µm/s"));
                // Waits up to 30 times 100 ms for Y's command text to be seen twice.
                for (int i = 0; i < 30 && sink.Count("0G#Y+,500") < 2; i++)
                    System.Threading.Thread.Sleep(100);
                // Exactly two: once for Y's own move, once when it is sent again after X's change.
                // A third send would fail the test too.
                Assert.Equal(2, sink.Count("0G#Y+,500"));
            }
        }

        /// <summary>
        /// Axes scaled to ±500000 µm. The simulator starts with X at 12.5 and Y at -3.25.
        /// </summary>
        static readonly string SCD5 =
            "<Device Class='MTBCtrlDeviceSCD5,MTBKernel' Name='SCD5' DisplayName='SCD5 Display' External='false' CanNode='0' PortType='RS232' PortNo='10' PortBaudAddr='9600' RTSCTS='false'>" +
            "<SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimSCD5</SimulationClass><Simulation><X>12.5</X><Y>-3.25</Y></Simulation><Components>" +
            "<Component Class='MTBCtrlStageSCD5,MTBKernel' Name='SCD5Stage' DisplayName='Stage' MTBId='MTBStage'><Motorization>2</Motorization>" +
            SerialAxis("SCD5", "X", 500000) + SerialAxis("SCD5", "Y", 500000) + "</Component></Components></Device>";

        [Fact]
        public void SCD5DisplayShowsPositionAndSetsZero()
        {
            using (CanServerRun run = Run(SCD5))
            {
                string clientID;
                // X is cast to IMTBAxis, which offers Calibrate as well as reading positions.
                IMTBAxis x = (IMTBAxis)Component(run, "MTBStageAxisX", out clientID);

                // The simulator's X of 12.5 comes back as 12500 µm, a factor of 1000.
                Assert.Equal(12500.0, x.GetPosition("µm"), 1);
                // Calibrating with eValue makes the current position the new zero, as the next
                // assert checks.
                Assert.True(x.Calibrate(clientID, MTBCalibrationModes.eValue, MTBCmdSetModes.Synchronous));

                Assert.Equal(0.0, x.GetPosition("µm"), 1);
            }
        }

        /// <summary>
        /// An RS232 AOTF controller. The LaserLineTemplate gives the component each entry of
        /// LaserLines is built from, and here there is one line at 488.
        /// </summary>
        const string MDS =
            "<Device Class='MTBCtrlDeviceMDS,MTBKernel' Name='MDS' DisplayName='MDS AOTF Controller' External='false' CanNode='0' PortType='RS232' PortNo='15' PortBaudAddr='19200' RTSCTS='false'>" +
            "<SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimMDS</SimulationClass><Simulation><ApplicationVersion>2.31</ApplicationVersion></Simulation><Components>" +
            "<Component Class='MTBCtrlMDSController,MTBKernel' Name='MDSController' DisplayName='MDS Controller' MTBId='MTBMDSController'/>" +
            "<Component Class='MTBCtrlMultiChannelAOTF,MTBKernel' Name='AOTF' DisplayName='AOTF' MTBId='MTBMultiChannelAOTF'><Functions>None</Functions>" +
            "<LaserLineTemplate><Component Class='MTBCtrlLaserLineMDS,MTBKernel' Name='LaserLine' DisplayName='Laser Line' MTBId='MTBLaserLine'><Motorization>2</Motorization>" +
            "<RLPredec>MTBMultiChannelAOTF</RLPredec><PositionScales><ADRange Min='0' Max='100' MaxDeviation='0' TypDeviation='0'/><ScaledRange Unit='%' Min='0' Max='100'/></PositionScales></Component></LaserLineTemplate>" +
            "<LaserLines><LaserLine Wavelength='488' AOTFFrequency='110.5' MaxPower='1'/></LaserLines>" +
            "<FilterChannels><FilterChannel Class='MTBCtrlAOTFChannelMDS,MTBKernel' Name='Channel1' DisplayName='Channel 1' MTBId='MTBAOTFChannel1'><MDSChannelId>1</MDSChannelId>" +
            "<AOTFFrequencyMin>80</AOTFFrequencyMin><AOTFFrequencyMax>160</AOTFFrequencyMax></FilterChannel></FilterChannels></Component></Components></Device>";

        [Fact]
        public void MDSLaserLineSwitchesOnAndSetsPower()
        {
            using (CanServerRun run = Run(MDS))
            {
                string clientID;
                // The single entry of LaserLines is served as MTBLaserLine1, the template's MTBId
                // with its number added.
                IMTBLaserLine line = (IMTBLaserLine)Component(run, "MTBLaserLine1", out clientID);

                // The line is switched on before its power is set; both calls are synchronous and
                // must report success.
                Assert.True(line.SetOnOff(clientID, MTBOnOff.On, MTBCmdSetModes.Synchronous));
                Assert.True(line.SetPosition(clientID, 50, "%", MTBCmdSetModes.Synchronous));

                Assert.Equal(MTBOnOff.On, line.GetOnOff());
                // Power is read back in percent on the line's 0..100 scale.
                Assert.Equal(50, line.GetPosition("%"), 1);
            }
        }

        static string MCU28Axis(string axis)
        {
            // Builds an MCU 28 axis element, X or Y, with a StepSize of 0.1 and a scaled range of
            // -100000..100000 µm; the class is the same for both axes.
            return "<" + axis + "Axis Class='MTBCtrlAxisMCU28,MTBKernel' Name='MCU28Axis" + axis + "' DisplayName='Axis " + axis + "' MTBId='MTBStageAxis" + axis + "'><Motorization>2</Motorization><StepSize>0.1</StepSize>" +
                "<PositionScales><ADRange Min='-1000000' Max='1000000' MaxDeviation='2' TypDeviation='1'/><ScaledRange Unit='µm' Min='-100000' Max='100000'/></PositionScales>" +
                "<SpeedScales><ADRange Min='-1000' Max='1000'/><ScaledRange Unit='µm/s' Min='-1000' Max='1000'/></SpeedScales></" + axis + "Axis>";
        }

        /// <summary>
        /// A CAN device whose stage holds both axes and names its own stage simulation class.
        /// </summary>
        static readonly string MCU28 =
            "<Device Class='MTBCtrlDeviceMCU28,MTBKernel' Name='MCU28' DisplayName='MCU 28' External='false' CanNode='8' PortType='USB' PortNo='16' PortBaudAddr='0' RTSCTS='false'>" +
            "<SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan11Device</SimulationClass><Simulation><ApplicationName>MC</ApplicationName><ApplicationVersion>1.20</ApplicationVersion></Simulation><Components>" +
            "<Component Class='MTBCtrlStageMCU28,MTBKernel' Name='MCU28Stage' DisplayName='Stage' MTBId='MTBStage'><Motorization>2</Motorization>" +
            MCU28Axis("X") + MCU28Axis("Y") + "<SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan11Stage</SimulationClass></Component></Components></Device>";

        [Fact]
        public void MCU28StageMovesToXY()
        {
            using (CanServerRun run = Run(MCU28))
            {
                string clientID;
                // The stage is looked up by MTBStage; monitoring is then started with the same
                // client ID.
                IMTBStage stage = (IMTBStage)Component(run, "MTBStage", out clientID);
                // the axes see a move end (and their position) by polling their status
                stage.StartMonitoring(clientID);

                // The same targets as the plain stage check, well inside ±100000 µm.
                Assert.True(stage.SetPosition(clientID, 1000.0, -2000.0, "µm", MTBCmdSetModes.Synchronous));

                double x = 0, y = 0;
                // Unlike the shared helper, this waits for both X and Y, at most 50 reads 100 ms
                // apart.
                for (int i = 0; i < 50 && (x != 1000.0 || y != -2000.0); i++, System.Threading.Thread.Sleep(100))
                    stage.GetPosition(out x, out y, "µm");
                // Both axes are asserted after the loop, so a timeout still fails with the last
                // position read.
                Assert.Equal(1000.0, x, 1);
                Assert.Equal(-2000.0, y, 1);

                // a synchronous move given 1 ms reports that the stage has not arrived yet
                Assert.False(stage.SetPosition(-1000.0, 2000.0, "µm", MTBCmdSetModes.Synchronous, 1));

                // a configuration change compares the axes with the running ones
                run.Connection.GetConfiguration(clientID).ConfigChanged();
            }
        }
    }
}
