/*
 * Reads one byte of parameter 96 at each hex address, masks it, and joins the results as uppercase
 * hex separated by "/". Parameters come in address and mask pairs, and a failed read adds no value
 * for its pair.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using ZENLELIO.MTB.MicControl;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
  public class AutoConfig_REOInquire : AutoConfig_Base
  {
    public override string Scan(Collection<AutoConfigConnection> connections, ref Int32 connectionUsed, string[] parameters)
    {
      IPort port = connections[connectionUsed].Port;
      Int16 procId = connections[connectionUsed].ProcID;

      StringBuilder sb = new StringBuilder();

      for(int i = 0; i < parameters.Length;i+=2)
      {
        Byte addr = Byte.Parse(parameters[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        Byte mask = Byte.Parse(parameters[i + 1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);

        Object result;
        if (port.SendReadCan29Msg(addr, (Int16)CZCom_Node.EP_Host_Primary, (Int16)CZCom_Node.EP_MCXX_PI, 96, 1, "", out result, procId, 1000))
        {
          // Example: reply byte 0x3C with mask 0F gives 0x0C, which is appended as "C" with no
          // zero padding.
          Byte iResult = ((byte[])result)[0];
          iResult &= mask;

          if(i > 0)
            sb.Append("/");
          sb.Append(iResult.ToString("X",CultureInfo.InvariantCulture));
        }
      }
      return sb.ToString();
    }

  }
}
