/*
 * Reads a name string from a CAN device in two steps and remembers it in AutoConfigID. The first
 * read returns a selector byte. That byte is sent as the subindex of a second read of the same
 * parameter, and the text of the second reply becomes the result.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using ZENLELIO.MTB.MicControl;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
  public class AutoConfig_REOElements : AutoConfig_Base
  {
    /// <summary>
    /// Holds the result of the last Scan: empty when either read failed, and null before any Scan
    /// has run.
    /// </summary>
    private String m_AutoConfigID;

    public String AutoConfigID
    {
      get { return m_AutoConfigID; }
      set { m_AutoConfigID = value; }
    }

    public override string Scan(Collection<AutoConfigConnection> connections, ref Int32 connectionUsed, string[] parameters)
    {
      IPort port = connections[connectionUsed].Port;
      Int16 procId = connections[connectionUsed].ProcID;

      Byte addr = Byte.Parse(parameters[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
      Byte parIdx = Byte.Parse(parameters[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
      object subidx = null;
      if (parameters[2].Length != 0)
      {
        // The subindex is parsed as decimal, unlike the hex address and parameter values around
        // it.
        subidx = Byte.Parse(parameters[2], CultureInfo.InvariantCulture);
      }
      Byte parIdx2 = Byte.Parse(parameters[3], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
      Byte parIdx3 = Byte.Parse(parameters[4], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
   
      String result = "";
      object obj;
      if (port.SendReadCan29Msg(addr, (Int16)CZCom_Node.EP_Host_Primary, (Int16)CZCom_Node.EP_MCXX_PI, parIdx, parIdx2, subidx, out obj, procId, 1000))
      {
        byte[] arrayBytes = (byte[])obj;
        byte[] param = param = new byte[1];
        // With a subindex the selector comes from reply byte 1, otherwise from byte 0.
        if (subidx != null)
          param[0] = arrayBytes[1];
        else
          param[0] = arrayBytes[0];
        object obj2;
        if (port.SendReadCan29Msg(addr, (Int16)CZCom_Node.EP_Host_Primary, (Int16)CZCom_Node.EP_MCXX_PI, parIdx, parIdx3, param, out obj2, procId, 1000))
        {
          // The text starts at byte 1 of the second reply and is cut at the first NUL found after
          // its first character.
          result = MTBTool.ConvertCan29String((byte[])obj2, 1);

          int iCutIndex = result.IndexOf("\0");
          if (iCutIndex > 0)
            result = result.Remove(iCutIndex, result.Length - iCutIndex);
        }
      }

      m_AutoConfigID = result;
      return result;
    }

  }
}
