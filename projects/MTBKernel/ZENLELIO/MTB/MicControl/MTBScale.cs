using System;
using System.Diagnostics;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Class for the transformation from scaled values to AD-values and vice versa.
	/// </summary>
	public class MTBScale
	{
        /// <summary>
        /// Three modes share these fields. A custom scale takes precedence when set; otherwise
        /// m_IsLinear chooses between the linear function and m_Interpolation.
        /// </summary>
        private string m_Unit;
        private string m_ScaleType;
		private bool m_IsLinear;
		private double m_ScaleFac;
		private double m_Offset;
		private Int32 m_MaxADValue;
		private Int32 m_MinADValue;
		private double m_MaxScaledValue;
		private double m_MinScaledValue;
		private Interpolation m_Interpolation;
		private MTBCustomScale m_CustomScale;
		private bool m_RangeChangeAllowed;

        /// <summary>
        /// Constructor for MTBScale.
        /// </summary>
        /// <param name="unit">The scaled value's unit</param>
		public MTBScale(string unit) : this(unit, true)
		{
		}

		/// <summary>
		/// Constructor for MTBScale with the option to allow changes in the scale range
		/// </summary>
		/// <param name="unit">The scaled value's unit</param>
		/// <param name="rangeChangeAllowed">Specifies whether changes to the scale range are allowed</param>
		public MTBScale(string unit, bool rangeChangeAllowed)
        {
            // Until a Set method runs, the scale is the identity (factor 1, offset 0), the AD and
            // scaled ranges are zero, and ScaleType is null.
            m_Unit = unit;
			m_IsLinear = true;
			m_ScaleFac = 1.0;
			m_Offset = 0.0;
			m_Interpolation = null;
			m_CustomScale = null;
			m_RangeChangeAllowed = rangeChangeAllowed;
        }

        public string Unit
        {
            get
            {
                return m_Unit;
            }
        }

        public string ScaleType 
		{
            get
            {
                return m_ScaleType;
            }
        }
		
		/// <summary>
        /// The scale factor of the linear scale function or the 
        /// average step width of the interpolation scale.
        /// If the scale is a custom scale, its scale factor is used.
		/// </summary>
		public double ScaleFac
		{
            get
            {
				// The custom scale is checked first because assigning it sets m_IsLinear to false
				// and clears m_Interpolation.
				if (m_CustomScale != null)
				{	// SpeedControl
					return m_CustomScale.ScaleFac;
				}
				if (m_IsLinear)
				{
					return m_ScaleFac;
				}
				else
				{
					return m_Interpolation.AverageStepWidth;
                }
            }
        }

		/// <summary>
		/// The offset of the linear scale function.
		/// </summary>
		public double Offset
		{
			get
			{
                return m_Offset;
            }
        }

        /// <summary>
        /// Maximum scale input value
        /// </summary>
        public Int32 MaxADValue
        {
            get
            {
                return m_MaxADValue;
            }
        }

        /// <summary>
        /// Minimum scale input value
        /// </summary>
        public Int32 MinADValue
        {
            get
            {
                return m_MinADValue;
            }
        }

        /// <summary>
        /// Maximum scale output value
        /// </summary>
		public double MaxScaledValue
        {
            get
            {
                return m_MaxScaledValue;
            }
        }

        /// <summary>
        /// Minimum scale output value
        /// </summary>
        public double MinScaledValue
        {
            get
            {
                return m_MinScaledValue;
            }
        }

		/// <summary>
		/// Tests whether two scales are equal
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns></returns>
		public static bool operator ==(MTBScale left, MTBScale right)
		{
			if (object.Equals(left, null))
			{
				if (object.Equals(right, null)) return true;
				return false;
			}
			return left.Equals(right);
		}

		/// <summary>
		/// Tests whether two scales are not equal
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns></returns>
		public static bool operator !=(MTBScale left, MTBScale right)
		{
			if (object.Equals(left, null))
			{
				if (object.Equals(right, null)) return false;
				return true;
			}
			return !left.Equals(right);
		}

		/// <summary>
		/// Determines whether this scale and the specified object are equal.
		/// This method is used by the == operator and is necessary for comparisons with null
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			MTBScale other = (MTBScale)obj;
			// Scale factor, offset and the scaled range are not compared, so two linear scales
			// with the same unit and AD range are equal even if their scaled ranges differ.
			if (m_Unit != other.m_Unit ||
				m_IsLinear != other.m_IsLinear ||
				m_ScaleType != other.m_ScaleType ||
				m_MaxADValue != other.m_MaxADValue ||
				m_MinADValue != other.m_MinADValue ) 
			{
				return false;
			}
			if ((m_Interpolation == null && other.m_Interpolation != null) ||
				(m_Interpolation != null && other.m_Interpolation == null))
			{
				return false;
			}
			if (m_Interpolation != null && other.m_Interpolation != null &&
				m_Interpolation != other.m_Interpolation)
			{
				return false;
			}
			if ((m_CustomScale == null && other.m_CustomScale != null) ||
				(m_CustomScale != null && other.m_CustomScale == null))
			{
				return false;
			}
			if (m_CustomScale != null && other.m_CustomScale != null &&
				!m_CustomScale.Equals(other.m_CustomScale))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Dummy method for creation of a hashing number for MTBScale
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		/// <summary>
		/// Sets the scale to a custom type, e.g. for the SpeedControl
		/// </summary>
		public MTBCustomScale CustomScale
		{
			get { return m_CustomScale; }
			set 
			{ 
				m_CustomScale = value;
				if (m_CustomScale != null)
				{
					// These values are copied from the custom scale as it is now, so Unit, Offset
					// and the range getters reflect it without calling into it.
					m_Unit = m_CustomScale.Unit;
					m_ScaleType = m_CustomScale.ScaleType;
					m_ScaleFac = m_CustomScale.ScaleFac;
					m_Offset = m_CustomScale.Offset;
					m_MinADValue = m_CustomScale.MinADValue;
					m_MaxADValue = m_CustomScale.MaxADValue;
					m_MinScaledValue = m_CustomScale.MinScaledValue;
					m_MaxScaledValue = m_CustomScale.MaxScaledValue;
					m_IsLinear = false;
					m_Interpolation = null;
				}
				else if (m_Interpolation == null)
				{
					m_IsLinear = true;
				}
			}
		}

        /// <summary>
        /// Sets a linear scale with two defining points.
		/// If <paramref name="invertInternally"/> is set to true, the values for the scale are inverted if the scaled range is inversed, e.g. with vertical speed control range max is lower than min
	     /// </summary>
        /// <param name="minAD"></param>
        /// <param name="maxAD"></param>
        /// <param name="minScaled"></param>
        /// <param name="maxScaled"></param>
		/// <param name="invertInternally"></param>
		public void SetScale(Int32 minAD, Int32 maxAD, double minScaled, double maxScaled, bool invertInternally = false)
        {
            m_MinADValue = minAD;
            m_MaxADValue = maxAD;
            m_MinScaledValue = minScaled;
            m_MaxScaledValue = maxScaled;
			m_IsLinear = true;
            m_ScaleType = "linear";
            m_CustomScale = null;
            m_Interpolation = null;

            // An empty AD range would divide by zero below, so the scale falls back to the
            // identity function.
            if (minAD == maxAD)
            {
                m_ScaleFac = 1.0;
                m_Offset = 0.0;
                return;
            }
			// we have to 'internally' invert the values in the scale; e.g. for vertical speed control range
			double scaledMinVal = invertInternally ? m_MaxScaledValue : m_MinScaledValue;
			double scaledMaxVal = invertInternally ? m_MinScaledValue : m_MaxScaledValue;
			m_ScaleFac = (scaledMaxVal - scaledMinVal) / (maxAD - minAD);
			m_Offset = scaledMinVal - m_ScaleFac * minAD;

        }
	
        /// <summary>
        /// Sets an interpolated scale function with an array of point pairs
        /// </summary>
        /// <param name="scaleTable">row 0: input values (e. g. instrument base hsi), row 1: output value (e g. mm) </param>
        public void SetScaleTable(double[,] scaleTable)
        {
            MTBTool.SortTwoDimArray<double>(scaleTable, false, 0, true);
            // The first and last columns are used as the AD bounds, which relies on the sort above
            // ordering the table by row 0. Fractional inputs are truncated by the cast.
            m_MinADValue = (Int32)scaleTable[0, 0];
            m_MaxADValue = (Int32)scaleTable[0, scaleTable.GetLength(1) - 1];

            if (m_MinADValue == m_MaxADValue)
            {
                // A table whose AD bounds are equal becomes a linear identity scale. The SetScale
                // call reassigns the AD bounds.
                SetScale(m_MinADValue, m_MaxADValue, scaleTable[1, 0], scaleTable[1, scaleTable.GetLength(1) - 1], false);
                return;
            }

            m_Interpolation = new Interpolation();
            m_Interpolation.SetScaleTable(scaleTable);
			m_IsLinear = false;
			m_CustomScale = null;
            m_ScaleType = "interpolation";
            m_MinScaledValue = m_Interpolation.GetYValue(m_MinADValue);
            m_MaxScaledValue = m_Interpolation.GetYValue(m_MaxADValue);
        }

		/// <summary>
		/// Call this method to set the slope <paramref name="slope"/> and offset <paramref name="offset"/> of the MTBScale instance.
		/// Note: This method is used to set the scale values from ConfigFile3, it overrides the values set using SetScale and SetScaleTable,
		/// which are still used from ConfigFile2 and External XML Config.
		/// </summary>
		/// <param name="minAD">Minimum AD value of a given range.</param>
		/// <param name="maxAD">Maximum AD value of a given range.</param>
		/// <param name="slope">factor of linear function</param>
		/// <param name="offset">offset of linear function</param>
		public void SetSlopeOffset(int minAD, int maxAD, double slope, double offset)
		{
			m_MinADValue = minAD;
			m_MaxADValue = maxAD;
			m_IsLinear = true;
			m_ScaleType = "linear";
			m_CustomScale = null;
			m_Interpolation = null;
			// From here on, ChangeMaxADValue throws for any new maximum.
			m_RangeChangeAllowed = false;
			m_ScaleFac = slope;
			m_Offset = offset;

			// This must come after the factor and offset are set and the custom scale is cleared,
			// because GetScaledValue reads them. For example, slope 0.05, offset 10 and AD 0..1000
			// give 10..60.
			m_MinScaledValue = GetScaledValue(m_MinADValue);
			m_MaxScaledValue = GetScaledValue(m_MaxADValue);
		}

        /// <summary>
		/// Changes the upper range of the scale liniary from current MinAD to new MaxAD
        /// </summary>
        /// <param name="maxAD"></param>
		public void ChangeMaxADValue(int maxAD)
		{
			// Passing the current maximum always succeeds. The check runs before any field
			// changes, so a rejected call leaves the scale untouched.
			if (maxAD != m_MaxADValue && !m_RangeChangeAllowed)
			{
                Trace.WriteLine("Changing the scale range is not allowed: Difference between XML defined range and range from hardware?", "MTBScale");			
                throw new MTBException(MTBResource.Instance.GetResString("errRangeChange"), MTBExceptionCode.ErrRangeChange);
            }
            if (m_CustomScale != null)
            {
                m_CustomScale.SetRange(m_MinADValue, maxAD, m_MinScaledValue, m_MaxScaledValue);
                CustomScale = m_CustomScale;
                return;
            }

            if (m_IsLinear)
            {
                // The scaled endpoints are kept, so the slope changes. Scaled 0..50 over AD
                // 0..1000 with a new maximum of 2000 gives a factor of 0.025.
                SetScale(m_MinADValue, maxAD, m_MinScaledValue, m_MaxScaledValue,
                    m_ScaleFac * (m_MaxScaledValue - m_MinScaledValue) * ((double)m_MaxADValue - m_MinADValue) < 0);
                return;
            }

            double[,] scaleArray = m_Interpolation.GetScaleTable();
			// Only the last input point moves. SetScaleTable sorts the table again and recomputes
			// the bounds.
			scaleArray[0, scaleArray.GetLength(1) - 1] = maxAD;
			SetScaleTable(scaleArray);
        }
		
        /// <summary>
        /// Calculates the AD-Value from the specified scaled value. If the scale is linear, the result
        /// is rounded to the next Int32 value.
        /// </summary>
		/// <param name="scaledValue">Scaled value</param>
		/// <returns></returns>
		public int GetADValue(double scaledValue)
		{
			if (m_CustomScale != null)
			{
				return m_CustomScale.GetADValue(scaledValue);
			}
			if (m_IsLinear)
			{
				double valueToRoundOff = (scaledValue - m_Offset) / m_ScaleFac;

	            // A cast to int truncates toward zero, so ±0.5 rounds half away from zero: 2.5
	            // gives 3, -2.5 gives -3, and 2.4 gives 2.
	            return (int)(valueToRoundOff < 0 ? 
	                          valueToRoundOff - 0.5 :
	                          valueToRoundOff + 0.5); 
			}
			return m_Interpolation.GetXValue(scaledValue);
		}
		
        /// <summary>
        /// Returns the scaled value that corresponds to the given AD-Value.
        /// </summary>
        /// <param name="ADValue">AD-Value</param>
        /// <returns></returns>
		public double GetScaledValue(int ADValue)
		{
			if (m_CustomScale != null)
			{
				return m_CustomScale.GetScaledValue(ADValue);
			}
			if (m_IsLinear)
			{
				return (double)ADValue * m_ScaleFac + m_Offset;
			}
			return m_Interpolation.GetYValue(ADValue);
		}
	}
}
