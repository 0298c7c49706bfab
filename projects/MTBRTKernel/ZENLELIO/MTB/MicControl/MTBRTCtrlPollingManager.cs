/*
 * Polls real-time controller hardware on a background thread and reports changed values of
 * switches, IO ports, triggers, DACs and ADCs to their IO objects through OnValueChanged.
 * Initialize scans the supplied dictionary of IO objects into per-kind lists, takes the
 * asynchronous control interface from the first accepted object, and starts the worker.
 * WorkingTarget then waits on an auto-reset event for the configured interval and runs one poll
 * pass after each timeout or wake-up. The PollingFrequency setter, ForcePollingWork and
 * Uninitialze all signal that same event. Uninitialze waits for the worker to clear the running
 * flag before it drops the control interface, and the polling flags choose which kinds each pass
 * reads.
 */
namespace ZENLELIO.MTB.MicControl
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Threading;
  using System.Reflection;
  using log4net;

  using ZENLELIO.MTB.Api;

  using Interop.RTWrapperLib;


  /// <summary>
  /// The per-kind lists and arrays live in static nested classes, so every instance of this manager
  /// reads and rebuilds the same lists; ScanHardware replaces them on each Initialize.
  /// </summary>
  internal class MTBRTCtrlPollingManager
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Guards m_IntervalTimeMS, m_CancleThread and m_IsRunning, which caller threads and the
    /// polling thread both read and write.
    /// </summary>
    private readonly object criticalSection = new object();
    /// <summary>
    /// Holds the caller's dictionary object itself, so ScanHardware sees whatever entries it has at
    /// the time Initialize runs.
    /// </summary>
    private readonly Dictionary<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtIoObjects;
    /// <summary>
    /// Maps each frequency to the timeout passed to WaitOne: -1 waits until the event is signalled,
    /// 0 returns at once for back-to-back passes, and positive values are milliseconds between
    /// passes.
    /// </summary>
    private readonly Dictionary<MTBRTPortPollingFrequency, int> pollingFrequencyTimes = new Dictionary<MTBRTPortPollingFrequency, int>();
    private readonly RealtimeControllerWrapper m_RtWrapper;
    /// <summary>
    /// Shared wake-up signal for cancel, frequency change and forced polls; being auto-reset, each
    /// Set releases one WaitOne in the worker and then clears itself.
    /// </summary>
    private readonly AutoResetEvent cancelWaitEvent = new AutoResetEvent(false);
    /// <summary>
    /// Filled by ScanHardware from the first accepted IO object and used for every hardware read in
    /// WorkingTarget; FreeObjects sets it back to null.
    /// </summary>
    private IAimRealtimeControllerAsynchronControl m_AsynchronCtrl;

    private bool m_CancleThread;
    /// <summary>
    /// Starts at -1, which is the Off entry, so a fresh manager polls only when its event is
    /// signalled.
    /// </summary>
    private int m_IntervalTimeMS;
    private bool m_IsRunning;
    private Thread m_PollThread;
    private PollingFlags m_PollingFlags;


    /// <summary>
    ///   Constructor
    /// </summary>
    /// <param name="allRtIoObjects">Readonly list of all available io objects. </param>
    public MTBRTCtrlPollingManager(ref Dictionary<string, MTBRTCtrlRTWrapperManager.RtIoObject> allRtIoObjects, RealtimeControllerWrapper wrapperCtrl)
    {
      m_IsRunning = false;
      m_CancleThread = false;
      m_PollThread = null;

      this.rtIoObjects = allRtIoObjects;

      // With -1 the getter reports Off until the setter chooses another frequency.
      this.m_IntervalTimeMS = -1;
      this.m_PollingFlags = PollingFlags.Default;

      this.pollingFrequencyTimes.Clear();
      // OnlyIfUsed is listed so the getter can name it, but the setter refuses it, so -2 never
      // reaches WaitOne.
      this.pollingFrequencyTimes.Add(MTBRTPortPollingFrequency.OnlyIfUsed, -2);
      this.pollingFrequencyTimes.Add(MTBRTPortPollingFrequency.Off, -1);
      this.pollingFrequencyTimes.Add(MTBRTPortPollingFrequency.Low, 600);
      this.pollingFrequencyTimes.Add(MTBRTPortPollingFrequency.Refinement, 300);
      this.pollingFrequencyTimes.Add(MTBRTPortPollingFrequency.Normal, 30);
      this.pollingFrequencyTimes.Add(MTBRTPortPollingFrequency.High, 0);

      if (wrapperCtrl != null)
      {
        this.m_RtWrapper = wrapperCtrl;
      }
    }


    /// <summary>
    /// Getter/setter for PollingFrequency.
    /// </summary>
    public MTBRTPortPollingFrequency PollingFrequency
    {
      get
      {
        // Reverse lookup from the current interval to its frequency, for example 300 ms gives
        // Refinement.
        return this.pollingFrequencyTimes.FirstOrDefault(x => x.Value == this.m_IntervalTimeMS).Key;
      }

      set
      {
        int intervalTime;

        // OnlyIfUsed and any value missing from the table are ignored, and the interval stays
        // unchanged.
        if (value != MTBRTPortPollingFrequency.OnlyIfUsed
         && this.pollingFrequencyTimes.TryGetValue(value, out intervalTime))
        {
          lock (this.criticalSection)
          {
            this.m_IntervalTimeMS = intervalTime;
          }

          // The worker reads the new interval only after a wake-up, so without this Set it would
          // keep waiting on the old timeout, and with Off (-1) that wait would never end.
          this.cancelWaitEvent.Set();
        }
      }
    }

    #region Public Members

    /// <summary>
    /// Load values on a separate thread
    /// </summary>
    public void Initialize()
    {
      bool isRunning;

      // Only the running flag is read under the lock; a second call while the worker runs returns
      // without rescanning.
      lock (this.criticalSection)
      {
        isRunning = this.m_IsRunning;
      }

      if (isRunning)
      {
        return;
      }

      this.m_PollThread = new Thread(new ThreadStart(this.WorkingTarget));

      if (this.m_PollThread == null)
      {
        this.m_IsRunning = false;
        return;
      }

      // Name the thread and start the thread
      this.m_PollThread.Name = "MTBRTCtrlPollingManager_PollingThread";

      // The scan runs before Start so that the lists, arrays and control interface are in place
      // before the first pass reads them.
      this.ScanHardware();
      // Clears a cancel request left over from an earlier Uninitialze, or the new worker would
      // stop on its first wake-up.
      this.m_CancleThread = false;
      this.m_PollThread.Start();
      this.m_IsRunning = true;
    }

    /// <summary>
    /// Cancel the pooling thread. After this call, the method WorkingTarget is left and the Thread reports
    /// IsAlive as false
    /// </summary>
    public void Uninitialze()
    {
      if (this.m_PollThread == null)
      {
        return;
      }

      try
      {
        bool wait;

        lock (this.criticalSection)
        {
          // The worker reads this flag only after the event wakes it, so the loop below keeps
          // signalling until the worker has cleared m_IsRunning.
          this.m_CancleThread = true;
        }

        // Wait for cancel of the polling thread
        int countLoop = 0;
        // Up to 500 rounds of signal and a 1 ms sleep; Thread.Sleep(1) often sleeps longer, so the
        // real grace period is at least about half a second.
        do
        {
          countLoop++;
          lock (this.criticalSection)
          {
            wait = this.m_IsRunning;
          }

          if (wait)
          {
            this.cancelWaitEvent.Set();
            Thread.Sleep(1);
          }
        }
        while (wait && countLoop < 500);

        // The worker is still running after the grace period, so it is aborted and the running
        // flag is cleared here instead of by WorkingTarget.
        if (wait)
        {
          this.m_PollThread.Abort();
          lock (this.criticalSection)
          {
            this.m_IsRunning = false;
          }
        }
        this.m_PollThread = null;

        //Cleanup
        this.FreeObjects();
      }
      catch (Exception exception)
      {
        Log.Error("Uninitialze(): Exception occurred: " + exception.Message);
        // The error is logged and then rethrown to the caller unchanged.
        throw;
      }
    }

    /// <summary>
    /// When auto update is disabled, the following command can be used to force a single update to all data.
    /// </summary>
    public void ForcePollingWork()
    {
      bool isRunning = true;

      lock (this.criticalSection)
      {
        isRunning = this.m_IsRunning;
      }

      // With no worker running there is nothing to wake, so the call does nothing; otherwise the
      // worker leaves its wait at once and runs a pass.
      if (isRunning)
      {
        this.cancelWaitEvent.Set();
      }
    }


    /// <summary>
    /// flag == true: polling of this job is enabled, otherwise disabled (yet)
    /// </summary>
    /// <param name="flags"> see PollingFlags.</param>
    public Boolean IsPollingEnabledFor(PollingFlags flags)
    {
      // True only when every bit in flags is enabled; for example enabled Switches|Dacs (0x09)
      // tested against Switches|Adcs (0x11) gives 0x09 & 0x11 = 0x01, not 0x11, so false. Passing
      // no flags returns true.
      return ((this.m_PollingFlags & flags) == flags);
    }

    /// <summary>
    /// Enable the polling for given jobs.
    /// </summary>
    /// <param name="flags"> see polling flags.</param>
    public void EnablePollingFor(PollingFlags flags)
    {
      // Not locked; the worker reads m_PollingFlags at each step of a pass, so a change can take
      // effect partway through one pass.
      this.m_PollingFlags = this.m_PollingFlags | flags;
    }

    /// <summary>
    /// Disable the polling for given jobs.
    /// </summary>
    /// <param name="flags"> see PollingFlags. </param>
    public void DisablePollingFor(PollingFlags flags)
    {
      this.m_PollingFlags = this.m_PollingFlags & ~flags;
    }

    #endregion

    #region Private Members

    /// <summary>
    /// Body of the polling thread: it waits, and after each timeout or signal it either stops on a
    /// cancel request or runs one pass over the enabled kinds in the order switches, ports,
    /// triggers, DACs, ADCs and error dump.
    /// </summary>
    private void WorkingTarget()
    {
      bool isCancel = false;

      int intervalTime;

      lock (this.criticalSection)
      {
        intervalTime = this.m_IntervalTimeMS;
      }

      // A timeout keeps the previous interval and cancel state; only a signalled wake-up reloads
      // them from the shared fields.
      while (!isCancel)
      {
        // wait until cancel or timeout
        if (this.cancelWaitEvent.WaitOne(intervalTime))
        {
          lock (this.criticalSection)
          {
            isCancel = this.m_CancleThread;
            intervalTime = this.m_IntervalTimeMS;
          }

          if (Log.IsDebugEnabled)
          {
            Log.Debug("WorkingTarget(): WaitOne() != 0 => m_IntervalTimeMS = " + this.m_IntervalTimeMS + "; intervalTime = " + intervalTime);
          }
        }

        // poll data
        if (!isCancel)
        {
          // Time stamp handed to OnValueChanged; it is refreshed after each successful hardware
          // read, so a change carries the time of the latest read that came before it.
          var currentTime = DateTime.UtcNow.Ticks;

          // Switches are read in one batch call with the index array built by Rearange, and the
          // call fills m_AllNewValues with one int per switch.
          if ((this.m_PollingFlags & PollingFlags.Switches) == PollingFlags.Switches
           && InternalSwitches.m_NumbOfSwitches > 0)
          {
            try
            {
              this.m_AsynchronCtrl.GetSwitches(InternalSwitches.m_NumbOfSwitches, ref InternalSwitches.m_AllIndexes, out InternalSwitches.m_AllNewValues);

              currentTime = DateTime.UtcNow.Ticks;

              for (int i = 0; i < InternalSwitches.m_NumbOfSwitches; i++)
              {
                // Any non-zero raw value counts as on. Old values start false after each scan, so
                // the first pass reports only switches that read as on.
                bool newVal = InternalSwitches.m_AllNewValues[i] != 0 ? true : false;
                if (InternalSwitches.m_AllOldValues[i] != newVal)
                {
                  if (InternalSwitches.m_AllInteralSwitches[i].rtObject != null)
                  {
                    InternalSwitches.m_AllInteralSwitches[i].rtObject.OnValueChanged(newVal, currentTime);
                  }
                }
                InternalSwitches.m_AllOldValues[i] = newVal;
              }
            }
            catch (COMException comEx)
            {
              Log.Error("WorkingTarget(): m_AsynchronCtrl.GetSwitches(): COMException occurred: " + comEx.Message);
            }
            catch (Exception exc)
            {
              Log.Error("WorkingTarget(): m_AsynchronCtrl.GetSwitches(): Exception occurred: " + exc.Message);
            }
          }


          // Ports are read when either IoPorts or Triggers is enabled, because triggers take their
          // bits from the cached port values.
          if ((this.m_PollingFlags & PollingFlags.IoPorts) == PollingFlags.IoPorts
           || (this.m_PollingFlags & PollingFlags.Triggers) == PollingFlags.Triggers)
          {
            for (int i = 0; i < InternalIoPorts.m_AllInteralIoPorts.Count; i++)
            {
              // Output and in/out ports are read back with GetIoPort. Input ports are read with
              // ReadIoPort, but only when their LinkNumber is 0 or 5.
              if (InternalIoPorts.m_AllInteralIoPorts[i].isOutput)
              {
                var portInfo = InternalIoPorts.m_AllInteralIoPorts[i];
                try
                {
                  portInfo.value = this.m_AsynchronCtrl.GetIoPort((int)InternalIoPorts.m_AllInteralIoPorts[i].index);
                  // PortInfo is a struct, so the List indexer returns a copy; the changed copy
                  // must be written back or the new value is lost.
                  InternalIoPorts.m_AllInteralIoPorts[i] = portInfo;
                  currentTime = DateTime.UtcNow.Ticks;
                }
                catch (COMException comEx)
                {
                  Log.Error("WorkingTarget(): m_AsynchronCtrl.GetIoPort(" + i.ToString("X4") + "): COMException occurred: " + comEx.Message);
                }
                catch (Exception exc)
                {
                  Log.Error("WorkingTarget(): m_AsynchronCtrl.GetIoPort(" + i.ToString("X4") + "): Exception occurred: " + exc.Message);
                }
              }
              else
              {
                var portInfo = InternalIoPorts.m_AllInteralIoPorts[i];
                if (portInfo.rtObject.LinkNumber == 0 || portInfo.rtObject.LinkNumber == 5)
                {
                  try
                  {
                    portInfo.value = this.m_AsynchronCtrl.ReadIoPort((int)InternalIoPorts.m_AllInteralIoPorts[i].index);
                    currentTime = DateTime.UtcNow.Ticks;
                    InternalIoPorts.m_AllInteralIoPorts[i] = portInfo;
                  }
                  catch (COMException comEx)
                  {
                    Log.Error("WorkingTarget(): m_AsynchronCtrl.ReadIoPort(" + i.ToString("X4") + "): COMException occurred: " + comEx.Message);
                  }
                  catch (Exception exc)
                  {
                    Log.Error("WorkingTarget(): m_AsynchronCtrl.ReadIoPort(" + i.ToString("X4") + "): Exception occurred: " + exc.Message);
                  }
                }
              }
            }
          }

          // No need to call TriggerInfo.SendStatus(), because OnValueChanged is routed in RTSignal
          if ((this.m_PollingFlags & PollingFlags.Triggers) == PollingFlags.Triggers)
          {
            // Triggers are checked after the port reads, so they see the port values from this
            // pass. They read the cached values and make no hardware calls.
            for (int i = 0; i < InternalIoTriggers.m_AllInteralIoTriggers.Count; i++)
            {
              var triggerInfo = InternalIoTriggers.m_AllInteralIoTriggers[i];
              // A trigger whose port is not in the port list reads as false.
              bool newVal = InternalIoPorts.GetBitValueAtPortIndex(triggerInfo.bit, triggerInfo.portIndex);
              if (triggerInfo.oldValue != newVal)
              {
                if (triggerInfo.rtObject != null)
                {
                  triggerInfo.rtObject.OnValueChanged(newVal, currentTime);
                }
                triggerInfo.oldValue = newVal;
              }
              // The struct copy is written back each time, which keeps the updated oldValue for
              // the next pass.
              InternalIoTriggers.m_AllInteralIoTriggers[i] = triggerInfo;
            }
          }


          //No need to call ADC/DAC.SendStatus() on this thread, because OnValueChanged is routed in RTSignal
          if ((this.m_PollingFlags & PollingFlags.Dacs) == PollingFlags.Dacs)
          {
            for (int i = 0; i < InternalDacs.m_AllInteralDacs.Count; i++)
            {
              var dacInfo = InternalDacs.m_AllInteralDacs[i];
              try
              {
                double newVal = this.m_AsynchronCtrl.GetDac((int)dacInfo.index);
                currentTime = DateTime.UtcNow.Ticks;
                // DACs use exact equality, so any change at all is reported. Since oldValue starts
                // at 0.0, the first pass reports every DAC that reads non-zero.
                if (dacInfo.oldValue != newVal)
                {
                  if (dacInfo.rtObject != null)
                  {
                    dacInfo.rtObject.OnValueChanged(newVal, currentTime);
                  }
                  dacInfo.oldValue = newVal;
                }
                InternalDacs.m_AllInteralDacs[i] = dacInfo;
              }
              catch (COMException comEx)
              {
                Log.Error("WorkingTarget(): m_AsynchronCtrl.GetDac(" + dacInfo.index.ToString("X4") + "): COMException occurred: " + comEx.Message);
              }
              catch (Exception exc)
              {
                Log.Error("WorkingTarget(): m_AsynchronCtrl.GetDac(" + dacInfo.index.ToString("X4") + "): Exception occurred: " + exc.Message);
              }
            }
          }

          //No need to call ADC/DAC.SendStatus() on this thread, because OnValueChanged is routed in RTSignal
          if ((this.m_PollingFlags & PollingFlags.Adcs) == PollingFlags.Adcs)
          {
            for (int i = 0; i < InternalAdcs.m_AllInteralAdcs.Count; i++)
            {
              var adcInfo = InternalAdcs.m_AllInteralAdcs[i];
              // Only ADCs with LinkNumber 0 are read; all others are skipped on every pass.
              if (adcInfo.rtObject.LinkNumber == 0)
              {
                try
                {
                  double newVal = this.m_AsynchronCtrl.ReadAdc((int)adcInfo.index);
                  double diff = adcInfo.oldValue - newVal;
                  currentTime = DateTime.UtcNow.Ticks;
                  // A change is reported only when its absolute size exceeds the threshold.
                  // oldValue moves only when a change is reported, so slow drift adds up: with old
                  // 1.00, a reading of 1.04 gives diff -0.04 and nothing is reported; a later 1.06
                  // gives -0.06, which is below -0.05, so 1.06 is reported and stored.
                  if (diff > adcInfo.threshold || diff < -adcInfo.threshold)
                  {
                    if (adcInfo.rtObject != null)
                    {
                      adcInfo.rtObject.OnValueChanged(newVal, currentTime);
                    }
                    adcInfo.oldValue = newVal;
                  }
                  InternalAdcs.m_AllInteralAdcs[i] = adcInfo;
                }
                catch (COMException comEx)
                {
                  Log.Error("WorkingTarget(): m_AsynchronCtrl.ReadAdc(" + adcInfo.index.ToString("X4") + "): COMException occurred: " + comEx.Message);
                }
                catch (Exception exc)
                {
                  Log.Error("WorkingTarget(): m_AsynchronCtrl.ReadAdc(" + adcInfo.index.ToString("X4") + "): Exception occurred: " + exc.Message);
                }
              }
            }
          }

          if ((this.m_PollingFlags & PollingFlags.Errors) == PollingFlags.Errors)
          {
            // When the Errors flag is set, a dump of the wrapper state is logged on every pass, at
            // the polling rate.
            MTBRTCtrlRTWrapperManager.Instance.LogRtWrapperAndRtsDump();
          }
        }
      }

      // This is the signal that Uninitialze waits for before it releases the control interface.
      lock (this.criticalSection)
      {
        this.m_IsRunning = false;
      }
    }

    /// <summary>
    /// Scan the RT-IO hardware and save the values in appropriate arrays.
    /// </summary>
    private void ScanHardware()
    {
      // New lists replace those of any earlier scan, so duplicate checks only see entries added
      // during this scan.
      InternalSwitches.m_AllInteralSwitches = new List<InternalSwitches.SwitchInfo>();
      InternalIoPorts.m_AllInteralIoPorts = new List<InternalIoPorts.PortInfo>();
      InternalIoTriggers.m_AllInteralIoTriggers = new List<InternalIoTriggers.TriggerInfo>();
      InternalDacs.m_AllInteralDacs = new List<InternalDacs.DacInfo>();
      InternalAdcs.m_AllInteralAdcs = new List<InternalAdcs.AdcInfo>();

      // Each entry is matched in turn against switch, port, trigger, DAC and ADC. Entries of any
      // other type, entries not marked for polling and entries whose index is already listed are
      // all skipped.
      foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> currObj in this.rtIoObjects)
      {
        MTBRTCtrlRTWrapperManager.RtIoSwitch rtIoSwitch = currObj.Value as MTBRTCtrlRTWrapperManager.RtIoSwitch;
        if (rtIoSwitch != null)
        {
          // Only switches with LinkNumber 0 are polled.
          if (rtIoSwitch.UseInPolling
            && !InternalSwitches.ContainsIndex(rtIoSwitch.Index)
            && rtIoSwitch.LinkNumber == 0)
          {
            InternalSwitches.m_AllInteralSwitches.Add(new InternalSwitches.SwitchInfo
            {
              rtID = rtIoSwitch.RtId,
              index = rtIoSwitch.Index,
              rtObject = rtIoSwitch
            });

            // The first accepted object of any kind supplies the control interface that every read
            // uses. Later objects' interfaces are not used.
            if (this.m_AsynchronCtrl == null)
            {
              this.m_AsynchronCtrl = rtIoSwitch.AsynchCtrl;
            }
          }
        }
        else
        {
          MTBRTCtrlRTWrapperManager.RtIoPort rtPort = currObj.Value as MTBRTCtrlRTWrapperManager.RtIoPort;
          if (rtPort != null)
          {
            if (rtPort.UseInPolling
              && !InternalIoPorts.ContainsIndex(rtPort.Index))
            {
              InternalIoPorts.m_AllInteralIoPorts.Add(new InternalIoPorts.PortInfo
              {
                rtID = rtPort.RtId,
                index = rtPort.Index,
                isOutput = rtPort.PortMode == enumRtIOPortMode.eRtIOPortMode_Out || rtPort.PortMode == enumRtIOPortMode.eRtIOPortMode_InOut,
                rtObject = rtPort
              });

              if (this.m_AsynchronCtrl == null)
              {
                this.m_AsynchronCtrl = rtPort.AsynchCtrl;
              }
            }
          }
          else
          {
            MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = currObj.Value as MTBRTCtrlRTWrapperManager.RtIoTrigger;
            if (rtTrigger != null)
            {
              if (rtTrigger.UseInPolling
                && !InternalIoTriggers.ContainsIndex(rtTrigger.Index))
              {
                if (rtTrigger.Port != null)
                {
                  InternalIoTriggers.m_AllInteralIoTriggers.Add(new InternalIoTriggers.TriggerInfo
                  {
                    rtID = rtTrigger.RtId,
                    index = rtTrigger.Index,
                    portIndex = rtTrigger.Port.Index,
                    bit = rtTrigger.Bit,
                    rtObject = rtTrigger
                  });

                  // The trigger's port is added to the port list if it is not already there, so
                  // its value is read each pass and the trigger bit can be taken from it.
                  if (!InternalIoPorts.ContainsIndex(rtTrigger.Port.Index))
                  {
                    InternalIoPorts.m_AllInteralIoPorts.Add(new InternalIoPorts.PortInfo
                    {
                      rtID = rtTrigger.Port.RtId,
                      index = rtTrigger.Port.Index,
                      isOutput = rtTrigger.Port.PortMode == enumRtIOPortMode.eRtIOPortMode_Out || rtTrigger.Port.PortMode == enumRtIOPortMode.eRtIOPortMode_InOut,
                      rtObject = rtTrigger.Port
                    });
                  }

                  if (this.m_AsynchronCtrl == null)
                  {
                    this.m_AsynchronCtrl = rtTrigger.AsynchCtrl;
                  }
                }
                else
                {
                  // Triggers without a port have no value to read, so they are logged and left
                  // out.
                  Log.Error("ScanHardware(): rtIoTrigger '" + rtTrigger.RtId + "'.Port == null => it is not initialized successfully! Ignore it.");
                }
              }
            }
            else
            {
              MTBRTCtrlRTWrapperManager.RtIoDac rtDac = currObj.Value as MTBRTCtrlRTWrapperManager.RtIoDac;
              if (rtDac != null)
              {
                if (rtDac.UseInPolling
                 && !InternalDacs.ContainsIndex(rtDac.Index))
                {
                  InternalDacs.m_AllInteralDacs.Add(new InternalDacs.DacInfo
                  {
                    rtID = rtDac.RtId,
                    index = rtDac.Index,
                    rtObject = rtDac
                  });

                  if (this.m_AsynchronCtrl == null)
                  {
                    this.m_AsynchronCtrl = rtDac.AsynchCtrl;
                  }
                }
              }
              else
              {
                MTBRTCtrlRTWrapperManager.RtIoAdc rtAdc = currObj.Value as MTBRTCtrlRTWrapperManager.RtIoAdc;
                if (rtAdc != null)
                {
                  if (rtAdc.UseInPolling
                    && !InternalAdcs.ContainsIndex(rtAdc.Index))
                  {
                    InternalAdcs.m_AllInteralAdcs.Add(new InternalAdcs.AdcInfo
                    {
                      rtID = rtAdc.RtId,
                      index = rtAdc.Index,
                      rtObject = rtAdc,
                      threshold = 0.05
                    });

                    if (this.m_AsynchronCtrl == null)
                    {
                      this.m_AsynchronCtrl = rtAdc.AsynchCtrl;
                    }
                  }
                }
              }
            }
          }
        }
      }

      // Rebuilds the switch arrays to match the new switch list; without this, GetSwitches would
      // use the counts and indexes from the previous scan.
      InternalSwitches.Rearange();
    }

    private void FreeObjects()
    {
      if (this.m_AsynchronCtrl != null)
      {
        this.m_AsynchronCtrl = null;
      }
    }

    #endregion

    #region internal stuff

    [Flags]
    internal enum PollingFlags
    {
      /// <summary>
      /// Each job has its own bit, so jobs can be combined and tested with bitwise operations.
      /// </summary>
      Switches = 0x00000001,
      IoPorts = 0x00000002,
      Triggers = 0x00000004,
      Dacs = 0x00000008,
      Adcs = 0x00000010,
      Markers = 0x00000020,
      Errors = 0x00000040,
      /// <summary>
      /// Default and All have the same value, so a new manager starts with every job enabled,
      /// Errors included.
      /// </summary>
      Default = 0x000000FF,
      All = 0x000000FF
    };

    private static class InternalIoPorts
    {
      public static List<PortInfo> m_AllInteralIoPorts;

      /// <summary>
      /// Linear search by hardware index; it returns false while the list is still null.
      /// </summary>
      public static bool ContainsIndex(uint Index)
      {
        if (m_AllInteralIoPorts != null)
        {
          foreach (PortInfo portInfo in m_AllInteralIoPorts)
          {
            if (portInfo.index == Index)
            {
              return true;
            }
          }
        }
        return false;
      }

      /// <summary>
      /// Returns the cached value of the first port with this index, or 0 when no such port is
      /// listed.
      /// </summary>
      public static uint GetPortValue(uint Index)
      {
        if (m_AllInteralIoPorts != null)
        {
          foreach (PortInfo portInfo in m_AllInteralIoPorts)
          {
            if (portInfo.index == Index)
            {
              return (portInfo.value);
            }
          }
        }
        return 0;
      }

      /// <summary>
      /// Reads one bit of a cached port value; for port value 0x0A, bit 3 tests 0x08 and gives
      /// true, while bit 2 tests 0x04 and gives false.
      /// </summary>
      public static bool GetBitValueAtPortIndex(uint bit, uint portIndex)
      {
        // An unlisted port gives false, the same result as a cleared bit.
        if (!ContainsIndex(portIndex))
        {
          return false;
        }

        uint portValue = GetPortValue(portIndex);

        return ((portValue & (1 << (int)bit)) != 0);
      }

      /// <summary>
      /// Contains information about the internal status of a port.
      /// </summary>
      public struct PortInfo
      {
        /// <summary>
        /// For diagnostics.
        /// </summary>
        public string rtID;

        /// <summary>
        /// Port index.
        /// </summary>
        public uint index;

        /// <summary>
        /// Indicates in/out.
        /// </summary>
        public bool isOutput;

        /// <summary>
        /// Port value.
        /// </summary>
        public uint value;

        /// <summary>
        /// Port object.
        /// </summary>
        public MTBRTCtrlRTWrapperManager.RtIoPort rtObject;
      }
    }

    /// <summary>
    /// Keeps parallel arrays indexed by list position: m_AllIndexes is the input to GetSwitches,
    /// m_AllNewValues its output, and m_AllOldValues the last known states used to detect changes.
    /// </summary>
    private static class InternalSwitches
    {
      public static List<SwitchInfo> m_AllInteralSwitches;
      public static int[] m_AllNewValues;
      public static bool[] m_AllOldValues;
      public static int[] m_AllIndexes;
      public static int m_NumbOfSwitches;

      /// <summary>
      /// Resizes the arrays to the current switch count and copies each hardware index into
      /// m_AllIndexes. New arrays also reset every old value to false.
      /// </summary>
      public static void Rearange()
      {
        m_NumbOfSwitches = m_AllInteralSwitches.Count;
        m_AllNewValues = new int[m_NumbOfSwitches];
        m_AllOldValues = new bool[m_NumbOfSwitches];
        m_AllIndexes = new int[m_NumbOfSwitches];
        for (int i = 0; i < m_NumbOfSwitches; i++)
        {
          m_AllIndexes[i] = (int)m_AllInteralSwitches[i].index;
        }
      }

      public static bool ContainsIndex(uint Index)
      {
        if (m_AllInteralSwitches != null)
        {
          foreach (SwitchInfo switchInfo in m_AllInteralSwitches)
          {
            if (switchInfo.index == Index)
            {
              return true;
            }
          }
        }
        return false;
      }

      /// <summary>
      /// Contains information about the internal status of a switch.
      /// </summary>
      public struct SwitchInfo
      {
        /// <summary>
        /// For diagnostics.
        /// </summary>
        public string rtID;

        /// <summary>
        /// Switch index.
        /// </summary>
        public uint index;

        /// <summary>
        /// Switch object.
        /// </summary>
        public MTBRTCtrlRTWrapperManager.RtIoSwitch rtObject;
      }
    }

    /// <summary>
    /// Triggers do not keep their own value. Each pass takes the trigger's bit from the cached
    /// value of the port at portIndex.
    /// </summary>
    private static class InternalIoTriggers
    {
      public static List<TriggerInfo> m_AllInteralIoTriggers;

      public static bool ContainsIndex(uint Index)
      {
        if (m_AllInteralIoTriggers != null)
        {
          foreach (TriggerInfo triggerInfo in m_AllInteralIoTriggers)
          {
            if (triggerInfo.index == Index)
            {
              return true;
            }
          }
        }
        return false;
      }

      /// <summary>
      /// Contains information about the internal status of a trigger.
      /// </summary>
      public struct TriggerInfo
      {
        /// <summary>
        /// For diagnostics.
        /// </summary>
        public string rtID;

        /// <summary>
        /// Trigger index.
        /// </summary>
        public uint index;

        /// <summary>
        /// Port index.
        /// </summary>
        public uint portIndex;

        /// <summary>
        /// Bit in the port.
        /// </summary>
        public uint bit;

        /// <summary>
        /// Old value.
        /// </summary>
        public bool oldValue;

        /// <summary>
        /// Trigger object.
        /// </summary>
        public MTBRTCtrlRTWrapperManager.RtIoTrigger rtObject;
      }
    }

    /// <summary>
    /// Holds the DACs to poll, each with the last value read; any difference from that value counts
    /// as a change.
    /// </summary>
    private static class InternalDacs
    {
      public static List<DacInfo> m_AllInteralDacs;

      public static bool ContainsIndex(uint Index)
      {
        if (m_AllInteralDacs != null)
        {
          foreach (DacInfo dacInfo in m_AllInteralDacs)
          {
            if (dacInfo.index == Index)
            {
              return true;
            }
          }
        }
        return false;
      }

      /// <summary>
      /// Contains information about the internal status of a dac.
      /// </summary>
      public struct DacInfo
      {
        /// <summary>
        /// For diagnostics.
        /// </summary>
        public string rtID;

        /// <summary>
        /// Dac index.
        /// </summary>
        public uint index;

        /// <summary>
        /// Old value.
        /// </summary>
        public double oldValue;

        /// <summary>
        /// Dac object.
        /// </summary>
        public MTBRTCtrlRTWrapperManager.RtIoDac rtObject;
      }
    }

    /// <summary>
    /// Holds the ADCs to poll, each with the last reported value and the threshold a change must
    /// exceed before it is reported.
    /// </summary>
    private static class InternalAdcs
    {
      public static List<AdcInfo> m_AllInteralAdcs;

      public static bool ContainsIndex(uint Index)
      {
        if (m_AllInteralAdcs != null)
        {
          foreach (AdcInfo adcInfo in m_AllInteralAdcs)
          {
            if (adcInfo.index == Index)
            {
              return true;
            }
          }
        }
        return false;
      }

      /// <summary>
      /// Contains information about the internal status of an adc.
      /// </summary>
      public struct AdcInfo
      {
        /// <summary>
        /// For diagnostics.
        /// </summary>
        public string rtID;

        /// <summary>
        /// ADC index.
        /// </summary>
        public uint index;

        /// <summary>
        /// Old value.
        /// </summary>
        public double oldValue;

        /// <summary>
        /// Threshold.
        /// Changes not exceeding the threshold are ignored.
        /// Otherwise the method OnValueChanged() is called.
        /// </summary>
        public double threshold;

        /// <summary>
        /// ADC object.
        /// </summary>
        public MTBRTCtrlRTWrapperManager.RtIoAdc rtObject;
      }
    }

    #endregion internal stuff
  }
}
