/*
 * Models a changer objective that also names two correction servos and a correction controller by
 * ID. InitFromXML runs the base parser, reads the three IDs, and marks ConfigurationHasChanged
 * when they differ from a given earlier config. Init, which depends on the controller ID already
 * being set, attaches this objective to that controller.
 */
using System;
using System.Xml;
using System.Reflection;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlCorrObjective : MTBCtrlObjective, IMTBCorrObjective
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Member Variables

		protected string				m_CorrectionServo1ID;
		protected string				m_CorrectionServo2ID;
		protected string				m_CorrectionControllerID;

		#endregion Member Variables

		#region Contruction
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="changer">Changer of Objective</param>
		/// <param name="position">Position of Objective in Changer</param>
		public MTBCtrlCorrObjective(MTBCtrlChanger changer, int position) : base(changer, position)			
		{}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="changer">Changer of Objective</param>
		/// <param name="position">Position of Objective in Changer</param>
		public MTBCtrlCorrObjective(MTBCtrlChanger changer, int position, MTBCtrlCorrObjective source) : base(changer, position, source)			
		{
			// Copies only the three correction IDs; the base constructor copies everything else
			// from source.
			m_CorrectionServo1ID = source.m_CorrectionServo1ID;
			m_CorrectionServo2ID = source.m_CorrectionServo2ID;	
			m_CorrectionControllerID = source.m_CorrectionControllerID;
		}		
		#endregion Construction


		#region Public Methods
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			// A null node returns at once, so the base parse is skipped too.
			if (node == null) return;
			if (log.IsDebugEnabled) log.Debug("InitFromXML");
			base.InitFromXML(node, toCompare);
			try
			{
				// Each element is optional; a missing one keeps the current value, which is null
				// for a new objective or the copied value.
				XmlNode attr = node["Correction1ID"];
				if (attr != null)
				{
					m_CorrectionServo1ID = attr.InnerXml.Trim();
				}
				
				attr = node["Correction2ID"];
				if (attr != null)
				{
					m_CorrectionServo2ID = attr.InnerXml.Trim();
				}		

				attr = node["CorrectionControllerID"];
				if (attr != null)
				{
					m_CorrectionControllerID = attr.InnerXml.Trim();
				}	
			}
			catch (Exception e)
			{
				// Any failure while reading the IDs is wrapped, with this objective's name passed
				// as a message argument.
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					unchecked((MTBExceptionCode)0x80041003), e, new object[]{"CorrObjective \"" + this.Name + "\""});
			}
			// Runs only if no change has been found yet; toCompare must be an
			// MTBCtrlCorrObjective, or the cast throws. A null ID compared with an empty one
			// counts as a change.
			if (toCompare != null &&
				this.ConfigurationHasChanged == false)
			{
				MTBCtrlCorrObjective comp = (MTBCtrlCorrObjective)toCompare;

				if (m_CorrectionServo1ID != comp.m_CorrectionServo1ID ||
					m_CorrectionServo2ID != comp.m_CorrectionServo2ID ||
					m_CorrectionControllerID != comp.m_CorrectionControllerID)
				{
					this.ConfigurationHasChanged = true;
				}
			}
		}


		public override void Init()
		{
			base.Init();	

			// A null or empty ID skips linking. Otherwise the looked-up component must be an
			// MTBCtrlObjectiveCorrController, or the cast throws.
			if (!String.IsNullOrEmpty(m_CorrectionControllerID))
			{
				((MTBCtrlObjectiveCorrController)m_Changer.Device.Root.GetComponentFullConfig(m_CorrectionControllerID)).Objective = this;
			}
		}

		public string CorrectionServo1ID
		{
			get 
			{
				return m_CorrectionServo1ID;
			}
		}


		public string CorrectionServo2ID
		{
			get 
			{
				return m_CorrectionServo2ID;
			}
		}


		public string CorrectionControllerID
		{
			get 
			{
				return m_CorrectionControllerID;
			}
		}
		#endregion Public Methods
	}
}
