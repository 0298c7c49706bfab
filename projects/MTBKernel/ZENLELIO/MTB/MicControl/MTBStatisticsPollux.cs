/*
 * Tracks the microscope's life-period warning level in two ways: it answers incoming CAN messages,
 * and it can query the level directly. AnalyseMessage keeps only 29-bit CAN messages from the
 * owning device's node address with command number 160, class 7 and subnumber 104, then caches the
 * first payload byte as the level. ReadLifePeriodWarningLevel sends a read with command number 160
 * and subnumber 104.
 */
using System;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Statistics class for the Pollux microscope.
    /// </summary>
    public class MTBStatisticsPollux : MTBStatistics
    {

        #region Construction

        /// <summary>
        /// Creates an instance of this class
        /// </summary>
        /// <param name="microscopeManager">the microscope manager that this object belongs to</param>
        public MTBStatisticsPollux(MTBCtrlMicroscopeManager microscopeManager )
            : base( microscopeManager )
        {
            m_HasLifePeriodWarningLevel = true;
        }

        #endregion


        #region Event handling (CAN messages)


        
        /// <summary>
        /// Handle incoming CAN messages.
        /// </summary>
        public void AnalyseMessage( CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass,
                                    short cmdNr, short cmdSubNr, short PID, object message )
        {
            byte[] msg = null;
            // A DBNull payload and an empty byte array are both dropped, so msg[0] below always
            // exists.
            if( message != DBNull.Value )
            {
                // Any non-null payload other than a byte array throws InvalidCastException here.
                msg = ( byte[] )message;
            }
            if( msg == null || 0 == msg.Length )
                return;

            // The cast throws if the manager's Device is not an MTBCtrlCanPortDevice.
            if( ( msgType != CZCom_MessageType.CZCom_MessageType_CAN29 ) ||
            	( sourceAddr != ( ( MTBCtrlCanPortDevice )( m_OwnerMicroscopeManager.Device ) ).CanNodeAddress ) ||
            	( cmdNr != 160 ) )
                return;


            if( ( cmdClass == 7 ) && ( cmdSubNr == 104 ) )
            {
                MTBLifePeriodWarningLevel level = ( MTBLifePeriodWarningLevel )msg[ 0 ];
                // The change callback runs before the field is updated, so during it
                // m_LifePeriodWarningLevel still holds the previous level.
                OnLifePeriodWarningLevelChanged( level );
                m_LifePeriodWarningLevel = level;
            }
        }
        

        #endregion Event handling (CAN messages)



        #region Abstract methods implementation

        /// <summary>
        /// Reads the value of the warning level LifePeriodWarningLevel
        /// </summary>
        /// <returns>the current warning level</returns>
        protected override MTBLifePeriodWarningLevel ReadLifePeriodWarningLevel()
        {
            object returnedMessage;
            if( !m_OwnerMicroscopeManager.SendReadMessage( 24,
                                                           160,
                                                           104,
                                                           null,
                                                           out returnedMessage,
                                                           0 ) )
                return MTBLifePeriodWarningLevel.MTBLifePeriodWarningLevel_None;
            // Only the first reply byte is used.
            return ( MTBLifePeriodWarningLevel ) ( (byte[])returnedMessage )[ 0 ];
        }

        #endregion Abstract methods implementation

    }
}
