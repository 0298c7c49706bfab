using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Interface for classes that are able to write MTB-08 (CAN 2.9) configuration files.
	/// </summary>
	public interface IWriteConfigCAN29
	{
		/// <summary>
		/// Write a device node to CAN 2.9 peripheral.
		/// </summary>
		/// <param name="node">XmlNode for device. Special nodes like SystemSetup must be handled elsewhere.</param>
		/// <param name="io">Interface to write Can 2.9 data.</param>
        /// <param name="mtbComponents">The MTBComponents node. Needed to find the right file path for selection box images.</param>
		/// <returns>True if writing was successfull.</returns> 
        bool Write(XmlNode node, MTBConfigIOCAN29 io, XPathNavigator mtbComponents);
	}
} /* namespace ZENLELIO.MTB.Config */
