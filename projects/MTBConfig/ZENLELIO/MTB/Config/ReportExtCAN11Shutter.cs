/*
 * Reports on a single CAN11 shutter unit at node 19, which is both the only listed node and the
 * main node.
 */
namespace ZENLELIO.MTB.Config
{
    public class ReportExtCAN11Shutter : ReportCan11Base
    {
        public ReportExtCAN11Shutter()
        {
            m_mainNode = 19;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ListEntry[] {
                new ListEntry("ExtCAN11Shutter", 19)
            };
        }
    }
}
