/*
 * A CAN29 stage device whose statistics are built in Init, after the base Init, rather than in the
 * constructor. Until Init has run, Statistics is null and GetComponentInfoXML cannot delegate to
 * it. The single branch registered depends on the node address, so each device reports one axis.
 */
using System;
using System.Collections.Generic;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlStageDeviceVitro :
    MTBCtrlCan29StageDevice, IMTBCan29StatisticsDevice
    {
        private MTBCan29Statistics m_Statistics;

        public MTBCtrlStageDeviceVitro(MTBCtrlRoot root)
            :base(root)
        {
        }

        public MTBCan29Statistics Statistics
        {
            get { return m_Statistics; }
        }

        public override void Init()
        {
            base.Init();

            // determine branch to verify
            Dictionary<UInt16, String> a_Branches = new Dictionary<UInt16, string>();
            // Node address 38 is labelled the X axis with the axis 0 object. Any other address is
            // labelled the Y axis with the axis 1 object.
            if (m_CanNodeAddress == 38)
            {
                a_Branches.Add((UInt16)(CZCROOTLib.MessageAddress.mcProcApplRangeMin | CZCROOTLib.MessageAddress.mcObjAxis0 | (UInt16)CZCROOTLib.MessageAddress.mcCmdReset), "Stage X Axis");
            }
            else
            {
                a_Branches.Add((UInt16)(CZCROOTLib.MessageAddress.mcProcApplRangeMin | CZCROOTLib.MessageAddress.mcObjAxis1 | (UInt16)CZCROOTLib.MessageAddress.mcCmdReset), "Stage Y Axis");
            }
            m_Statistics = new MTBCan29Statistics(this, a_Branches); 
        }

        public override string GetComponentInfoXML()
        {
            // In this device we have only statistics as additional information, but we have no list of components like the light path
            return m_Statistics.GetComponentInfoXML();
        }
    }
}
