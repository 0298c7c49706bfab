using System;
using System.Threading;

using ZENLELIO.MTB.Api;

using log4net;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Class providing access to a shutter
  /// </summary>
  public class MTBCtrlShutterSutter : MTBCtrlChangerSutter, IMTBShutter
  {
    private short m_OpenPos;
    private Timer m_ExposeTimer;
    private EventWaitHandle m_ExposeTimeWaitHandle;
    private int m_ExposeThreadID;

    /// <summary>
    /// This class inherits from MTBCtrlChangerSutter 
    /// </summary>
    /// <param name="device">The device, this changer will belong to</param>
    public MTBCtrlShutterSutter(MTBCtrlDevice device)
      : base(device)
    {
      m_OpenPos = -1;

      m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.Synchronous;

      // Created stopped. CloseShutter arms it once per exposure.
      m_ExposeTimer = new Timer(ExposeTimerFunc, null, Timeout.Infinite, Timeout.Infinite);
      // AutoReset makes each WaitOne consume exactly one timer signal, so one exposure's signal
      // cannot satisfy the next wait.
      m_ExposeTimeWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
      // Async exposures run CloseShutter on this thread, which holds it for the whole exposure.
      m_ExposeThreadID = MTBThreadPool.RequestThread(CloseShutter);
    }

    /// <summary>
    /// Executes the command to expose the shutter
    /// </summary>
    /// <param name="exposeTime">time in ms</param>
    /// <param name="mode">Set modes(Sync vs Async)</param>
    /// <param name="timeout">This parameter is not supported by Sutter</param>
    /// <returns>Successful</returns>
    public bool ExposeCmd(int exposeTime, MTBCmdSetModes mode, int timeout)
    {
      // Cleared before the open move so that only settle signals from this exposure set it again.
      m_SettledEvent.Reset();
      // Opening is skipped if the shutter is already open. If the open command is refused, no
      // exposure runs and the shutter is not closed afterwards.
      if (m_Position != m_OpenPos && !SetPositionCmd((int)m_OpenPos, mode, timeout))
        return false;

      // CloseShutter reads this array by index: [0] exposure time in ms, [1] mode, [2] timeout.
      // Both places must keep the same order.
      object[] lcParams = { exposeTime, mode, timeout };

      // A synchronous exposure blocks the caller until the shutter has been told to close.
      if ((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
        CloseShutter(lcParams);
      else
        MTBThreadPool.StartThread(m_ExposeThreadID, lcParams);
      return true;
    }

    /// <summary>
    /// Close the shutter
    /// </summary>
    /// <param name="param">time in ms</param>
    public void CloseShutter(object param)
    {
      int iInSyncMode = (int)((object[])param)[0];
      MTBCmdSetModes mode = (MTBCmdSetModes)((object[])param)[1];
      int timeout = (int)((object[])param)[2];

      // One exposure at a time uses the shared timer and wait handle.
      lock (m_ExposeTimer)
      {
      // wait for some time before closing the shutter
      m_ExposeTimer.Change(iInSyncMode, Timeout.Infinite);
      // Blocks until the timer fires. In sync mode the time counts from after the open move
      // returned. A time of 0 fires at once, -1 equals Timeout.Infinite, and other negative values
      // make Change throw.
      m_ExposeTimeWaitHandle.WaitOne();

      // a motor is not available if busy for some reason
      while (IsBusy)
        Thread.Sleep(0);

      // return the shutter to the not-open position
      SetPositionCmd(m_OpenPos == 1 ? 2 : 1, mode, timeout);
      }
    }

    /// <summary>
    /// Runs on a timer pool thread and only wakes the waiting CloseShutter.
    /// </summary>
    private void ExposeTimerFunc(object state)
    {
      m_ExposeTimeWaitHandle.Set();
    }

    /// <summary>
    /// Can be used to initialize values in descendant classes.
    /// </summary>
    /// <exception cref="MTBException">Error code MTBDeviceCodes.ERR_CMD_NOT_SUPPORTED</exception>
    public override void Init()
    {
      base.Init();

      // A configured open position takes precedence. Otherwise element 0's Open flag decides,
      // giving 1 or 2. The closed position is always the other of the two.
      if (m_OpenPos == -1)
      {
        if (((MTBCtrlShutterState)m_Elements[0]).Open)
          m_OpenPos = 1;
        else
          m_OpenPos = 2;
      }
    }

    /// <summary>
    /// Initializes the object with current information from hardware and or registry.
    /// </summary>
    /// <returns>true on success</returns>
    public override bool InitFromHardware()
    {
      if (!base.InitFromHardware())
        return false;

      // Check if specified CAN-device is available.
      MTBCtrlDeviceSutter.ComponentStatus lcStat = ((MTBCtrlDeviceSutter)m_Device).GetComponentStatus(m_CanID, false);
      if (lcStat != null)
      {
        if (!lcStat.IsAvailable)
        {
          ConfigurationHasChanged = true;
          return false;
        }
        m_Position = ConvertPosition(lcStat.Status, true);
        m_SettledPosition = m_Position;
        return true;
      }

      // Without a status reply the shutter is driven to its closed position and assumed to be
      // there. m_Position is set even if the send fails.
      bool validOpState = false;
      // Lambda 10-2 does not support CAN status commands.
      int newPos = ((m_OpenPos == 1) ? 2 : 1);
      byte newByte = (byte)ConvertPosition(newPos, false);
      bool retry = ((MTBCtrlDeviceSutter)m_Device).SendSyncSutter(newByte, out validOpState);
      m_Position = newPos;
      m_SettledPosition = m_Position;

      // Without status, a non-"10-2" protocol counts as a configuration change. For "10-2", a
      // failed first send is retried once after 2 s, and that result is returned.
      if ((!retry) || (((MTBCtrlDeviceSutter)m_Device).ProtocolType != "10-2"))
      {
        if (
          (((MTBCtrlDeviceSutter)m_Device).ProtocolType != "10-2")
          )
        {
          ConfigurationHasChanged = true;
          return false;
        }

        // Execute the above command a second time, for some reason the first time the below command
          // is the command responded to.
        Thread.Sleep(2000);
          retry = ((MTBCtrlDeviceSutter)m_Device).SendSyncSutter(newByte, out validOpState);
          if (!retry)
          {
            ConfigurationHasChanged = true;
          }
      }



      return retry;
    }

    /// <summary>
    /// Can be used to convert raw positions to the values that is returned by ReadPosition and vice versa
    /// </summary>
    /// <param name="position">The original raw value</param>
    /// <param name="toMTB">Transfer should take place from device to MTB (true) or vice versa (false)</param>
    /// <returns>The converted value</returns>
    public override int ConvertPosition(int position, bool toMTB)
    {
      // Converts position values between MTB and Sutter Lambda 10-2.
      
      switch (position)
      {
        // The closed/open positions map to raw values m_CanID and m_CanID + 2. With m_CanID 10:
        // 1→10, 2→12, 12→2. Any other value gives 0. toMTB is ignored, and because the switch is
        // tried first, an input of 1 or 2 is always treated as an MTB position.
        case 1:
          return m_CanID;
        case 2:
          return m_CanID + 2;
        default:
          if (position == m_CanID)
            return 1;

          if (position == m_CanID + 2)
            return 2;

          return 0;
      }
    }
    #region IDisposable Members
    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    #endregion
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (log.IsDebugEnabled)
          log.Debug("Dispose");
        // Only the expose thread is released here. The base class releases its own move thread.
        MTBThreadPool.ReleaseThread(m_ExposeThreadID);
      }
      catch
      {
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
    #region IMTBShutter Members

    /// <summary>
    /// Shuts the shutter down after expose time, i.e. time in which the shutter is open
    /// </summary>
    /// <param name="exposeTime">time in ms</param>
    /// <param name="mode">Set modes(Sync vs Async)</param>
    /// <returns>Successful</returns>
    /// <exception cref="MTBException">Error code MTBDeviceCodes.ERR_NOT_CONTROLLABLE, MTBDeviceCodes.ERR_LOCKED</exception>
    public bool Expose(int exposeTime, MTBCmdSetModes mode)
    {
      // Every Expose overload checks controllability before the lock. Overloads without a timeout
      // pass -1.
      if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBExceptionCode.NotControllable);

      if (IsLocked)
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

      return ExposeCmd(exposeTime, mode, -1);
    }

    /// <summary>
    /// Shuts the shutter down after expose time, i.e. time in which the shutter is open
    /// </summary>
    /// <param name="exposeTime">time in ms</param>
    /// <param name="mode">Set modes(Sync vs Async)</param>
    /// <param name="timeout">Not used for $changer</param>
    /// <returns>Successful</returns>
    /// <exception cref="MTBException">MTBDeviceCodes.ERR_NOT_CONTROLLABLE, MTBDeviceCodes.ERR_LOCKED</exception>
    public bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout)
    {
      if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBExceptionCode.NotControllable);

      if (IsLocked)
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

      return ExposeCmd(exposeTime, mode, timeout);
    }

    /// <summary>
    /// Shuts the shutter down after expose time, i.e. time in which the shutter is open (locked behaviour).
    /// </summary>
    /// <param name="clientID">This String is used to determine that a component is locked for me. The same value have to be used for SetPosition and SetLock. Passing null or empty String is not allowed.</param>
    /// <param name="exposeTime">time in ms</param>
    /// <param name="mode">Set modes(Sync vs Async)</param>
    /// <returns>true if command was sent to the device</returns>
    /// <exception cref="MTBException">MTBDeviceCodes.ERR_NOT_CONTROLLABLE, MTBDeviceCodes.ERR_WRONG_LOCKINGID</exception>
    public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode)
    {
      if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBExceptionCode.NotControllable);

      // Unlike the overloads without clientID, a lock held by this client does not block the
      // exposure.
      if (IsLockedForOtherClient(clientID))
        throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                               MTBExceptionCode.WrongLockingID);

      return ExposeCmd(exposeTime, mode, -1);
    }

    /// <summary>
    /// Shuts the shutter down after expose time, i.e. time in which the shutter is open (locked behaviour).
    /// </summary>
    /// <param name="clientID">This String is used to determine that a component is locked for me. The same value have to be used for SetPosition and SetLock. Passing null or empty String is not allowed.</param>
    /// <param name="exposeTime">time in ms</param>
    /// <param name="mode">Set modes(Sync vs Async)</param>
    /// <param name="timeout">Not used for $changer</param>
    /// <returns>true if command was sent to the device</returns>
    /// <exception cref="MTBException">MTBDeviceCodes.ERR_NOT_CONTROLLABLE, MTBDeviceCodes.ERR_WRONG_LOCKINGID</exception>
    public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode, int timeout)
    {
      if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBExceptionCode.NotControllable);

      if (IsLockedForOtherClient(clientID))
        throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                               MTBExceptionCode.WrongLockingID);

      return ExposeCmd(exposeTime, mode, timeout);
    }

    #endregion
  }
}
