/*
 * Report tables for the AutoFocus device: two CAN nodes, with the main node at 0x60, and no
 * changers, servos or axes.
 */
namespace ZENLELIO.MTB.Config
{
    internal class ReportAutoFocus : ReportCAN29Base
    {
        public ReportAutoFocus()
            : base()
        {
            m_mainNode = 0x60;
        }

        protected override void InitTables()
        {
            m_CanNodes = new[]{
                                  new ListEntry("AutoFocus", 0x60),
                                  new ListEntry("AutoFocusLED", 0x61)
                              };

            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }
    }
}
