/*
 * Extends the REO observation zoom with numerical aperture and vignetting-free limit tracking.
 * Both values are read from the CAN node in InitFromHardware. After that they are refreshed from
 * zoom notifications in AnalyseMessage. A new NA value is turned into zoom coefficients, and the
 * total magnification is rescaled by the current position before it is passed on through the base
 * class.
 */
using System;
using ZENLELIO.MTB.Api;
using BelbeNia;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlObservationZoomWEGA : MTBCtrlObservationZoomREO
    {
        /// <summary>
        /// Last raw NA value seen; it starts at 0, so a first reading of 0 causes no update.
        /// </summary>
        private short m_NA;

        public MTBCtrlObservationZoomWEGA(MTBCtrlDevice device) : base(device)
        {
            m_HasVignettingFreeLimit = true;
            m_BaseREOComponent.MonitoringByte = (byte)CanServoMsgIDPos.NAPDR;
        }

        protected short ReadNA()
        {
            object answer;
            // Returns -1 when the read fails; UpdateNA then treats -1 like any other new value.
            if (!((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)MTBCtrlMsgClass.ZOOM, (short)MTBCtrlCmdNr.ZOOM, (short)MTBCtrlCmdSubnr.NA, (short)CanServoMsgIDPos.NA, null, out answer, ((MTBCtrlCanPortDevice)m_Device).CanProcID, 0))
                return -1;
            return MTBTool.ConvertCan29Short((byte[])answer);
        }

        /// <summary>
        /// Does nothing when the value is unchanged. Otherwise the raw value is read in
        /// thousandths, so 250 gives a second coefficient of 0.25. The total magnification is then
        /// divided by position/1000: at position 2000 it is halved, and at position 0 or below the
        /// divisor is 1.
        /// </summary>
        protected void UpdateNA(short na)
        {
            if (na == m_NA)
                return;

            // Holding the synchronizer keeps the coefficient swap and the magnification rescale
            // together for other readers of the magnification parameters.
            lock (this.MagnificationParametersSynchronizer)
            {
                MagnificationParameters currentMagParam = m_MagnificationParameters;

                m_ZoomCoefficients = new Double[2];
                m_ZoomCoefficients[0] = Double.MinValue;  // The Zommcoefficients in this case is the NA value and the SD!!!!! 
                m_ZoomCoefficients[1] =  (double)na / 1000.0;
                currentMagParam.ZoomCoefficients = m_ZoomCoefficients;

                currentMagParam.TotalMagnification /= ((m_Position > 0 ? m_Position : 1000) / 1000.0);

                base.UpdateTotalMagnification(currentMagParam);
            }
            // Stored only after the magnification update, so an exception inside leaves the old
            // value and a later call retries.
            m_NA = na;
        }

        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            // read event message content
            byte[] data = null;
            if (!object.ReferenceEquals(message, System.DBNull.Value))
                data = (byte[])message;

            // no message content, nothings to do
            if (data == null || data.Length == 0)
                return;

            // Passes only when cmdNr equals both the REO component's command number and ZOOM, so
            // the base class sees only those messages.
            if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress || cmdNr != m_BaseREOComponent.CmdNr || cmdNr != (short)MTBCtrlCmdNr.ZOOM)
                return;

            base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);

            if (cmdClass == (short)MTBCtrlMsgClass.ZOOM)
            {
                switch (cmdSubNr)
                {
                    // NA changed
                    case (short)MTBCtrlCmdSubnr.NA:
                        UpdateNA(MTBTool.ConvertCan29Short(data));
                        break;
                    case (short)MTBCtrlCmdSubnr.LIMIT:
                        UpdateVignettingFreeLimit((int)MTBTool.ConvertCan29Short(data));
                        break;
                }
            }
        }

        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware()) return false;
            // NA is read before the vignetting limit; both reads rely on the port only and not on
            // monitoring.
            UpdateNA(ReadNA());
            UpdateVignettingFreeLimit(this.ReadVignettingFreeModeLimit());
            return true;
        }
        protected override int ReadVignettingFreeModeLimit()
        {
            object answer;
            if (!((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)MTBCtrlMsgClass.ZOOM, (short)MTBCtrlCmdNr.ZOOM, (short)MTBCtrlCmdSubnr.LIMIT, (short)CanServoMsgIDPos.LIMIT, null, out answer, ((MTBCtrlCanPortDevice)m_Device).CanProcID, 0))
                return 0;
            // Returns 0 when the read fails.
            return MTBTool.ConvertCan29Short((byte[])answer);
        }

    }
}
