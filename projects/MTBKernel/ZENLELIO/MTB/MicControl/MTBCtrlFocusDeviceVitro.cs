/*
 * A CAN29 focus device that also keeps statistics. Its constructor registers one branch, keyed by
 * a combined message address and labelled "Focus", with an MTBCan29Statistics object. That object
 * then backs both the Statistics property and the component info XML.
 */
using System;
using System.Collections.Generic;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlFocusDeviceVitro : 
    MTBCtrlCan29FocusDevice, IMTBCan29StatisticsDevice
    {
        private MTBCan29Statistics m_Statistics;

        public MTBCtrlFocusDeviceVitro(MTBCtrlRoot root)
            :base(root)
        {
            // determine branch to verify
            Dictionary<UInt16, String> a_Branches = new Dictionary<UInt16, string>();
            // The key ORs the application range, the axis 0 object and the reset command into one
            // 16-bit address.
            a_Branches.Add((UInt16)(CZCROOTLib.MessageAddress.mcProcApplRangeMin | CZCROOTLib.MessageAddress.mcObjAxis0 | (UInt16)CZCROOTLib.MessageAddress.mcCmdReset), "Focus");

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
