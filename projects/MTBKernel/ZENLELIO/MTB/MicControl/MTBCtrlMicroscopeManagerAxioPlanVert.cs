/*
 * Adapts a CAN11 microscope manager to one stand by sending and reading text commands over the CAN
 * port for parfocal correction, light-path mode and dazzle protection. Parfocal commands go
 * through the focus component's device, while the others go through the manager's own device. The
 * parfocal and light-path setters raise the change event and cache the new value only when the
 * send succeeds. The readers map the device reply to an enum and throw on communication failure.
 * The field stop and aperture stop classes add nothing to their CAN11 bases.
 */
using System;

using BelbeNia;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  //
  // AxioPlanVert microscope -------------------------------------------------
  //
  public class MTBCtrlMicroscopeManagerAxioPlanVert : MTBCtrlCan11MicroscopeManager
  {
    //
    // public methods ------------------------------------------------------
    //
    public MTBCtrlMicroscopeManagerAxioPlanVert(MTBCtrlDevice device)
      : base(device)
    {
      // Flags parfocal correction as supported on this stand.
      this.m_HasParfocalCorrection = true;
    }

    //
    // protected methods ------------------------------------------------------
    //
    protected override void SetParfocalCorrectionOnOffCmd(MTBOnOff onOff)
    {
      // Parfocal commands need the focus component's device, so without a focus both the setter
      // and the reader throw a command-failed error.
      if (null == this.m_Focus)
        throw new MTBException(MTBResource.Instance.GetResString("errCommand"), MTBExceptionCode.ERR_COMMAND_FAILED, 
          new Object[] { MTBResource.Instance.GetResString("focusNotAvailable") });
      // The null check only covers a missing device; a device of another type makes the cast
      // itself throw InvalidCastException.
      MTBCtrlCan11Device dev = (MTBCtrlCan11Device)m_Focus.Device;
      if (null == dev)
        throw new MTBException(MTBResource.Instance.GetResString("errCommand"), MTBExceptionCode.ERR_COMMAND_FAILED, 
          new Object[] { MTBResource.Instance.GetResString("focusNotAvailable") });

      // On gives "ZF+0040" and Off gives "ZF-0040"; the 0040 value matches the 0x40 mask tested
      // when reading.
      string cmdString = "ZF" + ((onOff == MTBOnOff.On) ? "+0040" : "-0040");
      // A failed send returns silently, with no event and no cache change, so the caller sees no
      // error.
      if (!dev.CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN11, (short)dev.CanNodeAddress, (short)16, 
        (short)0, (short)0, (short)0, dev.CanProcID, cmdString)) return;
      // The event fires before the cache is updated, so handlers reading m_ParfocalCorrectionOnOff
      // still see the previous state.
      this.OnMTBParfocalCorrectionChangedEvent(onOff);
      m_ParfocalCorrectionOnOff = onOff;           
    }


    protected override MTBOnOff ReadParfocalCorrectionOnOff()
    {
      if (null == this.m_Focus)
        throw new MTBException(MTBResource.Instance.GetResString("errCommand"), MTBExceptionCode.ERR_COMMAND_FAILED, 
          new Object[] { MTBResource.Instance.GetResString("focusNotAvailable") });
      MTBCtrlCan11Device dev = (MTBCtrlCan11Device)m_Focus.Device;
      if (null == dev)
        throw new MTBException(MTBResource.Instance.GetResString("errCommand"), MTBExceptionCode.ERR_COMMAND_FAILED, 
          new Object[] { MTBResource.Instance.GetResString("focusNotAvailable") });

      string value;
      if (!dev.CanPort.SendReadCan11Msg((short)(dev.CanNodeAddress), (short)16, "ZFc", out value,
        dev.CanProcID))
        throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);

      // The reply is hex and only bit 0x40 counts: "4C" (0x4C) gives On and "0C" gives Off. A
      // non-hex reply throws FormatException.
      if ((int.Parse(value, System.Globalization.NumberStyles.AllowHexSpecifier) & 0x40) == 0x40)
        return MTBOnOff.On;
      else
        return MTBOnOff.Off;
    }

    protected override void SetLightManagerModeCmd(MTBLightManagerModes mode)
    {      
      // switch light path
      string param = "CT12,";
      // For example, TRANSMITTED_LIGHT builds "CT12,3"; unlisted modes fall back to "1", the same
      // as combined.
      switch (mode)
      {
        case MTBLightManagerModes.LIGHT_COMBINED:
          param += "1";
          break;

        case MTBLightManagerModes.REFLECTED_LIGHT:
          param += "2";
          break;

        case MTBLightManagerModes.TRANSMITTED_LIGHT:
          param += "3";
          break;

        case MTBLightManagerModes.DISCOVERY:
          param += "4";
          break;

        default:
          param += "1";
          break;
      }

      // As with parfocal, a failed send returns without raising the event or updating
      // m_LightManagerMode.
      if (!((MTBCtrlCanPortDevice)m_Device).CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN11, (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, 
        (short)16, (short)0, (short)0, (short)0, ((MTBCtrlCanPortDevice)m_Device).CanProcID, param)) return;
      this.OnMTBLightManagerModeChangedEvent(mode);
      m_LightManagerMode = mode;
    }

    protected override MTBLightManagerModes ReadLightManagerMode()
    {
      string path;
      if (!((MTBCtrlCanPortDevice)m_Device).CanPort.SendReadCan11Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)16,
        "Ct12", out path, ((MTBCtrlCanPortDevice)m_Device).CanProcID))
        throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);
      // The reply is parsed as decimal and unknown numbers map to combined, so a read never yields
      // an unlisted mode; non-numeric text throws FormatException.
      switch (int.Parse(path))
      {
        case 1:
          return MTBLightManagerModes.LIGHT_COMBINED;
        case 2:
          return MTBLightManagerModes.REFLECTED_LIGHT;
        case 3:
          return MTBLightManagerModes.TRANSMITTED_LIGHT;
        case 4:
          return MTBLightManagerModes.DISCOVERY;
        default:
          return MTBLightManagerModes.LIGHT_COMBINED;
      }
    }

    /// <summary>
    /// Writes parameter 30 of the transmitted-light component, "00" for Off and "FF" for On. No
    /// success check follows, so the event and cache update run whenever WriteParam returns
    /// normally.
    /// </summary>
    protected override void SetDazzleProtectionOnOffCmd(MTBOnOff onOff)
    {
      ((MTBCtrlCan11Device)m_Device).WriteParam((Int32)CanProcedureId.TRANSMITTED_LIGHT_COMPONENT_ID, 30, (onOff == MTBOnOff.Off) ? "00" : "FF");
      this.OnMTBDazzleProtectionOnOffChangedEvent(onOff);
      m_DazzleProtectionOnOff = onOff;
    }

    protected override MTBOnOff ReadDazzleProtectionOnOff()
    {
      string value;
      value = ((MTBCtrlCan11Device)m_Device).ReadParam((Int32)CanProcedureId.TRANSMITTED_LIGHT_COMPONENT_ID, 30);
      // Any nonzero hex value reads as On, not only the "FF" this class writes.
      if (int.Parse(value, System.Globalization.NumberStyles.AllowHexSpecifier) != 0)
        return MTBOnOff.On;
      else
        return MTBOnOff.Off;
    }
  }

  //
  // AxioPlanVert field diaphragm ---------------------------------------------
  //
  public class MTBCtrlFieldStopAxioPlanVert : MTBCtrlCan11FieldStop
  {
    //
    // public methods ------------------------------------------------------
    //
    public MTBCtrlFieldStopAxioPlanVert(MTBCtrlDevice device)
      : base(device)
    {
    }
  }

  //
  // AxioPlanVert condenser aperture stop -------------------------------------
  //
  public class MTBCtrlCondenserApertureStopAxioPlanVert : MTBCtrlCan11CondenserApertureStop
  {
    //
    // public methods ------------------------------------------------------
    //
    public MTBCtrlCondenserApertureStopAxioPlanVert(MTBCtrlDevice device)
      : base(device)
    {
    }
  }
}
