/*
 * Manages the microscope settings for this device variant in software rather than on the hardware:
 * two fixed, labeled keys and the on/off and silent-mode flags for parfocal and parcentral
 * correction. Pressing key 0, the focus mode switch, marks the component busy and resets the
 * settled event, then raises the key events. OnKeyActionCompleted later clears the busy state and
 * sets the settled event again. The correction flags are held in fields: InitFromXML loads them,
 * the Set...Cmd methods change them, and WriteSettings saves them during Dispose. The
 * per-objective correction values live in the MTBParfocalParcentralValuesVitro instance that
 * CreateParfocalParcentralValues creates.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Text;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlMicroscopeManagerVitro : MTBCtrlCan29MicroscopeManager
  {
    public event MTBKeyFunctionsExecuteHandler MTBKeyActionEvent;
    /// <summary>
    /// This instance variables is used to log all Exceptions and infos
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #region Construction and destruction

    public MTBCtrlMicroscopeManagerVitro(MTBCtrlDevice device)
      : base(device)
    {
      // LabelIt keys and focus move
      m_AvailableCmdSetModes["EXECUTEVIRTUALKEY"] = MTBCmdSetModes.ExecVirtualKey;
      // Only two keys exist, and the labels added below map to indices 0 and 1. ReadKeyLabel and
      // ExecuteVirtualKeyCmd check every key index against this count.
      m_KeyCount = 2;
      m_HasLabeling = true;
      m_HasVirtualKeyExecution = true;
      m_KeyLabels = new System.Collections.ArrayList(m_KeyCount);
      m_KeyLabels.Add("FocusModeSwitch");
      m_KeyLabels.Add("MeasurementMode");

      // Parfocal/Parcentral
      m_HasParfocalCorrection = true;
      // Init clears both parcentral flags again when no "MTBStage" component is configured, so the
      // parcentral capabilities set here are only provisional.
      m_HasParfocalCorrectionSilentMode = true;
      m_HasParcentralCorrection = true;
      m_HasParcentralCorrectionSilentMode = true;
    }

    /// <summary>
    /// Only key index 0, the "FocusModeSwitch" key, takes part in busy handling, which matches the
    /// busy state set in ExecuteVirtualKeyCmd. When the CAN process ID was requested for a client,
    /// the busy state and the settled event are left untouched.
    /// </summary>
    internal void OnKeyActionCompleted(int keyIndex)
    {
      if (keyIndex != 0) { return; }

      // Reset was initiated by a client?
      if (((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestedForClient(m_ID))
        return;

      // Releases the busy state set in ExecuteVirtualKeyCmd and sets the settled event that it
      // reset, which frees anyone waiting for the key action to settle.
      m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
      m_SettledEvent.Set();
    }

    /// <summary>
    /// Each values entry holds z at index 0, x at 1 and y at 2. Booleans format as "True" or
    /// "False", which bool.Parse in InitFromXML reads back. For example, objective position 3 with
    /// values {120, -5, 8} yields &lt;Objective3 z='120'/&gt; and &lt;Objective3 x='-5' y='8'/&gt;.
    /// </summary>
    protected virtual bool WriteSettings()
    {
      StringBuilder wSettings = new StringBuilder("");

      // parfocal correction
      wSettings.AppendFormat("<ParfocalCorrection On='{0}' Silent='{1}'>",
                             m_ParfocalCorrectionOnOff == MTBOnOff.On,
                             m_ParfocalCorrectionSilentModeOnOff == MTBOnOff.On);
      foreach (var kvp in m_ParfocalParcentralValues.Values)
      {
        wSettings.AppendFormat("<Objective{0} z='{1}'/>",
                               kvp.Key.ComponentPositions[0],
                               kvp.Value[0]);
      }
      wSettings.Append("</ParfocalCorrection>");

      // parcentral correction
      wSettings.AppendFormat("<ParcentralCorrection On='{0}' Silent='{1}'>",
                             m_ParcentralCorrectionOnOff == MTBOnOff.On,
                             m_ParcentralCorrectionSilentModeOnOff == MTBOnOff.On);
      foreach (var kvp in m_ParfocalParcentralValues.Values)
      {
        wSettings.AppendFormat("<Objective{0} x='{1}' y='{2}'/>",
                               kvp.Key.ComponentPositions[0],
                               kvp.Value[1],
                               kvp.Value[2]);
      }
      wSettings.Append("</ParcentralCorrection>");

      // The fragment is stored under m_UniqueName in the root configuration, and the method
      // returns true when WriteSetting returns a non-null result.
      return MTBUserSettings.WriteSetting(m_Device.Root.Configuration, m_UniqueName, wSettings.ToString()) != null;
    }

    #endregion

    #region Initialization and Termination

    /// <summary>
    /// The instance is created lazily, and repeated calls keep the existing one.
    /// </summary>
    protected override bool CreateParfocalParcentralValues()
    {
      if (m_ParfocalParcentralValues == null)
      {
        m_ParfocalParcentralValues = new MTBParfocalParcentralValuesVitro(this);
      }
      return true;
    }

    protected override bool CreateStatistics()
    {
      // Devices whose application version is below 1.124 get no statistics object, and the method
      // returns false.
      if (m_Device.ApplicationVersion < 1.124f)
        return false;

      m_Statistics = new MTBStatisticsVitro(this);
      return true;
    }

    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      // A null node returns before base.InitFromXML runs, so every setting keeps its current
      // value.
      if (node == null) return;

      if (log != null)
      {
        if (log.IsDebugEnabled) { log.Debug("InitFromXML"); }
      }

      base.InitFromXML(node, toCompare);

      // A missing correction element keeps the current flags, but a missing On or Silent
      // attribute, or text that is not a boolean, throws and is rethrown as a configuration-file
      // MTBException.
      try
      {
        // parfocal correction
        var corrNode = node["ParfocalCorrection"];
        if (corrNode != null)
        {
          m_ParfocalCorrectionOnOff = bool.Parse(corrNode.Attributes["On"].InnerXml) ?
                                      MTBOnOff.On : MTBOnOff.Off;
          m_ParfocalCorrectionSilentModeOnOff = bool.Parse(corrNode.Attributes["Silent"].InnerXml) ?
                                                MTBOnOff.On : MTBOnOff.Off;
        }

        // parcentral correction
        corrNode = node["ParcentralCorrection"];
        if (corrNode != null)
        {
          m_ParcentralCorrectionOnOff = bool.Parse(corrNode.Attributes["On"].InnerXml) ?
                                        MTBOnOff.On : MTBOnOff.Off;
          m_ParcentralCorrectionSilentModeOnOff = bool.Parse(corrNode.Attributes["Silent"].InnerXml) ?
                                                  MTBOnOff.On : MTBOnOff.Off;
        }
      }
      catch (Exception ex)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), unchecked((MTBExceptionCode)0x80041003), ex, "Component \"" + Name + "\"");
      }
    }

    public override void Init()
    {
      base.Init();
      // correct the capabilities for the Vitro with SBP
      if (Device.Root.GetComponentFullConfig("MTBStage") == null)
      {
        m_HasParcentralCorrection = false;
        m_HasParcentralCorrectionSilentMode = false;
      }
    }

    #endregion

    #region Destruction
    /// <summary>
    /// Dispose internal resources.
    /// </summary>
    /// <param name="disposing">
    /// True: Dispose is called from user code. 
    /// False: Dispose is called by CLR GC.
    /// </param> 
    protected override void Dispose(bool disposing)
    {
      // Errors from WriteSettings are swallowed so that base.Dispose always runs.
      try
      {
        if (log != null)
        {
          if (log.IsDebugEnabled) { log.Debug("Dispose"); }
        }

        WriteSettings();
      }
      catch
      {
        // ignored
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
    #endregion

    #region Labeling

    /// <summary>
    /// The key labels are fixed, so a request to change one is ignored.
    /// </summary>
    public override void SetKeyLabelCmd(int keyIndex, string label)
    {
    }

    protected override string ReadKeyLabel(int keyIndex)
    {
      // An index outside 0..m_KeyCount-1 gives an empty label instead of an exception.
      if (keyIndex < 0 || keyIndex >= m_KeyCount) { return string.Empty; }

      return (string)m_KeyLabels[keyIndex];
    }


    public override bool ExecuteVirtualKeyCmd(int keyIndex, MTBCmdSetModes mode, int timeout)
    {
      if (keyIndex < 0 || keyIndex >= m_KeyCount) return false;

      // The key is selected by its label, not by its index. With the labels set in the
      // constructor, index 0 selects the focus mode switch and index 1 selects the measurement
      // mode.
      int VKIndex = (m_KeyLabels[keyIndex].ToString() == "FocusModeSwitch") ? 0 : 1;
      if (VKIndex == 0)
      {
        // A focus mode switch is rejected while the component is busy, until OnKeyActionCompleted
        // clears the busy state.
        if (IsBusyState == BusyState.Busy) { return false; }
        m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

        m_SettledEvent.Reset();
        m_SettledPosition = int.MinValue;
    		    
		OnMTBKeyFunctionsExecuteEvent(keyIndex);
        // Key 0 raises both OnMTBKeyFunctionsExecuteEvent and MTBKeyActionEvent(0), while the
        // other key raises only the first. Both paths return true without waiting for the action
        // to finish.
        if (this.MTBKeyActionEvent != null)
        {
          MTBKeyActionEvent(0);
        }
      }
      else
      {
        OnMTBKeyFunctionsExecuteEvent(keyIndex);
      }
      return true;
    }

    #endregion

    #region Parfocal and Parcentral Correction

    /// <summary>
    /// No hardware command is sent. The change event is raised first and the field is updated
    /// afterwards, and the Read methods below return these fields.
    /// </summary>
    protected override void SetParfocalCorrectionOnOffCmd(MTBOnOff onOff)
    {
      OnMTBParfocalCorrectionChangedEvent(onOff);
      m_ParfocalCorrectionOnOff = onOff;
    }

    protected override MTBOnOff ReadParfocalCorrectionOnOff()
    {
      return m_ParfocalCorrectionOnOff;
    }

    protected override void SetParfocalCorrectionSilentModeOnOffCmd(MTBOnOff onOff)
    {
      OnMTBParfocalCorrectionSilentModeOnOffChangedEvent(onOff);
      m_ParfocalCorrectionSilentModeOnOff = onOff;
    }

    protected override MTBOnOff ReadParfocalCorrectionSilentModeOnOff()
    {
      return m_ParfocalCorrectionSilentModeOnOff;
    }

    protected override void SetParcentralCorrectionOnOffCmd(MTBOnOff onOff)
    {
      OnMTBParcentralCorrectionOnOffChangedEvent(onOff);
      m_ParcentralCorrectionOnOff = onOff;
    }

    protected override MTBOnOff ReadParcentralCorrectionOnOff()
    {
      return m_ParcentralCorrectionOnOff;
    }

    protected override void SetParcentralCorrectionSilentModeOnOffCmd(MTBOnOff onOff)
    {
      OnMTBParcentralCorrectionSilentModeOnOffChangedEvent(onOff);
      m_ParcentralCorrectionSilentModeOnOff = onOff;
    }

    protected override MTBOnOff ReadParcentralCorrectionSilentModeOnOff()
    {
      return m_ParcentralCorrectionSilentModeOnOff;
    }
    #endregion

    #region Control Connection
    /// <summary>
    /// Returns false only when the base class refuses; otherwise nothing is added to the base
    /// behavior.
    /// </summary>
    public override bool StartMonitoring(String clientID)
    {
      if (!base.StartMonitoring(clientID)) { return false; }

      return true;
    }

    public override bool StopMonitoring(String clientID)
    {
      if (!base.StopMonitoring(clientID)) { return false; }

      return true;
    }
    #endregion
  }
}
