/*
 * Gives continual devices a trigger whose positions callers pass in a named unit and the device
 * holds as integers. Writes convert each position with PositionScales[unit].GetADValue and reads
 * convert back with GetScaledValue. Every public method requires the readOnly bit in the owner's
 * Accessibility, and setters without a client ID also refuse any lock through IsLocked. For scaled
 * values they then call the client overload with "MTBServer" as ID, which checks accessibility
 * again and refuses a lock held by another client. Pointer limits and step-number limits pass
 * through as plain ints, and the IMTBContinualTrigger methods fix the mode to focusTrigger,
 * whereas the IMTBContinualTrigger2 ones take it from the caller.
 */
namespace ZENLELIO.MTB.MicControl {
	using System;

	using log4net;

	using ZENLELIO.MTB.Api;

	/// <summary>
	/// Implementaion of an continual trigger
	/// </summary>
	public abstract class MTBContinualTrigger : MTBBaseTrigger, IMTBContinualTrigger {
		/// <summary>
		/// The continual device given to the constructor, also handed to the base; it supplies
		/// Accessibility, the lock state and the PositionScales used for every conversion.
		/// </summary>
		protected MTBCtrlContinual m_OwnerContinual;
		/// <summary>
		/// Unscaled marker for an undefined or ending list value: it ends lists sent to the device
		/// and is what the entry and step hooks return by default. The field is protected and not
		/// readonly, and every check below reads its current value.
		/// </summary>
		protected int m_UndefinedListValue = Int32.MinValue;
		#region cld
		/// <summary>
		/// Keeps its own typed reference to the device so the methods can reach PositionScales,
		/// which the base reference does not give here.
		/// </summary>
		public MTBContinualTrigger(MTBCtrlContinual continual) : base(continual) {
			m_OwnerContinual = continual;
        }
		#endregion

		#region auxiliary methods for subclasses
        /// <summary>
        /// Default hooks: reads return an empty array or m_UndefinedListValue, writes return false
        /// and send nothing. Only the list and entry hooks take a trigger mode.
        /// </summary>
        protected virtual int[] ReadTriggerPositionList(MTBTriggerMode mode) {
            return new int[0];
        }
        protected virtual bool SetTriggerPositionListCmd(MTBTriggerMode mode, int[] unscaledList) { return false; }
        protected virtual int ReadTriggerPositionListEntry(MTBTriggerMode mode, int index) {
            return m_UndefinedListValue;
        }
        protected virtual bool SetTriggerPositionListEntryCmd(MTBTriggerMode mode, int index, int entry) { return false; }

        /// <summary>
        /// numOfSteps defaults to Int32.MinValue directly, not to m_UndefinedListValue, because it
        /// is a count and is never scaled.
        /// </summary>
        protected virtual bool ReadTriggerStepDefinition(out int startPosition, out int stepSize, out int numOfSteps) {
            startPosition = m_UndefinedListValue;
            stepSize = m_UndefinedListValue;
            numOfSteps = Int32.MinValue;
            return false;
        }
        protected virtual bool SetTriggerStepDefinitionCmd(int startPosition, int stepSize, int numOfSteps) { return false; }

        /// <summary>
        /// The limit hooks default to false with zero out values, not the undefined marker.
        /// </summary>
        protected virtual bool ReadTriggerPositionListPointerLimits(out int lowerLimitIndex, out int upperLimitIndex) {
            lowerLimitIndex = 0;
            upperLimitIndex = 0;
            return false;
        }
        protected virtual bool SetTriggerPositionListPointerLimitsCmd(int lowerLimitIndex, int upperLimitIndex) { return false; }

        protected virtual bool ReadTriggerStepNumberLimits(out int lowerLimitStep, out int upperLimitStep) {
            lowerLimitStep = 0;
            upperLimitStep = 0;
            return false;
        }
        protected virtual bool SetTriggerStepNumberLimitsCmd(int lowerLimitStep, int upperLimitStep) { return false; }

        protected virtual bool ReadTriggerOutWindowLimits(out int lowerLimit, out int upperLimit) {
            lowerLimit = 0;
            upperLimit = 0;
            return false;
        }
        protected virtual bool SetTriggerOutWindowLimitsCmd(int lowerLimit, int upperLimit) { return false; }
		#endregion


		#region IMTBContinualTrigger
        /// <summary>
        /// Every element the hook returns is scaled, including any end marker it contains; an empty
        /// hook result gives an empty array.
        /// </summary>
        public double[] GetTriggerPositionList(string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            int[] unscaledValues = ReadTriggerPositionList(MTBTriggerMode.focusTrigger);

            double[] tempList = new double[unscaledValues.Length];
            for (int i = 0; i < unscaledValues.Length; i++) {
                tempList[i] = m_OwnerContinual.PositionScales[unit].GetScaledValue(unscaledValues[i]);
            }
            return tempList;
        }

        public bool SetTriggerPositionList(double[] list, string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // Delegates with "MTBServer" as client ID, so after IsLocked passes here, the client
            // overload repeats the accessibility check and applies IsLockedForOtherClient for that
            // ID.
            return SetTriggerPositionList("MTBServer", list, unit);
        }

        public bool SetTriggerPositionList(string clientID, double[] list, string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            int[] unscaledValues;
            int idx;
            // Sized to the smaller of the list length and the maximum, so values past the maximum
            // are dropped before conversion.
            unscaledValues = new int[Math.Min(list.Length, m_MaxTriggerPositionListLength)];
            // Example with a maximum of 10 and a list of 3 values without the sentinel: idx ends
            // at 3, the array grows to 4, and index 3 gets the sentinel. If the list holds 12
            // values, only the first 10 are kept.
            for(idx = 0; idx < Math.Min(list.Length, m_MaxTriggerPositionListLength); idx ++) {
                // Übersetzen von double nach int
                unscaledValues[idx] = m_OwnerContinual.PositionScales[unit].GetADValue(list[idx]);
                // The end test compares the caller's value, still in the unit, with the unscaled
                // marker as a double, so a marker must be passed as that raw number, not as a
                // scaled position. The value converted from it at idx is overwritten with the
                // marker below.
                if (list[idx] == m_UndefinedListValue)
                    break;
            }
            // Hinzufügen eines Endes, falls nicht die volle Liste genutzt wird.
            if (idx < m_MaxTriggerPositionListLength) {
                // There is no else branch: idx reaches the maximum only when the array already has
                // that length, so a full list goes out as it is, with no marker.
                Array.Resize(ref unscaledValues, idx + 1);
                unscaledValues[idx] = m_UndefinedListValue;
            }
            // Returns whatever the hook returns; with the default hook that is false.
            return SetTriggerPositionListCmd(MTBTriggerMode.focusTrigger, unscaledValues);
        }

        public double GetTriggerPositionListEntry(int index, string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            // An out-of-range index returns the marker as a raw double with no scaling, whereas
            // for a valid index whatever the hook returns is scaled, a marker included.
            if ((index < 0) || (index >= m_MaxTriggerPositionListLength))
                return Convert.ToDouble(m_UndefinedListValue);

            int res = ReadTriggerPositionListEntry(MTBTriggerMode.focusTrigger, index);
            return m_OwnerContinual.PositionScales[unit].GetScaledValue(res);
        }

        public bool SetTriggerPositionListEntry(int index, double entry, string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // Same delegation with "MTBServer" as in the list setter.
            return SetTriggerPositionListEntry("MTBServer", index, entry, unit);
        }
        public bool SetTriggerPositionListEntry(string clientID, int index, double entry, string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            // Checked after both access checks and before any conversion, so an out-of-range index
            // returns false without touching PositionScales.
            if ((index < 0) || (index >= m_MaxTriggerPositionListLength))
                return false;

            // A single entry gets no end-marker test: any value is converted and sent as it is.
            int res = m_OwnerContinual.PositionScales[unit].GetADValue(entry);
            return SetTriggerPositionListEntryCmd(MTBTriggerMode.focusTrigger, index, res);
        }

        /// <summary>
        /// numOfSteps passes through unchanged; start and step are scaled even when the hook
        /// returns false, so with the default hook the caller gets scaled marker values and false.
        /// </summary>
        public bool GetTriggerStepDefinition(out double startPosition, out double stepSize, string unit, out int numOfSteps) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            int us_startPosition;
            int us_stepSize;

            bool res = ReadTriggerStepDefinition(out us_startPosition, out us_stepSize, out numOfSteps);
            startPosition = m_OwnerContinual.PositionScales[unit].GetScaledValue(us_startPosition);
            stepSize = m_OwnerContinual.PositionScales[unit].GetScaledValue(us_stepSize);
            return res;
        }

        public bool SetTriggerStepDefinition(double startPosition, double stepSize, string unit, int numOfSteps) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // Delegates with "MTBServer"; the conversion happens only in the client overload.
            return SetTriggerStepDefinition("MTBServer", startPosition, stepSize, unit, numOfSteps);
        }

        public bool SetTriggerStepDefinition(string clientID, double startPosition, double stepSize, string unit, int numOfSteps) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            // Both start position and step size go through the same position conversion, each on
            // its own.
            int us_startPosition = m_OwnerContinual.PositionScales[unit].GetADValue(startPosition);
            int us_stepSize = m_OwnerContinual.PositionScales[unit].GetADValue(stepSize);
            return SetTriggerStepDefinitionCmd(us_startPosition, us_stepSize, numOfSteps);
        }

        /// <summary>
        /// Pointer limits are list indices and are not scaled in either direction.
        /// </summary>
        public bool GetTriggerPositionListPointerLimits(out int lowerLimitIndex, out int upperLimitIndex) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            return ReadTriggerPositionListPointerLimits(out lowerLimitIndex, out upperLimitIndex);
        }

        /// <summary>
        /// This setter calls its hook directly instead of delegating with "MTBServer", so only
        /// IsLocked applies and the values are not checked here.
        /// </summary>
        public bool SetTriggerPositionListPointerLimits(int lowerLimitIndex, int upperLimitIndex) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return SetTriggerPositionListPointerLimitsCmd(lowerLimitIndex, upperLimitIndex);
        }

        /// <summary>
        /// Checks only that no other client holds the lock; the indices are passed on as they are.
        /// </summary>
        public bool SetTriggerPositionListPointerLimits(string clientID, int lowerLimitIndex, int upperLimitIndex) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return SetTriggerPositionListPointerLimitsCmd(lowerLimitIndex, upperLimitIndex);
        }

        /// <summary>
        /// Step-number limits are counts and are not scaled either.
        /// </summary>
        public bool GetTriggerStepNumberLimits(out int lowerLimitStep, out int upperLimitStep) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            return ReadTriggerStepNumberLimits(out lowerLimitStep, out upperLimitStep);
        }

        /// <summary>
        /// Calls the hook directly like the pointer-limit setter, so IsLockedForOtherClient is
        /// never consulted here.
        /// </summary>
        public bool SetTriggerStepNumberLimits(int lowerLimitStep, int upperLimitStep) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return SetTriggerStepNumberLimitsCmd(lowerLimitStep, upperLimitStep);
        }

        public bool SetTriggerStepNumberLimits(string clientID, int lowerLimitStep, int upperLimitStep) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return SetTriggerStepNumberLimitsCmd(lowerLimitStep, upperLimitStep);
        }

        /// <summary>
        /// Both limits are scaled after the read, even when it returns false; with the default hook
        /// that means two scaled zeros.
        /// </summary>
        public bool GetTriggerOutWindowLimits(out double lowerLimit, out double upperLimit, string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            int us_lowerLimit;
            int us_upperLimit;

            bool res = ReadTriggerOutWindowLimits(out us_lowerLimit, out us_upperLimit);
            lowerLimit = m_OwnerContinual.PositionScales[unit].GetScaledValue(us_lowerLimit);
            upperLimit = m_OwnerContinual.PositionScales[unit].GetScaledValue(us_upperLimit);
            return res;
        }

        public bool SetTriggerOutWindowLimits(double lowerLimit, double upperLimit, string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // Delegates with "MTBServer", so conversion happens in one place.
            return SetTriggerOutWindowLimits("MTBServer", lowerLimit, upperLimit, unit);
        }

        public bool SetTriggerOutWindowLimits(string clientID, double lowerLimit, double upperLimit, string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            // Each limit is converted on its own; whether the lower one lies below the upper one
            // is not checked here.
            int us_lowerLimit = m_OwnerContinual.PositionScales[unit].GetADValue(lowerLimit);
            int us_upperLimit = m_OwnerContinual.PositionScales[unit].GetADValue(upperLimit);
            return SetTriggerOutWindowLimitsCmd(us_lowerLimit, us_upperLimit);
        }
        #endregion

        #region IMTBContinualTrigger2
        /// <summary>
        /// Same as the focusTrigger read above, but passes the caller's mode to the hook.
        /// </summary>
        public double[] GetTriggerPositionList(MTBTriggerMode mode, string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            int[] unscaledValues = ReadTriggerPositionList(mode);

            double[] tempList = new double[unscaledValues.Length];
            for (int i = 0; i < unscaledValues.Length; i++) {
                tempList[i] = m_OwnerContinual.PositionScales[unit].GetScaledValue(unscaledValues[i]);
            }
            return tempList;
        }

        public bool SetTriggerPositionList(MTBTriggerMode mode, double[] list, string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // Delegates with "MTBServer" and keeps the caller's mode.
            return SetTriggerPositionList("MTBServer", mode, list, unit);
        }

        public bool SetTriggerPositionList(string clientID, MTBTriggerMode mode, double[] list, string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            int[] unscaledValues;
            int idx;
            // Same truncation and end-marker rules as the focusTrigger list setter, with the mode
            // handed to the hook at the end.
            unscaledValues = new int[Math.Min(list.Length, m_MaxTriggerPositionListLength)];
            for (idx = 0; idx < Math.Min(list.Length, m_MaxTriggerPositionListLength); idx++) {
                // Translate double to int
                unscaledValues[idx] = m_OwnerContinual.PositionScales[unit].GetADValue(list[idx]);
                // As in the other list setter, the marker is recognised only as the raw unscaled
                // number given in the input.
                if (list[idx] == m_UndefinedListValue)
                    break;
            }
            // Add an end, if the whole list is not used.
            if (idx < m_MaxTriggerPositionListLength) {
                Array.Resize(ref unscaledValues, idx + 1);
                unscaledValues[idx] = m_UndefinedListValue;
            }

            return SetTriggerPositionListCmd(mode, unscaledValues);
        }

        /// <summary>
        /// Uses the same range rule as the focusTrigger overload, with the mode passed to the hook.
        /// </summary>
        public double GetTriggerPositionListEntry(MTBTriggerMode mode, int index, string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            // An out-of-range index yields the unscaled marker as a double, with no scaling.
            if ((index < 0) || (index >= m_MaxTriggerPositionListLength))
                return Convert.ToDouble(m_UndefinedListValue);

            // A marker returned by the hook is scaled like any other value.
            int res = ReadTriggerPositionListEntry(mode, index);
            return m_OwnerContinual.PositionScales[unit].GetScaledValue(res);
        }

        public bool SetTriggerPositionListEntry(MTBTriggerMode mode, int index, double entry, string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // Delegates with "MTBServer", keeping the mode.
            return SetTriggerPositionListEntry("MTBServer", mode, index, entry, unit);
        }

        public bool SetTriggerPositionListEntry(string clientID, MTBTriggerMode mode, int index, double entry, string unit) {
            if ((m_OwnerContinual.Accessibility & AccessRights.readOnly) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerContinual.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            // An out-of-range index returns false before any conversion or hook call.
            if ((index < 0) || (index >= m_MaxTriggerPositionListLength))
                return false;

            int res = m_OwnerContinual.PositionScales[unit].GetADValue(entry);
            // Sends the converted entry for the caller's mode; the result comes from the hook,
            // false by default.
            return SetTriggerPositionListEntryCmd(mode, index, res);
        }

        #endregion
    }
}
