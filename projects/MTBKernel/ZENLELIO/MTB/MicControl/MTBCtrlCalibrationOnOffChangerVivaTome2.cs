/*
 * Sets up a changer whose position is read from status byte 7, bit 0, with all other behaviour
 * taken from the base changer.
 */
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlCalibrationOnOffChangerVivaTome2 : MTBCtrlChangerVivaTome2
    {
        public MTBCtrlCalibrationOnOffChangerVivaTome2(MTBCtrlDevice device) : base(device)
        {
            base.m_PositionStatusByte = 7;
            base.m_PositionStatusBit = 0;
        }
    }
}
