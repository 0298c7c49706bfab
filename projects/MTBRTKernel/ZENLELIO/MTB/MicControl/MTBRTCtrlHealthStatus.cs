/*
 * Collects health-status sensors. Child sensor components declared in XML are created by
 * reflection, owned here, and driven through Init, InitFromHardware, FinishInitialization and
 * Dispose. In InitFromHardware each instance hands its own sensors either to itself or to a main
 * health-status component found by ID. That main component's public list thus gathers sensors from
 * several instances without duplicates. GetHealthStatusXML turns the public list into a Sensors
 * XML snapshot, and PerformHealthStatusLogging sends such XML to the logging subscribers.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBRTCtrlHealthStatus : MTBCtrlComponent, IMTBRTDeviceHealthStatus
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// ID of the main health-status component that publishes this one's sensors; empty means
        /// this instance publishes them itself.
        /// </summary>
        private string m_HealthStatusDevicesID;

		/// <summary>
		/// Sensors created from this component's own XML; they are owned here, so each lifecycle
		/// call is passed on to them.
		/// </summary>
		private List<IMTBContinual> m_InternalDeviceStatusListContinual;

        /// <summary>
        /// Sensors gathered from this and other instances; they are not owned, so Dispose only
        /// drops the reference.
        /// </summary>
        private List<IMTBContinual> m_PublicDeviceStatusListContinual;

		public event MTBRTHealthStatusLoggingEventHandler MTBRTHealthStatusLoggingEvent;

		public IMTBContinual[] OwnStatusContinuals
		{
			get
			{
				if (m_InternalDeviceStatusListContinual != null)
					return m_InternalDeviceStatusListContinual.ToArray();
				else
					return null;
			}
		}

		/// <summary>
		/// Recreates the list if Dispose cleared it. A null argument adds nothing, and a sensor
		/// already present is skipped, so repeated calls add no duplicates.
		/// </summary>
		public void AddToPublicList(List<IMTBContinual> deviceStatus)
		{
			if (m_PublicDeviceStatusListContinual == null)
				m_PublicDeviceStatusListContinual = new List<IMTBContinual>();

			if (deviceStatus == null)
			{
				return;
			}

			foreach (IMTBContinual status in deviceStatus)
			{
				if (!m_PublicDeviceStatusListContinual.Contains(status))
					m_PublicDeviceStatusListContinual.Add(status);
			}
		}

		public IMTBContinual[] DeviceStatusContinual
		{
			get 
			{
				if (m_PublicDeviceStatusListContinual != null)
					return m_PublicDeviceStatusListContinual.ToArray();
				else
					return null;
			}
		}

		public MTBRTCtrlHealthStatus(MTBCtrlDevice device)
			: base(device)
		{
			this.m_IsCan29 = false;
			m_UseMonitoringThreads = false;

            m_InternalDeviceStatusListContinual = new List<IMTBContinual>();
            m_PublicDeviceStatusListContinual = new List<IMTBContinual>();
		}

		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			
			base.InitFromXML(node, toCompare);

			if (node == null)
				return;
			
			// The part of ID from the first underscore onward is appended to the main ID; for
			// example, ID "Health_2" with main ID "Main" targets "Main_2". An ID without an
			// underscore adds nothing.
			string suffix = "";
			if (this.ID.Contains('_'))
			{
				suffix = this.ID.Substring(ID.IndexOf('_'));
			}
			
			XmlNode tmp = node["MainHealthStatusDevicesID"];
            if (tmp != null)
                m_HealthStatusDevicesID = tmp.InnerXml + suffix;
            else
                m_HealthStatusDevicesID = String.Empty;

			XmlNodeList nodelist = node.SelectNodes("HealthStatus");
			// Each HealthStatus child names a class in this namespace through its Class attribute.
			// It is loaded with the entry assembly's version and built with this device, and a
			// changed child marks this component as changed. Any failure aborts with a config-file
			// exception, which leaves the sensors created so far in the list.
			foreach (XmlNode cmpNode in nodelist)
			{
				try
				{
					string cmpClass = cmpNode.Attributes["Class"].InnerXml;
					Version v = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
					Type type = Type.GetType(
						string.Format("ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488", cmpClass, v), true);
					MTBCtrlContinual cmpCtrl = (MTBCtrlContinual)Activator.CreateInstance(type, new object[] { m_Device });
					if (cmpCtrl != null)
					{
						cmpCtrl.InitFromXML(cmpNode, null);
						if (cmpCtrl.ConfigurationHasChanged)
                            base.ConfigurationHasChanged = true;
						
                        IMTBContinual iface = cmpCtrl;
						this.m_InternalDeviceStatusListContinual.Add(iface);
					}
				}
				catch (Exception ex)
				{
					throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, new object[] { "MTBRTCtrlHealthStatus" });
				}
			}
		}

		public override void Init()
		{
			base.Init();

			foreach (IMTBContinual cmp in m_InternalDeviceStatusListContinual)
			{
				((MTBCtrlContinual)cmp).Init();
			}
		}

		public override bool InitFromHardware()
		{
			// The results of the base call and of the children are not checked; this method
			// returns true in every case.
			base.InitFromHardware();

			foreach (IMTBContinual cmp in m_InternalDeviceStatusListContinual)
			{
				((MTBCtrlContinual)cmp).InitFromHardware();
			}

			// The test is against String.Empty, so the self branch needs the ID set by
			// InitFromXML. If the main component is not found or is of another type, these sensors
			// are published nowhere.
			if (m_HealthStatusDevicesID != String.Empty)
            {
                MTBRTCtrlHealthStatus statusComponent = null;
                statusComponent = m_Device.GetRootCtrl().GetComponent(m_HealthStatusDevicesID) as MTBRTCtrlHealthStatus;
                    
                if (statusComponent != null)
                    statusComponent.AddToPublicList(m_InternalDeviceStatusListContinual);
            }
            else
                AddToPublicList(m_InternalDeviceStatusListContinual);

			return true;
		}

		public override bool FinishInitialization()
		{
			if (!base.FinishInitialization())
			{
				return false;
			}

			// Reached only when the base call succeeded; the children's results are ignored.
			foreach (IMTBContinual cmp in m_InternalDeviceStatusListContinual)
			{
				((MTBCtrlContinual)cmp).FinishInitialization();
			}

			return true;
		}

		protected override
		void Dispose(bool disposing)
		{
			// Any exception while disposing the children is swallowed, and the base Dispose still
			// runs.
			try
			{
				if (log.IsDebugEnabled)
				{
					log.Debug("Dispose");
				}

				if (m_InternalDeviceStatusListContinual != null)
				{
					foreach (IMTBContinual cmp in m_InternalDeviceStatusListContinual)
					{
						((MTBCtrlContinual)cmp).Dispose();
					}
					m_InternalDeviceStatusListContinual = null;
				}

				m_PublicDeviceStatusListContinual = null;
			}
			catch
			{
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Builds a Sensors element with one Sensor element per sensor, carrying SensorName, Value
		/// and Unit attributes. A sensor without the SimulationIndependentControllable flag is
		/// skipped, and one that throws is logged and left out. The value is read in the sensor's
		/// first position unit and written in the current culture's number format.
		/// </summary>
		protected string CreateHealthStatusLoggingXML(List<IMTBContinual> componentsToLog)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml("<Sensors></Sensors>");

			foreach (IMTBContinual sensor in componentsToLog)
			{
				try
				{
					if ((sensor.Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None)
						continue;

					string unit = sensor.GetPositionUnit(0);
					double value = sensor.GetPosition(unit);
					string name = sensor.UniqueName;

					XmlElement newElem;

					newElem = document.CreateElement("Sensor");
					newElem.SetAttribute("SensorName", name);
					newElem.SetAttribute("Value", value.ToString());
					newElem.SetAttribute("Unit", unit);
					document["Sensors"].AppendChild(newElem);
				}
				catch (Exception ex)
				{
					log.ErrorFormat("Exeption on acces to health status component, message = {0}", ex.Message);
				}
			}

			return document.OuterXml;
		}

		/// <summary>
		/// Each subscriber is dispatched separately through AsyncHelper.FireAndForget, and a
		/// subscriber whose dispatch throws is unsubscribed. The loop runs over a snapshot of the
		/// invocation list, so a removal does not disturb it.
		/// </summary>
		protected void PerformHealthStatusLogging(String healthStatusXml)
		{
			if (MTBRTHealthStatusLoggingEvent != null)
			{
				foreach (Delegate del in MTBRTHealthStatusLoggingEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, del, new object[] { healthStatusXml });
					}
					catch (Exception ex)
					{
						MTBRTHealthStatusLoggingEvent -= (MTBRTHealthStatusLoggingEventHandler)del;
						AsyncHelper.TraceEventException(ex, MTBRTHealthStatusLoggingEvent);
					}
				}
			}
		}
 
        /// <summary>
        /// Filters the public list by the same accessibility flag before building the XML, and logs
        /// any component whose check throws.
        /// </summary>
        public string GetHealthStatusXML()
        {
            List<IMTBContinual> pubStatusList = new List<IMTBContinual>();

            foreach (IMTBContinual component in m_PublicDeviceStatusListContinual)
            {
                try
                {
                    if ((component.Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None)
                        continue;

                    pubStatusList.Add(component);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Exeption on acces to health status component, message = {0}", ex.Message);
                }
            }

            return CreateHealthStatusLoggingXML(pubStatusList);
        }
	}
}
