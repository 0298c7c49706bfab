using System;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl {
    /// <summary>
    /// Kernel component for the Pollux focusing axis.
    /// </summary>
    public class MTBCtrlFocusPollux : MTBCtrlCan29StandAloneAxis, IMTBFocus {
        // Mapping from table drive/stage positions to focus positions
        private MTBFocusMapping m_Mapping;
        /// <summary>
        /// Constructor calling the base class constructor.
        /// </summary>
        /// <param name="device">The device that owns this component.</param>
        public MTBCtrlFocusPollux(MTBCtrlDevice device) : base(device) {
            // The focus has no on/off control, so it is reported as permanently on.
            m_HasOnOff = false;
            m_OnOff = MTBOnOff.On;
            // calibration mode: off
            m_CalibrationModes = MTBCalibrationModes.None;
            m_CalibrationMode = MTBCalibrationModes.None;
            m_HasLoadWork = false;
            // Loadwork position: Upper SW limit
            m_LoadWorkType = MTBLoadWorkPosition.Upper;
            // The focus always have upper and lower software limits
            m_HasSWLimit = MTBLimits.Both;
            // Both limits start at zero and are enabled; real values are expected to come from the
            // hardware once initialization runs.
            m_UpperSWLimit = 0;
            m_LowerSWLimit = 0;
            // Initially, not on any limits.
            m_IsOnSWLimit = MTBLimits.None;
            m_IsUpperSWLimitEnabled = true;
            m_IsLowerSWLimitEnabled = true;
            m_MeasurementOrigin = 0;
            // default direction is 'normal'
            m_CoordinateDirection = MTBDirection.Normal;
            // A factor of 1 leaves the direction of simulated motion unchanged.
            m_InvertDirectionSimulated = 1;
            m_HasContinualAcceleration = true;
            m_Mapping = null;
        }

        /// <summary>
        /// Base method to analyze the messages sent by the device. The base method is called by the device and it calls
        /// the analyze methods of its components.
        /// </summary>
        /// <param name="msgType">Type of the message.</param>
        /// <param name="destAddr">The destination (CAN) address of the message.</param>
        /// <param name="sourceAddr">The source (CAN) address of the message.</param>
        /// <param name="cmdClass">The command class of the message.</param>
        /// <param name="cmdNr">The command number of the message.</param>
        /// <param name="cmdSubNr">The command sub number of the message.</param>
        /// <param name="PID">The process ID of the message.</param>
        /// <param name="message">The contents of the message.</param>
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message) {
            // The base class handles the axis messages first; the mapping only sees the same
            // message afterwards.
            base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);

            // Analyze the speed messages for the mapping.
            if (m_Mapping != null) {
                ((MTBCan29FocusMapping)m_Mapping).AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
            }
        }

        /// <summary>
        /// Initialize the components.
        /// </summary>
        public override void Init() {
            base.Init();

            // The focus mapping is calculated from the XY axes
            MTBCtrlStage mtbStage = (MTBCtrlStage)Device.Root.GetComponentFullConfig("MTBStage");
            MTBCtrlAxis axisX = null;
            MTBCtrlAxis axisY = null;
            if (mtbStage != null) {
                axisX = (MTBCtrlAxis)mtbStage.XAxis;
                axisY = (MTBCtrlAxis)mtbStage.YAxis;
            }

            if (axisX != null && axisY != null) {
                // The mapping exists only when both stage axes exist; every later use checks it
                // for null.
                m_Mapping = new MTBCan29FocusMapping(this, axisX, axisY, 95);
            }
        }

        /// <summary>
        /// Initialize the axis by communicating with device.
        /// </summary>
        /// <returns>True if initialization was successful.</returns>
        public override bool InitFromHardware() {
            // first only internal initialization
            base.InitFromHardware();

            // TANGO  focus doesn't have to be calibrated.  Allow external motion from start.
            if (m_Mapping == null) {
                // With no stage there is no mapping to initialize, and the focus still counts as
                // ready.
                return true;
            }
            // The return value of the base initialization is ignored; only the mapping decides the
            // result.
            return m_Mapping.InitFromHardware();
        }

      /// <summary>
      /// The kernel component starts monitoring the status of the device it represents
      /// by registering events at the device.
      /// </summary>
      /// <param name="clientID">The ID of the caller.</param>
      /// <returns>true if the start was successful, false otherwise.</returns>
      public override bool StartMonitoring(string clientID) {
          // The mapping is not started if base monitoring failed, so it never runs without axis
          // events.
          if(!base.StartMonitoring(clientID)) {
            return false;
          }

          // start monitoring the mapping in case of a travel distance of X/Y greater than
          // 2 mm. The correction has to be performed with correct coordinates.
         if(m_Mapping!=null) {
            // Started after the base call, so the mapping receives stage coordinates that are
            // already current.
            m_Mapping.StartMonitoring();
          }
          return true;
      }

        /// <summary>
        /// Check the move mode for all bits that are supported by the hardware and return
        /// the matching bits for the move command.
        /// </summary>
        /// <param name="mode">Check mode.</param>
        /// <returns>Return value corresponding to a Pollux focus.</returns>
        protected override byte GetPositionMoveMode(MTBCmdSetModes mode) {
          byte ret = (byte)0;

          //Bit 0 and 1 for speed (2 = fast)
          if ((mode & MTBCmdSetModes.MTBModeSpeedDecrease) == MTBCmdSetModes.MTBModeSpeedDecrease) {
            // Bits 0-1 hold a speed code of 1, 2 or 3; decrease has priority over max, and max
            // over move-specific. When none is set the code stays 0.
            ret = 1;
          }
          else if ((mode & MTBCmdSetModes.fast) == MTBCmdSetModes.fast) {
            ret = 2;
          }
          else if ((mode & MTBCmdSetModes.MTBModeSpeedMoveSpecific) == MTBCmdSetModes.MTBModeSpeedMoveSpecific) {
            ret = 3;
          }

          if ((mode & MTBCmdSetModes.MTBModeEnterLowerSWLimit) == MTBCmdSetModes.MTBModeEnterLowerSWLimit) {
            // Bits 2 and 3 allow entering the lower and upper software limits; they can be
            // combined with any speed code.
            ret |= (byte)4;
          }
          if ((mode & MTBCmdSetModes.MTBModeEnterUpperSWLimit) == MTBCmdSetModes.MTBModeEnterUpperSWLimit) {
            ret |= (byte)8;
          }
          // Bit 4-5: Currently unsupported
          // Bit 6: Maximum current (~wait) is Polluxes standard and can thus be ignored. 


          return ret;
        }

        /// <summary>
        /// Gets the Mapping of the Focus.
        /// </summary>
        public IMTBFocusMapping Mapping {
          // Null when no XY stage was found during Init.
          get { return m_Mapping; }
        }
    }
}
