/*
 * Base for configured items: it takes an identity from an XML configuration node, namely the raw
 * XML, a unique name and a display name, and logs each lifecycle step with indentation chosen by
 * the item's interface. InitFromXML fills the three protected fields and then compares the unique
 * name with a previous instance to raise the change flag. Init, InitFromHardware and
 * FinishInitialization are virtual hooks that only log or report success here. Remoted instances
 * get no lease expiry, and disposal follows the Dispose(bool) pattern paired with the finalizer.
 */
using log4net;
using System;
using System.Security.Permissions;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public abstract class MTBCtrlIdent : MarshalByRefObject, IMTBIdent, IDisposable
    {
        #region public members

        public bool ConfigurationHasChanged
        {
            get { 
                return m_ConfigurationHasChanged; 
            }

            set
            {
                // OnConfigurationHasChanged runs only on a real transition, so assigning the
                // current value again does nothing.
                if (m_ConfigurationHasChanged != value)
                {
                    m_ConfigurationHasChanged = value;
                    OnConfigurationHasChanged();
                }   
            }
        }

        #endregion

        #region construction and disposing        
        
        public MTBCtrlIdent() : base() { }
        
        // copy constructor
        public MTBCtrlIdent(MTBCtrlIdent source) : base()
        {
            // string.Copy throws on null, so the source must already hold all three values,
            // typically after InitFromXML has run on it.
            m_sConfigurationXML = string.Copy(source.m_sConfigurationXML);
            m_sName             = string.Copy(source.m_sName);
            m_UniqueName        = string.Copy(source.m_UniqueName);
        }

        
        protected void OnConfigurationHasChanged()
        {
        }

        ~MTBCtrlIdent()
        {
            Dispose(false);
        }

        #endregion

        #region Index und Name in den Configdaten ermitteln

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override Object InitializeLifetimeService()
        {
            // A null lifetime service means an infinite lease, so a remoted instance is not
            // released by lease timeout.
            return null;
        }
        public virtual void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
                return;

            if (log.IsDebugEnabled) log.Debug("InitFromXML");

            try
            {
                // The whole node is kept so GetConfiguration can return it later.
                m_sConfigurationXML = node.OuterXml;

                // A missing Name attribute makes Attributes["Name"] null; the resulting exception
                // is caught below and rethrown as a configuration error.
                m_UniqueName = node.Attributes["Name"].InnerXml;

                // Display name lookup order: for a culture string "de" it tries "DisplayName-de",
                // then "DisplayName", then the resource name for the unique name.
                if (node.Attributes["DisplayName-" + MTBResource.Instance.CultureInfoString] != null)
                {
                    m_sName = node.Attributes["DisplayName-" + MTBResource.Instance.CultureInfoString].InnerXml;
                }
                else if (node.Attributes["DisplayName"] != null)
                {
                    m_sName = node.Attributes["DisplayName"].InnerXml;
                }
                else
                {
                    // fallback, if no DisplayName exist
                    m_sName = MTBResource.Instance.GetComponentName(m_UniqueName);
                }

                if (log.IsInfoEnabled) log.InfoFormat("{0}InitFromXML: {1}  (UniqueName: {2}, Type: {3})", GetLoggingIndention(), Name, m_UniqueName, this.GetType());
                
            }
            catch (Exception exc)
            {
                // If parsing failed before m_sName was set, Name is null and the context reads
                // Ident "", because concatenating null yields an empty string.
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, exc, "Ident \"" + Name + "\"");
            }
            // The comparison only runs after a successful parse and only on unique names; once the
            // flag is true it is not reset here, so later calls skip the comparison.
            if (toCompare != null && !ConfigurationHasChanged)
            {
                if (!m_UniqueName.Equals(toCompare.m_UniqueName))
                {
                    ConfigurationHasChanged = true;
                }
            }
        }

        #endregion

        #region virtuelle Methoden

        public virtual void Init()
        {
            if (log.IsDebugEnabled) log.DebugFormat("{0}Init: {1}", GetLoggingIndention(), Name);
        }

        public virtual bool InitFromHardware()
        {
            if (log.IsDebugEnabled) log.DebugFormat("{0}InitFromHardware: {1}", GetLoggingIndention(), Name);
            return true;
        }

        #endregion

        // returns string with a number of indention-characters depending on the component type (c=component, d=device, e=element)
        protected  string GetLoggingIndention()
        {
            string indention = string.Empty;
            // Check order decides the prefix when several interfaces apply: device wins over
            // component, component over changer element, and anything else gets no indentation.
            if (this is IMTBDevice)
            {
                indention = "d  ";
            }
            else if (this is IMTBComponent)
            {
                indention = "   c  ";
            }
            else if (this is IMTBChangerElement)
            {
                indention = "      e  ";
            }
            return indention;
        }

        #region public und internal Methoden

        public virtual bool FinishInitialization()
        {
            return true;
        }
        public void TraceConfigChanged(string val, string got, string want)
        {
            if (log.IsWarnEnabled)
            {
                log.Warn(
                    "Config mismatch in " + this + " (" + Name + "): '" + val +
                    "' wanted: " + want + ", got: " + got
                    );
            }
        }

        public string GetConfiguration()
        {
            return this.m_sConfigurationXML;
        }

        public string Name
        {
            get
            {
                return m_sName;
            }
        }
        public string UniqueName
        {
            get
            {
                return m_UniqueName;
            }
        }
        #endregion

        #region IDisposable members

        protected virtual void Dispose(bool disposing)
        {
            // Logging happens only on the explicit Dispose path; the finalizer passes false and
            // logs nothing.
            if (disposing && log.IsInfoEnabled) log.InfoFormat("{0}Dispose: {1}", GetLoggingIndention(), m_sName);
        }

        public void Dispose()
        {
            Dispose(true);
            // Explicit disposal already ran Dispose(true), so the finalizer is suppressed to avoid
            // a second, false-flagged call.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region class variables
        protected string m_sConfigurationXML = null;
        protected string m_sName = null;
        protected string m_UniqueName = null;
        private bool m_ConfigurationHasChanged = false;

        /// <summary>
        /// The logger is named after MTBCtrlIdent and shared by every derived type.
        /// </summary>
        private readonly static ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
