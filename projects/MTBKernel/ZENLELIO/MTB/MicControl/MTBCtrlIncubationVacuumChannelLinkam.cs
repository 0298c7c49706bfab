/*
 * Controls the vacuum channel of a Linkam incubation device. Switching on or off marks the
 * component busy and resets the settled event before calling StartVacuum. Completion comes later
 * from DoStatusByteMonitoring: when status bit 6 changes, it clears busy and sets the event, while
 * a failed command clears busy at once. ReadOnOff reads the same bit from the device Status word
 * through mask 64. The vacuum value and its limit are integers scaled by 1000 from the device
 * floats.
 */
using System;
using System.Runtime.CompilerServices;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlIncubationVacuumChannelLinkam : MTBCtrlIncubationChannelLinkam, IMTBIncubationVacuumChannel
    {
        public MTBCtrlIncubationVacuumChannelLinkam( MTBCtrlDevice device )
            : base( device )
        {
            m_PositionStatusByte = 0;
            m_PositionStatusBit = 5;
        }

        public override bool StopMonitoring( string clientID )
        {
            if ( ! base.StopMonitoring( clientID ) )
                return false;

            // Stops the internal position monitoring and clears its id, so a repeated call skips
            // this step.
            if ( !string.IsNullOrEmpty( m_PositionChangedMonitoringID ) )
            {
                m_Device.StopMonitoringInternal( m_PositionChangedMonitoringID );
                m_PositionChangedMonitoringID = string.Empty;
            }

            return true;
        }

        protected override bool SetOnOffCmd( MTBOnOff onOff, MTBCmdSetModes mode, int timeout )
        {
            // The event is reset and busy is set before the command. Without this order, a status
            // change arriving quickly would be lost for this request.
            m_SettledEvent.Reset();
            m_Device.UpdateComponentIsBusy( m_ID, BusyState.Busy );

            bool ok = ((MTBCtrlDeviceLinkam)m_Device).LinkamComms.StartVacuum( onOff == MTBOnOff.On );
            if ( MTBMonitor.Instance.IsEnabled )
                MTBMonitor.Instance.SendMessage( string.Format( "(T95) Vacuum: --> StartVacuum({0})={1}", ( onOff == MTBOnOff.On ), ok ) );
            if ( !ok )
            {
                m_Device.UpdateComponentIsBusy( m_ID, BusyState.NotBusy );
                return false;
            }

            // Returns the DoSynchronous result. On success, busy is cleared by
            // DoStatusByteMonitoring, not here.
            ok = DoSynchronous( mode, timeout );

            return ok;
        }

        protected override MTBOnOff ReadOnOff()
        {
            if ( ( ( (MTBCtrlDeviceLinkam)m_Device ).Status & 64ul ) == 0ul )
                return MTBOnOff.Off;

            return MTBOnOff.On;
        }

        /// <summary>
        /// Writes the vacuum limit value after a range check, so 850000 becomes 850.0f. The target
        /// is then read back from the device and published even if the write failed. Unlike
        /// SetOnOffCmd, no DoSynchronous call is made, whatever the mode.
        /// </summary>
        public override bool SetPositionCmd( int position, MTBCmdSetModes mode, int timeout )
        {
            if ( position < m_MinPositionADValue ||
                      position > m_MaxPositionADValue )
                return false;

            float newPosition = (float)( position / 1000.0d );

            bool ok = ((MTBCtrlDeviceLinkam)m_Device).LinkamComms.SetValue( 13u, newPosition );
            if ( MTBMonitor.Instance.IsEnabled )
                MTBMonitor.Instance.SendMessage( string.Format( "(T95) Vacuum: --> SetValue(u32VacuumLimitRW, {0})={1}", newPosition, ok ) );

            int actPosition = ReadTargetPosition();
            UpdateTargetPosition( actPosition );

            return ok;
        }

        public override int ReadPosition()
        {
            float position = ( (MTBCtrlDeviceLinkam)m_Device ).LinkamComms.GetValue( 12u );
            if ( MTBMonitor.Instance.IsEnabled )
                MTBMonitor.Instance.SendMessage( string.Format( "(T95) Vacuum: <-- GetValue(u32VacuumR)={0}", position ) );
            // Scales the vacuum reading by 1000 with rounding, so 12.3456 gives 12346.
            return (int)Math.Round( position * 1000d );
        }

        public override int ReadTargetPosition()
        {
            float position = ( (MTBCtrlDeviceLinkam)m_Device ).LinkamComms.GetValue( 13u );
            if ( MTBMonitor.Instance.IsEnabled )
                MTBMonitor.Instance.SendMessage( string.Format( "(T95) Vacuum: <-- GetValue(u32VacuumLimitRW)={0}", position ) );
            // The limit read back uses the same scale, so the value from ReadTargetPosition
            // matches what SetPositionCmd accepts.
            return (int)Math.Round( position * 1000d );
        }

        /// <summary>
        /// Synchronized on the instance, so status callbacks are handled one at a time.
        /// </summary>
        [MethodImpl( MethodImplOptions.Synchronized )]
        public override void DoStatusByteMonitoring( int byteNr, int bitNr, bool isSet, bool wasSet )
        {
            try
            {
                // Only bit 6 is handled, whatever byteNr is.
                if ( bitNr == 6 )
                {
                    // A falling edge gives Off and a rising edge gives On. An unchanged bit
                    // republishes the current m_OnOff and leaves the busy state and the settled
                    // event alone.
                    MTBOnOff newOnOff = m_OnOff;

                    if ( ( !isSet ) && wasSet )
                        newOnOff = MTBOnOff.Off;

                    if ( isSet && ( !wasSet ) )
                        newOnOff = MTBOnOff.On;

                    UpdateOnOff( newOnOff );

                    if ( ( ( !isSet ) && wasSet ) ||
                              ( isSet && ( !wasSet ) ) )
                    {
                        m_Device.UpdateComponentIsBusy( m_ID, BusyState.NotBusy );
                        m_SettledEvent.Set();
                    }
                }
            }
            catch ( Exception )
            {
            }
        }
    }
}
