/*
 * Contract for a configuration property page that holds the XML nodes, tree node and configuration
 * it edits, and has calls to initialize, activate, deactivate and prepare saving.
 */
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	public interface IPropertyPage
	{
		int IconID { get; set; }
		XPathNavigator componentsXmlNode { get; set; }
		XmlNode userComponentsXmlNode { get; set; }
		XmlNode configurationXmlNode { get; set; }
		TreeNode configTreeNode { get; set; }
		IMTBConfiguration MTBConfiguration { get; set; }

		bool mayBeDeleted { get; set; }

		void activate();
		void deactivate();
		void init();
		void prepareSave();
		void initFromConfig(XmlNode config);
	}
}
