

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Report Klasse für den FocusStabilizer
    /// </summary>
    internal class ReportFocusStabilizer : ReportCAN29Base
    {
        public ReportFocusStabilizer()
        {
            // The LED node 0x61 lies next to this address, but only 0x60 is the main node.
            this.m_mainNode = 96; //0x60;
        }


        #region protected member functions
        // ***********************************************************************
        /// <summary>
        /// Tabellenfelder aus Device-ReportClasse initialisieren
        /// solange nicht schoen überschreibbar - nur hier fällt mir nichts besseres ein.
        /// (Die Felder müssen alle auch im XML vorhanden sein!!!)
        /// </summary>
        // ***********************************************************************
        #region protected override void InitTables()
        protected override void InitTables()
        {
            // The LED is listed as its own CAN node so it appears in the report next to the
            // stabilizer.
            m_CanNodes = new ReportBase.ListEntry[2] { new ReportBase.ListEntry("FocusStabilizer", 96 /*0x60*/), new ReportBase.ListEntry("FocusStabilizerLED", 97 /*0x61*/) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }
        #endregion
        #endregion
    }
}
