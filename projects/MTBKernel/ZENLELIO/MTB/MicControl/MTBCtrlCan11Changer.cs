using System;
using System.Linq;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>A changer : The CAN address is directly accessed from the hardware and is not configurable in the firmware's configfile.</summary>
  public class MTBCtrlCan11Changer : MTBCtrlChanger
  {
    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    #region member variables

    protected string m_SetPositionCmd;
    protected string m_ReadPositionCmd;
    private System.Threading.Thread m_CheckSettledThread = null;
    private System.Threading.AutoResetEvent m_PulseSettledCheckEvent = null;
    private System.Threading.AutoResetEvent m_SettledCheckEvent = null;
    #endregion

    public MTBCtrlCan11Changer(MTBCtrlDevice device)
      : base(device)
    {
      m_IsCan29 = false;  //only A can be used
      m_SetPositionCmd = "CR";
      m_ReadPositionCmd = "Cr";
    }
    #region Event

    protected virtual void OnSettled(int position)
    {
      ChangePositionMonitoring(MTBMonitoringPriorities.Normal);
      UpdateSettled(position);
    }
    #endregion

    #region private functions



    /// <summary>
    /// Runs forever on its own thread, one cycle per pulse. If no settled signal arrives within the
    /// timeout while still busy, the position is polled once as a fallback. Only the Abort in
    /// Dispose ends this loop.
    /// </summary>
    private void CheckSettled(object sleep)
    {
      while (true)
      {
        // wait until we got a pulse 
        m_PulseSettledCheckEvent.WaitOne();
        // not settled yet, do a position changed monitoring on timeout
        if (!m_SettledCheckEvent.WaitOne((int)sleep, false))
        {
          // do a position changed monitorion if still busy
          if (IsBusy)
          {
            DoPositionChangedMonitoring();
          }
        }
      }
    }
    #endregion

    #region protected functions

    protected override bool SetPositionCmd(int position, ZENLELIO.MTB.Api.MTBCmdSetModes mode, int timeout)
    {
      if (!base.SetPositionCmd(position, mode, timeout))
      {
        return false;
      }

      // determine current position
      int oldPosition;
      // While monitoring, the cached position replaces a bus read.
      if (IsMonitoring)
      {
        oldPosition = m_Position;
      }
      else
      {
        oldPosition = ReadPosition();
      }

      // determine target position
      int targetPosition = position;

      if ((mode & ZENLELIO.MTB.Api.MTBCmdSetModes.Relative) != 0)
      {
        // get target position of any running changer movement
        if (m_TargetPosition != int.MinValue)
        {
          // A relative step adds to a target that is still pending, so two quick +1 commands end
          // two positions further, not one.
          targetPosition = m_TargetPosition + position;
        }
        else
        {
          // no movement running, take current position
          targetPosition = oldPosition + position;
        }
        // determine new target position range: enable min/max crossing
        targetPosition %= m_MaxPosition;
        // C# % keeps the sign of the dividend, so a negative remainder is shifted back into
        // 1..max. With max 6: at 5, +3 gives 8 % 6 = 2; at 2, -5 gives -3 + 6 = 3; a result of 0
        // becomes 6.
        if (targetPosition <= 0) { targetPosition += m_MaxPosition; }
      }

      // Positions are 1-based. A target outside 1..m_MaxPosition is rejected before anything is
      // sent.
      if ((targetPosition <= 0) || (targetPosition > m_MaxPosition))
      {
        return false;
      }

      // no movement needed
      if (targetPosition == oldPosition)
      {
        // Also returns false when the turret is already at the target; no command is sent.
        return false;
      }

      // set new target position (to find out if a movement is running)
      m_TargetPosition = targetPosition;
      // trace changed target position
      OnTargetPositionChanged((short)targetPosition);
      // build command 
      string CmdStr = m_SetPositionCmd + m_CanID + "," + targetPosition;
      // send to hardware
      if (!SendMessage(0, 0, 0, CmdStr))
      {
        return false;
      }
      // send done, command send res ok
      ChangePositionMonitoring(MTBMonitoringPriorities.High);
      // wait if wait is true, timeout if wait is < 0
      if (!DoSynchronous(mode, timeout))
      {
        return false;
      }

      return true;
    }




    #endregion
    #region overrides

    /// <summary>: Cr<CanID>,1</summary>
    public override int ReadPosition()
    {
      if (m_Motorization == ZENLELIO.MTB.Api.MTBMotorization.None)
      {
        return m_Position;
      }

      object res;
      // build the command Multicast Get address
      string cmdStr = m_ReadPositionCmd + m_CanID + ",1";
      if (!SendReadMessage(0, 0, 0, cmdStr, out res))
      {
        // -1 marks a failed read and is not a valid position.
        return -1;
      }
      return int.Parse((string)res);
    }

    public override bool InitFromHardware()
    {
      // init the position and busy flag
      if (!base.InitFromHardware())
      {
        return false;
      }

      object res;

      // Subcommand 0 reads the motorization and 2 the max position (ReadPosition uses 1). Any
      // mismatch or failed read sets ConfigurationHasChanged and fails initialization.
      string cmdStr = m_ReadPositionCmd + m_CanID + ",0";
      if (SendReadMessage(0, 0, 0, cmdStr, out res))
      {

        int motorization = int.Parse((string)res);
        if (motorization != (int)m_Motorization)
        {
          ConfigurationHasChanged = true;
          TraceConfigChanged("Motorization", motorization.ToString(), m_Motorization.ToString());
          return false;
        }
      }
      else
      {
        ConfigurationHasChanged = true;
        TraceConfigChanged("Communication error", "", "");
        return false;
      }

      cmdStr = m_ReadPositionCmd + m_CanID + ",2";
      if (SendReadMessage(0, 0, 0, cmdStr, out res))
      {
        short HWMaxPosition = short.Parse((string)res);
        if (HWMaxPosition != m_MaxPosition)
        {
          ConfigurationHasChanged = true;
          TraceConfigChanged("MaxPosition", HWMaxPosition.ToString(), m_MaxPosition.ToString());
          return false;
        }
      }
      else
      {
        ConfigurationHasChanged = true;
        TraceConfigChanged("Communication error", "", "");
        return false;
      }
      return true;
    }

    public override bool StartMonitoring(string clientID)
    {
      if (!base.StartMonitoring(clientID))
      {
        return false;
      }
      DoPositionChangedMonitoring();
      return true;
    }

    public override void OnTargetPositionChanged(short targetPosition)
    {
      base.OnTargetPositionChanged(targetPosition);
      if (m_MonitorStatusByte)
      {
        if (null == m_CheckSettledThread)
        {
          m_PulseSettledCheckEvent = new System.Threading.AutoResetEvent(false);
          m_SettledCheckEvent = new System.Threading.AutoResetEvent(false);
          m_CheckSettledThread = new System.Threading.Thread(CheckSettled);
          // The thread and its events are created only once, on the first target change with
          // status-byte monitoring. A sleep of 200 gives a 100 ms settle timeout.
          m_CheckSettledThread.Start((int)(m_SleepIfStatusByteChanged * 0.5));
        }
        m_PulseSettledCheckEvent.Set();
      }
    }

    public override void DoPositionChangedMonitoring()
    {
      try
      {
        // Any exception here, including a parse failure inside ReadPosition, is swallowed so
        // monitoring keeps running.
        int position = ReadPosition();
        if (position == -1)
        {
          return;
        }
        int oldPosition = m_Position;
        UpdatePosition(position);

        // do changes if we reach the targetposition
        if (m_TargetPosition != int.MinValue)
        {
          // OnSettled may block (the objective changer waits for the focus), so busy goes Idle and
          // waiters are released only after it returns. Setting m_SettledCheckEvent cancels the
          // checker's fallback poll.
          if (position == m_TargetPosition)
          {
            OnSettled(position);
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
            m_SettledEvent.Set();
            m_SettledCheckEvent.Set();
          }
        }
        // check if we left the lock pos
        else
        {
          // With no commanded move running (int.MinValue), only a change to a nonzero position is
          // reported, for example a turn by hand.
          if ((position != 0) && (oldPosition != position))
          {
            OnSettled(position);
          }
        }
      }
      catch (Exception) { }
    }
    /// <summary>
    /// Posts the position changed monitoring message.
    /// </summary>
    /// <param name="byteNr">The combined status byte nr where the bit changed.</param>
    /// <param name="bitNr">The bit nr of the status byte that changed.</param>
    /// <param name="isSet">if set to <c>true</c> the bit is set otherwise cleared.</param>
    /// <param name="wasSet">if set to <c>true</c> the bit was set otherwise cleared.</param>
    public override void DoStatusByteMonitoring(int byteNr, int bitNr, bool isSet, bool wasSet)
    {
      // Only the configured bit becoming set triggers a read. Clears and other bits are ignored.
      if ((byteNr == m_PositionStatusByte) && isSet && (bitNr == m_PositionStatusBit))
      {
        DoPositionChangedMonitoring();
      }
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        if (log.IsDebugEnabled) log.Debug("Dispose");

        if (disposing)
        {
          if (m_CheckSettledThread != null)
          {
            // The pulse set below wakes the thread if it is blocked waiting for one.
            m_CheckSettledThread.Abort();
          }
          if (m_PulseSettledCheckEvent != null)
          {
            m_PulseSettledCheckEvent.Set();
          }
        }
      }
      catch { }
      finally
      {
        // The base is disposed even if the cleanup above throws.
        base.Dispose(disposing);
      }
    }
    #endregion
  }
}
