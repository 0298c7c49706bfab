/*
 * Converts between controller AD values and user units for MAC motor speed and acceleration. The
 * speed scales are purely proportional with zero offset. They derive their scaled range from the
 * AD range, the step size and the speed percent, and recompute it whenever one of these changes.
 * The acceleration scale maps an AD range linearly onto a percent range. Both clip the input to
 * the scaled range and the result to the AD range.
 */
using System;
using System.Xml;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// MAC speed: the AD value is the controller speed in steps, the scaled value that speed times
    /// the step size (PositionScaleFac). The scale ends at MaxSpeedPercent of the controller's
    /// full speed (MaxADValue), so GetADValue(MaxScaledValue) gives the speed for that percent.
    /// </summary>
    public class MTBWelratoSpeedScale : MTBCustomScale
    {
        private double m_PositionScaleFac = 1.0;
        private double m_MaxSpeedPercent = 100.0;

        public MTBWelratoSpeedScale()
        {
            m_ScaleType = "WelratoSpeedScale";
            m_MaxADValue = 65535;
        }

        public double PositionScaleFac
        {
            get { return m_PositionScaleFac; }
            // Both setters call Update, so the scaled range always reflects the current factor and
            // percent.
            set { m_PositionScaleFac = value; Update(); }
        }

        public double MaxSpeedPercent
        {
            get { return m_MaxSpeedPercent; }
            set { m_MaxSpeedPercent = value; Update(); }
        }

        public override double ScaleFac
        {
            get { return m_PositionScaleFac; }
        }

        public override double Offset
        {
            get { return 0; }
        }

        public override void InitFromXML(XmlNode ADNode, XmlNode scaleNode, bool invert)
        {
            m_Unit = MTBTool.GetStringAttribute(scaleNode.Attributes, "Unit", m_Unit);
            m_MinADValue = MTBTool.GetIntAttribute(ADNode.Attributes, "Min", 0);
            // Only the AD range is read from XML; Max keeps the constructor's 65535 when absent,
            // and invert is not used.
            m_MaxADValue = MTBTool.GetIntAttribute(ADNode.Attributes, "Max", m_MaxADValue);
            Update();
        }

        public override void SetRange(int minAD, int maxAD, double minScaled, double maxScaled)
        {
            // minScaled and maxScaled are ignored, because the scaled range is always derived by
            // Update.
            m_MinADValue = minAD;
            m_MaxADValue = maxAD;
            Update();
        }

        public override int GetADValue(double scaledValue)
        {
            ClipScaledValue(ref scaledValue);
            // Example: factor 0.5, AD max 65535 and 50 percent give a scaled max of 16383.75,
            // which maps to Math.Round(32767.5) = 32768, the even neighbour.
            int value = (int)Math.Round(scaledValue / m_PositionScaleFac);
            ClipADValue(ref value);
            return value;
        }

        public override double GetScaledValue(int ADValue)
        {
            double value = ADValue * m_PositionScaleFac;
            ClipScaledValue(ref value);
            return value;
        }

        private void Update()
        {
            m_MinScaledValue = m_MinADValue * m_PositionScaleFac;
            m_MaxScaledValue = m_MaxADValue * m_PositionScaleFac * m_MaxSpeedPercent / 100.0;
        }
    }

    /// <summary>MAC continual (start and travel) speed, scaled as MTBWelratoSpeedScale.</summary>
    public class MTBWelratoContinualSpeedScale : MTBWelratoSpeedScale
    {
        public MTBWelratoContinualSpeedScale()
        {
            m_ScaleType = "WelratoContinualSpeedScale";
        }
    }

    /// <summary>MAC acceleration: linear between the AD and the percent range given by SetRange.</summary>
    public class MTBWelratoAccelPercentScale : MTBCustomScale
    {
        public MTBWelratoAccelPercentScale()
        {
            m_ScaleType = "WelratoAccelPercentScale";
            m_Unit = "%";
        }

        public override double ScaleFac
        {
            get { return (m_MaxScaledValue - m_MinScaledValue) / (m_MaxADValue - m_MinADValue); }
        }

        public override double Offset
        {
            get { return m_MinScaledValue - m_MinADValue * ScaleFac; }
        }

        public override void InitFromXML(XmlNode ADNode, XmlNode scaleNode, bool invert)
        {
            // The defaults map AD 1..255 onto 1..100 percent.
            SetRange(MTBTool.GetIntAttribute(ADNode.Attributes, "Min", 1), MTBTool.GetIntAttribute(ADNode.Attributes, "Max", 255), 1.0, 100.0);
        }

        public override void SetRange(int minAD, int maxAD, double minScaled, double maxScaled)
        {
            m_MinADValue = minAD;
            m_MaxADValue = maxAD;
            m_MinScaledValue = minScaled;
            m_MaxScaledValue = maxScaled;
        }

        public override int GetADValue(double scaledValue)
        {
            ClipScaledValue(ref scaledValue);
            // Example with the defaults: ScaleFac = 99/254 ≈ 0.3898 and Offset ≈ 0.6102, so 50
            // percent gives round(126.7) = 127, and 127 maps back to about 50.11 percent.
            int value = (int)Math.Round((scaledValue - Offset) / ScaleFac);
            ClipADValue(ref value);
            return value;
        }

        public override double GetScaledValue(int ADValue)
        {
            double value = ADValue * ScaleFac + Offset;
            ClipScaledValue(ref value);
            return value;
        }
    }
}
