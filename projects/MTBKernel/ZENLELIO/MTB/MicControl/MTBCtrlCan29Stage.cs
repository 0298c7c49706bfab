/*
 * Stage controller for a CAN29 device that holds references to its X and Y axis components. During
 * XML init it looks up the axis components in the device configuration and keeps any that are
 * CAN29 stage axes. The axes also push themselves in through SetXAxis and SetYAxis, so the pairing
 * is completed from whichever side initializes later.
 */
using System.Reflection;

using System.Xml;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlCan29Stage : MTBCtrlStage
    {
        public MTBCtrlCan29Stage(MTBCtrlDevice device) : base(device)
        {
            // Sets the inherited m_IsCan29 flag for this stage.
            m_IsCan29 = true;
        }

        public void SetXAxis(MTBCtrlCan29StageAxis axis)
        {
            m_XAxis = axis;
        }

        public void SetYAxis(MTBCtrlCan29StageAxis axis)
        {
            m_YAxis = axis;
        }

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");
            base.InitFromXML(node, toCompare);

            MTBCtrlComponent iComp;
            iComp = (MTBCtrlComponent)m_Device.GetComponentFullConfig("MTBStageAxisX");
            // If the component is absent or of another type, m_XAxis keeps any axis already set
            // through SetXAxis.
            if (iComp is MTBCtrlCan29StageAxis)
            {
                MTBCtrlCan29StageAxis axis = iComp as MTBCtrlCan29StageAxis;
                m_XAxis = axis;
            }

            // look for Y axis
            iComp = (MTBCtrlComponent)m_Device.GetComponentFullConfig("MTBStageAxisY");
            if (iComp is MTBCtrlCan29StageAxis)
            {
                MTBCtrlCan29StageAxis axis = iComp as MTBCtrlCan29StageAxis;
                m_YAxis = axis;
            }
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);

    }
}
