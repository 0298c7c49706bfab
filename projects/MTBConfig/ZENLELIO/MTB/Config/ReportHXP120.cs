/*
 * Report tables for the HXP shutter on the single CAN node 0x36, with no changers, servos or axes.
 */
namespace ZENLELIO.MTB.Config
{
    internal class ReportHXP120 : ReportCAN29Base
    {
        public ReportHXP120()
            : base()
        {
            m_mainNode = 0x36;
        }

        protected override void InitTables()
        {
            m_CanNodes = new[]{
                                  new ListEntry("HXP Shutter", 0x36)
                              };

            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }
    }
}
