/*
 * Holds one laser's on/off value and an optional shutter setting. The copy constructor, which
 * Clone uses, clones the shutter as well, so a copy shares no shutter object with its source.
 */
using System;
using MTBRTApi=ZENLELIO.MTB.Api;
using MTBRTSim=ZENLELIO.MTB.Simulation;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBRTLaserSetting : ICloneable
	{
		public readonly string ID;

		public bool HasOnOff;
		public MTBRTApi.MTBOnOff OnOff;

		public MTBRTLaserShutterSetting Shutter;

		public MTBRTLaserSetting(string ID)
		{
			this.ID = ID;
			this.HasOnOff = false;
            this.OnOff = MTBRTApi.MTBOnOff.On;
			Shutter = null;
		}

		public MTBRTLaserSetting(MTBRTLaserSetting other)
		{
			this.ID = other.ID;
			this.HasOnOff = other.HasOnOff;
			this.OnOff = other.OnOff;

			if (other.HasShutter)
				Shutter = (MTBRTLaserShutterSetting)other.Shutter.Clone();
			else
				Shutter = null;
		}

		public virtual object Clone()
		{
			return new MTBRTLaserSetting(this);
		}

		public bool HasShutter 
		{
			get { return Shutter != null; }
		}

		/// <summary>
		/// A laser without a shutter counts as open.
		/// </summary>
		public bool ShutterIsOpen
		{
			get
			{
				if (Shutter == null)
					return true;
				else
					return Shutter.IsOpen;
			}
		}
	}
}
