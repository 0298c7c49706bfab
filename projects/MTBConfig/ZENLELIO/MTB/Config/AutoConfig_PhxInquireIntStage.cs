/*
 * Extends the base CAN inquiry with a fixed read from address 38: parameter 2, 9 bytes, subindex
 * 0. When the reply text starts with one of three known prefixes, "/" plus that controller name is
 * appended to the base result. If the read fails or no prefix matches, the base result is returned
 * unchanged.
 */
using System;
using System.Collections.ObjectModel;
using ZENLELIO.MTB.MicControl;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
  class AutoConfig_PhxInquireIntStage : AutoConfig_PhxInquire
  {
    public override string Scan(Collection<AutoConfigConnection> connections, ref Int32 connectionUsed, string[] parameters)
    {
      string result = base.Scan(connections, ref connectionUsed, parameters);

      IPort port = connections[connectionUsed].Port;
      Int16 procId = connections[connectionUsed].ProcID;

      Object obj;
      if (port.SendReadCan29Msg(38, (Int16)CZCom_Node.EP_Host_Primary, (Int16)CZCom_Node.EP_MCXX_PI, 2, 9, 0, out obj, procId, 500))
      {
        string tmp = MTBTool.ConvertCan29String((byte[])obj, 0);
        if (tmp.StartsWith("MCU2008"))
        {
          result += "/MCU2008";
        }
        else if (tmp.StartsWith("SMC2009"))
        {
          result += "/SMC2009";
        }
        else if (tmp.StartsWith("WSB PiezoDrive CAN"))
        {
          result += "/WSB PiezoDrive CAN";
        }
      }
      return result;
    }
  }
}
