/*
 * Holds the configuration of one reflector position in a changer: its short and long names, its
 * feature flags and a list of wavelength areas, all read from XML. InitFromXML lets the base class
 * read its part first. It then reads the reflector's own nodes, rebuilds the display name through
 * BuildName and fills the area array. When an older reflector is passed in, it marks the
 * configuration as changed if the area count or any area differs. GetWavelengthAreaCount and
 * GetWavelengthArea read the array and treat a null array as having no areas.
 */
using System; 
using System.Xml; 
using System.Reflection; 
using log4net; 
using ThreadMessaging;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;
using ZENLELIO.MTB.ConfigControl;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlReflector : MTBCtrlChangerElement, IMTBReflector
	{
		protected string m_ShortName1;
		protected string m_LongName;
		protected MTBReflectorFeatures m_Features;
		protected MTBReflectorWavelengthArea[] m_WavelengthAreas = null;

		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public MTBCtrlReflector(MTBCtrlChanger changer, int position) : base(changer, position)
		{
			m_ElementType = "MTBReflector";
			m_ShortName1 = string.Empty;
			m_LongName = string.Empty;
		}

		#region IMTBReflector
		public string LongName
		{
			get 
			{
				return m_LongName;
			}
			set 
			{ 
				m_LongName = value;
			}
		}
		#endregion

		/// <summary>
		/// If ShortName1 is empty, the name set by the base class is returned unchanged. Otherwise,
		/// a unique name starting with "User." shows only the long name. Any other reflector joins
		/// the short and long names, with " HE " between them when the Motorized flag is set and a
		/// single space when it is not. For example, short "X", long "Y" and motorized gives "X HE
		/// Y".
		/// </summary>
		public string BuildName()
		{
			if( m_ShortName1.Length > 0 )
			{
				if (m_UniqueName.StartsWith("User."))
				{
					// user defined reflector
					m_sName = m_LongName;
				}
				else
				{
					m_sName = m_ShortName1 
						+ ((m_Features & MTBReflectorFeatures.Motorized) == MTBReflectorFeatures.Motorized ? " HE " : " ") 
						+ m_LongName;
				}
			}
			return m_sName;
		}

		// read thru all children/own nodes/attributes of the passed node and initialize members
		public override void InitFromXML( XmlNode node, MTBCtrlIdent toCompare)
		{
			if(node == null)
				return;
			if (log.IsDebugEnabled) 
			{
				log.Debug("InitFromXML");
			}

			base.InitFromXML(node, toCompare);

			try
			{
				XmlNode no = node["ShortName1"];	
				if(no != null)
					m_ShortName1 = no.InnerXml;

				no = node["LongName"];		
				if(no != null)
					m_LongName = no.InnerXml;

				no = node["Features"];		
				if(no  != null)
					m_Features = (MTBReflectorFeatures)byte.Parse(no.InnerXml);
				
				BuildName();

				XmlNodeList xNL = node.SelectNodes("Area");
				// With no Area nodes the array is set to null and the comparison below still
				// runs.
				m_WavelengthAreas = (xNL.Count == 0) ? null : new MTBReflectorWavelengthArea[xNL.Count];

				int i = 0;
				foreach ( XmlNode x in xNL )
				{
					// If a child element is missing, the indexer returns null and the next call
					// throws, which ends up as a config file error. An empty element takes a
					// default instead: 0 for the low bounds and the beamsplitter, and 4095 for the
					// high bounds.
					string sVal = x["ExcitationLow"].InnerXml.Trim();
					short excLw = short.Parse(sVal.Length==0? "0": sVal);

					sVal = x["ExcitationHigh"].InnerXml.Trim();
					short excHi = short.Parse(sVal.Length == 0 ? "4095" : sVal);

					sVal = x["Beamsplitter"].InnerXml.Trim();
					short beamsplitter = short.Parse(sVal.Length == 0 ? "0" : sVal);

					sVal = x["EmissionLow"].InnerXml.Trim();
					short emsLw = short.Parse(sVal.Length == 0 ? "0" : sVal);

					sVal = x["EmissionHigh"].InnerXml.Trim();
					short emsHi = short.Parse(sVal.Length == 0 ? "4095" : sVal);

					MTBReflectorWavelengthArea wa = new MTBReflectorWavelengthArea(excLw, excHi, beamsplitter, emsLw, emsHi);
					m_WavelengthAreas[i++] = wa;		
				}
			}
			catch(Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					MTBExceptionCode.ErrConfigFile,
					ex,
					new Object[] {"Reflector \""+ Name + "\""}
				);
			}

			if (toCompare != null && !ConfigurationHasChanged)
			{
				MTBCtrlReflector re = (MTBCtrlReflector) toCompare;
				// A reflector with no areas leaves its array null and counts 0 areas.
				if (GetWavelengthAreaCount() != re.GetWavelengthAreaCount())
				{
					ConfigurationHasChanged = true;
					return;
				}
				for (int i = 0; i < GetWavelengthAreaCount(); i++)
				{
					if (m_WavelengthAreas[i] != re.m_WavelengthAreas[i])
					{
						ConfigurationHasChanged = true;
						return;
					}
				}
			}
		}

		public short GetWavelengthAreaCount()
		{
			if (m_WavelengthAreas == null)
			{
				return 0;
			}

 			return (short) m_WavelengthAreas.Length;
		}

		public IMTBReflectorWavelengthArea GetWavelengthArea(short index)
		{
			if (m_WavelengthAreas == null)
			{
				return null;
			}
			// When areas exist, an index out of range throws. When there are no areas, every index
			// returns null.
			return m_WavelengthAreas[index];
		}

		public MTBReflectorFeatures Features
		{
			get
			{
				return m_Features;
			}
		}
	}
}
