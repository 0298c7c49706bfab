using System;
using System.Globalization;
using System.Threading;
using System.Reflection;
using System.Xml;
using System.Runtime.CompilerServices;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// MTBCtrlIncubationTemperatureChannelME.
  /// </summary>
  public class MTBCtrlIncubationTemperatureChannelME : MTBCtrlIncubationChannelME, IMTBIncubationTemperatureChannel
  {
    #region Fields    

    /// <summary>
    /// logger
    /// </summary>
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// private variables
    /// </summary>
    private bool m_UseExternalSensor;
        
    #endregion // Fields

    #region Methods

    /// <summary>
    /// Constructor.
    /// </summary>
    public MTBCtrlIncubationTemperatureChannelME(MTBCtrlDevice device)
      : base(device)
    {
      // The on/off state is taken from status byte 0, bit 0, through DoStatusByteMonitoring.
      m_PositionStatusByte = 0;
      m_PositionStatusBit = 0;
    }

    #region InitFromXML

    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (node == null)
        return;

      if (log.IsDebugEnabled) log.Debug("InitFromXML");

      // Daten holen
      base.InitFromXML(node, toCompare);

      try
      {
        // optional, not mandatory
        XmlNode tempControlSensor = node["TempControlSensor"];
        if (tempControlSensor != null)
        {
          // Only the exact text "external" selects the external sensor. Any other text selects the
          // internal one, and if the element is absent the value stays false.
          m_UseExternalSensor = (tempControlSensor.InnerXml == "external");
        }
      }
      catch (Exception e)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, "IncubationTemperatureChannelME \"" + Name + "\"");
      }
    }

    #endregion // InitFromXML

    /// <summary>
    /// Initialize the hardware to a defined state
    /// </summary>
    /// <returns>[true, false]</returns>
    public override bool InitFromHardware()
    {
      if (!base.InitFromHardware())
        return false;

      // preset the device
      bool ok = ((MTBCtrlDeviceME)m_Device).SendCmd("out_mode_01 0"); // no integral
      // The sensor command is sent only if the first preset was accepted. The call fails if either
      // command is rejected.
      if (ok)
        ok = ((MTBCtrlDeviceME)m_Device).SendCmd(String.Format("out_mode_04 {0}", (m_UseExternalSensor ? 1 : 0)));

      return ok;
    }

    #region MTBComponent overrides

    #region IMTBContinual

    /// <summary> 
    /// (From MTBComponent) Stop the continual monitoring procedures.
    /// </summary>
    /// <param name="clientID">ID of calling instance (see global Interface)</param>
    /// <returns>Success of the operation. [true/false]</returns> 
    public override bool StopMonitoring(String clientID)
    {
      if (!base.StopMonitoring(clientID))
        return false;

      if (!String.IsNullOrEmpty(m_PositionChangedMonitoringID))
      {
        m_Device.StopMonitoringInternal(m_PositionChangedMonitoringID);
        // Clearing the ID keeps a repeated stop from stopping the internal monitoring twice.
        m_PositionChangedMonitoringID = String.Empty;
      }

      return true;
    }

    #endregion  // IMTBContinual

    #endregion  // MTBComponent overrides

    #region MTBCtrl InheritMethods

    /// <summary>
    /// Set a new OnOff value; address hardware
    /// </summary>
    /// <param name="onOff">OnOff.</param>
    /// <param name="mode">Specifies synchron or asynchron command.</param>
    /// <param name="timeout">Timeout of sync cmd.</param>
    /// <returns>[true/false]</returns>
    protected override bool SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
    {
      // The event is reset before the command so that waiters block until a read of the state
      // (UpdateOnOff) sees it change and sets it again.
      m_SettledEvent.Reset();
      m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

      // 1 switches control on and 0 switches it off.
      if (!((MTBCtrlDeviceME)m_Device).SendCmd(String.Format("out_mode_05 {0}", (onOff == MTBOnOff.On ? 1 : 0))))
      {
        // device denies this command, abort!
        m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
        return false;
      }
      return DoSynchronous(mode, timeout);
    }

    /// <summary>
    /// Reads the OnOff Status.
    /// </summary>
    /// <returns>Ergebnis des Lesebefehls.</returns>
    protected override MTBOnOff ReadOnOff()
    {
      String result;
      Int32 resultValue;
      // A failed read, an empty or non-numeric reply, or any value other than 1 yields Off.
      if (((MTBCtrlDeviceME)m_Device).SendReadCmd("in_mode_05", out result))
      {
        if (result.Length > 0 && Int32.TryParse(result, out resultValue))
        {
          if (resultValue == 1)
          {
            return MTBOnOff.On;
          }
          else
            return MTBOnOff.Off;
        }
      }
      return MTBOnOff.Off;
    }

    /// <summary>
    /// Command to set a new position.
    /// </summary>
    /// <param name="position">Position.</param>
    /// <param name="mode">Mode.</param>
    /// <param name="timeout">Timeout.</param>
    /// <returns>[true/false]</returns>
    public override bool SetPositionCmd(Int32 position, MTBCmdSetModes mode, Int32 timeout)
    {
      // Out-of-range targets are rejected without contacting the device.
      if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
        return false;

      // Positions are hundredths. For example, 3712 is sent as "out_sp_00 37.12", always with a
      // decimal point.
      float floatPosition = (float)(position / 100.0);
      if (((MTBCtrlDeviceME)m_Device).SendCmd(String.Format(NumberFormatInfo.InvariantInfo, "out_sp_00 {0:F2}", floatPosition)))
      {
        // The target is read back from the device instead of stored from the request, so the
        // stored value is what the device holds.
        int targetPosition = ReadTargetPosition();
        UpdateTargetPosition(targetPosition);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Reads the position from the hardware and not from internal variable!
    /// </summary>
    /// <returns>Position</returns>
    public override Int32 ReadPosition()
    {
      String result;
      Single resultValue;
      // The result stays -1 when the reply cannot be parsed, for example "37.12" gives 3712 but an
      // unreadable reply gives -1.
      int position = -1;
      ((MTBCtrlDeviceME)m_Device).SendReadCmd("in_pv_00", out result);
      if (Single.TryParse(result, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out resultValue))
      {
        position = (int)Math.Round(resultValue * 100.0);
      }
      return position;
    }


    /// <summary>
    /// Reads the target position from the hardware and not from internal variable!
    /// </summary>
    /// <returns>Position</returns>
    public override Int32 ReadTargetPosition()
    {
      String result;
      Single resultValue;
      // The result stays -1 when the reply cannot be parsed, and a value of 37.00 gives 3700.
      int position = -1;
      ((MTBCtrlDeviceME)m_Device).SendReadCmd("in_sp_00", out result);
      if (Single.TryParse(result, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out resultValue))
      {
        position = (int)Math.Round(resultValue * 100.0);
      }
      return position;
    }

    #endregion  // MTBCtrl InheritMethods

        
    #region monitoring

    /// <summary>
    /// Position changed monitoring should be deactivated.
    /// Changed state is monitored internally.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public override void DoStatusByteMonitoring(int byteNr, int status, bool notUsed1, bool notUsed2)
    {
      // Exceptions are swallowed so that a failing update does not propagate back into the status
      // monitoring.
      try
      {
        // A negative status is a device error code and is reported instead of being treated as a
        // state.
        if (status >= 0)
        {
          // Only status 3 means On; every other non-negative status means Off. A change ends the
          // busy state and releases waiters (UpdateOnOff).
          MTBOnOff onOff = (status == 3) ? MTBOnOff.On : MTBOnOff.Off;
          UpdateOnOff(onOff);
        }
        else
        {
          string message = String.Format(MTBResource.Instance.GetResString("errFromDevice"), status);
          OnMTBError(MTBExceptionCode.MTBDriverError, message);
        }
      }
      catch (Exception) { }
    }

    #endregion  // monitoring

    #endregion  // Methods
  }
}
