namespace ZENLELIO.MTB.MicControl
{
  using System;
  using System.Threading;

  using ZENLELIO.MTB.Api;

  /// <summary>
  /// base class for all shutter devices connected to an CAN
  /// (for internal use only!)
  /// </summary>
  public abstract class MTBCtrlCan11Shutter : MTBCtrlCan11Changer, IMTBShutter
  {
    /// <summary>
    /// The position that opens the shutter, either 1 or 2. -1 means it is not yet known, and
    /// ExposeCmd works it out on first use.
    /// </summary>
    private short m_OpenPos;

    /// <summary>
    ///  Make this a recognized MTB entity. No initial settings done!
    /// </summary>
    /// <param name="device">Parent device</param>
    public MTBCtrlCan11Shutter(MTBCtrlDevice device) : base(device) 
    {
      m_OpenPos = -1;
      // we cannot check state AND mode via read position, hence consider it identical
      m_SetPositionCmd = "CK";
      m_ReadPositionCmd = "Ck";
      // shutter supports also 'expose' command
      m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.Synchronous;
    }
    
    #region helper...
    /// <summary>
    /// Wait passed exposure time and close shutter
    /// </summary>
    /// <param name="exposeTime">time in ms including setting of state "open"</param>
    /// <param name="mode">bitmap command execution mode</param>
    /// <param name="timeout">timeout in millisconds</param>
    /// <returns>success or failure</returns>
    public bool ExposeCmd(int exposeTime, MTBCmdSetModes mode, int timeout)
    {
      // The open position is worked out once, from the first element. Later changes to the
      // elements are not seen, because the value is cached.
      if (m_OpenPos == -1)
      {
        // the first element decides which position opens the shutter
        if (((MTBCtrlShutterState)m_Elements[0]).Open)
        {
          m_OpenPos = 1;
        }
        else
        {
          m_OpenPos = 2;
        }
      }
      // The settled event is reset before any move, so waiters do not see an earlier settle.
      m_SettledEvent.Reset();
      int curPos;
      if (IsMonitoring)
      {
        curPos = m_Position;
      }
      else
      {
        curPos = ReadPosition();
      }
      // When the shutter is already open, no set command is sent. The exposure timer then starts
      // at once.
      if (curPos != m_OpenPos && !SetPositionCmd((int)m_OpenPos, mode, timeout))
      {
        return false;
      }
     
      // now wait expose time
      if ((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
      {
        // Milliseconds are turned into ticks of 100 ns, so 50 ms becomes 500000 ticks. A value
        // above about 214748 ms overflows int. Zero or a negative value skips the wait.
        exposeTime *= 10000;
        for (DateTime waitSince = DateTime.UtcNow; (DateTime.UtcNow - waitSince).Ticks < exposeTime; /* nop */)
        {
          // The time is checked against the clock in 10 ms sleeps, so the exposure can run up to
          // about one sleep longer than asked.
          Thread.Sleep(10);
        }

        // and close shutter again:
        SetPositionCmd(m_OpenPos == 1 ? 
            2 : 1, mode, timeout);
      }
      else
      {
        // time critical, we need a way to handle these...
        object[] closeShutterParams = new object[3] { exposeTime , mode , timeout };
        // In the non-waiting modes, the wait and the close run on a pool thread and the method
        // returns true at once. A failed close is not reported to the caller.
        ThreadPool.QueueUserWorkItem(CloseShutter, closeShutterParams);
      }
      return true;
    }

    /// <summary>
    /// Helper to close the shutter after a time expire
    /// for time critical operation like expose
    /// </summary>
    /// <param name="param">the param</param>
    public void CloseShutter(object param)
    {
      int exposeTime = (int)((object[])param)[0];
      MTBCmdSetModes mode = (MTBCmdSetModes)((object[])param)[1];
      int timeout = (int)((object[])param)[2];

      // The exposure timer starts only once the shutter has stopped moving, so the opening time is
      // not counted in it.
      while (IsBusy)
      { // safe to wait until shutter is in position,
        // expose time starts afterwards
        Thread.Sleep(10);
      }

      // The same ms-to-tick conversion and overflow limit apply as in ExposeCmd.
      exposeTime *= 10000;
      for (DateTime waitSince = DateTime.UtcNow; (DateTime.UtcNow - waitSince).Ticks < exposeTime; /* nop */)
      {
        Thread.Sleep(10);
      }

      // and close shutter again:
      SetPositionCmd(m_OpenPos == 1 ?
          2 : 1, mode, timeout);
    }
    #endregion helper

    #region IMTBShutter Members...

    /// <summary>
    /// Exposes the shutter
    /// </summary>
    /// <param name="exposeTime">time in ms including setting of state "open"</param>
    /// <param name="mode">bitmap command execution mode</param>
    /// <returns>success or failure</returns>
    public bool Expose(int exposeTime, MTBCmdSetModes mode)
    {
      // Bits 1 and 2 of the accessibility flags mark the shutter as controllable. If neither is
      // set, the call throws.
      if (((int)m_Accessibility & 6) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
      }
      if (IsLocked)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
      }

      // A timeout of -1 is passed on to SetPositionCmd.
      return ExposeCmd(exposeTime, mode, -1);
    }

    /// <summary>
    /// Exposes the shutter
    /// </summary>
    /// <param name="exposeTime">time in ms including setting of state "open"</param>
    /// <param name="mode">bitmap command execution mode</param>
    /// <param name="timeout">timeout in ms</param>
    /// <returns>success or failure</returns>
    public bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout)
    {
      if (((int)m_Accessibility & 6) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
      }
      if (IsLocked)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
      }

      return ExposeCmd(exposeTime, mode, timeout);
    }

    /// <summary>
    /// Exposes the shutter
    /// </summary>
    /// <param name="clientID">client ID used to lock this component</param>
    /// <param name="exposeTime">time in ms including setting of state "open"</param>
    /// <param name="mode">bitmap command execution mode</param>
    /// <returns>success or failure</returns>
    public new bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode)
    {
      if (((int)m_Accessibility & 6) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
      }
      // Unlike the overloads without a client ID, a lock is refused only when another client holds
      // it.
      if (IsLockedForOtherClient(clientID))
      {
        throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
      }
      return ExposeCmd(exposeTime, mode, -1);
    }

    /// <summary>
    /// Exposes the shutter
    /// </summary>
    /// <param name="clientID">client ID used to lock this component</param>
    /// <param name="exposeTime">time in ms including setting of state "open"</param>
    /// <param name="mode">bitmap command execution mode</param>
    /// <param name="timeout">timeout in ms</param>
    /// <returns>success or failure</returns>
    public new bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode, int timeout)
    {
      if (((int)m_Accessibility & 6) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
      }
      if (IsLockedForOtherClient(clientID))
      {
        throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
      }
      return ExposeCmd(exposeTime, mode, timeout);
    }

    #endregion

  }
}
