using System;
using BelbeNia;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl
{

  /// <summary>
  /// Called when a sent command completes.
  /// </summary>
  public delegate void CompletionFuncDelegate(MsgParams parms);

  /// <summary>
  /// Shared helper that sends and reads commands under one command number and turns controller
  /// status words into settled and limit events.
  /// </summary>
  public class MTBCtrlComponentREO
  {
    private MTBCtrlComponent m_MTBCtrlComponent;
    private MTBCtrlDeviceREO m_REODevice;
    private Int16 m_CmdNr;
    private Int16 m_MonitoringCmdNr;
    private int m_Status;
    private int m_StatusBitNr;
    private bool m_UseMultipleClientMonitoring;
    private byte m_MonitoringByte;
       
    public MTBCtrlComponentREO(MTBCtrlComponent mtbComponent, Int16 cmdNr)
    {
      m_MTBCtrlComponent = mtbComponent;    
      m_REODevice = (MTBCtrlDeviceREO)m_MTBCtrlComponent.Device;
      m_CmdNr = cmdNr;
      // Monitoring uses the component's own command number until SetCmdNumbers gives it a
      // different one.
      m_MonitoringCmdNr = cmdNr;
      m_Status = 0;
      m_UseMultipleClientMonitoring = false;
      // 0xFF is the default monitoring byte given to the device when registering.
      m_MonitoringByte = 0xFF;
    }

    // fragt das aktuelle Status-Word des Controllers ab, welches angibt ob die Achse 
    // im Stillstand ist, in einem Endanschlag ist und andere interessierende Sachen
    public int Status
    {
      get {return(m_Status);}
    }

    // liefert die Cmdnr des Components bzw. Sub-Components
    public Int16 CmdNr
    {
      get {return(m_CmdNr);}
    }

    // liefert die MonitoringCmdNr des Components bzw. Sub-Components
    public Int16 MonitoringCmdNr
    {
      get {return(m_MonitoringCmdNr);}
    }

    // liefert die Bit-Nummer im Status-Word des Controllers, die den Stillstand angibt
    public int StatusBitNr
    {
      get {return(m_StatusBitNr);}
      set {m_StatusBitNr = value;}
    }

    public bool UseMultipleClientMonitoring
    {
      get {return(m_UseMultipleClientMonitoring);}
      set {m_UseMultipleClientMonitoring = value;}
    }

    public byte MonitoringByte
    {
      get {return(m_MonitoringByte);}
      set {m_MonitoringByte = value;}
    }

    // setzt ein Kommando neu
    public void SetCmdNumbers(Int16 componentCmdNr, Int16 monitoringCmdNr)
    {
      m_CmdNr = componentCmdNr;
      m_MonitoringCmdNr = monitoringCmdNr;
    }

    public bool StartMonitoring(string clientID)
    {
      // MainCtrl: die Messages für das MainCtrl sind immer angemeldet
      if (clientID == "MainCtrl")
        return(true);

      return ((IDeviceREO)m_MTBCtrlComponent.Device).StartMonitoring(m_MonitoringCmdNr, m_MonitoringByte);

    }

    public bool StopMonitoring(string clientID)
    {
      // MainCtrl: die Messages für das MainCtrl sind immer angemeldet
      if (clientID == "MainCtrl")
        return(true);

      return ((IDeviceREO)m_MTBCtrlComponent.Device).StopMonitoring(m_MonitoringCmdNr, m_MonitoringByte);
    }

    public bool ReadMonitoringIsOn()
    {
      // die Einträge in die Monitoring-Liste ist nur notwendig, wenn die Komponenten motorisiert sind,
      // ansonsten können wir uns das sparen
      if (m_MTBCtrlComponent.Motorization == MTBMotorization.None)
        return(true);

      return ((IDeviceREO)m_MTBCtrlComponent.Device).ReadMonitoringIsOn(m_MonitoringCmdNr, m_MonitoringByte, m_UseMultipleClientMonitoring);
    }

    // bereitet die Daten von einem Status-Mes auf
    public void ProcessStatus(int status, bool alsoSettled)
    { // ProcessStatus

      m_Status = status;

      // A component can be both changer and continual; each matching branch runs.
      if (m_MTBCtrlComponent is MTBCtrlChanger)
      {  // Component ist Changer

        MTBCtrlChanger theComp = (MTBCtrlChanger)m_MTBCtrlComponent;

        if (alsoSettled)
        { // auch SettleEvent wird gesetzt
          // Bit 5 means the target position is reached; it only counts when alsoSettled is true.
          if (((status >> 5) & 0x0001) == 1)
          { // direkte Position reached
            theComp.SettledEvent.Set();
            theComp.UpdateSettled((int)theComp.Position);
          } // direkte Position reached
        } // auch SettleEvent wird gesetzt
      }  // Component ist Changer

      if (m_MTBCtrlComponent is MTBCtrlContinual)
      {  // Component ist Continual

        MTBCtrlContinual theComp = (MTBCtrlContinual)m_MTBCtrlComponent;

        if (alsoSettled)
        { // auch SettleEvent wird gesetzt
          if (((status >> 5) & 0x0001) == 1)
          { // direkte Position reached
            theComp.SettledEvent.Set();
            theComp.UpdateSettled(theComp.Position);
          } // direkte Position reached
        } // auch SettleEvent wird gesetzt

        // Bit 15 is the left and bit 14 the right hardware limit; left wins if both are set. The
        // event fires only when the limit changes, and clearing it reports the limit that was
        // left.
        if (((status >> 15) & 0x0001) == 1)
        { // Endlage links HW
          if (theComp.IsOnHWLimit != MTBLimits.Lower)
            theComp.OnHWLimitReached(true, MTBLimits.Lower);
          theComp.IsOnHWLimit = MTBLimits.Lower;
          return;
        } // Endlage links HW

        if (((status >> 14) & 0x0001) == 1)
        { // Endlage rechts HW
          if (theComp.IsOnHWLimit != MTBLimits.Upper)
            theComp.OnHWLimitReached(true, MTBLimits.Upper);
          theComp.IsOnHWLimit = MTBLimits.Upper;
          return;
        } // Endlage rechts HW

        if (theComp.IsOnHWLimit != MTBLimits.None)
          theComp.OnHWLimitReached(false, theComp.IsOnHWLimit);
        theComp.IsOnHWLimit = MTBLimits.None;
      }  // Component ist Continual
        
    } // ProcessStatus

     
    // ------------------------
    // öffentliche Operationen
    // ------------------------

    // führt einen Kommandoaufruf aus
    // data = null/DBNull.Value: Message ohne Daten
    public bool SendMsg(MTBCmdSetModes mode, Int16 cmdClass, Int16 cmdSubNr, object data, CompletionFuncDelegate completionFunc, params int[] startConditions)
    { // SendMessage

      bool ret = m_REODevice.SendMsg(mode, cmdClass, CmdNr, cmdSubNr, data, completionFunc, startConditions);

      if (!ret)
        return(false);

      return(true);

    } // SendMessage
  
    // führt einen Lese-Kommandoaufruf aus
    // data = null/DBNull.Value: Message ohne Daten
    public bool SendReadMsg(Int16 cmdClass, Int16 cmdSubNr, object data, out object readData, 
      int cmdTimeOut, params int[] startConditions)
    { // SendReadMsg

      readData = null;

      // Unmet start conditions fail the read before anything is sent, leaving readData null.
      if (!m_REODevice.StartConditionsMet(m_CmdNr, startConditions))
        return false;

      object oReadData;
      // Reads always use type 16 and the component's current command number.
      bool ret = m_MTBCtrlComponent.Device.CanPort.SendReadCan29Msg((Int16)m_MTBCtrlComponent.Device.CanNodeAddress,
        (Int16)16, cmdClass, m_CmdNr, cmdSubNr, data, out oReadData, m_MTBCtrlComponent.Device.CanProcID, cmdTimeOut);
      
      if (!ret)
        return(false);

      readData = oReadData;
      return(true);

    } // SendReadMsg

  } // MTBCtrlComponentREO

} // ZENLELIO.MTB.MicControl
