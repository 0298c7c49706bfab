/*
 * Presents a port as a boolean. It mirrors the analog port but converts with Convert.ToBoolean.
 * Failures are logged and reported as false, so a false read can mean either off or an error.
 */
using System;
using System.Reflection;

using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBRTDigitalPort : MTBRTPort, IMTBRTDigitalPort
	{
		internal MTBRTDigitalPort(IMTBRTPortDevice device, string portKey, bool isReadOnly, bool isGeneric)
			: base(device, portKey, isReadOnly, isGeneric)
		{
		}

		public bool SetValue(bool newValue)
		{
			try
			{
				return SetRawValue(newValue);
			}
			catch (Exception ex)
			{
				log.Error("" + this + "::SetValue(): throws exception: '" + ex.Message + "'!", ex);
                return (false);
			}
		}

		public bool GetValue()
		{
			try
			{
				object result = GetRawValue();
				try
				{
					// Null, as returned when there is no device, yields false. A boxed int 1 gives
					// true, but the string "1" throws FormatException and ends at the logged false
					// below.
					return (Convert.ToBoolean(result));
				}
				catch (Exception ex)
				{
					log.Error("" + this + "::GetValue(): converting '" + result + "' throws exception: '" + ex.Message + "'!", ex);
				}
			}
			catch (Exception ex)
			{
				log.Error("" + this + "::GetValue(): throws exception: '" + ex.Message + "'!", ex);
			}
            return (false);
		}

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
