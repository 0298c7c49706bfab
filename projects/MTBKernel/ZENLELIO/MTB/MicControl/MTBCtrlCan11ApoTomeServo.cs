/*
 * Extends the CAN11 servo with a trigger position list held in the device. Positions are converted
 * between user units and AD values through m_PositionScales, then checked against the configured
 * maximum length and the AD range. They are written entry by entry as packed hexadecimal commands,
 * and read back as an entry count followed by each entry. A separate list pointer is read and
 * written with its own commands; DoStatusMonitoring polls it into m_Pointer, and changes to the
 * list and the pointer are reported through two events dispatched handler by handler.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;

using log4net;

using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlCan11ApoTomeServo : MTBCtrlCan11Servo, IMTBApoTomeServo
  {
    private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public event MTBApoTomeServoTriggerPositionListChangedHandler MTBTriggerPositionListChangedEvent;
    public event MTBApoTomeServoTriggerPositionListPointerChangedHandler MTBTriggerPositionListPointerChangedEvent;

    /// <summary>
    /// Upper bound on entries accepted by SetTriggerPositionListCmd, read from configuration; while
    /// it is 0, every non-empty list is rejected.
    /// </summary>
    private int m_MaxTriggerPositions;
    /// <summary>
    /// Last read pointer, which is also the baseline OnMTBTriggerPositionListPointerChangedEvent
    /// compares against.
    /// </summary>
    private int m_Pointer;
	/// <summary>
	/// Inserted into every command: read commands use its lower-case form, while write commands use
	/// it unchanged.
	/// </summary>
	protected string m_ServoID;

    public MTBCtrlCan11ApoTomeServo(MTBCtrlDevice device)
      : base(device)
    {
      m_MotorMoveStatusByte = 2;
      m_PositionStatusBit = 0;

      m_MaxTriggerPositions = 0;
      m_Pointer = 0;
	  m_ServoID = "";
    }

    protected void OnMTBTriggerPositionListChangedEvent()
    {
      // Each handler is dispatched separately through AsyncHelper.FireAndForget. A handler whose
      // dispatch throws is unsubscribed and the exception is traced, and the loop then continues
      // over the invocation list taken before the removal.
      if (MTBTriggerPositionListChangedEvent != null)
      {
        foreach (MTBApoTomeServoTriggerPositionListChangedHandler handler in MTBTriggerPositionListChangedEvent.GetInvocationList())
        {
          try
          {
            AsyncHelper.FireAndForget(m_UniqueName, handler, new object[0]);
          }
          catch (Exception ex)
          {
            MTBTriggerPositionListChangedEvent -= handler;
            AsyncHelper.TraceEventException(ex, MTBTriggerPositionListChangedEvent);
          }
        }
      }
    }

    protected void OnMTBTriggerPositionListPointerChangedEvent(int pointer)
    {
      // Nothing is raised when the pointer equals the cached m_Pointer, so callers must raise this
      // before storing the new value or the change would never be reported.
      if (pointer == m_Pointer)
        return;

      if (MTBTriggerPositionListPointerChangedEvent != null)
      {
        foreach (MTBApoTomeServoTriggerPositionListPointerChangedHandler handler in MTBTriggerPositionListPointerChangedEvent.GetInvocationList())
        {
          try
          {
            AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { pointer });
          }
          catch (Exception ex)
          {
            MTBTriggerPositionListPointerChangedEvent -= handler;
            AsyncHelper.TraceEventException(ex, MTBTriggerPositionListPointerChangedEvent);
          }
        }
      }
    }

    /// <summary>
    /// Reads the entry count first and then each entry by index; a failed exchange at any point
    /// returns an empty array and drops the entries already read. Each device value is incremented
    /// by one, undoing the minus one applied when writing, so a stored 99 comes back as 100.
    /// </summary>
    protected int[] ReadTriggerPositionList()
    {
      string value;
      int listEntries = 0;

      string cmd = "A" + m_ServoID.ToLower() + "2";
      if (!((MTBCtrlCanPortDevice)m_Device).CanPort.SendReadCan11Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)16, cmd, out value, ((MTBCtrlCanPortDevice)m_Device).CanProcID))
      {
        return new int[0];
      }
      listEntries = int.Parse(value);

      ArrayList list = new ArrayList();

      for (int i = 0; i < listEntries; i++)
      {
        cmd = "A" + m_ServoID.ToLower() + "3," + i;

        if (!((MTBCtrlCanPortDevice)m_Device).CanPort.SendReadCan11Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)16, cmd, out value, ((MTBCtrlCanPortDevice)m_Device).CanProcID))
        {
          return new int[0];
        }

        list.Add(int.Parse(value) + 1);
      }

      return (int[])list.ToArray(typeof(int));
    }

    protected bool SetTriggerPositionListCmd(int[] list)
    {
      // Both checks run before any command is sent, so an invalid list leaves the device list
      // untouched; the AD range is inclusive at both ends.
      if (list.Length > m_MaxTriggerPositions)
      {
        throw new MTBException(
          MTBResource.Instance.GetResString("errCommand"),
          MTBExceptionCode.ERR_COMMAND_FAILED,
          new object[] { MTBResource.Instance.GetResString("apoTomeListToLong") }
        );
      }

      for (int i = 0; i < list.Length; i++)
      {
        if (list[i] < m_MinPositionADValue || list[i] > m_MaxPositionADValue)
        {
          throw new MTBException(
            MTBResource.Instance.GetResString("errCommand"),
            MTBExceptionCode.ERR_COMMAND_FAILED,
            new object[] { MTBResource.Instance.GetResString("apoTomeListRange") }
          );
        }
      }

      // An empty list is written as a single fixed command rather than as entries.
      if (list.Length == 0)
      {
        if (!((MTBCtrlCanPortDevice)m_Device).CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN11, (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)16, (short)0, (short)0, (short)0, ((MTBCtrlCanPortDevice)m_Device).CanProcID, "A" + m_ServoID + "400000"))
        {
          return false;
        }

        return true;
      }

      for (int i = 0; i < list.Length; i++)
      {
        // Each entry packs its index from bit 12 upward and its value minus one in the bits below,
        // and the last entry also sets bit 23; the result is sent as six hex digits. For example,
        // {100, 250} sends 99 as "000063", then 4096 + 249 = 0x10F9 with bit 23 set as "8010F9".
        int positionValue = ((i << 12) + list[i] - 1);

        if (i == list.Length - 1) // last index
        {
          positionValue |= (1 << 23);
        }

        // A failed send stops the loop, and entries written before it stay on the device.
        if (!((MTBCtrlCanPortDevice)m_Device).CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN11, (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)16, (short)0, (short)0, (short)0, ((MTBCtrlCanPortDevice)m_Device).CanProcID, "A" + m_ServoID + positionValue.ToString("X6")))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Returns -1 when the exchange fails; DoStatusMonitoring caches that value like any other.
    /// </summary>
    protected int ReadTriggerPositionListPointer()
    {
      string value;

      string cmd = "A" + m_ServoID.ToLower() + "1";

      if (!((MTBCtrlCanPortDevice)m_Device).CanPort.SendReadCan11Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)16, cmd, out value, ((MTBCtrlCanPortDevice)m_Device).CanProcID))
      {
        return -1;
      }

      return int.Parse(value);
    }

    protected bool SetTriggerPositionListPointerCmd(int pointer)
    {
      string value;

      string cmd = "A" + m_ServoID.ToLower() + "4," + pointer;

      if (!((MTBCtrlCanPortDevice)m_Device).CanPort.SendReadCan11Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)16, cmd, out value, ((MTBCtrlCanPortDevice)m_Device).CanProcID))
      {
        return false;
      }

      // A transport failure returns false, but a reply other than 1 throws instead.
      if (int.Parse(value) != 1)
      {
        throw new MTBException(
          MTBResource.Instance.GetResString("errCommand"),
          MTBExceptionCode.ERR_COMMAND_FAILED,
          new object[] { MTBResource.Instance.GetResString("apoTomePointerInvalid") }
        );
      }

      return true;
    }

    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if(log.IsDebugEnabled) log.Debug("InitFromXML");

      base.InitFromXML(node, toCompare);

      try
      {
        // A missing node makes the indexer return null and the access throw; like a non-integer
        // value, this is rethrown as a configuration error naming this servo.
        string value = node["MaxTriggerPositions"].InnerXml;
        m_MaxTriggerPositions = int.Parse(value);
      }
      catch (Exception ex)
      {
        throw new MTBException(
          MTBResource.Instance.GetResString("errConfigFile"),
          MTBExceptionCode.ErrConfigFile,
          ex,
          new object[] { "ApoTomeServo \"" + Name + "\"" }
        );
      }

      // Compared only when the base configuration check has not already flagged a change.
      if (toCompare != null && !ConfigurationHasChanged)
      {
        MTBCtrlCan11ApoTomeServo comp = (MTBCtrlCan11ApoTomeServo)toCompare;

        if (m_MaxTriggerPositions != comp.m_MaxTriggerPositions) ConfigurationHasChanged = true;
      }
    }

    #region IMTBApoTomeServo Members

    public int MaxTriggerPositionListEntries
    {
      get { return m_MaxTriggerPositions; }
    }

    public double[] GetTriggerPositionList(string unit)
    {
      int[] intVal = ReadTriggerPositionList();
      double[] val = new double[intVal.Length];

      for (int i = 0; i < val.Length; i++)
      {
        // Each device AD value is converted into the requested unit through that unit's scale.
        val[i] = m_PositionScales[unit].GetScaledValue(intVal[i]);
      }

      return val;
    }

    public bool SetTriggerPositionList(double[] list, string unit)
    {
      if (IsLocked)
      {
        throw new MTBException(
          MTBResource.Instance.GetResString("errLocked"),
          MTBExceptionCode.Locked
        );
      }

      int[] intVal = new int[list.Length];

      for (int i = 0; i < intVal.Length; i++)
      {
        intVal[i] = m_PositionScales[unit].GetADValue(list[i]);
      }

      bool returnValue = SetTriggerPositionListCmd(intVal);

      // The change event is raised whether or not the send succeeded; only an exception from
      // validation or conversion prevents it.
      OnMTBTriggerPositionListChangedEvent();

      return returnValue;
    }

    /// <summary>
    /// Same as the overload above, except that it checks IsLockedForOtherClient with the caller's
    /// ID instead of IsLocked.
    /// </summary>
    public bool SetTriggerPositionList(string clientID, double[] list, string unit)
    {
      if (IsLockedForOtherClient(clientID))
      {
        throw new MTBException(
          MTBResource.Instance.GetResString("errWrongLockingID"),
          MTBExceptionCode.WrongLockingID
        );
      }

      int[] intVal = new int[list.Length];

      for (int i = 0; i < intVal.Length; i++)
      {
        intVal[i] = m_PositionScales[unit].GetADValue(list[i]);
      }

      bool returnValue = SetTriggerPositionListCmd(intVal);

      OnMTBTriggerPositionListChangedEvent();

      return returnValue;
    }

    public int GetTriggerPositionListPointer()
    {
      // While monitoring, the value cached by DoStatusMonitoring is returned without a device
      // read; otherwise the pointer is read now, the event is raised if it changed, and the new
      // value is cached.
      if (!IsMonitoring)
      {
        int pointer = ReadTriggerPositionListPointer();

        OnMTBTriggerPositionListPointerChangedEvent(pointer);
        m_Pointer = pointer;
      }

      return m_Pointer;
    }

    public bool SetTriggerPositionListPointer(int pointer)
    {
      if (IsLocked)
      {
        throw new MTBException(
          MTBResource.Instance.GetResString("errLocked"),
          MTBExceptionCode.Locked
        );
      }

      return SetTriggerPositionListPointerCmd(pointer);
    }

    public bool SetTriggerPositionListPointer(string clientID, int pointer)
    {
      if (IsLockedForOtherClient(clientID))
      {
        throw new MTBException(
          MTBResource.Instance.GetResString("errWrongLockingID"),
          MTBExceptionCode.WrongLockingID
        );
      }

      return SetTriggerPositionListPointerCmd(pointer);
    }

    #endregion

    public override void DoStatusMonitoring()
    {
      // An exception, for example from an unparsable reply, is discarded; it also skips
      // base.DoStatusMonitoring for that call.
      try
      {
        int pointer = ReadTriggerPositionListPointer();

        OnMTBTriggerPositionListPointerChangedEvent(pointer);
        m_Pointer = pointer;

        base.DoStatusMonitoring();
      }
      catch
      {
      }
    }
  }
}
