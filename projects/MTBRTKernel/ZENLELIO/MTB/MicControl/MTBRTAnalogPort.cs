using System;
using System.Reflection;

using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBRTAnalogPort : MTBRTPort, IMTBRTAnalogPort
	{
		internal MTBRTAnalogPort(IMTBRTPortDevice device, string portKey, bool isReadOnly, bool isGeneric)
			: base(device, portKey, isReadOnly, isGeneric)
		{
		}

		public bool SetValue(double newValue)
		{
			try
			{
				// SetRawValue returns false for a read-only port, which it logs, and for a port
				// without a device, which it does not log.
				return (SetRawValue(newValue));
			}
			catch (Exception ex)
			{
				log.Error("" + this + "::SetValue(): throws exception: '" + ex.Message + "'!", ex);
                return (false);
			}
		}

		public double GetValue()
		{
			try
			{
				object result = GetRawValue();
				try
				{
					// A null raw value, as returned when there is no device, converts to 0.0
					// without an exception. A non-numeric string such as "abc" throws, is logged
					// here and ends at the 0.0 below.
					return (Convert.ToDouble(result));
				}
				catch (Exception ex)
				{
					log.Error("MTBRTAnalogPort::GetValue(): converting '" + result + "' throws exception: '" + ex.Message + "'!", ex);
				}
			}
			catch (Exception ex)
			{
				log.Error("MTBRTAnalogPort::GetValue(): throws exception: '" + ex.Message + "'!", ex);
			}
            return (0.0);
		}

		public bool GetValueRange(out double minValue, out double maxValue)
		{
			bool result = false;
			// Both outputs start at 0.0 so that each early false return leaves them defined. If
			// only the max conversion fails, minValue keeps its already converted value.
			minValue = maxValue = 0.0;
			object tempMinValue, tempMaxValue;
			try
			{
				result = GetRawValueRange(out tempMinValue, out tempMaxValue);
			}
			catch (Exception ex)
			{
				log.Error("MTBRTAnalogPort::GetValueRange(): GetRawValueRange() throws exception: '" + ex.Message + "'!", ex);
				return (false);
			}
			// A false from the device means no range is known, and nothing is logged.
			if (!result)
			{
				return (false);
			}
			try
			{
				minValue = Convert.ToDouble(tempMinValue);
				maxValue = Convert.ToDouble(tempMaxValue);
			}
			catch (Exception ex)
			{
				log.Error("MTBRTAnalogPort::GetValueRange(): converting '" + tempMinValue + "' or '" + tempMaxValue + "' to double throws exception: '" + ex.Message + "'!", ex);
				return (false);
			}
			return (true);
		}

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
