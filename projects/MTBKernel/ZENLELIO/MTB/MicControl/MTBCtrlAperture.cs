using System;
using System.Xml;
using System.Globalization;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Class to expose the interface <code>IMTBAperture</code> of the aperture.
	/// </summary>
	public class MTBCtrlAperture
		: MTBCtrlChangerElement, IMTBAperture
	{
		#region --- Members ---
		/// <summary>
		/// Stays 0 unless a non-empty Diameter child is present.
		/// </summary>
		protected double m_Diameter;
		#endregion

		#region --- MTBCtrlChangerElement overrides ---
		/// <summary>
		/// Creates an instance of the <code>MTBCtrlAperture</code> class using changer and position of the element.
		/// </summary>
		/// <param name="changer">The changer that contains the element.</param>
		/// <param name="position">The position of the element within the changers model data.</param>
		public MTBCtrlAperture(MTBCtrlChanger changer, int position) : base(changer, position)
		{
			m_ElementType = "MTBAperture";
			m_Diameter = 0;
		}

		/// <summary>
		/// Initializes an instance of the <code>MTBCtrlAperture</code> class from configuration node.
		/// </summary>
		/// <param name="node">The aperture config node.</param>
		/// <param name="toCompare">The same element standing in the previously cached config model or <code>null</code> if no previous cached config model exists.</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if(node == null)
				return;

			// initialize the base class members first
			base.InitFromXML(node, toCompare);

			try
			{
				// A missing Diameter child makes the indexer return null and the access throws,
				// which is reported as a config format error.
				string diameter = node["Diameter"].InnerXml;
				// Only an empty value keeps 0; whitespace-only text is not empty and fails to
				// parse. The invariant culture makes "1.5" read as 1.5 whatever the system locale.
				if (diameter.Length != 0)
					m_Diameter = double.Parse(diameter, CultureInfo.InvariantCulture);
			}
			catch(Exception exc)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					MTBExceptionCode.ErrConfigFile, exc, "Aperture \""+Name+"\"");
			}

			// in case of no previous model exists
			if(toCompare == null)
				return;

			// if any properties different
			if(ConfigurationHasChanged == false)
			{
				MTBCtrlAperture configAper = (MTBCtrlAperture)toCompare;
				// Compares parsed values exactly: "1.50" and "1.5" count as unchanged, any other
				// difference in value marks the change.
				if(m_Diameter != configAper.m_Diameter)
				{
					ConfigurationHasChanged = true;
				}
			}
		}
		#endregion

		#region --- IMTBAperture interface ---
		/// <summary>
		/// Gets the diameter of the aperture.
		/// </summary>
		public double Diameter
		{
			get { return m_Diameter; }
		}
		#endregion
	}

	/// <summary>
	/// There is no InitFromXML override here, so LinesPerMM starts at 0, is written only through
	/// the setter, and this class adds nothing to the cached-model comparison.
	/// </summary>
	public class MTBCtrlApoTomeGrid
		: MTBCtrlChangerElement, IMTBApoTomeGrid
	{
		#region --- Members ---
		protected double m_LinesPerMM;
		#endregion

		#region --- MTBCtrlChangerElement overrides ---
		/// <summary>
		/// Creates an instance of the <code>MTBCtrlApoTomeGrid</code> class using changer and position of the element.
		/// </summary>
		/// <param name="changer">The changer that contains the element.</param>
		/// <param name="position">The position of the element within the changers model data.</param>
		public MTBCtrlApoTomeGrid(MTBCtrlChanger changer, int position)
			: base(changer, position)
		{
			m_ElementType = "MTBApoTomeGrid";
			m_LinesPerMM = 0;
		}
		#endregion

		#region --- IMTBApoTomeGrid interface ---
		/// <summary>
		/// Gets or sets the lines per millimeter of the grid.
		/// </summary>
		public double LinesPerMM
		{
			get { return m_LinesPerMM; }
			set { m_LinesPerMM = value; }
		}
		#endregion
	}
}
