/*
 * Each test starts a server on a configuration with one simulated CAN29 device, logs in as a
 * client and fetches one component by its MTBId. It drives that component through the client API
 * and checks the value it reads back. WithParts builds these configurations from the relais
 * configuration by swapping the component and adding simulated inputs. Start does the login and
 * lookup that most tests share, and fails with the provider console log when the component is
 * missing. The last two tests build their configurations from catalogue templates through
 * RTTests.Added.
 */
using System.IO;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// A CAN29 device of the real-time family (051, in MTBRTKernel) in simulation mode,
    /// from the server's start: a client switches its stand-alone relais and reads it back.
    /// </summary>
    public class RTCan29Tests
    {
        /// <summary>
        /// WithParts depends on this text holding exactly one Component element and one Components
        /// closing tag, and on the device's Simulation element being the only one. The relais test
        /// uses the text unchanged.
        /// </summary>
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

        /// <summary>
        /// The configuration with the relais replaced by the given stand-alone parts and the node's
        /// simulated inputs.
        /// </summary>
        static string WithParts(string simulation, string components)
        {
            // IndexOf returns the first match. Here start lands on the relais Component just after
            // the Components opening tag, and end lands on the closing tag, so the text between
            // them is exactly the relais part.
            int start = Configuration.IndexOf("<Component "), end = Configuration.IndexOf("</Components>");
            // Worked case for the ADC test: the head gets "<ADC2>1234</ADC2>" inserted just before
            // "</Simulation>". The ADC Component follows, then "</Components>" and the rest of the
            // document. The opening Components tag stays in the head, so the result is well
            // formed. An empty simulation string leaves the head unchanged.
            return Configuration.Substring(0, start).Replace("</Simulation>", simulation + "</Simulation>") + components + Configuration.Substring(end);
        }

        /// <summary>
        /// Returns the component cast to T and hands back the session id that the set calls need. A
        /// missing component fails the assert with the provider console log as its message. A
        /// component that does not implement T throws InvalidCastException instead.
        /// </summary>
        static T Start<T>(ServerRun server, string mtbId, out string id)
        {
            var connection = new MTBConnection();
            connection.Login("en-US", out id);
            object component = connection.GetRoot(id).GetComponent(mtbId);
            // The log is read when the arguments are built, so this file must exist even when the
            // component is present.
            Assert.True(component != null, File.ReadAllText(Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log")));
            return (T)component;
        }

        /// <summary>
        /// Maps the A/D range 0 to 65535 onto 0 to 100 %. The DAC, ADC and monitor-diode tests
        /// share this mapping.
        /// </summary>
        const string Scales = "<PositionScales><ADRange Min='0' Max='65535' MaxDeviation='1' TypDeviation='1'/><ScaledRange Unit='%' Min='0' Max='100'/></PositionScales>";

        [Fact]
        public void StandAloneDACValueIsReadBack()
        {
            string configuration = WithParts("", "<Component Class='MTBRTCtrlCan29StandAloneDAC,MTBRTKernel' Name='DAC' DisplayName='DAC' MTBId='MTBDAC' CANId='1'><Motorization>2</Motorization>" + Scales + "</Component>");
            using (var server = new ServerRun(prepare: root => RTTests.WriteConfiguration(root, configuration)))
            {
                string id;
                IMTBContinual dac = Start<IMTBContinual>(server, "MTBDAC", out id);
                // Synchronous makes the call return only after the set is done, so the read that
                // follows sees the new value.
                Assert.True(dac.SetPosition(id, 25.0, "%", MTBCmdSetModes.Synchronous));
                // A precision of 1 compares both values rounded to one decimal place, so 25.04
                // would still pass.
                Assert.Equal(25.0, dac.GetPosition("%"), 1);
            }
        }

        [Fact]
        public void StandAloneADCReadsItsInput()
        {
            // The simulated input goes inside the Simulation element. Its name carries the number
            // 2, the same as this component's CANId. The test expects 1234 back when it reads in
            // millivolt.
            string configuration = WithParts("<ADC2>1234</ADC2>", "<Component Class='MTBRTCtrlCan29StandAloneADC,MTBRTKernel' Name='ADC' DisplayName='ADC' MTBId='MTBADC' CANId='2'>" + Scales + "</Component>");
            using (var server = new ServerRun(prepare: root => RTTests.WriteConfiguration(root, configuration)))
            {
                string id;
                IMTBContinual adc = Start<IMTBContinual>(server, "MTBADC", out id);
                Assert.Equal(1234, adc.GetPosition("millivolt"));
            }
        }

        [Fact]
        public void MonitorDiodeTransimpedanceIsReadBack()
        {
            string configuration = WithParts("", "<Component Class='MTBRTCtrlCan29StandAloneMonitorDiode,MTBRTKernel' Name='Diode' DisplayName='Monitor diode' MTBId='MTBMonitorDiode' CANId='3'>" + Scales + "</Component>");
            using (var server = new ServerRun(prepare: root => RTTests.WriteConfiguration(root, configuration)))
            {
                string id;
                IMTBRTLaserMonitorDiode diode = Start<IMTBRTLaserMonitorDiode>(server, "MTBMonitorDiode", out id);
                // This is a plain property, so unlike SetPosition it takes no session id.
                diode.Transimpedanz = 3;
                Assert.Equal(3, diode.Transimpedanz);
            }
        }

        [Fact]
        public void PortExpanderReportsItsInputBits()
        {
            // The simulated input 0x10 has only bit 4 set, and the element's number 4 matches the
            // expander's CANId.
            string configuration = WithParts("<PortExpander4>0x10</PortExpander4>", "<Component Class='MTBRTCtrlCan29PortExpander,MTBRTKernel' Name='Expander' DisplayName='Port expander' MTBId='MTBPortExpander' CANId='4'/>");
            using (var server = new ServerRun(prepare: root => RTTests.WriteConfiguration(root, configuration)))
            {
                string id;
                IMTBRTPortExpander expander = Start<IMTBRTPortExpander>(server, "MTBPortExpander", out id);
                // The mask 0x10 picks exactly the bit set in the simulated input, so the extracted
                // value is 1.
                Assert.Equal(1u, expander.ExtractStatusValue(expander.GetState(), 0x10));
            }
        }

        [Fact]
        public void LSMChangerMovesToAPosition()
        {
            string configuration = WithParts("", @"<Component Class='MTBRTCtrlStandAloneChangerLSM,MTBRTKernel' Name='Changer' DisplayName='LSM changer' MTBId='MTBLSMChanger' CANId='5'>
            <Motorization>1</Motorization><NumberOfPositions>4</NumberOfPositions><Positioning StepsPerPosition='100' HasOffset='false' Offset='0'/>
            <ChangerElements>
              <Element Class='MTBCtrlChangerElement,MTBKernel' Name='P1' DisplayName='P1' Position='0'/>
              <Element Class='MTBCtrlChangerElement,MTBKernel' Name='P2' DisplayName='P2' Position='1'/>
              <Element Class='MTBCtrlChangerElement,MTBKernel' Name='P3' DisplayName='P3' Position='2'/>
              <Element Class='MTBCtrlChangerElement,MTBKernel' Name='P4' DisplayName='P4' Position='3'/>
            </ChangerElements>
          </Component>");
            using (var server = new ServerRun(prepare: root => RTTests.WriteConfiguration(root, configuration)))
            {
                string id;
                IMTBChanger changer = Start<IMTBChanger>(server, "MTBLSMChanger", out id);
                // The changer is configured with four positions, so 3 is in range. Its Positioning
                // of 100 steps per position has no offset.
                Assert.True(changer.SetPosition(id, (short)3, MTBCmdSetModes.Synchronous));
                Assert.Equal(3, changer.Position);
                // a step of one from there
                Assert.True(changer.SetPosition(id, (short)1, MTBCmdSetModes.Synchronous | MTBCmdSetModes.Direction));
                // Setting Direction makes the given 1 count as a step from the current position,
                // so 3 + 1 gives 4, the last of the four positions.
                Assert.Equal(4, changer.Position);
            }
        }

        [Fact]
        public void StandAloneRelaisSwitches()
        {
            // Uses the unchanged relais configuration and logs in inline, with the same
            // missing-component check as Start.
            using (var server = new ServerRun(prepare: root => RTTests.WriteConfiguration(root, Configuration)))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBChanger relais = (IMTBChanger)connection.GetRoot(id).GetComponent("MTBRelais");
                Assert.True(relais != null, File.ReadAllText(Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log")));

                // With two configured positions, 2 is the last one, which is the element listed
                // second (On).
                Assert.True(relais.SetPosition(id, (short)2, MTBCmdSetModes.Synchronous));

                Assert.Equal(2, relais.Position);
            }
        }

        [Fact]
        public void ServerSurvivesClientsLeavingBesideTheTemplate()
        {
            // the template's attenuator moves at start; each client leaves while it may still move
            using (var server = new ServerRun(prepare: root => RTTests.WriteConfiguration(root, RTTests.Added("RTCan29"))))
            {
                // Three separate client sessions, each closed right after the lookup, so each one
                // leaves while the attenuator may still be moving.
                for (int i = 0; i < 3; i++)
                {
                    var connection = new MTBConnection();
                    string id;
                    connection.Login("en-US", out id);
                    Assert.True(connection.GetRoot(id).GetComponent("MTBLaserAttenuator") != null, File.ReadAllText(Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log")));
                    connection.Logout(id);
                    connection.Close();
                }
                // The server process must still be running after all three sessions have ended.
                // Its output is the failure message.
                Assert.False(server.Process.HasExited, server.Output);
            }
        }

        [Fact]
        public void KoppelmodulMainShutterOpensAndClosesWhileTheLaserShutterIsOpen()
        {
            using (var server = new ServerRun(prepare: root => RTTests.WriteConfiguration(root, RTTests.Added("RTKoppelmodul"))))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBRoot root = connection.GetRoot(id);
                IMTBShutter laserShutter = (IMTBShutter)root.GetComponent("MTBLaserShutter");
                IMTBShutter shutter = (IMTBShutter)root.GetComponent("MTBRLShutter");
                Assert.True(shutter != null, File.ReadAllText(Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log")));
                // The laser shutter is opened (position 2) first, and the main shutter is switched
                // only while it stays open.
                Assert.True(laserShutter.SetPosition(id, (short)2, MTBCmdSetModes.Synchronous));

                // The main shutter starts closed at position 1 and is then opened and closed
                // again.
                Assert.Equal(1, shutter.Position);
                Assert.True(shutter.SetPosition(id, (short)2, MTBCmdSetModes.Synchronous));
                Assert.Equal(2, shutter.Position);
                Assert.True(shutter.SetPosition(id, (short)1, MTBCmdSetModes.Synchronous));
                Assert.Equal(1, shutter.Position);
                // Moving the main shutter both ways leaves the laser shutter open.
                Assert.Equal(2, laserShutter.Position);
            }
        }
    }
}
