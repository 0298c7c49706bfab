/*
 * Reads the interface-board temperature as a continual sensor value, and raises an MTB error when
 * the real-time wrapper manager reports a temperature emergency. InitFromXML reads optional
 * logging and health-monitoring settings over the constructor defaults. Init rejects any device
 * that is not an MTBRTCtrlRTWrapperDevice. InitFromHardware takes the board number from that
 * device and subscribes to the emergency event, which Dispose removes again.
 */
using System;
using System.Xml;
using MTBRTApi = ZENLELIO.MTB.Api;
using log4net;
using System.Reflection;
using System.Globalization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBRTCtrlInterfaceBoardTemperature : MTBCtrlContinual
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Board whose temperature ReadPosition queries; it stays 0 until InitFromHardware reads it
		/// from the device's LvdsConfig.
		/// </summary>
		private uint interfaceBoardNumber;

		#region --------------------------------- ctor

		public MTBRTCtrlInterfaceBoardTemperature(MTBCtrlDevice device)
			: base(device)
		{
			// These defaults apply when the XML omits the attributes: logging on with period 1,
			// and monitoring on.
			this.IsSensorLoggingEnabled = true;
			this.SensorLoggingPeriod = 1;
            this.IsHealthStatusMonitoringEnabled = true;
		}

		#endregion

		#region --------------------------------- Initialisation

		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
			{
				return;
			}
			if (log.IsDebugEnabled)
			{
				log.Debug("InitFromXML");
			}

			base.InitFromXML(node, toCompare);

			// All three attributes are optional. Boolean.Parse accepts "true" or "false" in any
			// letter case. Double.Parse uses the invariant culture, so "0.5" reads the same on
			// every system. Any other text throws and is rethrown as a config-file exception.
			try
			{
				// caution: the order of tags is fix!
				XmlNode tmp = node["ParameterLogging"];

				// get optional 'Enabled' attribute of the 'ParameterLogging' tag
				if (tmp != null)
				{
					if (tmp.Attributes["Enabled"] != null)
					{
						this.IsSensorLoggingEnabled = Boolean.Parse(tmp.Attributes["Enabled"].InnerXml);
					}

					// get optional 'Period' attribute of the 'ParameterLogging' tag
					if (tmp.Attributes["Period"] != null)
					{
						this.SensorLoggingPeriod = Double.Parse(tmp.Attributes["Period"].InnerXml, CultureInfo.InvariantCulture);
					}
				}

				// get optional health status monitoring node
				tmp = node["HealthStatusMonitoring"];

				if (tmp != null)
				{
					if (tmp.Attributes["Enabled"] != null)
					{
						this.IsHealthStatusMonitoringEnabled = Boolean.Parse(tmp.Attributes["Enabled"].InnerXml);
					}
				}
			}
			catch (Exception ex)
			{
				throw new MTBRTApi.MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					MTBRTApi.MTBExceptionCode.ErrConfigFile, ex, new object[] { "MTBRTCtrlInterfaceBoardTemperature \"" + this.Name + "\"" });
			}

			// Only the three settings are compared, the period by exact double equality; toCompare
			// must be of this type or the cast throws.
			if (toCompare != null)
			{
				if (this.ConfigurationHasChanged == false)
				{
					MTBRTCtrlInterfaceBoardTemperature interfaceBoardTemperatureToCompare = (MTBRTCtrlInterfaceBoardTemperature)toCompare;

					if ((this.IsHealthStatusMonitoringEnabled != interfaceBoardTemperatureToCompare.IsHealthStatusMonitoringEnabled) ||
						(this.IsSensorLoggingEnabled != interfaceBoardTemperatureToCompare.IsSensorLoggingEnabled) ||
						(this.SensorLoggingPeriod != interfaceBoardTemperatureToCompare.SensorLoggingPeriod))
					{
						this.ConfigurationHasChanged = true;
					}
				}
			}
		}

		public override void Init()
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("Init");
			}

			base.Init();

			// InitFromHardware casts Device to MTBRTCtrlRTWrapperDevice, so a wrong type is
			// rejected here first.
			if (!(this.Device is MTBRTCtrlRTWrapperDevice))
			{
				throw new MTBRTApi.MTBException("Device for MTBRTCtrlInterfaceBoardTemperature must be of type MTBRTCtrlRTWrapperDevice!!");
			}
		}


		public override bool InitFromHardware()
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("InitFromHardware");
			}

			if (!base.InitFromHardware())
				return false;

			// Without the wrapper or the hardware information, no board number is read and no
			// emergency subscription is made.
			if ((MTBRTCtrlRTWrapperManager.Instance.RTWrapper == null) ||
				(MTBRTRTSConnection.Instance.HardwareInformation == null))
				return false;

            this.interfaceBoardNumber = (this.Device as MTBRTCtrlRTWrapperDevice).LvdsConfig.ConfiguredInterfaceBoardNumber;

			MTBRTCtrlRTWrapperManager.Instance.OnMicoIfHsTemperatureEmergency += this.RTWrapperManager_OnMicoIfHsTemperatureEmergency;

			return true;
		}

		#endregion

		#region --------------------------------- Methods

		public override int ReadPosition()
		{
			if (MTBRTRTSConnection.Instance.HardwareInformation != null)
			{
				short interfaceBoardTemperature = 0;

				// The reading comes back as a short and is widened to int; -1 is returned when
				// there is no hardware information.
				MTBRTRTSConnection.Instance.HardwareInformation.GetInterfaceTemperature(this.interfaceBoardNumber, out interfaceBoardTemperature);

				return interfaceBoardTemperature;
			}

			return -1;
		}

        public bool IsHealthStatusMonitoringEnabled
        {
            get;
            private set;
        }

        public bool IsSensorLoggingEnabled
        {
            get;
            private set;
        }

        public double SensorLoggingPeriod
        {
            get;
            private set;
        }

		#endregion

		#region --------------------------------- Dispose

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (log.IsDebugEnabled)
				{
					log.Debug("Dispose");
				}

				// Unsubscribes only while the wrapper exists; any exception is swallowed so that
				// the base Dispose still runs.
				if (MTBRTCtrlRTWrapperManager.Instance.RTWrapper != null)
				{
					MTBRTCtrlRTWrapperManager.Instance.OnMicoIfHsTemperatureEmergency -= this.RTWrapperManager_OnMicoIfHsTemperatureEmergency;
				}
			}
			catch
			{
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		#endregion

		/// <summary>
		/// Refreshes the stored position before reporting, so the error comes with the current
		/// reading; the resource text is formatted with the device name as its first argument.
		/// </summary>
		private void RTWrapperManager_OnMicoIfHsTemperatureEmergency(object sender, EventArgs e)
		{
			this.UpdatePosition(this.ReadPosition());

			string msg = MTBResource.Instance.GetResString("errMicoIFHSTemperatureEmergency");
			MTBRTApi.MTBExceptionCode exceptionCode = MTBRTApi.MTBExceptionCode.ErrRtTemperatureCriticallyHot;

			string text = string.Format(msg, this.Device.Name);
			OnMTBError(exceptionCode, text);
		}
	}
}
