using System;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Class to expose an excitation wavelength area of the excitation filter.
	/// </summary>
    public class MTBExcitationWavelengthArea
        : MTBWavelengthArea, IMTBExcitationWavelengthArea
    {
        #region --- Construction ---
		/// <summary>
		/// Creates an instance of the <code>MTBExcitationWavelengthArea</code> class using a low and high value of the wavelength area.
		/// </summary>
		/// <param name="excitationLow">The low value of wavelength area.</param>
		/// <param name="excitationHigh">The high value of wavelength area.</param>
        public MTBExcitationWavelengthArea(short excitationLow, short excitationHigh) : base(excitationLow, excitationHigh)
		{
        }
        #endregion

        #region --- IMTBExcitationWavelengthArea interface ---
		/// <summary>
		/// Gets the excitation low value of the wavelength area.
		/// </summary>
        public short ExcitationLow
        {
            get { return m_LowValue; }
        }

		/// <summary>
		/// Gets the excitation high value of the wavelength area.
		/// </summary>
		public short ExcitationHigh
        {
            get { return m_HighValue; }
        }
        #endregion
    }


    /// <summary>
	/// Class to expose the interface <code>IMTBExcitationFilter</code> of the excitation filter.
    /// </summary>
	public class MTBCtrlExcitationFilter
		: MTBCtrlChangerElement, IMTBExcitationFilter
	{
		#region --- Members ---
		/// <summary>
		/// One entry per Area child, in document order; null when the element has none.
		/// </summary>
		protected MTBExcitationWavelengthArea[] m_WavelengthAreas;
		#endregion

		#region --- MTBCtrlChangerElement overrides ---
		/// <summary>
		/// Creates an instance of the <code>MTBCtrlExcitationFilter</code> class using changer and position of the element.
		/// </summary>
		/// <param name="changer">The changer that contains the element.</param>
		/// <param name="position">The position of the element within the changers model data.</param>
		public MTBCtrlExcitationFilter(MTBCtrlChanger changer, int position)
			: base(changer, position)
		{
			m_ElementType = "MTBExcitationFilter";
		}

		/// <summary>
		/// Initializes an instance of the <code>MTBCtrlExcitationFilter</code> class from configuration node.
		/// </summary>
		/// <param name="node">The excitation filter config node.</param>
		/// <param name="toCompare">The same element standing in the previously cached config model or <code>null</code> if no previous cached config model exists.</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if(node == null)
				return;

			// initialize the base class members first
			base.InitFromXML(node, toCompare);

			try
			{
				XmlNodeList nodeList = node.SelectNodes("Area");
				// Without Area children the array is set to null and the cached-model comparison
				// still runs.
				m_WavelengthAreas = (nodeList.Count == 0) ? null : new MTBExcitationWavelengthArea[nodeList.Count];

				int i = 0;
				foreach (XmlNode child in nodeList)
				{
					// A missing ExcitationLow child makes the indexer return null; the exception
					// that follows is reported as a config format error.
					string low = child["ExcitationLow"].InnerXml.Trim();
					// Empty means 0. Non-numeric text or a value outside -32768..32767 makes
					// short.Parse throw, reported the same way.
					short excitationlow = short.Parse(((low.Length == 0) ? "0" : low));

					string high = child["ExcitationHigh"].InnerXml.Trim();
					// Empty means 4095, so an area with both bounds empty spans 0 to 4095.
					short excitationhigh = short.Parse(((high.Length == 0) ? "4095" : high));

					MTBExcitationWavelengthArea wavelengthArea = new MTBExcitationWavelengthArea(excitationlow,
																								 excitationhigh);
					m_WavelengthAreas[i++] = wavelengthArea;
				}
			}
			catch(Exception exc)
			{
				// Any lookup or parse failure above is rethrown as a config format error naming
				// this element, with the original as inner exception.
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					MTBExceptionCode.ErrConfigFile, exc, "ExcitationFilter \""+Name+"\"");
			}

			// in case of no previous model exists
			if(toCompare == null)
				return;

			// if any properties different
			if(ConfigurationHasChanged == false)
			{
				MTBCtrlExcitationFilter configMTF = (MTBCtrlExcitationFilter)toCompare;
				// A count difference already marks the change; the element-wise loop below relies
				// on equal lengths.
				if (GetWavelengthAreaCount() != configMTF.GetWavelengthAreaCount() )
				{
					ConfigurationHasChanged = true;
					return;
				}

                for(int i=0; i < GetWavelengthAreaCount(); i++)
                {
                    // Operators are chosen by static type, so the casts make != use the inequality
                    // of MTBWavelengthArea.
                    if ((MTBWavelengthArea)m_WavelengthAreas[i] != (MTBWavelengthArea)configMTF.m_WavelengthAreas[i])
                    {
                        ConfigurationHasChanged = true;
                        return;
                    }
                }
			}
		}
		#endregion

		#region --- IMTBExcitationFilter interface ---
		/// <summary>
		/// Gets the count of wavelength area values that exist for the excitation filter.
		/// </summary>
		/// <returns>
		/// Returns the count of wavelength areas.
		/// </returns>
		public short GetWavelengthAreaCount()
		{
			// 0 here means no Area children were configured.
			if (m_WavelengthAreas == null)
				return 0;

			return (short)m_WavelengthAreas.Length;
		}

		/// <summary>
        /// Gets the wavelength area values of the excitation filter for.
		/// </summary>
		/// <param name="index">The index of the wavelength area that is requested.</param>
		/// <returns>
        /// The wavelength area values of the excitation filter.
		/// </returns>
		public IMTBExcitationWavelengthArea GetWavelengthArea(short index)
		{
			if (m_WavelengthAreas == null)
				return null;

			// Not range-checked; an index outside 0..count-1 throws IndexOutOfRangeException.
			return m_WavelengthAreas[index];
		}

		#endregion
	}
}
