using System.Collections.Generic;
using System.Xml;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl.Calibration;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Laser line of an LSM laser module; keeps the linearisation (calibration) the module reads
    /// for it and stores it in the calibration files as "&lt;ID&gt;.xml" (in the configuration's
    /// CalibrationDirectory). At start it takes the stored calibration and sends it to the module.
    /// Its laser port is named in the configuration (PortID).
    /// </summary>
    public class MTBRTCtrlLaserLineLSM : MTBRTCtrlLaserLine, ISupportsCalibrationDirectory, IMTBCalibration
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
            if (node["CalibrationDirectory"] != null)
            {
                CalibrationDirectory = node["CalibrationDirectory"].InnerText;
            }
        }

        /// <summary>Takes the stored calibration, if there is one.</summary>
        public override bool InitFromHardware()
        {
            bool result = base.InitFromHardware();
            ReloadFromFile();
            return result;
        }

        /// <summary>
        /// As the attenuator does, the stored calibration goes to the module (once the module has
        /// joined the line to its AOTF channel); without one the line keeps none until the module's
        /// linearisation is read.
        /// </summary>
        public override bool FinishInitialization()
        {
            bool result = base.FinishInitialization();
            if (m_Calibration != null)
            {
                SendCalibrationToHardware(m_Calibration);
            }
            return result;
        }

        public string CalibrationDirectory
        {
            get;
            private set;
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
        /// Writes the calibration's linearisation into the module's memory, where the module reads
        /// it from.
        /// </summary>
        public bool SendCalibrationToHardware(MTBRTCalibration calibration)
        {
            MTBRTCtrlLaserModuleLSM module = LaserModule as MTBRTCtrlLaserModuleLSM;
            return (calibration != null) && (module != null) && module.WriteLinearisationToHardware(this, calibration);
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

        #region IMTBCalibration

        /// <summary>The straight linearisation: every input gives itself, on the module's 191 inputs.</summary>
        public bool GenerateStandardCalibrationData(string serialNumber)
        {
            MTBRTCalibrationListSimpleInOut list = new MTBRTCalibrationListSimpleInOut();
            list.CalibrationDataList = new List<MTBRTCalibrationListSimpleInOutValue>();
            foreach (double input in MTBRTCtrlLasermodul800.LinearisationInputs())
            {
                list.CalibrationDataList.Add(new MTBRTCalibrationListSimpleInOutValue(input, input));
            }
            MTBRTCalibration calibration = new MTBRTCalibration();
            calibration.SerialNumber = serialNumber;
            calibration.CalibrationList = new object[] { list };
            return SetCalibration(calibration);
        }

        public bool IsCalibrated()
        {
            return m_Calibration != null;
        }

        /// <summary>Takes the first calibration of the file "&lt;ID&gt;.xml" in the calibration directory.</summary>
        public bool ReloadFromFile()
        {
            string dir;
            MTBRTCalibrationAvailable calibrations = new MTBRTCalibrationAvailable();
            if (!MTBRTCalibrationHelper.FindCalibrationFilesDirectory(this, out dir) ||
                !calibrations.LoadFromFile(dir + @"\" + ID + ".xml") || (calibrations.AvailableCalibrations.Count == 0))
            {
                return false;
            }
            return SetCalibration(calibrations.AvailableCalibrations[0]);
        }

        /// <summary>The module reads the linearisation of its lines back (and stores it).</summary>
        public bool ReloadFromHardware()
        {
            MTBRTCtrlLaserModuleLSM module = LaserModule as MTBRTCtrlLaserModuleLSM;
            return (module != null) && module.ReadAndSetLinearisationFromHardware();
        }

        #endregion
    }
}
