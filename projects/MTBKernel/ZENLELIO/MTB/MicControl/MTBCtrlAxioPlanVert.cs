/*
 * Adapts the generic CAN11 microscope component and device classes to the AxioPlanVert variant by
 * subclassing each of them. Some constructors override one inherited setting after the base
 * constructor has run. Component classes take their owning MTBCtrlDevice, while the two device
 * classes take an MTBCtrlRoot. All other behaviour is inherited unchanged.
 */
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Adds nothing to its base; the objective, reflector and shutter classes here leave m_IsSubBus
	/// at whatever value the base sets.
	/// </summary>
	public class MTBCtrlObjectiveChangerAxioPlanVert : MTBCtrlCan11ObjectiveChanger
	{
		public MTBCtrlObjectiveChangerAxioPlanVert(MTBCtrlDevice device)
			: base(device)
		{ }
	}

	public class MTBCtrlReflectorChangerAxioPlanVert : MTBCtrlCan11ReflectorChanger
	{
		public MTBCtrlReflectorChangerAxioPlanVert(MTBCtrlDevice device)
			: base(device)
		{ }
	}

	public class MTBCtrlOptovarChangerAxioPlanVert : MTBCtrlCan11OptovarChanger
	{
		public MTBCtrlOptovarChangerAxioPlanVert(MTBCtrlDevice device)
			: base(device)
		{
			// Set in the constructor body, so it replaces any value the base constructor left; the
			// sideport, baseport, rear port, condenser contrast, external filter wheel and lamp
			// changers do the same.
			this.m_IsSubBus = true;
		}
	}

	public class MTBCtrlSideportChangerAxioPlanVert : MTBCtrlCan11SideportChanger
	{
		public MTBCtrlSideportChangerAxioPlanVert(MTBCtrlDevice device)
			: base(device)
		{
			this.m_IsSubBus = true;
		}
	}

	public class MTBCtrlBaseportChangerAxioPlanVert : MTBCtrlCan11BaseportChanger
	{
		public MTBCtrlBaseportChangerAxioPlanVert(MTBCtrlDevice device)
			: base(device)
		{
			this.m_IsSubBus = true;
		}
	}

	public class MTBCtrlRLRearportChangerAxioPlanVert : MTBCtrlCan11RLRearportChanger
	{
		public MTBCtrlRLRearportChangerAxioPlanVert(MTBCtrlDevice device)
			: base(device)
		{
			this.m_IsSubBus = true;
		}
	}

	public class MTBCtrlRLShutterAxioPlanVert : MTBCtrlCan11RLShutter
	{
		public MTBCtrlRLShutterAxioPlanVert(MTBCtrlDevice device)
			: base(device)
		{ }
	}

	public class MTBCtrlCondenserContrastChangerAxioPlanVert : MTBCtrlCan11CondenserContrastChanger
	{
		public MTBCtrlCondenserContrastChangerAxioPlanVert(MTBCtrlDevice device)
			: base(device)
		{
			this.m_IsSubBus = true;
		}
	}

	public class MTBCtrlRLExtFilterWheelChangerAxioPlanVert : MTBCtrlCan11RLExtFilterWheelChanger
	{
		public MTBCtrlRLExtFilterWheelChangerAxioPlanVert(MTBCtrlDevice device)
			: base(device)
		{
			this.m_IsSubBus = true;
		}
	}

	public class MTBCtrlLampChangerAxioPlanVert : MTBCtrlCan11LampChanger
	{
		public MTBCtrlLampChangerAxioPlanVert(MTBCtrlDevice device)
			: base(device)
		{
			this.m_IsSubBus = true;
		}
	}

	public class MTBCtrlDeviceAxioPlanVert : MTBCtrlCan11Device
	{
		public MTBCtrlDeviceAxioPlanVert(MTBCtrlRoot root)
			: base(root)
		{ }
	}

	/// <summary>
	/// Shares its base class with MTBCtrlDeviceAxioPlanVert and differs from it only in the
	/// application name set below.
	/// </summary>
	public class MTBCtrlFocusDeviceAxioPlanVert : MTBCtrlCan11Device
	{
		public MTBCtrlFocusDeviceAxioPlanVert(MTBCtrlRoot root)
			: base(root)
		{
			this.m_ApplicationNameDefine = "ZM";
		}
	}

	public class MTBCtrlHalogenLampAxioPlanVert : MTBCtrlCan11HalogenLamp
	{
		public MTBCtrlHalogenLampAxioPlanVert(MTBCtrlDevice device)
			: base(device)
		{
			// Clears the inherited remote flag for this lamp after the base constructor has run.
			this.m_HasRemote = false;
		}
	}

}
