/*
 * Drives a laser module whose lines are switched and dimmed through the channels of one AOTF, with
 * lasers, shutters and on/off switches reached as device components and a CAN29 node reached
 * through the owning device. A request first goes through ValidateAndMergeSetting, which folds a
 * partial request into a clone of the start setting. ExecuteSetting then closes shutters, switches
 * lasers, drives the AOTF, reopens shutters and finally pushes line values. InitFromHardware waits
 * for the node's boot state and links AOTF channels, laser lines, lasers and switches by index,
 * and the line setters and linearisation transfers depend on those links. FinishInitialization
 * runs its body once: it reads each line's linearisation table over CAN, hooks any hardware task
 * device for the task and error methods, and switches on each laser that has a switch.
 */
using System;
using System.Threading;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using ZENLELIO.MTB.Api;
using BelbeNia;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// The task, property, status and error methods near the end forward to m_HardwareTaskDevice and
  /// return neutral defaults while it is null.
  /// </summary>
  public class MTBRTCtrlLasermodul800 : MTBRTCtrlLaserModuleLSM,
    IMTBRTCanCalibrationTask,
    IMTBRTLaserModuleLM800
  {
    #region   member variables
    /// <summary>
    /// Set by FinishInitialization to the last MTBRTCtrlDeviceCan29HardwareTask found in the root's
    /// full configuration; it stays null if there is none, and every task method then returns its
    /// default.
    /// </summary>
    MTBRTCtrlDeviceCan29HardwareTask m_HardwareTaskDevice;
    private static readonly ILog log =
      LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Created once in the constructor and never replaced; InitFromHardware hands it to each
    /// MTBRTCtrlLaserLM800OnOffSwitch and GetLockObject returns the same instance, so callers and
    /// switches can synchronise on one monitor.
    /// </summary>
    readonly object m_LockObject;

    /// <summary>
    /// Together with the next field this makes FinishInitialization run its body once; after the
    /// first call, later calls only return the stored result, even when that result was false.
    /// </summary>
    private bool m_IsFinishInitializationCalled;
    private bool m_LastFinishInitializationResult;
    #endregion member variables


    #region   constructor
    #region methods - constructor
    /// <summary>
    /// 
    /// </summary>
    /// <param name="device"></param>
    public MTBRTCtrlLasermodul800(MTBCtrlDevice device)
      : base(device)
    {
      m_IsCan29 = false;
      // Registers the EXECUTE command-set mode, which StartInteractiveSequenceCmd uses when it
      // queues settings.
      m_AvailableCmdSetModes["EXECUTE"] =
        MTBCmdSetModes.Execute;
      m_UseMonitoringThreads = false;

      m_IsFinishInitializationCalled = false;
      m_LastFinishInitializationResult = false;

      m_LockObject = new object();
    }
    #endregion methods - constructor
    #endregion constructor


    #region   methods

    #region    public methods
    public object GetLockObject()
    {
      return m_LockObject;
    }
    #endregion    public methods


    #region   protected methods
    #region    methods  - execute laser command

    /// <summary>
    /// 
    /// </summary>
    /// <param name="startSetting"></param>
    /// <param name="laserModuleSetting"></param>
    /// <param name="mergedSetting"></param>
    /// <returns></returns>
    protected override bool ValidateAndMergeSetting(MTBRTLaserModuleSetting startSetting,
      object laserModuleSetting, out MTBRTLaserModuleSetting mergedSetting)
    {
      // The result starts as a clone of startSetting, so lines and lasers the request does not
      // mention keep their start values; every path returns true.
      mergedSetting = (MTBRTLaserModuleSetting)startSetting.Clone();

      if (laserModuleSetting is IMTBRTLaserModuleSetting)
      {
        IMTBRTLaserModuleSetting tmpMergedSetting = 
          laserModuleSetting as IMTBRTLaserModuleSetting;

        // Only lines present in startSetting are visited, so line ids that exist only in the
        // request are ignored; intensity and OnOff are each applied only when the request defines
        // them for that line.
        for (int lineNr = 0; lineNr < startSetting.LineSettings.Count; lineNr++)
        {
          string laserLineId = startSetting.LineSettings.ElementAt(lineNr).Key;
          MTBOnOff onOffLine;
          double intensityMergedSetting;
          if (tmpMergedSetting.GetLineIntensity(laserLineId, out intensityMergedSetting))
          {
            mergedSetting.LineSettings[laserLineId].Intensity = intensityMergedSetting;
          }
          if (tmpMergedSetting.GetLineOnOff(laserLineId, out onOffLine))
          {
            mergedSetting.LineSettings[laserLineId].OnOff = onOffLine;

            // Switching a line on also switches on the laser that feeds it. The line's BeamID is
            // compared with each laser's beams, and the first match sets that laser On. Switching
            // a line off leaves the laser's merged state untouched.
            if (onOffLine == MTBOnOff.On)
            {
              // get the laser ID from the line ID
              var ctrlLine = m_CtrlLaserLines[laserLineId];
              if (ctrlLine != null)
              {
                bool laserIdFound = false;
                foreach (IMTBRTLaser laser in Lasers)
                {
                  foreach (IMTBRTLaserBeam beam in laser.LaserBeams)
                  {
                    if (beam.ID == ctrlLine.BeamID)
                    {
                      mergedSetting.LaserSettings[laser.ID].OnOff = MTBOnOff.On;
                      laserIdFound = true;
                      break;
                    }
                  }
                  if (laserIdFound)
                  {
                    break;
                  }
                }
              }
            }
          }
        }
      }
      else if (laserModuleSetting is MTBRTLaserSetting)
      {
        // A single-laser request changes only that laser's entry, copying OnOff and the shutter
        // state only where the request carries them. Any other request type falls through, and the
        // unchanged clone is returned.
        MTBRTLaserSetting tmpMergedSetting = laserModuleSetting as MTBRTLaserSetting;

        MTBRTLaserSetting newLaserSetting = mergedSetting.LaserSettings[tmpMergedSetting.ID];
        if (newLaserSetting != null)
        {
          if (tmpMergedSetting.HasOnOff)
          {
            newLaserSetting.OnOff = tmpMergedSetting.OnOff;
          }
          if (tmpMergedSetting.HasShutter)
          {
            newLaserSetting.Shutter.IsOpen = tmpMergedSetting.Shutter.IsOpen;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="targetSetting"></param>
    /// <returns></returns>
    protected override bool ExecuteSetting(MTBRTLaserModuleSetting targetSetting)
    {
      // ok becomes true only at the end of the try block, and only if the AOTF accepted its
      // setting; an exception at any step is logged and gives false, with the steps before it
      // already sent.
      bool ok = false;
      bool aotfOk = true;
      try
      {

        #region       main shutter and laser shutters

        // Closing comes first: the main shutter, then each laser shutter, each only if the target
        // wants it closed and it is not closed already. Opening follows only after the lasers are
        // switched and the AOTF is set, so shutters open onto the new state.
        if (targetSetting.HasMainShutter)
        {
          if (!targetSetting.MainShutter.IsOpen &&
            !((IMTBInternalShutter)m_MainShutter).IsClosed)
          {
            ((IMTBInternalShutter)m_MainShutter).Close(MTBCmdSetModes.Direct);
          }
        }
        for (int laserNr = 0; laserNr < targetSetting.LaserSettings.Count; laserNr++)
        {
          MTBRTLaserSetting laserSetting = targetSetting.LaserSettings.ElementAt(laserNr).Value;
          // Each laser setting id is resolved through the device's component lookup; a component
          // that is not an MTBRTCtrlLaser makes the cast throw, which ends in the catch below.
          MTBRTCtrlLaser ctrlLaser = (MTBRTCtrlLaser)m_Device.GetComponent(laserSetting.ID);
          if (laserSetting.HasShutter)
          {
            if (!laserSetting.ShutterIsOpen &&
              !((IMTBInternalShutter)ctrlLaser.LaserShutter).IsClosed)
            {
              ((IMTBInternalShutter)ctrlLaser.LaserShutter).Close(MTBCmdSetModes.Direct);
            }
          }
        }

        for (int laserNr = 0; laserNr < targetSetting.LaserSettings.Count; laserNr++)
        {
          MTBRTLaserSetting laserSetting = targetSetting.LaserSettings.ElementAt(laserNr).Value;
          MTBRTCtrlLaser ctrlLaser = (MTBRTCtrlLaser)m_Device.GetComponent(laserSetting.ID);
          // A laser is switched only when the target defines OnOff and it differs from the laser's
          // current state, so a repeated setting sends no power command.
          if (laserSetting.HasOnOff &&
            (laserSetting.OnOff != ctrlLaser.GetOnOff()))
          {
            ctrlLaser.InternalSetOnOff(laserSetting.OnOff);
          }
        }


        // Only the first AOTF setting is run, through the first AOTF controller; a failure is
        // remembered, but shutters and lines are still processed.
        if (targetSetting.AOTFSettings.Count > 0)
        {
          if (!m_CtrlAOTFs[0].Execute(targetSetting.AOTFSettings[0]))
          {
            aotfOk = false;
          }
        }

        // Second shutter pass: each laser shutter the target wants open is opened now, after the
        // power and AOTF changes above.
        for (int laserNr = 0; laserNr < targetSetting.LaserSettings.Count; laserNr++)
        {
          MTBRTLaserSetting laserSetting = targetSetting.LaserSettings.ElementAt(laserNr).Value;
          MTBRTCtrlLaser ctrlLaser = (MTBRTCtrlLaser)m_Device.GetComponent(laserSetting.ID);

          if (laserSetting.HasShutter)
          {
            if (laserSetting.ShutterIsOpen &&
              !((IMTBInternalShutter)ctrlLaser.LaserShutter).IsOpen)
            {
              ((IMTBInternalShutter)ctrlLaser.LaserShutter).Open(MTBCmdSetModes.Direct);
            }
          }
        }

        if (targetSetting.HasMainShutter)
        {
          if (targetSetting.MainShutter.IsOpen &&
            !((IMTBInternalShutter)m_MainShutter).IsOpen)
          {
            ((IMTBInternalShutter)m_MainShutter).Open(MTBCmdSetModes.Direct);
          }
        }
        #endregion main shutter and laser shutters

        #region line intensities/OnOff

        // Only lines known to the controller and present in both m_CurrentSetting and the target
        // are updated. m_CurrentSetting is written first, then the line component gets the same
        // OnOff and intensity, and finally the line's AOTF channel receives them.
        var ctrlLineEnumerator = m_CtrlLaserLines.GetEnumerator();

        while (ctrlLineEnumerator.MoveNext())
        {
          if (m_CurrentSetting.LineSettings.IndexOfKey(ctrlLineEnumerator.Current.Key) != -1)
          {
            if (targetSetting.LineSettings.IndexOfKey(ctrlLineEnumerator.Current.Key) != -1)
            {
              m_CurrentSetting.LineSettings[ctrlLineEnumerator.Current.Key].OnOff =
                targetSetting.LineSettings[ctrlLineEnumerator.Current.Key].OnOff;
              m_CurrentSetting.LineSettings[ctrlLineEnumerator.Current.Key].Intensity =
                targetSetting.LineSettings[ctrlLineEnumerator.Current.Key].Intensity;
              var tmpMtbRTCtrlLaserLine = (MTBRTCtrlLaserLine)
                m_Device.GetComponent(ctrlLineEnumerator.Current.Key);
              double tmpIntensity = m_CurrentSetting.LineSettings[ctrlLineEnumerator.Current.Key].Intensity;
              MTBOnOff tmpLineOnOff = m_CurrentSetting.LineSettings[ctrlLineEnumerator.Current.Key].OnOff;
              tmpMtbRTCtrlLaserLine.UpdateLaserLineParameters(
                tmpLineOnOff,
                tmpIntensity);
              tmpMtbRTCtrlLaserLine.AOTFLaserLine.AOTFChannel.SetOnOff(tmpLineOnOff);
              tmpMtbRTCtrlLaserLine.AOTFLaserLine.AOTFChannel.SetIntensity(tmpIntensity);
            }
          }
        }

        #endregion line intensities/OnOff

        ok = aotfOk;

      }
      catch (Exception e)
      {
        string msg;
        msg = "MTBRTCtrlLasermodul800";
        msg += ", Exception while executing setting, error message = " + e.Message;
        log.Error(msg, e);
        ok = false;
      }

      return ok;
    }

    protected override bool WaitSettingSettled(MTBRTLaserModuleSetting targetSetting)
    {
      #region no AOTF intensities - ready
      // Element 0 is read directly, so at least one AOTF setting is required. The method returns
      // false when the AOTF is off, its intensity is 0, or none of its channels is switched on,
      // and true otherwise.
      MTBRTAOTFSetting aotfSetting = targetSetting.AOTFSettings[0];

      if (aotfSetting.OnOff == MTBOnOff.Off ||
        aotfSetting.Intensity == 0.0)
      {
        return false;
      }
      bool allChannelsOff = true;
      for (int ch = 0; ch < AOTFs[0].Channels.Count; ch++)
      {
        if (aotfSetting.ChannelSettings[ch].OnOff == MTBOnOff.On)
        {
          allChannelsOff = false;
          break;
        }
      }
      if (allChannelsOff)
      {
        return false;
      }

      // now get maximal Intensity of all AOTFs
      double maxIntensity = 0;
      double minIntensity = 0;
      // Adds up channels that are on and non-zero whose laser, found by matching BeamID against
      // each laser's first beam, is neither switched off nor behind a closed shutter; a missing
      // OnOff or shutter counts as passing. Example: channels at 40 and 60 with AOTF intensity 50
      // give maxIntensity (40+60)*50/100 = 50 and minIntensity 60*50/100 = 30.
      for (int ch = 0; ch < aotfSetting.ChannelSettings.Count; ch++)
      {
        MTBRTAOTFChannelSetting channelSetting = aotfSetting.ChannelSettings[ch];
        if (channelSetting.OnOff != MTBOnOff.Off &&
          channelSetting.Intensity != 0)
        {
          string beamId = channelSetting.BeamID;
          if (!String.IsNullOrEmpty(beamId))
          {
            string laserId = string.Empty;
            for (int i = 0; i < Lasers.Length; i++)
            {
              if (Lasers[i].LaserBeams[0].ID == beamId)
              {
                laserId = Lasers[i].ID;
                break;
              }
            }
            if (!targetSetting.LaserSettings[laserId].HasOnOff ||
              targetSetting.LaserSettings[laserId].OnOff != MTBOnOff.Off)
            {
              if (!targetSetting.LaserSettings[laserId].HasShutter ||
                targetSetting.LaserSettings[laserId].Shutter.IsOpen)
              {
                maxIntensity += channelSetting.Intensity;
                if (channelSetting.Intensity > minIntensity)
                {
                  minIntensity = channelSetting.Intensity;
                }
              }
            }
          }
        }
      }
      // need to take AOTF Setting Intensity into account
      // Target intensity on sample = maxIntensity * (Int[AOTF] /100) 
      maxIntensity = (maxIntensity * aotfSetting.Intensity / 100);
      minIntensity = (minIntensity * aotfSetting.Intensity / 100);
      #endregion no AOTF intensities - ready

      return true;
    }

    #region solo mode settings - with delay 

    /// <summary>
    /// The body is empty, so resyncing line settings has no effect for this module.
    /// </summary>
    protected override void ResyncLineSettings(MTBRTLaserModuleSetting laserModuleSetting)
    {
    }  

    #endregion solo mode settings - with delay 

    #region   validate, resulting settings
    #region methods - validate laser merge setting

    /// <summary>
    /// 
    /// </summary>
    /// <param name="laserModuleSetting"></param>
    /// <returns></returns>
    public override MTBRTValidationResult Validate(IMTBRTLaserModuleSetting laserModuleSetting)
    {
      // Every setting is accepted without being inspected, and the array form below does the same.
      return MTBRTValidationResult.Ok;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="laserModuleSettings"></param>
    /// <returns></returns>
    public override MTBRTValidationResult Validate(
      IMTBRTLaserModuleSetting[] laserModuleSettings)
    {
      return MTBRTValidationResult.Ok;
    }
    #endregion methods - validate laser merge setting

    #region methods  - get resulting laser setting

    /// <summary>
    /// 
    /// </summary>
    /// <param name="laserModuleSetting"></param>
    /// <param name="resultingSetting"></param>
    /// <returns></returns>
    public override MTBRTValidationResult GetResultingSetting(
      IMTBRTLaserModuleSetting laserModuleSetting,
      out IMTBRTLaserModuleSetting resultingSetting)
    {
      // no validation available, so resulting setting = setting
      resultingSetting = laserModuleSetting.Clone();
      return MTBRTValidationResult.Ok;
    }
    public override MTBRTValidationResult GetResultingSetting(
      IMTBRTLaserModuleSetting startSetting,
      IMTBRTLaserModuleSetting laserModuleSetting,
      out IMTBRTLaserModuleSetting resultingSetting)
    {
      // no validation available, so resulting setting = setting
      resultingSetting = startSetting.Clone();
      return MTBRTValidationResult.Ok;
    }
    #endregion methods  - get resulting laser setting

    #region methods - real time settings
    /// <summary>
    /// Element 0 is read unconditionally, so the array needs at least one element. Its clone
    /// becomes the start setting, and an empty array is returned as the realtime setting names.
    /// </summary>
    public override MTBRTValidationResult GetRealtimeSettings(
      IMTBRTLaserModuleSetting[] laserModuleSettings,
      out object startSetting, out string[] realtimeSettings)
    {
      // no validation available, so all realtime settings can be set
      startSetting = laserModuleSettings[0].Clone();
      realtimeSettings = new string[0];
      return MTBRTValidationResult.Ok;
    }

    /// <summary>
    /// Returns the input list itself as the realtime list and its first element, uncloned, as the
    /// start setting, so the caller shares those objects with the input.
    /// </summary>
    public override MTBRTValidationResult GetRealtimeSettings(
      System.Collections.IList laserModuleSettingsList,
      out object startSetting, out System.Collections.IList realtimeSettingsList)
    {
      // no validation available, so all realtime settings can be set
      realtimeSettingsList = laserModuleSettingsList;
      startSetting = realtimeSettingsList[0];
      return MTBRTValidationResult.Ok;
    }
    #endregion methods - real time settings
    #endregion   validate, resulting settings
    #endregion  methods  - execute laser command

    #region    methods  - execute laser command internal

    /// <summary>
    /// 
    /// </summary>
    /// <param name="laserModuleSettings"></param>
    /// <returns></returns>
    protected override bool StartInteractiveSequenceCmd(
      IMTBRTLaserModuleSetting[] laserModuleSettings)
    {
      // Settings are queued in array order in Execute mode with timeout -1. The first refusal
      // stops the loop and returns false, and the settings queued before it stay queued.
      foreach (var lms in laserModuleSettings)
      {
        if (!this.QueueCommand(lms, MTBCmdSetModes.Execute, -1))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// 
    /// </summary>
    public override void Uninitialize()
    {
      // The executer thread is stopped first, so no queued setting is run between the switch-off
      // steps below.
      base.StopExecuterThread();

      if (LaserOnOffSwitches != null)
      {
        for (int i = 0; i < LaserOnOffSwitches.Count; i++)
        {
          LaserOnOffSwitches[i].SetOnOff(MTBOnOff.Off);
        }
      }
      // Each channel of the first AOTF gets intensity 0 before it is switched off.
      if (AOTFs != null &&
        AOTFs[0] != null)
      {
        for (int ch = 0; ch < AOTFs[0].Channels.Count; ch++)
        {
          AOTFs[0].Channels[ch].SetIntensity(0.0);
          AOTFs[0].Channels[ch].SetOnOff(MTBOnOff.Off);
        }
      }
    }
    #endregion methods  - execute laser command internal

    #region    methods  - laser line, laser
    #region     methods - command set line laser
    #region      methods  - laser line
    /// <summary>
    /// 
    /// </summary>
    /// <param name="line"></param>
    /// <param name="clientID"></param>
    /// <param name="onOff"></param>
    /// <param name="mode"></param>
    /// <param name="timeout"></param>
    /// <returns></returns>
    public override bool SetLineOnOff(MTBRTCtrlLaserLine line,
      string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
    {
      // The guards run in this order: the line and the module must each carry Available or
      // Simulated, the line must be active, and the lock must allow the client, with each failure
      // throwing MTBException. Only after these does realtime mode turn the call into a quiet
      // false.
      if ((line.Accessibility & ((MTBAccessibility.Available|MTBAccessibility.Simulated) | (MTBAccessibility.Available|MTBAccessibility.Simulated))) == 0 ||
        (m_Accessibility & ((MTBAccessibility.Available|MTBAccessibility.Simulated) | (MTBAccessibility.Available|MTBAccessibility.Simulated))) == 0)
      {
        string msg = MTBResource.Instance.GetResString("errNotControllable");
        throw new MTBException(msg, MTBExceptionCode.DeviceInvalid);
      }
      if (!line.IsActive)
      {
        string msg = MTBResource.Instance.GetResString("errNotActive");
        throw new MTBException(msg, MTBExceptionCode.eComponentNotActive);
      }
      // With no client id, any lock on the line or the module refuses the call; with an id, only a
      // lock held by another client does.
      if (String.IsNullOrEmpty(clientID))
      {
        if (line.IsLocked ||
          this.IsLocked)
        {
          string msg = MTBResource.Instance.GetResString("errLocked");
          throw new MTBException(msg, MTBExceptionCode.Locked);
        }
      }
      else
      {
        if (line.IsLockedForOtherClient(clientID) ||
          this.IsLockedForOtherClient(clientID))
        {
          string msg = MTBResource.Instance.GetResString("errWrongLockingID");
          throw new MTBException(msg, MTBExceptionCode.WrongLockingID);
        }
      }
      if (m_InRealtimeMode)
      {
        return false;
      }

      if (log.IsDebugEnabled)
      {
        log.Debug("SetLineOnOff(" + line.ID + ") " + "OnOff = " + onOff.ToString());
      }
      // The line is switched only through its AOTF channel, which InitFromHardware links to the
      // line.
      return line.AOTFLaserLine.AOTFChannel.SetOnOff(onOff);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="line"></param>
    /// <param name="clientID"></param>
    /// <param name="position"></param>
    /// <param name="unit"></param>
    /// <param name="mode"></param>
    /// <param name="timeout"></param>
    /// <returns></returns>
    public override bool SetLinePosition(MTBRTCtrlLaserLine line, string clientID,
      double position, string unit, MTBCmdSetModes mode, int timeout)
    {
      if ((line.Accessibility & ((MTBAccessibility.Available|MTBAccessibility.Simulated) | (MTBAccessibility.Available|MTBAccessibility.Simulated))) == 0 ||
        (m_Accessibility & ((MTBAccessibility.Available|MTBAccessibility.Simulated) | (MTBAccessibility.Available|MTBAccessibility.Simulated))) == 0)
      {
        string msg = MTBResource.Instance.GetResString("errNotControllable");
        throw new MTBException(msg, MTBExceptionCode.DeviceInvalid);
      }
      if (!line.IsActive)
      {
        string msg = MTBResource.Instance.GetResString("errNotActive");
        throw new MTBException(msg, MTBExceptionCode.eComponentNotActive);
      }
      if (String.IsNullOrEmpty(clientID))
      {
        if (line.IsLocked || this.IsLocked)
        {
          string msg = MTBResource.Instance.GetResString("errLocked");
          throw new MTBException(msg, MTBExceptionCode.Locked);
        }
      }
      else
      {
        if (line.IsLockedForOtherClient(clientID) || this.IsLockedForOtherClient(clientID))
        {
          string msg = MTBResource.Instance.GetResString("errWrongLockingID");
          throw new MTBException(msg, MTBExceptionCode.WrongLockingID);
        }
      }
      if (m_InRealtimeMode)
      {
        return false;
      }

      // The position is converted by the line into an AD value and then by its IntensityScale into
      // the intensity sent to the AOTF channel, so unit handling and range live in the line and
      // its scale.
      int adValue = line.GetPositionADValue(position, unit, mode);
      double intensity = line.IntensityScale.GetScaledValue(adValue);
      if (log.IsDebugEnabled)
      {
        log.Debug("SetLinePosition(" + line.ID + ") " + "Intensity = " + intensity.ToString());
      }
      return line.AOTFLaserLine.AOTFChannel.SetIntensity(intensity);
    }
    #endregion    methods  - laser line

    #region      methods - laser
    /// <summary>
    /// 
    /// </summary>
    /// <param name="laser"></param>
    /// <param name="clientID"></param>
    /// <param name="onOff"></param>
    /// <param name="mode"></param>
    /// <param name="timeout"></param>
    /// <returns></returns>
    public override bool SetLaserOnOff(MTBRTCtrlLaser laser,
      string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
    {
      if ((laser.Accessibility & ((MTBAccessibility.Available|MTBAccessibility.Simulated) | (MTBAccessibility.Available|MTBAccessibility.Simulated))) == 0 ||
        (m_Accessibility & ((MTBAccessibility.Available|MTBAccessibility.Simulated) | (MTBAccessibility.Available|MTBAccessibility.Simulated))) == 0)
      {
        string msg = MTBResource.Instance.GetResString("errNotControllable");
        throw new MTBException(msg, MTBExceptionCode.DeviceInvalid);
      }
      // A laser without an on/off control returns false before any lock or realtime check.
      if (!laser.HasOnOff)
      {
        return false;
      }
      if (String.IsNullOrEmpty(clientID))
      {
        if (laser.IsLocked ||
          this.IsLocked)
        {
          string msg = MTBResource.Instance.GetResString("errLocked");
          throw new MTBException(msg, MTBExceptionCode.Locked);
        }
      }
      else
      {
        if (laser.IsLockedForOtherClient(clientID) ||
          this.IsLockedForOtherClient(clientID))
        {
          string msg = MTBResource.Instance.GetResString("errWrongLockingID");
          throw new MTBException(msg, MTBExceptionCode.WrongLockingID);
        }
      }
      if (m_InRealtimeMode)
      {
        return false;
      }

      if (log.IsDebugEnabled)
      {
        log.Debug("SetLaserOnOff(" + laser.ID + ") " + "OnOff = " + onOff.ToString());
      }
      // Power is switched on the laser controller itself, not through the AOTF.
      return laser.InternalSetOnOff(onOff);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="laser"></param>
    /// <param name="clientID"></param>
    /// <param name="open"></param>
    /// <param name="mode"></param>
    /// <param name="timeout"></param>
    /// <returns></returns>
    public override bool SetLaserShutterState(MTBRTCtrlLaser laser,
      string clientID, bool open, MTBCmdSetModes mode, int timeout)
    {
      if (m_InRealtimeMode)
      {
        return false;
      }
      if (!laser.HasShutter)
      {
        return false;
      }
      if (log.IsDebugEnabled)
      {
        log.Debug("SetLaserShutterState(" + laser.LaserShutter.ID + ")  " +
          "open = " + open.ToString() + " mode = " + mode.ToString());
      }

      // The shutter's default setting is updated to the requested state and the shutter is marked
      // busy on its device before the open or close command is sent in the caller's mode.
      laser.LaserShutter.CreateDefaultSetting().IsOpen = open;
      ((MTBCtrlComponent)laser.LaserShutter).Device.UpdateComponentIsBusy(
        laser.Shutter.ID, BusyState.Busy);
      if (open)
      {
        return ((IMTBInternalShutter)laser.LaserShutter).Open(mode);
      }
      else
      {
        return ((IMTBInternalShutter)laser.LaserShutter).Close(mode);
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="clientID"></param>
    /// <param name="open"></param>
    /// <param name="mode"></param>
    /// <param name="timeout"></param>
    /// <returns></returns>
    public override bool SetMainShutterState(string clientID, bool open,
      MTBCmdSetModes mode, int timeout)
    {
      if (m_InRealtimeMode)
      {
        return false;
      }
      if (!HasMainShutter)
      {
        return false;
      }
      if (log.IsDebugEnabled)
      {
        log.Debug("SetMainShutterState " + "open = " + open.ToString());
      }
      // Same sequence as for a laser shutter: update the default setting, mark the component busy,
      // then open or close in the given mode.
      m_MainShutter.CreateDefaultSetting().IsOpen = open;
      ((MTBCtrlComponent)m_MainShutter).Device.UpdateComponentIsBusy(m_MainShutter.ID, BusyState.Busy);
      if (open)
      {
        return ((IMTBInternalShutter)MainShutter).Open(mode);
      }
      else
      {
        return ((IMTBInternalShutter)MainShutter).Close(mode);
      }
    }
    #endregion   methods - laser
    #endregion    methods - command set line laser

    #region     methods - single command set line laser
    /// <summary>
    /// 
    /// </summary>
    /// <param name="mode"></param>
    /// <param name="Timeout"></param>
    /// <returns></returns>
    protected override bool SwitchAllLinesOffCmd(MTBCmdSetModes mode, int Timeout)
    {
      // Every line is sent Off even after one fails; the result is false if any line refused.
      bool result = true;
      for (int i = 0; i < m_CtrlLaserLines.Count; i++)
      {
        if (!m_CtrlLaserLines.ElementAt(i).Value.SetOnOff(MTBOnOff.Off, mode, Timeout))
        {
          result = false;
        }
      }
      return result;
    }
    #endregion   methods - single command set line laser
    #endregion  methods  - laser line, laser

    #region methods  - read/init
    #region    methods - read
    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public override bool InitFromHardware()
    {
      // base.InitFromHardware runs only while no configuration change is flagged. If a change is
      // flagged before or by it, every laser, its first beam, every port and each port's lines are
      // flagged as well, and false is returned without reading hardware.
      if (!ConfigurationHasChanged)
      {
        base.InitFromHardware();
      }
      if (ConfigurationHasChanged)
      {
        for (int i = 0; i < NumberOfLasers; i++)
        {
          ((MTBRTCtrlLaser)Lasers[i]).ConfigurationHasChanged = true;
          ((MTBRTCtrlLaserBeam)((MTBRTCtrlLaser)Lasers[i]).LaserBeams[0]).ConfigurationHasChanged = true;
        }
        for (int i = 0; i < NumberOfLaserPorts; i++)
        {
          ((MTBRTCtrlLaserPort)LaserPorts[i]).ConfigurationHasChanged = true;
          for (int j = 0; j < LaserPorts[i].NumberOfLaserLines; j++)
          {
            ((MTBRTCtrlLaserLine)LaserPorts[i].LaserLines[j]).ConfigurationHasChanged = true;
          }
        }
        return false;
      }

      // On real hardware, first waits for the CAN29 node to be idle, then polls the boot-state
      // variable for up to 60 seconds. A failed send, no reply, or a reply under two bytes waits 2
      // seconds and retries. Any non-blank string ends the wait. A timeout is only logged at debug
      // level, and initialisation continues.
      if (!Device.Simulated)
      {
        // ask for Can boot state; wait until finished
        var nobj = ((MTBRTCtrlDeviceLasermodul800)Device).Can29Device;
        if (!nobj.Simulated)
        {
          while (nobj.IsBusy)
          {
            Thread.Sleep(20);
          }

          // 01h to C150h, Read, Variable - "BootState"
          object resultDataobj;
          bool endFound = false;
          DateTime endTime = DateTime.UtcNow + new TimeSpan(0, 0, 0, 60);
          while (!endFound && endTime > DateTime.UtcNow)
          {
            if (!nobj.CanPort.SendReadCan29Msg(
              (short)nobj.CanNodeAddress,
              0x10, 0x18, 0x57, 0x84,
              (byte)0x01,
              out resultDataobj, nobj.CanProcID, 0))
            {
              Thread.Sleep(2000);
              continue;
            }
            if (resultDataobj == null)
            {
              Thread.Sleep(2000);
              continue;
            }
            byte[] result = (byte[])resultDataobj;
            if (result.Length >= 2)
            {
              string text = MTBTool.ConvertCan29String(result, 1);
              if (!String.IsNullOrWhiteSpace(text))
              {
                endFound = true;
                break;
              }
            }
            else
            {
              Thread.Sleep(2000);
            }
          }
          if (!endFound)
          {
            log.Debug("MTBRTCtrlLasermodul800::InitFromHardware(): " +
            "Timeout at waiting for finishing booting laser module!");
          }
        }
      }

      #region   read aotf and line uids and beam uids
      // aotf read
      for (int ch = 0; ch < m_CtrlAOTFs[0].Channels.Count; ch++)
      {
        ((MTBCtrlIdent)m_CtrlAOTFs[0].Channels.ElementAt(ch).Value).InitFromHardware();
      }
      // Links by index: laser i, AOTF channel i, AOTF laser line i, the i-th entry of
      // m_CtrlLaserLines and switch i belong together. All of them must be configured in the same
      // order, and the AOTF needs at least NumberOfLasers channels. The channel and its AOTF line
      // get references to each other.
      for (int laserNr = 0; laserNr < NumberOfLasers; laserNr++)
      {
        MTBRTCtrlAOTFChannel ctrlAOTFChannel = m_CtrlAOTFs[0].Channels[laserNr];
        ctrlAOTFChannel.AOTFLaserLine = AOTFs[0].LaserLines[laserNr];
        ctrlAOTFChannel.AOTFLaserLine.AOTFChannel = ctrlAOTFChannel;

        MTBRTCtrlLaserLine ctrlLaserLine = m_CtrlLaserLines.ElementAt(laserNr).Value;
        ctrlLaserLine.AOTFLaserLine = AOTFs[0].LaserLines[laserNr];
        // Switches are optional per laser; without one, the laser gets no switch and the control
        // line gets no Laser reference.
        if ((LaserOnOffSwitches != null) &&
          (LaserOnOffSwitches.Count > laserNr))
        {
          MTBRTCtrlOnOffSwitch ctrlOnOffSwitch = LaserOnOffSwitches[laserNr];
          // A CAN switch is bound to its relay by CanMtbId when one is found, and an LM800 switch
          // gets the shared lock object; the switch is then assigned to the laser and read from
          // hardware.
          if (ctrlOnOffSwitch is MTBRTCtrlCanOnOffSwitch)
          {
            string canMtbId = ((MTBRTCtrlCanOnOffSwitch)ctrlOnOffSwitch).CanMtbId;
            MTBRTCtrlCan29StandAloneRelais ctrlIoRelais =
              GetCanOnOffSwitch(canMtbId);
            if (ctrlIoRelais != null)
            {
              ((MTBRTCtrlCanOnOffSwitch)ctrlOnOffSwitch).IoSwitch = ctrlIoRelais;
            }
          }
          if (ctrlOnOffSwitch is MTBRTCtrlLaserLM800OnOffSwitch)
          {
            (ctrlOnOffSwitch as MTBRTCtrlLaserLM800OnOffSwitch).SetLockObject(m_LockObject);
          }
          ((MTBRTCtrlLaser)Lasers[laserNr]).OnOffSwitch = LaserOnOffSwitches[laserNr];
          ((MTBCtrlIdent)((MTBRTCtrlLaser)Lasers[laserNr]).OnOffSwitch).InitFromHardware();
          ctrlLaserLine.Laser = (MTBRTCtrlLaser)Lasers[laserNr];
        }
        ((MTBRTCtrlLaserLine)(LaserPorts[0].LaserLines[laserNr])).AOTFLaserLine =
          ctrlAOTFChannel.AOTFLaserLine;
      }
      return true;
      #endregion read aotf and line uids and beam uids
    }
    #endregion   methods - read

    #region    methods - read if initialization finished
    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public override bool FinishInitialization()
    {
      // Later calls return the first result without touching hardware again.
      if (m_IsFinishInitializationCalled)
      {
        // base.FinishInitialization() has already been called
        return m_LastFinishInitializationResult;
      }
      m_LastFinishInitializationResult = base.FinishInitialization();

      // The linearisation is read only when base initialisation succeeded and the CAN29 node is
      // not simulated; its result does not change the return value.
      if (m_LastFinishInitializationResult &&
        !((MTBRTCtrlDeviceLasermodul800)Device).Can29Device.Simulated)
      {
        ReadAndSetLinearisationFromHardware();
      }

      // MTBRTCtrlDeviceCan29HardwareTask = Stellantriebe
      var DeviceCount = m_Device.Root.GetDeviceCountFullConfig();
      // Scans the whole configuration and subscribes to each MTBRTCtrlDeviceCan29HardwareTask
      // found. m_HardwareTaskDevice ends as the last one found, while every subscribed device
      // relays into OnTaskNotification.
      for (int childNr = 0; childNr < DeviceCount; childNr++)
      {
        if (m_Device.Root.GetDeviceFullConfig(childNr) is MTBRTCtrlDeviceCan29HardwareTask)
        {
          m_HardwareTaskDevice = m_Device.Root.GetDeviceFullConfig(childNr)
            as MTBRTCtrlDeviceCan29HardwareTask;
          if (m_HardwareTaskDevice != null)
          {
            m_HardwareTaskDevice.OnTaskNotification +=
              new MTBRTCanTaskNotificationHandler(m_HardwareTaskDevice_OnTaskNotification);
          }
        }
      }


      // Each laser that has an on/off switch is switched on here, whatever the base result was.
      foreach (var laser in Lasers)
      {
        if (((MTBRTCtrlLaser)laser).OnOffSwitch != null)
        {
          ((MTBRTCtrlLaser)laser).OnOffSwitch.SetOnOff(MTBOnOff.On);
        }
      }
      m_IsFinishInitializationCalled = true;

      return m_LastFinishInitializationResult;
    }
    #endregion   methods - read if initialization finished
    #region    methods - read linearization
    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public override bool ReadAndSetLinearisationFromHardware()
    {
      // At least one laser, one laser port and one line on port 0 are required; otherwise the
      // method returns false without reading anything.
      if (NumberOfLasers < 1)
      {
        return false;
      }
      if (LaserPorts.Count() < 1)
      {
        return false;
      }
      if (LaserPorts[0].NumberOfLaserLines < 1)
      {
        return false;
      }

      string sectionName = "";
      object resultDataobj = null;
      byte sectionNr = 0;

      // look for section "LaserLinearisation"
      bool found = false;
      var nobj = ((MTBRTCtrlDeviceLasermodul800)Device).Can29Device;
      while (nobj.IsBusy)
      {
        Thread.Sleep(20);
      }
      // Section names are read by number from 0 upward until "LaserLinearisation" is found. A
      // failed send, no reply, a reply under two bytes or the name "Err" ends the search without a
      // match, which is logged and returns false.
      while (true)
      {
        if (!nobj.CanPort.SendReadCan29Msg(
          (short)nobj.CanNodeAddress,
          0x10, 0x18, 0x0E, 0x08,
          sectionNr,
          out resultDataobj, nobj.CanProcID, 0))
        {
          break;
        }
        if (resultDataobj == null)
        {
          break;
        }
        byte[] result = (byte[])resultDataobj;
        if (result.Length < 2)
        {
          break;
        }
        sectionName = MTBTool.ConvertCan29String(result, 1);
        if (sectionName == "LaserLinearisation")
        {
          found = true;
          break;
        }
        if (sectionName == "Err") // error message
        {
          break;
        }
        sectionNr++;
      }
      if (!found)
      {
        log.Error("MTBRTCtrlLasermodul800::ReadAndSetLinearisationFromHardware(): " +
          "Can't find memory sector named 'LaserLinearisation'!");
        return false;
      }
      // Laser linearisation found

      double[] In = LinearisationInputs();

      // read 191 Values for each laser lines
      for (int laserLineIndex = 0; laserLineIndex < NumberOfLasers; laserLineIndex++)
      {
        // Laser index i uses line i of port 0 and reads its 191 outputs starting at 0x2A0000 plus
        // 0x10000 per AOTF channel id; channel 2, for example, starts at 0x2C0000. Any read
        // failure returns false at once, and lines handled earlier keep their new calibration.
        MTBRTCtrlLaserLineLSM laserLine = (MTBRTCtrlLaserLineLSM)LaserPorts[0].LaserLines[laserLineIndex];
        int AOTFChannelId = laserLine.AOTFLaserLine.AOTFChannel.AOTFChannelId;
        // Definition of the laser line calibration data interpolation set (especially 
        // the equidistant start point of the calibration data interpolation curve) within 
        // the existing Memsection for Calibration data for each laser line.
        double[] Out;
        // 191 entries are read in blocks of at most 32 values
        // !!!DO NOT CHANGE this READ procedure!!!
        if (!ReadLinearizationData(
          (uint)(0x2A0000 + AOTFChannelId * 0x010000), sectionNr, out Out))
        {
          return false;
        }

        // values must be strictly increasing
        bool ok = true;

        // A table that is not strictly increasing is skipped without an error, so that line keeps
        // its previous calibration and the method still returns true.
        for (int ent = 0; ent < (Out.Length - 1); ent++)
        {
          if (Out[ent] >= Out[ent + 1])
          {
            ok = false;
            break;
          }
        }

        // store values in memory and file if ok
        if (ok)
        {
          MTBRTCalibration Calibration;
          laserLine.GetCalibration(out Calibration);

          if (Calibration != null)
          {
            // Only the first MTBRTCalibrationListSimpleInOut in the calibration is replaced with
            // the 191 input/output pairs. The calibration is then set on the line, sent to its
            // hardware and stored to file, in that order.
            foreach (object obj in (object[])Calibration.CalibrationList)
            {
              var calSimpleInOut = obj as MTBRTCalibrationListSimpleInOut;
              if (calSimpleInOut != null)
              {
                calSimpleInOut.CalibrationDataList =
                  new List<MTBRTCalibrationListSimpleInOutValue>();
                for (int entries = 0; entries < 191; entries++)
                {
                  calSimpleInOut.CalibrationDataList.Add(
                      new MTBRTCalibrationListSimpleInOutValue(In[entries], Out[entries]));
                }
                laserLine.SetCalibration(Calibration);
                laserLine.SendCalibrationToHardware(Calibration);
                laserLine.StoreToFile();
                break;
              }
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// The inputs of a line's linearisation: 191 calibration values in 0.1 steps, 0 - 10, 11 - 100.
    /// </summary>
    internal static double[] LinearisationInputs()
    {
      // Example: In[0] = 0.0, In[99] = 9.9, In[100] = 10 and In[190] = 100, so the inputs rise
      // strictly and pair one to one with the 191 outputs read per line.
      double[] In = new double[191];
      for (int i = 0; i < 100; i++)
      {
        In[i] = i * 0.1;
      }
      for (int i = 100; i < 191; i++)
      {
        In[i] = i - 100 + 10;
      }
      return In;
    }

    /// <summary>
    /// Writes the 191 outputs of the line's linearisation where ReadAndSetLinearisationFromHardware
    /// reads them: section "LaserLinearisation", the line's AOTF channel block, blocks of at most 32
    /// words. The write is the read request (command 0x0E, sub 0x27) sent as write (class 0x19)
    /// with the words after the count; the project shows no write, so this is chosen here.
    /// </summary>
    public override bool WriteLinearisationToHardware(MTBRTCtrlLaserLineLSM line, MTBRTCalibration calibration)
    {
      // A null calibration list is treated as empty. The method needs exactly 191 entries and a
      // line linked to an AOTF channel; otherwise it returns false before any CAN traffic.
      MTBRTCalibrationListSimpleInOut list = ((object[])calibration.CalibrationList ?? new object[0]).OfType<MTBRTCalibrationListSimpleInOut>().FirstOrDefault();
      if ((list == null) || (list.CalibrationDataList == null) || (list.CalibrationDataList.Count != 191) ||
        (line.AOTFLaserLine == null) || (line.AOTFLaserLine.AOTFChannel == null))
      {
        return false;
      }
      var nobj = ((MTBRTCtrlDeviceLasermodul800)Device).Can29Device;
      object resultDataobj;
      byte sectionNr = 0;
      // the section is searched by name, as the read does
      while (true)
      {
        // Any failed send, a reply that is not a byte array or is under two bytes, or the name
        // "Err" returns false with nothing written.
        if (!nobj.CanPort.SendReadCan29Msg((short)nobj.CanNodeAddress, 0x10, 0x18, 0x0E, 0x08, sectionNr,
          out resultDataobj, nobj.CanProcID, 0) || !(resultDataobj is byte[]) || ((byte[])resultDataobj).Length < 2)
        {
          return false;
        }
        string sectionName = MTBTool.ConvertCan29String((byte[])resultDataobj, 1);
        if (sectionName == "LaserLinearisation")
        {
          break;
        }
        if (sectionName == "Err")
        {
          return false;
        }
        sectionNr++;
      }
      uint address = (uint)(0x2A0000 + line.AOTFLaserLine.AOTFChannel.AOTFChannelId * 0x010000);
      // Blocks follow ReadLinearizationData: 32 words and 64 address bytes per step, each block
      // led by section, address and a byte count. The last block, at entry 160, holds 31 words
      // with count 62.
      for (int entry = 0; entry < 191; entry += 32, address += 64)
      {
        List<object> data = new List<object> { sectionNr, address, (byte)(Math.Min(32, 191 - entry) << 1) };
        // Each output in 0..100 becomes round(output/100*65536), clamped to 0..65535: 50 gives
        // 32768, and 100 gives 65536, which is clamped to 65535.
        for (int i = entry; i < Math.Min(entry + 32, 191); i++)
        {
          // the read's scaling turned back: 0..100 to a word
          data.Add((UInt16)Math.Max(0, Math.Min(0xFFFF, Math.Round(list.CalibrationDataList[i].Output / 100 * 0x010000))));
        }
        if (!nobj.CanPort.SendReadCan29Msg((short)nobj.CanNodeAddress, 0x10, 0x19, 0x0E, 0x27,
          MTBTool.ConvertCan29Data(data.ToArray()), out resultDataobj, nobj.CanProcID, 0))
        {
          return false;
        }
      }
      return true;
    }
    #endregion methods - read linearization
    #endregion methods  - read/init

    #region    Laser Laserlinearisation LM800 services
    #region     copied from MTBRTCtrlDeviceLasermodul

    /// <summary>
    /// Read Linearization - read 191 values from device in blocks of at most 32 values
    /// </summary>
    /// <param name="StartAddress"></param>
    /// <param name="SectionNr"></param>
    /// <param name="Entries"></param>
    /// <returns></returns>
    bool ReadLinearizationData(uint StartAddress, byte SectionNr, out double[] Entries)
    {
      // Example: the 191 entries are read as five blocks of 64 bytes and a sixth of 62 bytes (31
      // words), with the address moving 64 each time. NumberEntries goes negative after the last
      // block, which ends the loop.
      int NumberEntries = 191;
      Entries = new double[NumberEntries];

      int entryPos = 0;
      while (NumberEntries > 0)
      {
        byte NumberBytes = (byte)Math.Min(64, NumberEntries << 1); //immer maximal 64Byte/32Werte
        UInt16[] LaserData;
        if (ReadCanData(StartAddress, SectionNr, NumberBytes, out LaserData))
        {
          // data to output values
          for (int i = 0; i < LaserData.Length; i++)
          {
            // Each 16-bit word is scaled to 0..100: 0x8000 gives 50.0, and 0xFFFF gives just under
            // 100.
            Entries[entryPos] = ((double)LaserData[i] / 0x010000) * 100;
            entryPos++;
          }
        }
        else
        {
          // One failed block fails the whole read, leaving Entries only partly filled.
          return false;
        }
        NumberEntries -= 32;
        StartAddress += 64;
      }
      return true;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="Address"></param>
    /// <param name="SectionNr"></param>
    /// <param name="NumberBytes"></param>
    /// <param name="Data"></param>
    /// <returns></returns>
    bool ReadCanData(uint Address, byte SectionNr, byte NumberBytes, out UInt16[] Data)
    {
      Data = new UInt16[0];

      object resultdataobj;

      // The request carries the section number, the start address and the byte count, packed by
      // ConvertCan29Data.
      byte[] param =
        MTBTool.ConvertCan29Data(SectionNr, Address, NumberBytes);

      var nobj = ((MTBRTCtrlDeviceLasermodul800)Device).Can29Device;
      if (!nobj.CanPort.SendReadCan29Msg(
        (short)nobj.CanNodeAddress,
        0x10, 0x18, 0x0E, 0x27,
        param,
        out resultdataobj, nobj.CanProcID, 0))
      {
        return false;
      }
      if (resultdataobj == null)
      {
        return false;
      }
      if (((byte[])resultdataobj).Length < 6)
      {
        return false;
      }
      // The reply is read as one length byte, a four-byte read pointer, one byte count and then
      // the words. A count different from the requested one rejects the reply. Halving the count
      // gives the word count, so 64 bytes give 32 words.
      BinaryReader br = new BinaryReader(new MemoryStream((byte[])resultdataobj));

      br.ReadByte();                                        //Telegr.lenght      (1Byte)

      MTBTool.ConvertCan29ULong(br.ReadBytes(4), 0);        //Read-Pointer      (4Byte)

      byte Num_bytes = br.ReadByte();
      if (NumberBytes != Num_bytes)
      {
        return false;
      }

      Num_bytes >>= 1;                                     //number of Steps/words
      Data = new UInt16[Num_bytes];
      for (int i = 0; i < Num_bytes; i++)
      {
        // read Data
        UInt16 Laser_data = MTBTool.ConvertCan29UShort(br.ReadBytes(2), 0);

        Data[i] = Laser_data;
      }
      return true;
    }
    #endregion  copied from MTBRTCtrlDeviceLasermodul

    #endregion  Laser Laserlinearisation LM800 services

    #region   Can Hardwaretask device implementation
    #region    methods
    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public int GetTaskCount()
    {
      // Returns 0 when FinishInitialization found no hardware task device.
      if (m_HardwareTaskDevice != null)
      {
        return m_HardwareTaskDevice.GetTaskCount();
      }
      return 0;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="taskIdx"></param>
    /// <param name="taskProperties"></param>
    /// <returns></returns>
    public bool GetAllPropertiesOfTask(int taskIdx, out string[] taskProperties)
    {
      // taskProperties is an empty array, not null, when no task device is present.
      taskProperties = new string[0];
      if (m_HardwareTaskDevice != null)
      {
        return m_HardwareTaskDevice.GetAllPropertiesOfTask(taskIdx,
          out taskProperties);
      }
      return false;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="taskIdx"></param>
    /// <param name="property"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public bool GetPropertyValue(int taskIdx, string property, out string value)
    {
      // value stays null when no task device is present.
      value = null;
      if (m_HardwareTaskDevice != null)
      {
        return m_HardwareTaskDevice.GetPropertyValue(taskIdx,
          property, out value);
      }
      return false;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="taskIdx"></param>
    /// <param name="property"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public bool SetPropertyValue(int taskIdx, string property, string value)
    {
      if (m_HardwareTaskDevice != null)
      {
        return m_HardwareTaskDevice.SetPropertyValue(taskIdx,
          property, value);
      }
      return false;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="taskIdx"></param>
    /// <param name="property"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public bool UpdatePropertyValue(int taskIdx, string property, string value)
    {
      if (m_HardwareTaskDevice != null)
      {
        return m_HardwareTaskDevice.UpdatePropertyValue(taskIdx,
          property, value);
      }
      return false;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="taskIdx"></param>
    /// <returns></returns>
    public bool StartTask(int taskIdx)
    {
      if (m_HardwareTaskDevice != null)
      {
        return m_HardwareTaskDevice.StartTask(taskIdx);
      }
      return false;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="taskIdx"></param>
    /// <returns></returns>
    public bool AbortTask(int taskIdx)
    {
      if (m_HardwareTaskDevice != null)
      {
        return m_HardwareTaskDevice.AbortTask(taskIdx);
      }
      return false;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="taskIdx"></param>
    /// <param name="percent"></param>
    /// <returns></returns>
    public bool GetTaskStatus(int taskIdx, out int percent)
    {
      percent = 0;
      if (m_HardwareTaskDevice != null)
      {
        return m_HardwareTaskDevice.GetTaskStatus(taskIdx, out percent);
      }
      return false;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="taskIdx"></param>
    /// <param name="interactionId"></param>
    /// <param name="interactionReply"></param>
    /// <returns></returns>
    public bool ReplyUserInteraction(int taskIdx, uint interactionId,
      string interactionReply)
    {
      if (m_HardwareTaskDevice != null)
      {
        return m_HardwareTaskDevice.ReplyUserInteraction(taskIdx,
          interactionId, interactionReply);
      }
      return false;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="taskIdx"></param>
    /// <param name="switchOffMask"></param>
    /// <returns></returns>
    public bool SetupProcessNotification(int taskIdx, MTBRTCanTaskNotification switchOffMask)
    {
      if (m_HardwareTaskDevice != null)
      {
        return m_HardwareTaskDevice.SetupProcessNotification(taskIdx, switchOffMask);
      }
      return false;
    }
    #endregion methods

    #region   event
    /// <summary>
    /// 
    /// </summary>
    public event MTBRTCanTaskNotificationHandler OnTaskNotification;

    /// <summary>
    /// 
    /// </summary>
    /// <param name="taskIdx"></param>
    /// <param name="notification"></param>
    /// <param name="datas"></param>
    private void m_HardwareTaskDevice_OnTaskNotification(int taskIdx,
      MTBRTCanTaskNotification notification, string[] datas)
    {
      // The handler is copied to a local first, so a subscriber removed between the null check and
      // the call cannot cause a null invocation.
      MTBRTCanTaskNotificationHandler tmpHandler = OnTaskNotification;
      if (tmpHandler != null)
      {
        tmpHandler(taskIdx, notification, datas);
      }
    }
    #endregion event
    #endregion Can Hardwaretask device implementation

    #region    Error identification methods

    /// <summary>
    /// 
    /// </summary>
    /// <param name="errorId"></param>
    /// <param name="errorDescription"></param>
    /// <returns></returns>
    public bool GetErrorDescriptionFromId(uint errorId, out string errorDescription)
    {
      // errorDescription is an empty string when no task device is present.
      errorDescription = "";
      if (m_HardwareTaskDevice != null)
      {
        return m_HardwareTaskDevice.GetErrorDescriptionFromId(errorId, out errorDescription);
      }
      return false;
    }
    #endregion Error identification methods

    #endregion protected methods
    #endregion methods
  }
}
