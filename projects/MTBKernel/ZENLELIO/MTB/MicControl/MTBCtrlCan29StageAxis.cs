/*
 * A CAN29 stage axis that links itself and its sibling axis to the stage controller during XML
 * init, then forwards busy and settled state to the stage. InitFromXML does the pairing, and Init
 * stores the stage reference m_Stage. The IsBusyState setter and OnPositionSettled dereference
 * m_Stage, so Init must run before either is used. After hardware init, the axis starts monitoring
 * on the stage when it is itself monitoring.
 */
using System;
using System.Reflection;

using System.Xml;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlCan29StageAxis : MTBCtrlCan29StandAloneAxis, IMTBStageAxis
    {
        protected MTBCtrlStage m_Stage = null;

        public MTBCtrlCan29StageAxis(MTBCtrlDevice device) : base(device)
        {
        }

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");
            base.InitFromXML(node, toCompare);

            MTBCtrlComponent iComp;

            // The stage is looked up through the root controller; if it is not a CAN29 stage, no
            // linking happens.
            iComp = (MTBCtrlComponent)m_Device.GetRootCtrl().GetComponentFullConfig("MTBStage");
            MTBCtrlCan29Stage stageCtrl = iComp as MTBCtrlCan29Stage;
            if (stageCtrl != null)
            {
                if (m_ID == "MTBStageAxisX")
                {
                    // Besides itself, the axis also hands the stage its sibling, in case the stage
                    // was configured before that sibling existed.
                    stageCtrl.SetXAxis(this);
                    // look for Y axis
                    iComp = (MTBCtrlComponent)m_Device.GetRootCtrl().GetComponentFullConfig("MTBStageAxisY");
                    if (iComp is MTBCtrlCan29StageAxis)
                    {
                        MTBCtrlCan29StageAxis yAxis = iComp as MTBCtrlCan29StageAxis;
                        stageCtrl.SetYAxis(yAxis as MTBCtrlCan29StageAxis);
                    }
                    
                }
                else if (m_ID == "MTBStageAxisY")
                {
                    stageCtrl.SetYAxis(this);
                    iComp = (MTBCtrlComponent)m_Device.GetRootCtrl().GetComponentFullConfig("MTBStageAxisX");
                    if (iComp is MTBCtrlCan29StageAxis)
                    {
                        MTBCtrlCan29StageAxis xAxis = iComp as MTBCtrlCan29StageAxis;
                        stageCtrl.SetXAxis(xAxis as MTBCtrlCan29StageAxis);
                    }
                }
            }


        }

        public override void Init()
        {
            base.Init();

            // This stage reference is needed before IsBusyState is set or OnPositionSettled runs.
            m_Stage = (MTBCtrlStage)m_Device.Root.GetComponentFullConfig("MTBStage");
        }

        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
                return false;

            try
            {
                // Monitoring is started on the stage under the name "MainCtrl", and only when this
                // axis is monitoring.
                if (IsMonitoring)
                {
                    IMTBBase stage = (IMTBBase)m_Device.Root.GetComponentFullConfig("MTBStage");
                    stage.StartMonitoring("MainCtrl");
                }
            }
            catch (Exception e)
            {
                // Any failure marks the configuration as changed and is rethrown as a
                // ControlWareMissMatch MTBException.
                ConfigurationHasChanged = true;
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
                    (MTBExceptionCode)MTBExceptionCode.ControlWareMissMatch, e);
            }

            return true;
        }

        public override BusyState IsBusyState
        {
            get
            {
                return base.IsBusyState;
            }
            set
            {
                // Going to NotBusy updates the axis first and then the stage; any busy state is
                // reported to the stage first and then to the axis.
                if (value == BusyState.NotBusy)
                {
                    base.IsBusyState = value;
                    m_Stage.UpdateBusy(value);
                }
                else
                {
                    m_Stage.UpdateBusy(value);
                    base.IsBusyState = value;
                }
            }
        }

        public override void OnPositionSettled(int position)
        {
            // The raw base handler is called here, not the base OnPositionSettled.
            base.OnPositionSettledRaw(position);

            // The axis is forced to NotBusy while the stage processes the settle, then the saved
            // state is restored; both assignments pass through the setter, so the stage gets two
            // UpdateBusy calls.
            BusyState busyState = IsBusyState;
            IsBusyState = BusyState.NotBusy;

            m_Stage.UpdateSettled();
            
            IsBusyState = busyState;
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); 
    }
}
