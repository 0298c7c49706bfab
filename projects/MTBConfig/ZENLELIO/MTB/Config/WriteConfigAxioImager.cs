/*
 * Connects to an AxioImager through a cached CAN server port. It checks that processor 25 reports
 * device type PHX_MasterControl and firmware 0.806 or later, then runs the writer class named in
 * each component's WriteConfig element. The port, processor ID and IO object are kept in fields,
 * and m_io is shared by every component writer. The port is released before each return statement.
 */
namespace ZENLELIO.MTB.Config {
  public class WriteConfigAxioImager : IWriteConfig {
    protected BelbeNia.IPort m_port;
    protected short m_procID;

    protected MTBConfigIOPhoenix m_io;

    public WriteConfigAxioImager() {
    }

    public bool Write(System.Xml.XmlNode node, System.Xml.XPath.XPathNavigator mtbComponents) {
      MTBConfigCanServerCache portCache = new MTBConfigCanServerCache();
      try {
        m_port = portCache.GetPort(node, out m_procID);
        m_io = new MTBConfigIOPhoenix(m_port, m_procID);
        m_io.CheckConnection(25);
      } catch (System.Exception x) {
        if (m_port != null) {
          portCache.ReleasePort(m_port);
        }
        ErrorMessageBox.Show(x);
        return false;
      }

      try {
        // The device type string is read from processor 25. Any other value than PHX_MasterControl
        // rejects the device before any component is written.
        string deviceType = m_io.ReadString(25, 24, 2, 9, null, 200, 0, -1);
        if (deviceType != "PHX_MasterControl") {
          throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "AxioImager Z1/M1"));
        }
        if (m_io.GetFirmwareVersion(25) < 0.806) {
          throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongFirmwareVersion"), "00.805", "AxioImager Z1/M1"));
        }
      } catch (System.Exception x) {
        if (m_port != null) {
          portCache.ReleasePort(m_port);
        }
        ErrorMessageBox.Show(x);
        return false;
      }

      System.Xml.XmlNodeList componentNodeList = node.SelectNodes("Components/Component");
      foreach (System.Xml.XmlNode componentNode in componentNodeList) {
        string writeConfigClass = MTBConfigUtil.GetInnerText(componentNode["WriteConfig"]);
        if (writeConfigClass != "") {
          IWriteConfigAxioImager writeConfigObject = null;
          try {
            // The class is looked up by name in ZENLELIO.MTB.Config. An unknown name, or a type
            // that does not implement IWriteConfigAxioImager, is reported, and that component is
            // skipped while the loop goes on.
            writeConfigObject = (IWriteConfigAxioImager)System.Activator.CreateInstance(System.Type.GetType("ZENLELIO.MTB.Config." + writeConfigClass, true));
          } catch (System.Exception x) {
            ErrorMessageBox.Show(new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WriteConfigClassNotFound"), writeConfigClass), x));
          }
          if (writeConfigObject != null) {
            // The component writer's result is not checked, so this method returns true once the
            // device checks have passed.
            writeConfigObject.Write(componentNode, m_io, mtbComponents);
          }
        }
      }

      if (m_port != null) {
        portCache.ReleasePort(m_port);
      }
      return true;
    } // Write

  }
}
