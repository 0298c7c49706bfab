/*
 * Binds the generic Can29Stands control classes to one stand type. Most classes here only pass the
 * device to their Can29Stands base, so those components get all their behaviour from the base. The
 * device class sets its application name define and fills a table of statistics names. It turns
 * statistics on for certain firmware versions, and only after base hardware initialization
 * succeeds. The microscope manager sets descriptor IDs and entry numbers in its constructor and
 * enables version-dependent flags before the base initialization runs. It also maps those entries
 * of one main descriptor to MTB descriptor/entry pairs.
 */
using System.Linq;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  // *****************************************************************************
  public class MTBCtrlReflectorChangerAxioImagerZ2 : MTBCtrlReflectorChangerCan29Stands
  {
    /// <summary>
    /// Only passes the device to the Can29Stands reflector changer base. This stand gets its own
    /// reflector changer type, and all of its behaviour is inherited.
    /// </summary>
    public MTBCtrlReflectorChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlReflectorChangerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlObjectiveChangerAxioImagerZ2 : MTBCtrlObjectiveChangerCan29Stands
  {
    /// <summary>
    /// Derives from the dedicated objective changer base, not the plain changer base that most
    /// changers in this file use.
    /// </summary>
    public MTBCtrlObjectiveChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlObjectiveChangerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlTubeShutterAxioImagerZ2 : MTBCtrlShutterCan29Stands
  {
    /// <summary>
    /// The tube, RL and TL shutters share one shutter base and add nothing. Only their types tell
    /// them apart.
    /// </summary>
    public MTBCtrlTubeShutterAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlTubeShutterAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlRLShutterAxioImagerZ2 : MTBCtrlShutterCan29Stands
  {
    public MTBCtrlRLShutterAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlRLShutterAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlTLShutterAxioImagerZ2 : MTBCtrlShutterCan29Stands
  {
    public MTBCtrlTLShutterAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlTLShutterAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlRLVirtualFilterChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    /// <summary>
    /// Uses the same plain changer base as the filter wheels below. Nothing in this class separates
    /// the virtual changer from the real ones.
    /// </summary>
    public MTBCtrlRLVirtualFilterChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlRLVirtualFilterChangerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlRLFilterChanger1AxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrlRLFilterChanger1AxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlRLFilterChanger1AxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlRLFilterChanger2AxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrlRLFilterChanger2AxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlRLFilterChanger2AxioImagerZ2


  // *****************************************************************************
  public class MTBCtrlTLVirtualFilterChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrlTLVirtualFilterChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlTLVirtualFilterChangerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlTLFilterChanger1AxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrlTLFilterChanger1AxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlTLFilterChanger1AxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlTLFilterChanger2AxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrlTLFilterChanger2AxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlTLFilterChanger2AxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlFLAttenuatorAxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    /// <summary>
    /// Unlike the RL and TL attenuators further down, which derive from the servo base, this
    /// attenuator derives from the changer base.
    /// </summary>
    public MTBCtrlFLAttenuatorAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlFLAttenuatorAxioImagerZ2


  // *****************************************************************************
  public class MTBCtrlCondenserContrastChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrlCondenserContrastChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlCondenserContrastChangerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlDICChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrlDICChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlDICChangerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlOptovarChangerAxioImagerZ2 : MTBCtrlOptovarChangerCan29Stands
  {
    /// <summary>
    /// Derives from the optovar changer base rather than the plain changer base.
    /// </summary>
    public MTBCtrlOptovarChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlOptovarChangerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlLampChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrlLampChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlLampChangerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlCondenserFrontLensChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrlCondenserFrontLensChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlCondenserFrontLensChangerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlInfinitySpacePortChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrlInfinitySpacePortChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlInfinitySpacePortChangerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrl2TVVisualCameraChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrl2TVVisualCameraChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrl2TVVisualCameraChangerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrl2TVCamerasChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrl2TVCamerasChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrl2TVCamerasChangerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlTLPortLSMChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrlTLPortLSMChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlTLPortLSMChangerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlRLPortLSMChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrlRLPortLSMChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlRLPortLSMChangerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlRLTLSwitchAxioImagerZ2 : MTBCtrlRLTLSwitchCan29Stands
  {
    /// <summary>
    /// Uses the RL/TL switch base, so it inherits that class's switching behaviour, not a plain
    /// changer's.
    /// </summary>
    public MTBCtrlRLTLSwitchAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlRLTLSwitchAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlRLExtFilterWheelChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
  {
    public MTBCtrlRLExtFilterWheelChangerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  }

  // *****************************************************************************
  public class MTBCtrlDeviceAxioImagerZ2 : MTBCtrlDeviceCan29Stands
  {
    #region Construction

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="root">Root node.</param>
    public MTBCtrlDeviceAxioImagerZ2(MTBCtrlRoot root)
      : base(root)
    {
      // This is assigned after the base constructor has run, so it takes effect over any value the
      // base set. The vario Z device below uses the same base with a different define.
      m_ApplicationNameDefine = "IM2";

      // Maps numeric statistics keys to readable component names for this stand. All 37 keys are
      // multiples of 256, from 256 up to 16896, with gaps such as 1024 and 4096 left out.
      m_StatisticsDeviceNames.Add(256, "Reflector Changer");
      m_StatisticsDeviceNames.Add(512, "Nosepiece Changer");
      m_StatisticsDeviceNames.Add(768, "CDIC Changer");
      m_StatisticsDeviceNames.Add(1280, "RL Filter Backwheel");
      m_StatisticsDeviceNames.Add(1536, "RL Filter Frontwheel");
      m_StatisticsDeviceNames.Add(1792, "RL Aperture Changer");
      m_StatisticsDeviceNames.Add(2048, "RL Field Diaphragm Servo");
      m_StatisticsDeviceNames.Add(2304, "RL Aperture Servo");
      m_StatisticsDeviceNames.Add(2816, "TL Filter Backwheel");
      m_StatisticsDeviceNames.Add(3072, "TL Filter Frontwheel");
      m_StatisticsDeviceNames.Add(3328, "TL Attenuator Servo");
      m_StatisticsDeviceNames.Add(3584, "TL Field Diaphragm Servo");
      m_StatisticsDeviceNames.Add(3840, "Focus");
      m_StatisticsDeviceNames.Add(4608, "Tubelens Changer");
      m_StatisticsDeviceNames.Add(4864, "Tube Shutter Changer");
      m_StatisticsDeviceNames.Add(5120, "Sideport Changer");
      m_StatisticsDeviceNames.Add(7424, "RL Shutter");
      m_StatisticsDeviceNames.Add(7680, "TL Shutter");
      m_StatisticsDeviceNames.Add(8448, "RL-FL Attenuator");
      m_StatisticsDeviceNames.Add(8704, "Condenser Changer");
      m_StatisticsDeviceNames.Add(8960, "Condenser Aperture Servo");
      m_StatisticsDeviceNames.Add(9216, "Condenser Front Lens Changer");
      m_StatisticsDeviceNames.Add(9728, "X-Axis");
      m_StatisticsDeviceNames.Add(9984, "Y-Axis");
      m_StatisticsDeviceNames.Add(10752, "TL LSM Port");
      m_StatisticsDeviceNames.Add(11008, "RL LSM Port");
      m_StatisticsDeviceNames.Add(11264, "RL LSM Diaphragm");
      m_StatisticsDeviceNames.Add(11776, "2TV Prism Changer");
      m_StatisticsDeviceNames.Add(12032, "2TV Slider Changer");
      m_StatisticsDeviceNames.Add(12288, "2TV Shutter");
      m_StatisticsDeviceNames.Add(12800, "Lamp Mirror Changer");
      m_StatisticsDeviceNames.Add(13056, "CDIC Rotation Servo");
      m_StatisticsDeviceNames.Add(13312, "CDIC Fine Tune Servo");
      m_StatisticsDeviceNames.Add(13568, "Tirf/Frap Beamsplitter");
      m_StatisticsDeviceNames.Add(13824, "HXP Shutter");
      m_StatisticsDeviceNames.Add(14080, "DIC Changer");
      m_StatisticsDeviceNames.Add(16896, "RL Filter Changer");
    }

    /// <summary>
    /// Init from hardware.
    /// </summary>
    /// <returns>Success = true.</returns>
    public override bool InitFromHardware()
    {
      // Base initialization runs first. If it fails, false is returned at once and this method
      // leaves the statistics flag untouched.
      if (!base.InitFromHardware())
        return false;
      // Both version ranges are open at each end. For example, 4.06 and 4.6 enable statistics,
      // while 4.0, 4.52 and any value from 5.0 upward do not.
      if ((ApplicationVersion > 4.053 && ApplicationVersion < 4.5) ||
          (ApplicationVersion > 4.553 && ApplicationVersion < 5.0))
      {
        // The flag is only ever set to true here. Outside the ranges it keeps whatever value it
        // had after the base call.
        m_HasStatistics = true;
      }

      return true;
    }

    #endregion "Construction"
  } // MTBCtrlDeviceAxioImagerZ2

  // ***************************************************************************
  public class MTBCtrlDeviceAxioImagerVarioZ : MTBCtrlDeviceCan29Stands
  {
    #region Construction

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="root">Root node.</param>
    public MTBCtrlDeviceAxioImagerVarioZ(MTBCtrlRoot root)
      : base(root)
    {
      // Differs from the Z2 device only in this define. It adds no statistics names and no version
      // check, so its statistics state is whatever the base leaves.
      m_ApplicationNameDefine = "IVZ";
    }

    #endregion "Construction"
  } // MTBCtrlDeviceAxioImagerVarioZ

  // *****************************************************************************
  public class MTBCtrlFocusAxioImagerZ2 : MTBCtrlFocusCan29Stands
  {
    /// <summary>
    /// Focus drive for this stand, with all behaviour inherited from the Can29Stands focus class.
    /// </summary>
    public MTBCtrlFocusAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlFocusAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlRLHalogenLampAxioImagerZ2 : MTBCtrlLampCan29Stands
  {
    public MTBCtrlRLHalogenLampAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlRLHalogenLampAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlTLHalogenLampAxioImagerZ2 : MTBCtrlLampCan29Stands
  {
    public MTBCtrlTLHalogenLampAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlTLHalogenLampAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlRLLEDLampAxioImagerZ2 : MTBCtrlLampCan29Stands
  {
    public MTBCtrlRLLEDLampAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
      // Assigned after the base constructor, so it overrides any lamp type the base sets. The
      // halogen lamp classes above leave that field as the base sets it.
      m_LampType = MTBLampType.LED;
    }
  } // MTBCtrlRLLEDLampAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlTLLEDLampAxioImagerZ2 : MTBCtrlLampCan29Stands
  {
    public MTBCtrlTLLEDLampAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
      // Same override as in the RL LED lamp. This field is the only thing that separates the two
      // LED classes from the halogen ones.
      m_LampType = MTBLampType.LED;
    }
  } // MTBCtrlTLLEDLampAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlMicroscopeManagerAxioImagerZ2 : MTBCtrlMicroscopeManagerCan29Stands
  {
    public MTBCtrlMicroscopeManagerAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
      // Turns load/work coupling on for this stand. Its entry number is set a few lines below.
      m_HasLoadWorkCoupling = true;
      // Both descriptor IDs are 4876, the same main descriptor that MainToMTBDescriptor checks
      // for. Focus and light manager entries therefore share one descriptor.
      m_FocusDescriptorID = 4876;
      m_LightmanagerDescriptorID = 4876;
      // Each entry number set here also appears as a case label in MainToMTBDescriptor. If a
      // number changes here but not in the matching case, that entry falls back to the base
      // mapping.
      m_ParfocalCorrectionEntryNr = 171;
      m_DazzleProtectionEntryNr = 130;
      m_ContrastManagerEntryNr = 134;
      m_ContrastManagerEventsEntryNr = 135;
      m_LightManagerEntryNr = 133;
      m_LightManagerFix3200KEntryNr = 140;
      m_LoadWorkCouplingEntryNr = 139;
      m_ParcentralCorrectionEntryNr = 173;
      m_ParcentralSilentModeEntryNr = 174;
      m_ObjectiveCorrFocusCorrectionEntryNr = 155;
      // This is set unconditionally. The related m_HasObjectiveCorrFocusCorrectionEntry flag is
      // set only for certain versions in InitFromHardware.
      m_HasObjectiveCorrFocusCorrection = true;
    }

    /// <summary>
    /// Init from hardware.
    /// </summary>
    /// <returns>Success = true.</returns>
    public override bool InitFromHardware()
    {
      // These flags are set before the base call, so they are already in place while the base
      // initializes. If the base fails, they stay set even though false is returned. The test has
      // three open ranges against float literals. For example, 4.05 and 5.6 enable parcentral
      // correction, while 4.5 and 5.52 do not.
      if ((m_Device.ApplicationVersion > 4.041f && m_Device.ApplicationVersion < 4.5f) ||
          (m_Device.ApplicationVersion > 4.541f && m_Device.ApplicationVersion < 5.0f) ||
         (m_Device.ApplicationVersion > 5.524f && m_Device.ApplicationVersion < 6.0f))
      {
        m_HasParcentralCorrection = true;
        m_HasParcentralCorrectionSilentMode = true;
      }
      // This test has two ranges and no 5.x range. For example, 4.07 enables the entry, while 4.06
      // and 5.6 do not.
      if ((m_Device.ApplicationVersion > 4.063f && m_Device.ApplicationVersion < 4.5f) ||
          (m_Device.ApplicationVersion > 4.563f && m_Device.ApplicationVersion < 5.0f))
      {
        m_HasObjectiveCorrFocusCorrectionEntry = true;
      }
      // The base result is passed straight through: false from the base gives false here.
      if (!base.InitFromHardware())
        return false;
      return true;
    }

    /// <summary>
    /// Main to MTB descriptor.
    /// </summary>
    /// <param name="mainDescriptor">Main descriptor.</param>
    /// <param name="mainEntry">Main entry.</param>
    /// <param name="mtbDescriptor">MTB descriptor.</param>
    /// <param name="mtbEntry">MTB entry.</param>
    protected override void MainToMTBDescriptor(short mainDescriptor, byte mainEntry, out short mtbDescriptor, out byte mtbEntry)
    {
      // The base mapping is computed first, so every pair not matched below keeps it. The switch
      // overwrites both outputs only for the listed entries of descriptor 4876.
      base.MainToMTBDescriptor(mainDescriptor, mainEntry, out mtbDescriptor, out mtbEntry);
      // Only this main descriptor, the one used for the focus and light manager IDs, is remapped.
      // For example, entry 171 under any other descriptor keeps the base result.
      if (mainDescriptor == 4876)
      {
        // Example: (4876, 134) gives (4608, 18), while (4876, 200) matches no case and returns the
        // base mapping unchanged. Entries 171, 139, 173, 174 and 155 map to descriptor 4352, and
        // the others map to 4608.
        switch (mainEntry)
        {
          // Parfocal correction entry, as set in the constructor.
          case 171:
            {
              mtbDescriptor = 4352;
              mtbEntry = 64;
              break;
            }
          // Dazzle protection entry.
          case 130:
            {
              mtbDescriptor = 4608;
              mtbEntry = 17;
              break;
            }
          // Contrast manager entry, which maps next to its events entry below (18, then 19).
          case 134:
            {
              mtbDescriptor = 4608;
              mtbEntry = 18;
              break;
            }
          case 135:
            {
              mtbDescriptor = 4608;
              mtbEntry = 19;
              break;
            }
          // Light manager entry. It shares descriptor 4608 with the LightManagerFix3200K entry
          // that follows.
          case 133:
            {
              mtbDescriptor = 4608;
              mtbEntry = 32;
              break;
            }
          case 140:
            {
              mtbDescriptor = 4608;
              mtbEntry = 33;
              break;
            }
          // Load/work coupling entry.
          case 139:
            {
              mtbDescriptor = 4352;
              mtbEntry = 49;
              break;
            }
          // Parcentral correction entry. Its MTB entry of 144 lies one above that of the silent
          // mode entry, which reverses the order of their main entries (173, 174).
          case 173:
            {
              mtbDescriptor = 4352;
              mtbEntry = 144;
              break;
            }
          case 174:
            {
              mtbDescriptor = 4352;
              mtbEntry = 143;
              break;
            }
          // Objective corr focus correction entry, the one whose availability InitFromHardware
          // gates by version.
          case 155:
            {
              mtbDescriptor = 4352;
              mtbEntry = 52;
              break;
            }
        }
      }
    }
  } // MTBCtrlMicroscopeManagerAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlServoAxioImagerZ2 : MTBCtrlServoCan29Stands
  {
    /// <summary>
    /// Generic servo for this stand. The specific field stop, aperture stop, attenuator and DIC
    /// servos below use the same base and add nothing.
    /// </summary>
    public MTBCtrlServoAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlServoAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlRLFieldStopAxioImagerZ2 : MTBCtrlServoCan29Stands
  {
    public MTBCtrlRLFieldStopAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlRLFieldStopAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlTLFieldStopAxioImagerZ2 : MTBCtrlServoCan29Stands
  {
    public MTBCtrlTLFieldStopAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlTLFieldStopAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlCondenserApertureStopAxioImagerZ2 : MTBCtrlServoCan29Stands
  {
    public MTBCtrlCondenserApertureStopAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlCondenserApertureStopAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlRLApertureStopAxioImagerZ2 : MTBCtrlServoCan29Stands
  {
    public MTBCtrlRLApertureStopAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlRLApertureStopAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlRLAttenuatorAxioImagerZ2 : MTBCtrlServoCan29Stands
  {
    /// <summary>
    /// The RL and TL attenuators derive from the servo base, unlike the FL attenuator above, which
    /// uses the changer base.
    /// </summary>
    public MTBCtrlRLAttenuatorAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlRLAttenuatorAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlTLAttenuatorAxioImagerZ2 : MTBCtrlServoCan29Stands
  {
    public MTBCtrlTLAttenuatorAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlTLAttenuatorAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlDICAzimuthServoAxioImagerZ2 : MTBCtrlServoCan29Stands
  {
    /// <summary>
    /// DIC azimuth and shift servos are separate types on the same servo base and inherit all of
    /// their behaviour.
    /// </summary>
    public MTBCtrlDICAzimuthServoAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlDICAzimuthServoAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlDICShiftServoAxioImagerZ2 : MTBCtrlServoCan29Stands
  {
    public MTBCtrlDICShiftServoAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlDICShiftServoAxioImagerZ2

  // *****************************************************************************
  public class MTBCtrlStageAxioImagerZ2 : MTBCtrlStageCan29Stands
  {
    /// <summary>
    /// Stage for this stand, with all behaviour inherited from the Can29Stands stage class.
    /// </summary>
    public MTBCtrlStageAxioImagerZ2(MTBCtrlDevice device)
      : base(device)
    {
    }
  } // MTBCtrlStageAxioImagerZ2
} // ZENLELIO.MTB.MicControl
