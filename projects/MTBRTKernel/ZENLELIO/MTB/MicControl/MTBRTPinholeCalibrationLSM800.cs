using System;
using System.Collections.Generic;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Klasse zur Implementierung einer Kalibrierung der Pinhole hinsichtlich der Durchmesser.
    /// </summary>
    public class MTBRTPinholeCalibrationLSM800 : IMTBCalibration
    {
        #region Private Fields

        /// <summary>
        /// Hauptversion der internen Datenstruktur.
        /// </summary>
        private const int scanCalibVersionMajor = 1;

        /// <summary>
        /// Nebenversion der internen Datenstruktur.
        /// </summary>
        private const int scanCalibVersionMinor = 0;

        /// <summary>
        /// Build-Nummer der internen Datenstruktur.
        /// </summary>
        private const int scanCalibVersionBuild = 1;

        /// <summary>
        /// Revision der internen Datenstruktur.
        /// </summary>
        private const int scanCalibVersionRevision = 0;

        /// <summary>
        /// Aktuelle verfügbare Kalibrierungen.
        /// </summary>
        private MTBRTCalibrationAvailable m_AvailableCalibrations;

        /// <summary>
        /// Falg das aussagt, ob die Kalibrierung initialisiert werden konnte.
        /// </summary>
        private bool m_IsInitialized;

        /// <summary>
        /// Index der über die Seriennummer ausgewählten Kalibrierung.
        /// </summary>
        private int m_CalcIdx;

        /// <summary>
        /// Pfad der Kalibrierdatei.
        /// </summary>
        private string m_Path;

        /// <summary>
        /// Seriennumer des Start-Systems.
        /// </summary>
        private string m_startSerialNumber;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Konstruktor zur Initialisierung. Es wird das private Feld <see cref="m_AvailableCalibrations"/>
        /// über ein Objekt von <see cref="MTBRTCalibrationAvailable"/> initialisiert und  die Werte
        /// mit <see cref="GenerateDefaultValues"/> auf Standardwerte gesetzt. Das private Feld <see cref="m_IsInitialized"/>
        /// wird auf false gesetzt. Das private Feld <see cref="m_Path"/> wird auf einen Leerstring gesetzt; das private
        /// Feld <see cref="m_startSerialNumber"/> wird on einen Leerstring gesetzt; das private Feld <see cref="m_CalcIdx"/>
        /// wird auf -1 gesetzt.
        /// </summary>
        public MTBRTPinholeCalibrationLSM800()
        {
            this.m_AvailableCalibrations = new MTBRTCalibrationAvailable();
            // This creates an entry for the empty serial number, so m_AvailableCalibrations is
            // never empty. m_CalcIdx is then reset to -1, so the lookup methods must not run until
            // a load has taken place; the flag set to false below ensures that.
            GenerateDefaultValues("");
            this.m_IsInitialized = false;
            this.m_Path = "";
            this.m_startSerialNumber = "";
            this.m_CalcIdx = -1;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Methode zum Laden einer Kalibrierung aus einer XML-Datei oder zum Anlegen einer Datei mit Standardwerten.
        /// </summary>
        /// <param name="pathDirectory">Pfad zum Suchverzeichnis.</param>
        /// <param name="mtbId">MTBId zur Generierung des Dateinamens.</param>
        /// <param name="serialNumber">Seriennumer des aktuellen Scan-Systems.</param>
        /// <returns>True bei erfolgreichem Laden oder erfolgreicher Neugenerierung auf Basis der Default-Daten</returns>
        public bool LoadOrCreateCalibration(string pathDirectory, string mtbId, string serialNumber)
        {
            // A null serial number is stored as an empty string. This empty string is then used
            // for all later lookups and for regenerating defaults.
            this.m_startSerialNumber = "";
            if (serialNumber != null)
            {
                this.m_startSerialNumber = serialNumber;
            }
            this.m_IsInitialized = false;
            bool returnValue = false;
            if (!System.IO.Directory.Exists(pathDirectory))
            {
                System.IO.Directory.CreateDirectory(pathDirectory);
            }
            // The file name is formed from the mtbId, with a backslash as separator, so the path
            // follows the Windows convention.
            this.m_Path = pathDirectory + "\\" + mtbId + ".xml";
            if (System.IO.File.Exists(this.m_Path))
            {
                if (m_AvailableCalibrations.LoadFromFile(this.m_Path))
                {
                    // An empty but readable file is filled with defaults and written back, so the
                    // next load finds an entry.
                    if (m_AvailableCalibrations.AvailableCalibrations.Count == 0)
                    {
                        GenerateDefaultValues(this.m_startSerialNumber);
                        m_AvailableCalibrations.StoreToFile(this.m_Path);
                    }
                    else
                    {
                        // If no entry matches, defaults are added only in memory. The file is
                        // written only if a version conversion follows, or when the data is stored
                        // explicitly.
                        this.m_CalcIdx = GetCalibrationIndexForSerialNumber(this.m_startSerialNumber);
                        if (this.m_CalcIdx == -1)
                        {
                            //es wurde keine Kalibrierung zur aktuellen Seriennummer gefunden. Hier müssen die Default-Werte generiert werden
                            GenerateDefaultValues(this.m_startSerialNumber);
                        }
                    }
                    this.m_IsInitialized = true;
                    returnValue = true;
                }
                else
                {
                    // A file that cannot be read is replaced on disk with defaults. Its previous
                    // contents are lost.
                    GenerateDefaultValues(this.m_startSerialNumber);
                    m_AvailableCalibrations.StoreToFile(this.m_Path);
                    this.m_IsInitialized = true;
                    returnValue = true;
                }
            }
            else
            {
                GenerateDefaultValues(this.m_startSerialNumber);
                m_AvailableCalibrations.StoreToFile(this.m_Path);
                this.m_IsInitialized = true;
                returnValue = true;
            }

            // The conversion runs after every kind of successful load, because an entry read from
            // the file may still have structure version 1.0.0.0.
            if (returnValue == true)
            {
                if (ConvertVersion() == true)
                {
                    this.StoreToFile();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Interne Methode zum Speichern der Kalibrierdaten in eine Datei.
        /// </summary>
        /// <returns>True bei erfolgreichem Speichern.</returns>
        public bool StoreCalibration()
        {
            // Before any load, m_Path is empty, so writing is refused instead of storing the file
            // under an empty path.
            if (this.m_IsInitialized == false)
            {
                return false;
            }
            m_AvailableCalibrations.StoreToFile(this.m_Path);
            return true;
        }

        /// <summary>
        /// Methode zum Generieren von Standardwerten.
        /// Es wird eine Standardkalibrierung generiert.
        /// </summary>
        /// <param name="serialNumber">Seriennummer, für die die Standardwerte erzeugt werden sollen.</param>
        public void GenerateDefaultValues(string serialNumber)
        {
            string calcSerialNumber = "";
            if (serialNumber != null)
            {
                calcSerialNumber = serialNumber;
            }

            // An existing entry for this serial number is overwritten in place instead of being
            // duplicated. This keeps at most one entry per serial number that this method creates.
            int index = GetCalibrationIndexForSerialNumber(calcSerialNumber);
            if (index == -1)
            {
                m_AvailableCalibrations.AvailableCalibrations.Add(new MTBRTCalibration());
                index = m_AvailableCalibrations.AvailableCalibrations.Count - 1;
            }

            m_AvailableCalibrations.AvailableCalibrations[index].SerialNumber = calcSerialNumber;
            m_AvailableCalibrations.AvailableCalibrations[index].CalibrationInformation = new MTBRTCalibrationInformation();
            m_AvailableCalibrations.AvailableCalibrations[index].CalibrationInformation.StructureVersion = new Version(scanCalibVersionMajor, scanCalibVersionMinor, scanCalibVersionBuild, scanCalibVersionRevision).ToString(4);

            MTBRTCalibrationListSimpleInOut calibList01 = new MTBRTCalibrationListSimpleInOut();
            calibList01.InputUnit = "µm";
            calibList01.Interpolation = enumCalibrationIterpolationMode.Linear;
            calibList01.Id = "PinholeDiameter";
            calibList01.CalibrationDataList = new List<MTBRTCalibrationListSimpleInOutValue>();
            // These are the default diameter table pairs. RecalculateMinMax below has to run after
            // the pairs are added so that the limits cover them.
            calibList01.CalibrationDataList.Add(new MTBRTCalibrationListSimpleInOutValue(0.0, 80.0));
            calibList01.CalibrationDataList.Add(new MTBRTCalibrationListSimpleInOutValue(25.0, 120.0));
            calibList01.CalibrationDataList.Add(new MTBRTCalibrationListSimpleInOutValue(80.0, 180.0));
            calibList01.CalibrationDataList.Add(new MTBRTCalibrationListSimpleInOutValue(460.0, 460.0));
            calibList01.RecalculateMinMax();

            MTBRTCalibrationListUniqueData calibList02 = new MTBRTCalibrationListUniqueData();
            calibList02.CalibrationUniqueDataValues = new List<MTBRTCalibrationUniqueDataValue>();
            calibList02.CalibrationUniqueDataValues.Add(new MTBRTCalibrationUniqueDataValue() { Key = "PositionXSteps", Value = "144" });
            calibList02.CalibrationUniqueDataValues.Add(new MTBRTCalibrationUniqueDataValue() { Key = "PositionYSteps", Value = "144" });

            // The array holds two slots: the diameter table at index 0 and the position group at
            // index 1. The lookup methods search by type, not by index, so the order is not relied
            // on.
            m_AvailableCalibrations.AvailableCalibrations[index].CalibrationList = new object[2];
            (m_AvailableCalibrations.AvailableCalibrations[index].CalibrationList as object[])[0] = calibList01;
            (m_AvailableCalibrations.AvailableCalibrations[index].CalibrationList as object[])[1] = calibList02;
            // Generating defaults always marks the object as initialised and selects the new
            // entry. This happens even in the constructor, although the constructor resets the
            // flag right afterwards.
            this.m_IsInitialized = true;
            this.m_CalcIdx = index;
        }

        /// <summary>
        /// Methode zur Prüfung ob im aktuellen Arbeitsabschnitt eine gültige 
        /// Kalibrierung vorhanden ist.
        /// </summary>
        /// <returns>True falls in der Datei ein gültiger Eintrag gefunden wird.</returns>
        public bool IsCalibrated()
        {
            return this.m_IsInitialized;
        }

        /// <summary>
        /// Methode zum Auslesen der Kalibrierung aus der Kalibrierdatei ausgehend von der Seriennummer des Systems.
        /// Nur von <see cref="IMTBCalibration"/> erforderlich.
        /// </summary>
        /// <param name="calibrationData">Kalibrierdaten als entsprechende Struktur.</param>
        /// <returns>True falls kein Fehler bei der Kalibrierung auftritt, ansonsten false.</returns>
        public bool GetCalibration(out MTBRTCalibration calibrationData)
        {
            // The parameterless overload searches for the empty serial number, not for the serial
            // number used when loading.
            return this.GetCalibration(out calibrationData, "");
        }

        /// <summary>
        /// Methode zum Auslesen der Kalibrierung aus der Kalibrierdatei ausgehend von der Seriennummer des Systems.
        /// </summary>
        /// <param name="calibrationData">Kalibrierdaten als entsprechende Struktur.</param>
        /// <param name="serialNumber">Seriennummer für die der Kalibrierwert gesucht werden soll.</param>
        /// <returns>True falls kein Fehler bei der Kalibrierung auftritt, ansonsten false.</returns>
        public bool GetCalibration(out MTBRTCalibration calibrationData, string serialNumber)
        {
            if (this.m_IsInitialized == false)
            {
                calibrationData = null;
                return false;
            }

            int index = GetCalibrationIndexForSerialNumber(serialNumber);
            if (index == -1)
            {
                calibrationData = null;
                return false;
            }
            // A successful read also moves the selection. Later diameter and position lookups then
            // use this serial number's entry.
            this.m_CalcIdx = index;
            calibrationData = this.m_AvailableCalibrations.AvailableCalibrations[index];
            return true;
        }

        /// <summary>
        /// Methode zum Überschreiben der Kalibrierung im Zwischenspeicher ausgehend von der Seriennummer des Systems.
        /// Nur von der Schnittstelle <see cref="IMTBCalibration"/> erforderlich.
        /// </summary>
        /// <param name="calibrationData">Kalibrierdaten als entsprechende Struktur.</param>
        /// <returns>True falls kein Fehler bei der Kalibrierung auftritt, ansonsten false.</returns>
        public bool SetCalibration(MTBRTCalibration calibrationData)
        {
            // The parameterless overload writes the data under the empty serial number.
            return this.SetCalibration(calibrationData, "");
        }

        /// <summary>
        /// Methode zum Überschreiben der Kalibrierung im Zwischenspeicher ausgehend von der Seriennummer des Systems.
        /// </summary>
        /// <param name="calibrationData">Kalibrierdaten als entsprechende Struktur.</param>
        /// <param name="serialNumber">Seriennummer für die der Kalibrierwert geschrieben werden soll.</param>
        /// <returns>True falls kein Fehler bei der Kalibrierung auftritt, ansonsten false.</returns>
        public bool SetCalibration(MTBRTCalibration calibrationData, string serialNumber)
        {
            if (this.m_IsInitialized == false)
            {
                return false;
            }

            int index = GetCalibrationIndexForSerialNumber(serialNumber);
            if (index == -1)
            {
                // For an unknown serial number a default entry is created first, and it selects
                // the index. The supplied data then replaces that entry.
                if (GenerateStandardCalibrationData(serialNumber) == false)
                {
                    return false;
                }
            }
            else
            {
                this.m_CalcIdx = index;
            }
            // The stored object is the caller's own instance. Later changes the caller makes to it
            // change the cache as well. Nothing is written to disk until StoreToFile or
            // StoreCalibration is called.
            m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx] = calibrationData;
            return true;
        }

        /// <summary>
        /// Methode zum generieren einer Kalibrierung für den aktuell ausgewählten Arbeitsabschnitt ausgehend von der übergebenen
        /// Seriennummer. Es wird eine Standardkalibrierung generiert.
        /// </summary>
        /// <param name="serialNumber">Seriennummer für die der Standardwert generiert werden soll.</param>
        /// <returns>True - falls kein Fehler bei der Generierung aufgetreten ist.</returns>
        public bool GenerateStandardCalibrationData(string serialNumber)
        {
            if (this.m_IsInitialized == false)
            {
                return false;
            }
            GenerateDefaultValues(serialNumber);
            return true;
        }

        /// <summary>
        /// Methode zum Übertragen der Kalibrierdaten in die Hardware.
        /// Für SCAN-Module nicht erforderlich.
        /// </summary>
        /// <param name="calibrationData">Kalibrierdaten als entsprechende Struktur.</param>
        /// <returns>True falls kein Fehler bei der Übertragung auftritt, ansonsten false.</returns>
        public bool SendCalibrationToHardware(MTBRTCalibration calibrationData)
        {
            // Scan modules have nothing to send to the hardware, so this always reports false.
            return false;
        }

        /// <summary>
        /// Methode zum Speichern der aktuellen Kalibrierung in die Kalibrierdatei.
        /// </summary>
        /// <returns>True falls kein Fehler bei der Speicherung auftritt, ansonsten false.</returns>
        public bool StoreToFile()
        {
            if (this.m_IsInitialized == false)
            {
                return false;
            }
            return m_AvailableCalibrations.StoreToFile(this.m_Path);
        }

        /// <summary>
        /// Methode zum Neuladen der Kalibrierung aus der Kalibrierdatei. Dabei wird der aktuelle Zwischenspeicher überschrieben.
        /// </summary>
        /// <returns>True falls kein Fehler beim Neuladen der Datei auftritt, ansonsten false.</returns>
        public bool ReloadFromFile()
        {
            // Without a previous LoadOrCreateCalibration there is no path, so there is nothing to
            // reload.
            if (this.m_Path == "")
                return false;

            bool returnValue = false;
            // This repeats the load branch of LoadOrCreateCalibration with the stored serial
            // number. A missing or unreadable file is overwritten with defaults.
            if (this.m_AvailableCalibrations.LoadFromFile(this.m_Path))
            {
                if (m_AvailableCalibrations.AvailableCalibrations.Count == 0)
                {
                    GenerateDefaultValues(this.m_startSerialNumber);
                    m_AvailableCalibrations.StoreToFile(this.m_Path);
                }
                else
                {
                    this.m_CalcIdx = GetCalibrationIndexForSerialNumber(this.m_startSerialNumber);
                    if (this.m_CalcIdx == -1)
                    {
                        //es wurde keine Kalibrierung zur aktuellen Seriennummer gefunden. Hier müssen die Default-Werte generiert werden
                        GenerateDefaultValues(this.m_startSerialNumber);
                    }
                }
                this.m_IsInitialized = true;
                returnValue = true;
            }
            else
            {
                GenerateDefaultValues(this.m_startSerialNumber);
                m_AvailableCalibrations.StoreToFile(this.m_Path);
                this.m_IsInitialized = true;
                returnValue = true;
            }

            // After a reload the conversion runs again, because the file may have been replaced by
            // an older structure version.
            if (returnValue == true)
            {
                if (ConvertVersion() == true)
                {
                    this.StoreToFile();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Methode zum Neuladen der Kalibrierung aus der Hardware. Für Module ohne Sensorik der Pinhole nicht erforderlich.
        /// </summary>
        /// <returns>True falls kein Fehler beim Neuladen der Hardware auftritt, ansonsten false.</returns>
        public virtual bool ReloadFromHardware()
        {
            // This method is virtual, so derived classes for modules with pinhole sensors can read
            // the calibration from the hardware.
            return false;
        }

        /// <summary>
        /// Methode zur Abfrage des Durchmesserwertes bei Kenntnis des Einstellwertes.
        /// </summary>
        /// <param name="absValue">Absolut Wert aus der Kalibrierung.</param>
        /// <returns>Durchmesserwert für absValue.</returns>
        public double GetDiameterFromAbsValue(double absValue)
        {
            if (this.m_IsInitialized == false)
            {
                return absValue;
            }

            // The first SimpleInOut list in the array is used as the diameter table. This is the
            // inverse lookup of GetAbsValueFromDiameter: the setting is mapped back to a diameter.
            for (int calibIdx = 0; calibIdx < (m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationList as object[]).Length; calibIdx++)
            {
                if (((m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationList as object[])[calibIdx] as object) is MTBRTCalibrationListSimpleInOut)
                {
                    // The cast is safe because of the type test just above it. Any further
                    // SimpleInOut lists after the first are ignored.
                    return (((m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationList as object[])[calibIdx] as object) as MTBRTCalibrationListSimpleInOut).GetInputFromOutput(absValue);
                }
            }

            //ansonsten einfach absValue wieder zurückgeben
            return absValue;
        }

        /// <summary>
        /// Methode zur Abfrage des Einstellwertes bei Kenntnis des Durchmesserwertes.
        /// </summary>
        /// <param name="diameter">Durchmesserwert in [µm].</param>
        /// <returns>Absolutwert für die Durchmessereinstellung.</returns>
        public double GetAbsValueFromDiameter(double diameter)
        {
            if (this.m_IsInitialized == false)
            {
                return diameter;
            }

            // This uses the same table as GetDiameterFromAbsValue, in the forward direction. With
            // linear interpolation between the default pairs (25, 120) and (80, 180), the midpoint
            // of the first values, 52.5, maps to the midpoint of the second values, 150.
            for (int calibIdx = 0; calibIdx < (m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationList as object[]).Length; calibIdx++)
            {
                if (((m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationList as object[])[calibIdx] as object) is MTBRTCalibrationListSimpleInOut)
                {
                    return (((m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationList as object[])[calibIdx] as object) as MTBRTCalibrationListSimpleInOut).GetOutputFromInput(diameter);
                }
            }

            //ansonsten einfach diameter wieder zurückgeben
            return diameter;
        }

        /// <summary>
        /// Methode zum Lesen der X-Motorposition für den
        /// Einbau des LSM800 Pinholesystems.
        /// </summary>
        /// <returns>X-Motorposition in Schritten.</returns>
        public double GetPositionX()
        {
            if (this.m_IsInitialized == false)
            {
                return 144.0;
            }

            // The first entry with the key PositionXSteps inside a unique-data group decides the
            // result. A value that cannot be parsed does not stop the search, so a later entry
            // with the same key can still supply the position.
            for (int calibIdx = 0; calibIdx < (m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationList as object[]).Length; calibIdx++)
            {
                if (((m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationList as object[])[calibIdx] as object) is MTBRTCalibrationListUniqueData)
                {
                    for (int calibUniqueIdx = 0; calibUniqueIdx < (((m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationList as object[])[calibIdx] as object) as MTBRTCalibrationListUniqueData).CalibrationUniqueDataValues.Count; calibUniqueIdx++)
                    {
                        MTBRTCalibrationUniqueDataValue calibValue = (((m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationList as object[])[calibIdx] as object) as MTBRTCalibrationListUniqueData).CalibrationUniqueDataValues[calibUniqueIdx];

                        if (calibValue.Key == "PositionXSteps")
                        {
                            double tempValue = 144.0;
                            // TryParse uses the current culture. If parsing fails, the search goes
                            // on, and 144 is returned only when no entry parses.
                            if (double.TryParse(calibValue.Value, out tempValue))
                            {
                                return tempValue;
                            }
                        }
                    }
                }
            }

            // 144 is the same value that GenerateDefaultValues and the conversion write, so a
            // missing key behaves like a default calibration.
            return 144.0;
        }

        /// <summary>
        /// Methode zum Lesen der Y-Motorposition für den
        /// Einbau des LSM800 Pinholesystems.
        /// </summary>
        /// <returns>Y-Motorposition in Schritten.</returns>
        public double GetPositionY()
        {
            if (this.m_IsInitialized == false)
            {
                return 144.0;
            }

            // This works the same way as GetPositionX, but for the key PositionYSteps.
            for (int calibIdx = 0; calibIdx < (m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationList as object[]).Length; calibIdx++)
            {
                if (((m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationList as object[])[calibIdx] as object) is MTBRTCalibrationListUniqueData)
                {
                    for (int calibUniqueIdx = 0; calibUniqueIdx < (((m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationList as object[])[calibIdx] as object) as MTBRTCalibrationListUniqueData).CalibrationUniqueDataValues.Count; calibUniqueIdx++)
                    {
                        MTBRTCalibrationUniqueDataValue calibValue = (((m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationList as object[])[calibIdx] as object) as MTBRTCalibrationListUniqueData).CalibrationUniqueDataValues[calibUniqueIdx];

                        if (calibValue.Key == "PositionYSteps")
                        {
                            double tempValue = 144.0;
                            if (double.TryParse(calibValue.Value, out tempValue))
                            {
                                return tempValue;
                            }
                        }
                    }
                }
            }

            // 144 is returned as the fallback, matching the default Y value that is written to the
            // file.
            return 144.0;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns the index of the first entry whose serial number matches exactly
        /// (case-sensitive), or -1. A null serial number is searched as an empty string, so null
        /// and "" select the same entry. If entries are duplicated, only the first one is ever
        /// found.
        /// </summary>
        private int GetCalibrationIndexForSerialNumber(string serialNumber)
        {
            string calcSerialNumber = "";
            if (serialNumber != null)
            {
                calcSerialNumber = serialNumber;
            }
            for (int i = 0; i < m_AvailableCalibrations.AvailableCalibrations.Count; i++)
            {
                if (calcSerialNumber == m_AvailableCalibrations.AvailableCalibrations[i].SerialNumber)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Upgrades the entry selected by m_CalcIdx from an older structure version and returns
        /// true only if something was changed, so that callers write the file again only then. Only
        /// the selected entry is upgraded; entries for other serial numbers keep their stored
        /// version.
        /// </summary>
        private bool ConvertVersion()
        {
            // nur bei initialisierter Kalibrierung prüfen, sonst nichts ändern
            if (this.m_IsInitialized == false) return false;

            // Falls AvailableCalibrations nicht instanziiert ist tue nichts ... 
            if (this.m_AvailableCalibrations.AvailableCalibrations == null) return false;

            // Aktuelle Version Initialisieren
            Version currentVersion = new Version(1, 0, 1, 0);

            // Struktur-Version der Datenstruktur der gelesenen Kalibrierung ermitteln
            Version calibVersion = new Version(m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx].CalibrationInformation.StructureVersion);

            // wenn die Kalibrierung die aktuellste Version hat tue nichts ...
            if (calibVersion >= currentVersion) return false;

            bool refConvert = false;

            if (calibVersion == new Version(1, 0, 0, 0))
            {
                // The entry is taken from the list and passed by ref. Convert_1_0_0_0 changes its
                // contents in place and never assigns a new object, so the stored entry is changed
                // directly.
                MTBRTCalibration tempCalibration = this.m_AvailableCalibrations.AvailableCalibrations[this.m_CalcIdx];
                refConvert = Convert_1_0_0_0(ref tempCalibration, currentVersion);
            }

            return refConvert;
        }

        private bool Convert_1_0_0_0(ref MTBRTCalibration calibrationData, Version newVersion)
        {
            // Konvertierung Pinhole-Kalibrierung von 1.0.0.0 Kalibierung auf 1.0.1.0
            #region Initial checking ob von der alten Version gewandelt werden soll ...
            // kommt eine leere Struktur daher: abbrechen
            if (calibrationData == null) return false;

            // nur konvertieren wenn die alte Struktur vorliegt ...
            Version calibOldVersion = new Version(1, 0, 0, 0);

            #endregion Initial checking ob von der alten Version gewandelt werden soll ...

            // Wandlung auf aktuelle Version S. 1.0.1.0
            if (newVersion == new Version(1, 0, 1, 0))
            {
                #region Konvertierung von 1.0.0.0 auf 1.0.1.0

                // Für Version 1.0.1.0 kommt hinzu die gemeinsame Version für PinholeDiameter und ...
                int calibrationDataListUniqueDataIndex = -1;
                // A missing list is treated as empty, so the following steps append a new slot
                // instead of indexing null.
                if (calibrationData.CalibrationList == null)
                {
                    calibrationData.CalibrationList = new object[0];
                }
                // The first null slot or the first existing unique-data group is reused as the
                // target. Slots after it are not looked at. An existing group is overwritten and
                // its previous keys are dropped.
                for (int cnt = 0; cnt < (calibrationData.CalibrationList as object[]).Length; cnt++)
                {
                    if ((calibrationData.CalibrationList as object[])[cnt] == null)
                    {
                        calibrationDataListUniqueDataIndex = cnt;
                        break;
                    }
                    if ((calibrationData.CalibrationList as object[])[cnt] is MTBRTCalibrationListUniqueData)
                    {
                        calibrationDataListUniqueDataIndex = cnt;
                        break;
                    }
                }

                // ... Gruppierung der Kalibrierwerte
                if (calibrationDataListUniqueDataIndex == -1)
                {
                    //Element muss angehängt werden
                    object[] newCalibrationList = new object[(calibrationData.CalibrationList as object[]).Length + 1];
                    // The array is copied into one that is one slot longer, because arrays cannot
                    // grow. For example, a list holding only the diameter table (length 1) becomes
                    // length 2, and the new group is stored at index 1.
                    for (int cnt = 0; cnt < (calibrationData.CalibrationList as object[]).Length; cnt++)
                    {
                        newCalibrationList[cnt] = (calibrationData.CalibrationList as object[])[cnt];
                    }
                    calibrationData.CalibrationList = newCalibrationList;
                    calibrationDataListUniqueDataIndex = newCalibrationList.Length - 1;
                }

                // dieser Neueintrag wird hinzugefügt
                MTBRTCalibrationListUniqueData positionData = new MTBRTCalibrationListUniqueData();
                // These are the same keys and values as in GenerateDefaultValues, so converted and
                // newly generated entries read the same positions.
                positionData.CalibrationUniqueDataValues.Add(new MTBRTCalibrationUniqueDataValue() { Key = "PositionXSteps", Value = "144" });
                positionData.CalibrationUniqueDataValues.Add(new MTBRTCalibrationUniqueDataValue() { Key = "PositionYSteps", Value = "144" });
                (calibrationData.CalibrationList as object[])[calibrationDataListUniqueDataIndex] = positionData;

                #region update calibration information structure version
                // We convert to new version
                calibrationData.CalibrationInformation.StructureVersion = newVersion.ToString(4);
                #endregion update calibration information structure version

                return true;
                #endregion Konvertierung von 1.0.0.0 auf 1.0.1.0
            }

            return false;
        }

        #endregion Private Methods
    }
}
