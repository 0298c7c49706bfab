/*
 * Works out which objective a Vert200 position holds, from a coded CAN 11 parameter and the
 * module's firmware version. It reuses AutoConfig_CAN11Param with the same parameters to get the
 * code as hex text, then asks the module named in parameters[0] for its version with "Tv". The
 * code is matched against one of three threshold tables chosen by firmware version. A match
 * returns "Objective." plus the magnification, no match returns "none", and any failed step
 * returns an empty string.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using ZENLELIO.MTB.MicControl;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
  public class AutoConfig_Vert200Objectives : AutoConfig_Base
  {
    public override string Scan(Collection<AutoConfigConnection> connections, ref Int32 connectionUsed, string[] parameters)
    {
      //Der Ablauf des Scannen der Objektive:

      //1. Es wird der CAN 11 Parameter vom angegeben S/N-Slave ausgelesen
      IPort port = connections[connectionUsed].Port;
      short procId = connections[connectionUsed].ProcID;

      // The module ID is parsed as decimal, while the CAN 11 answer below is parsed as hex.
      short moduleID = short.Parse(parameters[0], CultureInfo.InvariantCulture);

      AutoConfig_CAN11Param refP = new AutoConfig_CAN11Param();
      string can11Param = refP.Scan(connections, ref connectionUsed, parameters);

      // An empty CAN 11 answer means no objective code could be read.
      if (can11Param.Length == 0)
      {
        return "";
      }

      int paramNo = int.Parse(can11Param, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

      string strFVers;
      if (!port.SendReadCan11Msg(moduleID, (short)CZCom_Node.EP_Host_Primary, "Tv", out strFVers, procId))
      {
        return "";
      }

      // Replies shorter than 8 characters lack the two version characters at positions 6 and 7.
      if (strFVers.Length < 8)
      {
        return "";
      }

      // These two characters are parsed as a decimal integer, so any other text there makes
      // int.Parse throw.
      int firmVers = int.Parse(strFVers.Substring(6, 2), CultureInfo.InvariantCulture);

      string strResult = "none";

      // Each table picks the first threshold the code exceeds. Example: firmware 19 and code 0x2D
      // = 45 pass "> 43" but not "> 48", giving "50x".
      if (firmVers >= 19)
      {
        if (paramNo > 63) strResult = "150x";      // 111111
        else if (paramNo > 56) strResult = "100x"; // 111000
        else if (paramNo > 48) strResult = "63x";  // 110000
        else if (paramNo > 43) strResult = "50x";  // 101011
        else if (paramNo > 33) strResult = "40x";  // 100001
        else if (paramNo > 30) strResult = "32x";  // 011110
        else if (paramNo > 26) strResult = "25x";  // 011010
        else if (paramNo > 16) strResult = "20x";  // 010000
        else if (paramNo > 9) strResult = "10x";   // 001001
        else if (paramNo > 4) strResult = "5x";    // 000100
        else if (paramNo > 3) strResult = "4x";    // 000011
        else if (paramNo > 1) strResult = "2.5x";  // 000001
        else if (paramNo > 0) strResult = "1.25x"; // 000000
      }
      else if (firmVers >= 15)
      {
        // Firmware 15 to 18 uses shifted thresholds and adds 16x and 1x positions that the newest
        // table lacks.
        if (paramNo > 66) strResult = "150x";
        else if (paramNo > 59) strResult = "100x";
        else if (paramNo > 52) strResult = "63x";
        else if (paramNo > 49) strResult = "50x";
        else if (paramNo > 39) strResult = "40x";
        else if (paramNo > 33) strResult = "32x";
        else if (paramNo > 29) strResult = "25x";
        else if (paramNo > 20) strResult = "20x";
        else if (paramNo > 18) strResult = "16x";
        else if (paramNo > 10) strResult = "10x";
        else if (paramNo > 5) strResult = "5x";
        else if (paramNo > 4) strResult = "4x";
        else if (paramNo > 3) strResult = "2.5x";
        else if (paramNo > 1) strResult = "1.25x";
        else if (paramNo > 0) strResult = "1x";
      }
      else
      {
        // Firmware below 15 uses a third set of thresholds with the same magnifications as the 15
        // to 18 table.
        if (paramNo > 60) strResult = "150x";
        else if (paramNo > 55) strResult = "100x";
        else if (paramNo > 47) strResult = "63x";
        else if (paramNo > 45) strResult = "50x";
        else if (paramNo > 35) strResult = "40x";
        else if (paramNo > 29) strResult = "32x";
        else if (paramNo > 25) strResult = "25x";
        else if (paramNo > 17) strResult = "20x";
        else if (paramNo > 15) strResult = "16x";
        else if (paramNo > 8) strResult = "10x";
        else if (paramNo > 4) strResult = "5x";
        else if (paramNo > 3) strResult = "4x";
        else if (paramNo > 2) strResult = "2.5x";
        else if (paramNo > 1) strResult = "1.25x";
        else if (paramNo > 0) strResult = "1x";
      }

      // A code of 0 or less matches no threshold and is returned as "none" without the prefix.
      if (strResult!="none")
      {
        strResult = "Objective." + strResult;
      }

      return strResult;
    }
  }
}
