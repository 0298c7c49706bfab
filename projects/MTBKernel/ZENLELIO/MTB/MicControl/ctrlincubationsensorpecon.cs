namespace ZENLELIO.MTB.MicControl {
    using System;
    using ZENLELIO.MTB.Api;
    using BelbeNia;

    /// <summary>
    /// MTB controller class for PeCon IncubationSensor.
    /// </summary>
    public class MTBCtrlIncubationSensorPeCon: MTBCtrlCan29IncubationSensor {
        /// <summary>Base PeCon component of the controller.</summary>
        protected MTBCtrlComponentPeCon m_BasePeConComponent;
        /// <summary>Position value that signals a sensor error.</summary>
        protected short m_SensorErrorValue;
        /// <summary>Position value that signals a missing sensor.</summary>
        protected short m_SensorNotAvailableValue;

        /// <summary>
        /// MTBCtrlIncubationSensorPeCon Constructor
        /// </summary>
        /// <param name="device">the device of the controller</param>
        public MTBCtrlIncubationSensorPeCon(MTBCtrlDevice device): base(device) {
            m_BasePeConComponent = this.GetBasePeConComponent();
            // These defaults apply unless a subclass's InitFromHardware replaces them for older
            // firmware. They are compared against raw positions in UpdatePosition.
            this.m_SensorErrorValue = (short)4097;
            this.m_SensorNotAvailableValue = (short)4096;
            // Set position commands are only fire-and-forget. No settle acknowledgement is handled
            // for position, unlike on/off.
            this.m_AvailableCmdSetModes["SETPOSITION"] = MTBCmdSetModes.Async;
        }

        /// <summary>
        /// Gets the base component for controller.
        /// </summary>
        /// <returns>The base component.</returns>
        protected virtual MTBCtrlComponentPeCon GetBasePeConComponent() {
            return new MTBCtrlComponentPeCon(this);
        }

        /// <summary>
        /// If a message is send on the CAN bus, the CANServer will call this
        /// function asynchronously.
        /// </summary>
        /// <param name="msgType">Type of message</param>
        /// <param name="destAddr">Destination CanNode address</param>
        /// <param name="sourceAddr">source CanNode address</param>
        /// <param name="cmdClass">37</param>
        /// <param name="cmdNr">CanCommand number (176 or 177 depends on message destination: 176 for controller, 177 for component)</param>
        /// <param name="cmdSubNr">CanSubcommand number</param>
        /// <param name="PID">Process ID</param>
        /// <param name="message">
        /// Additional data for the command, depending on the CanCommand. The datatype
        /// is an array of octets. If the data type is different or if the command has
        /// no data, then "message" is assigned to the value System.DBNull.Value.
        /// </param>
        protected override void AnalyseMessage(CZCom_MessageType msgType,
            short destAddr, short sourceAddr,  short cmdClass, short cmdNr,
            short cmdSubNr, short PID, object message)  {
            byte[] data = null;
            if (message != System.DBNull.Value)
                data = (byte[])message;
            // DBNull or an empty payload carries no CAN ID byte, so there is nothing to match and
            // the message is dropped.
            if (data == null || data.Length == 0) { return; }
            // Only answers from this controller's CAN node are accepted, with command number 176
            // (controller) or 177 (component). The message must be addressed to this component's
            // CAN ID or broadcast with ID 0. Everything else on the shared bus is ignored.
            if ( (data[0] != m_CanID && data[0] != 0)
                || msgType != CZCom_MessageType.CZCom_MessageType_CAN29
                || sourceAddr != ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress
                || (cmdNr != 0xB0 && cmdNr != 0xB1) )
                return;
            if ( cmdClass == 7 ) {
                switch ( cmdSubNr ) {
                    case 1:
                        {
                            short pos = MTBTool.ConvertCan29Short(data, 1);
                            this.UpdatePosition(pos);
                            break;
                        }
                    case 2:
                    // Subcommand 130 is the locked-access form of 2, matching the choice made in
                    // SetPositionCmd.
                    case 130:
                        {
                            short targetpos = MTBTool.ConvertCan29Short(data, 1);
                            // The event fires while m_TargetPosition still holds the old value, so
                            // the handler can tell whether the target really changed. Swapping
                            // these two lines would suppress that comparison.
                            this.OnTargetPositionChangedRaw(targetpos);
                            this.m_TargetPosition = targetpos;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Determines whether the device is available.
        /// </summary>
        /// <returns>True if the device is available.</returns>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware()) {
                return false;
            }

            try {
                if (m_BasePeConComponent != null) {
                    int status = 0;
                    // If monitoring is already active on the hardware (status 1), monitoring is
                    // started here too, and the component's buffered Status is used instead of a
                    // second status read.
                    bool communicate = m_BasePeConComponent.ReadMonitoringStatus(out status);
                    if (communicate) {
                        if (status == 1) {
                            this.StartMonitoring("MainCtrl");
                            status = m_BasePeConComponent.Status;
                        } else {
                            communicate = m_BasePeConComponent.ReadStatus(out status);
                        }
                    }

                    if (communicate) {
                        m_BasePeConComponent.ProcessStatus(status);
                    }

                    // Only a communication failure marks the configuration as changed. A non-null
                    // component that answers always lets initialisation succeed.
                    if (!communicate) {
                        this.ConfigurationHasChanged = true;
                        this.TraceConfigChanged("Communication error", "", "");
                        return false;
                    }
                }
            } catch (Exception e)  {
                this.ConfigurationHasChanged = true;
                throw new MTBException(MTBResource.Instance.GetResString ("errInitFromHW"),
                    MTBExceptionCode.ControlWareMissMatch, e);

            }
            return true;
        }

        /// <summary>
        /// Sets the position of the enabled component.
        /// </summary>
        /// <param name="position">setvalue for position</param>
        /// <param name="mode">If MTBCmdSetModes.Undefined is used the default mode from driver will be switch (could be Synchron or Asynchron). Otherwise the SetModes Synchron and Asynchron are used.</param>
        /// <param name="timeout">only used for Sychron modes</param>
        /// <returns>position successfully set?</returns>
        public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout) {
            // The range is inclusive on both ends. An out-of-range value is rejected before
            // m_TargetPosition is touched, so the cached target stays valid.
            if ((position < m_MinPositionADValue) || (position > m_MaxPositionADValue)) return false;
            // The target is cached before sending and is not rolled back if the send fails.
            m_TargetPosition = position;
            byte[] data = MTBTool.ConvertCan29Data((byte)m_CanID, (short)position);
            bool ok = this.SendMessage (27, MTBCtrlConst.CAN29_DESTADDR_COMPONENT,
                (short)((m_IsLocked) ? 130 : 2), data);
            if (!(ok)) return false;
            return ok;
        }

        /// <summary>
        /// Gets the current position of the specified component. Use MTBCodAccess.EcaReadStatus
        /// to read the actual hardware status. If only the buffered status is needed (max. 100 MSec.),
        /// use MTBCodAccess.EcaAttributes.
        /// </summary>
        /// <returns>the position of the component.</returns>
        public override int ReadPosition() {
            // Component available?
            if (this.m_Motorization == MTBMotorization.None) return m_Position;
            object msg;
            byte[] pData = new byte[1] { (byte)m_CanID };
            // Read subcommand 1 returns the position as a short after the CAN ID byte. A failed
            // read returns -1, which UpdatePosition then treats as a real position unless -1 is
            // configured as an error value.
            if (!this.SendReadMessage(24, MTBCtrlConst.CAN29_DESTADDR_COMPONENT,
                1, pData, out msg, 0))
                return -1;
            return MTBTool.ConvertCan29Short((byte[])msg, 1);
        }

        /// <summary>
        /// Gets the target position of the specified component.
        /// </summary>
        /// <returns>the target position of the component.</returns>
        public override int ReadTargetPosition() {
            // Component available?
            if (this.m_Motorization == MTBMotorization.None) return m_Position;
            object msg;
            byte[] pData = new byte[1] { (byte)m_CanID };
            if (!this.SendReadMessage(24, MTBCtrlConst.CAN29_DESTADDR_COMPONENT,
                2, pData, out msg, 0))
                return -1;
            return MTBTool.ConvertCan29Short((byte[])msg, 1);
        }
        
        /// <summary>
        /// Updates the position value of component.
        /// </summary>
        /// <param name="position">Position</param>
        public override void UpdatePosition(int position) {
            // Has a Sensor error occured?
            if (position == this.m_SensorErrorValue || position == this.m_SensorNotAvailableValue) {
                // The event is raised before the flag is written, so that OnSensorAvailableChanged
                // can compare against the previous availability. The position itself is left
                // unchanged on an error value.
                this.OnSensorAvailableChanged(false);
                this.m_SensorIsAvailable = false;
                return;
            }
            // Every valid position re-announces availability. Whether listeners are notified
            // depends on OnSensorAvailableChanged comparing against the still-old
            // m_SensorIsAvailable.
            this.OnSensorAvailableChanged(true);
            this.m_SensorIsAvailable = true;
            base.UpdatePosition(position);
        }

        /// <summary>
        /// Reads the sensor availability from the hardware.
        /// </summary>
        /// <returns>Is sensor available?</returns>
        protected override bool ReadSensorAvailable() {
            // Reading availability goes through UpdatePosition, so it also refreshes m_Position
            // and may raise position and availability events.
            this.UpdatePosition (this.ReadPosition ());
            return this.m_SensorIsAvailable;
        }
    
        /// <summary>
        /// This method starts the monitoring of the controller.
        /// It had to be called before setting properties.
        /// </summary>
        /// <param name="clientID">The client id for which monitoring should be started.</param>
        /// <returns>true if monitoring successfully started.</returns>
        public override bool StartMonitoring (string clientID) {
            if (!base.StartMonitoring(clientID)) {
                return false;
            }
            // The base controller's monitoring must start first. A failure in the PeCon component
            // aborts the start, and base monitoring is then left running.
            if (m_BasePeConComponent != null && !m_BasePeConComponent.StartMonitoring(clientID)) {
                return false;
            }
            // Initial values are pulled once when monitoring starts. After that, updates arrive
            // through AnalyseMessage.
            this.UpdatePosition(this.ReadPosition ());
            this.UpdateTargetPosition (this.ReadTargetPosition ());
            // read the sensor availability
            // get the status from the hardware
            if (m_BasePeConComponent != null) {
                int status;

                // A failed status read makes StartMonitoring fail even though monitoring itself
                // was already started above.
                if (!(m_BasePeConComponent.ReadStatus(out status)))
                    return false;
                m_BasePeConComponent.ProcessStatus(status);
            }
            return true;
        }

        /// <summary>
        /// This method stops the monitoring of the controller.
        /// </summary>
        /// <param name="clientID">The client id for which monitoring should be stopped.</param>
        /// <returns>true if monitoring successfully stopped.</returns>
        public override bool StopMonitoring (string clientID)  {
            if (!base.StopMonitoring(clientID)) {
                return false;
            }
            if (m_BasePeConComponent != null && !m_BasePeConComponent.StopMonitoring(clientID)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Locks this Incubation Sensor.
        /// </summary>
        /// <param name="clientID">The client id for which the lock should be done.</param>
        /// <returns>true if Incubation Sensor successfully locked</returns>
        public override bool Lock(string clientID) {
            // Without a PeCon component there is nothing to lock, and the call reports success.
            if (m_BasePeConComponent == null) {
                return true;
            }
            return m_BasePeConComponent.Lock (clientID);
        }

        /// <summary>
        /// Unlocks this Incubation Sensor.
        /// </summary>
        /// <param name="clientID">The client id for which the unlock should be done.</param>
        /// <returns>true if Incubation Sensor successfully unlocked</returns>
        public override bool Unlock(string clientID) {
            if (m_BasePeConComponent == null) {
                return true;
            }
            return m_BasePeConComponent.Unlock (clientID);
          }
    }

    /// <summary>
    /// MTB controller class for PeCon IncubationChannel.
    /// </summary>
    public class MTBCtrlIncubationChannelPeCon: MTBCtrlIncubationSensorPeCon, IMTBIncubationChannel {
        /// <summary>Channel OnOff value.</summary>
        protected MTBOnOff m_OnOff;

        /// <summary>
        /// MTBCtrlIncubationChannelPeCon Constructor
        /// </summary>
        /// <param name="device">the device of the controller</param>
        public MTBCtrlIncubationChannelPeCon (MTBCtrlDevice device): base(device) {
            m_OnOff = MTBOnOff.Off;
            m_AvailableCmdSetModes["SETONOFF"] = MTBCmdSetModes.Synchronous;
        }

        #region Events

        /// <summary>
        /// Event raised when the incubation channel OnOff changed.
        /// </summary>
        public event MTBIncubationChannelOnOffChangedHandler MTBOnOffChangedEvent;
        /// <summary>
        /// Event raised when the incubation channel Name changed.
        /// </summary>
        public event MTBIncubationChannelNameChangedHandler MTBNameChangedEvent;
        
        /// <summary>
        /// Raises the OnOff changed event (forced).
        /// </summary>
        /// <param name="onOff">New OnOff.</param>
        public void OnOnOffChangedForced(MTBOnOff onOff) {
            // GetInvocationList returns a copy, so removing a failing handler inside the loop does
            // not disturb the iteration. Only a handler whose dispatch throws synchronously is
            // removed.
            if (MTBOnOffChangedEvent != null) {
                foreach (MTBIncubationChannelOnOffChangedHandler del in MTBOnOffChangedEvent.GetInvocationList()) {
                    try {
                        AsyncHelper.FireAndForget(this.m_UniqueName, del, new object[] { onOff } );
                    } catch (Exception e) {
                        MTBOnOffChangedEvent -= del;
                        AsyncHelper.TraceEventException(e, MTBOnOffChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the OnOff changed event.
        /// </summary>
        /// <param name="onOff">New OnOff.</param>
        public void OnOnOffChanged(MTBOnOff onOff) {
            // OnOffChanged only fires on a real change. The caller must call this before writing
            // m_OnOff, as UpdateOnOff does.
            if (onOff == m_OnOff) { return; }
            this.OnOnOffChangedForced(onOff);
        }
        #endregion

        /// <summary>
        /// Does the SetOnOff command.
        /// </summary>
        /// <param name="onOff">New OnOff value.</param>
        /// <param name="mode">Set mode.</param>
        /// <param name="timeout">If mode syncron, the timeout in MS; -1 means forever.</param>
        /// <returns>True if call successful, else false.</returns>
        protected virtual bool SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout) {
            // The settle event is reset and the component is marked busy before sending, so that
            // an early acknowledgement on subcommand 3/131 in AnalyseMessage cannot be lost.
            this.m_SettledEvent.Reset();
            this.m_Device.UpdateComponentIsBusy(this.m_ID, BusyState.Busy);
            byte[] data = MTBTool.ConvertCan29Data((byte)this.m_CanID, (byte)((onOff == MTBOnOff.On) ? 1 : 0));
            if (!this.SendMessage(25, MTBCtrlConst.CAN29_DESTADDR_COMPONENT,
                (short)((m_IsLocked) ? 131 : 3) ,
                data)) {
                // On a send failure no acknowledgement will come, so the busy state is cleared
                // here to avoid leaving the component stuck in Settle.
                this.m_Device.UpdateComponentIsBusy(this.m_ID, BusyState.NotBusy);
                return false;
            }
            return this.DoSynchronous(mode, timeout);
        }

        /// <summary>
        /// Process a name changed event.
        /// </summary>
        /// <param name="name">New channel name.</param>
        private void OnNameChanged(string name) {
            // Names are compared with ordinal string equality, so no event is raised for an
            // unchanged name. A null name equals a null m_sName.
            if (name == m_sName) { return; }
            if (MTBNameChangedEvent != null) {
                foreach (MTBIncubationChannelNameChangedHandler del in MTBNameChangedEvent.GetInvocationList()) {
                    try {
                        AsyncHelper.FireAndForget(this.m_UniqueName, del, new object[] { name } );
                    } catch (Exception e) {
                        MTBNameChangedEvent -= del;
                        AsyncHelper.TraceEventException(e, MTBNameChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the OnOff value from hardware.
        /// </summary>
        /// <returns>New OnOff.</returns>
        protected virtual MTBOnOff ReadOnOff() {
            object msg; 
            byte[] pData = new byte[1] { (byte)this.m_CanID };
            if (!this.SendReadMessage(24, MTBCtrlConst.CAN29_DESTADDR_COMPONENT,
                3, pData, out msg, 0))
                return MTBOnOff.Off;
            // Byte 0 echoes the CAN ID, and byte 1 holds the state. Any non-zero value counts as
            // On, and a failed read reports Off.
            if ( ((byte[])msg)[1] == 0 ) { return MTBOnOff.Off; }
            return MTBOnOff.On;
        }

        /// <summary>Gets or sets the OnOff state.</summary>
        public MTBOnOff OnOff {
            get { return m_OnOff; }
            set { m_OnOff = value; }
        }

        /// <summary>
        /// Stores and processes the new OnOff.
        /// </summary>
        /// <param name="onOff">New OnOff.</param>
        protected void UpdateOnOff(MTBOnOff onOff) {
            // The change check runs against the old m_OnOff, so the event must be raised before
            // the field is assigned.
            this.OnOnOffChanged(onOff);
            m_OnOff = onOff;
        }

        /// <summary>Reads the Name value from hardware.</summary>
        protected virtual string ReadName() {
            object msg; 
            byte[] lData = MTBTool.ConvertCan29Data((byte)m_CanID);
            if (!this.SendReadMessage(24, MTBCtrlConst.CAN29_DESTADDR_COMPONENT,
                5, lData, out msg, 0))
                return string.Empty;
            // The name string starts after the CAN ID byte. A failed read yields an empty string,
            // which replaces the stored name and raises a name change.
            return MTBTool.ConvertCan29String((byte[])msg, 1); 
        }

        /// <summary>Gets the Name value.</summary>
        public string Name
        {
            get
            { 
                // While monitoring, the name is kept current by answers on subcommand 5. Otherwise
                // it is read from the hardware on each access.
                if (!this.IsMonitoring) 
                    this.UpdateName(this.ReadName());
                return m_sName;
            }
        }

        /// <summary>
        /// Stores the new Name value.
        /// </summary>
        /// <param name="name">New Name value.</param>
        private void UpdateName(string name)  {
            this.OnNameChanged(name);
            m_sName = name;
        }

        /// <summary>
        /// If a message is send on the CAN bus, the CANServer will call this
        /// function asynchronously.
        /// </summary>
        /// <param name="msgType">Type of message</param>
        /// <param name="destAddr">Destination CanNode address</param>
        /// <param name="sourceAddr">source CanNode address</param>
        /// <param name="cmdClass">37</param>
        /// <param name="cmdNr">CanCommand number (176 or 177 depends on message destination: 176 for controller, 177 for component)</param>
        /// <param name="cmdSubNr">CanSubcommand number</param>
        /// <param name="PID">Process ID</param>
        /// <param name="message">
        /// Additional data for the command, depending on the CanCommand. The datatype
        /// is an array of octets. If the data type is different or if the command has
        /// no data, then "message" is assigned to the value System.DBNull.Value.
        /// </param>
        protected override void AnalyseMessage(CZCom_MessageType msgType,
            short destAddr, short sourceAddr,  short cmdClass, short cmdNr,
            short cmdSubNr, short PID, object message)
        {
            byte[] data = null;
            if (message != System.DBNull.Value)
                data = (byte[])message;
            if (data == null || data.Length == 0) { return; }
            if ( (data[0] != m_CanID && data[0] != 0)
                || msgType != CZCom_MessageType.CZCom_MessageType_CAN29
                || sourceAddr != ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress
                || (cmdNr != 0xB0 && cmdNr != 0xB1) )
                return;
            // The filter is repeated before calling the base, so the base sensor's handling of
            // position (1) and target (2/130) only runs for messages meant for this channel.
            base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr,
                PID, message);

            switch (cmdClass) {
                case 7:
                    switch ( cmdSubNr ) {
                        case 3:
                            {
                                // Same rule as ReadOnOff: any non-zero state byte means On.
                                this.UpdateOnOff((data[1] > 0) ? MTBOnOff.On : MTBOnOff.Off);
                                break;
                            }
                        case 5:
                            {
                                this.UpdateName(MTBTool.ConvertCan29String(data, 1));
                                break;
                            }
                        case 16:
                            {
                                if (this.m_BasePeConComponent != null) {
                                    // Subcommand 16 carries a 32-bit status after the CAN ID byte,
                                    // handed to the PeCon component.
                                    this.m_BasePeConComponent.ProcessStatus(MTBTool.ConvertCan29Long(data, 1));
                                }
                                break;
                            }
                    }
                    break;
                case 9:
                    // Class 9 with subcommand 3 or 131 acknowledges SetOnOffCmd. It releases the
                    // waiter in DoSynchronous and clears the busy state.
                    if ( cmdSubNr == 3 || cmdSubNr == 131 ) {
                        this.m_SettledEvent.Set();
                        this.m_Device.UpdateComponentIsBusy(this.m_ID, BusyState.NotBusy);
                    }
                    break;
            }
        }

        /// <summary>
        /// This method starts the monitoring of the controller.
        /// It had to be called before setting properties.
        /// </summary>
        /// <param name="clientID">The client id for which monitoring should be started.</param>
        /// <returns>true if monitoring successfully started.</returns>
        public override bool StartMonitoring (string clientID) {
            if (!base.StartMonitoring(clientID)) {
                return false;
            }
            // The name and on/off state are read only after the base monitoring start succeeded,
            // so that their initial change events fire at most once each.
            UpdateName(this.ReadName());
            UpdateOnOff(this.ReadOnOff());
            return true;
        }

        /// <summary>Sets the OnOff state of the channel.</summary>
        /// <param name="onOff">OnOff value.</param>
        /// <param name="mode">Nosync("fire & forget") mode switches.</param>
        /// <param name="timeout">Timeout in milliseconds to wait for state Ok. If the timeout is exceeded an exception will be raised;-1 ~ no handling.</param>
        /// <returns>Success value</returns>
        /// <exception cref="MTBException" />
        public bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode, int timeout) {
            // All SetOnOff overloads require write access. The overloads without a client ID
            // reject any lock, while those with a client ID only reject locks held by another
            // client.
            if ((int)(m_Accessibility & MTBAccessibility.ReadWrite) == 0) {
                throw new MTBException(MTBResource.Instance.GetResString (
                    "errNotControllable"), MTBExceptionCode.NotSupported);
            }
            if (this.IsLocked) {
                throw new MTBException(MTBResource.Instance.GetResString ("errLocked"),
                                       MTBExceptionCode.NoAccess);
            }
            return this.SetOnOffCmd (onOff, mode, timeout);
        }

        /// <summary>Sets the OnOff state of the channel.</summary>
        /// <param name="onOff">OnOff value.</param>
        /// <param name="mode">Nosync("fire & forget") mode switches.</param>
        /// <returns>Success value</returns>
        /// <exception cref="MTBException" />
        public bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode) {
            if ((int)(m_Accessibility & MTBAccessibility.ReadWrite) == 0) {
                throw new MTBException(MTBResource.Instance.GetResString (
                    "errNotControllable"), MTBExceptionCode.NotSupported);
            }
            if (this.IsLocked) {
                throw new MTBException(MTBResource.Instance.GetResString ("errLocked"),
                                       MTBExceptionCode.NoAccess);
            }
            // A timeout of -1 means waiting forever in synchronous mode.
            return this.SetOnOffCmd (onOff, mode, -1);
        }

        /// <summary>Sets the OnOff state of the channel.</summary>
        /// <param name="clientID">ClientID for locked access.</param>
        /// <param name="onOff">OnOff value.</param>
        /// <param name="mode">Nosync("fire & forget") mode switches.</param>
        /// <param name="timeout">Timeout in milliseconds to wait for state Ok. If the timeout is exceeded an exception will be raised;-1 ~ no handling.</param>
        /// <returns>Success value</returns>
        /// <exception cref="MTBException" />
        public bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode,
            int timeout) {
            if ((int)(m_Accessibility & MTBAccessibility.ReadWrite) == 0) {
                throw new MTBException(MTBResource.Instance.GetResString (
                    "errNotControllable"), MTBExceptionCode.NotSupported);
            }
            if (this.IsLockedForOtherClient (clientID)) {
                throw new MTBException(MTBResource.Instance.GetResString ("errWrongLockingID"),
                    MTBExceptionCode.WrongLockingID);
            }
            return this.SetOnOffCmd (onOff, mode, timeout);
        }

        /// <summary>Sets the OnOff state of the channel.</summary>
        /// <param name="clientID">ClientID for locked access.</param>
        /// <param name="onOff">OnOff value.</param>
        /// <param name="mode">Nosync("fire & forget") mode switches.</param>
        /// <returns>Success value</returns>
        /// <exception cref="MTBException" />
        public bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode) {
            if ((int)(m_Accessibility & MTBAccessibility.ReadWrite) == 0) {
                throw new MTBException(MTBResource.Instance.GetResString (
                    "errNotControllable"), MTBExceptionCode.NotSupported);
            }
            if (this.IsLockedForOtherClient (clientID)) {
                throw new MTBException(MTBResource.Instance.GetResString ("errWrongLockingID"),
                                       MTBExceptionCode.WrongLockingID);
            }
            return this.SetOnOffCmd (onOff, mode, -1);
        }

        /// <summary>Gets the current OnOff state of the channel.</summary>
        /// <returns>OnOff value</returns>
        /// <exception cref="MTBException" />
        public MTBOnOff GetOnOff() {
            // Even reading the state requires write accessibility here, the same as SetOnOff.
            if ((int)(m_Accessibility & MTBAccessibility.ReadWrite) == 0) {
                throw new MTBException(MTBResource.Instance.GetResString (
                    "errNotControllable"), MTBExceptionCode.NotSupported);
            }
            // When not monitoring, the state is read from the hardware. While monitoring, the
            // cached value is kept current by class 7 subcommand 3 answers.
            if (!this.IsMonitoring) {
                this.UpdateOnOff(this.ReadOnOff());
            }
            return m_OnOff;
        }
    }

    /// <summary>
    /// MTB controller class for PeCon IncubationCalibrationSensor.
    /// </summary>
    public class MTBCtrlIncubationCalibrationSensorPeCon: MTBCtrlIncubationSensorPeCon, IMTBIncubationCalibrationSensor {
        /// <summary>
        /// MTBCtrlIncubationCalibrationSensorPeCon Constructor
        /// </summary>
        /// <param name="device">the device of the controller</param>
        public MTBCtrlIncubationCalibrationSensorPeCon(MTBCtrlDevice device): base(device) {
        }

        /// <summary>
        /// If a message is send on the CAN bus, the CANServer will call this
        /// function asynchronously.
        /// </summary>
        /// <param name="msgType">Type of message</param>
        /// <param name="destAddr">Destination CanNode address</param>
        /// <param name="sourceAddr">source CanNode address</param>
        /// <param name="cmdClass">37</param>
        /// <param name="cmdNr">CanCommand number (176 or 177 depends on message destination: 176 for controller, 177 for component)</param>
        /// <param name="cmdSubNr">CanSubcommand number</param>
        /// <param name="PID">Process ID</param>
        /// <param name="message">
        /// Additional data for the command, depending on the CanCommand. The datatype
        /// is an array of octets. If the data type is different or if the command has
        /// no data, then "message" is assigned to the value System.DBNull.Value.
        /// </param>
        protected override void AnalyseMessage(CZCom_MessageType msgType,
            short destAddr, short sourceAddr,  short cmdClass, short cmdNr,
            short cmdSubNr, short PID, object message)  {
            byte[] data = null;
            if (message != System.DBNull.Value)
                data = (byte[])message;
            if (data == null || data.Length == 0) { return; }
            if ( (data[0] != m_CanID && data[0] != 0)
                || msgType != CZCom_MessageType.CZCom_MessageType_CAN29
                || sourceAddr != ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress
                || (cmdNr != 0xB0 && cmdNr != 0xB1) )
                return;

            // The calibration value arrives only on subcommand 32. It bypasses the base handler,
            // so position and target answers on 1 and 2 are not processed for this sensor.
            if ( cmdClass == 7 &&
                cmdSubNr == 32 ) {
                short pos = MTBTool.ConvertCan29Short(data, 1);
                this.UpdatePosition(pos);
            }
        }

        /// <summary>
        /// Determines whether the device is available.
        /// </summary>
        /// <returns>True if the device is available.</returns>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware()) {
                return false;
            }
            // ApplicationVersion is turned into an integer firmware number with three decimal
            // places. For example, 0.902 rounds to 0.902 and times 1000 gives 902. Rounding first
            // keeps a value like 0.90199999 from truncating to 901.
            double deviceFirmwareVersion = Math.Round(m_Device.ApplicationVersion, 3) * 1000;
            // The version check runs after base.InitFromHardware. Positions read during that call,
            // including any from StartMonitoring, were therefore judged against the default error
            // values of 4097 and 4096.
            if ((int)deviceFirmwareVersion <= 902) {
                // The error values are different in the 0.9.02 firmware
                this.m_SensorNotAvailableValue = -1;                // -1
                this.m_SensorErrorValue = -2;                       // -2
            }
            return true;
        }

        /// <summary>
        /// Gets the current position of the specified component. Use MTBCodAccess.EcaReadStatus
        /// to read the actual hardware status. If only the buffered status is needed (max. 100 MSec.),
        /// use MTBCodAccess.EcaAttributes.
        /// </summary>
        /// <returns>the position of the component.</returns>
        public override int ReadPosition() {
            object msg;
            byte[] pData = new byte[1] { (byte)m_CanID };
            // The calibration value is read from the controller address rather than the component
            // address, with subcommand 32.
            if (!this.SendReadMessage(24, MTBCtrlConst.CAN29_DESTADDR_CONTROLLER,
                32, pData, out msg, 0))
                return -1;
            return MTBTool.ConvertCan29Short((byte[])msg, 1);
        }

        /// <summary>
        /// Gets the target position of the specified component.
        /// </summary>
        /// <returns>the target position of the component.</returns>
        public override int ReadTargetPosition() {
            // This sensor has no target, and -1 is returned for it unconditionally.
            return -1;
        }
    }

    /// <summary>
    /// MTB controller class for PeCon IncubationHumiditySensor.
    /// </summary>
    public class MTBCtrlIncubationHumiditySensorPeCon: MTBCtrlIncubationChannelPeCon, IMTBIncubationHumiditySensor {
        /// <summary>
        /// MTBCtrlIncubationHumiditySensorPeCon Constructor
        /// </summary>
        /// <param name="device">the device of the controller</param>
        public MTBCtrlIncubationHumiditySensorPeCon(MTBCtrlDevice device): base(device) {
        }

        /// <summary>
        /// If a message is send on the CAN bus, the CANServer will call this
        /// function asynchronously.
        /// </summary>
        /// <param name="msgType">Type of message</param>
        /// <param name="destAddr">Destination CanNode address</param>
        /// <param name="sourceAddr">source CanNode address</param>
        /// <param name="cmdClass">37</param>
        /// <param name="cmdNr">CanCommand number (176 or 177 depends on message destination: 176 for controller, 177 for component)</param>
        /// <param name="cmdSubNr">CanSubcommand number</param>
        /// <param name="PID">Process ID</param>
        /// <param name="message">
        /// Additional data for the command, depending on the CanCommand. The datatype
        /// is an array of octets. If the data type is different or if the command has
        /// no data, then "message" is assigned to the value System.DBNull.Value.
        /// </param>
        protected override void AnalyseMessage(CZCom_MessageType msgType,
            short destAddr, short sourceAddr,  short cmdClass, short cmdNr,
            short cmdSubNr, short PID, object message)
        {
            byte[] data = null;
            if (message != System.DBNull.Value)
                data = (byte[])message;
            if (data == null || data.Length == 0) { return; }
            if ( (data[0] != m_CanID && data[0] != 0)
                || msgType != CZCom_MessageType.CZCom_MessageType_CAN29
                || sourceAddr != ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress
                || (cmdNr != 0xB0 && cmdNr != 0xB1) )
                return;

            // The base channel handler is not called, so only subcommands 33 (value) and 34
            // (on/off) and the class 9 acknowledgement for 34 apply to humidity.
            switch (cmdClass) {
                case 7:
                    switch ( cmdSubNr ) {
                        case 33:
                            {
                                short pos = MTBTool.ConvertCan29Short(data, 1);
                                this.UpdatePosition(pos);
                                break;
                            }
                        case 34:
                            {
                                this.UpdateOnOff((data[1] > 0) ? MTBOnOff.On : MTBOnOff.Off);
                                break;
                            }
                    }
                    break;
                case 9:
                    if ( cmdSubNr == 34 ) {
                        this.m_SettledEvent.Set();
                        this.m_Device.UpdateComponentIsBusy(this.m_ID, BusyState.NotBusy);
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets the current position of the specified component. Use MTBCodAccess.EcaReadStatus
        /// to read the actual hardware status. If only the buffered status is needed (max. 100 MSec.),
        /// use MTBCodAccess.EcaAttributes.
        /// </summary>
        /// <returns>the position of the component.</returns>
        public override int ReadPosition() {
            object msg;
            byte[] pData = new byte[1] { (byte)m_CanID };
            if (!this.SendReadMessage(24, MTBCtrlConst.CAN29_DESTADDR_CONTROLLER,
                33, pData, out msg, 0))
                return -1;
            return MTBTool.ConvertCan29Short((byte[])msg, 1);
        }

        /// <summary>
        /// Gets the target position of the specified component.
        /// </summary>
        /// <returns>the target position of the component.</returns>
        public override int ReadTargetPosition() {
            return -1;
        }

        /// <summary>
        /// Does the SetOnOff command.
        /// </summary>
        /// <param name="onOff">New OnOff value.</param>
        /// <param name="mode">Set mode.</param>
        /// <param name="timeout">If mode syncron, the timeout in MS; -1 means forever.</param>
        /// <returns>True if call successful, else false.</returns>
        protected override bool SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout) {
            this.m_SettledEvent.Reset();
            this.m_Device.UpdateComponentIsBusy(this.m_ID, BusyState.Busy);
            byte[] data = MTBTool.ConvertCan29Data((byte)this.m_CanID, (byte)((onOff == MTBOnOff.On) ? 1 : 0));
            // Humidity on/off goes to the controller address with subcommand 34. There is no
            // separate locked variant, unlike the generic channel.
            if (!this.SendMessage(25, MTBCtrlConst.CAN29_DESTADDR_CONTROLLER,
                34 ,
                data)) {
                this.m_Device.UpdateComponentIsBusy(this.m_ID, BusyState.NotBusy);
                return false;
            }
            return this.DoSynchronous(mode, timeout);
        }

        /// <summary>
        /// Reads the OnOff value from hardware.
        /// </summary>
        /// <returns>New OnOff.</returns>
        protected override MTBOnOff ReadOnOff() {
            object msg;
            byte[] pData = new byte[1] { (byte)this.m_CanID };
            if (!this.SendReadMessage(24, MTBCtrlConst.CAN29_DESTADDR_CONTROLLER,
                34, pData, out msg, 0))
                return MTBOnOff.Off;
            if ( ((byte[])msg)[1] == 0 ) { return MTBOnOff.Off; }
            return MTBOnOff.On;
        }

        /// <summary>
        /// Reads the Name value from the MTBCtrlIncubationHumiditySensorPeCon class.
        /// Has to be read from global class, because the hardware has no description/infotext/name.
        /// </summary>
        protected override string ReadName() {
            // The stored name is returned, so UpdateName never sees a change and raises no name
            // event for this sensor.
            return m_sName;
        }
    }

    /// <summary>
    /// MTB controller class for PeCon IncubationTemperatureChannel.
    /// </summary>
    public class MTBCtrlIncubationTemperatureChannelPeCon: MTBCtrlIncubationChannelPeCon, IMTBIncubationTemperatureChannel {
        /// <summary>
        /// MTBCtrlIncubationTemperatureChannelPeCon Constructor
        /// </summary>
        /// <param name="device">the device of the controller</param>
        public MTBCtrlIncubationTemperatureChannelPeCon(MTBCtrlDevice device): base(device) {
        }

        /// <summary>
        /// Determines whether the device is available.
        /// </summary>
        /// <returns>True if the device is available.</returns>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware()) {
                return false;
            }

            // Same conversion as in the calibration sensor: a version of 0.902 gives 902, so any
            // firmware up to and including that uses -1 and -2 as the sensor codes.
            double deviceFirmwareVersion = Math.Round(m_Device.ApplicationVersion, 3) * 1000;
            // The error values are different in the 0.9.02 firmware
            if ((int)deviceFirmwareVersion <= 902) {
                this.m_SensorNotAvailableValue = -1;                // -1
                this.m_SensorErrorValue = -2;                       // -2
            }
            return true;
        }
    }

    /// <summary>
    /// MTB controller class for PeCon IncubationCO2Channel.
    /// </summary>
    public class MTBCtrlIncubationCO2ChannelPeCon: MTBCtrlIncubationChannelPeCon, IMTBIncubationCO2Channel {
        /// <summary>Saturation type of the channel</summary>
        protected MTBSaturationType m_SaturationType;

        /// <summary>
        /// MTBCtrlIncubationCO2ChannelPeCon Constructor
        /// </summary>
        /// <param name="device">the device of the controller</param>
        public MTBCtrlIncubationCO2ChannelPeCon(MTBCtrlDevice device): base(device) {
            this.m_SaturationType = MTBSaturationType.Normal;
            // The CO2 channel starts as available. Its UpdatePosition never clears this flag.
            this.m_SensorIsAvailable = true;
        }

        #region Events

        /// <summary>
        /// Event raised when the incubation channel saturation changed.
        /// </summary>
        public event MTBIncubationCO2SaturationChangedHandler MTBSaturationChangedEvent;
        
        /// <summary>
        /// Raises the saturation changed event.
        /// </summary>
        /// <param name="saturationType">New incubation channel saturation type</param>
        public void OnSaturationTypeChanged(MTBSaturationType saturationType) {
            if (saturationType == m_SaturationType) { return; }
            if (MTBSaturationChangedEvent != null) {
                foreach (MTBIncubationCO2SaturationChangedHandler del in MTBSaturationChangedEvent.GetInvocationList()) {
                    try {
                        AsyncHelper.FireAndForget(this.m_UniqueName, del, new object[] { saturationType } );
                    } catch (Exception e) {
                        MTBSaturationChangedEvent -= del;
                        AsyncHelper.TraceEventException(e, MTBSaturationChangedEvent);
                    }
                }
            }
        }
        #endregion

        /// <summary>Reads the saturation value from hardware.</summary>
        protected virtual MTBSaturationType ReadSaturationType() {
            // The saturation type is derived from the position, and UpdatePosition sets it as a
            // side effect of this read.
            this.UpdatePosition(this.ReadPosition ());
            return this.m_SaturationType;
        }

        /// <summary>The current saturation state.</summary>
        public MTBSaturationType SaturationType {
            get { return m_SaturationType;  }
            set { m_SaturationType = value; }
        }
        
        /// <summary>
        /// Processes the new position.
        /// </summary>
        /// <param name="position">New position.</param>
        public override void UpdatePosition(int position) {
            // Neither special value reaches the error checks in the base UpdatePosition. Purge and
            // overdose only change the saturation type and keep the last stored position, and the
            // sensor-available flag is not touched.
            if (position == 500) {
                this.OnSaturationTypeChanged(MTBSaturationType.Purge);
                this.m_SaturationType = MTBSaturationType.Purge;
                return;
          }
          if ((position & 0xFFFF) == 65036) {
                this.OnSaturationTypeChanged(MTBSaturationType.Overdose);
                this.m_SaturationType = MTBSaturationType.Overdose;
                return;
          }
            // Any other value counts as Normal saturation and is then stored as the position. The
            // event is raised before the field is written, because OnSaturationTypeChanged
            // compares against the old m_SaturationType.
            this.OnSaturationTypeChanged(MTBSaturationType.Normal);
          this.m_SaturationType = MTBSaturationType.Normal;

            // The base UpdatePosition is bypassed here, so the sensor error and not-available
            // values get no special handling for this channel and are stored as a plain position.
            this.OnPositionChanged(position);
            m_Position = position;
        }

        #region IMTBIncubationCO2Channel Members

        /// <summary>Gets the channel saturation state.</summary>
        /// <exception cref="MTBException"/>
        public MTBSaturationType Saturation {
            get {
                if ((int)(m_Accessibility & MTBAccessibility.ReadWrite) == 0) {
                    throw new MTBException(MTBResource.Instance.GetResString (
                        "errNotControllable"), MTBExceptionCode.NotSupported);
                }
                if (!this.IsMonitoring) {
                    MTBSaturationType st = this.ReadSaturationType();
                    // ReadSaturationType has already stored the new type through UpdatePosition,
                    // so this comparison finds no change and raises no second event.
                    this.OnSaturationTypeChanged(st);
                    this.m_SaturationType = st;
                }
                return this.m_SaturationType;
            }
        }
        #endregion
    }

    /// <summary>
    /// MTB controller class for PeCon IncubationAirHeaterChannel.
    /// </summary>
    public class MTBCtrlIncubationAirHeaterChannelPeCon: MTBCtrlIncubationChannelPeCon, IMTBIncubationAirHeaterChannel {
        /// <summary>
        /// MTBCtrlIncubationAirHeaterChannelPeCon Constructor
        /// </summary>
        /// <param name="device">the device of the controller</param>
        public MTBCtrlIncubationAirHeaterChannelPeCon(MTBCtrlDevice device): base(device) {
        }

        /// <summary>
        /// Determines whether the device is available.
        /// </summary>
        /// <returns>True if the device is available.</returns>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware()) {
                return false;
            }

            double deviceFirmwareVersion = Math.Round(m_Device.ApplicationVersion, 3) * 1000;
            // With the same conversion, only versions at or below 0.001 (a result of 1) switch to
            // the -1 and -2 codes.
            if ((int)deviceFirmwareVersion <= 1) {
                // The error values are different in the 0.001 firmware
                this.m_SensorNotAvailableValue = -1;
                this.m_SensorErrorValue = -2;
            }
            return true;
        }
    }

    /// <summary>
    /// MTB controller class for PeCon IncubationO2Channel.
    /// </summary>
    public class MTBCtrlIncubationO2ChannelPeCon: MTBCtrlIncubationChannelPeCon, IMTBIncubationO2Channel {
        /// <summary>
        /// If true, after hardware reset the oxygen percentage is displayed with "-" 
        /// instead of 0% for the first minutes
        /// </summary>
        protected bool m_CheckWarmingUp;

        /// <summary>
        /// MTBCtrlIncubationO2ChannelPeCon Constructor
        /// </summary>
        /// <param name="device">the device of the controller</param>
        public MTBCtrlIncubationO2ChannelPeCon(MTBCtrlDevice device): base(device) {
        }

        /// <summary>
        /// Determines whether the device is available.
        /// </summary>
        /// <returns>True if the device is available.</returns>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware()) {
                return false;
            }

            // For example, version 0.902 gives 902, which enables the warming-up check. Version
            // 0.901 gives 901, which leaves it off.
            double deviceFirmwareVersion = Math.Round(m_Device.ApplicationVersion, 3) * 1000;
            if ((int)deviceFirmwareVersion > 901) {
                this.m_CheckWarmingUp = true;
            }
            return true;
        }

        /// <summary>
        /// Processes the new position.
        /// </summary>
        /// <param name="position">New position.</param>
        public override void UpdatePosition(int position) {
            // Has the O2 channel currently only the warming up state error value?
            // In this version it ist no real error, it's a display of sensor warming up.
            if (position == 4099 && m_CheckWarmingUp) {
                this.OnSensorAvailableChanged(false);
                this.m_SensorIsAvailable = false;
                return;
            }
            // The base UpdatePosition checks the error values again and raises the
            // available-changed event a second time with the same value. Error values are left
            // to the base, so no false 'available' event is raised for them.
            if (position != this.m_SensorErrorValue && position != this.m_SensorNotAvailableValue) {
                this.OnSensorAvailableChanged(true);
                this.m_SensorIsAvailable = true;
            }
            // On a warming-up value the method returns early, so the last position stays unchanged
            // while the sensor reports unavailable.
            base.UpdatePosition(position);
        }
    }
}
