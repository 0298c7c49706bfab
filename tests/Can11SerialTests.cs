using System;
using System.Xml;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// Issue 7: a CAN11 stand (017 on 015/018), the serial text circulator (025), a USB-HID disk
    /// unit (012) and a serial stage controller (010) in simulation mode, served by the CAN-server
    /// and firmware stand-ins, driven from a client.
    /// </summary>
    [Collection("MTB server")]
    public class Can11SerialTests
    {
        const string Configuration = @"<MTBConfigurations Name='Active Configuration' SchemaVersion='1.0'>
<ActiveConfiguration>Can11Serial</ActiveConfiguration><MTBVersion>1.0.0.0</MTBVersion>
<MTBConfiguration Name='Can11Serial' DisplayName='Can11Serial'><Devices>
 <Device Class='MTBCtrlDeviceAxiovert200,MTBKernel' Name='Axiovert200' DisplayName='Axiovert 200' External='false' CanNode='8' PortType='USB' PortNo='11' PortBaudAddr='0' RTSCTS='false'>
  <SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan11Device</SimulationClass>
  <Simulation><ApplicationName>AV</ApplicationName><ApplicationVersion>1.20</ApplicationVersion></Simulation>
  <Components><Component Class='MTBCtrlObjectiveChangerAxiovert200,MTBKernel' Name='ObjectiveChanger' DisplayName='Objective Changer' MTBId='MTBObjectiveChanger' CANId='1'>
   <Motorization>1</Motorization><NumberOfPositions>6</NumberOfPositions><HasOilStop>false</HasOilStop>
   <SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan11Changer</SimulationClass><ChangerElements>{0}</ChangerElements></Component></Components>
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

        static void Write(XmlDocument doc)
        {
            string objectives = "";
            for (int i = 0; i < 6; i++)
                objectives += String.Format("<Element Class='MTBCtrlObjective,MTBKernel' Name='Objective.{0}' DisplayName='Objective {0}' Position='{1}'><Magnification>{0}</Magnification><Aperture>0.25</Aperture><Immersion>Air</Immersion><Contrast>BF</Contrast><WorkingDistance>1</WorkingDistance><Features>Nothing</Features></Element>", 5 << i, i);
            string axes = "";
            foreach (string axis in new string[] { "X18", "Y19" })
                axes += String.Format("<{0}Axis Class='MTBCtrlStageAxisMS2000,MTBKernel' Name='StageAxis{0}' DisplayName='{0}' MTBId='MTBStageAxis{0}' CANId='{1}'><Motorization>2</Motorization><PositionScales><ADRange Min='-1000000' Max='1000000' MaxDeviation='2' TypDeviation='1'/><ScaledRange Unit='µm' Min='-100000' Max='100000'/></PositionScales><SpeedScales><ADRange Min='-1000' Max='1000'/><ScaledRange Unit='µm/s' Min='-1000' Max='1000'/></SpeedScales></{0}Axis>", axis[0], axis.Substring(1));
            doc.LoadXml(Configuration.Replace("{0}", objectives).Replace("{1}", axes));
        }

        [Fact]
        public void Can11StandIsAvailableAndMovesItsObjectiveChanger()
        {
            using (CanServerRun run = new CanServerRun(Write))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);
                IMTBChanger changer = (IMTBChanger)root.GetComponent("MTBObjectiveChanger");

                Assert.NotNull(changer);
                Assert.True((changer.GetDevice().Accessibility & MTBAccessibility.Available) != 0);
                Assert.Equal(1, changer.Position);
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

                Assert.True(channel.SetPosition(clientID, 37.5, "°C", MTBCmdSetModes.Async));
                Assert.Equal(37.5, channel.GetTargetPosition("°C"), 2);
                Assert.True(channel.SetOnOff(clientID, MTBOnOff.On, MTBCmdSetModes.Async));
                Assert.Equal(MTBOnOff.On, channel.GetOnOff());
                Assert.Equal(37.5, channel.GetPosition("°C"), 2);
            }
        }

        [Fact]
        public void HidUnitMovesItsGridChanger()
        {
            using (CanServerRun run = new CanServerRun(Write))
            {
                string clientID;
                IMTBChanger grid = (IMTBChanger)run.Login(out clientID).GetComponent("MTBGridChanger");

                Assert.Equal(4.12f, grid.GetDevice().ApplicationVersion);
                Assert.True(grid.SetPosition(clientID, (short)2, MTBCmdSetModes.Synchronous));
                Assert.Equal(2, grid.Position);
            }
        }

        [Fact]
        public void SerialStageControllerMovesItsAxis()
        {
            using (CanServerRun run = new CanServerRun(Write))
            {
                string clientID;
                IMTBContinual x = (IMTBContinual)run.Login(out clientID).GetComponent("MTBStageAxisX");

                Assert.True(x.SetPosition(clientID, -1234.5, "µm", MTBCmdSetModes.Synchronous));
                Assert.Equal(-1234.5, x.GetPosition("µm"), 1);
            }
        }
    }
}
