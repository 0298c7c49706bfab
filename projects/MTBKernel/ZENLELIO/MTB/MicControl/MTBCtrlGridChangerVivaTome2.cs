/*
 * Sets up a grid changer whose position is read from status byte 5, bit 0, and whose positions are
 * numbered one higher than on the device.
 */
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlGridChangerVivaTome2 : MTBCtrlChangerVivaTome2
    {
        public MTBCtrlGridChangerVivaTome2(MTBCtrlDevice device) : base(device)
        {
            base.m_PositionStatusByte = 5;
            base.m_PositionStatusBit = 0;
            base.m_UndefinedPosition = 0x10;
        }

        protected override int ConvertPosition(int position, bool toDevice)
        {
            // A caller's position 1 is sent as device position 0.
            if (toDevice)
            {
                position--;
            }
            else if (position == base.m_UndefinedPosition)
            {
                position = 0;
            }
            else if ((position >= 0) && (position < base.m_MaxPosition))
            {
                position++;
            }
            return base.ConvertPosition(position, toDevice);
        }
    }
}
