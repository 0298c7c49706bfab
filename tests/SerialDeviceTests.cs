using System.IO;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// Issue 9: the serial devices of 039-046 in simulation mode, from the server's start (the
    /// configuration holds only that device): a client performs the main action and reads it back.
    /// </summary>
    public class SerialDeviceTests
    {
        static ServerRun Start(string device)
        {
            string configuration =
@"<?xml version='1.0' encoding='utf-8'?>
<MTBConfigurations Name='Active Configuration' SchemaVersion='1.0'>
  <ActiveConfiguration>Serial</ActiveConfiguration>
  <MTBVersion>1.0.0.0</MTBVersion>
  <MTBConfiguration Name='Serial' DisplayName='Serial'><Devices>" + device + @"</Devices></MTBConfiguration>
</MTBConfigurations>";
            return new ServerRun(prepare: root => File.WriteAllText(Path.Combine(root, "CommonAppData", "Active Configuration.xml"), configuration));
        }

        static IMTBComponent Component(string mtbId, out string id)
        {
            var connection = new MTBConnection();
            connection.Login("en-US", out id);
            IMTBComponent component = connection.GetRoot(id).GetComponent(mtbId);
            Assert.True(component != null, mtbId + " is not served");
            return component;
        }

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
                IMTBChanger filter = (IMTBChanger)Component("MTBEmissionFilterChanger", out id);

                Assert.True(filter.SetPosition(id, (short)3, MTBCmdSetModes.Synchronous));

                Assert.Equal(3, filter.Position);
            }
        }

        [Fact]
        public void TIRFAngleIsSetInDegrees()
        {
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
                IMTBContinual angle = (IMTBContinual)Component("MTBTirfAngularAdjust", out id);

                Assert.True(angle.SetPosition(id, 5.0, "°", MTBCmdSetModes.Synchronous));

                Assert.Equal(5.0, angle.GetPosition("°"), 1);
            }
        }
    }
}
