/*
 * Talks to one component over CAN29 on behalf of its MTBCtrlComponent. ReadStatus polls a status
 * word and caches it. InitUnits loads deviation limits and per-unit position scales for continual
 * components, and ProcessStatus turns status bits into settled notifications and lamp state. Every
 * request is built from the wrapped component's device, node address, process ID and CanID, plus
 * the command number given at construction. InitUnits checks scales already present against the
 * device and flags the component's configuration as changed when they differ or when an early
 * request fails; the monitoring methods report success without contacting the device.
 */
using System;
using System.Linq;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlComponentAxioImagerD1
  {
    /// <summary>
    /// The wrapped component. Its Device is cast to a CAN port device for every request, and its
    /// concrete type selects which branches of InitUnits and ProcessStatus run.
    /// </summary>
    private MTBCtrlComponent m_MTBCtrlComponent;
    /// <summary>
    /// Command number sent in every request this class builds.
    /// </summary>
    private Int16 m_CmdNr;
    /// <summary>
    /// Last status returned by a successful ReadStatus. It is 0 until then and is left unchanged
    /// when a read fails.
    /// </summary>
    private int m_Status;

    public MTBCtrlComponentAxioImagerD1(MTBCtrlComponent mtbComponent, Int16 cmdNr)
    {
      m_MTBCtrlComponent = mtbComponent;
      m_CmdNr = cmdNr;
      m_Status = 0;
    }

    public int Status
    {
      get { return m_Status; }
    }

    /// <summary>
    /// Start monitoring of component at given client. 
    /// </summary>
    /// <param name="clientID"></param>
    /// <returns>success</returns>
    public Boolean StartMonitoring(String clientID)
    {
      // Returns true without sending anything; StopMonitoring does the same.
      return true;
    }
    /// <summary>
    /// Stop monitoring of component at given client. 
    /// </summary>
    /// <param name="clientID"></param>
    /// <returns>success</returns>
    public Boolean StopMonitoring(String clientID)
    {
      return true;
    }

    /// <summary>
    /// Command to read status of component immediately.
    /// </summary>
    /// <returns>status</returns>
    public Boolean ReadStatus(out int status)
    {
      // If the request fails, status stays 0 and m_Status keeps its previous value.
      status = 0;
      Int16 cmdClass = 16;
      Int16 cmdSubnr = 7;
      MTBCtrlCanPortDevice canDevice = (MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device;
      // The only parameter is the component's CanID, truncated to one byte.
      byte[] inPars = new byte[] { (byte)m_MTBCtrlComponent.CanID };
      object data;
      if (!canDevice.CanPort.SendReadCan29Msg((Int16)canDevice.CanNodeAddress, cmdClass, (Int16)24, m_CmdNr, cmdSubnr, inPars, out data, canDevice.CanProcID, 0))
      {
        return false;
      }
      // Replies longer than three bytes carry a long, otherwise a short; both are read from offset
      // 1, so byte 0 is skipped.
      if (((byte[])data).Length > 3)
      {
        status = MTBTool.ConvertCan29Long((byte[])data, 1);
      }
      else
      {
        status = MTBTool.ConvertCan29Short((byte[])data, 1);
      }
      m_Status = status;
      return true;
    }

    public Boolean ReadMonitoringStatus(out int status)
    {
      // Reports status 1 and success without a device request.
      status = 1;
      return true;
    }

    /* read all init infos. return mc component has to be exchanged if configs has changed*/
    public Boolean InitUnits()
    {
      // Components other than MTBCtrlContinual have no units to load and count as success.
      if (!(m_MTBCtrlComponent is MTBCtrlContinual))
      {
        return true;
      }
      object data;
      MTBCtrlContinual mtbContinual = (MTBCtrlContinual)m_MTBCtrlComponent;
      MTBCtrlCanPortDevice canDevice = (MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device;
      Int16 cmdClass = 16;
      Int16 cmdSubnr = 6;
      byte[] inPars = new byte[] { (byte)m_MTBCtrlComponent.CanID };
      if (!canDevice.CanPort.SendReadCan29Msg((Int16)canDevice.CanNodeAddress, cmdClass, (Int16)24, m_CmdNr, cmdSubnr, inPars, out data, canDevice.CanProcID, 0))
      {
        m_MTBCtrlComponent.ConfigurationHasChanged = true;
        m_MTBCtrlComponent.TraceConfigChanged("Communication error", "", "");
        return false;
      }
      byte[] message = (Byte[])data;
      // The two deviation values are shorts at offsets 1 and 3 of the reply.
      mtbContinual.TypADDeviation = (int)MTBTool.ConvertCan29Short(message, (int)1);
      mtbContinual.MaxADDeviation = (int)MTBTool.ConvertCan29Short(message, (int)3);

      cmdClass= 16;
      cmdSubnr = 8;
      inPars = new byte[] { (byte)m_MTBCtrlComponent.CanID };
      // This request can return several replies, so data comes back as an object array holding one
      // byte array per unit.
      if (!(m_MTBCtrlComponent.Device as MTBCtrlCan29Device).SendReadMultipleCan29Msg((Int16)canDevice.CanNodeAddress, cmdClass, (Int16)21, m_CmdNr, cmdSubnr, inPars, out data, canDevice.CanProcID, 0))
      {
        m_MTBCtrlComponent.ConfigurationHasChanged = true;
        m_MTBCtrlComponent.TraceConfigChanged("Communication error", "", "");
        return false;
      }

      object[] result = (object[])data;
      if (result.Length == 1) // unit native only
      {
        return true;
      }
      for (int i = 0; i < result.Length; i++)
      {
        message = (byte[])result[i];
        string unit = MTBTool.ConvertCan29String(message, 1);
        // The native unit is skipped. Every other unit is requested with subcommand 9, passing the
        // CanID and the unit name.
        if (unit != "native")
        {
          inPars = MTBTool.ConvertCan29Data(new object[] { (byte)m_MTBCtrlComponent.CanID, unit });
          if (!(m_MTBCtrlComponent.Device as MTBCtrlCan29Device).SendReadMultipleCan29Msg((Int16)canDevice.CanNodeAddress, cmdClass, (Int16)21, m_CmdNr, (Int16)9, inPars, out data, canDevice.CanProcID, 0))
          {
            // Unlike the two earlier failures, this one neither sets ConfigurationHasChanged nor
            // traces.
            return false;
          }
          object[] pos = (object[])data;
          double[] input = new double[pos.Length];
          double[] values = new double[pos.Length];
          for (int j = 0; j < pos.Length; j++)
          {
            message = (byte[])pos[j];
            input[j] = MTBTool.ConvertCan29Short(message, 1);
            // Each sample pairs a short input at offset 1 with a float at offset 3. The float is
            // rounded to six decimals before it is compared exactly with the stored scale.
            values[j] = Math.Round(MTBTool.ConvertCan29Float(message, 3), 6);
          }
          // Sorts the inputs ascending and reorders the values with them. For example, inputs
          // {200, 0} with values {5.0, 0.0} become {0, 200} and {0.0, 5.0}.
          Array.Sort(input, values);
          if (mtbContinual.PositionScales.Contains(unit))
          {
            for (int j = 0; j < input.Length; j++)
            {
              // The first sample whose stored scaled value is not exactly equal marks the
              // configuration as changed and ends the check.
              if (mtbContinual.PositionScales[unit].GetScaledValue((int)input[j]) != values[j])
              {
                m_MTBCtrlComponent.ConfigurationHasChanged = true;
                m_MTBCtrlComponent.TraceConfigChanged("Samples for Unit " + unit, values[j].ToString(), mtbContinual.PositionScales[unit].GetScaledValue((int)input[j]).ToString());
                return false;
              }
            }
          }
          else
          {
            MTBScale mtbScale = new MTBScale(unit);
            // Two samples give a two-point scale, which for the example above is SetScale(0, 200,
            // 0.0, 5.0, false). Any other count builds a 2 x n table with inputs in row 0 and
            // values in row 1.
            if (input.Length == 2)
            {
              mtbScale.SetScale((int)input[0], (int)input[1], values[0], values[1], false);
            }
            else
            {
              double[,] table = new double[2, pos.Length];
              for (int j = 0; j < input.Length; j++)
              {
                table[0, j] = input[j];
                table[1, j] = values[j];
              }
              mtbScale.SetScaleTable(table);
            }
            mtbContinual.PositionScales.Add(unit, mtbScale);
          }
        }
      }
      return true;
    }

    public void ProcessStatus(int status, Boolean alsoSettled)
    {
      // The type checks are separate ifs, so every matching branch runs. When alsoSettled is true,
      // a clear bit 10 sets SettledEvent and reports the current position. For example, status
      // 0x0400 does nothing here, while 0x0000 sets the event.
      if (m_MTBCtrlComponent is MTBCtrlChanger)
      {
        MTBCtrlChanger mtbChanger = (MTBCtrlChanger)m_MTBCtrlComponent;
        if (alsoSettled && (((status >> 10) & 1) == 0))
        {
          mtbChanger.SettledEvent.Set();
          mtbChanger.UpdateSettled((int)mtbChanger.Position);
        }
      }
      if (m_MTBCtrlComponent is MTBCtrlContinual)
      {
        MTBCtrlContinual mtbContinual = (MTBCtrlContinual)m_MTBCtrlComponent;
        if (alsoSettled && (((status >> 10) & 1) == 0))
        {
          mtbContinual.SettledEvent.Set();
          mtbContinual.UpdateSettled(mtbContinual.Position);
        }
      }
      if (m_MTBCtrlComponent is MTBCtrlLamp)
      {
        MTBCtrlLamp mtbLamp = (MTBCtrlLamp)m_MTBCtrlComponent;
        // Bit 6 gives on/off and bit 7 gives 3200K, so status 0x40 yields On and 3200K Off. Both
        // notifications are called on every status, whether or not the bit changed, and each is
        // called before its property is assigned.
        Boolean on = (((status >> 6) & 1) == 1);
        mtbLamp.OnOnOffChanged(on ? MTBOnOff.On : MTBOnOff.Off);
        mtbLamp.OnOff = on ? MTBOnOff.On : MTBOnOff.Off;
        on = (((status >> 7) & 1) == 1);
        mtbLamp.On3200KChanged(on ? MTBOnOff.On : MTBOnOff.Off);
        mtbLamp._3200K = on ? MTBOnOff.On : MTBOnOff.Off;
      }
    }
  }
}
