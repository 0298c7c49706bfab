/*
 * Binds a continual MTB controller to an analog port owned by a port controller component.
 * InitFromXML reads the port key and controller ID and must run before InitFromHardware, which
 * looks up that controller on the device, fetches the port by key and subscribes to its value
 * changes. Integer positions map to port values through the "V" position scale: SetPositionCmd
 * scales a position to a double for the port, and ReadPosition maps the port value back. Port
 * change events feed ReadPosition into UpdateSettled, and Dispose drops the subscription.
 */
using System;
using System.Xml;
using log4net;
using ZENLELIO.MTB.Api;


namespace ZENLELIO.MTB.MicControl
{
  public class MTBRTCtrlAnalogPort : MTBCtrlContinual, IMTBRTAnalogUserPort
  {
    #region Fields (3) 

    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    
    MTBRTAnalogPort m_Port;
    
    string m_PortKeyFromXml;
    string m_ControllerIdFromXml;

    #endregion Fields 


    # region Constructors (1) 

    /// <summary>
    /// Turns off CAN29 handling, monitoring threads and relative positioning; m_FirstSet false
    /// makes the first SetPositionCmd always write to the port.
    /// </summary>
    public MTBRTCtrlAnalogPort(MTBCtrlDevice device)
      : base(device)
    {
      m_IsCan29 = false;
      m_UseMonitoringThreads = false;
      m_HasRelativePositioning = false;
      m_FirstSet = false;
    }

    #endregion 


    #region Methods (7) 


    /// <summary>
    /// Handler for the port's ValueChanged event, subscribed in InitFromHardware; it re-reads the
    /// port and reports that value as the settled position.
    /// </summary>
    public void PortValueChanged()
    {
      if (log.IsDebugEnabled)
      {
        log.Debug(this + "::PortValueChanged(): port value changed!");
      }
      UpdateSettled(ReadPosition());
    }


    # region Public methods (6) 

    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (node == null)
      {
        return;
      }
      if (log.IsDebugEnabled)
      {
        log.Debug("InitFromXML - MTBRTCtrlAnalogPort");
      }

      base.InitFromXML(node, toCompare);

      // parse parameters
      try
      {
        // A missing PortKey or Controller element leaves im null, so the InnerXml access throws
        // and is rewrapped below as a config file error.
        XmlNode im = node["PortKey"];
        m_PortKeyFromXml = im.InnerXml;
        im = node["Controller"];
        m_ControllerIdFromXml = im.InnerXml;
      }
      catch (Exception ex)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
          MTBExceptionCode.ErrConfigFile, ex, "lAnalogChannelBMCM \"" + Name + "\"");
      }
      // check if our configuration has changed
      if ((toCompare != null) && (ConfigurationHasChanged == false))
      {
        // The cast assumes the compared component has this same type; any other type throws
        // InvalidCastException here.
        MTBRTCtrlAnalogPort ctrlFromHW = (MTBRTCtrlAnalogPort)toCompare;

        if (m_PortKeyFromXml != ctrlFromHW.m_PortKeyFromXml)
        {
          ConfigurationHasChanged = true;
        }
        if (m_ControllerIdFromXml != ctrlFromHW.m_ControllerIdFromXml)
        {
          ConfigurationHasChanged = true;
        }
      } // configHasChanged
    } // InitFromXML

    public override bool InitFromHardware()
    {
      if (log.IsDebugEnabled)
      {
        log.Debug("InitFromHardware - MTBRTCtrlAnalogPort");
      }
      bool ret = base.InitFromHardware();
      if (ret)
      {
        // Success now needs both the controller and the port to be found; either lookup failing
        // flags the configuration as changed.
        ret = false;
        IMTBRTPortControllerManagement pc = (IMTBRTPortControllerManagement)m_Device.GetComponentFullConfig(m_ControllerIdFromXml);
        if (pc != null)
        {
          m_Port = (MTBRTAnalogPort)pc.GetPort(m_PortKeyFromXml);
          if (m_Port != null)
          {
            // hier das aktuelle meldet der MTB
            m_Position = this.ReadPosition();
            // subscribe for port value change notification
            m_Port.ValueChanged += new MTBRTPort.ValueChangedHandler(this.PortValueChanged);
          }
          else
          {
            log.Debug(this + "::InitFromHardware(): Failed to get port with key '" + m_PortKeyFromXml + "'!");
            ConfigurationHasChanged = true;
          }
        }
        else
        {
          log.Debug(this + "::InitFromHardware(): Failed to get controller '" + m_ControllerIdFromXml + "' of port with key '" + m_PortKeyFromXml + "'!");
          ConfigurationHasChanged = true;
        }
      }
      else if (log.IsDebugEnabled)
      {
        log.Debug(this + "::InitFromHardware(): base.InitFromHardware() failed!");
      }
      return ret;
    }

    public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
    {
      // After the first write, a request equal to the current read-back position is ignored and
      // returns false without raising any events.
      if (m_FirstSet && position == ReadPosition())
      {
        return false;
      }

      m_FirstSet = true;

      bool ret = false;
      // notify about the changed target position
      OnTargetPositionChanged((short)position);
      m_TargetPosition = position;
      // set the analog port value
      if (m_Port != null && !m_Port.IsReadOnly)
      {
        // Converts the integer position through the "V" scale; the indexer throws if no "V" scale
        // is configured.
        double doubleValue = m_PositionScales["V"].GetScaledValue(position);
        m_Port.SetValue(doubleValue);
        ret = true;
      }
      else
      {
        log.Debug(this + "::SetPositionCmd(): m_Port == NULL or it is read only!");
      }
      // since this is an analog  port, notify the port value changes of the associated contiguous device
      OnPositionSettled(m_Position);
      m_SettledPosition = m_Position;
      // The command does not wait on the port, so the component is reported not busy straight
      // away.
      m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
      return ret;
    }
    #endregion


    public override int ReadPosition()
    {
      // -1 signals that no port is bound, as before InitFromHardware succeeds or after Dispose.
      int value = -1;

      if (m_Port != null)
      {
        double doubleValue = m_Port.GetValue();
        value = (int)m_PositionScales["V"].GetADValue(doubleValue);
      }
      return value;
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        if (log.IsDebugEnabled)
        {
          log.Debug("Dispose - MTBRTCtrlAnalogPort");
        }
        // unsubscribe for port value change notification
        if (m_Port != null)
        {
          // Unsubscribing before dropping the port stops it calling back into a disposed
          // controller; exceptions are only logged so base.Dispose still runs.
          m_Port.ValueChanged -= this.PortValueChanged;
          m_Port = null;
        }
      }
      catch (Exception ex)
      {
        log.Error(this + "::Dispose(): caused exception: '" + ex.Message + "'!", ex);
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    #endregion
  }
}
