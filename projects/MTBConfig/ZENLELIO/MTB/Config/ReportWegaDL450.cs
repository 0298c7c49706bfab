/*
 * Report tables for the DL450 on node 0x65, with no changers, servos or axes; other behaviour
 * comes from ReportSteREOBase.
 */
namespace ZENLELIO.MTB.Config
{
    public class ReportWegaDL450 : ReportSteREOBase
    {
        public ReportWegaDL450() : base()
        {
            m_mainNode = 0x65;
        }

        protected override void InitTables()
        {
            m_CanNodes = new[]
                             {
                                 new ListEntry("DL450", 0x65)
                             };

            m_Changers = null;

            m_Servos = null;

            m_Axes = null;
        }
    }
}
