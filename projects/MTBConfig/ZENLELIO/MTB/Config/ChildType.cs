/*
 * An immutable record pairing a child type name with an auto-configuration class name and its
 * parameter string, all fixed at construction and exposed read-only.
 */
using System;

namespace ZENLELIO.MTB.Config
{
    public class ChildType
    {
        private string m_Type;
        private string m_AutoConfigClassName;
        private string m_AutoConfigParameters;

        /// <summary>
        /// Arguments are stored as given without null checks, so each getter may return null.
        /// </summary>
        public ChildType(string Type, string AutoConfigClassName, string AutoConfigParameters)
        {
            m_Type = Type;
            m_AutoConfigClassName = AutoConfigClassName;
            m_AutoConfigParameters = AutoConfigParameters;
        }

        public string Type
        {
            get { return m_Type; }
        }

        public string AutoConfigClassName
        {
            get { return m_AutoConfigClassName; }
        }

        public string AutoConfigParameters
        {
            get { return m_AutoConfigParameters; }
        }

    }
}
