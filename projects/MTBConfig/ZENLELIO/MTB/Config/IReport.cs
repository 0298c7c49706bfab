/*
 * Contract that builds a report string from one device XML node.
 */
using System.Xml;

namespace ZENLELIO.MTB.Config {
	public interface IReport {
		string GetReport(System.Xml.XmlNode deviceNode);
	}

}
