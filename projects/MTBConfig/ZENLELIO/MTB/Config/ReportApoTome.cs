/*
 * Report tables for a single CAN node: one node entry, two servo entries, and null changer and
 * axis tables. The constructor sets m_mainNode to 4.
 */
namespace ZENLELIO.MTB.Config
{
    public class ReportApoTome : ReportCan11Base
    {
        public ReportApoTome()
        {
            m_mainNode = 4;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ReportBase.ListEntry[]
                {
                    new ReportBase.ListEntry("ApoTome",(int) Address.Names.apotome),
                };
            m_Changers = null;
            m_Servos = new ReportBase.ListEntry[]
                {
                    new ReportBase.ListEntry("Phase",(int) Address.Indices.apotome_phase), 
					new ReportBase.ListEntry("Focus",(int) Address.Indices.apotome_focus)		
                };
            m_Axes = null;
        }
    }
}
