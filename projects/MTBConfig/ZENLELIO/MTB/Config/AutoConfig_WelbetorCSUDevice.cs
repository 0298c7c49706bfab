/*
 * Searches all connections for a CSU device that answers "SYSTEM ?" with text starting "CSU", and
 * returns "CSU" with connectionUsed set to that index. Unconnected RS232 connections are opened
 * through a port cache at 115200 baud with a string filter and termination character 13. Connected
 * ones are reused only when port type, baud rate, filter and termination character all match. A
 * port opened here is stored in the connection on success and released otherwise, while reused
 * ports stay open. Configure and ConfigureWithChildren both pass the node and port to
 * ConfigureDevice.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using ZENLELIO.MTB.MicControl;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
  /// <summary>
  /// Class wich implements the autoconfig for Welbetor CSU22-CAN
  /// </summary>
  public class AutoConfig_WelbetorCSUDevice : AutoConfig_Base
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
                port = cache.GetPort(requestedConnection.PortType, requestedConnection.PortNr, 115200, false,
                                                    out procId, "8,n,1", CZCom_FormatFilter.CZCom_FormatFilter_String, 13);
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
          requestedConnection.Port.Baudrate == 115200 && 
          requestedConnection.Port.FormatFilter == CZCom_FormatFilter.CZCom_FormatFilter_String &&
          requestedConnection.Port.TerminationChar == 13)
        {
          port = connections[j].Port;
          procId = connections[j].ProcID;
        }
        if (port != null)
        {
          string r = ScanPort(port, procId);

          if (r != null)
          {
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
      // The query is sent twice and only the second reply is compared, with an ordinal prefix
      // check. Both exchanges must succeed.
      if (port.SendReadString("SYSTEM ?\r", out s, procId, 500)) 
      {
        if (port.SendReadString("SYSTEM ?\r", out s, procId, 500))
        {
          if (s.StartsWith("CSU", StringComparison.Ordinal))
          {
            return "CSU";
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
