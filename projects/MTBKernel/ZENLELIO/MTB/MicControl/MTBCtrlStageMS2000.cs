/*
 * Sets up the MS2000 rectangular stage once base initialisation succeeds. It queries a value for X
 * and Y and treats the stage as small-range only when both parse to exactly 50000.0. It then sends
 * two settings commands whose values depend on that choice. Any exception during this exchange
 * marks the configuration as changed and makes initialisation fail.
 */
using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// This class implements a single rectangular motorized stage handled by a MS2000.
	/// </summary>
	public class MTBCtrlStageMS2000 : MTBCtrlStage
	{
		/// <summary>
		/// Creates a new instance of MTBCtrlStageMS2000.
		/// </summary>
		/// <param name="device">The parent controller handling the stage.</param>
		public MTBCtrlStageMS2000(MTBCtrlDevice device)
			: base(device)
		{
            // overwrite default values
            m_IsCan29 = false;
        }

        #region public overrides
        /// <summary>
        /// Do initialisation and setup ranges for the MS2000 stage.
        /// </summary>
        /// <returns></returns>
        public override bool InitFromHardware()
        {
            // Hardware setup is skipped entirely when base initialisation fails.
            if (!base.InitFromHardware())
            {
                return false;
            }

            try
            {
                string response;

                //First Read X Settings
                bool small_range = false;

                // These defaults differ from 50000.0, so a failed query leaves the stage treated
                // as full range.
                double X_angle = 11349.4;
                double Y_angle = 11349.4;

                if (((MTBCtrlDeviceMS2000)m_Device).HighLevelSendReadCommand("C X? Y?", out response))
                {
                    string[] anglevalues = response.Split(' ');
                    if (anglevalues.Length > 1)
                    {
                        // Each space-separated token loses its first two characters before
                        // parsing. A token shorter than two characters throws, and the catch below
                        // turns that into a failed initialisation. A failed X parse
                        // short-circuits, so Y is not parsed.
                        if (Double.TryParse(anglevalues[0].Substring(2), System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out X_angle) &&
                            Double.TryParse(anglevalues[1].Substring(2), System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out Y_angle))
                        {
                            if (X_angle == Y_angle)
                            {
                                // Exact equality is used: 50000 for both axes selects small range,
                                // but 50000 for X and 49999.5 for Y does not.
                                if (X_angle == 50000.0)
                                {
                                    // Small Range Stage
                                    small_range = true;
                                }
                            }
                        }
                    }
                }

                // Set Settings Accordingly
                if (small_range)
                {
                    ((MTBCtrlDeviceMS2000)m_Device).HighLevelSendCommand(
                        String.Format(System.Globalization.CultureInfo.InvariantCulture, "E X={0} Y={0}", 0.2));
                }
                else
                {
                    ((MTBCtrlDeviceMS2000)m_Device).HighLevelSendCommand(
                        String.Format("E X={0} Y={0}", 2));
                }

                // The invariant culture writes 0.2 and 0.05 with a dot as the decimal separator on
                // any locale.
                if (small_range)
                {
                    ((MTBCtrlDeviceMS2000)m_Device).HighLevelSendCommand(
                        String.Format(System.Globalization.CultureInfo.InvariantCulture, "PC X={0} Y={0}", 0.05));
                }
                else
                {
                    ((MTBCtrlDeviceMS2000)m_Device).HighLevelSendCommand(
                        String.Format("PC X={0} Y={0}", 1));
                }
            }
            catch
            {
                // A communication failure is recorded as a configuration change before
                // initialisation reports failure.
                ConfigurationHasChanged = true;
                TraceConfigChanged("Communication error", "", "");
                return false;
            }

            return true;
        }
        #endregion
	}
}
