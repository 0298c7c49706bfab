using System;
using System.Globalization;
using System.Xml;

using ZENLELIO.MTB.Api;

using log4net;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Class providing access to a filter changer
  /// </summary>
  public class MTBCtrlFilterChangerSutter : MTBCtrlChangerSutter, IMTBFilterChanger
  {
    /// <summary>
    /// Ranges 0 to 7, default 2. ConvertPosition places it in bits 4 to 6 of every command byte.
    /// </summary>
    protected byte m_Speed;

    /// <summary>
    /// This class inherits from MTBCtrlChangerSutter 
    /// </summary>
    /// <param name="device">The device, this changer will belong to</param>
    public MTBCtrlFilterChangerSutter(MTBCtrlDevice device)
      : base(device)
    {
      m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.Synchronous;
      m_Speed = 2;
    }

    /// <summary>
    /// Can be used to initialize Localization on descendant classes. This method is not called if the object is initialized out of the registry!
    /// </summary>
    /// <param name="node">XMLNode that can be extended from the device defined in the XML structure. If there is nothing to extend use null.</param>
    /// <param name="toCompare">The object, that is used for comparison. If there is nothing to compare use null.</param>
    /// <exception cref="MTBException">Error code MTBDeviceCodes.ERR_CONFIGFILE_V</exception>
    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (log.IsDebugEnabled)
        log.Debug("InitFromXML");

      base.InitFromXML(node, toCompare);

      try
      {
        XmlNode lcNode = node["Speed"];
        if (lcNode != null)
        {
          // Byte.Parse rejects negative values and values above 255, which are rethrown as
          // ERR_CONFIGFILE_V. Values 8 to 255 are clamped to 7.
          m_Speed = Byte.Parse(lcNode.InnerXml, CultureInfo.InvariantCulture);
          if (m_Speed < 0 || m_Speed > 7)
            m_Speed = 7;
        }
      }
      catch (Exception lcException)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
                                   MTBExceptionCode.ErrConfigFile, lcException, "FilterChangerSutter \"" + Name + "\"");
      }
    }

    /// <summary>
    /// Initializes the object with current information from hardware and or registry.
    /// </summary>
    /// <returns>true on success</returns>
    public override bool InitFromHardware()
    {
      if (!base.InitFromHardware())
        return false;

      // Check if CAN-device is available. 
      MTBCtrlDeviceSutter.ComponentStatus lcStat = ((MTBCtrlDeviceSutter)m_Device).GetComponentStatus(m_CanID, false);
      if (lcStat != null)
      {
        if (lcStat.IsAvailable)
        {
          m_Position = ConvertPosition(lcStat.Status, true);
          return true;
        }
        ConfigurationHasChanged = true;
        return false;
      }

      bool validOpState = false;

      // Lambda 10-2 does not support CAN status commands.
      byte newByte = (byte)ConvertPosition(1, false);
      // The move counts as successful only when both the send result and validOpState are true.
      // The wheel is then reported settled at position 1.
      bool retryRequired = ((MTBCtrlDeviceSutter)m_Device).SendSyncSutter(newByte, out validOpState);

      if (retryRequired && validOpState)
      {
        OnSettled(1);
        return true;
      }
      // Lambda 10-3 does not execute command if busy flag "is set for the radio link".
      // Sutter recommends resending the command.
      if ((!retryRequired) ||
         (((MTBCtrlDeviceSutter)m_Device).ProtocolType != "10-2"))
      {
        ConfigurationHasChanged = true;
        return false;
      }

      // The speed is embedded in the command byte, so the retry uses a different speed (2 becomes
      // 1, 1 becomes 2). It is restored at once so later moves use the configured speed.
      byte savSpeed = m_Speed;
      m_Speed = (byte)((m_Speed == 1) ? 2 : 1); // Change the speed so that the the command engages wheel otherwise it may already be at position there.
      newByte = (byte)ConvertPosition(1, false);
      retryRequired = ((MTBCtrlDeviceSutter)m_Device).SendSyncSutter(newByte, out validOpState);
      m_Speed = savSpeed;

      if (retryRequired && validOpState)
      {
        OnSettled(1);
        return true;
      }

      ConfigurationHasChanged = true;
      return false;
    }

    /// <summary>
    /// Can be used to convert raw positions to the values that is returned by ReadPosition and vice versa
    /// </summary>
    /// <param name="position">The original raw value</param>
    /// <param name="toMTB">Transfer should take place from device to MTB (true) or vice versa (false)</param>
    /// <returns>The converted value</returns>
    public override int ConvertPosition(int position, bool toMTB)
    {
      if (toMTB)
        return ((position) & 0x000F) + 1;

      int iRetVal = 0;
      // Example: m_CanID 2, speed 2, position 4 gives 0x80 | (2 << 4) | 3 = 0xA3.
      if (m_CanID == 2) // wheel B
        iRetVal = 0x0080;

      // Shift the speed selection by 4
      iRetVal |= (m_Speed & 7) << 4;

      // Turret numbering is 1-based
      iRetVal |= (position - 1) & 0x000F;

      return iRetVal;
    }

    /// <summary>
    /// Used for asynchronous operations
    /// </summary>
    /// <param name="targetPosition">target position</param>
    /// <param name="mode">MTBCmdSetModes</param>
    protected override bool SetPositionBatch(int targetPosition, MTBCmdSetModes mode)
    {
      if ((mode & MTBCmdSetModes.Synchronous) == 0)
      {
        // For m_CanID 3 an extra byte is sent before the position byte. If that fails, the
        // position byte is not sent.
        if (m_CanID == 3)
        {
          if (!((MTBCtrlDeviceSutter)m_Device).SendSutter((byte)(252)))
          {
            return false;
          }
        }

        if (!((MTBCtrlDeviceSutter)m_Device).SendSutter((byte)ConvertPosition(targetPosition, false)))
        {
          return false;
        }
      }
      else
      {
        SetPositionRaw(targetPosition);
      }
      return true;
    }

    /// <summary>
    /// Used for synchronous operations
    /// </summary>
    /// <param name="position">target position</param>
    protected override void SetPositionRaw(int position)
    {
      // If the extra byte fails, this returns without calling the base, so OnSettled is not raised
      // for the move.
      if (m_CanID == 3)
      {
        if (!((MTBCtrlDeviceSutter)m_Device).SendSutter((byte)(252)))
        {
          return;
        }
      }
      base.SetPositionRaw(position);
    }

    #region IDisposable Members
    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    #endregion
  }
}
