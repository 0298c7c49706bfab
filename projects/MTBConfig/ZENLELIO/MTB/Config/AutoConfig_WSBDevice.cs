/*
 * Searches all connections for a device that answers a fixed bracketed query with the expected
 * reply prefix, and returns "WSB05" with connectionUsed set to that index. Unconnected RS232
 * connections are opened at 115200 baud and USB ones at the connection's AddrBaudrate. Both use a
 * string filter and termination character 93, through a port cache. Ports opened here are stored
 * in the connection on success and released otherwise.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using ZENLELIO.MTB.MicControl;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
  public class AutoConfig_WSBDevice : AutoConfig_Base
  {
    public override string Scan(Collection<AutoConfigConnection> connections, ref Int32 connectionUsed, string[] parameters)
    {
      MTBConfigCanServerCache cache = new MTBConfigCanServerCache();
      for (int j = 0; j < connections.Count; j++)
      {
        AutoConfigConnection requestedConnection = connections[j];
        IPort port = null;
        Int16 procId = 0; ;

        //Not yet inside the seach sequence
        if (requestedConnection.IsConnected == false)
        {
          //Try to get a com port
          try
          {
            // Port types other than RS232 and USB leave port null, so the connection is skipped.
            switch (requestedConnection.PortType)
            {
              case CZCom_PortType.CZCom_PortType_RS232:
                port = cache.GetPort(requestedConnection.PortType, requestedConnection.PortNr, 115200, false,
                                                    out procId, "8,n,1", CZCom_FormatFilter.CZCom_FormatFilter_String, 93);
                break;
              case CZCom_PortType.CZCom_PortType_USB:
                port = cache.GetPort(requestedConnection.PortType, requestedConnection.PortNr, requestedConnection.AddrBaudrate, false,
                                                  out procId, "", CZCom_FormatFilter.CZCom_FormatFilter_String, 93);
                break;
            }
 
          }
          catch (Exception)
          {
            port = null;
          }
        }
        //We are inside the search sequence, and the connection is already opened.
        else if (requestedConnection.Port.FormatFilter == CZCom_FormatFilter.CZCom_FormatFilter_String &&
          requestedConnection.Port.TerminationChar == 93)
        {
          port = connections[j].Port;
          procId = connections[j].ProcID;
        }
        if (port != null)
        {
          string r = ScanPort(port, procId);

          if (r != null)
          {
            if (!requestedConnection.IsConnected)
            {
              requestedConnection.IsConnected = true;
              requestedConnection.Port = port;
              requestedConnection.ProcID = procId;
            }
            connectionUsed = j;
            return r;
          }
          // Only a port opened in this call is released; a reused connection's port stays open.
          if (!requestedConnection.IsConnected)
            cache.ReleasePort(port);
        }

      }
      return null;
    }

    private static string ScanPort(IPort port, Int16 procId)
    {
      string s;
      // The query is sent twice and only the second reply is checked. A failure of either exchange
      // means no match.
      if (port.SendReadString("\u001201[0VN]", out s, procId, 500)) 
      {
        if (port.SendReadString("\u001201[0VN]", out s, procId, 500))
        {
          if (s.StartsWith("[0VN!NM"))
          {
            return "WSB05";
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
