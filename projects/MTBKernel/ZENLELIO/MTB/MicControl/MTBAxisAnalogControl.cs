using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  //--------------------------------------------------------------------------------

  /// <summary>
  /// Public interface of the axis analog control
  /// </summary>
  public class MTBAxisAnalogControl : MarshalByRefObject, IMTBAxisAnalogControl
  {
    //----------------------------------------------------------------------------
    //   member section
    //----------------------------------------------------------------------------
    protected MTBCtrlContinual m_OwnerAxis;
    /// <summary>
    /// Stays Off until a derived class reads another state, so the first change notification fires
    /// only when the hardware reports On.
    /// </summary>
    protected MTBOnOff m_OnOff;
    /// <summary>
    /// Scale range bounds are kept at 1000 times the API value, so 5000..50000 here is reported as
    /// 5.0..50.0 by GetScaleRange.
    /// </summary>
    protected int m_MinScaleRange;
    protected int m_MaxScaleRange;
    /// <summary>
    /// Also scaled by 1000; starts at 0, so a first read of any non-zero scale counts as a change
    /// and notifies clients.
    /// </summary>
    protected int m_Scale;

    //----------------------------------------------------------------------------
    //   method section
    //----------------------------------------------------------------------------

    //------------------------------------------------------------
    //   constructor
    //------------------------------------------------------------

    public MTBAxisAnalogControl(MTBCtrlContinual axis)
    {
      m_OwnerAxis = axis;
      m_OnOff = MTBOnOff.Off;
      m_MinScaleRange = 5000;
      m_MaxScaleRange = 50000;
    }

    //------------------------------------------------------------
    //   event handling
    //------------------------------------------------------------

    protected void OnAxisAnalogControlOnOffChanged(MTBOnOff onOff)
    {
      // Clients are notified only on a real change; the caller stores the new value afterwards, so
      // this comparison sees the previous state.
      if (onOff == m_OnOff)
        return;

      // Ereignisbehandlung für verbundene Clients
      if (MTBAxisAnalogControlOnOffChangedEvent != null)
      {
        // Walking the invocation list lets each client be called and dropped on its own, so one
        // failing subscriber does not stop the rest.
        foreach (MTBAxisAnalogControlOnOffChangedHandler del in MTBAxisAnalogControlOnOffChangedEvent.GetInvocationList())
        {
          try
          {
            // Aufruf in separatem Thread, bei Fehler Ereignisbehandlung deregistrieren.
            AsyncHelper.FireAndForget(m_OwnerAxis.UniqueName, del, onOff);
          }
          catch (Exception excep)
          {
            // A subscriber whose dispatch throws is removed and is not called again for later
            // changes.
            MTBAxisAnalogControlOnOffChangedEvent -= del;
            AsyncHelper.TraceEventException(excep, MTBAxisAnalogControlOnOffChangedEvent);
          }
        }//foreach
      }//if
    }

    /// <summary>
    /// Receives the internal value (1000 times the API value) and forwards the API value to
    /// clients.
    /// </summary>
    protected void OnAxisAnalogControlScaleChanged(int scale)
    {
      // Example: an internal 12500 becomes 12.5 for the clients.
      double dScale = scale / 1000.0;
      // Compared against the stored scale before the caller overwrites it; an equal value sends no
      // event.
      if (scale == m_Scale)
        return;

      // Ereignisbehandlung für verbundene Clients
      if (MTBAxisAnalogControlScaleChangedEvent != null)
      {
        foreach (MTBAxisAnalogControlScaleChangedHandler del in MTBAxisAnalogControlScaleChangedEvent.GetInvocationList())
        {
          try
          {
            // Aufruf in separatem Thread, bei Fehler Ereignisbehandlung deregistrieren.
            AsyncHelper.FireAndForget(m_OwnerAxis.UniqueName, del, dScale);
          }
          catch (Exception excep)
          {
            MTBAxisAnalogControlScaleChangedEvent -= del;
            AsyncHelper.TraceEventException(excep, MTBAxisAnalogControlScaleChangedEvent);
          }
        }//foreach
      }//if
    }

    //------------------------------------------------------------
    //   hardware access
    //------------------------------------------------------------

    /// <summary>
    /// Am Ende der Initialisierung ausgeführter Befehl zur Initialisierung aufgrund der Werte der Hardware 
    /// </summary>
    /// <returns>true</returns>
    public virtual bool InitFromHardware()
    {
      // The base class has nothing to read at this point; derived classes override it to pull
      // initial values.
      return true;
    }

    /// <summary>
    /// Initialize values and begin monitoring the values in hardware
    /// </summary>
    public virtual void StartMonitoring()
    {
      // Ermittle OnOff-Wert
      MTBOnOff newOnOff = this.ReadAxisAnalogControlOnOff();
      // Notify first and store afterwards, because the change check compares against the old
      // m_OnOff; storing first would suppress the event.
      OnAxisAnalogControlOnOffChanged(newOnOff);
      m_OnOff = newOnOff;

      // Ermittle Scale-Wert
      int newScale = this.ReadAxisAnalogControlScale();
      // Same order as for OnOff: the event handler needs the previous m_Scale to detect a change.
      OnAxisAnalogControlScaleChanged(newScale);
      m_Scale = newScale;
    }

    /// <summary>
    /// OnOff-Wert lesen
    /// </summary>
    /// 
    /// <returns>OnOff-Status der Achsen-Analogsteuerung</returns>
    protected virtual MTBOnOff ReadAxisAnalogControlOnOff()
    {
      // The base class has no hardware and reports Off; derived classes replace this with a device
      // read.
      return MTBOnOff.Off;
    }

    /// <summary>
    /// OnOff mit dem Value Kommando <paramref name="onOff"/> setzen.
    /// </summary>
    /// 
    /// <param name="onOff">OnOff-Wert</param>
    /// 
    /// <returns>true, wenn Wert gesetzt </returns>
    protected virtual bool SetAxisAnalogControlOnOffCmd(MTBOnOff onOff)
    {
      // Returning false tells the caller nothing was set, since the base class has no device to
      // command.
      return false;
    }

    /// <summary>
    /// Scale-Wert lesen
    /// </summary>
    /// 
    /// <returns> Skalierungswert der Achsen-Analogsteuerung </returns>
    protected virtual int ReadAxisAnalogControlScale()
    {
      // Without hardware the lowest range value is reported, so Scale returns 5.0.
      return m_MinScaleRange;
    }

    /// <summary>
    /// Scale mit dem Value Kommando <paramref name="scale"/> setzen .
    /// </summary>
    /// 
    /// <param name="scale"> Skalierungswert</param>
    /// 
    /// <returns>true, wenn Wert gesetzt</returns>
    protected virtual bool SetAxisAnalogControlScaleCmd(int scale)
    {
      // The value arrives already multiplied by 1000 and rounded by SetScale.
      return false;
    }

    //------------------------------------------------------------
    //   IMTBAxisAnalogControl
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

    //------------------------------------------------------------
    //   OnOff methods
    //------------------------------------------------------------

    /// <summary>
    /// Ermittlung des Status der Achsen-Analogsteuerung, Aufruf durch GLRU
    /// </summary>
    /// 
    /// <returns>MTBOnOff</returns>
    public MTBOnOff GetAnalogControlOnOff()
    {
      // Reading requires the Control access bit on the owning axis; without it every call throws
      // before touching the hardware.
      if ((m_OwnerAxis.Accessibility & MTBAccess.Control) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBExceptionCode.NotControllable);
      }

      // ist aktives Monitoring verwendet der ControlManager intern diesen Code
      if (!m_OwnerAxis.IsMonitoring)
      {
        // Without monitoring nothing else refreshes the cache, so each get reads the hardware and
        // notifies clients of any difference.
        MTBOnOff curOnOff = this.ReadAxisAnalogControlOnOff();
        OnAxisAnalogControlOnOffChanged(curOnOff);
        m_OnOff = curOnOff;
      }

      // While monitoring, the cached value maintained by the monitor is returned without a device
      // read.
      return m_OnOff;
    }

    /// <summary>
    /// Setzen des Status der Achsen-Analogsteuerung
    /// </summary>
    /// 
    /// <param name="onOff">Status auf On bzw. Off</param>
    /// 
    /// <returns>true, wenn Status erfolgreich gesetzt wurde </returns>
    public bool SetAnalogControlOnOff(MTBOnOff onOff)
    {
      // Both the access check and the lock check run before any command is sent.
      if ((m_OwnerAxis.Accessibility & MTBAccess.Control) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBExceptionCode.NotControllable);
      }
      // This overload has no client ID, so any lock on the axis, even one held by the caller,
      // rejects the call.
      if (m_OwnerAxis.IsLocked)
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                               MTBExceptionCode.Locked);

      return this.SetAxisAnalogControlOnOffCmd(onOff);
    }

    /// <summary>
    /// Setzen des Status der Achsen-Analogsteuerung
    /// </summary>
    /// 
    /// <param name="clientID">Lock-Identifikator</param>
    /// <param name="onOff">Status auf On bzw. Off</param>
    /// 
    /// <returns>true, wenn Status erfolgreich gesetzt wurde</returns>
    public bool SetAnalogControlOnOff(string clientID, MTBOnOff onOff)
    {
      if ((m_OwnerAxis.Accessibility & MTBAccess.Control) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBExceptionCode.NotControllable);
      }
      // A lock held by the given client is allowed; only a lock held by another client rejects the
      // call.
      if (m_OwnerAxis.IsLockedForOtherClient(clientID))
        throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                               MTBExceptionCode.WrongLockingID);

      return this.SetAxisAnalogControlOnOffCmd(onOff);
    }

    /// <summary>
    /// Ereignis, damit wird über Aktualisierungen des On-Off-Wertes informiert
    /// </summary>
    public event MTBAxisAnalogControlOnOffChangedHandler MTBAxisAnalogControlOnOffChangedEvent = null;

    //------------------------------------------------------------
    //   AxisAnalogControl methods
    //------------------------------------------------------------

    /// <summary>
    /// Ermittlung des Eingangsspannungsbereichsin Volt der Achsen-Analogsteuerung
    /// </summary>
    /// 
    /// <param name="minRange">gibt den Wert des unteren Eingangsbereichs zurück, beschreibende Einheit Volt</param>
    /// <param name="maxRange">gibt den Wert des oberen Eingangsbereichs zurück, beschreibende Einheit Volt</param>
    public void GetScaleRange(out double minRange, out double maxRange)
    {
      // Stored values are 1000 times the volt value; 5000 becomes 5.0 V.
      minRange = m_MinScaleRange / 1000.0;
      maxRange = m_MaxScaleRange / 1000.0;
    }

    /// <summary>
    /// Ermittlung des Skalierungsfaktor der Achsen-Analogsteuerung 
    /// </summary>
    public double Scale
    {
      get
      {
        // Same access rule as the OnOff getter.
        if ((m_OwnerAxis.Accessibility & MTBAccess.Control) == 0)
        {
          throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                                 MTBExceptionCode.NotControllable);
        }

        // ist aktive Monitoring verwendet der ControlManager intern diesen Code
        if (!m_OwnerAxis.IsMonitoring)
        {
          // Notification happens before storing so the change check still sees the old value.
          int curScale = this.ReadAxisAnalogControlScale();
          OnAxisAnalogControlScaleChanged(curScale);
          m_Scale = curScale;
        }
        // MTBCtrl arbeitet intern mit dem 1000-fachen Wert.
        // Cast Api -> ctrl: Scale * 1000
        return this.m_Scale / 1000.0;
      }
    }

    /// <summary>
    /// Setzen des Skalierungsfaktor der Achsen-Analogsteuerung 
    /// </summary>
    /// 
    /// <param name="scale">Skalierungswert</param>
    /// 
    /// <returns>true wenn erfolgreich </returns>
    public bool SetScale(double scale)
    {
      if ((m_OwnerAxis.Accessibility & MTBAccess.Control) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBExceptionCode.NotControllable);
      }
      // Prüfung, ob die entsprechende Achse frei / durch den aktuellen Client gelockt ist
      if (m_OwnerAxis.IsLocked)
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                               MTBExceptionCode.Locked);

      // Example: 12.3456 times 1000 is 12345.6, which rounds to 12346. Precision beyond three
      // decimals is lost. Math.Round uses banker's rounding, so 0.0005 becomes 0.
      return this.SetAxisAnalogControlScaleCmd((int)Math.Round(scale * 1000.0));
    }

    /// <summary>
    /// Setzen des Skalierungsfaktor der Achsen-Analogsteuerung 
    /// </summary>
    /// 
    /// <param name="clientID">Lock-Identifikator</param>
    /// <param name="scale">Skalierungswert</param>
    /// 
    /// <returns>true wenn erfolgreich</returns>
    public bool SetScale(string clientID, double scale)
    {
      if ((m_OwnerAxis.Accessibility & MTBAccess.Control) == 0)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                               MTBExceptionCode.NotControllable);
      }
      // Prüfung, ob die entsprechende Achse frei / durch den aktuellen Client gelockt ist
      if (m_OwnerAxis.IsLockedForOtherClient(clientID))
        throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                               MTBExceptionCode.WrongLockingID);

      // Same conversion as the overload without a lock ID; only the lock rule differs.
      return this.SetAxisAnalogControlScaleCmd((int)Math.Round(scale * 1000.0));
    }

    /// <summary>
    /// Ereignis, damit wird über die Aktualisierungen des  Skalierungsfaktor informiert
    /// </summary>
    public event MTBAxisAnalogControlScaleChangedHandler MTBAxisAnalogControlScaleChangedEvent = null;
  }
}
