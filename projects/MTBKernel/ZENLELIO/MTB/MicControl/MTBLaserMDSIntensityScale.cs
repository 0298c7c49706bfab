/*
 * Converts between a laser intensity in percent (0 to 100) and an AD power value, where the AD
 * range divided by 100 gives the maximum power. InitFromXML and SetRange set the AD range and then
 * call CalculateScale, which fills a 1001-entry lookup table from one of four fifth-order
 * polynomial fits, chosen by that maximum power. GetADValue reads the table directly.
 * GetScaledValue searches the table backwards, starting from a linear guess. Before the table is
 * built, both directions use the linear factor alone.
 */
using System;
using System.Xml;

using ZENLELIO.MTB;

using System.Xml.XPath;


namespace ZENLELIO.MTB.MicControl
{
    public class MTBLaserMDSIntensityScale : MTBCustomScale
    {
        /// <summary>
        /// One table row: an intensity percent and the rounded AD power that produces it.
        /// </summary>
        private struct MySample
        {
            public double m_Intensity;
            public int m_PowerAD;
        }

        protected double      m_ScaleFac;   // scale factor
        protected double      m_MaxPower;
        private MySample[]    m_ScaleTable;

        #region Constructor

        public MTBLaserMDSIntensityScale() : base()
        {
            m_ScaleType      = "LaserMDSIntensityScale";
            m_Unit           = "%";
            m_MinADValue     = 0;
            m_MaxADValue     = 2000;
            m_MaxPower       = 20.0;
            m_MinScaledValue = 0.0;
            m_MaxScaledValue = 100.0;
            // With the defaults this is 100 / 2000 = 0.05 percent per AD step.
            m_ScaleFac       = m_MaxScaledValue / m_MaxADValue;
        }

        #endregion

        #region Look-Up-Table

        public override double ScaleFac
        {
            get { return m_ScaleFac; }
        }

        public override double Offset
        {
            get { return 0; }
        }
        #endregion

        #region Init, CalculateScale & SetRange

        public override void InitFromXML(XmlNode ADNode, XmlNode scaleNode, bool invert)
        {
            m_Unit = MTBTool.GetStringAttribute(scaleNode.Attributes, "Unit", "%");
            m_MaxADValue = MTBTool.GetIntAttribute(ADNode.Attributes, "Max", 0);
            // A Max of 2000 gives 20.0, which later selects the 20 mW polynomial.
            m_MaxPower = m_MaxADValue / 100.0;
            m_MinADValue = MTBTool.GetIntAttribute(ADNode.Attributes, "Min", 0);
            m_MinScaledValue = 0;
            m_MaxScaledValue = 100.0;

            CalculateScale();
        }

        protected void CalculateScale()
        {
            m_ScaleFac = m_MaxScaledValue / m_MaxADValue;

            // create lut
            m_ScaleTable = new MySample[1001];
            // Entry i holds intensity i / 10, so 1001 entries span 0.0 to 100.0 in 0.1 steps.
            for (int i = 0; i < 1001; i++)
            {
                m_ScaleTable[i].m_Intensity = i / 10.0; // "Intensity" going from 0.0 to 100.0 (%) with steps of 0.1%
                double dummyPower = m_ScaleTable[i].m_Intensity / m_ScaleFac;
                // The intensity as a fraction from 0 to 1, used as the polynomial input.
                double dummyPercent = ((double)i / 1000.0);
                
                // fifth order polynomials per laser power class
                if (m_MaxPower > 22.3)    // fit for 25 mW
                {
                    dummyPower = 478.5 * Math.Pow(dummyPercent, 5.0) - 1329.4 * Math.Pow(dummyPercent, 4.0) + 1379.3 * Math.Pow(dummyPercent, 3.0)
                                 - 661.8 * Math.Pow(dummyPercent, 2.0) + 157.32 * dummyPercent - 1.2564;
                }
                else if (m_MaxPower > 21.1)    // fit for 22 mW
                {
                    dummyPower = 122.72 * Math.Pow(dummyPercent, 5.0) - 345.23 * Math.Pow(dummyPercent, 4.0) + 395.17 * Math.Pow(dummyPercent, 3.0) 
                                 - 236.07 * Math.Pow(dummyPercent, 2.0) + 84.265 * dummyPercent + 1.0809;
                }
                else if (m_MaxPower > 19.8) // fit for 20 mW
                {
                    dummyPower = 66.528 * Math.Pow(dummyPercent, 5.0) - 209.85 * Math.Pow(dummyPercent, 4.0) + 279.67 * Math.Pow(dummyPercent, 3.0) 
                                 - 194.96 * Math.Pow(dummyPercent, 2.0) + 78.653 * dummyPercent - 0.1229;
                }
                else    // fit for 18.5 mW
                {
                    dummyPower = 322.13 * Math.Pow(dummyPercent, 5.0) - 905.63 * Math.Pow(dummyPercent, 4.0) + 959.77 * Math.Pow(dummyPercent, 3.0) 
                                 - 478.59 * Math.Pow(dummyPercent, 2.0) + 124.34 * dummyPercent - 2.5965;
                }

                // Clipping to max. power
                if (dummyPower < 0.0)
                    dummyPower = 0.0;
                else if (dummyPower > m_MaxPower)
                    dummyPower = m_MaxPower;

                // Power is stored in hundredths and rounded half up; for example 12.345 becomes
                // 1234.5 + 0.5, which truncates to 1235.
                m_ScaleTable[i].m_PowerAD = (int)(dummyPower * 100 + 0.5);
            }
        }

        public override void SetRange(int minAD, int maxAD, double minScaled, double maxScaled)
        {
            // A maxAD of zero or less leaves the range and the table unchanged; the other
            // arguments are not applied.
            if (maxAD > 0)
            {
                m_MaxADValue = maxAD;
                m_MaxPower = maxAD / 100.0;

                CalculateScale();
            }
        }

        public override int GetADValue(double scaledValue)
        {
            int dummyValue = MinADValue;

            ClipScaledValue(ref scaledValue);

            if (m_ScaleTable == null)
            {
                double dummy = scaledValue / ScaleFac;
                // Rounds half away from zero, so 3.5 gives 4 and -3.5 gives -4.
                dummyValue = (int)(dummy < 0 ? dummy - 0.5 : dummy + 0.5);
                ClipADValue(ref dummyValue);
            }
            else
            {
        	    // Rounds to the nearest 0.1 percent entry; for example 42.37 gives 424.2 + 0.5,
        	    // which truncates to index 424, the entry for 42.4 percent.
        	    dummyValue = m_ScaleTable[(int)(scaledValue * 10 + 0.5)].m_PowerAD;
            }

            return dummyValue;
        }

        public override double GetScaledValue(int ADValue)
        {
            double dummyValue = ADValue * ScaleFac;

            ClipScaledValue(ref dummyValue);

            if (m_ScaleTable != null)
            {
                // This linear guess is only a starting point, because the polynomial table is not
                // linear in AD.
                int dummyIndex = (int)(dummyValue * 10);

                // If the guessed entry is above ADValue, the loop walks down to the highest entry
                // not above it. Otherwise it walks up to the first entry that reaches it. Both
                // walks stop at the table ends.
                if (m_ScaleTable[dummyIndex].m_PowerAD > ADValue)
                {
                    while ((dummyIndex > 0) && (m_ScaleTable[dummyIndex].m_PowerAD > ADValue))
                        dummyIndex--;
                }
                else
                {
                    while (dummyIndex < m_ScaleTable.Length - 1 && m_ScaleTable[dummyIndex].m_PowerAD < ADValue)
                        dummyIndex++;
                }

                // The result is always one of the table's 0.1 percent steps, not an interpolated
                // value.
                dummyValue = m_ScaleTable[dummyIndex].m_Intensity;
            }
            return dummyValue;
        }
        #endregion
    }
}
