/*
 * Builds calibration folder paths for a component under the active configuration directory. One
 * method uses the CalibrationFiles folder and the other uses FactorySettings. Both append the
 * component's CalibrationDirectory subfolder when it is non-empty. They return true only for
 * components implementing ISupportsCalibrationDirectory.
 */
using System;
using ZENLELIO.MTB.ConfigControl;
using ZENLELIO.MTB.MicControl.Calibration;

namespace ZENLELIO.MTB.MicControl.Calibration
{
    public class MTBRTCalibrationHelper
    {
        /// <summary>
        /// Example: with ActiveConfigDirectory "D:\Config" and CalibrationDirectory "Stage",
        /// fileDir becomes "D:\Config\CalibrationFiles\Stage" and the result is true.
        /// </summary>
        public static bool FindCalibrationFilesDirectory(MTBCtrlComponent mtbComponent, out string fileDir)
        {
            if (mtbComponent != null)
            {
                fileDir = ZENLELIO.MTB.ConfigControl.MTBConfiguration.ActiveConfigDirectory;
                // Adds a separator only when none is present, so "D:\Config\" is not doubled. The
                // subfolder below is joined with a fixed backslash and no such check.
                if (!fileDir.EndsWith(@"\")) fileDir = fileDir + @"\";

                fileDir = fileDir + "CalibrationFiles";

                if (mtbComponent is ISupportsCalibrationDirectory)
                {
                    string calibDir = (mtbComponent as ISupportsCalibrationDirectory).CalibrationDirectory;
                    if (!String.IsNullOrEmpty(calibDir)) { fileDir = fileDir + @"\" + calibDir; }
                    return true;
                }
                // A non-null component without the interface still leaves fileDir set to the base
                // folder, so callers must check the return value.
                return false; // component can't be calibrated
            }
            else
            {
                // A null component yields an empty path and false.
                fileDir = String.Empty;
                return false;
            }
        }  
        /// <summary>
        /// Same steps as FindCalibrationFilesDirectory, but the base folder is FactorySettings,
        /// e.g. "D:\Config\FactorySettings\Stage".
        /// </summary>
        public static bool FindCalibrationTemplateDirectory(MTBCtrlComponent mtbComponent, out string fileDir)
        {
            if (mtbComponent != null)
            {
                fileDir = ZENLELIO.MTB.ConfigControl.MTBConfiguration.ActiveConfigDirectory;
                if (!fileDir.EndsWith(@"\")) fileDir = fileDir + @"\";

                fileDir = fileDir + "FactorySettings";

                if (mtbComponent is ISupportsCalibrationDirectory)
                {
                    string calibDir = (mtbComponent as ISupportsCalibrationDirectory).CalibrationDirectory;
                    if (!String.IsNullOrEmpty(calibDir)) { fileDir = fileDir + @"\" + calibDir; }
                    return true;
                }
                return false; // component can't be calibrated
            }
            else
            {
                fileDir = String.Empty;
                return false;
            }
        }  

    }
}
