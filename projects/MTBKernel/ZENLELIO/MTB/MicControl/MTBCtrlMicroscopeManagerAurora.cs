using System;
using System.Linq;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Represents a Microscop Manager Can29Stands 
	/// </summary>
	public class MTBCtrlMicroscopeManagerAurora : MTBCtrlMicroscopeManagerCan29Stands
	{
        /// <summary>
        /// When true, condenser focusing events from the controller still update the stored state
        /// but are not raised to clients.
        /// </summary>
        private bool m_SilentCondenserFocusing;

		/// <summary>Constructor. Inits the Device member of MTBCtrlComponent.</summary>
		/// <param name="device">specifying the device this component belongs to.</param>
        public MTBCtrlMicroscopeManagerAurora(MTBCtrlDevice device)
            : base(device)
		{
			// initialize values
			m_HasCurrentFeedOnOff = true;
            // This stand offers only the DIC contrast method; the contrast read and set overrides
            // below match that.
            m_ContrastManagerModes = MTBContrastManagerModes.MTBContrastManagerModeDICOnly;
            m_HasDazzleProtection = false;
            m_HasObjectiveCorrFocusCorrection = true;
        }

        /// <summary>
        /// Sets/Gets if controller should not send Events from Condenser
        /// Focusing On/Off switch
        /// </summary>
        internal bool SilentCondenserFocusing
        {
            set
            {
                m_SilentCondenserFocusing = value;
            }
            get
            {
                return m_SilentCondenserFocusing;
            }
        }

        /// <summary>
        /// analyze messages from controller
        /// </summary>
        /// <param name="msgType">CZCom_MessageType.</param>
        /// <param name="destAddr">Destenation address.</param>
        /// <param name="sourceAddr">Source address.</param>
        /// <param name="cmdClass">Command class.</param>
        /// <param name="cmdNr">Command number.</param>
        /// <param name="cmdSubNr">Command sub number.</param>
        /// <param name="PID">Process ID.</param>
        /// <param name="message">The message</param>
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr,
            short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID,
            object message)
        {	
            byte[] msg = null;

            // The base manager handles the message first; the checks below only add the condenser
            // focusing and current feed events.
            base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, 
                cmdNr, cmdSubNr, PID, message);
            
            // A message without payload arrives as DBNull; it is treated like an empty array and
            // ignored.
            if(message != DBNull.Value)	 
			{
                msg = (byte[])message;		// message
			}		
			
			if(msg == null || msg.Length == 0)	
			{
				return;
			}
			
			// Only unsolicited events from this stand's own CAN node are handled; replies and
			// messages from other nodes are skipped.
			if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 ||
			    sourceAddr != ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress)
            {
                return;
            }

            // Only command numbers 0x15 and 0xA0 pass; together with class 0x07 below they select
            // the on/off reports.
            switch ( cmdNr )
            {
                case (short)0x15:
                {
                     break;
                }
                case (short)0xA0:
                {
					break;
                }
                default:
                {
                    return; // do nothing
                }
            }
            
            // Of the classes, only 0x07 reaches the sub-number switch; 0x08, 0x09 and all others
            // are ignored.
            switch (cmdClass)
            {
                case (short)0x07:
                {
					break;
                }
                case (short)0x08:
                {
					return;
                }
                case (short)0x09:
                {
					return;
                }
                default:
                {
                    return; // do nothing
                }
            }
            
            switch(cmdSubNr)
            {
                case (short)0x9E: // BTLCondenserFocusingOnOff
                {		// Send event		
                    // msg[1] carries the state; any value of 1 or more means on. A one-byte
                    // payload would throw here.
                    MTBOnOff mtb = ((msg[1] >= 1) ? MTBOnOff.On :
                        MTBOnOff.Off);

                    // Suppressed while a focus calibration toggles the switch, but the state is
                    // still stored below.
                    if (!m_SilentCondenserFocusing)
                    {
                        OnMTBCondenserFocusingChangedEvent(mtb);
                    }

                    m_CondenserFocusingOnOff = mtb;
                    break;
                }
                case (short)0x9F: // CurrentFeedOnOff
                {		// Send event			
                    // Current feed is inverted on the wire: 0 means on, any nonzero value means
                    // off, matching the set and read commands.
                    MTBOnOff mtb = ((msg[1] == 0) ? MTBOnOff.On :
                        MTBOnOff.Off);

                    OnMTBCurrentFeedChangedEvent(mtb);
                    m_CurrentFeedOnOff = mtb;
                    break;
                }
            }
        }

        /// <summary>
        /// Triggers the Link to the hardware. Requests the initial
        /// values (GUID, Islockable, etc.) from the contrlling
        /// software. This method is called after the MTBIniFile
        /// is completely read internaly. It is secure to access
        /// the complete initial object tree by MTBRoot.
        /// </summary>
        /// <returns>True if init successfull.</returns>
        public override bool InitFromHardware()
        {
            // The objective focus correction entry is enabled only for application versions
            // strictly between 3.031 and 3.5, or between 3.531 and 4.0; the flag must be set
            // before the base init runs.
            if ((m_Device.ApplicationVersion > 3.031f &&
                m_Device.ApplicationVersion < 3.5f) ||
                (m_Device.ApplicationVersion > 3.531f &&
                m_Device.ApplicationVersion < 4.0f))
            {
                m_HasObjectiveCorrFocusCorrectionEntry = true;
            }

            if (!base.InitFromHardware())
            {
                return false;
            }
   
            return true;
        }

        /// <summary>
        /// Finish init phase: look for optional devices, etc.
        /// </summary>
        /// <returns>True if init successfull.</returns>
        public override bool FinishInitialization()
        {
            if (!base.FinishInitialization())
            {
                return false;
            }

            // Condenser focusing is only available when a condenser focus component is configured;
            // the on/off set and read commands check this flag.
            if (m_Device.Root.GetComponentFullConfig("MTBCondenserFocus") != null)
            {
                m_HasCondenserFocusing = true;
            }

            return true;
        }

        /// <summary>
        /// Starts sending/receiving hardware events.
        /// </summary>
        /// <param name="clientID">The registred client which access events.</param>
        /// <returns>True if successful.</returns>
        public override bool StartMonitoring(string clientID)
        {
            if (!base.StartMonitoring(clientID))
            {
                return false;
            }

            MTBOnOff mtb;

            // Each monitored state is read once and sent as an initial event so clients start with
            // the current value before any hardware event.
            if(m_HasCondenserFocusing)
            {
                mtb = ReadCondenserFocusingOnOff();

                OnMTBCondenserFocusingChangedEvent(mtb); // first event
                m_CondenserFocusingOnOff = mtb; // store
            }
        
            mtb = ReadCurrentFeedOnOff();
            
            OnMTBCurrentFeedChangedEvent(mtb); // first event
            m_CurrentFeedOnOff = mtb; // store

            return true;
        }

        /// <summary>
        /// Reads the actual ContrastManagers ContrastMethods from the controller.
        /// </summary>
        /// <returns>The actual ContrastMethods.</returns>
        protected override MTBContrastManagerContrastMethods ReadContrastManagerContrastMethods()
        {
            return MTBContrastManagerContrastMethods.ContrastDic;
        }

        /// <summary>
        /// Reads the actual ContrastManagerContrastMethod from the controller.
        /// </summary>
        /// <returns>The actual ContrastManagerContrastMethod.</returns>
        protected override MTBContrastManagerContrastMethods ReadContrastManagerContrastMethod()
        {
            return MTBContrastManagerContrastMethods.ContrastDic;
        }

        /// <summary>
        /// Sets a methods for the ContrastManager's ContrastManagerC.
        /// </summary>
        /// <param name="method">The contrast method to be set.</param>
        protected override void SetContrastManagerContrastMethodCmd(MTBContrastManagerContrastMethods method)
        {                     
        }
       
        /// <summary>
        /// Switch the CondenserFocusing On Off.
        /// </summary>
        /// <param name="onOff">The mode to be set.</param>
        protected override void SetCondenserFocusingOnOffCmd(MTBOnOff onOff)
        {
            if(!m_HasCondenserFocusing)
			{
                return;
			}
            

            // Command class 27 writes the condenser focusing state with node ID and 1 for on, 0
            // for off; the state is stored only when the event returns.
            SendMessage((short)27, (short)0xA0, 
                        (short)0x9E, new byte[] {(byte)m_CanID, 
                        (onOff == MTBOnOff.On ? (byte)1 : (byte)0)});
        }

		/// <summary>Reads CondenserFocusing current state.</summary>
		/// <returns>Current state.</returns>
        protected override MTBOnOff ReadCondenserFocusingOnOff()
        {
            if(!m_HasCondenserFocusing)
			{
                return MTBOnOff.Off;
			}
            
            object message = null;
            byte[] reqMsg = new byte[] {(byte)m_CanID};
          
            // A failed read reports off instead of failing the caller.
            if(!SendReadMessage((short)24, (short)0xA0, 
              (short)0x9E, reqMsg, out message, 0))
			{
                return MTBOnOff.Off;
			}
                
            // Byte 0 of the reply is taken as the node ID echo and byte 1 as the state; any
            // nonzero value means on.
            if(((byte[])message)[1] == 0)
			{
                return MTBOnOff.Off;
			}
                          
            return MTBOnOff.On;
        }

        /// <summary>
        /// Switch the CurrentFeed On Off.
        /// </summary>
        /// <param name="onOff">The mode to be set.</param>
        protected override void SetCurrentFeedOnOffCmd(MTBOnOff onOff)
        {
            // Inverted encoding: 0 switches the current feed on and 1 switches it off.
            SendMessage((short)27, (short)0xA0, 
                        (short)0x9F, new byte[] {(byte)m_CanID, 
                        (onOff == MTBOnOff.On ? (byte)0 : (byte)1)});
        }
		
		/// <summary>Reads CurrentFeed current state.</summary>
		/// <returns>Current state.</returns>
        protected override MTBOnOff ReadCurrentFeedOnOff()
        {
            object message = null;
            byte[] reqMsg = new byte[] {(byte)m_CanID};
          
            if(!SendReadMessage((short)24, (short)0xA0, 
              (short)0x9F, reqMsg, out message, 0))
			{
                return MTBOnOff.Off;
			}
                
            // Any nonzero state byte means the current feed is off, the reverse of the condenser
            // focusing encoding.
            if(((byte[])message)[1] != 0)
			{
                return MTBOnOff.Off;
			}
                          
            return MTBOnOff.On;
        }     
    }
}
