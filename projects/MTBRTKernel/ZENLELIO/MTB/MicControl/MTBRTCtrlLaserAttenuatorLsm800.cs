/*
 * Drives a servo-based laser attenuator and keeps a transmission calibration for it. InitFromXML
 * reads the calibration directory and the opened and closed step positions. InitFromHardware then
 * locates the calibration directory, loads or creates the calibration file and passes the result
 * to SendCalibrationToHardware. FinishInitialization moves the servo to the closed position.
 * Transmission queries and the calibration interface members delegate to m_CalibrationData,
 * returning false or an empty result when it is missing or uncalibrated. InitFromHardware replaces
 * m_CalibrationData, so a calibration set on the earlier object is not carried over.
 */
using log4net;
using BelbeNia;
using System.Xml;
using ZENLELIO.MTB.MicControl.Calibration;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// LSM control class for the laser attenuator
    /// </summary>
    public class MTBRTCtrlLaserAttenuatorLsm800 : MTBRTCtrlStandAloneServoLSM, IMTBRTLsmLaserAttenuatorServo, IMTBCalibration, ISupportsCalibrationDirectory
    {
        /// <summary>
        /// Servo step positions. Each stays 0 if its XML element is absent, and falls back to 74
        /// (opened) or 10 (closed) if the element text does not parse.
        /// </summary>
        private int m_OpenedPos;
        private int m_ClosedPos;

        private MTBRTLaserAttenuatorCalibration m_CalibrationData;
        private string m_CalibrationFilePath;

        /// <summary>
        /// Constructor of Can device addin
        /// </summary>
        public MTBRTCtrlLaserAttenuatorLsm800(MTBCtrlDevice device)
            : base(device)
        {
            // Gives the calibration members an object to work on before InitFromHardware runs.
            // InitFromHardware swaps it for a fresh instance.
            m_CalibrationData = new MTBRTLaserAttenuatorCalibration();
        }

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            base.InitFromXML(node, toCompare);
            
            // When the element is absent, CalibrationDirectory keeps its previous value, which is
            // null on first use.
            XmlNode tmpNode = node["CalibrationDirectory"];

            if (tmpNode != null)
            {
                this.CalibrationDirectory = tmpNode.InnerText;
            }

            tmpNode = node["OpenedPosition"];

            if (tmpNode != null)
            {
                // TryParse sets the field to 0 on failure, so the fallback must overwrite it. For
                // example, "abc" yields 74, while a missing element leaves 0.
                if (!int.TryParse(tmpNode.InnerText, out m_OpenedPos))
                {
                    m_OpenedPos = 74;
                }
            }

            tmpNode = node["ClosedPosition"];

            if (tmpNode != null)
            {
                if (!int.TryParse(tmpNode.InnerText, out m_ClosedPos))
                {
                    m_ClosedPos = 10;
                }
            }
        }

        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
                return false;                        

            // Resets the path and calibration object so that a failed lookup leaves an empty,
            // uncalibrated object rather than stale data.
            m_CalibrationFilePath = "";
             m_CalibrationData = new MTBRTLaserAttenuatorCalibration();

             MTBRTCalibration calibration;

             // The chain short-circuits: no directory means no load, and a failed load means no
             // GetCalibration. Initialization still reports success whether or not a calibration
             // was found.
             if (MTBRTCalibrationHelper.FindCalibrationFilesDirectory(this, out m_CalibrationFilePath) &&
                 m_CalibrationData.LoadOrCreateCalibration(m_CalibrationFilePath, ID, null) &&
                 m_CalibrationData.GetCalibration(out calibration))
             {
                 this.SendCalibrationToHardware(calibration);
             }

            return true;
        }

        public override bool FinishInitialization()
        {
            // Only after the base succeeds is the servo driven to m_ClosedPos in steps. The result
            // of SetPosition becomes the overall result.
            if (!base.FinishInitialization())
                return false;

            // Laser attenuator is normally closed after startup
            return (this.SetPosition(this.m_ClosedPos, "Steps", MTBCmdSetModes.Hardware));
        }

        public int OpenedPosition
        {
            get
            {
                return m_OpenedPos;
            }
        }

        public int ClosedPosition
        {
            get
            {
                return m_ClosedPos;
            }
        }

        /// <summary>
        /// Only InitFromXML assigns this, through the private setter.
        /// </summary>
        public string CalibrationDirectory
        {
            get;
            private set;
        }


      
        #region IMTBRTLsmLaserAttenuatorServo Members

        public bool GetTransmissionAtWaveLength(int waveLength, out double transmission)
        {
            // The out value must be assigned on every path. 0.05 is what callers receive whenever
            // the device is not calibrated.
            transmission = 0.05;

            if (!this.IsCalibrated())
            {
                return false;
            }

            // When calibrated, both the success flag and the transmission come from the
            // calibration data, replacing the 0.05.
            return this.m_CalibrationData.GetTransmissionFromWaveLength(waveLength, out transmission);
        }

        public int[] GetAllKnownWavelengths()
        {
            int[] wavelengths;

            if (!this.IsCalibrated())
            {
                // Returns an empty array rather than null, so callers can iterate without a null
                // check.
                return new int[0];
            }

            if (!this.m_CalibrationData.GetWaveLengths(out wavelengths))
            {
                return new int[0];
            }

            return wavelengths;
        }

        #endregion

        #region IMTBCalibration Members

        public bool IsCalibrated()
        {
            if (this.m_CalibrationData == null)
            {
                return false;
            }

            return this.m_CalibrationData.IsCalibrated();
        }

        public bool GetCalibration(out MTBRTCalibration calibrationData)
        {
            // Forwards an empty serial number to the two-argument overload. The same pattern is
            // used by SetCalibration.
            return this.GetCalibration(out calibrationData, "");
        }

        public bool GetCalibration(out MTBRTCalibration calibrationData, string serialNumber)
        {
            if (this.m_CalibrationData == null)
            {
                calibrationData = null;
                return false;
            }

            return this.m_CalibrationData.GetCalibration(out calibrationData, serialNumber);
        }

        public bool SetCalibration(MTBRTCalibration calibrationData)
        {
            return this.SetCalibration(calibrationData, "");
        }

        public bool SetCalibration(MTBRTCalibration calibrationData, string serialNumber)
        {
            if (this.m_CalibrationData == null)
            {
                return false;
            }

            return this.m_CalibrationData.SetCalibration(calibrationData, serialNumber);
        }

        public bool GenerateStandardCalibrationData(string serialNumber)
        {
            if (this.m_CalibrationData == null)
            {
                return false;
            }

            return this.m_CalibrationData.GenerateStandardCalibrationData(serialNumber);
        }

        /// <summary>
        /// Performs no hardware write and always reports success, so the call in InitFromHardware
        /// has no effect on the device.
        /// </summary>
        public bool SendCalibrationToHardware(MTBRTCalibration calibrationData)
        {
            return true;
        }

        public bool StoreToFile()
        {
            if (this.m_CalibrationData == null)
            {
                return false;
            }

            return this.m_CalibrationData.StoreToFile();
        }

        public bool ReloadFromFile()
        {
            if (this.m_CalibrationData == null)
            {
                return false;
            }

            return this.m_CalibrationData.ReloadFromFile();
        }

        /// <summary>
        /// Reloads from the calibration file, the same as ReloadFromFile. It is virtual so
        /// subclasses can replace it.
        /// </summary>
        public virtual bool ReloadFromHardware()
        {
            if (this.m_CalibrationData == null)
            {
                return false;
            }

            return this.m_CalibrationData.ReloadFromFile();
        }

        #endregion
    }
}
