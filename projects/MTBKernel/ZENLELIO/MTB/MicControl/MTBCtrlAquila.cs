/*
 * Binds each component of one microscope stand family to the matching Can29Stands base class:
 * servos, stops, focus, stage and axes, changers, shutters, switch and the device itself. Every
 * constructor passes its arguments on unchanged and no class adds members, so all behaviour lives
 * in the base classes. Only the device constructor does more: it sets an application name code
 * after the base has run. Callers choose the concrete class, and hand in the device, changer, axis
 * number or descriptor table that each component needs.
 */
using System.Collections;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Generic servo for this stand; all servo logic comes from MTBCtrlServoCan29Stands.
    /// </summary>
    public class MTBCtrlServoAquila : MTBCtrlServoCan29Stands
    {

        #region construction, destruction
		public MTBCtrlServoAquila(MTBCtrlDevice device) :
			base(device)
		{
		}
        #endregion construction, destruction

    }

    /// <summary>
    /// The reflected-light field stop uses the plain servo base, so it moves exactly like any other
    /// servo here.
    /// </summary>
    public class MTBCtrlRLFieldStopAquila : MTBCtrlServoCan29Stands
    {

        #region construction, destruction
		public MTBCtrlRLFieldStopAquila(MTBCtrlDevice device):
			base(device)
		{
		}
        #endregion construction, destruction

    }

    /// <summary>
    /// The condenser aperture stop also has no behaviour of its own beyond the shared servo base.
    /// </summary>
    public class MTBCtrlCondenserApertureStopAquila : MTBCtrlServoCan29Stands
    {

        #region construction, destruction
		public MTBCtrlCondenserApertureStopAquila(MTBCtrlDevice device):
			base(device)
		{
		}
        #endregion construction, destruction

    }

    /// <summary>
    /// Same servo base as the stops above; the device is forwarded unchanged.
    /// </summary>
    public class MTBCtrlRLApertureStopAquila : MTBCtrlServoCan29Stands
    {
        public MTBCtrlRLApertureStopAquila(MTBCtrlDevice device) :
            base(device)
        {
        }
    }

    /// <summary>
    /// Focus drive with a dedicated focus base rather than the servo base.
    /// </summary>
    public class MTBCtrlFocusAquila : MTBCtrlFocusCan29Stands
    {

        #region construction, destruction
		public MTBCtrlFocusAquila(MTBCtrlDevice device) :
			base(device)
		{
		}

        #endregion construction, destruction
    }

    // -------------------------------------------------------------------------
    // MTBCtrlDevice
    // -------------------------------------------------------------------------
    public class MTBCtrlDeviceAquila : MTBCtrlDeviceCan29Stands
    {

        #region construction, destruction
		/// <summary>
		/// Root object of this stand's component tree; the other constructors in this file receive
		/// an MTBCtrlDevice.
		/// </summary>
		public MTBCtrlDeviceAquila(MTBCtrlRoot root) :
			base(root)
		{
			// This body runs after the base constructor, so this value replaces whatever the base
			// assigned, and base-constructor code reading the field still sees the earlier value.
			m_ApplicationNameDefine = "AQU";
		}
        #endregion construction, destruction

    }

    public class MTBCtrlStageAxisAquila : MTBCtrlStageAxisCan29Stands
    {

        #region construction, destruction
        /// <summary>
        /// axisNum is forwarded unchanged, so the caller alone decides which axis this object
        /// represents.
        /// </summary>
        public MTBCtrlStageAxisAquila(MTBCtrlDevice device, int axisNum) :
            base(device, axisNum)
        {
        }
        #endregion construction, destruction

    }

	public class MTBCtrlStageAquila : MTBCtrlStageCan29Stands
    {

        #region construction, destruction
        public MTBCtrlStageAquila(MTBCtrlDevice device) :
            base(device)
        {
        }
        #endregion construction, destruction

    }

    /// <summary>
    /// Two constructor overloads mirror the base: the second also takes a descriptor Hashtable,
    /// which is why System.Collections is imported.
    /// </summary>
    public class MTBCtrlChangerElementAquila : MTBCtrlChangerElementCan29Stands
	{
		public MTBCtrlChangerElementAquila(MTBCtrlChanger changer, int position):
			base(changer,position)
		{
		}

        public MTBCtrlChangerElementAquila(MTBCtrlChanger changer, int position, Hashtable descriptors) :
            base(changer, position, descriptors)
        {
        }
    } 

    /// <summary>
    /// Reflector, objective and optovar changers each have a dedicated base, unlike the generic
    /// changers further down.
    /// </summary>
    public class MTBCtrlReflectorChangerAquila : MTBCtrlReflectorChangerCan29Stands
    {
        public MTBCtrlReflectorChangerAquila(MTBCtrlDevice device) : base(device)
        {
        }
    }

    public class MTBCtrlObjectiveChangerAquila : MTBCtrlObjectiveChangerCan29Stands
    {
        public MTBCtrlObjectiveChangerAquila(MTBCtrlDevice device) : base(device)
        {
        }
    }

    /// <summary>
    /// The tube, reflected-light and transmitted-light shutters all share one shutter base and
    /// differ only in type.
    /// </summary>
    public class MTBCtrlTubeShutterAquila : MTBCtrlShutterCan29Stands
    {
        public MTBCtrlTubeShutterAquila(MTBCtrlDevice device) : base(device)
        {
        }
    } 

    public class MTBCtrlRLShutterAquila : MTBCtrlShutterCan29Stands
    {
        public MTBCtrlRLShutterAquila(MTBCtrlDevice device) : base(device)
        {
        }
    } 

    public class MTBCtrlTLShutterAquila : MTBCtrlShutterCan29Stands
    {
        public MTBCtrlTLShutterAquila(MTBCtrlDevice device) : base(device)
        {
        }
    } 

    /// <summary>
    /// The attenuator is modelled as a generic positional changer rather than as a servo.
    /// </summary>
    public class MTBCtrlFLAttenuatorAquila : MTBCtrlChangerCan29Stands
    {

        #region construction, destruction
		public MTBCtrlFLAttenuatorAquila(MTBCtrlDevice device):
			base(device)
		{
		}
        #endregion construction, destruction

    }

    public class MTBCtrlCondenserContrastChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlCondenserContrastChangerAquila(MTBCtrlDevice device) : base(device)
        {
        }
    } 

    public class MTBCtrlOptovarChangerAquila : MTBCtrlOptovarChangerCan29Stands
    {
        public MTBCtrlOptovarChangerAquila(MTBCtrlDevice device) : base(device)
        {
        }
    } 

    /// <summary>
    /// Lamp, port and filter-wheel changers below all reuse the generic changer base.
    /// </summary>
    public class MTBCtrlLampChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlLampChangerAquila(MTBCtrlDevice device) : base(device)
        {
        }
    }
    public class MTBCtrlInfinitySpacePortChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlInfinitySpacePortChangerAquila(MTBCtrlDevice device) : base(device)
        {
        }
    }
    public class MTBCtrlTLPortLSMChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlTLPortLSMChangerAquila(MTBCtrlDevice device) : base(device)
        {
        }
    }
    public class MTBCtrlRLPortLSMChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlRLPortLSMChangerAquila(MTBCtrlDevice device) : base(device)
        {
        }
    }
    /// <summary>
    /// The reflected/transmitted light switch has its own base type.
    /// </summary>
    public class MTBCtrlRLTLSwitchAquila : MTBCtrlRLTLSwitchCan29Stands
    {
        public MTBCtrlRLTLSwitchAquila(MTBCtrlDevice device) : base(device)
        {
        }
    }
    public class MTBCtrlBaseportChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlBaseportChangerAquila(MTBCtrlDevice device) : base(device)
        {
        }
    } 

    public class MTBCtrlSideportChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlSideportChangerAquila(MTBCtrlDevice device) : base(device)
        {
        }
    } 

    public class MTBCtrlRLRearportChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlRLRearportChangerAquila(MTBCtrlDevice device) : base(device)
        {
        }
    } 

    public class MTBCtrlRLExtFilterWheelChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlRLExtFilterWheelChangerAquila(MTBCtrlDevice device) : base(device)
        {
        }
    } 
}
