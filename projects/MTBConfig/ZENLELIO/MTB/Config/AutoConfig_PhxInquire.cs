/*
 * Reads one or more parameters from a CAN device at a hex address and joins their decoded values
 * with "/" into one string. Only ports using one of the two CAN format filters are queried; any
 * other port yields an empty string. After the address, parameters come in groups of five, all
 * hex: optional comma-separated subindex bytes, parameter number, reply length, byte offset and
 * value type.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using ZENLELIO.MTB.MicControl;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
  public class AutoConfig_PhxInquire : AutoConfig_Base
  {
    public override string Scan(Collection<AutoConfigConnection> connections, ref Int32 connectionUsed, string[] parameters)
    {
      IPort port = connections[connectionUsed].Port;
      Int16 procId = connections[connectionUsed].ProcID;

      if (port.FormatFilter != CZCom_FormatFilter.CZCom_FormatFilter_Can29 && port.FormatFilter != CZCom_FormatFilter.CZCom_FormatFilter_Can)
      {
        return "";
      }

      Byte addr = Byte.Parse(parameters[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture);

      StringBuilder sb = new StringBuilder("");

      Int32 i = 1;
      while (i < parameters.Length)
      {
        Byte[] subidx = null;
        if (!String.IsNullOrEmpty(parameters[i]))
        {
          String[] array_str = parameters[i].Split(',');
          subidx = new Byte[array_str.Length];
          for(Int32 index =0; index < array_str.Length; index ++)
          {
            subidx[index] = Byte.Parse(array_str[index], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
          }
        }
        // Example: the group "", "05", "02", "00", "02" reads parameter 5 with 2 bytes and no
        // subindex, then decodes a short from offset 0.
        Byte parNr = Byte.Parse(parameters[i + 1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        Byte length = Byte.Parse(parameters[i + 2], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        Byte ofs = Byte.Parse(parameters[i + 3], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        Byte type = Byte.Parse(parameters[i + 4], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        Object result;
        if (port.SendReadCan29Msg(addr, (Int16)CZCom_Node.EP_Host_Primary, (Int16)CZCom_Node.EP_MCXX_PI, parNr, length, subidx, out result, procId, 500))
        {
          try
          {
            byte[] arrayBytes = (byte[])result;
            // Types 1, 2 and 4 decode a byte, short or long at ofs, and type 0 decodes a string
            // starting at ofs. Any other type, a failed read or an exception leaves that group's
            // segment empty but still separated by "/".
            switch (type)
            {
              case 1:
                sb.Append(arrayBytes[ofs].ToString(CultureInfo.InvariantCulture));
                break;

              case 2:
                sb.Append(MTBTool.ConvertCan29Short(arrayBytes, ofs).ToString(CultureInfo.InvariantCulture));
                break;

              case 4:
                sb.Append(MTBTool.ConvertCan29Long(arrayBytes, ofs).ToString(CultureInfo.InvariantCulture));
                break;

              case 0:
                sb.Append(MTBTool.ConvertCan29String(arrayBytes, ofs));
                break;

            }
          }
          catch (Exception e)
          {
            // Decoding errors, such as an offset past the end of the reply, are only written to
            // debug output, so the remaining groups are still read.
            System.Diagnostics.Debug.WriteLine(e.Message);
          }
        }
        sb.Append("/");
        i += 5;
      }

      // Drops the separator appended after the last group.
      sb.Remove(sb.Length - 1, 1);

      return sb.ToString();
    }
  }
}
