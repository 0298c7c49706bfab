
/*
 * Three report classes on the CAN11 protocol, for a stand and two separate units, each setting in
 * its constructor the main node that every component command is sent to. The stand class fills
 * node, changer, klappen and servo tables. The focus and tube shutter classes fill only a node
 * table, so their reports contain just the firmware table.
 */
namespace ZENLELIO.MTB.Config
{
    public class ReportAxiovert200 : ReportCan11Base
    {
        public ReportAxiovert200()
        {
            m_mainNode = 8;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ListEntry[] {
                new ListEntry("Main", 8), 
                new ListEntry("Focus", 6)
            };
            m_Changers = new ListEntry[] {
                new ListEntry("Reflector",1),
                new ListEntry("Nosepiece",2),
                new ListEntry("Ext. Filterwheel",4),
                new ListEntry("CondenserTurret",32),
                new ListEntry("Optovar",36),
                new ListEntry("Baseport Slider",38),
                new ListEntry("Sideport Turret", 39),
                new ListEntry("Ext.LampMirror",51),
                new ListEntry("Rearport Slider",53),
            };
            // Klappen entries go to GetKlappenInfo, which sends commands with the letter k, e.g.
            // Ck1,0 for FL Shutter.
            m_Klappen = new ListEntry[] {
                new ListEntry("FL Shutter",1),
            };
            m_Servos = new ListEntry[] {
                new ListEntry("Aperture",33),
            };
            m_Axes = null;
        }
    }

    public class ReportAxiovert200Focus : ReportCan11Base
    {
        public ReportAxiovert200Focus()
        {
            m_mainNode = 6;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ListEntry[] {
                new ListEntry("Focus", 6)
            };
        }
    }

    public class ReportAxiovert200TubeShutter : ReportCan11Base
    {
        public ReportAxiovert200TubeShutter()
        {
            m_mainNode = 26;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ListEntry[] {
                new ListEntry("TubeShutter", 38)
            };
        }
    }
}
