/*
 * Models one beam of a laser. It reads the wavelength, calibration wavelength and feature IDs from
 * XML, flags a configuration change against a previously loaded beam, and in Init narrows the
 * feature IDs to existing beam-feature components. GetFeature looks those up at run time, and the
 * Wavelength property prefers a wavelength tuner feature over the configured value. Derived beams
 * report state through SetBeamState, which drives the device's busy flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using System.Xml;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlLaserBeam : MTBCtrlComponent, IMTBRTLaserBeam, IMTBRTLaserModuleComponent
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Configured wavelength; the Wavelength property returns it only when no tuner feature is
        /// found.
        /// </summary>
        protected short m_Wavelength;
        /// <summary>
        /// Set to the configured wavelength when the XML gives none of its own.
        /// </summary>
        protected short m_CalibrationWavelength;

        protected List<string> m_FeatureIDs;

        /// <summary>
        /// Flag-style beam state; None at construction, so the first SetBeamState with any other
        /// value counts as a change.
        /// </summary>
        protected MTBRTLaserStates m_State;

        public MTBRTCtrlLaserBeam(MTBCtrlDevice device)
            : base(device)
        {
            m_IsCan29 = false;
            m_Wavelength = 0;
            m_CalibrationWavelength = 0;
            m_FeatureIDs = new List<string>();

            m_State = MTBRTLaserStates.None;
        }

        #region MTBRTCtrlLaserBeam

        /// <summary>
        /// Acts only on a real change: it logs and stores the state, and counts the beam as busy
        /// when the state shares any bit with MaskNotBusy. It then updates the device's busy record
        /// and raises the busy-changed notification.
        /// </summary>
        protected void SetBeamState(MTBRTLaserStates state)
        {
            if (m_State != state)
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("{0} State change: {1}", ID, state.ToString());
                }

                m_State = state;

                bool isBusy = ((m_State & MTBRTLaserStates.MaskNotBusy) != 0);
                m_Device.UpdateComponentIsBusy(ID, isBusy ? BusyState.Busy : BusyState.NotBusy);
                OnMTBBusyChanged(isBusy);
            }
        }

        #endregion


        #region MTBCtrlComponent

        /// <summary>
        /// Same pattern as the laser: parse the values, report any parse failure as a configuration
        /// error for this beam, then compare with the previous beam when one is given.
        /// </summary>
        public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
        {
            if (null == node)
            {
                return;
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML - MTBRTCtrlLaserBeam");
            }

            // init all common values
            base.InitFromXML(node, toCompare);

            // cast the type
            MTBRTCtrlLaserBeam previousVersion = null;
            if (null != toCompare)
            {
                previousVersion = (MTBRTCtrlLaserBeam)toCompare;
            }

            // init all user values
            try
            {
                System.Xml.XmlNode n = null;

                // Wavelength
                n = node["Wavelength"];
                // An absent or empty Wavelength leaves m_Wavelength unchanged; text outside the
                // Int16 range makes Parse throw.
                if ((null != n) && (!string.IsNullOrEmpty(n.InnerXml)))
                {
                    string wavelength = n.InnerXml;
                    m_Wavelength = Int16.Parse(wavelength);
                }

                // Calibration Wavelength
                n = node["CalibrationWavelength"];
                if ((null != n) && (!string.IsNullOrEmpty(n.InnerXml)))
                {
                    string wavelength = n.InnerXml;
                    m_CalibrationWavelength = Int16.Parse(wavelength);
                }
                else
                {
                    // Example: Wavelength 488 with no CalibrationWavelength gives 488 for both
                    // values.
                    m_CalibrationWavelength = m_Wavelength;
                }

                // laser feature IDs
                m_FeatureIDs.Clear();

                n = node["Features"];
                if (n != null)
                {
                    XmlNode f = n.FirstChild;
                    while (f != null)
                    {
                        if (!string.IsNullOrWhiteSpace(f.InnerText))
                        {
                            m_FeatureIDs.Add(f.InnerText);
                        }

                        f = f.NextSibling;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, "LaserBeam \"" + Name + "\"");
            }

            // check for changed configuration 
            if (null != previousVersion)
            {
                if (!ConfigurationHasChanged)
                {
                    // A different wavelength, calibration wavelength or feature count marks a
                    // change. Membership is then checked both ways so duplicates cannot hide a
                    // difference, as in previous {A, B} against new {A, A}.
                    if (m_Wavelength != previousVersion.m_Wavelength
                        || m_CalibrationWavelength != previousVersion.m_CalibrationWavelength
                        || m_FeatureIDs.Count != previousVersion.m_FeatureIDs.Count)
                    {
                        ConfigurationHasChanged = true;
                    }

                    if (!ConfigurationHasChanged)
                    {
                        foreach (string id in m_FeatureIDs)
                        {
                            if (previousVersion.m_FeatureIDs.IndexOf(id) < 0)
                            {
                                ConfigurationHasChanged = true;
                                break;
                            }
                        }
                    }

                    if (!ConfigurationHasChanged)
                    {
                        foreach (string id in previousVersion.m_FeatureIDs)
                        {
                            if (m_FeatureIDs.IndexOf(id) < 0)
                            {
                                ConfigurationHasChanged = true;
                                return;
                            }
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Keeps only the IDs, with this beam's MtbId suffix appended, that name an existing
        /// component implementing IMTBRTLaserBeamFeature; the others are dropped with a warning,
        /// and the list is replaced with the suffixed IDs.
        /// </summary>
        public override void Init()
        {

            if (log.IsDebugEnabled)
            {
                log.Debug("Init - MTBRTCtrlLaserBeam");
            }

            base.Init();

            List<string> d = new List<string>();
            foreach (string id in m_FeatureIDs)
            {
                string s = MtbLsmTool.AppendMtbIdSuffix(id, MtbLsmTool.GetMtbIdSuffix(this.ID));

                IMTBComponent comp = m_Device.GetComponentFullConfig(s);
                if (comp == null)
                {
                    log.WarnFormat("{0}: Component \"{1}\" for laser feature not found, check configuration.", ID, s);
                    continue;
                }
                if (!(comp is IMTBRTLaserBeamFeature))
                {
                    log.WarnFormat("{0}: Component \"{1}\" for laser feature is no laser beam feature, check configuration.", ID, s);
                    continue;
                }
                d.Add(s);
            }
            m_FeatureIDs = d;

        }


        #endregion

        /// <summary>
        /// Only unlinks the module; the owning laser calls this from its own Uninitialize.
        /// </summary>
        public virtual void Uninitialize()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Uninitialize - MTBRTCtrlLaserBeam");
            }

            LaserModule = null;
        }



        #region MTBRTCtrlLaserBeam

        /// <summary>
        /// Returns the first match in configured order, or default(T) when no listed component
        /// exists on the device with that type.
        /// </summary>
        public T GetFeature<T>()
            where T : IMTBRTLaserBeamFeature
        {

            foreach (string id in m_FeatureIDs)
            {
                // get the feature component
                IMTBComponent c = m_Device.GetComponent(id);
                if (c == null)
                {
                    continue;
                }

                // cast to requested type
                if ((null != c) && (c is T))
                {
                    return (T)c;
                }
            }

            return default(T);
        }

        public MTBRTCtrlLaserModule LaserModule { get; set; }

        #endregion



        #region IMTBRTLaserBeam

        public short Wavelength
        {
            get
            {
                // A tuner's position in nanometres, cast to short, takes precedence over the
                // configured value.
                IMTBRTLaserWavelengthTuner t = this.GetFeature<IMTBRTLaserWavelengthTuner>();
                if (t != null)
                {
                    return (short)t.GetPosition("nm");
                }
                return m_Wavelength;
            }
        }

        public short CalibrationWavelength
        {
            get { return m_CalibrationWavelength; }
        }
        #endregion

    }
}
