////////////////////////////////////////////////////////////////////////
// PROJECT NAME: MTBDeviceControllers
// MODULE NAME:  MTBCtrlZoom
// $Revision$
// $Date$
////////////////////////////////////////////////////////////////////////
using System;
using System.Collections;
using System.Reflection;

using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Controller class for a magnification changer
    /// </summary>
    public class MTBCtrlZoom : MTBCtrlServo, IMTBZoom
    {
        #region Constructors and destructor

        /// <summary>
        /// Initializes controller depending on used HAL system
        /// </summary>
        /// <param name="device">Parent device that provides communication via driver or appStandard</param>
        public MTBCtrlZoom(MTBCtrlDevice device)
            : base(device) { ; }

        #endregion

        #region Private methods

        /// <summary>
        /// Fires the vignetting free limit changed event
        /// </summary>
        /// <param name="limit">new vignetting limit</param>
        protected void OnVignettingFreeLimitChanged(int limit)
        {
            // Repeated reports of the same limit raise no event. This depends on
            // UpdateVignettingFreeLimit storing the new value after this call.
            if (limit == m_VignettingFreeLimit)
                return;

            // The limit is scaled into every unit before the handlers run, so all handlers get the
            // same values.
            Hashtable limits = GetScaledPositions(limit);

            if (MTBVignettingFreeLimitChangedEvent != null)
            {
                // Each handler is queued separately. A handler that cannot be queued is
                // unsubscribed, and the rest are still called.
                foreach (MTBZoomVignettingFreeLimitChangedHandler eventMethod in MTBVignettingFreeLimitChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, eventMethod, new object[] { limits });
                    }
                    catch (Exception ex)
                    {
                        MTBVignettingFreeLimitChangedEvent -= eventMethod;
                        AsyncHelper.TraceEventException(ex, MTBVignettingFreeLimitChangedEvent);
                    }
                }
            }
        }
        /// <summary>
        /// Gets vignetting free mode limit in AD value
        /// </summary>
        protected virtual int ReadVignettingFreeModeLimit()
        {
            // This base version always returns 0. A zoom with a real limit supplies its own value.
            return 0;
        }
        #endregion

        #region Internal methods

        protected void UpdateVignettingFreeLimit(int limit)
        {
            // The event must fire before the new value is stored. The changed-value check compares
            // the incoming limit with the stored one, so storing first would hide every change.
            OnVignettingFreeLimitChanged(limit);
            m_VignettingFreeLimit = limit;
        }
        #endregion

        #region Interface IMTBZoom

        /// <summary>
        /// Indicates whether zoom has a vignetting free limit or not
        /// </summary>
        public bool HasVignettingFreeLimit { get { return m_HasVignettingFreeLimit; } }
        /// <summary>
        /// Gets the vignetting free limit in the given algebraic unit
        /// </summary>
        /// <param name="unit">algebraic unit of the magnification value</param>
        public double GetVignettingFreeLimit(string unit)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // A zoom without a limit returns 0.0 in every unit and does not read the hardware.
            if (!m_HasVignettingFreeLimit)
                return 0.0;

            // When monitoring is off, the limit is read here, which may raise the change event.
            // When monitoring is on, the stored value is used.
            if (!this.IsMonitoring)
                UpdateVignettingFreeLimit(ReadVignettingFreeModeLimit());

            // An unknown unit string fails when the scale table is looked up.
            return m_PositionScales[unit].GetScaledValue(m_VignettingFreeLimit);
        }
        /// <summary>
        /// Event when the vignetting free limit of the zoom changed
        /// </summary>
        public event MTBZoomVignettingFreeLimitChangedHandler MTBVignettingFreeLimitChangedEvent;
        #endregion

        #region Protected fields

        /// <summary>
        /// has vignetting free limit?
        /// </summary>
        protected bool m_HasVignettingFreeLimit;
        /// <summary>
        /// vignetting free limit
        /// </summary>
        protected int m_VignettingFreeLimit;
        #endregion

        #region Preparation for logging

        /// <summary>
        /// Logger for this class
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
