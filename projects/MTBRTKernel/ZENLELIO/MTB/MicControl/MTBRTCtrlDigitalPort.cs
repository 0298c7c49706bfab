/*
 * Maps a two-state digital output port onto a changer whose position 1 means OFF and 2 means ON.
 * InitFromXML reads the port key and controller ID. InitFromHardware then finds the controller
 * through the device, fetches the port, reads its value and subscribes to its changes, and Dispose
 * removes that subscription. SetPositionCmd writes the port and settles the position at once.
 * Changes made on the hardware side come back through PortValueChanged.
 */
using System;
using System.Xml;
using MTBRTApi=ZENLELIO.MTB.Api;
using log4net;
using System.Reflection;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBRTCtrlDigitalPort : MTBCtrlChanger, MTBRTApi.IMTBRTDigitalUserPort
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Null until InitFromHardware finds the port; while null, ReadPosition returns -1 and
		/// SetPositionCmd writes nothing.
		/// </summary>
		private MTBRTDigitalPort m_Port = null;
		private string m_PortKeyFromXml;
		private string m_ControllerIdFromXml;

		public MTBRTCtrlDigitalPort(MTBCtrlDevice device)
			: base(device)
		{
			m_IsCan29 = false;
			m_UseMonitoringThreads = false;
            // Cleared so that the first SetPositionCmd always writes, even when the port already
            // holds the requested value.
            m_FirstSet = false;
		}

		/// <summary>
		/// Attached to the port's ValueChanged event in InitFromHardware; it reports the freshly
		/// read 1 or 2 as the settled position.
		/// </summary>
		public void PortValueChanged()
		{
			if (log.IsDebugEnabled)
			{
				log.Debug(this.ToString() + "::PortValueChanged(): port value changed!");
			}
			UpdateSettled(ReadPosition());
		}

		#region ---------------------------------------------------- Initialisation

		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
			{
				return;
			}
			if (log.IsDebugEnabled)
			{
				log.Debug("InitFromXML - MTBRTCtrlDigitalPort");
			}

			base.InitFromXML(node, toCompare);

			// A missing tag leaves tmp null, and the resulting exception is rethrown as a
			// config-file MTBException naming this port.
			try
			{
				// caution: the order of tags is fix!
				XmlNode tmp = node["PortKey"];
				m_PortKeyFromXml = tmp.InnerXml;

				tmp = node["Controller"];
				m_ControllerIdFromXml = tmp.InnerXml;
			}
			catch (Exception ex)
			{
				throw new MTBRTApi.MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBRTApi.MTBExceptionCode.ErrConfigFile, ex, new object[] { "Digital port \"" + Name + "\"" });
			}


			// When the base found no change, a different port key or controller ID marks the
			// configuration as changed; toCompare must be of this type or the cast throws.
			if (toCompare != null)
			{
				if (!base.ConfigurationHasChanged)
				{
					MTBRTCtrlDigitalPort digPort = (MTBRTCtrlDigitalPort)toCompare;

					if (m_PortKeyFromXml != digPort.m_PortKeyFromXml)
					{
						ConfigurationHasChanged = true;
					}
					if (m_ControllerIdFromXml != digPort.m_ControllerIdFromXml)
					{
						ConfigurationHasChanged = true;
					}
				}
			}
		}


		public override void Init()
		{
			base.Init();
			// Starts as OFF until InitFromHardware reads the real value.
			m_Position = 1;
		}


		public override bool InitFromHardware()
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("InitFromHardware - MTBRTCtrlDigitalPort");
			}

			bool retVal = base.InitFromHardware();
			if (retVal)
			{
				retVal = false;
				// Each failure below returns false and flags the configuration as changed.
				IMTBRTPortControllerManagement controller = (IMTBRTPortControllerManagement)m_Device.GetComponentFullConfig(m_ControllerIdFromXml);
				if (controller != null)
				{
					m_Port = (MTBRTDigitalPort)controller.GetPort(m_PortKeyFromXml);
					if (m_Port != null)
					{
						m_Position = ReadPosition();
						m_Port.ValueChanged += new MTBRTPort.ValueChangedHandler(PortValueChanged);
						retVal = true;
					}
					else
					{
						log.Error(this.ToString() + "::InitFromHardware(): Failed to get port with key '" + m_PortKeyFromXml + "'!");
						ConfigurationHasChanged = true;
					}
				}
				else
				{
					log.Error(this.ToString() + "::InitFromHardware(): Failed to get controller '" + m_ControllerIdFromXml + "' of port with key '" + m_PortKeyFromXml + "'!");
					ConfigurationHasChanged = true;
				}
			}
			else
			{
				log.Error(this.ToString() + "::InitFromHardware(): base.InitFromHardware() failed!");
			}
			return retVal;
		}

		#endregion


		#region ---------------------------------------------------- IMTBChanger

		protected override bool SetPositionCmd(int position, MTBRTApi.MTBCmdSetModes mode, int timeout)
		{
		    // After the first call, a request for the value the port already has returns false
		    // with no write and no events, for example asking for 2 while the port reads ON.
		    if (m_FirstSet && position == ReadPosition())
		    {
		        return false;
		    }

			m_FirstSet = true;
			bool retVal = false;
			OnTargetPositionChanged((short)position);
			m_TargetPosition = position;

			// Position 2 writes true and any other number writes false. Without a writable port
			// the position is still updated and reported as settled, but false is returned.
			if (m_Port != null && !m_Port.IsReadOnly)
			{
				// 2 is ON!
				m_Port.SetValue(position == 2);
				retVal = true;
			}
			else
			{
				log.Error(this.ToString() + "::SetPositionCmd(): m_Port == NULL or it is read only!");
			}

			UpdatePosition(position);
			OnPositionSettled(m_Position);

			// update settled position immediately!
			m_SettledPosition = m_Position;

			m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);

			return retVal;
		}


		public override int ReadPosition()
		{
			if (m_Port != null)
			{
				if ( ! m_Port.GetValue())
				{
					// 1 is OFF!
					return 1;
				}
				else
				{
					// 2 is ON!
					return 2;
				}
			}
			return -1;
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (log.IsDebugEnabled)
				{
					log.Debug("Dispose - MTBRTCtrlDigitalPort");
				}
				if (m_Port != null)
				{
					m_Port.ValueChanged -= PortValueChanged;
					m_Port = null;
				}
			}
			catch (Exception ex)
			{
				log.Error("Dispose() caused exception: '" + ex.Message + "'!", ex);
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
