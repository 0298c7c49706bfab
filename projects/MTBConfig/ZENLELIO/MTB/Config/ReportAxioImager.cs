/*
 * Supplies the component tables for one stand's report: after the inherited table setup runs, it
 * replaces the CAN node, changer, servo and axis tables with this stand's entries. Each entry
 * pairs a printed label with a number. ReportBase.GetReport walks the tables in array order and
 * passes each number to the matching info query. It prints one row for each query that succeeds.
 * Klappen and motor tables are not assigned here, so whatever the inherited setup leaves in them
 * is kept.
 */
namespace ZENLELIO.MTB.Config
{
    public class ReportAxioImager : ReportCAN29MainBase
    {
        protected override void InitTables()
        {
            // The base setup runs first so that the four assignments below win over anything it
            // puts into the same fields; swapping the order would let the inherited tables replace
            // these.
            base.InitTables();
            // Node rows are printed in this listed order, not sorted by number, so PowerSupply
            // (41) appears after DualTVTube (46); an entry whose version query fails is left out
            // of the table without any message.
            m_CanNodes = new ListEntry[] {
                new ListEntry("Main", 25),
                new ListEntry("MainBIOS", 21),
                new ListEntry("Reflector", 1),
                new ListEntry("Nosepiece", 2),
                new ListEntry("DIC Turret", 3),
                new ListEntry("ReflectedLight", 5),
                new ListEntry("TransmittedLight", 11),
                new ListEntry("Focus", 15),
                new ListEntry("Tubelens", 18),
                new ListEntry("TubeShutter", 19),
                new ListEntry("Sideport", 20),
                new ListEntry("LightControl", 27),
                new ListEntry("Condenser", 34),
                new ListEntry("DualTVTube", 46),
                new ListEntry("PowerSupply", 41),
                new ListEntry("StageCoax", 37),
                new ListEntry("StageXAxis", 38),
                new ListEntry("StageYAxis", 39),
                new ListEntry("Rearport", 43),
                new ListEntry("SafetyController", 45),
                new ListEntry("Ext.LampMirror", 50),
                new ListEntry("Ext.HXP Shutter", 54),
                new ListEntry("TL DIC Turret", 55),
                new ListEntry("Ext.PowerSupply", 57),
                new ListEntry("ExtFilterWheel", 66),
                new ListEntry("z-Positioning", 79),
            };
            // The same number may sit in several tables (55 is both a changer and a servo, 34 both
            // a node and a changer) because each table is queried by its own method.
            m_Changers = new ListEntry[] {
                new ListEntry("Reflector", 1),
                new ListEntry("Nosepiece", 2),
                new ListEntry("RL_DICTurret", 3),
                new ListEntry("RL_VirtualFilter", 4),
                new ListEntry("RL_BackFilter", 5),
                new ListEntry("RL_FrontFilter", 6),
                new ListEntry("RL_ApertureChanger", 7),
                new ListEntry("TL_VirtualFilter", 10),
                new ListEntry("TL_BackFilter", 11),
                new ListEntry("TL_FrontFilter", 12),
                new ListEntry("Tubelens", 18),
                new ListEntry("TubeShutter", 19),
                new ListEntry("Sideport", 20),
                new ListEntry("RL_Shutter", 29),
                new ListEntry("TL_Shutter", 30),
                new ListEntry("RLTLSwitch", 31),
                new ListEntry("CondenserContrast", 34),
                new ListEntry("CondenserFrontlens", 36),
                new ListEntry("TL_LsmPort", 42),
                new ListEntry("RL_LsmPort", 43),
                new ListEntry("Upper2TVPrisma", 46),
                new ListEntry("Lower2TVPrisma", 47),
                new ListEntry("Shutter2TV", 48),
                new ListEntry("ExtLampMirror", 49),
                new ListEntry("TL_DICTurret", 55),
                new ListEntry("ExtFilterwheel", 66),
            };
            // Rows keep this listed order, so HalogenLamp (41) prints after RL_LsmDiaphragm (44);
            // the servo query also fills the two deviation columns.
            m_Servos = new ListEntry[] {
                new ListEntry("RL_FieldStop", 8),
                new ListEntry("RL_Aperture", 9),
                new ListEntry("TL_FieldStop", 14),
                new ListEntry("CondenserAperture", 35),
                new ListEntry("FluoArc", 40),
                new ListEntry("RL_LsmDiaphragm", 44),
                new ListEntry("HalogenLamp", 41),
                new ListEntry("Ext.Lamp", 57),
                new ListEntry("RL_DICAzimuth", 51),
                new ListEntry("RL_DICShift", 52),
                new ListEntry("TL_DICShift", 55),
            };
            m_Axes = new ListEntry[] {
                new ListEntry("Focus", 15),
                new ListEntry("StageX", 38),
                new ListEntry("StageY", 39),
                new ListEntry("z-Positioning", 79),
            };
        }
    }
}
