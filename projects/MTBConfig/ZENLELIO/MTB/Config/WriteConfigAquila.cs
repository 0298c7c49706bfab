/*
 * Writes a configuration node to an Aquila device. It takes a port from the CAN server cache,
 * checks the connection, and requires the identifier string "AQU_MasterControl" and a firmware
 * version of at least 2. It then creates, by reflection, the writer class named in each
 * component's WriteConfig element and passes it the shared io. A failure in setup or in the
 * identity check releases the port, shows the error and returns false.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
	public class WriteConfigAquila : IWriteConfig
	{
		protected BelbeNia.IPort m_port = null;
		protected Int16 m_procID = 0;
		
		protected MTBConfigIOAquila m_io = null;
		
		public WriteConfigAquila()
		{
		}

		public bool Write(XmlNode node, XPathNavigator mtbComponents)
		{
			MTBConfigCanServerCache canCache = new MTBConfigCanServerCache();
			
			try
			{
				// GetPort also yields the process ID that the io object needs.
				m_port = canCache.GetPort(node, out m_procID);
				
				m_io = new MTBConfigIOAquila(m_port, m_procID);
				((MTBConfigIOCAN29) m_io).CheckConnection(25);
			}
			catch(Exception e)
			{
				// m_port stays null if GetPort threw, so a port is released only if one was
				// obtained.
				if(m_port != null)
				{
					canCache.ReleasePort(m_port);
				}
				ErrorMessageBox.Show(e);
				
				return false;
			}

			try
			{
				if(m_io.ReadString(AquNode.Main, 24, 2, 9, null, 200, 0, -1) != "AQU_MasterControl")
				{
					throw new Exception(String.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "Aquila Z1/D1"));
				}
				
				if(m_io.GetFirmwareVersion(AquNode.Main) < 2)
				{
					throw new Exception(String.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongFirmwareVersion"), "02.000", "Aquila Z1/D1"));
				}
			}
			catch(Exception e)
			{
				if(m_port != null)
				{
					canCache.ReleasePort(m_port);
				}
				ErrorMessageBox.Show(e);
				
				return false;
			}

			
			// A component whose writer class cannot be created is reported and skipped. The loop
			// goes on, and a writer's bool result does not change the return value.
			foreach(XmlNode component in node.SelectNodes("Components/Component"))
			{
				string writeConfig = MTBConfigUtil.GetInnerText(component["WriteConfig"]);
				
				if(writeConfig != "")
				{
					IWriteConfigAquila writeConfigObj = null;
					try
					{
						// The name is resolved inside the ZENLELIO.MTB.Config namespace, and the
						// class must implement IWriteConfigAquila.
						writeConfigObj = (IWriteConfigAquila) Activator.CreateInstance(System.Type.GetType("ZENLELIO.MTB.Config."+writeConfig, true));
					}
					catch(Exception e)
					{
						ErrorMessageBox.Show(new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WriteConfigClassNotFound"), writeConfig), e));
					}
					
					if(writeConfigObj != null)
						writeConfigObj.Write(component, m_io, mtbComponents);
				}
			}
			
			// The port is also released on the success path.
			if(m_port != null)
			{
				canCache.ReleasePort(m_port);
			}
			
			return true;
		}
	}
}
