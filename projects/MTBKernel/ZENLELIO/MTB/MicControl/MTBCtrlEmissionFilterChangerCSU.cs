/*
 * Drives an emission filter wheel on a CSU device through text commands that carry this changer's
 * CAN id. InitFromXML reads an optional SpeedMode, defaulting to 2, and sets the command used to
 * read the position back. InitFromHardware sends that speed mode once the base class has
 * initialised. Each set-position command is spaced from the one before by about 40 ms, using a
 * one-shot timer that sets a shared event.
 */
using log4net;
using System;
using System.Reflection;
using System.Xml;

using System.Threading;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlEmissionFilterChangerCSU : MTBCtrlChangerCSU
	{
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private          Timer       m_DelayTimer;
        private ManualResetEvent     m_DelayEvent;
        private byte                 m_SpeedMode = 2;
        
        public MTBCtrlEmissionFilterChangerCSU( MTBCtrlDevice device ) : base( device )
		{
            // The event starts signalled so that the first position command does not wait.
            m_DelayEvent = new ManualResetEvent( true );
            m_DelayTimer = new Timer( new TimerCallback(OnSleepTimer), null, Timeout.Infinite, Timeout.Infinite );
  		}

        private void OnSleepTimer( object stateInfo )
        {
            m_DelayEvent.Set();
        }

		public override void InitFromXML( XmlNode node, MTBCtrlIdent toCompare )
		{
			if( log.IsDebugEnabled ) log.Debug( "InitFromXML" );

			base.InitFromXML( node, toCompare );
			try
			{
                XmlNode item = node["SpeedMode"];
				// A SpeedMode value that is not a byte (for example "300") makes byte.Parse throw,
				// and the error is reported as a config file error naming this changer.
				if( item != null ) m_SpeedMode = byte.Parse( item.InnerXml );
			}
			catch( Exception ex )
			{
				throw new MTBException( MTBResource.Instance.GetResString( "errConfigFile" ), MTBExceptionCode.ErrConfigFile, ex, new object[] {"EmissionFilterChangerCSU \""+Name+"\""} );
			}			

            m_ReadPositionCmdString = String.Format( "FW_POS {0} ?", m_CanID );
		}

        public override bool InitFromHardware()
        {
			if( ! base.InitFromHardware() )
                return false;
            
            ( ( MTBCtrlDeviceCSU ) m_Device ).SendCSU(  String.Format( "FW_SPEED {0} {1}", m_CanID, m_SpeedMode ) );

            return true;
        }

        protected override string GetSetPositionCmdString( int position )
        {
            // WaitOne blocks for at most 40 ms, until the timer from the previous call fires. The
            // event is then reset and the timer re-armed, so the next call waits out the rest of
            // this 40 ms window. The wait result is ignored, so a missed signal only delays the
            // command and never blocks it.
            m_DelayEvent.WaitOne( 40, false );
            m_DelayEvent.Reset();
			m_DelayTimer.Change( 40, Timeout.Infinite );
            return String.Format( "FW_POS {0} {1}", m_CanID, position );
        }

        protected override void Dispose( bool disposing )
        {
            try
            {
                if( log.IsDebugEnabled ) log.Debug( "Dispose" );
                m_DelayTimer.Dispose();
            }
            catch
            {}
        	finally
        	{
                base.Dispose(disposing);
        	}
        }
	}
}
