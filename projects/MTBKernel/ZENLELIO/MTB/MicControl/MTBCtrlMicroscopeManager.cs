using log4net;
using System;
using System.Reflection;
using System.Collections;

using System.Xml;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Summary description for MTBCtrlMicroscopeManager.
	/// </summary>
	public class MTBCtrlMicroscopeManager : MTBCtrlComponent, IMTBMicroscopeManager, IMTBKeyFunctions
	{

		#region private Member --------------------------------------------------------

		/// <summary>
		/// One logger per class, named after the declaring type found through reflection; in this
		/// class it only writes a debug trace at the start of InitFromXML.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Presence flags like this one gate their properties: when false, the getter returns
		/// MTBOnOff.Off without a hardware read and the setter returns silently. No code in this
		/// class sets them to true; FinishInitialization may only clear m_HasParfocalCorrection.
		/// </summary>
		protected bool	m_HasParfocalCorrection;
		/// <summary>
		/// Cached on/off values like this one hold the last value a getter read; the change-event
		/// methods compare against them, so they must still hold the old value when the event
		/// method runs.
		/// </summary>
		protected MTBOnOff	m_ParfocalCorrectionOnOff;
		protected bool	m_HasParfocalCorrectionSilentMode;
		protected MTBOnOff	m_ParfocalCorrectionSilentModeOnOff;
		/// <summary>
		/// Set of light manager modes parsed from the XML node in InitFromXML; the
		/// LightManagerModes property returns it as is, and the LightManagerMode setter uses only
		/// its type.
		/// </summary>
		protected MTBLightManagerModes	m_LightManagerModes;
		/// <summary>
		/// Current light manager mode; it starts as Auto, the same value the base
		/// ReadLightManagerMode returns, so an unoverridden read finds no change and raises no
		/// event.
		/// </summary>
		protected MTBLightManagerModes	m_LightManagerMode;
		protected bool	m_HasLightManagerTemporaryOnOff;
		protected MTBOnOff	m_LightManagerTemporaryOnOff;
		protected bool	m_HasDazzleProtection;
		protected MTBOnOff	m_DazzleProtectionOnOff;
		/// <summary>
		/// Set of contrast manager modes; in this class it only ever holds its constructor value
		/// Manual, and the ContrastManagerMode setter uses only its type for its check.
		/// </summary>
		protected MTBContrastManagerModes	m_ContrastManagerModes;
		protected MTBContrastManagerModes	m_ContrastManagerMode;
		/// <summary>
		/// The plural field is the set reported by the read-only ContrastManagerContrastMethods
		/// property, and the singular field is the current method; each has its own read hook and
		/// change event.
		/// </summary>
		protected MTBContrastManagerContrastMethods	m_ContrastManagerContrastMethods;
		protected MTBContrastManagerContrastMethods	m_ContrastManagerContrastMethod;
		/// <summary>
		/// Focus component, assigned in FinishInitialization only while m_HasParfocalCorrection is
		/// true; a failed lookup clears that flag.
		/// </summary>
		protected MTBCtrlComponent	m_Focus;
		/// <summary>
		/// Number of keys. A value of 0 makes KeyFunctions return null, and GetKeyLabel treats any
		/// index at or above this count as a key that does not exist.
		/// </summary>
		protected int		m_KeyCount;
		protected bool	m_HasLabeling;
		/// <summary>
		/// Cached key labels indexed by key number; created empty in the constructor, and
		/// GetKeyLabel overwrites entries in place.
		/// </summary>
		protected ArrayList	m_KeyLabels;
		protected bool	m_HasVirtualKeyExecution;

		protected bool	m_HasCondenserFocusing;
		protected MTBOnOff	m_CondenserFocusingOnOff;

		protected bool	m_HasCurrentFeedOnOff;
		protected MTBOnOff	m_CurrentFeedOnOff;

		protected bool	m_HasLoadWorkCoupling;
		protected MTBOnOff	m_LoadWorkCouplingOnOff;

		protected bool	m_HasVignettingFreeMode;
		protected MTBOnOff	m_VignettingFreeModeTemporaryOnOff;

		/// <summary>
		/// Laser safety has no presence flag and no setter; it starts as LaserDisabled, the same
		/// value the base ReadLaserSafety returns.
		/// </summary>
		protected MTBLaserSafety	m_LaserSafety;

		protected bool	m_HasParcentralCorrection;
		protected MTBOnOff	m_ParcentralCorrectionOnOff;
		protected bool	m_HasParcentralCorrectionSilentMode;
		protected MTBOnOff   m_ParcentralCorrectionSilentModeOnOff;
		
		/// <summary>
		/// Optional sub-components. Each stays null unless its Create... hook assigns it, and its
		/// public interface property returns this field directly, so callers see null when the
		/// feature is missing or was dropped during initialization.
		/// </summary>
		protected MTBParfocalParcentralValues	m_ParfocalParcentralValues;
		protected MTBStatistics					m_Statistics;
		protected MTBImmersionHandling			m_ImmersionHandling;
		protected MTBUIController				m_UIController;

		protected bool	m_HasObjectiveCorrFocusCorrection;
		protected MTBOnOff	m_ObjectiveCorrFocusCorrectionOnOff;

		/// <summary>
		/// Created in InitFromHardware through CreateObjectiveProtection; unlike the parfocal
		/// values and statistics, it is not finished or dropped in FinishInitialization.
		/// </summary>
		protected MTBObjectiveProtection m_ObjectiveProtection;

		#endregion Member

		/// <summary>
		/// default Constructor
		/// </summary>
		public MTBCtrlMicroscopeManager(MTBCtrlDevice device) : base(device)
		{
			// Seeds the caches with the same defaults the base Read hooks return, so on a device
			// that overrides none of them, the first getter call finds no difference and fires no
			// event. Cached fields not set here keep their type's default value.
			m_ParfocalCorrectionOnOff = MTBOnOff.Off;
			m_ParfocalCorrectionSilentModeOnOff = MTBOnOff.Off;
			m_LightManagerMode = MTBLightManagerModes.Auto;
			m_LightManagerTemporaryOnOff = MTBOnOff.Off;
			m_DazzleProtectionOnOff = MTBOnOff.Off;
			m_ContrastManagerModes = MTBContrastManagerModes.Manual;
			m_ContrastManagerMode = MTBContrastManagerModes.Manual;
			m_ContrastManagerContrastMethods = MTBContrastManagerContrastMethods.Transmitted;
			m_ContrastManagerContrastMethod = MTBContrastManagerContrastMethods.Transmitted;
			// The list starts with Count 0, so until entries exist, the label-changed event skips
			// its no-change test for every index.
			m_KeyLabels = new ArrayList();
			m_LaserSafety = MTBLaserSafety.LaserDisabled;

			m_ParcentralCorrectionOnOff = MTBOnOff.Off;
			m_ParcentralCorrectionSilentModeOnOff = MTBOnOff.Off;
			// Sub-components start as null and are filled in during initialization only by the
			// Create... hooks.
			m_ParfocalParcentralValues = null;

			m_Statistics = null;
			m_ImmersionHandling = null;
			m_UIController = null;

			m_ObjectiveCorrFocusCorrectionOnOff = MTBOnOff.Off;

			m_ObjectiveProtection = null;
		}

		#region events sent to the clients

		/// <summary>
		/// event
		/// </summary>
		public event MTBParfocalCorrectionChangedHandler MTBParfocalCorrectionChangedEvent;
		/// <summary>
		/// Raises the event only when the new value differs from the cached one, so each getter
		/// calls it before writing the new value into the cache. Each subscriber is dispatched
		/// separately through AsyncHelper.FireAndForget, tagged with m_UniqueName. If that call
		/// throws, the subscriber is unsubscribed and the exception is traced with the remaining
		/// event.
		/// </summary>
		protected void OnMTBParfocalCorrectionChangedEvent(MTBOnOff onOff)
		{
			// Example: the cache holds Off and the hardware now reads On, so the event fires; the
			// getter then stores On, and the next read of On returns here without firing.
			if (onOff == m_ParfocalCorrectionOnOff) return;
			if (MTBParfocalCorrectionChangedEvent != null)
			{
				// GetInvocationList returns a copy of the subscriber list, so unsubscribing a
				// handler inside the catch does not disturb this loop.
				foreach (MTBParfocalCorrectionChangedHandler handler in MTBParfocalCorrectionChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, onOff);
					}
					catch (Exception ex)
					{
						MTBParfocalCorrectionChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBParfocalCorrectionChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBParfocalCorrectionSilentModeOnOffChangedHandler MTBParfocalCorrectionSilentModeOnOffChangedEvent;
		/// <summary>
		/// Same compare-then-dispatch pattern as the parfocal event, compared against the parfocal
		/// silent-mode cache.
		/// </summary>
		protected void OnMTBParfocalCorrectionSilentModeOnOffChangedEvent(MTBOnOff onOff)
		{
			if (onOff == m_ParfocalCorrectionSilentModeOnOff) return;
			if (MTBParfocalCorrectionSilentModeOnOffChangedEvent != null)
			{
				foreach (MTBParfocalCorrectionSilentModeOnOffChangedHandler handler in MTBParfocalCorrectionSilentModeOnOffChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, onOff);
					}
					catch (Exception ex)
					{
						MTBParfocalCorrectionSilentModeOnOffChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBParfocalCorrectionSilentModeOnOffChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBLightManagerModeChangedHandler MTBLightManagerModeChangedEvent;
		/// <summary>
		/// Compares modes as whole enum values; any difference, including a different flag
		/// combination, counts as a change.
		/// </summary>
		protected void OnMTBLightManagerModeChangedEvent(MTBLightManagerModes mode)
		{
			if (mode == m_LightManagerMode) return;
			if (MTBLightManagerModeChangedEvent != null)
			{
				foreach (MTBLightManagerModeChangedHandler handler in MTBLightManagerModeChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, mode);
					}
					catch (Exception ex)
					{
						MTBLightManagerModeChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBLightManagerModeChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBLightManagerTemporaryOnOffChangedHandler MTBLightManagerTemporaryOnOffChangedEvent;
		/// <summary>
		/// Compare-then-dispatch against the temporary light manager on/off cache.
		/// </summary>
		protected void OnMTBLightManagerTemporaryOnOffChangedEvent(MTBOnOff onOff)
		{
			if (onOff == m_LightManagerTemporaryOnOff) return;
			if (MTBLightManagerTemporaryOnOffChangedEvent != null)
			{
				foreach (MTBLightManagerTemporaryOnOffChangedHandler handler in MTBLightManagerTemporaryOnOffChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, onOff);
					}
					catch (Exception ex)
					{
						MTBLightManagerTemporaryOnOffChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBLightManagerTemporaryOnOffChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBDazzleProtectionOnOffChangedHandler MTBDazzleProtectionOnOffChangedEvent;
		/// <summary>
		/// Compare-then-dispatch against the dazzle protection cache.
		/// </summary>
		protected void OnMTBDazzleProtectionOnOffChangedEvent(MTBOnOff onOff)
		{
			if (onOff == m_DazzleProtectionOnOff) return;
			if (MTBDazzleProtectionOnOffChangedEvent != null)
			{
				foreach (MTBDazzleProtectionOnOffChangedHandler handler in MTBDazzleProtectionOnOffChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, onOff);
					}
					catch (Exception ex)
					{
						MTBDazzleProtectionOnOffChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBDazzleProtectionOnOffChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBContrastManagerContrastMethodsChangedHandler MTBContrastManagerContrastMethodsChangedEvent;
		/// <summary>
		/// Compared against the cached set of contrast methods, not the current method; the two
		/// have separate events.
		/// </summary>
		protected void OnMTBContrastManagerContrastMethodsChangedEvent(MTBContrastManagerContrastMethods methods)
		{
			if (methods == m_ContrastManagerContrastMethods) return;
			if (MTBContrastManagerContrastMethodsChangedEvent != null)
			{
				foreach (MTBContrastManagerContrastMethodsChangedHandler handler in MTBContrastManagerContrastMethodsChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, methods);
					}
					catch (Exception ex)
					{
						MTBContrastManagerContrastMethodsChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBContrastManagerContrastMethodsChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBContrastManagerContrastMethodChangedHandler MTBContrastManagerContrastMethodChangedEvent;
		/// <summary>
		/// Compared against the cached current contrast method.
		/// </summary>
		protected void OnMTBContrastManagerContrastMethodChangedEvent(MTBContrastManagerContrastMethods method)
		{
			if (method == m_ContrastManagerContrastMethod) return;
			if (MTBContrastManagerContrastMethodChangedEvent != null)
			{
				foreach (MTBContrastManagerContrastMethodChangedHandler handler in MTBContrastManagerContrastMethodChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, method);
					}
					catch(Exception ex)
					{
						MTBContrastManagerContrastMethodChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBContrastManagerContrastMethodChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBContrastManagerModeChangedHandler MTBContrastManagerModeChangedEvent;
		/// <summary>
		/// Compared against the cached current contrast manager mode.
		/// </summary>
		protected void OnMTBContrastManagerModeChangedEvent(MTBContrastManagerModes mode)
		{
			if (mode == m_ContrastManagerMode) return;
			if (MTBContrastManagerModeChangedEvent != null)
			{
				foreach (MTBContrastManagerModeChangedHandler handler in MTBContrastManagerModeChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, mode);
					}
					catch (Exception ex)
					{
						MTBContrastManagerModeChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBContrastManagerModeChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// KeyFunctions event
		/// </summary>
		public event MTBKeyFunctionsExecuteHandler MTBKeyFunctionsExecuteEvent;

		/// <summary>
		/// Has no cached value to compare against, so every call dispatches the key index to all
		/// subscribers.
		/// </summary>
		protected void OnMTBKeyFunctionsExecuteEvent(int keyIndex)
		{
			if (MTBKeyFunctionsExecuteEvent != null)
			{
				foreach (MTBKeyFunctionsExecuteHandler handler in MTBKeyFunctionsExecuteEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, keyIndex);
					}
					catch (Exception ex)
					{
						MTBKeyFunctionsExecuteEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBKeyFunctionsExecuteEvent);
					}
				}
			}
		}

		/// <summary>
		/// KeyFunctions event
		/// </summary>
		public event MTBKeyFunctionsLabelChangedHandler MTBKeyFunctionsLabelChangedEvent;
        /// <summary>
		/// called when key labeling for a key has been changed
		/// </summary>
		/// <param name="keyIndex"></param>
		/// <param name="label"></param>
		protected void OnMTBKeyFunctionsLabelChangedEvent(int keyIndex, string label)
		{
			// The no-change test applies only when a cached entry exists for keyIndex; any index
			// at or beyond m_KeyLabels.Count always counts as a change. Both operands are strings,
			// so == compares their text, not their references.
			if (keyIndex < m_KeyLabels.Count && label == (string)m_KeyLabels[keyIndex])
                return; //no changes

            if (MTBKeyFunctionsLabelChangedEvent != null)
			{
				foreach (MTBKeyFunctionsLabelChangedHandler handler in MTBKeyFunctionsLabelChangedEvent.GetInvocationList())
				{
					try
					{
						// Both the key index and the new label are passed to each subscriber.
						AsyncHelper.FireAndForget(m_UniqueName, handler, keyIndex, label);
					}
					catch (Exception ex)
					{
						MTBKeyFunctionsLabelChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBKeyFunctionsLabelChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBCondenserFocusingOnOffChangedHandler MTBCondenserFocusingOnOffChangedEvent;
		/// <summary>
		/// FireEvent event
		/// </summary>
		/// <param name="onOff"></param>
		protected void OnMTBCondenserFocusingChangedEvent(MTBOnOff onOff)
		{
			// Compared against the condenser focusing cache; note that the method name and the
			// event field name differ.
			if (onOff == m_CondenserFocusingOnOff) return;
			if (MTBCondenserFocusingOnOffChangedEvent != null)
			{
				foreach (MTBCondenserFocusingOnOffChangedHandler handler in MTBCondenserFocusingOnOffChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, onOff);
					}
					catch (Exception ex)
					{
						MTBCondenserFocusingOnOffChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBCondenserFocusingOnOffChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBCurrentFeedOnOffChangedHandler MTBCurrentFeedOnOffChangedEvent;
		protected void OnMTBCurrentFeedChangedEvent(MTBOnOff onOff)
		{
			// Compare-then-dispatch against the current feed cache.
			if (onOff == m_CurrentFeedOnOff) return;
			if (MTBCurrentFeedOnOffChangedEvent != null)
			{
				foreach (MTBCurrentFeedOnOffChangedHandler handler in MTBCurrentFeedOnOffChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, onOff);
					}
					catch (Exception ex)
					{
						MTBCurrentFeedOnOffChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBCurrentFeedOnOffChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBLoadWorkCouplingOnOffChangedHandler MTBLoadWorkCouplingOnOffChangedEvent;
		protected void OnMTBLoadWorkCouplingOnOffChanged(MTBOnOff onOff)
		{
			// Compare-then-dispatch against the load/work coupling cache.
			if (onOff == m_LoadWorkCouplingOnOff) return;
			if (MTBLoadWorkCouplingOnOffChangedEvent != null)
			{
				foreach (MTBLoadWorkCouplingOnOffChangedHandler handler in MTBLoadWorkCouplingOnOffChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, onOff);
					}
					catch (Exception ex)
					{
						MTBLoadWorkCouplingOnOffChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBLoadWorkCouplingOnOffChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBVignettingFreeModeTemporaryOnOffChangedHandler MTBVignettingFreeModeTemporaryOnOffChangedEvent;
		protected void OnMTBVignettingFreeModeTemporaryOnOffChanged(MTBOnOff onOff)
		{
			// Compare-then-dispatch against the temporary vignetting-free mode cache.
			if (onOff == m_VignettingFreeModeTemporaryOnOff) return;
			if (MTBVignettingFreeModeTemporaryOnOffChangedEvent != null)
			{
				foreach (MTBVignettingFreeModeTemporaryOnOffChangedHandler handler in MTBVignettingFreeModeTemporaryOnOffChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, onOff);
					}
					catch (Exception ex)
					{
						MTBVignettingFreeModeTemporaryOnOffChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBVignettingFreeModeTemporaryOnOffChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBLaserSafetyChangedHandler MTBLaserSafetyChangedEvent;
		protected void OnMTBLaserSafetyChanged(MTBLaserSafety safety)
		{
			// Compares the laser safety state against its cache; this state has no setter, so the
			// event fires only after a hardware read.
			if (safety == m_LaserSafety) return;
			if (MTBLaserSafetyChangedEvent != null)
			{
				foreach (MTBLaserSafetyChangedHandler handler in MTBLaserSafetyChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, safety);
					}
					catch (Exception ex)
					{
						MTBLaserSafetyChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBLaserSafetyChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBParcentralCorrectionOnOffChangedHandler MTBParcentralCorrectionOnOffChangedEvent;
		protected void OnMTBParcentralCorrectionOnOffChangedEvent(MTBOnOff onOff)
		{
			// Compare-then-dispatch against the parcentral correction cache.
			if (onOff == m_ParcentralCorrectionOnOff) return;
			if (MTBParcentralCorrectionOnOffChangedEvent != null)
			{
				foreach (MTBParcentralCorrectionOnOffChangedHandler handler in MTBParcentralCorrectionOnOffChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, onOff);
					}
					catch (Exception ex)
					{
						MTBParcentralCorrectionOnOffChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBParcentralCorrectionOnOffChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBParcentralCorrectionSilentModeOnOffChangedHandler MTBParcentralCorrectionSilentModeOnOffChangedEvent;
		protected void OnMTBParcentralCorrectionSilentModeOnOffChangedEvent(MTBOnOff onOff)
		{
			// Compare-then-dispatch against the parcentral silent-mode cache.
			if (onOff == m_ParcentralCorrectionSilentModeOnOff) return;
			if (MTBParcentralCorrectionSilentModeOnOffChangedEvent != null)
			{
				foreach (MTBParcentralCorrectionSilentModeOnOffChangedHandler handler in MTBParcentralCorrectionSilentModeOnOffChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, onOff);
					}
					catch (Exception ex)
					{
						MTBParcentralCorrectionSilentModeOnOffChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBParcentralCorrectionSilentModeOnOffChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// event
		/// </summary>
		public event MTBObjectiveCorrFocusCorrectionChangedHandler MTBObjectiveCorrFocusCorrectionChangedEvent;
        protected void OnMTBObjectiveCorrFocusCorrectionChangedEvent(MTBOnOff onOff)
		{
			// Compare-then-dispatch against the objective correction focus cache.
			if (onOff == m_ObjectiveCorrFocusCorrectionOnOff) return;
			if (MTBObjectiveCorrFocusCorrectionChangedEvent != null)
			{
				foreach (MTBObjectiveCorrFocusCorrectionChangedHandler handler in MTBObjectiveCorrFocusCorrectionChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, handler, onOff);
					}
					catch (Exception ex)
					{
						MTBObjectiveCorrFocusCorrectionChangedEvent -= handler;
						AsyncHelper.TraceEventException(ex, MTBObjectiveCorrFocusCorrectionChangedEvent);
					}
				}
			}
		}

		#endregion events sent to the clients

		#region protected virtual methods

		/// <summary>
		/// Base hooks for a device without these features: the Set...Cmd methods do nothing, and
		/// the Read... methods return the same defaults the constructor gives the caches. The
		/// properties call these hooks only after their accessibility and presence checks pass.
		/// </summary>
		protected virtual void SetParfocalCorrectionOnOffCmd(MTBOnOff onOff)
		{
		}

		protected virtual MTBOnOff ReadParfocalCorrectionOnOff()
		{
			return MTBOnOff.Off;
		}

		protected virtual void SetParfocalCorrectionSilentModeOnOffCmd(MTBOnOff onOff)
		{
		}

		protected virtual MTBOnOff ReadParfocalCorrectionSilentModeOnOff()
		{
			return MTBOnOff.Off;
		}

		protected virtual void SetLightManagerModeCmd(MTBLightManagerModes mode)
		{
		}

		/// <summary>
		/// Auto matches the constructor's initial m_LightManagerMode, so no event fires from the
		/// base read.
		/// </summary>
		protected virtual MTBLightManagerModes ReadLightManagerMode()
		{
			return MTBLightManagerModes.Auto;
		}

		protected virtual void SetLightManagerTemporaryOnOffCmd(MTBOnOff onOff)
		{
		}

		protected virtual MTBOnOff ReadLightManagerTemporaryOnOff()
		{
			return MTBOnOff.Off;
		}

		protected virtual void SetDazzleProtectionOnOffCmd(MTBOnOff onOff)
		{
		}

		protected virtual MTBOnOff ReadDazzleProtectionOnOff()
		{
			return MTBOnOff.Off;
		}

		/// <summary>
		/// Returns Manual, the same value the constructor puts in m_ContrastManagerModes.
		/// </summary>
		protected virtual MTBContrastManagerModes ReadContrastManagerModes()
		{
			return MTBContrastManagerModes.Manual;
		}

		protected virtual void SetContrastManagerModeCmd(MTBContrastManagerModes mode)
		{
		}

		protected virtual MTBContrastManagerModes ReadContrastManagerMode()
		{
			return MTBContrastManagerModes.Manual;
		}

		/// <summary>
		/// Returns Transmitted, the same value as the constructor default of both contrast method
		/// caches.
		/// </summary>
		protected virtual MTBContrastManagerContrastMethods ReadContrastManagerContrastMethods()
		{
			return MTBContrastManagerContrastMethods.Transmitted;
		}

		protected virtual void SetContrastManagerContrastMethodCmd(MTBContrastManagerContrastMethods method)
		{
		}

		protected virtual MTBContrastManagerContrastMethods ReadContrastManagerContrastMethod()
		{
			return MTBContrastManagerContrastMethods.Transmitted;
		}

		/// <summary>
		/// Public, unlike most hooks; SetKeyLabel forwards here after its accessibility check, and
		/// the base version does nothing, so neither the label cache nor the event changes.
		/// </summary>
		public virtual void SetKeyLabelCmd(int keyIndex, string label)
		{
		}

		protected virtual string ReadKeyLabel(int keyIndex)
		{
			// GetKeyLabel stores this empty string as the key's label, then returns it.
			return string.Empty;
		}

		public virtual bool ExecuteVirtualKeyCmd(int keyIndex, MTBCmdSetModes mode, int timeout)
		{
			// False means no action was started; the timeout is -1 when the call comes through the
			// two-argument ExecuteVirtualKey.
			return false;
		}

		protected virtual void SetCondenserFocusingOnOffCmd(MTBOnOff onOff)
		{
		}

		protected virtual MTBOnOff ReadCondenserFocusingOnOff()
		{
			return MTBOnOff.Off;
		}

		protected virtual void SetCurrentFeedOnOffCmd(MTBOnOff onOff)
		{
		}

		protected virtual MTBOnOff ReadCurrentFeedOnOff()
		{
			return MTBOnOff.Off;
		}

		protected virtual void SetLoadWorkCouplingOnOffCmd(MTBOnOff onOff)
		{
		}

		protected virtual MTBOnOff ReadLoadWorkCouplingOnOff()
		{
			return MTBOnOff.Off;
		}

		protected virtual void SetVignettingFreeModeTemporaryOnOffCmd(MTBOnOff onOff)
		{
		}

		protected virtual MTBOnOff ReadVignettingFreeModeTemporaryOnOff()
		{
			return MTBOnOff.Off;
		}

		/// <summary>
		/// No Set hook exists for laser safety, which matches the read-only LaserSafety property.
		/// </summary>
		protected virtual MTBLaserSafety ReadLaserSafety()
		{
			return MTBLaserSafety.LaserDisabled;
		}

		protected virtual void SetParcentralCorrectionOnOffCmd(MTBOnOff onOff)
		{
		}

		protected virtual MTBOnOff ReadParcentralCorrectionOnOff()
		{
			return MTBOnOff.Off;
		}

		protected virtual void SetParcentralCorrectionSilentModeOnOffCmd(MTBOnOff onOff)
		{
		}

		protected virtual MTBOnOff ReadParcentralCorrectionSilentModeOnOff()
		{
			return MTBOnOff.Off;
		}

		protected virtual MTBOnOff ReadObjectiveCorrFocusCorrectionOnOff()
        {
			return MTBOnOff.Off;
        }

		protected virtual void SetObjectiveCorrFocusCorrectionOnOffCmd(MTBOnOff onOff)
		{ 
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="objChangerPosition">requested objective changer position</param>
		/// <returns>true, if changing the objective changer position is allowed</returns>
		public virtual bool ObjectiveCorrFocusCorrectionAllowed(int objChangerPosition)
		{
			// The base version refuses every position.
			return false;
		}

		/// <summary>
		/// generic function to create parfocal & parcentral values components
		/// </summary>
		/// <returns></returns>
		protected virtual bool CreateParfocalParcentralValues()
		{
			// Returning true tells InitFromXML that m_ParfocalParcentralValues has been assigned,
			// and it is then configured from the same XML node; an override must assign the field
			// before returning true.
			return false;
		}

		/// <summary>
		/// generic function to create statistics component
		/// </summary>
		/// <returns></returns>
		protected virtual bool CreateStatistics()
		{
			// A true result makes InitFromHardware call m_Statistics.InitFromHardware, so an
			// override must assign m_Statistics first.
			return false;
		}

		/// <summary>
		/// generic function to create immersion component
		/// </summary>
		/// <returns></returns>
		protected virtual bool CreateImmersion()
		{
			// A true result makes InitFromHardware call m_ImmersionHandling.InitFromHardware, so
			// an override must assign m_ImmersionHandling first.
			return false;
		}

		/// <summary>
		/// generic function to create UI controller component
		/// </summary>
		/// <returns></returns>
		protected virtual bool CreateUIController()
		{
			// A true result makes InitFromHardware call m_UIController.InitFromHardware, so an
			// override must assign m_UIController first.
			return false;
		}

		/// <summary>
		/// generic function to create objective protection component
		/// </summary>
		/// <returns></returns>
		protected virtual bool CreateObjectiveProtection()
		{
			// A true result makes InitFromHardware call m_ObjectiveProtection.InitFromHardware, so
			// an override must assign m_ObjectiveProtection first.
			return false;
		}


		#endregion protected virtual methods

		#region Init

		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			// A null node returns before the base call, so neither the base settings nor the light
			// manager modes are read.
			if (node == null) return;

			if (log.IsDebugEnabled)
			{
				log.Debug("InitFromXML");
			}
			base.InitFromXML(node, toCompare);

			// XML file: 
			// LightManagerModes
			try
			{
				// node[...] yields null when the element is missing, and the resulting
				// NullReferenceException is caught below like any parse error.
				string str = node["LightManagerModes"].InnerXml;
				// Enum.Parse accepts comma-separated names and combines them, ignoring case, but
				// rejects an empty trailing item. Trimming trailing spaces and commas first turns
				// text such as "Auto, " into "Auto".
				str = str.TrimEnd(new char[] { ' ', ',' } );
				m_LightManagerModes = (MTBLightManagerModes)Enum.Parse(typeof(MTBLightManagerModes), str, true);
			}

			catch(Exception ex)
			{
				// A missing element and an unknown name both become an MTBException with
				// ErrConfigFile, carrying the original exception as its inner exception; the
				// sub-component below is then never created.
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, "MTBCtrlMicroscopeManager");
			}

			// Reached only after the modes parsed; the sub-component is configured from the same
			// node as this component.
			if (CreateParfocalParcentralValues())
			{
				// read sub-device parameters
				m_ParfocalParcentralValues.InitFromXML(node);
			}
		}

		public override void Init()
		{
			// Base first, then the parfocal/parcentral sub-component if it was created and has not
			// been dropped.
			base.Init ();
			if (m_ParfocalParcentralValues != null)
			{
				m_ParfocalParcentralValues.Init();
			}
		}

		public override bool InitFromHardware()
		{
			//base.InitFromHardware() liesst die vom XML File bekannten sind vom Simulation File.
			base.InitFromHardware();

			// A failed hardware read discards the parfocal/parcentral values, so
			// ParfocalParcentralValues returns null from then on and FinishInitialization skips
			// it.
			if (m_ParfocalParcentralValues != null)
			{
				// read parameters for parfocal correction values and parcentral focus values
				if (!m_ParfocalParcentralValues.InitFromHardware()) m_ParfocalParcentralValues = null;
			}

			// These four sub-components are created here rather than in InitFromXML. Unlike the
			// parfocal values, each one stays assigned once created, whatever its InitFromHardware
			// call does, as long as the call does not throw.
			if (CreateStatistics())
			{
				// read parameters for statistics
				m_Statistics.InitFromHardware();
			}

			if (CreateImmersion())
			{
				// read parameters for immersion
				m_ImmersionHandling.InitFromHardware();
			}

			if (CreateUIController())
			{
				m_UIController.InitFromHardware();
			}

			if (CreateObjectiveProtection())
			{
				// read parameters for objective protection
				m_ObjectiveProtection.InitFromHardware();
			}

			return true;
		}

		public override bool FinishInitialization()
		{
			// A failing base stops here with false; past this point the method always returns true
			// and switches features off instead of failing.
			if (!base.FinishInitialization())
				return (false);

			if (m_HasParfocalCorrection)
			{
				// Parfocal correction needs the focus component from the device root's full
				// configuration; if it is missing, the flag is cleared, so the getter answers Off
				// and the setter does nothing.
				if ((m_Focus = (MTBCtrlComponent)m_Device.Root.GetComponentFullConfig("MTBFocus")) == null)
				{
					m_HasParfocalCorrection = false;
				}
			}

			// A sub-component whose own finishing fails is dropped, so its interface property
			// returns null from then on.
			if ((m_ParfocalParcentralValues != null) 
				&& (!m_ParfocalParcentralValues.FinishInitialization()))
			{
				m_ParfocalParcentralValues = null;
			}

			// Statistics are dropped the same way. Immersion, the UI controller and objective
			// protection are not checked here.
			if ((m_Statistics != null)
				&& (!m_Statistics.FinishInitialization()))
			{
				m_Statistics = null;
			}
			return true;
		}

		#endregion Init

		#region Properties

		public bool HasParfocalCorrection { get { return m_HasParfocalCorrection; } }
		public MTBOnOff ParfocalCorrection 
		{ 
			get
			{
				// Access needs at least one of HardwareControl or LocalControl in m_Accessibility.
				// For example, only LocalControl set gives a nonzero AND and passes, while neither
				// set gives 0 and throws NotControllable. The same test guards every getter,
				// setter and key method below.
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				// The presence check comes after the access check, so an absent feature still
				// throws when access is denied.
				if (!m_HasParfocalCorrection)
					return MTBOnOff.Off;
				// Wenn nicht Simulation, dann serverwert warten
				if (!IsMonitoring)
				{
					// The order is read, raise, then store; because the event compares against the
					// old cache, storing first would suppress every event.
					MTBOnOff dummy = ReadParfocalCorrectionOnOff();
					this.OnMTBParfocalCorrectionChangedEvent(dummy);
					m_ParfocalCorrectionOnOff = dummy;		// event description says o fire only, when value changed!
				}
				// In monitoring mode this returns the cached value without a hardware read.
				return m_ParfocalCorrectionOnOff; 
			}
			set
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasParfocalCorrection)
					return;
				// The setter only sends the command. In this class the cache changes only when a
				// getter reads the hardware, so a following read in monitoring mode still returns
				// the old value.
				SetParfocalCorrectionOnOffCmd(value);
			}
		}

		public bool HasParfocalCorrectionSilentMode { get { return m_HasParfocalCorrectionSilentMode; } }
		public MTBOnOff ParfocalCorrectionSilentModeOnOff 
		{ 
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasParfocalCorrectionSilentMode)
					return MTBOnOff.Off;
				if (!IsMonitoring)
				{
					// Same read, raise, store order as ParfocalCorrection, using the silent-mode
					// hook, event and cache.
					MTBOnOff dummy = ReadParfocalCorrectionSilentModeOnOff();
					this.OnMTBParfocalCorrectionSilentModeOnOffChangedEvent(dummy);
				m_ParfocalCorrectionSilentModeOnOff = dummy;		// event description says to fire only, when value changed!
				}
				return m_ParfocalCorrectionSilentModeOnOff;
			}
			set
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasParfocalCorrectionSilentMode)
					return;
				SetParfocalCorrectionSilentModeOnOffCmd(value);
			}
		}

		/// <summary>
		/// Returns the modes parsed from XML without an accessibility check.
		/// </summary>
		public  MTBLightManagerModes LightManagerModes { get { return m_LightManagerModes; } }
		public  MTBLightManagerModes LightManagerMode
		{
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				// Wenn nicht Simulation, dann serverwert warten
				if (!IsMonitoring)
				{
					// No presence flag applies: once access is allowed, every read outside
					// monitoring queries the hardware.
					MTBLightManagerModes dummy = ReadLightManagerMode();
					this.OnMTBLightManagerModeChangedEvent(dummy);
					m_LightManagerMode = dummy;		// event description says to fire only, when value changed!
				}
				return m_LightManagerMode;
			}
			set
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				// Enum.IsDefined with the type of m_LightManagerModes accepts only named members
				// of that enum. A flag combination without a name of its own, or an out-of-range
				// integer cast to the type, throws ERR_COMMAND_FAILED with the mode-not-available
				// text.
				if (!Enum.IsDefined(m_LightManagerModes.GetType(), value))
					throw new MTBException(MTBResource.Instance.GetResString("errCommand"), MTBExceptionCode.ERR_COMMAND_FAILED, new[] { MTBResource.Instance.GetResString("lmModeNotAvailable") });
				SetLightManagerModeCmd(value);
			}
		}

		public bool HasLightManagerTemporaryOnOff { get { return m_HasLightManagerTemporaryOnOff; } }
		public MTBOnOff LightManagerTemporaryOnOff 
		{ 
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasLightManagerTemporaryOnOff)
					return MTBOnOff.Off;
				if (!IsMonitoring)
				{
					// Same read, raise, store order, using the temporary light manager hook.
					MTBOnOff dummy = ReadLightManagerTemporaryOnOff();
					this.OnMTBLightManagerTemporaryOnOffChangedEvent(dummy);
				    m_LightManagerTemporaryOnOff = dummy;		// event description says to fire only, when value changed!
				}
				return m_LightManagerTemporaryOnOff; 
			}
			set
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasLightManagerTemporaryOnOff)
					return;

				SetLightManagerTemporaryOnOffCmd(value);
			}
		}

		/// <summary>
		/// Like the other presence flags, this only reports the field and skips the accessibility
		/// check.
		/// </summary>
		public  bool HasDazzleProtection { get { return m_HasDazzleProtection; } }
		public  MTBOnOff DazzleProtectionOnOff
		{
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasDazzleProtection)
					return MTBOnOff.Off;
				// Wenn nicht Simulation, dann serverwert warten
				if (!IsMonitoring)
				{
					// Same read, raise, store order, using the dazzle protection hook.
					MTBOnOff dummy = ReadDazzleProtectionOnOff();
					this.OnMTBDazzleProtectionOnOffChangedEvent(dummy);
				    m_DazzleProtectionOnOff = dummy;		// event description says to fire only, when value changed!
				}
				return m_DazzleProtectionOnOff;
			}
			set
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasDazzleProtection)
					return;
				SetDazzleProtectionOnOffCmd(value);
			}
		}

		/// <summary>
		/// Returns the stored set without an accessibility check.
		/// </summary>
		public  MTBContrastManagerModes ContrastManagerModes { get { return m_ContrastManagerModes; } }
		public  MTBContrastManagerModes ContrastManagerMode
		{
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				// Wenn nicht Simulation, dann serverwert warten
				if (!IsMonitoring)
				{
					// Like LightManagerMode, this has no presence flag, so reads outside
					// monitoring always query the hardware.
					MTBContrastManagerModes dummy = ReadContrastManagerMode();
					this.OnMTBContrastManagerModeChangedEvent(dummy);
					m_ContrastManagerMode = dummy;		// event description says to fire only, when value changed!
				}
				return m_ContrastManagerMode;
			}
			set
			{
                if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				// Same named-member check as LightManagerMode, here against the contrast manager
				// modes type.
				if (!Enum.IsDefined(m_ContrastManagerModes.GetType(), value))
					throw new MTBException(MTBResource.Instance.GetResString("errCommand"), MTBExceptionCode.ERR_COMMAND_FAILED, new[] { MTBResource.Instance.GetResString("cmModeNotAvailable") });
				SetContrastManagerModeCmd(value);
			}
		}

		/// <summary>
		/// Read-only. Outside monitoring it refreshes the set of contrast methods from
		/// ReadContrastManagerContrastMethods and announces changes through its own event.
		/// </summary>
		public MTBContrastManagerContrastMethods ContrastManagerContrastMethods 
		{ 
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				// Wenn nicht Simulation, dann serverwert warten
				if (!IsMonitoring)
				{
					MTBContrastManagerContrastMethods dummy = ReadContrastManagerContrastMethods();
					this.OnMTBContrastManagerContrastMethodsChangedEvent(dummy);
					m_ContrastManagerContrastMethods = dummy;		// event description says to fire only, when value changed!
				}
				return m_ContrastManagerContrastMethods; 
			}
		}

		public MTBContrastManagerContrastMethods ContrastManagerContrastMethod 
		{ 
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				// Wenn nicht Simulation, dann serverwert warten
				if (!IsMonitoring)
				{
					// Updates the current method only; the set of methods is refreshed through
					// ContrastManagerContrastMethods.
					MTBContrastManagerContrastMethods dummy = ReadContrastManagerContrastMethod();
					this.OnMTBContrastManagerContrastMethodChangedEvent(dummy);
					m_ContrastManagerContrastMethod = dummy;		// event description says to fire only, when value changed!
				}
				return m_ContrastManagerContrastMethod; 
			}
			set
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				// Unlike the mode setters, no enum check is made before the method is forwarded.
				SetContrastManagerContrastMethodCmd(value);
			}
		}

		#region IMTBKeyFunctions
		public IMTBKeyFunctions KeyFunctions
		{
			get
			{
				// Callers get this object through the key interface only when keys exist; with
				// m_KeyCount 0 they get null.
				if (m_KeyCount == 0)
					return null;
				return this;
			}
		}

		public int KeyCount { get { return m_KeyCount; } }
		public bool HasKeyLabeling { get { return m_HasLabeling; } }
		
		/// <summary>
		/// sets the label for a key
		/// no changes if key does not exist or HasKeyLabeling is false
		/// </summary>
		/// <param name="keyIndex">index</param>
		/// <param name="label">label</param>
		public void SetKeyLabel(int keyIndex,  string label)
		{
			// SetKeyLabel does not check HasKeyLabeling or the key index; any such limits are left
			// to SetKeyLabelCmd.
			if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			SetKeyLabelCmd(keyIndex, label);
		}

		/// <summary>
		/// returns the label for a key
		/// empty string if the key does not exist
		/// </summary>
		/// <param name="keyIndex">index</param>
		/// <returns>label</returns>
		public string GetKeyLabel(int keyIndex) 
		{ 
			if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			// Labels turned off, or an index at or beyond m_KeyCount (for example index 4 with 4
			// keys), yield an empty string without a hardware read or a cache write.
			if (!m_HasLabeling) return string.Empty;
			if (keyIndex >= m_KeyCount) return string.Empty;
			// Wenn nicht Simulation, dann serverwert warten
			if (!IsMonitoring)
			{
				string dummy = ReadKeyLabel(keyIndex);
				// Event first, then store, as with the on/off properties. Assigning through the
				// ArrayList indexer only replaces an existing entry, so m_KeyLabels must already
				// hold an entry at keyIndex.
				this.OnMTBKeyFunctionsLabelChangedEvent(keyIndex, dummy);
				m_KeyLabels[keyIndex] = dummy;		// event description says to fire only, when value changed!
			}
			// The cast expects the cached entry to be a string.
			return (string)m_KeyLabels[keyIndex]; 
		}
		
		/// <summary>
		/// returns if vitual key execution is possible
		/// </summary>
		public bool HasVirtualKeyExecution { get { return m_HasVirtualKeyExecution; } }
		
		/// <summary>
		/// executes a virtual key
		/// </summary>
		/// <param name="keyIndex">key index</param>
		/// <param name="mode">execute key directly or after changing focus</param>
		/// <returns>true if action started successful</returns>
		public bool ExecuteVirtualKey(int keyIndex, MTBCmdSetModes mode) 
		{ 
			if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			// Passes -1 as the timeout when the caller gives none; how that value is handled is
			// left to ExecuteVirtualKeyCmd.
			return ExecuteVirtualKeyCmd(keyIndex, mode, -1);
		}

		/// <summary>
		/// executes a virtual key
		/// </summary>
		/// <param name="keyIndex">key index</param>
		/// <param name="mode">execute key directly or after changing focus</param>
		/// <param name="timeout">timeout is used for execution if focus change was needed</param>
		/// <returns>true if action started successful</returns>		
		public bool ExecuteVirtualKey(int keyIndex, MTBCmdSetModes mode, int timeout)
		{ 
			if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			// Only the accessibility check is made here; HasVirtualKeyExecution is not consulted
			// before the hook runs.
			return ExecuteVirtualKeyCmd(keyIndex, mode, timeout);
		}
		#endregion IMTBKeyFunctions

		public bool HasCondenserFocusing { get { return m_HasCondenserFocusing; } }
		public MTBOnOff CondenserFocusingOnOff 
		{ 
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasCondenserFocusing)
					return MTBOnOff.Off;
				if (!IsMonitoring)
				{
					// Same read, raise, store order, using the condenser focusing hook and its
					// event method.
					MTBOnOff dummy = ReadCondenserFocusingOnOff();
					this.OnMTBCondenserFocusingChangedEvent(dummy);
				    m_CondenserFocusingOnOff = dummy;		// event description says to fire only, when value changed!
				}
				return m_CondenserFocusingOnOff; 
			}
			set
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasCondenserFocusing)
					return;

				SetCondenserFocusingOnOffCmd(value);
			}
		}

		public bool HasCurrentFeedOnOff { get { return m_HasCurrentFeedOnOff; } }
		public MTBOnOff CurrentFeedOnOff 
		{
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasCurrentFeedOnOff)
					return MTBOnOff.Off;
				// Wenn nicht Simulation, dann serverwert warten
				if (!IsMonitoring)
				{
					// Same read, raise, store order, using the current feed hook.
					MTBOnOff dummy = ReadCurrentFeedOnOff();
					this.OnMTBCurrentFeedChangedEvent(dummy);
				    m_CurrentFeedOnOff = dummy;		// event description says to fire only, when value changed!
				}
				return m_CurrentFeedOnOff;
			}
			set
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasCurrentFeedOnOff)
					return;
				
				SetCurrentFeedOnOffCmd(value);
			}
		}

		/// <summary>
		/// This property reports m_HasLoadWorkCoupling, whose field name differs from the property
		/// name.
		/// </summary>
		public bool HasLoadWorkCouplingOnOff { get { return m_HasLoadWorkCoupling; } }
		public MTBOnOff LoadWorkCouplingOnOff
		{
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasLoadWorkCoupling)
					return MTBOnOff.Off;
				if (!IsMonitoring)
				{
					// Same read, raise, store order, using the load/work coupling hook.
					MTBOnOff dummy = ReadLoadWorkCouplingOnOff();
					this.OnMTBLoadWorkCouplingOnOffChanged(dummy);
				    m_LoadWorkCouplingOnOff = dummy;		// event description says to fire only, when value changed!
				}
				return m_LoadWorkCouplingOnOff;
			}
			set
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasLoadWorkCoupling)
					return;
				SetLoadWorkCouplingOnOffCmd(value);
			}
		}

		/// <summary>
		/// The field behind this property is m_HasVignettingFreeMode; it also gates the temporary
		/// on/off property below.
		/// </summary>
		public bool HasVignettingFreeModeTemporaryOnOff { get { return m_HasVignettingFreeMode; } }
		public MTBOnOff VignettingFreeModeTemporaryOnOff 
		{ 
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasVignettingFreeMode)
					return MTBOnOff.Off;
				if (!IsMonitoring)
				{
					// Same read, raise, store order, using the temporary vignetting-free mode
					// hook.
					MTBOnOff dummy = ReadVignettingFreeModeTemporaryOnOff();
					this.OnMTBVignettingFreeModeTemporaryOnOffChanged(dummy);
				    m_VignettingFreeModeTemporaryOnOff = dummy;		// event description says to fire only, when value changed!
				}
				return m_VignettingFreeModeTemporaryOnOff;
			}
			set
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasVignettingFreeMode)
					return;
				
				SetVignettingFreeModeTemporaryOnOffCmd(value);
			}
		}

		public MTBLaserSafety LaserSafety
		{
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				// Has no presence flag and no setter: once access is allowed, every read outside
				// monitoring queries the laser safety state.
				if (!IsMonitoring)
				{
					MTBLaserSafety dummy = ReadLaserSafety();
					this.OnMTBLaserSafetyChanged(dummy);
				    m_LaserSafety = dummy;		// event description says to fire only, when value changed!
				}
				return m_LaserSafety;
			}
		}

		public bool HasParcentralCorrection { get { return m_HasParcentralCorrection; } }
		public MTBOnOff ParcentralCorrectionOnOff 
		{ 
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasParcentralCorrection)
					return MTBOnOff.Off;
				// Wenn nicht Simulation, dann serverwert warten
				if (!IsMonitoring)
				{
					// Same read, raise, store order, using the parcentral correction hook.
					MTBOnOff dummy = ReadParcentralCorrectionOnOff();
					this.OnMTBParcentralCorrectionOnOffChangedEvent(dummy);
				    m_ParcentralCorrectionOnOff = dummy;		// event description says to fire only, when value changed!
				}
				return m_ParcentralCorrectionOnOff; 
			}
			set
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasParcentralCorrection)
					return;
				SetParcentralCorrectionOnOffCmd(value);
			}
		}

		public bool HasParcentralCorrectionSilentMode { get { return m_HasParcentralCorrectionSilentMode; } }
		public MTBOnOff ParcentralCorrectionSilentModeOnOff
		{
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasParcentralCorrectionSilentMode)
					return MTBOnOff.Off;
				if (!IsMonitoring)
				{
					// Same read, raise, store order, using the parcentral silent-mode hook.
					MTBOnOff dummy = ReadParcentralCorrectionSilentModeOnOff();
					this.OnMTBParcentralCorrectionSilentModeOnOffChangedEvent(dummy);
				    m_ParcentralCorrectionSilentModeOnOff = dummy;		// event description says to fire only, when value changed!
				}
				return m_ParcentralCorrectionSilentModeOnOff;
			}
			set
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasParcentralCorrectionSilentMode)
					return;

				SetParcentralCorrectionSilentModeOnOffCmd(value);
			}
		}

		/// <summary>
		/// These return the sub-component fields directly and without an accessibility check, so
		/// they are null when the Create hook returned false or initialization dropped the
		/// component.
		/// </summary>
		public IMTBParfocalParcentralValues ParfocalParcentralValues { get { return m_ParfocalParcentralValues; } }
		public IMTBStatistics Statistics { get { return m_Statistics; } }
		public IMTBImmersionHandling ImmersionHandling { get { return m_ImmersionHandling; } }
		public IMTBUIController UIController { get { return m_UIController; } }

		public bool HasObjectiveCorrFocusCorrection { get { return m_HasObjectiveCorrFocusCorrection; } }
		public MTBOnOff ObjectiveCorrFocusCorrection
		{
			get
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasObjectiveCorrFocusCorrection)
					return MTBOnOff.Off;
				if (!IsMonitoring)
				{
					// Same read, raise, store order, using the objective correction focus hook.
					MTBOnOff dummy = ReadObjectiveCorrFocusCorrectionOnOff();
					this.OnMTBObjectiveCorrFocusCorrectionChangedEvent(dummy);
					m_ObjectiveCorrFocusCorrectionOnOff = dummy;		// event description says to fire only, when value changed!
				}
				return m_ObjectiveCorrFocusCorrectionOnOff;
			}
			set
			{
				if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
				if (!m_HasObjectiveCorrFocusCorrection)
					return;
				// Forwards only when the feature is present; ObjectiveCorrFocusCorrectionAllowed
				// is not consulted here.
				SetObjectiveCorrFocusCorrectionOnOffCmd(value);
			}
		}

		/// <summary>
		/// Null unless CreateObjectiveProtection assigned the field during InitFromHardware.
		/// </summary>
		public IMTBObjectiveProtection ObjectiveProtection { get { return m_ObjectiveProtection; } }

		#endregion Properties
	}
}
