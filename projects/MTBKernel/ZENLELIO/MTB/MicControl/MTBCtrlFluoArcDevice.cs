/*
 * A device type whose constructor only sets its own application name define.
 */
using ZENLELIO.MTB.MicControl;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlFluoArcDevice : MTBCtrlCan11Device
	{
    public MTBCtrlFluoArcDevice(MTBCtrlRoot root)
      : base(root)
    {
      m_ApplicationNameDefine = "FA";
    }

  }
}
