namespace ZENLELIO.MTB.MicControl
{
    using System;
    using log4net;

    /// <summary>
    /// this is the definition of the status request bytes 
    /// </summary>
    public class MTBStatusBytes
    {
        #region constants and fields

        /// <summary>
        /// number of states bytes
        /// </summary>
        private Int16 m_nBytes;

        /// <summary>
        /// array of bytes
        /// </summary>
        private byte[] m_Bytes;

        /// <summary>
        /// is device CAN1.1?
        /// </summary>
        private bool m_IsCan11;

        /// <summary>
        /// monitorable bytes: 12bytes * 8bits
        /// </summary>
        private Monitors[] m_Monitors;

        /// <summary>
        /// monitors
        /// </summary>
        private struct Monitors
        {
            /// <summary>
            /// One entry per status bit, indexed as byte*8+bit after mapping.
            /// </summary>
            public bool ToMonitor;
            public int NumOfClients;
            public MTBStatusMonitoringDelegate Monitor;
            public bool IsSet;
            public int SleepIfStatusByteChanged;

            public Monitors(bool toMonitor, MTBStatusMonitoringDelegate theMonitor)
            {
                ToMonitor = toMonitor;
                Monitor = theMonitor;
                NumOfClients = 0;
                IsSet = false;
                // -1 means no sleep after a change of the status byte.
                SleepIfStatusByteChanged = -1;
            }
        };
        #endregion

        #region methods

        /// <summary>
        /// ctor
        /// </summary>
        public MTBStatusBytes()
        {
            m_IsCan11 = true;
            // 12 status bytes give 96 monitor slots.
            m_nBytes = 12;
            m_Bytes = new byte[m_nBytes];
            m_Monitors = new Monitors[m_nBytes * 8];
        }

        public Int16 NumOfBytes
        {
            get { return m_nBytes; }
        }

        public bool IsCan11
        {
            get { return m_IsCan11; }
            set { m_IsCan11 = value; }
        }

        /// <summary>
        /// Only on CAN 1.1: the 16-bit words 5 to 8 are mapped onto byte slots, and bits 8 to 15
        /// move to the second byte. For example, byte 7 bit 10 becomes byte 3 bit 2.
        /// </summary>
        private void MapIx(ref Int16 byteNr, ref Int16 bitNr)
        {
            if (!m_IsCan11) { return; }

            bool isMixed = bitNr >= 8;
            switch (byteNr)
            {
                // Words 5 and 7 share slot 1 for their low bytes, and words 6 and 8 share slot 2
                // or 3 or 4, so different words overlap in the array.
                case 5: byteNr = (Int16)(1 + (isMixed ? 1 : 0)); break;
                case 6: byteNr = (Int16)(3 + (isMixed ? 1 : 0)); break;
                case 7: byteNr = (Int16)(1 + (isMixed ? 2 : 0)); break;
                case 8: byteNr = (Int16)(2 + (isMixed ? 2 : 0)); break;
                default: break;
            }
            bitNr = (Int16)(bitNr - (isMixed ? 8 : 0));
        }

        /// <summary>
        /// set bytes
        /// </summary>
        /// <param name="firstByteIx">the index in array of bytes of the first new bytes</param>
        /// <param name="newBytes">the new bytes</param>
        public void SetBytes(Int16 firstByteIx, byte[] newBytes)
        {
            // On CAN 1.1, a message longer than one byte carries a 16-bit word: newBytes[0] is the
            // low byte and newBytes[1] the high byte.
            if (m_IsCan11 && newBytes.Length > 1)
            {
                // CAN 1 - two bytes meant
                // get untransformed values
                Int16 sendByteIx = firstByteIx;
                Int16 shiftIx = 0;
                MapIx(ref firstByteIx, ref shiftIx);
                // Bit 8 selects the slot of the high byte for the same word.
                shiftIx = 8;
                MapIx(ref sendByteIx, ref shiftIx);
                // transform second byte 
                m_Bytes[sendByteIx] = newBytes[1];
                // transform first byte for targetIx but copy other 
                m_Bytes[firstByteIx] = newBytes[0];
            }
            else
            {
                // CAN 2.0 -j1939 - only one byte meant
                m_Bytes[firstByteIx] = newBytes[0];
                // The loop runs i from firstByteIx+1 up to firstByteIx+newBytes.Length-2, so the
                // copied count depends only on the length.
                if (newBytes.Length > 1)
                {
                    // copy rest (only real data)
                    for (int i = firstByteIx + 1; i < firstByteIx + newBytes.Length - 1; i++)
                    {
                        m_Bytes[i] = newBytes[i - firstByteIx];
                    }
                }
            }
        }

        /// <summary>
        /// check bit.
        /// </summary>
        /// <param name="byteNumber">byte number</param>
        /// <param name="bitNumber">bit number</param>
        /// <returns>true if it is set</returns>
        private bool BitIsSet(Int16 byteNumber, Int16 bitNumber)
        {
            // Callers that already mapped the index get mapped a second time here.
            MapIx(ref byteNumber, ref bitNumber);
            return (((m_Bytes[byteNumber] >> bitNumber) & 0x1) == 1);
        }

        /// <summary>
        /// enable monitoring status bit
        /// </summary>
        /// <param name="monitorInfo">monitor info struct</param>
        public void EnableMonitoring(MonitorInfo monitorInfo)
        {
            // MonitorInfo is a class, so mapping by ref changes the caller's ByteNumber and
            // BitNumber, and mapping the same object twice on CAN 1.1 can move it again.
            MapIx(ref monitorInfo.ByteNumber, ref monitorInfo.BitNumber);
            int ix = (monitorInfo.ByteNumber * 8 + monitorInfo.BitNumber);
            m_Monitors[ix].ToMonitor = true;
            m_Monitors[ix].Monitor = monitorInfo.StatusMonitor;
            m_Monitors[ix].SleepIfStatusByteChanged = monitorInfo.SleepIfStatusByteChanged;
        }

        /// <summary>
        /// disable monitoring status bit
        /// </summary>
        /// <param name="monitorInfo">monitor info struct</param>
        public void DisableMonitoring(MonitorInfo monitorInfo)
        {
            MapIx(ref monitorInfo.ByteNumber, ref monitorInfo.BitNumber);
            int ix = (monitorInfo.ByteNumber * 8 + monitorInfo.BitNumber);
            m_Monitors[ix].ToMonitor = false;
            m_Monitors[ix].Monitor = null;
            m_Monitors[ix].SleepIfStatusByteChanged = -1;
        }

        /// <summary>
        /// increase num of clients
        /// </summary>
        /// <param name="monitorInfo">monitor info struct</param>
        /// <returns>num of clients after increasing</returns>
        public int IncreaseNumOfClients(MonitorInfo monitorInfo)
        {
            MapIx(ref monitorInfo.ByteNumber, ref monitorInfo.BitNumber);
            int ix = (monitorInfo.ByteNumber * 8 + monitorInfo.BitNumber);
            // The client count is only returned; enabling and disabling is up to the caller.
            return ++m_Monitors[ix].NumOfClients;
        }

        /// <summary>
        /// decrease num of clients
        /// </summary>
        /// <param name="monitorInfo">monitor info struct</param>
        /// <returns>num of clients after decreasing</returns>
        public int DecreaseNumOfClients(MonitorInfo monitorInfo)
        {
            MapIx(ref monitorInfo.ByteNumber, ref monitorInfo.BitNumber);
            int ix = (monitorInfo.ByteNumber * 8 + monitorInfo.BitNumber);
            return --m_Monitors[ix].NumOfClients;
        }

        /// <summary>
        /// is byte number to request
        /// </summary>
        /// <param name="byteNumber">byte number</param>
        /// <returns>true if it is to request</returns>
        public bool ByteIsRequested(Int16 byteNumber)
        {
            Int16 byteNr = byteNumber;
            Int16 bitNr = 0;
            // On CAN 1.1, words 5 to 8 span two byte slots, so both the low half and the high half
            // are checked.
            if (m_IsCan11 && byteNumber >= 5 && byteNumber <= 8)
            {
                for (int i = 0; i < 2; i++) // index for 16 bits from two 8bits
                {
                    MapIx(ref byteNr, ref bitNr);
                    for (int j = byteNr * 8; j < byteNr * 8 + 8; j++)
                    {
                        if (m_Monitors[j].ToMonitor)
                        {
                            return true;
                        }
                    }
                    byteNr = byteNumber;
                    // The second pass maps bit 8, which reaches the slot of the high byte.
                    bitNr += 8;
                }
            }
            else
            {
                MapIx(ref byteNr, ref bitNr);
                for (int i = byteNr * 8; i < byteNr * 8 + 8; i++)
                {
                    if (m_Monitors[i].ToMonitor)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// is bit to monitor
        /// </summary>
        /// <param name="byteNumber">byte number</param>
        /// <param name="bitNumber">bit number</param>
        /// <param name="isSet">OUT: is bit set</param>
        /// <param name="wasSet">OUT: was bit set</param>
        /// <param name="monitor">OUT: delegate for the monitoring</param>
        /// <param name="sleepIfStatusByteChanged">OUT: if != -1: time in ms to sleep after status byte has changed</param>
        /// <returns>true if it is to monitor</returns>
        public bool IsToMonitor(Int16 byteNumber, Int16 bitNumber, out bool isSet, out bool wasSet, out MTBStatusMonitoringDelegate monitor, out int sleepIfStatusByteChanged)
        {
            // After mapping, byteNumber and bitNumber are passed to BitIsSet, which maps them
            // again.
            MapIx(ref byteNumber, ref bitNumber);
            if (m_Monitors[byteNumber * 8 + bitNumber].ToMonitor)
            {
                monitor = m_Monitors[byteNumber * 8 + bitNumber].Monitor;
                isSet = BitIsSet(byteNumber, bitNumber);
                wasSet = m_Monitors[byteNumber * 8 + bitNumber].IsSet;
                // The current value is stored so that the next call reports it as wasSet, which
                // lets the caller detect edges.
                m_Monitors[byteNumber * 8 + bitNumber].IsSet = isSet;
                sleepIfStatusByteChanged = m_Monitors[byteNumber * 8 + bitNumber].SleepIfStatusByteChanged;
                return true;
            }
            monitor = null;
            isSet = false;
            wasSet = false;
            sleepIfStatusByteChanged = -1;
            return false;
        }

        #endregion
    }
}
