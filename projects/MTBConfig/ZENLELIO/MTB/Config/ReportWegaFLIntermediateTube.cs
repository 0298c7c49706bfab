/*
 * Report tables for the FL intermediate tube on node 0x66, with no changers, servos or axes.
 */
namespace ZENLELIO.MTB.Config
{
    public class ReportWegaFLIntermediateTube : ReportSteREOBase
    {
        public ReportWegaFLIntermediateTube() : base()
        {
            m_mainNode = 0x66;
        }

        protected override void InitTables()
        {
            m_CanNodes = new[]
                             {
                                 new ListEntry("FL Intermediate Tube", 0x66)
                             };

            m_Changers = null;

            m_Servos = null;

            m_Axes = null;
        }
    }
}
