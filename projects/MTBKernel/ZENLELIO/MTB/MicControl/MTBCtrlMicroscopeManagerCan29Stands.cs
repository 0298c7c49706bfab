using BelbeNia;
using System;
using System.Xml;
using System.Diagnostics;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// class to service the following CAN-29 microscope functions:
  /// - ImageManager, ContrastManager, Focus, Lightmanager, Keyfunctions
  /// this device will service functions like:
  /// MTB[Get,Set][Image,..]
  /// MTB[Get,Set][ContrastManager,..]
  /// MTB[Get,Set][Lightmanager,..]
  /// MTB[Is,..]Registered, MTB[UnRegister,..] Event-handling for above functions
  /// </summary>
  /// 
  /// <remarks>This CAN-29 based microscope manager class is derived from the hierarchy of CAN-2 based microscope manager classes,
  /// thatswhy some base-functionality like acknowledge-handling,... can be taken for free
  /// The derivation is necessary to keep a defined interface to the upper system as with the CAN-2 driver. Last time we had 3 different drivers for microscope family 000,
  /// there we were not conform with the upper interface.
  /// \n As we needed a MicroscopeManager for the CAN-29 protocol, we derived this class from our
  /// CAN-2 microscope manager class thatswhy some base-functionality like acknowledge-handling,... can be taken for free
  /// </remarks>

  public class MTBCtrlMicroscopeManagerCan29Stands : MTBCtrlCan29MicroscopeManager
  {
    #region constants

    // Parfocal
    protected const short MTB_FOCUSDESCRIPTORID = 0x1100;
    // Lightmanager, DazzleProtection, ContrastManager
    protected const short MTB_LIGHTMANAGERDESCRIPTORID = 0x1200;

    /// <summary>
    /// Entry numbers inside the descriptors. Parfocal correction lives under the focus descriptor
    /// 0x1100, and the other five share the light manager descriptor 0x1200.
    /// </summary>
    protected const byte MTB_PARFOCALCORRECTIONENTRYNR = 0x40;
    protected const byte MTB_DAZZLEPROTECTIONENTRYNR = 0x11;
    protected const byte MTB_CONTRASTMANAGERENTRYNR = 0x12;
    protected const byte MTB_CONTRASTMANAGEREVENTSENTRYNR = 0x13;
    protected const byte MTB_LIGHTMANAGERENTRYNR = 0x20;
    protected const byte MTB_LIGHTMANAGERFIX3200KENTRYNR = 0x21;

    #endregion constants

    /// <summary>
    /// These are bit masks in the stand's own contrast word. The low 16 bits hold transmitted light
    /// and the high 16 bits hold reflected light.
    /// </summary>
    [Flags]
    enum Can29StandsContrastModes : uint
    {
      #region constants

      Off = 0x0,
      TL_Brightfield = 0x0001,
      TL_Darkfield = 0x0002,
      TL_Pol = 0x0004,

      /// <summary>
      /// The begin and end markers share values with real modes, so a flag test or a name lookup on
      /// these values can match either name.
      /// </summary>
      _TL_begin_ = 0x0001,
      TL_Dic0 = 0x0010,
      TL_Dic1 = 0x0020,
      TL_Dic2 = 0x0040,
      TL_Dic3 = 0x0080,
      TL_Dic = 0x00F0,

      TL_Phase0 = 0x0100,
      TL_Phase1 = 0x0200,
      TL_Phase2 = 0x0400,
      TL_Phase3 = 0x0800,
      TL_Phase = 0x0F00,

      /// <summary>
      /// This covers every transmitted-light bit, 0x0000FFFF. RL_Contrast covers the
      /// reflected-light half, 0xFFFF0000.
      /// </summary>
      TL_Contrast = 0xFFFF,
      _TL_end_ = 0x0800,

      RL_Brightfield = 0x00010000,
      _RL_begin_ = 0x00010000,
      RL_Darkfield = 0x00020000,
      RL_Pol = 0x00040000,
      RL_Fluor = 0x00080000,
      RL_Dic = 0x00100000,
      RL_CDic = 0x00200000,
      RL_DicR = 0x00400000,
      _RL_end_ = 0x00400000,
      RL_Contrast = 0xFFFF0000,

      // reset modes
      Brightfield = TL_Brightfield | RL_Brightfield,
      Darkfield = TL_Darkfield | RL_Darkfield,
      /// <summary>
      /// 0x00700000 is RL_Dic, RL_CDic and RL_DicR together. Combined with the four TL_Dic bits,
      /// the whole mode is 0x007000F0.
      /// </summary>
      DIC = 0x00700000 | TL_Dic,
      Pol = TL_Pol | RL_Pol
      #endregion constants
    }

    #region member variables

    // set by configuration file
    protected MTBLightManagerModes m_LightManagerModes807;

    /// <summary>
    /// These start from the constants but are instance fields, so a derived stand can point the
    /// reads and writes at other descriptors or entries.
    /// </summary>
    protected short m_FocusDescriptorID = MTB_FOCUSDESCRIPTORID;
    protected short m_LightmanagerDescriptorID = MTB_LIGHTMANAGERDESCRIPTORID;

    protected byte m_ParfocalCorrectionEntryNr = MTB_PARFOCALCORRECTIONENTRYNR;
    protected byte m_DazzleProtectionEntryNr = MTB_DAZZLEPROTECTIONENTRYNR;
    protected byte m_ContrastManagerEntryNr = MTB_CONTRASTMANAGERENTRYNR;
    protected byte m_ContrastManagerEventsEntryNr = MTB_CONTRASTMANAGEREVENTSENTRYNR;
    protected byte m_LightManagerEntryNr = MTB_LIGHTMANAGERENTRYNR;
    protected byte m_LightManagerFix3200KEntryNr = MTB_LIGHTMANAGERFIX3200KENTRYNR;
    // entries of stands that have them (set by the stand classes)
    protected byte m_LoadWorkCouplingEntryNr;
    protected byte m_ParcentralCorrectionEntryNr;
    protected byte m_ParcentralSilentModeEntryNr;
    protected byte m_ObjectiveCorrFocusCorrectionEntryNr;
    protected bool m_HasObjectiveCorrFocusCorrectionEntry;

    #endregion member variables

    #region public methods
    /// <summary>
    /// Reports a CAN error code of a command of this manager as an MTB error event.
    /// </summary>
    public void OnCan29Error(byte errorCode, object data)
    {
      new MTBCtrlComponentCan29Stands(this, 0).OnCan29Error(errorCode, data);
    }


    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="device">pointer to device object</param>
    public MTBCtrlMicroscopeManagerCan29Stands (MTBCtrlDevice device)
      : base (device)
    {
      // These capability flags tell the base class which features this stand offers. The contrast
      // manager mode set matches what ReadContrastManagerModes returns.
      m_HasParfocalCorrection = true;
      m_HasDazzleProtection = true;
      m_HasLightManagerTemporaryOnOff = true;

      m_ContrastManagerModes = MTBContrastManagerModes.ContrastOff |
                               MTBContrastManagerModes.ContrastEvents |
                               MTBContrastManagerModes.ContrastAuto;

      // This stays None unless the configuration file supplies an 807 mode list.
      m_LightManagerModes807 = MTBLightManagerModes.None;
    }

    #endregion public methods

    #region protected, virtual methods used to map Main/MTB Descriptors based on configuration

    /// <summary>maps a Main-Descriptor/EntryNr to its identical MTB-counterpart</summary>
    /// <param name="mainDescriptor">Descriptor ID used in Main</param>
    /// <param name="mainEntry">Entry Nr of mainDescriptor</param>
    /// <param name="mtbDescriptor">return: Descriptor ID used for MTB</param>
    /// <param name="mtbEntry">return: Entry Nr used for MTB</param>
    protected virtual void MainToMTBDescriptor (short mainDescriptor, byte mainEntry, out short mtbDescriptor, out byte mtbEntry)
    {
      // Main and MTB numbering are the same here. A derived class can override this to translate,
      // and AnalyseMessage then dispatches on the translated values.
      mtbDescriptor = mainDescriptor;
      mtbEntry = mainEntry;
    }

    #endregion protected, virtual methods used to map Main/MTB Descriptors based on configuration

    #region public MtbDeviceManager function overrides

    public override void InitFromXML (XmlNode node, MTBCtrlIdent toCompare)
    {
      if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
      {
        Trace.WriteLine ("InitFromXML", "MTBCtrlMicroscopeManagerCan29Stands");
        Trace.Indent ();
      }

      base.InitFromXML (node, toCompare);
      string sData;
      try
      {
        // Only the element whose Version attribute is exactly '00.807' is read. If it is absent,
        // the 807 mode list stays None.
        XmlNode xmlnode = node.SelectSingleNode ("LightManagerModes [@Version='00.807']");
        if (xmlnode != null)
        {
          sData = xmlnode.InnerXml;
          // erase all "spaces" and commas any at end
          sData = sData.TrimEnd (new char[] { ' ', ',' });


          // Parsing ignores case and accepts a comma-separated list of flag names. An unknown name
          // throws, and that error is rethrown below as a configuration file error.
          m_LightManagerModes807 = (MTBLightManagerModes) Enum.Parse (typeof (MTBLightManagerModes), sData, true);
        }
      }
      catch (Exception e)
      {
        throw new MTBException (MTBResource.Instance.GetResString ("errConfigFile"), MTBExceptionCode.ErrConfigFile, e,
                                "MTBCtrlMicroscopeManagerCan29Stands");
      }

      // update configuration tag
      if (toCompare != null && (!ConfigurationHasChanged))
      {
        // This cast assumes toCompare is the same stand class. It sits outside the try, so a
        // mismatch is not turned into a configuration error.
        MTBCtrlMicroscopeManagerCan29Stands devMan = (MTBCtrlMicroscopeManagerCan29Stands) toCompare;

        if (m_LightManagerModes807 != devMan.m_LightManagerModes807)
          ConfigurationHasChanged = true;
      }

      if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
        Trace.Unindent ();
    }

    public override bool InitFromHardware ()
    {
      base.InitFromHardware ();

      //
      // Newer firmware supports 807 LightManager
      //
      if (m_Device.ApplicationVersion > 0.8069 && m_Device.ApplicationVersion < 2.0)
      {
        m_LightManagerModes = m_LightManagerModes807;
      }

      //
      // Key function key labels
      // Phoenixstands: Control -> Setup -> LightManager page
      // Start with firmware 1.1.06.9:
      //
      if (m_Device.ApplicationVersion > 1.1059)
      {
        // Ten key labels live in descriptor 0x1320, entries 0x10 to 0x19, which are indices 0 to
        // 9. Each one is read from the device once here.
        m_KeyCount = 10;
        m_KeyLabels = new System.Collections.ArrayList ();
        m_HasLabeling = true;

        m_KeyLabels.Clear ();
        for (int i = 0; i < m_KeyCount; i++)
        {
          m_KeyLabels.Add (ReadKeyLabel (i));
        }
      }

      return true;
    }

    #endregion public MtbDeviceManager function overrides

    #region protected, VIRTUAL [reserved for derived] MtbDeviceManager function overrides

    protected override void AnalyseMessage (CZCom_MessageType msgType, short destAddr, short sourceAddr,
                                            short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
    {
      // When the message carries DBNull, the array stays null, and any branch below that indexes
      // it would throw.
      byte[] MsgDataArray = null;

      // convert data
      if (message != DBNull.Value)
        MsgDataArray = (byte[]) message;

      // only react on...
      if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 ||
           (sourceAddr != m_Device.CanNodeAddress || 
            (cmdNr != (short) MTBCtrlCan29TransferItems.ReadCompleteDescriptorAnsw &&
             cmdNr != (short) MTBCtrlCan29TransferItems.PartialReadDescriptorAnsw)))
        return;

      switch (cmdClass)
      {
        case (short) MTBCtrlCan29CmdClass.ImageManagerClass:
          switch (cmdSubNr)
          {
            case 0x05:
              {
                // The first data bytes are taken as a short descriptor ID followed by a byte entry
                // number.
                object[] values = MTBTool.ConvertCan29Data (MsgDataArray, typeof (short), typeof (byte));
                short mainDescriptor;
                byte mainEntry;
                short mtbDescriptor;
                byte mtbEntry;

                // Only partial-read answers carry these descriptor notifications. Complete-read
                // answers with sub number 0x05 are ignored.
                if (cmdNr != (short) MTBCtrlCan29TransferItems.PartialReadDescriptorAnsw)
                  break;

                mainDescriptor = (short) values[0];
                mainEntry = (byte) values[1];
                MainToMTBDescriptor (mainDescriptor, mainEntry, out mtbDescriptor, out mtbEntry);

                switch (mtbDescriptor)
                {
                  // parfocal neutral piece changed
                  case MTB_FOCUSDESCRIPTORID:
                    {
                      if (mtbEntry != MTB_PARFOCALCORRECTIONENTRYNR)
                        break;

                      // Data byte 3 must equal 3, otherwise the message is not treated as a change
                      // notification. Byte 4 holds the value, where 1 means On and anything else
                      // means Off.
                      if (MsgDataArray[3] != 3) // device answer notifier = only if command was send to this device
                        break;

                      MTBOnOff onOff = MsgDataArray[4] == 1 ? MTBOnOff.On : MTBOnOff.Off;

                      OnMTBParfocalCorrectionChangedEvent (onOff);
                      m_ParfocalCorrectionOnOff = onOff;
                    }
                    break;

                  case MTB_LIGHTMANAGERDESCRIPTORID:
                    switch (mtbEntry)
                    {
                      case MTB_DAZZLEPROTECTIONENTRYNR:
                        {
                          // dazzle protection changed
                          if (MsgDataArray[3] != 3) // device answer notifier = only if command was send to this device
                            break;

                          // parameter
                          MTBOnOff onOff = MsgDataArray[4] == 1 ? MTBOnOff.On : MTBOnOff.Off;

                          // raise event
                          OnMTBDazzleProtectionOnOffChangedEvent (onOff);

                          // save current values
                          m_DazzleProtectionOnOff = onOff;
                        }
                        break;

                      case MTB_CONTRASTMANAGERENTRYNR:
                        {
                          // contrast manager changed
                          if (MsgDataArray[3] != 3) // device answer notifier = only if command was send to this device
                            break;

                          // new parameter
                          MTBContrastManagerModes mode;

                          // convert CAN parameter to Main parameter
                          if (MsgDataArray[4] == 1)
                          {
                            // The enabled entry alone cannot tell Auto from On, or Events from
                            // Off. The events half is therefore taken from the current mode. For
                            // example, if the mode is Events and the device reports 1, the result
                            // is Auto. If the mode is Auto and the device reports 0, the result is
                            // Events.
                            if (m_ContrastManagerMode == MTBContrastManagerModes.ContrastOff || m_ContrastManagerMode == MTBContrastManagerModes.ContrastOn)
                              mode = MTBContrastManagerModes.ContrastOn;
                            else
                              mode = MTBContrastManagerModes.ContrastAuto;
                          }
                          else
                          { 
                            if (m_ContrastManagerMode == MTBContrastManagerModes.ContrastOff || m_ContrastManagerMode == MTBContrastManagerModes.ContrastOn)
                              mode = MTBContrastManagerModes.ContrastOff;
                            else
                              mode = MTBContrastManagerModes.ContrastEvents;
                          }

                          // raise event
                          OnMTBContrastManagerModeChangedEvent (mode);

                          // save current value
                          m_ContrastManagerMode = mode;
                        }
                        break;

                      case MTB_CONTRASTMANAGEREVENTSENTRYNR:
                        {
                          // contrast manager events changed
                          if (MsgDataArray[3] != 3) // device answer notifier = only if command was send to this device
                            break;

                          // new parameter
                          MTBContrastManagerModes mode;

                          // convert CAN parameter to Main parameter
                          if (MsgDataArray[4] == 1)
                          {
                            // This mirrors the enabled-entry case, but here the events bit changes
                            // and the enabled half is kept. For example, if the mode is Off and
                            // the device reports 1, the result is Events. If the mode is Auto and
                            // the device reports 0, the result is On.
                            if (m_ContrastManagerMode == MTBContrastManagerModes.ContrastAuto || m_ContrastManagerMode == MTBContrastManagerModes.ContrastOn)
                              mode = MTBContrastManagerModes.ContrastAuto;
                            else
                              mode = MTBContrastManagerModes.ContrastEvents;
                          }
                          else
                          { 
                            if (m_ContrastManagerMode == MTBContrastManagerModes.ContrastAuto || m_ContrastManagerMode == MTBContrastManagerModes.ContrastOn)
                              mode = MTBContrastManagerModes.ContrastOn;
                            else
                              mode = MTBContrastManagerModes.ContrastOff;
                          }

                          // raise event
                          OnMTBContrastManagerModeChangedEvent (mode);

                          // save current value
                          m_ContrastManagerMode = mode;
                        }
                        break;

                      // The temporary on/off part runs only when byte 3 is 3. The 807 mode part
                      // below runs for any value of byte 3 once the firmware is 0.807 or later.
                      case MTB_LIGHTMANAGERENTRYNR:
                        // temporary on/off-state changed
                        if (MsgDataArray[3] == 3) // device answer notifier = only if command was send to this device
                        {
                          // parameter
                          MTBOnOff onOff = MsgDataArray[4] >= 1 ? MTBOnOff.On : MTBOnOff.Off;

                          // raise event
                          OnMTBLightManagerTemporaryOnOffChangedEvent (onOff);

                          // save current values
                          m_LightManagerTemporaryOnOff = onOff;
                        }

                        // 807-specific functionality...
                        if (m_Device.ApplicationVersion >= 0.807)
                        {
                          // light manager mode changed
                          MTBLightManagerModes mode = m_LightManagerMode;

                          // convert parameter
                          switch (MsgDataArray[4])
                          {
                            // 1 maps to Standard and 2 maps to Sleep. Any other value, including 0
                            // for off, keeps the previous mode, but the event is still raised with
                            // it.
                            case 1:
                              mode = MTBLightManagerModes.Standard;
                              break;
                            case 2:
                              mode = MTBLightManagerModes.Sleep;
                              break;
                            default:
                              break;
                          }

                          // raise event
                          OnMTBLightManagerModeChangedEvent (mode);

                          // save current value
                          m_LightManagerMode = mode;
                        }

                        break;

                      case MTB_LIGHTMANAGERFIX3200KENTRYNR:
                        {
                          if (MsgDataArray[3] != 3) // device answer notifier = only if command was send to this device
                            break;

                          // light manager mode changed
                          MTBLightManagerModes mode = MsgDataArray[4] == 1 ? MTBLightManagerModes.Fixed3200K : MTBLightManagerModes.Standard;

                          // raise event
                          OnMTBLightManagerModeChangedEvent (mode);

                          // save current value
                          m_LightManagerMode = mode;
                        }
                        break;
                    }
                    break;

                  // Key labels use entries 0x10 to 0x19, which map to indices 0 to 9. For example,
                  // entry 0x13 updates index 3. Other entries of this descriptor are ignored.
                  case 0x1320: //m_Device.ApplicationVersion > 1.1.05.9
                    if ((byte) values[1] < 0x10 || (byte) values[1] > 0x19)
                      break;

                    // keyfunc key label changed
                    int keyIndex = (byte) values[1] - 0x10;
                    // The label text starts at data offset 4, after the descriptor, the entry and
                    // the notifier byte.
                    string keyLabel = MTBTool.ConvertCan29String (MsgDataArray, 4);

                    // raise event
                    OnMTBKeyFunctionsLabelChangedEvent (keyIndex, keyLabel);

                    // save current values
                    if (keyIndex < m_KeyLabels.Count)
                      m_KeyLabels[keyIndex] = keyLabel;
                    else
                      m_KeyLabels.Add (keyLabel);
                    // If the list is shorter than the index, the label is appended, so its
                    // position may not equal keyIndex.
                    break;
                }
              }
              // Sub number 0x94 reports the set of available contrast methods, and 0x92 reports
              // the active method. Both carry a 32-bit stand mode word at offset 1.
              break;

              // 'Contrast Manager' sent a command (notification like: new phys. position)
            case 0x94:
              {
                // converted phoenix parameter
                int parameter = MTBTool.ConvertCan29Long (MsgDataArray, 1);

                // determine modes
                MTBContrastManagerContrastMethods modes = ConvertContrastModeCan29StandsToMTB (parameter);

                // raise event
                OnMTBContrastManagerContrastMethodsChangedEvent (modes);

                // save current values
                m_ContrastManagerContrastMethods = modes;
              }
              break;

              // 'ContrastMode' has changed
            case 0x92:
            {
              // converted phoenix parameter
              int parameter = MTBTool.ConvertCan29Long(MsgDataArray, 1);

              // determine modes
              MTBContrastManagerContrastMethods modes = ConvertContrastModeCan29StandsToMTB(parameter);

              // raise event
              OnMTBContrastManagerContrastMethodChangedEvent(modes);

              // save current values
              m_ContrastManagerContrastMethod = modes;
            }
            break;

              // key function value changed
            case 0x82:
              {
                // button was pressed on mic (Message is a Notification)
                if (MsgDataArray[2] != 1)
                  return;

                // Byte 1 is passed on as the key index of the pressed key function.
                if (MsgDataArray[1] >= 0x00)
                {
                  // 9, because KF10 ist unspecified and its probably a GC button in disguise (and we dont support that yet)
                  if (MsgDataArray[2] > 0x9)
                    return;

                  // keyfunction event
                  OnMTBKeyFunctionsExecuteEvent(MsgDataArray[1]);
                }
              }
              break;

            case 0x93:
             break;
          }
          break;

        case (short)MTBCtrlCan29CmdClass.ImageFilterClass:
          break;
      }
    }

    #endregion protected, VIRTUAL [reserved for derived] MtbDeviceManager function overrides

    #region protected, abstract, IMPLEMENTED MtbDeviceManager function overrides

    //
    // access to device manager specific variables and functions
    // that should be handled in derived class
    //

    #region Focus/ParfocalCorrection

    /// <summary>sets into device</summary>
    /// <param name="onOff">MTB-OnOff state</param>
    protected override void SetParfocalCorrectionOnOffCmd (MTBOnOff onOff)
    {
      // target can29 message content for parfocal correction
      // 0 off
      // 1 on

      ((MTBCtrlCan29Device) m_Device).WriteDescriptor (false,
                                                       m_FocusDescriptorID
                                                     , m_ParfocalCorrectionEntryNr
                                                     , typeof (byte)
                                                     , (byte) (onOff == MTBOnOff.On ? 1 : 0)
        );
    }

    /// <summary>gets derived class specific parfocal correction value, called in MtbParfocalCorrectionOnOff</summary>
    /// <returns>current parfocal correction on/off state</returns>
    protected override MTBOnOff ReadParfocalCorrectionOnOff ()
    {
      // source can29 message content for parfocal correction
      // 0 off
      // 1 on

      object data = ((MTBCtrlCan29Device) m_Device).ReadDescriptor (false
                                                                  , m_FocusDescriptorID
                                                                  , m_ParfocalCorrectionEntryNr
                                                                  , typeof (byte)
        );

      // Only the value 1 counts as On. Any other byte reads as Off.
      return (byte) data == 1 ? MTBOnOff.On : MTBOnOff.Off;
    }

    #endregion Focus/ParfocalCorrection

    #region LightManager

    /// <summary>sets into device</summary>
    /// <param name="mode">MTB-LightManagerMode state</param>
    protected override void SetLightManagerModeCmd (MTBLightManagerModes mode)
    {
      // target can29 message content for light manager (807 model: both writable)
      // "off"/whatever is on if 3200k is on, else off
      // 0 - Standard - max settings
      // 1 - Standard - dsc settings
      // 2- Tibb1Einsparung - Tibb1/Mercury/Hxp-Stand Einspar-Modus

      if (m_Device.ApplicationVersion >= 0.807)
      {
        // Modes other than Standard and Sleep, such as Fixed3200K or None, write 0.
        byte value = 0;

        switch( mode )
        {
          case MTBLightManagerModes.Standard:
            value = 1;
            break;

          case MTBLightManagerModes.Sleep:
            value = 2;
            break;
        }

        ((MTBCtrlCan29Device) m_Device).WriteDescriptor (false
                                                       , m_LightmanagerDescriptorID
                                                       , m_LightManagerEntryNr
                                                       , typeof (byte)
                                                       , value  // mode: 0/1/2..
          );
        return;
      }

      // old firmware: without sleep mode and tristate 

      ((MTBCtrlCan29Device) m_Device).WriteDescriptor (false
                                                     , m_LightmanagerDescriptorID
                                                     , m_LightManagerFix3200KEntryNr
                                                     , typeof (byte)
                                                     , (byte) (mode == MTBLightManagerModes.Fixed3200K ? 1 : 0)  // mode
        );
    }

    /// <summary>gets derived class specific light manager mode</summary>
    /// <returns>current light manager mode</returns>
    protected override MTBLightManagerModes ReadLightManagerMode ()
    {
      // source can29 message content for light manager (807-model: both readable)

      MTBLightManagerModes mode = MTBLightManagerModes.None;

      // On 0.807 or later, both 0 and 1 read back as Standard and 2 reads as Sleep. Any other
      // value returns None.
      if (m_Device.ApplicationVersion >= 0.807)
      {
        // values from main (807): 0=J8F OFF/SHORT; 1=J8F ON/LONG; 2= SHORT-STANDBY

        // read mode
        object data = 
          ((MTBCtrlCan29Device) m_Device).ReadDescriptor (false
                                                        , m_LightmanagerDescriptorID
                                                        , m_LightManagerEntryNr
                                                        , typeof (byte));

        switch ((byte) data)
        {
          case 0:
          case 1:
            mode = MTBLightManagerModes.Standard;
            break;
          case 2:
            mode = MTBLightManagerModes.Sleep;
            break;
        }

        return mode;
      }

      // old firmware: without sleep mode and tristate 

      object oldData = ((MTBCtrlCan29Device) m_Device).ReadDescriptor (false
                                                      , m_LightmanagerDescriptorID
                                                      , m_LightManagerFix3200KEntryNr
                                                      , typeof (byte)
        );

      // On older firmware, only 1 means Fixed3200K, and every other value reads as Standard.
      mode = (byte) oldData == 1 ? MTBLightManagerModes.Fixed3200K : MTBLightManagerModes.Standard;

      return mode;
    }

    /// <summary>sets into device</summary>
    /// <param name="onOff">MTB-OnOff state</param>
    protected override void SetLightManagerTemporaryOnOffCmd (MTBOnOff onOff)
    {
      // original Phoenix handling: ON, restore mode from standby; OFF, just set to off
      /// Write07: old definition without tristate ON/OFF and sleep mode: 0, all OFF, 1 restore mode )

      if (m_Device.ApplicationVersion >= 0.807)
      {
        // Off writes 0. On writes the code of the current mode, 1 for Standard and 2 for Sleep, so
        // switching on restores that mode. Any other current mode writes 0.
        byte value = 0;

        if (onOff != MTBOnOff.Off)
        {
          switch (m_LightManagerMode)
          {
            case MTBLightManagerModes.Standard:
              value = 1;
              break;

            case MTBLightManagerModes.Sleep:
              value = 2;
              break;
          }
        }

        ((MTBCtrlCan29Device) m_Device).WriteDescriptor (false
                                                       , m_LightmanagerDescriptorID
                                                       , m_LightManagerEntryNr
                                                       , typeof (byte)
                                                       , value    // 0=off /  m_LightManagerMode
          );
        return;
      }

      ((MTBCtrlCan29Device) m_Device).WriteDescriptor (false
                                                     , m_LightmanagerDescriptorID
                                                     , m_LightManagerEntryNr
                                                     , typeof (byte)
                                                     , (byte) (onOff == MTBOnOff.Off ? 0 : 1)   // 0=off / 1 = restore  // mode: 3200K
        );
    }

    /// <summary>gets derived class specific temporary light manager OnOff</summary>
    /// <returns>current temporary light manager on/off state</returns>
    protected override MTBOnOff ReadLightManagerTemporaryOnOff ()
    {
      // source can29 message content for light manager

      MTBOnOff onOff = MTBOnOff.Off;

      // main-entry 0x20 values control LED and are mode-alike for 807 devices
      /// Phoenix-LM Write07: old definition without tristate ON/OFF and sleep mode: 0, all OFF, 1 Tri State mode 1: Lampe an und LED-Beleuchtung 3200K an ( default)
      object data = ((MTBCtrlCan29Device) m_Device).ReadDescriptor (
                                                      false
                                                    , m_LightmanagerDescriptorID
                                                    , m_LightManagerEntryNr
                                                    , typeof (byte)
        );

      // This read has a side effect on 0.807 or later: it also raises the light manager mode event
      // and stores the mode. A value of 0 gives Off together with mode Standard.
      if (m_Device.ApplicationVersion >= 0.807)
      {
        MTBLightManagerModes mode = MTBLightManagerModes.Standard;

        switch ((byte) data)
        {
          case 1:   // 0=off / 1 = restore. (0x20 --> 1/2...
            onOff = MTBOnOff.On;
            mode = MTBLightManagerModes.Standard;
            break;

          case 2:
            onOff = MTBOnOff.On;
            mode = MTBLightManagerModes.Sleep;
            break;

          default:
            break;
        }

        OnMTBLightManagerModeChangedEvent (mode);
        m_LightManagerMode = mode;
      }
      else
        // old version
        onOff = (byte) data == 1 ? MTBOnOff.On : MTBOnOff.Off;

      return onOff;
    }

    #endregion LightManagers

    #region Dazzle protection

    /// <summary>sets into device</summary>
    /// <param name="onOff">MTB-OnOff state</param>
    protected override void SetDazzleProtectionOnOffCmd (MTBOnOff onOff)
    {
      // target can29 message content for dazzle protection
      // 0 - hmm, doesnt always reflect the printed docs in firmware !?
      // 1 - works, but doesnt allow writing

      ((MTBCtrlCan29Device) m_Device).WriteDescriptor (false
                                                     , m_LightmanagerDescriptorID
                                                     , m_DazzleProtectionEntryNr
                                                     , typeof (byte)
                                                     , (byte) (onOff == MTBOnOff.Off ? 0 : 1)  // unknown mode: 0 (off) or 1 (works)?
        );
    }

    /// <summary>gets derived class specific DazzleProtection value, called in ReadDazzleProtectionOnOff</summary>
    /// <returns>current dazzle protection on/off state</returns>
    protected override MTBOnOff ReadDazzleProtectionOnOff ()
    {
      // source can29 message content for dazzle protection
      // 0 - hmm, doesnt always reflect the printed docs in firmware !?
      // 1 - works

      object data = ((MTBCtrlCan29Device) m_Device).ReadDescriptor (false
                                                                  , m_LightmanagerDescriptorID
                                                                  , m_DazzleProtectionEntryNr
                                                                  , typeof (byte)
        );

      return (byte) data == 1 ? MTBOnOff.On : MTBOnOff.Off;
    }

    #endregion Dazzle protection

    #region ContrastManager

    #region helpers

    /// <summary>
    /// This maps a stand mode word to MTB methods bit by bit. Any of the four DIC or four phase
    /// variants yields the single DIC or phase method. For example, 0x00010030 gives
    /// ContrastBright... no: it gives ContrastFRBright together with ContrastDic. RL_CDic and
    /// RL_DicR have no MTB counterpart and are dropped.
    /// </summary>
    public MTBContrastManagerContrastMethods
      ConvertContrastModeCan29StandsToMTB (int phoenixModes)
    {
      MTBContrastManagerContrastMethods mtbModes = 0;

      if ((phoenixModes & (int) Can29StandsContrastModes.TL_Brightfield) > 0)
      {
        mtbModes |= MTBContrastManagerContrastMethods.ContrastBright;
      }

      if ((phoenixModes & (int) Can29StandsContrastModes.TL_Dic) > 0)
      {
        mtbModes |= MTBContrastManagerContrastMethods.ContrastDic;
      }

      if ((phoenixModes & (int) Can29StandsContrastModes.TL_Darkfield) > 0)
      {
        mtbModes |= MTBContrastManagerContrastMethods.ContrastDark;
      }

      if ((phoenixModes & (int) Can29StandsContrastModes.TL_Phase) > 0)
      {
        mtbModes |= MTBContrastManagerContrastMethods.ContrastPhase;
      }

      if ((phoenixModes & (int) Can29StandsContrastModes.TL_Pol) > 0)
      {
        mtbModes |= MTBContrastManagerContrastMethods.ContrastPol;
      }

      if ((phoenixModes & (int) Can29StandsContrastModes.RL_Brightfield) > 0)
      {
        mtbModes |= MTBContrastManagerContrastMethods.ContrastFRBright;
      }

      if ((phoenixModes & (int) Can29StandsContrastModes.RL_Darkfield) > 0)
      {
        mtbModes |= MTBContrastManagerContrastMethods.ContrastFRDark;
      }

      if ((phoenixModes & (int) Can29StandsContrastModes.RL_Dic) > 0)
      {
        mtbModes |= MTBContrastManagerContrastMethods.ContrastFRDic;
      }

      if ((phoenixModes & (int) Can29StandsContrastModes.RL_Fluor) > 0)
      {
        mtbModes |= MTBContrastManagerContrastMethods.ContrastFLU;
      }

      if ((phoenixModes & (int) Can29StandsContrastModes.RL_Pol) > 0)
      {
        mtbModes |= MTBContrastManagerContrastMethods.ContrastFRPol;
      }

      return mtbModes;
    }

    #endregion helpers

    /// <summary>
    /// The stand always offers the same three modes, so nothing is read from the device.
    /// </summary>
    protected override MTBContrastManagerModes ReadContrastManagerModes ()
    {
      return MTBContrastManagerModes.ContrastOff | MTBContrastManagerModes.ContrastEvents | MTBContrastManagerModes.ContrastAuto;
    }

    /// <summary>sets into device</summary>
    /// <param name="mode">MTB-ContrastManagerMode state</param>
    protected override void SetContrastManagerModeCmd (MTBContrastManagerModes mode)
    { 
      // target can29 message values in m_LightmanagerDescriptorID, entry 0x12
      byte value = 0;

      // target can29 message values in m_LightmanagerDescriptorID, entry 0x13
      byte eventValue = 0;

      // The mode is split into two bytes: the enabled entry 0x12 and the events entry 0x13. Off is
      // 0/0, Events is 0/1, and Auto is 1/1. ContrastOnOff, and any mode not listed, writes 0/0.
      switch( mode )
      {
        case MTBContrastManagerModes.ContrastOff:
          value = 0;
          eventValue = 0;
          break;

        case MTBContrastManagerModes.ContrastEvents:
          value = 0;
          eventValue = 1;
          break;

        case MTBContrastManagerModes.ContrastAuto:
          value = 1;
          eventValue = 1;
          break;

        case MTBContrastManagerModes.ContrastOnOff:
          break;
      }

      // ContrastManager Enabled yes/no
      ((MTBCtrlCan29Device) m_Device).WriteDescriptor (false
                                                     , m_LightmanagerDescriptorID
                                                     , m_ContrastManagerEntryNr
                                                     , typeof (byte)
                                                     , value  
        );

      // ContrastManager Auto yes/no
      ((MTBCtrlCan29Device) m_Device).WriteDescriptor (false
                                                     , m_LightmanagerDescriptorID
                                                     , m_ContrastManagerEventsEntryNr
                                                     , typeof (byte)
                                                     , eventValue 
        );
    }

    /// <summary>gets derived class specific contrast manager mode</summary>
    /// <returns>current contrast manager mode</returns>
    protected override MTBContrastManagerModes ReadContrastManagerMode ()
    {
      // source can29 message content for contrast manager

      // "0" or "1": Enabled, yes/no // "0" or "1": Auto yes/no
      object data = ((MTBCtrlCan29Device) m_Device).ReadDescriptor (false
                                                                  , m_LightmanagerDescriptorID
                                                                  , m_ContrastManagerEntryNr
                                                                  , typeof (byte)
        );

      object eventData = ((MTBCtrlCan29Device) m_Device).ReadDescriptor (false
                                                                       , m_LightmanagerDescriptorID
                                                                       , m_ContrastManagerEventsEntryNr
                                                                       , typeof (byte)
        );

      // This is the reverse of the mapping in SetContrastManagerModeCmd. The remaining case,
      // enabled 1 with events 0, and any other byte values come back as ContrastOn.
      if ((byte) data == 0 &&
          (byte) eventData == 1)
        return MTBContrastManagerModes.ContrastEvents;
      if ((byte) data == 1 &&
          (byte) eventData == 1)
        return MTBContrastManagerModes.ContrastAuto;
      if ((byte) data == 0 &&
          (byte) eventData == 0)
        return MTBContrastManagerModes.ContrastOff;

      return MTBContrastManagerModes.ContrastOn;
    }

    /// <summary>gets derived class specific contrast manager contrast methods</summary>
    /// <returns>current contrast manager contrast methods</returns>
    protected override MTBContrastManagerContrastMethods ReadContrastManagerContrastMethods ()
    {
      // source can29 message content for contrast manager

      object data;

      // src: 8, dest: 16; mClass 24; mNr 0xa0; mSubNr 0x94; Data = uint
      bool res = m_Device.CanPort.SendReadCan29Msg ((short) m_Device.CanNodeAddress
                                                    , 16
                                                    , 0x18
                                                    , 0xa0
                                                    , 0x94
                                                    , (byte) 0  // need byte cause protocol is not fitting the definition
                                                    , out data, m_Device.CanProcID, 0);

      // A failed read yields None instead of throwing.
      if (!res)
        return MTBContrastManagerContrastMethods.None;

      // convert can data to uint
      int modes = MTBTool.ConvertCan29Long ((byte[]) data, 1);

      // convert Phoenix-commands to MTB modes
      return ConvertContrastModeCan29StandsToMTB (modes);
    }

    /// <summary>sets into device</summary>
    /// <param name="method">MTB-ContrastManager-Methodstate</param>
    protected override void SetContrastManagerContrastMethodCmd (MTBContrastManagerContrastMethods method)
    {
      // This is the reverse mapping. A DIC or phase request sets all four variant bits. For
      // example, ContrastDic alone sends 0x000000F0.
      int modes = 0;

      if ((method & MTBContrastManagerContrastMethods.ContrastBright) > 0)
        modes |= (int) Can29StandsContrastModes.TL_Brightfield;
      if ((method & MTBContrastManagerContrastMethods.ContrastDic) > 0)
        modes |= (int) Can29StandsContrastModes.TL_Dic;
      if ((method & MTBContrastManagerContrastMethods.ContrastDark) > 0)
        modes |= (int) Can29StandsContrastModes.TL_Darkfield;
      if ((method & MTBContrastManagerContrastMethods.ContrastPhase) > 0)
        modes |= (int) Can29StandsContrastModes.TL_Phase;
      if ((method & MTBContrastManagerContrastMethods.ContrastPol) > 0)
        modes |= (int) Can29StandsContrastModes.TL_Pol;

      if ((method & MTBContrastManagerContrastMethods.ContrastFRBright) > 0)
        modes |= (int) Can29StandsContrastModes.RL_Brightfield;
      if ((method & MTBContrastManagerContrastMethods.ContrastFRDic) > 0)
        modes |= (int) Can29StandsContrastModes.RL_Dic;
      if ((method & MTBContrastManagerContrastMethods.ContrastFRDark) > 0)
        modes |= (int) Can29StandsContrastModes.RL_Darkfield;
      if ((method & MTBContrastManagerContrastMethods.ContrastFLU) > 0)
        modes |= (int) Can29StandsContrastModes.RL_Fluor;
      if ((method & MTBContrastManagerContrastMethods.ContrastFRPol) > 0)
        modes |= (int) Can29StandsContrastModes.RL_Pol;

      // The payload is a leading 0 byte followed by the 32-bit mode word. This matches the offset
      // 1 used when notifications are decoded.
      byte[] message = MTBTool.ConvertCan29Data (
                                                 (byte) 0
                                               , modes
        );

      // src: 8, dest: 16; mClass 25; mNr 0xa0; mSubNr 0x92; Data = uint
      ((MTBCtrlCan29Device) m_Device).CanPort.SendMessage (CZCom_MessageType.CZCom_MessageType_CAN29
                                                           , (short) m_Device.CanNodeAddress, 0x10, 0x19, 0xa0, 0x92
                                                           , m_Device.CanProcID
                                                           , message);
    }

    /// <summary>gets derived class specific contrast manager contrast method</summary>
    /// <returns>current contrast manager contrast method</returns>
    protected override MTBContrastManagerContrastMethods ReadContrastManagerContrastMethod ()
    {
      // source can29 message content for contrast manager

      object data;

      // src: 8, dest: 16; mClass 24; mNr 0xa0; mSubNr 0x92; Data = uint
      bool res = m_Device.CanPort.SendReadCan29Msg ((short) m_Device.CanNodeAddress
                                                    , 16
                                                    , 0x18
                                                    , 0xa0
                                                    , 0x92
                                                    , (Int32) 0
                                                    , out data, m_Device.CanProcID, 0);

      // A failed read yields None instead of throwing.
      if (!res)
        return MTBContrastManagerContrastMethods.None;

      // convert can data to uint
      int modes = MTBTool.ConvertCan29Long ((byte[]) data, 1);

      // return converted phoenix-modes to mtb modes
      return ConvertContrastModeCan29StandsToMTB (modes);
    }
    #endregion ContrastManager

    #region key functions

    /// <summary>sets key function display label of keyIndex-th key function</summary>
    /// <param name="keyIndex">key function index</param>
    /// <param name="label">label</param>
    public override void SetKeyLabelCmd (int keyIndex, string label)
    {
      // keyIndex 0 to 9 maps to entries 0x10 to 0x19. The byte cast wraps values outside that
      // range.
      byte entryNr = (byte) (0x10 + keyIndex);

      ((MTBCtrlCan29Device) m_Device).WriteDescriptor (false, 0x1320, entryNr, typeof (string), label);
    }

    /// <summary>returns key function display label of keyIndex-th key function</summary>
    /// <param name="keyIndex">key function index</param>
    /// <returns>label</returns>
    protected override string ReadKeyLabel (int keyIndex)
    {
      byte entryNr = (byte) (0x10 + keyIndex);

      object label = ((MTBCtrlCan29Device) m_Device).ReadDescriptor (false
                                                                   , 0x1320
                                                                   , entryNr
                                                                   , typeof (string)
        );

      return (string) label;
    }

    #endregion key functions

    #endregion protected, abstract, IMPLEMENTED MtbDeviceManager function overrides

    #region public virtual, IMPLEMENTED MtbDeviceManager function overrides

    /// <summary>
    /// Monitoring starts only when the base class accepts the client. Each state is then read,
    /// announced and cached, so clients begin with the current values.
    /// </summary>
    public override bool StartMonitoring (string clientID)
    {
      if (!base.StartMonitoring (clientID))
        return false;

      MTBOnOff onOff;

      // parfocal correction
      onOff = ReadParfocalCorrectionOnOff ();
      OnMTBParfocalCorrectionChangedEvent (onOff);
      m_ParfocalCorrectionOnOff = onOff;

      // dazzle protection
      onOff = ReadDazzleProtectionOnOff ();
      OnMTBDazzleProtectionOnOffChangedEvent (onOff);
      m_DazzleProtectionOnOff = onOff;

      // contrast manager mode
      MTBContrastManagerModes contrastManagerMode = ReadContrastManagerMode ();
      OnMTBContrastManagerModeChangedEvent (contrastManagerMode);
      m_ContrastManagerMode = contrastManagerMode;

      // contrast manager methods
      MTBContrastManagerContrastMethods cont = ReadContrastManagerContrastMethods ();
      OnMTBContrastManagerContrastMethodsChangedEvent (cont);
      m_ContrastManagerContrastMethods = cont;

      cont = ReadContrastManagerContrastMethod ();
      OnMTBContrastManagerContrastMethodChangedEvent (cont);
      m_ContrastManagerContrastMethod = cont;

      // light manager mode
      MTBLightManagerModes lightManagerMode = ReadLightManagerMode ();
      OnMTBLightManagerModeChangedEvent (lightManagerMode);
      m_LightManagerMode = lightManagerMode;

      // On firmware 0.807 or later, this read raises the light manager mode event a second time
      // and may overwrite the mode cached just above.
      onOff = ReadLightManagerTemporaryOnOff ();
      OnMTBLightManagerTemporaryOnOffChangedEvent (onOff);
      m_LightManagerTemporaryOnOff = onOff;

      return true;
    }


    #endregion public virtual, IMPLEMENTED MtbDeviceManager function overrides
  }
}
