using System;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Setting of one laser module shutter.
	/// </summary>
	public class MTBRTLaserShutterSetting : ICloneable
	{
		public bool IsOpen;

		public MTBRTLaserShutterSetting(bool isOpen)
		{
			IsOpen = isOpen;
		}

		public virtual object Clone()
		{
			return new MTBRTLaserShutterSetting(IsOpen);
		}
	}
}
