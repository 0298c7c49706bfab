/*
 * Holds configuration-driven control classes for a motorized move device, a changer objective and
 * several optical output ports. Each class reads its settings in InitFromXML after its base class
 * has read its own, wraps any parse failure in an MTBException, and sets ConfigurationHasChanged
 * when a previous configuration object differs. Move turns a speed in a chosen unit into a
 * clamped, signed AD value and passes it to the virtual MoveCmd. The port classes form a chain:
 * UpdateTotalMagnification multiplies the incoming total by the port's own factor, raises change
 * events, stores the result and hands it on. Events go to each subscriber separately through
 * AsyncHelper.FireAndForget, and a handler whose dispatch throws is unsubscribed.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Xml;
using System.Xml.XPath;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  #region MTBDevice

  /// <summary>
  /// MoveCmd and StopCmd are virtual. In this class MoveCmd only reports whether the motorization
  /// is Moveable, and StopCmd returns false, so any hardware action has to come from an override.
  /// </summary>
  public class MTBCtrlMove : MTBCtrlContinual, IMTBMove
  {
    #region initialization

    public MTBCtrlMove(MTBCtrlDevice device)
      : base(device)
    {
      // The scales start empty and are filled by InitFromXML. Move, GetSpeedUnit and the speed
      // range getters look units up in this table, so they depend on InitFromXML having run.
      m_SpeedScales = new MTBScales();
      // Passed by reference to MTBScales.InitFromXML, which may replace it with the unit the
      // configuration declares as default.
      m_SpeedDefaultUnit = "";
    }

    #endregion initialization

    #region properties

    public MTBScales SpeedScales
    {
      get { return m_SpeedScales; }
    }

    public string SpeedDefaultUnit
    {
      get { return m_SpeedDefaultUnit; }
      set { m_SpeedDefaultUnit = value; }
    }

    /// <summary>
    /// Lower AD bound taken from the default unit's scale in InitFromXML (0 before that). Move
    /// clamps to it whatever unit the caller asks for.
    /// </summary>
    public int MinSpeedADValue
    {
      get { return m_MinSpeedADValue; }
    }

    /// <summary>
    /// Upper AD bound, set the same way as the minimum and used the same way for clamping.
    /// </summary>
    public int MaxSpeedADValue
    {
      get { return m_MaxSpeedADValue; }
    }

    #endregion properties

    #region methods

    #region MTBfired Events

    /// <summary>Fires if the move has settled</summary>
    /// <since>2.4</since>
    public void OnMoveSpeedSettled()
    {
      // A null delegate means nobody has subscribed, so nothing is dispatched.
      if (MTBMoveSpeedSettledEvent != null)
      {
        // Walking the invocation list dispatches each subscriber on its own, so one failing
        // subscriber does not stop the others. The list is a snapshot array, so removing a handler
        // inside the loop is harmless.
        foreach (MTBMoveSpeedSettledHandler mh in MTBMoveSpeedSettledEvent.GetInvocationList())
        {
          try
          {
            // Only exceptions thrown by the FireAndForget call itself reach the catch below.
            AsyncHelper.FireAndForget(m_UniqueName, mh);
          }
          catch (Exception ex)
          {
            // The failing handler is removed, so it gets no later settled notifications.
            MTBMoveSpeedSettledEvent -= mh;
            AsyncHelper.TraceEventException(ex, MTBMoveSpeedSettledEvent);
          }
        }
      }
    }

    #endregion

    #region internal methods

    public virtual bool MoveCmd(int speed)
    {
      // Returns false for any motorization other than Moveable. Otherwise it returns true without
      // issuing anything, and overrides add the real command.
      if (m_Motorization != MTBMotorization.Moveable)
        return false;
      return true;
    }

    /// <summary>
    /// Receives the same AD-level speed as MoveCmd and simply forwards it.
    /// </summary>
    public virtual bool MoveCmdRaw(int speed)
    {
      return MoveCmd(speed);
    }

    public virtual bool StopCmd()
    {
      return false;
    }

    /// <summary>
    /// The synchronous flag is ignored here. Dispose calls this overload with false.
    /// </summary>
    public virtual bool StopCmd(bool synchronous)
    {
      return StopCmd();
    }

    #endregion internal methods

    #region XML methods

    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (node == null)
        return;
      if (log.IsDebugEnabled) log.Debug("InitFromXML");

      // The base runs first so that Name and m_ID, which the error messages below use, are already
      // set.
      base.InitFromXML(node, toCompare);

      try
      {
        // default speed
        XmlNode speedScale = node["SpeedScales"];
        // The default unit is passed by reference, so it can come out of this call changed.
        m_SpeedScales.InitFromXML(speedScale, ref m_SpeedDefaultUnit);
        // This exception is caught by the surrounding catch and rewrapped as errConfigFile with
        // E_XMLFILE_FORMAT, so callers see it only as the inner exception.
        if (m_SpeedScales.Count == 0) throw new MTBException(MTBResource.Instance.GetResString("errDefaultScale"), MTBException.E_XMLFILE, m_ID);
        // Both bounds come from the default unit's scale only.
        m_MinSpeedADValue = m_SpeedScales[m_SpeedDefaultUnit].MinADValue;
        m_MaxSpeedADValue = m_SpeedScales[m_SpeedDefaultUnit].MaxADValue;
      }
      catch (Exception ex)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBException.E_XMLFILE_FORMAT, ex, "Move \"" + Name + "\"");
      }

      #region compare to existing configuration

      // Unlike the other classes, this comparison runs even when the base has already flagged a
      // change. It can only set the flag, never clear it.
      if (toCompare != null)
      {
        MTBCtrlMove existConf = toCompare as MTBCtrlMove;
        // MoveSpeedScales
        if ((m_SpeedScales != existConf.m_SpeedScales) ||
            (m_SpeedDefaultUnit != existConf.m_SpeedDefaultUnit))
          ConfigurationHasChanged = true;
      }
      #endregion
    }
    #endregion XML methods

    #region IMTBMove Implementation

    /// <summary>
    /// The unit must be a key of m_SpeedScales; no fallback to the default unit is applied here.
    /// </summary>
    public double GetMinMoveSpeed(string unit)
    {
      return m_SpeedScales[unit].MinScaledValue;
    }

    public double GetMaxMoveSpeed(string unit)
    {
      return m_SpeedScales[unit].MaxScaledValue;
    }

    /// <summary>
    /// Rejected unless accessibility includes HardwareControl or LocalControl, and rejected
    /// whenever the device is locked. Example: m_InvertDirectionSimulated = -1 and moveSpeed = 2.5
    /// give sign -1. If 2.5 converts to AD 300 and the range is 10..255, the value is clamped to
    /// 255 and MoveCmd receives -255.
    /// </summary>
    public bool Move(double moveSpeed, string unit)
    {
      if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl |
                              MTBCtrlAccessibility.LocalControl)) == 0)
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBException.E_MTB_EXECUTION_REJECTED);
      if (IsLocked)
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBException.E_NOTLOCKED);

      // The sign comes from the product, so a speed of 0 (or a factor of 0) gives sign 0. The
      // command is then 0 even though the clamp below raises the magnitude to the minimum.
      int sign = Math.Sign((double)m_InvertDirectionSimulated * moveSpeed);
      moveSpeed = Math.Abs(moveSpeed);

      // A null or empty unit falls back to the default unit. Only the magnitude is converted; the
      // direction is restored afterwards.
      int tmpSpeed = m_SpeedScales[(string.IsNullOrEmpty(unit) ? m_SpeedDefaultUnit : unit)].GetADValue(moveSpeed);
      // The clamp uses the default unit's AD bounds even when another unit was used for the
      // conversion.
      if (tmpSpeed < m_MinSpeedADValue) tmpSpeed = m_MinSpeedADValue;
      if (tmpSpeed > m_MaxSpeedADValue) tmpSpeed = m_MaxSpeedADValue;

      int speed = sign * tmpSpeed;

      return MoveCmd(speed);
    }

    /// <summary>
    /// Same conversion as the unit-only overload. The lock check differs: the call is rejected only
    /// when another client holds the lock, so the locking client itself may move.
    /// </summary>
    public bool Move(string clientID, double moveSpeed, string unit)
    {
      if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl |
                              MTBCtrlAccessibility.LocalControl)) == 0)
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBException.E_MTB_EXECUTION_REJECTED);
      if (IsLockedForOtherClient(clientID))
        throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                               MTBException.E_WRONGLOCKINGID);

      int sign = Math.Sign((double)m_InvertDirectionSimulated * moveSpeed);
      moveSpeed = Math.Abs(moveSpeed);

      int tmpSpeed = m_SpeedScales[(string.IsNullOrEmpty(unit) ? m_SpeedDefaultUnit : unit)].GetADValue(moveSpeed);
      if (tmpSpeed < m_MinSpeedADValue) tmpSpeed = m_MinSpeedADValue;
      if (tmpSpeed > m_MaxSpeedADValue) tmpSpeed = m_MaxSpeedADValue;

      int speed = sign * tmpSpeed;

      return MoveCmd(speed);
    }

    /// <summary>
    /// Uses the same accessibility and lock checks as Move before calling StopCmd.
    /// </summary>
    public bool Stop()
    {
      if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBException.E_MTB_EXECUTION_REJECTED);
      if (IsLocked)
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBException.E_NOTLOCKED);

      return StopCmd();
    }
    /// <summary>
    /// Rejected only if a client other than clientID holds the lock.
    /// </summary>
    public bool Stop(string clientID)
    {
      if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBException.E_MTB_EXECUTION_REJECTED);
      if (IsLockedForOtherClient(clientID))
        throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBException.E_WRONGLOCKINGID);

      return StopCmd();
    }
    public int GetSpeedUnitCount()
    {
      return m_SpeedScales.Count;
    }

    /// <summary>
    /// Index 0 always reports the default unit, and the slot where the default unit is stored
    /// reports the entry at position 0, so the two swap places. Example: stored keys A, B, C with
    /// default B give 0 → B, 1 → A, 2 → C.
    /// </summary>
    public string GetSpeedUnit(int index)
    {
      if (index == 0)
        return m_SpeedScales[m_SpeedDefaultUnit].Unit;

      if ((string)m_SpeedScales.GetKey(index) == m_SpeedDefaultUnit)
        return m_SpeedScales.GetByIndex(0).Unit;  // exchange units

      return m_SpeedScales.GetByIndex(index).Unit;
    }

    #endregion IMTBMove Implementation

    #region IMTBMove Events

    public event MTBMoveSpeedSettledHandler MTBMoveSpeedSettledEvent;

    #endregion IMTBMove Events
    #endregion methods

    #region protected variables
    protected int m_Speed;
    protected MTBScales m_SpeedScales;
    protected string m_SpeedDefaultUnit;
    protected int m_MinSpeedADValue;
    protected int m_MaxSpeedADValue;
    #endregion protected variables

    #region IDisposable Implementation
    /// <summary>
    /// Requests a non-synchronous stop and swallows any exception from it, so the finally block
    /// still disposes the base.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (log.IsDebugEnabled) log.Debug("Dispose");
        StopCmd(false);
      }
      catch { }
      finally
      {
        base.Dispose(disposing);
      }
    }
    #endregion IDisposable Implementation

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  }

  #endregion MTBDevice

  #region MTBChanger

  /// <summary>
  /// An objective occupying a position in a changer. It holds optical data read from its XML node
  /// and can be copied into another changer position.
  /// </summary>
  public class MTBCtrlObjective : MTBCtrlChangerElement, IMTBObjective
  {
    #region protected variables
    protected double m_Magnification;
    protected double m_Aperture;
    protected MTBObjectiveImmersionTypes m_ImmersionType;
    protected MTBContrastTypes m_ContrastMethod;
    protected double m_WorkingDistance;
    protected MTBObjectiveFeatures m_Features;
    protected double m_TIRFAngleCorrection;
    protected string m_OrderNumber;
    #endregion protected variables

    #region initialization

    /// <summary>
    /// Defaults apply until InitFromXML runs: Air immersion, BF combined with Default contrast, and
    /// no features. Magnification and aperture stay 0.
    /// </summary>
    public MTBCtrlObjective(MTBCtrlChanger changer, int position)
      : base(changer, position)
    {
      m_ElementType = "MTBObjective";
      m_ImmersionType = MTBObjectiveImmersionTypes.Air;
      m_ContrastMethod = MTBContrastTypes.BF | MTBContrastTypes.Default;
      m_Features = MTBObjectiveFeatures.Nothing;
    }

    /// <summary>
    /// Copies every objective field from source. The changer and position come from the arguments.
    /// </summary>
    public MTBCtrlObjective(MTBCtrlChanger changer, int position, MTBCtrlObjective source)
      : base(changer, position, source)
    {
      m_Magnification = source.m_Magnification;
      m_Aperture = source.m_Aperture;
      m_ImmersionType = source.m_ImmersionType;
      m_ContrastMethod = source.m_ContrastMethod;
      m_WorkingDistance = source.m_WorkingDistance;
      m_Features = source.m_Features;
      m_TIRFAngleCorrection = source.m_TIRFAngleCorrection;
      m_OrderNumber = source.m_OrderNumber;
    }

    #endregion initialization

    #region internal properties
    public string OrderNumber { get { return m_OrderNumber; } }
    #endregion internal properties

    #region XML methods

    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (node == null)
        return;
      if (log.IsDebugEnabled) log.Debug("InitFromXML");

      base.InitFromXML(node, toCompare);

      try
      {
        // Magnification, Aperture
        string inputString = node["Magnification"].InnerXml;
        // The invariant culture makes a value such as "0.25" parse the same under any system
        // locale. A missing Magnification element throws a NullReferenceException, which the catch
        // rewraps.
        m_Magnification = double.Parse(inputString, System.Globalization.CultureInfo.InvariantCulture);
        inputString = node["Aperture"].InnerXml;
        m_Aperture = double.Parse(inputString, System.Globalization.CultureInfo.InvariantCulture);

        // Immersion
        inputString = node["Immersion"].InnerXml;
        // Trailing spaces and commas are stripped so that a flag list such as "A, B, " is
        // accepted. Enum.Parse with ignoreCase accepts comma-separated flag names.
        inputString = inputString.TrimEnd(' ', ',');
        // An empty value keeps the constructor default rather than failing.
        if (inputString.Length != 0)
          m_ImmersionType = (MTBObjectiveImmersionTypes)Enum.Parse(typeof(MTBObjectiveImmersionTypes), inputString, true);

        // ContrastMethod
        inputString = node["Contrast"].InnerXml;
        inputString = inputString.TrimEnd(' ', ',');
        if (inputString.Length != 0)
          m_ContrastMethod = (MTBContrastTypes)Enum.Parse(typeof(MTBContrastTypes), inputString, true);

        // WorkingDistance
        inputString = node["WorkingDistance"].InnerXml;
        // An empty WorkingDistance is stored as -1.0.
        if (inputString.Length == 0) inputString = "-1.0";
        m_WorkingDistance = double.Parse(inputString, System.Globalization.CultureInfo.InvariantCulture);

        // Features
        inputString = node["Features"].InnerXml;
        inputString = inputString.TrimEnd(' ', ',');
        // An empty Features value parses as Nothing, so the element must be present but may be
        // blank.
        if (inputString.Length == 0)
          inputString = MTBObjectiveFeatures.Nothing.ToString();

        m_Features = (MTBObjectiveFeatures)Enum.Parse(typeof(MTBObjectiveFeatures), inputString, true);

        // TIRFCorrection is optional. When it is absent, the field keeps its prior value: 0 for a
        // new object, or the copied value for a copy-constructed one.
        XmlNode corrNode = node["TIRFCorrection"];
        if (corrNode != null)
        {
          // TIRF Correction
          inputString = corrNode.InnerXml;
          if (inputString.Length == 0) inputString = "0.0";
          m_TIRFAngleCorrection = double.Parse(inputString, System.Globalization.CultureInfo.InvariantCulture);
        }
        // OrderNo is optional and is stored trimmed. When it is absent, the field stays null or
        // keeps its copied value.
        corrNode = node["OrderNo"];
        if (corrNode != null)
        {
          m_OrderNumber = corrNode.InnerXml.Trim();
        }
      }
      catch (Exception ex)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBException.E_XMLFILE_FORMAT, ex, "Objective \"" + Name + "\"");
      }

      #region compare to existing configuration

      // Skipped when the base comparison has already flagged a change.
      if (toCompare != null && !ConfigurationHasChanged)
      {
        MTBCtrlObjective existConf = toCompare as MTBCtrlObjective;
        // Any single difference flags a change. Doubles are compared exactly.
        if ((m_Magnification != existConf.m_Magnification) ||
            (m_Aperture != existConf.m_Aperture) ||
            (m_ImmersionType != existConf.m_ImmersionType) ||
            (m_ContrastMethod != existConf.m_ContrastMethod) ||
            (m_WorkingDistance != existConf.m_WorkingDistance) ||
            (m_Features != existConf.m_Features) ||
            (m_TIRFAngleCorrection != existConf.m_TIRFAngleCorrection)
            || (m_OrderNumber != existConf.m_OrderNumber)
            )
          ConfigurationHasChanged = true;
      }
      #endregion
    }

    #endregion XML methods

    #region IMTBObjective Implementation

    public MTBObjectiveImmersionTypes ImmersionType
    {
      get { return m_ImmersionType; }
    }

    public double Aperture
    {
      get { return m_Aperture; }
    }

    public MTBContrastTypes ContrastMethod
    {
      get { return m_ContrastMethod; }
    }

    public double Magnification
    {
      get { return m_Magnification; }
    }

    public double WorkingDistance
    {
      get { return m_WorkingDistance; }
    }

    public MTBObjectiveFeatures Features
    {
      get { return m_Features; }
    }

    public double TIRFAngleCorrection
    {
      get { return m_TIRFAngleCorrection; }
    }

    /// <summary>
    /// Returns every optical value except the order number, which has its own property.
    /// </summary>
    public void GetInformations(out double magnification, out double aperture,
                                out MTBObjectiveImmersionTypes immersionType,
                                out MTBContrastTypes contrastMethod,
                                out double workingDistance,
                                out MTBObjectiveFeatures features,
                                out double TIRFAngleCorrection)
    {
      magnification = m_Magnification;
      aperture = m_Aperture;
      immersionType = m_ImmersionType;
      contrastMethod = m_ContrastMethod;
      workingDistance = m_WorkingDistance;
      features = m_Features;
      TIRFAngleCorrection = m_TIRFAngleCorrection;
    }
    #endregion IMTBObjective Implementation

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  }

  #endregion MTBChanger

  #region MTBObject

  /// <summary>
  /// Once base initialization succeeds, starts the magnification chain with default parameters.
  /// </summary>
  public class MTBCtrlObject : MTBCtrlComponent, IMTBObject
  {
    #region initialization

    public MTBCtrlObject(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion initialization

    #region internal methods

    public override bool FinishInitialization()
    {
      if (!base.FinishInitialization()) return false;
      #region update static magnification parameters

      // Not reached when the base fails, and then the method returns false.
      UpdateTotalMagnification(MagnificationParameters.Default());
      #endregion update static magnification parameters
      return true;
    }

    #endregion internal methods
  }

  #endregion MTBObject

  #region MTBPort
  public class MTBCtrlPort : MTBCtrlComponent, IMTBPort
  {
    #region initialization

    public MTBCtrlPort(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion initialization
  }

  /// <summary>
  /// A port with its own magnification factor, which it multiplies into the running total before
  /// passing the total on.
  /// </summary>
  public class MTBCtrlMagnificationPort : MTBCtrlPort, IMTBMagnificationPort, IMTBPort
  {
    protected double m_Magnification;

    #region initialization

    public MTBCtrlMagnificationPort(MTBCtrlDevice device)
      : base(device)
    {
      // A factor of 1.0 leaves the total unchanged when the XML has no Magnification element.
      m_Magnification = 1.0;
    }
    #endregion initialization

    #region internal methods

    protected void OnMTBTotalMagnificationChanged(double magnification)
    {
      // Compared against the stored total before it is overwritten, so callers must raise this
      // event before storing the new value, or no event fires.
      if (magnification == m_MagnificationParameters.TotalMagnification) return;
      if (MTBTotalMagnificationChangedEvent != null)
      {
        foreach (MTBPortTotalMagnificationChangedHandler mh in MTBTotalMagnificationChangedEvent.GetInvocationList())
        {
          try
          {
            AsyncHelper.FireAndForget(m_UniqueName, mh, magnification);
          }
          catch (Exception ex)
          {
            MTBTotalMagnificationChangedEvent -= mh;
            AsyncHelper.TraceEventException(ex, MTBTotalMagnificationChangedEvent);
          }
        }
      }
    }

    protected void OnMTBTotalApertureChanged(double aperture)
    {
      // Uses the same pattern as the magnification event, compared against the stored
      // TotalAperture.
      if (aperture == m_MagnificationParameters.TotalAperture) return;
      if (MTBTotalApertureChangedEvent != null)
      {
        foreach (MTBPortTotalApertureChangedHandler mh in MTBTotalApertureChangedEvent.GetInvocationList())
        {
          try
          {
            AsyncHelper.FireAndForget(m_UniqueName, mh, aperture);
          }
          catch (Exception ex)
          {
            MTBTotalApertureChangedEvent -= mh;
            AsyncHelper.TraceEventException(ex, MTBTotalApertureChangedEvent);
          }
        }
      }
    }

    #endregion internal methods

    #region XML methods

    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (node == null)
        return;
      if (log.IsDebugEnabled) log.Debug("InitFromXML");

      base.InitFromXML(node, toCompare);

      try
      {
        // Magnification is optional here, unlike in the objective.
        XmlNode xn = node["Magnification"];
        if (xn != null)
        {
          // IMTBMagnificationPort: Magnification
          string inputString = xn.InnerXml;
          m_Magnification = double.Parse(inputString, System.Globalization.CultureInfo.InvariantCulture);
        }
      }
      catch (Exception ex)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBException.E_XMLFILE_FORMAT, ex, "MagnificationPort \"" + Name + "\"");
      }

      #region compare to existing configuration

      if (toCompare != null && !ConfigurationHasChanged)
      {
        MTBCtrlMagnificationPort existConf = toCompare as MTBCtrlMagnificationPort;
        if ((m_Magnification != existConf.m_Magnification))
          ConfigurationHasChanged = true;
      }
      #endregion
    }

    #endregion XML methods

    #region IMTBMagnificationPort Implementation

    /// <summary>
    /// Example: an incoming total of 20 and a factor of 1.6 give 32. The events fire if 32 or the
    /// aperture differs from the stored values, 32 is stored, and the parameters handed to the base
    /// carry 32.
    /// </summary>
    public override void UpdateTotalMagnification(MagnificationParameters magnParams)
    {
      double tmpVar = magnParams.TotalMagnification * m_Magnification;

      // The events come before the store below, because their checks compare with the old stored
      // values.
      OnMTBTotalMagnificationChanged(tmpVar);
      OnMTBTotalApertureChanged(magnParams.TotalAperture);

      // internal
      m_MagnificationParameters.TotalMagnification = tmpVar;

      // other ports
      magnParams.TotalMagnification = tmpVar;

      base.UpdateTotalMagnification(magnParams);
    }

    public double Magnification
    {
      get { return m_Magnification; }
    }

    public double TotalMagnification
    {
      get { return m_MagnificationParameters.TotalMagnification; }
    }

    public virtual double TotalAperture
    {
      get { return m_MagnificationParameters.TotalAperture; }
    }
    #endregion IMTBMagnificationPort Implementation

    #region IMTBMagnificationPort Events

    public event MTBPortTotalMagnificationChangedHandler MTBTotalMagnificationChangedEvent;
    public event MTBPortTotalApertureChangedHandler MTBTotalApertureChangedEvent;

    #endregion IMTBMagnificationPort Events

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  }

  public class MTBCtrlCameraAdapter : MTBCtrlMagnificationPort, IMTBCameraAdapter
  {
    #region initialization

    public MTBCtrlCameraAdapter(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion initialization
  }

  /// <summary>
  /// Adds a field of view read from XML and derives the total field of view, depth of field and
  /// resolution whenever magnification is updated.
  /// </summary>
  public class MTBCtrlEyepiece : MTBCtrlMagnificationPort, IMTBEyepiece
  {
    protected double m_FieldOfView;
    protected double m_TotalFieldOfView;
    protected double m_DepthOfField;
    protected double m_Resolution;

    #region initialization

    public MTBCtrlEyepiece(MTBCtrlDevice device)
      : base(device)
    {
    }
    #endregion initialization

    #region internal methods

    protected void OnMTBTotalFieldOfViewChanged(double fieldOfView)
    {
      // Like the other change events, it must be called before the new value is stored.
      if (fieldOfView == m_TotalFieldOfView) return;
      if (MTBTotalFieldOfViewChangedEvent != null)
      {
        foreach (MTBPortTotalFieldOfViewChangedHandler mh in MTBTotalFieldOfViewChangedEvent.GetInvocationList())
        {
          try
          {
            AsyncHelper.FireAndForget(m_UniqueName, mh, fieldOfView);
          }
          catch (Exception ex)
          {
            MTBTotalFieldOfViewChangedEvent -= mh;
            AsyncHelper.TraceEventException(ex, MTBTotalFieldOfViewChangedEvent);
          }
        }
      }
    }

    protected void OnMTBDepthOfFieldChanged(double depthOfField)
    {
      if (depthOfField == m_DepthOfField) return;
      if (MTBDepthOfFieldChangedEvent != null)
      {
        foreach (MTBPortDepthOfFieldChangedHandler mh in MTBDepthOfFieldChangedEvent.GetInvocationList())
        {
          try
          {
            AsyncHelper.FireAndForget(m_UniqueName, mh, depthOfField);
          }
          catch (Exception ex)
          {
            MTBDepthOfFieldChangedEvent -= mh;
            AsyncHelper.TraceEventException(ex, MTBDepthOfFieldChangedEvent);
          }
        }
      }
    }

    protected void OnMTBResolutionChanged(double resolution)
    {
      if (resolution == m_Resolution) return;
      if (MTBResolutionChangedEvent != null)
      {
        foreach (MTBEyepieceResolutionChangedHandler mh in MTBResolutionChangedEvent.GetInvocationList())
        {
          try
          {
            AsyncHelper.FireAndForget(m_UniqueName, mh, resolution);
          }
          catch (Exception ex)
          {
            MTBResolutionChangedEvent -= mh;
            AsyncHelper.TraceEventException(ex, MTBResolutionChangedEvent);
          }
        }
      }
    }

    #endregion internal methods

    #region XML methods

    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (node == null)
        return;
      if (log.IsDebugEnabled) log.Debug("InitFromXML");

      base.InitFromXML(node, toCompare);

      try
      {
        // FieldOfView
        string inputString = node["FieldOfView"].InnerXml;
        m_FieldOfView = double.Parse(inputString, System.Globalization.CultureInfo.InvariantCulture);
      }
      catch (Exception ex)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBException.E_XMLFILE_FORMAT, ex, "Eyepiece \"" + Name + "\"");
      }

      #region compare to existing configuration

      if (toCompare != null && !ConfigurationHasChanged)
      {
        MTBCtrlEyepiece existConf = toCompare as MTBCtrlEyepiece;
        if ((m_FieldOfView != existConf.m_FieldOfView))
          ConfigurationHasChanged = true;
      }
      #endregion
    }

    #endregion XML methods

    #region IMTBEyepiece Implementation

    public override void UpdateTotalMagnification(MagnificationParameters magnParams)
    {
      // The base runs first, so the stored total and magnParams already include this eyepiece's
      // own factor.
      base.UpdateTotalMagnification(magnParams);

      // Example: a field of view of 20 at a total of 40 gives 0.5. A total of 0 gives Infinity, or
      // NaN if the field of view is also 0, rather than an exception.
      double newTotalFieldOfView = m_FieldOfView / magnParams.TotalMagnification;

      OnMTBTotalFieldOfViewChanged(newTotalFieldOfView);

      // internal
      m_TotalFieldOfView = newTotalFieldOfView;

      double tmpVar = 0.0;
      double tmpVar2 = 0.0;
      // A numerical aperture of 0 or less leaves both depth of field and resolution at 0, which
      // also avoids dividing by zero.
      if (magnParams.ObjectiveNumericalAperture > 0.0)
      {
        // Example: NA 0.5 and a stored total of 40 give 1000/(7·0.5·40) ≈ 7.1429 plus
        // 0.546/(2·0.25) = 1.092, about 8.2349. The resolution below becomes 0.66612/1.0 =
        // 0.66612.
        tmpVar = 1000.0 / (7.0 * magnParams.ObjectiveNumericalAperture * m_MagnificationParameters.TotalMagnification) +
                 0.546 / (2.0 * magnParams.ObjectiveNumericalAperture * magnParams.ObjectiveNumericalAperture);
        tmpVar2 = 0.66612 / (2.0 * magnParams.ObjectiveNumericalAperture);
      }
      // Each event is raised before its field is assigned, so the comparison inside sees the
      // previous value.
      OnMTBDepthOfFieldChanged(tmpVar);
      m_DepthOfField = tmpVar;
      OnMTBResolutionChanged(tmpVar2);
      m_Resolution = tmpVar2;
    }

    public double FieldOfView
    {
      get { return m_FieldOfView; }
    }

    public double TotalFieldOfView
    {
      get { return m_TotalFieldOfView; }
    }

    public double DepthOfField
    {
      get { return m_DepthOfField; }
    }

    public double Resolution
    {
      get { return m_Resolution; }
    }
    #endregion IMTBEyepiece Implementation

    #region IMTBEyepiece Events

    public event MTBPortTotalFieldOfViewChangedHandler MTBTotalFieldOfViewChangedEvent;
    public event MTBPortDepthOfFieldChangedHandler MTBDepthOfFieldChangedEvent;
    public event MTBEyepieceResolutionChangedHandler MTBResolutionChangedEvent;

    #endregion IMTBEyepiece Events

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  }

  /// <summary>
  /// A camera adapter that also reads a focal length from its XML node.
  /// </summary>
  public class MTBCtrlDigiport : MTBCtrlCameraAdapter, IMTBDigiport
  {
    private double m_FocalLength;
    #region initialization

    public MTBCtrlDigiport(MTBCtrlDevice device)
      : base(device)
    {
    }
    #endregion initialization


    #region XML methods

    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (node == null)
        return;
      if (log.IsDebugEnabled) log.Debug("InitFromXML");

      base.InitFromXML(node, toCompare);

      try
      {
        // FocalLength
        string inputString = node["FocalLength"].InnerXml;
        // FocalLength is required. A missing or malformed element ends up as an errConfigFile
        // MTBException.
        m_FocalLength = double.Parse(inputString, System.Globalization.CultureInfo.InvariantCulture);
      }
      catch (Exception ex)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBException.E_XMLFILE_FORMAT, ex, "Digiport \"" + Name + "\"");
      }

      #region compare to existing configuration

      if (toCompare != null && !ConfigurationHasChanged)
      {
        MTBCtrlDigiport existConf = toCompare as MTBCtrlDigiport;
        if ((m_FocalLength != existConf.m_FocalLength))
          ConfigurationHasChanged = true;
      }
      #endregion
    }

    #endregion XML methods

    #region IMTBDigiport Implementation
    public double FocalLength
    {
      get { return m_FocalLength; }
    }
    #endregion IMTBDigiport Implementation

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  }
  #endregion MTBPort

  #region MTBDoubleCameraAdapter
  /// <summary>
  /// A port with no configuration or behaviour beyond MTBCtrlPort.
  /// </summary>
  public class MTBCtrlDoubleCameraAdapter : MTBCtrlPort, IMTBDoubleCameraAdapter
  {
    #region initialization

    public MTBCtrlDoubleCameraAdapter(MTBCtrlDevice device)
      : base(device)
    {
    }


    #endregion initialization
  }
  #endregion
}
