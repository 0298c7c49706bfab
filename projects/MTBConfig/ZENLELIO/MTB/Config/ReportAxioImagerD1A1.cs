/*
 * Builds a reduced report that polls only the LightControl node, uses node 27 as the main node for
 * every component query, and lists six changers and one servo.
 */
namespace ZENLELIO.MTB.Config
{
    // using ReportCAN29Base because there is no main interface
    public class ReportAxioImagerD1A1 : ReportCAN29Base
    {
        public ReportAxioImagerD1A1()
        {
            m_mainNode = 27;
        }

        protected override void InitTables()
        {
            m_CanNodes = new ListEntry[] {
                new ListEntry("LightControl", 27),
            };
            m_Changers = new ListEntry[] {
                new ListEntry("Reflector",1),
                new ListEntry("Nosepiece",2),
                new ListEntry("Tubelens", 18),
                new ListEntry("RL_Shutter", 29),
				new ListEntry("TL_Shutter", 30),
				new ListEntry("RLTLSwitch",31),
            };
            m_Servos = new ListEntry[] {
                new ListEntry("HalogenLamp",41),
            };
            // A null axis table makes GetReport skip the axes section entirely.
            m_Axes = null;
        }
    }
}
