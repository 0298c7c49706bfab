using System;
using System.IO;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// Stand-alone CAN29 parts of 043 (DL450) and 044 (WSB500 piezo focus)
    /// in simulation mode, from the server's start: a client moves them and reads the result back.
    /// The same for the REO, SyCop and WEGA parts (038, 043) from their templates.
    /// </summary>
    public class Can29PartsTests
    {
        static ServerRun Start(string device, string application, string component)
        {
            string configuration =
@"<?xml version='1.0' encoding='utf-8'?>
<MTBConfigurations Name='Active Configuration' SchemaVersion='1.0'>
  <ActiveConfiguration>Part</ActiveConfiguration>
  <MTBVersion>1.0.0.0</MTBVersion>
  <MTBConfiguration Name='Part' DisplayName='Part'>
    <Devices>
      <Device Class='" + device + @",MTBKernel' Name='Part' DisplayName='Part' External='false' CanNode='41' PortType='USB' PortNo='13' PortBaudAddr='0' RTSCTS='false'>
        <SimulationMode>true</SimulationMode>
        <SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29Device</SimulationClass>
        <Simulation><ApplicationName>" + application + @"</ApplicationName><ApplicationVersion>1.00</ApplicationVersion></Simulation>
        <Components>" + component + @"</Components>
      </Device>
    </Devices>
  </MTBConfiguration>
</MTBConfigurations>";
            return new ServerRun(prepare: root => File.WriteAllText(Path.Combine(root, "CommonAppData", "Active Configuration.xml"), configuration));
        }

        static IMTBRoot Login(out string id)
        {
            var connection = new MTBConnection();
            connection.Login("en-US", out id);
            return connection.GetRoot(id);
        }

        /// <summary>
        /// The DL450's five parts from its catalogue template as added, each on a CAN id of its
        /// own: each changer takes 2 while the others keep theirs, the lamp and the servo take two values,
        /// a position past the changer's last is refused, and the server answers after the moves.
        /// </summary>
        [Fact]
        public void DL450PartsFromTheTemplateAreSetOnTheirOwn()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlDL450Device", 13)))
            {
                string id;
                IMTBRoot root = run.Login(out id);
                string[] ids = { "MTBDL450BestModeOnOffChanger", "MTBDL450ContrastChanger", "MTBDL450Shutter" };
                IMTBChanger[] changers = Array.ConvertAll(ids, c => (IMTBChanger)root.GetComponent(c));
                IMTBContinual lamp = (IMTBContinual)root.GetComponent("MTBDL450ColdLightSource");
                IMTBContinual servo = (IMTBContinual)root.GetComponent("MTBDL450ContrastAdjust");
                for (int i = 0; i < changers.Length; i++)
                {
                    Assert.True(changers[i].SetPosition(id, (short)2, MTBCmdSetModes.Synchronous), ids[i]);
                    for (int j = 0; j < changers.Length; j++)
                        Assert.True(changers[j].Position == (j <= i ? 2 : 1), ids[j] + " after " + ids[i]);
                }
                foreach (IMTBChanger changer in changers)
                {
                    Assert.True(changer.SetPosition(id, (short)1, MTBCmdSetModes.Synchronous), changer.Name);
                    Assert.Equal(1, changer.Position);
                }
                Assert.False(changers[1].SetPosition(id, (short)3, MTBCmdSetModes.Synchronous));
                foreach (int value in new[] { 30, 80 })
                {
                    Assert.True(lamp.SetPosition(id, value, "%", MTBCmdSetModes.Synchronous));
                    Assert.True(servo.SetPosition(id, 110 - value, "%", MTBCmdSetModes.Synchronous));
                    Assert.Equal(value, lamp.GetPosition("%"), 1);
                    Assert.Equal(110 - value, servo.GetPosition("%"), 1);
                }
            }
        }

        [Fact]
        public void WSB500FocusMovesToTargetInMicrometres()
        {
            using (var server = Start("MTBCtrlWSB500Device", "WSB ZPiezo CAN",
                @"<Component Class='MTBCtrlWSB500Focus,MTBKernel' Name='Focus' DisplayName='Focus' MTBId='MTBFocus' CANId='1'>
                    <Motorization>2</Motorization>
                    <PositionScales><ADRange Min='0' Max='100000' MaxDeviation='2' TypDeviation='1'/><ScaledRange Unit='µm' Min='0' Max='500'/></PositionScales>
                    <SpeedScales><ADRange Min='-1000' Max='1000'/><ScaledRange Unit='µm/s' Min='-100' Max='100'/></SpeedScales>
                    <SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29Axis</SimulationClass>
                  </Component>"))
            {
                string id;
                IMTBContinual focus = (IMTBContinual)Login(out id).GetComponent("MTBFocus");

                Assert.True(focus.SetPosition(id, 123.5, "µm", MTBCmdSetModes.Synchronous));

                Assert.Equal(123.5, focus.GetPosition("µm"), 1);
            }
        }

        /// <summary>
        /// The REO parts, each device from its catalogue template as the editor adds it, on
        /// the REO node stand-in: the REO device's zooms, the nosepiece device's changers, the optics'
        /// axis and zooms, the focus, both photo tubes and both electronic modules' cold light sources.
        /// The cold light sources also switch off and on.
        /// </summary>
        [Fact]
        public void REOTemplatePartsAreSetAndReadBack()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlDeviceREO", 11), CanServerRun.Template("MTBCtrlObjectiveChangerDeviceREO", 12),
                CanServerRun.Template("MTBCtrlOpticsDeviceREO", 13), CanServerRun.Template("MTBCtrlFocusDeviceREO", 14),
                CanServerRun.Template("MTBCtrlPhotoIntermediateTubeDeviceREO", 15), CanServerRun.Template("FlLEDIntermediateTubeREO", 16),
                CanServerRun.Template("MTBCtrlElectronicModuleDeviceREO", 17), CanServerRun.Template("ElectronicModuleDeviceREO.3", 18)))
            {
                string id;
                IMTBRoot root = run.Login(out id);
                Continual(root.GetDevice(0), id, "MTBObservationZoom", "MTBIlluminationZoom");
                IMTBDevice nosepiece = root.GetDevice(1);
                Changers(nosepiece, id, "MTBChanger", "MTBObjectiveChanger", "MTBZoomChanger", "MTBReflectorChanger", "MTBShutter");
                // the observation mode takes the objective position (its class's table: 1-3 are mode 1)
                IMTBChanger mode = (IMTBChanger)nosepiece.GetComponent("MTBObservationModeChanger");
                Assert.True(mode.SetPosition(id, (short)2, MTBCmdSetModes.Synchronous));
                Assert.Equal(1, mode.Position);
                Assert.Equal(2, ((IMTBChanger)nosepiece.GetComponent("MTBObjectiveChanger")).Position);
                Assert.False(mode.SetPosition(id, (short)3, MTBCmdSetModes.Synchronous));
                Continual(root.GetDevice(2), id, "MTBAxis", "MTBObservationZoom", "MTBObservationZoomCoupled", "MTBIlluminationZoom", "MTBZoom");
                Continual(root.GetDevice(3), id, "MTBFocus");
                Changers(root.GetDevice(4), id, "MTBPhotoIntermediateTubeChanger");
                Changers(root.GetDevice(5), id, "MTBPhotoIntermediateTubeChanger");
                Continual(root.GetDevice(6), id, "MTBColdLightSource");
                Continual(root.GetDevice(7), id, "MTBColdLightSource");
                OnOff(root.GetDevice(6), id, "MTBColdLightSource");
                OnOff(root.GetDevice(7), id, "MTBColdLightSource");
            }
        }

        /// <summary>The SyCop lamp, the analyzer tube and the three CLX000 LEDs from their templates; the lamp switches off and on.</summary>
        [Fact]
        public void SyCopTemplatePartsAreSetAndReadBack()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlSyCopDeviceREO", 11), CanServerRun.Template("MTBCtrlAnalyzerIntermediateTubeDeviceREO", 12),
                CanServerRun.Template("MTBCtrlCLX000LEDDeviceREO", 13), CanServerRun.Template("CLX000LEDDeviceREO.3", 14), CanServerRun.Template("CLX000LEDDeviceREO.2", 15)))
            {
                string id;
                IMTBRoot root = run.Login(out id);
                Continual(root.GetDevice(0), id, "MTBLamp");
                OnOff(root.GetDevice(0), id, "MTBLamp");
                Changers(root.GetDevice(1), id, "MTBAnalyzerIntermediateTubeChanger");
                for (int i = 2; i < 5; i++)
                {
                    Continual(root.GetDevice(i), id, "MTBCLX000LEDLamp");
                    // each LED switched off and on reads it back, its brightness kept
                    IMTBLamp led = (IMTBLamp)root.GetDevice(i).GetComponent("MTBCLX000LEDLamp");
                    foreach (MTBOnOff onOff in new[] { MTBOnOff.Off, MTBOnOff.On })
                    {
                        Assert.True(led.SetOnOff(id, onOff, MTBCmdSetModes.Synchronous));
                        Assert.Equal(onOff, led.GetOnOff());
                        Assert.Equal(60, led.GetPosition("%"), 1);
                    }
                }
            }
        }

        /// <summary>The REO device's coupled zoom couples off, on and off, and moves its observation zoom.</summary>
        [Fact]
        public void REOCoupledZoomCouplesAndMovesItsObservationZoom()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlDeviceREO", 11)))
            {
                string id;
                IMTBCoupledZoom zoom = (IMTBCoupledZoom)run.Login(out id).GetDevice(0).GetComponent("MTBCoupledZoom");
                foreach (MTBOnOff onOff in new[] { MTBOnOff.Off, MTBOnOff.On, MTBOnOff.Off })
                {
                    Assert.True(zoom.SetZoomCoupling(id, onOff, MTBCmdSetModes.Synchronous));
                    Assert.Equal(onOff, zoom.GetZoomCoupling());
                }
                foreach (double percent in new[] { 30.0, 70.0 })
                {
                    Assert.True(zoom.ObservationZoom.SetPosition(id, percent, "%", MTBCmdSetModes.Synchronous));
                    Assert.Equal(percent, zoom.ObservationZoom.GetPosition("%"), 1);
                }
            }
        }

        /// <summary>The WEGA optics' nosepiece, observation zoom and aperture stop from its template.</summary>
        [Fact]
        public void WEGATemplatePartsAreSetAndReadBack()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("MTBCtrlOpticsDeviceWEGA", 11)))
            {
                string id;
                IMTBDevice optics = run.Login(out id).GetDevice(0);
                Changers(optics, id, "MTBObjectiveChanger");
                Continual(optics, id, "MTBObservationZoom");
                // the aperture stop's move ends with the answer to it, which only an asynchronous set awaits
                IMTBContinual stop = (IMTBContinual)optics.GetComponent("MTBApertureStop");
                ContinualEventSink sink = new ContinualEventSink();
                sink.ClientID = id;
                stop.MTBPositionSettledEvent += new MTBContinualPositionSettledHandler(sink.OnPositionSettled);
                foreach (double percent in new[] { 40.0, 60.0 })
                {
                    Assert.True(stop.SetPosition(id, percent, "%", MTBCmdSetModes.Async));
                    Assert.True(sink.Settled.WaitOne(5000));
                    Assert.Equal(percent, stop.GetPosition("%"), 1);
                }
                Assert.False(stop.SetPosition(id, 150, "%", MTBCmdSetModes.Async));
            }
        }

        /// <summary>Each changer of the device is set to 2 and 1 and read back, and refuses 3.</summary>
        static void Changers(IMTBDevice device, string id, params string[] mtbIds)
        {
            foreach (string mtbId in mtbIds)
            {
                IMTBChanger changer = (IMTBChanger)device.GetComponent(mtbId);
                foreach (short position in new short[] { 2, 1 })
                {
                    Assert.True(changer.SetPosition(id, position, MTBCmdSetModes.Synchronous), mtbId);
                    Assert.Equal(position, changer.Position);
                }
                Assert.False(changer.SetPosition(id, (short)3, MTBCmdSetModes.Synchronous), mtbId);
            }
        }

        /// <summary>Each continual part of the device is set to 40 and 60 % and read back, and refuses 150 %.</summary>
        static void Continual(IMTBDevice device, string id, params string[] mtbIds)
        {
            foreach (string mtbId in mtbIds)
            {
                IMTBContinual part = (IMTBContinual)device.GetComponent(mtbId);
                foreach (double percent in new[] { 40.0, 60.0 })
                {
                    Assert.True(part.SetPosition(id, percent, "%", MTBCmdSetModes.Synchronous), mtbId);
                    Assert.Equal(percent, part.GetPosition("%"), 1);
                }
                Assert.False(part.SetPosition(id, 150, "%", MTBCmdSetModes.Synchronous), mtbId);
            }
        }

        /// <summary>
        /// The lamp of the device is switched off and on twice (asynchronously, its only mode), reads
        /// Off and On back when its report is in, and comes back on at the brightness it had, also
        /// after it was switched off again while off. Before, with no brightness stored, 3200K off and
        /// switching on fail and leave its device not busy.
        /// </summary>
        static void OnOff(IMTBDevice device, string id, string mtbId)
        {
            IMTBLamp lamp = (IMTBLamp)device.GetComponent(mtbId);
            Assert.False(lamp.Set3200K(id, MTBOnOff.Off, MTBCmdSetModes.Async), mtbId);
            Assert.False(device.IsBusy, mtbId);
            Assert.False(lamp.SetOnOff(id, MTBOnOff.On, MTBCmdSetModes.Async), mtbId);
            Assert.False(device.IsBusy, mtbId);
            ContinualEventSink sink = new ContinualEventSink();
            sink.ClientID = id;
            lamp.MTBPositionSettledEvent += new MTBContinualPositionSettledHandler(sink.OnPositionSettled);
            double brightness = lamp.GetPosition("%");
            for (int i = 0; i < 2; i++)
            {
                Assert.True(lamp.SetOnOff(id, MTBOnOff.Off, MTBCmdSetModes.Async), mtbId);
                Assert.True(sink.Settled.WaitOne(5000), mtbId);
                Assert.Equal(MTBOnOff.Off, lamp.GetOnOff());
                Assert.True(lamp.SetOnOff(id, MTBOnOff.On, MTBCmdSetModes.Async), mtbId);
                Assert.True(sink.Settled.WaitOne(5000), mtbId);
                Assert.Equal(MTBOnOff.On, lamp.GetOnOff());
                Assert.Equal(brightness, lamp.GetPosition("%"), 1);
            }
            // switched off once more while off, it still comes back on at its brightness
            Assert.True(lamp.SetOnOff(id, MTBOnOff.Off, MTBCmdSetModes.Async), mtbId);
            Assert.True(sink.Settled.WaitOne(5000), mtbId);
            Assert.False(lamp.SetOnOff(id, MTBOnOff.Off, MTBCmdSetModes.Async), mtbId);
            Assert.False(device.IsBusy, mtbId);
            Assert.True(lamp.SetOnOff(id, MTBOnOff.On, MTBCmdSetModes.Async), mtbId);
            Assert.True(sink.Settled.WaitOne(5000), mtbId);
            Assert.Equal(brightness, lamp.GetPosition("%"), 1);
        }

        /// <summary>
        /// The focus stabilizer of the Autofocus and Definite Focus templates as added keeps
        /// its period and exclusive mode and stabilizes once.
        /// </summary>
        [Fact]
        public void FocusStabilizerKeepsPeriodAndExclusiveModeAndStabilizes()
        {
            foreach (string template in new[] { "Can29AutoFocus", "Can29DefiniteFocus" })
                using (CanServerRun run = new CanServerRun(CanServerRun.Template(template, 13)))
                {
                    string id;
                    IMTBFocusStabilizer stabilizer = (IMTBFocusStabilizer)run.Login(out id).GetComponent("MTBFocusStabilizer");
                    foreach (uint period in new uint[] { 3000, 7000 })
                    {
                        stabilizer.Period = period;
                        Assert.Equal(period, stabilizer.Period);
                    }
                    foreach (MTBOnOff mode in new[] { MTBOnOff.On, MTBOnOff.Off })
                    {
                        Assert.True(stabilizer.SetExclusiveMode(id, mode));
                        Assert.Equal(mode, stabilizer.GetExclusiveModeOnOff());
                    }
                    Assert.True(stabilizer.StabilizeNow(MTBCmdSetModes.Synchronous));
                }
        }
    }
}
