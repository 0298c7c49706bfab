using System;
using System.Reflection;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// For Internal use only.
	/// </summary>
	public class MTBCtrlApoTome : MTBCtrlComponent, IMTBApoTome
	{
		#region Protected Members

		// Components from configuration file

		protected MTBCtrlComponent m_Focus = null;
		/// <summary>
		/// Focus and phase are created from the configuration. They stay null until InitFromXML
		/// succeeds, and later methods use them without null checks.
		/// </summary>
		protected MTBCtrlComponent m_Phase = null;


		// data-members for status values

		protected MTBApoTomeOperationState m_OperationState;
		protected Boolean m_HasGridRecognition;
		protected Double m_Grid;

		#endregion

		#region MTB Logger

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
			System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		// constructor / destructor
		public MTBCtrlApoTome(MTBCtrlDevice device)
			: base(device)
		{
			m_OperationState = MTBApoTomeOperationState.Unknown;
		}

		#region Helper methods for initialization and release

		/// <summary>
		/// Needed configuration data is retrieved from the configuration file
		/// </summary>
		/// <param name="node">XML child node delegated to this MTBCtrlApoTome by parent</param>
		/// <param name="toCompare">For Internal use only</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null)
				return;

			if (log.IsDebugEnabled)
				log.Debug("InitFromXML");

			XmlNode childNode;
			String s;
			// The base settings are read before the children, so Name is available for the error
			// message below.
			base.InitFromXML(node, toCompare);

			MTBCtrlApoTome obj = null;
			// The cast throws if toCompare is not an ApoTome. This happens outside the try.
			if (toCompare != null)
				obj = (MTBCtrlApoTome)toCompare;

			try
			{
				// get values from configuration
				m_HasGridRecognition = Boolean.Parse(node["HasGridRecognition"].InnerXml);

				// create the options and init directly from the node

				// focus
				childNode = node["Focus"];
				// A missing Focus, Phase or HasGridRecognition node, or a missing Class attribute,
				// throws NullReferenceException. The catch reports it as a configuration-file
				// error.
				s = childNode.Attributes["Class"].InnerXml;
				// The class is resolved in this namespace, with the entry assembly's version and a
				// fixed public key token. Passing true makes an unknown class throw instead of
				// returning null.
				Type type = Type.GetType("ZENLELIO.MTB.MicControl." + s + ", Version=" +
					Assembly.GetEntryAssembly().GetName().Version + ", Culture=neutral, PublicKeyToken=39820acb30580488", true);
				Object[] par = new Object[1];
				par[0] = m_Device;
				// Each sub-component class must have a public constructor that takes the device.
				m_Focus = (MTBCtrlComponent)Activator.CreateInstance(type, par);
				MTBCtrlComponent toCompareChild = null;
				if (toCompare != null)
					toCompareChild = obj.m_Focus;
				m_Focus.InitFromXML(childNode, toCompareChild);
				// Each child is registered with the device only after its own configuration has
				// loaded without error.
				m_Device.AddComponent(m_Focus);

				// phase
				childNode = node["Phase"];
				s = childNode.Attributes["Class"].InnerXml;
				type = Type.GetType("ZENLELIO.MTB.MicControl." + s + ", Version=" +
					Assembly.GetEntryAssembly().GetName().Version + ", Culture=neutral, PublicKeyToken=39820acb30580488", true);
				// The same constructor arguments are reused, so focus and phase share the one
				// device.
				m_Phase = (MTBCtrlComponent)Activator.CreateInstance(type, par);
				if (toCompare != null)
					toCompareChild = obj.m_Phase;
				m_Phase.InitFromXML(childNode, toCompareChild);
				m_Device.AddComponent(m_Phase);
			}
			catch (Exception exp)
			{
				// configuration file error
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					MTBExceptionCode.ErrConfigFile, exp,
					new Object[] { "ApoTome \"" + Name + "\"" });
			}

			if (toCompare != null)
			{
				// The ApoTome counts as changed if its own flag or either child's configuration
				// changed.
				if ((m_HasGridRecognition != obj.m_HasGridRecognition) ||
					m_Focus.ConfigurationHasChanged || m_Phase.ConfigurationHasChanged)
					ConfigurationHasChanged = true;
			}
		}

		/// <summary>
		/// For Internal use only.
		/// </summary>
		public override Boolean FinishInitialization()
		{
			// check child implicitly
			if (m_Phase.ConfigurationHasChanged || m_Focus.ConfigurationHasChanged)
				ConfigurationHasChanged = true;

			// The children may have been flagged after InitFromXML ran, so their flags are
			// collected again here before base finalization.
			return (base.FinishInitialization());
		}


		/// <summary>
		/// Last init step: Activates the monitoring.
		/// </summary>
		/// <returns>True if okay, false otherwise.</returns>
		/// <remarks>The function is implicitly called by the device
		/// after all components have been initialized.</remarks>
		public override Boolean StartMonitoring(String clientID)
		{
			if (!base.StartMonitoring(clientID))
				return (false);

			// read the initial component states, because we need them in Continual services
			Object obj;
			// Reading these properties fills the cached state and grid before monitoring takes
			// over. The values themselves are discarded.
			obj = OperationState;
			obj = Grid;

			// start monitoring of sub components
			m_Focus.StartMonitoring(clientID);
			// The child results are ignored, so this returns true even if a child fails to start
			// monitoring.
			m_Phase.StartMonitoring(clientID);

			return (true);
		}

		/// <summary>
		/// Stops the monitoring of this component.
		/// </summary>
		/// <returns>True if okay, false otherwise.</returns>
		public override Boolean StopMonitoring(String clientID)
		{
			if (!base.StopMonitoring(clientID))
				return (false);

			// stop monitoring underlaying components
			m_Focus.StopMonitoring(clientID);
			m_Phase.StopMonitoring(clientID);

			return (true);
		}

		/// <summary>
		/// <para>See_Also:</para>
		/// <seealso cref="ZENLELIO.MTB.Api.IMTBComponent.Lock"/>
		/// </summary>
		public override Boolean Lock(String clientID)
		{
			if (!base.Lock(clientID))
				return (false);

			// All three locks are taken or none: on failure, the locks already acquired are
			// released.
			if (!m_Focus.Lock(clientID))
			{
				base.Unlock(clientID);
				return (false);
			}

			if (!m_Phase.Lock(clientID))
			{
				base.Unlock(clientID);
				m_Focus.Unlock(clientID);
				return (false);
			}

			return (true);
		}

		/// <summary>
		/// <para>See_Also:</para>
		/// <seealso cref="ZENLELIO.MTB.Api.IMTBComponent.Unlock"/>
		/// </summary>
		public override Boolean Unlock(String clientID)
		{
			// The non-short-circuit | makes sure all three unlocks always run. The result is true
			// if any of them succeeded.
			return ((base.Unlock(clientID)) | (m_Focus.Unlock(clientID)) | (m_Phase.Unlock(clientID)));
		}

		#endregion


		#region Incoming (serial) events

		/// <summary>
		/// Incoming (serial) event.
		/// </summary>
		public event MTBApoTomeOperationStateChangedHandler MTBOperationStateChangedEvent;
		/// <summary>
		/// Incoming (serial) event.
		/// </summary>
		public event MTBApoTomeGridChangedHandler MTBGridChangedEvent;


		protected void OnMTBOperationStateChangedEvent(MTBApoTomeOperationState state)
		{
			// A repeated state is not reported. The cached state is updated by the caller after
			// this returns.
			if (state == m_OperationState)
				return;

			if (MTBOperationStateChangedEvent != null)
			{
				foreach (MTBApoTomeOperationStateChangedHandler handler in MTBOperationStateChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { state });
					}
					catch (Exception exp)
					{
						MTBOperationStateChangedEvent -= handler;
						AsyncHelper.TraceEventException(exp, MTBOperationStateChangedEvent);
					}
				}
			}
		}

		protected void OnMTBGridChangedEvent(Double grid)
		{
			// Exact double comparison, so only a bit-identical grid value is treated as unchanged.
			if (grid == m_Grid)
				return;

			if (MTBGridChangedEvent != null)
			{
				foreach (MTBApoTomeGridChangedHandler handler in MTBGridChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { grid });
					}
					catch (Exception exp)
					{
						MTBGridChangedEvent -= handler;
						AsyncHelper.TraceEventException(exp, MTBGridChangedEvent);
					}
				}
			}
		}

		#endregion


		#region Serial commands to read status information

		/// <summary>
		/// The following property is updated by <code>OperationState</code>.
		/// </summary>
		protected virtual MTBApoTomeOperationState ReadApoTomeOperationState()
		{
			return (MTBApoTomeOperationState.Unknown);
		}

		/// <summary>
		/// The following member function is called by <code>SWTrigger</code>.
		/// </summary>
		protected virtual Boolean SWTriggerCmd()
		{
			return (false);
		}


		/// <summary>
		/// The following property is updated by <code>Grid</code>.
		/// </summary>
		protected virtual Double ReadApoTomeGrid()
		{
			return (0);
		}

		public virtual void ReadHWTriggerProperties(out Int32 channel, out MTBTriggerEdgeDetection condition)
		{
			// Default values for hardware with no readable trigger configuration.
			channel = 0;
			condition = MTBTriggerEdgeDetection.High;
		}

		public virtual Boolean SetHWTriggerPropertiesCmd(Int32 channel, MTBTriggerEdgeDetection condition)
		{
			return (false);
		}

		#endregion


		#region Busy flag

		public override Boolean IsBusy
		{
			get
			{
				// A component that is not monitoring is never reported as busy, even if a child
				// would be.
				if (!IsMonitoring)
					return (false);

				// busy or physical busy
				return ((m_IsBusy != BusyState.NotBusy) || m_Focus.IsBusy || m_Phase.IsBusy);
			}
		}

		#endregion


		#region Implementation of IMTBApoTome

		//---------------------------------------------------------------------
		// Interface IMTBApoTome

		/// <summary>
		/// <para>See_Also:</para>
		/// <seealso cref="ZENLELIO.MTB.Api.IMTBApoTome.OperationState"/>
		/// </summary>
		public MTBApoTomeOperationState OperationState
		{
			get
			{
				if (((Byte)m_Accessibility & (Byte)MTBControl.AccessRightMask) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
						MTBExceptionCode.NotControllable);

				// Without monitoring, each get reads the hardware. The event is raised before the
				// cache is updated, so the change is detected against the old state.
				if (!IsMonitoring)
				{
					// these values are to be read after opening the connection for the first time
					MTBApoTomeOperationState state = ReadApoTomeOperationState();

					OnMTBOperationStateChangedEvent(state);
					m_OperationState = state;
				}
				return (m_OperationState);
			}
		}


		/// <summary>
		/// <para>See_Also:</para>
		/// <seealso cref="ZENLELIO.MTB.Api.IMTBApoTome.Phase"/>
		/// </summary>
		public IMTBApoTomePhase Phase
		{
			// The cast throws if the configured Phase class does not implement IMTBApoTomePhase.
			// The same applies to Focus with IMTBApoTomeFocus below.
			get { return ((IMTBApoTomePhase)m_Phase); }
		}


		/// <summary>
		/// <para>See_Also:</para>
		/// <seealso cref="ZENLELIO.MTB.Api.IMTBApoTome.Focus"/>
		/// </summary>
		public IMTBApoTomeFocus Focus
		{
			get { return ((IMTBApoTomeFocus)m_Focus); }
		}


		/// <summary>
		/// <para>See_Also:</para>
		/// <seealso cref="ZENLELIO.MTB.Api.IMTBApoTome.SWTrigger()"/>
		/// </summary>
		public Boolean SWTrigger()
		{
			// Without a trigger this returns false before the access and lock checks, so no
			// exception is raised.
			if (!HasTrigger)
				return (false);
			if (((Byte)m_Accessibility & (Byte)MTBControl.AccessRightMask) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					MTBExceptionCode.NotControllable);
			// This overload has no client ID, so any lock blocks it. The clientID overload only
			// rejects locks held by other clients.
			if (IsLocked)
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
					MTBExceptionCode.Locked);

			return (SWTriggerCmd());
		}

		/// <summary>
		/// <para>See_Also:</para>
		/// <seealso cref="ZENLELIO.MTB.Api.IMTBApoTome.SWTrigger(String)"/>
		/// </summary>
		public Boolean SWTrigger(String clientID)
		{
			if (!HasTrigger)
				return (false);
			if (((Byte)m_Accessibility & (Byte)MTBControl.AccessRightMask) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					MTBExceptionCode.NotControllable);
			if (IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
					MTBExceptionCode.WrongLockingID);

			return (SWTriggerCmd());
		}


		/// <summary>
		/// <para>See_Also:</para>
		/// <seealso cref="ZENLELIO.MTB.Api.IMTBApoTome.HasGridRecognition"/>
		/// </summary>
		public Boolean HasGridRecognition
		{
			get { return (m_HasGridRecognition); }
		}


		/// <summary>
		/// <para>See_Also:</para>
		/// <seealso cref="ZENLELIO.MTB.Api.IMTBApoTome.Grid"/>
		/// </summary>
		public Double Grid
		{
			get
			{
				// Without grid recognition this returns 0 and skips the access check.
				if (!m_HasGridRecognition)
					return (0);

				if (((Byte)m_Accessibility & (Byte)MTBControl.AccessRightMask) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
						MTBExceptionCode.NotControllable);

				if (!IsMonitoring)
				{
					// these values are to be read after opening the connection for the first time
					Double val = ReadApoTomeGrid();

					OnMTBGridChangedEvent(val);
					m_Grid = val;
				}
				return (m_Grid);
			}
		}


		/// <summary>
		/// The base class has no trigger. Subclasses override this to enable the trigger methods.
		/// </summary>
		public virtual Boolean HasTrigger
		{
			get
			{
				return (false);
			}
		}

		/// <summary>
		/// <para>See_Also:</para>
		/// <seealso cref="ZENLELIO.MTB.Api.IMTBApoTome.GetHWTriggerProperties"/>
		/// </summary>
		public void GetHWTriggerProperties(out Int32 channel, out MTBTriggerEdgeDetection condition)
		{
			if (!HasTrigger)
			{
				// Without a trigger, channel 1 and Rising are reported. These differ from
				// ReadHWTriggerProperties' base defaults of 0 and High.
				channel = 1;
				condition = MTBTriggerEdgeDetection.MTB_TRIGGER_EDGE_RISING;

				return;
			}
			if (((Byte)m_Accessibility & (Byte)MTBControl.AccessRightMask) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					MTBExceptionCode.NotControllable);

			ReadHWTriggerProperties(out channel, out condition);
		}

		/// <summary>
		/// <para>See_Also:</para>
		/// <seealso cref="ZENLELIO.MTB.Api.IMTBApoTome.SetHWTriggerProperties(Int32, MTBTriggerEdgeDetection)"/>
		/// </summary>
		public Boolean SetHWTriggerProperties(Int32 channel, MTBTriggerEdgeDetection condition)
		{
			if (!HasTrigger)
				return (false);
			if (((Byte)m_Accessibility & (Byte)MTBControl.AccessRightMask) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					MTBExceptionCode.NotControllable);
			if (IsLocked)
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
					MTBExceptionCode.Locked);

			return (SetHWTriggerPropertiesCmd(channel, condition));
		}

		/// <summary>
		/// <para>See_Also:</para>
		/// <seealso cref="ZENLELIO.MTB.Api.IMTBApoTome.SetHWTriggerProperties(String, Int32, MTBTriggerEdgeDetection)"/>
		/// </summary>
		public Boolean SetHWTriggerProperties(String clientID, Int32 channel, MTBTriggerEdgeDetection condition)
		{
			if (!HasTrigger)
				return (false);
			if (((Byte)m_Accessibility & (Byte)MTBControl.AccessRightMask) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					MTBExceptionCode.NotControllable);
			if (IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
					MTBExceptionCode.WrongLockingID);

			return (SetHWTriggerPropertiesCmd(channel, condition));
		}

		#endregion
	}
}
