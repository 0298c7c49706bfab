
namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Report Klasse für lyra, wenns als CAN29 Gerät verstanden wird ;-)
    /// </summary>
    internal class ReportLyra : ReportCAN29Base
    {
        #region public functions
        // ***********************************************************************
        /// <summary>
        /// Konstruktor
        /// </summary>
        // ***********************************************************************

        #region public ReportLyra()
        public ReportLyra()
        {
            // LYRA ist implizit als Node angemeldet lyra Base=0x38
            this.m_mainNode = 56; //0x38;
            // Components are reported against the node itself and not through a main interface.
            m_HasMainInterfaceForComponents = false;
        }
        #endregion

        #endregion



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
            // The address must match m_mainNode set in the constructor; both are given as literals
            // and are not linked.
            m_CanNodes = new ReportBase.ListEntry[1] { new ReportBase.ListEntry("Lyra", 56 /*0x38*/) };
            // The numbers are component indices on the Lyra node, not CAN node addresses.
            m_Changers = new ReportBase.ListEntry[2] { new ReportBase.ListEntry("BeamSplitter", 5),
                                                       new ReportBase.ListEntry("CalibrationTarget", 6)};
            m_Servos = null;
            // Axes are numbered from 1, following on from the changer indices 5 and 6.
            m_Axes = new ReportBase.ListEntry[4] { new ReportBase.ListEntry("FocusAdjust", 1),
                                                   new ReportBase.ListEntry("XAdjust", 2),
                                                   new ReportBase.ListEntry("YAdjust", 3),
                                                   new ReportBase.ListEntry("PhiAdjust", 4)
                                                 };
        }
        #endregion
        #endregion

    }
}
