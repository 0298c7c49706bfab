using System;
using System.Xml;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// For Internal use only.
	/// </summary>
	public class MTBCtrlBeamCombiner : MTBCtrlComponent, IMTBBeamCombiner
	{
		#region Protected Members

		// from configuration file
		protected Int16 m_Wavelength = 0;


		#endregion

		#region MTB Logger

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
			System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		// constructor / destructor
		public MTBCtrlBeamCombiner(MTBCtrlDevice device)
			: base(device)
		{
		}

		#region Helper methods for initialization and release

		/// <summary>
		/// Needed configuration data is retrieved from the configuration file
		/// </summary>
		/// <param name="node">XML child node delegated to this MTBCtrlBeamCombiner by parent</param>
		/// <param name="toCompare">For Internal use only</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			// A null node leaves the wavelength at its default of 0 and skips the change check.
			if (node == null)
				return;

			if (log.IsDebugEnabled)
				log.Debug("InitFromXML");

			base.InitFromXML(node, toCompare);

			try
			{
				XmlNode childNode;

				// get child node <Wavelength>
				childNode = node["Wavelength"];
				if (childNode != null)
				{
					// Int16.Parse throws on empty text, non-numeric text or values outside
					// -32768..32767. The catch below turns that into a configuration-file error.
					m_Wavelength = Int16.Parse(childNode.InnerXml);
					// Negative wavelengths are clamped to 0, so a configured "-5" reads back as 0.
					if (m_Wavelength < 0)
						m_Wavelength = 0;
				}
			}
			catch (Exception exp)
			{
				// configuration file error
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					MTBExceptionCode.ErrConfigFile, exp,
					new Object[] { "BeamCombiner \"" + Name + "\"" });
			}

			// Once another part of this component has flagged a change, the wavelength comparison
			// is skipped.
			if ((toCompare != null) && !ConfigurationHasChanged)
			{
				// The cast throws InvalidCastException if toCompare is not a beam combiner. This
				// happens outside the try, so it is not wrapped as a configuration error.
				MTBCtrlBeamCombiner obj = (MTBCtrlBeamCombiner)toCompare;
				if (m_Wavelength != obj.m_Wavelength)
					ConfigurationHasChanged = true;
			}
		}

		#endregion


		#region Implementation of IMTBBeamCombiner

		//---------------------------------------------------------------------
		// Interface IMTBBeamCombiner

		public Int16 Wavelength
		{
			get { return (m_Wavelength); }
		}

		#endregion
	}
}
