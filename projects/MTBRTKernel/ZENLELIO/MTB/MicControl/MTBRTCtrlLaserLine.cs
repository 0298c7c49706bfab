using System;
using System.Reflection;
using log4net;
using ZENLELIO.MTB.Api;

using MTBOnOff = ZENLELIO.MTB.Api.MTBOnOff;
using MTBScale = ZENLELIO.MTB.MicControl.MTBScale;
using MTBException = ZENLELIO.MTB.Api.MTBException;
using System.Xml;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Class for handling laser lines as components of a laser module in MTB API context. This class is internally
  /// used for realizing IMTBLamp support.
  /// </summary>
  public class MTBRTCtrlLaserLine : MTBCtrlLamp, IMTBRTLaserLine, IMTBRTLaserModuleComponent
  {
    #region Implementation fields
    /// <summary>Log4Net logging</summary>
    private static readonly ILog log =
      LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Resolved in Init by matching BeamID against the beams of the lasers in the full
    /// configuration, and cleared again in Uninitialize.
    /// </summary>
    private MTBRTCtrlLaserBeam m_Beam;
    /// <summary>
    /// Taken from the "%" entry of the position scales in Init. Every intensity is turned into an
    /// AD position through this scale, so ReadPosition and UpdateLaserLineParameters depend on Init
    /// having set it.
    /// </summary>
    private MTBScale m_IntensityScale;
    #endregion implementation fields

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="device"></param>
    public MTBRTCtrlLaserLine(MTBCtrlDevice device)
      : base(device)
    {
      // Lamp capabilities fixed for a laser line: only on/off and intensity are supported, with no
      // remote, 3200K or relative positioning. On/off starts Unknown until the first status update
      // or hardware read.
      m_IsCan29 = false; // No CAN29 visibility!
      m_HasRelativePositioning = false;
      m_Has3200K = false;
      m_HasOnOff = true;
      m_HasRemote = false;
      m_3200K = MTBOnOff.Invalid;
      m_OnOff = MTBOnOff.Invalid;
      m_Remote = MTBOnOff.On;
      m_LightPathLocation = MTBLightPathLocations.Internal;
      m_IsActive = true;  // Always active!
      m_LampType = MTBLampType.Laser;
      LaserModule = null;
      m_Beam = null;
      m_OnOff = MTBOnOff.Invalid;
      // A zero floor means intensities reported by the laser module are stored unchanged unless
      // MinIntensity is raised later.
      MinIntensity = 0.0;
    }
    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets the unique port ID of the beam this laser line is using for light beam path definition.
    /// PortID is immediately available from configuration, but might differ from actually present
    /// hardware!
    /// <seealso cref="IMTBComponent.Active"/>
    /// </summary>
    public string PortID
    { get; set; }

    /// <summary>
    /// Gets the laser beam this laser line is using for light beam path definition.
    /// Returns null if disabled or initialization failed.
    /// </summary>
    /// <seealso cref="IMTBComponent.Active"/>
    /// <seealso cref="IMTBComponent.InitFailed"/>
    public IMTBRTLaserBeam LaserBeam
    {
      get
      {
        return m_Beam;
      }
    }

    /// <summary>
    /// Gets the laser object that is supplying the laser light for this laser line.
    /// </summary>
    public MTBRTCtrlLaser Laser
    { get; set; }

    /// <summary>
    /// Gets the AOTF laser line object for intensity control of this laser line. May be null in
    /// case of intensity control via laser.
    /// </summary>
    public MTBRTCtrlAOTFLaserLine AOTFLaserLine
    { get; set; }

    /// <summary>
    /// Gets or sets the current laser intensity (continual knob value).
    /// </summary>
    public double Intensity
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the current laser intensity in percent when laser line is in mode "switched off" (saved for restoring
    /// when line is switched on again).
    /// </summary>
    public double MinIntensity
    {
      get; set;
    }

    /// <summary>
    /// Gets the intensity AD scale object belonging to this laser line. The values in the scale cover
    /// the entire range (also values not visible, since IFLC AOTF is driven by other component than laser line.
    /// (The range is the same as the LineRange range configured.)
    /// </summary>
    public MTBScale IntensityScale
    {
      get
      {
        return m_IntensityScale;
      }
    }
    #endregion Properties

    #region Methods

    #region Handling of status from AOTF line's status
    /// <summary>
    /// Configures current state of laser line from AOTF line's status. Method is called by
    /// parent laser module only.
    /// </summary>
    /// <param name="onOff"></param>
    /// <param name="intensity"></param>
    public void UpdateLaserLineParameters(MTBOnOff onOff, double intensity)
    {
      // The scale converts the percent value into the integer position the base lamp class tracks.
      // Change detection compares these AD values, so intensities that round to the same AD count
      // are not treated as a change.
      int intensityAD = m_IntensityScale.GetADValue(intensity);
      if (onOff != m_OnOff || intensityAD != m_Position)
      {
        if (log.IsDebugEnabled) log.Debug("MTBRTCtrlLaserLine(" + ID + "): Parameters changed, OnOff = " + 
          onOff.ToString() + " Intensity = " + intensity.ToString());
        
        // Intensity is clamped up to MinIntensity. For example, with MinIntensity 5.0 a reported
        // 2.0 is stored as 5.0, while m_Position still gets the AD value of 2.0. Intensity is only
        // updated when on/off or the AD position actually changed.
        Intensity = intensity < MinIntensity ? MinIntensity : intensity;
      }

      // While a command is in progress the forced notifications are used. Otherwise the plain
      // variants run, which are fed the old m_Position and m_OnOff for comparison because those
      // fields are only written afterwards.
      if (IsBusyState != BusyState.NotBusy)
      {
        OnPositionChangedForced(intensityAD);
        OnOnOffChangedForced(onOff);
      }
      else
      {
        OnPositionChanged(intensityAD);
        OnOnOffChanged(onOff);
      }
      // These fields must be written after the notifications above, because the notifications use
      // them as the previous state.
      m_OnOff = onOff;
      m_Position = intensityAD;
    }

    /// <summary>
    /// Called when the hardware status has settled. It marks the current position as settled and
    /// reports the component as idle to the device.
    /// </summary>
    public void OnStatusSettled()
    {
      OnPositionSettledRaw(m_Position);
      m_SettledPosition = m_Position;
      m_Device.UpdateComponentIsBusy(ID, BusyState.NotBusy);
    }
    #endregion Handling of status from AOTF line's status

    #region Settings handling
    /// <summary>
    /// Creates a laser line setting object with default values.
    /// </summary>
    /// <returns>Lamp setting</returns>
    public virtual MTBRTLaserLineSetting CreateDefaultSetting()
    {
      return new MTBRTLaserLineSetting(ID);
    }

    /// <summary>
    /// Creates a laser line setting object with current values.
    /// </summary>
    /// <param name="forceRead">Forces hardware read of knob position</param>
    /// <returns>Laser line setting</returns>
    public virtual MTBRTLaserLineSetting CreateCurrentSetting(bool forceRead)
    {
      // Reads the cached OnOff and Intensity. forceRead is not used here.
      return new MTBRTLaserLineSetting(ID, OnOff, Intensity);
    }

    /// <summary>
    /// Resynces setting object with current values.
    /// </summary>
    /// <param name="setting">Setting to be updated to current configuration</param>
    /// <param name="forceRead">Forces hardware read of lamp values</param>
    public virtual void ResyncSetting(MTBRTLaserLineSetting setting, bool forceRead)
    {
      setting.OnOff = OnOff;
      setting.Intensity = Intensity;
    }

    #endregion Settings handling

    #region Configuration handling
    /// <summary>
    /// Initializes component from XML node.
    /// </summary>
    /// <param name="node">Configuration node</param>
    /// <param name="toCompare">Component to compare configuration with. Setting of ConfigurationHasChanged is only overruled to true (no reset to false!).</param>
    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (node == null)
        return;
      if (log.IsDebugEnabled) log.Debug("InitFromXML - MTBRTCtrlLaserLine");

      base.InitFromXML(node, toCompare);

      try
      {
        // BeamID keeps its previous value when the node has no BeamID element.
        if (node["BeamID"] != null) BeamID = node["BeamID"].InnerXml;
      }
      catch (Exception ex)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
                                MTBResource.MTB_ERRCONFIGFILE,
                                ex, "LaserLines \"" + Name + "\"");
      }

      // The flag can only be raised here, never reset. A differing BeamID means the line is linked
      // to another beam and must be reconfigured.
      if (toCompare != null && !ConfigurationHasChanged)
      {
        MTBRTCtrlLaserLine comp = (MTBRTCtrlLaserLine)toCompare;
        // First compare relevant config values and decide whether component must be uninitialized prior to configuring
        if (BeamID != comp.BeamID) ConfigurationHasChanged = true;
      }
    }

    /// <summary>
    /// Initializes the laser component (method of MTBCtrlLamp).
    /// </summary>
    public override void Init()
    {
      if (log.IsDebugEnabled) log.Debug("Init - MTBRTCtrlLaserLine");
      base.Init();
      // A missing "%" scale marks the configuration as changed rather than throwing. Later
      // intensity conversions then need the scale to be non-null.
      m_IntensityScale = m_PositionScales["%"];
      if (m_IntensityScale == null) ConfigurationHasChanged = true; // Scaling "%" must be present!

      // Get laser
      if (!string.IsNullOrEmpty(BeamID))
      {
        // The outer search stops as soon as a beam is found. The inner break only leaves the beam
        // loop, and the outer condition on m_Beam ends the search.
        for (int i = 0; i < m_Device.GetComponentCountFullConfig() && m_Beam == null; i++)
        {
          MTBCtrlComponent laserModuleOrLaser = (MTBCtrlComponent)m_Device.GetComponentFullConfig(i);
          // Only lasers that also belong to a laser module are searched.
          if (laserModuleOrLaser is IMTBRTLaserModuleComponent && laserModuleOrLaser is MTBRTCtrlLaser)
          {
            for (int j = 0; j < ((MTBRTCtrlLaser)laserModuleOrLaser).NumberOfLaserBeams; j++)
            {
              if (BeamID == ((MTBRTCtrlLaser)laserModuleOrLaser).LaserBeams[j].ID)
              {
                m_Beam = (MTBRTCtrlLaserBeam)((MTBRTCtrlLaser)laserModuleOrLaser).LaserBeams[j];
                Laser = (MTBRTCtrlLaser)laserModuleOrLaser;
                LaserID = laserModuleOrLaser.ID;
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Does something after configuration of all lamps is performed
    /// </summary>
    public override bool FinishInitialization()
    {
      // An unresolved or reconfigured beam forces this line to be treated as changed before the
      // base class finishes.
      if (m_Beam == null || m_Beam.ConfigurationHasChanged) ConfigurationHasChanged = true;
      bool success = base.FinishInitialization();

      // If Init found no laser, a second search runs through the laser module's own laser list.
      // This search requires LaserModule to be non-null whenever read or write access is
      // configured.
      if ((m_Accessibility & ((MTBAccessibility.Available|MTBAccessibility.Simulated) | (MTBAccessibility.Available|MTBAccessibility.Simulated))) != 0 &&
        LaserID == null)
      {
        // The outer condition on LaserID ends the search after the first match, because the break
        // only leaves the beam loop.
        for (int i = 0; i < LaserModule.NumberOfLasers && LaserID == null; i++)
        {
          for (int j = 0; j < LaserModule.Lasers[i].NumberOfLaserBeams; j++)
          {
            if (LaserModule.Lasers[i].LaserBeams[j].ID == BeamID)
            {
              Laser = (MTBRTCtrlLaser)LaserModule.Lasers[i];
              LaserID = LaserModule.Lasers[i].ID;
              break;
            }
          }
        }
      }

      return success;
    }
    #endregion Configuration handling

    #region Setting laser state
    /// <summary>
    /// <see cref="IMTBLamp.SetOnOff(MTBOnOff, MTBCmdSetModes, int)"/>.
    /// </summary>
    public override bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
    {
      return SetOnOff((string)null, onOff, mode, timeout);
    }

    /// <summary>
    /// <see cref="IMTBLamp.SetOnOff(MTBOnOff, MTBCmdSetModes)"/>.
    /// </summary>
    public override bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode)
    {
      return SetOnOff((string)null, onOff, mode, -1);
    }

    /// <summary>
    /// <see cref="IMTBLamp.SetOnOff(string, MTBOnOff, MTBCmdSetModes, int)"/>.
    /// </summary>
    public override bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
    {
      // Switching needs both the module, which executes the command, and the beam, whose optical
      // state is changed first.
      if (LaserModule == null || LaserBeam == null)
      {
        log.Error("SetOnOff() failed: Not initialized (laser module or beam is null)!");
        throw new InvalidOperationException("Laser module or beam unknown - configuration error?");
      }

      // Set associated beam's optical state to IN in case of on or to OUT in case of off
      IMTBRTLaserBeamOnOff changer = LaserBeam.GetFeature<IMTBRTLaserBeamOnOff>();
      if (changer != null)
      {
        // The beam changer is moved to the first element whose on/off state matches the request.
        // Its index is offset by MinPosition to give a changer position. If that move fails, the
        // line itself is not switched.
        bool on = onOff == MTBOnOff.On ? true : false;
        for (int i = 0; i < ((IMTBChanger)changer).GetElementCount(); i++)
        {
          IMTBChangerElement element = ((IMTBChanger)changer).GetElement(i);
          if (element != null && element is IMTBOnOffState && ((IMTBOnOffState)element).OnOff == on)
          {

            if (((IMTBChanger)changer).SetPosition(
              (short) (i + ((IMTBChanger)changer).MinPosition), mode, timeout))
              break; // Break search for element
            else
              return false;
          }
        }
      }

      // The line is switched through the module only after the beam position is set, or when the
      // beam has no on/off changer or no matching element.
      return LaserModule.SetLineOnOff(this, clientID, onOff, mode, timeout);
    }

    /// <summary>
    /// <see cref="IMTBLamp.SetOnOff(string, MTBOnOff, MTBCmdSetModes)"/>.
    /// </summary>
    public override bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode)
    {
      return SetOnOff(clientID, onOff, mode, -1);
    }

    /// <summary>
    /// <see cref="MTBCtrlLamp.SetPosition(string, double, string, MTBCmdSetModes)"/>.
    /// </summary>
    public override bool SetPosition(string clientID, double position, string unit, MTBCmdSetModes mode)
    {
      // All SetPosition overloads delegate to the laser module. A timeout of -1 is passed when
      // none is given, and a null client ID when none is given. LaserModule must be set.
      return LaserModule.SetLinePosition(this, clientID, position, unit, mode, -1);
    }

    /// <summary>
    /// <see cref="MTBCtrlLamp.SetPosition(string, double, string, MTBCmdSetModes, int)"/>.
    /// </summary>
    public override bool SetPosition(string clientID, double position, string unit, MTBCmdSetModes mode, int timeout)
    {
      return LaserModule.SetLinePosition(this, clientID, position, unit, mode, timeout);
    }

    /// <summary>
    /// <see cref="MTBCtrlLamp.SetPosition(double, string, MTBCmdSetModes)"/>.
    /// </summary>
    public override bool SetPosition(double position, string unit, MTBCmdSetModes mode)
    {
      return LaserModule.SetLinePosition(this, null, position, unit, mode, -1);
    }

    /// <summary>
    /// <see cref="MTBCtrlLamp.SetPosition(double, string, MTBCmdSetModes, int)"/>.
    /// </summary>
    public override bool SetPosition(double position, string unit, MTBCmdSetModes mode, int timeout)
    {
      return LaserModule.SetLinePosition(this, null,  position, unit, mode, timeout);
    }
    #endregion Setting laser state

    #region Reading laser state
    /// <summary>Reads the hardware value of that continual.</summary>
    protected override MTBOnOff ReadOnOff()
    {
      MTBOnOff onOff;
      LaserModule.GetLineOnOff(this, out onOff);
      return onOff;
    }

    /// <summary>
    /// <see cref="MTBCtrlLamp.ReadPosition"/>
    /// </summary>
    public override int ReadPosition()
    {
      double intensity;
      LaserModule.GetLineIntensity(this, out intensity);
      // The module reports intensity in percent, which is converted to the AD position used by the
      // lamp base class.
      return m_IntensityScale.GetADValue(intensity);
    }

    /// <summary>
    /// <see cref="IMTBContinual.IsBusy"/>
    /// </summary>
    public override bool IsBusy
    {
      // Busy whenever the counter is nonzero, so a negative value also counts as busy.
      get { return m_IsBusy != 0; }
    }

    /// <summary>
    /// Gets the ID of the laser this laser line and sampling point is using for light beam path definition.
    /// Returns null if disabled or initialization failed.
    /// </summary>
    /// <seealso cref="IMTBComponent.Active"/>
    /// <seealso cref="IMTBComponent.InitFailed"/>
    public string LaserID
    {
      get;
      protected set;
    }

    /// <summary>
    /// Gets the ID of the beam this laser line and laser are using for light beam path definition.
    /// PortID might differ from actually present hardware!
    /// <seealso cref="IMTBComponent.Active"/>
    /// </summary>
    public string BeamID
    {
      get;
      protected set;
    }

    /// <summary>
    /// <see cref="IMTBRTLaserBeam.Wavelength"/>.
    /// </summary>
    public short Wavelength
    {
      get
      {
        // Throws instead of returning a default value, so callers learn that the beam link was
        // never resolved.
        if (LaserBeam == null)
        {
          log.Error("Wavelength readout failed: Not initialized (beam is null)!");
          throw new InvalidOperationException("Beam unknown - configuration error?");
        }
        return LaserBeam.Wavelength;
      }
    }
    #endregion Reading laser state

    #region Resource handling
    /// <summary>
    /// See MTBCtrlLamp.Uninitialize.
    /// </summary>
    public virtual void Uninitialize()
    {
      try
      {
        if (log.IsDebugEnabled) log.Debug("Uninitialize - MTBRTCtrlLaserLine");
      }
      catch
      {
        // Exception handling in case this method is called by closedown process
      }
      finally
      {
        // Links are cleared in finally, so they are released even if logging throws during
        // shutdown.
        LaserModule = null;
        m_Beam = null;
        Laser = null;
        m_IntensityScale = null;
      }
    }
    #endregion Resource handling

    #endregion Methods

    #region IMTBRTLaserModuleComponent membership

    /// <summary>
    /// Gets the container component of this component or null if the component is not aggregated.
    /// </summary>
    public MTBRTCtrlLaserModule LaserModule
    { get; set; }

    #endregion IMTBRTLaserModuleComponent membership

    #region Overrides
    /// <summary>
    /// Releases access to device resources inside stacked components.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (log.IsDebugEnabled) log.Debug("Dispose - MTBRTCtrlLaserModule");
        // Exceptions from Uninitialize are swallowed so that base.Dispose always runs.
        Uninitialize();
      }
      catch
      {
        // Exception handling in case this method is called by closedown process
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
    #endregion Overrides
  }
}
