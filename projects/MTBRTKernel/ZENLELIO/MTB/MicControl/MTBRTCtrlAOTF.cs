using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Diagnostics;
using System.Xml;
using System.Runtime.InteropServices;
using System.Reflection;

using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// The MTBRTCtrlAOTF  	 class defines basic methods for controlling AOTF arrays (introduces the concept of logical AOTF channels, also called acousto channels). 
  /// </summary>
  public class MTBRTCtrlAOTF : MTBRTCtrlLaserModuleInternalComponent
  {
    /// <summary>
    /// Wellknown log4net logger
    /// </summary>
    // ReSharper disable once PossibleNullReferenceException
    private static readonly ILog Log =
      LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// List of AOTFLaserLine definitions, i.e. mapping of beam number and port number
    /// </summary>
    protected SortedList<Int32, MTBRTCtrlAOTFLaserLine> m_AOTFLaserLines;
    /// <summary>
    /// List of available acousto channels
    /// </summary>
    protected SortedList<Int32, MTBRTCtrlAOTFChannel> m_AOTFChannels;
    /// <summary>
    /// Optional attenuator for this AOTF
    /// </summary>
    protected MTBRTCtrlAttenuator m_AOTFAttenuator;
    /// <summary>
    /// Optional general on/off-switch
    /// </summary>
    protected MTBRTCtrlOnOffSwitch m_AOTFOnOffSwitch;
    /// <summary>
    /// Minimum intensity that can be adjusted for each acousto channel.
    /// Channels cannot be turned off. So the resulting overall intensity is a trade-off of precision
    /// and maximum intensity.
    /// </summary>
    protected double m_ChannelMinIntensity;
    /// <summary>
    /// Mode for AOTF attenuation, see also <see cref="MTBRTAOTFAttenuationMode"/>
    /// </summary>
    protected Int32 m_AttenuationMode;
    /// <summary>
    /// Mapping of lines and acousto channels (cached values of CalculateResultingChannelAllocation)
    /// </summary>
    protected SortedList<string, int> m_fixedChannelAllocation;

    /// <summary>
    /// Constructor of the class.
    /// </summary>
    /// <param name="laserModule">Reference to the parent laser module</param>
    public MTBRTCtrlAOTF(MTBRTCtrlLaserModule laserModule)
      : base(laserModule)
    {
      m_AOTFLaserLines = new SortedList<int, MTBRTCtrlAOTFLaserLine>();
      m_AOTFChannels = new SortedList<int, MTBRTCtrlAOTFChannel>();
      m_fixedChannelAllocation = null;

      m_ChannelMinIntensity = 0.0;
      m_AOTFAttenuator = null;
      m_AOTFOnOffSwitch = null;
      m_AttenuationMode = 0;
    }

    /// <summary>
    /// List of <see cref="MTBRTCtrlAOTFLaserLine"/> (laser line + port number)
    /// </summary>
    public SortedList<Int32, MTBRTCtrlAOTFLaserLine> LaserLines
    {
      get
      {
        return m_AOTFLaserLines;
      }
    }

    /// <summary>
    /// List of <see cref="MTBRTCtrlAOTFChannel"/> (acousto driver channels)
    /// </summary>
    public SortedList<Int32, MTBRTCtrlAOTFChannel> Channels
    {
      get
      {
        return m_AOTFChannels;
      }
    }

    /// <summary>
    /// AOTF general attenuator
    /// </summary>
    public MTBRTCtrlAttenuator Attenuator
    {
      get
      {
        return m_AOTFAttenuator;
      }
    }

    /// <summary>
    /// AOTF general on/off switch
    /// </summary>
    public MTBRTCtrlOnOffSwitch OnOffSwitch
    {
      get
      {
        return m_AOTFOnOffSwitch;
      }
    }

    /// <summary>
    /// Current Mapping of lines and acousto channels, for design time only. Used in case of NovaMaster.
    /// </summary>
    public SortedList<string, int> FixedChannelAllocation
    {
      get
      {
        return m_fixedChannelAllocation;
      }
    }

    /// <summary>
    /// Adds a <see cref="MTBRTCtrlAOTFLaserLine"/> object to the AOTF
    /// </summary>
    public void AddLine(MTBRTCtrlAOTFLaserLine line)
    {
      line.AOTF = this;
      // Keys are the insertion count, giving dense indices 0..Count-1. All indexed loops rely on
      // this.
      m_AOTFLaserLines.Add(m_AOTFLaserLines.Count, line);
    }

    /// <summary>
    /// Adds a <see cref="MTBRTCtrlAOTFChannel"/> object to the AOTF
    /// </summary>
    public void AddChannel(MTBRTCtrlAOTFChannel channel)
    {
      m_AOTFChannels.Add(m_AOTFChannels.Count, channel);
    }

    /// <summary>
    /// Removes unavailable lines from m_AOTFLaserLines (called in FinishInitialization)
    /// </summary>
    protected void RemoveUnavailableLines()
    {
      bool found = false;
      // Lines are only rebuilt if at least one has changed configuration, so the common case keeps
      // the same list.
      for (int i = 0; i < m_AOTFLaserLines.Count; i++)
      {
        if (m_AOTFLaserLines[i].ConfigurationHasChanged)
        {
          found = true;
          break;
        }
      }

      if (found)
      {
        SortedList<int, MTBRTCtrlAOTFLaserLine> availableLines = new SortedList<int, MTBRTCtrlAOTFLaserLine>();
        for (int i = 0; i < m_AOTFLaserLines.Count; i++)
        {
          if (m_AOTFLaserLines[i].ConfigurationHasChanged)
          {
            m_AOTFLaserLines[i].Uninitialize();
          }
          else
          {
            // Keys are renumbered from 0 so the indexed loops (0..Count-1) keep working.
            availableLines.Add(availableLines.Count, m_AOTFLaserLines[i]);
          }
        }
        m_AOTFLaserLines = availableLines;
      }
    }

    /// <summary>
    /// Creates default initial settings defined via configuration with line settings (CtrlLine) and setting of AO channels (CtrlChannel)
    /// </summary>
    /// <returns>default initial settings defined by configuration</returns>
    public virtual MTBRTAOTFSetting CreateDefaultSetting()
    {
      
      MTBRTAOTFSetting result = new MTBRTAOTFSetting();

      for (int i = 0; i < LaserLines.Count; i++)
      {
        // Line settings are keyed by BeamID, so two lines with the same BeamID make Add throw.
        result.LineSettings.Add(LaserLines[i].BeamID, LaserLines[i].CreateDefaultSetting());
      }

      for (int i = 0; i < Channels.Count; i++)
      {
        // Channel settings are keyed by position, matching the Channels indices.
        result.ChannelSettings.Add(i, Channels[i].CreateDefaultSetting());
      }

      return result;
    }

    /// <summary>
    /// Creates a setting containing the current AOTF parameters
    /// </summary>
    /// <param name="forceRead">If set to true, forces a read from HW</param>
    /// <returns>current settings</returns>
    public virtual MTBRTAOTFSetting CreateCurrentSetting(bool forceRead)
    {
      MTBRTAOTFSetting result = CreateDefaultSetting();

      //Read AOTF parameters
      ResyncSetting(result, forceRead);
      return result;
    }
    
    /// <summary>
    /// Update an existing setting object for an AOTF.
    /// Only a function of startSetting and laserModuleSetting.
    /// </summary>
    /// <param name="setting">caller must create MTBRTAOTFSetting object with same # of RTAOTFLaserLines like ctrlAOTF has LaserLines (e.g. empty setting created via CreateDefaultSetting())</param>
    /// <param name="forceRead">If set to true, forces a read from HW</param>
    public virtual void ResyncSetting(MTBRTAOTFSetting setting, bool forceRead)
    {
      //Read AOTF parameters
      if (OnOffSwitch != null)
      {
        setting.OnOff = forceRead ? OnOffSwitch.ReadOnOff() : OnOffSwitch.OnOff;
      }
      else
      {
        // Without a switch the module counts as always on, and without an attenuator as 100 %.
        setting.OnOff = MTBOnOff.On;
      }
      if (Attenuator != null)
      {
        setting.Intensity = forceRead ? Attenuator.ReadIntensity() : Attenuator.Intensity;
      }
      else
      {
        setting.Intensity = 100.0;
      }

      //Iterate over all AOTF channels and read parameters
      for (int i = 0; i < Channels.Count; i++)
      {
        Channels[i].ResyncSetting(setting.ChannelSettings[i], forceRead);
      }

      // Sync line settings
      for (Int32 i = 0; i < LaserLines.Count; i++)
      {
        MTBRTCtrlAOTFLaserLine aotfLaserLine = LaserLines[i];
        MTBRTAOTFLaserLineSetting aotfLaserLineSetting = setting.LineSettings[LaserLines[i].BeamID];
        aotfLaserLineSetting.AllocationIndex = aotfLaserLine.CurrentSetting.AllocationIndex;

        if (aotfLaserLine.AOTFChannel != null)
        {
          // Get current channel settings
          MTBRTAOTFChannelSetting currentChannelSetting = null;
          for (Int32 j = 0; j < setting.ChannelSettings.Count; j++)
          {
            if (setting.ChannelSettings[j].AOTFChannelId == aotfLaserLine.AOTFChannel.AOTFChannelId)
            {
              currentChannelSetting = setting.ChannelSettings[j];
              break;
            }
          }
          // Every channel the line is bound to must have an entry in the setting, so the setting
          // has to come from CreateDefaultSetting.
          if (currentChannelSetting == null)
          {
            // Error, should never happen
            throw new Exception( "MTBRTCtrlAOTF.ResyncSetting: invalid input setting !!" );
          }
          // Sync settings of this AOTFLaserLine
          aotfLaserLineSetting.AOTFChannelId = currentChannelSetting.AOTFChannelId;
          // When the channel is on, the line intensity is the global intensity times the channel
          // share. Example: global 50 and channel 60 give 30.
          if (currentChannelSetting.OnOff == MTBOnOff.On)
          {
            aotfLaserLineSetting.OnOff = setting.OnOff;
            aotfLaserLineSetting.ObstructedByMinIntensity = false;
            aotfLaserLineSetting.Intensity = setting.Intensity * currentChannelSetting.Intensity / 100.0;
          }
          else
          {
            aotfLaserLineSetting.ObstructedByMinIntensity = aotfLaserLine.CurrentSetting.ObstructedByMinIntensity;

            // When a line's channel was switched off only because of the minimum intensity, it is
            // still reported with the global on/off. Its requested intensity is kept.
            if( aotfLaserLine.CurrentSetting.ObstructedByMinIntensity )
            {
              aotfLaserLineSetting.OnOff = setting.OnOff;
            }
            else
            {
              aotfLaserLineSetting.OnOff = MTBOnOff.Off;
            }
            aotfLaserLineSetting.Intensity = aotfLaserLine.CurrentSetting.Intensity;
          }
        }
        else
        {
          aotfLaserLineSetting.AOTFChannelId = 0;
          aotfLaserLineSetting.OnOff = MTBOnOff.Off;
          aotfLaserLineSetting.Intensity = aotfLaserLine.CurrentSetting.Intensity;
          aotfLaserLineSetting.ObstructedByMinIntensity = false;
        }
      }

    }

    /// <summary>
    /// Switches off all laser lines
    /// </summary>
    public virtual bool SwitchAllLinesOff()
    {
      if (OnOffSwitch != null)
      {
        // The global switch alone is used when present; otherwise each channel is switched off.
        OnOffSwitch.SetOnOff(MTBOnOff.Off);
      }
      else
      {
        for (int i = 0; i < m_AOTFChannels.Count; i++)
        {
          m_AOTFChannels[i].SetOnOff(MTBOnOff.Off);
        }
      }

      return true;
    }

    /// <summary>
    /// Simple tool method the verifies whether the current settings statisfy minimum
    /// hardware capability of the laser module, i.e. big enough number of
    /// configured AO Channels.
    /// </summary>
    /// <param name="laserModuleSetting">setting to be checked (requested setting)</param>
    /// <returns>true if configuration is OK</returns>
    public virtual MTBRTValidationResult Validate(IMTBRTLaserModuleSetting laserModuleSetting)
    {
      Int32 activeLines = 0;
     
      // Check all lines
      for( Int32 i=0; i < m_AOTFLaserLines.Count; i++ )
      {
        // Check state of Laser line
        MTBOnOff onOff;

        string beamId = this.m_AOTFLaserLines[i].BeamID;
        if (laserModuleSetting.GetLineOnOff(beamId, out onOff) && onOff == MTBOnOff.On)
        {
          activeLines++;

          // This is only a count check; which channels are used is left to
          // CanUseChannelAllocation.
          if( activeLines > m_AOTFChannels.Count )
          {
            return MTBRTValidationResult.NotPossible;
          }
        }
      }

      MTBRTAOTFSetting startSetting = CreateCurrentSetting(false);

      if( CanUseChannelAllocation(startSetting, laserModuleSetting))
      {
        return MTBRTValidationResult.Ok;
      }
      else
      {
        // This result means the settings are possible, but the channels must be reassigned first.
        return MTBRTValidationResult.DriverUpdateNecessary;
      }
    }

    /// <summary>
    /// Simple tool method the verifies whether the current channel allocation can be used to
    /// directly set the requested laser line settings.
    /// </summary>
    /// <param name="startSetting">Current setting</param>
    /// <param name="aotfSetting">ordinary Laser Module setting</param>
    /// <param name="resultingChannelAllocation">List of Lines that will be active while applying the requested settings</param>
    /// <returns>true if configuration is OK</returns>
    public virtual MTBRTValidationResult GetResultingChannelAllocation(MTBRTAOTFSetting startSetting, IMTBRTLaserModuleSetting aotfSetting, out SortedList<string, int> resultingChannelAllocation)
    {
      // Once a fixed allocation is set, it wins over any computed allocation. A copy is handed out
      // so callers cannot change the cached list.
      if (m_fixedChannelAllocation != null)
      {
        resultingChannelAllocation = new SortedList<string, int>(m_fixedChannelAllocation);
        return MTBRTValidationResult.Ok;
      }
      resultingChannelAllocation = new SortedList<string, int>();

      // Check all lines
      SortedList<string, MTBRTAOTFLaserLineSetting> enabledLines = new SortedList<string, MTBRTAOTFLaserLineSetting>();
      for(int i=0; i < m_AOTFLaserLines.Count; i++ )
      {
        // Check state of Laser line
        MTBOnOff onOff;
        string beamId = m_AOTFLaserLines[i].BeamID;
        // Requested on lines always come first. A line the request does not mention (GetLineOnOff
        // false) is not counted here.
        if (aotfSetting.GetLineOnOff(beamId, out onOff) && onOff == MTBOnOff.On)
        {
          enabledLines.Add(beamId, startSetting.LineSettings[beamId]);

          // More requested on lines than channels can never be served. The count is checked after
          // each line, so this returns as soon as the limit is passed.
          if( enabledLines.Count > m_AOTFChannels.Count )
          {
            return MTBRTValidationResult.NotPossible;
          }
        }
      }

      MTBRTValidationResult result = MTBRTValidationResult.Ok;
      // ReSharper disable once PossibleNullReferenceException
      if( enabledLines.Count < m_AOTFChannels.Count )
      {
        // Lines already having an allocation are preferred
        SortedList<int, MTBRTAOTFLaserLineSetting> bestAllocatingLines = new SortedList<int, MTBRTAOTFLaserLineSetting>();
        for (int i = 0; i < m_AOTFLaserLines.Count; i++)
        {
          MTBOnOff onOff;
          string beamId = m_AOTFLaserLines[i].BeamID;
          if (startSetting.LineSettings[beamId].AOTFChannelId != 0 && !enabledLines.ContainsKey(beamId))
          {
            if (!aotfSetting.GetLineOnOff(beamId, out onOff) && startSetting.LineSettings[beamId].OnOff == MTBOnOff.On && startSetting.LineSettings[beamId].Intensity > 0.0)
            {
              // These lines are keyed by AllocationIndex, so two candidates with the same index
              // make SortedList.Add throw. The lists below are read in ascending index order.
              bestAllocatingLines.Add(startSetting.LineSettings[beamId].AllocationIndex, startSetting.LineSettings[beamId]);
            }
          }
        }

        for (int i = 0; i < bestAllocatingLines.Count && enabledLines.Count < m_AOTFChannels.Count; i++)
        {
          MTBRTAOTFLaserLineSetting mtbrtAOTFLaserLineSetting = bestAllocatingLines.ElementAt(i).Value;
          enabledLines.Add(mtbrtAOTFLaserLineSetting.BeamID, mtbrtAOTFLaserLineSetting);
        }
      }

      if( enabledLines.Count < m_AOTFChannels.Count )
      {
        // Lines already having an allocation are preferred
        SortedList<int, MTBRTAOTFLaserLineSetting> goodAllocatingLines = new SortedList<int, MTBRTAOTFLaserLineSetting>();
        for (int i = 0; i < m_AOTFLaserLines.Count; i++)
        {
          MTBOnOff onOff;
          string beamId = m_AOTFLaserLines[i].BeamID;
          if (startSetting.LineSettings[beamId].AOTFChannelId != 0 && !enabledLines.ContainsKey(beamId))
          {
            if (!aotfSetting.GetLineOnOff(beamId, out onOff) && startSetting.LineSettings[beamId].OnOff == MTBOnOff.On && startSetting.LineSettings[beamId].Intensity == 0.0)
            {
              goodAllocatingLines.Add(startSetting.LineSettings[beamId].AllocationIndex, startSetting.LineSettings[beamId]);
            }
          }
        }

        for (int i = 0; i < goodAllocatingLines.Count && enabledLines.Count < m_AOTFChannels.Count; i++)
        {
          MTBRTAOTFLaserLineSetting mtbrtAOTFLaserLineSetting = goodAllocatingLines.ElementAt(i).Value;
          enabledLines.Add(mtbrtAOTFLaserLineSetting.BeamID, mtbrtAOTFLaserLineSetting);
        }
      }

      if( enabledLines.Count < m_AOTFChannels.Count )
      {
        // Lines already having an allocation at all are again preferred
        SortedList<int, MTBRTAOTFLaserLineSetting> allocatingLines = new SortedList<int, MTBRTAOTFLaserLineSetting>();
        for (int i = 0; i < m_AOTFLaserLines.Count; i++)
        {
          string beamId = m_AOTFLaserLines[i].BeamID;
          if (startSetting.LineSettings[beamId].AOTFChannelId != 0 && !enabledLines.ContainsKey(beamId))
          {
            allocatingLines.Add(startSetting.LineSettings[beamId].AllocationIndex, startSetting.LineSettings[beamId]);
          }
        }
        // Unlike the two passes above, this one walks from the highest AllocationIndex down.
        for (int i = allocatingLines.Count - 1; i >= 0 && enabledLines.Count < m_AOTFChannels.Count; i--)
        {
          MTBRTAOTFLaserLineSetting mtbrtAOTFLaserLineSetting = allocatingLines.ElementAt(i).Value;
          enabledLines.Add(mtbrtAOTFLaserLineSetting.BeamID, mtbrtAOTFLaserLineSetting);
        }
      }

      // Lines that already hold a channel keep it. Only lines with AOTFChannelId 0 go through the
      // cursor search below.
      for (int i = 0; i < enabledLines.Count; i++)
      {
        if (enabledLines.ElementAt(i).Value.AOTFChannelId != 0)
        {
          resultingChannelAllocation.Add(enabledLines.ElementAt(i).Value.BeamID, enabledLines.ElementAt(i).Value.AOTFChannelId);
        }
      }

      // We need to allocate channels to lines without allocation
      int allocationCursor = 0;
      // ReSharper disable once PossibleNullReferenceException
      for( Int32 i = 0; i < enabledLines.Count; i++ )
      {
        string currentBeamId = enabledLines.ElementAt(i).Key;
        if( resultingChannelAllocation.ContainsKey(currentBeamId) )
        {
          continue;
        }

        // Channels are probed in list order. If every channel is still held by a kept line, this
        // line gets no entry in resultingChannelAllocation and is later given channel id 0.
        while( allocationCursor < m_AOTFChannels.Count )
        {
          Int32 currentChannelId = m_AOTFChannels[allocationCursor].AOTFChannelId;
          MTBRTAOTFLaserLineSetting currentLineSetting = null; 
          bool allocated = true;
          // The loop stops at the first start line that uses currentChannelId. That line is
          // remembered so its BeamID can be checked against enabledLines below.
          for( Int32 j = 0; allocated && j < startSetting.LineSettings.Count; j++ )
          {
            if( startSetting.LineSettings.ElementAt(j).Value.AOTFChannelId == currentChannelId)
            {
              allocated = false;
              currentLineSetting = startSetting.LineSettings.ElementAt(j).Value;
            }
          }
          allocationCursor++;

          // A channel is free for this line when no start line holds it, or when the line holding
          // it is not kept in enabledLines. Either way the driver must be reprogrammed, so the
          // result drops to DriverUpdateNecessary. The cursor only moves forward, so each channel
          // is handed out at most once across all lines.
          if (allocated || !enabledLines.ContainsKey(currentLineSetting.BeamID))
          {
            result = MTBRTValidationResult.DriverUpdateNecessary;

            resultingChannelAllocation.Add(currentBeamId, currentChannelId);
            break;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Calculates channels intensities such that the strongest AO Channel is set to its maximum
    /// intensity. AO Channels then are scaled to their required intensities. If a channel has to
    /// be scaled with a factor lower than its minimum intensity, it simply is switched off.
    /// </summary>
    /// <param name="aotfSetting">In- and out-parameter containing line and AO channel settings</param>
    protected virtual void UpdateExecutableSettingsFromLineSettings(MTBRTAOTFSetting aotfSetting)
    {
      Double maxIntensity = 100.0;
      Boolean noAOTFLightNecessary = true;
      
      // Get all laser line settings from AOTF input setting
      for( Int32 i = 0; i < m_AOTFLaserLines.Count; i++ )
      {
        string beamId = m_AOTFLaserLines[i].BeamID;
        if (aotfSetting.LineSettings[beamId].OnOff == MTBOnOff.On)
        {
          noAOTFLightNecessary = false;
          break;
        }
      }

      // Only a discrete attenuator needs a chosen step; otherwise maxIntensity stays 100. Example:
      // steps {100, 50, 25}, m_ChannelMinIntensity 10, on lines {40, 3}. The steps kept are 100
      // and 50, since each is at least 40 and 40 is at or above its channel minimum (10, 5). Line
      // 3 fits no step (minimum 10 or 5 is above 3), so it is dropped from the check. Lowest_Line
      // then picks 50, and line 40 runs its channel at 80.
      if (Attenuator != null && Attenuator.AttenuationCapability == MTBRTAttenuationCapability.Discrete && !noAOTFLightNecessary)
      {
        List<double> lineIntensities = new List<double>();
        for (Int32 i = 0; i < m_AOTFLaserLines.Count; i++)
        {
          string beamId = m_AOTFLaserLines[i].BeamID;
          if (aotfSetting.LineSettings[beamId].OnOff == MTBOnOff.On)
          {
            lineIntensities.Add(aotfSetting.LineSettings[beamId].Intensity);
          }
        }

        if (lineIntensities.Count > 0)
        {
          List<Double> discreteIntensitiesToUse = new List<double>();
          var maximumIntensity = lineIntensities.Max();

          foreach (Double intensity in Attenuator.Intensities)
          {
            // A step is usable only if it covers the brightest line, and its smallest reachable
            // output (channel minimum scaled by the step) is not above that line.
            var minimumIntensity = m_ChannelMinIntensity * intensity / 100.0;
            if (intensity >= maximumIntensity && minimumIntensity <= maximumIntensity)
            {
              discreteIntensitiesToUse.Add(intensity);
            }
          }

          discreteIntensitiesToUse.Sort();
          discreteIntensitiesToUse.Reverse();

          // The list is iterated over a copy because lines are removed from it inside the loop. A
          // line that no remaining step can reach is left out of the step filtering below. It is
          // later switched off through ObstructedByMinIntensity.
          foreach (var intensity in new List<double>(lineIntensities))
          {
            if( intensity == maximumIntensity )
            {
              continue;
            }

            var atLeastOneAttennuatedIntensityRemains = true;

            foreach (var attenuation in discreteIntensitiesToUse)
            {
              var minimumIntensity = m_ChannelMinIntensity * attenuation / 100.0;
              if (attenuation >= intensity && minimumIntensity <= intensity)
              {
                atLeastOneAttennuatedIntensityRemains = false;
                break;
              }
            }

            if (atLeastOneAttennuatedIntensityRemains)
            {
              lineIntensities.Remove(intensity);
            }
          }

          foreach (var intensity in lineIntensities)
          {
            if (intensity == maximumIntensity)
            {
              continue;
            }

            // Each remaining line removes the steps it cannot use. If this empties the list,
            // maxIntensity stays 100.
            foreach (var attennuatedIntensity in new List<double>(discreteIntensitiesToUse))
            {
              var minimumIntensity = m_ChannelMinIntensity * attennuatedIntensity / 100.0;
              if (attennuatedIntensity < intensity || minimumIntensity > intensity)
              {
                discreteIntensitiesToUse.Remove(attennuatedIntensity);
              }
            }
          }

          if (discreteIntensitiesToUse.Count > 0)
          {
            // First_Line takes the highest usable step, while Lowest_Line and any unknown mode
            // take the lowest.
            switch (m_AttenuationMode)
            {
              case (int)MTBRTAOTFAttenuationMode.First_Line:
                maxIntensity = discreteIntensitiesToUse.Max();
                break;
              case (int)MTBRTAOTFAttenuationMode.Lowest_Line:
              default:
                maxIntensity = discreteIntensitiesToUse.Min();
                break;
            }
          }
        }
      }

      // Channel settings are rebuilt in the order of Channels. An entry is matched by key first
      // and by AOTFChannelId second, and a default setting is created when none matches.
      var resultingChannelSettings = new SortedList<int, MTBRTAOTFChannelSetting>(aotfSetting.ChannelSettings);
      aotfSetting.ChannelSettings.Clear();

      // Get all laser line settings from AOTF input setting
      foreach (var item in Channels)
      {
        MTBRTCtrlAOTFChannel mtbrtCtrlAOTFChannel = item.Value;

        MTBRTAOTFChannelSetting outputChannelSetting = null; 
        
        if( resultingChannelSettings.ContainsKey(item.Key) && resultingChannelSettings[item.Key].AOTFChannelId == mtbrtCtrlAOTFChannel.AOTFChannelId )
        {
          outputChannelSetting = resultingChannelSettings[item.Key];
        }
        else
        {
          foreach (var innerItem in resultingChannelSettings)
          {
            if (innerItem.Value.AOTFChannelId == mtbrtCtrlAOTFChannel.AOTFChannelId)
            {
              outputChannelSetting = innerItem.Value;
              break;
            }
          }
        }
        if( outputChannelSetting == null )
        {
          outputChannelSetting = mtbrtCtrlAOTFChannel.CreateDefaultSetting();
        }

        aotfSetting.ChannelSettings.Add(item.Key, outputChannelSetting);
        
        MTBRTAOTFLaserLineSetting mtbrtAOTFLaserLineSetting = null; 
        
        // Find corresponding laser line setting
        for( Int32 j = 0; j < m_AOTFLaserLines.Count; j++ )
        {
          // Check corresponding id
          if( outputChannelSetting.AOTFChannelId == aotfSetting.LineSettings[m_AOTFLaserLines[j].BeamID].AOTFChannelId)
          {
            outputChannelSetting.BeamID = m_AOTFLaserLines[j].BeamID;
            mtbrtAOTFLaserLineSetting = aotfSetting.LineSettings[outputChannelSetting.BeamID];
            break;
          }
        }

        if( mtbrtAOTFLaserLineSetting == null )
        {
          // A channel with no line is switched off and parked at the minimum intensity.
          outputChannelSetting.OnOff = MTBOnOff.Off;
          outputChannelSetting.Intensity = m_ChannelMinIntensity;
        }
        else
        {
          outputChannelSetting.OnOff = mtbrtAOTFLaserLineSetting.OnOff;
          mtbrtAOTFLaserLineSetting.ObstructedByMinIntensity = false;

          if( mtbrtAOTFLaserLineSetting.OnOff == MTBOnOff.On )
          {
            // Calc intensity of corresponding channel
            Double channelIntensity = 0.0;
            if( maxIntensity > 0.0 )
            {
              // Each line intensity is scaled up against the global attenuation. Example: a line
              // at 30 with maxIntensity 50 gives a channel at 60. A maxIntensity of 0 leaves the
              // channel at 0, so it falls under the minimum and is switched off.
              channelIntensity = mtbrtAOTFLaserLineSetting.Intensity * 100.0 / maxIntensity;
            }
            // Channels cannot go below m_ChannelMinIntensity. A line that would need less is
            // switched off and flagged, so ResyncSetting can still report it as on.
            if( channelIntensity < m_ChannelMinIntensity )
            {
              // Channel has to be switch off
              outputChannelSetting.OnOff = MTBOnOff.Off;
              mtbrtAOTFLaserLineSetting.ObstructedByMinIntensity = true;
            }
            else
            {
              outputChannelSetting.Intensity = channelIntensity;
            }
          }
        }
      }


      aotfSetting.Intensity = maxIntensity;
      // The global switch is on as soon as any line is on.
      aotfSetting.OnOff = noAOTFLightNecessary ? MTBOnOff.Off : MTBOnOff.On;
    }

    /// <summary>
    /// Simple tool method the verifies whether the current channel allocation can be used to
    /// directly set the requested laser line settings.
    /// </summary>
    /// <param name="startSetting">Current setting</param>
    /// <param name="laserModuleSetting">ordinary Laser Module setting</param>
    /// <returns>true if configuration is OK</returns>
    public virtual bool CanUseChannelAllocation(MTBRTAOTFSetting startSetting, IMTBRTLaserModuleSetting laserModuleSetting)
    {
      for (int i = 0; i < m_AOTFLaserLines.Count; i++)
      {
        string beamId = this.m_AOTFLaserLines[i].BeamID;
        // Check state of Laser line
        MTBOnOff onOff;
        // A line the request does not mention keeps its start on/off state.
        if (!laserModuleSetting.GetLineOnOff(beamId, out onOff))
        {
          onOff = startSetting.LineSettings[beamId].OnOff;
        }
        // An on line without a channel (id 0 or below) means the allocation must change.
        if (onOff == MTBOnOff.On && startSetting.LineSettings[beamId].AOTFChannelId <= 0)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Creates a mapping of laser lines to acousto channels. The mapping is returned as <see cref="SortedList{String,Int32}" />
    /// </summary>
    /// <param name="aotfSetting">AOTF settings</param>
    /// <param name="channelAllocation">in-/out parameter, returns sorted list with line-channel mapping</param>
    public void GetChannelAllocation(MTBRTAOTFSetting aotfSetting, out SortedList<string, Int32> channelAllocation )
    {
      channelAllocation = new SortedList<string, Int32>();
      foreach (KeyValuePair<string, MTBRTAOTFLaserLineSetting> keyValuePair in aotfSetting.LineSettings)
      {
        if( keyValuePair.Value.AOTFChannelId > 0 )
        {
          channelAllocation.Add(keyValuePair.Value.BeamID, keyValuePair.Value.AOTFChannelId);
        }
      }
    }

    /// <summary>
    /// Calculates a validation result and possible resulting settings if the startSetting
    /// is originally set and the command for changing the settings to requestedSetting is sent to the hardware.
    /// </summary>
    /// <param name="startSetting">AOTF setting at the time the request will be sent to the hardware (to cope with busy situations)</param>
    /// <param name="requestedSetting">requested laser module setting</param>
    /// <param name="resultingSetting">resulting AOTF parameters regarding the input parameters</param>
    /// <returns>true if resulting settings could be calculated</returns>
    #pragma warning disable 665
    public virtual MTBRTValidationResult GetResultingSetting(MTBRTAOTFSetting startSetting,
                                                IMTBRTLaserModuleSetting requestedSetting,
                                                out MTBRTAOTFSetting resultingSetting)
    {
      if( startSetting == null )
      {
        // Get current setting from hardware and re-sync internal device status
        startSetting = CreateCurrentSetting(false);
      }
      
      // Clone startSetting and modify clone
      resultingSetting = new MTBRTAOTFSetting(startSetting);

      MTBRTValidationResult result = MTBRTValidationResult.NotPossible;
      // When every on line already holds a channel, the start allocation is kept as it is.
      // Otherwise the recomputed allocation replaces all channel ids, and lines left out get 0.
      if( CanUseChannelAllocation( startSetting, requestedSetting ) )
      {
        result = MTBRTValidationResult.Ok;
      }
      else
      {
        SortedList<string, int> resultingChannelAllocation;
        result = GetResultingChannelAllocation( startSetting, requestedSetting, out resultingChannelAllocation );
        // NotPossible returns before any line is changed. resultingSetting is then still an
        // unchanged copy of startSetting.
        if( result == MTBRTValidationResult.NotPossible )
        {
          return result;
        }

        for( Int32 j = 0; j < m_AOTFLaserLines.Count; j++ )
        {
          string beamId = m_AOTFLaserLines[j].BeamID;
          if( resultingChannelAllocation.ContainsKey(beamId) )
          {
            resultingSetting.LineSettings[beamId].AOTFChannelId = resultingChannelAllocation[beamId];
          }
          else
          {
            resultingSetting.LineSettings[beamId].AOTFChannelId = 0;
          }
        }
      }

      // Allocation indices are renumbered from 1. Allocated lines whose on/off state changes, or
      // that had no index yet, get the next number in line order. Unchanged lines have the channel
      // count added to their index, so they sort behind the changed ones. Example: with 4
      // channels, an unchanged line at index 2 becomes 6.
      Int32 currentAllocationIndex = 1;
      for (Int32 i = 0; i < m_AOTFLaserLines.Count; i++)
      {
        string beamId = m_AOTFLaserLines[i].BeamID;
        MTBOnOff startLineOnOff = startSetting.LineSettings[beamId].OnOff;
        MTBOnOff oldLineOnOff = MTBOnOff.Off;

        if (resultingSetting.LineSettings[beamId].AOTFChannelId > 0)
        {
          if (requestedSetting.GetLineOnOff(beamId, out oldLineOnOff))
          {
            resultingSetting.LineSettings[beamId].OnOff = oldLineOnOff;
          }
          else
          {
            oldLineOnOff = startLineOnOff;
          }
          if (resultingSetting.LineSettings[beamId].AllocationIndex != 0)
          {
            if (oldLineOnOff == startLineOnOff)
            {
              resultingSetting.LineSettings[beamId].AllocationIndex += m_AOTFChannels.Count;
            }
            else
            {
              resultingSetting.LineSettings[beamId].AllocationIndex = currentAllocationIndex;
              currentAllocationIndex++;
            }
          }
          else
          {
            resultingSetting.LineSettings[beamId].AllocationIndex = currentAllocationIndex;
            currentAllocationIndex++;
          }
        }
        else
        {
          // A line without a channel is always forced off, whatever was requested.
          resultingSetting.LineSettings[beamId].AllocationIndex = 0;
          resultingSetting.LineSettings[beamId].OnOff = MTBOnOff.Off;
        }

        Double lineIntensity;
        // The requested intensity is copied even for lines that end up without a channel.
        if (requestedSetting.GetLineIntensity(beamId, out lineIntensity))
        {
          resultingSetting.LineSettings[beamId].Intensity = lineIntensity;
        }
      }

      UpdateExecutableSettingsFromLineSettings( resultingSetting );
      
      return result;
    }
    #pragma warning restore 665

    /// <summary>
    /// Execute AOTF settings
    /// </summary>
    /// <param name="targetSetting">AOTf Setting to be executed</param>
    public virtual bool Execute(MTBRTAOTFSetting targetSetting)
    {
      // switch off global AOTF (reduces artefacts without AOTFs ext. On/Off Control)
      var targetAOTFOnOff = targetSetting.OnOff;
      var targetAOTFIntensity = targetSetting.Intensity;

      // Order matters here. The global switch goes off and the attenuator goes down before the
      // channels change, and the attenuator goes up and the switch goes on only after. This way
      // the intermediate states never pass more light than the start or target.
      if (OnOffSwitch != null && targetAOTFOnOff == MTBOnOff.Off)
      {
        OnOffSwitch.SetOnOff(MTBOnOff.Off);
      }

      if (Attenuator != null && targetAOTFIntensity < Attenuator.Intensity)
      {
        Attenuator.SetIntensity(targetAOTFIntensity);
      }

      // The first pass releases every line whose channel is removed or changed, before any line is
      // assigned. Without this, a channel freed by one line could still be bound when another line
      // claims it.
      for (var j = 0; j < m_AOTFLaserLines.Count; j++)
      {
        // Store allocation index
        m_AOTFLaserLines[j].CurrentSetting.AllocationIndex = targetSetting.LineSettings[m_AOTFLaserLines[j].BeamID].AllocationIndex;

        // Enable or disable lines
        if (m_AOTFLaserLines[j].AOTFChannel != null)
        {
          if (targetSetting.LineSettings[m_AOTFLaserLines[j].BeamID].AOTFChannelId != 0)
          {
            //Different AOTFChannel?
            if (targetSetting.LineSettings[m_AOTFLaserLines[j].BeamID].AOTFChannelId != m_AOTFLaserLines[j].AOTFChannel.AOTFChannelId)
            {
              //Yes, switch off LS and no AOTF-Channel
              m_AOTFLaserLines[j].AOTFChannel.ResetAOTFLaserLine();
              m_AOTFLaserLines[j].AOTFChannel = null;
            }
          }
          else
          {
            //Switch OFF past line 
            m_AOTFLaserLines[j].AOTFChannel.ResetAOTFLaserLine();
            m_AOTFLaserLines[j].AOTFChannel = null;
          }
        }
      }
      for (var i = 0; i < m_AOTFLaserLines.Count; i++)
      {
        var targetAOTFLaserLine = m_AOTFLaserLines[i];
        var outputLineSetting = targetSetting.LineSettings[targetAOTFLaserLine.BeamID];

        //switch ON or Line
        if (targetSetting.LineSettings[targetAOTFLaserLine.BeamID].AOTFChannelId != 0)
        {
          //Search for attributes
          for (Int32 j = 0; j < m_AOTFChannels.Count; j++)
          {
            if (m_AOTFChannels[j].AOTFChannelId == outputLineSetting.AOTFChannelId)
            {
              // ChannelSettings is indexed by position j, the same position as in m_AOTFChannels.
              // UpdateExecutableSettingsFromLineSettings builds it with matching keys.
              MTBRTAOTFChannelSetting outputChannelSetting = targetSetting.ChannelSettings[j];
              MTBRTCtrlAOTFChannel targetRtCtrlAotfChannel = m_AOTFChannels[j];

              if (targetAOTFLaserLine.AOTFChannel == null)
              {
                //Just set it
                targetRtCtrlAotfChannel.SetAOTFLaserLine(targetAOTFLaserLine, outputChannelSetting.OnOff, outputChannelSetting.Intensity);

                targetAOTFLaserLine.AOTFChannel = targetRtCtrlAotfChannel;

                break;
              }
              else
              {
                // After the release pass, a line that still holds a channel must hold the target
                // one.
                if (targetAOTFLaserLine.AOTFChannel.AOTFChannelId != targetRtCtrlAotfChannel.AOTFChannelId)
                {
                  throw new Exception("MTBRTCtrlAOTF.Execute: Error in channel allocation algorithm (1)");
                }

                MTBOnOff newOnOff = outputChannelSetting.OnOff;
                Double newIntensity = outputChannelSetting.Intensity;

                if (newOnOff == MTBOnOff.Off)
                  // First switch off the line, later just turn down the intensity (as this produces less flickering)
                  targetRtCtrlAotfChannel.SetOnOff(newOnOff);

                targetRtCtrlAotfChannel.SetIntensity(newIntensity);

                if (newOnOff != MTBOnOff.On) break;

                // First turn up the intensity, and the switch this line on (as this produces less flickering)
                targetRtCtrlAotfChannel.SetOnOff(newOnOff);
                break;
              }
            }
          }
          // A line with a non-zero channel id that matched no configured channel ends up without a
          // channel and throws here.
          if (targetAOTFLaserLine.AOTFChannel == null)
          {
            throw new Exception("MTBRTCtrlAOTF.Execute: Error in channel allocation algorithm (2)");
          }
        }

        // Store new settings of current line to device-internal state
        targetAOTFLaserLine.CurrentSetting.OnOff = outputLineSetting.OnOff;
        targetAOTFLaserLine.CurrentSetting.Intensity = outputLineSetting.Intensity;
        targetAOTFLaserLine.CurrentSetting.ObstructedByMinIntensity = outputLineSetting.ObstructedByMinIntensity;
      }

      // The attenuator is raised here only when the target is at or above the current value.
      // Lowering was already done before the channel changes.
      if (Attenuator != null && targetAOTFIntensity >= Attenuator.Intensity)
      {
        Attenuator.SetIntensity(targetAOTFIntensity);
      }

      if (OnOffSwitch != null && targetAOTFOnOff == MTBOnOff.On)
      {
        OnOffSwitch.SetOnOff(MTBOnOff.On);
      }
      return true;
    }

    /// <summary>
    /// Initializes the component from XML configuration
    /// </summary>
    /// <param name="node">XML node containing component configuration</param>
    /// <param name="toCompare">Correspondending configuration of later initialization (for detection of configuration changes)</param>
    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (node == null)
      {
        return;
      }
      if (Log.IsDebugEnabled)
      {
        Log.Debug("InitFromXML - MTBRTCtrlAOTF");
      }

      // ReSharper disable once PossibleNullReferenceException
      base.InitFromXML(node, toCompare);

      XmlNode attenuatorNode = node["Attenuator"];
      if ( attenuatorNode != null )
      {
        try
        {
          // Read class
          String className = attenuatorNode.Attributes["Class"].InnerXml;
          // The type is loaded by name from the namespace, with the entry assembly's version. The
          // true argument makes a missing type throw, which is reported as a configuration error.
          Assembly thisExe = Assembly.GetEntryAssembly();
          Type classType = Type.GetType(
                      "ZENLELIO.MTB.MicControl." + className + 
                      ", Version=" + thisExe.GetName().Version +
                      ", Culture=neutral, PublicKeyToken=39820acb30580488", true);
          
          m_AOTFAttenuator = (MTBRTCtrlAttenuator)Activator.CreateInstance(classType, null);
          m_AOTFAttenuator.InitFromXML(attenuatorNode, null);

          if (m_AOTFAttenuator.ConfigurationHasChanged)
          {
            ConfigurationHasChanged = true;
          }
        }
        catch (Exception e)
        {
          throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, "MTBRTCtrlAOTF");
        }

      }

      XmlNode onOffSwitchNode = node["OnOffSwitch"];
      if ( onOffSwitchNode != null )
      {
        try
        {
          // Read class
          String className = onOffSwitchNode.Attributes["Class"].InnerXml;
          Assembly thisExe = Assembly.GetEntryAssembly();
          Type classType = Type.GetType(
                      "ZENLELIO.MTB.MicControl." + className + 
                      ", Version=" + thisExe.GetName().Version +
                      ", Culture=neutral, PublicKeyToken=39820acb30580488", true);

          m_AOTFOnOffSwitch = (MTBRTCtrlOnOffSwitch)Activator.CreateInstance(classType, null);
          m_AOTFOnOffSwitch.InitFromXML(onOffSwitchNode, null);

          if (m_AOTFOnOffSwitch.ConfigurationHasChanged)
          {
            ConfigurationHasChanged = true;
          }
        }
        catch (Exception e)
        {
          throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, "MTBRTCtrlAOTF");
        }

      }

      XmlNode aotfChannelsNode = node["AOTFChannels"];
      if ( aotfChannelsNode != null )
      {
        // ReSharper disable once PossibleNullReferenceException
        foreach (XmlNode lsmNode in aotfChannelsNode.SelectNodes("AOTFChannel"))
        {
          try
          {
            // Read class
            // ReSharper disable once PossibleNullReferenceException
            String className = lsmNode.Attributes["Class"].InnerXml;
            Assembly thisExe = Assembly.GetEntryAssembly();
            Type classType = Type.GetType(
                        "ZENLELIO.MTB.MicControl." + className + 
                        ", Version=" + thisExe.GetName().Version +
                        ", Culture=neutral, PublicKeyToken=39820acb30580488", true);
            object[] args = new object[] {LaserModule};
            MTBRTCtrlAOTFChannel aotfChannel   = (MTBRTCtrlAOTFChannel)Activator.CreateInstance(classType, args);
            aotfChannel.InitFromXML(lsmNode, null);

            if (aotfChannel.ConfigurationHasChanged)
            {
              ConfigurationHasChanged = true;
            }
            AddChannel(aotfChannel);
          }
          catch (Exception e)
          {
            throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, "MTBRTCtrlAOTF");
          }
        }
      }

      XmlNode aotfLaserLinesNode = node["AOTFLaserLines"];
      if ( aotfLaserLinesNode != null )
      {
        // ReSharper disable once PossibleNullReferenceException
        foreach (XmlNode aotfLaserLineNode in aotfLaserLinesNode.SelectNodes("AOTFLaserLine"))
        {
          try
          {
            // Read class
            // ReSharper disable once PossibleNullReferenceException
            String className = aotfLaserLineNode.Attributes["Class"].InnerXml;
            Assembly thisExe = Assembly.GetEntryAssembly();
            Type classType = Type.GetType(
                        "ZENLELIO.MTB.MicControl." + className + 
                        ", Version=" + thisExe.GetName().Version +
                        ", Culture=neutral, PublicKeyToken=39820acb30580488", true);
            object[] args = new object[] {LaserModule};
            MTBRTCtrlAOTFLaserLine aotfLaserLine   = (MTBRTCtrlAOTFLaserLine)Activator.CreateInstance(classType, args);
            aotfLaserLine.InitFromXML(aotfLaserLineNode, null);

            if (aotfLaserLine.ConfigurationHasChanged)
            {
              ConfigurationHasChanged = true;
            }
            AddLine(aotfLaserLine);
          }
          catch (Exception e)
          {
            throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, "MTBRTCtrlAOTF");
          }
        }
      }

      XmlNode channelMinIntensityNode = node["ChannelMinIntensity"];
      if (channelMinIntensityNode != null)
      {
        // The value is parsed with the invariant culture so that a '.' decimal point is read the
        // same on every locale.
        m_ChannelMinIntensity = double.Parse(channelMinIntensityNode.InnerXml, CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Init the component (called after config check)
    /// </summary>
    public override void Init()
    {
      if (Log.IsDebugEnabled)
      {
        Log.Debug("Init - MTBRTCtrlAOTF");
      }
      base.Init();

      if (m_AOTFAttenuator != null)
      {
        m_AOTFAttenuator.Init();
      }

      if (m_AOTFOnOffSwitch != null)
      {
        m_AOTFOnOffSwitch.Init();
      }

      for (Int32 i = 0; i < m_AOTFChannels.Count; i++)
      {
        m_AOTFChannels[i].Init();
      }
      for (Int32 i = 0; i < m_AOTFLaserLines.Count; i++)
      {
        m_AOTFLaserLines[i].Init();
      }
    }

    /// <summary>
    /// Init HW (called after successful init from XML)
    /// </summary>
    /// <returns>Success</returns>
    public override Boolean InitFromHardware()
    {
      if ( ! base.InitFromHardware() )
      {
        return false;
      }

      if (m_AOTFAttenuator != null)
      {
        m_AOTFAttenuator.InitFromHardware();
      }

      if (m_AOTFOnOffSwitch != null)
      {
        m_AOTFOnOffSwitch.InitFromHardware();
      }

      for (Int32 i = 0; i < m_AOTFChannels.Count; i++)
      {
        m_AOTFChannels[i].InitFromHardware();
      }

      for (Int32 i = 0; i < m_AOTFLaserLines.Count; i++)
      {
        m_AOTFLaserLines[i].InitFromHardware();
      }
      return true;
    }


    /// <summary>
    /// Finishes initialization
    /// </summary>
    /// <returns>Success</returns>
    public override Boolean FinishInitialization()
    {
      // With a changed configuration, finishing stops before any part is finished or lines are
      // removed.
      if( ConfigurationHasChanged )
      {
        return false;
      }

      if (m_AOTFAttenuator != null)
      {
        m_AOTFAttenuator.FinishInitialization();
      }

      if (m_AOTFOnOffSwitch != null)
      {
        m_AOTFOnOffSwitch.FinishInitialization();
      }

      for (Int32 i = 0; i < m_AOTFChannels.Count; i++)
      {
        m_AOTFChannels[i].FinishInitialization();
      }

      for (Int32 i = 0; i < m_AOTFLaserLines.Count; i++)
      {
        m_AOTFLaserLines[i].FinishInitialization();
      }
      // This runs after the lines have finished, so their ConfigurationHasChanged flags are final.
      RemoveUnavailableLines();

      return true;
    }

    /// <summary>
    /// Wait till execution of last command finished. Called before sending next command to HW
    /// </summary>
    /// <returns>true if ready</returns>
    public override bool IsBusy 
    {
      get
      {
        bool busy = (m_AOTFAttenuator != null ? m_AOTFAttenuator.IsBusy : false) || 
                    (m_AOTFOnOffSwitch != null ? m_AOTFOnOffSwitch.IsBusy : false);
        for (int i = 0; i < m_AOTFChannels.Count; i++)
        {
          busy = busy || m_AOTFChannels[i].IsBusy;
        }
        
        if( busy )
        {
          // Only a busy state is written here. An idle result leaves m_IsBusy unchanged.
          m_IsBusy = BusyState.Busy;
        }

        return busy;
      }
    }

    /// <summary>
    /// Wait till execution of last command is finished. Called before sending next command to HW.
    /// </summary>
    /// <param name="timeout">Maximum time in ms to wait</param>
    /// <returns>Success</returns>
    public override bool WaitReady(int timeout)
    {
      if ( ! IsBusy )
      {
        return true;
      }
      
      Stopwatch timer = Stopwatch.StartNew();
      bool success = true;
      if( m_AOTFAttenuator != null )
      {
        success = m_AOTFAttenuator.WaitReady(timeout);
      }

      if( success && m_AOTFOnOffSwitch != null )
      {
        // All parts share one overall timeout. Each later wait gets what remains, never less than
        // 0.
        int localTimeout = timeout - (int)timer.ElapsedMilliseconds;
        success = m_AOTFOnOffSwitch.WaitReady(localTimeout > 0 ? localTimeout : 0);
      }

      for( int i = 0; success && i < m_AOTFChannels.Count; i++ )
      {
        int localTimeout = timeout - (int)timer.ElapsedMilliseconds;
        success = m_AOTFChannels[i].WaitReady(localTimeout > 0 ? localTimeout : 0);
      }

      // A failed wait still counts as success if nothing is busy anymore.
      return success || !IsBusy;
    }

    /// <summary>
    /// Unitialize the component
    /// </summary>
    public override void Uninitialize()
    {
      // Errors while releasing parts are swallowed. The references are always cleared in finally.
      try
      {
        if (Log.IsDebugEnabled)
        {
          Log.Debug("Uninitialize - MTBRTCtrlAOTFChannelController");
        }

        if (m_AOTFAttenuator != null)
        {
          m_AOTFAttenuator.Uninitialize();
        }
        if (m_AOTFOnOffSwitch != null)
        {
          m_AOTFOnOffSwitch.Uninitialize();
        }
        if (m_AOTFLaserLines != null)
        {
          for (Int32 i = 0; i < m_AOTFLaserLines.Count; i++)
          {
            m_AOTFLaserLines[i].Uninitialize();
          }
        }
        if (m_AOTFChannels != null)
        {
          for (Int32 i = 0; i < m_AOTFChannels.Count; i++)
          {
            m_AOTFChannels[i].Uninitialize();
          }
        }
        if( m_fixedChannelAllocation != null)
        {
          m_fixedChannelAllocation.Clear();
        }
      }
      catch
      { /* ignored */
      }
      finally
      {
        // release references
        m_AOTFLaserLines = null;
        m_AOTFChannels = null;
        m_AOTFAttenuator = null;
        m_AOTFOnOffSwitch = null;
        m_fixedChannelAllocation = null;
      }
    }
  }
}
