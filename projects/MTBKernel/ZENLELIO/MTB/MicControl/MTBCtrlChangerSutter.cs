using System;
using System.Globalization;
using System.Xml;

using ZENLELIO.MTB.Api;

using log4net;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Class providing access to a changer
  /// </summary>
  public class MTBCtrlChangerSutter : MTBCtrlChanger
  {
    private int m_SettleWaitTime;
    private int m_AsyncCommandThreadID;

    /// <summary>
    /// This class inherits from MTBCtrlChanger 
    /// </summary>
    /// <param name="device">The device, this changer will belong to</param>
    public MTBCtrlChangerSutter(MTBCtrlDevice device)
      : base(device)
    {
      m_IsCan29 = false;
      m_UseMonitoringThreads = false;
      // The object overload is the thread entry, so async moves run SetPositionRaw on this thread.
      m_AsyncCommandThreadID = MTBThreadPool.RequestThread(SetPositionRaw);
    }

    /// <summary>
    /// call that when the component has settled to provide the current position
    /// </summary>
    /// <param name="position">Destination position</param>
    public virtual void OnSettled(int position)
    {
      // The order matters. Position and busy state are updated before the event is set, so a
      // waiter woken by m_SettledEvent sees the final state.
      UpdateSettled(position);

      m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);

      m_SettledEvent.Set();
    }

    /// <summary>
    /// Provides the chance that a derived class may convert a raw position as it is reported by the device to the value that is returned by ReadPosition
    /// </summary>
    /// <param name="position">The original raw value</param>
    /// <param name="toMTB">Transfer should take place from device to MTB (true) or vice versa (false)</param>
    /// <returns>The converted value</returns>
    public virtual int ConvertPosition(int position, bool toMTB)
    {
      return position;
    }

    /// <summary>
    /// Can be used to initialize Localization on descendant classes. This method is not called if the object is initialized out of the registry!
    /// </summary>
    /// <param name="node">XMLNode that can be extended from the device defined in the XML structure. If there is nothing to extend use null.</param>
    /// <param name="toCompare">The object, that is used for comparison. If there is nothing to compare use null.</param>
    /// <exception cref="MTBException">Error code MTBDeviceCodes.ERR_CONFIGFILE_V</exception>
    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (log.IsDebugEnabled)
        log.Debug("InitFromXML");

      base.InitFromXML(node, toCompare);

      try
      {
        XmlNode lcNode = node["SettleWaitTime"];
        if (lcNode != null)
        {
          // If the element is missing, the previous value is kept. A negative value is replaced by
          // 1. A parse error is rethrown as ERR_CONFIGFILE_V.
          m_SettleWaitTime = Int32.Parse(lcNode.InnerXml, CultureInfo.InvariantCulture);
          if (m_SettleWaitTime < 0)
            m_SettleWaitTime = 1;
        }
      }
      catch (Exception lcException)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
                                   MTBExceptionCode.ErrConfigFile, lcException, "ChangerSutter \"" + Name + "\"");
      }
    }

    /// <summary>
    /// Changes the position of the changer. If property HasFeedback is false, the caller is responsible to call GetPosition when they know the position changer had settled.
    /// If paramater mode of type MTBCmdSetModes has set "RelPos", the parameter wert is interpreted as relative movement.
    /// </summary>
    /// <param name="position">Destination position or relative movement (depends on MTBCmdSetModes.Relative)</param>
    /// <param name="mode">Movement mode <see cref="MTBCmdSetModes"/></param>
    /// <param name="timeout">Not supported!</param>
    /// <returns>True if movement command was sucessfully transmitted to the device.</returns>
    protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
    {
      if (!base.SetPositionCmd(position, mode, timeout))
        return false;

      int iStartPos = m_Position;
      int iDestPos = position;

      // Calculate destination in case of relative object position
      if ((mode & MTBCmdSetModes.Relative) != 0)
      {
        iDestPos = iStartPos + position;
        // Relative moves wrap around. With m_MaxPosition 10 and start 9, +3 gives 12 % 10 = 2.
        // From 3, -5 gives -2, which becomes 8.
        iDestPos %= m_MaxPosition;
        // A result that is a multiple of m_MaxPosition becomes 0 after %, which maps to
        // m_MaxPosition rather than 0.
        if (iDestPos <= 0)
          iDestPos += m_MaxPosition;
      }

      if (iDestPos <= 0 || iDestPos > m_MaxPosition)
        return false;
      // Nothing moves if the request equals the current position or a target already pending. In
      // raw mode the byte is still sent so a batch sequence keeps every slot. Either way the
      // method returns false.
      if (iDestPos == iStartPos || iDestPos == m_TargetPosition)
      {
        if ((mode & MTBCmdSetModes.RawCommand) == MTBCmdSetModes.RawCommand)
          SetPositionBatch(iDestPos, mode);
        return false;
      }

      // The target is stored before sending, so a repeat request for the same target is dropped
      // above until it settles.
      m_TargetPosition = iDestPos;
      OnTargetPositionChanged((short)iDestPos);

      // Raw mode returns without waiting or raising OnSettled. The batch commander reports
      // settling after the batch.
      if ((mode & MTBCmdSetModes.RawCommand) == MTBCmdSetModes.RawCommand)
      {
        SetPositionBatch(iDestPos, mode);
        return true;
      }

      if ((mode & MTBCmdSetModes.Synchronous) == 0)
        MTBThreadPool.StartThread(m_AsyncCommandThreadID, iDestPos);
      else
        SetPositionRaw(iDestPos);

      return true;
    }

    /// <summary>
    /// Used for asynchronous operations
    /// </summary>
    /// <param name="targetPosition">target position</param>
    /// <param name="mode">MTBCmdSetModes</param>
    protected virtual bool SetPositionBatch(int targetPosition, MTBCmdSetModes mode)
    {
      if ((mode & MTBCmdSetModes.Synchronous) == 0)
      {
        // An async raw move only sends the byte. Settling is reported elsewhere.
        if (!((MTBCtrlDeviceSutter)m_Device).SendSutter((byte)ConvertPosition(targetPosition, false)))
          return false;
      }
      else
      {
        SetPositionRaw(targetPosition);
      }
      return true;
    }

    /// <summary>
    /// Used for asynchronous operations
    /// </summary>
    /// <param name="param">target position</param>
    protected virtual void SetPositionRaw(object param)
    {
      SetPositionRaw((int)param);
    }

    /// <summary>
    /// Used for synchronous operations
    /// </summary>
    /// <param name="position">target position</param>
    protected virtual void SetPositionRaw(int position)
    {
      // The "10-2" protocol uses the overload that also returns a flag. Other protocols use the
      // plain send.
      bool controlByteA1OK = false;
      if (((MTBCtrlDeviceSutter)m_Device).ProtocolType == "10-2")
      {
        if (!((MTBCtrlDeviceSutter)m_Device).SendSyncSutter((byte)ConvertPosition(position, false), out controlByteA1OK))
        {
          // If the send fails, the changer is reported settled at its old position. This still
          // releases the busy state and any waiter.
          OnSettled(m_Position);
          return;
        }

      }
      else if (!((MTBCtrlDeviceSutter)m_Device).SendSyncSutter((byte)ConvertPosition(position, false)))
      {
        OnSettled(m_Position);
        return;
      }
      OnSettled(position);
    }

    /// <summary>
    /// Sends a "last position request" to the device. Normally read right after power up configuration process or in idle mode.
    /// </summary>
    /// <returns></returns>
    public override int ReadPosition()
    {
      MTBCtrlDeviceSutter.ComponentStatus lcStat = ((MTBCtrlDeviceSutter)m_Device).GetComponentStatus(m_CanID, true);
      // If the status is null or unavailable, the cached m_Position is returned unchanged.
      if ((lcStat != null) && (lcStat.IsAvailable))
        m_Position = ConvertPosition(lcStat.Status, true);

      return m_Position;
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
