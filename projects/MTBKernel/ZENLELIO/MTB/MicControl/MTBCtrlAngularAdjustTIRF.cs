using System;
using System.Threading;
using System.Reflection;
using ZENLELIO.MTB.Api;      // interfaces
using System.Globalization;
using System.Xml;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Verstellt manuell den Winkel eines TIRF-Scanners.
    /// </summary>
    public class MTBCtrlAngularAdjustTIRF : MTBCtrlContinual, IMTBTirfAngularAdjust
    {
        #region Constructors and Destructors

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="device">TIRF-Device</param>
        public MTBCtrlAngularAdjustTIRF(MTBCtrlDevice device)
            : base(device)
        {
            // Default: 80 steps per 300ms / Step from 80 to 128: 512 steps per 831 ms.
            m_SettleWaitTimeSmallStep = 60;
            m_SettleWaitTimeBigStep = 200;
            m_MaximumSmallStepSize = 208;
            m_IsCan29 = false;
            m_SettleWaitTimer = new Timer(FinishMove, null, Timeout.Infinite, Timeout.Infinite);
        }

        #endregion

        #region Fields

        /// <summary>
        /// log4net Logger instance.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Waittime after speed (75*4msec) for a small-step-move.
        /// </summary>
        private Int32 m_SettleWaitTimeSmallStep;

        /// <summary>
        /// Waittime after speed (75*4msec) for a big-step-move.
        /// </summary>
        private Int32 m_SettleWaitTimeBigStep;

        /// <summary>
        /// Maximum positions for a small move.
        /// </summary>
        private Int32 m_MaximumSmallStepSize;

        /// <summary>
        /// Wartet, bis der neue Zustand des Gerätes beendet ist.
        /// </summary>
        private Timer m_SettleWaitTimer;
        #endregion

        #region private Methods

        /// <summary>
        /// Schließt die Bewegung ab.
        /// </summary>
        /// <param name="state">Timer-Statusobjekt</param>
        private void FinishMove(Object state)
        {
            // Runs on a thread-pool thread. The target is reported as settled without rereading
            // the hardware, and only then are waiters on the event released.
            UpdateSettled(m_TargetPosition);
            m_SettledEvent.Set();
        }

        /// <summary>
        /// Ermittelt die Zeit bis zur Einstellung eines Zielstandes.
        /// </summary>
        /// <param name="position1">Anfangsstand</param>
        /// <param name="position2">Endstand</param>
        /// <returns>Zeit.</returns>
        private Int64 GetSettleWaitTime(Int32 position1, Int32 position2)
        {
            // Inclusive boundary: a distance of exactly m_MaximumSmallStepSize still counts as a
            // small step.
            if (Math.Abs(position2 - position1) <= m_MaximumSmallStepSize)
            {
                return m_SettleWaitTimeSmallStep;
            }

            return m_SettleWaitTimeBigStep;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialisiert die Kontrollbox mit den Konfigurationsdaten.<br/>
        /// Die XmlNode wird vom Methodenaufrufer reserviert und freigegeben. 
        /// </summary>
        /// <param name="node">Knoten im Konfigurations-XmlDocument.</param>
        /// <param name="toCompare">Konfigurationsobjekt zum Vergleich.</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {            
            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");

            base.InitFromXML(node, toCompare);

            try
            {
                XmlNode item;

                item = node["SettleWaitTimeSmallStep"];
                if(item != null)
                {
                    m_SettleWaitTimeSmallStep = Int32.Parse(item.InnerXml, CultureInfo.InvariantCulture);
                    // Negative values fall back to the default, while zero is accepted and gives
                    // no wait. A missing element keeps the constructor default.
                    if(m_SettleWaitTimeSmallStep < 0)
                        m_SettleWaitTimeSmallStep = 60;
                }
                item = node["SettleWaitTimeBigStep"];
                if(item != null)
                {
                    m_SettleWaitTimeBigStep = Int32.Parse(item.InnerXml, CultureInfo.InvariantCulture);
                    if(m_SettleWaitTimeBigStep < 0)
                        m_SettleWaitTimeBigStep = 200;
                }
                item = node["MaximumSmallStepSize"];
                if(item != null)
                {
                    m_MaximumSmallStepSize = Int32.Parse(item.InnerXml, CultureInfo.InvariantCulture);
                    if (m_MaximumSmallStepSize < 0)
                        m_MaximumSmallStepSize = 208;
                }
            }
            catch (Exception ex)
            {
                // Any parse failure in the three settings is rethrown as a configuration error
                // naming this control.
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
                    MTBExceptionCode.InternalError, ex, "AngularAdjustTIRF \"" + Name + "\"");
            }
        }

        /// <summary>
        /// Ruft Daten zur Steuerbox aus der Hardware ab und baut daraus ein neues Konfigurationsobjekt auf.<br/>
        /// War der Aufruf erfolgreich, gibt die Methode <b>true</b> zurück.
        /// </summary>
        /// <returns>True, wenn die Methode fehlerfrei ausgeführt wurde.</returns>
        public override bool InitFromHardware()
        {
            // The range query is only made once base hardware initialization has succeeded.
            if (!base.InitFromHardware())
                return false; 

            // Winkelbereich einstellen. Geht die Kommunikation schief, erfährt man das allerdings schon hier.
            String response;
            Boolean success = false;
            // If SendReadTIRF throws, success stays false and the method reports a communication
            // error.
            try
            {
                success = ((MTBCtrlDeviceTIRF)m_Device).SendReadTIRF("I", out response); // e.g. "254 12.5 3.19" // "255 30.0 7.66" 
                string[] parts = response.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int max = int.Parse(parts[0]);
                float angle = float.Parse(parts[1], CultureInfo.InvariantCulture);
                float volt = float.Parse(parts[2], CultureInfo.InvariantCulture);

                // The range is symmetric, ±max. Scales are rebuilt only when max changes. Example:
                // "254 12.5 3.19" maps positions -254..254 to -12.5..12.5 ° and -3.19..3.19 V.
                if(max != m_MaxPositionADValue)
                {
                    m_MinPositionADValue = -max;
                    m_MaxPositionADValue = max;
                    (m_PositionScales["°"]).SetScale(m_MinPositionADValue, m_MaxPositionADValue, -angle, angle, false);
                    (m_PositionScales["V"]).SetScale(m_MinPositionADValue, m_MaxPositionADValue, -volt, volt, false);
                }
                UpdatePosition(ReadPosition());
            }
            catch (Exception)
            {}
            if (!success)
            {
                ConfigurationHasChanged = true;
                TraceConfigChanged("Communication error", "", "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Bei Bedarf wird hier die Abfrage beim Gerät gestartet, welche die Calibration und Softwarelimit-Events auslöst.
        /// Diese Methode wird einmalig innerhalb eines Using-Blocks aufgerufen.
        /// </summary>
        /// <param name="clientID">Name des Methodenaufrufers.</param>
        /// <returns>Gibt in die gewünschte Monitoringabfrage gefunden hat <b>true</b> zurück.</returns>
        public override bool StartMonitoring(string clientID)
        {
            if (!base.StartMonitoring(clientID))
                return false;

            // Reading the position here brings the limit state up to date before monitoring
            // begins.
            UpdatePosition(ReadPosition());
            return true;           
        }

        /// <summary>
        /// Setzt die neue Soll-Position des Gerätes im physikalischen Wertebereich (see MTBCtrlRange.m_MinimumPosition,  m_MaximumPosition).<br/>
        /// Unmittelbar danach wird der Wert zurückgelesen und der Positionsstand auf den physikalischen Wert gesetzt (s.a. SetPositionCmd).     
        /// Diese Methode überprüft und verändert die Position nicht, das muss vor oder nach dem Aufruf geschehen.
        /// </summary>
        /// <param name="position">Soll.</param>
        /// <param name="mode">Positionssetzmodus.</param>
        /// <param name="timeout">Maximale Rückmeldeverzögerung.</param>
        public override Boolean SetPositionCmd(Int32 position, MTBCmdSetModes mode, Int32 timeout)
        {
            if (!base.SetPositionCmd(position, mode, timeout))
                return false;

            // Targets outside the range read from the hardware are rejected without sending
            // anything.
            if ((position < m_MinPositionADValue) || (position > m_MaxPositionADValue))
                return false;

            // Int32.MinValue means no settle has been reported yet, so wait for the first one. A
            // negative timeout falls back to m_SyncTimeout.
            if (m_SettledPosition == Int32.MinValue)
            {
                if (!m_SettledEvent.WaitOne(timeout >= 0 ? timeout : m_SyncTimeout, false))
                    return false;
            }

            if (position == m_Position)
                return false;                              // current position must be different

            if (position == m_TargetPosition)
                return false;                              // new target position must be different

            // Taken before the target changes, because the settle time depends on the distance
            // from the current position.
            Int32 oldPosition = m_Position;

            // Stored before sending so that FinishMove reports this target when the timer fires.
            m_TargetPosition = position;
            OnTargetPositionChanged(position);
            String command = String.Format("Gs{0}", position);

            if (!((MTBCtrlDeviceTIRF)m_Device).SendTIRF(command))
                return false;

            // One-shot timer: the infinite period makes FinishMove run once after the settle time.
            // Calling Change again before it fires restarts the wait for the newer target.
            // Example: 0 to 150 differs by 150 ≤ 208, so 60 ms; 0 to 250 waits 200 ms.
            m_SettleWaitTimer.Change(GetSettleWaitTime(oldPosition, position), Timeout.Infinite);

            if (!DoSynchronous(mode, timeout))
                return false;

            return true;
        }

        /// <summary>
        /// Ließt die Position des Gerätes im physikalische Wertebereich (see MTBCtrlRange.m_MinimumPosition,  m_MaximumPosition)
        /// von der Hardware und liefert diese zurück. Die gelesene Position wird zudem in der Methode
        /// UpdatePosition(position) als Positionsstand bekanntgegeben.
        /// </summary>
        /// <returns>Position.</returns>
        public override Int32 ReadPosition()
        {
            String response;
            // -1 signals a failed read. Otherwise only the first space-separated token of the
            // reply is used.
            if (!((MTBCtrlDeviceTIRF)m_Device).SendReadTIRF("P", out response))
                return -1;
            return int.Parse(response.Split(new[] { ' ' })[0]);
        }

        /// <summary>
        /// Aktualisiert die Positionsinformation und prüft auf Limitberührung.<br/>
        /// <br/>
        /// Hier bewirkt die Nutzung von Kapselungsanweisungen für den Limitfall, das Aufgerufene Events in dieser Routine 
        /// laufen auf einem eigenen Thread und die zugehörige graphische Bearbeitung auf GUIs etc. stören damit 
        /// nicht den Polling-Thread. 
        /// </summary>
        /// <param name="position">Ist.</param>
        public override void UpdatePosition(Int32 position)
        {
            base.UpdatePosition(position);

            // Max is tested before Min, so a position within tolerance of both counts as Max.
            // Events fire only when the limit state changes. Leaving a limit reports the limit
            // that was left, and a jump straight from one end to the other reports only the new
            // end.
            if (MTBTool.IsInRange(position, m_MaxPositionADValue, m_MaxADDeviation))
            {
                if (m_IsOnLimit != MTBLimits.Upper)
                {
                    OnHWLimitReached(true, MTBLimits.Upper);
                }
                m_IsOnLimit = MTBLimits.Upper;
            }
            else if (MTBTool.IsInRange(position, m_MinPositionADValue, m_MaxADDeviation))
            {
                if (m_IsOnLimit != MTBLimits.Lower)
                {
                    OnHWLimitReached(true, MTBLimits.Lower);
                }
                m_IsOnLimit = MTBLimits.Lower;
            }
            else
            {
                if (m_IsOnLimit != MTBLimits.None)
                {
                    OnHWLimitReached(false, m_IsOnLimit);
                }
                m_IsOnLimit = MTBLimits.None;
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Dispose für das IDisposable-Interface
        /// </summary>
        /// <param name="disposing">
        /// true, um Dispose von einem expliziten Aufruf (geplantes Aufräumen) auszulösen.<br/>
        /// false, um den Garbage Collector ausdrücklich aufzurufen.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled)
                    log.Debug("Dispose");

                // The timer is stopped first so FinishMove cannot fire on a disposed object. The
                // finally block ensures base disposal runs even if this fails.
                m_SettleWaitTimer.Dispose();
            }
            catch
            {
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
