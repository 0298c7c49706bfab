using System;
using System.Reflection;
using System.Globalization;
using System.Resources;
using System.Xml.XPath;
using System.Xml;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Übersetzungshilfe
    /// </summary>
    public class MTBConfigResource
    {
        // Liest Ressourcen zur Übersetzung von XML-Elementen und/oder SystemMessages
        private static ResourceManager m_Resource = new ResourceManager("ZENLELIO.MTB.Config.MTBConfigStrings", Assembly.GetExecutingAssembly());

        //Kultur, erlaubt vorrübergehende Änderung der Anzeigespache
        private static CultureInfo m_CultureInfo = null;
        /// <summary>
        /// This flag is per instance, but the culture it guards is static and shared by all
        /// instances and by the static lookups.
        /// </summary>
        private bool m_CultureIsSet;

        /// <summary>
        /// Initialisiert die Ressourcenklasse
        /// </summary>
        public MTBConfigResource()
        {
            m_CultureIsSet = false;
            // The setting is made on the shared static ResourceManager, so it applies to every
            // caller once any instance has been created.
            m_Resource.IgnoreCase = true;
        }

        /// <summary>
        /// Gibt an, ob die Anzeigekultur gesetzt wurde
        /// </summary>
        public bool CultureIsSet => m_CultureIsSet;

        /// <summary>
        /// Initialisiert die aktuelle Anzeigekultur (PDM)
        /// </summary>
        public void ResetCultureInfo()
        {
            // After a reset, the next static lookup falls back to the current UI culture.
            m_CultureInfo = null;
            m_CultureIsSet = false;
            ZENLELIO.MTB.MicControl.MTBResource.Instance.ResetCultureInfo();
        }

        /// <summary>
        /// Liest die Anzeigekultur aus den Benutzerdaten (System Messages)
        /// </summary>
        /// <param name="sCulture"></param>
        public void SetCultureInfo(string sCulture)
        {
            // Only the first call on an instance sets the local culture, until ResetCultureInfo is
            // called. The MicControl culture string, by contrast, is forwarded on every call.
            if (!m_CultureIsSet)
            {
                // An unknown culture name throws CultureNotFoundException before the flag is set.
                m_CultureInfo = new CultureInfo(sCulture);
                m_CultureIsSet = true;
            }

            ZENLELIO.MTB.MicControl.MTBResource.Instance.CultureInfoString = sCulture;
        }

        /// <summary>
        /// Komponentenname übersetzen
        /// </summary>
        public static string GetComponentName(string name)
        {
            return ZENLELIO.MTB.MicControl.MTBResource.Instance.GetComponentName(name);
        }

        /// <summary>
        /// Komponentenname übersetzen
        /// </summary>
        public static string GetComponentName(string name, CultureInfo cultureInfo)
        {
            return ZENLELIO.MTB.MicControl.MTBResource.Instance.GetComponentName(name, cultureInfo);
        }

        /// <summary>
        /// Übersetzen von XmlAttribut
        /// 1. Attribut DisplayName
        /// 2. Resourceneintrag zu Attribut Name
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static string GetComponentName(XmlNode node, XPathNavigator mtbComponents)
        {
            // When no culture has been set, the current UI culture is captured once and kept for
            // later calls in this process.
            if (m_CultureInfo == null)
                m_CultureInfo = new CultureInfo(CultureInfo.CurrentUICulture.Name);

            // Attribut der lokalisierten Datei mit dem Kürzel 'de', 'en'...
            string ret = MTBConfigUtil.GetInnerText(node.Attributes["DisplayName-" + m_CultureInfo.TwoLetterISOLanguageName]);
            if (ret.Length > 0) return ret;

            // Attribut der unlokalisierten Datei
            ret = MTBConfigUtil.GetInnerText(node.Attributes["DisplayName"]);
            if (ret.Length > 0) return ret;

            // Komponentenname 
            string name = MTBConfigUtil.GetInnerText(node.Attributes["Name"]);
            // A node without Name yields an empty string and no resource lookup is made.
            if (name.Length == 0) return "";

            // Node?
            System.Xml.XPath.XPathNavigator comp = mtbComponents.SelectSingleNode("/*/Nodes/Node[@Name='" + name + "']");
            if (comp != null)
            {
                // Node Objective -> ObjectiveName; Type: Components/Components/Node
                return GetComponentName(comp);
            }

            // Componente im Resource_de.resx
            return GetComponentName(name); 
        }

        /// <summary>
        /// Übersetzen von XmlAttribut (MTB Tool)
        /// 1. Attribut DisplayName
        /// 2. Resourceneintrag zu Attribut Name
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static string GetComponentName(XmlNode node)
        {
            if (m_CultureInfo == null)
                m_CultureInfo = new CultureInfo(CultureInfo.CurrentUICulture.Name);

            // Attribut der lokalisierten Datei mit dem Kürzel 'de', 'en'...
            string ret = MTBConfigUtil.GetInnerText(node.Attributes["DisplayName-" + m_CultureInfo.TwoLetterISOLanguageName]);
            if (ret.Length > 0) return ret;

            // Attribut der unlokalisierten Datei
            ret = MTBConfigUtil.GetInnerText(node.Attributes["DisplayName"]);
            if (ret.Length > 0) return ret;

            // Komponentenname 
            string name = MTBConfigUtil.GetInnerText(node.Attributes["Name"]);
            if (name.Length == 0) return "";

            // Komponentenname im Resource_de.resx
            return GetComponentName(name); 
        }

        /// <summary>
        /// Übersetzen von XmlAttribut
        /// 1. Attribut DisplayName
        /// 2. Resourceneintrag zu Attribut Name
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static string GetComponentName(XPathNavigator node, XPathNavigator mtbComponents)
        {
            if (m_CultureInfo == null)
                m_CultureInfo = new CultureInfo(CultureInfo.CurrentUICulture.Name);

            // Attribut der lokalisierten Datei mit dem Kürzel 'de', 'en'...
            string ret = node.GetAttribute("DisplayName-" + m_CultureInfo.TwoLetterISOLanguageName, "");
            if (ret.Length > 0) return ret;

            // Attribut der unlokalisierten Datei
            ret = node.GetAttribute("DisplayName", "");
            if (ret.Length > 0) return ret;

            // Komponentenname 
            string name = node.GetAttribute("Name", "");
            if (name.Length == 0) return "";

            // Component?
            System.Xml.XPath.XPathNavigator comp = mtbComponents.SelectSingleNode("//Node[@Name='" + name + "']");
            if (comp != null)
            {
                // Node Objective -> ObjectiveName; Type: Components/Components/Node
                return GetComponentName(comp);
            }

            // Componente im Resource_de.resx
            return GetComponentName(name); 
        }

        /// <summary>
        /// Übersetzen von XmlAttribut
        /// 1. Attribut DisplayName
        /// 2. Resourceneintrag zu Attribut Name
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static string GetComponentName(XPathNavigator node)
        {
            if (m_CultureInfo == null)
                m_CultureInfo = new CultureInfo(CultureInfo.CurrentUICulture.Name);

            // Attribut der lokalisierten Datei mit dem Kürzel 'de', 'en'...
            string ret = node.GetAttribute("DisplayName-" + m_CultureInfo.TwoLetterISOLanguageName, "");
            if (ret.Length > 0) return ret;

            // Attribut der unlokalisierten Datei
            ret = node.GetAttribute("DisplayName", "");
            if (ret.Length > 0) return ret;

            // Komponentenname 
            string name = node.GetAttribute("Name", "");
            if (name.Length == 0) return "";

            // Komponentenname im Resource_de.resx
            return GetComponentName(name); 
        }

        /// <summary>
        /// Get Resourcetext
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetResString(string name)
        {
            if (m_CultureInfo == null)
                m_CultureInfo = new CultureInfo(CultureInfo.CurrentUICulture.Name);

            // When the key is missing, the key itself is returned, so a missing translation shows
            // the raw resource id.
            string stringTransl = m_Resource.GetString(name, m_CultureInfo);
            if (stringTransl == null)
                stringTransl = name;

            return stringTransl;
        }
    }
}
