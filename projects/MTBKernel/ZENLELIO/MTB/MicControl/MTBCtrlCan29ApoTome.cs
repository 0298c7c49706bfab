/*
 * Drives the CAN29 ApoTome through the grid changer component fetched in Init rather than by
 * querying the device directly. State reads are delegated to the changer. Its position and
 * operation state events are forwarded as grid and state change events, and the base class fields
 * are updated along the way. The grid value is the LinesPerMM of the grid element at the changer's
 * one-based position, and Dispose detaches both handlers before the base class disposes.
 */
using System;
using System.Reflection;

using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlCan29ApoTome : MTBCtrlApoTome, IMTBEventSink
  {
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    protected MTBCtrlCan29ApoTomeGridChanger m_GridChanger;

    public MTBCtrlCan29ApoTome(MTBCtrlDevice device)
      : base(device)
    {
      m_IsCan29 = true;
    }

    private void OperationStateChanged(MTBApoTomeOperationState state)
    {
      OnMTBOperationStateChangedEvent(state);
      m_OperationState = state;
    }

    private void GridChangerPositionChanged(short position)
    {
      // Positions are one-based: values outside 1 to MaxPosition are ignored, and position 3 maps
      // to element index 2.
      if (position < 1 || position > m_GridChanger.MaxPosition)
        return;

      IMTBApoTomeGrid grid = (IMTBApoTomeGrid)m_GridChanger.GetElement(position - 1);

      if (grid != null)
      {
        OnMTBGridChangedEvent(grid.LinesPerMM);
        m_Grid = grid.LinesPerMM;
      }
    }

    public override void Init()
    {
      base.Init();

      m_GridChanger = (MTBCtrlCan29ApoTomeGridChanger)m_Device.GetComponentFullConfig("MTBRLApoTomeGridChanger");

      // Handlers are attached only here, so changer events reach this object only after Init has
      // run.
      m_GridChanger.MTBPositionChangedEvent += GridChangerPositionChanged;
      m_GridChanger.MTBOperationStateChangedEvent += OperationStateChanged;
    }

    protected override MTBApoTomeOperationState ReadApoTomeOperationState()
    {
      return m_GridChanger.ReadOperationState();
    }

    protected override double ReadApoTomeGrid()
    {
      // Returns 0 when no changer is set or when its current position has no grid element.
      if (m_GridChanger == null) return 0;

      IMTBApoTomeGrid grid = (IMTBApoTomeGrid) m_GridChanger.GetElement(m_GridChanger.Position - 1);

      if (grid != null)
        return grid.LinesPerMM;

      return 0;
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        if (log.IsDebugEnabled) log.Debug("Dispose");

        if (m_GridChanger != null)
        {
          m_GridChanger.MTBOperationStateChangedEvent -= OperationStateChanged;
          m_GridChanger.MTBPositionChangedEvent -= GridChangerPositionChanged;
        }
      }
      catch
      {
      }
      finally
      {
        // Runs in finally so that base disposal happens even if unsubscribing throws.
        base.Dispose(disposing);
      }
    }

    #region IMTBEventSink Member

    /// <summary>
    /// Always reports the same fixed client ID; assigned values are discarded.
    /// </summary>
    public string ClientID
    {
      get { return "MTBServer"; }
      set { }
    }

    public void Advise(Object toAdvise)
    {
    }

    public void Unadvise(Object toUnadvise)
    {
    }

    #endregion
  }
}
