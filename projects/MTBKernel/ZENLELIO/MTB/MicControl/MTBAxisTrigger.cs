using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class for axis trigger functions. Should be implemented by external plugin.
    /// </summary>
    public class MTBAxisTrigger : MarshalByRefObject, IMTBAxisTrigger
                                                                           
    { 
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="axis">Owner axis object.</param>
        public MTBAxisTrigger(MTBCtrlAxis axis)
        {
            m_OwnerAxis = axis;
            // No trigger modes are available and the mode is None until a derived class or a
            // caller changes them. m_MaxTriggerPositionListLength stays at 0 until
            // InitFromHardware runs, and at 0 every list index is rejected.
            m_AvailableTriggerModes = 0;
            m_TriggerMode = MTBAxisTriggerMode.None;
        }    // MTBAxisTrigger

        #region overriden File statements of MarshalByRefObject


        /// <summary>
        /// <para>Overridden to tell the remoting infrastructure that the object lifetime should be managed
        /// by whoever creates the proxy, i.e. it tells the runtime never to delete this object as
        /// long as the process is running.</para>
        /// <para>Note: This method restores the default implementation, which has been overidden
        /// by the IMTBObject interface.</para>
        /// </summary>
        /// <returns>The System.Runtime.Remoting.Lifetime.ILease object used to control the
        /// lifetime policy for this instance.</returns>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
        public override Object InitializeLifetimeService()
        {
            // Returning null gives the object no lease, so a remote client's proxy does not expire
            // while the process is running.
            return null;
        }    // InitializeLifetimeService

        #endregion

        #region Protected members

        /// <summary>
        /// Owner axis.
        /// </summary>
        protected MTBCtrlAxis m_OwnerAxis;

        /// <summary>
        /// Signaled when <see cref="IMTBAxisTrigger.TriggerMode" /> has been changed.
        /// </summary>
        /// <param name="mode">New trigger mode.</param>
        protected void OnTriggerModeChanged(MTBAxisTriggerMode mode)
        {
            // This comparison needs m_TriggerMode to still hold the previous mode. Callers must
            // call this method before they store the new mode, otherwise no event is ever raised.
            if (mode == m_TriggerMode)
                // no change of mode -> no event
                return;
            if (cc != null)
            {
                // A listener whose dispatch throws is removed from cc. The invocation list is
                // copied first, so the loop keeps running over that copy while cc is changed.
                Delegate[] clients = cc.GetInvocationList();
                foreach (MTBAxisTriggerModeChangedHandler cb in clients)
                    try
                    {
                        // Listeners are called through AsyncHelper with the owner axis name. Only
                        // an exception thrown while dispatching reaches the catch block below.
                        AsyncHelper.FireAndForget(
                            this.m_OwnerAxis.UniqueName,
                            cb,
                            mode);
                    }
                    catch (Exception e)
                    {
                        // This change to cc does not take the lock used by the Synchronized add
                        // and remove accessors, so it can race with a subscription made at the
                        // same moment.
                        cc -= (MTBAxisTriggerModeChangedHandler)cb;
                        AsyncHelper.TraceEventException(e, cc);
                    }
            }
        }   // OnTriggerModeChanged

        /// <summary>
        /// Available trigger modes.
        /// </summary>
        protected MTBAxisTriggerMode m_AvailableTriggerModes;

        /// <summary>
        /// Current trigger mode.
        /// </summary>
        protected MTBAxisTriggerMode m_TriggerMode;

        /// <summary>
        /// Maximum length of trigger position list.
        /// </summary>
        protected int m_MaxTriggerPositionListLength;

        #endregion

        #region IMTBAxisTrigger to implement

        /// <summary>
        /// Starts the monitoring of the axis object.
        /// </summary>
        public virtual void StartMonitoring()
        {
            // init
            MTBAxisTriggerMode mode = ReadTriggerMode();
            // call old monitoring event
            OnTriggerModeChanged(mode);
            // save the current value
            m_TriggerMode = mode;
        }    // StartMonitoring


        /// <summary>
        /// Initializes the object from the hardware.
        /// </summary>
        /// <returns>Always true.</returns>
        public virtual bool InitFromHardware()
        {
            // The value stored is the device figure minus one. For example, if the device reports
            // 100, then 99 entries can be converted, and indexes 0 to 98 are accepted by the entry
            // get and set methods. With the base implementation the device figure is 0, so the
            // stored value is -1 and every index is rejected.
            m_MaxTriggerPositionListLength = ReadMaxTriggerPositionListLength() - 1; // max length = list length - 1
            return true;
        }    // InitFromHardware

        #endregion

        #region Protected methods to implement

        /// <summary>
        /// Reads the trigger mode from MC.
        /// </summary>
        /// <returns>Current trigger mode.</returns>
        protected virtual MTBAxisTriggerMode ReadTriggerMode()
        {
            // Default of the enum, i.e. the value 0. Derived classes read the real mode from the
            // device.
            return new MTBAxisTriggerMode();
        }    // ReadTriggerMode

        /// <summary>
        /// Writes a trigger mode to the MC.
        /// </summary>
        /// <param name="triggerMode">New trigger mode.</param>
        /// <param name="cmdSetMode">Type of the command handling (see <see cref="MTBCmdSetModes" />).</param>
        /// <param name="timeout">Wait timeout [ms] for the operation to complete.</param>
        /// <returns>Always false.</returns>
        protected virtual bool SetTriggerModeCmd(MTBAxisTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout)
        {
            return false;
        }    // SetTriggerModeCmd

        /// <summary>
        /// Reads the maximum length of trigger position list from MC.
        /// </summary>
        /// <returns>Maximum length of trigger position list.</returns>
        protected virtual int ReadMaxTriggerPositionListLength()
        {
            return 0;
        }    // ReadMaxTriggerPositionListLength

        /// <summary>
        /// Reads the trigger position list length from MC.
        /// </summary>
        /// <returns>Current length of the trigger position list.</returns>
        protected virtual int ReadTriggerPositionListLength()
        {
            return 0;
        }    // ReadTriggerPositionListLength

        /// <summary>
        /// Reads the trigger position list from MC.
        /// </summary>
        /// <returns>Trigger position list.</returns>
        protected virtual int[] ReadTriggerPositionList()
        {
            return new int[(0)];
        }    // ReadTriggerPositionList

        /// <summary>
        /// Writes the trigger position list to MC.
        /// </summary>
        /// <param name="unscaledList">Trigger position list in AD units.</param>
        /// <returns>Always false.</returns>
        protected virtual bool SetTriggerPositionListCmd(int[] unscaledList)
        {
            return false;
        }    // SetTriggerPositionListCmd

        /// <summary>
        /// Reads one entry of the trigger position list from MC.
        /// </summary>
        /// <param name="index">Index of the list item.</param>
        /// <returns>Single entry of trigger position list in AD units.</returns>
        protected virtual int ReadTriggerPositionListEntry(int index)
        {
            // Int32.MinValue is the same marker value that SetTriggerPositionList uses to end the
            // list.
            return Int32.MinValue;
        }    // ReadTriggerPositionListEntry

        /// <summary>
        /// Writes one entry of the trigger position list to MC.
        /// </summary>
        /// <param name="index">Index of the list item.</param>
        /// <param name="entry">Single entry of trigger position list in AD units.</param>
        /// <returns>Always false.</returns>
        protected virtual bool SetTriggerPositionListEntryCmd(int index, int entry)
        {
            return false;
        }    // SetTriggerPositionListEntryCmd


        /// <summary>
        /// Clears the complete trigger position list in MC.
        /// </summary>
        /// <returns>Always false.</returns>
        protected virtual bool ClearTriggerPositionListCmd()
        {
            return false;
        }    // ClearTriggerPositionListCmd

        /// <summary>
        /// Reads the index of the current trigger position list entry from MC.
        /// </summary>
        /// <returns>Index of the current trigger position list entry.</returns>
        protected virtual int ReadTriggerPositionListPointer()
        {
            return 0;
        }    // ReadTriggerPositionListPointer

        /// <summary>
        /// Sets the index of the current trigger position list entry in MC.
        /// </summary>
        /// <param name="pointer">Index of the current trigger position list entry.</param>
        /// <returns>Always false.</returns>
        protected virtual bool SetTriggerPositionListPointerCmd(int pointer)
        {
            return false;
        }    // SetTriggerPositionListPointerCmd


        /// <summary>
        /// Reads the trigger mode step definition from the MC.
        /// </summary>
        /// <param name="startPosition">Trigger mode step start position.</param>
        /// <param name="stepSize">Trigger mode step size.</param>
        /// <param name="numOfSteps">Number of trigger steps.</param>
        /// <returns>Always false.</returns>
        protected virtual bool ReadTriggerStepDefinition(out Int32 startPosition, out Int32 stepSize, out Int32 numOfSteps)
        {
            // The outputs are filled with Int32.MinValue because out parameters must be assigned.
            // The false return value tells callers that these values are not valid.
            startPosition = Int32.MinValue;
            stepSize = Int32.MinValue;
            numOfSteps = Int32.MinValue;

            return false;
        }    // ReadTriggerStepDefinition

        /// <summary>
        /// Writes the trigger mode step definition to the MC.
        /// </summary>
        /// <param name="startPosition">Trigger mode step start position.</param>
        /// <param name="stepSize">Trigger mode step size.</param>
        /// <param name="numOfSteps">Number of trigger steps.</param>
        /// <returns>Always false.</returns>
        protected virtual bool SetTriggerStepDefinitionCmd(Int32 startPosition, Int32 stepSize, Int32 numOfSteps)
        {
            return false;
        }    // SetTriggerStepDefinitionCmd

        /// <summary>
        /// Reads the current trigger step number from the MC.
        /// </summary>
        /// <returns>Current trigger step number.</returns>
        protected virtual Int32 ReadTriggerStepNumber()
        {
            return 0;
        }    // ReadTriggerStepNumber

        /// <summary>
        /// Writes the number of the next trigger steps to the MC.
        /// </summary>
        /// <param name="stepNumber">Number of the next trigger steps.</param>
        /// <returns>Always false.</returns>
        protected virtual bool SetTriggerStepNumberCmd(Int32 stepNumber)
        {
            return false;
        }    // SetTriggerStepNumberCmd

        #endregion

        #region IComponent Members

		public MTBAxisTriggerMode AvailableTriggerModes
        {
            get { return m_AvailableTriggerModes; }
            set { m_AvailableTriggerModes = value; }
        }    // AvailableTriggerModes

        #endregion

        #region IMTBAxisTrigger Members

        public MTBAxisTriggerMode GetTriggerMode()
        {
            // read operation mode if axis object is not being monitored
            if (!m_OwnerAxis.IsMonitoring)
            {
                // The hardware is polled only when the owner axis is not being monitored. While it
                // is monitored, the cached m_TriggerMode is returned, and that cache is refreshed
                // only by StartMonitoring and by unmonitored reads like this one.
                MTBAxisTriggerMode mode = ReadTriggerMode();
                // call old monitoring event
                OnTriggerModeChanged(mode);
                // save the current value
                m_TriggerMode = mode;
            }

            return m_TriggerMode;
        }    // GetTriggerMode

        public bool SetTriggerMode(MTBAxisTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout)
        {
            // test the lock state for the MTBServer client
            if (m_OwnerAxis.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // call internal method
            return SetTriggerModeCmd(triggerMode, cmdSetMode, timeout);
        }

        public bool SetTriggerMode(MTBAxisTriggerMode triggerMode, MTBCmdSetModes cmdSetMode)
        {
            // test the lock state for the MTBServer client
            if (m_OwnerAxis.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // call internal method
            return SetTriggerModeCmd(triggerMode, cmdSetMode, -1);
        }

        public bool SetTriggerMode(string clientID, MTBAxisTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout)
        {
            // test the lock state for the given client
            if (m_OwnerAxis.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            // call internal method
            return SetTriggerModeCmd(triggerMode, cmdSetMode, timeout);
        }

        public bool SetTriggerMode(string clientID, MTBAxisTriggerMode triggerMode, MTBCmdSetModes cmdSetMode)
        {
            // test the lock state for the given client
            if (m_OwnerAxis.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            // call internal method
            return SetTriggerModeCmd(triggerMode, cmdSetMode, -1);
        }    // SetTriggerMode

		public Int32 MaxTriggerPositionListLength
        {
            get { return m_MaxTriggerPositionListLength; }
        }    // MaxTriggerPositionListLength

		public Int32 TriggerPositionListLength
        {
            get { return ReadTriggerPositionListLength(); }
        }    // TriggerPositionListLength

        public double[] GetTriggerPositionList(string unit)
        {
            int[] unscaledList = ReadTriggerPositionList();
            double[] scaledList = new double[unscaledList.Length];
            for (int i = 0; i < unscaledList.Length; i++)
                scaledList[i] = m_OwnerAxis.PositionScales[unit].GetScaledValue(unscaledList[i]);

            return scaledList;
        }    // GetTriggerPositionList

        public bool SetTriggerPositionList(double[] list, string unit)
        {
            // test the lock state for the MTBServer client
            if (m_OwnerAxis.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // call internal method
            return SetTriggerPositionList("MTBServer", list, unit);
        }

        public bool SetTriggerPositionList(string clientID, double[] list, string unit)
        {
            // test the lock state for the given client
            if (m_OwnerAxis.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            int i;
            Int32[] aInt = new Int32[list.Length];
            // Converts at most m_MaxTriggerPositionListLength entries; the loop also stops after
            // copying an entry equal to Int32.MinValue, which is compared as a value in the
            // caller's unit rather than in AD units. The loop index i is kept after the loop
            // because it marks where the list is cut off.
            for (i = 0; i < System.Math.Min(list.Length, m_MaxTriggerPositionListLength); i++)
            {
                aInt[i] = m_OwnerAxis.PositionScales[unit].GetADValue(list[i]);
                if (list[i] == Int32.MinValue)
                    break;
            }
            // The array is cut to i + 1 and an Int32.MinValue terminator is written at index i. If
            // the loop breaks early, that terminator replaces the converted Int32.MinValue entry.
            // For example, with 5 input entries and a maximum of 3, the device receives 3
            // converted entries and then the terminator, 4 values in all. An empty list sends only
            // the terminator.
            System.Array.Resize(ref aInt, i + 1);
            aInt[i] = Int32.MinValue;
            return SetTriggerPositionListCmd(aInt);
        }    // SetTriggerPositionList

        public double GetTriggerPositionListEntry(Int32 index, string unit)
        {
            // Out-of-range indexes are not sent to the device. Instead the method returns
            // Int32.MinValue as a double, without scaling, as an error marker.
            if ((index < 0) || (index >= m_MaxTriggerPositionListLength))
                return Convert.ToDouble(Int32.MinValue);

            Int32 unscaledValue = ReadTriggerPositionListEntry(index);
            return m_OwnerAxis.PositionScales[unit].GetScaledValue(unscaledValue);
        }    // GetTriggerPositionListEntry

        public bool SetTriggerPositionListEntry(Int32 index, double entry, string unit)
        {
            // test the lock state for the MTBServer client
            if (m_OwnerAxis.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // call internal method
            return SetTriggerPositionListEntry("MTBServer", index, entry, unit);
        }

        public bool SetTriggerPositionListEntry(string clientID, Int32 index, double entry, string unit)
        {
            // test the lock state for the given client
            if (m_OwnerAxis.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            // Out-of-range indexes are refused after the lock check. This means a caller that is
            // not the lock owner gets an exception even for a bad index.
            if ((index < 0) || (index >= m_MaxTriggerPositionListLength))
                return false;

            Int32 unscaledValue = m_OwnerAxis.PositionScales[unit].GetADValue(entry);
            return SetTriggerPositionListEntryCmd(index, unscaledValue);
        }    // SetTriggerPositionListEntry


        public bool ClearTriggerPositionList()
        {
            // test the lock state for the MTBServer client
            if (m_OwnerAxis.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // call internal method
            return ClearTriggerPositionListCmd();
        }

        public bool ClearTriggerPositionList(string clientID)
        {
            // test the lock state for the given client
            if (m_OwnerAxis.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            // call internal method
            return ClearTriggerPositionListCmd();
        }    // ClearTriggerPositionList

        public Int32 GetTriggerPositionListPointer()
        {
            return ReadTriggerPositionListPointer();
        }    // GetTriggerPositionListPointer

        public bool SetTriggerPositionListPointer(Int32 pointer)
        {
            // test the lock state for the MTBServer client
            if (m_OwnerAxis.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // call internal method
            return SetTriggerPositionListPointerCmd(pointer);
        }

        public bool SetTriggerPositionListPointer(string clientID, Int32 pointer)
        {
            // test the lock state for the given client
            if (m_OwnerAxis.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            // call internal method
            return SetTriggerPositionListPointerCmd(pointer);
        }    // SetTriggerPositionListPointer

        public bool GetTriggerStepDefinition(out double startPosition, out double stepSize, string unit,
                                             out Int32 numOfSteps)
        {
            Int32 unscaledStartPosition, unscaledStepSize;
            bool ret = ReadTriggerStepDefinition(out unscaledStartPosition, out unscaledStepSize, out numOfSteps);
            // Scaling runs even when the read fails. In that case the Int32.MinValue placeholders
            // from the base read are converted like real values, so callers should check the
            // returned flag before using the output.
            startPosition = m_OwnerAxis.PositionScales[unit].GetScaledValue(unscaledStartPosition);
            stepSize = m_OwnerAxis.PositionScales[unit].GetScaledValue(unscaledStepSize);

            return ret;
        }    // GetTriggerStepDefinition

        public bool SetTriggerStepDefinition(double startPosition, double stepSize, string unit, Int32 numOfSteps)
        {
            // test the lock state for the MTBServer client
            if (m_OwnerAxis.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // call internal method
            return SetTriggerStepDefinition("MTBServer", startPosition, stepSize, unit, numOfSteps);
        }

        public bool SetTriggerStepDefinition(string clientID, double startPosition, double stepSize, string unit, Int32 numOfSteps)
        {
            // test the lock state for the given client
            if (m_OwnerAxis.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            Int32 unscaledStartPosition = m_OwnerAxis.PositionScales[unit].GetADValue(startPosition);
            // The step size goes through the same position conversion as the absolute start
            // position. numOfSteps is passed to the device unchanged.
            Int32 unscaledStepSize = m_OwnerAxis.PositionScales[unit].GetADValue(stepSize);

            return SetTriggerStepDefinitionCmd(unscaledStartPosition, unscaledStepSize, numOfSteps);
        }    // SetTriggerStepDefinition

        public Int32 GetTriggerStepNumber()
        {
            return ReadTriggerStepNumber();
        }    // GetTriggerStepNumber

        public bool SetTriggerStepNumber(Int32 stepNumber)
        {
            // test the lock state for the MTBServer client
            if (m_OwnerAxis.IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            // call internal method
            return SetTriggerStepNumberCmd(stepNumber);
        }

        public bool SetTriggerStepNumber(string clientID, Int32 stepNumber)
        {
            // test the lock state for the given client
            if (m_OwnerAxis.IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            // call internal method
            return SetTriggerStepNumberCmd(stepNumber);
        }    // SetTriggerStepNumber

        private MTBAxisTriggerModeChangedHandler cc;
        public event MTBAxisTriggerModeChangedHandler MTBAxisTriggerModeChangedEvent
        {
            // Synchronized accessors lock on this instance, so concurrent subscribe and
            // unsubscribe calls do not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cc = (MTBAxisTriggerModeChangedHandler)Delegate.Combine(cc, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cc = (MTBAxisTriggerModeChangedHandler)Delegate.Remove(cc, value); }
        }

        #endregion

    }    // MTBAxisTrigger

}    // ZENLELIO.MTB.MicControl
