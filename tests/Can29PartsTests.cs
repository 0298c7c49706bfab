using System.IO;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// Issue 9: stand-alone CAN29 parts of 043 (DL450 contrast changer) and 044 (WSB500 piezo focus)
    /// in simulation mode, from the server's start: a client moves them and reads the result back.
    /// </summary>
    public class Can29PartsTests
    {
        static ServerRun Start(string device, string application, string component, string simulationClass = "MTBSimCan29Device", string simulation = "")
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
        <SimulationClass>ZENLELIO.MTB.Simulation." + simulationClass + @"</SimulationClass>
        <Simulation><ApplicationName>" + application + @"</ApplicationName><ApplicationVersion>1.00</ApplicationVersion>" + simulation + @"</Simulation>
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

        [Fact]
        public void DL450ContrastChangerMovesToPosition2()
        {
            using (var server = Start("MTBCtrlDL450Device", "AZO",
                @"<Component Class='MTBCtrlDL450ContrastChanger,MTBKernel' Name='Contrast' DisplayName='Contrast' MTBId='MTBContrastChanger' CANId='1'>
                    <Motorization>1</Motorization><NumberOfPositions>3</NumberOfPositions>
                    <SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29MultipleClientChanger</SimulationClass>
                    <ChangerElements>
                      <Element Class='MTBCtrlChangerElement,MTBKernel' Name='BF' DisplayName='BF' Position='0'/>
                      <Element Class='MTBCtrlChangerElement,MTBKernel' Name='DF' DisplayName='DF' Position='1'/>
                      <Element Class='MTBCtrlChangerElement,MTBKernel' Name='Pol' DisplayName='Pol' Position='2'/>
                    </ChangerElements>
                  </Component>"))
            {
                string id;
                IMTBChanger changer = (IMTBChanger)Login(out id).GetComponent("MTBContrastChanger");

                Assert.True(changer.SetPosition(id, (short)2, MTBCmdSetModes.Synchronous));

                Assert.Equal(2, changer.Position);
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

        [Fact]
        public void REOShutterOpens()
        {
            using (var server = Start("MTBCtrlDeviceREO", "REO",
                @"<Component Class='MTBCtrlShutterREO,MTBKernel' Name='Shutter' DisplayName='Shutter' MTBId='MTBRLShutter' CANId='1'>
                    <Motorization>1</Motorization><NumberOfPositions>2</NumberOfPositions>
                    <ChangerElements>
                      <Element Class='MTBCtrlChangerElement,MTBKernel' Name='Closed' DisplayName='Closed' Position='0'/>
                      <Element Class='MTBCtrlChangerElement,MTBKernel' Name='Open' DisplayName='Open' Position='1'/>
                    </ChangerElements>
                  </Component>", "MTBSimREO", "<NodeStates>16</NodeStates><Component CmdNr='161' Read='3'/>"))
            {
                string id;
                IMTBShutter shutter = (IMTBShutter)Login(out id).GetComponent("MTBRLShutter");

                Assert.True(shutter.SetPosition(id, (short)2, MTBCmdSetModes.Synchronous));

                Assert.Equal(2, shutter.Position);
            }
        }

        /// <summary>
        /// Issue 36: the focus stabilizer of the Autofocus and Definite Focus templates as added keeps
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
