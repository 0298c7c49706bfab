using System;
using BelbeNia;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
    public sealed class MTBConfigUtil
    {
        private MTBConfigUtil()
        {
        }

        /// <summary>
        /// Übersetzen 'RS323' -> CZCom_PortType_tag.enm_rs232
        /// </summary>
        /// <param name="portType"></param>
        /// <returns></returns>
        public static CZCom_PortType GetPortType(string configPortType)
        {
            // Any unknown or null string maps to enm_unknown. The match is case-sensitive.
            CZCom_PortType portType = CZCom_PortType.CZCom_PortType_None;

            switch (configPortType)
            {
                case "RS232":
                    portType = CZCom_PortType.CZCom_PortType_RS232;
                    break;

                case "Ethernet":
                    portType = CZCom_PortType.CZCom_PortType_Ethernet;
                    break;

                // "USB" corresponds to enm_MicFA and "USBHID" to enm_MicHC.
                // GetPortType(CZCom_PortType) maps them back, so both switches must stay in step.
                case "USB":
                    portType = CZCom_PortType.CZCom_PortType_USB; 
                    break;

                case "USBHID":
                    portType = CZCom_PortType.CZCom_PortType_HID;
                    break;
            }

            return portType;
        }

        /// <summary>
        /// Übersetzen CZCom_PortType_tag.enm_rs232 -> 'RS232'
        /// </summary>
        /// <param name="portType"></param>
        /// <returns></returns>
        public static string GetPortType(CZCom_PortType configPortType)
        {
            // Unmapped values, including enm_unknown, give "???". That value does not round-trip
            // through the string overload.
            string portType = "???";

            switch (configPortType)
            {
                case CZCom_PortType.CZCom_PortType_RS232:
                    portType = "RS232";
                    break;

                case CZCom_PortType.CZCom_PortType_Ethernet:
                    portType = "Ethernet";
                    break;

                case CZCom_PortType.CZCom_PortType_USB:
                    portType = "USB";
                    break;

                case CZCom_PortType.CZCom_PortType_HID:
                    portType = "USBHID";
                    break;
            }

            return portType;
        }

        /// <summary>
        /// Prüft ob Node != NULL, falls NULL, Rückgabe von String.Empty
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static string GetInnerText(XmlNode n)
        {
            if (n != null)
                return n.InnerText;
            else                
                return "";
        }

        public static string GetInnerText(XmlNode n, string path)
        {
            // Unlike the single-argument overload, this one throws when n is null.
            XmlNode n1 = n.SelectSingleNode(path);
            if (n1 != null)
                return n1.InnerText;
            else
                return string.Empty;
        }

        public static string GetInnerText(XPathNavigator nav, string path)
        {
            XPathNavigator n1 = nav.SelectSingleNode(path);
            if (n1 != null)
                return n1.Value;
            else
                return string.Empty;
        }
 
        /// <summary>
        /// Prüft ob XmlAttribute != NULL, falls NULL, Rückgabe von String.Empty
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static string GetInnerText(XmlAttribute a)
        {
            if (a != null)
                return a.InnerText;
            else                
                return "";
        }

        /// <summary>
        /// Erstellt hinzufügt Attribute zu Node, falls nicht vorhanden
        /// </summary>
        /// <param name="n"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeContents"></param>
        /// <returns></returns>
        public static void SetAttribute(XmlNode n, string attributeName, string attributeContents)
        {
            // Prüfen ob Attribute der Soll-Konfiguratuion vorhanden
            XmlAttribute attribute = n.Attributes[attributeName];
            if (attribute == null)
            {
                // Erzeugen, falls nicht vorhanden
                attribute = n.OwnerDocument.CreateAttribute(attributeName);
                // A newly created attribute is appended after the existing ones.
                n.Attributes.Append(attribute);
            }

            // Wert gegebenenfalls mit Lightpaths synchronisieren
            attribute.InnerText = attributeContents;
        }

        /// <summary>
        /// Erstellt oder verändert die Elemente der Ist-Konfiguration
        /// </summary>
        /// <param name="istConfiguration"></param>
        /// <param name="componentDefinition"></param>
        /// <returns>xml element</returns>
        public static XmlNode SetElement(XmlNode parent, string elementname, string innerText)
        {
            // Same behavior as UpdateConfiguration's element update, but it returns the element so
            // callers can keep filling it in.
            if (parent[elementname] != null)
            {
                parent[elementname].InnerText = innerText;
                parent[elementname].IsEmpty = innerText.Length == 0;
                return parent[elementname];
            }
            else
            {
                XmlElement newElement = parent.OwnerDocument.CreateElement(elementname);
                newElement.InnerText = innerText;
                newElement.IsEmpty = innerText.Length == 0;
                return parent.AppendChild(newElement);
            }
        }

        /// <summary>
        /// This method makes a XPath search on the specified node and returns the found text.
        /// If the xPath search doesn't find any node the specified node is NULL then the specified default value is returned.
        /// </summary>
        /// <param name="node">e.g.: component-node</param>
        /// <param name="xPath">e.g.: "Elements/Element[@Name='Reflector']/Position"</param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static string GetStringFromNode(XmlNode node, string xPath, string defaultValue)
        {
            if (node == null) return defaultValue;
            XmlNode subNode = node.SelectSingleNode(xPath);
            // An element that exists but is empty returns "" and not defaultValue.
            if (subNode == null) return defaultValue;
            return subNode.InnerText;
        }
    }
}
