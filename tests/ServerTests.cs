/*
 * Integration tests that each start a server with ServerRun or CanServerRun, sometimes after
 * editing its files through a prepare action. Each test then logs in through MTBConnection, drives
 * components through the root, and checks returned values, callbacks and the error codes of
 * MTBException. Disposing the run at the end of each using block ends that server. The assembly
 * attribute makes xUnit run the tests one at a time, so no two test servers are started at once.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using Xunit;
using ZENLELIO.MTB.Api;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MTB.Tests
{
    /// <summary>Client-side event sink: the server calls it back through the client's channel.</summary>
    public class TestSink : MarshalByRefObject, IMTBEventSink
    {
        public string ClientID { get; set; }
        /// <summary>
        /// Starts unset and either callback sets it, so a successful wait shows only that some
        /// event arrived, not which one.
        /// </summary>
        public readonly ManualResetEvent Raised = new ManualResetEvent(false);
        /// <summary>
        /// Stays -1 until a position callback arrives, so a later check for a real position fails
        /// if no event came.
        /// </summary>
        public short Position = -1;

        public void OnPositionChanged(short position) { Position = position; Raised.Set(); }
        public void OnConfigChanged() { Raised.Set(); }
        /// <summary>
        /// A null lease is the .NET Remoting way to keep the sink alive, so the server can call it
        /// back for as long as the test needs.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }
    }

    public class ServerTests
    {
        /// <summary>
        /// The cast throws InvalidCastException if the "MTBObjectiveChanger" component is not an
        /// IMTBChanger.
        /// </summary>
        static IMTBChanger ObjectiveChanger(IMTBRoot root)
        {
            return (IMTBChanger)root.GetComponent("MTBObjectiveChanger");
        }

        [Fact]
        public void ClientMovesObjectiveChangerAndGetsTheEvent()
        {
            using (var server = new ServerRun())
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBRoot root = connection.GetRoot(id);
                IMTBDevice device = null;
                // The loop keeps the last device with that name; with no match, device stays null
                // and the count check below throws NullReferenceException.
                for (int i = 0; i < root.GetDeviceCount(); i++)
                    if (root.GetDevice(i).Name == "Dummy Microscope")
                        device = root.GetDevice(i);
                Assert.Equal(2, device.GetComponentCount());

                IMTBChanger changer = ObjectiveChanger(root);
                Assert.Equal(3, changer.GetElementCount());
                var sink = new TestSink { ClientID = id };
                // The handler must be subscribed before SetPosition, or the event raised by this
                // move would be missed.
                changer.MTBPositionChangedEvent += new MTBChangerPositionChangedHandler(sink.OnPositionChanged);
                // Synchronous mode is why Position already reads 2 on the next line, while the
                // callback arrives over the channel and is awaited with a 10-second timeout.
                changer.SetPosition(id, 2, MTBCmdSetModes.Synchronous);

                Assert.Equal(2, changer.Position);
                Assert.True(sink.Raised.WaitOne(10000));
                Assert.Equal(2, sink.Position);
                connection.Logout(id);
                connection.Close();
                Assert.True(server.Stop());
            }
        }

        [Fact]
        public void ConfigurationIsReadAndWrittenWithTheChangedEvent()
        {
            // the reflectors as a virtual reflector and a spectral influencer without areas, which
            // the running root compares with the reloaded ones
            Action<string> elements = root =>
            {
                // The action gets the run's root directory, under which the active configuration
                // lives in CommonAppData.
                string path = Path.Combine(root, "CommonAppData", "Active Configuration.xml");
                // string.Replace leaves the text unchanged when a pattern is not found, so a
                // changed file format would quietly skip these edits.
                File.WriteAllText(path, File.ReadAllText(path)
                    .Replace("\"MTBCtrlReflector,MTBKernel\" Name=\"Reflector.DAPI\"", "\"MTBCtrlVirtualReflector,MTBKernel\" Name=\"Reflector.DAPI\"")
                    .Replace("\"MTBCtrlReflector,MTBKernel\" Name=\"Reflector.GFP\"", "\"MTBCtrlSpectralInfluencer,MTBKernel\" Name=\"Reflector.GFP\"")
                    .Replace("<LongName>GFP</LongName>", "<LongName>GFP</LongName><OrderNo/>"));
            };
            using (var server = new ServerRun("", elements))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                Assert.NotNull(connection.GetRoot(id));
                IMTBConfiguration configuration = connection.GetConfiguration(id);
                var sink = new MTBConfigurationEventSink { ClientID = id };
                var raised = new ManualResetEvent(false);
                sink.ConfigChangedEvent += () => raised.Set();
                // The configuration's event goes to MTBConfigurationEventSink, whose
                // ConfigChangedEvent sets raised, and that is what the wait below observes.
                configuration.ConfigChangedEvent += new MTBConfigChangedEventHandler(sink.OnConfigChangedEvent);

                string[] configurations, microscopes;
                configuration.GetConfigurationNames(out configurations, out microscopes);
                Assert.Contains("Dummy Microscope", configurations);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(configuration.ReadConfiguration());
                ((XmlElement)doc.SelectSingleNode("//MTBConfiguration")).SetAttribute("DisplayName", "Renamed Microscope");
                configuration.WriteConfiguration(doc.OuterXml);
                // The write alone is not awaited; the wait below relies on the changed event that
                // follows ConfigChanged.
                configuration.ConfigChanged();

                Assert.True(raised.WaitOne(10000));
                // Reading the file in server.DataDir shows that the written XML reached disk, not
                // just the server's memory.
                Assert.Contains("Renamed Microscope", File.ReadAllText(Path.Combine(server.DataDir, "Active Configuration.xml")));
                connection.Logout(id);
                connection.Close();
            }
        }

        [Fact]
        public void ReflectorGivenAnAreaIsReloaded()
        {
            // the DAPI reflector starts without its area, which the written configuration gives it
            const string area = "<Area><ExcitationLow>335</ExcitationLow><ExcitationHigh>383</ExcitationHigh><Beamsplitter>395</Beamsplitter><EmissionLow>420</EmissionLow><EmissionHigh>470</EmissionHigh></Area>";
            using (var server = new ServerRun(prepare: root =>
            {
                string file = Path.Combine(root, "CommonAppData", "Active Configuration.xml");
                // The area is removed by exact text match, so the constant must match the file
                // character for character for the DAPI reflector to start without it.
                File.WriteAllText(file, File.ReadAllText(file).Replace(area, ""));
            }))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                connection.GetRoot(id);
                IMTBConfiguration configuration = connection.GetConfiguration(id);
                var sink = new MTBConfigurationEventSink { ClientID = id };
                var raised = new ManualResetEvent(false);
                sink.ConfigChangedEvent += () => raised.Set();
                configuration.ConfigChangedEvent += new MTBConfigChangedEventHandler(sink.OnConfigChangedEvent);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(configuration.ReadConfiguration());
                // Appending to InnerXml reparses the element's content with the area added; a
                // missing element makes SelectSingleNode return null and this line throw.
                doc.SelectSingleNode("//Element[@Name='Reflector.DAPI']").InnerXml += area;
                configuration.WriteConfiguration(doc.OuterXml);
                configuration.ConfigChanged();

                Assert.True(raised.WaitOne(10000));
                connection.Logout(id);
                connection.Close();
            }
        }

        [Fact]
        public void SecondClientIsRefusedALockedComponent()
        {
            using (var server = new ServerRun())
            {
                var first = new MTBConnection();
                var second = new MTBConnection();
                string id1, id2;
                first.Login("en-US", out id1);
                second.Login("en-US", out id2);
                IMTBChanger changer = ObjectiveChanger(first.GetRoot(id1));
                // The first client takes the lock, and the later calls with the second client's id
                // are checked against it.
                Assert.True(changer.Lock(id1));

                IMTBChanger other = ObjectiveChanger(second.GetRoot(id2));
                MTBException refused = Assert.Throws<MTBException>(() => other.SetPosition(id2, 3, MTBCmdSetModes.Synchronous));
                // ErrorCode is cast to MTBExceptionCode so that the refusal is shown to come from
                // the lock and not from some other failure.
                Assert.Equal(MTBExceptionCode.WrongLockingID, (MTBExceptionCode)refused.ErrorCode);
                Assert.Throws<MTBException>(() => other.Lock(id2));
                // The refused move left the changer at position 1, where it was when the test
                // began.
                Assert.Equal(1, other.Position);

                first.Logout(id1);
                second.Logout(id2);
            }
        }

        [Fact]
        public void HeartbeatKeepsLiveClientsAndLogsOutDeadOnes()
        {
            // every millisecond, so that one falls between a login and the client's answering the heartbeat
            Action<string> fastHeartbeat = root =>
            {
                string config = Path.Combine(root, "bin", "MTBProviderConsole.exe.config");
                // The heartbeat drops from 5000 to 1; if the quoted text is not found, Replace
                // leaves the config unchanged.
                File.WriteAllText(config, File.ReadAllText(config).Replace("\"ClientHeartbeatTime\" value=\"5000\"", "\"ClientHeartbeatTime\" value=\"1\""));
            };
            using (var server = new ServerRun("", fastHeartbeat))
            {
                var live = new MTBConnection();
                var dead = new MTBConnection();
                string liveID, deadID;
                live.Login("en-US", out liveID);
                dead.Login("en-US", out deadID);
                // The dead client closes its connection without logging out, so only the heartbeat
                // can remove its id.
                dead.Close();
                // Two seconds gives the 1-ms heartbeat many rounds to find the closed client.
                Thread.Sleep(2000);

                Assert.NotNull(live.GetRoot(liveID));
                // The live connection asks about the dead id, so the failure comes from the server
                // dropping that id, not from a closed channel.
                MTBException gone = Assert.Throws<MTBException>(() => live.GetRoot(deadID));
                Assert.Equal(MTBExceptionCode.MTB_E_INVALIDCLIENTID, (MTBExceptionCode)gone.ErrorCode);
                live.Logout(liveID);
            }
        }

        [Fact]
        public void UniqueChannelStartServesUntilEnter()
        {
            using (var server = new ServerRun("37081"))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                Assert.Equal("1.0.0.0", connection.MTBVersion);
                Assert.NotNull(ObjectiveChanger(connection.GetRoot(id)));

                Assert.True(server.Stop());
                // The log under bin/log must record ShutDownMTB, which shows Stop went through the
                // server's shutdown.
                Assert.Contains("ShutDownMTB", File.ReadAllText(Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log")));
                // After Stop, a call through the old connection must fail; any exception type is
                // accepted.
                Assert.ThrowsAny<Exception>(() => connection.GetRoot(id));
            }
        }

        [Fact]
        public void ServerAfterAFailedStartStartsItsDevices()
        {
            // a device that cannot be made after the others were: the start fails and releases them
            Action<string> broken = root =>
            {
                string file = Path.Combine(root, "CommonAppData", "Active Configuration.xml");
                // An unknown device class is added before the closing Devices tag, so creating the
                // devices fails after the others were made.
                File.WriteAllText(file, File.ReadAllText(file).Replace("</Devices>", "<Device Class='MTBCtrlNoSuchDevice,MTBKernel' Name='Broken' DisplayName='Broken'/></Devices>"));
            };
            using (var failed = new ServerRun("", broken))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                // The failure shows up on GetRoot, not on Login, and Logout is still called
                // afterwards.
                Assert.Throws<MTBException>(() => connection.GetRoot(id));
                connection.Logout(id);
            }
            // A second run with the default configuration must start normally, so its root serves
            // MTBFocus after the failed run.
            using (var server = new ServerRun())
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                Assert.NotNull(connection.GetRoot(id).GetComponent("MTBFocus"));
                connection.Logout(id);
            }
        }

        [Fact]
        public void ServiceServesUntilStopped()
        {
            using (var service = new ServerRun(service: true))
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBChanger changer = ObjectiveChanger(connection.GetRoot(id));
                // Position 3 is set and read back before Stop, to show the service answers real
                // commands.
                changer.SetPosition(id, 3, MTBCmdSetModes.Synchronous);
                Assert.Equal(3, changer.Position);

                Assert.True(service.Stop());
                Assert.ThrowsAny<Exception>(() => connection.GetRoot(id));
            }
        }

        /// <summary>
        /// The manual parts of the dummy microscope's template and a Digiport on the Axio
        /// Imager's camera port, each as the editor adds it: the changers take the position they are set
        /// to by hand (the optovar's elements its optovars), the beam combiner, camera info and Digiport
        /// read as configured, the object is served.
        /// </summary>
        [Fact]
        public void ManualPartsAndTheDigiportAreSetAndRead()
        {
            using (CanServerRun run = new CanServerRun(CanServerRun.Template("DummyMicroscope", 1), CanServerRun.Template("MTBCtrlDevicePhoenix", 12, "CameraAdapter.Digiport")))
            {
                string id;
                IMTBRoot root = run.Login(out id);
                IMTBDevice manual = root.GetDeviceFullConfig("DummyMicroscope");
                // Each manual changer is set to 2 and read back with the same client id.
                foreach (string changerId in new[] { "MTBOptovarChanger", "MTB2TVCamerasChanger", "MTBSideportChanger", "MTBBaseportChanger", "MTBLampChanger" })
                {
                    IMTBChanger changer = (IMTBChanger)manual.GetComponent(changerId);
                    changer.SetPosition(id, (short)2, MTBCmdSetModes.Synchronous);
                    Assert.Equal(2, changer.Position);
                }
                IMTBOptovarChanger optovars = (IMTBOptovarChanger)manual.GetComponent("MTBOptovarChanger");
                // GetElement(1) is cast to IMTBOptovar, which throws InvalidCastException if that
                // element is not an optovar.
                Assert.Equal(1.6, ((IMTBOptovar)optovars.GetElement(1)).Magnification);
                Assert.IsAssignableFrom<IMTBLampChanger>(manual.GetComponent("MTBLampChanger"));
                Assert.Equal(488, ((IMTBBeamCombiner)manual.GetComponent("MTBBeamCombiner")).Wavelength);
                Assert.Equal("Camera 1", ((IMTBCameraInfo)manual.GetComponent("MTBCameraInfo")).CameraName);
                Assert.IsAssignableFrom<IMTBObject>(manual.GetComponent("MTBObject"));
                // The Digiport is fetched from the root's MTBCameraAdapter component, not from the
                // manual device.
                Assert.Equal(200.0, ((IMTBDigiport)root.GetComponent("MTBCameraAdapter")).FocalLength);
            }
        }
    }
}
