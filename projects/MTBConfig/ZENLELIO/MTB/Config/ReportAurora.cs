/*
 * Supplies the report tables for the Aurora stand. It lists ten CAN nodes, twelve changers, two
 * servos and two axes. The safety, version and component queries come from ReportCAN29MainBase.
 */
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    public class ReportAurora : ReportCAN29MainBase
    {
        protected override void InitTables()
        {
            // The base tables are set up first, but all four tables are then reassigned here, so
            // only the values below take effect.
            base.InitTables();

            // The node IDs are hexadecimal; 0x19, named "Main", is also the node that
            // ReportCAN29MainBase checks for communication and queries for component info.
            m_CanNodes = new[]
                             {
                                 new ListEntry("Main", 0x19),
                                 new ListEntry("MainBIOS", 0x15),
                                 new ListEntry("Companion-1", 0x1B),
                                 new ListEntry("Companion-2", 0x1C),
                                 new ListEntry("Focus", 0x0F),
                                 new ListEntry("CondenserFocus", 0x3F),
                                 new ListEntry("SafetyController", 0x2D),
                                 new ListEntry("ExtLampMirror", 0x32),
                                 new ListEntry("ExtFilterWheel", 0x42),
                                 new ListEntry("DualTVTube", 0x2E)
                             };

            // Changer numbers are decimal component IDs and are not in numeric order.
            m_Changers = new[]
                             {
                                 new ListEntry("Reflector", 1),
                                 new ListEntry("Nosepiece", 2),
                                 new ListEntry("RL_Shutter", 29),
                                 new ListEntry("RLUniblitzShutter", 65),
                                 new ListEntry("TL_Shutter", 30),
                                 new ListEntry("RLTLSwitch", 31),
                                 new ListEntry("RL_RearPort", 43),
                                 new ListEntry("ExtLampMirror", 50),
                                 new ListEntry("ExtFilterwheel", 66),
                                 new ListEntry("Upper2TVPrisma", 46),
                                 new ListEntry("Lower2TVPrisma", 47),
                                 new ListEntry("Shutter2TV", 48)
                             };

            m_Servos = new[]
                           {
                               new ListEntry("FluoArc", 40),
                               new ListEntry("HalogenLamp", 41),
                           };

            // The axis IDs match the Focus and CondenserFocus node IDs above: 0x0F and 63 (0x3F).
            // The name "CoondenserFocus" is printed as written.
            m_Axes = new[]
                         {
                             new ListEntry("Focus", 0x0F),
                             new ListEntry("CoondenserFocus", 63)
                         };
        }
    }
}
