/*
 * Reads the immersion state for one changer position from its XML configuration node and exposes
 * it read-only through ImmersionState; InitFromXML also sets ConfigurationHasChanged when the
 * parsed state differs from that of the element it is compared with.
 */
using System;
using ZENLELIO.MTB.Api;

using System.Xml;

using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlImmersionState : MTBCtrlChangerElement, ZENLELIO.MTB.Api.IMTBImmersionState
	{
		protected ZENLELIO.MTB.Api.MTBImmersionState	m_ImmersionState;

		public MTBCtrlImmersionState(MTBCtrlChanger changer, int position)
			: base(changer, position)
		{
			m_ElementType = "MTBImmersionState";
		}



        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
			if (node == null) return;

			base.InitFromXML(node, toCompare);

			try
			{
				// A missing ImmersionState child makes the indexer return null, so this line
				// throws and the catch wraps it as a configuration-file error naming this element.
				string signalBlockXml = node["ImmersionState"].InnerXml;

				// An empty value skips parsing and keeps the field's current value.
				if (signalBlockXml.Length > 0)
				{
					m_ImmersionState = (ZENLELIO.MTB.Api.MTBImmersionState)System.Enum.Parse(
						typeof(ZENLELIO.MTB.Api.MTBImmersionState), signalBlockXml);
				}
			}
			catch (Exception e)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, new string[] { "ImmersionState \"" + this.Name + "\"" });
			}

			if (toCompare != null && ConfigurationHasChanged == false)
			{
				MTBCtrlImmersionState comparer = (MTBCtrlImmersionState)toCompare;
				if (m_ImmersionState != comparer.m_ImmersionState) ConfigurationHasChanged = true;
			}
		}

		#region IMTBImmersionState-Member

		public ZENLELIO.MTB.Api.MTBImmersionState ImmersionState
		{
			get {  return m_ImmersionState;  }
		}
		#endregion

    }
}
