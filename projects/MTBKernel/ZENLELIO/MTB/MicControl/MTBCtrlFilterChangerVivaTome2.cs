/*
 * Sets up a filter changer whose position is read from status byte 6, bit 0, where the device
 * value 0x10 stands for an undefined position.
 */
namespace ZENLELIO.MTB.MicControl
{
    using ZENLELIO.MTB.Api;

    public class MTBCtrlFilterChangerVivaTome2 : MTBCtrlChangerVivaTome2, IMTBFilterChanger, IMTBChanger, IMTBComponent, IMTBBase, IMTBIdent
    {
        public MTBCtrlFilterChangerVivaTome2(MTBCtrlDevice device) : base(device)
        {
            base.m_PositionStatusByte = 6;
            base.m_PositionStatusBit = 0;
            base.m_UndefinedPosition = 0x10;
        }

        protected override int ConvertPosition(int position, bool toDevice)
        {
            // Only when reading from the device is the undefined code 16 turned into 0, before the
            // base conversion runs, so callers get position 0.
            if (!toDevice && (position == base.m_UndefinedPosition))
            {
                position = 0;
            }
            return base.ConvertPosition(position, toDevice);
        }
    }
}
