/*
 * Drives one heater channel of an incubation device. The channel's position is the heater
 * temperature and its limit, its continual speed is the heater rate, and it also holds five
 * reference/actual pairs of sample calibration. Every device value is a float read or written
 * through the comms object of the device, cast from m_Device, and each call is reported to
 * MTBMonitor when monitoring is enabled. Integers on the API side are the float times 1000,
 * rounded. Switching heating on marks the component busy, and DoStatusByteMonitoring clears that
 * state and sets m_SettledEvent when the on/off bit changes. Speed changes are sent to listeners
 * asynchronously, already converted into every configured unit, and InitFromXML loads those units
 * from the "PositionSpeedScales" node.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Xml;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Implements the calibration members of IMTBSampleTempering and the speed members of
    /// IMTBContinualSpeed on top of the base channel's position handling; start-speed and
    /// acceleration members return fixed values and report that they are not available.
    /// </summary>
    public class MTBCtrlIncubationTemperatureChannelLinkam : MTBCtrlIncubationChannelLinkam, IMTBSampleTempering, IMTBIncubationTemperatureChannel, IMTBContinualSpeed
    {
        #region Constructor, Destructor

        /// <summary>
        /// Leaves the speed scales empty and the default unit blank; both are filled only by
        /// InitFromXML, and every unit lookup below indexes m_ContinualSpeedScales by that unit.
        /// </summary>
        public MTBCtrlIncubationTemperatureChannelLinkam(MTBCtrlDevice device)
            : base(device)
        {
            // Position status is taken from byte 0, bit 1, which is a different bit from index 2,
            // the one DoStatusByteMonitoring treats as on/off.
            m_PositionStatusByte = 0;
            m_PositionStatusBit = 1;
            m_ContinualSpeedScales = new MTBScales();
            m_ContinualSpeedDefaultUnit = String.Empty;
            // The cooling device starts at the default value of its type and can be changed only
            // through the internal setter of CoolingDevice.
            m_CoolingDevice = default(MTBSampleTemperingCoolingDevice);
        }

        #endregion Constructor, Destructor

        #region Continual properties

        /// <summary>
        /// Holds one scale per unit, keyed by unit. Each scale converts between the integer device
        /// value (rate × 1000) and a scaled value, and gives the allowed AD and scaled minimum and
        /// maximum.
        /// </summary>
        protected MTBScales m_ContinualSpeedScales;
        public MTBScales ContinualSpeedScales
        {
            get { return m_ContinualSpeedScales; }
        }

        /// <summary>
        /// Filled by reference inside m_ContinualSpeedScales.InitFromXML; GetContinualSpeedUnit
        /// uses it to list this unit first.
        /// </summary>
        protected string m_ContinualSpeedDefaultUnit;

        /// <summary>
        /// Last known speed in device units, used by OnContinualSpeedChanged to drop notifications
        /// for an unchanged value; because it starts at 0, a first reading of 0 raises no event.
        /// </summary>
        protected int m_ContinualSpeed;

        #endregion Continual properties

        #region Read com values

        /// <summary>
        /// Reads the heater rate (the value the monitor message labels u32Heater1RateRW) and turns
        /// it into thousandths, e.g. 2.5 becomes 2500 and 0.0123 becomes 12.3, which rounds to 12.
        /// </summary>
        public virtual int ReadContinualSpeed()
        {
            float rate = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.GetValue(1u);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: <-- GetValue(u32Heater1RateRW)={0}", rate));

            // Math.Round without a mode rounds exact halves to the even neighbour, so a product of
            // exactly 12.5 gives 12 and 13.5 gives 14.
            return (int)Math.Round(rate * 1000d);
        }

        #endregion Read com values

        #region Write com values

        /// <summary>
        /// Inverse of ReadContinualSpeed: 2500 is written as 2.5f. The comms result is returned
        /// unchanged and logged whether it succeeded or not.
        /// </summary>
        public virtual bool SetContinualSpeedCmd(int speed)
        {
            // Dividing by 1000.0 keeps the fraction; integer division would turn 2500 into 2.
            float heater1Rate = (float)(speed / 1000.0);
            bool result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.SetValue(1u, heater1Rate);
            
            if(MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> SetValue(u32Heater1RateRW, {0})={1}", heater1Rate, result));
            
            return result;
        }

        #endregion Write com values

        #region Scaling

        /// <summary>
        /// Builds a unit-to-value table by asking each scale for its scaled form of the device
        /// speed; with no scales configured the table is empty and listeners receive an empty
        /// table.
        /// </summary>
        public Hashtable GetScaledContinualSpeeds(int speed)
        {
            Hashtable result = new Hashtable();
            for (int index = 0; index < m_ContinualSpeedScales.Count; index++)
            {
                double scaledValue = m_ContinualSpeedScales.GetByIndex(index).GetScaledValue(speed);
                result.Add(m_ContinualSpeedScales.GetKey(index), scaledValue);
            }
            return result;
        }

        #endregion Scaling

        #region On position. speed, start speed, acceleration changed

        /// <summary>
        /// Compares against m_ContinualSpeed before the callers overwrite it, so every caller must
        /// call this first and assign m_ContinualSpeed afterwards, or no event would ever fire.
        /// </summary>
        public void OnContinualSpeedChanged(int speed)
        {
            if (speed == m_ContinualSpeed)
                return;

            // Converted once and the same table is passed to every listener.
            Hashtable scaledSpeeds = GetScaledContinualSpeeds(speed);
            if (MTBContinualSpeedChangedEvent != null)
            {
                // GetInvocationList returns a snapshot array, so removing a listener inside the
                // loop does not disturb the iteration.
                foreach (MTBContinualSpeedChangedHandler listner in MTBContinualSpeedChangedEvent.GetInvocationList())
                {
                    try
                    {
                        // Each listener is handed to AsyncHelper.FireAndForget on its own, with
                        // m_UniqueName identifying the sender.
                        AsyncHelper.FireAndForget(m_UniqueName, listner, scaledSpeeds);
                    }
                    catch (Exception exc)
                    {
                        // A listener whose dispatch throws here is unsubscribed, so it gets no
                        // later speed events; the exception is then traced with the remaining
                        // subscribers.
                        MTBContinualSpeedChangedEvent -= listner;
                        AsyncHelper.TraceEventException(exc, MTBContinualSpeedChangedEvent);
                    }
                }
            }
        }

        #endregion On position. speed, start speed, acceleration changed

        #region Read and write values

        /// <summary>
        /// Reads all five calibration pairs with value IDs 34 to 43 in reference/actual order
        /// (34/35 first pair up to 42/43 fifth), whichever overload of GetCalibrationValues asked;
        /// each read is logged separately.
        /// </summary>
        private void ReadCalibrationValues(out float reference1, out float actual1,
                                           out float reference2, out float actual2,
                                           out float reference3, out float actual3,
                                           out float reference4, out float actual4,
                                           out float reference5, out float actual5)
        {
            reference1 = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.GetValue(34u);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: <-- GetValue(u32SampleRefOneRW)={0}", reference1));

            actual1 = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.GetValue(35u);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: <-- GetValue(u32SampleActOneRW)={0}", actual1));

            reference2 = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.GetValue(36u);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: <-- GetValue(u32SampleRefTwoRW)={0}", reference2));

            actual2 = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.GetValue(37u);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: <-- GetValue(u32SampleActTwoRW)={0}", actual2));

            reference3 = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.GetValue(38u);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: <-- GetValue(u32SampleRefThreeRW)={0}", reference3));

            actual3 = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.GetValue(39u);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: <-- GetValue(u32SampleActThreeRW)={0}", actual3));

            reference4 = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.GetValue(40u);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: <-- GetValue(u32SampleRefFourRW)={0}", reference4));

            actual4 = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.GetValue(41u);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: <-- GetValue(u32SampleActFourRW)={0}", actual4));

            reference5 = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.GetValue(42u);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: <-- GetValue(u32SampleRefFiveRW)={0}", reference5));

            actual5 = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.GetValue(43u);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: <-- GetValue(u32SampleActFiveRW)={0}", actual5));
        }

        /// <summary>
        /// Writes the pairs in order and returns false at the first write the device rejects;
        /// values already written before that point stay on the device. Pairs 1 to 3 are always
        /// written, pairs 4 and 5 only when present, and a full success ends with save, a 500 ms
        /// pause and apply.
        /// </summary>
        private bool SetCalibrationValueCmd(float reference1, float actual1,
                                            float reference2, float actual2,
                                            float reference3, float actual3,
                                            float? reference4, float? actual4,
                                            float? reference5, float? actual5)
        {
            // First sample reference
            bool result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.SetValue(34u, reference1);

            if(MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> SetValue(u32SampleRefOneRW, {0})={1}", reference1, result));

            if (!result)
                return false;

            // First sample actual
            result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.SetValue(35u, actual1);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> SetValue(u32SampleActOneRW, {0})={1}", actual1, result));

            if (!result)
                return false;

            // Second sample reference
            result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.SetValue(36u, reference2);
            
            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> SetValue(u32SampleRefTwoRW, {0})={1}", reference2, result));

            if (!result)
                return false;

            // Second sample actual
            result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.SetValue(37u, actual2);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> SetValue(u32SampleActTwoRW, {0})={1}", actual2, result));

            if (!result)
                return false;

            // Third sample reference
            result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.SetValue(38u, reference3);
            
            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> SetValue(u32SampleRefThreeRW, {0})={1}", reference3, result));

            if (!result)
                return false;

            // Third sample actual
            result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.SetValue(39u, actual3);
            
            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> SetValue(u32SampleActThreeRW, {0})={1}", actual3, result));

            if (!result)
                return false;

            // A pair is written only when both halves have a value; a pair with just one half is
            // skipped without error. Pair 5 does not depend on pair 4.
            if (reference4.HasValue && actual4.HasValue)
            {
                // Fourth sample reference
                result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.SetValue(40u, reference4.Value);
                
                if (MTBMonitor.Instance.IsEnabled)
                    MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> SetValue(u32SampleRefFourRW, {0})={1}", reference4.Value, result));

                if (!result)
                    return false;

                // Fourth sample actual
                result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.SetValue(41u, actual4.Value);
                
                if (MTBMonitor.Instance.IsEnabled)
                    MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> SetValue(u32SampleActFourRW, {0})={1}", actual4.Value, result));

                if (!result)
                    return false;
            }

            if (reference5.HasValue && actual5.HasValue)
            {
                // Fifth sample reference
                result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.SetValue(42u, reference5.Value);
                
                if (MTBMonitor.Instance.IsEnabled)
                    MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> SetValue(u32SampleRefFiveRW, {0})={1}", reference5.Value, result));

                if (!result)
                    return false;

                // Fifth sample actual
                result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.SetValue(43u, actual5.Value);
                
                if (MTBMonitor.Instance.IsEnabled)
                    MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> SetValue(u32SampleActFiveRW, {0})={1}", actual5.Value, result));

                if (!result)
                    return false;
            }

            // Save
            result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.SaveSampleCals();

            // Saving runs only after every requested pair was written successfully; if saving
            // fails, apply is not sent.
            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> SaveSampleCals()={0}", result));

            if (!result)
                return false;

            // Blocks the calling thread for 500 ms between the save and the apply command;
            // removing it changes the timing between the two commands that the device sees.
            Thread.Sleep(500);

            // Use
            result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.ApplySampleCals(true);

            // Applying with true switches the device to the sample calibration just saved; its
            // result is the result of the whole call.
            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> ApplySampleCals(true)={0}", result));

            return result;
        }

        /// <summary>
        /// Sends apply with false and writes no calibration value, so the stored sample pairs
        /// remain on the device.
        /// </summary>
        private bool UseFactoryCalibrationValuesCmd()
        {
            bool result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.ApplySampleCals(false);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> ApplySampleCals(false)={0}", result));

            return result;
        }

        #endregion Read and write values

        #region InitFromXML

        /// <summary>
        ///   InitFromXML
        /// </summary>
        /// <param name = "node"></param>
        /// <param name = "toCompare"></param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            // A null node returns before the base is configured, so the channel keeps its
            // constructor defaults without any error.
            if (node == null)
                return;

            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");

            // Base configuration runs first; if it throws, the speed scales are not read and the
            // exception does not pass through the wrapper below.
            base.InitFromXML(node, toCompare);

            try
            {
                // Speed scales
                XmlNode continualSpeedScalesNode = node["PositionSpeedScales"];
                // A missing "PositionSpeedScales" node leaves the scales empty without error,
                // while a node that yields no scale is rejected.
                if(continualSpeedScalesNode != null)
                {
                    m_ContinualSpeedScales.InitFromXML(continualSpeedScalesNode, ref m_ContinualSpeedDefaultUnit);

                    // This exception is raised inside the try and is caught by the handler below,
                    // so callers receive it as the inner exception of the configuration error.
                    if (m_ContinualSpeedScales.Count == 0)
                        throw new MTBException(MTBResource.Instance.GetResString("errDefaultScale"),
                            unchecked((MTBExceptionCode)0x8004100E), m_ID);
                }
            }
            catch (Exception exc)
            {
                // Any failure while loading the scales becomes one configuration exception that
                // carries the channel name and the original exception.
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
                                       unchecked((MTBExceptionCode) 0x80041003), exc, "IncubationTemperatureChannelLinkam \"" + Name + "\"");
            }
        }

        #endregion InitFromXML

        #region StopMonitoring

        /// <summary>
        /// If the base refuses to stop, this returns false and position-change monitoring stays
        /// active.
        /// </summary>
        public override bool StopMonitoring(string clientID)
        {
            if (!base.StopMonitoring(clientID))
                return false;

            // Set out monitorings
            if (!String.IsNullOrEmpty(m_PositionChangedMonitoringID))
            {
                // Stops the device-side position monitoring and clears the ID, so a later call
                // skips this step instead of stopping the same ID again.
                m_Device.StopMonitoringInternal(m_PositionChangedMonitoringID);
                m_PositionChangedMonitoringID = String.Empty;
            }

            return true;
        }

        #endregion StopMonitoring

        #region Read and write commands

        /// <summary>
        /// Waiting on an operation depends on DoStatusByteMonitoring: it clears the busy state and
        /// sets m_SettledEvent when the on/off bit changes.
        /// </summary>
        protected override bool SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            // Reset before the command, so a set state left over from an earlier switch cannot end
            // the wait early.
            m_SettledEvent.Reset();
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.BusyForced);

            bool result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.StartHeating(onOff == MTBOnOff.On);

            if(MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> StartHeating({0})={1}", onOff == MTBOnOff.On, result));

            // When the device rejects the command, the forced busy state is removed here, because
            // no status change will follow to remove it.
            if (!result)
            {
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                return false;
            }

            // DoSynchronous receives the caller's mode and timeout and its result is returned
            // unchanged.
            result = DoSynchronous(mode, timeout);
            return result;
        }

        /// <summary>
        /// Reads the cached device Status word; mask 0x0004 is bit index 2, the same index
        /// DoStatusByteMonitoring treats as the on/off change.
        /// </summary>
        protected override MTBOnOff ReadOnOff()
        {
            if ((((MTBCtrlDeviceLinkam)m_Device).Status & 0x0004) == 0)
                return MTBOnOff.Off;

            return MTBOnOff.On;
        }

        /// <summary>
        /// Position is the heater limit in thousandths, checked against the configured AD range.
        /// Out-of-range requests return false before anything is sent; 37000, for example, is
        /// written as 37.0f.
        /// </summary>
        public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            // Range-check the position
            if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
                return false;

            // Set the temperature
            float heaterLimit = (float)(position / 1000.0);
            bool result = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.SetValue(2u, heaterLimit);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: --> SetValue(u32Heater1LimitRW, {0})={1}", heaterLimit, result));

            // Reset target position, because it takes time to reach the new position and a new read from device
            // would return the old target position for a while
            int targetPosition = ReadTargetPosition();
            // Runs even when the write failed, so the cached target then shows whatever limit the
            // device still reports.
            UpdateTargetPosition(targetPosition);

            return result;
        }

        #endregion Read and write commands

        #region Read and write calculated values

        /// <summary>
        /// Current heater temperature in thousandths, e.g. 36.9876 gives 36987.6, which rounds to
        /// 36988.
        /// </summary>
        public override int ReadPosition()
        {
            float heater1Temp = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.GetValue(0u);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: <-- GetValue(u32Heater1TempR)={0}", heater1Temp));

            return (int)Math.Round(heater1Temp * 1000d);
        }

        /// <summary>
        /// Uses the same value ID (2) and the same scale of 1000 as SetPositionCmd, so a requested
        /// 37000 reads back as 37000 once the device holds 37.0.
        /// </summary>
        public override int ReadTargetPosition()
        {
            float heater1Limit = ((MTBCtrlDeviceLinkam)(m_Device)).LinkamComms.GetValue(2u);

            if (MTBMonitor.Instance.IsEnabled)
                MTBMonitor.Instance.SendMessage(String.Format("(T95) Temp: <-- GetValue(u32Heater1LimitRW)={0}", heater1Limit));

            return (int)Math.Round(heater1Limit * 1000d);
        }

        #endregion Read and write calculated values

        #region IMTBComponent

        /// <summary>
        ///   DoStatusByteMonitoring
        /// </summary>
        /// <param name = "byteNr"></param>
        /// <param name = "bitNr"></param>
        /// <param name = "isSet"></param>
        /// <param name = "wasSet"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void DoStatusByteMonitoring(int byteNr, int bitNr, bool isSet, bool wasSet)
        {
            // The Synchronized attribute locks the instance for the whole call, so concurrent
            // status notifications are handled one at a time. Only bit index 2 is evaluated,
            // whatever the byte number.
            try
            {
                // on or off
                if (bitNr == 2)
                {
                    // Without a transition (set and was set, or clear and was clear) the current
                    // m_OnOff is kept, and UpdateOnOff still receives it.
                    MTBOnOff userDir = m_OnOff;

                    if (!isSet && wasSet)
                        userDir = MTBOnOff.Off;
                    if (isSet && !wasSet)
                        userDir = MTBOnOff.On;

                    UpdateOnOff(userDir);
                    // Only a real transition ends the busy state and sets m_SettledEvent, which
                    // releases a switch started by SetOnOffCmd.
                    if (!isSet && wasSet || isSet && !wasSet)
                    {
                        m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                        m_SettledEvent.Set();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion IMTBComponent

        #region IMTBContinualSpeed

        /// <summary>
        /// Limits come from the scale registered under the given unit, in that unit's scaled
        /// values.
        /// </summary>
        public double GetMinContinualSpeed(string unit)
        {
            return m_ContinualSpeedScales[unit].MinScaledValue;
        }

        public double GetMaxContinualSpeed(string unit)
        {
            return m_ContinualSpeedScales[unit].MaxScaledValue;
        }

        /// <summary>
        /// Start-speed and acceleration limits are always 0, matching HasContinualStartSpeed and
        /// HasContinualAcceleration returning false.
        /// </summary>
        public double GetMinContinualStartSpeed(string unit)
        {
            return 0;
        }

        public double GetMaxContinualStartSpeed(string unit)
        {
            return 0;
        }

        public double GetMinContinualAcceleration(string unit)
        {
            return 0;
        }

        public double GetMaxContinualAcceleration(string unit)
        {
            return 0;
        }

        /// <summary>
        /// Throws only when the accessibility has neither the read nor the write flag. The value is
        /// read from the device rather than taken from the cache, and a change raises the speed
        /// event.
        /// </summary>
        public double GetContinualSpeed(string unit)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == MTBCtrlAccessibility.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                       unchecked((MTBExceptionCode) 0x80041036));

            int continualSpeed = ReadContinualSpeed();
            // Must run before the assignment on the next line, because it detects a change by
            // comparing with the old m_ContinualSpeed.
            OnContinualSpeedChanged(continualSpeed);
            m_ContinualSpeed = continualSpeed;
            return m_ContinualSpeedScales[unit].GetScaledValue(m_ContinualSpeed);
        }

        /// <summary>
        /// Converts the requested value into the device unit and checks it against that scale's AD
        /// range, returning false for anything outside it. The cached speed and the event are
        /// updated before the command, so they show the request even if SetContinualSpeedCmd
        /// returns false.
        /// </summary>
        public bool SetContinualSpeed(double continualSpeed, string unit)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == MTBCtrlAccessibility.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                       unchecked((MTBExceptionCode) 0x80041036));
            // This overload refuses whenever the component is locked, whichever client holds the
            // lock.
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                                       unchecked((MTBExceptionCode) 0x80041008));

            int speed = m_ContinualSpeedScales[unit].GetADValue(continualSpeed);
            if (speed < m_ContinualSpeedScales[unit].MinADValue || speed > m_ContinualSpeedScales[unit].MaxADValue)
                return false;

            OnContinualSpeedChanged(speed);
            m_ContinualSpeed = speed;
            return SetContinualSpeedCmd(speed);
        }

        /// <summary>
        /// Same steps as the overload without a client, but a lock held by this client does not
        /// block the call; only a lock held by another client throws.
        /// </summary>
        public bool SetContinualSpeed(string clientID, double continualSpeed, string unit)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == MTBCtrlAccessibility.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                       unchecked((MTBExceptionCode) 0x80041036));
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                                       unchecked((MTBExceptionCode) 0x80041007));

            int speed = m_ContinualSpeedScales[unit].GetADValue(continualSpeed);
            if (speed < m_ContinualSpeedScales[unit].MinADValue || speed > m_ContinualSpeedScales[unit].MaxADValue)
                return false;

            OnContinualSpeedChanged(speed);
            m_ContinualSpeed = speed;
            return SetContinualSpeedCmd(speed);
        }

        /// <summary>
        /// Start speed is not available on this channel: reads return 0 and both setters return
        /// false without contacting the device.
        /// </summary>
        public bool HasContinualStartSpeed
        {
            get { return false; }
        }

        public double GetContinualStartSpeed(string unit)
        {
            return 0;
        }

        public bool SetContinualStartSpeed(double continualSpeed, string unit)
        {
            return false;
        }

        public bool SetContinualStartSpeed(string clientID, double continualSpeed, string unit)
        {
            return false;
        }

        /// <summary>
        /// Acceleration is not available either, handled the same way as start speed.
        /// </summary>
        public bool HasContinualAcceleration
        {
            get { return false; }
        }

        public double GetContinualAcceleration(string unit)
        {
            return 0;
        }

        public bool SetContinualAcceleration(double continualAcceleration, string unit)
        {
            return false;
        }

        public bool SetContinualAcceleration(string clientID, double continualAcceleration, string unit)
        {
            return false;
        }

        /// <summary>
        /// One unit per configured scale, so 0 before InitFromXML has loaded any.
        /// </summary>
        public int GetContinualSpeedUnitCount()
        {
            return m_ContinualSpeedScales.Count;
        }

        /// <summary>
        /// Moves the default unit to index 0 and the unit stored at index 0 into the default's
        /// slot. With keys [A, B, C] and default C, index 0 gives C, index 1 gives B and index 2
        /// gives A; when the default is already stored at index 0, the order is unchanged.
        /// </summary>
        public string GetContinualSpeedUnit(int index)
        {
            if (index == 0)
                return m_ContinualSpeedScales[m_ContinualSpeedDefaultUnit].Unit;

            if ((string)(m_ContinualSpeedScales.GetKey(index)) == m_ContinualSpeedDefaultUnit)
                return m_ContinualSpeedScales.GetByIndex(0).Unit;

            return m_ContinualSpeedScales.GetByIndex(index).Unit;
        }

        /// <summary>
        /// No start-speed or acceleration units exist, so the counts are 0 and the names are empty.
        /// </summary>
        public int GetContinualStartSpeedUnitCount()
        {
            return 0;
        }

        public string GetContinualStartSpeedUnit(int index)
        {
            return String.Empty;
        }

        public int GetContinualAccelerationUnitCount()
        {
            return 0;
        }

        public string GetContinualAccelerationUnit(int index)
        {
            return String.Empty;
        }

        /// <summary>
        /// Raised through OnContinualSpeedChanged with a Hashtable from unit to scaled speed, and
        /// only when the device value differs from the cached one.
        /// </summary>
        public event MTBContinualSpeedChangedHandler MTBContinualSpeedChangedEvent;

        // Unused
        public event MTBContinualSpeedStartSpeedChangedHandler MTBContinualStartSpeedChangedEvent;

        // Unused
        public event MTBContinualSpeedAccelerationChangedHandler MTBContinualAccelerationChangedEvent;

        /// <summary>
        /// Public read access; the setter is internal, so only code in the same assembly can change
        /// the cooling device.
        /// </summary>
        public MTBSampleTemperingCoolingDevice CoolingDevice
        {
            get { return m_CoolingDevice; }
            internal set { m_CoolingDevice = value; }
        }

        #endregion IMTBContinualSpeed

        #region IMTBSampleTempering

        /// <summary>
        /// Reads from the device like the other overloads; the values of pairs 4 and 5 are fetched
        /// and discarded. Reading checks accessibility only, not locking.
        /// </summary>
        public void GetCalibrationValues(out float reference1, out float actual1,
                                         out float reference2, out float actual2,
                                         out float reference3, out float actual3)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == MTBCtrlAccessibility.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                       unchecked((MTBExceptionCode)0x80041036));

            float actual4, reference5, actual5, reference4;

            ReadCalibrationValues(out reference1, out actual1, out reference2, out actual2, out reference3, out actual3,
                                  out reference4, out actual4, out reference5, out actual5);
        }

        /// <summary>
        /// Also fetches the fifth pair and throws it away, so each overload costs ten device reads.
        /// </summary>
        public void GetCalibrationValues(out float reference1, out float actual1,
                                         out float reference2, out float actual2,
                                         out float reference3, out float actual3,
                                         out float reference4, out float actual4)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == MTBCtrlAccessibility.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                       unchecked((MTBExceptionCode)0x80041036));

            float actual5, reference5;

            ReadCalibrationValues(out reference1, out actual1, out reference2, out actual2, out reference3, out actual3,
                                  out reference4, out actual4, out reference5, out actual5);
        }

        /// <summary>
        /// Returns every pair exactly as read by ReadCalibrationValues.
        /// </summary>
        public void GetCalibrationValues(out float reference1, out float actual1,
                                         out float reference2, out float actual2,
                                         out float reference3, out float actual3,
                                         out float reference4, out float actual4,
                                         out float reference5, out float actual5)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == MTBCtrlAccessibility.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                       unchecked((MTBExceptionCode)0x80041036));

            ReadCalibrationValues(out reference1, out actual1, out reference2, out actual2, out reference3, out actual3,
                                  out reference4, out actual4, out reference5, out actual5);
        }

        /// <summary>
        /// Writes pairs 1 to 3 only. Pairs 4 and 5 are passed as null, so the device keeps its
        /// current values for them, then saves and applies as in SetCalibrationValueCmd.
        /// </summary>
        public bool SetCalibrationValues(float reference1, float actual1,
                                         float reference2, float actual2,
                                         float reference3, float actual3)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == MTBCtrlAccessibility.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                       unchecked((MTBExceptionCode)0x80041036));
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                                       unchecked((MTBExceptionCode)0x80041008));

            return SetCalibrationValueCmd(reference1, actual1, reference2, actual2, reference3, actual3, null, null,
                                          null, null);
        }

        /// <summary>
        /// Same as the overload above, except that only a lock held by another client blocks the
        /// write.
        /// </summary>
        public bool SetCalibrationValues(string clientID, float reference1, float actual1,
                                        float reference2, float actual2,
                                        float reference3, float actual3)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == MTBCtrlAccessibility.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                       unchecked((MTBExceptionCode)0x80041036));
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                                       unchecked((MTBExceptionCode)0x80041007));

            return SetCalibrationValueCmd(reference1, actual1, reference2, actual2, reference3, actual3, null, null,
                                          null, null);
        }

        /// <summary>
        /// Writes pairs 1 to 4; pair 5 is passed as null and left as it is on the device.
        /// </summary>
        public bool SetCalibrationValues(float reference1, float actual1,
                                         float reference2, float actual2,
                                         float reference3, float actual3,
                                         float reference4, float actual4)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == MTBCtrlAccessibility.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                       unchecked((MTBExceptionCode)0x80041036));
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                                       unchecked((MTBExceptionCode)0x80041008));

            return SetCalibrationValueCmd(reference1, actual1, reference2, actual2, reference3, actual3, reference4,
                                          actual4, null, null);
        }

        /// <summary>
        /// Client-aware form of the four-pair write, checking IsLockedForOtherClient instead of
        /// IsLocked.
        /// </summary>
        public bool SetCalibrationValues(string clientID, float reference1, float actual1,
                                         float reference2, float actual2,
                                         float reference3, float actual3,
                                         float reference4, float actual4)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == MTBCtrlAccessibility.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                       unchecked((MTBExceptionCode)0x80041036));
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                                       unchecked((MTBExceptionCode)0x80041007));

            return SetCalibrationValueCmd(reference1, actual1, reference2, actual2, reference3, actual3, reference4,
                                          actual4, null, null);
        }

        /// <summary>
        /// Writes all five pairs, so each pair goes through the write loop before save and apply.
        /// </summary>
        public bool SetCalibrationValues(float reference1, float actual1,
                                         float reference2, float actual2,
                                         float reference3, float actual3,
                                         float reference4, float actual4,
                                         float reference5, float actual5)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == MTBCtrlAccessibility.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                       unchecked((MTBExceptionCode)0x80041036));
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                                       unchecked((MTBExceptionCode)0x80041008));

            return SetCalibrationValueCmd(reference1, actual1, reference2, actual2, reference3, actual3, reference4,
                                          actual4, reference5, actual5);
        }

        /// <summary>
        /// Client-aware form of the five-pair write.
        /// </summary>
        public bool SetCalibrationValues(string clientID, float reference1, float actual1,
                                         float reference2, float actual2,
                                         float reference3, float actual3,
                                         float reference4, float actual4,
                                         float reference5, float actual5)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == MTBCtrlAccessibility.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                       unchecked((MTBExceptionCode)0x80041036));
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                                       unchecked((MTBExceptionCode)0x80041007));

            return SetCalibrationValueCmd(reference1, actual1, reference2, actual2, reference3, actual3, reference4,
                                          actual4, reference5, actual5);
        }

        /// <summary>
        /// Follows the same checks as the calibration writes (accessibility, then any lock) before
        /// switching the device to its factory calibration.
        /// </summary>
        public bool UseFactoryCalibrationValues()
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == MTBCtrlAccessibility.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                       unchecked((MTBExceptionCode)0x80041036));
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                                       unchecked((MTBExceptionCode)0x80041008));

            return UseFactoryCalibrationValuesCmd();
        }

        /// <summary>
        /// A lock held by the calling client does not block the switch; a lock held by another
        /// client throws.
        /// </summary>
        public bool UseFactoryCalibrationValues(string clientID)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == MTBCtrlAccessibility.None)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                       unchecked((MTBExceptionCode)0x80041036));
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                                       unchecked((MTBExceptionCode)0x80041007));

            return UseFactoryCalibrationValuesCmd();
        }

        #endregion IMTBSampleTempering

        #region Members

        /// <summary>
        /// Backing field for CoolingDevice; set to the type's default in the constructor.
        /// </summary>
        protected MTBSampleTemperingCoolingDevice m_CoolingDevice;

        /// <summary>
        /// One logger for the class: the static initializer's GetCurrentMethod().DeclaringType is
        /// this class.
        /// </summary>
        private readonly static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Members
    }
}
