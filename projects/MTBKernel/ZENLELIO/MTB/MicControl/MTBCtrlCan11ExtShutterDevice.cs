/*
 * A device type whose only addition to its base is setting its application name define on
 * construction.
 */
using ZENLELIO.MTB.MicControl;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlCan11ExtShutterDevice : MTBCtrlCan11Device
	{
    public MTBCtrlCan11ExtShutterDevice(MTBCtrlRoot root)
      : base(root)
    {
      m_ApplicationNameDefine = "ES";
    }
  }
}
