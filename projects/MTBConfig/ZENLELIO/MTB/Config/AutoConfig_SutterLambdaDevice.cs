/*
 * Detects a Sutter Lambda controller on one of the candidate serial connections and reports which
 * model answered. Scan tries the connections in order, opens or reuses a 9600-baud RS232 port for
 * each, and passes it to ScanPort. ScanPort sends raw query bytes and maps the reply to "10-3",
 * "10-2" or "generic", using CheckShutterProtocol_10_2 to settle the 10-2 case. The first
 * connection that yields a model keeps its port and is marked connected, while ports opened only
 * for probing are released again.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using BelbeNia;
using System.Resources;

namespace ZENLELIO.MTB.Config
{
  public class AutoConfig_SutterLambdaDevice : AutoConfig_Base
  {
    /// <summary>
    /// Returns the detected model and sets connectionUsed to the index of the connection that
    /// answered. When no connection yields a model it returns null and leaves connectionUsed
    /// unchanged.
    /// </summary>
    public override String Scan(Collection<AutoConfigConnection> connections, ref int connectionUsed, String[] parameters)
    {
      MTBConfigCanServerCache CanServerCache = new MTBConfigCanServerCache();

      for (int i = 0; i < connections.Count; i++)
      {
        AutoConfigConnection connection = connections[i];

        IPort port = null;
        short procId = 0;

        if (!connection.IsConnected)
        {
          // open port with exclusive rights (offline mode)
          try
          {
            // Only RS232 connections are opened here, so any other unconnected port type leaves
            // port null and is skipped. An open failure is swallowed so the scan moves on to the
            // next connection.
            if (connection.PortType == CZCom_PortType.CZCom_PortType_RS232)
              port = CanServerCache.GetPort(connection.PortType, connection.PortNr, 9600, false, out procId, "8,n,1", CZCom_FormatFilter.CZCom_FormatFilter_String, 13);
          }
          catch (Exception)
          {
            port = null;
          }
        }
        else if (connection.Port.PortType == CZCom_PortType.CZCom_PortType_RS232
                 && connection.Port.Baudrate == 9600
                 && connection.Port.FormatFilter == CZCom_FormatFilter.CZCom_FormatFilter_String
                 && connection.Port.TerminationChar == 13)
        {
          // An already open port is reused only if its settings match what the opening branch
          // requests (9600 baud, string filter, CR termination); otherwise the connection is
          // skipped untouched.
          port = connections[i].Port;
          procId = connections[i].ProcID;
        }

        if (port != null)
        {
          //now scan the port
          string foundModel = ScanPort(port, procId);

          if (foundModel != null)
          {
            // A port opened during this scan is handed to the connection so it stays open for
            // configuration; a reused port already belongs to it.
            if (!connection.IsConnected)
            {
              connection.IsConnected = true;
              connection.Port = port;
              connection.ProcID = procId;
            }

            connectionUsed = i;

            return foundModel;
          }

          // Only ports opened by this scan are released; ports of already connected connections
          // stay open.
          if (!connection.IsConnected)
          {
            //close port
            CanServerCache.ReleasePort(port);
          }
        }
      }

      return null;
    }

    private static String ScanPort(IPort port, short procId)
    {
      String model = null;

      object readData;
      int timeout = 3000;//ms

      String partResponse_0 = String.Empty;
      byte response_0 = 0;

      // Sends 0xee at most twice and stops early once the device echoes 0xee. Any one-byte reply
      // is followed by a one-second pause.
      for (int i = 0; i < 2 && response_0 != 0xee; i++)
      {
        response_0 = 0;
        if (port.SendReadRaw((byte)0xee, 1, out readData, timeout) == true
          && readData != null)
        {
          try
          {
            byte[] temp = (byte[])readData;
            if (temp.Length == 1)
            {
              response_0 = temp[0];
              System.Threading.Thread.Sleep(1000);
            }
          }
          catch (Exception) { }
        }
      }

      if (port.SendReadToCharacterRaw((byte)0xfd, 0x0d, out readData, timeout) == true
        && readData != null)
      {
        try
        {
          byte[] temp = (byte[])readData;
          if (temp != null)
          {
            // The reply must hold the echoed 0xfd, four identifying characters and the terminator,
            // so at least six bytes. For example, fd '1' '0' '-' '3' 0d yields "10-3", which is
            // returned as is; "10-B" and "SC-v" map to "generic", and any other text to null.
            if (temp.Length > 5 && temp[0] == 0xfd)
            {
              //Controller type query: the 4 characters following the echo identify the model
              String partResponse = "";
              for (int i = 1; i < 5; i++)
              {
                char convert = Convert.ToChar(temp[i]);
                partResponse += convert.ToString();
              }

              switch (partResponse)
              {
                case "10-3":
                  return partResponse;
                case "10-B":
                  return "generic";
                case "SC-v":
                  return "generic";
                default:
                  return null;
              }
            }
            else if (temp.Length == 1 && temp[0] == 0x0d)
            {
              // we got only a carriage return from the device
              partResponse_0 = "10-2";
            }
          }
        }
        catch (Exception) { }
      }

      // A bare carriage return means the controller sent no identification, so two shutter probes
      // decide. Failing the first means no supported device, passing only the first means
      // "generic", and passing both means "10-2".
      if (partResponse_0 == "10-2")
      {
        if (!CheckShutterProtocol_10_2(port, 0xac, 0xaa, timeout))
          return null;

        if (!CheckShutterProtocol_10_2(port, 0xbc, 0xba, timeout))
          return "generic";

        // 10-2 must be the last check, because other protocols also
        // responses to 0xee with a point.
        return "10-2";
      }

      return model;
    }
    /// <summary>
    /// Returns true once cmdClose is answered with its echo followed by 0x0d. If the first reply is
    /// a lone 0x0d, it sends cmdOpen, requires the same echo-plus-CR reply and retries cmdClose
    /// once. A second lone CR, any other reply, a timeout or a cast failure returns false.
    /// </summary>
    private static Boolean CheckShutterProtocol_10_2(IPort port, byte cmdClose, byte cmdOpen, int Timeout)
    {
      Boolean firstRun = true;

      while (true)
      {
        object readData;

        if (!port.SendReadToCharacterRaw(cmdClose, 0x0d, out readData, Timeout) || readData == null)
          break;

        try
        {

          byte[] temp = (byte[])readData;
          if (temp.Length == 2 && temp[0] == cmdClose && temp[1] == 0x0d)
            return true;

          if (temp.Length != 1 || temp[0] != 0x0d || !firstRun)
            break;
        }
        catch (Exception)
        {
          break;
        }

        firstRun = false;
        if (!port.SendReadToCharacterRaw(cmdOpen, 0x0d, out readData, Timeout) || readData == null)
          break;

        try
        {
          byte[] temp = (byte[])readData;
          if (temp.Length != 2 || temp[0] != cmdOpen || temp[1] != 0x0d)
            break;

        }
        catch (Exception)
        {
          break;
        }
      }
      return false;
    }
    private static Boolean CheckCommandProtocol_DG(IPort port, byte cmd1, byte cmd2, int Timeout)
    {
      Boolean firstRun = true;

      while (true)
      {
        object readData;

        if (!port.SendReadToCharacterRaw(cmd1, cmd1, out readData, Timeout) || readData == null)
        {
          if (!firstRun)
            break;
        }
        else
        {
          try
          {
            byte[] temp = (byte[])readData;
            if (temp.Length == 1 && temp[0] == cmd1)
              return true;
  
            if (temp.Length <= 1 || temp[temp.Length - 1] != cmd1 || !firstRun)
              break;
            }
          catch (Exception)
          {
            break;
          }
        }

        firstRun = false;
        if (!port.SendReadToCharacterRaw(cmd2, cmd2, out readData, Timeout) || readData == null)
          break;

        try
        {
          byte[] temp = (byte[])readData;
          if (temp.Length != 1 || temp[0] != cmd2)
            break;
        }
        catch (Exception)
        {
          break;
        }
      }
      return false;
    }
    /// <summary>
    /// Ignores procId and lets the base class configure the device for the given tree node and
    /// port.
    /// </summary>
    public override void Configure(TreeNode n, IPort port, short procId)
    {
      AutoConfig_Base.ConfigureDevice(n, port);
    }

    /// <summary>
    /// No child nodes are handled separately, so this does the same as Configure.
    /// </summary>
    public override void ConfigureWithChildren(TreeNode n, IPort port, short procId)
    {
      Configure(n, port, procId);
    }
  }

}
