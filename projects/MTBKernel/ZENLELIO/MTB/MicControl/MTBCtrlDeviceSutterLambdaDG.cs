/*
 * Drives a DG4/DG5 controller by sending single command bytes and tracking the bytes the device
 * sends back. Every byte received passes through OnReceivedByte, which updates the shared
 * trigger-buffer and trigger-mode state. These bytes come either from a send-and-read in
 * SendReadToCharacter or from the asynchronous message handler. SendReadToCharacter reads that
 * state before sending: while a trigger buffer runs, it lets through only the stop command or the
 * byte that closes the current trigger mode. ReadConfigurationAndStatus resets the tracking fields
 * on connection, and InitComponentsFromHardware folds component configuration changes into the
 * device flag.
 */
using System;
using System.Collections;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using BelbeNia;
using log4net;
using ZENLELIO.MTB.Api;

//DG4
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlDeviceSutterLambdaDG:MTBCtrlDeviceSutter
    { 
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Defination of event
        public delegate void TriggerBufferModeStoppedHandler();
        /// <summary>
        /// Occurs when the TriggerBuffer stopped from the device.
        /// </summary>
        public event TriggerBufferModeStoppedHandler TriggerBufferModeStoppedEvent;

        /// <summary>
        /// Most recent byte received from the device other than the failure code; set to 0xff
        /// whenever configuration and status are read.
        /// </summary>
        protected byte m_LastCmdAcknowledged;
        /// <summary>
        /// Last trigger-mode code the device reported; set to noCommand when the byte one above
        /// that code arrives. SendReadToCharacter uses it to decide which byte may pass while the
        /// buffer runs.
        /// </summary>
        protected byte m_TriggerMode;
        /// <summary>
        /// True from receipt of the trigger-buffer-active byte until the stop-trigger-buffer byte
        /// arrives.
        /// </summary>
        protected bool m_TriggerBufferIsActive;


        /// <summary>
        /// Identifies itself as DG4 for both protocol and controller; the trigger buffer counts as
        /// inactive until the device reports otherwise.
        /// </summary>
        public MTBCtrlDeviceSutterLambdaDG(MTBCtrlRoot root):base(root)
        {
            m_ProtocolType = "DG4";
            m_ControllerID = "DG4";

            m_TriggerBufferIsActive = false;
        }

        #region Connection

        /// <summary>
        /// Runs on connection: the status-line byte goes out first, then the acknowledgement and
        /// trigger-mode fields are put back to their starting values.
        /// </summary>
        protected override void ReadConfigurationAndStatus()
        {
            //Send empty Command to activate status line
            SendSutter((byte)CommandType.enableStatusLine);

            m_ApplicationName = m_ApplicationNameDefine + " DG4/DG5";

            m_LastCmdAcknowledged = 0xff;
            m_TriggerMode = 0; 
        }

        #endregion Connection

        #region Send

        /// <summary>
        /// Sends one command byte and, when appropriate, collects the reply up to and including
        /// toRead. There are three paths: a restricted raw send while a trigger buffer runs, a
        /// send-and-read for a new command, and a raw send with a pause for a repeated byte or the
        /// status-line byte. On success readBytes is non-null, and empty on the raw paths; on
        /// failure it is null and false is returned.
        /// </summary>
        public override bool SendReadToCharacter(byte toSend, byte toRead, out byte[] readBytes)
        {
            readBytes = null;

            // IF you use trigger buffer mode, you are not allowed to send anything to the device until buffer mode stopped
            if (m_TriggerBufferIsActive && m_TriggerMode != (byte)CommandType.noCommand)
            {
                // Only two bytes pass: the stop command, or the trigger-mode code plus one. For
                // example, with m_TriggerMode holding code c, byte c+1 is accepted and any other
                // byte is refused. No reply is read here, so the trigger state changes only when
                // the device's answer reaches OnReceivedByte by another path.
                if(toSend==(byte)CommandType.stopTriggerBufferMode || toSend ==(m_TriggerMode+1))
                {
                    m_LastByteSent = toSend;
                    if (m_CanPort.SendSyncOutRaw(toSend))
                    {
                        readBytes = new byte[0];
                        return true;
                    }
                    else
                    {
                        if (log.IsErrorEnabled)
                        {
                            log.Error("MTBCtrlDeviceSutterLambdaDG.SendReadToCharacter(" + toSend.ToString() + ", " + toRead.ToString() + "): CanPort.SendSyncOutRaw() returned false !!");
                        }
                        return false;
                    }
                }
                else
                {
                    if (log.IsErrorEnabled)
                    {
                        log.Error("MTBCtrlDeviceSutterLambdaDG.SendReadToCharacter(" + toSend.ToString() + ", " + toRead.ToString() + "): refused to send while while ringbuffer is active !!");
                    }

                    return false;
                }
            }

            // Aktuellen Befehl nur senden, wenn er nicht gerade der letzte war
            // try to resend status command if last is not the same
            if ((toSend != m_LastByteSent) && (toSend != (byte)CommandType.enableStatusLine))
            {
                // Recorded before the send, so if this send fails, a retry of the same byte takes
                // the raw-send branch below and returns without reading a reply.
                m_LastByteSent = toSend;
                object oBytes;
                // Blocks up to m_CompletionTimeout waiting for bytes ending in toRead.
                if (((IPort)m_CanPort).SendReadToCharacterRaw(toSend, toRead, out oBytes, m_CompletionTimeout))
                {
                    try
                    {
                        byte[] Bytes = (byte[])oBytes;
                        // A reply counts only if it ends with toRead; e.g. with toRead 0x31,
                        // {0x30, 0x31} is accepted but {0x30} or an empty reply is rejected.
                        if (Bytes != null
                            && Bytes.Length > 0
                            && Bytes[Bytes.Length - 1] == toRead)
                        {
                            // Every byte of the reply is copied and fed on, so the trigger state
                            // sees each acknowledgement and not just the last one.
                            readBytes = new byte[Bytes.Length];
                            Array.Copy(Bytes, readBytes, Bytes.Length);

                            for (int Run = 0; Run < readBytes.Length; Run++)
                            {
                                OnReceivedByte(readBytes[Run]);
                            }

                            return true;
                        }
                        else
                        {
                            if (log.IsErrorEnabled)
                            {
                                log.Error("MTBCtrlDeviceSutterLambdaDG.SendReadToCharacter(" + toSend.ToString() + ", " + toRead.ToString() + "): wrong response from CanPort.SendReadToCharacterRaw");
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A reply that is not a byte array throws on the cast and ends here; the
                        // method then returns false.
                        if (log.IsErrorEnabled)
                        {
                            log.Error("MTBCtrlDeviceSutterLambdaDG.SendReadToCharacter(" + toSend.ToString() + ", " + toRead.ToString() + "):Exception while processing response from CanPort.SendReadToCharacterRaw()");
                        }
                    }
                }
                else
                {
                    if (log.IsErrorEnabled)
                    {
                        log.Error("MTBCtrlDeviceSutterLambdaDG.SendReadToCharacter(" + toSend.ToString() + ", " + toRead.ToString() + "): CanPort.SendReadToCharacterRaw() returned false !!");
                    }
                }
            }
            else
            {
                // A repeated byte or the status-line byte is written without waiting for a reply;
                // the pause gives the device time to take it before the next command.
                if (m_CanPort.SendSyncOutRaw(toSend))
                {
                    // wait to give device to time for acknowledgement
                    if (m_TimeBetweenCommands > 0)
                    {
                        Thread.Sleep(m_TimeBetweenCommands);
                    }
                    readBytes = new byte[0];
                    return true;
                }
                else
                {
                    if (log.IsErrorEnabled)
                    {
                        log.Error("MTBCtrlDeviceSutterLambdaDG.SendReadToCharacter(" + toSend.ToString() + ", " + toRead.ToString() + "): CanPort.SendSyncOutRaw() returned false !!");
                    }
                }
            }
            // Reached by every failed send-and-read path, with readBytes still null.
            return false;
        }

        #endregion Send


        /// <summary>
        /// Initialize the components from hardware configuration. 
        /// Set the ComponentsHasChanged flag if the device configuration has changed
        /// (e.g. number of positions).
        /// </summary>
        protected override void InitComponentsFromHardware()
        {
            // Init components
            lock (m_Components.SyncRoot)
            {
                // Every component is reinitialised under the collection lock; each value must be
                // an MTBCtrlIdent or the cast throws.
                foreach (DictionaryEntry Component in m_Components)
                {
                    ((MTBCtrlIdent)Component.Value).InitFromHardware();

                    // Only MTBCtrlSutterLambdaDG components can raise the device's
                    // ConfigurationHasChanged flag; this loop sets it but never clears it.
                    if (Component.Value is MTBCtrlSutterLambdaDG)
                    {
                        if (((MTBCtrlIdent)Component.Value).ConfigurationHasChanged == true)
                        {
                            ConfigurationHasChanged = true;
                        }
                    }
    
                }
                
            }
       }
        #region Event handlers

        /// <summary>
        /// Handles data pushed by the port outside a request: the other message fields are ignored
        /// and only the payload bytes are used.
        /// </summary>
        private void OnReceivedCanMessage 
                                    (CZCom_MessageType msgType,
                                     short destAddr, 
                                     short sourceAddr, 
                                     short cmdClass, 
                                     short cmdNbr,
                                     short subNbr,
                                     short sPid,
                                     object data)
        {
            if (data != null)
            {
                try
                {
                    // A payload that is not a byte array throws here and is logged below instead
                    // of reaching OnReceivedByte.
                    byte[] Bytes = (byte[])data;
                    if (log.IsDebugEnabled)
                    {
                        // The hex dump, e.g. "1 ff 31 ", is built only when debug logging is on.
                        string strMessage = "";
                        for (int Run = 0; Run < Bytes.Length; Run++)
                        {
                            strMessage += string.Format("{0:x} ", Bytes[Run]);
                        }
                        log.Debug("MTBCtrlDeviceSutterLambdaDG: received data asynchonus from CanServer: " + strMessage);
                    }
                    
                    // Bytes are fed in arrival order, since a later byte is matched against the
                    // trigger mode set by an earlier one.
                    for (int Run = 0; Run < Bytes.Length; Run++)
                    {
                        OnReceivedByte(Bytes[Run]);
                    }
                }
                catch(Exception ex)
                {
                    if (log.IsErrorEnabled)
                    {
                        log.Error("Exception while processing data reveived from DG4/5:  " + ex.Message, ex);
                    }
                }
            }
        }


        /// <summary>
        /// Updates trigger tracking from one received byte; the failure code is ignored entirely
        /// and does not replace m_LastCmdAcknowledged. The checks are chained, so each byte causes
        /// at most one change.
        /// </summary>
        private void OnReceivedByte(byte cmd)
        {
            if (cmd != (byte)CommandType.failureDetected)
            {
                m_LastCmdAcknowledged = cmd;

                // handle trigger buffer mode
                if (cmd == (byte)CommandType.triggerBufferModeActive)
                {
                    m_TriggerBufferIsActive = true;
                }
                else
                    if (cmd == (byte)CommandType.stopTriggerBufferMode)
                    {
                        m_TriggerBufferIsActive = false;
                    
                        // Raised on the thread that delivered the byte, after the flag is cleared,
                        // so handlers can send again right away.
                        if (TriggerBufferModeStoppedEvent != null)
                            TriggerBufferModeStoppedEvent();
                    }
                    else
                        // remember current trigger mode
                        if (cmd == (byte)CommandType.instantTriggerModeActive ||
                            cmd == (byte)CommandType.dynamicTriggerModeActive ||
                            cmd == (byte)CommandType.positionTriggerModeActive)
                        {
                            m_TriggerMode = cmd;
                        }
                        else
                            // use received command to test if the last command run correct
                            // and store the last active trigger mode
                            if (cmd == (m_TriggerMode+1))
                            {
                                // Example: if m_TriggerMode holds code c, receiving c+1 marks the
                                // mode finished. This also lifts the send restriction, because
                                // SendReadToCharacter blocks only while the mode differs from
                                // noCommand.
                                m_TriggerMode = (byte)CommandType.noCommand;
                            }
            }
        }


        #endregion Event handlers
 
    }
}
