/*
 * Changes objectives and wraps each move in focus handling. Before the move the focus position is
 * saved and the focus is sent to that value minus 2000000. After the move the focus is returned,
 * and when enabled on the microscope manager, parfocal and parcentral offsets from the manager's
 * table are applied to focus and stage X/Y. Moves run on a dedicated pooled thread unless
 * Synchronous is requested. The shared magnification parameters follow the selected objective: the
 * previous objective magnification is divided out and the new one multiplied in, under
 * MagnificationParametersSynchronizer. An oil-stop flag is read from XML, and oil-stop changes are
 * passed to subscribers without waiting for them.
 */
using System;
using ZENLELIO.MTB.Api;
using System.Reflection;
using System.Collections.Generic;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlObjectiveChangerVitro : MTBCtrlCan29StandAloneChanger, IMTBObjectiveChanger
  {
    private bool m_HasOilStop;
    /// <summary>
    /// Compared against in OnOilStopChanged and written only through the OilStopActive setter.
    /// </summary>
    protected bool m_OilStopActive;
    protected Dictionary<int, MTBCan29Descriptor> m_DescriptorEntries;
    private MTBCtrlMicroscopeManagerVitro m_MicroscopeManager;
    private MTBCtrlFocusVitro m_Focus;
    private MTBCtrlStageAxisVitro m_XAxis;
    private MTBCtrlStageAxisVitro m_YAxis;
    private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Position before the current move. It selects the offsets being dismissed in
    /// OnSetPositionCompleted.
    /// </summary>
    private int m_LastPosition;
    /// <summary>
    /// Id of the pooled thread that runs SetPositionCmdAsync for non-synchronous moves.
    /// </summary>
    private int m_SetPositionThreadID;

    /// <summary>
    /// Focus position read just before the objective move. Focus is restored to it, or it serves as
    /// the parfocal base, after the move.
    /// </summary>
    private int m_FocusPosToRestore;


    public MTBCtrlObjectiveChangerVitro(MTBCtrlDevice device)
      : base(device)
    {
      // On Vitro we do not need multiple client monitoring because the device does not know, which position is selected
      // the device only knows the setpostion. If there are more than 6 objectives, we have to change the complete nosepiece
      m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.NotUsed;

      m_HasOilStop = false;
      m_OilStopActive = false;
      m_DescriptorEntries = new Dictionary<int, MTBCan29Descriptor>();
      // The worker is registered once here; each asynchronous move then starts it with its own
      // argument array.
      m_SetPositionThreadID = MTBThreadPool.RequestThread(SetPositionCmdAsync);
    }

    /// <summary>
    /// Returns early when the state equals the current flag. Each subscriber is dispatched
    /// separately through FireAndForget, and one whose dispatch throws is removed from the event.
    /// </summary>
    public void OnOilStopChanged(bool state)
    {
      if (state == this.m_OilStopActive)
        return;
	  if (this.MTBOilStopChangedEvent != null)
	  { 
        foreach (MTBObjectiveChangerOilStopChangedHandler MTBOilStopChanged in this.MTBOilStopChangedEvent.GetInvocationList())
        {
          try
          {
            AsyncHelper.FireAndForget(this.m_UniqueName, MTBOilStopChanged, state);
          }
          catch (Exception ex)
          {
            MTBOilStopChangedEvent -= MTBOilStopChanged;
            AsyncHelper.TraceEventException(ex, MTBOilStopChangedEvent);
          }
        }
	  }
    }

    private void SetPositionCmdAsync(object param)
    {
      // The argument layout is {position, mode, timeout}, matching the array built in
      // SetPositionCmd.
      int position = (int)(((object[])param)[0]);
      MTBCmdSetModes mode = (MTBCmdSetModes)(((object[])param)[1]);
      int timeout = (int)(((object[])param)[2]);

      // Calls the base implementation directly, so the move is not dispatched to a thread again.
      base.SetPositionCmd(position, mode, timeout);
    }

    public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
    {
      if (log.IsDebugEnabled)
        log.Debug("InitFromXML");

      base.InitFromXML(node, toCompare);

      try
      {
        // Init from XML
        System.Xml.XmlNode nodeOilStop = node["HasOilStop"];
        // The HasOilStop element is optional; without it the flag stays false. A value bool.Parse
        // rejects is rethrown as an MTBException for a configuration error.
        if (nodeOilStop != null)
        {
          string valueOilStop = nodeOilStop.InnerXml;
          m_HasOilStop = bool.Parse(valueOilStop);
        }
      }
      catch (Exception x)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), unchecked((MTBExceptionCode)0x80040003), x, "ObjectiveChangerVitro \"" + this.Name + "\"");
      }

      if (toCompare != null)
      {
        // Init from CompareObject
        if (!ConfigurationHasChanged)
        {
          // Checked only when no other setting has already marked the configuration as changed; a
          // differing HasOilStop flag does so.
          MTBCtrlObjectiveChangerVitro otherObj = (MTBCtrlObjectiveChangerVitro)toCompare;
          if (m_HasOilStop != otherObj.m_HasOilStop)
          {
            ConfigurationHasChanged = true;
          }
        }
      }
    }

    public override void Init()
    {
      base.Init();

      m_MicroscopeManager = (MTBCtrlMicroscopeManagerVitro)this.Device.Root.GetComponentFullConfig("MTBMicroscopeManager");

      m_Focus = (MTBCtrlFocusVitro)this.Device.Root.GetComponentFullConfig("MTBFocus");

      // The stage is optional. Without it the X and Y axes stay null, yet parcentral correction
      // dereferences them.
      if (this.Device.Root.GetComponentFullConfig("MTBStage") != null)
      {
        m_XAxis = (MTBCtrlStageAxisVitro)((MTBCtrlStageVitro)this.Device.Root.GetComponentFullConfig("MTBStage")).XAxis;
        m_YAxis = (MTBCtrlStageAxisVitro)((MTBCtrlStageVitro)this.Device.Root.GetComponentFullConfig("MTBStage")).YAxis;
      }
    }

    protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
    {
      object[] param = { position, mode, timeout };

      // With the Synchronous flag the move runs on the calling thread. Otherwise it is handed to
      // the pooled thread and true is returned at once, without the outcome.
      if ((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
        SetPositionCmdAsync(param);
      else
        MTBThreadPool.StartThread(m_SetPositionThreadID, param);

      return true;
    }

    public override void OnElementChanged(MTBCtrlChangerElement elem, bool enableEvents)
    {
      if (elem != null)
      {
        // elem.Position is 0-based. The magnification is updated only when the changed element is
        // the one now selected.
        int position = elem.Position + 1;
        if (position > 0 && position == m_Position)
        {
          double m_ObjMagn = 1.0;
          double m_TotalMagn = 1.0;
          double m_TotalAperture = -1.0;

          lock (MagnificationParametersSynchronizer)
          {
            m_ObjMagn = m_MagnificationParameters.ObjectiveMagnification;

            if (elem is MTBCtrlObjective)
            {
              m_TotalMagn = ((MTBCtrlObjective)elem).Magnification;
              m_TotalAperture = ((MTBCtrlObjective)elem).Aperture;
            }

            // Example: total 100 with objective 10, changed to 20, gives 100 / 10 * 20 = 200. An
            // element that is not an objective counts as magnification 1 and aperture -1.
            double val = (m_MagnificationParameters.TotalMagnification / m_ObjMagn) * m_TotalMagn;
            m_MagnificationParameters.TotalMagnification = val;
            m_MagnificationParameters.ObjectiveNumericalAperture = m_TotalAperture;
            m_MagnificationParameters.ObjectiveMagnification = m_TotalMagn;
            m_MagnificationParameters.TotalAperture = m_TotalAperture;
            base.UpdateTotalMagnification(m_MagnificationParameters);
          }

        }
      }

      base.OnElementChanged(elem, enableEvents);
    }

    #region Pin on Vitro

    /// <summary>
    /// The previous position is recorded before the base call. Then the code waits up to 2000 ms
    /// for the focus, saves its position, and moves it synchronously to that value minus 2000000,
    /// all within the target-position notification.
    /// </summary>
    public override void OnTargetPositionChanged(short targetPosition)
    {
      m_LastPosition = m_Position;
      base.OnTargetPositionChanged(targetPosition);

      // Focus save last pos
      m_Focus.WaitReady(2000);
      m_FocusPosToRestore = m_Focus.Position;
      m_Focus.SetPositionCmd(m_FocusPosToRestore - 2000000, MTBCmdSetModes.Synchronous, -1);
    }

    protected override void OnSetPositionCompleted(bool success)
    {
      int FocusNewPos;

      // With parfocal correction on, the saved focus position is the base for the correction and
      // the focus is not returned first. Otherwise the focus is sent straight back to the saved
      // position.
      if (m_MicroscopeManager.HasParfocalCorrection && m_MicroscopeManager.ParfocalCorrection == MTBOnOff.On)
      {
        // Parfocal correction is performed first
        FocusNewPos = m_FocusPosToRestore;
      }
      else
      {
        FocusNewPos = m_Focus.Position;
        m_Focus.SetPositionCmd(m_FocusPosToRestore, MTBCmdSetModes.Synchronous, -1);
      }

      bool evaluateFocus = false;
      bool evaluateXYAxes = false;
      // The table is keyed by single-position keys; index 0 is focus, 1 is X and 2 is Y. A
      // position with no entry makes the dictionary lookup throw KeyNotFoundException.
      Dictionary<MTBParfocalParcentralValues.ValuesKey, int[]> Values = ((MTBParfocalParcentralValues)m_MicroscopeManager.ParfocalParcentralValues).Values;
      MTBParfocalParcentralValues.ValuesKey acqKey = new MTBParfocalParcentralValues.ValuesKey(new int[] { m_Position });
      MTBParfocalParcentralValues.ValuesKey dismissKey = new MTBParfocalParcentralValues.ValuesKey(new int[] { m_LastPosition });

      // Apply Parfocal/Parcentral
      if (m_MicroscopeManager.HasParfocalCorrection && m_MicroscopeManager.ParfocalCorrection == MTBOnOff.On)
      {
        // Offsets are applied in user units and then converted back to a device value. Example:
        // user position 1000, new objective offset 300, old offset 100 gives 1200.
        int posUsingOffset = m_Focus.UseOffset(FocusNewPos, MTBCtrlContinual.UseOffsetReturn.UserValue);
        posUsingOffset += Values[acqKey][0] - Values[dismissKey][0];

        int rawPosition = m_Focus.UseOffset(posUsingOffset, MTBCtrlContinual.UseOffsetReturn.DeviceValue);

        if (m_Focus.SetPositionCmd(rawPosition, MTBCmdSetModes.Async, -1))
          evaluateFocus = true;
      }

      // The X and Y corrections start from each axis's current position, using the same add-new,
      // subtract-old rule as the focus.
      if (m_MicroscopeManager.HasParcentralCorrection && m_MicroscopeManager.ParcentralCorrectionOnOff == MTBOnOff.On)
      {
        // X Axis
        int posUsingOffset = m_XAxis.UseOffset(m_XAxis.Position, MTBCtrlContinual.UseOffsetReturn.UserValue);
        posUsingOffset += Values[acqKey][1] - Values[dismissKey][1];
        int rawPosition = m_XAxis.UseOffset(posUsingOffset, MTBCtrlContinual.UseOffsetReturn.DeviceValue);
        if (m_XAxis.SetPositionCmd(rawPosition, MTBCmdSetModes.Async, -1))
          evaluateXYAxes = true;

        // Y Axis
        posUsingOffset = m_YAxis.UseOffset(m_YAxis.Position, MTBCtrlContinual.UseOffsetReturn.UserValue);
        posUsingOffset += Values[acqKey][2] - Values[dismissKey][2];
        rawPosition = m_YAxis.UseOffset(posUsingOffset, MTBCtrlContinual.UseOffsetReturn.DeviceValue);
        if (m_YAxis.SetPositionCmd(rawPosition, MTBCmdSetModes.Async, -1))
          evaluateXYAxes = true;
      }

      // ...and wait until parfocal/parcentral correction is finnished.
      if (evaluateFocus)
      {
        // Each settle wait is bounded at 5000 ms and its result is ignored.
        m_Focus.SettledEvent.WaitOne(5000);
      }
      if (evaluateXYAxes)
      {
        m_XAxis.SettledEvent.WaitOne(5000);
        m_YAxis.SettledEvent.WaitOne(5000);
      }

      //for frameaverage - evaluate after settle
      if (m_MicroscopeManager.HasParfocalCorrection && m_MicroscopeManager.ParfocalCorrection == MTBOnOff.On &&
        m_MicroscopeManager.HasParfocalCorrectionSilentMode && m_MicroscopeManager.ParfocalCorrectionSilentModeOnOff == MTBOnOff.On)
      {
        // speichere den Offset für den neuen Dekataufbau
        m_Focus.SetNewCorrectionOffset(Values[acqKey][0], Values[dismissKey][0]);
      }

      // In silent mode the two table offsets are also passed to each axis through
      // SetNewCorrectionOffset, after the moves have settled or timed out.
      if (m_MicroscopeManager.HasParcentralCorrection && m_MicroscopeManager.ParcentralCorrectionOnOff == MTBOnOff.On &&
        m_MicroscopeManager.HasParcentralCorrectionSilentMode && m_MicroscopeManager.ParcentralCorrectionSilentModeOnOff == MTBOnOff.On)
      {
        m_XAxis.SetNewCorrectionOffset(Values[acqKey][1], Values[dismissKey][1]);
        m_YAxis.SetNewCorrectionOffset(Values[acqKey][2], Values[dismissKey][2]);
      }

      // Base completion runs last, after the focus restore and any corrections.
      base.OnSetPositionCompleted(success);
    }

    #endregion



    /// <summary>
    /// A repeat of the current position is ignored. Position 0 resets to magnification 1 and
    /// aperture -1, and a negative position leaves the magnification untouched.
    /// </summary>
    public override void OnPositionChanged(int nPosition)
    {
      if (nPosition == m_Position)
        return;

      base.OnPositionChanged(nPosition);

      if (nPosition >= 0)
      {
        double m_ObjMagn = 1.0;
        double m_TotalMagn = 1.0;
        double m_TotalAperture = -1.0;

        lock (MagnificationParametersSynchronizer)
        {
          m_ObjMagn = m_MagnificationParameters.ObjectiveMagnification;
          if (nPosition > 0 && m_Elements[nPosition - 1] is MTBCtrlObjective)
          {
            m_TotalMagn = ((MTBCtrlObjective)m_Elements[nPosition - 1]).Magnification;
            m_TotalAperture = ((MTBCtrlObjective)m_Elements[nPosition - 1]).Aperture;
          }

          double val = (m_MagnificationParameters.TotalMagnification / m_ObjMagn) * m_TotalMagn;
          m_MagnificationParameters.TotalMagnification = val;
          m_MagnificationParameters.ObjectiveNumericalAperture = m_TotalAperture;
          m_MagnificationParameters.ObjectiveMagnification = m_TotalMagn;
          m_MagnificationParameters.TotalAperture = m_TotalAperture;
          base.UpdateTotalMagnification(m_MagnificationParameters);
        }
      }
    }

    /// <summary>
    /// Applies the current objective factor once to the total the caller passes in, without
    /// dividing out a previous objective.
    /// </summary>
    public override void UpdateTotalMagnification(MagnificationParameters magnParams)
    {
      double m_TotalMagn = 1.0;
      double m_TotalAperture = -1.0;

      lock (MagnificationParametersSynchronizer)
      {
        if (m_Position > 0 && m_Elements[m_Position - 1] is MTBCtrlObjective)
        {
          m_TotalMagn = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Magnification;
          m_TotalAperture = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Aperture;
        }

        magnParams.TotalMagnification *= m_TotalMagn;
        magnParams.ObjectiveNumericalAperture = m_TotalAperture;
        magnParams.ObjectiveMagnification = m_TotalMagn;
        magnParams.TotalAperture = m_TotalAperture;
        base.UpdateTotalMagnification(magnParams);
      }
    }

    public bool HasOilStop
    {
      get { return this.m_HasOilStop; }
    }

    public bool OilStopActive
    {
      get { return this.m_OilStopActive; }
      set { this.m_OilStopActive = value; }
    }

    #region IMTBObjectiveChanger Members

    #region IMTBObjectiveChanger Members

    /// <summary>
    /// Hides an inherited event of the same name; OnOilStopChanged raises this one.
    /// </summary>
    public new event MTBObjectiveChangerOilStopChangedHandler MTBOilStopChangedEvent;

    #endregion

    #endregion
  }
}
