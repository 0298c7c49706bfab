namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Hardware Report for AxioVertA1.
    /// </summary>
    public class ReportAxioVertA1 : ReportCAN29Base
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        public ReportAxioVertA1()
        {
            // The changers below are reached through node 25, while LightControl is listed as its
            // own node 28.
            m_mainNode = 25; // Modules with changers
        }
        /// <summary>
        /// Hardware report tables for all Observer A1 modules, specify connected canNodes
        /// </summary>
        protected override void InitTables()
        {
            m_CanNodes = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("LightControl", 28),
            };
            m_Changers = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("Nosepiece", 2),
                new ReportBase.ListEntry("RLTLSwitch", 31)
            };
            m_Servos = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("HalogenLamp", 41),
            };
            m_Axes = null;
        }

    }

}
