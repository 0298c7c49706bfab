/*
 * A CAN29 focus-type device for Z positioning that builds its statistics in the constructor. The
 * statistics hold one branch, the axis 0 reset address labelled "Z Positioning". Statistics is
 * therefore set as soon as construction completes, and GetComponentInfoXML simply delegates to it.
 */
using System;
using System.Collections.Generic;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlZPositioningDeviceVitro :
    MTBCtrlCan29FocusDevice, IMTBCan29StatisticsDevice
    {
        private MTBCan29Statistics m_Statistics;

        public MTBCtrlZPositioningDeviceVitro(MTBCtrlRoot root)
            :base(root)
        {
            // determine branch to verify
            Dictionary<UInt16, String> a_Branches = new Dictionary<UInt16, string>();
            a_Branches.Add((UInt16)(CZCROOTLib.MessageAddress.mcProcApplRangeMin | CZCROOTLib.MessageAddress.mcObjAxis0 | (UInt16)CZCROOTLib.MessageAddress.mcCmdReset), "Z Positioning");

            m_Statistics = new MTBCan29Statistics(this, a_Branches); 
        }

        public MTBCan29Statistics Statistics
        {
            get { return m_Statistics; }
        }

        public override string GetComponentInfoXML()
        {
            return m_Statistics.GetComponentInfoXML();
        }
    }
}
