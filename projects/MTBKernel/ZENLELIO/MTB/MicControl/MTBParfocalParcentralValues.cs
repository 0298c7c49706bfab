using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Security.Permissions;
using System.Linq;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Defines the behavior of an adjustment of the parfocal and parcentral values.
    /// </summary>
    public class MTBParfocalParcentralValues : MarshalByRefObject, IMTBParfocalParcentralValues
    {
        /// <summary>
        /// Fundamental class for indexing the adjusting values
        /// </summary>
        public class ValuesKey
        {
            /// <summary>
            /// The array is kept by reference, not copied. A caller that passes its own int[] and
            /// later changes it also changes this key, including a key already stored in a
            /// dictionary.
            /// </summary>
            private int[] m_ComponentPositions;

            public ValuesKey()
            {
                // An empty key equals every other empty key, because Equals compares the position
                // sequences element by element.
                m_ComponentPositions = new int[0];
            }

            public ValuesKey(params int[] componentPositions)
            {
                // With params, callers may write new ValuesKey(3) or new ValuesKey(3, 1). Both
                // forms end up as the position array used for equality.
                m_ComponentPositions = componentPositions;
            }

            public int[] ComponentPositions
            {
                get
                {
                    return m_ComponentPositions;
                }
            }

            public override int GetHashCode()
            {
                int result = 0;
                for (int i = 0; i < m_ComponentPositions.Length; i++)
                    result &= (m_ComponentPositions[i] << (i * 8));
                return result;
            }

            /// <summary>
            /// Keys are equal only when they hold the same positions in the same order. For example
            /// {2, 1} and {1, 2} are different keys. Comparing with null or with any object that is
            /// not a ValuesKey gives false.
            /// </summary>
            public override bool Equals(object obj)
            {
                ValuesKey other = obj as ValuesKey;
                if (other == null)
                    return false;

                return other.ComponentPositions.SequenceEqual(this.ComponentPositions);
            }
        };
        #region Variables

        /// <summary>
        /// The owner of the focus of this.
        /// </summary>
        protected MTBCtrlMicroscopeManager m_OwnerMicroscopeManager;

        /// <summary>
        /// The component which controls the focus.
        /// </summary>
        protected MTBCtrlAxis m_Focus;

        /// <summary>
        /// The component which controls the x-axis.
        /// </summary>
        protected MTBCtrlAxis m_XAxis;

        /// <summary>
        /// The component which controls the y-axis.
        /// </summary>
        protected MTBCtrlAxis m_YAxis;

        /// <summary>
        /// The objective changer which should be used with this.
        /// </summary>
        protected MTBCtrlChanger m_ObjectiveChanger;

        /// <summary>
        /// A list of parcentral values.
        /// </summary>
        protected Dictionary<ValuesKey, int[]> m_Values;

        /// <summary>
        /// Indicates whether this has a parfocal value.
        /// </summary>
        protected bool m_HasParfocalValues;

        /// <summary>
        /// Indicates whether this has a parcentral value.
        /// </summary>
        protected bool m_HasParcentralValues;

        /// <summary>
        /// The ids of the components which are required during the initialization of this.
        /// </summary>
        protected List<string> m_ComponentIDsOfValues;
        #endregion

        #region Construction and Initializing
        /// <summary>
        /// Construction with the parameter of the MTBMicControl instance.
        /// </summary>
        /// <param name="microscopeManager">The microscope manager which this belongs to.</param>
        public MTBParfocalParcentralValues(MTBCtrlMicroscopeManager microscopeManager)
        {
            // The manager is used later for the component lookups, the monitoring flag, the
            // correction flags and all lock checks, so it must not be null.
            m_OwnerMicroscopeManager = microscopeManager;
            // The dictionary starts empty. GetValues and the change events only act on keys that
            // ReadAllValues or GetValues have stored.
            m_Values = new Dictionary<ValuesKey, int[]>();
            m_HasParfocalValues = false;
            m_HasParcentralValues = false;
            m_ComponentIDsOfValues = new List<string>();
            // The objective changer is listed as required because ReadAllValues walks through its
            // positions to build the key set.
            m_ComponentIDsOfValues.Add("MTBObjectiveChanger");
        }

        public Dictionary<MTBParfocalParcentralValues.ValuesKey, int[]> Values
        {
            get { return m_Values; }
        }

        /// <summary>
        /// Fills this instance with the parameters of the given new XmlNode.
        /// </summary>
        /// <param name="node">The new XmlNode which should be used for the assignment of the parameters of this.</param>
        public virtual void InitFromXML(XmlNode node)
        {
        }

        /// <summary>
        /// Fills this instance with the parameters of the given component node (The
        /// given component node is a node of MTBMicControl.CompleteConfigurationXmlNode).
        /// </summary>
        public virtual void Init()
        {
            // Init must run before InitFromHardware and FinishInitialization, because both read
            // the component fields assigned here.
            m_Focus = (MTBCtrlAxis)m_OwnerMicroscopeManager.Device.Root.GetComponentFullConfig("MTBFocus");
            MTBCtrlStage stage = (MTBCtrlStage)m_OwnerMicroscopeManager.Device.Root.GetComponentFullConfig("MTBStage");
            // Without a stage, both axes stay null. Parcentral values are then neither converted
            // nor reported, and FinishInitialization leaves HasParcentralValues false.
            m_XAxis = stage != null ? (MTBCtrlAxis)stage.XAxis : null;
            m_YAxis = stage != null ? (MTBCtrlAxis)stage.YAxis : null;
            m_ObjectiveChanger = (MTBCtrlChanger)m_OwnerMicroscopeManager.Device.Root.GetComponentFullConfig("MTBObjectiveChanger");
        }

        /// <summary>
        /// Fills this instance with the parameters from the hardware.
        /// </summary>
        /// <remarks>This function is used to create a default configuration. </remarks>
        /// <returns>The member is successfully initialized from the hardware. </returns>
        public virtual bool InitFromHardware()
        {
            // Only a manual or motorized objective changer is accepted. For any other
            // motorization, or with no changer at all, the method returns false and m_Values is
            // left unchanged.
            if (m_ObjectiveChanger == null ||
                (m_ObjectiveChanger.Motorization != MTBMotorization.Manual &&
                 m_ObjectiveChanger.Motorization != MTBMotorization.Motorized))
                return false;

            Dictionary<ValuesKey, int[]> valuesList;
            if (!ReadAllValues(out valuesList))
                return false;

            // The whole dictionary is replaced. Any entry that was not read again here is dropped.
            m_Values = valuesList;

            return true;
        }

        /// <summary>
        /// Finish the configuration of the derived component after the initalizing phase
        /// </summary>
        public virtual bool FinishInitialization()
        {
            // Each flag needs both the axis component and the matching correction setting on the
            // manager. A stage with only one axis present gives no parcentral values.
            m_HasParfocalValues = (m_Focus != null && m_OwnerMicroscopeManager.HasParfocalCorrection);
            m_HasParcentralValues = (m_XAxis != null && m_YAxis != null && m_OwnerMicroscopeManager.HasParcentralCorrection);
            return true;
        }
        protected virtual bool ReadAllValues(out Dictionary<ValuesKey, int[]> valuesList)
        {
            valuesList = new Dictionary<ValuesKey, int[]>();
            // Changer positions are 1-based, and MaxPosition is included. For example, MaxPosition
            // 6 reads keys {1} to {6}. A position whose read fails is skipped, not treated as an
            // error, so this method always returns true.
            for (int changerPos = 1; changerPos <= m_ObjectiveChanger.MaxPosition; changerPos++)
            {
                int[] values;
                if (ReadValues(new int[] { changerPos }, out values))
                    valuesList.Add(new ValuesKey(changerPos), values);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// An event fires only when the key is already stored and the stored value differs. The
        /// first read for a key never raises an event. Callers must call this before overwriting
        /// m_Values[key], otherwise the comparison sees the new value.
        /// </summary>
        protected void OnParfocalValueChangedEvent(int[] componentPositions, int parfocalValue)
        {
            ValuesKey key = new ValuesKey(componentPositions);
            // Index 0 of each stored array is the parfocal (focus) value. Indexes 1 and 2 hold the
            // X and Y parcentral values.
            if (m_Values != null && m_Values.ContainsKey(key) && m_Values[key][0] != parfocalValue)
            {
                if (MTBParfocalValueChangedEvent != null && m_Focus != null)
                {
                    // The raw value is converted once into a table of scaled positions, and the
                    // same table is passed to every handler.
                    Hashtable positions = m_Focus.GetScaledPositions(parfocalValue);
                    // Each subscriber is dispatched separately, so a handler whose dispatch throws
                    // can be removed without stopping delivery to the others.
                    foreach (MTBParfocalParcentralValueChangedHandler handler in MTBParfocalValueChangedEvent.GetInvocationList())
                    {
                        try
                        {
                            // async event
                            AsyncHelper.FireAndForgetRaw(handler, new object[] { componentPositions, positions });
                        }
                        catch (Exception e)
                        {
                            // A handler whose dispatch throws is unsubscribed for good and will
                            // get no later events.
                            MTBParfocalValueChangedEvent -= handler;
                            // trace special exception
                            AsyncHelper.TraceEventException(e, MTBParfocalValueChangedEvent);
                        }
                    }
                }
            }
        }

        protected void OnParcentralXValueChangedEvent(int[] componentPositions, int parcentralValue)
        {
            ValuesKey key = new ValuesKey(componentPositions);
            // Same rule as for the parfocal value, but it compares index 1, the X parcentral
            // value.
            if (m_Values != null && m_Values.ContainsKey(key) && m_Values[key][1] != parcentralValue)
            {
                if (MTBParcentralXValueChangedEvent != null && m_XAxis != null)
                {
                    Hashtable positions = m_XAxis.GetScaledPositions(parcentralValue);
                    foreach (MTBParfocalParcentralValueChangedHandler handler in MTBParcentralXValueChangedEvent.GetInvocationList())
                    {
                        try
                        {
                            // async event
                            AsyncHelper.FireAndForgetRaw(handler, new object[] { componentPositions, positions });
                        }
                        catch (Exception e)
                        {
                            MTBParcentralXValueChangedEvent -= handler;
                            // trace special exception
                            AsyncHelper.TraceEventException(e, MTBParcentralXValueChangedEvent);
                        }
                    }
                }
            }
        }

        protected void OnParcentralYValueChangedEvent(int[] componentPositions, int parcentralValue)
        {
            ValuesKey key = new ValuesKey(componentPositions);
            // Same rule as for the parfocal value, but it compares index 2, the Y parcentral
            // value.
            if (m_Values != null && m_Values.ContainsKey(key) && m_Values[key][2] != parcentralValue)
            {
                if (MTBParcentralYValueChangedEvent != null && m_YAxis != null)
                {
                    Hashtable positions = m_YAxis.GetScaledPositions(parcentralValue);
                    foreach (MTBParfocalParcentralValueChangedHandler handler in MTBParcentralYValueChangedEvent.GetInvocationList())
                    {
                        try
                        {
                            // async event
                            AsyncHelper.FireAndForgetRaw(handler, new object[] { componentPositions, positions });
                        }
                        catch (Exception e)
                        {
                            MTBParcentralYValueChangedEvent -= handler;
                            // trace special exception
                            AsyncHelper.TraceEventException(e, MTBParcentralYValueChangedEvent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The base class never reads anything. Overrides must return an array of at least three
        /// entries in the order focus, X, Y, because GetValues and the events index up to 2.
        /// </summary>
        protected virtual bool ReadValues(int[] componentPositions, out int[] values)
        {
            values = null;
            return false;
        }
        /// <summary>
        /// The base class rejects every write. values arrives in raw hardware units, in the order
        /// focus, X, Y.
        /// </summary>
        protected virtual bool SetValuesCmd(int[] componentPositions, int[] values)
        {
            return false;
        }

        #region IMTBParfocalParcentralValues Members

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override Object InitializeLifetimeService()
        { // ensures, that this object lives forever !!!
            // A null lease keeps this remoted object alive for the life of the process, so remote
            // clients never lose it to lease expiry.
            return (null);
        }

        #region Read/Write Properties

        /// <summary>
        /// Gets and ssets a value that indicates whether has parfocal values.
        /// </summary>
        public bool HasParfocalValues
        {
            get
            {
                return m_HasParfocalValues;
            }
            internal set
            {
                m_HasParfocalValues = value;
            }
        }

        /// <summary>
        /// Gets and ssets a value that indicates whether has parcentral values.
        /// </summary>
        public bool HasParcentralValues
        {
            get
            {
                return m_HasParcentralValues;
            }
            internal set
            {
                m_HasParcentralValues = value;
            }
        }

        /// <summary>
        /// The ids of the components which are required during the initialization of this.
        /// </summary>
        public ArrayList ComponentIDsOfValues
        {
            get
            {
                // A copy is returned, so callers cannot change the internal list of required
                // components.
                return new ArrayList(m_ComponentIDsOfValues);
            }
        }

        /// <summary>
        /// Returns an array of all parcentral values and the parfocal value.
        /// </summary>
        /// <param name="componentPositions">The positions of the objective and the optovar changer.</param>
        /// <param name="focusUnit">The unit of the parfocal value.</param>
        /// <param name="xAxisUnit">The unit of the parcentral value.</param>
        /// <param name="yAxisUnit">The unit of the parcentral value.</param>
        /// <returns>An array of parcentral values and the parfocal value.</returns>
        public double[] GetValues(int[] componentPositions, string focusUnit, string xAxisUnit, string yAxisUnit)
        {
            // The result always has three entries: focus, X, Y. Entries for missing axes, a failed
            // read or empty positions stay 0.
            double[] ret = new double[3];
            if (componentPositions == null || componentPositions.Length < 1)
                return ret;

            ValuesKey key = new ValuesKey(componentPositions);
            // While the manager is monitoring, the cached entry is used with no hardware read; a key
            // not in the cache gives zeros. The hardware is read and the cache refreshed only when
            // monitoring is off.
            if (!m_OwnerMicroscopeManager.IsMonitoring)
            {
                int[] values = null;
                if (!ReadValues(componentPositions, out values))
                    return ret;

                // The events are raised before the cache is updated, so each one compares against
                // the previous value for this key.
                OnParfocalValueChangedEvent(componentPositions, values[0]);
                OnParcentralXValueChangedEvent(componentPositions, values[1]);
                OnParcentralYValueChangedEvent(componentPositions, values[2]);
                this.m_Values[key] = values;
            }
            if (!m_Values.ContainsKey(key))
                return ret;
            if (m_Focus != null)
                ret[0] = m_Focus.PositionScales[focusUnit].GetScaledValue(m_Values[key][0]);
            if (m_XAxis != null)
                ret[1] = m_XAxis.PositionScales[xAxisUnit].GetScaledValue(m_Values[key][1]);
            if (m_YAxis != null)
                ret[2] = m_YAxis.PositionScales[yAxisUnit].GetScaledValue(m_Values[key][2]);

            return ret;
        }

        /// <summary>
        /// Sets all parcentral values and the parfocal value.
        /// </summary>
        /// <param name="componentPositions">The positions of the objective and the tubelens changer.</param>
        /// <param name="values">The values of the parfocal and parcentral position.</param>
        /// <param name="focusUnit">The unit of the parfocal value.</param>
        /// <param name="xAxisUnit">The unit of the parcentral value.</param>
        /// <param name="yAxisUnit">The unit of the parcentral value.</param>
        /// <returns>Is true if the value was set successfully else false.</returns>
        /// <exception cref="MTBException">If the function is denied due to locking, an exception will be thrown.</exception>
        public bool SetValues(int[] componentPositions, double[] values, string focusUnit, string xAxisUnit, string yAxisUnit)
        {
            // The component must carry at least one of the Lockable or Writeable bits. A component
            // with neither rejects every write.
            if ((m_OwnerMicroscopeManager.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            if (m_OwnerMicroscopeManager.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // Missing positions or an empty value array return false without sending anything to
            // the hardware.
            if (componentPositions == null || componentPositions.Length < 1 || values == null || values.Length < 1)
                return false;
            // Entries that are not supplied, or that belong to a missing axis, are sent as raw 0.
            // For example, values {12.5} with all axes present sends the converted focus value and
            // 0 for X and Y.
            int[] intValues = new int[3];
            if (m_Focus != null)
            {
                // An empty or null unit falls back to the first position unit of that axis.
                if (string.IsNullOrEmpty(focusUnit))
                    focusUnit = m_Focus.GetPositionUnit(0);
                intValues[0] = m_Focus.PositionScales[focusUnit].GetADValue(values[0]);
            }
            if (m_XAxis != null && values.Length >= 2)
            {
                if (string.IsNullOrEmpty(xAxisUnit))
                    xAxisUnit = m_XAxis.GetPositionUnit(0);
                intValues[1] = m_XAxis.PositionScales[xAxisUnit].GetADValue(values[1]);
            }
            if (m_YAxis != null && values.Length >= 3)
            {
                if (string.IsNullOrEmpty(yAxisUnit))
                    yAxisUnit = m_YAxis.GetPositionUnit(0);
                intValues[2] = m_YAxis.PositionScales[yAxisUnit].GetADValue(values[2]);
            }

            // The conversion to raw units happens here. The cache and the change events are not
            // touched; they update on the next GetValues read.
            return SetValuesCmd(componentPositions, intValues);
        }

        /// <summary>
        /// Sets all parcentral values and the parfocal value.
        /// </summary>
        /// <param name="clientID">The unique id of the client who requires the locking. </param>
        /// <param name="componentPositions">The positions of the selected objective and tubelens. </param>
        /// <param name="values">The values of the parfocal and parcentral position </param>
        /// <param name="focusUnit">The unit of the parfocal value </param>
        /// <param name="xAxisUnit">The unit of the parcentral value </param>
        /// <param name="yAxisUnit">The unit of the parcentral value </param>
        /// <returns>Is true, if the value was set successfully. Otherwise the value is false. </returns>
        public bool SetValues(string clientID, int[] componentPositions, double[] values, string focusUnit, string xAxisUnit, string yAxisUnit)
        {
            if ((m_OwnerMicroscopeManager.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            // This overload only rejects a lock held by a different client, then passes the call
            // to the overload above.
            if (m_OwnerMicroscopeManager.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return SetValues(componentPositions, values, focusUnit, xAxisUnit, yAxisUnit);
        }

        #endregion

        #region Events

        public event MTBParfocalParcentralValueChangedHandler MTBParfocalValueChangedEvent;

        public event MTBParfocalParcentralValueChangedHandler MTBParcentralXValueChangedEvent;

        public event MTBParfocalParcentralValueChangedHandler MTBParcentralYValueChangedEvent;

        #endregion
        #endregion
    }
}
