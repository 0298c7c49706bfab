/*
 * Sets up a changer whose position is read from status byte 8, bit 0, with no other changes.
 */
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlLEDOnOffChangerVivaTome2 : MTBCtrlChangerVivaTome2
    {
        public MTBCtrlLEDOnOffChangerVivaTome2(MTBCtrlDevice device) : base(device)
        {
            base.m_PositionStatusByte = 8;
            base.m_PositionStatusBit = 0;
        }
    }
}
