using System;
using System.IO;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// Issue 9: stand-alone CAN29 parts of 043 (DL450) and 044 (WSB500 piezo focus)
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

        /// <summary>
        /// Issue 38: the DL450's five parts from its catalogue template as added, each on a CAN id of its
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
    }
}
