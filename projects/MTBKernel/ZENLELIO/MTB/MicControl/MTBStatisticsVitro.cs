/*
 * Derives a life-period warning level from the statistics of devices on the root controller and
 * reports it. A poll visits each device that implements IMTBCan29StatisticsDevice, skips busy ones
 * or ones without statistics, grades their parameters and keeps the worst level found. It then
 * raises the change notification and stores the result. Polls run hourly once InitFromHardware
 * arms the timer, and once synchronously on the first ReadLifePeriodWarningLevel call. Any
 * exception inside a poll is swallowed, so the stored level stays as it was.
 */
using System.Collections.Generic;
using System.Threading;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Vitro statistics
    /// </summary>
    public class MTBStatisticsVitro : MTBStatistics
    {
        #region Member

        private Timer m_ReadLevelTimer;
        /// <summary>
        /// Tracks whether ReadLifePeriodWarningLevel has already run its one immediate poll.
        /// </summary>
        private bool m_FirstRead;

        #endregion

        #region Constructor

        public MTBStatisticsVitro(MTBCtrlMicroscopeManager microscopeManager)
            : base(microscopeManager)
        {
            m_HasLifePeriodWarningLevel = true;
            // The single-argument Timer constructor leaves the timer disabled until
            // InitFromHardware calls Change.
            m_ReadLevelTimer = new Timer(OnReadLevelTimer);
        }
        #endregion

        #region Event handler

        private void OnReadLevelTimer(object state)
        {
            try
            {
                // Starts from the stored level, so a poll never reports a level lower than the one
                // already held.
                MTBLifePeriodWarningLevel warningLevel = m_LifePeriodWarningLevel;
                for (int deviceIndex = 0; deviceIndex < m_OwnerMicroscopeManager.Device.GetRootCtrl().GetDeviceCount(); deviceIndex++)
                {
                    IMTBDevice mtbDevice = m_OwnerMicroscopeManager.Device.GetRootCtrl().GetDevice(deviceIndex);
                    //Devices can only be check if they are idle but counting is only done if cpib is at least idle so immediately statistics from these devices would not be removed.
                    if (mtbDevice is IMTBCan29StatisticsDevice)
                    {
                        IMTBCan29StatisticsDevice statisticsDevice = (IMTBCan29StatisticsDevice)mtbDevice;
                        if (!mtbDevice.IsBusy && statisticsDevice.Statistics != null)
                        {
                            List<StatisticsParameter> statisticsParameters =  statisticsDevice.Statistics.ReadStatisticsParameters();
                            MTBLifePeriodWarningLevel warningLevelDevice = ExamineParameters(statisticsParameters);
                            if (warningLevelDevice > warningLevel)
                                warningLevel = warningLevelDevice;
                            // Once the top level is reached, the remaining devices cannot raise it
                            // further.
                            if (warningLevel == MTBLifePeriodWarningLevel.PERIOD_OVER_WARNLEVEL)
                                break;
                        }
                    }
                }
                // The notification fires on every successful poll, before the new level is stored.
                OnLifePeriodWarningLevelChanged(warningLevel);
                m_LifePeriodWarningLevel = warningLevel;
            }
            catch
            {
            }
        }

     /// <summary>
     /// Grades only current parameters: with limit 1000, a value of 800 to 999 gives
     /// WARNLEVEL_REACHED, and 1000 or more gives PERIOD_OVER_WARNLEVEL and ends the scan. An empty
     /// list gives None.
     /// </summary>
     private MTBLifePeriodWarningLevel ExamineParameters(List<StatisticsParameter> parameters)
     {
        MTBLifePeriodWarningLevel warningLevel = MTBLifePeriodWarningLevel.MTBLifePeriodWarningLevel_None;
            foreach(StatisticsParameter param in parameters)
            {
                if (param.IsCurrentParameter && param.ParameterValue >= param.ParameterLimit * 0.8)
                {
                    if (param.ParameterValue >= param.ParameterLimit)
                    {
                        warningLevel = MTBLifePeriodWarningLevel.PERIOD_OVER_WARNLEVEL;
                        break;
                    }
                    warningLevel = MTBLifePeriodWarningLevel.WARNLEVEL_REACHED;
                }
            }
            return warningLevel;
        }
        #endregion



        public override bool InitFromHardware()
        {
            // 3600000 ms is one hour, so the first timed poll also comes one hour after init.
            m_ReadLevelTimer.Change(3600000, 3600000);
            return base.InitFromHardware();
        }

        protected override MTBLifePeriodWarningLevel ReadLifePeriodWarningLevel()
        {

            if (!m_FirstRead)
            {
                // Polls directly so the first caller gets a real level instead of waiting for the
                // hourly timer.
                OnReadLevelTimer(null);
                m_FirstRead = true;
            }
            return m_LifePeriodWarningLevel;
        }


    }
}
