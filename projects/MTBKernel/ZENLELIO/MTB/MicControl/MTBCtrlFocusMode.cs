using System;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Class to expose the interface <code>IMTBFocusMode</code> of the focus mode.
	/// </summary>
	public class MTBCtrlFocusMode
		: MTBCtrlChangerElement, IMTBFocusMode
	{
		#region --- Members ---
		/// <summary>
		/// Conventional unless a non-empty FocusMode child names another member.
		/// </summary>
		protected MTBFocusMode m_FocusMode;
		#endregion

		#region --- MTBCtrlChangerElement overrides ---
		/// <summary>
		/// Creates an instance of the <code>MTBCtrlFocusMode</code> class using changer and position of the element.
		/// </summary>
		/// <param name="changer">The changer that contains the element.</param>
		/// <param name="position">The position of the element within the changers model data.</param>
		public MTBCtrlFocusMode(MTBCtrlChanger changer, int position) : base(changer, position)
		{
			m_ElementType = "MTBFocusMode";
			m_FocusMode = MTBFocusMode.Conventional;
		}

		/// <summary>
		/// Initializes an instance of the <code>MTBCtrlFocusMode</code> class from configuration node.
		/// </summary>
		/// <param name="node">The focus mode config node.</param>
		/// <param name="toCompare">The same element standing in the previously cached config model or <code>null</code> if no previous cached config model exists.</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if(node == null)
				return;

			// initialize the base class members first
			base.InitFromXML(node, toCompare);

			try
			{
				// A missing FocusMode child throws and is reported as a config format error; an
				// empty one keeps Conventional.
				string tmp = node["FocusMode"].InnerXml;
				// Parsing ignores case, but unlike the spectral influencer features, an unknown
				// name throws here and becomes a config format error instead of falling back to a
				// default.
				if (tmp.Length != 0)
					m_FocusMode = (MTBFocusMode)Enum.Parse(typeof(MTBFocusMode), tmp, true);
			}
			catch(Exception exc)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					MTBExceptionCode.ErrConfigFile, exc, "FocusMode \""+Name+"\"");
			}

			// in case of no previous model exists
			if(toCompare == null)
				return;

			// if any properties different
			if(ConfigurationHasChanged == false)
			{
				MTBCtrlFocusMode configFOM = (MTBCtrlFocusMode)toCompare;
				// Enum values compare by value, so only a different mode marks the change.
				if(m_FocusMode != configFOM.m_FocusMode )
				{
					ConfigurationHasChanged = true;
				}
			}
		}
		#endregion

		#region --- IMTBFocusMode interface ---
		/// <summary>
		/// Gets the focus mode.
		/// </summary>
		public MTBFocusMode FocusMode
		{
			get { return m_FocusMode; }
		}
		#endregion
	}

	/// <summary>
	/// Class to expose the interface <code>IMTBOnOffState</code> of the onoff state.
	/// </summary>
	public class MTBCtrlOnOffState
		: MTBCtrlBoolState, IMTBOnOffState
	{
		#region --- MTBCtrlChangerElement overrides ---
		/// <summary>
		/// Creates an instance of the <code>MTBCtrlOnOffState</code> class using changer and position of the element.
		/// </summary>
		/// <param name="changer">The changer that contains the element.</param>
		/// <param name="position">The position of the element within the changers model data.</param>
		public MTBCtrlOnOffState(MTBCtrlChanger changer, int position)
			: base(changer, position)
		{
			// This class parses nothing itself; its flag is m_State from MTBCtrlBoolState, exposed
			// as OnOff.
			m_ElementType = "MTBOnOffState";
		}
		#endregion

		#region --- IMTBOnOffState interface ---
		/// <summary>
		/// Gets the OnOff flag.
		/// </summary>
		public bool OnOff
		{
			get { return m_State; }
		}
		#endregion
	}

	/// <summary>
	/// Class to expose the interface <code>IMTBInOutState</code> of the inout state.
	/// </summary>
	public class MTBCtrlInOutState
		: MTBCtrlBoolState, IMTBInOutState
	{
		#region --- MTBCtrlChangerElement overrides ---
		/// <summary>
		/// Creates an instance of the <code>MTBCtrlInOutState</code> class using changer and position of the element.
		/// </summary>
		/// <param name="changer">The changer that contains the element.</param>
		/// <param name="position">The position of the element within the changers model data.</param>
		public MTBCtrlInOutState(MTBCtrlChanger changer, int position)
			: base(changer, position)
		{
			// This class parses nothing itself; its flag is m_State from MTBCtrlBoolState, exposed
			// as InOut.
			m_ElementType = "MTBInOutState";
		}
		#endregion

		#region --- IMTBInOutState interface ---
		/// <summary>
		/// Gets the InOut flag.
		/// </summary>
		public bool InOut
		{
			get { return m_State; }
		}
		#endregion
	}

	/// <summary>
	/// Class to expose the interface <code>IMTBOpenClosedState</code> of the openclosed state.
	/// </summary>
	public class MTBCtrlOpenClosedState
		: MTBCtrlBoolState, IMTBOpenClosedState
	{
		#region --- MTBCtrlChangerElement overrides ---
		/// <summary>
		/// Creates an instance of the <code>MTBCtrlOpenClosedState</code> class using changer and position of the element.
		/// </summary>
		/// <param name="changer">The changer that contains the element.</param>
		/// <param name="position">The position of the element within the changers model data.</param>
		public MTBCtrlOpenClosedState(MTBCtrlChanger changer, int position)
			: base(changer, position)
		{
			// This class parses nothing itself; its flag is m_State from MTBCtrlBoolState, exposed
			// as OpenClosed.
			m_ElementType = "MTBOpenClosedState";
		}
		#endregion

		#region --- IMTBOpenClosedState interface ---
		/// <summary>
		/// Gets the OpenClosed flag.
		/// </summary>
		public bool OpenClosed
		{
			get { return m_State; }
		}
		#endregion
	}
	/// <summary>
	/// Class to expose the interface <code>IMTBHalfPupilOpeningAngle</code> of the half pupil opening angle.
	/// </summary>
	public class MTBCtrlHalfPupilOpeningAngle
		: MTBCtrlChangerElement, IMTBHalfPupilOpeningAngle
	{
		#region --- Members ---
		/// <summary>
		/// Stays 0 only while InitFromXML has not run with a node; after that it always holds a
		/// parsed value.
		/// </summary>
		protected double m_OpeningAngle;
		#endregion

		#region --- MTBCtrlChangerElement overrides ---
		/// <summary>
		/// Creates an instance of the <code>MTBCtrlHalfPupilOpeningAngle</code> class using changer and position of the element.
		/// </summary>
		/// <param name="changer">The changer that contains the element.</param>
		/// <param name="position">The position of the element within the changers model data.</param>
		public MTBCtrlHalfPupilOpeningAngle(MTBCtrlChanger changer, int position)
			: base(changer, position)
		{
			m_ElementType = "MTBHalfPupilOpeningAngle";
		}

		/// <summary>
		/// Initializes an instance of the <code>MTBCtrlHalfPupilOpeningAngle</code> class from configuration node.
		/// </summary>
		/// <param name="node">The half pupil opening angle element config node.</param>
		/// <param name="toCompare">The same element standing in the previously cached config model or <code>null</code> if no previous cached config model exists.</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if(node == null)
				return;

			// initialize the base class members first
			base.InitFromXML(node, toCompare);

			try
			{
				// OpeningAngle is required: unlike Diameter there is no empty check, so a missing
				// or empty value throws and is reported as a config format error.
				string tmp = node["OpeningAngle"].InnerXml;
				// The invariant culture makes "12.5" parse as 12.5 whatever the system locale.
				m_OpeningAngle = double.Parse(tmp, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch(Exception exc)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					MTBExceptionCode.ErrConfigFile, exc, "HalfPupilOpeningAngle \""+Name+"\"");
			}

			// in case of no previous model exists
			if(toCompare == null)
				return;

			// if any properties different
			if(ConfigurationHasChanged == false)
			{
				MTBCtrlHalfPupilOpeningAngle configHPOA = (MTBCtrlHalfPupilOpeningAngle)toCompare;
				// Compares parsed values exactly, so "30" and "30.0" count as unchanged.
				if(m_OpeningAngle != configHPOA.m_OpeningAngle)
				{
					ConfigurationHasChanged = true;
				}
			}
		}
		#endregion

		#region --- IMTBHalfPupilOpeningAngle interface ---
		/// <summary>
		/// Gets the half pupil opening angle.
		/// </summary>
		public double OpeningAngle
		{
			get { return m_OpeningAngle; }
		}
		#endregion
	}

}
