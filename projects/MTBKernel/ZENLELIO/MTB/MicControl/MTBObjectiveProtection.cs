using System;
using System.Windows.Forms;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  //--------------------------------------------------------------------------------

  /// <summary>
  /// Public interface of the Objective Protection
  /// </summary>
  public class MTBObjectiveProtection : MarshalByRefObject, IMTBObjectiveProtection
  {
    //----------------------------------------------------------------------------
    //   member section
    //----------------------------------------------------------------------------

    /// <summary>
    /// MTB-Micromanager if the module of MTB that controlles the microscope
    /// </summary>
    protected MTBCtrlMicroscopeManager m_OwnerMicroscopeManager;

    /// <summary>
    /// m_ObjectiveProtectionActive: true wenn die Objective-Protection aktiv ist
    /// </summary>
    protected bool m_ObjectiveProtectionActive;

    //----------------------------------------------------------------------------
    //   method section
    //----------------------------------------------------------------------------

    //------------------------------------------------------------
    //   constructor
    //------------------------------------------------------------

    public MTBObjectiveProtection(MTBCtrlMicroscopeManager microscopeManager)
    {
      // The manager supplies the monitoring flag that decides whether the getter reads the
      // hardware.
      this.m_OwnerMicroscopeManager = microscopeManager;
      // Starts inactive, so a first read of false sends no event and a first read of true does.
      this.m_ObjectiveProtectionActive = false;
    }

    //------------------------------------------------------------
    //   hardware access
    //------------------------------------------------------------

    /// <summary>
    /// Am Ende der Initialisierung ausgeführter Befehl zur Initialisierung aufgrund der Werte der Hardware 
    /// </summary>
    /// 
    /// <returns>true</returns>
    public virtual bool InitFromHardware()
    {
      return true;
    }

    /// <summary>
    /// Am Ende der Initialisierung ausgeführter Befehl
    /// </summary>
    /// 
    /// <returns>true</returns>
    public virtual bool FinishInitialization()
    {
      return true;
    }

    /// <summary>
    /// Initialize values and begin monitoring the values in hardware
    /// </summary>
    public virtual void StartMonitoring()
    {
      // Ermittle Protection-Wert
      this.OnObjectiveProtectionChanged(this.ReadProtectionIsActive());
    }
    //------------------------------------------------------------
    //   event handling
    //------------------------------------------------------------

    /// <summary>
    /// Ereignisbehandlung der Objective-Protection, wird für alle verbundenen Clients aufgerufen
    /// </summary>
    /// <param name="protectionActive">Wert true wenn die Objective-Protection aktiv ist</param>
    protected void OnObjectiveProtectionChanged(bool protectionActive)
    {
      // An unchanged state raises no event.
      if (this.m_ObjectiveProtectionActive == protectionActive)
        return;

      // Ereignisbehandlung für verbundene Clients
      this.m_ObjectiveProtectionActive = protectionActive;
      // Unlike the other components, the state is stored here before clients are notified, so
      // callers do not need to store it afterwards.
      if (MTBObjectiveProtectionChangedEvent != null)
      {
        // Each subscriber is dispatched separately so a failing one can be removed on its own.
        foreach (MTBObjectiveProtectionChangedHandler del in MTBObjectiveProtectionChangedEvent.GetInvocationList())
        {
          try
          {
            // Aufruf in separatem Thread, bei Fehler Ereignisbehandlung deregistrieren.
            AsyncHelper.FireAndForgetRaw(del, protectionActive);
          }
          catch (Exception excep)
          {
            // A subscriber whose dispatch throws is unsubscribed permanently.
            MTBObjectiveProtectionChangedEvent -= del;
            AsyncHelper.TraceEventException(excep, MTBObjectiveProtectionChangedEvent);
          }
        }//foreach
      }//if
    }

    //------------------------------------------------------------
    //   IMTBObjectiveProtection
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
    /// Ermittlung des Status der Objective-Protection, Aufruf durch GLRU
    /// </summary>
    /// <returns>bool true wenn aktiv</returns>
    public bool ProtectionIsActive
    {
      get
      {
        // Without monitoring nothing updates the cache, so the getter reads the hardware itself.
        // Unlike the other getters it performs no access check.
        if (!m_OwnerMicroscopeManager.IsMonitoring)
        {
          bool protectionActive = ReadProtectionIsActive();
          OnObjectiveProtectionChanged(protectionActive);
        }
        // While monitoring, the state kept by the monitor is returned.
        return this.m_ObjectiveProtectionActive;
      }
    }

    /// <summary>
    /// Implement this in derived class to send command to read status of hardware 
    /// and returns protection state.
    /// </summary>
    /// 
    /// <returns>bool true wenn aktiv</returns>
    protected virtual bool ReadProtectionIsActive()
    {
      // The base class without hardware always reports protection as inactive.
      return false;
    }

    /// <summary>
    /// Ereignis, damit wird über Aktualisierungen der Objective-Protection informiert
    /// </summary>
    public event MTBObjectiveProtectionChangedHandler MTBObjectiveProtectionChangedEvent = null;

  }//MTBObjectiveProtection

}//namespace ZENLELIO.MTB.MicControl
