using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Texts of the kernel's string table (MTBResource.resx) in the culture the clients asked for.
    /// Keys are looked up case-insensitively; a missing key returns the key itself.
    /// </summary>
    public class MTBResource
    {
        public const MTBExceptionCode errNOTCONTROLLABLE = unchecked((MTBExceptionCode)0x80041036);
        public const MTBExceptionCode errWRONGCLIENTID = unchecked((MTBExceptionCode)0x80041007);
        public const MTBExceptionCode errLOCKED = unchecked((MTBExceptionCode)0x80041008);
        public const MTBExceptionCode MTB_ERRCONFIGFILE = unchecked((MTBExceptionCode)0x80041003);

        private static readonly MTBResource m_Instance = new MTBResource();

        private readonly ResourceManager m_Resource = new ResourceManager("ZENLELIO.MTB.MicControl.MTBResource", typeof(MTBResource).Assembly);

        // null until a client sets it; the current UI culture is used meanwhile
        private CultureInfo m_CultureInfo;

        private MTBResource()
        {
            m_Resource.IgnoreCase = true;
        }

        public static MTBResource Instance
        {
            get { return m_Instance; }
        }

        public bool CultureIsSet
        {
            get { return m_CultureInfo != null; }
        }

        /// <summary>
        /// Set: culture name (e.g. "de-DE"); get: its two-letter language, as in DisplayName-de.
        /// </summary>
        public string CultureInfoString
        {
            get { return Culture.TwoLetterISOLanguageName; }
            set { m_CultureInfo = new CultureInfo(value); }
        }

        private CultureInfo Culture
        {
            get { return m_CultureInfo ?? CultureInfo.CurrentUICulture; }
        }

        public void ResetCultureInfo()
        {
            m_CultureInfo = null;
        }

        public string GetResString(string name)
        {
            return m_Resource.GetString(name, Culture) ?? name;
        }

        public string GetComponentName(string name)
        {
            return GetComponentName(name, Culture);
        }

        public string GetComponentName(string name, CultureInfo cultureInfo)
        {
            return m_Resource.GetString(name, cultureInfo) ?? name;
        }

        /// <summary>
        /// Keys whose text is the given name; the name itself if none.
        /// </summary>
        public string[] GetUniqueNameFromName(string name)
        {
            List<string> names = new List<string>();
            foreach (DictionaryEntry entry in m_Resource.GetResourceSet(CultureInfo.InvariantCulture, true, true))
            {
                if (string.Equals(entry.Value as string, name, StringComparison.OrdinalIgnoreCase))
                    names.Add((string)entry.Key);
            }
            if (names.Count == 0)
                names.Add(name);
            return names.ToArray();
        }

        /// <summary>
        /// The AutoConfigID an older catalogue used for this one (entry "Compatibility_id"), or null.
        /// </summary>
        public string ReadCompatibilityEntry(string id)
        {
            return m_Resource.GetString("Compatibility_" + id, CultureInfo.InvariantCulture);
        }
    }
}
