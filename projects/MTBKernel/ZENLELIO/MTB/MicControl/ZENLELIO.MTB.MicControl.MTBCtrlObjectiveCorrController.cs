/*
 * Holds the correction modes of an objective, each a set of bounded parameters, constants and
 * formulas loaded from XML. Clients pick a mode, set parameter values, read the resulting working
 * distance and check the computed correction values against up to two servos. The storage
 * dictionary maps mode IDs to Mode objects, and m_CurrentModeID selects the one that every
 * parameter, working-distance and apply call reads; it starts at an empty "Undefined" mode, and
 * the protected SetCorrXML adds further ones. Every change of mode or parameter first clears the
 * applied flag and then raises events, and a target-position change of either servo clears the
 * flag too. InitFromHardware resolves and subscribes to the servos, and Dispose unsubscribes them
 * again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.Xml;
using System.Collections;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Each write has two overloads: the one without a client ID checks IsLocked, and the one with
    /// it checks IsLockedForOtherClient. SetParameterValue and ApplyParameters forward the first
    /// overload to the second under "MTBServer", so they pass both checks, while the two SetMode
    /// overloads each run only their own check.
    /// </summary>
    public class MTBCtrlObjectiveCorrController : MTBCtrlComponent, IMTBObjectiveCorrController
    {
        // --------------------------------------------------------------------
        // Private static members
        //

        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // --------------------------------------------------------------------
        // Private and protected members
        //

        protected Dictionary<string, Mode> m_ModeStorage;
        /// <summary>
        /// Key into m_ModeStorage for the active mode; SetMode only passes keys found in storage,
        /// so the indexer lookups below find an entry.
        /// </summary>
        protected string m_CurrentModeID;
        /// <summary>
        /// Starts false, so a first OnIsApplied(false) raises no event.
        /// </summary>
        protected bool m_IsApplied;

        /// <summary>
        /// Resolved in InitFromHardware; stays null when the objective names no servo or the lookup
        /// returns null, and ApplyParametersCmd then returns false for a non-NaN correction for
        /// that servo.
        /// </summary>
        protected MTBCtrlServo m_CorrectionServo1;
        protected MTBCtrlServo m_CorrectionServo2;

        // --------------------------------------------------------------------
        // Constructor
        //

        public MTBCtrlObjectiveCorrController(MTBCtrlDevice device)
            : base(device)
        {
            m_ModeStorage = new Dictionary<string, Mode>();
            m_ModeStorage.Add("Undefined", new Mode());
            m_CurrentModeID = "Undefined";

            // always possible
            m_AvailableCmdSetModes["SETMODE"] = MTBCmdSetModes.MTBCmdSetModesAutomatic;
            // possible only in experiment setup, when hardware positions are reachable
            m_AvailableCmdSetModes["APPLYPARAMETERS"] = MTBCmdSetModes.MTBCmdSetModesSimulation;
        }

        /// <summary>
        /// Must be assigned before InitFromHardware, which reads its two servo IDs.
        /// </summary>
        public MTBCtrlCorrObjective Objective
        {
            get;
            set;
        }

        /// <summary>
        /// Raises the mode event only on an actual change of ID, and stores the ID before any
        /// handler is dispatched. Handlers come from a snapshot of the invocation list, so
        /// unsubscribing one inside the loop does not disturb the iteration; a handler whose
        /// dispatch throws is removed and the exception is traced together with the remaining list.
        /// </summary>
        public void OnModeChanged(string modeID)
        {
            if (modeID == m_CurrentModeID)
                return;
            m_CurrentModeID = modeID;

            if (MTBModeChangedEvent != null)
            {
                foreach (MTBObjectiveCorrControllerModeChangedHandler cb in MTBModeChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, cb, modeID);
                    }
                    catch (Exception e)
                    {
                        MTBModeChangedEvent -= cb;
                        AsyncHelper.TraceEventException(e, MTBModeChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the mode and applied events, this one has no equality check and fires on every
        /// call, even when the value is unchanged; it dispatches through FireAndForgetRaw without
        /// the component's unique name.
        /// </summary>
        public void OnParameterValueChanged(string parameterID, double value)
        {
            if (MTBParameterValueChangedEvent != null)
            {
                foreach (MTBObjectiveCorrControllerParameterValueChangedHandler cb in MTBParameterValueChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForgetRaw(cb, parameterID, value);
                    }
                    catch (Exception e)
                    {
                        MTBParameterValueChangedEvent -= cb;
                        AsyncHelper.TraceEventException(e, MTBParameterValueChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Called after each parameter update. The distance is NaN when the mode has no "WD"
        /// formula or its evaluation fails, and it is reported all the same.
        /// </summary>
        public void OnWorkingDistanceChanged(double workingDistance)
        {
            if (MTBWorkingDistanceChangedEvent != null)
            {
                foreach (MTBObjectiveCorrControllerWorkingDistanceChangedHandler cb in MTBWorkingDistanceChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, cb, workingDistance);
                    }
                    catch (Exception e)
                    {
                        MTBWorkingDistanceChangedEvent -= cb;
                        AsyncHelper.TraceEventException(e, MTBWorkingDistanceChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as OnModeChanged: skip when the flag already has this value, otherwise
        /// store it first and then notify.
        /// </summary>
        public void OnIsApplied(bool isApplied)
        {
            if (isApplied == m_IsApplied)
                return;
            m_IsApplied = isApplied;

            if (MTBIsAppliedEvent != null)
            {
                foreach (MTBObjectiveCorrControllerIsAppliedHandler cb in MTBIsAppliedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, cb, isApplied);
                    }
                    catch (Exception e)
                    {
                        MTBIsAppliedEvent -= cb;
                        AsyncHelper.TraceEventException(e, MTBIsAppliedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the applied flag before announcing the mode means the applied event is
        /// dispatched before the mode event.
        /// </summary>
        protected void UpdateMode(string newModeID)
        {
            UpdateIsApplied(false);

            OnModeChanged(newModeID);
        }

        /// <summary>
        /// Writes the value into the parameter before computing the working distance, so the "WD"
        /// formula evaluates with the new value. The distance is taken from the current mode, so
        /// the parameter must belong to that mode for the reported distance to reflect it.
        /// </summary>
        protected void UpdateParameterValue(ModeParameter mp, double value)
        {
            UpdateIsApplied(false);

            mp.CurrentValue = value;

            OnParameterValueChanged(mp.ID, value);

            OnWorkingDistanceChanged(m_ModeStorage[m_CurrentModeID].GetWorkingDistance());
        }

        /// <summary>
        /// Single path for the applied flag, used by mode changes, parameter changes and servo
        /// moves.
        /// </summary>
        protected void UpdateIsApplied(bool isApplied)
        {
            OnIsApplied(isApplied);
        }

        /// <summary>
        /// Writes the calibration constants into every mode stored at that moment, including
        /// "Undefined"; modes that SetCorrXML adds afterwards do not receive them, so the call
        /// order matters. Example: (500, null) sets Cal0 to 500 in each mode and leaves any
        /// existing Cal1 untouched.
        /// </summary>
        protected void SetCorrCalibrationValues(int calibCorr1, int? calibCorr2)
        {
            foreach (KeyValuePair<string, Mode> mode in m_ModeStorage)
            {
                mode.Value.SetCalibrationValues(calibCorr1, calibCorr2);
            }
        }

        /// <summary>
        /// Parses obj/mode elements into Mode objects and adds them to storage. Each var becomes a
        /// parameter whose current value starts at its default, each const a named constant and
        /// each calc a formula string keyed by symbol. Any exception, such as a missing attribute,
        /// a number not in invariant format or a duplicate mode ID, makes it return false, but
        /// modes added before the failing one stay in storage.
        /// </summary>
        protected bool SetCorrXML(String xmlString)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver set, external resources referenced by the document are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.LoadXml(xmlString);

                // modes
                foreach (XmlNode modeNode in doc.SelectNodes("obj/mode"))
                {
                    // create new mode
                    Mode mode = new Mode(modeNode.Attributes["id"].InnerXml);

                    // Within a mode, a repeated var id replaces the earlier parameter.
                    foreach (XmlNode parameterNode in modeNode.SelectNodes("var"))
                    {
                        mode.Parameters[parameterNode.Attributes["id"].InnerXml] = new ModeParameter(parameterNode.Attributes["id"].InnerXml);
                        // The min and max attributes fill both the full and the recommended range,
                        // so the two ranges are identical.
                        mode.Parameters[parameterNode.Attributes["id"].InnerXml].Set(
                            parameterNode.Attributes["id"].InnerXml,
                            parameterNode.Attributes["symbol"].InnerXml,
                            parameterNode.Attributes["unit"].InnerXml,
                            double.Parse(parameterNode.Attributes["min"].InnerXml, System.Globalization.CultureInfo.InvariantCulture),
                            double.Parse(parameterNode.Attributes["max"].InnerXml, System.Globalization.CultureInfo.InvariantCulture),
                            double.Parse(parameterNode.Attributes["min"].InnerXml, System.Globalization.CultureInfo.InvariantCulture),
                            double.Parse(parameterNode.Attributes["max"].InnerXml, System.Globalization.CultureInfo.InvariantCulture),
                            double.Parse(parameterNode.Attributes["default"].InnerXml, System.Globalization.CultureInfo.InvariantCulture));
                    }

                    foreach (XmlNode constantNode in modeNode.SelectNodes("const"))
                    {
                        // Constants are keyed by their symbol; a repeated symbol keeps the last
                        // value.
                        mode.Constants[constantNode.Attributes["symbol"].InnerXml] = double.Parse(constantNode.Attributes["value"].InnerXml, System.Globalization.CultureInfo.InvariantCulture);
                    }

                    foreach (XmlNode formulaNode in modeNode.SelectNodes("calc"))
                    {
                        // InnerXml returns the content as markup, so escaped characters such as
                        // &lt; stay escaped in the stored formula text.
                        mode.Formulas[formulaNode.Attributes["symbol"].InnerXml] = formulaNode.InnerXml;
                    }

                    // Dictionary.Add throws on an ID already present, including "Undefined", and
                    // the catch turns that into false.
                    m_ModeStorage.Add(mode.ID, mode);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the two computed correction values against the servo position ranges; a NaN
        /// value means that correction has no formula or failed to evaluate, and it is skipped.
        /// Returns false if a needed servo is missing, throws MTBException if a rounded value lies
        /// outside the servo's AD limits, and returns true otherwise. cmdSetMode is not read in
        /// this implementation.
        /// </summary>
        protected virtual bool ApplyParametersCmd(MTBCmdSetModes cmdSetMode, double correction1, double correction2)
        {
            if (!Double.IsNaN(correction1))
            {
                // final commands
                if (m_CorrectionServo1 == null)
                    return false;
                // Math.Round uses banker's rounding by default: 1234.5 becomes 1234 and 1235.5
                // becomes 1236 before the inclusive range check.
                int z1 = (int)Math.Round(correction1);
                if (z1 < m_CorrectionServo1.MinPositionADValue || z1 > m_CorrectionServo1.MaxPositionADValue)
                {
                    throw new MTBException(MTBResource.Instance.GetResString("errObjectiveCorrControllerRange"), MTBExceptionCode.MTBMic_ObjectiveCorrControllerRange);
                }
            }
            if (!Double.IsNaN(correction2))
            {
                // final commands
                if (m_CorrectionServo2 == null)
                    return false;
                int z2 = (int)Math.Round(correction2);
                if (z2 < m_CorrectionServo2.MinPositionADValue || z2 > m_CorrectionServo2.MaxPositionADValue)
                {
                    throw new MTBException(MTBResource.Instance.GetResString("errObjectiveCorrControllerRange"), MTBExceptionCode.MTBMic_ObjectiveCorrControllerRange);
                }
            }

            return true;
        }

        /// <summary>
        /// Runs only after the base initialisation succeeds. It looks up each named servo in the
        /// device tree and subscribes to its target-position event; the cast throws if the ID names
        /// a component that is not a servo.
        /// </summary>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
                return false;

            if (!String.IsNullOrEmpty(Objective.CorrectionServo1ID))
            {
                m_CorrectionServo1 = (MTBCtrlServo)Device.Root.GetComponentFullConfig(Objective.CorrectionServo1ID);
                if (m_CorrectionServo1 != null)
                    m_CorrectionServo1.MTBTargetPositionChangedEvent += new MTBContinualTargetPositionChangedHandler(m_CorrectionServo1_MTBTargetPositionChangedEvent);
            }
            if (!String.IsNullOrEmpty(Objective.CorrectionServo2ID))
            {
                m_CorrectionServo2 = (MTBCtrlServo)Device.Root.GetComponentFullConfig(Objective.CorrectionServo2ID);
                if (m_CorrectionServo2 != null)
                    m_CorrectionServo2.MTBTargetPositionChangedEvent += new MTBContinualTargetPositionChangedHandler(m_CorrectionServo2_MTBTargetPositionChangedEvent);
            }

            return true;
        }

        /// <summary>
        /// Any target change of this servo marks the parameters as not applied, whatever the new
        /// positions are; the hashtable is not read.
        /// </summary>
        void m_CorrectionServo2_MTBTargetPositionChangedEvent(Hashtable targetPositions)
        {
            // value of parameters may not be correct if correction motors are moved manually

            UpdateIsApplied(false);
        }

        /// <summary>
        /// Same handling for the first servo.
        /// </summary>
        void m_CorrectionServo1_MTBTargetPositionChangedEvent(Hashtable targetPositions)
        {
            // value of parameters may not be correct if correction motors are moved manually

            UpdateIsApplied(false);
        }

        /// <summary>
        /// Unsubscribes with new delegate instances, which still removes the earlier subscriptions
        /// because delegates compare equal by target and method. Exceptions are swallowed so that
        /// base.Dispose in the finally block always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled)
                    log.Debug("Dispose");

                // unregister CorrectionServo EventHandler
                if (m_CorrectionServo1 != null)
                    m_CorrectionServo1.MTBTargetPositionChangedEvent -= new MTBContinualTargetPositionChangedHandler(m_CorrectionServo1_MTBTargetPositionChangedEvent);
                if (m_CorrectionServo2 != null)
                    m_CorrectionServo2.MTBTargetPositionChangedEvent -= new MTBContinualTargetPositionChangedHandler(m_CorrectionServo2_MTBTargetPositionChangedEvent);

            }
            catch
            {
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // --------------------------------------------------------------------
        // Mode handling
        //

        public string[] GetModesIDs()
        {
            // Throws unless the Available or Simulated flag is set; the same gate opens every
            // public accessor and command below.
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Includes the built-in "Undefined" mode; the order follows the dictionary's
            // enumeration.
            List<string> modeIDs = new List<string>(m_ModeStorage.Keys);

            return modeIDs.ToArray();
        }

        public string GetMode()
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            return m_CurrentModeID;
        }

        /// <summary>
        /// A null, empty or unknown ID returns false without changing anything. Surrounding spaces
        /// are trimmed first, so " ModeA " selects "ModeA". Selecting the current mode again raises
        /// no mode event, and the applied-flag step raises nothing if the flag is already false.
        /// </summary>
        public bool SetMode(string modeID)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            if (String.IsNullOrEmpty(modeID))
                return false;
            modeID = modeID.Trim();
            if (!m_ModeStorage.ContainsKey(modeID))
                return false;

            UpdateMode(modeID);

            return true; // no error
        }

        /// <summary>
        /// Same as SetMode(modeID), but the lock check passes when clientID itself holds the lock.
        /// </summary>
        public bool SetMode(string clientID, string modeID)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            if (String.IsNullOrEmpty(modeID))
                return false;
            modeID = modeID.Trim();
            if (!m_ModeStorage.ContainsKey(modeID))
                return false;

            UpdateMode(modeID);

            return true; // no error
        }

        // --------------------------------------------------------------------
        // Parameter handling
        //

        public string[] GetParameterIDs()
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Lists the parameters of the current mode only; "Undefined" has none, which gives an
            // empty array.
            List<string> parameterIDs = new List<string>(m_ModeStorage[m_CurrentModeID].Parameters.Keys);

            return parameterIDs.ToArray();
        }

        /// <summary>
        /// Out values are assigned before any early return, so on false the caller gets an empty
        /// unit, double.MinValue for every range bound and NaN as the default. On success they come
        /// from the current mode's parameter, whose recommended range equals the full range when
        /// loaded by SetCorrXML.
        /// </summary>
        public bool GetParameterDefinition(String parameterID, out string unit, out double minFullRangeValue, out double maxFullRangeValue, out double minRecommendedRangeValue, out double maxRecommendedRangeValue, out double defaultValue)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            unit = string.Empty;
            minFullRangeValue = double.MinValue;
            maxFullRangeValue = double.MinValue;
            minRecommendedRangeValue = double.MinValue;
            maxRecommendedRangeValue = double.MinValue;
            defaultValue = double.NaN;

            if (String.IsNullOrEmpty(parameterID))
                return false;
            parameterID = parameterID.Trim();
            if (!m_ModeStorage[m_CurrentModeID].Parameters.ContainsKey(parameterID))
                return false;

            ModeParameter param = m_ModeStorage[m_CurrentModeID].Parameters[parameterID];

            unit = param.Unit;
            minFullRangeValue = param.MinFullRangeValue;
            maxFullRangeValue = param.MaxFullRangeValue;
            minRecommendedRangeValue = param.MinRecommendedRangeValue;
            maxRecommendedRangeValue = param.MaxRecommendedRangeValue;
            defaultValue = param.DefaultValue;

            return true; // no error
        }

        public double GetParameterValue(String parameterID)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // NaN is the result for an empty or unknown ID.
            if (String.IsNullOrEmpty(parameterID))
                return double.NaN;
            parameterID = parameterID.Trim();
            if (!m_ModeStorage[m_CurrentModeID].Parameters.ContainsKey(parameterID))
                return double.NaN;

            return m_ModeStorage[m_CurrentModeID].Parameters[parameterID].CurrentValue;
        }

        public bool SetParameterValue(string parameterID, double value)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // The forwarded call repeats the accessibility check and then tests the lock for
            // "MTBServer".
            return SetParameterValue("MTBServer", parameterID, value);
        }

        public bool SetParameterValue(string clientID, string parameterID, double value)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            if (String.IsNullOrEmpty(parameterID))
                return false;
            parameterID = parameterID.Trim();
            if (!m_ModeStorage[m_CurrentModeID].Parameters.ContainsKey(parameterID))
                return false;

            ModeParameter param = m_ModeStorage[m_CurrentModeID].Parameters[parameterID];

            // Rejected values return false before anything changes, so no event fires. Example:
            // with min 0 and max 10, 10 is accepted and 10.5 is rejected.
            if (!param.CheckValue(value))
                return false;

            UpdateParameterValue(param, value);

            return true; // no error
        }

        // --------------------------------------------------------------------
        // Working distance handling
        //

        public double GetWorkingDistance()
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Evaluates the "WD" formula of the current mode on each call, using the current
            // parameter values and constants; NaN if the formula is missing or evaluation throws.
            return m_ModeStorage[m_CurrentModeID].GetWorkingDistance();
        }

        // --------------------------------------------------------------------
        // Commands
        //

        public bool ApplyParameters(MTBCmdSetModes cmdSetMode)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return ApplyParameters("MTBServer", cmdSetMode);
        }

        public bool ApplyParameters(string clientID, MTBCmdSetModes cmdSetMode)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            // Without a "CR0" formula nothing is checked and false is returned, even if "CR1"
            // exists; the built-in "Undefined" mode, which SetCorrXML gives no formulas, takes
            // this path.
            if (!m_ModeStorage[m_CurrentModeID].HasCorrection)
                return false;

            // Each formula is evaluated separately, so a missing or failing "CR1" gives NaN and
            // only servo 1 is checked.
            return ApplyParametersCmd(cmdSetMode, m_ModeStorage[m_CurrentModeID].GetCorrection(0), m_ModeStorage[m_CurrentModeID].GetCorrection(1));
        }

        // --------------------------------------------------------------------
        // Additional state readout
        //

        public bool IsApplied
        {
            get
            {
                return m_IsApplied;
            }
        }

        // --------------------------------------------------------------------
        // Events
        //

        public event MTBObjectiveCorrControllerModeChangedHandler MTBModeChangedEvent;

        public event MTBObjectiveCorrControllerParameterValueChangedHandler MTBParameterValueChangedEvent;

        public event MTBObjectiveCorrControllerWorkingDistanceChangedHandler MTBWorkingDistanceChangedEvent;

        public event MTBObjectiveCorrControllerIsAppliedHandler MTBIsAppliedEvent;

        // --------------------------------------------------------------------
        // IMTBEvenSink implementation
        //

        public string ClientID
        {
            // Always reports "MTBServer"; assigned values are discarded.
            get
            {
                return "MTBServer";
            }
            set
            {
            }
        }

        public void Advise(object toAdvise)
        {
        }

        public void Unadvise(object toUnadvise)
        {
        }

        // --------------------------------------------------------------------
        // Internal classes
        //

        protected class Mode
        {
            /// <summary>
            /// One correction mode: parameters by ID, constants and formulas by symbol, and a
            /// parser that evaluates a formula against the current parameter values and constants.
            /// </summary>
            public String ID { get; set; }

            private Dictionary<string, ModeParameter> m_Parameters;
            private Dictionary<string, double> m_Constants;
            private Dictionary<string, string> m_Formulas;

            /// <summary>
            /// One parser per mode, reused for every evaluation.
            /// </summary>
            private info.peltevia.math.ExpressionParser m_Parser;

            internal Mode(String id)
            {
                this.ID = id;
                this.m_Parameters = new Dictionary<string, ModeParameter>();
                this.m_Constants = new Dictionary<string, double>();
                this.m_Formulas = new Dictionary<string, string>();
                m_Parser = new info.peltevia.math.ExpressionParser();
            }

            /// <summary>
            /// Used for the built-in default mode that the controller's constructor creates.
            /// </summary>
            internal Mode()
                : this("Undefined")
            {
            }

            internal Dictionary<string, ModeParameter> Parameters { get { return this.m_Parameters; } }
            internal Dictionary<string, double> Constants { get { return this.m_Constants; } }
            internal Dictionary<string, string> Formulas { get { return this.m_Formulas; } }

            /// <summary>
            /// Calibration constants share the Constants dictionary with XML constants, so a const
            /// named Cal0 and this value overwrite each other, and whichever is written last wins.
            /// </summary>
            internal void SetCalibrationValues(int calibCorr1, int? calibCorr2)
            {
                m_Constants["Cal0"] = calibCorr1;
                if (calibCorr2.HasValue)
                    m_Constants["Cal1"] = calibCorr2.Value;
            }

            /// <summary>
            /// Keys are the lower-cased parameter symbols and constant names, and values are
            /// invariant-culture strings. Hashtable.Add throws if two entries lower-case to the
            /// same key, for example a parameter symbol "A" and a constant "a"; both callers catch
            /// this and return NaN.
            /// </summary>
            private Hashtable GetParamsHashtable()
            {
                // build hashtable with parameters and constants (symbol and value)
                Hashtable hashTable = new Hashtable();
                foreach (KeyValuePair<string, ModeParameter> param in Parameters)
                    hashTable.Add(param.Value.Symbol.ToLower(), param.Value.CurrentValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                foreach (KeyValuePair<string, double> constant in Constants)
                    hashTable.Add(constant.Key.ToLower(), constant.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));

                return hashTable;
            }

            public double GetWorkingDistance()
            {
                if (!Formulas.ContainsKey("WD"))
                    return double.NaN;

                double value;
                try
                {
                    // A new hashtable is built for each evaluation, so the result reflects the
                    // values at the time of the call.
                    value = m_Parser.Parse(Formulas["WD"], GetParamsHashtable());
                }
                catch (Exception)
                {
                    return double.NaN;
                }

                return value;
            }

            /// <summary>
            /// Only "CR0" decides whether the mode can be applied; "CR1" is optional.
            /// </summary>
            public bool HasCorrection
            {
                get
                {
                    return Formulas.ContainsKey("CR0");
                }
            }

            /// <summary>
            /// Index 0 maps to "CR0" and 1 to "CR1". A missing formula or any parse exception
            /// yields NaN, which ApplyParametersCmd treats as no correction.
            /// </summary>
            internal double GetCorrection(int corrValueNumber)
            {
                String formulaSpecifier = String.Format("CR{0}", corrValueNumber);
                if (!Formulas.ContainsKey(formulaSpecifier))
                    return double.NaN;

                double value;
                try
                {
                    value = m_Parser.Parse(Formulas[formulaSpecifier], GetParamsHashtable());
                }
                catch (Exception)
                {
                    return double.NaN;
                }

                return value;
            }
        }

        /// <summary>
        /// One adjustable value: the symbol used in formulas, its unit, full and recommended
        /// ranges, default and current value.
        /// </summary>
        protected class ModeParameter
        {
            internal String ID { get; set; }
            internal String Symbol { get; set; }
            internal String Unit { get; set; }
            internal double MinFullRangeValue { get; set; }
            internal double MaxFullRangeValue { get; set; }
            internal double MinRecommendedRangeValue { get; set; }
            internal double MaxRecommendedRangeValue { get; set; }
            internal double DefaultValue { get; set; }
            internal double CurrentValue { get; set; }

            /// <summary>
            /// Starts empty until Set fills it; SetCorrXML calls Set right after construction.
            /// </summary>
            internal ModeParameter(String id)
            {
                this.ID = id;

                SetEmpty();
            }

            /// <summary>
            /// Resets CurrentValue to the default, so setting the definition again discards any
            /// value stored before.
            /// </summary>
            internal void Set(String id, String symbol, String unit, double minFullRangeValue, double maxFullRangeValue, double minRecommendedRangeValue, double maxRecommendedRangeValue, double defaultValue)
            {
                this.ID = id;
                this.Symbol = symbol;
                this.Unit = unit;
                this.MinFullRangeValue = minFullRangeValue;
                this.MaxFullRangeValue = maxFullRangeValue;
                this.MinRecommendedRangeValue = minRecommendedRangeValue;
                this.MaxRecommendedRangeValue = maxRecommendedRangeValue;
                this.DefaultValue = defaultValue;
                this.CurrentValue = DefaultValue; // set current value to default value
            }

            /// <summary>
            /// All range bounds become double.MinValue, so CheckValue accepts only that value, and
            /// the default and current value become NaN.
            /// </summary>
            internal void SetEmpty()
            {
                this.Symbol = String.Empty;
                this.Unit = String.Empty;
                this.MinFullRangeValue = double.MinValue;
                this.MaxFullRangeValue = double.MinValue;
                this.MinRecommendedRangeValue = double.MinValue;
                this.MaxRecommendedRangeValue = double.MinValue;
                this.DefaultValue = double.NaN;
                this.CurrentValue = DefaultValue;
            }

            /// <summary>
            /// True for the state SetEmpty leaves; a parameter with a symbol or a numeric default
            /// is not empty.
            /// </summary>
            internal bool IsEmpty { get { return String.IsNullOrEmpty(Symbol) && double.IsNaN(DefaultValue); } }

            internal bool CheckValue(double value)
            {
                // Both bounds are inclusive, and any comparison with NaN is false, so NaN never
                // passes.
                return this.MinFullRangeValue <= value && value <= this.MaxFullRangeValue;
            }
        }
    }
}
