using System.Diagnostics;
using System.Runtime.Serialization; // Serializationsicherheit
using System.Reflection;
using System.Xml;
using System.Xml.Schema;

using ZENLELIO.MTB.Api;
using MTBInjection;
using BelbeNia;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Controling class for changer RL/TL
    /// </summary>
    public class MTBCtrlRLTLSwitchAxioscopeLab : MTBCtrlCan29StandAloneChanger
	{
        MTBCtrlCan29StandAloneLamp   m_LampTL                  = null;
        MTBCtrlCan29StandAloneLamp   m_LampRL                  = null;
        private static readonly ILog log                    = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private int                  m_PositionRL              = 0;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="device">Device</param>
		public MTBCtrlRLTLSwitchAxioscopeLab (MTBCtrlDevice device) : base(device)
		{
        }
		
		/// <summary>
		/// Initializes this component from an XML node.
		/// Reads all parameters from an XML node and stores them internally. The component is now unusable until
		/// InitFromHardware or ApplyParameters is called. toCompare must have the same id as this circle component,
		/// else an exception is thrown.
		/// </summary>
		/// <param name="node">Node, which must / can contain the needed parameters</param>
		/// <param name="toCompare">undo relevant, use null instaed. will be removed someday</param>
		/// <exception cref="MTBException">Thrown in case of an error</exception>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML");
            }

            // The base call fills m_Elements, so it has to run before element 0 is read below.
            base.InitFromXML(node, toCompare);

            // whats the Restposition?
            if (((MTBCtrlRLTLSwitchState)m_Elements[0]).State == MTBLightPathLocations.MTBProjectionLPL)
            {
                // Positions are 1-based, so element 0 is position 1. Whichever position is not the
                // reflected-light position counts as transmitted light.
                m_PositionRL = 1;
            }
            else
            {
                m_PositionRL = 2;
            }

        }

		/// <summary>
		/// Initializes the  object, because only after this call properties/methods are usable.
		/// It contains some initializations, which needs connection to other objects e.g. to master object.
		/// <para>
		/// Init must not use communication functions, e.g. not GetPosition or others.
		/// </para>
		/// </summary>
		public override void Init()
		{
			base.Init();

            // Either lamp may be missing from the configuration, so every later use checks it for
            // null.
            m_LampTL = (MTBCtrlCan29StandAloneLamp)Device.Root.GetComponentFullConfig("MTBTLHalogenLamp");
            m_LampRL = (MTBCtrlCan29StandAloneLamp)Device.Root.GetComponentFullConfig("MTBRLHalogenLamp");

		}

		/// <summary>
		/// Finishes the initialisation.
		/// </summary>
		/// <returns>successful</returns>
		/// <exception cref="MTBException">Thrown in case of an error</exception>
        public override bool FinishInitialization()
         {
            if (!base.FinishInitialization())
            {
                return false;
            }

            // Without read access there is no ReadPosition call, and the lamp states are left as
            // they are.
            if ((Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                return true;
            }

            // Any position that is not the reflected-light one, including an unexpected value,
            // turns the transmitted-light lamp on.
            if (ReadPosition() == m_PositionRL)
            {
                if (m_LampRL!=null)
                    m_LampRL.IsActive = true;
                if (m_LampTL!=null)
                    m_LampTL.IsActive = false;
            }
            else
            {
                if (m_LampRL!=null)
                    m_LampRL.IsActive = false;
                if (m_LampTL!=null)
                    m_LampTL.IsActive = true;
            }

            return true;
        }
		/// <summary>
		/// Callback, which is called when the element changes asynchron
		/// In case of dummydevices, function will not be called.
		/// Overwrite function to copy relevant parameters to components' parameters.
		/// </summary>
		/// <param name="position">new position</param>
		/// <exception cref="MTBException">Thrown in case of an error</exception>
        public override void OnPositionChanged(int position)
        {
            base.OnPositionChanged(position);
            // Initialization finished?
            if (!Device.Root.Configuration.IsInitialized)
            {
                return;
            }

            if (position == m_PositionRL)
            {
                // The lamp being switched on is told about the other lamp. The other lamp is then
                // switched off without a partner.
                if (m_LampRL!=null)
                    m_LampRL.SetActive(true, m_LampTL);

                if (m_LampTL!=null)
                    m_LampTL.SetActive(false, null);
            }
            else
            {
                if (m_LampRL!=null)
                    m_LampRL.SetActive(false, null);
                
                if (m_LampTL != null)
                    m_LampTL.SetActive(true, m_LampRL);
            }
            
        }
    }
}
