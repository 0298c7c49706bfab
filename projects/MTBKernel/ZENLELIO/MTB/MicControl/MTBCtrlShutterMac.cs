/*
 * Drives a shutter component with two positions, open and closed, by sending one-byte open and
 * close commands through the device's low-level synchronous send. The CAN identifier chooses one
 * of three command sets, and XML supplies the timing values; Init then maps the two configured
 * elements onto the open and closed positions. A move sends its command under the module's shutter
 * lock and records when the motion should finish. For opens it also records the earliest time
 * another open may be sent. FinishMove waits out the finish time, on the caller's thread or a pool
 * thread, and marks the component settled; status-byte monitoring can settle it too once that time
 * has passed.
 */
using System;
using System.Threading;
using System.Xml;
using System.Globalization;
using System.Reflection;

using log4net;
using ZENLELIO.MTB.Api;


namespace ZENLELIO.MTB.MicControl
{
	internal class MTBCtrlShutterMac : MTBCtrlChangerMac, IMTBShutter {

        #region Fields

		private static readonly ILog log =
			LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
          
		private int				m_PositionOpen;
		private int				m_PositionClosed;
		/// <summary>
		/// Motion durations in milliseconds, used to compute m_timeFinished; each defaults to 20
		/// and can be overridden from XML.
		/// </summary>
		private int				m_OpenTime;
		private int				m_CloseTime;
		/// <summary>
		/// Minimum spacing in milliseconds between one open command and the next; SetPositionCmd
		/// sleeps until m_nextOpenTime has passed.
		/// </summary>
		private int				m_OpenRepeatTime;
		/// <summary>
		/// One-based index that selects both the command set and the status bit; -1 until
		/// InitFromXML, and Init accepts only 1 to 3.
		/// </summary>
		private	int				m_ShutterIndex;
		/// <summary>
		/// UTC instant at which the current motion counts as finished; FinishMove and
		/// DoStatusByteMonitoring compare against it.
		/// </summary>
		private DateTime		m_timeFinished;
		private DateTime		m_nextOpenTime;

		/// <summary>
		/// Chosen in Init; stays null if Init returns early.
		/// </summary>
		private ShutterCommands	m_Commands;

        #endregion Fields


        #region Construction

        public MTBCtrlShutterMac( MTBCtrlDevice device)
			:	base( device)
		{
            m_UseMonitoringThreads = false; // no background threads yet!

			m_ShutterIndex = -1;

			m_CloseTime = 20;
			m_OpenTime = 20;
			m_OpenRepeatTime = 35;

			// Defaults that apply until Init reads the open flags of the two elements.
			m_PositionClosed = 0;
			m_PositionOpen = 1;
        
			m_Commands = null;
			m_timeFinished = DateTime.UtcNow;
			m_nextOpenTime = DateTime.UtcNow;
		}


		public override void InitFromXML( XmlNode node, MTBCtrlIdent toCompare)
		{
			if ( log.IsDebugEnabled ) 
				log.Debug( "InitFromXML");

			base.InitFromXML( node, toCompare);

			// The CAN identifier doubles as the shutter index.
			m_ShutterIndex = m_CanID;

			// A missing element keeps its default, but a malformed or overflowing number makes
			// Int32.Parse throw, and that is wrapped in a config-file MTBException.
			try {
				XmlNode node2;

				node2 = node[ "OpenTime"];
				if ( node2 != null)
					m_OpenTime = Int32.Parse( node2.InnerXml, CultureInfo.InvariantCulture);

				node2 = node[ "CloseTime"];
				if ( node2 != null)
					m_CloseTime = Int32.Parse( node2.InnerXml, CultureInfo.InvariantCulture);

				node2 = node[ "OpenRepeatTime"];
				if ( node2 != null)
					m_OpenRepeatTime = Int32.Parse( node2.InnerXml, CultureInfo.InvariantCulture);	
			} catch ( Exception e) {
				throw new MTBException( MTBResource.Instance.GetResString( "errConfigFile"),
										MTBExceptionCode.ErrConfigFile,
										e,
										"ChangerMac \"" + Name + "\"");
			}
		}


		public override void Init()
		{
			base.Init();

			// A shutter needs exactly two elements; otherwise configuration is flagged as changed
			// and no command set is chosen.
			if ( m_Elements.GetLength( 0) != 2) {
				ConfigurationHasChanged = true;
				return;
			}

			// Each element's Open flag decides which position it defines, offset by MinPosition;
			// if both elements carry the same flag, the second overwrites the first and the other
			// position keeps its default.
			if ( ((MTBCtrlShutterState)m_Elements[ 0]).Open)
				m_PositionOpen = m_Elements[ 0].Position + MinPosition;
			else
				m_PositionClosed = m_Elements[ 0].Position + MinPosition;

			if ( ((MTBCtrlShutterState)m_Elements[ 1]).Open)
				m_PositionOpen = m_Elements[ 1].Position + MinPosition;
			else
				m_PositionClosed = m_Elements[ 1].Position + MinPosition;

			if ( m_ShutterIndex < 1 || m_ShutterIndex > 3) {
				ConfigurationHasChanged = true;
				return;
			}
	
			// Example: index 2 selects s_Commands[1], so open sends 76 and close sends 77.
			m_Commands = s_Commands[ m_ShutterIndex-1];

			// EXPOSE is advertised only when an expose command exists; the third table entry has
			// none.
			if ( m_Commands.cmdExpose != 0)
				m_AvailableCmdSetModes[ "EXPOSE"] = MTBCmdSetModes.Synchronous;
		}


		public override bool InitFromHardware()
		{
			if ( !base.InitFromHardware())
				return false;

			m_Position = GetPositionFromStatusByte( m_Module.ShutterStatusByte);

			return true;
		}
        
		#endregion
    

        #region Internal Methods

		protected override bool DoSynchronous( MTBCmdSetModes mode, int timeout)
		{
			// Without the Synchronous flag this returns at once and a pool thread settles the move
			// later; with it, the caller blocks until the finish time.
			if ( ( mode & MTBCmdSetModes.Synchronous) == 0) {

				// wait for position reached from within thread pool's thread
				ThreadPool.QueueUserWorkItem( new WaitCallback( FinishMove), null);
				return true;

			} else {	// do synchronously

				// wait for process is finished
				FinishMove( null);
				return true;
			}
		}


		protected override bool SetPositionCmd( int position, MTBCmdSetModes mode, int timeout)
		{
           
			if ( !base.SetPositionCmd( position,mode, timeout))
				return false;

			// The module's lock serialises command sending and the timing fields with FinishMove.
			lock ( m_Module.ShutterSyncObject) {
				int curPos = m_Position;
				int newPos = position;

				// for relative position
				if ( ( mode & MTBCmdSetModes.Relative) != 0) {
					newPos = curPos + position;
					newPos %= m_MaxPosition;

					if ( newPos <= 0)
						newPos += m_MaxPosition;
				}

				if ( newPos <= 0 || newPos > m_MaxPosition) {
					// wrong position 
					return false;
				}

				// Being already at the target returns false without sending anything.
				if ( newPos == curPos)	// alreay at destination
					return false;

				m_TargetPosition = newPos;

				OnTargetPositionChanged( (short)newPos);

				byte cmd2set;

				// Any target other than the open position sends the close command.
				if ( newPos == m_PositionOpen)
					cmd2set = m_Commands.cmdOpen;
				else
					cmd2set = m_Commands.cmdClose;

				// delay open command if open Repeat time is not elapsed
				if ( newPos == m_PositionOpen) {
					TimeSpan timeToWait = m_nextOpenTime.Subtract( DateTime.UtcNow);
					if ( timeToWait.Ticks > 0)
						Thread.Sleep( timeToWait);
				}

				if ( !((MTBCtrlDeviceMac)m_Device).LowLevelSendSyncCommand( (byte)m_ModuleAddress, cmd2set, null))
					return false;

				// Timing is measured from after the send. With the defaults, an open finishes at
				// now + 20 ms, and the next open is allowed at now + 35 ms.
				DateTime now = DateTime.UtcNow;

				TimeSpan motiontime = TimeSpan.FromMilliseconds( newPos == m_PositionOpen ? m_OpenTime : m_CloseTime);

				m_timeFinished = now + motiontime;

				// remember the next allowed open time
				if ( newPos == m_PositionOpen)
					m_nextOpenTime = now + TimeSpan.FromMilliseconds( m_OpenRepeatTime);
			}


			// Called outside the lock because FinishMove takes the lock itself and may sleep.
			return DoSynchronous( mode, timeout);
		}

		public override int ReadPosition()
		{
			// Without module monitoring, this reads a fresh status byte; with it, m_Position is
			// kept current by DoStatusByteMonitoring.
			if ( !m_Module.IsShutterMonitoring())
				return GetPositionFromStatusByte( m_Module.ReadShutterStatusByte());

			return m_Position;
		}

		public override bool IsBusy
		{
			get {
				return ( m_IsBusy != BusyState.NotBusy);
			}
		}


		public override bool StartMonitoring( string clientID)
		{
			if ( !base.StartMonitoring( clientID))
				return false;

		    // Once the base class accepts the client, the module starts watching this shutter's
		    // index.
		    m_Module.StartShutterMonitoring( m_ShutterIndex);

			return true;
		}

		public override bool StopMonitoring( string clientID)
		{
			if ( !base.StopMonitoring( clientID))
				return false;

			m_Module.StopShutterMonitoring( m_ShutterIndex);

            return true;
		}


		public int ShutterIndex 
		{
			get {
				return m_ShutterIndex;
			}
		}


		#endregion
    

        #region Private Methods

		// thread function for synchronous and asynchronoues calls
		private void FinishMove( object dummy)
		{
			// The first check runs under the lock, but the sleep does not, so other callers are
			// not blocked. The second check catches a newer move that pushed m_timeFinished later;
			// that move's own FinishMove then settles it.
			TimeSpan timeToSleep;

			lock ( m_Module.ShutterSyncObject) {
				timeToSleep = m_timeFinished.Subtract( DateTime.UtcNow);

				if ( timeToSleep.Ticks <= 0) {
					DoFinishMove();		// don't sleep, Do it now
					return;
				}
			}

			// wait for the time that was calculated
			Thread.Sleep( timeToSleep);

			lock ( m_Module.ShutterSyncObject) {
				timeToSleep = m_timeFinished.Subtract( DateTime.UtcNow);

				if ( timeToSleep.Ticks > 0) {
					// Reason of sleeping:
					// - awakened for the wrong reason
					// - end time was adapted or was not calculated at that time
					return;
				}

				DoFinishMove();
			}
		}


		/// <summary>
		/// Does nothing if monitoring already settled the move. Otherwise it settles at the target,
		/// or at the current position when no target is recorded, clears busy and wakes waiters on
		/// m_SettledEvent.
		/// </summary>
		private void DoFinishMove()
		{
			if ( m_IsBusy == BusyState.NotBusy) 
				return;

			if ( m_TargetPosition != Int32.MinValue) {
				UpdateSettled( m_TargetPosition);
			} else {
				UpdateSettled( m_Position);
			}

			m_Device.UpdateComponentIsBusy( m_ID, BusyState.NotBusy);
			m_SettledEvent.Set();

			return;
		}


		/// <summary>
		/// Bit index+1 set means open: index 1 tests mask 4, and index 3 tests mask 16.
		/// </summary>
		private int GetPositionFromStatusByte( byte status)
		{
			if ( ( status & (1 << (m_ShutterIndex+1))) == 0)
				return m_PositionClosed;

			return m_PositionOpen;
		}


		/// <summary>
		/// Fed with status bytes while monitoring. When idle it only reports the position; when
		/// busy it settles once the finish time has passed, otherwise it reports an interim
		/// position.
		/// </summary>
		public void DoStatusByteMonitoring( byte status)
		{
			int position = GetPositionFromStatusByte( status);

			if ( m_IsBusy == BusyState.NotBusy) {
				UpdateSettled( position);
			} else {

				// Despite its name, this is the time elapsed since the expected finish; a
				// non-negative value means the motion is done.
				TimeSpan timeToWait =	DateTime.UtcNow.Subtract( m_timeFinished);

				if ( timeToWait.Ticks >= 0) {
                    UpdateSettled( position);
					m_Device.UpdateComponentIsBusy( m_ID, BusyState.NotBusy);
					m_SettledEvent.Set();
				} else
					UpdatePosition( position);
			}
		}




		private class ShutterCommands
		{
			public readonly byte cmdOpen;
			public readonly byte cmdClose;

			public readonly byte cmdLoadExposureTime;
			public readonly byte cmdExpose;


			public ShutterCommands( 
				byte cmdOpen,
				byte cmdClose,
				byte cmdLoadExposureTime,
				byte cmdExpose)
			{
				this.cmdOpen = cmdOpen;
				this.cmdClose = cmdClose;
				this.cmdLoadExposureTime = cmdLoadExposureTime;
				this.cmdExpose = cmdExpose;
			}
			
		}

		/// <summary>
		/// Indexed by shutter index minus one; a zero byte means that command does not exist for
		/// that shutter.
		/// </summary>
		private static ShutterCommands[] s_Commands = {
          //    OP  CL  LET EXP
														// Shutter
			new ShutterCommands( 74, 75, 84, 88),		// Shutter 1	(S1)
			new ShutterCommands( 76, 77, 85, 89),		// Shutter 2	(S2)
			new ShutterCommands( 79, 80,  0,  0)        // Shutter 3	(S3)
		};
        #endregion Methods


        #region IMTBShutter

		public bool ExposeCmd( int exposeTime, MTBCmdSetModes mode, int timeout) {

			// not yet implemented
			throw new MTBException( MTBResource.Instance.GetResString( "errNotImplemented"),
									MTBExceptionCode.NotImplemented);
		}


		public bool Expose( int exposeTime, MTBCmdSetModes mode)
		{
			// Each Expose overload requires either accessibility flag, then checks locking and
			// delegates. The clientID overloads reject only a lock held by another client, and
			// overloads without a timeout pass -1.
			if ( ( m_Accessibility & (MTBComponentAccessibility.SimulationIndependentControllable | MTBComponentAccessibility.Full)) == 0)
				throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable"),
										MTBExceptionCode.NotControllable);

			if ( IsLocked)
				throw new MTBException( MTBResource.Instance.GetResString( "errLocked"),
										MTBExceptionCode.Locked);

			return ExposeCmd( exposeTime, mode, -1);
		}


		public bool Expose( int exposeTime, MTBCmdSetModes mode, int timeout)
		{
			if ( ( m_Accessibility & (MTBComponentAccessibility.SimulationIndependentControllable | MTBComponentAccessibility.Full)) == 0)
				throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable"),
										MTBExceptionCode.NotControllable);

			if ( IsLocked)
				throw new MTBException( MTBResource.Instance.GetResString( "errLocked"),
										MTBExceptionCode.Locked);

			return ExposeCmd( exposeTime, mode, timeout);
		}


		public bool Expose( string clientID, int exposeTime, MTBCmdSetModes mode)
		{
			if ( ( m_Accessibility & (MTBComponentAccessibility.SimulationIndependentControllable | MTBComponentAccessibility.Full)) == 0)
				throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable"),
										MTBExceptionCode.NotControllable);

			if ( IsLockedForOtherClient( clientID))
				throw new MTBException( MTBResource.Instance.GetResString( "errWrongLockingID"), 
										MTBExceptionCode.WrongLockingID);

			return ExposeCmd( exposeTime, mode, -1);
		}


		public bool Expose( string clientID, int exposeTime, MTBCmdSetModes mode, int timeout)
		{
			if ( ( m_Accessibility & (MTBComponentAccessibility.SimulationIndependentControllable | MTBComponentAccessibility.Full)) == 0)
				throw new MTBException( MTBResource.Instance.GetResString( "errNotControllable"),
										MTBExceptionCode.NotControllable);

			if ( IsLockedForOtherClient( clientID))
				throw new MTBException( MTBResource.Instance.GetResString( "errWrongLockingID"), 
										MTBExceptionCode.WrongLockingID);

			return ExposeCmd( exposeTime, mode, timeout);
		}
        #endregion IMTBShutter

    }
}
