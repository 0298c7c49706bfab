/*
 * Controls a slide scanner over a CAN29 link: it sends position, tray-load and tray-unload
 * commands, reads the position, loaded tray, per-slot LED states, working state and lock state,
 * and turns messages from the node into cached state and events. Each command marks the component
 * busy, reserves a process ID with a timeout callback, sends the message and then waits in
 * DoSynchronous. The matching acknowledgement in AnalyseMessage releases the ID and queues a
 * completion callback that clears busy and sets the settled event. Init has to run before any
 * command, because it fetches the stage, tray changer and nosepiece that SetPositionCmd,
 * OnSetPositionCompleted and NumberOfSlots use. While monitoring, the public getters return values
 * cached from incoming messages; otherwise they read the device on each call.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Xml;
using BelbeNia;
using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// class for Pollux-KernelComponent MTBSlideScanner.
	/// </summary>
	public class MTBCtrlSlideScannerPollux : MTBCtrlCan29Component, IMTBSlideScanner
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Sentinel that ReadSlotLEDState returns when the slot number is out of range or the read
        /// fails.
        /// </summary>
        private const MTBSlideScannerSlotLEDState InvalidSlotLEDState = (MTBSlideScannerSlotLEDState)255;

        private MTBCtrlMicroscopeManagerPollux m_MicroscopeManager;
        private MTBCtrlStagePollux m_Stage = null;
        private MTBCtrlTrayChangerPollux m_Magazine = null;
        private MTBCtrlObjectiveChangerPollux m_Nosepiece = null;
        /// <summary>
        /// Slot number of the tray currently loaded, with 0 meaning none. It is set from reads and
        /// from unsolicited load and unload messages, and UnloadTrayCmd uses it as the process ID
        /// tag.
        /// </summary>
        private short m_LoadedTraysSlotNumber = 0;
        /// <summary>
        /// Indexed directly by the 1-based slot number, so index 0 is unused and slots 1 to 25 fit.
        /// </summary>
        private MTBSlideScannerSlotLEDState[] m_SlotLEDStates;
        private MTBSlideScannerSystemWorkingState m_SystemWorkingState;
		/// <summary>
		/// True while Lock or Unlock runs, so that AnalyseMessage does not call Lock or Unlock
		/// again when an access message arrives during that time.
		/// </summary>
		private bool m_LockingChanging = false;


        /* ---------------------------------------------
		 * konstruktor
		 * ------------------------------------------ */

		public MTBCtrlSlideScannerPollux( MTBCtrlDevice device)
			: base( device)
		{
			// These three commands register only the synchronous mode.
			m_AvailableCmdSetModes[ MTBSlideScannerCmd.SETPOSITION ] = MTBCmdSetModes.Synchronous;
            m_AvailableCmdSetModes[MTBSlideScannerCmd.LOADTRAY] = MTBCmdSetModes.Synchronous;
            m_AvailableCmdSetModes[MTBSlideScannerCmd.UNLOADTRAY] = MTBCmdSetModes.Synchronous;
            m_SlotLEDStates = new MTBSlideScannerSlotLEDState[26];
        }

	
		/*------------------------------------------------------
		 * process cmds
		 * ---------------------------------------------------*/

		protected virtual byte ReadPosition()
		{
            byte[] tabAdrDest = new byte[] { (byte)m_CanID };
			object readMessage = null;

            // A failed read returns 0, which callers cannot tell apart from a real position 0; the
            // first reply byte is the position.
            if (!SendReadMessage((short)CAN29MsgType.CAN29_READ_REQ, (short)CAN29CMD.CAN29_SC_MESSAGES,
                (short)CAN29MsgID.CMDPERIPH_CZ_GetScannerSlidePosition, null, out readMessage))
            {
                return 0;
            }

			return ((byte[])readMessage)[0];
		}


		/// <summary>
		/// Starts a move and returns false if the component is already busy or the send fails.
		/// Completion comes through the acknowledgement in AnalyseMessage or through the process ID
		/// timeout, both of which end in OnSetPositionCompleted.
		/// </summary>
		protected virtual bool SetPositionCmd( byte position,MTBCmdSetModes mode, int timeout)
		{
		    if ( IsBusyState == BusyState.Busy )
				return false;
	        // Busy is set before the nosepiece wait, so a second caller arriving during that wait
	        // is turned away at the busy check.
	        m_Device.UpdateComponentIsBusy( m_ID, BusyState.Busy);
            // Waiting for the Nosepiece to be ready is a workarround.
            m_Nosepiece.WaitReady(5000);
			// Resetting the event and the settled position makes DoSynchronous wait for this move
			// instead of returning on a signal left over from an earlier one.
			m_SettledEvent.Reset();
			m_SettledPosition = Int32.MinValue;
	  
			// The ID timeout is the caller's timeout, or m_SyncTimeout when the timeout is 0 or
			// less, plus 100; for example, timeout -1 with m_SyncTimeout 5000 gives 5100. The
			// position is stored as the tag that OnCan29Error later reports as its detail.
			short busyPID = ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestID( (( timeout > 0 ) ? timeout : m_SyncTimeout) + 100, new ProcessIDTimeoutFunc( OnSetPositionCompleted ),
				m_ID, position );

			byte[] data = new byte[1];

			data[0] = position;

			// If the send fails, the ID is released and busy is cleared here, because no
			// acknowledgement will arrive to do it.
			if ( !SendMessage( (short)CAN29MsgType.CAN29_SEND_REQ, (short)CAN29CMD.CAN29_SC_MESSAGES, 
				(short)CAN29MsgID.CMDPERIPH_CZ_GetScannerSlidePosition,
				busyPID, data) )
			{
				((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID( busyPID);
	            m_Device.UpdateComponentIsBusy( m_ID, BusyState.NotBusy);
				return false;
			}
			// When the wait fails, busy is not cleared here; the completion callback still clears
			// it later.
			if ( !DoSynchronous( mode, timeout) )
				return false;
			return true;
		}


		/// <summary>
		/// Overload whose signature matches both ProcessIDTimeoutFunc and WaitCallback, so the
		/// timeout path and the queued acknowledgement path end in the same handler.
		/// </summary>
		private void OnSetPositionCompleted (object dummy)
		{
			OnSetPositionCompleted();
		}

	  
		private void OnSetPositionCompleted ()
		{
		    // Returns while a process ID is still registered for this component, so busy is
		    // cleared and the event set only after the ID has been released.
		    if ( ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestedForClient( m_ID) )
				return;

            // Special Pollux Board interpolates some ms after flagging a move operation as done.
            // In Scan Operation this requires that the calibration is started early enough.
	        m_Stage.CalibrateCmd( );
	        // Calibration is started before busy is cleared and the settled event is set, so
	        // waiting callers resume only after calibration has been triggered.
	        m_Device.UpdateComponentIsBusy( m_ID, BusyState.NotBusy);
			m_SettledEvent.Set();
		}


        private short ReadLoadedTray()
        {
            object readMessage = null;

            if (!SendReadMessage((short)CAN29MsgType.CAN29_READ_REQ, (short)CAN29CMD.CAN29_SC_MESSAGES,
                (short)CAN29MsgID.CMDPERIPH_CZ_FullLoadScannerTrayPosition, null, out readMessage))
            {
                return 0;
            }

            // The first reply byte is the slot of the loaded tray; 0 means no tray is loaded or
            // the read failed.
            return ((byte[])readMessage)[0];
        }

        private bool LoadTrayCmd(short slotNumber, MTBCmdSetModes mode, int timeout)
        {
            // Valid slots run from 1 to NumberOfSlots. For example, a tray changer MaxPosition of
            // 26 gives 25 slots, so 0 and 26 are rejected.
            if ((slotNumber < 1) || (NumberOfSlots < slotNumber))
            {
                return false;
            }
			
            if (IsBusyState == BusyState.Busy)
				return false;
	        m_Device.UpdateComponentIsBusy( m_ID, BusyState.Busy);
			m_SettledEvent.Reset();

            // The slot number is the tag passed to OnCan29Error if the acknowledgement carries an
            // error.
            short busyPID = ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestID(((timeout > 0) ? timeout : m_SyncTimeout) + 100,
                                     new ProcessIDTimeoutFunc(OnLoadCompleted), m_ID, slotNumber);
	  
			byte[] data = new byte[ 1];

            data[0] = (byte)slotNumber;

            if (!SendMessage((short)CAN29MsgType.CAN29_SEND_REQ, (short)CAN29CMD.CAN29_SC_MESSAGES,
                (short)CAN29MsgID.CMDPERIPH_CZ_FullLoadScannerTrayPosition,
				busyPID, data) )
			{
				((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID( busyPID);
	            m_Device.UpdateComponentIsBusy( m_ID, BusyState.NotBusy);
				return false;
			}
			if ( !DoSynchronous( mode, timeout) )
				return false;
			return true;
		}

        /// <summary>
        /// Needs no slot argument because the node unloads whatever tray is loaded. The cached
        /// loaded slot serves only as the tag, and no data bytes are sent.
        /// </summary>
        private bool UnloadTrayCmd( MTBCmdSetModes mode, int timeout)
		{
		    if ( IsBusyState == BusyState.Busy )
				return false;
	        m_Device.UpdateComponentIsBusy( m_ID, BusyState.Busy);
			m_SettledEvent.Reset();

			short busyPID = ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestID( (( timeout > 0 ) ? timeout : m_SyncTimeout) + 100, new ProcessIDTimeoutFunc( OnLoadCompleted ),
				m_ID, m_LoadedTraysSlotNumber );
            
            if ( !SendMessage( (short)CAN29MsgType.CAN29_SEND_REQ, (short)CAN29CMD.CAN29_SC_MESSAGES, 
                (short)CAN29MsgID.CMDPERIPH_CZ_EmptyLoadScannerTrayPosition,
				busyPID, null) )
			{
				((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID( busyPID);
	            m_Device.UpdateComponentIsBusy( m_ID, BusyState.NotBusy);
				return false;
			}
			if ( !DoSynchronous( mode, timeout) )
				return false;
			return true;
		}
		

		private void OnLoadCompleted (object dummy)
		{
			OnLoadCompleted();
		}

	  
		/// <summary>
		/// Shared by load and unload; the move path's stage calibration is not done here.
		/// </summary>
		private void OnLoadCompleted ()
		{
		    if ( ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestedForClient( m_ID) )
				return;

	        m_Device.UpdateComponentIsBusy( m_ID, BusyState.NotBusy);
			m_SettledEvent.Set();
		}


        private MTBSlideScannerSlotLEDState ReadSlotLEDState(short slotNumber)
        {
            if ((slotNumber < 1) || (NumberOfSlots < slotNumber))
            {
                return InvalidSlotLEDState;
            }
            object readMessage;
            // The request carries the slot number. In the reply, byte 1 holds the LED state.
            byte[] msg = new byte[] { (byte)slotNumber };

            if (!SendReadMessage((short)CAN29MsgType.CAN29_READ_REQ, (short)CAN29CMD.CAN29_SC_MESSAGES,
                (short)CAN29MsgID.CAN29_SC_MESSAGES_SCAN_LED, msg, out readMessage))
            {
                return InvalidSlotLEDState;
            }

            return (MTBSlideScannerSlotLEDState)((byte[])readMessage)[1];
        }

        /// <summary>
        /// Sends the state as one byte under the working-state message ID. No process ID or busy
        /// handling is involved, and success means only that the send worked.
        /// </summary>
        private bool SetSystemWorkingStateCmd(MTBSlideScannerSystemWorkingState workingState)
        {
            byte[] msg = new byte[] { (byte)workingState };
            if (!SendMessage((short)CAN29MsgType.CAN29_SEND_REQ, (short)CAN29CMD.CAN29_SC_MESSAGES,
                (short)CAN29MsgID.CAN29_SC_MESSAGES_GET_SCAN_WORK_STATE, msg))
            {
                return false;
            }
            return true;
        }

        private MTBSlideScannerSystemWorkingState ReadSystemWorkingState()
        {
            object readMessage = null;

            if (!SendReadMessage((short)CAN29MsgType.CAN29_READ_REQ,
                                 (short)CAN29CMD.CAN29_SC_MESSAGES,
                                 (short)CAN29MsgID.CAN29_SC_MESSAGES_GET_SCAN_WORK_STATE,
                                 null, out readMessage))
            {
                // A failed read yields the enum default, which callers cannot tell apart from a
                // real reading of that value.
                return default(MTBSlideScannerSystemWorkingState);
            }

            return (MTBSlideScannerSystemWorkingState)((byte[])readMessage)[0];
        }

		// read the locking status of the scanner
		private bool ReadLockingState()
		{
			object readMessage = null;
			bool locked = false;

			// A failed read returns false without changing the lock.
			if ( !SendReadMessage( (short)CAN29MsgType.CAN29_READ_REQ, (short)CAN29CMD.CAN29_SC_MESSAGES, (short)CAN29MsgID.CAN29_MSG_SC_GET_SCAN_ACCESS, null, out readMessage ) )
			{
				return false;
			}

			// Byte 0 equal to 1 means the node reports access as taken; byte 1 then gives the
			// client type holding it.
			if ( ( (byte[])readMessage )[0] == 1 )
			{
				byte lockingClientType = ( (byte[])readMessage )[1];

				// A CAN29 client lock is only reported as locked. Any other client type makes this
				// component lock itself for "MainCtrl".
				if ( lockingClientType == (byte)MTBLockingClientType.MTBCAN29 )
				{
					locked = true;
				}
				else
				{
					// lock to MTB
					Lock( "MainCtrl" );
					locked = true;
				}
			}
			else
			{
				// Byte 0 other than 1 releases a local lock, if one is held.
				if ( IsLocked )
					Unlock( "MainCtrl" );
				locked = false;
			}
			return locked;
		}

		/// <summary>
		/// Maps a node error code to a resource message and exception code and raises OnMTBError.
		/// Exceptions from lookup or formatting are swallowed, so an error report never throws into
		/// the message handler.
		/// </summary>
		protected void OnCan29Error( byte errorCode, object data )
		{
			try
			{
				string mtbResString;

				string detail = null;
				MTBExceptionCode exCode;

				// Only the position and slide cases use data as the detail. All other cases fall
				// back below to the hex code.
				switch ( errorCode )
				{
					case ( byte )CAN29Error.SCAN_POS_NOT_ALLOWED: //This postion is no scan position ( LoadPosition )
						mtbResString = MTBResource.Instance.GetResString( "errPositionNotAllowed" );
						detail = string.Format( "{0}", data );
						// The unchecked cast is needed because the literal is above
						// Int32.MaxValue.
						exCode = unchecked( ( MTBExceptionCode )0x80041037 );
						break;

					case ( byte )CAN29Error.SCAN_POS_NOT_REACHED: //Positioning not possible!!!
						mtbResString = MTBResource.Instance.GetResString( "errPositionNotReached" );
						detail = string.Format( "{0}", data );
						exCode = unchecked( ( MTBExceptionCode )0x80041035 );
						break;

					case ( byte )CAN29Error.SCAN_SLIDE_NOT_AVAILABLE: //No Slide at his slot!!!
						mtbResString = MTBResource.Instance.GetResString( "errSlideNotAvailable" );
						detail = string.Format( "{0}", data );
						exCode = unchecked( ( MTBExceptionCode )0x80041038 );
						break;

					case ( byte )CAN29Error.SCAN_TRAY_ALREADY_LOADED: //Tray already moved!!!
						mtbResString = MTBResource.Instance.GetResString( "errTrayAlreadyLoaded" );
						exCode = unchecked( ( MTBExceptionCode )0x80041072 );
						break;

					case ( byte )CAN29Error.SCAN_TRAY_NOT_LOADED: //Tray was not moved!!!
						mtbResString = MTBResource.Instance.GetResString( "errTrayNotLoaded" );
						exCode = unchecked( ( MTBExceptionCode )0x80041073 );
						break;

					case ( byte )CAN29Error.SCAN_NO_TRAY_LOADED: //No Tray loaded!!!
						mtbResString = MTBResource.Instance.GetResString( "errNoTrayLoaded" );
						exCode = unchecked( ( MTBExceptionCode )0x80041074 );
						break;

					case ( byte )CAN29Error.SCAN_TRAY_NOT_UNLOADED: //Tray was not yet unloaded!!!...
						mtbResString = MTBResource.Instance.GetResString( "errTrayNotUnloaded" );
						exCode = unchecked( ( MTBExceptionCode )0x80041075 );
						break;

					case ( byte )CAN29Error.SCAN_LOADER_INTERNAL: //Slide loader internal Error!!!
						mtbResString = MTBResource.Instance.GetResString( "errLoaderInternal" );
						exCode = unchecked( ( MTBExceptionCode )0x80041076 );
						break;

					case ( byte )CAN29Error.SCAN_TRAY_LOCKED: //Tray could not be locked!!!...
						mtbResString = MTBResource.Instance.GetResString( "errTrayNotAvailable" );
						exCode = unchecked( ( MTBExceptionCode )0x80041077 );
						break;

					case ( byte )CAN29Error.SCAN_TIMEOUT:
						mtbResString = MTBResource.Instance.GetResString( "errTimeout" );
						exCode = unchecked( ( MTBExceptionCode )0x80041078 );
						break;

					case ( byte )CAN29Error.SCAN_SYSTEM_INTERNAL_ERROR: //Sytem Internal Error in slide loader !!!! calling ABO Service 
						mtbResString = MTBResource.Instance.GetResString( "errSystemInternal" );
						exCode = unchecked( ( MTBExceptionCode )0x80041079 );
						break;

					case ( byte )CAN29Error.SCAN_SLOT_OCCUPIED: //This slot is already occupied!!!
						mtbResString = MTBResource.Instance.GetResString( "errSlotOccupied" );
						exCode = unchecked( ( MTBExceptionCode )0x8004107A );
						break;

					case ( byte )CAN29Error.SCAN_NO_FREE_SLOT: //No other free slots!!!
						mtbResString = MTBResource.Instance.GetResString( "errNoEmptySlot" );
						exCode = unchecked( ( MTBExceptionCode )0x8004107B );
						break;

					case ( byte )CAN29Error.SCAN_FILE_ERROR:
						mtbResString = MTBResource.Instance.GetResString( "errFileIO" );
						exCode = unchecked( ( MTBExceptionCode )0x8004107C );
						break;

					// Unknown codes map to a generic CAN29 message with a device-specific
					// exception code.
					default:
						mtbResString = MTBResource.Instance.GetResString( "errCan29" );
						exCode = MTBExceptionCode.ErrorDeviceSpecific;
						break;
				}
				// Example: code 0x1A with no detail formats as "0x1A", which becomes argument {0}
				// of the resource string.
				if ( detail == null ) detail = String.Format( "0x{0:X2}", errorCode );
				string msg = String.Format( mtbResString, detail );

				OnMTBError ( exCode, msg);
			}
			catch {}
		}

       
        #region MTB EVENT QUEUE METHODS

        public void OnMTBTrayLoad ( bool loaded, short slotNumber)
        {
            if (MTBTrayLoadEvent != null)
            {
                // GetInvocationList returns a copy, so a failing handler can be removed from the
                // event inside the loop. Each handler is dispatched separately, so one failure
                // does not skip the others.
                foreach (MTBSlideScannerTrayLoadHandler singleHandler in MTBTrayLoadEvent.GetInvocationList())
                {
                    try 
                    { 
                        AsyncHelper.FireAndForget(m_UniqueName, singleHandler, new object[] {loaded, slotNumber}); 
                    }
                    catch (Exception ex)  
                    { 
                        MTBTrayLoadEvent -= singleHandler; 
                        AsyncHelper.TraceEventException(ex, MTBTrayLoadEvent); 
                    } 
                }
            }
        }

        public void OnMTBSlotLEDStateChanged(short slotNumber, MTBSlideScannerSlotLEDState state)
        {
            // Callers store the new state only after this call, so the comparison is against the
            // previous cached value and unchanged states fire no event. slotNumber must be a valid
            // index into the 26-entry cache.
            if (m_SlotLEDStates[slotNumber] == state) return;
            if (MTBSlotLEDStateChangedEvent != null)
            {
                foreach (MTBSlideScannerSlotLEDStateChangedHandler singleHandler in MTBSlotLEDStateChangedEvent.GetInvocationList())
                {
                    try
                    {
                        // Do not fire awynchrons , GetSlotLEDState unmediatly after notfification. Otherwise we don't get recon, becasue thh focus LED is still RED!
                        AsyncHelper.FireAndForgetRaw(singleHandler, new object[] { slotNumber, state });
                    }
                    catch (Exception ex)
                    {
                        MTBSlotLEDStateChangedEvent -= singleHandler;
                        AsyncHelper.TraceEventException(ex, MTBSlotLEDStateChangedEvent);
                    }
                }
            }
        }

        public void OnMTBSystemWorkingStateChanged(MTBSlideScannerSystemWorkingState state)
        {
            // Unlike the LED event, this one fires on every call, even if the state is unchanged.
            if (MTBSystemWorkingStateChangedEvent != null)
            {
                foreach (MTBSlideScannerSystemWorkingStateChangedHandler singleHandler in MTBSystemWorkingStateChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForgetRaw(singleHandler, new object[] { state });
                    }
                    catch (Exception ex)
                    {
                        MTBSystemWorkingStateChangedEvent -= singleHandler;
                        AsyncHelper.TraceEventException(ex, MTBSystemWorkingStateChangedEvent);
                    }
                }
            }
        }

        #endregion
	
		/*---------------------------------------------
		 * Lesen der Meldungen vom CANCtrl
		 * -------------------------------------------*/
		protected override void AnalyseMessage( CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, 
			short cmdSubNr, short PID, object message )
		{
			byte[] data = null;
			// The message may arrive as DBNull. A null or empty payload is ignored because every
			// branch below reads data[0].
			if ( message != System.DBNull.Value )
                data = (byte[])message;
			if ( (data == null) || ( data.Length == 0 ) )
				return;

			// Unsolicite Message from CAN module - scanner and cassS
			if ( msgType == CZCom_MessageType.CZCom_MessageType_CAN29 && sourceAddr == (short)((MTBCtrlCanPortDevice)Device).CanNodeAddress &&
				cmdNr == ( short )CAN29CMD.CAN29_SC_MESSAGES )
			{
				// Only messages from this device's own CAN node with the scanner command number
				// reach here. SLIDE_LOADER messages are unsolicited state reports; ACKNOWLEDGES
				// messages answer commands sent by this component.
				switch ( cmdClass )
				{
					case ( short )CAN29Class.SLIDE_LOADER:
						switch ( cmdSubNr )
						{
							case ( short )CAN29MsgID.CMDPERIPH_CZ_GetScannerSlidePosition:
								UpdatePosition( (int)data[0] );
								break;
							case ( short )CAN29MsgID.CAN29_MSG_SC_GET_SCAN_ACCESS:
								// Byte 0 gives the access state: 0 frees the local lock, 1 locks
								// for "MainCtrl", and 2 locks again for the current locker when
								// byte 1 names a CAN29 client. Any nonzero value counts as locked.
								bool oldLockState = IsLocked;
								bool lockState = (data[0] != 0);

								// Skipped while Lock or Unlock is running, so their own access
								// request does not trigger a nested Lock or Unlock.
								if (!m_LockingChanging)
								{
									switch ( data[0] )
									{
										case 0:
											if ( IsLocked )
												Unlock( "MainCtrl" );

											break;

										case 1:
											if ( !IsLocked )
												Lock( "MainCtrl" );

											break;
										case 2:
											if (IsLocked && (data[1] == (byte)MTBLockingClientType.MTBCAN29))
												Lock( m_LockerClientID );

											break;
									}
								}
								// The locking-changed event fires before IsLocked takes the new
								// value.
								if ( lockState != oldLockState )
								{
									OnMTBLockingChanged( false );
									IsLocked = lockState;
								}
								break;
                            case (short)CAN29MsgID.CMDPERIPH_CZ_FullLoadScannerTrayPosition:
                                // Fires the event first and then caches the slot, so the cache
                                // still holds the old value while handlers are dispatched.
                                OnMTBTrayLoad(true, data[0]);
                                m_LoadedTraysSlotNumber = data[0];
                                break;
                            case (short)CAN29MsgID.CMDPERIPH_CZ_EmptyLoadScannerTrayPosition:
                                OnMTBTrayLoad(false, data[0]);
                                // Unload clears the cached slot to 0, whatever slot the message
                                // reports.
                                m_LoadedTraysSlotNumber = 0;
                                break;
                            case (short)CAN29MsgID.CAN29_SC_MESSAGES_SCAN_LED:
                                // The event is raised before caching, because
                                // OnMTBSlotLEDStateChanged compares against the old cached state
                                // to suppress duplicates.
                                OnMTBSlotLEDStateChanged(data[0], (MTBSlideScannerSlotLEDState)data[1]);
                                m_SlotLEDStates[data[0]] = (MTBSlideScannerSlotLEDState)data[1];
                                break;
                            case (short)CAN29MsgID.CAN29_SC_MESSAGES_GET_SCAN_WORK_STATE:
                                MTBSlideScannerSystemWorkingState sswState = (MTBSlideScannerSystemWorkingState)data[0];
                                OnMTBSystemWorkingStateChanged(sswState);
                                m_SystemWorkingState = sswState;
                                break;
						   default:
								return;
						}
						return;
					case ( short )CAN29Class.ACKNOWLEDGES:
						switch ( cmdSubNr )
						{
							case ( short )CAN29MsgID.CMDPERIPH_CZ_GetScannerSlidePosition: // take only in case of real asynchronous commands ( no polling )
								// An error is signalled only by a third payload byte that is not
								// zero. For example, {5,0,3} reports error 3 and leaves the
								// position unchanged, while {5} alone counts as success.
								bool error = (data.Length >= 3) && (data[2] != 0);
								if ( error )
									OnCan29Error( data[2], ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.GetTag(PID) );

								((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID( PID);
								// The ID is released before the completion is queued, so the
								// RequestedForClient check in OnSetPositionCompleted lets
								// completion go ahead.
								if ( !error )
                                    UpdatePosition((int)data[0]);

								// Completion runs on the thread pool, off the message-handling
								// thread, because it starts stage calibration and signals waiters.
								ThreadPool.QueueUserWorkItem( new WaitCallback( OnSetPositionCompleted ) );
								return;
                            case (short)CAN29MsgID.CMDPERIPH_CZ_FullLoadScannerTrayPosition: // take only in case of real asynchronous commands ( no polling )
								if ( ( data.Length >= 3 ) && ( data[2] != 0 ) )
									OnCan29Error( data[2], ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.GetTag(PID) );

								((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID( PID);
								ThreadPool.QueueUserWorkItem( new WaitCallback( OnLoadCompleted ) );
								return;
                            case (short)CAN29MsgID.CMDPERIPH_CZ_EmptyLoadScannerTrayPosition: // take only in case of real asynchronous commands ( no polling )
								// The unload command's tag is the cached slot, so that slot is
								// passed as the detail directly.
								if ( ( data.Length >= 3 ) && ( data[2] != 0 ) )
									OnCan29Error( data[2], m_LoadedTraysSlotNumber );

								((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID( PID);
								ThreadPool.QueueUserWorkItem( new WaitCallback( OnLoadCompleted ) );
								return;
						}
						break;
		            default:

			            break;
				}
			}
		}
		
        /* ------------------------------------------------------------------------------
         * Implementation of IMTBSlideScanner.
         * ---------------------------------------------------------------------------*/
        public override void OnPositionChanged( int position)
        {
            // A position equal to the cached m_Position fires no event.
            if ( position == m_Position )
                return;

            if (MTBPositionChangedEvent != null)
            {
                foreach (MTBSlideScannerPositionChangedHandler singleHandler in MTBPositionChangedEvent.GetInvocationList())
                {
                    try
                    {
                        // Each handler gets the position cast to the scanner position enum.
                        AsyncHelper.FireAndForget(m_UniqueName, singleHandler, new object[] { (MTBSlideScannerPosition)position});
                    }
                    catch (Exception ex) 
                    { 
                        MTBPositionChangedEvent -= singleHandler;
                        AsyncHelper.TraceEventException(ex, MTBPositionChangedEvent); 
                    } 
                }
            }
        }
        public override void InitFromXML( XmlNode node, MTBCtrlIdent toCompare )
        {
            // A null node leaves the configuration untouched.
            if ( node == null )
                return;

            if ( log.IsDebugEnabled ) log.Debug( "InitFromXML" );

            base.InitFromXML(node, toCompare);
            if (toCompare != null)
            {
                MTBCtrlSlideScannerPollux compareSlideScanner = (MTBCtrlSlideScannerPollux)toCompare;
            }

            try
            {
                // Registers the component with the simulation device, keyed by its CAN ID as a
                // string. Any failure becomes a configuration-file MTBException that names this
                // scanner.
                base.InitSimulationComponent(node, m_Device.SimulationDevice, base.CanID.ToString(), (int)m_Motorization);
            }
            catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, "SlideScannerPollux \"" + base.Name + "\"");
            }
        }

		// initialization after creationg of components
		
		// static configurations
		public override void Init()
		{
			base.Init();

            // Sibling components are looked up by configuration name. The explicit casts throw if
            // a component is of another type.
            m_MicroscopeManager = (MTBCtrlMicroscopeManagerPollux)Device.Root.GetComponentFullConfig("MTBMicroscopeManager");
            m_Stage = (MTBCtrlStagePollux) Device.Root.GetComponentFullConfig("MTBStage");
            m_Magazine = (MTBCtrlTrayChangerPollux)Device.Root.GetComponentFullConfig("MTBTrayChanger");
            m_Nosepiece = (MTBCtrlObjectiveChangerPollux)Device.Root.GetComponentFullConfig("MTBObjectiveChanger");
		}

        // update of static data
        // return : success
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
                return false;
            // The lock state is read so the local lock matches the node; its return value is
            // ignored, and any base success returns true.
            ReadLockingState();
            return true;
        }

		public override bool FinishInitialization()
		{
            if (!base.FinishInitialization())
                return false;

            // Sends the current position back as a synchronous move, which runs the completion
            // path, including stage calibration, once at startup. The result is not checked before
            // monitoring starts for the server client.
            UpdatePosition( ReadPosition() );
            SetPositionCmd( (byte)m_Position, MTBCmdSetModes.Synchronous, -1 );
            Device.Root.StartMonitoring( MTBBase.ServerClientID);
            return true;
		}

		protected override void Dispose( bool disposing )
		{
            try
            {
                if ( log.IsDebugEnabled ) log.Debug( "Dispose" );
                // Monitoring is stopped only on explicit disposal. Errors are swallowed so that
                // the base Dispose in finally always runs.
                if (disposing)
                {
                    Device.Root.StopMonitoring( MTBBase.ServerClientID);
                }
            }
            catch {}
            finally
            {
                base.Dispose(disposing);
            }
		}

		// monitoring support
		public override bool StartMonitoring( string clientID )
		{
			if (!base.StartMonitoring(clientID))
				return false;
            // A client other than "MainCtrl" also starts monitoring on the microscope manager, if
            // it is not already monitoring.
            if ((clientID != "MainCtrl") && (!m_MicroscopeManager.IsMonitoring))
		    {
                m_MicroscopeManager.StartMonitoring( clientID);
		    }
			// Refreshes every cached value from the device and raises the matching events, so new
			// subscribers start from the current state. LED events fire only for slots whose state
			// differs from the cache.
			UpdatePosition( ReadPosition() );

            short actualLoadedTray = ReadLoadedTray();
            OnMTBTrayLoad((actualLoadedTray > 0), actualLoadedTray);
            m_LoadedTraysSlotNumber = actualLoadedTray;
            // Slot numbers 1 to NumberOfSlots are also indexes into the 26-entry cache.
            for (short i = 1; i <= NumberOfSlots; i++)
            {
                MTBSlideScannerSlotLEDState state = ReadSlotLEDState(i);
                OnMTBSlotLEDStateChanged(i, state);
                m_SlotLEDStates[i] = state;
            }
            MTBSlideScannerSystemWorkingState acState = ReadSystemWorkingState();
            OnMTBSystemWorkingStateChanged(acState);
            m_SystemWorkingState = acState;

			return true;
		}

		public override bool StopMonitoring( string clientID )
		{
			if ( !base.StopMonitoring( clientID ) )
				return false;
            // Mirrors StartMonitoring: the microscope manager is stopped only for clients other
            // than "MainCtrl".
            if ((clientID != "MainCtrl") && (m_MicroscopeManager.IsMonitoring))
            {
                m_MicroscopeManager.StopMonitoring( clientID);
            }
			return true;
		}

		// Lock-support for CompoundCtrl
        /// <summary>
        /// Lock the MTBComponent
        /// </summary>
        /// <param name="clientID"></param>
        /// <returns></returns>
		public override bool Lock( string clientID )
		{
			if ( log.IsDebugEnabled ) log.Debug( "Lock ID " + clientID );
			// m_LockingChanging is cleared on every return and throw path so AnalyseMessage
			// resumes handling access messages afterwards.
			m_LockingChanging = true;
			bool ctlrLocking = (clientID == "MainCtrl");
			if ( IsLocked )
			{
				// An existing lock counts as success for "MainCtrl" or the server client, without
				// changing LockerClientID.
				if (ctlrLocking || (clientID == MTBBase.ServerClientID))
				{
					m_LockingChanging = false;
					return true;
				}
				if (IsLockedForOtherClient(clientID))
				{
					m_LockingChanging = false;
					throw new MTBException(MTBResource.Instance.GetResString("errAlreadyLocked"),MTBExceptionCode.AlreadyLocked);
				}
			}

			// Other clients must be registered with MTBClientMgr; "MainCtrl" is exempt from that
			// check.
			if (!ctlrLocking && !MTBClientMgr.Contains(clientID))
			{
				m_LockingChanging = false;
				throw new MTBException(MTBResource.Instance.GetResString("errClientNotAvailable"), MTBExceptionCode.ClientNotAvailable, clientID);
			}

			// Only host-controllable devices send the access message, with data byte 1, and only
			// for clients other than "MainCtrl". The response is not examined.
			if ( ( m_Accessibility & MTBDeviceAccessibility.ControllableByHost ) != 0 && !ctlrLocking)
			{
				// request sync message for updating lockState
				byte[] adrDest = new byte[] { 1 };

				object responseData;
				SendReadMessage( (Int16)CAN29MsgType.CAN29_SEND_REQ, (Int16)CAN29CMD.CAN29_SC_MESSAGES,
					(Int16)CAN29MsgID.CAN29_MSG_SC_GET_SCAN_ACCESS,
					adrDest, out responseData );
			}
			// Set for "MainCtrl" too, which then becomes the recorded locker.
			LockerClientID = clientID;
			m_LockingChanging = false;
			return true;
		}
        /// <summary>
        /// Unlock the MTBComponent
        /// </summary>
        /// <param name="clientID"></param>
        /// <returns></returns>
		public override bool Unlock( string clientID )
		{
			if ( log.IsDebugEnabled ) log.Debug( "Unlock ID " + clientID );
			m_LockingChanging = true;
			bool ctlrLocking = ( clientID == "MainCtrl" );
			// "MainCtrl" can always unlock. Any other client must be the current locker, or false
			// is returned and nothing changes.
			if ( !ctlrLocking && !IsLockedForClient( clientID ) )
			{
				//	CompoundCtrl doesn't fire the  MTBErrorEvent
				m_LockingChanging = false;
				return false;
			}
			// The access message sent here carries a single zero data byte, where Lock sends 1.
			if ( ( m_Accessibility & MTBDeviceAccessibility.ControllableByHost ) != 0 && !ctlrLocking) 
			{
				// request sync message for updating the lockState
				byte[] adrDest = new byte[ 1];

				object responseData;
				SendReadMessage( (Int16)CAN29MsgType.CAN29_SEND_REQ, (Int16)CAN29CMD.CAN29_SC_MESSAGES,
                    (Int16)CAN29MsgID.CAN29_MSG_SC_GET_SCAN_ACCESS,
					adrDest, out responseData ) ;
			}
			// Clearing the locker ID is what ends the lock here.
			LockerClientID = "";
			m_LockingChanging = false;
			return true;
		}

        // imtbslide scanner
        public MTBSlideScannerPosition Position
        {
            get
            {
                // Throws for a device that is not host-controllable. Without monitoring, the
                // position is read from the device; with monitoring, the value cached from node
                // messages is returned.
                if ((m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == 0)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

                if (!IsMonitoring)
                {
                    UpdatePosition(ReadPosition());
                }
                return (MTBSlideScannerPosition)m_Position;
            }
        }
        /// <summary>
        /// Sets the Position with timeout an mode
        /// </summary>
        /// <param name="position"></param>
        /// <param name="mode"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public virtual bool SetPosition(MTBSlideScannerPosition position, MTBCmdSetModes mode, int timeout)
		{
            if ((m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

			// The byte cast keeps only the low 8 bits of the enum value.
			return SetPositionCmd( (Byte)position, mode, timeout);
		}
        /// <summary>
        /// Sets the Position
        /// </summary>
        /// <param name="position"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public virtual bool SetPosition(MTBSlideScannerPosition position, MTBCmdSetModes mode)
        {
                if ( ( m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == 0 )
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),MTBExceptionCode.NotControllable);

            // Timeout -1 makes SetPositionCmd size the process ID timeout from m_SyncTimeout.
            return SetPositionCmd((Byte)position, mode, -1);
        }
		public event MTBSlideScannerPositionChangedHandler MTBPositionChangedEvent;
        public event MTBSlideScannerTrayLoadHandler MTBTrayLoadEvent;
        /// <summary>
        /// Property NumberOfSlots
        /// </summary>
        public short NumberOfSlots
        {
            get
            {
                // Before Init has fetched the tray changer there are 0 slots, so LoadTrayCmd
                // rejects every slot.
                if (m_Magazine == null)
                {
                    return 0;
                }
                // For example, MaxPosition 26 gives 25 slots.
                return (short)(m_Magazine.MaxPosition-1);
            }
       
        }
        /// <summary>
        /// Property SlotNumberOfLoadedTray
        /// </summary>
        public short SlotNumberOfLoadedTray
        {
            get 
            {
                if ((m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == 0)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),MTBExceptionCode.NotControllable);

                    // Without monitoring, the loaded tray is read now and a load event is raised,
                    // with loaded true for any slot above 0.
                    if (!IsMonitoring)
                    {
                        short loadedTray = ReadLoadedTray();
                        OnMTBTrayLoad((loadedTray > 0), loadedTray);
                        m_LoadedTraysSlotNumber = loadedTray;
                    }

                return m_LoadedTraysSlotNumber;
            }
        }
        /// <summary>
        /// LoadTray command.
        /// </summary>
        /// <param name="slotNumber"></param>
        /// <param name="mode"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool LoadTray(short slotNumber, MTBCmdSetModes mode, int timeout)
        {
                if ((m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == 0)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Range, busy and send failures return false; only a device that is not
            // host-controllable throws.
            return LoadTrayCmd( slotNumber, mode, timeout);
        }
        /// <summary>
        /// LoadTray command.
        /// </summary>
        /// <param name="slotNumber"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public bool LoadTray(short slotNumber, MTBCmdSetModes mode)
        {
            if ((m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Timeout -1 sizes the process ID timeout from m_SyncTimeout.
            return LoadTrayCmd(slotNumber, mode, -1);
        }
        /* ---------------------------------------------
		 * Command UnloadTray
		 * ------------------------------------------ */
        /// <summary>
        /// UnloadTray command.
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool UnloadTray( MTBCmdSetModes mode, int timeout)
		{
                if ( ( m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == 0 )
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),MTBExceptionCode.NotControllable);

			// The unload targets whatever tray the node has loaded; the cached slot serves only as
			// the error detail.
			return UnloadTrayCmd( mode, timeout);
		}
        /// <summary>
        /// UnloadTray command.
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public bool UnloadTray(MTBCmdSetModes mode)
        {
            if ((m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Timeout -1 sizes the process ID timeout from m_SyncTimeout.
            return UnloadTrayCmd(mode, -1);
        }

        /// <summary>
        /// Gets the SlotLEDState
        /// </summary>
        /// <param name="slotNumber"></param>
        /// <returns></returns>
        public MTBSlideScannerSlotLEDState GetSlotLEDState( short slotNumber)
        {
            if ((m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // slotNumber indexes the cache directly, so it must be between 0 and 25. An
            // out-of-range slot that is still a valid index is cached as InvalidSlotLEDState.
            if (!IsMonitoring)
            {
                MTBSlideScannerSlotLEDState state = ReadSlotLEDState(slotNumber);
                OnMTBSlotLEDStateChanged(slotNumber, state);
                m_SlotLEDStates[slotNumber] = state;
            }
            return m_SlotLEDStates[slotNumber];
        }

        public event MTBSlideScannerSlotLEDStateChangedHandler MTBSlotLEDStateChangedEvent;
        /// <summary>
        /// Sets the SystemWorkingState
        /// </summary>
        /// <param name="workingState"></param>
        /// <returns></returns>
        public bool SetSystemWorkingState(MTBSlideScannerSystemWorkingState workingState)
        {
            if ((m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // The cached working state is not updated here; it changes only through AnalyseMessage
            // or the SystemWorkingState getter.
            return SetSystemWorkingStateCmd(workingState);
        }
        /// <summary>
        /// Property of SystemWorkingState
        /// </summary>
        public MTBSlideScannerSystemWorkingState SystemWorkingState
        {
            get
            {
                if ((m_Accessibility & MTBDeviceAccessibility.ControllableByHost) == 0)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                // Without monitoring, each read raises the working-state event even if the state
                // is unchanged.
                if (!IsMonitoring)
                {
                    MTBSlideScannerSystemWorkingState state = ReadSystemWorkingState();
                    OnMTBSystemWorkingStateChanged(state);
                    m_SystemWorkingState = state;
                }

                return m_SystemWorkingState;
            }
        }
        public event MTBSlideScannerSystemWorkingStateChangedHandler MTBSystemWorkingStateChangedEvent;
       	}
}
