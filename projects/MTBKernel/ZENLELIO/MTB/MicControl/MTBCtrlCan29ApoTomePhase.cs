/*
 * Controls the ApoTome phase servo and adds a wobble mode defined by a speed and a position range.
 * Wobble settings are sent and read as CAN messages in raw AD units. Callers see them in scaled
 * units through the first position scale. The last known speed and range are cached in three
 * fields, and UpdatePhaseWobble raises the change event by comparing against that cache before
 * overwriting it. Position and move commands switch wobble off first, and the public setters check
 * locking before sending.
 */
using System;
using System.Threading;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlCan29ApoTomePhase : MTBCtrlCan29ApoTomeServo, IMTBApoTomePhase
  {
    /// <summary>
    /// Cached wobble state in raw AD units; a nonzero speed makes the position and move commands
    /// switch wobble off first.
    /// </summary>
    private int m_PhaseWobbleSpeed;
    private int m_PhaseWobbleMinPos;
    private int m_PhaseWobbleMaxPos;

    public MTBCtrlCan29ApoTomePhase(MTBCtrlDevice device) : base(device)
    {
      m_BaseCan29StandAloneComponent.UseMultipleClientMonitoring = true; // Phase-Compatibility

      m_PhaseWobbleSpeed = 0;
      m_PhaseWobbleMinPos = 0;
      m_PhaseWobbleMaxPos = 0;
    }

    #region IMTBApoTomePhase events
    /// <summary>
    /// Compares against the cache, so it must run before the cache is overwritten; each handler is
    /// dispatched asynchronously with scaled positions.
    /// </summary>
    protected void OnMTBPhaseWobbleChangedEvent(int speed, int minPosition, int maxPosition)
    {
      // No event if nothing changes
      if (speed == m_PhaseWobbleSpeed && minPosition == m_PhaseWobbleMinPos && maxPosition == m_PhaseWobbleMaxPos)
        return;

      double dMinPosition = m_PositionScales.GetByIndex(0).GetScaledValue(minPosition);
      double dMaxPosition = m_PositionScales.GetByIndex(0).GetScaledValue(maxPosition);

      if (MTBPhaseWobbleChangedEvent != null)
        foreach (MTBApoTomePhaseWobbleChangedHandler handler in MTBPhaseWobbleChangedEvent.GetInvocationList())
        {
          try
          {
            AsyncHelper.FireAndForget(m_UniqueName, handler, speed, dMinPosition, dMaxPosition);
          }
          catch (Exception e)
          {
            // the listener does not seem to exist anymore - take as default and do not re-throw
            MTBPhaseWobbleChangedEvent -= handler;
            AsyncHelper.TraceEventException(e, MTBPhaseWobbleChangedEvent);
          }
        }
    }
    #endregion

    #region Low Level Commands
    protected void ReadPhaseWobble(out int speed, out int minPosition, out int maxPosition)
    {
      // Defaults returned when the read message fails: speed 0 and both positions -1.
      speed = 0;
      minPosition = -1;
      maxPosition = -1;

      if (!SendReadMessage(24, 81, 128, new byte[] { (byte)m_CanID }, out object answer))
        return;

      // Speed, minimum and maximum are unsigned 16-bit values at byte offsets 1, 3 and 5 of the
      // answer.
      speed = MTBTool.ConvertCan29UShort((byte[])answer, 1);
      minPosition = MTBTool.ConvertCan29UShort((byte[])answer, 3);
      maxPosition = MTBTool.ConvertCan29UShort((byte[])answer, 5);
    }

    protected bool SetPhaseWobbleCmd(int speed, int minPosition, int maxPosition)
    {
      // Any out-of-range argument resets all three values, so the command falls back to speed 0
      // over the full AD range.
      if (speed < 0 || speed > 10 || minPosition < m_MinPositionADValue || minPosition > m_MaxPositionADValue || maxPosition < m_MinPositionADValue || maxPosition > m_MaxPositionADValue)
      {
        speed = 0;
        minPosition = m_MinPositionADValue;
        maxPosition = m_MaxPositionADValue;
      }

      // Swaps a reversed range: min 700 and max 300 become min 300 and max 700, because Exchange
      // stores max into min and returns the old min.
      if (minPosition > maxPosition)
        maxPosition = Interlocked.Exchange(ref minPosition, maxPosition);

      byte[] ByteData = MTBTool.ConvertCan29Data((byte)m_CanID, (ushort)speed, (ushort)minPosition, (ushort)maxPosition);
      // The third message argument differs while the component is locked.
      bool Result = SendReadMessage(25, 81, (short)(m_IsLocked ? 144 : 128), ByteData, out object _);

      // Only a command that was sent successfully updates the cache and may raise the event.
      if (Result)
        UpdatePhaseWobble(speed, minPosition, maxPosition);

      return Result;
    }

    private void UpdatePhaseWobble(int speed, int minPos, int maxPos)
    {
      OnMTBPhaseWobbleChangedEvent(speed, minPos, maxPos);

      m_PhaseWobbleSpeed = speed;
      m_PhaseWobbleMinPos = minPos;
      m_PhaseWobbleMaxPos = maxPos;
    }
    #endregion

    #region IMTBContinuous
    public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
    {
      if (m_PhaseWobbleSpeed != 0) // Wobble on? - switch of. Must be done before further commands, otherwise they are ignored
      {
        SetPhaseWobbleCmd(0, m_PhaseWobbleMinPos, m_PhaseWobbleMaxPos);
        // Forces the cache to speed 0 even if the off command failed, so later calls do not try to
        // switch wobble off again.
        UpdatePhaseWobble(0, m_PhaseWobbleMinPos, m_PhaseWobbleMaxPos);
        m_Position = int.MinValue;  // unvalid. If position is read, a complete read is made instead of a position check only
      }

      return base.SetPositionCmd(position, mode, timeout);
    }

    public override bool MoveCmd(int speed)
    {
      if (m_PhaseWobbleSpeed != 0) // Wobble on? - switch of. Must be done before further commands, otherwise they are ignored
      {
        SetPhaseWobbleCmd(0, m_PhaseWobbleMinPos, m_PhaseWobbleMaxPos);
        // Same cache update as in SetPositionCmd, but m_Position is left untouched here.
        UpdatePhaseWobble(0, m_PhaseWobbleMinPos, m_PhaseWobbleMaxPos);
      }

      return base.MoveCmd(speed);
    }
    #endregion

    #region IMTBApoTomePhase implementation
    public event MTBApoTomePhaseWobbleChangedHandler MTBPhaseWobbleChangedEvent;

    public void GetPhaseWobble(out int speed, out double minPosition, out double maxPosition)
    {
      // A failed read passes its defaults (0, -1, -1) into the cache and into the returned values.
      ReadPhaseWobble(out speed, out int minPos, out int maxPos);

      UpdatePhaseWobble(speed, minPos, maxPos);

      speed = m_PhaseWobbleSpeed;
      minPosition = m_PositionScales.GetByIndex(0).GetScaledValue(m_PhaseWobbleMinPos);
      maxPosition = m_PositionScales.GetByIndex(0).GetScaledValue(m_PhaseWobbleMaxPos);
    }

    public bool SetPhaseWobble(int speed, double minPosition, double maxPosition)
    {
      if (IsLocked)
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"), unchecked((MTBExceptionCode)(-2147217400)));

      // Scaled positions become AD values through the first position scale, and SetPhaseWobbleCmd
      // range-checks those AD values.
      int minPos = m_PositionScales.GetByIndex(0).GetADValue(minPosition);
      int maxPos = m_PositionScales.GetByIndex(0).GetADValue(maxPosition);
      bool Result = SetPhaseWobbleCmd(speed, minPos, maxPos);

      // Records the requested values whether or not the command succeeded; after a success this
      // raises a second event only if the command adjusted the values.
      UpdatePhaseWobble(speed, minPos, maxPos);
      return Result;
    }

    public bool SetPhaseWobble(string clientID, int speed, double minPosition, double maxPosition)
    {
      // Unlike the other overload, which rejects any lock, this one rejects only a lock held by a
      // different client ID.
      if (IsLockedForOtherClient(clientID))
        throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), unchecked((MTBExceptionCode)(-2147217401)));

      int minPos = m_PositionScales.GetByIndex(0).GetADValue(minPosition);
      int maxPos = m_PositionScales.GetByIndex(0).GetADValue(maxPosition);
      bool Result = SetPhaseWobbleCmd(speed, minPos, maxPos);

      UpdatePhaseWobble(speed, minPos, maxPos);
      return Result;
    }
    #endregion
  }
}
