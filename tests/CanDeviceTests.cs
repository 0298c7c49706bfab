/*
 * Drives simulated CAN devices of the shipped configuration from a client. Each test opens a
 * CanServerRun, sometimes editing its XmlDocument through a delegate first, then logs in to get a
 * root and a client id. It casts a component fetched by MTB id to its interface, issues
 * synchronous commands and reads the state back. Event tests attach sinks before commanding and
 * wait on the sinks' handles. The xUnit collection name makes these tests run one after another
 * with the other classes of that collection, never in parallel.
 */
using System;
using System.Diagnostics;
using System.Xml;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// The CAN29 devices of the shipped configuration run in simulation on the CAN-server
    /// and firmware stand-ins, driven from a client in another process.
    /// </summary>
    [Collection("MTB server")]
    public class CanDeviceTests
    {
        [Fact]
        public void ChangerMovesToPosition3WithChangedAndSettledEvents()
        {
            // The run is disposed when the using block ends, so each test gets a run of its own.
            using (CanServerRun run = new CanServerRun())
            {
                string clientID;
                // Login hands back the client id through the out parameter; that id goes to every
                // setting call and to the sink.
                IMTBChanger changer = (IMTBChanger)run.Login(out clientID).GetComponent("MTBFilterChanger");
                ChangerEventSink sink = new ChangerEventSink();
                sink.ClientID = clientID;
                // Both handlers are attached before SetPosition, so events raised by the move
                // itself are not missed.
                changer.MTBPositionChangedEvent += new MTBChangerPositionChangedHandler(sink.OnPositionChanged);
                changer.MTBPositionSettledEvent += new MTBChangerPositionSettledHandler(sink.OnPositionSettled);

                // Synchronous mode makes the call return only after the command completes, which
                // is why Position is read straight after it.
                Assert.True(changer.SetPosition(clientID, (short)3, MTBCmdSetModes.Synchronous));

                Assert.Equal(3, changer.Position);
                // Events may be raised after the synchronous call returns, so each handle is
                // awaited for up to 5000 ms; a timeout makes WaitOne return false and fails the
                // assertion.
                Assert.True(sink.Changed.WaitOne(5000));
                Assert.True(sink.Settled.WaitOne(5000));
                // ChangedTo and SettledAt hold the positions the two events carried, checked
                // against the commanded 3.
                Assert.Equal(3, sink.ChangedTo);
                Assert.Equal(3, sink.SettledAt);
            }
        }

        [Fact]
        public void FocusMovesToTargetInMicrometres()
        {
            using (CanServerRun run = new CanServerRun())
            {
                string clientID;
                IMTBContinual focus = (IMTBContinual)run.Login(out clientID).GetComponent("MTBFocus");

                // The "µm" unit selects the component's scaled range; 1234.5 is sent as a scaled
                // value.
                Assert.True(focus.SetPosition(clientID, 1234.5, "µm", MTBCmdSetModes.Synchronous));

                // The precision argument rounds both values to one decimal place before comparing,
                // so small scaling residue still passes.
                Assert.Equal(1234.5, focus.GetPosition("µm"), 1);
            }
        }

        [Fact]
        public void LampSwitchesOnAndLevelIsSet()
        {
            // the stand-alone CAN29 lamp (021) has no on/off: a CAN29 stand's lamp (023) has
            using (CanServerRun run = new CanServerRun(delegate(XmlDocument doc)
            {
                // Replacing the whole Devices content leaves this stand as the only device, with a
                // lamp whose 0–100 % scale sits over an AD range of 0–1000.
                doc.SelectSingleNode("//Devices").InnerXml =
                    "<Device Class='MTBCtrlDeviceAxioImagerZ2,MTBKernel' Name='AxioImagerZ2' DisplayName='Stand' External='false' CanNode='8' PortType='USB' PortNo='11' PortBaudAddr='0' RTSCTS='false'>" +
                    "<SimulationMode>true</SimulationMode><SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29Device</SimulationClass>" +
                    "<Simulation><ApplicationName>IM2</ApplicationName><ApplicationVersion>4.10</ApplicationVersion></Simulation><Components>" +
                    "<Component Class='MTBCtrlRLHalogenLampAxioImagerZ2,MTBKernel' Name='RLHalogenLamp' DisplayName='Lamp' MTBId='MTBRLHalogenLamp' CANId='1'><Motorization>2</Motorization>" +
                    "<PositionScales><ADRange Min='0' Max='1000' MaxDeviation='2' TypDeviation='1'/><ScaledRange Unit='%' Min='0' Max='100'/></PositionScales>" +
                    "<SimulationClass>ZENLELIO.MTB.Simulation.MTBSimCan29StandsLamp</SimulationClass></Component></Components></Device>";
            }))
            {
                string clientID;
                IMTBLamp lamp = (IMTBLamp)run.Login(out clientID).GetComponent("MTBRLHalogenLamp");
                LampEventSink sink = new LampEventSink();
                sink.ClientID = clientID;
                lamp.MTBOnOffChangedEvent += new MTBLampOnOffChangedHandler(sink.OnOnOffChanged);

                // The lamp is switched on before its level is set, and both calls must report
                // success.
                Assert.True(lamp.SetOnOff(clientID, MTBOnOff.On, MTBCmdSetModes.Synchronous));
                Assert.True(lamp.SetPosition(clientID, 40, "%", MTBCmdSetModes.Synchronous));

                // The on/off event is awaited before the state and the 40 % level are read back.
                Assert.True(sink.On.WaitOne(5000));
                Assert.Equal(MTBOnOff.On, lamp.GetOnOff());
                Assert.Equal(40, lamp.GetPosition("%"), 1);
            }
        }

        [Fact]
        public void ShutterOpensAndCloses()
        {
            using (CanServerRun run = new CanServerRun())
            {
                string clientID;
                IMTBShutter shutter = (IMTBShutter)run.Login(out clientID).GetComponent("MTBRLShutter");

                // The shutter is moved to 2 and back to 1, checking the read-back position in both
                // directions.
                Assert.True(shutter.SetPosition(clientID, (short)2, MTBCmdSetModes.Synchronous));
                Assert.Equal(2, shutter.Position);
                Assert.True(shutter.SetPosition(clientID, (short)1, MTBCmdSetModes.Synchronous));
                Assert.Equal(1, shutter.Position);
            }
        }

        [Fact]
        public void SecondClientCannotMoveComponentLockedByFirst()
        {
            using (CanServerRun run = new CanServerRun())
            {
                string first, second;
                // Two logins give two distinct client ids, and each client fetches the same
                // changer through its own root.
                IMTBChanger mine = (IMTBChanger)run.Login(out first).GetComponent("MTBFilterChanger");
                IMTBChanger theirs = (IMTBChanger)run.Login(out second).GetComponent("MTBFilterChanger");
                // Only the first client takes the lock; the second then tries to move the
                // component.
                Assert.True(mine.Lock(first));

                bool moved;
                // A refused move may come back either as false or as an MTBException; both are
                // counted as not moved.
                try
                {
                    moved = theirs.SetPosition(second, (short)2, MTBCmdSetModes.Synchronous);
                }
                catch (MTBException)
                {
                    moved = false;
                }

                Assert.False(moved);
                // The changer is still at 1, so the refused command left the position untouched.
                Assert.Equal(1, theirs.Position);
                // The lock holder can still move the component it locked.
                Assert.True(mine.SetPosition(first, (short)2, MTBCmdSetModes.Synchronous));
                Assert.Equal(2, mine.Position);
            }
        }

        [Fact]
        public void DeviceWhosePortDoesNotConnectIsNotAvailable()
        {
            // The stopwatch spans the server start, the checks and the dispose, so a port that
            // never answers must not stall the run past 60 s.
            Stopwatch watch = Stopwatch.StartNew();
            using (CanServerRun run = new CanServerRun(delegate(XmlDocument doc)
            {
                // a real (not simulated) focus on a port where no device answers
                XmlElement device = (XmlElement)doc.SelectSingleNode("//Device[@Name='Can29Focus']").Clone();
                // Cloning the existing focus device keeps its valid attributes; the new name keeps
                // it apart from the original.
                device.SetAttribute("Name", "Can29FocusAbsent");
                device.SetAttribute("PortNo", "9");
                device["SimulationMode"].InnerText = "false";
                // Without Components the copy declares no components, so MTBFocus below can only
                // come from the original simulated device.
                device.RemoveChild(device["Components"]);
                doc.SelectSingleNode("//Devices").AppendChild(device);
            }))
            {
                string clientID;
                IMTBRoot root = run.Login(out clientID);

                // The unconnected device is still in the configuration, yet the loop below shows
                // it is not among the served devices.
                Assert.NotNull(root.GetDeviceFullConfig("Can29FocusAbsent"));
                for (int i = 0; i < root.GetDeviceCount(); i++)
                    Assert.NotEqual("Can29FocusAbsent", root.GetDevice(i).Name);
                // The original simulated focus is still served alongside the failed copy.
                Assert.NotNull(root.GetComponent("MTBFocus"));
            }
            // Checked after the using block, so the elapsed time includes disposing the run.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60));
        }

        [Fact]
        public void CanMonitorSeesSentAndReceivedMessages()
        {
            using (CanServerRun run = new CanServerRun())
            {
                string clientID, instanceID;
                IMTBChanger changer = (IMTBChanger)run.Login(out clientID).GetComponent("MTBFilterChanger");
                // The configuration interface comes from the run's connection for this client id.
                IMTBConfiguration configuration = run.Connection.GetConfiguration(clientID);
                CanMonitorSink sink = new CanMonitorSink();
                sink.ClientID = clientID;
                // The handler is attached before the monitor is requested, so no message of the
                // following move is missed.
                configuration.MonitorMessageEvent += new MTBMonitorMessageEventHandler(sink.OnMonitorMessage);
                // The instance id returned through the out parameter is not used afterwards.
                Assert.NotNull(configuration.GetCanServerMonitor(clientID, out instanceID));

                Assert.True(changer.SetPosition(clientID, (short)2, MTBCmdSetModes.Synchronous));

                // One changer move must produce both a sent and a received monitor message within
                // 5000 ms each.
                Assert.True(sink.Sent.WaitOne(5000));
                Assert.True(sink.Received.WaitOne(5000));
            }
        }
    }
}
