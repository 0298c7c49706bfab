/*
 * Starts the MTB server in simulation with stand configurations and checks, from a logged-in
 * client, that changers, continual parts, lamps, descriptors, slide scanners, parfocal values and
 * immersion handling take commands and read back. A configuration comes either from markup that
 * the Device, Changer, Continual and Axis helpers build and Run writes into the Devices element,
 * or from catalogue templates passed to CanServerRun. Each test disposes its server run before the
 * next one starts. The xUnit collection attribute keeps these tests from running in parallel with
 * other tests of the same named collection.
 */
using System;
using System.Xml;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// A stand of the Can29Stands family (014, on 023) in simulation mode comes up with the
    /// server, and a client moves its objective changer and its focus. The other stands
    /// (008, 013, 016, 024, 037) likewise.
    /// </summary>
    [Collection("MTB server")]
    public class Can29StandsTests
    {
        /// <summary>
        /// One stand device in simulation with two components, both on CANId 1: a three-position
        /// objective changer whose elements are named Pos.1 to Pos.3 with zero-based Position
        /// attributes 0 to 2, and a focus whose ScaledRange is 0 to 10000 µm.
        /// </summary>
        private const string Stand =
            "<Device Class='MTBCtrlDeviceAxioImagerZ2,MTBKernel' Name='AxioImagerZ2' DisplayName='Stand' External='false' CanNode='8' PortType='USB' PortNo='11' PortBaudAddr='0' RTSCTS='false'>" +
            "<SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29Device</SimulationClass>" +
            "<Simulation><ApplicationName>IM2</ApplicationName><ApplicationVersion>4.10</ApplicationVersion></Simulation><Components>" +
            "<Component Class='MTBCtrlObjectiveChangerAxioImagerZ2,MTBKernel' Name='Nosepiece' DisplayName='Nosepiece' MTBId='MTBObjectiveChanger' CANId='1'>" +
            "<Motorization>1</Motorization><NumberOfPositions>3</NumberOfPositions><HasOilStop>false</HasOilStop>" +
            "<SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29StandsChanger</SimulationClass><ChangerElements>" +
            "<Element Class='MTBCtrlChangerElement,MTBKernel' Name='Pos.1' DisplayName='1' Position='0'/><Element Class='MTBCtrlChangerElement,MTBKernel' Name='Pos.2' DisplayName='2' Position='1'/>" +
            "<Element Class='MTBCtrlChangerElement,MTBKernel' Name='Pos.3' DisplayName='3' Position='2'/></ChangerElements></Component>" +
            "<Component Class='MTBCtrlFocusAxioImagerZ2,MTBKernel' Name='Focus' DisplayName='Focus' MTBId='MTBFocus' CANId='1'><Motorization>2</Motorization>" +
            "<PositionScales><ADRange Min='0' Max='100000' MaxDeviation='2' TypDeviation='1'/><ScaledRange Unit='µm' Min='0' Max='10000'/></PositionScales>" +
            "<SpeedScales><ADRange Min='-1000' Max='1000'/><ScaledRange Unit='µm/s' Min='-1000' Max='1000'/></SpeedScales>" +
            "<SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29StandsAxis</SimulationClass></Component></Components></Device>";

        [Fact]
        public void StandComesUpAndMovesObjectiveChangerAndFocus()
        {
            // Run replaces whatever devices the active configuration held, so the Stand constant
            // is the only device the server sees.
            using (CanServerRun run = Run(Stand))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                // only devices that came up (available) are listed
                Assert.Equal(1, root.GetDeviceCount());
                // The device's Name is expected to carry the DisplayName attribute ("Stand"), not
                // the Name attribute ("AxioImagerZ2").
                Assert.Equal("Stand", root.GetDevice(0).Name);
                IMTBChanger nosepiece = (IMTBChanger)root.GetComponent("MTBObjectiveChanger");
                IMTBContinual focus = (IMTBContinual)root.GetComponent("MTBFocus");

                // Changer positions are one-based: 3 is the last of the three configured
                // positions, the element with Position='2'.
                Assert.True(nosepiece.SetPosition(clientID, (short)3, MTBCmdSetModes.Synchronous));
                Assert.True(focus.SetPosition(clientID, 1234.5, "µm", MTBCmdSetModes.Synchronous));

                Assert.Equal(3, nosepiece.Position);
                // The precision argument 1 makes xUnit compare both values rounded to one decimal,
                // so a read-back such as 1234.46 µm still matches.
                Assert.Equal(1234.5, focus.GetPosition("µm"), 1);

                // the catalogue names the stand and its components for the configuration editor
                string catalogue = run.Connection.GetConfiguration(clientID).ReadComponents();
                // The catalogue text uses double-quoted attributes, so the searched strings carry
                // escaped double quotes, unlike the single-quoted markup the test itself writes.
                Assert.Contains("Class=\"MTBCtrlDeviceAxioImagerZ2,MTBKernel\"", catalogue);
                Assert.Contains("Class=\"MTBCtrlFocusAxioImagerZ2,MTBKernel\"", catalogue);
            }
        }

        /// <summary>The server with the given devices in the active configuration.</summary>
        static CanServerRun Run(string devices)
        {
            // The callback receives the configuration document and overwrites the inner XML of its
            // first Devices element; several devices are passed by concatenating their markup into
            // one string.
            return new CanServerRun(doc => doc.SelectSingleNode("//Devices").InnerXml = devices);
        }

        /// <summary>A stand in simulation mode on USB port 11, node 8, holding the given components.</summary>
        static string Device(string cls, string application, string components, string simulation = "", string simulationClass = "MTBSimCan29Device")
        {
            // Node 8, port 11 and Name 'Stand' are fixed here; callers that need a second device
            // or another node patch the returned string with Replace. The simulation argument is
            // inserted after ApplicationVersion inside the Simulation element, which is how
            // descriptors reach the simulated firmware.
            return "<Device Class='" + cls + ",MTBKernel' Name='Stand' DisplayName='Stand' External='false' CanNode='8' PortType='USB' PortNo='11' PortBaudAddr='0' RTSCTS='false'>" +
                "<SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation." + simulationClass + "</SimulationClass>" +
                "<Simulation><ApplicationName>" + application + "</ApplicationName><ApplicationVersion>1.00</ApplicationVersion>" + simulation + "</Simulation>" +
                "<Components>" + components + "</Components></Device>";
        }

        /// <summary>A changer component with positions 1..n.</summary>
        static string Changer(string cls, string mtbId, int positions, string simulationClass, int canId = 1, string element = "MTBCtrlChangerElement", string simulation = "")
        {
            string elements = "";
            // Display names run from 1 and Position attributes from 0: with positions = 3 the
            // elements are Pos.1/1/0, Pos.2/2/1 and Pos.3/3/2.
            for (int i = 0; i < positions; i++)
                elements += "<Element Class='" + element + ",MTBKernel' Name='Pos." + (i + 1) + "' DisplayName='" + (i + 1) + "' Position='" + i + "'/>";
            // Name, DisplayName and MTBId all take mtbId, so tests look the component up by the
            // same string they passed in; the simulation argument fills the component's own
            // Simulation element.
            return "<Component Class='" + cls + ",MTBKernel' Name='" + mtbId + "' DisplayName='" + mtbId + "' MTBId='" + mtbId + "' CANId='" + canId + "'>" +
                "<Motorization>1</Motorization><NumberOfPositions>" + positions + "</NumberOfPositions>" +
                "<SimulationClass>ZENLELIO.MTB.Simulation." + simulationClass + "</SimulationClass><Simulation>" + simulation + "</Simulation><ChangerElements>" + elements + "</ChangerElements></Component>";
        }

        /// <summary>A continual component (lamp, servo) with the AD range 0..1000 as 0..100 %.</summary>
        static string Continual(string cls, string mtbId, string simulationClass, int canId = 1)
        {
            // Motorization 2 and a PositionScales block mark a continual part; its first scaled
            // unit is '%', which the tests pass as the unit of SetPosition and GetPosition.
            return "<Component Class='" + cls + ",MTBKernel' Name='" + mtbId + "' DisplayName='" + mtbId + "' MTBId='" + mtbId + "' CANId='" + canId + "'><Motorization>2</Motorization>" +
                "<PositionScales><ADRange Min='0' Max='1000' MaxDeviation='2' TypDeviation='1'/><ScaledRange Unit='%' Min='0' Max='100'/></PositionScales>" +
                "<SpeedScales><ADRange Min='-1000' Max='1000'/><ScaledRange Unit='%/s' Min='-100' Max='100'/></SpeedScales><SimulationClass>ZENLELIO.MTB.Simulation." + simulationClass + "</SimulationClass></Component>";
        }

        /// <summary>
        /// The same RL filter changer class is placed on two different stand classes, each with its
        /// own simulated application name.
        /// </summary>
        [Theory]
        [InlineData("MTBCtrlDeviceAxioImagerD1", "PHX")]
        [InlineData("MTBCtrlDeviceAxioImagerVarioA2", "IVA")]
        public void AxioImagerD1ChangerMoves(string stand, string application)
        {
            // The changer has four positions, so 3 is a position inside its range.
            using (CanServerRun run = Run(Device(stand, application, Changer("MTBCtrlRLFilterChanger1AxioImagerD1", "MTBRLFilterChanger1", 4, "MTBSimAxioImagerD1Changer"))))
            {
                string clientID;
                IMTBChanger changer = (IMTBChanger)run.Login(out clientID).GetComponent("MTBRLFilterChanger1");

                Assert.True(changer.SetPosition(clientID, (short)3, MTBCmdSetModes.Synchronous));

                Assert.Equal(3, changer.Position);
            }
        }

        /// <summary>
        /// The nosepiece and the two lamps sit on CAN ids 1, 2 and 3, so each is addressed
        /// separately.
        /// </summary>
        [Fact]
        public void AxioscopeLabObjectiveChangerAndLampsAreSet()
        {
            using (CanServerRun run = Run(Device("MTBCtrlDeviceAxioscopeLab", "GEM",
                Changer("MTBCtrlObjectiveChangerAxioscopeLab", "MTBObjectiveChanger", 4, "MTBSimCan29MultipleClientChanger") +
                Continual("MTBCtrlLampTLAxioscopeLab", "MTBLampTL", "MTBSimCan29MultipleClientServo", 2) +
                Continual("MTBCtrlLampRLAxioscopeLab", "MTBLampRL", "MTBSimCan29MultipleClientServo", 3))))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                IMTBChanger nosepiece = (IMTBChanger)root.GetComponent("MTBObjectiveChanger");
                IMTBLamp tl = (IMTBLamp)root.GetComponent("MTBLampTL");
                IMTBLamp rl = (IMTBLamp)root.GetComponent("MTBLampRL");

                // All three parts are set first and read afterwards, so a later command that
                // disturbed an earlier part would show in the reads.
                Assert.True(nosepiece.SetPosition(clientID, (short)3, MTBCmdSetModes.Synchronous));
                Assert.True(tl.SetPosition(clientID, 40, "%", MTBCmdSetModes.Synchronous));
                Assert.True(rl.SetPosition(clientID, 70, "%", MTBCmdSetModes.Synchronous));

                Assert.Equal(3, nosepiece.Position);
                Assert.Equal(40, tl.GetPosition("%"), 1);
                Assert.Equal(70, rl.GetPosition("%"), 1);
            }
        }

        /// <summary>
        /// The grid changer's elements use the grid element class, and its Simulation block lists
        /// one Grid value per position: 12.5 for position 1 and 25 for position 2.
        /// </summary>
        [Fact]
        public void ApoTomeGridChangerAndPhaseAreSet()
        {
            using (CanServerRun run = Run(Device("MTBCtrlCan29ApoTomeDevice", "AT2_ApoTome",
                Changer("MTBCtrlCan29ApoTomeGridChanger", "MTBRLApoTomeGridChanger", 2, "MTBSimCan29ApoTomeGridChanger", 1, "MTBCtrlApoTomeGrid", "<Grid>12.5</Grid><Grid>25</Grid>") +
                Continual("MTBCtrlCan29ApoTomePhase", "MTBCan29ApoTomePhase", "MTBSimCan29MultipleClientServo", 2))))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                IMTBChanger grids = (IMTBChanger)root.GetComponent("MTBRLApoTomeGridChanger");
                IMTBApoTomePhase phase = (IMTBApoTomePhase)root.GetComponent("MTBCan29ApoTomePhase");

                Assert.True(grids.SetPosition(clientID, (short)2, MTBCmdSetModes.Synchronous));
                Assert.True(phase.SetPosition(clientID, 30, "%", MTBCmdSetModes.Synchronous));

                Assert.Equal(2, grids.Position);
                // GetElement is zero-based: position 2 is element 1, whose LinesPerMM is the
                // second Grid value, 25.
                Assert.Equal(25, ((IMTBApoTomeGrid)grids.GetElement(1)).LinesPerMM);
                Assert.Equal(30, phase.GetPosition("%"), 1);
            }
        }

        /// <summary>
        /// The device's simulation class is passed as the fifth Device argument, with an empty
        /// simulation block as the fourth; the control component holds NumberOfLEDs 1 and has no
        /// scales.
        /// </summary>
        [Theory]
        [InlineData("MTBCtrlDeviceFluorescenceLED", "FLLED")]
        public void FluorescenceLEDLampAndShutterAreSet(string stand, string application)
        {
            using (CanServerRun run = Run(Device(stand, application,
                "<Component Class='MTBCtrlFluorescenceLEDControl,MTBKernel' Name='Control' DisplayName='Control' MTBId='MTBFLLEDController' CANId='1'><NumberOfLEDs>1</NumberOfLEDs></Component>" +
                Continual("MTBCtrlFluorescenceLED", "MTBLED1", "MTBSimFluorescenceLED") +
                Changer("MTBCtrlShutterFluorescenceLED", "MTBRLShutter", 2, "MTBSimFluorescenceLEDShutter"), "", "MTBSimFluorescenceLEDDevice")))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                IMTBFluorescenceLEDControl control = (IMTBFluorescenceLEDControl)root.GetComponent("MTBFLLEDController");
                IMTBLamp led = (IMTBLamp)root.GetComponent("MTBLED1");
                IMTBChanger shutter = (IMTBChanger)root.GetComponent("MTBRLShutter");

                // The operation mode is set before the LED and the shutter are commanded, so both
                // later commands run in fluorescence mode.
                Assert.True(control.SetOperationMode(clientID, MTBFluorescenceLEDOperationMode.Fluorescence, MTBFluorescenceLEDTriggerMode.OnOff, MTBCmdSetModes.Synchronous));
                Assert.True(led.SetOnOff(clientID, MTBOnOff.On, MTBCmdSetModes.Synchronous));
                Assert.True(led.SetPosition(clientID, 40, "%", MTBCmdSetModes.Synchronous));
                Assert.True(shutter.SetPosition(clientID, (short)2, MTBCmdSetModes.Synchronous));

                Assert.Equal(MTBOnOff.On, led.GetOnOff());
                Assert.Equal(40, led.GetPosition("%"), 1);
                Assert.Equal(2, shutter.Position);
            }
        }

        /// <summary>Moves each changer to 2 in turn (all start at 1): the ones moved read 2, the others still 1.</summary>
        static void ChangersMoveOnTheirOwn(IMTBRoot root, string clientID, params string[] ids)
        {
            // Each id must name a changer; GetComponent's result is cast directly, so an id of
            // another kind fails the cast.
            IMTBChanger[] changers = Array.ConvertAll(ids, id => (IMTBChanger)root.GetComponent(id));
            // Trace with three changers all at 1: after the first move they read 2,1,1, after the
            // second 2,2,1, after the third 2,2,2; any other reading fails with the names of both
            // changers in the message.
            for (int i = 0; i < changers.Length; i++)
            {
                Assert.True(changers[i].SetPosition(clientID, (short)2, MTBCmdSetModes.Synchronous), ids[i]);
                for (int j = 0; j < changers.Length; j++)
                    Assert.True(changers[j].Position == (j <= i ? 2 : 1), ids[j] + " after " + ids[i]);
            }
        }

        /// <summary>
        /// The Can29Stands parts, each from its catalogue template as the editor adds it:
        /// the AxioImager D1's and Vario A2's changers move on their own and the D1 lamp switches on
        /// and off, the Albireo's LED and shutter are set, the Axioscope Lab's lamps and focus take
        /// their own values, the Pollux scanner offers its tray's slots.
        /// </summary>
        [Fact]
        public void TemplatePartsAreSetOnTheirOwn()
        {
            // Two templates give two devices in one configuration; the component ids below are
            // looked up from the root, so they must be unique across both devices.
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlDeviceAxioImagerD1", 11), CanServerRun.Template("MTBCtrlDeviceAlbireo", 12)))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                ChangersMoveOnTheirOwn(root, clientID, "MTBObjectiveChanger", "MTBReflectorChanger", "MTBTLShutter", "MTBRLShutter", "MTBTubeShutter", "MTBOptovarChanger",
                    "MTBCondenserContrastChanger", "MTBCondenserFrontLensChanger", "MTBDICChanger", "MTBFLAttenuator", "MTBInfinitySpacePortChanger", "MTBLampChanger",
                    "MTBRLFilterChanger1", "MTBRLFilterChanger2", "MTBTLFilterChanger1", "MTBTLFilterChanger2", "MTBRLPortLSMChanger", "MTBTLPortLSMChanger",
                    "MTBRLVirtualFilterChanger", "MTBTLVirtualFilterChanger", "MTBChanger");
                // Position 3 is refused, which leaves the objective changer at 2, where the helper
                // above left it.
                Assert.False(((IMTBChanger)root.GetComponent("MTBObjectiveChanger")).SetPosition(clientID, (short)3, MTBCmdSetModes.Synchronous));
                IMTBLamp lamp = (IMTBLamp)root.GetComponent("MTBTLHalogenLamp");
                // The lamp switches synchronously here, so its on/off state is read right after
                // each call without waiting for an event.
                Assert.True(lamp.SetOnOff(clientID, MTBOnOff.On, MTBCmdSetModes.Synchronous));
                Assert.Equal(MTBOnOff.On, lamp.GetOnOff());
                Assert.True(lamp.SetOnOff(clientID, MTBOnOff.Off, MTBCmdSetModes.Synchronous));
                Assert.Equal(MTBOnOff.Off, lamp.GetOnOff());

                IMTBLamp led = (IMTBLamp)root.GetComponent("MTBFluorescenceLED");
                IMTBChanger shutter = (IMTBChanger)root.GetComponent("MTBShutter");
                // the shutter moves in fluorescence mode only (024)
                Assert.True(((IMTBFluorescenceLEDControl)root.GetComponent("MTBFLLEDController")).SetOperationMode(clientID, MTBFluorescenceLEDOperationMode.Fluorescence, MTBFluorescenceLEDTriggerMode.OnOff, MTBCmdSetModes.Synchronous));
                Assert.True(led.SetOnOff(clientID, MTBOnOff.On, MTBCmdSetModes.Synchronous));
                Assert.True(led.SetPosition(clientID, 40, "%", MTBCmdSetModes.Synchronous));
                Assert.True(shutter.SetPosition(clientID, (short)2, MTBCmdSetModes.Synchronous));
                Assert.Equal(MTBOnOff.On, led.GetOnOff());
                Assert.Equal(40, led.GetPosition("%"), 1);
                Assert.Equal(2, shutter.Position);
            }
            // Each using block starts a fresh server with its own template, so no state carries
            // over from the previous block.
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlDeviceAxioImagerVarioA2", 11)))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                ChangersMoveOnTheirOwn(root, clientID, "MTBObjectiveChanger", "MTBReflectorChanger", "MTBRLShutter", "MTBOptovarChanger");
                IMTBContinual lamp = (IMTBContinual)root.GetComponent("MTBTLHalogenLamp");
                Assert.True(lamp.SetPosition(clientID, 40, "%", MTBCmdSetModes.Synchronous));
                Assert.Equal(40, lamp.GetPosition("%"), 1);
            }
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlDeviceAxioscopeLab", 11)))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                ChangersMoveOnTheirOwn(root, clientID, "MTBObjectiveChanger", "MTBReflectorChanger", "MTBTubelensChanger", "MTBRLTLSwitch", "MTBFLLEDChanger", "MTBOSDStatusChanger", "MTBSleepStatusChanger");
                IMTBContinual tl = (IMTBContinual)root.GetComponent("MTBLampTL");
                IMTBContinual rl = (IMTBContinual)root.GetComponent("MTBLampRL");
                IMTBContinual focus = (IMTBContinual)root.GetComponent("MTBFocus");
                // The two lamps and the focus take different values first so that a coupling
                // between any two of them would show in the reads.
                Assert.True(tl.SetPosition(clientID, 40, "%", MTBCmdSetModes.Synchronous));
                Assert.True(rl.SetPosition(clientID, 70, "%", MTBCmdSetModes.Synchronous));
                Assert.True(focus.SetPosition(clientID, 25, "%", MTBCmdSetModes.Synchronous));
                Assert.Equal(40, tl.GetPosition("%"), 1);
                Assert.Equal(70, rl.GetPosition("%"), 1);
                Assert.Equal(25, focus.GetPosition("%"), 1);
                // Only the TL lamp and the focus move in this round; the RL lamp must still read
                // 70, proving it is set independently.
                Assert.True(tl.SetPosition(clientID, 10, "%", MTBCmdSetModes.Synchronous));
                Assert.True(focus.SetPosition(clientID, 60, "%", MTBCmdSetModes.Synchronous));
                Assert.Equal(10, tl.GetPosition("%"), 1);
                Assert.Equal(70, rl.GetPosition("%"), 1);
                Assert.Equal(60, focus.GetPosition("%"), 1);
                // 150 % lies outside the 0 to 100 % scale, so the set is refused.
                Assert.False(rl.SetPosition(clientID, 150, "%", MTBCmdSetModes.Synchronous));
            }
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlMainDevicePollux", 11), CanServerRun.Template("MTBCtrlLoaderDevicePollux", 12)))
            {
                string clientID;
                IMTBSlideScanner scanner = (IMTBSlideScanner)run.Login(out clientID).GetComponent("MTBSlideScanner");
                // The slot count comes from the templates; 25 is the last slot, which LoadTray
                // then loads.
                Assert.Equal(25, scanner.NumberOfSlots);
                Assert.True(scanner.LoadTray(25, MTBCmdSetModes.Synchronous));
                Assert.Equal(25, scanner.SlotNumberOfLoadedTray);
            }
        }

        /// <summary>
        /// Each part of a stand's template, as added, set to two values (a changer to 2
        /// and back to 1, a continual part to a quarter and three quarters of its range) and read
        /// back, then once beyond its range, which a changer, servo or lamp refuses and an axis
        /// answers at its end (023); the other parts keep their positions (changers on one CAN id
        /// are one part). A halogen lamp the RL/TL switch has made inactive is set once the switch
        /// is turned to it. The manager's parfocal correction on and off.
        /// </summary>
        [Theory]
        [InlineData("MTBCtrlDevicePhoenix")]
        [InlineData("MTBCtrlDeviceAquila")]
        [InlineData("MTBCtrlDeviceAurora")]
        [InlineData("MTBCtrlDeviceAxioImagerZ2")]
        [InlineData("MTBCtrlDeviceCan29Stands")]
        [InlineData("PhxStand")]
        public void StandTemplatePartsAreSetOnTheirOwn(string stand)
        {
            // Each InlineData stand class is run through the same loop, which discovers the parts
            // from the device instead of naming them.
            using (CanServerRun run = new CanServerRun(CanServerRun.Template(stand, 11)))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                // Only the first device's components are exercised; the RL/TL switch and the
                // manager are looked up from the root.
                IMTBDevice device = root.GetDevice(0);
                var parts = new System.Collections.Generic.List<IMTBComponent>();
                // Only changers and continual parts are collected; a lamp counts as a continual
                // part, since the code below casts lamps to IMTBContinual.
                for (int i = 0; i < device.GetComponentCount(); i++)
                    if (device.GetComponent(i) is IMTBChanger || device.GetComponent(i) is IMTBContinual)
                        parts.Add(device.GetComponent(i));
                // the changers first: the RL/TL switch turns while the lamps are all at their start
                parts.Sort((a, b) => (b is IMTBChanger).CompareTo(a is IMTBChanger));
                // The lookup happens once, but the switch is only used when an inactive lamp is
                // met, so a stand without inactive lamps never touches it.
                IMTBChanger rltl = (IMTBChanger)root.GetComponent("MTBRLTLSwitch");
                // Each part is set to two in-range values and one out-of-range value while all
                // other parts are checked against a snapshot.
                foreach (IMTBComponent part in parts)
                {
                    IMTBChanger changer = part as IMTBChanger;
                    IMTBContinual continual = part as IMTBContinual;
                    // All changers have ended at 1 by the time lamps are reached (2, 1, then a
                    // refused max+1), so the first inactive lamp turns the switch from 1 to 2 (3 -
                    // 1); a second inactive lamp would turn it back to 1.
                    if (part is IMTBLamp && !((IMTBLamp)part).IsActive)
                        Assert.True(rltl.SetPosition(clientID, (short)(3 - rltl.Position), MTBCmdSetModes.Synchronous));
                    // Changers have no unit, so unit stays null for them and is only passed to
                    // continual calls.
                    string unit = continual == null ? null : continual.GetPositionUnit(0);
                    // For a changer min is 1 and max is its MaxPosition; a continual part's bounds
                    // are read in its first unit.
                    double min = continual == null ? 1 : continual.GetMinPosition(unit), max = continual == null ? changer.MaxPosition : continual.GetMaxPosition(unit);
                    // Example: a changer with MaxPosition 4 gets 2, 1, 5; a continual part from 0
                    // to 100 % gets 25, 75, 200, the last being one full range beyond max.
                    double[] values = changer != null ? new double[] { 2, 1, max + 1 } : new[] { min + (max - min) / 4, min + (max - min) * 3 / 4, max + (max - min) };
                    // The snapshot is taken after any RL/TL turn, so the switch's new position is
                    // part of what every later step must keep.
                    double[] before = Positions(parts);
                    for (int k = 0; k < 3; k++)
                    {
                        // The double values are cast to short for changers; the third changer
                        // value, max+1, is still a whole number.
                        bool set = changer != null ? changer.SetPosition(clientID, (short)values[k], MTBCmdSetModes.Synchronous) : continual.SetPosition(clientID, values[k], unit, MTBCmdSetModes.Synchronous);
                        // The first two sets must succeed; the third must be refused, except by an
                        // axis, whose set succeeds.
                        Assert.True(set == (k < 2 || part is IMTBAxis), part.ID + " to " + values[k] + ": " + set);
                        // Expected reading: the value just set for the first two steps; after the
                        // third, an axis at its max and any other part still at the three-quarter
                        // value it kept. For a changer values[1] is 1.
                        double value = k < 2 ? values[k] : part is IMTBAxis ? max : values[1];
                        // In the check below, changers on the same CAN id as the part moved are
                        // expected at the part's value, all other parts at their snapshot value.
                        // The tolerance is one hundredth of the part's range: 0.03 for a changer
                        // with MaxPosition 4, 1 for 0 to 100 %. A NaN entry makes the difference
                        // NaN, and a comparison with NaN is false, so an inactive lamp never fails
                        // the check.
                        double[] after = Positions(parts);
                        // NaN: a lamp made inactive, which answers no position
                        for (int j = 0; j < parts.Count; j++)
                            Assert.False(Math.Abs((parts[j] == part || (changer != null && parts[j] is IMTBChanger && parts[j].CanID == part.CanID) ? value : before[j]) - after[j]) > (max - min) / 100,
                                parts[j].ID + " after " + part.ID + " to " + values[k] + ": " + after[j]);
                    }
                }
                // The as-cast yields null when the stand has no manager, and the parfocal check is
                // then skipped.
                IMTBMicroscopeManager manager = root.GetComponent("MTBMicroscopeManager") as IMTBMicroscopeManager;
                if (manager != null)
                {
                    manager.ParfocalCorrection = MTBOnOff.On;
                    Assert.Equal(MTBOnOff.On, manager.ParfocalCorrection);
                    manager.ParfocalCorrection = MTBOnOff.Off;
                    Assert.Equal(MTBOnOff.Off, manager.ParfocalCorrection);
                }
            }
        }

        /// <summary>The positions of the parts: a changer's, a continual part's in its first unit, NaN for a lamp made inactive (it answers none).</summary>
        static double[] Positions(System.Collections.Generic.List<IMTBComponent> parts)
        {
            // The order of the returned array follows the parts list, which is what lets the
            // caller compare entries by index with the snapshot.
            return parts.ConvertAll(p => p is IMTBChanger ? ((IMTBChanger)p).Position : p is IMTBLamp && !((IMTBLamp)p).IsActive ? double.NaN
                : ((IMTBContinual)p).GetPosition(((IMTBContinual)p).GetPositionUnit(0))).ToArray();
        }

        /// <summary>An axis component with the AD range -500000..500000 as -50000..50000 µm.</summary>
        static string Axis(string cls, string mtbId, int canId)
        {
            // Positions map -500000 to 500000 AD onto -50000 to 50000 µm; an acceleration scale of
            // 1 to 100 % is added, which the Continual helper leaves out.
            return "<Component Class='" + cls + ",MTBKernel' Name='" + mtbId + "' DisplayName='" + mtbId + "' MTBId='" + mtbId + "' CANId='" + canId + "'><Motorization>2</Motorization>" +
                "<PositionScales><ADRange Min='-500000' Max='500000' MaxDeviation='2' TypDeviation='1'/><ScaledRange Unit='µm' Min='-50000' Max='50000'/></PositionScales>" +
                "<SpeedScales><ADRange Min='-1000' Max='1000'/><ScaledRange Unit='µm/s' Min='-1000' Max='1000'/></SpeedScales>" +
                "<PositionAccelerationScales><ADRange Min='1' Max='100'/><ScaledRange Unit='%' Min='1' Max='100'/></PositionAccelerationScales>" +
                "<SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29Axis</SimulationClass></Component>";
        }

        [Fact]
        public void PolluxSlideScannerLoadsATray()
        {
            // The manager and the stage carry no CANId; the objective changer, focus and stage
            // axes use CAN ids 1 to 4.
            string parts = "<Component Class='MTBCtrlMicroscopeManagerPollux,MTBKernel' Name='Manager' DisplayName='Manager' MTBId='MTBMicroscopeManager'><LightManagerModes>None</LightManagerModes></Component>" +
                Changer("MTBCtrlObjectiveChangerPollux", "MTBObjectiveChanger", 3, "MTBSimCan29MultipleClientChanger") +
                Axis("MTBCtrlFocusPollux", "MTBFocus", 2) + Axis("MTBCtrlStageAxisPollux", "MTBStageAxisX", 3) + Axis("MTBCtrlStageAxisPollux", "MTBStageAxisY", 4) +
                "<Component Class='MTBCtrlStagePollux,MTBKernel' Name='Stage' DisplayName='Stage' MTBId='MTBStage'/>";
            // the slide loader: a node of its own, on a port of its own
            string loader = Changer("MTBCtrlTrayChangerPollux", "MTBTrayChanger", 5, "MTBSimCan29MultipleClientChanger", 5, "MTBCtrlSlideScannerTray") +
                "<Component Class='MTBCtrlSlideScannerPollux,MTBKernel' Name='Scanner' DisplayName='Scanner' MTBId='MTBSlideScanner' CANId='6'><Motorization>1</Motorization>" +
                "<SimulationClass>ZENLELIO.MTB.Simulation.MTBSimPolluxSlideScanner</SimulationClass></Component>";
            // the manager's correction switches (off), parfocal and parcentral offsets of objectives 1-7
            string descriptors = "<Descriptor Id='1000' Entry='40' Format='3'>0</Descriptor><Descriptor Id='1000' Entry='41' Format='3'>0</Descriptor>" +
                "<Descriptor Id='1000' Entry='43' Format='3'>0</Descriptor><Descriptor Id='1000' Entry='44' Format='3'>0</Descriptor>";
            // Seven objectives times three base entries give 21 descriptors; entries are written
            // in hex without a prefix, so for i = 0 they are 70, 90 and A0, and for i = 6 they are
            // 76, 96 and A6.
            for (int i = 0; i < 7; i++)
                foreach (int entry in new[] { 0x70, 0x90, 0xA0 })
                    descriptors += "<Descriptor Id='1000' Entry='" + (entry + i).ToString("X") + "' Format='6'>0</Descriptor>";
            // Both devices start from Device's defaults (node 8, port 11, Name 'Stand'): the main
            // device moves to node 25 and takes the descriptors and the MTBSimPhoenix simulation
            // class, the loader is renamed and moved to port 12.
            using (CanServerRun run = Run(Device("MTBCtrlMainDevicePollux", "AMP", parts, descriptors, "MTBSimPhoenix").Replace("CanNode='8'", "CanNode='25'") +
                Device("MTBCtrlLoaderDevicePollux", "AMP", loader).Replace("Name='Stand'", "Name='Loader'").Replace("PortNo='11'", "PortNo='12'")))
            {
                string clientID;
                IMTBSlideScanner scanner = (IMTBSlideScanner)run.Login(out clientID).GetComponent("MTBSlideScanner");

                // Slot 3 is within the five-position tray changer configured for the loader.
                Assert.True(scanner.LoadTray(3, MTBCmdSetModes.Synchronous));

                Assert.Equal(3, scanner.SlotNumberOfLoadedTray);
            }
        }

        /// <summary>
        /// A client writes a text and a number into the Axio Imager's descriptors (its
        /// template as added) in a write session and reads both back; the device reports each write.
        /// A double written outside a session reads back too.
        /// </summary>
        [Fact]
        public void DescriptorsWrittenInASessionReadBack()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("PhxStand", 11)))
            {
                string clientID;
                // The stand device itself is used as the descriptor interface, so the cast fails
                // for a device class that lacks it.
                IMTBDescriptorIO stand = (IMTBDescriptorIO)run.Login(out clientID).GetDevice(0);
                // The handler is attached before the session starts so no write report is missed.
                DescriptorEventSink sink = new DescriptorEventSink();
                sink.ClientID = clientID;
                stand.MTBDescriptorChangedEvent += new MTBDescriptorIODescriptorChangedHandler(sink.OnDescriptorChanged);

                // Both writes sit between BeginWriteSession and EndWriteSession; the reads follow
                // only after the session has ended.
                Assert.True(stand.BeginWriteSession(clientID));
                Assert.True(stand.WriteDescriptor(clientID, true, 0x1410, 0x17, "Objective.Plan40x"));
                // The value's type selects what is written: a string here, a ushort at entry 0x16;
                // each read expects back the type that was written.
                Assert.True(stand.WriteDescriptor(clientID, true, 0x1000, 0x16, (ushort)3));
                Assert.True(stand.EndWriteSession(clientID));

                Assert.Equal("Objective.Plan40x", stand.ReadDescriptor(true, 0x1410, 0x17));
                Assert.Equal((ushort)3, stand.ReadDescriptor(true, 0x1000, 0x16));
                // Polls up to 50 times 100 ms, five seconds in all, until the sink has recorded
                // the second write as "1000/16=3" (id, entry and value as the sink formats them);
                // the wait itself does not fail, the assertion below does.
                for (int i = 0; i < 50 && !sink.Written.Contains("1000/16=3"); i++)
                    System.Threading.Thread.Sleep(100);
                // a client's event still queued is replaced by the newer one of the same handler,
                // so the first write may be reported only through the second
                Assert.Equal("1000/16=3", sink.Written[sink.Written.Count - 1]);

                // a double, written outside a session
                Assert.True(stand.WriteDescriptor(clientID, false, 0x1000, 0x17, 2.5));
                // The read uses the same first flag, false, that the write used.
                Assert.Equal(2.5, stand.ReadDescriptor(false, 0x1000, 0x17));
            }
        }

        /// <summary>
        /// The Pollux's parfocal and parcentral values of an objective, set through its
        /// microscope manager (the templates as added), read back as set.
        /// </summary>
        [Fact]
        public void PolluxParfocalValuesAreWritten()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlMainDevicePollux", 11), CanServerRun.Template("MTBCtrlLoaderDevicePollux", 12)))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                // All three reads below go through this one values object, so the set and the gets
                // share its state.
                IMTBParfocalParcentralValues values = ((IMTBMicroscopeManager)root.GetComponent("MTBMicroscopeManager")).ParfocalParcentralValues;
                // Each axis's first unit is used, so the numbers below are in whatever units the
                // templates define.
                string z = ((IMTBContinual)root.GetComponent("MTBFocus")).GetPositionUnit(0);
                string x = ((IMTBContinual)root.GetComponent("MTBStageAxisX")).GetPositionUnit(0);
                string y = ((IMTBContinual)root.GetComponent("MTBStageAxisY")).GetPositionUnit(0);

                // The values array follows the unit order z, x, y: 12 for the focus and 3 and 4
                // for the stage axes, all for objective position 2.
                Assert.True(values.SetValues(clientID, new[] { 2 }, new double[] { 12, 3, 4 }, z, x, y));

                double[] read = values.GetValues(new[] { 2 }, z, x, y);
                Assert.Equal(12, read[0], 1);
                Assert.Equal(3, read[1], 1);
                Assert.Equal(4, read[2], 1);

                // while monitoring, a key not in the cache (only single positions are read) gives zeros
                Assert.True(((IMTBMicroscopeManager)root.GetComponent("MTBMicroscopeManager")).StartMonitoring(clientID));
                // new double[3] is {0, 0, 0}, and xUnit compares arrays element by element.
                Assert.Equal(new double[3], values.GetValues(new[] { 2, 1 }, z, x, y));
            }
        }

        /// <summary>
        /// The Axioscope Lab (its template as added, with its manager and nosepiece) with
        /// its simulation off, on the port of a simulated device whose firmware holds the stand's
        /// descriptors and the nosepiece: the objective changer takes its objectives from the
        /// nosepiece descriptor (0x1410).
        /// </summary>
        [Fact]
        public void AxioscopeLabObjectivesComeFromTheNosepieceDescriptor()
        {
            // The template is used as an element so its child elements can be edited directly
            // before the server starts.
            XmlElement stand = (XmlElement)CanServerRun.Template("MTBCtrlDeviceAxioscopeLab", 11);
            // With simulation off, the stand talks to its port instead of simulating itself, and
            // the simulated firmware device below answers there.
            stand["SimulationMode"].InnerText = "false";
            // The XPath keeps only the manager and the objective changer; every other component is
            // removed from the stand.
            foreach (XmlNode part in stand.SelectNodes("Components/Component[@MTBId!='MTBMicroscopeManager' and @MTBId!='MTBObjectiveChanger']"))
                part.ParentNode.RemoveChild(part);
            // The template's own simulation descriptors are copied so the firmware device holds
            // them as well as the nosepiece entries added next.
            string descriptors = "";
            foreach (XmlNode entry in stand.SelectNodes("Simulation/Descriptor"))
                descriptors += entry.OuterXml;
            // The nosepiece entries come in two groups of three strings, entries 14, 15, 17 and
            // 24, 25, 27; the objective names the test expects are at entries 17 and 27.
            descriptors += "<Descriptor Id='1410' Entry='14' Format='1'>Air</Descriptor><Descriptor Id='1410' Entry='15' Format='1'>BF</Descriptor>" +
                "<Descriptor Id='1410' Entry='17' Format='1'>Objective.Plan10x</Descriptor><Descriptor Id='1410' Entry='24' Format='1'>Air</Descriptor>" +
                "<Descriptor Id='1410' Entry='25' Format='1'>BF</Descriptor><Descriptor Id='1410' Entry='27' Format='1'>Objective.Plan40x</Descriptor>";
            XmlDocument firmware = new XmlDocument();
            // The firmware device is a generic device with a two-position changer on CANId 2, the
            // collected descriptors in its Simulation block and the MTBSimPhoenix class; it is
            // renamed and moved to node 25 but keeps Device's port 11.
            firmware.LoadXml(Device("MTBCtrlCan29Device", "GEM", Changer("MTBCtrlCan29StandAloneChanger", "MTBChanger", 2, "MTBSimCan29MultipleClientChanger", 2), descriptors, "MTBSimPhoenix")
                .Replace("Name='Stand'", "Name='Firmware'").Replace("CanNode='8'", "CanNode='25'"));
            // The firmware device is passed first, ahead of the stand.
            using (CanServerRun run = new CanServerRun(firmware.DocumentElement, stand))
            {
                string clientID;
                IMTBChanger nosepiece = (IMTBChanger)run.Login(out clientID).GetComponent("MTBObjectiveChanger");

                // Element 0 takes the name stored at entry 17 and element 1 the one at entry 27,
                // so the objective names come from the descriptors rather than from the template.
                Assert.Equal("Objective.Plan10x", nosepiece.GetElement(0).UniqueName);
                Assert.Equal("Objective.Plan40x", nosepiece.GetElement(1).UniqueName);
            }
        }

        /// <summary>
        /// The Aquila's microscope manager (its template as added) offers immersion
        /// handling; a client creates an immersion and primes it, each synchronously, and reads
        /// both back with the working state idle again; the changes and completions are reported.
        /// </summary>
        [Fact]
        public void AquilaImmersionIsCreatedAndPrimed()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlDeviceAquila", 11)))
            {
                string clientID;
                IMTBImmersionHandling immersion = ((IMTBMicroscopeManager)run.Login(out clientID).GetComponent("MTBMicroscopeManager")).ImmersionHandling;
                // All three handlers are attached before any command, so the state changes caused
                // by creating and priming can all be recorded.
                ImmersionEventSink sink = new ImmersionEventSink();
                sink.ClientID = clientID;
                immersion.MTBImmersionAvailableChangedEvent += new MTBImmersionAvailableChangedHandler(sink.OnAvailableChanged);
                immersion.MTBImmersionPrimingChangedEvent += new MTBImmersionPrimingChangedHandler(sink.OnPrimingChanged);
                immersion.MTBImmersionWorkingStateChangedEvent += new MTBImmersionWorkingStateChangedHandler(sink.OnWorkingStateChanged);
                // Preconditions: the manager offers both creation and priming, and no immersion
                // exists yet.
                Assert.True(immersion.HasImmersionCreation);
                Assert.True(immersion.HasImmersionPriming);
                Assert.False(immersion.ImmersionAvailable);

                // Creation runs before priming; both calls are synchronous, so the state reads
                // below follow completed commands.
                Assert.True(immersion.CreateImmersion(clientID, MTBCmdSetModes.Synchronous));
                Assert.True(immersion.PrimeImmersion(clientID, MTBCmdSetModes.Synchronous));

                Assert.True(immersion.ImmersionAvailable);
                Assert.True(immersion.ImmersionPrimed);
                Assert.Equal(MTBImmersionWorkingState.Idle, immersion.ImmersionWorkingState);
                // each change is reported on a thread of its own, so in no fixed order
                string[] expected = { "Creating", "Available=True", "Priming", "Primed=True", "Idle" };
                // Polls up to five seconds, until every expected string is among the reports;
                // TrueForAll uses the list's Contains as its predicate.
                for (int i = 0; i < 50 && !Array.TrueForAll(expected, sink.Reported.Contains); i++)
                    System.Threading.Thread.Sleep(100);
                // The list is locked while copied, since event threads may still add to it.
                // xUnit's Subset takes the expected superset first, so it checks that each
                // reported string is one of the five expected ones.
                lock (sink.Reported)
                    Assert.Subset(new System.Collections.Generic.HashSet<string>(sink.Reported), new System.Collections.Generic.HashSet<string>(expected));
            }
        }
    }
}
