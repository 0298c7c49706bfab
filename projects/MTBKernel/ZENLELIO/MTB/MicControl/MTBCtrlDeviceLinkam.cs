using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Driver for a Linkam stage controller. One shared Comms instance carries the link, and the
  /// connected/disconnected events release m_LinkamSynchronizer so that Connect and Disconnect can
  /// wait for them.
  /// </summary>
  public class MTBCtrlDeviceLinkam : MTBCtrlDevice
  {
    /// <summary>
    /// Upper bound for the OpenComms loop in Connect. The connected handler checks its reply only
    /// while m_ConnectionCount is at or below this value.
    /// </summary>
    private const int MAX_CONNECTION_RETRIES = 5;
    //
    // logging
    //
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    // controller flags
    internal enum LinkamControllerConfigBits
    {
      /// <summary>
      /// Bit positions within the 64-bit controller config word, tested as (1UL &lt;&lt; value).
      /// </summary>
      SingleHeaterSupported = 0,
      VacuumAvailable = 10,
      XAxisAvailable = 14,
      YAxisAvailable = 15,
      MV196VacuumAvailable = 17,
      TensileAvailable = 18,
      GradedStageAvailable = 19,
      LNPPumpAvailable = 36,
      RH95HumidityAvailable = 46
    }
    // stage flags
    internal enum LinkamStageConfigBits
    {
      /// <summary>
      /// Bit positions within the 64-bit stage config word. Bits 0 to 2 are also tested together as
      /// the mask 7.
      /// </summary>
      StandardStage = 0,
      HighTempStage = 1,
      PeltierStage = 2,
      CorrelativeStage = 9,
      LNPManualSupported = 21,
      LNPAutoSupported = 22,
      Heater1Fitted = 26,
      Heater1TempControlSupported = 27,
      CoolingWaterSensorFitted = 46,
      VacuumSupported = 48,
      MotorisedXAxis = 49,
      MotorisedYAxis = 50,
      HumiditySupported = 52
    }
    // errors
    internal enum LinkamErrors
    {
      StageCableDisconnected = 1,
      StageCableIDError = 2,
      StageTempSensorError = 3,
      PowerSupplyError = 4,
      PowerSupplyVoltageError = 5,
      T95RelayError = 6,
      T95OptionBoardError = 7,
      OptionBoardCableDisconnected = 8,
      OptionBoardCableIDError = 9,
      OptionBoardSensorError = 10,
      T95FanError = 11,
      LNP95Error = 12,
      CommunicationError = 13,
      CoolingWaterError = 14,
      RH95Error = 17,
      CMS196ChamberSensorOpenCircuit = 21,
      CMS196ChamberSensorOverRange = 22,
      CMS196LN2SwitchSensorOpenCircuit = 23,
      CMS196LN2SwitchSensorOverRange = 24,
      CMS196DewarSensorOpenCircuit = 25,
      CMS196DewarSensorOverRange = 26,
      CMS196DewarEmpty = 27
    }
    // status
    internal enum LinkamStatusBits
    {
      /// <summary>
      /// Bit positions within the 64-bit status word that GetStatus returns.
      /// </summary>
      Error = 0,
      Heater1TempReached = 1,
      Heater1Started = 2,
      VacuumReached = 5,
      VacuumControlStarted = 6,
      MV196ValveAtMaximum = 7,
      MV196ValveAtAtmos = 8,
      HumidityReached = 9,
      HumidityStarted = 10,
      LNPPumping = 11,
      LNPAutoMode = 12,
      Ramp1 = 13,
      XLowerHWLimit = 41,
      XUpperHWLimit = 42,
      XStopped = 43,
      YLowerHWLimit = 44,
      YUpperHWLimit = 45,
      YStopped = 46,
      Heater1CalibrationApplied = 50
    }

    // communication
    private static LinkamCommsDll.Comms m_Linkam = new LinkamCommsDll.Comms();
    private uint m_PortType;
    private uint m_PortNumber;
    private uint m_SimulationType;
    private UInt64 m_Status;
    private uint m_ConnectionCount;
    private bool m_LinkamRunning;
    private System.Threading.ManualResetEventSlim m_LinkamSynchronizer;

    // further Device state
    private bool m_IsCMS196;

    public MTBCtrlDeviceLinkam(MTBCtrlRoot root)
      : base(root)
    {
      m_IsCan29 = false;
      //
      m_StatusBytes.IsCan11 = false;
      //
      m_ApplicationNameDefine = "Linkam";
      m_ApplicationName = "Linkam";
      //
      m_LinkamSynchronizer = new System.Threading.ManualResetEventSlim();
    }

    //
    // properties
    //
    public LinkamCommsDll.Comms LinkamComms
    {
      // Recreates the instance if the field has been cleared. The field is static, so every device
      // instance shares one Comms object.
      get { 
        if (m_Linkam == null)
          m_Linkam = new LinkamCommsDll.Comms();
        return m_Linkam; 
      }
    }

    //
    // event handler
    //

    /// <summary>
    /// indicates the connection. For some reason this event occurs sometimes twice - so we better are checking its cause.
    /// </summary>
    /// <param name="sender">not used</param>
    /// <param name="e">not used</param>
    private void LinkamControllerConnected(object sender, EventArgs e)
    {
      // in the Standard Software they call the GetControllerError New three times! - I dont know why so I made it this way...
      // but you can call it only once, com will send an answer anyhow

      var controllerConfig = LinkamComms.GetControllerConfig();
      // Config and name are read again on each connect event, because the event can fire before
      // the controller has filled them in.
      var stageConfig = LinkamComms.GetStageConfig();
      var controllerName = LinkamComms.GetControllerName();
      if (MTBMonitor.Instance.IsEnabled)
      {
        MTBMonitor.Instance.SendMessage(string.Format("(T95) <-- GetControllerConfig={0:X}", controllerConfig));
        MTBMonitor.Instance.SendMessage(string.Format("(T95) <-- GetStageConfig={0:X}", stageConfig));
        MTBMonitor.Instance.SendMessage(string.Format("(T95) <-- GetControllerName={0}", controllerName));
      }
      // A correlative stage may report an empty controller name, so only the config words are
      // required for it.
      m_IsCMS196 = (stageConfig & (1UL << (int)LinkamStageConfigBits.CorrelativeStage)) != 0;

      // While retries remain, an incomplete reply is ignored so that Connect keeps waiting or
      // retries. Once the count goes past the limit, the event is accepted whatever it holds.
      if (m_ConnectionCount <= MAX_CONNECTION_RETRIES)
      {
        if (m_IsCMS196)
        {
          if (controllerConfig == 0 || stageConfig == 0)
          {
            return;
          }
        }
        else
        {
          if (controllerConfig == 0 || stageConfig == 0 || String.IsNullOrEmpty(controllerName))
          {
            return;
          }
        }
      }
      if(m_LinkamSynchronizer != null)
        m_LinkamSynchronizer.Set();
    }

    /// <summary>
    /// Clears the running flag, which stops GetApplicationVersion from querying firmware, and wakes
    /// any Connect or Disconnect that is waiting.
    /// </summary>
    private void LinkamControllerDisconnected(object sender, EventArgs e)
    {
      m_LinkamRunning = false;
      if (m_LinkamSynchronizer != null)
        m_LinkamSynchronizer.Set();
    }

    /// <summary>
    /// Fetch the current status from the Linkam controller.
    /// </summary>
    /// <remarks>
    /// In monitoring mode, this method returns the cached status. In case the status is required, but monitoring is
    /// not active, this method will fetch, cache an return the status.
    /// </remarks>
    internal UInt64 Status
    {
      get
      {
        // While monitoring, DoMonitoring keeps m_Status up to date, so no controller round trip is
        // made here.
        if (IsMonitoring)
        {
          return m_Status;
        }
        else
        {
          return ReadStatus();
        }
      }
    }

    /// <summary>
    /// same as status but not internal
    /// </summary>
    private UInt64 ReadStatus()
    {
      // Every read overwrites m_Status. DoMonitoring depends on this to detect changes between
      // calls.
      UInt64 newStatus = LinkamComms.GetStatus();
      if (MTBMonitor.Instance.IsEnabled)
      {
        MTBMonitor.Instance.SendMessage(string.Format("(T95) <-- GetStatus={0:X}", newStatus));
      }
      m_Status = newStatus;
      return m_Status;
    }

    /// <summary>
    /// This hook is called after a config file was loaded or a project is switched.
    /// </summary>
    /// <param name="node">
    /// This object represents <em>&lt;Devices&gt;&lt;Device ... &gt;</em>
    /// </param>
    /// <param name="toCompare">
    /// This object is the <code>MTBCtrlDevice*</code> which is currently in use. The default
    /// setting for this parameters is <code>null</code>. On devices where the parameters of 
    /// communication can be obtained from the device itself, this parameter can be used
    /// to transfer this information.
    /// </param>
    /// <remarks>
    /// The default implementation first invokes the base class implementation, then sets the
    /// members which are common for all devices. If the method is overridden, one should first
    /// call the base class implementation. Some tasks which are done here may take a while (e.g.
    /// communicating with the device). This is no problem as InitFromXML is only called from the
    /// application if it was launched in a very very old kind of style without a DeviceManager.
    /// In recent application versions, the DeviceManager handles all initialization and shutdown
    /// activities and calls this method from its UI thread.
    /// </remarks>
    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (log.IsDebugEnabled) log.Debug("InitFromXML");
      try
      {
        // A missing PortType attribute throws here and is reported as a config error. A present
        // but empty one keeps the previous port type.
        string portType = node.Attributes["PortType"].InnerXml;
        if (!string.IsNullOrEmpty(portType))
        {
          // Only "RS232" gives 1. Any other non-empty text gives 0.
          m_PortType = (UInt32)((portType == "RS232") ? 1 : 0);
        }
        m_PortNumber = UInt32.Parse(node.Attributes["PortNo"].InnerXml, CultureInfo.InvariantCulture);
        // SimulationType is optional and keeps its previous value when absent or empty.
        if (node["SimulationType"] != null && !string.IsNullOrEmpty(node["SimulationType"].InnerXml))
        {
          m_SimulationType = UInt32.Parse(node["SimulationType"].InnerXml, CultureInfo.InvariantCulture);
        }
      }
      catch (Exception ex)
      {
        string label = MTBResource.Instance.GetResString("errConfigFile");
        throw new MTBException(label, MTBExceptionCode.XmlLoadError, ex, new object[]{string.Concat(
													      "DeviceLinkam \"",
													      base.Name,
													      "\""
													      )});
      }

      // The base is called last, so a parse failure above throws before any common setup runs.
      base.InitFromXML(node, toCompare);
    }

    protected override bool InitDeviceFromHardware()
    {
      if (!base.InitDeviceFromHardware())
      {
        return false;
      }
            
      var controllerConfig = LinkamComms.GetControllerConfig();
      if (MTBMonitor.Instance.IsEnabled)
      {
        MTBMonitor.Instance.SendMessage(string.Format("(T95) <-- GetControllerConfig={0:X}", controllerConfig));
      }
      var stageConfig = LinkamComms.GetStageConfig();
      if (MTBMonitor.Instance.IsEnabled)
      {
        MTBMonitor.Instance.SendMessage(string.Format("(T95) <-- GetStageConfig={0:X}", stageConfig));
      }

      // general components for T95/CMS196
      MTBCtrlIncubationTemperatureChannelLinkam temp = (MTBCtrlIncubationTemperatureChannelLinkam)m_Components["MTBSampleTempering"];
      if (temp != null)
      {
        // The heater range is taken only when the controller supports a single heater, the stage
        // is one of the standard, high-temp or Peltier types (bits 0 to 2), and heater 1 is
        // fitted.
        if((controllerConfig & (1UL << (int)LinkamControllerConfigBits.SingleHeaterSupported)) != 0 && (stageConfig & 7)!=0 && (stageConfig & (1UL << (int)LinkamStageConfigBits.Heater1Fitted)) != 0)
        {
          // Parameter 2 is the heater 1 temperature limit, as the monitor text shows.
          float minValue = LinkamComms.GetMinValue(2);
          float maxValue = LinkamComms.GetMaxValue(2);
          double roundedMinValue = System.Math.Round(minValue, 3);
          double roundedMaxValue = System.Math.Round(maxValue, 3);
          // AD units are thousandths. For example, a limit of -196.0004 rounds to -196.000 and
          // gives -196000.
          Int32 adMinValue = (Int32)System.Math.Round(roundedMinValue * 1000);
          Int32 adMaxValue = (Int32)System.Math.Round(roundedMaxValue * 1000);
          if (MTBMonitor.Instance.IsEnabled)
          {
            MTBMonitor.Instance.SendMessage(string.Format("(T95) <-- GetMinValue(u32Heater1LimitRW)={0}", minValue));
            MTBMonitor.Instance.SendMessage(string.Format("(T95) <-- GetMaxValue(u32Heater1LimitRW)={0}", maxValue));
          }
          if (temp.PositionScales.ContainsKey("°C"))
          {
            temp.PositionScales["°C"].SetScale(adMinValue, adMaxValue, roundedMinValue, roundedMaxValue, false);
          }
          temp.MinPositionADValue = adMinValue;
          temp.MaxPositionADValue = adMaxValue;
          // Parameter 1 is the heater 1 rate limit, used below for the speed scales.
          minValue = LinkamComms.GetMinValue(1);
          maxValue = LinkamComms.GetMaxValue(1);
          roundedMinValue = System.Math.Round(minValue, 3);
          roundedMaxValue = System.Math.Round(maxValue, 3);
          adMinValue = (Int32)System.Math.Round(roundedMinValue * 1000);
          adMaxValue = (Int32)System.Math.Round(roundedMaxValue * 1000);
          if (MTBMonitor.Instance.IsEnabled)
          {
            MTBMonitor.Instance.SendMessage(string.Format("(T95) <-- GetMinValue(u32Heater1RateRW)={0}", minValue));
            MTBMonitor.Instance.SendMessage(string.Format("(T95) <-- GetMaxValue(u32Heater1RateRW)={0}", maxValue));
          }
          MTBScales scales = temp.ContinualSpeedScales;
          if (scales.ContainsKey("%"))
          {
            // The percent scale maps the same AD range onto 0 to 100, so the maximum rate equals
            // 100%.
            scales["%"].SetScale(adMinValue, adMaxValue, 0, 100, false);
          }
          if (scales.ContainsKey("°C/min"))
          {
            scales["°C/min"].SetScale(adMinValue, adMaxValue, roundedMinValue, roundedMaxValue, false);
          }
          if ((stageConfig & (1UL << (int)LinkamStageConfigBits.Heater1TempControlSupported)) == 0)
          {
            // Heater is fitted but not controllable, so the channel can only read.
            temp.Motorization = MTBMotorization.ZModulReceiveOnly;
          }
        }
        else
        {
          // disable software usability - however since all is disabled by default we don't really need it
          temp.ConfigurationHasChanged = true;
        }

        // same for the cooling temperering channel
        if ((controllerConfig & (1UL << (int)LinkamControllerConfigBits.LNPPumpAvailable)) != 0)
        {
          // The LNP pump takes precedence over water cooling when both could apply.
          temp.CoolingDevice = MTBSampleTemperingCoolingDevice.LinkamPump;
          if ((stageConfig & (1UL << (int)LinkamStageConfigBits.LNPAutoSupported)) != 0)
          {
            bool ok = LinkamComms.SetLnpMode(true); // always set LNP to automatic
            if (MTBMonitor.Instance.IsEnabled)
            {
              MTBMonitor.Instance.SendMessage(string.Format("(T95) --> SetLnpMode(true)={0}", ok));
            }
          }
        }
        else if ((stageConfig & (1UL << (int)LinkamStageConfigBits.PeltierStage)) != 0)
        {
          temp.CoolingDevice = MTBSampleTemperingCoolingDevice.LinkamWater;
        }
      }

      // component for MV196 vacuum device
      MTBCtrlIncubationVacuumChannelLinkam vac = (MTBCtrlIncubationVacuumChannelLinkam)m_Components["MTBSampleVacuum"];
      if (vac != null)
      {
        // Either vacuum controller bit is accepted, but the stage must also support vacuum.
        if ((controllerConfig & ((1UL << (int)MTBCtrlDeviceLinkam.LinkamControllerConfigBits.MV196VacuumAvailable) | (1UL << (int)MTBCtrlDeviceLinkam.LinkamControllerConfigBits.VacuumAvailable))) != 0 && (stageConfig & (1UL << (int)MTBCtrlDeviceLinkam.LinkamStageConfigBits.VacuumSupported)) != 0)
        {
          // Parameter 13 is the vacuum limit, as the monitor text shows.
          float minValue = LinkamComms.GetMinValue(13);
          float maxValue = LinkamComms.GetMaxValue(13);
          double minValueRounded = System.Math.Round(minValue, 3);
          double maxValueRounded = System.Math.Round(maxValue, 3);
          Int32 adMinValue = (Int32)System.Math.Round(minValueRounded * 1000);
          Int32 adMaxValue = (Int32)System.Math.Round(maxValueRounded * 1000);
          if (MTBMonitor.Instance.IsEnabled)
          {
            MTBMonitor.Instance.SendMessage(string.Format("(T95) <-- GetMinValue(u32VacuumLimitRW)={0}", minValue));
            MTBMonitor.Instance.SendMessage(string.Format("(T95) <-- GetMaxValue(u32VacuumLimitRW)={0}", maxValue));
          }

          vac.MinPositionADValue = adMinValue;
          vac.MaxPositionADValue = adMaxValue;
          if (vac.PositionScales.ContainsKey("mBar"))
          {
            vac.PositionScales["mBar"].SetScale(adMinValue, adMaxValue, minValueRounded, maxValueRounded, false);
          }
        }
        else
        {
          // disable software usability - however since all is disabled by default we don't really need it
          vac.ConfigurationHasChanged = true;
        }
      }

      // component for stage axis
      MTBCtrlStageAxisLinkam axis = (MTBCtrlStageAxisLinkam)m_Components["MTBStageAxisX"];

      return true;
    }


    public override bool Connect()
    {
      LinkamComms.ControllerConnected += LinkamControllerConnected;
      LinkamComms.ControllerDisconnected += LinkamControllerDisconnected;

      // Port type 2 is forced whenever simulation is on, so configured port settings have no
      // effect in that mode.
      if (this.Simulated)
      {
        m_PortType = 2;
        var ok = this.LinkamComms.SetSimulationMode(m_SimulationType);
        if (MTBMonitor.Instance.IsEnabled)
        {
          MTBMonitor.Instance.SendMessage(string.Format("(T95) --> SetSimulationMode({0})={1}", m_SimulationType, ok));
        }
      }
      

      UInt32 res;
      m_LinkamSynchronizer.Reset();
      m_ConnectionCount = 0;
      bool connected = true;
      do
      {
        m_ConnectionCount++;
        // we reset the waitsignal just in case another signal arrived...
        m_LinkamSynchronizer.Reset();            
        // OpenComms(true, ...) opens the link. The loop continues while 'connected' is true, which
        // means not yet connected.
        res = this.LinkamComms.OpenComms(true, m_PortType, m_PortNumber);
        if (MTBMonitor.Instance.IsEnabled)
        {
          MTBMonitor.Instance.SendMessage(string.Format("(T95) --> OpenComms(true, {0}, {1})={2}", m_PortType, m_PortNumber, res));
        }

        // this is strange - we use a timeout here since the first time we call OpenComms we can't expect
        // the signal to arrive (according to the ReflectiveMemoryExsample) 
        // however what if it fails in first call? Then we wait in zenlelio standard software for 0.5 seconds and connect again - we get the
        // signal
        if (!(res == 1 && m_LinkamSynchronizer.Wait(2000)))
        {
          // Reset before closing so the disconnect event is not mistaken for a connect on the next
          // try.
          m_LinkamSynchronizer.Reset();
          res = LinkamComms.OpenComms(false, m_PortType, m_PortNumber);
          if (MTBMonitor.Instance.IsEnabled)
          {
            MTBMonitor.Instance.SendMessage(string.Format("(T95) --> OpenComms(false, {0}, {1})={2}", m_PortType, m_PortNumber, res));
          }
          m_LinkamSynchronizer.Wait(500);
          System.Threading.Thread.Sleep(1000);
        }
        else
        {
          // good luck - connection is established
          connected = false;
        }
      }
      while (connected && m_ConnectionCount < MAX_CONNECTION_RETRIES);
      if (connected)
      {
        // write in log
        string description = string.Format(MTBResource.Instance.GetResString("errCommunication"), LinkamComms.GetControllerError());

        OnMTBError(MTBExceptionCode.CommunicationError, description);
        return false;
      }
      m_LinkamRunning = true;
      // standard connection done... fetching some data from controller is done in InitDeviceFromHardware
      if (!base.Connect())
      {
        return false;
      }
      return true;
    }

    public override bool Disconnect()
    {
      // Closing is only attempted if Connect has tried to open the link at least once.
      if (m_ConnectionCount > 0)
      {
        m_LinkamSynchronizer.Reset();
        uint res = LinkamComms.OpenComms(false, m_PortType, m_PortNumber);
        if (MTBMonitor.Instance.IsEnabled)
        {
          MTBMonitor.Instance.SendMessage(string.Format("(T95) --> OpenComms(false, {0}, {1})={2}", m_PortType, m_PortNumber, res));
        }
        // Waits for the disconnect event before the handlers are removed below. Otherwise the
        // event could arrive after detaching and be lost.
        m_LinkamSynchronizer.Wait(2000); // wait 2 sec max
      }
      LinkamComms.ControllerConnected -= LinkamControllerConnected;
      LinkamComms.ControllerDisconnected -= LinkamControllerDisconnected;
      return base.Disconnect();
    }

    public override string GetApplicationName()
    {
      return m_ApplicationName;
    }

    /// <summary>Connected while the controller runs (from Connect until its disconnect event).</summary>
    public override bool IsConnected
    {
      get { return m_LinkamRunning; }
    }

    public override string GetApplicationVersion()
    {
      // The first valid version is cached, and the controller is not queried again.
      if (m_ApplicationVersionString.Length > 0)
      {
        return this.m_ApplicationVersionString;
      }
      if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
      {
        return string.Empty;
      }
      if (m_LinkamRunning)
      {
        string controllerVersion = LinkamComms.GetControllerFirmwareVersion();
        if (MTBMonitor.Instance.IsEnabled)
        {
          MTBMonitor.Instance.SendMessage(string.Format("(T95) <-- GetControllerFirmwareVersion={0}", controllerVersion));
        }
        if (String.IsNullOrEmpty(controllerVersion))
        {
          return string.Empty;
        }
        // Leading and trailing 'v' and spaces are stripped, so " V1.23 " becomes "1.23". Strings
        // that are not numeric return empty and are not cached.
        controllerVersion = controllerVersion.Trim(new Char[] { 'v', 'V', ' ' });
        Double version;
        if (Double.TryParse(controllerVersion, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out version) == false)
        {
          return string.Empty;
        }
        this.m_ApplicationVersionString = controllerVersion;
      }

      return this.m_ApplicationVersionString;
    }

    public override string GetSerialNumber()
    {
      if (m_SerialNumber.Length > 0)
      {
        return m_SerialNumber;
      }
      if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
      {
        return string.Empty;
      }
      // Cached even when empty. An empty result causes a fresh query on the next call.
      this.m_SerialNumber = LinkamComms.GetControllerSerial();
      if (MTBMonitor.Instance.IsEnabled)
      {
        MTBMonitor.Instance.SendMessage(string.Format("(T95) <-- GetControllerSerial={0}", m_SerialNumber));
      }
      return this.m_SerialNumber;
    }

    public override bool Send(string message)
    {
      return false;
    }

    public override bool SendRead(string message, out string answer)
    {
      answer = string.Empty;
      return false;
    }
    /// <summary>
    /// Synchronized so that overlapping calls cannot interleave the read of m_Status and its
    /// comparison.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public override void DoMonitoring()
    {
      UInt64 oldStatus = m_Status;
      UInt64 status = ReadStatus();
      if (status == oldStatus)
      {
        return;
      }

      // The 64-bit status fills status bytes 0 to 7 in the platform's byte order.
      m_StatusBytes.SetBytes(0, BitConverter.GetBytes(status));

      Boolean ignore;
      Boolean onOff;
      MTBStatusMonitoringDelegate monitor;
      int changeCount;
      // Only bits 1 to 6 of bytes 0 and 5 are checked. Bit 0 (Error) and bit 7 are skipped.
      for (short i = 0; i < 8; i++)
      {
        switch (i)
        {
          case 0: continue;
          case 1:
          case 2:
          case 3:
          case 4:
          case 5:
          case 6: break;
          default: continue;
        }
        if (m_StatusBytes.IsToMonitor(0, i, out ignore, out onOff, out monitor, out changeCount))
        {
          monitor(0, i, ignore, onOff);
        }
        if (m_StatusBytes.IsToMonitor(5, i, out ignore, out onOff, out monitor, out changeCount))
        {
          monitor(5, i, ignore, onOff);
        }
      }
    }
    
    //
    // protected methods
    //
    protected override void Dispose(Boolean disposing)
    {
      // Logging is wrapped because Dispose must not throw.
      try
      {
        if (log.IsDebugEnabled) log.Debug("Dispose");
      }
      catch
      {
        // dispose has to throw no exception - maybe MtbApi changed so eatup exception here and do not log
      }
      base.Dispose(disposing);
    }
  }
}
