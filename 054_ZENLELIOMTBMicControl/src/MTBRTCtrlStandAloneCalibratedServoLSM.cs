using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Stand-alone CAN29 servo of the LSM whose position follows a calibration table.
    /// </summary>
    public class MTBRTCtrlStandAloneCalibratedServoLSM : MTBRTCtrlStandAloneServoLSM
    {
        public MTBRTCtrlStandAloneCalibratedServoLSM(MTBCtrlDevice device)
            : base(device)
        {
        }

        public MTBRTCalibrationListSimpleInOut CalibrationDatas { get; private set; }

        public void SetCalibrationDatas(MTBRTCalibrationListSimpleInOut calibrationDatas)
        {
            CalibrationDatas = calibrationDatas;
        }
    }
}
