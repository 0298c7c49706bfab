using System;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Class to expose the interface <code>IMTBDichroicBeamSplitter</code> of the dichroic beamsplitter.
	/// </summary>
	public class MTBCtrlDichroicBeamSplitter
		: MTBCtrlChangerElement, IMTBDichroicBeamSplitter
	{
		#region --- Members ---
		/// <summary>
		/// One wavelength per Area child, in document order; null when there are none.
		/// </summary>
		protected MTBDichroicBeamSplitterWavelength[] m_Wavelengths;
		#endregion

		#region --- MTBCtrlChangerElement overrides ---
		/// <summary>
		/// Creates an instance of the <code>MTBCtrlDichroicBeamSplitter</code> class using changer and position of the element.
		/// </summary>
		/// <param name="changer">The changer that contains the element.</param>
		/// <param name="position">The position of the element within the changers model data.</param>
		public MTBCtrlDichroicBeamSplitter(MTBCtrlChanger changer, int position) : base(changer, position)
		{
			m_ElementType = "MTBDichroicBeamSplitter";
		}

		/// <summary>
		/// Initializes an instance of the <code>MTBCtrlDichroicBeamSplitter</code> class from configuration node.
		/// </summary>
		/// <param name="node">The dichroic beamsplitter config node.</param>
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
				m_Wavelengths = (nodeList.Count == 0) ? null : new MTBDichroicBeamSplitterWavelength[nodeList.Count];

				int i = 0;
				foreach (XmlNode child in nodeList)
				{
					// Each Area needs a Beamsplitter child; a missing one throws and is reported
					// as a config format error. An empty value is read as 0.
					string low = child["Beamsplitter"].InnerXml.Trim();
					MTBDichroicBeamSplitterWavelength wavelength = new MTBDichroicBeamSplitterWavelength(
						short.Parse(((low.Length == 0) ? "0" : low)));

					m_Wavelengths[i++] = wavelength;
				}
			}
			catch(Exception exc)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					MTBExceptionCode.ErrConfigFile, exc, "DichroicBeamSplitter \""+Name+"\"");
			}

			// in case of no previous model exists
			if(toCompare == null)
				return;

			// if any properties different
			if(ConfigurationHasChanged == false)
			{
				MTBCtrlDichroicBeamSplitter configDCM = (MTBCtrlDichroicBeamSplitter)toCompare;
				// A count difference marks the change before the element-wise loop, which relies
				// on equal lengths.
				if(GetWavelengthCount() != configDCM.GetWavelengthCount())
				{
					ConfigurationHasChanged = true;
					return;
				}

				for(int i=0; i < GetWavelengthCount(); i++)
				{
					// Without casts, != binds to the operator available for the static type
					// MTBDichroicBeamSplitterWavelength; if none is declared in its hierarchy,
					// references are compared.
					if(m_Wavelengths[i] != configDCM.m_Wavelengths[i])
					{
						ConfigurationHasChanged = true;
						return;
					}
				}
			}
		}
		#endregion

		#region --- IMTBDichroicBeamSplitter interface ---
		/// <summary>
		/// Gets the count of wavelength values that exist for the dichroic beamsplitter.
		/// </summary>
		/// <returns>
		/// Returns the count of wavelengths.
		/// </returns>
		public short GetWavelengthCount()
		{
			// 0 here means no Area children were configured.
			if (m_Wavelengths == null)
				return 0;

			return (short)m_Wavelengths.Length;
		}

		/// <summary>
		/// Gets the wavelengths of the dichroic beamsplitter for.
		/// </summary>
		/// <param name="index">The index of the wavelength that is requested.</param>
		/// <returns>
		/// The wavelengths of the dichroic beamsplitter.
		/// </returns>
		public IMTBDichroicBeamSplitterWavelength GetWavelength(short index)
		{
			if (m_Wavelengths == null)
				return null;

			// Not range-checked; an index outside 0..count-1 throws IndexOutOfRangeException.
			return m_Wavelengths[index];
		}

		#endregion
	}
}
