/*
 * Defines a shutter that differs from its base only in where its position status is read.
 */
using ZENLELIO.MTB.Api;


namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlCan11ExtShutter : MTBCtrlCan11Shutter
  {

    public MTBCtrlCan11ExtShutter(MTBCtrlDevice device)
      :
      base(device)
    {
      m_PositionStatusByte = 6;
      m_PositionStatusBit = 12;
    }
  }
}
