/*
 * Runs an ExpressCard interface board through the RT wrapper manager and publishes its digital RT
 * IO triggers and switches as ports of the MTB port controller. InitFromXML keeps copies of the
 * SVB mapping and scanjob trigger sections, and Init finds the port controller and sets the
 * interface type and resync flag. When board detection reports a CardbusLVD board, the RT objects
 * are registered and the SVB key to RT id map is rebuilt; any other board clears the device's
 * availability. The later hardware-tree events then apply scanjob trigger settings, add ports and
 * MicoIF channels, and subscribe to value changes, which are passed on to the controller under
 * their SVB keys. The map is filled only during board detection, so port registration and event
 * subscription cover only the entries mapped at that point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using ZENLELIO.MTB.Api;
using Interop.RTServerLib;
using log4net;
using MTBRTCtrlRTWrapperManager = ZENLELIO.MTB.MicControl.MTBRTCtrlRTWrapperManager;
using RTWrapperInterop = Interop.RTWrapperLib;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Port device for the ExpressCard interface: callers address ports by SVB key, and every port
  /// method turns that key into an RT IO object through the SVB mapping.
  /// </summary>
  public class MTBRTCtrlDeviceExpressCardIF : MTBRTCtrlRTWrapperDevice, IMTBRTPortDevice
  {
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// The MTB port controller.
    /// </summary>
    private MTBRTCtrlPortsController m_Controller;
    /// <summary>
    /// Read from the optional UseResync element and passed to RTWrapperManager.SetResync in Init;
    /// it stays false when the element is missing or cannot be parsed.
    /// </summary>
    private bool m_UseResync;

    /// <summary>
    /// Mapping between IO port keys defined in the SVB file and the defined RtIO object ids.
    /// Key: IO port key.
    /// Value: RtIO object id.
    /// </summary>
    private readonly Dictionary<string, string> SvbKeyToRtIdMapping;

    /// <summary>
    /// Initializes a new instance of the MTBRTCtrlDeviceExpressCardIF class
    /// </summary>
    /// <param name="root">the root of the MTB control system</param>
    public MTBRTCtrlDeviceExpressCardIF(MTBCtrlRoot root)
      : base(root)
    {
      // Created once and never replaced; OnInterfaceBoardDetectionDone clears it and fills it
      // again, and Dictionary.Add throws if the SVB section repeats a PortKey.
      SvbKeyToRtIdMapping = new Dictionary<string, string>();

      m_IsCan29 = false;
      // Board detection sets this same name again after a CardbusLVD board is found.
      m_ApplicationNameDefine = "ExpressCardIF";
      m_UseResync = false;
    }

    /// <summary>
    /// SVB section.
    /// </summary>
    protected XmlNode SvbKeyToRtIdNode { get; set; }

    /// <summary>
    /// Defined scanjob trigger.
    /// </summary>
    protected XmlNode ScanjobTriggerNode { get; set; }

    #region Overridden methods

    #region MTBCtrlDevice

    /// <summary>
    /// A null node returns at once, so base.InitFromXML is skipped as well. The sections are cloned
    /// so the device keeps its own copies for later use by board detection and hardware-tree
    /// preparation.
    /// </summary>
    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (node == null) return;
      if (log.IsDebugEnabled) log.Debug("InitFromXML - MTBRTCtrlDeviceExpressCardIF");

      if (node["UseResync"] != null)
      {
        // bool.TryParse ignores case, so "True" and "true" both work; any other text gives false.
        if (!bool.TryParse(node["UseResync"].InnerText, out m_UseResync))
          m_UseResync = false;
      }

      if (node["SVB_Mapping"] != null)
      {
        SvbKeyToRtIdNode = node["SVB_Mapping"].Clone();
      }
      else
      {
        // Only logged: with no mapping, BuildSvbMap later returns without adding entries, so this
        // device adds no ports.
        log.Error("InitFromXML(): no \"SVB_Mapping\" entry found. - MTBRTCtrlRTWrapperDevice");
      }

      if (node["ScanjobTriggers"] != null)
        ScanjobTriggerNode = node["ScanjobTriggers"].Clone();
      // The base class reads the same node only after this device has taken its own elements from
      // it.
      base.InitFromXML(node, toCompare);
    }

    public override void Init()
    {
      if (log.IsDebugEnabled) log.Debug("Init - MTBRTCtrlDeviceExpressCardIF");

      // Lookup fails with an MTBException when the component is missing; a component of another
      // type makes the cast throw InvalidCastException.
      m_Controller = (MTBRTCtrlPortsController)GetComponentFullConfig("MTBRTPortsController");
      if (m_Controller == null)
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
                               new object[] { string.Concat("Device \"", Name, "\" : Component \"MTBRTPortsController\" missing") });

      // The interface type and resync flag are set on RTWrapperManager only after base
      // initialization; each failure is logged and Init still finishes.
      base.Init();

      if (!RTWrapperManager.SetInterfaceType(RtInterfaceType.RtInterfaceTypeExpressCard))
      {
        log.Error(string.Concat(this, "Init(): failed to set interface type to ", RtInterfaceType.RtInterfaceTypeExpressCard, " !"));
      }

      if (!RTWrapperManager.SetResync(m_UseResync))
      {
        log.Error(string.Concat(this, "Init(): failed to UseResync to ", m_UseResync, " !"));
      }
    }

    /// <summary>
    /// Adds only logging to base.Connect and returns its result unchanged.
    /// </summary>
    public override bool Connect()
    {
      if (log.IsDebugEnabled) log.Debug("Init - MTBRTCtrlDeviceExpressCardIF");

      var result = base.Connect();
      if (!result) log.Error("base.Connect() failed!");
      if (!result)
      {
        log.Error("Connect failed!");
        return result;
      }

      if (log.IsDebugEnabled) log.Debug("Connect succeeded.");
      return result;
    }

    /// <summary>
    /// Returns true only when unsubscribing completes without an exception; base.Disconnect runs in
    /// every case and its result is ignored.
    /// </summary>
    public override bool Disconnect()
    {
      var result = false;
      try
      {
        if (log.IsDebugEnabled) log.Debug("Disconnect - MTBRTCtrlDeviceExpressCardIF");

        // Handlers are attached only in OnHardwareTreeBuildDoneEvent, so they are removed only
        // once the tree has been built.
        if (RTWrapperManager.IsHardwareTreeBuild)
        {
          foreach (KeyValuePair<string, string> objectPair in SvbKeyToRtIdMapping)
          {
            var rtIoObject = RTWrapperManager.GetRtIoObject(objectPair.Value);
            if (rtIoObject != null)
              rtIoObject.ValueChanged -= RTIoObjectOnValueChanged;
          }
        }

        result = true;
      }
      catch (Exception ex)
      {
        log.Error(string.Concat("MTBRTCtrlDeviceExpressCardIF::Disconnect() caused exception: '", ex.Message, "'!"), ex);
      }
      finally
      {
        base.Disconnect();
      }
      return result;
    }
    /// <summary>
    /// After a successful base call, makes sure the RT server has a "MicoIF" IO card, then creates
    /// a controller port for each mapped trigger or switch. Triggers also get a MicoIF channel. If
    /// the base call fails, nothing is added and false is returned.
    /// </summary>
    protected override bool InitDeviceFromHardware()
    {
      if (log.IsDebugEnabled) log.Debug("InitDeviceFromHardware - MTBRTCtrlDeviceExpressCardIF");

      var result = base.InitDeviceFromHardware();
      if (result)
      {
        ZiIOChannelsManager ioChannelsManager = RTServer.IOChannelsManager;
        IZiIOCard miCoIF = null;
        if (ioChannelsManager != null)
        {
          // The card is created only when missing, so repeated hardware initialization reuses the
          // same card.
          if (!ioChannelsManager.HasIoCardWithKey("MicoIF"))
            ioChannelsManager.AddIoCard("MicoIF");

          miCoIF = ioChannelsManager.GetIoCardWithName("MicoIF");
        }

        // Add IO ports
        foreach (KeyValuePair<string, string> objectPair in SvbKeyToRtIdMapping)
        {
          // Entries with an empty SVB key or an empty RT id are skipped.
          if (!string.IsNullOrEmpty(objectPair.Key) && !string.IsNullOrEmpty(objectPair.Value))
          {
            var rtIoObject = RTWrapperManager.GetRtIoObject(objectPair.Value);
            var rtIoTrigger = rtIoObject as MTBRTCtrlRTWrapperManager.RtIoTrigger;
            // The third AddPort argument is true when the trigger mode is neither Out nor InOut.
            // The channel is DigitalOut for Out or InOut modes and DigitalIn otherwise, and it
            // takes the trigger index, port index and mask. A channel is added only when its key
            // is not on the card yet.
            if (rtIoTrigger != null)
              // SVB config is only valid for RT triggers.
            {
              ((IMTBRTPortControllerManagement)m_Controller).AddPort(MTBRTPort.MTBRTPortType.Digital, objectPair.Key,
                                   rtIoTrigger.PortMode != RTWrapperInterop.enumRtIOPortMode.eRtIOPortMode_Out &&
                                   rtIoTrigger.PortMode != RTWrapperInterop.enumRtIOPortMode.eRtIOPortMode_InOut);

              // add channel
              if (miCoIF != null && !miCoIF.HasChannelWithKey(objectPair.Key))
              {
                ((IZiMicoIF)miCoIF).AddChannel(objectPair.Key, rtIoTrigger.PortMode == RTWrapperInterop.enumRtIOPortMode.eRtIOPortMode_Out || rtIoTrigger.PortMode == RTWrapperInterop.enumRtIOPortMode.eRtIOPortMode_InOut
                                             ? ZiIOChannelType.ziIOChannelTypeDigitalOut
                                             : ZiIOChannelType.ziIOChannelTypeDigitalIn, (int)rtIoTrigger.Index, (int)rtIoTrigger.Port.Index,
                                 rtIoTrigger.Mask, false,
                                 true);
                // If the channel cannot be fetched, the error is logged and the trigger keeps its
                // previous RTServerChannel.
                try
                {
                  rtIoTrigger.RTServerChannel = (ZiMicoIFChannel)miCoIF.GetChannel(objectPair.Key);
                }
                catch (Exception ex)
                {
                  log.Error(string.Concat("MTBRTCtrlDeviceExpressCardIF::InitDeviceFromHardware() caused exception while adding channel \"", objectPair.Key, "\" : \"",
                                          ex.Message, "\"!"), ex);
                }
              }
            }
            else if (rtIoObject is MTBRTCtrlRTWrapperManager.RtIoSwitch)
            {
              ((IMTBRTPortControllerManagement)m_Controller).AddPort(MTBRTPort.MTBRTPortType.Digital, objectPair.Key, false);
            }
          }
        }
      }

      return result;
    }
    /// <summary>
    /// Adds only logging to base.InitFromHardware.
    /// </summary>
    public override bool InitFromHardware()
    {
      if (log.IsDebugEnabled) log.Debug("InitFromHardware - MTBRTCtrlDeviceExpressCardIF");

      return base.InitFromHardware();
    }

    /// <summary>
    /// If the device is Available or Simulated, every component marked ConfigurationHasChanged is
    /// removed. Returns false only when the base step fails.
    /// </summary>
    public override bool FinishInitialization()
    {
      if (!base.FinishInitialization()) return false;

      // Both sides of the OR are the same, so the mask reduces to Available|Simulated and this
      // block runs when either flag is set.
      if ((m_Accessibility & ((MTBAccessibility.Available|MTBAccessibility.Simulated) | (MTBAccessibility.Available|MTBAccessibility.Simulated))) != 0)
      {
        // Now remove all components that are not used.
        var compToDelete = new ArrayList();
        // IDs are collected first and removed in a second pass, because removing inside this index
        // loop would shift later components and change GetComponentCountFullConfig mid-loop.
        for (var i = 0; i < GetComponentCountFullConfig(); i++)
        {
          var thisComp = (MTBCtrlComponent)GetComponentFullConfig(i);
          if (thisComp.ConfigurationHasChanged)
            compToDelete.Add(thisComp.ID);
        }
        for (var i = 0; i < compToDelete.Count; i++)
        {
          RemoveComponent((string)compToDelete[i]);
        }
      }

      return true;
    }

    /// <summary>
    /// Only logs; base.Dispose runs in the finally block even if logging throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (log.IsDebugEnabled) log.Debug("Dispose - MTBRTCtrlDeviceExpressCardIF");
      }
      catch (Exception ex)
      {
        log.Error(string.Concat("MTBRTCtrlDeviceExpressCardIF::Dispose() caused exception: '", ex.Message, "'!"), ex);
      }
      finally
      {
        base.Dispose(disposing);
      }
    }


    /// <summary>
    /// A CardbusLVD board at the configured board number finishes the device setup; any other board
    /// type, or a failed info query, makes the device unavailable. Example name:
    /// "InterfaceCardbusLVD ExpressCardLVDS eUserPortPCIe | eUserPortPCIeG1LogicLevel5V
    /// eHasAnalogPorts".
    /// </summary>
    public override void OnInterfaceBoardDetectionDone(object sender, EventArgs e)
    {
      base.OnInterfaceBoardDetectionDone(sender, e);

      MTBRTRTSConnection.IInterfaceBoard interfaceBoard = default(MTBRTRTSConnection.IInterfaceBoard);
      if (RTWrapperManager.GetInterfaceBoardInfo(LvdsConfig.ConfiguredInterfaceBoardNumber, out interfaceBoard))
      {
        if (interfaceBoard.InterfaceBoardType == RTWrapperInterop.enumInterfaceType.eInterfaceCardbusLVD)
        {
          m_ApplicationName = string.Format("InterfaceCardbusLVD ExpressCardLVDS {0} {1}", ConvertToString(interfaceBoard.UserPortConfiguration),
                                            ConvertToString(interfaceBoard.UserPortConnection));
          // The RT IO object configuration and objects go to the wrapper manager first.
          // BuildSvbMap then asks for a configuration for each mapped id.
          AddRtIoObjectsConfigXML(RtObjectsNode);
          AddRtObjectsToRtWrapperManager();
          // Clearing first lets detection run again without Dictionary.Add throwing on keys that
          // are already present.
          SvbKeyToRtIdMapping.Clear();
          BuildSvbMap(SvbKeyToRtIdNode);

          // "#.0" drops a leading zero and keeps one decimal, for example 2 gives "2.0", 0.5 gives
          // ".5" and 12.34 gives "12.3".
          m_ApplicationVersion = (float)interfaceBoard.VersionHadware;
          m_ApplicationVersionString = m_ApplicationVersion.ToString("#.0");
          m_ApplicationNameDefine = "ExpressCardIF";
          m_BiosVersion = (float)interfaceBoard.VersionFPGA;
          m_BiosVersionString = m_BiosVersion.ToString("#.0");
        }
        else
        {
          // Clears both the Available and Simulated flags and marks the device configuration as
          // changed.
          m_Accessibility &= ~(MTBAccessibility.Available|MTBAccessibility.Simulated);
          ConfigurationHasChanged = true;
        }
      }
      else
      {
        m_Accessibility &= ~(MTBAccessibility.Available|MTBAccessibility.Simulated);
        ConfigurationHasChanged = true;
      }
    }
    /// <summary>
    /// Device detection is ignored here, and the base handler is not called.
    /// </summary>
    public override void OnDeviceDetectionDoneEvent(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// For each RT trigger, finds the first ScanjobTrigger child whose RtId attribute matches the
    /// trigger's RtId and hands it to InitTriggerProperties. Objects that are not triggers, or
    /// triggers with no match, keep their settings. Nothing happens when no ScanjobTriggers section
    /// was configured.
    /// </summary>
    public override void OnHardwareTreePrepareEvent(object sender, EventArgs e)
    {
      if (ScanjobTriggerNode == null)
        return;

      List<string> ids;
      RTWrapperManager.GetNameRtTriggers(out ids);
      foreach (var id in ids)
      {
        var rtObject = RTWrapperManager.GetRtIoObject(id) as MTBRTCtrlRTWrapperManager.RtIoTrigger;
        if (rtObject == null)
          continue;

        foreach (XmlNode scanjobTriggerNode in ScanjobTriggerNode)
        {
          if ((scanjobTriggerNode.Name == "ScanjobTrigger") && (scanjobTriggerNode.Attributes["RtId"].InnerText == rtObject.RtId))
          {
            rtObject.InitTriggerProperties(scanjobTriggerNode);
            break;
          }
        }
      }
    }
    /// <summary>
    /// Subscribes after the base handler has built the tree. Ids that the wrapper manager cannot
    /// resolve are skipped, and they are also skipped again in Disconnect.
    /// </summary>
    public override void OnHardwareTreeBuildDoneEvent(object sender, EventArgs e)
    {
      base.OnHardwareTreeBuildDoneEvent(sender, e);

      // Register for value changed event (after hardware tree is build).
      foreach (KeyValuePair<string, string> objectPair in SvbKeyToRtIdMapping)
      {
        var rtIoObject = RTWrapperManager.GetRtIoObject(objectPair.Value);
        if (rtIoObject != null)
          rtIoObject.ValueChanged += RTIoObjectOnValueChanged;
      }
    }

    #endregion

    #endregion

    #region Event handling

    /// <summary>
    /// Method to be called when an RT IO object value has changed.
    /// Distributes the changes to the using components.
    /// </summary>
    /// <param name="sender">Event sender of type MTBRTCtrlRTWrapperManager.RtIoObject.</param>
    /// <param name="eventArgs">Change details of type MTBRTCtrlRTWrapperManager.ValueChangedEventArgs.</param>
    private void RTIoObjectOnValueChanged(object sender, EventArgs eventArgs)
    {
      // Events whose sender or arguments have other types are dropped. The RtId is passed on, and
      // OnValuesChanged turns it back into an SVB key.
      var rtIoObject = sender as MTBRTCtrlRTWrapperManager.RtIoObject;
      var rtIoObjectArgs = eventArgs as MTBRTCtrlRTWrapperManager.ValueChangedEventArgs;
      if (rtIoObject != null && rtIoObjectArgs != null)
        OnValuesChanged(rtIoObject.RtId, rtIoObjectArgs.NewValue, rtIoObjectArgs.TimeStamp);
    }

    /// <summary>
    /// Device values changed method.
    /// </summary>
    /// <param name="portKey">Name of the device config port.</param>
    /// <param name="newValue">New value.</param>
    /// <param name="timeStamp">Time stamp.</param>
    private void OnValuesChanged(string portKey, object newValue, object timeStamp)
    {
      // Changes with a null key or null value are dropped, and nothing is forwarded before Init
      // has set m_Controller.
      if ((portKey != null) && (newValue != null))
      {
        if (log.IsDebugEnabled)
          log.Debug(String.Concat("MTBRTCtrlDeviceExpressCardIF::OnValueChanged(): port '", portKey, "' has changed to '", newValue, "'."));

        if (m_Controller != null)
        {
          // Reverse lookup scans the map and uses the first entry with this RT id. With
          // "Shutter"→"Trig3" mapped, a change on Trig3 reaches the controller as "Shutter"; an id
          // with no mapped key is passed on under the id itself.
          var svbKey = string.Empty;
          foreach (var item in SvbKeyToRtIdMapping)
          {
            if (item.Value == portKey)
            {
              svbKey = item.Key;
              break;
            }
          }
          if (string.IsNullOrEmpty(svbKey))
            svbKey = portKey;

          ((IMTBRTPortControllerManagement)m_Controller).OnValueChanged(svbKey, newValue, timeStamp);
        }
      }
    }
    #endregion

    /// <summary>
    /// Sets the value for the specified MTBRT port.
    /// </summary>
    /// <param name="portKey">The key of the port to set the value for.</param>
    /// <param name="newValue">The new value for the specified port.</param>
    /// <returns>True if succeeded, false otherwise.</returns>
    public bool SetPortValue(string portKey, object newValue)
    {
      // Only triggers and switches can be written, and the value goes through Convert.ToBoolean.
      // For example, 1 or "True" gives true. A value that cannot be converted throws, and an
      // unmapped key or other object type returns false.
      var rtIoObject = GetRtIoObject(portKey);
      if (rtIoObject != null)
      {
        // Trigger.
        if (rtIoObject is MTBRTCtrlRTWrapperManager.RtIoTrigger)
        {
          (rtIoObject as MTBRTCtrlRTWrapperManager.RtIoTrigger).Value = Convert.ToBoolean(newValue);
          return true;
        }
        // Switch
        if (rtIoObject is MTBRTCtrlRTWrapperManager.RtIoSwitch)
        {
          (rtIoObject as MTBRTCtrlRTWrapperManager.RtIoSwitch).Value = Convert.ToBoolean(newValue);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Gets the value for the specified MTBRT port.
    /// </summary>
    /// <param name="portKey">The key of the port to get the value for.</param>
    /// <returns>The value for the specified port.</returns>
    public object GetPortValue(string portKey)
    {
      // Returns null for an unmapped key or for objects that are neither trigger nor switch.
      object value = null;
      var rtIoObject = GetRtIoObject(portKey);
      if (rtIoObject != null)
      {
        if (rtIoObject is MTBRTCtrlRTWrapperManager.RtIoTrigger)
        {
          value = (rtIoObject as MTBRTCtrlRTWrapperManager.RtIoTrigger).Value;
        }
        else if (rtIoObject is MTBRTCtrlRTWrapperManager.RtIoSwitch)
        {
          value = (rtIoObject as MTBRTCtrlRTWrapperManager.RtIoSwitch).Value;
        }
      }
      return value;
    }

    /// <summary>
    /// Gets the value ranges for the specified MTBRT port.
    /// </summary>
    /// <param name="portKey">The key of the port to get the value range for.</param>
    /// <param name="minValue">The min value.</param>
    /// <param name="maxValue">The max value.</param>
    /// <returns>True if succeeded, false otherwise.</returns>
    public bool GetValueRange(string portKey, out object minValue, out object maxValue)
    {
      // No range is reported for any key: both outputs are null and the result is false.
      var rtIoObject = GetRtIoObject(portKey);
      minValue = maxValue = null;
      return false;
    }

    /// <summary>
    /// Sets the polling frequency in ms.
    /// </summary>
    /// <param name="portKey">The key of the port to set the value for.</param>
    /// <param name="newValue">The new value for the specified port.</param>
    /// <returns>True if succeeded, false otherwise.</returns>
    public bool SetPollingFrequency(string portKey, MTBRTPortPollingFrequency newValue)
    {
      // portKey is not used; the single PollingFrequency of RTWrapperManager is set, and it is
      // shared by all ports.
      RTWrapperManager.PollingFrequency = newValue;
      return true;
    }

    /// <summary>
    /// Gets the polling frequency in ms.
    /// </summary>
    /// <param name="portKey">The key of the port to get the value for.</param>
    /// <returns>The polling frequency in ms.</returns>
    public MTBRTPortPollingFrequency GetPollingFrequency(string portKey)
    {
      // Returns the manager-wide value whatever the key.
      return RTWrapperManager.PollingFrequency;
    }


    /// <summary>
    /// Sets if this port should raise events during experiments with RT called.
    /// </summary>
    /// <param name="portKey">The key of the port to set the value for.</param>
    /// <param name="newValue">The new value for the specified port.</param>
    /// <returns>True if succeeded, false otherwise.</returns>
    public bool SetThrowEventsDuringTriggeredExperiments(string portKey, bool newValue)
    {
      // Returns false when the SVB key has no mapped RT object.
      var port = GetRtIoObject(portKey);
      if (port == null)
        return false;

      port.ThrowEventsDuringTriggeredExperiments = newValue;
      return true;
    }
    /// <summary>
    /// Gets if this port should raise events during experiments with RT called..
    /// </summary>
    /// <param name="portKey">The key of the port to get the value for.</param>
    /// <returns>True if raises events.</returns>
    public bool GetThrowEventsDuringTriggeredExperiments(string portKey)
    {
      // An unmapped key reads as false, the same as a port that does not raise events.
      var port = GetRtIoObject(portKey);
      if (port == null)
        return false;

      return port.ThrowEventsDuringTriggeredExperiments;
    }

    #region private methods

    /// <summary>
    /// Builds a map of SVB keys and RT IDs.
    /// </summary>
    /// <param name="svbNode">XmlNode giving the SVB configuration.</param>
    /// <returns>True if mapping has been built successfully.</returns>
    private bool BuildSvbMap(XmlNode svbNode = null)
    {
      // Walks the XML tree recursively. Any node with direct PortKey and RtId children adds one
      // entry from their InnerXml, and then every child is visited. For example,
      // <Port><PortKey>A</PortKey><RtId>T1</RtId></Port> adds A→T1 and requests a configuration
      // for T1. Child nodes are never null, so false comes back only when no node was given and
      // none is stored.
      var result = true;
      if (svbNode == null)
        svbNode = SvbKeyToRtIdNode;
      if (svbNode == null)
        return false;

      var portKeyNode = svbNode["PortKey"];
      var idNode = svbNode["RtId"];

      if ((portKeyNode != null) && (idNode != null))
      {
        SvbKeyToRtIdMapping.Add(portKeyNode.InnerXml, idNode.InnerXml);
        AddRtIoObjectConfigRequest(idNode.InnerXml);
      }
      foreach (XmlNode node in svbNode)
      {
        if (node != null)
          result &= BuildSvbMap(node);
      }

      return result;
    }

    /// <summary>
    /// Appends the name of each flag set in the value, each followed by " | ", then trims the
    /// trailing separator. Both PCIe and LogicLevel5V give "eUserPortPCIe |
    /// eUserPortPCIeG1LogicLevel5V", and no flags gives an empty string.
    /// </summary>
    private string ConvertToString(RTWrapperInterop.enumUserPortConfiguration userPortConfiguration)
    {
      var result = string.Empty;
      if ((userPortConfiguration & RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIe) != 0) result += RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIe.ToString() + " | ";
      if ((userPortConfiguration & RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1AdcOnRearPort) != 0) result += RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1AdcOnRearPort.ToString() + " | ";
      if ((userPortConfiguration & RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1DacOnRearPort) != 0) result += RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1DacOnRearPort.ToString() + " | ";
      if ((userPortConfiguration & RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1DigInEnable) != 0) result += RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1DigInEnable.ToString() + " | ";
      if ((userPortConfiguration & RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup1IsOutput) != 0) result += RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup1IsOutput.ToString() + " | ";
      if ((userPortConfiguration & RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup2IsOutput) != 0) result += RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup2IsOutput.ToString() + " | ";
      if ((userPortConfiguration & RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup3IsOutput) != 0) result += RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup3IsOutput.ToString() + " | ";
      if ((userPortConfiguration & RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup4IsOutput) != 0) result += RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup4IsOutput.ToString() + " | ";
      if ((userPortConfiguration & RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1DigIoOnRearPort) != 0) result += RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1DigIoOnRearPort.ToString() + " | ";
      if ((userPortConfiguration & RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1LogicLevel5V) != 0) result += RTWrapperInterop.enumUserPortConfiguration.eUserPortPCIeG1LogicLevel5V.ToString() + " | ";
      return result.TrimEnd(' ', '|');
    }

    /// <summary>
    /// Same method as the configuration overload, applied to the connection flags.
    /// </summary>
    private string ConvertToString(RTWrapperInterop.enumUserPortConnection userPortConnection)
    {
      var result = string.Empty;
      if ((userPortConnection & RTWrapperInterop.enumUserPortConnection.eFrontPortConnectedSubHd26) != 0) result += RTWrapperInterop.enumUserPortConnection.eFrontPortConnectedSubHd26.ToString() + " | ";
      if ((userPortConnection & RTWrapperInterop.enumUserPortConnection.eHasAnalogPorts) != 0) result += RTWrapperInterop.enumUserPortConnection.eHasAnalogPorts.ToString() + " | ";
      if ((userPortConnection & RTWrapperInterop.enumUserPortConnection.eNotConnected) != 0) result += RTWrapperInterop.enumUserPortConnection.eNotConnected.ToString() + " | ";
      if ((userPortConnection & RTWrapperInterop.enumUserPortConnection.eRearPortConnectedSubHd15) != 0) result += RTWrapperInterop.enumUserPortConnection.eRearPortConnectedSubHd15.ToString() + " | ";
      if ((userPortConnection & RTWrapperInterop.enumUserPortConnection.eRearPortISGConnectedSubHd26) != 0) result += RTWrapperInterop.enumUserPortConnection.eRearPortISGConnectedSubHd26.ToString() + " | ";
      if ((userPortConnection & RTWrapperInterop.enumUserPortConnection.eRearPortISGConnectedSubHd44) != 0) result += RTWrapperInterop.enumUserPortConnection.eRearPortISGConnectedSubHd44.ToString() + " | ";
      if ((userPortConnection & RTWrapperInterop.enumUserPortConnection.eUndefinedConnection) != 0) result += RTWrapperInterop.enumUserPortConnection.eUndefinedConnection.ToString() + " | ";
      return result.TrimEnd(' ', '|');
    }


    /// <summary>
    /// Turns an SVB key into its RT IO object; returns null when the key is unmapped or mapped to
    /// an empty id. A null key makes TryGetValue throw ArgumentNullException.
    /// </summary>
    private MTBRTCtrlRTWrapperManager.RtIoObject GetRtIoObject(string svbKey)
    {
      string rtId;
      if (SvbKeyToRtIdMapping.TryGetValue(svbKey, out rtId))
        if (!string.IsNullOrEmpty(rtId))
          return RTWrapperManager.GetRtIoObject(rtId);
      return null;
    }

    #endregion
  }
}
