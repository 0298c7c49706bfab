using System;
using System.Reflection;
using System.Xml;
using BelbeNia;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Implementation of MTBRTCtrlCan29StandAloneDAC.
  /// </summary>
  public class MTBRTCtrlCan29StandAloneDAC : MTBCtrlContinual
  {
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #region [ IMTBBase ]

    // Attention - Initialize
    /// <summary>
    /// Initialize the micro-controller from XML node.
    /// </summary>
    /// <param name="node">XML node with attributes and values.</param>
    /// <param name="toCompare">Optional board configuration for additional compare.</param>
    /// <returns>none.</returns>
    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      base.InitFromXML(node, toCompare);
      // The simulation component gets the device's simulation device as its only constructor
      // argument.
      base.InitSimulationComponent(node, new object[1] { m_Device.SimulationDevice });
    }

    #endregion

    #region [ Control ]

    /// <summary>
    /// Constructor of the class.
    /// </summary>
    /// <param name="device">The micro-controller device. This is the hardware controller.</param>
    /// <returns></returns>
    public MTBRTCtrlCan29StandAloneDAC(MTBCtrlDevice device)
      : base(device)
    {
      // No monitoring threads are used, matching StartMonitoring and StopMonitoring below, which
      // always return false.
      m_IsCan29 = true;
      m_UseMonitoringThreads = false;
    }

    // Attention - Set/Get/Read 
    /// <summary>
    /// Read-Command for read the dac value from controller.
    /// </summary>
    /// <returns>Return the dac value, or -1 on error.</returns>
    protected int ReadDac()
    {
      object data1 = null;

      // prepare can data
      Byte[] dataSend = new Byte[1];
      // The request payload is only the CAN ID, cast to one byte, so IDs above 255 wrap.
      dataSend[0] = (Byte)m_CanID;
      // read dac value
      if (!((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress,
        (Int16)(CANSRV_DATA_TYPES.CANSRV_CAN29_CMD | CANSRV_DATA_TYPES.CANSRV_CAN29_CMD_REQ),
        (short)TTelnevelCan29Command.CAN29_CMD_GET_DAC, (Int16)MTBCanBaseElementID.cmdMaintainer, (Int16)2, dataSend, out data1,
        ((MTBCtrlCanPortDevice)m_Device).CanProcID, 0))
      {
        // on error
        return -1;
      }
      // read OK
      return MTBTool.ConvertCan29UShort((Byte[])data1, 1);
    }

    /// <summary>
    /// Write command for a single axis.
    /// </summary>
    /// <param name="value">Position for CAN</param>
    /// <returns>Return TRUE if OK, else FALSE.</returns>
    protected bool WriteDac(int value)
    {
      object data1 = null;
      // add parameters
      Byte[] dataSend = MTBTool.ConvertCan29Data(new object[] {(Byte)m_CanID, (UInt16)value });
      // send write command
      if (!((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress,
        (Int16)(CANSRV_DATA_TYPES.CANSRV_CAN29_CMD | CANSRV_DATA_TYPES.CANSRV_CAN29_CMD_REQ), 
        (short)TTelnevelCan29Command.CAN29_CMD_SET_DAC, (Int16)MTBCanBaseElementID.cmdMaintainer, (Int16)2, dataSend, out data1,
        ((MTBCtrlCanPortDevice)m_Device).CanProcID, 0))
      {
        // on error
        return false;
      }
      // write OK
      return true;
    }
    #endregion

    #region [ Init / Status ]

    /// <summary>
    /// Initialize the control device <see cref="MTBCtrlBase"/> from core hardware.
    /// </summary>
    /// <returns>Returns TRUE if this device successfully initialized, else false.</returns>
    public override bool InitFromHardware()
    {
      if (!base.InitFromHardware())
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Read the current position of the motor/dac controller.
    /// </summary>
    /// <returns>Returns the current position from hardware controller.</returns>
    public override int ReadPosition()
    {
      return ReadDac();
    }

    /// <summary>
    /// Convert hardware current motor position to normalized unit.<br/>
    /// Use scales from hardware control unit.
    /// </summary>
    /// <param name="unit">Normalized unit for conversion. Use the Unit-string constants.</param>
    /// <returns>Returns the current hardware control unit position normalized to unit.</returns>
    public override double GetPosition(string unit)
    {
      // Reads the hardware on every call and keeps the cached position if the read fails, then
      // scales the result for the requested unit.
      int position = ReadPosition();
      if (position != -1)
        UpdatePosition(position);
      return (m_PositionScales[unit].GetScaledValue(m_Position));
    }

    /// <summary>
    /// Set the motor/dac position.
    /// </summary>
    /// <param name="position">The new position for motor/dac.</param>
    /// <param name="mode">Flags for move behavior.</param>
    /// <param name="timeout">Use -1 for waitToSettleDefault or >= 0 for waitSettling time in msec.</param>
    /// <returns>Returns TRUE if the new position is set in the MCU (position is checked for valid range), else FALSE.</returns>
    /// <exception cref="MTBException"></exception>
    public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
    {
      // If the base rejects the command (range, access or mode), nothing is sent to the device.
      if (!base.SetPositionCmd(position, mode, timeout))
      {
        return false;
      }

      // The target is recorded before the write, so it is kept even when the write fails.
      UpdateTargetPosition(position);
      // send to device
      if (WriteDac(position))
      {
        // own even if check to late
        UpdateSettled(position);
        return true;
      }

      // error reading position ? The cached position is kept if the read fails too.
      int readPosition = ReadPosition();
      UpdateSettled(readPosition != -1 ? readPosition : m_Position);
      return false;
    }

    /// <summary>
    /// Start monitoring task
    /// </summary>
    /// <param name="clientID">Requesting client to be queried when current monitoring finished.</param>
    /// <returns>True if the related monitoring task could be started, else FALSE.</returns>
    public override bool StartMonitoring(string clientID)
    {
      if (log.IsDebugEnabled)
        log.Debug("StartMonitoring " + this.Name + " for client: " + clientID + " not implemented!" );
      // Monitoring is not supported here, so the caller always gets false.
      return false;
    }

    /// <summary>
    /// Stop monitoring task
    /// </summary>
    /// <param name="clientID">Client ID for HW monitoring.</param>
    /// <returns>True if the related monitoring task could be stopped, else FALSE.</returns>
    public override bool StopMonitoring(string clientID)
    {
      if (log.IsDebugEnabled)
        log.Debug("StopMonitoring " + this.Name + " for client: " + clientID );
      return false;
    }

    #endregion
  }
}
