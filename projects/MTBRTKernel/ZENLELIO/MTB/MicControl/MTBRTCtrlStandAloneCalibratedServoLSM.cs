using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Stand-alone CAN29 servo of the LSM that is handed a calibration table (pinhole diameter); it
    /// keeps the table.
    /// </summary>
    public class MTBRTCtrlStandAloneCalibratedServoLSM : MTBRTCtrlStandAloneServoLSM
    {
        private MTBRTCalibrationListSimpleInOut m_CalibrationDatas;

        public MTBRTCtrlStandAloneCalibratedServoLSM(MTBCtrlDevice device)
            : base(device)
        {
        }

        public void SetCalibrationDatas(MTBRTCalibrationListSimpleInOut calibrationDatas)
        {
            m_CalibrationDatas = calibrationDatas;
        }
    }
}
