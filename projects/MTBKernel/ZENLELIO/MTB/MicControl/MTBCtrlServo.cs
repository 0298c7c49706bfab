/*
 * A servo controller that adds nothing to the move controller it derives from.
 */
using log4net; 
using ThreadMessaging;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlServo : MTBCtrlMove, IMTBServo
	{
		public MTBCtrlServo(MTBCtrlDevice device) : base(device)
		{
		}
	}
}
