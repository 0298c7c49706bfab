/*
 * Drives an ApoTome through CAN11 messages by sending text commands to the device's CAN node over
 * its CAN port and parsing each reply as an integer. The read methods query the operation state
 * and hardware trigger settings, and SetHWTriggerPropertiesCmd writes those settings.
 * DoStatusMonitoring ties the reads together: it polls the state and, when grid recognition is
 * enabled, the grid, raising a change event before caching each value in the base class fields.
 * Every call casts m_Device to MTBCtrlCanPortDevice, so the constructor's device has to be of that
 * type.
 */
using System.Reflection;

using log4net;

using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlCan11ApoTome : MTBCtrlApoTome
  {
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public MTBCtrlCan11ApoTome(MTBCtrlDevice device)
      : base(device)
    {
      m_IsCan29 = false;
    }

    public override void Init()
    {
      if (log.IsDebugEnabled) log.Debug("Init");

      base.Init();
      m_UseMonitoringThreads = true;
    }

    public override bool HasTrigger
    {
      get { return true; }
    }

    /// <summary>
    /// A failed exchange on either query returns MTB_APO_OPERATION_FAILED instead of throwing. The
    /// second query is made only while the state is RUNNING; a reply of 1 refines it to
    /// RUNNING_TRIGGER_WAIT, and any other reply leaves RUNNING.
    /// </summary>
    protected override MTBApoTomeOperationState ReadApoTomeOperationState()
    {
      string value;

      if (!((MTBCtrlCanPortDevice) m_Device).CanPort.SendReadCan11Msg((short) ((MTBCtrlCanPortDevice) m_Device).CanNodeAddress, (short) 16, "Cb9", out value,
                                             ((MTBCtrlCanPortDevice) m_Device).CanProcID))
      {
        return MTBApoTomeOperationState.MTB_APO_OPERATION_FAILED;
      }

      // The reply is parsed and cast directly, so its integer must match the enum's numbering; a
      // non-numeric reply makes int.Parse throw.
      var state = (MTBApoTomeOperationState) int.Parse(value);
      if (state == MTBApoTomeOperationState.MTB_APO_OPERATION_RUNNING)
      {
        if (!((MTBCtrlCanPortDevice) m_Device).CanPort.SendReadCan11Msg((short) ((MTBCtrlCanPortDevice) m_Device).CanNodeAddress, (short) 16, "Cb8", out value,
                                               ((MTBCtrlCanPortDevice) m_Device).CanProcID))
        {
          return MTBApoTomeOperationState.MTB_APO_OPERATION_FAILED;
        }

        if (int.Parse(value) == 1)
          state = MTBApoTomeOperationState.MTB_APO_OPERATION_RUNNING_TRIGGER_WAIT;
      }

      return state;
    }

    /// <summary>
    /// Reports only whether the exchange succeeded; the reply text is discarded.
    /// </summary>
    protected override bool SWTriggerCmd()
    {
      string value;

      return
        ((MTBCtrlCanPortDevice) m_Device).CanPort.SendReadCan11Msg((short) ((MTBCtrlCanPortDevice) m_Device).CanNodeAddress, (short) 16, "XX", out value,
                                          ((MTBCtrlCanPortDevice) m_Device).CanProcID);
    }

    public override void ReadHWTriggerProperties(out int channel, out MTBTriggerEdgeDetection condition)
    {
      // Defaults are assigned first so both out values are set even on failure. If the channel
      // read fails, both stay at 0 and rising; if only the edge read fails, the channel is
      // returned with the default rising edge.
      channel = 0;
      condition = MTBTriggerEdgeDetection.MTB_TRIGGER_EDGE_RISING;

      string value;

      if (!((MTBCtrlCanPortDevice) m_Device).CanPort.SendReadCan11Msg((short) ((MTBCtrlCanPortDevice) m_Device).CanNodeAddress, (short) 16, "Cb10", out value,
                                             ((MTBCtrlCanPortDevice) m_Device).CanProcID))
      {
        return;
      }

      channel = int.Parse(value);

      if (!((MTBCtrlCanPortDevice) m_Device).CanPort.SendReadCan11Msg((short) ((MTBCtrlCanPortDevice) m_Device).CanNodeAddress, (short) 16, "Cb11", out value,
                                             ((MTBCtrlCanPortDevice) m_Device).CanProcID))
      {
        return;
      }

      // A reply of 1 means rising; any other value, including 0, is read as falling.
      condition = (int.Parse(value) == 1)
                    ? MTBTriggerEdgeDetection.MTB_TRIGGER_EDGE_RISING
                    : MTBTriggerEdgeDetection.MTB_TRIGGER_EDGE_FALLING;
    }

    public override bool SetHWTriggerPropertiesCmd(int channel, MTBTriggerEdgeDetection condition)
    {
      // Channels 0 to 4 inclusive are accepted; anything else throws before any message is sent.
      if (channel < 0 || channel > 4)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errCommand"), MTBExceptionCode.ERR_COMMAND_FAILED, new object[] {MTBResource.Instance.GetResString("apoTomeHWTriggerChannel")});
      }

      // Channel and edge go out as two separate writes, channel first, and the edge is not sent if
      // the channel write fails. For example, channel 2 with a falling edge sends "CB10,2" and
      // then "CB11,0".
      if (
        !((MTBCtrlCanPortDevice) m_Device).CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN11, (short) ((MTBCtrlCanPortDevice) m_Device).CanNodeAddress,
                                      (short) 16, (short) 0, (short) 0, (short) 0, ((MTBCtrlCanPortDevice) m_Device).CanProcID,
                                      "CB10," + channel))
      {
        return false;
      }

      var edge = (condition == MTBTriggerEdgeDetection.MTB_TRIGGER_EDGE_RISING) ? 1 : 0;

      if (
        !((MTBCtrlCanPortDevice) m_Device).CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN11, (short) ((MTBCtrlCanPortDevice) m_Device).CanNodeAddress,
                                      (short) 16, (short) 0, (short) 0, (short) 0, ((MTBCtrlCanPortDevice) m_Device).CanProcID,
                                      "CB11," + edge))
      {
        return false;
      }

      return true;
    }

    public override void DoStatusMonitoring()
    {
      // Any exception, such as one from an unparsable reply, is caught and discarded; it also
      // skips the remaining steps, including base.DoStatusMonitoring, for that call.
      try
      {
        MTBApoTomeOperationState state = ReadApoTomeOperationState();

        // Raised while m_OperationState still holds the previous value; only then is the new state
        // cached.
        OnMTBOperationStateChangedEvent(state);
        m_OperationState = state;


        if (m_HasGridRecognition)
        {
          double grid = ReadApoTomeGrid();

          OnMTBGridChangedEvent(grid);
          m_Grid = grid;
        }

        base.DoStatusMonitoring();
      }
      catch
      {
      }
    }
  }
}
