using System;
using System.Collections.Generic;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  #region MTBRTAOTFSetting

  /// <summary>
  /// Copy of the base AOTF settings including line settings and a list of rejection filters
  /// </summary>
  public class MTBRTAOTFSetting : ICloneable
  {
    /// <summary>
    /// <para>Common ON/OFF state - the AOTF is output if SART or on.</para>
    /// <para>Can be set to SART start or end modes, although this will actually return start or end
    /// determined by the position.  Rejection bands will also return start or end state.</para>
    /// </summary>
    /// <remarks><para><b>Revision History</b></para><para>
    /// 3.0 - Member added.
    /// 3.3 - Processed "SART" mode.
    /// </para></remarks>
    public MTBOnOff OnOff;

    /// <summary>
    /// Laser intensity - the master intensity copied to all line settings
    /// </summary>
    /// <remarks><para><b>Revision History</b></para><para>
    /// 3.0 - Member added.
    /// </para></remarks>
    public double Intensity;

    /// <summary>
    /// Line Settings for AOTF.  Key is a line identifier, ie. "488", "Helium-Neon".
    /// </summary>
    /// <remarks><para><b>Revision History</b></para><para>
    /// 3.0 - Member added.
    /// 3.3 - Made public.
    /// </para></remarks>
    public SortedList<string, MTBRTAOTFLaserLineSetting> LineSettings = new SortedList<string, MTBRTAOTFLaserLineSetting>();

    /// <summary>
    /// Channel Settings for AOTF.  Key is an integer channel index.
    /// </summary>
    /// <remarks><para><b>Revision History</b></para><para>
    /// 3.0 - Member added.
    /// 3.3 - Made public.
    /// </para></remarks>
    public SortedList<int, MTBRTAOTFChannelSetting> ChannelSettings = new SortedList<int, MTBRTAOTFChannelSetting>();

    /// <summary>
    /// Default empty constructor - fills in default setting objects.
    /// </summary>
    /// <remarks><para><b>Revision History</b></para><para>
    /// 3.0 - Method implemented.
    /// </para></remarks>
    public MTBRTAOTFSetting()
    {
      // Defaults are on at full intensity of 100, with both setting lists empty.
      OnOff = MTBOnOff.On;
      Intensity = 100;
    }

    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="other"> The other object to copy. </param>
    /// <remarks><para><b>Revision History</b></para><para>
    /// 3.0 - Method implemented.
    /// </para></remarks>
    public MTBRTAOTFSetting(MTBRTAOTFSetting other)
    {
      OnOff = other.OnOff;
      Intensity = other.Intensity;

      // strong copy
      foreach (var ls in other.LineSettings)
      {
        // The lists start empty in a new object, so Add cannot meet a duplicate key here; a null
        // value in the source would throw on Clone.
        this.LineSettings.Add(ls.Key, (MTBRTAOTFLaserLineSetting)ls.Value.Clone());
      }
      foreach (var cs in other.ChannelSettings)
      {
        this.ChannelSettings.Add(cs.Key, (MTBRTAOTFChannelSetting)cs.Value.Clone());
      }
    }

    /// <summary>
    /// ICloneable method.
    /// </summary>
    /// <returns> Copy of the AOTFSetting. </returns>
    /// <remarks><para><b>Revision History</b></para><para>
    /// 3.0 - Method implemented.
    /// </para></remarks>
    public virtual object Clone()
    {
      // Clone goes through the copy constructor, so it makes the same deep copy of both setting
      // lists.
      MTBRTAOTFSetting AOTFSet = new MTBRTAOTFSetting(this);
      return AOTFSet;
    }
  } // MTBRTAOTFSetting
  #endregion  
} // ZENLELIO.MTB.MicControl
