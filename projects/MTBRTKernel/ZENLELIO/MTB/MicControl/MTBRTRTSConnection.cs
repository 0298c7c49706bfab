/*
 * Keeps one process-wide connection to a realtime controller through a COM wrapper, and builds a
 * tree of the interface boards and LVDS devices found behind it. ConnectToRtSystem works in stages
 * under a lock. It opens two local network channels once each, starts the system and waits up to
 * ten seconds for the init-state handler to signal. It then fetches the wrapper's sub-interfaces,
 * turns on error tracing, reads the hardware into RtsHardwareInfo and adds board 0 to the hardware
 * tree. The nested RtServer singleton finds or launches the server host process and finds its
 * object in the COM running object table. RtsHardwareInfo, InterfaceBoard, LvdsLink and LvdsDevice
 * are rebuilt on each connect, searched by board, link, base address or name, and written to the
 * log or to XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Runtime.InteropServices;
using ZENLELIO.MTB.Api;
using log4net;
using System.Management;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

using Interop.RTWrapperLib;
using Interop.RTServerLib;


namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Singleton wrapper for ZENLELIO.RealtimeControllerWrapper .RT-System
  /// </summary>
  public partial class MTBRTRTSConnection
  {
    /// <summary>
    /// The class logger gets its own diagnostics, while the two named loggers below receive the
    /// dump lines fetched from the wrapper and from the RT-System, so log4net configuration can
    /// route those streams apart.
    /// </summary>
    private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly static ILog LogRtWrapper = LogManager.GetLogger("ZENLELIO.MTB.RTWrapper");
    private readonly static ILog LogRts = LogManager.GetLogger("ZENLELIO.MTB.RT-System");

    /// <summary>
    /// Lazy&lt;T&gt; with its default thread-safe mode runs the factory once, on the first read of
    /// Instance, so every caller shares one connection object.
    /// </summary>
    private static Lazy<MTBRTRTSConnection> instance = new Lazy<MTBRTRTSConnection>(() => { return new MTBRTRTSConnection(); });

    /// <summary>
    /// 0xffff is the common "no value" marker for board numbers, link numbers, device numbers and
    /// base addresses alike; the LvdsDevice constructor fills all of them with it, and search
    /// methods treat it as "any".
    /// </summary>
    public const UInt32 InvalidLvdsBaseaddress = 0xffff;
    public const string InvalidLvdsDeviceName = "";
    public const Int32 InvalidBoardNumber = 0xffff;
    public const Int32 InvalidLinkNumber = 0xffff;
    /// <summary>
    /// All bits set also marks the cached CAN29 bus select in LvdsDevice as not yet computed.
    /// </summary>
    public const UInt32 InvalidCan29BusSelect = 0xffffffff;
    /// <summary>
    /// One level of indentation, added per nesting level when the hardware tree is written to the
    /// log.
    /// </summary>
    public const string LoggingIntend = "    ";

    /// <summary>
    /// lockObj serializes ConnectToRtSystem; the two dump locks keep two threads from fetching the
    /// same dump source at once, and the RT-System lock also guards switching tracing on or off.
    /// </summary>
    private readonly object lockObj = new Object();
    private readonly object criticalSectionWrapperDump = new Object();
    private readonly object criticalSectionRtSytemDump = new Object();

    private IAimRealtimeControllerAsynchronControl m_AsynchCtrl;
    private IAimRealtimeControllerErrors m_ErrorCtrl;
    private IAimRealtimeControllerGlobalSettings m_GlobalSettings;
    private IAimHardwareInformation m_HardwareInformation;
    private IAimRealtimeControllerHardwareTree m_RTHardwareTree;
    private RealtimeControllerWrapper m_RTWrapper;
    private Boolean m_RtSystemIsConnected;
    private Boolean m_SimulationMode;

    private RtsHardwareInfo foundHardware = new RtsHardwareInfo();

    /// <summary>
    /// Set by RTWrapper_OnRealtimeInitStateChanged and waited on by ConnectToRtSystem; it is
    /// manual-reset, so it stays signaled after a successful start until DisconnectFromRtSystem
    /// resets it for the next attempt.
    /// </summary>
    private ManualResetEvent rtSystemIsBooted = new ManualResetEvent(false);

    /// <summary>
    /// Last init state reported by the handler; ConnectToRtSystem resets it before each
    /// InitRtSystem and reads it after the event fires.
    /// </summary>
    private enumRtHardwareInitState tempInitState;
    /// <summary>
    /// These flags make each Open call happen only once per connection attempt chain; only
    /// DisconnectFromRtSystem clears them.
    /// </summary>
    private Boolean openRtNetCalled;
    private Boolean openRtNetDataCalled;

    /// <summary>
    /// Protected so that instances come from Instance; resync starts enabled and no interface type
    /// is in use until OpenRtNet succeeds.
    /// </summary>
    protected MTBRTRTSConnection()
    {
      this.openRtNetCalled = false;
      this.openRtNetDataCalled = false;
      this.UsedInterfaceType = RtInterfaceType.None;
      this.UseResync = true;
    }


    public static MTBRTRTSConnection Instance { get { return instance.Value; } }

    /// <summary>
    /// low level connection to the RT-Server
    /// </summary>
    public ZiLowLevelProtocolServer RTServer { get { return RtServer.Instance.RTServer; } }

    /// <summary>
    /// communication object for accessing the RT-Server
    /// </summary>
    internal RealtimeControllerWrapper RTWrapper { get { return m_RTWrapper; } }
    internal IAimRealtimeControllerAsynchronControl AsynchCtrl { get { return m_AsynchCtrl; } }
    internal IRtsHardwareInfo FoundHardwareInfo { get { return foundHardware; } }
    internal IAimRealtimeControllerErrors ErrorCtrl { get { return m_ErrorCtrl; } }
    internal IAimRealtimeControllerGlobalSettings GlobalSettings { get { return m_GlobalSettings; } }
    internal IAimHardwareInformation HardwareInformation { get { return m_HardwareInformation; } }
    internal IAimRealtimeControllerHardwareTree RTHardwareTree { get { return m_RTHardwareTree; }  }
    internal Boolean UseResync { get; private set; }
    internal RtInterfaceType UsedInterfaceType { get; private set; }

    /// <summary>
    /// The mode can be changed freely until the wrapper exists; afterwards, only setting the value
    /// it already has is accepted.
    /// </summary>
    public Boolean SimulationMode
    {
      get
      {
        return m_SimulationMode;
      }
      set
      {
        // Changing the mode after initialization throws MTBException with AlreadyInitialized;
        // writing the same value is a no-op.
        if (IsInitialized && m_SimulationMode != value)
        {
          String errText = "SimulationMode \"" + value.ToString() + "\" must not set because the real time connection has already been initialized with SimulationMode \"" + m_SimulationMode.ToString() + "\"!";

          log.Warn("SimulationMode_set(): " + errText + " Ignoring call.");
          throw new MTBException(errText, (MTBExceptionCode)MTBRTErrorCode.AlreadyInitialized);
        }

        m_SimulationMode = value;
      }
    }
    /// <summary>
    /// Initialized means only that the wrapper object exists; the RT-System itself may still be
    /// disconnected, which IsRtSystemConnected reports.
    /// </summary>
    internal Boolean IsInitialized { get { return null != m_RTWrapper; } }
    public Boolean IsRtSystemConnected { get { return m_RtSystemIsConnected; } }
    /// <summary>
    /// Maps a board type to a display name; any type not listed, such as one added to the enum
    /// later, yields "unknown card (" plus the enum text.
    /// </summary>
    public static String ConvertToString(enumInterfaceType interfaceType)
    {
      switch (interfaceType)
      {
        case enumInterfaceType.eInterfaceCardbusLVD:
          return "Cardbus LVD";
        case enumInterfaceType.eInterfacePCIeG1:
          return "MicoIF";
        case enumInterfaceType.eInterfaceMicoIfHs:
          return "MicoIF HS";
        case enumInterfaceType.eInterfacePCIeLVDS:
          return "PCIe LVDS";
        case enumInterfaceType.eInterfacePCIGigaStar:
          return "PCI GigaStar";
        default:
          return "unknown card (" + interfaceType.ToString() + ")";
      }
    }
    /// <summary>
    /// Builds a " | "-joined list of the set flags in declaration order; for example eUserPortPCIe
    /// together with eUserPortPCIeG1LogicLevel5V gives "eUserPortPCIe |
    /// eUserPortPCIeG1LogicLevel5V". A flag whose value is zero can never be listed, because each
    /// test ANDs against it and compares with zero.
    /// </summary>
    public static String ConvertToString(enumUserPortConfiguration userPortConfiguration)
    {
      String ret = String.Empty;

      if ((userPortConfiguration & enumUserPortConfiguration.eUserPortPCIe) != 0)
        ret += "eUserPortPCIe | ";
      if ((userPortConfiguration & enumUserPortConfiguration.eUserPortPCIeG1AdcOnRearPort) != 0)
        ret += "eUserPortPCIeG1AdcOnRearPort | ";
      if ((userPortConfiguration & enumUserPortConfiguration.eUserPortPCIeG1DacOnRearPort) != 0)
        ret += "eUserPortPCIeG1DacOnRearPort | ";
      if ((userPortConfiguration & enumUserPortConfiguration.eUserPortPCIeG1DigInEnable) != 0)
        ret += "eUserPortPCIeG1DigInEnable | ";
      if ((userPortConfiguration & enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup1IsOutput) != 0)
        ret += "eUserPortPCIeG1DigIoGroup1IsOutput | ";
      if ((userPortConfiguration & enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup2IsOutput) != 0)
        ret += "eUserPortPCIeG1DigIoGroup2IsOutput | ";
      if ((userPortConfiguration & enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup3IsOutput) != 0)
        ret += "eUserPortPCIeG1DigIoGroup3IsOutput | ";
      if ((userPortConfiguration & enumUserPortConfiguration.eUserPortPCIeG1DigIoGroup4IsOutput) != 0)
        ret += "eUserPortPCIeG1DigIoGroup4IsOutput | ";
      if ((userPortConfiguration & enumUserPortConfiguration.eUserPortPCIeG1DigIoOnRearPort) != 0)
        ret += "eUserPortPCIeG1DigIoOnRearPort | ";
      if ((userPortConfiguration & enumUserPortConfiguration.eUserPortPCIeG1LogicLevel5V) != 0)
        ret += "eUserPortPCIeG1LogicLevel5V | ";
      // TrimEnd strips the trailing " | " left by the last appended flag; when no flag matched,
      // the result is an empty string.
      ret = ret.TrimEnd(new char[] { ' ', '|' });
      return ret;
    }
    /// <summary>
    /// Same scheme as the configuration overload: each set connection flag is appended with " | "
    /// and the trailing separator is trimmed.
    /// </summary>
    public static String ConvertToString(enumUserPortConnection userPortConnection)
    {
      String ret = String.Empty;

      if ((userPortConnection & enumUserPortConnection.eFrontPortConnectedSubHd26) != 0)
        ret += "eFrontPortConnectedSubHd26 | ";
      if ((userPortConnection & enumUserPortConnection.eHasAnalogPorts) != 0)
        ret += "eHasAnalogPorts | ";
      if ((userPortConnection & enumUserPortConnection.eNotConnected) != 0)
        ret += "eNotConnected | ";
      if ((userPortConnection & enumUserPortConnection.eRearPortConnectedSubHd15) != 0)
        ret += "eRearPortConnectedSubHd15 | ";
      if ((userPortConnection & enumUserPortConnection.eRearPortISGConnectedSubHd26) != 0)
        ret += "eRearPortISGConnectedSubHd26 | ";
      if ((userPortConnection & enumUserPortConnection.eRearPortISGConnectedSubHd44) != 0)
        ret += "eRearPortISGConnectedSubHd44 | ";
      if ((userPortConnection & enumUserPortConnection.eUndefinedConnection) != 0)
        ret += "eUndefinedConnection | ";
      ret = ret.TrimEnd(new char[] { ' ', '|' });
      return ret;
    }


    /// <summary>
    /// initialize the realtime system connection
    /// </summary>
    /// <returns>true if was successful</returns>
    internal Boolean Initialize()
    {
      // Calling Initialize again after success returns true at once without reconnecting the
      // wrapper.
      if (IsInitialized)
        return true;

      return ConnectToRtWrapper();
    }

    /// <summary>
    /// Uninitialize the realtime system connection
    /// </summary>
    /// <returns>true if was successful</returns>
    internal Boolean Uninitialize()
    {
      // The RT-System connection is closed before the wrapper, because DisconnectFromRtSystem
      // still calls into m_RTWrapper; any exception it rethrows leaves the wrapper connected.
      DisconnectFromRtSystem();

      DisconnectFromRtWrapper();

      return true;
    }

    internal Boolean ConnectToRtSystem(RtInterfaceType type, Boolean useResync)
    {
      // The whole connect sequence holds lockObj, so concurrent callers run it one after the other
      // and the second sees IsRtSystemConnected already true.
      lock (lockObj)
      {
        // 1. stage: Connect to RT-Server
        //--------------------------------

        if (log.IsDebugEnabled)
          log.DebugFormat("Connect({0}, {1})", type, useResync);

        // An existing connection counts as success even when type or useResync differ from the
        // ones it was made with.
        if (this.IsRtSystemConnected)
        {
          log.Warn("ConnectToRtSystem(): RT-System is already connected!");

          return true;
        }

        // Initialize must have created the wrapper before the RT-System can be connected.
        if (null == m_RTWrapper)
        {
          log.Error("ConnectToRtSystem(): RTWrapper is not connected now!");

          return false;
        }

        try
        {
          String type2Use;
          // Only LVDS and XRM map to a wrapper interface string; any other type throws
          // ArgumentOutOfRangeException, which the outer catch turns into a false return.
          switch (type)
          {
            case RtInterfaceType.LVDS:
              type2Use = "RtDll";
              break;
            case RtInterfaceType.XRM:
              type2Use = "RtDllHs";
              break;
            default:
              throw new ArgumentOutOfRangeException("type");

          }

          // If OpenRtNetData fails below, openRtNetCalled stays true, so a later retry skips this
          // first open and goes straight to the data channel.
          if (!openRtNetCalled)
          {
            try
            {
              // The finally block logs the wrapper's trace dump after the attempt whether it
              // succeeded or threw, and does the same for the two later stages.
              m_RTWrapper.OpenRtNet("localhost", 1966, 5, type2Use);
              openRtNetCalled = true;
              UsedInterfaceType = type;
            }
            catch (Exception ex)
            {
              log.Error("ConnectToRtSystem(): caused exception while OpenRtNet(\"localhost\", 1966, 5.0, \"" + type2Use + "\"): '" + ex.Message + "'!");
              return false;
            }
            finally
            {
              this.LogWrapperDump();
            }
          }

          if(!openRtNetDataCalled)
          {
            try
            {
              // The data channel is opened on the next port with the same host, timeout value and
              // interface string as the first channel.
              m_RTWrapper.OpenRtNetData("localhost", 1967, 5, type2Use);
              openRtNetDataCalled = true;
            }
            catch (Exception ex)
            {
              log.Error("ConnectToRtSystem(): caused exception while OpenRtNetData(\"localhost\", 1967, 5.0, \"" + type2Use + "\"): '" + ex.Message + "'!");
              return false;
            }
            finally
            {
              this.LogWrapperDump();
            }
          }

          try
          {
            // Resetting the state first keeps a Finished left over from an earlier attempt from
            // passing the check after the wait.
            tempInitState = enumRtHardwareInitState.eRtHardwareInitNotInitialized;
            m_RTWrapper.InitRtSystem();
            // The event is set for Finished, FirmwareUpdate, PowerOffRequested, Failed and
            // NotInitialized, but only Finished passes; for example a FirmwareUpdate report ends
            // the wait early and then fails the state check below.
            if (!rtSystemIsBooted.WaitOne(TimeSpan.FromSeconds(10d)))
            {
              log.Error("ConnectToRtSystem():  m_RTWrapper.InitRtSystem() failed with timeout!");
              // force is needed on every failure path here because m_RtSystemIsConnected is still
              // false, so an unforced disconnect would skip the teardown and leave the open flags
              // set.
              this.DisconnectFromRtSystem(true);
              return false;
            }
            else if (enumRtHardwareInitState.eRtHardwareInitFinished != tempInitState)
            {
              log.Error("ConnectToRtSystem():  m_RTWrapper.InitRtSystem() failed with enumRtHardwareInitState " + tempInitState.ToString());
              this.DisconnectFromRtSystem(true);
              return false;
            }

            // Even after a Finished report, the wrapper must confirm the link; otherwise the
            // attempt is rolled back like a failed init.
            if (m_RTWrapper.IsConnected() == false)
            {
              log.Error("ConnectToRtSystem(): can't connect to RT-System! Is Interfaceboard available?");
              this.DisconnectFromRtSystem(true);
              return false;
            }
          }
          catch (Exception ex)
          {
            // Any exception from InitRtSystem, the wait or IsConnected rolls the connection back
            // before returning false.
            log.Error("ConnectToRtSystem() caused exception while InitRtSystem(): '" + ex.Message + "'!");
            this.DisconnectFromRtSystem(true);
            return false;
          }
          finally
          {
            this.LogWrapperDump();
          }

          // 3. stage: get wrapper interfaces
          //----------------------------------
          if (!this.GetRtWrapperInterfaces())
          {
            // A missing sub-interface leaves the partly filled interface fields behind; the forced
            // disconnect clears them along with the connection.
            log.Error("ConnectToRtSystem() failed to access needed RT-Wrapper interfaces!");
            this.DisconnectFromRtSystem(true);
            return false;
          }

          // 4. stage: enable RT-System error routing
          //------------------------------------------
          EnableRtsErrorDump(true);


          // 5. Determine RT-Hardware configuration
          //--------------------------------------
          if (!foundHardware.Initialize(m_HardwareInformation))
          {
            // foundHardware.Initialize rebuilds the board list and fails when no board could be
            // read; error tracing is already on at this point, so the forced disconnect turns it
            // off again.
            log.Error("ConnectToRtSystem() failed to retrieve hardware info!");
            this.DisconnectFromRtSystem(true);
            return false;
          }

          if (log.IsDebugEnabled)
          {
            // The hardware tree is dumped only when Debug is enabled, although its lines are
            // written at Info level.
            log.Info("---- Found RTS hardware start");
            foundHardware.LogInfo(log, LoggingIntend);
            log.Info("---- Found RTS hardware end");
          }


          // The tree is locked for configuration while board 0 is added; the finally block
          // switches it to local driver configuration whether or not the add succeeded.
          m_RTHardwareTree.LockHardwareTree((int)enumHardwareTreeLockStatus.eLockConfigTree);
          try
          {
            // UseResync is stored before the add, so it keeps the requested value even when adding
            // the board throws.
            this.UseResync = useResync;

            m_RTHardwareTree.RtInterfaceBoardsAddBoard(0, 0, this.UseResync ? -1 : 0); // special condition: xrm-hi fw 0x2b00001 needs parameter 'bUseResync' = -1; else resync is off
            log.Info("ConnectToRtSystem(): added board: Index: 0; Number: 0; Resync: " + (this.UseResync ? "ON" : "OFF"));
          }
          catch (Exception ex)
          {
            log.Error("ConnectToRtSystem(): caused exception while adding first interfaceboard: '" + ex.Message + "'!");
            // This path returns without a disconnect: the channels and interfaces stay open,
            // IsRtSystemConnected stays false, and a retry skips both Open calls.
            return false;
          }
          finally
          {
            m_RTHardwareTree.LockHardwareTree((int)enumHardwareTreeLockStatus.eLocalDriverConfiguration);
          }

          // The connected flag is set only after every stage, including adding board 0, has
          // succeeded.
          m_RtSystemIsConnected = true;

          return true;
        }
        catch (Exception ex)
        {
          // Exceptions from unguarded steps, such as the type switch, enabling tracing, reading
          // the hardware or locking the tree, land here and return false without tearing down what
          // was already opened.
          log.Error("ConnectToRtSystem() caused exception: '" + ex.Message + "'!");
        }

        return false;
      }
    }

    /// <summary>
    /// Runs without lockObj; Uninitialize calls it unforced, while failed connect stages pass
    /// force=true to tear down a connection not yet marked as connected.
    /// </summary>
    internal Boolean DisconnectFromRtSystem(Boolean force = false)
    {
      if (log.IsDebugEnabled)
        log.Debug("DisconnectFromRtSystem()");

      if (force || m_RtSystemIsConnected)
      {
        try
        {
          // Tracing is disabled first because EnableRtsErrorDump needs m_ErrorCtrl, which the next
          // call sets to null.
          EnableRtsErrorDump(false);

          ClearRtWrapperInterfaces();

          m_RTWrapper.Disconnect();
        }
        catch (Exception ex)
        {
          log.Error("DisconnectFromRtSystem(): Exception occurred: " + ex.Message);
          // The exception is rethrown only after the finally block has reset the connection state,
          // so the object is marked disconnected even when the wrapper call failed.
          throw;
        }
        finally
        {
          // Clearing both open flags makes the next ConnectToRtSystem reopen both channels, and
          // resetting the event makes its next wait block until a fresh init-state report arrives.
          this.UsedInterfaceType = RtInterfaceType.None;
          m_RtSystemIsConnected = false;
          openRtNetCalled = false;
          openRtNetDataCalled = false;

          if (rtSystemIsBooted != null)
            this.rtSystemIsBooted.Reset();
        }
      }
      return true;
    }

    protected void Dispose(Boolean disposing)
    {
      try
      {
        // Only writes an Info line when Info logging is enabled; a failure while logging is caught
        // and logged as an error.
        if (log.IsInfoEnabled)
          log.Info(this + "Dispose()");
      }
      catch (Exception ex)
      {
        log.Error(this + "Dispose() caused exception: '" + ex.Message + "'!");
      }
    }

    internal Boolean ConnectClientToRtServer(String clientId, Int64 neededRTServerInitFlags)
    {
      // Both client methods pass straight through to the RtServer singleton.
      return RtServer.Instance.Connect(clientId, neededRTServerInitFlags);
    }

    internal Boolean DisconnectClientFromRtServer(String clientId)
    {
      return RtServer.Instance.Disconnect(clientId);
    }

    /// <summary>
    /// Fetches the wrapper's accumulated trace text and writes each non-empty line to the RTWrapper
    /// logger with an "RTW: " prefix.
    /// </summary>
    internal void LogWrapperDump()
    {
      if (null == m_RTWrapper)
      {
        log.Warn("LogWrapperDump(): m_RTWrapper == null!");
        return;
      }

      String traces = String.Empty;
      // Only the fetch runs under the lock; the lines are written to the log after it is released,
      // so a slow appender does not block another fetch.
      lock (criticalSectionWrapperDump)
      {
        try
        {
          traces = m_RTWrapper.GetWrapperDump();
        }
        catch (COMException ex)
        {
          log.Error("LogWrapperDump(): Get RTW Traces: COMException occurred: " + ex.Message);
        }
        catch (Exception ex)
        {
          log.Error("LogWrapperDump(): Get RTW Traces: Exception occurred: " + ex.Message);
        }
      }
      // A string holding only a NUL character is treated as empty, so nothing is logged for it.
      if (!String.IsNullOrEmpty(traces) && traces != "\0")
      {
        foreach (var s in traces.Split('\n'))
          if (!String.IsNullOrEmpty(s))
            LogRtWrapper.Info("RTW: " + s);
      }
    }

    /// <summary>
    /// Polls the RT-System error text and trace text; error lines go to the RT-System logger at
    /// Warn level and trace lines at Info level, each with an "RTC: " prefix.
    /// </summary>
    internal void LogRtsDump()
    {
      if (null == m_ErrorCtrl)
      {
        log.Warn("LogRtsDump(): m_ErrorCtrl == null!");
        return;
      }

      String errors = String.Empty;
      String traces = String.Empty;
      // Shares its lock with EnableRtsErrorDump, so tracing cannot be switched on or off in the
      // middle of a poll.
      lock (criticalSectionRtSytemDump)
      {
        try
        {
          errors = m_ErrorCtrl.GetError();
          traces = m_ErrorCtrl.ReadTrace();
        }
        catch (COMException ex)
        {
          log.Error("LogRtsDump(): Polling Traces: COMException occurred: " + ex.Message);
        }
        catch (Exception ex)
        {
          log.Error("LogRtsDump(): Polling Traces: Exception occurred: " + ex.Message);
        }
      }
      if (!String.IsNullOrEmpty(errors) && errors != "\0")
      {
        foreach (var s in errors.Split('\n'))
          if (!String.IsNullOrEmpty(s))
          {
            // When the third character is a colon, the first two characters are replaced with the
            // current UTC hour; for example, at 13 h UTC the line "07:15:22 overrun" is logged as
            // "RTC: 13:15:22 overrun".
            if (s.Length > 2 && s[2] == ':')
              LogRts.Warn("RTC: " + DateTime.UtcNow.Hour.ToString("00") + s.Substring(2));
            else
              LogRts.Warn("RTC: " + s);
          }
      }
      if (!String.IsNullOrEmpty(traces) && traces != "\0")
      {
        foreach (var s in traces.Split('\n'))
          if (!String.IsNullOrEmpty(s))
            LogRts.Info("RTC: " + s);
      }
    }


    /// <summary>
    /// Fetches the five sub-interfaces in a fixed order and stops at the first one that is missing,
    /// logging which one; returns true only when all five are set.
    /// </summary>
    private Boolean GetRtWrapperInterfaces()
    {
      if (null == m_RTWrapper)
        return false;

      try
      {
        // The trace flags are read only to be written to the debug log.
        Int32 dbFlags = m_RTWrapper.TraceFlags;
        if (log.IsDebugEnabled)
          log.Debug("m_RTWrapper.TraceFlags returns '" + dbFlags + "'!");

        // The as-cast yields null when the returned COM object does not implement the expected
        // interface, which the null checks below report.
        m_RTHardwareTree = m_RTWrapper.HardwareTree() as IAimRealtimeControllerHardwareTree;
        if (null != m_RTHardwareTree)
        {
          m_AsynchCtrl = m_RTWrapper.AsynchronControl() as IAimRealtimeControllerAsynchronControl;
          if (null != m_AsynchCtrl)
          {
            m_HardwareInformation = m_RTWrapper.HardwareInformation() as IAimHardwareInformation;
            if (null != m_HardwareInformation)
            {
              m_ErrorCtrl = m_RTWrapper.Errors() as IAimRealtimeControllerErrors;
              if (null != m_ErrorCtrl)
              {
                m_GlobalSettings = m_RTWrapper.GlobalSettings() as IAimRealtimeControllerGlobalSettings;
                if (null != m_GlobalSettings)
                {
                  return true;
                }
                else
                  log.Error("GetRtWrapperInterfaces(): m_GlobalSettings == null!");
              }
              else
                log.Error("GetRtWrapperInterfaces(): m_ErrorCtrl == null!");
            }
            else
              log.Error("GetRtWrapperInterfaces(): m_HardwareInformation == null!");
          }
          else
            log.Error("GetRtWrapperInterfaces(): m_AsynchCtrl == null!");
        }
        else
          log.Error("GetRtWrapperInterfaces(): m_RTHardwareTree == null!");
      }
      catch (COMException ex)
      {
        log.Error("GetRtWrapperInterfaces(): Getting RT-Wrapper-Interfaces failed with COMException: " + ex.Message);
      }
      catch (Exception ex)
      {
        log.Error("GetRtWrapperInterfaces(): Getting RT-Wrapper-Interfaces failed with Exception: " + ex.Message);
      }

      return false;
    }

    private void ClearRtWrapperInterfaces()
    {
      // Only the sub-interfaces are dropped here; m_RTWrapper itself stays set, so IsInitialized
      // remains true.
      m_GlobalSettings = null;
      m_ErrorCtrl = null;
      m_HardwareInformation = null;
      m_AsynchCtrl = null;
      m_RTHardwareTree = null;
    }

    private void EnableRtsErrorDump(Boolean enable)
    {
      // Does nothing while the error interface is not available, for example after
      // ClearRtWrapperInterfaces.
      if (null != m_ErrorCtrl)
      {
        lock (criticalSectionRtSytemDump)
        {
          // Enabling combines the save-error and send-always trace flags; disabling writes the
          // no-tracing value.
          m_ErrorCtrl.EnableTrace((uint)((enable) ? (enumTraceSettings.eTraceFlagSaveError | enumTraceSettings.eTraceFlagSendAlways) : enumTraceSettings.eNoTracingEnabled));
        }
      }
    }


    /// <summary>
    /// Receives init-state reports while InitRtSystem runs and wakes the thread waiting in
    /// ConnectToRtSystem.
    /// </summary>
    private void RTWrapper_OnRealtimeInitStateChanged(enumRtHardwareInitState initState)
    {
      if (log.IsInfoEnabled)
        log.InfoFormat("RTWrapper_OnRealtimeInitStateChanged({0})", initState);

      // The state is stored before the event is set, so the thread woken by the event reads the
      // state that caused the wake-up.
      this.tempInitState = initState;

      switch (initState)
      {
        case enumRtHardwareInitState.eRtHardwareInitFailed:
          log.Error("RTWrapper_OnRealtimeInitStateChanged(): Error eRtHardwareInitFailed at initialization realtime controller.");
          {
            // The event is set before throwing, so the waiting thread wakes at once and then
            // rejects the state instead of running into the ten-second timeout.
            rtSystemIsBooted.Set();
            throw new MTBException("Error at initialization realtime controller.", (MTBExceptionCode)MTBRTErrorCode.CantBeInitialized);
          }
        case enumRtHardwareInitState.eRtHardwareInitFinished:
          // Finished is the only state that lets ConnectToRtSystem continue past the state check.
          rtSystemIsBooted.Set();
          break;
        case enumRtHardwareInitState.eRtHardwareInitFirmwareUpdate:
          // Firmware update and power-off requests also end the wait, but ConnectToRtSystem then
          // fails because the state is not Finished.
          rtSystemIsBooted.Set();
          break;
        case enumRtHardwareInitState.eRtHardwareInitNotInitialized:
          log.Error("RTWrapper_OnRealtimeInitStateChanged(): Error eRtHardwareInitNotInitialized at initialization realtime controller.");
          {
            // As with Failed, the waiter is woken before the exception leaves the handler.
            rtSystemIsBooted.Set();
            throw new MTBException("Error at initialization realtime controller.", (MTBExceptionCode)MTBRTErrorCode.CantBeInitialized);
          }
        case enumRtHardwareInitState.eRtHardwareInitPowerOffRequested:
          rtSystemIsBooted.Set();
          break;
        case enumRtHardwareInitState.eRtHardwareInitInProgress:
          // In-progress reports leave the event unset, so the wait keeps running until a final
          // state arrives or the ten seconds pass.
          break;
      }
    }

    private partial class RtServer
    {
      /// <summary>
      /// RtServer is a singleton that finds or launches the host process of the low-level protocol
      /// server and reads its COM object from the running object table into rtServer.
      /// </summary>
      private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      /// <summary>
      /// ole32 entry points used to walk the COM running object table and to create bind contexts
      /// for reading moniker display names.
      /// </summary>
      [DllImport("ole32.dll")]
      private static extern void CreateBindCtx(int reserved, out System.Runtime.InteropServices.ComTypes.IBindCtx ppbc);

      [DllImport("ole32.dll")]
      private static extern int GetRunningObjectTable(int reserved, out System.Runtime.InteropServices.ComTypes.IRunningObjectTable prot);

      /// <summary>
      /// The host executable is started from the directory of the current process's main module
      /// when no instance is already running.
      /// </summary>
      private const string hostExecuterFileName = "OBBEVIKProtocolServerx64.exe";
      private const Boolean useSideBySide = true;

      private static readonly Lazy<RtServer> instance = new Lazy<RtServer>(() => { return new RtServer(); });

      private readonly List<String> clients = new List<String>();

      /// <summary>
      /// hostExecuter holds either an adopted process or one launched here; hostExecuterStartedByMe
      /// decides whether StopRtServer closes it.
      /// </summary>
      private Process hostExecuter;
      private Boolean hostExecuterStartedByMe;

      /// <summary>
      /// Set only by GetRTServer when the running object table holds a matching object.
      /// </summary>
      private ZiLowLevelProtocolServer rtServer;

      private RtServer()
      {
      }

      public static RtServer Instance { get { return instance.Value; } }

      public ZiLowLevelProtocolServer RTServer { get { return rtServer; } }


      /// <summary>
      /// Writes the display name of every entry in the running object table to the debug log,
      /// creating a fresh bind context for each entry.
      /// </summary>
      private static void PrintRot()
      {
        System.Runtime.InteropServices.ComTypes.IRunningObjectTable rot;
        if (GetRunningObjectTable(0, out rot) == 0)
        {
          System.Runtime.InteropServices.ComTypes.IEnumMoniker enumMoniker;
          rot.EnumRunning(out enumMoniker);
          IntPtr fetched = IntPtr.Zero;
          var moniker = new System.Runtime.InteropServices.ComTypes.IMoniker[1];
          while (enumMoniker.Next(1, moniker, fetched) == 0)
          {
            System.Runtime.InteropServices.ComTypes.IBindCtx bindCtx;
            CreateBindCtx(0, out bindCtx);
            string displayName;
            moniker[0].GetDisplayName(bindCtx, null, out displayName);
            log.Debug("Display Name: " + displayName);
          }
        }
      }

      /// <summary>
      /// Adds one to the counter passed by reference; exceptions are caught and logged.
      /// </summary>
      private void OnCheckClientCount(ref int clientCount)
      {
        try
        {
          clientCount = clientCount + 1;
        }
        catch (Exception ex) 
        {
          log.Error("OnCheckClientCount(): Exception caused: " + ex.Message);
        }
      }

      /// <summary>
      /// Returns true only for a tracked process that has not exited, or when the exit check is
      /// refused with the error code tested below.
      /// </summary>
      private Boolean IsRtServerRunning()
      {
        if (null != hostExecuter)
        {
          try
          {
            // Reading Handle opens the process handle, so access problems surface here and reach
            // the catch blocks below.
            if (hostExecuter.Handle != null)
            { };

            if (!hostExecuter.HasExited)
            {
              return true;
            }
          }
          catch (Win32Exception ex)
          {
            // With this error code the process is taken as running, since it may belong to a
            // different user account; any other Win32 error counts as not running.
            if (ex.ErrorCode == unchecked((int)0x80004005))
            {
              log.Info("IsRtServerRunning(): hostExecuter.HasExited failed with E_ACCESSDENIED! May be a different user account. Assuming its running!");
              return true;
            }
            log.Warn("IsRtServerRunning(): hostExecuter.HasExited failed with Win32Exception: " + ex.Message);
            return false;
          }
          catch (Exception ex)
          {
            log.Warn("IsRtServerRunning(): hostExecuter.HasExited failed with exception: " + ex.Message);
            return false;
          }
        }
        return false;
      }

      /// <summary>
      /// Enumerates the running object table, picks the first entry whose display name is exactly
      /// "!RtServerObject" and stores its object as rtServer when it implements
      /// ZiLowLevelProtocolServer.
      /// </summary>
      private Boolean GetRTServer()
      {
        try
        {
          System.Runtime.InteropServices.ComTypes.IRunningObjectTable rot;
          if (GetRunningObjectTable(0, out rot) == 0)
          {
            System.Runtime.InteropServices.ComTypes.IEnumMoniker enumMoniker;
            rot.EnumRunning(out enumMoniker);
            IntPtr fetched = IntPtr.Zero;
            var moniker = new System.Runtime.InteropServices.ComTypes.IMoniker[1];
            while (enumMoniker.Next(1, moniker, fetched) == 0)
            {
              System.Runtime.InteropServices.ComTypes.IBindCtx bindCtx;
              CreateBindCtx(0, out bindCtx);
              string displayName;
              moniker[0].GetDisplayName(bindCtx, null, out displayName);
              if (displayName == "!RtServerObject")
              {
                object RTServerObject = null;
                // GetObject returns 0 on success; a non-zero result or a null object goes to the
                // error branch.
                if (rot.GetObject(moniker[0], out RTServerObject) == 0 && RTServerObject != null)
                {
                  log.Info("GetRTServer(): RTServer object found in running object table.");

                  // An extra COM reference is taken on the object's IUnknown before the interface
                  // check.
                  Marshal.AddRef(Marshal.GetIUnknownForObject(RTServerObject));

                  // The is-test performs the COM interface query; only a successful query is
                  // stored in rtServer.
                  if (RTServerObject is ZiLowLevelProtocolServer)
                  {
                    log.Info("GetRTServer(): queried internal interface of RTServer successfully.");
                    this.rtServer = (ZiLowLevelProtocolServer)RTServerObject;

                    return true;
                  }
                  else
                  {
                    log.Error("GetRTServer(): failed to query internal interface of RTServer!");

                    return false;
                  }
                }
                else
                {
                  log.Error("GetRTServer(): failed to query object interface of RTServer!");

                  ZiLowLevelProtocolServer tmpSrv = (ZiLowLevelProtocolServer)RTServerObject;

                  return false;
                }
              }
            }
            // Reached when the table was walked to the end without a matching display name.
            log.Error("GetRTServer(): no RTServer object found in running object table!");
          }
        }
        catch (COMException ex)
        {
          log.Error("GetRTServer(): Getting RTServer object failed with COMException: " + ex.Message);
        }
        catch (Exception ex)
        {
          log.Error("GetRTServer(): Getting RTServer object failed with Exception: " + ex.Message);
        }
        return false;
      }

      /// <summary>
      /// Reuses a tracked or already running host process when it finds one, and otherwise launches
      /// the executable from the application directory; the return value comes from the final
      /// IsRtServerRunning check.
      /// </summary>
      private Boolean StartRtServer()
      {
        if (IsRtServerRunning())
        {
          return true;
        }


        // The application directory is taken from the current process's main module and is used
        // both for the location check and to build the launch path.
        string appPath = Process.GetCurrentProcess().MainModule.FileName;
        if (log.IsInfoEnabled) 
          log.Info("StartRtServer(): filename = \"" + appPath + "\".");

        string appDirectory = Path.GetDirectoryName(appPath);
        if (log.IsInfoEnabled) 
          log.Info("StartRtServer(): RtServer is expected to be started from directory \"" + appDirectory + "\"...");


        try
        {
          // Process names carry no extension, so the ".exe" is stripped before searching.
          Process[] matchingProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(hostExecuterFileName));
          if (matchingProcesses.Length > 0)
          {
            // The first match is adopted before its path is read, so a failure reading its modules
            // still leaves it tracked in hostExecuter.
            this.hostExecuter = Process.GetProcessById(matchingProcesses[0].Id);

            String foundProcessorFilename = matchingProcesses[0].Modules[0].FileName;

            if (!String.IsNullOrEmpty(foundProcessorFilename))
            {
              String foundProcessorDirectory = Path.GetDirectoryName(foundProcessorFilename);
              // An instance found in the same directory only gets a warning and one from elsewhere
              // gets an error, but both are used.
              if (0 == String.Compare(appDirectory, foundProcessorDirectory, StringComparison.OrdinalIgnoreCase))
                log.Warn("StartRtServer(): \"OBBEVIKProtocolServerx64.exe\" was already started from my directory! Use it anyway.");
              else
                log.Error("StartRtServer(): \"OBBEVIKProtocolServerx64.exe\" was already started from directory \"" + foundProcessorDirectory + "\"! Use it anyway.");
            }
          }

        }
        catch (Exception ex) 
        {
          log.Error("StartRtServer(): hostExecuter.HasExited failed with exception: " + ex.Message);
        }

        // If an adopted instance is alive, no new process is started.
        if (IsRtServerRunning())
        {
          return true;
        }



        Stopwatch watch = new Stopwatch();
        watch.Start();

        string arguments = String.Empty;

        string fullpath = Path.Combine(appDirectory, hostExecuterFileName);

        try
        {
          ProcessStartInfo startInfo = new ProcessStartInfo();

          startInfo.Arguments = arguments;
          startInfo.FileName = fullpath;
          // UseShellExecute false starts the executable directly, with an empty argument string.
          startInfo.UseShellExecute = false;

          DateTime tempStart = DateTime.Now;
          log.Info("StartRtServer(): Try to start \"" + startInfo.FileName + " " + startInfo.Arguments + "... ");

          this.hostExecuter = Process.Start(startInfo);
          if (null == this.hostExecuter)
          {
            log.Error("StartRtServer(): hostExecuter == null!");
          }
          else
          {
            // Waits up to 2000 ms for the new process to become idle; a timeout is only logged as
            // a warning.
            if (this.hostExecuter.WaitForInputIdle(2000))
            {
              log.Info("StartRtServer(): hostExecuter entered idle state.");
            }
            else
            {
              log.Warn("StartRtServer(): hostExecuter failed to enter idle state!");
            }

            if (log.IsInfoEnabled) log.Info("StartRtServer(): started successfully!");
          }
        }
        catch (Exception ex)
        {
          log.Error("StartRtServer(): Failed to start \"" + fullpath + "\". Exception: \"" + ex.Message + "\".");
        }

        // Whether any step above threw, this check decides the result; a live process is marked as
        // launched here and gets 250 ms before the call returns.
        if (IsRtServerRunning())
        {
          hostExecuterStartedByMe = true;
          Thread.Sleep(250);
          return true;
        }
        else
          return false;
      }

      /// <summary>
      /// Closes the main window and releases the handle only for a process launched by
      /// StartRtServer; an adopted process is just dropped from tracking. Always returns true.
      /// </summary>
      private Boolean StopRtServer()
      {
        if (IsRtServerRunning())
        {
          if (this.hostExecuterStartedByMe)
          {
            hostExecuter.CloseMainWindow();
            hostExecuter.Close();
          }
          this.hostExecuter = null;
        }
        return true;
      }
   }




    #region external communication structure
    //### structure definitions of serialized RTS-HW-info data

    public interface ISerialize
    {
      /// <summary>
      /// Implementations write attributes and child elements into an element the caller has already
      /// opened and will close.
      /// </summary>
      void Serialize(XmlWriter writer);
    }

    public interface ILvdsDeviceInfo : ISerialize
    {
      UInt32 InterfaceBoardNumber { get; }
      UInt32 LvdsLinkNumber { get; }
      UInt32 BaseAddress { get; }
      String DeviceName { get; }
      UInt32 FpgaRevisionNumber { get; }
      UInt32 HardwareRevisionNumber { get; }
      enumLVDSConnectionType LinkSpeed { get; }
      UInt32 Can29BusSelect { get; }

      /// <summary>
      /// Tells whether this device matches a base address or name; InvalidLvdsBaseaddress or an
      /// empty name mean that criterion is unused.
      /// </summary>
      Boolean IsIdent(UInt32 baseAddress, String name);

    }

    /// <summary>
    /// One device on an LVDS link, or the board's own internal device; a valid board number, link
    /// number and base address are needed before Can29BusSelect can be read.
    /// </summary>
    public class LvdsDevice : ILvdsDeviceInfo, ICloneable
    {
      /// <summary>
      /// Cache for the bus select value; the marker means it has not been computed yet.
      /// </summary>
      private UInt32 busSelect = InvalidCan29BusSelect;
      /// <summary>
      /// This offset is added on top of the device's base address when the bus select value is
      /// computed.
      /// </summary>
      private UInt32 busSelectOffset = 0x2;

      private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      public LvdsDevice()
      {
        // Every number starts as the 0xffff marker and the name as empty, so a device that is
        // never initialized fails the bus select calculation.
        this.InterfaceBoardNumber = InvalidLvdsBaseaddress;
        this.LvdsLinkNumber = InvalidLvdsBaseaddress;
        this.DeviceNumber = InvalidLvdsBaseaddress;
        this.DeviceName = InvalidLvdsDeviceName;
        this.BaseAddress = InvalidLvdsBaseaddress;
        this.FpgaRevisionNumber = 0;
        this.HardwareRevisionNumber = 0;
        this.LinkSpeed = enumLVDSConnectionType.eLVDSInvalid;
      }

      // Serialized fields
      public UInt32 InterfaceBoardNumber { get; set; }
      public UInt32 LvdsLinkNumber { get; set; }
      public UInt32 DeviceNumber { get; set; }
      public UInt32 BaseAddress { get; set; }
      public String DeviceName { get; set; }
      public UInt32 FpgaRevisionNumber { get; set; }
      public UInt32 HardwareRevisionNumber { get; set; }
      public enumLVDSConnectionType LinkSpeed { get; set; }

      // Calculated fields
      public UInt32 Can29BusSelect
      {
        get
        {
          // The value is computed on first read and cached; later changes to the board, link or
          // base address do not update it.
          CalculateBusselect();
          return this.busSelect;
        }
      }

      /// <summary>
      /// Throws ArgumentOutOfRangeException while the board number, link number or base address
      /// still holds the marker, so reading Can29BusSelect, logging or serializing such a device
      /// throws.
      /// </summary>
      private void CalculateBusselect()
      {
        if (this.busSelect == InvalidCan29BusSelect)
        {
          if (this.InterfaceBoardNumber == InvalidLvdsBaseaddress)
            throw new ArgumentOutOfRangeException(this.DeviceName + ": InterfaceBoardNumber '" + this.InterfaceBoardNumber + "' is not valid!");
          if (this.LvdsLinkNumber == InvalidLvdsBaseaddress)
            throw new ArgumentOutOfRangeException(this.DeviceName + ": LvdsLinkNumber '" + this.LvdsLinkNumber + "' is not valid!");
          if (this.BaseAddress == InvalidLvdsBaseaddress)
            throw new ArgumentOutOfRangeException(this.DeviceName + ": BaseAddress '" + this.BaseAddress + "' is not valid!");

          // The board number fills the top byte, the link number the next byte, and base address
          // plus offset are added below; for example board 1, link 2, base 0x40 gives 0x01000000 |
          // 0x00020000 = 0x01020000, plus 0x40 plus 2 = 0x01020042.
          this.busSelect = (((this.InterfaceBoardNumber << 24) |
              (this.LvdsLinkNumber << 16)) +
              this.BaseAddress + busSelectOffset);
        }

      }

      /// <summary>
      /// Validates the arguments, reads one device from the hardware-information interface and
      /// fills this object; returns false on invalid arguments, on a failed read, or when no valid
      /// base address was reported.
      /// </summary>
      public Boolean Initialize(IAimHardwareInformation hardwareInformationInterface, UInt32 boardNumber, ILvdsLink lvdsLink, UInt32 lvdsDeviceIndex)
      {
        if (null == hardwareInformationInterface)
        {
          log.WarnFormat("Initialize(): invalid parameter hardwareInformationInterface == '{0}'!", hardwareInformationInterface);
          return false;
        }
        if (boardNumber == InvalidLvdsBaseaddress)
        {
          log.WarnFormat("Initialize(): invalid parameter boardNumber == '{0}'!", boardNumber);
          return false;
        }
        if (null == lvdsLink)
        {
          log.Warn("Initialize(): invalid parameter lvdsLink == null!");
          return false;
        }
        if (lvdsLink.HwInfoIndex == InvalidLvdsBaseaddress || lvdsLink.Index == InvalidLvdsBaseaddress)
        {

          log.WarnFormat("Initialize(): invalid parameter lvdsLink.HwInfoIndex == {0} or lvdsLink.Index == {1}!", lvdsLink.HwInfoIndex, lvdsLink.Index);
          return false;
        }
        // Device index 0 is rejected because 0 is the number of the board's internal device;
        // InterfaceBoard passes j + 1, so real devices are numbered from 1.
        if (lvdsDeviceIndex == 0 || lvdsDeviceIndex == InvalidLvdsBaseaddress)
        {
          log.WarnFormat("Initialize(): invalid parameter lvdsDeviceIndex == '{0}'!", lvdsDeviceIndex);
          return false;
        }

        try
        {
          string lvdsDeviceName = null;
          UInt32 baseAddress = 0;
          UInt32 fpgaRev = 0;
          UInt32 hwRev = 0;
          enumLVDSConnectionType connType = enumLVDSConnectionType.eLVDSInvalid;

          // The hardware is queried by the link's HwInfoIndex, while the device stores the link's
          // Index as its LvdsLinkNumber; for some board types the two differ.
          hardwareInformationInterface.GetLvdsDeviceInfo(boardNumber, lvdsLink.HwInfoIndex, lvdsDeviceIndex, out lvdsDeviceName, out baseAddress, out fpgaRev, out hwRev, out connType);

          // Board, link and device numbers are stored before the reported values are checked, so a
          // rejected device still carries them.
          this.InterfaceBoardNumber = boardNumber;
          this.LvdsLinkNumber = lvdsLink.Index;
          this.DeviceNumber = lvdsDeviceIndex;
          String errorString = String.Empty;
          if (!String.IsNullOrWhiteSpace(lvdsDeviceName))
          {
            this.DeviceName = lvdsDeviceName;
          }
          else
            errorString = String.Format("Invalid device name \"{0}\"! ", lvdsDeviceName);

          // A base address of 0 keeps the 0xffff marker, which makes CalculateBusselect below
          // throw; the catch then returns false and the device is not added to its link.
          if (baseAddress > 0)
          {
            this.BaseAddress = baseAddress;
          }
          else
            errorString += String.Format("Invalid base Address \"{0}\"! ", baseAddress);

          // Invalid or not-connected link speeds leave LinkSpeed at eLVDSInvalid and are only
          // reported; a bad name or link speed alone does not reject the device.
          if (connType != enumLVDSConnectionType.eLVDSInvalid && connType != enumLVDSConnectionType.eLVDSNotConnected)
          {
            this.LinkSpeed = connType;
          }
          else
            errorString += String.Format("Invalid link speed \"{0}\"! ", this.LinkSpeed);


          if (!String.IsNullOrEmpty(errorString))
            log.ErrorFormat("Initialize (0x{0}, {1}, {2}, {3}): {4}", hardwareInformationInterface, boardNumber, lvdsLink.HwInfoIndex, lvdsDeviceIndex, errorString);

          // The bus select is computed here, so a missing base address is caught now instead of on
          // the first later read.
          CalculateBusselect();

          return true;
        }
        catch (Exception ex)
        {
          log.ErrorFormat("Initialize(0x{0}, {1}, {2}, {3}): call of GetLvdsDeviceInfo() caused exception: '{4}'!",
            hardwareInformationInterface, boardNumber, lvdsLink.HwInfoIndex, lvdsDeviceIndex, ex.Message);
        }

        return false;
      }

      public bool IsIdent(UInt32 baseAddress, string name)
      {
        // With neither a base address nor a name there is nothing to compare, so the call fails.
        if (baseAddress == InvalidLvdsBaseaddress && String.IsNullOrEmpty(name))
        {
          log.ErrorFormat(this + "IsIdent(0x{0:x},{1}): one parameter must be valid!", baseAddress, name);
          return false;
        }
        else if (0 == this.LvdsLinkNumber && 0 == this.DeviceNumber)
        {
          // internal device
          enumInterfaceType interfaceType;
          try
          {
            // Internal devices are named with their board type's enum text, so parsing that text
            // back gives the board type; any other name makes this device not match.
            interfaceType = (enumInterfaceType)Enum.Parse(typeof(enumInterfaceType), this.DeviceName, true);
          }
          catch (Exception ex)
          {
            log.DebugFormat("{0}.IsIdent(0x{1:x},{2}): failed to convert internal DeviceName '{3}' to interface type enum! Exception: '{4}'",
              this, baseAddress, name, this.DeviceName, ex.Message);
            return false;
          }

          String wantedName;
          // Only three board types have an expected search name; any other type cannot be matched
          // through its internal device.
          switch (interfaceType)
          {
            case enumInterfaceType.eInterfaceCardbusLVD:
              wantedName = "ExpressCardIF";
              break;
            case enumInterfaceType.eInterfacePCIeG1:
              wantedName = "MicoIF";
              break;
            case enumInterfaceType.eInterfaceMicoIfHs:
              wantedName = "MicoIF-HS";
              break;
            default:
              log.WarnFormat("{0}.Ident(): my interface board type '{1}' is unknown!", this, interfaceType);
              wantedName = String.Empty;
              break;

          }

          // Internal devices are matched by name alone, ignoring case; the base address is
          // ignored, and an empty wanted name never matches.
          bool hit = (!String.IsNullOrEmpty(wantedName) && 0 == String.Compare(name, wantedName, StringComparison.OrdinalIgnoreCase));
          log.DebugFormat("{0}.IsIdent(0x{1:x},{2}): its {3}me.", this, baseAddress, name, hit ? String.Empty : "not ");
          return hit;
        }
        else
        {
          // LVDS device
          if (baseAddress != InvalidLvdsBaseaddress && baseAddress == this.BaseAddress)
          {
            // A matching base address wins even when the name differs; the mismatch is only
            // logged. Without a base match the result is a case-insensitive name comparison, so
            // for example (0x40, "Foo") matches a device at 0x40 named "Bar".
            if (!String.IsNullOrEmpty(name) && 0 != String.Compare(name, this.DeviceName, StringComparison.OrdinalIgnoreCase))
              log.WarnFormat(this + "IsIdent(): base address '0x{0:x}' is correct but device name differs. Searched: '{1}'. Me: '{2}'. Use it anyway.", baseAddress, name,
                this.DeviceName);

            return true;
          }
          else
            return 0 == String.Compare(name, this.DeviceName, StringComparison.OrdinalIgnoreCase);
        }
      }

      public void LogInfo(ILog logger = null, string prefix = "")
      {
        // Falls back to the class logger when no logger is passed.
        ILog log2Use = (logger != null) ? logger : log;

        log2Use.InfoFormat("{0}deviceName: {1}", prefix, this.DeviceName);
        log2Use.InfoFormat("{0}interfaceBoardNumber: {1}", prefix, this.InterfaceBoardNumber);
        log2Use.InfoFormat("{0}lvdsLinkNumber: {1}", prefix, this.LvdsLinkNumber);
        log2Use.InfoFormat("{0}deviceNumber: {1}", prefix, this.DeviceNumber);
        log2Use.InfoFormat("{0}baseAdddress: 0x{1:x}", prefix, this.BaseAddress);
        log2Use.InfoFormat("{0}linkSpeed: {1}", prefix, this.LinkSpeed);
        log2Use.InfoFormat("{0}fpgaRevisionNumber: 0x{1:x}", prefix, this.FpgaRevisionNumber);
        log2Use.InfoFormat("{0}hardwareRevisionNumber: 0x{1:x}", prefix, this.HardwareRevisionNumber);
        // Reading Can29BusSelect here computes and caches the value, and throws for a device whose
        // numbers were never filled in.
        log2Use.InfoFormat("{0}can29BusSelect: 0x{1:x}", prefix, this.Can29BusSelect);
      }


      /// <summary>
      /// Numbers are written in decimal and LinkSpeed as its enum name; FpgaRevisionNumber and
      /// HardwareRevisionNumber stay 0 for LVDS devices because Initialize does not store them.
      /// </summary>
      public void Serialize(XmlWriter writer)
      {
        writer.WriteAttributeString("InterfaceBoardNumber", InterfaceBoardNumber.ToString("D"));
        writer.WriteAttributeString("LvdsLinkNumber", LvdsLinkNumber.ToString("D"));
        writer.WriteAttributeString("DeviceNumber", DeviceNumber.ToString("D"));
        writer.WriteAttributeString("DeviceName", this.DeviceName);
        writer.WriteAttributeString("BaseAddress", BaseAddress.ToString("D"));
        writer.WriteAttributeString("LinkSpeed", LinkSpeed.ToString());
        writer.WriteAttributeString("FpgaRevisionNumber", FpgaRevisionNumber.ToString("D"));
        writer.WriteAttributeString("HardwareRevisionNumber", HardwareRevisionNumber.ToString("D"));
        writer.WriteAttributeString("Can29BusSelect", this.Can29BusSelect.ToString("D"));
      }
      public override string ToString()
      {
        // Used as the "[name] " prefix of this class's log lines; an empty name shows as
        // "unknown".
        return "[" + (String.IsNullOrEmpty(this.DeviceName)?"unknown":this.DeviceName) + "] ";
      }
      #region ICloneable Members

      public object Clone()
      {
        // MemberwiseClone copies every field, including a cached bus select value; all fields are
        // value types or strings, so the copy shares no mutable state.
        object ret = this.MemberwiseClone();

        return ret;
      }

      #endregion
    }

    public interface ILvdsLink
    {
      String Name { get; }
      UInt32 HwInfoIndex { get; }
      UInt32 Index { get; }
      List<LvdsDevice> LvdsDevices { get; }
    }

    public class LvdsLink :  ILvdsLink, ISerialize
    {
      private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      /// <summary>
      /// Index is the link number callers search by, while HwInfoIndex is the index used to query
      /// the hardware-information interface.
      /// </summary>
      internal LvdsLink(UInt32 index, UInt32 hwInfoIndex, String name)
        : this()
      {
        this.Index = index;
        this.HwInfoIndex = hwInfoIndex;
        this.Name = name;
      }
      private LvdsLink()
      {
        // The private constructor only creates the empty device list, which the public one reuses
        // by chaining.
        this.LvdsDevices = new List<LvdsDevice>();
      }

      public String Name { get; private set; }
      public UInt32 Index { get; private set; }
      public UInt32 HwInfoIndex { get; private set; }
      public List<LvdsDevice> LvdsDevices { get; private set; }

      public void LogInfo(ILog logger = null, string prefix = "")
      {
        // Devices are logged one indentation level deeper than the link itself.
        ILog log2Use = (logger != null) ? logger : log;

        log2Use.InfoFormat("{0}LinkIndex: {1}", prefix, this.Index);
        log2Use.InfoFormat("{0}Name: {1}", prefix, this.Name);
        log2Use.InfoFormat("{0}Number of connected devices: {1}", prefix, this.LvdsDevices.Count);
        foreach (LvdsDevice dev in this.LvdsDevices)
        {
          log2Use.InfoFormat("{0} Device:", prefix);
          dev.LogInfo(log2Use, prefix + LoggingIntend);
        }
      }

      /// <summary>
      /// Writes Name and LinkIndex as attributes first, because XmlWriter accepts attributes only
      /// before child content, then one LvdsDevice element per device; HwInfoIndex is not written.
      /// </summary>
      public void Serialize(XmlWriter writer)
      {
        writer.WriteAttributeString("Name", this.Name);
        writer.WriteAttributeString("LinkIndex", this.Index.ToString("D"));

        foreach (LvdsDevice dev in this.LvdsDevices)
        {
          writer.WriteStartElement("LvdsDevice");
          dev.Serialize(writer);
          writer.WriteEndElement();
        }
      }
    }

    public interface IInterfaceBoard : ISerialize
    {
      UInt32 BoardNumber { get; }
      IAimHardwareInformation HardwareInformationInterface { get; }
      enumInterfaceType InterfaceBoardType { get; }
      UInt32 VersionDriver { get; }
      UInt32 VersionFPGA { get; }
      UInt32 VersionHadware { get; }
      Dictionary<String, ILvdsLink> LvdsLinks { get; }
      String Name { get; }
      enumUserPortConfiguration UserPortConfiguration { get; set; }
      enumUserPortConnection UserPortConnection { get; }

      ILvdsDeviceInfo GetLvdsDeviceInfo(UInt32 lvdsLinkNumber, UInt32 baseAddress, String deviceName);
    }

    /// <summary>
    /// Describes one interface board; the constructor reads versions, user-port settings, links and
    /// devices from the hardware-information interface in one go.
    /// </summary>
    private class InterfaceBoard : IInterfaceBoard
    {
      private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      private readonly UInt32 boardNumber;
      private readonly IAimHardwareInformation hardwareInformationInterface;

      private enumInterfaceType interfaceBoardType;
      private List<LvdsLink> lvdsLinks;
      private UInt32 versionDriver;
      private UInt32 versionFPGA;
      private UInt32 versionHadware;

      private enumUserPortConfiguration m_UserPortConfiguration;
      private enumUserPortConnection m_UserPortConnection;

      /// <summary>
      /// Initialize runs only when an interface is given, and its result is not checked, so a board
      /// of an unknown type is still kept, with an empty link list.
      /// </summary>
      public InterfaceBoard(IAimHardwareInformation hardwareInformationInterface, UInt32 boardNumber)
      {
        this.boardNumber = boardNumber;
        this.hardwareInformationInterface = hardwareInformationInterface;

        if (null != this.hardwareInformationInterface)
          this.Initialize();
      }

      public UInt32 BoardNumber { get { return boardNumber; } }
      public String Name { get; private set; }
      public IAimHardwareInformation HardwareInformationInterface { get { return hardwareInformationInterface; } }
      public enumInterfaceType InterfaceBoardType { get { return interfaceBoardType; } }
      public Dictionary<String, ILvdsLink> LvdsLinks
      {
        get
        {
          // A new dictionary keyed by link name is built on every read; unnamed or null links are
          // skipped, and Add would throw if two links had the same name.
          Dictionary<String, ILvdsLink> ret = new Dictionary<string, ILvdsLink>();
          foreach (LvdsLink link in this.lvdsLinks)
          {
            if (null != link && !String.IsNullOrEmpty(link.Name))
            {
              ret.Add(link.Name, link);
            }
          }

          return ret;
        }
      }
      public UInt32 VersionDriver { get { return versionDriver; } }
      public UInt32 VersionFPGA { get { return versionFPGA; } }
      public UInt32 VersionHadware { get { return versionHadware; } }
      public enumUserPortConfiguration UserPortConfiguration 
      {
        get
        {
          // Unlike the other properties, this getter asks the hardware on every read instead of
          // returning the value cached during Initialize.
          enumUserPortConnection userPortConnection;
          enumUserPortConfiguration userPortConfig;

          hardwareInformationInterface.GetUserPortInfo(this.BoardNumber, out userPortConfig, out userPortConnection);
          return userPortConfig;
        }
        // Writes straight to the hardware; the cached configuration that LogInfo prints is not
        // updated.
        set { hardwareInformationInterface.SetUserPortConfiguration(this.BoardNumber, value); }
      }
      /// <summary>
      /// Returns the connection value read once during Initialize.
      /// </summary>
      public enumUserPortConnection UserPortConnection { get { return m_UserPortConnection; } }

      /// <summary>
      /// gets lvds device specified by search criteria lvdsLinkNumber / baseAdress / deviceName
      /// 
      /// If a value has no meaning its value should be set to defaultValues (InvalidLvdsBaseaddress / InvalidLvdsDeviceName)
      /// </summary>
      /// <param name="lvdsLinkNumber"></param>
      /// <param name="baseAddress"></param>
      /// <param name="deviceName"></param>
      /// <returns></returns>
      public ILvdsDeviceInfo GetLvdsDeviceInfo(UInt32 lvdsLinkNumber, UInt32 baseAddress, String deviceName)
      {
        // Searches the board's links for the first device whose IsIdent accepts the base address
        // and name; a concrete link number limits the search to that link, and
        // InvalidLvdsBaseaddress searches every link.
        if (log.IsDebugEnabled) log.DebugFormat("GetLvdsDeviceInfo({0},0x{1:x},{2})", lvdsLinkNumber, baseAddress, deviceName);

        if (lvdsLinkNumber != InvalidLvdsBaseaddress)
        {
          // search lvds device on specified link

          bool lvdsLinkFound = false;
          foreach (LvdsLink lvdsLink in this.lvdsLinks)
          {
            // Links are matched by Index, the number callers use, not by HwInfoIndex.
            if (lvdsLink.Index == lvdsLinkNumber)
            {
              lvdsLinkFound = true;
              foreach (LvdsDevice lvdsDev in lvdsLink.LvdsDevices)
              {
                if (lvdsDev.IsIdent(baseAddress, deviceName))
                {
                  return lvdsDev;
                }
              }
            }
          }
          #region debugLogging
          if (log.IsDebugEnabled)
          {
            if (!lvdsLinkFound) log.DebugFormat("GetLvdsDeviceInfo({0},0x{1:x},{2}): link number {3} not detected!",
              lvdsLinkNumber, baseAddress, deviceName, lvdsLinkNumber);
            else log.DebugFormat("GetLvdsDeviceInfo({0},0x{1:x},{2}): device {3} not detected on link {4}!",
              lvdsLinkNumber, baseAddress, deviceName, deviceName, lvdsLinkNumber);
          }
          #endregion

          // Also reached when the link exists but no device on it matches; the debug log tells the
          // two cases apart.
          return null;
        }
        else
        {
          // search for a lvds device on any link with matching baseAdress or deviceName

          foreach (LvdsLink lvdsLink in this.lvdsLinks)
          {
            // This search includes the internal link, so an internal device can be found by its
            // board's search name.
            foreach (ILvdsDeviceInfo lvdsDev in lvdsLink.LvdsDevices)
            {
              if (lvdsDev.IsIdent(baseAddress, deviceName))
              {
                return lvdsDev;
              }
            }
          }
          if (log.IsDebugEnabled) log.DebugFormat("GetLvdsDeviceInfo({0},{1},{2}): device not detected!",
              lvdsLinkNumber, baseAddress, deviceName);

          return null;
        }

      }

      public void LogInfo(ILog logger = null, string prefix = "")
      {
        // Links are logged two indentation levels deeper, with their "LVDS link:" headers one
        // level in.
        ILog log2Use = (logger != null) ? logger : log;

        log2Use.InfoFormat("{0}BoardNumber: {1}", prefix, this.boardNumber);
        log2Use.InfoFormat("{0}InterfaceBoardType: {1}", prefix, this.InterfaceBoardType);
        log2Use.InfoFormat("{0}VersionDriver: 0x{1:x}", prefix, this.versionFPGA);
        log2Use.InfoFormat("{0}VersionHadware: 0x{1:x}", prefix, this.versionHadware);
        log2Use.InfoFormat("{0}m_UserPortConnection: 0x{1:x} ({2})", prefix, this.m_UserPortConnection, ConvertToString(this.m_UserPortConnection));
        log2Use.InfoFormat("{0}UserPortConfiguration: 0x{1:x} ({2})", prefix, this.m_UserPortConfiguration, ConvertToString(this.m_UserPortConfiguration));
        log2Use.InfoFormat("{0}Number of LVDS links: {1}", prefix, this.lvdsLinks.Count);

        foreach (LvdsLink lvdsLink in this.lvdsLinks)
        {
          log2Use.InfoFormat("{0}LVDS link:", prefix + LoggingIntend);
          lvdsLink.LogInfo(log2Use, prefix + "        ");
        }
      }

      public void Serialize(XmlWriter writer)
      {
        // Board-level values are attributes written before any child element, as XmlWriter
        // requires.
        writer.WriteAttributeString("BoardNumber", boardNumber.ToString("D"));
        writer.WriteAttributeString("InterfaceBoardType", this.InterfaceBoardType.ToString());
        writer.WriteAttributeString("VersionDriver", this.VersionDriver.ToString("D"));
        writer.WriteAttributeString("VersionHadware", this.VersionHadware.ToString("D"));


        foreach (LvdsLink link in this.lvdsLinks)
        {
          // Skips the internal link, which is always the first entry in lvdsLinks.
          if (!ReferenceEquals(link, this.lvdsLinks[0]))
          {
            writer.WriteStartElement("LvdsLink");
            link.Serialize(writer);
            writer.WriteEndElement();
          }
        }
      }

      #region private methods

      /// <summary>
      /// Reads board versions and user-port settings, creates the internal link with the board's
      /// own device, then one link per reported LVDS link with its devices; returns false only for
      /// an unknown board type.
      /// </summary>
      private bool Initialize()
      {
        uint numberLvdsLinks;

        // These first two calls are outside any try, so their exceptions leave the constructor;
        // RtsHardwareInfo.Initialize catches them and skips the board.
        hardwareInformationInterface.GetInterfaceBoardInfo(boardNumber, out versionHadware, out versionFPGA, out versionDriver, out interfaceBoardType);
        hardwareInformationInterface.GetUserPortInfo(this.BoardNumber, out m_UserPortConfiguration, out m_UserPortConnection);

        // The list is created before the type switch, so even a board of unknown type has an
        // empty, non-null list.
        this.lvdsLinks = new List<LvdsLink>();

        UInt32 hwInfoIndex_FirstOfAllTrue;
        UInt32 hwInfoIndex_FirstTrueLvdsLink;
        switch (interfaceBoardType)
        {
          // For ExpressCard the internal link is Index 0, HwInfoIndex 0, and real links get Index
          // 1, 2, … with HwInfoIndex 0, 1, …
          case enumInterfaceType.eInterfaceCardbusLVD:
            this.Name = "ExpressCard";
            hwInfoIndex_FirstOfAllTrue = 1;                     // by historical reasons the link index starts with 1 for ExpressCard LVDS interface
            hwInfoIndex_FirstTrueLvdsLink = 0;                  // by historical reasons the hwInfoIndex index starts with 0 for ExpressCard LVDS interface

            lvdsLinks.Add(new LvdsLink(0, 0, "internal link"));
            // The internal device has link number 0, device number 0 and base address 0, and its
            // name is the board type's enum text, which IsIdent parses back.
            lvdsLinks[0].LvdsDevices.Add(new LvdsDevice()
            {
              InterfaceBoardNumber = this.boardNumber,
              LvdsLinkNumber = 0,
              DeviceNumber = 0,
              BaseAddress = 0,
              DeviceName = this.interfaceBoardType.ToString(),
              HardwareRevisionNumber = this.versionHadware,
              FpgaRevisionNumber = this.VersionFPGA
            });
            break;
          case enumInterfaceType.eInterfacePCIeG1:
            this.Name = "MicoIF";
            hwInfoIndex_FirstOfAllTrue = 1;                     // by historical reasons the link index starts with 1 for MicoIF interface
            hwInfoIndex_FirstTrueLvdsLink = 0;                  // by historical reasons the hwInfoIndex index starts with 0 for MicoIF interface

            // For MicoIF the internal link is Index 0, HwInfoIndex 0, and real links are numbered
            // from 1 like ExpressCard.
            lvdsLinks.Add(new LvdsLink(hwInfoIndex_FirstTrueLvdsLink, hwInfoIndex_FirstTrueLvdsLink, "internal link"));
            lvdsLinks[0].LvdsDevices.Add(new LvdsDevice()
            {
              InterfaceBoardNumber = this.boardNumber,
              LvdsLinkNumber = hwInfoIndex_FirstTrueLvdsLink,
              DeviceNumber = 0,
              BaseAddress = 0,
              DeviceName = this.interfaceBoardType.ToString(),
              HardwareRevisionNumber = this.versionHadware,
              FpgaRevisionNumber = this.VersionFPGA
            });
            break;
          case enumInterfaceType.eInterfaceMicoIfHs:
            this.Name = "MicoIF HS";
            hwInfoIndex_FirstOfAllTrue = 0; // by historical reasons the link index starts with 0 for MicoIF HS interface
            hwInfoIndex_FirstTrueLvdsLink = 5; // by historical reasons the hwInfoIndex index starts with 5 for MicoIF HS interface

            // For MicoIF HS the internal link and its device use link number 5, while real links
            // get Index 0, 1, … equal to their HwInfoIndex.
            lvdsLinks.Add(new LvdsLink(hwInfoIndex_FirstTrueLvdsLink, hwInfoIndex_FirstTrueLvdsLink, "internal link"));
            lvdsLinks[0].LvdsDevices.Add(new LvdsDevice()
            {
              InterfaceBoardNumber = this.boardNumber,
              LvdsLinkNumber = hwInfoIndex_FirstTrueLvdsLink,
              DeviceNumber = 0,
              BaseAddress = 0,
              DeviceName = this.interfaceBoardType.ToString(),
              HardwareRevisionNumber = this.versionHadware,
              FpgaRevisionNumber = this.VersionFPGA
            });
            break;
          default:
            log.Error("Initialize(): unknown interface board detected: " + interfaceBoardType);
            return false;
        }

        // One link object per reported link; for example with two links on an ExpressCard board,
        // link Index 1 with HwInfoIndex 0 is named "LVDS A", and Index 2 with HwInfoIndex 1 is
        // named "LVDS B".
        hardwareInformationInterface.GetNumberLvdsLinks(this.BoardNumber, out numberLvdsLinks);
        for (UInt32 i = 0; i < numberLvdsLinks; i++)
        {
          UInt32 lvdsLinkNumber = (hwInfoIndex_FirstOfAllTrue + i);
          // The letter is 'A' plus the zero-based hardware index, so names stay unique among the
          // real links.
          LvdsLink currLink = new LvdsLink(hwInfoIndex_FirstOfAllTrue + i, i, "LVDS " + (char)('A' + i));

          // The link is added before its devices are read, so a link whose device count cannot be
          // read stays in the list with no devices.
          lvdsLinks.Add(currLink);

          UInt32 numberDevices;
          try
          {
            hardwareInformationInterface.GetNumberLvdsDevices(this.BoardNumber, currLink.HwInfoIndex, out numberDevices);

            for (UInt32 j = 0; j < numberDevices; j++)
            {
              LvdsDevice currDevice = new LvdsDevice();

              // Devices are numbered from 1; a device that fails to initialize is logged and left
              // out, and the loop goes on with the next one.
              if (currDevice.Initialize(this.HardwareInformationInterface, this.boardNumber, currLink, j + 1))
                currLink.LvdsDevices.Add(currDevice);
              else
                log.Error(this + "Initialize(): failed to initialize device " + (j + 1) + " on link " + lvdsLinkNumber + " !");
            }
          }
          catch (Exception ex)
          {
            log.Error(this + "Initialize(): call of GetNumberLvdsDevices() caused exception: '" + ex.Message + "'!");
          }
        }
        return true;
      }
      #endregion
    }

    public interface IRtsHardwareInfo : ISerialize
    {
      List<IInterfaceBoard> InterfaceBoards { get; }
      IInterfaceBoard GetInterfaceBoardInfo(int boardNumber);
      ILvdsDeviceInfo GetLvdsDeviceInfo(UInt32 interfaceBoardNumber, UInt32 lvdsLinkNumber, UInt32 baseAddress, String deviceName);
    }

    /// <summary>
    /// Root of the hardware tree, rebuilt by each successful connect; it answers board lookups and
    /// device searches across all boards.
    /// </summary>
    class RtsHardwareInfo : IRtsHardwareInfo
    {
      private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      private List<InterfaceBoard> m_AllConnectedIterfaceBoards;

      /// <summary>
      /// Returns a new list on each read, so callers can change the returned list without affecting
      /// the stored boards.
      /// </summary>
      public List<IInterfaceBoard> InterfaceBoards
      {
        get
        {
          return m_AllConnectedIterfaceBoards.Cast<IInterfaceBoard>().ToList();
        }
      }

      public IInterfaceBoard GetInterfaceBoardInfo(int boardNumber)
      {
        // Boards are compared by BoardNumber; a negative number never matches, and null is
        // returned when nothing does.
        foreach (InterfaceBoard board in m_AllConnectedIterfaceBoards)
        {
          if (null != board && board.BoardNumber == boardNumber)
          {
            return board;
          }
        }
        return null;
      }

      /// <summary>
      /// gets lvds device specified by search criteria lvdsLinkNumber / baseAdress / deviceName
      /// 
      /// If a value has no meaning its value should be set to defaultValues (InvalidLvdsBaseaddress / InvalidLvdsDeviceName)
      /// </summary>
      /// <param name="interfaceBoardNumber"></param>
      /// <param name="lvdsLinkNumber"></param>
      /// <param name="baseAddress"></param>
      /// <param name="deviceName"></param>
      /// <returns></returns>
      public ILvdsDeviceInfo GetLvdsDeviceInfo(UInt32 interfaceBoardNumber, UInt32 lvdsLinkNumber, UInt32 baseAddress, String deviceName)
      {
        // Searches one board or all boards for a device matching the link number, base address and
        // name; a name is required even when the base address alone would identify the device.
        ILvdsDeviceInfo ret = null;
        if (log.IsDebugEnabled) 
          log.DebugFormat("GetLvdsDeviceInfo({0}, {1}, 0x{2:x}, {3}): searching device info ...",
            interfaceBoardNumber, lvdsLinkNumber, baseAddress, deviceName);

        // An empty device name returns null at once, before any board is searched.
        if (String.IsNullOrEmpty(deviceName))
        {
          log.ErrorFormat("GetLvdsDeviceInfo(): {0} is not a valid device name!", deviceName);
          return null;
        }
        else if (interfaceBoardNumber == InvalidLvdsBaseaddress)
        {
          // search lvds device at any board

          foreach (IInterfaceBoard board in this.InterfaceBoards)
          {
            // With the marker as board number, boards are searched in list order and the first
            // match is returned.
            ret = board.GetLvdsDeviceInfo(lvdsLinkNumber, baseAddress, deviceName);
            if (null != ret) break;
          }
        }
        else if (interfaceBoardNumber >= 0 && interfaceBoardNumber < this.m_AllConnectedIterfaceBoards.Count)
        {
          // The board is picked by list position; this equals BoardNumber when every board from 0
          // upward was added, but after a board was skipped for an exception, later boards sit one
          // position lower.
          ret = m_AllConnectedIterfaceBoards[(int)interfaceBoardNumber].GetLvdsDeviceInfo(lvdsLinkNumber, baseAddress, deviceName);
        }
        else
        {
          log.WarnFormat("GetLvdsDeviceInfo(): unsupported interface board number: {0}!", interfaceBoardNumber);
        }

        if (null != ret)
        {
          log.DebugFormat("GetLvdsDeviceInfo({0}, {1}, 0x{2:x}, {3}): found device info.",
            interfaceBoardNumber, lvdsLinkNumber, baseAddress, deviceName);
          return ret;
        }

        #region debugLogging
        if (log.IsDebugEnabled)
        {
          log.DebugFormat("GetLvdsDeviceInfo({0}, {1}, 0x{2:x}, {3}): no device info detected!", interfaceBoardNumber, lvdsLinkNumber, baseAddress, deviceName);
        }
        #endregion

        return null;
      }

      internal Boolean Initialize(IAimHardwareInformation hardwareInformation)
      {
        // The list is replaced on every call, so a reconnect never keeps boards from an earlier
        // connection.
        this.m_AllConnectedIterfaceBoards = new List<InterfaceBoard>();

        if (null == hardwareInformation)
        {
          log.Error("ReadConnectedHardware(): invalid parameter hardwareInformation == null!");
          return false;
        }

        UInt32 interfaceBoards;
        // Exceptions from reading the board count leave this method and reach the outer catch in
        // ConnectToRtSystem.
        hardwareInformation.GetNumberInterfaceBoards(out interfaceBoards);

        for (UInt32 i = 0; i < interfaceBoards; i++)
        {
          try
          {
            // A board whose constructor throws is logged and skipped, and the loop goes on with
            // the next index.
            InterfaceBoard currBoard = new InterfaceBoard(hardwareInformation, i);

            this.m_AllConnectedIterfaceBoards.Add(currBoard);
          }
          catch (Exception ex)
          {
            log.Error("ReadConnectedHardware(): caused exception during examing interface board with index " + i + ": '" + ex.Message + "'!");
          }
        }

        // Succeeds only when at least one board was added; boards of unknown type count here too.
        return (0 < this.m_AllConnectedIterfaceBoards.Count);
      }

      public void LogInfo(ILog logger = null, string prefix = "" )
      {
        ILog log2Use = (logger != null) ? logger : log;

        log2Use.InfoFormat("{0}Number of interface boards: {1}", prefix, this.m_AllConnectedIterfaceBoards.Count);
        for (int i = 0; i < this.m_AllConnectedIterfaceBoards.Count; i++)
        {
          log2Use.InfoFormat("{0}interface board {1}:", prefix + LoggingIntend, i);

          this.m_AllConnectedIterfaceBoards[i].LogInfo(logger, prefix + "        ");
        }
      }

      public void Serialize(XmlWriter writer)
      {
        // Writes one InterfaceBoard element per board into the element the caller has already
        // opened.
        foreach (InterfaceBoard board in this.m_AllConnectedIterfaceBoards)
        {
          writer.WriteStartElement("InterfaceBoard");
          board.Serialize(writer);
          writer.WriteEndElement();
        }
      }
    }
    #endregion

  }
}
