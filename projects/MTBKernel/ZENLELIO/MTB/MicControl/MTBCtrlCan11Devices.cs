using ZENLELIO.MTB.Simulation;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Adds nothing to the fluorescence lamp base; it exists as a distinct device type.
    /// </summary>
    public class MTBCtrlCan11AttoArcLamp : MTBCtrlCan11FluorescenceLamp
    {
        public MTBCtrlCan11AttoArcLamp(MTBCtrlDevice device): base(device)
        {
        }
    }

    public class MTBCtrlCan11FluoArcLamp : MTBCtrlCan11FluorescenceLamp
    {
        public MTBCtrlCan11FluoArcLamp(MTBCtrlDevice device): base(device)
        {
        }
    }

    public class MTBCtrlCan11MicroscopeManager : MTBCtrlMicroscopeManager
    {
        public MTBCtrlCan11MicroscopeManager(MTBCtrlDevice device): base(device)
        {
            // Marks this manager as running on the 11-bit bus rather than the 29-bit variant;
            // base-class behavior may branch on this flag.
            m_IsCan29 = false;
        }

    }

    public class MTBCtrlCan11FieldStop : MTBCtrlCan11Servo
    {
        public MTBCtrlCan11FieldStop(MTBCtrlDevice device) : base(device)
        {
            // define the status byte for the position states
            m_PositionStatusByte = 6;

            // define the bit for the open position state
            m_PositionStatusBit = 11;

            // define the status byte for the motor move states
            m_MotorMoveStatusByte = 5;
        }
    }

    public class MTBCtrlCan11CondenserApertureStop : MTBCtrlCan11Servo
    {
        public MTBCtrlCan11CondenserApertureStop(MTBCtrlDevice device) : base(device)
        {
            // define the status byte for the position states
            m_PositionStatusByte = 6;

            // define the bit for the open position state
            m_PositionStatusBit = 10;

            // define the status byte for the motor move states
            m_MotorMoveStatusByte = 5;
        }

    }

    /// <summary>
    /// class tube shutter
    /// </summary>
    public class MTBCtrlCan11TubeShutter : MTBCtrlCan11Shutter
    {
        public MTBCtrlCan11TubeShutter(MTBCtrlDevice device) : base(device)
        {
        }
    }

    /// <summary>
    /// class tube shutter device
    /// </summary>
    public class MTBCtrlCan11TubeShutterDevice : MTBCtrlCan11Device
    {

        public MTBCtrlCan11TubeShutterDevice(MTBCtrlRoot root) : base(root)
        {
            // Application Name
            m_ApplicationNameDefine = "VS";
        }
    }
}
