/*
 * Report tables for the AxioScope: the interface node at 0x47 and the focus node at 0x0F, with no
 * changers, servos or axes.
 */
namespace ZENLELIO.MTB.Config
{
    internal class ReportAxioScope : ReportCAN29Base
    {
        public ReportAxioScope()
            : base()
        {
            m_mainNode = 0x47;
        }

        protected override void InitTables()
        {
            m_CanNodes = new[]{
                                  new ListEntry("AxioScope Interface", 0x47),
                                  new ListEntry("Focus", 0x0F) 
                              };

            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }
    }
}
