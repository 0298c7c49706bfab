/*
 * Searches all connections for a serial temperature controller that answers the "SV" query with a
 * number, and returns "SCD5" with connectionUsed set to the matching index. Unconnected RS232
 * connections are opened through a port cache at 9600 baud with a string filter and termination
 * character 10. Connected ones are reused only when port type, baud rate, filter and termination
 * character all match. A port opened here is stored in the connection on success and released on
 * failure; reused ports are never released. Configure and ConfigureWithChildren both pass the node
 * and port to ConfigureDevice.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Globalization;
using ZENLELIO.MTB.MicControl;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
  /// <summary>
  /// Class wich implements the autoconfig for Hostscan Temperature controller
  /// Is is known as USB-Device in the XML File, it is connected via a serial con.
  /// </summary>
  public class AutoConfig_SCD5Device : AutoConfig_Base
  {
    public override string Scan(Collection<AutoConfigConnection> connections, ref Int32 connectionUsed, string[] parameters)
    {
      MTBConfigCanServerCache cache = new MTBConfigCanServerCache();
      //run through all cimm cappable Ports
      for(int j = 0; j < connections.Count ; j++)
      {
        AutoConfigConnection requestedConnection = connections[j];
        BelbeNia.IPort port = null;
        Int16 procId = 0;

        //Not yet inside the seach sequence
        if (requestedConnection.IsConnected == false)
        {
          //Try to get a com port
          try
          {
            // Only RS232 is handled, so other port types leave port null and the connection is
            // skipped.
            switch(requestedConnection.PortType)
            {
              case CZCom_PortType.CZCom_PortType_RS232:
                port = cache.GetPort(requestedConnection.PortType, requestedConnection.PortNr, 9600, false,
                                                    out procId, "8,n,1", CZCom_FormatFilter.CZCom_FormatFilter_String, 10);
                break;
            }
          }
          catch (Exception)
          {
            // A failure to open the port just skips this connection.
            port = null;
          }
        }
        //We are inside the search sequence, and the connection is already opened.
        else if (requestedConnection.Port.PortType == CZCom_PortType.CZCom_PortType_RS232 &&
          requestedConnection.Port.Baudrate == 9600 && 
          requestedConnection.Port.FormatFilter == CZCom_FormatFilter.CZCom_FormatFilter_String &&
          requestedConnection.Port.TerminationChar == 10)
        {
          port = connections[j].Port;
          procId = connections[j].ProcID;
        }
        if (port != null)
        {
          string r = ScanPort(port, procId);

          if (r != null)
          {
            // A port reused from an existing connection is left as it is; only a port opened in
            // this call is stored.
            if (! requestedConnection.IsConnected)
            {
              requestedConnection.IsConnected = true;
              requestedConnection.Port = port;
              requestedConnection.ProcID = procId;
            }
            // connectionUsed changes only on a match. When nothing matches it keeps its incoming
            // value and null is returned.
            connectionUsed = j;
            return r;
          }
          if (!requestedConnection.IsConnected)
            cache.ReleasePort(port);
        }
        
      }
      return null;
    }

    private static string ScanPort(IPort port, Int16 procId)
    {
      string s;
      // The query is sent twice and only the second reply is parsed. If either exchange fails, no
      // device is reported.
      if (port.SendReadString("SV\r", out s, procId, 500)) 
      {
        if (port.SendReadString("SV\r", out s, procId, 500))
        {
          float tmp;
          // Any reply that parses as a float under the invariant culture, such as "37.5",
          // identifies the device.
          if (float.TryParse(s, NumberStyles.Any , CultureInfo.InvariantCulture, out tmp))
          {
            return "SCD5";
          }
        }
      }
      return null;
    }

    public override void Configure(TreeNode n, IPort port, Int16 procId)
    {
      ConfigureDevice(n, port);
    }
    
    public override void ConfigureWithChildren(TreeNode n, IPort port, Int16 procId)
    {
      Configure(n, port, procId);
    }


  }
}
