using System;
using System.Xml;
using System.Globalization;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Class to expose a transmission wavelength area of the spectral influencer.
	/// </summary>
    public class MTBTransmissionWavelengthArea
        : MTBWavelengthArea, IMTBTransmissionWavelengthArea
    {
        #region --- Construction ---
		/// <summary>
		/// Creates an instance of the <code>MTBTransmissionWavelengthArea</code> class using a low and high value of the wavelength area.
		/// </summary>
		/// <param name="transmissionLow">The low value of wavelength area.</param>
		/// <param name="transmissionHigh">The high value of wavelength area.</param>
		/// <param name="efficiency">The efficiency of this transmission wavelength area.</param>
        public MTBTransmissionWavelengthArea(short transmissionLow, short transmissionHigh, double efficiency)
            : base(transmissionLow, transmissionHigh, efficiency)
		{
        }
        #endregion

        #region --- IMTBTransmissionWavelengthArea interface ---
		/// <summary>
		/// Gets the transmission low value of the wavelength area.
		/// </summary>
        public short TransmissionLow
        {
            get { return m_LowValue; }
        }

		/// <summary>
		/// Gets the transmission high value of the wavelength area.
		/// </summary>
		public short TransmissionHigh
        {
            get { return m_HighValue; }
        }

		/// <summary>
		/// Gets the efficiency of the transmission wavelength area.
		/// </summary>
		public double Efficiency
		{
			get { return m_Efficiency; }
		}
        #endregion
    }

	/// <summary>
	/// Class to expose a reflection wavelength area of the spectral influencer.
	/// </summary>
	public class MTBReflectionWavelengthArea
		: MTBWavelengthArea, IMTBReflectionWavelengthArea
	{
		#region --- Construction ---
		/// <summary>
		/// Creates an instance of the <code>MTBReflectionWavelengthArea</code> class using a low and high value of the wavelength area.
		/// </summary>
		/// <param name="reflectionLow">The low value of wavelength area.</param>
		/// <param name="reflectionHigh">The high value of wavelength area.</param>
		/// <param name="efficiency">The efficiency of this reflection wavelength area.</param>
		public MTBReflectionWavelengthArea(short reflectionLow, short reflectionHigh, double efficiency)
			: base(reflectionLow, reflectionHigh, efficiency)
		{
		}
		#endregion

		#region --- IMTBReflectionWavelengthArea interface ---
		/// <summary>
		/// Gets the reflection low value of the wavelength area.
		/// </summary>
		public short ReflectionLow
		{
			get { return m_LowValue; }
		}

		/// <summary>
		/// Gets the reflection high value of the wavelength area.
		/// </summary>
		public short ReflectionHigh
		{
			get { return m_HighValue; }
		}

		/// <summary>
		/// Gets the efficiency of the reflection wavelength area.
		/// </summary>
		public double Efficiency
		{
			get { return m_Efficiency; }
		}
		#endregion
	}

	/// <summary>
	/// Class to expose a block wavelength area of the spectral influencer.
	/// </summary>
	public class MTBBlockWavelengthArea
		: MTBWavelengthArea, IMTBBlockWavelengthArea
	{
		#region --- Construction ---
		/// <summary>
		/// Creates an instance of the <code>MTBBlockWavelengthArea</code> class using a low and high value of the wavelength area.
		/// </summary>
		/// <param name="blockLow">The low value of wavelength area.</param>
		/// <param name="blockHigh">The high value of wavelength area.</param>
		/// <param name="efficiency">The efficiency of this block wavelength area.</param>
		public MTBBlockWavelengthArea(short blockLow, short blockHigh, double efficiency)
			: base(blockLow, blockHigh, efficiency)
		{
		}
		#endregion

		#region --- IMTBBlockWavelengthArea interface ---
		/// <summary>
		/// Gets the block low value of the wavelength area.
		/// </summary>
		public short BlockLow
		{
			get { return m_LowValue; }
		}

		/// <summary>
		/// Gets the block high value of the wavelength area.
		/// </summary>
		public short BlockHigh
		{
			get { return m_HighValue; }
		}

		/// <summary>
		/// Gets the efficiency of the block wavelength area.
		/// </summary>
		public double Efficiency
		{
			get { return m_Efficiency; }
		}
		#endregion
	}

    /// <summary>
	/// Class to expose the interface <code>IMTBSpectralInfluencer</code> of the spectral influencer.
    /// </summary>
	public class MTBCtrlSpectralInfluencer
		: MTBCtrlChangerElement, IMTBSpectralInfluencer
	{
		#region --- Members ---
		/// <summary>
		/// Each array holds one entry per matching child, in document order, and stays null when
		/// that child kind is absent.
		/// </summary>
		protected MTBTransmissionWavelengthArea[] m_TransmissionWavelengthAreas;
		protected MTBReflectionWavelengthArea[] m_ReflectionWavelengthAreas;
		protected MTBBlockWavelengthArea[] m_BlockWavelengthAreas;
		/// <summary>
		/// Keeps the enum's zero value when the Features text is empty.
		/// </summary>
		protected MTBSpectralInfluencerFeatures m_Features;
		/// <summary>
		/// Null until a non-empty OrderNo child is read.
		/// </summary>
		private string m_OrderNumber;
		#endregion

		#region --- MTBCtrlChangerElement overrides ---
		/// <summary>
		/// Creates an instance of the <code>MTBCtrlSpectralInfluencer</code> class using changer and position of the element.
		/// </summary>
		/// <param name="changer">The changer that contains the element.</param>
		/// <param name="position">The position of the element within the changers model data.</param>
		public MTBCtrlSpectralInfluencer(MTBCtrlChanger changer, int position)
			: base(changer, position)
		{
			m_ElementType = "MTBSpectralInfluencer";
		}

		/// <summary>
		/// Initializes an instance of the <code>MTBCtrlSpectralInfluencer</code> class from configuration node.
		/// </summary>
		/// <param name="node">The spectral influencer config node.</param>
		/// <param name="toCompare">The same element standing in the previously cached config model or <code>null</code> if no previous cached config model exists.</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;

			// initialize the base class members first
			base.InitFromXML(node, toCompare);

			try
			{
				string tmp;

				XmlNodeList nodeList;
				nodeList = node.SelectNodes("Transmission");
				// Transmission, Reflection and Block children are read the same way; a kind with
				// no children leaves its array untouched.
				if (nodeList.Count != 0)
				{
					m_TransmissionWavelengthAreas = new MTBTransmissionWavelengthArea[nodeList.Count];

					int i = 0;
					foreach (XmlNode child in nodeList)
					{
						// Low, High and Efficiency are attributes here, not child elements; a
						// missing attribute yields null, and the exception is reported as a config
						// format error.
						tmp = child.Attributes["Low"].InnerXml.Trim();
						short transmissionlow = short.Parse(((tmp.Length == 0) ? "0" : tmp));

						tmp = child.Attributes["High"].InnerXml.Trim();
						// Empty High means 4095 and empty Low means 0, so an area with both empty
						// spans 0 to 4095.
						short transmissionhigh = short.Parse(((tmp.Length == 0) ? "4095" : tmp));

						tmp = child.Attributes["Efficiency"].InnerXml.Trim();
						// An empty Efficiency becomes -1. The invariant culture makes "0.85" parse
						// as 0.85 on any system locale.
						double efficiency = double.Parse(((tmp.Length == 0) ? "-1" : tmp), CultureInfo.InvariantCulture);

						MTBTransmissionWavelengthArea wavelengthArea = new MTBTransmissionWavelengthArea(transmissionlow,
																										 transmissionhigh,
																										 efficiency);
						m_TransmissionWavelengthAreas[i++] = wavelengthArea;
					}
				}

				nodeList = node.SelectNodes("Reflection");
				if (nodeList.Count != 0)
				{
					m_ReflectionWavelengthAreas = new MTBReflectionWavelengthArea[nodeList.Count];

					int i = 0;
					foreach (XmlNode child in nodeList)
					{
						tmp = child.Attributes["Low"].InnerXml.Trim();
						short reflectionlow = short.Parse(((tmp.Length == 0) ? "0" : tmp));

						tmp = child.Attributes["High"].InnerXml.Trim();
						short reflectionhigh = short.Parse(((tmp.Length == 0) ? "4095" : tmp));

						tmp = child.Attributes["Efficiency"].InnerXml.Trim();
						double efficiency = double.Parse(((tmp.Length == 0) ? "-1" : tmp), CultureInfo.InvariantCulture);

						MTBReflectionWavelengthArea wavelengthArea = new MTBReflectionWavelengthArea(reflectionlow,
																									 reflectionhigh,
																									 efficiency);
						m_ReflectionWavelengthAreas[i++] = wavelengthArea;
					}
				}

				nodeList = node.SelectNodes("Block");
				if (nodeList.Count != 0)
				{
					m_BlockWavelengthAreas = new MTBBlockWavelengthArea[nodeList.Count];

					int i = 0;
					foreach (XmlNode child in nodeList)
					{
						tmp = child.Attributes["Low"].InnerXml.Trim();
						short blocklow = short.Parse(((tmp.Length == 0) ? "0" : tmp));

						tmp = child.Attributes["High"].InnerXml.Trim();
						short blockhigh = short.Parse(((tmp.Length == 0) ? "4095" : tmp));

						tmp = child.Attributes["Efficiency"].InnerXml.Trim();
						double efficiency = double.Parse(((tmp.Length == 0) ? "-1" : tmp), CultureInfo.InvariantCulture);

						MTBBlockWavelengthArea wavelengthArea = new MTBBlockWavelengthArea(blocklow,
																						   blockhigh,
																						   efficiency);
						m_BlockWavelengthAreas[i++] = wavelengthArea;
					}
				}

				// A missing Features child throws here, so the child is required even though its
				// text may be empty.
				tmp = node["Features"].InnerXml;
				if (String.IsNullOrEmpty(tmp) == false)
				{
					MTBSpectralInfluencerFeatures features;
					// Trailing spaces and commas are cut, so a list ending in ", " parses like the
					// same list without it. Matching ignores case, comma-separated names combine,
					// and text that matches no member gives NONE instead of a config error.
					if (Enum.TryParse(tmp.TrimEnd(' ', ','), true, out features))
						m_Features = features;
					else
						m_Features = MTBSpectralInfluencerFeatures.NONE;
				}

				// OrderNo is likewise required as a child; empty text keeps the current value,
				// null on a new instance.
				tmp = node["OrderNo"].InnerXml;
				if (String.IsNullOrEmpty(tmp) == false)
					m_OrderNumber = tmp;
			}
			catch (Exception exc)
			{
				// Any failure above, including a missing child or attribute, is rethrown as a
				// config format error naming this element.
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					MTBExceptionCode.ErrConfigFile, exc, "SpectralInfluencer \""+Name+"\"");
			}

			// in case of no previous model exists
			if(toCompare == null)
				return;

			// if any properties different
			if(ConfigurationHasChanged == false)
			{
				MTBCtrlSpectralInfluencer configMAC = (MTBCtrlSpectralInfluencer)toCompare;
				// A count difference in any group, a different feature value or a different order
				// number marks the change; string != compares text, so two null order numbers are
				// equal.
				if (GetTransmissionWavelengthAreaCount() != configMAC.GetTransmissionWavelengthAreaCount()
					|| GetReflectionWavelengthAreaCount() != configMAC.GetReflectionWavelengthAreaCount()
					|| GetBlockWavelengthAreaCount() != configMAC.GetBlockWavelengthAreaCount()
					|| m_Features != configMAC.m_Features
					|| m_OrderNumber != configMAC.m_OrderNumber)
				{
					ConfigurationHasChanged = true;
				}
				// Each element-wise loop runs only while no change has been found; break leaves
				// just the current loop, and the flag skips the remaining ones.
				if (ConfigurationHasChanged == false)
				{
					for (int i = 0; i < GetTransmissionWavelengthAreaCount(); i++)
					{
						// No casts here, so != binds to the operator available for the static type
						// MTBTransmissionWavelengthArea.
						if (m_TransmissionWavelengthAreas[i] != configMAC.m_TransmissionWavelengthAreas[i])
						{
							ConfigurationHasChanged = true;
							break;
						}
					}
				}
				if (ConfigurationHasChanged == false)
				{
					for (int i = 0; i < GetReflectionWavelengthAreaCount(); i++)
					{
						if (m_ReflectionWavelengthAreas[i] != configMAC.m_ReflectionWavelengthAreas[i])
						{
							ConfigurationHasChanged = true;
							break;
						}
					}
				}
				if (ConfigurationHasChanged == false)
				{
					for (int i = 0; i < GetBlockWavelengthAreaCount(); i++)
					{
						if (m_BlockWavelengthAreas[i] != configMAC.m_BlockWavelengthAreas[i])
						{
							ConfigurationHasChanged = true;
							break;
						}
					}
				}
			}
		}
		#endregion

		#region --- IMTBSpectralInfluencer interface ---
		/// <summary>
		/// Gets the count of transmission wavelength area values that exist for the spectral influencer.
		/// </summary>
		/// <returns>
		/// Returns the count of transmission wavelength areas.
		/// </returns>
		public short GetTransmissionWavelengthAreaCount()
		{
			// 0 here means no Transmission children were configured.
			if (m_TransmissionWavelengthAreas == null)
				return 0;

			return (short)m_TransmissionWavelengthAreas.Length;
		}

		/// <summary>
		/// Gets the transmission wavelength area values of the spectral influencer for.
		/// </summary>
		/// <param name="index">The index of the transmission wavelength area that is requested.</param>
		/// <returns>
		/// The transmission wavelength area values of the spectral influencer.
		/// </returns>
		public IMTBTransmissionWavelengthArea GetTransmissionWavelengthArea(short index)
		{
			if (m_TransmissionWavelengthAreas == null)
				return null;

			// Not range-checked; an index outside 0..count-1 throws IndexOutOfRangeException.
			return m_TransmissionWavelengthAreas[index];
		}

		/// <summary>
		/// Gets the count of reflection wavelength area values that exist for the spectral influencer.
		/// </summary>
		/// <returns>
		/// Returns the count of reflection wavelength areas.
		/// </returns>
		public short GetReflectionWavelengthAreaCount()
		{
			// 0 here means no Reflection children were configured.
			if (m_ReflectionWavelengthAreas == null)
				return 0;

			return (short)m_ReflectionWavelengthAreas.Length;
		}

		/// <summary>
		/// Gets the reflection wavelength area values of the spectral influencer for.
		/// </summary>
		/// <param name="index">The index of the reflection wavelength area that is requested.</param>
		/// <returns>
		/// The reflection wavelength area values of the spectral influencer.
		/// </returns>
		public IMTBReflectionWavelengthArea GetReflectionWavelengthArea(short index)
		{
			// Same range rule as for transmission areas.
			if (m_ReflectionWavelengthAreas == null)
				return null;

			return m_ReflectionWavelengthAreas[index];
		}

		/// <summary>
		/// Gets the count of block wavelength area values that exist for the spectral influencer.
		/// </summary>
		/// <returns>
		/// Returns the count of block wavelength areas.
		/// </returns>
		public short GetBlockWavelengthAreaCount()
		{
			// 0 here means no Block children were configured.
			if (m_BlockWavelengthAreas == null)
				return 0;

			return (short)m_BlockWavelengthAreas.Length;
		}

		/// <summary>
		/// Gets the block wavelength area values of the spectral influencer for.
		/// </summary>
		/// <param name="index">The index of the block wavelength area that is requested.</param>
		/// <returns>
		/// The block wavelength area values of the spectral influencer.
		/// </returns>
		public IMTBBlockWavelengthArea GetBlockWavelengthArea(short index)
		{
			// Same range rule as for transmission areas.
			if (m_BlockWavelengthAreas == null)
				return null;

			return m_BlockWavelengthAreas[index];
		}

		/// <summary>
		/// Gets the features of the spectral influencer.
		/// </summary>
		public MTBSpectralInfluencerFeatures Features
		{
			get { return m_Features; }
		}

		/// <summary>
		/// Gets the order number of the component.
		/// </summary>
		public string OrderNumber
		{
			// Null when no non-empty OrderNo was read.
			get { return m_OrderNumber; }
		}

		#endregion
	}
}
