/*
 * A halogen lamp type that adds nothing beyond the lamp base class.
 */
using ZENLELIO.MTB.Api;


namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlCan11HalogenLamp : MTBCtrlCan11Lamp
	{

    public MTBCtrlCan11HalogenLamp(MTBCtrlDevice device)
      :
      base(device)
    {
    }

	}
}
