/*
 * Reads both stage axes with a single "0" query to the device and keeps the X and Y results in
 * microns for the axis objects to fetch. An axis read queries the device only when monitoring is
 * off; otherwise it returns the values stored by the last monitoring pass. The monitoring pass
 * reads fresh values and pushes them to both axes.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// MTBCtrlStageTMEN is a component which collects all TMEN stage functions
    /// </summary>
    public class MTBCtrlStageTMEN  : MTBCtrlStage
	{
		private int m_PositionX;
		private int m_PositionY;
        /// <summary>
        /// Uppercase letter runs serve two roles: the first run gives the unit and axis markers,
        /// and every run acts as a separator between the numbers.
        /// </summary>
        protected static Regex m_CommandRegex = new Regex("[A-Z]+",
            RegexOptions.None);

        #region Constructor
		/// <summary>
		/// constructor
		/// </summary>
        public MTBCtrlStageTMEN(MTBCtrlDevice device) : base(device)
        {
            m_IsCan29 = false;
		}
		#endregion

		#region Position
        /// <summary>
        /// ReadPosition
        /// </summary>
        public int ReadPosition(int axisNum)
        {
            // While monitoring, the cached values from the last monitoring pass are returned
            // without a device query.
            if (!IsMonitoring)
            {
                ReadPositions();
            }

            if (axisNum != 1)
            {
                return m_PositionY;
            }
            return m_PositionX;
        }

        private void ReadPositions()
        {
            string answer;
			float factor = 1.0f;

            if (!m_Device.SendRead("0", out answer))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"),
                    MTBExceptionCode.CanCommunication);
            }
            answer = answer.TrimEnd('\r');

			// Only the first letter run is inspected; an 'I' in it switches the scale from
			// millimetres to inches.
			foreach(char ch in m_CommandRegex.Match(answer).Value)
			{
				switch (ch)
				{
					case 'I':
						factor = 25.4f;
						break;
					case 'X':
						break;
					case 'Y':
						break;
				}
			}
			// Example: "0.5IX1.25Y" gives factor 25.4, so X = 0.5*25.4*1000 = 12700 and Y =
			// 1.25*25.4*1000 = 31750; the int cast truncates.
			string[] values = m_CommandRegex.Split(answer);
			m_PositionX = (int)(Double.Parse(values[0], CultureInfo.InvariantCulture) * factor * 1000);
			m_PositionY = (int)(Double.Parse(values[1], CultureInfo.InvariantCulture) * factor * 1000);
		}

        /// <summary>
        /// execute all monitoring function for the positions
        /// </summary>
        public override void DoPositionChangedMonitoring()
        {
            try
            {
                // A failed read is swallowed here, so the axes simply keep their previous
                // positions.
                ReadPositions();
                m_XAxis.UpdatePosition(m_PositionX);
				m_YAxis.UpdatePosition(m_PositionY);
			}
            catch (Exception)
            {
            }
        }
        #endregion
	}
}
