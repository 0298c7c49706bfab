using System;
using ZENLELIO.MTB.Api;
using System.Threading;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>A FilterChanger</summary>
    public class MTBCtrlFilterChangerAuroxSD62 : MTBCtrlChangerAuroxSD62, IMTBFilterChanger
    {
        private int m_PositionCommandTickCount;

        /// <summary>ctor</summary>
        /// <param name="device">The parent device</param>
        public MTBCtrlFilterChangerAuroxSD62(MTBCtrlDevice device)
            : base(device)
        {
            m_PositionStatusByte = 6;
            m_PositionStatusBit = 0;
            m_PositionCommandTickCount = 0;
            m_UndefinedPosition = 4; //Using 4 because InitFromXml checks the defined position while the device is at 0.
        }

        /// <summary>convert position</summary>
        protected override int ConvertPosition(int position, bool toDevice)
        {
            //position 0 is undefined.
            //On mtbsoftware->device interface undefined is used for unknown. This cannot work.
            if (!toDevice && position == m_UndefinedPosition)
                position = 0;
            return base.ConvertPosition(position, toDevice);
        }

        /// <summary>BXFM has problems with monitoring if the filter changer is positioned too fast. So
        /// when a position is set MTBApi will wait here until 200 Milliseconds are gone 
        /// since lastcall</summary>
        /// <param name="position"></param>
        /// <param name="mode"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            // Keeps at least 200 ms between position commands. Example: last stamp at tick 1000,
            // now 1050, gives a 150 ms sleep.
            int delay = 200 - (Environment.TickCount - m_PositionCommandTickCount);
            if (delay > 0)
                Thread.Sleep(delay);
            // The stamp is taken before the move is sent, so the interval is measured between
            // command starts.
            m_PositionCommandTickCount = Environment.TickCount;

            return base.SetPositionCmd(position, mode, timeout);
        }
    }
}
