/*
 * Defines the Phoenix-specific microscope control types, each a subclass of a Can29Stands base
 * class. Every class declares only a constructor, which passes the MTBCtrlDevice straight to its
 * base, so all behavior, state and call order come from the base classes. Many classes share one
 * base, such as the shutters, the changers and the servos, so they behave the same at run time and
 * differ only by type. Any code that must tell them apart has to do so by the concrete type.
 */
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
	//------------------------------------------------------------
	public class MTBCtrlFocusPhoenix : MTBCtrlFocusCan29Stands
	{
		/// <summary>
		/// The device is passed to the base unchanged, with no check here. Because this is the only
		/// constructor declared, C# gives the class no parameterless constructor, so a focus object
		/// cannot be built without a device.
		/// </summary>
		public MTBCtrlFocusPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlRLHalogenLampPhoenix : MTBCtrlLampCan29Stands
	{
		/// <summary>
		/// Reflected-light lamp control with no members of its own; everything comes from
		/// MTBCtrlLampCan29Stands.
		/// </summary>
		public MTBCtrlRLHalogenLampPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlTLHalogenLampPhoenix : MTBCtrlLampCan29Stands
	{
		/// <summary>
		/// Shares MTBCtrlLampCan29Stands with the reflected-light lamp above, so the two lamp types
		/// act the same. Only their type tells them apart.
		/// </summary>
		public MTBCtrlTLHalogenLampPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlReflectorChangerPhoenix : MTBCtrlReflectorChangerCan29Stands
	{
		/// <summary>
		/// Uses its own reflector-changer base rather than the generic MTBCtrlChangerCan29Stands
		/// that most changers in this file use.
		/// </summary>
		public MTBCtrlReflectorChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlObjectiveChangerPhoenix : MTBCtrlObjectiveChangerCan29Stands
	{
		/// <summary>
		/// Like the reflector changer, this has a dedicated base class rather than the generic
		/// changer base.
		/// </summary>
		public MTBCtrlObjectiveChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlTubeShutterPhoenix : MTBCtrlShutterCan29Stands
	{
		/// <summary>
		/// The tube shutter and the two shutters below all derive from MTBCtrlShutterCan29Stands
		/// and add nothing, so a change to that base affects all three at once.
		/// </summary>
		public MTBCtrlTubeShutterPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlRLShutterPhoenix : MTBCtrlShutterCan29Stands
	{
		public MTBCtrlRLShutterPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlTLShutterPhoenix : MTBCtrlShutterCan29Stands
	{
		public MTBCtrlTLShutterPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlRLVirtualFilterChangerPhoenix : MTBCtrlChangerCan29Stands
	{
		/// <summary>
		/// The virtual filter changer and the numbered filter changers 1 and 2 all share the same
		/// generic changer base. Nothing in this file makes the virtual one behave differently.
		/// </summary>
		public MTBCtrlRLVirtualFilterChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlRLFilterChanger1Phoenix : MTBCtrlChangerCan29Stands
	{
		public MTBCtrlRLFilterChanger1Phoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlRLFilterChanger2Phoenix : MTBCtrlChangerCan29Stands
	{
		public MTBCtrlRLFilterChanger2Phoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlTLVirtualFilterChangerPhoenix : MTBCtrlChangerCan29Stands
	{
		public MTBCtrlTLVirtualFilterChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlTLFilterChanger1Phoenix : MTBCtrlChangerCan29Stands
	{
		/// <summary>
		/// Any change to the base constructor's signature must be repeated here and in every other
		/// class in this file, because each one calls base(device) explicitly.
		/// </summary>
		public  MTBCtrlTLFilterChanger1Phoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlTLFilterChanger2Phoenix : MTBCtrlChangerCan29Stands
	{
		public  MTBCtrlTLFilterChanger2Phoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlFLAttenuatorPhoenix : MTBCtrlChangerCan29Stands
	{
		/// <summary>
		/// This attenuator derives from the changer base, while the RL and TL attenuators further
		/// down derive from the servo base. Code that handles attenuators cannot assume one base
		/// class for all of them.
		/// </summary>
		public  MTBCtrlFLAttenuatorPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlCondenserContrastChangerPhoenix : MTBCtrlChangerCan29Stands
	{
		public MTBCtrlCondenserContrastChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlDICChangerPhoenix : MTBCtrlChangerCan29Stands
	{
		public  MTBCtrlDICChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlOptovarChangerPhoenix : MTBCtrlOptovarChangerCan29Stands
	{
		/// <summary>
		/// The optovar changer, like the reflector and objective changers, has a specific base
		/// instead of MTBCtrlChangerCan29Stands.
		/// </summary>
		public MTBCtrlOptovarChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlLampChangerPhoenix : MTBCtrlChangerCan29Stands
	{
		public MTBCtrlLampChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlCondenserFrontLensChangerPhoenix : MTBCtrlChangerCan29Stands
	{
		public MTBCtrlCondenserFrontLensChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlInfinitySpacePortChangerPhoenix : MTBCtrlChangerCan29Stands
	{
		public MTBCtrlInfinitySpacePortChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrl2TVVisualCameraChangerPhoenix : MTBCtrlChangerCan29Stands
	{
		/// <summary>
		/// Both two-camera changer types use the generic changer base and add no members of their
		/// own.
		/// </summary>
		public MTBCtrl2TVVisualCameraChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrl2TVCamerasChangerPhoenix : MTBCtrlChangerCan29Stands
	{
		public MTBCtrl2TVCamerasChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlTLPortLSMChangerPhoenix : MTBCtrlChangerCan29Stands
	{
		public MTBCtrlTLPortLSMChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlRLPortLSMChangerPhoenix : MTBCtrlChangerCan29Stands
	{
		public MTBCtrlRLPortLSMChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlRLTLSwitchPhoenix : MTBCtrlRLTLSwitchCan29Stands
	{
		/// <summary>
		/// The RL/TL switch has its own dedicated base class.
		/// </summary>
		public MTBCtrlRLTLSwitchPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlRLExtFilterWheelChangerPhoenix : MTBCtrlChangerCan29Stands
	{
		public MTBCtrlRLExtFilterWheelChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlApertureChangerPhoenix : MTBCtrlChangerCan29Stands
	{
		public MTBCtrlApertureChangerPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlStagePhoenix : MTBCtrlStageCan29Stands
	{
		/// <summary>
		/// The stage has its own base class, MTBCtrlStageCan29Stands, and passes the device through
		/// unchanged.
		/// </summary>
		public  MTBCtrlStagePhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlServoPhoenix : MTBCtrlServoCan29Stands
	{
		/// <summary>
		/// A general servo type on MTBCtrlServoCan29Stands. The field stops, aperture stops,
		/// attenuators and DIC servos below use the same base and behave identically.
		/// </summary>
		public  MTBCtrlServoPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlRLFieldStopPhoenix : MTBCtrlServoCan29Stands
	{
		public MTBCtrlRLFieldStopPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlTLFieldStopPhoenix : MTBCtrlServoCan29Stands
	{
		public MTBCtrlTLFieldStopPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlCondenserApertureStopPhoenix : MTBCtrlServoCan29Stands
	{
		public MTBCtrlCondenserApertureStopPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlRLApertureStopPhoenix : MTBCtrlServoCan29Stands
	{
		public MTBCtrlRLApertureStopPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlRLAttenuatorPhoenix : MTBCtrlServoCan29Stands
	{
		/// <summary>
		/// Servo-based attenuator. It differs in base class from MTBCtrlFLAttenuatorPhoenix, which
		/// is a changer.
		/// </summary>
		public MTBCtrlRLAttenuatorPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlTLAttenuatorPhoenix : MTBCtrlServoCan29Stands
	{
		public MTBCtrlTLAttenuatorPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlDICAzimuthServoPhoenix : MTBCtrlServoCan29Stands
	{
		/// <summary>
		/// The DIC azimuth and DIC shift servos derive from the servo base, while
		/// MTBCtrlDICChangerPhoenix is a changer, so DIC-related types here span two bases.
		/// </summary>
		public MTBCtrlDICAzimuthServoPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlDICShiftServoPhoenix : MTBCtrlServoCan29Stands
	{
		public MTBCtrlDICShiftServoPhoenix(MTBCtrlDevice device) : base(device) { }
	}

	//------------------------------------------------------------
	public class MTBCtrlMicroscopeManagerPhoenix : MTBCtrlMicroscopeManagerCan29Stands
	{
		/// <summary>
		/// The microscope manager wraps MTBCtrlMicroscopeManagerCan29Stands. As with every class
		/// here, it adds no state, and the device goes straight to the base.
		/// </summary>
		public MTBCtrlMicroscopeManagerPhoenix(MTBCtrlDevice device) : base(device) { }
	}
}
