using System;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Class to expose an emission wavelength area of the emission filter.
	/// </summary>
    public class MTBEmissionWavelengthArea
        : MTBWavelengthArea, IMTBEmissionWavelengthArea
    {
        #region --- Construction ---
		/// <summary>
		/// Creates an instance of the <code>MTBEmissionWavelengthArea</code> class using a low and high value of the wavelength area.
		/// </summary>
		/// <param name="emissionLow">The low value of wavelength area.</param>
		/// <param name="emissionHigh">The high value of wavelength area.</param>
        public MTBEmissionWavelengthArea(short emissionLow, short emissionHigh) : base(emissionLow, emissionHigh)
		{
        }
        #endregion

        #region --- IMTBEmissionWavelengthArea interface ---
		/// <summary>
		/// Gets the emission low value of the wavelength area.
		/// </summary>
        public short EmissionLow
        {
            get { return m_LowValue; }
        }

		/// <summary>
		/// Gets the emission high value of the wavelength area.
		/// </summary>
		public short EmissionHigh
		{
			get { return m_HighValue; }
		}
        #endregion
    }

    /// <summary>
	/// Class to expose the interface <code>IMTBEmissionFilter</code> of the emission filter.
    /// </summary>
	public class MTBCtrlEmissionFilter
		: MTBCtrlChangerElement, IMTBEmissionFilter
	{
		#region --- Members ---
		/// <summary>
		/// Holds one entry per Area child, in document order; stays null when the element has no
		/// Area children.
		/// </summary>
		protected MTBEmissionWavelengthArea[] m_WavelengthAreas;
		#endregion

		#region --- MTBCtrlChangerElement overrides ---
		/// <summary>
		/// Creates an instance of the <code>MTBCtrlEmissionFilter</code> class using changer and position of the element.
		/// </summary>
		/// <param name="changer">The changer that contains the element.</param>
		/// <param name="position">The position of the element within the changers model data.</param>
		public MTBCtrlEmissionFilter(MTBCtrlChanger changer, int position)
			: base(changer, position)
		{
			m_ElementType = "MTBEmissionFilter";
		}

		/// <summary>
		/// Initializes an instance of the <code>MTBCtrlEmissionFilter</code> class from configuration node.
		/// </summary>
		/// <param name="node">The emission filter config node.</param>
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
				// Without Area children the array is set to null and the comparison with the
				// cached model still runs.
				m_WavelengthAreas = (nodeList.Count == 0) ? null : new MTBEmissionWavelengthArea[nodeList.Count];

				int i = 0;
				foreach (XmlNode child in nodeList)
				{
					// A missing EmissionLow child makes the indexer return null; the exception
					// that follows is reported as a config format error by the catch below.
					string low = child["EmissionLow"].InnerXml.Trim();
					// An empty value means 0. Non-numeric text or a value outside -32768..32767
					// makes short.Parse throw, reported the same way.
					short emissionlow = short.Parse(((low.Length == 0) ? "0" : low));

					string high = child["EmissionHigh"].InnerXml.Trim();
					// An empty high bound means 4095, so an area with both bounds empty spans 0 to
					// 4095.
					short emissionhigh = short.Parse(((high.Length == 0) ? "4095" : high));

					MTBEmissionWavelengthArea wavelengthArea = new MTBEmissionWavelengthArea(emissionlow,
																							 emissionhigh);
					m_WavelengthAreas[i++] = wavelengthArea;
				}
			}
			catch(Exception exc)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					MTBExceptionCode.ErrConfigFile, exc, "EmissionFilter \""+Name+"\"");
			}

			// in case of no previous model exists
			if(toCompare == null)
				return;

			// if any properties different
			if(ConfigurationHasChanged == false)
			{
				MTBCtrlEmissionFilter configMTF = (MTBCtrlEmissionFilter)toCompare;
				// A different number of areas already marks the change; the element-wise loop
				// below relies on equal lengths.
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

		#region --- IMTBEmissionFilter interface ---
		/// <summary>
		/// Gets the count of wavelength area values that exist for the emission filter.
		/// </summary>
		/// <returns>
		/// Returns the count of wavelength areas.
		/// </returns>
		public short GetWavelengthAreaCount()
		{
			// A filter configured without Area children reports 0 areas.
			if (m_WavelengthAreas == null)
				return 0;

			return (short)m_WavelengthAreas.Length;
		}

		/// <summary>
		/// Gets the wavelength area values of the emission filter for.
		/// </summary>
		/// <param name="index">The index of the wavelength area that is requested.</param>
		/// <returns>
		/// The wavelength area values of the emission filter.
		/// </returns>
		public IMTBEmissionWavelengthArea GetWavelengthArea(short index)
		{
			if (m_WavelengthAreas == null)
				return null;

			// Not range-checked; an index outside 0..count-1 throws IndexOutOfRangeException.
			return m_WavelengthAreas[index];
		}

		#endregion
	}
}
