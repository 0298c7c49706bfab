using System;
using System.Xml;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// Issue 8: each device family of 026-036 comes up in simulation from the server's start (the
    /// configuration holds only that device) and a client performs its main action and reads the
    /// result back.
    /// </summary>
    public class DeviceFamiliesTests
    {
        /// <summary>Starts the server with a configuration holding only the given device.</summary>
        static CanServerRun Run(string device)
        {
            return new CanServerRun(doc => doc.SelectSingleNode("//MTBConfiguration/Devices").InnerXml = device);
        }

        static IMTBComponent Component(CanServerRun run, string mtbId, out string clientID)
        {
            IMTBComponent component = run.Login(out clientID).GetComponent(mtbId);
            Assert.NotNull(component);
            return component;
        }

        const string Linkam =
            "<Device Class='MTBCtrlDeviceLinkam,MTBKernel' Name='Linkam' DisplayName='Linkam' External='false' PortType='RS232' PortNo='1'>" +
            "<SimulationMode>true</SimulationMode><Components>" +
            "<Component Class='MTBCtrlIncubationTemperatureChannelLinkam,MTBKernel' Name='LinkamTemp' DisplayName='Temperature' MTBId='MTBSampleTempering' CANId='1'>" +
            "<Motorization>2</Motorization>" +
            "<PositionScales><ADRange Min='-196000' Max='420000' MaxDeviation='100' TypDeviation='50'/><ScaledRange Unit='°C' Min='-196' Max='420'/></PositionScales>" +
            "</Component></Components></Device>";

        [Fact]
        public void LinkamStageTemperatureIsSet()
        {
            using (CanServerRun run = Run(Linkam))
            {
                string clientID;
                IMTBContinual temperature = (IMTBContinual)Component(run, "MTBSampleTempering", out clientID);

                temperature.SetPosition(clientID, 37.5, "°C", MTBCmdSetModes.Synchronous);

                Assert.Equal(37.5, temperature.GetTargetPosition("°C"), 1);
            }
        }
    }
}
