/*
 * Holds a laser module setting as two sorted maps keyed by laser line ID, one for on/off and one
 * for intensity. It moves between client and server as an XML string. GetXmlString writes one Line
 * element per ID found in either map, and Apply reads that form back into any
 * IMTBRTLaserModuleSetting. Clone is a round trip through both.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ZENLELIO.MTB.Api
{
	/// <summary>
	/// Laser module setting a client builds: on/off and intensity per laser line ID. It crosses to
	/// the server in its XML form (GetXmlString / InitFromXmlString).
	/// </summary>
	public class MTBRTLaserModuleSetting : MarshalByRefObject, IMTBRTLaserModuleSetting
	{
		/// <summary>
		/// A line may appear in only one map; its other attribute is then simply left out of the
		/// XML.
		/// </summary>
		private readonly SortedList<string, MTBOnOff> m_OnOff = new SortedList<string, MTBOnOff>();
		private readonly SortedList<string, double> m_Intensity = new SortedList<string, double>();

		/// <summary>
		/// Setting an existing line overwrites its value; setting a new line adds it.
		/// </summary>
		public void SetLineOnOff(string laserLineID, MTBOnOff onOff) { m_OnOff[laserLineID] = onOff; }
		public void SetLineIntensity(string laserLineID, double intensity) { m_Intensity[laserLineID] = intensity; }
		public bool GetLineOnOff(string laserLineID, out MTBOnOff onOff) { return m_OnOff.TryGetValue(laserLineID, out onOff); }
		public bool GetLineIntensity(string laserLineID, out double intensity) { return m_Intensity.TryGetValue(laserLineID, out intensity); }

		public IMTBRTLaserModuleSetting Clone()
		{
			MTBRTLaserModuleSetting clone = new MTBRTLaserModuleSetting();
			clone.InitFromXmlString(GetXmlString());
			return clone;
		}

		public string GetXmlString()
		{
			XElement root = new XElement("LaserModuleSetting");
			// Union removes duplicate IDs. For example, OnOff {"L1"} and Intensity {"L1","L2"}
			// yield L1 with both attributes and L2 with Intensity only.
			foreach (string id in m_OnOff.Keys.Union(m_Intensity.Keys))
			{
				XElement line = new XElement("Line", new XAttribute("ID", id));
				if (m_OnOff.ContainsKey(id))
					line.SetAttributeValue("OnOff", m_OnOff[id]);
				if (m_Intensity.ContainsKey(id))
					line.SetAttributeValue("Intensity", m_Intensity[id].ToString(CultureInfo.InvariantCulture));
				root.Add(line);
			}
			return root.ToString();
		}

		public void InitFromXmlString(string xmlString)
		{
			Apply(this, xmlString);
		}

		/// <summary>
		/// Sets the lines of the XML form written by GetXmlString into any setting.
		/// </summary>
		public static void Apply(IMTBRTLaserModuleSetting setting, string xmlString)
		{
			// Parse throws on malformed XML and on an unknown OnOff name. Apply only sets values,
			// so lines absent from the XML keep the values they had.
			foreach (XElement line in XElement.Parse(xmlString).Elements("Line"))
			{
				string id = (string)line.Attribute("ID");
				if (line.Attribute("OnOff") != null)
					setting.SetLineOnOff(id, (MTBOnOff)Enum.Parse(typeof(MTBOnOff), (string)line.Attribute("OnOff")));
				if (line.Attribute("Intensity") != null)
					setting.SetLineIntensity(id, double.Parse((string)line.Attribute("Intensity"), CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Returning null gives the remoted object an unlimited lease, so its reference does not
		/// expire.
		/// </summary>
		public override object InitializeLifetimeService() { return null; }
	}
}
