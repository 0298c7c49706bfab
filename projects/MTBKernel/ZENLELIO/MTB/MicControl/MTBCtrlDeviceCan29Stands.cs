using System;
using System.Xml;
using System.Diagnostics;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;
using ZENLELIO.MTB.Simulation;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlDeviceCan29Stands : MTBCtrlCan29Device
  {
    /// <summary>Component names of the statistics entries, keyed by CAN address * 256 + device ID.</summary>
    protected System.Collections.Generic.Dictionary<ushort, string> m_StatisticsDeviceNames = new System.Collections.Generic.Dictionary<ushort, string>();
    protected bool m_HasStatistics;
    public MTBCtrlDeviceCan29Stands(MTBCtrlRoot root)
      : base(root)
    {}

    public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
    {
      if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose == true)
      {
        Trace.WriteLine ("InitFromXML", "MTBCtrlDeviceCan29Stands");
        Trace.Indent ();
      }

      base.InitFromXML(node, toCompare);

      // this changes the Can node address for the Bios in the MTBUnit node of the config.xml
      // Can type code 0x01 (slave ID) is the usual type to communicate with the stand
      // Devices like the TL transmitted light use the first three bits to determine the type of bios target. Therefore they get a different NodeAdress
      m_CanBIOSNodeAddress = Convert.ToByte(0x15);

      if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose == true)
      {
        Trace.Unindent ();
      }
    }

    // query the serial number with the new design method
    public override string GetSerialNumber ()
    {
			object response;
			byte[] data;
			bool ok;

	    data = new byte[]{0x00};
			ok = m_CanPort.SendReadCan29Msg((short)m_CanNodeAddress,0x1018,24,0xFC,0xA0,data,out response,m_CanProcID);
		  if (!ok)
		  {
			  return string.Empty;
		  }

      // The string is decoded starting at offset 1, skipping the first byte of the response.
      return MTBTool.ConvertCan29String((byte[])response, 1);
    }
  }
}
