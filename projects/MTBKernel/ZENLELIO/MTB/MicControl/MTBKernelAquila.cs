/*
 * Specializes the generic Can29Stands control classes for the Aquila stand, one subclass per stand
 * component. Almost every subclass only forwards its constructor arguments to the matching
 * Can29Stands base, so the base classes supply all behaviour. The device subclass sets
 * m_ApplicationNameDefine to "AQU" once its base constructor has run. The microscope manager adds
 * immersion handling: CreateImmersion builds a single MTBImmersionHandlingObserver bound to the
 * manager, and AnalyseMessage hands each message to that observer after the base has handled it.
 */
using System.Collections;
using BelbeNia;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
	#region MTBCtrlServoAquila
	/// <summary>
	/// Servo control for the Aquila stand; the device is passed unchanged to the Can29Stands servo
	/// base, which does all the work.
	/// </summary>
	public class MTBCtrlServoAquila : MTBCtrlServoCan29Stands
	{		
		public MTBCtrlServoAquila(MTBCtrlDevice device)
			:base(device)
		{}
	}
	#endregion

	#region MTBCtrlRLFieldStopAquila
	/// <summary>
	/// Reflected-light field stop, driven through the same Can29Stands servo base as the other
	/// stops in this file.
	/// </summary>
	public class MTBCtrlRLFieldStopAquila : MTBCtrlServoCan29Stands
	{
		public MTBCtrlRLFieldStopAquila(MTBCtrlDevice device)
			:base(device)
		{}
	}
	#endregion

	#region MTBCtrlCondenserApertureStopAquila
	public class MTBCtrlCondenserApertureStopAquila : MTBCtrlServoCan29Stands
	{
		public MTBCtrlCondenserApertureStopAquila(MTBCtrlDevice device)
			:base(device)
		{}
	}
	#endregion
	
	#region MTBCtrlRLApertureStopAquila
	public class MTBCtrlRLApertureStopAquila : MTBCtrlServoCan29Stands
	{
		public MTBCtrlRLApertureStopAquila(MTBCtrlDevice device)
			:base(device)
		{}
	}
	#endregion

	#region MTBCtrlFocusAquila
	/// <summary>
	/// Focus drive; the only addition to the Can29Stands focus base is the Aquila class name.
	/// </summary>
	public class MTBCtrlFocusAquila : MTBCtrlFocusCan29Stands
	{
		public MTBCtrlFocusAquila(MTBCtrlDevice device)
			:base(device)
		{}
	}
	#endregion
	
	#region MTBCtrlDeviceAquila  
	/// <summary>
	/// Stand device that the component constructors in this file receive as their MTBCtrlDevice
	/// argument.
	/// </summary>
	public class MTBCtrlDeviceAquila : MTBCtrlDeviceCan29Stands
	{  
		public MTBCtrlDeviceAquila(MTBCtrlRoot root)
			:base(root)
		{
			// Runs after the base constructor, so "AQU" replaces any value the base stored in this
			// field.
			m_ApplicationNameDefine = "AQU";		    
		}
	}

    #endregion

    #region MTBCtrlStageAxisAquila
	public class MTBCtrlStageAxisAquila : MTBCtrlStageAxisCan29Stands
	{
		/// <summary>
		/// axisNum goes to the base unchanged and is not checked here.
		/// </summary>
		public MTBCtrlStageAxisAquila(MTBCtrlDevice device, int axisNum)
			:base(device, axisNum)
		{}
    }
    #endregion
    	
    #region MTBCtrlStageAquila
	public class MTBCtrlStageAquila : MTBCtrlStageCan29Stands
	{
		public MTBCtrlStageAquila(MTBCtrlDevice device)
			:base(device)
		{}
	}
    #endregion
    
    #region MTBCtrlChangerElementAquila
	public class MTBCtrlChangerElementAquila : MTBCtrlChangerElementCan29Stands
	{
		/// <summary>
		/// Element without descriptors; position is passed on as given.
		/// </summary>
		public MTBCtrlChangerElementAquila(MTBCtrlChanger changer, 
			int position):base(changer, position)
		{
		}

		/// <summary>
		/// Same as the two-argument form, but the descriptors Hashtable is also handed to the base
		/// constructor.
		/// </summary>
		public MTBCtrlChangerElementAquila(MTBCtrlChanger changer, 
			int position, Hashtable descriptors):base(changer, position, descriptors)
		{
		}

	}
    #endregion
    
    #region MTBCtrlReflectorChangerAquila
    /// <summary>
    /// Reflector changer; the device is forwarded to the Can29Stands reflector changer base.
    /// </summary>
    public class MTBCtrlReflectorChangerAquila : MTBCtrlReflectorChangerCan29Stands
	{
		public MTBCtrlReflectorChangerAquila(MTBCtrlDevice device)
			:base(device)
		{
		}
    }
    #endregion

    #region MTBCtrlObjectiveChangerAquila
    public class MTBCtrlObjectiveChangerAquila : MTBCtrlObjectiveChangerCan29Stands
    {
        public MTBCtrlObjectiveChangerAquila(MTBCtrlDevice device)
            : base(device)
        { }


    }
    #endregion
    
    #region MTBCtrlTubeShutterAquila
    /// <summary>
    /// The tube, RL and TL shutters share one Can29Stands shutter base and differ only in class
    /// name.
    /// </summary>
    public class MTBCtrlTubeShutterAquila : MTBCtrlShutterCan29Stands
	{
		public MTBCtrlTubeShutterAquila(MTBCtrlDevice device)
			:base(device)
		{
		}
    }
    #endregion

    #region MTBCtrlRLShutterAquila
    public class MTBCtrlRLShutterAquila : MTBCtrlShutterCan29Stands
    {
        public MTBCtrlRLShutterAquila(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
    #endregion

    #region MTBCtrlTLShutterAquila
    public class MTBCtrlTLShutterAquila : MTBCtrlShutterCan29Stands
    {
        public MTBCtrlTLShutterAquila(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
    #endregion

    #region MTBCtrlFLAttenuatorAquila
    /// <summary>
    /// The attenuator and the condenser contrast, lamp, port and filter wheel changers below are
    /// all plain Can29Stands changers and add no code of their own.
    /// </summary>
    public class MTBCtrlFLAttenuatorAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlFLAttenuatorAquila(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
    #endregion

    #region MTBCtrlCondenserContrastAquila
    public class MTBCtrlCondenserContrastChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlCondenserContrastChangerAquila(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
    #endregion
    
    #region MTBCtrlOptovarChangerAquila
    public class MTBCtrlOptovarChangerAquila : MTBCtrlOptovarChangerCan29Stands
    {
        public MTBCtrlOptovarChangerAquila(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
    #endregion
 
    #region MTBCtrlLampChangerAquila
    public class MTBCtrlLampChangerAquila : MTBCtrlChangerCan29Stands
    {

        public MTBCtrlLampChangerAquila(MTBCtrlDevice device)
            : base(device)
        {}
    }
    #endregion

    #region MTBCtrlInfinitySpacePortChangerAquila
    public class MTBCtrlInfinitySpacePortChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlInfinitySpacePortChangerAquila(MTBCtrlDevice device)
            : base(device)
        { }
    }
    #endregion

    #region MTBCtrlTLPortLSMChangerAquila
    public class MTBCtrlTLPortLSMChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlTLPortLSMChangerAquila(MTBCtrlDevice device)
            : base(device)
        { }
    }
    #endregion

    #region MTBCtrlRLPortLSMChangerAquila
    public class MTBCtrlRLPortLSMChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlRLPortLSMChangerAquila(MTBCtrlDevice device)
            : base(device)
        { }
    }
    #endregion

    #region MTBCtrlRLTLSwitchAquila
    /// <summary>
    /// RL/TL switch, built on its own Can29Stands switch base rather than the generic changer base.
    /// </summary>
    public class MTBCtrlRLTLSwitchAquila : MTBCtrlRLTLSwitchCan29Stands
    {
        public MTBCtrlRLTLSwitchAquila(MTBCtrlDevice device)
            : base(device)
        { }
    }
    #endregion
    
    #region MTBCtrlBaseportChangerAquila
    public class MTBCtrlBaseportChangerAquila : MTBCtrlChangerCan29Stands
    {

        public MTBCtrlBaseportChangerAquila(MTBCtrlDevice device)
            : base(device)
        { }
    }
    #endregion

    #region MTBCtrlSideportChangerAquila
    public class MTBCtrlSideportChangerAquila : MTBCtrlChangerCan29Stands
    {

        public MTBCtrlSideportChangerAquila(MTBCtrlDevice device)
            : base(device)
        { }
    }
    #endregion

    #region MTBCtrlRLRearportChangerAquila
    public class MTBCtrlRLRearportChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlRLRearportChangerAquila(MTBCtrlDevice device)
            : base(device)
        { }
    }
    #endregion
    
    #region MTBCtrlRLExtFilterWheelChangerAquila
    public class MTBCtrlRLExtFilterWheelChangerAquila : MTBCtrlChangerCan29Stands
    {
        public MTBCtrlRLExtFilterWheelChangerAquila(MTBCtrlDevice device)
            : base(device)
        { }
    }
    #endregion
    
    #region MTBCtrlMicroscopeManagerAquila
    /// <summary>
    /// Microscope manager that forwards incoming messages to the immersion handling as well as to
    /// the base.
    /// </summary>
    public class MTBCtrlMicroscopeManagerAquila : MTBCtrlMicroscopeManagerCan29Stands
    {
        public MTBCtrlMicroscopeManagerAquila(MTBCtrlDevice device)
            : base(device)
        { }

        /// <summary>
        /// The base handles the message first, so the observer sees it only after the manager's own
        /// processing has finished.
        /// </summary>
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
            // Messages that arrive before CreateImmersion has run go only to the base.
            if (m_ImmersionHandling != null)
            {
                ((MTBImmersionHandlingObserver)m_ImmersionHandling).AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
            }
        }

        /// <summary>
        /// Create the immersion handling and assign it to the m_ImmersionHandling member.
        /// </summary>
        protected override bool CreateImmersion()
        {
            // The null check keeps repeated calls harmless, because an existing observer is kept
            // and a second one is never created.
            if (m_ImmersionHandling == null)
            {
                // The observer gets this manager as its owner, so it is tied to the manager that
                // feeds it messages through AnalyseMessage.
                m_ImmersionHandling = new MTBImmersionHandlingObserver(this);
            }

            // Returns true both when the observer is created and when one already exists, so this
            // override never reports failure.
            return true;
        }
    }
    #endregion

    #region MTBCtrlRLHalogenLampAquila
    /// <summary>
    /// Reflected-light halogen lamp; all lamp control comes from the Can29Stands lamp base.
    /// </summary>
    public class MTBCtrlRLHalogenLampAquila : MTBCtrlLampCan29Stands
    {

        public MTBCtrlRLHalogenLampAquila(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
    #endregion

    #region MTBCtrlTLHalogenLampAquila
    /// <summary>
    /// Transmitted-light halogen lamp; it differs from the reflected-light lamp only in class name,
    /// and both use the same base.
    /// </summary>
    public class MTBCtrlTLHalogenLampAquila : MTBCtrlLampCan29Stands
    {

        public MTBCtrlTLHalogenLampAquila(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
    #endregion
}
