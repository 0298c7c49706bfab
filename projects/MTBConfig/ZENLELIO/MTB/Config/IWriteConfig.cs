/*
 * Contracts for writing a configuration XML node with the component navigator, each returning a
 * bool.
 */
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	// Writing configuration

	public interface IWriteConfig
	{
		bool Write(XmlNode node, XPathNavigator mtbComponents);
	}

	/// <summary>
	/// The Aurora, CAN29, Aquila and AxioImager variants differ only in the IO object passed in,
	/// and AxioImager takes the Phoenix one.
	/// </summary>
	public interface IWriteConfigAurora
	{
		bool Write(XmlNode node, MTBConfigIOAurora io, XPathNavigator mtbComponents);
	}

	public interface IWriteConfigCAN29
	{
		bool Write(XmlNode node, MTBConfigIOCAN29 io, XPathNavigator mtbComponents);
	}

	public interface IWriteConfigAquila
	{
		bool Write(XmlNode node, MTBConfigIOAquila io, XPathNavigator mtbComponents);
	}

	public interface IWriteConfigAxioImager
	{
		bool Write(XmlNode node, MTBConfigIOPhoenix io, XPathNavigator mtbComponents);
	}
}
