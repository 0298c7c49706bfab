using System;
using System.Xml;
using System.Globalization;
using System.Reflection;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// MTBCtrlIncubationChannelME.
  /// </summary>
  public class MTBCtrlIncubationChannelME : MTBCtrlIncubationSensorME, IMTBIncubationChannel
  {
    #region Fields

    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Holds the recent measured positions for the settling check, which averages only the newest
    /// m_SettlingMeanDepth of them.
    /// </summary>
    private IntegerMean m_PositionMean = new IntegerMean(10);  // 10 values

    protected MTBOnOff m_OnOff;
    /// <summary>
    /// Default number of newest samples averaged for the settling check; InitFromXML can override
    /// it with MeanDepth.
    /// </summary>
    private int m_SettlingMeanDepth = 8;
    /// <summary>
    /// Settling half-width in hundredths of the unit, the same scale as positions. The default 10
    /// means ±0.10, and a configured Resolution of 0.25 becomes 25.
    /// </summary>
    private int m_SettlingResolution = 10;

    #endregion  // Fields

    #region Life Cycle

    #region public

    /// <summary>
    /// Constructor.
    /// </summary>
    public MTBCtrlIncubationChannelME(MTBCtrlDevice device)
      : base(device)
    {
      // Starting at Off means the first hardware reading of On counts as a change and notifies
      // listeners.
      m_OnOff = MTBOnOff.Off;

      m_AvailableCmdSetModes["SETONOFF"] = MTBCmdSetModes.Async;
    }

    #endregion

    #endregion  // Life Cycle

    #region Events and Invoking

    public event MTBIncubationChannelOnOffChangedHandler MTBOnOffChangedEvent;
    public event MTBIncubationChannelNameChangedHandler MTBNameChangedEvent;

    /// <summary>
    /// Method called by onEvent or anyone who wants to report a changed onOff-Value.
    /// </summary>
    /// <param name="onOff">New OnOff-Position. Location attribute of parameter is "MTBCtrlDevice.ctrlLock".</param>
    public void OnOnOffChangedForced(MTBOnOff onOff)
    {
      // With no subscribers nothing is fired.
      if (MTBOnOffChangedEvent != null)
      {
        // Handlers are fired one at a time so that a handler that throws can be unsubscribed
        // alone.
        foreach (MTBIncubationChannelOnOffChangedHandler handler in MTBOnOffChangedEvent.GetInvocationList())
        {
          try
          {
            // asynchronousCall
            AsyncHelper.FireAndForget(m_UniqueName, handler, onOff);
          }
          catch (Exception e)
          {
            MTBOnOffChangedEvent -= handler;   // shutdown faulty connection without shutdown others
            AsyncHelper.TraceEventException(e, MTBOnOffChangedEvent);
          }
        }
      }
    }

    /// <summary>
    /// Methode zur Abarbeitung von Duplikatsunterdrueckung eingehender Positionsaenderungen und der Weiterleitung an die grosse
    /// Methode OnPositionChangedForced. Wird auch direkt von der Hardware ausgeloest.
    /// Method called by onEvent or anyone who wants to report a changed onOff-Value.
    /// Suppresses duplicate onXChanged-events and passes new value to big method OnOnOffChangedForced.
    /// Should be normally called by driverdevice OR MTBCtrlIncubationChannelME!
    /// </summary>
    /// <param name="onOff">New OnOff-Position. Location attribute of parameter is "MTBCtrlDevice.ctrlLock".</param>
    /// <example><code>
    /// MTBCtrlIncubationChannel m_superClassObj     // gets filled by monitoringcall
    /// MTBOnOff onOff = m_superClassObj.ReadOnOff();  // own status value is overwritten in most cases
    /// m_superClassObj.OnOnOffChanged(onOff);         // is the same as singlecall m_superClassObj.OnOnOffChangedForced(onOff)
    /// </code></example>    
    public void OnOnOffChanged(MTBOnOff onOff)
    {
      // new value?
      if (onOff.Equals(m_OnOff))
        return;

      // A change of on/off clears the settled state so that DoPositionChangedMonitoring detects
      // settling again.
      m_SettledPosition = Int32.MinValue;

      // new value is different!
      OnOnOffChangedForced(onOff);
    }

    #endregion  // Events and Invoking

    #region Methods

    #region Virtual Members

    /// <summary>
    /// Must be overwritten in subclass
    /// </summary>
    /// <param name="onOff">MTBOnOff</param>
    /// <param name="mode">MTBCmdSetModes</param>
    /// <param name="timeout">int</param>
    /// <returns></returns>
    protected virtual bool SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
    {
      return true;
    }

    /// <summary>
    /// Must be overwritten in subclass
    /// </summary>
    /// <returns></returns>
    protected virtual MTBOnOff ReadOnOff()
    {
      return MTBOnOff.Off;
    }

    #endregion

    /// <summary>
    /// Last calculated OnOff-Value.
    /// Validata see property Position.
    /// </summary>
    public MTBOnOff OnOff
    {
      get
      {
        return m_OnOff;
      }
      set
      {
        m_OnOff = value;
      }
    }

    /// <summary>
    /// Updates the current OnOff value.
    /// </summary>
    /// <param name="onOff">onOff</param>
    protected void UpdateOnOff(MTBOnOff onOff)
    {
      // This must run before the assignment, because OnOnOffChanged compares against the old
      // m_OnOff. In the reverse order the duplicate check always matches and no event is raised.
      bool changed = onOff != m_OnOff;
      OnOnOffChanged(onOff);
      m_OnOff = onOff;
      // Only a real change ends the busy state and releases callers waiting on the settled event.
      // It is released here, where every read of the state arrives: the monitoring that a
      // synchronous call starts reads the new state in StartMonitoring, before the status
      // monitoring could see it change.
      if (changed)
      {
        m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
        m_SettledEvent.Set();
      }
    }

    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      // With no node the settling defaults stay, and the base configuration is not read either.
      if (node == null)
        return;

      if (log.IsDebugEnabled) log.Debug("InitFromXML");

      base.InitFromXML(node, toCompare);

      try
      {
        // optional, not mandatory
        XmlNode settlingParameters = node["SettlingParameters"];
        if (settlingParameters != null)
        {
          // A missing MeanDepth or Resolution attribute throws here and is reported as a
          // configuration error below.
          m_SettlingMeanDepth = int.Parse(settlingParameters.Attributes["MeanDepth"].InnerXml);
          // Resolution is given in the unit with an invariant decimal point and is stored in
          // hundredths. For example, "0.1" becomes 10.
          m_SettlingResolution = (int)Math.Round(float.Parse(settlingParameters.Attributes["Resolution"].InnerXml, CultureInfo.InvariantCulture) * 100);
        }
      }
      catch (Exception e)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, "IncubationChannelME \"" + Name + "\"");
      }
    }

    /// <summary>
    /// (From MTBComponent) Start the continual monitoring procedures.
    /// </summary>
    /// <param name="clientID">ID of calling instance (see global Interface)</param>
    /// <returns>Success of the operation. [true/false]</returns> 
    public override bool StartMonitoring(string clientID)
    {
      if (!base.StartMonitoring(clientID))
        return false;

      // On/off is read first so that settling detection, which requires On, sees the current state
      // before the target and position arrive.
      UpdateOnOff(ReadOnOff());
      // Updating the target resets the mean and the settled state before the first position sample
      // is added.
      UpdateTargetPosition(ReadTargetPosition());
      UpdatePosition(ReadPosition());

      return true;
    }

    public override void UpdateTargetPosition(int targetPosition)
    {
      // reset mean
      m_PositionMean.AddValue(int.MinValue);
      
      // A new target needs a new settled detection, and the check only runs while this is
      // Int32.MinValue.
      m_SettledPosition = Int32.MinValue;

      base.UpdateTargetPosition(targetPosition);
    }

    public override void DoPositionChangedMonitoring()
    {
      // Read position status
      int position = ReadPosition();

      // calculate position from absolute position using offset
      UpdatePosition(position);

      // Impact to mean. Never mind if position equals old one!
      m_PositionMean.AddValue(position);

      // handle settling monitoring for moving-->settled:
      // if there is only one value, it's not too safe to determine the end of settling ringing,
      // thats why we use a range of possible thresholds:
      if (m_OnOff == MTBOnOff.On && m_SettledPosition == int.MinValue && m_TargetPosition != int.MinValue)
      {
        // The mean over the newest m_SettlingMeanDepth samples smooths out ringing around the
        // target before it is compared.
        int meanPosition = (int)Math.Round(m_PositionMean.GetMean(m_SettlingMeanDepth));

        // Both bounds are exclusive. With a target of 3700 and a resolution of 10, a mean of 3691
        // to 3709 counts as settled, and 3690 does not.
        if (m_TargetPosition - m_SettlingResolution < meanPosition && meanPosition < m_TargetPosition + m_SettlingResolution)
        {
          // position is settled!
          MTBThreadPool.StartThread(m_SettledThreadID, null);
        }
      }
    }

    #region IMTBIncubationChannel

    /// <summary>
    /// Set OnOff.
    /// </summary>
    /// <param name="onOff">OnOff.</param>
    /// <param name="mode">Synchronization mode.</param>
    /// <param name="timeout">Timeout.</param>
    /// <returns>[true/false].</returns>
    public bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
    {
      // A channel that is not writable is rejected before the lock is checked.
      if ((m_Accessibility & (MTBCtrlAccessibility.ReadWrite | MTBCtrlAccessibility.LocalControl)) == 0)
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

      // Locked?
      if (IsLocked)
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

      return SetOnOffCmd(onOff, mode, timeout);
    }

    /// <summary>
    /// Set OnOff.
    /// </summary>
    /// <param name="onOff">OnOff.</param>
    /// <param name="mode">Synchronization mode.</param>
    /// <returns>[true/false].</returns>
    public bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode)
    {
      // before cccessing hardware or historic values, check mode because of synchronisation
      if ((m_Accessibility & (MTBCtrlAccessibility.ReadWrite | MTBCtrlAccessibility.LocalControl)) == 0)
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

      // Locked?
      if (IsLocked)
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

      // -1 is passed as the timeout when the caller gives none.
      return SetOnOffCmd(onOff, mode, -1);
    }

    /// <summary>
    /// Set OnOff.
    /// </summary>
    /// <param name="clientID">Instance ID.</param>
    /// <param name="onOff">OnOff.</param>
    /// <param name="mode">Synchronization mode.</param>
    /// <param name="timeout">Timeout.</param>
    /// <returns>[true/false].</returns>
    public bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
    {
      // before cccessing hardware or historic values, check mode because of synchronisation
      if ((m_Accessibility & (MTBCtrlAccessibility.ReadWrite | MTBCtrlAccessibility.LocalControl)) == 0)
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

      // Locked?
      if (IsLockedForOtherClient(clientID))
        throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

      // Callers that hold the lock are let through; other clients are rejected while it is held.
      return SetOnOffCmd(onOff, mode, timeout);
    }

    /// <summary>
    /// Set OnOff.
    /// </summary>
    /// <param name="clientID">Instance ID.</param>
    /// <param name="onOff">OnOff.</param>
    /// <param name="mode">Synchronization mode.</param>
    /// <returns>[true/false].</returns>
    public bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode)
    {
      // before cccessing hardware or historic values, check mode because of synchronisation
      if ((m_Accessibility & (MTBCtrlAccessibility.ReadWrite | MTBCtrlAccessibility.LocalControl)) == 0)
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

      // Locked?
      if (IsLockedForOtherClient(clientID))
        throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

      return SetOnOffCmd(onOff, mode, -1);
    }


    /// <summary>
    /// Get OnOff.
    /// </summary>
    /// <returns>OnOff.</returns>
    public MTBOnOff GetOnOff()
    {
      if ((m_Accessibility & (MTBCtrlAccessibility.ReadWrite | MTBCtrlAccessibility.LocalControl)) == 0)
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

      // While monitoring runs, m_OnOff is kept current by the monitoring. Otherwise the hardware
      // is read, which can also raise the change event.
      if (!IsMonitoring)
        UpdateOnOff(ReadOnOff());

      return m_OnOff;
    }

    #endregion // IMTBIncubationChannel

    #endregion  // Methods
  }
}
