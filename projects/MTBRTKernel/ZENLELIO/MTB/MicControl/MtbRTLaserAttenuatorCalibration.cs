/*
 * Keeps laser transmission calibrations per serial number in an XML file named after the component
 * id, and answers wavelength and transmission queries from them. LoadOrCreateCalibration must run
 * first: it sets the file path, loads the file or creates a default entry with points at 405, 488,
 * 561 and 640 nm, and marks the object initialized, which most other members check. m_CalcIdx
 * selects the active entry that the wavelength and transmission lookups and the version conversion
 * read; the load paths, GenerateDefaultValues and GetCalibration set it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZENLELIO.MTB.Api;


namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// MtbRTLaserAttenuatorCalibration
    /// </summary>
    ///
    internal class MTBRTLaserAttenuatorCalibration : ZENLELIO.MTB.Api.IMTBCalibration
    {
        /// <summary>
        /// Full path of the calibration file; it stays empty until LoadOrCreateCalibration runs,
        /// and ReloadFromFile refuses to run while it is empty.
        /// </summary>
        private string m_Path;
        /// <summary>
        /// Serial number given at load time, with null stored as empty; reloads use it to find or
        /// create the active entry.
        /// </summary>
        private string m_startSerialNumber;

        private MTBRTCalibrationAvailable m_AvailableCalibrations;
        private bool m_IsInitialized;
        /// <summary>
        /// Index of the active entry; it is -1 until a load, GenerateDefaultValues or a successful
        /// GetCalibration sets it.
        /// </summary>
        private int m_CalcIdx;

        /// <summary>
        /// Structure version that is written into each generated entry and compared in
        /// ConvertVersion; only stored entries older than this are converted.
        /// </summary>
        private const int scanCalibVersionMajor = 1;
        private const int scanCalibVersionMinor = 0;
        private const int scanCalibVersionBuild = 0;
        private const int scanCalibVersionRevision = 0;

        /// <summary>
        /// "Contructor."
        /// </summary>
        public MTBRTLaserAttenuatorCalibration()
        {
            m_AvailableCalibrations = new MTBRTCalibrationAvailable();
            // GenerateDefaultValues sets m_IsInitialized and m_CalcIdx as side effects, so the
            // assignments below reset them and the object counts as uninitialized until a load.
            GenerateDefaultValues("");
            m_IsInitialized = false;
            m_Path = "";
            m_startSerialNumber = "";
            m_CalcIdx = -1;
        }

        public bool LoadOrCreateCalibration(string pathDirectory, string mtbId, string serialNumber)
        {
            // A null serial is stored as empty, which matches how
            // GetCalibrationIndexForSerialNumber treats null.
            m_startSerialNumber = "";
            if (serialNumber != null)
            {
                m_startSerialNumber = serialNumber;
            }
            m_IsInitialized = false;
            bool result = false;
            // The directory must exist so that defaults can be written there when no file exists
            // yet.
            if (!Directory.Exists(pathDirectory))
            {
                Directory.CreateDirectory(pathDirectory);
            }
            // The path is joined with a backslash; for example, directory "Cal" and id "Att1" give
            // "Cal\Att1.xml".
            m_Path = pathDirectory + "\\" + mtbId + ".xml";
            if (File.Exists(m_Path))
            {
                if (m_AvailableCalibrations.LoadFromFile(m_Path))
                {
                    // A file that reads but holds no entries gets a default entry for the serial,
                    // and the file is rewritten at once.
                    if (m_AvailableCalibrations.AvailableCalibrations.Count == 0)
                    {
                        GenerateDefaultValues(m_startSerialNumber);
                        m_AvailableCalibrations.StoreToFile(m_Path);
                    }
                    else
                    {
                        // If the serial has no stored entry, defaults are added in memory only;
                        // they reach disk through StoreCalibration, StoreToFile or the conversion
                        // step below.
                        m_CalcIdx = GetCalibrationIndexForSerialNumber(m_startSerialNumber);
                        if (m_CalcIdx == -1)
                        {
                            GenerateDefaultValues(m_startSerialNumber);
                        }
                    }
                    m_IsInitialized = true;
                    result = true;
                }
                else
                {
                    // An unreadable file is overwritten with defaults, and the load still reports
                    // success.
                    GenerateDefaultValues(m_startSerialNumber);
                    m_AvailableCalibrations.StoreToFile(m_Path);
                    m_IsInitialized = true;
                    result = true;
                }
            }
            else
            {
                GenerateDefaultValues(m_startSerialNumber);
                m_AvailableCalibrations.StoreToFile(m_Path);
                m_IsInitialized = true;
                result = true;
            }
            // Every branch above has set m_CalcIdx, so ConvertVersion checks the active entry, and
            // the file is rewritten only when that entry was converted.
            if ((result == true) && (ConvertVersion() == true))
            {
                StoreToFile();
            }
            return result;
        }

        public bool StoreCalibration()
        {
            // Before any load, nothing is written. After a load, the file is written and true is
            // returned whatever StoreToFile reports.
            if (!m_IsInitialized)
            {
                return false;
            }
            m_AvailableCalibrations.StoreToFile(m_Path);
            return true;
        }

        /// <summary>
        /// Finds or appends the entry for the serial, with null treated as empty, and replaces its
        /// information and lists with one linear list of four points. An existing entry is
        /// overwritten in place, so a second call for the same serial still leaves one entry. It
        /// also marks the object initialized and makes that entry active.
        /// </summary>
        public void GenerateDefaultValues(string serialNumber)
        {
            string cameraSerial = "";
            if (serialNumber != null)
            {
                cameraSerial = serialNumber;
            }
            int idx = GetCalibrationIndexForSerialNumber(cameraSerial);
            if (idx == -1)
            {
                m_AvailableCalibrations.AvailableCalibrations.Add(new MTBRTCalibration());
                idx = m_AvailableCalibrations.AvailableCalibrations.Count - 1;

            }
            m_AvailableCalibrations.AvailableCalibrations[idx].SerialNumber = cameraSerial;

            m_AvailableCalibrations.AvailableCalibrations[idx].CalibrationInformation = new MTBRTCalibrationInformation();
            m_AvailableCalibrations.AvailableCalibrations[idx].CalibrationInformation.StructureVersion = new Version(scanCalibVersionMajor, scanCalibVersionMinor, scanCalibVersionBuild, scanCalibVersionRevision).ToString(4);

            MTBRTCalibrationListSimpleInOut newList = new MTBRTCalibrationListSimpleInOut();
            newList.InputUnit = "nm";
            newList.Interpolation = enumCalibrationIterpolationMode.Linear;
            newList.Id = "LaserTransmission";
            newList.CalibrationDataList = new List<MTBRTCalibrationListSimpleInOutValue>();
            // Each point maps a wavelength in nm to a transmission; for example, 488 nm maps to
            // 0.045.
            newList.CalibrationDataList.Add(new MTBRTCalibrationListSimpleInOutValue(405, 0.035));
            newList.CalibrationDataList.Add(new MTBRTCalibrationListSimpleInOutValue(488, 0.045));
            newList.CalibrationDataList.Add(new MTBRTCalibrationListSimpleInOutValue(561, 0.050));
            newList.CalibrationDataList.Add(new MTBRTCalibrationListSimpleInOutValue(640, 0.050));
            newList.RecalculateMinMax();
            // The entry is left with exactly this one list, and any earlier lists are dropped.
            m_AvailableCalibrations.AvailableCalibrations[idx].CalibrationList = new object[1];
            m_AvailableCalibrations.AvailableCalibrations[idx].CalibrationList[0] = newList;
            m_IsInitialized = true;

            m_CalcIdx = idx;
        }

        /// <summary>
        /// GetCalibrationIndexForSerialNumber
        /// </summary>
        private int GetCalibrationIndexForSerialNumber(string serialNumber)
        {
            string cameraSerial = "";
            if (serialNumber != null)
            {
                cameraSerial = serialNumber;
            }
            // Linear search using ordinal, case-sensitive string equality; it returns the first
            // matching index, or -1 when there is no match or the list is empty.
            for (int i = 0; i < m_AvailableCalibrations.AvailableCalibrations.Count; i++)
            {
                if (cameraSerial == m_AvailableCalibrations.AvailableCalibrations[i].SerialNumber)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// IsCalibrated
        /// </summary>
        /// <returns></returns>
        public bool IsCalibrated()
        {
            return m_IsInitialized;
        }

        /// <summary>
        /// GetCalibration
        /// </summary>
        /// <param name="calibrationData"></param>
        public bool GetCalibration(out MTBRTCalibration calibrationData)
        {
            // The overloads without a serial number address the entry whose serial is empty.
            return GetCalibration(out calibrationData, "");
        }

        /// <summary>
        /// GetCalibration
        /// </summary>
        /// <param name="calibrationData"></param>
        public bool GetCalibration(out MTBRTCalibration calibrationData, string serialNumber)
        {
            if (!m_IsInitialized)
            {
                calibrationData = null;
                return false;
            }
            int idx = GetCalibrationIndexForSerialNumber(serialNumber);
            if (idx == -1)
            {
                calibrationData = null;
                return false;
            }
            // A successful lookup also makes this entry the active one for GetWaveLengths,
            // GetTransmissionFromWaveLength and ConvertVersion.
            m_CalcIdx = idx;

            // Returns the stored object itself, so changes the caller makes alter the held
            // calibration.
            calibrationData = m_AvailableCalibrations.AvailableCalibrations[idx];
            return true;
        }

        /// <summary>
        /// SetCalibration
        /// </summary>
        /// <param name="calibrationData"></param>
        public bool SetCalibration(MTBRTCalibration calibrationData)
        {
            return SetCalibration(calibrationData, "");
        }

        /// <summary>
        /// SetCalibration
        /// </summary>
        /// <param name="calibrationData"></param>
        public bool SetCalibration(MTBRTCalibration calibrationData, string serialNumber)
        {
            if (!m_IsInitialized)
            {
                return false;
            }
            int idx = GetCalibrationIndexForSerialNumber(serialNumber);
            if (idx == -1)
            {
                // For an unknown serial, a default entry is appended first and its index is taken
                // from m_CalcIdx, which GenerateDefaultValues sets. The given data then replaces
                // that entry, including its serial, so calibrationData's own SerialNumber decides
                // later lookups.
                if (GenerateStandardCalibrationData(serialNumber) == false)
                {
                    return false;
                }
                idx = m_CalcIdx;
            }
            // Only memory changes here; StoreCalibration or StoreToFile writes the change to disk.
            m_AvailableCalibrations.AvailableCalibrations[idx] = calibrationData;
            return true;
        }

        /// <summary>
        /// GenerateStandardCalibrationData
        /// </summary>
        public bool GenerateStandardCalibrationData(string serialNumber)
        {
            if (!m_IsInitialized)
            {
                return false;
            }
            GenerateDefaultValues(serialNumber);
            return true;
        }

        /// <summary>
        /// SendCalibrationToHardware
        /// </summary>
        public bool SendCalibrationToHardware(MTBRTCalibration calibrationData)
        {
            return false;
        }

        /// <summary>
        /// StoreToFile
        /// </summary>
        public bool StoreToFile()
        {
            if (!m_IsInitialized)
            {
                return false;
            }
            // Unlike StoreCalibration, this passes on the result of the write.
            return m_AvailableCalibrations.StoreToFile(m_Path);
        }

        /// <summary>
        /// ReloadFromFile
        /// </summary>
        /// <returns></returns>
        public bool ReloadFromFile()
        {
            // An empty path means LoadOrCreateCalibration never ran, so there is no file to read.
            if (m_Path == "")
            {
                return false;
            }
            bool result = false;
            // The same steps as the file-present branch of LoadOrCreateCalibration, using the
            // serial stored at load time.
            if (m_AvailableCalibrations.LoadFromFile(m_Path))
            {
                if (m_AvailableCalibrations.AvailableCalibrations.Count == 0)
                {
                    GenerateDefaultValues(m_startSerialNumber);
                    m_AvailableCalibrations.StoreToFile(m_Path);
                }
                else
                {
                    m_CalcIdx = GetCalibrationIndexForSerialNumber(m_startSerialNumber);
                    if (m_CalcIdx == -1)
                    {
                        GenerateDefaultValues(m_startSerialNumber);
                    }
                }
                m_IsInitialized = true;
                result = true;
            }
            else
            {
                GenerateDefaultValues(m_startSerialNumber);
                m_AvailableCalibrations.StoreToFile(m_Path);
                m_IsInitialized = true;
                result = true;
            }
            if ((result == true) && (ConvertVersion() == true))
            {
                StoreToFile();
            }
            return result;
        }

        /// <summary>
        /// ReloadFromHardware
        /// </summary>
        /// <returns></returns>
        public virtual bool ReloadFromHardware()
        {
            return false;
        }

        /// <summary>
        /// GetWaveLengths of Commands.
        /// </summary>
        /// <param name="waveLengths"></param>
        /// <returns></returns>
        public bool GetWaveLengths(out int[] waveLengths)
        {
            // Starts as an empty array so callers get a non-null result even when the method
            // returns false.
            waveLengths = new int[0];
            if (!m_IsInitialized)
            {
                return false;
            }
            // Only the first simple in/out list of the active entry is read. Inputs are rounded
            // with ties to even, so 488.5 gives 488, and the array keeps the stored order.
            for (int i = 0; i < m_AvailableCalibrations.AvailableCalibrations[m_CalcIdx].CalibrationList.Length; i++)
            {
                if (m_AvailableCalibrations.AvailableCalibrations[m_CalcIdx].CalibrationList[i] is MTBRTCalibrationListSimpleInOut)
                {
                    MTBRTCalibrationListSimpleInOut calList = m_AvailableCalibrations.AvailableCalibrations[m_CalcIdx].CalibrationList[i] as MTBRTCalibrationListSimpleInOut;
                    waveLengths = new int[calList.CalibrationDataList.Count];
                    for (int j = 0; j < calList.CalibrationDataList.Count; j++)
                    {
                        waveLengths[j] = (int)Math.Round(calList.CalibrationDataList[j].Input);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// GetTransmissionFromWaveLength of Commands.
        /// </summary>
        /// <param name="waveLength"></param>
        /// <param name="transmission"></param>
        /// <returns></returns>
        public bool GetTransmissionFromWaveLength(int waveLength, out double transmission)
        {
            // 0.05 is the result when no point matches. There is no interpolation, so 500 nm
            // against the defaults stays 0.05 and the method still returns true.
            transmission = 0.05;
            if (!m_IsInitialized)
            {
                return false;
            }
            for (int i = 0; i < m_AvailableCalibrations.AvailableCalibrations[m_CalcIdx].CalibrationList.Length; i++)
            {
                if (m_AvailableCalibrations.AvailableCalibrations[m_CalcIdx].CalibrationList[i] is MTBRTCalibrationListSimpleInOut)
                {
                    MTBRTCalibrationListSimpleInOut calList = m_AvailableCalibrations.AvailableCalibrations[m_CalcIdx].CalibrationList[i] as MTBRTCalibrationListSimpleInOut;
                    for (int j = 0; j < calList.CalibrationDataList.Count; j++)
                    {
                        // A later matching point overwrites an earlier one, so with duplicate
                        // wavelengths the last one wins.
                        if (waveLength == (int)Math.Round(calList.CalibrationDataList[j].Input))
                        {
                            transmission = calList.CalibrationDataList[j].Output;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the active entry was converted to a newer structure version. A
        /// stored version string that does not parse makes the Version constructor throw.
        /// </summary>
        private bool ConvertVersion()
        {
            if (!m_IsInitialized)
            {
                return false;
            }
            if (m_AvailableCalibrations.AvailableCalibrations == null)
            {
                return false;
            }
            Version currentVersion = new Version(scanCalibVersionMajor, scanCalibVersionMinor, scanCalibVersionBuild, scanCalibVersionRevision);
            Version thisVersion = new Version(m_AvailableCalibrations.AvailableCalibrations[m_CalcIdx].CalibrationInformation.StructureVersion);
            if (thisVersion >= currentVersion)
            {
                return false;
            }
            bool result = false;

            if (thisVersion == new Version(1, 0, 0, 0))
            {
                MTBRTCalibration myCalibrationData = m_AvailableCalibrations.AvailableCalibrations[m_CalcIdx];
                result =  Convert_1_0_0_0(ref myCalibrationData, currentVersion);
            }
            return result;
        }

        private bool Convert_1_0_0_0(ref MTBRTCalibration calibrationData, Version newVersion)
        {
            // Rejects null data and any target version that is not newer than 1.0.0.0.
            if (calibrationData == null)
            {
                return false;
            }

            Version currentVersion = new Version(1, 0, 0, 0);
            if (currentVersion >= newVersion)
            {
                return false;
            }
            bool result = false;

            return result;
        }
    }
}
