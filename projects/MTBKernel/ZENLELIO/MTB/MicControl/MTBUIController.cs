using System;
using System.Windows.Forms;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  //--------------------------------------------------------------------------------

  /// <summary>
  /// Öffentliches Interface des UI Controllers
  /// </summary>
  public class MTBUIController : MarshalByRefObject, IMTBUIController
  {
    //----------------------------------------------------------------------------
    //   member section
    //----------------------------------------------------------------------------
    protected MTBCtrlMicroscopeManager m_OwnerMicroscopeManager;
    /// <summary>
    /// The possible dialogs and popups stay none in this class; no code shown here changes them.
    /// </summary>
    protected MTBUIControllerDialogs   m_PossibleDialogs;
    /// <summary>
    /// The current dialog starts as the enum default, so a first conversion to that value raises no
    /// event.
    /// </summary>
    protected MTBUIControllerDialogs   m_Dialog;
    protected MTBUIControllerPopups    m_PossiblePopups;
    protected MTBUIControllerPopups    m_Popup;

    //----------------------------------------------------------------------------
    //   method section
    //----------------------------------------------------------------------------

    //------------------------------------------------------------
    //   constructor
    //------------------------------------------------------------

    public MTBUIController(MTBCtrlMicroscopeManager microscopeManager)
    {
      m_OwnerMicroscopeManager = microscopeManager;
      // Exposed unchanged through PossibleDialogs and PossiblePopups.
      m_PossibleDialogs        = MTBUIControllerDialogs.none;
      m_PossiblePopups         = MTBUIControllerPopups.none;
    }

    //------------------------------------------------------------
    //   event handling
    //------------------------------------------------------------

    /// <summary>
    /// UI-Controller Ereignisbehandlung, wird für alle verbundenen Clients aufgerufen
    /// </summary>
    /// <param name="dialog">Aktueller Status des Dialogs</param>
    protected void OnDialogChanged(MTBUIControllerDialogs dialog)
    {
      // The caller stores the new value only after this check, so an equal value means no change
      // and no event.
      if (m_Dialog == dialog)
        return;

      // Ereignisbehandlung für verbundene Clients
      if (MTBDialogChangedEvent != null)
      {
        // Each subscriber is dispatched separately so one failing client can be removed without
        // skipping the others.
        foreach (MTBUIControllerDialogChangedHandler del in MTBDialogChangedEvent.GetInvocationList())
        {
          try
          {
            // Aufruf in separatem Thread, bei Fehler Ereignisbehandlung deregistrieren.
            AsyncHelper.FireAndForgetRaw(del, dialog);
          }
          catch (Exception excep)
          {
            // A subscriber that throws on dispatch is removed permanently.
            MTBDialogChangedEvent -= del;
            AsyncHelper.TraceEventException(excep, MTBDialogChangedEvent);
          }
        }//foreach
      }//if
    }

    /// <summary>
    /// UI-Controller Ereignisbehandlung, wird für alle verbundenen Clients aufgerufen
    /// </summary>
    /// <param name="popup">Aktueller Status des Popups</param>
    protected void OnPopupChanged(MTBUIControllerPopups popup)
    {
      // Compared with the popup stored before UpdatePopup overwrites it.
      if (m_Popup == popup)
        return;

      // Ereignisbehandlung für verbundene Clients
      if (MTBPopupChangedEvent != null)
      {
        // Same per-subscriber dispatch and removal as for dialog changes.
        foreach (MTBUIControllerPopupChangedHandler del in MTBPopupChangedEvent.GetInvocationList())
        {
          try
          {
            // Aufruf in separatem Thread, bei Fehler Ereignisbehandlung deregistrieren.
            AsyncHelper.FireAndForgetRaw(del, popup);
          }
          catch (Exception excep)
          {
            // A subscriber that throws on dispatch is removed permanently.
            MTBPopupChangedEvent -= del;
            AsyncHelper.TraceEventException(excep, MTBPopupChangedEvent);
          }
        }//foreach
      }//if
    }


    //------------------------------------------------------------
    //   hardware access
    //------------------------------------------------------------

    /// <summary>
    /// Query device state via command.
    /// </summary>
    /// <returns>Current state</returns>
    protected virtual int ReadDialog()
    {
      // The raw device ID is translated by ConvertToMTBDialog before it is cached.
      return 0;
    }

   
    /// <summary>
    /// Send command to device and returns success state.
    /// </summary>
    /// <param name="dialogID">Dialog identifier</param>
    /// <returns>Success state</returns>
    protected virtual bool SetDialogCmd(int dialogID)
    {
      // Receives the device ID produced by ConvertToDeviceDialog, which is never 0 when called
      // from SetDialog.
      return false;
    }

    /// <summary>
    /// Maps device IDs to API values; the base class maps everything to none.
    /// </summary>
    protected virtual MTBUIControllerDialogs ConvertToMTBDialog(int dialogID)
    {
      return MTBUIControllerDialogs.none;
    }

    /// <summary>
    /// A return of 0 means there is no device equivalent, and SetDialog then returns false without
    /// sending a command.
    /// </summary>
    protected virtual int ConvertToDeviceDialog(MTBUIControllerDialogs dialog)
    {
      return 0;
    }


    /// <summary>
    /// Query device state via command.
    /// </summary>
    /// <returns>Current state</returns>
    protected virtual int ReadPopup()
    {
      // The raw device ID is translated by ConvertToMTBPopup before it is cached.
      return 0;
    }

    /// <summary>
    /// Send command to device and returns success state.
    /// </summary>
    /// <param name="popupID">Popup identifier</param>
    /// <returns>Success state</returns>
    protected virtual bool SetPopupCmd(int popupID)
    {
      // Called only with a non-zero ID from SetPopup.
      return false;
    }

    /// <summary>
    /// Maps device IDs to API values; the base class maps everything to none.
    /// </summary>
    protected virtual MTBUIControllerPopups ConvertToMTBPopup(int popupID)
    {
      return MTBUIControllerPopups.none;
    }

    /// <summary>
    /// A return of 0 means there is no device equivalent, and SetPopup refuses the request.
    /// </summary>
    protected virtual int ConvertToDevicePopup(MTBUIControllerPopups popup)
    {
      return 0;
    }

    /// <summary>
    /// Am Ende der Initialisierung ausgeführter Befehl zur Initialisierung aufgrund der Werte der Hardware 
    ///
    /// </summary>
    /// <returns>true</returns>
    public virtual bool InitFromHardware()
    {
      // Loads the current dialog and popup once at startup, notifying any subscribers already
      // registered.
      UpdateDialog(this.ReadDialog());
      UpdatePopup(this.ReadPopup());
      return true;
    }

    //----------------------------------------------------------------------------
    //   internal methods
    //----------------------------------------------------------------------------
    
    protected void UpdatePopup(int popupID)
    {
      // The device ID is converted before comparing, so distinct device IDs that map to the same
      // API value raise no event.
      MTBUIControllerPopups newPopup = this.ConvertToMTBPopup(popupID);
      // Notify first and store afterwards; the change check relies on m_Popup still holding the
      // previous value.
      this.OnPopupChanged(newPopup);
      // Stored here because OnPopupChanged does not store the value itself.
      m_Popup = newPopup;
    }

    /// <summary>
    /// Mirrors UpdatePopup; the same notify-then-store order is required.
    /// </summary>
    protected void UpdateDialog(int dialogID)
    {
      MTBUIControllerDialogs newDialog = this.ConvertToMTBDialog(dialogID);
      this.OnDialogChanged(newDialog);
      // Stored here because OnDialogChanged does not store the value itself.
      m_Dialog = newDialog;
    }

    //------------------------------------------------------------
    //   IMTBUIController
    //------------------------------------------------------------

    /// <summary>
    /// Ownership of component is controlled by its host. It should not be
    /// deleted by .NET remoting in uncertain circumstances (vibration unit
    /// that is not able to contact remoting host).
    /// </summary>
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
    public override object InitializeLifetimeService()
    {
      // get no lease -> lives with AppDomain
      return null;
    }
    
    /// <summary>
    /// Ermittlung der möglichen UI-Controller Dialoge, Aufruf durch Client
    /// </summary>
    /// <returns>UI-Controller Dialoge</returns>
    public MTBUIControllerDialogs PossibleDialogs
    {
      get
      {
        return m_PossibleDialogs;
      }
    }

    /// <summary>
    /// Ermittlung des aktuellen UI-Controller Dialogs
    /// </summary>
    /// <returns>UI-Controller Dialog</returns>
    public MTBUIControllerDialogs Dialog
    {
      get
      {
        // Reading requires the Control access bit on the microscope manager.
        if ((m_OwnerMicroscopeManager.Accessibility & MTBAccess.Control) == 0)
        {
          throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                 MTBExceptionCode.NotControllable);
        }
        // Without monitoring, each read queries the device, so the getter can raise a change
        // event.
        if (!m_OwnerMicroscopeManager.IsMonitoring)
        {
          UpdateDialog(this.ReadDialog());
        }
        return m_Dialog;
      }
    }

    /// <summary>
    /// Setzt den aktuellen UI-Controller Dialog
    /// </summary>
    /// 
    /// <param name="dialog">UI-Controller Dialog</param>
    /// 
    /// <returns>true wenn erfolgreich gesetzt</returns>
    public bool SetDialog(MTBUIControllerDialogs dialog)
    {
      // The access check runs before the lock check, so an uncontrollable manager reports
      // NotControllable even when it is locked.
      if ((m_OwnerMicroscopeManager.Accessibility & MTBAccess.Control) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBExceptionCode.NotControllable);
      }
      // This overload has no client ID, so any existing lock rejects the call.
      if (m_OwnerMicroscopeManager.IsLocked)
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                               MTBExceptionCode.Locked);

      int deviceDialog = this.ConvertToDeviceDialog(dialog);
      // A dialog with no device equivalent is refused with false rather than an exception.
      if (deviceDialog == 0)
        return false;

      // The cached dialog is not changed here; it is only updated when the device is read again.
      return SetDialogCmd(deviceDialog);
    }

    /// <summary>
    /// Setzt den aktuellen UI-Controller Dialog
    /// </summary>
    /// 
    /// <param name="clientID">Lock-Identifikator</param>
    /// <param name="dialog">UI-Controller Dialog</param>
    /// 
    /// <returns>true wenn erfolgreich gesetzt</returns>
    public bool SetDialog(string clientID, MTBUIControllerDialogs dialog)
    {
      if ((m_OwnerMicroscopeManager.Accessibility & MTBAccess.Control) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBExceptionCode.NotControllable);
      }
      // The call is rejected only when another client holds the lock.
      if (m_OwnerMicroscopeManager.IsLockedForOtherClient(clientID))
        throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                               MTBExceptionCode.WrongLockingID);

      int deviceDialog = this.ConvertToDeviceDialog(dialog);
      // An unmappable dialog is refused with false, as in the overload without a client ID.
      if (deviceDialog == 0)
        return false;

      return SetDialogCmd(deviceDialog);
    }

    /// <summary>
    /// Ermittlung der möglichen UI-Controller Popups, Aufruf durch Client
    /// </summary>
    public MTBUIControllerPopups PossiblePopups
    {
      get
      {
        return m_PossiblePopups;
      }
    }

    /// <summary>
    /// Ermittlung des aktuellen UI-Controller Popups
    /// </summary>
    public MTBUIControllerPopups Popup
    {
      get
      {
        if ((m_OwnerMicroscopeManager.Accessibility & MTBAccess.Control) == 0)
        {
          throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                 MTBExceptionCode.NotControllable);
        }
        // Without monitoring, each read queries the device, so the getter can raise a change
        // event.
        if (!m_OwnerMicroscopeManager.IsMonitoring)
        {
          UpdatePopup(this.ReadPopup());
        }
        return m_Popup;
      }
    }

    /// <summary>
    /// Setzt den aktuellen UI-Controller Popup
    /// </summary>
    /// 
    /// <param name="popup">UI-Controller Popup</param>
    /// 
    /// <returns>true wenn erfolgreich gesetzt</returns>
    public bool SetPopup(MTBUIControllerPopups popup)
    {
      if ((m_OwnerMicroscopeManager.Accessibility & MTBAccess.Control) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBExceptionCode.NotControllable);
      }
      // This overload has no client ID, so any existing lock rejects the call.
      if (m_OwnerMicroscopeManager.IsLocked)
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                               MTBExceptionCode.Locked);

      int devicePopup = this.ConvertToDevicePopup(popup);
      // A popup with no device equivalent is refused with false rather than an exception.
      if (devicePopup == 0)
        return false;

      return SetPopupCmd(devicePopup);
    }

    /// <summary>
    /// Setzt den aktuellen UI-Controller Popup
    /// </summary>
    /// 
    /// <param name="clientID">Lock-Identifikator</param>
    /// <param name="popup">UI-Controller Popup</param>
    /// 
    /// <returns>true wenn erfolgreich gesetzt</returns>
    public bool SetPopup(string clientID, MTBUIControllerPopups popup)
    {
      if ((m_OwnerMicroscopeManager.Accessibility & MTBAccess.Control) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBExceptionCode.NotControllable);
      }
      // The call is rejected only when another client holds the lock.
      if (m_OwnerMicroscopeManager.IsLockedForOtherClient(clientID))
        throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                               MTBExceptionCode.WrongLockingID);

      int devicePopup = this.ConvertToDevicePopup(popup);
      // An unmappable popup is refused with false before any command is sent.
      if (devicePopup == 0)
        return false;

      return SetPopupCmd(devicePopup);
    }

    /// <summary>
    /// Ereignis, damit wird über Änderungen des aktuell gesetzten Dialog informiert.
    /// </summary>
    public event MTBUIControllerDialogChangedHandler MTBDialogChangedEvent = null;

    /// <summary>
    /// Ereignis, damit wird über Änderungen des aktuell gesetzten Popups informiert.
    /// </summary>
    public event MTBUIControllerPopupChangedHandler MTBPopupChangedEvent = null;
  }//class MTBUIController

}//namespace
