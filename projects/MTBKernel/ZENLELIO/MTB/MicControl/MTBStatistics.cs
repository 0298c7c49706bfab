/*
 * Holds the life-period warning level of a microscope and exposes it to remote clients through
 * IMTBStatistics. Subclasses supply the hardware value by overriding ReadLifePeriodWarningLevel;
 * this base version always returns None. FinishInitialization reads the level once when
 * HasLifePeriodWarningLevel is set. Each property read refreshes the level from hardware whenever
 * the owning manager is not monitoring, and raises the change event if the level differs.
 */
using System;
using ZENLELIO.MTB.Api;
using System.Security.Permissions;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBStatistics : System.MarshalByRefObject, IMTBStatistics
	{
        protected MTBCtrlMicroscopeManager m_OwnerMicroscopeManager;

        /// <summary>
        /// Set through the internal setter; FinishInitialization checks it to decide whether to
        /// read the level.
        /// </summary>
        protected bool m_HasLifePeriodWarningLevel;
        protected MTBLifePeriodWarningLevel m_LifePeriodWarningLevel;

		#region Construction
        public MTBStatistics(MTBCtrlMicroscopeManager microscopeManager)
        {
            m_OwnerMicroscopeManager = microscopeManager;

            m_HasLifePeriodWarningLevel = false;
            m_LifePeriodWarningLevel = MTBLifePeriodWarningLevel.MTBLifePeriodWarningLevel_None;
        }
		#endregion Construction

        #region Initialization
        public virtual bool InitFromHardware()
        {
            return true;
        }

        public virtual bool FinishInitialization()
        {
            if (m_HasLifePeriodWarningLevel)
                m_LifePeriodWarningLevel = ReadLifePeriodWarningLevel();
            return true;
        }
        #endregion Initialization

        /// <summary>
        /// Fires only when the new level differs from the stored one, so callers must store the new
        /// level after calling this method.
        /// </summary>
        protected void OnLifePeriodWarningLevelChanged(MTBLifePeriodWarningLevel warningLevel)
        {
            if (warningLevel != m_LifePeriodWarningLevel)
            {
                if (MTBLifePeriodWarningLevelChangedEvent != null)
                {
                    foreach (MTBLifePeriodWarningLevelChangedHandler ev in MTBLifePeriodWarningLevelChangedEvent.GetInvocationList())
                    {
                        try
                        {
                            // Each handler is dispatched separately through AsyncHelper, so one
                            // handler cannot block the others.
                            AsyncHelper.FireAndForgetRaw(ev, new object[] { warningLevel });
                        }
                        catch (Exception ex)
                        {
                            // A handler whose dispatch throws is unsubscribed, and the exception
                            // is passed to TraceEventException.
                            MTBLifePeriodWarningLevelChangedEvent -= ev;
                            AsyncHelper.TraceEventException(ex, MTBLifePeriodWarningLevelChangedEvent);
                        }
                    }
                }
            }
        }

        protected virtual MTBLifePeriodWarningLevel ReadLifePeriodWarningLevel()
        {
            return MTBLifePeriodWarningLevel.MTBLifePeriodWarningLevel_None;
        }

        /// <summary>
        /// Returning null gives the remoting object an unlimited lifetime, so the proxy is not
        /// dropped while clients still hold it.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #region IMTBStatistics
        public bool HasLifePeriodWarningLevel
        {
            get { return m_HasLifePeriodWarningLevel; }
            internal set
            {
                m_HasLifePeriodWarningLevel = value;
            }
        }

        public MTBLifePeriodWarningLevel LifePeriodWarningLevel
        {
            get
            {
                // While the manager is monitoring, the cached level is returned unchanged;
                // otherwise the level is read again on every access.
                if (!m_OwnerMicroscopeManager.IsMonitoring)
                {
                    // Re-read LifePeriodWarningLevel from Hardware
                    MTBLifePeriodWarningLevel newWarningLevel = ReadLifePeriodWarningLevel();
                    // This must run before the assignment below, because the comparison inside
                    // uses the old stored level.
                    OnLifePeriodWarningLevelChanged(newWarningLevel);
                    m_LifePeriodWarningLevel = newWarningLevel;
                }
                return m_LifePeriodWarningLevel;
            }
        }

        public event MTBLifePeriodWarningLevelChangedHandler MTBLifePeriodWarningLevelChangedEvent;

        #endregion IMTBStatistics
	}
}
