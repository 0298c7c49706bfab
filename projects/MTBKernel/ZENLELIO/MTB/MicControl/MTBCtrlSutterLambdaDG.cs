using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Xml;

using log4net;

using MtbApi = ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  /// <remarks>
  /// This is a MIC controller class for Sutter DG LambdaController.
  /// 
  /// It's a specialisation of <see cref="MTBCtrlBatchCommander"/>,
  /// wich contains again 3 sub controllers as Filterchanger
  /// </remarks>
  public class MTBCtrlSutterLambdaDG : MTBCtrlBatchCommander, MtbApi.IMTBLambdaDGController
  {
    /// <summary><see cref="MtbApi.IMTBLambdaDGController.MTBTurboBlankingChangedEvent"/></summary>
    public event MtbApi.MTBLambdaDGTurboBlankingChangedHandler MTBTurboBlankingChangedEvent;

    static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    MtbApi.MTBOnOff m_TurboBlanking;
    int m_NumberOfPositions;
    MTBCtrlChangerSutterDG m_ExcitationChanger;
    MTBCtrlChangerSutterDG m_Attenuator;
    MTBCtrlShutterSutterDG m_Shutter;
    object m_Syncobject;

    /// <summary>See ZENLELIO.MTB.Api.IMTBLambdaDGController.Trigger</summary>
    protected MTBLambdaDGTrigger m_Trigger;

    /// <summary>Constructor.</summary>
    /// <param name="device">
    /// This controller shall be instanciated from a
    /// device controller
    /// </param>
    public MTBCtrlSutterLambdaDG(MTBCtrlDevice device)
      : base(device)
    {
      m_IsCan29 = false;
      m_UseMonitoringThreads = false;
      m_Syncobject = new object();
      m_TurboBlanking = MtbApi.MTBOnOff.Off;
      m_NumberOfPositions = 16; /* don't use yet! */
      m_ExcitationChanger = null;
      m_Attenuator = null;
      m_Shutter = null;
    }

    public object SyncObject
    {
      get { return m_Syncobject; }
    }

    /// <summary>Returns Shutter.</summary>
    public MTBCtrlShutterSutterDG Shutter
    {
      get { return m_Shutter; }
    }

    /// <summary>Returns Attenuator.</summary>
    public MTBCtrlChangerSutterDG Attenuator
    {
      get { return m_Attenuator; }
    }

    /// <summary>Returns ExcitationChanger.</summary>
    public MTBCtrlChangerSutterDG ExcitationChanger
    {
      get { return m_ExcitationChanger; }
    }


    /// <summary>
    /// Calls all for the MTBTurboBlankingChangedEvent registrated event handlers.
    /// </summary>
    public void OnTurboBlankingChangedForced(MtbApi.MTBOnOff onOff)
    {
      if (MTBTurboBlankingChangedEvent != null)
      {
        // GetInvocationList returns a copy, so removing a handler inside the loop does not disturb
        // the iteration.
        foreach (MtbApi.MTBLambdaDGTurboBlankingChangedHandler eh in MTBTurboBlankingChangedEvent.GetInvocationList())
        {
          try
          {
            AsyncHelper.FireAndForget(m_UniqueName, eh, new object[] { onOff });
          }
          catch (Exception ex)
          {
            // A handler whose dispatch throws is unsubscribed so it is not tried again on later
            // changes.
            MTBTurboBlankingChangedEvent -= eh; // remove eh from eventsink
            AsyncHelper.TraceEventException(ex, MTBTurboBlankingChangedEvent);
          }
        }
      }
    }

    /// <summary>
    /// Calls OnTurboBlankingChangedForced only if the value has changed.
    /// </summary>
    public void OnTurboBlankingChanged(MtbApi.MTBOnOff onOff)
    {
      // Fires only on a real change; use OnTurboBlankingChangedForced to notify regardless.
      if (onOff == m_TurboBlanking)
      {
        return;
      }
      m_TurboBlanking = onOff;
      OnTurboBlankingChangedForced(onOff);
    }

    /// <summary>
    /// Moves a single sub component to a new position.
    /// </summary>
    public bool SetPosition( [MtbApi.ClientID] string clientID, MTBCtrlChangerSutterDG batchComponent, short position, MtbApi.MTBCmdSetModes mode, int timeout)
    {
      if ((m_Accessibility & (MtbApi.MTBAccessibility.ReadWrite | MtbApi.MTBAccessibility.ReadWrite)) == 0)
      {
        throw new MTB.Api.MTBException(MTBResource.Instance.GetResString("errNotControllable"), MtbApi.MTBExceptionCode.NotControllable);
      }
      // A missing client ID is rejected while the controller is locked by anyone, a given ID only
      // when the lock belongs to another client.
      if ( (string.IsNullOrEmpty(clientID) && IsLocked) || IsLockedForOtherClient(clientID) )
      {
        throw new MTB.Api.MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MtbApi.MTBExceptionCode.WrongLockingID);
      }
      bool changed = false;
      // The other two components are passed 0; StartSetPosition keeps their current positions
      // whenever 0 is outside their range or equal to their current one. An unknown component
      // moves nothing and returns false.
      if (batchComponent.ID == m_Shutter.ID)
      {
        changed = SetPositionCmd(position, 0, 0);
      }
      else if (batchComponent.ID == m_Attenuator.ID)
      {
        changed = SetPositionCmd(0, position, 0);
      }
      else if (batchComponent.ID == m_ExcitationChanger.ID)
      {
        changed = SetPositionCmd(0, 0, position);
      }
      return changed;
    }

    /// <summary>
    /// Move to a new position. Parameters are given in device units eg. 1..6.
    /// </summary>
    /// <param name="batchComponent">the subunit to be moved.</param>
    /// <param name="position">Target position in device units.</param>
    protected bool StartSetPosition(MTBCtrlChangerSutterDG batchComponent, short position)
    {
      // Returns false when the target equals the current raw position, which callers treat as
      // "keep current".
      if (position <= batchComponent.MaxPosition && position >= batchComponent.MinPosition && position != batchComponent.RawPosition)
      {
        batchComponent.UpdateTargetPosition(position);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Helper function for SetPosition
    /// </summary>
    protected void FinishSetPosition(MTBCtrlChangerSutterDG batchComponent, short position)
    {
      batchComponent.UpdateSettled(position);  // Announce new positions.
    }

    private bool SetPositionCmd(int ShutterPosition, int AttenuatorPosition, int ExcitationChangerPosition)
    {
      bool changed = false;
      lock (m_Syncobject)
      {
        // A rejected target (out of range or already active) falls back to the current raw
        // position, so the combined value is always built from a full set of three positions.
        if ( !StartSetPosition(m_Shutter, (short)ShutterPosition) )
        {
          ShutterPosition = m_Shutter.RawPosition;
        }
        if ( !StartSetPosition(m_Attenuator, (short)AttenuatorPosition) )
        {
          AttenuatorPosition = m_Attenuator.RawPosition;
        }
        if ( !StartSetPosition(m_ExcitationChanger, (short)ExcitationChangerPosition) )
        {
          ExcitationChangerPosition = m_ExcitationChanger.RawPosition;
        }

        // With the shutter closed the combined value is always 0, so attenuator and exciter
        // changes made while closed send nothing, yet FinishSetPosition below still announces them
        // as settled.
        int newposition = BatchPositionsToPosition(ShutterPosition, AttenuatorPosition, ExcitationChangerPosition);
        if (newposition != m_Position)
        {
          // Busy is set before the send and cleared after it, whether or not the send succeeded.
          m_Device.UpdateComponentIsBusy(ID, BusyState.Busy);
          changed = SendPositionCommand((byte)newposition);
          if (changed)
          {
            m_Position = newposition;
          }
          else
          { /* At least one component was not successfully set to its new position. */
            // On a failed send the positions are decoded back from the unchanged m_Position, so
            // the settled positions announced below match what the device still holds.
            PositionToBatchPositions((uint)m_Position, out ShutterPosition, out AttenuatorPosition, out ExcitationChangerPosition);
          }
          /* Change busy state for timeout check in MicGui. */
          m_Device.UpdateComponentIsBusy(ID, BusyState.NotBusy);
        }
        else
        {
          /* Filter combination is already active. */
          changed = false;
        }
        // Runs on every path, including "no change", so every target set by StartSetPosition is
        // settled again.
        FinishSetPosition(m_ExcitationChanger, (short)ExcitationChangerPosition);
        FinishSetPosition(m_Attenuator, (short)AttenuatorPosition);
        FinishSetPosition(m_Shutter, (short)ShutterPosition);
      }
      return changed;
    }

    /// <summary>
    /// Helper function for Light source
    /// </summary>
    protected bool SetTurboBlankingCmd(MtbApi.MTBOnOff onOff)
    {
      lock (m_Syncobject)
      {
        // Checked under the lock, so a repeated request sends nothing and returns false.
        if (onOff == m_TurboBlanking) return false;
        byte sendByte = (byte)(onOff == MtbApi.MTBOnOff.On ? (byte)(186) : (byte)(188));
        if ( ((MTBCtrlDeviceSutterLambdaDG)m_Device).SendSutter(sendByte) )
        {
          // The event is raised only after the device accepted the byte.
          OnTurboBlankingChanged(onOff);
          return  true;
        }
      }
      return false;
    }

    /// <summary>
    /// Send a positioning command to the LambdaController.
    /// </summary>
    /// <param name="command"></param>
    public bool SendPositionCommand(byte command)
    {
      return ((MTBCtrlDeviceSutterLambdaDG)m_Device).SendSyncSutter(command);
    }


    /* Set filter positions to their corresponding value, which must be one of these: */
    /*        position */
    /*        0 LASER PATH CLOSED  */
    /*        1 E63 / T100%*/
    /*        2 E63 / T50%*/
    /*        3 E63 / T25%*/
    /*        4 D535 / T100%*/
    /*        5 D535 / T50%*/
    /*        6 D535 / T25%*/
    /*        7 D700 / T100%*/
    /*        8 D700 / T50%*/
    /*        9 D700 / T25%*/
    /*        10 D480 / T100%*/
    /*        11 D480 / T50%*/
    /*        12 D480 / T25%*/
    /*        13 E63 / T12.5%*/
    /*        14 D535 / T12.5%*/
    /*        15 D700 / T12.5%*/
    /*        16 D480 / T12.5%*/
    public int BatchPositionsToPosition(int ShutterPosition, int AttenuatorPosition, int ExcitationChangerPosition)
    {
      if (ShutterPosition == m_Shutter.ClosedPos)
      {
        return 0;
      }
      else
      {
        /* Calculate desired filter position from batch positions. */
        return (byte)(ExcitationChangerPosition + (AttenuatorPosition - 1) * m_ExcitationChanger.MaxPosition);
      }
    }

    public void PositionToBatchPositions(uint position, out int ShutterPosition, out int AttenuatorPosition, out int ExcitationChangerPosition)
    {
      /* Take the batchpositions from the currently active position. */
      if (position == 0) /* Shutter closed = Laser blocked. */
      {
        // Position 0 carries no attenuator or exciter information, so their current raw positions
        // are kept.
        ShutterPosition = m_Shutter.ClosedPos;
        AttenuatorPosition = m_Attenuator.RawPosition;              /* Get 1-based position. */
        ExcitationChangerPosition = m_ExcitationChanger.RawPosition;  /* Get 1-based position. */
      }
      else /* Open shutter and fiddle around with the other positions. */
      {
        ShutterPosition = m_Shutter.OpenPos;
        // Inverse of BatchPositionsToPosition, e.g. position 7 with 4 exciter positions gives
        // attenuator 1 + 6 / 4 = 2 and exciter 1 + 6 % 4 = 3.
        AttenuatorPosition = (int)(1 + (position - 1) / m_ExcitationChanger.MaxPosition);
        ExcitationChangerPosition = (int)(1 + (position - 1) % m_ExcitationChanger.MaxPosition);
      }
    }

    private int ReadPosition(MTBCtrlChangerSutterDG batchComponent)
    {
      int shutterposition, attposition, excchangerposition;

      PositionToBatchPositions((uint)m_Position, out shutterposition, out attposition, out excchangerposition);

      if (batchComponent.ID == m_Shutter.ID)
      {
        return shutterposition;
      }
      else if (batchComponent.ID == m_Attenuator.ID)
      {
        return attposition;
      }
      else if (batchComponent.ID == m_ExcitationChanger.ID)
      {
        return excchangerposition;
      }
      // -1 means the component is none of the three sub-components.
      return -1;
    }

    /// <summary>Returns the combined position of the controller.</summary>
    public int Position
    {
      get { return m_Position; }
    }

    /// <param name="node"><see cref="ZENLELIO.MTB.MicControl.MTBCtrlComponent.InitFromXML"/></param>
    /// <param name="toCompare"><see cref="ZENLELIO.MTB.MicControl.MTBCtrlComponent.InitFromXML"/></param>
    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (log.IsDebugEnabled)
      {
        log.Debug("InitFromXML");
      }
      base.InitFromXML(node, toCompare);
      try
      {
        XmlNode valueNode = node["MaxSwitchingTime_TBOn"];
        if (valueNode != null)
        {
          // InvariantCulture makes "2.5" parse the same on every system locale. A missing node
          // keeps the default of 2.0 or 3.0 ms.
          m_MaxSwitchingTime_TBOn = double.Parse(valueNode.InnerXml, CultureInfo.InvariantCulture);
        }
        valueNode = node["MaxSwitchingTime_TBOff"];
        if (valueNode != null)
        {
          m_MaxSwitchingTime_TBOff = double.Parse(valueNode.InnerXml, CultureInfo.InvariantCulture);
        }
      }
      catch(Exception e)
      {
        // Any parse failure, including a malformed number, is reported as a corrupt configuration
        // file.
        throw new MTB.Api.MTBException(
          MTBResource.Instance.GetResString("errConfigFile"),
          MtbApi.MTBExceptionCode.ErrConfigFile,
          e,
          "FilterChangerSutter \"" + Name + "\"");
      }
    }

    /// <see cref="ZENLELIO.MTB.MicControl.MTBCtrlAnyDevice.Init"/>
    public override void Init()
    {
      base.Init();
      /* Add our sub-components. We assume here that they are configured with the correct names.*/
      m_Shutter = (MTBCtrlShutterSutterDG)m_Device.GetComponentFullConfig("MTBRLSutterLambdaDGShutter");
      m_Attenuator = (MTBCtrlChangerSutterDG)m_Device.GetComponentFullConfig("MTBRLSutterLambdaDGTransmissionChanger");
      m_ExcitationChanger = (MTBCtrlChangerSutterDG)m_Device.GetComponentFullConfig("MTBRLSutterLambdaDGExcitationChanger");
      if (m_Shutter == null || m_Attenuator == null || m_ExcitationChanger == null)
      {
        ConfigurationHasChanged = true;
        return;
      }
      // The position arithmetic relies on exactly 2 shutter positions, 3 attenuator positions and
      // 4 or 5 exciter positions. On any mismatch the sub-components are not added and no trigger
      // is created.
      if (m_Shutter.MaxPosition != 2 || m_Attenuator.MaxPosition != 3)
      {
        ConfigurationHasChanged = true;
        return;
      }
      if (m_ExcitationChanger.MaxPosition != 4 && m_ExcitationChanger.MaxPosition != 5)
      {
        ConfigurationHasChanged = true;
        return;
      }
      // 1 closed position plus one per attenuator/exciter pair, e.g. 1 + 3 * 5 = 16.
      m_NumberOfPositions = 1 + m_Attenuator.MaxPosition * m_ExcitationChanger.MaxPosition;
      AddBatchComponent(m_Shutter);
      AddBatchComponent(m_Attenuator);
      AddBatchComponent(m_ExcitationChanger);

      if (m_Trigger == null)
      {
        m_Trigger = new MTBLambdaDGTrigger(this);
      }
    }

    /// <see cref="MTBCtrlDevice.InitFromHardware"/>
    public override bool InitFromHardware()
    {
      if (!base.InitFromHardware()) { return false; }

      /* Turn off Turboblanking; if that fails, switch it on and off again */
      if (!((MTBCtrlDeviceSutterLambdaDG)m_Device).SendSutter(188 /*0xBC*/))
      {
        if (!((MTBCtrlDeviceSutterLambdaDG)m_Device).SendSutter(186 /*0xBA*/))
        {
          ConfigurationHasChanged = true;
          return false;
        }
        /* Turn off Turboblanking */
        if (!((MTBCtrlDeviceSutterLambdaDG)m_Device).SendSutter(188 /*0xBC*/))
        {
          ConfigurationHasChanged = true;
          return false;
        }
      }
      // Set directly rather than through OnTurboBlankingChanged, so no change event is raised
      // during hardware initialisation.
      m_TurboBlanking = MtbApi.MTBOnOff.Off;

      // m_Position is set to 0 only after the device accepted the close command.
      if (!SendPositionCommand(0))
      {
        ConfigurationHasChanged = true;
        return false;
      }
      m_Position = 0;

      /* Init subcomponents on -device */
      m_Shutter.UpdatePosition(m_Shutter.ClosedPos);
      m_Attenuator.UpdatePosition(1);
      m_ExcitationChanger.UpdatePosition(1);

      return true;
    }

    /// <see cref="MTBCtrlDevice.FinishInitialization"/>
    public override bool FinishInitialization()
    {
      if (!base.FinishInitialization())
        return false;

      /* Init Strobe only in Online Mode and if exciter exists */
      if( (m_Accessibility & (MtbApi.MTBAccessibility.ReadWrite | MtbApi.MTBAccessibility.ReadWrite)) != 0 )
      {
        // m_Trigger stays null when Init returned early on a configuration mismatch.
        if ( m_Trigger != null)
          m_Trigger.InitStrobe();
      }

      return true;
    }

    /// <summary>
    /// Sets shutter, attenuator and excitation changer positions at once.
    /// </summary>
    protected override bool SetPositionCmd(short[] positions, MtbApi.MTBCmdSetModes mode, int timeout)
    {
      // Expected order is shutter, attenuator, exciter; any other length returns false without a
      // send.
      if (positions.Length != 3)
      {
        return false;
      }
      return SetPositionCmd(positions[0], positions[1], positions[2]);
    }

    /// <see cref="MtbApi.IMTBLambdaDGController.SetPosition(short,short,short)"/>
    public bool SetPosition(short shutterPosition, short attenuatorPosition, short excitationChangerPosition)
    {
      if ((m_Accessibility & (MtbApi.MTBAccessibility.ReadWrite | MtbApi.MTBAccessibility.ReadWrite)) == 0)
      {
        throw new MTB.Api.MTBException(MTBResource.Instance.GetResString("errNotControllable"), MtbApi.MTBExceptionCode.NotControllable);
      }
      // This overload has no client ID, so any lock at all rejects the call.
      if (IsLocked)
      {
        throw new MTB.Api.MTBException(MTBResource.Instance.GetResString("errLocked"), MtbApi.MTBExceptionCode.Locked);
      }
      return SetPositionCmd(shutterPosition, attenuatorPosition, excitationChangerPosition);
    }

    /// <see cref="MtbApi.IMTBLambdaDGController.SetPosition(string,short,short,short)"/>
    public bool SetPosition( [MtbApi.ClientID] string clientID, short shutterPosition, short attenuatorPosition, short excitationChangerPosition)
    {
      if ((m_Accessibility & (MtbApi.MTBAccessibility.ReadWrite | MtbApi.MTBAccessibility.ReadWrite)) == 0)
      {
        throw new MTB.Api.MTBException(MTBResource.Instance.GetResString("errNotControllable"), MtbApi.MTBExceptionCode.NotControllable);
      }
      if (IsLockedForOtherClient(clientID))
      {
        throw new MTB.Api.MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MtbApi.MTBExceptionCode.WrongLockingID);
      }
      return SetPositionCmd(shutterPosition, attenuatorPosition, excitationChangerPosition);
    }

    /// <summary><see cref="MtbApi.IMTBLambdaDGController.SetTurboBlanking(MTBOnOff,MTBCmdSetModes,Int32)"/></summary>
    public bool SetTurboBlanking(MtbApi.MTBOnOff onOff, MtbApi.MTBCmdSetModes mode, int timeout)
    {
      if ((m_Accessibility & (MtbApi.MTBAccessibility.ReadWrite | MtbApi.MTBAccessibility.ReadWrite)) == 0)
      {
        throw new MTB.Api.MTBException(MTBResource.Instance.GetResString("errNotControllable"), MtbApi.MTBExceptionCode.NotControllable);
      }
      if (IsLocked)
      {
        throw new MTB.Api.MTBException(MTBResource.Instance.GetResString("errLocked"), MtbApi.MTBExceptionCode.Locked);
      }
      return SetTurboBlankingCmd(onOff);
    }

    /// <summary><see cref="MtbApi.IMTBLambdaDGController.SetTurboBlanking(MTBOnOff,MTBCmdSetModes)"/></summary>
    public bool SetTurboBlanking(MtbApi.MTBOnOff onOff, MtbApi.MTBCmdSetModes mode)
    {
      if ((m_Accessibility & (MtbApi.MTBAccessibility.ReadWrite | MtbApi.MTBAccessibility.ReadWrite)) == 0)
      {
        throw new MTB.Api.MTBException(MTBResource.Instance.GetResString("errNotControllable"), MtbApi.MTBExceptionCode.NotControllable);
      }
      if (IsLocked)
      {
        throw new MTB.Api.MTBException(MTBResource.Instance.GetResString("errLocked"), MtbApi.MTBExceptionCode.Locked);
      }
      return SetTurboBlankingCmd(onOff);
    }

    /// <see cref="MtbApi.IMTBLambdaDGController.SetTurboBlanking(MtbApi.MTBOnOff, MtbApi.MTBCmdSetModes, Int32)"/>
    public bool SetTurboBlanking([MtbApi.ClientID] string clientID, MtbApi.MTBOnOff onOff, MtbApi.MTBCmdSetModes mode, int timeout)
    {
      if ((m_Accessibility & (MtbApi.MTBAccessibility.ReadWrite | MtbApi.MTBAccessibility.ReadWrite)) == 0)
      {
        throw new MTB.Api.MTBException(MTBResource.Instance.GetResString("errNotControllable"), MtbApi.MTBExceptionCode.NotControllable);
      }
      if (IsLockedForOtherClient(clientID))
      {
        throw new MTB.Api.MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MtbApi.MTBExceptionCode.WrongLockingID);
      }
      return SetTurboBlankingCmd(onOff);
    }

    /// <see cref="MtbApi.IMTBLambdaDGController.SetTurboBlanking(MtbApi.MTBOnOff, MtbApi.MTBCmdSetModes)"/>
    public bool SetTurboBlanking([MtbApi.ClientID] string clientID, MtbApi.MTBOnOff onOff, MtbApi.MTBCmdSetModes mode)
    {
      if ((m_Accessibility & (MtbApi.MTBAccessibility.ReadWrite | MtbApi.MTBAccessibility.ReadWrite)) == 0)
      {
        throw new MTB.Api.MTBException(MTBResource.Instance.GetResString("errNotControllable"), MtbApi.MTBExceptionCode.NotControllable);
      }
      if (IsLockedForOtherClient(clientID))
      {
        throw new MTB.Api.MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MtbApi.MTBExceptionCode.WrongLockingID);
      }
      return SetTurboBlankingCmd(onOff);
    }


    /// <summary><see cref="MtbApi.IMTBLambdaDGController.GetTurboBlanking()"/></summary>
    public MtbApi.MTBOnOff GetTurboBlanking()
    {
      return m_TurboBlanking;
    }

    /// <summary>
    /// Gives max. switching time (turboblanking transmission, when shutter open) in ms
    /// Has to be a little bit greater then base max. switching time.
    /// </summary>
    double m_MaxSwitchingTime_TBOn = 2.0;

    /// <summary>
    /// Gives max. switching time (turboblanking transmission, when shutter closed) in ms
    /// </summary>
    double m_MaxSwitchingTime_TBOff = 3.0;

    /// <summary>See ZENLELIO.MTB.Api.IMTBLambdaDGController.Trigger</summary>
    public MtbApi.IMTBLambdaDGTrigger Trigger
    {
      get { return m_Trigger; }
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        if (log.IsDebugEnabled)
        {
          log.Debug("Dispose");
        }
        // Exceptions from disposing the trigger are swallowed so the base class is still disposed.
        if( null != m_Trigger )
        {
          m_Trigger.Dispose();
        }
      }
      catch
      {
      }
      finally
      {
        // Cleared in finally so a failed Dispose cannot leave a half-disposed trigger reachable.
        m_Trigger = null;
        base.Dispose(disposing);
      }
    }
  }
}
