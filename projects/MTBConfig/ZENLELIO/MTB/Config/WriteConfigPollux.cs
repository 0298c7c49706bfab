/*
 * Opens a connection for one device node, checks that the device reports itself as
 * AMP_MasterControl, and then passes every child component that has a WriteConfig entry to the
 * writer class of that name. The port is released on each exit path.
 */
using BelbeNia;
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config {
	/// <summary>
	/// write data to AxioScan device via Phoenix protocol
	/// </summary>
	public class WriteConfigPollux : IWriteConfig {
		protected IPort m_port;
		protected short m_procID;
		protected MTBConfigIOPhoenix m_io;

		public bool Write(XmlNode node, XPathNavigator mtbComponents) {
			MTBConfigCanServerCache cache = new MTBConfigCanServerCache();
			try {
				m_port = cache.GetPort(node, out m_procID);
				m_io = new MTBConfigIOPhoenix(m_port, m_procID);
				// check communication	Axio(scan|imager)-MasterControl
				m_io.CheckConnection(25);
			} catch (Exception exp) {
				if (m_port != null)
					cache.ReleasePort(m_port);
				ErrorMessageBox.Show(exp);
				return false;
			}
			// check type
			try {
				if (m_io.ReadString(25, 0x18, 2, 9, null, 200, 0, -1) != "AMP_MasterControl") {
					throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "Axio Scan"));
				}
			} catch (Exception exp) {
				if (m_port != null)
					cache.ReleasePort(m_port);
				ErrorMessageBox.Show(exp);
				return false;
			}
			// A value such as WriteConfigCastorNosepiece is resolved within ZENLELIO.MTB.Config
			// and created through its parameterless constructor. If the name cannot be resolved or
			// cast, the failure is reported and the loop moves on to the next component.
			foreach (XmlNode nodeCpt in node.SelectNodes("Components/Component")) {
				string strWriteMeth = MTBConfigUtil.GetInnerText(nodeCpt["WriteConfig"]);
				if (strWriteMeth != "") {
					IWriteConfigAxioImager writeIfc = null;
					try {
						// call the respective class and create new instance
						writeIfc = (IWriteConfigAxioImager)Activator.CreateInstance(Type.GetType("ZENLELIO.MTB.Config." + strWriteMeth, true));
					} catch (Exception exp) {
						// Write Config class &1 not found
						ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WriteConfigClassNotFound"), strWriteMeth), exp));
					}
					if (writeIfc != null) {
						// Each writer shows its own error box on failure, and its result does not
						// change the true returned below.
						writeIfc.Write(nodeCpt, m_io, mtbComponents);
					}
				}
			}
			if (m_port != null)
				cache.ReleasePort(m_port);
			return true;
		}
	}

}
