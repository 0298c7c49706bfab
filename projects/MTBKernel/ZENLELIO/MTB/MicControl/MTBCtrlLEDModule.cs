/*
 * Reads one changer position's LED wavelength from its XML node as a short, wrapping any read or
 * parse failure in a configuration-file error, and flags ConfigurationHasChanged when the
 * wavelength differs from the compared element's.
 */
using System;

using ZENLELIO.MTB.Api;

using System.Xml;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlLEDModule : MTBCtrlChangerElement, ZENLELIO.MTB.Api.IMTBLEDModule
	{
		public MTBCtrlLEDModule(MTBCtrlChanger changer, int position)
			: base(changer, position)
		{
			m_ElementType = "MTBLEDModule";
		}


        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
			if (node == null) return;

			base.InitFromXML(node, toCompare);

			try
			{
				string wl = node["Wavelength"].InnerXml.Trim();
				// Blank text becomes 0; otherwise short.Parse needs an integer in -32768..32767,
				// so " 470 " gives 470 while "70000" throws and is wrapped.
				m_Wavelength = short.Parse(wl.Length == 0 ? "0" : wl);
			}
			catch (Exception e)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, new string[] { "LEDModule \"" + this.Name + "\"" });
			}
			if ((toCompare != null) && (ConfigurationHasChanged == false))
			{
				MTBCtrlLEDModule comparer = (MTBCtrlLEDModule)toCompare;
				if (m_Wavelength != comparer.m_Wavelength)
					ConfigurationHasChanged = true;
			}
		}

		#region IMTBLEDModul-Member
		private short m_Wavelength;
		public short Wavelength
		{
			get { return m_Wavelength; }
		}
		#endregion

    }
}
