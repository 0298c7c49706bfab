using System.IO;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// Issue 9: a CAN29 device of the real-time family (051, in MTBRTKernel) in simulation mode,
    /// from the server's start: a client switches its stand-alone relais and reads it back.
    /// </summary>
    public class RTCan29Tests
    {
        const string Configuration =
@"<?xml version='1.0' encoding='utf-8'?>
<MTBConfigurations Name='Active Configuration' SchemaVersion='1.0'>
  <ActiveConfiguration>RT</ActiveConfiguration>
  <MTBVersion>1.0.0.0</MTBVersion>
  <MTBConfiguration Name='RT' DisplayName='RT'>
    <Devices>
      <Device Class='MTBRTCtrlCan29Device,MTBRTKernel' Name='RTCan29' DisplayName='RT CAN29' External='false' CanNode='42' PortType='USB' PortNo='14' PortBaudAddr='0' RTSCTS='false'>
        <SimulationMode>true</SimulationMode>
        <SimulationClass>ZENLELIO.MTB.Simulation.MTBRTSimCan29Device</SimulationClass>
        <Simulation><ApplicationName>LSM</ApplicationName><ApplicationVersion>1.00</ApplicationVersion></Simulation>
        <Components>
          <Component Class='MTBRTCtrlCan29StandAloneRelais,MTBRTKernel' Name='Relais' DisplayName='Relais' MTBId='MTBRelais' CANId='1'>
            <Motorization>1</Motorization><NumberOfPositions>2</NumberOfPositions>
            <ChangerElements>
              <Element Class='MTBCtrlChangerElement,MTBKernel' Name='Off' DisplayName='Off' Position='0'/>
              <Element Class='MTBCtrlChangerElement,MTBKernel' Name='On' DisplayName='On' Position='1'/>
            </ChangerElements>
          </Component>
        </Components>
      </Device>
    </Devices>
  </MTBConfiguration>
</MTBConfigurations>";

        [Fact]
        public void StandAloneRelaisSwitches()
        {
            File.Delete(Path.Combine(Path.GetTempPath(), "MTBServerExchanger.mmf"));
            using (var server = new ServerRun(prepare: root => File.WriteAllText(Path.Combine(root, "CommonAppData", "Active Configuration.xml"), Configuration)))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBChanger relais = (IMTBChanger)connection.GetRoot(id).GetComponent("MTBRelais");
                Assert.True(relais != null, File.ReadAllText(Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log")));

                Assert.True(relais.SetPosition(id, (short)2, MTBCmdSetModes.Synchronous));

                Assert.Equal(2, relais.Position);
            }
        }

        [Fact]
        public void KoppelmodulShuttersOpenAndClose()
        {
            int start = Configuration.IndexOf("<Component "), end = Configuration.IndexOf("</Components>");
            string configuration = Configuration.Substring(0, start).Replace("MTBRTSimCan29Device", "MTBRTSimKoppelmodul") +
@"<Component Class='MTBRTCtrlMainShutterKoppelmodul,MTBRTKernel' Name='MainShutter' DisplayName='Main shutter' MTBId='MTBRLShutter' CANId='1'>
            <Motorization>1</Motorization><NumberOfPositions>2</NumberOfPositions>
            <ChangerElements>
              <Element Class='MTBCtrlShutterState,MTBKernel' Name='Closed' DisplayName='Closed' Position='0'><Open>false</Open></Element>
              <Element Class='MTBCtrlShutterState,MTBKernel' Name='Open' DisplayName='Open' Position='1'><Open>true</Open></Element>
            </ChangerElements>
          </Component>
          <Component Class='MTBRTCtrlLaserShutterKoppelmodul,MTBRTKernel' Name='LaserShutter' DisplayName='Laser shutter' MTBId='MTBLaserShutter1' CANId='17'>
            <Motorization>1</Motorization><NumberOfPositions>2</NumberOfPositions>
            <ChangerElements>
              <Element Class='MTBCtrlShutterState,MTBKernel' Name='Closed' DisplayName='Closed' Position='0'><Open>false</Open></Element>
              <Element Class='MTBCtrlShutterState,MTBKernel' Name='Open' DisplayName='Open' Position='1'><Open>true</Open></Element>
            </ChangerElements>
          </Component>
        " + Configuration.Substring(end);
            File.Delete(Path.Combine(Path.GetTempPath(), "MTBServerExchanger.mmf"));
            using (var server = new ServerRun(prepare: root => File.WriteAllText(Path.Combine(root, "CommonAppData", "Active Configuration.xml"), configuration)))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBShutter shutter = (IMTBShutter)connection.GetRoot(id).GetComponent("MTBRLShutter");
                Assert.True(shutter != null, File.ReadAllText(Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log")));

                Assert.True(shutter.SetPosition(id, (short)2, MTBCmdSetModes.Synchronous), File.ReadAllText(Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log")));

                Assert.Equal(2, shutter.Position);

                IMTBShutter laserShutter = (IMTBShutter)connection.GetRoot(id).GetComponent("MTBLaserShutter1");
                Assert.True(laserShutter.SetPosition(id, (short)2, MTBCmdSetModes.Synchronous));
                Assert.Equal(2, laserShutter.Position);
                Assert.True(laserShutter.SetPosition(id, (short)1, MTBCmdSetModes.Synchronous));
                Assert.Equal(1, laserShutter.Position);
            }
        }
    }
}
