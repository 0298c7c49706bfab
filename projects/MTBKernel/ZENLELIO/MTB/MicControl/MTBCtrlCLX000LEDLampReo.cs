/*
 * Drives an on/off LED lamp over CAN29 through a MTBCtrlComponentREO bound to command number 196.
 * Set commands go out as class 25 and reads as class 24, with sub-number 2 for the position and 3
 * for on/off. Replies arrive in AnalyseMessage, which updates the state and releases the
 * SettledEvent and busy state that SetOnOffCmd sets before sending. InitFromHardware checks the
 * node state and starts MainCtrl monitoring.
 */
using System;
using System.Diagnostics;
using System.Xml;

using BelbeNia;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlCLX000LEDLampREO : MTBCtrlCan29Lamp
  {

    public MTBCtrlComponentREO m_BaseREOComponent;

    public MTBCtrlCLX000LEDLampREO(MTBCtrlDevice device) : base(device)
    { // MTBCtrlCLX000LEDLampREO

      // 196 serves as both the command number and the monitoring command number of the component.
      m_BaseREOComponent = new MTBCtrlComponentREO(this, (Int16) 196);
      m_BaseREOComponent.UseMultipleClientMonitoring = true;

      m_HasRemote = false;
      m_Has3200K = false;
      m_HasOnOff = true;

      m_IsActive = true;

    } // MTBCtrlCLX000LEDLampREO

    // LMP: verarbeite eingehende Nachrichten
    protected override void AnalyseMessage(CZCom_MessageType msgType, Int16 destAddr, Int16 sourceAddr, Int16 cmdClass, Int16 cmdNr, Int16 cmdSubNr, Int16 PID, object message)
    { // AnalyseMessage

      byte[] data = null;

      if (message != System.DBNull.Value)
        data = (byte[])message;

     // Only CAN29 messages sent from this device's node with this lamp's command number are
     // handled; everything else is ignored.
     if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29) return;
     if (sourceAddr != m_Device.CanNodeAddress) return;
     if (cmdNr != m_BaseREOComponent.CmdNr) return;

      switch (cmdClass)
      {
        case (Int16) 7:

          switch (cmdSubNr)
          { // switch

            case (Int16) 2:
              // The first two bytes hold the position as a 16-bit value; after that the lamp
              // counts as settled and not busy.
              UpdatePosition(MTBTool.ConvertCan29Short(data, 0));
              SettledEvent.Set();
              UpdateSettled(Position);
              m_Device.UpdateComponentIsBusy(ID, BusyState.NotBusy);
              break;

            case (Int16) 3:

              // A first byte of 2 means on and any other value means off, the same encoding that
              // SetOnOffCmd sends (2 or 1) and ReadOnOff decodes.
              bool onOff = (data[0] == 2);
              OnOnOffChanged(onOff ? MTBOnOff.On : MTBOnOff.Off);
              this.OnOff = onOff ? MTBOnOff.On : MTBOnOff.Off;
              SettledEvent.Set();
              UpdateSettled(Position);
              m_Device.UpdateComponentIsBusy(ID, BusyState.NotBusy);
              break;

          } // switch
          break;

      } // switch

    } // AnalyseMessage

    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    { // InitFromXML

      if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
      {
        Trace.WriteLine("InitFromXML", "MTBCtrlCLX000LEDLampREO");
        Trace.Indent();
      } // if

      base.InitFromXML(node, toCompare);

      try 
      { // try
        InitSimulationComponent(node, m_Device.SimulationDevice);
      } // try
      catch (Exception e) 
      { // Fehler
        // Any failure while setting up the simulation component is rethrown as a config-file error
        // naming this lamp.
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
          MTBExceptionCode.ErrConfigFile, e, "CLX000LEDLampREO \"" + this.Name + "\"");
      } // Fehler

      if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose) Trace.Unindent();

    } // InitFromXML

    public override bool InitFromHardware()
    { // InitFromHardware

      if(!base.InitFromHardware())
        return false;

      try
      { // try

        // andere Überprüfungen
        int stat = 0;
        // A NodeStates of -1 skips the node checks, so the method still returns true. Otherwise
        // bit 0 clear, e.g. NodeStates 6, marks the device unavailable, sets
        // ConfigurationHasChanged and returns false.
        if ((stat = ((MTBCtrlDeviceREO)m_Device).NodeStates) != -1)
        { // Geräteknoten bereit
          if ((stat & 0x0001) == 0)
          { // Verbindung fehlt
            ConfigurationHasChanged = true;
            TraceConfigChanged("Device available","false","true");
            return false;
          } // Verbindung fehlt

          // MainCtrl monitoring is started only when the device reports the monitoring entry as
          // on; the component itself returns true for MainCtrl without registering anything.
          if (m_BaseREOComponent.ReadMonitoringIsOn())
            // Monitoring einschalten
            StartMonitoring("MainCtrl");

        } // Geräteknoten bereit

      } // try
      catch (Exception e)
      { // Fehler
        ConfigurationHasChanged = true;
        TraceConfigChanged("General failure","","");
        throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
          MTBExceptionCode.ControlWareMissMatch, e);
      } // Fehler

      return true;

    } // InitFromHardware

    //------------------------
    // öffentliche Operationen
    //------------------------

    public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
    { // SetPositionCmd

      if (!base.SetPositionCmd(position, mode, timeout))
        return false;

      // Positions outside the configured AD range are rejected after the base check but before the
      // target is stored or any message is sent.
      if ((position < m_MinPositionADValue) || (position > m_MaxPositionADValue))
        return false;

      m_TargetPosition = position;

      // feuere das Ereignis
      OnTargetPositionChanged(position);

      byte[] data = MTBTool.ConvertCan29Data((Int16)position);

      bool ret = m_BaseREOComponent.SendMsg(mode, 
        (Int16)25, (Int16)2, data, null, -1);
      
      if (!ret)
        return false;

      ret = DoSynchronous(mode, timeout);

      return(ret);

    } // SetPositionCmd

    public override int ReadPosition()
    { // ReadPosition

      Int16 position = 0;

      // Without motorization no hardware read happens and the cached position is returned; a
      // failed read returns -1.
      if (m_Motorization == MTBMotorization.None)
        return m_Position;

      object readData;
      bool succ = m_BaseREOComponent.SendReadMsg((Int16)24, 
        (Int16)2, null, out readData, 0, -1);

      if (!succ)
        return(-1);

      position = MTBTool.ConvertCan29Short((byte[])readData, 0);

      return position;

    } // ReadPosition

    // ein/abschalten
    protected override bool SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
    { // SetOnOffCmd

      // Reset before sending, so that only the on/off reply handled in AnalyseMessage sets the
      // event and clears the busy state again; a failed send clears busy at once.
      SettledEvent.Reset();
      m_Device.UpdateComponentIsBusy(ID, BusyState.Busy);

      byte[] data = new byte[]{(byte)(onOff == MTBOnOff.On ? 2 : 1)};
      bool ret = m_BaseREOComponent.SendMsg(mode, 
        (Int16)25, (Int16)3, data, null, -1);

      if (!ret)
      {
        m_Device.UpdateComponentIsBusy(ID, BusyState.NotBusy);
        return false;
      }

      ret = DoSynchronous(mode, timeout);

      return ret;

    } // SetOnOffCmd

    protected override MTBOnOff ReadOnOff()
    { // ReadOnOff

      object readData;
      bool succ = m_BaseREOComponent.SendReadMsg((Int16)24, 
        (Int16)3, null, out readData, 0, -1);

      // A failed read is reported as Off rather than as an error.
      if (!succ)          
        return MTBOnOff.Off;

      MTBOnOff onOff = ((byte[])readData)[0] == 2 ? MTBOnOff.On : MTBOnOff.Off;

      return onOff;

    } // ReadOnOff

    public override bool StartMonitoring(string clientID)
    { // StartMonitoring

      if (!base.StartMonitoring(clientID))
        return(false);

      if (!m_BaseREOComponent.StartMonitoring(clientID))
        return(false);

      // die aktuelle Position holen
      UpdatePosition(ReadPosition());

      // Status holen 
      MTBOnOff onOff = ReadOnOff();
      // After both registrations succeed, the current state is read from the hardware so a new
      // client starts with fresh position and on/off values; the on/off event fires before the
      // field is set.
      OnOnOffChanged(onOff);
      m_OnOff = onOff;

      return(true);

    } // StartMonitoring

    public override bool StopMonitoring(string clientID)
    { // StopMonitoring

      if (!base.StopMonitoring(clientID))
        return(false);

      if (!m_BaseREOComponent.StopMonitoring(clientID))
        return(false);

      return(true);

    } // StopMonitoring

  } // MTBCtrlCLX000LEDLampREO

} // ZENLELIO.MTB.MicControl
