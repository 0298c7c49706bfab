using System.Xml;

using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTB-Stage component class used to communicate with MTB-Microscope hardware.
	/// <para>
	/// Extends MTBStageComponent class by LUMM specific features.
	/// </para>
	/// </summary>
    public class MTBCtrlStageMac : MTBCtrlStage
	{
        #region data members ***********************************************
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		#endregion data members ********************************************

        /// <summary>
		/// MtbCtrlStageMac.ctor
		/// </summary>
        /// <param name="device"></param>
        public MTBCtrlStageMac(MTBCtrlDevice device)
            : base(device)
		{
            m_IsCan29 = false;
			//nothing else to do
		}

		/// <summary>
		/// MtbCtrlStageMac.InitFromXML
		/// </summary>
		/// <param name="node"></param>
		/// <param name="toCompare"></param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			// A null node returns before base initialization, so nothing is read for this stage.
			if (null == node)
			{
				return;
			}

			if(log.IsDebugEnabled)
			{
				log.Debug("InitFromXML");
			}

			base.InitFromXML(node, toCompare);

			//read the axis init data from XML:
			try
			{
				((MTBCtrlStageAxisMac)(m_XAxis)).InitFromStageXML(node);
				((MTBCtrlStageAxisMac)(m_YAxis)).InitFromStageXML(node);
			}
			catch(System.Exception e)
			{
				// The axes must be MTBCtrlStageAxisMac; any failure reading them, including the
				// cast, becomes a config file error naming this stage.
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					unchecked((MTBExceptionCode)0x80041003), e, "Stage \"" + Name + "\"");
			}

			//have to compare now that the other config data has been read now?
			if(null != toCompare)
			{
				// A change in either axis counts as a change of the whole stage, but only when
				// comparing against other data.
				if(m_XAxis.ConfigurationHasChanged || m_YAxis.ConfigurationHasChanged)
				{
					ConfigurationHasChanged = true;
				}
			}
		}


		#region Change Monitoring

		/// <summary>
		/// IsBusy property: queries if stage is busy due to some position talk or a movement currently
		/// </summary>
		public override bool IsBusy
		{
			// Without monitoring the axes are asked directly, since the cached flag is not being
			// updated. With monitoring the cached m_IsBusy is used.
			get
			{
				// stage busy if at least one axis is busy:
				if(!IsMonitoring)
				{	//not monitoring: subordinate axes monitoring is not active and they might be idle
					//but the stage would be busy because an axis is busy currently.
					return (m_XAxis.IsBusy || m_YAxis.IsBusy);
				}
				else
				{	//monitoring of stage activated by host application or subordinate axes:
					return (0 != m_IsBusy);
				}
			}// end of get
		}// end of property
		#endregion Change Monitoring
	}// end of class
}
