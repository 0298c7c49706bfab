/*
 * Objective changer built on the CAN-11 changer that adds an oil stop flag and event, keeps the
 * shared magnification parameters in step with the objective in the current slot, and waits for a
 * linked focus drive after each settle. InitFromXML reads HasOilStop, and FinishInitialization
 * looks up the "MTBFocus" component and subscribes to its busy changes, which Dispose removes
 * again. FocusBusyChanged, OnTargetPositionChanged and OnSettled share two flags. A focus movement
 * seen during a changer move therefore adds a 350 ms pause before waiting on the focus.
 */
using System;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>An objective changer : The CAN address is directly accessed from the hardware and is not configurable in the firmware's configfile.</summary>
  public class MTBCtrlCan11ObjectiveChanger : MTBCtrlCan11Changer, ZENLELIO.MTB.Api.IMTBObjectiveChanger, ZENLELIO.MTB.Api.IMTBEventSink
  {
    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    #region Members

    private bool m_HasOilStop = false;

    protected MTBCtrlCan11Focus m_Focus = null;
    protected bool m_OilStopActive;

    protected bool m_FocusMovementStarted = false;
    protected bool m_FocusMovementStartedResetAllowed = true;

    public MTBCtrlCan11ObjectiveChanger(MTBCtrlDevice device)
      : base(device)
    {
      m_OilStopActive = false;
      // Byte 6, bit 1 is what the inherited DoStatusByteMonitoring matches; when that bit becomes
      // set, it triggers a position read.
      m_PositionStatusByte = 6;
      m_PositionStatusBit = 1;
      m_MotorMoveStatusByte = 5;
    }

    /// <summary>
    /// Called from the Agent when the oil stop changed
    /// </summary>
    /// <param name="state"></param>
    public void OnOilStopChanged(bool state)
    {
      m_OilStopActive = state;
      if (null != MTBOilStopChangedEvent)
      {
        foreach (ZENLELIO.MTB.Api.MTBObjectiveChangerOilStopChangedHandler del in MTBOilStopChangedEvent.GetInvocationList())
        {
          try
          {
            // Each subscriber gets its own fire-and-forget call. If dispatch throws, that handler
            // is removed and the exception traced, and the loop goes on over the snapshot taken by
            // GetInvocationList.
            AsyncHelper.FireAndForget(m_UniqueName, del, state);
          }
          catch (Exception e)
          {
            MTBOilStopChangedEvent -= del;
            AsyncHelper.TraceEventException(e, MTBOilStopChangedEvent);
          }
        }
      }
    }

    protected void FocusBusyChanged(bool busy)
    {
      if (busy)
      {
        // Blocking the reset keeps OnTargetPositionChanged from clearing the started flag until
        // OnSettled has consumed it.
        m_FocusMovementStartedResetAllowed = false;
        m_FocusMovementStarted = true;
      }
    }

    #endregion
    #region virtuals

    public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
    {
      if (log.IsDebugEnabled) log.Debug("InitFromXML");

      base.InitFromXML(node, toCompare);

      try
      {
        System.Xml.XmlNode tmpNode = node["HasOilStop"];
        if (tmpNode != null)
        {
          string cnfgOilStop = tmpNode.InnerXml;
          m_HasOilStop = bool.Parse(cnfgOilStop);
        }
      }
      catch (Exception e)
      {
        throw new ZENLELIO.MTB.Api.MTBException(MTBResource.Instance.GetResString("errConfigFile"), ZENLELIO.MTB.Api.MTBExceptionCode.ErrConfigFile, e, "Can11ObjectiveChanger \"" + Name + "\"");
      }


      // The oil stop setting is only compared when a reference instance exists and no earlier
      // difference was found; the cast requires toCompare to be this type.
      if ((null != toCompare) && !ConfigurationHasChanged)
      {

        MTBCtrlCan11ObjectiveChanger tmpComparer = (MTBCtrlCan11ObjectiveChanger)toCompare;
        if (m_HasOilStop != tmpComparer.m_HasOilStop)
        {
          ConfigurationHasChanged = true;
        }
      }
    }

    public override bool FinishInitialization()
    {
      if (!base.FinishInitialization())
      {
        return false;
      }
      // If the component is of another type, the cast throws; null leaves the changer without
      // focus coordination.
      m_Focus = (MTBCtrlCan11Focus)m_Device.GetRootCtrl().GetComponentFullConfig("MTBFocus");
      if (null != m_Focus)
      {
        m_Focus.MTBBusyChangedEvent += new ZENLELIO.MTB.Api.MTBBaseBusyChangedHandler(FocusBusyChanged);
      }

      return true;
    }

    public override void OnPositionChanged(int nPosition)
    {
      // Returning early on an unchanged position keeps the total magnification from being rescaled
      // twice for the same objective.
      if (nPosition == m_Position)
      {
        return;
      }
      base.OnPositionChanged(nPosition);

      if (nPosition >= 0)
      {
        // As we changed the Magnifications by hand we have to calc the new total magnification
        double curObjMag = 1;
        double newObjMag = 1;
        double newObjAperture = -1;
        lock (MagnificationParametersSynchronizer)
        {
          curObjMag = m_MagnificationParameters.ObjectiveMagnification;
          // Element positions are 1-based; position 0 or a slot without an objective gives factor
          // 1 and aperture -1.
          if ((nPosition > 0) && (m_Elements[nPosition - 1] is MTBCtrlObjective))
          {
            newObjMag = ((MTBCtrlObjective)m_Elements[nPosition - 1]).Magnification;
            newObjAperture = ((MTBCtrlObjective)m_Elements[nPosition - 1]).Aperture;
          }
          // The old objective factor is swapped for the new one, e.g. total 200 with a 20x
          // objective, moving to a 40x slot: 200 / 20 * 40 = 400.
          double totalMag = m_MagnificationParameters.TotalMagnification / curObjMag * newObjMag;
          m_MagnificationParameters.TotalMagnification = totalMag;
          m_MagnificationParameters.ObjectiveNumericalAperture = newObjAperture;
          m_MagnificationParameters.ObjectiveMagnification = newObjMag;
          m_MagnificationParameters.TotalAperture = newObjAperture;
          base.UpdateTotalMagnification(m_MagnificationParameters);
        }
      }
    }


    public override void UpdateTotalMagnification(MagnificationParameters magnParams)
    {
      double objMag = 1;
      double objApperture = -1;
      lock (MagnificationParametersSynchronizer)
      {
        if ((m_Position > 0) && (m_Elements[m_Position - 1] is MTBCtrlObjective))
        {
          objMag = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Magnification;
          objApperture = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Aperture;
        }
        // Unlike OnPositionChanged, this multiplies the incoming parameters by the current
        // objective, e.g. 10 with a 40x objective becomes 100 × … no: 10 × 40 = 400, before
        // passing them up.
        magnParams.TotalMagnification *= objMag;
        magnParams.ObjectiveNumericalAperture = objApperture;
        magnParams.ObjectiveMagnification = objMag;
        magnParams.TotalAperture = objApperture;
        base.UpdateTotalMagnification(magnParams);
      }
    }


    protected override void OnSettled(int position)
    {
      base.OnSettled(position);
      // if we have a connected focus wait until it's ready
      if (null != m_Focus)
      {
        if (m_FocusMovementStarted)
        {
          m_FocusMovementStartedResetAllowed = true;
          // The pause and the WaitReady of up to 30000 ms block the calling thread, which in the
          // base class is the one running DoPositionChangedMonitoring.
          System.Threading.Thread.Sleep(350);
        }
        m_Focus.WaitReady(30000);
      }
    }

    public override void OnTargetPositionChanged(short targetPosition)
    {
      base.OnTargetPositionChanged(targetPosition);
      // The flag is cleared at each new target unless a focus movement is still waiting to be
      // consumed by OnSettled.
      if (m_FocusMovementStartedResetAllowed)
      {
        m_FocusMovementStarted = false;
      }
    }

    public bool HasOilStop
    {
      get { return m_HasOilStop; }
    }

    public bool OilStopActive
    {
      get { return m_OilStopActive; }
    }

    #endregion

    #region MTBEvents

    public event ZENLELIO.MTB.Api.MTBObjectiveChangerOilStopChangedHandler MTBOilStopChangedEvent;
    #region IMTBObjectiveChanger Member


    protected override void Dispose(bool disposing)
    {
      try
      {
        if (log.IsDebugEnabled) log.Debug("Dispose");

        if (null != m_Focus)
        {
          m_Focus.MTBBusyChangedEvent -= new ZENLELIO.MTB.Api.MTBBaseBusyChangedHandler(FocusBusyChanged);
        }
      }
      catch { }
      finally
      {
        base.Dispose(disposing);
      }
    }
    #endregion
    #endregion

    #region IMTBEventSink Member

    public string ClientID
    {
      get
      {
        // The client ID is fixed; the setter ignores any assigned value.
        return "MTBServer";
      }
      set
      {
      }
    }

    public void Advise(object toAdvise)
    {
      // nothing to do
    }

    public void Unadvise(object toUnadvise)
    {
      // nothing to do
    }

    #endregion
  }
}
