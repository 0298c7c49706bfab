/*
 * Report tables for the stereo main unit on node 0x19, with no changers, servos or axes.
 */
namespace ZENLELIO.MTB.Config
{
    public class ReportWegaMain : ReportSteREOBase
    {
        public ReportWegaMain() : base()
        {
            m_mainNode = 0x19;
        }

        protected override void InitTables()
        {
            m_CanNodes = new[]
                             {
                                 new ListEntry("Main", 0x19)
                             };

            m_Changers = null;

            m_Servos = null;

            m_Axes = null;
        }
    }
}
