/*
 * Probes the current connection for a CSU component by sending parameters[0] plus a carriage
 * return and reading the reply. A reply whose first character is a digit above 0 yields "mot". A
 * zero, a non-digit, a failed exchange or any exception gives an empty string.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using ZENLELIO.MTB.MicControl;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
  /// <summary>
  /// Class, which implements the autoconfig for Welbetor CSU components
  /// </summary>
  public class AutoConfig_WelbetorCSUComponent : AutoConfig_Base
  {
    public override string Scan(Collection<AutoConfigConnection> connections, ref Int32 connectionUsed, string[] parameters)
    {
      IPort port = connections[connectionUsed].Port;
      Int16 procId = connections[connectionUsed].ProcID;

      try
      {
        String sPluginFileName = String.Concat(parameters[0], "\r");

        String sAnswer;
        if (port.SendReadString(sPluginFileName, out sAnswer, procId, 500))
        {
          int encValue;
          // Example: a reply starting "3" gives "mot" and one starting "0" gives empty. An empty
          // reply makes Substring throw, and the catch turns that into empty too.
          if (int.TryParse(sAnswer.Substring(0, 1), out encValue) && encValue > 0)
            return "mot";
        }
      }
      catch (Exception)
      {
        //No error handling needed
      }

      return String.Empty;
    }
  }
}
