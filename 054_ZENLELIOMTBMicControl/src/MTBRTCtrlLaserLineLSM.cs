using System.Xml;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl.Calibration;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Laser line of an LSM laser module; keeps the linearisation (calibration) the module reads
    /// for it and stores it in the calibration files as "&lt;ID&gt;.xml". Its laser port is named
    /// in the configuration (PortID).
    /// </summary>
    public class MTBRTCtrlLaserLineLSM : MTBRTCtrlLaserLine, ISupportsCalibrationDirectory
    {
        private MTBRTCalibration m_Calibration;

        public MTBRTCtrlLaserLineLSM(MTBCtrlDevice device)
            : base(device)
        {
        }

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            base.InitFromXML(node, toCompare);
            if (node["PortID"] != null)
            {
                PortID = node["PortID"].InnerXml;
            }
        }

        public string CalibrationDirectory
        {
            get { return string.Empty; }
        }

        public bool GetCalibration(out MTBRTCalibration calibration)
        {
            calibration = m_Calibration;
            return calibration != null;
        }

        public bool SetCalibration(MTBRTCalibration calibration)
        {
            m_Calibration = calibration;
            return true;
        }

        /// <summary>
        /// The module applies the linearisation itself, as it has read it; nothing is sent.
        /// </summary>
        public bool SendCalibrationToHardware(MTBRTCalibration calibration)
        {
            return true;
        }

        public bool StoreToFile()
        {
            string dir;
            if ((m_Calibration == null) || !MTBRTCalibrationHelper.FindCalibrationFilesDirectory(this, out dir))
            {
                return false;
            }
            MTBRTCalibrationAvailable calibrations = new MTBRTCalibrationAvailable();
            calibrations.AvailableCalibrations.Add(m_Calibration);
            return calibrations.StoreToFile(dir + @"\" + ID + ".xml");
        }
    }
}
