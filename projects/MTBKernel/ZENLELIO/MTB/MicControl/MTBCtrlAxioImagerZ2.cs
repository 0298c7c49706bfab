/*
 * Fits a set of shared base controls to one microscope stand by deriving a named class for each
 * component. Most classes only pass their constructor arguments to a matching Can29Stands base and
 * add nothing else. Real behaviour sits in three places. The microscope manager constructor fills
 * in descriptor and entry numbers, and its MainToMTBDescriptor override rewrites some of those
 * pairs after the base has computed a default. The two device classes each set an application name
 * define in their constructor. The manager's constructor and its override repeat the same numbers,
 * so editing one does not update the other.
 */
namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlChangerElementAxioImagerZ2 : MTBCtrlChangerElementCan29Stands
  {
    /// <summary>
    /// Passes changer and position unchanged to the base. This overload builds the element without
    /// a descriptor table.
    /// </summary>
    public MTBCtrlChangerElementAxioImagerZ2(MTBCtrlChanger changer, int position) : base (changer,position)
    {}

    /// <summary>
    /// Same as the two-argument constructor, but it also forwards the Hashtable of descriptors to
    /// the base. This class never reads the table or holds its own reference to it.
    /// </summary>
    public MTBCtrlChangerElementAxioImagerZ2(MTBCtrlChanger changer, int position, System.Collections.Hashtable descriptors) : base (changer,position, descriptors)
    {}

  };

    public class MTBCtrlStageAxisAxioImagerZ2 : MTBCtrlStageAxisCan29Stands
    {
        /// <summary>
        /// axisNum goes to the base as it is. No range check happens in this class.
        /// </summary>
        public MTBCtrlStageAxisAxioImagerZ2(MTBCtrlDevice device, int axisNum) : base(device, axisNum)
        {
        }
    }

    public class MTBCtrlFocusAxioImagerZ2 : MTBCtrlFocusCan29Stands
    {
        public MTBCtrlFocusAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {
        }
    }

    public class MTBCtrlMicroscopeManagerAxioImagerZ2 : MTBCtrlMicroscopeManagerCan29Stands
    {
        /// <summary>
        /// Assigns the inherited descriptor and entry fields for this stand. Focus and light
        /// manager both use descriptor 4876. The six entry numbers are exactly the mainEntry cases
        /// that the override remaps under that descriptor.
        /// </summary>
        public MTBCtrlMicroscopeManagerAxioImagerZ2(MTBCtrlDevice device)  : base(device)
        {
            m_FocusDescriptorID                     = 4876;
            m_LightmanagerDescriptorID              = 4876;
            m_ParfocalCorrectionEntryNr             = 171;
            m_DazzleProtectionEntryNr				= 130;
            m_ContrastManagerEntryNr                = 134;
            m_ContrastManagerEventsEntryNr          = 135;
            m_LightManagerEntryNr                   = 133;
            m_LightManagerFix3200KEntryNr           = 140;
        }

        /// <summary>
        /// Turns a (descriptor, entry) pair into the pair used onward. The base computes the
        /// default, and only pairs under descriptor 4876 with one of six listed entries are
        /// replaced. Example: for (4876, 134) the base fills in its result, then the inner case
        /// overwrites it with 4608 and 18. For (4876, 100), or any descriptor other than 4876, the
        /// base result comes back untouched.
        /// </summary>
        protected override void MainToMTBDescriptor(short mainDescriptor, byte mainEntry, out short mtbDescriptor, out byte mtbEntry)
        {
            // The base call must stay first. It assigns both out parameters, which C# requires on
            // every path, including the paths where neither switch matches. Moving it after the
            // switch would overwrite the special cases with the base defaults.
            base.MainToMTBDescriptor(mainDescriptor, mainEntry, out mtbDescriptor, out mtbEntry);       // overriden function so we first setup a default, then work on special cases

            switch ( mainDescriptor)
            {
                case 4876:
                    // The inner switch has no default branch, so an entry not listed here keeps
                    // the base mapping.
                    switch ( mainEntry)
                    {
                        // Entry 171 is the only one sent to descriptor 4352. The other five go to
                        // 4608 with the distinct entries 17, 18, 19, 32 and 33. A new case that
                        // reused one of those output pairs would make two inputs indistinguishable
                        // downstream.
                        case 171: mtbDescriptor = 4352; mtbEntry = 64; break;
                        case 130: mtbDescriptor = 4608; mtbEntry = 17; break;
                        case 134: mtbDescriptor = 4608; mtbEntry = 18; break;
                        case 135: mtbDescriptor = 4608; mtbEntry = 19; break;
                        case 133: mtbDescriptor = 4608; mtbEntry = 32; break;
                        case 140: mtbDescriptor = 4608; mtbEntry = 33; break;
                    }
                    break;
            }
        }
    };

    /// <summary>
    /// Axio Imager Z2 device.
    /// </summary>
    public class MTBCtrlDeviceAxioImagerZ2 : MTBCtrlDeviceCan29Stands
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MTBCtrlDeviceAxioImagerZ2"/> class.
        /// </summary>
        /// <param name="root">Root device.</param>
        public MTBCtrlDeviceAxioImagerZ2(MTBCtrlRoot root)
            : base(root)
        {
            // Application name.
            m_ApplicationNameDefine = "IM2"; // NOTE: The application name is not corresponding to the name of the microscope. 
        }
    };


  /// <summary>
  /// Axio Imager Vario Z device.
  /// </summary>
  public class MTBCtrlDeviceAxioImagerVarioZ : MTBCtrlDeviceCan29Stands
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MTBCtrlDeviceAxioImagerVarioZ"/> class.
    /// </summary>
    /// <param name="root">Root device.</param>
    public MTBCtrlDeviceAxioImagerVarioZ(MTBCtrlRoot root)
      : base(root)
    {
      // Application name.
      m_ApplicationNameDefine = "IVZ"; // NOTE: The application name is not corresponding to the name of the microscope. 
    }
  };

    /// <summary>
    /// The reflector changer has its own base rather than the generic changer base, so any
    /// reflector-specific behaviour comes from that base.
    /// </summary>
    public class MTBCtrlReflectorChangerAxioImagerZ2 : MTBCtrlReflectorChangerCan29Stands
    {
        /// <summary>
        /// Constructor for the RLTurret on a Axio Imager Z2
        /// </summary>
        /// <param name="device">Pointer to the device container</param>
        public MTBCtrlReflectorChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {
        }
    }

    /// <summary>
    /// Like the reflector changer, the objective changer derives from a dedicated base and only
    /// forwards the device.
    /// </summary>
    public class MTBCtrlObjectiveChangerAxioImagerZ2 : MTBCtrlObjectiveChangerCan29Stands
    {
        /// <summary>
        /// Constructor for the ObjectiveChanger on a Axio Imager Z2
        /// </summary>
        /// <param name="device">Pointer to the device container</param>
        public MTBCtrlObjectiveChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {
        }
    }

    /// <summary>
    /// The three shutter classes share one base and differ only in their class type, which is the
    /// only thing that tells them apart in this code.
    /// </summary>
    public class MTBCtrlTubeShutterAxioImagerZ2 : MTBCtrlShutterCan29Stands
    {
        public MTBCtrlTubeShutterAxioImagerZ2(MTBCtrlDevice device) : base(device) 
        {
        }
    };

    public class MTBCtrlRLShutterAxioImagerZ2: MTBCtrlShutterCan29Stands
    {
        public MTBCtrlRLShutterAxioImagerZ2(MTBCtrlDevice device) : base(device) 
        {
        }

    };

    public class MTBCtrlTLShutterAxioImagerZ2 : MTBCtrlShutterCan29Stands
    {
        public MTBCtrlTLShutterAxioImagerZ2(MTBCtrlDevice device) : base(device) 
        {
        }
    };

    /// <summary>
    /// From here through the external filter wheel, each class derives from the generic changer
    /// base, apart from the optovar changer and the switch. They add no code, so positions and
    /// movement all come from the base.
    /// </summary>
    public class MTBCtrlRLVirtualFilterChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlRLVirtualFilterChangerAxioImagerZ2 (MTBCtrlDevice device) : base (device)
        {
        }
    }

    public class MTBCtrlRLFilterChanger1AxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlRLFilterChanger1AxioImagerZ2 (MTBCtrlDevice device) : base (device)
        {
        }
    }

    public class MTBCtrlRLFilterChanger2AxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlRLFilterChanger2AxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlTLVirtualFilterChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlTLVirtualFilterChangerAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlTLFilterChanger1AxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlTLFilterChanger1AxioImagerZ2(MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlTLFilterChanger2AxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlTLFilterChanger2AxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlFLAttenuatorAxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlFLAttenuatorAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlCondenserContrastChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlCondenserContrastChangerAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlDICChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlDICChangerAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    /// <summary>
    /// The optovar changer uses a dedicated base instead of the generic changer base used by its
    /// neighbours.
    /// </summary>
    public class MTBCtrlOptovarChangerAxioImagerZ2 : MTBCtrlOptovarChangerCan29Stands
    {
        public MTBCtrlOptovarChangerAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlLampChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlLampChangerAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlCondenserFrontLensChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlCondenserFrontLensChangerAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlInfinitySpacePortChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlInfinitySpacePortChangerAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrl2TVVisualCameraChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrl2TVVisualCameraChangerAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrl2TVCamerasChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrl2TVCamerasChangerAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlTLPortLSMChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlTLPortLSMChangerAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlRLPortLSMChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlRLPortLSMChangerAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    /// <summary>
    /// The switch class has its own base, unlike the surrounding changers.
    /// </summary>
    public class MTBCtrlRLTLSwitchAxioImagerZ2 : MTBCtrlRLTLSwitchCan29Stands
    {
        public MTBCtrlRLTLSwitchAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlRLExtFilterWheelChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlRLExtFilterWheelChangerAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    /// <summary>
    /// The stage forwards only the device. The per-axis objects are the separate stage axis class
    /// above, which also takes an axis number.
    /// </summary>
    public class MTBCtrlStageAxioImagerZ2 : MTBCtrlStageCan29Stands
    {
        public MTBCtrlStageAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    /// <summary>
    /// The two halogen lamp classes share the lamp base and differ only by type.
    /// </summary>
    public class MTBCtrlRLHalogenLampAxioImagerZ2 : MTBCtrlLampCan29Stands
    {
        public MTBCtrlRLHalogenLampAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlTLHalogenLampAxioImagerZ2 : MTBCtrlLampCan29Stands
    {
        public MTBCtrlTLHalogenLampAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    /// <summary>
    /// This and the following classes all derive from the servo base. They cover field stops,
    /// aperture stops, attenuators and the DIC servos, and each only forwards the device.
    /// </summary>
    public class MTBCtrlServoAxioImagerZ2 : MTBCtrlServoCan29Stands
    {
        public MTBCtrlServoAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlRLFieldStopAxioImagerZ2 : MTBCtrlServoCan29Stands
    {
        public MTBCtrlRLFieldStopAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlTLFieldStopAxioImagerZ2 : MTBCtrlServoCan29Stands
    {
        public MTBCtrlTLFieldStopAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlCondenserApertureStopAxioImagerZ2 : MTBCtrlServoCan29Stands
    {
        public MTBCtrlCondenserApertureStopAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlRLApertureStopAxioImagerZ2 : MTBCtrlServoCan29Stands
    {
        public MTBCtrlRLApertureStopAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    // variable neutral density filter
    public class MTBCtrlRLAttenuatorAxioImagerZ2 : MTBCtrlServoCan29Stands
    {
        /// <summary>
        /// Despite the attenuator name, this class derives from the servo base, not the changer
        /// base used by the attenuator class further up.
        /// </summary>
        public MTBCtrlRLAttenuatorAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlTLAttenuatorAxioImagerZ2 : MTBCtrlServoCan29Stands
    {
        public MTBCtrlTLAttenuatorAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    /// <summary>
    /// The azimuth and shift servos share the servo base and differ only in their class type.
    /// </summary>
    public class MTBCtrlDICAzimuthServoAxioImagerZ2 : MTBCtrlServoCan29Stands
    {
        public MTBCtrlDICAzimuthServoAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }

    public class MTBCtrlDICShiftServoAxioImagerZ2 : MTBCtrlServoCan29Stands
    {
        public MTBCtrlDICShiftServoAxioImagerZ2 (MTBCtrlDevice device) : base (device) {}
    }
}
