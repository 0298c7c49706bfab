/*
 * Sets several changers of one device in a single call. SetPositionCmd filters the requested
 * positions into a list of CompPos entries and marks the whole device busy. If the device reports
 * HasBatchStartEnd, it sends a leading byte, raw-sets each listed changer, and leaves ExecuteBatch
 * to send a closing byte. Otherwise it sends a different leading byte and walks four named
 * components in a fixed order, deferring the last one to ExecuteBatch. ExecuteBatch runs inline in
 * Synchronous mode, or otherwise on the pooled thread reserved in the constructor, and it clears
 * the busy states afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using ZENLELIO.MTB.Api;

using log4net;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Class used to change multiple components at once
  /// </summary>
  internal class MTBCtrlBatchCommanderSutter : MTBCtrlBatchCommander
  {
    /// <summary>
    /// Pairs an index into m_BatchComponents with the 1-based target position to send for that
    /// component.
    /// </summary>
    internal struct CompPos
    {
      public CompPos(short compIx, byte pos)
      {
        CompIx = compIx;
        Pos = pos;
      }

      public short CompIx;
      public byte Pos;
    }

    /// <summary>
    /// Tells ExecuteBatch which final step to run. Mode 0 sends a fixed byte, mode 1 sets
    /// LastComponentToSet synchronously, and mode 2 sends CommandToSend.
    /// </summary>
    private struct ExecuteBatchObject
    {
      public int ExecuteMode;
      public MTBCtrlChangerSutter LastComponentToSet;
      public short LastPositionToSet;
      public List<MTBCtrlComponent> BusyComponents;
      public byte CommandToSend;
    }

    /// <summary>
    /// Pool slot whose worker is ExecuteBatch; Dispose releases it.
    /// </summary>
    private int m_AsyncCommandThreadID;

    /// <summary>
    /// This class inherits from MTBCtrlBatchCommander 
    /// </summary>
    /// <param name="device">The device, this object was created for</param>
    public MTBCtrlBatchCommanderSutter(MTBCtrlDevice device)
      : base(device)
    {
      m_IsCan29 = false;
      m_UseMonitoringThreads = false;
      m_AsyncCommandThreadID = MTBThreadPool.RequestThread(ExecuteBatch);
    }

    /// <summary>
    /// Changes the position of as many changers as wanted.
    /// <para>If paramater mode of type MTBCmdSetModes is set to RelPos, the parameter targetPosition is interpreted as
    /// relative position to the actual position.</para> 
    /// </summary>
    /// <param name="positions">The target positions of the components</param>
    /// <param name="mode">The direction for movement and the mode transmitted to the device <see cref="MTBCmdSetModes"/></param>
    /// <param name="timeout">Not supported!</param>
    /// <returns>True if the command was set successfully to the device, false otherwise</returns>
    protected override bool SetPositionCmd(short[] positions, MTBCmdSetModes mode, int timeout)
    {
      if (!base.SetPositionCmd(positions, mode, timeout))
        return false;

      if (positions == null || positions.Length == 0)
        return false;

      lock (m_BatchComponents)
      {
        List<CompPos> lcBatchList = new List<CompPos>();

        // Entry sh of positions belongs to m_BatchComponents[sh], so the array is read by
        // component index.
        for (short sh = 0; sh < positions.Length; sh++)
        {
          // While the commander is locked, components locked by a different client are skipped
          // silently.
          if (IsLocked && m_BatchComponents[sh].IsLocked && !m_BatchComponents[sh].IsLockedForClient(m_LockerClientID))
            continue;
          // Positions are 1-based and must fall in 1..MaxPosition. For example, {0, 3, 9} with
          // MaxPosition 6 keeps only index 1.
          if (positions[sh] <= 0)
            continue;
          if (positions[sh] > ((MTBCtrlChangerSutter)m_BatchComponents[sh]).MaxPosition)
            continue;
          // Without HasBatchStartEnd, an unchanged position is dropped. With it, every valid
          // position is sent.
          if (!((MTBCtrlDeviceSutter)m_Device).HasBatchStartEnd && positions[sh] == ((MTBCtrlChangerSutter)m_BatchComponents[sh]).Position)
            continue;

          lcBatchList.Add(new CompPos(sh, (byte)positions[sh]));
        }

        // If nothing remains to send, it returns false before the device is marked busy.
        if (lcBatchList.Count == 0)
          return false;
        
        // Lock the whole device NOW !!
        m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

        // The new BATCH commands are quasi asynchron to the MTBLink (Device has no response)
        if (((MTBCtrlDeviceSutter)m_Device).HasBatchStartEnd)
        {
          ((MTBCtrlDeviceSutter)m_Device).SendSutter((byte)189);

          for (int i = 0; i < lcBatchList.Count; i++)
          {
            if (m_BatchComponents[lcBatchList[i].CompIx] is MTBCtrlChangerSutter)
              ((MTBCtrlChangerSutter)m_BatchComponents[lcBatchList[i].CompIx]).SetPosition(m_LockerClientID, lcBatchList[i].Pos, MTBCmdSetModes.RawCommand, -1);
          }

          ExecuteBatchObject lcExParam = new ExecuteBatchObject();
          lcExParam.ExecuteMode = 0;
          // Captures the components that are busy after the raw sends, so ExecuteBatch can report
          // them settled.
          lcExParam.BusyComponents = m_BatchComponents.FindAll(delegate(MTBCtrlComponent comp) { return comp.IsBusy; });

          // In Synchronous mode the closing step runs on this thread while the lock is still held.
          if ((mode & MTBCmdSetModes.Synchronous) != 0)
            ExecuteBatch(lcExParam);
          else
            MTBThreadPool.StartThread(m_AsyncCommandThreadID, lcExParam);
        }
        else
        {
          ((MTBCtrlDeviceSutter)m_Device).SendSutter((byte)223);
          string[] aNames = new string[] { "Sutter.Lambda_10_2.ShutterA", "Sutter.Lambda_10_2.ShutterB", "Sutter.Lambda_10_2.FilterWheelA", "Sutter.Lambda_10_2.FilterWheelB" };
          byte[] aFallback = new byte[] { 0xAC, 0xBC, 0x10, 0x90 };

          // Components 0 to 2 are sent immediately. The fourth is handed to ExecuteBatch, so its
          // send finishes the sequence.
          for (int i = 0; i < 4; i++)
          {
            // lcChanger stays null when no component carries the name, and bCommandSend then stays
            // false.
            MTBCtrlChangerSutter lcChanger = null;
            int iPos = -1;
            bool bCommandSend = false;

            for (int j = 0; j < m_BatchComponents.Count; j++)
            {
              if (((MTBCtrlIdent)m_BatchComponents[j]).UniqueName == aNames[i])
              {
                lcChanger = ((MTBCtrlChangerSutter)m_BatchComponents[j]);
                iPos = lcChanger.Position;

                for (int k = 0; k < lcBatchList.Count; k++)
                {
                  // CompIx was stored as the component index, so it matches j directly.
                  if (lcBatchList[k].CompIx == j)
                  {
                    iPos = lcBatchList[k].Pos;
                    bCommandSend = true;
                    break;
                  }
                }
                break;
              }
            }
            if (i < 3)
            {
              //wheels or first shutter are raw command compatible
              if (bCommandSend)
              {
                lcChanger.SetPosition(m_LockerClientID, (short)iPos, MTBCmdSetModes.RawCommand, -1);
              }
              else
              {
                // An unrequested component resends its current position in device form. A missing
                // component uses the fixed byte at the same index in aFallback.
                byte newPos = (lcChanger != null) ? (byte)(lcChanger.ConvertPosition(lcChanger.Position, false)) : aFallback[i];
                ((MTBCtrlDeviceSutter)m_Device).SendSutter(newPos);
              }
            }
            else
            {
              ExecuteBatchObject lcExParam = new ExecuteBatchObject();
              lcExParam.BusyComponents = m_BatchComponents.FindAll(delegate(MTBCtrlComponent comp) { return comp.IsBusy; });

              if (bCommandSend)
              {
                lcExParam.ExecuteMode = 1;
                lcExParam.LastComponentToSet = lcChanger;
                lcExParam.LastPositionToSet = (short)iPos;
              }
              else
              {
                // Mode 2 sends a single byte synchronously instead of calling SetPosition.
                lcExParam.ExecuteMode = 2;
                lcExParam.CommandToSend = (lcChanger != null) ? (byte)(lcChanger.ConvertPosition(lcChanger.Position, false)) : aFallback[i];
              }

              if ((mode & MTBCmdSetModes.Synchronous) == 0)
                MTBThreadPool.StartThread(m_AsyncCommandThreadID, lcExParam);
              else
                ExecuteBatch(lcExParam);
            }
          }
        }
      }
      return true;
    }

    private void ExecuteBatch(object param)
    {
      ExecuteBatchObject lcParam = (ExecuteBatchObject)param;

      switch (lcParam.ExecuteMode)
      {
        case 0:
          ((MTBCtrlDeviceSutter)m_Device).SendSyncSutter((byte)190);
          break;
        case 1:
          lcParam.LastComponentToSet.SetPosition(m_LockerClientID, lcParam.LastPositionToSet, MTBCmdSetModes.RawCommand | MTBCmdSetModes.Synchronous, -1);
          break;
        case 2:
          ((MTBCtrlDeviceSutter)m_Device).SendSyncSutter(lcParam.CommandToSend);
          break;
      }

      // The foreach casts each busy component to MTBCtrlChangerSutter.
      foreach (MTBCtrlChangerSutter comp in lcParam.BusyComponents)
      {
        // A TargetPosition of Int32.MinValue is skipped, so OnSettled is not called for that
        // component.
        if (comp.TargetPosition != Int32.MinValue)
          comp.OnSettled(comp.TargetPosition);
      }
      // Releases the device-wide busy state set by SetPositionCmd, after all components have
      // settled.
      m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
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
        // Any failure while releasing the pool slot is swallowed, so base.Dispose always runs.
        MTBThreadPool.ReleaseThread(m_AsyncCommandThreadID);
      }
      catch
      {
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
  }
}
