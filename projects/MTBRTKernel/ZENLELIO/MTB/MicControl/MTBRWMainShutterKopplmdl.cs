/*
 * Decodes the main shutter's hardware status word into safety flags, a control-signal flag and a
 * physical position, and sends set-position commands to the shutter over CAN. InitFromHardware
 * reads the port-expander configuration to pick the safety mask, then reads the shutter status
 * once. ProcessShutterStatus is the single decoder of that status word. It is fed either by
 * polling, when monitoring is off, or by OnShutterStatusChanged events. Those events pulse
 * SyncObject, so a FinishSetPosition loop waiting on that lock re-checks whether the shutter has
 * settled. SetPositionCmd records the target under the same lock before sending the CAN message.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using System.Reflection;
using BelbeNia;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
   // Summary:
   //       Safety status of the main shutter koppelmodul
   [FlagsAttribute]
   public enum MTBRTDiracSafetyStatus : uint
   {
      Null = 0x00000000,
      /// <summary>
      /// ProcessShutterStatus reads MSI_A (bit 9) as the safety shutter and MSI_B (bit 8) as the
      /// mechanical shutter.
      /// </summary>
      MSI_B = 0x00000100,
      MSI_A = 0x00000200,
      /// <summary>
      /// Bit 10 is the same bit that ProcessShutterStatus tests as the control signal (1 &lt;&lt;
      /// 10 == 0x400).
      /// </summary>
      MSI_ENABLE = 0x00000400,
      /// <summary>
      /// Bits 24 to 29 are the safety inputs that the masks below select from.
      /// </summary>
      NSAFETY_IN = 0x01000000,
      PSAFETY_IN = 0x02000000,
      DoorSwitch = 0x04000000,
      Goettingen = 0x08000000,
      Inkubator = 0x10000000,
      NormalModeCPLD = 0x20000000,
      SAFETY_SUM = 0x80000000,
   }

   // Implements the main shutter rt component.
   public class MTBRTCtrlMainShutterKoppelmodul : MTBRTCtrlShutterKoppelmodul
   {
      // Safety Expression.
      public static readonly MTBRTDiracSafetyStatus SafetyStatus_All = (MTBRTDiracSafetyStatus.MSI_B|
                                                         MTBRTDiracSafetyStatus.MSI_A|
                                                         MTBRTDiracSafetyStatus.MSI_ENABLE|
                                                         MTBRTDiracSafetyStatus.NSAFETY_IN|
                                                         MTBRTDiracSafetyStatus.PSAFETY_IN|
                                                         MTBRTDiracSafetyStatus.DoorSwitch|
                                                         MTBRTDiracSafetyStatus.Goettingen|
                                                         MTBRTDiracSafetyStatus.Inkubator|
                                                         MTBRTDiracSafetyStatus.NormalModeCPLD|
                                                         MTBRTDiracSafetyStatus.SAFETY_SUM);
      
      /// <summary>
      /// Covers all six safety input bits, 24 to 29.
      /// </summary>
      public static readonly MTBRTDiracSafetyStatus SafetyMask_All = (MTBRTDiracSafetyStatus.NSAFETY_IN|
                                                       MTBRTDiracSafetyStatus.PSAFETY_IN|
                                                       MTBRTDiracSafetyStatus.DoorSwitch|
                                                       MTBRTDiracSafetyStatus.Goettingen|
                                                       MTBRTDiracSafetyStatus.Inkubator|
                                                       MTBRTDiracSafetyStatus.NormalModeCPLD);

      /// <summary>
      /// Gives the level each masked bit must read for IsLaserSafe. It is SafetyMask_All without
      /// NSAFETY_IN, so NSAFETY_IN must read 0 and every other masked input must read 1.
      /// </summary>
      public static readonly MTBRTDiracSafetyStatus SafetyValue_All = (MTBRTDiracSafetyStatus.PSAFETY_IN|
                                                        MTBRTDiracSafetyStatus.DoorSwitch|
                                                        MTBRTDiracSafetyStatus.Goettingen|
                                                        MTBRTDiracSafetyStatus.Inkubator|
                                                        MTBRTDiracSafetyStatus.NormalModeCPLD);
      /// <summary>
      /// InitFromHardware selects this mask for configuration code 1 and the next one for code 2.
      /// </summary>
      public static readonly MTBRTDiracSafetyStatus SafetyMask_Goettingen_without_Inkubator = (MTBRTDiracSafetyStatus.DoorSwitch|
                                                    MTBRTDiracSafetyStatus.Goettingen|
                                                    MTBRTDiracSafetyStatus.NormalModeCPLD);
      public static readonly MTBRTDiracSafetyStatus SafetyMask_Goettingen_with_Inkubator = (MTBRTDiracSafetyStatus.DoorSwitch|
                                                    MTBRTDiracSafetyStatus.Goettingen|
                                                    MTBRTDiracSafetyStatus.Inkubator|
                                                    MTBRTDiracSafetyStatus.NormalModeCPLD);
      /// <summary>
      /// InitFromHardware selects this mask for configuration code 3.
      /// </summary>
      public static readonly MTBRTDiracSafetyStatus SafetyMask_Jena = (MTBRTDiracSafetyStatus.NSAFETY_IN|
                                                    MTBRTDiracSafetyStatus.PSAFETY_IN|
                                                    MTBRTDiracSafetyStatus.DoorSwitch|
                                                    MTBRTDiracSafetyStatus.NormalModeCPLD);
      /// <summary>
      /// InitFromHardware selects this mask for code 4, and the following one for code 5.
      /// </summary>
      public static readonly MTBRTDiracSafetyStatus SafetyMask_Jena_Goettingen_without_Inkubator = (MTBRTDiracSafetyStatus.NSAFETY_IN|
                                                    MTBRTDiracSafetyStatus.PSAFETY_IN|
                                                    MTBRTDiracSafetyStatus.DoorSwitch|
                                                    MTBRTDiracSafetyStatus.Goettingen|
                                                    MTBRTDiracSafetyStatus.NormalModeCPLD);
      public static readonly MTBRTDiracSafetyStatus SafetyMask_Jena_Goettingen_with_Inkubator = (MTBRTDiracSafetyStatus.NSAFETY_IN|
                                                    MTBRTDiracSafetyStatus.PSAFETY_IN|
                                                    MTBRTDiracSafetyStatus.DoorSwitch|
                                                    MTBRTDiracSafetyStatus.Goettingen|
                                                    MTBRTDiracSafetyStatus.Inkubator|
                                                    MTBRTDiracSafetyStatus.NormalModeCPLD);

      private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      
      /// <summary>
      /// Holds only the bits of the last status word that pass m_SafetyMask, because
      /// ProcessShutterStatus masks the word before storing it.
      /// </summary>
      protected MTBRTDiracSafetyStatus m_SafetyStatus;
      /// <summary>
      /// Starts as the code-1 mask and is replaced by InitFromHardware. A configuration mismatch or
      /// an unknown code sets it to Null.
      /// </summary>
      protected MTBRTDiracSafetyStatus m_SafetyMask;
      protected bool m_IsSafe;
      /// <summary>
      /// Caches bit 10 of the last decoded status word. FinishSetPosition and ControlSignalIsSet
      /// read this cache.
      /// </summary>
      protected bool m_ControlSignalIsSet;
      public MTBRTCtrlMainShutterKoppelmodul(MTBCtrlDevice device) : base(device)
      {
         // Math.Log(1024, 2) gives 10. Adding 0.5 before the byte cast guards against a floating
         // result just below 10 truncating to 9.
         m_ControlSignalBit = (byte) (Math.Log(1 << 10, 2) + 0.5);
         m_ControlSignalIsSet = false;
         m_SafetyMask = SafetyMask_Goettingen_without_Inkubator;
         m_SafetyStatus = MTBRTDiracSafetyStatus.Null;
      }

      // Description:
      //     IsLaserSafe  (Indicates wheter the kernel should command the main shutter to open if it is closed )
      public bool IsLaserSafe
      {
         get {
            // Example: with the code-1 mask (DoorSwitch|Goettingen|NormalModeCPLD), all three bits
            // must be set. If DoorSwitch reads 0, the left side lacks 0x04000000 and the result is
            // false. With a Null mask both sides are 0, so the result is true.
            return ((m_SafetyStatus & m_SafetyMask) == (SafetyValue_All & m_SafetyMask));
         }
      }
      public MTBRTDiracSafetyStatus UnsafeStatusValue
      {
         get {
            // XOR leaves set exactly the masked bits that differ from the expected value. Example:
            // under the Jena mask, NSAFETY_IN reading 1 yields NSAFETY_IN.
            return (MTBRTDiracSafetyStatus)((m_SafetyStatus & m_SafetyMask) ^ (SafetyValue_All & m_SafetyMask));
         }
      }
      public virtual bool ControlSignalIsSet
      {
         get {
            // Throws unless hardware or local control is available.
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
               throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // While monitoring, the cache is kept current by status events. Otherwise the value is
            // read from hardware on every call.
            if (!IsMonitoring)
               m_ControlSignalIsSet = ReadControlSignal();

            return m_ControlSignalIsSet;
         }
      }
      public virtual bool ReadControlSignal()
      {
         uint status;
         // A failed read returns the previous cached value. Note that this method does not store
         // what it returns.
         if (!m_BaseChangerComponentKoppelmodul.ReadShutterStatus(out status))
            return m_ControlSignalIsSet;

         return GetControlSignalFromStatus(status);
      }
      public virtual int ControlSignalPosition
      {
         get {
            // Maps the signal to OpenPosition when set, and to ClosedPosition otherwise.
            return ControlSignalIsSet ? OpenPosition : ClosedPosition;
         }
      }

      protected bool ReadShutterStatus()
      {
         uint status;
         // Returns false if the read fails or if ProcessShutterStatus decodes physical position 0.
         bool ret =  m_BaseChangerComponentKoppelmodul.ReadShutterStatus(out status);
         if (ret)
            ret = ProcessShutterStatus(status);

         return ret;
      }

      protected void TraceShutterStatus(uint status)
      {
         // Masks with SafetyStatus_All so that the enum's ToString lists only defined flag names.
         MTBRTDiracSafetyStatus safetystatus = (MTBRTDiracSafetyStatus)(status & (uint)SafetyStatus_All);
         log.Debug("ShutterStatus: " + status.ToString("X")  + " = " + safetystatus.ToString());
      }

      protected override void FinishSetPosition(DateTime dtCompleted, int targetPosition)
      {
         // OnShutterStatusChanged takes the same lock. Monitor.Wait below releases it, letting the
         // event handler update the position and pulse this loop.
         lock (SyncObject)
         {
            while (true)
            {
               // A newer command has replaced the target, so the method returns without touching
               // the settled state, the busy flag or the settled event.
               if (targetPosition != m_TargetPosition)
                  return;

               if (!IsMonitoring)
                  ReadShutterStatus();

               bool setttled = false;
               // The shutter counts as settled when the decoded position is nonzero, equals the
               // target, and the control signal agrees with whether the target is OpenPosition.
               if (   (m_Position != 0)
                   && (((targetPosition == OpenPosition) == m_ControlSignalIsSet) && (targetPosition == m_Position)))
               {
                  setttled = true;
               }
               if (setttled)
                  break;

               // we have 3 seconds time !
               if (DateTime.UtcNow.Subtract(dtCompleted).TotalMilliseconds >= 3000)
                  break;

               if (IsMonitoring)
               {
                  // Waits up to 200 ms for a status event pulse. On timeout it logs the miss and
                  // polls the status directly, so the loop still progresses.
                  if (!Monitor.Wait(SyncObject, 200))
                  {
                     log.Error(" MTBRTCtrlMainShutterKoppelmodul.FinishSetPosition(" + targetPosition.ToString() + "): PortExpander status event timed out !!");
                     ReadShutterStatus();
                  }
               }
               else
               {
                  // Without monitoring, the state is polled every 50 ms.
                  Thread.Sleep(50);
               }
            }

            // The settled position is updated and the busy flag cleared before the event is set,
            // so waiters woken by m_SettledEvent see the final state.
            UpdateSettled(Position);

            m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
            m_SettledEvent.Set();
         }
      }

      protected override void OnShutterStatusChanged(uint status)
      {
         lock (SyncObject)
         {
            // Waiters are pulsed only when a nonzero physical position was decoded.
            if (!ProcessShutterStatus(status))
               return;

            Monitor.Pulse(SyncObject);
         }
      }

      protected override bool ProcessShutterStatus(uint status)
      {
         // The status is masked with the current safety mask, so bits outside the selected
         // configuration are ignored.
         MTBRTDiracSafetyStatus safetystatus = (MTBRTDiracSafetyStatus)(status & (uint)m_SafetyMask);
         if (m_SafetyStatus != safetystatus)
         {
            m_SafetyStatus = safetystatus;
         }

         if (log.IsDebugEnabled)
            TraceShutterStatus(status);

         // Bit 10 is MSI_ENABLE.
         m_ControlSignalIsSet = (status & (uint)(1 << 10)) != 0;
         bool laserControlSignalIsSet = m_ControlSignalIsSet;

         int physicalPosition = 0;

         bool safetyShutter = (status & (uint)MTBRTDiracSafetyStatus.MSI_A) != 0;  
         bool mechShutter = (status & (uint)MTBRTDiracSafetyStatus.MSI_B) != 0;

         // Decode table: signal set with MSI_A gives 2. Signal set with only MSI_B gives 1 when
         // unsafe and 0 when safe. Signal set with neither gives 0. Signal clear with MSI_B gives
         // 1, otherwise 0. IsLaserSafe uses m_SafetyStatus as updated above, so that update must
         // come first.
         if (laserControlSignalIsSet)
         {
            if (safetyShutter)
               physicalPosition = 2;
            else if (mechShutter)
               physicalPosition = IsLaserSafe ? 0 : 1;
            else
               physicalPosition = 0;
         }
         else if (mechShutter)
         {
            physicalPosition = 1;
         }
         else
         {
            physicalPosition = 0;
         }
         
         // A nonzero position becomes the settled position once a settled position has ever been
         // set. Position 0 only updates the current position.
         if ((m_SettledPosition != Int32.MinValue) && (physicalPosition != 0))
            UpdateSettled(physicalPosition);
         else
            UpdatePosition(physicalPosition);

         // The return value tells callers whether a nonzero position was decoded.
         return (physicalPosition != 0);
      }

      // Summary:
      //     Initializes the device from its current used hardware setup.
      //
      // Returns:
      //     True if the device object has been initialized successfully.
      public override bool InitFromHardware()
      {
         try
         {
            uint psstatus;
            bool ret = m_BaseChangerComponentKoppelmodul.ReadPortExpanderStatus(out psstatus);
            if (ret)
            {
               if (log.IsDebugEnabled)
                  log.Debug(" MTBRTCtrlMainShutterKoppelmodul.InitFromHardware PortExpanderStatus: " + psstatus.ToString("X"));

               // The two nibbles at bits 24 to 27 and 28 to 31 must carry the same code. Example:
               // a top byte of 0x33 gives code 3 and the Jena mask; 0x13 mismatches and gives a
               // Null mask.
               uint safetyconfig1 = (psstatus >> 24) & 0x0f;
               uint safetyconfig2 = (psstatus >> 28) & 0x0f;
               if (safetyconfig1 != safetyconfig2)
               {
                  m_SafetyMask = MTBRTDiracSafetyStatus.Null;
               }
               else
               {
                  switch(safetyconfig1)
                  {
                  case 1:
                     m_SafetyMask = SafetyMask_Goettingen_without_Inkubator;
                     break;
                  case 2:
                     m_SafetyMask = SafetyMask_Goettingen_with_Inkubator;
                     break;
                  case 3:
                     m_SafetyMask = SafetyMask_Jena;
                     break;
                  case 4:
                     m_SafetyMask = SafetyMask_Jena_Goettingen_without_Inkubator;
                     break;
                  case 5:
                     m_SafetyMask = SafetyMask_Jena_Goettingen_with_Inkubator;
                     break;
                  default:
                     m_SafetyMask = MTBRTDiracSafetyStatus.Null;
                     break;
                  }
                  if (log.IsDebugEnabled)
                     log.Debug(" MTBRTCtrlMainShutterKoppelmodul.InitFromHardware SafetyMask: " + m_SafetyMask.ToString());
               }
            }

            // A failed port-expander read flags a configuration change and returns before the base
            // initialization runs.
            if (!ret)
            {
               ConfigurationHasChanged = true;
               TraceConfigChanged("Communication error", "", "");
               return false;
            }
         }
         catch(Exception exc)
         {
            // Any exception is rewrapped as ControlWareMissMatch, keeping the original as the
            // inner exception.
            ConfigurationHasChanged = true;
            throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.ControlWareMissMatch, exc);
         }

         // The base initialization runs only after the safety mask has been chosen.
         if (!base.InitFromHardware())
            return false;

         // While monitoring, the initial shutter status read is skipped.
         if (IsMonitoring)
            return true;

         try
         {
            uint status;
            if (!m_BaseChangerComponentKoppelmodul.ReadShutterStatus(out status))
            {
               ConfigurationHasChanged = true;
               TraceConfigChanged("Communication error", "", "");
               return false;
            }

            ProcessShutterStatus(status);
         }
         catch(Exception exc)
         {
            ConfigurationHasChanged = true;
            throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.ControlWareMissMatch, exc);
         }
         return true;
      }

      // Summary:
      //     The operation requests a setting the main shutter by a SetPosition command.
      //
      // Returns:
      //     true if the command has been transmitted successfully. 
      //
      // Parameters:
      //   position:
      //     Specifies the logical position of the component. In case of turret the value
      //     is translated to the physical position. For motorized cubes and filterwheels the logical position is equal to the physical position.
      //   mode:
      //     Specifies the behavior of the function.
      //   timeout:
      //     the component has to be finished its movement within the given timeout.
      protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
      {
         if (!base.SetPositionCmd(position, mode, timeout))
            return false;

         int logicalPosition;
         lock (SyncObject)
         {
            int curPosition;
            // A pending target wins over the position derived from the control signal. The
            // fallback may read the hardware.
            if (m_TargetPosition != Int32.MinValue)
               curPosition = m_TargetPosition;
            else
               curPosition = ControlSignalPosition;

            logicalPosition = position;

            if ((mode & MTBCmdSetModes.Relative) != 0)
            {
               // Relative moves wrap into 1..m_MaxPosition. With m_MaxPosition 2: current 2 plus 1
               // gives 3 % 2 = 1. Current 1 minus 1 gives 0, which becomes 2.
               logicalPosition = curPosition + position;
               logicalPosition %= m_MaxPosition;
               if (logicalPosition <= 0)
                  logicalPosition += m_MaxPosition;
            }

            if ((logicalPosition <= 0) || (logicalPosition > MaxPosition))
               return false;

            // With no pending target, asking for the current position sends nothing and returns
            // false.
            if ((m_TargetPosition == Int32.MinValue) && (logicalPosition == curPosition))
               return false;

            // The target is stored and the lock pulsed before sending, so a waiting
            // FinishSetPosition for an older target sees the change and returns.
            m_TargetPosition = logicalPosition;
            OnTargetPositionChanged((short)logicalPosition);
            Monitor.Pulse(SyncObject);
         }

         // The correlation ID carries a timeout callback. It is released again if the send fails.
         short correlationID = ((MTBCtrlCanPortDevice) m_Device).CanProcIDs.RequestID(m_SyncTimeout, OnSetPositionTimedOut, m_ID, logicalPosition);

         byte[] message = MTBTool.ConvertCan29Data((byte) m_CanID, (byte) logicalPosition);
         if (!((IPort)((MTBCtrlCanPortDevice) m_Device).CanPort).SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, 
                                           (short)((MTBCtrlCanPortDevice) m_Device).CanNodeAddress,
                                           (short)CanAddress.General, 
                                           (short) CanGroup.MainShutter,
                                           (short) CanCommand.SetPosition, 
                                           (short) CanFlags.Acknowledged, correlationID, message))
         {
            ((MTBCtrlCanPortDevice) m_Device).CanProcIDs.ReleaseID(correlationID);
            return false;
         }

         // The overall result also depends on DoSynchronous for the given mode and timeout.
         if (!DoSynchronous(mode, timeout))
            return false;

         return true;
      }

      public override bool StartMonitoring(string clientID)
      {
         // After the base starts monitoring, one direct status read seeds the cached state instead
         // of waiting for the first event.
         if (!base.StartMonitoring(clientID))
            return false;

         uint status;
         if (!m_BaseChangerComponentKoppelmodul.ReadShutterStatus(out status))
            return false;

         ProcessShutterStatus(status);
         return true;
      }
   }
}
