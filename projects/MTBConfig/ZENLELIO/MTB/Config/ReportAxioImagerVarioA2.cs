/*
 * Report tables for the Axio Imager Vario A2. The main node is 0x19, and there are four CAN nodes,
 * four changers and two servos, but no axes.
 */
namespace ZENLELIO.MTB.Config
{
    public class ReportAxioImagerVarioA2 : ReportCAN29Base
    {
        public ReportAxioImagerVarioA2() : base()
        {
            // 0x19 is not in the CAN node list below; it is used only as the main node.
            m_mainNode = 0x19;
        }

        protected override void InitTables()
        {
            // IDs mix notations: 0xF is the Focus node, the others are hexadecimal node IDs.
            m_CanNodes = new[]
                             {
                                 new ListEntry("Focus", 0xF),
                                 new ListEntry("LightControl", 0x1B),
                                 new ListEntry("USBCAN", 0x1C),
                                 new ListEntry("ExtLamp", 0x39)
                             };

            m_Changers = new[]
                             {
                                 new ListEntry("Reflector", 1),
                                 new ListEntry("Nosepiece", 2),
                                 new ListEntry("Tubelens", 18),
                                 new ListEntry("RL_Shutter", 29)
                             };

            m_Servos = new[]
                           {
                               new ListEntry("HalogenLamp", 41),
                               new ListEntry("ExtHalogenLamp", 57)
                           };

            // No axes are reported for this stand.
            m_Axes = null;
        }
    }
}
