/*
 * Controls a CAN-driven relay as a changer with discrete positions. SetPositionCmd checks the
 * target, reserves a process id with a timeout callback and sends the set command. Completion
 * comes either as a matching CAN message in AnalyseMessage or as the timeout. Both paths end in
 * OnSetPositionCompleted, which records the settled position, clears the busy state and signals
 * m_SettledEvent. Positions pass through two virtual conversion methods on the way to and from the
 * hardware. The CanRead setting from the XML decides whether ReadPosition asks the hardware or
 * returns the cached position.
 */
using System;
using ZENLELIO.MTB.Api;
using System.Xml;
using BelbeNia;
using System.Threading;

namespace ZENLELIO.MTB.MicControl
{
    //------------------------------------------------------------------------
    public class MTBRTCtrlCan29StandAloneRelais : MTBCtrlCan29Changer
    {

        //------------------------------------------------------------------------
        public MTBRTCtrlCan29StandAloneRelais(MTBCtrlDevice device)
            : base(device)
        {
            // Monitoring threads are switched off; StartMonitoring and StopMonitoring below also
            // return false without acting.
            m_UseMonitoringThreads = false;
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Gets the Parent device casted to MTBCtrlCanPortDevice.
        /// </summary>
        protected MTBCtrlCanPortDevice Device
        {
            // as yields null when the parent is another device type, and the members below then
            // throw NullReferenceException on first use.
            get { return m_Device as MTBCtrlCanPortDevice; }
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Gets a value indicating whether it is possible to read the current position.
        /// </summary>
        public bool CanRead
        {
            // Set only by InitFromXML. Until then it is false, so ReadPosition returns the cached
            // position.
            get;
            private set;
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Converts the hardware position to a mtb valid position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>Converted position.</returns>
        protected virtual int ConvertHwPositionToMtb(int position)
        {
            // Identity mapping. An override should be paired with ConvertMtbPositionToHw so that
            // the two directions stay inverse to each other.
            return position;
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Converts the mtb position to a hw valid position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>Converted position.</returns>
        protected virtual int ConvertMtbPositionToHw(int position)
        {
            return position;
        }

        //--------------------------------------------------------------------
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr,
            short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            byte[] range = null;

            if (message != System.DBNull.Value)
                range = (byte[])message;
            if (range == null || range.Length == 0)
                return;

            // Only a CAN29 message from the parent node, for command 83 and with this relay's id
            // in byte 0, gets past this filter.
            if (range[0] != m_CanID || msgType != CZCom_MessageType.CZCom_MessageType_CAN29
                || sourceAddr != (short)Device.CanNodeAddress || cmdNr != 83)
                return;

            switch (cmdClass)
            {
                case 9:
                    // Class 9 sub-number 2 is handled as the end of a switch. Byte 1 is the new
                    // hardware position, the process id reserved in SetPositionCmd is released,
                    // and completion runs on a thread-pool thread with success true, off the
                    // receive path.
                    if (cmdSubNr == 2)
                    {
                        this.UpdatePosition(this.ConvertHwPositionToMtb((int)(range[1])));
                        Device.CanProcIDs.ReleaseID(PID);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this.OnSetPositionCompleted), true);
                    }
                    break;
                default:
                    break;
            }
        }

        //--------------------------------------------------------------------
        protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            if (Motorization == MTBMotorization.None)
                return false;

            // wenn position schon erreicht is brauchen wir nix machen
            if (position == ReadPosition())
                return false;

            // Wenn Positionsanforderung außerhalb des gültigen Bereich liegt,
            // abbrechen
            if (position < MinPosition || position > MaxPosition)
                return false;

            // The target is announced before the id is reserved, so it is already set when the
            // command is rejected or fails below.
            OnTargetPositionChanged((short)position);

            // The id is reserved with m_SyncTimeout and OnSetPositionCompletedWithTimeout as
            // callback, so a relay that never answers still ends in OnSetPositionCompleted(false).
            // In this class the id is released by AnalyseMessage on completion or by the
            // failed-send branch.
            short procID = Device.CanProcIDs.RequestID(m_SyncTimeout, OnSetPositionCompletedWithTimeout, this.ID, position);

            // can message zusammenbauen
            byte[] setPosMessage = MTBTool.ConvertCan29Data((byte)this.m_CanID,
                (byte)this.ConvertMtbPositionToHw(position));

            // Befehl absetzen
            if (Device.CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)Device.CanNodeAddress, 16, 25,
                83, 2,
                procID, setPosMessage) == false)
            {
                // A failed send never produces a completion message, so the id is freed here.
                Device.CanProcIDs.ReleaseID(procID);
                return false;
            }

            // mode and timeout go to DoSynchronous. A false result there is returned as failure
            // even though the command was already sent.
            if (DoSynchronous(mode, timeout) == false)
                return false;

            return true;
        }

        //--------------------------------------------------------------------
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            base.InitFromXML(node, toCompare);

            // A missing CanRead attribute means the position can be read. A present attribute must
            // parse as true or false in any letter case, or bool.Parse throws FormatException.
            XmlAttribute xaCanRead = node.Attributes["CanRead"];
            if (xaCanRead != null)
            {
                CanRead = bool.Parse(xaCanRead.InnerText);
            }
            else
            {
                CanRead = true;
            }
        }

        //--------------------------------------------------------------------
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
                return false;

            try
            {
                // Any exception from the first read marks the configuration as changed and is
                // rethrown as ControlWareMissMatch. A -1 from ReadPosition does not throw and is
                // stored as the position.
                this.UpdatePosition(ReadPosition());
            }
            catch (Exception exc)
            {
                ConfigurationHasChanged = true;
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.ControlWareMissMatch, exc);
            }

            return true;
        }

        //-----------------------------------------------------------------------
        /// <summary>liest die derzeitige Relaisposition</summary>
        /// <returns>Position</returns>
        public override int ReadPosition()
        {
            // Without readable hardware, or without motorization, the cached m_Position is
            // returned and nothing is sent.
            if (!CanRead )
                return m_Position;

            if( Motorization == MTBMotorization.None )
                return m_Position;

            object answer;

            // Relaisposition auslesen
            if (Device.CanPort.SendReadCan29Msg( 
                (short)Device.CanNodeAddress, 
                16, // src address
                24, // cmd class : read
                83, 
                2, 
                new byte[] { (byte)this.m_CanID }/* auszulesender Wechsler */, 
                out answer, 
                Device.CanProcID, 
                0) == false)
            {
                return -1;
            }

            if (answer == null)
                return -1;

            // An answer of four bytes or more carries a word at offset 2; a non-zero word raises
            // NotSupported through OnMTBError and gives -1. Otherwise byte 1 is the hardware
            // position, e.g. {id, 1} gives 1 before conversion.
            if (((byte[])answer).Length >= 4 && MTBTool.ConvertCan29UShort((byte[])answer, 2)!= 0)
            {
                OnMTBError( MTBExceptionCode.NotSupported, String.Empty);
                return -1;
            }

            return ConvertHwPositionToMtb(((byte[])answer)[1]);
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Does not start any monitoring.
        /// </summary>
        /// <param name="clientID">The client ID.</param>
        /// <returns>always false</returns>
        public override bool StartMonitoring(string clientID)
        {
            return false;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Does not stop any monitoring.
        /// </summary>
        /// <param name="clientID">The client ID.</param>
        /// <returns>always false</returns>
        public override bool StopMonitoring(string clientID)
        {
            return false;
        }

        //-----------------------------------------------------------------------
        public override bool IsBusy
        {
            // Busy covers every BusyState other than NotBusy.
            get { return m_IsBusy != BusyState.NotBusy; }
        }

        protected void OnSetPositionCompletedWithTimeout()
        {
            // Timeout path registered with RequestID; it completes with success false.
            OnSetPositionCompleted(false);
        }

        //--------------------------------------------------------------------
        protected void OnSetPositionCompleted(object successObj)
        {
            // null counts as failure; otherwise the argument is unboxed as bool, as with the boxed
            // true queued by AnalyseMessage.
            bool success = successObj != null && (bool)successObj;

            OnSetPositionCompleted(success);
        }

        //--------------------------------------------------------------------
        protected virtual void OnSetPositionCompleted(bool success)
        {
            // Both outcomes take the same steps. The event is set last, so a waiting caller sees
            // the settled position and the cleared busy state.
            this.UpdateSettled((int)this.Position);
            this.m_Device.UpdateComponentIsBusy(this.m_ID, BusyState.NotBusy);

            // transmit end of approach to waiting method
            m_SettledEvent.Set();
        }
    }
}
