namespace ZENLELIO.MTB.MicControl
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.Linq;
  using System.Xml;

  using log4net;

  using ZENLELIO.MTB.Api;
  using ZENLELIO.MTB.MicControl.Calibration;

  ///<summary>
  /// Klasse zum Ansteuern des Pinhole
  /// Load/Save-Exception: no new Exceptions
  ///</summary>
  public class MTBRTCtrlPinholeLSM800 : MTBCtrlComponent, IMTBRTPinhole, IMTBCalibration, IMTBRTLens, ISupportsCalibrationDirectory
  {
    #region Private Fields

    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    #endregion Private Fields

    private string m_XAxisID;

    private string m_YAxisID;

    private string m_DiameterID;

    private MTBRTCtrlStandAloneServoLSM m_XAxisServo;

    private MTBRTCtrlStandAloneServoLSM m_YAxisServo;

    private MTBRTCtrlStandAloneCalibratedServoLSM m_DiameterServo;

    private MTBRTPinholeCalibrationLSM800 m_CalibrationData;

    private string m_CalibrationFilePath;

    private double m_FocalDistance;

    #region Constructors and Destructors

    ///<summary>
    /// Initialisierung
    ///</summary>
    public MTBRTCtrlPinholeLSM800(MTBCtrlDevice device)
      : base(device)
    {
      this.m_IsCan29 = false;
      this.m_UseMonitoringThreads = false;

      this.m_XAxisServo = null;
      this.m_YAxisServo = null;
      this.m_DiameterServo = null;
      // Set here so the calibration getters and setters work before FinishInitialization runs.
      this.m_CalibrationData = new MTBRTPinholeCalibrationLSM800();
      // Used as FocalDistance when the XML has no "FocalDistance" node.
      this.m_FocalDistance = 160.0;
    }

    internal void SetPinholeDiameterControl(MTBRTCtrlStandAloneCalibratedServoLSM phDiameterControl)
    {
      this.m_DiameterServo = phDiameterControl;

      // In case the system is calibrated we need some adjustments to the hardware
      MTBRTCalibration tmpCalibration;
      // The servo may be attached after calibration data was loaded. The calibration is pushed to
      // it right away so the hardware matches the stored data.
      if (this.IsCalibrated() && this.m_CalibrationData.GetCalibration(out tmpCalibration))
      {
        this.SendCalibrationToHardware(tmpCalibration);
      }
    }

    #endregion Constructors and Destructors

    #region Public Methods and Operators

    ///<summary>
    /// Reads values for axes and diameter-servo from XMLNode
    ///</summary>
    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      // Base settings are read even when the node is null.
      base.InitFromXML(node, toCompare);

      if (node == null)
      {
        // nothing to read here
        return;
      }

      // If the node is absent, CalibrationDirectory keeps its previous value, which is null on
      // first use.
      XmlNode tmpNode = node["CalibrationDirectory"];
      if (tmpNode != null)
      {
        this.CalibrationDirectory = tmpNode.InnerText;
      }

      string tag = string.Empty;
      if (this.ID.Contains('_'))
      {
        // The tag keeps the underscore and everything after the first one. For example, ID "A_2"
        // gives "_2", so the axis IDs read below get "_2" appended and the pinhole finds the
        // servos of its own instance.
        tag = this.ID.Substring(this.ID.IndexOf('_'));
      }

      tmpNode = node["XAxisID"];
      if (tmpNode != null)
      {
        this.m_XAxisID = tmpNode.InnerXml + tag;
      }
      else
      {
        this.m_XAxisID = string.Empty;
      }

      tmpNode = node["YAxisID"];
      if (tmpNode != null)
      {
        this.m_YAxisID = tmpNode.InnerXml + tag;
      }
      else
      {
        this.m_YAxisID = string.Empty;
      }

      tmpNode = node["DiameterID"];
      if (tmpNode != null)
      {
        this.m_DiameterID = tmpNode.InnerXml + tag;
      }
      else
      {
        this.m_DiameterID = string.Empty;
      }

      tmpNode = node["FocalDistance"];

      if (tmpNode != null)
      {
        // On a failed parse TryParse writes 0 into m_FocalDistance, so the 160.0 default is lost.
        // A missing node instead keeps the value held before.
        if (!double.TryParse(tmpNode.InnerXml, NumberStyles.Any, CultureInfo.InvariantCulture, out this.m_FocalDistance))
        {
          log.Error("MTBRTCtrlPinholeLSM800::InitFromXML(): Error at converting 'FocalDistance'-node!");
          return;
        }
      }
      else
      {
        log.Error("MTBRTCtrlPinholeLSM800::InitFromXML(): 'FocalDistance'-node not found in xml!");
      }
    }


    ///<summary>
    /// Liest Position und Parameter der Hardware aus.
    ///</summary>
    public override bool InitFromHardware()
    {
      // No hardware is read while a configuration change is pending. The caller gets false.
      if (this.ConfigurationHasChanged)
      {
        return false;
      }

      if (log.IsDebugEnabled)
        log.Debug("InitFromHardware - MTBRTCtrlPinholeLSM800");
      return base.InitFromHardware();
    }

    public override bool FinishInitialization()
    {
      // Base initialization runs first and its result is returned unchanged, even if no servo was
      // found.
      bool tmpBaseResult = base.FinishInitialization();

      // get pointer to axes-servos from root
      int allCount = this.m_Device.GetRoot().GetDeviceCountFullConfig();

      // An empty ID skips the search and leaves the field as it was. Only the first component with
      // a matching ID counts. If it has the wrong type, the rest of that device is skipped, but
      // later devices are still searched.
      if (!string.IsNullOrEmpty(this.m_XAxisID))
      {
        // loop through devices
        for (int j = 0; j < allCount; j++)
        {
          IMTBDevice tmpDev = this.m_Device.GetRoot().GetDeviceFullConfig(j);

          // loop through components
          for (int i = 0; i < tmpDev.GetComponentCountFullConfig(); i++)
          {
            IMTBComponent tmpComp = tmpDev.GetComponentFullConfig(i);
            if (tmpComp.ID == this.m_XAxisID)
            {
              MTBRTCtrlStandAloneServoLSM tmpServo = tmpComp as MTBRTCtrlStandAloneServoLSM;
              if (tmpServo == null)
              {
                break;
              }

              this.m_XAxisServo = tmpServo;
              break;
            }
          }

          if (this.m_XAxisServo != null)
          {
            break;
          }
        }
      }

      if (!string.IsNullOrEmpty(this.m_YAxisID))
      {
        // loop through devices
        for (int j = 0; j < allCount; j++)
        {
          IMTBDevice tmpDev = this.m_Device.GetRoot().GetDeviceFullConfig(j);

          // loop through components
          for (int i = 0; i < tmpDev.GetComponentCountFullConfig(); i++)
          {
            IMTBComponent tmpComp = tmpDev.GetComponentFullConfig(i);
            if (tmpComp.ID == this.m_YAxisID)
            {
              MTBRTCtrlStandAloneServoLSM tmpServo = tmpComp as MTBRTCtrlStandAloneServoLSM;
              if (tmpServo == null)
              {
                break;
              }

              this.m_YAxisServo = tmpServo;
              break;
            }
          }

          if (this.m_YAxisServo != null)
          {
            break;
          }
        }
      }

      // The servo here may already have been set through SetPinholeDiameterControl. A match found
      // here replaces it, and no match leaves it unchanged.
      if (!string.IsNullOrEmpty(this.m_DiameterID))
      {
        // loop through devices
        for (int j = 0; j < allCount; j++)
        {
          IMTBDevice tmpDev = this.Device.GetRoot().GetDeviceFullConfig(j);

          // loop through components
          for (int i = 0; i < tmpDev.GetComponentCountFullConfig(); i++)
          {
            IMTBComponent tmpComp = tmpDev.GetComponentFullConfig(i);
            if (tmpComp.ID == this.m_DiameterID)
            {
              MTBRTCtrlStandAloneCalibratedServoLSM tmpServo = tmpComp as MTBRTCtrlStandAloneCalibratedServoLSM;
              if (tmpServo == null)
              {
                break;
              }

              this.m_DiameterServo = tmpServo;
              break;
            }
          }

          if (this.m_DiameterServo != null)
          {
            break;
          }
        }
      }

      this.m_CalibrationFilePath = string.Empty;
      // Calibration data is rebuilt on every call, so anything set through SetCalibration before
      // this point is replaced by what is loaded or created from the file.
      this.m_CalibrationData = new MTBRTPinholeCalibrationLSM800();
      MTBRTCalibration tmpCalibration;
      // Short-circuit order matters: the file is loaded only if a directory was found, and
      // hardware is updated only if loading and reading the calibration both succeed. This runs
      // after the servo search because SendCalibrationToHardware needs m_DiameterServo.
      if (MTBRTCalibrationHelper.FindCalibrationFilesDirectory(this, out this.m_CalibrationFilePath)
          && this.m_CalibrationData.LoadOrCreateCalibration(this.m_CalibrationFilePath, this.ID, null)
          && this.m_CalibrationData.GetCalibration(out tmpCalibration))
      {
        this.SendCalibrationToHardware(tmpCalibration);
      }

      // calibrate
      if (this.m_XAxisServo != null)
      {
        // Uncalibrated pinholes are centred. Calibrated ones go to the stored X position, which is
        // always given in "Steps" whatever unit the servo reports.
        if (!this.m_CalibrationData.IsCalibrated())
        {
          // not calibrated -> move to the middle
          string steps = this.m_XAxisServo.GetPositionUnit(0);
          double minPos = this.m_XAxisServo.GetMinPosition(steps);
          double maxPos = this.m_XAxisServo.GetMaxPosition(steps);
          // Midpoint of the reported range in the servo's own position unit (index 0), so limits and
          // target share one unit. For example, limits 0 and 1000 give 500.
          double currentPos = minPos + (maxPos - minPos) / 2;
          this.m_XAxisServo.SetPosition(currentPos, steps, 0);
        }
        else
        {
          // SetPosition only if configuration has not changed
          // to ensure that this command will be send again after configuration switch
          if (!this.m_XAxisServo.Device.ConfigurationHasChanged)
          {
            this.m_XAxisServo.SetPosition(this.m_CalibrationData.GetPositionX(), "Steps", 0);
          }
        }
      }
      else
      {
        log.Error("MTBRTCtrlPinhole::InitFromHardware(): m_XAxisServo is empty!");
      }

      if (this.m_YAxisServo != null)
      {
        // Same rule as for X, using the stored Y position.
        if (!this.m_CalibrationData.IsCalibrated())
        {
          // not calibrated -> move to the middle
          string steps = this.m_YAxisServo.GetPositionUnit(0);
          double minPos = this.m_YAxisServo.GetMinPosition(steps);
          double maxPos = this.m_YAxisServo.GetMaxPosition(steps);
          double currentPos = minPos + (maxPos - minPos) / 2;
          this.m_YAxisServo.SetPosition(currentPos, steps, 0);
        }
        else
        {
          // SetPosition only if configuration has not changed
          // to ensure that this command will be send again after configuration switch
          if (!this.m_YAxisServo.Device.ConfigurationHasChanged)
          {
            this.m_YAxisServo.SetPosition(this.m_CalibrationData.GetPositionY(), "Steps", 0);
          }
        }
      }
      else
      {
        log.Error("MTBRTCtrlPinhole::InitFromHardware(): m_YAxisServo is empty!");
      }

      return tmpBaseResult;
    }

    public override void Init()
    {
      base.Init();
    }

    ///<summary>
    /// Dispose
    ///</summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (log.IsDebugEnabled)
          log.Debug("Dispose - MTBRTCtrlPinhole");
      }
      catch (Exception ex)
      {
        log.Error(this + "::Dispose(): caused exception: '" + ex.Message + "'!", ex);
      }
      finally
      {
        // The base dispose runs in finally, so it is reached even if logging throws.
        base.Dispose(disposing);
      }
    }

    ///<summary>
    /// true, falls Diameter-Hardware ansteuerbar ist, sonst false
    ///</summary>
    public bool HasDiameterControl()
    {
      return this.m_DiameterServo != null;
    }

    ///<summary>
    /// true, falls X-Hardware ansteuerbar ist, sonst false
    ///</summary>
    public bool HasXControl()
    {
      return this.m_XAxisServo != null;
    }

    ///<summary>
    /// true, falls Y-Hardware ansteuerbar ist, sonst false
    ///</summary>
    public bool HasYControl()
    {
      return this.m_YAxisServo != null;
    }

    ///<summary>
    /// Gibt den Zeiger auf den X-Motor.
    /// </summary>
    /// <returns>Zeiger auf den X-Motor. falls kein Motor vorhanden, null.</returns>
    public IMTBContinual GetXPosControl()
    {
      // Null until FinishInitialization finds a servo with the configured X axis ID.
      if (this.m_XAxisServo == null)
      {
        return null;
      }
      return this.m_XAxisServo;
    }

    ///<summary>
    /// Gibt den Zeiger auf den Y-Motor.
    /// </summary>
    /// <returns>Zeiger auf den Y-Motor. falls kein Motor vorhanden, null.</returns>
    public IMTBContinual GetYPosControl()
    {
      if (this.m_YAxisServo == null)
      {
        return null;
      }
      return this.m_YAxisServo;
    }

    ///<summary>
    /// Gibt den Zeiger auf den Diameter-Motor.
    /// </summary>
    /// <returns>Zeiger auf den Diameter-Motor. falls kein Motor vorhanden, null.</returns>
    public IMTBContinual GetDiameterControl()
    {
      if (this.m_DiameterServo == null)
      {
        return null;
      }
      return this.m_DiameterServo;
    }

    ///<summary>
    /// Reports, if the pinhole has already been calibrated.
    ///</summary>
    ///<returns>true, if the pinhole has been calibrated, false if not.</returns>
    public bool IsCalibrated()
    {
      if (this.m_CalibrationData == null)
      {
        return false;
      }
      return this.m_CalibrationData.IsCalibrated();
    }

    ///<summary>
    /// Returns the calibration of the pinhole.
    ///</summary>
    ///<remarks>
    /// The represented calibration data will only be returned if the original dataset
    /// has been marked as calibrated.
    ///</remarks>
    ///<param name="calibrationData">(out) contains the calibration data if this.IsCalibrated</param>
    ///<returns>true if calibration has been returned successfully, false if not.</returns>
    public bool GetCalibration(out MTBRTCalibration calibrationData)
    {
      // An empty serial number selects the calibration that is not tied to a specific device.
      return this.GetCalibration(out calibrationData, string.Empty);
    }

    /// <summary>
    /// Liefert die Kalibrierung des Pinhole, die fuer das zu gebende Endgeraet gueltig
    /// ist.
    /// </summary>
    /// <param name="calibrationData">(out) enthaelt die Kalibrierdaten sofern eine Kalibrierung vorliegt. </param>
    /// <param name="serialNumber"> In die Seriennummer des Endgeraets</param>
    /// <returns> true, falls <code>IsCalibrated</code> true liefert und die Kalibrierdaten erfolgreich gelesen wurden, sonst false.</returns>
    /// <remarks> Die abgefragte Kalibrierung wird nur zurueckgegeben, falls der originale Datensatz als kalibriert erkannt wurde.</remarks>
    public bool GetCalibration(out MTBRTCalibration calibrationData, string serialNumber)
    {
      if (this.m_CalibrationData == null)
      {
        calibrationData = null;
        return false;
      }
      return this.m_CalibrationData.GetCalibration(out calibrationData, serialNumber);
    }

    ///<summary>
    /// Sets or updates the the calibration of the pinhole.
    ///</summary>
    ///<remarks>
    /// The represented calibration data will only be copied if the submitted dataset
    /// has been marked as calibrated.
    ///</remarks>
    ///<param name="calibrationData">(in) contains the calibration data which will be taken over if they are marked as calibrated</param>
    ///<returns>true if calibration data were taken over successfully, false if not.</returns>
    public bool SetCalibration(MTBRTCalibration calibrationData)
    {
      // An empty serial number stores the calibration that is not tied to a specific device.
      return this.SetCalibration(calibrationData, string.Empty);
    }

    /// <summary>
    /// Setzt die Kalibrierung des Pinhole fuer das angegebene Endgeraet.
    /// </summary>
    /// <param name="calibrationData">
    /// Contains the calibration data which will be taken over if they are marked as calibrated.
    /// </param>
    /// <param name="serialNumber">In die Seriennummer des Endgeraets</param>
    /// <returns>
    /// true, falls die Kalibrierdaten erfolgreich uebernommen wurden, sonst false.
    /// </returns>
    /// <remarks>
    /// Die represented calibration data will only be copied if the submitted dataset
    /// has been marked as calibrated.
    /// </remarks>
    public bool SetCalibration(MTBRTCalibration calibrationData, string serialNumber)
    {
      if (this.m_CalibrationData == null)
      {
        return false;
      }
      return this.m_CalibrationData.SetCalibration(calibrationData, serialNumber);
    }

    /// <summary>
    /// Generates calibration data for the specified system
    /// </summary>
    /// <param name="serialNumber">In die Seriennummer des Endgeraets</param>
    public bool GenerateStandardCalibrationData(string serialNumber)
    {
      if (this.m_CalibrationData == null)
      {
        return false;
      }
      return this.m_CalibrationData.GenerateStandardCalibrationData(serialNumber);
    }

    ///<summary>
    /// Sends the pinhole calibration to the real hardware, if possible.
    ///</summary>
    ///<remarks>
    /// All necessary steps to tune the hardware will be taken, e.g. send diameter calibration to diameter control
    ///</remarks>
    ///<returns>true if all calibration info could be send to the hardware - otherwise false</returns>
    public bool SendCalibrationToHardware(MTBRTCalibration calibrationData)
    {
      // Without a diameter servo there is nothing to tune, so the calibration counts as not sent.
      if (this.m_DiameterServo == null)
      {
        return false;
      }
      if (calibrationData.CalibrationList == null)
      {
        return false;
      }
      if (calibrationData.CalibrationList.Length < 1)
      {
        return false;
      }

      // Only the first calibration list entry is used, and only when it is a
      // MTBRTCalibrationListSimpleInOut. Other types send nothing and the method still returns
      // true.
      if (calibrationData.CalibrationList[0] is MTBRTCalibrationListSimpleInOut)
      {
        this.m_DiameterServo.SetCalibrationDatas(calibrationData.CalibrationList[0] as MTBRTCalibrationListSimpleInOut);
      }

      return true;
    }

    ///<summary>
    /// Stores MTBRTCalibration in xmlformat
    ///</summary>
    public bool StoreToFile()
    {
      if (this.m_CalibrationData == null)
      {
        return false;
      }
      return this.m_CalibrationData.StoreToFile();
    }

    ///<summary>
    /// Loads MTBRTCalibration from file
    ///</summary>
    public bool ReloadFromFile()
    {
      if (this.m_CalibrationData == null)
      {
        return false;
      }
      return this.m_CalibrationData.ReloadFromFile();
    }

    public virtual bool ReloadFromHardware()
    {
      if (this.m_CalibrationData == null)
      {
        return false;
      }
      return this.m_CalibrationData.ReloadFromFile();
    }

    #endregion Public Methods and Operators

    #region Properties

    public double FocalDistance
    {
      get
      {
        return this.m_FocalDistance;
      }
    }

    public string CalibrationDirectory { get; private set; }

    #endregion Properties
  }
}
