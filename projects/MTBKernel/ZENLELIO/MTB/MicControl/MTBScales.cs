using System;
using System.Collections.Generic;
using System.Xml;

namespace ZENLELIO.MTB.MicControl
{
    #region SplineTable
    /// <summary>
    /// Container for 2-dim-arrays
    /// Position is x-Axis (int)
    /// Value is y-Ayis  (double)
    /// 
    /// x and y are interpolated between different points
    /// </summary>
    public class SplineTable
    {
        /// <summary>
        /// Current Array of int-double
        /// </summary>
        private double[,] m_Samples;
        /// <summary>
        /// Used samples
        /// </summary>
        private int m_nSamples;

        // these arrays are associated with the samples
        private double[] m_ScndDerivates;
        /// <summary>
        /// These are the current interval bounds into the samples. Interpolate only moves them
        /// forward, which is why SetScaleTable resets them to 0 and 1 and then walks x in ascending
        /// order.
        /// </summary>
        private int m_IxLo, m_IxHi; 

        /// <summary>
        /// interpolated AD value table, index is 
        /// </summary>
        private System.Collections.ArrayList m_AllValues;

        /// <summary>
        /// base of x
        /// </summary>
        private int m_FromX;

        /// <summary>
        /// Default Constructor : set Values zero
        /// </summary>
        public SplineTable()
        {
            m_Samples = null;
            m_ScndDerivates = null;
            m_AllValues = null;
            m_IxLo = m_IxHi = 0;
            m_FromX = 0;
        }

        /// <summary>
        /// New Table 
        /// </summary>
        /// <param name="scaleTable"></param>
        public void SetScaleTable(double[,] scaleTable)
        {
            // remind the pointer, nobody should change
            m_Samples = scaleTable;
            // Row 0 of the table holds the x positions and row 1 the y values. The x positions are
            // expected to be ascending, because this class does not sort them.
            m_nSamples = m_Samples.GetLength(1);
            m_FromX = (int)scaleTable[0, 0];
            
            // formal table
            CalculateSpline();

            // The lookup table has one entry per integer x from the first sample to the last. For
            // example, samples at x = 10 and x = 15 give 6 entries, for x = 10 through 15.
            int tableLength = (int)scaleTable[0, m_nSamples - 1] - m_FromX + 1;
            m_AllValues = new System.Collections.ArrayList( tableLength);
            m_IxLo = 0;m_IxHi = 1;
            for(int i=0;i<tableLength;i++)
            {
                m_AllValues.Add(Interpolate( (double)(i +m_FromX)));
            }
        }

        /// <summary>
        /// second derivates for given values
        /// </summary>
        private void CalculateSpline()
        {
            // Solves the tridiagonal system for a natural cubic spline, with the second derivative
            // set to zero at both ends. At least two samples are needed, and repeated x values
            // make the divisions below divide by zero.
            double[] u = new double[m_nSamples];
            m_ScndDerivates = new double[m_nSamples];

            // Assure natural boundary conditions.
            m_ScndDerivates[0] = u[0] = 0.0;

            for (int i=1; i<m_nSamples-1; i++)  
            {
                // From now on m_ScndDerivates is used to store the decomposition factors
                double sig = (m_Samples[0,i] - m_Samples[0,i - 1]) / (m_Samples[0,i + 1] - m_Samples[0,i - 1]);
                double p = sig * m_ScndDerivates[i - 1] + 2.0;
                
                // In this loop the array holds the decomposition factors. The back-substitution
                // loop below replaces them with the actual second derivatives.
                m_ScndDerivates[i] = (sig - 1.0) / p;
                
                u[i] =    (m_Samples[1,i + 1] - m_Samples[1,i])     / (m_Samples[0,i + 1] - m_Samples[0,i])
                        - (m_Samples[1,i]     - m_Samples[1,i - 1]) / (m_Samples[0,i]     - m_Samples[0,i - 1]);
                
                u[i] = (6.0 * u[i] / (m_Samples[0,i + 1] - m_Samples[0,i - 1]) - sig * u[i - 1]) / p;
            }

            // This is the backsubstitution loop of the tridiagonal algorithm
            m_ScndDerivates[m_nSamples - 1] = 0.0;
            for (int k = m_nSamples-2; k >= 0; k--) 
               m_ScndDerivates[k] = m_ScndDerivates[k] * m_ScndDerivates[k + 1] + u[k];
        } 

        /// <summary>
        /// Interpolate for any value x
        /// </summary>
        /// <param name="xVal"></param>
        /// <returns></returns>
        private double Interpolate(double xVal)
        {
            // used to decide wether to use lower or higher
            while( m_Samples[0,m_IxHi] < xVal)
            {
                m_IxLo++;
                m_IxHi++;
                if(m_IxHi >= m_nSamples)
                    return 0.0f;
            }
            double delta_x = (m_Samples[0,m_IxHi] - m_Samples[0,m_IxLo]);
            // When two x values are equal, the upper sample's x is returned, not its y.
            if( delta_x == 0.0f)
                return m_Samples[0,m_IxHi];

            double mul_lo,mul_hi;

            //mul_lo, the given point is between 0 and 1. Left = 1*s1 and right = 0*s2 (should be plain y1 or y2)    
            mul_lo = (m_Samples[0,m_IxHi] - xVal)/ delta_x ;
            //mul_hi, the given point is between 0 and 1. Left = 0*s1 and right = 1*s2 (should be plain y1 or y2)    
            mul_hi = (xVal -m_Samples[0,m_IxLo])/ delta_x;
            // mix derivates
            return  mul_lo * m_Samples[1,m_IxLo] + mul_hi *  m_Samples[1,m_IxHi] 
                   + ( (mul_lo*mul_lo*mul_lo - mul_lo) * m_ScndDerivates[m_IxLo]
                       +(mul_hi*mul_hi*mul_hi - mul_hi) * m_ScndDerivates[m_IxHi] ) * delta_x* delta_x/6.0;

        }

        /// <summary>
        /// returns x value for given y (binary search)
        /// </summary>
        /// <param name="yVal"></param>
        public int GetXValue(double yVal)
        {
            // This binary search only gives a correct result when the table values rise. It
            // returns the exact match if one exists. Otherwise it returns the insertion point,
            // which is the next higher position, not the nearest one.
            int idx = m_AllValues.BinarySearch(yVal); 
            if( idx <0)
                return ~idx + m_FromX;
            return idx + m_FromX;
        }

        /// <summary>
        /// gets Y value from an xVal
        /// </summary>
        /// <param name="xVal"></param>
        /// <returns></returns>
        public double GetYValue(int xVal)
        {
            // There is no range check here, so an x outside the table throws.
            return (double)(m_AllValues[ xVal - m_FromX]);
        }

        #region Equal,hash and equitable

        public static bool operator==(SplineTable left, SplineTable right)
        {
            if ( object.Equals(left,null))
            {
                if(object.Equals(right,null))
                    return true;
                else
                    return false;
            }

            return left.Equals(right);
        }

        public static bool operator!=(SplineTable left, SplineTable right)
        {
            if ( object.Equals(left,null))
            {
                if(object.Equals(right,null))
                    return false;
                else
                    return true;
            }

            return !left.Equals(right);        
        } 
        
        public override bool Equals(object obj)
        {
            if(obj == null)
                return false;

            SplineTable spline = (SplineTable)obj;

            // The interval indices are part of the comparison, so two tables with the same samples
            // but a different search state count as not equal. A different type makes the cast
            // throw instead of returning false.
            if( m_nSamples != spline.m_nSamples || m_IxLo != spline.m_IxLo || m_IxHi != spline.m_IxHi)
                return false;
            if( (m_Samples == null && spline.m_Samples != null) || (m_Samples != null && spline.m_Samples == null))
                return false;
            if( m_Samples != null && spline.m_Samples != null && m_Samples != spline.m_Samples )
            {
                for ( int i = 0; i < m_Samples.GetLength(0); ++i )
                {
                    for ( int j = 0; j < m_Samples.GetLength(1); ++j )
                    {
                        if( m_Samples[i,j] != spline.m_Samples[i,j] )
                            return false;
                    }
                }
            }

            return true;
        }

        public override int GetHashCode() 
        {
           // The hash code is identity-based, so two tables that are Equal can still hash
           // differently.
           return base.GetHashCode();
        }
        #endregion

    }
    #endregion
    #region

    /// <summary>
    /// Simple interpolateor class
    /// </summary>
    public class Interpolation
    {
        /// <summary>
        /// inner comparer class to compare the values with inverted logix
        /// </summary>
        public class ReverseComparer : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object x, object y)
            {
                // The arguments are swapped so that a table with falling values can be
                // binary-searched.
                return Comparer<double>.Default.Compare((double)y, (double)x);
            }
        }

        /// <summary>
        /// holds the sample points for the aq fine value
        /// </summary>
        private double[,] m_Samples;
        /// <summary>
        /// number of samples available for interpolation
        /// </summary>
        private int m_nSamples;
        /// <summary>
        /// collection of all interpolated values
        /// </summary>
        private System.Collections.ArrayList m_AllValues;
        /// <summary>
        /// x value for first interpolated value
        /// </summary>
        private int m_FromX;

        /// <summary>
        /// average step width of interpolated value, e.g. pan with interpolation
        /// </summary>
        private double m_AverageStepWidth;

        /// <summary>
        /// Default Constructor : set Values zero
        /// </summary>
        public Interpolation()
        {
            m_Samples = null;
            m_AllValues = null;
            m_FromX = 0;
            m_AverageStepWidth = 0;
        }

        /// <summary>
        /// New Table 
        /// </summary>
        /// <param name="scaleTable"></param>
        public void SetScaleTable(double[,] scaleTable)
        {
            // The samples are sorted by x first, in place, which changes the caller's array too.
            // The fill loop below relies on the x values rising.
            MTBTool.SortTwoDimArray(scaleTable, false, 0, true);

            // remind the pointer , nobody should change
            m_Samples = scaleTable;
            m_nSamples = m_Samples.GetLength(1);
            m_FromX = (int)scaleTable[0, 0];
            // formal table
            int tableLength = (int)scaleTable[0, m_nSamples - 1] - m_FromX+1;
            m_AllValues = new System.Collections.ArrayList(tableLength);

            double val;
            int j = 0;
            for ( int i = m_FromX; i < tableLength + m_FromX; ++i )
            {
                // An exact sample position takes its y value and moves on to the next sample.
                // Positions in between are linearly interpolated between samples j-1 and j. For
                // example, samples (0, 0) and (4, 8) give y = 4 at x = 2.
                if(i== (int)scaleTable[0,j])
                {
                    val = scaleTable[1,j];
                    ++j;
                }
                else
                {
                    // The first position always matches sample 0, so j is at least 1 whenever this
                    // branch runs. Duplicate x values would push j out of step with the samples.
                    val = (((double)scaleTable[1,j] - scaleTable[1,j - 1]) / (scaleTable[0,j] - scaleTable[0, j - 1])) * (i - scaleTable[0,j - 1]) + scaleTable[1,j - 1];
                }
                m_AllValues.Add(val);
            }
        
            double avgStep = 0;
            for ( int i = 1; i < tableLength; ++i )
            {
                avgStep += ((double)m_AllValues[i] - (double)m_AllValues[i - 1]);
            }
            // This is the mean change per x step, which works out to (last - first) / (length -
            // 1). A single sample gives a length of 1, so the division by zero yields NaN.
            m_AverageStepWidth = avgStep / (double)(tableLength - 1);
        }

        internal double[,] GetScaleTable()
        {
            return m_Samples;
        }
        /// <summary>
        /// returns x value for given y (binary search)
        /// </summary>
        /// <param name="yVal"></param>
        public int GetXValue(double yVal)
        {
            int idx;

            // The search direction is taken from the first and last values, so the table is
            // assumed to be monotonic.
            if ((double)m_AllValues[0] <= (double)m_AllValues[m_AllValues.Count-1] )
            {
                idx = m_AllValues.BinarySearch(yVal); 
            }
            else
            {
                idx = m_AllValues.BinarySearch(yVal, new ReverseComparer()); 
            }

            if ( idx < 0)
            {
                // there is no exact value for fine-position in scaletable so we search for the next value.
                idx = ~idx;  

                // A y value beyond the last entry is clamped to the last index, and the previous
                // index is then chosen when it is strictly closer. Equal distances keep the higher
                // index.
                if ( idx == m_AllValues.Count )
                    --idx;

                // check if the previous value is closer to the value of fine position then the next value.
                if ( idx > 0 && Math.Abs((double)m_AllValues[idx - 1] - yVal) < Math.Abs((double)m_AllValues[idx] - yVal) )
                    --idx;
            }

            return idx + m_FromX;
        }

        public double AverageStepWidth
        {
            get
            {
                return m_AverageStepWidth;
            }
        }

        /// <summary>
        /// gets Y value from an xVal
        /// </summary>
        /// <param name="xVal"></param>
        /// <returns></returns>
        public double GetYValue(int xVal)
        {
            // Positions before the first x, or at or after the last sample x, are clamped to the
            // table's end values.
            if ( xVal < m_FromX )
                return (double)m_AllValues[0];
            else if ( xVal >= m_Samples[0,m_nSamples - 1] )
                return (double)m_AllValues[m_AllValues.Count - 1];

            return (double)(m_AllValues[xVal - m_FromX]);
        }

        #region Equal,hash and equitable

        public static bool operator==(Interpolation left, Interpolation right)
        {
            if ( object.Equals(left,null))
            {
                if(object.Equals(right,null))
                    return true;
                else
                    return false;
            }

            return left.Equals(right);
        }

        public static bool operator!=(Interpolation left, Interpolation right)
        {
            if ( object.Equals(left,null))
            {
                if(object.Equals(right,null))
                    return false;
                else
                    return true;
            }

            return !left.Equals(right);        
        } 
        
        public override bool Equals(object obj)
        {
            if(obj == null)
                return false;

            Interpolation spline = (Interpolation)obj;

            if( m_nSamples != spline.m_nSamples)
                return false;
            if( (m_Samples == null && spline.m_Samples != null) || (m_Samples != null && spline.m_Samples == null))
                return false;
            if( m_Samples != null && spline.m_Samples != null && m_Samples != spline.m_Samples )
            {
                for ( int i = 0; i < m_Samples.GetLength(0); ++i )
                {
                    for ( int j = 0; j < m_Samples.GetLength(1); ++j )
                    {
                        if( m_Samples[i,j] != spline.m_Samples[i,j] )
                            return false;
                    }
                }
            }

            return true;
        }

        public override int GetHashCode() 
        {
           return base.GetHashCode();
        }
        #endregion
    
    }
    #endregion

    #region Mic Controll custom scale
    /// <summary>
    /// Base class for interface specific scale data.
    /// </summary>
    public abstract class MTBCustomScale
    {
        protected string m_Unit;
        protected string m_ScaleType;
        protected int    m_MaxADValue;
        protected int    m_MinADValue;
        protected double m_MaxScaledValue;
        protected double m_MinScaledValue;

        public abstract double ScaleFac { get;}
        public abstract double Offset { get;}

        /// <summary>
        /// Default constructor
        /// </summary>
        public MTBCustomScale()
        {
            m_Unit           = "";
            m_ScaleType      = "";
            m_MinADValue     = 0;
            m_MaxADValue     = 0;
            m_MinScaledValue = 0.0;
            // The minimum scaled value is set twice here, while the maximum scaled value keeps its
            // default of zero.
            m_MinScaledValue = 0.0;
        }
        /// <summary>
        /// Returns unit.
        /// </summary>
        public string Unit
        {
            get{ return m_Unit; } 
        }

        /// <summary>
        /// Returns scale type.
        /// </summary>
        public string ScaleType
        {
            get{ return m_ScaleType; } 
        }

        /// <summary>
        /// Maximum AD value of scale.
        /// </summary>
        public virtual int MaxADValue
        { 
            get{ return m_MaxADValue; }
        }

        /// <summary>
        /// Minimum AD value of scale.
        /// </summary>
        public virtual int MinADValue
        {
            get{ return m_MinADValue; }
        }

        /// <summary>
        /// Maximum scaled value for AD value and interface.
        /// </summary>
        public virtual double MaxScaledValue
        { 
            get{ return m_MaxScaledValue; }
        }

        /// <summary>
        /// Minimum scaled value for AD value and interface.
        /// </summary>
        public virtual double MinScaledValue
        { 
            get{ return m_MinScaledValue; }
        }

        /// <summary>
        /// Initializes the scale from XML descriptions.
        /// </summary>
        /// <param name="ADNode">AD value description.</param>
        /// <param name="scaleNode">Scale description.</param>
        /// <param name="invert">Inverts scale.</param>
        public abstract void InitFromXML(XmlNode ADNode, XmlNode scaleNode, bool invert);

        /// <summary>
        /// Sets the range of values for the conversions.
        /// </summary>
        /// <param name="minAD">Minimum AD value.</param>
        /// <param name="maxAD">Maximum AD value.</param>
        /// <param name="minScaled">Minimum scaled value.</param>
        /// <param name="maxScaled">Maximum scaled value.</param>
        public abstract void SetRange(int minAD, int maxAD, double minScaled, double maxScaled);

        /// <summary>
        /// Checks range of values for an AD value.
        /// </summary>
        /// <param name="ADValue">AD value.</param>
        public virtual void ClipADValue(ref int ADValue)
        {
            // Clamps the value to the minimum and maximum AD values. It assumes the minimum is not
            // greater than the maximum.
            if(ADValue < m_MinADValue)
                ADValue = m_MinADValue;
            else if (ADValue > m_MaxADValue)
                ADValue = m_MaxADValue;
        }

        /// <summary>
        /// Checks range of values for an scaled value.
        /// </summary>
        /// <param name="scaledValue">Scaled value.</param>
        public virtual void ClipScaledValue(ref double scaledValue)
        {
            if(scaledValue > m_MaxScaledValue)
                scaledValue = m_MaxScaledValue;
            else if(scaledValue < m_MinScaledValue)
                scaledValue = m_MinScaledValue;
        }

        /// <summary>
        /// Gets an AD value for a value that is in the scale.
        /// </summary>
        /// <param name="scaledValue">Value that is in the scale.</param>
        /// <returns>An AD value.</returns>
        public abstract int GetADValue(double scaledValue);

        /// <summary>
        /// Gets a value in the scale for an AD value.
        /// </summary>
        /// <param name="ADValue">AD value.</param>
        /// <returns>A value in the scale.</returns>
        public abstract double GetScaledValue(int ADValue);

        #region Equal and hash-Method
        public static bool operator==(MTBCustomScale left, MTBCustomScale right)
        {
            if ( object.Equals(left,null))
            {
                if(object.Equals(right,null))
                    return true;
                else
                    return false;
            }

            return left.Equals(right);
        }

        public static bool operator!=(MTBCustomScale left, MTBCustomScale right)
        {
            if ( object.Equals(left,null))
            {
                if(object.Equals(right,null))
                    return false;
                else
                    return true;
            }

            return !left.Equals(right);        
        } 
        
        public override bool Equals(object obj)
        {
            if(obj == null)
                return false;

            MTBCustomScale linScale = (MTBCustomScale)obj;
            // Two scales are equal when all these values match, the abstract ScaleFac and Offset
            // included. A different type makes the cast throw.
            if( ScaleType != linScale.ScaleType 
                || Unit != linScale.Unit
                || MaxADValue != linScale.MaxADValue
                || MinADValue != linScale.MinADValue
                || ScaleFac != linScale.ScaleFac
                || Offset != linScale.Offset
                || MaxScaledValue != linScale.MaxScaledValue
                || MinScaledValue != linScale.MinScaledValue)
                return false;

            return true;
        }

        public override int GetHashCode() 
        {
           return base.GetHashCode();
        }

        #endregion
    }
    #endregion
}
