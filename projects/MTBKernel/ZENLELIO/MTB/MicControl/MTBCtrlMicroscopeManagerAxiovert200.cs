using ZENLELIO.MTB.Api;
using log4net;
using System.Reflection;
namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// AV200 Mikroskopmanager
    /// Darüberhinaus fungiert der AV200 Mikroskopmanager als Überwachungsthread über die MC-und PIC-Module
    /// Der AV200 Mikroskopmanager exisitert pro Mikroskopsstativ
    /// </summary>
    public class MTBCtrlMicroscopeManagerAxiovert200 : MTBCtrlMicroscopeManagerAxioPlanVert
    {
        #region Konstruktoren

 
        /// <summary>
        /// AV200 Mikroskopmanager
        /// Darüberhinaus fungiert der AV200 Mikroskopmanager als Überwachungsthread über die MC-und PIC-Module
        /// Der AV200 Mikroskopmanager exisitert pro Mikroskopsstativ
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlMicroscopeManagerAxiovert200(MTBCtrlDevice device) :
            base(device)
        {
            // Set after the base constructor, so it overrides any key count the base assigned.
            m_KeyCount = 2;
        }

        #endregion


        #region Initialisierung und Schließen der Schnittstelle Mikro-Control 


        /// <summary>
        /// Runs the shared initialisation first and only then turns on the monitoring threads that
        /// poll the stand's keys.
        /// </summary>
        public override void Init()
        { 
            if (log.IsDebugEnabled)
                log.Debug("Init");

            base.Init();

            //
            // zyklisches Überwachen der Tasten (nur AV200)
            //
            m_UseMonitoringThreads = true;
        }

        #endregion

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Statusbit-Monitoring und Reset  

        /// <summary>
        /// Only set bits of the key request byte raise a key event, even if already set before;
        /// base handling is skipped.
        /// </summary>
        public override void DoStatusByteMonitoring(int byteNr, int bitNr, bool isSet, bool wasSet)
        {
            //
            // Request Key-Events
            //
            if (byteNr == (int)MTBPLPBuffer.eByte.RequestKeyState && isSet == true)
                OnMTBKeyFunctionsExecuteEvent(bitNr);
        }

        #endregion


    }
}
