using System;
using System.Text;


namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Report Klasse für HXP120V, wenns als CAN29 Gerät verstanden wird ;-)
    /// </summary>
    internal class ReportHXP120V : ReportCAN29Base
    {
        #region public functions
        // ***********************************************************************
        /// <summary>
        /// Konstruktor
        /// </summary>
        // ***********************************************************************

        #region public ReportHXP120V()
        public ReportHXP120V()
        {
            // HXP120V ist implizit als Node angemeldet Base=0x36
            this.m_mainNode = 54; //0x36;
            // The lamp's components are reported against the node itself and not through a main
            // interface.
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
            //die HWBase 0x36
            m_CanNodes = new ReportBase.ListEntry[1] { new ReportBase.ListEntry("HXP120 V", 0x36) };
            // Shutter and brightness are reported as changers with indices 0 and 1 on node 0x36.
            m_Changers = new ReportBase.ListEntry[2] { new ReportBase.ListEntry("Shutter", 0),
                                                       new ReportBase.ListEntry("Brightness", 1)};
            m_Servos = null;
            m_Axes = null;            
        }
        #endregion


        // ***********************************************************************
        /// <summary>
        /// zusätzliche Datentabellen abrufen und in Report einbauen
        /// Zugriff auf den Betribsstundenzähler der Lampe
        /// </summary>
        // ***********************************************************************
        #region protected override void GetAdditionalInformations(ref StringBuilder report)
        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            // The standard report comes first, so the hours line is always the last line.
            base.GetAdditionalInformations(ref report);

            //neues Config IO zum auslesen der Betriebsstunden (Descriptortabelle)
            MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);

            //Betriebsstundenabfrage aus der Descriptortabelle
            //From client point of view, the addressing is 16 bit
            //CANNode 0x36, Intfce1 (OP100), IndexObject 17 (lamp operating hours)
            UInt16 hours = io.ReadUShortDescriptorEntry(0x36, 1, 17);

            // The count is a 16-bit value, so it cannot be greater than 65535.
            report.Append("Lamp operating hours: " + hours.ToString() + "\r\n");
        }
          #endregion
        #endregion
    }
}
