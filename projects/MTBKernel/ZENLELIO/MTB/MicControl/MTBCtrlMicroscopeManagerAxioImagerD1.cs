/*
 * Adds dazzle protection and a temporary light-manager on/off to the CAN29 microscope manager.
 * Each setting has a set command and a read command that share one subcommand number, and both
 * pass the component's CanID as the first parameter. StartMonitoring reads both settings once
 * after the base class starts, and AnalyseMessage then keeps them current from incoming status
 * messages. Both paths raise the changed event before storing the new value in the field. The
 * light-manager mode is always reported as User.
 */
using System;
using ZENLELIO.MTB.Api;
using BelbeNia;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlMicroscopeManagerAxioImagerD1 : MTBCtrlCan29MicroscopeManager
  {
    public MTBCtrlMicroscopeManagerAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
      m_HasDazzleProtection = true;
      m_HasLightManagerTemporaryOnOff = true;
    }

    /// <summary>
    /// Only CAN29 messages from this device's node with command 0x15 or 0xA0, class 7 and
    /// subcommand 4 are handled. The status is a long at offset 1 when more than three bytes
    /// arrive, otherwise a short. Bit 4 gives dazzle protection and bit 3 the temporary on/off, so
    /// status 0x10 yields dazzle On and temporary Off.
    /// </summary>
    protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, Object message)
    {
      Byte[] readBytes = null;
      // A DBNull payload leaves readBytes null.
      if (message != DBNull.Value)
      {
        readBytes = (Byte[])message;
      }
      if (msgType == CZCom_MessageType.CZCom_MessageType_CAN29 &&
          sourceAddr == (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress &&
         (cmdNr == 0x0015 || cmdNr == 0x00a0))
      {
        if (cmdClass == (short)7 && cmdSubNr == (short)4)
        {
          int status = 0;
          if (readBytes.Length > 3)
          {
            status = MTBTool.ConvertCan29Long(readBytes, (int)1);
          }
          else
          {
            status = MTBTool.ConvertCan29Short(readBytes, (int)1);
          }
          MTBOnOff onOffDazzleProtection = ((status >> 4) & 1) == 1 ? MTBOnOff.On : MTBOnOff.Off;
          OnMTBDazzleProtectionOnOffChangedEvent(onOffDazzleProtection);
          m_DazzleProtectionOnOff = onOffDazzleProtection;
          MTBOnOff onOfftemporaryOnOff = ((status >> 3) & 1) == 1 ? MTBOnOff.On : MTBOnOff.Off;
          OnMTBLightManagerTemporaryOnOffChangedEvent(onOfftemporaryOnOff);
          m_LightManagerTemporaryOnOff = onOfftemporaryOnOff;
        }
      }
    }

    protected override MTBLightManagerModes ReadLightManagerMode()
    {
      return MTBLightManagerModes.User;
    }
    protected override void SetLightManagerTemporaryOnOffCmd(MTBOnOff onOff)
    {
      Int16 cmdClass = 16;
      Int16 cmdSubNr = 144;
      object data;
      MTBCtrlCanPortDevice canDevice = (MTBCtrlCanPortDevice)m_Device;
      // Sends the CanID followed by 1 for On or 0 for Off. The send result and reply are ignored,
      // so a failed set is not reported.
      byte[] inPars = new byte[2] { (byte)m_CanID, (onOff == MTBOnOff.On) ? (byte)1 : (byte)0 };
      canDevice.CanPort.SendReadCan29Msg((Int16)canDevice.CanNodeAddress, cmdClass, (Int16)0x19, 0x00A0, cmdSubNr, inPars, out data, canDevice.CanProcID, 0);
    }
    protected override MTBOnOff ReadLightManagerTemporaryOnOff()
    {
      Int16 cmdClass = 16;
      Int16 cmdSubNr = 144;
      object data;
      MTBCtrlCanPortDevice canDevice = (MTBCtrlCanPortDevice)m_Device;
      byte[] inPars = new byte[] { (byte)m_CanID };
      // A failed request reads as Off, and so does any reply whose byte 1 is not 1.
      if (!canDevice.CanPort.SendReadCan29Msg((Int16)canDevice.CanNodeAddress, cmdClass, (Int16)24, 0x00A0, cmdSubNr, inPars, out data, canDevice.CanProcID, 0))
      {
        return MTBOnOff.Off;
      }
      byte[] message = (Byte[])data;
      if (message[1] != (Byte)1)
      {
        return MTBOnOff.Off;
      }
      return MTBOnOff.On;
    }

    protected override void SetDazzleProtectionOnOffCmd(MTBOnOff onOff)
    {
      Int16 cmdClass = 16;
      // Built like SetLightManagerTemporaryOnOffCmd but uses subcommand 146, and its result is
      // likewise ignored.
      Int16 cmdSubNr = 146;
      object data;
      MTBCtrlCanPortDevice canDevice = (MTBCtrlCanPortDevice)m_Device;
      byte[] inPars = new byte[2] { (byte)m_CanID, (onOff == MTBOnOff.On) ? (byte)1 : (byte)0 };
      canDevice.CanPort.SendReadCan29Msg((Int16)canDevice.CanNodeAddress, cmdClass, (Int16)0x19, 0x00A0, cmdSubNr, inPars, out data, canDevice.CanProcID, 0);
    }
    protected override MTBOnOff ReadDazzleProtectionOnOff()
    {
      Int16 cmdClass = 16;
      Int16 cmdSubNr = 146;
      object data;
      MTBCtrlCanPortDevice canDevice = (MTBCtrlCanPortDevice)m_Device;
      byte[] inPars = new byte[] { (byte)m_CanID };
      // As with the temporary on/off read, a failure or a byte 1 other than 1 gives Off.
      if (!canDevice.CanPort.SendReadCan29Msg((Int16)canDevice.CanNodeAddress, cmdClass, (Int16)24, 0x00A0, cmdSubNr, inPars, out data, canDevice.CanProcID, 0))
      {
        return MTBOnOff.Off;
      }
      byte[] message = (Byte[])data;
      if (message[1] != (Byte)1)
      {
        return MTBOnOff.Off;
      }
      return MTBOnOff.On;
    }

    public override Boolean StartMonitoring(string clientID)
    {
      // If the base start fails, neither setting is read and no events are raised.
      if (!base.StartMonitoring(clientID))
      {
        return false;
      }
      // Both reads query the device, and a failed read publishes Off as the initial state.
      MTBOnOff val = this.ReadDazzleProtectionOnOff();
      OnMTBDazzleProtectionOnOffChangedEvent(val);
      m_DazzleProtectionOnOff = val;
      val = this.ReadLightManagerTemporaryOnOff();
      OnMTBLightManagerTemporaryOnOffChangedEvent(val);
      m_LightManagerTemporaryOnOff = val;
      return true;
    }
  }
}
