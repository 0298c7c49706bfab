/*
 * Keeps a ring-buffer trigger table of up to 64 shutter, attenuator and excitation-changer
 * position triples for the owning Lambda DG controller, uploads it to the device and switches
 * ring-buffer trigger mode on and off. Setters check positions and turn each triple into a
 * four-bit entry through the owner's BatchPositionsToPosition. SetTriggerModeCmd uploads the
 * rotated table only when m_IsLoaded is false, then sends the mode and start bytes. Stopping is
 * split in two: SetTriggerModeCmd sends the stop byte and queues a watchdog, and
 * FinishStopTriggerBufferMode completes the stop when the device raises
 * TriggerBufferModeStoppedEvent. All mode changes run under the owner's SyncObject, and a
 * ManualResetEvent lets a synchronous stop and the watchdog wait for the finish.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.Linq;
using log4net;
using System.ComponentModel;

namespace ZENLELIO.MTB.MicControl
{
    //
    // Class:  MTBLambdaDGTrigger
    //
    public class MTBLambdaDGTrigger : MTBBaseTrigger, ZENLELIO.MTB.Api.IMTBLambdaDGTrigger
    {
        /// <summary>
        /// Owning controller: it supplies the device, the shutter, attenuator and
        /// excitation-changer components, the lock object and the position conversion. Dispose sets
        /// it to null, so no member may be used after disposal.
        /// </summary>
        protected MTBCtrlSutterLambdaDG       m_OwnerSutterLambdaDG;

        /// <summary>
        /// Class-wide logger named after this type; every error path checks IsErrorEnabled before
        /// building its message.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // ringbuffer panel mode
        private ZENLELIO.MTB.Api.MTBLambdaDGRingBufferTriggerMode
                                              m_RingBufferTriggerMode;
        // downloaded bytes now are the same as in MTB-List
        private bool                          m_IsLoaded;
        // length of table (minimum 1 record)
        private int                           m_TriggerPositionListLength;
        // offset of startindex
        private int                           m_TriggerPositionListPointer;
        // table with shutterpositions
        private short[]                       m_ShutterPositionList
                                                = new short[maxTriggerPositionListLength];
        // table with attenuatorpositions
        private short[]                       m_AttenuatorPositionList
                                                = new short[maxTriggerPositionListLength];
        // table with excitationchangerpositions
        private short[]                       m_ExcitationPositionList
                                                = new short[maxTriggerPositionListLength];

        /// <summary>
        /// Static, so it is initialized before any instance field initializer runs, and all four
        /// table arrays above are 64 entries long.
        /// </summary>
        private static readonly int maxTriggerPositionListLength = 64;

        // cache of triggerposition-bytes (values 0x00 - 0x0F)
        private byte[]                        m_TriggerPositionList
                                                = new byte[maxTriggerPositionListLength];


        // caution: necessity that there is an event from can server which
        // informs that ringbuffermode is finished after receiving
        // 'last' position in strobe !
        private ManualResetEvent              m_StopRingbufferCompletedEvent;


        // DG4 strobes
        private ZENLELIO.MTB.Api.IMTBComponent m_PortsController;
        /// <summary>
        /// Interface type found by InitStrobe; it is non-null only while a strobe is usable, and
        /// HasStrobe tests only this field.
        /// </summary>
        private Type                        m_PortsControllerType;
        /// <summary>
        /// Port key that InitStrobe looks for in the ports controller's PortKeys and that
        /// PulseStrobe sets true and then false.
        /// </summary>
        private string                      m_PortKeyStrobe = "DG4 Strobe Colibri Increment";



        /// <summary>
        /// Subscribes to the device's buffer-mode-stopped event, so the device can finish a pending
        /// stop. The tables start empty, trigger mode starts Undefined and the ring-buffer sub-mode
        /// starts as Photopath.
        /// </summary>
        public MTBLambdaDGTrigger( MTBCtrlSutterLambdaDG owner )
            : base( owner )
        {
            // The cast on the next statement throws InvalidCastException unless the owner's Device
            // is an MTBCtrlDeviceSutterLambdaDG. Every later device call makes the same cast.
            m_OwnerSutterLambdaDG = owner;

            ((MTBCtrlDeviceSutterLambdaDG)m_OwnerSutterLambdaDG.Device).TriggerBufferModeStoppedEvent += 
                                new MTBCtrlDeviceSutterLambdaDG.TriggerBufferModeStoppedHandler( OnReceivedStopTriggerBufferMode );

            // aus Sicht des Sutter-TriggerManagers muss Mode immer gesetzt sein
            m_AvailableTriggerModes = ZENLELIO.MTB.Api.MTBTriggerMode.MTBTriggerModeRingBuffer;
            // initialisieren als nicht busy
            m_TriggerMode = ZENLELIO.MTB.Api.MTBTriggerMode.Undefined;

            // This sub-mode picks the byte sent when the mode is entered and left. Photopath also
            // allows a strobe pulse on stop.
            m_RingBufferTriggerMode = ZENLELIO.MTB.Api.MTBLambdaDGRingBufferTriggerMode.MTBLambdaDGRingBufferTriggerModePhotopath;

            // Publishes the table limit to the base class, whose MaxTriggerPositionListLength is
            // checked in SetTriggerPositionListEntryCmd.
            m_MaxTriggerPositionListLength = maxTriggerPositionListLength;

            m_IsLoaded = false;
            
            m_TriggerPositionListLength = 0;
            m_TriggerPositionListPointer = 0;
            Array.Clear( m_TriggerPositionList, 0, maxTriggerPositionListLength );
            Array.Clear( m_ShutterPositionList, 0, maxTriggerPositionListLength );
            Array.Clear( m_AttenuatorPositionList, 0, maxTriggerPositionListLength );
            Array.Clear( m_ExcitationPositionList, 0, maxTriggerPositionListLength );

            // Starts unsignaled. SetTriggerModeCmd resets it before each stop, and
            // FinishStopTriggerBufferMode sets it once the stop is done.
            m_StopRingbufferCompletedEvent = new ManualResetEvent(false);

            m_PortsController = null;
            m_PortsControllerType = null;
        }

        /// <summary>
        /// True from a successful switch into ring-buffer mode until FinishStopTriggerBufferMode
        /// completes. A timed-out stop leaves it true.
        /// </summary>
        public bool IsRingBufferModeActivated
        {
            get { return m_TriggerMode == ZENLELIO.MTB.Api.MTBTriggerMode.MTBTriggerModeRingBuffer; }
        }

        #region DG4 Strobe
        
        /// <summary>
        /// Looks up the ports controller by component name. It accepts it only if it allows
        /// hardware or local control and its local-control bit matches the owner's, and only if its
        /// PortKeys contains m_PortKeyStrobe. On success it stores the component and the interface
        /// type and returns true. A failed call leaves earlier stored values unchanged.
        /// </summary>
        public bool InitStrobe()
        {
            try
            {
                // GetComponent may return null, and the null test comes first in the condition, so
                // a missing component never reaches the accessibility checks.
                ZENLELIO.MTB.Api.IMTBComponent portsController = m_OwnerSutterLambdaDG.Device.Root.GetComponent("MTBRTPortsController");
                if (portsController != null
                && ((portsController.Accessibility & ( ZENLELIO.MTB.Api.MTBCtrlAccessibility.HardwareControl
                                                     | ZENLELIO.MTB.Api.MTBCtrlAccessibility.LocalControl )) != 0 )
                && ((portsController.Accessibility & ZENLELIO.MTB.Api.MTBCtrlAccessibility.LocalControl)
                     == (m_OwnerSutterLambdaDG.Accessibility & ZENLELIO.MTB.Api.MTBCtrlAccessibility.LocalControl)))
                {
                    Version version = Assembly.GetExecutingAssembly().GetName().Version;
                    // The interface is loaded by assembly-qualified name, using the version of the
                    // executing assembly. Type.GetType returns null if that assembly cannot be
                    // resolved, and the null check below then rejects the strobe.
                    Type iface = Type.GetType( string.Format("ZENLELIO.MTB.Api.IMTBRTPortController, MTBRTApi, Version={0}, Culture=neutral, PublicKeyToken=39820acb30580488", version) );
                    // PortKeys is read through reflection and cast to string[]. A non-array result
                    // throws and is caught and logged below, so the method returns false.
                    if ((iface != null) && ((string[])iface.InvokeMember("PortKeys", BindingFlags.GetProperty, null, portsController, null)).Contains(m_PortKeyStrobe))
                    {
                        // Both fields are written together, so HasStrobe and PulseStrobe see
                        // either a full strobe setup or none.
                        m_PortsController = portsController;
                        m_PortsControllerType = iface;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                if (log.IsErrorEnabled)
                {
                    log.Error("Exception on attempt to get ports controller object for DG4 strobe:  " + e.Message, e);
                }
            }
            return false;
        }
        
        /// <summary>
        /// Clears both strobe fields, after which HasStrobe returns false and PulseStrobe returns
        /// false at once.
        /// </summary>
        private void ReleaseStrobe()
        {
            m_PortsController = null;
            m_PortsControllerType = null;
        }
        
        public bool HasStrobe()
        {
            return m_PortsControllerType != null;
        }
        
        /// <summary>
        /// Makes one pulse on the strobe port: it sets the port true, waits 10 ms and sets it
        /// false. It returns the result of the last SetPortValue call, or false if no strobe is set
        /// up, if the result is not a bool, or if an exception is thrown and logged.
        /// </summary>
        public bool PulseStrobe()
        {
            if (m_PortsControllerType == null)
            {
                return false;
            }
            try
            {
                object[] args = new object[] { m_PortKeyStrobe, true };
                object res = m_PortsControllerType.InvokeMember("SetPortValue", BindingFlags.InvokeMethod, null, m_PortsController, args);
                // If the rising edge reports false, the port is never set back to false, and that
                // false result is returned.
                if (res is bool && ((bool)res) == true)
                {
                    // Holds the port high for 10 ms, blocking the calling thread. On the stop path
                    // this runs while the owner's SyncObject is held.
                    Thread.Sleep(10);
                    args[1] = false;
                    res = m_PortsControllerType.InvokeMember("SetPortValue", BindingFlags.InvokeMethod, null, m_PortsController, args);
                }
                // A null or non-bool return from the reflected call yields false.
                if (res is bool)
                {
                    return (bool)res;
                }
            }
            catch (Exception e)
            {
                if (log.IsErrorEnabled)
                {
                    log.Error("Exception while invoking a DG4 strobe trigger:  " + e.Message, e);
                }
            }
            return false;
        }
        #endregion
            

        ///////////////////////////////////////////////////
        //                 C M D                         //
        ///////////////////////////////////////////////////
        private bool SetTriggerPositionListCmd( short[] shutterPositions,
                                                short[] attenuatorPositions,
                                                short[] excitationChangerPositions )
        {
            // The table cannot be replaced while ring-buffer mode runs. Otherwise it is rebuilt
            // from the three arrays, which must all have the same length, no more than 64. On
            // success m_IsLoaded is cleared, so the next activation uploads the table again.
            if( m_TriggerMode == ZENLELIO.MTB.Api.MTBTriggerMode.MTBTriggerModeRingBuffer )
                return false;

            // A length of zero passes and leaves an empty table. Activating ring-buffer mode then
            // fails, because SetTriggerModeCmd needs at least one entry.
            int length = shutterPositions.Length;
            if( length != attenuatorPositions.Length ||
                length != excitationChangerPositions.Length ||
                length > maxTriggerPositionListLength )
            {
                return false;
            }

            // clear list and bytes
            ClearTriggerPositionListCmd();

            // current positions
            short currShutterPos     = (short)m_OwnerSutterLambdaDG.Shutter.Position;
            // These values seed the fallback for the first entry. After each index they are
            // replaced by the accepted values, so an invalid value repeats the entry before it.
            short currAttenuatorPos  = (short)m_OwnerSutterLambdaDG.Attenuator.Position;
            short currEXcitationPos  = (short)m_OwnerSutterLambdaDG.ExcitationChanger.Position;


            // initially fill list
            for( int index = 0; index < length; index++ )
            {
                // A value is invalid if it is at most 0 or above the component's MaxPosition.
                // Example: shutter input [2, 0, 5], MaxPosition 4 and current position 1 gives [2,
                // 2, 2], because 0 and 5 both inherit 2 from the entry before.
                if( shutterPositions[ index ] <= 0 ||
                    shutterPositions[ index ] > m_OwnerSutterLambdaDG.Shutter.MaxPosition )
                {
                    m_ShutterPositionList[ index ] = (short)currShutterPos;
                }
                else
                {
                    m_ShutterPositionList[ index ] = shutterPositions[ index ];
                }

                if( attenuatorPositions[ index ] <= 0 ||
                    attenuatorPositions[ index ] > m_OwnerSutterLambdaDG.Attenuator.MaxPosition )
                {
                    m_AttenuatorPositionList[ index ] = (short)currAttenuatorPos;
                }
                else
                {
                    m_AttenuatorPositionList[ index ] = attenuatorPositions[ index ];
                }

                if( excitationChangerPositions[ index ] <= 0 ||
                    excitationChangerPositions[ index ] > m_OwnerSutterLambdaDG.ExcitationChanger.MaxPosition )
                {
                    m_ExcitationPositionList[ index ] = (short)currEXcitationPos;
                }
                else
                {
                    m_ExcitationPositionList[ index ] = excitationChangerPositions[ index ];
                }

                // cache for next index
                currShutterPos  = m_ShutterPositionList[ index ];
                currAttenuatorPos = m_AttenuatorPositionList[ index ];
                currEXcitationPos = m_ExcitationPositionList[ index ];

                // calculate trigger position list entry from given position
                byte index_Positionenbatch;
                // The byte is stored whatever the conversion returns, so an out-of-range triple is
                // cached as entry 0x00.
                ConvertToTriggerPositionListEntry(	currShutterPos, 
                                                    currAttenuatorPos, 
                                                    currEXcitationPos,
                                                    out index_Positionenbatch );
                m_TriggerPositionList[ index ] = index_Positionenbatch;

            }
            // The length is set only after every entry is filled, so GetTriggerPositionList never
            // sees a partly built table.
            m_TriggerPositionListLength = length;

            m_IsLoaded = false;

            return true;
        }

        /// <summary>
        /// Sets one existing entry, or adds one entry at the end when index equals the current
        /// length. Larger gaps are rejected: with length 3, index 3 appends and makes the length 4,
        /// while index 5 returns false. On success the entry's four-bit byte is recomputed and
        /// m_IsLoaded is cleared.
        /// </summary>
        private bool SetTriggerPositionListEntryCmd( int  index, short  shutterPosition, short attenuatorPosition, short excitationChangerPosition )
        {
            if( m_TriggerMode == ZENLELIO.MTB.Api.MTBTriggerMode.MTBTriggerModeRingBuffer )
                return false;


            // Index must lie in 0..length and also below the base class limit, so a full table of
            // 64 cannot grow.
            if( index < 0 ||
                index > m_TriggerPositionListLength ||
                index >= MaxTriggerPositionListLength )
            {
                return false;
            }

            // For an existing entry, each invalid value keeps the value already stored there
            // instead of being replaced.
            if( index < m_TriggerPositionListLength )
            {
                // check and verify the position with given index
                if( shutterPosition > 0 && shutterPosition <= m_OwnerSutterLambdaDG.Shutter.MaxPosition )
                {
                    m_ShutterPositionList[ index ] = shutterPosition;
                }

                if( attenuatorPosition > 0 && attenuatorPosition <= m_OwnerSutterLambdaDG.Attenuator.MaxPosition )
                {
                    m_AttenuatorPositionList[ index ] = attenuatorPosition;
                }
                if( excitationChangerPosition > 0 && excitationChangerPosition <= m_OwnerSutterLambdaDG.ExcitationChanger.MaxPosition )
                {
                    m_ExcitationPositionList[ index ] = excitationChangerPosition;
                }
            }
            else if( index == 0 ) // first entry for empty list
            {
                // A new first entry has no entry before it, so invalid values fall back to the
                // device's current positions.
                m_TriggerPositionListLength = index + 1;
                // fill trigger position list at given index
                if( shutterPosition > 0 && shutterPosition <= m_OwnerSutterLambdaDG.Shutter.MaxPosition )
                {
                    m_ShutterPositionList[ index ] = shutterPosition;
                }
                else
                {
                    m_ShutterPositionList[ index ] = m_OwnerSutterLambdaDG.Shutter.Position;
                }

                if( attenuatorPosition > 0 && attenuatorPosition <= m_OwnerSutterLambdaDG.Attenuator.MaxPosition )
                {
                    m_AttenuatorPositionList[ index ] = attenuatorPosition;
                }
                else
                {
                    m_AttenuatorPositionList[ index ] = m_OwnerSutterLambdaDG.Attenuator.Position;
                }

                if( excitationChangerPosition > 0 && excitationChangerPosition <= m_OwnerSutterLambdaDG.ExcitationChanger.MaxPosition )
                {
                    m_ExcitationPositionList[ index ] = excitationChangerPosition;
                }
                else
                {
                    m_ExcitationPositionList[ index ] = m_OwnerSutterLambdaDG.ExcitationChanger.Position;
                }
                
            }
            else
            {
                // Appending after existing entries: each invalid value copies the value of entry
                // index-1, as in SetTriggerPositionListCmd.
                m_TriggerPositionListLength = index + 1;
                // fill trigger position list at given index
                if( shutterPosition > 0 && shutterPosition <= m_OwnerSutterLambdaDG.Shutter.MaxPosition )
                {
                    m_ShutterPositionList[ index ] = shutterPosition;
                }
                else
                {
                    m_ShutterPositionList[ index ] = m_ShutterPositionList[ index-1 ];
                }
                if( attenuatorPosition > 0 && attenuatorPosition <= m_OwnerSutterLambdaDG.Attenuator.MaxPosition )
                {
                    m_AttenuatorPositionList[ index ] = attenuatorPosition;
                }
                else
                {
                    m_AttenuatorPositionList[ index ] = m_AttenuatorPositionList[ index-1 ];
                }

                if( excitationChangerPosition > 0 && excitationChangerPosition <= m_OwnerSutterLambdaDG.ExcitationChanger.MaxPosition )
                {
                    m_ExcitationPositionList[ index ] = excitationChangerPosition;
                }
                else
                {
                    m_ExcitationPositionList[ index ] = m_ExcitationPositionList[ index-1 ];
                }
            }

            // calculate trigger position list entry from given position
            byte position;
            // The conversion reads back the stored values, so kept or inherited positions are
            // converted exactly like new ones.
            ConvertToTriggerPositionListEntry(	m_ShutterPositionList[ index ], 
                                                m_AttenuatorPositionList[ index ], 
                                                m_ExcitationPositionList[ index ],
                                                out position );
            m_TriggerPositionList[ index ] = position;


            
            m_IsLoaded = false;

            return true;
        }


        /// <summary>
        /// Builds the byte array sent to the device. The cached entries are rotated so the entry at
        /// the list pointer comes first, and bit 4 is then set on each entry that equals the entry
        /// before it. Example: length 5 and pointer 2 copies entries 2,3,4 to slots 0..2 and
        /// entries 0,1 to slots 3..4. Entries [3,3,5] become [0x03,0x13,0x05].
        /// </summary>
        private byte[] PrepareTriggerBuffer()
        {
            byte[] ringBuffer = new byte[m_TriggerPositionListLength];
            // An empty table gives a zero-length array. SetTriggerModeCmd already refuses that
            // case before calling this method.
            if( m_TriggerPositionListLength > 0 )
            {
                // rotate list so that it starts at the list pointer
                Array.Copy( m_TriggerPositionList, m_TriggerPositionListPointer, ringBuffer,
                                0, m_TriggerPositionListLength - m_TriggerPositionListPointer );
                // With pointer 0 the first copy already takes the whole table, so the wrap-around
                // copy is skipped.
                if( m_TriggerPositionListPointer != 0 )
                    Array.Copy( m_TriggerPositionList, 0, ringBuffer,
                                m_TriggerPositionListLength - m_TriggerPositionListPointer,
                                m_TriggerPositionListPointer );


                // mark an entry equal to its predecessor by setting bit 4
                for ( int i=1; i<m_TriggerPositionListLength; i++)
                    if( ringBuffer[i] == ringBuffer[i-1] )
                        ringBuffer[i] |= 0x10;
            }
            // The marking compares against ringBuffer[i-1] after that slot may already have been
            // marked, so it works on the rotated and partly marked array.
            return ringBuffer;
        }

        /// <summary>
        /// Maps a position triple to the owner's combined position index and accepts only
        /// 0x00..0x0F. This leaves bit 4 free for the repeat mark added in PrepareTriggerBuffer.
        /// Out-of-range results give entry 0x00 and false.
        /// </summary>
        public bool ConvertToTriggerPositionListEntry( short shutterPosition,
                                                      short attenuatorPosition,
                                                      short excitationChangerPosition,
                                                      out byte triggerPositionListEntry )
        {
            int pos = m_OwnerSutterLambdaDG.BatchPositionsToPosition( shutterPosition, attenuatorPosition,
                                                    excitationChangerPosition );
            if( pos >= 0x00 && pos < 0x10 )
            {
                triggerPositionListEntry = (byte)pos;
                return true;
            }
            else
            {
                triggerPositionListEntry = 0x00;
                return false;
            }
        }

        /// <summary>
        /// Notifies subscribers of the sub-mode without checking whether it changed, passing each
        /// handler to AsyncHelper.FireAndForget with the new mode as its only argument.
        /// </summary>
        public void OnRingBufferTriggerModeChangedForced( ZENLELIO.MTB.Api.MTBLambdaDGRingBufferTriggerMode newMode )
        {
            if (MTBRingBufferTriggerModeChangedEvent != null)
            {
                // no new list created with every call of a handler,
                // handler maybe removed in an invokation round of above event,
                // thus iteration over old list including a removed event can cause crash
                foreach (ZENLELIO.MTB.Api.MTBLambdaDGRingBufferTriggerModeChangedHandler handler in MTBRingBufferTriggerModeChangedEvent.GetInvocationList())
                {
                    try
                    {
                        // Looping over a GetInvocationList snapshot lets the removal in the catch
                        // block change the event without disturbing this loop.
                        AsyncHelper.FireAndForget(m_OwnerSutterLambdaDG.UniqueName, handler, new object[] { newMode });
                    }
                    catch (Exception ex)
                    {
                        // A handler whose hand-off throws is unsubscribed for good. The exception
                        // is then traced against the remaining invocation list.
                        this.MTBRingBufferTriggerModeChangedEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBRingBufferTriggerModeChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Stores and announces a new sub-mode. Setting the same value again raises no event.
        /// </summary>
        public void OnRingBufferTriggerModeChanged( ZENLELIO.MTB.Api.MTBLambdaDGRingBufferTriggerMode newMode )
        {
            if( newMode == m_RingBufferTriggerMode )
            {
                return;
            }

            // m_IsLoaded is left unchanged here, because the sub-mode byte is sent on every
            // activation whether or not the table is uploaded again.
            m_RingBufferTriggerMode = newMode;

            OnRingBufferTriggerModeChangedForced( newMode );
        }

        /// <summary>
        /// No device query: the cached mode is returned. It changes only in SetTriggerModeCmd (on
        /// activation) and FinishStopTriggerBufferMode (on deactivation).
        /// </summary>
        protected override ZENLELIO.MTB.Api.MTBTriggerMode ReadTriggerMode()
        {
            return m_TriggerMode;
        }

        /// <summary>
        /// Switches between Undefined and ring-buffer mode. Activation uploads the table if needed
        /// and sends the sub-mode and start bytes; it records the new mode only if every send
        /// succeeds. Deactivation only begins the stop: it marks the component busy, sends the stop
        /// byte, may pulse the strobe and queues WaitStopTriggerBufferMode, while m_TriggerMode
        /// stays RingBuffer until FinishStopTriggerBufferMode runs.
        /// </summary>
        protected override bool SetTriggerModeCmd(ZENLELIO.MTB.Api.MTBTriggerMode triggerMode, 
                                                  ZENLELIO.MTB.Api.MTBCmdSetModes cmdSetMode, 
                                                  int timeout)
        {
            // only changing from none-mode to ringbuffer-
            // or from ringbuffer- to none-mode allowed
            if (triggerMode != ZENLELIO.MTB.Api.MTBTriggerMode.MTBTriggerModeRingBuffer && 
                    triggerMode != ZENLELIO.MTB.Api.MTBTriggerMode.Undefined)
            {
                return false;
            }

            // On the deactivation path the result is only the success of the stop-byte send, not
            // the completion of the stop.
            bool ret = false;


            // Holding the owner's SyncObject keeps these mode changes atomic with respect to
            // FinishStopTriggerBufferMode and the watchdog, which take the same lock.
            lock (m_OwnerSutterLambdaDG.SyncObject) // SnycObject from the owner SuterLambda
            {
                // Asking for the current mode is treated as a failure and logged, so a second stop
                // request while already Undefined returns false without sending anything.
                if (triggerMode == m_TriggerMode)
                {
                    if (log.IsErrorEnabled)
                    {
                        log.Error("MTBLambdaDGTrigger.SetTriggerModeCmd(" + triggerMode.ToString() + "): returns false because triggerMode does not change!!");
                    }
                    return false;
                }

                // A request for RingBuffer while still RingBuffer (for example during a stop that
                // has not finished) was already rejected above, so this branch always starts from
                // Undefined.
                if (triggerMode == ZENLELIO.MTB.Api.MTBTriggerMode.MTBTriggerModeRingBuffer)
                {
                    // prepare trigger buffer
                    if (!m_IsLoaded)
                    {
                        // Upload is skipped if the device already holds the current table and
                        // pointer. Any table, entry or pointer change clears m_IsLoaded and forces
                        // a new upload here.
                        if (m_TriggerPositionListLength <= 0)
                            return false;

                        //----- Prepare Buffer --------
                        byte[] triggerPositionList = PrepareTriggerBuffer();

                        // Set Buffer Pointer to 0
                        ret = ((MTBCtrlDeviceSutterLambdaDG)m_OwnerSutterLambdaDG.Device).SendSutter((byte)223);
                        // If the pointer-reset byte fails, the stop byte is still sent before
                        // returning false, so the device is not left in buffer-loading state.
                        if (!ret)
                        {
                            // Stop Buffer-Mode
                            ((MTBCtrlDeviceSutterLambdaDG)m_OwnerSutterLambdaDG.Device).SendSutter((byte)240);
                            return false;
                        }
                        else
                        {
                            // Send Buffer who will be loaded and updated from MTB-Side
                            ret = ((MTBCtrlDeviceSutterLambdaDG)m_OwnerSutterLambdaDG.Device).SendSutter((byte[])triggerPositionList);

                            // Stop Buffer-Mode       
                            ret = (((MTBCtrlDeviceSutterLambdaDG)m_OwnerSutterLambdaDG.Device).SendSutter((byte)240) && ret);
                            // m_IsLoaded is set only when both the table send and the closing byte
                            // succeed. A failed upload is attempted again on the next activation.
                            if (ret)
                                m_IsLoaded = true;
                            else
                                return false;
                        }
                    }

                    // set immediate or debounced trigger mode
                    switch (m_RingBufferTriggerMode)
                    {
                        // Unknown sub-mode values share the Photopath byte through the default
                        // label. FinishStopTriggerBufferMode mirrors this choice with its own
                        // bytes.
                        case ZENLELIO.MTB.Api.MTBLambdaDGRingBufferTriggerMode.MTBLambdaDGRingBufferTriggerModePhotopath:
                        default:
                            ret = ((MTBCtrlDeviceSutterLambdaDG)m_OwnerSutterLambdaDG.Device).SendSutter((byte)202); break;
                        case ZENLELIO.MTB.Api.MTBLambdaDGRingBufferTriggerMode.MTBLambdaDGRingBufferTriggerModeImmediatePhotopath:
                            ret = ((MTBCtrlDeviceSutterLambdaDG)m_OwnerSutterLambdaDG.Device).SendSutter((byte)204); break;
                        case ZENLELIO.MTB.Api.MTBLambdaDGRingBufferTriggerMode.MTBLambdaDGRingBufferTriggerModeNone:
                            ret = ((MTBCtrlDeviceSutterLambdaDG)m_OwnerSutterLambdaDG.Device).SendSutter((byte)206); break;
                    }

                    // set special mode now
                    if (ret)
                    {
                        // start buffer mode asynchronously
                        ret = ((MTBCtrlDeviceSutterLambdaDG)m_OwnerSutterLambdaDG.Device).SendSutter((byte)241);
                    }

                    // Subscribers are notified through the base class before m_TriggerMode
                    // changes, so during that callback ReadTriggerMode still reports the old mode.
                    if (ret)
                    {
                        base.OnTriggerModeChanged(triggerMode);
                        m_TriggerMode = triggerMode;
                    }
                }
                else // from Ring-Buffer-Mode to OFF
                {
                    // reset WaitHandle before BufferMode is finished in Sutter-Control through sending last package
                    m_StopRingbufferCompletedEvent.Reset();

                    // set ring buffer component to busy, it will be aborted
                    // as soon as last package is written in foreign thread !!
                    m_OwnerSutterLambdaDG.Device.UpdateComponentIsBusy(m_OwnerSutterLambdaDG.ID,
                                                   BusyState.Busy);

                    // stop buffer mode now asynchronously
                    ret = ((MTBCtrlDeviceSutterLambdaDG)m_OwnerSutterLambdaDG.Device).SendSutter((byte)242);

                    // in photopath mode a DG4 strobe pulse is sent, if available
                    if (HasStrobe() &&
                        m_RingBufferTriggerMode == ZENLELIO.MTB.Api.MTBLambdaDGRingBufferTriggerMode.MTBLambdaDGRingBufferTriggerModePhotopath)
                    {
                        // Only in Photopath sub-mode. The strobe's result is ignored, so a failed
                        // pulse does not change the returned value.
                        PulseStrobe();
                    }

                    // The watchdog runs on a pool thread and raises a timeout error if no stop
                    // confirmation arrives within 10 s.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(WaitStopTriggerBufferMode), null);
                }
            }

            // in synchronous mode wait until ringbuffer mode is finished; the wait is outside the
            // lock, which FinishStopTriggerBufferMode takes to complete the stop
            if (triggerMode == ZENLELIO.MTB.Api.MTBTriggerMode.Undefined &&
                (cmdSetMode & ZENLELIO.MTB.Api.MTBCmdSetModes.Synchronous) == ZENLELIO.MTB.Api.MTBCmdSetModes.Synchronous)
            {
                // catching timed out waithandles is done in the thread
                m_StopRingbufferCompletedEvent.WaitOne(
                        timeout <= 0 ? 10000 : timeout);
            }

            // For a synchronous stop this value is still only the stop-byte result, even if the
            // wait above timed out.
            return ret;
        }


        /// <summary>
        /// Watchdog for a pending stop: it waits up to 10 s for the completion event. On timeout it
        /// clears the busy state under the lock, then reports MTBErrTimeout through the owner
        /// outside the lock. It leaves m_TriggerMode at RingBuffer.
        /// </summary>
        public void WaitStopTriggerBufferMode(object param)
        {
            // wait 10 seconds - caution: may stop an old action
            // but action will be long time done ( ~ 50 ms per pos )
            bool ret = m_StopRingbufferCompletedEvent.WaitOne(10*1000);
            // A signal within the window means FinishStopTriggerBufferMode completed and there is
            // nothing left to do.
            if (ret)
            {
                return;
            }

            // not hold SyncObject while firing events
            // otherwise you can easily get in deadlocks !!
            lock (this.m_OwnerSutterLambdaDG.SyncObject)
            {
                // The mode may already be Undefined if the finish came in after the wait ended but
                // before this lock was taken. In that case no error is raised.
                if (m_TriggerMode == ZENLELIO.MTB.Api.MTBTriggerMode.Undefined)
                {
                    // exit worker thread
                    return;
                }
                // Busy state is cleared so the component is not stuck busy, although the device
                // never confirmed the stop.
                m_OwnerSutterLambdaDG.Device.UpdateComponentIsBusy(m_OwnerSutterLambdaDG.ID,
                                           BusyState.NotBusy);
            }

            // Errors thrown by the owner's error reporting are logged here, so the pool thread
            // does not end with an unhandled exception.
            try
            {
                // outside already releases object !!
                m_OwnerSutterLambdaDG.OnMTBError(ZENLELIO.MTB.Api.MTBExceptionCode.MTBErrTimeout, "Returning from ringbuffer trigger mode failed. Probably no strobe signal received.");
            }
            catch( Exception e )
            {
                if (log.IsErrorEnabled)
                {
                    log.Error("Exception while finishing trigger buffer mode:  " + e.Message, e);
                }
            }
        }

        /// <summary>
        /// Completes a stop under the owner's lock. It sends the owner's current position again,
        /// sends the sub-mode's leave byte and notifies subscribers. It then sets mode Undefined,
        /// clears busy and signals the completion event. An exception skips the remaining steps,
        /// including the signal, so waiters time out.
        /// </summary>
        public void FinishStopTriggerBufferMode(object param)
        {
            lock( this.m_OwnerSutterLambdaDG.SyncObject )
            {
                // Repeated or late stop events do nothing once the mode is Undefined, so only the
                // first one completes the stop.
                if( m_TriggerMode == ZENLELIO.MTB.Api.MTBTriggerMode.Undefined )
                {
                    // break by CAN
                    return;
                }
                // stop ringbuffermode
                try
                {
                    // get immediate value from driver - Lambda never changes while
                    // triggering
                    bool ret = false;
                    // The result of the position command is combined by && with the leave byte's
                    // result, but the combined value decides nothing afterwards.
                    ret = m_OwnerSutterLambdaDG.SendPositionCommand(
                                (byte)m_OwnerSutterLambdaDG.Position );

                    // restore previous positions with old ringbuffer-mode setting !!
                    switch( m_RingBufferTriggerMode )
                    {
                        // The sub-mode read here is the one stored at the time, because the
                        // RingBufferTriggerMode setter ignores changes while ring-buffer mode is
                        // active.
                        case ZENLELIO.MTB.Api.MTBLambdaDGRingBufferTriggerMode.MTBLambdaDGRingBufferTriggerModePhotopath:
                        default:
                            ret = ((MTBCtrlDeviceSutterLambdaDG)m_OwnerSutterLambdaDG.Device).SendSutter((byte)203) && ret;
                            break;
                        case ZENLELIO.MTB.Api.MTBLambdaDGRingBufferTriggerMode.MTBLambdaDGRingBufferTriggerModeImmediatePhotopath:
                            ret = ((MTBCtrlDeviceSutterLambdaDG)m_OwnerSutterLambdaDG.Device).SendSutter((byte)205) && ret;
                            break;
                        case ZENLELIO.MTB.Api.MTBLambdaDGRingBufferTriggerMode.MTBLambdaDGRingBufferTriggerModeNone:
                            ret = ((MTBCtrlDeviceSutterLambdaDG)m_OwnerSutterLambdaDG.Device).SendSutter((byte)207) && ret;
                            break;
                    }

                    // we need to outsource trigger mode handling
                    // because it may change positions by invoking
                    // event subscribers ( looking for e.g. 'm_RingBufferTriggerMode' )
                    OnTriggerModeChanged( ZENLELIO.MTB.Api.MTBTriggerMode.Undefined );

                    // its possible that events are received but above variable
                    // always has been changed before because the events are
                    // not raised by timer but as callback of CAN-messages-
                    // handler !
                    m_TriggerMode = ZENLELIO.MTB.Api.MTBTriggerMode.Undefined;

                    // set ring buffer-Component to normal state
                    m_OwnerSutterLambdaDG.Device.UpdateComponentIsBusy( m_OwnerSutterLambdaDG.ID,
                                                   BusyState.NotBusy);


                    // e.g. needed by WaitHandle
                    m_StopRingbufferCompletedEvent.Set();
                }
                catch( Exception e )
                {
                    if (log.IsErrorEnabled)
                    {
                        log.Error("Exception while finishing trigger buffer mode:  " + e.Message, e);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the device's TriggerBufferModeStoppedEvent; it passes the notification to
        /// FinishStopTriggerBufferMode on the thread that raised it.
        /// </summary>
        private void OnReceivedStopTriggerBufferMode()
        {
            FinishStopTriggerBufferMode(null);
        }



        /// <summary>
        /// Always 64, the size of every table array.
        /// </summary>
        protected override int ReadMaxTriggerPositionListLength()
        {
            return maxTriggerPositionListLength;
        }

        /// <summary>
        /// Number of valid entries, 0..64. Entries past it are zero after a clear, or hold old data
        /// after a shorter rebuild.
        /// </summary>
        protected override int ReadTriggerPositionListLength() 
        {
            return  m_TriggerPositionListLength;
        }

        /// <summary>
        /// Refuses to clear while ring-buffer mode is active. Otherwise it zeroes all four arrays,
        /// resets length and pointer and marks the device copy as out of date.
        /// </summary>
        protected override bool ClearTriggerPositionListCmd()
        {
            if( m_TriggerMode == ZENLELIO.MTB.Api.MTBTriggerMode.MTBTriggerModeRingBuffer )
                return false;

            Array.Clear(m_TriggerPositionList,0,maxTriggerPositionListLength);
            Array.Clear(m_ShutterPositionList,0,maxTriggerPositionListLength);
            Array.Clear(m_AttenuatorPositionList,0,maxTriggerPositionListLength);
            Array.Clear(m_ExcitationPositionList,0,maxTriggerPositionListLength);
            // Resetting the pointer together with the length keeps the invariant pointer < length
            // (or both 0) that PrepareTriggerBuffer relies on for its copy counts.
            m_TriggerPositionListLength = 0;
            m_TriggerPositionListPointer = 0;

            m_IsLoaded = false;

            return true;
        }

        /// <summary>
        /// Logs an error during ring-buffer mode but still returns the stored pointer, which is the
        /// start offset of the last upload.
        /// </summary>
        protected override int ReadTriggerPositionListPointer()
        {
            if (m_TriggerMode == ZENLELIO.MTB.Api.MTBTriggerMode.MTBTriggerModeRingBuffer)
            {
                if (log.IsErrorEnabled)
                {
                    log.Error("MTBLambdaDGTrigger.ReadTriggerPositionListPointer(): cannot read list pointer while ringbuffer triggermode is active !");
                }
            }
            return m_TriggerPositionListPointer;
        }

        /// <summary>
        /// Sets the start offset used to rotate the table on the next upload. It is valid only
        /// below the current length, so an empty table accepts no pointer. Example: length 4
        /// accepts 0..3.
        /// </summary>
        protected override bool SetTriggerPositionListPointerCmd(int pointer)
        {
            if (m_TriggerMode == ZENLELIO.MTB.Api.MTBTriggerMode.MTBTriggerModeRingBuffer)
            {
                if (log.IsErrorEnabled)
                {
                    log.Error("MTBLambdaDGTrigger.SetTriggerPositionListPointerCmd(" + pointer.ToString() + "): cannot set list pointer while ringbuffer triggermode is active !");
                }
                return false;
            }

            if ( (pointer < 0 ) || ( pointer >= m_TriggerPositionListLength ) )
            {
                return false;
            }
            // Setting the same pointer again keeps m_IsLoaded, so no upload is forced.
            if ( m_TriggerPositionListPointer != pointer )
            {
                m_TriggerPositionListPointer = pointer;
                m_IsLoaded = false;
            }
            return true;
        }

        /// <summary>
        /// Returns new arrays trimmed to the current length, so callers cannot change the internal
        /// tables. An empty table gives three empty arrays and still true.
        /// </summary>
        public bool GetTriggerPositionList( out short[] shutterPositions,
                                            out short[] attenuatorPositions,
                                            out short[] excitationChangerPositions )
        {
            shutterPositions = new short[ m_TriggerPositionListLength ];
            attenuatorPositions = new short[ m_TriggerPositionListLength ];
            excitationChangerPositions = new short[ m_TriggerPositionListLength ];
            if( m_TriggerPositionListLength > 0 )
            {
                Array.Copy( m_ShutterPositionList, shutterPositions, m_TriggerPositionListLength );
                Array.Copy( m_AttenuatorPositionList, attenuatorPositions, m_TriggerPositionListLength );
                Array.Copy( m_ExcitationPositionList, excitationChangerPositions, m_TriggerPositionListLength );
            }
            return true;
        }

        /// <summary>
        /// Throws if the owner allows neither hardware nor local control, or if it is locked. It
        /// then delegates to SetTriggerPositionListCmd, whose false result covers ring-buffer mode
        /// and length mismatch.
        /// </summary>
        public bool SetTriggerPositionList( short[] shutterPositions,
                                            short[] attenuatorPositions,
                                            short[] excitationChangerPositions )
        {
            if( ( m_OwnerSutterLambdaDG.Accessibility & ( ZENLELIO.MTB.Api.MTBCtrlAccessibility.HardwareControl |
                                                          ZENLELIO.MTB.Api.MTBCtrlAccessibility.LocalControl ) ) == 0 )
            {
                throw new ZENLELIO.MTB.Api.MTBException( MTBResource.Instance.GetResString( "errNotControllable" ),
                                                ZENLELIO.MTB.Api.MTBExceptionCode.NotControllable );
            }
            if( m_OwnerSutterLambdaDG.IsLocked )
            {
                throw new ZENLELIO.MTB.Api.MTBException( MTBResource.Instance.GetResString( "errLocked" ),
                                                ZENLELIO.MTB.Api.MTBExceptionCode.Locked );
            }
            return SetTriggerPositionListCmd( shutterPositions,  attenuatorPositions, excitationChangerPositions );
        }

        /// <summary>
        /// Same as the overload without a client ID, except that the lock check is
        /// IsLockedForOtherClient, so the client holding the lock may still write.
        /// </summary>
        public bool SetTriggerPositionList( string clientID,
                                            short[] shutterPositions,
                                            short[] attenuatorPositions,
                                            short[] excitationChangerPositions )
        {
            if( ( m_OwnerSutterLambdaDG.Accessibility & ( ZENLELIO.MTB.Api.MTBCtrlAccessibility.HardwareControl |
                                                          ZENLELIO.MTB.Api.MTBCtrlAccessibility.LocalControl ) ) == 0 )
            {
                throw new ZENLELIO.MTB.Api.MTBException( MTBResource.Instance.GetResString( "errNotControllable" ),
                                                ZENLELIO.MTB.Api.MTBExceptionCode.NotControllable );
            }
            if( m_OwnerSutterLambdaDG.IsLockedForOtherClient( clientID ) )
            {
                throw new ZENLELIO.MTB.Api.MTBException( MTBResource.Instance.GetResString( "errWrongLockingID" ),
                                                ZENLELIO.MTB.Api.MTBExceptionCode.WrongLockingID );
            }
            return SetTriggerPositionListCmd( shutterPositions,  attenuatorPositions, excitationChangerPositions );
        }

        /// <summary>
        /// Reads one stored triple. An index outside 0..length-1 sets all three outputs to 0 and
        /// returns false.
        /// </summary>
        public bool GetTriggerPositionListEntry( int index,
                                                out short shutterPosition,
                                                out short attenuatorPosition,
                                                out short excitationChangerPosition )
        {
            if( index >= 0 && index < m_TriggerPositionListLength )
            {
                shutterPosition = m_ShutterPositionList[ index ];
                attenuatorPosition = m_AttenuatorPositionList[ index ];
                excitationChangerPosition = m_ExcitationPositionList[ index ];
                return true;
            }
            else
            {
                shutterPosition = 0;
                attenuatorPosition = 0;
                excitationChangerPosition = 0;
                return false;
            }
        }

        /// <summary>
        /// Access gate for SetTriggerPositionListEntryCmd: throws when the owner cannot be
        /// controlled or is locked, otherwise returns that method's result.
        /// </summary>
        public bool SetTriggerPositionListEntry( int  index,
                                                short  shutterPosition,
                                                short  attenuatorPosition,
                                                short  excitationChangerPosition )
        {
            if( ( m_OwnerSutterLambdaDG.Accessibility & ( ZENLELIO.MTB.Api.MTBCtrlAccessibility.HardwareControl |
                                                          ZENLELIO.MTB.Api.MTBCtrlAccessibility.LocalControl ) ) == 0 )
            {
                throw new ZENLELIO.MTB.Api.MTBException( MTBResource.Instance.GetResString( "errNotControllable" ),
                                                ZENLELIO.MTB.Api.MTBExceptionCode.NotControllable );
            }
            if( m_OwnerSutterLambdaDG.IsLocked )
            {
                throw new ZENLELIO.MTB.Api.MTBException( MTBResource.Instance.GetResString( "errLocked" ),
                                                ZENLELIO.MTB.Api.MTBExceptionCode.Locked );
            }
            return SetTriggerPositionListEntryCmd( index, shutterPosition, attenuatorPosition, excitationChangerPosition );
        }

        /// <summary>
        /// Client-aware form of the entry setter: only a lock held by another client causes the
        /// WrongLockingID exception.
        /// </summary>
        public bool SetTriggerPositionListEntry( string clientID,
                                                int index,
                                                short  shutterPosition,
                                                short  attenuatorPosition,
                                                short  excitationChangerPosition )
        {
            if( ( m_OwnerSutterLambdaDG.Accessibility & ( ZENLELIO.MTB.Api.MTBCtrlAccessibility.HardwareControl |
                                                          ZENLELIO.MTB.Api.MTBCtrlAccessibility.LocalControl ) ) == 0 )
            {
                throw new ZENLELIO.MTB.Api.MTBException( MTBResource.Instance.GetResString( "errNotControllable" ),
                                                ZENLELIO.MTB.Api.MTBExceptionCode.NotControllable );
            }
            if( m_OwnerSutterLambdaDG.IsLockedForOtherClient( clientID ) )
            {
                throw new ZENLELIO.MTB.Api.MTBException( MTBResource.Instance.GetResString( "errWrongLockingID" ),
                                                ZENLELIO.MTB.Api.MTBExceptionCode.WrongLockingID );
            }
            return SetTriggerPositionListEntryCmd( index, shutterPosition, attenuatorPosition, excitationChangerPosition );
        }


        /// <summary>
        /// Raised through OnRingBufferTriggerModeChangedForced; each handler receives the new
        /// sub-mode.
        /// </summary>
        public event ZENLELIO.MTB.Api.MTBLambdaDGRingBufferTriggerModeChangedHandler MTBRingBufferTriggerModeChangedEvent;

        /// <summary>
        /// The setter silently ignores writes while ring-buffer mode is active, so the sub-mode
        /// used for leaving always matches the one used for entering.
        /// </summary>
        public ZENLELIO.MTB.Api.MTBLambdaDGRingBufferTriggerMode RingBufferTriggerMode
        {
          get
            {
                return m_RingBufferTriggerMode;
            }
          set
            {
              if (this.m_TriggerMode == ZENLELIO.MTB.Api.MTBTriggerMode.MTBTriggerModeRingBuffer)
              {
                return;
              }
              this.OnRingBufferTriggerModeChanged(value);
            }
        }


        #region IDisposable implementation

        /// <summary>
        /// Unsubscribes from the device event and drops the owner reference, swallowing any
        /// exception, for example when the owner is already null. ReleaseStrobe runs in every case.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            try
            {
                if (log.IsDebugEnabled)
                    log.Debug("Dispose MTBLambdaDGTrigger");
                ((MTBCtrlDeviceSutterLambdaDG)m_OwnerSutterLambdaDG.Device).TriggerBufferModeStoppedEvent -=
                                    new MTBCtrlDeviceSutterLambdaDG.TriggerBufferModeStoppedHandler(OnReceivedStopTriggerBufferMode);
                // Removing a new delegate instance works because delegates compare equal by target
                // and method, so it removes the one added in the constructor.
                m_OwnerSutterLambdaDG = null;
            }
            catch
            {
            }
            finally
            {
                this.ReleaseStrobe();
            }
        }

        /// <summary>
        /// Public disposal entry point; it passes disposing=true and suppresses finalization for
        /// this object.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        #endregion IDisposable implementation

    }
}
