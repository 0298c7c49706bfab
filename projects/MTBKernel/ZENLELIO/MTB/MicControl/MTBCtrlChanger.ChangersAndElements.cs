/*
 * Defines the changer types whose positions select configured elements, and the element types that
 * read their settings from XML configuration nodes. The reflector and optovar changers keep the
 * shared total magnification in step with the selected element. When the position changes, or when
 * the selected element is swapped, they divide out the old element's magnification and multiply in
 * the new one. When a total arrives from upstream, they multiply in the current element's factor
 * before passing it to the base. Every element's InitFromXML first calls the base, which reads
 * Position and checks the element type against the compared instance. It then parses its own child
 * nodes and compares its own values, setting ConfigurationHasChanged on the first difference.
 */
using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Changer whose selected element scales the total magnification whenever that element is an
	/// optovar; any other element counts as factor 1.0.
	/// </summary>
	public class MTBCtrlReflectorChanger : MTBCtrlChanger, IMTBReflectorChanger
	{
		public MTBCtrlReflectorChanger(MTBCtrlDevice device) : base(device) { }

		/// <summary>
		/// Reacts when the element at some slot is replaced, and rescales the total only if that
		/// slot is the one currently selected. The rescale happens before the base call, and it
		/// takes the entry m_Elements holds at that slot at this moment as the old factor.
		/// </summary>
		public override void OnElementChanged(MTBCtrlChangerElement elem, bool enableEvents)
		{
			if (elem != null)
			{
				// Element positions are zero-based, while the changer's m_Position is one-based
				// with 0 meaning no slot, so adding one maps an element to its changer position.
				int nElemNo = elem.Position + 1;
				if ((nElemNo > 0) && (nElemNo == m_Position))
				{
					double dOldMagn = 1.0;
					double dNewMagn = 1.0;
					if (m_Elements[nElemNo - 1] is MTBCtrlOptovar opvOld)
						dOldMagn = opvOld.Magnification;
					if (elem is MTBCtrlOptovar opvNew)
						dNewMagn = opvNew.Magnification;
					// Worked example: a total of 200 with an old 2.0x optovar replaced by a 1.25x
					// one gives 200 / 2.0 * 1.25 = 125.
					double dMagn = m_MagnificationParameters.TotalMagnification / dOldMagn * dNewMagn;
					MagnificationParameters magnParams = m_MagnificationParameters;
					magnParams.TotalMagnification = dMagn;
					base.UpdateTotalMagnification(magnParams);
				}
			}
			base.OnElementChanged(elem, enableEvents);
		}
		/// <summary>
		/// Returns at once on an unchanged position, so repeated notices never rescale the total
		/// twice. A negative position still reaches the base but leaves the magnification
		/// untouched.
		/// </summary>
		public override void OnPositionChanged(int nPosition)
		{
			if (nPosition == m_Position)
				return;
			base.OnPositionChanged(nPosition);
			if (nPosition >= 0)
			{
				double dOldMagn = 1.0;
				double dNewMagn = 1.0;
				// Position 0, or an element that is not an optovar, contributes factor 1.0 on
				// either side.
				if ((m_Position > 0) && (m_Elements[m_Position - 1] is MTBCtrlOptovar opvOld))
					dOldMagn = opvOld.Magnification;
				if ((nPosition > 0) && (m_Elements[nPosition - 1] is MTBCtrlOptovar opvNew))
					dNewMagn = opvNew.Magnification;
				// Example: moving from an empty slot (factor 1.0) to a 1.6x optovar turns a total
				// of 100 into 100 / 1.0 * 1.6 = 160.
				double dMagn = m_MagnificationParameters.TotalMagnification / dOldMagn * dNewMagn;
				MagnificationParameters magnParams = m_MagnificationParameters;
				magnParams.TotalMagnification = dMagn;
				base.UpdateTotalMagnification(magnParams);
			}
		}
		/// <summary>
		/// Receives a total from upstream and multiplies in the currently selected optovar's
		/// factor, so the value handed to the base includes this changer. Example: an incoming 50
		/// with a 1.25x optovar selected becomes 62.5. With m_Position 0, or with a non-optovar
		/// element, the value passes on unchanged.
		/// </summary>
		public override void UpdateTotalMagnification(MagnificationParameters magnParams)
		{
			double dOldMagn = 1.0;
			if ((m_Position > 0) && (m_Elements[m_Position - 1] is MTBCtrlOptovar opv))
				dOldMagn = opv.Magnification;
			magnParams.TotalMagnification *= dOldMagn;
			base.UpdateTotalMagnification(magnParams);
		}
	}

	/// <summary>
	/// Changer with the same magnification bookkeeping as the reflector changer for position
	/// changes and upstream totals. It has no element-change override, so swapping the selected
	/// element does not rescale the total here.
	/// </summary>
	public class MTBCtrlOptovarChanger : MTBCtrlChanger, IMTBOptovarChanger
	{
		public MTBCtrlOptovarChanger(MTBCtrlDevice device) : base(device) { }

		public override void OnPositionChanged(int nPosition)
		{
			if (nPosition == m_Position)
				return;
			base.OnPositionChanged(nPosition);
			if (nPosition >= 0)
			{
				double dOldMagn = 1.0;
				double dNewMagn = 1.0;
				if ((m_Position > 0) && (m_Elements[m_Position - 1] is MTBCtrlOptovar opvOld))
					dOldMagn = opvOld.Magnification;
				if ((nPosition > 0) && (m_Elements[nPosition - 1] is MTBCtrlOptovar opvNew))
					dNewMagn = opvNew.Magnification;
				double dMagn = m_MagnificationParameters.TotalMagnification / dOldMagn * dNewMagn;
				MagnificationParameters magnParams = m_MagnificationParameters;
				magnParams.TotalMagnification = dMagn;
				base.UpdateTotalMagnification(magnParams);
			}
		}
		public override void UpdateTotalMagnification(MagnificationParameters magnParams)
		{
			double dOldMagn = 1.0;
			if ((m_Position > 0) && (m_Elements[m_Position - 1] is MTBCtrlOptovar opv))
				dOldMagn = opv.Magnification;
			magnParams.TotalMagnification *= dOldMagn;
			base.UpdateTotalMagnification(magnParams);
		}
	}

	/// <summary>
	/// This changer and the three after it add nothing to MTBCtrlChanger; all their behaviour comes
	/// from the base class.
	/// </summary>
	public class MTBCtrl2TVCamerasChanger : MTBCtrlChanger, IMTB2TVCamerasChanger
	{
		public MTBCtrl2TVCamerasChanger(MTBCtrlDevice device) : base(device) { }
	}

	public class MTBCtrlSideportChanger : MTBCtrlChanger, IMTBSideportChanger
	{
		public MTBCtrlSideportChanger(MTBCtrlDevice device) : base(device) { }
	}

	public class MTBCtrlBaseportChanger : MTBCtrlChanger, IMTBBaseportChanger
	{
		public MTBCtrlBaseportChanger(MTBCtrlDevice device) : base(device) { }
	}

	public class MTBCtrlLampChanger : MTBCtrlChanger, IMTBLampChanger
	{
		public MTBCtrlLampChanger(MTBCtrlDevice device) : base(device) { }
	}

	/// <summary>
	/// Common base for the items a changer holds: it stores the owning changer, the element's
	/// zero-based slot and a type label, and it does the shared part of XML loading and change
	/// detection.
	/// </summary>
	public class MTBCtrlChangerElement : MTBCtrlIdent, IMTBChangerElement
	{
		protected MTBCtrlChanger m_Changer;
		protected int m_Position;
		protected string m_ElementType;

		public MTBCtrlChangerElement(MTBCtrlChanger changer, int position)
		{
			m_Changer = changer;
			m_Position = position;
			// Subclass constructors overwrite this label, so only a plain element reports None.
			m_ElementType = "None";
		}

		/// <summary>
		/// Copies identity data through the base copy constructor and takes the element type from
		/// source, but uses the given changer and position instead of the source's.
		/// </summary>
		public MTBCtrlChangerElement(MTBCtrlChanger changer, int position, MTBCtrlChangerElement source) : base(source)
		{
			m_Changer = changer;
			m_Position = position;
			m_ElementType = source.m_ElementType;
		}

		public int Position { get => m_Position; set => m_Position = value; }

		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;
			base.InitFromXML(node, toCompare);
			// The guard skips building the formatted message when debug logging is off.
			if (log.IsDebugEnabled)
				log.DebugFormat("InitFromXML - ElementType: {0} - Name: {1} - UniqueName: {2}", ElementType, Name, UniqueName);
			// A missing Position attribute resets the slot to 0 rather than keeping the previous
			// value. Non-numeric text makes int.Parse throw, and that exception is not wrapped
			// here.
			if (node.Attributes["Position"] != null)
			{
				string sPosition = node.Attributes["Position"].InnerText;
				m_Position = int.Parse(sPosition);
			}
			else
			{
				m_Position = 0;
			}
			// Comparison runs only against a given earlier instance, and only until a first
			// difference is found. A type mismatch marks the change and stops. Subclasses compare
			// only while ConfigurationHasChanged is still false, so their unchecked casts of
			// toCompare only happen when the types match.
			if ((toCompare != null) && !ConfigurationHasChanged)
			{
				if (!toCompare.GetType().Equals(this.GetType()))
				{
					ConfigurationHasChanged = true;
					return;
				}
				MTBCtrlChangerElement elem = (MTBCtrlChangerElement)toCompare;
				if (m_Position != elem.m_Position)
					ConfigurationHasChanged = true;
			}
		}
		public string ElementType => m_ElementType;

		/// <summary>
		/// Logger named after the declaring type, shared by all instances.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}

	public class MTBCtrlShutterState : MTBCtrlChangerElement, IMTBShutterState
	{
		protected bool m_Open;

		public MTBCtrlShutterState(MTBCtrlChanger changer, int position) : base(changer, position)
			{ m_ElementType = "MTBShutterState"; }

		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;
			base.InitFromXML(node, toCompare);
			// Any failure in the try is rethrown as a configuration-file MTBException naming this
			// shutter. That includes a missing Open child, where the indexer yields null and
			// InnerXml then throws, and text that bool.Parse rejects.
			try
			{
				string sOpen = node["Open"].InnerXml;
				// bool.Parse accepts True or False in any letter case, with surrounding
				// whitespace.
				m_Open = bool.Parse(sOpen);
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
					ex, "ShutterState \"" + Name + "\"");
			}
			if ((toCompare != null) && !ConfigurationHasChanged)
			{
				MTBCtrlShutterState elem = (MTBCtrlShutterState)toCompare;
				if (m_Open != elem.m_Open)
					ConfigurationHasChanged = true;
			}
		}

		public bool Open => m_Open;
	}

	public class MTBCtrlOptovar : MTBCtrlChangerElement, IMTBOptovar
	{
		protected double m_Magnification;

		public MTBCtrlOptovar(MTBCtrlChanger changer, int position) : base(changer, position)
			{ m_ElementType = "MTBOptovar"; }

		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;
			base.InitFromXML(node, toCompare);
			try
			{
				string sMagn = node["Magnification"].InnerXml;
				// Invariant culture makes "1.6" read as 1.6 whatever the system locale is.
				m_Magnification = double.Parse(sMagn, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
					ex, "Optovar \"" + Name + "\"");
			}
			if ((toCompare != null) && !ConfigurationHasChanged)
			{
				MTBCtrlOptovar elem = (MTBCtrlOptovar)toCompare;
				// Exact floating-point equality, so any difference in the parsed text that changes
				// the value counts as a change.
				if (m_Magnification != elem.m_Magnification)
					ConfigurationHasChanged = true;
			}
		}

		public double Magnification => m_Magnification;
	}

	public class MTBCtrlContrast : MTBCtrlChangerElement, IMTBContrast
	{
		protected MTBContrastTypes m_ContrastMethod;

		public MTBCtrlContrast(MTBCtrlChanger changer, int position) : base(changer, position)
			{ m_ElementType = "MTBContrast"; m_ContrastMethod = MTBContrastTypes.None; }

		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;
			base.InitFromXML(node, toCompare);
			try
			{
				string sContrast = node["Contrast"].InnerXml;
				// Trailing blanks and commas are trimmed, so "A, B, " becomes "A, B". Enum.Parse
				// reads that as a combination of the named values and ignores case. Empty text
				// keeps None, and an unknown name throws and is wrapped below.
				sContrast = sContrast.TrimEnd(new char[] { ' ', ',' });
				if (sContrast.Length > 0)
				{
					m_ContrastMethod = (MTBContrastTypes)Enum.Parse(
						typeof(MTBContrastTypes), sContrast, true);
				}
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
					ex, "Contrast \"" + Name + "\"");
			}
			if ((toCompare != null) && !ConfigurationHasChanged)
			{
				MTBCtrlContrast elem = (MTBCtrlContrast)toCompare;
				if (m_ContrastMethod != elem.m_ContrastMethod)
					ConfigurationHasChanged = true;
			}
		}

		public MTBContrastTypes ContrastMethod => m_ContrastMethod;
	}

	public class MTBCtrlFilter : MTBCtrlChangerElement, IMTBFilter
	{
		protected double m_Transmission;

		public MTBCtrlFilter(MTBCtrlChanger changer, int position) : base(changer, position)
			{ m_ElementType = "MTBFilter"; }

		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;
			base.InitFromXML(node, toCompare);
			try
			{
				string sTrans = node["Transmission"].InnerXml;
				// Parsed with invariant culture, like the optovar magnification, so the decimal
				// point is always a dot.
				m_Transmission = double.Parse(sTrans, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
					ex, "Filter \"" + Name + "\"");
			}
			if ((toCompare != null) && !ConfigurationHasChanged)
			{
				MTBCtrlFilter elem = (MTBCtrlFilter)toCompare;
				if (m_Transmission != elem.m_Transmission)
					ConfigurationHasChanged = true;
			}
		}

		public double Transmission => m_Transmission;
	}

	/// <summary>
	/// Element that sends light on to two successor paths, identified by ID strings, with a stored
	/// ratio for the share going to the first successor.
	/// </summary>
	public class MTBCtrlBeamSplitter : MTBCtrlChangerElement, IMTBBeamSplitter
	{
		protected string m_Successor1ID;
		protected string m_Successor2ID;
		protected double m_SplittingRatioSuccessor1;

		public MTBCtrlBeamSplitter(MTBCtrlChanger changer, int position) : base(changer, position)
		{
			m_ElementType = "MTBBeamSplitter";
			m_Successor1ID = "";
			m_Successor2ID = "";
		}

		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;
			base.InitFromXML(node, toCompare);
			try
			{
				// Get the ID of the light path following port 1
				String sSuccessor = node["Successor1"].InnerXml;
				m_Successor1ID = sSuccessor;

				// Get the ID of the light path following port 2
				sSuccessor = node["Successor2"].InnerXml;
				m_Successor2ID = sSuccessor;

				//Get the splitting ratio from port 0 to port 1
				String sSplittingRatioSuccessor1 = node["SplittingRatioSuccessor1"].InnerXml;
				m_SplittingRatioSuccessor1 = double.Parse(sSplittingRatioSuccessor1, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
					ex, "BeamSplitter \"" + Name + "\"");
			}
			if ((toCompare != null) && !ConfigurationHasChanged)
			{
				MTBCtrlBeamSplitter elem = (MTBCtrlBeamSplitter)toCompare;
				// Only the splitting ratio takes part in this comparison; the successor IDs do
				// not.
				if (m_SplittingRatioSuccessor1 != elem.m_SplittingRatioSuccessor1)
					ConfigurationHasChanged = true;
			}
		}

		public string Successor2ID => m_Successor2ID;

		public string Successor1ID => m_Successor1ID;

		public double SplittingRatioSuccessor1 => m_SplittingRatioSuccessor1;
	}

	public class MTBCtrlColorBeamSplitter : MTBCtrlChangerElement, IMTBColorBeamSplitter
	{
		protected string m_Successor1ID;
		protected string m_Successor2ID;
		protected MTBColorBeamSplitterWavelengthArea[] m_WavelengthAreas;

		public MTBCtrlColorBeamSplitter(MTBCtrlChanger changer, int position) : base(changer, position)
		{
			m_ElementType = "MTBColorBeamSplitter";
			m_Successor1ID = "";
			m_Successor2ID = "";
		}

		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;
			base.InitFromXML(node, toCompare);
			try
			{
				String sSuccessor = node["Successor1"].InnerXml;
				m_Successor1ID = sSuccessor;
				sSuccessor = node["Successor2"].InnerXml;
				m_Successor2ID = sSuccessor;

				// SelectNodes("Area") matches direct Area children only. When there are none, the
				// method returns here: the comparison below is skipped and m_WavelengthAreas keeps
				// its previous value, which is null on a fresh instance.
				System.Xml.XmlNodeList list = node.SelectNodes("Area");
				if (list.Count == 0)
					return;
				m_WavelengthAreas = new MTBColorBeamSplitterWavelengthArea[list.Count];
				Int32 nCount = 0;
				foreach (System.Xml.XmlNode node1 in list)
				{
					sSuccessor = node1["Beamsplitter"].InnerXml.Trim();
					// Blank fields get defaults: 0 for the mode and both lower bounds, 4095 for
					// both upper bounds. An Area giving only Emission1Low 500 yields 0, 500, 4095,
					// 0, 4095. Values outside the short range make short.Parse throw, and the
					// catch wraps that.
					short deviceMode = short.Parse(sSuccessor.Length == 0 ? "0" : sSuccessor);
					sSuccessor = node1["Emission1Low"].InnerXml.Trim();
					short Emission1Low = short.Parse(sSuccessor.Length == 0 ? "0" : sSuccessor);
					sSuccessor = node1["Emission1High"].InnerXml.Trim();
					short Emission1High = short.Parse(sSuccessor.Length == 0 ? "4095" : sSuccessor);
					sSuccessor = node1["Emission2Low"].InnerXml.Trim();
					short Emission2Low = short.Parse(sSuccessor.Length == 0 ? "0" : sSuccessor);
					sSuccessor = node1["Emission2High"].InnerXml.Trim();
					short Emission2High = short.Parse(sSuccessor.Length == 0 ? "4095" : sSuccessor);
					MTBColorBeamSplitterWavelengthArea wavelengthArea = new MTBColorBeamSplitterWavelengthArea(
						deviceMode, Emission1Low, Emission1High, Emission2Low, Emission2High);
					m_WavelengthAreas[nCount++] = wavelengthArea;
				}
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
					ex, "ColorBeamSplitter \"" + Name + "\"");
			}
			if ((toCompare != null) && !ConfigurationHasChanged)
			{
				MTBCtrlColorBeamSplitter elem = (MTBCtrlColorBeamSplitter)toCompare;
				// A null or differently sized earlier list counts as a change. Otherwise the areas
				// are compared pairwise with !=, and the first mismatch ends the check.
				if ((elem.m_WavelengthAreas == null) || (m_WavelengthAreas.Length != elem.m_WavelengthAreas.Length))
				{
					ConfigurationHasChanged = true;
					return;
				}
				for (int i = 0; i < m_WavelengthAreas.Length; i++)
				{
					if (m_WavelengthAreas[i] != elem.m_WavelengthAreas[i])
					{
						ConfigurationHasChanged = true;
						return;
					}
				}
			}
		}
		public string Successor2ID => m_Successor2ID;

		public string Successor1ID => m_Successor1ID;

		/// <summary>
		/// Returns 0 when no areas have been loaded.
		/// </summary>
		public short GetWavelengthAreaCount()
		{
			if (this.m_WavelengthAreas == null)
				return 0;
			return (short)this.m_WavelengthAreas.Length;
		}

		public IMTBColorBeamSplitterWavelengthArea GetWavelengthArea(short index)
		{
			if (this.m_WavelengthAreas == null)
				return null;
			// The index is not range-checked here, so any index outside 0 to count minus 1 throws
			// IndexOutOfRangeException.
			return this.m_WavelengthAreas[index];
		}
	}

	public class MTBCtrlMirror : MTBCtrlChangerElement, IMTBMirror
	{
		protected string m_SuccessorID;

		public MTBCtrlMirror(MTBCtrlChanger changer, int position) : base(changer, position)
		{
			m_ElementType = "MTBMirror";
			m_SuccessorID = "";
		}

		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;
			base.InitFromXML(node, toCompare);
			try
			{
				// A missing Successor child makes InnerXml throw, and the catch turns that into
				// the configuration-file error for this mirror.
				String sSuccessor = node["Successor"].InnerXml;
				m_SuccessorID = sSuccessor;
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
					ex, "Mirror \"" + Name + "\"");
			}
			if ((toCompare != null) && !ConfigurationHasChanged)
			{
				MTBCtrlMirror elem = (MTBCtrlMirror)toCompare;
				// Ordinal string comparison, so a change in letter case alone counts as a change.
				if (m_SuccessorID != elem.m_SuccessorID)
					ConfigurationHasChanged = true;
			}
		}

		public string SuccessorID => m_SuccessorID;
	}

	public class MTBCtrlFrontLens : MTBCtrlChangerElement, IMTBFrontLens
	{
		protected bool m_SwungIn;

		public MTBCtrlFrontLens(MTBCtrlChanger changer, int position) : base(changer, position)
			{ m_ElementType = "MTBFrontLens"; }

		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;
			base.InitFromXML(node, toCompare);
			try
			{
				String sSwungIn = node["SwungIn"].InnerXml;
				// Parsed like the shutter's Open value: True or False in any case, with anything
				// else wrapped as a configuration error.
				m_SwungIn = bool.Parse(sSwungIn);
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
					ex, "FrontLens \"" + Name + "\"");
			}
			if ((toCompare != null) && !ConfigurationHasChanged)
			{
				MTBCtrlFrontLens elem = (MTBCtrlFrontLens)toCompare;
				if (m_SwungIn != elem.m_SwungIn)
					ConfigurationHasChanged = true;
			}
		}

		public bool SwungIn => m_SwungIn;
	}

	public class MTBCtrlRLTLSwitchState : MTBCtrlChangerElement, IMTBRLTLSwitchState
	{
		protected MTBLightPathLocations m_State;

		public MTBCtrlRLTLSwitchState(MTBCtrlChanger changer, int position) : base(changer, position)
		{
			m_ElementType = "MTBRLTLSwitchState";
			m_State = MTBLightPathLocations.TransmittedLight;
		}

		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;
			base.InitFromXML(node, toCompare);
			try
			{
				string sSwitch = node["State"].InnerXml;
				if (sSwitch.Length > 0)
				{
					// Unlike the other enum fields, unknown text does not throw here. A failed
					// TryParse falls back to Reflected, while empty text keeps the
					// TransmittedLight default. TryParse also accepts a numeric string.
					if (Enum.TryParse(sSwitch.TrimEnd(new char[] { ' ', ',' }), true, out MTBLightPathLocations enumResult))
						m_State = enumResult;
					else
						m_State = MTBLightPathLocations.Reflected;
				}
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
					ex, "RLTLSwitch \"" + Name + "\"");
			}
			if ((toCompare != null) && !ConfigurationHasChanged)
			{
				MTBCtrlRLTLSwitchState elem = (MTBCtrlRLTLSwitchState)toCompare;
				if (m_State != elem.m_State)
					ConfigurationHasChanged = true;
			}
		}

		public MTBLightPathLocations State => m_State;
	}

	public class MTBCtrlComponentID : MTBCtrlChangerElement, IMTBComponentID
	{
		protected string m_ComponentID;

		public MTBCtrlComponentID(MTBCtrlChanger changer, int position) : base(changer, position)
		{
			m_ElementType = "MTBComponentID";
			m_ComponentID = "";
		}

		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;
			base.InitFromXML(node, toCompare);
			try
			{
				// The text is stored exactly as read, without trimming, so surrounding whitespace
				// becomes part of the ID and of the comparison.
				string sID = node["ComponentID"].InnerXml;
				m_ComponentID = sID;
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
					ex, "ComponentID \"" + Name + "\"");
			}
			if ((toCompare != null) && !ConfigurationHasChanged)
			{
				MTBCtrlComponentID elem = (MTBCtrlComponentID)toCompare;
				if (m_ComponentID != elem.m_ComponentID)
					ConfigurationHasChanged = true;
			}
		}

		public string ComponentID => m_ComponentID;
	}

	public class MTBCtrlObservationMode : MTBCtrlChangerElement, IMTBObservationMode
	{
		protected MTBObservationMode m_Mode;

		public MTBCtrlObservationMode(MTBCtrlChanger changer, int position) : base(changer, position)
		{
			m_ElementType = "MTBObservationMode";
			m_Mode = MTBObservationMode.Auto;
		}

		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;
			base.InitFromXML(node, toCompare);
			try
			{
				string sMode = node["ObservationMode"].InnerXml;
				if (sMode.Length > 0)
				{
					// Empty text keeps the Auto default. An unrecognised name makes Enum.Parse
					// throw, and that is reported as an ObservationMode configuration error.
					m_Mode = (MTBObservationMode)Enum.Parse(typeof(MTBObservationMode), sMode.TrimEnd(new char[] { ' ', ',' }), true);
				}
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
					ex, "ObservationMode \"" + Name + "\"");
			}
			if ((toCompare != null) && !ConfigurationHasChanged)
			{
				MTBCtrlObservationMode elem = (MTBCtrlObservationMode)toCompare;
				// Reads the other instance through its Mode property, which returns the same
				// field.
				if (m_Mode != elem.Mode)
					ConfigurationHasChanged = true;
			}
		}

		public MTBObservationMode Mode => m_Mode;
	}

	public class MTBCtrlOnOffSwitchState : MTBCtrlChangerElement, IMTBOnOffSwitchState
	{
		protected MTBOnOff m_State;

		public MTBCtrlOnOffSwitchState(MTBCtrlChanger changer, int position) : base(changer, position)
		{
			m_ElementType = "MTBOnOffSwitchState";
			m_State = MTBOnOff.Off;
		}

		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;
			base.InitFromXML(node, toCompare);
			try
			{
				string sSwitch = node["State"].InnerXml;
				if (sSwitch.Length > 0)
				{
					// Empty text keeps the Off default. Trailing blanks and commas are trimmed and
					// case is ignored, as for the other enum-valued elements.
					m_State = (MTBOnOff)Enum.Parse(typeof(MTBOnOff), sSwitch.TrimEnd(new char[] { ' ', ',' }), true);
				}
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
					ex, "OnOffSwitch \"" + Name + "\"");
			}
			if ((toCompare != null) && !ConfigurationHasChanged)
			{
				MTBCtrlOnOffSwitchState elem = (MTBCtrlOnOffSwitchState)toCompare;
				if (m_State != elem.m_State)
					ConfigurationHasChanged = true;
			}
		}

		public MTBOnOff State => m_State;
	}
}
