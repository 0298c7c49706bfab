/*
 * Toggles between focus modes when the microscope manager reports key 0. In coarse mode it moves
 * the coarse and fine focus drives together, so the fine drive ends at 2500000 and the coarse
 * drive is shifted by the same amount the other way. Init looks up the manager, the fine focus,
 * the coarse z-axis and the joystick from the device root, then subscribes to the key event;
 * Dispose unsubscribes. Each key event is moved onto the thread pool, where the target is
 * announced, the switch is tried, and position, settled state and busy flag are updated before the
 * manager is told the action is done. The position is kept only in software, and the joystick LED
 * and focus mode follow the selected element.
 */
using System;
using ZENLELIO.MTB.Api;
using System.Reflection;
using log4net;
using System.Threading;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlFocusModeChangerVitro : MTBCtrlChanger, IMTBFocusModeChanger
  {
    private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    private MTBCtrlMicroscopeManagerVitro m_MicroscopeManager;
    private MTBCtrlFocusVitro m_FineFocus;
    private MTBCtrlZPositioningVitro m_CoarseFocus;
    private MTBCtrl3DXJoystick m_3DxJoystick;

    public MTBCtrlFocusModeChangerVitro(MTBCtrlDevice device)
      : base(device)
    {
      // Moves requested through the SETPOSITION command run asynchronously.
      this.m_AvailableCmdSetModes["SETPOSITION"] = MTBCmdSetModes.Async;
    }

    /// <summary>
    /// Handler registered on the manager's key event. It queues the object overload on the thread
    /// pool and returns at once, so raising the event does not wait for the axis moves and waits in
    /// SwitchFocusMode, which can last up to 10 s per axis.
    /// </summary>
    private void OnMicroscopeManagerKeyAction(int keyIndex)
    {
      ThreadPool.QueueUserWorkItem(OnMicroscopeManagerKeyAction, keyIndex);
    }

    /// <summary>
    /// Runs on a pool thread with the boxed key index. Only key 0 is handled, and nothing happens
    /// while the component is busy.
    /// </summary>
    private void OnMicroscopeManagerKeyAction(object keyIndex)
    {
      // We are only interested in the microscope manager key event.
      if ((int)keyIndex != 0)
        return;

      if (IsBusyState == BusyState.Busy)
        return;

      // m_Position is 1-based and m_Elements is 0-based. When the current element is already
      // coarse, nothing is switched, but completion is still reported so the manager is not left
      // waiting.
      if (((MTBCtrlFocusMode)this.m_Elements[m_Position - 1]).FocusMode == MTBFocusMode.MTBFOCUSMODE_COARSE)
      {
        m_MicroscopeManager.OnKeyActionCompleted((int)keyIndex);
        return;
      }

      // Picks the other element: position 1 gives 2, and any other position gives 1.
      short pos = (short)((this.m_Position == 1) ? 2 : 1);
      this.OnTargetPositionChanged(pos);

      // If the switch is refused or fails, pos falls back to the current position. The updates
      // below then report an unchanged position but still clear busy and signal settled.
      if (!SwitchFocusMode(((MTBCtrlFocusMode)this.m_Elements[pos - 1]).FocusMode))
      {
        // go back to original position
        pos = (short)m_Position;
      }

      this.UpdatePosition(pos);
      this.UpdateSettled(pos);
      m_Device.UpdateComponentIsBusy(this.m_ID, BusyState.NotBusy);

      // Setting the settled event releases any thread waiting on this changer, on success and on
      // failure alike.
      m_SettledEvent.Set();
      m_MicroscopeManager.OnKeyActionCompleted((int)keyIndex);
    }

    /// <summary>
    /// switches the focus mode if necessary
    /// </summary>
    /// <param name="newFocusMode">new focus mode</param>
    private bool SwitchFocusMode(MTBFocusMode newFocusMode)
    {
      // Refuses without touching either axis until the fine focus is calibrated and while either
      // axis is busy. Only the coarse target moves axes; every other mode goes straight to the
      // joystick update.
      if (this.m_FineFocus.CalibrationMode != MTBCalibrationModes.CalibrationDone)
        return false;

      if (this.m_FineFocus.IsBusy || this.m_CoarseFocus.IsBusy)
        return false;

      if (newFocusMode == MTBFocusMode.MTBFOCUSMODE_COARSE)
      {
        // try to take over coarse focus
        if (this.m_CoarseFocus.IsLockedForOtherClient("MTBServer"))
          return false;

        // try to take over fine focus
        if (this.m_FineFocus.IsLockedForOtherClient("MTBServer"))
          return false;

        // The coarse axis is locked before the fine one. If the fine lock fails, the coarse lock
        // is released so no lock is left held on a false return.
        if (!this.m_CoarseFocus.Lock("MTBServer"))
        {
          return false;
        }
        if (!this.m_FineFocus.Lock("MTBServer"))
        {
          this.m_CoarseFocus.Unlock("MTBServer");
          return false;
        }

        // save the old parameters
        int originalAccelerationCoarse = this.m_CoarseFocus.ContinualAcceleration;
        // The continual speeds and accelerations are saved here and restored after the move.
        int originalSpeedCoarse = this.m_CoarseFocus.ContinualSpeed;
        int originalAccelerationFine = this.m_FineFocus.ContinualAcceleration;
        int originalSpeedFine = this.m_FineFocus.ContinualSpeed;

        // calculate target position and max speeds first
        int maxAcceleration = Math.Min(this.m_FineFocus.MaxContinualAcceleration, this.m_CoarseFocus.MaxContinualAcceleration);
        // Both axes get the smaller of the two maxima, so they run at the same speed and
        // acceleration.
        int maxSpeed = Math.Min(this.m_FineFocus.MaxContinualSpeed, this.m_CoarseFocus.MaxContinualSpeed);

        // calculate the position change
        int focusDiff = 2500000 - this.m_FineFocus.Position;

        // Example: fine at 2000000 gives focusDiff 500000. The fine axis is sent to 2500000 and
        // the coarse axis to its own position minus 500000.
        this.m_CoarseFocus.SetContinualAccelerationCmd(maxAcceleration);
        this.m_CoarseFocus.SetContinualSpeedCmd(maxSpeed);
        this.m_FineFocus.SetContinualAccelerationCmd(maxAcceleration);
        this.m_FineFocus.SetContinualSpeedCmd(maxSpeed);

        // do we have to move z in positive or negative direction
        // to reach the new focus position
        if (focusDiff >= 0)
        {
          // issue commands synchronously and reversed          
          this.m_CoarseFocus.SetPositionCmd((this.m_CoarseFocus.Position - focusDiff),
                                            MTBCmdSetModes.Async |
                                            MTBCmdSetModes.DontUpdateLastCommandedPosition, -1);
          // Sleep(0) gives up the rest of the time slice between the two commands. For focusDiff
          // >= 0 the coarse axis is commanded first; otherwise the fine axis goes first.
          System.Threading.Thread.Sleep(0);
          this.m_FineFocus.SetPositionCmd(2500000,
                                          MTBCmdSetModes.Async |
                                          MTBCmdSetModes.DontUpdateLastCommandedPosition, -1);
        }
        else
        {
          // issue commands synchronously
          this.m_FineFocus.SetPositionCmd(2500000,
                                          MTBCmdSetModes.Async |
                                          MTBCmdSetModes.DontUpdateLastCommandedPosition, -1);
          System.Threading.Thread.Sleep(0);
          this.m_CoarseFocus.SetPositionCmd((this.m_CoarseFocus.Position - focusDiff),
                                            MTBCmdSetModes.Async |
                                            MTBCmdSetModes.DontUpdateLastCommandedPosition, -1);
        }

        // wait until both axis reached the new position
        this.m_CoarseFocus.WaitReady(10000);
        // Each wait is bounded at 10000 ms and its result is not checked, so the parameters are
        // restored and the locks released even after a timeout.
        this.m_FineFocus.WaitReady(10000);

        // set the original parameters in both axis
        this.m_CoarseFocus.SetContinualAccelerationCmd(originalAccelerationCoarse);
        this.m_CoarseFocus.SetContinualSpeedCmd(originalSpeedCoarse);
        this.m_FineFocus.SetContinualAccelerationCmd(originalAccelerationFine);
        this.m_FineFocus.SetContinualSpeedCmd(originalSpeedFine);

        // Locks are released in the reverse order of locking.
        this.m_FineFocus.Unlock("MTBServer");
        this.m_CoarseFocus.Unlock("MTBServer");
      }

      // The joystick is optional. Its LED is on only for MTBFocusMode.Fine.
      if (m_3DxJoystick != null)
      {
        this.m_3DxJoystick.SwitchLED(newFocusMode == MTBFocusMode.Fine);
        this.m_3DxJoystick.FocusMode = newFocusMode;
      }

      return true;
    }

    public override void Init()
    {
      base.Init();

      // The manager and both focus axes are used later without null checks; only the joystick is
      // checked.
      this.m_MicroscopeManager = (MTBCtrlMicroscopeManagerVitro)this.Device.Root.GetComponentFullConfig("MTBMicroscopeManager");
      this.m_FineFocus = (MTBCtrlFocusVitro)this.Device.Root.GetComponentFullConfig("MTBFocus");
      this.m_CoarseFocus = (MTBCtrlZPositioningVitro)this.Device.Root.GetComponentFullConfig("MTBPositioningZ");
      this.m_3DxJoystick = (MTBCtrl3DXJoystick)this.Device.Root.GetComponentFullConfig("MTBJoystick");

      // This subscription is removed again in Dispose.
      this.m_MicroscopeManager.MTBKeyActionEvent += new MTBKeyFunctionsExecuteHandler(OnMicroscopeManagerKeyAction);

      /***** !!!! DO NOT INIT FROM CONFIG HERE, DO IT IN THE HARDWARE INIT *****/
      /***** because this focusmode changer can be moved                  *****/
    }

    /// <summary>
    /// since this focusmode changer can be moved to focus trinos, we will select coarse mode in all cases
    /// </summary>
    public override bool InitFromHardware()
    {
      if (!base.InitFromHardware())
        return false;

      // The position is not read from the device: after a successful base init the changer starts
      // at position 1.
      m_Position = 1;

      return true;
    }

    public override bool FinishInitialization()
    {
      if (!base.FinishInitialization())
        return false;

      if (this.m_3DxJoystick != null)
      {
        // Brings the joystick in line with the element selected at the end of initialization.
        this.m_3DxJoystick.SwitchLED(((MTBCtrlFocusMode)this.m_Elements[this.m_Position - 1]).FocusMode == MTBFocusMode.Fine);
        this.m_3DxJoystick.FocusMode = ((MTBCtrlFocusMode)this.m_Elements[this.m_Position - 1]).FocusMode;
      }

      return true;
    }

    #region MTBCtrlChanger member

    /// <summary>
    /// Returns the cached software position.
    /// </summary>
    public override int ReadPosition()
    {
      return m_Position;
    }
    #endregion

    protected override void Dispose(bool disposing)
    {
      // Exceptions during cleanup are swallowed, and base.Dispose always runs through the finally
      // block.
      try
      {
        if (log.IsDebugEnabled)
          log.Debug("Dispose");

        if (disposing)
        {
          this.m_MicroscopeManager.MTBKeyActionEvent -= new MTBKeyFunctionsExecuteHandler(OnMicroscopeManagerKeyAction);
        }
      }
      catch
      {
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

  }
}
