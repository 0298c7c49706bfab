/*
 * Drives the ApoTome grid changer and reports its operation state. Initialization reads each
 * grid's line density from the device descriptor once base initialization succeeds. The operation
 * state is decoded from the component status word. That word is the cached value while background
 * monitoring runs, or a fresh read otherwise. Each status the monitor processes is decoded the
 * same way and passed to subscribers of the state-changed event.
 */
using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlCan29ApoTomeGridChanger : MTBCtrlCan29StandAloneChanger, IMTBApoTomeGridChanger
  {
    #region Member
    public event MTBApoTomeOperationStateChangedHandler MTBOperationStateChangedEvent;
    #endregion

    #region Cons, Dest
    public MTBCtrlCan29ApoTomeGridChanger(MTBCtrlDevice device) : base(device)
    {
      m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2; // Enable Monitoring from HW
    }
    #endregion

    #region Initialization
    public override bool InitFromHardware()
    {
      // The loop below uses m_MaxPosition and m_Elements, so it runs only after base
      // initialization has succeeded.
      if (!base.InitFromHardware())
        return false;

      try
      {
        // Read the line density of each grid from the descriptor
        for (int i = 0; i < m_MaxPosition; i++)
        {
          // The descriptor index is 0x10 plus the position, so position 0 reads 0x10 and position
          // 2 reads 0x12; each value is read as a double.
          double linesPerMM = (double)((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, (short)(0x2000), (byte)((ushort)(byte)(0x10 + i)), typeof(double));
          ((MTBCtrlApoTomeGrid)m_Elements[i]).LinesPerMM = linesPerMM;
        }
      }
      catch (Exception e)
      {
        // A descriptor failure marks the configuration as changed, then the exception is wrapped
        // and rethrown, so this loop never makes the method return false.
        ConfigurationHasChanged = true;
        throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), unchecked((MTBExceptionCode)(-2147217376)), e);
      }

      return true;
    }
    #endregion

    #region IMTBApoTomeGridChanger - Operation State
    public MTBApoTomeOperationState ReadOperationState()
    {
      // Starts from the cached status, so a monitored component answers without a new read.
      ushort status = m_BaseCan29StandAloneComponent.Status;

      if (!IsMonitoring) // Only if the component is not observed, otherwise no reading is done
        if (!m_BaseCan29StandAloneComponent.ReadStatus(out status))
          return MTBApoTomeOperationState.Unknown;

      return OperationStateFromStatus(status);
    }

    private MTBApoTomeOperationState OperationStateFromStatus(ushort status)
    {
      // Bits 12 and 13 hold the state: status 0x2000 masks to 0x2000 and shifts down to 2.
      MTBApoTomeOperationState eOperationState = (MTBApoTomeOperationState)((status & 0x3000) >> 12);

      // !! Special case: If the element is not settled, then return the read state
      if (eOperationState == MTBApoTomeOperationState.eTranslation)
      {
        if ((status & 0x4000) == 0x4000)
          eOperationState = MTBApoTomeOperationState.Unknown;
      }
      return eOperationState;
    }
    #endregion

    #region Background monitoring of the changer
    protected override void ProcessStatus(ushort status, bool alsoSettled)
    {
      base.ProcessStatus(status, alsoSettled);

      // Fires on every processed status, not only when the decoded state changes.
      MTBApoTomeOperationState eOperationState = OperationStateFromStatus(status);

      if (MTBOperationStateChangedEvent != null)
        MTBOperationStateChangedEvent(eOperationState);
    }
    #endregion
  }
}
