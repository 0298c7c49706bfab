/*
 * Connects a MicoIF interface board to the port controller. InitFromXML stores the UseResync flag
 * and clones the SVB_Mapping and ScanjobTriggers elements. Init finds the port controller and sets
 * the interface type and resync mode. When board detection finishes, InitMicoIf reads the board's
 * version and connectors, requests a user-port configuration and derives a condition list from it.
 * It then fills SvbKeyToRtIdMapping, which InitDeviceFromHardware, the value-changed subscriptions
 * and every IMTBRTPortDevice method depend on, so these see ports only after InitMicoIf has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using log4net;
using Interop.RTServerLib;
using Interop.RTWrapperLib;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Port controller device for MicoIF
    /// </summary>
    public class MTBRTCtrlDeviceMicoIF : MTBRTCtrlRTWrapperDevice, IMTBRTPortDevice
    {
        #region Static members
        /// <summary>
        /// One logger for the whole class, keyed by the declaring type; every message is prefixed
        /// with this instance's ToString().
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region members
        /// <summary>
        /// map key from SVB_Mapping (from ExperimentMTBRTKernelCtrl.xml) to READIT id 
        /// </summary>
        private readonly Dictionary<string, string> SvbKeyToRtIdMapping;

        /// <summary>
        /// Set in Init, which throws if the component is missing. InitDeviceFromHardware registers
        /// ports on it and OnValuesChanged forwards values to it; it is null until Init runs, which
        /// OnValuesChanged checks for.
        /// </summary>
        private MTBRTCtrlPortsController m_Controller;

        /// <summary>
        /// False unless a UseResync element parses as a boolean; Init passes it to
        /// RTWrapperManager.SetResync.
        /// </summary>
        private bool m_UseResync;
        #endregion

        #region constructor
        /// <summary>
        /// Starts with an empty key mapping and the application name define "MicoIF"; InitMicoIf
        /// later replaces that define with the detected board type's string.
        /// </summary>
        public MTBRTCtrlDeviceMicoIF(MTBCtrlRoot root)
            : base(root)
        {
            SvbKeyToRtIdMapping = new Dictionary<string, string>();

            m_IsCan29 = false;
            m_ApplicationNameDefine = "MicoIF";
            m_UseResync = false;
        }
        #endregion

        #region properties

        /// <summary>
        /// Deep copy of the SVB_Mapping element, or null when the configuration has none.
        /// InitMicoIf filters it by conditions and walks it to rebuild SvbKeyToRtIdMapping.
        /// </summary>
        protected XmlNode SvbKeyToRtIdNode { get; set; }
        /// <summary>
        /// Deep copy of the ScanjobTriggers element; while it is null, OnHardwareTreePrepareEvent
        /// leaves trigger properties untouched.
        /// </summary>
        protected XmlNode ScanjobTriggerNode { get; set; }

        #endregion

        #region virtual methods
        /// <summary>
        /// A null node returns at once, so the base class is not configured either. A missing
        /// UseResync element keeps the current value, which is false after construction. The base
        /// call comes last, after this class has read its own elements.
        /// </summary>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
            {
                return;
            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug(this + "InitFromXML()");
            }

            if (node["UseResync"] != null)
            {
                // Boolean.TryParse accepts only "true"/"false" (case-insensitive, surrounding
                // whitespace allowed); for example "1" or "yes" leaves resync off.
                if (!Boolean.TryParse(node["UseResync"].InnerText, out m_UseResync))
                {
                    m_UseResync = false;
                }
            }

            if (node["SVB_Mapping"] != null)
            {
                // XmlNode.Clone copies the whole subtree, so the stored node does not depend on
                // the configuration document it came from.
                SvbKeyToRtIdNode = (XmlNode)node["SVB_Mapping"].Clone();
            }
            else
            {
                // Only logged; initialization continues with SvbKeyToRtIdNode left null.
                Log.Error(this + "InitFromXML(): no \"SVB_Mapping\" entry found.");
            }

            if (node["ScanjobTriggers"] != null)
            {
                ScanjobTriggerNode = (XmlNode)node["ScanjobTriggers"].Clone();
            }

            base.InitFromXML(node, toCompare);
        }

        /// <summary>
        /// Order matters: the port controller must be found before base.Init configures the kernel.
        /// Afterwards the interface type and resync mode are pushed to the wrapper manager;
        /// failures there are logged but do not stop initialization.
        /// </summary>
        public override void Init()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(this + "Init()");
            }

            Log.Info(String.Concat(this, "Init(): card unique name: \"", UniqueName, "\"."));

            // Looked up by name in the full configuration; a component of another type makes the
            // cast throw InvalidCastException.
            m_Controller = (MTBRTCtrlPortsController)GetComponentFullConfig("MTBRTPortsController");
            if (m_Controller == null)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
                    new object[] { "Device \"" + Name + "\" : Component \"MTBRTPortsController\" missing" });
            }

            // now let's configure rtkernel
            base.Init();

            // Any "hs" in the lower-cased unique name selects the HS type; for example "MicoIF_HS"
            // becomes "micoif_hs", which matches, while "MicoIF_1" does not.
            if (!RTWrapperManager.SetInterfaceType(
                UniqueName.ToLower().Contains("hs") == true ? RtInterfaceType.MicoIfHs : RtInterfaceType.MicoIf))
            {
                Log.Error(String.Concat(this, "Init(): failed to set interface type to ", RtInterfaceType.MicoIf, " !"));
            }

            if (!RTWrapperManager.SetResync(m_UseResync))
            {
                Log.Error(String.Concat(this, "Init(): failed to UseResync to " + m_UseResync.ToString() + " !"));
            }
        }

        /// <summary>
        /// Returns base.Connect()'s result unchanged and only adds logging around it.
        /// </summary>
        public override Boolean Connect()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(this + "Connect()");
            }

            Boolean connectResult = base.Connect();
            if (!connectResult)
            {
                Log.Error(this + "Connect(): base.Connect() failed!");
            }

            // if one of the connects failed -> propagate failure
            if (!connectResult)
            {
                Log.Error(this + "Connect(): connect failed!");
                return connectResult;
            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug(this + "Connect(): connect succeeded.");
            }

            return connectResult;
        }

        /// <summary>
        /// Undoes the ValueChanged subscriptions made in OnHardwareTreeBuildDoneEvent, but only
        /// while the wrapper manager reports the hardware tree as built. base.Disconnect runs in
        /// the finally block even after an exception, and its return value is discarded. The method
        /// returns true only if the unsubscribe step finished without throwing.
        /// </summary>
        public override Boolean Disconnect()
        {
            bool retValue = false;
            try
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(this + "Disconnect()");
                }

                if (RTWrapperManager.IsHardwareTreeBuild)
                {
                    foreach (KeyValuePair<string, string> pair in SvbKeyToRtIdMapping)
                    {
                        MTBRTCtrlRTWrapperManager.RtIoObject rtObject = RTWrapperManager.GetRtIoObject(pair.Value);
                        if (rtObject != null)
                        {
                            rtObject.ValueChanged -= RTIoObjectOnValueChanged;
                        }
                    }
                }

                retValue = true;
            }
            catch (Exception e)
            {
                Log.Error(String.Concat(this, "Disconnect(): caused exception: '", e.Message, "'!"));
            }
            finally
            {
                base.Disconnect();
            }
            return retValue;
        }

        /// <summary>
        /// Returns base's result unchanged and registers ports only when it is true. Makes sure the
        /// server has a card named "MicoIF", then for each mapping entry with non-empty key and id
        /// classifies the RT object. Triggers become digital ports with a digital server channel,
        /// DACs become analog outputs and ADCs analog inputs, each with an analog channel. Switches
        /// only get a digital controller port. Other object types, or ids the manager cannot
        /// resolve, are skipped.
        /// </summary>
        protected override bool InitDeviceFromHardware()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(this + "InitDeviceFromHardware()");
            }

            // base.InitDeviceFromHardware() must return true to ensure that
            // instrument is not set to UnInit state.
            bool result = base.InitDeviceFromHardware();
            if (result)
            {
                // Normally here we would add ouput and input channels to an MicoIF card and initialize these channels!
                // This implementation is different. We take a possibly 'empty' or incomplete IO card and add all channels we need.
                ZiIOChannelsManager otfIoChannelsManager = RTServer.IOChannelsManager;
                // Stays null when the server has no IO channels manager; ports are then still
                // added to the controller, but no server channels are created.
                IZiIOCard micoIfCard = null;
                if (otfIoChannelsManager != null)
                {
                    if (!otfIoChannelsManager.HasIoCardWithKey("MicoIF"))
                    {
                        otfIoChannelsManager.AddIoCard("MicoIF");
                    }
                    micoIfCard = otfIoChannelsManager.GetIoCardWithName("MicoIF");
                }

                // retrieve READIT object names out of SvbKeyToRtIdMapping
                foreach (KeyValuePair<string, string> pair in SvbKeyToRtIdMapping)
                {
                    // Entries with an empty SVB key or RT id register nothing.
                    if (!String.IsNullOrEmpty(pair.Key) && !String.IsNullOrEmpty(pair.Value))
                    {
                        MTBRTCtrlRTWrapperManager.RtIoObject rtObject = RTWrapperManager.GetRtIoObject(pair.Value);
                        MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = rtObject as MTBRTCtrlRTWrapperManager.RtIoTrigger;
                        // The input flag is true unless the port mode is Out or InOut. For
                        // example, mode Out gives a non-input controller port and a DigitalOut
                        // channel, and mode In gives an input port and a DigitalIn channel; InOut
                        // is treated as output in both places.
                        if (rtTrigger != null)
                        {
                            // add port to port controller
                            ((IMTBRTPortControllerManagement)m_Controller).AddPort(MTBRTPort.MTBRTPortType.Digital, pair.Key, rtTrigger.PortMode != enumRtIOPortMode.eRtIOPortMode_Out && rtTrigger.PortMode != enumRtIOPortMode.eRtIOPortMode_InOut);

                            // add channel to server side we need to add it
                            if (micoIfCard != null)
                            {
                                // Checking the key first means a repeated call does not add the
                                // same channel twice.
                                if (!micoIfCard.HasChannelWithKey(pair.Key))
                                {
                                    // The card fetched by the name "MicoIF" must implement
                                    // IZiMicoIF, otherwise this cast throws InvalidCastException.
                                    IZiMicoIF micoIf = (IZiMicoIF)micoIfCard;
                                    // Passes the trigger's own index, its port's index and its
                                    // mask, in that order, each cast to int.
                                    micoIf.AddChannel(pair.Key, (rtTrigger.PortMode == enumRtIOPortMode.eRtIOPortMode_Out || rtTrigger.PortMode == enumRtIOPortMode.eRtIOPortMode_InOut) ? ZiIOChannelType.ziIOChannelTypeDigitalOut : ZiIOChannelType.ziIOChannelTypeDigitalIn, (int)rtTrigger.Index, (int)rtTrigger.Port.Index, (int)rtTrigger.Mask, false, true);
                                    try
                                    {
                                        // Only triggers keep a reference to their server channel;
                                        // if fetching it throws, the error is logged and the loop
                                        // moves on to the next entry.
                                        rtTrigger.RTServerChannel = (ZiMicoIFChannel)micoIfCard.GetChannel(pair.Key);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Error(String.Concat(this, "InitDeviceFromHardware() caused exception while adding channel \"", pair.Key, "\" : \"", e.Message, "\"!"));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A DAC is registered as an analog port with the input flag false.
                            MTBRTCtrlRTWrapperManager.RtIoDac rtDac = rtObject as MTBRTCtrlRTWrapperManager.RtIoDac;
                            if (rtDac != null)
                            {
                                // add port to port controller
                                ((IMTBRTPortControllerManagement)m_Controller).AddPort(MTBRTPort.MTBRTPortType.Analog, pair.Key, false);

                                // add channel to server side we need to add it
                                if (micoIfCard != null)
                                {
                                    // Analog channels get the object's index, zeros for the port
                                    // and mask arguments, and the DAC's own min and max values.
                                    if (!micoIfCard.HasChannelWithKey(pair.Key))
                                    {
                                        ((IZiMicoIF)micoIfCard).AddChannel(pair.Key, ZiIOChannelType.ziIOChannelTypeAnalogOut, (int) rtDac.Index, 0, 0, rtDac.MinValue, rtDac.MaxValue);
                                    }
                                }
                            }
                            else
                            {
                                // An ADC is registered as an analog port with the input flag true,
                                // and gets an AnalogIn channel with its own range.
                                MTBRTCtrlRTWrapperManager.RtIoAdc rtAdc = rtObject as MTBRTCtrlRTWrapperManager.RtIoAdc;
                                if (rtAdc != null)
                                {
                                    // add port to port controller
                                    ((IMTBRTPortControllerManagement)m_Controller).AddPort(MTBRTPort.MTBRTPortType.Analog, pair.Key, true); // ADC is exclusively an input port

                                    // add channel to server side we need to add it
                                    if (micoIfCard != null)
                                    {
                                        if (!micoIfCard.HasChannelWithKey(pair.Key))
                                        {
                                            ((IZiMicoIF)micoIfCard).AddChannel(pair.Key, ZiIOChannelType.ziIOChannelTypeAnalogIn, (int)rtAdc.Index, 0, 0, rtAdc.MinValue, rtAdc.MaxValue);
                                        }
                                    }
                                }
                                else if (rtObject is MTBRTCtrlRTWrapperManager.RtIoSwitch)
                                {
                                    // add port to port controller
                                    ((IMTBRTPortControllerManagement)m_Controller).AddPort(MTBRTPort.MTBRTPortType.Digital, pair.Key, false); // this is never a input port, but usefull for testing
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds only debug logging before delegating to the base implementation.
        /// </summary>
        public override Boolean InitFromHardware()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(this + "InitFromHardware()");
            }

            return base.InitFromHardware();
        }

        /// <summary>
        /// Fails only if base fails. While the device is Available or Simulated, it removes every
        /// component in the full configuration whose ConfigurationHasChanged flag is set. It still
        /// returns true when nothing is removed or when accessibility was cleared.
        /// </summary>
        public override Boolean FinishInitialization()
        {
            if (!base.FinishInitialization())
            {
                return false;
            }

            // remove all non configured components out of the assembly
            if ((m_Accessibility & (MTBAccessibility.Available|MTBAccessibility.Simulated)) != 0)
            {
                // cleanup complete config

                ArrayList removeList = new ArrayList();

                // IDs are collected first and removed in a second pass, so removing components
                // cannot shift the indexes this loop is still reading.
                for (int i = 0; i < GetComponentCountFullConfig(); i++)
                {
                    MTBCtrlComponent component = (MTBCtrlComponent)GetComponentFullConfig(i);
                    if (component.ConfigurationHasChanged)
                    {
                        removeList.Add(component.ID);
                    }
                }

                for (int i = 0; i < removeList.Count; i++)
                {
                    string str = (string)removeList[i];
                    RemoveComponent(str);
                }
            }
            return true;
        }


        /// <summary>
        /// Only logging sits inside the try, and base.Dispose runs in the finally block, so a
        /// logging exception cannot stop disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(this + "Dispose()");
                }
            }
            catch (Exception e)
            {
                Log.Error(String.Concat(this, "Dispose() caused exception: '", e.Message, "'!"));
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// After base handling, board 0 is queried once with its result ignored. The board with the
        /// configured number must then exist and be PCIeG1 or MicoIfHs for InitMicoIf to run. In
        /// any other case Available and Simulated are cleared and ConfigurationHasChanged is set;
        /// with both bits cleared, a later FinishInitialization skips its component cleanup.
        /// </summary>
        public override void OnInterfaceBoardDetectionDone(Object sender, EventArgs e)
        {
            base.OnInterfaceBoardDetectionDone(sender, e);

            // there must always be at least one interface board
            MTBRTRTSConnection.IInterfaceBoard firstBoard = default(MTBRTRTSConnection.IInterfaceBoard);
            // just adding to map (see implementation)
            RTWrapperManager.GetInterfaceBoardInfo(0, out firstBoard);

            // we will only accept the configured board number here
            if (RTWrapperManager.GetInterfaceBoardInfo(LvdsConfig.ConfiguredInterfaceBoardNumber, out firstBoard))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(String.Concat(this, "OnInterfaceBoardDetectionDone(): Found i/o card: \"", firstBoard.InterfaceBoardType.ToString(), "\"."));
                }

                if (firstBoard.InterfaceBoardType == enumInterfaceType.eInterfacePCIeG1 || firstBoard.InterfaceBoardType == enumInterfaceType.eInterfaceMicoIfHs)
                {
                    InitMicoIf(firstBoard);
                }
                else
                {
                    String errMsg = String.Concat("interface board with board number '", LvdsConfig.ConfiguredInterfaceBoardNumber, "' is of type '", firstBoard.InterfaceBoardType, "' but type '", enumInterfaceType.eInterfacePCIeG1, "' is needed!");
                    Log.Error(String.Concat(this, "OnInterfaceBoardConnectionDone(): ", errMsg));

                    // remove accessibility
                    m_Accessibility &= ~(MTBAccessibility.Available|MTBAccessibility.Simulated);
                    ConfigurationHasChanged = true;
                }
            }
            else
            {
                String errMsg = String.Concat("no interface board with board number '", LvdsConfig.ConfiguredInterfaceBoardNumber, "' found!");
                Log.Error(String.Concat(this, "OnInterfaceBoardConnectionDone(): ", errMsg));

                // remove accessibility
                m_Accessibility &= ~(MTBAccessibility.Available|MTBAccessibility.Simulated);
                ConfigurationHasChanged = true;
            }
        }

        /// <summary>
        /// Records versions and names from the board. For non-HS boards it builds a descriptive
        /// application name and requests a user-port configuration; the condition list comes from
        /// that board state. The condition list is applied before the RT objects are added and
        /// registered, and again to SvbKeyToRtIdNode before it is walked. The mapping is cleared
        /// first because Dictionary.Add throws on a duplicate key when detection runs again.
        /// </summary>
        private void InitMicoIf(MTBRTRTSConnection.IInterfaceBoard boardInfo)
        {
            List<string> conditionsList = new List<string>();

            // The hardware version becomes the application version and the string form is left
            // empty, while the FPGA version becomes the BIOS version.
            m_ApplicationVersion = (float)boardInfo.VersionHadware;
            m_ApplicationVersionString = String.Empty;
            m_ApplicationNameDefine = MTBRTRTSConnection.ConvertToString(boardInfo.InterfaceBoardType);

            m_BiosVersion = (float)boardInfo.VersionFPGA;
            // The "#.0" format always shows one decimal and drops a leading zero: 3 gives "3.0",
            // 0.5 gives ".5", 12.34 gives "12.3".
            m_BiosVersionString = m_BiosVersion.ToString("#.0");

            // The name starts as the board type string; the non-HS branch then appends to it,
            // while an HS board keeps just the type string.
            m_ApplicationName = m_ApplicationNameDefine;

            if (boardInfo.InterfaceBoardType != enumInterfaceType.eInterfaceMicoIfHs)  // the user port settings are identically for MicoIf
            {
                enumUserPortConnection userPortConnection = boardInfo.UserPortConnection;
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("{0}InitMicoIf(): userPortConnection: 0x{1:x} ({2}).", this, userPortConnection, MTBRTRTSConnection.ConvertToString(userPortConnection));
                    Log.DebugFormat("{0}InitMicoIf(): original userPortConfiguration: 0x{1:x} ({2}).", this, boardInfo.UserPortConfiguration, MTBRTRTSConnection.ConvertToString(boardInfo.UserPortConfiguration));
                }

                // A worked example: a board with analog ports, the ISG adapter and the front
                // 26-pin and rear 15-pin connectors gets "<type> Standard + ISG adapter; FP26 RP15
                // connected".
                if ((userPortConnection & enumUserPortConnection.eHasAnalogPorts) == enumUserPortConnection.eHasAnalogPorts)
                {
                    m_ApplicationName += " Standard";
                }
                else
                {
                    m_ApplicationName += " LowCost "; // white space, because otherwise time is interpreted as a comment
                }

                if ((userPortConnection & enumUserPortConnection.eRearPortISGAdapter) == enumUserPortConnection.eRearPortISGAdapter)
                {
                    m_ApplicationName += " + ISG adapter";
                }

                if ((userPortConnection & enumUserPortConnection.eRearPortUserPortAdapter) == enumUserPortConnection.eRearPortUserPortAdapter)
                {
                    m_ApplicationName += " + User port adapter";
                }
                m_ApplicationName += ";";

                string availableConnectors = String.Empty;
                if ((userPortConnection & enumUserPortConnection.eFrontPortConnectedSubHd26) == enumUserPortConnection.eFrontPortConnectedSubHd26)
                {
                    availableConnectors += " FP26";
                }

                if ((userPortConnection & enumUserPortConnection.eRearPortConnectedSubHd15) == enumUserPortConnection.eRearPortConnectedSubHd15)
                {
                    availableConnectors += " RP15";
                }

                if ((userPortConnection & enumUserPortConnection.eRearPortISGConnectedSubHd26) == enumUserPortConnection.eRearPortISGConnectedSubHd26)
                {
                    availableConnectors += " ISG26";
                }

                if ((userPortConnection & enumUserPortConnection.eRearPortISGConnectedSubHd44) == enumUserPortConnection.eRearPortISGConnectedSubHd44)
                {
                    availableConnectors += " ISG44";
                }

                // With no connector flag set, the name ends in "; nothing connected".
                if (availableConnectors.Length < 1)
                {
                    availableConnectors = " nothing";
                }
                m_ApplicationName += availableConnectors;
                m_ApplicationName += " connected";

                // The base request always has these two bits. ISG 44-pin and front 26-pin each add
                // the same digital group setup (groups 1, 2 and 4 as outputs, group 3 as input).
                // ISG 26-pin adds the rear ADC, fast ADC and rear DAC bits. For example, front 26
                // plus ISG 26 requests all seven bits besides the base two.
                enumUserPortConfiguration userPortConfig = (enumUserPortConfiguration.eUserPortPCIeG1AddToLsm | // normal lsm spare input connected to REARPORT 15pin Connectors  active
                                    enumUserPortConfiguration.eUserPortPCIeG1DacOnFrontPort); // normal lsm spare analog out connected to REARPORT 15pin Connectors  active

                if ((userPortConnection & enumUserPortConnection.eRearPortISGConnectedSubHd44) != 0)
                {
                    userPortConfig |= (enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup1IsOutput |
                                        enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup2IsOutput |
                                        enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup3IsInput |
                                        enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup4IsOutput);
                }
                if ((userPortConnection & enumUserPortConnection.eRearPortISGConnectedSubHd26) != 0)
                {
                    userPortConfig |= (enumUserPortConfiguration.eUserPortPCIeG1AdcOnRearPort |
                                        enumUserPortConfiguration.eUserPortPCIeG1FastAdc |
                                        enumUserPortConfiguration.eUserPortPCIeG1DacOnRearPort);
                }
                if ((userPortConnection & enumUserPortConnection.eFrontPortConnectedSubHd26) != 0)
                {
                    userPortConfig |= (enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup1IsOutput |
                                        enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup2IsOutput |
                                        enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup3IsInput |
                                        enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup4IsOutput);
                }

                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("{0}InitMicoIf(): Try to enable: 0x{1:x} ({2}).", this, userPortConfig, MTBRTRTSConnection.ConvertToString(userPortConfig));
                }

                // Written and then read back. The logging and all condition checks below use the
                // read-back value, so they reflect what the board reports as enabled rather than
                // what was requested.
                boardInfo.UserPortConfiguration = userPortConfig;

                userPortConfig = boardInfo.UserPortConfiguration;
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("{0}InitMicoIf(): Enabled: 0x{1:x} ({2}).", this, userPortConfig, MTBRTRTSConnection.ConvertToString(userPortConfig));
                }

                // "ISGDigital" is added only if digital group 4 came back as an output.
                if ((boardInfo.UserPortConfiguration & enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup4IsOutput) != 0)
                {
                    conditionsList.Add("ISGDigital");
                }

                // The check is case-sensitive. For names containing "Castor", both analog
                // conditions depend only on the board reporting analog ports. For other names,
                // each analog condition depends on the rear DAC or rear ADC bit in the read-back
                // configuration.
                if (UniqueName.Contains("Castor"))
                {
                    // for castor only analog ports on front
                    if ((userPortConnection & enumUserPortConnection.eHasAnalogPorts) != 0)
                    {
                        conditionsList.Add("ISGAnalogOut");
                        conditionsList.Add("ISGAnalogIn");
                    }
                }
                else
                {
                    // the rest is the standard setting
                    if ((boardInfo.UserPortConfiguration & enumUserPortConfiguration.eUserPortPCIeG1DacOnRearPort) != 0)
                    {
                        conditionsList.Add("ISGAnalogOut");
                    }


                    if ((boardInfo.UserPortConfiguration & enumUserPortConfiguration.eUserPortPCIeG1AdcOnRearPort) != 0)
                    {
                        conditionsList.Add("ISGAnalogIn");
                    }                    
                }
            }
            else  // MicoIfHS
            {
                // HS boards skip the user-port handling entirely and get this single condition.
                conditionsList.Add("RearPortAdapter3");
            }

            // apply use conditions
            UseConditions(conditionsList);

            // RtObjectsNode comes from the base class; its objects are added to the configuration
            // and then registered with the wrapper manager, before the mapping is built.
            AddRtIoObjectsConfigXML(RtObjectsNode);
            AddRtObjectsToRtWrapperManager();

            // use information stored with rtkernel/Port_Specific because they depend on the boards real state and not on the instrument configuration
            UseConditions(SvbKeyToRtIdNode, conditionsList);

            // now build the mapping between the keys used in the instrument object and the keys used in the original xml
            SvbKeyToRtIdMapping.Clear();
            // The boolean result is not used here; the walk fills SvbKeyToRtIdMapping and requests
            // each referenced RT id.
            BuildSvbMap(SvbKeyToRtIdNode);


        }

        /// <summary>
        /// Replaces the base handler with no action, so the base implementation is not called for
        /// this event.
        /// </summary>
        public override void OnDeviceDetectionDoneEvent(Object sender, EventArgs e)
        {
            // do nothing
        }

        /// <summary>
        /// For every trigger id the wrapper manager lists, it looks for a ScanjobTrigger child
        /// whose RtId attribute equals the trigger's RtId. The first match is passed to
        /// InitTriggerProperties; later duplicates are ignored because of the break, and triggers
        /// without a match keep their properties. Each ScanjobTrigger element needs an RtId
        /// attribute: without it the attribute indexer returns null and reading InnerText throws.
        /// </summary>
        public override void OnHardwareTreePrepareEvent(Object sender, EventArgs e)
        {
            if (ScanjobTriggerNode == null)
            {
                return;
            }
            // set trigger properties
            // what is it:
            // a list of rt trigger ids
            // one for each defined rt trigger at "ScanjobTriggers" configuration
            // we need to find the right ones
            // this will later result in the valid properties!


            // select all triggers that exist
            List<string> triggerIdList;
            RTWrapperManager.GetNameRtTriggers(out triggerIdList);

            foreach (string rtId in triggerIdList)
            {
                MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger =
                    RTWrapperManager.GetRtIoObject(rtId) as MTBRTCtrlRTWrapperManager.RtIoTrigger;

                if (rtTrigger != null)
                {
                    foreach (XmlNode inputNode in ScanjobTriggerNode)
                    {
                        if (inputNode.Name != "ScanjobTrigger")
                            continue;

                        // the id of the rt trigger the config is for
                        string configuredRtId = inputNode.Attributes["RtId"].InnerText;
                        // Ordinal, case-sensitive string comparison.
                        if (configuredRtId == rtTrigger.RtId)
                        {
                            rtTrigger.InitTriggerProperties(inputNode);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes after the base handling to every mapped RT object the manager can resolve;
        /// Disconnect removes these same subscriptions.
        /// </summary>
        public override void OnHardwareTreeBuildDoneEvent(Object sender, EventArgs e)
        {
            base.OnHardwareTreeBuildDoneEvent(sender, e);

            // connect server events
            foreach (KeyValuePair<string, string> pair in SvbKeyToRtIdMapping)
            {
                MTBRTCtrlRTWrapperManager.RtIoObject rtObject =
                    RTWrapperManager.GetRtIoObject(pair.Value);
                if (rtObject != null)
                {
                    rtObject.ValueChanged += RTIoObjectOnValueChanged;
                }

            }
        }


        #endregion //virtual methods

        #region event handling
        /// <summary>
        /// Ignores events whose sender is not an RtIoObject or whose arguments are not
        /// ValueChangedEventArgs; otherwise it forwards the object's RtId with the new value and
        /// time stamp.
        /// </summary>
        private void RTIoObjectOnValueChanged(object sender, EventArgs eventArgs)
        {
            // react on events around the rt interface
            MTBRTCtrlRTWrapperManager.RtIoObject rtObject = sender as MTBRTCtrlRTWrapperManager.RtIoObject;
            MTBRTCtrlRTWrapperManager.ValueChangedEventArgs valueChangedEventArgs = eventArgs as MTBRTCtrlRTWrapperManager.ValueChangedEventArgs;

            if (rtObject != null && valueChangedEventArgs != null)
            {
                OnValuesChanged(rtObject.RtId, valueChangedEventArgs.NewValue, valueChangedEventArgs.TimeStamp);
            }
        }

        /// <summary>
        /// Translates the RT id back into a port key with a linear search of the mapping; if
        /// several keys share one RT id, the first one found in the dictionary's enumeration wins.
        /// For example, with "keyA"→"rt7", an event from rt7 reaches the controller as keyA, while
        /// an unmapped rt9 is forwarded as "rt9". A null key or value is dropped without logging.
        /// </summary>
        private void OnValuesChanged(string portKey, object newValue, object timeStamp)
        {
            if (portKey != null && newValue != null)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(this + "OnValueChanged(): port '" + portKey + "' has changed to '" + newValue + "'.");
                }

                if (m_Controller != null)
                {
                    string newPortKey = String.Empty;
                    foreach (KeyValuePair<string, string> pair in SvbKeyToRtIdMapping)
                    {
                        if (pair.Value == portKey)
                        {
                            newPortKey = pair.Key;
                            break;
                        }
                    }


                    if (String.IsNullOrEmpty(newPortKey))
                    {
                        newPortKey = portKey;
                    }

                    ((IMTBRTPortControllerManagement)m_Controller).OnValueChanged(newPortKey, newValue, timeStamp);
                }
            }
        }
        #endregion //event handling

        #region IMTBRTPortDevice Members

        public bool SetPortValue(String portKey, Object newValue)
        {
            MTBRTCtrlRTWrapperManager.RtIoObject rtObject = GetRtIoObject(portKey);
            if (rtObject != null)
            {
                if (rtObject is MTBRTCtrlRTWrapperManager.RtIoTrigger)
                {
                    (rtObject as MTBRTCtrlRTWrapperManager.RtIoTrigger).Value = Convert.ToBoolean(newValue);
                    return true;
                }
                if (rtObject is MTBRTCtrlRTWrapperManager.RtIoSwitch)
                {
                    (rtObject as MTBRTCtrlRTWrapperManager.RtIoSwitch).Value = Convert.ToBoolean(newValue);
                    return true;
                }
                if (rtObject is MTBRTCtrlRTWrapperManager.RtIoDac)
                {
                    (rtObject as MTBRTCtrlRTWrapperManager.RtIoDac).Value = Convert.ToDouble(newValue);
                    return true;
                }
                string msg = String.Concat(this, "SetPortValue(): port of type \"", rtObject.GetType(), "\"not implemented now.!");
                Log.Warn(msg);
            }
            return false;
        }

        /// <summary>
        /// Returns the live value for triggers, DACs, switches and ADCs. An unknown key or any
        /// other object type logs a warning and returns null.
        /// </summary>
        public Object GetPortValue(string portKey)
        {
            object retValue = null;

            MTBRTCtrlRTWrapperManager.RtIoObject rtObject = GetRtIoObject(portKey);
            if (rtObject == null)
            {
                string msg = String.Concat(this, "GetPortValue() port \"", portKey, "\" is not supported!");
                Log.Warn(msg);
            }
            else if (rtObject is MTBRTCtrlRTWrapperManager.RtIoTrigger)
            {
                retValue = (rtObject as MTBRTCtrlRTWrapperManager.RtIoTrigger).Value;
            }
            else if (rtObject is MTBRTCtrlRTWrapperManager.RtIoDac)
            {
                retValue = (rtObject as MTBRTCtrlRTWrapperManager.RtIoDac).Value;
            }
            else if (rtObject is MTBRTCtrlRTWrapperManager.RtIoSwitch)
            {
                retValue = (rtObject as MTBRTCtrlRTWrapperManager.RtIoSwitch).Value;
            }
            else if (rtObject is MTBRTCtrlRTWrapperManager.RtIoAdc)
            {
                retValue = (rtObject as MTBRTCtrlRTWrapperManager.RtIoAdc).Value;
            }
            else
            {
                string msg = String.Concat(this, "GetPortValue() port of type \"", rtObject.GetType(), "\"not implemented now.!");
                Log.Warn(msg);
            }
            return retValue;
        }

        /// <summary>
        /// Only DACs and ADCs have a range. In every other case both out values stay null and the
        /// method returns false after a warning.
        /// </summary>
        public bool GetValueRange(String portKey, out Object minValue, out Object maxValue)
        {
            MTBRTCtrlRTWrapperManager.RtIoObject rtObject = GetRtIoObject(portKey);
            minValue = maxValue = null;
            if (rtObject == null)
            {
                string msg = String.Concat(this, "GetPortValue() port \"", portKey, "\" is not supported!");
                Log.Warn(msg);
                return false;
            }

            if (rtObject is MTBRTCtrlRTWrapperManager.RtIoDac)
            {
                MTBRTCtrlRTWrapperManager.RtIoDac dac = (rtObject as MTBRTCtrlRTWrapperManager.RtIoDac);
                minValue = dac.MinValue;
                maxValue = dac.MaxValue;

                return true;
            }

            if (rtObject is MTBRTCtrlRTWrapperManager.RtIoAdc)
            {
                MTBRTCtrlRTWrapperManager.RtIoAdc adc = (rtObject as MTBRTCtrlRTWrapperManager.RtIoAdc);
                minValue = adc.MinValue;
                maxValue = adc.MaxValue;

                return true;
            }

            string msgEnd = String.Concat(this, "GetValueRange() port of type \"", rtObject.GetType(), "\"not implemented now.!");
            Log.Warn(msgEnd);
            return false;
        }

        /// <summary>
        /// The port key is not used: the one wrapper-manager-wide frequency is changed, which
        /// affects every port, and the method always returns true.
        /// </summary>
        public bool SetPollingFrequency(string portKey, MTBRTPortPollingFrequency newValue)
        {
            RTWrapperManager.PollingFrequency = newValue;
            return true;
        }

        public MTBRTPortPollingFrequency GetPollingFrequency(string portKey)
        {
            // always return the controllers polling frequency as we don't support different polling frequency for each port
            return RTWrapperManager.PollingFrequency;
        }

        /// <summary>
        /// Sets the flag on the single RT object behind the key; an unknown key logs a warning and
        /// returns false.
        /// </summary>
        public bool SetThrowEventsDuringTriggeredExperiments(string portKey, bool newValue)
        {
            // forward to rt object
            MTBRTCtrlRTWrapperManager.RtIoObject rtObject = GetRtIoObject(portKey);
            if (rtObject == null)
            {
                string msg = String.Concat(this, "SetThrowEventsDuringTriggeredExperiments() port \"", portKey, "\" is not supported!");
                Log.Warn(msg);
                return false;
            }

            rtObject.ThrowEventsDuringTriggeredExperiments = newValue;
            return true;
        }

        /// <summary>
        /// Returns false both for an unknown key and for a flag that is off, so callers cannot tell
        /// these cases apart from the result alone.
        /// </summary>
        public bool GetThrowEventsDuringTriggeredExperiments(string portKey)
        {
            MTBRTCtrlRTWrapperManager.RtIoObject rtObject = GetRtIoObject(portKey);
            if (rtObject == null)
            {
                string msg = String.Concat(this, "GetThrowEventsDuringTriggeredExperiments() port \"", portKey, "\" is not supported!");
                Log.Warn(msg);
                return false;
            }
            return rtObject.ThrowEventsDuringTriggeredExperiments;
        }


        #endregion

        #region misc
        /// <summary>
        /// Walks the tree depth first. Any node, including the root, that has both an RtId and a
        /// PortKey child element adds PortKey→RtId, using the elements' InnerXml. For example,
        /// &lt;P&gt;&lt;RtId&gt;rt7&lt;/RtId&gt;&lt;PortKey&gt;keyA&lt;/PortKey&gt;&lt;/P&gt; maps
        /// "keyA" to "rt7" and requests "rt7". A repeated PortKey makes Dictionary.Add throw
        /// ArgumentException. A null argument falls back to SvbKeyToRtIdNode.
        /// </summary>
        private bool BuildSvbMap(XmlNode svbNode = null)
        {
            bool result = true;

            if (svbNode == null)
            {
                svbNode = SvbKeyToRtIdNode;
            }

            XmlElement svbRtIdNode = svbNode["RtId"];
            XmlElement svbPortKeyNode = svbNode["PortKey"];
            if (svbRtIdNode != null && svbPortKeyNode != null)
            {
                SvbKeyToRtIdMapping.Add(svbPortKeyNode.InnerXml, svbRtIdNode.InnerXml);
                // used for connection checks
                AddRtIoObjectConfigRequest(svbRtIdNode.InnerXml);
            }

            foreach (XmlNode childNode in svbNode)
            {
                if (childNode != null)
                {
                    result &= BuildSvbMap(childNode);
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves a port key to its RT object through the mapping. It returns null when the key
        /// is unmapped or mapped to an empty id, and Dictionary.TryGetValue throws
        /// ArgumentNullException for a null key.
        /// </summary>
        private MTBRTCtrlRTWrapperManager.RtIoObject GetRtIoObject(string svbKey)
        {
            string rtKey;
            // get rt key
            if (SvbKeyToRtIdMapping.TryGetValue(svbKey, out rtKey) == true && rtKey != null && !String.IsNullOrEmpty(rtKey))
            {
                return RTWrapperManager.GetRtIoObject(rtKey);
            }
            return null;
        }
        #endregion

    }
}
