using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Forms;
using ZENLELIO.MTB.MicControl;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
  /// <summary>
  /// Class wich implements the autoconfig for cameras connected via USB
  /// the handlerfunctions of the cameras registers themself as a microcontroller, but wothout getting
  /// the microcontroller serial. For each XXX.xml file (for each camera) we need an AutoconfigDevice node
  /// with this class specified as handler.
  /// The connection parameter holds the USB port number the specific camera is found. 
  /// </summary>
  public class AutoConfig_USBDevice : AutoConfig_Base
  {

    public override string Scan(Collection<AutoConfigConnection> connections, ref Int32 connectionUsed, string[] parameters)
    {
      // The port number is parsed as hex and also returned unchanged as the identifier.
      ushort port = ushort.Parse(parameters[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
      //run through all cimm cappable Ports
      for(int j = 0; j < connections.Count ; j++)
      {
        AutoConfigConnection requestedConnection = connections[j];
        if (requestedConnection.IsConnected && requestedConnection.Port.PortNumber == port && requestedConnection.Port.PortType == CZCom_PortType.CZCom_PortType_USB)
        {
          //we are in the scan sequence, but did not yet reach this specific port. rescan all
          //USB connections, and search for the specific port.
          Int32 uDevices = requestedConnection.Port.SearchUSBDevices();
          for (int i = 0; i < uDevices; i++)
          {
            Int16 p;
            string name;
            string dllName;
            requestedConnection.Port.GetUSBDeviceProperties(i, out p, out name, out dllName);
            // The number reported by the device is compared with the requested port, so a match
            // means the camera is present right now.
            if (p == port)
            {
              connectionUsed = j;
              return parameters[0];
            }
          }
        }
        //we are not in the scan sequence (if we did not find the port in the scan sequence, it was not existent
        //at scan time). In this case we create a new connection if possible.
        else if (requestedConnection.PortNr == port && requestedConnection.PortType == CZCom_PortType.CZCom_PortType_USB)
        {
          MTBConfigCanServerCache cache = new MTBConfigCanServerCache();
          Int16 procId = 0;
          try
          {
            requestedConnection.Port = cache.GetPort(requestedConnection.PortType, requestedConnection.PortNr, requestedConnection.AddrBaudrate, false,
                                                    out procId, "");
          }
          catch (Exception)
          {
            requestedConnection.Port = null;
          }
          if (requestedConnection.Port == null)
          {
            continue;
          }
          requestedConnection.ProcID = procId;
          requestedConnection.IsConnected = true;
          connectionUsed = j;
          return parameters[0]; //The name is only the port number. the name is used to identify the right port for the specific peripheric
        }
      }
      // null, not an empty string, signals that no connection matched.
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
