/*
 * Defines three beam-shape changer elements (circle, rectangle and cross) that read their sizes
 * from a configuration XML node. Each InitFromXML returns at once on a null node, lets the base
 * class read its part first, and then parses the child elements' text with the invariant culture.
 * A missing child makes InnerXml fail on null, and that error or a bad number is rethrown as an
 * MTBException with the config-file error code. When a comparison element is given, differing
 * sizes set ConfigurationHasChanged.
 */
using System;
using System.Globalization;
using System.Xml;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Circular beam-shape element; the diameter comes from XML and defaults to 0.
    /// </summary>
    public class MTBRTCtrlChangerElementBeamshapeCircle : MTBRTCtrlChangerElementBeamshape, IMTBRTBeamshapeCircle
    {
        // Enthält die Eigenschaften des Blendenrevolvers
        protected double m_Diameter;

        /// <summary>
        /// An element whose InitFromXML never runs, or gets a null node, keeps the element type set
        /// here and a diameter of 0.
        /// </summary>
        public MTBRTCtrlChangerElementBeamshapeCircle (MTBCtrlChanger changer, int position) : base (changer, position)
        {
            m_ElementType  = "MTBRTBeamshapeCircle";
            m_Diameter     = 0.0;
        }

        public override void InitFromXML (XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
                return;

            // The base runs first, so its own comparison can already set ConfigurationHasChanged,
            // and the size check below is then skipped.
            base.InitFromXML (node, toCompare);
            // Diameter
            try
            {
                // The Diameter element is required, since a missing one throws and becomes a
                // configuration error; an empty one keeps 0.
                string diaTemp = node["Diameter"].InnerXml;
                // Parsing is culture-invariant, so "2.5" reads as 2.5 on any thread culture, while
                // text such as "abc" throws and ends in the catch below.
                if (diaTemp.Length > 0)
                    m_Diameter = Double.Parse (diaTemp, CultureInfo.InvariantCulture);
            }
            catch (Exception exc)
            {
                // The original exception is kept as the inner exception, and the element's label
                // and name are passed as a format argument for the resource text.
                throw new MTBException (
                    MTBResource.Instance.GetResString ("errConfigFile"),
                    MTBExceptionCode.ErrConfigFile, exc,
                    new Object[] { "BeamshapeCircle \"" + Name + "\"" });
            }

            // Runs only when a previous configuration is given and nothing has been flagged yet,
            // so an earlier change is never cleared here.
            if (toCompare != null && !ConfigurationHasChanged)
            {
                // A hard cast, so a comparison element of another class throws
                // InvalidCastException here.
                MTBRTCtrlChangerElementBeamshapeCircle me = (MTBRTCtrlChangerElementBeamshapeCircle) toCompare;
                // Exact double comparison, so any change in the configured value counts as a
                // change.
                if (m_Diameter != me.m_Diameter)    // Durchmesser
                {
                    ConfigurationHasChanged = true;
                    return;
                }
            }
        }

        public double Diameter { get { return m_Diameter; } }
    }

    /// <summary>
    /// Rectangular beam-shape element; the Width and Height elements are both required, and an
    /// empty value keeps 0.
    /// </summary>
    public class MTBRTCtrlChangerElementBeamshapeRectangle : MTBRTCtrlChangerElementBeamshape, IMTBRTBeamshapeRectangle
    {
        // Enthält die Eigenschaften des Blendenrevolvers
        protected double m_Width;
        protected double m_Height;

        /// <summary>
        /// Width and height both start at 0 and stay there while no XML has been read.
        /// </summary>
        public MTBRTCtrlChangerElementBeamshapeRectangle (MTBCtrlChanger changer, int position) : base (changer, position)
        {
            m_ElementType  = "MTBRTBeamshapeRectangle";
            m_Width        = 0.0;
            m_Height       = 0.0;
        }

        public override void InitFromXML (XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
                return;

            base.InitFromXML (node, toCompare);
            // Width, Height
            try
            {
                // Width is stored before Height is read, so if Height is missing or bad, m_Width
                // already holds the new value when the exception leaves.
                string Temp = node["Width"].InnerXml;
                if (Temp.Length > 0)
                    m_Width = Double.Parse (Temp, CultureInfo.InvariantCulture);

                Temp = node["Height"].InnerXml;
                if (Temp.Length > 0)
                    m_Height = Double.Parse (Temp, CultureInfo.InvariantCulture);
            }
            catch (Exception exc)
            {
                throw new MTBException (
                    MTBResource.Instance.GetResString ("errConfigFile"),
                    MTBExceptionCode.ErrConfigFile, exc,
                    new Object[] { "BeamshapeRectangle \"" + Name + "\"" });
            }

            if (toCompare != null && !ConfigurationHasChanged)
            {
                MTBRTCtrlChangerElementBeamshapeRectangle me = (MTBRTCtrlChangerElementBeamshapeRectangle) toCompare;
                // Either size differing counts, so 1.0 by 2.0 against 1.0 by 2.5 flags a change.
                if (m_Width != me.m_Width || m_Height != me.m_Height)
                {
                    ConfigurationHasChanged = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Read-only views of the parsed sizes, in the units given in the configuration.
        /// </summary>
        public double Width { get { return m_Width; } }
        public double Height { get { return m_Height; } }
    }

    /// <summary>
    /// Cross-shaped beam-shape element; the Barlength and Barthickness elements are both required,
    /// and an empty value keeps 0.
    /// </summary>
    public class MTBRTCtrlChangerElementBeamshapeCross : MTBRTCtrlChangerElementBeamshape, IMTBRTBeamshapeCross
    {
        // Enthält die Eigenschaften des Blendenrevolvers
        protected double m_Barlength;
        protected double m_Barthickness;

        /// <summary>
        /// Like the other shapes, both bar sizes start at 0 until XML supplies them.
        /// </summary>
        public MTBRTCtrlChangerElementBeamshapeCross(MTBCtrlChanger changer, int position) : base(changer, position)
        {
            m_ElementType = "MTBRTBeamshapeCross";
            m_Barlength = 0.0;
            m_Barthickness = 0.0;
        }

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
                return;

            base.InitFromXML(node, toCompare);

            try
            {
                // Barlength is parsed before Barthickness, so a failure on the second leaves the
                // first already updated.
                string Temp = node["Barlength"].InnerXml;
                if (Temp.Length > 0)
                    m_Barlength = Double.Parse(Temp, CultureInfo.InvariantCulture);

                Temp = node["Barthickness"].InnerXml;
                if (Temp.Length > 0)
                    m_Barthickness = Double.Parse(Temp, CultureInfo.InvariantCulture);
            }
            catch (Exception exc)
            {
                throw new MTBException(
                    MTBResource.Instance.GetResString("errConfigFile"),
                    MTBExceptionCode.ErrConfigFile, exc,
                    new Object[] { "BeamshapeRectangle \"" + Name + "\"" });
            }

            if (toCompare != null && !ConfigurationHasChanged)
            {
                MTBRTCtrlChangerElementBeamshapeCross me = (MTBRTCtrlChangerElementBeamshapeCross)toCompare;
                // Exact double comparison of both bar sizes, so any edit to either value is
                // reported as a configuration change.
                if (m_Barlength != me.m_Barlength || m_Barthickness != me.m_Barthickness)
                {
                    ConfigurationHasChanged = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Return the values from the last successful parse, or 0 where an element was empty.
        /// </summary>
        public double Barlength { get { return m_Barlength; } }
        public double Barthickness { get { return m_Barthickness; } }
    }
}
