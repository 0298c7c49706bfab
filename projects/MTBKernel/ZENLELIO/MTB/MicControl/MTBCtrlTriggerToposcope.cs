/*
 * Controls a trigger by writing configured register sets over the CAN connection. InitFromXML
 * turns each RegisterSettings/TriggerMode node into a ModeSetting, which packs every register
 * address and value into one uint. SetMode checks accessibility and locking, and SetModeCmd then
 * writes all registers of the mode, raises the mode-changed event and stores the mode.
 * InitFromHardware finds the current mode by reading register 0x20 and matching its value against
 * each ModeSetting, falling back to Firefly.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlTriggerToposcope : MTBCtrlCan29Component, IMTBToposcopeTrigger
  {
    #region Internal types

    /// <summary>
    /// Holds the register writes for one trigger mode, in the order they appear in the
    /// configuration.
    /// </summary>
    private class ModeSetting
    {
      #region Public properties

      public MTBToposcopeTriggerMode Mode { get; set; }
      
      #endregion

      #region Private members

      /// <summary>
      /// Contains the registers values and addresses to enable the corresponding Mode.
      /// Each value is the concatenation of a one byte register value and a two byte register address.
      /// </summary>
      private List<uint> m_Setting;
      
      #endregion

      #region Constructor
      
      public ModeSetting(MTBToposcopeTriggerMode mode)
      {
        Mode = mode;
        m_Setting = new List<uint>();
      }

      public ModeSetting(MTBToposcopeTriggerMode mode, XmlNode settingsNode) : this(mode)
      {
        GetSettingFromXML(settingsNode);
      }
      #endregion

      #region Private methods

      /// <summary>
      /// Any parse error is swallowed, and registers parsed before the error stay in the list. With
      /// no Register nodes the list is empty, so Set then writes nothing and returns true.
      /// </summary>
      private void GetSettingFromXML(XmlNode settingsNode)
      {
        try
        {
          XmlNodeList regsNode = settingsNode.SelectNodes("Register");

          // check if in config file is any set register node
          if (regsNode == null || regsNode.Count == 0)
          {
            m_Setting.Clear();
            return;
          }

          foreach (XmlNode tempNode in regsNode)
          {
            // The "0x" prefix is stripped because AllowHexSpecifier does not accept it. For
            // example, Address "0x0020" and Value "0x05" pack to 0x00050020: the address in the
            // low 16 bits and the value in bits 16 to 23.
            uint address = ushort.Parse(tempNode.Attributes["Address"].InnerXml.Replace("0x", ""), System.Globalization.NumberStyles.AllowHexSpecifier);
            uint value = byte.Parse(tempNode.Attributes["Value"].InnerXml.Replace("0x", ""), System.Globalization.NumberStyles.AllowHexSpecifier);
            m_Setting.Add(address | (value << 16));
          }
        }
        catch (Exception)
        {
        }
      }
      #endregion

      #region Private members

      /// <summary>
      /// Get the internal list of setting register contains a register value and register address
      /// Returns: LSB 2 bytes - address of the register; third byte - data of the register;
      /// </summary>
      internal List<uint> Setting
      {
        get { return m_Setting; }
      } 
	  
      #endregion

      #region Public methods

      /// <summary>
      /// Set all registers from the setting list.
      /// <para>
      /// Returns false if one register set is failed. Otherwise returns true.
      /// </para>
      /// </summary>
      /// <param name="setFunc">defined function to set a register with an address and a value; must return true if succeeded, false otherwise</param>
      /// <returns></returns>
      internal bool Set(Func<ushort, byte, bool> setFunc)
      {
        // Registers are written in list order and writing stops at the first failure. Registers
        // already written stay written, and the method returns false.
        foreach (uint setting in m_Setting)
        {
          var address = (ushort)(setting & 0xFFFF);
          var value = (byte)(setting >> 16);

          if(setFunc(address, value) == false)
          {
            return false;
          }
        }
        return true;
      }

      /// <summary>
      /// Firefly matches when register 0x20 reads 0. Any other mode matches when one of its
      /// settings writes the read value to address 0x20. Find returns 0 when nothing matches, and a
      /// matching entry is never 0 because its low bits hold 0x20; for example, value 2 packs to
      /// 0x00020020.
      /// </summary>
      internal bool IsRegisterMode(byte valueOfRegister20)
      {
        if (this.Mode == MTBToposcopeTriggerMode.Firefly)
        {
          return valueOfRegister20 == 0;
        }
        var regModeSetting = m_Setting.Find((setting) => { return ((ushort)(setting & 0xFFFF) == 0x20) && ((byte)(setting >> 16) == valueOfRegister20); });
        if (this.Mode != MTBToposcopeTriggerMode.Firefly && regModeSetting != 0)
        {
          return true;
        }
        return false;
      }

      #endregion
    }
    #endregion

    #region Private members

    /// <summary>
    /// This instance variables is used to log all Exceptions and infos
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Holds the enum default until InitFromHardware or a successful SetModeCmd stores a mode.
    /// </summary>
    MTBToposcopeTriggerMode m_TriggerMode;

    Dictionary<MTBToposcopeTriggerMode, ModeSetting> m_ModeSettings;
    #endregion

    #region Constructor / Destructor

    public MTBCtrlTriggerToposcope(MTBCtrlDevice device)
      : base(device)
    {
      m_AvailableCmdSetModes["SETMODE"] = MTBCmdSetModes.Default;
      m_ModeSettings = new Dictionary<MTBToposcopeTriggerMode, ModeSetting>();
    }
    #endregion

    #region Trigger Mode

    /// <summary>
    /// A mode with no configured registers fails without writing anything.
    /// </summary>
    private bool SetModeCmd(MTBToposcopeTriggerMode mode)
    {
      if (m_ModeSettings.ContainsKey(mode) == false)
      {
        return false;
      }
      
      // write the configured registers of the mode
      if (m_ModeSettings[mode].Set(SetRegisterCmd) == false)
      {
        return false;
      }

      // fires the event: OnTriggerModeChanged
      OnToposcopeTriggerModeChanged(mode);

      // change the internal trigger mode value
      m_TriggerMode = mode;
      return true;
    }

    /// <summary>
    /// The first configured mode whose IsRegisterMode matches wins. If none matches, Firefly is
    /// returned even when Firefly is not configured.
    /// </summary>
    protected virtual MTBToposcopeTriggerMode ReadMode()
    {
      // register 0x20 holds the value that identifies the trigger mode
      byte tempValue = ReadRegister(0x20);
      foreach (var modeSetting in m_ModeSettings)
      {
        if (modeSetting.Value.IsRegisterMode(tempValue))
        {
          return modeSetting.Value.Mode;
        }
      }

      return MTBToposcopeTriggerMode.Firefly;
    }

    // Set Register
    private bool SetRegisterCmd(UInt16 address, Byte value)
    {
      object reply;
      Byte category = 0;
      var setRegister = MTBTool.ConvertCan29Data(new object[] { category, address, value });
      return SendReadMessage(25, 192, 128, setRegister, out reply, 0);
    }

    // Get Register
    private byte ReadRegister(UInt16 address)
    {
      object reply;
      byte value = 0;
      var getRegister = MTBTool.ConvertCan29Data(new object[] { (byte)0, address });
      // send address 2 bytes, expect 1 byte as value
      if (SendReadMessage(24, 192, 128, getRegister, out reply, 0))
      {
        value = ((byte[])reply)[0];
      }

      return value;
    }
    #endregion

    #region Event dispatcher

    /// <summary>
    /// No event is raised when the mode equals the stored one, which is why callers raise it before
    /// they assign m_TriggerMode. Each handler is dispatched through AsyncHelper.FireAndForget, and
    /// a handler whose dispatch throws is unsubscribed.
    /// </summary>
    protected void OnToposcopeTriggerModeChanged(MTBToposcopeTriggerMode mode)
    {
      if (mode == m_TriggerMode) return;

      if (this.MTBToposcopeTriggerModeChangedEvent != null)
      {
        foreach (MTBToposcopeTriggerModeChangedHandler evHdl in this.MTBToposcopeTriggerModeChangedEvent.GetInvocationList())
        {
          try
          {
            AsyncHelper.FireAndForget(UniqueName, evHdl, mode);
          }
          catch (Exception ex)
          {
            this.MTBToposcopeTriggerModeChangedEvent -= evHdl;
            AsyncHelper.TraceEventException(ex, this.MTBToposcopeTriggerModeChangedEvent);
          }
        }
      }
    }
    #endregion

    #region Initialization and Termination

    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (log != null)
      {
        if (log.IsDebugEnabled) { log.Debug("InitFromXML"); }
      }

      base.InitFromXML(node, toCompare);

      try
      {
        // Without TriggerMode nodes no modes are configured, so every SetModeCmd call returns
        // false.
        var xmlNodeList = node.SelectNodes("RegisterSettings/TriggerMode");
        if (xmlNodeList == null || xmlNodeList.Count == 0)
          return;

        foreach (XmlNode aNode in xmlNodeList)
        {
          MTBToposcopeTriggerMode modeFromNode;
          // Unknown mode names are skipped. A missing Name attribute, or a duplicate mode
          // (Dictionary.Add throws), ends parsing with a configuration-file MTBException.
          if (MTBToposcopeTriggerMode.TryParse<MTBToposcopeTriggerMode>(aNode.Attributes["Name"].InnerXml, out modeFromNode) == false)
            continue;
          var ms = new ModeSetting(modeFromNode, aNode);
          m_ModeSettings.Add(modeFromNode, ms);
        }
      }
      catch (Exception ex)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), unchecked((MTBExceptionCode)0x80041003), ex, "TriggerToposcope \"" + Name + "\"");
      }

    }

    public override bool InitFromHardware()
    {
      if (!base.InitFromHardware())
        return false;
      try
      {
        // The event is raised before the field is stored so that a changed mode is reported. Any
        // failure sets ConfigurationHasChanged and is rethrown as an init-from-hardware
        // MTBException.
        MTBToposcopeTriggerMode newMode = ReadMode();
        OnToposcopeTriggerModeChanged(newMode);
        m_TriggerMode = newMode;
      }
      catch (Exception ex)
      {
        ConfigurationHasChanged = true;
        throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), unchecked((MTBExceptionCode)0x80041020), ex);
      }

      return true;
    }
    #endregion

    #region Setting the trigger mode

    public bool SetMode(MTBToposcopeTriggerMode mode)
    {
      // Throws unless Accessibility has either of the bits in mask 6 set. This overload then
      // rejects any lock at all, while the client overload below rejects only a lock held by
      // another client.
      if (((int)this.Accessibility & 6) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), unchecked((MTBExceptionCode)0x80041036));
      }

      if (IsLocked)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"), unchecked((MTBExceptionCode)0x80041008));
      }

      return SetModeCmd(mode);
    }

    public bool SetMode(string clientID, MTBToposcopeTriggerMode mode)
    {
      if (((int)this.Accessibility & 6) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), unchecked((MTBExceptionCode)0x80041036));
      }

      if (IsLockedForOtherClient(clientID))
      {
        throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), unchecked((MTBExceptionCode)0x80041007));
      }

      return SetModeCmd(mode);
    }
    #endregion

    #region public members

    /// <summary>
    /// Returns the stored mode without reading the hardware again.
    /// </summary>
    public MTBToposcopeTriggerMode TriggerMode
    {
      get { return m_TriggerMode; }
    }
    #endregion

    #region Events
    public event MTBToposcopeTriggerModeChangedHandler MTBToposcopeTriggerModeChangedEvent;
    #endregion
  }
}
