/*
 * Report tables for the laser module on node 0x35, with one filter changer (component 1) and no
 * servos or axes.
 */
namespace ZENLELIO.MTB.Config
{
    internal class ReportLaserModule : ReportCAN29Base
    {
        public ReportLaserModule()
            : base()
        {
            m_mainNode = 0x35;
        }

        protected override void InitTables()
        {
            m_CanNodes = new[]{
                                  new ListEntry("LaserModule", 0x35)
                              };

            m_Changers = new[]
                             {
                                 new ListEntry("Filter", 1)
                             };
            m_Servos = null;
            m_Axes = null;
        }
    }
}
