using System;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;
using System.Threading;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// MTBCtrlChanger.
    /// </summary>
    public class MTBCtrlChanger : MTBCtrlComponent, IMTBChanger
    { 
	    /// <summary>
	    /// Constructor.
        /// </summary>
        /// <param name="device">Parent device.</param>
	    public MTBCtrlChanger(MTBCtrlDevice device) : base(device)
	    {
            // A max position of -1 means NumberOfPositions has not yet been read from XML.
            m_MaxPosition = -1;
            m_Trigger = null;
            m_AvailableTriggerModes = 0;

            // SETPOSITION accepts the Execute and Wait command modes.
            m_AvailableCmdSetModes["SETPOSITION"] = MTBCmdSetModes.Execute | MTBCmdSetModes.Wait;
        }

        #region MTBBase event forwarding

        /// <summary>
        /// On position changed.
        /// </summary>
        /// <param name="position">Position.</param>
        public override void OnPositionChanged(int position)
		{
            // An unchanged position raises no event. This method never writes m_Position, so the
            // caller has to update it.
            if (position == m_Position)
            {
                return;
            }

            // Invoke event
            if (MTBPositionChangedEvent != null)
            {
                // Build a list of all event receiver
                Delegate[] delegates = MTBPositionChangedEvent.GetInvocationList();
                // Let target invoke its event function in its own context.
                foreach (MTBChangerPositionChangedHandler handler in delegates)
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { (short)position });
                    }
                    catch (Exception ex)
                    {
                        MTBPositionChangedEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBPositionChangedEvent);
                    }
                }
            }
        }


        /// <summary>
        /// On target position changed.
        /// </summary>
        /// <param name="targetPosition">Target postion.</param>
        public virtual void OnTargetPositionChanged(short targetPosition)
        {
            // A new target clears the settled state. m_SettledPosition is set to int.MinValue so
            // that any following settle counts as new.
            m_SettledEvent.Reset();
            m_SettledPosition = int.MinValue;
            // The component is forced busy until the move settles.
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.BusyForced);

            // Invoke event
            if (MTBTargetPositionChangedEvent != null)
            {
                // Build a list of all event receiver
                Delegate[] delegates = MTBTargetPositionChangedEvent.GetInvocationList();
                // Let target invoke its event function in its own context.
                foreach (MTBChangerTargetPositionChangedHandler handler in delegates)
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { targetPosition });
                        // Only handlers whose target is a remoting proxy are checked here; if the
                        // check throws, the catch then drops that handler.
                        if (RemotingServices.IsTransparentProxy(handler.Target))
                        {
                            RemotingServices.GetObjRefForProxy((MarshalByRefObject)handler.Target);
                        }
                    }
                    catch (Exception ex)
                    {
                        MTBTargetPositionChangedEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBTargetPositionChangedEvent);
                    }
                }
            }
        }


        /// <summary>
        /// On position settled.
        /// </summary>
        /// <param name="position">Position.</param>
        public override void OnPositionSettled(int position)
        {
            // A settle ends the pending move, so the target is cleared to int.MinValue.
            m_TargetPosition = int.MinValue;

            // When the position matches the one already settled, the cleared target stays cleared
            // but no settled event is raised.
            if (position == m_SettledPosition)
            {
                return;
            }

            // Invoke event
            if (MTBPositionSettledEvent != null)
            {
                // Build a list of all event receiver
                Delegate[] delegates = MTBPositionSettledEvent.GetInvocationList();
                // Let target invoke its event function in its own context.
                foreach (MTBChangerPositionSettledHandler handler in delegates)
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { (short)position });
                    }
                    catch (Exception ex)
                    {
                        MTBPositionSettledEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBPositionSettledEvent);
                    }
                }
            }
        }

        /// <summary>
        /// On element configuration changed.
        /// </summary>
        public void OnElementConfigurationChanged()
        {
            // Invoke event
            if (MTBElementConfigurationChangedEvent != null)
            {
                // Build a list of all event receiver
                Delegate[] delegates = MTBElementConfigurationChangedEvent.GetInvocationList();
                // Each subscriber gets its own wait handle, so the configuration change is
                // acknowledged before the elements are swapped.
                ManualResetEvent[] events = new ManualResetEvent[delegates.Length];
                int n = 0;

                foreach(Delegate d in delegates)
                {
                    MTBChangerElementConfigurationChangedHandler handler = (MTBChangerElementConfigurationChangedHandler)d;
                    ManualResetEvent ev = new ManualResetEvent(false);
                    AsyncHelper.FireAcknowledge(handler, ev);
                    events[n++]=ev;
                }
                // Wait for all acknowledges
                WaitHandle.WaitAll(events,4000,false);
                for (int i=0;i<events.Length;i++)
                {
                    events[i].Close();
                }
            }
        }

        /// <summary>
        /// On element configuration finished.
        /// </summary>
        public void OnElementConfigurationFinished()
        {
            // Invoke event
            if (MTBElementConfigurationFinishedEvent != null)
            {
                // Build a list of all event receiver
                Delegate[] delegates = MTBElementConfigurationFinishedEvent.GetInvocationList();
                // Let target invoke its event function in its own context.
                foreach (MTBChangerElementConfigurationFinishedHandler handler in delegates)
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { });
                    }
                    catch (Exception ex)
                    {
                        MTBElementConfigurationFinishedEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBElementConfigurationFinishedEvent);
                    }
                }
            }
        }

        #endregion

        #region MicCOntrol MTBChanger semantic

        /// <summary>
        /// Read current position from hardware.
        /// </summary>
        public virtual int ReadPosition()
        {
            // Motorized changers give -1 here and leave reading the hardware to subclasses. Only
            // unmotorized ones return the cached position.
            if (m_Motorization != MTBMotorization.None)
            {
                return -1;
            }
            return m_Position;
	    }

	    /// <summary>
	    /// Move device to the given position. The device moved either 
	    /// motorized or has to be moved manual into position.
	    /// </summary>
        /// <param name="position">Move to position.</param>
        /// <param name="mode">Move mode.</param>
        /// <param name="timeout">Command timeout [ms].</param>
	    protected virtual bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
	    {
		    bool result = false;

		    switch(m_Motorization)
		    {
			    case MTBMotorization.None:
				    if (position != m_Position)
				    {
					    // An unmotorized changer is moved by hand, so the requested position is
					    // taken as both reached and settled at once. The result stays false.
					    UpdatePosition(position);
                        UpdateSettled(position);
				    }
				    break;
			    case MTBMotorization.MotorNonTurret:
				    // A changer with a motor that is not a turret cannot be set through this
				    // method.
				    throw new MTBException(MTBResource.Instance.GetResString("errPositionSet"), MTBExceptionCode.CannotExecute);
			    case MTBMotorization.MotorTurret:
			    default:
				    // Motorized turrets return true here and nothing is moved; an override is
				    // expected to send the command.
				    result = true;
				    break;
		    }
            return result;
	    }

        #endregion

        #region MTBCtrlComponent implementation

        /// <summary>
        /// Create changer element from XML node.
        /// </summary>
        /// <param name="elementPosition">Element position.</param>
        /// <param name="elementNode">Element XML node.</param>
        public MTBCtrlChangerElement CreateElementFromXML(int elementPosition, XmlNode elementNode)
        {
            try
            {
                // A null node gives null rather than an error.
                if (elementNode == null)
                {
                    return null;
                }

                // Build element class type.
                // Class definition is in class element content.
                string classtype = elementNode.Attributes["Class"].InnerXml;
                object[] args = new object[] {this, elementPosition};
                // The element class is resolved by name in this namespace. The version is taken
                // from the entry assembly, so classes must ship in an assembly with that same
                // version. Every failure is wrapped as ElementChange.
                MTBCtrlChangerElement elem = (MTBCtrlChangerElement)Activator.CreateInstance(Type.GetType(string.Format("ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488", classtype, Assembly.GetEntryAssembly().GetName().Version), true), args);

                // Init from XML
                elem.InitFromXML(elementNode, null);

                // Init position
                elem.Position = elementPosition;

                return elem;
            }
            catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errElementChange"), MTBExceptionCode.ElementChange, ex,
                    new object[] { elementPosition });
            }
        }

        /// <summary>
        /// On element changed.
        /// </summary>
        /// <param name="elem">Changer element.</param>
        /// <param name="enableEvents">Event handling.</param>
        public virtual void OnElementChanged(MTBCtrlChangerElement elem, bool enableEvents)
        {
            if (elem == null)
            {
                return;
            }

	        // Generate event that configuration will change
            if (enableEvents)
            {
                // The changed event waits for subscriber acknowledgements before the old element
                // is disposed, so clients do not touch a released element.
                OnElementConfigurationChanged();
            }

            // Release old one
            m_Elements[elem.Position].Dispose();
            // Set new one
            m_Elements[elem.Position] = elem;

            // Generate event that configuration has changed
            if (enableEvents)
            {
                OnElementConfigurationFinished();
            }
	    }

        /// <summary>
        /// Create trigger object.
        /// </summary>
        protected virtual bool CreateTrigger()
        {
            return false;
        }

        /// <summary>
        /// Initialize from configuration file.
        /// </summary>
        /// <param name="node">XML config data.</param>
        /// <param name="toCompare">Other information.</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
            {
                return;
            }
            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML");
            }
            base.InitFromXML(node, toCompare);

            MTBCtrlChanger comp = null;
            if (toCompare != null)
            {
                comp = (MTBCtrlChanger)toCompare;
            }

            try
            {
                XmlNode n = node["NumberOfPositions"];
                string str = n.InnerXml;
                // The slot array has exactly NumberOfPositions entries, for example 6 positions
                // give indices 0 to 5. Slots the XML does not fill stay null.
                m_MaxPosition = Int16.Parse(str);
                m_Elements = new MTBCtrlChangerElement[m_MaxPosition];

                object[] args = new object[] { m_Device.SimulationDevice, CanID.ToString(), ((int)m_Motorization).ToString(), m_MaxPosition };
                InitSimulationComponent(node, args);

                n = node["TriggerModes"];
                if (n != null)
                {
                    // Trailing spaces and commas are trimmed so that a flags list such as "A, B,"
                    // still parses.
                    m_AvailableTriggerModes = (MTBTriggerMode)Enum.Parse(typeof(MTBTriggerMode), (n.InnerXml).TrimEnd(new char[] { ' ', ',' }));
                }
            }
            catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex,
                    new object[] { "Changer \"" + Name + "\"" });
            }

            // Read all changer elements in parent tag
            XmlNode parent = node["ChangerElements"];
            if (parent != null)
            {
                XmlNodeList nodelist = parent.SelectNodes("Element");
                foreach (XmlNode element in nodelist)
                {
                    try
                    {
                        // Element class definition is in tag Class
                        string classtype = element.Attributes["Class"].InnerXml;
                        // Init device
                        object[] args = new object[] { this, 0 };
                        // Elements are created with slot 0; their actual slot comes from
                        // elem.Position once InitFromXML has run.
                        MTBCtrlChangerElement elem = (MTBCtrlChangerElement)Activator.CreateInstance(Type.GetType(string.Format("ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488", classtype, Assembly.GetEntryAssembly().GetName().Version), true), args);

                        MTBCtrlChangerElement old = null;
                        // Find old element
                        if (toCompare != null)
                        {
                            // Compare mode looks up the old element by the XML Position attribute,
                            // while the new element is stored under elem.Position. The two have to
                            // agree.
                            int position = Int32.Parse(element.Attributes["Position"].InnerXml);
                            old = comp.m_Elements[position];
                            // A new device is available
                            if (old == null)
                            {
                                // An empty old slot means new hardware, which marks the whole
                                // changer as changed.
                                ConfigurationHasChanged = true;
                            }
                        }

                        // Init from XML
                        elem.InitFromXML(element, old);
                        // Set slot
                        m_Elements[elem.Position] = elem;
                    }
                    catch (Exception ex)
                    {
                        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex,
                            new object[] { "ChangerElements \"" + Name + "\"" });
                    }
                }
            }

            // Check if changer elements has changed
            if (toCompare != null && ConfigurationHasChanged==false)
            {
                if (ConfigurationHasChanged == false)
                {
                    bool changed = false;

                    // Every slot must be filled here; a null slot throws.
                    for (int i = 0; i < m_Elements.Length; i++)
                    {
                        if (m_Elements[i].ConfigurationHasChanged == true)
                        {
                            changed = true;
                            break;
                        }
                    }

                    if (changed == true)
                    {
                        // Element configuration has changed
                        comp.OnElementConfigurationChanged();
                        // Dispose old elements
                        foreach (MTBCtrlChangerElement elem in comp.m_Elements)
                        {
                            elem.Dispose();
                        }
                        // Store new elements
                        m_Elements.CopyTo(comp.m_Elements,0);
                        // Element configuration has finished
                        comp.OnElementConfigurationFinished();
                    }
                }
		    }

            // Init position
            if (m_Motorization == MTBMotorization.None)
            {
                // An unmotorized changer starts at position 1, the first slot, because positions
                // are one-based.
                m_Position = 1;
            }
        }


        /// <summary>
        /// Initialize object.
        /// </summary>
        public override void Init()
        {
            base.Init();
            try
            {
                foreach (MTBCtrlChangerElement elem in m_Elements)
                {
                    elem.Init();
                }
            }
            catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errInitChangerElements"), MTBExceptionCode.ErrConfigFile, ex,
                    new object[] { Name });
            }
        }


        /// <summary>
        /// Init from hardware.
        /// </summary>
        public override bool InitFromHardware()
        {
            // Init base
            if (!base.InitFromHardware())
            {
                return false;
            }

            // Check if a trigger is available
            if ((int)m_AvailableTriggerModes > 0)
            {
                // Create trigger object ?
                if (CreateTrigger())
                {
                    // Set available modes
                    m_Trigger.AvailableTriggerModes = m_AvailableTriggerModes;
                    // Init from hardware
                    m_Trigger.InitFromHardware();
                }
            }
            return true;
        }

        #endregion

        #region IMTBChanger Member
        /// <summary>
        /// Get position.
        /// </summary>
		public short Position
        {
            get
            {
                // Bits 0x06 of the accessibility mark a readable or controllable changer. Without
                // monitoring no position events arrive, so the position is re-read on each access.
                if (((int)m_Accessibility & 0x06) > 0 && !IsMonitoring)
                {
                    UpdatePosition(ReadPosition());
                }
                return (short)m_Position;
	        }
        }

        /// <summary>
        /// Get min position.
        /// </summary>
		public short MinPosition
	    {
		    get
            {
			    // Positions are one-based; slot indices start at 0.
			    return 1;
            }
	    }

	    /// <summary>
	    /// Get max position.
	    /// </summary>
        public short MaxPosition
	    {
		    get
            {
			    return m_MaxPosition;
            }
	    }

	    /// <summary>
	    /// Get number of slots in the changer (objectivchanger, .....). Indices start always with 0.
	    /// </summary>
        /// <returns>Number of slots</returns>
		public int GetElementCount()
	    {
		    return m_Elements.Length;
	    }

	    /// <summary>
	    /// Get element at slot position.
	    /// </summary>
	    /// <param name="n">Slot number.</param>
	    /// <returns>Changer element.</returns>
	    public IMTBChangerElement GetElement(int n)
	    {
		    return m_Elements[n];
	    }

        /// <summary>
        /// Set position.
        /// </summary>
        /// <param name="position">Member of synoptic switch position.</param>
        /// <param name="mode">Mode of moving into position.</param>
        /// <param name="timeout">Timeout in [ms].</param>
        /// <returns>True if the command is immediate finished, false if the 
        /// command is pending.</returns>
	    public virtual bool SetPosition(short position, MTBCmdSetModes mode, int timeout)
	    {
		    // A changer without the 0x06 accessibility bits refuses every set request.
		    if (((int)m_Accessibility & 0x06) == 0)
		    {
			    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), 
				    MTBExceptionCode.NotControllable);
		    }

		    // Without a client ID, any active lock blocks the call, even one this caller holds.
		    if (IsLocked)
		    {
			    throw new MTBException(MTBResource.Instance.GetResString("errLocked"), 
				    MTBExceptionCode.Locked);
		    }

            return SetPositionCmd(position, mode, timeout);
	    }

        /// <summary>
        /// Set position.
        /// </summary>
        /// <param name="position">Member of synoptic switch position.</param>
        /// <param name="mode">Mode of moving into position.</param>
		/// <returns>True if the command is immediate finished, false if the 
        /// command is pending.</returns>
	    public virtual bool SetPosition(short position, MTBCmdSetModes mode)
	    {
		    if (((int)m_Accessibility & 0x06) == 0)
		    {
			    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), 
				    MTBExceptionCode.NotControllable);
		    }

		    if (IsLocked)
		    {
			    throw new MTBException(MTBResource.Instance.GetResString("errLocked"), 
				    MTBExceptionCode.Locked);
		    }

            // Passing -1 as the timeout means no timeout was given.
            return SetPositionCmd(position, mode, -1);
	    }

        /// <summary>
        /// Set position.
        /// </summary>
        /// <param name="clientID">Client ID.</param>
        /// <param name="position">Member of synoptic switch position.</param>
        /// <param name="mode">Mode of moving into position.</param>
        /// <param name="timeout">Timeout in [ms].</param>
        /// <returns>True if the command is immediate finished, false if the 
        /// command is pending.</returns>
        public virtual bool SetPosition(string clientID, short position, MTBCmdSetModes mode, int timeout)
	    {
		    if (((int)m_Accessibility & 0x06) == 0)
		    {
			    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), 
				    MTBExceptionCode.NotControllable);
		    }

		    // A client may move the changer while it holds the lock or while the changer is
		    // unlocked.
		    if (IsLockedForOtherClient(clientID))
		    {
			    throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), 
				    MTBExceptionCode.WrongLockingID);
		    }

            return SetPositionCmd(position, mode, timeout);
	    }

        /// <summary>
        /// Set position.
        /// </summary>
        /// <param name="clientID">Client ID.</param>
        /// <param name="position">Member of synoptic switch position.</param>
        /// <param name="mode">Mode of moving into position.</param>
        /// <returns>True if the command is immediate finished, false if the 
        /// command is pending.</returns>
        public virtual bool SetPosition(string clientID, short position, MTBCmdSetModes mode)
	    {
		    if (((int)m_Accessibility & 0x06) == 0)
		    {
			    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), 
				    MTBExceptionCode.NotControllable);
		    }

		    if (IsLockedForOtherClient(clientID))
		    {
			    throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), 
				    MTBExceptionCode.WrongLockingID);
		    }

            return SetPositionCmd(position, mode, -1);
	    }
        #endregion

        #region IMTBChanger implementation member

        /// <summary>
        /// Get trigger object.
        /// </summary>
        public IMTBChangerTrigger Trigger
        {
            get { return m_Trigger; }
        }

        #endregion

        #region IMTBChanger events

        /// <summary>
        /// Position changed event.
        /// </summary>
        public event MTBChangerPositionChangedHandler MTBPositionChangedEvent;

        /// <summary>
        /// Position settled event.
        /// </summary>
        public event MTBChangerPositionSettledHandler MTBPositionSettledEvent;

        /// <summary>
        /// Target position changed event.
        /// </summary>
        public event MTBChangerTargetPositionChangedHandler MTBTargetPositionChangedEvent;

        /// <summary>
        /// Element configuration changed event.
        /// </summary>
        public event MTBChangerElementConfigurationChangedHandler MTBElementConfigurationChangedEvent;

        /// <summary>
        /// Element configuration finished event.
        /// </summary>
        public event MTBChangerElementConfigurationFinishedHandler MTBElementConfigurationFinishedEvent;

        #endregion

        #region ITranslator implementation

        /// <summary>
        /// Get unique name from name.
        /// </summary>
        public string GetUniqueNameFromName(string name)
        {
            string result = null;
            string[] uniqueNames = MTBResource.Instance.GetUniqueNameFromName(name);
            // Several candidate names are narrowed to the one that matches an element of this
            // changer. If none matches, all of them are returned joined with ';'.
            if (uniqueNames.Length > 1)
            {
                foreach (string uniqueName in uniqueNames)
                {
                    foreach (var elem in m_Elements)
                    {
                        if (elem.UniqueName == uniqueName)
                        {
                            // Found changer element unqiue name
                            return uniqueName;
                        }
                    }
                }

                StringBuilder builder = new StringBuilder();
                foreach (string uniqueName in uniqueNames)
                {
                    builder.Append(uniqueName);
                    builder.Append(';');
                }
                result = builder.ToString().TrimEnd(new char[] { ';' });
            }
            else
            {
                // When the lookup yields an empty array this line throws IndexOutOfRangeException.
                result = uniqueNames[0];
            }
            return result;
        }

        /// <summary>
		/// Clear ressources.
		/// </summary>
		/// <remarks>
		/// Calling Dispose allows the resources used by the device to be
		/// reallocated for other purposes.
		/// </remarks>
		protected override void Dispose(bool disposing)
		{
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Dispose");
                }
                // Elements are disposed before base.Dispose. A null slot throws, the catch
                // swallows it, and the remaining elements are skipped.
                foreach (MTBCtrlChangerElement elem in m_Elements)
                {
                    elem.Dispose();
                }
            }
            catch
            {
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Protected members

        /// <summary>
        /// Log instance.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Maximum possible position.
        /// </summary>
	    protected short m_MaxPosition;

        /// <summary>
        /// Changer elements.
        /// </summary>
        protected MTBCtrlChangerElement[] m_Elements;

        /// <summary>
        /// Trigger object.
        /// </summary>
		protected MTBChangerTrigger m_Trigger;

        /// <summary>
        /// Available trigger modes.
        /// </summary>
        protected MTBTriggerMode m_AvailableTriggerModes;

        #endregion
    }
}
