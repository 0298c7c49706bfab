/*
 * Report tables for the external lamp mirror (node 0x32) and its USB/CAN converter (node 0x48),
 * with no changers, servos or axes.
 */
namespace ZENLELIO.MTB.Config
{
    internal class ReportExtLampMirror : ReportCAN29Base
    {
        public ReportExtLampMirror()
            : base()
        {
            m_mainNode = 0x32;
        }

        protected override void InitTables()
        {
            m_CanNodes = new[]{
                                  new ListEntry("Ext. LampMirror", 0x32),
                                  new ListEntry("USB/CAN Converter", 0x48)
                              };

            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }
    }
}
