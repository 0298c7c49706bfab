using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Laser module of an LSM: its lasers may be switched by stand-alone CAN29 relais of the
    /// configuration, and its line linearisation may be read from the module.
    /// </summary>
    public abstract class MTBRTCtrlLaserModuleLSM : MTBRTCtrlLaserModule
    {
        public MTBRTCtrlLaserModuleLSM(MTBCtrlDevice device)
            : base(device)
        {
        }

        /// <summary>The stand-alone CAN29 relais with the MTBId canMtbId in the configuration, or null.</summary>
        protected MTBRTCtrlCan29StandAloneRelais GetCanOnOffSwitch(string canMtbId)
        {
            for (int i = 0; i < m_Device.Root.GetDeviceCountFullConfig(); i++)
            {
                IMTBDevice device = m_Device.Root.GetDeviceFullConfig(i);
                for (int j = 0; j < device.GetComponentCountFullConfig(); j++)
                {
                    MTBRTCtrlCan29StandAloneRelais relais = device.GetComponentFullConfig(j) as MTBRTCtrlCan29StandAloneRelais;
                    if ((relais != null) && (relais.ID == canMtbId))
                    {
                        return relais;
                    }
                }
            }
            return null;
        }

        /// <summary>Reads the laser lines' linearisation from the module and sets it on the lines.</summary>
        public abstract bool ReadAndSetLinearisationFromHardware();

        /// <summary>Writes a laser line's linearisation (its calibration) into the module.</summary>
        public abstract bool WriteLinearisationToHardware(MTBRTCtrlLaserLineLSM line, MTBRTCalibration calibration);
    }
}
