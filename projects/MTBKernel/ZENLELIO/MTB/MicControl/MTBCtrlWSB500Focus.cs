/*
 * Defines the WSB500 focus axis, a CAN29 stand-alone axis that also implements the focus
 * interface, along with its matching CAN29 device. The axis constructor fixes its capabilities: no
 * on/off switch, no load-work position, both software limits enabled at zero, and handwheel on/off
 * support. GetPositionMoveMode packs the requested MTBCmdSetModes flags into the single mode byte
 * the axis uses. CreateAnalogControl attaches a CAN29 analog control. Mapping returns null, so
 * callers get no focus mapping from this axis.
 */
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
    ///<summary> class for Axis controler.</summary>  
    public class MTBCtrlWSB500Focus : MTBCtrlCan29StandAloneAxis,
                                    IMTBFocus
    {
        ///<summary>Constructor of the class.</summary>
        public MTBCtrlWSB500Focus(MTBCtrlDevice device)
            : base(device)
        {
            m_HasOnOff = false;
            m_OnOff = MTBOnOff.Off;
            m_CalibrationModes = MTBCalibrationModes.AUTOAFTER | MTBCalibrationModes.IMMANDITSTART;
            m_CalibrationMode = MTBCalibrationModes.None;
            m_HasLoadWork = false;
            m_LoadWorkType = MTBLoadWorkPosition.FOCUS;
            m_HasSWLimit = MTBLimits.Both;
            // Both software limits start at 0, even though both are marked present and enabled.
            m_UpperSWLimit = 0;
            m_LowerSWLimit = 0;
            m_IsOnSWLimit = MTBLimits.None;
            m_IsUpperSWLimitEnabled = true;
            m_IsLowerSWLimitEnabled = true;
            m_MeasurementOrigin = 0;
            m_InvertDirectionSimulated = 1;
            m_CoordinateDirection = MTBDirection.Positive;
            m_HasContinualAcceleration = false;
            m_HasHandwheelOnOff = true;
        }

        public IMTBFocusMapping Mapping
        {
            get { return null; }
        }

        /// <summary>
        /// The low bits hold a single target type, checked in priority order: relative gives 1,
        /// then focus gives 2, then autofocus gives 3, and none of these gives 0. Start-ref and
        /// live-mode are ORed on as 0x4 and 0x8. For example, Focus|StartRef|LiveMode gives 2|4|8 =
        /// 14, while Relative|Focus gives 1.
        /// </summary>
        protected override byte GetPositionMoveMode(ZENLELIO.MTB.Api.MTBCmdSetModes mode)
        {
            byte cMode = 0;
            if ((mode & MTBCmdSetModes.SelRelativeTarget) == MTBCmdSetModes.SelRelativeTarget)
            {
                cMode = 1;
            }
            else if ((mode & MTBCmdSetModes.SelFocus) == MTBCmdSetModes.SelFocus)
            {
                cMode = 2;
            }
            else if ((mode & MTBCmdSetModes.SelAutofocus) == MTBCmdSetModes.SelAutofocus)
            {
                cMode = 3;
            }

            if ((mode & MTBCmdSetModes.SelStartRef) == MTBCmdSetModes.SelStartRef)
            {
                cMode |= 0x4;
            }
            if ((mode & MTBCmdSetModes.SelFlagLiveMode) == MTBCmdSetModes.SelFlagLiveMode)
            {
                cMode |= 0x8;
            }
            return cMode;
        }

        protected override bool CreateAnalogControl()
        {
            // This always reports success once the control is created.
            m_AnalogControl = new MTBCan29AxisAnalogControl(this);
            return true;
        }

     
    }


    public class MTBCtrlWSB500Device : MTBCtrlCan29Device
    {
        public MTBCtrlWSB500Device(MTBCtrlRoot root)
            :base(root)
        {
            // The device is identified by this application name.
            m_ApplicationNameDefine = "WSB ZPiezo CAN";
        }
    }
}
